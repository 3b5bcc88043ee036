/*
 * Backs a contacts list view. It holds the ObservableCollection of ContactListViewModel items and
 * shapes the WPF default collection view over it. The constructor sets grouping and an ascending
 * sort by ContactData.DisplayName once, and a filter is rebuilt whenever the name text, the app
 * flag or the category changes. MEF fills the imports, and the imported ContOper is handed this
 * same Contacts collection. RequestRefresh passes that operator to the contacts manager. Commands
 * navigate the "RegionCurrentView" region to the edit or search view, or clear the name filter.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

using RennoZa.Common.Logger;

using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.ViewModel;

using RennoZa.Common.Contacts;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Contacts
{
    [Export(typeof(IContactListService))]
    [Export]
    public class ContactsListViewModel : NotificationObject, IContactListService
    {
        private WindowsModel mWindModel;
        private IRegionManager mRegMan;

        /// <summary>
        /// MEF sets property imports after the importing constructor has run, so the constructor
        /// cannot use WindModel, RegMan or ContOper.
        /// </summary>
        [Import]
        public WindowsModel WindModel
        {
            get { return mWindModel; }
            set { mWindModel = value; }
        }

        [Import]
        public IRegionManager RegMan
        {
            get { return mRegMan; }
            set { mRegMan = value; }
        }

        private IContactsManager mContManager;

        private CompositionContainer mCompositionContainer;

        #region NotificationProperty Filters

        private string mCurrentFilterName = "";
        /// <summary>
        /// Each change rebuilds the view filter. The value is matched as a case-insensitive
        /// substring of DisplayName, so "an" matches both "Ivan" and "Anna".
        /// </summary>
        public String CurrentFilterName
        {
            get { return mCurrentFilterName; }

            set
            {
                mCurrentFilterName = value;
                this.RaisePropertyChanged(() => CurrentFilterName);

                //refresh contacts collection filter
                ApplyFilter();
            }
        }


        private bool mCurrentFilterApp;
        /// <summary>
        /// While true and the category is not FAV_CONTACTS, only contacts with IsSip pass.
        /// SelectCategory sets it from the category, and the public setter lets bindings set it
        /// too.
        /// </summary>
        public bool CurrentFilterApp
        {
            get { return mCurrentFilterApp; }

            set
            {
                mCurrentFilterApp = value;
                this.RaisePropertyChanged(() => CurrentFilterApp);

                //refresh contacts collection filter
                ApplyFilter();
            }
        }

        /// <summary>
        /// Category is only the display string. The filter reads mECategory, which SelectCategory
        /// keeps in step with this value.
        /// </summary>
        private string mCategory = EContactListCategory.ALL_CONTACTS.ToString();

        /// <summary>
        /// Selected category is shown in CategoryList control
        /// </summary>
        public String Category
        {
            get { return mCategory; }

            set
            {
                mCategory = value;
                this.RaisePropertyChanged(() => Category);
            }
        }

        /// <summary>
        /// Contact List collection
        /// </summary>
        private ObservableCollection<ContactListViewModel> mContacts = new ObservableCollection<ContactListViewModel>();
        public ObservableCollection<ContactListViewModel> Contacts
        {
            get { return mContacts; }
        }


        private ContactsListOperator mContOper;
        /// <summary>
        /// The operator is given this view model's own collection, so RequestRefresh depends on
        /// this import having run first.
        /// </summary>
        [Import]
        internal ContactsListOperator ContOper
        {
            get { return mContOper; }
            set
            {
                mContOper = value;
                mContOper.Contacts = mContacts;
            }
        }

        #endregion

        #region UI Functionality

        /// <summary>
        /// Grouping and sorting are set on the default view here, before any item exists, and are
        /// not changed later. Only the filter is replaced.
        /// </summary>
        [ImportingConstructor]
        public ContactsListViewModel(IContactsManager contManager,
                                     CompositionContainer container)
        {
            ClickAddContactCommand = new DelegateCommand<object>(ClickAddContactExecute);
            ClickSearchContactCommand = new DelegateCommand<object>(ClickSearchContactExecute);

            ClickClearCommand = new DelegateCommand<object>(ClickClearExecute);

            mContManager = contManager;
            mCompositionContainer = container;

            AddGroupingByName();
            ApplySortingByName();
        }



        public ICommand ClickAddContactCommand
        {
            get;
            private set;
        }

        public ICommand ClickSearchContactCommand
        {
            get;
            private set;
        }


        private void ClickAddContactExecute(object obj)
        {
            // RegMan arrives by property import and is null until composition fills it. Running
            // the command before then throws.
            if (this.mRegMan == null)
            {
                throw new ArgumentNullException("mRegMan not assigned");
            }

            UriQuery q = new UriQuery();
            q.Add("CONTACTID", "");
            mRegMan.RequestNavigate("RegionCurrentView", new Uri("ContactEditViewBasic" + q.ToString(), UriKind.Relative));
        }

        private void ClickSearchContactExecute(object obj)
        {
            if (this.mRegMan == null)
            {
                throw new ArgumentNullException("mRegMan not assigned");
            }

            mRegMan.RequestNavigate("RegionCurrentView", new Uri("ContactsSearchViewBasic", UriKind.Relative));
        }


        /// <summary>
        /// Just redirects call to ContactSManager
        /// </summary>
        public void RequestRefresh()
        {
            // Nothing comes back here. The manager receives mContOper, which was given Contacts
            // when it was imported.
            mContManager.requestContacts(mContOper);
        }


        /// <summary>
        /// The filter switches on this field, not on the Category string, and the field starts at
        /// the enum's default value.
        /// </summary>
        private EContactListCategory mECategory;
        /// <summary>
        /// Method to correctly set the value of the CurrentCategory property
        /// </summary>
        /// <param name="category"></param>
        public void SelectCategory(EContactListCategory category)
        {
            // Selecting the category that is already current does nothing, so no property change
            // or filter rebuild happens.
            if (mECategory != category)
            {
                mECategory = category;

                this.Category = category.ToString();

                // Only APP_CONTACTS turns the app flag on. Under FAV_CONTACTS the filter ignores
                // the flag anyway.
                switch (category)
                {
                    case EContactListCategory.APP_CONTACTS:
                        CurrentFilterApp = true;
                        break;

                    default:
                        CurrentFilterApp = false;
                        break;
                }
 
                // The CurrentFilterApp setter has already rebuilt the filter. This call rebuilds
                // it once more after both fields are set.
                ApplyFilter();
            }            
        }

        #endregion


        #region ClickClearCommand

        public ICommand ClickClearCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// The empty string goes through the setter, so the filter is rebuilt. IndexOf with an
        /// empty search string returns 0, so every name passes the name test.
        /// </summary>
        private void ClickClearExecute(object obj)
        {
            this.CurrentFilterName = "";
        }

        #endregion

        #region Grouping and Sorting operatios

        private void AddGroupingByName()
        {
            // Clearing first keeps exactly one group description, even if this is called more than
            // once.
            RemoveGrouping();
            // The default view of an ObservableCollection is a ListCollectionView, which derives
            // from CollectionView, so the cast holds.
            CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(this.Contacts);
            if (view.CanGroup)
            {
                // Group keys are whatever ContactsListGroupByName returns when it converts each
                // DisplayName.
                view.GroupDescriptions.Add(new PropertyGroupDescription("ContactData.DisplayName", new ContactsListGroupByName()));
            }
        }

        private void RemoveGrouping()
        {
            CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(this.Contacts);
            view.GroupDescriptions.Clear();
        }


        private void ApplySortingByName()
        {
            // Clearing first leaves DisplayName as the only sort key.
            RemoveSorting();
            ICollectionView view = CollectionViewSource.GetDefaultView(this.Contacts);

            view.SortDescriptions.Add(new SortDescription("ContactData.DisplayName", ListSortDirection.Ascending));
        }

        private void RemoveSorting()
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(this.Contacts);
            view.SortDescriptions.Clear();
        }

        #endregion

        #region Filter

        private void ApplyFilter()
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(this.Contacts);

            // Assigning Filter makes the view re-test every item. The lambda reads mECategory,
            // CurrentFilterName and CurrentFilterApp when it runs, not when it is created.
            // Example: with FAV_CONTACTS and name "an", a favourite "Ivan" passes and a
            // non-favourite "Anna" does not.
            view.Filter = o =>
            {
                ContactDataModel contact = ((ContactListViewModel)o).ContactData;

                switch (mECategory)
                {
                    case EContactListCategory.FAV_CONTACTS:

                        // only favourites from this filter
                        return contact.DisplayName.IndexOf(CurrentFilterName, StringComparison.OrdinalIgnoreCase) >= 0 && contact.IsFav;

                    // Every other category, including APP_CONTACTS, uses the IsSip test only while
                    // CurrentFilterApp is true.
                    default:

                        // show them both    
                        if (CurrentFilterApp)
                        {
                            // WITH APP filter ON
                            return contact.DisplayName.IndexOf(CurrentFilterName, StringComparison.OrdinalIgnoreCase) >= 0 && contact.IsSip;
                        }
                        else
                        {
                            // WITH APP filter OFF
                            return contact.DisplayName.IndexOf(CurrentFilterName, StringComparison.OrdinalIgnoreCase) >= 0;
                        }
                }
            };
        }

        #endregion

    }
}
