/*
 * A clickable row that shows one contact item. MEF supplies the view model, and its setter also
 * makes it the DataContext. A click in the XAML becomes an OnClick event whose sender is that view
 * model.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

namespace GarsaRo.Modules.Contacts
{
    /// <summary>
    /// Interaction logic for ContactDetailsItemViewBasic.xaml
    /// </summary>
    [Export]
    public partial class ContactDetailsItemViewBasic : UserControl
    {
        #region reflectors
        private ContactDetailsItemViewModel mViewModel;
        #endregion reflectors

        #region Initialization
        public ContactDetailsItemViewBasic()
        {
            InitializeComponent();
        }
        #endregion Initialization

        #region accessors
        [Import]
        public ContactDetailsItemViewModel ViewModel
        {
            get { return mViewModel; }
            set
            {
                mViewModel = value;
                DataContext = value;
            }
        }

        public event EventHandler OnClick;
        #endregion accessors

        #region Impl
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            EventHandler handler = OnClick;

            // The event fires only when there is a subscriber and the DataContext is a
            // ContactDetailsItemViewModel, so listeners can treat sender as that type.
            if (handler != null && DataContext != null && DataContext is ContactDetailsItemViewModel)
                handler(DataContext, new EventArgs());
        }
        #endregion Impl
    }
}
