/*
 * Declares callbacks for changes to the stored user list: added, removed, updated, main user
 * changed and cleared.
 */
namespace GarsaRo.Infrastructure
{
    public interface IUsersClient
    {
        void userAdded(string userName);
        void userRemoved(string userName);
        void userUpdated(object userDef);
        void mainUserChanged(object userDef);
        void usersCleared();
    }
}
