using Brimeto.GalneNix.Device.Framework.Basic;

/// <summary>
/// A record decoded from a received frame, tagged with the reply code it came in.
/// </summary>
internal interface IBasicDataSource : IBasicReceivedData<FrameParser>
{
    ReplyCode FrameInfo { get; }
}
