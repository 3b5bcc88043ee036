/*
 * Declares the manager of stored user accounts: the user list, the current and awaiting user, the
 * autologin user and per-user app-data fields. Clients register for IUsersClient callbacks, and
 * several getters come in two forms, one taking the asking client and one without it.
 */
using System.Collections.Generic;
using RennoZa.Common.DataTypes;
using RennoZa.Common;

namespace GarsaRo.Infrastructure
{
    public interface IUsersManager
    {
        void registerUserClient(IUsersClient client);
        void unregisterUserClient(IUsersClient client);
        /// <summary>
        /// Overload with a client, next to the plain getUsers() below; both return user names as
        /// strings.
        /// </summary>
        List<string> getUsers(IUsersClient client);
        List<string> getUsers();
        void addUser(string user);
        void removeUser(string user);
        void ClearUsers();
        string getAutologin(IUsersClient client);
        UserDef getUserData(string userName);
        /// <summary>
        /// Key/value field for a named user; the overload without UserID and the matching
        /// GetAppDataField pair leave the user out.
        /// </summary>
        void UpdateAppDataField(string UserID, string Key, string Value);
        void UpdateAppDataField(string Key, string Value);
        string GetAppDataField(string UserID, string Key);
        string GetAppDataField(string Key);
        void setCurrentUser(UserDef userData);
        void setAutologin(string userName);
        UserDef getCurrentUser();
        /// <summary>
        /// Kept apart from getCurrentUser, so the awaiting user and the current user can differ.
        /// </summary>
        UserDef getAwaitingUser();
        string getAutologin();
    }
}
