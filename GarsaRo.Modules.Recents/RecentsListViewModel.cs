/*
 * Backs the recents list: an ObservableCollection of RecentListViewModel whose default view is
 * grouped by RecentData.EventTime through RecentsListGroupByDate, sorted newest first and filtered
 * by display name. The same collection instance is handed to the imported RecentsListOperator.
 * RequestRefresh passes that operator to the recents manager, so rows the operator adds appear in
 * the grouped, sorted view.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows.Data;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using RennoZa.Common.Recent.DataTypes;
using GarsaRo.Infrastructure;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System.ComponentModel;

namespace GarsaRo.Modules.Recents
{
    [Export(typeof(IRecentListService))]
    [Export]
    public class RecentsListViewModel : NotificationObject, IRecentListService
    {
        // Fields...
        private WindowsModel mWindModel;
        private IRecentsManager mRecManager;
        private CompositionContainer mCompositionContainer;
        private string mCurrentFilter;
        private RecentsListOperator mRecOper;
        private ObservableCollection<RecentListViewModel> mRecents =
            new ObservableCollection<RecentListViewModel>();
        
        // Constructors...
        [ImportingConstructor]
        public RecentsListViewModel(IRecentsManager recManager, CompositionContainer container)
        {
            // Grouping and sorting are set on the collection's default view in the constructor,
            // before any imported property is assigned.
            ClickClearCommand = new DelegateCommand<object>(ClickClearExecute);
            mRecManager = recManager;
            mCompositionContainer = container;
            AddGroupingByDate();
            ApplySortingByDate();
        }
        // Properties...
        [Import]
        public WindowsModel WindModel
        {
            get { return mWindModel; }
            set { mWindModel = value; }
        }

        public string CurrentFilter
        {
            get { return mCurrentFilter; }
            set
            {
                // Setting the filter raises the change and reapplies the view filter; until the
                // first set, no filter is installed.
                mCurrentFilter = value;
                RaisePropertyChanged(() => CurrentFilter);
                ApplyFilter();
            }
        }
        [Import]
        internal RecentsListOperator RecOper
        {
            get { return mRecOper; }
            set
            {
                mRecOper = value;
                // Shares this exact collection with the operator, so its changes reach the bound
                // view.
                mRecOper.Recents = mRecents;
            }
        }

        public ObservableCollection<RecentListViewModel> Recents
        {
            get { return mRecents; }
        }
        
        // Commands...
        public ICommand ClickClearCommand { get; private set; }
        void ClickClearExecute(object obj)
        {
            // An empty filter matches every row, because Contains("") is always true.
            CurrentFilter = "";
        }

         public void RequestRefresh()
        {
            // Requires RecOper to be imported first.
            mRecManager.requestRecents(mRecOper);
        }

        // Methods(private)...
        private void AddGroupingByDate()
        {
            // Existing groupings are cleared first so repeated calls do not stack; when the view
            // cannot group, none is added.
            RemoveGrouping();

            ICollectionView defaultView = CollectionViewSource.GetDefaultView(Recents);
            var groupDescr = new PropertyGroupDescription("RecentData.EventTime", new RecentsListGroupByDate());
            if (defaultView.CanGroup)
                defaultView.GroupDescriptions.Add(groupDescr);
        }
        private void RemoveGrouping()
        {
            ICollectionView defaultView = CollectionViewSource.GetDefaultView(Recents);
            defaultView.GroupDescriptions.Clear();
        }
        private void ApplySortingByDate()
        {
            RemoveSorting();

            ICollectionView defaultView = CollectionViewSource.GetDefaultView(Recents);
            defaultView.SortDescriptions.Add(
                new System.ComponentModel.SortDescription("RecentData.EventTime", ListSortDirection.Descending));
        }
        private void RemoveSorting()
        {
            ICollectionView defaultView = CollectionViewSource.GetDefaultView(Recents);
            defaultView.SortDescriptions.Clear();
        }
        private void ApplyFilter()
        {
            ICollectionView defaultView = CollectionViewSource.GetDefaultView(Recents);
            // The filter replaces any previous one and matches a case-sensitive, ordinal substring
            // of DisplayName.
            defaultView.Filter = o => ((RecentListViewModel)o).RecentData.DisplayName.Contains(CurrentFilter);
        }
    }
}
