/*
 * Holds a contact's profile data on top of ContactItem: location, email, last name, login, a free
 * value, presence state, a display name and an integer type. Label packs the inherited primary
 * flag and the type into one string, and its setter parses such a string back into both. The copy
 * constructor passes the source to the base constructor and then copies this class's fields. Clone
 * builds its result through that constructor.
 */
using System;

using RennoZa.Common.Logger;
using RennoZa.Common.DataTypes;
using RennoZa.Common.Enumerations;

namespace RennoZa.Common.Contacts
{
        /// <summary>
        /// A contact entry that comes from the built-in book (type 0) or from a profile (type 1 and
        /// up).
        /// </summary>
        public class ContactItemProfile : ContactItem, IComparable, ICloneable
        {
                /// <summary>
                /// Values of Type: a contact's own (private) entry is 2.
                /// </summary>
                public enum ProfileType
                {
                        Private = 2
                }

                /// <summary>
                /// Defaults to 0. Both Type and Label write this field. Label only changes it when
                /// the text after the colon parses as an integer.
                /// </summary>
                protected int type; // встроенная книга = 0, профиль = 1/++
                protected string country = ""; // страна
                protected string city = ""; // город
                protected string countryCode = ""; // код страны
                protected string email = "";
                protected string lastName = "";
                protected string login = "";
                protected string value = "";
                /// <summary>
                /// A new entry starts offline until CurrentState is set.
                /// </summary>
                protected EnumContactState currentState = EnumContactState.escOffline;
                /// <summary>
                /// Only the DisplayName setter writes this field. The constructors never fill it
                /// from the other name fields.
                /// </summary>
                protected string displayName = "";

                /// <summary>
                /// Пустой конструктор
                /// </summary>
                public ContactItemProfile()
                {
                }

                /// <summary>
                /// Конструктор копирования
                /// </summary>
                /// <param name="ph"></param>
                public ContactItemProfile(ContactItemProfile ph)
                        : base(ph)
                {
                        // The base constructor runs on ph first. Then each field declared in this
                        // class is copied. The strings are immutable, so sharing their references
                        // between the two objects is harmless.
                        this.country = ph.country;
                        this.city = ph.city;
                        this.countryCode = ph.countryCode;
                        this.email = ph.email;
                        this.lastName = ph.lastName;
                        this.login = ph.login;
                        this.type = ph.type;
                        this.value = ph.value;
                        // displayName is not copied, so a copy or clone starts with "".
                        this.currentState = ph.currentState;
                }

                public string Country
                {
                        get
                        {
                                return country;
                        }
                        set
                        {
                                country = value;
                        }
                }

                public string City
                {
                        get
                        {
                                return city;
                        }
                        set
                        {
                                city = value;
                        }
                }

                public string CountryCode
                {
                        get
                        {
                                return countryCode;
                        }
                        set
                        {
                                countryCode = value;
                        }
                }

                public string Email
                {
                        get
                        {
                                return email;
                        }
                        set
                        {
                                email = value;
                        }
                }

                public string Label
                {
                        get
                        {
                                // The label is built as "primary flag:type". For example, a
                                // primary entry of type 2 gives "1:2".
                                return (primary ? "1:" : "0:") + type.ToString();
                        }
                        set
				{
					// The setter reads the primary flag and, when it is numeric, the type. Null or
					// strings shorter than two characters throw.
					int parsedType;
					// This branch handles a second colon at index 3. For example, "1:2:extra"
					// gives primary true and type 2. Only the single character at index 2 is
					// parsed, and everything after the second colon is ignored.
					if (value.Length > 3 && value[1] == ':' && value[3] == ':')
					{
						primary = value.Substring(0, 1) == "1";
						// If that character is not a digit, type keeps its previous value.
						if (int.TryParse(value.Substring(2, 1), out parsedType))
							type = parsedType;
					}
					else
						if (value[1] == ':')
						{
							// This branch handles one colon at index 1. For example, "0:12" gives
							// primary false and type 12. With "1:", primary becomes true, but
							// Substring(2) is "", so TryParse fails and type is left unchanged.
							primary = value.Substring(0, 1) == "1";
							if (int.TryParse(value.Substring(2), out parsedType))
								type = parsedType;
						}
						else
						{
							// Without a colon at index 1, as in "ab", the primary flag is cleared
							// and the type is left as it was.
							primary = false;
						}
                        }
                }

                public string LastName
                {
                        get
                        {
                                return lastName;
                        }
                        set
                        {
                                lastName = value;
                        }
                }

                public string Login
                {
                        get
                        {
                                return login;
                        }
                        set
                        {
                                login = value;
                        }
                }

                /// <summary>
                /// Writes the same field as Label with no range check, so any int is accepted.
                /// Label then prints whatever value is stored.
                /// </summary>
                public int Type
                {
                        get
                        {
                                return type;
                        }
                        set
                        {
                                type = value;
                        }
                }

                public string Value
                {
                        get
                        {
                                return value;
                        }
                        // Inside the setter the keyword value hides the field, so this.value is
                        // needed to reach the field.
                        set
                        {
                                this.value = value;
                        }
                }

                public EnumContactState CurrentState
                {
                        get
                        {
                                return currentState;
                        }
                        set
                        {
                                currentState = value;
                        }
                }

                public string DisplayName
                {
                        get
                        {
                                return displayName;
                        }
                        set
                        {
                                displayName = value;
                        }
                }

                #region ICloneable Members

                /// <summary>
                /// Returns object, so callers cast the result back to ContactItemProfile to use its
                /// members.
                /// </summary>
                public override object Clone()
                {
                        ContactItemProfile newItem = new ContactItemProfile(this);
                        return newItem;
                }

                #endregion
        }
}
