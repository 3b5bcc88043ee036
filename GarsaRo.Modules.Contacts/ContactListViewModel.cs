/*
 * Backs one contact in the list with commands for a single ContactDataModel. The commands open its
 * details or edit view in RegionCurrentView, delete it, or add or remove it as a favourite through
 * the contacts manager. Its collaborators arrive as MEF property imports, so the commands exist
 * from construction but only work once those imports are set.
 */
using System;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.ViewModel;

using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Regions;
using GarsaRo.Infrastructure;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using RennoZa.Common.Contacts;


namespace GarsaRo.Modules.Contacts
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class ContactListViewModel : NotificationObject
    {
        private IRegionManager mRegionManager;
        private CompositionContainer mCompCont;
        private IContactsManager mContMan;
        private ContactDataModel mContactData;
        private WindowsModel mWindModel;

        /// <summary>
        /// Commands are created here, while the fields they use stay null until MEF sets the
        /// imported properties.
        /// </summary>
        public ContactListViewModel()
        {
            MainClickCommand = new DelegateCommand<object>(MainClickExecute);
            EditContactClickCommand = new DelegateCommand<object>(EditContactClickExecute);
            DeleteContactClickCommand = new DelegateCommand<object>(DeleteContactClickExecute);
            FavAddContactClickCommand = new DelegateCommand<object>(FavAddContactClickExecute);
            FavRemContactClickCommand = new DelegateCommand<object>(FavRemContactClickExecute);
        }

        [Import]
        public IRegionManager RegionManager
        {
            get { return mRegionManager; }
            set { mRegionManager = value; }
        }

        [Import]
        public CompositionContainer CompCont
        {
            get { return mCompCont; }
            set { mCompCont = value; }
        }

        [Import]
        public IContactsManager ContMan
        {
            get { return mContMan; }
            set { mContMan = value; }
        }

        /// <summary>
        /// Forwards a contact to the imported data model; ContactData must be imported first.
        /// </summary>
        public void updateData(Contact con)
        {
            mContactData.updateData(con);
        }

        [Import]
        public ContactDataModel ContactData
        {
            get { return mContactData; }
            set { mContactData = value; }
        }

        [Import]
        public WindowsModel WindModel
        {
            get { return mWindModel; }
            set { mWindModel = value; }
        }

        private bool mItemsVisible;


        public bool ItemsVisible
        {
            get { return mItemsVisible; }
            set { mItemsVisible = value; }
        }

        public ICommand EditContactClickCommand { get; private set; }
        private void EditContactClickExecute(object obj)
        {
            if (mRegionManager == null)
                throw new ArgumentNullException("mRegionManager not assigned");
            UriQuery a = new UriQuery();
            a.Add("CONTACTID", mContactData.ContactID);
            mRegionManager.RequestNavigate("RegionCurrentView", new Uri("ContactEditViewBasic" + a.ToString(), UriKind.Relative), EditShown);
        }

        public ICommand DeleteContactClickCommand { get; private set; }
        private void DeleteContactClickExecute(object obj)
        {
            // Deletion goes through the contacts manager by ID; this view model holds no list of
            // its own to update.
            mContMan.deleteContact(ContactData.ContactID);
        }

        public ICommand FavAddContactClickCommand { get; private set; }
        private void FavAddContactClickExecute(object obj)
        {
            // A new Contact built from BaseContact gets Rank 1 here, or Rank 0 in the remove
            // command, and is sent to the server; ContactData itself is not changed by either
            // command.
            Contact c = new Contact(ContactData.BaseContact);
            c.Rank = 1;
            mContMan.updateContactOnServer(c);
        }

        public ICommand FavRemContactClickCommand { get; private set; }
        private void FavRemContactClickExecute(object obj)
        {
            Contact c = new Contact(ContactData.BaseContact);
            c.Rank = 0;
            mContMan.updateContactOnServer(c);
        }


        public ICommand MainClickCommand { get; private set; }
        private void MainClickExecute(object obj)
        {
            if (mRegionManager == null)
                throw new ArgumentNullException("mRegionManager not assigned");
            UriQuery a = new UriQuery();
            a.Add("CONTACTID", mContactData.ContactID);

            // The address follows the main item: its SIP address with ISINT "False" when it has
            // one, otherwise its AddrOff with ISINT "True". This is the same convention as the
            // isInt parameter of ContactDetailsViewModel.SetContactAndAddress.
            if (mContactData.MainItem.HasSip)
            {
                a.Add("ADDRESS", mContactData.MainItem.AddrSip);
                a.Add("ISINT", false.ToString());
            }
            else
            {
                a.Add("ADDRESS", mContactData.MainItem.AddrOff);
                a.Add("ISINT", true.ToString());
            }
            mRegionManager.RequestNavigate("RegionCurrentView", new Uri("ContactDetailsViewBasic" + a.ToString(), UriKind.Relative), DetailsShown);
        }

        private void DetailsShown(NavigationResult data)
        {

        }

        private void EditShown(NavigationResult data)
        {

        }

    }
}
