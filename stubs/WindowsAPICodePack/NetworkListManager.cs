// Stand-in for the Windows API Code Pack's NetworkListManager (over the COM network list manager,
// netprofm). There is no network list manager off Windows, so it finds no networks: GetNetworks
// returns an empty collection. This file builds in the program, with NetworkCollection.
namespace Microsoft.WindowsAPICodePack.Net
{
    public static class NetworkListManager
    {
        public static NetworkCollection GetNetworks(NetworkConnectivityLevels level)
        {
            return new NetworkCollection(new Network[0]);
        }
    }
}
