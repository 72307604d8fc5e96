/*
 * Decodes a frame of three coordinates, X, Y and Z in that order, into a VectorData snapshot. The
 * constructor reads them from the FrameSource, publishes them through Data and sets the timestamp.
 * Errors are logged and swallowed, leaving all three coordinates at zero.
 */
using System;

using Brimeto.GalneNix.Core;

using Brimeto.GalneNix.Core.Framing;

internal sealed class VectorReport : TypedReceivedMessage
{
    public struct VectorData
    {
        private double x;
        private double y;
        private double z;

        public double X
        {
            get
            {
                return x;
            }
            set
            {
                x = value;
            }
        }
        public double Y
        {
            get
            {
                return y;
            }
            set
            {
                y = value;
            }
        }
        public double Z
        {
            get
            {
                return z;
            }
            set
            {
                z = value;
            }
        }
    }

    public VectorData Data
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
    private VectorData data;

    public VectorReport(FrameSource data) : base(data, EpochSubtype.POSITIONXYZ)
    {
        try
        {
            VectorData data_ = new VectorData();

            // Read order is X, Y, then Z; each read advances the source, so the order here must
            // match the frame.
            data_.X = FrameAccessor.GetDoubleValue(data);
            data_.Y = FrameAccessor.GetDoubleValue(data);
            data_.Z = FrameAccessor.GetDoubleValue(data);
            // Assigned once all three reads succeed, so Data is never partly filled.
            Data = data_;

            SetTimestamp(data.Timestamp);

            Log.Instance<VectorReport>(this).DebugFormat("Ecef X: {0} Y: {1} Z: {2}", data_.X, data_.Y, data_.Z);

        }
        catch (Exception e)
        {
            // Logged rather than rethrown, so construction completes even when the frame is short.
            Log.Instance<VectorReport>(this).Error(e.Message, e);
        }
    }
}
