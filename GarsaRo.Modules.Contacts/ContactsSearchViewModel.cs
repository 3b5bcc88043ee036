/*
 * Runs the contact search: it turns the typed text into a typed web query, fills the shared result
 * list from the answer, fetches avatars and adds chosen results to the user's contacts.
 * ClickSearchExecute classifies the input and calls search, whose reply arrives in resSearch,
 * which rebuilds Contacts through updateContactsThreaded; that method then requests avatars, which
 * come back through resGetAvatar and updateAvatar. Rows and detail panes reach this single
 * instance as IContactsSearchManager to look up results and to add contacts. addContact posts a
 * new contact, and resAddContactWebApi hands the stored contact to the contacts manager. A
 * reader-writer lock guards Contacts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.ViewModel;
using GarsaRo.Infrastructure;
using System.Windows.Threading;
using System.Drawing;
using System.Threading;
using RennoZa.Common.Contacts;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;

namespace GarsaRo.Modules.Contacts
{
    /// <summary>
    /// The class is Shared and exported both under its own type and as IContactsSearchManager, so
    /// list rows, detail panes and the search view all reach the same instance and the same result
    /// list.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IContactsSearchManager))]
    public class ContactsSearchViewModel : NotificationObject, IContactsClient, IContactsSearchManager
    {
        WindowsModel mWindModel;
        PelneDex mRennoZa;
        ApplicationData mApplicationData;
        IRegionManager mScopedRegionManager;
        IRegionManager mRegMan;
        ICountriesManager mCountMan;
        String mSearchString;
        bool mSearchButtonEnabled;
        CompositionContainer mContainer;
        /// <summary>
        /// Guards mContacts; every lock call in this class waits without a timeout, since -1 means
        /// wait forever.
        /// </summary>
        ReaderWriterLock _lock = new ReaderWriterLock();
        ObservableCollection<ContactSearchListViewModel> mContacts = new ObservableCollection<ContactSearchListViewModel>();
        /// <summary>
        /// Holds the raw search answers from the last update; addContact looks up the chosen
        /// address in this list, not in the row view models.
        /// </summary>
        List<CTsearch> mSearchItems;
        IWebApi mWebApi;
        /// <summary>
        /// Holds the request ID of the most recent search; resSearch drops any reply that carries
        /// another ID, so only the newest search fills the list.
        /// </summary>
        int mLastRequestID;
        IContactsManager mContactsManager;
        List<IContactsSearchClient> clients = new List<IContactsSearchClient>();
        /// <summary>
        /// Holds the addresses that have an add request in flight; addContact refuses repeats, and
        /// removeConFromAddingList clears the entries when the stored contact comes back.
        /// </summary>
        List<String> onGoingContactsAdding = new List<string>();

        [ImportingConstructor]
        public ContactsSearchViewModel(IRegionManager regionManager, CompositionContainer container, IContactsManager contMan, IPresenceManager presMan, PelneDex rennoZa)
        {
            mRegMan = regionManager;
            mRennoZa = rennoZa;
            mScopedRegionManager = mRegMan.CreateRegionManager();
            mContainer = container;
            mContactsManager = contMan;
            // Subscribes this instance to contact events from the contacts manager; the handlers
            // for those events in this class do nothing.
            mContactsManager.registerClient(this);

            ClickSearchCommand = new DelegateCommand<object>(ClickSearchExecute);
            ClickClearCommand = new DelegateCommand<object>(ClickClearExecute);
        }

        [Import]
        public WindowsModel WindModel { get { return mWindModel; } set { mWindModel = value; } }

        [Import]
        public ApplicationData ApplicationData { get { return mApplicationData; } set { mApplicationData = value; } }

        public IRegionManager ScopedRegionManager
        {
            get { return mScopedRegionManager; }
            set { mScopedRegionManager = value; }
        }

        public IRegionManager RegMan
        {
            get { return mRegMan; }
            set { mRegMan = value; }
        }

        [Import]
        public ICountriesManager CountMan
        {
            get { return mCountMan; }
            set { mCountMan = value; }
        }

        public String SearchString
        {
            get { return mSearchString; }
            set { 
                mSearchString = value;
                RaisePropertyChanged(() => SearchString);
                // The search button turns on only for text of at least 3 characters: "ab" disables
                // it and "abc" enables it.
                SearchButtonEnabled = (!String.IsNullOrEmpty(mSearchString) && !(mSearchString.Length < 3));
            }
        }

        public bool SearchButtonEnabled
        {
            get { return mSearchButtonEnabled; }
            set { mSearchButtonEnabled = value; RaisePropertyChanged(() => SearchButtonEnabled); }
        }

        public ICommand ClickSearchCommand { get; private set; }
        private void ClickSearchExecute(object obj)
        {
            String t = SearchString;
            bool done = false;
            String queryType = "";

            // Spaces and dashes are removed first, so "0049 30-123" becomes "004930123" before the
            // prefix checks.
            t = t.Replace(" ", "");
            t = t.Replace("-", "");

            // The prefix checks run in order, each on the result of the one before. A leading "00"
            // with more than 5 characters is dropped and marks a finished phone query; for
            // example, "004930123" becomes "4930123".
            if (t.Length > 5 && t.IndexOf("00") == 0) //---  strip "00" prefix
            {
                done = true;
                t = t.Substring(2);
                queryType = "pn";
            }

            if (t.Length > 4 && t.IndexOf("+") == 0) //---  strip "+" prefix
            {
                done = true;
                t = t.Substring(1);
                queryType = "pn";
            }

            // A single leading 0 is dropped but leaves done false, so the country-code step below
            // still runs: "0301234" becomes "301234" and then the current country code followed by
            // "301234".
            if (t.Length > 4 && t.IndexOf("0") == 0) //---  strip "0" prefix
            {
                done = false;
                t = t.Substring(1);
                queryType = "pn";
            }

            // Reached only when no earlier step finished the query. Text of at least 4 digits that
            // starts with 1-9 is treated as a local number, and the user's country code is put in
            // front of it.
            if (!done && t.Length > 3 && Regex.IsMatch(t, @"^([1-9][0-9]+$)")) // ---  input starting with no zero, then prepend user CC prefix
            {
                done = true;
                queryType = "pn";
                t = mCountMan.CurrCC + t;
            }

            // Anything not yet classed that matches the address pattern becomes an email query;
            // everything else, such as "nick_1", falls through to a user-name query.
            if (!done && Regex.IsMatch(t, @"^[_A-Za-z0-9-\+]+(\.[_A-Za-z0-9-]+)*@[A-Za-z0-9-]+(\.[A-Za-z0-9]+)*(\.[A-Za-z]{2,})$")) //---  input email
            {
                queryType = "em";
                done = true;
            }

            if (!done) //---  input nick (else)
            {
                queryType = "un";
            }

            Console.WriteLine("qt:"+queryType+", query:"+t);
            search(queryType, t);
        }

        public ICommand ClickClearCommand { get; private set; }
        private void ClickClearExecute(object obj)
        {
            SearchString = "";
        }

        public ObservableCollection<ContactSearchListViewModel> Contacts
        {
            get { return mContacts; }
        }

        public List<CTsearch> SearchItems
        {
            get { return mSearchItems; }
            set { mSearchItems = value; }
        }

        public void updateContacts(List<CTsearch> newItems)
        {
            // Does the same rebuild as updateContactsThreaded, but on the caller's thread, with no
            // dispatcher hop and no avatar request.
            mSearchItems = newItems;
            _lock.AcquireWriterLock(-1);
            // Each lock is held for a single collection change only; building the data and row
            // objects from the container happens outside it.
            mContacts.Clear();
            _lock.ReleaseWriterLock();
            foreach (CTsearch item in newItems)
            {
                ContactSearchDataModel ContactData = mContainer.GetExportedValue<ContactSearchDataModel>();
                ContactData.updateData(item);
                ContactSearchListViewModel sl = mContainer.GetExportedValue<ContactSearchListViewModel>();
                sl.ContactData = ContactData;
                _lock.AcquireWriterLock(-1);
                mContacts.Add(sl);
                _lock.ReleaseWriterLock();
            }
            List<String> sipAddrs = new List<String>();
            List<DateTime> sipTimes = new List<DateTime>();
            foreach (CTsearch item in newItems)
            {
                if (String.IsNullOrEmpty(item.ts))
                    continue;
                DateTime t = Convert.ToDateTime(item.ts);
                sipAddrs.Add(item.l);
                sipTimes.Add(t);
            }
        }

        /// <summary>
        /// Runs off the UI thread, so changes to mContacts are marshalled to the main window
        /// dispatcher and take the writer lock there; holding it while waiting for the dispatcher
        /// would deadlock with a UI-thread reader such as requestContactOnFly.
        /// </summary>
        public void updateContactsThreaded(List<CTsearch> newItems)
        {
            mSearchItems = newItems;

            mWindModel.MainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                                    delegate
                                                    {
                                                        _lock.AcquireWriterLock(-1);
                                                        mContacts.Clear();
                                                        _lock.ReleaseWriterLock();
                                                    }
                ));

            // Data and row objects come from the container on this thread; only the Add is sent to
            // the dispatcher, with one Invoke per result.
            foreach (CTsearch item in newItems)
            {
                ContactSearchDataModel ContactData = mContainer.GetExportedValue<ContactSearchDataModel>();
                ContactData.updateData(item);
                var sl = mContainer.GetExportedValue<ContactSearchListViewModel>();
                sl.ContactData = ContactData;

                mWindModel.MainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                                        delegate
                                                        {
                                                            _lock.AcquireWriterLock(-1);
                                                            mContacts.Add(sl);
                                                            _lock.ReleaseWriterLock();
                                                        }
                    ));

            }
            List<String> sipAddrs = new List<String>();
            List<DateTime> sipTimes = new List<DateTime>();
            // Only results with a timestamp take part in the avatar request, and each address and
            // its parsed time sit at the same index in the two lists.
            foreach (CTsearch item in newItems)
            {
                if (String.IsNullOrEmpty(item.ts))
                    continue;
                DateTime t = Convert.ToDateTime(item.ts);
                sipAddrs.Add(item.l);
                sipTimes.Add(t);
            }
            // No avatar request is sent when no result carries a timestamp.
            if (sipAddrs.Count > 0)
            {
                mWebApi.WebApiGetSearchAvatar(resGetAvatar, sipAddrs, sipTimes);
            }
        }

        [Import]
        public IWebApi WebApi { get { return mWebApi; } set { mWebApi = value; } }

        public void search(String queryType, String query)
        {
            // Each search overwrites the stored ID, so starting a new search makes any pending
            // reply to an older one stale.
            mLastRequestID = mWebApi.WebApiSearch(resSearch, queryType, query);
        }

        private void resSearch(WebApiResWrapper<List<CTsearch>> wpd)
        {
            if (wpd.ReqID != mLastRequestID)
                return;
            // A reply with a status other than 200, or with no data, leaves the current list
            // untouched.
            if (null != wpd && wpd.ResCode == 200)
            {
                if (null != wpd.ResData)
                {
                    // An empty answer to a query recorded as type "un" is retried as a "q" query
                    // with the same text, instead of clearing the list.
                    if (0 == wpd.ResData.Count
                        && wpd.ReqAtt.ContainsKey("QueryType")
                        && wpd.ReqAtt["QueryType"] == "un" && wpd.ReqAtt.ContainsKey("Query"))
                    {
                        search("q", (String)wpd.ReqAtt["Query"]);
                    }
                    else
                    {
                        updateContactsThreaded(wpd.ResData);
                    }
                }
            }
        }

        void resGetAvatar(WebApiResWrapper<Bitmap> wpd)
        {
            if (wpd.ResCode != 200)
                return;

            Object oValue;
            String sipAddr = "";
            // The address is read from the request attributes; if it is absent or is not a string,
            // the lookup uses an empty address.
            if (wpd.ReqAtt.TryGetValue("SIPID", out oValue) && oValue is String)
                sipAddr = (String)oValue;
            Bitmap retval = wpd.ResData;

            updateAvatar(sipAddr, retval);
        }

        public void updateAvatar(String sipID, Bitmap newPath)
        {
            // A reader lock is enough here, because the collection itself is only read while the
            // rows' data objects are changed.
            _lock.AcquireReaderLock(-1);
            foreach (ContactSearchListViewModel sl in mContacts)
            {
                if (sl.ContactData.AddrSip == sipID)
                {
                    sl.ContactData.Avatar = WpfBitmapConverter.ToWpfBitmap(newPath);
                }
            }
            _lock.ReleaseReaderLock();
        }

        public void onContactsReady(object cntList)
        {
        }
        public void onContactReady(object cnt)
        {

        }
        public void onContactUpdate(object cnt)
        {
        }
        public void onContactRemove(string contactID)
        {

        }

        /// <summary>
        /// Registering the same client twice keeps a single entry, and unregistering a client that
        /// is not registered does nothing.
        /// </summary>
        public void registerClient(IContactsSearchClient client)
        {
            if (!clients.Contains(client))
                clients.Add(client);
        }

        public void unregisterClient(IContactsSearchClient client)
        {
            if (clients.Contains(client))
                clients.Remove(client);
        }

        public object requestContactOnFly(String sipID)
        {
            // The reader lock is released on both exits. The first row whose address matches wins,
            // and its data object is returned as the row holds it.
            _lock.AcquireReaderLock(-1);
            foreach (ContactSearchListViewModel i in mContacts)
            {
                if (i.ContactData.AddrSip == sipID)
                {
                    _lock.ReleaseReaderLock();
                    return i.ContactData;
                }
            }
            _lock.ReleaseReaderLock();
            return null;
        }

        bool contactAddingInProgress(String sipID)
        {
            return onGoingContactsAdding.Contains(sipID);
        }

        /// <summary>
        /// True only when the contacts manager knows at least one contact for the address that is
        /// not marked Unknown and whose display name equals the address itself.
        /// </summary>
        bool contactAdded(String sipID)
        {
            bool retval = false;
            List<Contact> cons = mContactsManager.requestContactsForAddressOnFly(sipID, false);
            if (null != cons && cons.Count > 0)
                foreach (Contact con in cons)
                {
                    if (con.Unknown == false && con.DisplayName.Equals(sipID))
                        retval = true;
                }
            else
                return false;

            return retval;
        }

        public void addContact(String sipID)
        {
            // Returns early when the address is already a contact or an add for it is pending, so
            // repeated clicks send a single request.
            if (contactAdded(sipID) || contactAddingInProgress(sipID))
                return;

            if (!onGoingContactsAdding.Contains(sipID))
                onGoingContactsAdding.Add(sipID);

            CTsearch foundItem = null;

            // mSearchItems must hold the current results, because this lookup matches the address
            // against each item's l field.
            foreach (CTsearch citem in mSearchItems)
            {
                if (citem.l == sipID)
                {
                    foundItem = citem;
                    break;
                }
            }

            if (null == foundItem)
                return;

            CTcontactAdd atc = new CTcontactAdd();
            atc.favorite = 0;
            // The first name is the first non-empty value of fn, un, ln and pn, or "Unknown" if
            // all are empty. For an item with only un and ln set, the user name becomes the first
            // name and ln is still used as the last name.
            if (!String.IsNullOrEmpty(foundItem.fn))
            {
                atc.firstName = foundItem.fn;
            }
            else if (!String.IsNullOrEmpty(foundItem.un))
            {
                atc.firstName = foundItem.un;
            }
            else if (!String.IsNullOrEmpty(foundItem.ln))
            {
                atc.firstName = foundItem.ln;
            }
            else if (!String.IsNullOrEmpty(foundItem.pn))
            {
                atc.firstName = foundItem.pn;
            }
            else
                atc.firstName = "Unknown";

            if (!String.IsNullOrEmpty(foundItem.ln))
            {
                atc.lastName = foundItem.ln;
            }
            else
                atc.lastName = "";
            atc.items = new List<CTitemShort>();
            // At most one item is added. A phone number wins when present, and its country code is
            // derived from the number through the countries manager. A user name alone becomes a
            // Sip item, and with neither, the list stays empty.
            if (!String.IsNullOrEmpty(foundItem.pn) && !String.IsNullOrEmpty(foundItem.un))
            {
                CTitemShort it = new CTitemShort();
                it.type = (int)EnumPhoneType.PhoneInt;
                it.label = "1:Mobile";
                String isoNo = mCountMan.getIsoNo(foundItem.pn);
                it.countryCode = mCountMan.getCCIso(isoNo);
                it.value = foundItem.pn;
                atc.items.Add(it);
            }
            else if (!String.IsNullOrEmpty(foundItem.un))
            {
                CTitemShort it = new CTitemShort();
                it.countryCode = "";
                it.label = "1:Sip";
                it.type = (int)EnumPhoneType.Sip;
                it.value = foundItem.un;
                atc.items.Add(it);
            }
            else if (!String.IsNullOrEmpty(foundItem.pn))
            {
                CTitemShort it = new CTitemShort();
                it.type = (int)EnumPhoneType.PhoneInt;
                it.label = "1:Mobile";
                String isoNo = mCountMan.getIsoNo(foundItem.pn);
                it.countryCode = mCountMan.getCCIso(isoNo);
                it.value = foundItem.pn;
                atc.items.Add(it);
            }

            mWebApi.WebApiAddLocal(resAddContactWebApi, atc, null);
        }

        public void resAddContactWebApi(WebApiResWrapper<CTcontact> res)
        {
            // Only a 200 reply with data updates the contacts manager, sends the subscription
            // again and clears the pending mark.
            if (res.ResCode == 200 && null != res.ResData)
            {
                mContactsManager.updateContact(res.ResData);
                mRennoZa.SendSubscribe();
                removeConFromAddingList(res.ResData);
            }
        }

        /// <summary>
        /// For each returned item, the pending key is its value for PhoneInt items and its login
        /// for all other item types.
        /// </summary>
        void removeConFromAddingList(CTcontact con) {
            foreach (CTitem item in con.items) {
                String sipID = "";
                if (item.type == (int)EnumPhoneType.PhoneInt)
                    sipID = item.value;
                else
                    sipID = item.login;
                if (onGoingContactsAdding.Contains(sipID))
                    onGoingContactsAdding.Remove(sipID);
                    
            }
        }
    }
}
