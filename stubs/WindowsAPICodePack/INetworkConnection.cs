// Stand-in for the Windows API Code Pack's COM interface INetworkConnection (one connection of the
// Windows network list manager, netprofm). It can't be had off Windows. This file builds in the
// program, beside the shipped NetworkConnectionCollection.cs that uses it.
using System;

namespace Microsoft.WindowsAPICodePack.Net
{
    internal interface INetworkConnection
    {
        Guid GetAdapterId();
    }
}
