namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types
{
    /// <summary>
    /// The order runs from Disabled (0) up to InitializingWaitNextRound (6).
    /// </summary>
    public enum RTKRadioStateType
    {
        Disabled = 0,
        NoRTKPosition,
        UnableToSearch,
        Searching,
        Propagating,
        Initialised,
        InitializingWaitNextRound
    }
}
