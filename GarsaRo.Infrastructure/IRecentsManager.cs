/*
 * Declares the recents (history) manager and its client callbacks. Clients register, then ask for
 * all recents or for certain ones, and the client interface has callbacks for a whole list, single
 * entries, removals, updates and new-item counts. The manager also removes history by contact,
 * call item, message item or offline entry, pulls server history and syncs. Entries pass through
 * callbacks as untyped objects, while requestContactOnFly returns a Contact directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using RennoZa.Common;
using RennoZa.Common.Contacts;
using RennoZa.Common.DataTypes;
using RennoZa.Common.Configuration;
using RennoZa.Common.Exceptions;

namespace GarsaRo.Infrastructure
{
    public interface IRecentsClient
    {
        void onRecentsReady(object cntList);
        /// <summary>
        /// allData defaults to false, so a caller that leaves it out gets the false case.
        /// </summary>
        void onRecentReady(object cnt, bool allData = false );
        void onRecentWholeRemoved(string contactId);
        void onRecentItemRemoved(string itemId);
        /// <summary>
        /// Unlike the other callbacks, this one returns a bool to whoever calls it.
        /// </summary>
        bool onRecentUpdate(object cnt);
        /// <summary>
        /// Counts arrive as a map from string keys to int values.
        /// </summary>
        void onNewRecentsCount(Dictionary<string, int> li);
    }

    public interface IRecentsManager
    {
        void InitializeManager();
        void registerClient(IRecentsClient client);
        void unregisterClient(IRecentsClient client);
        void requestRecents(IRecentsClient caller);
        /// <summary>
        /// Takes separate lists of addresses and isInt flags plus a date and a message count nMsg.
        /// </summary>
        void requestCertainRecent(IRecentsClient caller, List<string> address, List<bool> isInt, DateTime date, int nMsg);
        Contact requestContactOnFly(string addres, bool isInt, int limit);
        void RemoveHistoryWith(string contactID);
        void RemoveHistoryCallItem(string itemID);
        void RemoveHistoryMessItem(string itemID);
        void RemoveOfflineHistory(string entryId);
        void RequestServerHistory();
        void SyncOnce();
        void setVoicemailAsOld(string id);
        void notifyNewCount();
    }
}
