/*
 * Drives the phone-based account creation screen. When MEF sets CountMan, the setter builds one
 * LoginCountryViewModel for each ISO code the countries manager reports and preselects the
 * manager's current ISO. Selecting a country, either there or by clicking a list item, hides the
 * country list. It also writes the formatted country code and the ISO into the imported
 * LoginCreateByPhoneModel. The remaining commands forward creation to that model, go back to the
 * sign-in view or open the EULA link.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Practices.Prism.ViewModel;
using System.Windows.Media;
using System.Windows.Input;
using System.Diagnostics;
using Microsoft.Practices.Prism.Regions;

using System.ComponentModel.Composition;
using GarsaRo.Infrastructure;


using Microsoft.Practices.Prism.Commands;
using System.Collections.ObjectModel;

namespace GarsaRo.Modules.Login
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LoginCreateByPhoneViewModel : NotificationObject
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

        LoginCreateByPhoneModel mCreateModel;

        [Import]
        public LoginCreateByPhoneModel CreateModel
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

        ICountriesManager mCountMan;

        [Import]
        public ICountriesManager CountMan
        {

            get
            {

                return mCountMan;
            }
            // The preselection below writes into mCreateModel, so CreateModel must already be
            // imported when this setter runs. Items are appended to the existing Countries
            // collection, which is not cleared first.
            set
            {

                mCountMan = value;

                List<string> isos = mCountMan.getIsos();

                foreach (string iso in isos)
                {
                    ImageSource tImage = mCountMan.getFlagIso(iso);
                    string tName = mCountMan.getNameIso(iso);
                    string tCC = mCountMan.getCCIso(iso);

                    LoginCountryViewModel tView = new LoginCountryViewModel();
                    // Example: name "Example" with calling code "1" displays as "Example (+1)".
                    tView.Name = tName + " (+" + tCC + ")";
                    tView.Flag = tImage;
                    tView.Iso = iso;
                    // List clicks and the initial preselection both go through
                    // SelectCountryClicked, so both update the model the same way.
                    tView.SelectClicked = SelectCountryClicked;

                    Countries.Add(tView);
                }

                string currIso = mCountMan.CurrISO;

                // Only the first match is used. If the current ISO is not in the list, nothing is
                // selected and SelCountry stays null.
                List<LoginCountryViewModel> founds = Countries.Where(vv => vv.Iso == currIso).ToList();

                if (founds.Count > 0)
                {
                    SelectCountryClicked(founds[0]);
                }


            }
        }

        bool mCountryListVisible;

        public bool CountryListVisible
        {

            get
            {

                return mCountryListVisible;
            }
            set
            {
                mCountryListVisible = value;
                RaisePropertyChanged(() => this.CountryListVisible);

            }

        }

        /// <summary>
        /// Picking a country closes the list; nothing in this class sets CountryListVisible back to
        /// true.
        /// </summary>
        void SelectCountryClicked(LoginCountryViewModel country)
        {

            SelCountry = country;
            CountryListVisible = false;
        }



        ObservableCollection<LoginCountryViewModel> mCountries = new ObservableCollection<LoginCountryViewModel>();

        public ObservableCollection<LoginCountryViewModel> Countries
        {
            get
            {

                return mCountries;

            }
            set
            {

                mCountries = value;
            }
        }

        LoginCountryViewModel mSelCountry;

        public LoginCountryViewModel SelCountry
        {

            get
            {
                return mSelCountry;
            }
            // The setter reads mSelCountry.Iso, so it expects a real item rather than null.
            // Bindings are notified before the model is updated.
            set
            {
                mSelCountry = value;
                RaisePropertyChanged(() => this.SelCountry);

                // The model receives the manager's formatted calling code, not the raw code used
                // in the display name.
                mCreateModel.CountryCode = CountMan.getCCFormattedIso(mSelCountry.Iso);
                mCreateModel.CountryIso = mSelCountry.Iso;

            }

        }

        [ImportingConstructor]
        public LoginCreateByPhoneViewModel()
        {
            LoginCommand = new DelegateCommand<object>(LoginExecute);
            ThermsCommand = new DelegateCommand<object>(ThermsExecute);
            CreateCommand = new DelegateCommand<object>(CreateExecute);
        }

        public ICommand LoginCommand { get; private set; }

        void LoginExecute(object obj)
        {

            // Replaces the login form region's content with the sign-in view.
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
            // The model receives no arguments; the country was already written into it by the
            // SelCountry setter.
            mCreateModel.Create();
        }



    }
}
