/*
 * Runs the program's start-up sequence and doubles as the serial number entry form, which stays
 * hidden unless a check fails. The constructor allows one instance through a named mutex, loads
 * settings, shows the Startup splash, reads switches from Functions.ini and then reads the
 * per-user registry key for the time zone, serial number, UI folder and skins. When the license
 * check is on, the stored serial is decrypted, its MAC part is matched against a local adapter,
 * and its key part is validated. StartAP then runs, either directly or after the user enters a
 * valid key. StartAP creates the standby, inform wall and overlay windows and keeps the overlay
 * owned by whichever of the other two is visible. The static fields hold paths and windows shared
 * with other windows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Net;
using System.Runtime.InteropServices;
using TalviVel;
using System.Windows.Interop;
using System.Security.Principal;
using System.Data;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using PeerMedia;
using NSSModel;

namespace DraveRia {
    /// <summary>
    /// InitWindow.xaml 的互動邏輯
    /// </summary>
    public partial class InitWindow : Window {
        #region demarcation
        /// <summary>
        /// Fills TimeZoneInformation from the OS; called by GetTimeZoneOffset.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public extern static int GetTimeZoneInformation(out TimeZoneInformation lpTimeZoneInformation);

        /// <summary>
        /// Sequential Unicode layout with 32-character inline strings mirrors the Win32
        /// TIME_ZONE_INFORMATION structure, which the marshaller needs to fill the fields in the
        /// right places.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct TimeZoneInformation {
            public int bias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string standardName;
            SYSTEMTIME standardDate;
            public int standardBias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string daylightName;
            SYSTEMTIME daylightDate;
            public int daylightBias;
        };

        /// <summary>
        /// Eight 16-bit fields in Win32 SYSTEMTIME order, 16 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SYSTEMTIME {
            public Int16 wYear;
            public Int16 wMonth;
            public Int16 wDayOfWeek;
            public Int16 wDay;
            public Int16 wHour;
            public Int16 wMinute;
            public Int16 wSecond;
            public Int16 wMilliseconds;
        }

        public static StandbyWindow m_StandbyWin = null;
        public static InformWallWindow m_InformWallWin = null;
        public static OverlayWindow m_OverlayWin = null;
        /// <summary>
        /// Default skin folder beside the executable; the constructor may replace it with the
        /// registry UIFolder value.
        /// </summary>
        public static string UiFolder = System.Windows.Forms.Application.StartupPath + "\\UI\\Default\\";
        public static string BackgroundSkin = UiFolder + "\\Background.png";
        public static string FunctionPanelSkin = UiFolder + "\\FunctionPanel.png";
        /// <summary>
        /// Per-user application data folder; the constructor creates it if missing, and StartAP
        /// puts the PMPlayer log there.
        /// </summary>
        public static string SettingFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + "\\Renmelio\\nScreenShare\\";
        public static string StartFolder = System.IO.Directory.GetCurrentDirectory() + "\\";
        public static int FormWidth = 450;
        public static int FormHeight = 253;
        public static string HostName = System.Net.Dns.GetHostName();
        public static int SetupWidth = 569;
        public static int SetupHeight = 600;
        /// <summary>
        /// Holds an offset such as "08:00": a leading plus is stripped, and a minus is kept.
        /// </summary>
        public static string TimeZoneOffset = "0:00";
        public static string SerialNo = "allpass";
        public static bool isAccept = false;
        public static string DontShowAgain = "YES";

        /// <summary>
        /// Read from Functions.ini by GetSwitches; decides whether the constructor validates a
        /// stored serial or calls StartAP directly.
        /// </summary>
        private bool bLicenseKeyCheck = false;
        private string strCompany = "";
        private string strProduct = "";
        private bool bSelfTestSelection = false;
        private static AppSetting m_Setting = null;

        public static Startup StartupWindow = null;

        public static AutoResetEvent waitEvent = null;

        public static string sIfIndex = string.Empty;
        public string MessageBox_MacAdress_Warning="";
        public string MessageBox_MacAdress_Compatible_Warning = "";
        public string MessageBox_SerialNumber_Warning = "";
        public string MessageBox_Key_Invalid_Warning = "";
        public string MessageBox_StartApp_Warning = "";
        public string MessageBox_Warning = "";
        public static string sDefaultLoginPwd = "<DEFAULT_LOGIN_PASSWORD>";
        private Mutex m = null;
        private Microsoft.Win32.RegistryKey m_RegistrySetting = null;
        private IntPtr m_hOverlayWin = default(IntPtr);
        #endregion
        /// <summary>
        /// Default 20, replaced by the Functions.ini WaitingDiscoveryTime value when that file
        /// exists.
        /// </summary>
        public static int m_bWaitingTime = 20;
        public static bool m_bClosing = false;
        /// <summary>
        /// Used to bring the overlay window to the front after its owner changes.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern void SwitchToThisWindow(IntPtr hWnd, [MarshalAsAttribute(UnmanagedType.Bool)]bool fAltTab);

        public InitWindow() {
            bool IsCreateNew = false;
            
            try {
                // Succeeds only when another process already holds the named mutex; this instance
                // then exits.
                m = Mutex.OpenExisting("nScreenShareRx_mutex");
            } catch (WaitHandleCannotBeOpenedException) {
                // The mutex does not exist yet, so this is the first instance.
                IsCreateNew = true;
                
            } catch (Exception) {
                // Any other failure while opening, e.g. access denied, also ends the process.
                Environment.Exit(0);
            }

            if (IsCreateNew) {
                System.Security.AccessControl.MutexSecurity ms = new System.Security.AccessControl.MutexSecurity();
                // Created already owned and kept in field m for the window's lifetime, so a later
                // start finds it and exits.
                m = new Mutex(true, "nScreenShareRx_mutex");  // initiallyOwned , name
            } else {
                System.Environment.Exit(0);
            }

            m_Setting = AppSetting.GetDefaultSetting();
            // Loaded first, because the registry key name used below comes from m_Setting.
            AppSetting.LoadSetting(m_Setting);

            GuiService obj = new GuiService();


            //Show Startup Window
            StartupWindow = new Startup();
            StartupWindow.ResetLanguage();
            StartupWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            StartupWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString("IDS_INITIAL_SYSTEM", "WarningWindow", "Initial system...");
            StartupWindow.Show();
            // Clears any cursor override so the splash shows the normal cursor.
            Mouse.OverrideCursor = null;

            this.InitializeComponent();
            this.Closed += new EventHandler(OnWindowClosed);
            // Must run before the license check, since it fills the MessageBox_* texts used there;
            // without Functions.ini they stay empty.
            this.ResetLanguage();
            // Hidden by default; it is shown only on failure paths, and closing it shuts the
            // application down through OnWindowClosed.
            this.Hide();

            //Load Infomation ini  (for OEM)
            if (File.Exists(System.Windows.Forms.Application.StartupPath + "\\Info.ini")) {
                // OEM company and product names; each defaults to empty when the key is missing.
                GetIniFile inFile_Company = new GetIniFile(System.Windows.Forms.Application.StartupPath + "\\Info.ini");
                this.strCompany = inFile_Company.GetStrValue("Information", "Company", "");
                this.strProduct = inFile_Company.GetStrValue("Information", "Product", "");
                inFile_Company.Dispose();
            }

            //check hive subkeys first
            this.GetSwitches();
            // GetSwitches ran first because it sets bLicenseKeyCheck; the key is opened writable,
            // and when it is absent every registry-based setting below is skipped and the static
            // defaults remain.
            this.m_RegistrySetting = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(m_Setting.RegistryKey, true);
            if (this.m_RegistrySetting != null) {
                // Empty when the value is missing, which triggers the local clock fallback below.
                TimeZoneOffset = Convert.ToString(this.m_RegistrySetting.GetValue("TimeZone", ""));

                #region KeyLicenseCheck
                if (bLicenseKeyCheck) {

                    // Encrypted text written by SetRegistryKey; empty means no serial has been
                    // stored yet.
                    SerialNo = Convert.ToString(this.m_RegistrySetting.GetValue("SerialNumber", ""));
                    try {
                        if (SerialNo != "") {
                            KW_CryptoIni_AES crypto = new KW_CryptoIni_AES();
                            SerialNo = crypto.Decrypt(SerialNo);
                            // The decrypted text is the MAC followed by a 20-character key, e.g.
                            // length 32 gives a 12-character MAC; text shorter than 20 makes
                            // Substring throw, which is reported as an invalid key.
                            string mac = SerialNo.Substring(0, SerialNo.Length - 20);
                            

                            bool isMacAddress = false;
                            // Only Ethernet and Wi-Fi adapters are compared;
                            // PhysicalAddress.ToString gives hex digits without separators, the
                            // same form GetMACAddress stored.
                            foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces()) {
                                if (n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) {
                                    if (mac == n.GetPhysicalAddress().ToString()) {
                                        isMacAddress = true;
                                        break;
                                    }
                                }
                            }

                            if (!isMacAddress) {
                                System.Windows.MessageBox.Show(MessageBox_MacAdress_Compatible_Warning, MessageBox_Warning);
                                // Shows the entry form so the user can type a key; btnOK_Click
                                // continues from there.
                                this.Show();
                            } else {
                                // Keeps only the trailing 20-character key for validation.
                                SerialNo = SerialNo.Substring(SerialNo.Length - 20, 20);
                                this.CheckSerialNo(SerialNo);
                                // isAccept is set only by a successful CheckSerialNo.
                                if (isAccept) {
                                    this.StartAP();
                                }
                            }
                        } else {
                            System.Windows.MessageBox.Show(MessageBox_SerialNumber_Warning, MessageBox_Warning);
                            this.Show();
                        }
                    } catch {
                        System.Windows.MessageBox.Show(MessageBox_Key_Invalid_Warning, MessageBox_Warning);
                        this.Show();
                    }

                } //end of bLicenseKeyCheck
                #endregion

                #region defend blank timezone
                // "+08:00" splits into "" and "08:00", keeping the second part; negative offsets
                // contain no plus and stay unchanged.
                if (TimeZoneOffset.Contains("+")) {
                    string[] szTimeZoneOffset = TimeZoneOffset.Split('+');
                    TimeZoneOffset = szTimeZoneOffset[1];
                }
                if (TimeZoneOffset == string.Empty) {
                    this.GetTimeZoneOffset();
                }
                #endregion

                // The default matches the static initializer, so a missing value changes nothing.
                UiFolder = Convert.ToString(this.m_RegistrySetting.GetValue("UIFolder", System.Windows.Forms.Application.StartupPath + "\\UI\\Default\\"));
                BackgroundSkin = UiFolder + "\\" + Convert.ToString(this.m_RegistrySetting.GetValue("BackgroundSkin", "Background.png"));
                FunctionPanelSkin = UiFolder + "\\" + Convert.ToString(this.m_RegistrySetting.GetValue("FunctionPanelSkin", "FunctionPanel.png"));

                // A missing folder resets the folder and both skins to the defaults beside the
                // executable.
                if (!System.IO.Directory.Exists(UiFolder)) {
                    UiFolder = System.Windows.Forms.Application.StartupPath + "\\UI\\Default\\";
                    BackgroundSkin = UiFolder + "\\Background.png";
                    FunctionPanelSkin = UiFolder + "\\FunctionPanel.png";
                }

                // A missing background file keeps the chosen folder but falls back to the default
                // file names.
                if (!System.IO.File.Exists(BackgroundSkin)) {
                    BackgroundSkin = UiFolder + "\\Background.png";
                    FunctionPanelSkin = UiFolder + "\\FunctionPanel.png";
                }
            }

            // Outside the registry branch, so it runs even when the registry key is missing.
            if (!System.IO.Directory.Exists(SettingFolder)) {
                System.IO.Directory.CreateDirectory(SettingFolder);
            }
            // With the license check on, StartAP runs only from the validated registry path above
            // or from btnOK_Click.
            if (!bLicenseKeyCheck) {
                this.StartAP();
            }
        }
        #region time zone
        private void GetTimeZoneOffset() {
            TimeZoneInformation timeZoneInformation;
            GetTimeZoneInformation(out timeZoneInformation);
            try {
                // The "zzz" format gives e.g. "+08:00" or "-05:00"; only a plus prefix is removed.
                string strOffset = string.Format("{0:zzz}", DateTime.Now);
                if (strOffset.Contains("+")) {
                    string[] szOffset = strOffset.Split('+');
                    strOffset = szOffset[1];
                }
                TimeZoneOffset = strOffset;
            } catch {
            }
        }
        #endregion

        private void OnWindowClosed(object sender, System.EventArgs e) {
            // Closing the serial form ends the whole application, even while the other windows are
            // open.
            System.Windows.Application.Current.Shutdown();
        }

        #region Button Event
        private void btnOK_Click(object sender, RoutedEventArgs e) {

            this.Hide();
            // The form is hidden first; CheckSerialNo shows it again if the key fails.
            SerialNo = tbSerialNumber.Text.ToString();
            this.CheckSerialNo(SerialNo);

            if (isAccept) {
                // Stored only after acceptance, so the next start passes the registry check
                // without prompting.
                this.SetRegistryKey(SerialNo);
                this.StartAP();
            }

        }
        private void btnExit_Click(object sender, RoutedEventArgs e) {
            System.Windows.Application.Current.Shutdown();
        }
        #endregion

        #region SerialNumber

        private void CheckSerialNo(string key) {
            // The key is cleaned by RemoveUnusedChar first; an empty result shows the form again
            // without a message.
            key = com.talvivel.licensekey.KeyTransform.RemoveUnusedChar(key);
            if (key != "") {
                try {
                    string customerID = com.talvivel.licensekey.KeyTransform.GetCustomerID(key, 4);
                    String productID = com.talvivel.licensekey.KeyTransform.GetProductID(key, 4, 3);
                    String sSerialNumber = com.talvivel.licensekey.KeyTransform.GetSerialNumber(key, 4, 3);

                    // A null from any part means the key could not be parsed.
                    if (customerID == null || productID == null || sSerialNumber == null) {
                        System.Windows.MessageBox.Show(MessageBox_Key_Invalid_Warning, MessageBox_Warning);
                        this.Show();
                        return;
                    }
                    // The first two characters of the serial part decide acceptance: "03" and "05"
                    // pass, e.g. "05…" is accepted and "04…" is rejected.
                    string oneDigit = sSerialNumber.Substring(0, 2);
                    sSerialNumber = customerID + sSerialNumber.Substring(2, sSerialNumber.Length - 2);
                    if (oneDigit == "03" || oneDigit == "05") {
                        isAccept = true;
                    } else {
                        System.Windows.MessageBox.Show(MessageBox_Key_Invalid_Warning, MessageBox_Warning);
                        this.Show();
                        return;
                    }
                } catch {
                    System.Windows.MessageBox.Show(MessageBox_Key_Invalid_Warning, MessageBox_Warning);
                    this.Show();
                }
            } else {
                this.Show();
            }
        }

        private void SetRegistryKey(string key) {
            key = com.talvivel.licensekey.KeyTransform.RemoveUnusedChar(key);
            // Reopens the same per-user key; if it does not exist, nothing is stored and no error
            // is shown.
            Microsoft.Win32.RegistryKey RegKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(m_Setting.RegistryKey, true);
            if (RegKey != null) {
                KW_CryptoIni_AES crypto = new KW_CryptoIni_AES();
                // Empty means no Ethernet or Wi-Fi adapter was found (GetMACAddress has already
                // warned), and the application then shuts down.
                string mac = this.GetMACAddress();
                if (mac == "") {
                    System.Windows.Application.Current.Shutdown();
                    return;
                }
                // Stored as MAC followed by key, the layout the constructor splits, keeping the
                // last 20 characters as the key.
                string tmpSerial = mac + key;
                string registerSerNo = crypto.Encrypt(tmpSerial);
                RegKey.SetValue("SerialNumber", registerSerNo);
            }
        }
        #endregion

        //Start the core of AP
        private void StartAP() {
            string lLogFile = SettingFolder + "PMPlayer.log";
            NSSModel.PMSystem pmSystem = NSSModel.PMSystem.GetDefaultPMSystem();
            // Reuses an existing default PMSystem; otherwise a new one is created that logs to
            // lLogFile.
            if (pmSystem == null) {
                pmSystem = new NSSModel.PMSystem(lLogFile);
            }

            NSSService nssService = NSSService.GetDefaultNSSService();

            m_StandbyWin = new StandbyWindow();
            m_InformWallWin = new InformWallWindow();
            m_OverlayWin = new OverlayWindow();

            // The service is given both windows so it can use them later.
            nssService.SetStandbyWindow(m_StandbyWin);
            nssService.SetInformWallWindow(m_InformWallWin);

            //Close Startup window
            StartupWindow.Hide();

            m_StandbyWin.Show();
            
            // The inform wall is loaded but not shown; the standby window is visible first.
            m_InformWallWin.Load(false);
            m_OverlayWin.Show();
            m_OverlayWin.IgnoreMouseEvent(false);

            // The inform wall is given the overlay; its VisibilityChanged event moves overlay
            // ownership below.
            m_InformWallWin.SetOverlayWindow(m_OverlayWin);
            m_InformWallWin.VisibilityChanged += new InformWallWindow.VisibilityChangedHandler(m_InformWallWin_VisibilityChanged);

            // The overlay is owned by the standby window so it stays above it; the handle is read
            // only after Show, because WindowInteropHelper returns a zero handle before the window
            // has been shown.
            m_OverlayWin.Owner = System.Windows.Window.GetWindow(m_StandbyWin);
            m_hOverlayWin = new WindowInteropHelper(m_OverlayWin).Handle;
        }

        /// <summary>
        /// Moves overlay ownership to whichever window is visible, then calls SwitchToThisWindow so
        /// the overlay regains the foreground.
        /// </summary>
        void m_InformWallWin_VisibilityChanged(object Sender, bool bVisible) {
            if (!bVisible) {
                // The standby window is shown before it becomes the owner, because WPF throws when
                // Owner is set to a window that has never been shown.
                m_StandbyWin.Show();
                m_OverlayWin.Owner = System.Windows.Window.GetWindow(m_StandbyWin);
                SwitchToThisWindow(m_hOverlayWin, true);
                
            } else {
                // Ownership moves to the inform wall before the standby window is hidden.
                m_OverlayWin.Owner = System.Windows.Window.GetWindow(m_InformWallWin);
                
                
                
                m_StandbyWin.Hide();
                SwitchToThisWindow(m_hOverlayWin, true);
            }
        }

        /// <summary>
        /// Same ownership swap driven by IsVisible, but without SwitchToThisWindow.
        /// </summary>
        private void InformWall_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {

            if (!m_InformWallWin.IsVisible) {
                m_StandbyWin.Show();
                m_OverlayWin.Owner = System.Windows.Window.GetWindow(m_StandbyWin);
            } else {
                m_StandbyWin.Hide();
                m_OverlayWin.Owner = System.Windows.Window.GetWindow(m_InformWallWin);
            }
        }
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e) {
        }


        /// <summary>
        /// True when at least one process with that exact name is running.
        /// </summary>
        private bool CheckProcessExist() {
            System.Diagnostics.Process[] allProcesses = null;
            allProcesses = System.Diagnostics.Process.GetProcessesByName("ScreenShare Diagnostics");
            if (allProcesses.Length == 0) {
                return false;
            } else {
                return true;
            }
        }

        private string GetMACAddress() {
            string macAddress = string.Empty;

            bool doesMacSucceed = false;
            // Takes the first Ethernet or Wi-Fi adapter in enumeration order, whatever its state;
            // if none is found, it warns and returns an empty string.
            foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces()) {
                if (n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) {
                    macAddress = n.GetPhysicalAddress().ToString();
                    doesMacSucceed = true;
                    break;
                }
            }

            if (!doesMacSucceed) {
                System.Windows.MessageBox.Show(MessageBox_MacAdress_Warning);
            }
            return macAddress;
        }
        public void GetSwitches() {
            // Without the file, the license check stays off and the waiting time stays at 20.
            if (!File.Exists(UiFolder + "\\Functions.ini")) {
                return;
            }

            #region default setting
            GetIniFile inFile_Functions = new GetIniFile(UiFolder + "\\Functions.ini");
            try {

                // Nonzero ini integers become true, and 0 or a missing key becomes false.
                bLicenseKeyCheck = Convert.ToBoolean(inFile_Functions.GetIntValue("LicenseKeyCheck", "Enable", 0));
                bSelfTestSelection = Convert.ToBoolean(inFile_Functions.GetIntValue("SelfTestDialog", "Enable", 0));
                m_bWaitingTime = Convert.ToInt32(inFile_Functions.GetIntValue("Functions", "WaitingDiscoveryTime", 20));
                int iLanAdvProtocol = inFile_Functions.GetIntValue("Functions", "LanAdvProtocol", 0);

                NotificationManagerManaged nc = NotificationManagerManaged.defaultNotificationManager();
                Dictionary<string, object> paramDict = new Dictionary<string, object>();
                paramDict.Add("VALUE", iLanAdvProtocol);
                // The LanAdvProtocol value is posted under the key "VALUE" for whatever listens to
                // that notification.
                nc.PostNotification("PM_LanDomain_Config_AdvProtocol", paramDict);

            } catch { }
            // Runs after the catch, so the file is released even when a read fails.
            inFile_Functions.Dispose();
            #endregion
        }

        public void ResetLanguage() {
            string wndName = "InitWindow";
            if (!File.Exists(UiFolder + "\\Functions.ini")) {
                return;
            }

            GetIniFile inFile_Function = new GetIniFile(UiFolder + "\\Functions.ini");
            try {
                // Each text comes from a string id in Functions.ini, resolved by GuiService with
                // the English text as fallback; an exception leaves the remaining strings empty.
                this.Title = GuiService.GetDefaultGuiService().GetLanuageString(inFile_Function.GetStrValue(wndName, "WINDOW_TITLE", "TITLE"), wndName, CustomerInfo.m_NssProductionName);
                this.lbSerialNumber.Content = GuiService.GetDefaultGuiService().GetLanuageString(inFile_Function.GetStrValue(wndName, "TEXTBOX_SERIALNUMBER", "SERIALNUMBER"), wndName, "Serial Number");
                this.btnOK.Content = GuiService.GetDefaultGuiService().GetLanuageString(inFile_Function.GetStrValue(wndName, "BUTTTON_OK", "OK"), wndName, "OK");
                this.btnExit.Content = GuiService.GetDefaultGuiService().GetLanuageString(inFile_Function.GetStrValue(wndName, "BUTTTON_EXIT", "EXIT"), wndName, "EXIT");
                this.MessageBox_MacAdress_Warning = GuiService.GetDefaultGuiService().GetLanuageString(inFile_Function.GetStrValue(wndName, "MESSAGEBOX_MACADDRESS_WARNING", "MACADDRESS_WARNING"), wndName, "Can't find available MAC address, ScreenShare is not able to store product serial number.\nPlease check your network settings");
                this.MessageBox_MacAdress_Compatible_Warning = GuiService.GetDefaultGuiService().GetLanuageString(inFile_Function.GetStrValue(wndName, "MESSAGEBOX_MACADDRESS_COMPATIBLE_WARNING", "MACADDRESS_COMPATIBLE_WARNING"), wndName, "Key is invalid!!\nCan't find compatible MAC address in this system, please check your network settings or re-enter product serial number.");
                this.MessageBox_SerialNumber_Warning = GuiService.GetDefaultGuiService().GetLanuageString(inFile_Function.GetStrValue(wndName, "MESSAGEBOX_SERIALNUMBER_WARNING", "SERIALNUMBER_WARNING"), wndName, "Please Enter Serial Number.");
                this.MessageBox_Key_Invalid_Warning = GuiService.GetDefaultGuiService().GetLanuageString(inFile_Function.GetStrValue(wndName, "MESSAGEBOX_KEY_INVALID_WARNING", "KEY_INVALID_WARNING"), wndName, "Key is invalid!!");
                this.MessageBox_StartApp_Warning = GuiService.GetDefaultGuiService().GetLanuageString(inFile_Function.GetStrValue(wndName, "MESSAGEBOX_STARTAPP_WARNING", "STARTAPP_WARNING"), wndName, "Launch ScreenShare in background since Diagnostic tool is running!");
                this.MessageBox_Warning = GuiService.GetDefaultGuiService().GetLanuageString(inFile_Function.GetStrValue(wndName, "WARNING", "WARNING"), wndName, "Warning");
            } catch {

            }
            inFile_Function.Dispose();
        }
    }
}
