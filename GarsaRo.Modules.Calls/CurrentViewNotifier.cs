using System.Collections.Generic;
using System.ComponentModel.Composition;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Calls
{
    /// <summary>
    /// Shared: one instance relays the shown/hidden state of a view to every registered client.
    /// The calls view reports itself here; the return-to-call banner listens. A client that
    /// registers later is told the last state of each view at once, since the banner is created
    /// only after the calls view has been shown.
    /// </summary>
    [Export(typeof(ICurrentViewNotifier))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CurrentViewNotifier : ICurrentViewNotifier
    {
        private List<ICurrentViewNotifierClient> mClients = new List<ICurrentViewNotifierClient>();
        private Dictionary<string, bool> mStates = new Dictionary<string, bool>();

        public void NotifyViewState(string ViewName, bool visible)
        {
            // Clients are told from a copy of the list, so one that unregisters meanwhile doesn't
            // break the loop.
            List<ICurrentViewNotifierClient> localClients;
            lock (mClients)
            {
                mStates[ViewName] = visible;
                localClients = new List<ICurrentViewNotifierClient>(mClients);
            }
            foreach (ICurrentViewNotifierClient client in localClients)
                client.onCurrentViewStateNotify(ViewName, visible);
        }

        public void RegisterCurrentViewNotifierClient(ICurrentViewNotifierClient client)
        {
            List<KeyValuePair<string, bool>> states;
            lock (mClients)
            {
                mClients.Add(client);
                states = new List<KeyValuePair<string, bool>>(mStates);
            }
            foreach (KeyValuePair<string, bool> state in states)
                client.onCurrentViewStateNotify(state.Key, state.Value);
        }

        public void UnregisterCurrentViewNotifierClient(ICurrentViewNotifierClient client)
        {
            lock (mClients)
                mClients.Remove(client);
        }
    }
}
