/*
 * SBAS correction status that is cloneable and equatable and exposes its satellites as a read-only
 * collection.
 */
using System;
using System.Collections.ObjectModel;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.Core.Data;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData
{
    public interface IRTCStatusSBAS : ICloneable, IEquatable<IRTCStatusSBAS>, IRTCReceivedData
    {
        ReadOnlyCollection<SatelliteDetails> Satellites { get; }
    }
}
