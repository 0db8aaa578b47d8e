/*
 * Presents a weakly typed sequence of INetworkConnection objects as a strongly typed
 * IEnumerable<NetworkConnection>. Nothing is cached: each enumeration walks the source again and
 * builds a new NetworkConnection wrapper for each element as it is reached.
 */
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.WindowsAPICodePack.Net
{
    /// <summary>
    /// This class provides access to the strongly-typed <see cref="NetworkConnection"/>
    /// objects.
    /// </summary>
    public class NetworkConnectionCollection : IEnumerable<NetworkConnection>
    {
        /// <summary>
        /// Kept exactly as given and read again on every enumeration.
        /// </summary>
        private IEnumerable networkConnectionEnumerable;

        internal NetworkConnectionCollection(IEnumerable networkConnectionEnumerable)
        {
            this.networkConnectionEnumerable = networkConnectionEnumerable;
        }

        #region IEnumerable<NetworkConnection> Members

        /// <summary>
        /// Gets the enumerator for the collection.
        /// </summary>
        /// <returns>IEnumerator&lt;<see cref="NetworkConnection"/>&gt;</returns>
        public IEnumerator<NetworkConnection> GetEnumerator()
        {
            // The foreach casts each element to INetworkConnection, so an element of another type
            // throws InvalidCastException when enumeration reaches it.
            foreach (INetworkConnection connection in networkConnectionEnumerable)
            {
                yield return new NetworkConnection(connection);
            }
        }

        #endregion IEnumerable<NetworkConnection> Members

        #region IEnumerable Members

        /// <summary>
        /// Repeats the generic iterator, so both interfaces yield the same kind of wrappers.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (INetworkConnection connection in networkConnectionEnumerable)
            {
                yield return new NetworkConnection(connection);
            }
        }

        #endregion IEnumerable Members
    }
}
