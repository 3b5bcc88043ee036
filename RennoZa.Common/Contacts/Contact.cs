/*
 * Models one contact: names, group, flags, rank, presence state, avatars, message and call channel
 * selections, and five typed item lists. The copy constructor and CopyTo duplicate each list item
 * by item, so the copy's items are separate objects, but the avatar bitmaps are shared. CompareTo
 * reads the static CurrentSortStyle, so one setting orders every contact. The rank-based styles
 * put the higher rank first and fall back to a second key when ranks are equal. The Rank setter
 * keeps ranks between 0 and 5.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using RennoZa.Common.Common.Interfaces;
using RennoZa.Common.Common.Utility.Serialization;
using RennoZa.Common.DataTypes;
using RennoZa.Common.Enumerations;

using RennoZa.Common.Diagnostic.Profiling;

namespace RennoZa.Common.Contacts
{
    /// <summary>
    /// Class which defines contact
    /// </summary>
    [Serializable]
    public class Contact : ItemCommon, ICloneable
    {
        #region Members

        protected string lastName;
        protected string groupID;
        protected bool deleted;
        protected bool ignored;
        protected bool unknown;

        protected string displayName;
        protected string username;

        protected ContactItemList<ContactItemAddress> addresses;
        protected ContactItemList<ContactItemPhone> phones;
        protected ContactItemList<ContactItemProfile> profiles;
        protected ContactItemList<ContactItemCustom> customs;
        protected ContactItemList<ContactItemCustom> eData;

        /// <summary>
        /// The copy constructor and CopyTo assign the same Bitmap objects, so a contact and its
        /// copies hold one image instance; disposing it affects all of them.
        /// </summary>
        protected System.Drawing.Bitmap avatarIcon, avatarFull;

        protected int rank;

        // SortStyle
        public static EnumContactSortStyle CurrentSortStyle;

        /// <summary>
        /// The group defaults to "Buddy" and the state to offline. createLists must run here
        /// because the list fields have no initializers; without it, any use of the list properties
        /// would meet null.
        /// </summary>
        public Contact()
        {
            this.lastName = "";
            this.groupID = "Buddy";
            this.deleted = false;
            this.ignored = false;
            this.unknown = false;

            this.currentState = EnumContactState.escOffline;
            this.isSelected = false;

            createLists();

            this.statusLine = "";
            this.username = "";
            this.displayName = "";

            this.rank = 0;
            this.currentProfile = 0;
        }

        /// <summary>
        /// Replaces all five lists with new empty ones, dropping any items already held. The
        /// constructors call it before anything is added.
        /// </summary>
        protected void createLists()
        {
            addresses = new ContactItemList<ContactItemAddress>();
            phones = new ContactItemList<ContactItemPhone>();
            profiles = new ContactItemList<ContactItemProfile>();
            customs = new ContactItemList<ContactItemCustom>();
            eData = new ContactItemList<ContactItemCustom>();
        }

        /// <summary>
        /// Sets the same defaults as the parameterless constructor, but passes the given id to the
        /// base constructor.
        /// </summary>
        public Contact(string overridenID) : base(overridenID)
        {
            this.lastName = "";
            this.groupID = "Buddy";
            this.currentState = EnumContactState.escOffline;

            this.deleted = false;
            this.ignored = false;
            this.unknown = false;

            createLists();

            this.isSelected = false;
            this.statusLine = "";
            this.username = "";
            this.displayName = "";

            this.rank = 0;
            this.currentProfile = 0;
        }

        public Contact(string firstName, string lastName)
            : this()
        {
            this.firstName = firstName;
            this.lastName = lastName;
        }

        /// <summary>
        /// Builds a copy whose list items are separate objects. Addresses, customs, phones and
        /// extra data are copied with Clone and profiles with their copy constructor, so editing
        /// the copy's items leaves the source's items untouched.
        /// </summary>
        public Contact(Contact con)
            : base(con)
        {
            this.firstName = con.firstName;
            this.lastName = con.lastName;
            this.groupID = con.groupID;

            this.deleted = con.deleted;
            this.ignored = con.ignored;
            this.unknown = con.unknown;

            this.statusLine = con.statusLine;
            this.currentState = con.currentState;
            this.isSelected = con.isSelected;

            this.username = con.username;
            this.displayName = con.displayName;

            this.rank = con.rank;
            this.currentProfile = con.currentProfile;
            
            // The conditional gives the same reference in both branches, so both contacts end up
            // holding one Bitmap.
            this.avatarFull = (con.avatarFull != null ? con.avatarFull : null);
            this.avatarIcon = (con.avatarIcon != null ? con.avatarIcon : null);

            // Field initializers run before this constructor body, so messageChannel and
            // callChannel already exist to receive the copied settings.
            con.MessageChannel.CopyTo(this.messageChannel);
            con.CallChannel.CopyTo(this.callChannel);

            // The lists must be created before the loops below, since itemAdd on a null list would
            // throw NullReferenceException.
            createLists();

            // itemAdd re-sorts and renumbers after each insert, so the copy's ranks end up as
            // 0..Count-1 even if the source's ranks had gaps.
            for (int i = 0; i < con.addresses.Count(); i++)
            {
                this.addresses.itemAdd((ContactItemAddress)con.addresses.itemAt(i).Clone());
            }
            for (int i = 0; i < con.customs.Count(); i++)
            {
                this.customs.itemAdd((ContactItemCustom)con.customs.itemAt(i).Clone());
            }
            for (int i = 0; i < con.profiles.Count(); i++)
            {
                this.profiles.itemAdd(new ContactItemProfile(con.profiles.itemAt(i)));
            }
            for (int i = 0; i < con.phones.Count(); i++)
            {
                this.phones.itemAdd((ContactItemPhone)con.phones.itemAt(i).Clone());
            }
            for (int i = 0; i < con.eData.Count(); i++)
            {
                this.eData.itemAdd((ContactItemCustom)con.eData.itemAt(i).Clone());
            }



        }

        /// <summary>
        /// Makes con mirror this contact: each list is cleared and refilled with copies, the
        /// channel settings are copied into con's existing channel objects, and the avatars are
        /// shared.
        /// </summary>
        public void CopyTo(Contact con)
        {
            // Without this guard, copying a contact onto itself would clear its own lists before
            // reading them and leave them empty.
            if (this == con)
                return;

            base.CopyTo(con);

            con.lastName = this.lastName;
            con.groupID = this.groupID;

            con.deleted = this.deleted;
            con.ignored = this.ignored;
            con.unknown = this.unknown;

            con.statusLine = this.statusLine;
            con.isSelected = this.isSelected;
            con.currentState = this.currentState;

            con.username = this.username;
            con.displayName = this.displayName;

            con.rank = this.rank;
            con.currentProfile = this.currentProfile;

            con.avatarFull = (avatarFull != null ? avatarFull : null);
            con.avatarIcon = (avatarIcon != null ? avatarIcon : null);

            this.messageChannel.CopyTo(con.messageChannel);
            this.callChannel.CopyTo(con.callChannel);

            con.addresses.Clear();
            for (int i = 0; i < this.addresses.Count(); i++)
            {
                con.addresses.itemAdd((ContactItemAddress)this.addresses.itemAt(i).Clone());
            }
            con.customs.Clear();
            for (int i = 0; i < this.customs.Count(); i++)
            {
                con.customs.itemAdd((ContactItemCustom)this.customs.itemAt(i).Clone());
            }
            con.phones.Clear();
            for (int i = 0; i < this.phones.Count(); i++)
            {
                con.phones.itemAdd((ContactItemPhone)this.phones.itemAt(i).Clone());
            }
            // The cloned phones are new objects, so the primary phone is found again in con's list
            // by matching Number. If two phones share a number, the last match wins. If nothing
            // matches, Primary is set to null, which clears the flag on every phone in con.
            if (phones.Primary != null)
            {
                ContactItemPhone primPh = phones.Primary;
                ContactItemPhone newPh = null;
                for (int i = 0; i < this.phones.Count(); i++)
                {
                    if (primPh.Number == con.phones.itemAt(i).Number)
                        newPh = con.phones.itemAt(i);
                }
                con.phones.Primary = newPh;
            }
            con.profiles.Clear();
            for (int i = 0; i < this.profiles.Count(); i++)
            {
                con.profiles.itemAdd(new ContactItemProfile(this.profiles.itemAt(i)));
            }
            con.eData.Clear();
            for (int i = 0; i < this.eData.Count(); i++)
            {
                con.eData.itemAdd((ContactItemCustom)this.eData.itemAt(i).Clone());
            }
        }

        #endregion

        #region Properties

        public string LastName
        {
            get { return this.lastName; }
            set { this.lastName = value; }
        }

        public string GroupID
        {
            get { return this.groupID; }
            set { this.groupID = value; }
        }

        public Boolean Deleted
        {
            get { return deleted; }
            set { deleted = value; }
        }

        public Boolean Ignored
        {
            get { return ignored; }
            set { ignored = value; }
        }

        public Boolean Unknown
        {
            get { return unknown; }
            set { unknown = value; }
        }

        public System.Drawing.Bitmap AvatarIcon
        {
            get { return avatarIcon; }
            set { avatarIcon = value; }
        }

        public int Rank
        {
            get { return this.rank; }
            // Clamps the value to 0–5; for example, 7 becomes 5 and -2 becomes 0.
            set { this.rank = Math.Min(5, Math.Max(0, value)); }
        }

        protected int currentProfile;
        public int CurrentProfile
        {
            get { return this.currentProfile; }
            set { this.currentProfile = value; }
        }

        public System.Drawing.Bitmap AvatarFull
        {
            get { return avatarFull; }
            set { avatarFull = value; }
        }

        protected EnumContactState currentState;
        public EnumContactState CurrentState
        {
            get { return this.currentState; }
            set { this.currentState = value; }
        }

        protected bool isSelected;
        public bool IsSelected
        {
            get { return this.isSelected; }
            set { this.isSelected = value; }
        }

        protected string statusLine;
        public string StatusLine
        {
            get { return this.statusLine; }
            set { this.statusLine = value; }
        }

        public string Username
        {
            get { return this.username; }
            set { this.username = value; }
        }

        public string DisplayName
        {
            get { return this.displayName; }
            set { this.displayName = value; }
        }



        /// <summary>
        /// Gets and sets Contact addresses. Normal getters cannot be used.
        /// </summary>
        public ContactItemList<ContactItemAddress> Addresses
        {
            get
            {
                return this.addresses;
            }
            set
            {
                this.addresses = value;
            }
        }

        /// <summary>
        /// Gets and sets Contact phones. Normal getters cannot be used.
        /// </summary>
        public ContactItemList<ContactItemPhone> Phones
        {
            get
            {
                return this.phones;
            }
            set
            {
                this.phones = value;
            }
        }

        /// <summary>
        /// Gets and sets Contact profiles. Normal getters cannot be used.
        /// </summary>
        public ContactItemList<ContactItemProfile> Profiles
        {
            get
            {
                return this.profiles;
            }
            set
            {
                this.profiles = value;
            }
        }

        /// <summary>
        /// Gets and sets Contact customs. Normal getters cannot be used.
        /// </summary>
        public ContactItemList<ContactItemCustom> Customs
        {
            get
            {
                return this.customs;
            }
            set
            {
                this.customs = value;
            }
        }

        /// <summary>
        /// This is protected, unlike the other four lists, so only this class and its subclasses
        /// reach the extra data list.
        /// </summary>
        protected ContactItemList<ContactItemCustom> EData
        {
            get
            {
                return this.eData;
            }
            set
            {
                this.eData = value;
            }
        }

        /// <summary>
        /// Created by the initializer so that copy code can always copy into it; the setter can
        /// still replace it.
        /// </summary>
        private ContactChanellSelection messageChannel = new ContactChanellSelection();
        public ContactChanellSelection MessageChannel
        {
            get { return this.messageChannel; }
            set { this.messageChannel = value; }
        }

        private ContactChanellSelection callChannel = new ContactChanellSelection();
        public ContactChanellSelection CallChannel
        {
            get { return this.callChannel; }
            set { this.callChannel = value; }
        }


        #endregion

        #region ICompare Members

        /// <summary>
        /// Orders contacts using the static CurrentSortStyle. Rank styles compare rank first and
        /// use their named key only when ranks are equal; the other styles use the named key alone.
        /// </summary>
        public override int CompareTo(object obj)
        {
            Contact tContact;

            try
            {
                // An argument that is not a Contact throws InvalidCastException here and is
                // treated as equal (0).
                tContact = (Contact)obj;
            }
            catch (Exception)
            {
                return 0;
            }
            // Returning tContact.rank - rank puts the higher rank first; for example, this rank 4
            // against another rank 2 gives -2, so this contact sorts earlier. When ranks are
            // equal, control falls through to the second switch.
            if (rank != tContact.rank)
            {
                switch (CurrentSortStyle)
                {
                    case EnumContactSortStyle.ecssRankDateAdded:
                    case EnumContactSortStyle.ecssRankDisplayName:
                    case EnumContactSortStyle.ecssRankFirstName:
                    case EnumContactSortStyle.ecssRankID:
                    case EnumContactSortStyle.ecssRankLastName:
                        {
                            return tContact.rank - rank;
                        }
                }
            }

            // This switch is the only ordering for the non-rank styles and the tie-breaker for the
            // rank styles.
            switch (CurrentSortStyle)
            {
                case EnumContactSortStyle.ecssDisplayName:
                case EnumContactSortStyle.ecssRankDisplayName:
                    {
                        return this.displayName.CompareTo(tContact.displayName);
                    }
                case EnumContactSortStyle.ecssLastName:
                case EnumContactSortStyle.ecssRankLastName:
                    {
                        return this.lastName.CompareTo(tContact.lastName);
                    }
                case EnumContactSortStyle.ecssFirstName:
                case EnumContactSortStyle.ecssRankFirstName:
                    {
                        return this.firstName.CompareTo(tContact.firstName);
                    }
                case EnumContactSortStyle.ecssDateAdded:
                case EnumContactSortStyle.ecssRankDateAdded:
                    {
                        return this.dateAdded.CompareTo(tContact.dateAdded);
                    }
                case EnumContactSortStyle.ecssID:
                case EnumContactSortStyle.ecssRankID:
                    {
                        return this.id.CompareTo(tContact.id);
                    }
            }
            // Any sort style not listed above treats every pair as equal.
            return 0;
        }

        /// <summary>
        /// Returns a copy made by the copy constructor, so list items are duplicated but the
        /// avatars are shared.
        /// </summary>
        public object Clone()
        {
            return new Contact(this);
        }

        #endregion

    }
}
