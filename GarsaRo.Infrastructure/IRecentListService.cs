/*
 * Declares a single operation that asks for the recent list to be refreshed.
 */
namespace GarsaRo.Infrastructure
{
    public interface IRecentListService
    {
        void RequestRefresh();
    }
}
