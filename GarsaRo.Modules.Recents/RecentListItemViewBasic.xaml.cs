/*
 * Code-behind for a single list entry. The imported RecentListItemDataModel is set as the
 * DataContext so the XAML bindings read from it.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Recents
{
    /// <summary>
    /// Interaction logic for RecentListItemBasicView.xaml
    /// </summary>
    [Export]
    public partial class RecentListItemViewBasic : UserControl
    {
        public RecentListItemViewBasic()
        {
            InitializeComponent();
        }

        [Import]
        public RecentListItemDataModel ViewModel
        {
            // The import has no getter, so the model is reachable only through DataContext.
            set { DataContext = value; }            
        }
    }
}
