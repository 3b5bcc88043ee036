/*
 * Keeps a list of contact view models in step with the contacts and presence managers. Callbacks
 * from those managers only enqueue ContactsActionData items. A worker thread, started by the
 * constructor, first waits until composition has supplied the container and app-state registration
 * succeeds. It then dequeues one item at a time, runs the matching handler on the main window's
 * dispatcher, and waits for that handler to set lastTaskFinished before taking the next item.
 * Lookups and changes to the collection go through a reader-writer lock. NotifyAppClosing sets
 * requestStop to end the loop, and a reset clears the list through the same queue.
 */
namespace GarsaRo.Modules.Contacts
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel.Composition;
    using GarsaRo.Infrastructure;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Threading;
    using System.ComponentModel.Composition.Hosting;
    using System.Collections.Concurrent;
    using RennoZa.Common.Contacts;

    /// <summary>
    /// Implements the client interfaces so the imported managers can call back into it; those
    /// callbacks queue work instead of changing Contacts on the calling thread.
    /// </summary>
    [Export]
    class ContactsListOperator:IContactsClient, IPresenceClient, IAppStateClient, IResetClient
    {
        /// <summary>
        /// 管理 ContactsListOperator的reset，用這與 IResetClient的唯一識別
        /// </summary>
        [Import]
        public IResetManager ResetMan
        {
            get
            {
                return mResetMan;
            }
            // Registration happens in the setter, so composition assigning this import is what
            // enrolls the operator for resets; each assignment registers again.
            set
            {
                mResetMan = value;
                mResetMan.RegisterResetClient(this);
            }
        }

        [Import]
        public IContactsManager ContMan 
        {
            get 
            {
                return mContMan;
            } 
            
            // As with ResetMan, assigning the import registers this object as a client of the
            // contacts manager.
            set 
            {
                mContMan = value;
                mContMan.registerClient(this);
            } 
        }

        /// <summary>
        /// thrLoop polls this until composition sets it, then resolves IAppState from it.
        /// ContactAddOrUpdate also builds its new rows from it.
        /// </summary>
        [Import]
        public CompositionContainer CompCont 
        {
            get 
            {
                return mCompCont;
            } 
            set 
            {
                mCompCont = value;
            } 
        }

        [Import]
        public WindowsModel WindModel 
        {
            get
            {
                return mWindModel;
            }

            set
            {
                mWindModel = value;
            }
        }

        [Import]
        public IPresenceManager PresenceMan 
        {
            get 
            {
                return mPresenceMan;
            } 
            // Assigning the import registers this object for presence callbacks; presence requests
            // in ContactAddOrUpdate go through the same manager.
            set
            {
                mPresenceMan = value;
                mPresenceMan.registerClient(this);
            } 
        }

        /// <summary>
        /// mContacts has no initializer, so a list must be assigned here before any handler adds or
        /// looks up rows.
        /// </summary>
        public ObservableCollection<ContactListViewModel> Contacts 
        {
            get 
            {
                return mContacts;
            } 
            set 
            {
                mContacts = value;
            } 
        }

        /// <param name="ID">用ID key搜尋到聯絡人資訊</param>
        /// <returns>找到的清單</returns>
        public List<ContactListViewModel> getForID(string ID)
        {
            // Matches are copied into a new list under the reader lock, so callers can iterate the
            // result while the worker thread changes mContacts.
            _lock.AcquireReaderLock(System.Threading.Timeout.Infinite);
            List<ContactListViewModel> result = (
                from c in mContacts
                where c.ContactData.ContactID == ID
                select c).ToList<ContactListViewModel>();
            _lock.ReleaseReaderLock();
            return result;
        }

        public List<ContactListViewModel> getAll() 
        {
            // Returns a snapshot of every row, taken under the reader lock.
            _lock.AcquireReaderLock(Timeout.Infinite);
            List<ContactListViewModel> result = (
                from c in mContacts                
                select c).ToList<ContactListViewModel>();
            _lock.ReleaseReaderLock();
            return result;
        }

        /// <param name="sipID">用MainItem sip addr和Items sip addr key搜尋到聯絡人資訊</param>
        /// <returns>找到的清單</returns>
        public List<ContactListViewModel> getForSip(string sipID)
        {
            // A row matches when its main item, or any of its contact items, has HasSip set and
            // carries the given address. The filter works per row, so a row matching in both
            // places is returned once.
            _lock.AcquireReaderLock(System.Threading.Timeout.Infinite);
            List<ContactListViewModel> result = (
                from c in mContacts
                where (c.ContactData.MainItem.HasSip && c.ContactData.MainItem.AddrSip == sipID) ||
                    (from it in c.ContactData.ContactItems
                    where it.HasSip && it.AddrSip == sipID
                    select it).Count() > 0
                select c).ToList<ContactListViewModel>();
            _lock.ReleaseReaderLock();
            return result;
        }

        public List<ContactListViewModel> getForInt(string offID)
        {
            // Uses the same per-row match as getForSip, but on HasOff and AddrOff.
            _lock.AcquireReaderLock(System.Threading.Timeout.Infinite);
            List<ContactListViewModel> result = (
                from c in mContacts
                where (c.ContactData.MainItem.HasOff && c.ContactData.MainItem.AddrOff == offID) ||
                    (from it in c.ContactData.ContactItems
                     where it.HasOff && it.AddrOff == offID
                     select it).Count() > 0
                select c).ToList<ContactListViewModel>();
            _lock.ReleaseReaderLock();
            return result;
        }

        public void addNew(ContactListViewModel newItem) 
        {
                // The writer lock keeps reader snapshots from overlapping the insert.
                _lock.AcquireWriterLock(System.Threading.Timeout.Infinite);
                mContacts.Add(newItem);                
                _lock.ReleaseWriterLock();
        }

        public void remove(string ID) 
        {            
            _lock.AcquireWriterLock(System.Threading.Timeout.Infinite);
            // Matches are copied out first because removing from mContacts while the query still
            // enumerates it would throw. An ID with no rows leaves the list unchanged.
            List<ContactListViewModel> lst = (
                    from c in mContacts
                    where c.ContactData.ContactID == ID
                    select c).ToList<ContactListViewModel>();
            foreach (ContactListViewModel cnt in lst) 
            {
                mContacts.Remove(cnt);
            }
            _lock.ReleaseWriterLock();
        }

        public void clear() 
        {
                _lock.AcquireWriterLock(System.Threading.Timeout.Infinite);
                mContacts.Clear();                
                _lock.ReleaseWriterLock();
        }
        
        public void reqUpdateContact(Contact con) 
        {
            // Each req method only enqueues and returns. The worker thread applies the queued
            // actions in the order they were added.
            ContactsActionData tempAct = new ContactsActionData(ContactsActionEnum.UpdateContact, con);
            tasksQueue.Enqueue(tempAct);
        }

        public void reqDeleteContact(string conID) 
        {
            ContactsActionData tempAct = new ContactsActionData(ContactsActionEnum.DeleteContact, conID);
            tasksQueue.Enqueue(tempAct);
        }

        public void reqClearContacts() 
        {
            // A clear is encoded as a delete with an empty ID, which ContactDelete treats as
            // clear-all.
            ContactsActionData tempAct = new ContactsActionData(ContactsActionEnum.DeleteContact, "");
            tasksQueue.Enqueue(tempAct);
        }

        public void reqUpdateStatus(ContactStatus stat) 
        {
            ContactsActionData tempAct = new ContactsActionData(ContactsActionEnum.UpdateStatus, stat);
            tasksQueue.Enqueue(tempAct);
        }

        private void thrLoop() 
        {
            // The constructor starts this thread before composition fills the imports. The thread
            // therefore retries every 100 ms until CompCont is set and IAppState can be resolved
            // and registered with. A failed lookup is swallowed and tried again.
            while (mAppState == null)
            {
                if (mCompCont != null)
                {
                    try
                    {
                        mAppState = mCompCont.GetExportedValue<IAppState>();
                        mAppState.RegisterAppStateClient(this);
                    }
                    catch
                    {
                    }
                }
                Thread.Sleep(100);
            }

            while (!requestStop) 
            {
                // While idle, the thread drops to below-normal priority and polls the queue every
                // millisecond. The break leaves only this wait; TryDequeue then fails on the empty
                // queue and the outer loop re-checks requestStop.
                while (tasksQueue.Count == 0 )                
                {
                    mainThr.Priority = ThreadPriority.BelowNormal;
                    Thread.Sleep(1);
                    if (requestStop) 
                    {
                        break;
                    }
                }
                mainThr.Priority = ThreadPriority.Normal;
                ContactsActionData tempAct;
                if (tasksQueue.TryDequeue(out tempAct)) 
                {
                    switch (tempAct.Action)
                    {
                        case ContactsActionEnum.UpdateContact:
                            // Each case dispatches only when Data has the expected type.
                            // Dispatcher.Invoke runs the handler on the UI thread, so the
                            // collection change happens there, and it blocks this thread until the
                            // handler returns.
                            if (tempAct.Data is Contact)
                            {
                                lastTaskFinished = false;
                                var con = tempAct.Data as Contact;
                                mWindModel.MainWindow.Dispatcher.Invoke(new Action<Contact>(ContactAddOrUpdate),con);
                            }
                            break;
                        case ContactsActionEnum.DeleteContact:
                            if (tempAct.Data is string)
                            {
                                lastTaskFinished = false;
                                var conID = tempAct.Data as string;
                                mWindModel.MainWindow.Dispatcher.Invoke(new Action<string>(ContactDelete), conID);
                            }
                            break;
                        case ContactsActionEnum.UpdateStatus:
                            if (tempAct.Data is ContactStatus)
                            {
                                lastTaskFinished = false;
                                var stat = tempAct.Data as ContactStatus;
                                mWindModel.MainWindow.Dispatcher.Invoke(new Action<ContactStatus>(UpdateStatus), stat);
                            }
                            break;
                    }
                    // Actions apply strictly one at a time. Priority returns to normal here only
                    // when nothing else is queued; otherwise the next pass restores it.
                    while (!lastTaskFinished)
                    {
                        mainThr.Priority = ThreadPriority.BelowNormal;
                        Thread.Sleep(1);
                    }
                    if (tasksQueue.Count == 0)
                        mainThr.Priority = ThreadPriority.Normal;
                }
            }
        }
                
        /// <summary>
        /// Runs on the dispatcher thread. An unknown ID gets one new row, built from the container
        /// and filled from the contact. For a known ID, all its rows are removed; for each removed
        /// row a fresh one is built and added, and the removed instance is also refreshed from the
        /// same contact. So one existing row for an ID yields one new row in the list. Both
        /// branches request presence for the main SIP address and for every item with HasSip.
        /// </summary>
        private void ContactAddOrUpdate(Contact con) 
        {
            List<ContactListViewModel> lst = null;
            lst = getForID(con.Id);
            if (lst.Count == 0)
            {
                ContactListViewModel cn = CompCont.GetExportedValue<ContactListViewModel>();
                cn.ContactData.ContactID = con.Id;
                cn.updateData(con);
                addNew(cn);
                if (cn.ContactData.MainItem.HasSip)
                {
                    mPresenceMan.requestPresence(this,cn.ContactData.MainItem.AddrSip);
                }
                foreach (ContactItemDataModel cnItem in cn.ContactData.ContactItems)
                {
                    if (cnItem.HasSip)
                    {
                        mPresenceMan.requestPresence(this, cnItem.AddrSip);
                    }
                }
            }
            else
            {                
                remove(con.Id);
                foreach (ContactListViewModel cnt in lst)
                {
                    ContactListViewModel cn = CompCont.GetExportedValue<ContactListViewModel>();
                    cn.ContactData.ContactID = con.Id;
                    cn.updateData(con);
                    addNew(cn);
                    cnt.updateData(con);
                    if (cn.ContactData.MainItem.HasSip)
                    {
                        mPresenceMan.requestPresence(this, cn.ContactData.MainItem.AddrSip);
                    }
                    foreach (ContactItemDataModel cnItem in cn.ContactData.ContactItems)
                    {
                        if (cnItem.HasSip)
                        {
                            mPresenceMan.requestPresence(this, cnItem.AddrSip);
                        }
                    }
                }
            }
            // Setting the flag releases the worker's wait in thrLoop. Each dispatched handler must
            // end by setting it, or the worker never takes the next task.
            lastTaskFinished = true;
        }

        private void ContactDelete( string contactID)
        {
            // An empty or null ID clears every row; this is how reqClearContacts reaches clear().
            if (!string.IsNullOrEmpty(contactID))
            {
                remove(contactID);
            }
            else
            {
                clear();
            }
            lastTaskFinished = true;
        }

        private void UpdateStatus(ContactStatus status) 
        {   
            // The status's ContactID is matched against SIP addresses, not contact IDs, so every
            // row carrying that SIP address on its main item or any other item gets the presence
            // update.
            List<ContactListViewModel> lst = getForSip(status.ContactID);
            foreach (ContactListViewModel cnt in lst)
            {
                cnt.ContactData.updatePresence(status);
            }
            lastTaskFinished = true;
        }

        #region Implement IContactsClient and IPresenceClient
        public void onStatusUpdate(object status)
        {
            // Callbacks arrive typed as object; anything not of the expected type is dropped
            // without notice.
            if (!(status is ContactStatus))
            {
                return;
            }
            reqUpdateStatus(status as ContactStatus);
        }

        public void onContactsReady(object cntList)
        {
            if (!(cntList is List<Contact>))
            {
                return;
            }
            // Each contact becomes its own queued update, in list order, rather than being applied
            // as one batch.
            List<Contact> cons = cntList as List<Contact>;
            foreach (Contact cn in cons)
            {
                reqUpdateContact(cn);
            }
        }

        public void onContactReady(object cnt) 
        {
            if (!(cnt is Contact))
            {
                return;
            }
            reqUpdateContact(cnt as Contact);
        }

        public void onContactUpdate(object cnt)
        {
            if (!(cnt is Contact))
            {
                return;
            }
            reqUpdateContact(cnt as Contact);
        }

        public void onContactRemove(string contactID)
        {
            reqDeleteContact(contactID);
        }

        /// <summary>
        /// Both are no-ops; the link to the contacts manager is made in the ContMan setter.
        /// </summary>
        public void registerContactManager(IContactsManager mng) 
        {
            return;
        }

        public void unregisterContactManager() 
        {
            return;
        }
        #endregion

        #region Implement IAppStateClient
        public void NotifyAppClosing() 
        {
            // Only sets the flag. The worker notices it at its next poll, after any task already
            // in progress has finished.
            requestStop = true;
        }
        #endregion

        #region Implement IResetClient
        public bool RequestReset()
        {
            // Blocks the calling thread until mContacts is empty, checking every 100 ms. After 21
            // checks (about 2.1 s) without success, it queues another clear and starts counting
            // again. It returns true whenever it returns.
            reqClearContacts();
            int cap = 0; 
            while (mContacts.Count > 0)
            {
                cap++;
                Thread.Sleep(100);
                if (cap > 20)
                {
                    reqClearContacts();
                    cap = 0;
                }
            }
            return true;
        }

        public void RequestResetThreaded(bool aReportFinish)
        {
            // Runs the blocking RequestReset on a separate thread so the caller returns at once.
            // The reset manager receives the result only when aReportFinish is true.
            Thread tempThr = new Thread(new ThreadStart(() =>
            {
                bool reply = RequestReset();
                if (aReportFinish)
                {
                    Console.WriteLine("SA1031");
                    mResetMan.TakeReport(this, reply);
                }
            }));

            tempThr.Start(); 
        }
        #endregion

        #region invisitible to others precious data
        /// <summary>
        /// _lock guards mContacts in the lookup and mutation helpers. tasksQueue is concurrent
        /// because callers enqueue while the worker thread dequeues.
        /// </summary>
        private ReaderWriterLock _lock = new ReaderWriterLock();
        private IResetManager mResetMan;
        private IAppState mAppState;
        private IContactsManager mContMan;
        private CompositionContainer mCompCont;
        private WindowsModel mWindModel;
        private IPresenceManager mPresenceMan;
        private ConcurrentQueue<ContactsActionData> tasksQueue = new ConcurrentQueue<ContactsActionData>(); 
        private ObservableCollection<ContactListViewModel> mContacts;
        /// <summary>
        /// Plain bools shared between the worker and other threads. lastTaskFinished starts false,
        /// and each dispatched handler sets it to true.
        /// </summary>
        private bool requestStop;
        public Thread mainThr;
        private bool lastTaskFinished;
        #endregion

        public ContactsListOperator() 
        {
            // Starting the worker here means it runs before the imports are assigned, which is why
            // thrLoop begins by waiting for CompCont.
            mainThr = new Thread(new ThreadStart(thrLoop));
            mainThr.Start();
        }
    }

    /// <summary>
    /// One queued request: Action picks the handler, and Data carries its argument, which is a
    /// Contact, a contact ID string (empty for clear-all) or a ContactStatus. Both are fixed at
    /// construction.
    /// </summary>
    class ContactsActionData 
    {
        public ContactsActionData(ContactsActionEnum action, object data) 
        {
            Action = action;
            Data = data;
        }

        public ContactsActionEnum Action
        {
            get;
            private set;
        }

        public object Data 
        {
            get;
            private set;
        }
    }
}
