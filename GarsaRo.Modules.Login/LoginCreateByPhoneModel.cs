/*
 * Backs a register-by-phone form whose phone number and email setters each rerun validation, which
 * updates PhoneNumberValid, EmailValid and CreateEnabled. Create normalises the number and passes
 * it, with the country code, email and country ISO, to the injected LoginManager. A number typed
 * with a leading '+' or "00" has those prefixes removed. Its country part is then cut off, either
 * by matching the current CountryIso text or by asking the injected ICountriesManager to detect
 * the country, and a detected country replaces the selected code and ISO.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Login
{
    [System.ComponentModel.Composition.Export()]
    public class LoginCreateByPhoneModel : NotificationObject
    {
        private LoginManager mLoginMan;
        public ICountriesManager mCountMan;

        private String mCountryCode;
        private String mCountryIso;
        private String mPhoneNumber;
        private bool mPhoneNumberValid;
        private String mUserEmail;
        private bool mEmailValid;
        private bool mCreateEnabled;

        public LoginCreateByPhoneModel()
        {
        }

        [System.ComponentModel.Composition.Import()]
        public LoginManager LoginMan
        {
            get { return mLoginMan; }
            set { mLoginMan = value; }
        }

        /// <summary>
        /// Create calls this to detect the country when the number does not start with the selected
        /// CountryIso.
        /// </summary>
        [System.ComponentModel.Composition.Import()]
        public ICountriesManager CountMan
        {
            get { return mCountMan; }
            set { mCountMan = value; }
        }

        public String CountryCode
        {
            get { return mCountryCode; }
            set
            {
                mCountryCode = value;
                RaisePropertyChanged(() => CountryCode);
            }
        }

        /// <summary>
        /// Unlike the other properties, setting CountryIso raises no change notification and does
        /// not rerun validation.
        /// </summary>
        public String CountryIso
        {
            get { return mCountryIso; }
            set
            {
                mCountryIso = value;
            }
        }

        public String PhoneNumber
        {
            get { return mPhoneNumber; }
            set
            {
                mPhoneNumber = value;
                RaisePropertyChanged(() => PhoneNumber);
                checkCreateEnabled();
            }
        }

        public bool PhoneNumberValid
        {
            get { return mPhoneNumberValid; }
            set
            {
                mPhoneNumberValid = value;
                RaisePropertyChanged(() => PhoneNumberValid);
            }
        }

        public String UserEmail
        {
            get { return mUserEmail; }
            set 
            { 
                mUserEmail = value;
                RaisePropertyChanged(() => UserEmail);
                checkCreateEnabled();
            }
        }

        public bool EmailValid
        {
            get { return mEmailValid; }
            set
            {
                mEmailValid = value;
                RaisePropertyChanged(() => EmailValid);
            }
        }

        private void checkCreateEnabled()
        {
            // Accepts 6 to 14 characters of any kind, counted on the raw input, so "+40 712"
            // counts its plus and space as part of its seven characters.
            PhoneNumberValid = !String.IsNullOrEmpty(mPhoneNumber) && mPhoneNumber.Length >= 6 && mPhoneNumber.Length <= 14;
            EmailValid = !String.IsNullOrEmpty(mUserEmail) && mUserEmail.Length >= 4 && Regex.IsMatch(mUserEmail, "^[_A-Za-z0-9-\\+]+(\\.[_A-Za-z0-9-]+)*@[A-Za-z0-9-]+(\\.[A-Za-z0-9]+)*(\\.[A-Za-z]{2,})$");
            // Set through the properties so that each flag raises its own notification.
            CreateEnabled = PhoneNumberValid && EmailValid;
        }

        public bool CreateEnabled
        {
            get { return mCreateEnabled; }
            set
            {
                mCreateEnabled = value;
                RaisePropertyChanged(() => CreateEnabled);
            }
        }

        /// <summary>
        /// Leading '+' and zero characters are stripped from the selected country code, so "+40"
        /// and "0040" both become "40". The number is reworked only when it starts with '+' or
        /// "00".
        /// </summary>
        public void Create()
        {
            // Clean Country CodeE
            var countryCode = mCountryCode.TrimStart('+').TrimStart('0');

            // Clean Phone number
            if (mPhoneNumber.IndexOf("+") == 0 || mPhoneNumber.IndexOf("00") == 0)
            {
                // TrimStart('0') removes every leading zero, not only the "00" prefix, so
                // "+0040712345678" becomes "40712345678".
                mPhoneNumber = mPhoneNumber.TrimStart('+').TrimStart('0');
                // CountryIso must be set when this branch runs, because IndexOf rejects a null
                // argument. A matching prefix is cut off and the selected country stays.
                if (mPhoneNumber.IndexOf(mCountryIso) == 0)
                {
                    mPhoneNumber = mPhoneNumber.Substring(mCountryIso.Length);
                }
                else
                {
                    // An empty or null detection result leaves the trimmed number and the selected
                    // country as they are.
                    var fIso = mCountMan.getIsoNo(mPhoneNumber);
                    if (!String.IsNullOrEmpty(fIso))
                    {
                        // The number loses as many leading characters as the returned code has.
                        // That code and the detected ISO then replace the user's selection for the
                        // registration call.
                        var ccIso = mCountMan.getCCIso(fIso);
                        mPhoneNumber = mPhoneNumber.Substring(ccIso.Length);
                        countryCode = ccIso;
                        mCountryIso = fIso;
                    }
                }
            }
  
            // mPhoneNumber was rewritten directly, so PhoneNumber now returns the cleaned number,
            // but no change notification was raised for it.
            mLoginMan.registerUserByPhone(countryCode, mPhoneNumber, mUserEmail, mCountryIso);
        }
    }
}
