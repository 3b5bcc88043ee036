/*
 * Shows one contact's details inside a Prism region and drives its actions. The view model arrives
 * through the constructor and becomes the DataContext, while WindowsModel is injected afterwards
 * and is read only when the item panel expands. Navigating here connects the view model's managers
 * and loads the contact from the CONTACTID, ADDRESS and ISINT parameters, and navigating away
 * disconnects them. The message and call buttons choose a free or paid channel from the current
 * item's flags, and the item drop-down wires each row's click back to select that row.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Practices.Prism.Regions;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Contacts
{
    /// <summary>
    /// Interaction logic for ContactDetailsViewBasic.xaml
    /// </summary>
    [ViewExport, Export("ContactDetailsViewBasic")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ContactDetailsViewBasic : UserControl, INavigationAware
    {
        private ContactDetailsViewModel mViewModel;
        private WindowsModel mWindModel;
        /// <summary>
        /// Holds the item count used by the last expand and is written by ShowItems.
        /// </summary>
        private double mLastItemsCount = 0;

        /// <summary>
        /// ViewModel is set before InitializeComponent, so bindings created while the XAML loads
        /// already see the DataContext.
        /// </summary>
        [ImportingConstructor]
        public ContactDetailsViewBasic(ContactDetailsViewModel newViewModel)
        {
            this.ViewModel = newViewModel;
            InitializeComponent();
        }

        public ContactDetailsViewModel ViewModel
        {
            set 
            {
                this.mViewModel = value;
                DataContext = value; 
            }
        }

        [Import]
        WindowsModel WindModel { set { mWindModel = value; } }

        private void itemsToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            ShowItems();
        }

        private void itemsToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            HideItems();
        }

        private void ShowItems()
        {
            DoubleAnimation duplicatedAnimation = new DoubleAnimation();

            duplicatedAnimation.Duration = new System.Windows.Duration(TimeSpan.FromSeconds(0.5));
            duplicatedAnimation.AccelerationRatio = 0.4;
            duplicatedAnimation.AutoReverse = false;

            // The row height comes from an application resource, and the unboxing cast throws if
            // the key is absent or its value is not a double.
            double itemHeight = (double)mWindModel.Application.Resources["ContactDetailsItemHeight"];

            mLastItemsCount = mViewModel.ContactData.ContactItems.Count;
            // The target height is the row count times the row height: for example, 3 items at 40
            // give 120, and no items collapse the panel to 0.
            duplicatedAnimation.To = mLastItemsCount * itemHeight;

            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(duplicatedAnimation);

            Storyboard.SetTargetName(duplicatedAnimation, pnlItems.Name);
            Storyboard.SetTargetProperty(duplicatedAnimation, new PropertyPath(FrameworkElement.HeightProperty));

            // Begin(this) resolves the target name in this control's name scope, so pnlItems must
            // be named in this view's XAML.
            storyboard.Begin(this);
        }

        private void HideItems()
        {
            DoubleAnimation duplicatedAnimation = new DoubleAnimation();

            duplicatedAnimation.Duration = new System.Windows.Duration(TimeSpan.FromSeconds(0.5));
            duplicatedAnimation.AccelerationRatio = 0.4;
            duplicatedAnimation.AutoReverse = false;

            // Collapsing always animates to 0, whatever the item count.
            duplicatedAnimation.To = 0.0;

            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(duplicatedAnimation);

            Storyboard.SetTargetName(duplicatedAnimation, pnlItems.Name);
            Storyboard.SetTargetProperty(duplicatedAnimation, new PropertyPath(FrameworkElement.HeightProperty));

            storyboard.Begin(this);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets the region reuse this instance for every request to the view, so
            // OnNavigatedTo decides whether to reload.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            mViewModel.DisconnectManagers();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            string id = (string)navigationContext.Parameters["CONTACTID"];
            string address = (string)navigationContext.Parameters["ADDRESS"];

            // Convert.ToBoolean gives false when ISINT is absent (null) and throws on a string
            // that is not a boolean.
            bool IsInt = Convert.ToBoolean(navigationContext.Parameters["ISINT"]);

            // OnNavigatedFrom disconnected the managers, so they are connected again on every
            // visit; the same id means no reload, and the view keeps what it already shows.
            mViewModel.ConnectManagers();
            if (mViewModel.ContactID != id)
            {
                mViewModel.SetContactAndAddress(id, address, IsInt);
            }
        }

        /// <summary>
        /// Message button: when the item supports both SIP and paid messages, the choice is left to
        /// the comboBoxMess drop-down. When it supports only one, that channel is used directly,
        /// and with neither, or with no current item, nothing happens.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (mViewModel == null)
                return;

            if (mViewModel.CurrentItemModel == null)
                return;

            if (mViewModel.CurrentItemModel.HasSip && mViewModel.CurrentItemModel.HasOff)
            {
                this.comboBoxMess.IsDropDownOpen = true;
            }
            else if (mViewModel.CurrentItemModel.HasSip)
            {
                mViewModel.setMessageFreeChannel();
            }
            else if (mViewModel.CurrentItemModel.HasOff)
            {
                mViewModel.setMessagePaidChannel();
            }
        }

        /// <summary>
        /// Call button: the same rule as the message button, but with comboBoxAudio and free or
        /// paid calls.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (mViewModel == null)
                return;

            if (mViewModel.CurrentItemModel == null)
                return;

            if (mViewModel.CurrentItemModel.HasSip && mViewModel.CurrentItemModel.HasOff)
            {
                this.comboBoxAudio.IsDropDownOpen = true;
            }
            else if (mViewModel.CurrentItemModel.HasSip)
            {
                mViewModel.MakeFreeCall();
            }
            else if (mViewModel.CurrentItemModel.HasOff)
            {
                mViewModel.MakePaidCall();
            }
        }

        /// <summary>
        /// Each of these four handlers only closes its drop-down.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            comboBoxAudio.IsDropDownOpen = false;
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            comboBoxAudio.IsDropDownOpen = false;
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            comboBoxMess.IsDropDownOpen = false;
        }

        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            comboBoxMess.IsDropDownOpen = false;
        }

        private void Button_ItemClick(object sender, EventArgs e)
        {
            // sender is the DataContext passed by ContactDetailsItemViewBasic.OnClick, not the row
            // control itself.
            comboBoxItems.SelectedItem = sender;
            comboBoxItems.IsDropDownOpen = false;
        }

        /// <summary>
        /// The combo's template wraps each item in a Border, since the XAML compiler connects no
        /// handler set on the item itself. The Border is loaded again each time the drop-down
        /// opens, so the handler is taken off before it is added, leaving one per item.
        /// </summary>
        private void ContactDetailsItem_Loaded(object sender, RoutedEventArgs e)
        {
            ContactDetailsItemViewBasic item = (ContactDetailsItemViewBasic)((Border)sender).Child;
            item.OnClick -= Button_ItemClick;
            item.OnClick += Button_ItemClick;
        }


    }
}
