/*
 * Shared view model for the account creation form: Create passes control to the imported
 * LoginCreateModel, Login switches the login form region back to the login view, and Therms opens
 * the configured EULA link. The region manager and model are set by MEF property imports after the
 * parameterless importing constructor, so the commands rely on composition being complete.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using System.Diagnostics;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.ViewModel;

namespace GarsaRo.Modules.Login
{
    /* Create a new user
     */
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LoginCreateViewModel : NotificationObject
    {
        /* Private members */
        private IRegionManager mRegionManager;
        private LoginCreateModel mCreateModel;

        private bool mIsThermsVisible;
        

        /* Constructor and descructor */
        [ImportingConstructor]
        public LoginCreateViewModel()
        {
            // Visibility of the terms link is fixed at construction from whether a EULA link is
            // configured; it is not read again later.
            IsThermsVisible = !String.IsNullOrEmpty(GarsaRo.Infrastructure.ConfigurationData.LINK_EULA);
            LoginCommand = new DelegateCommand<object>(LoginExecute);
            ThermsCommand = new DelegateCommand<object>(ThermsExecute);
            CreateCommand = new DelegateCommand<object>(CreateExecute);
        }


        /* Objects */
        [Import]
        public IRegionManager RegionManager
        {
            get { return mRegionManager; }
            set { mRegionManager = value; }
        }

        [Import]
        public LoginCreateModel CreateModel
        {
            get { return mCreateModel; }
            set { mCreateModel = value; }
        }


        /* Login */
        public ICommand LoginCommand { get; private set; }
        private void LoginExecute(object obj)
        {
            // Same region and target as the other forms' Login command, so each account form
            // returns to the one login view.
            mRegionManager.RequestNavigate("RegionLoginFormBaseView", new Uri("LoginLoginViewBasic", UriKind.Relative));
        }


        /* Therms */
        public ICommand ThermsCommand { get; private set; }
        private void ThermsExecute(object obj)
        {
            // Launch errors are caught and logged to the console, leaving the form usable.
            try { Process.Start(GarsaRo.Infrastructure.ConfigurationData.LINK_EULA); }
            catch (Exception ex) { Console.WriteLine("LoginCreateViewModel: Error during starting process for LINK_EULA: " + ex.Message); }
        }


        /* Create */
        public ICommand CreateCommand { get; private set; }
        private void CreateExecute(object obj)
        {
            mCreateModel.Create();
        }


        /* Properties */
        public bool IsThermsVisible
        {
            get { return mIsThermsVisible; }
            set { mIsThermsVisible = value; RaisePropertyChanged(() => this.IsThermsVisible); }
        }

    }
}
