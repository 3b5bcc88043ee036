/*
 * Models a contact group: a name stored in the base first-name field, a type string, and deleted
 * and ignored flags. The copy constructor and CopyTo copy the three fields of this class after the
 * base copy. Ordering and cloning are exposed only through explicit IComparable and ICloneable
 * implementations. The ordering reads the static CurrentSortStyle, so one setting applies to every
 * group.
 */
using System;

using RennoZa.Common.Common.Interfaces;
using RennoZa.Common.Common.Utility.Serialization;
using RennoZa.Common.DataTypes;
using RennoZa.Common.Enumerations;

namespace RennoZa.Common.Contacts
{
    /// <summary>
    /// Class which defines contact group
    /// </summary>
    [Serializable]
    public class Group : ItemCommon, IComparable, ICloneable
    {
        #region Memebers

        protected string type;
        protected bool deleted;
        protected bool ignored;

        #endregion

        #region Creators and Destructors

        public Group()
        {
            // The type defaults to "0", which is also the default of the optional parameter in the
            // name constructor.
            this.type = "0";
            this.ignored = false;
            this.deleted = false;
        }

        public Group(string newName, string newType = "0")
            : this()
        {
            this.firstName = newName;
            this.type = newType;
        }

        public Group(Group sourceGroup)
            : base(sourceGroup)
        {
            this.type = sourceGroup.type;
            this.ignored = sourceGroup.ignored;
            this.deleted = sourceGroup.deleted;
        }

        public void CopyTo(Group gr)
        {
            base.CopyTo(gr);

            gr.type = this.type;
            gr.deleted = this.deleted;
            gr.ignored = this.ignored;
        }

        #endregion

        #region Properties

        public string Type
        {
            get { return this.type; }
            set { this.type = value; }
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

        #endregion

        #region ICompare Members

        public static EnumGroupSortStyle CurrentSortStyle;

        /// <summary>
        /// This is an explicit implementation, so it is used only through an IComparable reference,
        /// as in non-generic sorting.
        /// </summary>
        int IComparable.CompareTo(Object obj)
        {
            Group tGroup;

            try
            {
                // An argument that is not a Group throws InvalidCastException here and is treated
                // as equal (0).
                tGroup = (Group)obj;
            }
            catch (Exception)
            {
                return 0;
            }
            switch (CurrentSortStyle)
            {
                case EnumGroupSortStyle.egssName:
                    {
                        return this.firstName.CompareTo(tGroup.firstName);
                    }
                case EnumGroupSortStyle.egssDateAdded:
                    {
                        return this.dateAdded.CompareTo(tGroup.dateAdded);
                    }
                case EnumGroupSortStyle.egssID:
                    {
                        return this.id.CompareTo(tGroup.id);
                    }
            }
            // Any sort style not listed above treats every pair as equal.
            return 0;
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Returns a new Group built by the copy constructor, reachable only through an ICloneable
        /// reference.
        /// </summary>
        object ICloneable.Clone()
        {
            return new Group(this);
        }

        #endregion

    }
}
