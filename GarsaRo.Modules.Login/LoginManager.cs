/*
 * Runs sign-in and account creation for the login window and reports every step on a shared
 * progress overlay. A public entry point shows an in-progress view, sends one web API request and
 * names a res... method as its callback. That callback either sends the next request or ends with
 * a result view chosen by response code, and some callbacks also navigate the login region with
 * values packed into a query string. The two login chains build a UserDef in currentUser before
 * their first request and read it back in later callbacks, so starting a second attempt replaces
 * the object an unfinished chain is still using. A chain that reaches its last step saves that
 * object with the users manager and the user manager, then calls LoginCurrentUser on the imported
 * PelneDex. Saved-user queries are answered from the users manager, which this object registers
 * with when that import is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Mef;

using System.Windows;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism;
using GarsaRo.Infrastructure;
using RennoZa.Common.DataTypes;

namespace GarsaRo.Modules.Login
{
    /// <summary>
    /// Shared MEF part, so every importer of LoginManager or ILoginManager gets this one instance,
    /// and the per-login state in currentUser and currentAutologin is shared by all callers too.
    /// </summary>
    [Export]
    [Export(typeof(ILoginManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LoginManager : IUsersClient, ILoginManager
    {
        //---------------------------------------------------------------------
        #region Imports
        //---------------------------------------------------------------------

        private IUsersManager mUsersManager;
        /// <summary>
        /// The setter registers this object as a client of the users manager as soon as MEF injects
        /// it. Only the setter is exposed, so the manager cannot be read through this property.
        /// </summary>
        [Import]
        private IUsersManager UsersManager
        {
            // MEF sets imports through these setters after construction, so registerUserClient
            // runs while composition is still going on, before any login method can be called.
            // From then on the users manager holds this object as a client and can reach the
            // IUsersClient methods further down, such as usersCleared.
            set
            {
                mUsersManager = value;
                mUsersManager.registerUserClient(this);
            }
        }

        /// <summary>
        /// This is a separate dependency from mUsersManager. Here it only receives SetUserData with
        /// the finished UserDef when a login chain succeeds. The plural manager supplies saved
        /// users, the autologin name and app data fields.
        /// </summary>
        private IUserManager mUserManager;
        [Import]
        public IUserManager UserManager { get { return mUserManager; } set { mUserManager = value; } }

        /// <summary>
        /// Supplies the Application used for every TryFindResource text lookup. It also supplies
        /// the MainWindow whose Dispatcher the registration and confirmation callbacks marshal
        /// through.
        /// </summary>
        private WindowsModel mWindModel;
        [Import]
        public WindowsModel WindModel { get { return mWindModel; } set { mWindModel = value; } }

        //---

        private LoginProgressViewModel mProgressModel;
        /// <summary>
        /// The injected progress view model is wired back to HideProgressView, so the view can
        /// close the shadow through this class.
        /// </summary>
        [Import]
        public LoginProgressViewModel ProgressModel 
        { 
            get { return mProgressModel; } 
            set 
            { 
                mProgressModel = value;
                // This hands the progress view model a delegate bound to this shared instance.
                // Without it the view model would hold no way to call HideProgressView and close
                // the overlay.
                mProgressModel.ProgressViewHide = HideProgressView;
            } 
        }

        /// <summary>
        /// Only its ShadowVisible flag is used. ShowProgressView turns it on and HideProgressView
        /// turns it off.
        /// </summary>
        private LoginShellViewModel mLoginShelModel;
        [Import]
        public LoginShellViewModel LoginShelModel { get { return mLoginShelModel; } set { mLoginShelModel = value; } }

        //----

        private IWebApi mWebApi;
        /// <summary>
        /// Write-only import, so nothing outside this class can read the web API through it. Every
        /// server request goes through mWebApi. Its WebApiUser and WebApiPassword are overwritten
        /// by resFirstAuthorize, resConfirmByPhone and loginBySip.
        /// </summary>
        [Import]
        private IWebApi WebApi { set { mWebApi = value; } }

        private PelneDex mRennoZa;
        /// <summary>
        /// Receives the balancing result through updateBalancing, and LoginCurrentUser at the end
        /// of both login chains. LogOut forwards to its LogoutCurrentUser.
        /// </summary>
        [Import]
        private PelneDex RennoZa { set { mRennoZa = value; } }

        private IRegionManager mRegMan;
        /// <summary>
        /// Used only to navigate RegionLoginFormBaseView to the login or confirm view, with a query
        /// string built from the response and request data.
        /// </summary>
        [Import]
        public IRegionManager RegMan { get { return mRegMan; } set { mRegMan = value; } }

        private ICountriesManager mCountMan;
        /// <summary>
        /// Holds the current ISO and maps a country value to the code that the phone formatters
        /// strip or prepend. getPhoneFormattedUsername, getPhoneFormattedDisplayname and loginBySip
        /// all call its getCCIso.
        /// </summary>
        [Import]
        public ICountriesManager CountMan { get { return mCountMan; } set { mCountMan = value; } }

        /// <summary>
        /// The last country ISO set by login, loginBySip or registerUserByPhone.
        /// resRegisterByPhone, resConfirmByPhone and resRegister copy it into the COUNTRYISO query
        /// value for the next view.
        /// </summary>
        private String mCountryIso;
        /// <summary>
        /// Setting this also switches the countries manager to the same ISO. The getPhoneFormatted
        /// methods and loginBySip resolve dial codes through that manager.
        /// </summary>
        public String CountryIso 
        { 
            get { return mCountryIso; } 
            set 
            {
                mCountryIso = value;

                // There is no null check. Assigning CountryIso before MEF has filled CountMan
                // throws NullReferenceException, so this property must only be set after
                // composition.
                mCountMan.CurrISO = mCountryIso;
            } 
        }

        //---------------------------------------------------------------------
        #endregion

        //---------------------------------------------------------------------
        #region IUsersClient implementation
        //---------------------------------------------------------------------

        //---------------------------------------------------------------------
        #region Global user management (through UserManager)
        //---------------------------------------------------------------------

        //--
        public List<String> getUsers()
        {
            // Passed straight through to the users manager. This class keeps no copy of the saved
            // user list, so every call reflects the manager's current state.
            return mUsersManager.getUsers();
        }

        /// <summary>
        /// May return null when no autologin user is set. getUserAutologin handles that case.
        /// </summary>
        public String getAutologin() 
        {
            // Read fresh on every call with no caching here. A later setAutologin from a
            // successful login is therefore seen by the next call.
            return mUsersManager.getAutologin();
        }

        //--
        public String getUserPassword(String userName)
        {
            // A saved password is handed out only while its remember flag is set. An unknown user
            // and a user who chose not to remember both get the empty string, so a caller cannot
            // tell those two cases apart from the result.
            UserDef ud = mUsersManager.getUserData(userName);
            if (ud != null)
            {
                if (ud.AppPasswordRem)
                {
                    return ud.AppPassword;
                }
            }
            return "";
        }

        //--
        public String getUserCountryIso(String userName)
        {
            // An unknown user gets "" rather than null, so the result can go into CountryIso
            // without a null check. That setter then passes "" on to the countries manager.
            UserDef ud = mUsersManager.getUserData(userName);
            if (ud != null)
            {
                return ud.CountryIso;
            }
            return "";
        }

        //--
        public bool getUserPasswordRem(String userName)
        {
            // An unknown user reports false, the same as a known user who opted out of remembering
            // the password.
            UserDef ud = mUsersManager.getUserData(userName);
            if (ud != null)
            {
                return ud.AppPasswordRem;
            }
            return false;
        }

        //--
        public bool getUserAutologin(String userName)
        {
            // Only one autologin name is stored for all users. It is compared with the string ==
            // operator, which is ordinal and case-sensitive, so "Alice" does not match "alice". If
            // the stored value is "", only an empty userName matches.
            String cautologin = mUsersManager.getAutologin();
            if (cautologin != null)
            {
                return userName == cautologin;
            }
            return false;
        }

        //---------------------------------------------------------------------
        #endregion

        //---------------------------------------------------------------------
        #region User login
        //---------------------------------------------------------------------

        private UserDef currentUser;
        /// <summary>
        /// This field and currentUser hold the state of one login attempt. login and loginBySip
        /// overwrite both at the start, the callbacks read currentUser, and only the final success
        /// step hands them to the users manager. Nothing resets them after success, failure or
        /// LogOut, so they keep the last attempt's values.
        /// </summary>
        private String currentAutologin;

        /// <summary>
        /// True only for input made entirely of digits that fits in UInt64. Empty strings, signs,
        /// spaces and numbers over 20 digits return false.
        /// </summary>
        private bool CheckIsNumber(String aUserName)
        {
            UInt64 phoneRes;
            // UInt64.TryParse without a style argument uses the integer style of the current
            // culture. That style also accepts surrounding white space and a leading positive
            // sign, so " 123" and "+123" both count as numbers here. Leading zeros parse too, and
            // any value above 18446744073709551615 fails.
            if (UInt64.TryParse(aUserName, out phoneRes))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the name sent as AppUser. The dial code is removed only when the input began with
        /// "+" or "00" and the digits that remain start with that code. Example: "+44123" with code
        /// "44" gives "123". Input without a prefix is returned unchanged.
        /// </summary>
        private String getPhoneFormattedUsername(String aUsername, String aCC)
        {
            // A null aUsername throws NullReferenceException at the first IndexOf call. An empty
            // string fails every check and comes back as "".
            String res = aUsername;

            // Records whether the input was written in international form. Only this flag allows
            // the dial code to be stripped further down, so "44123" typed without a prefix is
            // returned unchanged even though it starts with the code.
            bool write_plus = false;
            // TrimStart removes every leading '0', not just two. So "0044123" and "+0044123" both
            // become "44123" before the code check.
            if (res.IndexOf("+") == 0 || res.IndexOf("00") == 0 )
            {
                write_plus = true;
                res = res.TrimStart( new Char[] { '+' } );
                // A lone "+", "00" or an input made only of zeros trims to "". That then fails
                // CheckIsNumber and is returned as "".
                res = res.TrimStart( new Char[] { '0' } );
            }

            // Input with non-digits, or with more digits than UInt64 holds, keeps the prefix
            // stripped but keeps its dial code too.
            if (CheckIsNumber(res))
            {
                // The lookup runs only for numeric input, so getCCIso is not called for names that
                // contain letters, such as plain account names.
                String aCCIso = mCountMan.getCCIso(aCC);
                if (write_plus && !String.IsNullOrEmpty(aCCIso))
                {
                    // Only one leading copy of the code is removed. Example: "+4444123" with code
                    // "44" trims to "4444123" and is cut to "44123". "+33123" with code "44" does
                    // not start with the code, so it stays "33123".
                    if (res.IndexOf(aCCIso) == 0)
                    {
                        res = res.Substring(aCCIso.Length);
                    }
                }
            }

            return res;            
        }

        /// <summary>
        /// Builds the number in international form without "+". A bare national number gets the
        /// dial code prepended, and a number that had "+" or "00" is kept as written after
        /// stripping. Example: "123" with code "44" gives "44123", and "+44123" also gives "44123".
        /// </summary>
        private String getPhoneFormattedDisplayname(String aUsername, String aCC)
        {
            // Uses the same prefix handling as getPhoneFormattedUsername but the opposite rule:
            // the code is added only when no "+" or "00" prefix was present.
            String res = aUsername;

            bool write_plus = false;
            if (res.IndexOf("+") == 0 || res.IndexOf("00") == 0)
            {
                write_plus = true;
                res = res.TrimStart(new Char[] { '+' });
                res = res.TrimStart(new Char[] { '0' });
            }

            if (CheckIsNumber(res))
            {
                String aCCIso = mCountMan.getCCIso(aCC);
                // A prefixed number is taken to carry its own code and is not checked against
                // aCCIso, so "+33123" with code "44" stays "33123". An empty code leaves a bare
                // number unchanged, so "123" stays "123". A non-numeric name such as "alice" skips
                // this block.
                if (!write_plus && !String.IsNullOrEmpty(aCCIso))
                {
                    // Bare numbers always get the code prepended, even when their digits already
                    // begin with it. Example: "44123" with code "44" gives "4444123".
                    res = aCCIso + res;
                }
            }

            return res;
        }

        /// <summary>
        /// Starts the password login chain. The first authorize identifies the user by DisplayName,
        /// the full international number for phone-style names, with the typed password.
        /// </summary>
        public void login(String userName, String userPassword, bool userPasswordRem, bool userAutologin, String countryIso)
        {
            // A fresh UserDef replaces the earlier attempt's object. A callback from an older
            // chain that arrives after this line reads and fills the new user instead.
            currentUser = new UserDef();
            // The same input is kept in two forms: AppUser without the dial code and DisplayName
            // with it. Example: typed "+44123" with code "44" stores AppUser "123" and DisplayName
            // "44123". AppUser is not sent in any request of this chain and is only saved with the
            // user at the end.
            currentUser.AppUser = getPhoneFormattedUsername(userName, countryIso);
            currentUser.DisplayName = getPhoneFormattedDisplayname(userName, countryIso);

            // The typed password stays in AppPassword because resBalancing sends it again in the
            // final authorize. The remember flag takes effect only once the user is saved.
            currentUser.AppPassword = userPassword;
            currentUser.AppPasswordRem = userPasswordRem;
            currentUser.CountryIso = countryIso;

            // The CountryIso setter already sets mCountMan.CurrISO, so the line after it writes
            // the same value again.
            CountryIso = countryIso;

            mCountMan.CurrISO = countryIso;
            if (userAutologin)
            {
                // The raw typed name is kept for autologin, not the formatted AppUser. An empty
                // string clears autologin once the final step succeeds.
                currentAutologin = userName;
            }
            else
            {
                currentAutologin = "";
            }

            // In-progress layout: progress indicator on, no error, success or support elements, a
            // title and no result line or button. Its timeout is 0, while result views use 3000.
            ShowProgressView
                    (
                    true,
                    false,
                    false,
                    ((string)mWindModel.Application.TryFindResource("LoginFormProgressSigningIn")),
                    false,
                    "",
                    "",
                    0
                );

            // Nothing after this line runs for the chain. Everything that follows happens in
            // resFirstAuthorize and the callbacks it starts.
            mWebApi.WebApiAuthorize(resFirstAuthorize, "", currentUser.DisplayName, userPassword);
        }

        public void LogOut()
        {
            // Only the PelneDex logout runs. currentUser, currentAutologin and the web API
            // credentials are left as they were until the next login or loginBySip overwrites
            // them.
            mRennoZa.LogoutCurrentUser();
        }

        //---

        public void registerRequestCallback(String newCountryCode, String newPhoneNumber, String newEmail)
        {
            // Uses WebApiRegisterByPhone like registerUserByPhone. On this side the two requests
            // differ only in the trailing true here, against false there, and in the callback they
            // name.
            ShowProgressView
                    (
                        true,
                        false,
                        false,
                        ((string)mWindModel.Application.TryFindResource("LoginFormProgressRequestingCallback")),
                        false,
                        "",
                        "",
                        0
                    );

            mWebApi.WebApiRegisterByPhone(resRequestCallback, newCountryCode, newPhoneNumber, newEmail, true);
        }

        /// <summary>
        /// Web API callbacks come back off the UI thread. Dispatcher.Invoke marshals the view-model
        /// updates onto the main window's thread and blocks the caller until they finish.
        /// </summary>
        public void resRequestCallback(WebApiResWrapper<CTauthorize> wpd)
        {
            mWindModel.MainWindow.Dispatcher.Invoke(
            new Action(() =>
            {
                // 202 is the only success code for a callback request. 403 gets its own
                // too-many-tries message, and every other code gets the generic error.
                if (wpd.ResCode == 202)
                {
                    // Success layout: success title, the message line, an OK button, no support
                    // link and a 3000 timeout. No navigation follows, so the user stays on the
                    // current view.
                    ShowProgressView
                            (
                                false,
                                false,
                                true,
                                "",
                                false,
                                ((string)mWindModel.Application.TryFindResource("LoginFormProgressCallbackRequestSent")),
                                ((string)mWindModel.Application.TryFindResource("StringOK")),
                                3000
                            );
                }
                else
                {
                    switch (wpd.ResCode)
                    {
                        case 403:
                            // Error layout used by every failure in this class: error title,
                            // contact-support link, message line, a Try again button and a 3000
                            // timeout.
                            ShowProgressView
                                    (
                                        false,
                                        true,
                                        false,
                                        "",
                                        true,
                                        ((string)mWindModel.Application.TryFindResource("LoginFormErrorToManyTriesSendingSMS")),
                                        ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                                        3000
                                    );
                            break;
                        default:
                            ShowProgressView
                                    (
                                        false,
                                        true,
                                        false,
                                        "",
                                        true,
                                        ((string)mWindModel.Application.TryFindResource("LoginFormProgressCallbackRequestError")),
                                        ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                                        3000
                                    );
                            break;
                    }
                }
            }));
        }

        /// <summary>
        /// The country ISO is stored before the request so resRegisterByPhone can pass it on to the
        /// login view.
        /// </summary>
        public void registerUserByPhone(String newCountryCode, String newPhoneNumber, String newEmail, String newCountryIso)
        {
            ShowProgressView
                    (
                        true,
                        false,
                        false,
                        ((string)mWindModel.Application.TryFindResource("LoginFormProgressRegistering")),
                        false,
                        "",
                        "",
                        0
                    );

            CountryIso = newCountryIso;

            // The response handler builds the next view's values from the request attributes
            // carried in its wrapper rather than from these parameters. The trailing false marks
            // this as a registration, not a callback request.
            mWebApi.WebApiRegisterByPhone(resRegisterByPhone, newCountryCode, newPhoneNumber, newEmail, false);
        }

        /// <summary>
        /// 200 means the number is registered and the calling credentials came back: the login view
        /// opens with them prefilled. 201 means a code was sent: the confirm view opens. Other
        /// codes show an error and leave the view as it is.
        /// </summary>
        public void resRegisterByPhone(WebApiResWrapper<CTauthorize> wpd)
        {
            mWindModel.MainWindow.Dispatcher.Invoke(
            new Action(() =>
            {
                if (wpd.ResCode == 200)
                {
                    ShowProgressView
                            (
                                false,
                                false,
                                true,
                                "",
                                false,
                                ((string)mWindModel.Application.TryFindResource("LoginFormNumberRegistered")),
                                ((string)mWindModel.Application.TryFindResource("StringOK")),
                                3000
                            );

                    // SIPLOGIN and SIPPASSWORD come from the l and p fields of the response.
                    // COUNTRYISO is the value registerUserByPhone stored and is added even when
                    // empty, unlike in resRegister, which skips an empty one.
                    UriQuery uriQuery = new UriQuery();
                    uriQuery.Add("SIPLOGIN", wpd.ResData.l);
                    uriQuery.Add("SIPPASSWORD", wpd.ResData.p);
                    uriQuery.Add("COUNTRYISO", CountryIso);
                    // The request's own "data" attributes carry the country code and number. The
                    // phone number is reformatted into its international form before it is passed
                    // to the login view.
                    if (wpd.ReqAtt.ContainsKey("data"))
                    {
                        Object reqdata = wpd.ReqAtt["data"];
                        if (reqdata is Dictionary<String, String>)
                        {
                            Dictionary<String, String> requestData = reqdata as Dictionary<String, String>;
                            // Both keys must be present. With only one of them, neither value is
                            // added, whereas the 201 branch below adds whichever keys exist.
                            if (requestData.ContainsKey("COUNTRYCODE") && requestData.ContainsKey("PHONENUMBER"))
                            {
                                String newCC = "";
                                String newPhoneNumber = "";

                                    newPhoneNumber = requestData["PHONENUMBER"];

                                        newCC = requestData["COUNTRYCODE"];

                                        // Turns the requested number into international form using
                                        // the request's COUNTRYCODE. Example: PHONENUMBER
                                        // "5551234" with a code that resolves to "44" becomes
                                        // "445551234". A number starting with "+" or "00" only
                                        // loses that prefix, and COUNTRYCODE itself is added
                                        // unchanged.
                                        newPhoneNumber = getPhoneFormattedDisplayname(newPhoneNumber, newCC);

                                    uriQuery.Add("COUNTRYCODE", requestData["COUNTRYCODE"]);
                                    uriQuery.Add("PHONENUMBER", newPhoneNumber);
                            }
                        }
                        // Both paths open the same view. A ReqAtt without "data" only means the
                        // query lacks COUNTRYCODE and PHONENUMBER, while SIPLOGIN, SIPPASSWORD and
                        // COUNTRYISO are still passed.
                        mRegMan.RequestNavigate("RegionLoginFormBaseView", new Uri("LoginLoginViewBasic" + uriQuery, UriKind.Relative));
                    }
                    else
                    {
                        mRegMan.RequestNavigate("RegionLoginFormBaseView", new Uri("LoginLoginViewBasic" + uriQuery, UriKind.Relative));
                    }
                }
                else
                    if (wpd.ResCode == 201)
                    {
                        // The code-sent notice is shown, and the confirm view opens with the raw
                        // request values. PHONENUMBER is not reformatted on this path and no
                        // COUNTRYISO is added.
                        ShowProgressView
                                (
                                    false,
                                    false,
                                    true,
                                    "",
                                    false,
                                    ((string)mWindModel.Application.TryFindResource("LoginFormCodeSend")),
                                    ((string)mWindModel.Application.TryFindResource("StringOK")),
                                    3000
                                );
                        UriQuery uriQuery = new UriQuery();
                        if (wpd.ReqAtt.ContainsKey("data"))
                        {
                            Object reqdata = wpd.ReqAtt["data"];
                            if (reqdata is Dictionary<String, String>)
                            {
                                Dictionary<String, String> requestData = reqdata as Dictionary<String, String>;
                                if (requestData.ContainsKey("COUNTRYCODE"))
                                {
                                    uriQuery.Add("COUNTRYCODE", requestData["COUNTRYCODE"]);
                                }
                                if (requestData.ContainsKey("PHONENUMBER"))
                                {
                                    uriQuery.Add("PHONENUMBER", requestData["PHONENUMBER"]);
                                }
                                if (requestData.ContainsKey("EMAIL"))
                                {
                                    uriQuery.Add("EMAIL", requestData["EMAIL"]);
                                }
                            }
                        }
                        // Only the keys found in the request data go into the query. With no
                        // "data" attribute the confirm view opens with an empty query.
                        mRegMan.RequestNavigate("RegionLoginFormBaseView", new Uri("LoginConfirmByPhoneViewBasic" + uriQuery, UriKind.Relative));
                    }
                    else
                        switch (wpd.ResCode)
                        {
                            // Each code here maps to one resource. A code that is not listed falls
                            // to the generic create-account message, so a new server code needs
                            // its own case to get a specific message.
                            case 402:
                                ShowProgressView
                                        (
                                            false,
                                            true,
                                            false,
                                            "",
                                            true,
                                            ((string)mWindModel.Application.TryFindResource("LoginFormErrorInvalidPhoneNumber")),
                                            ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                                            3000
                                        );
                                break;
                            case 403:
                                ShowProgressView
                                        (
                                            false,
                                            true,
                                            false,
                                            "",
                                            true,
                                            ((string)mWindModel.Application.TryFindResource("LoginFormErrorToManyTriesSendingSMS")),
                                            ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                                            3000
                                        );
                                break;
                            case 414:
                                ShowProgressView
                                        (
                                            false,
                                            true,
                                            false,
                                            "",
                                            true,
                                            ((string)mWindModel.Application.TryFindResource("LoginFormErrorErrorSendingSMS")),
                                            ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                                            3000
                                        );
                                break;
                            default:
                                ShowProgressView
                                        (
                                            false,
                                            true,
                                            false,
                                            "",
                                            true,
                                            ((string)mWindModel.Application.TryFindResource("LoginFormErrorErrorCreatingAccount")),
                                            ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                                            3000
                                        );
                                break;
                        }
            }));
        }

        public void confirmUserByPhone(String newCountryCode, String newPhoneNumber, String newConfirmationCode, String newEmail)
        {
            ShowProgressView
                    (
                        true,
                        false,
                        false,
                        ((string)mWindModel.Application.TryFindResource("LoginFormProgressRegistering")),
                        false,
                        "",
                        "",
                        0
                    );

            // Reuses the registering progress text. The result comes back to resConfirmByPhone,
            // which on success opens the login view rather than showing a message.
            mWebApi.WebApiConfirmByPhone(resConfirmByPhone, newCountryCode, newPhoneNumber, newConfirmationCode, newEmail);
        }

        /// <summary>
        /// On 200 the issued credentials are also set on the web API before navigating, so later
        /// calls use the new account.
        /// </summary>
        protected void resConfirmByPhone(WebApiResWrapper<CTauthorize> wpd)
        {
            mWindModel.MainWindow.Dispatcher.Invoke(
            new Action(() =>
            {
                if (wpd.ResCode == 200)
                {
                    mWebApi.WebApiUser = wpd.ResData.l;
                    mWebApi.WebApiPassword = wpd.ResData.p;
                    // Builds the same query as the 200 branch of resRegisterByPhone, except that
                    // PHONENUMBER is copied unformatted and each of COUNTRYCODE and PHONENUMBER is
                    // added on its own.
                    UriQuery uriQuery = new UriQuery();
                    uriQuery.Add("SIPLOGIN", wpd.ResData.l);
                    uriQuery.Add("SIPPASSWORD", wpd.ResData.p);
                    uriQuery.Add("COUNTRYISO", CountryIso);
                    if (wpd.ReqAtt.ContainsKey("data"))
                    {
                        Object reqdata = wpd.ReqAtt["data"];
                        if (reqdata is Dictionary<String, String>)
                        {
                            Dictionary<String, String> requestData = reqdata as Dictionary<String, String>;
                            if (requestData.ContainsKey("COUNTRYCODE"))
                            {
                                uriQuery.Add("COUNTRYCODE", requestData["COUNTRYCODE"]);
                            }
                            if (requestData.ContainsKey("PHONENUMBER"))
                            {
                                uriQuery.Add("PHONENUMBER", requestData["PHONENUMBER"]);
                            }
                        }
                        mRegMan.RequestNavigate("RegionLoginFormBaseView", new Uri("LoginLoginViewBasic" + uriQuery, UriKind.Relative));
                    }
                    else
                    {
                        mRegMan.RequestNavigate("RegionLoginFormBaseView", new Uri("LoginLoginViewBasic" + uriQuery, UriKind.Relative));
                    }
                }
                else
                    switch (wpd.ResCode)
                    {
                        // This switch adds 401, 405 and 412 to the codes resRegisterByPhone
                        // handles and leaves out 403 and 414. Here those two fall to the generic
                        // create-account message.
                        case 401:
                            ShowProgressView
                                    (
                                        false,
                                        true,
                                        false,
                                        "",
                                        true,
                                        ((string)mWindModel.Application.TryFindResource("LoginFormErrorInvalidPassword")),
                                        ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                                        3000
                                    );
                            break;
                        case 402:
                            ShowProgressView
                                    (
                                        false,
                                        true,
                                        false,
                                        "",
                                        true,
                                        ((string)mWindModel.Application.TryFindResource("LoginFormErrorInvalidPhoneNumber")),
                                        ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                                        3000
                                    );
                            break;
                        case 405:
                            ShowProgressView
                                    (
                                        false,
                                        true,
                                        false,
                                        "",
                                        true,
                                        ((string)mWindModel.Application.TryFindResource("LoginFormErrorInvalidCode")),
                                        ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                                        3000
                                    );
                            break;
                        case 412:
                            ShowProgressView
                                    (
                                        false,
                                        true,
                                        false,
                                        "",
                                        true,
                                        ((string)mWindModel.Application.TryFindResource("ToManyTriesSendingCode")),
                                        ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                                        3000
                                    );
                            break;
                        default:
                            ShowProgressView
                                    (
                                        false,
                                        true,
                                        false,
                                        "",
                                        true,
                                        ((string)mWindModel.Application.TryFindResource("LoginFormErrorErrorCreatingAccount")),
                                        ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                                        3000
                                    );
                            break;
                    }
            }));
        }

        /// <summary>
        /// Only 437 has its own message. Success always opens the login view with an empty query.
        /// </summary>
        protected void resChangePassword(WebApiResWrapper<String> wpd)
        {
            mWindModel.MainWindow.Dispatcher.Invoke(
            new Action(() =>
            {
                if (wpd.ResCode == 200)
                {
                    // The success text reuses the LoginFormAccountRegistered resource, the same
                    // one resRegister shows. The login view then opens with nothing prefilled.
                    ShowProgressView
                            (
                                false,
                                false,
                                true,
                                "",
                                false,
                                ((string)mWindModel.Application.TryFindResource("LoginFormAccountRegistered")),
                                ((string)mWindModel.Application.TryFindResource("StringOK")),
                                3000
                            );

                    UriQuery uriQuery = new UriQuery();
                    mRegMan.RequestNavigate("RegionLoginFormBaseView", new Uri("LoginLoginViewBasic" + uriQuery, UriKind.Relative));
                }
                else
                    switch (wpd.ResCode)
                    {
                        // Only 437 gets its own resource. Every other non-200 code, with no
                        // exception, gets the generic create-account message.
                        case 437:
                            ShowProgressView
                                    (
                                        false,
                                        true,
                                        false,
                                        "",
                                        true,
                                        ((string)mWindModel.Application.TryFindResource("LoginFormErrorPasswordExists")),
                                        ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                                        3000
                                    );
                            break;
                        default:
                            ShowProgressView
                                    (
                                        false,
                                        true,
                                        false,
                                        "",
                                        true,
                                        ((string)mWindModel.Application.TryFindResource("LoginFormErrorErrorCreatingAccount")),
                                        ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                                        3000
                                    );
                            break;
                    }
            }));
        }

        //---

        public void registerUser(String newUseName, String newEmail, String newPassword)
        {
            ShowProgressView
                    (
                        true,
                        false,
                        false,
                        ((string)mWindModel.Application.TryFindResource("LoginFormProgressRegistering")),
                        false,
                        "",
                        "",
                        0
                    );

            // The argument order differs from this method's own: the password goes before the
            // email in the web API call.
            mWebApi.WebApiRegister(resRegister, newUseName, newPassword, newEmail);
        }

        /// <summary>
        /// For this call 201, not 200, means success. The login view is prefilled from the
        /// request's LOGIN and PASSWORD data, and COUNTRYISO is added only when one is set.
        /// </summary>
        public void resRegister(WebApiResWrapper<int> wpd)
        {
            mWindModel.MainWindow.Dispatcher.Invoke(
            new Action(() =>
            {
                // For this request 201 is the only success code. A 200 response falls through to
                // the default case below and shows the generic create-account error.
                if (wpd.ResCode == 201)
                {
                    ShowProgressView
                            (
                                false,
                                false,
                                true,
                                "",
                                false,
                                ((string)mWindModel.Application.TryFindResource("LoginFormAccountRegistered")),
                                ((string)mWindModel.Application.TryFindResource("StringOK")),
                                3000
                            );

                    // LOGIN and PASSWORD are copied from the request attributes, so the login view
                    // receives the password the user just chose for the new account.
                    UriQuery uriQuery = new UriQuery();
                    if (wpd.ReqAtt.ContainsKey("data"))
                    {
                        Object reqdata = wpd.ReqAtt["data"];
                        if (reqdata is Dictionary<String, String>)
                        {
                            Dictionary<String, String> requestData = reqdata as Dictionary<String, String>;
                            if (requestData.ContainsKey("LOGIN"))
                            {
                                uriQuery.Add("LOGIN", requestData["LOGIN"]);
                            }
                            if (requestData.ContainsKey("PASSWORD"))
                            {
                                uriQuery.Add("PASSWORD", requestData["PASSWORD"]);
                            }
                        }


                    }
                    // COUNTRYISO is whatever an earlier login, loginBySip or registerUserByPhone
                    // left in CountryIso. registerUser does not set it itself.
                    if (!String.IsNullOrEmpty(CountryIso))
                    {
                        uriQuery.Add("COUNTRYISO", CountryIso);
                    }
                    mRegMan.RequestNavigate("RegionLoginFormBaseView", new Uri("LoginLoginViewBasic" + uriQuery, UriKind.Relative));
                }
                else
                    switch (wpd.ResCode)
                    {
                        // 401, 408, 409 and 410 each map to a specific resource. Any other code,
                        // including 200, gets the generic create-account error.
                        case 401:
                            ShowProgressView
                                    (
                                        false,
                                        true,
                                        false,
                                        "",
                                        true,
                                        ((string)mWindModel.Application.TryFindResource("LoginFormErrorInvalidPassword")),
                                        ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                                        3000
                                    );
                            break;
                        case 408:
                            ShowProgressView
                                    (
                                        false,
                                        true,
                                        false,
                                        "",
                                        true,
                                        ((string)mWindModel.Application.TryFindResource("LoginFormErrorUsernameAlreadyExists")),
                                        ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                                        3000
                                    );
                            break;
                        case 409:
                            ShowProgressView
                                    (
                                        false,
                                        true,
                                        false,
                                        "",
                                        true,
                                        ((string)mWindModel.Application.TryFindResource("LoginFormErrorEmailAlreadyExists")),
                                        ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                                        3000
                                    );
                            break;
                        case 410:
                            ShowProgressView
                                    (
                                        false,
                                        true,
                                        false,
                                        "",
                                        true,
                                        ((string)mWindModel.Application.TryFindResource("LoginFormErrorInvalidEmail")),
                                        ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                                        3000
                                    );
                            break;
                        default:
                            ShowProgressView
                                    (
                                        false,
                                        true,
                                        false,
                                        "",
                                        true,
                                        ((string)mWindModel.Application.TryFindResource("LoginFormErrorErrorCreatingAccount")),
                                        ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                                        3000
                                    );
                            break;
                    }
            }));
        }


        //---------------------------------------------------------------------
        #endregion

        //---------------------------------------------------------------------
        #region Login progress view
        //---------------------------------------------------------------------

        public void HideProgressView()
        {
            // Only the shadow is hidden. The progress model's flags and texts keep their last
            // values until the next ShowProgressView overwrites them all.
            mLoginShelModel.ShadowVisible = false;            
        }

        /// <summary>
        /// Shows the overlay shadow and configures the progress panel. Title, result line and
        /// action button are each shown only when their text is non-empty, so "" hides them. The
        /// timeout is passed through as given: 3000 for result views and 0 for in-progress views.
        /// </summary>
        public void ShowProgressView(bool progressVis, bool errorVis, bool successVis, String titleContent, bool supportVis, String lineContent, String actionContent, int timeout)
        {
            // The shadow is turned on first in every call, so any result view brings the overlay
            // back even after HideProgressView hid it.
            mLoginShelModel.ShadowVisible = true;

            mProgressModel.ProgressVisible = progressVis;
            mProgressModel.TitleErrorVisible = errorVis;
            mProgressModel.TitleSuccessVisible = successVis;
            mProgressModel.TitleMainContent = titleContent;
            // If a resource lookup yields null, the cast keeps null and this visibility test
            // treats it as empty. That hides the element instead of showing a blank label. The
            // result line and action button work the same way.
            mProgressModel.TitleMainVisible = !String.IsNullOrEmpty(titleContent);

            // supportVis is passed independently of errorVis, though every error layout in this
            // class sets both to true.
            mProgressModel.ContactSupportVisible = supportVis;

            mProgressModel.ResultLineContent = lineContent;
            mProgressModel.ResultLineVisible = !String.IsNullOrEmpty(lineContent);

            mProgressModel.ActionButtonContent = actionContent;
            mProgressModel.ActionButtonVisible = !String.IsNullOrEmpty(actionContent);

            mProgressModel.Timeout = timeout;
        }

        public void switchToLoginList()
        {
        }

        //---------------------------------------------------------------------
        #endregion

        #endregion

        #region XXX
        //---------------------------------------------------------------------

        private void ShowAuthorizeError(int resCode)
        {
            // Shared by resFirstAuthorize and resFinalAuthorize, so both authorize steps map codes
            // the same way. 406, 445 and 451 each have their own resource. Every other code,
            // including 0 or a negative value, gets LoginFormErrorSigningIn.
            switch (resCode)
            {
                case 406:   ///User not exists
                    ShowProgressView
                            (
                                false,
                                true,
                                false,
                                "",
                                true,
                                ((string)mWindModel.Application.TryFindResource("LoginFormErrorWrongUsername")),
                                ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                                3000
                            );
                    break;
                case 445:   ///Account has not been activated
                    ShowProgressView
                            (
                                false,
                                true,
                                false,
                                "",
                                true,
                                ((string)mWindModel.Application.TryFindResource("LoginFormErrorAccountNotActivated")),
                                ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                                3000
                            );
                    break;
                case 451:   ///To many devices already registered
                    ShowProgressView
                            (
                                false,
                                true,
                                false,
                                "",
                                true,
                                ((string)mWindModel.Application.TryFindResource("LoginFormErrorToManyDevices")),
                                ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                                3000
                            );
                    break;
                default:
                    ShowProgressView
                            (
                                false,
                                true,
                                false,
                                "",
                                true,
                                ((string)mWindModel.Application.TryFindResource("LoginFormErrorSigningIn")),
                                ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                                3000
                            );
                    break;
            }
        }

        /// <summary>
        /// First step of the password login chain: authorize, then hello, then balancing, then a
        /// final authorize. Each step starts the next from its callback, and any non-200 code shows
        /// an error and ends the chain with no further request.
        /// </summary>
        public void resFirstAuthorize(WebApiResWrapper<CTauthorize> wpd)
        {
            // Writes only the response code to the console. Nothing else from the response is
            // logged.
            Console.WriteLine("resFirstAuthorize ResCode:" + wpd.ResCode);
            if (wpd.ResCode != 200)
            {
                // On failure the chain stops here. currentUser keeps this attempt's values, and
                // the progress panel switches to the error layout.
                ShowAuthorizeError(wpd.ResCode);
                return;
            }

            CTauthorize tmpCTA = wpd.ResData;
            // A null currentUser means login has not run, so the chain stops quietly with no error
            // view and the progress view stays as it was.
            if (currentUser == null)
            {
                return;
            }
            // The l and p fields of the response become the calling credentials. Hello, balancing
            // and the final authorize all use these instead of the typed password.
            currentUser.UserName = tmpCTA.l;
            currentUser.Password = tmpCTA.p;

            // The web API is switched to the new credentials before WebApiHello, so hello and the
            // later calls authenticate as this user.
            mWebApi.WebApiUser = tmpCTA.l;
            mWebApi.WebApiPassword = tmpCTA.p;
              
            // Hello is addressed with the server-issued name l, not the typed one, and its result
            // arrives at resHello.
            mWebApi.WebApiHello(resHello, tmpCTA.l);
        }

        /// <summary>
        /// Hello and balancing failures ignore the code and always show the generic signing-in
        /// error.
        /// </summary>
        public void resHello(WebApiResWrapper<HData> wpd)
        {
            Console.WriteLine("resHello ResCode:" + wpd.ResCode);
            if (wpd.ResCode != 200)
            {
                ShowProgressView
                        (
                            false,
                            true,
                            false,
                            "",
                            true,
                            ((string)mWindModel.Application.TryFindResource("LoginFormErrorSigningIn")),
                            ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                            3000
                        );
                return;
            }

            // The server-issued name is passed twice, as both arguments before the password.
            mWebApi.WebApiBalancing(resBalancing, currentUser.UserName, currentUser.UserName, currentUser.Password);
        }

        /// <summary>
        /// Third step of the password chain. On 200, updateBalancing runs before the final
        /// authorize is sent, so PelneDex already holds the balancing data even if that last step
        /// then fails.
        /// </summary>
        public void resBalancing(WebApiResWrapper<BServers> wpd)
        {
            Console.WriteLine("resBalancing ResCode:" + wpd.ResCode);
            if (wpd.ResCode != 200)
            {
                ShowProgressView
                        (
                            false,
                            true,
                            false,
                            "",
                            true,
                            ((string)mWindModel.Application.TryFindResource("LoginFormErrorSigningIn")),
                            ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                            3000
                        );
                return;
            }
            BServers newBserver = wpd.ResData;

            mRennoZa.updateBalancing(newBserver);

            // The final authorize sends the server-issued UserName, while the first one in login
            // sends an empty string here. Only after this one returns 200 is the user stored and
            // the phone logged in.
            mWebApi.WebApiAuthorize(resFinalAuthorize, currentUser.UserName, currentUser.DisplayName, currentUser.AppPassword);
        }

        /// <summary>
        /// Success sets the current user and the autologin name before SetUserData and
        /// LoginCurrentUser, so both already hold this user when calling starts.
        /// </summary>
        public void resFinalAuthorize(WebApiResWrapper<CTauthorize> wpd)
        {
            Console.WriteLine("resFinalAuthorize ResCode:" + wpd.ResCode);
            // ShowAuthorizeError is used here, so a final-step failure gets the same code-specific
            // messages as the first authorize rather than the generic text that hello and
            // balancing show.
            if (wpd.ResCode != 200)
            {
                ShowAuthorizeError(wpd.ResCode);
                return;
            }

            // setCurrentUser and SetUserData receive the same UserDef reference. Both therefore
            // see this attempt's AppUser, DisplayName, server-issued UserName and Password, and
            // AppPassword.
            mUsersManager.setCurrentUser(currentUser);
            mUsersManager.setAutologin(currentAutologin);
            mUserManager.SetUserData(currentUser);

            mRennoZa.LoginCurrentUser();
        }

                #region Sip logging

        /// <summary>
        /// Login with saved or just-issued calling credentials. It skips both authorize steps and
        /// runs only hello and balancing. Empty credentials are looked up from the stored app data
        /// for userName; non-empty ones overwrite the stored values.
        /// </summary>
        public void loginBySip(
            String userSipName, 
            String userSipPassword,
            String userName, 
            bool userPasswordRem, 
            bool userAutologin, 
            String countryIso)
        {
            // This error view does not return. Execution goes on, shows the signing-in view over
            // it and still sends the hello request.
            if (String.IsNullOrEmpty(userName))
            {
                ShowProgressView
                        (
                            false,
                            true,
                            false,
                            "",
                            true,
                            ((string)mWindModel.Application.TryFindResource("LoginFormErrorSigningIn")),
                            ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                            3000
                         );
            }

            // Credentials come from one source only. If either is missing, both are reloaded from
            // the saved app data, so a passed name with an empty password discards the passed
            // name.
            if (String.IsNullOrEmpty(userSipName) || String.IsNullOrEmpty(userSipPassword))
            {
                userSipName = mUsersManager.GetAppDataField( userName, "SipLogin");
                userSipPassword = mUsersManager.GetAppDataField(userName, "SipPassword");
            }
            else
            {
                // Non-empty values are written back under userName before any request goes out, so
                // they stay saved even if hello or balancing later fails.
                mUsersManager.UpdateAppDataField( userName, "SipLogin", userSipName);
                mUsersManager.UpdateAppDataField( userName, "SipPassword", userSipPassword);
            }

            // Like the check above, this shows the error and carries on, so a request goes out
            // even with empty credentials.
            if (String.IsNullOrEmpty(userSipName) || String.IsNullOrEmpty(userSipPassword))
            {
                ShowProgressView
                        (
                            false,
                            true,
                            false,
                            "",
                            true,
                            ((string)mWindModel.Application.TryFindResource("LoginFormErrorSigningIn")),
                            ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                            3000
                         );
            }

            // Set before DisplayName is built because getCCIso further down reads mCountryIso. The
            // later assignments of the same value change nothing.
            CountryIso = countryIso;

            // A new UserDef for each call, as in login. AppPassword and every value from an
            // earlier attempt are therefore absent from this one.
            currentUser = new UserDef();

            currentUser.AppUser = userName;
            UInt64 phoneRes = 0;
            // A numeric user name gets the dial code for the current country prepended, for
            // example "5551234" with code "44" gives "445551234". Unlike
            // getPhoneFormattedDisplayname, a leading "+" or "00" is not stripped first, so such
            // names fail the parse and stay as typed.
            if (UInt64.TryParse(userName, out phoneRes))
            {
                // The default integer style of UInt64.TryParse accepts a leading "+" and leading
                // zeros. So "+445551234" and "00445551234" also land here and get the code
                // prepended to the name exactly as typed.
                currentUser.DisplayName = mCountMan.getCCIso(mCountryIso) + userName;
            }
            else
            {
                currentUser.DisplayName = userName;
            }
            // Unlike in the password chain, the calling credentials are known before any request.
            // UserName and Password are filled here instead of from an authorize response.
            currentUser.UserName = userSipName;
            currentUser.Password = userSipPassword;
            currentUser.AppPasswordRem = userPasswordRem;
            currentUser.CountryIso = countryIso;

            CountryIso = countryIso;

            mCountMan.CurrISO = countryIso;
            if (userAutologin)
            {
                // Same rule as in login: the raw userName, not DisplayName, is kept as the
                // autologin name.
                currentAutologin = userName;
            }
            else
            {
                currentAutologin = "";
            }

            ShowProgressView
                    (
                    true,
                    false,
                    false,
                    ((string)mWindModel.Application.TryFindResource("LoginFormProgressSigningIn")),
                    false,
                    "",
                    "",
                    0
                );

            // Credentials are switched before hello, as in resFirstAuthorize, so hello and
            // balancing both authenticate with them.
            mWebApi.WebApiUser = userSipName;
            mWebApi.WebApiPassword = userSipPassword;
              
            mWebApi.WebApiHello(resHelloByPhone, userSipName);
        }

        public void resHelloByPhone(WebApiResWrapper<HData> wpd)
        {
            // Logs under the same resHello label as the password chain, so console output does not
            // show which chain produced a line.
            Console.WriteLine("resHello ResCode:" + wpd.ResCode);
            if (wpd.ResCode != 200)
            {
                ShowProgressView
                        (
                            false,
                            true,
                            false,
                            "",
                            true,
                            ((string)mWindModel.Application.TryFindResource("LoginFormErrorSigningIn")),
                            ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                            3000
                        );
                return;
            }

            // Balancing is called exactly as in resHello. Only the callback differs, and that
            // keeps this chain from reaching the final authorize.
            mWebApi.WebApiBalancing(resBalancingByPhone, currentUser.UserName, currentUser.UserName, currentUser.Password);
        }

        /// <summary>
        /// Success here stores the user and starts calling with no final authorize step.
        /// currentUser.AppPassword is never set on this path.
        /// </summary>
        public void resBalancingByPhone(WebApiResWrapper<BServers> wpd)
        {
            // Logs under the resBalancing label, the same as the password chain.
            Console.WriteLine("resBalancing ResCode:" + wpd.ResCode);
            if (wpd.ResCode != 200)
            {
                ShowProgressView
                        (
                            false,
                            true,
                            false,
                            "",
                            true,
                            ((string)mWindModel.Application.TryFindResource("LoginFormErrorSigningIn")),
                            ((string)mWindModel.Application.TryFindResource("StringTryAgain")),
                            3000
                        );
                return;
            }
            BServers newBserver = wpd.ResData;

            mRennoZa.updateBalancing(newBserver);

            // The storing order matches resFinalAuthorize: setCurrentUser, setAutologin,
            // SetUserData, then LoginCurrentUser, all after updateBalancing.
            mUsersManager.setCurrentUser(currentUser);
            mUsersManager.setAutologin(currentAutologin);
            mUserManager.SetUserData(currentUser);

            mRennoZa.LoginCurrentUser();
        }

        #endregion

        //---------------------------------------------------------------------
        #endregion

        #region IUsersClient implementation

        public void userAdded(String userName)
        {
        }

        public void userRemoved(String userName)
        {
        }

        public void userUpdated(Object userDef)
        {
        }

        public void mainUserChanged(Object userDef)
        {
        }

        /// <summary>
        /// Runs every registered observer in list order. ClearUsersObserver is a public mutable
        /// field, so adding to it or removing from it while this loop runs throws
        /// InvalidOperationException.
        /// </summary>
        public void usersCleared()
        {
            foreach (Action obs in ClearUsersObserver)
            {
                obs();
            }
        }

        #endregion
        #region IUsersClient custom implementation

        /// <summary>
        /// Public and created at construction, so subscribers can add Actions before or after
        /// composition. usersCleared runs them in list order, and an exception thrown by one ends
        /// the loop before the later ones run.
        /// </summary>
        public List<Action> ClearUsersObserver = new List<Action>();

        #endregion
    }
}
