using System;
using System.Linq;

namespace RennoZa.Common.Contacts
{
    /// <summary>
    /// Class that defines a contact address. Extends base contact item class.
    /// </summary>
    public class ContactItemAddress : ContactItem
    {
        protected string country = "";
        protected string state = "";
        protected string city = "";
        protected string street = "";
        protected string postalCode = "";


        public ContactItemAddress()
            : base()
        { }

        /// <summary>
        /// Sets the address parts along with the owner id, name and rank taken by the base item.
        /// </summary>
        public ContactItemAddress(string contactID, string name, Int32 rank, string country, string state, string city, string street, string postalCode)
            : base(contactID, name, rank)
        {
            this.country = country;
            this.state = state;
            this.city = city;
            this.street = street;
            this.postalCode = postalCode;
        }

        /// <summary>
        /// Copies the base item state, then the address parts through the public getters; every address
        /// field is a string, so the copy shares no state that can change.
        /// </summary>
        public ContactItemAddress(ContactItemAddress addr)
            : base(addr)
        {
            this.country = addr.Country;
            this.state = addr.State;
            this.city = addr.City;
            this.street = addr.Street;
            this.postalCode = addr.PostalCode;
        }

        public string Country
        {
            get { return this.country; }
            set { this.country = value; }
        }

        public string State
        {
            get { return this.state; }
            set { this.state = value; }
        }

        public string City
        {
            get { return this.city; }
            set { this.city = value; }
        }

        public string Street
        {
            get { return this.street; }
            set { this.street = value; }
        }

        public string PostalCode
        {
            get { return this.postalCode; }
            set { this.postalCode = value; }
        }

        /// <summary>
        /// Clones all address items from current to new variable.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            return new ContactItemAddress(this);
        }
    }
}
