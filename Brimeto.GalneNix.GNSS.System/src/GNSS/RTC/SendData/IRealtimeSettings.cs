/*
 * Realtime correction settings sent to a receiver: general RTC settings plus one settings object
 * each for Internet, OmniSTAR, SBAS, RTK radio and ITRF epoch, with equality comparison.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Settings;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.SendData
{
    public interface IRealtimeSettings : ITransactionable, IEquatable<IRealtimeSettings>, IGNSSSendData
    {
        IRTCSettings RTCSettings { get; set; }
        IRTCSettingsInternet InternetSettings { get; set; }
        IRTCSettingsOmniSTAR OmniSTARSettings { get; set; }
        IRTCSettingsSBAS SBASSettings { get; set; }
        IRTCSettingsRTKRadio RTKRadioSettings { get; set; }
        IRTCSettingsITRFEpoch ITRFEpochSettings { get; set; }
    }
}
