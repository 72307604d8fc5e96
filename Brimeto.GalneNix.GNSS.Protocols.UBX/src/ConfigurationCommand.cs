/*
 * Builds an outgoing frame that configures output for one message identifier. Each constructor
 * picks a payload shape through two flags: the first sets sendMessageOnly, the second sets
 * sendSingleRate, and the third leaves both false and stores a port instead. WritePayload, called
 * from OutgoingFrame.ConstructFrame, writes the header and the two message bytes, then adds
 * nothing, a single rate byte, or six per-port bytes, depending on those flags.
 */
using System;
using Brimeto.GalneNix.Core.Framing;

/// <summary>
/// Configure a message rate
/// </summary>
internal sealed class ConfigurationCommand : OutgoingFrame
{
    /// <summary>
    /// These two flags choose the payload form in WritePayload. sendMessageOnly is checked first,
    /// so when it is true sendSingleRate has no effect.
    /// </summary>
    private Boolean sendMessageOnly;
    private Boolean sendSingleRate;
    private Byte port;
    private UInt16 message;
    private Byte rate;

    #region Constructor

    /// <summary>
    /// Creating ConfigurationCommand instance, by message only
    /// </summary>
    /// <param name="message"></param>
    public ConfigurationCommand(UInt16 message)
        : base((FrameCode)(UInt16)BitReader.bas(24))
    {
        sendMessageOnly = BitReader.bas(3) != 0;
        this.message = message;
    }

    /// <summary>
    /// Creating ConfigurationCommand instance, by message & rate
    /// </summary>
    /// <param name="message"></param>
    /// <param name="rate"></param>
    public ConfigurationCommand(UInt16 message, Byte rate)
        : base((FrameCode)(UInt16)BitReader.bas(24))
    {
        sendSingleRate = BitReader.bas(3) != 0;
        this.message = message;
        this.rate = rate;
    }

    /// <summary>
    /// Creating ConfigurationCommand instance, by port & message & rate
    /// </summary>
    /// <param name="port"></param>
    /// <param name="message"></param>
    /// <param name="rate"></param>
    public ConfigurationCommand(Byte port, UInt16 message, Byte rate)
        : base((FrameCode)(UInt16)BitReader.bas(24))
    {
        this.port = port;
        this.message = message;
        this.rate = rate;
    }

    #endregion

    #region Protected methods

    /// <summary>
    /// Add frame specific data
    /// </summary>
    /// <param name="frameData">Frame data</param>
    protected override void WritePayload(BitFrame frameData)
    {
        frameData.WriteHeader();
        // The 16-bit message is split into two bytes, the shifted part first and the masked part
        // second, which fixes their order in the frame.
        frameData.Add((Byte)(message >> BitReader.bas(25)));
        frameData.Add((Byte)(message & BitReader.bas(26)));
        if (!sendMessageOnly)
        {
            if (sendSingleRate)
            {
                frameData.Add(rate);
            }
            else
            {
                // In the per-port form, five slots are compared with port in this order, and each
                // receives rate on a match or the BitReader.bas(2) filler otherwise. For example,
                // port 0 puts rate in the first slot and filler in the other four; a port matching
                // none of the five values writes no rate at all.
                if (port == 0)
                {
                    frameData.Add(rate);
                }
                else
                {
                    frameData.Add((Byte)BitReader.bas(2));
                }
                if (port == BitReader.bas(3))
                {
                    frameData.Add(rate);
                }
                else
                {
                    frameData.Add((Byte)BitReader.bas(2));
                }
                if (port == BitReader.bas(23))
                {
                    frameData.Add(rate);
                }
                else
                {
                    frameData.Add((Byte)BitReader.bas(2));
                }
                if (port == BitReader.bas(16))
                {
                    frameData.Add(rate);
                }
                else
                {
                    frameData.Add((Byte)BitReader.bas(2));
                }
                if (port == BitReader.bas(27))
                {
                    frameData.Add(rate);
                }
                else
                {
                    frameData.Add((Byte)BitReader.bas(2));
                }
                // A sixth byte is always filler, so this form adds six bytes whatever the port.
                frameData.Add((Byte)BitReader.bas(2));
            }
        }
        frameData.Complete();
    }

    #endregion

    /// <summary>
    /// None and Default share the value 0, so they compare equal, and formatting a 0 value may
    /// print either name.
    /// </summary>
    public enum ConfigurationMode : byte
    {
        None = 0,
        Default = 0,
        Read = 1,
        Write = 2,
        Reset = 3,
        Idle = 4,
    }
}
