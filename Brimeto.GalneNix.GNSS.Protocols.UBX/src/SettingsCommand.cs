/*
 * Builds an outgoing navigation settings frame, either as a bare poll or as a full settings block.
 * The parameterless constructor sets poll from BitReader.bas(3), while the other sets it from
 * BitReader.bas(2) and stores the values. WritePayload writes only the header when poll is true.
 * Otherwise it writes the mask followed by a fixed sequence in which each selectable value appears
 * only if its mask bit is set.
 */
using System;
using Brimeto.GalneNix.Core.Framing;

/// <summary>
/// Navigation settings command
/// </summary>
internal sealed class SettingsCommand : OutgoingFrame
{
    private Boolean poll;
    private UInt32 mask;
    private Byte dynModel;
    private Byte fixMode;
    private Byte minElevation;
    private Byte dgpsTimeout;

    #region Constructor

    /// <summary>
    /// Creating SettingsCommand instance, for polling the current settings
    /// </summary>
    public SettingsCommand()
        : base((FrameCode)(UInt16)BitReader.bas(28))
    {
        poll = BitReader.bas(3) != 0;
    }

    /// <summary>
    /// Creating SettingsCommand instance, for sending the settings selected by the mask
    /// </summary>
    /// <param name="mask"></param>
    /// <param name="dynModel"></param>
    /// <param name="fixMode"></param>
    /// <param name="minElevation"></param>
    /// <param name="dgpsTimeout"></param>
    public SettingsCommand(UInt32 mask, Byte dynModel, Byte fixMode, Byte minElevation, Byte dgpsTimeout)
        : base((FrameCode)(UInt16)BitReader.bas(28))
    {
        poll = BitReader.bas(2) != 0;
        this.mask = mask;
        this.dynModel = dynModel;
        this.fixMode = fixMode;
        this.minElevation = minElevation;
        this.dgpsTimeout = dgpsTimeout;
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
        // When poll is true the frame carries only the header, so the stored settings are ignored.
        if (!poll)
        {
            frameData.Add(mask);
            // Each selectable field tests its bit against only the lower 16 bits of mask, because
            // of the UInt16 cast. A cleared bit writes the BitReader.bas(2) filler in place of the
            // value, so every later field keeps the same position.
            frameData.Add((Byte)(((UInt16)mask & BitReader.bas(3)) == BitReader.bas(3) ? dynModel : BitReader.bas(2)));
            frameData.Add((Byte)(((UInt16)mask & BitReader.bas(27)) == BitReader.bas(27) ? fixMode : BitReader.bas(2)));
            frameData.Add(BitReader.bas(2));
            // The remaining fields are constants whose casts choose which Add overload writes
            // them, so changing a cast changes the frame layout.
            frameData.Add((UInt32)BitReader.bas(2));
            frameData.Add((Byte)(((UInt16)mask & BitReader.bas(23)) == BitReader.bas(23) ? minElevation : BitReader.bas(2)));
            frameData.Add((Byte)BitReader.bas(2));
            frameData.Add((UInt16)BitReader.bas(29));
            frameData.Add((UInt16)BitReader.bas(29));
            frameData.Add((UInt16)BitReader.bas(30));
            frameData.Add((UInt16)BitReader.bas(30));
            frameData.Add((Byte)BitReader.bas(2));
            frameData.Add((Byte)(((UInt16)mask & BitReader.bas(31)) == BitReader.bas(31) ? dgpsTimeout : BitReader.bas(2)));
            frameData.Add((UInt32)BitReader.bas(2));
            frameData.Add((UInt32)BitReader.bas(2));
            frameData.Add((UInt32)BitReader.bas(2));
        }
        frameData.Complete();
    }

    #endregion

    /// <summary>
    /// Single-bit members that can be combined; for example, Bit0 | Bit2 gives 0x05.
    /// </summary>
    [Flags]
    public enum SettingsFlags : ushort
    {
        None = 0x00,
        Bit0 = 0x01,
        Bit1 = 0x02,
        Bit2 = 0x04,
        Bit3 = 0x08,
        Bit4 = 0x10,
        Bit5 = 0x20,
        Bit6 = 0x40,
    }

    /// <summary>
    /// Off and Disabled share the value 0, so they compare equal.
    /// </summary>
    public enum SettingsMode : int
    {
        Off = 0,
        Disabled = 0,
        Mode2 = 2,
        Mode3 = 3,
        Mode4 = 4,
        Mode5 = 5,
        Mode6 = 6,
        Mode7 = 7,
        Mode8 = 8,
    }

    public enum SettingsOption : int
    {
        Low = 0,
        Medium = 1,
        High = 2,
        Max = 3,
    }
}
