/*
 * Values are implicit ordinals from NotInitialised (0) to NotSupported (5); UserSuppliedAPC still
 * holds 1.
 */
namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types
{
    public enum RTKRadioAdditionalErrorInfoType
    {
        NotInitialised = 0,
        UserSuppliedAPC, // Obsolete
        AutoInitialisedStatic,
        RealTimeFastStatic,
        RealTimeOTF,
        NotSupported
    }
}
