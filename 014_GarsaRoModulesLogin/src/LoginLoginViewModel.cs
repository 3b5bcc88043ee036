/*
 * Backs the sign-in screen. Signing in and password recovery are delegated to the imported
 * LoginLoginModel. The create command switches the login form region to the account creation view.
 * CreateVisible exposes whether the create option is shown; it starts true, and only this class
 * can change it.
 */
using System;

using Microsoft.Practices.Prism.ViewModel;
using System.Windows.Input;
using Microsoft.Practices.Prism.Regions;

using System.ComponentModel.Composition;
using GarsaRo.Infrastructure;


using Microsoft.Practices.Prism.Commands;

namespace GarsaRo.Modules.Login
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LoginLoginViewModel : NotificationObject
    {

        IRegionManager mRegionManager;

        [Import]
        public IRegionManager RegionManager
        {
            get
            {
                return mRegionManager;
            }
            set
            {

                mRegionManager = value;
            }
        }

        LoginLoginModel mLoginModel;

        [Import]
        public LoginLoginModel LoginModel
        {
            get
            {
                return mLoginModel;
            }
            set
            {

                mLoginModel = value;
            }
        }

        /// <summary>
        /// Starts true so the create option is shown by default.
        /// </summary>
        bool mCreatevisible = true;

        /// <summary>
        /// The handlers use the imported RegionManager and LoginModel, which MEF sets after this
        /// constructor has run.
        /// </summary>
        [ImportingConstructor]
        public LoginLoginViewModel()
        {
            LoginCommand = new DelegateCommand<object>(LoginExecute);
            ForgotCommand = new DelegateCommand<object>(ForgotExecute);
            CreateCommand = new DelegateCommand<object>(CreateExecute);
        }

        public ICommand LoginCommand { get; private set; }

        void LoginExecute(object obj)
        {

            // No credentials are passed here; Login works from whatever state LoginLoginModel
            // already holds.
            mLoginModel.Login();
        }

        public ICommand ForgotCommand { get; private set; }

        void ForgotExecute(object obj)
        {

            mLoginModel.ForgotPassword();


        }

        public ICommand CreateCommand { get; private set; }

        void CreateExecute(object obj)
        {

            // The name must match the ViewExport name on LoginCreateViewBasic, or the region
            // cannot resolve the view.
            mRegionManager.RequestNavigate("RegionLoginFormBaseView", new Uri("LoginCreateViewBasic", UriKind.Relative));
        }

        public bool CreateVisible
        {
            get
            {

                return mCreatevisible;
            }
            // Private setter: only this class can show or hide the create option, and each change
            // notifies bindings.
            private set
            {
                mCreatevisible = value;
                RaisePropertyChanged(() => this.CreateVisible);

            }
        }


    }
}
