using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Settings;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData
{
    /// <summary>
    /// One radio channel entry with its frequency and whether it is selected.
    /// </summary>
    public interface IRTKRadioFrequency : ICloneable, IRTCReceivedData
    {
        /// <summary>The value of the Channel ID</summary>
        int ChannelID { get; set; }

        /// <summary>The frequency of the Channel ID</summary>
        double Frequency { get; set; }

        /// <summary>Whether the Channel ID is selected</summary>
        bool IsSelected { get; set; }
    }
}
