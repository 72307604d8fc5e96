using System;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData
{
    /// <summary>
    /// RTK radio status; this type does not implement IEquatable, unlike most status types here.
    /// </summary>
    public interface IRTCStatusRTKRadio : ICloneable, IRTCReceivedData
    {
        /// <summary>The RTK state (disabled, UnabletoSearch, Searching, Propagating, Initialised)</summary>
        RTKRadioStateType RTKStatus { get; set; }

        /// <summary>The reason that no positions are being generated (RadioLinkDown, LessThan4CommonSatellites, etc.)</summary>
        RTKRadioNoPositionReasonType NoPositionReason { get; set; }

        /// <summary>The reason that we cannot search (if the RTKStatus is set to UnableToSearch)</summary>
        RTKRadioCannotSearchReasonType CannotSearchReason { get; set; }

        /// <summary>A counter of the number of search attempts</summary>
        int SearchCounter { get; set; }

        /// <summary>A counter of the number of initialisation attempts</summary>
        int InitCounter { get; set; }

        /// <summary>The current initialisation count</summary>
        int CurrentInitCount { get; set; }

        /// <summary>The current RMS</summary>
        double RMS { get; set; }
    }
}
