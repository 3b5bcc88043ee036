// Stands in for the product's web API server, which can't be had. Written from the calls of the
// web API client (GarsaRo.Modules.WebApi WebApiData*.cs): every *.ashx endpoint it posts to, with the state kept in
// memory (accounts, SIP credentials, contacts, history, avatars, files, profile, voicemail), and
// answers in the forms the client parses: HTTP 200 with a 3-digit code as the body, or compact
// JSON; downloads carry a 3-digit Content-Type as their code. Balance and plans answer unpaid.
// Listens on loopback only. The SMS code of a phone registration is written to Log (the console).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebApiServer
{
    public class ApiServer
    {
        /// <summary>The application account of the client (GarsaRo.Infrastructure resources WEBAPI_USER / WEBAPI_PASSWORD).</summary>
        public const string AppUser = "app";
        public const string AppPassword = "app-secret";
        /// <summary>SIP registrar named by balancing.ashx: this machine.</summary>
        public string SipServer = "127.0.0.1:5060";
        public TextWriter Log = Console.Out;
        public int Port { get; private set; }

        class Account
        {
            public string Login, SipPassword, Name, AppPassword, Email = "", Phone = "", Cc = "";
            public Dictionary<string, string> Profile = new Dictionary<string, string>();
            public List<JObject> Contacts = new List<JObject>();
            public int NextContactId = 1;
            public List<History> History = new List<History>();
            public int NextHistoryId = 1;
            public byte[] Avatar;
            public string AvatarType;
            public DateTime AvatarDate;
            public int Vm;
            public string VmEmail = "";
        }

        class History
        {
            public int Id, New, Cd;
            public string Rs, S, Sb, Mid, Ms, Mb;
            public DateTime Sdt, Modified;
        }

        class Pending
        {
            public string Cc, Email, Code;
            public int Sent, Failed;
        }

        class StoredFile
        {
            public string Owner, Recipient, Type;
            public byte[] Data;
        }

        class Reply
        {
            public int Status = 200;
            public string Type = "text/plain; charset=utf-8";
            public byte[] Body;
            public string Range;
        }

        static readonly string[] Pages = { "app", "eula", "forgot-password", "invite", "topup" };
        static readonly string[] ProfileKeys = { "fn", "ln", "co", "ci", "sx", "tz", "bd", "sp" };
        readonly object mLock = new object();
        readonly Dictionary<string, Account> mAccounts = new Dictionary<string, Account>();
        readonly Dictionary<string, Pending> mPending = new Dictionary<string, Pending>();
        readonly Dictionary<string, StoredFile> mFiles = new Dictionary<string, StoredFile>();
        readonly List<string[]> mRates = new List<string[]>();
        readonly Random mRandom = new Random();
        int mNextLogin = 100001;
        HttpListener mListener;

        public ApiServer(int port)
        {
            Port = port;
            // rates.txt ships beside the program: prefix;description;call rate;SMS rate
            string dir = Path.GetDirectoryName(typeof(ApiServer).Assembly.Location);
            string file = Path.Combine(dir, "rates.txt");
            if (!File.Exists(file))
                file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rates.txt");
            foreach (string line in File.ReadAllLines(file))
            {
                string[] r = line.Split(';');
                if (r.Length == 4 && !line.StartsWith("#"))
                    mRates.Add(r);
            }
        }

        public void Start()
        {
            mListener = new HttpListener();
            mListener.Prefixes.Add("http://localhost:" + Port + "/");
            mListener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            mListener.Start();
            Thread t = new Thread(() =>
            {
                while (mListener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = mListener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
                }
            });
            t.IsBackground = true;
            t.Start();
        }

        public void Stop()
        {
            mListener.Close();
        }

        /// <summary>
        /// Records a call (s "c"), voicemail ("v"), message ("m") or file ("f") in an account's history,
        /// as the SIP side would; returns the entry id, or 0 for an unknown login.
        /// </summary>
        public int AddHistory(string login, string s, string sb, string remote, string text, int duration)
        {
            lock (mLock)
            {
                Account a;
                if (!mAccounts.TryGetValue(login, out a))
                    return 0;
                History h = new History
                {
                    Id = a.NextHistoryId++, S = s, Sb = sb, Rs = remote, Mb = text ?? "", Cd = duration,
                    New = sb == "in" ? 1 : 0, Mid = (s == "m" || s == "f") ? Guid.NewGuid().ToString("N") : "",
                    Ms = sb == "in" ? "d" : "s", Sdt = DateTime.UtcNow, Modified = DateTime.UtcNow
                };
                a.History.Add(h);
                return h.Id;
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            Reply r;
            HttpListenerRequest req = ctx.Request;
            string name = req.Url.AbsolutePath.TrimStart('/').ToLowerInvariant();
            try
            {
                byte[] body;
                using (MemoryStream ms = new MemoryStream())
                {
                    req.InputStream.CopyTo(ms);
                    body = ms.ToArray();
                }
                lock (mLock)
                    r = Handle(name, req, body);
            }
            catch (Exception ex)
            {
                Log.WriteLine("error in " + name + ": " + ex.Message);
                r = new Reply { Status = 500, Body = new byte[0] };
            }
            Log.WriteLine("{0} {1} -> {2}", req.HttpMethod, name, r.Body.Length == 3 ? Encoding.ASCII.GetString(r.Body) : r.Status + " (" + r.Body.Length + " bytes)");
            HttpListenerResponse resp = ctx.Response;
            resp.StatusCode = r.Status;
            resp.ContentType = r.Type;
            if (r.Range != null)
                resp.AddHeader("Content-Range", r.Range);
            resp.ContentLength64 = r.Body.Length;
            resp.OutputStream.Write(r.Body, 0, r.Body.Length);
            resp.Close();
        }

        static Reply Code(int code)
        {
            return new Reply { Body = Encoding.ASCII.GetBytes(code.ToString()) };
        }

        static Reply Json(JToken j)
        {
            return new Reply { Type = "application/json; charset=utf-8", Body = Encoding.UTF8.GetBytes(j.ToString(Formatting.None)) };
        }

        /// <summary>A download's code travels as its Content-Type (and body).</summary>
        static Reply DownloadCode(int code)
        {
            Reply r = Code(code);
            r.Type = code.ToString();
            return r;
        }

        Reply Handle(string name, HttpListenerRequest req, byte[] body)
        {
            string user, pass;
            Basic(req, out user, out pass);
            bool shared = user == AppUser && pass == AppPassword;
            Account sip = null;
            if (user != null && mAccounts.TryGetValue(user, out sip) && sip.SipPassword != pass)
                sip = null;
            string query = req.RawUrl.Contains("?") ? req.RawUrl.Substring(req.RawUrl.IndexOf('?') + 1) : "";
            Dictionary<string, string> f = Form(Encoding.UTF8.GetString(body));
            Dictionary<string, string> q = Form(query);

            // Calls signed with the user's SIP login: plans, history, change password.
            if (name == "pl.ashx" || name == "ch.ashx" || name == "scp.ashx")
            {
                if (sip == null)
                    return Code(423);
                if (name == "pl.ashx")
                    return Get(f, "m") == "getPlans" ? Json(new JArray()) : Code(447);
                if (name == "ch.ashx")
                    return HistoryCall(sip, f, req);
                return ChangePassword(sip, f);
            }
            // The pages the LINK_* addresses of GarsaRo.Infrastructure open in the browser.
            if (req.HttpMethod == "GET" && Pages.Contains(name))
                return new Reply { Type = "text/html; charset=utf-8", Body = Encoding.UTF8.GetBytes("<html><body><h1>" + name + "</h1></body></html>") };
            if (!shared)
                return Code(423);

            switch (name)
            {
                case "authorize.ashx":
                    {
                        Account a = FindByName(Get(f, "un"));
                        if (a == null)
                            return Code(406);
                        if (string.IsNullOrEmpty(a.AppPassword) || a.AppPassword != Get(f, "up"))
                            return Code(401);
                        return Credentials(a);
                    }
                case "hello.ashx":
                    return Json(new JObject { ["mv"] = "", ["cv"] = "", ["rn"] = "" });
                case "balancing.ashx":
                    return Json(new JObject
                    {
                        ["servers"] = new JArray(new JObject { ["prefix"] = "", ["dns"] = SipServer },
                                                 new JObject { ["prefix"] = "int", ["dns"] = SipServer })
                    });
                case "register.ashx":
                    return Register(f);
                case "search.ashx":
                    return Search(f);
                case "upload.ashx":
                    {
                        Account a;
                        if (!mAccounts.TryGetValue(Get(q, "l"), out a))
                            return Code(427);
                        string type;
                        byte[] data = FilePart(body, req.ContentType, out type);
                        if (data == null)
                            return Code(400);
                        string id = Guid.NewGuid().ToString("N");
                        mFiles[id] = new StoredFile { Owner = a.Login, Recipient = Get(q, "r"), Type = type, Data = data };
                        return new Reply { Body = Encoding.ASCII.GetBytes(id) };
                    }
                case "download.ashx":
                    {
                        StoredFile sf;
                        string l = Get(f, "l");
                        if (!mFiles.TryGetValue(Get(f, "id"), out sf) || (sf.Owner != l && sf.Recipient != l))
                            return DownloadCode(404);
                        return new Reply { Type = sf.Type.Length == 3 ? "application/octet-stream" : sf.Type, Body = sf.Data };
                    }
            }

            // The rest name the account in the body (or, for an avatar upload, in the query).
            bool upload = name == "avatar.ashx" && Get(q, "a") == "add";
            Dictionary<string, string> lp = upload ? q : f;
            Account acc;
            if (!mAccounts.TryGetValue(Get(lp, "l"), out acc))
                return name == "avatar.ashx" && !upload ? DownloadCode(427) : Code(427);
            if (acc.SipPassword != Get(lp, "p"))
                return name == "avatar.ashx" && !upload ? DownloadCode(401) : Code(401);

            switch (name)
            {
                case "balance.ashx":
                    return Json(new JObject { ["bt"] = "$0.00", ["bv"] = 0.0, ["bc"] = "USD" });
                case "rates.ashx":
                    return Rate(Get(f, "n"));
                case "contacts.ashx":
                    return Contacts(acc, f);
                case "profile.ashx":
                    {
                        string cl = Get(f, "cl");
                        Account other = cl == "" ? acc : (Find(cl) ?? FindByPhone(cl));
                        return other == null ? Code(427) : Json(ProfileOf(other));
                    }
                case "pd.ashx":
                    foreach (string k in ProfileKeys)
                        acc.Profile[k] = Clean(Get(f, k));
                    acc.Email = Clean(Get(f, "em"));
                    return Code(200);
                case "vm.ashx":
                    if (!f.ContainsKey("vm"))
                        return Json(new JObject { ["vm"] = acc.Vm, ["em"] = acc.VmEmail == "" ? "NULL" : acc.VmEmail });
                    acc.Vm = int.Parse(f["vm"]);
                    acc.VmEmail = Clean(Get(f, "em"));
                    return Code(200);
                case "remove.ashx":
                    mAccounts.Remove(acc.Login);
                    return Code(200);
                case "avatar.ashx":
                    if (upload)
                    {
                        string type;
                        byte[] data = FilePart(body, req.ContentType, out type);
                        if (data == null)
                            return Code(400);
                        acc.Avatar = data;
                        acc.AvatarType = type;
                        acc.AvatarDate = DateTime.UtcNow;
                        return new Reply { Body = Encoding.ASCII.GetBytes(Date(acc.AvatarDate)) };
                    }
                    if (Get(f, "a") == "del")
                    {
                        acc.Avatar = null;
                        return Code(200);
                    }
                    {
                        Account other = Find(Get(f, "av"));
                        if (other == null || other.Avatar == null)
                            return DownloadCode(404);
                        return new Reply { Type = other.AvatarType, Body = other.Avatar };
                    }
            }
            return Code(404);
        }

        Reply Register(Dictionary<string, string> f)
        {
            string code = Get(f, "code");
            string em = Get(f, "em");
            if (code == "-3")
            {
                string up = Get(f, "up");
                string name = f.ContainsKey("un") ? f["un"] : em;
                if (up == "")
                    return Code(401);
                if (em != "" && !(em.Contains("@") && em.IndexOf('.', em.IndexOf('@')) > 0))
                    return Code(410);
                if (name == "" || FindByName(name) != null)
                    return Code(name == "" ? 418 : 408);
                if (em != "" && mAccounts.Values.Any(a => string.Equals(a.Email, em, StringComparison.OrdinalIgnoreCase)))
                    return Code(409);
                Account n = NewAccount(name, em);
                n.AppPassword = up;
                return Code(201);
            }

            string pn = Digits(Get(f, "pn"));
            if (pn == null || pn.Length < 6)
                return Code(402);
            Account existing = FindByPhone(pn);
            if (code == "-1" || code == "-2")
            {
                if (existing != null && code == "-1")
                    return Credentials(existing);
                Pending p;
                if (!mPending.TryGetValue(pn, out p))
                    mPending[pn] = p = new Pending();
                if (++p.Sent > 5)
                    return Code(403);
                p.Cc = Get(f, "cc");
                p.Email = em;
                p.Failed = 0;
                p.Code = mRandom.Next(1000, 10000).ToString();
                Log.WriteLine("{0} code for +{1}: {2}", code == "-1" ? "SMS" : "Callback", pn, p.Code);
                return Code(code == "-1" ? 201 : 202);
            }

            Pending pend;
            if (!mPending.TryGetValue(pn, out pend))
                return Code(402);
            if (pend.Code != code)
            {
                if (++pend.Failed < 3)
                    return Code(405);
                mPending.Remove(pn);
                return Code(412);
            }
            mPending.Remove(pn);
            if (existing == null)
            {
                existing = NewAccount(pn, pend.Email);
                existing.Phone = pn;
                existing.Cc = pend.Cc;
            }
            return Credentials(existing);
        }

        Account NewAccount(string name, string email)
        {
            const string chars = "abcdefghijkmnpqrstuvwxyz23456789";
            Account a = new Account { Login = (mNextLogin++).ToString(), Name = name, Email = email };
            a.SipPassword = new string(Enumerable.Range(0, 12).Select(i => chars[mRandom.Next(chars.Length)]).ToArray());
            mAccounts[a.Login] = a;
            return a;
        }

        static Reply Credentials(Account a)
        {
            return Json(new JObject { ["l"] = a.Login, ["p"] = a.SipPassword });
        }

        /// <summary>scp.ashx: op (when sent) must match the password; without op a password may only be set once.</summary>
        Reply ChangePassword(Account a, Dictionary<string, string> f)
        {
            string np = Get(f, "np");
            if (np == "")
                return Code(400);
            if (f.ContainsKey("op"))
            {
                if (f["op"] != a.AppPassword)
                    return Code(440);
            }
            else if (!string.IsNullOrEmpty(a.AppPassword))
            {
                return Code(437);
            }
            a.AppPassword = np;
            return Code(200);
        }

        Reply Search(Dictionary<string, string> f)
        {
            string key = f.Keys.FirstOrDefault() ?? "";
            string v = f.ContainsKey(key) ? f[key].Trim() : "";
            JArray res = new JArray();
            if (v == "")
                return Json(res);
            string digits = Digits(v);
            foreach (Account a in mAccounts.Values)
            {
                bool hit;
                switch (key)
                {
                    case "pn": hit = digits != null && a.Phone != "" && a.Phone.EndsWith(digits); break;
                    case "em": hit = string.Equals(a.Email, v, StringComparison.OrdinalIgnoreCase); break;
                    case "un": hit = Has(a.Name, v); break;
                    default:
                        hit = Has(a.Name, v) || Has(a.Email, v) || Has(P(a, "fn"), v) || Has(P(a, "ln"), v)
                            || (digits != null && a.Phone.Contains(digits)); break;
                }
                if (!hit)
                    continue;
                res.Add(new JObject
                {
                    ["l"] = a.Login, ["fn"] = P(a, "fn"), ["ln"] = P(a, "ln"), ["em"] = a.Email, ["pn"] = a.Phone,
                    ["cc"] = a.Cc, ["un"] = a.Name, ["os"] = "win", ["co"] = P(a, "co"), ["ci"] = P(a, "ci"),
                    ["fe"] = "", ["ts"] = a.Avatar == null ? "" : Date(a.AvatarDate)
                });
            }
            return Json(res);
        }

        Reply Contacts(Account acc, Dictionary<string, string> f)
        {
            JObject pm = JObject.Parse(Get(f, "params") == "" ? "{}" : f["params"]);
            int id = pm.Value<int?>("id") ?? 0;
            JObject c = acc.Contacts.FirstOrDefault(x => (int)x["id"] == id);
            switch (Get(f, "method"))
            {
                case "getLocal":
                    return Json(new JArray(acc.Contacts.Where(x => id == 0 || x == c)));
                case "addLocal":
                    c = new JObject { ["id"] = acc.NextContactId++ };
                    acc.Contacts.Add(c);
                    break;
                case "setLocal":
                    if (c == null)
                        return Code(429);
                    break;
                case "delLocal":
                    if (c == null)
                        return Code(429);
                    acc.Contacts.Remove(c);
                    return Code(200);
                default:
                    return Code(404);
            }
            c["firstName"] = pm.Value<string>("firstName") ?? "";
            c["lastName"] = pm.Value<string>("lastName") ?? "";
            c["favorite"] = pm.Value<int?>("favorite") ?? 0;
            JArray items = new JArray();
            foreach (JObject it in (pm["items"] as JArray ?? new JArray()).OfType<JObject>())
            {
                int type = it.Value<int?>("type") ?? 0;
                string value = it.Value<string>("value") ?? "";
                string cc = it.Value<string>("countryCode") ?? "";
                // A SIP item names its account by SIP login or, as a search result is added, by user
                // name; a phone item is linked to the account holding that number.
                Account who = type == 1 ? FindByPhone(cc + Digits(value)) ?? FindByPhone(value) : Find(value) ?? FindByName(value);
                items.Add(new JObject
                {
                    ["type"] = type, ["label"] = it.Value<string>("label") ?? "", ["value"] = value, ["countryCode"] = cc,
                    ["login"] = who != null ? who.Login : (type == 1 ? "" : value),
                    ["firstName"] = who != null ? P(who, "fn") : "", ["lastName"] = who != null ? P(who, "ln") : "",
                    ["country"] = who != null ? P(who, "co") : "", ["city"] = who != null ? P(who, "ci") : "",
                    ["email"] = who != null ? who.Email : ""
                });
            }
            c["items"] = items;
            return Json(c);
        }

        /// <summary>ch.ashx: getList (newest first, Range: records=a-b, If-Modified-Since), delRecord, setRead.</summary>
        Reply HistoryCall(Account a, Dictionary<string, string> f, HttpListenerRequest req)
        {
            string cm = Get(f, "cm");
            if (cm == "delRecord" || cm == "setRead")
            {
                JObject pm = JObject.Parse(Get(f, "pm") == "" ? "{}" : f["pm"]);
                List<int> ids = (pm["id"] as JArray ?? new JArray()).Select(x => (int)x).ToList();
                if (cm == "delRecord")
                {
                    a.History.RemoveAll(h => ids.Contains(h.Id));
                    return Code(200);
                }
                foreach (History h in a.History.Where(h => ids.Contains(h.Id)))
                {
                    h.New = 0;
                    h.Ms = "r";
                    h.Modified = DateTime.UtcNow;
                }
                return Json(new JValue("ok"));
            }
            if (cm != "getList")
                return Code(404);

            IEnumerable<History> list = a.History;
            DateTime since;
            bool filter = DateTime.TryParse(req.Headers["If-Modified-Since"], CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out since) && since.Year >= 1900;
            if (filter)
                list = list.Where(h => h.Modified.AddTicks(-(h.Modified.Ticks % TimeSpan.TicksPerSecond)) >= since);
            List<History> all = list.OrderByDescending(h => h.Sdt).ThenByDescending(h => h.Id).ToList();
            if (filter && all.Count == 0)
                return Code(304);
            int from = 0, to = all.Count - 1;
            string range = req.Headers["Range"];
            if (range != null && range.StartsWith("records="))
            {
                string[] ft = range.Substring(8).Split('-');
                from = int.Parse(ft[0]);
                to = Math.Min(int.Parse(ft[1]), all.Count - 1);
            }
            JArray res = new JArray();
            for (int i = from; i <= to; i++)
            {
                History h = all[i];
                res.Add(new JObject
                {
                    ["id"] = h.Id, ["new"] = h.New, ["rs"] = h.Rs, ["dn"] = "", ["s"] = h.S, ["sn"] = "on", ["sb"] = h.Sb,
                    ["sdt"] = Date(h.Sdt), ["mid"] = h.Mid, ["ms"] = h.Ms, ["mb"] = h.Mb, ["cd"] = h.Cd
                });
            }
            Reply r = Json(res);
            r.Range = string.Format("records {0}-{1}/{2}", from, Math.Max(from, to), all.Count);
            return r;
        }

        Reply Rate(string n)
        {
            string number = Digits(n.StartsWith("int") ? n.Substring(3) : n) ?? "";
            string[] best = mRates.Where(r => number.StartsWith(r[0])).OrderByDescending(r => r[0].Length).FirstOrDefault();
            string d = best != null ? best[1] : "";
            double cr = best != null ? double.Parse(best[2], CultureInfo.InvariantCulture) : -1;
            double sr = best != null ? double.Parse(best[3], CultureInfo.InvariantCulture) : -1;
            return Json(new JObject { ["cr"] = new JObject { ["d"] = d, ["r"] = cr }, ["sr"] = new JObject { ["d"] = d, ["r"] = sr } });
        }

        JObject ProfileOf(Account a)
        {
            return new JObject
            {
                ["fn"] = P(a, "fn"), ["ln"] = P(a, "ln"), ["un"] = a.Name, ["em"] = a.Email, ["co"] = P(a, "co"),
                ["ci"] = P(a, "ci"), ["sx"] = P(a, "sx"), ["tz"] = P(a, "tz"), ["bd"] = P(a, "bd"), ["sp"] = P(a, "sp"),
                ["pn"] = a.Phone, ["cc"] = a.Cc
            };
        }

        Account Find(string login)
        {
            Account a;
            return login != null && mAccounts.TryGetValue(login, out a) ? a : null;
        }

        Account FindByPhone(string number)
        {
            string d = Digits(number);
            return d == null ? null : mAccounts.Values.FirstOrDefault(a => a.Phone != "" && a.Phone == d);
        }

        /// <summary>The name typed at sign-in: the registered name, the phone number, or the SIP login.</summary>
        Account FindByName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            return mAccounts.Values.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? FindByPhone(name) ?? Find(name);
        }

        static string P(Account a, string key)
        {
            string v;
            return a.Profile.TryGetValue(key, out v) ? v : "";
        }

        static bool Has(string s, string part)
        {
            return !string.IsNullOrEmpty(s) && s.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>The client sends "NULL" for an empty field.</summary>
        static string Clean(string v)
        {
            return v == "NULL" ? "" : v;
        }

        /// <summary>A number without "+", "00" or separators; null if anything else is in it.</summary>
        static string Digits(string v)
        {
            string d = new string((v ?? "").Where(ch => ch != ' ' && ch != '-').ToArray()).TrimStart('+');
            if (d.StartsWith("00"))
                d = d.Substring(2);
            return d.Length > 0 && d.All(char.IsDigit) ? d : null;
        }

        static string Date(DateTime utc)
        {
            return utc.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }

        static string Get(Dictionary<string, string> d, string key)
        {
            string v;
            return d.TryGetValue(key, out v) ? v : "";
        }

        static void Basic(HttpListenerRequest req, out string user, out string pass)
        {
            user = pass = null;
            string h = req.Headers["Authorization"];
            if (h == null || !h.StartsWith("Basic "))
                return;
            string up = Encoding.UTF8.GetString(Convert.FromBase64String(h.Substring(6).Trim()));
            int i = up.IndexOf(':');
            if (i < 0)
                return;
            user = up.Substring(0, i);
            pass = up.Substring(i + 1);
        }

        /// <summary>
        /// The client's bodies and queries are URL-encoded k=v&amp;… pairs; the first of a key counts.
        /// </summary>
        static Dictionary<string, string> Form(string s)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            foreach (string piece in s.Split('&'))
            {
                int eq = piece.IndexOf('=');
                if (eq > 0 && !d.ContainsKey(piece.Substring(0, eq)))
                    d[piece.Substring(0, eq)] = Uri.UnescapeDataString(piece.Substring(eq + 1));
            }
            return d;
        }

        /// <summary>The data and Content-Type of the first part of a multipart/form-data body.</summary>
        static byte[] FilePart(byte[] body, string contentType, out string type)
        {
            type = "application/octet-stream";
            int b = (contentType ?? "").IndexOf("boundary=");
            if (b < 0)
                return null;
            byte[] delim = Encoding.ASCII.GetBytes("--" + contentType.Substring(b + 9).Trim('"'));
            int start = IndexOf(body, delim, 0);
            int head = start < 0 ? -1 : IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
            if (head < 0)
                return null;
            foreach (string line in Encoding.ASCII.GetString(body, start, head - start).Split('\n'))
            {
                if (line.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase))
                    type = line.Substring(13).Trim();
            }
            head += 4;
            int end = IndexOf(body, Encoding.ASCII.GetBytes("\r\n").Concat(delim).ToArray(), head);
            if (end < 0)
                return null;
            byte[] data = new byte[end - head];
            Array.Copy(body, head, data, 0, data.Length);
            return data;
        }

        static int IndexOf(byte[] hay, byte[] needle, int from)
        {
            for (int i = from; i <= hay.Length - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && hay[i + j] == needle[j])
                    j++;
                if (j == needle.Length)
                    return i;
            }
            return -1;
        }
    }
}
