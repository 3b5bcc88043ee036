/*
 * Holds one phone entry of a contact: type, number, SMS and video capability and a pricing value,
 * on top of the base item fields. The copy constructor copies these five after the base copy, and
 * Clone returns such a copy, which Contact uses when duplicating its phone list.
 * PhoneTypeEventArgs carries a single phone type to event handlers and cannot be changed after
 * construction.
 */
using System;
using System.Linq;

namespace RennoZa.Common.Contacts
{
    /// <summary>
    /// Class that defines a contact phone. Extends base contact item class.
    /// </summary>
    public class ContactItemPhone : ContactItem
    {
        protected EnumPhoneType phoneType;
        protected bool canSMS;
        protected bool canVideo;
        protected string number = "";
        /// <summary>
        /// Items made with the parameterless constructor start with -1 here.
        /// </summary>
        protected double pricing = -1;

        public ContactItemPhone()
            : base()
        { }

        public ContactItemPhone(string contactID, string name, Int32 rank, EnumPhoneType phoneType, string number, bool canSMS, bool canVideo, double pricing)
            : base(contactID, name, rank)
        {
            this.phoneType = phoneType;
            this.number = number;
            this.canSMS = canSMS;
            this.canVideo = canVideo;
            this.pricing = pricing;
        }

        public ContactItemPhone(ContactItemPhone ph)
            : base(ph)
        {
            this.phoneType = ph.phoneType;
            this.number = ph.number;
            this.canSMS = ph.canSMS;
            this.canVideo = ph.canVideo;
            this.pricing = ph.pricing;
        }

        public double Pricing
        {
            get { return this.pricing; }
            set { this.pricing = value; }
        }

        public EnumPhoneType PhoneType
        {
            get { return this.phoneType; }
            set { this.phoneType = value; }
        }

        public bool CanVideo
        {
            get { return this.canVideo; }
            set { this.canVideo = value; }
        }
        public string Number
        {
            get { return this.number; }
            set { this.number = value; }
        }

        public bool CanSMS
        {
            get { return this.canSMS; }
            set { this.canSMS = value; }
        }

        /// <summary>
        /// Clones all phone items from current to new variable.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Contact.CopyTo re-finds the primary phone in the cloned list by Number, because a
            // clone is a different object from its source.
            return new ContactItemPhone(this);
        }
    }

    public class PhoneTypeEventArgs : EventArgs
    {
        private EnumPhoneType phoneType;

        public PhoneTypeEventArgs(EnumPhoneType newPhoneType)
        {
            this.phoneType = newPhoneType;
        }

        public EnumPhoneType PhoneType
        {
            get { return this.phoneType; }
        }
    }

}
