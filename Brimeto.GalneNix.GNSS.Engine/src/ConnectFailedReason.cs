namespace Brimeto.GalneNix.GNSS.Engine
{
    /// <summary>
    /// Why a connection to a receiver failed.
    /// </summary>
    public enum ConnectFailedReason
    {
        /// <summary>The receiver did not respond in time.</summary>
        NoResponse,
        Timeout = NoResponse,
        /// <summary>The device was not recognised as a supported receiver.</summary>
        NotSupported,
        NonCompatibleReceiver = NotSupported,
        NotReachable,
        PasswordIsRequiredAndNotProvided
    }
}
