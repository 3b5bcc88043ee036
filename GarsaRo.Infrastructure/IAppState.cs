/*
 * Lets clients register with an application-state owner to be told through NotifyAppClosing when
 * the application closes.
 */
namespace GarsaRo.Infrastructure
{
    public interface IAppState
    {
        void RegisterAppStateClient(IAppStateClient client);
        void UnregisterAppStateClient(IAppStateClient client);
    }

    public interface IAppStateClient
    {
        void NotifyAppClosing();
    }
}
