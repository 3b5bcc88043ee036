/*
 * Arranges several native video windows, remote ones from vidList and local previews from
 * prevList, inside one control. It reparents them here and lays them out as picture-in-picture or
 * as a 2x2, 3x3 or 4x4 grid chosen by how many are shown. Only entries whose handle is in refList
 * are laid out; add*, remove* and performViewsUpdate refresh that list. Adding an entry replaces
 * its window procedure with ListenWin32WndProc, which raises VideoPanelMouseUp on left-button
 * release and makes the clicked remote window the enlarged one. Removing an entry, or Clear, puts
 * the original procedure back. The collections and bigDisplay are shared by all of these methods,
 * and the layout only changes when resizeVid is called. The panel can also be dragged with the
 * mouse when AllowPanelDrag is set.
 */
namespace RennoZa.CommApp.Video
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using System.Diagnostics;

    using RennoZa.CommApp.Video.Enumerations;
    using RennoZa.CommApp.Video.DataTypes;
    using RennoZa.App;
    using RennoZa.Common.Logger;

    public partial class PanelVideoConf : System.Windows.Forms.UserControl
    {
        // GetWindowLongPtr constants
        public enum GWL
        {
            /// <summary>
            /// GWL_WNDPROC is the only index used here. It reads and replaces a window's procedure
            /// pointer.
            /// </summary>
            GWL_WNDPROC = (-4),
            GWL_HINSTANCE = (-6),
            GWL_HWNDPARENT = (-8),
            GWL_STYLE = (-16),
            GWL_EXSTYLE = (-20),
            GWL_USERDATA = (-21),
            GWL_ID = (-12)
        }

        /// <summary>
        /// Reparents a video window so that it is clipped to this control and positioned in its
        /// client coordinates.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        internal static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndParent);

        [DllImport("User32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        internal static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern IntPtr DeferWindowPos(IntPtr hWinPosInfo, IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, [MarshalAs(UnmanagedType.U4)] DeferWindowPosCommands uFlags);

        [DllImport("user32.dll")]
        private static extern IntPtr BeginDeferWindowPos(int nNumWindows);

        [DllImport("user32.dll")]
        private static extern Boolean EndDeferWindowPos(IntPtr hWinPosInfo);

        // Win32 funcs:        
        [DllImport("user32.dll")]
        private static extern IntPtr CallWindowProc(IntPtr lpPrevWndFunc, IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Despite its name, this binds to GetWindowLong and is used only when IntPtr.Size is 4.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex);

        /// <summary>
        /// Used for 32-bit processes only. The returned previous value is ignored, because the
        /// original procedure was already saved by GetWindowLongPtr.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong32(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        // A window procedure is pointer-sized: a 64-bit process reads and writes it with the *Ptr
        // functions, which 32-bit user32 does not export.
        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr")]
        private static extern IntPtr GetWindowLongPtr64(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
        private static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        /// <summary>
        /// When false, resizeVid leaves preview entries out of the layout. The two-video
        /// picture-in-picture case is then not taken, and performViewsUpdate neither prunes
        /// prevList nor restarts the preview.
        /// </summary>
        public bool OwnsVideo = true;

        /// <summary>
        /// Remote video entries keyed by call ID. Each entry added through addVid has had its
        /// window procedure replaced.
        /// </summary>
        private Dictionary<String, VideoViewData> vidList;
        /// <summary>
        /// Local camera preview entries keyed by call ID, hooked the same way as vidList entries.
        /// </summary>
        private Dictionary<String, VideoViewData> prevList;
        /// <summary>
        /// Entry that resizeVid moves to slot 0, the large or top-left position. It is null when
        /// nothing is selected.
        /// </summary>
        private VideoViewData bigDisplay;
        public int PnlID;
        /// <summary>
        /// Handles of the video windows that are currently active. An entry whose vid is absent
        /// here stays in its list but is skipped by resizeVid.
        /// </summary>
        private List<IntPtr> refList;
        /// <summary>
        /// Recomputed on every resizeVid from the number of windows shown, so the value set in the
        /// constructor only matters until then.
        /// </summary>
        private VideoLayoutConfE vidLayout;

        public PanelVideoConf()
        {
            InitializeComponent();

            // These handlers only move the panel when AllowPanelDrag is true. They see mouse
            // events on the panel's own surface.
            MouseDown += PanelVideoConf_MouseDown;
            MouseMove += PanelVideoConf_MouseMove;
            MouseUp += PanelVideoConf_MouseUp;

            // 2017.12.02 - Fixed to be the default value
            vidLayout = VideoLayoutConfE.vleOverlay;

            // The lists must exist before any add, remove or resize, so they start empty here.
            initializeVideoLists();
            bigDisplay = null;
        }
        #region Events

        public event EventHandler VideoPanelMouseUp;
        #endregion // Events

        /// <summary>
        /// Swaps in new empty collections. Unlike Clear, it does not restore window procedures for
        /// entries in the replaced dictionaries.
        /// </summary>
        public void initializeVideoLists()
        {
            vidList = new Dictionary<String, VideoViewData>();
            prevList = new Dictionary<String, VideoViewData>();
            refList = new List<IntPtr>();
        }

        /// <summary>
        /// Stores the given references, so this panel and the caller share the same collections. A
        /// change made through either side is seen by both.
        /// </summary>
        public void setVideoLists(Dictionary<string, VideoViewData> newVidList, Dictionary<string, VideoViewData> newPrevList, List<IntPtr> newRefList)
        {
            this.vidList = newVidList;
            this.prevList = newPrevList;
            this.refList = newRefList;
        }

        /// <summary>
        /// WindowProc for catching mouse move and mouse up events of the video windows
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        private IntPtr ListenWin32WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            // MouseUp..
            // Raise PanelVideoConf.VideoPanelMouseUp custom ev
            if (msg == 0x202)
            {
                // Copied to a local first, so an unsubscribe between the null check and the call
                // cannot leave a null handler. This runs for 0x202, when the left button is
                // released over a video window.
                EventHandler handler = VideoPanelMouseUp;

                if (handler != null)
                {
                    handler(this, new EventArgs());
                }
            }

            // MouseUp..
            if (msg == 0x202) // 0x201 = MOUSEDown , 0x202 = MOUSEUP
            {
                // After the event, the clicked window becomes bigDisplay and the layout is redone
                // before the message is forwarded to the window's own procedure.
                SetNewEnlargedHWND(hWnd);
            }

            // lokalno
            foreach (KeyValuePair<String, VideoViewData> entry in prevList)
            {
                // Every message, including 0x202, is forwarded to the original procedure saved for
                // this handle. prevList is searched before vidList, so a handle present in both
                // uses the preview entry's saved procedure.
                if (hWnd == entry.Value.vid)
                    return CallWindowProc(entry.Value.win32OrigProc, hWnd, msg, wParam, lParam);
            }

            // remote
            foreach (KeyValuePair<String, VideoViewData> entry in vidList)
            {
                if (hWnd == entry.Value.vid)
                    return CallWindowProc(entry.Value.win32OrigProc, hWnd, msg, wParam, lParam);
            }

            // A handle that matches no entry gets no forwarding and a result of 0.
            return IntPtr.Zero;
        }

        /// <summary>
        /// SetNewEnlargedHWND
        /// </summary>
        /// <param name="hWnd"></param>
        private void SetNewEnlargedHWND(IntPtr hWnd)
        {
            // Only remote entries are searched. A click on a preview window falls through to the
            // default below.
            foreach (KeyValuePair<String, VideoViewData> entry in vidList)
            {
                if (hWnd == entry.Value.vid)
                {
                    bigDisplay = entry.Value;
                    resizeVid();
                    return;
                }
            }

            // If no video window in vidLists for hWnd ... set default
            bigDisplay = getFirstPrevElement();
            resizeVid();
        }

        /// <summary>
        /// Add WinProc Listener, for current vid winControl
        /// </summary>
        /// <param name="vvd"></param>
        private void WinProcListenerInject(VideoViewData vvd)
        {
            // The current procedure is read before it is replaced, so ListenWin32WndProc can pass
            // messages on to it.
            vvd.win32OrigProc = (IntPtr.Size == 8) ? GetWindowLongPtr64(vvd.vid, (int)GWL.GWL_WNDPROC) : GetWindowLongPtr(vvd.vid, (int)GWL.GWL_WNDPROC);
            // The delegate is stored on the entry so it stays reachable.
            // Marshal.GetFunctionPointerForDelegate does not keep it alive on its own.
            vvd.win32NewProcHandler = new VideoViewData.Win32WndProcHandler(ListenWin32WndProc);
            // IntPtr.Size is 8 in a 64-bit process, where the pointer-sized *Ptr entry points must
            // be used.
            if (IntPtr.Size == 8)
                SetWindowLongPtr64(vvd.vid, (int)GWL.GWL_WNDPROC, Marshal.GetFunctionPointerForDelegate(vvd.win32NewProcHandler));
            else
                SetWindowLong32(vvd.vid, (int)GWL.GWL_WNDPROC, Marshal.GetFunctionPointerForDelegate(vvd.win32NewProcHandler));
        }

        /// <summary>
        /// Restore Orig WinProc Listener, for current vid winControl
        /// </summary>
        /// <param name="vvd"></param>
        private void WinProcListenerRestoreOrig(VideoViewData vvd)
        {
            // Nothing was saved for an entry that was never hooked or has no window, so it is left
            // as is.
            if (vvd.win32OrigProc==IntPtr.Zero || vvd.vid==IntPtr.Zero)
                return;

            if (IntPtr.Size == 8)
                SetWindowLongPtr64(vvd.vid, (int)GWL.GWL_WNDPROC, vvd.win32OrigProc);
            else
                SetWindowLong32(vvd.vid, (int)GWL.GWL_WNDPROC, vvd.win32OrigProc);
            // The delegate reference is dropped only after the window points back to its original
            // procedure.
            vvd.win32NewProcHandler = null;
        }

        #region Accessors section

        public Dictionary<String, VideoViewData> VidList
        { get { return vidList; } }

        public Dictionary<String, VideoViewData> PrevList
        { get { return prevList; } }

        public List<IntPtr> RefList
        { get { return refList; } }

        /// <summary>
        /// getVidElement
        /// </summary>
        /// <param name="key"> vidList dictionary key </param>
        /// <returns></returns>
        public VideoViewData getVidElement(String key)
        {
            // A null or empty list returns null. For a non-empty list the indexer is used, so a
            // missing key throws KeyNotFoundException.
            if ((vidList != null) && (vidList.Count > 0))
            {
                return vidList[key];
            }

            return null;
        }

        /// <summary>
        /// getFirstVidKey
        /// </summary>
        /// <returns></returns>
        public String getFirstVidKey()
        {
            // Returns the key of the first entry enumerated, or null when vidList is empty.
            foreach (KeyValuePair<String, VideoViewData> entry in vidList)
            {
                return entry.Key;
            }

            return null;
        }

        /// <summary>
        /// getFirstVidElement
        /// </summary>
        /// <returns></returns>
        public VideoViewData getFirstVidElement()
        {
            VideoViewData tmp;

            foreach (KeyValuePair<String, VideoViewData> entry in vidList)
            {
                // Looking up by entry.Key yields the same object as entry.Value.
                tmp = vidList[entry.Key];
                return tmp;
            }

            return null;
        }

        /// <summary>
        ///  getFirstPrevElement
        /// </summary>
        /// <returns></returns>
        public VideoViewData getFirstPrevElement()
        {
            VideoViewData tmp;

            foreach (KeyValuePair<String, VideoViewData> entry in prevList)
            {
                tmp = prevList[entry.Key];
                return tmp;
            }

            return null;
        }

        #endregion

        /// <summary>
        /// addVid 
        /// </summary>
        /// <param name="newCallID">Unique CallId</param>
        /// <param name="newVid">Video Channel ID</param>
        /// <param name="newRefList">List of all active video channel IDs</param>
        public void addVid(String newCallID, IntPtr newVid, List<IntPtr> newRefList)
        {
            // Remote entries are created with incoming true, and addPrev creates preview entries
            // with false.
            VideoViewData tmpVid = new VideoViewData(newCallID, true, newVid);

            // refList becomes a copy of newRefList, so later changes to the caller's list are not
            // seen. A null argument keeps the current refList.
            if (newRefList != null)
            {
                refList.Clear();
                
                foreach (IntPtr tmp in newRefList)
                {
                    refList.Add(tmp);
                }
            }

            // If already exist, - should not happen
            if (vidList.ContainsKey(newCallID))
            {
                CommonLogger.Warn("PanelVideoConf, addVid: Vid Key error - " + newCallID, null);
                WinProcListenerRestoreOrig(vidList[newCallID]);
                vidList[newCallID] = tmpVid;
                WinProcListenerInject(tmpVid);
                return;
            }

            vidList.Add(newCallID, tmpVid);
            // The entry is already in vidList when its hook is installed, so ListenWin32WndProc
            // can find the saved original procedure for this handle.
            WinProcListenerInject(tmpVid);
        }

        /// <summary>
        /// addPrev
        /// </summary>
        /// <param name="newCallID">Unique CallID</param>
        /// <param name="newVid">Local camera view video channel ID</param>
        /// <param name="newRefList">List of all active video channel IDs</param>
        public void addPrev(String newCallID, IntPtr newVid, List<IntPtr> newRefList)
        {
            VideoViewData tmpVid = new VideoViewData(newCallID, false, newVid);

            if (newRefList != null)
            {
                refList.Clear();

                foreach (IntPtr tmp in newRefList)
                {
                    refList.Add(tmp);
                }
            }

            // If already exist, - should not happen
            if (prevList.ContainsKey(newCallID))
            {
                // Same duplicate handling as addVid: unhook the old entry, replace it, then hook
                // the new one.
                CommonLogger.Warn("PanelVideoConf, addPrev: Prev Key error - " + newCallID, null);
                WinProcListenerRestoreOrig(prevList[newCallID]);
                prevList[newCallID] = tmpVid;
                WinProcListenerInject(tmpVid);
                return;
            }

            prevList.Add(newCallID, tmpVid);
            // Added before hooking so the window procedure can find this entry.
            WinProcListenerInject(tmpVid);
        }

        public int getConfVidCount()
        {
            // Counts every remote entry, including those whose handle is not in refList and so is
            // not laid out.
            return vidList.Count;
        }

        /// <summary>
        /// removeVid
        /// </summary>
        /// <param name="newCallID"></param>
        public bool removeVid(String newCallID, List<IntPtr> newRefList = null)
        {
            // Same refList replacement as in addVid. A null argument keeps the current list.
            if (newRefList != null)
            {
                refList.Clear();

                foreach (IntPtr tmp in newRefList)
                {
                    refList.Add(tmp);
                }
            }

            if (vidList.ContainsKey(newCallID))
            {
                VideoViewData tmpVvd = getVidElement(newCallID);
                // bigDisplay is cleared so resizeVid does not look for a removed entry. The layout
                // itself changes only when resizeVid is called next.
                if (bigDisplay == tmpVvd)
                    bigDisplay = null;

                // Restore Orig WinProc
                WinProcListenerRestoreOrig(tmpVvd);

                // The original procedure is restored before removal, because afterwards
                // ListenWin32WndProc could no longer find this handle. The method returns true
                // only when the call ID was present.
                vidList.Remove(newCallID);
                return true;
            }

            return false;
        }

        /// <summary>
        /// removePrev
        /// </summary>
        /// <param name="newCallID"></param>
        public void removePrev(String newCallID, List<IntPtr> newRefList = null)
        {
            if (newRefList != null)
            {
                refList.Clear();

                foreach (IntPtr tmp in newRefList)
                {
                    refList.Add(tmp);
                }
            }

            if (prevList.ContainsKey(newCallID))
            {
                // The window is unhooked before the entry holding its saved procedure is removed.
                WinProcListenerRestoreOrig(prevList[newCallID]);
                prevList.Remove(newCallID);
            }
        }

        /// <summary>
        /// Resize Video Layout
        /// </summary>
        public void resizeVid()
        {
            // Builds the display order: remote entries first, then previews. tmpAddedVids keeps a
            // handle that appears in several entries from being placed twice.
            List<VideoViewData> tmpVidArray = new List<VideoViewData>();
            List<IntPtr> tmpAddedVids = new List<IntPtr>();

            // Get Video's first
            foreach (KeyValuePair<String, VideoViewData> entry in vidList)
            {
                if (refList.Contains(entry.Value.vid) && !tmpAddedVids.Contains(entry.Value.vid))
                {
                    tmpVidArray.Add(entry.Value); 
                    tmpAddedVids.Add(entry.Value.vid);
                }
            }

            // Append Prev videos
            if (OwnsVideo !=false){
                foreach (KeyValuePair<String, VideoViewData> entry in prevList)
                {
                    if (refList.Contains(entry.Value.vid) && !tmpAddedVids.Contains(entry.Value.vid))
                    {
                        tmpVidArray.Add(entry.Value);
                        tmpAddedVids.Add(entry.Value.vid);
                    }
                }
            }

            // With nothing active the method returns at once, and existing windows keep their
            // current position.
            int vidCount = tmpVidArray.Count;

            // Do not modify panel 
            if (vidCount == 0)
                return;
            
            // setup big display
            if (bigDisplay != null)
            {
                // An index of 0 means bigDisplay is already first, and -1 means it is not shown.
                // In either case the order is kept. Otherwise it swaps with slot 0: [A,B,C] with
                // bigDisplay C becomes [C,B,A].
                int indexOfVideo = tmpVidArray.IndexOf(bigDisplay);
                if (indexOfVideo > 0)
                {
                    tmpVidArray[indexOfVideo] = tmpVidArray[0];
                    tmpVidArray[0] = bigDisplay;
                    bigDisplay = tmpVidArray[0];
                }
            }

            Rectangle mainRect = this.ClientRectangle;
            Point mainRectPoint = new Point(mainRect.Width,mainRect.Height);
            int vidRowCount = 0;

            // Layout by count: 1 is overlay. 2 is overlay when OwnsVideo and prevList has entries,
            // else halves. 3 to 4 is halves, 5 to 6 is the 3x3 grid with a big first tile, 7 to 9
            // is the 3x3 grid, and 10 or more is 4x4. vidRowCount is the number of columns and
            // rows.
            if (vidCount == 1) 
            {
                vidLayout = VideoLayoutConfE.vleOverlay;
                vidRowCount = 1;
            }

            else if (vidCount == 2)
            {
                // 2017.12.08 - Added another option for 2 calls setup ... 2x PiP
                
                if (((prevList.Count > 0) && (OwnsVideo == true)))
                {
                        // Local + 1 remote
                        // Only 1 active remote call

                        vidLayout = VideoLayoutConfE.vleOverlay;  // default PiP
                        vidRowCount = 1;
                }
                else
                {
                        // 2 remotes
                        vidLayout = VideoLayoutConfE.vleDivideTwo;  // full layout
                        vidRowCount = 2;
                }
            }

            else if (vidCount <= 4)
                {
                    vidLayout = VideoLayoutConfE.vleDivideTwo;
                    vidRowCount = 2;
                }

            else if (vidCount <= 6)
            {
                vidLayout = VideoLayoutConfE.vleDivideSmartThree;
                vidRowCount = 3;
            }

            else if (vidCount <= 9)
            {
                vidLayout = VideoLayoutConfE.vleDivideThree;
                vidRowCount = 3;
            }

            else
            {
                vidLayout = VideoLayoutConfE.vleDivideFour;
                vidRowCount = 4;
            }

            float baseAspectRatio, finalViewAspectRatio;
            // 640x480 fixes the area that is filled to a 4:3 rectangle.
            PointF baseRes = new PointF(640, 480);   // width + height
            
            PointF finalView = new PointF(this.ClientSize.Width, this.ClientSize.Height);

            // displayAspectRatio > displayAspectRatioBase ? final x : final y
            bool finalLayout = ((finalView.X / baseRes.X) > (finalView.Y / baseRes.Y)); // if true calc height else width

            Point finalResolutionBase = new Point();  
            if (finalLayout == true)
            {
                finalResolutionBase.Y = this.ClientSize.Height ; // panel view Height
                finalResolutionBase.X = Math.Min((int)(finalView.Y * baseRes.X/ baseRes.Y), this.ClientSize.Width);  // Width
            }
            else
            {
                finalResolutionBase.X = this.ClientSize.Width; // panel view Width
                finalResolutionBase.Y = Math.Min((int)(finalView.X * baseRes.Y / baseRes.X), this.ClientSize.Height); // panel view Height
            }

            // stepX and stepY are the regular cell size. stepLX and stepLY take up the rounding
            // remainder so the cells add up to the full area. Example: a 533 width in thirds gives
            // stepX 177 and stepLX 533-354=179.
            int stepX = 0, stepLX = 0, stepY = 0, stepLY = 0;  // step distance = size for all inside

            switch (vidLayout) 
            {
                
                // Quick PiP version
                case VideoLayoutConfE.vleOverlay:
                    // In the overlay the main window fills the 4:3 area and the small one is 0.33
                    // of it, truncated. For 533x400 that is 175x132.
                    stepX = finalResolutionBase.X;
                    stepLX = (int)(finalResolutionBase.X * 0.33);

                    stepY = finalResolutionBase.Y;
                    stepLY = (int)(finalResolutionBase.Y * 0.33);
                    break;

                case VideoLayoutConfE.vleDivideTwo :
                    stepX = finalResolutionBase.X / 2;
                    stepLX = finalResolutionBase.X - stepX; 

                    stepY = finalResolutionBase.Y / 2;
                    stepLY = finalResolutionBase.Y - stepY;                
                    break;

                case VideoLayoutConfE.vleDivideThree:
                case VideoLayoutConfE.vleDivideSmartThree:
                
                    stepX = finalResolutionBase.X / 3;
                    stepLX = finalResolutionBase.X - 2 * stepX;

                    stepY = finalResolutionBase.Y / 3;
                    stepLY = finalResolutionBase.Y - 2 * stepY;
                    break;

                default: // more than 4
                    stepX = finalResolutionBase.X /4;
                    stepLX = finalResolutionBase.X - 3 * stepX;

                    stepY = finalResolutionBase.Y /4;
                    stepLY = finalResolutionBase.Y - 3 * stepY;
                    break;
                
            }  
            
            if (vidLayout == VideoLayoutConfE.vleOverlay)
            {
                int x = 0, y = 0;

                // The area is centred only when at least 2 pixels are spare, otherwise it starts
                // at 0. In an 800x400 client with a 533-wide area, x=(800-533)/2=133.
                if (mainRect.Width >= (stepX) + 2)
                    x = (ClientSize.Width - stepX) / 2;

                if (mainRect.Height >= (stepY) + 2)
                    y = (ClientSize.Height - stepY) / 2;

                // Start resize win

                if (tmpVidArray[0].panelOwner != (Control)this)
                {
                    SetParent(tmpVidArray[0].vid, (IntPtr)this.Handle);
                    tmpVidArray[0].panelOwner = this;
                }

                if (tmpVidArray.Count>1)
                    if (tmpVidArray[1].panelOwner != (Control)this)
                    {
                        SetParent(tmpVidArray[1].vid, (IntPtr)this.Handle);
                        tmpVidArray[1].panelOwner = this;
                    }

                // The count passed here is only an initial size hint for the batch. At most two
                // windows are queued in this branch.
                IntPtr aux = BeginDeferWindowPos(vidCount);

                // IntPtr hWndInsertAfter // window hande to INSERT after Small or to be placed Larger it on TOP
                aux = DeferWindowPos(aux, tmpVidArray[0].vid, (IntPtr)0, x, y, stepX, stepY, DeferWindowPosCommands.SWP_NOACTIVATE | DeferWindowPosCommands.SWP_NOZORDER | DeferWindowPosCommands.SWP_NOOWNERZORDER | DeferWindowPosCommands.SWP_NOCOPYBITS);

                if (tmpVidArray.Count > 1)
                {
                    // The small window sits in the bottom-left corner of the main one. Example:
                    // the main window at (133,0) 533x400 puts the small one at (133,268) 175x132.
                    // NOZORDER leaves stacking unchanged, so which window shows on top depends on
                    // the existing z-order.
                    aux = DeferWindowPos(aux, tmpVidArray[1].vid, (IntPtr)0, x, y + stepY - stepLY, stepLX, stepLY, DeferWindowPosCommands.SWP_NOACTIVATE | DeferWindowPosCommands.SWP_NOZORDER | DeferWindowPosCommands.SWP_NOOWNERZORDER | DeferWindowPosCommands.SWP_NOCOPYBITS);
                }

                // DeferWindowPos returns zero on failure, and then the batch is not ended.
                if (aux != IntPtr.Zero)
                {
                    EndDeferWindowPos(aux);
                }
                // The grid placement below applies only to the divided layouts.
                return;
            }

            // Take ownership of all video windows
            for (int i = 0; i < vidCount; i++)
            {
                // Reparents every shown window before any positions are queued, so their
                // coordinates are relative to this control.
                if (((tmpVidArray[i].panelOwner == null) || (tmpVidArray[i].panelOwner != (Control)this)))
                {
                    tmpVidArray[i].panelOwner = this;
                    SetParent(tmpVidArray[i].vid, (IntPtr)this.Handle);
                }
            }

            IntPtr tmpHandle = BeginDeferWindowPos(vidCount);

            int resizedLeft = 0, resizedTop = 0; // Left / Top AFTER resize..
            
            // The grid's total width, stepX*(n-1)+stepLX, equals the 4:3 area width and is centred
            // when 2 or more pixels are spare. Example: halves in an 800x400 client give
            // 266+267=533, so resizedLeft is 133.
            if (this.ClientSize.Width >= (stepX * (vidRowCount - 1) + stepLX + 2))
                resizedLeft = (this.ClientSize.Width - (stepX * (vidRowCount - 1) + stepLX)) / 2;


            if (this.ClientSize.Height >= (stepY * (vidRowCount - 1) + stepLY + 2))
                resizedTop = (this.ClientSize.Height - (stepY * (vidRowCount - 1) + stepLY)) / 2;

            int nextX = 0, nextY = 0;

            // In the big-first-tile layout, slot 0 spans 2x2 cells starting one row down at column
            // 0, that is columns 0 to 1 and rows 1 to 2.
            if (vidLayout == VideoLayoutConfE.vleDivideSmartThree)
                tmpHandle = DeferWindowPos(tmpHandle, tmpVidArray[0].vid, (IntPtr)0, resizedLeft, resizedTop + stepY , stepX * 2, stepY * 2, DeferWindowPosCommands.SWP_NOACTIVATE | DeferWindowPosCommands.SWP_NOZORDER | DeferWindowPosCommands.SWP_NOOWNERZORDER | DeferWindowPosCommands.SWP_NOCOPYBITS);

            int j;
            // The grid loop then skips slot 0, which is already placed.
            if (vidLayout == VideoLayoutConfE.vleDivideSmartThree)
                j = 1;
            else
                j = 0;

            for (int i = j; i < vidCount; i++)
            {
                // Each tile's position comes from its cell index times the regular step, offset by
                // the centring values.
                int myLeft = resizedLeft + nextX * stepX , myTop = resizedTop + nextY * stepY; 
                int sizeH = stepY, sizeW = stepX;
                
                if ((tmpVidArray[i].panelOwner != (Control)this))
                {
                    SetParent(tmpVidArray[i].vid, (IntPtr)this.Handle);
                    tmpVidArray[i].panelOwner = this;
                }

                tmpHandle = DeferWindowPos(tmpHandle, tmpVidArray[i].vid, (IntPtr)0, myLeft  , myTop , sizeW  , sizeH , DeferWindowPosCommands.SWP_NOACTIVATE  | DeferWindowPosCommands.SWP_NOZORDER | DeferWindowPosCommands.SWP_NOOWNERZORDER | DeferWindowPosCommands.SWP_NOCOPYBITS);
                nextX++;
                // Wraps to the next row. In the big-first-tile layout the wrap goes to column 2,
                // which is the only free column beside the big tile. With 6 windows, slots 1 to 3
                // fill row 0, slot 4 goes to (2,1) and slot 5 to (2,2). In the plain grids the
                // wrap goes to column 0: with 7 windows in 3x3, slot 6 lands at (0,2).
                if (nextX == vidRowCount)
                {
                    if( vidLayout == VideoLayoutConfE.vleDivideSmartThree)
                    {                                                   
                        nextY++;
                        nextX = 2;
                    }
                    else
                    {
                        nextY++;
                        nextX = 0;
                    }
                }
            }

            // DeferWindowPos returns zero on failure, and then EndDeferWindowPos is skipped.
            if (tmpHandle != IntPtr.Zero)
            {
                EndDeferWindowPos(tmpHandle);                
            }            
        }

        /// <summary>
        /// Clear 
        /// </summary>
        public void Clear()
        {
            // Each window gets its original procedure back while its entry, which holds the saved
            // pointer and the delegate, is still reachable.
            foreach (KeyValuePair<String, VideoViewData> entry in vidList)
                WinProcListenerRestoreOrig(entry.Value);

            vidList.Clear();

            foreach (KeyValuePair<String, VideoViewData> entry in prevList)
                WinProcListenerRestoreOrig(entry.Value);

            prevList.Clear();

            refList.Clear();
            // Cleared so a later resizeVid does not look for an entry that no longer exists.
            bigDisplay = null;
        }

        /// <summary>
        /// Update Views
        /// </summary>
        public void performViewsUpdate()
        {
            // The active window handles come from AppCenter, and refList becomes a copy of them.
            // The layout is not redone here.
            List<IntPtr> tmpRefList = AppCenter.Instance.GetVidWinList();

            // Update refList
            refList.Clear();
    
            foreach (IntPtr tmp in tmpRefList)
            {
                refList.Add(tmp);
            }

            // Removed PREV from vidLayout
            if (OwnsVideo==true)
            {
                // Keys are collected first and removed afterwards, because removing from a
                // Dictionary while enumerating it throws InvalidOperationException.
                List<String> removePrevList = new List<string>();
                foreach (KeyValuePair<String, VideoViewData> entry in prevList)
                {
                    if (!tmpRefList.Contains(entry.Value.vid))
                    {
                        removePrevList.Add(entry.Key);
                    }
                }

                foreach (String tmp in removePrevList)
                {
                    // Each stale preview is unhooked before its entry is dropped.
                    WinProcListenerRestoreOrig(prevList[tmp]);
                    prevList.Remove(tmp);
                }

                // 2017.05.11 ... Restart PREV ONLY in one case: last active call HUPis, buts still have minimized (hide local PREV wind), but exist active task (example of commctr)
                if (prevList.Count == 0 && tmpRefList.Count > 0 && AppCenter.Instance.HaveActiveCalls() == true)
                {
                    // Start local-cam view
                    CommonLogger.Debug("PanelVideoConf, performViewsUpdate: StartLocalCameraPreview calling", null);
                    // The preview is restarted only when every preview entry is gone while there
                    // are still active video windows and active calls.
                    AppCenter.Instance.StartLocalCameraPreview(true);
                }
            }
        }

        #region PanelVideoConfeDrag
        /// <summary>
        /// allowPanelDrag gates the start of a drag. isPanelDraging is true from MouseDown until
        /// MouseUp.
        /// </summary>
        bool allowPanelDrag = false;
        bool isPanelDraging = false;
        /// <summary>
        /// pos_mem is the panel location in parent coordinates and mou_mem is the press point in
        /// screen coordinates, both captured at MouseDown.
        /// </summary>
        Point pos_mem;    //panel location
        Point mou_mem;    //mouse pointer location

        public bool AllowPanelDrag
        {
            get { return allowPanelDrag; }
            set { allowPanelDrag = value; }
        }

        void PanelVideoConf_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // With dragging disabled, no drag starts. Turning it off during a drag does not stop
            // that drag before MouseUp.
            if (allowPanelDrag == false)
                return;

            pos_mem = new Point(this.Left, this.Top);
            // Screen coordinates are used because client coordinates shift as the panel moves and
            // would distort the delta.
            mou_mem = this.PointToScreen(new Point(e.X, e.Y));
            isPanelDraging = true;
        }

        void PanelVideoConf_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (isPanelDraging)
            {
                Point dif = this.PointToScreen(new Point(e.X, e.Y));
                // The new location is the start location plus the mouse movement on screen.
                // Example: a panel at (10,20) pressed at (300,300) with the mouse now at (320,290)
                // moves to (30,10).
                this.Location = new Point(
                    pos_mem.X + dif.X - mou_mem.X,
                    pos_mem.Y + dif.Y - mou_mem.Y);
            }
        }

        void PanelVideoConf_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Ends any drag whether or not dragging is allowed.
            isPanelDraging = false;
        }
        
        #endregion

    } // PanelVideoConf

} // 
