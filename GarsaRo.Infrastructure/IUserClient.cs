/*
 * Declares the callbacks a user client gets for profile, user definition, avatar, status and
 * password changes; the password result arrives as an int code.
 */
using RennoZa.Common.DataTypes;
using RennoZa.Common.Configuration;
using System.Windows.Media.Imaging;

namespace GarsaRo.Infrastructure
{
    public interface IUserClient
    {
        void onUserProfileUpdate(CTpresonalData hdi);
        void onUserDefUpdate(UserDef hdi);
        void onAvatarUpdate(BitmapSource avatar);
        void onStatusUpdate(string status);
        void onPasswordChanged(int resCode);
    }
}
