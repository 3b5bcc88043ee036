/*
 * Shows the phone-confirmation screen. When it is navigated to with parameters, it copies the
 * country code, phone number and email from the navigation query into the model of its imported
 * view model, which is also the data context for the XAML bindings.
 */
using System;
using System.Linq;

using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Regions;
using System.Windows.Controls;

namespace GarsaRo.Modules.Login
{
    /// <summary>
    /// Interaction logic for LoginConfirmByPhoneViewBasic.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Infrastructure.ViewExport("LoginConfirmByPhoneViewBasic")]
    public partial class LoginConfirmByPhoneViewBasic : UserControl, INavigationAware
    {

        LoginConfirmByPhoneViewModel mConfirmViewMod;

        public LoginConfirmByPhoneViewBasic()
        {
            InitializeComponent();
        }

        /// <summary>
        /// MEF sets this when the part is composed. Storing the value as DataContext connects the
        /// XAML bindings, and OnNavigatedTo later writes through the stored field.
        /// </summary>
        [Import]
        public LoginConfirmByPhoneViewModel ViewModel
        {
            set
            {

                mConfirmViewMod = value;

                this.DataContext = value;
            }

        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {

     
            // Returning true lets the region reuse this single shared instance for every
            // navigation request to it, so OnNavigatedTo runs again each time with the new
            // parameters.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {

        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {

            // Navigation without any parameters leaves the model's earlier values as they were.
            if (navigationContext.Parameters.Count() > 0)
            {
                string countryCode = navigationContext.Parameters["COUNTRYCODE"];

                string phoneNumber = navigationContext.Parameters["PHONENUMBER"];

                string email = navigationContext.Parameters["EMAIL"];

                mConfirmViewMod.CreateModel.CountryCode = countryCode;
                mConfirmViewMod.CreateModel.UserEmail = email;
                mConfirmViewMod.CreateModel.PhoneNumber = phoneNumber;

            }
        }

    }
}
