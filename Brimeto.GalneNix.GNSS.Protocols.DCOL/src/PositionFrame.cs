/*
 * Decodes a position message from a frame reader into a PositionData value: a one-byte source,
 * then latitude, longitude and height, read in that order. It then stamps the frame with the
 * reader's timestamp, and it logs read errors rather than throwing them.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;

#region PositionFrame

internal sealed class PositionFrame : TypedReceivedMessage
{
    public struct PositionData
    {
        byte source;
        double latitude;
        double longitude;
        double height;

        public byte Source
        {
            get { return source; }
            set { source = value; }
        }

        public double Latitude
        {
            get { return latitude; }
            set { latitude = value; }
        }

        public double Longitude
        {
            get { return longitude; }
            set { longitude = value; }
        }

        public double Height
        {
            get { return height; }
            set { height = value; }
        }
    }

    public PositionFrame(FrameSource reader)
        : base(reader, (EpochSubtype)ConstantTable.Get(11))
    {
        try
        {
            // The fields are read one after another from the reader, so this order is the wire
            // layout, and reordering the calls would shift every later value.
            PositionData data = new PositionData();
            data.Source = FrameAccessor.GetValue(reader);
            data.Latitude = FrameAccessor.GetSingleValue(reader);
            data.Longitude = FrameAccessor.GetSingleValue(reader);
            data.Height = FrameAccessor.GetSingleValue(reader);
            Position = data;

            // This is reached only when all four reads succeed, so a failed decode leaves Position
            // at its default and gets no timestamp from the reader.
            SetTimestamp(((IPublishable)reader).Timestamp);
            Log.Instance<PositionFrame>(this).DebugFormat(StringTable.GetString2(28822), data.Latitude, data.Height);
        }
        catch (Exception ex)
        {
            Log.Instance<PositionFrame>(this).Error(ex.Message, ex);
        }
    }

    /// <summary>
    /// Received position data
    /// </summary>
    public PositionData Position { get; private set; }
}
#endregion
