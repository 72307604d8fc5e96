/*
 * NoError and OK are both 0; RMSExceedsThreshold is 1.
 */
namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types
{
    public enum RTKRadioErrorStatusType
    {
        NoError,
        OK = NoError,
        RMSExceedsThreshold
    }
}
