/*
 * Turns one reply frame into a typed response object. The constructor reads a single code byte,
 * then hands the same frame source to the matching reader, which continues reading from where the
 * code byte ended and fills one of four response classes. Each reader logs its own exception and
 * returns null, while the constructor logs any failure in reading the code byte, so construction
 * never throws from inside the try block. All four classes report their kind through
 * IResponse.Code, which reads the same stored field as their public Code property.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;
using Brimeto.GalneNix.Device.Framework.Frame;

/// <summary>
/// Decodes a receiver reply: the first byte selects the short, long, text or named-text layout.
/// </summary>
internal sealed class ResponseHandler : FrameDataBase
{
    /// <summary>
    /// Null after construction when the code byte is unknown, a reader failed or reading the code
    /// byte threw.
    /// </summary>
    private IResponse response;

    public IResponse Response
    {
        get { return response; }
        // Only this class can assign Response, so its value is fixed once the constructor
        // finishes.
        private set { response = value; }
    }

    /// <summary>
    /// Build the response from a Frame
    /// </summary>
    /// <param name="i">A Frame</param>
    public ResponseHandler(IFrameSource i)
        : base(i, (ReplyCode)(ushort)ConstantTable.Get(173))
    {
        // Everything here sits in one try block, so an exception while reading the code byte
        // leaves Response null.
        try
        {
            // An unknown code matches no case, so Response stays null and no timestamp is set.
            ResponseCode code = (ResponseCode)FrameAccessor.GetValue(i);
            // The byte is cast to ResponseCode without a range check. For example, a code byte of
            // 2 matches no case and leaves Response null.
            switch (code)
            {
                case ResponseCode.Short:
                    Response = ReadShortResponse(i);
                    break;
                case ResponseCode.Long:
                    Response = ReadLongResponse(i);
                    break;
                case ResponseCode.Text:
                    Response = ReadTextResponse(i);
                    break;
                case ResponseCode.NamedText:
                    Response = ReadNamedTextResponse(i);
                    break;
            }
            // The timestamp is set only when a reader succeeded, because each reader returns null
            // after logging its own exception.
            if (Response != null)
            {
                SetTimestamp(i.Timestamp);
            }
        }
        catch (Exception e)
        {
            // The exception is logged and not rethrown, so the caller still gets an object whose
            // Response may be null.
            Log.Instance<ResponseHandler>(this).Error(e.Message, e);
        }
    }

    /// <summary>
    /// Short layout is status, flags, a 32-bit address and a 16-bit length, read in that order.
    /// Reordering these reads would shift every later field.
    /// </summary>
    private IResponse ReadShortResponse(IFrameSource frame)
    {
        try
        {
            ShortResponse result = new ShortResponse();
            // Counting from the code byte at offset 0, status sits at 1, flags at 2, address at 3
            // to 6 and length at 7 to 8, so a short reply spans 9 bytes.
            result.Code = ResponseCode.Short;
            result.Status = FrameAccessor.GetValue(frame);
            result.Flags = FrameAccessor.GetValue(frame);
            result.Address = FrameAccessor.GetUInt32Value(frame);
            result.Length = FrameAccessor.GetUInt16Value(frame);
            return result;
        }
        catch (Exception e)
        {
            Log.Instance<ResponseHandler>(this).Error(e.Message, e);
        }
        // Reached only after a logged exception, so any fields read before the failure are dropped
        // with the partial object.
        return null;
    }

    /// <summary>
    /// Long layout is four single bytes, a 32-bit serial, two 16-bit values and a trailing checksum
    /// byte, read in sequence from the frame.
    /// </summary>
    private IResponse ReadLongResponse(IFrameSource frame)
    {
        try
        {
            LongResponse result = new LongResponse();
            // Without this assignment Code would hold 0, which is not a member of ResponseCode.
            result.Code = ResponseCode.Long;
            result.Status = FrameAccessor.GetValue(frame);
            result.Mode = FrameAccessor.GetValue(frame);
            result.Channel = FrameAccessor.GetValue(frame);
            result.Sequence = FrameAccessor.GetValue(frame);
            // Counting from the code byte at offset 0, the four single bytes fill 1 to 4, serial 5
            // to 8, timeout 9 to 10, interval 11 to 12 and checksum 13, so a long reply spans 14
            // bytes.
            result.Serial = FrameAccessor.GetUInt32Value(frame);
            result.Timeout = FrameAccessor.GetUInt16Value(frame);
            result.Interval = FrameAccessor.GetUInt16Value(frame);
            result.Checksum = FrameAccessor.GetValue(frame);
            return result;
        }
        catch (Exception e)
        {
            Log.Instance<ResponseHandler>(this).Error(e.Message, e);
        }
        return null;
    }

    /// <summary>
    /// Takes the rest of the payload as one string. For example, a 12-byte payload gives an 11-byte
    /// text after the code byte.
    /// </summary>
    private IResponse ReadTextResponse(IFrameSource frame)
    {
        try
        {
            TextResponse result = new TextResponse();
            result.Code = ResponseCode.Text;
            // The string length excludes the code byte, which has already been read from the
            // frame.
            result.Text = FrameAccessor.GetStringValue(frame, frame.PayloadLength - 1);
            return result;
        }
        catch (Exception e)
        {
            Log.Instance<ResponseHandler>(this).Error(e.Message, e);
        }
        return null;
    }

    /// <summary>
    /// Reads the same span as ReadTextResponse, so the two layouts differ only in the class and
    /// property that receive the string.
    /// </summary>
    private IResponse ReadNamedTextResponse(IFrameSource frame)
    {
        try
        {
            NamedTextResponse result = new NamedTextResponse();
            result.Code = ResponseCode.NamedText;
            result.Name = FrameAccessor.GetStringValue(frame, frame.PayloadLength - 1);
            return result;
        }
        catch (Exception e)
        {
            Log.Instance<ResponseHandler>(this).Error(e.Message, e);
        }
        return null;
    }

    /// <summary>
    /// Each value is a possible code byte. The enum is byte-based, so the first byte of the frame
    /// converts to it directly, and any byte outside these four values has no reader.
    /// </summary>
    public enum ResponseCode : byte
    {
        Short = 1,
        Long = 5,
        Text = 49,
        NamedText = 50
    }

    /// <summary>
    /// Code exposes the reply kind. Each class implements it explicitly from its own stored code
    /// field, which the reader sets.
    /// </summary>
    public interface IResponse
    {
        ResponseCode Code { get; }
    }

    /// <summary>
    /// Holds the short layout, filled by ReadShortResponse in the same order as its fields are
    /// declared here.
    /// </summary>
    public class ShortResponse : IResponse
    {
        private ResponseCode code;
        private byte status;
        private byte flags;
        private uint address;
        private ushort length;

        /// <summary>
        /// The reader sets this field, and IResponse.Code reports it. A ShortResponse built
        /// elsewhere without it reports the default code.
        /// </summary>
        public ResponseCode Code
        {
            get { return code; }
            set { code = value; }
        }

        /// <summary>
        /// Read-only through the interface, but it returns the same field as the public Code, so
        /// both views always agree.
        /// </summary>
        ResponseCode IResponse.Code
        {
            get { return code; }
        }

        public byte Status
        {
            get { return status; }
            set { status = value; }
        }

        public byte Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        public uint Address
        {
            get { return address; }
            set { address = value; }
        }

        public ushort Length
        {
            get { return length; }
            set { length = value; }
        }

        /// <summary>
        /// These values are int-based while Status is stored as a byte, so comparing the two needs
        /// a cast.
        /// </summary>
        public enum ShortResponseCode : int
        {
            Empty = 0,
            Ready = 1,
            Pending = 2,
            Active = 3,
            Closed = 4,
            Aborted = 5,
            Expired = 8,
            Locked = 9,
            Reset = 10,
            Faulted = 11
        }
    }

    /// <summary>
    /// Holds the long layout. Its fields are declared in the order ReadLongResponse reads them.
    /// </summary>
    public class LongResponse : IResponse
    {
        private ResponseCode code;
        private byte status;
        private byte mode;
        private byte channel;
        private byte sequence;
        private uint serial;
        private ushort timeout;
        private ushort interval;
        private byte checksum;

        /// <summary>
        /// Publicly settable, so a LongResponse built outside ReadLongResponse reports whatever
        /// code it was given, or 0 if none.
        /// </summary>
        public ResponseCode Code
        {
            get { return code; }
            set { code = value; }
        }

        ResponseCode IResponse.Code
        {
            get { return code; }
        }

        public byte Status
        {
            get { return status; }
            set { status = value; }
        }

        public byte Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        public byte Channel
        {
            get { return channel; }
            set { channel = value; }
        }

        public byte Sequence
        {
            get { return sequence; }
            set { sequence = value; }
        }

        public uint Serial
        {
            get { return serial; }
            set { serial = value; }
        }

        public ushort Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        public ushort Interval
        {
            get { return interval; }
            set { interval = value; }
        }

        public byte Checksum
        {
            get { return checksum; }
            set { checksum = value; }
        }

        public enum LongResponseState : int
        {
            Idle = 0,
            Connecting = 1,
            Connected = 2,
            Syncing = 3,
            Synced = 4,
            Suspended = 5,
            Resuming = 6,
            Failed = 7
        }

        public enum LongResponseCommand : byte
        {
            Op2 = 2,
            Op3 = 3,
            Op5 = 5,
            Op9 = 9,
            Op10 = 10,
            Op11 = 11,
            Op12 = 12,
            Op14 = 14,
            Op24 = 24,
            Op25 = 25,
            Op26 = 26,
            Op54 = 54,
            Op59 = 59,
            Op60 = 60,
            Op61 = 61,
            Op62 = 62,
            Op63 = 63,
            Op100 = 100,
            Op110 = 110
        }
    }

    /// <summary>
    /// Carries only the code and the string read from the remaining payload.
    /// </summary>
    public class TextResponse : IResponse
    {
        private ResponseCode code;
        private string text;

        public ResponseCode Code
        {
            get { return code; }
            set { code = value; }
        }

        ResponseCode IResponse.Code
        {
            get { return code; }
        }

        /// <summary>
        /// Holds the string read from the remaining payload, whose length is one byte less than the
        /// payload length.
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
    }

    /// <summary>
    /// Same shape as TextResponse. Only the class and the property name tell a named-text reply
    /// apart from a plain text reply.
    /// </summary>
    public class NamedTextResponse : IResponse
    {
        private ResponseCode code;
        private string name;

        public ResponseCode Code
        {
            get { return code; }
            set { code = value; }
        }

        ResponseCode IResponse.Code
        {
            get { return code; }
        }

        /// <summary>
        /// Set by ReadNamedTextResponse from the same payload span that ReadTextResponse stores in
        /// Text.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}
