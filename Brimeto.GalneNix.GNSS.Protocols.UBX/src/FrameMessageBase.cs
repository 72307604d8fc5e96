/*
 * Turns received UBX frames into typed message objects. Each message class hands the frame to the
 * FrameMessageBase constructor, which checks that the frame is valid and carries the expected id,
 * then sets the frame's Index to the payload start. The derived constructor then reads fields one
 * after another through FrameAccessor calls that take no offset, so they depend on that Index and
 * the read order must match the payload layout. Parsed values go into an immutable nested record
 * behind a property with a private setter, and the frame's timestamp is copied only after a full
 * parse. Parse errors are logged and swallowed, which leaves the record property null.
 */
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;
using Brimeto.GalneNix.Device.Framework.Basic;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// Shared base for frame-backed messages: it holds the frame id and runs the checks every parsed
/// message needs before reading its payload.
/// </summary>
internal abstract class FrameMessageBase : PublishableBase, IBasicReceivedData<UBXFrameReceiver>, IReceivedMessage, IBasicReceivedData, IBasicData
{
    private FrameId _id;

    /// <summary>
    /// Leaves Id at its default and does no frame checks.
    /// </summary>
    public FrameMessageBase()
    {
    }

    /// <summary>
    /// Sets only the id; no frame is read or checked here.
    /// </summary>
    public FrameMessageBase(FrameId id)
    {
        this.Id = id;
    }

    /// <summary>
    /// Derived constructors call this before their own try block, so its exceptions reach the
    /// caller instead of being logged.
    /// </summary>
    public FrameMessageBase(ReceivedFrame frameData, FrameId id)
    {
        this.Id = id;
        // Validity is checked before the id, so an invalid frame with a matching id still throws
        // the first exception.
        if (!frameData.IsValid)
        {
            throw new System.Exception(ResourceText.bao(16176));
        }
        // Both ids are compared as 16-bit values, so any bits above the low 16 in either are
        // ignored.
        if ((ushort) frameData.ID != (ushort) this.Id)
        {
            throw new System.Exception(ResourceText.bao(16196));
        }
        // Moves the read position past the frame header so that the derived class's first accessor
        // call reads the first payload field.
        frameData.Index = frameData.PayloadStartIndex;
    }

    /// <summary>
    /// Derived constructors call this last, so a message whose payload failed to parse keeps
    /// whatever Timestamp the base class starts with.
    /// </summary>
    protected void SetTimestamp(ITimestamp timestamp)
    {
        base.Timestamp = timestamp;
    }

    public FrameId Id
    {
        get => 
            this._id;
        protected set => 
            this._id = value;
    }
}

internal sealed class SensorMessage : FrameMessageBase
{
    private SensorReading _reading;

    /// <summary>
    /// The base call has already checked the frame and set the read position before this body runs.
    /// </summary>
    public SensorMessage(ReceivedFrame data) : base(data, (FrameId) BitReader.bas(0))
    {
        try
        {
            // Eighteen values are read in a fixed order: one uint, two doubles, one uint, five
            // shorts, eight floats, then a final uint; reordering any line shifts every later
            // field.
            uint sequence = FrameAccessor.GetUInt32Value(data);
            double latitude = FrameAccessor.GetDoubleValue(data);
            double longitude = FrameAccessor.GetDoubleValue(data);
            uint counter = FrameAccessor.GetUInt32Value(data);
            short axisX = FrameAccessor.GetInt16Value(data);
            short axisY = FrameAccessor.GetInt16Value(data);
            short axisZ = FrameAccessor.GetInt16Value(data);
            short bias = FrameAccessor.GetInt16Value(data);
            short scale = FrameAccessor.GetInt16Value(data);
            float pitch = FrameAccessor.GetSingleValue(data);
            float roll = FrameAccessor.GetSingleValue(data);
            float yaw = FrameAccessor.GetSingleValue(data);
            float threshold = FrameAccessor.GetSingleValue(data);
            float tolerance = FrameAccessor.GetSingleValue(data);
            float margin = FrameAccessor.GetSingleValue(data);
            float offset = FrameAccessor.GetSingleValue(data);
            float limit = FrameAccessor.GetSingleValue(data);
            uint checksum = FrameAccessor.GetUInt32Value(data);
            // The record is built only after every read has succeeded, so a failing read leaves
            // Reading null rather than partly filled.
            SensorReading reading = new SensorReading(sequence, latitude, longitude, counter, axisX, axisY, axisZ, bias, scale, pitch, roll, yaw, threshold, tolerance, margin, offset, limit, checksum);
            this.Reading = reading;
            base.SetTimestamp(data.Timestamp);
        }
        catch (System.Exception exception)
        {
            // The error is logged and not rethrown, so callers get an object and must check
            // Reading for null.
            Log.Instance<SensorMessage>(this).Error(exception.Message, exception);
        }
    }

    public SensorReading Reading
    {
        get => 
            this._reading;
        private set => 
            this._reading = value;
    }

    /// <summary>
    /// Immutable snapshot of one sensor payload; every property has a private setter and is set
    /// once by the constructor.
    /// </summary>
    public class SensorReading
    {
        public SensorReading(uint sequence, double latitude, double longitude, uint counter, short axisX, short axisY, short axisZ, short bias, short scale, float pitch, float roll, float yaw, float threshold, float tolerance, float margin, float offset, float limit, uint checksum)
        {
            this.Sequence = sequence;
            this.Latitude = latitude;
            this.Longitude = longitude;
            this.Counter = counter;
            this.AxisX = axisX;
            this.AxisY = axisY;
            this.AxisZ = axisZ;
            this.Bias = bias;
            this.Scale = scale;
            this.Pitch = pitch;
            this.Roll = roll;
            this.Yaw = yaw;
            this.Threshold = threshold;
            this.Tolerance = tolerance;
            this.Margin = margin;
            this.Offset = offset;
            this.Limit = limit;
            this.Checksum = checksum;
        }

        public uint Sequence { get; private set; }

        public double Latitude { get; private set; }

        public double Longitude { get; private set; }

        public uint Counter { get; private set; }

        public short AxisX { get; private set; }

        public short AxisY { get; private set; }

        public short AxisZ { get; private set; }

        public short Bias { get; private set; }

        public short Scale { get; private set; }

        public float Pitch { get; private set; }

        public float Roll { get; private set; }

        public float Yaw { get; private set; }

        public float Threshold { get; private set; }

        public float Tolerance { get; private set; }

        public float Margin { get; private set; }

        public float Offset { get; private set; }

        public float Limit { get; private set; }

        public uint Checksum { get; private set; }
    }

    /// <summary>
    /// Bits can be combined, so Normal with Saturated gives 5 and Inverted with Saturated gives 6.
    /// </summary>
    [Flags]
    public enum SensorFlags : byte
    {
        None = 0,
        Normal = 1,
        Inverted = 2,
        Saturated = 4
    }
}

internal sealed class ZoneListMessage : FrameMessageBase
{
    private ZoneGroup _group;

    public ZoneListMessage(ReceivedFrame data) : base(data, (FrameId) BitReader.bas(1))
    {
        try
        {
            // The first four payload bytes form the header, and the fourth gives the number of
            // entries that follow.
            byte code = FrameAccessor.GetValue(data);
            byte level = FrameAccessor.GetValue(data);
            byte slot = FrameAccessor.GetValue(data);
            byte count = FrameAccessor.GetValue(data);
            // Capacity is preset to the entry count, so the list does not grow while it is filled.
            List<ZoneGroup.ZoneEntry> entries = new List<ZoneGroup.ZoneEntry>(count);
            // These starting values only matter if the loop body never runs; each pass overwrites
            // all four before it builds an entry.
            byte row = (byte) BitReader.bas(2);
            byte column = (byte) BitReader.bas(2);
            byte span = (byte) BitReader.bas(2);
            uint duration = (uint) BitReader.bas(2);
            // The loop counter is a byte like count, so it is always compared against the 8-bit
            // entry count read above.
            for (byte i = (byte) BitReader.bas(2); i < count; i = (byte) (i + BitReader.bas(3)))
            {
                row = FrameAccessor.GetValue(data);
                column = FrameAccessor.GetValue(data);
                span = FrameAccessor.GetValue(data);
                // A byte between span and duration is read and discarded so that the position
                // stays aligned with the next field.
                FrameAccessor.GetValue(data);
                duration = FrameAccessor.GetUInt32Value(data);
                entries.Add(new ZoneGroup.ZoneEntry(row, column, span, duration));
            }
            // Wrapping the list in a ReadOnlyCollection stops consumers from adding or removing
            // entries after parsing.
            ZoneGroup group = new ZoneGroup(code, level, slot, new System.Collections.ObjectModel.ReadOnlyCollection<ZoneGroup.ZoneEntry>(entries));
            this.Group = group;
            base.SetTimestamp(data.Timestamp);
        }
        catch (System.Exception exception)
        {
            Log.Instance<ZoneListMessage>(this).Error(exception.Message, exception);
        }
    }

    public ZoneGroup Group
    {
        get => 
            this._group;
        private set => 
            this._group = value;
    }

    public class ZoneGroup
    {
        public ZoneGroup(byte code, byte level, byte slot, System.Collections.ObjectModel.ReadOnlyCollection<ZoneEntry> entries)
        {
            this.Code = code;
            this.Level = level;
            this.Slot = slot;
            this.Entries = entries;
        }

        public byte Code { get; private set; }

        public byte Level { get; private set; }

        public byte Slot { get; private set; }

        public System.Collections.ObjectModel.ReadOnlyCollection<ZoneEntry> Entries { get; private set; }

        public class ZoneEntry
        {
            public ZoneEntry(byte row, byte column, byte span, uint duration)
            {
                this.Row = row;
                this.Column = column;
                this.Span = span;
                this.Duration = duration;
            }

            public byte Row { get; private set; }

            public byte Column { get; private set; }

            public byte Span { get; private set; }

            public uint Duration { get; private set; }
        }
    }

    public enum ZoneKind : byte
    {
        /// <summary>
        /// Because names share values, Enum.ToString or Enum.GetName on a number returns one of
        /// several aliases, so compare by value and not by name.
        /// </summary>
        Unspecified = 0,
        Empty = 0,
        Low = 1,
        Medium = 2,
        High = 3,
        Critical = 4,
        Extreme = 5,
        Maximum = 6,
        // The satellite system names the polling steps read for the same values.
        Gps = 0,
        Sbas = 1,
        Galileo = 2,
        BeiDou = 3,
        Qzss = 5,
        Glonass = 6
    }

    [Flags]
    public enum ZoneOptions : int
    {
        None = 0,
        Sticky = 0x10000,
        Pinned = 0x10000,
        Hidden = 0x10000,
        Locked = 0x10000,
        Archived = 0x1000000,
        Shared = 0x10000
    }
}

internal sealed class TrackMessage2 : FrameMessageBase
{
    private TrackEntry _track;

    public TrackMessage2(ReceivedFrame data) : base(data, (FrameId) BitReader.bas(4))
    {
        try
        {
            // This value decides whether speed and height are read at the end; the default branch
            // below can replace it.
            bool flag = (byte) BitReader.bas(3) != 0;
            byte kind = FrameAccessor.GetValue(data);
            // A byte after the kind is skipped so that the quality field lines up.
            FrameAccessor.GetValue(data);
            ushort quality = FrameAccessor.GetUInt16Value(data);
            uint range = (uint) BitReader.bas(2);
            uint bearing = (uint) BitReader.bas(2);
            // The kind byte selects how the next eight bytes are used. For example, kind 4
            // (Fallback) reads range and skips the second word, so bearing keeps its starting
            // value, while kind 3 (Searching) skips both words and keeps both starting values.
            switch ((TrackMode) kind)
            {
                // Initial and Ddc equal Standby, so a kind of 0 takes this branch whatever name a
                // caller uses for it.
                case TrackMode.Standby:
                case TrackMode.Fallback:
                    range = FrameAccessor.GetUInt32Value(data);
                    FrameAccessor.GetUInt32Value(data);
                    break;

                case TrackMode.Tracking:
                case TrackMode.Locked:
                    range = FrameAccessor.GetUInt32Value(data);
                    bearing = FrameAccessor.GetUInt32Value(data);
                    break;

                case TrackMode.Searching:
                    FrameAccessor.GetUInt32Value(data);
                    FrameAccessor.GetUInt32Value(data);
                    break;

                // An unlisted kind reads nothing here, so the position stays at the end of quality
                // and the flag is reset from a fixed value.
                default:
                    flag = (byte) BitReader.bas(2) != 0;
                    break;
            }
            // Returning early leaves Track null and the timestamp unset, and nothing is logged,
            // unlike the exception path.
            if (!flag)
            {
                return;
            }
            // Speed and height are read only on this path, after the mode-dependent block has
            // moved the position.
            ushort speed = FrameAccessor.GetUInt16Value(data);
            ushort height = FrameAccessor.GetUInt16Value(data);
            TrackEntry track = new TrackEntry(kind, quality, range, bearing, speed, height);
            this.Track = track;
            base.SetTimestamp(data.Timestamp);
        }
        catch (System.Exception exception)
        {
            Log.Instance<TrackMessage2>(this).Error(exception.Message, exception);
        }
    }

    public TrackEntry Track
    {
        get => 
            this._track;
        private set => 
            this._track = value;
    }

    /// <summary>
    /// Immutable result of one track frame; Kind keeps the raw byte so that values with no
    /// TrackMode name are kept too.
    /// </summary>
    public class TrackEntry
    {
        public TrackEntry(byte kind, ushort quality, uint range, uint bearing, ushort speed, ushort height)
        {
            this.Kind = kind;
            this.Quality = quality;
            this.Range = range;
            this.Bearing = bearing;
            this.Speed = speed;
            this.Height = height;
        }

        public byte Kind { get; private set; }

        public ushort Quality { get; private set; }

        public uint Range { get; private set; }

        public uint Bearing { get; private set; }

        public ushort Speed { get; private set; }

        public ushort Height { get; private set; }
    }

    public enum TrackMode : byte
    {
        Standby = 0,
        Initial = 0,
        Tracking = 1,
        Locked = 2,
        Searching = 3,
        Fallback = 4,
        // The port names the polling steps read for the same values.
        Ddc = 0,
        Uart1 = 1,
        Uart2 = 2,
        Usb = 3
    }

    [Flags]
    public enum TrackStatusFlags : byte
    {
        None = 0,
        Valid = 1,
        Stale = 2,
        Warning = 4
    }

    [Flags]
    public enum TrackQualityFlags : ushort
    {
        /// <summary>
        /// Combined covers two bits at once (0x80 and 0x40), and Partial with Complete gives 12.
        /// </summary>
        None = 0,
        Empty = 0,
        Partial = 4,
        Complete = 8,
        Combined = 0xc0
    }

    [Flags]
    public enum TrackLinkFlags : ushort
    {
        /// <summary>
        /// The bits here, 0x200 and 0x800, overlap neither the quality bits nor the alert bits, so
        /// all three sets can be masked from one 16-bit value.
        /// </summary>
        None = 0,
        Unlinked = 0,
        Linked = 0x200,
        Extended = 0x800
    }

    [Flags]
    public enum TrackAlertFlags : ushort
    {
        /// <summary>
        /// Alert with Critical gives 0x3000.
        /// </summary>
        None = 0,
        Clear = 0,
        Alert = 0x1000,
        Critical = 0x2000
    }
}

internal sealed class TextMessage : FrameMessageBase
{
    private TextBlock _block;

    public TextMessage(ReceivedFrame data) : base(data, (FrameId) BitReader.bas(5))
    {
        try
        {
            // Each string is read only if the payload is at least a given length, so a short frame
            // returns early with Block null and no log entry.
            if (data.PayloadLength < BitReader.bas(6))
            {
                return;
            }
            // Strings are read with fixed widths, so the position moves by those widths whatever
            // text they hold.
            string name = FrameAccessor.GetStringValue(data, BitReader.bas(6));
            if (data.PayloadLength < BitReader.bas(7))
            {
                return;
            }
            string description = FrameAccessor.GetStringValue(data, BitReader.bas(8));
            if (data.PayloadLength < BitReader.bas(9))
            {
                return;
            }
            string code = FrameAccessor.GetStringValue(data, BitReader.bas(6));
            // Tags fill the bytes after the fixed part, and integer division drops any partial
            // tag. For example, 2.5 tag widths of extra payload give two tags, and the trailing
            // bytes are never read. A payload no longer than the fixed part falls back to
            // BitReader.bas(2).
            int num = (data.PayloadLength > BitReader.bas(9)) ? ((data.PayloadLength - BitReader.bas(9)) / BitReader.bas(6)) : BitReader.bas(2);
            List<string> tags = new List<string>(num);
            // Each pass overwrites this value, so the empty start value is never added to the
            // list.
            string item = string.Empty;
            for (int i = BitReader.bas(2); i < num; i += BitReader.bas(3))
            {
                item = FrameAccessor.GetStringValue(data, BitReader.bas(6));
                tags.Add(item);
            }
            // Tags are exposed read-only, like the zone entries, so the parsed list cannot be
            // changed by consumers.
            TextBlock block = new TextBlock(name, description, code, new System.Collections.ObjectModel.ReadOnlyCollection<string>(tags));
            this.Block = block;
            base.SetTimestamp(data.Timestamp);
        }
        catch (System.Exception exception)
        {
            Log.Instance<TextMessage>(this).Error(exception.Message, exception);
        }
    }

    public TextBlock Block
    {
        get => 
            this._block;
        private set => 
            this._block = value;
    }

    public class TextBlock
    {
        public TextBlock(string name, string description, string code, System.Collections.ObjectModel.ReadOnlyCollection<string> tags)
        {
            this.Name = name;
            this.Description = description;
            this.Code = code;
            this.Tags = tags;
        }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public string Code { get; private set; }

        public System.Collections.ObjectModel.ReadOnlyCollection<string> Tags { get; private set; }
    }
}

internal sealed class CounterMessage : FrameMessageBase
{
    private CounterRecord _record;

    public CounterMessage(ReceivedFrame data) : base(data, (FrameId) BitReader.bas(10))
    {
        try
        {
            // Five 32-bit values are read in order: unsigned, signed, signed, unsigned, unsigned;
            // the two signed fields use GetInt32Value, so negative values keep their sign.
            uint tick = FrameAccessor.GetUInt32Value(data);
            int delta = FrameAccessor.GetInt32Value(data);
            int baseline = FrameAccessor.GetInt32Value(data);
            uint total = FrameAccessor.GetUInt32Value(data);
            uint capacity = FrameAccessor.GetUInt32Value(data);
            // The record is set only after all five reads have succeeded; a failure leaves Record
            // null and the timestamp unset.
            CounterRecord record = new CounterRecord(tick, delta, baseline, total, capacity);
            this.Record = record;
            base.SetTimestamp(data.Timestamp);
        }
        catch (System.Exception exception)
        {
            Log.Instance<CounterMessage>(this).Error(exception.Message, exception);
        }
    }

    public CounterRecord Record
    {
        get => 
            this._record;
        private set => 
            this._record = value;
    }

    /// <summary>
    /// Immutable holder for one counter payload; every property has a private setter and is set
    /// once.
    /// </summary>
    public class CounterRecord
    {
        public CounterRecord(uint tick, int delta, int baseline, uint total, uint capacity)
        {
            this.Tick = tick;
            this.Delta = delta;
            this.Baseline = baseline;
            this.Total = total;
            this.Capacity = capacity;
        }

        public uint Tick { get; private set; }

        public int Delta { get; private set; }

        public int Baseline { get; private set; }

        public uint Total { get; private set; }

        public uint Capacity { get; private set; }
    }
}
