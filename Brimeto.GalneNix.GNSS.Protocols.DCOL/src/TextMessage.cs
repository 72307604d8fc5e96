using System;
using System.Text;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;
using Brimeto.GalneNix.Device.Framework.Frame;

/// <summary>
/// Represents a variable length text message that has no meaning to the framework, but rather is sent
/// by a device for logging purposes.  To interpret and classify these messages, external intervention is
/// required.
/// </summary>
internal sealed class TextMessage
    : FrameDataBase
{
    private String m_Text;

    /// <summary>
    /// Gets the text of the information message.
    /// </summary>
    public String Text
    {
        get { return m_Text; }
        private set { m_Text = value; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TextMessage"/> class.
    /// </summary>
    /// <param name="frameData">Received frame.</param>
    public TextMessage(IFrameSource frameData)
        : base(frameData, (ReplyCode)ConstantTable.Get(110))
    {
        // Any read failure leaves Text null and the timestamp unset; the error is only logged.
        try
        {
            Byte[] bytes;
            // The whole payload is taken as text, with no length prefix and no terminator.
            FrameAccessor.GetValue(frameData, out bytes, frameData.PayloadLength, false);
            // ASCII decoding replaces any byte above 127 with a question mark.
            this.Text = Encoding.ASCII.GetString(bytes, 0, bytes.Length);
            SetTimestamp(frameData.Timestamp);
        }
        catch (Exception x)
        {
            Log.Instance<TextMessage>(this).Error(x.Message, x);
        }
    }
}
