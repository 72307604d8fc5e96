/*
 * Events for OmniSTAR and ITRF epoch status, plus RTX subscription status delivered as a read-only
 * dictionary keyed by subscription type, so each type appears at most once per event.
 */
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;
using System.Collections.ObjectModel;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData
{
    public interface IBrimetoRealtimeStatusEvents
    {
        event ProtectedEventHandler<IRTCStatusOmniSTAR> OmniSTARStatusReceived;
        event ProtectedEventHandler<IRTCStatusITRFEpoch> ITRFEpochStatusReceived;
        event ProtectedEventHandler<ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>> RTXSubscriptionStatusReceived;
    }
}
