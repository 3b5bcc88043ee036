/*
 * Backs an account-creation form with a user name, an email, a password and a repeated password.
 * Each of these four setters stores its value, notifies, and reruns checkCreateEnabled. That
 * method recomputes every validity flag and enables creation only when all four pass. Create hands
 * the name, email and password to the injected LoginManager, and the repeated password serves only
 * validation.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;

namespace GarsaRo.Modules.Login
{
    [System.ComponentModel.Composition.Export()]
    public class LoginCreateModel : NotificationObject
    {
        private LoginManager mLoginMan;
        private String mUserName;
        private bool mUsernameValid;
        private String mUserEmail;
        private bool mEmailValid;
        /// <summary>
        /// Both passwords start as empty strings rather than null, and validation still treats
        /// empty as invalid.
        /// </summary>
        private String mPassword = "";
        private bool mPasswordValid;
        private String mPassword2 = "";
        private bool mPassword2Valid;
        private bool mCreateEnabled;

        public LoginCreateModel()
        {
        }

        [System.ComponentModel.Composition.Import()]
        public LoginManager LoginMan
        {
            get { return mLoginMan; }
            set { mLoginMan = value; }
        }

        public String UserName
        {
            get { return mUserName; }
            set { 
                mUserName = value; 
                RaisePropertyChanged(() => UserName);
                checkCreateEnabled();
            }
        }

        public bool UsernameValid
        {
            get { return mUsernameValid; }
            set
            {
                mUsernameValid = value;
                RaisePropertyChanged(() => UsernameValid);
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

        public String Password
        {
            get { return mPassword; }
            set {
                mPassword = value; 
                RaisePropertyChanged(() => Password);
                checkCreateEnabled();
            }
        }

        public bool PasswordValid
        {
            get { return mPasswordValid; }
            set
            {
                mPasswordValid = value;
                RaisePropertyChanged(() => PasswordValid);
            }
        }

        public String Password2
        {
            get { return mPassword2; }
            set { 
                mPassword2 = value; 
                RaisePropertyChanged(() => Password2);
                checkCreateEnabled();
            }
        }

        public bool Password2Valid
        {
            get { return mPassword2Valid; }
            set
            {
                mPassword2Valid = value;
                RaisePropertyChanged(() => Password2Valid);
            }
        }

        private void checkCreateEnabled()
        {
            // Needs 6 to 14 characters, a letter first, and otherwise only letters, digits, dots
            // or underscores in either case. For example, "ab.c_12" passes, "1abcdef" fails on its
            // first character, and "abc" fails on length. The length check runs before index 0 is
            // read.
            UsernameValid = !String.IsNullOrEmpty(mUserName) && mUserName.Length >= 6 && char.IsLetter(mUserName[0]) && mUserName.Length <= 14 && Regex.IsMatch(mUserName, "^[a-z0-9\\._]+$", RegexOptions.IgnoreCase);
            // Uses the same email rule as LoginCreateByPhoneModel.
            EmailValid = !String.IsNullOrEmpty(mUserEmail) && mUserEmail.Length >= 4 && Regex.IsMatch(mUserEmail, "^[_A-Za-z0-9-\\+]+(\\.[_A-Za-z0-9-]+)*@[A-Za-z0-9-]+(\\.[A-Za-z0-9]+)*(\\.[A-Za-z]{2,})$");
            // A password needs six characters, and the repeated one must equal the first.
            PasswordValid = !String.IsNullOrEmpty(mPassword) && mPassword.Length >= 6;
            // Because every setter reruns this check, editing Password also re-checks the repeat.
            // With "secret1" typed in both, changing the first to "secret2" clears Password2Valid.
            Password2Valid = !String.IsNullOrEmpty(mPassword2) && mPassword2.Length >= 6 && mPassword2 == mPassword;
            // Reads the field mPasswordValid, which holds the value just assigned through
            // PasswordValid.
            CreateEnabled = UsernameValid && EmailValid && mPasswordValid && Password2Valid;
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
        /// Create does not check CreateEnabled itself and sends whatever the fields currently hold.
        /// </summary>
        public void Create()
        {
            mLoginMan.registerUser(mUserName, mUserEmail, mPassword);
        }
    }
}
