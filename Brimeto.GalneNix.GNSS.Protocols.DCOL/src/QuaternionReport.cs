/*
 * Decodes a frame of four components, W, X, Y and Z in that order, into a QuaternionData snapshot.
 * The constructor reads each component from the FrameSource, publishes the struct through Data and
 * sets the timestamp. It then writes a debug line. Exceptions are logged and swallowed, leaving
 * every component at zero.
 */
using System;

using Brimeto.GalneNix.Core;

using Brimeto.GalneNix.Core.Framing;

internal sealed class QuaternionReport : TypedReceivedMessage
{
    /// <summary>
    /// Value type; each read of QuaternionReport.Data yields a separate copy.
    /// </summary>
    public struct QuaternionData
    {
        private double w;
        private double x;
        private double y;
        private double z;

        public double W
        {
            get
            {
                return w;
            }
            set
            {
                w = value;
            }
        }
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

    public QuaternionData Data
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
    private QuaternionData data;

    public QuaternionReport(FrameSource data) : base(data, EpochSubtype.QUATERNION)
    {
        try
        {
            QuaternionData data_ = new QuaternionData();

            // The components are read with GetSingleValue and stored as doubles, with W first and
            // Z last, so reordering these lines would swap components.
            data_.W = FrameAccessor.GetSingleValue(data);
            data_.X = FrameAccessor.GetSingleValue(data);
            data_.Y = FrameAccessor.GetSingleValue(data);
            data_.Z = FrameAccessor.GetSingleValue(data);
            // Assigned in one step after all four reads, so Data is either fully decoded or left
            // at its default.
            Data = data_;

            // Not reached when a read throws.
            SetTimestamp(data.Timestamp);

            Log.Instance<QuaternionReport>(this).DebugFormat(StringTable.GetString2(29599), data_.W);

        }
        catch (Exception e)
        {
            // Logs and continues; construction does not fail on a bad frame.
            Log.Instance<QuaternionReport>(this).Error(e.Message, e);
        }
    }
}
