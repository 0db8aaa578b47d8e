/*
 * Runs the startup sequence of a WPF application in the constructor of a hidden window. It reads
 * Functions.ini and the registry, parses the command line and checks for another running instance.
 * If one exists, it may ask that instance over a loopback TCP socket to bring its windows forward,
 * and then exits. Otherwise it runs product validation, claims a named mutex, shows a splash,
 * optionally checks a stored serial key tied to a MAC address, and configures SoftAP through the
 * helper service. StartAP then creates the shared standby, inform wall and overlay windows and
 * links them by ownership and activation handlers. Static fields such as mLaunchedByHelperService,
 * mActivated, the window references and PairingData carry state between these steps and the rest
 * of the program.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Net;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Management;
using System.ServiceProcess;
using NSSModel;

namespace DraveRia
{
    /// <summary>
    /// Interaction logic for InitWindow.xaml
    /// </summary>
    /// 

    public partial class InitWindow : Window
    {
        /// <summary>
        /// Eight 16-bit fields in sequential layout, in the Win32 SYSTEMTIME order, so the struct
        /// can be embedded inside TimeZoneInformation at the right offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEMTIME
        {
            public short wYear;
            public short wMonth;
            public short wDayOfWeek;
            public short wDay;
            public short wHour;
            public short wMinute;
            public short wSecond;
            public short wMilliseconds;
        }

        /// <summary>
        /// Mirrors Win32 TIME_ZONE_INFORMATION. Unicode marshalling with two 32-character inline
        /// strings keeps the struct the same size and layout as the one kernel32 fills in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct TimeZoneInformation
        {
            [MarshalAs(UnmanagedType.I4)]
            public int bias;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string standardName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string daylightName;

            /// <summary>
            /// These two private date fields are never read here but must stay, because removing
            /// them would shift standardBias and daylightBias to the wrong offsets.
            /// </summary>
            private SYSTEMTIME standardDate;

            private SYSTEMTIME daylightDate;

            [MarshalAs(UnmanagedType.I4)]
            public int standardBias;

            [MarshalAs(UnmanagedType.I4)]
            public int daylightBias;
        }
        /// <summary>
        /// Fills the struct with the system's current time zone settings; GetTimeZoneOffset calls
        /// it before formatting the offset from the local clock.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetTimeZoneInformation(out TimeZoneInformation lpTimeZoneInformation);
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string strclassName, string strWindowName);
        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        public static extern int ShowWindow(int hwnd, int nCmdShow);
        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern bool SetWindowPos(int hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
        /// <summary>
        /// Brings a window to the foreground; every activation handler below uses it to move focus
        /// to the overlay window through m_hOverlayWin.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SwitchToThisWindow", SetLastError = true)]
        private static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);
        /// <summary>
        /// ShowWindow command values and SetWindowPos flag bits, matching the Win32 constants of
        /// the same names.
        /// </summary>
        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;
        private const UInt32 SWP_NOZORDER = 0x0004;

        private const UInt32 SWP_SHOWWINDOW = 0x0040;


        /// <summary>
        /// Folder that holds Position.ini and Functions.ini; the constructor stops early when
        /// Position.ini is missing, and most switches in this class come from Functions.ini here.
        /// </summary>
        public static string UiFolder = System.Windows.Forms.Application.StartupPath + "\\UI\\Default\\";
        /// <summary>
        /// Default settings folder under roaming AppData. The constructor replaces it with a
        /// LocalApplicationData path when Functions.ini exists. It holds the log files, LogBackup,
        /// Config.dat and PairingData.cfg.
        /// </summary>
        public static string SettingFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData).ToString() + "\\Renmelio\\nScreenShareRx\\";
        /// <summary>
        /// Captured from the current directory when the type initializes; CopyAirViewFolder appends
        /// WebServer to it as the destination it sends to the helper service.
        /// </summary>
        public static string StartFolder = System.IO.Directory.GetCurrentDirectory() + "\\";
        /// <summary>
        /// The window references are set in StartAP and shared with the rest of the program. Only
        /// one of the two standby windows is created, chosen by the Newi3Standby switch, so the
        /// other one stays null.
        /// </summary>
        public static StandbyWindow m_StandbyWin = null;
        public static StandbyWindowNewi3 m_StandbyWinNewi3 = null;
        public static InformWallWindow m_InformWallWin;
        public static OverlayWindow m_OverlayWin;
        public static NetworkMonitor m_NetworkMonitor;
        public static Startup StartupWindow = null;
        public static int FormWidth = 450;
        public static int FormHeight = 253;
        /// <summary>
        /// Starts as the machine's DNS host name, but the constructor overwrites it with
        /// m_serverName from the loaded settings.
        /// </summary>
        public static string HostName = Dns.GetHostName();
        public static int SetupWidth = 569;
        public static int SetupHeight = 600;
        /// <summary>
        /// Offset without a leading plus sign, such as 08:00 or -05:00. It is taken from the
        /// registry TimeZone value, or from GetTimeZoneOffset when that value is empty.
        /// </summary>
        public static string TimeZoneOffset = "0:00";
        /// <summary>
        /// Replaced by the decrypted 20-character key from the registry, or by the text typed in
        /// the dialog, only when the license key check is enabled.
        /// </summary>
        public static string SerialNo = "allpass";
        public static bool isAccept = false;
        public static string DontShowAgain = "YES";
        /// <summary>
        /// True only when the command line has /s and the registry Restart flag was false. It hides
        /// the splash, loads the windows hidden and starts the socket server.
        /// </summary>
        public static bool mLaunchedByHelperService = false;
        /// <summary>
        /// Loopback listener created by startSocketServer. Every accepted client socket is appended
        /// to sockets and kept there for the life of the process.
        /// </summary>
        private static System.Net.Sockets.Socket serverSocket = null;
        private static List<System.Net.Sockets.Socket> sockets = new List<System.Net.Sockets.Socket>();
        /// <summary>
        /// Set when a show_request is queued to the UI thread and cleared by that queued action
        /// once it finishes, so requests that arrive in between are ignored.
        /// </summary>
        private static bool accept = false;
        private static AppSetting m_Setting = null;
        public static string sIfIndex = String.Empty;
        public static string sDefaultLoginPwd = "<default-login-password>";
        /// <summary>
        /// Read from Functions.ini WaitingDiscoveryTime in GetSwitches; 20 is used when the key is
        /// absent.
        /// </summary>
        public static int m_bWaitingTime = 20;
        public static bool m_bClosing = false;
        /// <summary>
        /// Set in GetSwitches before the constructor reads it. When true, the serial key path
        /// decides whether StartAP runs. When false, StartAP runs unconditionally at the end of the
        /// constructor.
        /// </summary>
        private bool bLicenseKeyCheck = false;
        private string strCompany = String.Empty;
        private string strProduct = String.Empty;
        private bool bSelfTestSelection = false;
        public static AutoResetEvent waitEvent = null;
        /// <summary>
        /// Localized message texts filled by ResetLanguage; they stay null until it runs, and the
        /// constructor calls it before any of them is shown.
        /// </summary>
        public string MessageBox_MacAdress_Warning;
        public string MessageBox_MacAdress_Compatible_Warning;
        public string MessageBox_SerialNumber_Warning;
        public string MessageBox_Key_Invalid_Warning;
        public string MessageBox_StartApp_Warning;
        public string MessageBox_Warning;
        /// <summary>
        /// Named mutex created with initial ownership by this instance and held in this field for
        /// the life of the window.
        /// </summary>
        private System.Threading.Mutex m = null;
        /// <summary>
        /// Keyed by pairing name; each value is a dictionary with name and ip entries.
        /// GetPairingData loads it from PairingData.cfg and SavePairingData writes it back.
        /// </summary>
        public static Dictionary<string, object> PairingData = new Dictionary<string, object>();
        private Microsoft.Win32.RegistryKey m_RegistrySetting = null;
        /// <summary>
        /// Combined focus state of the three main windows. The activation handlers and
        /// OnAppActivated keep it updated, and a helper-service launch starts it as false.
        /// </summary>
        public static bool mActivated = true;
        /// <summary>
        /// Native handle of the overlay window, taken in StartAP after the window is loaded; it is
        /// IntPtr.Zero until then.
        /// </summary>
        private IntPtr m_hOverlayWin;

        private bool Newi3Standby = false;


        /// <summary>
        /// Defaults that the constructor replaces with the NetworkPairing section of Functions.ini
        /// when that file exists.
        /// </summary>
        public static string PairingRouterName = "CT1000TX";
        public static string PairingRouterPwd = "1234567890";
        public static string mActivateJoinerID = null;
        /// <summary>
        /// Copied from the settings. It gates the pairing passcode time, the loading and saving of
        /// PairingData, and which settings window receives the SoftAP values.
        /// </summary>
        public static bool mAllowTxPairing = false;

        /// <summary>
        /// Per-window activation flags; OnAppActivated ORs them together to decide whether the
        /// application counts as active.
        /// </summary>
        private static bool mOverlayWinActivated = false;
        private static bool mStandbyWinActivated = false;
        private static bool mInformWinActivated = false;

        /// <summary>
        /// The order of the steps matters. The setting folder and command line come first, then the
        /// single-instance checks, and only then are the windows built.
        /// </summary>
        public InitWindow()
        {
            bool bCreateNew = false;
            Boolean Newwin = true;

            // Without Position.ini the constructor returns at once, so InitializeComponent, the
            // mutex and StartAP are all skipped.
            if (!System.IO.File.Exists(UiFolder + "\\Position.ini"))
            {
                return;
            }
            if (System.IO.File.Exists(UiFolder + "\\Functions.ini"))
            {
                // The locals strCompany and strProduct here shadow the fields of the same name;
                // they only build the new SettingFolder path, and the fields are filled later from
                // Info.ini.
                TalviVel.GetIniFile ini = new TalviVel.GetIniFile(UiFolder + "\\Functions.ini");
                String strCompany = ini.GetStrValue("Log", "Company", "Renmelio");
                String strProduct = ini.GetStrValue("Log", "Product", "nScreenShareRx");
                SettingFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData).ToString() + "\\" + strCompany + "\\" + strProduct + "\\";

                PairingRouterName = ini.GetStrValue("NetworkPairing", "RouterName", "CT1000TX");
                PairingRouterPwd = ini.GetStrValue("NetworkPairing", "RouterPwd", "1234567890");

                ini.Dispose();
            }

            Utility.OutputDebugMessage("InitWindow in");


            var args = Environment.GetCommandLineArgs();
            Dictionary<string, string> dictArgs = new Dictionary<string, string>();
    
            // /s is a flag with no value; any other argument consumes the next argument as its
            // value. Example: "/s -k 1" gives {"/s": "", "-k": "1"}. Dictionary.Add throws if the
            // same argument appears twice.
            for (int i = 1; i < args.Length;)
            {
                Utility.OutputDebugMessage("Parse args - arg:{0}", args[i]);
                if (args[i] == "/s")
                {
                    dictArgs.Add(args[i], "");
                    i += 1;
                }
                else
                {
                    dictArgs.Add(args[i], args[i + 1]);
                    i += 2;
                }
            }

            m_Setting = AppSetting.GetDefaultSetting();
            AppSetting.LoadSetting(m_Setting);

            Microsoft.Win32.RegistryKey regkey = null;

            // The Restart value is read and then reset to false at once, so it affects only the
            // one launch that follows the write that set it.
            regkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(m_Setting.RegistryKey, true);
            bool bRestart = System.Convert.ToBoolean(regkey.GetValue("Restart", false));
            // Turn off Restart Flag
            regkey.SetValue("Restart", false);

            // Example: with /s and Restart true the launch is treated like a user launch and the
            // windows are shown. With /s and Restart false it is a helper-service launch. Without
            // /s the flag stays false.
            if (dictArgs.ContainsKey("/s"))
            {
                if (bRestart)
                    mLaunchedByHelperService = false;
                else
                    mLaunchedByHelperService = true;
            }

            PMSystem.OutputDebugMessage("20190130 - InitWindow - mLaunchedByHelperService = {0}", mLaunchedByHelperService);

            // FriendlyName is the executable file name, such as Rx.exe; splitting at the first dot
            // gives Rx, the form that GetProcessesByName expects.
            string AppName = AppDomain.CurrentDomain.FriendlyName;
            string[] appNameParts = AppName.Split('.');
            //Check if the same process is running
            Process[] processes = Process.GetProcessesByName(appNameParts[0]);

            bool helper = false;

            // For each process with this name, every Win32_Process is enumerated through WMI.
            // helper becomes true if any process whose name contains the base name has /s in its
            // command line, and that includes the current process. Convert.ToString turns a null
            // CommandLine into an empty string.
            for (int i = 0; i <= processes.Length - 1; i++)
            {
                var searcher = new ManagementClass("Win32_Process");
                foreach (ManagementObject queryObj in searcher.GetInstances())
                {
                    String info = queryObj["Name"].ToString();
                    if (info.Contains(appNameParts[0])) 
                    {
                        Console.WriteLine("20190220 - " + queryObj["Name"] + " [" + queryObj["CommandLine"] + "]");
                        String cmdline = Convert.ToString(queryObj["CommandLine"]);
                        if (cmdline.Contains("/s"))
                            helper = true;
                    }
                }
            }

            // More than one process with this name means another instance is already running. Only
            // a user launch asks it to come forward, and only when an instance started with /s
            // exists, because only an instance started with /s listens on the socket (see StartAP).
            if (processes.Length > 1)
            {
                // Send cmd to original process - show initwindow
                if (!mLaunchedByHelperService)
                {
                    if (helper)
                        SendCommand("show_request");
                }
                // The process exits whether or not a command was sent; the mutex check further
                // down is a second guard against running twice.
                System.Environment.Exit(0);
            }

            // Returns false when Functions.ini is missing or when validation refuses access;
            // either case ends the process before any window is created.
            Newwin = CheckProductSerialNumber();
            if (!Newwin)
            {
                System.Environment.Exit(0);
            }

            try
            {
                // If OpenExisting succeeds, another holder already exists and the process exits.
                // Only WaitHandleCannotBeOpenedException leads to creating the mutex; any other
                // failure, such as an access error, also exits.
                m = System.Threading.Mutex.OpenExisting("nScreenShareRx_mutex");
            }
            catch (System.Threading.WaitHandleCannotBeOpenedException)
            {
                bCreateNew = true;
            }
            catch
            {
                // Exit application
                System.Environment.Exit(0);
            }
            if (bCreateNew)
            {
                MutexSecurity mSec = new MutexSecurity();
                m = new System.Threading.Mutex(true, "nScreenShareRx_mutex");
            }
            else
            {
                System.Environment.Exit(0);
            }

            m_NetworkMonitor = NetworkMonitor.GetDefaultNetworkMonitor();

            HostName = m_Setting.m_serverName;
            mAllowTxPairing = m_Setting.AllowTxPairing;

            // When the code switch is 2, four random bytes become an unsigned int, and modulo 9999
            // yields 0 through 9998, zero-padded to four digits. Example: 42 becomes 0042, and
            // 9999 itself can never be produced. CopyAirViewFolder later passes this code on.
            if (m_Setting.m_codeSwitch == 2)
            {
                byte[] rndBytes = new byte[4];
                using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
                {
                    rng.GetBytes(rndBytes);
                }
                m_Setting.m_loginCode = (BitConverter.ToUInt32(rndBytes, 0) % 9999).ToString("0000");
            }

            // GuiService is constructed before the first GetDefaultGuiService call below, which
            // the splash text and ResetLanguage both use for their strings.
            new GuiService();
            StartupWindow = new Startup();
            StartupWindow.ResetLanguage();
            StartupWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            StartupWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString("IDS_INITIAL_SYSTEM", "InitWindow", "Initial system...");
            // The splash appears only for user launches; StartAP hides it under the same condition
            // once the main windows exist.
            if (!mLaunchedByHelperService)
            {
                StartupWindow.Show();
            }
            Mouse.OverrideCursor = null;

            // InitializeComponent must come before ResetLanguage, because ResetLanguage writes to
            // lbSerialNumber, btnOK and btnExit.
            InitializeComponent();

            object resource = this.FindResource("GlobalFontStyle");
            if (resource != null)
            {
                this.Style = (Style)resource;
            }

            // Closing this serial-entry window shuts down the whole application, so the Exit
            // button and the close box behave alike.
            this.Closed += new EventHandler(OnWindowClosed);
            ResetLanguage();

            // The window stays hidden unless serial entry is needed; the warning paths below and
            // in CheckSerialNo call Show to let the user type a key.
            this.Hide();

            if (System.IO.File.Exists(System.Windows.Forms.Application.StartupPath + "\\Info.ini"))
            {
                TalviVel.GetIniFile ini = new TalviVel.GetIniFile(System.Windows.Forms.Application.StartupPath + "\\Info.ini");
                strCompany = ini.GetStrValue("Information", "Company", "");
                strProduct = ini.GetStrValue("Information", "Product", "");
                ini.Dispose();
            }

            // GetSwitches has to run here, because it sets bLicenseKeyCheck, which the branch
            // below and the final StartAP call both depend on.
            GetSwitches();
            m_RegistrySetting = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(m_Setting.RegistryKey, true);

            if (m_RegistrySetting != null)
            {
                TimeZoneOffset = System.Convert.ToString(m_RegistrySetting.GetValue("TimeZone", ""));

                // Judge internal product
                if (bLicenseKeyCheck)
                {
                    // The stored value is the AES-encrypted string of a MAC address followed by
                    // the key, as SetRegistryKey writes it. After decryption, the last 20
                    // characters are the key and the rest is the MAC. Example: 12 hex digits of
                    // MAC plus a 20-character key makes 32 characters, so the MAC is the first 12.
                    SerialNo = System.Convert.ToString(m_RegistrySetting.GetValue("SerialNumber", ""));

                    // 20190321 SerialNo encryption/decryption
                    try
                    {
                        if (SerialNo != "")
                        {
                            TalviVel.KW_CryptoIni_AES crypto = new TalviVel.KW_CryptoIni_AES();
                            SerialNo = crypto.Decrypt(SerialNo);
                            string sMacAdrress = SerialNo.Substring(0, SerialNo.Length - 20);

                            bool bAcceptMacAddress = false;
                            // PhysicalAddress.ToString gives uppercase hex with no separators, the
                            // same form GetMACAddress stored. A match on any Ethernet or Wi-Fi
                            // adapter is accepted, not only the first one.
                            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                            {
                                // Ethernet or Wireless80211
                                if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet
                                    || nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                                {
                                    if (sMacAdrress == nic.GetPhysicalAddress().ToString())
                                    {
                                        bAcceptMacAddress = true;
                                        break;
                                    }
                                }
                            }

                            if (!bAcceptMacAddress)
                            {
                                // A MAC mismatch shows the warning and the serial dialog; StartAP
                                // then waits until btnOK_Click accepts a new key.
                                System.Windows.MessageBox.Show(MessageBox_MacAdress_Compatible_Warning, MessageBox_Warning);
                                this.Show();
                            }
                            else
                            {
                                // Only the trailing 20-character key is validated; if it is
                                // accepted, StartAP starts the main windows right away without
                                // writing to the registry again.
                                SerialNo = SerialNo.Substring(SerialNo.Length - 20, 20);
                                CheckSerialNo(SerialNo);
                                if (isAccept)
                                {
                                    StartAP();
                                }
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(MessageBox_SerialNumber_Warning, MessageBox_Warning);
                            this.Show();
                        }
                    }
                    catch
                    {
                        System.Windows.MessageBox.Show(MessageBox_Key_Invalid_Warning, MessageBox_Warning);
                        this.Show();
                    }
                }

                // Strips a leading plus sign, so +08:00 becomes 08:00, while a negative value such
                // as -05:00 keeps its sign.
                if (TimeZoneOffset.Contains("+"))
                {
                    var timeZone = TimeZoneOffset.Split('+');
                    TimeZoneOffset = timeZone[1];
                }

                // Runs only inside the branch where the registry key opened; if the key could not
                // be opened, TimeZoneOffset keeps its 0:00 default.
                if (TimeZoneOffset == String.Empty)
                {
                    GetTimeZoneOffset();
                }
            }
            // Ensures the settings folder exists before StartAP writes log files and the pairing
            // file into it.
            if (!Directory.Exists(SettingFolder))
            {
                Directory.CreateDirectory(SettingFolder);
            }

            if (m_Setting.m_SoftAP_isenable)
            {
                PeerMedia.HelperServiceBrokerManaged helper_service_broker = PeerMedia.HelperServiceBrokerManaged.defaultHelperServiceBroker();
                Dictionary<string, object> inputData = new Dictionary<string, object>();
                Dictionary<string, object> outputData = new Dictionary<string, object>();

                // With SoftAP enabled but no helper service broker, the constructor returns here,
                // which also skips the StartAP call at the end.
                if (helper_service_broker == null)
                    return;

                if (m_Setting.m_SoftAP_SSID != "" && m_Setting.m_SoftAP_PWD != "")
                {
                    inputData["PM_HS_CMD_Set_SoftAP_SSID"] = m_Setting.m_SoftAP_SSID;
                    inputData["PM_HS_CMD_Set_SoftAP_PWD"] = m_Setting.m_SoftAP_PWD;
                    bool success = helper_service_broker.IssueCommand("PM_HS_CMD_Enable_SoftAP", inputData, outputData);
                    int errorCode = -1;

                    if (success)
                    {
                        errorCode = (int)outputData["ErrorCode"];

                        // Only the low four bits of ErrorCode are checked. Example: 0x21 & 0x0F is
                        // 1, which means activation failed, and 2 means the adapter lacks SoftAP
                        // support. Any other value shows nothing. The cast expects ErrorCode to be
                        // present as a boxed int.
                        int ecLowWord = errorCode & 0x000F;

                        if (ecLowWord == 1)
                        {
                            System.Windows.MessageBox.Show(GuiService.GetDefaultGuiService().GetLanuageString("WARNING_ACTIVATE_AP_FAIL", "InitWindow", "Active SoftAP Error"),
                                        GuiService.GetDefaultGuiService().GetLanuageString("WARNING", "InitWindow", "Warning"));
                        }
                        else if (ecLowWord == 2)
                        {
                            System.Windows.MessageBox.Show(GuiService.GetDefaultGuiService().GetLanuageString("WARNING_NOT_SUPPORT_SOFT_AP", "InitWindow", "Wifi adapter not support SoftAP"),
                                        GuiService.GetDefaultGuiService().GetLanuageString("WARNING", "InitWindow", "Warning"));
                        }
                    }
                }

                // The SoftAP values go to the settings window type that matches the pairing
                // option, so that window can show them later.
                if (mAllowTxPairing == false)
                {
                    SettingWindow.set_SoftAPdata(m_Setting.m_SoftAP_isenable, m_Setting.m_SoftAP_SSID, m_Setting.m_SoftAP_PWD);
                }
                else
                {
                    TabSettingWindow.set_SoftAPdata(m_Setting.m_SoftAP_isenable, m_Setting.m_SoftAP_SSID, m_Setting.m_SoftAP_PWD);
                }

                // Blocks the constructor, and with it the UI thread, for five seconds after the
                // SoftAP request before startup continues.
                System.Threading.Thread.Sleep(5000);
            }

            // Without the license check StartAP runs here. With it, StartAP has already run from
            // the stored-serial branch, or it will run from btnOK_Click once a key is accepted.
            if (!bLicenseKeyCheck)
            {
                StartAP();
            }          
        }

        /// <summary>
        /// The zzz format of the local time gives the offset, for example +08:00, which is stored
        /// as 08:00, or -05:00, which is stored unchanged. Any exception leaves TimeZoneOffset as
        /// it was.
        /// </summary>
        void GetTimeZoneOffset()
        {
            InitWindow.TimeZoneInformation lpTimeZoneInfomation;

            InitWindow.GetTimeZoneInformation(out lpTimeZoneInfomation);

            try
            {
                String timeZone = String.Format("{0:zzz}", DateTime.Now);

                if (timeZone.Contains("+"))
                {
                    var tz = timeZone.Split('+');
                    timeZone = tz[1];
                }
                TimeZoneOffset = timeZone;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Ends the application when this window closes, because the main windows never keep the
        /// process alive on their own.
        /// </summary>
        void OnWindowClosed(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Hides the dialog while validating. On acceptance the key is encrypted into the registry
        /// before StartAP, so the next launch can skip the dialog. On rejection CheckSerialNo shows
        /// the dialog again.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();

            SerialNo = tbSerialNumber.Text.ToString();
            CheckSerialNo(SerialNo);
            if (isAccept)
            {
                SetRegistryKey(SerialNo);
                StartAP();
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Normalizes the key with RemoveUnusedChar, then splits it into customer, product and
        /// serial parts; any null part is treated as invalid. An empty key just re-shows the dialog
        /// without a message. The local SerialNo shadows the static field, so that field keeps the
        /// caller's value.
        /// </summary>
        private void CheckSerialNo(string key)
        {
            key = com.talvivel.licensekey.KeyTransform.RemoveUnusedChar(key);

            if (key != "")
            {
                try
                {
                    string CustomerID = com.talvivel.licensekey.KeyTransform.GetCustomerID(key, 4);
                    string ProductID = com.talvivel.licensekey.KeyTransform.GetProductID(key, 4, 3);
                    string SerialNo = com.talvivel.licensekey.KeyTransform.GetSerialNumber(key, 4, 3);

                    if (CustomerID == null || ProductID == null || SerialNo == null)
                    {
                        System.Windows.MessageBox.Show(MessageBox_Key_Invalid_Warning, MessageBox_Warning);
                        this.Show();
                        return;
                    }
                    else
                    {
                        // The first two characters of the decoded serial are the product code, and
                        // only 03 and 05 are accepted. Example: 05A1B2 passes, while 07A1B2 shows
                        // the invalid-key message. isAccept is static and is never set back to
                        // false here.
                        string ProductCode = SerialNo.Substring(0, 2);
                        SerialNo = CustomerID + SerialNo.Substring(2, SerialNo.Length - 2);

                        if (ProductCode == "03" || ProductCode == "05")
                        {
                            isAccept = true;
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(MessageBox_Key_Invalid_Warning, MessageBox_Warning);
                            this.Show();
                        }
                    }
                }
                catch
                {
                    System.Windows.MessageBox.Show(MessageBox_Key_Invalid_Warning, MessageBox_Warning);
                    this.Show();
                }
            }
            else
            {
                this.Show();
            }
        }

        /// <summary>
        /// Stores the AES encryption of the MAC address followed by the normalized key, the format
        /// the constructor expects when it reads the value back. If the registry key cannot be
        /// opened, nothing is stored.
        /// </summary>
        private void SetRegistryKey(string key)
        {
            key = com.talvivel.licensekey.KeyTransform.RemoveUnusedChar(key);

            Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(m_Setting.RegistryKey , true);

            if (regkey != null)
            {
                // 20190321
                TalviVel.KW_CryptoIni_AES crypto = new TalviVel.KW_CryptoIni_AES();
                string sMacAddress = GetMACAddress();
                // GetMACAddress has already shown its warning when it returns empty; without a MAC
                // the key cannot be bound to the machine, so the application shuts down.
                if (sMacAddress == "")
                {
                    System.Windows.Application.Current.Shutdown();
                    return;
                }
                    
                string plainSerialDashboard = sMacAddress + key;
                string encData = crypto.Encrypt(plainSerialDashboard);

                // 20190321 SerialNo encryption/decryption
                regkey.SetValue("SerialNumber", encData);
            }
        }

        /// <summary>
        /// AirView runs first. Then the logs rotate: LogBackup is emptied, every .log file in the
        /// settings folder is moved into it, and a new log name is built from the current time, so
        /// one earlier generation is kept. The H format does not pad the hour, so 9:05:07 ends in
        /// _90507. Errors during rotation are ignored.
        /// </summary>
        private void StartAP()
        {
            StartAirView();

            string sBeforeName = DateTime.Now.ToString("yyyyMMdd_Hmmss");
            string szFileName = SettingFolder + sBeforeName + ".log";
            string szBackupFolder = SettingFolder + @"LogBackup\";

            try
            {
                if (!Directory.Exists(szBackupFolder))
                {
                    Directory.CreateDirectory(szBackupFolder);
                }
                else
                {
                    string[] files = Directory.GetFiles(szBackupFolder, "*.log");
                    foreach (string file in files)
                    {
                        File.Delete(file);
                    }
                }

                string[] fileList = Directory.GetFiles(SettingFolder, "*.log");

                foreach (string file in fileList)
                {
                    var temp = file.Split(System.IO.Path.DirectorySeparatorChar);
                    File.Move(file, szBackupFolder + temp[temp.Length - 1]);
                }
            }
            catch 
            {
                
            }
            // Pairing data loads before the NSSService is created. initPairingConfig runs after
            // it, because it sets PassCodeTime on the default NSSService.
            GetPairingData();
            NSSService.CreateDefaultNSSService(szFileName);
            
            TalviVel.GetIniFile ini = new TalviVel.GetIniFile(UiFolder + "\\Functions.ini");
            // A nonzero Newi3Standby value in Functions.ini selects the alternate standby window
            // class for the rest of this method and for the socket handler.
            Newi3Standby = System.Convert.ToBoolean(ini.GetIntValue("Functions", "Newi3Standby", 0));

            initPairingConfig();
            if (!Newi3Standby)
            {
                m_StandbyWin = new StandbyWindow();
            }
            else
            {
                m_StandbyWinNewi3 = new StandbyWindowNewi3();
            }
            m_InformWallWin = new InformWallWindow();
            m_OverlayWin = new OverlayWindow();

            if (!mLaunchedByHelperService)
            {
                StartupWindow.Hide();
            }

            // For a helper-service launch the standby window loads with false and mActivated
            // starts false; for a user launch it loads with true.
            if (mLaunchedByHelperService)
            {
                if (m_StandbyWin != null)
                    m_StandbyWin.Load(false);
                else if (m_StandbyWinNewi3 != null)
                    m_StandbyWinNewi3.Load(false);

                mActivated = false;
            }
            else
            {
                if (m_StandbyWin != null)
                    m_StandbyWin.Load(true);
                else if (m_StandbyWinNewi3 != null)
                    m_StandbyWinNewi3.Load(true);
            }

            m_OverlayWin.ResetStandbyWindowNewi3_UI();

            m_InformWallWin.Load(false);

            // This handler passes the inform wall window to NSSService when the window reports its
            // load and then unsubscribes itself, so it runs once.
            m_InformWallWin.OnLoadChanged += new InformWallWindow.OnLoadHandler(OnInformWallWinOnLoad);

            if (mLaunchedByHelperService)
            {
                m_OverlayWin.Load(false);
            }
            else
            {
                m_OverlayWin.Load(true);
            }

            m_OverlayWin.IgnoreMouseEvent(false);

            m_InformWallWin.SetOverlayWindow(m_OverlayWin);
            m_InformWallWin.VisibilityChanged += new InformWallWindow.VisibilityChangedHandler(m_InformWallWin_VisibilityChanged);
            // The ownership chain runs from standby to inform wall to overlay. In WPF an owned
            // window stays above its owner and closes along with it, which keeps the overlay on
            // top of both.
            m_OverlayWin.Owner = System.Windows.Window.GetWindow(m_InformWallWin);
            if (!Newi3Standby)
            {
                m_InformWallWin.Owner = System.Windows.Window.GetWindow(m_StandbyWin);
            }
            else
            {
                m_InformWallWin.Owner = System.Windows.Window.GetWindow(m_StandbyWinNewi3);
            }
            // Taken after Load so the native window exists; WindowInteropHelper.Handle is
            // IntPtr.Zero until a window has been created.
            m_hOverlayWin = new WindowInteropHelper(m_OverlayWin).Handle;

            if (!Newi3Standby)
            {
                NSSService.GetDefaultNSSService().SetStandbyWindow(m_StandbyWin);
            }
            else
            {
                NSSService.GetDefaultNSSService().SetStandbyWindow(m_StandbyWinNewi3);
            }
            // Each main window reports its own focus changes; together with the application-level
            // handlers below they keep mActivated and the three per-window flags up to date.
            m_OverlayWin.Activated += new System.EventHandler(OnOverlayWindowActivated);
            m_OverlayWin.Deactivated += new System.EventHandler(OnOverlayWindowDeActivated);

            m_InformWallWin.Activated += new EventHandler(OnInformWallWindowyActivated);
            m_InformWallWin.Deactivated += new EventHandler(OnInformWallWindowDeActivated);

            if (Newi3Standby)
            {
                m_StandbyWinNewi3.Activated += new EventHandler(OnStandByWindowActivated);
                m_StandbyWinNewi3.Deactivated += new EventHandler(OnStandByWindowDeActivated);
            }
            else
            {
                m_StandbyWin.Activated += new EventHandler(OnStandByWindowActivated);
                m_StandbyWin.Deactivated += new EventHandler(OnStandByWindowDeActivated);
            }
            (System.Windows.Application.Current as App).AddActivatedHandler(OnAppActivated);
            (System.Windows.Application.Current as App).AddDeactivatedHandler(OnAppDeActivated);

            // Every instance started with /s listens for show requests, including one restarted
            // with the Restart flag. This matches the check before SendCommand in the constructor.
            if (mLaunchedByHelperService)
            {
                // Every /s launch listens for show requests, so a later user launch can find this
                // instance through SendCommand on the same port.
                mActivated = false;
                // Create a new Thread to listen (socket server)
                startSocketServer();
            }
            else if (Environment.GetCommandLineArgs().Contains("/s"))
            {
                startSocketServer();
            }
        }

        /// <summary>
        /// Removing a new delegate instance works because delegate equality compares the target
        /// object and method, so this unsubscribes the handler StartAP added.
        /// </summary>
        private void OnInformWallWinOnLoad(object Sender)
        {
            NSSService sn = NSSService.GetDefaultNSSService();

            sn.SetInformWallWindow(m_InformWallWin);

            m_InformWallWin.OnLoadChanged -= new InformWallWindow.OnLoadHandler(OnInformWallWinOnLoad);
        }

        /// <summary>
        /// Runs forever on a background thread. Each accepted connection gets its own background
        /// receive thread, and background threads do not keep the process alive once the UI shuts
        /// down.
        /// </summary>
        public void ListenClientConnect()
        {
            while (true)
            {
                System.Net.Sockets.Socket clientSocket = serverSocket.Accept();
                sockets.Add(clientSocket);
                System.Threading.Thread receiveThread = new System.Threading.Thread(ReceiveMessage);
                receiveThread.IsBackground = true;
                receiveThread.Start(clientSocket);
            }
        }

        private void startSocketServer()
        {
            System.Net.IPAddress ip = System.Net.IPAddress.Parse("127.0.0.1");
            serverSocket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            serverSocket.Bind(new System.Net.IPEndPoint(ip, 6622));
            serverSocket.Listen(10);
            System.Threading.Thread listenThread = new System.Threading.Thread(ListenClientConnect);
            listenThread.IsBackground = true;
            listenThread.Start();
        }

        /// <summary>
        /// Each Receive reads at most 1024 bytes, and the whole chunk must equal show_request to
        /// match. A zero-length read means the peer closed the connection, so the socket is closed
        /// and the thread ends.
        /// </summary>
        public void ReceiveMessage(object clientSocket)
        {
            Socket connection = (Socket)clientSocket;
            System.Windows.Threading.Dispatcher d;
            Action action = null;
            try
            {
                while (true)
                {
                    byte[] buffer = new byte[1024];
                    int length = connection.Receive(buffer);
                    if (length == 0)
                    {
                        connection.Close();
                        return;
                    }
                    String receive_command = Encoding.ASCII.GetString(buffer, 0, length);
                    if(receive_command != null && receive_command != "")
                    {
                        Utility.OutputDebugMessage("20190130 - server receive socket data = {0}", receive_command);
                        if (receive_command.Equals("show_request"))
                        {
                            if (accept == false)
                            {
                                accept = true;
                                // The action is built once per connection and queued with
                                // BeginInvoke onto the UI dispatcher, because WPF windows may only
                                // be touched on their own thread.
                                d = System.Windows.Application.Current.Dispatcher;

                                if (action == null)
                                {
                                    action = () =>
                                    {
                                        // Windows come forward only while the inform wall is
                                        // hidden. Setting Topmost true and then back to false
                                        // raises a window above the others without pinning it
                                        // there.
                                        if (m_InformWallWin.Visibility != Visibility.Visible)
                                        {
                                            if (!Newi3Standby)
                                            {
                                                m_StandbyWin.WindowState = WindowState.Maximized;
                                                m_StandbyWin.Topmost = true;
                                                m_StandbyWin.Activate();
                                                m_StandbyWin.Show();
                                                m_StandbyWin.Topmost = false;
                                            }
                                            else
                                            {
                                                m_StandbyWinNewi3.WindowState = WindowState.Maximized;
                                                m_StandbyWinNewi3.Topmost = true;
                                                m_StandbyWinNewi3.Activate();
                                                m_StandbyWinNewi3.Show();
                                                m_StandbyWinNewi3.Topmost = false;
                                            }

                                            m_OverlayWin.ResetStandbyWindowNewi3_UI();
                                            m_OverlayWin.WindowState = WindowState.Maximized;
                                            m_OverlayWin.Topmost = true;
                                            m_OverlayWin.Activate();
                                            m_OverlayWin.Show();
                                            m_OverlayWin.Topmost = false;
                                        }

                                        // Clears the gate and replies show_responce even when
                                        // nothing was shown, because SendCommand in the other
                                        // instance waits for exactly this reply.
                                        accept = false;
                                        String sendData = "show_responce";
                                        var sendMessage = Encoding.UTF8.GetBytes(sendData);
                                        connection.Send(sendMessage);
                                    };
                                }
                                d.BeginInvoke(action);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                connection.Shutdown(SocketShutdown.Both);
                connection.Close();
            }
        }

        /// <summary>
        /// The overlay's focus state feeds OnAppActivated; losing focus also clears mActivated
        /// straight away.
        /// </summary>
        private void OnOverlayWindowActivated(object sender, EventArgs e)
        {
            PMSystem.OutputDebugMessage("20190318 - InitWindow - OnOverlayWindowActivated is called - OverlayWin Activated = true");
            mOverlayWinActivated = true;
            mActivated = true;
        }

        private void OnOverlayWindowDeActivated(object sender, EventArgs e)
        {
            PMSystem.OutputDebugMessage("20190318 - InitWindow - OnOverlayWindowDeActivated is called - OverlayWin Activated = false");
            mOverlayWinActivated = false;
            mActivated = false;
        }

        /// <summary>
        /// When the inform wall gains focus, focus is passed on to the overlay at once, so the
        /// overlay stays the window that receives input.
        /// </summary>
        private void OnInformWallWindowyActivated(object sender, EventArgs e)
        {
            PMSystem.OutputDebugMessage("20190318 - InitWindow - OnInformWallWindowyActivated is called - InformWallWin Activated = true");
            mInformWinActivated = true;
            mActivated = true;
            SwitchToThisWindow(m_hOverlayWin, true);
        }

        private void OnInformWallWindowDeActivated(object sender, EventArgs e)
        {
            PMSystem.OutputDebugMessage("20190318 - InitWindow - OnInformWallWindowDeActivated is called - InformWallWin Activated = false");
            mInformWinActivated = false;
            mActivated = false;
        }

        /// <summary>
        /// The standby window does the same, handing focus to the overlay whenever it is activated.
        /// </summary>
        private void OnStandByWindowActivated(object sender, EventArgs e)
        {
            PMSystem.OutputDebugMessage("20190318 - InitWindow - OnStandByWindowActivated is called - StandByWin Activated = true");
            mStandbyWinActivated = true;
            mActivated = true;
            SwitchToThisWindow(m_hOverlayWin, true);
        }

        private void OnStandByWindowDeActivated(object sender, EventArgs e)
        {
            PMSystem.OutputDebugMessage("20190318 - InitWindow - OnStandByWindowDeActivated is called - StandByWin Activated = false");
            mStandbyWinActivated = false;
            mActivated = false;
        }

        /// <summary>
        /// Recomputes mActivated as the OR of the three window flags. A helper-service launch moves
        /// focus to the overlay only if one of them was active; a user launch always does.
        /// </summary>
        private void OnAppActivated(object sender, EventArgs e)
        {
            Console.WriteLine("20181210 - InitWindow - OnAppActivated is called");
            PMSystem.OutputDebugMessage("20190318 - InitWindow - OnAppActivated is called - old mActivated = {0}", mActivated);
            if (!mOverlayWinActivated && !mStandbyWinActivated && !mInformWinActivated)
            {
                mActivated = false;
            }
            else
            {
                mActivated = true;
            }

            PMSystem.OutputDebugMessage("20190318 - InitWindow - OnAppActivated is called - new mActivated = {0}", mActivated);

            if (mLaunchedByHelperService)
            {
                if (mActivated)
                    SwitchToThisWindow(m_hOverlayWin, true);
            }
            else
            {
                SwitchToThisWindow(m_hOverlayWin, true);
            }
        }

        /// <summary>
        /// Any application deactivation clears mActivated, whatever the per-window flags say.
        /// </summary>
        private void OnAppDeActivated(object sender, EventArgs e)
        {
            Console.WriteLine("20181210 - InitWindow - OnAppDeActivated is called");
            PMSystem.OutputDebugMessage("20190318 - InitWindow - OnAppDeActivated is called - old mActivated = {0}", mActivated);

            mActivated = false;

            PMSystem.OutputDebugMessage("20190318 - InitWindow - OnAppDeActivated is called - new mActivated = {0}", mActivated);
        }

        /// <summary>
        /// When the inform wall hides, the standby window is shown again beneath it. In both cases
        /// focus goes to the overlay.
        /// </summary>
        void m_InformWallWin_VisibilityChanged(object Sender, Boolean bVisible)
        {
            if (!bVisible)
            {
                if (!Newi3Standby)
                {
                    m_StandbyWin.Show();
                }
                else
                {
                    m_StandbyWinNewi3.Show();
                }
                SwitchToThisWindow(m_hOverlayWin, true);
            }
            else
            {
                SwitchToThisWindow(m_hOverlayWin, true);
            }
        }

        /// <summary>
        /// Moves the overlay's owner between the inform wall and the standby window, following
        /// whichever one is visible. The standby window is hidden while the inform wall is up.
        /// </summary>
        void InformWall_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!m_InformWallWin.IsVisible)
            {
                if (!Newi3Standby)
                {
                    m_StandbyWin.Show();
                    m_OverlayWin.Owner = System.Windows.Window.GetWindow(m_StandbyWin);
                }
                else
                {
                    m_StandbyWinNewi3.Show();
                    m_OverlayWin.Owner = System.Windows.Window.GetWindow(m_StandbyWinNewi3);
                }
            }
            else
            {
                if (!Newi3Standby)
                {
                    m_StandbyWin.Hide();
                }
                else
                {
                    m_StandbyWinNewi3.Hide();
                }
                m_OverlayWin.Owner = System.Windows.Window.GetWindow(m_InformWallWin);
            }
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// True if at least one process with the diagnostics tool's name is running; false for zero
        /// matches.
        /// </summary>
        private bool CheckProcessExist()
        {
            Process[] processes = Process.GetProcessesByName("ScreenShare Diagnostics");

            if (processes.Length == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Takes the first Ethernet or Wi-Fi interface in enumeration order, whatever its
        /// operational status. If there is none, it shows a warning and returns an empty string,
        /// which SetRegistryKey treats as fatal.
        /// </summary>
        private String GetMACAddress()
        {
            String sMacAddress = String.Empty;
            bool bAcceptMacAddress = false;

            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Ethernet or Wireless80211
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet 
                    || nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    sMacAddress = nic.GetPhysicalAddress().ToString();
                    bAcceptMacAddress = true;
                    break;
                }
            }

            if (!bAcceptMacAddress)
            {
                System.Windows.MessageBox.Show(MessageBox_MacAdress_Warning);
            }

            return sMacAddress;
        }

        /// <summary>
        /// Reads the feature switches from Functions.ini. Any error leaves the remaining values at
        /// their current state. LanAdvProtocol is posted to the notification manager under the
        /// VALUE key. Without the file, nothing changes and bLicenseKeyCheck stays false.
        /// </summary>
        public void GetSwitches()
        {
            if (!System.IO.File.Exists(UiFolder + "\\Functions.ini"))
            {
                return;
            }
            TalviVel.GetIniFile ini = new TalviVel.GetIniFile(UiFolder + "\\Functions.ini");

            try
            {
                bLicenseKeyCheck = System.Convert.ToBoolean(ini.GetIntValue("LicenseKeyCheck", "Enable", 0));

                // Self Test Dialog
                bSelfTestSelection = System.Convert.ToBoolean(ini.GetIntValue("SelfTestDialog", "Enable", 0));

                m_bWaitingTime = ini.GetIntValue("Functions", "WaitingDiscoveryTime", 20);

                //Update the Advance Protocol on LanDomain
                int advprotocol = ini.GetIntValue("Functions", "LanAdvProtocol", 0);
                PeerMedia.NotificationManagerManaged center = PeerMedia.NotificationManagerManaged.defaultNotificationManager();
                Dictionary<string, object> advdata = new Dictionary<string, object>();

                advdata.Add("VALUE", advprotocol);
                center.PostNotification("PM_LanDomain_Config_AdvProtocol", advdata);

            }
            catch
            {

            }
            ini.Dispose();
        }

        /// <summary>
        /// Uses a two-step lookup. Functions.ini maps each control to a language key, and
        /// GuiService resolves that key in the InitWindow section, falling back to the English text
        /// given here.
        /// </summary>
        public void ResetLanguage()
        {
            string sLocateName = "InitWindow";

            if (!System.IO.File.Exists(UiFolder + "\\Functions.ini"))
            {
                return;
            }
            TalviVel.GetIniFile ini = new TalviVel.GetIniFile(UiFolder + "\\Functions.ini");

            try
            {
                Title = GuiService.GetDefaultGuiService().GetLanuageString(ini.GetStrValue(sLocateName, "WINDOW_TITLE", "TITLE"), sLocateName, CustomerInfo.m_NssProductionName) ;
                lbSerialNumber.Content = GuiService.GetDefaultGuiService().GetLanuageString(
                    ini.GetStrValue(sLocateName, "TEXTBOX_SERIALNUMBER", "SERIALNUMBER"),
                    sLocateName, "Serial Number");
                btnOK.Content = GuiService.GetDefaultGuiService().GetLanuageString(
                    ini.GetStrValue(sLocateName, "BUTTTON_OK", "OK"),
                    sLocateName, "OK");
                btnExit.Content = GuiService.GetDefaultGuiService().GetLanuageString(
                    ini.GetStrValue(sLocateName, "BUTTTON_EXIT", "EXIT"),
                    sLocateName, "EXIT");

                MessageBox_MacAdress_Warning = GuiService.GetDefaultGuiService().GetLanuageString(
                    ini.GetStrValue(sLocateName, "MESSAGEBOX_MACADDRESS_WARNING", "MACADDRESS_WARNING"),
                    sLocateName, "Can't find available MAC address, ScreenShare is not able to store product serial number.\nPlease check your network settings");
                MessageBox_MacAdress_Compatible_Warning = GuiService.GetDefaultGuiService().GetLanuageString(
                    ini.GetStrValue(sLocateName, "MESSAGEBOX_MACADDRESS_COMPATIBLE_WARNING", "MACADDRESS_COMPATIBLE_WARNING"),
                    sLocateName, "Key is invalid!!\nCan't find compatible MAC address in this system, please check your network settings or re-enter product serial number.");
                MessageBox_SerialNumber_Warning = GuiService.GetDefaultGuiService().GetLanuageString(
                    ini.GetStrValue(sLocateName, "MESSAGEBOX_SERIALNUMBER_WARNING", "SERIALNUMBER_WARNING"),
                    sLocateName, "Please Enter Serial Number.");
                MessageBox_Key_Invalid_Warning = GuiService.GetDefaultGuiService().GetLanuageString(
                    ini.GetStrValue(sLocateName, "MESSAGEBOX_KEY_INVALID_WARNING", "KEY_INVALID_WARNING"),
                    sLocateName, "Key is invalid!!");
                MessageBox_StartApp_Warning = GuiService.GetDefaultGuiService().GetLanuageString(
                    ini.GetStrValue(sLocateName, "MESSAGEBOX_STARTAPP_WARNING", "STARTAPP_WARNING"),
                    sLocateName, "Launch ScreenShare in background since Diagnostic tool is running!");
                MessageBox_Warning = GuiService.GetDefaultGuiService().GetLanuageString(
                    ini.GetStrValue(sLocateName, "WARNING", "WARNING"),
                    sLocateName, "Warning");

            }
            catch
            {

            }

            ini.Dispose();
        }

        /// <summary>
        /// Copies recursively into destFolder. File.Copy does not overwrite, so an existing
        /// destination file throws, the exception is caught, and the existing file is kept.
        /// </summary>
        public void CopyFolder(string sourceFolder, string destFolder)
        {
            if (!Directory.Exists(destFolder))
                Directory.CreateDirectory(destFolder);
            string[] files = Directory.GetFiles(sourceFolder);
            foreach (string file in files)
            {
                string name = System.IO.Path.GetFileName(file);
                string dest = System.IO.Path.Combine(destFolder, name);

                try
                {
                    File.Copy(file, dest);
                }
                catch (Exception e)
                {
                }
            }
            string[] folders = Directory.GetDirectories(sourceFolder);
            foreach (string folder in folders)
            {
                string name = System.IO.Path.GetFileName(folder);
                string dest = System.IO.Path.Combine(destFolder, name);
                CopyFolder(folder, dest);
            }
        }

        /// <summary>
        /// Applies only when pairing is allowed. The passcode time defaults to 180 and can be
        /// overridden by PairingConfig PassCodeTime. It must run after the default NSSService has
        /// been created.
        /// </summary>
        private void initPairingConfig()
        {
            if (mAllowTxPairing == false)
                return;

            int passcodetime = 180;

            if (System.IO.File.Exists(UiFolder + "\\Functions.ini"))
            {
                TalviVel.GetIniFile fuiIni = new TalviVel.GetIniFile(UiFolder + "\\Functions.ini");

                try
                {
                    passcodetime = fuiIni.GetIntValue("PairingConfig", "PassCodeTime", 180);

                }
                catch
                {

                }
                fuiIni.Dispose();
            }

            NSSService ns = NSSService.GetDefaultNSSService();
            ns.PassCodeTime = passcodetime;
        }

        /// <summary>
        /// Posts four notifications for enable, width, height and quality, with defaults 1920, 1080
        /// and 1. An exception midway leaves the later ones unposted. The web server starts only
        /// when Enable is nonzero.
        /// </summary>
        private void StartAirView()
        {
            bool enableOn = false;
            if (!System.IO.File.Exists(UiFolder + "\\Functions.ini"))
            {
                return;
            }
            TalviVel.GetIniFile ini = new TalviVel.GetIniFile(UiFolder + "\\Functions.ini");

            try
            {
                enableOn = Convert.ToBoolean(ini.GetIntValue("AirView", "Enable", 0));
                int width = ini.GetIntValue("AirView", "Width", 1920);
                int height = ini.GetIntValue("AirView", "Height", 1080);
                int quality = ini.GetIntValue("AirView", "Quality", 1);

                PeerMedia.NotificationManagerManaged center = PeerMedia.NotificationManagerManaged.defaultNotificationManager();
                Dictionary<string, object> data1 = new Dictionary<string, object>();

                data1.Add("VALUE", enableOn);
                center.PostNotification("AirView_Enable", data1);

                Dictionary<string, object> data2 = new Dictionary<string, object>();

                data2.Add("VALUE", width);
                center.PostNotification("AirView_Width", data2);

                Dictionary<string, object> data3 = new Dictionary<string, object>();

                data3.Add("VALUE", height);
                center.PostNotification("AirView_Height", data3);

                Dictionary<string, object> data4 = new Dictionary<string, object>();

                data4.Add("VALUE", quality);
                center.PostNotification("AirView_Quality", data4);
            }
            catch
            {

            }

            ini.Dispose();

            if (enableOn)
            {
                StartWebServer();
            }
        }

        /// <summary>
        /// Asks the helper service to copy the web content into StartFolder plus WebServer, passing
        /// the code switch and the login code, which may be the random one made in the constructor.
        /// </summary>
        private void CopyAirViewFolder()
        {
            PeerMedia.HelperServiceBrokerManaged helper_service_broker = PeerMedia.HelperServiceBrokerManaged.defaultHelperServiceBroker();
            if (helper_service_broker == null)
                return;

            String loginCode = m_Setting.m_loginCode;
            string destFolder = StartFolder + "WebServer";
            int codeSwitch = m_Setting.m_codeSwitch;

            Dictionary<string, object> inputData = new Dictionary<string, object>();

            inputData["PM_HS_CMD_Copy_AirView_Path"] = destFolder;
            inputData["PM_HS_CMD_Copy_AirView_CodeSwitch"] = codeSwitch;
            inputData["PM_HS_CMD_Copy_AirView_LoginCode"] = loginCode;

            helper_service_broker.IssueCommand("PM_HS_CMD_Copy_AirView", inputData, null);
        }

        /// <summary>
        /// If the web server process is not running, it is prepared and started. Otherwise it and
        /// its image CGI processes are killed first, ignoring kill errors, so either path ends with
        /// a fresh server.
        /// </summary>
        private void StartWebServer()
        {
            Process[] processes = Process.GetProcessesByName("CivetWeb32");

            if (processes.Length == 0)
            {
                CopyAirViewFolder();
                ExecuteWebServerBatFile();

                return;
            }

            foreach (Process proc in Process.GetProcessesByName("CivetWeb32"))
            {
                try
                {
                    proc.Kill();
                }
                catch { }
            }
            foreach (Process proc in Process.GetProcessesByName("cgi-image.cgi"))
            {
                try
                {
                    proc.Kill();
                }
                catch { }
            }

            CopyAirViewFolder();
            ExecuteWebServerBatFile();
        }

        /// <summary>
        /// The working directory is the relative path WebServer, resolved against the current
        /// directory, which matches StartFolder if that has not changed. Start failures are only
        /// written to the console.
        /// </summary>
        private void ExecuteWebServerBatFile()
        {
            Process process = null;

            try
            {
                string workingDirectory = "WebServer";
                process = new Process();

                process.StartInfo.WorkingDirectory = workingDirectory;
                process.StartInfo.FileName = "WebServer.bat";
                process.StartInfo.CreateNoWindow = false;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.Start();
            }
            catch (Exception exception)
            {
                Console.WriteLine("Exception Occurred :{0},{1}", exception.Message, exception.StackTrace.ToString());
            }
        }

        /// <summary>
        /// A missing Functions.ini returns false, so the constructor exits. A zero SerialNumber
        /// switch grants access without validation. If reading the switch fails, isValid stays true
        /// and validation runs.
        /// </summary>
        private bool CheckProductSerialNumber()
        {
            Boolean isValid = true;
            Boolean isAccess = false;

            // Check if enable SerialNumber check
            if (!System.IO.File.Exists(UiFolder + "\\Functions.ini"))
            {
                return isAccess;
            }

            TalviVel.GetIniFile ini = new TalviVel.GetIniFile(UiFolder + "\\Functions.ini");

            try
            {
                isValid = Convert.ToBoolean(ini.GetIntValue("Functions", "SerialNumber", 0));
            }
            catch
            {

            }
            ini.Dispose();

            if (isValid)
            {
                Validator.VerifyResult result = Validator.VerifyResult.Failed;
                String jsonAppPara = string.Empty;
                String message = string.Empty;

                result = Validator.Examination.Examinate(out jsonAppPara, out message);

                Validator.JsonAppParam.AppParameters appParas = null;
                try
                {
                    // App parameters are parsed only from a nonempty JSON string; parse errors are
                    // ignored and do not affect the returned access.
                    if (jsonAppPara != null && jsonAppPara != string.Empty && jsonAppPara != "magic")
                    {
                        appParas = Newtonsoft.Json.JsonConvert.DeserializeObject<Validator.JsonAppParam.AppParameters>(jsonAppPara);

                        string strMaxDevs = appParas.airplay;
                    }
                }
                catch (Exception e)
                {

                }
                MessageWindow msgWin = new MessageWindow();

                // Example: RemoteRevokedAppOK or MaxAppLicenseHit with Config.dat present grants
                // access; without it the message is shown and access is refused. RemoteRevokedOK
                // always refuses, and shows the message only when Config.dat is missing.
                switch (result)
                {
                    case Validator.VerifyResult.Failed:
                    case Validator.VerifyResult.OnlyAppPassed:
                    case Validator.VerifyResult.CheckinIDFailed:
                    case Validator.VerifyResult.VerifyKeyFailed:
                    case Validator.VerifyResult.MACFailed:
                    case Validator.VerifyResult.ProductEditionFailed:
                    case Validator.VerifyResult.ProductVersionFailed:
                    case Validator.VerifyResult.ProductMajorVersionFailed:
                    case Validator.VerifyResult.ProductMinorVersionFailed:
                    case Validator.VerifyResult.UTCFailed:
                    case Validator.VerifyResult.DaysExpired:
                    case Validator.VerifyResult.MaxLicenseHit:
                        isAccess = false;
                        msgWin.CustomMessageShow(message, MessageWindow.TextBoxAlignment.Left, MessageWindow.CustomMessageCondition.OnlyOK);
                        break;

                    case Validator.VerifyResult.RemoteRevokedOK:
                        if (!CheckConfig())
                        {
                            // rebuild MAC , account fail - no Config.dat
                            msgWin.CustomMessageShow(message, MessageWindow.TextBoxAlignment.Left, MessageWindow.CustomMessageCondition.OnlyOK);
                        }
                        isAccess = false;
                        break;
                    case Validator.VerifyResult.RemoteRevokedAppOK:
                        if (CheckConfig())
                        {
                            isAccess = true;
                        }
                        else
                        {
                            isAccess = false;
                            msgWin.CustomMessageShow(message, MessageWindow.TextBoxAlignment.Left, MessageWindow.CustomMessageCondition.OnlyOK);
                        }
                        break;
                    case Validator.VerifyResult.MaxAppLicenseHit:
                        if (CheckConfig())
                        {
                            isAccess = true;
                        }
                        else
                        {
                            isAccess = false;
                            msgWin.CustomMessageShow(message, MessageWindow.TextBoxAlignment.Left, MessageWindow.CustomMessageCondition.OnlyOK);
                        }
                        break;

                    case Validator.VerifyResult.OK:
                    case Validator.VerifyResult.OKNoValid:
                    case Validator.VerifyResult.PartlyPass:
                    case Validator.VerifyResult.RemoteOK:
                        isAccess = true;
                        break;

                    case Validator.VerifyResult.CancelClicked:
                        isAccess = false;
                        break;
                    // ReloadAppParamsOK grants access but still shows the validator's message
                    // first.
                    case Validator.VerifyResult.ReloadAppParamsOK:
                        isAccess = true;
                        msgWin.CustomMessageShow(message, MessageWindow.TextBoxAlignment.Left, MessageWindow.CustomMessageCondition.OnlyOK);
                        break;

                    default:
                        isAccess = false;
                        break;
                }
            }
            else
            {
                isAccess = true;
            }

            return isAccess;
        }

        /// <summary>
        /// True only if Config.dat exists in the current settings folder; its contents are not
        /// read.
        /// </summary>
        public static Boolean CheckConfig()
        {
            string fileName = "Config.dat";
            string szXmlFilePath = System.IO.Path.Combine(SettingFolder, fileName);
            if (System.IO.File.Exists(szXmlFilePath))
                return true;
            else
                return false;
        }


        /// <summary>
        /// Reads PairingName1 and PairingIP1, then 2 and so on, stopping at the first empty name.
        /// Example: entries 1 and 2 present and 3 missing gives two pairs, and any later entries
        /// are ignored. PairingData is cleared before the file check, so a missing file leaves it
        /// empty. A repeated name makes Add throw.
        /// </summary>
        public static void GetPairingData()
        {
            if (mAllowTxPairing == false)
                return;

            bool isFileExist = System.IO.File.Exists(SettingFolder + "PairingData.cfg");
            PairingData.Clear();
            if (isFileExist == false)
                return;

            TalviVel.GetIniFile pairingIni = new TalviVel.GetIniFile(SettingFolder + "PairingData.cfg");

            Int32 index = 0;

            while (true)
            {
                index++;
                String strName = pairingIni.GetStrValue("Config", "PairingName" + index.ToString(), "");
                String strIP = pairingIni.GetStrValue("Config", "PairingIP" + index.ToString(), "");
                if (strName.Equals(""))
                    break;


                Dictionary<string, object> dpIP = new Dictionary<string, object>();

                dpIP["name"] = strName;
                dpIP["ip"] = strIP;
                PairingData.Add(strName, dpIP);
            }
        }

        /// <summary>
        /// Rewrites the whole file as one Config section, numbered from 1 in dictionary order, the
        /// same key format GetPairingData reads. Every value must be a Dictionary with name and ip
        /// entries, or the cast or the lookup throws.
        /// </summary>
        public static void SavePairingData()
        {
            if (mAllowTxPairing == false)
                return;

            if (!Directory.Exists(SettingFolder))
            {
                Directory.CreateDirectory(SettingFolder);
            }

            bool isFileExist = System.IO.File.Exists(SettingFolder + "PairingData.cfg");

            if (isFileExist)
            {
                System.IO.File.Delete(SettingFolder + "PairingData.cfg");
            }

            using (StreamWriter sw = new StreamWriter(SettingFolder + "PairingData.cfg"))
            {
                int index = 1;
                sw.WriteLine("[Config]");
                foreach (KeyValuePair<string, object> kv in InitWindow.PairingData)
                {
                    Dictionary<string, object> joinerData = (Dictionary<string, object>)kv.Value;

                    sw.WriteLine("PairingName{0}={1}", index, joinerData["name"]);
                    sw.WriteLine("PairingIP{0}={1}", index, joinerData["ip"]);

                    index++;
                }
            }
        }

        /// <summary>
        /// Sends a command to the already running instance over the local socket
        /// and waits until it answers with show_responce
        /// </summary>
        /// <param name="cmd"></param>
        private void SendCommand(String cmd)
        {
            Utility.OutputDebugMessage("20190130 - InitWindow - SendCommand is calle");
            IPHostEntry ipHostEntry = Dns.GetHostEntry("localhost");
            IPAddress ipAddress = IPAddress.Parse("127.0.0.1");
            IPEndPoint ipEndPoint = new IPEndPoint(ipAddress, 6622);

            Socket clientSocket = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            string command = cmd;
            bool isConnected;
            // Retries the connection without delay until the listener in the running instance
            // accepts it.
            do
            {
                isConnected = true;
                try
                {
                    // Connect client to server
                    clientSocket.Connect(ipEndPoint);
                }
                catch (Exception ex)
                {
                    isConnected = false;
                }
            } while (!isConnected);

            Utility.OutputDebugMessage("20190130 - client connection success");

            bool isSent;

            // Repeats the send until Send reports at least one byte, or until no exception is
            // thrown.
            do
            {
                isSent = true;
                try
                {
                    byte[] sendMessage = Encoding.UTF8.GetBytes(command);

                    // Send the cmd to server
                    int length = clientSocket.Send(sendMessage);
                    if (length <= 0)
                        isSent = false;
                }
                catch (Exception ex)
                {
                    isSent = false;
                }
            } while (!isSent);
            Utility.OutputDebugMessage("20190130 - client sending data success");
            // Receive the response from server and Check the responseIsEcho is show_responce
            bool responseIsEcho;
            // Loops until one Receive returns exactly show_responce, which ReceiveMessage sends
            // after its UI action has run; the constructor then exits this process.
            do
            {
                responseIsEcho = false;
                try
                {
                    byte[] buffer = new byte[1024];
                    int length = clientSocket.Receive(buffer);
                    String response = Encoding.ASCII.GetString(buffer, 0, length);
                    Utility.OutputDebugMessage("20190130 - client receive socket data = {0}", response);

                    if(response != null && response != "")
                    {
                        if (response.Equals("show_responce"))
                        {
                            responseIsEcho = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    responseIsEcho = false;
                }
            } while (!responseIsEcho);
        }
    }
}
