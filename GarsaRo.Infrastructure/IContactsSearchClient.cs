/*
 * Contract for a contact search manager that notifies registered clients of contact updates, looks
 * a contact up by ID as an untyped object and adds one by sipID.
 */
using System;
using Microsoft.Practices.Prism.Events;
using RennoZa.Common.Contacts;

namespace GarsaRo.Infrastructure
{
    public interface IContactsSearchClient
    {
        void onContactUpdate(Object cnt);
    }

    public interface IContactsSearchManager
    {
        void registerClient(IContactsSearchClient client);
        void unregisterClient(IContactsSearchClient client);
        Object requestContactOnFly(string contactID);
    	void addContact(string sipID);
    }
}
