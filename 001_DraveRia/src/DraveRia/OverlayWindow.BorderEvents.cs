/*
 * Handles pointer, keyboard and button input on the per-view borders of a full-screen overlay, and
 * relays that input to a remote HID operation. m_dicViewBorders maps each Border to its view
 * information. Hovering or clicking a border makes it the focus (m_CurrentFocusBorder,
 * m_CurrentFocusView) and opens a back channel. It also shows three controls on that border (stop
 * mirror, enter full view, joiner name), and a shared 3-second DispatcherTimer later hides them;
 * m_ActiveButtonBorder records which border shows them. Mouse and key events become dictionaries
 * passed to m_CurrentHIDOperation. The wall manager switches full view and m_FullViewInfo tracks
 * it, while other members lay out borders, toggle click-through and drive an FPS overlay.
 */
using NSSModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using PeerMedia;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Management;
using System.IO.Pipes;
using TalviVel;
using static TalviVel.User32Api;
using System.Security.AccessControl;
using System.Security.Principal;

namespace DraveRia
{
    /// <summary>
    /// Interaction logic for OverlayWindow.xaml
    /// </summary>
    public partial class OverlayWindow : Window, IPMOperationExecutor
    {
        #region Window Element event
        /// <summary>
        /// Hover entry point for a border. The sender must be a key of m_dicViewBorders, because
        /// the indexer below throws KeyNotFoundException for any other border. The handler
        /// highlights the border, makes it the focus and refreshes the back channel. It then hides
        /// whatever controls another border is showing and, when allowed, shows this border's
        /// controls and schedules them to hide after 3 seconds.
        /// </summary>
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            // WPF raises mouse events promoted from pen or touch input with a non-null
            // StylusDevice. Returning here means stylus contact changes neither focus, highlight
            // nor back channel.
            if (e.StylusDevice != null)
            {

                return;
            }
            Border our_border = (Border)sender;
            
            // A thickness of 3 is the focus highlight; Border_MouseLeave and
            // BorderButtonActive_Timeout_Other set it back to 0.
            our_border.BorderThickness = new Thickness(3);

            // Save current view
            m_CurrentFocusView = m_dicViewBorders[our_border];

            // packet usb event to client
            m_CurrentFocusBorder = our_border;
            NSSModel.PMSystem.OutputDebugMessage ("Border_MouseEnter - m_CurrentFocusBorder:{0}",m_CurrentFocusBorder);

            
            // Both back-channel calls run only after m_CurrentFocusView and m_CurrentFocusBorder
            // already point at this border.
            updateUsbBackChannelByView();

            OpenBackchannelWhenReady();

            // Any pending hide timer is stopped before a new one may be created, so only one timer
            // instance lives in m_BorderButtonActive_Timer at a time.
            if ( m_BorderButtonActive_Timer != null){
                m_BorderButtonActive_Timer.Stop ();
                m_BorderButtonActive_Timer = null;
            }

            // Hides the controls of a different border that is still showing them, so at most one
            // border shows controls at once.
            if ( m_ActiveButtonBorder != null && m_ActiveButtonBorder != our_border){
                // Close other active button..
                Image otherButtons_imBorderStopMirror = (Image)m_ActiveButtonBorder.FindName("imBorderStopMirror"); 
                if ( otherButtons_imBorderStopMirror != null)
                {
                    otherButtons_imBorderStopMirror.Visibility = Visibility.Hidden;
                }
                // Close other active button..
                Image otherButtons_imBorderEnterFullView = (Image)m_ActiveButtonBorder.FindName("imBorderEnterFullView"); 
                if ( otherButtons_imBorderEnterFullView != null)
                {
                    otherButtons_imBorderEnterFullView.Visibility = Visibility.Hidden;
                }
               
                

                Viewbox otherJoinerNameViewbox = (Viewbox)m_ActiveButtonBorder.FindName("JoinerNameViewbox"); 
                if ( otherJoinerNameViewbox != null)
                {
                    otherJoinerNameViewbox.Visibility = Visibility.Hidden;
                }

                m_ActiveButtonBorder = null;
            }

            // The lookup above already required this border to be a key, so the count is at least
            // 1 and this test means two or more views. With a single view, or while a full view is
            // active, the border gets only the highlight and no controls.
            if (m_dicViewBorders.Count() != 1 && m_FullViewInfo == null)
            {
                // Show Cloase button..
                Image imBorderStopMirror = (Image)our_border.FindName("imBorderStopMirror");
                if (imBorderStopMirror != null)
                {
                    imBorderStopMirror.Visibility = Visibility.Visible;
                }

                Image imBorderEnterFullView = (Image)our_border.FindName("imBorderEnterFullView");
                if (imBorderEnterFullView != null)
                {
                    imBorderEnterFullView.Visibility = Visibility.Visible;
                }
                // The joiner name is bound before its viewbox is made visible.
                BindJoinerNametoBorder ();
                Viewbox JoinerNameViewbox = (Viewbox)our_border.FindName("JoinerNameViewbox");
                if ( JoinerNameViewbox != null)
                {
                    JoinerNameViewbox.Visibility = Visibility.Visible;
                }

                // The timer is a repeating DispatcherTimer, but BorderButtonActive_Timeout stops
                // and clears it on its first tick. It therefore fires once, about 3 seconds after
                // the hover.
                m_ActiveButtonBorder  = our_border;
                m_BorderButtonActive_Timer = new DispatcherTimer();
                m_BorderButtonActive_Timer.Tick += BorderButtonActive_Timeout;
                m_BorderButtonActive_Timer.Interval = new TimeSpan(0, 0, 3);
                m_BorderButtonActive_Timer.Start();
            }
        }

        /// <summary>
        /// Hide handler for controls shown by a click (wired in Border_MouseLeftButtonDown_Other).
        /// Unlike BorderButtonActive_Timeout, it works on m_CurrentFocusBorder and also removes the
        /// highlight. It leaves m_ActiveButtonBorder as it is.
        /// </summary>
        private void BorderButtonActive_Timeout_Other( object sender, EventArgs e)
        {
            if ( m_CurrentFocusBorder == null) return;
            m_CurrentFocusBorder.BorderThickness = new Thickness(0);
            NSSModel.PMSystem.OutputDebugMessage("BorderButtonActive_Timeout_Other - m_CurrentFocusBorder:{0}", m_CurrentFocusBorder);
            // Stopping and clearing here makes the timer fire only once.
            if ( m_BorderButtonActive_Timer != null)
            {
                m_BorderButtonActive_Timer.Stop();
                m_BorderButtonActive_Timer = null;
            }
            // close focus button..
            Image imBorderStopMirror = (Image)m_CurrentFocusBorder.FindName("imBorderStopMirror");
            if (imBorderStopMirror != null)
            {
                imBorderStopMirror.Visibility = Visibility.Hidden;
            }
            Image imBorderEnterFullView = (Image)m_CurrentFocusBorder.FindName("imBorderEnterFullView");
            if (imBorderEnterFullView != null)
            {
                imBorderEnterFullView.Visibility = Visibility.Hidden;
            }
            Viewbox JoinerNameViewbox = (Viewbox)m_CurrentFocusBorder.FindName("JoinerNameViewbox");
            if ( JoinerNameViewbox != null)
            {
                JoinerNameViewbox.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Hide handler for controls shown by hovering. It stops and clears the timer so it fires
        /// only once, hides the three controls of m_ActiveButtonBorder and clears that field, but
        /// leaves the border highlight in place. Every path that clears m_BorderButtonActive_Timer
        /// stops it first, so a tick never arrives with the field null.
        /// </summary>
        private void BorderButtonActive_Timeout(object sender, EventArgs e)
        {
            m_BorderButtonActive_Timer.Stop();
            m_BorderButtonActive_Timer = null;
            if ( m_ActiveButtonBorder != null)
            {
                // close other button..
                Image otherButtons_imBorderStopMirror = (Image)m_ActiveButtonBorder.FindName("imBorderStopMirror"); 
                if ( otherButtons_imBorderStopMirror != null)
                {
                    otherButtons_imBorderStopMirror.Visibility = Visibility.Hidden;
                }
                Image otherButtons_imBorderEnterFullView = (Image)m_ActiveButtonBorder.FindName("imBorderEnterFullView"); 
                if ( otherButtons_imBorderEnterFullView != null)
                {
                    otherButtons_imBorderEnterFullView.Visibility = Visibility.Hidden;
                }
                Viewbox otherJoinerNameViewbox = (Viewbox)m_ActiveButtonBorder.FindName("JoinerNameViewbox"); 
                if ( otherJoinerNameViewbox != null)
                {
                    otherJoinerNameViewbox.Visibility = Visibility.Hidden;
                }
                m_ActiveButtonBorder = null;
            }

        }
        /// <summary>
        /// Undoes Border_MouseEnter. It removes the highlight, closes the back channel, clears both
        /// focus fields, cancels the hide timer and hides this border's controls.
        /// </summary>
        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            if (e.StylusDevice != null)
            {

                return;
            }
            Border our_border = (Border)sender;
            
            our_border.BorderThickness = new Thickness(0);
            
            NSSModel.PMSystem.OutputDebugMessage("Border_MouseLeave - m_CurrentFocusBorder:{0}", m_CurrentFocusBorder);

            // The back channel is closed while m_CurrentFocusBorder and m_CurrentFocusView still
            // name the border being left. They are cleared only afterwards.
            CloseBackchannel();
            
            m_CurrentFocusBorder = null;
            m_CurrentFocusView = null;

            if ( m_BorderButtonActive_Timer != null)
            {
                m_BorderButtonActive_Timer.Stop();
                m_BorderButtonActive_Timer = null;
            }

            Image imBorderStopMirror = (Image)our_border.FindName("imBorderStopMirror");
            if (imBorderStopMirror != null)
            {
                imBorderStopMirror.Visibility = Visibility.Hidden;
            }
            Image imBorderEnterFullView = (Image)our_border.FindName("imBorderEnterFullView");
            if (imBorderEnterFullView != null)
            {
                imBorderEnterFullView.Visibility = Visibility.Hidden;
            }
            Viewbox JoinerNameViewbox = (Viewbox)our_border.FindName("JoinerNameViewbox");
            if ( JoinerNameViewbox != null)
            {
                JoinerNameViewbox.Visibility = Visibility.Hidden;
            }
            // Cleared even when the controls were showing on a different border, so after any
            // leave no border counts as active.
            m_ActiveButtonBorder = null;
        }
        /// <summary>
        /// Forwards pointer movement to the remote side only while an HID operation exists. The
        /// position is relative to the border's top-left, and each axis becomes position ×
        /// m_BackChannelxConstant (or y) × DPI factor, truncated to int. For example, X = 200 with
        /// a constant of 1.5 and factor 1.25 gives 375.
        /// </summary>
        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_CurrentHIDOperation == null)
            {
                return;
            }
            Border our_border = (Border)sender;
            Point mousePoint = Mouse.GetPosition(our_border);

            Dictionary<string, object> OutData = null;

            double xFactor = 0;
            double yFactor = 0;
            NSSModel.DpiConverter.GetDpiFactor(this, ref xFactor, ref yFactor);

            Dictionary<String, object> InDataHID = new Dictionary<String, object>();
            // HIDType 1 is used by every mouse handler here, and this move handler sends action 0.
            InDataHID["HIDType"] = 1;
            InDataHID["HIDAction"] = 0;
            // The int cast truncates toward zero, so fractional remote coordinates are dropped
            // rather than rounded.
            InDataHID["MouseParam1"] = (int)(mousePoint.X * m_BackChannelxConstant * xFactor);
            InDataHID["MouseParam2"] = (int)(mousePoint.Y * m_BackChannelyConstant * yFactor);
            m_CurrentHIDOperation.ExecOperation(InDataHID, ref OutData);
        }

        /// <summary>
        /// Forwards a button release. It maps left to action 2, right to 4 and any other button
        /// (middle, X1, X2) to 6, with no double-click variant. Unlike the move and press handlers,
        /// it builds the packet first and checks m_CurrentHIDOperation only at the send.
        /// </summary>
        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {

            Border our_border = (Border)sender;
            Point mousePoint = Mouse.GetPosition(our_border);

            Dictionary<string, object> OutData = null;
            int whichButton;

            if (e.ChangedButton == MouseButton.Left)
            { whichButton = 2; }
            else if (e.ChangedButton == MouseButton.Right)
            { whichButton = 4; }
            else
            { whichButton = 6; }

            double xFactor = 0;
            double yFactor = 0;
            NSSModel.DpiConverter.GetDpiFactor(this, ref xFactor, ref yFactor);

            Dictionary<String, object> InDataHID = new Dictionary<String, object>();
            InDataHID["HIDType"] = 1;
            InDataHID["HIDAction"] = whichButton;
            InDataHID["MouseParam1"] = (int)(mousePoint.X * m_BackChannelxConstant * xFactor);
            InDataHID["MouseParam2"] = (int)(mousePoint.Y * m_BackChannelyConstant * yFactor);
            if (m_CurrentHIDOperation != null) m_CurrentHIDOperation.ExecOperation(InDataHID, ref OutData);
        }



        

        /// <summary>
        /// Forwards a button press using the same coordinate scaling as Border_MouseMove. It maps
        /// left to 1, a left double-click to 15, right to 3 and any other button to 5. It returns
        /// early when no HID operation exists.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (m_CurrentHIDOperation == null)
            {
                return;
            }

            Border our_border = (Border)sender;
            Point mousePoint = Mouse.GetPosition(our_border);

            Dictionary<string, object> OutData = null;
            int whichButton;

            if (e.ChangedButton == MouseButton.Left)
            {
                // ClickCount counts rapid successive presses, and only exactly 2 yields 15. A
                // third quick press (ClickCount 3) sends 1 again.
                if (e.ClickCount == 2) { whichButton = 15; }
                else { whichButton = 1; }
            }
            else if (e.ChangedButton == MouseButton.Right)
            { whichButton = 3; }
            else
            { whichButton = 5; }
            double xFactor = 0;
            double yFactor = 0;
            NSSModel.DpiConverter.GetDpiFactor(this, ref xFactor, ref yFactor);

            Dictionary<String, object> InDataHID = new Dictionary<String, object>();
            InDataHID["HIDType"] = 1;
            InDataHID["HIDAction"] = whichButton;
            InDataHID["MouseParam1"] = (int)(mousePoint.X * m_BackChannelxConstant * xFactor);
            InDataHID["MouseParam2"] = (int)(mousePoint.Y * m_BackChannelyConstant * yFactor);
            m_CurrentHIDOperation.ExecOperation(InDataHID, ref OutData);
        }



        /// <summary>
        /// Forwards a key press as a Win32 virtual-key code with HIDType 2 and action 8. The debug
        /// line is written even when no HID operation exists.
        /// </summary>
        private void Border_KeyDown(object sender, KeyEventArgs e)
        {
            NSSModel.PMSystem.OutputDebugMessage("key down!!!");

            if (m_CurrentHIDOperation == null)
            {
                return;
            }
            Border our_border = (Border)sender;

            Int32 symbol = -1;
            // WPF reports Alt combinations and F10 as Key.System and puts the real key in
            // SystemKey. Without this branch, those keys would send the code of Key.System instead
            // of the pressed key.
            if (e.Key == Key.System)
            {
                symbol = KeyInterop.VirtualKeyFromKey(e.SystemKey);
            }
            else
            {
                symbol = KeyInterop.VirtualKeyFromKey(e.Key);
            }

            Dictionary<String, object> InDataHID = new Dictionary<String, object>();
            Dictionary<string, object> OutData = null;
            InDataHID["HIDType"] = 2;
            InDataHID["HIDAction"] = 8;
            InDataHID["Symbol"] = symbol;
            m_CurrentHIDOperation.ExecOperation(InDataHID, ref OutData);
            // Marking the event handled stops it from routing further. Handled is set only when
            // the key was actually forwarded, because the early return leaves the event untouched.
            e.Handled = true;
        }

        /// <summary>
        /// Release counterpart of Border_KeyDown, with the same key translation and action 9.
        /// </summary>
        private void Border_KeyUp(object sender, KeyEventArgs e)
        {
            NSSModel.PMSystem.OutputDebugMessage("key up!!!");

            if (m_CurrentHIDOperation == null)
            {
                return;
            }
            Border our_border = (Border)sender;

            Int32 symbol = -1;
            if (e.Key == Key.System)
            {
                symbol = KeyInterop.VirtualKeyFromKey(e.SystemKey);
            }
            else
            {
                symbol = KeyInterop.VirtualKeyFromKey(e.Key);
            }

            Dictionary<String, object> InDataHID = new Dictionary<String, object>();
            Dictionary<string, object> OutData = null;
            InDataHID["HIDType"] = 2;
            InDataHID["HIDAction"] = 9;
            InDataHID["Symbol"] = symbol;
            m_CurrentHIDOperation.ExecOperation(InDataHID, ref OutData);
            e.Handled = true;
        }

        


        #region Control button/window  event handler
        /// <summary>
        /// Click-driven counterpart of Border_MouseEnter that reacts only to single clicks. It
        /// reopens the back channel only when focus moves to a new border. It also clears the
        /// highlight of the previously active border, and its timer ticks into
        /// BorderButtonActive_Timeout_Other, which also removes the highlight.
        /// </summary>
        private void Border_MouseLeftButtonDown_Other(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                Border our_border = (Border)sender;
                our_border.BorderThickness = new Thickness(3);
                // Save current view
                m_CurrentFocusView = m_dicViewBorders[our_border];
                // packet usb event to client
                if ( m_CurrentFocusBorder != our_border)
                {
                    m_CurrentFocusBorder = our_border;
                    OpenBackchannelWhenReady();
                }
                NSSModel.PMSystem.OutputDebugMessage("Border_MouseLeftButtonDown_Other - m_CurrentFocusBorder:{0}",m_CurrentFocusBorder);
                
                updateUsbBackChannelByView();

                if ( m_BorderButtonActive_Timer != null){
                    m_BorderButtonActive_Timer.Stop ();
                    m_BorderButtonActive_Timer = null;
                }

                if ( m_ActiveButtonBorder != null && m_ActiveButtonBorder != our_border){
                    // Close other active button..
                    m_ActiveButtonBorder.BorderThickness = new Thickness(0);
                    Image otherButtons_imBorderStopMirror = (Image)m_ActiveButtonBorder.FindName("imBorderStopMirror"); 
                    if ( otherButtons_imBorderStopMirror != null)
                    {
                        otherButtons_imBorderStopMirror.Visibility = Visibility.Hidden;
                    }
                    Image otherButtons_imBorderEnterFullView = (Image)m_ActiveButtonBorder.FindName("imBorderEnterFullView"); 
                    if ( otherButtons_imBorderEnterFullView != null)
                    {
                        otherButtons_imBorderEnterFullView.Visibility = Visibility.Hidden;
                    }
                    Viewbox otherJoinerNameViewbox = (Viewbox)m_ActiveButtonBorder.FindName("JoinerNameViewbox"); 
                    if ( otherJoinerNameViewbox != null)
                    {
                        otherJoinerNameViewbox.Visibility = Visibility.Hidden;
                    }
                    m_ActiveButtonBorder = null;
                }
                if (m_dicViewBorders.Count() != 1 && m_FullViewInfo == null)
                {
                    // Show Cloase button..
                    Image imBorderStopMirror = (Image)our_border.FindName("imBorderStopMirror");
                    if (imBorderStopMirror != null)
                    {
                        imBorderStopMirror.Visibility = Visibility.Visible;
                    }
                        
                    Image imBorderEnterFullView = (Image)our_border.FindName("imBorderEnterFullView");
                    if (imBorderEnterFullView != null)
                    {
                        imBorderEnterFullView.Visibility = Visibility.Visible;
                    }
                    BindJoinerNametoBorder ();
                    Viewbox JoinerNameViewbox = (Viewbox)our_border.FindName("JoinerNameViewbox");
                    if ( JoinerNameViewbox != null)
                    {
                        JoinerNameViewbox.Visibility = Visibility.Visible;
                    }
                    m_ActiveButtonBorder  = our_border;
                    m_BorderButtonActive_Timer = new DispatcherTimer();
                    // Wired to the _Other timeout, which hides controls on m_CurrentFocusBorder
                    // and clears its highlight when the 3 seconds pass.
                    m_BorderButtonActive_Timer.Tick += BorderButtonActive_Timeout_Other;
                    m_BorderButtonActive_Timer.Interval = new TimeSpan(0, 0, 3);
                    m_BorderButtonActive_Timer.Start();
                }
                
            }
        }

        /// <summary>
        /// Single-click handler tied to the close button state kept in m_BorderClose and
        /// m_bShowCloseBtn. A pending close state on the same border is dismissed by hiding
        /// imClose. On any other click, the view's rectangle is looked up and its screen top-left
        /// is converted into gdWinContainer coordinates.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                Border our_border = (Border)sender;

                // Clicking a border other than m_BorderClose drops the pending flag, so the click
                // takes the else path below.
                if (m_BorderClose != null && m_BorderClose != our_border)
                {
                    m_bShowCloseBtn = false;
                }


                if (m_bShowCloseBtn)
                {
                    m_BorderClose = null;
                    m_bShowCloseBtn = false;
                    imClose.Visibility = Visibility.Hidden;
                    return;
                }
                else
                {
                    NSInformViewInformManaged theInfo = m_dicViewBorders[our_border];
                    // The sender must be a key of m_dicViewBorders, or the indexer throws
                    // KeyNotFoundException.
                    Point relativeLocation = gdWinContainer.PointFromScreen(new Point(theInfo.Rect.x, theInfo.Rect.y));
                }
            }
        }

        private void imClose_MouseEnter(object sender, MouseEventArgs e)
        {
            // UiFolder is joined by plain string concatenation, so it needs a trailing path
            // separator and must be absolute for UriKind.Absolute to accept the result. This
            // handler shows the hover image; imClose_MouseLeave restores the normal one.
            Uri fileUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\CloseApp_O.png", UriKind.Absolute);
            ImageSource imageSource = new BitmapImage(fileUri);

            imClose.Source = imageSource;
        }
        private void imClose_MouseLeave(object sender, MouseEventArgs e)
        {
            Uri fileUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\CloseApp.png", UriKind.Absolute);
            ImageSource imageSource = new BitmapImage(fileUri);

            imClose.Source = imageSource;
        }

        /// <summary>
        /// In full view, the close button leaves full view. Otherwise it toggles whether the view
        /// behind m_BorderClose is enabled on the wall. The button is hidden afterwards on every
        /// path.
        /// </summary>
        private void imClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            NSInformWallManagerManaged wallManager = m_Service.m_InformWallManager;
            int iRet;
            if (m_FullViewInfo != null)
            {
                iRet = wallManager.LeaveFullViewMode();
                // State changes only when the wall manager returns 0. On any other result,
                // m_FullViewInfo still points at the full view, but the button is hidden anyway.
                if (iRet == 0)
                {
                    m_FullViewInfo = null;
                    SuspendSoundWhenMultiView();
                }
                imClose.Visibility = Visibility.Hidden;
                return;
            }
            // m_BorderClose must be a non-null key here, because a null key makes the indexer
            // throw ArgumentNullException.
            NSInformViewInformManaged theInfo = m_dicViewBorders[m_BorderClose];
            // testViewEnable is one flag shared by all views, so the toggle alternates across
            // clicks whatever border m_BorderClose names. For example, if view A is disabled
            // first, the next click enables view B even if B was never disabled.
            if (testViewEnable)
            {
                wallManager.EnableView(theInfo.ID, false);
                testViewEnable = false;
            }
            else
            {
                wallManager.EnableView(theInfo.ID, true);
                testViewEnable = true;
            }
            imClose.Visibility = Visibility.Hidden;
            return;

        }
        /// <summary>
        /// Button inside a border that leaves full view. It hides itself and stops the bottom
        /// hot-zone timer. It leaves full view through the wall manager, then hides the joiner name
        /// on every border.
        /// </summary>
        private void imBorderLeaveFullView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            NSInformWallManagerManaged wallManager = m_Service.m_InformWallManager;
            Image imBorderLeaveFlVw = (Image)sender;
            imBorderLeaveFlVw.Visibility = Visibility.Hidden;
            // The information bar is hidden only when the hot-zone timer was running; otherwise
            // its visibility is left unchanged.
            if (m_BottomHotZone_Timer != null)
            {
                m_BottomHotZone_Timer.Stop();
                m_BottomHotZone_Timer = null;
                brInformationBar.Visibility = Visibility.Hidden;
            }
            int iRet;
            if (m_FullViewInfo != null)
            {
                iRet = wallManager.LeaveFullViewMode();
                if (iRet == 0)
                {
                    m_FullViewInfo = null;
                    SuspendSoundWhenMultiView();
                }
            }
            foreach (var pair in m_dicViewBorders)
            {
				Border border = pair.Key;
                Viewbox JoinerNameViewbox = (Viewbox)border.FindName("JoinerNameViewbox");
				if (JoinerNameViewbox != null)
				{
					JoinerNameViewbox.Visibility = Visibility.Hidden;
				}
            }
        }

        /// <summary>
        /// Stops mirroring for the border whose controls are showing. It cancels the hide timer,
        /// detaches all eight input handlers from that border and hides its controls. It then calls
        /// StopMirror for the joiner whose DisplayID equals the view's ID, so nothing happens when
        /// the controls have already timed out and m_ActiveButtonBorder is null.
        /// </summary>
        private void imBorderStopMirror_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            if (m_BorderButtonActive_Timer != null)
            {
                m_BorderButtonActive_Timer.Stop();
                m_BorderButtonActive_Timer = null;
            }
            if ( m_ActiveButtonBorder != null) {
                // Close other previous event handle...
                    m_ActiveButtonBorder.MouseLeftButtonDown -= Border_MouseLeftButtonDown_Other;
                    m_ActiveButtonBorder.MouseEnter -= Border_MouseEnter;
                    m_ActiveButtonBorder.MouseLeave -= Border_MouseLeave;
                    m_ActiveButtonBorder.MouseMove -= Border_MouseMove;
                    m_ActiveButtonBorder.MouseDown -= Border_MouseDown;
                    m_ActiveButtonBorder.MouseUp -= Border_MouseUp;
                    m_ActiveButtonBorder.KeyDown -= Border_KeyDown;
                    m_ActiveButtonBorder.KeyUp -= Border_KeyUp;
                    
                // close other active button..
                Image otherButtons_imBorderStopMirror = (Image)m_ActiveButtonBorder.FindName("imBorderStopMirror"); 
                if ( otherButtons_imBorderStopMirror != null)
                {
                    otherButtons_imBorderStopMirror.Visibility = Visibility.Hidden;
                }
                Image otherButtons_imBorderEnterFullView = (Image)m_ActiveButtonBorder.FindName("imBorderEnterFullView"); 
                if ( otherButtons_imBorderEnterFullView != null)
                {
                    otherButtons_imBorderEnterFullView.Visibility = Visibility.Hidden;
                }
                Viewbox otherJoinerNameViewbox = (Viewbox)m_ActiveButtonBorder.FindName("JoinerNameViewbox"); 
                if ( otherJoinerNameViewbox != null)
                {
                    otherJoinerNameViewbox.Visibility = Visibility.Hidden;
                }

                NSInformViewInformManaged theInfo = m_dicViewBorders[m_ActiveButtonBorder];
                NSSHostJoiner theJoiner = null;
                // A linear scan that keeps the first match. Each value is cast to NSSHostJoiner,
                // so a value of another type throws InvalidCastException. With no match, the
                // handlers above are still detached but StopMirror is not called.
                foreach (KeyValuePair<string, Object> element in m_Service.Joiners)
                { 
                    NSSHostJoiner testerJoiner = (NSSHostJoiner)element.Value;
                    // The view ID is cast to long to compare it with the joiner's DisplayID.
                    if (testerJoiner.DisplayID == (long)theInfo.ID)
                    {
                        theJoiner = testerJoiner;
                        break;
                    }
                }
                if (theJoiner != null)
                {
                    m_Service.StopMirror(theJoiner, true);
                }
                m_ActiveButtonBorder = null;
            }
        }
        /// <summary>
        /// Puts the view of the border showing controls into full view. It hides those controls,
        /// asks the wall manager to enter full view for that view's ID and, on a 0 result, records
        /// the view and resumes its sound. m_ActiveButtonBorder is cleared whether or not entering
        /// succeeded.
        /// </summary>
        private void imBorderEnterFullView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ( m_BorderButtonActive_Timer != null)
            {
                m_BorderButtonActive_Timer.Stop();
                m_BorderButtonActive_Timer = null;
            }
            if ( m_ActiveButtonBorder != null) {
                // close other button..
                Image otherButtons_imBorderStopMirror = (Image)m_ActiveButtonBorder.FindName("imBorderStopMirror"); 
                if ( otherButtons_imBorderStopMirror != null)
                {
                    otherButtons_imBorderStopMirror.Visibility = Visibility.Hidden;
                }
                Image otherButtons_imBorderEnterFullView = (Image)m_ActiveButtonBorder.FindName("imBorderEnterFullView"); 
                if ( otherButtons_imBorderEnterFullView != null)
                {
                    otherButtons_imBorderEnterFullView.Visibility = Visibility.Hidden;
                }
                Viewbox otherJoinerNameViewbox = (Viewbox)m_ActiveButtonBorder.FindName("JoinerNameViewbox"); 
                if ( otherJoinerNameViewbox != null)
                {
                    otherJoinerNameViewbox.Visibility = Visibility.Hidden;
                }

                NSInformViewInformManaged theInfo = m_dicViewBorders[m_ActiveButtonBorder];
                // When a full view is already active, this returns before the clear below, so
                // m_ActiveButtonBorder keeps naming the border.
                if (m_FullViewInfo != null)
                    return;

                NSInformWallManagerManaged wallManager = m_Service.m_InformWallManager;

                int iRet = wallManager.EnterFullViewMode(theInfo.ID);
                if (iRet == 0)
                {
                    m_FullViewInfo = theInfo;
                    ResumeSoundWhenFullView(m_FullViewInfo);
                    
                }
                m_ActiveButtonBorder = null;
            }
        }
        #endregion

        /// <summary>
        /// Command-driven entry into full view. The work is queued on the window's Dispatcher at
        /// Background priority and runs later on the UI thread, so this method returns at once and
        /// writes nothing into OutData. InData must hold a string under "EnterFullViewMode", or the
        /// queued action throws. Unknown joiner IDs are ignored.
        /// </summary>
        private void OnEnterFullViewMode(Dictionary<string, object> InData, Dictionary<string, object> OutData)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                NSSModel.PMSystem.OutputDebugMessage("Command - EnterFullViewMode");
                String joinerID = (String)InData["EnterFullViewMode"];
                if (m_Service.Joiners.ContainsKey(joinerID) == false)
                {
                    return;
                }
                NSInformViewInformManaged theInfo = null;
                NSSHostJoiner theJoiner = (NSSHostJoiner)m_Service.Joiners[joinerID];
                // Finds the view whose ID matches the joiner's DisplayID. If none matches, nothing
                // changes.
                foreach (var pair in m_dicViewBorders)
                {
                    if ((long)pair.Value.ID == theJoiner.DisplayID)
                    {
                        theInfo = pair.Value;
                        break;
                    }
                }
                if (theInfo != null)
                {
                    NSInformWallManagerManaged wallManager = m_Service.m_InformWallManager;

                    // Unlike the button path, this does not check whether a full view is already
                    // active before asking the wall manager.
                    int iRet = wallManager.EnterFullViewMode(theInfo.ID);
                    if (iRet == 0)
                    {
                        m_FullViewInfo = theInfo;
                        ResumeSoundWhenFullView(m_FullViewInfo);
                    }
                    m_ActiveButtonBorder = null;
                }
                return;
            }));
            
        }

        /// <summary>
        /// Command-driven exit from full view, queued the same way as OnEnterFullViewMode. It does
        /// nothing when no full view is active.
        /// </summary>
        private void OnLeaveFullViewMode(Dictionary<string, object> InData, Dictionary<string, object> OutData)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                NSInformWallManagerManaged wallManager = m_Service.m_InformWallManager;
                int iRet;

                if (m_FullViewInfo != null)
                {
                    iRet = wallManager.LeaveFullViewMode();
                    if (iRet == 0)
                    {
                        m_FullViewInfo = null;
                        SuspendSoundWhenMultiView();

                    }
                }
                return;
            }));
            
        }

        #endregion






        #region HitTest


        /// <summary>
        /// Turns click-through on or off by setting or clearing WS_EX_TRANSPARENT in the window's
        /// Win32 extended style. On a layered window, that style lets mouse input fall through to
        /// windows beneath. The current style is read and changed by one bit, so every other
        /// extended style is kept. Before the window's handle exists, WindowInteropHelper.Handle is
        /// IntPtr.Zero.
        /// </summary>
        public void IgnoreMouseEvent(bool bIgnore)
        {
            IntPtr hWnd = new WindowInteropHelper(this).Handle;

            int exStyle = (int)User32Api.GetWindowLong(hWnd, (int)GetWindowLongFields.GWL_EXSTYLE);
            if (bIgnore)
            {
                exStyle |= (int)ExtendedWindowStyles.WS_EX_TRANSPARENT;
                User32Api.SetWindowLong(hWnd, (int)GetWindowLongFields.GWL_EXSTYLE, (IntPtr)exStyle);
            }
            else
            {
                // AND with the complement clears only this bit. For example, 0x00080020 (layered
                // plus transparent) becomes 0x00080000.
                exStyle &= ~((int)ExtendedWindowStyles.WS_EX_TRANSPARENT);
                User32Api.SetWindowLong(hWnd, (int)GetWindowLongFields.GWL_EXSTYLE, (IntPtr)exStyle);
            }
        }
        #endregion


        #region Handle of All Borders

        /// <summary>
        /// Sizes the window to the primary screen's width and height (in device-independent units
        /// from SystemParameters) and moves it to 0,0. Borders are recomputed only when the window
        /// was already at 0,0 before this call. When it had to be moved, updateBorders is not
        /// called here.
        /// </summary>
        public void Resize_Control(object sender, RoutedEventArgs e)
        {
            double width = System.Windows.SystemParameters.PrimaryScreenWidth;
            double height = System.Windows.SystemParameters.PrimaryScreenHeight;

            // setup the size of window
            double resize_left = this.Left;
            double resize_top = this.Top;
            this.Width = width;
            this.Height = height;
            
            this.Left = 0;
            this.Top = 0;
            if ( resize_left == 0 && resize_top == 0)
            {
            updateBorders();
            }
        }

        /// <summary>
        /// Lays each border over its view. Size is the view rectangle divided by the DPI factor,
        /// the inverse of the scaling the mouse handlers apply. For example, a width of 1920 with a
        /// factor of 1.5 gives 1280. Position comes from converting the rectangle's screen top-left
        /// into gdWinContainer coordinates and using it as the left and top margin. A null or empty
        /// dictionary leaves everything unchanged.
        /// </summary>
        public void updateBorders()
        {
            
            if (m_dicViewBorders == null)
            {
                return;
            }

            if (m_dicViewBorders.Count() == 0)
            {
                return;
            }

            double xFactor = 0;
            double yFactor = 0;
            NSSModel.DpiConverter.GetDpiFactor(this, ref xFactor, ref yFactor);

            foreach (var pair in m_dicViewBorders)
            {
                Border border = pair.Key;
                NSInformViewInformManaged inform = pair.Value;
                // If either factor is 0, sizes are left as they were, but margins are still
                // updated.
                if (xFactor != 0 && yFactor != 0)
                {
                    border.Width = inform.Rect.width / xFactor;
                    border.Height = inform.Rect.height / yFactor;
                }

                // PointFromScreen throws InvalidOperationException when gdWinContainer is not
                // connected to a presentation source.
                Point ptMarginLeftTop = gdWinContainer.PointFromScreen(new Point(inform.Rect.x, inform.Rect.y));
                border.Margin = new Thickness(ptMarginLeftTop.X, ptMarginLeftTop.Y, 0, 0);
                
            }
        }
        #endregion

        /// <summary>
        /// Toggles the statistics overlay. Turning it off stops the wall manager's statistics,
        /// hides the OSD bar and hides status info everywhere. Turning it on resets the counters
        /// and registers OnStatisticsDataUpdate as the callback. It shows the initial FPS value,
        /// labels hardware decoding from m_bEnableQuickSync, and shows the bar and status info.
        /// </summary>
        private void scShowFPS(object sender, ExecutedRoutedEventArgs e)
        {
            NSInformWallManagerManaged wallManager = m_Service.m_InformWallManager;
            if (isShowFps)
            {

                isShowFps = false;
                wallManager.EnableStatistics(false, null);

                brOSDBar.Visibility = Visibility.Hidden;
                showStatusInfo(isShowFps);
            }
            else
            {
                isShowFps = true;
                // -1 marks "no sample yet". OnStatisticsDataUpdate's "< 0" tests let the first
                // sample set both min and max, and the FPS label shows -1 until then.
                m_fpsReal = -1;
                m_fpsAvg = -1;
                m_fpsMax = -1;
                m_fpsMin = -1;
                m_fpsTotal = 0;
                m_fpsTotalTimeElapsed = 0;

                wallManager.EnableStatistics(true, OnStatisticsDataUpdate);

                this.imOSDBarFPS.Content = m_fpsReal;
                if (m_bEnableQuickSync)
                    this.imOSDBarHWDecodeStatus.Content = "Enable";
                else
                    this.imOSDBarHWDecodeStatus.Content = "Disable";
                brOSDBar.Visibility = Visibility.Visible;
                showStatusInfo(isShowFps);
            }
        }

        /// <summary>
        /// Receives one statistics sample: a frame count and an elapsed time in milliseconds. Rate
        /// is frames / (ms / 1000), so 90 frames over 3000 ms gives 30. The fields are updated on
        /// whatever thread raises the callback, and only the label write is marshalled onto the UI
        /// thread.
        /// </summary>
        private void OnStatisticsDataUpdate(Dictionary<string, object> theData)
        {
            int frame = Convert.ToInt32(theData["FrameCount"]);
            int time = Convert.ToInt32(theData["TimeElasped"]);
            this.m_fpsReal = frame / ((float)time / 1000);
            if (this.m_fpsReal < this.m_fpsMin || this.m_fpsMin < 0)
            {
                this.m_fpsMin = this.m_fpsReal;
            }

            if (this.m_fpsReal > this.m_fpsMax || this.m_fpsMax < 0)
            {
                this.m_fpsMax = this.m_fpsReal;
            }

            this.m_fpsTotal += frame;
            this.m_fpsTotalTimeElapsed += time;
            // The average is total frames over total seconds, with the int cast applied to
            // m_fpsTotal alone. For example, samples of 90/3000 and 60/1000 give 150 / 4 = 37.5.
            this.m_fpsAvg = (int)this.m_fpsTotal / ((float)this.m_fpsTotalTimeElapsed / 1000);
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // The label shows the latest instantaneous rate with two decimals.
                imOSDBarFPS.Content = String.Format("{0:F2}", this.m_fpsReal);
                return;
            }));
            PMSystem.OutputDebugMessage("fps = {0} time = {1} fpsReal = {2}\n", frame, time, m_fpsReal);
        }

        /// <summary>
        /// Shows or hides the StatusInfoViewbox on every border. It then sends
        /// "PM_PBC_CMD_ShowStatusInfo" with the same Enable value to each joiner's PBC from the
        /// default conference host, skipping joiners that have none.
        /// </summary>
        private void showStatusInfo(bool enable)
        {
            foreach (var pair in m_dicViewBorders)
            {
                Border border = pair.Key;
                Viewbox viewbox = (Viewbox)border.FindName("StatusInfoViewbox");
                if (viewbox != null)
                {
                    if (enable)
                    {
                        viewbox.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        viewbox.Visibility = Visibility.Hidden;
                    }
                }
            }

            foreach (KeyValuePair<string, Object> element in m_Service.Joiners)
            {
                NSSHostJoiner theHostJoiner = (NSSHostJoiner)element.Value;
                PMPBCManaged thePBC = PMConferenceHostManaged.defaultConferenceHost().GetJoinerPBC(theHostJoiner.JoinerID);
                Dictionary<string, object> InData = new Dictionary<string, object>();
                InData["Enable"] = enable;
                if (thePBC != null)
                {
                    thePBC.Command("PM_PBC_CMD_ShowStatusInfo", InData, null);
                }
            }
        }
    }
}
