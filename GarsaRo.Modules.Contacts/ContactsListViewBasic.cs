using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Contacts
{
    //!	\unit ContactsModule
    //! \brief implementation of the widget showing the contact list
    //!
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ViewExport("ContactsListViewBasic")]
    public partial class ContactsListViewBasic : UserControl
    {
        public ContactsListViewBasic()
        {
            InitializeComponent();
        }

        [Import]
        public ContactsListViewModel ViewModel
        {
            set { DataContext = value; }
        }

        /// <summary>
        /// The wheel is handled in the preview pass so the inner ListBox does not take it.
        /// Subtracting Delta scrolls up when the wheel turns away from the user.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = (ScrollViewer)sender;
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        /// <summary>
        /// The list asks for its contacts each time it is shown; the Shell stays hidden until
        /// sign-in, when the managers have their stores.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                ((IContactListService)DataContext).RequestRefresh();
        }
    }
}
