/*
 * Events that deliver general RTC status, Internet connection status and SBAS status, each with
 * its own payload type.
 */
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData
{
    public interface IRealtimeStatusEvents
    {
        event ProtectedEventHandler<IRTCStatus> RTCStatusReceived;
        event ProtectedEventHandler<IRTCStatusInternet> InternetStatusReceived;
        event ProtectedEventHandler<IRTCStatusSBAS> SBASStatusReceived;
    }
}
