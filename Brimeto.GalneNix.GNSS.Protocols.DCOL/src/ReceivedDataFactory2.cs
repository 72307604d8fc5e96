using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Basic;

/// <summary>
/// Implements a medium level message factory. This factory decodes the basic message into data objects.
/// </summary>
internal sealed class ReceivedDataFactory2 : IBasicReceivedDataFactory<FrameParser, IBasicDataSource>
{
    /// <summary>
    /// Field of <see cref="Assembler"/>.
    /// </summary>
    private FrameDecoder assembler;

    /// <summary>
    /// Field of <see cref="Reassembler"/>.
    /// </summary>
    private FrameReassembler reassembler;

    /// <summary>
    /// Raised when a new message is decoded from the stream.
    /// </summary>
    public event ProtectedEventHandler<IBasicDataSource> DataReceived;

    /// <summary>
    /// Gets or sets the decoder for messages that are assembled from several frames.
    /// </summary>
    private FrameDecoder Assembler
    {
        get
        {
            return this.assembler;
        }

        set
        {
            this.assembler = value;
        }
    }

    /// <summary>
    /// Gets or sets the reassembler for split frames.
    /// </summary>
    private FrameReassembler Reassembler
    {
        get
        {
            return this.reassembler;
        }

        set
        {
            this.reassembler = value;
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReceivedDataFactory2"/> class.
    /// </summary>
    public ReceivedDataFactory2()
    {
        this.Assembler = new FrameDecoder();
        this.Reassembler = new FrameReassembler();
    }

    /// <summary>
    /// Called when new data is decoded from the receive stream.
    /// </summary>
    /// <param name="frame">The decoded message.</param>
    public void OnDataReceived(FrameParser frame)
    {
        IBasicDataSource data = null;
        try
        {
            // Each recognised code either builds one data object checked below, or hands the frame
            // to an assembler that publishes on its own. Unknown codes leave data null, so nothing
            // is published.
            int id = (ushort)frame.ID;
            if (id == ConstantTable.Get(1))
            {
                // This code is rejected. The catch below logs the exception, and since data stays
                // null nothing is published for the frame.
                throw new System.InvalidOperationException(StringTable.GetString2(28013));
            }
            else if (id == ConstantTable.Get(10))
            {
                data = new FrameDecoder2(frame);
            }
            else if (id == ConstantTable.Get(10) + 2)
            {
                data = new StatusFrame(frame);
            }
            else if (id == ConstantTable.Get(52))
            {
                data = new FrameDecoder3(frame);
            }
            else if (id == ConstantTable.Get(64))
            {
                // Assembled messages are published inside AssembleActiveMessage. They never pass
                // the IsValid check below.
                this.AssembleActiveMessage(frame);
            }
            else if (id == ConstantTable.Get(64) + 1)
            {
                data = new ReceiverConfigMessage(frame);
            }
            else if (id == ConstantTable.Get(75))
            {
                data = new FrameParser2(frame);
            }
            else if (id == ConstantTable.Get(87))
            {
                // As with assembly, a reassembled message is published directly and bypasses the
                // validity check.
                this.ReassembleMessage(frame);
            }
            else if (id == ConstantTable.Get(110))
            {
                data = new TextMessage(frame);
            }
            else if (id == ConstantTable.Get(119))
            {
                data = new FrameMessage(frame);
            }
            else if (id == ConstantTable.Get(173))
            {
                data = new ResponseHandler(frame);
            }
            else if (id == ConstantTable.Get(182))
            {
                data = new ParameterFrameHandler(frame);
            }
            else if (id == ConstantTable.Get(598) || id == ConstantTable.Get(598) + 2)
            {
                data = new AckMessage(frame);
            }
            else if (id != ConstantTable.Get(598) + 1 && id == ConstantTable.Get(599))
            {
                data = new AckMessage(frame);
            }
        }
        catch (System.Exception reason)
        {
            // Any exception thrown by a constructor is logged and swallowed, so one bad frame does
            // not stop the receive stream. data stays null in that case.
            Log.Instance<ReceivedDataFactory2>(this).Error(reason.Message, reason);
        }

        // Objects that were built but report themselves invalid are logged with their code and
        // dropped instead of published.
        if (data != null && !data.IsValid)
        {
            Log.Instance<ReceivedDataFactory2>(this).ErrorFormat(StringTable.GetString2(27935), (ReplyCode)(ushort)frame.ID);
            data = null;
        }

        if (data != null)
        {
            this.DataReceived.Publish(data);
        }
    }

    /// <summary>
    /// Resets the factory.
    /// </summary>
    public void Reset()
    {
    }

    /// <summary>
    /// Assembles a message that is spread over several frames.
    /// </summary>
    /// <param name="frame">The frame, which may require extra assembly.</param>
    private void AssembleActiveMessage(FrameParser frame)
    {
        // These messages require assembling before being returned out.
        if (this.Assembler.ReadHeader(frame))
        {
            // One header may complete several messages. Assemble is drained until it returns null,
            // so none stays queued until the next frame.
            IBasicDataSource item = this.Assembler.Assemble();
            while (item != null)
            {
                this.DataReceived.Publish(item);
                item = this.Assembler.Assemble();
            }
        }
    }

    /// <summary>
    /// Reassembles a split frame.
    /// </summary>
    /// <param name="frame">The frame, which may require extra assembly.</param>
    private void ReassembleMessage(FrameParser frame)
    {
        // ReceiveFrame returns null while parts are still missing. Only a completed message is
        // published.
        IBasicDataSource message = this.Reassembler.ReceiveFrame(frame);
        if (message != null)
        {
            this.DataReceived.Publish(message);
        }
    }
}
