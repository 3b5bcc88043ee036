/*
 * Contacts contract: a manager loads, adds, updates and deletes contacts and reports changes
 * through the IContactsClient callbacks, while its OnFly methods return contacts directly,
 * including contacts created for unknown addresses.
 */
using System;
using System.Collections.Generic;
using RennoZa.Common.Contacts;

namespace GarsaRo.Infrastructure
{
    public interface IContactsClient
    {
        void onContactsReady(Object cntList);
        void onContactReady(Object cnt);
        void onContactUpdate(Object cnt);
        void onContactRemove(string contactID);
    }

    #region Contact Manager

    public interface IContactsManager
    {
		void InitializeManager();
        void registerClient(IContactsClient client);
        void unregisterClient(IContactsClient client);

		/// <summary>
		/// Takes the requesting client and returns nothing, so the contacts can only reach it
		/// through a callback such as onContactsReady.
		/// </summary>
		void requestContacts(IContactsClient caller);
		void deleteContact(string conID);
		void updateContactOnServer(Contact con);
		void addContactOnServer(Contact con);
		void updateContact(CTcontact con);
		
        Contact requestContactOnFly(string contactID);
		List<Contact> requestContactsForAddressOnFly(string address, bool isInt);
		Contact addUnknownContactOnFly(string address,bool isInt,string displayName);
		void updateContactOnFly(Contact con);
		List<Contact> requestUnknownContactsOFly();
		/// <summary>
		/// The two overloads let an unknown contact be added or refreshed from either a chat
		/// message or a history item.
		/// </summary>
		void addOrUpdateUnknownContact(RennoZa.Common.Chat.ChatMessage cm);
		void addOrUpdateUnknownContact(RennoZa.Common.History.HistoryDataItem hdi);
    }

    #endregion
}
