/*
 * Reads seven 32-bit fields from a received frame, three unsigned and four signed, and stores them
 * in a nested PositionFix record, which the Position property exposes. The base class receives the
 * frame and an identifier from BitReader.bas(13). The fields are then read one per FrameAccessor
 * call, in frame order. Position and the timestamp are set only after every read succeeds; a
 * failure is logged and leaves Position null.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;

/// <summary>
/// Decodes a fixed-layout position fix into a PositionFix record.
/// </summary>
internal sealed class PositionMessage : FrameMessageBase
{
  private PositionFix position;

  /// <summary>
  /// Gets the packaged position data information 
  /// </summary>
  public PositionFix Position
  {
    get
    {
      return position;
    }

    private set
    {
      position = value;
    }
  }

  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="frame">the packaged frame data</param>
  public PositionMessage(ReceivedFrame frame) : base(frame, (FrameId)(ushort)BitReader.bas(13))
  {
    try
    {
      // Each call yields the next field, so these lines fix the frame layout. If each read takes
      // its type's width, that layout is seven 4-byte values, 28 bytes in all.
      uint sequence = FrameAccessor.GetUInt32Value(frame);
      int latitude = FrameAccessor.GetInt32Value(frame);
      int longitude = FrameAccessor.GetInt32Value(frame);
      int altitude = FrameAccessor.GetInt32Value(frame);
      int heading = FrameAccessor.GetInt32Value(frame);
      uint status = FrameAccessor.GetUInt32Value(frame);
      uint quality = FrameAccessor.GetUInt32Value(frame);

      PositionFix positionInfo = new PositionFix(sequence, latitude, longitude, altitude, heading, status, quality);
      Position = positionInfo;
      // Skipped when a read throws, so a failed decode leaves both Position and the timestamp
      // unset.
      SetTimestamp(frame.Timestamp);
    }
    catch (Exception ex)
    {
      // The exception does not leave the constructor, so callers must check Position for null.
      Log.Instance(this).Error(ex.Message, ex);
    }
  }

  /// <summary>
  /// Holds the raw integers exactly as read; no scaling or unit conversion happens here. The
  /// setters are private, so the fix cannot change after construction.
  /// </summary>
  public class PositionFix
  {
    private uint sequence;
    private int latitude;
    private int longitude;
    private int altitude;
    private int heading;
    private uint status;
    private uint quality;

    public uint Sequence
    {
      get
      {
        return sequence;
      }
      private set
      {
        sequence = value;
      }
    }

    public int Latitude
    {
      get
      {
        return latitude;
      }
      private set
      {
        latitude = value;
      }
    }

    public int Longitude
    {
      get
      {
        return longitude;
      }
      private set
      {
        longitude = value;
      }
    }

    public int Altitude
    {
      get
      {
        return altitude;
      }
      private set
      {
        altitude = value;
      }
    }

    public int Heading
    {
      get
      {
        return heading;
      }
      private set
      {
        heading = value;
      }
    }

    public uint Status
    {
      get
      {
        return status;
      }
      private set
      {
        status = value;
      }
    }

    public uint Quality
    {
      get
      {
        return quality;
      }
      private set
      {
        quality = value;
      }
    }

    public PositionFix(uint sequence, int latitude, int longitude, int altitude, int heading, uint status, uint quality)
    {
      Sequence = sequence;
      Latitude = latitude;
      Longitude = longitude;
      Altitude = altitude;
      Heading = heading;
      Status = status;
      Quality = quality;
    }
  }
}
