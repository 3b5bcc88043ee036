/*
 * Shared view model behind the phone confirmation view, exposing commands that the view binds.
 * Confirm and RequestCallback are passed on to the imported LoginConfirmByPhoneModel, Login
 * switches the login form region back to the login view, and Therms opens the configured EULA link
 * in an external process. The model and region manager are filled by MEF property imports after
 * the parameterless importing constructor runs, so no command can work before composition
 * completes. The confirmation view writes the country code, email and phone number into
 * CreateModel while navigating here, ahead of any Confirm call.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Windows.Input;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.ViewModel;

namespace GarsaRo.Modules.Login
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LoginConfirmByPhoneViewModel : NotificationObject
    {
        /* Private members */
        private IRegionManager mRegionManager;
        private LoginConfirmByPhoneModel mCreateModel;
        private bool mIsThermsVisible;


        /* Constructor and descructor */
        [ImportingConstructor]
        public LoginConfirmByPhoneViewModel()
        {
            // The terms link is offered only when a EULA link is configured; a null or empty value
            // keeps it hidden.
            IsThermsVisible = !String.IsNullOrEmpty(GarsaRo.Infrastructure.ConfigurationData.LINK_EULA);
            LoginCommand = new DelegateCommand<object>(LoginExecute);
            ThermsCommand = new DelegateCommand<object>(ThermsExecute);
            CreateCommand = new DelegateCommand<object>(CreateExecute);
            CallbackCommand = new DelegateCommand<object>(CallbackExecute);
        }


        /* Objects */
        [Import]
        public IRegionManager RegionManager
        {
            get { return mRegionManager; }
            set { mRegionManager = value; }
        }

        [Import]
        public LoginConfirmByPhoneModel CreateModel
        {
            get { return mCreateModel; }
            set { mCreateModel = value; }
        }


        /* Login */
        public ICommand LoginCommand { get; private set; }
        private void LoginExecute(object obj)
        {
            mRegionManager.RequestNavigate("RegionLoginFormBaseView", new Uri("LoginLoginViewBasic", UriKind.Relative));
        }


        /* Therms */
        public ICommand ThermsCommand { get; private set; }
        private void ThermsExecute(object obj)
        {
            // Any failure to launch the link is caught and written to the console, so the command
            // does not throw into the UI.
            try { Process.Start(GarsaRo.Infrastructure.ConfigurationData.LINK_EULA); }
            catch (Exception ex) { Console.WriteLine("LoginCreateViewModel: Error during starting process for LINK_EULA: " + ex.Message); }
        }


        /* Create */
        public ICommand CreateCommand { get; private set; }
        private void CreateExecute(object obj)
        {
            mCreateModel.Confirm();
        }

        /* Callback */
        public ICommand CallbackCommand { get; private set; }
        private void CallbackExecute(object obj)
        {
            mCreateModel.RequestCallback();
        }


        /* Properties */
        public bool IsThermsVisible
        {
            get { return mIsThermsVisible; }
            set { mIsThermsVisible = value; RaisePropertyChanged(() => this.IsThermsVisible); }
        }

    }
}
