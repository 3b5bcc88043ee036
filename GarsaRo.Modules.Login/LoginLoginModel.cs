/*
 * View model for the login screen, exported through MEF, with its collaborators injected as
 * imported properties. Setting UserName splits the text into an international prefix, a country
 * code, a national zero and a phone-or-name remainder. It then syncs the selected country and
 * loads the stored password and flags from LoginManager. The country list is built when CountMan
 * is injected, and the autologin worker started by the LoginMan setter waits for that list.
 * Choosing a country while the name is international rewrites UserName with the new country code,
 * and mSelectCountryManualCall keeps the two setters from recursing into each other.
 */
using Microsoft.Practices.Prism.ViewModel;
using System.ComponentModel.Composition;
using GarsaRo.Infrastructure;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media;
using System.Diagnostics;
using System.Threading;

namespace GarsaRo.Modules.Login
{
    [Export]
    public class LoginLoginModel : NotificationObject
    {
        #region params
        #region Number flow decomposing

        /// <summary>
        /// IsInternational is standard indicator of international (+00 0011) calling
        /// </summary>
        private bool mIntHas;

        public bool IntHas
        {
            get { return mIntHas; }
            // Every setter in this region only stores the value and writes a trace line to the
            // console; none raises PropertyChanged, so the UI is not told about these parts.
            set { mIntHas = value; Console.WriteLine("A100:" + UserName + ":IntHas:" + mIntHas); }
        }

        /// <summary>
        /// This string could be empty if no is specified
        /// Else it usually is "+" or "00"
        /// </summary>
        private string mIntString;

        public string IntString
        {
            get { return mIntString; }
            set { mIntString = value; Console.WriteLine("A100:" + UserName + ":IntString:" + mIntString); }
        }

        /// <summary>
        /// Has country code in the number
        /// </summary>
        private bool mCCHas;
        public bool CCHas
        {
            get { return mCCHas; }
            set { mCCHas = value; Console.WriteLine("A100:" + UserName + ":CCHas:" + mCCHas); }
        }

        /// <summary>
        /// Could be empty
        /// </summary>
        private string mCCSString;
        public string CCSString
        {
            get { return mCCSString; }
            set { mCCSString = value; Console.WriteLine("A100:" + UserName + ":CCSString:" + mCCSString); }
        }

        /// <summary>
        /// This is native "0" zero
        /// </summary>
        private bool mNatHas;
        public bool NatHas
        {
            get { return mNatHas; }
            set { mNatHas = value; Console.WriteLine("A100:" + UserName + ":NatHas:" + mNatHas); }
        }

        /// <summary>
        /// This indicates if flow part is phone
        /// (contans only digits)
        /// </summary>
        private bool mNameIsPhone;
        public bool NameIsPhone
        {
            get { return mNameIsPhone; }
            set { mNameIsPhone = value; Console.WriteLine("A100:" + UserName + ":NameIsPhone:" + mNameIsPhone); }
        }

        /// <summary>
        /// Could be empty
        /// </summary>
        private string mFlowName;
        public string FlowName
        {
            get { return mFlowName; }
            set { mFlowName = value; Console.WriteLine("A100:" + UserName + ":FlowName:" + mFlowName); }
        }
        /// <summary>
        /// Could be empty
        /// </summary>
        private string mFlowPhone;
        public string FlowPhone
        {
            get { return mFlowPhone; }
            set { mFlowPhone = value; Console.WriteLine("A100:" + UserName + ":FlowPhone:" + mFlowPhone); }
        }

        /// <summary>
        /// Decomposes provided flow user name before set - fills up other member fields
        /// </summary>
        /// <param name="un"></param>
        private void DecomposeUserName(string un)
        {
            // Trim throws on null, so callers must pass a string; setAutologin coalesces a missing
            // stored name to "" for this reason.
            string lS = un.Trim();
            if (string.IsNullOrEmpty(lS)) { lS = ""; }
            // The "+" test runs before "00", so "+00..." loses only the plus and "00" stays in the
            // rest.
            if (lS.IndexOf("+") == 0) //International (+country code) - "+"
            {
                lS = lS.Substring(1);
                IntHas = true;
                IntString = "+";
            }
            else if (lS.IndexOf("00") == 0) //International (+country code) - "00"
            {
                lS = lS.Substring(2);
                IntHas = true;
                IntString = "00";
            }
            else
            {
                IntHas = false;
                IntString = "";
            }

            if (IntHas)
            {
                if (string.IsNullOrEmpty(lS))
                {
                    CCHas = false;
                    CCSString = "";
                }
                else
                {
                    int lRes = -1;
                    string lIso = mCountMan.getIsoNo(lS);
                    if (!string.IsNullOrEmpty(lIso))
                    {
                        // The number of characters taken as the country code is the length of the
                        // code that getCCIso returns for the ISO found from the rest of the input.
                        // For example, if getCCIso returns "44", then from "441234567" CCSString
                        // becomes "44" and the rest becomes "1234567".
                        lRes = mCountMan.getCCIso(lIso).Length;
                    }
                    // lRes stays -1 when getIsoNo finds no ISO, which leaves the number without a
                    // country part.
                    if (lRes < 0)
                    {
                        CCHas = false;
                        CCSString = "";
                    }
                    else
                    {
                        CCHas = true;
                        CCSString = lS.Substring(0, lRes);
                        lS = lS.Substring(lRes);
                    }
                }
            }
            else
            {
                CCHas = false;
                CCSString = "";
            }
            // A name that is empty after prefix stripping, such as "+" alone or "00" alone, clears
            // every remaining part and stops here.
            if (string.IsNullOrEmpty(lS))
            {
                NatHas = false;
                NameIsPhone = false;
                FlowPhone = "";
                FlowName = "";
                return;
            }

            // The national leading zero is looked for only when there is no international prefix.
            // "0123456" gives NatHas true and "123456", while "+0..." keeps its zero in the rest.
            if (IntHas)
            {
                NatHas = false;
            }
            else if (lS.IndexOf("0") == 0)
            {
                NatHas = true;
                lS = lS.Substring(1);
            }
            else
            {
                NatHas = false;
            }

            // The remainder counts as a phone number only if every character is a digit. For
            // example, "1234567" goes to FlowPhone and "john.doe" goes to FlowName, and the other
            // field is set to "".
            bool lReturnPhone = true;
            foreach (char ch in lS)
            {
                if (!Char.IsDigit(ch)) { lReturnPhone = false; }
            }
            if (lReturnPhone) { NameIsPhone = true; FlowPhone = lS; FlowName = ""; }
            else { NameIsPhone = false; FlowPhone = ""; FlowName = lS; }
        }
        #endregion


        [Import]
        public WindowsModel WindModel
        {
            get { return mWindModel; }
            set { mWindModel = value; }
        }

        /// <summary>
        /// LoginManager injection triggers three steps in order: it registers the clear callback,
        /// fills the suggestion list, and starts the background autologin.
        /// </summary>
        [Import]
        public LoginManager LoginMan
        {
            get { return mLoginMan; }
            set
            {
                mLoginMan = value;
                mLoginMan.ClearUsersObserver.Add(ClearUserDelegate);
                getUsers();
                setAutologin();
            }
        }

        /// <summary>
        /// Reached through LoginManager's ClearUsersObserver. The reset is marshalled synchronously
        /// onto the login window's dispatcher because Users is bound to the screen. Setting
        /// UserName to "" also runs the full decomposition and reloads the stored values for an
        /// empty name.
        /// </summary>
        private void ClearUserDelegate()
        {
            mWindModel.LoginWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                () =>
                {
                    Users.Clear();
                    UserName = "";
                    UserAutologin = false;
                    UserPasswordRem = false;
                }));
        }

        public string UserSipName
        {
            get { return mUserSipName; }
            set { mUserSipName = value;}
        }
        public string UserSipPassword
        {
            get { return mUserSipPassword; }
            set { mUserSipPassword = value; }
        }


        #region Members
        /// <summary>
        /// Current user password
        /// </summary>
        private string mUserPassword = "";
        /// <summary>
        /// This is account name or alias
        /// Could by any string, e.g. a phone number with international prefix
        /// The string may be null
        /// </summary>
        private string mUserName;
        public string UserName
        {
            get
            {
                return mUserName;
            }
            set
            {
                mUserName = value;
                DecomposeUserName(mUserName);
                // The flag tells the SelCountry setter that this country change comes from the
                // name, so it must not rebuild UserName again and recurse.
                mSelectCountryManualCall = true;
                // A recognised country code selects its country. An international prefix without a
                // recognised code clears the country. Otherwise the country stored for this user
                // is used, and if none is stored the current selection stays.
                if (CCHas)
                {
                    string lIso = mCountMan.getIsoNo(mCCSString);
                    List<CountryViewModel> lIsoL = (from vv in Countries where vv.Iso == lIso select vv).ToList();
                    if (lIsoL.Count > 0)
                    {
                        CountryIso = lIsoL[0].Iso;
                    }
                    else
                    {
                        CountryIso = "";
                    }
                }
                else if (IntHas)
                {
                    CountryIso = "";
                }
                else
                {
                    string lIso = mLoginMan.getUserCountryIso(mUserName);
                    if (!string.IsNullOrEmpty(lIso))
                    {
                        List<CountryViewModel> lIsoL = (from vv in Countries where vv.Iso == lIso select vv).ToList();
                        if (lIsoL.Count > 0)
                        {
                            CountryIso = lIsoL[0].Iso;
                        }
                        else
                        {
                            CountryIso = "";
                        }
                    }
                }
                mSelectCountryManualCall = false;
                RaisePropertyChanged(()=>UserName);
                // The stored password, remember flag and autologin flag are reloaded for every new
                // name, so typing a name replaces whatever the user entered before.
                UserPassword = mLoginMan.getUserPassword(mUserName);
                UserPasswordRem = mLoginMan.getUserPasswordRem(mUserName);
                UserAutologin = mLoginMan.getUserAutologin(mUserName);
                checkLoginEnabled();
            }
        }

        /// <summary>
        /// This is account password or alias
        /// Could by any string like "adf@211^&"
        /// The string may be null
        /// </summary>
        public string UserPassword
        {
            get
            {
                return mUserPassword;
            }
            set
            {
                mUserPassword = value;
                RaisePropertyChanged(() => UserPassword);
                // Login availability depends on the password, so it is re-evaluated on every
                // change.
                checkLoginEnabled();
            }
        }

        private bool mUserPasswordRem;
        public bool UserPasswordRem
        {
            get
            {
                return mUserPasswordRem;
            }
            set
            {
                mUserPasswordRem = value;
                RaisePropertyChanged(() => UserPasswordRem);
            }
        }

        private bool mUserAutologin;
        public bool UserAutologin
        {
            get
            {
                return mUserAutologin;
            }
            set
            {
                mUserAutologin = value;
                RaisePropertyChanged(() => UserAutologin);
            }
        }


        private string mCountryIso;
        public string CountryIso
        {
            get
            {
                return mCountryIso;
            }
            // An empty ISO clears the selection. An ISO that is not in Countries also yields null
            // through FirstOrDefault.
            set
            {
                mCountryIso = value;
                if (string.IsNullOrEmpty(mCountryIso)) { SelCountry = null; return; }
                CountryViewModel lFrom = (from d in Countries where d.Iso == mCountryIso select d).FirstOrDefault();
                SelCountry = lFrom;
            }
        }

        private ObservableCollection<string> mUsers = new ObservableCollection<string>();
        /// <summary>
        /// This collection holds list of suggested usernames
        /// This is visible on the screen as well
        /// </summary>
        public ObservableCollection<string> Users
        {
            get { return mUsers; }
            set { mUsers = value; }
        }

        /// <summary>
        /// Replaces the suggestion list with the names LoginManager returns. It runs from the
        /// LoginMan setter, before any UI thread marshalling.
        /// </summary>
        private void getUsers()
        {
            List<string> lUsers = mLoginMan.getUsers();
            Users.Clear();
            foreach (string v in lUsers)
            {
                Users.Add(v);
            }
        }


        private void setAutologin()
        {
            // The whole autologin runs on a thread-pool thread, so UserName and the login calls
            // below execute off the UI thread.
            ThreadPool.QueueUserWorkItem((resp) =>
                {
                    mLoginMan.ShowProgressView(true, false, false, (string)mWindModel.Application.TryFindResource("LoginFormProgressInitializing"), false,
                        (string)mWindModel.Application.TryFindResource("LoginFormProgressLoadingData"),
                        "", 0);
                    // Polls every 200 ms until the CountMan setter has finished building
                    // Countries, because the UserName setter looks countries up there.
                    while (!mCountriesLoaded) { Thread.Sleep(200); }
                    // getAutologin gives null when no name is stored; DecomposeUserName needs a string.
                    string lName = mLoginMan.getAutologin() ?? "";
                    UserName = lName;
                    if (!string.IsNullOrEmpty(lName))
                    {
                        // UserPassword was just filled by the UserName setter from storage. A
                        // stored password logs in with remember and autologin set, and no password
                        // falls back to SIP login with empty SIP credentials.
                        if (!string.IsNullOrEmpty(UserPassword))
                        {
                            mLoginMan.login(UserName, UserPassword, true, true, mCountryIso);
                        }
                        else //No password - try auto sip login
                        {
                            mLoginMan.loginBySip("", "", lName, false, true, mCountryIso);
                        }
                    }
                    else
                    {
                        // With no stored autologin name, the progress view shown above is only
                        // hidden and nothing is logged in.
                        mLoginMan.HideProgressView();
                    }
                }
            );
        }

        private void checkLoginEnabled()
        {
            // Login is enabled only when the name has at least 6 characters, the password has at
            // least 4, and a country is chosen. For example, name "12345" keeps it disabled
            // whatever the password.
            LoginEnabled = (string.IsNullOrEmpty(mUserName) == false &&
                mUserName.Length >= 6 &&
                string.IsNullOrEmpty(mUserPassword) == false &&
                mUserPassword.Length >= 4 &&
                string.IsNullOrEmpty(mCountryIso) == false);
        }

        private bool mLoginEnabled;
        public bool LoginEnabled
        {
            get { return mLoginEnabled; }
            set { mLoginEnabled = value; RaisePropertyChanged(() => LoginEnabled); }
        }

        #endregion
        #region Countries

        /// <summary>
        /// Set only at the end of the CountMan setter; the autologin worker spins on it.
        /// </summary>
        private bool mCountriesLoaded;

        [Import]
        public ICountriesManager CountMan
        {
            get { return mCountMan; }
            set
            {
                // Builds one CountryViewModel per ISO, labelled like "Name (+CC)", with its click
                // routed to SelectCountryClicked. It then preselects the manager's current ISO.
                mCountMan = value;
                List<string> lIsos = mCountMan.getIsos();
                foreach (string v in lIsos)
                {
                    ImageSource lFI =  mCountMan.getFlagIso(v);
                    string lNI =  mCountMan.getNameIso(v);
                    string lCCI = mCountMan.getCCIso(v);
                    CountryViewModel lVM = new CountryViewModel();
                    lVM.Name = lNI + " (+" + lCCI + ")";
                    lVM.Flag = lFI;
                    lVM.Iso = v;
                    lVM.SelectClicked = SelectCountryClicked;
                    Countries.Add(lVM);
                }
                string lCurrIso = mCountMan.CurrISO;
                List<CountryViewModel> lIsoL = (from vv in Countries where vv.Iso == lCurrIso select vv).ToList();
                if (lIsoL.Count > 0)
                {
                    SelectCountryClicked(lIsoL[0]);
                }
                // Set last so the waiting autologin thread sees a complete list.
                mCountriesLoaded = true;
            }
        }

        public bool CountryListVisible
        {
            get { return mCountryListVisible; }
            set {
                mCountryListVisible = value;
                //clear search when closing list
                if (!value) { mCountryAcc = ""; }
                RaisePropertyChanged(() => CountryListVisible);
            }
        }

        public string CountryAcc
        {
            get { return mCountryAcc; }
            set { mCountryAcc = value; }
        }

        /// <summary>
        /// A null country clears the selection. In either case the dropdown closes.
        /// </summary>
        private void SelectCountryClicked(CountryViewModel country)
        {
            CountryIso = country == null ? "" : country.Iso;
            CountryListVisible = false;
        }


        private ObservableCollection<CountryViewModel> mCountries = new ObservableCollection<CountryViewModel>();
        public ObservableCollection<CountryViewModel> Countries
        {
            get { return mCountries; }
            set { mCountries = value; }
        }

        /// <summary>
        /// This flag indicate that SelCountry prop was manually changed
        /// (would be false for changes done by control)
        /// </summary>
        private bool mSelectCountryManualCall;

        private CountryViewModel mSelCountry;
        public CountryViewModel SelCountry
        {
            get
            {
                return mSelCountry;
            }
            // The CountryIso setter and the dropdown both come here.
            set
            {
                mSelCountry = value;
                RaisePropertyChanged(() => SelCountry);
                string lIso = SelCountry == null ? "" : SelCountry.Iso;
                // An empty or null selection does not clear mCountryIso, so the last chosen ISO is
                // kept for checkLoginEnabled and the login calls.
                if (!string.IsNullOrEmpty(lIso)) { mCountryIso = lIso; }
                // A country picked while the name has an international prefix rewrites the name
                // with that country's code. For example, with IntString "00", a country whose
                // getCCIso is "49" and FlowPhone "1234567", UserName becomes "00491234567". Any
                // old code and national zero are dropped. Calls made from the UserName setter skip
                // this because of mSelectCountryManualCall.
                if (!mSelectCountryManualCall && IntHas)
                {
                    List<CountryViewModel> lIsoL = (from vv in Countries where vv.Iso == lIso select vv).ToList();
                    if (lIsoL.Count > 0)
                    {
                        lIso = mCountMan.getCCIso(lIsoL[0].Iso);
                    }
                    else
                    {
                        lIso = "";
                    }
                    // This assignment re-enters the UserName setter, which sets the guard flag.
                    // The resulting SelCountry change therefore takes the else branch and does not
                    // loop.
                    UserName = IntString + lIso + (NameIsPhone ? FlowPhone : FlowName);
                }
                else
                {
                    checkLoginEnabled();
                }
            }
        }


        #endregion
        #endregion
        #region Actions
        /// <summary>
        /// Only the phone or name remainder is sent, without the international prefix, country code
        /// or national zero. The country travels separately as mCountryIso.
        /// </summary>
        public void Login()
        {
            if (NameIsPhone)
            {
                mLoginMan.login(mFlowPhone, mUserPassword, mUserPasswordRem, mUserAutologin, mCountryIso);
            }
            else
            {
                mLoginMan.login(mFlowName, mUserPassword, mUserPasswordRem, mUserAutologin, mCountryIso);
            }
        }

        /// <summary>
        /// Unlike Login, this passes the whole typed name together with the separate SIP
        /// credentials.
        /// </summary>
        public void LoginBySip()
        {
            mLoginMan.loginBySip(mUserSipName, mUserSipPassword, mUserName, mUserPasswordRem, mUserAutologin, mCountryIso);
        }

        public void ForgotPassword()
        {
            // An empty configured link does nothing. Otherwise Process.Start hands the link to the
            // shell to open.
            if (string.IsNullOrEmpty(ConfigurationData.LINK_FORGOT_PASSWORD)) { return; }
            Process.Start(ConfigurationData.LINK_FORGOT_PASSWORD);
        }

        #endregion
        #region privates

        private WindowsModel mWindModel;
        private LoginManager mLoginMan;
        private string mUserSipName;
        private string mUserSipPassword;
        private ICountriesManager mCountMan;
        private bool mCountryListVisible;
        private string mCountryAcc = "";

        public LoginLoginModel(){}
        #endregion
    }
}
