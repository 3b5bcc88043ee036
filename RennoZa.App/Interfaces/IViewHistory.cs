using System.Windows.Forms;
using RennoZa.Common.History;

namespace RennoZa.App.Interfaces
{
    public interface IViewHistory
    {
        Control TheStatusForm { get; }
        void UpdateHistory(HistoryDataItem newHDI);
    }

    /// <summary>
    /// Receives finished calls and voicemail entries, on the engine's thread.
    /// </summary>
    public interface IViewHistoryShort
    {
        void UpdateHistory(HistoryDataItem newHDI);
    }
}
