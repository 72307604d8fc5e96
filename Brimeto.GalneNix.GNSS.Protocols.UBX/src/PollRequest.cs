using System;

/// <summary>
/// Settings for one polling run.
/// </summary>
internal sealed class PollRequest
{
    public const Int32 DisposeOption = 3;

    public const Int32 RetryLimit = 12;

    public const Int32 ReleaseOption = 3;

    #region Definition

    /// <summary>
    /// True if the timer may be used.
    /// </summary>
    public bool IsEnabled { get; private set; }

    public Int32 Interval { get; set; }

    public PollingHost Owner { get; set; }
    #endregion Definition

    #region Full Constructor

    public PollRequest(Boolean enabled)
    {
        // When false, StartTimer and StopTimer do nothing, so no restart ever happens.
        IsEnabled = enabled;
        // Interval is in milliseconds, so 8 * 1000 is eight seconds.
        Interval = 8 * 1000;
        Owner = null;
    }
    #endregion Full Constructor
}
