/*
 * Sends command ConstantTable.Get(83) carrying seven flag bytes. They are written in the same
 * order as the constructor parameters. The nested [Flags] enums name the bits of each byte, but
 * the constructor takes raw bytes, so callers combine enum values and cast them.
 */
using System;
using Brimeto.GalneNix.Core.Framing;

sealed class ParameterCommand : BasicFrameSender
{
    private byte statusFlags;
    private byte controlFlags;
    private byte modeFlags;
    private byte optionFlags;
    private byte alertFlags;
    private byte errorFlags;
    private byte reportFlags;

    /// <summary>
    /// Example: (byte)(StatusFlags.Bit1 | StatusFlags.Bit4) passes 0x05 as statusFlags. No
    /// combination is checked, so bits without a name are sent unchanged.
    /// </summary>
    public ParameterCommand(byte statusFlags,
                            byte controlFlags,
                            byte modeFlags,
                            byte optionFlags,
                            byte alertFlags,
                            byte errorFlags,
                            byte reportFlags)
        : base((CommandCode)(ushort)ConstantTable.Get(83))
    {
        this.statusFlags = statusFlags;
        this.controlFlags = controlFlags;
        this.modeFlags = modeFlags;
        this.optionFlags = optionFlags;
        this.alertFlags = alertFlags;
        this.errorFlags = errorFlags;
        this.reportFlags = reportFlags;
    }

    /// <summary>
    /// The byte order here defines the wire layout, so it must stay in step with the constructor
    /// order.
    /// </summary>
    protected override void FillFrame(FrameBuffer data)
    {
        FrameAccessor.Add(data, statusFlags);
        FrameAccessor.Add(data, controlFlags);
        FrameAccessor.Add(data, modeFlags);
        FrameAccessor.Add(data, optionFlags);
        FrameAccessor.Add(data, alertFlags);
        FrameAccessor.Add(data, errorFlags);
        FrameAccessor.Add(data, reportFlags);
    }

    /// <summary>
    /// StatusFlags has no 0x20 member, unlike the six full-byte enums below.
    /// </summary>
    [Flags]
    public enum StatusFlags : byte
    {
        Bit1 = 0x01,
        Bit2 = 0x02,
        Bit4 = 0x04,
        Bit8 = 0x08,
        Bit16 = 0x10,
        Bit64 = 0x40,
        Bit128 = 0x80,
    }

    [Flags]
    public enum ControlFlags : byte
    {
        Bit1 = 0x01,
        Bit2 = 0x02,
        Bit4 = 0x04,
        Bit8 = 0x08,
        Bit16 = 0x10,
        Bit32 = 0x20,
        Bit64 = 0x40,
        Bit128 = 0x80,
    }

    [Flags]
    public enum ModeFlags : byte
    {
        Bit1 = 0x01,
        Bit2 = 0x02,
        Bit4 = 0x04,
        Bit8 = 0x08,
        Bit16 = 0x10,
        Bit32 = 0x20,
        Bit64 = 0x40,
        Bit128 = 0x80,
    }

    [Flags]
    public enum OptionFlags : byte
    {
        Bit1 = 0x01,
        Bit2 = 0x02,
        Bit4 = 0x04,
        Bit8 = 0x08,
        Bit16 = 0x10,
        Bit32 = 0x20,
        Bit64 = 0x40,
        Bit128 = 0x80,
    }

    [Flags]
    public enum AlertFlags : byte
    {
        Bit1 = 0x01,
        Bit2 = 0x02,
        Bit4 = 0x04,
        Bit8 = 0x08,
        Bit16 = 0x10,
        Bit32 = 0x20,
        Bit64 = 0x40,
        Bit128 = 0x80,
    }

    [Flags]
    public enum ErrorFlags : byte
    {
        Bit1 = 0x01,
        Bit2 = 0x02,
        Bit4 = 0x04,
        Bit8 = 0x08,
        Bit16 = 0x10,
        Bit32 = 0x20,
        Bit64 = 0x40,
        Bit128 = 0x80,
    }

    /// <summary>
    /// ReportFlags names only the two low bits.
    /// </summary>
    [Flags]
    public enum ReportFlags : byte
    {
        Bit1 = 0x01,
        Bit2 = 0x02,
    }
}
