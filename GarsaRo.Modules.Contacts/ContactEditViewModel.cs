/*
 * Backs a contact add/edit panel. SetContactID fills the ContactDataModel from a contact fetched
 * through the contacts manager, or from a blank contact that can be seeded with a phone number.
 * synchronizeItems then sizes ContactItems to one row for the main item plus one per extra item,
 * and passes this view model to each row through updateItem. The OK command rebuilds a Contact
 * from the rows and adds, updates or deletes it on the server, then calls SendSubscribe and hides
 * the right panel. Because the constructor registers this object as a contacts client,
 * onContactReady refreshes the rows when the contact being edited arrives.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.Commands;
using GarsaRo.Infrastructure;
using System.Collections.ObjectModel;
using System.Windows.Input;
using RennoZa.Common.DataTypes;
using RennoZa.Common.Contacts;

namespace GarsaRo.Modules.Contacts
{
    [Export]
    public class ContactEditViewModel : NotificationObject, IContactsClient
    {
        IRegionManager mRegMan;
        /// <summary>
        /// Filled by a MEF property import, so it can still be null when OK runs; OkClickExecute
        /// resolves it from the container in that case.
        /// </summary>
        PelneDex mRennoZa;
        WindowsModel mWindModel;
        CompositionContainer mContainer;

        // internal data
        ContactDataModel mContactData;
        string mHeaderText;
        bool mCanRemove;
        ObservableCollection<ContactEditItemViewModel> mContactItems;
        /// <summary>
        /// MEF sets property imports only after the importing constructor returns, so the
        /// constructor must not touch this field; synchronizeItems and AddPhoneClickExecute depend
        /// on it being set.
        /// </summary>
        ICountriesManager mCountMan;
        IContactsManager mContactsManager;


        /// <summary>
        /// Registration with the contacts manager happens here, before the property imports are
        /// set, so a callback arriving this early would find mCountMan still null.
        /// </summary>
        [ImportingConstructor]
        public ContactEditViewModel(IRegionManager regionManager, CompositionContainer container, IContactsManager contMan)
        {
            mRegMan = regionManager;
            mContainer = container;

            mContactsManager = contMan;
            mContactsManager.registerClient(this);

            mContactData = mContainer.GetExportedValue<ContactDataModel>();
            mContactItems = new ObservableCollection<ContactEditItemViewModel>();
            // Each command ignores its parameter, and none has a CanExecute condition.
            AddPhoneClickCommand = new DelegateCommand<Object>(AddPhoneClickExecute);
            CancelClickCommand = new DelegateCommand<Object>(CancelClickExecute);
            DeleteClickCommand = new DelegateCommand<Object>(DeleteClickExecute);
            OkClickCommand = new DelegateCommand<Object>(OkClickExecute);
        }

        public IRegionManager RegMan
        {
            get { return mRegMan; }
            set { mRegMan = value; }
        }

        [Import]
        public PelneDex RennoZa
        {
            get { return mRennoZa; }
            set { mRennoZa = value; }
        }

        [Import]
        public WindowsModel WindModel
        {
            get { return mWindModel; }
            set { mWindModel = value; }
        }

        public ContactDataModel ContactData
        {
            get { return mContactData; }
            set { mContactData = value; }
        }

        public string HeaderText
        {
            get { return mHeaderText; }
            set 
            {
                mHeaderText = value;
                RaisePropertyChanged(() => HeaderText);
            }
        }

        public bool CanRemove
        {
            get { return mCanRemove; }
            set 
            {
                mCanRemove = value;
                RaisePropertyChanged(() => CanRemove);
            }
        }

        /// <summary>
        /// Replacing the collection raises no change notification; the code only ever changes its
        /// contents.
        /// </summary>
        public ObservableCollection<ContactEditItemViewModel> ContactItems
        {
            get { return mContactItems; }
            set { mContactItems = value; }
        }

        // set the contact (new or existing one)
        public void SetContactID(string newContactID, string phoneNo = "")
        {
            // Worked cases: an empty id leaves cnt null, which gives the add title, ContactID
            // reset to "" and an optional phone row. A found, known contact gives the edit title
            // with removal enabled. A contact marked Unknown gets the add title but still has its
            // data loaded.
            Contact cnt = null;
            if (!string.IsNullOrEmpty(newContactID))
            {
                mContactData.ContactID = newContactID;
                // A null result here is handled below the same way as an empty id.
                cnt = mContactsManager.requestContactOnFly(newContactID);
            }
            if(cnt == null || cnt.Unknown)
            {
                // new contact
                HeaderText = (string)mWindModel.Application.TryFindResource( "StringAddContactTitle");
                CanRemove = false;
            }
            else
            {
                // edit contact
                HeaderText = (string)mWindModel.Application.TryFindResource( "StringEditContactTitle");
                CanRemove = true;
            }
            // phoneNo is used only when no contact object came back, so it is ignored for Unknown
            // contacts.
            if (cnt != null)
            {
                mContactData.updateData(cnt);
                synchronizeItems();
            }
            else
            {
                // new contact
                mContactData.ContactID = "";
                cnt = new Contact("");
                if (string.IsNullOrEmpty(phoneNo))
                {
                    // without pn
                    mContactData.updateData(cnt);
                    synchronizeItems();
                }
                else
                {
                    // with pn
                    ContactItemProfile newItemPro = new ContactItemProfile();
                    newItemPro.Value = phoneNo;
                    // The blank contact's Id is copied into the profile so that the two agree.
                    newItemPro.ContactID = cnt.Id;
                    // The seeded number is stored as a Private profile and reaches the rows
                    // through updateData and synchronizeItems.
                    newItemPro.Type = (int)ContactItemProfile.ProfileType.Private;
                    cnt.Profiles.itemAdd(newItemPro);
                    mContactData.updateData(cnt);
                    synchronizeItems();
                }
            }
        }

        /// <summary>
        /// Row 0 always mirrors MainItem and row i+1 mirrors ContactItems[i]. For example, two
        /// extra items give three rows. Existing rows are reused and overwritten by updateItem,
        /// missing rows come from the container, and surplus rows are trimmed from the end.
        /// </summary>
        private void synchronizeItems()
        {
            // The +1 reserves row 0 for the main item.
            while (mContactItems.Count < mContactData.ContactItems.Count + 1)
            {
                // add items
                ContactItems.Add(mContainer.GetExportedValue<ContactEditItemViewModel>());
            }
            while (mContactItems.Count > mContactData.ContactItems.Count + 1)
            {
                // remove items
                mContactItems.RemoveAt(mContactItems.Count - 1);
            }
            // A main item with neither a SIP nor an ordinary number becomes an ordinary number
            // prefilled with the current country code. This changes the data model itself, not
            // only the row.
            if (!mContactData.MainItem.HasSip && !mContactData.MainItem.HasOff)
            {
                mContactData.MainItem.HasOff = true;
                mContactData.MainItem.AddrOff = mCountMan.CurrCC;
            }
            mContactItems[0].updateItem(mContactData.MainItem, this);
            for (int i = 0; i < mContactData.ContactItems.Count; i++)
            {
                mContactItems[i+1].updateItem(mContactData.ContactItems[i], this);
            }
        }

        /// <summary>
        /// This removes only the row. The data model is left alone because OK collects its values
        /// from the rows.
        /// </summary>
        public void RemoveItem(ContactEditItemViewModel item)
        {
            if (mContactItems.Contains(item))
            {
                mContactItems.Remove(item);
                // For example, removing one of two rows leaves a single row, which is then marked
                // non-removable so the list never becomes empty through this path.
                if (mContactItems.Count == 1)
                {
                    foreach (ContactEditItemViewModel iItem in mContactItems)
                    {
                        iItem.CanRemove = false;
                    }
                }
            }
        }

        [Import]
        public ICountriesManager CountMan
        {
            get { return mCountMan; }
            set { mCountMan = value; }
        }

        // commands

        public ICommand AddPhoneClickCommand
        {
            get;
            private set;
        }

        private void AddPhoneClickExecute(Object obj)
        {
            // The new row gets its own ContactItemDataModel that is not added to
            // mContactData.ContactItems, so it exists only in ContactItems. A later
            // synchronizeItems trims rows back to the data model's count.
            ContactEditItemViewModel newOne = mContainer.GetExportedValue<ContactEditItemViewModel>();
            mContactItems.Add(newOne);
            ContactItemDataModel tData = mContainer.GetExportedValue<ContactItemDataModel>();
            tData.AddrOff = mCountMan.CurrCC;
            tData.HasOff = true;
            newOne.updateItem(tData, this);
            // A count of exactly 2 means the list has just grown from one row, so removal is
            // re-enabled on every row, including the one disabled by RemoveItem.
            if (mContactItems.Count == 2)
            {
                foreach (ContactEditItemViewModel iItem in mContactItems)
                {
                    iItem.CanRemove = true;
                }
            }
        }

        public ICommand CancelClickCommand
        {
            get;
            private set;
        }

        private void CancelClickExecute(Object obj)
        {
            // navigate back to details view and hide panel
            NavigateToDetailsView();
        }

        /// <summary>
        /// The query carries the contact id and one address. ISINT is "False" when the main item
        /// has a SIP address and "True" when it falls back to the ordinary number. For example, a
        /// SIP-only main item sends ADDRESS with its SIP address and ISINT=False.
        /// </summary>
        private void NavigateToDetailsView()
        {
            mWindModel.MainCollapseWindow.HideRightPanel();
            UriQuery query = new UriQuery();
            query.Add("CONTACTID", mContactData.ContactID);
            if (mContactData.MainItem.HasSip)
            {
                query.Add("ADDRESS", mContactData.MainItem.AddrSip);
                query.Add("ISINT", false.ToString());
            }
            else
            {
                query.Add("ADDRESS", mContactData.MainItem.AddrOff);
                query.Add("ISINT", true.ToString());
            }
            mRegMan.RequestNavigate("RegionCurrentView", new Uri("ContactDetailsViewBasic" + query.ToString(), UriKind.Relative));
        }

        public ICommand DeleteClickCommand
        {
            get;
            private set;
        }

        private void DeleteClickExecute(Object obj)
        {
            // A new contact has an empty ContactID, so delete does nothing for it. This path
            // neither hides the panel nor navigates.
            if (mContactData != null && !string.IsNullOrEmpty(mContactData.ContactID))
            {
                mContactsManager.deleteContact(mContactData.ContactID);
            }
        }

        public ICommand OkClickCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// The contact is rebuilt from scratch, so any field not copied here is not sent to the
        /// server.
        /// </summary>
        private void OkClickExecute(Object obj)
        {
            // collect data
            Contact cnt = new Contact();
            cnt.FirstName = mContactData.FirstName;
            cnt.LastName = mContactData.LastName;
            cnt.DisplayName = mContactData.DisplayName;
            cnt.Unknown = mContactData.Unknown;
            cnt.Id = mContactData.ContactID;
            if (mContactData.IsFav)
            {
                // The favourite flag travels as Rank: 1 for a favourite, 0 otherwise.
                cnt.Rank = 1;
            }
            else
            {
                cnt.Rank = 0;
            }
            foreach (ContactEditItemViewModel iCEIVM in mContactItems)
            {
                // One profile is built per row, even for rows that have neither a SIP nor an
                // ordinary address.
                ContactItemProfile pro = new ContactItemProfile();
                pro.ContactID = cnt.Id;
                if (iCEIVM.ItemData.HasSip)
                {
                    // A known contact's SIP row sends back the value the server stored
                    // (DisplayName); an unknown contact's DisplayName is only the caller's name.
                    pro.Login = cnt.Unknown ? iCEIVM.ItemData.AddrSip : iCEIVM.ItemData.DisplayName;
                }
                else
                {
                    // Rows without SIP send an empty login.
                    pro.Login = "";
                }
                if (iCEIVM.ItemData.HasOff)
                {
                    pro.Value = iCEIVM.ItemData.AddrOff;
                    // The country code is derived only from a non-empty number; otherwise it stays
                    // at the profile's default.
                    if (!string.IsNullOrEmpty(pro.Value))
                    {
                        string no = mCountMan.getIsoNo(pro.Value);
                        pro.CountryCode = mCountMan.getCCIso(no);
                    }
                }
                else
                {
                    pro.Value = "";
                    pro.CountryCode = "";
                }
                cnt.Profiles.itemAddEnd(pro);
            }
            // This is the only place where OK deletes: it happens when the profile list ends up
            // empty, and only for a contact that already has an id.
            if (cnt.Profiles.Count() == 0)
            {
                // empty
                // is this an existing contact?
                if (!string.IsNullOrEmpty(cnt.Id))
                {
                    mContactsManager.deleteContact(cnt.Id);
                }
            }
            else
            {
                // Unknown contacts are added even when they carry an id; only known contacts with
                // an id are updated.
                if (string.IsNullOrEmpty(cnt.Id) || cnt.Unknown)
                {
                    mContactsManager.addContactOnServer(cnt);
                }
                else
                {
                    mContactsManager.updateContactOnServer(cnt);
                }
            }
            // The RennoZa import may not be satisfied yet; it is resolved from the container on
            // first use.
            if (mRennoZa == null)
            {
                mRennoZa = mContainer.GetExportedValue<PelneDex>();
            }
            // SendSubscribe runs after every OK, whichever branch ran above.
            mRennoZa.SendSubscribe();
            // and go back
            mWindModel.MainCollapseWindow.HideRightPanel();
        }

        // handle sip ml contact manager (no need to subscribe)
        public void onContactsReady(Object cntList)
        {
            // never subscribed
        }

        /// <summary>
        /// The update is applied only when the delivered object is a Contact whose Id equals the
        /// ContactID being edited.
        /// </summary>
        public void onContactReady(Object cnt)
        {
            // are we interested
            if(!(cnt is Contact))
            {
                return;
            }
            Contact tCnt = (cnt as Contact);
            if(tCnt.Id != mContactData.ContactID)
            {
                return;
            }
            // handle update
            mContactData.updateData(tCnt);
            // Rows are resized to the incoming data, which discards unsaved edits and any rows
            // added with AddPhoneClickCommand.
            synchronizeItems();
        }

        /// <summary>
        /// Contact updates are not applied to the edit panel.
        /// </summary>
        public void onContactUpdate(Object cnt)
        {
        }

        public void onContactRemove(string contactID)
        {
            // handled in sip manager
        }

    }
}
