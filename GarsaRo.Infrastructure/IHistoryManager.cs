/*
 * History contract: the manager takes item updates and removals by ID, and registered
 * IHistoryClient instances receive onHistoryUpdate and onHistoryRemoved callbacks carrying the
 * same data.
 */
using RennoZa.Common.History;

namespace GarsaRo.Infrastructure
{
    public interface IHistoryClient
    {
        void onHistoryUpdate(HistoryDataItem hdi);
        void onHistoryRemoved(string messageID);
    }

    public interface IHistoryManager
    {
		void InitializeManager();
        void registerClient(IHistoryClient client);
        void unregisterClient(IHistoryClient client);
        void historyUpdate(HistoryDataItem newHdi);
        void historyRemove(string hdiId);
    }
}
