namespace Brimeto.GalneNix.GNSS.Corrections
{
    /// <summary>
    /// The connection error an internet correction engine reports. The values follow the wire
    /// order of the server; the names the engine raises stand as second names of the same values.
    /// </summary>
    public enum InternetConnectionError
    {
        None = 0,
        NoError = None,
        NotAuthorised = 1,
        NotAuthorized = NotAuthorised,
        AuthenticationFailed = NotAuthorised,
        InvalidSettings = 2,
        InvalidMountPoint = InvalidSettings,
        CannotOpenConnection = 3,
        ConnectionFailed = CannotOpenConnection,
        ServerNotResponding = 4,
        ServerTimeOut = ServerNotResponding,
        NoNetworkAvailable = 5,
        NoConnection = NoNetworkAvailable,
        ConnectionDropped = 6,
        ServerClosed = ConnectionDropped,
        WaitingForPosition = 7,
    }
}
