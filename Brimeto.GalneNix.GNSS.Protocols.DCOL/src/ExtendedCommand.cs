/*
 * Builds the command with code ConstantTable.Get(173), whose body is led by an operation byte.
 * Each constructor fills only the fields for its form, and the rest stay zero. FillFrame then
 * picks which stored fields to write from the operation value. Callers must therefore pair the
 * constructor with an operation whose layout uses the fields they set.
 */
using Brimeto.GalneNix.Core.Framing;

sealed class ExtendedCommand : BasicFrameSender
{
    /// <summary>
    /// Only the (operation, subcode) constructor sets subcode. Only the five-argument constructor
    /// sets arg1 to arg4.
    /// </summary>
    private byte operation;
    private byte subcode;
    private byte arg1;
    private byte arg2;
    private uint arg3;
    private ushort arg4;

    public ExtendedCommand(byte operation)
        : base((CommandCode)(ushort)ConstantTable.Get(173))
    {
        this.operation = operation;
    }

    public ExtendedCommand(byte operation, byte subcode)
        : base((CommandCode)(ushort)ConstantTable.Get(173))
    {
        this.operation = operation;
        this.subcode = subcode;
    }

    public ExtendedCommand(byte operation, byte arg1, byte arg2, uint arg3, ushort arg4)
        : base((CommandCode)(ushort)ConstantTable.Get(173))
    {
        this.operation = operation;
        this.arg1 = arg1;
        this.arg2 = arg2;
        this.arg3 = arg3;
        this.arg4 = arg4;
    }

    /// <summary>
    /// The operation byte is always written first. What follows, if anything, is chosen by the
    /// switch below.
    /// </summary>
    protected override void FillFrame(FrameBuffer data)
    {
        FrameAccessor.Add(data, operation);
        switch (operation)
        {
            // Writes arg1 and arg2 as bytes, arg3 through the uint overload and arg4 through the
            // ushort overload, in that order.
            case (byte)ExtendedOperation.Value0:
                FrameAccessor.Add(data, arg1);
                FrameAccessor.Add(data, arg2);
                FrameAccessor.Add(data, arg3);
                FrameAccessor.Add(data, arg4);
                break;
            // Same fields as operation 0, but with an extra constant byte from
            // ConstantTable.Get(1) between arg2 and arg3.
            case (byte)ExtendedOperation.Value2:
                FrameAccessor.Add(data, arg1);
                FrameAccessor.Add(data, arg2);
                FrameAccessor.Add(data, (byte)ConstantTable.Get(1));
                FrameAccessor.Add(data, arg3);
                FrameAccessor.Add(data, arg4);
                break;
            // These operations carry no body beyond the operation byte.
            case 1:
            case 3:
            case (byte)ExtendedOperation.Value4:
                break;
            default:
                // For any other operation, the subcode is appended only when the operation exceeds
                // ConstantTable.Get(32) by exactly 2. Every other value sends the operation byte
                // alone.
                if (operation - ConstantTable.Get(32) == 2)
                    FrameAccessor.Add(data, subcode);
                break;
        }
    }

    public enum ExtendedOperation : byte
    {
        Value0 = 0,
        Value2 = 2,
        Value4 = 4,
        Value30 = 30,
        Value32 = 32
    }

    public enum Subcode : byte
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
        Value4 = 4,
        Value5 = 5,
        Value8 = 8,
        Value9 = 9,
        Value10 = 10,
        Value11 = 11
    }

    public enum StatusCode : byte
    {
        Value2 = 2,
        Value3 = 3,
        Value5 = 5,
        Value9 = 9,
        Value10 = 10,
        Value11 = 11,
        Value12 = 12,
        Value14 = 14,
        Value24 = 24,
        Value25 = 25,
        Value26 = 26,
        Value54 = 54,
        Value59 = 59,
        Value60 = 60,
        Value61 = 61,
        Value62 = 62,
        Value63 = 63,
        Value100 = 100,
        Value110 = 110
    }

    public enum Unit : byte
    {
        Value1 = 1,
        Value2 = 2,
        Value3 = 3
    }

    public enum OperatingMode : byte
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
        Value4 = 4,
        Value5 = 5,
        Value6 = 6,
        Value7 = 7
    }
}
