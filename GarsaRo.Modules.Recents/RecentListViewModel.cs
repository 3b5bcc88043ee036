/*
 * View model for a recents entry tied to one contact. MEF property imports supply the data model,
 * region manager, recents manager and other services, and the public update methods forward
 * contact, item and presence changes to the imported RecentListDataModel. MainClickCommand
 * navigates the current-view region to the contact details view, passing the entry's contact and
 * address. RemoveCommand asks the recents manager to drop that contact's history.
 */
using System;

using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.ViewModel;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.ComponentModel.Composition.Hosting;
using Microsoft.Practices.Prism.Regions;

using GarsaRo.Infrastructure;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using RennoZa.Common.Contacts;


namespace GarsaRo.Modules.Recents
{
    /// <summary>
    /// NonShared gives every importer its own instance, so each entry keeps separate data and
    /// commands.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RecentListViewModel : NotificationObject
    {
        /// members
        private RecentListDataModel mRecentData;
        /// <summary>
        /// Stored without change notification, so bindings do not see later assignments to
        /// LastItem.
        /// </summary>
        private RecentListItemViewModel mLastItem;

        private WindowsModel mWindModel;

        private IRegionManager mRegionManager;
        private IRecentsManager mRecentsManager;
        CompositionContainer mCompCont;

        /// <summary>
        /// Date visibility starts on; the DateVis setter notifies bindings on every change.
        /// </summary>
        bool mDateVis = true;

        /// constructor
        public RecentListViewModel()
        {
            // Commands are built in the constructor, before MEF fills the imports, so the handlers
            // read the imported fields only when they run.
            MainClickCommand = new DelegateCommand<object>(MainClickExecute);
            RemoveCommand = new DelegateCommand<object>(RemoveExecute);
        }


        /// properties
        [Import]
        public RecentListDataModel RecentData
        {
            get { return mRecentData; }
            set { mRecentData = value; }
        }

        public RecentListItemViewModel LastItem
        {
            get { return mLastItem; }
            set { mLastItem = value; }
        }

        [Import]
        public WindowsModel WindModel
        {
            get { return mWindModel; }
            set { mWindModel = value; }
        }

        [Import]
        public IRegionManager RegionManager
        {
            get { return mRegionManager; }
            set { mRegionManager = value; }
        }

        [Import]
        public IRecentsManager RecentsManager
        {
            get { return mRecentsManager; }
            set { mRecentsManager = value; }
        }

        [Import]
        public CompositionContainer CompCont
        {
            get { return mCompCont; }
            set
            {
                mCompCont = value;
            }
        }

        public bool DateVis
        {
            get
            {
                return mDateVis;
            }
            set
            {
                mDateVis = value;
                RaisePropertyChanged(() => DateVis);
            }
        }



        /// functions
        public void updateContact(Contact con)
        {
            // The update methods forward to the imported data model and so need that import
            // satisfied before they are called.
            mRecentData.updateContact(con);
        }

        /// <summary>
        /// Returns the data model's verdict on rec; updateData passes forceEarlier through to
        /// updateItem unchanged.
        /// </summary>
        public bool needUpdate(RecentItem rec)
        {
            return mRecentData.needUpdate(rec);
        }

        public void updateData(RecentItem rec, bool forceEarlier)
        {
            mRecentData.updateItem(rec, forceEarlier);
        }

        public void updatePresence(ContactStatus status)
        {
            RecentData.updatePresence(status);
        }

        public ICommand MainClickCommand { get; private set; }
        public ICommand RemoveCommand { get; private set; }



        private void MainClickExecute(object obj)
        {
            // Fails fast when the region manager import was never satisfied; the message names the
            // field, not a parameter.
            if (mRegionManager == null)
                throw new ArgumentNullException("mRegionManager not assigned");

            // ISINT carries the bool as "True" or "False". For contact 42 the target reads like
            // ContactDetailsViewBasic?CONTACTID=42&ADDRESS=...&ISINT=True, the address being
            // escaped by UriQuery.
            UriQuery newQuery = new UriQuery();
            newQuery.Add("CONTACTID", mRecentData.ContactID);
            newQuery.Add("ADDRESS", mRecentData.CurrentAddress);
            newQuery.Add("ISINT", mRecentData.CurrentAddressInt.ToString());

            // DetailsShown receives the navigation result and takes no action on it.
            mRegionManager.RequestNavigate("RegionCurrentView", new Uri("ContactDetailsViewBasic" + newQuery.ToString(), UriKind.Relative), DetailsShown);

        }

        private void RemoveExecute(object obj)
        {

            // Only the recents manager is told; this model does not remove itself from any list.
            mRecentsManager.RemoveHistoryWith(mRecentData.ContactID);
        }

        private void DetailsShown(NavigationResult data)
        {
        }

    }
}
