/*
 * Decodes a frame holding a kind byte followed by latitude and longitude into a PointData
 * snapshot. The constructor reads the three fields in order from the FrameSource, publishes them
 * through Data and then sets the timestamp. Failures are logged and swallowed, leaving Data at its
 * default.
 */
using System;

using Brimeto.GalneNix.Core;

using Brimeto.GalneNix.Core.Framing;

internal sealed class PointReport : TypedReceivedMessage
{
    public struct PointData
    {
        private byte kind;
        private double latitude;
        private double longitude;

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
        public double Latitude
        {
            get
            {
                return latitude;
            }
            set
            {
                latitude = value;
            }
        }
        public double Longitude
        {
            get
            {
                return longitude;
            }
            set
            {
                longitude = value;
            }
        }
    }

    public PointData Data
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
    private PointData data;

    public PointReport(FrameSource data) : base(data, EpochSubtype.POSITIONLLH)
    {
        try
        {
            PointData data_ = new PointData();

            // The kind byte precedes the two coordinates, so it must be read first to keep the
            // later reads aligned.
            data_.Kind = FrameAccessor.GetValue(data);
            data_.Latitude = FrameAccessor.GetDoubleValue(data);
            data_.Longitude = FrameAccessor.GetDoubleValue(data);
            // Data is assigned only after all three fields decode, so a partial read never reaches
            // it.
            Data = data_;

            // Set only once the fields have been read successfully.
            SetTimestamp(data.Timestamp);

            Log.Instance<PointReport>(this).DebugFormat("Datum: {0} Lat: {1} Long: {2} Height: {3}", data_.Latitude, data_.Longitude);

        }
        catch (Exception e)
        {
            // Logged rather than rethrown; a failed frame still yields an object, with zero Kind,
            // Latitude and Longitude.
            Log.Instance<PointReport>(this).Error(e.Message, e);
        }
    }
}
