using Brimeto.GalneNix.Device.Framework.Basic;

/// <summary>
/// A typed sub-record decoded from a FrameReceiver frame.
/// </summary>
internal interface IReceivedMessage : IBasicDataSource, IBasicReceivedData<FrameReceiver>
{
}
