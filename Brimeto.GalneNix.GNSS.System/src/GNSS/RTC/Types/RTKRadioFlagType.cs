/*
 * DontRestartRoverRTK and NONE share 0; UseCMRFromStationOnly is 1.
 */
namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types
{
    public enum RTKRadioFlagType
    {
        DontRestartRoverRTK = 0,
        NONE = DontRestartRoverRTK,
        UseCMRFromStationOnly,
    }
}
