/*
 * A caller reports a named view as visible or hidden, and clients register for
 * onCurrentViewStateNotify, which takes the same view name and flag.
 */
namespace GarsaRo.Infrastructure
{
    public interface ICurrentViewNotifier
    {
        void NotifyViewState(string ViewName, bool visible);
        void RegisterCurrentViewNotifierClient(ICurrentViewNotifierClient client);
        void UnregisterCurrentViewNotifierClient(ICurrentViewNotifierClient client);
    }

    public interface ICurrentViewNotifierClient
    {
        void onCurrentViewStateNotify(string view, bool state);
    }
}
