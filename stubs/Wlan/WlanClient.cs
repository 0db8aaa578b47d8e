// Stand-in for the managed client of the Windows WLAN API (wlanapi.dll: WlanOpenHandle,
// WlanEnumInterfaces, WlanRegisterNotification and the per-interface calls). It can't be had off
// Windows, and there are no wireless interfaces here: Interfaces is an empty array. It keeps the
// notification callback it is handed; each interface keeps the profiles it is handed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Xml.Linq;
using static TalviVel.Wlan;

namespace TalviVel
{
    public class WlanClient : IDisposable
    {
        private WlanNotificationCallbackDelegate m_Callback;
        private WlanInterface[] m_Interfaces = new WlanInterface[0];

        public WlanClient()
        {
        }

        public WlanClient(WlanNotificationCallbackDelegate callback)
        {
            m_Callback = callback;
        }

        public WlanInterface[] Interfaces
        {
            get { return m_Interfaces; }
        }

        public void Dispose()
        {
            m_Callback = null;
        }

        public class WlanInterface
        {
            private NetworkInterface m_NetworkInterface;
            private Dictionary<string, string> m_Profiles = new Dictionary<string, string>();

            internal WlanInterface(NetworkInterface networkInterface)
            {
                m_NetworkInterface = networkInterface;
            }

            public NetworkInterface NetworkInterface
            {
                get { return m_NetworkInterface; }
            }

            public string InterfaceDescription
            {
                get { return m_NetworkInterface.Description; }
            }

            // Without a radio nothing is heard and nothing connects.
            public WlanInterfaceState InterfaceState
            {
                get { return WlanInterfaceState.Disconnected; }
            }

            public WlanConnectionAttributes CurrentConnection
            {
                get { return new WlanConnectionAttributes(); }
            }

            public WlanRadioState RadioState
            {
                get { return new WlanRadioState { PhyRadioState = new WlanPhyRadioState[0] }; }
            }

            public void Scan()
            {
            }

            public WlanAvailableNetwork[] GetAvailableNetworkList(WlanGetAvailableNetworkFlags flags)
            {
                return new WlanAvailableNetwork[0];
            }

            public WlanBssEntry[] GetNetworkBssList()
            {
                return new WlanBssEntry[0];
            }

            public void Connect(WlanConnectionMode connectionMode, Dot11BssType bssType, string profile)
            {
            }

            public void Disconnect()
            {
            }

            // A profile is kept under the <name> of its XML, as Windows keeps it.
            public void SetProfile(WlanProfileFlags flags, string profileXml, bool overwrite)
            {
                string name = XDocument.Parse(profileXml).Root.Elements().First(e => e.Name.LocalName == "name").Value;
                if (overwrite || !m_Profiles.ContainsKey(name))
                {
                    m_Profiles[name] = profileXml;
                }
            }

            public string GetProfileXml(string profileName)
            {
                return m_Profiles[profileName];
            }

            public void DeleteProfile(string profileName)
            {
                m_Profiles.Remove(profileName);
            }
        }
    }
}
