/*
 * Decodes a receiver status message into StatusData: a 32-bit counter, a 16-bit code, then single
 * bytes for mode, level, flags and a reserved value, and timestamps it from the reader.
 * ControlFlags and StatusFlags give bit-flag views of byte values, while decoding keeps the flags
 * as a raw byte. Read failures are logged, not thrown.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;
using Brimeto.GalneNix.Device.Framework.Frame;

#region ReceiverStatusFrame

internal sealed class ReceiverStatusFrame : TypedReceivedMessage
{
    [Flags]
    public enum ControlFlags : byte
    {
        Option1 = 1 << 0,
        Option2 = 1 << 1,
        Option3 = 1 << 2,
        Option4 = 1 << 2,
        Option5 = 1 << 3,
        Option6 = 1 << 4,
        Option7 = 1 << 5,
        Option8 = 1 << 6,
        Option9 = 1 << 7
    }

    [Flags]
    public enum StatusFlags : byte
    {
        Flag1 = 1 << 0,
        Flag2 = 1 << 1,
        Flag3 = 1 << 2,
        Flag4 = 1 << 3,
        Flag5 = 1 << 4,
        Flag6 = 1 << 5,
        Flag7 = 1 << 6,
        Flag8 = 1 << 7
    }

    /// <summary>
    /// The declaration order here does not match the wire: level is declared before mode, but the
    /// constructor reads mode first.
    /// </summary>
    public struct StatusData
    {
        uint counter;
        ushort code;
        byte level;
        byte mode;
        /// <summary>
        /// This holds the raw byte, and casting it to StatusFlags tests single bits; for example,
        /// 0x05 sets Flag1 and Flag3.
        /// </summary>
        byte flags;
        byte reserved;

        public uint Counter
        {
            get { return counter; }
            set { counter = value; }
        }

        public ushort Code
        {
            get { return code; }
            set { code = value; }
        }

        public byte Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        public byte Level
        {
            get { return level; }
            set { level = value; }
        }

        public byte Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        public byte Reserved
        {
            get { return reserved; }
            set { reserved = value; }
        }
    }

    public ReceiverStatusFrame(FrameSource reader)
        : base(reader, (EpochSubtype)ConstantTable.Get(0))
    {
        try
        {
            // If any read throws, Status stays at its default and SetTimestamp is skipped.
            StatusData data = new StatusData();
            data.Counter = FrameAccessor.GetUInt32Value(reader);
            data.Code = FrameAccessor.GetUInt16Value(reader);
            data.Mode = FrameAccessor.GetValue(reader);
            data.Level = FrameAccessor.GetValue(reader);
            data.Flags = FrameAccessor.GetValue(reader);
            data.Reserved = FrameAccessor.GetValue(reader);
            Status = data;

            SetTimestamp(((IPublishable)reader).Timestamp);
            Log.Instance<ReceiverStatusFrame>(this).DebugFormat(StringTable.GetString2(29502), data.Code, data.Counter);
        }
        catch (Exception ex)
        {
            Log.Instance<ReceiverStatusFrame>(this).Error(ex.Message, ex);
        }
    }

    /// <summary>
    /// Received status data
    /// </summary>
    public StatusData Status { get; private set; }
}
#endregion
