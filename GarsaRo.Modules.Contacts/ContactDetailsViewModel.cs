/*
 * Drives the big details view for one contact. It finds a contact from an ID or address, mirrors
 * the contact's main item and extra items into a list of item view models, and keeps call and chat
 * channel choices for the selected item. Once ConnectManagers has registered this instance, the
 * contacts and presence managers call back through the on* methods; these filter by the current
 * contact and pass work to the main window's dispatcher. Selecting an item sets CurrentItemModel,
 * which picks channels, and each ChatChannel assignment navigates the scoped chat region, so the
 * selection order drives navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Prism.ViewModel;
using System.ComponentModel.Composition;
using GarsaRo.Infrastructure;
using System.ComponentModel.Composition.Hosting;
using Microsoft.Practices.Prism.Regions;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using System.Collections.ObjectModel;
using RennoZa.Common.Contacts;
using Microsoft.Practices.Prism;

namespace GarsaRo.Modules.Contacts
{
    /// This constructs a view model for the big details view
    /// ContactDataModel is alway set, maybe an main item has to be set also...

    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ContactDetailsViewModel : NotificationObject, IContactsClient, IPresenceClient
    {
        //The main view model can add itself to the windows data model stack
        private WindowsModel mWindModel;

        /// <summary>
        /// Gives access to the main window's dispatcher for every callback, and clears the current
        /// view when the shown contact is removed.
        /// </summary>
        [Import]
        public WindowsModel WindModel
        {
            get { return mWindModel; }
            set { mWindModel = value; }
        }

        /// <summary>
        /// Call service used by the call commands; it is filled by a MEF property import, so it is
        /// null until imports are satisfied.
        /// </summary>
        private PelneDex mRennoZa;

        [Import]
        public PelneDex RennoZa
        {
            get { return mRennoZa; }
            set { mRennoZa = value; }
        }

        /// <summary>
        /// Leaves managers, container, item collection and commands unset; the importing
        /// constructor below is the one that wires them.
        /// </summary>
        public ContactDetailsViewModel() { }

        private IRegionManager mScopedRegionManager;
        private IRegionManager mRegMan;
        private CompositionContainer mContainer;

        /// <summary>
        /// Builds a child region manager from the injected one, so the chat and recents regions
        /// inside this view are navigated apart from RegionCurrentView, which stays on mRegMan. The
        /// ContactDataModel comes from the container, and every command is created here, so all
        /// members assume this constructor ran.
        /// </summary>
        [ImportingConstructor]
        public ContactDetailsViewModel(IRegionManager regionManager, CompositionContainer container, IContactsManager contMan, IPresenceManager presMan)
        {
            mRegMan = regionManager;
            ScopedRegionManager = mRegMan.CreateRegionManager();
            mContainer = container;
            mContactsManager = contMan;
            mContactData = mContainer.GetExportedValue<ContactDataModel>();
            mContactItems = new ObservableCollection<ContactDetailsItemViewModel>();
            mPresenecMan = presMan;
            EditContactClickCommand = new DelegateCommand<object>(EditContactClickExecute);
            AddContactClickCommand = new DelegateCommand<object>(AddContactClickExecute);
            PaidCallClickCommand = new DelegateCommand<object>(PaidCallClickExecute);
            FreeCallClickCommand = new DelegateCommand<object>(FreeCallClickExecute);
            PaidMessageClickCommand = new DelegateCommand<object>(PaidMessageClickExecute);
            FreeMessageClickCommand = new DelegateCommand<object>(FreeMessageClickExecute);
            FreeVideoClickCommand = new DelegateCommand<object>(FreeVideoClickExecute);
        }

        /// <summary>
        /// Registers this instance with both managers so the on* callbacks start arriving; pair it
        /// with DisconnectManagers to stop them.
        /// </summary>
        public void ConnectManagers()
        {
            mContactsManager.registerClient(this);
            mPresenecMan.registerClient(this);
        }

        public void DisconnectManagers()
        {
            mContactsManager.unregisterClient(this);
            mPresenecMan.unregisterClient(this);
        }

        public IRegionManager ScopedRegionManager
        {
            get { return mScopedRegionManager; }
            set
            {
                mScopedRegionManager = value;
                RaisePropertyChanged(() => ScopedRegionManager);
            }
        }

        public IRegionManager RegMan
        {
            get { return mRegMan; }
            set { mRegMan = value; }
        }

        private ContactDataModel mContactData;

        public ContactDataModel ContactData
        {
            get { return mContactData; }
            set { mContactData = value; }
        }

        /// <summary>
        /// Free actions use channel 0 and the AddrSip address; paid actions use channel 1 and
        /// AddrOff. Every call path reads mCurrentItemModel, so an item must be selected first.
        /// </summary>
        public ICommand FreeCallClickCommand { get; private set; }
        public void MakeFreeCall()
        {
            CallChannel = 0;
            mRennoZa.MakeCallAudio(mCurrentItemModel.AddrSip, mContactData.BaseContact);
        }
        private void FreeCallClickExecute(object obj)
        {
            this.MakeFreeCall();
        }

        public ICommand PaidCallClickCommand { get; private set; }
        public void MakePaidCall()
        {
            CallChannel = 1;
            // The AddrOff value is passed with "int" prepended, e.g. AddrOff "4912" becomes
            // "int4912".
            mRennoZa.MakeCallAudioOffnet("int" + mCurrentItemModel.AddrOff, mContactData.BaseContact);
        }
        private void PaidCallClickExecute(object obj)
        {
            this.MakePaidCall();
        }

        public ICommand FreeVideoClickCommand { get; private set; }
        private void FreeVideoClickExecute(object obj)
        {
            CallChannel = 0;
            mRennoZa.MakeCallVideo(mCurrentItemModel.AddrSip, mContactData.BaseContact);
        }

        public ICommand FreeMessageClickCommand { get; private set; }
        /// <summary>
        /// Assigning ChatChannel, even to its current value, navigates the chat controls region
        /// again.
        /// </summary>
        public void setMessageFreeChannel()
        {
            ChatChannel = 0;
        }
        private void FreeMessageClickExecute(object obj)
        {
            this.setMessageFreeChannel();
        }

        public ICommand PaidMessageClickCommand { get; private set; }
        public void setMessagePaidChannel()
        {
            ChatChannel = 1;
        }
        private void PaidMessageClickExecute(object obj)
        {
            this.setMessagePaidChannel();
        }

        public string ContactID 
        {
            get
            {
                return mContactData.ContactID;
            }
        }

        /// <summary>
        /// Set by updateCurrentItem to true only when the current item has both a SIP and an
        /// AddrOff address, so both channels exist.
        /// </summary>
        private bool mChannelArrowVisible;

        public bool ChannelArrowVisible
        {
            get { return mChannelArrowVisible; }
            set 
            { 
                mChannelArrowVisible = value;
                RaisePropertyChanged(() => ChannelArrowVisible);
            }
        }

        private ObservableCollection<ContactDetailsItemViewModel> mContactItems;
        public ObservableCollection<ContactDetailsItemViewModel> ContactItems
        {
            get { return mContactItems; }
            set { mContactItems = value; }
        }

        /// <summary>
        /// Out-of-range values such as -1 are still stored and raised but leave CurrentItemModel
        /// unchanged; an in-range value, e.g. 2 with three items, selects the third item's data.
        /// </summary>
        private int mContactItemSelectedIndex;
        public int ContactItemSelectedIndex
        {
            get { return mContactItemSelectedIndex; }
            set
            {
                mContactItemSelectedIndex = value;
                RaisePropertyChanged(() => ContactItemSelectedIndex);
                if (mContactItemSelectedIndex >= 0 && mContactItemSelectedIndex < mContactItems.Count)
                {
                    ContactDetailsItemViewModel cdivm = mContactItems[ContactItemSelectedIndex];
                    CurrentItemModel = cdivm.ItemData;
                }
            }
        }

        private ContactItemDataModel mCurrentItemModel;

        /// <summary>
        /// Assigning an item raises the change and then resets both channels through
        /// updateCurrentItem, which in turn navigates the chat region.
        /// </summary>
        public ContactItemDataModel CurrentItemModel
        {
            get { return mCurrentItemModel; }
            set 
            {
                mCurrentItemModel = value;
                RaisePropertyChanged(() => CurrentItemModel);
                updateCurrentItem();
            }
        }

        /// <summary>
        /// Holds 0 or 1 as set by the call commands and updateCurrentItem; unlike ChatChannel,
        /// changing it triggers no navigation.
        /// </summary>
        private int mCallChannel;

        public int CallChannel
        {
            get { return mCallChannel; }
            set
            {
                mCallChannel = value;
                RaisePropertyChanged(() => CallChannel);
            }
        }

        private int mChatChannel;

        /// <summary>
        /// Channel 1 sends ISINT "True" with the AddrOff address, and 0 sends "False" with AddrSip.
        /// The query is appended to the view name to form a relative URI, so mContactData,
        /// mCurrentItemModel and mScopedRegionManager must all be set.
        /// </summary>
        public int ChatChannel
        {
            get { return mChatChannel; }
            set
            {
                mChatChannel = value;
                RaisePropertyChanged(() => ChatChannel);
                UriQuery a = new UriQuery();
                a.Add("CONTACTID", mContactData.ContactID);
                a.Add("ISINT", (mChatChannel == 1).ToString());
                a.Add("ADDRESS", mChatChannel == 1 ?
                    mCurrentItemModel.AddrOff :
                    mCurrentItemModel.AddrSip);
                mScopedRegionManager.RequestNavigate("RegionDetailsChatControls", new System.Uri("ChatControlsViewBasic" + a.ToString(), UriKind.Relative));
            }
        }

        // update channel configuration, use SIP if available
        private void updateCurrentItem()
        {
            // Prefers channel 0 whenever the item has SIP; an item with only AddrOff gets channel
            // 1 for both calls and chat, and the arrow is hidden.
            if (mCurrentItemModel.HasSip)
            {
                CallChannel = 0;
                ChatChannel = 0;
            }
            else
            {
                CallChannel = 1;
                ChatChannel = 1;
            }
            ChannelArrowVisible = (mCurrentItemModel.HasSip) && (mCurrentItemModel.HasOff);
        }

        /// <summary>
        /// Sets the contact.
        /// </summary>
        /// <param name="newContactID">The new contact ID.</param>
        /// <param name="address">The address OR phone number</param>
        /// <param name="isInt"> boolean if true address is a phone number, false is SIP address</param>
        public void SetContactAndAddress(string newContactID, string address, bool isInt)
        {
            // Strips leading zeros, then leading plus signs, in that order: "00+4912" becomes
            // "4912", but "+0049" becomes "0049" because the plus sign shields the zeros from the
            // first trim. Resolution then tries the ID, then the address, then creates a contact.
            address = address.TrimStart('0').TrimStart('+');

            // abort if we already display contact and item, even if not item is available
            if (mContactData != null)
                if ((mCurrentContactID == newContactID) &&
                    (mCurrentAddress == address))
                    return;

            // has to be ContactID == "_empty"
            // or is any valid contact ID
            Contact cnt = mContactsManager.requestContactOnFly(newContactID);

            // might be an address in the address book
            if (cnt == null)
            {
                // Takes the first contact found for the address. If none is found either way, a
                // new unknown contact gets "+" plus the address as its third argument when isInt
                // (e.g. "+4912"), otherwise an empty string.
                List<Contact> cnts = mContactsManager.requestContactsForAddressOnFly(address, isInt);
                if (cnts.Count > 0)
                    cnt = cnts[0];
            }
            // give it up and create one
            if (cnt == null)
                cnt = mContactsManager.addUnknownContactOnFly(address, isInt, isInt? "+" + address:"");

            // mCurrentContactID must be assigned before onContactReady, because that method drops
            // any contact whose Id differs; it then runs UpdateContact synchronously on the
            // dispatcher.
            mCurrentContactID = cnt.Id;
            onContactReady(cnt);

            // The recents region receives the resolved contact ID and the trimmed address, not the
            // raw arguments.
            UriQuery b = new UriQuery();
            b.Add("CONTACTID", mCurrentContactID);
            b.Add("ISINT", isInt.ToString());
            b.Add("ADDRESS", address);
            mScopedRegionManager.RequestNavigate("RegionDetailsRecents", new System.Uri("RecentDetailsViewBasic" + b.ToString(), UriKind.Relative));
        }

        /// <summary>
        /// FirstItem, HasOneItem and HasManyItems are derived by synchronizeItems after each
        /// contact update.
        /// </summary>
        private ContactDetailsItemViewModel mFirstItem;

        public ContactDetailsItemViewModel FirstItem
        {
            get { return mFirstItem; }
            set { 
                    mFirstItem = value;
                    RaisePropertyChanged(() => FirstItem);
                }
        }

        private bool mHasOneItem;

        public bool HasOneItem
        {
            get { return mHasOneItem; }
            set
            {
                mHasOneItem = value;
                RaisePropertyChanged(() => HasOneItem);
            }
        }

        private bool mHasManyItems;

        public bool HasManyItems
        {
            get { return mHasManyItems; }
            set
            {
                mHasManyItems = value;
                RaisePropertyChanged(() => HasManyItems);
            }
        }

        // returns true if an item had to be added or removed, means recalculate the height
        private bool synchronizeItems()
        {
            // The main item always comes first, then the contact's extra items in order. Existing
            // item view models are reused by index and updated in place, and new ones come from
            // the container. Example: a main item plus two items gives three entries; with five
            // view models present, indices 0 to 2 are updated, 3 and 4 are removed, and true is
            // returned; with exactly three present, false is returned.
            List<ContactItemDataModel> workAround = new List<ContactItemDataModel>();
            workAround.Add(mContactData.MainItem);
            for (int i = 0; i < mContactData.ContactItems.Count; i++)
            {
                workAround.Add(mContactData.ContactItems[i]);
            }
            bool addresChange = false;
            for (int i = 0; i < workAround.Count; i++)
            {
                if (i + 1 > mContactItems.Count)
                {
                    addresChange = true;
                    mContactItems.Add(mContainer.GetExportedValue<ContactDetailsItemViewModel>());
                }
                mContactItems[i].updateItem(workAround[i], this);
            }
            while (ContactItems.Count > workAround.Count)
            {
                mContactItems.RemoveAt(mContactItems.Count - 1);
                addresChange = true;
            }
            if (ContactItems.Count > 0)
            {
                FirstItem = ContactItems[0];
            }
            else
            {
                FirstItem = null;
            }
            // The two flags are never both true.
            HasOneItem = ContactItems.Count == 1;
            HasManyItems = ContactItems.Count > 1;
            return addresChange;
        }

        public ICommand EditContactClickCommand { get; private set; }
        /// <summary>
        /// Uses the outer region manager to replace RegionCurrentView with the edit view for this
        /// contact ID.
        /// </summary>
        private void EditContactClickExecute(object obj)
        {
            if (mRegMan == null)
                throw new ArgumentNullException("mRegMan not assigned");
            UriQuery a = new UriQuery();
            a.Add("CONTACTID", mContactData.ContactID);
            mRegMan.RequestNavigate("RegionCurrentView", new System.Uri("ContactEditViewBasic" + a.ToString(), UriKind.Relative));
        }

        public ICommand AddContactClickCommand { get; private set; }
        /// <summary>
        /// Sends the same edit-view navigation with the current contact ID as the edit command.
        /// </summary>
        private void AddContactClickExecute(object obj)
        {
            if (mRegMan == null)
                throw new ArgumentNullException("mRegMan not assigned");
            UriQuery a = new UriQuery();
            a.Add("CONTACTID", mContactData.ContactID);
            mRegMan.RequestNavigate("RegionCurrentView", new System.Uri("ContactEditViewBasic" + a.ToString(), UriKind.Relative));
        }

        private IContactsManager mContactsManager;
        private IPresenceManager mPresenecMan;

        /// <summary>
        /// Runs on the dispatcher thread. Presence is requested again and the first item reselected
        /// only when the contact ID differs or the item list grew or shrank. An update that only
        /// changes item data keeps the current selection and channels. A main item without SIP
        /// requests presence with an empty address, and extra items without SIP are skipped.
        /// Setting index 0 runs the selection chain, which sets the channels and navigates chat.
        /// </summary>
        private void UpdateContact(Contact cont)
        {
            bool addressChange = false;
            if (this.mContactData.ContactID != cont.Id) addressChange = true; // should never happen
            this.mContactData.updateData(cont);
            if (synchronizeItems()) addressChange = true;
            if (addressChange)
            {
                if (this.mContactData.MainItem.HasSip)
                {
                    mPresenecMan.requestPresence(this, this.mContactData.MainItem.AddrSip);
                }
                else
                {
                    mPresenecMan.requestPresence(this, "");
                }
                foreach (var civm in this.mContactData.ContactItems)
                {
                    if (civm.HasSip)
                    {
                        mPresenecMan.requestPresence(this, civm.AddrSip);
                    }
                }
                this.ContactItemSelectedIndex = 0;
            }
        }

        private void RemoveContact(string contactID)
        {
            // Clears the window's current view only when the removed ID is the contact shown here.
            if (mContactData.ContactID == contactID) mWindModel.ClearCurrentView();
        }

        public void UpdateStatus(ContactStatus status)
        {
            // Applies an already matched status to the contact data model; it runs on the
            // dispatcher thread.
            this.mContactData.updatePresence(status);
        }


        public void onContactsReady(object cntList)
        {
            // not used
        }

        private string mCurrentContactID;
        private string mCurrentAddress;

        public void onContactReady(object cnt)
        {
            // Ignores null, non-Contact objects and contacts other than mCurrentContactID.
            // Dispatcher.Invoke blocks the calling thread until UpdateContact has finished on the
            // UI thread.
            if (cnt == null) return;
            if (!(cnt is Contact)) return;
            Contact c = cnt as Contact;
            if (c.Id != mCurrentContactID) return;
            mWindModel.MainWindow.Dispatcher.Invoke(new Action<Contact>(UpdateContact), cnt);
        }

        public void onContactUpdate(object cnt)
        {
            // Updates take the same filtered path as the first delivery.
            onContactReady(cnt);
        }

        public void onContactRemove(string contactID)
        {
            // Marshals every removal to the UI thread; RemoveContact does the ID check there.
            mWindModel.MainWindow.Dispatcher.Invoke(new Action<string>(RemoveContact), contactID);
        }

        public void onStatusUpdate(object status)
        {
            // Accepts a status only for the main item: its SIP address when it has one, otherwise
            // the "__empty" ID. Statuses for extra items are not forwarded here.
            if (!(status is ContactStatus)) return;
            ContactStatus cs = status as ContactStatus;
            if (this.mContactData.MainItem.HasSip && cs.ContactID == this.mContactData.MainItem.AddrSip
                    || !this.mContactData.MainItem.HasSip && cs.ContactID == "__empty")
            {
                mWindModel.MainWindow.Dispatcher.Invoke(new Action<ContactStatus>(UpdateStatus), cs);
            }
        }
    }
}
