using System.Xml.Serialization;

namespace RennoZa.Common.Contacts
{
    /// <summary>
    /// Class which defines blocked contact info/settings
    /// </summary>
    public class BlockedContact
    {
        /// <summary>
        /// ID of contact in contact list (u-11223344u-44332211 or SIP URI) based on enum_isInt in IM history table
        /// </summary>
        public string ID;

        /// <summary>
        /// Indicates if IM should be blocked
        /// </summary>
        [XmlAttribute]
        public bool blockIM;

        /// <summary>
        /// Indicates if Calls should be blocked
        /// </summary>
        [XmlAttribute]
        public bool blockCalls;
    }
}
