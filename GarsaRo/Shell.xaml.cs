/*
 * Main application window for a Prism/MEF shell. The constructor names its content regions,
 * navigates the first three of them and hands the window to the shared WindowsModel. The right
 * panel is opened and closed by animating the window's width. HideRightPanel and ShowRightPanel
 * set a busy flag and call animateWindow, whose storyboard completion fixes the final column
 * layout, clears the flags and calls NotifyCollapseClients. Maximize is handled by hand: the
 * window is kept in Normal state, sized to the screen's working area and blocked from moving
 * through a message hook. Tray minimizing, taskbar flashing under a mutex, and closing notices to
 * registered app-state clients under a reader-writer lock complete the window's duties.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Regions;
using GarsaRo.Infrastructure;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Reflection;
using System.Windows.Media.Animation;

using System.Windows.Interop;
using System.Threading;

namespace GarsaRo
{
    [Export(typeof(ICollapsWindow))]
    [Export(typeof(Shell))]
    [Export(typeof(IAppState))]
    public partial class Shell : Window, ICollapsWindow, IAppState
    {
        IRegionManager regionManager;

        /// <summary>
        /// Set only when the constructor gets a non-null region manager; the shadow-hiding and
        /// panel-collapse code calls into it, so those paths need a fully constructed shell.
        /// </summary>
        private WindowsModel mWindModel;

        /// <summary>
        /// Kept free of duplicates by registerClient; every entry is told about state changes in
        /// NotifyCollapseClients.
        /// </summary>
        List<ICollapsWindowClient> collapsClients = new List<ICollapsWindowClient>();

        /// <summary>
        /// Read once, when the shell is constructed; the resource must be a boxed double, or the
        /// cast throws.
        /// </summary>
        private double frameWidth = (double)Application.Current.Resources["FormBorderOneWidth"];
        /// <summary>
        /// Target width for showing the right panel; 0 means ShowRightPanel recomputes it from the
        /// current FormWidth.
        /// </summary>
        private double mExpandedWidth;
        private Boolean mIsRightVisible = false;
        /// <summary>
        /// IsHiding and IsShowing are set before an animation starts and cleared in its completion
        /// handler, so repeated calls during the half-second animation are ignored.
        /// </summary>
        private Boolean mIsHiding = false;
        private Boolean mIsShowing = false;
        /// <summary>
        /// Last width reported by SizeChanged, used to size the left column while the right panel
        /// opens.
        /// </summary>
        private double mFormWidth;

        private double ExpandedWidth
        {
            get { return mExpandedWidth; }
            set { mExpandedWidth = value; }
        }
        public Boolean IsRightVisible
        {
            get { return mIsRightVisible; }
            set { mIsRightVisible = value; }
        }
        public Boolean IsHiding
        {
            get { return mIsHiding; }
            set { mIsHiding = value; }
        }
        public Boolean IsShowing
        {
            get { return mIsShowing; }
            set { mIsShowing = value; }
        }

        private double FormWidth
        {
            get { return mFormWidth; }
            set { mFormWidth = value; }
        }

        #region system_titlebar_buttons_process

        /// <summary>
        /// Created lazily on the first MinToTray and then reused, so event handlers are attached
        /// only once.
        /// </summary>
        System.Windows.Forms.NotifyIcon _notifyIcon;
        /// <summary>
        /// Makes the tray balloon appear only the first time the window goes to the tray.
        /// </summary>
        bool _balloonShown;
        private void HandleNotifyIconOrBalloonClicked(object sender, EventArgs e)
        {
            ResFromTray();
        }

        public void MinToTray()
        {
            Hide();
            if (_notifyIcon == null)
            {
                _notifyIcon = new System.Windows.Forms.NotifyIcon();
                // Uses the icon associated with the entry assembly's executable file.
                _notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location);
                _notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(HandleNotifyIconOrBalloonClicked);
                _notifyIcon.BalloonTipClicked += new EventHandler(HandleNotifyIconOrBalloonClicked);
                _notifyIcon.Text = Title;
            }
            // With the taskbar button off, the tray icon is the only way back to the window,
            // through a click on the icon or its balloon.
            ShowInTaskbar = false;
            _notifyIcon.Visible = true;
            if (!_balloonShown)
            {
                string title = ConfigurationData.APPLICATION_NAME_SHORT;
                // Shows for 1000 ms with no title, the short application name as text and no icon.
                _notifyIcon.ShowBalloonTip(1000, null, title, System.Windows.Forms.ToolTipIcon.None);
                _balloonShown = true;
            }
        }

        public void ResFromTray()
        {
            Show();
            ShowInTaskbar = true;
            if (_notifyIcon != null)
                _notifyIcon.Visible = false;
        }

        /// <summary>
        /// Brings the window back whether it was hidden in the tray, minimized or both; a minimized
        /// window is restored to Normal.
        /// </summary>
        public void ResFromTrayOrMin()
        {
            if(this.Visibility != Visibility.Visible)
            {
                Show();
                ShowInTaskbar = true;
                if (_notifyIcon != null)
                    _notifyIcon.Visible = false;
            }

            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
        }

        #endregion

        #region shell_window_expanding

        public void HideRightPanel()
        {
            // No-op when the panel is already hidden or a hide animation is running.
            if (IsRightVisible == false || IsHiding == true)
                return;

            IsHiding = true;

            // Forgetting the expanded width makes the next ShowRightPanel size itself from the
            // window width at that time.
            ExpandedWidth = 0;

            // Collapsed width is the left column plus both borders; for example, a 300 px column
            // with 2 px borders gives 304.
            animateWindow(false, LeftColumn.Width.Value + 2 * frameWidth);
        }

        public void ShowRightPanel()
        {
            if (IsRightVisible == true || IsShowing == true)
                return;

            IsShowing = true;

            // First open, or after a hide: the window grows by 300 px, so a 304 px window animates
            // to 604.
            if (ExpandedWidth == 0)
                ExpandedWidth = FormWidth + 300;

            // In the shell's own maximized mode, the right panel fills the whole working-area
            // width of the current screen.
            if (isMaximized)
            {
                WpfScreen scr = WpfScreen.GetScreenFrom(this);
                ExpandedWidth = scr.WorkingArea.Width ;
            }

            animateWindow(true, ExpandedWidth);
        }

        #endregion

        #region shell_current_content_shadows

        public void ShowRightShadow(double margin)
        {
            CurrentViewShadow.Visibility = Visibility.Visible;
            // The same margin is applied on all four sides of the shadow content.
            CurrentViewShadowContent.Margin = new Thickness(margin);
        }

        public void HideRightShadow()
        {
            mWindModel.ClearShadowView();
            CurrentViewShadow.Visibility = Visibility.Collapsed;
        }

        public void ShowRightSmallShadow(double fromBottom)
        {
            CurrentViewSmallShadow.Visibility = Visibility.Visible;
            // 5 px on the left, top and right; only the bottom gap varies.
            CurrentViewSmallShadowContent.Margin = new Thickness(5, 5, 5, fromBottom);
        }

        public void HideRightSmallShadow()
        {
            mWindModel.ClearSmallShadowView();
            CurrentViewSmallShadow.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region shell_window_animation


        /// <summary>
        /// Animates Width over 0.5 s, speeding up for the first 40 % of it. While the window grows,
        /// column 0 is pinned to its current size so that only the star-sized right column takes
        /// the new space; the completion handler then sets the final widths and limits.
        /// </summary>
        private void animateWindow(Boolean show, double endWidth)
        {
            //true - ShowRightPanel, false - HideRightPanel

            DoubleAnimation ani = new DoubleAnimation();
            ani.Duration = new Duration(TimeSpan.FromSeconds(0.50));
            ani.AccelerationRatio = 0.4;
            ani.AutoReverse = false;
            ani.To = endWidth;


            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(ani);
            // The target is found by name in the window's name scope (Begin(this)), so the window
            // must have a Name.
            Storyboard.SetTargetName(ani, this.Name);
            Storyboard.SetTargetProperty(ani, new PropertyPath(Window.WidthProperty));

            if (show == true)
            {
                GridLength glTmp;

                glTmp = new GridLength(MainGrid.ColumnDefinitions[0].Width.Value, GridUnitType.Pixel);
                // Min and max both equal the form width minus both borders; for example, 304 - 2*2
                // = 300, so the left column cannot stretch during the animation.
                MainGrid.ColumnDefinitions[0].MinWidth = FormWidth - 2 * frameWidth;
                MainGrid.ColumnDefinitions[0].MaxWidth = MainGrid.ColumnDefinitions[0].MinWidth;
                MainGrid.ColumnDefinitions[0].Width = glTmp;

                glTmp = new GridLength(5, GridUnitType.Pixel);
                MainGrid.ColumnDefinitions[1].Width = glTmp;

                glTmp = new GridLength(1, GridUnitType.Star);
                MainGrid.ColumnDefinitions[2].Width = glTmp;

                // Lifts the 300 px cap left by a collapse, so the animation is not clamped.
                this.MaxWidth = 5000;
                CurrentViewContent.Visibility = Visibility.Visible;
                ContentGridSplitter.Visibility = Visibility.Visible;
                storyboard.Completed += (sender, e) =>
                {
                    // Removing the animation releases its held final value; without this, the
                    // local Width set next, and later manual resizes, would not take effect.
                    this.BeginAnimation(Window.WidthProperty, null);
                    this.Width = endWidth;
                    // After expanding, the left column may be resized only between 200 and 300 px,
                    // and the window no narrower than 530 px.
                    this.MinWidth = 530;

                    MainGrid.ColumnDefinitions[0].Width = new GridLength(300, GridUnitType.Pixel);
                    MainGrid.ColumnDefinitions[0].MinWidth = 200;
                    MainGrid.ColumnDefinitions[0].MaxWidth = 300;

                    IsRightVisible = true;
                    IsShowing = false;

                    NotifyCollapseClients();
                };
            }
            else
            {
                // Lowered before shrinking so the animation can reach a target below the 530 px
                // minimum set after an expand.
                this.MinWidth = 200;
                storyboard.Completed += (sender, e) =>
                {
                    this.BeginAnimation(Window.WidthProperty, null);
                    this.Width = endWidth;
                    // The current view is cleared only after the shrink has finished, so it stays
                    // visible while the window narrows.
                    mWindModel.ClearCurrentView();
                    CurrentViewContent.Visibility = Visibility.Hidden;
                    ContentGridSplitter.Visibility = Visibility.Hidden;

                    MainGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                    MainGrid.ColumnDefinitions[0].MinWidth = 0;
                    MainGrid.ColumnDefinitions[0].MaxWidth = double.PositiveInfinity;

                    MainGrid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
                    MainGrid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Pixel);
                    // Caps the collapsed window at 300 px until the next expand lifts the limit.
                    this.MaxWidth = 300;
                    IsRightVisible = false;
                    IsHiding = false;

                    NotifyCollapseClients();
                };
            }


            storyboard.Begin(this);
        }
        #endregion

        #region shell_window_collapse_clients

        /*=======================================================Collapse Clients===========================================================*/

        public void registerClient(ICollapsWindowClient client)
        {
            // Registering the same client twice has no effect.
            if (!collapsClients.Contains(client))
                collapsClients.Add(client);
        }

        public void unregisterClient(ICollapsWindowClient client)
        {
            if (collapsClients.Contains(client))
                collapsClients.Remove(client);
        }

        /* ======================================== System Window Styles ======================================== */

        private Boolean mIsFlashing = false;

        /// <summary>
        /// Serializes the check-and-set in StartFlash and StopFlash; WaitOne has no timeout.
        /// </summary>
        private Mutex mIsFlashingMutex = new Mutex();

        public void StartFlash()
        {
            mIsFlashingMutex.WaitOne();

            if (!mIsFlashing)
                mIsFlashing = WindowFlasher.FlashWindow(this, uint.MaxValue);
            
            mIsFlashingMutex.ReleaseMutex();
        }

        public void StopFlash()
        {
            mIsFlashingMutex.WaitOne();

            if (mIsFlashing)
            {
                mIsFlashing = false;
                WindowFlasher.StopFlashingWindow(this);
            }

            mIsFlashingMutex.ReleaseMutex();
        }

        /// <summary>
        /// Called after every panel animation, window state change, activation and deactivation; an
        /// active window also stops any taskbar flashing.
        /// </summary>
        private void NotifyCollapseClients()
        {
            foreach (ICollapsWindowClient client in collapsClients)
                client.NotifyStateChanged(this.WindowState, this.IsActive, IsRightVisible, isMaximized);

            if (this.IsActive)
                StopFlash();
        }

        /* ======================================== Maximize Content ======================================== */

        private void FormCaptionContent_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button press on the caption drags the window.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }


        /// <summary>
        /// Bounds captured on entering the custom maximized mode; leaving that mode restores them.
        /// </summary>
        Rect normalBounds;

        /// <summary>
        /// Tracks the custom maximized mode, since WindowState is put back to Normal in both cases.
        /// </summary>
        Boolean isMaximized = false;

        /// <summary>
        /// A system maximize request toggles the mode. The first request fills the working area and
        /// the next one restores normalBounds. Setting WindowState to Normal raises this event
        /// again, but then neither branch matches, so only the clients are notified.
        /// </summary>
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Maximized && isMaximized == false)
            {
                // Reverting to Normal keeps the system maximize from taking over; the size and
                // position are then set explicitly from the screen's working area.
                this.WindowState = WindowState.Normal;
                isMaximized = true;

                normalBounds = this.RestoreBounds;

                WpfScreen scr = WpfScreen.GetScreenFrom(this);
                this.Height = scr.WorkingArea.Height;
                this.Top = scr.WorkingArea.Top;
                this.Left = scr.WorkingArea.Left;

                // Width is changed only when the right panel is open, by animating it to the full
                // working-area width.
                if (IsRightVisible == true)
                {
                    ExpandedWidth = scr.WorkingArea.Width;
                    animateWindow(true, ExpandedWidth);
                }

                // The resize grip and system moving are both disabled while in this mode.
                this.ResizeMode = ResizeMode.NoResize;
                SetMovable(false);
            }
            else if (this.WindowState == WindowState.Maximized && isMaximized == true)
            {
                this.WindowState = WindowState.Normal;
                isMaximized = false;

                this.Top = normalBounds.Top;
                this.Left = normalBounds.Left;
                this.Width = normalBounds.Width;
                this.Height = normalBounds.Height;

                if (IsRightVisible == true)
                {
                    // The expanded panel goes back to the width the window had before maximizing.
                    ExpandedWidth = normalBounds.Width;
                    animateWindow(true, ExpandedWidth);
                }

                this.ResizeMode = ResizeMode.CanResizeWithGrip;
                SetMovable(true);
            }

            NotifyCollapseClients();
        }

        /// <summary>
        /// Hooks the window's message loop; the window handle must exist, so this works only after
        /// the window has been created.
        /// </summary>
        private void SetMovable(Boolean enable)
        {
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);

            if (enable)
                source.RemoveHook(WndProc);
            else
                source.AddHook(WndProc);
        }

        #region drag_form_disable

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case 0x0112: //WM_SYSCOMMAND
                    // The low four bits of a system-command value are masked off before comparing
                    // the command.
                    int command = wParam.ToInt32() & 0xfff0;
                    if (command == 0xF010) //SC_MOVE
                    {
                        // Marking SC_MOVE as handled stops the default move processing, so the
                        // system move command cannot move the window.
                        handled = true;
                    }
                    break;
                default:
                    break;
            }

            // The return value is used only when handled is true; zero means the message was
            // processed.
            return IntPtr.Zero;
        }


        #endregion

        #region form_resize

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps FormWidth current for ShowRightPanel and animateWindow.
            FormWidth = e.NewSize.Width;
        }

        /// <summary>
        /// Set by a mouse-down on one of the resize rectangles and cleared by mouse-up; moves are
        /// ignored while it is false.
        /// </summary>
        private bool ResizeInProcess = false;
        private void Resize_Init(object sender, MouseButtonEventArgs e)
        {
            Rectangle senderRect = sender as Rectangle;
            if (senderRect != null)
            {
                ResizeInProcess = true;
                senderRect.CaptureMouse();
            }
        }

        private void Resize_End(object sender, MouseButtonEventArgs e)
        {
            Rectangle senderRect = sender as Rectangle;
            if (senderRect != null)
            {
                ResizeInProcess = false;
                senderRect.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// The pointer position relative to the window becomes the new size plus 5 px; for example,
        /// a pointer at x = 795 on ResizeWidthRight sets Width to 800. Results that are not
        /// positive are ignored. Which dimensions change depends on the rectangle's name.
        /// </summary>
        private void Resizeing_Form(object sender, MouseEventArgs e)
        {
            if (ResizeInProcess)
            {
                Rectangle senderRect = sender as Rectangle;
                if (senderRect != null)
                {
                    double width, height;
                    width = e.GetPosition(this).X;
                    height = e.GetPosition(this).Y;
                    // Capture is taken again on every move, so the rectangle keeps getting mouse
                    // events while the pointer is outside it.
                    senderRect.CaptureMouse();

                    if (senderRect.Name == "ResizeWidthRight")
                    {
                        width += 5;
                        if (width > 0)
                        {
                            Console.WriteLine(String.Format("{0}, {1}, {2},{3}", this.MaxWidth, this.Width, width, frameGrid.MaxWidth));
                            this.Width = width;
                        }
                    }

                    else if (senderRect.Name == "ResizeHeigth")
                    {
                        height += 5;
                        if (height > 0)
                            this.Height = height;
                    }
                    else if (senderRect.Name == "ResizeBothRight")
                    {
                        width += 5;
                        if (width > 0)
                            this.Width = width;
                        height += 5;
                        if (height > 0)
                            this.Height = height;
                    }
                    
                }
            }
        }

        #endregion

        #endregion

        #region application_exit
        /// <summary>
        /// Register and Unregister take the writer lock; the closing notice takes the reader lock
        /// while it iterates.
        /// </summary>
        private List<IAppStateClient> mAppStateClients = new List<IAppStateClient>();
        private ReaderWriterLock mAppStateClientsLock = new ReaderWriterLock();

        public void RegisterAppStateClient(IAppStateClient client)
        {
            // A timeout of -1 waits without limit.
            mAppStateClientsLock.AcquireWriterLock(-1);
            {
                if (mAppStateClients.Contains(client) == false)
                    mAppStateClients.Add(client);
            }
            mAppStateClientsLock.ReleaseWriterLock();
        }

        public void UnregisterAppStateClient(IAppStateClient client)
        {
            mAppStateClientsLock.AcquireWriterLock(-1);
            {
                if (mAppStateClients.Contains(client) == true)
                    mAppStateClients.Remove(client);
            }
            mAppStateClientsLock.ReleaseWriterLock();
        }

        private void AppStateClientsNotifyClosing()
        {
            // The reader lock keeps the list from changing while clients are being notified.
            mAppStateClientsLock.AcquireReaderLock(-1);
            {
                foreach (IAppStateClient client in mAppStateClients)
                    client.NotifyAppClosing();
            }
            mAppStateClientsLock.ReleaseReaderLock();
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Clients are notified; the close itself is never cancelled here.
            AppStateClientsNotifyClosing();
        }

        #endregion

        #region other_content

        private void MainWindow_Activated(object sender, EventArgs e)
        {
            // Activation changes are passed on, and NotifyCollapseClients stops flashing once the
            // window is active.
            NotifyCollapseClients();
        }

        private void MainWindow_Deactivated(object sender, EventArgs e)
        {
            NotifyCollapseClients();
        }

        #endregion

        [ImportingConstructor]
        public Shell(IRegionManager manager, WindowsModel windModel)
        {
            // With a null manager the method returns right after InitializeComponent, leaving the
            // regions, the model and the navigation unset.
            InitializeComponent();

            if (manager == null)
                return;

            this.regionManager = manager;

            mWindModel = windModel;

            windModel.MainWindow = this;
            windModel.MainCollapseWindow = this;

            windModel.Application = Application.Current;

            // Name and version come from the assembly that defines the type of
            // Application.Current.MainWindow, which must be set by now.
            windModel.ApplicationName = Application.Current.MainWindow.GetType().Assembly.GetName().Name;
            windModel.ApplicationVersion = Application.Current.MainWindow.GetType().Assembly.GetName().Version.ToString();

            // Every content host gets the region manager and a region name before any navigation
            // is requested for those names.
            RegionManager.SetRegionManager(this.FormCaptionContent, regionManager);
            RegionManager.SetRegionName(this.FormCaptionContent, "RegionFormCaption");

            RegionManager.SetRegionManager(this.MainMenuContent, regionManager);
            RegionManager.SetRegionName(this.MainMenuContent, "RegionMainMenu");

            RegionManager.SetRegionManager(this.BaseViewContent, regionManager);
            RegionManager.SetRegionName(this.BaseViewContent, "RegionBaseView");

            RegionManager.SetRegionManager(this.CurrentViewContent, regionManager);
            RegionManager.SetRegionName(this.CurrentViewContent, "RegionCurrentView");

            RegionManager.SetRegionManager(this.CurrentViewShadowContent, regionManager);
            RegionManager.SetRegionName(this.CurrentViewShadowContent, "RegionCurrentViewShadow");

            RegionManager.SetRegionManager(this.CurrentViewSmallShadowContent, regionManager);
            RegionManager.SetRegionName(this.CurrentViewSmallShadowContent, "RegionCurrentViewSmallShadow");

            RegionManager.SetRegionManager(this.InformationContent, regionManager);
            RegionManager.SetRegionName(this.InformationContent, "RegionInformation");

            // Only the caption, main menu and base view get initial views; the other regions stay
            // empty until something navigates them.
            regionManager.RequestNavigate("RegionFormCaption", new Uri("FormCaptionViewBasic", UriKind.Relative));
            regionManager.RequestNavigate("RegionMainMenu", new Uri("MainMenuViewBasic", UriKind.Relative));
            regionManager.RequestNavigate("RegionBaseView", new Uri("ContactsListViewBasic", UriKind.Relative));

            // Called last, once all regions are registered on the manager.
            windModel.ConnectRegionListeners();
        }
    }
}
