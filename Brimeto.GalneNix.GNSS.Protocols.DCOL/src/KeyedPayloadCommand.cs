/*
 * Builds the command with code ConstantTable.Get(153): a kind byte followed by a slice of a byte
 * array. The constructors XOR selected bytes of that slice with a ConstantTable mask before
 * storing it. FillFrame later writes the kind and the already-altered bytes.
 */
using Brimeto.GalneNix.Core.Framing;

sealed class KeyedPayloadCommand : BasicFrameSender
{
    public const int MaxPayloadLength = 250;

    private byte kind;
    private byte[] payload;
    private int offset;
    private int length;

    /// <summary>
    /// The array is stored, not copied. The XOR changes the caller's bytes in place, and building a
    /// second command over the same array applies the mask again. A null payload throws at
    /// payload.Length.
    /// </summary>
    public KeyedPayloadCommand(byte kind, byte[] payload)
        : base((CommandCode)(ushort)ConstantTable.Get(153))
    {
        this.kind = kind;
        this.payload = payload;
        offset = ConstantTable.Get(1);
        length = payload.Length;
        for (int index = ConstantTable.Get(1); index < this.payload.Length; index += ConstantTable.Get(0))
        {
            this.payload[index] ^= (byte)ConstantTable.Get(255);
        }
    }

    /// <summary>
    /// Indexes are relative to offset and bounded by length rather than the array size. A slice
    /// that runs past the array end throws IndexOutOfRangeException during the loop.
    /// </summary>
    public KeyedPayloadCommand(byte kind, byte[] payload, int offset, int length)
        : base((CommandCode)(ushort)ConstantTable.Get(153))
    {
        this.kind = kind;
        this.payload = payload;
        this.offset = offset;
        this.length = length;
        for (int index = ConstantTable.Get(1); index < this.length; index += ConstantTable.Get(0))
        {
            this.payload[offset + index] ^= (byte)ConstantTable.Get(255);
        }
    }

    /// <summary>
    /// Writes the kind, then exactly the stored offset and length range of the masked array.
    /// </summary>
    protected override void FillFrame(FrameBuffer data)
    {
        FrameAccessor.Add(data, kind);
        FrameAccessor.Add(data, payload, offset, length);
    }

    public enum PayloadKind : byte
    {
        Value11 = 11
    }
}
