/*
 * One signed-in AppCenter, shared by all AppCenterJobsTests, that also acts as the five short
 * listeners and records every callback. The constructor follows a fixed sequence. It starts
 * AppCenter with XDG_CONFIG_HOME pointing at a temp folder and adds the listeners. It then creates
 * the SIP profile, opens the user's databases and adds a registering account 0 and a
 * non-registering SMS account 1. Callbacks append to lists under one lock, and the wait helpers
 * poll those lists under the same lock for up to ten seconds. Dispose shuts the phone down and
 * deletes the temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using RennoZa.App;
using RennoZa.App.DataTypes;
using RennoZa.App.Interfaces;
using RennoZa.Common.Chat;
using RennoZa.Common.DataTypes;
using RennoZa.Common.Enumerations;
using RennoZa.Common.History;
using SipEngine;
using Xunit;

namespace GarsaRo.Tests.App
{
    /// <summary>
    /// AppCenter is a singleton over singleton stores, so its tests run alone, one after another.
    /// </summary>
    [CollectionDefinition("AppCenter", DisableParallelization = true)]
    public class AppCenterCollection : ICollectionFixture<SignedInPhone>
    {
    }

    /// <summary>
    /// AppCenter started with its data in a temp folder and signed in the way RennoZaModel does it
    /// (RennoZaModel's sign-in), with one listener for the short interfaces that
    /// stores history and chat the way the Recents store does (SQLite3Recent).
    /// </summary>
    public sealed class SignedInPhone : IViewAppStatusShort, IViewCallStateShort, IViewChatMessageShort,
        IViewHistoryShort, IViewPresenceShort, IDisposable
    {
        /// <summary>
        /// Used both for the profile and for the To and From URIs built in Deliver and in the
        /// tests.
        /// </summary>
        public const string User = "alice";
        public const string Domain = "pbx.example";

        /// <summary>
        /// The GUID makes the folder unique to this fixture instance. Dispose deletes it.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "garsaro-app-" + Guid.NewGuid().ToString("N"));
        public readonly AppCenter App;

        /// <summary>
        /// Guards all five lists. Listener callbacks and every condition run by Until take it.
        /// </summary>
        private readonly object gate = new object();
        /// <summary>
        /// Pairs of account id and status. HasStatus relies on Tuple's value equality to find an
        /// exact pair.
        /// </summary>
        private readonly List<Tuple<int, pjsip_status_code>> statuses = new List<Tuple<int, pjsip_status_code>>();
        /// <summary>
        /// Appended by every call callback and never cleared, so events from earlier tests remain
        /// and WaitCall returns the earliest match.
        /// </summary>
        private readonly List<CallEvent> calls = new List<CallEvent>();
        /// <summary>
        /// Each pair holds the message together with the status read at callback time, so a later
        /// change to the same ChatMessage does not alter what was recorded.
        /// </summary>
        private readonly List<Tuple<ChatMessage, string>> chats = new List<Tuple<ChatMessage, string>>();
        private readonly List<string> history = new List<string>();
        private readonly List<string> presence = new List<string>();

        /// <summary>
        /// Copies of the call flags taken at the moment of the callback, not a live view of
        /// AppCallInfo.
        /// </summary>
        public class CallEvent
        {
            public string Kind, CallId, Remote;
            public bool Incoming, Confirmed, LocalHold, ActiveAudio;
        }

        public SignedInPhone()
        {
            // users.db goes to %APPDATA%\<ProductName>; Mono takes that folder from XDG_CONFIG_HOME.
            string appData = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder);
            AppCenter.Initialize();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            App = AppCenter.Instance;

            // The listeners are added before any account is created, so they are in place when
            // sign-in starts raising status and call events.
            App.addAppStatusShortListener(this);
            App.addPresenceShortListener(this);
            App.addHistoryShortListener(this);
            App.addCallStateShortListener(this);
            App.addChatMessageShortListener(this);

            // The returned id is the key for reading the profile back as a UserDef.
            string userID = App.CreateOrUpdateDbSipUserProfile(Domain, "5060", User, "secret", "Alice");
            UserDef user = App.getUserDataFromFile(userID);

            // The data folder is set ahead of InitializeDBs and ReadAppData, under mainDataFolder
            // and named after the user.
            App.setDataFolder(Path.Combine(App.mainDataFolder, user.UserName));
            App.AppConf.SetVideoFPS(15);
            App.InitializeDBs();
            App.ReadAppData();

            AppAccInfo acc = NewAccount(user);
            acc.doRegistration = true;
            acc.use_ice = true;
            // STUN is added for the account's domain before initializePhone, and the account
            // itself is added only after the phone and RegisterThread are started.
            App.AddStun(acc.domain);
            App.initializePhone();
            App.RegisterThread();
            // Added first, this account is the one the tests address as index 0.
            App.AddAccountInfo(acc);
            App.PublishUserComment(0);

            // The second account does not register; it reaches the SMS gateway ("int" numbers).
            AppAccInfo accInt = NewAccount(user);
            accInt.doRegistration = false;
            // The third argument is the same "int" the SMS test puts in front of its number.
            accInt.dests.Add(new ServerDef("sms." + Domain, "", "int"));
            App.AddAccountInfo(accInt);
            // The user data is saved for account index 0, and the login data is saved after it.
            App.SaveUserData(0);
            App.SaveAppDataLogin();
        }

        /// <summary>
        /// Both accounts take the domain and port from the first server entry of the profile.
        /// Convert.ToInt32 throws FormatException on a non-numeric port; it is "5060" here.
        /// </summary>
        private static AppAccInfo NewAccount(UserDef user)
        {
            AppAccInfo acc = new AppAccInfo();
            acc.dispName = user.DisplayName;
            acc.realm = "*";
            acc.scheme = "digest";
            acc.username = user.UserName;
            acc.authorization = user.UserName;
            acc.data = user.Password;
            acc.domain = user.Server[0].Server;
            acc.domainPort = Convert.ToInt32(user.Server[0].Port);
            acc.userID = user.UserName;
            acc.transport = EnumTransportType.UDP;
            return acc;
        }

        public void Dispose()
        {
            // The phone is shut down before the folder is deleted. Only IOException from the
            // delete is swallowed; other exceptions propagate.
            App.PhoneDeinitialize();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        #region what the tests wait for

        public bool Until(Func<bool> condition)
        {
            // SpinUntil re-evaluates the condition under the lock until it holds or ten seconds
            // pass, and returns false on timeout.
            return SpinWait.SpinUntil(() => { lock (gate) return condition(); }, TimeSpan.FromSeconds(10));
        }

        public bool HasStatus(int accId, pjsip_status_code status)
        {
            return Until(() => statuses.Contains(Tuple.Create(accId, status)));
        }

        public CallEvent WaitCall(Func<CallEvent, bool> match)
        {
            CallEvent found = null;
            // found is assigned inside the condition, so the matching event is returned after the
            // lock is released. A timeout fails the test with the message.
            Assert.True(Until(() => (found = calls.FirstOrDefault(match)) != null), "call event not seen");
            return found;
        }

        public ChatMessage WaitChat(Func<ChatMessage, string, bool> match)
        {
            Tuple<ChatMessage, string> found = null;
            Assert.True(Until(() => (found = chats.FirstOrDefault(c => match(c.Item1, c.Item2))) != null), "chat message not seen");
            return found.Item1;
        }

        public bool HasPresence(string line)
        {
            return Until(() => presence.Contains(line));
        }

        /// <summary>
        /// The history entry with this id as UserData.db holds it, once the listener has stored it.
        /// </summary>
        public HistoryDataItem Stored(string id)
        {
            // First waits until the listener has recorded this id, which happens only after the
            // database write in UpdateHistory.
            Assert.True(Until(() => history.Contains(id)), "history entry not stored");
            SQLite3History db = SQLite3History.getInstance();
            db.oneCallTable_update(id);
            // Index 0 of the current history table is read after oneCallTable_update(id), so the
            // test relies on that call putting this id's entry first.
            return db.getHistoryItemAtInd(0, EHistoryTableType.httCurrentHistory);
        }

        /// <summary>
        /// A MESSAGE from the network, as the engine queues it.
        /// </summary>
        public void Deliver(string from, string body)
        {
            thread_sms_message mes = new thread_sms_message();
            // A fresh id per message, addressed to the signed-in user.
            mes.id = Guid.NewGuid().ToString("N");
            mes.from = from;
            mes.to = "<sip:" + User + "@" + Domain + ">";
            mes.body = body;
            Queue<thread_sms_message> queue = ClassPhone.instance().mesQueue;
            // Queue<T> is not thread-safe, so the enqueue is done under a lock on the queue
            // instance.
            lock (queue)
            {
                queue.Enqueue(mes);
            }
        }

        #endregion

        #region listeners

        public void AppStatusChanged(IAppAccInfo newAppAccInfo)
        {
            lock (gate) statuses.Add(Tuple.Create(newAppAccInfo.Id, newAppAccInfo.Status));
        }

        public void AppStatusLoggedOut()
        {
        }

        private void Record(string kind, AppCallInfo aci)
        {
            // The fields are copied before taking the lock, which keeps the locked section down to
            // the list append.
            CallEvent e = new CallEvent();
            e.Kind = kind;
            e.CallId = aci.call_id;
            e.Remote = aci.remote_info;
            e.Incoming = aci.currState.IsIncoming;
            e.Confirmed = aci.currState.IsConfirmed;
            e.LocalHold = aci.currState.IsLocalHold;
            e.ActiveAudio = aci.currState.IsActiveAudio;
            lock (gate) calls.Add(e);
        }

        /// <summary>
        /// "new", "end" and "changed" are the Kind strings the tests match on.
        /// </summary>
        public void CallStateNewCall(AppCallInfo newACI) { Record("new", newACI); }

        public void CallStateEndCall(AppCallInfo newACI) { Record("end", newACI); }

        public void CallStateChanged(AppCallInfo newACI) { Record("changed", newACI); }

        public void CallsViewUpdate()
        {
        }

        public void NewChatMessage(ChatMessage newCMI)
        {
            // The message is written to the chat database before it is recorded, so when WaitChat
            // sees it the row read by the tests already exists.
            SQLite3Chat.getInstance().updateChatItem(newCMI);
            lock (gate) chats.Add(Tuple.Create(newCMI, newCMI.Status));
        }

        public void UpdateHistory(HistoryDataItem newHDI)
        {
            // Stored into UserData.db before the id is recorded, which lets Stored read the
            // database as soon as the id appears.
            SQLite3History.getInstance().updateHistoryItem(newHDI, true);
            lock (gate) history.Add(newHDI.Id);
        }

        public void GetOnNewPresenceLine(string presenceLine)
        {
            // The line is stored as received, so HasPresence compares it whole.
            lock (gate) presence.Add(presenceLine);
        }

        #endregion
    }
}
