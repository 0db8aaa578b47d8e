// Stand-in for the Windows API Code Pack's Network (a wrapper of a COM INetwork of the Windows
// network list manager). It can't be had off Windows. This file builds in the program, since its
// Connections is the shipped NetworkConnectionCollection.
using System.Collections;

namespace Microsoft.WindowsAPICodePack.Net
{
    public class Network
    {
        private string name;
        // Items are INetworkConnection, as NetworkConnectionCollection expects.
        private IEnumerable networkConnections;

        internal Network(string name, IEnumerable networkConnections)
        {
            this.name = name;
            this.networkConnections = networkConnections;
        }

        public string Name
        {
            get { return name; }
        }

        public NetworkConnectionCollection Connections
        {
            get { return new NetworkConnectionCollection(networkConnections); }
        }
    }
}
