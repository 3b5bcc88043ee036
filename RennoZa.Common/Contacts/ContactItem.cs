/*
 * A contact entry with an id, a display name, a rank giving its place in a list and a primary
 * flag, layered on ItemCommon. Items sort by ascending rank through CompareTo. Clone and the copy
 * constructor copy all four fields plus whatever ItemCommon's copy constructor copies.
 */
using System;

using RennoZa.Common.Logger;
using RennoZa.Common.DataTypes;
using RennoZa.Common.Enumerations;

namespace RennoZa.Common.Contacts
{
        public class ContactItem : ItemCommon, IComparable, ICloneable
        {
                protected int rank; // порядок в списке
                protected bool primary;
                protected string name = "";
                protected string contactID = "";

                /// <summary>
                /// Leaves rank at 0, primary false, and name and id as empty strings.
                /// </summary>
                public ContactItem()
                {
                }

                /// <summary>
                /// Chains to the default constructor, so primary stays false.
                /// </summary>
                public ContactItem(string contactID, string name, int rank)
                        : this()
                {
			this.name = name;
			this.rank = rank;
			this.contactID = contactID;
                }

                public ContactItem(ContactItem ci)
                        : base(ci)
                {
                        this.name = ci.name;
                        this.rank = ci.rank;
                        this.contactID = ci.contactID;
                        this.primary = ci.primary;
                }

                public string Name
                {
                        get
                        {
                                return name;
                        }
                        set
                        {
                                name = value;
                        }
                }

                public int Rank
                {
                        get
                        {
                                return rank;
                        }
                        set
                        {
                                rank = value;
                        }
                }

                public string ContactID
                {
                        get
                        {
                                return contactID;
                        }
                        set
                        {
                                contactID = value;
                        }
                }

                public bool Primary
                {
                        get
                        {
                                return primary;
                        }
                        set
                        {
                                primary = value;
                        }
                }

                #region IComparable Members

                /// <summary>
                /// Returns the rank difference, so a negative result puts this item first: ranks 2
                /// and 5 give -3. An object that is not a ContactItem fails the cast; that failure
                /// is caught, and the object compares as equal.
                /// </summary>
                public override int CompareTo(object obj)
                {
                        ContactItem other;
                        try
                        {
                                other = (ContactItem)obj;
                        }
                        catch
                        {
                                return 0;
                        }
                        return this.rank - other.rank;
                }

                /// <summary>
                /// Virtual so that it can be overridden; here it goes through the copy constructor,
                /// so the copy has the same id, name, rank and primary flag.
                /// </summary>
                public virtual object Clone()
                {
                        ContactItem newItem = new ContactItem(this);
                        return newItem;
                }
                #endregion
        }
}
