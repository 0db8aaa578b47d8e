/*
 * Drives the overlay's action shortcut icons and the transparent borders laid over wall views. The
 * mouse handlers swap icon images from the ActionShortCut folder under InitWindow.UiFolder, gated
 * by per-icon _Enable flags. SetWallViews and ViewAcquired set those flags from whether views
 * exist and from the conference control mode, then call UpdateActionShortCutImg. SetWallViews
 * rebuilds m_dicViewBorders from a view list, reusing borders matched by ID, and ViewAcquired
 * updates the one border whose view was taken. When AllowBackchannelWhenMultiView is off, both
 * decide whether to open or close the backchannel, and TerminalApp is the single exit path.
 */
using NSSModel;
using PeerMedia;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DraveRia;

namespace DraveRia
{
    /// <summary>
    /// Interaction logic for OverlayWindow.xaml
    /// </summary>
    public partial class OverlayWindow : Window, PeerMedia.IPMOperationExecutor
    {
        /// <summary>
        /// Toggles the backchannel. When the icon is disabled, only the gray image is shown and
        /// m_bBackChannelEnable is left untouched, so a click while disabled never opens or closes
        /// anything.
        /// </summary>
        private void imEnableUsbBackChannelAction_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (imEnableUsbBackChannelAction_Enable == false)
            {
                Uri iconUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\BackchannelEnable_gray.png", UriKind.Absolute);
                ImageSource icon = new BitmapImage(iconUri);
                imEnableUsbBackChannelAction.Source = icon;
                return;
            }
            // The pressed image shows the opposite of the new state: turning the backchannel off
            // shows the Enable image and turning it on shows the Disable image.
            if (m_bBackChannelEnable)
            {
                Uri iconUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\BackchannelEnable_P.png", UriKind.Absolute);
                ImageSource icon = new BitmapImage(iconUri);
                imEnableUsbBackChannelAction.Source = icon;

                m_bBackChannelEnable = false;

                CloseBackchannel();
            }
            else
            {
                Uri iconUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\BackchannelDisable_P.png", UriKind.Absolute);
                ImageSource icon = new BitmapImage(iconUri);
                imEnableUsbBackChannelAction.Source = icon;

                m_bBackChannelEnable = true;

                // The touch flag is cleared before the open request is made, on the enabling path
                // only.
                m_bTouchOnActionShortCut = false;

                OpenBackchannelWhenReady();
            }
        }

        /// <summary>
        /// Shows the pressed image first, then exits through TerminalApp. With showExitConfirmation
        /// set, the exit only happens on Yes; No leaves the app running with the pressed image
        /// still shown.
        /// </summary>
        private void imCloseApp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Uri iconUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\CloseApp_P.png", UriKind.Absolute);
            ImageSource icon = new BitmapImage(iconUri);
            imCloseApp.Source = icon;
            if (showExitConfirmation)
            {
                MessageBoxResult result = System.Windows.MessageBox.Show(
                GuiService.GetDefaultGuiService().GetLanuageString("CLOSE", "HotKey", "Are you sure you want to exit?"),
                GuiService.GetDefaultGuiService().GetLanuageString("CLOSE_TITLE", "HotKey", "Exit Confirmation"),
                    MessageBoxButton.YesNo);
                // Only Yes and No can come back from a YesNo box, so these two cases cover every
                // result.
                switch (result)
                {
                    case MessageBoxResult.No:
                        break;
                    case MessageBoxResult.Yes:
                        TerminalApp();
                        break;
                }
            }
            else
            {
                TerminalApp();
            }
        }

        /// <summary>
        /// Exit sequence: saving pairing data and releasing the default NSS service must come
        /// before the final Kill, because the kill ends the process at once with no normal WPF
        /// shutdown.
        /// </summary>
        private void TerminalApp()
        {
            InitWindow.SavePairingData();
            NSSService.ReleaseDefaultNSSService();

            // The settings class whose get_APStatus is checked follows mAllowTxPairing, the same
            // flag that chooses which settings window opens. The disable command goes out only
            // when that status is true and the broker is non-null, and it is sent with an empty
            // parameter dictionary.
            if (InitWindow.mAllowTxPairing)
            {
                if (TabSettingWindow.get_APStatus())
                {
                    HelperServiceBrokerManaged helperServiceBroker = HelperServiceBrokerManaged.defaultHelperServiceBroker();
                    Dictionary<string, object> cmdParameters = new Dictionary<string, object>();
                    {
                        if (helperServiceBroker != null)
                        {
                            helperServiceBroker.IssueCommand("PM_HS_CMD_Disable_SoftAP", cmdParameters, null);
                        }
                    }
                }
            }
            else
            {
                if (SettingWindow.get_APStatus())
                {
                    HelperServiceBrokerManaged helperServiceBroker = HelperServiceBrokerManaged.defaultHelperServiceBroker();
                    Dictionary<string, object> cmdParameters = new Dictionary<string, object>();
                    {
                        if (helperServiceBroker != null)
                        {
                            helperServiceBroker.IssueCommand("PM_HS_CMD_Disable_SoftAP", cmdParameters, null);
                        }
                    }
                }
            }

            // Kills every process named CivetWeb32 and then every one named cgi-image.cgi. Each
            // Kill has its own empty catch, so a process that already exited or cannot be stopped
            // does not block the others or the exit.
            Process[] myCivetwebAPP = Process.GetProcessesByName("CivetWeb32");
            {
                foreach (Process civetwebProcess in myCivetwebAPP)
                {
                    try
                    {
                        civetwebProcess.Kill();
                    }
                    catch { }
                }
            }
            Process[] myCgiAPP = Process.GetProcessesByName("cgi-image.cgi");
            {
                foreach (Process cgiProcess in myCgiAPP)
                {
                    try
                    {
                        cgiProcess.Kill();
                    }
                    catch { }
                }
            }
            PMSystem.OutputDebugMessage("Exit");
            // Killing the current process ends the app immediately, so nothing placed after this
            // line would run.
            Process.GetCurrentProcess().Kill();
        }


        /// <summary>
        /// Restores the normal close icon. The close icon has no enable flag, so its hover images
        /// always change.
        /// </summary>
        private void imCloseApp_MouseLeave(object sender, MouseEventArgs e)
        {
            Uri iconUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\CloseApp.png", UriKind.Absolute);
            ImageSource icon = new BitmapImage(iconUri);
            imCloseApp.Source = icon;
        }

        private void imCloseApp_MouseEnter(object sender, MouseEventArgs e)
        {
            Uri iconUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\CloseApp_O.png", UriKind.Absolute);
            ImageSource icon = new BitmapImage(iconUri);
            imCloseApp.Source = icon;
        }

        /// <summary>
        /// Keeps at most one settings window open. The field stays non-null until
        /// settingWindow_Closed clears it, so repeated clicks while a window is open do nothing
        /// beyond showing the pressed image.
        /// </summary>
        private void imSetting_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            if (imSetting_Enable)
            {
                Uri iconUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\Setting_P.png", UriKind.Absolute);
                ImageSource icon = new BitmapImage(iconUri);
                imSetting.Source = icon;
                if (InitWindow.mAllowTxPairing)
                {
                    if (this.tabSettingWindow == null)
                    {
                        tabSettingWindow = new TabSettingWindow();
                        tabSettingWindow.Closed += settingWindow_Closed;
                        tabSettingWindow.Show();
                        // Topmost is set after Show, so the window is already open when it is
                        // raised above the others.
                        tabSettingWindow.Topmost = true;
                    }
                }
                else
                {
                    if (this.settingWindow == null)
                    {
                        settingWindow = new SettingWindow();
                        settingWindow.Closed += settingWindow_Closed;
                        settingWindow.Show();
                        settingWindow.Topmost = true;
                    }
                }
            }
        }

        /// <summary>
        /// One Closed handler serves both window types. It reads mAllowTxPairing again at close
        /// time, so the flag must hold the value it had when the window opened, or the other, null
        /// field is dereferenced.
        /// </summary>
        private void settingWindow_Closed(Object sender, EventArgs e)
        {
            if (InitWindow.mAllowTxPairing)
            {
                this.tabSettingWindow.Closed -= settingWindow_Closed;
                this.tabSettingWindow = null;
            }
            else
            {
                this.settingWindow.Closed -= settingWindow_Closed;
                this.settingWindow = null;
            }
        }

        /// <summary>
        /// Hover images for settings change only while imSetting_Enable is true, which keeps a
        /// disabled icon from looking active.
        /// </summary>
        private void imSetting_MouseLeave(object sender, MouseEventArgs e)
        {
            if (imSetting_Enable)
            {
                Uri iconUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\Setting.png", UriKind.Absolute);
                ImageSource icon = new BitmapImage(iconUri);
                imSetting.Source = icon;
            }
        }

        private void imSetting_MouseEnter(object sender, MouseEventArgs e)
        {
            if (imSetting_Enable)
            {
                Uri iconUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\Setting_O.png", UriKind.Absolute);
                ImageSource icon = new BitmapImage(iconUri);
                imSetting.Source = icon;
            }
        }

        /// <summary>
        /// Minimizes and hides the overlay and minimizes the Standby window when it exists.
        /// SingleOrDefault throws if more than one window carries the same Name.
        /// </summary>
        private void imMin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Uri iconUri_MinP = new Uri(InitWindow.UiFolder + "ActionShortCut\\MinApp_P.png", UriKind.Absolute);
            ImageSource icon_MinP = new BitmapImage(iconUri_MinP);
            imMin.Source = icon_MinP;
            Window standbyWindow = Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.Name == "Standby");
            Window informWindow = Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.Name == "InformWall");

            IntPtr hwndProjection = NSSService.FindWindow(null, "ProjectionWindow");

            WindowState = WindowState.Minimized;
            Hide();
            // ShowWindow is called with 0 on the window titled ProjectionWindow only when that
            // window is found and GetProjectionState returns false.
            if (hwndProjection != IntPtr.Zero && !NSSService.GetProjectionState())
            {
                NSSService.ShowWindow((Int32)hwndProjection, 0);
            }
            if (standbyWindow != null)
            {
                standbyWindow.WindowState = System.Windows.WindowState.Minimized;
            }
        }

        private void imMin_MouseLeave(object sender, MouseEventArgs e)
        {
            Uri iconUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\MinApp.png", UriKind.Absolute);
            ImageSource icon = new BitmapImage(iconUri);
            imMin.Source = icon;
        }

        private void imMin_MouseEnter(object sender, MouseEventArgs e)
        {
            Uri iconUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\MinApp_O.png", UriKind.Absolute);
            ImageSource icon = new BitmapImage(iconUri);
            imMin.Source = icon;
        }

        /// <summary>
        /// Stops all mirroring only while the icon is enabled. ViewAcquired sets the flag to true,
        /// and SetWallViews with an empty list sets it to false.
        /// </summary>
        private void imStopAllAction_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (imStopAllAction_Enable)
            {
                Uri iconUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\StopAll_P.png", UriKind.Absolute);
                ImageSource icon = new BitmapImage(iconUri);
                imStopAllAction.Source = icon;
                m_Service.StopAllMirror();
            }
        }

        private void imStopAllAction_MouseLeave(object sender, MouseEventArgs e)
        {
            if (imStopAllAction_Enable)
            {
                Uri iconUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\StopAll.png", UriKind.Absolute);
                ImageSource icon = new BitmapImage(iconUri);
                imStopAllAction.Source = icon;
            }
        }

        private void imStopAllAction_MouseEnter(object sender, MouseEventArgs e)
        {
            if (imStopAllAction_Enable)
            {
                Uri iconUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\StopAll_O.png", UriKind.Absolute);
                ImageSource icon = new BitmapImage(iconUri);
                imStopAllAction.Source = icon;
            }
        }

        /// <summary>
        /// Chooses the pressed image in three ways. In free control mode it is DocumentShare_P. In
        /// other modes it is the Connecting image when there is at least one joiner, for example
        /// Joiners.Count 2, and DocumentShare_P when there are none.
        /// </summary>
        private void imDocumentShareAction_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (imDocumentShareAction_Enable)
            {
                Uri iconUri;
                if (m_Service.ConferenceControlMode == NSSConferenceControlMode.MODE_FREE_CONTROL)
                {
                    iconUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\DocumentShare_P.png", UriKind.Absolute);
                }
                else
                {
                    if (m_Service.Joiners.Count >= 1)
                    {
                        iconUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\DocumentShare_Connecting.png", UriKind.Absolute);
                    }
                    else
                    {
                        iconUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\DocumentShare_P.png", UriKind.Absolute);
                    }
                }
                ImageSource icon = new BitmapImage(iconUri);
                imDocumentShareAction.Source = icon;

                // Opens the left hot zone as a mouse enter would, then holds it open with a new
                // timer.
                brLefHotZone_MouseEnter(sender, e);

                // The old timer is stopped first so its Tick cannot also fire LeftHotZone_Timeout.
                // A fresh timer runs for HotZoneTime + 2 seconds; with HotZoneTime 3 that is 5
                // seconds.
                if (m_LeftHotZone_Timer != null)
                {
                    m_LeftHotZone_Timer.Stop();
                }

                m_LeftHotZone_Timer = new DispatcherTimer();
                m_LeftHotZone_Timer.Tick += LeftHotZone_Timeout;
                m_LeftHotZone_Timer.Interval = new TimeSpan(0, 0, HotZoneTime + 2);
                m_LeftHotZone_Timer.Start();
            }
        }

        /// <summary>
        /// Uses the same three-way choice as the click handler, but with the normal image. While
        /// joiners exist outside free control, the Connecting image stays through hover and leave.
        /// </summary>
        private void imDocumentShareAction_MouseLeave(object sender, MouseEventArgs e)
        {
            if (imDocumentShareAction_Enable)
            {
                Uri iconUri;
                if (m_Service.ConferenceControlMode == NSSConferenceControlMode.MODE_FREE_CONTROL)
                {
                    iconUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\DocumentShare.png", UriKind.Absolute);
                }
                else
                {
                    if (m_Service.Joiners.Count >= 1)
                    {
                        iconUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\DocumentShare_Connecting.png", UriKind.Absolute);
                    }
                    else
                    {
                        iconUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\DocumentShare.png", UriKind.Absolute);
                    }
                }
                ImageSource icon = new BitmapImage(iconUri);
                imDocumentShareAction.Source = icon;
            }
        }

        /// <summary>
        /// Hover version of the same choice: DocumentShare_O, unless outside free control with at
        /// least one joiner, in which case the Connecting image stays.
        /// </summary>
        private void imDocumentShareAction_MouseEnter(object sender, MouseEventArgs e)
        {
            if (imDocumentShareAction_Enable)
            {
                Uri iconUri;
                if (m_Service.ConferenceControlMode == NSSConferenceControlMode.MODE_FREE_CONTROL)
                {
                    iconUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\DocumentShare_O.png", UriKind.Absolute);
                }
                else
                {
                    if (m_Service.Joiners.Count >= 1)
                    {
                        iconUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\DocumentShare_Connecting.png", UriKind.Absolute);
                    }
                    else
                    {
                        iconUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\DocumentShare_O.png", UriKind.Absolute);
                    }
                }
                ImageSource icon = new BitmapImage(iconUri);
                imDocumentShareAction.Source = icon;
            }
        }


        /// <summary>
        /// Logs each tracked view's ID and rectangle for debugging, and does nothing when the map
        /// is null.
        /// </summary>
        public void printWallView()
        {
            if (m_dicViewBorders == null)
            {
                return;
            }
            foreach (KeyValuePair<Border, NSInformViewInformManaged> viewBorder in m_dicViewBorders)
            {
                NSInformViewInformManaged viewInform = viewBorder.Value;
                PMSystem.OutputDebugMessage("printWallView - id = {0} - x = {1}, y = {2}, width = {3}, height = {4}",
                                                            viewInform.ID,
                                                            viewInform.Rect.x,
                                                            viewInform.Rect.y,
                                                            viewInform.Rect.width,
                                                            viewInform.Rect.height);
            }
        }

        /// <summary>
        /// Rebuilds the border map from a full view list. The close button state is reset first.
        /// The early CloseBackchannel runs before the list is examined, so even the empty-list
        /// path, which returns early, has the backchannel closed for multi-view layouts.
        /// </summary>
        public void SetWallViews(List<NSInformViewInformManaged> ViewInformList, int LayoutType)
        {
            PMSystem.OutputDebugMessage("SetWallViews -ViewInformList count:{0}, layout type:{1}", ViewInformList.Count, LayoutType);
            m_BorderClose = null;
            m_bShowCloseBtn = false;
            this.imClose.Visibility = System.Windows.Visibility.Collapsed;
            if (!AppSetting.GetDefaultSetting().AllowBackchannelWhenMultiView && LayoutType != 1) //LayoutType != 1 - single window
            {
                CloseBackchannel();
            }
            // With no views, every border is removed from the grid and the map. The idle flags are
            // then set: document share is on only outside free control, and the conference action
            // is turned on only outside auto control with m_bConferenceMode_Enable set; otherwise
            // that flag keeps its old value.
            if (ViewInformList.Count == 0)
            {
                foreach (KeyValuePair<Border, NSInformViewInformManaged> viewBorder in m_dicViewBorders)
                {
                    Border border = viewBorder.Key;
                    border.Visibility = System.Windows.Visibility.Collapsed;
                    RemoveButtonFromBorder(border);
                    gdWinContainer.Children.Remove(border);
                }
                m_dicViewBorders.Clear();

                imStopAllAction_Enable = false;
                imAnnotatorAction_Enable = true;
                imEnableUsbBackChannelAction_Enable = false;
                if (m_Service.ConferenceControlMode != NSSConferenceControlMode.MODE_FREE_CONTROL)//not mirror mode
                {
                    imDocumentShareAction_Enable = true;
                }
                else
                {
                    imDocumentShareAction_Enable = false;
                }
                imSetting_Enable = true;
                if (m_Service.ConferenceControlMode != NSSConferenceControlMode.MODE_AUTO_CONTROL && m_bConferenceMode_Enable)//not Conference (client) mode
                {
                    imConferenceAction_Enable = true;
                }
                UpdateActionShortCutImg();
                // This return skips the final backchannel decision and showStatusInfo.
                return;
            }

 
            // Each incoming view is matched by ID against the current map, and a matched entry is
            // taken out of it. After the loop the map holds only stale borders. For example, old
            // IDs {1,2,3} and new IDs {2,4} reuse the border for 2, create one for 4, and leave 1
            // and 3 to be removed below.
            Dictionary<Border, NSInformViewInformManaged> newViewBorders = new Dictionary<Border, NSInformViewInformManaged>();
            for (int i = 0; i < ViewInformList.Count; i++)
            {
                NSInformViewInformManaged viewInform = ViewInformList[i];
                KeyValuePair<Border, NSInformViewInformManaged> bi = PopInformViewInfromFrom(m_dicViewBorders, viewInform.ID);
                Border border = null;
                NSInformViewInformManaged viewInformFinal = null;
                border = bi.Key;
                viewInformFinal = bi.Value;
                // A new border is added to the grid collapsed, with the configured ARGB border
                // colour and its button. Mouse handlers are attached only for enabled views.
                if (border == null)
                {
                    border = new Border();
                    this.gdWinContainer.Children.Add(border);
                    border.BorderBrush = new SolidColorBrush(Color.FromArgb((byte)Border_ForeColor_A, (byte)Border_ForeColor_R, (byte)Border_ForeColor_G, (byte)Border_ForeColor_B));
                    border.Background = System.Windows.Media.Brushes.Transparent;
                    border.Visibility = System.Windows.Visibility.Collapsed;
                    AddButtonToBorder(border);
                    if (viewInform.isEnable)
                    {
                        border.MouseLeftButtonDown += Border_MouseLeftButtonDown_Other;
                        border.MouseEnter += Border_MouseEnter;
                        border.MouseLeave += Border_MouseLeave;
                    }
                }

                // Disabled views and enabled but unoccupied views are collapsed and lose their
                // handlers; removing a handler that was never attached does nothing. Occupied
                // enabled views keep their current visibility, so a new border stays collapsed
                // until ViewAcquired shows it.
                if (viewInform.isEnable)
                {
                    if (viewInform.isOccuppied == false)
                    {
                        border.Visibility = System.Windows.Visibility.Collapsed;
                        border.MouseLeftButtonDown -= Border_MouseLeftButtonDown_Other;
                        border.MouseEnter -= Border_MouseEnter;
                        border.MouseLeave -= Border_MouseLeave;
                    }
                }
                else
                {
                    border.Visibility = System.Windows.Visibility.Collapsed;
                    border.MouseLeftButtonDown -= Border_MouseLeftButtonDown_Other;
                    border.MouseEnter -= Border_MouseEnter;
                    border.MouseLeave -= Border_MouseLeave;
                }

                // A reused info object is updated in place, copying format, occupancy and
                // rectangle but keeping its ID and isEnable, so the same object stays tied to its
                // border.
                if (viewInformFinal == null)
                {
                    viewInformFinal = viewInform;
                }
                else
                {
                    viewInformFinal.Format = viewInform.Format;
                    viewInformFinal.isOccuppied = viewInform.isOccuppied;
                    viewInformFinal.Rect.x = viewInform.Rect.x;
                    viewInformFinal.Rect.y = viewInform.Rect.y;
                    viewInformFinal.Rect.width = viewInform.Rect.width;
                    viewInformFinal.Rect.height = viewInform.Rect.height;
                }

                // The rectangle is in device pixels and is divided by the DPI factor; for example,
                // width 1920 with factor 1.5 gives 1280 units. If either factor is 0 the size is
                // left as it was. The screen position becomes a top-left margin inside
                // gdWinContainer.
                NSRectManaged rect = viewInform.Rect;
                PMSystem.OutputDebugMessage("Add border, width:{0}, height:{1}", rect.width, rect.height);
                double xDpiFactor = 0;
                double yDpiFactor = 0;
                DpiConverter.GetDpiFactor(this, ref xDpiFactor, ref yDpiFactor);
                if (xDpiFactor != 0 && yDpiFactor != 0)
                {
                    border.Width = rect.width / xDpiFactor;
                    border.Height = rect.height / yDpiFactor;
                }
                border.VerticalAlignment = VerticalAlignment.Top;
                border.HorizontalAlignment = HorizontalAlignment.Left;
                Point borderPos = gdWinContainer.PointFromScreen(new Point(rect.x, rect.y));
                border.Margin = new Thickness(borderPos.X, borderPos.Y, 0, 0);
                border.BorderThickness = new Thickness(0);
                border.Background = System.Windows.Media.Brushes.Transparent;

                newViewBorders[border] = viewInformFinal;
            }

            // Removes the stale borders left in the map after the matching loop above.
            foreach (KeyValuePair<Border, NSInformViewInformManaged> viewBorder in m_dicViewBorders)
            {
                Border border = viewBorder.Key;
                border.Visibility = System.Windows.Visibility.Collapsed;
                RemoveButtonFromBorder(border);
                gdWinContainer.Children.Remove(border);

            }
            // The old map instance is cleared and refilled rather than replaced, so every reader
            // of m_dicViewBorders keeps seeing the same dictionary.
            m_dicViewBorders.Clear();
            foreach (KeyValuePair<Border, NSInformViewInformManaged> viewBorder in newViewBorders)
            {
                m_dicViewBorders[viewBorder.Key] = viewBorder.Value;
            }
            PMSystem.OutputDebugMessage("Current border count:{0}, view infom count:{1}", new object[] { m_dicViewBorders.Count, ViewInformList.Count });

            // With multi-view backchannel disallowed, the backchannel ends up open only for layout
            // type 1 and closed for every other layout.
            if (!AppSetting.GetDefaultSetting().AllowBackchannelWhenMultiView)
            {
                if (LayoutType == 1)//single window
                {
                    OpenBackchannelWhenReady();
                }
                else
                {
                    CloseBackchannel();
                }
            }
            // Refreshes the status display using the current isShowFps setting.
            showStatusInfo(isShowFps);
        }

        /// <summary>
        /// Searches m_dicViewBorders for the first entry with the given ID and removes it; the
        /// return right after Remove ends the enumeration before the change is seen. When nothing
        /// matches it returns a default pair with null key and value, which SetWallViews treats as
        /// "create a new border".
        /// </summary>
        private KeyValuePair<Border, NSInformViewInformManaged> PopInformViewInfromFrom(Dictionary<Border, NSInformViewInformManaged> dicViewBorders, uint ID)
        {
            foreach (KeyValuePair<Border, NSInformViewInformManaged> viewBorder in m_dicViewBorders)
            {
                if (viewBorder.Value.ID == ID)
                {
                    m_dicViewBorders.Remove(viewBorder.Key);
                    return viewBorder;
                }
            }
            return new KeyValuePair<Border, NSInformViewInformManaged>();
        }

        /// <summary>
        /// Called when a view is taken. The first border whose stored ID matches gets the new
        /// occupancy and rectangle, is resized and placed as in SetWallViews, and for enabled views
        /// is made visible and given its mouse handlers. When no border matches, only a debug line
        /// is logged, and the flags and backchannel are still updated.
        /// </summary>
        public void ViewAcquired(NSInformViewInformManaged viewInform)
        {
            PMSystem.OutputDebugMessage("ViewAcquired");
            bool bFind = false;
            foreach (KeyValuePair<Border, NSInformViewInformManaged> viewBorder in m_dicViewBorders)
            {
                PMSystem.OutputDebugMessage("kvp.Value.ID:{0}, viewInform.ID:{1}", viewBorder.Value.ID, viewInform.ID);
                if (viewBorder.Value.ID == viewInform.ID)
                {
                    NSInformViewInformManaged info = viewBorder.Value;
                    info.isOccuppied = viewInform.isOccuppied;
                    info.Rect.x = viewInform.Rect.x;
                    info.Rect.y = viewInform.Rect.y;
                    info.Rect.width = viewInform.Rect.width;
                    info.Rect.height = viewInform.Rect.height;

                    Border border = viewBorder.Key;
                    PMSystem.OutputDebugMessage("reset border, width:{0}, height:{1}", info.Rect.width, info.Rect.height);
                    double xDpiFactor = 0;
                    double yDpiFactor = 0;
                    DpiConverter.GetDpiFactor(this, ref xDpiFactor, ref yDpiFactor);
                    if (xDpiFactor != 0 && yDpiFactor != 0)
                    {
                        border.Width = info.Rect.width / xDpiFactor;
                        border.Height = info.Rect.height / yDpiFactor;
                    }
                    Point borderPos = gdWinContainer.PointFromScreen(new Point(info.Rect.x, info.Rect.y));
                    border.Margin = new Thickness(borderPos.X, borderPos.Y, 0, 0);
                    border.BorderThickness = new Thickness(0);
                    border.Background = System.Windows.Media.Brushes.Transparent;
                    if (viewInform.isEnable)
                    {
                        border.Visibility = System.Windows.Visibility.Visible;
                        border.MouseLeftButtonDown += Border_MouseLeftButtonDown_Other;
                        border.MouseEnter += Border_MouseEnter;
                        border.MouseLeave += Border_MouseLeave;
                    }
                    bFind = true;
                    break;
                }
            }
            if (bFind == false)
            {
                PMSystem.OutputDebugMessage("Bug!!!");
            }

            // Both modes enable stop all, annotator and backchannel, and disable the conference
            // action and settings. They differ only in document share, which is off in free
            // control mode and on otherwise.
            if (m_Service.ConferenceControlMode == NSSConferenceControlMode.MODE_FREE_CONTROL) //mirror mode
            {
                imStopAllAction_Enable = true;
                imAnnotatorAction_Enable = true;
                imConferenceAction_Enable = false;
                imEnableUsbBackChannelAction_Enable = true;
                imDocumentShareAction_Enable = false;
                imSetting_Enable = false;
                UpdateActionShortCutImg();
            }
            else //conference (server) mode
            {
                imStopAllAction_Enable = true;
                imAnnotatorAction_Enable = true;
                imConferenceAction_Enable = false;
                imEnableUsbBackChannelAction_Enable = true;
                imDocumentShareAction_Enable = true;
                imSetting_Enable = false;
                UpdateActionShortCutImg();
            }
            PMSystem.OutputDebugMessage("ViewAcquired - Current border count:{0}", m_dicViewBorders.Count);
            // The backchannel opens only when exactly one border is tracked. The count includes
            // collapsed borders, so a two-view layout with one view acquired gives a count of 2
            // and closes it.
            if (!AppSetting.GetDefaultSetting().AllowBackchannelWhenMultiView)
            {
                if (m_dicViewBorders.Count == 1)
                {
                    OpenBackchannelWhenReady();
                }
                else
                {
                    CloseBackchannel();
                }
            }
        }
    }
}
