/*
 * Reads pairing profiles from an INI file, identifies USB storage drives through WMI, scans for
 * WiFi access points and connects one WiFi interface to an access point through WLAN profiles. All
 * state is static: GetWifiInterface chooses niWlanInterface, and nearly every WiFi method uses
 * that interface afterwards, so GetWifiInterface must run first. RefreshAp starts a scan, and
 * OnWlanNotification carries it on: it fetches the BSS and network lists, rebuilds m_aiApInfo
 * through RefreshApList, and signals g_APRefreshFinishedEvent when scanning stops. The connection
 * methods turn on queueEvents so the callback queues notifications for their polling loops, then
 * check the SSID and wait for a usable IPv4 address.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

using NSSModel;
using TalviVel;
using static TalviVel.Wlan;
using DraveRia;

namespace DraveRia
{
    class DongleControl
    {
        static List<string> m_strDongleList = new List<string>();
        static List<string> m_strNetworkInterfacesHardwareId = new List<string>();
        /// <summary>
        /// Rebuilt by each RefreshApList call. It holds one entry per SSID, priority SSIDs first,
        /// and each entry's ItemIndex points back into m_wlanAvailableEntry.
        /// </summary>
        static List<ApInfo> m_aiApInfo = new List<ApInfo>();

        /// <summary>
        /// Number of Scan calls issued in the current refresh round. RefreshAp sets it to 0 and the
        /// scan-complete handler increments it each time it starts another scan.
        /// </summary>
        public static int m_nRefresh = 0;
        /// <summary>
        /// Upper limit on scans per round. While it is 0, OnWlanNotification ignores ScanComplete,
        /// so setting it to 0 ends a round.
        /// </summary>
        public static int m_nScanCount = 0;

        public static string m_strDongleDrive = string.Empty;
        public static AppSetting m_Setting = null;
        public static string m_strGoShareFile = @"\config.cfg";
        #region used data
        /// <summary>
        /// Filled by GetAllProfiles, one entry per enabled PairingWizard section, in section order;
        /// SearchModeInProfiles returns positions in this list.
        /// </summary>
        public static List<Utility.ProfileData> m_cdConfig = new List<Utility.ProfileData>();
        #endregion

        #region wifi control

        /// <summary>
        /// Created lazily by GetWifiInterfaceCount, GetWifiInterface or TestConnect, always with
        /// OnWlanNotification as its callback.
        /// </summary>
        public static WlanClient m_wlanClient;
        /// <summary>
        /// Interface chosen by GetWifiInterface; scanning, connecting, IP checks and routing all go
        /// through it.
        /// </summary>
        static WlanClient.WlanInterface niWlanInterface = null;
        /// <summary>
        /// Manual-reset event: RefreshAp resets it before a waited scan, and OnWlanNotification
        /// sets it when the round ends.
        /// </summary>
        static ManualResetEvent g_APRefreshFinishedEvent = new ManualResetEvent(false);
        /// <summary>
        /// Latest BSS list, used by RefreshApList to find a BSSID for each available network with a
        /// matching SSID.
        /// </summary>
        static WlanBssEntry[] m_wlanBssEntry;
        /// <summary>
        /// Latest available-network list; ApInfo.ItemIndex values and the index TestConnect passes
        /// to Connect2ApTest both refer to positions in this array.
        /// </summary>
        static WlanAvailableNetwork[] m_wlanAvailableEntry;

        #endregion

        /*-------------------------------------------------------------------------------
        *  Routine Name  : Init
        *-------------------------------------------------------------------------------*/
        public static void Init()
        {
            Utility.OutputDebugMessage("In");
            // Get settings from setting file
            m_Setting = AppSetting.GetDefaultSetting();
        }
        /// <summary>
        /// Builds one profile from the section "PairingWizard" + nIdx in Functions.ini, or returns
        /// null when that section's Enable value is 0 or missing.
        /// </summary>
        private static Utility.ProfileData GetProfile(int nIdx)
        {
            TalviVel.GetIniFile gifile = new TalviVel.GetIniFile(InitWindow.UiFolder + @"\Functions.ini");

            string sPreMainKey = string.Empty;
            bool isOpen = false;

            sPreMainKey = "PairingWizard" + nIdx.ToString();
            // Integer flags become booleans, so any nonzero value counts as enabled, e.g. Enable=2
            // is true.
            isOpen = Convert.ToBoolean(gifile.GetIntValue(sPreMainKey, "Enable", 0));

            if (!isOpen)
                return null;

            Utility.ProfileData customerVariableInfo = new Utility.ProfileData();
            // Parsed case-insensitively and defaults to Normal; a value that names no
            // eScreenShareMode member makes Enum.Parse throw.
            customerVariableInfo.essmMode = (Utility.eScreenShareMode)Enum.Parse(typeof(Utility.eScreenShareMode), gifile.GetStrValue(sPreMainKey, "ScreenShareMode", Utility.eScreenShareMode.Normal.ToString()), true);

            customerVariableInfo.sConfigPath = gifile.GetStrValue(sPreMainKey, "ConfigPath", string.Empty);
            customerVariableInfo.bCopyFile = Convert.ToBoolean(gifile.GetIntValue(sPreMainKey, "CopyFile", 0));

            customerVariableInfo.bCheckLabel = Convert.ToBoolean(gifile.GetIntValue(sPreMainKey, "CheckUsbLabel", 0));
            customerVariableInfo.sLabelName = gifile.GetStrValue(sPreMainKey, "LableName", string.Empty);

            customerVariableInfo.bUsbVidPid = Convert.ToBoolean(gifile.GetIntValue(sPreMainKey, "CheckUsbPidVid", 0));
            customerVariableInfo.sUsbVid = gifile.GetStrValue(sPreMainKey, "UsbVid", string.Empty);
            customerVariableInfo.sUsbPid = gifile.GetStrValue(sPreMainKey, "UsbPid", string.Empty);

            customerVariableInfo.bWifiVidPid = Convert.ToBoolean(gifile.GetIntValue(sPreMainKey, "CheckWifiPidVid", 0));
            customerVariableInfo.sWifiVid = gifile.GetStrValue(sPreMainKey, "WifiVid", string.Empty);
            customerVariableInfo.sWifiPid = gifile.GetStrValue(sPreMainKey, "WifiPid", string.Empty);

            customerVariableInfo.sMac = gifile.GetStrValue(sPreMainKey, "MAC", string.Empty);

            customerVariableInfo.sUpdateUrl = gifile.GetStrValue(sPreMainKey, "UpdateUrl", string.Empty);

            return customerVariableInfo;
        }
        /// <summary>
        /// Reads profiles 1, 2, 3, … until the first disabled or missing section. With sections 1
        /// and 3 enabled and 2 missing, only profile 1 is loaded. Results are added to m_cdConfig
        /// without clearing it first.
        /// </summary>
        private static void GetAllProfiles()
        {
            Utility.OutputDebugMessage("In");

            int nIdx = 1;

            while (true)
            {
                Utility.ProfileData customerVariableInfo = GetProfile(nIdx);

                if (customerVariableInfo is null)
                    break;

                m_cdConfig.Add(customerVariableInfo);

                nIdx++;
            }

            // The process cannot go on without at least one profile, so it shows an error and
            // exits with code 0.
            if (null == m_cdConfig || m_cdConfig.Count < 1)
            {
                MessageBox.Show("Failed to read system config!", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                Utility.OutputDebugMessage("NO pairing profile");
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Returns true only when the drive sits on a USB disk with a USBSTOR device ID and a
        /// Win32_USBHub entry whose last ID segment matches that disk's hardware ID. sLabelName can
        /// be set even when the result is false.
        /// </summary>
        public static bool GetDriveInfo(string sDriveName, ref string sLabelName, ref string sVid, ref string sPid)
        {
            bool bFound = false;
            string sHardwareId = null;

            // Check more information from WMI
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"select * from Win32_DiskDrive WHERE InterfaceType='USB'");
            // Walks disk → partition → logical disk to map a drive letter back to the physical USB
            // disk that holds it.
            foreach (ManagementObject driveObject in searcher.Get())
            {
                foreach (ManagementObject partitionObject in driveObject.GetRelated("Win32_DiskPartition"))
                {
                    foreach (ManagementObject logicalDiskObject in partitionObject.GetRelated("Win32_LogicalDisk"))
                    {
                        // The drive name contains the logical disk name, e.g. "E:\" contains "E:",
                        // so this selects the disk that holds the drive.
                        if (sDriveName.IndexOf(logicalDiskObject["Name"].ToString()) >= 0)
                        {
                            sLabelName = logicalDiskObject["VolumeName"].ToString();

                            string sDeviceID = driveObject["PNPDeviceID"].ToString();
                            // Non-USBSTOR devices throw; when GetDriveInfo runs on SearchDrives'
                            // thread, that exception is caught there and the drive is skipped.
                            if (!sDeviceID.StartsWith(@"USBSTOR"))
                            {
                                throw new Exception(sDriveName + " is not a USB drive.");
                            }

                            // Splitting on both separators makes the second-to-last piece the
                            // serial part, e.g. "USBSTOR\DISK&VEN_A&PROD_B&REV_1\SER123&0" → […,
                            // "SER123", "0"] → "SER123".
                            string[] strHardwareIdSegments = sDeviceID.Split('\\', '&');
                            sHardwareId = strHardwareIdSegments[strHardwareIdSegments.Length - 2];

                            Utility.OutputDebugMessage("Get device, {0}, {1}", sLabelName, sHardwareId);
                        }
                    }
                }
            }

            // If we found a USB device, find its VID & PID
            if (sHardwareId != null)
            {
                // The VID and PID live in the hub device ID, so the serial found above is matched
                // against the last backslash segment of each hub entry.
                ManagementObjectSearcher Searcher = new ManagementObjectSearcher(@"root\CIMV2", "Select * from Win32_USBHub");
                foreach (ManagementObject queryObj in Searcher.Get())
                {
                    Object oDeviceID;
                    oDeviceID = queryObj["DeviceID"];
                    if (oDeviceID != null)
                    {
                        string sDeviceID = oDeviceID.ToString();
                        string[] sDeviceIdSegments = sDeviceID.Split('\\');

                        if (sHardwareId == sDeviceIdSegments[sDeviceIdSegments.Length - 1])
                        {
                            // Takes the four characters after "VID_" and then the four after the
                            // next "PID_", e.g. "USB\VID_1234&PID_5678\SER123" gives sVid "1234"
                            // and sPid "5678".
                            int nSeekIndex = sDeviceID.IndexOf("VID_");
                            if (0 <= nSeekIndex)
                            {
                                nSeekIndex += 4;
                                sVid = sDeviceID.Substring(nSeekIndex, 4);

                                nSeekIndex += 4;
                                nSeekIndex = sDeviceID.IndexOf("PID_", nSeekIndex);
                                if (0 <= nSeekIndex)
                                {
                                    nSeekIndex += 4;
                                    sPid = sDeviceID.Substring(nSeekIndex, 4);

                                    bFound = true;
                                    // Stops at the first hub entry that yields both IDs; an entry
                                    // with a VID but no PID lets the search go on.
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return bFound;
        }
        static string GetDriveName(Utility.eScreenShareMode mode)
        {
            string sDriveName = string.Empty;

            return sDriveName;
        }
        /// <summary>
        /// Returns the position of the first profile in m_cdConfig with the given mode, or -1 when
        /// none has it.
        /// </summary>
        static int SearchModeInProfiles(Utility.eScreenShareMode mode)
        {
            int nIdx = -1;
            for (int i = 0; i < m_cdConfig.Count; i++)
            {
                if (m_cdConfig[i].essmMode == mode)
                {
                    nIdx = i;
                    break;
                }
            }

            return nIdx;
        }
        static Utility.eScreenShareMode SearchCurrentMode()
        {
            Utility.eScreenShareMode essmMode = Utility.eScreenShareMode.Normal_MultiSaved;

            return essmMode;
        }

        /// <summary>
        /// Returns the root names (e.g. "E:\") of drives for which GetDriveInfo succeeds and
        /// reports a non-empty volume label, in DriveInfo.GetDrives order.
        /// </summary>
        public static List<string> SearchDrives()
        {
            List<string> sResult = new List<string>();
            bool bResult = false;
            string sLabel = string.Empty;
            string sVid = string.Empty;
            string sPid = string.Empty;

            Thread t;
            DirectoryInfo dir;

            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                DriveInfo drive = d;

                // Get info from another thread.
                t = new Thread(() =>
                {
                    try
                    {
                        bResult = GetDriveInfo(drive.Name, ref sLabel, ref sVid, ref sPid);
                    }
                    catch (Exception e)
                    {
                        Utility.OutputDebugMessage("GetDriveInfo exception: {0}", e.Message);
                        bResult = false;
                    }
                });
                t.Start();
                t.Join();
                // An unlabeled USB drive is left out even when its VID and PID were found.
                if (bResult && sLabel != "" && sLabel != null)
                {

                    dir = drive.RootDirectory;

                    Console.WriteLine("20180828 - drive root directory = " + dir.Name.ToString() + " label name = " + sLabel);

                    sResult.Add(dir.Name.ToString());
                }
            }

            return sResult;
        }
        static void ClearDriveActivation()
        {
        }
        static void SetDriveActivation(string drive, bool activation)
        {
        }

        static void SetDriveActivation(Utility.eScreenShareMode mode, bool activation)
        {
        }

        /*-------------------------------------------------------------------------------
        *  Routine Name  : RefreshApList
        *-------------------------------------------------------------------------------*/
        static void RefreshApList()
        {
            // Skips the rebuild only when the list exists and has a negative length; otherwise it
            // goes on.
            if (null != m_wlanAvailableEntry && m_wlanAvailableEntry.Length < 0)
                return;

            Utility.OutputDebugMessage("In");

            // Cleared first, so with no available-network list the AP list ends up empty.
            m_aiApInfo.Clear();

            if (m_wlanAvailableEntry != null)
            {
                List<ApInfo> aiApInfo_Priority = new List<ApInfo>();
                List<ApInfo> aiApInfo = new List<ApInfo>();

                for (int nIdx = 0; nIdx < m_wlanAvailableEntry.Length; nIdx++)
                {
                    // Networks whose SSID starts with a zero byte are skipped before any
                    // conversion.
                    if (m_wlanAvailableEntry[nIdx].dot11Ssid.SSID[0] != 0)
                    {
                        string sSsid = Utility.Dot11Ssid2String(m_wlanAvailableEntry[nIdx].dot11Ssid);

                        if (!string.IsNullOrEmpty(sSsid))
                        {
                            // Only the first entry seen for each SSID is kept, in either group, so
                            // several profiles for one SSID leave a single ApInfo.
                            if (aiApInfo_Priority.Exists(x => x.ItemSsid.Equals(sSsid))
                                   || aiApInfo.Exists(x => x.ItemSsid.Equals(sSsid)))
                            {
                                continue;
                            }

                            // The BSSID comes from the first BSS entry whose SSID text matches; an
                            // available network with no matching BSS entry is dropped.
                            int nBssEntryIndex = Array.FindIndex(m_wlanBssEntry, row => Utility.Dot11Ssid2String(row.dot11Ssid) == Utility.Dot11Ssid2String(m_wlanAvailableEntry[nIdx].dot11Ssid));
                            if (nBssEntryIndex > -1)
                            {
                                // SSIDs that contain CustomerInfo.m_PriorityName go to the
                                // priority group.
                                if (sSsid.IndexOf(CustomerInfo.m_PriorityName) >= 0)
                                {
                                    aiApInfo_Priority.Add(
                                        new ApInfo(nIdx, sSsid, m_wlanAvailableEntry[nIdx], m_wlanBssEntry[nBssEntryIndex].dot11Bssid));
                                }
                                else
                                {
                                    aiApInfo.Add(
                                        new ApInfo(nIdx, sSsid, m_wlanAvailableEntry[nIdx], m_wlanBssEntry[nBssEntryIndex].dot11Bssid));
                                }
                            }
                        }
                    }
                }
                // Each group is sorted by SSID on its own and the priority group is appended
                // first, e.g. {"Zeta", "Prio_B", "Alpha", "Prio_A"} with priority name "Prio"
                // gives Prio_A, Prio_B, Alpha, Zeta.
                aiApInfo_Priority = aiApInfo_Priority.OrderBy(i => i.ItemSsid).ToList();
                aiApInfo = aiApInfo.OrderBy(i => i.ItemSsid).ToList();

                m_aiApInfo.AddRange(aiApInfo_Priority);
                m_aiApInfo.AddRange(aiApInfo);
            }


            Utility.OutputDebugMessage("All ApInfo count: {0}", m_aiApInfo.Count);
        }


        /*-------------------------------------------------------------------------------
        *  Routine Name  : GetDongleData
        *-------------------------------------------------------------------------------*/
        public static void GetDongleData()
        {
            Utility.OutputDebugMessage("In");
        }

        /*-------------------------------------------------------------------------------
        *  Routine Name  : TestConnect
        *-------------------------------------------------------------------------------*/
        public static void TestConnect()
        {
            Utility.OutputDebugMessage("In");
        }

        /// <summary>
        /// Returns the live list itself, so a caller's reference shows the contents of later
        /// rebuilds.
        /// </summary>
        public static List<ApInfo> GetApInfo()
        {
            return m_aiApInfo;
        }

        /// <summary>
        /// Creating the client here also registers OnWlanNotification.
        /// </summary>
        public static int GetWifiInterfaceCount()
        {
            int nCount = 0;
            if (m_wlanClient == null)
            {
                m_wlanClient = new WlanClient(OnWlanNotification);
            }
            nCount = m_wlanClient.Interfaces.Length;

            return nCount;
        }

        /// <summary>
        /// Selects the first interface whose first PHY does not report its software radio as Off,
        /// and returns false when there are no interfaces or niWlanInterface stays null.
        /// </summary>
        public static bool GetWifiInterface()
        {
            if (m_wlanClient == null)
            {
                m_wlanClient = new WlanClient(OnWlanNotification);
            }
            if (m_wlanClient.Interfaces.Length == 0)
            {
                Utility.OutputDebugMessage("No more WIFI interface");
                return false;
            }
            Utility.OutputDebugMessage("Found {0} WiFi interface", m_wlanClient.Interfaces.Length);

            foreach (WlanClient.WlanInterface wlanInterface in m_wlanClient.Interfaces)
            {
                if (wlanInterface.RadioState.PhyRadioState[0].dot11SoftwareRadioState != Dot11RadioState.Off)
                {
                    // Use the collection.
                    Utility.OutputDebugMessage("Use WiFi interface: {0}", wlanInterface.InterfaceDescription);
                    niWlanInterface = wlanInterface;
                    // Take the first one
                    break;
                }
            }
            if (niWlanInterface == null)
            {
                Utility.OutputDebugMessage("No available WiFi interface");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Decodes exactly SSIDLength bytes of the current association's SSID as ASCII; any
        /// exception while reading it, for example when nothing is connected, is logged and an
        /// empty string is returned.
        /// </summary>
        public static string GetCurrentConnectionSSID()
        {
            string SSID = "";

            if (niWlanInterface != null)
            {
                try
                {
                    Dot11Ssid dot11Ssid = niWlanInterface.CurrentConnection.wlanAssociationAttributes.dot11Ssid;
                    SSID = new string(System.Text.Encoding.ASCII.GetChars(dot11Ssid.SSID, 0, (int)dot11Ssid.SSIDLength));
                }
                catch (System.IO.IOException e)
                {
                    NSSModel.PMSystem.OutputDebugMessage("DongleControl - GetCurrentConnectionSSID - Exception:%s", e.Message);
                }
                catch (System.Exception e)
                {
                    NSSModel.PMSystem.OutputDebugMessage("DongleControl - GetCurrentConnectionSSID - Exception:%s", e.Message);
                }
            }

            return SSID;
        }

        // Conver network index to network guid, which is equal to interface id.
        public static string GetGuid(uint nIndex)
        {
            // Reads SettingID from the adapter configuration with this index and returns the first
            // string value found, or an empty string.
            string Query = "SELECT * FROM Win32_NetworkAdapterConfiguration WHERE Index = " + nIndex;
            ManagementObjectSearcher Searcher = new ManagementObjectSearcher(Query);
            ManagementObjectCollection Collection = Searcher.Get();
            if (Collection == null)
                return string.Empty;

            foreach (ManagementObject mo in Collection)
                if (mo["SettingID"] is string)
                    return (string)mo["SettingID"];
            return string.Empty;
        }

        public static bool GetPairingData()
        {
            Utility.OutputDebugMessage("In");
            return true;
        }

        public static bool SavePairingData()
        {
            Utility.OutputDebugMessage("In");
            return true;
        }

        public static bool SearchViewShareWifiDongle()
        {
            Utility.OutputDebugMessage("In");
            return true;
        }

        /*-------------------------------------------------------------------------------
        *  Routine Name  : RefreshAP
        *-------------------------------------------------------------------------------*/
        public static bool RefreshAp(int nCount, bool bWait, string ssid)
        {
            // These counters must be set before Scan so the scan-complete handler sees the new
            // limit. Example with nCount 3 and no match: this call scans (m_nRefresh 1), the
            // handler rescans after results 1 and 2 (2, 3), and after the third result 3 >= 3 ends
            // the round.
            m_nRefresh = 0;
            m_nScanCount = nCount;

            try
            {
                Utility.OutputDebugMessage("Scan");

                if (bWait)
                    g_APRefreshFinishedEvent.Reset();

                niWlanInterface.Scan();
                m_nRefresh++;
                if (bWait)
                    NSSModel.NSSModelUtils.Wait(g_APRefreshFinishedEvent, NSSModel.NSSModelUtils.InfiniteTimeout);
            }
            catch (Exception e)
            {
                Win32Exception we = e as Win32Exception;

                if (we == null)
                    we = e.InnerException as Win32Exception;
                else
                {
                    int nError = we.ErrorCode;
                }
                // Any exception from starting the scan makes the result false.
                return false;
            }
            // The substring match in IsSsidInAvailableNetworkList decides the result, e.g. ssid
            // "Cafe" is found when "Cafe_5G" is listed.
            if (bWait && ssid != null)
            {
                bool checkfind = checkingWiFiSSID(ssid);
                if (checkfind == false)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Starts a scan round without waiting. Callers always get false; if starting the scan
        /// throws, a localized warning is shown and the process exits.
        /// </summary>
        public static bool RefreshAp(int nCount)
        {
            m_nRefresh = 0;
            m_nScanCount = nCount;

            try
            {
                Utility.OutputDebugMessage("Scan");
                niWlanInterface.Scan();
                m_nRefresh++;
            }
            catch (Exception e)
            {
                Win32Exception we = e as Win32Exception;

                if (we == null)
                    we = e.InnerException as Win32Exception;
                else
                {
                    int nError = we.ErrorCode;
                    Utility.OutputDebugMessage("GetNetworkBssList error code: {0}", nError);
                }
                MessageBox.Show(GuiService.GetDefaultGuiService().GetLanuageString("WARNING_SCAN_AP_LIST_FAIL", "HDMIPairingWindow", "Failed to scan available AP, please check dongle or network apater setting in OS!"),
                        GuiService.GetDefaultGuiService().GetLanuageString("WARNING_TITLE", "HDMIPairingWindow", "Warning"),
                        MessageBoxButton.OK, MessageBoxImage.Hand);

                Environment.Exit(0);
            }

            return false;
        }

        /// <summary>
        /// Connects niWlanInterface to an AP and waits for an IPv4 address. With sProfileXml null
        /// it fills the embedded profile template from networkInfo and sPassword; otherwise it uses
        /// the given XML and ssid, and networkInfo is not read.
        /// </summary>
        public static bool AutoConnectAp(WlanAvailableNetwork networkInfo, string sPassword, string sProfileXml, string ssid)
        {
            Utility.OutputDebugMessage("In");

            string sConnectedToSsid = string.Empty;
            string ssid_connect = "";

            if (sProfileXml == null)
            {
                ssid_connect = Utility.Dot11Ssid2String(networkInfo.dot11Ssid);

                string sKey;
                if (string.IsNullOrEmpty(sPassword))
                    sKey = "";
                else
                    sKey = sPassword;

                sProfileXml = DraveRia.Properties.Resources.Wifi_Profile;
                // The template takes both the escaped SSID text and its uppercase hex form; auth,
                // cipher and key type follow the network's default algorithms.
                string sHexSsid = Utility.ConvertToHex(ssid_connect).ToUpper();
                string sAuth = Wlan.getAuthAlgorithm(networkInfo.dot11DefaultAuthAlgorithm);
                string sCipher = Wlan.getCipherAlgorithm(networkInfo.dot11DefaultCipherAlgorithm);
                string sKeyType = Wlan.getKeyType(networkInfo.dot11DefaultCipherAlgorithm);
                // SSID and key are XML-escaped so characters such as & or < cannot break the
                // profile XML.
                sProfileXml = sProfileXml.Replace("{SSID}", System.Security.SecurityElement.Escape(ssid_connect));
                sProfileXml = sProfileXml.Replace("{SSIDHEX}", sHexSsid);
                sProfileXml = sProfileXml.Replace("{KEY}", System.Security.SecurityElement.Escape(sKey));
                sProfileXml = sProfileXml.Replace("{AUTH}", sAuth);
                sProfileXml = sProfileXml.Replace("{CIPHER}", sCipher);
                sProfileXml = sProfileXml.Replace("{KEYTYPE}", sKeyType);
            }
            else
            {
                ssid_connect = ssid;
            }

            if (niWlanInterface.InterfaceState != WlanInterfaceState.Connected)
            {
                Utility.OutputDebugMessage("Disconnection, connect to {0}", ssid_connect);

                try
                {
                    // An existing profile with this name is deleted first so the new XML replaces
                    // it; a failed delete, e.g. when no such profile exists, is only logged.
                    niWlanInterface.DeleteProfile(ssid_connect);
                }
                catch (Exception e)
                {
                    Utility.OutputDebugMessage("DeleteProfile exception: {0}", e.Message);
                }

                try
                {
                    niWlanInterface.SetProfile(WlanProfileFlags.AllUser, sProfileXml, true);
                    niWlanInterface.Connect(WlanConnectionMode.Profile, Dot11BssType.Any, ssid_connect);
                }
                catch (Exception e)
                {
                    Utility.OutputDebugMessage("Exception: {0}", e.Message);
                    return false;
                }
            }
            else  // connected
            {
                // The connected branch does the same steps as the disconnected one; only the
                // logging differs.
                sConnectedToSsid = Utility.Dot11Ssid2String(niWlanInterface.CurrentConnection.wlanAssociationAttributes.dot11Ssid);
                Utility.OutputDebugMessage("Connection, currentConnectedSsid:{0}, connect to {1}", sConnectedToSsid, ssid_connect);

                // drop profile for reset cache
                try
                {
                    Utility.OutputDebugMessage("DeleteProfile: {0}", ssid_connect);
                    niWlanInterface.DeleteProfile(ssid_connect);
                }
                catch (Exception e)
                {
                    Utility.OutputDebugMessage("DeleteProfile exception: {0}", e.Message);
                }

                // reconnect
                try
                {
                    niWlanInterface.SetProfile(WlanProfileFlags.AllUser, sProfileXml, true);
                    niWlanInterface.Connect(WlanConnectionMode.Profile, Dot11BssType.Any, ssid_connect);
                }
                catch (Exception e)
                {
                    Utility.OutputDebugMessage("Exception: {0}", e.Message);
                    return false;
                }
            }

            // Polls once a second for up to 45 seconds and stops early once the interface is
            // connected to ssid_connect.
            int nCount = 0;

            do
            {
                Utility.UiRedraw();
                System.Threading.Thread.Sleep(1000);
                Utility.OutputDebugMessage("Waiting {0} sec.", nCount + 1);

                if (niWlanInterface.InterfaceState == WlanInterfaceState.Connected)
                {
                    sConnectedToSsid = Utility.Dot11Ssid2String(niWlanInterface.CurrentConnection.wlanAssociationAttributes.dot11Ssid);
                    if (sConnectedToSsid.CompareTo(ssid_connect) == 0)
                        break; // connected
                }

                nCount++;

                // already tried 15 sec, try again
                if (nCount % 15 == 0)
                {
                    Utility.OutputDebugMessage("Reconnect to AP station");
                    try
                    {
                        niWlanInterface.Connect(WlanConnectionMode.Profile, Dot11BssType.Any, ssid_connect);
                    }
                    catch (Exception e)
                    {
                        Utility.OutputDebugMessage("Exception: {0}", e.Message);
                    }
                }

            }
            while (nCount < 45);

            // Any failure after setting the profile deletes it again, so a profile that could not
            // connect is not left behind.
            if (niWlanInterface.InterfaceState != WlanInterfaceState.Connected)
            {
                // Clean profile if cannot connect
                try
                {
                    niWlanInterface.DeleteProfile(ssid_connect);
                }
                catch (Exception e)
                {
                    Utility.OutputDebugMessage("Exception: {0}", e.Message);
                }

                Utility.OutputDebugMessage("Failed to connected AP station");
                return false;
            }
            sConnectedToSsid = Utility.Dot11Ssid2String(niWlanInterface.CurrentConnection.wlanAssociationAttributes.dot11Ssid);
            if (sConnectedToSsid.CompareTo(ssid_connect) != 0)
            {
                try
                {
                    niWlanInterface.DeleteProfile(ssid_connect);
                }
                catch (Exception e)
                {
                    Utility.OutputDebugMessage("Exception: {0}", e.Message);
                }

                Utility.OutputDebugMessage("Connected to wrong AP station");
                return false;
            }

            Utility.OutputDebugMessage("Success to connect to {0}", ssid_connect);

            bool checkingIP = false;
            // An association alone is not success: a non-link-local IPv4 address must also appear.
            checkingIP = WaitforValidIP();
            if (checkingIP == false)
            {
                PMSystem.OutputDebugMessage("Can not get valid ip");
                return false;
            }
            return true;
        }


        private static bool CheckSoftApMode()
        {
            return false;
        }

        private static void CleanProfiles()
        {
        }

        /// <summary>
        /// Looks for an AP whose BSSID, written as uppercase hex without separators (e.g. bytes
        /// 00-1A-2B → "001A2B"), contains sMac. The match is case-sensitive, so sMac must be
        /// uppercase. Returns that AP's index into m_wlanAvailableEntry, not its position in
        /// m_aiApInfo.
        /// </summary>
        public static int IsMacInAvailableNetworkList(string sMac)
        {
            Utility.OutputDebugMessage("In");
            int network_index = -1;

            if (string.IsNullOrEmpty(sMac))
                return network_index;

            network_index = m_aiApInfo.FindIndex(x => BitConverter.ToString(x.ItemMac).Replace("-", "").ToString().Contains(sMac));
            if (network_index == -1)
            {
                Utility.OutputDebugMessage("No found available network entry");
                return -1;
            }

            Utility.OutputDebugMessage("Found available network entry: {0}", Utility.Dot11Ssid2String(m_aiApInfo[network_index].ItemValue.dot11Ssid));
            return m_aiApInfo[network_index].ItemIndex;
        }

        /// <summary>
        /// Returns the m_wlanAvailableEntry index of the first AP, in m_aiApInfo order, whose SSID
        /// contains sSsid, or -1 for an empty input or no match.
        /// </summary>
        public static int IsSsidInAvailableNetworkList(string sSsid)
        {
            Utility.OutputDebugMessage("In");
            int network_index = -1;

            if (string.IsNullOrEmpty(sSsid))
                return network_index;

            {
                network_index = m_aiApInfo.FindIndex(x => x.ItemSsid.Contains(sSsid));
            }
            if (network_index == -1)
            {
                Utility.OutputDebugMessage("No found available network entry");
                return -1;
            }

            Utility.OutputDebugMessage("Found available network entry: {0}", Utility.Dot11Ssid2String(m_aiApInfo[network_index].ItemValue.dot11Ssid));
            return m_aiApInfo[network_index].ItemIndex;
        }

        /// <summary>
        /// Callback given to every WlanClient created here. While queueEvents is on it copies each
        /// notification into eventQueue before handling it, so the connect loops can spot
        /// ConnectionComplete.
        /// </summary>
        private static void OnWlanNotification(ref WlanNotificationData notifyData, IntPtr context)
        {
            if (queueEvents)
            {
                EnqueueEvent(new WlanNotificationEventData { notifyData = notifyData, context = context });
            }
            switch (notifyData.notificationSource)
            {
                case WlanNotificationSource.ACM:
                    switch ((WlanNotificationCodeAcm)notifyData.notificationCode)
                    {
                        case WlanNotificationCodeAcm.ScanComplete:
                            {
                                // A zero count means no scan round is running, so results arriving
                                // outside RefreshAp are ignored.
                                if (0 == m_nScanCount)
                                    break;

                                try
                                {
                                    Utility.UiRedraw();

                                    // Both lists are fetched before RefreshApList, which reads
                                    // them through the static fields.
                                    m_wlanBssEntry = niWlanInterface.GetNetworkBssList();
                                    Utility.OutputDebugMessage("{0}. BSS count: {1}", m_nRefresh, m_wlanBssEntry.Length);

                                    m_wlanAvailableEntry = niWlanInterface.GetAvailableNetworkList(WlanGetAvailableNetworkFlags.IncludeAllManualHiddenProfiles);

                                    RefreshApList();

                                    // The round ends early when PairingWindow.PairingRouterName
                                    // appears, whatever ssid the RefreshAp caller passed.
                                    int nSsidIndex = IsSsidInAvailableNetworkList(PairingWindow.PairingRouterName);

                                    if (-1 != nSsidIndex)
                                    {
                                        // Already found
                                        m_nScanCount = 0;
                                        g_APRefreshFinishedEvent.Set();
                                    }
                                    else
                                    {
                                        if (m_nRefresh >= m_nScanCount)
                                        {
                                            m_nScanCount = 0;
                                            g_APRefreshFinishedEvent.Set();
                                        }
                                        else
                                        {
                                            Utility.OutputDebugMessage("Scan");

                                            niWlanInterface.Scan();
                                            m_nRefresh++;
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // On any failure the round is ended and the event set, so a
                                    // RefreshAp waiting without a timeout is released.
                                    Utility.OutputDebugMessage("Exception: {0}", e.Message);
                                    m_nScanCount = 0;
                                    g_APRefreshFinishedEvent.Set();
                                }
                            }
                            break;

                        case WlanNotificationCodeAcm.ScanFail:
                        case WlanNotificationCodeAcm.Disconnecting:
                        case WlanNotificationCodeAcm.Disconnected:
                            {
                                Utility.OutputDebugMessage("{0}", ((WlanNotificationCodeAcm)notifyData.notificationCode).ToString());
                                // Only ScanFail ends a scan round; disconnect notifications are
                                // just logged.
                                if ((WlanNotificationCodeAcm)notifyData.notificationCode == WlanNotificationCodeAcm.ScanFail)
                                {
                                    m_nScanCount = 0;
                                    g_APRefreshFinishedEvent.Set();
                                }
                            }
                            break;
                        default:
                            {
                            }
                            break;
                    }
                    break;
                case WlanNotificationSource.MSM:
                    break;
            }
        }

        public static bool CheckUsbDevice()
        {
            bool bDeviceFound = false;

            return bDeviceFound;
        }

        public static void SetDongleLed(Utility.eRole nRole, Utility.eLedAction nAction)
        {

        }
        /// <summary>
        /// Writes a checksum into the last byte and returns the same array: the sum of all other
        /// bytes XOR 0xAA. Example: {0x01, 0x02, 0x03, 0x00} → sum 6 → 6 ^ 0xAA = 0xAC. When the
        /// XOR result exceeds 255, e.g. sum 300 gives 390, Convert.ToByte throws OverflowException;
        /// an empty array throws on the index.
        /// </summary>
        public static byte[] GetCheckSum(byte[] cmd)
        {
            int nSum = 0;
            for (int i = 0; i < cmd.Length - 1; i++)
            {
                nSum += cmd[i];
            }
            cmd[cmd.Length - 1] = Convert.ToByte(nSum ^ 0xAA);
            return cmd;
        }
        private static void FireClient(int nIndex)
        {
        }
        private static void OnHidQueryTimer(object sender, EventArgs e)
        {
        }
        public static bool GetHidDevice()
        {
            bool bFound = true;
            return bFound;
        }

        public static Utility.eRole GetRole()
        {
            Utility.eRole nRole = Utility.eRole.None;
            return nRole;
        }

        /// <summary>
        /// Copy of one callback's data, queued while queueEvents is on.
        /// </summary>
        struct WlanNotificationEventData
        {
            public WlanNotificationData notifyData;
            public IntPtr context;
        }
        /// <summary>
        /// Turned on by the connect loops to collect notifications and turned off when they finish
        /// or see ConnectionComplete.
        /// </summary>
        static bool queueEvents = false;
        static readonly AutoResetEvent eventQueueFilled = new AutoResetEvent(false);
        static readonly Queue<object> eventQueue = new Queue<object>();
        /// <summary>
        /// Monitor.Enter and Exit on eventQueue use the same lock as the lock(eventQueue) blocks in
        /// the connect loops, so the callback and the readers never touch the queue at the same
        /// time.
        /// </summary>
        private static void EnqueueEvent(object queuedEvent)
        {
            Monitor.Enter(eventQueue);
            try
            {
                eventQueue.Enqueue(queuedEvent);
            }
            finally
            {
                Monitor.Exit(eventQueue);
            }
            eventQueueFilled.Set();
        }
        /// <summary>
        /// Returns the stored profile XML for ssid, or an empty string when no interface has been
        /// chosen.
        /// </summary>
        public static string getCurrentConnectedProfile(string ssid)
        {
            string connected_profile = "";
            if (niWlanInterface != null)
            {
                connected_profile = niWlanInterface.GetProfileXml(ssid);
            }
            return connected_profile;
        }
        /// <summary>
        /// Passes a default WlanAvailableNetwork; AutoConnectAp does not read it because ProfileXml
        /// is used as given.
        /// </summary>
        public static bool ConnectByProfile(string ProfileXml, string ssid)
        {
            bool result = false;
            result = AutoConnectAp(new WlanAvailableNetwork(), "", ProfileXml, ssid);
            return result;
        }
        public static bool checkingWiFiSSID(string ssid)
        {
            bool checkResult = false;
            int nSsidIndex = IsSsidInAvailableNetworkList(ssid);
            if (nSsidIndex != -1)
            {
                checkResult = true;
            }
            return checkResult;
        }
        /// <summary>
        /// Returns true at once when already connected to exactly ssid. Otherwise it needs ssid,
        /// matched as a substring, in the current m_aiApInfo from an earlier refresh and hands off
        /// to TestConnect; with no match it returns false without connecting.
        /// </summary>
        public static bool AutoConnectAp(string ssid, string sPassword, string profile_xml, bool connectByProfile, bool bForceConnect)
        {
            bool result = false;

            string ssid_connect = "";

            if (niWlanInterface.InterfaceState == WlanInterfaceState.Connected)
            {
                ssid_connect = Utility.Dot11Ssid2String(niWlanInterface.CurrentConnection.wlanAssociationAttributes.dot11Ssid);
            }
            if (ssid_connect.CompareTo(ssid) == 0)
            {
                result = true;
            }
            else
            {
                int nSsidIndex;
                nSsidIndex = IsSsidInAvailableNetworkList(ssid);

                if (-1 != nSsidIndex)
                {
                    result = TestConnect(ssid, sPassword, connectByProfile, bForceConnect);
                }
            }
            return result;

        }

        public static bool WaitforValidIP()
        {
            bool checkIP = false;
            int count = 0;
            while (checkIP == false && count++ < 300)
            {
                NSSModel.PMSystem.OutputDebugMessage("Try to get valid ip, count:{0}", count);

                IPInterfaceProperties adapterProperties = niWlanInterface.NetworkInterface.GetIPProperties();
                foreach (UnicastIPAddressInformation eachIpInfo in adapterProperties.UnicastAddresses)
                {
                    if (eachIpInfo.Address.AddressFamily == AddressFamily.InterNetwork &&
                        !IPAddress.IsLoopback(eachIpInfo.Address) &&
                        !eachIpInfo.Address.ToString().StartsWith("169.254."))
                    {
                        checkIP = true;
                        break;
                    }
                }
                if (checkIP)
                    break;

                System.Threading.Thread.Sleep(10);
            }
            return checkIP;
        }

        /// <summary>
        /// Uses the IPv4 interface index of the chosen WiFi adapter, so GetWifiInterface must have
        /// set niWlanInterface first.
        /// </summary>
        public static void SetRoutingTablebyHS()
        {
            Utility.SetRoutingTablebyHS(niWlanInterface.NetworkInterface.GetIPProperties().GetIPv4Properties().Index, "254.59.168.192", 1);
        }
        /// <summary>
        /// Refreshes the cached AP data from the interface's current lists without starting a scan,
        /// then connects either through the stored profile named ssid or with a profile built from
        /// the matching available network.
        /// </summary>
        public static bool TestConnect(string ssid, string pwd, bool connectByProfile, bool bForceConnect)
        {
            Utility.OutputDebugMessage("In");

            // GetWifiInterface runs only when the client is created here; if another method
            // created the client earlier, niWlanInterface must already be set or the next check
            // fails.
            if (m_wlanClient == null)
            {
                m_wlanClient = new WlanClient(OnWlanNotification);
                if (!GetWifiInterface())
                {
                    Utility.OutputDebugMessage("No WIFI interface");
                    return false;
                }
            }
            if (niWlanInterface == null)
            {
                Utility.OutputDebugMessage("No WIFI interface");
                return false;
            }

            m_wlanBssEntry = niWlanInterface.GetNetworkBssList();
            m_wlanAvailableEntry = niWlanInterface.GetAvailableNetworkList(WlanGetAvailableNetworkFlags.IncludeAllManualHiddenProfiles);
            Utility.OutputDebugMessage("{0}. BSS count: {1}, AvailableEntry: {2}", m_nRefresh, m_wlanBssEntry.Length, m_wlanAvailableEntry.Length);

            RefreshApList();

            if (connectByProfile)
            {
                if (!Connect2ApByProfile2(ssid, pwd, bForceConnect))
                    return false;
                else
                    return true;
            }

            int nSsidIndex;
            nSsidIndex = IsSsidInAvailableNetworkList(ssid);

            if (-1 != nSsidIndex)
            {
                // nSsidIndex is an ItemIndex, so it points straight into m_wlanAvailableEntry,
                // which was just refreshed together with m_aiApInfo.
                if (Connect2ApTest(m_wlanAvailableEntry[nSsidIndex], pwd, bForceConnect))
                {
                    // m_nScanCount is set to 0 on every non-profile return so later scan
                    // notifications do not start scans.
                    m_nScanCount = 0;
                    return true;
                }
                else
                {
                    m_nScanCount = 0;
                    return false;
                }
            }
            else
            {
                m_nScanCount = 0;
                return false;
            }
        }

        /// <summary>
        /// Connects using the profile already stored under sSsid; sPassword is not used. With
        /// bForceReconnect it disconnects first, so the connected shortcut below is skipped.
        /// </summary>
        public static bool Connect2ApByProfile2(string sSsid, string sPassword, bool bForceReconnect)
        {
            Console.WriteLine("In");
            String sAdapterIndex = niWlanInterface.NetworkInterface.GetIPProperties().GetIPv4Properties().Index.ToString();

            bool bResult = false;
            string sConnectedToSsid = string.Empty;

            // reset connect status if force
            if (bForceReconnect)
                niWlanInterface.Disconnect();

            if (niWlanInterface.InterfaceState == WlanInterfaceState.Connected)
            {
                sConnectedToSsid = Utility.Dot11Ssid2String(niWlanInterface.CurrentConnection.wlanAssociationAttributes.dot11Ssid);
                if (sConnectedToSsid.CompareTo(sSsid) == 0)
                {
                    Console.WriteLine("Success to connect to {0}", sSsid);

                    bResult = WaitforValidIP();
                    if (bResult == false)
                    {
                        Console.WriteLine("Can not get valid ip");
                        return false;
                    }
                    else
                        return true;
                }
            }

            // From here the callback queues notifications. Up to 3 Connect calls are made, each
            // followed by up to 10 one-second checks of the queue, about 30 s in the worst case.
            queueEvents = true;
            int nRetry = 0;

            try
            {
                while (queueEvents && nRetry++ < 3)
                {
                    niWlanInterface.Connect(WlanConnectionMode.Profile, Dot11BssType.Any, sSsid);

                    int nWaitConnectedCount = 0;
                    while (queueEvents && nWaitConnectedCount++ < 10)
                    {
                        lock (eventQueue)
                        {
                            while (eventQueue.Count != 0)
                            {
                                object queuedEvent = eventQueue.Dequeue();
                                // ConnectionComplete only ends the waiting. The break leaves just
                                // the dequeue loop, and the cleared queueEvents then ends the
                                // outer loops.
                                if (queuedEvent is WlanNotificationEventData)
                                {
                                    WlanNotificationEventData wnotifyData = (WlanNotificationEventData)queuedEvent;
                                    if (wnotifyData.notifyData.notificationSource == WlanNotificationSource.ACM
                                        && wnotifyData.notifyData.notificationCode == (int)WlanNotificationCodeAcm.ConnectionComplete)
                                    {
                                        queueEvents = false;
                                        break;
                                    }
                                }

                            }
                        }
                        if (queueEvents)
                        {
                            Thread.Sleep(1000);
                            Console.WriteLine("Waiting {0} sec.", nWaitConnectedCount);
                            Utility.RedrawUi();
                            // Pumping messages in each wait keeps the window responsive while this
                            // method blocks the calling thread.
                            System.Windows.Forms.Application.DoEvents(); // this must be included, to allow redraw UI
                                                                         //this is the part doing UI redraw while waiting connection
                        }

                    }
                    if (!queueEvents)
                    {
                        // check the connection state again
                        if (niWlanInterface.InterfaceState != WlanInterfaceState.Connected)
                        {
                            queueEvents = true;
                        }
                        else
                        {
                            sConnectedToSsid = Utility.Dot11Ssid2String(niWlanInterface.CurrentConnection.wlanAssociationAttributes.dot11Ssid);
                            if (sConnectedToSsid.CompareTo(sSsid) != 0)
                            {
                                queueEvents = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: {0}", e.Message);
            }
            finally
            {
                // Always runs so a later call starts with queuing off and no stale events.
                queueEvents = false;
                eventQueue.Clear();
            }

            if (niWlanInterface.InterfaceState != WlanInterfaceState.Connected)
            {
                Console.WriteLine("Failed to connected AP station");
                return false;
            }
            sConnectedToSsid = Utility.Dot11Ssid2String(niWlanInterface.CurrentConnection.wlanAssociationAttributes.dot11Ssid);
            if (sConnectedToSsid.CompareTo(sSsid) != 0)
            {
                Console.WriteLine("Connected to wrong AP station");
                return false;
            }

            Console.WriteLine("Success to connect to {0}", sSsid);

            bResult = WaitforValidIP();
            if (bResult == false)
            {
                Console.WriteLine("Can not get valid ip");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a profile from networkInfo and sPassword like AutoConnectAp, installs it, and
        /// connects by name with up to 3 attempts of up to 20 one-second checks each (about 60 s at
        /// most). If already connected to the same SSID (compared case-sensitively) and not forced,
        /// it only waits for an IP. Exceptions from Connect are not caught here; the finally block
        /// still resets the queue.
        /// </summary>
        public static bool Connect2ApTest(WlanAvailableNetwork networkInfo, string sPassword, bool bForceReconnect)
        {
            Console.WriteLine("In");
            string sConnectedSsid = string.Empty;

            string sTargetSsid = Utility.Dot11Ssid2String(networkInfo.dot11Ssid);

            string sKey;
            if (string.IsNullOrEmpty(sPassword))
                sKey = "";
            else
                sKey = sPassword;

            string sXml = DraveRia.Properties.Resources.Wifi_Profile;
            string sHexSsid = Utility.ConvertToHex(sTargetSsid).ToUpper();
            string sAuth = Wlan.getAuthAlgorithm(networkInfo.dot11DefaultAuthAlgorithm);
            string sCipher = Wlan.getCipherAlgorithm(networkInfo.dot11DefaultCipherAlgorithm);
            string sKeyType = Wlan.getKeyType(networkInfo.dot11DefaultCipherAlgorithm);
            sXml = sXml.Replace("{SSID}", System.Security.SecurityElement.Escape(sTargetSsid));
            sXml = sXml.Replace("{SSIDHEX}", sHexSsid);
            sXml = sXml.Replace("{KEY}", System.Security.SecurityElement.Escape(sKey));
            sXml = sXml.Replace("{AUTH}", sAuth);
            sXml = sXml.Replace("{CIPHER}", sCipher);
            sXml = sXml.Replace("{KEYTYPE}", sKeyType);

            String sAdapterIndex = niWlanInterface.NetworkInterface.GetIPProperties().GetIPv4Properties().Index.ToString();

            bool bResult = false;
            if (niWlanInterface.InterfaceState != WlanInterfaceState.Connected)
            {
                Console.WriteLine("Disconnection, connect to {0}", sTargetSsid);

                try
                {
                    niWlanInterface.DeleteProfile(sTargetSsid);
                }
                catch (Exception e)
                {
                    Console.WriteLine("DeleteProfile exception: {0}", e.Message);
                }

                try
                {
                    niWlanInterface.SetProfile(WlanProfileFlags.AllUser, sXml, true);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception: {0}", e.Message);
                    return false;
                }
            }
            else  // connected
            {
                sConnectedSsid = Utility.Dot11Ssid2String(niWlanInterface.CurrentConnection.wlanAssociationAttributes.dot11Ssid);
                Console.WriteLine("Connection, currentConnectedSsid:{0}, connect to {1}", sConnectedSsid, sTargetSsid);
                // With bForceReconnect the profile is replaced while the current connection stays
                // up; the later Connect call switches over.
                if (!bForceReconnect && String.Compare(sTargetSsid, sConnectedSsid, false) == 0)
                {
                    Console.WriteLine("Success to connect to {0}", sTargetSsid);

                    bResult = WaitforValidIP();
                    if (bResult == false)
                    {
                        Console.WriteLine("Can not get valid ip");
                        return false;
                    }
                    else
                        return true;
                }
                // drop profile for reset cache
                try
                {
                    Console.WriteLine("DeleteProfile: {0}", sTargetSsid);
                    niWlanInterface.DeleteProfile(sTargetSsid);
                }
                catch (Exception e)
                {
                    Console.WriteLine("DeleteProfile exception: {0}", e.Message);
                }

                // reconnect
                try
                {
                    niWlanInterface.SetProfile(WlanProfileFlags.AllUser, sXml, true);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception: {0}", e.Message);
                    return false;
                }
            }

            // As in Connect2ApByProfile2, the callback queues notifications until
            // ConnectionComplete arrives and the state and SSID are confirmed.
            queueEvents = true;

            int nRetry = 0;

            try
            {
                while (queueEvents && nRetry++ < 3)
                {
                    niWlanInterface.Connect(WlanConnectionMode.Profile, Dot11BssType.Any, sTargetSsid);

                    int nWaitConnectedCount = 0;
                    while (queueEvents && nWaitConnectedCount++ < 20)
                    {
                        lock (eventQueue)
                        {
                            while (eventQueue.Count != 0)
                            {
                                object queuedEvent = eventQueue.Dequeue();
                                if (queuedEvent is WlanNotificationEventData)
                                {
                                    WlanNotificationEventData wnotifyData = (WlanNotificationEventData)queuedEvent;
                                    if (wnotifyData.notifyData.notificationSource == WlanNotificationSource.ACM
                                        && wnotifyData.notifyData.notificationCode == (int)WlanNotificationCodeAcm.ConnectionComplete)
                                    {
                                        queueEvents = false;
                                        break;
                                    }
                                }

                            }
                        }
                        if (queueEvents)
                        {
                            Thread.Sleep(1000);
                            Console.WriteLine("Waiting {0} sec.", nWaitConnectedCount);
                            Utility.RedrawUi();
                            System.Windows.Forms.Application.DoEvents();
                            //wait time and do the GUI redraw and process windows message
                        }
                    }
                    if (!queueEvents)
                    {
                        // check the connection state again
                        if (niWlanInterface.InterfaceState != WlanInterfaceState.Connected)
                        {
                            queueEvents = true;
                        }
                        else
                        {
                            sConnectedSsid = Utility.Dot11Ssid2String(niWlanInterface.CurrentConnection.wlanAssociationAttributes.dot11Ssid);
                            if (sConnectedSsid.CompareTo(sTargetSsid) != 0)
                            {
                                queueEvents = true;
                            }
                        }
                    }
                }
            }
            finally
            {
                queueEvents = false;
                eventQueue.Clear();
            }

            if (niWlanInterface.InterfaceState != WlanInterfaceState.Connected)
            {
                Console.WriteLine("Failed to connected AP station");
                return false;
            }
            sConnectedSsid = Utility.Dot11Ssid2String(niWlanInterface.CurrentConnection.wlanAssociationAttributes.dot11Ssid);
            if (sConnectedSsid.CompareTo(sTargetSsid) != 0)
            {
                Console.WriteLine("Connected to wrong AP station");
                return false;
            }

            Console.WriteLine("Success to connect to {0}", sTargetSsid);

            bResult = WaitforValidIP();
            if (bResult == false)
            {
                Console.WriteLine("Can not get valid ip");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes the stored profile for ssid only while the interface is not connected; while it
        /// is connected nothing happens. A failed delete is only logged.
        /// </summary>
        public static void DeleteProfile(string ssid)
        {
            if (niWlanInterface.InterfaceState != WlanInterfaceState.Connected)
            {
                Console.WriteLine("Disconnection, connect to {0}", ssid);

                try
                {
                    niWlanInterface.DeleteProfile(ssid);
                }
                catch (Exception e)
                {
                    Console.WriteLine("DeleteProfile exception: {0}", e.Message);
                }
            }
        }
    }
}
