/*
 * Holds one application's settings and moves them between memory, an ini file of presets and a
 * per-user registry key. LoadSetting reads the ini presets first. It then makes sure the registry
 * key exists and, only when the stored AutoSave value is true, lets the registry values override
 * those presets. SaveSetting writes the values back when AutoSave is true, or deletes most of them
 * when it is false, and writes AutoSave itself last in both cases. Several properties raise a
 * change event with the old and new value. The static default instance and the static
 * remote-cursor mode are shared by every caller.
 */
using System;
using System.Linq;
using Microsoft.Win32;

namespace NSSModel
{
    public class AppSetting
    {
        /// <summary>
        /// Each ChangedEventHandler delegate type pairs with a private field of that type. The
        /// matching event's add and remove accessors combine handlers into that field under
        /// lock(this). The matching property setter invokes the field directly, passing this, the
        /// previous value and the new value, and only when the value actually changes.
        /// </summary>
        public delegate void ResolutionIndexChangedEventHandler(Object Sender, int oldValue, int newValue);
        private ResolutionIndexChangedEventHandler m_ResolutionIndexChanged;

        public delegate void ResolutionTypeChangedEventHandler(Object Sender, int oldValue, int newValue);
        private ResolutionTypeChangedEventHandler m_ResolutionTypeChanged;

        public delegate void AspectRatioChangedEventHandler(Object Sender, int oldValue, int newValue);
        private AspectRatioChangedEventHandler m_AspectRatioChanged;

        public delegate void AutoRatioChangedEventHandler(Object Sender, bool oldValue, bool newValue);
        private AutoRatioChangedEventHandler m_AutoRatioChanged;

        public delegate void AutoAdjChangedEventHandler(Object Sender, bool oldValue, bool newValue);
        private AutoAdjChangedEventHandler m_AutoAdjChanged;

        public delegate void AutoSaveChangedEventHandler(Object Sender, bool oldValue, bool newValue);
        private AutoSaveChangedEventHandler m_AutoSaveChanged;

        public delegate void NetworkPairingModeChangedEventHandler(Object Sender, int oldValue, int newValue);
        private NetworkPairingModeChangedEventHandler m_NetworkPairingModeChanged;

        public delegate void OverwriteEnableChangedEventHandler(Object Sender, bool oldValue, bool newValue);
        private OverwriteEnableChangedEventHandler m_OverwriteEnableChanged;

        public delegate void MaxConcurrentPresenterChangedEventHandler(Object Sender, int oldValue, int newValue);
        private MaxConcurrentPresenterChangedEventHandler m_MaxConcurrentPresenterChanged;

        public enum kResolutionType
        {
            kAppSetting_ResolutionHDMI = 0,
            kAppSetting_ResolutionVGA
        }
        /// <summary>
        /// The member order gives 0, 1 and 2, which matches the numbering in the comment on
        /// m_bNetworkPairingMode; that field is a plain int, so the enum is only a reading aid for
        /// it.
        /// </summary>
        public enum PairingMode
        {
            kNPM_UVC = 0,
            kNPM_WiFi,
            kNPM_HID
        }

        /// <summary>
        /// Shared instance created on demand by GetDefaultSetting and dropped by
        /// ReleaseDefaultSetting. Its registry key path starts as null.
        /// </summary>
        private static AppSetting g_DefaultSetting = null;

        /// <summary>
        /// These initializers run before the constructor body, and the constructor's Reset2Default
        /// then assigns most of these fields again. So the values that count for a new instance are
        /// the ones in Reset2Default, where it sets them.
        /// </summary>
        private int m_MaxConcurrentPresenter = 1;
        private bool m_bAutoSave = false;
        private bool m_bAutoRatio = true;
        private bool m_bOverwriteEnable = false;
        /// <summary>
        /// m_ResolutionIndex and m_ResolutionType start at 0. Reset2Default, LoadSetting and
        /// SaveSetting never touch them; only their properties change them.
        /// </summary>
        private int m_ResolutionIndex;
        private int m_ResolutionType;
        /// <summary>
        /// Backing field of AspectRatio, persisted under the registry value name "AspectRatio".
        /// </summary>
        private int m_AspectRation;
        private bool m_bAutoAdj;
        public bool m_bDisableAero;
        /// <summary>
        /// Debug mode, switched on and off with Ctrl+Alt+D in the startup window.
        /// </summary>
        public bool m_bDebug = false;
        public int m_iFPSConstraint = 35;
        public int m_iHWEncIdx;
        public bool m_bEnableHWEncoder;
        public int m_iEO_BitRate = -1;
        public int m_iEO_ProfileIdx;
        public bool m_bDisableOverlayBlending;
        public bool m_bUSBBackChannelEnable;
        public bool m_bRemoteCursorEnable;
        public bool m_bAirViewEnable = true;
        public bool m_bHardwareDecodeEnable;
        public bool m_bFileShareEnable;
        public string m_FileSharePinCode = "";
        public string m_FileShareRootPath = "";
        public bool m_bAutoScaleDown;
        //H.264
        public static int m_RemoteCursorMode = 1;
        public int m_iBitRate = -1;
        public int m_iProfileIdx;
        public int m_iPresetIdx;
        public int m_iTuneIdx;
        public int m_iModeIdx;
        public int m_iQP = -1;
        public float m_fIpratio = -1;
        public float m_fPbratio = -1;
        public int m_iVBVMaxRate = -1;
        public int m_iVBVBufferSize = -1;
        public float m_fCRF = -1;
        public int m_iIntraRefresh = -1;
        public int m_iDeblocking = -1;
        public int m_iThreadNum = -1;

        public int m_iUseSlicedThreadIdx = 0;

        public string strAdmPwd = "";
        public string m_strUpdateUrl = string.Empty;
        /// <summary>
        /// Dns.GetHostName runs for every new instance and again in Reset2Default. LoadSetting
        /// replaces the result only when a "ServerName" registry value exists and AutoSave is on.
        /// </summary>
        public string m_serverName = System.Net.Dns.GetHostName();
        public string m_loginCode = string.Empty;
        public string m_ConnectingName = string.Empty;
        public int m_ConnectingNameSwitch = 1;
        public int m_codeSwitch = 2;//0: off, 1: on, 2:radom
        public int m_netPrioritySwitch = 1;
        /// <summary>
        /// An int despite its prefix, exposed through NetworkPairingMode. LoadSetting fills it only
        /// from the ini file's NetworkPairing section, and SaveSetting never writes it to the
        /// registry.
        /// </summary>
        private int m_bNetworkPairingMode = 0;      //0: UVC, 1: WiFi, 2: HID
        public int m_attendeePreview = 3;//0: off, 1: 6, 2: 9, 3: auto
        private bool m_AllowBackchannelWhenMultiView = false;
        private bool m_AllowAirplay = false;
        private bool m_AllowAirplayYoutube = false;
        private bool m_AllowAirplayPasscode = false;
        public bool m_SoftAP_isenable = false;
        public string m_SoftAP_SSID = "";
        public string m_SoftAP_PWD = "";
        /// <summary>
        /// The radio band shown in the About window.
        /// </summary>
        public string m_RadioBand = "";
        private bool m_AllowRTSP = false;
        private bool m_AllowTxPairing = false;
        public string m_FontFamily;
        public string m_Company = "";
        public string m_Product = "";
        public string m_InformWallVideoRender = "";

        /// <summary>
        /// Subkey path under HKEY_CURRENT_USER that SaveSetting opens. LoadSetting overwrites it
        /// with a fixed path before touching the registry.
        /// </summary>
        private string m_RegKey;

        /// <summary>
        /// Reset2Default runs while the instance is still being built, so no handler can be
        /// attached yet and the property assignments inside it raise no events.
        /// </summary>
        public AppSetting(string RegKey)
        {
            m_RegKey = RegKey;
            Reset2Default(this);
        }
        /// <summary>
        /// Lazily creates the shared instance with a null registry key path. After
        /// ReleaseDefaultSetting, the next call builds a fresh instance with default values rather
        /// than returning the old one.
        /// </summary>
        public static AppSetting GetDefaultSetting()
        {
            if (g_DefaultSetting != null)
            {
                return g_DefaultSetting;
            }

            g_DefaultSetting = new AppSetting(null);
            return g_DefaultSetting;
        }
        /// <summary>
        /// Only clears the static reference; holders of the old instance keep using it, and the
        /// next GetDefaultSetting creates a new one.
        /// </summary>
        public static void ReleaseDefaultSetting()
        {
            if (g_DefaultSetting != null)
            {
                g_DefaultSetting = null;
            }
        }
        /// <summary>
        /// Always returns true. Values are applied in layers: ini presets first, then registry
        /// values, but the registry layer applies only when an "AutoSave" value exists and converts
        /// to true. The passed-in instance's m_RegKey is replaced as a side effect. On the first
        /// run it can call SaveSetting before any registry value has been read.
        /// </summary>
        public static bool LoadSetting(AppSetting Setting)
        {

            RegistryKey hAVKey = null;

            // Presets come from Functions.ini in the UI folder. Each read passes a section, a key
            // and a third argument given as the default. Integer flags are turned into bools with
            // Convert.ToBoolean, so 0 gives false and any other number gives true.
            TalviVel.GetIniFile UIFunc = new TalviVel.GetIniFile(DraveRia.InitWindow.UiFolder + "\\Functions.ini");
            // Goes through the property, so MaxConcurrentPresenterChanged fires if the preset
            // differs from the current value.
            Setting.MaxConcurrentPresenter = UIFunc.GetIntValue("CustomerPreSet", "MaxConcurrentPresenter", 1);
            m_RemoteCursorMode = UIFunc.GetIntValue("CustomerPreSet", "RemoteCursorMode", 1);
            Setting.m_bUSBBackChannelEnable = Convert.ToBoolean(UIFunc.GetIntValue("CustomerPreSet", "USBBackChannelEnable", 0));
            Setting.m_bRemoteCursorEnable = Convert.ToBoolean(UIFunc.GetIntValue("CustomerPreSet", "RemoteCursorEnable", 0));
            Setting.AutoSave = Convert.ToBoolean(UIFunc.GetIntValue("CustomerPreSet", "AutoSaveEnable", 0));
            Setting.AutoAdj = Convert.ToBoolean(UIFunc.GetIntValue("CustomerPreSet", "AutoAdjEnable", 0));
            Setting.m_bAutoScaleDown = Convert.ToBoolean(UIFunc.GetIntValue("CustomerPreSet", "AutoScaleDownEnable", 0));
            Setting.OverwriteEnable = Convert.ToBoolean(UIFunc.GetIntValue("CustomerPreSet", "OverwriteEnable", 0));
            Setting.AllowBackchannelWhenMultiView = Convert.ToBoolean(UIFunc.GetIntValue("CustomerPreSet", "AllowBackchannelWhenMultiView", 0));
            Setting.AllowAirplay = Convert.ToBoolean(UIFunc.GetIntValue("CustomerPreSet", "AllowAirplay", 0));
            Setting.AllowAirplayPasscode = Convert.ToBoolean(UIFunc.GetIntValue("CustomerPreSet", "AllowAirplayPasscode", 0));
            Setting.AllowAirplayYoutube = Convert.ToBoolean(UIFunc.GetIntValue("CustomerPreSet", "AllowAirplayYoutube", 0));
            Setting.AllowRTSP = Convert.ToBoolean(UIFunc.GetIntValue("CustomerPreSet", "AllowRTSP", 0));
            Setting.AllowTxPairing = Convert.ToBoolean(UIFunc.GetIntValue("CustomerPreSet", "AllowTxPairing", 0));
            Setting.m_codeSwitch = UIFunc.GetIntValue("CustomerPreSet", "LoginSwitch", 2);
            Setting.m_netPrioritySwitch = UIFunc.GetIntValue("CustomerPreSet", "NetPrioritySwitch", 1);
            Setting.m_bHardwareDecodeEnable = Convert.ToBoolean(UIFunc.GetIntValue("CustomerPreSet", "HardwareDecodeEnable", 0));
            Setting.m_bAirViewEnable = Convert.ToBoolean(UIFunc.GetIntValue("CustomerPreSet", "AirViewEnable", 1));
            // Assigns the backing field directly, so NetworkPairingModeChanged is not raised here
            // even when the mode changes.
            Setting.m_bNetworkPairingMode = UIFunc.GetIntValue("NetworkPairing", "PairingMode", 0);
            // The renderer name depends only on the OS version numbers, and both parts must pass.
            // For example, version 6.2 gives D3D11, while 6.1 fails the minor check and gives
            // D3D9.
            int os_ver = System.Environment.OSVersion.Version.Major;
            int os_min = System.Environment.OSVersion.Version.Minor;
            if( (os_ver >= 6) && (os_min >= 2))
                Setting.m_InformWallVideoRender = "D3D11";
            else
                Setting.m_InformWallVideoRender = "D3D9";
        
            
            Setting.m_Company = UIFunc.GetStrValue("Information", "Company", "");
            Setting.m_Product = UIFunc.GetStrValue("Information", "Product", "");
            Setting.m_FontFamily = UIFunc.GetStrValue("UIStyle", "FontFamily", null);

            // From here on, the instance's key path no longer depends on what the constructor
            // received. SaveSetting, called below and later, opens this same path.
            Setting.m_RegKey = @"Software\Renmelio\nScreenShareRx";
            hAVKey = Registry.CurrentUser.OpenSubKey(Setting.m_RegKey, true);
            // First run for this user: the key is created, OverwriteEnable is forced to true, and
            // SaveSetting writes the current values. SaveSetting opens the key itself, so it
            // succeeds now that CreateSubKey has made it. Whichever branch SaveSetting takes, it
            // ends by writing "AutoSave", so the lookup below finds a value.
            if (hAVKey == null)
            {
                hAVKey = Registry.CurrentUser.CreateSubKey(Setting.m_RegKey);    //create key

                Setting.OverwriteEnable = true;
                SaveSetting(Setting);
            }
            // Reached with null only if the CreateSubKey call above also returned null. It retries
            // once more before hAVKey is dereferenced.
            if (hAVKey == null)
            {
                hAVKey = Registry.CurrentUser.CreateSubKey(Setting.m_RegKey);    //create key
            }

            // An "AutoSave" value that is missing ends loading here: the current flag is stored
            // and the ini presets stay in effect.
            Object o = hAVKey.GetValue("AutoSave");
            if (o == null)
            {
                hAVKey.SetValue("AutoSave", Setting.m_bAutoSave);
                return true;
            }

            // The registry flag replaces the ini AutoSaveEnable preset. When it is false, loading
            // stops and no other registry value is applied.
            Setting.AutoSave = Convert.ToBoolean(hAVKey.GetValue("AutoSave"));
            if (Setting.AutoSave == false)
                return true;

            // These reads have no presence check. Convert turns a missing value (null) into 0,
            // false or an empty string. For example, a missing "FPSConstraint" sets
            // m_iFPSConstraint to 0, not 35.
            Setting.AspectRatio = Convert.ToInt32(hAVKey.GetValue("AspectRatio"));
            Setting.AutoRatio = Convert.ToBoolean(hAVKey.GetValue("AutoRatio"));

            Setting.AutoAdj = Convert.ToBoolean(hAVKey.GetValue("AutoAdj"));
            Setting.m_bDisableAero = Convert.ToBoolean(hAVKey.GetValue("DisableAero"));
            Setting.m_bEnableHWEncoder = Convert.ToBoolean(hAVKey.GetValue("EnableHWEncoder"));
            Setting.m_iHWEncIdx = Convert.ToInt32(hAVKey.GetValue("HWEncIdx"));
            Setting.m_iFPSConstraint = Convert.ToInt32(hAVKey.GetValue("FPSConstraint"));
            Setting.m_iEO_BitRate = Convert.ToInt32(hAVKey.GetValue("EO_BitRate"));
            Setting.m_iEO_ProfileIdx = Convert.ToInt32(hAVKey.GetValue("EO_Profile"));
            Setting.m_bDisableOverlayBlending = Convert.ToBoolean(hAVKey.GetValue("DisableOverlayBlending"));
            // Guarded reads like this one keep the value already loaded from the ini presets when
            // the registry value is absent.
            if (hAVKey.GetValue("USBBackChannel") != null)
            {
                Setting.m_bUSBBackChannelEnable = Convert.ToBoolean(hAVKey.GetValue("USBBackChannel"));
            }
            if (hAVKey.GetValue("RemoteCursor") != null)
            {
                Setting.m_bRemoteCursorEnable = Convert.ToBoolean(hAVKey.GetValue("RemoteCursor"));
            }
            Setting.m_bFileShareEnable = Convert.ToBoolean(hAVKey.GetValue("FileShareEnable"));
            Setting.m_FileSharePinCode = Convert.ToString(hAVKey.GetValue("FileSharePinCode"));
            Setting.m_FileShareRootPath = Convert.ToString(hAVKey.GetValue("FileShareRootPath"));
            Setting.m_bAutoScaleDown = Convert.ToBoolean(hAVKey.GetValue("AutoScaleDown"));
            if (hAVKey.GetValue("ServerName") != null)
                Setting.m_serverName = Convert.ToString(hAVKey.GetValue("ServerName"));
            if (hAVKey.GetValue("LoginCode") != null)
                Setting.m_loginCode = Convert.ToString(hAVKey.GetValue("LoginCode"));
            if (hAVKey.GetValue("ConnectingName") != null)
                Setting.m_ConnectingName = Convert.ToString(hAVKey.GetValue("ConnectingName"));
            if (hAVKey.GetValue("ConnectingNameSwitch") != null)
                Setting.m_ConnectingNameSwitch = Convert.ToInt32(hAVKey.GetValue("ConnectingNameSwitch"));
            // SaveSetting writes this as an integer, but a text form is accepted too. For example,
            // "Random" makes Convert.ToInt32 throw, and the catch maps it to 2. "Off" gives 0 and
            // "On" gives 1. Any other text leaves m_codeSwitch at its ini preset.
            if(hAVKey.GetValue("LoginSwitch") != null)
            {
                try
                {
                    Setting.m_codeSwitch = Convert.ToInt32(hAVKey.GetValue("LoginSwitch"));
                }
                catch
                {
                    string codeSwitch = Convert.ToString(hAVKey.GetValue("LoginSwitch"));
                    if (codeSwitch == "Off")
                    {
                        Setting.m_codeSwitch = 0;
                    }
                    else if (codeSwitch == "On")
                    {
                        Setting.m_codeSwitch = 1;
                    }
                    else if (codeSwitch == "Random")
                    {
                        Setting.m_codeSwitch = 2;
                    }
                }
            }
            // Same two-form read as LoginSwitch. A number is taken as is, while "Ethernet", "WiFi"
            // and "HotSpot" map to 0, 1 and 2. Unrecognised text keeps the ini preset.
            if (hAVKey.GetValue("NetPrioritySwitch") != null)
            {
                try
                {
                    Setting.m_netPrioritySwitch = Convert.ToInt32(hAVKey.GetValue("NetPrioritySwitch"));
                }
                catch
                {
                    string netPrioritySwitch = Convert.ToString(hAVKey.GetValue("NetPrioritySwitch"));
                    if (netPrioritySwitch == "Ethernet")
                    {
                        Setting.m_netPrioritySwitch = 0;
                    }
                    else if (netPrioritySwitch == "WiFi")
                    {
                        Setting.m_netPrioritySwitch = 1;
                    }
                    else if (netPrioritySwitch == "HotSpot")
                    {
                        Setting.m_netPrioritySwitch = 2;
                    }
                }
            }

            if (hAVKey.GetValue("AttendeePreview") != null)
            {
                Setting.m_attendeePreview = Convert.ToInt32(hAVKey.GetValue("AttendeePreview"));
            }
            if (hAVKey.GetValue("OverwriteEnable") != null)
            {
                Setting.OverwriteEnable = Convert.ToBoolean(hAVKey.GetValue("OverwriteEnable"));
            }
            // No presence checks here: a missing "SoftisEnable" reads as false, and a missing SSID
            // or password reads as an empty string.
            Setting.m_SoftAP_isenable = Convert.ToBoolean(hAVKey.GetValue("SoftisEnable"));
            Setting.m_SoftAP_SSID = Convert.ToString(hAVKey.GetValue("SoftAPSSID"));
            Setting.m_SoftAP_PWD = Convert.ToString(hAVKey.GetValue("SoftAPPWD"));
            if (hAVKey.GetValue("HardwareDecodeEnable") != null)
            {
                Setting.m_bHardwareDecodeEnable = Convert.ToBoolean(hAVKey.GetValue("HardwareDecodeEnable"));
            }
            if (hAVKey.GetValue("AirViewEnable") != null)
            {
                Setting.m_bAirViewEnable = Convert.ToBoolean(hAVKey.GetValue("AirViewEnable"));
            }
            return true;
        }

        /// <summary>
        /// Returns false without writing anything when the key path cannot be opened for writing,
        /// for example before LoadSetting has created it. Otherwise it returns true. Which branch
        /// runs depends on the AutoSave property, not on what the registry currently holds.
        /// </summary>
        public static bool SaveSetting(AppSetting Setting)
        {
            RegistryKey hAVKey = Registry.CurrentUser.OpenSubKey(Setting.m_RegKey, true);
            if (hAVKey == null)
            {
                return false;
            }

            // With AutoSave off, the listed values are removed so that a later LoadSetting cannot
            // pick up stale settings. Values outside this list, such as "SoftisEnable",
            // "SoftAPSSID", "SoftAPPWD", "AirViewEnable" and "AutoScaleDown", remain in the key.
            if (Setting.AutoSave == false)
            {
                // Names are captured once before any deletion. Each DeleteValue is guarded by this
                // list because DeleteValue throws when the named value does not exist.
                string[] names = hAVKey.GetValueNames();
                if (names.Contains("AutoAdj"))
                {
                    hAVKey.DeleteValue("AutoAdj");
                }
                if (names.Contains("DisableAero"))
                {
                    hAVKey.DeleteValue("DisableAero");
                }
                if (names.Contains("EnableHWEncoder"))
                {
                    hAVKey.DeleteValue("EnableHWEncoder");
                }
                if (names.Contains("HWEncIdx"))
                {
                    hAVKey.DeleteValue("HWEncIdx");
                }
                if (names.Contains("FPSConstraint"))
                {
                    hAVKey.DeleteValue("FPSConstraint");
                }
                if (names.Contains("EO_BitRate"))
                {
                    hAVKey.DeleteValue("EO_BitRate");
                }
                if (names.Contains("EO_Profile"))
                {
                    hAVKey.DeleteValue("EO_Profile");
                }
                if (names.Contains("DisableOverlayBlending"))
                {
                    hAVKey.DeleteValue("DisableOverlayBlending");
                }
                if (names.Contains("AspectRatio"))
                {
                    hAVKey.DeleteValue("AspectRatio");
                }
                if (names.Contains("AutoRatio"))
                {
                    hAVKey.DeleteValue("AutoRatio");
                }
                if (names.Contains("USBBackChannel"))
                {
                    hAVKey.DeleteValue("USBBackChannel");
                }

                if (names.Contains("RemoteCursor"))
                {
                    hAVKey.DeleteValue("RemoteCursor");
                }
                if (names.Contains("FileShareEnable"))
                {
                    hAVKey.DeleteValue("FileShareEnable");
                }
                if (names.Contains("FileSharePinCode"))
                {
                    hAVKey.DeleteValue("FileSharePinCode");
                }
                if (names.Contains("FileShareRootPath"))
                {
                    hAVKey.DeleteValue("FileShareRootPath");
                }
                if (names.Contains("Language"))
                {
                    hAVKey.DeleteValue("Language");
                }
                if (names.Contains("ServerName"))
                {
                    hAVKey.DeleteValue("ServerName");
                }
                if (names.Contains("ConnectingName"))
                {
                    hAVKey.DeleteValue("ConnectingName");
                }

                if (names.Contains("ConnectingNameSwitch"))
                {
                    hAVKey.DeleteValue("ConnectingNameSwitch");
                }

                if (names.Contains("LoginCode"))
                {
                    hAVKey.DeleteValue("LoginCode");
                }
                if (names.Contains("LoginSwitch"))
                {
                    hAVKey.DeleteValue("LoginSwitch");
                }
                if (names.Contains("NetPrioritySwitch"))
                {
                    hAVKey.DeleteValue("NetPrioritySwitch");
                }
                if (names.Contains("AttendeePreview"))
                {
                    hAVKey.DeleteValue("AttendeePreview");
                }

                if (names.Contains("OverwriteEnable"))
                {
                    hAVKey.DeleteValue("OverwriteEnable");
                }
                if (names.Contains("HardwareDecodeEnable"))
                {
                    hAVKey.DeleteValue("HardwareDecodeEnable");
                }
            }
            else
            {
                // SetValue picks the registry type from the object: ints are stored as DWORDs and
                // bools as the strings "True" or "False". LoadSetting reads both back through
                // Convert.
                hAVKey.SetValue("AspectRatio", Setting.m_AspectRation);
                hAVKey.SetValue("AutoRatio", Setting.m_bAutoRatio);
                hAVKey.SetValue("AutoAdj", Setting.m_bAutoAdj);

                hAVKey.SetValue("OverwriteEnable", Setting.m_bOverwriteEnable);

                hAVKey.SetValue("DisableAero", Setting.m_bDisableAero);
                hAVKey.SetValue("EnableHWEncoder", Setting.m_bEnableHWEncoder);
                hAVKey.SetValue("HWEncIdx", Setting.m_iHWEncIdx);
                hAVKey.SetValue("FPSConstraint", Setting.m_iFPSConstraint);
                hAVKey.SetValue("EO_BitRate", Setting.m_iEO_BitRate);
                hAVKey.SetValue("EO_Profile", Setting.m_iEO_ProfileIdx);
                hAVKey.SetValue("DisableOverlayBlending", Setting.m_bDisableOverlayBlending);
                hAVKey.SetValue("USBBackChannel", Setting.m_bUSBBackChannelEnable);

                hAVKey.SetValue("RemoteCursor", Setting.m_bRemoteCursorEnable);

                hAVKey.SetValue("FileShareEnable", Setting.m_bFileShareEnable);
                hAVKey.SetValue("FileSharePinCode", Setting.m_FileSharePinCode);
                hAVKey.SetValue("FileShareRootPath", Setting.m_FileShareRootPath);
                hAVKey.SetValue("HardwareDecodeEnable", Setting.m_bHardwareDecodeEnable);
                hAVKey.SetValue("AirViewEnable", Setting.m_bAirViewEnable);
                hAVKey.SetValue("AutoScaleDown", Setting.m_bAutoScaleDown);

                hAVKey.SetValue("ServerName", Setting.m_serverName);
                hAVKey.SetValue("LoginCode", Setting.m_loginCode);
                hAVKey.SetValue("ConnectingName", Setting.m_ConnectingName);
                hAVKey.SetValue("ConnectingNameSwitch", Setting.m_ConnectingNameSwitch);
                hAVKey.SetValue("LoginSwitch", Setting.m_codeSwitch);
                hAVKey.SetValue("NetPrioritySwitch", Setting.m_netPrioritySwitch);
                hAVKey.SetValue("AttendeePreview", Setting.m_attendeePreview);
                hAVKey.SetValue("OverwriteEnable", Setting.m_bOverwriteEnable);

                hAVKey.SetValue("SoftisEnable", Setting.m_SoftAP_isenable);
                // The SSID and password are written only when the soft AP is enabled and both are
                // non-null. Otherwise any previously stored SSID and password stay as they were.
                if (Setting.m_SoftAP_isenable == true && Setting.m_SoftAP_SSID != null && Setting.m_SoftAP_PWD != null)
                {
                    hAVKey.SetValue("SoftAPSSID", Setting.m_SoftAP_SSID);
                    hAVKey.SetValue("SoftAPPWD", Setting.m_SoftAP_PWD);
                }

            }
            // Written in both branches and last, so the next LoadSetting knows whether to apply
            // the other values or stop after reading this flag.
            hAVKey.SetValue("AutoSave", Setting.m_bAutoSave);
            return true;
        }

        /// <summary>
        /// Assigns fixed defaults to most fields, but not to all. m_ResolutionIndex,
        /// m_ResolutionType, AllowAirplay and its variants, AllowRTSP, AllowTxPairing, the soft AP
        /// fields, m_Company, m_Product, m_FontFamily and m_InformWallVideoRender keep their
        /// current values. Assignments through properties can raise change events on an instance
        /// that already has subscribers, while direct field assignments cannot.
        /// </summary>
        public static void Reset2Default(AppSetting Setting)
        {
            Setting.AutoRatio = true;
            Setting.AspectRatio = 0;
            // The value is set false here and true further down, so the result is true. With a
            // subscriber attached and a previous value of true, OverwriteEnableChanged fires
            // twice: true to false, then false to true.
            Setting.OverwriteEnable = false;
            Setting.MaxConcurrentPresenter = 1;
            // m_bAutoSave and m_bAutoAdj are set through their fields, so AutoSaveChanged and
            // AutoAdjChanged do not fire even when the value flips from true to false.
            Setting.m_bAutoSave = false;
            Setting.m_bAutoAdj = false;
            Setting.m_bDisableAero = false;
            Setting.m_iHWEncIdx = 0;
            Setting.m_bEnableHWEncoder = false;
            Setting.m_iFPSConstraint = 35;
            Setting.m_iEO_ProfileIdx = 0;
            Setting.m_iEO_BitRate = -1;
            Setting.m_bDisableOverlayBlending = false;
            Setting.m_bUSBBackChannelEnable = false;
            Setting.m_bRemoteCursorEnable = false;
            Setting.m_bFileShareEnable = false;
            Setting.m_FileSharePinCode = "";
            Setting.m_FileShareRootPath = "";
            Setting.m_bAutoScaleDown = false;
            Setting.m_iProfileIdx = 0;
            Setting.m_iPresetIdx = 0;
            Setting.m_iTuneIdx = 0;
            Setting.m_iModeIdx = 0;
            Setting.m_iBitRate = -1;
            Setting.m_iQP = -1;
            Setting.m_fIpratio = -1;
            Setting.m_fPbratio = -1;
            Setting.m_iVBVMaxRate = -1;
            Setting.m_iVBVBufferSize = -1;
            Setting.m_fCRF = -1;
            Setting.m_iIntraRefresh = -1;
            Setting.m_iDeblocking = -1;
            Setting.m_iThreadNum = -1;
            Setting.m_iUseSlicedThreadIdx = 0;
            Setting.strAdmPwd = "";
            Setting.m_strUpdateUrl = string.Empty;
            // Queries the host name again, so a name loaded from the registry is replaced by the
            // machine's current host name.
            Setting.m_serverName = System.Net.Dns.GetHostName();
            Setting.m_loginCode = string.Empty;
            Setting.m_ConnectingName = string.Empty;
            Setting.m_ConnectingNameSwitch = 1;
            Setting.m_codeSwitch = 2;
            Setting.m_netPrioritySwitch = 1;
            Setting.OverwriteEnable = true;
            Setting.m_attendeePreview = 3;
            Setting.m_bHardwareDecodeEnable = false;
            Setting.m_bAirViewEnable = true;
            Setting.AllowBackchannelWhenMultiView = false;
            // Goes through the property, so NetworkPairingModeChanged fires with the old mode and
            // 0 if the mode was not already 0.
            Setting.NetworkPairingMode = 0;
        }

        /// <summary>
        /// Changing this redirects where SaveSetting writes. LoadSetting ignores any value set here
        /// and replaces it with its own fixed path.
        /// </summary>
        public string RegistryKey
        {
            get
            {
                return m_RegKey;
            }
            set
            {
                m_RegKey = value;
            }
        }


        /// <summary>
        /// The early return means assigning the current value raises no event. For example, setting
        /// 2 when the index is already 2 does nothing, while setting 3 stores 3 first and then
        /// calls handlers with (this, 2, 3).
        /// </summary>
        public int ResolutionIndex
        {
            get
            {
                return m_ResolutionIndex;
            }
            set
            {
                if (m_ResolutionIndex == value)
                {
                    return;
                }

                int oldvalue = m_ResolutionIndex;
                m_ResolutionIndex = value;

                if (m_ResolutionIndexChanged != null)
                {
                    m_ResolutionIndexChanged(this, oldvalue, value);
                }
            }
        }
        /// <summary>
        /// The lock covers only adding and removing handlers. Handlers run on the thread that
        /// assigns the property, after the new value is stored.
        /// </summary>
        public event ResolutionIndexChangedEventHandler ResolutionIndexChanged
        {
            add
            {
                lock (this)
                {
                    m_ResolutionIndexChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    m_ResolutionIndexChanged -= value;
                }
            }
        }


        /// <summary>
        /// Takes any int; the kResolutionType values 0 and 1 are not enforced. Same change-only
        /// event rule as ResolutionIndex.
        /// </summary>
        public int ResolutionType
        {
            get
            {
                return m_ResolutionType;
            }
            set
            {
                if (m_ResolutionType == value)
                {
                    return;
                }

                int oldvalue = m_ResolutionType;
                m_ResolutionType = value;

                if (m_ResolutionTypeChanged != null)
                {
                    m_ResolutionTypeChanged(this, oldvalue, value);
                }
            }
        }
        public event ResolutionTypeChangedEventHandler ResolutionTypeChanged
        {
            add
            {
                lock (this)
                {
                    m_ResolutionTypeChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    m_ResolutionTypeChanged -= value;
                }
            }
        }

        /// <summary>
        /// The getter and setter use m_AspectRation. Reset2Default sets this to 0, and LoadSetting
        /// assigns it from the registry only when AutoSave is on, where a missing value also gives
        /// 0.
        /// </summary>
        public int AspectRatio
        {
            get
            {
                return m_AspectRation;
            }
            set
            {
                if (m_AspectRation == value)
                {
                    return;
                }

                int oldvalue = m_AspectRation;
                m_AspectRation = value;

                if (m_AspectRatioChanged != null)
                {
                    m_AspectRatioChanged(this, oldvalue, value);
                }
            }
        }
        public event AspectRatioChangedEventHandler AspectRatioChanged
        {
            add
            {
                lock (this)
                {
                    m_AspectRatioChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    m_AspectRatioChanged -= value;
                }
            }
        }

        /// <summary>
        /// Defaults to true in both the initializer and Reset2Default. A registry load with
        /// AutoSave on replaces it, and a missing "AutoRatio" value gives false.
        /// </summary>
        public bool AutoRatio
        {
            set
            {
                if (m_bAutoRatio == value)
                {
                    return;
                }

                bool oldvalue = m_bAutoRatio;
                m_bAutoRatio = value;

                if (m_AutoRatioChanged != null)
                {
                    m_AutoRatioChanged(this, oldvalue, value);
                }
            }
            get
            {
                return m_bAutoRatio;
            }
        }

        public event AutoRatioChangedEventHandler AutoRatioChanged
        {
            add
            {
                lock (this)
                {
                    m_AutoRatioChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    m_AutoRatioChanged -= value;
                }
            }
        }

        /// <summary>
        /// LoadSetting can assign this twice, once from the ini preset and again from the registry,
        /// so AutoAdjChanged may fire for each step that changes the value.
        /// </summary>
        public bool AutoAdj
        {
            set
            {
                if (m_bAutoAdj == value)
                {
                    return;
                }

                bool oldvalue = m_bAutoAdj;
                m_bAutoAdj = value;

                if (m_AutoAdjChanged != null)
                {
                    m_AutoAdjChanged(this, oldvalue, value);
                }
            }
            get
            {
                return m_bAutoAdj;
            }
        }

        public event AutoAdjChangedEventHandler AutoAdjChanged
        {
            add
            {
                lock (this)
                {
                    m_AutoAdjChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    m_AutoAdjChanged -= value;
                }
            }
        }

        /// <summary>
        /// Decides which branch SaveSetting takes and is itself always written by SaveSetting.
        /// Turning it off and then saving deletes most stored values from the key.
        /// </summary>
        public bool AutoSave
        {
            set
            {
                if (m_bAutoSave == value)
                {
                    return;
                }

                bool oldvalue = m_bAutoSave;
                m_bAutoSave = value;

                if (m_AutoSaveChanged != null)
                {
                    m_AutoSaveChanged(this, oldvalue, value);
                }
            }
            get
            {
                return m_bAutoSave;
            }
        }

        public event AutoSaveChangedEventHandler AutoSaveChanged
        {
            add
            {
                lock (this)
                {
                    m_AutoSaveChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    m_AutoSaveChanged -= value;
                }
            }
        }

        /// <summary>
        /// Fires NetworkPairingModeChanged only on a real change. LoadSetting bypasses this setter
        /// by writing the field directly.
        /// </summary>
        public int NetworkPairingMode
        {
            get
            {
                return m_bNetworkPairingMode;
            }
            set
            {
                if (m_bNetworkPairingMode == value)
                {
                    return;
                }

                int oldvalue = m_bNetworkPairingMode;
                m_bNetworkPairingMode = value;

                if (m_NetworkPairingModeChanged != null)
                {
                    m_NetworkPairingModeChanged(this, oldvalue, value);
                }
            }
        }

        public event NetworkPairingModeChangedEventHandler NetworkPairingModeChanged
        {
            add
            {
                lock (this)
                {
                    m_NetworkPairingModeChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    m_NetworkPairingModeChanged -= value;
                }
            }
        }

        /// <summary>
        /// LoadSetting can change this several times in one call: once from the ini preset,
        /// possibly forced to true on first run, and once more from the registry. Each real change
        /// raises OverwriteEnableChanged.
        /// </summary>
        public bool OverwriteEnable
        {
            get
            {
                return m_bOverwriteEnable;
            }
            set
            {
                if (m_bOverwriteEnable == value)
                {
                    return;
                }

                bool oldValue = m_bOverwriteEnable;
                m_bOverwriteEnable = value;
                if (m_OverwriteEnableChanged != null)
                {
                    m_OverwriteEnableChanged(this, oldValue, value);
                }
            }
        }

        public event OverwriteEnableChangedEventHandler OverwriteEnableChanged
        {
            add
            {
                lock (this)
                {
                    m_OverwriteEnableChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    m_OverwriteEnableChanged -= value;
                }
            }
        }

        /// <summary>
        /// Defaults to 1. LoadSetting takes it from the ini presets only and never from the
        /// registry, and SaveSetting does not store it.
        /// </summary>
        public int MaxConcurrentPresenter
        {
            get
            {
                return m_MaxConcurrentPresenter;
            }
            set
            {
                if (m_MaxConcurrentPresenter == value)
                {
                    return;
                }

                int oldvalue = m_MaxConcurrentPresenter;
                m_MaxConcurrentPresenter = value;

                if (m_MaxConcurrentPresenterChanged != null)
                {
                    m_MaxConcurrentPresenterChanged(this, oldvalue, value);
                }
            }
        }

        public event MaxConcurrentPresenterChangedEventHandler MaxConcurrentPresenterChanged
        {
            add
            {
                lock (this)
                {
                    m_MaxConcurrentPresenterChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    m_MaxConcurrentPresenterChanged -= value;
                }
            }
        }

        /// <summary>
        /// This and the Allow properties below are plain wrappers with no change events. Only the
        /// ini presets set them in LoadSetting, and SaveSetting never stores them.
        /// </summary>
        public bool AllowBackchannelWhenMultiView
        {
            get
            {
                return m_AllowBackchannelWhenMultiView;
            }
            set
            {
                m_AllowBackchannelWhenMultiView = value;
            }
        }

        public bool AllowAirplay
        {
            get
            {
                return m_AllowAirplay;
            }
            set
            {
                m_AllowAirplay = value;
            }
        }

        public bool AllowAirplayPasscode
        {
            get
            {
                return m_AllowAirplayPasscode;
            }
            set
            {
                m_AllowAirplayPasscode = value;
            }
        }

        public bool AllowAirplayYoutube
        {
            get
            {
                return m_AllowAirplayYoutube;
            }
            set
            {
                m_AllowAirplayYoutube = value;
            }
        }

        public bool AllowRTSP
        {
            get
            {
                return m_AllowRTSP;
            }
            set
            {
                m_AllowRTSP = value;
            }
        }
        /// <summary>
        /// Like the other Allow flags, it is left unchanged by Reset2Default, so it keeps whatever
        /// value LoadSetting or a caller last assigned.
        /// </summary>
        public bool AllowTxPairing
        {
            get
            {
                return m_AllowTxPairing;
            }
            set
            {
                m_AllowTxPairing = value;
            }
        }
    }
}
