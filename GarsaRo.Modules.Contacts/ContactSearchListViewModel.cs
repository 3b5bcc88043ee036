/*
 * Backs one row of the search result list, and each row gets its own instance with its own
 * imported data object, which the search manager fills. Clicking the row opens the right pane and
 * navigates it to the detail view, passing the contact's ID and address in the query. The add
 * command asks the search manager to add the contact.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.ViewModel;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Contacts
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ContactSearchListViewModel : NotificationObject
    {
        ContactSearchDataModel mContactData;
        [Import]
        public ContactSearchDataModel ContactData { get { return mContactData; } set { mContactData = value; } }

        WindowsModel mWindModel;
        [Import]
        public WindowsModel WindModel{get{return mWindModel;} set{mWindModel=value;}}

        IContactsSearchManager mContSManager;
        [Import]
        public IContactsSearchManager ContSManager { get { return mContSManager; } set { mContSManager = value; } }

        IRegionManager mRegMan;
        [Import]
        public IRegionManager RegMan { get { return mRegMan; } set { mRegMan = value; } }

        [ImportingConstructor]
        public ContactSearchListViewModel()
        {
            MainClickCommand = new DelegateCommand<object>(MainClickExecute);
            AddContactClickCommand = new DelegateCommand<object>(AddContactClickExecute);
        }

        public ICommand MainClickCommand { get; private set; }
        private void MainClickExecute(object obj)
        {
            mWindModel.MainCollapseWindow.ShowRightShadow(30);

            UriQuery query = new UriQuery();
            // The empty-string concatenation turns a null ID or address into an empty query value
            // instead of a null.
            query.Add("CONTACTID", "" + mContactData.ContactID);
            query.Add("SIPID", "" + mContactData.AddrSip);

            // The query string is appended to the view name, so the navigation target receives
            // both values as navigation parameters in the pane opened just above.
            mRegMan.RequestNavigate("RegionCurrentViewShadow", new Uri("ContactSearchDetailsViewBasic" + query.ToString(), UriKind.Relative));
        }

        public ICommand AddContactClickCommand { get; private set; }
        private void AddContactClickExecute(object obj)
        {
            mContSManager.addContact(mContactData.ContactID);
        }
    }
}
