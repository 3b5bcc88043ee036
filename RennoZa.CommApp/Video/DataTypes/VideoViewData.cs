/*
 * Holds the state kept for one native video window shown in a call: its handle, its call and
 * whether it is remote. It also holds the window procedure hook installed on that window.
 */
namespace RennoZa.CommApp.Video.DataTypes
{
    using System;

    public class VideoViewData
    {
        public string callID;
        public bool incoming;
        public IntPtr vid;
        public object panelOwner ;
        public IntPtr win32OrigProc;
        /// <summary>
        /// Keeps the managed delegate whose function pointer replaced the window's procedure, so
        /// the delegate stays reachable while native code can call it.
        /// </summary>
        public Win32WndProcHandler win32NewProcHandler;

        public delegate IntPtr Win32WndProcHandler(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        public VideoViewData(string newCallID, bool newIncoming, IntPtr newVid)
        {
            callID = newCallID;
            incoming = newIncoming;
            vid = newVid;
            win32OrigProc = IntPtr.Zero;
            win32NewProcHandler = null;
        }
    }
}
