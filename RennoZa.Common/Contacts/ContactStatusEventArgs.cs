/*
 * Event data naming a contact and the ContactStatus object for it, passed to ContactStatusChanged
 * handlers; both values are fixed by the constructor.
 */
using System;

namespace RennoZa.Common.Contacts
{
        public class ContactStatusEventArgs : EventArgs
        {
                string contactID;
                ContactStatus contactStatus;

                public ContactStatusEventArgs(string newContactID, ContactStatus newContactStatus)
                {
                        contactID = newContactID;
                        contactStatus = newContactStatus;
                }

                public string ContactID
                {
                        get
                        {
                                return contactID;
                        }
                }

                /// <summary>
                /// This is the stored object itself, not a copy, so a handler sees later changes
                /// made to it.
                /// </summary>
                public ContactStatus ContactStatus
                {
                        get
                        {
                                return contactStatus;
                        }
                }
        }
}
