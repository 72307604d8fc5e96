/*
 * Static and BASE share 0; Roving is 1.
 */
namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types
{
    public enum RTKRadioModeType
    {
        Static = 0,
        BASE = Static,
        Roving
    }
}
