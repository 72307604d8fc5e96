namespace Brimeto.GalneNix.GNSS.System.Core
{
    /// <summary>
    /// The capabilities of a device.
    /// </summary>
    public interface IDeviceCapabilities
    {
    }
}
