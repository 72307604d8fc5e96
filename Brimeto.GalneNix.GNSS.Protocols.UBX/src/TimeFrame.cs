using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;

/// <summary>
/// Aggregates the data of a time frame
/// </summary>
internal sealed class TimeFrame : FrameMessageBase
{
    // Properties

    /// <summary>
    /// Gets the time frame data
    /// </summary>
    public TimeData Clock { get; private set; }

    // Constructors

    /// <summary>
    /// Initializes a new instance of the TimeFrame class
    /// </summary>
    public TimeFrame(ReceivedFrame data) : base(data, (FrameId)BitReader.bas(18))
    {
        // These reads run in field order, and each one advances the frame position, so reordering
        // them misassigns every later value.
        try
        {
            UInt32 Epoch = FrameAccessor.GetUInt32Value(data);
            Byte Week = FrameAccessor.GetValue(data);
            Byte Day = FrameAccessor.GetValue(data);
            Byte Hour = FrameAccessor.GetValue(data);
            Byte Minute = FrameAccessor.GetValue(data);
            // Second and Millis are read as full 32-bit values, not single bytes, so each consumes
            // four bytes of the frame.
            UInt32 Second = FrameAccessor.GetUInt32Value(data);
            UInt32 Millis = FrameAccessor.GetUInt32Value(data);

            // Values are stored as read; no calendar check or combination of the time parts is
            // done here.
            TimeData msg = new TimeData(Epoch, Week, Day, Hour, Minute, Second, Millis);

            Clock = msg;
            // Set only after Clock is assigned, so a set timestamp implies complete time data.
            SetTimestamp(data.Timestamp);
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed; Clock stays null in that case.
            Log.Instance<TimeFrame>(this).Error(ex.Message, ex);
        }
    }

    /// <summary>
    /// Aggregates the time frame data
    /// </summary>
    public class TimeData
    {
        // Properties
        private UInt32 _Epoch;

        /// <summary>
        /// Gets the epoch
        /// </summary>
        public UInt32 Epoch
        {
            get { return _Epoch; }
            private set { _Epoch = value; }
        }

        private Byte _Week;

        /// <summary>
        /// Gets the week
        /// </summary>
        public Byte Week
        {
            get { return _Week; }
            private set { _Week = value; }
        }

        private Byte _Day;

        /// <summary>
        /// Gets the day
        /// </summary>
        public Byte Day
        {
            get { return _Day; }
            private set { _Day = value; }
        }

        private Byte _Hour;

        /// <summary>
        /// Gets the hour
        /// </summary>
        public Byte Hour
        {
            get { return _Hour; }
            private set { _Hour = value; }
        }

        private Byte _Minute;

        /// <summary>
        /// Gets the minute
        /// </summary>
        public Byte Minute
        {
            get { return _Minute; }
            private set { _Minute = value; }
        }

        private UInt32 _Second;

        /// <summary>
        /// Gets the second
        /// </summary>
        public UInt32 Second
        {
            get { return _Second; }
            private set { _Second = value; }
        }

        private UInt32 _Millis;

        /// <summary>
        /// Gets the milliseconds
        /// </summary>
        public UInt32 Millis
        {
            get { return _Millis; }
            private set { _Millis = value; }
        }

        // Constructors

        /// <summary>
        /// Initializes a new instance of the TimeFrame.TimeData class
        /// </summary>
        /// <param name="Epoch">Epoch </param>
        /// <param name="Week">Week </param>
        /// <param name="Day">Day </param>
        /// <param name="Hour">Hour </param>
        /// <param name="Minute">Minute </param>
        /// <param name="Second">Second </param>
        /// <param name="Millis">Milliseconds </param>
        public TimeData(UInt32 Epoch, Byte Week, Byte Day, Byte Hour, Byte Minute, UInt32 Second, UInt32 Millis)
        {
            _Epoch = Epoch;
            _Week = Week;
            _Day = Day;
            _Hour = Hour;
            _Minute = Minute;
            _Second = Second;
            _Millis = Millis;
        }
    }
}
