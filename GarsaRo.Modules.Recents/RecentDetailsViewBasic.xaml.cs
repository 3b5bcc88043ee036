/*
 * Code-behind for the recent-details view, exported to MEF under a view name. The imported
 * RecentDetailsViewModel becomes the DataContext. On Prism navigation to the view, it passes the
 * contact id, address and a flag to the view model, then scrolls to the last entry. On navigation
 * away, it asks the view model to mark voicemails as old. The list keeps scrolling to its newest
 * entry as items are added, and the mouse wheel scrolls the ScrollViewer directly.
 */
using Microsoft.Practices.Prism.Regions;
using System;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Recents
{
    [Export]
    [ViewExport("RecentDetailsViewBasic")]
    internal partial class RecentDetailsViewBasic : UserControl, INavigationAware
    {
        private RecentDetailsViewModel mViewModel;

        public RecentDetailsViewBasic()
        {
            // The subscription comes after InitializeComponent because ListBoxRecentItems exists
            // only once the XAML has loaded. ItemCollection is cast to INotifyCollectionChanged to
            // reach its CollectionChanged event.
            InitializeComponent();

            ((INotifyCollectionChanged)ListBoxRecentItems.Items).CollectionChanged += ListBox_CollectionChanged;
        }

        [Import]
        public RecentDetailsViewModel ViewModel
        {
            get
            {
                return mViewModel;
            }
            set
            {
                // Setting DataContext lets the XAML bindings resolve against the imported view
                // model, and the field keeps the same instance for the navigation calls.
                DataContext = value;
                mViewModel = value;
            }
        }

        //INavigationAware
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse this instance for every navigation to the view
            // instead of creating another one.
            return true;
        }

        //INavigationAware
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            //call viewmodel to set voicemail unviewed records to old records
            mViewModel.setVoiceMailsAsOld();
        }

        //INavigationAware
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            string cid = navigationContext.Parameters["CONTACTID"];
            string address = navigationContext.Parameters["ADDRESS"];
            // Convert.ToBoolean on a string gives false for null and throws FormatException for
            // any text other than true or false, in any letter case.
            bool isInt = Convert.ToBoolean(navigationContext.Parameters["ISINT"]);
            mViewModel.setContactAndAddress(cid, address, isInt);
            // This runs after the view model has been updated, so it targets the items present at
            // that moment. Items that arrive later are scrolled to by ListBox_CollectionChanged.
            ScrollToLastRecent();
        }

        private void ScrollToLastRecent()
        {
            if (ListBoxRecentItems.Items.Count > 0)
            {
                ListBoxRecentItems.ScrollIntoView(ListBoxRecentItems.Items[ListBoxRecentItems.Items.Count - 1]);
            }
        }

        private void ListBox_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Adds and replaces scroll to the last of the new items. A Reset carries neither
            // NewItems nor OldItems, so it scrolls to the list's final item. Removals scroll
            // nowhere.
            if (e.NewItems != null)
            {
                try
                {
                    ListBoxRecentItems.ScrollIntoView(e.NewItems[e.NewItems.Count - 1]);
                }
                catch
                {
                }
            }   
            else if (e.NewItems == null && e.OldItems == null && ListBoxRecentItems.Items.Count > 0)
            {
                ListBoxRecentItems.ScrollIntoView(ListBoxRecentItems.Items[ListBoxRecentItems.Items.Count - 1]);
            }
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scv = (ScrollViewer)sender;
            // Subtracting Delta moves the view up when the wheel turns up: offset 300 with Delta
            // 120 becomes 180. Marking the event handled stops the default wheel scroll from being
            // applied as well.
            scv.ScrollToVerticalOffset(scv.VerticalOffset - e.Delta);
            e.Handled = true;
        }
    }
}
