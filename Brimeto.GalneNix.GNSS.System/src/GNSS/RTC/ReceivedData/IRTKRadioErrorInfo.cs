using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.Core.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData
{
    /// <summary>
    /// RTK error details; BadInit is meaningful only when ErrorStatus is RMSExceedsThreshold.
    /// </summary>
    public interface IRTKRadioErrorInfo : ICloneable, IRTCReceivedData
    {
        /// <summary>If there are any errors, what is the error status (only RMS Exceeds Threshold at the moment)</summary>
        RTKRadioErrorStatusType ErrorStatus { get; set; }

        /// <summary>What are the additional error info (Not Initialised, User Supplied (Obsolete - this should never happen), Auto Initialised, Real Time Fast Static, Real Time OTF)</summary>
        RTKRadioAdditionalErrorInfoType AdditionalErrorInfo { get; set; }

        /// <summary>If the RMS Exceeds the Threshold, then have we got a bad init or not</summary>
        bool BadInit { get; set; }

        /// <summary>What is the current initialisation count</summary>
        int CurrentInitCount { get; set; }
    }
}
