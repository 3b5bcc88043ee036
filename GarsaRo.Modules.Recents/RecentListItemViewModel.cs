/*
 * View model for one row of a recents list. MEF builds a separate instance for each import
 * (NonShared) and fills ItemData, WindModel and RegionManager through property imports after the
 * constructor has run. The main-click command turns the row's contact ID, address and IsInt value
 * into a query string. It then asks the region manager to show "RecentDetailsViewBasic" with that
 * query in the "RegionCurrentView" region, and the outcome goes to DetailsShown.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.ViewModel;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Recents
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RecentListItemViewModel : NotificationObject
    {
        private RecentListItemDataModel mItemData;

        [Import]
        public RecentListItemDataModel ItemData
        {
            get { return mItemData; }
            set
            {
                mItemData = value;
            }
        }
        private WindowsModel mWindModel;
        [Import]
        public WindowsModel WindModel
        {
            get { return mWindModel; }
            set
            {
                mWindModel = value;
            }
        }

        public ICommand MainClickCommand { get; private set; }
        public ICommand RemoveCommand { get; private set; }

        private void MainClickExecute(object obj)
        {
            // The region manager arrives by property import only after construction, so a click
            // handled before composition ends fails here instead of on a null call.
            if (mRegionManager == null)
                throw new ArgumentNullException("mRegionManager not assigned");

            // Keys are added in order. For contact "17" and address "x" the URI becomes
            // "RecentDetailsViewBasic?CONTACTID=17&ADDRESS=x&ISINT=" followed by IsInt's ToString
            // text.
            UriQuery query = new UriQuery();
            query.Add("CONTACTID", mItemData.ContactID);
            query.Add("ADDRESS", mItemData.Address);
            query.Add("ISINT", mItemData.IsInt.ToString());
            mRegionManager.RequestNavigate("RegionCurrentView", new Uri("RecentDetailsViewBasic" + query.ToString(), UriKind.Relative), DetailsShown);

        }

        private void RemoveExecute(object obj)
        {

        }

        IRegionManager mRegionManager = null;

        /// <summary>
        /// The commands are built here so bindings find non-null commands even before the imports
        /// are set.
        /// </summary>
        public RecentListItemViewModel()
        {
            MainClickCommand = new DelegateCommand<object>(MainClickExecute);
            RemoveCommand = new DelegateCommand<object>(RemoveExecute);
        }

        [Import]
        public IRegionManager RegionManager
        {
            get { return mRegionManager; }
            set
            {
                mRegionManager = value;
            }
        }
        
        #region private void DetailsShown(NavigationResult data)
        private void DetailsShown(NavigationResult data)
        {
        }
        #endregion
    }
}
