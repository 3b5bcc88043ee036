/*
 * Hosts the profile-edit form as a shared MEF view and binds it to the imported
 * UserProfileEditViewModel. It ties that view model's manager registration to Prism navigation: it
 * registers and requests data on arrival, and unregisters on departure.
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
    /// Interaction logic for UserProfileEditViewBasic.xaml
    /// </summary>
    [Infrastructure.ViewExport("UserProfileEditViewBasic")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class UserProfileEditViewBasic : UserControl, INavigationAware
    {
        UserProfileEditViewModel mViewModel;
        public UserProfileEditViewBasic()
        {
            InitializeComponent();
        }

        /// <summary>
        /// MEF assigns this after construction. The same instance becomes the DataContext and is
        /// the reference both navigation handlers call, so navigation must not happen before the
        /// import.
        /// </summary>
        [Import]
        public UserProfileEditViewModel ViewModel
        {
            set
            {
                this.DataContext = value;
                mViewModel = value;
            }
        }
        /// <summary>
        /// Always true, so Prism reuses this one shared view on every navigation to it.
        /// </summary>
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
            mViewModel.RegisterToManagers();
            mViewModel.RequestData();
        }
    }
}
