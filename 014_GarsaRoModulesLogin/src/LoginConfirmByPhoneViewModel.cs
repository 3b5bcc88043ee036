/*
 * Backs the phone-confirmation screen with four commands. Two hand work to the imported
 * confirmation model: confirming and requesting a callback. One switches the login form region to
 * the sign-in view, and one opens the EULA link from configuration. The region manager and the
 * model arrive through MEF property imports after construction, so the commands depend on
 * composition having filled them.
 */
using System;

using Microsoft.Practices.Prism.ViewModel;
using System.Windows.Input;
using System.Diagnostics;
using Microsoft.Practices.Prism.Regions;

using System.ComponentModel.Composition;
using GarsaRo.Infrastructure;


using Microsoft.Practices.Prism.Commands;

namespace GarsaRo.Modules.Login
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LoginConfirmByPhoneViewModel : NotificationObject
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

        LoginConfirmByPhoneModel mCreateModel;

        [Import]
        public LoginConfirmByPhoneModel CreateModel
        {
            get
            {
                return mCreateModel;
            }
            set
            {

                mCreateModel = value;
            }
        }


        /// <summary>
        /// The handlers wired here use RegionManager and CreateModel, which MEF sets only after
        /// this constructor has run.
        /// </summary>
        [ImportingConstructor]
        public LoginConfirmByPhoneViewModel()
        {
            LoginCommand = new DelegateCommand<object>(LoginExecute);
            ThermsCommand = new DelegateCommand<object>(ThermsExecute);
            CreateCommand = new DelegateCommand<object>(CreateExecute);
            CallbackCommand = new DelegateCommand<object>(CallbackExecute);
        }

        public ICommand LoginCommand { get; private set; }

        void LoginExecute(object obj)
        {

            // Replaces the content of the login form region with the view exported as
            // LoginLoginViewBasic.
            mRegionManager.RequestNavigate("RegionLoginFormBaseView", new Uri("LoginLoginViewBasic", UriKind.Relative));
        }

        public ICommand ThermsCommand { get; private set; }

        void ThermsExecute(object obj)
        {
            // Process.Start hands the configured link to the system's default handler for it.
            Process.Start(ConfigurationData.LINK_EULA);
        }

        public ICommand CreateCommand { get; private set; }

        void CreateExecute(object obj)
        {
            // This command passes no data; Confirm works from whatever the view and navigation
            // have already put into the model.
            mCreateModel.Confirm();
        }

        public ICommand CallbackCommand { get; private set; }

        void CallbackExecute(object obj)
        {
            mCreateModel.RequestCallback();
        }

    }
}
