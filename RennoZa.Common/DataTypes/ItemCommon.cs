using System;

namespace RennoZa.Common.DataTypes
{
    /// <summary>
    /// Common part of every stored item (contacts, groups, contact entries, messages, history and
    /// recordings): id, name, dates and the server synchronisation state. A new item gets a new
    /// unique id and is added and edited now.
    /// </summary>
    [Serializable]
    public class ItemCommon : IComparable
    {
        protected string id;
        protected string firstName;
        protected DateTime dateAdded;
        protected DateTime dateEdited;
        protected bool synchronized;
        protected string entryId;
        protected string custom1;

        public ItemCommon()
        {
            this.id = Guid.NewGuid().ToString();
            this.firstName = "";
            this.dateAdded = DateTime.Now;
            this.dateEdited = this.dateAdded;
            this.synchronized = false;
            this.entryId = "";
            this.custom1 = "";
        }

        public ItemCommon(string id)
            : this()
        {
            this.id = id;
        }

        public ItemCommon(ItemCommon source)
        {
            source.CopyTo(this);
        }

        public void CopyTo(ItemCommon target)
        {
            target.id = this.id;
            target.firstName = this.firstName;
            target.dateAdded = this.dateAdded;
            target.dateEdited = this.dateEdited;
            target.synchronized = this.synchronized;
            target.entryId = this.entryId;
            target.custom1 = this.custom1;
        }

        public string Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        public string FirstName
        {
            get { return this.firstName; }
            set { this.firstName = value; }
        }

        public DateTime DateAdded
        {
            get { return this.dateAdded; }
            set { this.dateAdded = value; }
        }

        public DateTime DateEdited
        {
            get { return this.dateEdited; }
            set { this.dateEdited = value; }
        }

        /// <summary>
        /// True once the item is known to the server.
        /// </summary>
        public bool Synchronized
        {
            get { return this.synchronized; }
            set { this.synchronized = value; }
        }

        /// <summary>
        /// The server's id of the item; empty while it is only local.
        /// </summary>
        public string EntryId
        {
            get { return this.entryId; }
            set { this.entryId = value; }
        }

        public string Custom1
        {
            get { return this.custom1; }
            set { this.custom1 = value; }
        }

        /// <summary>
        /// Items sort by the date added unless a subclass orders them otherwise.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            ItemCommon other = obj as ItemCommon;
            if (other == null)
                return 0;
            return this.dateAdded.CompareTo(other.dateAdded);
        }
    }
}
