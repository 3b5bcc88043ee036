/*
 * Hosts a single native video window inside this user control. It reparents the window to the
 * control and fits it into the client area at 4:3, letterboxed or pillarboxed and centred.
 * setVidHwnd must run before resizeVid, because resizeVid positions whatever handle vidHwnd holds.
 * The positioning goes through one BeginDeferWindowPos/DeferWindowPos/EndDeferWindowPos batch.
 * SetParent(Panel) instead makes this control itself a child of another panel.
 */
namespace RennoZa.CommApp.Video
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    using RennoZa.App.DataTypes;
    using RennoZa.CommApp.Video.DataTypes;
    using RennoZa.Common.Logger;

    public partial class PanelOneVideo : System.Windows.Forms.UserControl
    {
        private int margin;
        protected IntPtr vidHwnd;
        private AppCallInfo currCall;

        [DllImport("User32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        internal static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndParent);

        [DllImport("user32.dll")]
        private static extern IntPtr DeferWindowPos(IntPtr hWinPosInfo, IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, [MarshalAs(UnmanagedType.U4)] DeferWindowPosCommands uFlags);

        [DllImport("user32.dll")]
        private static extern IntPtr BeginDeferWindowPos(int nNumWindows);

        [DllImport("user32.dll")]
        private static extern Boolean EndDeferWindowPos(IntPtr hWinPosInfo);

        public PanelOneVideo()
        {
            InitializeComponent();
        }

        public AppCallInfo CurrCall
        {
            get { return this.currCall; }
            set { currCall = value; }
        }

        public void setVidHwnd(IntPtr vidPtr)
        {
            vidHwnd = vidPtr;
            // Makes the native video window a child of this control, so the coordinates passed
            // later to DeferWindowPos are relative to this control's client area.
            SetParent(vidPtr, this.Handle);
        }

        public void SetParent(Panel parent)
        {
            // Calls the imported SetParent, not this overload. It moves this control's own window
            // under the given panel.
            SetParent(this.Handle, parent.Handle);
        }

        public IntPtr getVidHwnd()
        {
            return vidHwnd;
        }

        public void resizeVid()
        {
            CommonLogger.Debug("resizeVid, margin before: " + margin, null);
            // Flips between 0 and 1 on every call. Two calls in a row with an unchanged client
            // size therefore give rectangles that differ by one pixel in left or width.
            this.margin = (this.margin == 0) ? 1 : 0; 
            CommonLogger.Debug("resizeVid, margin after change: " + margin, null);

            int rLeft = this.ClientRectangle.Left + margin;
            int rWidth = this.ClientRectangle.Width - margin;

            int rTop = this.ClientRectangle.Top;
            int rHeight = this.ClientRectangle.Height;

            double finalLeft, finalTop;
            double finalWidth, finalHeight;

            // A wider-than-4:3 area keeps the full height and centres horizontally. Example with
            // margin 1 on a 400x200 client: rWidth 399, height 200, width trunc(200*32/24)=266,
            // left trunc((399-266)*0.5)=66. With margin 0 the left is 67.
            if (((double)rWidth / rHeight) >= (4 / 3.0))
            {
                finalHeight = rHeight;
                finalWidth = Math.Truncate(rHeight * 32.0 / 24.0);

                finalLeft = Math.Truncate((rWidth - finalWidth) * 0.5);
                finalTop = rTop;
            } else {
                // A 4:3 or taller area keeps the full width and centres vertically. Example with
                // margin 1 on a 300x300 client: width 299, height trunc(299*24/32)=224, left 1,
                // top trunc((300-224)*0.5)=38.
                finalWidth = rWidth;
                finalHeight = Math.Truncate(rWidth * 24.0 / 32.0);

                finalLeft = rLeft;
                finalTop = Math.Truncate((rHeight - finalHeight) * 0.5);
            }

            // Only one window is batched; x, y, width and height are truncated to int for the
            // Win32 call.
            IntPtr tmpHandle = BeginDeferWindowPos(1);
            CommonLogger.Debug("resizeVid, DeferWindowPos with params: left:top: , width:height " + finalLeft + ":" + finalTop + " , " + finalWidth + ":" + finalHeight, null);
            // The NOZORDER, NOACTIVATE and NOOWNERZORDER flags change only the size and position.
            // They leave stacking order and focus unchanged.
            tmpHandle = DeferWindowPos(tmpHandle, this.vidHwnd, IntPtr.Zero, (int)finalLeft, (int)finalTop, (int)finalWidth, (int)finalHeight, DeferWindowPosCommands.SWP_NOACTIVATE | DeferWindowPosCommands.SWP_NOZORDER | DeferWindowPosCommands.SWP_NOOWNERZORDER | DeferWindowPosCommands.SWP_NOCOPYBITS);
            CommonLogger.Debug("resizeVid, DeferWindowPos result: " + tmpHandle, null);

            // DeferWindowPos returns zero when it fails, and then the batch is not ended.
            if (tmpHandle != IntPtr.Zero)
                EndDeferWindowPos(tmpHandle);
        }
    }
}
