using Brimeto.GalneNix.Device.Framework.Frame;

/// <summary>
/// A received sub-record frame (FrameReceiver) as the typed messages read it.
/// </summary>
internal interface FrameSource : IFrameReceivedData
{
}
