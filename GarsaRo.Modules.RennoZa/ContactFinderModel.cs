/*
 * Looks up contacts for other modules through the imported contacts manager, and is exported to
 * MEF as the contact finder. An ID goes straight to the manager. A SIP or other address asks the
 * manager for every contact at that address, keeps the first, and can create an unknown contact
 * when none is found. The lookup and the creation get the same flag, false for SIP and true for
 * the other kind.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using GarsaRo.Infrastructure;
using RennoZa.Common.Contacts;

using RennoZa.Common.Interfaces;


namespace GarsaRo.Modules.RennoZa
{   
    [Export(typeof(IContactFinder))]
    public class ContactFinderModel : IContactFinder
    {

        #region Private Members

        private IContactsManager mContMan;
        private IPresenceManager mPresMan;

        #endregion

        [Import]
        public IContactsManager ContMan
        {
            get { return mContMan; }
            set { mContMan = value; }
        }
        [Import]
        public IPresenceManager PresMan
        {
            get { return mPresMan; }
            set { mPresMan = value; }
        }

        #region ContactsFinder Methods


        public Contact getContactByID(string contactid)
        {
            return mContMan.requestContactOnFly(contactid);
        }

        public Contact getContactBySip(string sipid, bool createNew, string displayName = "")
        {
            List<Contact> contList = mContMan.requestContactsForAddressOnFly(sipid, false);

            Contact theContact = null;

            // A null list and an empty list both count as not found. With several matches, for
            // example three contacts sharing one address, only index 0 is returned.
            if (contList != null && contList.Count > 0)
            {
                theContact = contList[0];
            }

            // With createNew false a missing contact returns null to the caller, so callers must
            // check for it.
            if (theContact == null && createNew)
            {                
                theContact = mContMan.addUnknownContactOnFly(sipid, false, displayName);                
            }

            return theContact;
        }

        public Contact getContactByInt(string intid, bool createNew, string displayName = "")
        {
            List<Contact> contList = mContMan.requestContactsForAddressOnFly(intid, true);

            Contact theContact = null;

            if (contList != null && contList.Count > 0)
            {
                theContact = contList[0];
            }

            if (theContact == null && createNew)
            {
                theContact = mContMan.addUnknownContactOnFly(intid, true, displayName);
            }

            return theContact;
        }        

        #endregion
    }
}
