using System.Windows.Forms;
using RennoZa.App.DataTypes;

namespace RennoZa.App.Interfaces
{
    /// <summary>
    /// Call state listener; with ForceNoInvoke false it is called through TheStatusForm's Invoke.
    /// </summary>
    public interface IViewCallState
    {
        bool ForceNoInvoke { get; }
        Control TheStatusForm { get; }
        void CallStateNewCall(AppCallInfo newACI);
        void CallStateEndCall(AppCallInfo newACI);
        void CallStateChanged(AppCallInfo newACI);
        void CallStateFinalizeLogCall(AppCallInfo newACI);
        void CallsViewUpdate();
    }

    /// <summary>
    /// Call state listener called directly on the engine's thread.
    /// </summary>
    public interface IViewCallStateShort
    {
        void CallStateNewCall(AppCallInfo newACI);
        void CallStateEndCall(AppCallInfo newACI);
        void CallStateChanged(AppCallInfo newACI);
        void CallsViewUpdate();
    }
}
