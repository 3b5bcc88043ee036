/*
 * Records one call-history entry: address and optional domain, call type, duration, details, a
 * linked Contact, and recording file, length and video flag. CopyTo copies the base fields and
 * then the entry's own fields, sharing the Contact object. CompareTo orders entries by the static
 * CurrentSortStyle, which is shared by every entry and starts at sort by date added.
 * AddressAndDomain joins address and domain only when a domain is present.
 */
using System;
using System.Collections.Generic;

using RennoZa.Common.Enumerations;
using RennoZa.Common.DataTypes;
using RennoZa.Common.Contacts;
using RennoZa.Common.Common.Interfaces;

namespace RennoZa.Common.History
{
    public class HistoryDataItem : ItemCommon, IContactAware
    {
        #region Members

        private string address="";
        private bool addressInt;
        /// <summary>
        /// This is empty by default, so AddressAndDomain returns just the address until a domain is
        /// set.
        /// </summary>
        private string domain = String.Empty;
        private CallTypeE callType;
        private TimeSpan duration;
        private string details;
        private Contact contact;
        private string displayName;

        private string recFilename = "";
        private TimeSpan recDuration;
        private bool recIsVideo;

        private string contactID;

     
        public static EnumHistorySortStyle CurrentSortStyle = EnumHistorySortStyle.ehssDateAdded;

        #endregion

        #region Creators and Destructors

        /// <summary>
        /// The call type starts as not specified and the recording length as zero.
        /// </summary>
        public HistoryDataItem()
        {
            this.callType = CallTypeE.CtNotSpecified;
            this.recDuration = new TimeSpan(0);
        }

        /// <summary>
        /// The Contact is assigned by reference, so both entries then point at the same Contact
        /// object.
        /// </summary>
        public void CopyTo(HistoryDataItem hdi)
        {
            base.CopyTo(hdi);

            hdi.address = this.address;
            hdi.addressInt = this.addressInt;
            hdi.callType = this.callType;
            hdi.duration = this.duration;
            hdi.details = this.details;
            hdi.contact = this.contact;
            hdi.displayName = this.displayName;
            hdi.recFilename = this.recFilename;
            hdi.recDuration = new TimeSpan(this.recDuration.Ticks);
        }

        #endregion

        #region Properties

        public string Address
        {
            get { return this.address; }
            set { this.address = value; }
        }

        public string Domain
        {
            get { return this.domain; }
            set { this.domain = value; }
        }

        public string AddressAndDomain
        {
            get
            {
                // A null, empty or whitespace-only domain returns the address alone. Otherwise the
                // result is "address@domain"; for example, "user" and "host" give "user@host".
                if (String.IsNullOrWhiteSpace(this.domain))
                {
                    return this.address;
                }
                else
                {
                    return this.address + "@" + this.domain;
                }
            }
        }

        public bool AddressInt
        {
            get { return this.addressInt; }
            set { this.addressInt = value; }
        }

        public CallTypeE CallType
        {
            get { return this.callType; }
            set { this.callType = value; }
        }

        public TimeSpan Duration
        {
            get { return this.duration; }
            set { this.duration = value; }
        }

        public string Details
        {
            get { return this.details; }
            set { this.details = value; }
        }

        public Contact Contact
        {
            get { return this.contact; }
            set { this.contact = value; }
        }

        public string ContactID
        {
            get { return this.contactID; }
            set { this.contactID = value; }
        }

        public string DisplayName
        {
            get { return this.displayName; }
            set { this.displayName = value; }
        }

        public TimeSpan RecDuration
        {
            get { return this.recDuration; }
            set { this.recDuration = value;  }
        }

        public bool RecIsVideo
        {
            get { return this.recIsVideo; }
            set { this.recIsVideo = value; }
        }

        public string RecFilename
        {
            get { return this.recFilename; }
            set { this.recFilename = value; }
        }

        #endregion

        #region ICompare Members


        public override int CompareTo(Object obj)
        {
            HistoryDataItem tHistoryDataItem;

            try
            {
                // An argument that is not a HistoryDataItem throws InvalidCastException here and
                // is treated as equal (0).
                tHistoryDataItem = (HistoryDataItem)obj;
            }
            catch (Exception)
            {
                return 0;
            }
            switch (CurrentSortStyle)
            {
                case EnumHistorySortStyle.ehssID:
                    {
                        return this.id.CompareTo(tHistoryDataItem.id);
                    }
                case EnumHistorySortStyle.ehssDateAdded:
                    {
                        return this.dateAdded.CompareTo(tHistoryDataItem.dateAdded);
                    }
                // The operands are reversed, so this style sorts by date edited with the newest
                // first.
                case EnumHistorySortStyle.ehssDateEdited:
                    {
                        return tHistoryDataItem.dateEdited.CompareTo(this.dateEdited);
                    }
                case EnumHistorySortStyle.ehssName:
                    {
                        return this.firstName.CompareTo(tHistoryDataItem.firstName);
                    }
                // If either entry has no linked Contact, the two compare as equal.
                case EnumHistorySortStyle.ehssContactDisplayName:
                    if (this.contact != null && tHistoryDataItem.contact != null)
                    {
                        return this.contact.DisplayName.CompareTo(tHistoryDataItem.contact.DisplayName);
                    }
                    else return 0;
            }
            // Any sort style not listed above treats every pair as equal.
            return 0;
        }

        #endregion

    }
}
