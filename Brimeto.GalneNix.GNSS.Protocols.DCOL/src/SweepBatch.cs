/*
 * Decodes a frame that starts with a byte that is read and discarded, then a kind byte and a
 * record count, followed by that many fixed-layout records. The constructor reads these fields
 * strictly in sequence from the FrameSource, collects the records into a list and then builds a
 * BatchHeader. The header carries the kind and a read-only view of the list, and is published
 * through Header. Only after that is the timestamp set. Any exception is logged and swallowed,
 * leaving Header at its default, with Kind 0 and Items null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Brimeto.GalneNix.Core;

using Brimeto.GalneNix.Core.Framing;

internal sealed class SweepBatch : TypedReceivedMessage
{
    /// <summary>
    /// Backing list for Header.Items, which wraps it rather than copying it.
    /// </summary>
    private List<SweepRecord> records;

    private BatchHeader header;

    /// <summary>
    /// Struct property, so callers get a copy of the header; the Items collection inside it still
    /// refers to the same list.
    /// </summary>
    public BatchHeader Header
    {
        get
        {
            return header;
        }

        private set
        {
            header = value;
        }
    }

    /// <summary>
    /// Reads the frame sequentially with no rewinding, so each read depends on the previous one
    /// having consumed exactly its own field.
    /// </summary>
    public SweepBatch(FrameSource data)
        : base(data, EpochSubtype.SWEEPBATCH)
    {
        try
        {
            // The value is discarded, but the read is still needed to move the source past this
            // byte before the kind is read.
            FrameAccessor.GetValue(data);

            byte kind = FrameAccessor.GetValue(data);

            // One byte, so a batch holds 0 to 255 records; 0 produces an empty Items collection.
            byte record_count = FrameAccessor.GetValue(data);

            records = new List<SweepRecord>();

            SweepRecord record = null;

            for (int n = 0; n < record_count; ++n)
            {
                // Arguments are evaluated left to right, so the nine reads fill id, channel,
                // group, slot, offset, length, priority, level and code in frame order. A count of
                // 2, for example, means 18 reads after the three leading bytes.
                record = new SweepRecord(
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

            // The header is assembled only after the loop completes, so an exception while reading
            // records leaves Header at its default.
            BatchHeader data_ = new BatchHeader();

            data_.Kind = kind;
            // ReadOnlyCollection wraps the list without copying it, so Items exposes the records
            // in the order they were read.
            data_.Items = new ReadOnlyCollection<SweepRecord>(records);
            Header = data_;

            // Runs only after the header has been published.
            SetTimestamp(data.Timestamp);

            Log.Instance<SweepBatch>(this).DebugFormat(StringTable.GetString2(29344), record_count);

        }
        catch (Exception e)
        {
            // Logs and swallows the error; the constructed object may then have a default Header,
            // with Items null.
            Log.Instance<SweepBatch>(this).Error(e.Message, e);
        }
    }

    /// <summary>
    /// One decoded record; its private setters make the fields fixed after construction.
    /// </summary>
    public sealed class SweepRecord
    {
        public SweepRecord(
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
    /// Mutable struct holding the batch kind and its records; it is filled in only by the
    /// constructor above.
    /// </summary>
    public struct BatchHeader
    {
        private byte kind;
        private ReadOnlyCollection<SweepRecord> items;

        public byte Kind
        {
            get
            {
                return kind;
            }
            set
            {
                kind = value;
            }
        }
        public ReadOnlyCollection<SweepRecord> Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
            }
        }
    }

    /// <summary>
    /// Each member is one of the eight bits of a byte, 1 through 128, so any combination fits the
    /// byte-sized underlying type.
    /// </summary>
    [Flags]
    public enum LinkFlags : byte
    {
        Bit0 = 1,
        Bit1 = 2,
        Bit2 = 4,
        Bit3 = 8,
        Bit4 = 16,
        Bit5 = 32,
        Bit6 = 64,
        Bit7 = 128
    }

    /// <summary>
    /// The Set1 to Set4 names all map onto the same low four bits (1, 2, 4, 8), so each of those
    /// values has four names; Bit4 and Bit5 are the next two bits up.
    /// </summary>
    [Flags]
    public enum ExtendedFlags : byte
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
