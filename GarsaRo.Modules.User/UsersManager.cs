using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using RennoZa.App;
using RennoZa.Common.DataTypes;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.User
{
    /// <summary>
    /// The users known on this machine, as AppCenter keeps them in users.db: one profile per SIP
    /// login (with the typed name as AppUser, the remembered password and the country), the
    /// app-data values per user, and the autologin name (key "AutoLogin" of the main profile).
    /// The user signed in with the server is kept here, and PelneDex's login watcher takes it once
    /// as the awaiting user to sign it in on the phone.
    /// </summary>
    [Export(typeof(IUsersManager)), PartCreationPolicy(CreationPolicy.Shared)]
    public class UsersManager : IUsersManager
    {
        private List<IUsersClient> clients = new List<IUsersClient>();
        private UserDef mCurrentUser;
        private UserDef mAwaitingUser;

        /// <summary>
        /// PelneDex starts AppCenter when its data folders arrive; a caller that comes first starts
        /// it here.
        /// </summary>
        private AppCenter appCe
        {
            get
            {
                if (AppCenter.Instance == null)
                    AppCenter.Initialize();
                return AppCenter.Instance;
            }
        }

        public void registerUserClient(IUsersClient client)
        {
            lock (clients)
            {
                if (!clients.Contains(client))
                    clients.Add(client);
            }
        }

        public void unregisterUserClient(IUsersClient client)
        {
            lock (clients)
            {
                clients.Remove(client);
            }
        }

        private List<IUsersClient> getClients()
        {
            lock (clients)
            {
                return new List<IUsersClient>(clients);
            }
        }

        /// <summary>
        /// The stored profiles, in the order they were first saved.
        /// </summary>
        private List<UserDef> readProfiles()
        {
            List<UserDef> profiles = new List<UserDef>();
            foreach (string userID in new List<string>(appCe.getDbUsersList()))
            {
                profiles.Add(appCe.getUserDataFromFile(userID));
            }
            return profiles;
        }

        /// <summary>
        /// The typed names of the stored profiles, each once.
        /// </summary>
        public List<string> getUsers()
        {
            List<string> users = new List<string>();
            foreach (UserDef ud in readProfiles())
            {
                if (!String.IsNullOrEmpty(ud.AppUser) && !users.Contains(ud.AppUser))
                    users.Add(ud.AppUser);
            }
            return users;
        }

        public List<string> getUsers(IUsersClient client)
        {
            return getUsers();
        }

        /// <summary>
        /// The profile stored for the typed name (the last one when several SIP logins carry it),
        /// or null.
        /// </summary>
        public UserDef getUserData(string userName)
        {
            UserDef found = null;
            foreach (UserDef ud in readProfiles())
            {
                if (ud.AppUser == userName)
                    found = ud;
            }
            return found;
        }

        /// <summary>
        /// AppCenter writes the profile when the user signs in; the clients are told the name.
        /// </summary>
        public void addUser(string user)
        {
            foreach (IUsersClient c in getClients())
                c.userAdded(user);
        }

        /// <summary>
        /// Deletes the user's profiles and app data; an autologin of this user goes with them.
        /// </summary>
        public void removeUser(string user)
        {
            foreach (UserDef ud in readProfiles())
            {
                if (ud.AppUser == user)
                    appCe.deleteUserFromList(ud.UserID);
            }
            appCe.removeAppData(user);
            if (getAutologin() == user)
                setAutologin("");
            foreach (IUsersClient c in getClients())
                c.userRemoved(user);
        }

        /// <summary>
        /// Forgets every stored user, its app data and the autologin.
        /// </summary>
        public void ClearUsers()
        {
            foreach (UserDef ud in readProfiles())
            {
                appCe.deleteUserFromList(ud.UserID);
                if (!String.IsNullOrEmpty(ud.AppUser))
                    appCe.removeAppData(ud.AppUser);
            }
            setAutologin("");
            foreach (IUsersClient c in getClients())
                c.usersCleared();
        }

        public string getAutologin(IUsersClient client)
        {
            return getAutologin();
        }

        /// <summary>
        /// The typed name that signs in by itself at start, "" when none.
        /// </summary>
        public string getAutologin()
        {
            return appCe.getAppDataField("AutoLogin");
        }

        public void setAutologin(string userName)
        {
            appCe.AppConf.AutoLogin = userName;
            appCe.SaveAppDataLogin();
        }

        public void UpdateAppDataField(string UserID, string Key, string Value)
        {
            appCe.UpdateAppDataField(UserID, Key, Value);
        }

        public void UpdateAppDataField(string Key, string Value)
        {
            appCe.UpdateAppDataField(Key, Value);
        }

        public string GetAppDataField(string UserID, string Key)
        {
            return appCe.getAppDataField(UserID, Key);
        }

        public string GetAppDataField(string Key)
        {
            return appCe.getAppDataField(Key);
        }

        /// <summary>
        /// The user the server has just accepted: it becomes the current user and waits for the
        /// login watcher.
        /// </summary>
        public void setCurrentUser(UserDef userData)
        {
            mCurrentUser = userData;
            Interlocked.Exchange(ref mAwaitingUser, userData);
            foreach (IUsersClient c in getClients())
                c.mainUserChanged(userData);
        }

        public UserDef getCurrentUser()
        {
            return mCurrentUser;
        }

        /// <summary>
        /// Hands the user waiting to be signed in once, then null until the next setCurrentUser.
        /// </summary>
        public UserDef getAwaitingUser()
        {
            return Interlocked.Exchange(ref mAwaitingUser, null);
        }
    }
}
