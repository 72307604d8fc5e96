using System.Collections.Generic;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;
using Brimeto.GalneNix.Device.Framework.Frame;

/// <summary>
/// Class ReceivedFrame.
/// </summary>
internal class ReceivedFrame : FrameReceivedDataBase, IFrameMessage, IPublishable, IFrameReceivedData, IFrameData
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ReceivedFrame" /> class.
    /// </summary>
    public ReceivedFrame()
        : base ((ByteOrderType)ConstantTable.Get(5))
    {
    }

    /// <summary>
    /// Takes one byte into the gathered payload. The frame is completed by SetFrameType, not here.
    /// </summary>
    public override FrameReceivedState Build(byte data)
    {
        this.Add(data);
        return FrameReceivedState.ValidData;
    }

    /// <summary>
    /// Sets the frame type.
    /// </summary>
    /// <param name="messageid">The frame type.</param>
    public void SetFrameType(byte messageid)
    {
        // Setting the type finishes the frame, so the ID must be known before Complete is called.
        this.ID = (int)messageid;
        Complete();
    }

    /// <summary>
    /// Reads bytes up to and including the first byte that has the top bit set. That byte is kept
    /// in the result.
    /// </summary>
    public void FillPayload(ref byte[] bytes)
    {
        byte val = (byte)ConstantTable.Get(1);
        List<byte> data = new List<byte>();
        do
        {
            FrameAccessor.GetValue(this, out val);
            data.Add(val);
        }
        while ((val & ConstantTable.Get(128)) != ConstantTable.Get(128));

        bytes = data.ToArray();
    }
    protected ReceivedFrame(ReceivedFrame frame)
        : base(frame)
    {
        if (frame == null)
            throw new System.ArgumentNullException("frame");
        // The copy constructor carries PayloadLength over explicitly on top of what the base
        // copies.
        this.PayloadLength = frame.PayloadLength;
    }
}
