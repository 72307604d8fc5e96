using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData
{
    /// <summary>
    /// RTXError reports None (0) when there is no error.
    /// </summary>
    public enum RTXErrorType
    {
        None = 0,
        MarineArea = 1,
    }

    /// <summary>Defines the interface for a class which holds real-time status information about ALL RTC types</summary>
    public interface IRTCStatus : ICloneable, IEquatable<IRTCStatus>, IRTCReceivedData
    {
        /// <summary>Age of the RTC</summary>
        int RTCAge { get; set; }

        /// <summary>The local or base station ID depending on the source type</summary>
        int StationID { get; set; }

        /// <summary>The type of antenna (1 = GPS1600, 2 = GPS1500, 3 = Old RTK Offset)</summary>
        int AntennaType { get; set; }

        /// <summary>Returns the RTXError type</summary>
        RTXErrorType RTXError { get; set; }
    }
}
