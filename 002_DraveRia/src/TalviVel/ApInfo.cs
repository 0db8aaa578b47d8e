/*
 * Pairs one available wireless network with its list position, its SSID text and its MAC bytes, so
 * a single object carries the full network record.
 */
using Wlan;

namespace TalviVel
{
    public class ApInfo
    {
        public int ItemIndex
        {
            get;
            set;
        }

        public string ItemSsid
        {
            get;
            set;
        }

        public WlanAvailableNetwork ItemValue
        {
            get;
            set;
        }

        public byte[] ItemMac
        {
            get;
            set;
        }

        /// <summary>
        /// Arguments are stored as given, so the MAC array is shared with the caller rather than
        /// copied.
        /// </summary>
        public ApInfo(int nIndex, string sSsid, WlanAvailableNetwork anObject, byte[] byteMac)
        {
            this.ItemIndex = nIndex;
            this.ItemSsid = sSsid;
            this.ItemValue = anObject;
            this.ItemMac = byteMac;
        }

    }
}
