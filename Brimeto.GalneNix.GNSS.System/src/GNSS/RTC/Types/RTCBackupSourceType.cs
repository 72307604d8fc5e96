/*
 * Values are explicit: None is 0, RTX is 1 and SBAS is 2.
 */
namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types
{
    public enum RTCBackupSourceType
    {
        None = 0,
        RTX = 1,
        SBAS = 2
    }
}
