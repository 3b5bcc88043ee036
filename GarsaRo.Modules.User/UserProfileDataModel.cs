/*
 * Bindable profile record built fresh for each import. Most setters raise a change notification;
 * Avatar also keeps HasAvatar in step, Birthday derives BirthdayString, and GenderIndex derives
 * the Gender text from application resources. Those resources are found through the imported
 * WindowsModel, so it must be set before GenderIndex is assigned.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Media;
using Microsoft.Practices.Prism.ViewModel;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.User
{
    /// <summary>
    /// NonShared: every import receives its own instance.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared), Export]
    public class UserProfileDataModel : NotificationObject
    {
        private WindowsModel mWindModel;

        [Import]
        public WindowsModel WindModel
        {
            set { mWindModel = value; }
            get { return mWindModel; }
        }

        /// <summary>
        /// Raises no change notification, so bound views do not see later changes.
        /// </summary>
        private string mContactID = "";
        public string ContactID
        {
            set { mContactID = value; }
            get { return mContactID; }
        }

        private ImageSource mAvatar;
        public ImageSource Avatar
        {
            set
            {
                mAvatar = value;
                RaisePropertyChanged(() => Avatar);
                // HasAvatar is updated after the Avatar notification; a null image sets it to
                // false.
                HasAvatar = (mAvatar != null);
            }
            get { return mAvatar; }
        }

        private bool mHasAvatar;
        public bool HasAvatar
        {
            set
            {
                mHasAvatar = value;
                RaisePropertyChanged(() => HasAvatar);
            }
            get { return mHasAvatar; }
        }

        private string mCommentLine;
        public string CommentLine
        {
            set 
            { 
                mCommentLine = value;
                RaisePropertyChanged(()=>CommentLine);
            }
            get { return mCommentLine; }
        }

        private string mFirstName;
        public string FirstName
        {
            set 
            { 
                mFirstName = value;
                RaisePropertyChanged(()=>FirstName);
            }
            get { return mFirstName; }
        }

        private string mLastName;
        public string LastName
        {
            set 
            { 
                mLastName = value;
                RaisePropertyChanged(()=>LastName);
            }
            get { return mLastName; }
        }

        /// <summary>
        /// Starts as "" while most other text fields start as null.
        /// </summary>
        private string mCountryIso = "";
        public string CountryIso
        {
            set 
            { 
                mCountryIso = value;
                RaisePropertyChanged(()=>CountryIso);
            }
            get { return mCountryIso; }
        }

        private string mCountryCode = "";
        /// <summary>
        /// Like ContactID, changes raise no notification.
        /// </summary>
        public string CountryCode
        {
            set { mCountryCode = value; }
            get { return mCountryCode; }
        }

        private string mCountryName = "";
        public string CountryName
        {
            set 
            { 
                mCountryName = value;
                RaisePropertyChanged(()=>CountryName);
            }
            get { return mCountryName; }
        }

        private ImageSource mFlag;
        public ImageSource Flag
        {
            set
            {
                mFlag = value;
                RaisePropertyChanged(() => Flag);
            }
            get { return mFlag; }
        }

        private string mCity;
        public string City
        {
            set 
            { 
                mCity = value;
                RaisePropertyChanged(()=>City);
            }
            get { return mCity; }
        }

        private DateTime? mBirthday;
        public DateTime? Birthday
        {
            set 
            { 
                mBirthday = value;
                RaisePropertyChanged(()=>Birthday);
                // Null or DateTime.MinValue gives an empty string; any other date is formatted
                // with ToShortDateString under the current culture.
                if( mBirthday.HasValue && mBirthday > DateTime.MinValue)
                {
                    BirthdayString = mBirthday.Value.ToShortDateString();
                }
                else
                    BirthdayString = "";
            }
            get { return mBirthday; }
        }

        private string mEmail;
        public string Email
        {
            set 
            { 
                mEmail = value;
                RaisePropertyChanged(()=>Email);
            }
            get { return mEmail; }
        }

        private string mBirthdayString;
        public string BirthdayString
        {
            set
            {
                mBirthdayString = value;
                RaisePropertyChanged(() => BirthdayString);
            }
            get { return mBirthdayString; }
        }

        private int mGenderIndex;
        public int GenderIndex
        {
            set
            {
                mGenderIndex = value;
                RaisePropertyChanged(() => GenderIndex);
                object newGender = null;
                // 1 selects the man text, 2 the woman text, and every other value, including 0 or
                // negatives, the not-set text.
                switch (mGenderIndex)
                {
                    case 1: // male
                        // Throws if WindModel has not been imported before this setter runs.
                        newGender = mWindModel.Application.TryFindResource("StringUserProfileMan");
                        break;
                    case 2: // female
                        newGender = mWindModel.Application.TryFindResource("StringUserProfileWoman");
                        break;
                    default://not set
                        newGender = mWindModel.Application.TryFindResource("StringUserProfileNotSet");
                        break;
                }
                // TryFindResource returns null for a missing key, in which case Gender keeps its
                // previous text.
                if (newGender != null)
                {
                    Gender = (string)newGender;
                }
            }
            get
            {
                return mGenderIndex;
            }
        }

        private string mGender;
        public string Gender
        {
            set
            {
                mGender = value;
                RaisePropertyChanged(() => Gender);
            }
            get { return mGender; }
        }
    }
}
