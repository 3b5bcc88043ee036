using System;

namespace RennoZa.Common.Contacts
{
    /// <summary>
    /// Class that defines a contact custom element. Extends base contact item class.
    /// Any information that cannot be placed inside other elements is usually placed here.
    /// </summary>
    public class ContactItemCustom : ContactItem
    {
        protected string customText = "";


        /// <summary>
        /// A custom item made without arguments is named "Custom"; the other constructors take the
        /// name they are given.
        /// </summary>
        public ContactItemCustom()
            : base()
        {
            this.name = "Custom";
        }

        public ContactItemCustom(string contactID, string name, Int32 rank, string text)
            : base(contactID, name, rank)
        {
            this.customText = text;
        }
        /// <summary>
        /// Copies the base item state, then the text, into a new item.
        /// </summary>
        public ContactItemCustom(ContactItemCustom cu)
            : base(cu)
        {
            this.customText = cu.CustomText;
        }

        public string CustomText
        {
            get { return this.customText; }
            set { this.customText = value; }
        }


        /// <summary>
        /// Clones all custom items.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            return new ContactItemCustom(this);
        }
    }
}
