/*
 * Declares the one callback a presence client gets, with the status passed as an untyped object.
 */
using GarsaRo.Infrastructure;
using RennoZa.Common.Presence;

namespace GarsaRo.Infrastructure
{
    public interface IPresenceClient
    {
        void onStatusUpdate(object status);
    }
}
