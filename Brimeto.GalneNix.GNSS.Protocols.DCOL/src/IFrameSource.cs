using Brimeto.GalneNix.Device.Framework.Frame;

/// <summary>
/// A received link-layer frame (FrameParser) as the record decoders read it.
/// </summary>
internal interface IFrameSource : IFrameReceivedData
{
}
