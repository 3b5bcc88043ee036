/*
 * Declares a popup manager with initialization, client registration and a close-app popup;
 * IPopupsClient has no members.
 */
namespace GarsaRo.Infrastructure
{
    public interface IPopupsClient
    {
    }

    public interface IPopupsManager
    {
        void InitializeManager();
        void registerClient(IPopupsClient client);
        void unregisterClient(IPopupsClient client);
        void ShowCloseAppPopup();
    }
}
