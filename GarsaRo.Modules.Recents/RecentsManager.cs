/*
 * Keeps the local recent-activity list (chats, SMS, calls and voicemails) in a SQLite store, in
 * step with the server history, and pushes changes to registered recents clients. A background
 * loop started by RequestServerHistory runs SyncOnce, which asks the web API for a record count;
 * resHistoryCount then starts paged downloads that resDownloadHistory handles one page at a time
 * until the count is reached. Downloaded rows go to the chat or history manager, which call back
 * into onMessageUpdate or onHistoryUpdate; those write the store and fan the item out through
 * updateItem to every client. InitializeManager must run before any method that touches the store,
 * and the stored sync-from and sync-to dates carry progress between cycles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using RennoZa.Common.Logger;
using System.Threading;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Threading;
using GarsaRo.Infrastructure;
using Microsoft.Practices.Prism.Regions;
using RennoZa.App;
using System.Text.RegularExpressions;
using RennoZa.Common.Recent;
using RennoZa.Common.Recent.DataTypes;
using RennoZa.Common.Chat;
using RennoZa.Common.History;

namespace GarsaRo.Modules.Recents
{
    /// <summary>
    /// Exported as one shared MEF part under both its own type and IRecentsManager, so every
    /// importer gets the same instance and its client list, request maps and sync state.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    [Export(typeof(IRecentsManager))]
    public class RecentsManager : IRecentsManager, IChatClient, IHistoryClient, IAppStateClient
    {


        private readonly int timeOffset = 5; //Time interval in minutes in which we allow to remove not synced data

        /// <summary>
        /// Matches a message body ending in a tilde and a bracketed READ marker; group 1 is the
        /// text inside the marker, which resDownloadHistory uses as the message id when the server
        /// row has none.
        /// </summary>
        private static string lReadMessageMatcher = @"~{1}\[READ:(.*?)\]$";
        /// <summary>
        /// Same shape as the READ pattern but for a CONF marker; it is tried only when the READ
        /// pattern does not match.
        /// </summary>
        private static string lConfirmationMessageMatcher = @"~{1}\[CONF:(.*?)\]$";
        /// <summary>
        /// Maps the index returned by WebApiProfile to the recent item whose display name the reply
        /// fills in; resDelegate reads it by the reply's ReqID.
        /// </summary>
        private Dictionary<int, RecentItem> recDic = new Dictionary<int, RecentItem>();
        /// <summary>
        /// Total record count reported by the count request; resDownloadHistory compares each
        /// page's TO value against it to decide whether to request another page.
        /// </summary>
        private int size;
        /// <summary>
        /// Companion to recDic under the same request index, holding the contact that the profile
        /// reply updates.
        /// </summary>
        private Dictionary<int, RennoZa.Common.Contacts.Contact> conDic = new Dictionary<int, RennoZa.Common.Contacts.Contact>();
        /// <summary>
        /// Registered recents clients. Every loop that fans out to them copies the list first, so a
        /// callback that registers or unregisters does not break the loop.
        /// </summary>
        List<IRecentsClient> clients = new List<IRecentsClient>();
        /// <summary>
        /// Volatile because the pool-thread loop reads it while NotifyAppClosing clears it from
        /// another thread; true also means a loop is already running.
        /// </summary>
        private volatile bool _keepGoing;

        /// <summary>
        /// Local items up to the start of the current sync, captured in SyncOnce and read in
        /// resHistoryCount; a new SyncOnce replaces it.
        /// </summary>
        private List<RecentItem> tempList;

        CompositionContainer mCompCont;
        private WindowsModel mWindModel;
        private ICollapsWindow mColWind;
        private AppCenter appCe;
        private ApplicationData mAppData;
        private IContactsManager mContactsMan;
        private PelneDex mRennoZa;
        private IAppState mAppState;
        private IWebApi mWebApi;
        private SQLite3Recent mRecentsDB;
        private IChatManager mChatMan;
        private IHistoryManager mHistMan;

        
        /// <summary>
        /// MEF calls this with the container; it is also handed to two view assistants as a static,
        /// so creating a second manager would replace their container.
        /// </summary>
        [ImportingConstructor]
        public RecentsManager(CompositionContainer container)
        {
            this.mCompCont = container;
            MessageViewAssistant.CompContainer = container;
            RecentListItemViewAssistant.CompContainer = container;
            this.appCe = AppCenter.Instance;
        }

        #region IRecentsManager implementation

        [Import]
        public WindowsModel WindModel
        {
            set { mWindModel = value; }
            get { return mWindModel; }
        }

        [Import]
        public ApplicationData AppData
        {
            get { return this.mAppData; }
            set { this.mAppData = value; }
        }

        [Import]
        public IContactsManager ContactsMan
        {
            get { return this.mContactsMan; }
            set { this.mContactsMan = value; }
        }

        [Import]
        public PelneDex RennoZa
        {
            get { return this.mRennoZa; }
            set { this.mRennoZa = value; }
        }

        [Import]
        public IWebApi WebApi
        {
            get { return this.mWebApi; }
            set { this.mWebApi = value; }
        }

        #region THREADED METHODS

        /// <summary>
        /// Runs on its own thread from requestRecents. The result is posted to the UI dispatcher
        /// and dropped if the caller unregistered while the query ran.
        /// </summary>
        private void getRecentsThreaded(IRecentsClient caller)
        {
            List<RecentItem> result = mRecentsDB.getThreadsTableRecent();
            if (clients.Contains(caller) == true)
            {
                mWindModel.MainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<List<RecentItem>>(caller.onRecentsReady), result);
            }
        }

        /// <summary>
        /// Loads up to limit rows for the given addresses from the date, asking for one extra row
        /// to learn whether more exist. With limit 20 and 21 rows back, rows 1 to 20 are kept and
        /// bEndReached stays false; with 15 rows back, all 15 are returned and bEndReached is true.
        /// </summary>
        private void getRecentThreadedFromDate(IRecentsClient caller, List<string> addr, List<bool> isInt, DateTime date, int limit)
        {
            bool bEndReached = false;
            List<RecentItem> result = mRecentsDB.getRecentTableFromCertainDate(addr, isInt, date, limit + 1);

            if (result.Count == (limit + 1))
            {
                bEndReached = false;
                result=result.GetRange(1, limit);
            }
            else
            {
                bEndReached = true;
            }

            //records still pending or downloading after 1 minute are marked as error
            IEnumerable<RecentItem> errors = result.Where(u => (u.MessStatus == "Pending" || u.MessStatus == "Downloading")
                && (DateTime.Now - u.DateAdded) > new TimeSpan(0, 1, 0));
            foreach (RecentItem ri in errors)
                ri.MessStatus = "Error";

            // As in getRecentsThreaded, the reply goes through the UI dispatcher and only to a
            // caller still in the client list.
            if (clients.Contains(caller) == true)
            {
                mWindModel.MainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<List<RecentItem>, bool>(caller.onRecentReady), result, bEndReached);
            }
        }

        /// <summary>
        /// Runs on a thread started by updateItem. Every client is offered the item, then the
        /// unseen-event handling below runs only for new chats or SMS and missed calls or new
        /// voicemails that are not yet synchronized.
        /// </summary>
        private void updateRecentItemThreaded(RecentItem newRI)
        //updates all recent-items with the newRI if the recent-item is already loaded
        {
            // Copy of the client list, so clients added or removed during the callbacks do not
            // disturb the loop.
            List<IRecentsClient> tempLists = clients.Select(c => c).ToList();

            bool seen = false;
            foreach (IRecentsClient c in tempLists)
            {
                // A client returns true when it already shows the item; one such client is enough
                // to mark the item seen.
                if (c.onRecentUpdate(newRI))
                    seen = true;  
            }

            if ((newRI.ItemType == EnumRecentType.CHAT && newRI.MessStatus == "New")
                || (newRI.ItemType == EnumRecentType.SMS && newRI.MessStatus == "New")
                || ((newRI.ItemType == EnumRecentType.CALL || newRI.ItemType == EnumRecentType.VOICEMAIL) && (newRI.CallType == CallTypeE.MissedCall || newRI.CallType == CallTypeE.VoicemailNew)))
            {
                // Items built from server downloads are marked synchronized, so this alert path
                // only fires for items that have not been synchronized.
                if (newRI.Synchronized == false)
                {
                    if (seen)
                    {
                        List<string> ids = new List<string>();
                        ids.Add(newRI.ID);
                        mRecentsDB.setCertainRecentSeen(ids);
                    }
                    if (newRI.ItemType == EnumRecentType.CHAT)
                    {
                        mRennoZa.PlayResource(18);
                    }
                    // The collapsed window is resolved lazily on first use and flashed on the UI
                    // thread, since this method runs on a worker thread.
                    mWindModel.MainWindow.Dispatcher.Invoke(new Action(() =>
                        {
                            if (mColWind == null)
                            {
                                mColWind = mCompCont.GetExportedValue<ICollapsWindow>();
                            }
                            mColWind.StartFlash();
                        }));
                    NotifyRecentsClientNewCount(mRecentsDB.getRecentsNewList());//only when unseen event is inserted
                }
            }
        }
    #endregion

        /// <summary>
        /// Reads the per-key new counts from the store and passes them to every client;
        /// resDownloadHistory calls it after each page.
        /// </summary>
        public void notifyNewCount()
        {
            NotifyRecentsClientNewCount(mRecentsDB.getRecentsNewList());
        }

        public void RequestServerHistory()
        {
            // Runs on a pool thread for the whole app lifetime. NotifyAppClosing clears _keepGoing
            // and ends the loop. Each contact sync asks again: a running loop then syncs once more
            // rather than being started twice.
            if (_keepGoing)
            {
                SyncOnce();
                return;
            }
            _keepGoing = true;
            // The loop first registers for app-state events so NotifyAppClosing can stop it, then
            // syncs when all four dependencies are set and waits 900 one-second sleeps (15
            // minutes). Checking _keepGoing each second lets shutdown end the wait within about a
            // second.
            ThreadPool.QueueUserWorkItem(resp =>
                {
                    mAppState = mCompCont.GetExportedValue<IAppState>();
                    mAppState.RegisterAppStateClient(this);
                    while (_keepGoing)
                    {
                        if ((mWebApi != null) && (mRecentsDB != null) && (mChatMan != null) && (mHistMan != null))
                        {
                            SyncOnce();
                        }
                        int loopCnt = 0;
                        while (loopCnt++ < 900 && _keepGoing)
                            Thread.Sleep(1000);
                    }
                });
        }

        /// <summary>
        /// Starts one sync cycle. The first request only asks for the record count, and resHistoryCount
        /// follows it with the paged download.
        /// </summary>
        public void SyncOnce()
        {
            // Without the web API, the store, or the chat and history managers, the call does
            // nothing.
            if ((mWebApi != null) && (mRecentsDB != null) && (mChatMan != null) && (mHistMan != null))
            {
                string strNow = global::RennoZa.Common.SQLite3.SQLite3Base.convertDateTimeToSort(DateTime.Now);
                List<RecentItem> notSynced;
                DateTime maxRecoverDateTime;
                try
                {
                    // The modified-since date comes from the last item in the not-synchronized
                    // list, moved back timeOffset minutes; with no such item, the last item from
                    // getItemsByDate with a limit of 1 is used instead. An item added at 10:20
                    // gives 10:15.
                    notSynced = mRecentsDB.getNotSynchronizedItemsByDate(strNow, null);
                    if (notSynced.Count == 0)
                    {
                        notSynced = mRecentsDB.getItemsByDate(strNow, 1);
                    }
                    maxRecoverDateTime = notSynced[notSynced.Count - 1].DateAdded;
                    maxRecoverDateTime = maxRecoverDateTime.AddMinutes(-timeOffset);
                }
                catch
                {
                    maxRecoverDateTime = DateTime.MinValue;
                }

                // A stored sync-from date after the 1900 mark means an earlier download did not
                // reach its end, so the date is reset to MinValue and the full history is fetched
                // again.
                DateTime syncFromInDB = mRecentsDB.getDateSyncedFrom();
                if (syncFromInDB > new DateTime(1900, 1, 1, 1, 1, 1))
                {
                    maxRecoverDateTime = DateTime.MinValue;
                }

                DateTime fromDateTime = maxRecoverDateTime;
                DateTime toDateTime = DateTime.Now;
                string toDateString = global::RennoZa.Common.SQLite3.SQLite3Base.convertDateTimeToSort(toDateTime);
                // Snapshot of local items up to now. resHistoryCount uses it to drop calls and voicemails
                // that never got a server entry id.
                tempList = mRecentsDB.getItemsByDate(toDateString);

                // from 0 and size 0 only fetch the record count (RecSize), which sets the paging
                // in resHistoryCount.
                mWebApi.WebApiGetHistory(resDelegate: resHistoryCount, from: 0, size: 0, lastModSince: fromDateTime);
            }
        }

        /// <summary>
        /// Callback for the count request made by SyncOnce; it removes local calls and voicemails
        /// with no server entry id, records the size and requests the first page.
        /// </summary>
        private void resHistoryCount(WebApiResWrapper<HistoryFullData> result)
        {
            // A 500 response triggers a voicemail update; processing still goes on if the response
            // carries data.
            if (result.ResCode == 500)
            {
                mRennoZa.sendVoicemailUpdate();
            }
            if (result.ResData == null)
                return;
            if (result.ResData.Data == null)
                return;

            DateTime? fromDateTime;
            fromDateTime = null;
            // The modified-since date is read back from the request attributes rather than from a
            // field, so each reply carries the date of the cycle that asked for it; without the
            // key the page request goes out with a null date.
            var temp = result.ReqAtt["data"];
            if (temp is Dictionary<string, object>)
            {
                Dictionary<string, object> requestData = temp as Dictionary<string, object>;
                if (requestData.ContainsKey("MODSINCEDATE"))
                {
                    object o;
                    if (requestData.TryGetValue("MODSINCEDATE", out o))
                    {
                        fromDateTime = (DateTime)o;
                    }
                }
            }

            //Remove items that were not synced (should not be)
            List<RecentItem> unsyncedItems = tempList.Where(a => String.IsNullOrEmpty(a.EntryId) && (a.ItemType == EnumRecentType.CALL || a.ItemType == EnumRecentType.VOICEMAIL)).ToList();
            foreach (RecentItem ri in unsyncedItems)
            {
                mRecentsDB.removeRecentItem(ri.ID);
            }

            size = result.ResData.RecSize;

            // Page size is the record count capped at 99: a count of 40 asks for 40, a count of
            // 250 asks for 99. A count of 0 sends size 0.
            int from = 0;
            int limit = 99; //Value cannot be greater 99
            if (size < limit)
                limit = size;
            mWebApi.WebApiGetHistory(resDownloadHistory, from: from, size: limit, lastModSince: fromDateTime);
        }

        /// <summary>
        /// Fills a chat message from a server row. sn decides whether the address is a number, and
        /// for numbers a leading "int" is cut off, so "int123" becomes "123". Delivery state is
        /// then mapped through UpgradeStatus.
        /// </summary>
        private void initMessage(ref RennoZa.Common.Chat.ChatMessage cm, HistoryData hd)
        {
            if (hd.sn == "on")
            {
                cm.AddressInt = false;
            }
            else if (hd.sn == "off")
            {
                cm.AddressInt = true;
            }
            // The prefix is only cut when the address is a number; with sn neither "on" nor "off",
            // AddressInt keeps whatever value the message already had.
            if (hd.rs.IndexOf("int") == 0 && cm.AddressInt)
            {
                cm.Address = hd.rs.Substring(3);
            }
            else
            {
                cm.Address = hd.rs;
            }
            cm.MessageText = hd.mb;
            cm.MessID = hd.mid;
            // The server send time is parsed and converted to local time; a row whose sdt does not
            // parse throws here.
            cm.DateAdded = DateTime.Parse(hd.sdt).ToLocalTime();
            cm.EntryId = hd.id.ToString();
            cm.ContactID = "";
            // Message attributes are set by the chat manager before Synchronized is set, so the
            // message always leaves this method as synchronized.
            mChatMan.setMessageAtributes(ref cm);
            cm.Synchronized = true;

            // For outgoing rows the display name is cleared; for any other sb value, neither
            // Incoming nor DisplayName is changed.
            if (hd.sb == "in")
            {
                cm.Incoming = true;
                cm.DisplayName = hd.dn;
            }
            else if (hd.sb == "out")
            {
                cm.Incoming = false;
                cm.DisplayName = "";
            }

            if (hd.ms != null)
            {
                // For "s", incoming messages without a message id count as Read. Those with an id
                // move to New and get SendConf when UpgradeStatus reports a change. Outgoing rows
                // become Confirmed without an id and Sent with one.
                if (hd.ms == "s")//sent
                {
                    if (cm.Incoming == true)
                    {
                        if (String.IsNullOrEmpty(hd.mid))
                        {
                            cm.UpgradeStatus("Read");
                        }
                        else if (cm.UpgradeStatus("New"))
                        {
                            cm.SendConf = true;//due to mid=something non-empty added
                        }
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(hd.mid))
                        {
                            cm.UpgradeStatus("Confirmed");
                        }
                        else
                        {
                            cm.UpgradeStatus("Sent");
                        }
                    }

                }
                else if (hd.ms == "d")//delivered
                {
                    if (cm.Incoming == true)
                    {
                        cm.UpgradeStatus("Read");
                    }
                    else
                    {
                        cm.UpgradeStatus("Confirmed");
                    }

                }
                else if (hd.ms == "r")//read
                {
                    cm.UpgradeStatus("Displayed");
                }
            }
        }

        /// <summary>
        /// Fills a call record from a server row. The address rules are the same as in initMessage,
        /// and s with sb picks the call type: c is answered in or out, f is missed in or failed
        /// out, v is voicemail.
        /// </summary>
        private void initCall(ref RennoZa.Common.History.HistoryDataItem hdi, HistoryData hd)
        {
            if (hd.sn == "on")
            {
                hdi.AddressInt = false;
            }
            else if (hd.sn == "off")
            {
                hdi.AddressInt = true;
            }
            if (hd.rs.IndexOf("int") == 0 && hdi.AddressInt)
            {
                hdi.Address = hd.rs.Substring(3);
            }
            else
            {
                hdi.Address = hd.rs;
            }
            // The server time is taken as the end of the call and the start is derived from cd in
            // seconds: sdt 10:05:00 with cd 300 gives DateAdded 10:00:00.
            hdi.DateEdited = DateTime.Parse(hd.sdt).ToLocalTime();
            hdi.Duration = new TimeSpan(0, 0, hd.cd);
            hdi.DateAdded = hdi.DateEdited - hdi.Duration;
            if (hd.sb == "in")
            {
                hdi.DisplayName = hd.dn;
            }
            else
            {
                hdi.DisplayName = "";
            }

            hdi.EntryId = hd.id.ToString();
            hdi.ContactID = "";
            if (hd.s == "c")
            {
                if (hd.sb == "in")
                {
                    hdi.CallType = CallTypeE.CallIn;
                }
                else if (hd.sb == "out")
                {
                    hdi.CallType = CallTypeE.CallOut;
                }

            }
            else if (hd.s == "f")
            {
                if (hd.sb == "in")
                {
                    hdi.CallType = CallTypeE.MissedCall;
                }
                else if (hd.sb == "out")
                {
                    hdi.CallType = CallTypeE.FailedCall;
                }

            }
            else if (hd.s == "v")
            {
                // For voicemails the message id becomes the item Id, and new 0 gives a heard
                // voicemail while new 1 gives a new one; any other value leaves the call type
                // unset.
                hdi.Id = hd.mid;
                if (hd.@new == 0)
                {
                    hdi.CallType = CallTypeE.VoicemailIn;
                }
                else if (hd.@new == 1)
                {
                    hdi.CallType = CallTypeE.VoicemailNew;
                }
            }

            hdi.Synchronized = true;
        }

        /// <summary>
        /// Copies a stored recent item into a new ChatMessage with DateEdited set to now and
        /// SendConf cleared.
        /// </summary>
        private ChatMessage extractMessageFromRecentItem(RecentItem ri)
        {
            ChatMessage cm = new ChatMessage();
            cm.Id = ri.ID;
            cm.DateAdded = ri.DateAdded;
            cm.DateEdited = DateTime.Now;
            cm.Synchronized = ri.Synchronized;
            cm.EntryId = ri.EntryId;
            cm.Incoming = ri.Incomming;
            cm.MessageText = ri.Message;
            cm.Status = ri.MessStatus;
            cm.MessID = ri.MessID;
            cm.AttID = ri.AttID;
            string strAttType = ri.AttType.ToString();
            // An attachment type whose text is "-1" is stored as an empty string; any other value
            // is kept as its text.
            if (strAttType == "-1")
            {
                cm.AttType = String.Empty;
            }
            else
            {
                cm.AttType = strAttType;
            }
            cm.PathThumb = ri.PathThumb;
            cm.PathFull = ri.PathFull;
            cm.SendConf = false;
            return cm;
        }

        /// <summary>
        /// Handles one page of history. Each row is turned into a message or call and passed to its
        /// manager, the sync dates are stored, and the next page is requested until TO reaches the
        /// record count. A 304 or a missing payload ends the cycle without touching the sync dates.
        /// </summary>
        private void resDownloadHistory(WebApiResWrapper<HistoryFullData> result)
        {
            if (result.ResCode == 304)
            {
                return;
            }

            if (result.ResData == null)
                return;

            RennoZa.Common.Chat.ChatMessage cm;
            RennoZa.Common.History.HistoryDataItem hdi;

            DateTime? modDate;
            modDate = null;
            int from = 0;
            int to = 0;

            // FROM and TO are only read when MODSINCEDATE is present, so a page without a
            // modified-since date leaves both at 0.
            var temp = result.ReqAtt["data"];
            if (temp is Dictionary<string, object>)
            {
                Dictionary<string, object> requestData = temp as Dictionary<string, object>;
                if (requestData.ContainsKey("MODSINCEDATE"))
                {
                    object o;
                    if (requestData.TryGetValue("MODSINCEDATE", out o))
                    {
                        modDate = (DateTime)o;
                    }
                    object f;
                    if (requestData.TryGetValue("FROM", out f))
                    {
                        from = (int)f;
                    }
                    object t;
                    if (requestData.TryGetValue("TO", out t))
                    {
                        to = (int)t;
                    }
                }
            }

            DateTime lOldestSyncedOnThisIteration;
            try
            {
                // The first row's time is used as the newest synced time; an empty or missing row
                // list throws and falls back to now.
                lOldestSyncedOnThisIteration = DateTime.Parse(result.ResData.Data.First().sdt).ToLocalTime();
            }
            catch (Exception ex)
            {
                CommonLogger.Error("RecentsManager Error parsing date: " + ex.Message);
                lOldestSyncedOnThisIteration = DateTime.Now;
            }

            saveSyncDateTo(lOldestSyncedOnThisIteration);
            foreach (HistoryData internalHD in result.ResData.Data)
            {
                cm = null;
                hdi = null;
                // Rows with the recipient "system" are skipped.
                if (internalHD.rs != "system")
                {
                    if (internalHD.s == "m")
                    {
                        // With no message id, the id is taken from a READ or CONF marker at the
                        // end of the body, so the row can be matched to a stored message.
                        if (String.IsNullOrEmpty(internalHD.mid))
                        {
                            if (Regex.IsMatch(internalHD.mb, lReadMessageMatcher))
                            {
                                GroupCollection groups = Regex.Match(internalHD.mb, lReadMessageMatcher).Groups;
                                internalHD.mid = groups[1].Value;
                            }
                            else if (Regex.IsMatch(internalHD.mb, lConfirmationMessageMatcher))
                            {
                                GroupCollection groups = Regex.Match(internalHD.mb, lConfirmationMessageMatcher).Groups;
                                internalHD.mid = groups[1].Value;
                            }
                        }
                        if (!String.IsNullOrEmpty(internalHD.mid))
                        {
                            cm = mRecentsDB.getChatMessageByMessID(internalHD.mid);
                        }
                        // A known message gets DateEdited set to now only when its stored status
                        // differs from the server state under statusChanged, before initMessage
                        // overwrites the status.
                        if (cm != null)
                        {
                            if (statusChanged(cm, internalHD))
                            {
                                cm.DateEdited = DateTime.Now;
                            }
                            initMessage(ref cm, internalHD);
                        }
                        else
                        {
                            // An unknown message id falls back to a lookup by server entry id, so
                            // a message stored earlier with only its entry id keeps its local Id
                            // and added date instead of becoming a duplicate.
                            cm = new RennoZa.Common.Chat.ChatMessage();
                            List<string> entryIds = new List<string>();
                            entryIds.Add(internalHD.id.ToString());
                            List<RecentItem> offlineMessages = mRecentsDB.getItemsByEntryIds(entryIds);
                            if (offlineMessages != null && offlineMessages.Count > 0)
                            {
                                cm.Id = offlineMessages[0].ID;
                                cm.DateAdded = offlineMessages[0].DateAdded;
                                if (statusChanged(offlineMessages[0], internalHD))
                                {
                                    cm.DateEdited = DateTime.Now;
                                }
                                else
                                {
                                    cm.DateEdited = offlineMessages[0].DateAdded;
                                }
                            }
                            initMessage(ref cm, internalHD);
                        }
                        mChatMan.processMessage(cm);
                        // lOldestSyncedOnThisIteration ends up as the earliest added date on this
                        // page and becomes the sync-from value below.
                        if (cm.DateAdded < lOldestSyncedOnThisIteration)
                            lOldestSyncedOnThisIteration = cm.DateAdded;
                    }
                    else if (internalHD.s == "c" || internalHD.s == "v" || internalHD.s == "f")
                    {
                        hdi = new RennoZa.Common.History.HistoryDataItem();
                        initCall(ref hdi, internalHD);
                        mHistMan.historyUpdate(hdi);
                        if (hdi.DateAdded < lOldestSyncedOnThisIteration)
                            lOldestSyncedOnThisIteration = hdi.DateAdded;
                    }
                }
            }

            // Unknown display names are requested after each page, then new counts are pushed and
            // the earliest date on the page is stored.
            downloadUnknownDisplayNames();
            notifyNewCount();
            saveSyncDateFrom(lOldestSyncedOnThisIteration);

            // Once TO reaches the record count, unsynchronized local rows are cleared when a
            // modified-since date was used. The sync-from value is then set to the 1900 mark,
            // which SyncOnce reads as a finished download.
            if (to >= size)
            {
                //Remove items that were not synced
                if (modDate != null)
                {
                    removeNotSyncedData(modDate.Value);
                }
                saveSyncDateFrom(new DateTime(1900, 1, 1, 1, 1, 1));
                return;
            }

            from += 100;
            to += 100;

            mWebApi.WebApiGetHistory(resDownloadHistory, from: from, size: to, lastModSince: modDate);
        }

        /// <summary>
        /// Stores the new sync-to date only when it is later than the stored one, so the value
        /// never moves back.
        /// </summary>
        private void saveSyncDateTo(DateTime syncDateTo)
        {
            DateTime syncDateNow = mRecentsDB.getDateSyncedTo();
            if (syncDateTo > syncDateNow)
            {
                appCe.AppConf.SaveDateSyncedTo(syncDateTo);
            }
        }

        /// <summary>
        /// Together with saveSyncDateTo this keeps a span of downloaded history that grows page by
        /// page.
        /// </summary>
        private void saveSyncDateFrom(DateTime syncDateFrom)
        {
            // Only moves the stored sync-from date earlier, unless it holds the 1900 mark of a
            // finished download.
            DateTime syncDateNow = mRecentsDB.getDateSyncedFrom();
            if (syncDateFrom < syncDateNow || syncDateNow <= new DateTime(1900, 1, 1, 1, 1, 1))
            {
                appCe.AppConf.SaveDateSyncedFrom(syncDateFrom);
            }
        }

        /// <summary>
        /// For each unknown contact with at least one profile, the last profile gives the address:
        /// its Value when it is a number and its Login otherwise. A profile request is then sent
        /// and both objects are stored under the returned request index.
        /// </summary>
        private void downloadUnknownDisplayNames()
        {
            List<RennoZa.Common.Contacts.Contact> unknownContacts = mContactsMan.requestUnknownContactsOFly();
            if (unknownContacts != null && unknownContacts.Count > 0)
            {
                foreach (RennoZa.Common.Contacts.Contact unknownContact in unknownContacts)
                {
                    if (unknownContact.Profiles.Count() > 0)
                    {
                        RecentItem ri = new RecentItem();
                        if (unknownContact.Profiles.itemAt(unknownContact.Profiles.Count() - 1).Type == (int)global::RennoZa.Common.Contacts.ContactsDataType.Number)
                        {
                            ri.AddressInt = true;
                            ri.Address = unknownContact.Profiles.itemAt(unknownContact.Profiles.Count() - 1).Value;
                        }
                        else
                        {
                            ri.AddressInt = false;
                            ri.Address = unknownContact.Profiles.itemAt(unknownContact.Profiles.Count() - 1).Login;
                        }
                        int index = WebApi.WebApiProfile(resDelegate, ri.Address);
                        // Dictionary.Add throws if the web API returns an index already in the
                        // map.
                        recDic.Add(index, ri);
                        conDic.Add(index, unknownContact);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes local rows still unsynchronized up to timeOffset minutes after the
        /// modified-since date, so items added just before or during the sync are kept.
        /// </summary>
        private void removeNotSyncedData(DateTime modDate)
        {
            //Remove items that were not synced (should not be) 
            DateTime addedDateTo = modDate.AddMinutes(timeOffset); //At least timeOffset minutes have to pass away before items are considered as not synchronized (and being removed)
            List<RecentItem> unsyncedItems = mRecentsDB.getNotSynchronizedItemsByDate(global::RennoZa.Common.SQLite3.SQLite3Base.convertDateTimeToSort(addedDateTo));
            foreach (RecentItem ri in unsyncedItems)
            {
                mRecentsDB.removeRecentItem(ri.ID);
            }
        }

        /// <summary>
        /// True when the stored status and the server state disagree: Sent but the server is not
        /// "s", Read or Confirmed but the server is neither "d" nor "s", or New but the server is
        /// "r".
        /// </summary>
        private bool statusChanged(RecentItem ri, HistoryData hd)
        {
            if ((ri.MessStatus == "Sent" && hd.ms != "s")
                || (((ri.MessStatus == "Read") || (ri.MessStatus == "Confirmed")) && (hd.ms != "d" && hd.ms != "s"))
                || (ri.MessStatus == "New" && hd.ms == "r"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same test as the RecentItem overload, applied to a ChatMessage's Status.
        /// </summary>
        private bool statusChanged(RennoZa.Common.Chat.ChatMessage cm, HistoryData hd)
        {
            if ((cm.Status == "Sent" && hd.ms != "s")
                || (((cm.Status == "Read") || (cm.Status == "Confirmed")) && (hd.ms != "d" && hd.ms != "s"))
                || (cm.Status == "New" && hd.ms == "r"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Callback for the profile requests from downloadUnknownDisplayNames. A reply whose ReqID
        /// is in neither map, or whose code is not 200, is ignored.
        /// </summary>
        private void resDelegate(WebApiResWrapper<CTpresonalData> result)
        {
            RecentItem ri;
            RennoZa.Common.Contacts.Contact con;
            try
            {
                ri = recDic[result.ReqID];
                con = conDic[result.ReqID];
            }
            catch
            {
                return;
            }
            if (result.ResCode != 200)
            {
                return;
            }
            
            // The name comes from the user name first, then the e-mail, then the phone number, and
            // is copied to the recent item, the contact and its last profile. The profile type
            // becomes Login for a user name, stays as it was for an e-mail, and becomes Login and
            // Number combined for a phone number.
            if (!String.IsNullOrEmpty(result.ResData.un))
            {
                ri.DisplayName = result.ResData.un;
                con.DisplayName=result.ResData.un;
                con.Username = result.ResData.un;
                con.Profiles.itemAt(con.Profiles.Count() - 1).DisplayName = result.ResData.un;
                con.Profiles.itemAt(con.Profiles.Count() - 1).Type = (int)global::RennoZa.Common.Contacts.ContactsDataType.Login;
            }
            else if (!String.IsNullOrEmpty(result.ResData.em))
            {
                ri.DisplayName = result.ResData.em;
                con.DisplayName = result.ResData.em;
                con.Username = result.ResData.em;
                con.Profiles.itemAt(con.Profiles.Count() - 1).DisplayName = result.ResData.em;
            }
            else
            {
                ri.DisplayName = result.ResData.pn;
                con.DisplayName = result.ResData.pn;
                con.Username = result.ResData.pn;
                con.Profiles.itemAt(con.Profiles.Count() - 1).Value = result.ResData.pn;
                con.Profiles.itemAt(con.Profiles.Count() - 1).DisplayName = result.ResData.pn;
                con.Profiles.itemAt(con.Profiles.Count() - 1).Type = (int)(global::RennoZa.Common.Contacts.ContactsDataType.Login | global::RennoZa.Common.Contacts.ContactsDataType.Number);
            }

            // The contact manager gets the changed contact before clients see the item, so clients
            // that read the contact find the new name.
            mContactsMan.updateContactOnFly(con);

            List<IRecentsClient> tempLists =  clients.Select(c => c).ToList();
            foreach (IRecentsClient c in tempLists)
            {
                c.onRecentUpdate(ri);
            }
        }
    #endregion


        #region IRecentsManager implementation

        /// <summary>
        /// The voicemail is first marked heard in the store, then reloaded, so updateItem sends the
        /// stored state to clients; an id with no row changes only the store.
        /// </summary>
        public void setVoicemailAsOld(string ID)
        {
            mRecentsDB.setVoicemailCallType(ID, CallTypeE.VoicemailIn);
            RecentItem temp = getItem(ID);
            if (temp != null)
            {
                updateItem(temp);
            }
        }

        /// <summary>
        /// Opens or creates UserData.db under the user data folder through the shared SQLite3Recent
        /// instance; the other store methods depend on this having run.
        /// </summary>
        public void InitializeManager()
        {
            string path = Path.Combine(mAppData.UserDataPath, "UserData.db");
            mRecentsDB = SQLite3Recent.getInstance();
            mRecentsDB.setFile(path);
            mRecentsDB.Initialize();
        }

        /// <summary>
        /// Duplicate registration is ignored, so a client gets each callback once.
        /// </summary>
        public void registerClient(IRecentsClient client)
        {
            if (clients.Contains(client) == false)
            {
                clients.Add(client);
            }
        }

        public void unregisterClient(IRecentsClient client)
        {
            if (clients.Contains(client) == true)
            {
                clients.Remove(client);
            }
        }

        /// <summary>
        /// Each call starts a new named thread and does not block the caller; the result arrives
        /// through onRecentsReady on the UI thread.
        /// </summary>
        public void requestRecents(IRecentsClient caller)
        //get all recent items
        {
            Thread thread = new Thread(new ThreadStart(()=>getRecentsThreaded(caller)));
            thread.Name = "RecentsManager_getThreads";
            thread.Start();
        }

        public void requestCertainRecent(IRecentsClient caller, List<string> address, List<bool> isInt, DateTime date, int nMsg)
        //get additional recent items (limited by nMsg and date)
        {
            // The address and flag lists are copied before the work is queued, so later changes by
            // the caller do not reach the worker; isInt must have at least as many entries as
            // address.
            List<string> temp = new List<string>();
            List<bool> tempInt = new List<bool>();
            for (int i = 0; i < address.Count; i++)
            {
                temp.Add(address[i]);
                tempInt.Add(isInt[i]);
            }
            ThreadPool.QueueUserWorkItem(resp => getRecentThreadedFromDate(caller, temp, tempInt, date, nMsg));
        }

        /// <summary>
        /// Builds an unknown contact from stored recents for one address, using the first returned
        /// item's display name, with a Number profile for a numeric address or a Login profile
        /// otherwise. Returns null when nothing is stored.
        /// </summary>
        public RennoZa.Common.Contacts.Contact requestContactOnFly(String addres, bool isInt, int limit)
        //get all recent items (limited by limit) and prepare one contact
        {
            List<string> temp = new List<string>();
            temp.Add(addres);
            List<bool> tempInt = new List<bool>();
            tempInt.Add(isInt);
            List<RecentItem> recent = mRecentsDB.getRecentTableFromCertainDate(temp, tempInt, DateTime.Now, limit);
            if (recent != null && recent.Count > 0)
            {
                RennoZa.Common.Contacts.Contact con = new RennoZa.Common.Contacts.Contact();
                con.Unknown = true;
                con.Username = recent[0].DisplayName;
                con.DisplayName = con.Username;
                RennoZa.Common.Contacts.ContactItemProfile cip = new RennoZa.Common.Contacts.ContactItemProfile();
                cip.DisplayName = recent[0].DisplayName;
                if (isInt)
                {
                    cip.Login = "";
                    cip.Value = addres;
                    cip.Type = (int)global::RennoZa.Common.Contacts.ContactsDataType.Number;
                }
                else
                {
                    cip.Login = addres;
                    cip.Value = "";
                    cip.Type = (int)global::RennoZa.Common.Contacts.ContactsDataType.Login;
                }
                con.Profiles.itemAdd(cip);
                return con;
            }
            return null;
        }

        /// <summary>
        /// Returns the first row stored under the id, or null when there is none.
        /// </summary>
        private RecentItem getItem(String id)
        {
            List<RecentItem> temp = mRecentsDB.getItemById(id);
            if (temp != null && temp.Count > 0)
            {
                return temp[0];
            }
            return null;
        }
        
        /// <summary>
        /// Hands the item to updateRecentItemThreaded on a new named thread, so client callbacks
        /// and alerts do not run on the caller's thread.
        /// </summary>
        public void updateItem(RecentItem con)
        {
            Thread thread = new Thread(new ThreadStart(()=>updateRecentItemThreaded(con)));
            thread.Name = "RecentsManager_updateRecentItemThreaded";
            thread.Start();
        }

        /// <summary>
        /// Sends the new-count map to every client, iterating over a copy of the list.
        /// </summary>
        private void NotifyRecentsClientNewCount(Dictionary<String, int> li)
		{
            List<IRecentsClient> tempLists = clients.Select(v => v).ToList();
			foreach (IRecentsClient l in tempLists)
			{
                l.onNewRecentsCount(li);
			}
        }

        /// <summary>
        /// Gathers every address of the contact: a Login flag adds the login as a named address, a
        /// Number flag adds the value as a numeric one, and a profile with both flags adds two
        /// entries. A contact that cannot be found does nothing.
        /// </summary>
        public void RemoveHistoryWith(string contactID)
        {
            RennoZa.Common.Contacts.Contact con = mContactsMan.requestContactOnFly(contactID);
            if (con == null)
            {
                return;
            }
            List<string> addrs = new List<string>();
            List<bool> isInts = new List<bool>();
            foreach (var cip in con.Profiles)
            {
                if ((cip.Type & (int)global::RennoZa.Common.Contacts.ContactsDataType.Login) > 0)
                {
                    addrs.Add(cip.Login);
                    isInts.Add(false);
                }
                if ((cip.Type & (int)global::RennoZa.Common.Contacts.ContactsDataType.Number) > 0)
                {
                    addrs.Add(cip.Value);
                    isInts.Add(true);
                }

            }
            // Removal runs on a pool thread; each client is then told through the UI dispatcher,
            // one synchronous call at a time.
            ThreadPool.QueueUserWorkItem(_ =>
                {
                    removeRecentThreaded(addrs, isInts);
                    foreach (IRecentsClient rc in clients.Select(v => v).ToList())
                    {
                        mWindModel.MainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<string>(rc.onRecentWholeRemoved), contactID);
                    }
                });
        }

        /// <summary>
        /// Voicemail rows under the id are also deleted through the voicemail service before the
        /// store row is removed and clients are notified.
        /// </summary>
        public void RemoveHistoryCallItem(string itemID)
        {
            List<RecentItem> ris = mRecentsDB.getItemById(itemID);
            foreach (RecentItem ri in ris)
            {
                if (ri.ItemType == EnumRecentType.VOICEMAIL)
                {
                    mRennoZa.VoicemailDelete(ri.ID);
                }
            }
            mRecentsDB.removeRecentItem(itemID);
            List<IRecentsClient> recClients = clients.Select(v => v).ToList();
            foreach (IRecentsClient c in recClients)
            {
                c.onRecentItemRemoved(itemID);
            }
        }

        /// <summary>
        /// Removes the store row and notifies clients without any server or voicemail call.
        /// </summary>
        public void RemoveHistoryMessItem(string itemID)
        {
            mRecentsDB.removeRecentItem(itemID);
            List<IRecentsClient> recClients = clients.Select(v => v).ToList();
            foreach (IRecentsClient c in recClients)
            {
                c.onRecentItemRemoved(itemID);
            }
        }

        /// <summary>
        /// Asks the server to delete the entry; the reply handler does nothing with the result.
        /// </summary>
        public void RemoveOfflineHistory(string entryId)
        {
            mWebApi.WebApiDeleteHistory(resDeleteOfflineHistory, entryId);
        }

        private void resDeleteOfflineHistory(WebApiResWrapper<string> result)
        {

        }

        /// <summary>
        /// Loads every item for the addresses up to now with no limit, so voicemails among them can
        /// be deleted through the voicemail service before the rows go.
        /// </summary>
        private void removeRecentThreaded(List<string> addr, List<bool> isInt)
        {
            List<RecentItem> recent = mRecentsDB.getRecentTableFromCertainDate(addr, isInt, DateTime.Now, null);
            foreach (RecentItem ri in recent)
            {
                if (ri.ItemType == EnumRecentType.VOICEMAIL)
                {

                    mRennoZa.VoicemailDelete(ri.ID);
                }
            }
            mRecentsDB.removeRecentTable(addr, isInt);
        }

        #endregion


        #region IChatClient Members

        /// <summary>
        /// Setting the chat manager also registers this object as its client, which is how
        /// onMessageUpdate gets called.
        /// </summary>
        [Import]
        public IChatManager ChatMan
        {
            get { return this.mChatMan; }
            set 
            {
                this.mChatMan = value;
                this.mChatMan.registerClient(this);
            }
        }

        public void onMessageUpdate(RennoZa.Common.Chat.ChatMessage cm)
        {
            // A leading "int" on a numeric address is removed before the write, matching how
            // initMessage stores numbers.
            if (cm.AddressInt && cm.Address.IndexOf("int") == 0)
            {
                cm.Address = cm.Address.Substring(3);
            }
            mRecentsDB.updateChat(cm);
            RecentItem ri = getItem(cm.Id);
            // When no row exists for the id, ri is null, the exception is swallowed, and the null
            // check below skips the client update.
            try
            {
                ri.Synchronized = cm.Synchronized;
                ri.EntryId = cm.EntryId;
            }
            catch
            {
            }
            if (ri != null)
            {
                updateItem(ri);
            }
        }
        public void onMessageRemoved(string messageID)
        {
        }

        #endregion

        #region IHistoryClient Members

        /// <summary>
        /// Setting the history manager also registers this object as its client, so onHistoryUpdate
        /// receives the calls that resDownloadHistory sends through historyUpdate.
        /// </summary>
        [Import]
        public IHistoryManager HistMan
        {
            get { return this.mHistMan; }
            set 
            {
                this.mHistMan = value; 
                this.mHistMan.registerClient(this); 
            }
        }

        /// <summary>
        /// The contact manager records the address before the store write, then the stored row is
        /// reloaded and sent to clients with the record's sync state and entry id.
        /// </summary>
        public void onHistoryUpdate(RennoZa.Common.History.HistoryDataItem hdi)
        {
            mContactsMan.addOrUpdateUnknownContact(hdi);
            mRecentsDB.updateHistory(hdi);
            RecentItem ri = getItem(hdi.Id);
            try
            {
                ri.Synchronized = hdi.Synchronized;
                ri.EntryId = hdi.EntryId;
            }
            catch
            {
            }
            if (ri != null)
            {
                updateItem(ri);
            }
        }

        public void onHistoryRemoved(string messageID)
        {
        }

        #endregion

        #region IAppStateClient Members

        /// <summary>
        /// Clearing the flag stops the sync loop within about one second; a request already in
        /// flight still completes through its callbacks.
        /// </summary>
        public void NotifyAppClosing()
        {
            _keepGoing = false;
        }

        #endregion
    }
}
