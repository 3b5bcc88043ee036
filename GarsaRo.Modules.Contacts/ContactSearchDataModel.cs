/*
 * Holds one contact search result as bindable fields for a list row. updateData takes a raw
 * CTsearch record, keeps it in SearchData, and derives the name, address, phone, username, email
 * and country fields from it. It asks CountMan for the flag image and country name, so CountMan
 * must be set before updateData is called. copyTo pushes the same values into another instance
 * through its setters. Most setters raise a change notification on every assignment; DisplayName
 * raises one only when the value differs, and SearchData, ContactID, CountryName and CountMan
 * raise none.
 */
namespace GarsaRo.Modules.Contacts
{
    using System.Windows;
    using System.ComponentModel.Composition;
    using Microsoft.Practices.Prism.ViewModel;
    using GarsaRo.Infrastructure;
    using System.Windows.Media;

    /// <summary>
    /// Data model to use for ListView for collecting search results
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ContactSearchDataModel : NotificationObject
    {
        /// <summary>
        /// Filled in by MEF composition. updateData dereferences it for both the flag and the
        /// country-name lookup, so it has to be assigned before any record is applied.
        /// </summary>
        [Import]
        public ICountriesManager CountMan
        {
            get
            {
                return mCountMan;
            }
            set
            {
                mCountMan = value;
            }
        }

        /// <summary>
        /// Copies the display state into target through its public setters, so target raises its
        /// own notification for each notifying property. The raw record is written straight to the
        /// target's field. CountryCode, CountryName and CountMan are left as they already are on
        /// the target.
        /// </summary>
        public void copyTo(ContactSearchDataModel target)
        {
            target.DisplayName = mDisplayName;
            target.AddrOff = mAddrOff;
            target.AddrSip = mAddrSip;
            target.IsAdded = mIsAdded;
            target.ContactID = mContactID;
            target.Flag = mFlag;
            target.HasFlag = mHasFlag;
            target.HasOff = mHasOff;
            target.HasSip = mHasSip;
            target.HasEmail = mHasEmail;
            target.Email = mEmail;
            target.Phone = mPhone;
            target.HasUsername = mHasUsername;
            target.Country = mCountry;
            target.Username = mUsername;
            target.Avatar = mAvatar;
            target.mSearchData = mSearchData;
        }

        /// <summary>
        /// Rebuilds the derived fields from one search record. Phone and AddrOff are written only
        /// when the record has a pn value, so a refresh with an empty pn keeps their earlier values
        /// while HasOff turns false.
        /// </summary>
        public void updateData(CTsearch con)
        {
            mSearchData = con;
            ContactID = con.l;
            // The display name falls back in order: both names joined by a space, then whichever
            // single name exists, then un, then pn. For fn "A" and ln "B" this gives "A B". For fn
            // "A" with an empty ln it gives "A". With both names and un empty it becomes pn.
            string dn = "";
            if (!string.IsNullOrEmpty(con.fn) && !string.IsNullOrEmpty(con.ln))
            {
                dn = con.fn + " " + con.ln;
            }
            else
            {
                dn = con.fn + con.ln;
            }
            if (string.IsNullOrEmpty(dn))
            {
                dn = con.un;
            }
            if (string.IsNullOrEmpty(dn))
            {
                dn = con.pn;
            }
            DisplayName = dn;
            // The record's l value serves as both ContactID and the SIP address, and HasSip is set
            // unconditionally, so every search result counts as reachable over SIP.
            HasSip = true;
            AddrSip = con.l;
            HasOff = !string.IsNullOrEmpty(con.pn);
            // For pn "123" the row shows Phone "+123", while AddrOff keeps the bare "123".
            if (HasOff)
            {
                Phone = "+" + con.pn;
                AddrOff = con.pn;
            }
            Username = con.un;
            HasUsername = !string.IsNullOrEmpty(con.un);
            Email = con.em;
            HasEmail = !string.IsNullOrEmpty(con.em);
            CountryCode = con.co;
            // The flag is looked up even for an empty code. HasFlag, not Flag, tells the view
            // whether to show it.
            Flag = mCountMan.getFlagIso(CountryCode);
            HasFlag = !string.IsNullOrEmpty(CountryCode);
            Country = mCountMan.getNameIso(CountryCode);
        }

        /// <summary>
        /// Contacts.Search()檢索回來的原始物件
        /// </summary>
        public CTsearch SearchData
        {
            get
            {
                return mSearchData;
            }
            set
            {
                mSearchData = value;
            }
        }

        public string CountryCode 
        {
            get
            {
                return mCountryCode;
            }

            set
            {
                mCountryCode = value;
                RaisePropertyChanged(() => CountryCode);
            }
        }

        public string CountryName
        {
            get
            {
                return mCountryName;
            }

            set
            {
                mCountryName = value;
            }
        }

        public ImageSource Flag
        {
            get
            {
                return mFlag;
            }

            set
            {
                mFlag = value;
                RaisePropertyChanged(() => Flag);
            }
        }

        public bool HasFlag
        {
            get
            {
                return mHasFlag;
            }

            set
            {
                mHasFlag = value;
                RaisePropertyChanged(() => HasFlag);
            }
        }

        public string Country
        {
            get
            {
                return mCountry;
            }

            set
            {
                mCountry = value;
                RaisePropertyChanged(() => Country);
            }
        }

        /// <summary>
        /// The setter raises no change notification, so a binding to ContactID is not refreshed
        /// when it is reassigned.
        /// </summary>
        public string ContactID
        {
            get
            {
                return mContactID;
            }

            set
            {
                mContactID = value;
            }
        }

        public bool IsAdded
        {
            get
            {
                return mIsAdded;
            }

            set
            {
                mIsAdded = value;
                RaisePropertyChanged(() => IsAdded);
            }
        }

        /// <summary>
        /// for display in list GUI
        /// </summary>
        public string DisplayName
        {
            get
            {
                return mDisplayName;
            }

            set
            {
                // Comparing first suppresses a notification when updateData recomputes the same
                // name.
                if (mDisplayName != value)
                {
                    mDisplayName = value;
                    RaisePropertyChanged(() => DisplayName);
                }
            }
        }

        /// <summary>
        /// for downloading avatar in list GUI
        /// </summary>
        public string AddrSip
        {
            get
            {
                return mAddrSip;
            }

            set
            {
                mAddrSip = value;
                RaisePropertyChanged(() => AddrSip);
            }
        }

        /// <summary>
        /// for downloading avatar in list GUI
        /// </summary>
        public string AddrOff
        {
            get
            {
                return mAddrOff;
            }

            set
            {
                mAddrOff = value;
                RaisePropertyChanged(() => AddrOff);
            }
        }

        /// <summary>
        /// for GUI
        /// </summary>
        public bool HasOff
        {
            get
            {
                return mHasOff;
            }

            set
            {
                mHasOff = value;
                RaisePropertyChanged(() => HasOff);
            }
        }

        /// <summary>
        /// for GUI
        /// </summary>
        public bool HasUsername
        {
            get
            {
                return mHasUsername;
            }

            set
            {
                mHasUsername = value;
                RaisePropertyChanged(() => HasUsername);
            }
        }

        /// <summary>
        /// for GUI
        /// </summary>
        public bool HasEmail
        {
            get
            {
                return mHasEmail;
            }

            set
            {
                mHasEmail = value;
                RaisePropertyChanged(() => HasEmail);
            }
        }

        /// <summary>
        /// for GUI
        /// </summary>
        public bool HasSip
        {
            get
            {
                return mHasSip;
            }

            set
            {
                mHasSip = value;
                RaisePropertyChanged(() => HasSip);
            }
        }

        /// <summary>
        /// for GUI
        /// </summary>
        public string Phone
        {
            get
            {
                return mPhone;
            }

            set
            {
                mPhone = value;
                RaisePropertyChanged(() => Phone);
            }
        }

        /// <summary>
        /// for GUI
        /// </summary>
        public string Username
        {
            get
            {
                return mUsername;
            }

            set
            {
                mUsername = value;
                RaisePropertyChanged(() => Username);
            }
        }

        /// <summary>
        /// for GUI
        /// </summary>
        public string Email
        {
            get
            {
                return mEmail;
            }

            set
            {
                mEmail = value;
                RaisePropertyChanged(() => Email);
            }
        }

        /// <summary>
        /// for downloading avatar and displaying it in list GUI
        /// </summary>
        public ImageSource Avatar
        {
            get
            {
                return mAvatar;
            }

            set
            {
                mAvatar = value;
                RaisePropertyChanged(() => Avatar);
            }
        }

        #region different for each ContactItem
        private ICountriesManager mCountMan;
        private CTsearch mSearchData;        
        private ImageSource mFlag;
        private bool mHasFlag;
        /// <summary>
        /// mCountryCode, mCountryName and mContactID start as empty strings rather than null.
        /// </summary>
        private string mCountryCode = "";
        private string mCountryName = "";
        private string mCountry;   
        private string mContactID = "";        
        private bool mIsAdded;
        /// <summary>
        /// A row shows "Unknown" until updateData or copyTo assigns a name.
        /// </summary>
        private string mDisplayName = "Unknown";
        private string mAddrSip;
        private string mAddrOff;
        private bool mHasOff;
        private bool mHasUsername;
        private bool mHasEmail;
        private bool mHasSip;
        private string mPhone;
        private string mUsername;
        private string mEmail;
        private ImageSource mAvatar;
        #endregion
    }
}
