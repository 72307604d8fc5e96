using System;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Settings
{
    /// <summary>
    /// RTK radio settings sent to the receiver.
    /// </summary>
    public interface IRTCSettingsRTKRadio : IEquatable<IRTCSettingsRTKRadio>
    {
        /// <summary>Defines the RTK radio flags as used by the RTK solution for this radio</summary>
        RTKRadioFlagType RTKFlags { get; set; }

        /// <summary>Defines the RTK radio mode as used by the RTK solution for this radio (static or roving)</summary>
        RTKRadioModeType RTKMode { get; set; }

        /// <summary>Defines the RTK radio application as used by the RTK solution for this radio (RTK1, RTK1.5L1, RTK1.5 Wide)</summary>
        RTKRadioApplicationType RTKApplication { get; set; }

        /// <summary>Defines the RTK radio INS mode (RTK, INSRTK, INS)</summary>
        RTKRadioINSModeType INSMode { get; set; }

        /// <summary>Defines the station ID to use when a base modem is supplying RTC</summary>
        int StationID { get; set; }

        /// <summary>Enable or disable the RTK modem settings</summary>
        bool EnableRTKRadio { get; set; }

        /// <summary>Specify the RTK Radio Channel ID</summary>
        int RTKRadioChannelID { get; set; }

        /// <summary>Specify the baud rate for the RTK radio from the list: (4800, 9600</summary>
        RTKRadioBaseModeType RTKRadioBaseMode { get; set; }

        /// <summary>Clones the object</summary>
        IRTCSettingsRTKRadio Clone();
    }
}
