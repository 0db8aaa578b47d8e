namespace NSSModel
{
    /// <summary>
    /// The pairing path for AppSetting.NetworkPairingMode; the values match
    /// AppSetting.PairingMode (0: UVC, 1: WiFi, 2: HID).
    /// </summary>
    public enum NetworkPairingMode
    {
        kAudio = 0,
        kVideo,
        kUsbHID
    }
}
