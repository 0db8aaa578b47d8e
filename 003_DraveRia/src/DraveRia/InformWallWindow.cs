/*
 * A WPF window that serves as the wall surface behind two interfaces: one lets a caller load,
 * show, hide and query it, and the other reports its native handle and passes layout and view
 * events to an overlay window. Load(false) parks the window by showing and hiding it while
 * minimized, which creates the handle without leaving it on screen; m_bDisappear marks that state
 * until the interface Show brings it up. Each show or hide switches the tool-window style and
 * taskbar presence and raises VisibilityChanged. View events are queued with
 * Dispatcher.BeginInvoke, so SetOverlayWindow has to be called before they run.
 */
using System.Collections.Generic;
using System;
using System.Windows;
using IxroVo;

namespace DraveRia
{
    /// <summary>
    /// Inform Wall Window
    /// </summary>
    public partial class InformWallWindow : Window, NSSModel.IInformWallWindow, IxroVo.IInformWall
    {
        /// <summary>
        /// bVisible is true after a show and false after a hide.
        /// </summary>
        public delegate void VisibilityChangedHandler(object Sender, bool bVisible);

        public event VisibilityChangedHandler VisibilityChanged;

        /// <summary>
        /// Stays IntPtr.Zero until Loaded fires, so GetWallWindowHandle returns zero before then.
        /// </summary>
        private IntPtr WindowHandle = IntPtr.Zero;

        public InformWallWindow()
        {
            InitializeComponent();

            // The handle and the extended style need an HWND, and one exists by the time Loaded is
            // raised.
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Interop.WindowInteropHelper wih = new System.Windows.Interop.WindowInteropHelper(this);
            WindowHandle = wih.Handle;
            // The window starts in tool-window form, off the taskbar and out of Alt+Tab, until a
            // Show switches it to normal.
            BecomeToolWin();
        }

        // this snippet hides the app in the alt tab dialog
        private void BecomeToolWin()
        {
            System.Windows.Interop.WindowInteropHelper wih = new System.Windows.Interop.WindowInteropHelper(this);
            
            // Reads the current extended style and ORs in one bit, so the other style bits are
            // written back unchanged.
            int exstyle = (int)TalviVel.User32Api.GetWindowLong(wih.Handle, TalviVel.User32Api.GWL_EXSTYLE);
            exstyle |= TalviVel.User32Api.WS_EX_TOOLWINDOW;
            TalviVel.User32Api.SetWindowLong(wih.Handle, TalviVel.User32Api.GWL_EXSTYLE, (IntPtr)exstyle);
            
            this.ShowInTaskbar = false;
        }

        private void BecomeNormalWin()
        {
            System.Windows.Interop.WindowInteropHelper wih = new System.Windows.Interop.WindowInteropHelper(this);

            int exstyle = (int)TalviVel.User32Api.GetWindowLong(wih.Handle, TalviVel.User32Api.GWL_EXSTYLE);
            // AND NOT clears only the tool-window bit and leaves the other extended styles as they
            // were.
            exstyle &= ~TalviVel.User32Api.WS_EX_TOOLWINDOW;
            TalviVel.User32Api.SetWindowLong(wih.Handle, TalviVel.User32Api.GWL_EXSTYLE, (IntPtr)exstyle);

            this.ShowInTaskbar = true;
        }

        /// <summary>
        /// True while the window exists as a hidden, minimized handle that has never really been
        /// shown; Show restores it to maximized before showing it, and Hide does nothing.
        /// </summary>
        bool m_bDisappear = false;

        public bool Load(bool bShow)
        {
            if (bShow)
            {
                BecomeNormalWin();
                Show();
                if (VisibilityChanged != null)
                    VisibilityChanged(this, true);
            }
            else
            {
                // Set first, so that a later interface Hide returns at once and Show takes the
                // unparking path.
                m_bDisappear = true;
                WindowState = WindowState.Minimized;
                ShowInTaskbar = false;
                ShowActivated = false;
                // Show followed by Hide forces the handle into being and fires Loaded; it is
                // minimized and not activated, so it does not take focus meanwhile.
                Show();
                Hide();
                // Set only after hiding, so the window opens maximized the next time it is shown.
                WindowState = WindowState.Maximized;
                if (VisibilityChanged != null)
                    VisibilityChanged(this, false);
            }
            return true;
        }

        /// <summary>
        /// Target of every queued IInformWall callback below.
        /// </summary>
        OverlayWindow m_pOverlayWin = null;

        public void SetOverlayWindow(OverlayWindow overlay)
        {
            m_pOverlayWin = overlay;
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
        }

        #region IInformWallWindow methods

        IxroVo.IInformWall NSSModel.IInformWallWindow.GetIInformWall()
        {
            return this;
        }

        bool NSSModel.IInformWallWindow.Show()
        {
            // Runs before either branch, so the window is listed in the taskbar and Alt+Tab
            // whichever path shows it.
            BecomeNormalWin();
            if (!m_bDisappear)
            {
                Show();
                if (VisibilityChanged != null)
                    VisibilityChanged(this, true);
            }
            else
            {
                // Parked window: the handle already exists, so the maximized, activating
                // state is set, the flag is cleared and the window is shown.
                WindowState = WindowState.Maximized;
                ShowActivated = true;
                m_bDisappear = false;
                Show();
                if (VisibilityChanged != null)
                    VisibilityChanged(this, true);
            }

            return true;
        }

        bool NSSModel.IInformWallWindow.Hide()
        {
            // A parked window is not on screen, so no style change is made and no event is raised.
            if (m_bDisappear)
            {
                return true;
            }
            BecomeToolWin();
            Hide();
            if (VisibilityChanged != null)
                VisibilityChanged(this, false);
            return true;
        }

        bool NSSModel.IInformWallWindow.isActive
        {
            get
            {
                // A parked window reports inactive even when WPF's IsActive is true.
                return (!m_bDisappear && IsActive);
            }
        }

        #endregion

        #region IInformWall methods

        IntPtr IxroVo.IInformWall.GetWallWindowHandle()
        {
            return WindowHandle;
        }

        void IxroVo.IInformWall.LayoutDidChanged(int type)
        {
            // BeginInvoke returns without waiting; the type argument is not used, and the full
            // view list is read from the service when the action runs, not when the call arrives.
            this.Dispatcher.BeginInvoke(
				new Action(
					delegate()
					{
                        NSSModel.NSSService instance = NSSModel.NSSService.GetDefaultNSSService();
                        List<NSInformViewInformManaged> viewInforms = instance.m_InformWallManager.GetInformViewInformList();
                        m_pOverlayWin.SetWallViews(viewInforms);
					})
                );
        }

        void IxroVo.IInformWall.ViewAcquired(NSInformViewInformManaged viewInform)
        {
            NSInformViewInformManaged obtainedViewInform = viewInform;
            this.Dispatcher.BeginInvoke(
				new Action(
					delegate()
					{
                        m_pOverlayWin.ViewAcquired(obtainedViewInform);
					})
                );
        }

        void IxroVo.IInformWall.ViewRelease(NSInformViewInformManaged viewInform)
        {
            NSInformViewInformManaged releasedViewInform = viewInform;
            this.Dispatcher.BeginInvoke(
				new Action(
					delegate()
					{
                        m_pOverlayWin.ViewRelease(releasedViewInform);
					})
                );
        }

        void IxroVo.IInformWall.ViewAppearanceChanged(NSInformViewInformManaged viewInform)
        {
            NSInformViewInformManaged changedViewInform = viewInform;
            this.Dispatcher.BeginInvoke(
				new Action(
					delegate()
					{
                        m_pOverlayWin.ChangeViewAppearance(changedViewInform);
					})
                );
        }

        #endregion IInformWall methods

    }
}
