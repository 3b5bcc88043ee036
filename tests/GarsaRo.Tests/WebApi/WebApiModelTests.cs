/*
 * Runs the web API client end to end, through IWebApi, against an in-process ApiServer on a free
 * loopback port. WebApiFixture starts the server with a synchronized log, creates the client and
 * repoints the static WebApiDataBase.SERVER at that port. The fixture is shared by every test in
 * WebApiModelTests and by the Rates collection. Every client call reports through a callback, so
 * Wait blocks until it fires and returns the wrapper with ResCode and ResData. Most tests start
 * with SignUp, which registers a fresh account and sets the client's WebApiUser and WebApiPassword
 * to the SIP credentials it gets back, so later calls run as that account.
 */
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
        /// <summary>
        /// The server writes through a TextWriter.Synchronized wrapper, so writes from concurrent
        /// requests are serialized. Tests read the whole text with ToString to find SMS codes and
        /// count requests.
        /// </summary>
        public readonly StringWriter Log = new StringWriter();
        public readonly IWebApi Api;
        /// <summary>
        /// Scratch folder for files uploaded and downloaded by the tests. Dispose deletes it.
        /// </summary>
        public readonly string TempDir = Path.Combine(Path.GetTempPath(), "garsaro-webapi-" + Guid.NewGuid().ToString("N"));

        public WebApiFixture()
        {
            // The port is released by FreePort before the server binds it.
            int port = FreePort();
            Server = new ApiServer(port) { Log = TextWriter.Synchronized(Log) };
            Server.Start();
            Directory.CreateDirectory(TempDir);

            // As MEF builds the shared export: the importing constructor (its region manager is unused).
            Api = new WebApiModel(null);
            // WEBAPI_SERVER (GarsaRo.Infrastructure) names the default port; the static the model filled is pointed at this one.
            WebApiDataBase.SERVER = "http://localhost:" + port + "/";
        }

        /// <summary>A loopback port nothing listens on.</summary>
        public static int FreePort()
        {
            // Binding port 0 lets the OS choose an unused port. Stopping the listener after
            // reading the port frees it again.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Runs the call with the client's static server address pointed at a closed port.</summary>
        public static void WithServerDown(Action call)
        {
            // The old address is saved and restored in finally, even if the call throws, so later
            // tests reach the server again.
            string server = WebApiDataBase.SERVER;
            WebApiDataBase.SERVER = "http://localhost:" + FreePort() + "/";
            try
            {
                call();
            }
            finally
            {
                WebApiDataBase.SERVER = server;
            }
        }

        /// <summary>
        /// The call receives a callback that stores the wrapper and sets the event. Its int return
        /// value is ignored, and the assertion fails after 20 seconds without a callback.
        /// </summary>
        public static WebApiResWrapper<T> Wait<T>(Func<Action<WebApiResWrapper<T>>, int> call)
        {
            WebApiResWrapper<T> res = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            call(r => { res = r; done.Set(); });
            Assert.True(done.Wait(20000), "no callback");
            return res;
        }

        /// <summary>Registers the name and signs the web API in as that account.</summary>
        public CTauthorize SignUp(string name, string password = "pw-1")
        {
            // Registration must return 201. The following authorize, with an empty first argument,
            // returns the SIP login l and password p, which then become the client's credentials.
            Assert.Equal(201, Wait<int>(cb => Api.WebApiRegister(cb, name, password, name + "@example.com")).ResCode);
            CTauthorize sip = Wait<CTauthorize>(cb => Api.WebApiAuthorize(cb, "", name, password)).ResData;
            Api.WebApiUser = sip.l;
            Api.WebApiPassword = sip.p;
            return sip;
        }

        public void Dispose()
        {
            // The server is stopped before the scratch folder is deleted.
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

        /// <summary>
        /// Appends 8 hex digits. The server keeps accounts for the fixture's lifetime, so each test
        /// needs names that no other test used.
        /// </summary>
        static string Unique(string name)
        {
            return name + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        int Register(string name, string password)
        {
            return WebApiFixture.Wait<int>(cb => Api.WebApiRegister(cb, name, password, name + "@example.com")).ResCode;
        }

        WebApiResWrapper<CTauthorize> Authorize(string name, string password)
        {
            return WebApiFixture.Wait<CTauthorize>(cb => Api.WebApiAuthorize(cb, "", name, password));
        }

        [Fact]
        public void SignIn_AuthorizeHelloBalancing_GiveSipCredentialsAndRegistrar()
        {
            string name = Unique("ann");
            Assert.Equal(201, Register(name, "pw-1"));

            // The sign-in sequence is: authorize with no login to get credentials, hello with the
            // login, balancing, then authorize again with the login. The last step must return the
            // same l and p.
            WebApiResWrapper<CTauthorize> first = Authorize(name, "pw-1");
            Assert.Equal(200, first.ResCode);
            string l = first.ResData.l, p = first.ResData.p;
            Api.WebApiUser = l;
            Api.WebApiPassword = p;
            Assert.Equal(200, WebApiFixture.Wait<HData>(cb => Api.WebApiHello(cb, l)).ResCode);
            WebApiResWrapper<BServers> servers = WebApiFixture.Wait<BServers>(cb => Api.WebApiBalancing(cb, l, l, p));
            WebApiResWrapper<CTauthorize> final = WebApiFixture.Wait<CTauthorize>(cb => Api.WebApiAuthorize(cb, l, name, "pw-1"));

            Assert.Equal(200, servers.ResCode);
            // Balancing returns two servers with prefixes "" and "int", both addressed on
            // 127.0.0.1.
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
            // A random six-digit tail keeps the number new on the shared server.
            string number = "7700" + new System.Random().Next(100000, 999999);

            WebApiResWrapper<CTauthorize> sent = WebApiFixture.Wait<CTauthorize>(cb => Api.WebApiRegisterByPhone(cb, "44", number, "", false));
            // The server logs the code as "SMS code for +44" plus the number, then the digits, and
            // the regex captures the digits.
            string code = Regex.Match(mFx.Log.ToString(), @"SMS code for \+44" + number + @": (\d+)").Groups[1].Value;
            // A wrong code gets 405 and leaves the account unconfirmed for the right code, which
            // then gives 200 with credentials.
            int wrong = WebApiFixture.Wait<CTauthorize>(cb => Api.WebApiConfirmByPhone(cb, "44", number, "0000", "")).ResCode;
            WebApiResWrapper<CTauthorize> confirmed = WebApiFixture.Wait<CTauthorize>(cb => Api.WebApiConfirmByPhone(cb, "44", number, code, ""));

            Assert.Equal(201, sent.ResCode);
            Assert.Equal(405, wrong);
            Assert.Equal(200, confirmed.ResCode);
            Assert.False(string.IsNullOrEmpty(confirmed.ResData.l));
            Assert.False(string.IsNullOrEmpty(confirmed.ResData.p));
        }

        [Fact]
        public void Contacts_AddGetSetDelete()
        {
            // SignUp leaves the client signed in as the last account, so the second account owns
            // the contact list and the first is only its SIP target.
            CTauthorize bob = mFx.SignUp(Unique("bob"));
            mFx.SignUp(Unique("ann"));
            CTcontactAdd add = new CTcontactAdd
            {
                firstName = "Bob", lastName = "Stone",
                items = new List<CTitemShort>
                {
                    new CTitemShort { type = 0, label = "1:Sip", value = bob.l, countryCode = "" },
                    new CTitemShort { type = 1, label = "1:Mobile", value = "7700900555", countryCode = "44" }
                }
            };

            WebApiResWrapper<CTcontact> added = WebApiFixture.Wait<CTcontact>(cb => Api.WebApiAddLocal(cb, add));
            int id = added.ResData.id;
            WebApiResWrapper<List<CTcontact>> listed = WebApiFixture.Wait<List<CTcontact>>(cb => Api.WebApiGetLocal(cb, Api.WebApiUser, Api.WebApiUser, Api.WebApiPassword));
            CTcontactChange change = new CTcontactChange { id = id, firstName = "Robert", lastName = "Stone", items = add.items };
            WebApiResWrapper<CTcontact> changed = WebApiFixture.Wait<CTcontact>(cb => Api.WebApiSetLocal(cb, change));
            int deleted = WebApiFixture.Wait<int>(cb => Api.WebApiDelLocal(cb, new CTcontactDelete { id = id })).ResCode;
            WebApiResWrapper<List<CTcontact>> after = WebApiFixture.Wait<List<CTcontact>>(cb => Api.WebApiGetLocal(cb, Api.WebApiUser, Api.WebApiUser, Api.WebApiPassword));

            Assert.Equal(200, added.ResCode);
            // For the Sip item the server fills login with the target's SIP login. The mobile item
            // keeps its value.
            Assert.Equal(bob.l, added.ResData.items[0].login);
            Assert.Equal("7700900555", added.ResData.items[1].value);
            // The list must hold exactly the contact just added, under the same id.
            Assert.Equal(id, Assert.Single(listed.ResData).id);
            Assert.Equal("Robert", changed.ResData.firstName);
            Assert.Equal(200, deleted);
            Assert.Equal(200, after.ResCode);
            // After deletion the list still answers 200, now empty.
            Assert.Empty(after.ResData);
        }

        [Fact]
        public void Search_ByName_FindsTheAccount_AddedByItsUserNameWithItsSipLogin()
        {
            string name = Unique("carol");
            CTauthorize carol = mFx.SignUp(name);
            // The second sign-up makes the searcher a different account from the one searched for.
            mFx.SignUp(Unique("dave"));

            // Searches the "un" field for the exact unique name, so exactly one hit is expected.
            WebApiResWrapper<List<CTsearch>> found = WebApiFixture.Wait<List<CTsearch>>(cb => Api.WebApiSearch(cb, "un", name));
            CTsearch hit = Assert.Single(found.ResData);
            // As ContactsSearchViewModel adds a result with a user name and no phone number.
            CTcontactAdd add = new CTcontactAdd
            {
                firstName = hit.un, lastName = "",
                items = new List<CTitemShort> { new CTitemShort { type = 0, label = "1:Sip", value = hit.un, countryCode = "" } }
            };
            WebApiResWrapper<CTcontact> added = WebApiFixture.Wait<CTcontact>(cb => Api.WebApiAddLocal(cb, add));

            Assert.Equal(200, found.ResCode);
            Assert.Equal(carol.l, hit.l);
            // A contact added by user name alone comes back with that account's SIP login.
            Assert.Equal(carol.l, added.ResData.items[0].login);
        }

        [Fact]
        public void Pages_TheLinksOpen_AreHtmlPagesThatNameThem()
        {
            // Only the path of the configured link is kept. It is requested from the local
            // server's root.
            string path = new Uri(ConfigurationData.LINK_FORGOT_PASSWORD).AbsolutePath;

            string page = new WebClient().DownloadString(WebApiDataBase.SERVER.TrimEnd('/') + path);

            Assert.Contains("<h1>forgot-password</h1>", page);
        }

        [Fact]
        public void Profile_SetThenGet()
        {
            string name = Unique("dora");
            mFx.SignUp(name);
            // un is not sent. The profile returns it as the registered name, as the last assertion
            // checks.
            CTpresonalData data = new CTpresonalData { fn = "Dora", ln = "Lee", em = "dora@example.com", co = "GB", ci = "Leeds", sx = "f", tz = "+1", bd = "1985-03-07", sp = "hi" };

            int set = WebApiFixture.Wait<string>(cb => Api.WebApiPersonalData(cb, data)).ResCode;
            WebApiResWrapper<CTpresonalData> got = WebApiFixture.Wait<CTpresonalData>(cb => Api.WebApiProfile(cb));

            Assert.Equal(200, set);
            Assert.Equal(200, got.ResCode);
            Assert.Equal(new[] { "Dora", "Lee", "Leeds", "1985-03-07", name }, new[] { got.ResData.fn, got.ResData.ln, got.ResData.ci, got.ResData.bd, got.ResData.un });
        }

        [Fact]
        public void Profile_ValuesWithFormCharacters_ComeBackWhole()
        {
            mFx.SignUp(Unique("tom"));
            // The values contain &, =, +, a space and %, characters that form encoding would
            // otherwise split or change.
            CTpresonalData data = new CTpresonalData { fn = "Tom&Jerry=1", ln = "a+b 100%", em = "tom@example.com" };

            WebApiFixture.Wait<string>(cb => Api.WebApiPersonalData(cb, data));
            WebApiResWrapper<CTpresonalData> got = WebApiFixture.Wait<CTpresonalData>(cb => Api.WebApiProfile(cb));

            Assert.Equal(new[] { "Tom&Jerry=1", "a+b 100%" }, new[] { got.ResData.fn, got.ResData.ln });
        }

        [Fact]
        public void ChangePassword_OldPasswordNoLongerSignsIn()
        {
            string name = Unique("eve");
            mFx.SignUp(name, "old-pw");

            // After the change the old password is rejected with 401 and the new one signs in with
            // 200.
            int changed = WebApiFixture.Wait<string>(cb => Api.WebApiChangePassword(cb, "old-pw", "new-pw")).ResCode;

            Assert.Equal(200, changed);
            Assert.Equal(401, Authorize(name, "old-pw").ResCode);
            Assert.Equal(200, Authorize(name, "new-pw").ResCode);
        }

        [Fact]
        public void Avatar_SetGetDelete()
        {
            CTauthorize me = mFx.SignUp(Unique("fay"));
            string file = Path.Combine(mFx.TempDir, "avatar.jpg");
            // A small 8x6 JPEG. The width read back after the round trip must be 8.
            using (Bitmap bmp = new Bitmap(8, 6))
                bmp.Save(file, ImageFormat.Jpeg);

            WebApiResWrapper<string> set = WebApiFixture.Wait<string>(cb => Api.WebApiSetAvatar(cb, file));
            WebApiResWrapper<Bitmap> got = WebApiFixture.Wait<Bitmap>(cb => Api.WebApiGetAvatar(cb, me.l, DateTime.Now));
            int deleted = WebApiFixture.Wait<string>(cb => Api.WebApiDelAvatar(cb)).ResCode;
            // After deletion the avatar request answers 404.
            int gone = WebApiFixture.Wait<Bitmap>(cb => Api.WebApiGetAvatar(cb, me.l, DateTime.Now)).ResCode;

            Assert.Equal(200, set.ResCode);
            Assert.Equal(200, got.ResCode);
            Assert.Equal(8, got.ResData.Width);
            Assert.Equal(200, deleted);
            Assert.Equal(404, gone);
        }

        [Fact]
        public void File_UploadThenDownload_SameBytes()
        {
            CTauthorize bob = mFx.SignUp(Unique("gus"));
            mFx.SignUp(Unique("hal"));
            // A fixed seed gives the same 5000 bytes on every run.
            byte[] data = new byte[5000];
            new System.Random(7).NextBytes(data);
            string file = Path.Combine(mFx.TempDir, "note.bin");
            File.WriteAllBytes(file, data);
            string target = Path.Combine(mFx.TempDir, "note-down.bin");

            // ResData of the upload is passed to the download, together with a message id, to
            // fetch the same file.
            WebApiResWrapper<string> up = WebApiFixture.Wait<string>(cb => Api.WebApiSendFile(cb, bob.l, file, null));
            WebApiResWrapper<string> down = WebApiFixture.Wait<string>(cb => Api.WebApiDownloadFile(cb, "m1", up.ResData, target));

            Assert.Equal(200, up.ResCode);
            Assert.Equal(200, down.ResCode);
            Assert.Equal(data, File.ReadAllBytes(target));
        }

        [Fact]
        public void File_UploadThatFails_IsReportedToTheCaller()
        {
            mFx.SignUp(Unique("ned"));
            string file = Path.Combine(mFx.TempDir, "lost.bin");
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            WebApiResWrapper<string> up = null;
            // A send to a closed port reaches the callback with ResCode 500.
            WebApiFixture.WithServerDown(() => up = WebApiFixture.Wait<string>(cb => Api.WebApiSendFile(cb, "100001", file, null)));

            Assert.Equal(500, up.ResCode);
        }

        [Fact]
        public void History_ListPagesDeleteAndSetAsRead()
        {
            CTauthorize me = mFx.SignUp(Unique("ida"));
            // History records are placed straight on the server for this login: a 61-second call
            // and two messages.
            int call = mFx.Server.AddHistory(me.l, "c", "in", "100200", "", 61);
            int msg1 = mFx.Server.AddHistory(me.l, "m", "in", "100200", "hello", 0);
            int msg2 = mFx.Server.AddHistory(me.l, "m", "out", "100200", "bye", 0);

            // As RecentsManager asks: first only the record count, then a page.
            WebApiResWrapper<HistoryFullData> count = WebApiFixture.Wait<HistoryFullData>(cb => Api.WebApiGetHistory(cb, from: 0, size: 0, lastModSince: new DateTime(1900, 1, 1, 1, 1, 1)));
            // A size of 0 still returns the total of 3 in RecSize, with one record in Data. A size
            // of 99 returns all three, newest first.
            WebApiResWrapper<HistoryFullData> page = WebApiFixture.Wait<HistoryFullData>(cb => Api.WebApiGetHistory(cb, from: 0, size: 99, lastModSince: new DateTime(1900, 1, 1, 1, 1, 1)));
            int read = WebApiFixture.Wait<string>(cb => Api.WebApiSetAsRead(cb, msg1)).ResCode;
            int deleted = WebApiFixture.Wait<string>(cb => Api.WebApiDeleteHistory(cb, call.ToString())).ResCode;
            // No lastModSince returns the full list. A time an hour ahead gives 304 with no data.
            WebApiResWrapper<HistoryFullData> after = WebApiFixture.Wait<HistoryFullData>(cb => Api.WebApiGetHistory(cb, from: 0, size: 99, lastModSince: null));
            int unchanged = WebApiFixture.Wait<HistoryFullData>(cb => Api.WebApiGetHistory(cb, from: 0, size: 99, lastModSince: DateTime.Now.AddHours(1))).ResCode;

            Assert.Equal(3, count.ResData.RecSize);
            Assert.Single(count.ResData.Data);
            Assert.Equal(new[] { msg2, msg1, call }, page.ResData.Data.Select(h => h.id));
            // The call's cd is 61, and the first message has @new 1 until it is set as read.
            Assert.Equal(new[] { 61, 1 }, new[] { page.ResData.Data[2].cd, page.ResData.Data[1].@new });
            Assert.Equal(200, read);
            Assert.Equal(200, deleted);
            // The deleted call is gone, and the message set as read now has @new 0.
            Assert.Equal(new[] { msg2, msg1 }, after.ResData.Data.Select(h => h.id));
            Assert.Equal(0, after.ResData.Data[1].@new);
            Assert.Equal(304, unchanged);
        }

        [Fact]
        public void Voicemail_SetThenGet()
        {
            mFx.SignUp(Unique("jon"));

            WebApiResWrapper<VMdata> before = WebApiFixture.Wait<VMdata>(cb => Api.WebApiGetVoicemial(cb));
            int set = WebApiFixture.Wait<string>(cb => Api.WebApiSetVoicemial(cb, false, "vm@example.com")).ResCode;
            WebApiResWrapper<VMdata> after = WebApiFixture.Wait<VMdata>(cb => Api.WebApiGetVoicemial(cb));

            // A fresh account reports vm 0. After the set with false and an email, it reports vm
            // -1 and that email.
            Assert.Equal(0, before.ResData.vm);
            Assert.Equal(200, set);
            Assert.Equal(-1, after.ResData.vm);
            Assert.Equal("vm@example.com", after.ResData.em);
        }

        [Fact]
        public void Rates_ByNumber_GiveCallAndSmsRate()
        {
            mFx.SignUp(Unique("kim"));

            WebApiResWrapper<CRnumber> rate = WebApiFixture.Wait<CRnumber>(cb => Api.WebApiRatesNumber(cb, "447700900123"));

            Assert.Equal(200, rate.ResCode);
            Assert.Equal("United Kingdom mobile", rate.ResData.cr.d);
            Assert.Equal(0.09, rate.ResData.cr.r);
            // ReqAtt keeps the request's PhoneNo, so the answer can be matched to the number
            // asked.
            Assert.Equal("447700900123", rate.ReqAtt["PhoneNo"]);
        }

        [Fact]
        public void Balance_UnpaidAccount_HasZeroAndNoPlans()
        {
            CTauthorize me = mFx.SignUp(Unique("lou"));

            // A fresh account has a balance value of 0 and an empty plan list, both with 200.
            WebApiResWrapper<CBalance> balance = WebApiFixture.Wait<CBalance>(cb => Api.WebApiBalance(cb, me.l, me.l, me.p));
            WebApiResWrapper<List<WAPlansOne>> plans = WebApiFixture.Wait<List<WAPlansOne>>(cb => Api.WebApiGetPlans(cb, me.l, me.l, me.p));

            Assert.Equal(200, balance.ResCode);
            Assert.Equal(0.0, balance.ResData.bv);
            Assert.Equal(200, plans.ResCode);
            Assert.Empty(plans.ResData);
        }

        [Fact]
        public void Errors_WrongPasswordUnknownAccountAndTakenName_HaveTheirOwnCodes()
        {
            string name = Unique("max");
            mFx.SignUp(name, "right");

            // A wrong password gives 401, an unknown account 406, and registering a taken name
            // 408.
            Assert.Equal(401, Authorize(name, "wrong").ResCode);
            Assert.Equal(406, Authorize(Unique("nobody"), "right").ResCode);
            Assert.Equal(408, Register(name, "other"));
        }
    }
}
