/*
 * Tracks how the machine is connected to a network and controls its wired adapters. Three checks,
 * for a Wi-Fi Direct soft access point, a wired Ethernet link with a gateway and a wireless LAN,
 * each record a state, a network name and a local IPv4 address on success; on failure they leave
 * the earlier values untouched. The getters read those fields back. Adapter data comes from WMI
 * Win32_NetworkAdapter: the constructor snapshots every adapter that has a connection id into
 * allNetworkAdapter, and the LAN helpers filter that snapshot and enable or disable adapters by
 * DeviceID. A shared instance is created on demand through GetDefaultNetworkMonitor.
 */
#define TESTING

using System;
using System.Collections.Generic;
using System.Management;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.WindowsAPICodePack.Net;
using System.Linq;
using TalviVel; // added for ADD_NetCheck_WiFi

namespace DraveRia
{
    /// <summary>
    /// This class intends to monitor the network status changing
    /// </summary>
    public class NetworkMonitor
    {
        //NetworkStatus
        public enum NetwordState
        {
            kNS_NotConnect = 0,
            kNS_WIFI = 1,
            kNS_LAN = 2,
            /// <summary>
            /// Value stored by CheckNetworkStatus_Ethernet for a wired link; kNS_LAN itself is
            /// never assigned in this class.
            /// </summary>
            kNS_STATION = 3,
            kNS_NSS = 4,
            /// <summary>
            /// Stored by CheckNetworkStatus_SoftAP.
            /// </summary>
            kNS_WIFI_HOTSPOT = 5
        };

        //add networkadapter status
        public List<NetworkAdapter> allNetworkAdapter = new List<NetworkAdapter>();
        /// <summary>
        /// Record of one WMI adapter row, with properties set only by the constructor. NetEnabled
        /// holds 1 for enabled and -1 for disabled, and AdapterTypeID is -1 when WMI reports none.
        /// </summary>
        public class NetworkAdapter
        {
            public int DeviceId { get; private set; }
            public string Name { get; private set; }
            public int NetEnabled { get; private set; }
            public string Description { get; private set; }
            public int NetConnectionStatus { get; private set; }
            public string NetConnectionId { get; private set; }
            public int AdapterTypeID { get; private set; }

            public NetworkAdapter(int deviceId, string name, string description, int netEnabled, int netConnectionStatus, string netConnectionId, int adapterTypeID)
            {
                this.DeviceId = deviceId;
                this.Name = name;
                this.NetEnabled = netEnabled;
                this.NetConnectionStatus = netConnectionStatus;
                this.Description = description;
                this.NetConnectionId = netConnectionId;
                this.AdapterTypeID = adapterTypeID;
            }

            private enum EnumEnableDisableResult
            {
                Fail = -1,
                Unknow = 0,
                Success = 1
            };
            private enum EnumNetEnabledStatus
            {
                Disabled = -1,
                Unknow = 0,
                Enabled = 1
            };
        };

        //Private member

        int m_NetworkState = (int)NetwordState.kNS_NotConnect; // 0: Not connection; 1: WIFI; 2: LAN; 3: Station
        /// <summary>
        /// Set by the last successful check; getRouterName reports it only for the Wi-Fi and
        /// hotspot states.
        /// </summary>
        string m_RouterName = ""; // Router name
        /// <summary>
        /// Keeps its previous value when a later check fails, because no check resets it.
        /// </summary>
        string m_IPAddress = "0.0.0.0"; // Current connected local ip address

        // Add Singleton, 2016/07/27
        private static NetworkMonitor g_NetworkMonitor = null;

        /// <summary>
        /// Every instance queries WMI on construction, so its adapter data reflects that moment
        /// until getAllNetworkAdapter is called again.
        /// </summary>
        public NetworkMonitor()
        {
            getAllNetworkAdapter();
        }

        //Singleton 
        public static NetworkMonitor GetDefaultNetworkMonitor()
        {
            // Created on the first call and reused until ReleaseDefaultNetworkMonitor clears it.
            if (g_NetworkMonitor != null)
            {
               
                return g_NetworkMonitor;

            }
            g_NetworkMonitor = new NetworkMonitor();
            
            return g_NetworkMonitor;
        }

        /// <summary>
        /// Only drops the static reference. Instances already handed out keep working, and the next
        /// GetDefaultNetworkMonitor builds a new one with a fresh adapter snapshot.
        /// </summary>
        public static void ReleaseDefaultNetworkMonitor()
        {
            if (g_NetworkMonitor != null)
            {
               
                g_NetworkMonitor = null;
              
            }
        }

        /// <summary>
        /// True when an up Wi-Fi Direct virtual adapter has an IPv4 address. The state then becomes
        /// kNS_WIFI_HOTSPOT and the name comes from the Network List Manager, which may be empty.
        /// On false nothing changes.
        /// </summary>
        public bool CheckNetworkStatus_SoftAP()
        {
            bool isHotSpot = false;
            string ipAddress = null;

            ipAddress = GetLocalIPv4_SoftAP();
            if (ipAddress != "")
            {
                m_RouterName = GetSoftAPName();
                m_NetworkState = (int)NetwordState.kNS_WIFI_HOTSPOT;
                m_IPAddress = ipAddress;
                isHotSpot = true;
            }

           
            return isHotSpot;
        }

        /// <summary>
        /// True when an up Ethernet interface with a real gateway has an IPv4 address. It stores
        /// kNS_STATION rather than kNS_LAN, plus the Network List Manager name, which is empty if
        /// no connected network matches the interface.
        /// </summary>
        public bool CheckNetworkStatus_Ethernet()
        {
            bool isLAN = false;
            string ipAddress = null;

            ipAddress = GetLocalIPv4();
            if (ipAddress != "")
            {
                m_RouterName = GetEthernetName();
                m_NetworkState = (int)NetwordState.kNS_STATION;
                m_IPAddress = ipAddress;
                isLAN = true;
            }



            return isLAN;
        }


        /// <summary>
        /// Check current network status over wireless
        /// Return: true (Network connected), false (Network not connected)
        /// </summary>
        /// 
        public bool CheckNetworkStatus_WiFi()
        {
            // Only the first WLAN interface is inspected, because the outer loop breaks after one
            // pass. Its SSID is decoded as ASCII over SSIDLength bytes, and the first IPv4 unicast
            // address on that interface is used. Any exception is logged and the method returns
            // false.
            bool isWLAN = false;
            string ipAddress = null;
            bool executeState = false;
            string myConnectionProfileName = "LAN";

            //ADD_NetCheck_WiFi start
            try
            {
                using (WlanClient wlanClient = new WlanClient())
                {
                    foreach (WlanClient.WlanInterface wlanInterface in wlanClient.Interfaces)
                    {
                        Wlan.Dot11Ssid ssid = wlanInterface.CurrentConnection.wlanAssociationAttributes.dot11Ssid;
                        myConnectionProfileName = new string(System.Text.Encoding.ASCII.GetChars(ssid.SSID, 0, (int)ssid.SSIDLength));

                        //Get the default gateway ip address of wireless
                        UnicastIPAddressInformationCollection ipInfoCollection = wlanInterface.NetworkInterface.GetIPProperties().UnicastAddresses;
                        foreach (UnicastIPAddressInformation ipInfo in ipInfoCollection)
                        {
                            if (ipInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                ipAddress = ipInfo.Address.ToString();
                                isWLAN = true;
                                break;
                            }
                        }
                        break;
                    }
                }
            }
            catch (System.IO.IOException ex)
            {
                NSSModel.PMSystem.OutputDebugMessage("NetworkMonitor - CheckNetworkStatus_WiFi - Exception:%s", ex.Message);
            }
            catch (Exception ex)
            {
                NSSModel.PMSystem.OutputDebugMessage("NetworkMonitor - CheckNetworkStatus_WiFi - Exception:%s", ex.Message);
            }

            if (isWLAN)
            {
                m_RouterName = myConnectionProfileName;
                m_NetworkState = (int)NetwordState.kNS_WIFI;
                m_IPAddress = ipAddress;
                executeState = true;
            }

            return executeState;
        }

        /// <summary>
        /// Return the current connected local ip address
        /// </summary>
        public string getLocalIpAddress()
        {
            return m_IPAddress;
        }

        /// <summary>
        /// Return the connected Router Name
        /// </summary>
        public string getRouterName()
        {
            // Maps the state to a name: the stored name for Wi-Fi and hotspot, the fixed text
            // "LAN" for the Ethernet (station) state, and an empty string for every other state.
            string RouterName = "";
            if (m_NetworkState == (int)NetwordState.kNS_WIFI)
            {
                RouterName = m_RouterName;
            }
            else if (m_NetworkState == (int)NetwordState.kNS_STATION)
            {
                RouterName = "LAN";
            }
            else if (m_NetworkState == (int)NetwordState.kNS_WIFI_HOTSPOT)
            {
                RouterName = m_RouterName;
            }
            return RouterName;
        }

        public int getNetworkStatus()
        {
            return m_NetworkState;
        }

        /// <summary>
        /// Return the name of the current network state
        /// </summary>
        public string PrintNetworkState()
        {
            // Returns an empty string for kNS_LAN and kNS_NSS, which have no branch here.
            string stateName = "";
            if (m_NetworkState == (int)NetwordState.kNS_WIFI_HOTSPOT)
            {
                stateName = "kNS_WIFI_HOTSPOT";
            }
            else if (m_NetworkState == (int)NetwordState.kNS_WIFI)
            {
                stateName = "kNS_WIFI";
            }
            else if (m_NetworkState == (int)NetwordState.kNS_STATION)
            {
                stateName = "kNS_STATION";
            }
            else if (m_NetworkState == (int)NetwordState.kNS_NotConnect)
            {
                stateName = "kNS_NotConnect";
            }
            return stateName;
        }

        /// <summary>
        /// Enable or Disable NetworkAdapter By Id
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="enabled"></param>
        public void changeNetworkAdapterStatus(int deviceId, bool enabled)
        {
            // Finds the adapter in WMI Win32_NetworkAdapter by DeviceID and calls its Enable or
            // Disable method; the return value of InvokeMethod is not examined.
            ManagementObject findNetworkAdapterResult = new ManagementObject();
            string WMIPath = "SELECT DeviceID,ProductName,Description,NetEnabled FROM Win32_NetworkAdapter WHERE DeviceID = " + deviceId;
            ObjectQuery objectQuery = new ObjectQuery(WMIPath);
            ManagementObjectSearcher managementOSearcher = new ManagementObjectSearcher(objectQuery);

            ManagementObjectCollection findedNetworkAdapter = managementOSearcher.Get();

            // Keeps the last object in the result set.
            foreach (ManagementObject obj in findedNetworkAdapter)
            {
                findNetworkAdapterResult = obj;
            }


            if (enabled)
            {
                findNetworkAdapterResult.InvokeMethod("Enable", null);
            }
            else
            {
                findNetworkAdapterResult.InvokeMethod("Disable", null);
            }
        }

        /// <summary>
        /// disable network adapter include LAN
        /// </summary>
        public void changeNetworkAdapterStatus_Lan(bool enable)
        {
            // Works from the cached allNetworkAdapter snapshot. An adapter counts as LAN when its
            // AdapterTypeID is 0, which WMI uses for Ethernet 802.3, or when its connection id is
            // exactly "Local Network Connection", unless that id contains "Wi-Fi".
            foreach (NetworkAdapter networkAdapter in allNetworkAdapter)
            {
                if (networkAdapter.AdapterTypeID == 0 || networkAdapter.NetConnectionId.Equals("Local Network Connection"))//find Lan
                {
                    if (!networkAdapter.NetConnectionId.Contains("Wi-Fi"))//add 2016/11/09
                    {

                        // In both branches only adapters recorded in the snapshot as enabled (1)
                        // are passed on.
                        if (enable)//enable lan
                        {
                            if (networkAdapter.NetEnabled == 1)
                            {
                                changeNetworkAdapterStatus(networkAdapter.DeviceId, true);
                            }
                        }
                        else//disenable lan
                        {
                            if (networkAdapter.NetEnabled == 1)
                            {
                                changeNetworkAdapterStatus(networkAdapter.DeviceId, false);
                            }
                        }
                    }//if (!networkAdapter.NetConnectionId.Contains("Wi-Fi"))
                }//if (networkAdapter.AdapterTypeID == 0)
            }//foreach
        }


        /// <summary>
        /// get the LAN network adapters
        /// </summary>
        /// <returns></returns>
        public List<NetworkAdapter> getNetworkAdapter_Lan()
        {
            // Uses the same LAN filter as changeNetworkAdapterStatus_Lan. It returns a new list on
            // every call, which is empty when no adapter matches.
            List<NetworkAdapter> allNetworkAdapterLan = new List<NetworkAdapter>();
            foreach (NetworkAdapter networkAdapter in allNetworkAdapter)
            {
                if (networkAdapter.AdapterTypeID == 0 || networkAdapter.NetConnectionId.Equals("Local Network Connection"))//find Lan
                {
                    if (!networkAdapter.NetConnectionId.Contains("Wi-Fi"))//add 2016/11/08
                    {
                        allNetworkAdapterLan.Add(networkAdapter);
                    }
                }
            }
            return allNetworkAdapterLan;
        }


        /// <summary>
        /// Check Current ip address 
        /// </summary>
        /// <returns></returns>
        private string GetLocalIPv4_SoftAP()
        {
            // Looks for up Wireless80211 interfaces whose description names the Wi-Fi Direct
            // virtual adapter. There is no break, so the last IPv4 address of the last matching
            // interface wins. An empty string means none was found, which callers treat as not
            // connected. IOException is swallowed; other exceptions propagate.
            string ipAddress = "";

            try
            {
                foreach (NetworkInterface CurrentNetworkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (CurrentNetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 &&
                        CurrentNetworkInterface.OperationalStatus == OperationalStatus.Up &&
                        CurrentNetworkInterface.Description.Contains("Microsoft Wi-Fi Direct Virtual Adapter"))
                    {
                        foreach (UnicastIPAddressInformation UnicastIPAddressInformationObject in CurrentNetworkInterface.GetIPProperties().UnicastAddresses)
                        {
                            if (UnicastIPAddressInformationObject.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                ipAddress = UnicastIPAddressInformationObject.Address.ToString();
                            }
                        }
                    }
                }
            }
            catch (System.IO.IOException)
            {

            }

            return ipAddress;
        }

        /// <summary>
        /// Check Current ip address 
        /// </summary>
        /// <returns></returns>
        private string GetLocalIPv4()
        {
            string ipAddress = "";

            try
            {
                foreach (NetworkInterface CurrentNetworkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    GatewayIPAddressInformation gateway = CurrentNetworkInterface.GetIPProperties().GatewayAddresses.FirstOrDefault();
                    if (gateway != null && !gateway.Address.ToString().Equals("0.0.0.0") && CurrentNetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet &&
                        CurrentNetworkInterface.OperationalStatus == OperationalStatus.Up)
                    {
                        foreach (UnicastIPAddressInformation UnicastIPAddressInformationObject in CurrentNetworkInterface.GetIPProperties().UnicastAddresses)
                        {
                            if (UnicastIPAddressInformationObject.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                ipAddress = UnicastIPAddressInformationObject.Address.ToString();
                            }
                        }
                    }
                }
            }
            catch (System.IO.IOException ex)
            {
                NSSModel.PMSystem.OutputDebugMessage("NetworkMonitor - GetLocalIPv4 - Exception:%s", ex.Message);
            }

            return ipAddress;
        }

        /// <summary>
        /// Check Current IPv4 NetWork Connection name
        /// </summary>
        /// <returns></returns>
        private string GetEthernetName()
        {
            // Picks the same interface as GetLocalIPv4 and looks it up among the Network List
            // Manager's connected networks. Each connection's AdapterId is wrapped in braces to
            // match the form of NetworkInterface.Id and compared case-insensitively. The first
            // match returns that network's name at once; otherwise an empty string is returned.
            string networkName = "";

            try
            {
                foreach (NetworkInterface CurrentNetworkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    GatewayIPAddressInformation gateway = CurrentNetworkInterface.GetIPProperties().GatewayAddresses.FirstOrDefault();
                    if (gateway != null && !gateway.Address.ToString().Equals("0.0.0.0") && CurrentNetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet &&
                        CurrentNetworkInterface.OperationalStatus == OperationalStatus.Up)
                    {
                        IPInterfaceProperties ipProperties = CurrentNetworkInterface.GetIPProperties();
                        IPAddressCollection addressCollection = ipProperties.DhcpServerAddresses;

                        string adapterID = "";
                        NetworkCollection connectedNetworks = NetworkListManager.GetNetworks(NetworkConnectivityLevels.Connected);
                        foreach (Network network in connectedNetworks)
                        {
                            foreach (NetworkConnection connection in network.Connections)
                            {
                                adapterID = "{" + connection.AdapterId.ToString() + "}";
                                if (string.Compare(adapterID, CurrentNetworkInterface.Id.ToString(), true) == 0)
                                {
                                    networkName = network.Name;
                                    return networkName;
                                }
                            } //end foreach
                        } //end foreach
                    }//End if 
                }//End foreach
            }
            catch (System.IO.IOException ex)
            {
                NSSModel.PMSystem.OutputDebugMessage("NetworkMonitor - GetEthernetName - Exception:%s", ex.Message);
            }

            return networkName;
        }

        /// <summary>
        /// Check Current SoftAP NetWork Connection name
        /// </summary>
        /// <returns></returns>
        private string GetSoftAPName()
        {
            // Same Network List Manager lookup as GetEthernetName, applied to the Wi-Fi Direct
            // virtual adapter selected by GetLocalIPv4_SoftAP's filter; IOException is swallowed
            // without logging.
            string networkName = "";

            try
            {
                foreach (NetworkInterface CurrentNetworkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (CurrentNetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 &&
                        CurrentNetworkInterface.OperationalStatus == OperationalStatus.Up &&
                        CurrentNetworkInterface.Description.Contains("Microsoft Wi-Fi Direct Virtual Adapter"))
                    {
                        IPInterfaceProperties ipProperties = CurrentNetworkInterface.GetIPProperties();
                        IPAddressCollection addressCollection = ipProperties.DhcpServerAddresses;

                        string adapterID = "";
                        NetworkCollection connectedNetworks = NetworkListManager.GetNetworks(NetworkConnectivityLevels.Connected);
                        foreach (Network network in connectedNetworks)
                        {
                            foreach (NetworkConnection connection in network.Connections)
                            {
                                adapterID = "{" + connection.AdapterId.ToString() + "}";
                                if (string.Compare(adapterID, CurrentNetworkInterface.Id.ToString(), true) == 0)
                                {
                                    networkName = network.Name;
                                    return networkName;
                                }
                            } //end foreach
                        } //end foreach
                    }//End if 
                }//End foreach
            }
            catch (System.IO.IOException)
            {

            }

            return networkName;
        }

        public void getAllNetworkAdapter()
        {
            // The WHERE clause returns only adapters that have a connection id, so NetConnectionId
            // is non-null for every entry built below.
            string WMIPath = "SELECT DeviceID, ProductName, Description, NetEnabled, NetConnectionStatus, NetConnectionId, AdapterTypeID FROM Win32_NetworkAdapter WHERE NetConnectionId != NULL ";
            ManagementObjectSearcher managementOSearcher = new ManagementObjectSearcher(WMIPath);
            ManagementObjectCollection wmiFindedAllNetworkAdapterList = managementOSearcher.Get();

            // The list is cleared before filling, so it holds only this query's rows; if a later
            // row throws during conversion, the list is left partly filled.
            allNetworkAdapter.Clear();

            foreach (ManagementObject wmiFindNetworkAdapter in wmiFindedAllNetworkAdapterList)
            {

                // Every row's fields are written to the console before the record is built.
                Console.WriteLine("-----------------------------------------------------");
                string networkStatus = wmiFindNetworkAdapter["NetEnabled"].ToString();
                int deviceId = Convert.ToInt32(wmiFindNetworkAdapter["DeviceID"].ToString());
                int adapterTypeID;
                // Stored as -1 so a null value never matches the AdapterTypeID 0 test in the LAN
                // filters.
                if (wmiFindNetworkAdapter["AdapterTypeID"] == null)//wifi adapter type wont find
                {
                    adapterTypeID = -1;
                }
                else
                {
                    adapterTypeID = Convert.ToInt32(wmiFindNetworkAdapter["AdapterTypeID"].ToString());
                }

                string netConnectionId = wmiFindNetworkAdapter["NetConnectionId"].ToString();
                string productName = wmiFindNetworkAdapter["ProductName"].ToString();
                string description = wmiFindNetworkAdapter["Description"].ToString();
                int netConnectionStatus = Convert.ToInt32(wmiFindNetworkAdapter["NetConnectionStatus"].ToString());

                Console.WriteLine("DeviceID = " + deviceId);
                Console.WriteLine("ProductName = " + productName);
                Console.WriteLine("Description = " + description);
                Console.WriteLine("NetEnabled = " + networkStatus);
                Console.WriteLine("NetConnectionStatus = " + netConnectionStatus);
                Console.WriteLine("NetConnectionId = " + netConnectionId);
                Console.WriteLine("AdapterTypeID = " + adapterTypeID);

                Console.WriteLine("-----------------------------------------------------");

                // The WMI boolean is mapped to 1 or -1; the unknown value 0 is never produced
                // here.
                int netEnabled = Convert.ToBoolean(wmiFindNetworkAdapter["NetEnabled"].ToString()) ? 1 : -1; // 1=Enabled/-1=Disabled/0=Uknown
                int AdapterTypeID;
                if (wmiFindNetworkAdapter["AdapterTypeID"] == null)//wifi adapter type wont find
                {
                    AdapterTypeID = -1;
                }
                else
                {
                    AdapterTypeID = Convert.ToInt32(wmiFindNetworkAdapter["AdapterTypeID"].ToString());
                }
                string NetConnectionId = wmiFindNetworkAdapter["NetConnectionId"].ToString();

                // DeviceID is parsed from its WMI string form; this same number is placed later in
                // changeNetworkAdapterStatus's WHERE clause.
                allNetworkAdapter.Add(new NetworkAdapter(
                    Convert.ToInt32(wmiFindNetworkAdapter["DeviceID"].ToString()),
                    wmiFindNetworkAdapter["ProductName"].ToString(),
                    wmiFindNetworkAdapter["Description"].ToString(),
                    netEnabled,
                    Convert.ToInt32(wmiFindNetworkAdapter["NetConnectionStatus"].ToString()),
                    NetConnectionId,
                    AdapterTypeID
                    ));
            } //End foreach 
        } //End getAllNetworkAdapter
    }
}
