/*
 * Builds GNSS engines from a connection URI or from URI parameters, and applies new parameters to
 * an existing engine.
 */
using System;
using System.Collections.Generic;

namespace Brimeto.GalneNix.GNSS.Engine
{
    public interface IGNSSEngineFactory
    {
        IGNSSEngine Create(Uri connectionUri);
        IGNSSEngine Create(IDictionary<string, string> uriParameters);
        void UpdateParameters(IGNSSEngine gnssEngine, IDictionary<string, string> uriParameters);
    }
}
