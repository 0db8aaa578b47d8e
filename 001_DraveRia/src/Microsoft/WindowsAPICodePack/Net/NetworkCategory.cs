namespace Microsoft.WindowsAPICodePack.Net
{
    /// <summary>
    /// Represents the various "scopes" of network category.
    /// </summary>
    public enum NetworkCategory
    {
        /// <summary>
        /// Values start at zero, so a default-initialized field reads as Public.
        /// </summary>
        Public = 0,
        Private = 1,
        Authenticated = 2,
    }
}
