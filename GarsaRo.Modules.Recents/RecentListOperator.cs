/*
 * Keeps the observable list of recents rows in step with callbacks from the recents, contacts and
 * presence managers. Each callback becomes a queued task, and one background thread, started in
 * the constructor, handles the tasks in arrival order. Most tasks run on the main window's
 * dispatcher through a blocking Invoke, while recent updates run on the worker and dispatch only
 * their list changes. Each task handler ends by setting lastTaskFinished, which the worker polls
 * before taking the next task. The query, add and remove helpers share one reader-writer lock over
 * the rows.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel.Composition;
using System.Collections.ObjectModel;
using GarsaRo.Infrastructure;
using System.ComponentModel.Composition.Hosting;
using RennoZa.Common.Contacts;
using System.Collections.Concurrent;
using GarsaRo.Modules.Recents;

namespace GarsaRo.Modules.Recents
{
    /// <summary>
    /// Exported through MEF. Its import setters register this object as a client with each manager
    /// the moment it is assigned, so callbacks may start enqueuing tasks before the other imports
    /// arrive.
    /// </summary>
    [Export]
    class RecentsListOperator : IRecentsClient, IContactsClient, IPresenceClient, IAppStateClient, IResetClient
    {
        private IAppState mAppState;
        private IRecentsManager mRecMan;
        private IResetManager mResetMan;
        private IContactsManager mContMan;
        private CompositionContainer mCompCont;
        private WindowsModel mWindModel;
        private IPresenceManager mPresenceMan;
        private ObservableCollection<RecentListViewModel> mRecents;
        /// <summary>
        /// Set by NotifyAppClosing; the worker checks it while idle and between tasks.
        /// </summary>
        private bool requestStop = false;
        public Thread mainThr;
        /// <summary>
        /// Guards mRecents in the get, add and remove helpers; a timeout of -1 waits without limit.
        /// </summary>
        private ReaderWriterLock _lock = new ReaderWriterLock();
        private ConcurrentQueue<RecentsActionData> tasksQueue = new ConcurrentQueue<RecentsActionData>();
        /// <summary>
        /// Cleared by the worker when it starts a task and set by the handler when that task is
        /// done; the worker busy-waits on it before taking the next task.
        /// </summary>
        private bool lastTaskFinished;

        public RecentsListOperator()
        {
            // The worker starts here, before any import is set, which is why thrLoop first polls
            // for the composition container.
            mainThr = new Thread(thrLoop);
            mainThr.Start();
        }
        [Import]
        public IRecentsManager RecMan
        {
            get { return mRecMan; }
            set
            {
                mRecMan = value;
                mRecMan.registerClient(this);
            }
        }
        [Import]
        public IResetManager ResetMan
        {
            get { return mResetMan; }
            set
            {
                mResetMan = value;
                mResetMan.RegisterResetClient(this);
            }
        }
        [Import]
        public IContactsManager ContMan
        {
            get { return mContMan; }
            set
            {
                mContMan = value;
                mContMan.registerClient(this);
            }
        }
        [Import]
        public CompositionContainer CompCont
        {
            get { return mCompCont; }
            set { mCompCont = value; }
        }
        [Import]
        public WindowsModel WindModel
        {
            get { return mWindModel; }
            set { mWindModel = value; }
        }
        [Import]
        public IPresenceManager PresenceMan
        {
            get { return mPresenceMan; }
            set
            {
                mPresenceMan = value;
                mPresenceMan.registerClient(this);
            }
        }
        public ObservableCollection<RecentListViewModel> Recents
        {
            get { return mRecents; }
            set { mRecents = value; }
        }
        public List<RecentListViewModel> getWithNew()
        {
            // Selects rows whose NewRecentsCount string is not "0". The result is a list copied
            // under the reader lock, so callers can iterate it while the collection changes.
            _lock.AcquireReaderLock(-1);
            List<RecentListViewModel> res =
                (from c in mRecents
                 where c.RecentData.NewRecentsCount != "0"
                 select c
                ).ToList();
            _lock.ReleaseReaderLock();
            return res;
        }
        public List<RecentListViewModel> getForID(string ID)
        {
            _lock.AcquireReaderLock(-1);
            List<RecentListViewModel> res =
                (from c in mRecents
                 where c.RecentData.ContactID == ID
                 select c
                ).ToList();
            _lock.ReleaseReaderLock();
            return res;
        }
        public List<RecentListViewModel> getForSip(string sipID)
        {
            // Selects rows holding any non-internal contact item with exactly this address;
            // getForInt below is the same test for internal items.
            _lock.AcquireReaderLock(-1);
            List<RecentListViewModel> res =
                (from c in mRecents
                 where (from it in c.RecentData.ContactItems where !it.IsInt && it.Address == sipID select it).Count() > 0
                 select c
                ).ToList();
            _lock.ReleaseReaderLock();
            return res;
        }
        public List<RecentListViewModel> getForInt(string offID)
        {
            _lock.AcquireReaderLock(-1);
            List<RecentListViewModel> res =
                (from c in mRecents
                 where (from it in c.RecentData.ContactItems where it.IsInt && it.Address == offID select it).Count() > 0
                 select c
                ).ToList();
            _lock.ReleaseReaderLock();
            return res;
        }
        public void addNew(RecentListViewModel newItem)
        {
            _lock.AcquireWriterLock(-1);
            mRecents.Add(newItem);
            _lock.ReleaseWriterLock();
        }
        public void remove(string ID)
        {
            // Removes every row whose ContactID equals ID. The matches are copied first because
            // removing from mRecents while enumerating it would throw.
            _lock.AcquireWriterLock(-1);
            var res = (from c in mRecents where c.RecentData.ContactID == ID select c).ToList();
            foreach (RecentListViewModel it in res)
                mRecents.Remove(it);
            _lock.ReleaseWriterLock();
        }
        public void remove(RecentListViewModel rec)
        {
            _lock.AcquireWriterLock(-1);
            mRecents.Remove(rec);
            _lock.ReleaseWriterLock();
        }

        public void reqUpdateRecent(RecentItem stat, bool forceEarliers)
        {
            // These req methods only enqueue and return at once; the work happens later on the
            // worker thread in FIFO order.
            RecentsActionData data = new RecentsActionData(RecentsActionEnum.UpdateRecent, stat, forceEarliers);
            tasksQueue.Enqueue(data);
        }
        public void reqUpdateNewRecentCount(Dictionary<string, int> newCounts)
        {
            RecentsActionData data = new RecentsActionData(RecentsActionEnum.UpdateNewRecentCount, newCounts, false);
            tasksQueue.Enqueue(data);
        }
        public void reqDeleteRecent(string conID)
        {
            RecentsActionData data = new RecentsActionData(RecentsActionEnum.DeleteRecent, conID, false);
            tasksQueue.Enqueue(data);
        }
        public void reqClearRecent()
        {
            // An empty contact ID is the clear-all signal: RecentDelete empties the whole list for
            // it.
            RecentsActionData data = new RecentsActionData(RecentsActionEnum.DeleteRecent, "", false);
            tasksQueue.Enqueue(data);
        }
        public void reqUpdateContact(Contact con)
        {
            RecentsActionData data = new RecentsActionData(RecentsActionEnum.UpdateContact, con, false);
            tasksQueue.Enqueue(data);
        }
        public void reqDeleteContact(string conID)
        {
            RecentsActionData data = new RecentsActionData(RecentsActionEnum.DeleteContact, conID, false);
            tasksQueue.Enqueue(data);
        }
        public void reqUpdateStatus(ContactStatus stat)
        {
            RecentsActionData data = new RecentsActionData(RecentsActionEnum.UpdateStatus, stat, false);
            tasksQueue.Enqueue(data);
        }
        private void thrLoop()
        {
            // Retries every 100 ms until the container is imported and an IAppState can be
            // resolved. Resolution errors are swallowed, so the loop simply tries again.
            while (mAppState == null)
            {
                if (mCompCont != null)
                {
                    try
                    {
                        mAppState = mCompCont.GetExportedValue<IAppState>();
                        mAppState.RegisterAppStateClient(this);
                    }
                    catch { }
                }
                Thread.Sleep(100);
            }
            while (requestStop == false)
            {
                // Idles at below-normal priority, polling every millisecond. On stop it breaks out
                // with the queue possibly empty; TryDequeue then fails, the loop continues, and
                // the outer condition ends the thread.
                while (tasksQueue.Count == 0)
                {
                    mainThr.Priority = ThreadPriority.BelowNormal;
                    Thread.Sleep(1);
                    if (requestStop) break;
                }
                mainThr.Priority = ThreadPriority.Normal;
                RecentsActionData it;
                if (!tasksQueue.TryDequeue(out it))
                {
                    Console.WriteLine("Dequeue problem");
                    continue;
                }
                // Every case except UpdateNewRecentCount checks the payload type before clearing
                // lastTaskFinished. A mismatched or null payload, such as a null contact ID, is
                // dropped without any wait.
                switch (it.Action)
                {
                    case RecentsActionEnum.UpdateNewRecentCount:
                        lastTaskFinished = false;
                        Dictionary<string, int> newCounts = it.Data as Dictionary<string, int>;
                        // Dispatcher.Invoke blocks until the handler has run on the UI thread, so
                        // lastTaskFinished is already true when the wait below begins.
                        mWindModel.MainWindow.Dispatcher.Invoke(new Action<Dictionary<string, int>>(NewRecentCountUpdate), newCounts);
                        break;
                    case RecentsActionEnum.UpdateRecent:
                        if (!(it.Data is RecentItem)) break;
                        lastTaskFinished = false;
                        RecentItem rec = it.Data as RecentItem;
                        // Runs on this worker thread, not the dispatcher; it marshals only its own
                        // list changes.
                        RecentAddOrUpdate(rec, it.ForceEarlier);
                        break;
                    case RecentsActionEnum.DeleteRecent:
                        if (!(it.Data is String)) break;
                        lastTaskFinished = false;
                        string itemID = it.Data as string;
                        mWindModel.MainWindow.Dispatcher.Invoke(new Action<string>(RecentDelete), itemID);
                        break;
                    case RecentsActionEnum.UpdateContact:
                        if (!(it.Data is Contact)) break;
                        lastTaskFinished = false;
                        Contact con = it.Data as Contact;
                        mWindModel.MainWindow.Dispatcher.Invoke(new Action<Contact>(ContactAddOrUpdate), con);
                        break;
                    case RecentsActionEnum.DeleteContact:
                        if (!(it.Data is String)) break;
                        lastTaskFinished = false;
                        string conID = it.Data as string;
                        mWindModel.MainWindow.Dispatcher.Invoke(new Action<string>(ContactDelete), conID);
                        break;
                    case RecentsActionEnum.UpdateStatus:
                        if (!(it.Data is ContactStatus)) break;
                        lastTaskFinished = false;
                        ContactStatus stat = it.Data as ContactStatus;
                        mWindModel.MainWindow.Dispatcher.Invoke(new Action<ContactStatus>(UpdateStatus), stat);
                        break;
                    default:
                        break;
                }
                // Waits for the current handler to report completion before the next task is
                // dequeued, which keeps tasks strictly one at a time.
                while (!lastTaskFinished)
                {
                    mainThr.Priority = ThreadPriority.BelowNormal;
                    Thread.Sleep(1);
                }
                if (tasksQueue.Count == 0)
                    mainThr.Priority = ThreadPriority.Normal;
            }
        }
        private void ContactAddOrUpdate(Contact con)
        {
            if (con != null)
            {
                // Matches rows by contact ID first. Only if none match does it try the last
                // profile's Login as a SIP address, and then that profile's Value as an internal
                // address.
                List<RecentListViewModel> toUpdate = getForID(con.Id);
                if (toUpdate.Count == 0)
                {
                    toUpdate = getForSip(con.Profiles.itemAt(con.Profiles.Count() - 1).Login);
                    if (toUpdate.Count == 0)
                        toUpdate = getForInt(con.Profiles.itemAt(con.Profiles.Count() - 1).Value);
                }
                foreach (var item in toUpdate)
                    item.updateContact(con);
            }
            lastTaskFinished = true;
        }
        private void ContactDelete(string contactID)
        {
            // Changes no rows; it only releases the worker's wait.
            lastTaskFinished = true;
        }
        /// <summary>
        /// Rows with a count whose address is absent from newCounts are reset to zero and hidden; then
        /// every row matching a key in newCounts by SIP address gets that count shown.
        /// </summary>
        private void NewRecentCountUpdate(Dictionary<string, int> newCounts)
        {
            List<RecentListViewModel> rowsWithNew = getWithNew();
            for (int i = 0; i < rowsWithNew.Count; i++)
            {
                if (!newCounts.ContainsKey(rowsWithNew[i].RecentData.CurrentAddress))
                {
                    rowsWithNew[i].RecentData.NewRecentsCount = "0";
                    rowsWithNew[i].RecentData.NewRecentsVis = false;
                }
            }
            // Example: with newCounts {"x": 2}, a row showing "3" whose current address is "y"
            // drops to "0" and is hidden, while every row with a SIP item "x" shows "2". The first
            // pass matches on CurrentAddress, this one on SIP contact items.
            foreach (KeyValuePair<string, int> it in newCounts)
            {
                var res = getForSip(it.Key);
                foreach (var item in res)
                {
                    item.RecentData.NewRecentsCount = it.Value.ToString();
                    item.RecentData.NewRecentsVis = true;
                }
            }
            lastTaskFinished = true;
        }
        private void RecentAddOrUpdate(RecentItem rec, bool forceEarlier)
        {
            // A null lookup ends the task with no change. An empty result gets a new unknown
            // contact, so the recent still gets a row.
            List<Contact> resCon = mContMan.requestContactsForAddressOnFly(rec.Address, rec.AddressInt);
            if (resCon == null)
            {
                lastTaskFinished = true;
                return;
            }
            if (resCon.Count == 0)
                resCon.Add(mContMan.addUnknownContactOnFly(rec.Address, rec.AddressInt, rec.DisplayName));
            List<RecentListViewModel> itemsToRemove = new List<RecentListViewModel>();
            // Walks backward so RemoveAt(i) does not shift entries not yet visited. Contacts that
            // already have rows leave resCon, and their rows are kept for the update pass.
            // Example: contacts [A, B] with a row only for A leave resCon as [B] and put A's row
            // in itemsToRemove.
            for (int i = resCon.Count - 1; i >= 0; i--)
            {
                var res = getForID(resCon[i].Id);
                if (res.Count > 0)
                {
                    foreach (var it in getForID(resCon[i].Id))
                    {
                        itemsToRemove.Add(it);
                    }
                    resCon.RemoveAt(i);
                }
            }

            foreach (var con in resCon)
            {
                // Each remaining contact gets a new row. Filling the data and inserting the row
                // run on the dispatcher at Send, its highest priority, and block this thread until
                // done. Presence is requested only for non-internal addresses.
                RecentListViewModel item = mCompCont.GetExportedValue<RecentListViewModel>();
                item.updateContact(con);
                mWindModel.MainWindow.Dispatcher.Invoke(new Action<RecentItem, bool>(item.updateData), System.Windows.Threading.DispatcherPriority.Send, rec, forceEarlier);
                mWindModel.MainWindow.Dispatcher.Invoke(new Action<RecentListViewModel>(addNew), System.Windows.Threading.DispatcherPriority.Send, item);
                if (rec.AddressInt == false)
                    mPresenceMan.requestPresence(this, rec.Address);
            }
            foreach (var item in itemsToRemove)
            {
                // A row that needUpdate accepts is removed, updated here on the worker thread,
                // then appended again, so it ends up last in mRecents.
                if (item.needUpdate(rec))
                {
                    mWindModel.MainWindow.Dispatcher.Invoke(new Action<RecentListViewModel>(remove), System.Windows.Threading.DispatcherPriority.Send, item);
                    item.updateData(rec, forceEarlier);
                    mWindModel.MainWindow.Dispatcher.Invoke(new Action<RecentListViewModel>(addNew), System.Windows.Threading.DispatcherPriority.Send, item);
                }
            }
            lastTaskFinished = true;
        }
        private void RecentDelete(string contactID)
        {
            // Runs on the UI thread. A non-empty ID removes that contact's rows and asks the
            // recents manager for recents again. The reader lock taken by getForID is already
            // released before the writer lock is requested, since one thread cannot take the
            // writer lock while holding a reader lock.
            if (!String.IsNullOrEmpty(contactID))
            {
                var items = getForID(contactID);
                _lock.AcquireWriterLock(-1);
                foreach (var it in items)
                {
                    mRecents.Remove(it);
                }
                _lock.ReleaseWriterLock();
                mRecMan.requestRecents(this);
                lastTaskFinished = true;
            }
            else
            {
                _lock.AcquireWriterLock(-1);
                // An empty or null ID clears the whole list.
                mRecents.Clear();
                _lock.ReleaseWriterLock();
                lastTaskFinished = true;
            }
        }
        private void UpdateStatus(ContactStatus status)
        {
            // The status's ContactID is matched against rows' SIP addresses, not against row
            // ContactIDs.
            var items = getForSip(status.ContactID);
            foreach (var it in items)
            {
                it.updatePresence(status);
            }
            lastTaskFinished = true;
        }
        private RecentListViewModel getItemWithContactID(string contID)
        {
            // Returns the first row for the contact ID, or null when there is none;
            // getUnknownItemWithAddress does the same by internal or SIP address.
            var res = getForID(contID);
            if (res.Count > 0)
                return res[0];
            return null;
        }
        private RecentListViewModel getUnknownItemWithAddress(string addr, bool isInt)
        {
            if (isInt)
            {
                var res = getForInt(addr);
                if (res.Count > 0)
                    return res[0];
            }
            else
            {
                var res = getForSip(addr);
                if (res.Count > 0)
                    return res[0];
            }
            return null;
        }

        public void onStatusUpdate(object status)
        {
            if (status is ContactStatus)
                reqUpdateStatus(status as ContactStatus);
        }
        public void onRecentsReady(object cntList)
        {
            // Queues an update for each recent with forceEarliers set. It then queues a deletion
            // by ContactID for every row whose current address and internal flag match no incoming
            // recent. The deletions run after the updates because the queue is FIFO.
            if (cntList is List<RecentItem>)
            {
                List<RecentListViewModel> itemsToRemove = new List<RecentListViewModel>();
                List<RecentItem> recents = cntList as List<RecentItem>;
                foreach (RecentItem it in recents)
                    reqUpdateRecent(it, true);
                foreach (RecentListViewModel row in mRecents)
                {
                    if (recents.Where(rec => row.RecentData.CurrentAddress == rec.Address
                        && row.RecentData.CurrentAddressInt == rec.AddressInt).Count() == 0)
                    {
                        itemsToRemove.Add(row);
                    }
                }
                foreach (RecentListViewModel it in itemsToRemove)
                    reqDeleteRecent(it.RecentData.ContactID);
            }
        }
        public void onRecentReady(object cnt, bool allData)
        {
            if (cnt is RecentItem)
            {
                RecentItem item = cnt as RecentItem;
                reqUpdateRecent(item, false);
            }
        }
        public bool onRecentUpdate(object cnt)
        {
            // Returns false in every case, after queuing any RecentItem update.
            if (cnt is RecentItem)
            {
                RecentItem item = cnt as RecentItem;
                reqUpdateRecent(item, false);
            }
            return false;
        }
        public void onNewRecentsCount(Dictionary<string, int> li)
        {
            reqUpdateNewRecentCount(li);
        }
        public void onContactsReady(object cntList)
        {
            if (cntList is List<Contact>)
            {
                List<Contact> contacts = cntList as List<Contact>;
                foreach (Contact it in contacts)
                    reqUpdateContact(it);
            }
        }
        public void onContactReady(object cnt)
        {
            if (cnt is Contact)
                reqUpdateContact(cnt as Contact);
        }
        public void onContactUpdate(object cnt)
        {
            if (cnt is Contact)
                reqUpdateContact(cnt as Contact);
        }
        public void onContactRemove(string contactID)
        {
            reqDeleteContact(contactID);
        }
        public void NotifyAppClosing()
        {
            requestStop = true;
        }
        public void onRecentWholeRemoved(string contactId)
        {
            reqDeleteRecent(contactId);
        }
        public void onRecentItemRemoved(string itemId)
        {
            // The item ID takes the same path as a whole-contact removal, so RecentDelete matches
            // it against row ContactIDs.
            reqDeleteRecent(itemId);
        }
        public bool RequestReset()
        {
            // Blocks the caller until the list is empty, polling every 100 ms and queuing the
            // clear again after every 21 polls, about 2.1 s. It returns true whenever it returns.
            reqClearRecent();
            int waitAfter = 0;
            while (mRecents.Count > 0)
            {
                waitAfter++;
                Thread.Sleep(100);
                if (waitAfter > 20)
                {
                    waitAfter = 0;
                    reqClearRecent();
                }
            }
            return true;
        }

        public void RequestResetThreaded(bool aReportFinish)
        {
            // Runs the blocking reset on its own thread so the caller returns at once. When
            // aReportFinish is set, the result goes to the reset manager.
            Thread resetThread = new Thread(() =>
            {
                bool resoReset = RequestReset();
                if (aReportFinish)
                {
                    Console.WriteLine("SA1033");
                    mResetMan.TakeReport(this, resoReset);
                }
            });
            resetThread.Start();
        }
    }

    /// <summary>
    /// Queue entry fixed at construction: the action, its payload (a RecentItem, contact ID string,
    /// count dictionary, Contact or ContactStatus, depending on the action) and the forceEarlier
    /// flag, which only UpdateRecent reads.
    /// </summary>
    class RecentsActionData
    {
        public RecentsActionData(RecentsActionEnum action, object data, bool earlier = false)
        {
            Action = action;
            Data = data;
            ForceEarlier = earlier;
        }

        public RecentsActionEnum Action { get; private set; }
        public object Data { get; private set; }
        public bool ForceEarlier { get; private set; }
    }

    /// <summary>
    /// One-way converter for grouping rows by date: a DateTime becomes DateToString's label and
    /// anything else an empty string, while ConvertBack returns null.
    /// </summary>
    [ValueConversion(typeof(System.DateTime), typeof(string))]
    public class RecentsListGroupByDate : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is System.DateTime)
            {
                System.DateTime dt = (System.DateTime)value;
                return DateToString.getString(dt);
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Exported holder for the details list. The collection is created up front, so Items starts
    /// non-null until the setter replaces it.
    /// </summary>
    [Export]
    public class RecentDetailsViewData
    {
        private ObservableCollection<RecentDetailsItemViewData> mItems = new ObservableCollection<RecentDetailsItemViewData>();
        public RecentDetailsViewData()
        {
        }
        public ObservableCollection<RecentDetailsItemViewData> Items
        {
            get { return mItems; }
            set { mItems = value; }
        }
    }
}
