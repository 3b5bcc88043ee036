/*
 * Shared view model for the sign-in form. Login and Forgot are passed on to the imported
 * LoginLoginModel, while the two create commands only swap the content of the login form region,
 * to the e-mail sign-up view or the phone sign-up view. Both the model and the region manager
 * arrive through MEF property imports after the parameterless importing constructor runs.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.ViewModel;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Login
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LoginLoginViewModel : NotificationObject
    {
        /* Private members */
        private IRegionManager mRegionManager;
        private LoginLoginModel mLoginModel;
        /// <summary>
        /// Starts true; the setter is private and no member here changes it, so the create option
        /// stays offered.
        /// </summary>
        private bool mCreatevisible = true;


        /* Constructor and descructor */
        [ImportingConstructor]
        public LoginLoginViewModel()
        {
            LoginCommand = new DelegateCommand<object>(LoginExecute);
            ForgotCommand = new DelegateCommand<object>(ForgotExecute);
            CreateCommand = new DelegateCommand<object>(CreateExecute);
            CreateByPhoneCommand = new DelegateCommand<object>(CreateByPhoneExecute);
        }


        /* Object */
        [Import]
        public IRegionManager RegionManager
        {
            get { return mRegionManager; }
            set { mRegionManager = value; }
        }

        [Import]
        public LoginLoginModel LoginModel
        {
            get { return mLoginModel; }
            set { mLoginModel = value; }
        }


        /* Commands */
        public ICommand LoginCommand { get; private set; }
        private void LoginExecute(object obj)
        {
            // Credentials are not passed here; the model works from its own state.
            mLoginModel.Login();
        }

        public ICommand ForgotCommand { get; private set; }
        private void ForgotExecute(object obj)
        {
            mLoginModel.ForgotPassword();
        }

        public ICommand CreateCommand { get; private set; }
        private void CreateExecute(object obj)
        {
            // Navigation targets are exported view names, passed as relative URIs for Prism to
            // resolve within the named region.
            mRegionManager.RequestNavigate("RegionLoginFormBaseView", new Uri("LoginCreateViewBasic", UriKind.Relative));
        }

        public ICommand CreateByPhoneCommand { get; private set; }
        private void CreateByPhoneExecute(object obj)
        {
            // The phone sign-up form goes to the same region.
            mRegionManager.RequestNavigate("RegionLoginFormBaseView", new Uri("LoginCreateByPhoneViewBasic", UriKind.Relative));
        }


        /* Properties */
        public bool CreateVisible 
        {
            get { return mCreatevisible; }
            private set { mCreatevisible = value; RaisePropertyChanged(() => this.CreateVisible); }
        }
        
    }
}
