/*
 * A WPF window serves as the wall surface for the PeerMedia inform wall and as the NSSModel wall
 * window. When it loads, it stores its native handle, turns itself into a tool window and raises
 * OnLoadChanged. Load(false) performs a hidden load that sets m_bDisappear; the NSSModel Show
 * later reveals the window and clears that flag. Wall callbacks can arrive on other threads, so
 * they are marshalled through the Dispatcher to the overlay given by SetOverlayWindow, which must
 * be set before any callback arrives. Closing asks the user to confirm, and maximizing resizes a
 * separate window titled ProjectionWindow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Linq;
using System.Diagnostics;

namespace DraveRia
{
    public partial class InformWallWindow : Window, NSSModel.IInformWallWindow, PeerMedia.IInformWall
    {
        #region "計算螢幕數量，回傳所屬於的螢幕位置"
        /// <summary>
        /// Passing null as the class name matches a window of any class; the result is IntPtr.Zero
        /// when no window has that title.
        /// </summary>
        [DllImport("user32.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern IntPtr FindWindow(string strclassName, string strWindowName);            // 用以搜尋視窗程式, 傳回該視窗指標

        /// <summary>
        /// The handles are declared as Int32, so callers pass IntPtr.ToInt32() values.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(
           Int32 hWnd,             // window handle 
           Int32 hWndInsertAfter,  // placement-order handle 
           Int32 X,                // horizontal position 
           Int32 Y,                // vertical position 
           Int32 cx,               // width 
           Int32 cy,               // height 
                uint uFlags             // window positioning flags 
        );

        /// <summary>
        /// With fAltTab true, the given window is brought to the foreground as if it had been
        /// chosen with Alt+Tab.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

        /// <summary>
        /// SWP_NOZORDER makes SetWindowPos ignore hWndInsertAfter and keep the current stacking
        /// order.
        /// </summary>
        private const uint SWP_NOZORDER = 0x0004;
        private static readonly IntPtr HWND_TOP = new IntPtr(0);
        private const uint SWP_NOSENDCHANGING = 0x0400;
        /// <summary>
        /// SWP_SHOWWINDOW also shows the window that is being moved.
        /// </summary>
        private const uint SWP_SHOWWINDOW = 0x0040;
        #endregion
                
        /// <summary>
        /// Raised with true after the window is shown and with false after it is hidden, by Load
        /// and by the NSSModel Show and Hide.
        /// </summary>
        public delegate void VisibilityChangedHandler(object Sender, bool bVisible);
        /// <summary>
        /// The explicit add/remove accessors store handlers in this private delegate so the class
        /// can invoke it directly and test it for null.
        /// </summary>
        VisibilityChangedHandler VisibilityChangedHandlerCallback;
        public event VisibilityChangedHandler VisibilityChanged
        {
            add
            {
                VisibilityChangedHandlerCallback += value;
            }
            remove
            {
                VisibilityChangedHandlerCallback -= value;
            }
        }

        public delegate void OnLoadHandler(object Sender);
        /// <summary>
        /// Invoked from OnLoaded with no null check, so a handler must be attached before the
        /// window loads.
        /// </summary>
        OnLoadHandler OnLoadHandlerCallback;
        public event OnLoadHandler OnLoadChanged
        {
            add
            {
                OnLoadHandlerCallback += value;
            }
            remove
            {
                OnLoadHandlerCallback -= value;
            }
        }
        /// <summary>
        /// Stays IntPtr.Zero until Loaded runs; GetWallWindowHandle returns this value.
        /// </summary>
        public IntPtr WindowHandle = IntPtr.Zero;
        /// <summary>
        /// Set by SetOverlayWindow; every wall callback dereferences it on the UI thread.
        /// </summary>
        OverlayWindow m_pOverlayWin;
        /// <summary>
        /// True from a hidden Load until the NSSModel Show; while it is set, Hide does nothing and
        /// isActive reports false.
        /// </summary>
        bool m_bDisappear = false;
        PeerMedia.NSInformWallManagerManaged m_InformWallManager;

        public InformWallWindow()
        {
            InitializeComponent();
            var resource = this.FindResource("GlobalFontStyle");            
            if (resource != null)
            {
                this.Style = (Style)resource;//此行应该是最后执行 否则可能没有效果
            }

            // The native handle does not exist until the window is loaded, so handle work is
            // deferred to OnLoaded.
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var wih = new WindowInteropHelper(this);
            WindowHandle = wih.Handle;

            // The tool-window style is applied before subscribers are notified, so they see a
            // window that stays out of Alt+Tab.
            BecomeToolWin();
            OnLoadHandlerCallback(this);
        }

        /// <summary>
        /// Reads the extended style, ORs in WS_EX_TOOLWINDOW and writes it back, keeping every
        /// other style bit; tool windows are left out of the taskbar and Alt+Tab.
        /// </summary>
        private void BecomeToolWin()
        {
            var wih = new WindowInteropHelper(this);
            int exStyle = (int)TalviVel.User32Api.GetWindowLong(wih.Handle, (int)TalviVel.User32Api.GetWindowLongFields.GWL_EXSTYLE);
            exStyle = exStyle | (int)TalviVel.User32Api.ExtendedWindowStyles.WS_EX_TOOLWINDOW;
            TalviVel.User32Api.SetWindowLong(wih.Handle, (int)TalviVel.User32Api.GetWindowLongFields.GWL_EXSTYLE, (IntPtr)exStyle);            
            ShowInTaskbar = false;
        }

        private void BecomeNormalWin()
        {
            var wih = new WindowInteropHelper(this);
            int exStyle = (int)TalviVel.User32Api.GetWindowLong(wih.Handle, (int)TalviVel.User32Api.GetWindowLongFields.GWL_EXSTYLE);
            // AND NOT clears only the tool-window bit; ShowInTaskbar stays false, so the window is
            // still kept off the taskbar.
            exStyle = exStyle & ~(int)TalviVel.User32Api.ExtendedWindowStyles.WS_EX_TOOLWINDOW;
            TalviVel.User32Api.SetWindowLong(wih.Handle, (int)TalviVel.User32Api.GetWindowLongFields.GWL_EXSTYLE, (IntPtr)exStyle);            
            ShowInTaskbar = false;
        }

        public bool Load(bool bShow)
        {
            // true shows the window at once and reports it visible; false performs a hidden load.
            if (bShow)
            {
                BecomeNormalWin();
                Show();
                if (VisibilityChangedHandlerCallback != null)
                    VisibilityChangedHandlerCallback(this, true);
            }
            else
            {
                m_bDisappear = true;
                // Showing while minimized and unactivated creates the native window (triggering
                // Loaded) without taking focus. Hide then removes it again, and the state returns
                // to Maximized so the later reveal appears maximized.
                WindowState = System.Windows.WindowState.Minimized;
                ShowInTaskbar = false;
                ShowActivated = false;
                Show();
                Hide();
                WindowState = System.Windows.WindowState.Maximized;
                if (VisibilityChangedHandlerCallback != null)
                    VisibilityChangedHandlerCallback(this, false);
            }
            return true;
        }


        public void SetOverlayWindow(OverlayWindow overlay)
        {
            m_pOverlayWin = overlay;
        }

        public void SetInformWallManager(PeerMedia.NSInformWallManagerManaged manager)
        {
            m_InformWallManager = manager;
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e); 
        }

        #region"operation"
        /// <summary>
        /// The class implements both interfaces, so it returns itself as the wall.
        /// </summary>
        PeerMedia.IInformWall NSSModel.IInformWallWindow.GetIInformWall()
        {
            return this;
        }

        bool NSSModel.IInformWallWindow.Show()
        {           
            // The tool-window bit is cleared in both branches, so a shown wall appears in Alt+Tab.
            BecomeNormalWin();
            // After a hidden Load, the window is hidden again, so it is revealed by restoring the
            // Maximized state and then calling Show.
            if (!m_bDisappear)
            {
                Show();
                if (VisibilityChangedHandlerCallback != null)
                    VisibilityChangedHandlerCallback(this, true);
            }
            else
            {
                WindowState = System.Windows.WindowState.Maximized;
                // ShowActivated is switched back on because the hidden Load turned it off;
                // clearing m_bDisappear lets Hide and isActive behave normally again.
                ShowActivated = true;
                Show();
                m_bDisappear = false;
                if (VisibilityChangedHandlerCallback != null)
                    VisibilityChangedHandlerCallback(this, true);
            }
            return true;
        }

        bool NSSModel.IInformWallWindow.Hide()
        {           
            // During a hidden load the window is already hidden, so no style change or event is
            // produced.
            if (m_bDisappear == true)
            {
                return true;
            }
            // The window becomes a tool window before it hides, so it leaves Alt+Tab as well as
            // the screen.
            BecomeToolWin();
            Hide();

            if (VisibilityChangedHandlerCallback != null)
                VisibilityChangedHandlerCallback(this, false);
            
            return true;
        }

        bool NSSModel.IInformWallWindow.isActive
        {
            get
            {
                // Reports false during a hidden load even if WPF considers the window active.
                return !m_bDisappear && IsActive;
            }
        }

       IntPtr PeerMedia.IInformWall.GetWallWindowHandle()
        {
            return this.WindowHandle;
        }

       void PeerMedia.IInformWall.LayoutDidChanged(int type)
       {
           // The manager is read from the default service rather than from the field set by
           // SetInformWallManager; the list is fetched on the calling thread.
           NSSModel.NSSService service = NSSModel.NSSService.GetDefaultNSSService();           
           PeerMedia.NSInformWallManagerManaged manager = service.m_InformWallManager;
           var ViewInformList = manager.GetInformViewInformList();
           // Invoke blocks the caller until the overlay has applied the new layout.
           Dispatcher.Invoke((Action)(() =>
           {
               m_pOverlayWin.SetWallViews(ViewInformList, type);
           }));
       }

       void PeerMedia.IInformWall.ViewAcquired(PeerMedia.NSInformViewInformManaged viewInform)
       {
           // The argument is copied to a local that the lambda captures.
           var inform = viewInform;
           Dispatcher.Invoke((Action)(() => 
           { 
               m_pOverlayWin.ViewAcquired(inform);
           }));
       }

       void PeerMedia.IInformWall.ViewRelease(PeerMedia.NSInformViewInformManaged viewInform)
       {
           var inform = viewInform;
           Dispatcher.Invoke((Action)(() =>
           {
               m_pOverlayWin.ViewRelease(inform);
           }));
       }

       void PeerMedia.IInformWall.ViewAppearanceChanged(PeerMedia.NSInformViewInformManaged viewInform)
       {
           var inform = viewInform;
           // Only FullView and MultiView changes can produce admin commands; every change is still
           // forwarded to the overlay below.
           if (inform.ViewModeChanged == PeerMedia.NSInformViewInformManaged.ViewMode.FullView || inform.ViewModeChanged == PeerMedia.NSInformViewInformManaged.ViewMode.MultiView)
           {
               //進入全螢幕狀態需要記錄切換訊號, 確保client斷線的狀況下會退出全螢幕
               NSSModel.NSSService service = NSSModel.NSSService.GetDefaultNSSService();
               // Entering and leaving full view are only reported to the admin in restricted mode;
               // MultiView is reported as leaving full view.
               if (service.ConferenceControlMode == (int)PeerMedia.NSS_ConferenceControlMode.NSS_CONFERENCE_CTRLMODE_RESTRICTED)
               {
                   if (inform.ViewModeChanged == PeerMedia.NSInformViewInformManaged.ViewMode.FullView)
                       service.SendEnterFullViewModeCMD2Admin(inform.ID);
                   if (inform.ViewModeChanged == PeerMedia.NSInformViewInformManaged.ViewMode.MultiView)
                       service.SendLeaveFullViewModeCMD2Admin();
               }
           }
           // Unlike the other callbacks, BeginInvoke queues the overlay update and returns without
           // waiting, after any admin command has already been sent on the calling thread.
           Dispatcher.BeginInvoke((Action)(() =>
           {
                m_pOverlayWin.ChangeViewAppearance(inform);
           }));
       }

       /// <summary>
       /// Scales the primary-screen size in WPF units by the DPI factors to get pixels. For
       /// example, 1536×864 at a factor of 1.25 gives 1920×1080. The origin is always 0,0.
       /// </summary>
       PeerMedia.NSRectManaged PeerMedia.IInformWall.GetWallRect()
       {
           double Xfactor = 0;
           double Yfactor = 0;

           NSSModel.DpiConverter.GetDpiFactor(this, ref Xfactor, ref Yfactor);
           
           int width = (int)(System.Windows.SystemParameters.PrimaryScreenWidth * Xfactor);
           int height = (int)(System.Windows.SystemParameters.PrimaryScreenHeight * Yfactor);

           PeerMedia.NSRectManaged rect = new PeerMedia.NSRectManaged(0, 0, width, height);
           return rect;
       } 
        #endregion

       /// <summary>
       /// Yes kills any CivetWeb32 processes and then the current process, so the close never
       /// completes normally; No cancels the close; any other result lets the window close.
       /// </summary>
       protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
       {
           MessageWindow messageWin = new MessageWindow();
           MessageWindow.CustomMessageResult result = messageWin.CustomMessageShow(GuiService.GetDefaultGuiService().GetLanuageString("CLOSE", "HotKey", "Are you sure you want to exit?"), MessageWindow.TextBoxAlignment.Center, MessageWindow.CustomMessageCondition.Full, null, null);
           switch (result)
           {
               case MessageWindow.CustomMessageResult.Yes:
                   // Kill CivetWeb process
                   Process[] processes = System.Diagnostics.Process.GetProcessesByName("CivetWeb32");
                   foreach (Process process in processes) process.Kill();

                   NSSModel.PMSystem.OutputDebugMessage("Exit");
                   System.Diagnostics.Process.GetCurrentProcess().Kill();
                   break;
               case MessageWindow.CustomMessageResult.No:
                   e.Cancel = true;
                   break;
               default:
                   break;
           }
       }

       /// <summary>
       /// 避免Windows分頻時，先前放大至全螢幕的Overlay視窗顯蓋到分頻後的Wall視窗
       /// </summary>
       /// <param name="e"></param>
       protected override void OnStateChanged(EventArgs e)
       {
           NSSModel.PMSystem.OutputDebugMessage("InformWallWindow - OnStateChanged, state:{0}", this.WindowState);
           // Only a change to Maximized repositions the projection window.
           if (this.WindowState == WindowState.Maximized)
           {
               try
               {
                   // Finds a top-level window titled ProjectionWindow of any class, in any
                   // process.
                   IntPtr hProjectionWnd = FindWindow(null, "ProjectionWindow");
                   // Any exception in this block, such as more than one window named Overlay or
                   // none (a null window for WindowInteropHelper), is swallowed by the catch
                   // below.
                   var overlayWindow = Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.Name == "Overlay");
                   IntPtr hwnd = new WindowInteropHelper(overlayWindow).Handle;

                   if (hProjectionWnd != IntPtr.Zero)
                   {
                       double width = SystemParameters.PrimaryScreenWidth;
                       double height = SystemParameters.PrimaryScreenHeight;
                       // Converts the primary-screen size to native pixels, because SetWindowPos
                       // works in device pixels.
                       NSSModel.DpiConverter.GetNativePrimaryScreenSize(this, ref width, ref height);
                       NSSModel.PMSystem.OutputDebugMessage("OnStateChanged, screenWidth:{0}, screenHeight:{1}", width, height);
                       // Stretches the projection window over the primary screen from 0,0 and
                       // shows it without changing its z-order, then brings the overlay to the
                       // foreground.
                       SetWindowPos(hProjectionWnd.ToInt32(), 0, 0, 0, (Int32)width, (Int32)height, SWP_SHOWWINDOW | SWP_NOZORDER);
                       SwitchToThisWindow(hwnd, true);
                   }
               }
               catch { }    // No-op if there's failed to find process
           }
       }
    }
}
