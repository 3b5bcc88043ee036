/*
 * Declares one access point for app-wide actions: reading the balance and account id, calling or
 * messaging a contact, showing views, deleting per-contact data, and a global confirmation.
 */
using System;
using RennoZa.Common.Contacts;

namespace RennoZa.Common.Interfaces
{
    public interface IGlobalAccess
    {
        #region properties
        double vgaCurrentBalance{get;}
        int vgaCurrentAccountID{get;}
        #endregion

        #region methods
        bool vgaCheckContactExists(string sipID);
        /// <summary>
        /// Audio and video calls share one signature, so a change to AddToConf handling applies to
        /// both methods.
        /// </summary>
        bool vgaCallContactAudio(Contact contact,bool AddToConf);
        bool vgaCallContactVideo(Contact contact,bool AddToConf);
        bool vgaShowSendMessage(Contact contact,string address);
        bool vgaShowRecent(Contact contact);
        bool vgaShowContact(Contact contact);
        bool vgaShowContactAdd(Contact contact);
        bool vgaShowMainConversationView();
        void vgaHideSelectContactList();
        void vgaStartDetachedChat(Contact newContact);
        bool vgaCheckDetachedChat(Contact newContact);
        /// <summary>
        /// Returns an IntPtr rather than a managed object.
        /// </summary>
        IntPtr vgaGetPreview();
        bool vgaIsVideoInCall();
        /// <summary>
        /// The delete methods, like the voicemail call checks below, all take a string item id.
        /// </summary>
        void vgaDeleteContact(string itemID);
        void vgaDeleteHistoryWithContact(string itemID);
        void vgaDeleteChatWithContact(string itemID);
        void vgaDeleteVoicemailsWithContact(string itemID);
        bool vgaCheckVoicemailCall(string itemID);
        void vgaEndVoicemailCall(string itemID);
        /// <summary>
        /// Pairs with vgaHideGlobalConfirmation below; the two EventHandler arguments take the OK
        /// and cancel callbacks.
        /// </summary>
        bool vgaShowGlobalConfirmation(string l1, string l2, EventHandler okClicked, EventHandler cancelCliced);
        void vgaHideGlobalConfirmation();
        #endregion
    }
}
