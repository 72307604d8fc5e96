using System.Collections.Generic;

namespace Brimeto.GalneNix.GNSS.System.Protocols
{
    /// <summary>
    /// Provides the collection of protocol objects.
    /// </summary>
    public class GNSSProtocolCollection : List<IGNSSProtocol>
    {
        /// <summary>
        /// Instantiate a new, empty instance of a GNSS Protocol Collection.
        /// </summary>
        public GNSSProtocolCollection()
        {
        }
    }
}
