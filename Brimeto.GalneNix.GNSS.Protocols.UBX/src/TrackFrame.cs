using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;

/// <summary>
/// Aggregates the data of a track frame
/// </summary>
internal sealed class TrackFrame : FrameMessageBase
{
    // Properties

    /// <summary>
    /// Gets the track frame data
    /// </summary>
    public TrackSummary Track { get; private set; }

    // Constructors

    /// <summary>
    /// Initializes a new instance of the TrackFrame class
    /// </summary>
    public TrackFrame(ReceivedFrame data) : base(data, (FrameId)BitReader.bas(19))
    {
        // The header is read first, then the per-channel blocks, so the read order must follow the
        // message layout.
        try
        {
            UInt32 iTOW = FrameAccessor.GetUInt32Value(data);
            // The channel count sets the list capacity and bounds the loop; zero gives an empty
            // Points collection.
            Byte NumCh = FrameAccessor.GetValue(data);
            Byte Globalflags = FrameAccessor.GetValue(data);
            // These two reads discard their values but advance the frame position past the header,
            // so both must stay before the loop.
            FrameAccessor.GetValue(data);
            FrameAccessor.GetValue(data);
            List<TrackSummary.TrackPoint> list = new List<TrackSummary.TrackPoint>(NumCh);

            // Starting values only; every loop pass overwrites all eight locals before building a
            // point.
            Byte ChpID_1 = (Byte)BitReader.bas(2);
            Byte SvID_1 = (Byte)BitReader.bas(2);
            Byte Flags_1 = (Byte)BitReader.bas(2);
            Byte Quality_1 = (Byte)BitReader.bas(2);
            Byte CNO_1 = (Byte)BitReader.bas(2);
            Byte Elev_1 = (Byte)BitReader.bas(2);
            Int16 Azim_1 = (Int16)BitReader.bas(2);
            Int32 PrRes_1 = BitReader.bas(2);
            // The start value and step come from BitReader, so they, together with NumCh, decide
            // how many blocks are read; a Byte counter wraps past 255.
            for (Byte i = (Byte)BitReader.bas(2); i < NumCh; i += (Byte)BitReader.bas(3))
            {
                ChpID_1 = FrameAccessor.GetValue(data);
                SvID_1 = FrameAccessor.GetValue(data);
                Flags_1 = FrameAccessor.GetValue(data);
                Quality_1 = FrameAccessor.GetValue(data);
                CNO_1 = FrameAccessor.GetValue(data);
                Elev_1 = FrameAccessor.GetValue(data);
                Azim_1 = FrameAccessor.GetInt16Value(data);
                PrRes_1 = FrameAccessor.GetInt32Value(data);
                // Each point takes the values read in this pass, in the order the constructor
                // expects them.
                list.Add(new TrackSummary.TrackPoint(ChpID_1, SvID_1, Flags_1, Quality_1, CNO_1, Elev_1, Azim_1, PrRes_1));
            }

            // NumCh is stored as the summary's Count; the list is wrapped, not copied.
            TrackSummary msg = new TrackSummary(iTOW, NumCh, new ReadOnlyCollection<TrackSummary.TrackPoint>(list));

            Track = msg;
            // Set last, so a timestamp is present only when Track was fully built.
            SetTimestamp(data.Timestamp);
        }
        catch (Exception ex)
        {
            // Logged and not rethrown; Track stays null after a failed read.
            Log.Instance<TrackFrame>(this).Error(ex.Message, ex);
        }
    }

    /// <summary>
    /// Aggregates the track frame data
    /// </summary>
    public class TrackSummary
    {
        // Properties
        private UInt32 _Timestamp;

        /// <summary>
        /// Gets the timestamp
        /// </summary>
        public UInt32 Timestamp
        {
            get { return _Timestamp; }
            private set { _Timestamp = value; }
        }

        private Byte _Count;

        /// <summary>
        /// Gets the count
        /// </summary>
        public Byte Count
        {
            get { return _Count; }
            private set { _Count = value; }
        }

        private ReadOnlyCollection<TrackPoint> _Points;

        /// <summary>
        /// Gets the track points
        /// </summary>
        public ReadOnlyCollection<TrackPoint> Points
        {
            get { return _Points; }
            private set { _Points = value; }
        }

        // Constructors

        /// <summary>
        /// Initializes a new instance of the TrackFrame.TrackSummary class
        /// </summary>
        /// <param name="Timestamp">Timestamp </param>
        /// <param name="Count">Count </param>
        /// <param name="Points">Track points </param>
        public TrackSummary(UInt32 Timestamp, Byte Count, ReadOnlyCollection<TrackSummary.TrackPoint> Points)
        {
            _Timestamp = Timestamp;
            _Count = Count;
            _Points = Points;
        }

        /// <summary>
        /// Defines a track point
        /// </summary>
        public class TrackPoint
        {
            // Properties
            private Byte _Sector;

            /// <summary>
            /// Gets the sector
            /// </summary>
            public Byte Sector
            {
                get { return _Sector; }
                private set { _Sector = value; }
            }

            private Byte _Row;

            /// <summary>
            /// Gets the row
            /// </summary>
            public Byte Row
            {
                get { return _Row; }
                private set { _Row = value; }
            }

            private Byte _Column;

            /// <summary>
            /// Gets the column
            /// </summary>
            public Byte Column
            {
                get { return _Column; }
                private set { _Column = value; }
            }

            private Byte _Pitch;

            /// <summary>
            /// Gets the pitch
            /// </summary>
            public Byte Pitch
            {
                get { return _Pitch; }
                private set { _Pitch = value; }
            }

            private Byte _Yaw;

            /// <summary>
            /// Gets the yaw
            /// </summary>
            public Byte Yaw
            {
                get { return _Yaw; }
                private set { _Yaw = value; }
            }

            private Byte _Roll;

            /// <summary>
            /// Gets the roll
            /// </summary>
            public Byte Roll
            {
                get { return _Roll; }
                private set { _Roll = value; }
            }

            private Int16 _Bearing;

            /// <summary>
            /// Gets the bearing
            /// </summary>
            public Int16 Bearing
            {
                get { return _Bearing; }
                private set { _Bearing = value; }
            }

            private Int32 _Range;

            /// <summary>
            /// Gets the range
            /// </summary>
            public Int32 Range
            {
                get { return _Range; }
                private set { _Range = value; }
            }

            // Constructors

            /// <summary>
            /// Initializes a new instance of the TrackFrame.TrackSummary.TrackPoint class
            /// </summary>
            /// <param name="Sector">Sector </param>
            /// <param name="Row">Row </param>
            /// <param name="Column">Column </param>
            /// <param name="Pitch">Pitch </param>
            /// <param name="Yaw">Yaw </param>
            /// <param name="Roll">Roll </param>
            /// <param name="Bearing">Bearing </param>
            /// <param name="Range">Range </param>
            public TrackPoint(Byte Sector, Byte Row, Byte Column, Byte Pitch, Byte Yaw, Byte Roll, Int16 Bearing, Int32 Range)
            {
                _Sector = Sector;
                _Row = Row;
                _Column = Column;
                _Pitch = Pitch;
                _Yaw = Yaw;
                _Roll = Roll;
                _Bearing = Bearing;
                _Range = Range;
            }

        }
    }

    // Enumerations

    /// <summary>
    /// Defines the bit map for the track flags
    /// </summary>
    [Flags]
    public enum TrackFlags : byte
    {
        /// <summary>
        /// Bit values that may be combined; None means no bit is set.
        /// </summary>
        None = 0x0,
        Ready = 0x1,
        Busy = 0x2,
        Locked = 0x4,
        Error2 = 0x8,
        Paused = 0x10,
        Aborted = 0x20,
        Pending = 0x40,
        Complete = 0x80,
    }

    /// <summary>
    /// Defines the track states
    /// </summary>
    public enum TrackState : byte
    {
        /// <summary>
        /// Unknown and Idle share 0, so a 0 state matches both names.
        /// </summary>
        Unknown = 0,
        Idle = 0,
        Starting = 1,
        Running = 2,
        Stopping = 3,
        Stopped = 4,
        Faulted = 5,
        Resuming = 6,
        Finished = 7,
    }
}
