/*
 * Listener for the engine's other events: alerts, stack start, message waiting, device list and
 * DTMF changes, welcome videos, long-running process progress, and one destination-index query
 * back to the view.
 */
using System.Windows.Forms;

namespace RennoZa.App.Interfaces
{
    public interface IViewOtherNotifications
    {
        Control TheNotifyForm { get; }
        void Alert();
        void BeforeInitStack();
        void AviAnswerEnded(bool videoPort);
        void MWINotify(string ctype, string body);
        void OnAlertDeviceListChange(string list);
        void OnForwardDTMF(int call_id, int dtmf);
        void WelcomeVideoListChanged();
        void LongProcessInfoStart(int newId, string newMess, Control newOwner);
        void LongProcessInfoEnd(int newId);
        int GetDestIndex(int accId, string addr);
    }
}
