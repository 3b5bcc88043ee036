using System.Xml.Serialization;
using RennoZa.Common.Enumerations;

namespace RennoZa.Common.Contacts
{
    /// <summary>
    /// Class which defines communication settings im or call
    /// </summary>
    [XmlInclude(typeof(ContactChanellSelection))]
    public class ContactChanellSelection
    {
        /// <summary>
        /// selected communication type (on of this.channels)
        /// </summary>
        [XmlAttribute]
        public EnumChannel affinedChannel = EnumChannel.ecUserSelectable;
        
        /// <summary>
        /// constructor
        /// </summary>
        public ContactChanellSelection()
        {
            this.affinedChannel = EnumChannel.ecUserSelectable;
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        /// <param name="ccs">ContactChanellSelection</param>
        public ContactChanellSelection(ContactChanellSelection ccs)
        {
            this.affinedChannel = ccs.affinedChannel;
        }

        /// <summary>
        /// Copies the value into ccs, so the caller keeps its own instance.
        /// </summary>
        public void CopyTo(ContactChanellSelection ccs)
        {
            ccs.affinedChannel = this.affinedChannel;
        }

        public EnumChannel AffinedChannel
        {
            get
            {
                return this.affinedChannel;
            }
            set
            {
                this.affinedChannel = value;
            }
        }
    }
}
