/*
 * Borderless login window, exported as a shared Window under "LoginShell" and under its own type.
 * Its constructor turns two content hosts into Prism regions and loads them at once: the login
 * form in one and the progress view in the shadow region. The view model comes in afterwards
 * through property injection and becomes the DataContext.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Prism.Regions;
using System.ComponentModel.Composition;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Login
{
    /// <summary>
    /// Interaction logic for LoginShell.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export("LoginShell", typeof(Window))]
    [Export]
    public partial class LoginShell : Window
    {
        private IRegionManager regionManager;
        private LoginShellViewModel mViewModel;

        [ImportingConstructor]
        public LoginShell(IRegionManager manager)
        {
            InitializeComponent();
            
            // Without a region manager, no regions are set up and both hosts stay empty.
            if (manager == null)
                return;

            regionManager = manager;
            // Relay all baseview Content : Tell the container holding the region - it has become a region, and name it
            RegionManager.SetRegionManager(BaseViewContent, regionManager);
            RegionManager.SetRegionName(BaseViewContent, "RegionLoginFormBaseView");
            // Show default welcome page (Login)
            regionManager.RequestNavigate("RegionLoginFormBaseView", new Uri("LoginLoginViewBasic", UriKind.Relative));
                        
            // Both regions are filled in the constructor, so the login and progress views exist
            // side by side from the start.
            RegionManager.SetRegionManager(BaseViewContentShadow, regionManager);
            RegionManager.SetRegionName(BaseViewContentShadow, "RegionLoginFormBaseViewShadow");
            regionManager.RequestNavigate("RegionLoginFormBaseViewShadow", new Uri("LoginProgressViewBasic", UriKind.Relative));
        }

        [Import]
        public LoginShellViewModel ViewModel { 
            set
            {
                DataContext = value;
                mViewModel = value;
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button press starts a window drag, since the window has no title bar to
            // drag.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }
    }
}
