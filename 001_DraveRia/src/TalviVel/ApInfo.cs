/*
 * Holds one scanned access point: its list position, its SSID, the raw WLAN network record and its
 * MAC bytes. Every property stays settable after construction.
 */
using System;

namespace TalviVel
{
    /// <summary>
    /// 记录AP的序号、SSID和MAC地址
    /// </summary>
    public class ApInfo
    {
        /// <summary>
        /// The MAC array is stored by reference, so later changes to the caller's array show
        /// through ItemMac.
        /// </summary>
        public ApInfo(int nIndex, string sSsid, Wlan.WlanAvailableNetwork anObject, byte[] byteMac)
        {
            ItemIndex = nIndex;
            ItemSsid = sSsid;
            ItemValue = anObject;
            ItemMac = byteMac;
        }

        public int ItemIndex
        {
            get; set;
        }
        public String ItemSsid
        {
            get; set;
        }
        public Wlan.WlanAvailableNetwork ItemValue
        {
            get; set;
        }
        public byte[] ItemMac
        {
            get; set;
        }
    }



}
