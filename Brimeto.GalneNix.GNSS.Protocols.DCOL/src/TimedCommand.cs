/*
 * Builds the command with code ConstantTable.Get(73). It carries mask and flag bytes, a ushort
 * limit, a ratio byte and, in one form, a trailing qiLimit byte. Each constructor records in
 * csEnable whether that trailing byte is sent, and FillFrame reads it. The nested enums give names
 * to values callers may pass, but this class neither reads nor checks them.
 */
using System;
using Brimeto.GalneNix.Core.Framing;

sealed class TimedCommand : BasicFrameSender
{
    /// <summary>
    /// Set only by the constructors, each from a different ConstantTable entry. The five-argument
    /// form uses Get(1) != 0 and the six-argument form uses Get(0) != 0.
    /// </summary>
    private bool csEnable;
    private byte availableMask;
    private byte executionFlags;
    private byte evalOrderFlags;
    /// <summary>
    /// Sent through the ushort overload of Add, unlike the neighbouring byte fields.
    /// </summary>
    private ushort roadGradeLimit;
    private byte fastUpdateRatio;
    /// <summary>
    /// Stays zero under the five-argument constructor.
    /// </summary>
    private byte qiLimit;

    public TimedCommand(byte availableMask,
                        byte executionFlags,
                        byte evalOrderFlags,
                        ushort roadGradeLimit,
                        byte fastUpdateRatio)
        : base((CommandCode)(ushort)ConstantTable.Get(73))
    {
        csEnable = ConstantTable.Get(1) != 0;
        this.availableMask = availableMask;
        this.executionFlags = executionFlags;
        this.evalOrderFlags = evalOrderFlags;
        this.roadGradeLimit = roadGradeLimit;
        this.fastUpdateRatio = fastUpdateRatio;
    }

    public TimedCommand(byte availableMask,
                        byte executionFlags,
                        byte evalOrderFlags,
                        ushort roadGradeLimit,
                        byte fastUpdateRatio,
                        byte qiLimit)
        : base((CommandCode)(ushort)ConstantTable.Get(73))
    {
        csEnable = ConstantTable.Get(0) != 0;
        this.availableMask = availableMask;
        this.executionFlags = executionFlags;
        this.evalOrderFlags = evalOrderFlags;
        this.roadGradeLimit = roadGradeLimit;
        this.fastUpdateRatio = fastUpdateRatio;
        this.qiLimit = qiLimit;
    }

    /// <summary>
    /// The body is availableMask, executionFlags, evalOrderFlags, roadGradeLimit, fastUpdateRatio,
    /// then optionally qiLimit. The order must stay as is for the receiver.
    /// </summary>
    protected override void FillFrame(FrameBuffer data)
    {
        FrameAccessor.Add(data, availableMask);
        FrameAccessor.Add(data, executionFlags);
        FrameAccessor.Add(data, evalOrderFlags);
        FrameAccessor.Add(data, roadGradeLimit);
        FrameAccessor.Add(data, fastUpdateRatio);
        // This is the only branch in the encoding, so the two constructors differ on the wire by
        // at most this one byte.
        if (csEnable)
        {
            FrameAccessor.Add(data, qiLimit);
        }
    }

    #region Custom enums

    /// <summary>
    /// Members are listed in descending order, so iterating the enum by declaration does not yield
    /// ascending intervals.
    /// </summary>
    public enum Interval : ushort
    {
        Value10 = 10,
        Value5 = 5,
        Value2 = 2,
        Value1 = 1
    }

    public enum Setting : int
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
        Value4 = 4,
        Value5 = 5,
        Value6 = 6,
        Value7 = 7,
        Value8 = 8,
        Value9 = 9,
        Value10 = 10,
        Value11 = 11,
        Value12 = 12,
        Value13 = 13
    }

    /// <summary>
    /// Value25A and Value25B share 25, as do Value48A and Value48B. They compare equal, and
    /// ToString on 25 or 48 may return either name. Values 61 and 62 have no member.
    /// </summary>
    public enum Parameter : int
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
        Value4 = 4,
        Value5 = 5,
        Value6 = 6,
        Value7 = 7,
        Value8 = 8,
        Value9 = 9,
        Value10 = 10,
        Value11 = 11,
        Value12 = 12,
        Value13 = 13,
        Value14 = 14,
        Value15 = 15,
        Value16 = 16,
        Value17 = 17,
        Value18 = 18,
        Value19 = 19,
        Value20 = 20,
        Value21 = 21,
        Value22 = 22,
        Value23 = 23,
        Value24 = 24,
        Value25A = 25,
        Value25B = 25,
        Value26 = 26,
        Value27 = 27,
        Value28 = 28,
        Value29 = 29,
        Value30 = 30,
        Value31 = 31,
        Value32 = 32,
        Value33 = 33,
        Value34 = 34,
        Value35 = 35,
        Value36 = 36,
        Value37 = 37,
        Value38 = 38,
        Value39 = 39,
        Value40 = 40,
        Value41 = 41,
        Value42 = 42,
        Value43 = 43,
        Value44 = 44,
        Value45 = 45,
        Value46 = 46,
        Value47 = 47,
        Value48A = 48,
        Value48B = 48,
        Value49 = 49,
        Value50 = 50,
        Value51 = 51,
        Value52 = 52,
        Value53 = 53,
        Value54 = 54,
        Value55 = 55,
        Value56 = 56,
        Value57 = 57,
        Value58 = 58,
        Value59 = 59,
        Value60 = 60,
        Value63 = 63,
        Value64 = 64,
        Value65 = 65,
        Value66 = 66,
        Value67 = 67,
        Value68 = 68,
        Value69 = 69,
        Value70 = 70
    }

    /// <summary>
    /// Names only the four low bits, 0x01 to 0x08.
    /// </summary>
    [Flags]
    public enum ConfigFlags : byte
    {
        Bit1 = 0x01,
        Bit2 = 0x02,
        Bit4 = 0x04,
        Bit8 = 0x08,
    }

    /// <summary>
    /// Names seven bits, 0x01 to 0x40; 0x80 has no name.
    /// </summary>
    [Flags]
    public enum DeviceFlags : byte
    {
        Bit1 = 0x01,
        Bit2 = 0x02,
        Bit4 = 0x04,
        Bit8 = 0x08,
        Bit16 = 0x10,
        Bit32 = 0x20,
        Bit64 = 0x40,
    }

    #endregion
}
