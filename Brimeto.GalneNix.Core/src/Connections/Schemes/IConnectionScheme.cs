using System.Collections.Generic;

namespace Brimeto.GalneNix.Core.Connections.Schemes
{
    /// <summary>
    /// An interface that describes the URI schemes a connection provider supports.
    /// </summary>
    public interface IConnectionScheme
    {
        /// <summary>
        /// The URI schemes supported.
        /// </summary>
        IEnumerable<string> SupportedSchemes { get; }
        /// <summary>
        /// The default URI scheme.
        /// </summary>
        string DefaultScheme { get; }
    }
}
