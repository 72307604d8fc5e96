/*
 * Defines the read side of a GNSS engine: connect and disconnect events, the receiver's
 * configuration and settings, its identity and capabilities, and status objects for hardware,
 * time, tracking, position and correction sources, on top of the inherited status, epoch and
 * realtime event interfaces.
 */
using System.Collections.ObjectModel;
using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Epoch;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.SendData;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.GalneNix.GNSS.Engine
{
    /// <summary>
    /// Receiver engine core that exposes device state, settings and status
    /// </summary>
    public interface IGNSSEngineCore : IReceiverStatusEvents, IEpochDataEvents, IRealtimeStatusEvents, IBrimetoRealtimeStatusEvents
    {
        /// <summary>
        /// Raised with the receiver's info and capabilities, the same types that ReceiverInfo and
        /// ReceiverCapabilities expose.
        /// </summary>
        event ProtectedEventHandler<IReceiverInfo, IReceiverCapabilities> Connected;
        /// <summary>
        /// Raised with a DisconnectedReason for the lost connection.
        /// </summary>
        event ProtectedEventHandler<DisconnectedReason> Disconnected;

        /// <summary>
        /// Get-only here; IGNSSEngine hides it with a settable version.
        /// </summary>
        IReceiverConfiguration ReceiverConfiguration { get; }
        IReceiverSettings ReceiverSettings { get; }
        IRealtimeSettings RealtimeSettings { get; }

        bool IsConnected { get; }

        IReceiverInfo ReceiverInfo { get; }

        IReceiverCapabilities ReceiverCapabilities { get; }

        IHardwareStatus HardwareStatus { get; }

        IWeekTime WeekTime { get; }

        ITrackingState TrackingState { get; }

        IPositionSolution PositionSolution { get; }

        IRTCStatus RTCStatus { get; }

        IRTCStatusInternet InternetStatus { get; }

        IRTCStatusOmniSTAR OmniSTARStatus { get; }

        IRTCStatusSBAS SBASStatus { get; }

        IRTCStatusITRFEpoch ITRFEpochStatus { get; }

        /// <summary>
        /// Holds at most one status per RTX subscription type; the read-only wrapper keeps callers
        /// from adding or removing entries.
        /// </summary>
        ReadOnlyDictionary<RTXSubscriptionType,IRTCStatusRTXSubscription> RTXSubscriptionStatus { get; }
    }
}
