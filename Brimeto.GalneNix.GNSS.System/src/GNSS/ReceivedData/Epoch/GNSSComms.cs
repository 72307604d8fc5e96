/*
 * Declares three receiver-facing contracts across two namespaces. The first is a set of epoch
 * events for week time, tracking state and position solution. The second is an equatable hardware
 * status record with charging state, power and battery threshold percentages, and antenna flags.
 * The third is an event that delivers that hardware status. The core epoch payload types are
 * written with their full names.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Epoch;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Epoch
{
    public interface IEpochDataEvents
    {
        event ProtectedEventHandler<Brimeto.GalneNix.GNSS.Core.Data.Epoch.IWeekTime> WeekTimeReceived;
        event ProtectedEventHandler<Brimeto.GalneNix.GNSS.Core.Data.Epoch.ITrackingState> TrackingStateReceived;
        event ProtectedEventHandler<Brimeto.GalneNix.GNSS.Core.Data.Epoch.IPositionSolution> PositionSolutionReceived;
    }
}

namespace Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status
{
    public interface IHardwareStatus : IEquatable<IHardwareStatus>
    {
        bool IsCharging { get; set; }
        /// <summary>
        /// PowerPercent sits alongside the low and dead battery percentages, but this interface
        /// enforces no range or ordering among the three.
        /// </summary>
        double PowerPercent { get; set; }
        double BatteryLowPercent { get; set; }
        double BatteryDeadPercent { get; set; }
        bool AntennaConnected { get; set; }
        bool ExternalAntenna { get; set; }
        bool HighAccuracyEnabled { get; set; }
    }
}

namespace Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status
{
    public interface IReceiverStatusEvents
    {
        event ProtectedEventHandler<IHardwareStatus> HardwareStatusReceived;
    }
}
