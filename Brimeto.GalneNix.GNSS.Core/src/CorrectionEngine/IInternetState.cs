using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.GNSS.Core.CorrectionEngine
{
    /// <summary>
    /// Tells whether the internet connection is up, and when that changes.
    /// </summary>
    public interface IInternetState
    {
        /// <summary>
        /// Gets whether the internet connection is established.
        /// </summary>
        bool Established { get; }

        /// <summary>
        /// Raised with the new state when the internet connection comes up or goes down.
        /// </summary>
        event ProtectedEventHandler<bool> StateChanged;
    }
}
