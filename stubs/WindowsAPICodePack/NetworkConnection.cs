// Stand-in for the Windows API Code Pack's NetworkConnection (a wrapper of a COM
// INetworkConnection). It can't be had off Windows. This file builds in the program, since the
// shipped NetworkConnectionCollection.cs constructs it.
using System;

namespace Microsoft.WindowsAPICodePack.Net
{
    public class NetworkConnection
    {
        private INetworkConnection networkConnection;

        internal NetworkConnection(INetworkConnection networkConnection)
        {
            this.networkConnection = networkConnection;
        }

        public Guid AdapterId
        {
            get { return networkConnection.GetAdapterId(); }
        }
    }
}
