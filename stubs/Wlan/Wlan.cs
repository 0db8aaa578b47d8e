// Stand-in for the managed wrapper of the Windows WLAN API (wlanapi.dll: the Native Wifi types,
// enums and notification data). The enum values are those of the Windows API. It can't be had
// off Windows; see WlanClient.cs for the client, which finds no wireless interfaces here.
using System;

namespace TalviVel
{
    public static class Wlan
    {
        public enum Dot11AuthAlgorithm : uint
        {
            IEEE80211_Open = 1,
            IEEE80211_SharedKey = 2,
            WPA = 3,
            WPA_PSK = 4,
            WPA_None = 5,
            RSNA = 6,
            RSNA_PSK = 7,
        }

        public enum Dot11CipherAlgorithm : uint
        {
            None = 0x00,
            WEP40 = 0x01,
            TKIP = 0x02,
            CCMP = 0x04,
            WEP104 = 0x05,
            WEP = 0x101,
        }

        /// <summary>
        /// Windows DOT11_BSS_TYPE also has Infrastructure (1) and Independent (2), which are not
        /// defined here.
        /// </summary>
        public enum Dot11BssType
        {
            Any = 3,
        }

        public enum Dot11RadioState
        {
            Off = 2,
        }

        /// <summary>
        /// Windows WLAN_INTERFACE_STATE has eight states, NotReady (0) to Authenticating (7); only
        /// these two are defined here.
        /// </summary>
        public enum WlanInterfaceState
        {
            Connected = 1,
            Disconnected = 4,
        }

        public enum WlanConnectionMode
        {
            Profile = 0,
        }

        [Flags]
        public enum WlanProfileFlags
        {
            AllUser = 0,
        }

        [Flags]
        public enum WlanGetAvailableNetworkFlags
        {
            IncludeAllManualHiddenProfiles = 0x00000002,
        }

        [Flags]
        public enum WlanNotificationSource
        {
            ACM = 0x00000008,
            MSM = 0x00000010,
        }

        public enum WlanNotificationCodeAcm
        {
            ScanComplete = 7,
            ScanFail = 8,
            ConnectionComplete = 10,
            Disconnecting = 20,
            Disconnected = 21,
        }

        /// <summary>
        /// Windows DOT11_SSID holds a fixed 32-byte array; this plain byte[] has no marshalling
        /// layout and is null by default.
        /// </summary>
        public struct Dot11Ssid
        {
            public uint SSIDLength;
            public byte[] SSID;
        }

        /// <summary>
        /// Windows WLAN_AVAILABLE_NETWORK also has the profile name, BSS type, signal quality and
        /// flags; only three fields are kept here.
        /// </summary>
        public struct WlanAvailableNetwork
        {
            public Dot11Ssid dot11Ssid;
            public Dot11AuthAlgorithm dot11DefaultAuthAlgorithm;
            public Dot11CipherAlgorithm dot11DefaultCipherAlgorithm;
        }

        public struct WlanBssEntry
        {
            public Dot11Ssid dot11Ssid;
            public byte[] dot11Bssid;
        }

        public struct WlanAssociationAttributes
        {
            public Dot11Ssid dot11Ssid;
        }

        public struct WlanConnectionAttributes
        {
            public WlanAssociationAttributes wlanAssociationAttributes;
        }

        public struct WlanPhyRadioState
        {
            public Dot11RadioState dot11SoftwareRadioState;
        }

        public struct WlanRadioState
        {
            public WlanPhyRadioState[] PhyRadioState;
        }

        public struct WlanNotificationData
        {
            public WlanNotificationSource notificationSource;
            public int notificationCode;
        }

        public delegate void WlanNotificationCallbackDelegate(ref WlanNotificationData notificationData, IntPtr context);

        // The value of <authentication> in a WLAN profile.
        public static string getAuthAlgorithm(Dot11AuthAlgorithm algorithm)
        {
            switch (algorithm)
            {
                case Dot11AuthAlgorithm.IEEE80211_SharedKey:
                    return "shared";
                case Dot11AuthAlgorithm.WPA:
                    return "WPA";
                case Dot11AuthAlgorithm.WPA_PSK:
                case Dot11AuthAlgorithm.WPA_None:
                    return "WPAPSK";
                case Dot11AuthAlgorithm.RSNA:
                    return "WPA2";
                case Dot11AuthAlgorithm.RSNA_PSK:
                    return "WPA2PSK";
                default:
                    return "open";
            }
        }

        // The value of <encryption> in a WLAN profile.
        public static string getCipherAlgorithm(Dot11CipherAlgorithm algorithm)
        {
            switch (algorithm)
            {
                case Dot11CipherAlgorithm.WEP40:
                case Dot11CipherAlgorithm.WEP104:
                case Dot11CipherAlgorithm.WEP:
                    return "WEP";
                case Dot11CipherAlgorithm.TKIP:
                    return "TKIP";
                case Dot11CipherAlgorithm.CCMP:
                    return "AES";
                default:
                    return "none";
            }
        }

        // The value of <keyType> in a WLAN profile: WPA keys are pass phrases, WEP keys network keys.
        public static string getKeyType(Dot11CipherAlgorithm algorithm)
        {
            switch (algorithm)
            {
                case Dot11CipherAlgorithm.TKIP:
                case Dot11CipherAlgorithm.CCMP:
                    return "passPhrase";
                default:
                    return "networkKey";
            }
        }
    }
}
