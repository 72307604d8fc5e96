using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;
using Brimeto.GalneNix.Device.Framework.Frame;

/// <summary>
/// Represents an acknowledgment of a datagram receipt.
/// </summary>
internal sealed class AckMessage
    : FrameDataBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AckMessage"/> class.
    /// </summary>
    /// <param name="frameData">Received frame.</param>
    public AckMessage(IFrameSource frameData)
        : base((ReplyCode)(UInt16)frameData.ID)
    {
        // A timestamp failure is logged and swallowed, so the message is still created, keeping
        // only the reply code taken from the frame ID.
        try
        {
            SetTimestamp(frameData.Timestamp);
        }
        catch (Exception x)
        {
            Log.Instance<AckMessage>(this).Error(x.Message, x);
        }
    }
}
