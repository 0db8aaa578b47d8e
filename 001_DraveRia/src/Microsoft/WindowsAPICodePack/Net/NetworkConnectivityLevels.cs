namespace Microsoft.WindowsAPICodePack.Net
{
    /// <summary>
    /// Represents the various "levels" of network connectivity.
    /// </summary>
    [System.Flags]
    public enum NetworkConnectivityLevels
    {
        Connected = 1,
        Disconnected = 2,
        /// <summary>
        /// All combines both bits, so tests should use HasFlag or a mask rather than equality with
        /// a single level.
        /// </summary>
        All = Connected | Disconnected,
    }
}
