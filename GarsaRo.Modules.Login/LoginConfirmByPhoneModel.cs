/*
 * Holds a confirm-by-phone form as bindable properties that raise change notifications, and passes
 * the data to the injected LoginManager. Only a change to ConfirmationCode recomputes
 * CreateEnabled. Confirm sends the country code, phone number, code and email, and RequestCallback
 * sends the same data without the code.
 */
using System;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Login
{
    /// <summary>
    /// Exported through MEF, so the container creates it and fills the LoginManager import before
    /// it is used.
    /// </summary>
    [System.ComponentModel.Composition.Export()]
    public class LoginConfirmByPhoneModel : NotificationObject
    {
        private LoginManager mLoginMan;
        private String mConfirmationCode;
        private String mCountryCode;
        private String mPhoneNumber;
        private String mUserEmail;
        private bool mCreateEnabled;

        public LoginConfirmByPhoneModel()
        {
        }

        /// <summary>
        /// Filled by MEF composition. Confirm and RequestCallback call through it, so composition
        /// must run before either is called.
        /// </summary>
        [System.ComponentModel.Composition.Import()]
        public LoginManager LoginMan
        {
            get { return mLoginMan; }
            set { mLoginMan = value; }
        }

        public String ConfirmationCode
        {
            get { return mConfirmationCode; }
            set
            {
                mConfirmationCode = value;
                RaisePropertyChanged(() => ConfirmationCode);
                checkCreateEnabled();
            }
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

        public String PhoneNumber
        {
            get { return mPhoneNumber; }
            set
            {
                mPhoneNumber = value;
                RaisePropertyChanged(() => PhoneNumber);
            }
        }

        public String UserEmail
        {
            get { return mUserEmail; }
            set
            {
                mUserEmail = value;
                RaisePropertyChanged(() => UserEmail);
            }
        }

        private void checkCreateEnabled()
        {
            // The two length checks together require exactly four characters: "1234" enables,
            // while "123" or "12345" does not. A null or empty code short-circuits before Length
            // is read.
            CreateEnabled = !String.IsNullOrEmpty(mConfirmationCode) && mConfirmationCode.Length >= 4 && mConfirmationCode.Length <= 4;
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

        public void Confirm()
        {
            mLoginMan.confirmUserByPhone(mCountryCode, mPhoneNumber, mConfirmationCode, mUserEmail);
        }

        public void RequestCallback()
        {
            mLoginMan.registerRequestCallback(mCountryCode, mPhoneNumber, mUserEmail);
        }
    }
}
