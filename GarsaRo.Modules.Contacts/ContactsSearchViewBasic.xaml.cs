/*
 * A contact search list whose view model arrives by MEF property import. As a Shared part, one
 * instance serves every import.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using System.Windows.Media.Animation;
using System.ComponentModel.Composition;

namespace GarsaRo.Modules.Contacts
{
    /// <summary>
    /// Interaction logic for ContactsSearchViewBasic.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [GarsaRo.Infrastructure.ViewExport("ContactsSearchViewBasic")]
    public partial class ContactsSearchViewBasic : UserControl
    {
        [Import]
        public ContactsSearchViewModel ViewModel
        {
            // The property is write-only, so the view model is reachable only as the DataContext.
            set { DataContext = value; }
        }

        public ContactsSearchViewBasic()
        {
            InitializeComponent();
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            ScrollViewer scr = (ScrollViewer)sender;
            // Delta is positive when the wheel rolls away from the user, so one notch of 120
            // scrolls 120 units toward the top. Handled stops the default scroll from also
            // applying.
            scr.ScrollToVerticalOffset(scr.VerticalOffset - e.Delta);
            e.Handled = true;
        }

    }
}
