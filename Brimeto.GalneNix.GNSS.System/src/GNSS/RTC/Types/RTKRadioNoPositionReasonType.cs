/*
 * RadioLinkDown and None share 0, so a zero reason reads as either; the rest run implicitly from
 * DataNotSynced (1) to CodeObservationMismatch (8).
 */
namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types
{
    public enum RTKRadioNoPositionReasonType
    {
        RadioLinkDown = 0,
        None = RadioLinkDown,
        DataNotSynced,
        LessThan4ComonSatellites,
        NoBaseCoordinates,
        LockedOnSignal,
        ChannelDisabled,
        PDOPTooHigh,
        RTK2Failure,
        CodeObservationMismatch
    }
}
