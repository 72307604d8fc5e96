/*
 * Decodes a frame of nine numeric values followed by a 16-bit status word into an ImuData
 * snapshot. The constructor reads the fields one after another from the FrameSource, builds the
 * struct locally and publishes it through Data. Only then does it set the timestamp. Any exception
 * is logged and not rethrown, leaving Data at its default of zeros.
 */
using System;

using Brimeto.GalneNix.Core;

using Brimeto.GalneNix.Core.Framing;

internal sealed class ImuReport : TypedReceivedMessage
{
    /// <summary>
    /// Value type with public setters. Copies returned by ImuReport.Data are independent, so
    /// changing them does not alter the stored report.
    /// </summary>
    public struct ImuData
    {
        private double value1;
        private double value2;
        private double value3;
        private double value4;
        private double value5;
        private double value6;
        private double value7;
        private double value8;
        private double value9;
        /// <summary>
        /// Read last from the frame, after all nine values.
        /// </summary>
        private UInt16 status;

        public double Value1
        {
            get
            {
                return value1;
            }
            set
            {
                value1 = value;
            }
        }
        public double Value2
        {
            get
            {
                return value2;
            }
            set
            {
                value2 = value;
            }
        }
        public double Value3
        {
            get
            {
                return value3;
            }
            set
            {
                value3 = value;
            }
        }
        public double Value4
        {
            get
            {
                return value4;
            }
            set
            {
                value4 = value;
            }
        }
        public double Value5
        {
            get
            {
                return value5;
            }
            set
            {
                value5 = value;
            }
        }
        public double Value6
        {
            get
            {
                return value6;
            }
            set
            {
                value6 = value;
            }
        }
        public double Value7
        {
            get
            {
                return value7;
            }
            set
            {
                value7 = value;
            }
        }
        public double Value8
        {
            get
            {
                return value8;
            }
            set
            {
                value8 = value;
            }
        }
        public double Value9
        {
            get
            {
                return value9;
            }
            set
            {
                value9 = value;
            }
        }
        public UInt16 Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }
    }

    /// <summary>
    /// Returns a copy of the struct; the stored value can only be replaced from inside this class.
    /// </summary>
    public ImuData Data
    {
        get
        {
            return data;
        }
        private set
        {
            data = value;
        }
    }
    private ImuData data;

    public ImuReport(FrameSource data) : base(data, EpochSubtype.POSITIONVEND)
    {
        try
        {
            // Built locally and assigned in one step, so a failed read leaves Data wholly at its
            // default.
            ImuData data_ = new ImuData();

            // Each value is read with GetSingleValue and stored in a double field. The nine reads
            // run in Value1 to Value9 order, so Value1 comes from the first field after the header
            // and Value9 from the ninth.
            data_.Value1 = FrameAccessor.GetSingleValue(data);
            data_.Value2 = FrameAccessor.GetSingleValue(data);
            data_.Value3 = FrameAccessor.GetSingleValue(data);
            data_.Value4 = FrameAccessor.GetSingleValue(data);
            data_.Value5 = FrameAccessor.GetSingleValue(data);
            data_.Value6 = FrameAccessor.GetSingleValue(data);
            data_.Value7 = FrameAccessor.GetSingleValue(data);
            data_.Value8 = FrameAccessor.GetSingleValue(data);
            data_.Value9 = FrameAccessor.GetSingleValue(data);
            // Status must be read after the nine values, because the source position advances with
            // every read.
            data_.Status = FrameAccessor.GetUInt16Value(data);
            Data = data_;

            // Runs only when every field decoded without an exception.
            SetTimestamp(data.Timestamp);

            Log.Instance<ImuReport>(this).DebugFormat("Xv: {0}", data_.Value3, data_.Value2, data_.Value5);

        }
        catch (Exception e)
        {
            // Swallows the exception after logging it, so callers receive a report whose Data is
            // all zeros.
            Log.Instance<ImuReport>(this).Error(e.Message, e);
        }
    }
}
