/*
 * Shared relay that forwards history changes to registered IHistoryClient instances. Updates whose
 * address starts with "950msg" are dropped before any client sees them, while removals are
 * forwarded by id without filtering. Clients are notified over a copy of the list, so one may
 * register or unregister during its callback.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Calls
{
    [Export(typeof(IHistoryManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HistoryManager : IHistoryManager
    {
        private List<IHistoryClient> mClients = new List<IHistoryClient>();

        public HistoryManager()
        {
        }
        private void processHistory(RennoZa.Common.History.HistoryDataItem newHdi)
        {
            // A null item, or one with an empty address, is not filtered and reaches the clients
            // unchanged.
            if(newHdi != null && !string.IsNullOrEmpty(newHdi.Address) && newHdi.Address.IndexOf("950msg") == 0)
            {
                return;
            }
            notifyHistoryUpdate(newHdi);
        }
        private void notifyHistoryUpdate(RennoZa.Common.History.HistoryDataItem newHdi)
        {
            foreach (IHistoryClient mClient in mClients.ToList())
                mClient.onHistoryUpdate(newHdi);
        }
        private void notifyMessageDelete(string hdiId)
        {
            foreach (IHistoryClient mClient in mClients.ToList())
                mClient.onHistoryRemoved(hdiId);
        }

        public void InitializeManager()
        {
        }
        /////// interface
        public void registerClient(IHistoryClient client)
        {
            if (!mClients.Contains(client))
                mClients.Add(client);
        }
        public void unregisterClient(IHistoryClient client)
        {
            if (mClients.Contains(client))
                mClients.Remove(client);
        }
        public void historyUpdate(RennoZa.Common.History.HistoryDataItem newHdi)
        {
            processHistory(newHdi);
        }
        public void historyRemove(string hdiId)
        {
            notifyMessageDelete(hdiId);
        }

    }
}
