using System;

using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;

/// <summary>
/// Aggregates the data of a position frame
/// </summary>
internal sealed class PositionFrame : FrameMessageBase
{
    // Properties

    /// <summary>
    /// Gets the position frame content
    /// </summary>
    public PositionData Data { get; private set; }

    /// <summary>
    /// Initializes a new instance of the PositionFrame class
    /// </summary>
    public PositionFrame(ReceivedFrame data) : base(data, (FrameId)BitReader.bas(17))
    {
        // Fields are read in sequence, so these reads must keep the message's field order; each
        // read advances the frame position.
        try
        {
            // If any read throws, Data stays null and no timestamp is set, because the catch below
            // only logs.
            UInt32 Serial = FrameAccessor.GetUInt32Value(data);
            Int32 Count = FrameAccessor.GetInt32Value(data);
            Int16 Offset = FrameAccessor.GetInt16Value(data);
            Byte Version = FrameAccessor.GetValue(data);
            Byte Kind = FrameAccessor.GetValue(data);
            Int32 Latitude = FrameAccessor.GetInt32Value(data);
            Int32 Longitude = FrameAccessor.GetInt32Value(data);
            Int32 Height = FrameAccessor.GetInt32Value(data);
            UInt32 Tick = FrameAccessor.GetUInt32Value(data);
            Int32 Speed = FrameAccessor.GetInt32Value(data);
            Int32 Heading = FrameAccessor.GetInt32Value(data);
            Int32 Distance = FrameAccessor.GetInt32Value(data);
            UInt32 Checksum = FrameAccessor.GetUInt32Value(data);
            UInt16 Marker = FrameAccessor.GetUInt16Value(data);
            Byte Flag = FrameAccessor.GetValue(data);

            // All fields are passed through as raw integers, with no scaling or unit conversion
            // applied here.
            PositionData msg = new PositionData(Serial, Count, Offset, Version, Kind, Latitude, Longitude, Height, Tick, Speed, Heading, Distance, Checksum, Marker, Flag);

            Data = msg;
            // Set after Data, so a frame that carries a timestamp always holds complete position
            // data.
            SetTimestamp(data.Timestamp);
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed, so callers must test Data for null.
            Log.Instance<PositionFrame>(this).Error(ex.Message, ex);
        }
    }

    /// <summary>
    /// Aggregates the position frame content
    /// </summary>
    public class PositionData
    {
        // Properties
        private UInt32 _Serial;

        /// <summary>
        /// Gets the serial
        /// </summary>
        public UInt32 Serial
        {
            get { return _Serial; }
            private set { _Serial = value; }
        }

        private Int32 _Count;

        /// <summary>
        /// Gets the count
        /// </summary>
        public Int32 Count
        {
            get { return _Count; }
            private set { _Count = value; }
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

        private Byte _Version;

        /// <summary>
        /// Gets the version
        /// </summary>
        public Byte Version
        {
            get { return _Version; }
            private set { _Version = value; }
        }

        private Byte _Kind;

        /// <summary>
        /// Gets the kind
        /// </summary>
        public Byte Kind
        {
            get { return _Kind; }
            private set { _Kind = value; }
        }

        private Int32 _Latitude;

        /// <summary>
        /// Gets the latitude
        /// </summary>
        public Int32 Latitude
        {
            get { return _Latitude; }
            private set { _Latitude = value; }
        }

        private Int32 _Longitude;

        /// <summary>
        /// Gets the longitude
        /// </summary>
        public Int32 Longitude
        {
            get { return _Longitude; }
            private set { _Longitude = value; }
        }

        private Int32 _Height;

        /// <summary>
        /// Gets the height
        /// </summary>
        public Int32 Height
        {
            get { return _Height; }
            private set { _Height = value; }
        }

        private UInt32 _Tick;

        /// <summary>
        /// Gets the tick
        /// </summary>
        public UInt32 Tick
        {
            get { return _Tick; }
            private set { _Tick = value; }
        }

        private Int32 _Speed;

        /// <summary>
        /// Gets the speed
        /// </summary>
        public Int32 Speed
        {
            get { return _Speed; }
            private set { _Speed = value; }
        }

        private Int32 _Heading;

        /// <summary>
        /// Gets the heading
        /// </summary>
        public Int32 Heading
        {
            get { return _Heading; }
            private set { _Heading = value; }
        }

        private Int32 _Distance;

        /// <summary>
        /// Gets the distance
        /// </summary>
        public Int32 Distance
        {
            get { return _Distance; }
            private set { _Distance = value; }
        }

        private UInt32 _Checksum;

        /// <summary>
        /// Gets the checksum
        /// </summary>
        public UInt32 Checksum
        {
            get { return _Checksum; }
            private set { _Checksum = value; }
        }

        private UInt16 _Marker;

        /// <summary>
        /// Gets the marker
        /// </summary>
        public UInt16 Marker
        {
            get { return _Marker; }
            private set { _Marker = value; }
        }

        private Byte _Flag;

        /// <summary>
        /// Gets the flag
        /// </summary>
        public Byte Flag
        {
            get { return _Flag; }
            private set { _Flag = value; }
        }

        // Constructors

        /// <summary>
        /// Initializes a new instance of the PositionFrame.PositionData class
        /// </summary>
        public PositionData(UInt32 Serial, Int32 Count, Int16 Offset, Byte Version, Byte Kind, Int32 Latitude, Int32 Longitude, Int32 Height, UInt32 Tick, Int32 Speed, Int32 Heading, Int32 Distance, UInt32 Checksum, UInt16 Marker, Byte Flag)
        {
            _Serial = Serial;
            _Count = Count;
            _Offset = Offset;
            _Version = Version;
            _Kind = Kind;
            _Latitude = Latitude;
            _Longitude = Longitude;
            _Height = Height;
            _Tick = Tick;
            _Speed = Speed;
            _Heading = Heading;
            _Distance = Distance;
            _Checksum = Checksum;
            _Marker = Marker;
            _Flag = Flag;
        }
    }

    // Enumerations

    /// <summary>
    /// Defines the position modes
    /// </summary>
    public enum PositionMode : byte
    {
        /// <summary>
        /// Unknown and Idle share the value 0, so a 0 byte matches both names and converting it to
        /// text may give either one.
        /// </summary>
        Unknown = 0,
        Idle = 0,
        Acquiring = 1,
        Fixed = 2,
        Float = 3,
        Dgps = 4,
        Manual = 5,
        // The fix type names the epoch factory reads for the same values.
        NoFix = 0,
        DeadReckoningOnly = 1,
        Fix2D = 2,
        Fix3D = 3,
        GnssDeadReckoning = 4,
        TimeOnly = 5,
    }

    /// <summary>
    /// Defines the bit map for the position flags
    /// </summary>
    [Flags]
    public enum PositionFlags : byte
    {
        /// <summary>
        /// Bit values that may be combined with OR; None means no bit is set.
        /// </summary>
        None = 0x0,
        Valid = 0x1,
        Smoothed = 0x2,
        Corrected = 0x4,
        Stale = 0x8,
    }
}
