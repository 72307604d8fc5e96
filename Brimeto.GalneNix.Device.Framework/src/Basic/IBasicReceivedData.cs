namespace Brimeto.GalneNix.Device.Framework.Basic
{
    /// <summary>
    /// Data received from a basic device.
    /// </summary>
    public interface IBasicReceivedData : IBasicData
    {
    }

    /// <summary>
    /// Data received from a basic device, built from frames of type FrameType.
    /// </summary>
    public interface IBasicReceivedData<FrameType> : IBasicReceivedData
    {
    }
}
