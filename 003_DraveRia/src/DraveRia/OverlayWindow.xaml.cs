/*
 * Drives an overlay window made of an action toolbar and an attendee list. The constructor loads
 * localized tooltips and toolbar icons, wires hover and click handlers on each toolbar image and
 * on the list, subscribes to the default NSS service's control-mode and joiner events, and
 * registers the full-view command handlers and two Ctrl+Alt hotkeys. Once the window is loaded,
 * its native handle is restyled as a tool window. The fields hold state shared with the other
 * pieces of this partial class, notably the *_Enable flags that UpdateActionShortCutImg turns into
 * icon opacity, icon choice and tooltip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PeerMedia;
using TalviVel;
using static TalviVel.User32Api;
using System.IO;

namespace DraveRia
{
    /// <summary>
    /// Interaction logic for OverlayWindow.xaml
    /// </summary>
    public partial class OverlayWindow : Window
    {
        /// <summary>
        /// Starts as null, unlike m_UnvisualAttendeeInfosInListBox, which starts as an empty list,
        /// so readers of this field must allow for null.
        /// </summary>
        List<AttendeeInfoForListBox> m_CurrentVisualAttendee = null;

        /// <summary>
        /// Maps each view Border to its view information; it starts empty and is never null.
        /// </summary>
        Dictionary<Border, NSInformViewInformManaged> m_dicViewBorders = new Dictionary<Border, NSInformViewInformManaged>();
        private NSInformViewInformManaged m_FullViewInfo = null;
        private Border m_BorderClose = null;
        private bool m_bShowCloseBtn = false;
        private bool testViewEnable = true;

        bool m_bActionMenuExpand = false;

        bool m_bDragActionMenuStart = false;
        Point m_pointInActionGroup;

        Point m_StartPointInOverlayWindow;

        bool m_bActionMenuSingleClicking = false;

        /// <summary>
        /// true for handle mouse event, false for ignore mouse event
        /// </summary>
        bool m_bWindowHandleMouseEvent = true;

        /// <summary>
        /// Assigned in the constructor from NSSService.GetDefaultNSSService();
        /// UpdateActionShortCutImg, ResetStandbyWindowNewi3_UI and the attendee double click all
        /// dereference it, so they must not run before the constructor has set it.
        /// </summary>
        NSSModel.NSSService m_Service = null;
       
        // Process.Start 返回的对象
        public System.Diagnostics.Process AnnotatorProcess;

        // State that the other OverlayWindow pieces share.
        Border m_ActiveButtonBorder = null;
        Border m_CurrentFocusBorder = null;
        NSInformViewInformManaged m_CurrentFocusView = null;
        OperationManaged m_CurrentHIDOperation = null;
        OperationManaged m_CurrentHIDAttribute = null;
        bool m_CurrentHIDControl3_Eable = false;
        bool m_bBackChannelEnable = false;
        bool m_bTouchOnActionShortCut = false;
        /// <summary>
        /// These delegate fields start null, and the constructor attaches none of them.
        /// </summary>
        MouseEventHandler m_BackChannelMouseMove = null;
        MouseButtonEventHandler m_BackChannelMouseDown = null;
        MouseButtonEventHandler m_BackChannelMouseUp = null;
        KeyEventHandler m_BackChannelKeyDown = null;
        KeyEventHandler m_BackChannelKeyUp = null;
        /// <summary>
        /// Four back channel scale factors; as fields they hold 0 until something assigns them.
        /// </summary>
        float m_BackChannelxConstant, m_BackChannelyConstant, m_BackChannelTouchXConstant, m_BackChannelTouchYConstant;
        /// <summary>
        /// The three timers start null; the constructor creates none of them.
        /// </summary>
        System.Windows.Threading.DispatcherTimer m_BorderButtonActive_Timer = null;
        System.Windows.Threading.DispatcherTimer m_BottomHotZone_Timer = null;
        System.Windows.Threading.DispatcherTimer m_LeftHotZone_Timer = null;
        NSSModel.NSSHostJoiner m_SpeakingJoiner = null;
        /// <summary>
        /// Starts as an empty list, so items can be added without a null check.
        /// </summary>
        List<AttendeeInfoForListBox> m_UnvisualAttendeeInfosInListBox = new List<AttendeeInfoForListBox>();
        NSSModel.FeatureStatusChangedEventHandler m_FeatureStatusChangedHandler = null;
        // Seconds, as JoinerPreviewer's own default.
        int m_PreviewRefreshInterval = 3;
        int HotZoneTime = 3;
        // The border foreground: opaque black.
        int Border_ForeColor_A = 255, Border_ForeColor_R = 0, Border_ForeColor_G = 0, Border_ForeColor_B = 0;
        // The toolbar starts in the idle state that SetWallViews and OnConferenceControlModeChanged return it to.
        bool imStopAllAction_Enable = false;
        bool imAnnotatorAction_Enable = true;
        bool imConferenceAction_Enable = true;
        bool imEnableUsbBackChannelAction_Enable = false;
        bool imDocumentShareAction_Enable = false;
        bool imSetting_Enable = true;
        bool m_bConferenceMode_Enable = true;
        /// <summary>
        /// Every toolbar button starts visible; UpdateActionShortCutImg reads only the enable
        /// flags, never these.
        /// </summary>
        bool imConferenceAction_Visible = true, imAnnotatorAction_Visible = true, imEnableUsbBackChannelAction_Visible = true, imDocumentShareAction_Visible = true;
        bool imStopAllAction_Visible = true, imMin_Visible = true, imSetting_Visible = true, imCloseApp_Visible = true;
        /// <summary>
        /// Filled by InitLayout from the language table. The basic tip is shown in
        /// MODE_FREE_CONTROL and the moderator tip in any other mode.
        /// </summary>
        String imConferenceAction_Tip_Basic, imConferenceAction_Tip_Moderator;
        String imEnableUsbBackChannelAction_Tip_Active, imEnableUsbBackChannelAction_Tip_Inactive;
        bool showExitConfirmation = true;
        bool isShowFps = false;
        float m_fpsReal, m_fpsAvg, m_fpsMax, m_fpsMin;
        long m_fpsTotal, m_fpsTotalTimeElapsed;
        bool m_bEnableQuickSync = false;
        /// <summary>
        /// Created together with the window, so each OverlayWindow owns its own controller
        /// instance.
        /// </summary>
        AnnotatorController m_AnnotatorContrl = new AnnotatorController(false, "\\Annotator", "PMAnnotator");
        SettingWindow settingWindow = null;
        TabSettingWindow tabSettingWindow = null;

        /// <summary>
        /// Win32 P/Invoke declarations from user32.dll, private to this class.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        public OverlayWindow()
        {
            // InitializeComponent must run first, because it creates the named elements
            // (imActionMenu, AttendeeList and the rest) that every line below dereferences.
            InitializeComponent();
            //解决用alt+tab切换时托盘上图标闪烁问题
            this.Loaded += new RoutedEventHandler(OnLoaded);
            // Both handlers are attached to Loaded and run in the order they were added, so
            // OnLoaded runs before Resize_Control.
            this.Loaded += new RoutedEventHandler(Resize_Control);

            // InitLayout runs before m_Service is set, which works because it only uses GuiService
            // and image files.
            InitLayout();
            imActionMenu.MouseEnter += new System.Windows.Input.MouseEventHandler(imActionMenu_MouseEnter);
            imActionMenu.MouseLeave += new System.Windows.Input.MouseEventHandler(imActionMenu_MouseLeave);
            imActionMenu.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(imActionMenu_MouseLeftButtonDown);
            imActionMenu.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(imActionMenu_MouseLeftButtonUp);

            // MouseMove is a bubbling event, so this window-level handler also receives moves that
            // start over child elements such as the toolbar images.
            MouseMove += new MouseEventHandler(StandbyMouseMove);

            MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(OverlayWindow_MouseLeftButtonDown);
            MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(OverlayWindow_MouseDoubleClick);

            imConferenceAction.MouseEnter += new System.Windows.Input.MouseEventHandler(imConferenceAction_MouseEnter);
            imConferenceAction.MouseLeave += new System.Windows.Input.MouseEventHandler(imConferenceAction_MouseLeave);
            imConferenceAction.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(imConferenceAction_MouseLeftButtonDown);

            imAnnotatorAction.MouseEnter += new System.Windows.Input.MouseEventHandler(imAnnotatorAction_MouseEnter);
            imAnnotatorAction.MouseLeave += new System.Windows.Input.MouseEventHandler(imAnnotatorAction_MouseLeave);
            imAnnotatorAction.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(imAnnotatorAction_MouseLeftButtonDown);

            imEnableUsbBackChannelAction.MouseEnter += new System.Windows.Input.MouseEventHandler(imEnableUsbBackChannelAction_MouseEnter);
            imEnableUsbBackChannelAction.MouseLeave += new System.Windows.Input.MouseEventHandler(imEnableUsbBackChannelAction_MouseLeave);
            imEnableUsbBackChannelAction.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(imEnableUsbBackChannelAction_MouseLeftButtonDown);

            imDocumentShareAction.MouseEnter += new System.Windows.Input.MouseEventHandler(imDocumentShareAction_MouseEnter);
            imDocumentShareAction.MouseLeave += new System.Windows.Input.MouseEventHandler(imDocumentShareAction_MouseLeave);
            imDocumentShareAction.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(imDocumentShareAction_MouseLeftButtonDown);

            imStopAllAction.MouseEnter += new System.Windows.Input.MouseEventHandler(imStopAllAction_MouseEnter);
            imStopAllAction.MouseLeave += new System.Windows.Input.MouseEventHandler(imStopAllAction_MouseLeave);
            imStopAllAction.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(imStopAllAction_MouseLeftButtonDown);

            imMin.MouseEnter += new System.Windows.Input.MouseEventHandler(imMin_MouseEnter);
            imMin.MouseLeave += new System.Windows.Input.MouseEventHandler(imMin_MouseLeave);
            imMin.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(imMin_MouseLeftButtonDown);

            imClose.MouseEnter += new System.Windows.Input.MouseEventHandler(imClose_MouseEnter);
            imClose.MouseLeave += new System.Windows.Input.MouseEventHandler(imClose_MouseLeave);
            imClose.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(imClose_MouseLeftButtonDown);
            imSetting.MouseEnter += new System.Windows.Input.MouseEventHandler(imSetting_MouseEnter);
            imSetting.MouseLeave += new System.Windows.Input.MouseEventHandler(imSetting_MouseLeave);
            imSetting.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(imSetting_MouseLeftButtonDown);

            imCloseApp.MouseEnter += new System.Windows.Input.MouseEventHandler(imCloseApp_MouseEnter);
            imCloseApp.MouseLeave += new System.Windows.Input.MouseEventHandler(imCloseApp_MouseLeave);
            imCloseApp.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(imCloseApp_MouseLeftButtonDown);

            AttendeeList.MouseEnter += new System.Windows.Input.MouseEventHandler(AttendeeList_MouseEnter);
            AttendeeList.MouseLeave += new System.Windows.Input.MouseEventHandler(AttendeeList_MouseLeave);
            // StatusChanged fires as the list's item containers are generated, which is when the
            // visual elements for each attendee item become reachable.
            AttendeeList.ItemContainerGenerator.StatusChanged += new EventHandler(OnAttendeeListBoxGeneratorStatusChanged);
            brBottomHotZone.MouseEnter += new System.Windows.Input.MouseEventHandler(brBottomHotZone_MouseEnter);

            // The default service is shared, and this window adds its own handlers for mode
            // changes and for joiners arriving and leaving.
            m_Service = NSSModel.NSSService.GetDefaultNSSService();
            m_Service.ConferenceControlModeChanged += new NSSModel.NSSService.ConferenceControlModeChangedEventHandler(OnConferenceControlModeChanged);
            m_Service.JoinersEntered += new NSSModel.NSSService.JoinerEnterEventHandler(OnJoinersEntered);
            m_Service.JoinerLeaving += new NSSModel.NSSService.JoinerLeaveEventHandler(OnJoinerLeaving);

            // The player's command manager routes the full-view commands by name to
            // OnEnterFullViewMode and OnLeaveFullViewMode.
            CommandManagerManaged localcmdMgr = NSSModel.PMSystem.GetDefaultPMSystem().m_PMPlayer.GetCommandManager();
            localcmdMgr.AddCommandHandler("EnterFullViewMode", this.OnEnterFullViewMode);
            localcmdMgr.AddCommandHandler("LeaveFullViewMode", this.OnLeaveFullViewMode);
            // Registers this window with the default operation manager under the executor name
            // "GUIStatusInfoExecutor".
            OperationManagerManaged.defaultOperationManager().RegisterExecutor("GUIStatusInfoExecutor", this);

            // FPS and QuickSync hotkeys, bound as Startup binds Ctrl+Alt+D
            scShowFPSCommand.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Control | ModifierKeys.Alt));
            // Ctrl+Alt+F raises scShowFPSCommand, which this binding sends to scShowFPS; like any
            // CommandBinding on the window, it fires only while keyboard focus is inside this
            // window.
            this.CommandBindings.Add(new CommandBinding(scShowFPSCommand, scShowFPS));
            scTestQuickSync.InputGestures.Add(new KeyGesture(Key.Q, ModifierKeys.Control | ModifierKeys.Alt));
            // Ctrl+Alt+Q reaches scToggleQuickSync in the same way.
            this.CommandBindings.Add(new CommandBinding(scTestQuickSync, scToggleQuickSync));
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // This runs on Loaded because the HWND exists by then; in the constructor
            // helper.Handle would still be IntPtr.Zero.
            var helper = new WindowInteropHelper(this);
            int exStyle = (int)TalviVel.User32Api.GetWindowLong(helper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE);

            // OR-ing keeps every existing extended style bit and adds WS_EX_TOOLWINDOW, which
            // keeps the window off the taskbar and out of the Alt+Tab list.
            exStyle |= (int)ExtendedWindowStyles.WS_EX_TOOLWINDOW;
            TalviVel.User32Api.SetWindowLong(helper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE, (IntPtr)exStyle);
        }

        public void InitLayout()
        {
            GuiService gui = GuiService.GetDefaultGuiService();
            // These lookups sit outside the try below, so the tooltips are set even if an image
            // load fails.
            imConferenceAction_Tip_Basic = gui.GetLanuageString("TIP_CONFERENCE_BASIC", "OverlayWindow", "Basic mode");
            imConferenceAction_Tip_Moderator = gui.GetLanuageString("TIP_CONFERENCE_MODERATOR", "OverlayWindow", "Moderator mode");
            imEnableUsbBackChannelAction_Tip_Active = gui.GetLanuageString("TIP_BACKCHANNEL_ACTIVE", "OverlayWindow", "Back channel on");
            imEnableUsbBackChannelAction_Tip_Inactive = gui.GetLanuageString("TIP_BACKCHANNEL_INACTIVE", "OverlayWindow", "Back channel off");
            try
            {
                // Icons load one by one in a fixed order. If any step throws, the empty catch
                // swallows it: icons already assigned keep their new source, and every later icon
                // keeps whatever the XAML gave it.
                Uri myImgUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                    + "\\UI\\Default\\ActionShortCut\\ActionMenu.png", UriKind.Absolute);
                ImageSource imgSource = new BitmapImage(myImgUri);
                imActionMenu.Source = imgSource;

                myImgUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                    + "\\UI\\Default\\ActionShortCut\\ConferenceEnable.png", UriKind.Absolute);
                imgSource = new BitmapImage(myImgUri);
                // The conference icon starts as the enabled image; UpdateActionShortCutImg later
                // replaces it with the image for the current mode.
                imConferenceAction.Source = imgSource;

                myImgUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                    + "\\UI\\Default\\ActionShortCut\\Annotator.png", UriKind.Absolute);
                imgSource = new BitmapImage(myImgUri);
                imAnnotatorAction.Source = imgSource;

                myImgUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                    + "\\UI\\Default\\ActionShortCut\\BackchannelEnable.png", UriKind.Absolute);
                imgSource = new BitmapImage(myImgUri);
                // The back channel also starts as its enabled image until UpdateActionShortCutImg
                // picks the gray, enabled or disabled one.
                imEnableUsbBackChannelAction.Source = imgSource;

                myImgUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                    + "\\UI\\Default\\ActionShortCut\\DocumentShare.png", UriKind.Absolute);
                imgSource = new BitmapImage(myImgUri);
                imDocumentShareAction.Source = imgSource;

                myImgUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                    + "\\UI\\Default\\ActionShortCut\\StopAll.png", UriKind.Absolute);
                imgSource = new BitmapImage(myImgUri);
                imStopAllAction.Source = imgSource;

                myImgUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                    + "\\UI\\Default\\ActionShortCut\\MinApp.png", UriKind.Absolute);
                imgSource = new BitmapImage(myImgUri);
                imMin.Source = imgSource;

                myImgUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                    + "\\UI\\Default\\ActionShortCut\\Setting.png", UriKind.Absolute);
                imgSource = new BitmapImage(myImgUri);
                imSetting.Source = imgSource;

                myImgUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                    + "\\UI\\Default\\ActionShortCut\\CloseApp.png", UriKind.Absolute);
                imgSource = new BitmapImage(myImgUri);
                imCloseApp.Source = imgSource;
            }
            catch
            {
            }

        }

        private void AttendeeList_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the list sets the flag back, so the window handles mouse events again.
            m_bWindowHandleMouseEvent = true;
        }

        private void AttendeeList_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering the attendee list clears m_bWindowHandleMouseEvent, so window-level mouse
            // handling can ignore events that happen over the list.
            m_bWindowHandleMouseEvent = false;
        }

        private void AttendeeList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A SelectedIndex of -1 means nothing is selected, for example after a double click on
            // empty list space.
            if (AttendeeList.SelectedIndex == -1)
                return;

            // This is a direct cast, so an item that is not an AttendeeInfoForListBox would throw
            // InvalidCastException here.
            AttendeeInfoForListBox attendeeBox = (AttendeeInfoForListBox)AttendeeList.SelectedItem;
            // Mirroring starts for the selected attendee's joiner through the shared service.
            m_Service.StartMirror(attendeeBox.Joiner);
        }

        private void AttendeeList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Like the information wall and the standby window: with true the overlay is shown; with
        /// false it is only created, so it can be shown later.
        /// </summary>
        public void Load(bool bShow)
        {
            Utility.LoadWindow(this, bShow);
        }

        /// <summary>
        /// The standby window's background follows the conference control mode, as
        /// OnConferenceControlModeChanged sets it.
        /// </summary>
        public void ResetStandbyWindowNewi3_UI()
        {
            // The first standby window takes precedence: when m_StandbyWin exists,
            // m_StandbyWinNewi3 is left alone even if it also exists, and when both are null
            // nothing changes.
            if (InitWindow.m_StandbyWin != null)
            {
                InitWindow.m_StandbyWin.SetBackgroundMode(m_Service.ConferenceControlMode);
            }
            else if (InitWindow.m_StandbyWinNewi3 != null)
            {
                InitWindow.m_StandbyWinNewi3.SetBackgroundMode(m_Service.ConferenceControlMode);
            }
        }

        /// <summary>
        /// Redraws the toolbar after its *_Enable flags change: each action shows its idle icon and
        /// a disabled one is dimmed; the conference icon shows the current mode; a disabled back
        /// channel shows its gray icon.
        /// </summary>
        private void UpdateActionShortCutImg()
        {
            // Enabled actions are fully opaque and disabled ones are half transparent. imMin,
            // imCloseApp and the back channel button get no opacity change here; the back channel
            // shows its state through its icon instead.
            imConferenceAction.Opacity = imConferenceAction_Enable ? 1.0 : 0.5;
            imAnnotatorAction.Opacity = imAnnotatorAction_Enable ? 1.0 : 0.5;
            imDocumentShareAction.Opacity = imDocumentShareAction_Enable ? 1.0 : 0.5;
            imStopAllAction.Opacity = imStopAllAction_Enable ? 1.0 : 0.5;
            imSetting.Opacity = imSetting_Enable ? 1.0 : 0.5;

            // The conference icon shows the current mode first, as on mouse leave.
            String conferenceIcon = m_Service.ConferenceControlMode == NSSModel.NSSConferenceControlMode.MODE_FREE_CONTROL ? "ConferenceDisable.png" : "ConferenceEnable.png";
            // Example: in MODE_FREE_CONTROL the icon is ConferenceDisable.png with the basic tip,
            // and any other mode gives ConferenceEnable.png with the moderator tip. The path is
            // built from InitWindow.UiFolder, not from the base directory path that InitLayout
            // uses.
            imConferenceAction.Source = new BitmapImage(new Uri(InitWindow.UiFolder + "ActionShortCut\\" + conferenceIcon, UriKind.Absolute));
            imConferenceAction.ToolTip = m_Service.ConferenceControlMode == NSSModel.NSSConferenceControlMode.MODE_FREE_CONTROL ? imConferenceAction_Tip_Basic : imConferenceAction_Tip_Moderator;

            // There are three outcomes. With the action disabled, the gray icon is used whatever
            // m_bBackChannelEnable says. Enabled with m_bBackChannelEnable true gives
            // BackchannelEnable.png, and enabled with it false gives BackchannelDisable.png.
            String backChannelIcon = "BackchannelEnable_gray.png";
            if (imEnableUsbBackChannelAction_Enable)
                backChannelIcon = m_bBackChannelEnable ? "BackchannelEnable.png" : "BackchannelDisable.png";
            // Unlike InitLayout, these loads have no try around them, so an exception here reaches
            // the caller.
            imEnableUsbBackChannelAction.Source = new BitmapImage(new Uri(InitWindow.UiFolder + "ActionShortCut\\" + backChannelIcon, UriKind.Absolute));
        }

        /// <summary>
        /// The play button of every attendee whose item is already realized is shown again when the
        /// list comes back.
        /// </summary>
        private void updateAttendeeListPlayButton()
        {
            // Items holds the data objects, not their containers, so each one is mapped back to
            // its play button image.
            foreach (object it in AttendeeList.Items)
            {
                // The "as" cast passes null for any item of another type; only a non-null Image
                // that comes back is changed.
                Image imPlay = FindPlayButtonFromAttendeeList(it as AttendeeInfoForListBox);
                if (imPlay != null)
                {
                    // This method only ever shows play buttons and never hides them.
                    imPlay.Visibility = Visibility.Visible;
                }
            }
        }

       
    }
}
