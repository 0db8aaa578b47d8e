/*
 * Gathers the Win32 interop declarations and shared helpers of a WPF client. User32Api picks the
 * 32-bit or 64-bit SetWindowLong entry point by pointer size, and turns a zero result paired with
 * a nonzero last error into a Win32Exception. Utility's static constructor runs before any of its
 * members are used: it creates the settings folder, deletes the previous UI log and loads the
 * default settings. OutputDebugMessage then writes every message to the debugger, the console and
 * that same log file. Other members convert structs to bytes and back, encrypt strings, start
 * external tools and pass routing or adapter commands to a helper service broker on background
 * threads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Security.Cryptography;

using TalviVel;
using static TalviVel.Wlan;

namespace TalviVel
{
    /// <summary>
    /// Holds the extended window style values and a SetWindowLong wrapper that works in both 32-bit
    /// and 64-bit processes; the enum values are what callers pass as nIndex and dwNewLong.
    /// </summary>
    static public class User32Api
    {
        /// <summary>
        /// The values are single bits, so they can be combined: 0x80 | 0x20 = 0xA0 sets both styles
        /// in one dwNewLong.
        /// </summary>
        [Flags]
        public enum ExtendedWindowStyles
        {
            WS_EX_TOOLWINDOW = 0x00000080,
            WS_EX_TRANSPARENT = 0x00000020,
        }
        public enum GetWindowLongFields
        {
            /// <summary>
            /// The negative index -20 selects the extended style slot instead of a byte offset into
            /// the window's extra memory.
            /// </summary>
            GWL_EXSTYLE = -20,
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// Returns the field's previous value. Zero counts as a failure only when the last Win32
        /// error is also nonzero, because zero can be a real previous value.
        /// </summary>
        public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            int error = 0;
            IntPtr result = IntPtr.Zero;
            // Win32 SetWindowLong doesn't clear error on success
            SetLastError(0);

            // A pointer size of 4 means a 32-bit process, where user32 exports only SetWindowLong;
            // 64-bit processes must call SetWindowLongPtr.
            if (IntPtr.Size == 4)
            {
                // use SetWindowLong
                int tempResult = IntSetWindowLong(hWnd, nIndex, IntPtrToInt32(dwNewLong));
                // The error is read straight after the call, before any other interop call can
                // overwrite it; this works only because the import sets SetLastError = true.
                error = Marshal.GetLastWin32Error();
                result = new IntPtr(tempResult);
            }
            else
            {
                // use SetWindowLongPtr
                result = IntSetWindowLongPtr(hWnd, nIndex, dwNewLong);
                error = Marshal.GetLastWin32Error();
            }

            // For example, a previous value of 0 with error 0 returns IntPtr.Zero without
            // throwing, while 0 with error 5 throws Win32Exception(5).
            if ((result == IntPtr.Zero) && (error != 0))
            {
                throw new System.ComponentModel.Win32Exception(error);
            }

            return result;
        }

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
        private static extern IntPtr
            IntSetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong", SetLastError = true)]
        private static extern Int32 IntSetWindowLong(IntPtr hWnd, int nIndex, Int32 dwNewLong);

        /// <summary>
        /// Unchecked truncation keeps the low 32 bits: 0x1_0000_0080 becomes 0x80 instead of
        /// throwing OverflowException.
        /// </summary>
        private static int IntPtrToInt32(IntPtr intPtr)
        {
            return unchecked((int)intPtr.ToInt64());
        }

        [DllImport("kernel32.dll", EntryPoint = "SetLastError")]
        public static extern void SetLastError(int dwErrorCode);
    }
}

namespace DraveRia
{
    /// <summary>
    /// Pairs an image, a display name, an eDataType, an untyped payload and its ImageButton; the
    /// constructor sets all five properties.
    /// </summary>
    public class ImgItem
    {
        public ImgItem(Image icon, string name, Utility.eDataType type, object value, ImageButton img)
        {
            this.ImgIcon = icon;
            this.ItemName = name;
            this.ItemType = type;
            this.ItemData = value;
            this.ImgButton = img;
        }

        public Image ImgIcon {get; set;}
        public string ItemName { get; set; }
        public Utility.eDataType ItemType { get; set; }
        public object ItemData { get; set; }
        public ImageButton ImgButton { get; set; }
    }

	/// <summary>
	/// Static only in practice: every member is static, and the static constructor runs once,
	/// before the first member is used, setting up the folder, log and settings.
	/// </summary>
	public class Utility
	{
		#region USB Detect Parameter Define

		/// <summary>
		/// WM_DEVICECHANGE carries device arrival and removal in wParam as one of the DBT_ codes;
		/// with DBT_DEVTYP_VOLUME, lParam points to a DEV_BROADCAST_VOLUME.
		/// </summary>
		public const int WM_DEVICECHANGE = 0x219;
		public const int WM_CLOSE = 0x0010;
        /// <summary>
        /// Both values lie above WM_USER (0x0400), the range Win32 leaves for application-defined
        /// window messages.
        /// </summary>
        public const int WM_RECALL_NSS = 0x2001;
        public const int WM_REFRESH_PAIRING_SETTING = 0x1228;
        public const int DBT_DEVICEARRIVAL = 0x8000;
		public const int DBT_DEVICEQUERYREMOVE = 0x8001;
		public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
		public const int DBT_DEVTYP_VOLUME = 0x00000002;
		/// <summary>
		/// Hook id 13 passed to SetWindowsHookEx installs a low-level keyboard hook whose callback
		/// matches LowLevelKeyboardProcDelegate.
		/// </summary>
		public const int WH_KEYBOARD_LL = 13;

		//Screen metrics and SetWindowPos constants
		const int SM_CXSCREEN = 0;
		const int SM_CYSCREEN = 1;
		const int SWP_SHOWWINDOW = 0x0040;

		/// <summary>
		/// Set by the static constructor to the default application settings.
		/// </summary>
		private static NSSModel.AppSetting m_Setting = null;
		/// <summary>
		/// Encrypt and Decrypt turn these strings into bytes with UTF-8; DES needs each to yield
		/// exactly 8 bytes, or creating the transform throws.
		/// </summary>
		private static string m_EncryptKey = "KEY_HERE";
		private static string m_EncryptIv = "IV_HERE_";

        [StructLayout(LayoutKind.Sequential)]
		public struct SystemInfo
		{
			public Color clFontColor;
			public Color clFontColorHover;
		}

		/// <summary>
		/// Returns 0 when no top-level window matches; a null class name matches any window class.
		/// </summary>
		[DllImport("User32.dll")]
		public static extern int FindWindow(string lpClassName, string lpWindowName);

		
		/// <summary>
		/// Synchronous: the call does not return until the target window procedure has handled the
		/// message, unlike PostMessage, which only queues it.
		/// </summary>
		[DllImport("User32.dll")]
		public static extern int SendMessage(int hWnd, // handle to destination window 
			int Msg, // message 
			int wParam, // first message parameter 
			int lParam // second message parameter 
		);
		
		/// <summary>
		/// SetWindowPos, used by SetWinFullScreen; IntPtr.Zero as hwndInsertAfter is HWND_TOP.
		/// </summary>
		[DllImport("User32.dll")]
		public static extern void SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

		[DllImport("User32.dll")]
		public static extern int GetSystemMetrics(int which);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool PostMessage(int hWnd, uint Msg, int wParam, int lParam);

        #endregion

        /// <summary>
        /// Sends the text to an attached debugger; without one, nothing is shown.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "OutputDebugString", SetLastError = true, CharSet = CharSet.Auto)]
        static extern void OutputDebugString(char[] Text);

        #region Keyboard Hook Function

        /// <summary>
        /// Supplies the module handle passed as hInstance to SetWindowsHookEx.
        /// </summary>
        [DllImport("kernel32")]
        public static extern IntPtr GetModuleHandle(string lpModuleName);

        /// <summary>
        /// Returns the hook handle, or 0 on failure. The delegate passed in must stay referenced
        /// while the hook is installed, or the garbage collector can reclaim it while native code
        /// still calls it.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetWindowsHookEx(int idHook, LowLevelKeyboardProcDelegate lpfn,
                                  IntPtr hInstance, int threadId);

        [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true,
         CallingConvention = CallingConvention.StdCall)]
        public static extern bool UnhookWindowsHookEx(int idHook);

        /// <summary>
        /// A hook procedure calls this to pass the event on to the next hook in the chain.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true,
        CallingConvention = CallingConvention.StdCall)]
        public static extern int CallNextHookEx(int idHook, int nCode,
                                           IntPtr wParam, ref KBDLLHOOKSTRUCT lParam);

        //Low level keyboard define
        public struct KBDLLHOOKSTRUCT
        {
            public int vkCode;
            public int scanCode;
            public int flags;
            public int time;
            public int dwExtraInfo;
        }

        /// <summary>
        /// nCode says whether the event should be processed, wParam holds the keyboard message id,
        /// and lParam is the key data.
        /// </summary>
        public delegate int LowLevelKeyboardProcDelegate(int nCode, IntPtr wParam, ref KBDLLHOOKSTRUCT lParam);

        #endregion

        #region WinSparkle module

        /// <summary>
        /// WinSparkle update checks: the set_* configuration calls belong before win_sparkle_init,
        /// and win_sparkle_cleanup at shutdown.
        /// </summary>
        [DllImport("WinSparkle.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void win_sparkle_init();

        [DllImport("WinSparkle.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void win_sparkle_cleanup();

        /// <summary>
        /// The URL and registry path are marshalled as ANSI strings, while
        /// win_sparkle_set_app_details takes wide strings, hence CharSet.Unicode there.
        /// </summary>
        [DllImport("WinSparkle.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern void win_sparkle_set_appcast_url(string url);
	
    	[DllImport("WinSparkle.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		public static extern void win_sparkle_set_app_details(string company_name, string app_name, string app_version);
	
    	[DllImport("WinSparkle.dll", CallingConvention = CallingConvention.Cdecl, CharSet =CharSet.Ansi)]
		public static extern void win_sparkle_set_registry_path(string path);

		[DllImport("WinSparkle.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void win_sparkle_check_update_with_ui();

		#endregion WinSparkle module

		/// <summary>
		/// Changes the directory searched for DLLs loaded later; DllImport targets load on their
		/// first call, so the order matters.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool SetDllDirectory(string lpPathName);

		/// <summary>
		/// If anything here throws, every later use of Utility fails with
		/// TypeInitializationException. File.Delete does not throw for a missing file, and the
		/// folder it is in was just created.
		/// </summary>
		static Utility()
		{
			if (!Directory.Exists(InitWindow.SettingFolder))
			{
				Directory.CreateDirectory(InitWindow.SettingFolder);
			}

			String strLogFile = InitWindow.SettingFolder + "PMPlayer_UI.log";
			File.Delete(strLogFile);

			m_Setting = NSSModel.AppSetting.GetDefaultSetting();
		}

		/// <summary>
		/// Covers the primary screen from (0,0): on a 1920x1080 primary display, the window becomes
		/// 1920x1080 and SWP_SHOWWINDOW also makes it visible.
		/// </summary>
		public static void SetWinFullScreen(IntPtr hwnd)
		{
			int cx = GetSystemMetrics(SM_CXSCREEN);
			int cy = GetSystemMetrics(SM_CYSCREEN);
			SetWindowPos(hwnd, IntPtr.Zero, 0, 0, cx, cy, SWP_SHOWWINDOW);
		}

        /// <summary>
        /// StackFrame(1) is the caller's frame, so the log names the calling class and method.
        /// string.Format throws if the format refers to more arguments than are given. A call from
        /// Foo.Bar with ("x={0}", 5) yields "[NSS] [time] Foo:Bar, x=5".
        /// </summary>
        public static void OutputDebugMessage(string sFotmat, params object[] objects)
        {
            StackFrame oCurrentCallFrame = new StackFrame(1, true);
            string strCurrentMethodName = oCurrentCallFrame.GetMethod().Name;
            string strCurrentClassName = oCurrentCallFrame.GetMethod().DeclaringType.Name;
            string sDebugMsg = string.Format(sFotmat, objects);

            // Constructors are named ".ctor" or ".cctor", so a call from Foo's constructor is
            // logged as "Foo:Foo".
            if (strCurrentMethodName.StartsWith("."))
            {
                strCurrentMethodName = strCurrentClassName;
            }

            // "hh" is a 12-hour clock without AM/PM, so morning and evening entries show the same
            // hour.
            sDebugMsg = "[NSS] [" + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss") + "] " + strCurrentClassName + ":" + strCurrentMethodName + ", " + sDebugMsg;

            OutputDebugString(sDebugMsg.ToCharArray());
            Console.WriteLine(sDebugMsg.ToCharArray());

            OutputDebugMessageFile(sDebugMsg);
        }
        /// <summary>
        /// Opens the log in append mode on each call; WriteLine plus the extra "\n" leaves a blank
        /// line between entries. Write failures, such as a locked file, go only to the debugger, so
        /// logging does not throw to the caller.
        /// </summary>
        public static void OutputDebugMessageFile(string sDebugMsg)
        {
            String strLogFile = InitWindow.SettingFolder + "PMPlayer_UI.log";
            try
            {
                StreamWriter swOut = new StreamWriter(strLogFile, true, System.Text.Encoding.UTF8);
                swOut.WriteLine(sDebugMsg + "\n");
                swOut.Close();
            }
            catch (Exception ex)
            {
                OutputDebugString(ex.Message.ToCharArray());
            }
        }

        /// <summary>
        /// An empty, null or non-numeric index returns false before any process starts. True means
        /// route.exe was launched, not that it succeeded: its exit code is never checked, and it is
        /// not waited for. "12" yields arguments ending in "if 12".
        /// </summary>
        public static bool RoutingSet(string sIndex)
        {
            if (sIndex == string.Empty)
            {
                return false;
            }

            int nIndex;
            if (!int.TryParse(sIndex, out nIndex))
            {
                return false;
            }

            OutputDebugMessage("In");

            try
            {
                string cmd = Environment.SystemDirectory + "\\route.exe";
                ProcessStartInfo info = new ProcessStartInfo()
                {
                    FileName = cmd,
                    Arguments = "change 0.0.0.0 mask 0.0.0.0 192.168.59.254 metric 999 if " + nIndex,
                    WindowStyle = ProcessWindowStyle.Hidden,
                };
                Process.Start(info);
            }
            catch (Exception ex)
            {
                string strErrMsg = ex.Message;

                OutputDebugMessage("Index {0}, Error: {1}", sIndex, strErrMsg);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Flushes pending dispatcher work synchronously. The Background-priority callback runs
        /// only after queued higher-priority work, including layout and render, and then clears
        /// Continue so that PushFrame returns. It must run on a thread that has a dispatcher.
        /// </summary>
        public static void UiRedraw()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate(object parameter)
            {
                frame.Continue = false;
                return null;
            }), null);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Sequential layout with the default ANSI character set: two 4-byte ints and a 64-byte
        /// inline string make 72 bytes. The 64 includes the terminator, so at most 63 characters of
        /// sMemo survive marshalling.
        /// </summary>
        public struct DongleInfo
        {
            public int nRole;
            public int nAction;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string sMemo;

            public byte[] ToByteArray()
            {
                byte[] arr = null;
                IntPtr ptr = IntPtr.Zero;
                try
                {
                    short size = (short)Marshal.SizeOf(this);
                    arr = new byte[size];
                    ptr = Marshal.AllocHGlobal(size);
                    Marshal.StructureToPtr(this, ptr, true);
                    Marshal.Copy(ptr, arr, 0, size);
                }
                catch (Exception ex)
                {
                    Utility.OutputDebugMessage(ex.Message);
                }
                finally
                {
                    // FreeHGlobal does nothing for IntPtr.Zero, so this also works when allocation
                    // never happened.
                    Marshal.FreeHGlobal(ptr);
                }
                return arr;
            }
        }

        /// <summary>
        /// Reads only the first 72 bytes and ignores any extra ones; an array shorter than that
        /// makes Marshal.Copy throw.
        /// </summary>
        public static DongleInfo ToDongleInfo(byte[] arr)
        {
            DongleInfo di = new DongleInfo();
            int size = Marshal.SizeOf(di);
            IntPtr intPtr = Marshal.AllocHGlobal(size);
            Marshal.Copy(arr, 0, intPtr, size);
            di = (DongleInfo)Marshal.PtrToStructure(intPtr, di.GetType());
            Marshal.FreeHGlobal(intPtr);
            return di;
        }

        /// <summary>
        /// Writes each UTF-16 code as at least two lowercase hex digits: "AB" gives "4142". Codes
        /// above 0xFF give more digits ('€' gives "20ac"), so widths per character can vary. An
        /// empty string gives "".
        /// </summary>
        public static string ConvertToHex(string asciiString)
        {
            string sHex = "";
            foreach (char cChar in asciiString)
            {
                int nValue = cChar;
                sHex += string.Format("{0:x2}", System.Convert.ToUInt32(nValue.ToString()));
            }
            return sHex;
        }

        /// <summary>
        /// The values are not in declaration order: the number 2 maps to ClientD and 4 to ClientB,
        /// and None is -1.
        /// </summary>
        public enum eRole
        {
            None = -1,
            ClientA = 1,
            ClientB = 4,
            ClientC = 3,
            ClientD = 2,
            Host = 5,
            Ring = 6
        }

        #region Nested class

        // This nested class works as temp store to record each user configuration when load multiple profiles.
        public class ProfileData
        {
            public string sConfigPath;
            public Utility.eScreenShareMode essmMode;
            public bool bCopyFile;
            
            public bool bCheckLabel;
            public string sLabelName;
            public bool bUsbVidPid;
            public string sUsbVid;
            public string sUsbPid;
            public bool bWifiVidPid;
            public string sWifiVid;
            public string sWifiPid;
            public string sMac;
            public string sUpdateUrl;
        }

        // This nested class holds a drive together with its profile and activation state
        public class DrivesPool
        {
            public Utility.ProfileData pdData;
            public string sDriveName;
            public bool bActivation;
            public DrivesPool(Utility.ProfileData data, string name, bool activation)
            {
                pdData = data;
                sDriveName = name;
                bActivation = activation;
            }
        }

        // Volume information of a device change broadcast
        [StructLayout(LayoutKind.Sequential)]
        public struct DEV_BROADCAST_VOLUME
        {
            public int dbcv_size;
            public int dbcv_devicetype;
            public int dbcv_reserved;
            public int dbcv_unitmask;
        }

        /// <summary>
        /// Counts up from 0, so LED_OFF is 1 and LED_TWINKLE_OFF is 5.
        /// </summary>
        public enum eLedAction
        {
            LED_ON = 0,
            LED_OFF,
            LED_RING_ON,
            LED_RING_OFF,
            LED_TWINKLE_ON,
            LED_TWINKLE_OFF
        }

        /// <summary>
        /// ButtonPlay takes 3, so Button3 and Button4 are 4 and 5.
        /// </summary>
        public enum eDongleButton
        {
            Button1 = 1,
            Button2 = 2,
            ButtonPlay = 3,
            Button3 = 4,
            Button4 = 5,
        }

        /// <summary>
        /// listPairingRecords starts as an empty list and sInterfaceMac as an empty string, so a
        /// new instance has neither null.
        /// </summary>
        public class PairingSetting
        {
            public bool bEnable;
            public bool bAutoPlay;
            public List<PairingRecord> listPairingRecords = new List<PairingRecord>();
            public bool bUse5g;
            public WlanClient.WlanInterface niWlanInterface;
            public string sInterfaceMac = string.Empty;
        }

        public class PairingRecord
        {
            public string sPairingName { get; set; }
            public string sPairingRouterName { get; set; }
            public string sPairingRouterMac { get; set; }
            public string sPairingRouterWord { get; set; }
            public string sPairingNtvMac { get; set; }
            public string sLoginCode { get; set; }
        }

        /// <summary>
        /// The buffer is one byte long, so each receive into dataBuffer gets at most one byte.
        /// </summary>
        public class SocketPacket
        {
            public System.Net.Sockets.Socket m_currentSocket;
            public byte[] dataBuffer = new byte[1];
        }

        #endregion


        #region eScreenShareMode

        public enum eScreenShareMode
        {
            Normal = 0,
            Normal_MultiSaved = 1,
            PlugShare = 2,
            GoShare = 3,
            GoShare_MultiSaved = 4,
            ViewShare = 5,
        }

        /// <summary>
        /// The kind of entry an ImgItem stands for, stored in ItemType.
        /// </summary>
        public enum eDataType
        {
            Title = 0,
            Saved = 1,
            BelongingRecord = 2,
            ApStation = 3,
        }

		#endregion


        #region Common function

        /// <summary>
        /// Decodes only SSIDLength bytes, because the SSID array is fixed-size with padding; bytes
        /// above 0x7F become '?'.
        /// </summary>
        public static string Dot11Ssid2String(Dot11Ssid sSsid)
        {
            return Encoding.ASCII.GetString(sSsid.SSID, 0, (int)(sSsid.SSIDLength));
        }

		/// <summary>
		/// Turns the text into UTF-8 bytes, encrypts them with DES in its default CBC mode with
		/// PKCS7 padding, and encodes the result as Base64. A 5-byte input pads to one 8-byte block
		/// (12 Base64 characters); an 8-byte input gains a full padding block, giving 16 bytes (24
		/// characters).
		/// </summary>
		public static string Encrypt(string sString)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(sString);
			MemoryStream mstream = new MemoryStream();
			DESCryptoServiceProvider cryptic = new DESCryptoServiceProvider();
			CryptoStream cstream = new CryptoStream(mstream,
				cryptic.CreateEncryptor(Encoding.UTF8.GetBytes(m_EncryptKey), Encoding.UTF8.GetBytes(m_EncryptIv)), CryptoStreamMode.Write);
			cstream.Write(bytes, 0, bytes.Length);
			// The final padded block is written only here, so reading mstream earlier would lose
			// it.
			cstream.FlushFinalBlock();
			return System.Convert.ToBase64String(mstream.ToArray());
		}

		/// <summary>
		/// The reverse of Encrypt, so Decrypt(Encrypt(s)) == s. Invalid Base64 throws
		/// FormatException, and a wrong key or corrupted data usually throws CryptographicException
		/// at FlushFinalBlock.
		/// </summary>
		public static string Decrypt(string sString)
		{
			byte[] bytes = System.Convert.FromBase64String(sString);
			MemoryStream mstream = new MemoryStream();
			DESCryptoServiceProvider cryptic = new DESCryptoServiceProvider();
			CryptoStream cstream = new CryptoStream(mstream,
				cryptic.CreateDecryptor(Encoding.UTF8.GetBytes(m_EncryptKey), Encoding.UTF8.GetBytes(m_EncryptIv)), CryptoStreamMode.Write);
			cstream.Write(bytes, 0, bytes.Length);
			cstream.FlushFinalBlock();
			return Encoding.UTF8.GetString(mstream.ToArray());
		}

        /// <summary>
        /// Checks two paths relative to the start folder, in order, and launches the first one that
        /// exists. If neither exists, it logs and returns; launch errors are logged, not thrown.
        /// </summary>
        public static void ProcessPairingWizard()
        {
            OutputDebugMessage("In");
            try
            {
                string sPairingWizard = string.Empty;
                if (File.Exists(InitWindow.StartFolder + "..\\..\\WifiPairingWizard.exe"))
                {
                    sPairingWizard = InitWindow.StartFolder + "..\\..\\WifiPairingWizard.exe";
                }
                else if (File.Exists(InitWindow.StartFolder + "..\\Shortcut\\WifiPairingWizard.exe"))
                {
                    sPairingWizard = InitWindow.StartFolder + "..\\Shortcut\\WifiPairingWizard.exe";
                }

                if (string.IsNullOrEmpty(sPairingWizard))
                {
                    OutputDebugMessage("Empty path when execute WifiPairingWizard.exe");
                    return;
                }

                ProcessStartInfo info = new ProcessStartInfo()
                {
                    FileName = sPairingWizard,
                    WindowStyle = ProcessWindowStyle.Normal
                };

                Process.Start(info);
            }
            catch (Exception oEx)
            {
                OutputDebugMessage("Error: {0}", oEx.Message);
            }
        }

        #endregion

        #region Window and layout helpers

        /// <summary>
        /// Closes only the first top-level window titled "Warning", of any class, and waits for
        /// WM_CLOSE to be handled.
        /// </summary>
        public static void CloseWarningMessageBox()
        {
            int hwnd = FindWindow(null, "Warning");
            if (hwnd > 0)
            {
                SendMessage(hwnd, WM_CLOSE, 0, 0);
                OutputDebugMessage("Find warning message box");
            }
        }

		/// <summary>
		/// Finds the highest set bit by halving. For mask 16: pom goes 8→4→2→1→0, so cnt = 4 and
		/// the letter is 'E'. Masks 0 and 1 both give 'A', and bits 26 and above give '\0'.
		/// </summary>
		public static char DriveMaskToLetter(int mask)
		{
			char letter = '\0';
			const string drives = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

			int cnt = 0;
			int pom = mask / 2;
			while (pom != 0)
			{
				// feed the sequence
				pom = pom / 2;
				cnt++;
			}

			if (cnt < drives.Length)
				letter = drives[cnt];
			
			return letter;
		}
        
        /// <summary>
        /// An empty string gives a zero thickness. Commas gain a space, so "1,2,3,4" is parsed as
        /// "1, 2, 3, 4". The converter takes one, two or four values: "5" sets all sides, and
        /// "5,10" sets left and right to 5, top and bottom to 10.
        /// </summary>
        public static Thickness String2Thickness(string sString)
        {
            if (sString == "")
            {
                return new Thickness(0, 0, 0, 0);
            }

            sString = sString.Replace(",", ", ");

            ThicknessConverter tmpThicknessConverter = new ThicknessConverter();
            Thickness tmpThickness = (Thickness)tmpThicknessConverter.ConvertFromString(sString);

            return tmpThickness;
        }

        public static Thickness String2Thickness(string sString, double dRatio)
        {
            Thickness tmpThickness = String2Thickness(sString);
            tmpThickness = ThicknessAdjust(tmpThickness, dRatio);

            return tmpThickness;
        }

        /// <summary>
        /// Only shrinks: a ratio below 1 scales every side, so (10,20,10,20) at 0.5 becomes
        /// (5,10,5,10); at 1.5 it is returned unchanged. Thickness is a struct, so the caller's
        /// value is not modified.
        /// </summary>
        public static Thickness ThicknessAdjust(Thickness tThickness, double dRatio)
        {
            if (dRatio < 1)
            {
                tThickness.Left *= dRatio;
                tThickness.Right *= dRatio;
                tThickness.Top *= dRatio;
                tThickness.Bottom *= dRatio;
            }

            return tThickness;
        }

		/// <summary>
		/// Measures a single line with no wrap width, in device-independent units; the brush does
		/// not change the size.
		/// </summary>
		public static Size MeasureString(string sText, Typeface tTypeface, double dFontSize)
		{
			FormattedText formatted = new FormattedText(sText, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, tTypeface, dFontSize, System.Windows.Media.Brushes.Black);
			return new Size(formatted.Width, formatted.Height);
		}

        /// <summary>
        /// Index 0 returns at once. The work runs on a new thread, so the method returns before the
        /// command is issued. A missing broker ends silently, and a failed command is only logged.
        /// </summary>
        public static void SetRoutingTablebyHS(int sIndex, string gateway_ip, int metric)
        {
            if (sIndex == 0)
            {
                return;
            }

            ThreadStart thdSetRoutingByHS = new ThreadStart(delegate()
            {
                OutputDebugMessage("In");

                PeerMedia.HelperServiceBrokerManaged objHsBroker = PeerMedia.HelperServiceBrokerManaged.defaultHelperServiceBroker();
                if (objHsBroker == null)
                {
                    return;
                }

                Dictionary<string, object> inputParam = new Dictionary<string, object>();
                inputParam.Add("GatewayIP", gateway_ip);
                inputParam.Add("IFIndex", sIndex);
                inputParam.Add("Metric", metric);

                bool bRet = objHsBroker.IssueCommand("PM_HS_CMD_Routing_SetMetricByGateway", inputParam, null);
                if (!bRet)
                {
                    OutputDebugMessage("Index {0}", sIndex);
                }
            });
            Thread thdRouting = new Thread(thdSetRoutingByHS);
            thdRouting.Start();
        }

        /// <summary>
        /// Sends Count, DeviceID0 to DeviceID(n-1) and Enabled: ids [7, 9] with 1 give Count=2,
        /// DeviceID0=7, DeviceID1=9, Enabled=1. The list is read on the new thread, so the caller
        /// must not change it after the call.
        /// </summary>
        public static void SetNetworkAdapterEnable(List<int> deviceIds, int enabled)
        {
            ThreadStart thdSetNetworkAdapterEnable = new ThreadStart(delegate()
            {
                OutputDebugMessage("In");

                PeerMedia.HelperServiceBrokerManaged objHsBroker = PeerMedia.HelperServiceBrokerManaged.defaultHelperServiceBroker();
                if (objHsBroker == null)
                {
                    return;
                }

                Dictionary<string, object> inputParam = new Dictionary<string, object>();
                inputParam.Add("Count", deviceIds.Count);
                for (int i = 0; i < deviceIds.Count; i++)
                {
                    inputParam.Add("DeviceID" + i, deviceIds[i]);
                }
                inputParam.Add("Enabled", enabled);

                bool bRet = objHsBroker.IssueCommand("PM_HS_CMD_Set_Network_Adapter", inputParam, null);
                if (!bRet)
                {
                    OutputDebugMessage("20180807 - SetNetworkAdapterEnable - error code {0}", bRet);
                }
            });
            Thread thdAdapter = new Thread(thdSetNetworkAdapterEnable);
            thdAdapter.Start();
        }

        #endregion

        /// <summary>
        /// With true the window is shown maximized. With false it is only created: shown minimized
        /// and inactive, then hidden, so that it can own other windows and be shown later.
        /// </summary>
        public static void LoadWindow(Window window, bool bShow)
        {
            if (bShow)
            {
                window.WindowState = WindowState.Maximized;
                window.Show();
            }
            else
            {
                window.WindowState = WindowState.Minimized;
                // With ShowActivated false, the brief Show does not take focus from the active
                // window.
                window.ShowActivated = false;
                window.Show();
                window.Hide();
                // Restoring the flags after Hide means a later Show opens the window maximized and
                // activated, as in the bShow path.
                window.ShowActivated = true;
                window.WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// Performs the same nested-frame flush as UiRedraw and returns once the calling thread's
        /// dispatcher has processed queued work down to Background priority.
        /// </summary>
        public static void RedrawUi()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate(object parameter)
            {
                frame.Continue = false;
                return null;
            }), null);
            Dispatcher.PushFrame(frame);
        }
    }
}
