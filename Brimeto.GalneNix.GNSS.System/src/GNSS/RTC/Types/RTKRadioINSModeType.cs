/*
 * RTK and NON_INERTIAL share 0; INSRTK is 1 and INS is 2.
 */
namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types
{
    public enum RTKRadioINSModeType
    {
        RTK = 0,
        NON_INERTIAL = RTK,
        INSRTK,
        INS
    }
}
