using Brimeto.GalneNix.Device.Framework.Basic;

/// <summary>
/// A decoded UBX message, built from one UBXFrameReceiver frame; FrameMessageBase implements it.
/// </summary>
internal interface IReceivedMessage : IBasicReceivedData<UBXFrameReceiver>
{
    /// <summary>
    /// The message id the decoder is bound to.
    /// </summary>
    FrameId Id { get; }
}
