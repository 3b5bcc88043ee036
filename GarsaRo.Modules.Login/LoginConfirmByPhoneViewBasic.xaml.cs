/*
 * Code-behind for a shared navigation target that receives its view model through a MEF property
 * import and copies navigation parameters into that view model's CreateModel. The ViewModel setter
 * stores the instance for OnNavigatedTo and also makes it the DataContext, so the import must be
 * satisfied before the first navigation arrives.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

using Microsoft.Practices.Prism.Regions;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Login
{
    [ViewExport("LoginConfirmByPhoneViewBasic")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class LoginConfirmByPhoneViewBasic : UserControl, INavigationAware
    {
        /* Private members */
        private LoginConfirmByPhoneViewModel mConfirmViewMod;


        /* Constructor and destructor */
        public LoginConfirmByPhoneViewBasic()
        {
            InitializeComponent();
        }

        [Import]
        public LoginConfirmByPhoneViewModel ViewModel
        {
            set
            {
                mConfirmViewMod = value;
                this.DataContext = value;
            }
        }


        /* Navigation */
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true for every request lets Prism reuse this one shared instance rather
            // than create another view.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Only navigations that carry parameters overwrite the country code, email and phone
            // number; a navigation without parameters keeps the values from the previous one.
            if (navigationContext.Parameters.Count() > 0)
            {
                string cc = navigationContext.Parameters["COUNTRYCODE"];
                string phone = navigationContext.Parameters["PHONENUMBER"];
                string email = navigationContext.Parameters["EMAIL"];

                mConfirmViewMod.CreateModel.CountryCode = cc;
                mConfirmViewMod.CreateModel.UserEmail = email;
                mConfirmViewMod.CreateModel.PhoneNumber = phone;
            }
        }
    }
}
