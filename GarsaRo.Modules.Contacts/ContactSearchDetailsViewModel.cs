/*
 * Backs the detail pane of one search result. It keeps a single imported data object and
 * overwrites that object's fields whenever a newer copy of the same contact arrives. Setting the
 * search manager registers this view model as its client, so onContactUpdate receives pushed
 * changes, while setContactID pulls a contact from the manager's current results. The close
 * command hides the right pane, and the add command hands the shown contact's ID to the manager.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.ViewModel;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Contacts
{
    [Export]
    public class ContactSearchDetailsViewModel : NotificationObject, IContactsSearchClient
    {
        ICountriesManager mCountMan;
        WindowsModel mWindModel;
        IContactsSearchManager mContSManager;
        IRegionManager mRegMan;
        CompositionContainer mContainer;
        ContactSearchDataModel mContactData;

        [ImportingConstructor]
        public ContactSearchDetailsViewModel(IRegionManager regionManager, CompositionContainer container)
        {
            mRegMan = regionManager;
            mContainer = container;
            ClickAddCommand = new DelegateCommand<object>(ClickAddExecute);
            ClickCloseCommand = new DelegateCommand<object>(ClickCloseExecute);
        }

        [Import]
        public ICountriesManager CountMan { get { return mCountMan; } set { mCountMan = value; } }

        [Import]
        public WindowsModel WindModel { get { return mWindModel; } set { mWindModel = value; } }

        /// <summary>
        /// Registration happens in the setter, so every assignment of a manager also subscribes
        /// this instance to that manager.
        /// </summary>
        [Import]
        public IContactsSearchManager ContSManager { get { return mContSManager; } set { mContSManager = value; mContSManager.registerClient(this); } }

        [Import]
        public ContactSearchDataModel ContactData { get { return mContactData; } set { mContactData = value; } }



        public ICommand ClickCloseCommand { get; private set; }
        private void ClickCloseExecute(object obj)
        {
            mWindModel.MainCollapseWindow.HideRightShadow();
        }

        public ICommand ClickAddCommand { get; private set; }
        private void ClickAddExecute(object obj)
        {
            mContSManager.addContact(mContactData.ContactID);
        }

        public void onContactUpdate(object cnt)
        {
            // Only search contact models are handled, so the cast below does not yield null
            // for a ContactDataModel that is not a ContactSearchDataModel.
            if (!(cnt is ContactSearchDataModel))
                return;

            ContactSearchDataModel newUser = (cnt as ContactSearchDataModel);

            if (mContactData.AddrSip != newUser.AddrSip)
                return;

            updateContact(newUser);
        }

        /// <summary>
        /// Does nothing when the requested address is already shown, or when it is not among the
        /// manager's current search results.
        /// </summary>
        public void setContactID(String sipID)
        {
            if (mContactData.AddrSip == sipID)
                return;

            ContactSearchDataModel foundCon =
                mContSManager.requestContactOnFly(sipID) as ContactSearchDataModel;

            if (foundCon == null)
                return;

            updateContact(foundCon);
        }

        /// <summary>
        /// Copies into the existing object rather than replacing it, so bindings to ContactData
        /// keep pointing at the same instance.
        /// </summary>
        private void updateContact(ContactSearchDataModel cdm)
        {
            cdm.copyTo(mContactData);
        }
    }

}
