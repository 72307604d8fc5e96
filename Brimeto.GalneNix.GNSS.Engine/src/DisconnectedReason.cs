namespace Brimeto.GalneNix.GNSS.Engine
{
    /// <summary>
    /// Why a connection to a receiver ended.
    /// </summary>
    public enum DisconnectedReason
    {
        Unknown,
        None,
        /// <summary>The engine was asked to disconnect.</summary>
        Normal,
        /// <summary>The receiver was reset on request.</summary>
        Reset,
        ReceiverReset = Reset,
        /// <summary>The receiver was powered down on request.</summary>
        PowerDown,
        ReceiverPowerDown = PowerDown,
        /// <summary>The receiver stopped responding or closed the connection.</summary>
        DeviceOffline,
        /// <summary>The receiver's output changed and the connection is made again.</summary>
        RefreshOutput,
        TimeoutOccurred,
        ApiRequest,
        InactivityTimeout,
        LostConnection,
        RequestedDisconnect,
        BluetoothException,
        ConnectHandshakeFailed
    }
}
