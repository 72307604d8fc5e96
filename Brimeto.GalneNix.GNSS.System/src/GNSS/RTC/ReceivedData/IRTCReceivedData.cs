/*
 * Marker interface with no members; realtime-correction data types derive from it to become
 * publishable.
 */
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.Core.Data;
using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
using Brimeto.GalneNix.GNSS.Corrections;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData
{
    public interface IRTCReceivedData : IPublishable
    {
    }
}
