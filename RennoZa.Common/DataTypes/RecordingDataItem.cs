/*
 * Holds one recording entry on top of ItemCommon: address, duration, file name, linked Contact,
 * username, id and three flags, each behind a plain get/set property. There are two copy paths,
 * the copy constructor and CopyTo, and they carry different sets of fields. Check which fields
 * each one copies before relying on it.
 */
using System;
using System.Collections.Generic;
using RennoZa.Common.Contacts;

namespace RennoZa.Common.DataTypes
{
    public class RecordingDataItem : ItemCommon
    {
        private bool addressInt;
        private String address = "";
        private TimeSpan duration;
        private String fileName;
        private Contact contact;
        private String username;
        private int rec_id;
        private Boolean is_on;
        private Boolean isVideo;
        private Boolean destroy;

        public RecordingDataItem() : base()
        {
        }

        /// <summary>
        /// Copies only fileName, is_on, isVideo, dateEdited, rec_id and destroy. address stays "",
        /// and addressInt, duration, contact and username keep their default values.
        /// </summary>
        public RecordingDataItem(RecordingDataItem rdi) : base()
        {
            this.fileName = rdi.fileName;
            this.is_on = rdi.is_on;
            this.isVideo = rdi.isVideo;
            this.dateEdited = rdi.dateEdited;
            this.rec_id = rdi.rec_id;
            this.destroy = rdi.destroy;
        }

        /// <summary>
        /// base.CopyTo copies the inherited state first, then the subclass fields are written.
        /// username and rec_id are not copied, so the target keeps its own values for them.
        /// </summary>
        public void CopyTo(RecordingDataItem rdi)
        {
            base.CopyTo(rdi);

            rdi.address = this.address;
            rdi.addressInt = this.addressInt;
            rdi.duration = this.duration;
            rdi.fileName = this.fileName;
            rdi.address = this.address;
            rdi.contact = this.contact;
            rdi.is_on = this.is_on;
            // Goes through the IsVideo property, which only writes the field, so the effect
            // matches a direct field copy.
            rdi.IsVideo = this.isVideo;
            rdi.destroy = this.destroy;
        }

        public String Address { get { return this.address; } set { this.address = value; } }
        public bool AddressInt { get { return this.addressInt; } set { this.addressInt = value; } }
        public TimeSpan Duration { get { return this.duration; } set { this.duration = value; } }
        public String FileName { get { return this.fileName; } set { this.fileName = value; } }
        public Contact Contact { get { return this.contact; } set { this.contact = value; } }
        public String Username { get { return this.username; } set { this.username = value; } }
        public int Rec_id { get { return this.rec_id; } set { this.rec_id = value; } }
        public bool Is_on { get { return this.is_on; } set { this.is_on = value; } }
        public bool IsVideo { get { return this.isVideo; } set { this.isVideo = value; } }
        public bool Destroy { get { return this.destroy; } set { this.destroy = value; } }
    }
}
