/*
 * Decodes a frame holding a header and a counted list of timed points into a TrackData record,
 * which the Track property exposes. The constructor first hands the frame and an identifier from
 * BitReader.bas(14) to the base class. It then reads the identifier, channel and point count,
 * skips one byte, and loops to read one TrackPoint per pass. Points collect in a list sized to the
 * count and reach TrackData wrapped in a ReadOnlyCollection. A failing read is logged and leaves
 * Track null with no timestamp set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;

/// <summary>
/// Decodes a track frame, made of a header followed by a counted list of timed points, into a
/// TrackData record.
/// </summary>
internal sealed class TrackMessage : FrameMessageBase
{
  private TrackData track;

  /// <summary>
  /// Gets packaged data information 
  /// </summary>
  public TrackData Track
  {
    get
    {
      return track;
    }
    private set
    {
      track = value;
    }
  }

  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="frame">the packaged frame data</param>
  public TrackMessage(ReceivedFrame frame) : base(frame, (FrameId)(ushort)BitReader.bas(14))
  {
    try
    {
      uint identifier = FrameAccessor.GetUInt32Value(frame);
      short channel = FrameAccessor.GetInt16Value(frame);
      // The count is a byte, so a frame can describe at most 255 points. The count itself is not
      // kept in TrackData.
      byte pointCount = FrameAccessor.GetValue(frame);
      // The byte is read and dropped to step past it before the first point. Without this read,
      // every point field would be taken one byte early.
      FrameAccessor.GetValue(frame);
      List<TrackData.TrackPoint> points = new List<TrackData.TrackPoint>(pointCount);

      // These are placeholders; each loop pass overwrites all seven before a point is built from
      // them.
      double latitude = BitReader.bav(0);
      double longitude = BitReader.bav(0);
      float elevation = BitReader.bau(0);
      byte hour = (byte)BitReader.bas(2);
      byte minute = (byte)BitReader.bas(2);
      byte second = (byte)BitReader.bas(2);
      byte quality = (byte)BitReader.bas(2);

      // The byte index starts at BitReader.bas(2), advances by BitReader.bas(3) and runs while it
      // stays below pointCount, so a count of 0 reads no points. If each read takes its type's
      // width, a pass reads 8 + 8 + 4 + 1 + 1 + 1 + 1 = 24 bytes.
      for (byte index = (byte)BitReader.bas(2); index < pointCount; index = (byte)(index + BitReader.bas(3)))
      {
        latitude = FrameAccessor.GetDoubleValue(frame);
        longitude = FrameAccessor.GetDoubleValue(frame);
        elevation = FrameAccessor.GetSingleValue(frame);
        hour = FrameAccessor.GetValue(frame);
        minute = FrameAccessor.GetValue(frame);
        second = FrameAccessor.GetValue(frame);
        quality = FrameAccessor.GetValue(frame);

        points.Add(new TrackData.TrackPoint(latitude, longitude, elevation, hour, minute, second, quality));
      }

      // Wrapping the list stops consumers of Points from adding or removing entries.
      TrackData trackInfo = new TrackData(identifier, channel, new ReadOnlyCollection<TrackData.TrackPoint>(points));

      Track = trackInfo;
      SetTimestamp(frame.Timestamp);
    }
    catch (Exception ex)
    {
      Log.Instance(this).Error(ex.Message, ex);
    }
  }

  public class TrackData
  {
    private uint identifier;
    private short channel;
    private ReadOnlyCollection<TrackPoint> points;

    public uint Identifier
    {
      get
      {
        return identifier;
      }

      private set
      {
        identifier = value;
      }
    }

    public short Channel
    {
      get
      {
        return channel;
      }

      private set
      {
        channel = value;
      }
    }

    public ReadOnlyCollection<TrackPoint> Points
    {
      get
      {
        return points;
      }

      private set
      {
        points = value;
      }
    }

    public TrackData(uint identifier, short channel, ReadOnlyCollection<TrackPoint> points)
    {
      Identifier = identifier;
      Channel = channel;
      Points = points;
    }

    /// <summary>
    /// The time of day is held as separate hour, minute and second bytes. There is no range check
    /// here, so they carry whatever the frame holds.
    /// </summary>
    public class TrackPoint
    {
      private double latitude;
      private double longitude;
      private float elevation;
      private byte hour;
      private byte minute;
      private byte second;
      private byte quality;

      public double Latitude
      {
        get { return latitude; }
        private set { latitude = value; }
      }

      public double Longitude
      {
        get { return longitude; }
        private set { longitude = value; }
      }

      public float Elevation
      {
        get { return elevation; }
        private set { elevation = value; }
      }

      public byte Hour
      {
        get { return hour; }
        private set { hour = value; }
      }

      public byte Minute
      {
        get { return minute; }
        private set { minute = value; }
      }

      public byte Second
      {
        get { return second; }
        private set { second = value; }
      }

      public byte Quality
      {
        get { return quality; }
        private set { quality = value; }
      }

      public TrackPoint(double latitude, double longitude, float elevation, byte hour, byte minute, byte second, byte quality)
      {
        Latitude = latitude;
        Longitude = longitude;
        Elevation = elevation;
        Hour = hour;
        Minute = minute;
        Second = second;
        Quality = quality;
      }
    }
  }

  /// <summary>
  /// The values are not contiguous: nothing between 0 and 4 is named, so casting 1, 2 or 3 to this
  /// type yields an unnamed TrackState.
  /// </summary>
  public enum TrackState : byte
  {
    Idle = 0,
    Sampling = 4,
    Tracking = 5,
    Locked = 6,
  }

  /// <summary>
  /// None and Cleared are both 0, so a zero value matches either name. Primary and Secondary are
  /// separate bits and can be combined into 3.
  /// </summary>
  [Flags]
  public enum TrackFlags : byte
  {
    None = 0,
    Cleared = 0,
    Primary = 1,
    Secondary = 2,
  }
}
