/*
 * Code-behind for a user control that only loads its XAML layout and adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarsaRo.Modules.Recents
{
    /// <summary>
    /// Interaction logic for RecentDetailsItemCallView.xaml
    /// </summary>
    public partial class RecentDetailsItemCallView : UserControl
    {
        public RecentDetailsItemCallView()
        {
            InitializeComponent();
        }
    }
}
