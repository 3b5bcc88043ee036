/*
 * Declares a decoder that turns one presence line into an object, and a presence manager with
 * client registration, per-address requests, direct lookups and status updates.
 */
using RennoZa.Common.Presence;
using RennoZa.Common.Configuration;
using RennoZa.Common.DataTypes;

namespace GarsaRo.Infrastructure
{
    public interface IPresenceDecoder
    {
        object DecodePresenceLine(string line);
    }

    public interface IPresenceManager
    {
        void InitializeManager();
        void registerClient(IPresenceClient client);
        void unregisterClient(IPresenceClient client);
        /// <summary>
        /// Returns nothing, unlike getPresenceOnFly and getPresenceForIdOnFly, which hand their
        /// result straight back to the caller.
        /// </summary>
        void requestPresence(IPresenceClient client, string address);
        object getPresenceOnFly(string address);
        object getPresenceForIdOnFly(string conID);
        void updatePresence(object status);
    }
}
