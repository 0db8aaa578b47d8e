// Stand-in for the Windows API Code Pack's NetworkCollection (the networks the Windows network list
// manager enumerates). It can't be had off Windows. This file builds in the program, with Network.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.WindowsAPICodePack.Net
{
    public class NetworkCollection : IEnumerable<Network>
    {
        private IEnumerable<Network> networks;

        internal NetworkCollection(IEnumerable<Network> networks)
        {
            this.networks = networks;
        }

        public IEnumerator<Network> GetEnumerator()
        {
            return networks.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return networks.GetEnumerator();
        }
    }
}
