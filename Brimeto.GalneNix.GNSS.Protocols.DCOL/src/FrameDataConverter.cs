using Brimeto.GalneNix.Device.Framework.Basic;
using Brimeto.GalneNix.Core;

/// <summary>
/// Converts received frames into device data through the factory and republishes the non-null
/// results.
/// </summary>
internal sealed class FrameDataConverter : BasicInputConverter<ReceivedFrame, IDeviceDataReceiver>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FrameDataConverter" /> class.
    /// </summary>
    /// <param name="factory">The factory.</param>
    public FrameDataConverter(IBasicReceivedDataFactory<ReceivedFrame, IDeviceDataReceiver> factory)
        : base(factory)
    {
    }

    /// <summary>
    /// Occurs when received data is published.
    /// </summary>
    public event ProtectedEventHandler<IDeviceDataReceiver> DataReceived;

    /// <summary>
    /// Called when [data received].
    /// </summary>
    /// <param name="data">The data.</param>
    protected override void OnDataReceived(IDeviceDataReceiver data)
    {
        // The base handler runs first, then subscribers are notified. Null data is never published
        // to DataReceived.
        base.OnDataReceived(data);
        if (data != null)
            DataReceived.Publish(data);
    }
}
