/*
 * Shared view model for creating an account by phone number: it builds a selectable country list,
 * tracks the chosen country and forwards create, login and terms actions. When MEF injects the
 * countries manager, its setter fills Countries with one CountryViewModel per ISO code and
 * preselects the manager's current ISO. That preselection runs SelCountry's setter, which writes
 * the country code and ISO into CreateModel, so CreateModel must be imported before CountMan.
 * Login returns the login form region to the login view, Create hands over to the model, and the
 * terms link is shown only when one is configured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Timers;
using System.Windows.Media;

using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Login
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LoginCreateByPhoneViewModel : NotificationObject
    {
        /* Private members */
        private IRegionManager mRegionManager;
        private LoginCreateByPhoneModel mCreateModel;
        /// <summary>
        /// Starts empty; rows are only ever added, in the CountMan setter.
        /// </summary>
        private ObservableCollection<CountryViewModel> mCountries = new ObservableCollection<CountryViewModel>();
        private ICountriesManager mCountMan;
        private bool mCountryListVisible;
        private CountryViewModel mSelCountry;
        private bool mIsThermsVisible;


        /* Constructor and destructor */
        [ImportingConstructor]
        public LoginCreateByPhoneViewModel()
        {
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
        public LoginCreateByPhoneModel CreateModel
        {
            get { return mCreateModel; }
            set { mCreateModel = value; }
        }

        [Import]
        public ICountriesManager CountMan
        {
            get { return mCountMan; }
            set 
            { 
                mCountMan = value;
                List<string> isos = mCountMan.getIsos();

                // Each ISO becomes one row whose label joins name and dialling code: name Alpha
                // with code 12 gives "Alpha (+12)".
                foreach (string iso in isos)
                {       
                    ImageSource flag = mCountMan.getFlagIso(iso);
                    string name = mCountMan.getNameIso(iso);
                    string cc = mCountMan.getCCIso(iso);

                    CountryViewModel vm = new CountryViewModel();
                    vm.Name = name + " (+" + cc + ")";
                    vm.Flag = flag;
                    vm.Iso = iso;
                    // The row holds a delegate back to SelectCountryClicked, so clicking it in the
                    // list selects it here.
                    vm.SelectClicked = SelectCountryClicked;

                    Countries.Add(vm);
                }

                /* Preselect current ISO */
                string preIso = mCountMan.CurrISO;
                // No match leaves SelCountry unset; several matches select the first.
                List<CountryViewModel> sel = Countries.Where(vv => vv.Iso == preIso).ToList();
                if (sel.Count > 0) this.SelectCountryClicked(sel[0]);
            }
        }


        /* Country */
        public bool CountryListVisible
        {
            get { return mCountryListVisible; }
            set { mCountryListVisible = value; RaisePropertyChanged(() => this.CountryListVisible); }
        }

        /// <summary>
        /// Shared by row clicks and preselection; each choice also closes the country list.
        /// </summary>
        private void SelectCountryClicked(CountryViewModel country)
        {
            SelCountry = country;
            CountryListVisible = false;
        }

        public ObservableCollection<CountryViewModel> Countries
        {
            get { return mCountries; }
            set { mCountries = value; }
        }

        public CountryViewModel SelCountry
        {
            get { return mSelCountry; }
            set 
            { 
                mSelCountry = value; 
                RaisePropertyChanged(() => this.SelCountry);
                // The value must be non-null because its Iso is read, and CreateModel must already
                // be imported; the model gets the manager's formatted code plus the raw ISO.
                mCreateModel.CountryCode = CountMan.getCCFormattedIso(mSelCountry.Iso);
                mCreateModel.CountryIso = mSelCountry.Iso;
            }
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
            try { System.Diagnostics.Process.Start(GarsaRo.Infrastructure.ConfigurationData.LINK_EULA); }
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
