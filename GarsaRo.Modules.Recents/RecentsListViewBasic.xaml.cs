/*
 * Code-behind for the shared list of recents. MEF supplies a RecentsListViewModel as the
 * DataContext. The wheel scrolls the ScrollViewer directly, and each time the control becomes
 * visible it asks its DataContext for a refresh.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel.Composition;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Recents
{
    /// <summary>
    /// Interaction logic for RecentsListViewBasic.xaml
    /// </summary>
    [ViewExport("RecentsListViewBasic")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class RecentsListViewBasic : UserControl
    {
        public RecentsListViewBasic()
        {
            InitializeComponent();
        }

        [Import]
        public RecentsListViewModel ViewModel
        {
            set { DataContext = value; }
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scv = (ScrollViewer)sender;
            scv.ScrollToVerticalOffset(scv.VerticalOffset - e.Delta);
            // Same wheel handling as the details view: the offset drops by Delta, and marking the
            // event handled blocks the default scroll.
            e.Handled = true;
        }

        /// <summary>
        /// The list asks for its recents each time it is shown.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The cast requires the DataContext to implement IRecentListService. A false NewValue
            // means the control was hidden, and in that case no refresh is requested.
            if ((bool)e.NewValue)
                ((IRecentListService)DataContext).RequestRefresh();
        }
    }
}
