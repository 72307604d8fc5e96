/*
 * Builds an outgoing DCOL frame in place. WriteHeader writes fixed lead bytes, the command code
 * and placeholder length bytes, and the caller then appends the payload. Complete patches the
 * length and appends an additive checksum and a closing byte. WriteHeader must come first and
 * Complete last, because Complete overwrites fixed header positions.
 */
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;
using Brimeto.GalneNix.Device.Framework.Frame;

#region Type

/// <summary>
/// DCOL Frame.
/// </summary>
/// <remarks>
/// Sends a DCOL frame.
/// </remarks>
internal class ChecksumFrame : FrameSendDataBase, FrameBuffer
{

    #region Types

    /// <summary>
    /// Constants.
    /// </summary>
    public const int HeaderSize = 6;
    #endregion Types


    #region Constructors

    public ChecksumFrame()
    { }

    /// <summary>
    /// Constructor.
    /// </summary>
    public ChecksumFrame(CommandCode id) : base((ByteOrderType)ConstantTable.Get(5))
    {
        // The length mode has to be set here, before WriteHeader reads it to decide how many
        // placeholder length bytes to reserve.
        SetLengthMode(id);
        _kind = id;
    }

    #endregion Constructors

    #region Member Methods

    public void WriteHeader()
    {
        this.Add((byte)ConstantTable.Get(5));
        this.Add((byte)ConstantTable.Get(1));

        this.Add((byte)_kind);

        // Payload length
        this.Add((byte)ConstantTable.Get(1));

        if (_twoByteLength)
        {
            this.Add((byte)ConstantTable.Get(1));
        }
    }

    /// <summary>
    /// Called when the frame is Complete() -d.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Refreshes the length, then computes and adds a checksum
    /// and the closing byte for the frame.
    /// </para>
    /// </remarks>
    public override void Complete()
    {
        // A frame below the minimum size is left untouched: no length, checksum or closing byte is
        // written, and base Complete is not called.
        if (Count < ConstantTable.Get(7))
        {
            return;
        }

        int payloadIndex = ConstantTable.Get(9);
        if (_twoByteLength)
        {
            payloadIndex += ConstantTable.Get(0);
        }

        // In two-byte mode payloadIndex moves forward, so the length is measured from the later
        // payload start.
        int length = this.Count - (payloadIndex - ConstantTable.Get(5));

        if (_twoByteLength)
        {
            // In two-byte mode the high byte goes first and the low byte second, overwriting both
            // placeholders.
            this.Store.SetValue((byte)(length >> ConstantTable.Get(11)), ConstantTable.Get(6));
            this.Store.SetValue((byte)(length & ConstantTable.Get(255)), ConstantTable.Get(7));
        }
        else
        {
            this.Store.SetValue((byte)length, ConstantTable.Get(6));
        }

        // The checksum is computed after the length is patched, so any length byte in the summed
        // range holds its final value. The closing byte is added afterwards and is not summed.
        ComputeAndPutChecksumInFrame();

        this.Add((byte)ConstantTable.Get(6));

        base.Complete();
    }

    private void ComputeAndPutChecksumInFrame()
    {
        int frameLessChecksumS = Checksums.SimpleAdditive(this.Store, ConstantTable.Get(0), this.Count - ConstantTable.Get(0), ConstantTable.Get(1) != 0);

        frameLessChecksumS %= ConstantTable.Get(256);

        // add the checksum
        this.Add((byte)frameLessChecksumS);
    }

    private void SetLengthMode(CommandCode packetId)
    {
        if ((ushort)packetId != ConstantTable.Get(193))
        {
            return;
        }

        // Only the single command code compared above turns on two-byte length; every other code
        // leaves the field at its default false.
        _twoByteLength = ConstantTable.Get(0) != 0;
    }

    #endregion Member Methods

    #region Fields

    private CommandCode _kind;
    private bool _twoByteLength;

    #endregion Fields
}
#endregion Type
