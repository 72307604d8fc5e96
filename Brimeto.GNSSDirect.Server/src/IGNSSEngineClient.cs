using Brimeto.GalneNix.Core.Authorization;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;

namespace Brimeto.GNSSDirect.Server
{
    /// <summary>
    /// One authorized client application as the engine manager, the wrappers and the policies see
    /// it.
    /// </summary>
    public interface IGNSSEngineClient
    {
        int ConnectionID { get; }

        IAuthorizationInfo AuthorizationInfo { get; }

        IReceiverConfiguration ReceiverConfiguration { get; set; }

        bool RestrictedAPIEnabled { get; }

        bool HighAccuracyEnabled { get; }

        bool MultiHzPositionsEnabled { get; }
    }
}
