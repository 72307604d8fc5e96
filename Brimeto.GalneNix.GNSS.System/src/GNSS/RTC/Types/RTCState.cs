namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types
{
    /// <summary>OmniSTAR service type</summary>
    /// <remarks>These are values defined by Brimeto GNSS CD for Brimeto GNSS Software Development Kit.
    ///     These values can be specified in OmniSTAR RTC Settings and OmniSTAR RTC Status.</remarks>
    public enum OmniSTARServiceType
    {
        /// <summary>
        /// The values are implicit ordinals from Off (0) to RTX (8); appending a value keeps the
        /// existing ones unchanged.
        /// </summary>
        Off = 0,
        None = Off,
        SolutionOFF = Off,
        AutoTrack,
        VBS,
        XP,
        HP,
        HPXP,
        G2,
        HPG2,
        RTX
    }

    /// <summary>If OmniSTAR service should be automatically enabled after a certain system date or a certain elapsed time </summary>
    /// <remarks>These are values defined by Brimeto GNSS CD for Brimeto GNSS Software Development Kit. 
    ///     These values can be specified in OmniSTAR RTC Settings.</remarks>
    public enum OmniSTARActivationType
    {
        /// <summary>
        /// None (0) and Deactivated (1) are separate values.
        /// </summary>
        None = 0,
        Deactivated,
        Date,
        ElapsedTime
    }

    /// <summary>OmniSTAR decoder state machine</summary>
    /// <remarks>These are values defined by Brimeto GNSS CD for Brimeto GNSS Software Development Kit. 
    ///     These values can be specified in OmniSTAR RTC Status.</remarks>
    public enum OmniSTARDecoderStateType
    {
        /// <summary>
        /// None (0) means no state has been reported.
        /// </summary>
        None = 0,
        InitialisationInProgress,
        Initialised,
        UserAccessConfirmed,
        RTCDataReceived,
        DecoderReset,
        DecoderUnavailable,
        NoRecentRTCDataReceived,
        NeedUpdateFromMasterStation,
        NoOffShoreOperationPermitted,
        InvalidRegionOfOperation,
        InvalidSatelliteLink
    }

    /// <summary>OmniSTAR user access state (Note: There are such 4 types but corresponding symbols and names don't agree very well)</summary>
    /// <remarks>These are values defined by Brimeto GNSS CD for Brimeto GNSS Software Development Kit.
    ///     These values can be specified in OmniSTAR RTC Status.</remarks>
    public enum OmniSTARUserAccessType
    {
        /// <summary>
        /// None (0) means no access state has been reported.
        /// </summary>
        None = 0,
        Unavailable,
        UserEnabled,
        UserDisabled
    }

    /// <summary>OmniSTAR signal status</summary>
    /// <remarks>These are values defined by Brimeto GNSS CD for Brimeto GNSS Software Development Kit. 
    ///     These values can be specified in OmniSTAR RTC Settings and OmniSTAR RTC Status.</remarks>
    public enum OmniSTARStatusType
    {
        /// <summary>
        /// None (0) means no status has been reported, as distinct from Off (1).
        /// </summary>
        None = 0,
        Off,
        Searching,
        Acquired
    }

    /// <summary>The type of RTX subscription that the receiver has (F9P, FP, VP, CenterPoint, etc.)</summary>
    /// <remarks>These are values defined by Brimeto GNSS CD for Brimeto GNSS Software Development Kit.
    ///     These values can be specified in RTC Status.</remarks>
    public enum RTXSubscriptionType
    {
        /// <summary>
        /// Used as a dictionary key in RTXSubscriptionStatusReceived.
        /// </summary>
        None = 0,
        CenterPointFastInit,
        CenterPoint,
        xFill,
        RangePoint,
        FieldPoint,
        ViewPoint
    }
}
