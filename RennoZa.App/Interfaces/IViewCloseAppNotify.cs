/*
 * Close listener: exposes a status form and receives the close notification.
 */
using System.Windows.Forms;

namespace RennoZa.App.Interfaces
{
    public interface IViewCloseAppNotify
    {
        Control TheStatusForm { get; }
        void AppCloseNotify();
    }
}
