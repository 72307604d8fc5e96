/*
 * Decodes one received frame into a typed payload chosen by its leading message-type byte. The
 * constructor reads that byte and passes the frame to one of three private parsers. Type 91 gives
 * a CollectionFrame read in sequence, and type 92 gives an IndexedFrame read at fixed offsets past
 * the payload start. Any type below 91 gives an ExtendedFrame read in sequence, and types 93 to
 * 255 give no payload. All parsers share the frame's read cursor with the constructor, and errors
 * in the constructor body and in each parser are logged rather than rethrown, so Payload may end
 * up null or partly filled.
 */
using System;
using System.Collections.ObjectModel;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;

/// <summary>
/// Parses a frame into one of three payload layouts selected by the message type byte.
/// </summary>
internal sealed class FrameParser2 : FrameDataBase
{
    #region Private Enum
    /// <summary>
    /// Sentinel Kind
    /// </summary>
    private enum SentinelKind : int
    {
        Zero = 0,
        Sentinel = -256
    }
    #endregion

    #region Public Enum
    /// <summary>
    /// Message Type
    /// </summary>
    public enum FrameKindCode : int
    {
        /// <summary>
        /// Unspecified names 0, yet a type byte of 0 gets no special handling: the constructor's
        /// default branch sends it to the extended layout like every other value below 91.
        /// </summary>
        Unspecified = 0,
        Compact = 91,
        /// <summary>
        /// Kind 92 selects the IndexedFrame layout, not ExtendedFrame; ExtendedFrame itself reports
        /// kind 1, which has no named member here.
        /// </summary>
        Extended = 92
    }

    /// <summary>
    /// Parse Mode
    /// </summary>
    public enum ParseMode : int
    {
        Idle = 0,
        Active = 1
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// Message Data
    /// </summary>
    public IParsedFrame Payload { get; private set; }
    #endregion

    #region Constructor
    /// <summary>
    /// Initializes a new instance of the <see cref="FrameParser2"/> class.
    /// </summary>
    /// <param name="frame">The Frame.</param>
    public FrameParser2(IFrameSource frame) : base(frame, (ReplyCode)(ushort)ConstantTable.Get(75))
    {
        // Reading the type byte and dispatching both run inside this try, so a failure here is
        // logged and leaves Payload null and the timestamp unset.
        try
        {
            // The initial 1 is never read afterwards: an out argument must be assigned by the
            // callee, and if the call throws, control goes to the catch and skips the switch.
            byte messageType = 1;
            // The sequential parsers continue from wherever this read leaves the cursor, so
            // nothing else may read from the frame between here and the dispatch.
            FrameAccessor.GetValue(frame, out messageType);

            IParsedFrame parsedFrame = null;

            // Each message type has a different data format
            switch ((FrameKindCode)messageType)
            {
                // Gives the same result as the default branch would for 1, since every value below
                // 91 goes to the extended parser.
                case (FrameKindCode)1:
                    parsedFrame = ParseExtendedFrame(frame, messageType);
                    break;
                case FrameKindCode.Compact:
                    parsedFrame = ParseCollectionFrame(frame);
                    break;
                // Kind Extended (92) maps to the indexed parser, not to ParseExtendedFrame.
                case FrameKindCode.Extended:
                    parsedFrame = ParseIndexedFrame(frame);
                    break;
                default:
                    // Example: type 40 is parsed as an ExtendedFrame with Field01 = 40, while type
                    // 93 matches no branch and leaves parsedFrame null.
                    if (messageType < (int)FrameKindCode.Compact)
                    {
                        parsedFrame = ParseExtendedFrame(frame, messageType);
                    }
                    break;
            }

            // A partly filled frame from a parser that hit an error is non-null and is still
            // assigned here; only an unsupported type, or a failure before the object was created,
            // skips this block.
            if (parsedFrame != null)
            {
                this.Payload = parsedFrame;
                // The timestamp is copied only when a payload is stored, so frames without a
                // payload keep whatever timestamp the base constructor set.
                this.SetTimestamp(frame.Timestamp);
            }
        }
        catch (Exception exception)
        {
            Log.Instance<FrameParser2>(this).Error(exception.Message, exception);
        }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Parses the extended frame.
    /// </summary>
    /// <param name="frame">The Frame.</param>
    /// <param name="messageType">Message Type</param>
    private IParsedFrame ParseExtendedFrame(IFrameSource frame, byte messageType)
    {
        // Once created, this object is returned even if a later read throws; the fields after the
        // failing read keep their default of 0.
        ExtendedFrame extendedFrame = null;

        try
        {
            extendedFrame = new ExtendedFrame();
            // Field01 is not read here: it receives the type byte the constructor already
            // consumed, so the cursor must already be past that byte.
            extendedFrame.Field01 = messageType;
            // Keep these reads in order, since each one advances the shared cursor. By their
            // property types, Field02 through Field44 span 50 bytes: 1 + 2·2 + 21 + 4 + 4 + 2 + 12
            // + 2.
            extendedFrame.Field02 = FrameAccessor.GetValue(frame);
            extendedFrame.Field03 = FrameAccessor.GetUInt16Value(frame);
            extendedFrame.Field04 = FrameAccessor.GetUInt16Value(frame);
            extendedFrame.Field05 = FrameAccessor.GetValue(frame);
            extendedFrame.Field06 = FrameAccessor.GetValue(frame);
            extendedFrame.Field07 = FrameAccessor.GetValue(frame);
            extendedFrame.Field08 = FrameAccessor.GetValue(frame);
            extendedFrame.Field09 = FrameAccessor.GetValue(frame);
            extendedFrame.Field10 = FrameAccessor.GetValue(frame);
            extendedFrame.Field11 = FrameAccessor.GetValue(frame);
            extendedFrame.Field12 = FrameAccessor.GetValue(frame);
            extendedFrame.Field13 = FrameAccessor.GetValue(frame);
            extendedFrame.Field14 = FrameAccessor.GetValue(frame);
            extendedFrame.Field15 = FrameAccessor.GetValue(frame);
            extendedFrame.Field16 = FrameAccessor.GetValue(frame);
            extendedFrame.Field17 = FrameAccessor.GetValue(frame);
            extendedFrame.Field18 = FrameAccessor.GetValue(frame);
            extendedFrame.Field19 = FrameAccessor.GetValue(frame);
            extendedFrame.Field20 = FrameAccessor.GetValue(frame);
            extendedFrame.Field21 = FrameAccessor.GetValue(frame);
            extendedFrame.Field22 = FrameAccessor.GetValue(frame);
            extendedFrame.Field23 = FrameAccessor.GetValue(frame);
            extendedFrame.Field24 = FrameAccessor.GetValue(frame);
            extendedFrame.Field25 = FrameAccessor.GetValue(frame);
            // This is the only four-byte field in the layout, so changing its width or position
            // shifts every field after it.
            extendedFrame.Field26 = FrameAccessor.GetUInt32Value(frame);
            extendedFrame.Field27 = FrameAccessor.GetValue(frame);
            extendedFrame.Field28 = FrameAccessor.GetValue(frame);
            extendedFrame.Field29 = FrameAccessor.GetValue(frame);
            extendedFrame.Field30 = FrameAccessor.GetValue(frame);
            extendedFrame.Field31 = FrameAccessor.GetUInt16Value(frame);
            extendedFrame.Field32 = FrameAccessor.GetValue(frame);
            extendedFrame.Field33 = FrameAccessor.GetValue(frame);
            extendedFrame.Field34 = FrameAccessor.GetValue(frame);
            extendedFrame.Field35 = FrameAccessor.GetValue(frame);
            extendedFrame.Field36 = FrameAccessor.GetValue(frame);
            extendedFrame.Field37 = FrameAccessor.GetValue(frame);
            extendedFrame.Field38 = FrameAccessor.GetValue(frame);
            extendedFrame.Field39 = FrameAccessor.GetValue(frame);
            extendedFrame.Field40 = FrameAccessor.GetValue(frame);
            extendedFrame.Field41 = FrameAccessor.GetValue(frame);
            extendedFrame.Field42 = FrameAccessor.GetValue(frame);
            extendedFrame.Field43 = FrameAccessor.GetValue(frame);
            extendedFrame.Field44 = FrameAccessor.GetUInt16Value(frame);
        }
        catch (Exception exception)
        {
            // A partly filled object is still returned below, and the constructor then stores it
            // as Payload.
            Log.Instance<FrameParser2>(this).Error(exception.Message, exception);
        }

        return extendedFrame;
    }

    /// <summary>
    /// Parses the collection frame.
    /// </summary>
    /// <param name="frame">The Frame.</param>
    /// <returns>CollectionFrame</returns>
    private IParsedFrame ParseCollectionFrame(IFrameSource frame)
    {
        CollectionFrame collectionFrame = null;

        try
        {
            collectionFrame = new CollectionFrame();
            // Reads continue from the cursor left after the type byte. By property types the
            // layout spans 51 bytes: 1 + 3·2 + 6·4 + 2 + 6 + 6 + 4·1 + 2.
            collectionFrame.Field01 = FrameAccessor.GetValue(frame);
            collectionFrame.Field02 = FrameAccessor.GetInt16Value(frame);
            collectionFrame.Field03 = FrameAccessor.GetInt16Value(frame);
            collectionFrame.Field04 = FrameAccessor.GetInt16Value(frame);
            // Reads six consecutive values into one collection. If each value takes four bytes,
            // this block covers bytes 7 to 30 after the type byte, and Field06 starts at byte 31.
            collectionFrame.Field05 = FrameAccessor.GetUInt32Values(frame, 6);
            collectionFrame.Field06 = FrameAccessor.GetInt16Value(frame);
            // Field07 and Field08 are two back-to-back runs of six bytes, each exposed through a
            // read-only wrapper.
            collectionFrame.Field07 = new ReadOnlyCollection<byte>(FrameAccessor.GetValue(frame, 6));
            collectionFrame.Field08 = new ReadOnlyCollection<byte>(FrameAccessor.GetValue(frame, 6));
            collectionFrame.Field09 = FrameAccessor.GetValue(frame);
            collectionFrame.Field10 = FrameAccessor.GetValue(frame);
            collectionFrame.Field11 = FrameAccessor.GetValue(frame);
            collectionFrame.Field12 = FrameAccessor.GetValue(frame);
            collectionFrame.Field13 = FrameAccessor.GetInt16Value(frame);
        }
        catch (Exception exception)
        {
            // As in the extended parser, the object created before the failure is returned with
            // its remaining fields unset.
            Log.Instance<FrameParser2>(this).Error(exception.Message, exception);
        }

        return collectionFrame;
    }

    /// <summary>
    /// Parses the indexed frame.
    /// </summary>
    /// <param name="frame">The Frame.</param>
    /// <returns>
    /// IndexedFrame
    /// </returns>
    private IParsedFrame ParseIndexedFrame(IFrameSource frame)
    {
        IndexedFrame indexedFrame = null;

        try
        {
            // Offsets are counted from the payload start plus 6, not from the cursor, so the
            // position left by the constructor's type-byte read does not matter here. Example:
            // with PayloadStartIndex 10, start is 16 and Field01 is read at index 70.
            var start = frame.PayloadStartIndex + 6;
            indexedFrame = new IndexedFrame();

            // Each assignment to Index jumps forward, so any bytes between the positioned reads
            // are skipped.
            frame.Index = start + 54;
            indexedFrame.Field01 = FrameAccessor.GetValue(frame);

            frame.Index = start + 58;
            // Field02 sits four bytes past Field01, at start+58.
            indexedFrame.Field02 = FrameAccessor.GetUInt16Value(frame);

            // If each read advances two bytes, these six values occupy start+66 to start+77, and
            // the next jump skips start+78 and start+79.
            frame.Index = start + 66;
            indexedFrame.Field03 = FrameAccessor.GetUInt16Value(frame);
            indexedFrame.Field04 = FrameAccessor.GetUInt16Value(frame);
            indexedFrame.Field05 = FrameAccessor.GetUInt16Value(frame);
            indexedFrame.Field06 = FrameAccessor.GetUInt16Value(frame);
            indexedFrame.Field07 = FrameAccessor.GetUInt16Value(frame);
            indexedFrame.Field08 = FrameAccessor.GetUInt16Value(frame);

            // The read order here is Field13, Field14, then Field09 to Field12. With two-byte
            // steps, Field13 is at start+80 and Field09 at start+84, so keep this order when
            // editing.
            frame.Index = start + 80;
            indexedFrame.Field13 = FrameAccessor.GetUInt16Value(frame);
            indexedFrame.Field14 = FrameAccessor.GetUInt16Value(frame);
            indexedFrame.Field09 = FrameAccessor.GetUInt16Value(frame);
            indexedFrame.Field10 = FrameAccessor.GetUInt16Value(frame);
            indexedFrame.Field11 = FrameAccessor.GetUInt16Value(frame);
            indexedFrame.Field12 = FrameAccessor.GetUInt16Value(frame);
            // With two-byte reads, the bytes from start+92 to start+95 are skipped before the
            // final field.
            frame.Index = start + 96;
            indexedFrame.Field15 = FrameAccessor.GetUInt16Value(frame);
        }
        catch (Exception exception)
        {
            // Besides returning the partial object, the frame's Index is left wherever the failing
            // read stopped.
            Log.Instance<FrameParser2>(this).Error(exception.Message, exception);
        }

        // On success the frame's Index is left just past Field15 and is not restored.
        return indexedFrame;
    }
    #endregion

    #region Nested Types
    #region Extended Frame
    /// <summary>
    /// Extended frame layout
    /// </summary>
    public class ExtendedFrame : IParsedFrame
    {
        #region Enumerations
        /// <summary>
        /// Mode Option
        /// </summary>
        public enum ExtendedModeOption : int
        {
            Low = 0x02,
            High = 0x10,
        }

        /// <summary>
        /// Priority
        /// </summary>
        public enum ExtendedPriority : int
        {
            Standard = 0x01,
            Urgent = 0x02
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// MessageType
        /// </summary>
        public FrameKindCode Kind
        {
            // Always reports kind 1, whatever the type byte was; the actual byte, which may be any
            // value below 91, is kept in Field01.
            get { return (FrameKindCode)1; }
        }

        /// <summary>
        /// This explicit interface member forwards to Kind, so both always return the same value.
        /// </summary>
        FrameKindCode IParsedFrame.FrameKind
        {
            get { return this.Kind; }
        }

        /// <summary>
        /// Holds the message-type byte passed in by the constructor rather than a value read by
        /// ParseExtendedFrame.
        /// </summary>
        public byte Field01 { get; set; }

        public byte Field02 { get; set; }

        public ushort Field03 { get; set; }

        public ushort Field04 { get; set; }

        public byte Field05 { get; set; }

        public byte Field06 { get; set; }

        public byte Field07 { get; set; }

        public byte Field08 { get; set; }

        public byte Field09 { get; set; }

        public byte Field10 { get; set; }

        public byte Field11 { get; set; }

        public byte Field12 { get; set; }

        public byte Field13 { get; set; }

        public byte Field14 { get; set; }

        public byte Field15 { get; set; }

        public byte Field16 { get; set; }

        public byte Field17 { get; set; }

        public byte Field18 { get; set; }

        public byte Field19 { get; set; }

        public byte Field20 { get; set; }

        public byte Field21 { get; set; }

        public byte Field22 { get; set; }

        public byte Field23 { get; set; }

        public byte Field24 { get; set; }

        public byte Field25 { get; set; }

        /// <summary>
        /// The single 32-bit field, filled by the parser's only four-byte read.
        /// </summary>
        public uint Field26 { get; set; }

        public byte Field27 { get; set; }

        public byte Field28 { get; set; }

        public byte Field29 { get; set; }

        public byte Field30 { get; set; }

        public ushort Field31 { get; set; }

        public byte Field32 { get; set; }

        public byte Field33 { get; set; }

        public byte Field34 { get; set; }

        public byte Field35 { get; set; }

        public byte Field36 { get; set; }

        public byte Field37 { get; set; }

        public byte Field38 { get; set; }

        public byte Field39 { get; set; }

        public byte Field40 { get; set; }

        public byte Field41 { get; set; }

        public byte Field42 { get; set; }

        public byte Field43 { get; set; }

        public ushort Field44 { get; set; }
        #endregion
    }
    #endregion

    #region Collection Frame
    /// <summary>
    /// Collection frame layout
    /// </summary>
    public class CollectionFrame : IParsedFrame
    {
        #region Enumerations
        /// <summary>
        /// Each member is one bit of a 32-bit value, so members combine with bitwise OR, and
        /// because of [Flags] a combined value formats as a list of names.
        /// </summary>
        [Flags]
        public enum CollectionFlagsWide : uint
        {
            Bit00 = 1u,
            Bit01 = 2u,
            Bit02 = 4u,
            Bit03 = 8u,
            Bit04 = 16u,
            Bit05 = 32u,
            Bit06 = 64u,
            Bit07 = 128u,
            Bit08 = 256u,
            Bit09 = 512u,
            Bit10 = 1024u,
            Bit11 = 2048u,
            Bit12 = 4096u,
            Bit13 = 8192u,
            Bit14 = 16384u,
            Bit15 = 32768u,
            Bit16 = 65536u,
            Bit17 = 131072u,
            Bit18 = 262144u,
            Bit19 = 524288u,
            Bit20 = 1048576u,
            Bit21 = 2097152u,
            Bit22 = 4194304u,
            Bit23 = 8388608u,
            Bit24 = 16777216u,
            Bit25 = 33554432u,
            Bit26 = 67108864u,
            Bit27 = 134217728u,
            Bit28 = 268435456u,
            Bit29 = 536870912u,
            Bit30 = 1073741824u,
            Bit31 = 2147483648u,
        }

        /// <summary>
        /// Same single-bit layout as CollectionFlagsWide, but a separate type, so values of the two
        /// enums cannot be mixed without a cast.
        /// </summary>
        [Flags]
        public enum CollectionFlagsAlt : uint
        {
            Bit00 = 1u,
            Bit01 = 2u,
            Bit02 = 4u,
            Bit03 = 8u,
            Bit04 = 16u,
            Bit05 = 32u,
            Bit06 = 64u,
            Bit07 = 128u,
            Bit08 = 256u,
            Bit09 = 512u,
            Bit10 = 1024u,
            Bit11 = 2048u,
            Bit12 = 4096u,
            Bit13 = 8192u,
            Bit14 = 16384u,
            Bit15 = 32768u,
            Bit16 = 65536u,
            Bit17 = 131072u,
            Bit18 = 262144u,
            Bit19 = 524288u,
            Bit20 = 1048576u,
            Bit21 = 2097152u,
            Bit22 = 4194304u,
            Bit23 = 8388608u,
            Bit24 = 16777216u,
            Bit25 = 33554432u,
            Bit26 = 67108864u,
            Bit27 = 134217728u,
            Bit28 = 268435456u,
            Bit29 = 536870912u,
            Bit30 = 1073741824u,
            Bit31 = 2147483648u,
        }

        /// <summary>
        /// The members are single bits from 1 to 8192, but the enum lacks [Flags], so a combined
        /// value such as Code01 | Code02 formats as the number 3 rather than as names.
        /// </summary>
        public enum CollectionCode : uint
        {
            Code01 = 1u,
            Code02 = 2u,
            Code03 = 4u,
            Code04 = 8u,
            Code05 = 16u,
            Code06 = 32u,
            Code07 = 64u,
            Code08 = 128u,
            Code09 = 256u,
            Code10 = 512u,
            Code11 = 1024u,
            Code12 = 2048u,
            Code13 = 4096u,
            Code14 = 8192u,
        }

        /// <summary>
        /// Covers only the low eight bits; any higher bit in a value formats as a number.
        /// </summary>
        [Flags]
        public enum CollectionFlagsSmall : uint
        {
            Bit00 = 1u,
            Bit01 = 2u,
            Bit02 = 4u,
            Bit03 = 8u,
            Bit04 = 16u,
            Bit05 = 32u,
            Bit06 = 64u,
            Bit07 = 128u,
        }

        public enum CollectionChannel : uint
        {
            Alpha = 8u,
            Beta = 16u,
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Message Type
        /// </summary>
        public FrameKindCode Kind
        {
            // Reports 91, the same type byte that routed the frame to ParseCollectionFrame.
            get { return FrameKindCode.Compact; }
        }

        FrameKindCode IParsedFrame.FrameKind
        {
            get { return this.Kind; }
        }

        public byte Field01 { get; set; }

        public short Field02 { get; set; }

        public short Field03 { get; set; }

        public short Field04 { get; set; }

        /// <summary>
        /// Holds the six values read in one call by ParseCollectionFrame.
        /// </summary>
        public ReadOnlyCollection<uint> Field05 { get; set; }

        public short Field06 { get; set; }

        /// <summary>
        /// Field07 and Field08 each hold six bytes, read one after the other.
        /// </summary>
        public ReadOnlyCollection<byte> Field07 { get; set; }

        public ReadOnlyCollection<byte> Field08 { get; set; }

        public byte Field09 { get; set; }

        public byte Field10 { get; set; }

        public byte Field11 { get; set; }

        public byte Field12 { get; set; }

        public short Field13 { get; set; }
        #endregion
    }
    #endregion

    #region Indexed Frame
    /// <summary>
    /// Indexed frame layout, read at fixed payload offsets
    /// </summary>
    public class IndexedFrame : IParsedFrame
    {
        #region Enumerations
        /// <summary>
        /// Backed by int, with Maximum set to 255, the largest value a single byte can carry.
        /// </summary>
        public enum IndexedStatus : int
        {
            Zero = 0,
            One = 1,
            Two = 2,
            Maximum = 255,
        }

        /// <summary>
        /// Backed by a byte. The members are listed in descending order, but each value is set
        /// explicitly, so the listing order does not change them.
        /// </summary>
        public enum IndexedLevel : byte
        {
            Three = 3,
            Two = 2,
            One = 1,
            Zero = 0,
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// MessageType
        /// </summary>
        public FrameKindCode Kind
        {
            // Reports 92, the type byte that routed the frame to ParseIndexedFrame.
            get { return FrameKindCode.Extended; }
        }

        FrameKindCode IParsedFrame.FrameKind
        {
            get { return this.Kind; }
        }

        public byte Field01 { get; set; }

        public ushort Field02 { get; set; }

        public ushort Field03 { get; set; }

        public ushort Field04 { get; set; }

        public ushort Field05 { get; set; }

        public ushort Field06 { get; set; }

        public ushort Field07 { get; set; }

        public ushort Field08 { get; set; }

        public ushort Field09 { get; set; }

        public ushort Field10 { get; set; }

        public ushort Field11 { get; set; }

        public ushort Field12 { get; set; }

        /// <summary>
        /// Field13 and Field14 are read before Field09 to Field12, so they come first in the frame
        /// despite their higher numbers.
        /// </summary>
        public ushort Field13 { get; set; }

        public ushort Field14 { get; set; }

        /// <summary>
        /// The last field read, taken from start+96.
        /// </summary>
        public ushort Field15 { get; set; }

        #endregion
    }
    #endregion

    #region IParsedFrame

    /// <summary>
    /// Common contract for the three layouts. It lets Payload hold any of them and lets callers
    /// tell them apart by FrameKind, which each layout implements explicitly by forwarding to its
    /// public Kind.
    /// </summary>
    public interface IParsedFrame
    {
        /// <summary>
        /// Reports 1 for ExtendedFrame, 91 for CollectionFrame and 92 for IndexedFrame.
        /// </summary>
        FrameKindCode FrameKind { get; }
    }
    #endregion
    #endregion

}
