/*
 * Lets callers ask the contact list to refresh or switch its shown category.
 */
namespace GarsaRo.Infrastructure
{
    public interface IContactListService
    {
        void RequestRefresh();
        void SelectCategory(EContactListCategory category);
    }
}
