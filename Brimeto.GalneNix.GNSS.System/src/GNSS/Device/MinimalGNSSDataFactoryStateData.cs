/*
 * Holds the latest hardware, time, tracking, position and RTC/SBAS status for a data factory. With
 * no constructor, every property starts null until assigned.
 */
using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;

namespace Brimeto.GalneNix.GNSS.System.GNSS.Device
{
    public class MinimalGNSSDataFactoryStateData
    {
        public IHardwareStatus HardwareStatus { get; set; }
        public IWeekTime WeekTime { get; set; }
        public ITrackingState TrackingState { get; set; }
        public IPositionSolution PositionSolution { get; set; }
        public IRTCStatus RTCStatus { get; set; }
        public IRTCStatusSBAS SBASStatus { get; set; }
    }
}
