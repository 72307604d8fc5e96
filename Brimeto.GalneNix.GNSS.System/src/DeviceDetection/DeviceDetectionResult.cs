namespace Brimeto.GalneNix.GNSS.System.DeviceDetection
{
    /// <summary>
    /// The outcome of a device detection run.
    /// </summary>
    public enum DeviceDetectionResult
    {
        /// <summary>A recogniser recognised the device.</summary>
        Detected,
        Successful = Detected,
        /// <summary>No recogniser recognised the device within its attempts.</summary>
        NotDetected,
        /// <summary>The device was recognised but is not supported.</summary>
        NotSupported,
        /// <summary>The device failed the firmware check.</summary>
        FailedFirmwareCheck,
        /// <summary>Detection was aborted, for example by an unexpected end of connection.</summary>
        Aborted
    }
}
