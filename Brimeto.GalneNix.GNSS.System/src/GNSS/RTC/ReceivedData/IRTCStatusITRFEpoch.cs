using System;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData
{
    /// <summary>
    /// ITRF epoch status as read back, held in wide types; IRTCSettingsITRFEpoch holds the same
    /// fields in narrower types.
    /// </summary>
    public interface IRTCStatusITRFEpoch : ICloneable, IEquatable<IRTCStatusITRFEpoch>, IRTCReceivedData
    {
        /// <summary>Bit 0: coordinates in local site epoch, Bit 1:  ITRF2008 Current Epoch, Bit 2: ITRF2008 Fixed Epoch</summary>
        long FrameFlag { get; set; }

        /// <summary>Year of current base station coordinates</summary>
        long Epoch { get;  set; }

        /// <summary>Current pole: Auto(0), PA - Pacific(1), NA North America(2), EA - Eurasia(3) , AR - Arabia(4), AU - Australia(5), SA - South America(6), IN - India, INDEX (0-7): default is Auto(0)</summary>
        long TectonicPlate { get; set; }

        /// <summary>Auto generated value, East velocity in meter/year</summary>
        double VelocityX { get; set; }

        /// <summary>Auto generated value, North velocity, in meter/year</summary>
        double VelocityY { get; set; }

        /// <summary>Auto generated value, Vertical velocity, in meter/year</summary>
        double VelocityZ { get; set; }
    }
}
