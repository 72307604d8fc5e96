using Brimeto.GalneNix.Device.Framework.Frame;

/// <summary>
/// An outgoing frame (ChecksumFrame) that the commands fill with their payload.
/// </summary>
internal interface FrameBuffer : IFrameSendData
{
}
