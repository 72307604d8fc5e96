namespace Brimeto.GalneNix.GNSS.Corrections
{
    /// <summary>
    /// How an NTRIP source-table or stream request ended. The requests raise the second names;
    /// the engine reads the first five.
    /// </summary>
    public enum NTRIPRequestResponse
    {
        Success = 0,
        NoConnection,
        NoResponse,
        HTTPResponse,
        UnknownResponse,
        FailureSystemIssue,
        FailureBadResponse,
        MountTableReceived = Success,
        ConnectFailed = NoConnection,
        RequestFailed = NoResponse,
        ServiceUnavailable = HTTPResponse,
        Unexpected = HTTPResponse,
        ResponseParsingError = UnknownResponse,
        FailureConnection = UnknownResponse,
    }
}
