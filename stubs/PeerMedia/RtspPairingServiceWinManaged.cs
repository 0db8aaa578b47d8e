// Stand-in for the PeerMedia engine's RTSP pairing service (the Windows service that pairs a
// transmitter dongle over USB/RTSP, writes its EEPROM and sends it firmware). The service object can
// be created, but no dongle is attached here: every USB, EEPROM, firmware and network action fails.
namespace PeerMedia
{
    public class RtspPairingServiceWinManaged
    {
        private static RtspPairingServiceWinManaged g_Default = new RtspPairingServiceWinManaged();

        public static RtspPairingServiceWinManaged defaultRtspPairingServiceWin()
        {
            return g_Default;
        }

        // The service object itself needs nothing outside; what it drives is missing.
        public bool CreateServiceW()
        {
            return true;
        }

        public void ReleaseService()
        {
        }

        // Pairing over the network needs a dongle to pair with.
        public bool StartServiceW(string DeviceName, string RouterName, string RouterPassword, string IPAddress)
        {
            return false;
        }

        public void StopService()
        {
        }

        public bool USBInit()
        {
            return false;
        }

        public void USBStop()
        {
        }

        public bool WriteDataToEEPROM(string[] Addresses, string[] Values, int Count)
        {
            return false;
        }

        public bool StartFwUpdate(string Path)
        {
            return false;
        }
    }
}
