/*
 * Runs a dialog that pairs the host with a device, or pushes a firmware file to it, as a chain of
 * numbered states held in PairingStatus. A button click sets the status, and each change raises
 * PairingStatusChanged. Its handler, StatusChanged, updates the shared warning window and runs the
 * next step, and that step sets the following status, so scanning, connecting and sending run
 * nested inside one another on the caller's thread. Sending is handed to UpdateTxChecker, whose
 * onFinish and onError callbacks come back through the window's Dispatcher to restore the network
 * or report an error. The warning window's callbacks then decide whether to show this dialog
 * again, retry or leave, and leaving reconnects the earlier network before both windows close.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using NSSModel;
using System.Runtime;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using System.IO;
using System.Security.Permissions;
using System.Security;

// for ScanDevice
using System.Management;
using System.Net.NetworkInformation;


namespace DraveRia
{
    /// <summary>
    /// PairingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class PairingWindow : Window, UpdateTxChecker.Callbacks, WarningWindow.Callback
    {
        /// <summary>
        /// Holds the host name, router name and router password captured by PairingBtn_Click, and
        /// DataToDeviceFromNetwork reads it in a pairing run. It is static, so every PairingWindow
        /// shares it, and LoadSetting clears it whenever a new window is built.
        /// </summary>
        private static Utility.PairingRecord ps_Record = null;
        /// <summary>
        /// Raised by the PairingStatus setter after the new value is stored. StatusChanged,
        /// registered in addEventHandler, is the subscriber that moves the flow forward.
        /// </summary>
        public event PairingStatusChangedEventHandler PairingStatusChanged;

        public delegate void PairingStatusChangedEventHandler(Object Sender, int oldValue, int newValue);

        /// <summary>
        /// Integer form of PairingState. Assigning the current value does nothing. Any other value
        /// is stored and the event is raised with the old and new values. Handlers often assign
        /// again from inside the event, so one assignment can run several steps before it returns,
        /// and each nested call gets its own old value.
        /// </summary>
        public int PairingStatus
        {
            get
            {
                return m_PairingStatus;
            }

            set
            {
                // Equal values return early without raising the event. PairingToDevice sets
                // kPS_Ready first for this reason, so that the next assignment counts as a change.
                if (m_PairingStatus == value)
                {
                    return;
                }

                int oldStatus = m_PairingStatus;
                m_OldPairingStatus = oldStatus;
                m_PairingStatus = value;

                // The address is fetched once, on the first real change. The constructor's move to
                // kPS_Ready fills it before any pairing data is built, and later runs reuse the
                // same address.
                if (ipstring == null)
                {
                    ipstring = mNetworkMonitor.getLocalIpAddress();
                }

                if (PairingStatusChanged != null)
                {
                    PairingStatusChanged(this, oldStatus, value);
                }
            }
        }

        public class FwFilePath
        {
            public string actualPath { get; set; }
            public string virtualPath { get; set; }
        }

        // This pairing process and it's last state
        public enum PairingState
        {
            /// <summary>
            /// kPS_Init must stay 0. m_PairingStatus starts at the int default, so a new window
            /// begins in this state, and the constructor's move to kPS_Ready counts as a change.
            /// </summary>
            kPS_Init = 0,               // Pairing state is out of pairing phase
            kPS_Prepair = 1,            // This state performs before pairing, it can make sure everything are ready
            /// <summary>
            /// Resting state, set by the constructor, FWUpdateBtn_Click and PairingToDevice.
            /// StatusChanged returns at once for it.
            /// </summary>
            kPS_Ready = 2,
            kPS_ScanDevice = 3,         // search qualified device
            kPS_ConnectDevice = 4,      // connect with device
            kPS_SendDataToDevice = 5,   // send password to device
            kPS_ChangeNetweork = 6,     // back to original network
            kPS_Done = 7,               // finish
            /// <summary>
            /// The states from here through kPS_ErrorFwUpdate only show a message in StatusChanged.
            /// The warning window's OnFinish decides what happens after them.
            /// </summary>
            kPS_ErrorConnection = 8,
            kPS_ErrorSendingData = 9,
            kPS_ErrorChangeNetwork = 10,
            kPS_ErrorScanDevice = 11,
            kPS_ErrorFindFWFile = 12,
            kPS_ErrorFwUpdate = 13,
            /// <summary>
            /// Exit path. StatusChanged restores the network, which moves to kPS_Done, and a
            /// kPS_Done that follows this state closes both windows.
            /// </summary>
            kPS_LeavingPairing = 14,

        }

        /// <summary>
        /// Name of the network that video mode scans for and joins. LoadSetting overwrites this
        /// name and the password below with InitWindow's values, and because both are static the
        /// last values loaded are seen by every instance.
        /// </summary>
        public static string PairingRouterName = "CT1000TX";
        public static string PairingRouterPwd = "1234567890";

        private int m_PairingStatus;
        private int m_OldPairingStatus;
        AppSetting m_Setting;

        /// <summary>
        /// Pairing mode copied from the settings in InitLayout. ScanDevice, StatusChanged,
        /// changeNetwork and UpdateToDevice all branch on it.
        /// </summary>
        private int mode;

        /// <summary>
        /// Static, so the constructor can close a window left over from an earlier PairingWindow.
        /// Every status message is drawn in this window.
        /// </summary>
        private static WarningWindow WarningWindow;

        private NetworkMonitor mNetworkMonitor;

        String previous_network_profile = null;
        /// <summary>
        /// SSID the host was on before pairing, recorded by LoadSetting in auto mode only;
        /// changeNetwork reconnects to it. In manual mode it stays null, and no reconnect is
        /// attempted.
        /// </summary>
        String previous_ssid = null;

        /// <summary>
        /// Full path picked in UpdateToDevice. DataToDeviceFromNetwork sends this file when
        /// fwUpdate is true.
        /// </summary>
        string fwPath;
        /// <summary>
        /// Chooses the firmware flow over the pairing flow. The two button handlers set it. The
        /// send step, both UpdateTxChecker callbacks, OnFinish and the kPS_Done message read it.
        /// </summary>
        private bool fwUpdate = false;
        private string fwName = "CT1000TX.BRN";
        private List<FwFilePath> fwPaths = new List<FwFilePath>();


        /// <summary>
        /// Constructor of PairingWindow Class, we create pairing window and warning 
        /// window each time access pairing window
        /// </summary>
        public PairingWindow()
        {
            // Setup order matters. The warning window must exist before any status change.
            // InitLayout fetches m_Setting, which LoadSetting then reads. The handler is attached
            // before the final status assignment, so StatusChanged sees the kPS_Ready change.
            InitializeComponent();

            Object styleResource = FindResource("GlobalFontStyle");
            if (styleResource != null)
            {
                Style WindowStyle = styleResource as Style;
                this.Style = WindowStyle;
            }
            // The field is static, so a warning window from an earlier PairingWindow is closed
            // before a new one is created and bound to this instance.
            if (WarningWindow != null)
            {
                WarningWindow.Close();
                WarningWindow = null;
            }
            int layoutType = 1; // pairing
            WarningWindow = new WarningWindow(layoutType);

            // Makes this window the receiver of the warning window's OnFinish, OnCancel and
            // onClose calls.
            WarningWindow.registryCallBack(this);

            mNetworkMonitor = NetworkMonitor.GetDefaultNetworkMonitor();

            ResetLanguage();
            InitLayout();
            LoadSetting();
            addEventHandler();

            // Moves from kPS_Init (0) to kPS_Ready, which is a change, so the setter also records
            // ipstring here.
            PairingStatus = (int)PairingState.kPS_Ready;
        }

        /// <summary>
        /// Local IP address as a dotted string. getUSBData splits it into four numeric parts, and
        /// DataToDeviceFromNetwork passes it on unchanged.
        /// </summary>
        public string ipstring;

        private void ResetLanguage()
        {
            // Each label comes from the GUI language table by key and section, with the English
            // text as the fallback.
            RouterName.Content = GuiService.GetDefaultGuiService().GetLanuageString("ROUTER", "HDMIPairingWindow", "Router Name");
            RouterPassword.Content = GuiService.GetDefaultGuiService().GetLanuageString("PWD", "HDMIPairingWindow", "Router Password");
            PairingBtn.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_BT", "HDMIPairingWindow", "Pairing");
            FWUpdateBt.Content = GuiService.GetDefaultGuiService().GetLanuageString("FW_UPDAT_BT", "HDMIPairingWindow", "Fw Updating");

        }

        private void InitLayout()
        {
            try
            {
                // Position.ini, when present, supplies the window title and whether the firmware
                // button is shown. Any failure while reading it is swallowed, and the XAML values
                // stay.
                if (System.IO.File.Exists(InitWindow.UiFolder + "\\Position.ini"))
                {
                    TalviVel.GetIniFile ini = new TalviVel.GetIniFile(InitWindow.UiFolder + "\\Position.ini");

                    Title = ini.GetStrValue("Title", "PairingWindow", "");

                    bool visible = true;
                    // Any non-zero value means visible, and a missing key defaults to 1.
                    visible = Convert.ToBoolean(ini.GetIntValue("PairingWindow_FWUpdateBtn", "Visible", 1));
                    if (visible)
                    {
                        FWUpdateBt.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        FWUpdateBt.Visibility = Visibility.Hidden;
                    }
                }
            }

            catch (Exception)
            {

            }

            // This is where m_Setting is first fetched, which is why LoadSetting must run after
            // InitLayout.
            if (m_Setting == null)
            {
                m_Setting = AppSetting.GetDefaultSetting();
            }

            // The firmware button is enabled only in video mode, the only mode in which
            // UpdateToDevice acts.
            mode = m_Setting.NetworkPairingMode;
            if (mode == (int)NetworkPairingMode.kVideo)
            {
                FWUpdateBt.IsEnabled = true;
            }
            else
            {
                FWUpdateBt.IsEnabled = false;
            }

            // Functions.ini's Newi3Standby flag switches to an alternate look. Position.ini's
            // Button_Style picks the variant: the first check splits 0 from any other value, and
            // the second check singles out exactly 1.
            bool isNewUi = false;
            TalviVel.GetIniFile iniFunction = new TalviVel.GetIniFile(InitWindow.UiFolder + "\\Functions.ini");
            isNewUi = Convert.ToBoolean(iniFunction.GetIntValue("Functions", "Newi3Standby", 0));
            TalviVel.GetIniFile iniPosition = new TalviVel.GetIniFile(InitWindow.UiFolder + "\\Position.ini");
            int kButStyle = iniPosition.GetIntValue("TabSetting_Setting", "Button_Style", 0);

            // In this look, PairingBtn and FWUpdateBt are hidden, and PairingBtn1 and FWUpdateBt1
            // are shown in their place.
            if (isNewUi)
            {
                DropShadowEffect e = new DropShadowEffect();
                BrushConverter bc = new BrushConverter();

                // For JIRA # 2094(CT2000)(Bug)(4071)_Changing UI size will change the popout screen and cause incomplete text
                brBase.Background = Brushes.Transparent;
                brBase.BorderThickness = new Thickness(0);
                brBase.CornerRadius = new CornerRadius(0);

                brBase1.Background = (System.Windows.Media.Brush)bc.ConvertFrom("#484848");

                // Style 0 gives a rounded dark panel with a drop shadow. Any other value switches
                // to a white background with smaller corners.
                if (kButStyle == 0)
                {
                    brBase1.Margin = new Thickness(5, 5, 5, 5);
                    brBase1.BorderThickness = new Thickness(0);
                    brBase1.CornerRadius = new CornerRadius(14);
                    brBase1.Effect = e;
                }
                else
                {
                    brBase1.Background = (System.Windows.Media.Brush)bc.ConvertFrom("#FFFFFF");
                    brBase1.CornerRadius = new CornerRadius(6);
                }

                lbProductName.FontWeight = FontWeights.Normal;
                lbProductName.FontSize = 14;

                brContent.Background = (System.Windows.Media.Brush)bc.ConvertFrom("White");
                brContent.Margin = new Thickness(1, 40, 1, 44.5);
                brContent.CornerRadius = new CornerRadius(0, 0, 0, 0);

                RouterName.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom("Black");
                RouterName.FontWeight = FontWeights.Normal;

                RouterPassword.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom("Black");
                RouterPassword.FontWeight = FontWeights.Normal;

                FWUpdateBt1.Visibility = Visibility.Visible;
                FWUpdateBt1.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom("Black");
                PairingBtn1.Visibility = Visibility.Visible;
                PairingBtn1.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom("Black");

                FWUpdateBt.Visibility = Visibility.Hidden;
                PairingBtn.Visibility = Visibility.Hidden;

                // Only style 1 gets the TextBoxTPV style and the blue accent brushes. Style 0 and
                // any value other than 1 take the else branch, which hides both text box borders.
                if (kButStyle == 1)
                {
                    Style tStyle = FindResource("TextBoxTPV") as Style;
                    RouterNameTextBox.Style = tStyle;
                    RouterNameTextBox.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    RouterNameTextBox.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                    RouterNameTextBoxBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 20, 116, 164));

                    RouterPasswordTextBox.Style = tStyle;
                    RouterPasswordTextBox.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    RouterPasswordTextBox.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                    RouterPasswordTextBoxBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 20, 116, 164));

                    Style bStyle = FindResource("RoundedButtonStyle2") as Style;
                    PairingBtn1.Background = new SolidColorBrush(Color.FromArgb(255, 20, 116, 164));
                    PairingBtn1.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    PairingBtn1.Style = bStyle;

                    FWUpdateBt1.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    FWUpdateBt1.Foreground = new SolidColorBrush(Color.FromArgb(255, 20, 116, 164));

                    RouterName.HorizontalContentAlignment = HorizontalAlignment.Right;
                    RouterPassword.HorizontalContentAlignment = HorizontalAlignment.Right;
                }
                else
                {
                    RouterNameTextBoxBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    RouterNameTextBoxBorder.BorderThickness = new Thickness(0);
                    RouterPasswordTextBoxBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    RouterPasswordTextBoxBorder.BorderThickness = new Thickness(0);
                }
            }
        }

        private void LoadSetting()
        {
            // Drops any record left by an earlier window, so a pairing run uses only what
            // PairingBtn_Click captures.
            if (ps_Record != null)
            {
                ps_Record = null;
            }

            //20180821 - changed router name with auto detect status
            int is_router_name_auto = m_Setting.m_ConnectingNameSwitch;
            // A switch value of 0 shows the stored connecting name. Any other value detects the
            // name from the current network.
            if (is_router_name_auto == 0)
            {
                //manual mode
                RouterNameTextBox.Text = m_Setting.m_ConnectingName;
            }
            else
            {
                //auto detect mode
                if (previous_ssid == null)
                {
                    // Recorded only while previous_ssid is still null, and only when the result is
                    // not empty, so a missing SSID leaves it null.
                    String current_ssid = DongleControl.GetCurrentConnectionSSID();
                    if (!current_ssid.Equals(""))
                    {
                        previous_ssid = current_ssid;
                    }
                }
                // The name box is filled only when the monitor reports Wi-Fi or hotspot. Any other
                // status leaves the box as it was.
                int networkStatus = mNetworkMonitor.getNetworkStatus();
                if (networkStatus == (int)NetworkMonitor.NetwordState.kNS_WIFI)
                {
                    RouterNameTextBox.Text = mNetworkMonitor.getRouterName();
                }
                else if (networkStatus == (int)NetworkMonitor.NetwordState.kNS_WIFI_HOTSPOT)
                {
                    RouterNameTextBox.Text = mNetworkMonitor.getRouterName();
                }
            }

            // Each window load replaces the static pairing network name and password with
            // InitWindow's values.
            PairingRouterName = InitWindow.PairingRouterName;
            PairingRouterPwd = InitWindow.PairingRouterPwd;

        }

        private void addEventHandler()
        {
            // registry Captures event whether AP and host is parired pairingStatus changed
            PairingStatusChanged += new PairingStatusChangedEventHandler(StatusChanged);
            // Hovering swaps the close icon, and pressing it leaves pairing through
            // kPS_LeavingPairing.
            WindowClose.MouseEnter += new MouseEventHandler(WindowClose_Eneter);
            WindowClose.MouseLeave += new MouseEventHandler(WindowClose_Leave);
            WindowClose.MouseDown += new MouseButtonEventHandler(WindowClose_Click);
        }
        #region WarningWindow Callback
        /// <summary>
        /// Runs when the warning window finishes. A completed run or a failed firmware update
        /// leaves pairing. In a firmware run, a missing file shows this dialog again, and any other
        /// outcome hides it and restarts the scan with the same fwPath. In a pairing run, this
        /// dialog is shown again.
        /// </summary>
        void WarningWindow.Callback.OnFinish()
        {
            System.Console.WriteLine("20181219 - PairingWindow - WarningWindow.Callback.OnFinish is called");
            if (WarningWindow != null)
            {
                WarningWindow.Visibility = Visibility.Hidden;
                // Both sides read the same value, one through the field and one through the
                // property.
                if (m_PairingStatus == (int)PairingState.kPS_ErrorFwUpdate || PairingStatus == (int)PairingState.kPS_Done)
                {
                    PairingStatus = (int)PairingState.kPS_LeavingPairing;
                }
                else
                {
                    if (fwUpdate)
                    {
                        if(m_PairingStatus == (int)PairingState.kPS_ErrorFindFWFile)
                        {
                            Show();
                        }
                        else
                        {
                            Hide();
                            PairingToDevice();
                        }
                    }
                    else
                    {
                        Show();
                    }
                }
            }
        }

        /// <summary>
        /// Only logs; the status and windows are left unchanged.
        /// </summary>
        void WarningWindow.Callback.OnCancel()
        {
            System.Console.WriteLine("20181219 - PairingWindow - WarningWindow.Callback.OnCancel is called");
        }

        /// <summary>
        /// If the window closes while data is still being sent, the UpdateTxChecker task is stopped
        /// and this dialog stays hidden. Otherwise this dialog is shown again.
        /// </summary>
        void WarningWindow.Callback.onClose()
        {
            System.Console.WriteLine("20181219 - PairingWindow - WarningWindow.Callback.onClose is called");
            if (WarningWindow != null)
            {
                WarningWindow.Visibility = Visibility.Hidden;
                if (m_PairingStatus == (int)PairingState.kPS_SendDataToDevice)
                {
                    UpdateTxChecker.stopTaskComponent();
                }
                else
                {
                    Show();
                }

            }
        }
        #endregion

        #region ScanDevice
        /// <summary>
        /// Checks that the device can be reached and sets the next status, which continues the
        /// chain from inside this call. Audio mode returns with no status change, so the status
        /// stays kPS_ScanDevice.
        /// </summary>
        private void ScanDevice()
        {
            // 1 : get wifi interface
            // 2.1 : scan Device & wifi
            // 2.2 : scan Device
            // 2.3 : scan wifi
            // 3 : check searching result

            if (mode == (int)NetworkPairingMode.kAudio)
            {
                return;
            }
            else if (mode == (int)NetworkPairingMode.kVideo)
            {
                bool scanFailed = false;
                // Video mode needs a Wi-Fi interface first. If the pairing network's SSID is not
                // already listed, one RefreshAp call for that name is made, and a false result
                // counts as a failed scan.
                bool wifi_interface = DongleControl.GetWifiInterface();

                if (wifi_interface)
                {
                    bool is_exist = DongleControl.checkingWiFiSSID(PairingRouterName);

                    if (!is_exist)
                    {
                        bool b = DongleControl.RefreshAp(10, true, PairingRouterName);
                        if (!b)
                        {
                            scanFailed = true;
                        }
                    }
                }
                else
                {
                    scanFailed = true;
                }

                if (scanFailed)
                {
                    PairingStatus = (int)PairingState.kPS_ErrorScanDevice;
                }
                else
                {
                    PairingStatus = (int)PairingState.kPS_ConnectDevice;
                }
            }
            else if (mode == (int)NetworkPairingMode.kUsbHID)
            {
                // HID mode only checks that the HID device is present.
                bool hidFound = false;
                hidFound = UpdateTxChecker.checkForHIDDevice();
                if (hidFound)
                {
                    PairingStatus = (int)PairingState.kPS_ConnectDevice;
                }
                else
                {
                    PairingStatus = (int)PairingState.kPS_ErrorScanDevice;
                }
            }

        }
        #endregion

        #region ConnectDevice
        /// <summary>
        /// Dispatches on the mode passed in, and an unknown mode returns false without changing the
        /// status. ConnectPairingWiFiAP and ConnectHIDDevice set the next status themselves;
        /// ConnectUVCDevice does not.
        /// </summary>
        private bool ConnectDevice(int pairing_mode)
        {
            bool successful = false;
            if (pairing_mode == (int)NetworkPairingMode.kAudio)
            {
                successful = ConnectUVCDevice();
            }
            else if (pairing_mode == (int)NetworkPairingMode.kVideo)
            {
                successful = ConnectPairingWiFiAP();
            }
            else if (pairing_mode == (int)NetworkPairingMode.kUsbHID)
            {
                successful = ConnectHIDDevice();
            }

            return successful;
        }

        /// <summary>
        /// Tries to join the pairing network up to 11 times: one first attempt, then 10 retries.
        /// Each retry first sleeps 3 seconds and runs a new RefreshAp scan. A retry whose scan
        /// fails skips the connect call but still uses up its turn. The sleeps run on the calling
        /// thread, which is the UI thread in a button-started run.
        /// </summary>
        private bool ConnectPairingWiFiAP()
        {
            int retry = 10;

            bool connectPairingFlag = DongleControl.AutoConnectAp(PairingRouterName, PairingRouterPwd, null, false, true);

            while (!connectPairingFlag && retry > 0)
            {
                retry--;
                Thread.Sleep(3000);
                bool scanning = DongleControl.RefreshAp(10, true, PairingRouterName);
                if (scanning)
                {
                    connectPairingFlag = DongleControl.AutoConnectAp(PairingRouterName, PairingRouterPwd, null, false, true);
                }
            }

            // Setting kPS_SendDataToDevice here starts the send step before this method returns to
            // StatusChanged.
            if (connectPairingFlag)
                PairingStatus = (int)PairingState.kPS_SendDataToDevice;
            else
                PairingStatus = (int)PairingState.kPS_ErrorConnection;

            return connectPairingFlag;
        }

        private void changeNetwork()
        {
            // Only video mode reconnects, and only when previous_ssid holds a name. A failed
            // reconnect ends at kPS_ErrorChangeNetwork. Every other case, including non-video
            // modes and no recorded SSID, ends at kPS_Done.
            if (mode == (int)NetworkPairingMode.kVideo)
            {
                // 1. connect router - previous ssid
                if (previous_ssid != null && !previous_ssid.Equals(""))
                {
                    // Connects by the recorded SSID alone, with the boolean arguments reversed
                    // from the pairing-network call in ConnectPairingWiFiAP.
                    bool pairSuccess = DongleControl.AutoConnectAp(previous_ssid, "", "", true, false);
                    if (!pairSuccess)
                    {
                        PairingStatus = (int)PairingState.kPS_ErrorChangeNetwork;
                        return;
                    }
                }
            }

            PairingStatus = (int)PairingState.kPS_Done;
        }
        #endregion

        #region Connect UVC device
        private bool ConnectUVCDevice()
        {
            // Reports success without any work and without changing the status.
            bool successful = true;
            return successful;
        }
        #endregion

        #region Connect USB HID device
        private bool ConnectHIDDevice()
        {
            // Nothing is opened here. Success is assumed, and the status moves straight to
            // sending, which runs DataToDeviceFromHID before this method returns.
            bool successful = true;
            PairingStatus = (int)PairingState.kPS_SendDataToDevice;
            return successful;
        }
        #endregion

        #region Send Pairing Data
        private bool SendPairingData(int pairing_mode)
        {
            // Audio mode sends nothing and returns false. StatusChanged ignores the return value
            // and relies on the UpdateTxChecker callbacks instead.
            bool successful = false;
            if (pairing_mode == (int)NetworkPairingMode.kAudio)
            {
            }
            else if (pairing_mode == (int)NetworkPairingMode.kVideo)
            {
                successful = DataToDeviceFromNetwork();
            }
            else if (pairing_mode == (int)NetworkPairingMode.kUsbHID)
            {
                successful = DataToDeviceFromHID();
            }

            return successful;
        }

        private bool DataToDeviceFromHID()
        {
            // Builds four packages: the host name, the router name and password from the text
            // boxes, and the local IP. It hands them to UpdateTxChecker and returns true once they
            // are handed over. A package is null when its source text is empty, and it is passed
            // on as null.
            bool successful = true;
            USBData device_name_data = null;
            device_name_data = getUSBData("device_name");
            printUsbData(device_name_data);

            USBData pairing_name_data = null;
            pairing_name_data = getUSBData("router_name");
            printUsbData(pairing_name_data);

            USBData pairing_pwd_data = null;
            pairing_pwd_data = getUSBData("router_pwd");

            USBData ip_address_data = null;
            ip_address_data = getUSBData("ip_address");
            printUsbData(ip_address_data);
            UpdateTxChecker.checkForSendPairingToUSBTask(this, device_name_data, pairing_name_data, pairing_pwd_data, ip_address_data);
            return successful;
        }

        private bool DataToDeviceFromNetwork()
        {

            // A firmware run sends the file at fwPath. A pairing run sends the fields captured in
            // ps_Record plus ipstring. Only PairingBtn_Click sets ps_Record, so the pairing branch
            // needs that click to have started the run.
            bool successful = true;

            if (fwUpdate == true)
            {
                UpdateTxChecker.checkForSendFWTask(this, fwPath);
            }
            else
            {
                UpdateTxChecker.checkForSendPairingTask(this, ps_Record.sPairingName, ps_Record.sPairingRouterName, ps_Record.sPairingRouterWord, ipstring);
            }

            return successful;
        }
        #endregion

        #region release object
        private void ReleaseObjects()
        {
            WarningWindow.Close();
            WarningWindow = null;
        }
        #endregion

        /// <summary>
        /// Handles every status change. Progress states (scan, connect, send, change network) show
        /// a message using layout 1 and then run their step, which sets the next status and
        /// re-enters this method. Result states show a message using layout 2 and stop, leaving the
        /// next move to the warning window's callbacks. Init, Prepair and Ready do nothing.
        /// </summary>
        private void StatusChanged(Object Sender, int oldValue, int newValue)
        {
            System.Console.WriteLine("PairingActivity - StatusChanged is called - old = " + oldValue + " new = " + newValue);
            if (newValue == (int)PairingState.kPS_Init)
            {
                return;
            }
            else if (newValue == (int)PairingState.kPS_Prepair)
            {
                return;
            }
            else if (newValue == (int)PairingState.kPS_Ready)
            {
                return;
            }
            else if (newValue == (int)PairingState.kPS_ScanDevice)
            {
                // The message is skipped when the warning window is null, but the step still runs.
                if (WarningWindow != null)
                {
                    int layoutType = 1;
                    WarningWindow.ResetLayout(layoutType);
                    WarningWindow.Visibility = Visibility.Visible;
                    WarningWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_TITLE", "HDMIPairingWindow", "Pairing Setup");
                    WarningWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString("SCAN_DEVICE", "HDMIPairingWindow", "Scan device");
                    WarningWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    Utility.RedrawUi();
                }
                ScanDevice();
                return;
            }
            else if (newValue == (int)PairingState.kPS_ConnectDevice)
            {
                if (WarningWindow != null)
                {
                    int layoutType = 1;
                    WarningWindow.ResetLayout(layoutType);
                    WarningWindow.Visibility = Visibility.Visible;
                    WarningWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_TITLE", "HDMIPairingWindow", "Pairing Setup");
                    WarningWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString("CONNECT_DEVICE", "HDMIPairingWindow", "Connect device");
                    WarningWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    Utility.RedrawUi();
                }

                bool connected = ConnectDevice(mode);

                // The routing call comes after ConnectDevice returns, and by then the send step
                // has already been started from inside it.
                if (mode == (int)NetworkPairingMode.kVideo)
                {
                    if (connected)
                    {
                        DongleControl.SetRoutingTablebyHS();
                    }
                }

                return;
            }
            else if (newValue == (int)PairingState.kPS_SendDataToDevice)
            {
                if (WarningWindow != null)
                {
                    int layoutType = 1;
                    WarningWindow.ResetLayout(layoutType);
                    WarningWindow.Visibility = Visibility.Visible;
                    WarningWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_TITLE", "HDMIPairingWindow", "Pairing Setup");
                    WarningWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString("SEND_DATA_TO_DEVICE", "HDMIPairingWindow", "Send data to device");
                    WarningWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    Utility.RedrawUi();
                }

                SendPairingData(mode);
                return;
            }
            else if (newValue == (int)PairingState.kPS_ChangeNetweork)
            {
                if (WarningWindow != null)
                {
                    int layoutType = 1;
                    WarningWindow.ResetLayout(layoutType);
                    WarningWindow.Visibility = Visibility.Visible;
                    WarningWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_TITLE", "HDMIPairingWindow", "Pairing Setup");
                    WarningWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString("CHANGE_NETWORK_TOPOLOGY", "HDMIPairingWindow", "Change network topology of receiver");
                    WarningWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    Utility.RedrawUi();
                }

                changeNetwork();

                return;
            }
            else if ((newValue == (int)PairingState.kPS_Done && oldValue == (int)PairingState.kPS_LeavingPairing))
            {
                WarningWindow.Close();
                this.Close();
            }
            else if (newValue == (int)PairingState.kPS_Done)
            {
                if (WarningWindow != null)
                {
                    int layoutType = 2;
                    WarningWindow.ResetLayout(layoutType);
                    WarningWindow.Visibility = Visibility.Visible;
                    WarningWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_TITLE", "HDMIPairingWindow", "Pairing Setup");
                    WarningWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

                    // Firmware runs and pairing runs show different completion texts.
                    if (fwUpdate)
                    {
                        WarningWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString("UPDAT_FW_FINISH", "HDMIPairingWindow", "Updating process is in progress....\nPlease wait until the purple LED light stop blinking.");
                    }
                    else
                    {
                        WarningWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_SUCCESS", "HDMIPairingWindow", "Pairing succes");
                    }
                    Utility.RedrawUi();
                }


            }
            else if (newValue == (int)PairingState.kPS_ErrorConnection)
            {
                if (WarningWindow != null)
                {
                    int layoutType = 2;
                    WarningWindow.ResetLayout(layoutType);
                    WarningWindow.Visibility = Visibility.Visible;
                    WarningWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_TITLE", "HDMIPairingWindow", "Pairing Setup");
                    WarningWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_CONNECT_FAIL", "HDMIPairingWindow", "Connection failed");
                    WarningWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    Utility.RedrawUi();
                }

            }
            else if (newValue == (int)PairingState.kPS_ErrorSendingData)
            {
                if (WarningWindow != null)
                {
                    int layoutType = 2;
                    WarningWindow.ResetLayout(layoutType);
                    WarningWindow.Visibility = Visibility.Visible;
                    WarningWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_TITLE", "HDMIPairingWindow", "Pairing Setup");
                    WarningWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_SEND_DATA_FAIL", "HDMIPairingWindow", "Sending data failed");
                    WarningWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    Utility.RedrawUi();
                }
            }
            else if (newValue == (int)PairingState.kPS_ErrorChangeNetwork)
            {
                if (WarningWindow != null)
                {
                    int layoutType = 2;
                    WarningWindow.ResetLayout(layoutType);
                    WarningWindow.Visibility = Visibility.Visible;
                    WarningWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_TITLE", "HDMIPairingWindow", "Pairing Setup");
                    WarningWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_CHANGE_NETWORK_FAIL", "HDMIPairingWindow", "Change original network failed");
                    WarningWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    Utility.RedrawUi();
                }

            }
            else if (newValue == (int)PairingState.kPS_ErrorScanDevice)
            {
                if (WarningWindow != null)
                {
                    int layoutType = 2;
                    WarningWindow.ResetLayout(layoutType);
                    WarningWindow.Visibility = Visibility.Visible;
                    WarningWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_TITLE", "HDMIPairingWindow", "Pairing Setup");
                    WarningWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_SCAN_DEVICE_FAIL", "HDMIPairingWindow", "Scanning device failed");
                    WarningWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    Utility.RedrawUi();
                }

            }
            //FWUpdate and GetFWfile
            else if (newValue == (int)PairingState.kPS_ErrorFindFWFile)
            {
                if (WarningWindow != null)
                {
                    int layoutType = 2;
                    WarningWindow.ResetLayout(layoutType);
                    WarningWindow.Visibility = Visibility.Visible;
                    WarningWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_FW_UPDATE_TITLE", "HDMIPairingWindow", "Firmware Update");
                    WarningWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_FIND_FW_FILE_FAIL", "HDMIPairingWindow", "Finding fw file failed");
                    WarningWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    Utility.RedrawUi();

                }
            }
            else if (newValue == (int)PairingState.kPS_ErrorFwUpdate)
            {
                if (WarningWindow != null)
                {
                    int layoutType = 2;
                    WarningWindow.ResetLayout(layoutType);
                    WarningWindow.Visibility = Visibility.Visible;
                    WarningWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_FW_UPDATE_TITLE", "HDMIPairingWindow", "Firmware Update");
                    WarningWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_UPDATE_FW_FAIL", "HDMIPairingWindow", "Updating fw failed." + "\n" + "Please restart \"WiFi HDMI Tx\"!");
                    WarningWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    Utility.RedrawUi();
                }

            }
            else if (newValue == (int)PairingState.kPS_LeavingPairing)
            {
                // Leaving restores the network through changeNetwork. The resulting kPS_Done hits
                // the close branch above, and a failed reconnect shows the change-network error
                // instead.
                changeNetwork();
                return;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The icon path is UiFolder and the file name joined with nothing between them, so it
            // relies on UiFolder ending with a separator.
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = new Uri(InitWindow.UiFolder + "X13.png");
            bi.EndInit();
            WindowClose.Source = bi;
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {

            // DragMove throws InvalidOperationException unless the left mouse button is down. The
            // empty catch ignores that, so other presses on the border do nothing.
            try
            {
                DragMove();
            }
            catch
            {
                ;
            }
        }
        private void ShowErrorMessage(string message)
        {
            MessageBoxResult result = MessageBox.Show(message, GuiService.GetDefaultGuiService().GetLanuageString("WARNING_TITLE", "HDMIPairingWindow", "Warning"), MessageBoxButton.OK);

            switch (result)
            {
                case MessageBoxResult.OK:
                    if (m_PairingStatus == (int)PairingState.kPS_ErrorFwUpdate)
                    {
                        PairingStatus = (int)PairingState.kPS_LeavingPairing;
                    }
                    else
                    {
                        Show();
                    }
                    break;
            }
        }

        /// <summary>
        /// Starts a run. Setting kPS_Ready first makes sure the kPS_ScanDevice assignment is a
        /// change, so the event fires and the whole chain up to sending runs inside this call. If
        /// the status is already kPS_Ready, the first assignment does nothing.
        /// </summary>
        private void PairingToDevice()
        {
            PairingStatus = (int)PairingState.kPS_Ready;

            PairingStatus = (int)PairingState.kPS_ScanDevice;
        }

        #region Usb Data
        /// <summary>
        /// Gives count addresses for one field: a base address chosen by type, plus 0x100 for each
        /// element. For router_name with count 3 the addresses are 0x3003, 0x3103 and 0x3203. An
        /// unknown type starts at 0.
        /// </summary>
        private long[] UsbDataAddresses(string type, int count)
        {
            long[] addresses = new long[count];
            long start_point = 0x0;
            if (type.Equals("device_name"))
            {
                start_point = 4099;// 0x1003;
            }
            else if (type.Equals("router_name"))
            {
                start_point = 12291;// 0x3003;
            }
            else if (type.Equals("router_pwd"))
            {
                start_point = 20483;// 0x5003;
            }
            else if (type.Equals("ip_address"))
            {
                start_point = 36867;// 0x9003;
            }
            for (int i = 0; i < count; i++)
            {
                addresses[i] = start_point + i * 0x100;
            }
            return addresses;
        }

        private void printUsbData(USBData data)
        {
            // A null package, produced from empty text, is skipped. DataToDeviceFromHID calls this
            // for the device name, router name and IP packages.
            if (data == null)
            {
                return;
            }
            Console.WriteLine("----------------------------------");
            Console.WriteLine("USBData : originalString = " + data.originalString);
            Console.WriteLine("USBData : type = " + data.type);
            for (int i = 0; i < data.toAscii.Length; i++)
            {
                String ascii = data.toAscii[i].ToString("X");
                Console.WriteLine("USBData : toAscii[" + i + "] = " + ascii);
            }
            for (int j = 0; j < data.addresses.Length; j++)
            {
                String address = data.addresses[j].ToString("X");
                Console.WriteLine("USBData : addresses[" + j + "] = " + address);
            }
            String count = data.count.ToString("X");
            Console.WriteLine("USBData : count = " + count);
            String count_address = data.count_address.ToString("X");
            Console.WriteLine("USBData : count_address = " + count_address);
            for (int k = 0; k < data.addressesString.Length; k++)
            {
                Console.WriteLine("USBData : addressesString[" + k + "] = " + data.addressesString[k]);
            }
            for (int m = 0; m < data.toAsciiString.Length; m++)
            {
                Console.WriteLine("USBData : toAsciiString[" + m + "] = " + data.toAsciiString[m]);
            }
            Console.WriteLine("----------------------------------");
        }

        /// <summary>
        /// Encodes one field for the HID send. The package holds each character's code, a trailing
        /// 0, the matching address list, and hex-string copies of both with one leading entry.
        /// Returns null for an unknown type, or when the source text is null or empty.
        /// </summary>
        private USBData getUSBData(String type)
        {
            USBData package = null;

            String to_usb_word_buffer = null;
            char[] to_usb_word = null;
            long[] to_usb_ascii = null;
            String[] to_usb_string = null;
            String[] to_usb_address_string = null;

            long count_address = 0x3;
            bool startFlag = false;
            if (type.Equals("device_name"))
            {
                to_usb_word_buffer = InitWindow.HostName;
                count_address = 0x3;
                startFlag = true;
            }
            else if (type.Equals("router_name"))
            {
                to_usb_word_buffer = RouterNameTextBox.Text;
                count_address = 0x103;
                startFlag = true;
            }
            else if (type.Equals("router_pwd"))
            {
                to_usb_word_buffer = RouterPasswordTextBox.Text;
                count_address = 0x203;
                startFlag = true;
            }
            else if (type.Equals("ip_address"))
            {
                // Needs ipstring to hold four dot-separated integers; otherwise the indexing or
                // int.Parse throws.
                string[] iptemp = ipstring.Split('.');
                to_usb_word_buffer = iptemp[0] + iptemp[1] + iptemp[2] + iptemp[3];

                int num1 = int.Parse(iptemp[0]);
                int num2 = int.Parse(iptemp[1]);
                int num3 = int.Parse(iptemp[2]);
                int num4 = int.Parse(iptemp[3]);
                to_usb_word_buffer = String.Format("{0:000}{1:000}{2:000}{3:000}", num1, num2, num3, num4);
                count_address = 0x303;
                startFlag = true;
            }

            if (startFlag && to_usb_word_buffer != null && to_usb_word_buffer != "")
            {
                package = new USBData();
                to_usb_word = to_usb_word_buffer.ToCharArray();
                // The code array is one longer than the text to hold the trailing 0, and the
                // string arrays are one longer again for the leading entry. Example: "AB" gives
                // toAscii {65, 66, 0}, count 3 and toAsciiString {"3", "41", "42", "0"}, where "3"
                // is the element count in hex.
                to_usb_ascii = new long[to_usb_word.Length + 1];
                to_usb_string = new String[to_usb_word.Length + 2];
                to_usb_address_string = new String[to_usb_word.Length + 2];
                to_usb_string[0] = (to_usb_word.Length + 1).ToString("X");
                for (int index = 0; index < to_usb_word.Length; index++)
                {
                    // Each char is widened to its UTF-16 code unit, so characters outside ASCII
                    // give values above 0x7F.
                    int tmp = to_usb_word[index];
                    to_usb_ascii[index] = tmp;
                    String toUsbString = tmp.ToString("X");
                    to_usb_string[index + 1] = toUsbString;
                }
                to_usb_ascii[to_usb_word.Length] = 0x0;
                to_usb_string[to_usb_word.Length + 1] = "0";
                package.originalString = to_usb_word_buffer;
                package.type = type;
                package.toAscii = to_usb_ascii;
                package.addresses = UsbDataAddresses(type, to_usb_ascii.Length);
                package.count = to_usb_ascii.Length;
                package.count_address = count_address;
                package.toAsciiString = to_usb_string;

                // The first address string is the count address written as four hex digits,
                // matching count_address; router_name's 0x103 becomes "0103".
                if (type.Equals("device_name"))
                {
                    to_usb_address_string[0] = "0003";
                }
                else if (type.Equals("router_name"))
                {
                    to_usb_address_string[0] = "0103";
                }
                else if (type.Equals("router_pwd"))
                {
                    to_usb_address_string[0] = "0203";
                }
                else if (type.Equals("ip_address"))
                {
                    to_usb_address_string[0] = "0303";
                }

                // The remaining entries are the per-element addresses in hex. For "AB" as the
                // router name the result is {"0103", "3003", "3103", "3203"}.
                for (int index = 0; index < package.addresses.Length; index++)
                {
                    String address = package.addresses[index].ToString("X");
                    to_usb_address_string[index + 1] = address;
                }

                package.addressesString = to_usb_address_string;
            }
            return package;
        }

        /// <summary>
        /// Holder filled by getUSBData. toAscii, addresses and count describe the same elements,
        /// and each of the two string arrays has one extra leading entry.
        /// </summary>
        public class USBData
        {
            public string originalString { get; set; }
            public long[] toAscii { get; set; }
            public long[] addresses { get; set; }
            public string type { get; set; }
            public long count { get; set; }
            public long count_address { get; set; }
            public string[] toAsciiString { get; set; }
            public string[] addressesString { get; set; }
        }
        #endregion


        private void FWUpdateBtn_Click(object sender, RoutedEventArgs e)
        {
            // Switches to the firmware flow. Setting kPS_Ready first lets a run that ended in
            // kPS_Done or an error state start again.
            fwUpdate = true;
            PairingStatus = (int)PairingState.kPS_Ready;
            UpdateToDevice();
        }

        private List<string> getUSBPaths()
        {
            return DongleControl.SearchDrives();
        }

        private void UpdateToDevice()
        {
            // Video mode only. It hides this dialog and asks for a .BRN file. A picked file
            // becomes fwPath and starts the run. Cancelling, or an empty name, sets
            // kPS_ErrorFindFWFile, whose warning then shows this dialog again through OnFinish.
            // Other modes return with nothing shown or changed.
            if (mode == (int)NetworkPairingMode.kAudio)
            {
                return;
            }
            else if (mode == (int)NetworkPairingMode.kVideo)
            {
                bool successful = false;
                Hide();
                OpenFileDialog open_file = new OpenFileDialog();
                open_file.Multiselect = false;
                open_file.Filter = "FW files (*.BRN)|*.BRN";
                String fileName = null;
                open_file.Title = GuiService.GetDefaultGuiService().GetLanuageString("SPINNER_TITLE", "HDMIPairingWindow", "Select fw file");
                bool? result = open_file.ShowDialog();
                // ShowDialog returns true only when a file was picked. A false or null result
                // leaves fileName null.
                if (result == true)
                {
                    System.Console.WriteLine("20190220 - UpdateToDevice is called - file name = " + open_file.FileName);
                    fileName = open_file.FileName;
                    successful = true;
                }

                if (fileName == null)
                {
                    successful = false;
                }
                else 
                if (fileName.Equals(""))
                {
                    successful = false;
                }
                if (successful)
                {
                    fwPath = fileName;
                    Hide();
                    PairingToDevice();
                    return;
                }
                PairingStatus = (int)PairingState.kPS_ErrorFindFWFile;
            }

        } //private void UpdateToDevice()

        private bool findFwFile()
        {
            bool successful = false;
            fwPaths.Clear();
            List<string> _driverLetters = getUSBPaths();
            if (_driverLetters != null && _driverLetters.Count > 0)
            {
                for (int i = 0; i < _driverLetters.Count; i++)
                {
                    string _driverLetter = _driverLetters[i];
                    string parentWord = "";
                    getFileList(parentWord, _driverLetter, _driverLetter, fwName);

                }
            }
            if (fwPaths != null && fwPaths.Count > 0)
            {
                successful = true;
            }
            return successful;
        }

        public void getFileList(String parentWord, String parentPath, String strPath, String file_key_word)
        {
            FwFilePath _fwContent;
            string[] fileArr = Directory.GetFiles(parentPath, "*.*", SearchOption.AllDirectories);

            foreach (string file in fileArr)
            {
                if (file.EndsWith(file_key_word))
                {
                    _fwContent = new FwFilePath();
                    _fwContent.actualPath = file;
                    _fwContent.virtualPath = file;
                    fwPaths.Add(_fwContent);
                }
            }
        }

        /// <summary>
        /// The work is queued on this window's Dispatcher, so status changes and the UI updates
        /// they trigger run on the window's thread, whichever thread calls this. A result counts
        /// only when its type matches the current flow: kPS_FWD in a firmware run, kPS_PD or
        /// kPS_PUD in a pairing run. Either way, the next step is restoring the network.
        /// </summary>
        void UpdateTxChecker.Callbacks.onFinish(UpdateTxChecker.SendingDataType type)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {

                if (type == UpdateTxChecker.SendingDataType.kPS_FWD)
                {
                    if (fwUpdate)
                    {
                        PairingStatus = (int)PairingState.kPS_ChangeNetweork;
                    }
                }
                else if (type == UpdateTxChecker.SendingDataType.kPS_PD)
                {
                    if (fwUpdate == false)
                    {
                        PairingStatus = (int)PairingState.kPS_ChangeNetweork;
                    }
                }
                else if (type == UpdateTxChecker.SendingDataType.kPS_PUD)
                {
                    System.Console.WriteLine("UpdateTxChecker.Callbacks.onFinish is called - checkForSendPairingToUSBTask");
                    if (fwUpdate == false)
                    {
                        PairingStatus = (int)PairingState.kPS_ChangeNetweork;
                    }
                }
            }));
        }

        /// <summary>
        /// Filters results the same way as onFinish. Firmware failures go to kPS_ErrorFwUpdate,
        /// after which OnFinish leaves pairing. Pairing failures go to kPS_ErrorSendingData, after
        /// which OnFinish shows this dialog again. The code argument is not read.
        /// </summary>
        void UpdateTxChecker.Callbacks.onError(UpdateTxChecker.UpdateResult code, UpdateTxChecker.SendingDataType type)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {

                if (type == UpdateTxChecker.SendingDataType.kPS_FWD)
                {
                    if (fwUpdate)
                    {
                        PairingStatus = (int)PairingState.kPS_ErrorFwUpdate;
                    }
                }
                else if (type == UpdateTxChecker.SendingDataType.kPS_PD)
                {
                    if (fwUpdate == false)
                    {
                        PairingStatus = (int)PairingState.kPS_ErrorSendingData;
                    }
                }
                else if (type == UpdateTxChecker.SendingDataType.kPS_PUD)
                {
                    System.Console.WriteLine("UpdateTxChecker.Callbacks.onError is called - checkForSendPairingToUSBTask");
                    if (fwUpdate == false)
                    {
                        PairingStatus = (int)PairingState.kPS_ErrorSendingData;
                    }
                }
            }));

        }

        private void PairingBtn_Click(object sender, RoutedEventArgs e)
        {
            // Captures the host name and the current text of both boxes into a new record, leaving
            // the MAC fields null. It then hides the dialog and starts the chain.
            fwUpdate = false;
            if (ps_Record != null)
            {
                ps_Record = null;
            }
            ps_Record = new Utility.PairingRecord();
            ps_Record.sPairingName = InitWindow.HostName;
            ps_Record.sPairingRouterName = RouterNameTextBox.Text;
            ps_Record.sPairingRouterMac = null;
            ps_Record.sPairingRouterWord = RouterPasswordTextBox.Text;
            ps_Record.sPairingNtvMac = null;
            Hide();
            PairingToDevice();
        }

        private void WindowClose_Eneter(object sender, RoutedEventArgs e)
        {
            // Shows the hover close icon; WindowClose_Leave puts back the normal icon.
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = new Uri(InitWindow.UiFolder + "X2.png");
            bi.EndInit();
            WindowClose.Source = bi;
        }

        private void WindowClose_Leave(object sender, RoutedEventArgs e)
        {
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = new Uri(InitWindow.UiFolder + "X13.png");
            bi.EndInit();
            WindowClose.Source = bi;
        }

        private void WindowClose_Click(object sender, MouseButtonEventArgs e)
        {
            // Closing goes through kPS_LeavingPairing, so the earlier network is reconnected
            // before the windows close. If the status is already kPS_LeavingPairing, this
            // assignment does nothing.
            PairingStatus = (int)PairingState.kPS_LeavingPairing;
        }
    }
}
