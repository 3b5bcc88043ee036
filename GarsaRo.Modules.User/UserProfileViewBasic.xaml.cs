using System.ComponentModel.Composition;

using System.Windows.Controls;

using Microsoft.Practices.Prism.Regions;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.User
{
    /// <summary>
    /// Interaction logic for UserProfileViewBasic.xaml
    /// </summary>
    [ViewExport("UserProfileViewBasic")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class UserProfileViewBasic : UserControl, INavigationAware
    {
        UserProfileViewModel mViewModel;
        public UserProfileViewBasic()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model lays the camera preview out in the WinForms panel of this view.
        /// </summary>
        [Import]
        public UserProfileViewModel ViewModel
        {
            set
            {
                this.DataContext = value;
                mViewModel = value;
                mViewModel.PnlVideo = PnlVideo;
                PnlVideo.Resize += (s, e) => mViewModel.ResizeVideo();
            }
        }

        /// <summary>
        /// The overlay the user manager drives while a change goes to the server.
        /// </summary>
        [Import("UserProgressViewBasic")]
        public object ProgressView
        {
            set { ProgressContent.Content = value; }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Leaving the view stops the camera and the view model's registrations.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (mViewModel.IsCameraMode)
                mViewModel.IsCameraMode = false;
            mViewModel.UnregisterFromManagers();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            mViewModel.RegisterToManagers();
            mViewModel.RequestData();
        }
    }
}
