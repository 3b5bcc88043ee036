/*
 * Declares the manager for the logged-in user's own data. Clients register and then ask for the
 * user definition, profile, avatar or status, and the matching IUserClient callbacks carry the
 * typed data. Setters change the definition, avatar, status, profile and password.
 */
using RennoZa.Common.DataTypes;
using System.Windows.Media.Imaging;
using RennoZa.Common.Configuration;

namespace GarsaRo.Infrastructure
{
    public interface IUserManager
    {
        void InitializeManager();
        void registerUserClient(IUserClient client);
        void unregisterUserClient(IUserClient client);
        void RequestUserDef(IUserClient client);
        void RequestUserProfile(IUserClient client);
        void RequestUserAvatar(IUserClient client);
        void RequestUserStatus(IUserClient client);
        void SetUserData(UserDef currentUser);
        /// <summary>
        /// Two avatar entry points: this one takes an image already in memory, while setUserAvatar
        /// takes the path of a temporary file.
        /// </summary>
        void updateUserAvatar(BitmapSource newAvatar);
        void setUserAvatar(string tempPath);
        void updateUserStatus(string newStatus);
        /// <summary>
        /// Unlike updateUserStatus, this one has a publish flag, so the status can be set without
        /// publishing it.
        /// </summary>
        void setUserStatus(string newStatus, bool publish);
        void setUserProfile(CTpresonalData personalData);
        /// <summary>
        /// The only setter that takes a client; the result code comes back through
        /// IUserClient.onPasswordChanged, whose parameter is an int.
        /// </summary>
        void setUserPassword(IUserClient client, string oldPass, string newPass);
    }
}
