/*
 * Code-behind for the shared login view, which Prism navigates to. The view takes startup values
 * from the navigation query into the injected view model's LoginModel. A full SIP set of values
 * fills in the credentials and starts a SIP login at once, while a plain login only pre-fills the
 * form. It also gives the country combo box a typed-prefix search, kept in LoginModel.CountryAcc.
 * Both paths need the MEF-injected ViewModel to be set before they run.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using GarsaRo.Infrastructure;
// For creational policy
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Regions;


namespace GarsaRo.Modules.Login
{
    /// <summary>
    /// Interaction logic for LoginLoginViewBasic.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ViewExport("LoginLoginViewBasic")]
    public partial class LoginLoginViewBasic : UserControl, INavigationAware
    {
        public LoginLoginViewBasic()
        {
            InitializeComponent();
        }

        #region Navigation helpers

        /// <summary>
        /// Always true, so Prism reuses this one shared instance for every navigation to it.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            var query = navigationContext.Parameters;

            // With no query parameters, the fields the user already entered are left as they are.
            if (query == null || query.Count() == 0)
                return;

            // ToDictionary throws if the query repeats a key.
            var dict = query.ToDictionary(d => d.Key, d => d.Value);

            // The SIP branch wins whenever SIPLOGIN, SIPPASSWORD and PHONENUMBER are all present,
            // even if LOGIN is also given. The phone number becomes the user name.
            if (dict.ContainsKey("SIPLOGIN") && dict.ContainsKey("SIPPASSWORD") && dict.ContainsKey("PHONENUMBER"))
            {
                mLoginViewMod.LoginModel.UserName = dict["PHONENUMBER"];
                mLoginViewMod.LoginModel.UserAutologin = true;
                mLoginViewMod.LoginModel.UserSipName = dict["SIPLOGIN"];
                mLoginViewMod.LoginModel.UserSipPassword = dict["SIPPASSWORD"];
                if (dict.ContainsKey("COUNTRYISO")) mLoginViewMod.LoginModel.CountryIso = dict["COUNTRYISO"];
                // Runs only after all credentials and the optional country are set, so the login
                // uses them.
                mLoginViewMod.LoginModel.LoginBySip();
            }
            else if (dict.ContainsKey("LOGIN"))
            {
                // Only pre-fills the form; no login call is made here.
                mLoginViewMod.LoginModel.UserName = dict["LOGIN"];
                if (dict.ContainsKey("COUNTRYISO")) mLoginViewMod.LoginModel.CountryIso = dict["COUNTRYISO"];
                if (dict.ContainsKey("PASSWORD")) mLoginViewMod.LoginModel.UserPassword = dict["PASSWORD"];
            }
        }

        #endregion

        [Import]
        public LoginLoginViewModel ViewModel
        {
            set
            {
                mLoginViewMod = value;
                DataContext = value;
            }
        }

        private LoginLoginViewModel mLoginViewMod;

        // Note Hack killing the DataBinding and doing Poor Man's Autocomplete insted, we have to do it by hand, since we don't filter
        private void cmbCountry_KeyDown(object sender, KeyEventArgs e)
        {
            // Typing is ignored unless the country drop-down is open; Return closes it.
            if (!mLoginViewMod.LoginModel.CountryListVisible)
                return;

            if (e.Key == Key.Return)
            {
                mLoginViewMod.LoginModel.CountryListVisible = false;
                return;
            }

            // Only letters A–Z extend the prefix; digits, spaces and other keys leave it as it is.
            bool isValidKey = (e.Key >= Key.A && e.Key <= Key.Z);
            bool isBackspace = (e.Key == Key.Back || e.Key == Key.Delete );

            if (isValidKey)
                mLoginViewMod.LoginModel.CountryAcc += e.Key.ToString().ToLowerInvariant();

            if (isBackspace && mLoginViewMod.LoginModel.CountryAcc.Length > 0)
                mLoginViewMod.LoginModel.CountryAcc = mLoginViewMod.LoginModel.CountryAcc.Substring(0, mLoginViewMod.LoginModel.CountryAcc.Length - 1);

            // The loop scans downward and keeps overwriting retindex, so it ends on the lowest
            // index whose lowercased name sorts after the prefix. It falls back to the last item,
            // which is never compared. Example: with prefix "ge" and countries france, germany,
            // greece, index 1 (germany) is picked.
            int startindex = mLoginViewMod.LoginModel.Countries.Count - 1;
            int retindex = startindex;
            for (int searchindex = startindex - 1; searchindex >= 0; searchindex--)
            {
                if (string.Compare(mLoginViewMod.LoginModel.Countries[searchindex].Name.ToLowerInvariant(), mLoginViewMod.LoginModel.CountryAcc) > 0)
                    retindex = searchindex;

            }

            // The index comes from Countries but is applied to cmbCountry.Items, so both must hold
            // the same items in the same order.
            cmbCountry.SelectedItem = cmbCountry.Items[retindex];
            return;

        }
    }
}
