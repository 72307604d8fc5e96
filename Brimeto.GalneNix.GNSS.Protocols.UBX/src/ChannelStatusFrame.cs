using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;

/// <summary>
/// Aggregates the data of a channel status frame
/// </summary>
internal sealed class ChannelStatusFrame : FrameMessageBase
{
    // Properties

    /// <summary>
    /// Gets the channel status data
    /// </summary>
    public ChannelStatus Status { get; private set; }

    // Constructors

    /// <summary>
    /// Initializes a new instance of the ChannelStatusFrame class
    /// </summary>
    public ChannelStatusFrame(ReceivedFrame data) : base(data, (FrameId)BitReader.bas(15))
    {
        // Fields are read one after another from the frame, so the order of these reads must match
        // the field order in the message; moving or dropping a read shifts every later field.
        try
        {
            // On any read failure the catch below logs it and the constructor still returns,
            // leaving Status null and the timestamp unset, so callers must check Status before
            // use.
            UInt32 iTOW = FrameAccessor.GetUInt32Value(data);
            Byte Version = FrameAccessor.GetValue(data);
            Byte Reserved1_1 = FrameAccessor.GetValue(data);
            Byte Reserved1_2 = FrameAccessor.GetValue(data);
            Byte Reserved1_3 = FrameAccessor.GetValue(data);
            // The entry count taken here sets both the list capacity and the number of loop
            // passes; a count of zero gives an empty entry list, not a null one.
            Byte NumSvs = FrameAccessor.GetValue(data);
            // This read's result is discarded, but it still advances the frame position, so it
            // must stay before the entry loop.
            FrameAccessor.GetValue(data, BitReader.bas(16));

            List<ChannelStatus.ChannelEntry> list = new List<ChannelStatus.ChannelEntry>(NumSvs);

            // These locals only get starting values here; each pass of the loop overwrites all of
            // them before they are used.
            Byte Reserved2_1 = (Byte)BitReader.bas(2);
            Byte Reserved2_2 = (Byte)BitReader.bas(2);
            Byte Reserved2_3 = (Byte)BitReader.bas(2);
            Byte Reserved2_4 = (Byte)BitReader.bas(2);
            Byte Reserved2_5 = (Byte)BitReader.bas(2);
            Int16 CNO = (Int16)BitReader.bas(2);
            Int16 Reserved2_8 = (Int16)BitReader.bas(2);
            // The start value and step come from BitReader, so the number of entries read depends
            // on them as well as on NumSvs; a Byte counter cannot go past 255 without wrapping.
            for (Byte i = (Byte)BitReader.bas(2); i < NumSvs; i += (Byte)BitReader.bas(3))
            {
                Reserved2_1 = FrameAccessor.GetValue(data);
                Reserved2_2 = FrameAccessor.GetValue(data);
                Reserved2_3 = FrameAccessor.GetValue(data);
                Reserved2_4 = FrameAccessor.GetValue(data);
                Reserved2_5 = FrameAccessor.GetValue(data);
                // The value read here is discarded, but the read keeps the following fields
                // aligned within each entry.
                FrameAccessor.GetValue(data);
                CNO = FrameAccessor.GetInt16Value(data);
                // The value read here is discarded, but the read keeps the following fields
                // aligned within each entry.
                FrameAccessor.GetUInt16Value(data);
                Reserved2_8 = FrameAccessor.GetInt16Value(data);
                // Each entry is built only from values just read in this pass.
                list.Add(new ChannelStatus.ChannelEntry(Reserved2_1, Reserved2_2, Reserved2_3, Reserved2_4, Reserved2_5, CNO, Reserved2_8));
            }

            // The list is wrapped, not copied, so Entries reflects this list as it stands once the
            // loop has finished.
            ChannelStatus msg = new ChannelStatus(iTOW, Version, Reserved1_1, Reserved1_2, Reserved1_3, new ReadOnlyCollection<ChannelStatus.ChannelEntry>(list));

            Status = msg;
            // The timestamp is set only after Status is assigned, so a set timestamp means the
            // whole frame was parsed.
            SetTimestamp(data.Timestamp);
        }
        catch (Exception ex)
        {
            // The exception is logged and not rethrown, so a malformed frame still yields an
            // object rather than failing the caller.
            Log.Instance<ChannelStatusFrame>(this).Error(ex.Message, ex);
        }
    }

    /// <summary>
    /// Read-only holder for one parsed frame; values are set only through the constructor, because
    /// every setter is private.
    /// </summary>
    public class ChannelStatus
    {
        // Properties
        private UInt32 _Identifier;

        /// <summary>
        /// Gets the identifier
        /// </summary>
        public UInt32 Identifier
        {
            get { return _Identifier; }
            private set { _Identifier = value; }
        }

        private Byte _Channel;

        /// <summary>
        /// Gets the channel
        /// </summary>
        public Byte Channel
        {
            get { return _Channel; }
            private set { _Channel = value; }
        }

        private Byte _Priority;

        /// <summary>
        /// Gets the priority
        /// </summary>
        public Byte Priority
        {
            get { return _Priority; }
            private set { _Priority = value; }
        }

        private Byte _Quality;

        /// <summary>
        /// Gets the quality
        /// </summary>
        public Byte Quality
        {
            get { return _Quality; }
            private set { _Quality = value; }
        }

        private Byte _Flags;

        /// <summary>
        /// Gets the flags
        /// </summary>
        public Byte Flags
        {
            get { return _Flags; }
            private set { _Flags = value; }
        }

        private ReadOnlyCollection<ChannelEntry> _Entries;

        /// <summary>
        /// Gets the channel entries
        /// </summary>
        public ReadOnlyCollection<ChannelEntry> Entries
        {
            get { return _Entries; }
            private set { _Entries = value; }
        }

        // Constructors

        /// <summary>
        /// Initializes a new instance of the ChannelStatusFrame.ChannelStatus class
        /// </summary>
        /// <param name="Identifier">Identifier </param>
        /// <param name="Channel">Channel </param>
        /// <param name="Priority">Priority </param>
        /// <param name="Quality">Quality </param>
        /// <param name="Flags">Flags </param>
        /// <param name="Entries">Channel entries </param>
        public ChannelStatus(UInt32 Identifier, Byte Channel, Byte Priority, Byte Quality, Byte Flags, ReadOnlyCollection<ChannelStatus.ChannelEntry> Entries)
        {
            _Identifier = Identifier;
            _Channel = Channel;
            _Priority = Priority;
            _Quality = Quality;
            _Flags = Flags;
            _Entries = Entries;
        }

        /// <summary>
        /// Defines a channel entry
        /// </summary>
        public class ChannelEntry
        {
            // Properties
            private Byte _Slot;

            /// <summary>
            /// Gets the slot
            /// </summary>
            public Byte Slot
            {
                get { return _Slot; }
                private set { _Slot = value; }
            }

            private Byte _Level;

            /// <summary>
            /// Gets the level
            /// </summary>
            public Byte Level
            {
                get { return _Level; }
                private set { _Level = value; }
            }

            private Byte _Band;

            /// <summary>
            /// Gets the band
            /// </summary>
            public Byte Band
            {
                get { return _Band; }
                private set { _Band = value; }
            }

            private Byte _Code;

            /// <summary>
            /// Gets the code
            /// </summary>
            public Byte Code
            {
                get { return _Code; }
                private set { _Code = value; }
            }

            private Byte _Gain;

            /// <summary>
            /// Gets the gain
            /// </summary>
            public Byte Gain
            {
                get { return _Gain; }
                private set { _Gain = value; }
            }

            private Int16 _Offset;

            /// <summary>
            /// Gets the offset
            /// </summary>
            public Int16 Offset
            {
                get { return _Offset; }
                private set { _Offset = value; }
            }

            private Int16 _Limit;

            /// <summary>
            /// Gets the limit
            /// </summary>
            public Int16 Limit
            {
                get { return _Limit; }
                private set { _Limit = value; }
            }

            // Constructors

            /// <summary>
            /// Initializes a new instance of the ChannelStatusFrame.ChannelStatus.ChannelEntry class
            /// </summary>
            /// <param name="Slot">Slot </param>
            /// <param name="Level">Level </param>
            /// <param name="Band">Band </param>
            /// <param name="Code">Code </param>
            /// <param name="Gain">Gain </param>
            /// <param name="Offset">Offset </param>
            /// <param name="Limit">Limit </param>
            public ChannelEntry(Byte Slot, Byte Level, Byte Band, Byte Code, Byte Gain, Int16 Offset, Int16 Limit)
            {
                _Slot = Slot;
                _Level = Level;
                _Band = Band;
                _Code = Code;
                _Gain = Gain;
                _Offset = Offset;
                _Limit = Limit;
            }
        }
    }

    // Enumerations

    /// <summary>
    /// Defines the bit map for the flag variable
    /// </summary>
    [Flags]
    public enum ChannelFlags : byte
    {
        /// <summary>
        /// Bit values that may be combined; None means no bit is set.
        /// </summary>
        None = 0x0,
        Primary = 0x1,
        Secondary = 0x2,
        Tertiary = 0x4,
        Quaternary = 0x8,
    }
}
