/*
 * Decodes one frame into a read-only list of per-channel records. The constructor reads a one-byte
 * count and then that many fixed-layout records from the same FrameSource, advancing it as it
 * goes. Only once every record has been read does it publish the list through Records and set the
 * timestamp. Any exception during decoding is logged and swallowed, so a half-read frame still
 * yields an object, with Records left null. Two flag enums give names to bits in byte-sized
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Brimeto.GalneNix.Core;

using Brimeto.GalneNix.Core.Framing;

internal sealed class ChannelTable : TypedReceivedMessage
{
    /// <summary>
    /// Backing list that Records wraps; it holds the records in the order they appear in the frame.
    /// </summary>
    private List<ChannelRecord> records;

    private ReadOnlyCollection<ChannelRecord> _records;

    /// <summary>
    /// Stays null if the constructor threw before the list was wrapped, so callers must check it
    /// before enumerating.
    /// </summary>
    public ReadOnlyCollection<ChannelRecord> Records
    {
        get
        {
            return _records;
        }

        private set
        {
            _records = value;
        }
    }

    /// <summary>
    /// Reads the frame strictly in sequence from its current position: one count byte, then each
    /// record's nine fields. Nothing is skipped or rewound, so any change to the field order here
    /// shifts every later read.
    /// </summary>
    public ChannelTable(FrameSource data)
        : base(data, EpochSubtype.SUNSATELINFO)
    {
        try
        {
            // The count is a byte, so a frame holds 0 to 255 records; a count of 0 skips the loop
            // and publishes an empty collection rather than null.
            byte record_count = FrameAccessor.GetValue(data);

            records = new List<ChannelRecord>();

            ChannelRecord record = null;

            for (int n = 0; n < record_count; ++n)
            {
                // C# evaluates arguments left to right, so these nine reads consume the fields in
                // parameter order. For example, with a count of 3 the loop makes 27 reads, each
                // record's Offset comes from its fifth read and its Length from its sixth.
                record = new ChannelRecord(
                    FrameAccessor.GetValue(data), 
                    FrameAccessor.GetValue(data), 
                    FrameAccessor.GetValue(data), 
                    FrameAccessor.GetValue(data), 
                    FrameAccessor.GetSByteValue(data), 
                    FrameAccessor.GetUInt16Value(data), 
                    FrameAccessor.GetValue(data), 
                    FrameAccessor.GetValue(data), 
                    FrameAccessor.GetValue(data));

                records.Add(record);
            }

            // ReadOnlyCollection wraps the list rather than copying it, so Records reflects the
            // contents of the private records list.
            Records = new ReadOnlyCollection<ChannelRecord>(records);

            // Reached only after every record decoded, so a failed parse leaves the timestamp
            // unset as well as Records null.
            SetTimestamp(data.Timestamp);

            Log.Instance<ChannelTable>(this).DebugFormat("Sat Count: {0}", record_count);

        }
        catch (Exception e)
        {
            // The exception is logged, not rethrown, so construction completes even on a truncated
            // or malformed frame.
            Log.Instance<ChannelTable>(this).Error(e.Message, e);
        }
    }

    /// <summary>
    /// One decoded channel entry; its setters are private, so values are fixed once the constructor
    /// has assigned them.
    /// </summary>
    public sealed class ChannelRecord
    {
        public ChannelRecord(
                byte id, 
                byte channel, 
                byte group, 
                byte slot, 
                sbyte offset, 
                ushort length, 
                byte priority, 
                byte level, 
                byte code)
        {
            this.Id = id;
            this.Channel = channel;
            this.Group = group;
            this.Slot = slot;
            this.Offset = offset;
            this.Length = length;
            this.Priority = priority;
            this.Level = level;
            this.Code = code;
        }

        private byte id;

        public byte Id
        {
            get
            {
                return id;
            }

            private set
            {
                id = value;
            }
        }

        private byte channel;

        public byte Channel
        {
            get
            {
                return channel;
            }

            private set
            {
                channel = value;
            }
        }

        private byte group;

        public byte Group
        {
            get
            {
                return group;
            }

            private set
            {
                group = value;
            }
        }

        private byte slot;

        public byte Slot
        {
            get
            {
                return slot;
            }

            private set
            {
                slot = value;
            }
        }

        private sbyte offset;

        public sbyte Offset
        {
            get
            {
                return offset;
            }

            private set
            {
                offset = value;
            }
        }

        private ushort length;

        public ushort Length
        {
            get
            {
                return length;
            }

            private set
            {
                length = value;
            }
        }

        private byte priority;

        public byte Priority
        {
            get
            {
                return priority;
            }

            private set
            {
                priority = value;
            }
        }

        private byte level;

        public byte Level
        {
            get
            {
                return level;
            }

            private set
            {
                level = value;
            }
        }

        private byte code;

        public byte Code
        {
            get
            {
                return code;
            }

            private set
            {
                code = value;
            }
        }
    }

    /// <summary>
    /// Each member is a single bit of a byte, from 1 up to 128, so they can be combined with
    /// bitwise OR and tested with HasFlag or a mask.
    /// </summary>
    [Flags]
    public enum StatusFlags : byte
    {
        Bit0             = 1,
        Bit1             = 2,
        Bit2             = 4,
        Bit3             = 8,
        Bit4             = 16,
        Bit5             = 32,
        Bit6             = 64,
        EPVT_SV_CPNOSMTH = 128
    }

    /// <summary>
    /// The Set1 to Set4 names all reuse the same low four bits (1, 2, 4, 8), so each of those
    /// values carries four names; Bit4 and Bit5 are the two bits just above them.
    /// </summary>
    [Flags]
    public enum ModeFlags : byte
    {
        Set1Bit0 = 1,
        Set1Bit1 = 2,
        Set1Bit2 = 4,
        Set1Bit3 = 8,
        Set2Bit0 = 1,
        Set2Bit1 = 2,
        Set2Bit2 = 4,
        Set2Bit3 = 8,
        Set3Bit0 = 1,
        Set3Bit1 = 2,
        Set3Bit2 = 4,
        Set3Bit3 = 8,
        Set4Bit0 = 1,
        Set4Bit1 = 2,
        Set4Bit2 = 4,
        Set4Bit3 = 8,
        Bit4     = 16,
        Bit5     = 32
    }
}
