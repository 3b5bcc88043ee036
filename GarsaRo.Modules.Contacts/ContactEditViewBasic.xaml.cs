/*
 * Edits a contact inside a Prism region and has an animated delete-confirmation panel. Each
 * arrival passes CONTACTID and ADDRESS to SetContactID, using an empty string when a value cannot
 * be read, and closes the panel. The delete button opens the panel and the No button closes it
 * again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using System.Windows.Media.Animation;
using System.ComponentModel.Composition;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Contacts
{
    /// <summary>
    /// Interaction logic for ContactEditViewBasic.xaml
    /// </summary>
    [ViewExport("ContactEditViewBasic"), Export]
    public partial class ContactEditViewBasic : UserControl, INavigationAware
    {
        #region reflectors
        ContactEditViewModel mViewModel;
        #endregion reflectors

        #region Initialization
        /// <summary>
        /// The view model is assigned before InitializeComponent, so bindings see the DataContext
        /// as soon as the XAML loads.
        /// </summary>
        [ImportingConstructor]
        public ContactEditViewBasic(ContactEditViewModel vm)
        {
            ViewModel = vm;
            InitializeComponent();
        }
        #endregion Initialization

        #region accessors
        public ContactEditViewModel ViewModel
        {
            get { return mViewModel; }
            set
            {
                mViewModel = value;
                DataContext = value;
            }
        }
        #endregion accessors

        #region INavigationAware member
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Every request reuses this instance, and OnNavigatedTo reloads on every arrival
            // instead of comparing ids.
            return true;
        }

        /// <summary>
        /// Leaving needs no cleanup, and nothing is disconnected here.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            string id;
            string address;
            // Any exception while reading or casting a parameter becomes an empty string, so
            // SetContactID is still called.
            try
            {
                id = (string)navigationContext.Parameters["CONTACTID"];
            }
            catch { id = ""; }
            try
            {
                address = (string)navigationContext.Parameters["ADDRESS"];
            }
            catch { address = ""; }
            ViewModel.SetContactID(id, address);
            // Closing the panel on each arrival stops a confirmation left open earlier from
            // showing for the next contact.
            ShowDelete(0);
        }
        #endregion INavigationAware member

        #region impl

        private void ButtonNotFav_Click(object sender, RoutedEventArgs e)
        {
            // IsFav and IsNotFav are kept as opposite flags, and each click sets both.
            mViewModel.ContactData.IsFav = false;
            mViewModel.ContactData.IsNotFav = true;
        }

        private void ButtonFav_Click(object sender, RoutedEventArgs e)
        {
            mViewModel.ContactData.IsFav = true;
            mViewModel.ContactData.IsNotFav = false;
        }

        private void ShowDelete(int endHeight)
        {
            DoubleAnimation duplicatedAnimation = new DoubleAnimation();

            duplicatedAnimation.Duration = new System.Windows.Duration(TimeSpan.FromSeconds(0.5));
            duplicatedAnimation.AccelerationRatio = 0.4;
            duplicatedAnimation.AutoReverse = false;

            // The int endHeight converts to the double the animation needs, and 0 hides the panel.
            duplicatedAnimation.To = endHeight;

            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(duplicatedAnimation);

            Storyboard.SetTargetName(duplicatedAnimation, pnlDelete.Name);
            Storyboard.SetTargetProperty(duplicatedAnimation, new PropertyPath(Grid.HeightProperty));

            storyboard.Begin(this);
        }

        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            // 66 is the open height the delete panel animates to.
            ShowDelete(66);
        }

        private void ButtonDeleteNo_Click(object sender, RoutedEventArgs e)
        {
            ShowDelete(0);
        }
        #endregion impl

    }
}
