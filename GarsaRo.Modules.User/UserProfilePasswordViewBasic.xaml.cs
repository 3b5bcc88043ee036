/*
 * Hosts the password-change form as a shared MEF view bound to UserProfilePasswordViewModel. The
 * three password boxes push every edit into the view model. On navigation the boxes are first
 * refilled from the view model, which then registers with its managers and requests data. Leaving
 * the view unregisters it.
 */
using System.ComponentModel.Composition;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Microsoft.Practices.Prism.Regions;

using Infrastructure = GarsaRo.Infrastructure;

namespace GarsaRo.Modules.User
{
    /// <summary>
    /// Interaction logic for UserProfilePasswordViewBasic.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Infrastructure.ViewExport("UserProfilePasswordViewBasic")]
    public partial class UserProfilePasswordViewBasic : UserControl, INavigationAware
    {
        UserProfilePasswordViewModel mViewModel;
        public UserProfilePasswordViewBasic()
        {
            InitializeComponent();
        }

        [Import]
        public UserProfilePasswordViewModel ViewModel
        {
            set
            {
                this.DataContext = value;
                mViewModel = value;
            }
        }

        /// <summary>
        /// PasswordBox.Password is not a dependency property and cannot be bound, so each box's
        /// PasswordChanged handler copies the text across: PassBoxNew2 into PasswordNew2,
        /// PassBoxNew into PasswordNew and PassBoxOld into Password.
        /// </summary>
        private void PassBoxNew2_PasswordChanged(object sender, RoutedEventArgs e)
        {
            mViewModel.PasswordNew2 = PassBoxNew2.Password;
        }

        private void PassBoxNew_PasswordChanged(object sender, RoutedEventArgs e)
        {
            mViewModel.PasswordNew = PassBoxNew.Password;
        }

        private void PassBoxOld_PasswordChanged(object sender, RoutedEventArgs e)
        {
            mViewModel.Password = PassBoxOld.Password;
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            mViewModel.UnregisterFromManagers();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The boxes show what the shared view model holds, which Cancel and a changed
            // password clear. Registration comes before RequestData so the requested answers
            // reach this client. This runs again on every visit.
            PassBoxOld.Password = mViewModel.Password;
            // Each assignment raises PasswordChanged, whose handler writes the same value straight
            // back into the view model.
            PassBoxNew.Password = mViewModel.PasswordNew;
            PassBoxNew2.Password = mViewModel.PasswordNew2;
            mViewModel.RegisterToManagers();
            mViewModel.RequestData();
        }
    }
}
