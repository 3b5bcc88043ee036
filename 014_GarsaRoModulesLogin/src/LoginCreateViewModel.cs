/*
 * Backs the standard account creation screen with three commands. Creation is delegated to the
 * imported LoginCreateModel, the login command switches the login form region back to the sign-in
 * view, and the terms command opens the EULA link. It follows the phone-based view model but has
 * no country selection.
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
    public class LoginCreateViewModel : NotificationObject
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

        LoginCreateModel mCreateModel;

        [Import]
        public LoginCreateModel CreateModel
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
        /// The handlers use RegionManager and CreateModel, which MEF sets only after this
        /// constructor, so the commands work only once composition is complete.
        /// </summary>
        [ImportingConstructor]
        public LoginCreateViewModel()
        {
            LoginCommand = new DelegateCommand<object>(LoginExecute);
            ThermsCommand = new DelegateCommand<object>(ThermsExecute);
            CreateCommand = new DelegateCommand<object>(CreateExecute);
        }

        public ICommand LoginCommand { get; private set; }

        void LoginExecute(object obj)
        {

            // The target name must match the ViewExport name on LoginLoginViewBasic for the region
            // to resolve the view.
            mRegionManager.RequestNavigate("RegionLoginFormBaseView", new Uri("LoginLoginViewBasic", UriKind.Relative));
        }

        public ICommand ThermsCommand { get; private set; }

        void ThermsExecute(object obj)
        {
            Process.Start(ConfigurationData.LINK_EULA);
        }

        public ICommand CreateCommand { get; private set; }

        void CreateExecute(object obj)
        {
            // No data is passed; Create works from the state the view has bound into
            // LoginCreateModel.
            mCreateModel.Create();
        }

    }
}
