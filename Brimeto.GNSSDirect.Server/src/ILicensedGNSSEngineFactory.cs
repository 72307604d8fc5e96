using System.Collections.Generic;
using Brimeto.GalneNix.GNSS.Engine;

namespace Brimeto.GNSSDirect.Server
{
    /// <summary>
    /// Engine factory that creates engines only for a client set through SetGNSSEngineClient.
    /// </summary>
    public interface ILicensedGNSSEngineFactory
    {
        void SetGNSSEngineClient(IGNSSEngineClient gnssEngineClient);

        IGNSSEngine Create(IDictionary<string, string> uriParameters);

        void UpdateParameters(IGNSSEngine gnssEngine, IDictionary<string, string> uriParameters);
    }
}
