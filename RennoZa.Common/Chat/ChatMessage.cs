/*
 * Holds one chat message: its direction, local and remote party, text, delivery status, attachment
 * details and an optional linked Contact. The copy constructor and CopyTo copy every field after
 * the base fields, and the copy shares the same Contact object as the source. CompareTo orders
 * messages by the static CurrentSortStyle, so one setting governs every sort of messages.
 * UpgradeStatus moves the status only along a fixed set of forward steps, so a status update that
 * arrives late or out of order is ignored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using RennoZa.Common.Common.Interfaces;
using RennoZa.Common.Common.Utility.Serialization;
using RennoZa.Common.DataTypes;
using RennoZa.Common.Enumerations;
using RennoZa.Common.Contacts;

namespace RennoZa.Common.Chat
{
    public class ChatMessage : ItemCommon, IContactAware, ICloneable
    {
        #region Members


        protected Boolean incoming;
        protected string localContact;
        protected string address;
        protected Boolean addressInt;
        protected string displayname;
        protected string contactID;
        protected string messageText;
        protected string status;

        private string messID; // id of received message
        private string attID; // attachment id of received message
        private string attType; // attachment type; message (external msg), text, image, file, encrypted
        private string pathThumb; // path to thumbnail image
        private string pathFull; // path to full image
        private bool sendConf; // confirmation should be sent

        /// <summary>
        /// This is a shared reference, not an owned copy: copies of a message point at the same
        /// Contact, so a change made through one copy shows in all of them.
        /// </summary>
        private Contact contact = null;

        #endregion

        #region Creators and Destructors

        /// <summary>
        /// localContact, address, displayname and contactID stay null here. Status starts at "n/a",
        /// the only state from which UpgradeStatus accepts the move to "New".
        /// </summary>
        public ChatMessage()
        {
            this.incoming = false;
            this.messageText = "";
            this.status = "n/a";

            this.messID = "";
            this.attID = "";
            this.attType = "";
            this.pathThumb = "";
            this.pathFull = "";
            this.sendConf = false;
        }

        /// <summary>
        /// Strings are immutable, so later edits to either message cannot change the other's text.
        /// The Contact object itself is shared with the source.
        /// </summary>
        public ChatMessage(ChatMessage sourceMessage) : base(sourceMessage)
        {
            incoming = sourceMessage.incoming;
            localContact = sourceMessage.localContact;
            messageText = sourceMessage.messageText;
            status = sourceMessage.status;
            address = sourceMessage.address;
            addressInt = sourceMessage.addressInt;
            displayname = sourceMessage.displayname;
            contact = sourceMessage.contact;
            contactID = sourceMessage.contactID;

            messID = sourceMessage.messID;
            attID = sourceMessage.attID;
            attType = sourceMessage.attType;
            pathThumb = sourceMessage.pathThumb;
            pathFull = sourceMessage.pathFull;
            sendConf = sourceMessage.sendConf;
        }

        /// <summary>
        /// Overwrites every field of cm, base fields first, so cm keeps none of its earlier state.
        /// Afterwards both messages refer to one Contact instance.
        /// </summary>
        public void CopyTo(ChatMessage cm)
        {
            base.CopyTo(cm);

            cm.incoming = incoming;
            cm.localContact = localContact;
            cm.address = address;
            cm.addressInt = addressInt;
            cm.displayname = displayname;
            cm.contactID = contactID;
            cm.messageText = messageText;
            cm.status = status;
            cm.contact = contact;

            cm.messID = messID;
            cm.attID = attID;
            cm.attType = attType;
            cm.pathThumb = pathThumb;
            cm.pathFull = pathFull;
            cm.sendConf = sendConf;
        }

        public Boolean Incoming
        {
            get { return incoming; }
            set
            {
                if (incoming == value)
                    return;
                incoming = value;
            }
        }

        /// <summary>
        /// Gets and sets localContact
        /// </summary>
        public string LocalContact
        {
            get { return localContact; }
            set
            {
                localContact = value;
            }
        }

        /// <summary>
        /// Gets and sets address
        /// </summary>
        public string Address
        {
            get { return address; }
            set { address = value; }
        }

        public Boolean AddressInt
        {
            get { return addressInt; }
            set { addressInt = value; }
        }

        public string DisplayName
        {
            get { return displayname; }
            set { displayname = value; }
        }

        public string ContactID
        {
            get { return contactID; }
            set { contactID = value; }
        }

        /// <summary>
        /// Gets and sets messageText
        /// </summary>
        public string MessageText
        {
            get { return messageText; }
            set
            {
                if (messageText == value)
                    return;
                messageText = value;
            }
        }

        /// <summary>
        /// Gets and sets status
        /// </summary>
        public string Status
        {
            get { return status; }
            set
            {
                if (status == value)
                    return;
                status = value;
            }
        }

        public string MessID
        {
            get { return messID; }
            set { messID = value; }
        }

        public string AttID
        {
            get { return attID; }
            set { attID = value; }
        }

        public string AttType
        {
            get { return attType; }
            set { attType = value; }
        }

        public string PathThumb
        {
            get { return pathThumb; }
            set { pathThumb = value; }
        }

        public string PathFull
        {
            get { return pathFull; }
            set { pathFull = value; }
        }

        public Contact Contact
        {
            get { return contact; }
            set { contact = value; }
        }

        public bool SendConf
        {
            get { return sendConf; }
            set { sendConf = value; }
        }

        #endregion

        #region Overrides

        public override string ToString()
        {
            // For an incoming message the remote address is shown, otherwise the local contact.
            // For example, an incoming message from "1002" with text "hi" gives "<1002> hi".
            return '<' + (this.Incoming ? address : LocalContact) + "> " + MessageText;
        }

        #endregion

        #region ICompare Members

        /// <summary>
        /// This is static, so changing it reorders every later sort of ChatMessage objects, not
        /// just one list. It starts at sort by date added.
        /// </summary>
        public static EnumMessageSortStyle CurrentSortStyle = EnumMessageSortStyle.ehssDateAdded;

        public override int CompareTo(Object obj)
        {
            ChatMessage tChatMessage;

            // An argument that is not a ChatMessage throws InvalidCastException here and is then
            // treated as equal (0).
            try
            {
                tChatMessage = (ChatMessage)obj;
            }
            catch (Exception)
            {
                return 0;
            }
            switch (CurrentSortStyle)
            {
                case EnumMessageSortStyle.ehssID:
                    {
                        return this.id.CompareTo(tChatMessage.id);
                    }
                case EnumMessageSortStyle.ehssDateAdded:
                    {
                        return this.dateAdded.CompareTo(tChatMessage.dateAdded);
                    }
                case EnumMessageSortStyle.ehssDateEdited:
                    {
                        return tChatMessage.dateAdded.CompareTo(this.dateAdded);
                    }
                case EnumMessageSortStyle.ehssName:
                    {
                        return this.firstName.CompareTo(tChatMessage.firstName);
                    }
                // If either message has no linked Contact, the two compare as equal, so unlinked
                // messages keep no defined order among themselves.
                case EnumMessageSortStyle.ehssContactDisplayName:
                    if (this.contact != null && tChatMessage.contact != null)
                    {
                        return this.contact.DisplayName.CompareTo(tChatMessage.contact.DisplayName);
                    }
                    else
                    {
                        return 0;
                    }
            }
            // Any sort style not listed above treats every pair as equal.
            return 0;
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// This explicit implementation is reachable only through an ICloneable reference. The
        /// clone comes from the copy constructor, so it shares the Contact reference.
        /// </summary>
        object ICloneable.Clone()
        {
            return new ChatMessage(this);
        }

        #endregion

        #region Custom methods



        /// <summary>
        /// Try to upgrade message status
        /// </summary>
        /// <param name="newStatus"></param>
        /// <returns></returns>
        public bool UpgradeStatus(string newStatus)
        {
            // The allowed steps are: n/a→New, New→Read or Displayed, Read→Displayed,
            // Sent→Confirmed or Displayed, and Confirmed→Displayed. For example, with status
            // "Read" and newStatus "New" every check is false, so it returns false and the status
            // stays "Read". Passing the current status also returns false.
            if (isEmptyToNewStatus(newStatus)
                || isNewToReadOrDispStatus(newStatus)
                || isReadToDispStatus(newStatus)
                || isSentToConfOrDispStatus(newStatus)
                || isConfToDispStatus(newStatus))
            {
                Status = newStatus;
                return true; // yes, update message
            }
            return false; // no, do not update
        }

        /// <summary>
        /// empty -> New
        /// </summary>
        /// <param name="newStatus"></param>
        /// <returns></returns>
        private bool isEmptyToNewStatus(string newStatus)
        {
            // The comparisons are exact and case-sensitive, so "new" or "NEW" never matches.
            return Status == "n/a" && newStatus == "New";
        }

        /// <summary>
        /// New -> Read OR New -> Displayed
        /// </summary>
        /// <param name="newStatus"></param>
        /// <returns></returns>
        private bool isNewToReadOrDispStatus(string newStatus)
        {
            return Status == "New" && (newStatus == "Read" || newStatus == "Displayed");
        }

        /// <summary>
        /// Read -> Displayed
        /// </summary>
        /// <param name="newStatus"></param>
        /// <returns></returns>
        private bool isReadToDispStatus(string newStatus)
        {
            return Status == "Read" && newStatus == "Displayed";
        }

        /// <summary>
        /// Sent -> Confirmed OR Sent -> Displayed (just in case)
        /// </summary>
        /// <param name="newStatus"></param>
        /// <returns></returns>
        private bool isSentToConfOrDispStatus(string newStatus)
        {
            // UpgradeStatus never sets "Sent" itself; it has to be assigned through Status before
            // these outgoing steps can apply.
            return Status == "Sent" && (newStatus == "Confirmed" || newStatus == "Displayed");
        }

        /// <summary>
        /// Confirmed -> Displayed
        /// </summary>
        /// <param name="newStatus"></param>
        /// <returns></returns>
        private bool isConfToDispStatus(string newStatus)
        {
            // "Displayed" is terminal: no check allows leaving it, so once it is reached
            // UpgradeStatus always returns false.
            return Status == "Confirmed" && newStatus == "Displayed";
        }




        #endregion

    }
}
