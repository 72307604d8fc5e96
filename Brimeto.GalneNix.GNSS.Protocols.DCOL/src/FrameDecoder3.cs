/*
 * Turns a raw frame from an IFrameSource into one of three typed frame objects and exposes the
 * result through Frame. The constructor reads a leading kind byte and passes the source to
 * ParseStatus, ParseCounter or ParseSensor. On success it stamps the decoder with the source's
 * timestamp. Each parser casts the source to IFrameData and pulls its fields through
 * FrameAccessor, so the property order in each initializer is the order in which values are read.
 * Status frames also carry a variable-length sample list and one of six detail shapes, chosen by a
 * detail byte. Exceptions are logged rather than propagated, which leaves Frame null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;

/// <summary>
/// Decodes a raw frame into a status, counter or sensor frame.
/// </summary>
internal sealed partial class FrameDecoder3 : FrameDataBase
{
    #region Frame interfaces
    /// <summary>
    /// Defines the properties shared by all decoded frames.
    /// </summary>
    public interface IFrame
    {
        /// <summary>
        /// Gets the kind of the decoded frame.
        /// </summary>
        FrameKind Kind { get; }
    }
    #endregion

    #region Frame enums
    /// <summary>
    /// The kinds of frame that can be decoded.
    /// </summary>
    public enum FrameKind
    {
        /// <summary>
        /// These values are compared with the kind byte read first in the constructor; a byte
        /// matching none of them leaves Frame null.
        /// </summary>
        Status = 4,
        Counter = 7,
        Sensor = 11,
    }
    #endregion

    #region Frame classes
    /// <summary>
    /// Base class of the decoded frames.
    /// </summary>
    public class FrameBase : IFrame
    {
        /// <summary>
        /// Gets or sets the kind of the decoded frame.
        /// </summary>
        public FrameKind Kind { get; set; }
    }

    /// <summary>
    /// Defines the properties of a status frame.
    /// </summary>
    public partial class StatusFrame : FrameBase
    {
        /// <summary>
        /// The kinds of detail a status frame can carry.
        /// </summary>
        public enum DetailTag
        {
            /// <summary>
            /// DetailKind is cast to this enum in ParseStatus to pick which detail class is read
            /// after the samples; a byte above 5 matches no member and no detail is read.
            /// </summary>
            None = 0,
            Mode = 1,
            Range = 2,
            Pair = 3,
            Measurement = 4,
            Triple = 5,
        }

        /// <summary>
        /// Raw detail selector, read right after the kind byte; it is kept as a byte so unknown
        /// values survive decoding.
        /// </summary>
        public byte DetailKind { get; set; }

        public byte Flags { get; set; }

        public byte Sequence { get; set; }

        public byte Channel { get; set; }

        public byte Priority { get; set; }

        public byte Status { get; set; }

        /// <summary>
        /// Number of values read into Samples; zero gives an empty collection.
        /// </summary>
        public byte SampleCount { get; set; }

        /// <summary>
        /// The only 32-bit read among the single-byte header fields, so it shifts every later field
        /// by four positions.
        /// </summary>
        public int Counter { get; set; }

        public byte Mode { get; set; }

        public byte Range { get; set; }

        public byte Gain { get; set; }

        public byte Checksum { get; set; }

        /// <summary>
        /// Holds exactly SampleCount entries, in the order they were read.
        /// </summary>
        public ReadOnlyCollection<short> Samples { get; set; }

        /// <summary>
        /// Null when DetailKind matches no DetailTag value; otherwise the subclass matching that
        /// tag.
        /// </summary>
        public FrameDetail Detail { get; set; }

        /// <summary>
        /// Detail holding a single code byte.
        /// </summary>
        public class SingleByteDetail : FrameDetail
        {
            public byte Code { get; set; }
        }

        /// <summary>
        /// Detail holding a level.
        /// </summary>
        public class LevelDetail : FrameDetail
        {
            public byte Level { get; set; }
        }

        /// <summary>
        /// Detail holding a code and an offset.
        /// </summary>
        public class RangeDetail : FrameDetail
        {
            public byte Code { get; set; }

            public short Offset { get; set; }
        }

        /// <summary>
        /// Detail holding four color components.
        /// </summary>
        public class ColorDetail : FrameDetail
        {
            public byte Red { get; set; }

            public byte Green { get; set; }

            public byte Blue { get; set; }

            public byte Alpha { get; set; }
        }

        /// <summary>
        /// Detail holding a measurement.
        /// </summary>
        public class MeasurementDetail : FrameDetail
        {
            public byte Id { get; set; }

            public byte Tag { get; set; }

            public byte Step { get; set; }

            public byte Flag { get; set; }

            public short Scale { get; set; }

            public double Minimum { get; set; }

            public double Maximum { get; set; }

            public double Average { get; set; }

            public short Low { get; set; }

            public short Mid { get; set; }

            public short High { get; set; }

            public byte Reserved { get; set; }
        }

        /// <summary>
        /// Detail holding three coordinates.
        /// </summary>
        public class TripleDetail : FrameDetail
        {
            /// <summary>
            /// Read as three bytes first, then X, Y and Z as doubles.
            /// </summary>
            public byte Id { get; set; }

            public byte Index { get; set; }

            public byte Group { get; set; }

            public double X { get; set; }

            public double Y { get; set; }

            public double Z { get; set; }
        }
    }

    /// <summary>
    /// Defines the properties of a counter frame.
    /// </summary>
    public class CounterFrame : FrameBase
    {
        public byte Channel { get; set; }

        public byte Quality { get; set; }

        public short Low { get; set; }

        public short High { get; set; }

        public int Count { get; set; }
    }

    /// <summary>
    /// Defines the properties of a sensor frame.
    /// </summary>
    public class SensorFrame : FrameBase
    {
        public byte Unit { get; set; }

        public short Offset { get; set; }

        public byte Quality { get; set; }

        public double Reading { get; set; }

        public double Lower { get; set; }

        public double Upper { get; set; }
    }
    #endregion

    /// <summary>
    /// Gets the decoded frame.
    /// </summary>
    public IFrame Frame
    {
        // Assigned only in the constructor; stays null for an unknown kind byte or when the chosen
        // parser fails.
        get;
        private set;
    }

    /// <summary>
    /// Initializes an instance of FrameDecoder3
    /// </summary>
    /// <param name="source">Raw frame information</param>
    public FrameDecoder3(IFrameSource source)
        : base(source, (ReplyCode)(ushort)ConstantTable.Get(52))
    {
        // Exceptions here, including a failed cast of source to IFrameData or IPublishable, are
        // logged instead of propagated, so the object is still constructed but Frame may be null.
        try
        {
            IFrameData frame = (IFrameData)source;
            byte kindValue = 0;
            // The kind byte is read here, before the chosen parser reads the frame's remaining
            // fields.
            FrameAccessor.GetValue(frame, out kindValue);
            FrameKind kind = (FrameKind)kindValue;
            // For example, a kind byte of 7 calls ParseCounter, while a byte of 5 matches no case
            // and leaves Frame null with no timestamp set.
            switch (kind)
            {
                case FrameKind.Status:
                    {
                        Frame = ParseStatus(source);
                        break;
                    }
                case FrameKind.Counter:
                    {
                        Frame = ParseCounter(source);
                        break;
                    }
                case FrameKind.Sensor:
                    {
                        Frame = ParseSensor(source);
                        break;
                    }
            }

            // The parsers return null after a logged failure, so the timestamp is set only for a
            // decoded frame.
            if (Frame != null)
            {
                // The source must also implement IPublishable; otherwise this cast throws and the
                // catch below logs it, although Frame has already been assigned.
                SetTimestamp(((IPublishable)source).Timestamp);
            }
        }
        catch (Exception exception)
        {
            Log.Instance<FrameDecoder3>(this).Error(exception.Message, exception);
        }
    }

    /// <summary>
    /// Parses a status frame from the byte stream.
    /// </summary>
    /// <param name="source">Raw frame information</param>
    /// <returns>returns the frame as StatusFrame</returns>
    private IFrame ParseStatus(IFrameSource source)
    {
        try
        {
            IFrameData frame = (IFrameData)source;
            // C# evaluates object initializer assignments in textual order, so reordering these
            // lines changes which value lands in which property.
            StatusFrame status = new StatusFrame
            {
                Kind = FrameKind.Status,
                DetailKind = FrameAccessor.GetValue(frame),
                Flags = FrameAccessor.GetValue(frame),
                Sequence = FrameAccessor.GetValue(frame),
                Channel = FrameAccessor.GetValue(frame),
                Priority = FrameAccessor.GetValue(frame),
                Status = FrameAccessor.GetValue(frame),
                SampleCount = FrameAccessor.GetValue(frame),
                Counter = FrameAccessor.GetInt32Value(frame),
                Mode = FrameAccessor.GetValue(frame),
                Range = FrameAccessor.GetValue(frame),
                Gain = FrameAccessor.GetValue(frame),
                Checksum = FrameAccessor.GetValue(frame)
            };

            List<short> samples = new List<short>();
            // The samples follow the header; with a SampleCount of 3, three values are read before
            // the detail.
            for (int index = 0; index < status.SampleCount; index++)
            {
                // Each sample comes from a single GetValue call, the same read used for the byte
                // fields, and is widened to short.
                samples.Add((short)FrameAccessor.GetValue(frame));
            }
            // Wrapped read-only so consumers of the decoded frame cannot alter the sample list.
            status.Samples = new ReadOnlyCollection<short>(samples);

            // The detail is read only after all samples; an unmatched DetailKind skips the switch
            // and leaves Detail null.
            switch ((StatusFrame.DetailTag)status.DetailKind)
            {
                case StatusFrame.DetailTag.None:
                    {
                        // Even the None tag consumes one more value, stored as Code.
                        status.Detail = new StatusFrame.SingleByteDetail
                        {
                            Code = FrameAccessor.GetValue(frame)
                        };
                        break;
                    }
                case StatusFrame.DetailTag.Mode:
                    {
                        // The Mode tag carries a single byte, stored as Level.
                        status.Detail = new StatusFrame.LevelDetail
                        {
                            Level = FrameAccessor.GetValue(frame)
                        };
                        break;
                    }
                case StatusFrame.DetailTag.Range:
                    {
                        // A byte Code followed by a 16-bit Offset.
                        status.Detail = new StatusFrame.RangeDetail
                        {
                            Code = FrameAccessor.GetValue(frame),
                            Offset = FrameAccessor.GetInt16Value(frame)
                        };
                        break;
                    }
                case StatusFrame.DetailTag.Pair:
                    {
                        // The Pair tag maps to ColorDetail, four single-byte components read in
                        // red, green, blue, alpha order.
                        status.Detail = new StatusFrame.ColorDetail
                        {
                            Red = FrameAccessor.GetValue(frame),
                            Green = FrameAccessor.GetValue(frame),
                            Blue = FrameAccessor.GetValue(frame),
                            Alpha = FrameAccessor.GetValue(frame)
                        };
                        break;
                    }
                case StatusFrame.DetailTag.Measurement:
                    {
                        // The largest detail: four bytes, a 16-bit Scale, three doubles, three
                        // 16-bit values and a trailing byte, in that order.
                        status.Detail = new StatusFrame.MeasurementDetail
                        {
                            Id = FrameAccessor.GetValue(frame),
                            Tag = FrameAccessor.GetValue(frame),
                            Step = FrameAccessor.GetValue(frame),
                            Flag = FrameAccessor.GetValue(frame),
                            Scale = FrameAccessor.GetInt16Value(frame),
                            Minimum = FrameAccessor.GetDoubleValue(frame),
                            Maximum = FrameAccessor.GetDoubleValue(frame),
                            Average = FrameAccessor.GetDoubleValue(frame),
                            Low = FrameAccessor.GetInt16Value(frame),
                            Mid = FrameAccessor.GetInt16Value(frame),
                            High = FrameAccessor.GetInt16Value(frame),
                            Reserved = FrameAccessor.GetValue(frame)
                        };
                        break;
                    }
                case StatusFrame.DetailTag.Triple:
                    {
                        status.Detail = new StatusFrame.TripleDetail
                        {
                            Id = FrameAccessor.GetValue(frame),
                            Index = FrameAccessor.GetValue(frame),
                            Group = FrameAccessor.GetValue(frame),
                            X = FrameAccessor.GetDoubleValue(frame),
                            Y = FrameAccessor.GetDoubleValue(frame),
                            Z = FrameAccessor.GetDoubleValue(frame)
                        };
                        break;
                    }
            }
            // The detail switch adds no error of its own, so any exception from the reads above
            // reaches the catch instead of this return.
            return status;
        }
        catch (Exception exception)
        {
            Log.Instance<FrameDecoder3>(this).Error(exception.Message, exception);
        }
        // Reached only after a logged exception; the constructor then sees null and skips the
        // timestamp.
        return null;
    }

    /// <summary>
    /// Parses a counter frame from the byte stream.
    /// </summary>
    /// <param name="source">Raw frame information</param>
    /// <returns>returns the frame as CounterFrame</returns>
    private IFrame ParseCounter(IFrameSource source)
    {
        try
        {
            IFrameData frame = (IFrameData)source;
            // Read in order: two bytes, two 16-bit values, then a 32-bit Count.
            CounterFrame counter = new CounterFrame
            {
                Kind = FrameKind.Counter,
                Channel = FrameAccessor.GetValue(frame),
                Quality = FrameAccessor.GetValue(frame),
                Low = FrameAccessor.GetInt16Value(frame),
                High = FrameAccessor.GetInt16Value(frame),
                Count = FrameAccessor.GetInt32Value(frame)
            };
            return counter;
        }
        catch (Exception exception)
        {
            Log.Instance<FrameDecoder3>(this).Error(exception.Message, exception);
        }
        // Null tells the constructor that decoding failed.
        return null;
    }

    /// <summary>
    /// Parses a sensor frame from the byte stream.
    /// </summary>
    /// <param name="source">Raw frame information</param>
    /// <returns>returns the frame as SensorFrame</returns>
    private IFrame ParseSensor(IFrameSource source)
    {
        try
        {
            IFrameData frame = (IFrameData)source;
            // Offset is filled by GetValue, the same read used for Unit and Quality, and stored as
            // short; the three doubles follow the bytes.
            SensorFrame sensor = new SensorFrame
            {
                Kind = FrameKind.Sensor,
                Unit = FrameAccessor.GetValue(frame),
                Offset = FrameAccessor.GetValue(frame),
                Quality = FrameAccessor.GetValue(frame),
                Reading = FrameAccessor.GetDoubleValue(frame),
                Lower = FrameAccessor.GetDoubleValue(frame),
                Upper = FrameAccessor.GetDoubleValue(frame)
            };
            return sensor;
        }
        catch (Exception exception)
        {
            Log.Instance<FrameDecoder3>(this).Error(exception.Message, exception);
        }
        // Returning null here leaves Frame null in the constructor.
        return null;
    }
}
