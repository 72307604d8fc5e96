/*
 * Parses an incoming frame with reply code ConstantTable.Get(119) into one of two body shapes. The
 * shape is chosen by the first byte read from the source. The constructor reads that byte and
 * picks a body type from its offset against ConstantTable.Get(160). It then reads the remaining
 * fields in order and stamps the frame's timestamp. Any failure during parsing is logged and
 * swallowed, so callers must check Body for null.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;

sealed class FrameMessage : FrameDataBase
{
    /// <summary>
    /// Null when the leading byte matches neither case or when parsing throws. It is set only
    /// inside the constructor.
    /// </summary>
    private FrameMessage.IFrameBody msg;
    public FrameMessage.IFrameBody Body
    {
        get
        {
            return msg;
        }
        private set
        {
            msg = value;
        }
    }

    public FrameMessage(IFrameSource frameData) : base(frameData, (ReplyCode)(ushort)ConstantTable.Get(119))
    {
        try
        {

            // Consumes the first byte from the source, so every later GetValue call reads the
            // bytes after it.
            byte id = FrameAccessor.GetValue(frameData);
            FrameMessage.FrameKind kind = (FrameMessage.FrameKind)id;
            // Offset 0 selects the extended layout and offset 1 the short one. Any other id leaves
            // Body null without raising an error.
            switch ((int)kind - ConstantTable.Get(160))
            {
                case 0:

                    // Object-initializer assignments run in textual order, so the fields are read
                    // from the source as Channel, Flags, Counter (four bytes via GetUInt32Value),
                    // then Checksum.
                    FrameMessage.ExtendedFrameBody extendedBody = new FrameMessage.ExtendedFrameBody()
                    {
                        Kind = id,
                        Channel = FrameAccessor.GetValue(frameData),
                        Flags = FrameAccessor.GetValue(frameData),
                        Counter = FrameAccessor.GetUInt32Value(frameData),
                        Checksum = FrameAccessor.GetValue(frameData)
                    };

                    this.Body = extendedBody;
                    break;
                case 1:

                    FrameMessage.ShortFrameBody shortBody = new FrameMessage.ShortFrameBody()
                    {
                        Tag = id,
                        Value = FrameAccessor.GetValue(frameData)
                    };

                    this.Body = shortBody;

                    break;
            }

            // Skipped if a read throws, so a failed parse leaves the timestamp unset.
            this.SetTimestamp(frameData.Timestamp);
        }
        catch (Exception _ex)
        {
            // Logs and swallows the exception, so the constructor still returns a partly filled
            // object.
            Log.Instance<FrameMessage>(this).Error((object)_ex.Message, _ex);
        }


    }


    #region Nested type: ShortFrameBody

    /// <summary>
    /// Tag holds the leading id byte and Value the single byte after it.
    /// </summary>
    public class ShortFrameBody : FrameMessage.IFrameBody
    {
        public byte Tag { get; set; }
        public byte Value { get; set; }
    }

    #endregion

    #region Nested type: FrameKind

    /// <summary>
    /// The switch above compares against ConstantTable.Get(160) rather than these names.
    /// </summary>
    public enum FrameKind : int
    {
        Request = 160,
        Reply = 161,
        Notify = 162
    }

    #endregion

    #region Nested type: SlotIndex

    public enum SlotIndex : int
    {
        First = 0,
        Second = 1,
        Third = 2,
        Fourth = 3,
        Fifth = 4,
        Sixth = 5,
        Seventh = 6,
        Eighth = 7,
        Ninth = 8,
        Tenth = 9
    }

    #endregion

    #region Nested type: IFrameBody

    /// <summary>
    /// Lets callers read the leading id byte without knowing which body type they hold.
    /// </summary>
    public interface IFrameBody
    {
        byte Tag { get; }

    }

    #endregion

    #region Nested type: ExtendedFrameBody

    public class ExtendedFrameBody : FrameMessage.IFrameBody
    {
        #region Nested type: ExtendedFrameKind

        public enum ExtendedFrameKind : int
        {
            Ready = 13,
            Busy = 15
        }

        #endregion

        public byte Kind { get; set; }
        public byte Channel { get; set; }
        public byte Flags { get; set; }
        public uint Counter { get; set; }
        public byte Checksum { get; set; }

        /// <summary>
        /// Explicit implementation: seen through IFrameBody, Tag returns Kind, the same leading
        /// byte.
        /// </summary>
        byte FrameMessage.IFrameBody.Tag
        {
            get { return Kind; }
        }
    }

    #endregion
}
