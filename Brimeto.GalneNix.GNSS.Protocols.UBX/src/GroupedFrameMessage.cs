/*
 * Decodes a frame made of a header and a counted run of fixed-layout items into a GroupData
 * record, which the Group property exposes. The constructor reads the header fields through
 * FrameAccessor, one value per call in frame order, and skips a 16-bit field. It then loops
 * against the item count read from the header, building one GroupItem per pass. Items go into a
 * list sized to that count and are handed to GroupData wrapped in a ReadOnlyCollection. If any
 * read throws, the error is logged, Group stays null and no timestamp is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;

/// <summary>
/// Decodes a grouped-readings frame into a GroupData record that holds a header and a list of
/// per-channel items.
/// </summary>
internal sealed class GroupedFrameMessage : FrameMessageBase
{
  private GroupData group;

  /// <summary>
  /// Gets packaged data information 
  /// </summary>
  public GroupData Group
  {
    get
    {
      return group;
    }
    private set
    {
      group = value;
    }
  }

  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="frame">the packaged frame data</param>
  public GroupedFrameMessage(ReceivedFrame frame) : base(frame, (FrameId)(ushort)BitReader.bas(11))
  {
    try
    {
      uint tag = FrameAccessor.GetUInt32Value(frame);
      int epoch = FrameAccessor.GetInt32Value(frame);
      short major = FrameAccessor.GetInt16Value(frame);
      short minor = FrameAccessor.GetInt16Value(frame);
      // The count is a byte, so a frame can describe at most 255 items. The count itself is not
      // stored in GroupData; only the items read under it are kept.
      byte itemCount = FrameAccessor.GetValue(frame);
      byte flags = FrameAccessor.GetValue(frame);
      // The value is read and discarded so that the next read starts at the first item. Dropping
      // this line would misalign every item field that follows.
      FrameAccessor.GetUInt16Value(frame);
      // The capacity is set to the count, so adding the items does not make the list grow again.
      List<GroupData.GroupItem> items = new List<GroupData.GroupItem>(itemCount);

      // These are starting values only; each loop pass overwrites all five before they are used to
      // build an item.
      byte channel = (byte)BitReader.bas(2);
      byte slot = (byte)BitReader.bas(2);
      ushort code = (ushort)BitReader.bas(2);
      float itemValue = BitReader.bau(0);
      float weight = BitReader.bau(0);

      // The byte index starts at BitReader.bas(2), advances by BitReader.bas(3) and runs while it
      // stays below itemCount. With itemCount of 0 the body never runs, because a byte is never
      // below 0. Each pass reads one item's five fields in frame order; if each read takes its
      // type's width, an item is 1 + 1 + 2 + 4 + 4 = 12 bytes.
      for (byte index = (byte)BitReader.bas(2); index < itemCount; index = (byte)(index + BitReader.bas(3)))
      {
        channel = FrameAccessor.GetValue(frame);
        slot = FrameAccessor.GetValue(frame);
        code = FrameAccessor.GetUInt16Value(frame);
        itemValue = FrameAccessor.GetSingleValue(frame);
        weight = FrameAccessor.GetSingleValue(frame);

        items.Add(new GroupData.GroupItem(channel, slot, code, itemValue, weight));
      }

      // Flags are read after the count in the frame but passed here without it. The
      // ReadOnlyCollection wrapper stops consumers of Items from adding or removing entries.
      GroupData groupInfo = new GroupData(tag, epoch, major, minor, flags, new ReadOnlyCollection<GroupData.GroupItem>(items));

      Group = groupInfo;
      SetTimestamp(frame.Timestamp);
    }
    catch (Exception ex)
    {
      Log.Instance(this).Error(ex.Message, ex);
    }
  }

  /// <summary>
  /// Holds the header values and items of one group. The setters are private, so the values are
  /// fixed after construction.
  /// </summary>
  public class GroupData
  {
    private uint tag;
    private int epoch;
    private short major;
    private short minor;
    private byte flags;
    private ReadOnlyCollection<GroupItem> items;

    public uint Tag
    {
      get
      {
        return tag;
      }

      private set
      {
        tag = value;
      }
    }

    public int Epoch
    {
      get
      {
        return epoch;
      }

      private set
      {
        epoch = value;
      }
    }

    public short Major
    {
      get
      {
        return major;
      }

      private set
      {
        major = value;
      }
    }

    public short Minor
    {
      get
      {
        return minor;
      }

      private set
      {
        minor = value;
      }
    }

    public byte Flags
    {
      get
      {
        return flags;
      }

      private set
      {
        flags = value;
      }
    }

    public ReadOnlyCollection<GroupItem> Items
    {
      get
      {
        return items;
      }

      private set
      {
        items = value;
      }
    }

    public GroupData(uint tag, int epoch, short major, short minor, byte flags, ReadOnlyCollection<GroupItem> items)
    {
      Tag = tag;
      Epoch = epoch;
      Major = major;
      Minor = minor;
      Flags = flags;
      Items = items;
    }

    /// <summary>
    /// One item holds a channel, a slot, a code and two floats, filled in the same order in which
    /// the loop reads them.
    /// </summary>
    public class GroupItem
    {
      private byte channel;
      private byte slot;
      private ushort code;
      private float itemValue;
      private float weight;

      public byte Channel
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

      public byte Slot
      {
        get
        {
          return slot;
        }

        private set
        {
          slot = value;
        }
      }

      public ushort Code
      {
        get
        {
          return code;
        }

        private set
        {
          code = value;
        }
      }

      public float Value
      {
        get { return itemValue; }
        private set { itemValue = value; }
      }

      public float Weight
      {
        get { return weight; }
        private set { weight = value; }
      }

      public GroupItem(byte channel, byte slot, ushort code, float itemValue, float weight)
      {
        Channel = channel;
        Slot = slot;
        Code = code;
        Value = itemValue;
        Weight = weight;
      }
    }
  }

  public enum GroupKind : byte
  {
    Unspecified = 0,
    Extended = 16,
  }

  /// <summary>
  /// Each value carries two names: Disabled and None are both 0, and Enabled and Differential are
  /// both 1. Turning a value back into a name can therefore give either one.
  /// </summary>
  public enum GroupMode : byte
  {
    Disabled = 0,
    Enabled = 1,
    // The names the epoch factory reads for the same values.
    None = 0,
    Differential = 1,
  }
}
