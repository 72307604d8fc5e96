/*
 * Reads eight unsigned counter fields from a received frame in a fixed order and packs them into a
 * nested CountersData record, which the Counters property exposes. The constructor passes the
 * frame and a frame identifier taken from BitReader.bas(12) to the base class. It then pulls one
 * 32-bit value and seven 16-bit values through FrameAccessor. The record is published, and the
 * frame timestamp copied, only after every read succeeds. A failing read is logged and leaves
 * Counters null.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;

/// <summary>
/// Decodes a fixed-size frame of eight counter fields into a CountersData record.
/// </summary>
internal sealed class CountersMessage : FrameMessageBase
{
  /// <summary>
  /// Stays null until the constructor has finished every read.
  /// </summary>
  private CountersData counters;

  /// <summary>
  /// Gets packaged data information 
  /// </summary>
  public CountersData Counters
  {
    get
    {
      return counters;
    }
    private set
    {
      counters = value;
    }
  }

  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="frame">the packaged frame data</param>
  public CountersMessage(ReceivedFrame frame) : base(frame, (FrameId)(ushort)BitReader.bas(12))
  {
    try
    {
      // Each FrameAccessor call on the same frame yields the next field, so the order of these
      // eight reads is the order of the fields in the frame. If each read takes its type's width,
      // the fields span 4 + 7 × 2 = 18 bytes.
      uint serial = FrameAccessor.GetUInt32Value(frame);
      ushort gain = FrameAccessor.GetUInt16Value(frame);
      ushort offset = FrameAccessor.GetUInt16Value(frame);
      ushort scale = FrameAccessor.GetUInt16Value(frame);
      ushort bias = FrameAccessor.GetUInt16Value(frame);
      ushort limit = FrameAccessor.GetUInt16Value(frame);
      ushort delay = FrameAccessor.GetUInt16Value(frame);
      ushort window = FrameAccessor.GetUInt16Value(frame);

      CountersData countersInfo = new CountersData(serial, gain, offset, scale, bias, limit, delay, window);

      Counters = countersInfo;
      // Reached only after Counters is set, so when a read throws, both the data and the timestamp
      // stay unset.
      SetTimestamp(frame.Timestamp);
    }
    catch (Exception ex)
    {
      // The exception is logged and not rethrown, so callers still get a constructed message and
      // must check Counters for null.
      Log.Instance(this).Error(ex.Message, ex);
    }
  }

  /// <summary>
  /// Holds the eight values as read, with no scaling. The setters are private, so the values cannot
  /// change from outside after construction.
  /// </summary>
  public class CountersData
  {
    private uint serial;
    private ushort gain;
    private ushort offset;
    private ushort scale;
    private ushort bias;
    private ushort limit;
    private ushort delay;
    private ushort window;

    public uint Serial
    {
      get
      {
        return serial;
      }
      private set
      {
        serial = value;
      }
    }

    public ushort Gain
    {
      get
      {
        return gain;
      }
      private set
      {
        gain = value;
      }
    }

    public ushort Offset
    {
      get
      {
        return offset;
      }
      private set
      {
        offset = value;
      }
    }

    public ushort Scale
    {
      get
      {
        return scale;
      }
      private set
      {
        scale = value;
      }
    }

    public ushort Bias
    {
      get
      {
        return bias;
      }
      private set
      {
        bias = value;
      }
    }

    public ushort Limit
    {
      get
      {
        return limit;
      }
      private set
      {
        limit = value;
      }
    }

    public ushort Delay
    {
      get
      {
        return delay;
      }
      private set
      {
        delay = value;
      }
    }

    public ushort Window
    {
      get
      {
        return window;
      }
      private set
      {
        window = value;
      }
    }

    public CountersData(uint serial, ushort gain, ushort offset, ushort scale, ushort bias, ushort limit, ushort delay, ushort window)
    {
      Serial = serial;
      Gain = gain;
      Offset = offset;
      Scale = scale;
      Bias = bias;
      Limit = limit;
      Delay = delay;
      Window = window;
    }
  }
}
