using System.Windows.Forms;
using RennoZa.App.DataTypes;

namespace RennoZa.App.Interfaces
{
    /// <summary>
    /// Registration status listener; AppCenter calls it through TheStatusForm's Invoke when needed.
    /// </summary>
    public interface IViewAppStatus
    {
        Control TheStatusForm { get; }
        void AppStatusChanged(IAppAccInfo newAppAccInfo);
    }

    /// <summary>
    /// Registration status listener called directly on the engine's thread.
    /// </summary>
    public interface IViewAppStatusShort
    {
        void AppStatusChanged(IAppAccInfo newAppAccInfo);
        void AppStatusLoggedOut();
    }
}
