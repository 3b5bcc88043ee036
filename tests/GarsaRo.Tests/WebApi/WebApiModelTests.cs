using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using GarsaRo.Infrastructure;
using GarsaRo.Modules.WebApi;
using WebApiServer;
using Xunit;

namespace GarsaRo.Tests.WebApi
{
    /// <summary>
    /// The web API stand-in, started on a free loopback port, and the client as the modules get it.
    /// </summary>
    public class WebApiFixture : IDisposable
    {
        public readonly ApiServer Server;
        public readonly StringWriter Log = new StringWriter();
        public readonly IWebApi Api;
        public readonly string TempDir = Path.Combine(Path.GetTempPath(), "garsaro-webapi-" + Guid.NewGuid().ToString("N"));

        public WebApiFixture()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new ApiServer(port) { Log = TextWriter.Synchronized(Log) };
            Server.Start();
            Directory.CreateDirectory(TempDir);

            // As MEF builds the shared export: the importing constructor (its region manager is unused).
            Api = new WebApiModel(null);
            // WEBAPI_SERVER (010) names the default port; the static the model filled is pointed at this one.
            WebApiDataBase.SERVER = "http://localhost:" + port + "/";
        }

        public void Dispose()
        {
            Server.Stop();
            Directory.Delete(TempDir, true);
        }
    }

    public class WebApiModelTests : IClassFixture<WebApiFixture>
    {
        readonly WebApiFixture mFx;
        readonly IWebApi Api;

        public WebApiModelTests(WebApiFixture fx)
        {
            mFx = fx;
            Api = fx.Api;
        }

        static WebApiResWrapper<T> Wait<T>(Func<Action<WebApiResWrapper<T>>, int> call)
        {
            WebApiResWrapper<T> res = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            call(r => { res = r; done.Set(); });
            Assert.True(done.Wait(20000), "no callback");
            return res;
        }

        static string Unique(string name)
        {
            return name + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        int Register(string name, string password)
        {
            return Wait<int>(cb => Api.WebApiRegister(cb, name, password, name + "@example.com")).ResCode;
        }

        WebApiResWrapper<CTauthorize> Authorize(string name, string password)
        {
            return Wait<CTauthorize>(cb => Api.WebApiAuthorize(cb, "", name, password));
        }

        /// <summary>Registers by name, signs in, and makes the account the client's current one.</summary>
        CTauthorize SignUp(string name, string password = "pw-1")
        {
            Assert.Equal(201, Register(name, password));
            CTauthorize sip = Authorize(name, password).ResData;
            Api.WebApiUser = sip.l;
            Api.WebApiPassword = sip.p;
            return sip;
        }

        [Fact]
        public void SignIn_AuthorizeHelloBalancing_GiveSipCredentialsAndRegistrar()
        {
            string name = Unique("ann");
            Assert.Equal(201, Register(name, "pw-1"));

            WebApiResWrapper<CTauthorize> first = Authorize(name, "pw-1");
            Assert.Equal(200, first.ResCode);
            string l = first.ResData.l, p = first.ResData.p;
            Api.WebApiUser = l;
            Api.WebApiPassword = p;
            Assert.Equal(200, Wait<HData>(cb => Api.WebApiHello(cb, l)).ResCode);
            WebApiResWrapper<BServers> servers = Wait<BServers>(cb => Api.WebApiBalancing(cb, l, l, p));
            WebApiResWrapper<CTauthorize> final = Wait<CTauthorize>(cb => Api.WebApiAuthorize(cb, l, name, "pw-1"));

            Assert.Equal(200, servers.ResCode);
            Assert.Equal(new[] { "", "int" }, servers.ResData.servers.Select(s => s.prefix));
            Assert.All(servers.ResData.servers, s => Assert.StartsWith("127.0.0.1:", s.dns));
            Assert.Equal(200, final.ResCode);
            Assert.Equal(l, final.ResData.l);
            Assert.Equal(p, final.ResData.p);
        }

        [Fact]
        public void RegisterByName_AccountSignsInWithNameAndPassword()
        {
            string name = Unique("reg");

            Assert.Equal(201, Register(name, "secret"));
            WebApiResWrapper<CTauthorize> auth = Authorize(name, "secret");

            Assert.Equal(200, auth.ResCode);
            Assert.False(string.IsNullOrEmpty(auth.ResData.l));
        }

        [Fact]
        public void RegisterByPhone_SmsCodeConfirmsTheAccount()
        {
            string number = "7700" + new System.Random().Next(100000, 999999);

            WebApiResWrapper<CTauthorize> sent = Wait<CTauthorize>(cb => Api.WebApiRegisterByPhone(cb, "44", number, "", false));
            string code = Regex.Match(mFx.Log.ToString(), @"SMS code for \+44" + number + @": (\d+)").Groups[1].Value;
            int wrong = Wait<CTauthorize>(cb => Api.WebApiConfirmByPhone(cb, "44", number, "0000", "")).ResCode;
            WebApiResWrapper<CTauthorize> confirmed = Wait<CTauthorize>(cb => Api.WebApiConfirmByPhone(cb, "44", number, code, ""));

            Assert.Equal(201, sent.ResCode);
            Assert.Equal(405, wrong);
            Assert.Equal(200, confirmed.ResCode);
            Assert.False(string.IsNullOrEmpty(confirmed.ResData.l));
            Assert.False(string.IsNullOrEmpty(confirmed.ResData.p));
        }

        [Fact]
        public void Contacts_AddGetSetDelete()
        {
            CTauthorize bob = SignUp(Unique("bob"));
            SignUp(Unique("ann"));
            CTcontactAdd add = new CTcontactAdd
            {
                firstName = "Bob", lastName = "Stone",
                items = new List<CTitemShort>
                {
                    new CTitemShort { type = 0, label = "1:Sip", value = bob.l, countryCode = "" },
                    new CTitemShort { type = 1, label = "1:Mobile", value = "7700900555", countryCode = "44" }
                }
            };

            WebApiResWrapper<CTcontact> added = Wait<CTcontact>(cb => Api.WebApiAddLocal(cb, add));
            int id = added.ResData.id;
            WebApiResWrapper<List<CTcontact>> listed = Wait<List<CTcontact>>(cb => Api.WebApiGetLocal(cb, Api.WebApiUser, Api.WebApiUser, Api.WebApiPassword));
            CTcontactChange change = new CTcontactChange { id = id, firstName = "Robert", lastName = "Stone", items = add.items };
            WebApiResWrapper<CTcontact> changed = Wait<CTcontact>(cb => Api.WebApiSetLocal(cb, change));
            int deleted = Wait<int>(cb => Api.WebApiDelLocal(cb, new CTcontactDelete { id = id })).ResCode;
            WebApiResWrapper<List<CTcontact>> after = Wait<List<CTcontact>>(cb => Api.WebApiGetLocal(cb, Api.WebApiUser, Api.WebApiUser, Api.WebApiPassword));

            Assert.Equal(200, added.ResCode);
            Assert.Equal(bob.l, added.ResData.items[0].login);
            Assert.Equal("7700900555", added.ResData.items[1].value);
            Assert.Equal(id, Assert.Single(listed.ResData).id);
            Assert.Equal("Robert", changed.ResData.firstName);
            Assert.Equal(200, deleted);
            Assert.Equal(200, after.ResCode);
            Assert.Empty(after.ResData);
        }

        [Fact]
        public void Search_ByName_FindsTheAccount()
        {
            string name = Unique("carol");
            CTauthorize carol = SignUp(name);

            WebApiResWrapper<List<CTsearch>> found = Wait<List<CTsearch>>(cb => Api.WebApiSearch(cb, "un", name));

            Assert.Equal(200, found.ResCode);
            Assert.Equal(carol.l, Assert.Single(found.ResData).l);
        }

        [Fact]
        public void Profile_SetThenGet()
        {
            string name = Unique("dora");
            SignUp(name);
            CTpresonalData data = new CTpresonalData { fn = "Dora", ln = "Lee", em = "dora@example.com", co = "GB", ci = "Leeds", sx = "f", tz = "+1", bd = "1985-03-07", sp = "hi" };

            int set = Wait<string>(cb => Api.WebApiPersonalData(cb, data)).ResCode;
            WebApiResWrapper<CTpresonalData> got = Wait<CTpresonalData>(cb => Api.WebApiProfile(cb));

            Assert.Equal(200, set);
            Assert.Equal(200, got.ResCode);
            Assert.Equal(new[] { "Dora", "Lee", "Leeds", "1985-03-07", name }, new[] { got.ResData.fn, got.ResData.ln, got.ResData.ci, got.ResData.bd, got.ResData.un });
        }

        [Fact]
        public void ChangePassword_OldPasswordNoLongerSignsIn()
        {
            string name = Unique("eve");
            SignUp(name, "old-pw");

            int changed = Wait<string>(cb => Api.WebApiChangePassword(cb, "old-pw", "new-pw")).ResCode;

            Assert.Equal(200, changed);
            Assert.Equal(401, Authorize(name, "old-pw").ResCode);
            Assert.Equal(200, Authorize(name, "new-pw").ResCode);
        }

        [Fact]
        public void Avatar_SetGetDelete()
        {
            CTauthorize me = SignUp(Unique("fay"));
            string file = Path.Combine(mFx.TempDir, "avatar.jpg");
            using (Bitmap bmp = new Bitmap(8, 6))
                bmp.Save(file, ImageFormat.Jpeg);

            WebApiResWrapper<string> set = Wait<string>(cb => Api.WebApiSetAvatar(cb, file));
            WebApiResWrapper<Bitmap> got = Wait<Bitmap>(cb => Api.WebApiGetAvatar(cb, me.l, DateTime.Now));
            int deleted = Wait<string>(cb => Api.WebApiDelAvatar(cb)).ResCode;
            int gone = Wait<Bitmap>(cb => Api.WebApiGetAvatar(cb, me.l, DateTime.Now)).ResCode;

            Assert.Equal(200, set.ResCode);
            Assert.Equal(200, got.ResCode);
            Assert.Equal(8, got.ResData.Width);
            Assert.Equal(200, deleted);
            Assert.Equal(404, gone);
        }

        [Fact]
        public void File_UploadThenDownload_SameBytes()
        {
            CTauthorize bob = SignUp(Unique("gus"));
            SignUp(Unique("hal"));
            byte[] data = new byte[5000];
            new System.Random(7).NextBytes(data);
            string file = Path.Combine(mFx.TempDir, "note.bin");
            File.WriteAllBytes(file, data);
            string target = Path.Combine(mFx.TempDir, "note-down.bin");

            WebApiResWrapper<string> up = Wait<string>(cb => Api.WebApiSendFile(cb, bob.l, file, null));
            WebApiResWrapper<string> down = Wait<string>(cb => Api.WebApiDownloadFile(cb, "m1", up.ResData, target));

            Assert.Equal(200, up.ResCode);
            Assert.Equal(200, down.ResCode);
            Assert.Equal(data, File.ReadAllBytes(target));
        }

        [Fact]
        public void File_UploadThatFails_IsReportedToTheCaller()
        {
            SignUp(Unique("ned"));
            string file = Path.Combine(mFx.TempDir, "lost.bin");
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string nobody = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            string server = WebApiDataBase.SERVER;

            WebApiDataBase.SERVER = nobody;
            WebApiResWrapper<string> up;
            try
            {
                up = Wait<string>(cb => Api.WebApiSendFile(cb, "100001", file, null));
            }
            finally
            {
                WebApiDataBase.SERVER = server;
            }

            Assert.Equal(500, up.ResCode);
        }

        [Fact]
        public void History_ListPagesDeleteAndSetAsRead()
        {
            CTauthorize me = SignUp(Unique("ida"));
            int call = mFx.Server.AddHistory(me.l, "c", "in", "100200", "", 61);
            int msg1 = mFx.Server.AddHistory(me.l, "m", "in", "100200", "hello", 0);
            int msg2 = mFx.Server.AddHistory(me.l, "m", "out", "100200", "bye", 0);

            // As RecentsManager asks: first only the record count, then a page.
            WebApiResWrapper<HistoryFullData> count = Wait<HistoryFullData>(cb => Api.WebApiGetHistory(cb, from: 0, size: 0, lastModSince: new DateTime(1900, 1, 1, 1, 1, 1)));
            WebApiResWrapper<HistoryFullData> page = Wait<HistoryFullData>(cb => Api.WebApiGetHistory(cb, from: 0, size: 99, lastModSince: new DateTime(1900, 1, 1, 1, 1, 1)));
            int read = Wait<string>(cb => Api.WebApiSetAsRead(cb, msg1)).ResCode;
            int deleted = Wait<string>(cb => Api.WebApiDeleteHistory(cb, call.ToString())).ResCode;
            WebApiResWrapper<HistoryFullData> after = Wait<HistoryFullData>(cb => Api.WebApiGetHistory(cb, from: 0, size: 99, lastModSince: null));
            int unchanged = Wait<HistoryFullData>(cb => Api.WebApiGetHistory(cb, from: 0, size: 99, lastModSince: DateTime.Now.AddHours(1))).ResCode;

            Assert.Equal(3, count.ResData.RecSize);
            Assert.Single(count.ResData.Data);
            Assert.Equal(new[] { msg2, msg1, call }, page.ResData.Data.Select(h => h.id));
            Assert.Equal(new[] { 61, 1 }, new[] { page.ResData.Data[2].cd, page.ResData.Data[1].@new });
            Assert.Equal(200, read);
            Assert.Equal(200, deleted);
            Assert.Equal(new[] { msg2, msg1 }, after.ResData.Data.Select(h => h.id));
            Assert.Equal(0, after.ResData.Data[1].@new);
            Assert.Equal(304, unchanged);
        }

        [Fact]
        public void Voicemail_SetThenGet()
        {
            SignUp(Unique("jon"));

            WebApiResWrapper<VMdata> before = Wait<VMdata>(cb => Api.WebApiGetVoicemial(cb));
            int set = Wait<string>(cb => Api.WebApiSetVoicemial(cb, false, "vm@example.com")).ResCode;
            WebApiResWrapper<VMdata> after = Wait<VMdata>(cb => Api.WebApiGetVoicemial(cb));

            Assert.Equal(0, before.ResData.vm);
            Assert.Equal(200, set);
            Assert.Equal(-1, after.ResData.vm);
            Assert.Equal("vm@example.com", after.ResData.em);
        }

        [Fact]
        public void Rates_ByNumber_GiveCallAndSmsRate()
        {
            SignUp(Unique("kim"));

            WebApiResWrapper<CRnumber> rate = Wait<CRnumber>(cb => Api.WebApiRatesNumber(cb, "447700900123"));

            Assert.Equal(200, rate.ResCode);
            Assert.Equal("United Kingdom mobile", rate.ResData.cr.d);
            Assert.Equal(0.09, rate.ResData.cr.r);
            Assert.Equal("447700900123", rate.ReqAtt["PhoneNo"]);
        }

        [Fact]
        public void Balance_UnpaidAccount_HasZeroAndNoPlans()
        {
            CTauthorize me = SignUp(Unique("lou"));

            WebApiResWrapper<CBalance> balance = Wait<CBalance>(cb => Api.WebApiBalance(cb, me.l, me.l, me.p));
            WebApiResWrapper<List<WAPlansOne>> plans = Wait<List<WAPlansOne>>(cb => Api.WebApiGetPlans(cb, me.l, me.l, me.p));

            Assert.Equal(200, balance.ResCode);
            Assert.Equal(0.0, balance.ResData.bv);
            Assert.Equal(200, plans.ResCode);
            Assert.Empty(plans.ResData);
        }

        [Fact]
        public void Errors_WrongPasswordUnknownAccountAndTakenName_HaveTheirOwnCodes()
        {
            string name = Unique("max");
            SignUp(name, "right");

            Assert.Equal(401, Authorize(name, "wrong").ResCode);
            Assert.Equal(406, Authorize(Unique("nobody"), "right").ResCode);
            Assert.Equal(408, Register(name, "other"));
        }
    }
}
