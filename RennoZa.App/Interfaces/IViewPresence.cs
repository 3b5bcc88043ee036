using System.Windows.Forms;

namespace RennoZa.App.Interfaces
{
    public interface IViewPresence
    {
        Control ThePresenceForm { get; }
        void GetOnNewPresenceLine(string presenceLine);
    }

    /// <summary>
    /// Receives each presence NOTIFY body as text, on the engine's thread.
    /// </summary>
    public interface IViewPresenceShort
    {
        void GetOnNewPresenceLine(string presenceLine);
    }
}
