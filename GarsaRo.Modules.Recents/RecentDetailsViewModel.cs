/*
 * Shows the message and call history for one contact or address. setContactAndAddress fills the
 * parallel lists currentAddr and currentAddrInt and asks the recents manager for the newest items.
 * The manager answers through the client callbacks (onRecentReady, onRecentUpdate,
 * onRecentItemRemoved). These switch to the main window's dispatcher and run ItemAddOrUpdate or
 * RemoveItemFromRecentList on the shared Items collection. ItemAddOrUpdate places a date separator
 * and a sender header before runs of items. Their dates are 2 and 1 ticks earlier than the item,
 * so the ascending Date sort on the view shows them above it. The date field holds the oldest
 * loaded item time and is used both for loading older items and for filtering live updates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows.Input;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using GarsaRo.Infrastructure;
using System.Windows;
using RennoZa.Common.Recent.DataTypes;
using RennoZa.Common.History;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Data;
using System.ComponentModel;
using System.Threading;
using RennoZa.Common.Contacts;

namespace GarsaRo.Modules.Recents
{
    [Export]
    public class RecentDetailsViewModel : NotificationObject, IRecentsClient
    {
        private CompositionContainer mCompCont;
        private RecentDetailsViewData mViewData;
        private IRecentsManager mRecentMan;
        private IContactsManager mContactsMan;
        private WindowsModel mWindMod;
        private IChatManager mChatMan;
        private IWebApi mWebApi;
        /// <summary>
        /// Item count for a fresh or refreshed load; ClickLoadExecute asks for this plus
        /// previousmessagesLimit, so 10 + 10 = 20 items older than date.
        /// </summary>
        public readonly int messagesLimit=10;
        /// <summary>
        /// Set by setDate to the oldest loaded real item, or to now when there is none; passed as
        /// the upper bound to requestCertainRecent and used as the threshold in onRecentUpdate.
        /// </summary>
        public DateTime date= DateTime.Now;
        private bool mShowMoreMsgsBtnVis;
        public readonly int previousmessagesLimit=10;
        /// <summary>
        /// currentAddr and currentAddrInt are parallel: index i in both lists describes one address
        /// and its flag, so they are always added to and cleared together.
        /// </summary>
        private List<string> currentAddr=new List<string>();
        private List<bool> currentAddrInt = new List<bool>();
        /// <summary>
        /// Maps the request id returned by WebApiSetAsRead to the ItemIDs sent in that request, so
        /// resultSetAsRead can mark the right rows once the answer arrives.
        /// </summary>
        private Dictionary<int, String[]> dictionarySetAsRead = new Dictionary<int, String[]>();

        /// <summary>
        /// The constructor only creates the commands; the imported properties below are assigned by
        /// MEF after construction, and several of them have side effects.
        /// </summary>
        [ImportingConstructor]
        public RecentDetailsViewModel()
        {
            ClickLoadCommand = new DelegateCommand<object>(ClickLoadExecute);
            ClickGetHistoryCommand = new DelegateCommand<object>(ClickGetHistoryExecute);
            ClickRefreshListCommand = new DelegateCommand<object>(ClickRefreshListExecute);
        }

        [Import]
        public CompositionContainer CompCont
        {
            get { return mCompCont; }
            set { mCompCont = value; }
        }
        [Import]
        public RecentDetailsViewData ViewData
        {
            get { return mViewData; }
            set 
            { 
                // Adds an ascending Date sort to the default view of Items, so the UI order
                // follows Date rather than insertion index; the tick offsets of separators and
                // headers rely on this.
                mViewData = value;
                ApplySortingByDate();
                
            }
        }
        [Import]
        public IRecentsManager RecentMan
        {
            get { return mRecentMan; }
            set { mRecentMan = value;
            // Registers this view model with the manager so it receives the recent callbacks; the
            // imported value must not be null.
            mRecentMan.registerClient(this);
            }
        }
        [Import]
        public IContactsManager ContactsMan
        {
            get { return mContactsMan; }
            set { mContactsMan = value; }
        }
        [Import]
        public WindowsModel WindMod
        {
            get { return mWindMod; }
            set { mWindMod = value; }
        }
        [Import]
        public IChatManager ChatMan
        {
            get { return mChatMan; }
            set { mChatMan = value; }
        }
        [Import]
        public IWebApi WebApi
        {
            get { return mWebApi; }
            set { mWebApi = value; }
        }
        public ICommand ClickGetHistoryCommand
        {
            get;
            private set;
        }
        private void ClickGetHistoryExecute(object obj)
        {
            
            // Runs the one-off synchronisation on a separate named thread so the UI thread is not
            // blocked; any resulting items come back through the client callbacks.
            new Thread(() =>
                {
                    mRecentMan.SyncOnce();
                })
            {Name="RecentManager_Synchronizer"}.Start();
        }
        public ICommand ClickLoadCommand
        {
            get;
            private set;
        }
        private void ClickLoadExecute(object obj)
        {
            // Moves date to the oldest row currently shown, so the request below returns up to 20
            // items older than what is already loaded.
            setDate();

            mRecentMan.requestCertainRecent(this, currentAddr, currentAddrInt, date, messagesLimit + previousmessagesLimit);
        }

        public ICommand ClickRefreshListCommand
        {
            get;
            private set;
        }

        private void ClickRefreshListExecute(Object obj)
        {
            // Clears the list and reloads the newest messagesLimit items from now; date is not
            // recalculated here.
            mViewData.Items.Clear();
            mRecentMan.requestCertainRecent(this, currentAddr, currentAddrInt, DateTime.Now, messagesLimit);
        }

        /// <summary>
        /// Sends the ids of all voicemail rows to the web API to be marked read. Each row uses
        /// EntryId, or ItemID when EntryId is empty, and only ids that parse as integers are sent.
        /// For example, a row with empty EntryId and ItemID "42" sends 42 and remembers "42". If
        /// nothing parses, no request is made.
        /// </summary>
        public void setVoiceMailsAsOld()
        {
            List<RecentDetailsItemViewData> listVm =  mViewData.Items.Where(x => x.CallType == CallTypeE.VoiceMessage).ToList();
            List<int> idVms = new List<int>();
            List<String> IdItems = new List<String>();
            foreach (RecentDetailsItemViewData recVmView in listVm)
            {
                int a;
                String id;
                id = (String.IsNullOrEmpty(recVmView.EntryId)) ? recVmView.ItemID : recVmView.EntryId;
                bool result = Int32.TryParse(id, out a);
                if (result)
                {
                    idVms.Add(a);
                    IdItems.Add(recVmView.ItemID);
                }
            }
            if (idVms.Count > 0)
            {
                int[] ids = idVms.ToArray();
                String[] ItIds=IdItems.ToArray();
                int reqId= mWebApi.WebApiSetAsRead(resultSetAsRead, ids);
                dictionarySetAsRead.Add(reqId, ItIds);
            }
        }
        /// <summary>
        /// Web API callback: only the request id of the result is used. Unknown ids are ignored.
        /// For a known id, every stored ItemID is marked as an old voicemail. The manager is
        /// fetched from the container if it has not been imported yet.
        /// </summary>
        private void resultSetAsRead(WebApiResWrapper<String> result)
        {
            if (dictionarySetAsRead.ContainsKey(result.ReqID))
            {
                String[] ids = dictionarySetAsRead[result.ReqID];
                if (mRecentMan == null)
                {
                    mRecentMan = mCompCont.GetExportedValue<IRecentsManager>();
                }
                 
                foreach (String id in ids)
                {
                    mRecentMan.setVoicemailAsOld(id); 
                }
            
            }
        }
        /// <summary>
        /// Rebuilds the address lists and reloads the view. With a contact id, each profile adds
        /// its Login with flag false and its Value with flag true, so one profile can add two
        /// entries. A contact that cannot be found leaves both lists empty. Without a contact id,
        /// the single address and flag given are used.
        /// </summary>
        public void setContactAndAddress(string contactID,string address, bool isInt)
        {
            currentAddr.Clear();
            currentAddrInt.Clear();
            if (!String.IsNullOrEmpty(contactID))
            {
                Contact c = mContactsMan.requestContactOnFly(contactID);
                int count;
                if (c != null)
                {
                    count = c.Profiles.Count();

                
                    for (int i = 0; i < count; i++)
                    {
                        ContactItemProfile prof = c.Profiles.itemAt(i);
                        if (!string.IsNullOrEmpty(prof.Login))
                        {
                            currentAddr.Add(prof.Login);
                            currentAddrInt.Add(false);
                        }

                        if (!string.IsNullOrEmpty(prof.Value))
                        {
                            currentAddr.Add(prof.Value);
                            currentAddrInt.Add(true);
                        }
                    }
                }
            }
            else 
            {
                currentAddr.Add(address);
                currentAddrInt.Add(isInt);
            
            }
           // setDate runs before the clear, so date reflects the oldest item of the list being
           // replaced, or now if that list was empty.
           setDate();
           mViewData.Items.Clear();
           mRecentMan.requestCertainRecent(this, currentAddr, currentAddrInt, DateTime.Now, messagesLimit);
        }

        /// <summary>
        /// Ignores separator and sender header rows. The nullable cast makes Min return null when
        /// only such rows exist, which falls back to now. For example, rows for a separator, a
        /// header, a message at 10:00 and a message at 11:00 give date = 10:00.
        /// </summary>
        public void setDate()
        {
            if (mViewData.Items.Count > 0)
                date = mViewData.Items.Where(a => a.ItemType != EnumRecentType.ChatSeparater && a.ItemType != EnumRecentType.DateSeparater && a.ItemType != EnumRecentType.RecentSource).Min(x => (DateTime?)x.Date) ?? DateTime.Now;
            else date = DateTime.Now;
        }

        /// <summary>
        /// Linear search over the parallel lists. Both the address and its flag must match, so the
        /// same string stored with the other flag does not count.
        /// </summary>
        public bool checkAddress(string addr, bool isInt)
        {
            for (int i = 0; i < currentAddr.Count; i++)
            {
                if (currentAddr[i].Equals(addr) && (currentAddrInt[i] == isInt))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds a recent item to Items or refreshes the rows already showing it. Message rows match
        /// on ItemID or, when the item has a MessID, on MessageId. All other rows match on ItemID
        /// only. Every matching row is updated in place. A new item gets its read notification sent
        /// and is inserted with the separator and header rows it needs.
        /// </summary>
        public void ItemAddOrUpdate(RecentItem ri)
        {
            List<RecentDetailsItemViewData> tblist = mViewData.Items.Where(x =>
    {
        if (x.ItemType == EnumRecentType.MessageIncoming || x.ItemType == EnumRecentType.MessageOutgoing)
        {
            if (!String.IsNullOrEmpty(ri.MessID))
            {
                return x.ItemID == ri.ID || x.MessageId == ri.MessID;
            }
        }
        return x.ItemID == ri.ID;

    }).ToList();
            if (tblist.Count > 0)
            {
                foreach (RecentDetailsItemViewData item in tblist)
                {
                    item.UpdateRecentData(ri);
                }
            }
            else
            {
                if (ri.Incomming)
                {
                    this.sendReadNotification(ri);
                }
                RecentDetailsItemViewData item = null;
                // For an empty list, the rows are a day separator (2 ticks earlier), a sender
                // header (1 tick earlier) and then the item, which keeps that order under the Date
                // sort.
                if (mViewData.Items.Count == 0)
                {
                    item = mCompCont.GetExportedValue<RecentDetailsItemViewData>();
                    item.ItemType = EnumRecentType.DateSeparater;
                    item.Date = new DateTime(ri.DateAdded.Ticks - 2);
                    item.Info = DateToString.getString(item.Date);
                    item.Incomming = ri.Incomming;
                    mViewData.Items.Add(item);
                
                    item = mCompCont.GetExportedValue<RecentDetailsItemViewData>();
                    item.ItemType = EnumRecentType.RecentSource;
                    item.Date = new DateTime(ri.DateAdded.Ticks - 1);
                    item.Incomming = ri.Incomming;
                    if (ri.Incomming)
                    {
                        item.DisplayName = ri.DisplayName;
                    }
                    else
                    {
                        // Outgoing runs are labelled with the "StringRecentsMe" resource;
                        // TryFindResource returns null when the key is absent, leaving DisplayName
                        // null.
                        item.DisplayName = mWindMod.Application.TryFindResource("StringRecentsMe") as string;
                    }
                    mViewData.Items.Add(item);
                
                    item = mCompCont.GetExportedValue<RecentDetailsItemViewData>();
                    item.UpdateRecentData(ri);
                    item.RemoveItem = RemoveItem;
                    mViewData.Items.Add(item);
                    return;
                }
                else
                {
                    item = mCompCont.GetExportedValue<RecentDetailsItemViewData>();
                    item.UpdateRecentData(ri);
                    item.RemoveItem = RemoveItem;
                    // Rows dated at or before the new item's Date (as set by UpdateRecentData),
                    // newest first; the first one is the row the new item directly follows in
                    // time.
                    var tblist1 = mViewData.Items.Where(x => x.Date <= item.Date).OrderByDescending(x => x.Date).ToList();
                    if (tblist1 != null && tblist1.Count > 0)
                    {
                        RecentDetailsItemViewData temp = tblist1[0];
                        int index = mViewData.Items.IndexOf(temp);
                        // Compares calendar days with the key Year*1000 + DayOfYear, which is
                        // unique because DayOfYear is at most 366. For example, day 45 and day 46
                        // of the same year give keys differing by 1, so a separator is added.
                        if (temp.Date.Year * 1000 + temp.Date.DayOfYear != ri.DateAdded.Year * 1000 + ri.DateAdded.DayOfYear)
                        {
                            RecentDetailsItemViewData item1 = null;
                            item1 = mCompCont.GetExportedValue<RecentDetailsItemViewData>();
                            item1.ItemType = EnumRecentType.DateSeparater;
                            item1.Date = new DateTime(ri.DateAdded.Ticks - 2);
                            item1.Info = DateToString.getString(item.Date);
                            item1.Incomming = ri.Incomming;
                            // Any existing separator for the same day is removed first, so each
                            // day keeps a single separator, placed at the new position.
                            var tblist2 = mViewData.Items.Where(x => x.ItemType == EnumRecentType.DateSeparater && x.Date.Year == ri.DateAdded.Year && x.Date.DayOfYear == ri.DateAdded.DayOfYear).ToList();
                            foreach (RecentDetailsItemViewData item2 in tblist2)
                            {
                                mViewData.Items.Remove(item2);
                            }
                            mViewData.Items.Insert(index + 1, item1);
                            // index is advanced after each insert so the header and the item land
                            // after the rows just inserted.
                            index++;
                        }
                        // A sender header is needed only when the direction changes from the
                        // preceding row.
                        if (temp.Incomming != item.Incomming)
                        {
                        
                            RecentDetailsItemViewData item1 = null;
                            item1 = mCompCont.GetExportedValue<RecentDetailsItemViewData>();
                            item1.ItemType = EnumRecentType.RecentSource;
                            item1.Date = new DateTime(ri.DateAdded.Ticks - 1);
                            item1.Incomming = ri.Incomming;
                            if (ri.Incomming)
                            {
                                item1.DisplayName = ri.DisplayName;
                            }
                            else
                            {
                                item1.DisplayName = mWindMod.Application.TryFindResource("StringRecentsMe") as string;
                            }
                            mViewData.Items.Insert(index + 1, item1);
                            index++;
                        }
                        mViewData.Items.Insert(index + 1, item);
                        // If the row after the new item is a header for the same direction, it
                        // would repeat the header of the run the new item now belongs to, so it is
                        // removed.
                        if(index+2 < mViewData.Items.Count)
                        if (mViewData.Items[index + 2].ItemType == EnumRecentType.RecentSource && mViewData.Items[index + 2].Incomming == item.Incomming)
                        {
                            mViewData.Items.RemoveAt(index + 2);
                        }

                        item = null;
                    }
                    else
                    {

                        // No row is dated at or before the new item, so it becomes the oldest.
                        // Inserting the item, then the header, then the separator at index 0 gives
                        // the order separator, header, item at the front.
                        mViewData.Items.Insert(0, item);
                    
                        RecentDetailsItemViewData item1 = null;
                        item1 = mCompCont.GetExportedValue<RecentDetailsItemViewData>();
                        item1.ItemType = EnumRecentType.RecentSource;
                        item1.Date = new DateTime(ri.DateAdded.Ticks - 1);
                        item1.Incomming = ri.Incomming;
                        if (ri.Incomming)
                        {
                            item1.DisplayName = ri.DisplayName;
                        }
                        else
                        {
                            item1.DisplayName = mWindMod.Application.TryFindResource("StringRecentsMe") as string;
                        }
                        mViewData.Items.Insert(0, item1);
                        item1 = mCompCont.GetExportedValue<RecentDetailsItemViewData>();
                        item1.ItemType = EnumRecentType.DateSeparater;
                        item1.Date = new DateTime(ri.DateAdded.Ticks - 2);
                        item1.Info = DateToString.getString(item.Date);
                        item1.Incomming = ri.Incomming;
                        var tblist2 = mViewData.Items.Where(x => x.ItemType == EnumRecentType.DateSeparater && x.Date.Year == ri.DateAdded.Year && x.Date.DayOfYear == ri.DateAdded.DayOfYear).ToList();
                        foreach (RecentDetailsItemViewData item2 in tblist2)
                        {
                            mViewData.Items.Remove(item2);
                        }
                        mViewData.Items.Insert(0, item1);
                    }
                }
            }
        }
        /// <summary>
        /// Delegate given to each item row. Call and voicemail types are removed from call history,
        /// message and attachment types from message history, and rows with an EntryId also from
        /// offline history. Items itself is not changed here.
        /// </summary>
        private void RemoveItem(RecentDetailsItemViewData item)
        {
            if ((item.ItemType == EnumRecentType.CallIncoming) || (item.ItemType == EnumRecentType.CallOutgoing) || (item.ItemType == EnumRecentType.Voicemail))
            {
                mRecentMan.RemoveHistoryCallItem(item.ItemID);
            }
            if ((item.ItemType == EnumRecentType.MessageIncoming) || (item.ItemType == EnumRecentType.MessageOutgoing) || (item.ItemType == EnumRecentType.Attachment))
            {
                mRecentMan.RemoveHistoryMessItem(item.ItemID);
            }
            if (String.IsNullOrEmpty(item.EntryId))
                return;
            mRecentMan.RemoveOfflineHistory(item.EntryId);

        }
        /// <summary>
        /// Runs on the dispatcher thread and applies only the items whose address and flag are in
        /// the current address lists.
        /// </summary>
        private void UpdateRecent(List<RecentItem> rcnts)
        {
            foreach (RecentItem ri in rcnts)
            {
                if (this.checkAddress(ri.Address, ri.AddressInt))
                {
                    this.ItemAddOrUpdate(ri);
                }
            }
        }
        private void sendReadNotification(RecentItem item)
        {
            // A read notification is sent only for chat messages with a MessID whose status is
            // "New" or "Read".
            if (!String.IsNullOrEmpty(item.MessID))
            {
                if (item.MessStatus == "New" || item.MessStatus == "Read")
                {
                    mChatMan.sendRead(item.Address, item.MessID);
                }
            }
        }
        /// <summary>
        /// Removes a row and tidies its neighbours. After the removal, index points at the row that
        /// followed it. The try/catch blocks treat an out-of-range index as having no neighbour on
        /// that side.
        /// </summary>
        private void RemoveItemFromRecentList(RecentDetailsItemViewData item)
        {
            int index = mViewData.Items.IndexOf(item);
            mViewData.Items.Remove(item);
                try
                {
                    // A sender header directly before the removed row is dropped when the next row
                    // has the other direction, or when there is no next row (the inner catch). In
                    // both cases the header no longer heads anything.
                    if (mViewData.Items[index - 1].ItemType == EnumRecentType.RecentSource)
                    {

                        try
                        {
                            if (mViewData.Items[index].Incomming != item.Incomming)
                            {
                                mViewData.Items.RemoveAt(index - 1);
                            }
                        }
                        catch
                        {
                            mViewData.Items.RemoveAt(index - 1);
                        }
                    }
                }
                catch 
                {
                }
                try
                {
                    // When the row now at index starts a new day, a separator sitting just before
                    // it (at index-1 or index-2) has lost its day's rows and is removed.
                    if (mViewData.Items[index].ItemType == EnumRecentType.DateSeparater)
                    {
                        if (mViewData.Items[index - 1].ItemType == EnumRecentType.DateSeparater)
                        {
                            mViewData.Items.RemoveAt(index - 1);
                        }
                        try
                        {
                            if (mViewData.Items[index - 2].ItemType == EnumRecentType.DateSeparater)
                            {
                                mViewData.Items.RemoveAt(index - 2);
                            }
                        }
                        catch
                        { }
                    }
                }
                catch 
                { }
            
        }

        private void RequestRecent()
        {
            // Requests the newest messagesLimit items up to now for the current addresses.
            mRecentMan.requestCertainRecent(this, currentAddr, currentAddrInt, DateTime.Now, messagesLimit);
        }
        public void onRecentsReady(Object cntList)
        {
        
        }

        /// <summary>
        /// Called by the manager with a batch of results. Anything other than a List of RecentItem
        /// is ignored. A false allData shows the "more messages" button. Every id in the batch is
        /// marked seen in the SQLite store before the new count is published, even ids whose
        /// address does not match. Dispatcher.Invoke then blocks the caller until UpdateRecent has
        /// run on the UI thread.
        /// </summary>
        public void onRecentReady(Object cnt, bool allData)
        {
            
            if (!(cnt is List<RecentItem>))
                return;

            List<RecentItem> rcnts = (List<RecentItem>)cnt;
            ShowMoreMsgsBtnVis = !allData;            
            List<string> id = new List<string>();
            foreach (RecentItem ri in rcnts)
            {
                id.Add(ri.ID);

            }
            SQLite3Recent.getInstance().setCertainRecentSeen(id);
            mRecentMan.notifyNewCount();
            mWindMod.MainWindow.Dispatcher.Invoke(
                new Action<List<RecentItem>>(UpdateRecent), new Object[]{rcnts});
        
        }

        /// <summary>
        /// Returns true only when the update was applied. It is ignored while the right pane is
        /// hidden or hiding, when the object is not a RecentItem, or when its address is not in the
        /// current lists.
        /// </summary>
        public bool onRecentUpdate(Object cnt)
        {
            if (!mWindMod.MainCollapseWindow.IsRightVisible || mWindMod.MainCollapseWindow.IsHiding)
            {
                return false;
            }
            if (!(cnt is RecentItem))
                return false;

            RecentItem ri = (RecentItem)cnt;
            if (!this.checkAddress(ri.Address, ri.AddressInt))
                return false;

            
            // Applied when an unsynchronised item is newer than date, when a synchronised item is
            // newer and the list has fewer than messagesLimit rows (separators and headers count),
            // or when the status advanced. For example, with 12 rows a synchronised newer item is
            // skipped unless its status advanced.
            if ((!ri.Synchronized && ri.DateAdded > date)||(ri.Synchronized && ri.DateAdded > date && mViewData.Items.Count<messagesLimit)||isStatusUpdated(ri))
            {
                mWindMod.MainWindow.Dispatcher.Invoke(
                    new Action<RecentItem>(ItemAddOrUpdate), new Object[]{ri});
                return true;
            }
            return false;
        }
        /// <summary>
        /// Looks at the first row with the same ItemID or MessageId. A sent message moving to
        /// "Confirmed" or "Displayed", or a confirmed one moving to "Displayed", counts as updated;
        /// items not in the list never do.
        /// </summary>
        private bool isStatusUpdated(RecentItem ri)
        {
            List<RecentDetailsItemViewData> tblist = mViewData.Items.Where(x => x.ItemID == ri.ID || x.MessageId == ri.MessID).ToList();
            if (tblist != null && tblist.Count > 0)
            {
                RecentDetailsItemViewData item = tblist[0];
                if (item.MessageSent)
                {
                    if (ri.MessStatus == "Confirmed" || ri.MessStatus == "Displayed")
                    {
                        return true;
                    }
                }
                if (item.MessageConfirmed && ri.MessStatus == "Displayed")
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        public void onNewRecentsCount(Dictionary<string, int> li)
        {
        }

        private void ApplySortingByDate()
        {
            // Adds an ascending Date sort to the default view of Items.
            var view = System.Windows.Data.CollectionViewSource.GetDefaultView(mViewData.Items);
            view.SortDescriptions.Add(new System.ComponentModel.SortDescription("Date", System.ComponentModel.ListSortDirection.Ascending));
        }

        public void onRecentWholeRemoved(string contactId)
        {
            
        }

        /// <summary>
        /// Single throws on zero or several matches. The catch turns both cases into null, so
        /// nothing is removed then. After a removal, one item older than the first row of the
        /// underlying collection is requested.
        /// </summary>
        public void onRecentItemRemoved(string itemId)
        {
            RecentDetailsItemViewData item;
            try
            {
                item = mViewData.Items.Where(x => x.ItemID == itemId).Single();
            }
            catch
            {
                item = null;
            }
            if (item != null)
            {
                mWindMod.MainWindow.Dispatcher.Invoke(
                    new Action<RecentDetailsItemViewData>(RemoveItemFromRecentList), new object[] { item });
                this.mRecentMan.requestCertainRecent(this, currentAddr, currentAddrInt, mViewData.Items[0].Date, 1);
            }
        }
        /// <summary>
        /// Bound by the view; raises PropertyChanged on every set.
        /// </summary>
        public bool ShowMoreMsgsBtnVis
        {
            get { return mShowMoreMsgsBtnVis; }
            set
            {
                mShowMoreMsgsBtnVis = value;
                RaisePropertyChanged(() => ShowMoreMsgsBtnVis);
            }
        }
    }
}
