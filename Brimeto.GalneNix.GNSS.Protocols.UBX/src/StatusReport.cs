/*
 * Decodes a status frame into an immutable StatusData record. The constructor passes the frame to
 * FrameMessageBase under the identifier from BitReader.bas(20), reads six fields in payload order
 * and copies the frame timestamp. On any exception it logs and leaves Data null.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;

/// <summary>
/// Status report received from the device
/// </summary>
internal sealed class StatusReport : FrameMessageBase
{
    /// <summary>
    /// Decoded report content
    /// </summary>
    public StatusData Data { get; private set; }


    public StatusReport(ReceivedFrame rawFrameData)
        : base(rawFrameData, (FrameId)(UInt16)BitReader.bas(20))
    {
        try
        {
            // Reads run in call order (UInt32, Int32, Int16, two bytes, UInt32); changing the
            // sequence misaligns every later field.
            UInt32 id = rawFrameData.GetUInt32Value();
            Int32 offset = rawFrameData.GetInt32Value();
            Int16 count = rawFrameData.GetInt16Value();
            Byte mode = rawFrameData.GetValue();
            Byte level = rawFrameData.GetValue();
            UInt32 flags = rawFrameData.GetUInt32Value();
            Data = new StatusData(id, offset, count, mode, level, flags);
            this.SetTimestamp(rawFrameData.Timestamp);
        }
        catch (Exception ex)
        {
            Log.Instance<StatusReport>(this).Error(ex.Message, ex);
        }
    }

    public class StatusData
    {
        public UInt32 Id { get; private set; }

        public Int32 Offset { get; private set; }

        public Int16 Count { get; private set; }

        public Byte Mode { get; private set; }

        public Byte Level { get; private set; }

        public UInt32 Flags { get; private set; }

        public StatusData(UInt32 id, Int32 offset, Int16 count, Byte mode, Byte level, UInt32 flags)
        {
            Id = id;
            Offset = offset;
            Count = count;
            Mode = mode;
            Level = level;
            Flags = flags;
        }
    }

    /// <summary>
    /// Single-bit members that combine; for example, Option1 | Option4 gives 0x05.
    /// </summary>
    [Flags]
    public enum StatusFlags : byte
    {
        None = 0x00,
        Option1 = 0x01,
        Option2 = 0x02,
        Option4 = 0x04,
    }
}
