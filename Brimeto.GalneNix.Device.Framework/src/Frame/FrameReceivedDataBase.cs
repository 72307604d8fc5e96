/*
 * Holds a received frame on top of FrameData and adds an ID, a payload position, a timestamp and a
 * count of completed frames. The timestamp is the validity marker: Complete stamps it, Reset
 * clears it, and IsValid needs both a stamp and IsComplete. Subclasses feed bytes in through
 * Build. The readers then walk Store forward from Index, and each read moves Index past the bytes
 * it took. Every multi-byte reader goes through GetValue(length), which turns bytes into system
 * order before BitConverter decodes them; an optional reverse flag flips them once more.
 */
using System;
using System.Linq;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;

namespace Brimeto.GalneNix.Device.Framework.Frame
{
    /// <summary>
    /// Represents the frame of the device received data, it stored the data received from device or another connecter.
    /// </summary>
    public abstract class FrameReceivedDataBase : FrameData, IFrameReceivedData
    {
        #region fields

        /// <summary>
        /// -1 in these three fields means not yet set, as assigned by both public constructors;
        /// subclasses fill them in through the protected setters.
        /// </summary>
        private int _ID;
        private int _PayloadStartIndex;
        private int _PayloadLength;

        /// <summary>
        /// A null timestamp makes IsValid false no matter what IsComplete reports.
        /// </summary>
        private ITimestamp _Timestamp;
        /// <summary>
        /// Only Complete increments this, and Reset leaves it alone, so it keeps counting frames
        /// across resets of the same instance.
        /// </summary>
        private uint _CompletedFramesCount;

        #endregion

        #region properties

        /// <inheritdoc/>
        public int ID
        {
            get
            {
                return this._ID;
            }

            protected set
            {
                this._ID = value;
            }
        }

        /// <inheritdoc/>
        public int PayloadStartIndex
        {
            get
            {
                return this._PayloadStartIndex;
            }

            protected set
            {
                this._PayloadStartIndex = value;
            }
        }

        /// <inheritdoc/>
        public int PayloadLength
        {
            get
            {
                return this._PayloadLength;
            }

            protected set
            {
                this._PayloadLength = value;
            }
        }

        /// <inheritdoc/>
        public ITimestamp Timestamp
        {
            get
            {
                return this._Timestamp;
            }

            set
            {
                this._Timestamp = value;
            }
        }

        /// <inheritdoc/>
        public virtual bool IsValid
        {
            get
            {
                // Both conditions must hold: a completed frame whose stamp was cleared, or a
                // stamped frame that is not complete, reads as invalid.
                return this._Timestamp != null && this.IsComplete;
            }

            set
            {
                // Setting true only stamps the current time; it does not mark the frame complete,
                // so the getter can still return false afterwards.
                if (value)
                {
                    this.Timestamp = new Timestamp();
                }
                else
                {
                    this.Timestamp = null;
                }
            }
        }

        /// <summary>
        /// Gets the frames(<see cref="T:Brimeto.GalneNix.Core.Framing.IFrame"/>) of the specific ID completely analyzed.
        /// </summary>
        public uint CompletedFramesCount
        {
            get
            {
                return this._CompletedFramesCount;
            }

            private set
            {
                this._CompletedFramesCount = value;
            }
        }

        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the FrameReceivedDataBase class.
        /// </summary>
        public FrameReceivedDataBase()
            : base(ByteOrderType.LittleEndian)
        {
            // The timestamp starts null so a new instance is invalid until Complete or the IsValid
            // setter stamps it.
            this.ID = -1;
            this.PayloadStartIndex = -1;
            this.PayloadLength = -1;
            this.Timestamp = null;
        }

        /// <summary>
        /// Initializes a new instance of the FrameReceivedDataBase class with byte-order set.
        /// </summary>
        /// <param name="byteOrder">The GIS order of bytes in frame (<see cref="T:Brimeto.GalneNix.Core.ByteOrderType"/>).</param>
        public FrameReceivedDataBase(ByteOrderType byteOrder)
            : base(byteOrder)
        {
            this.ID = -1;
            this.PayloadStartIndex = -1;
            this.PayloadLength = -1;
            this.Timestamp = null;
        }

        #endregion

        #region methods

        /// <inheritdoc/>
        public abstract FrameReceivedState Build(byte data);

        /// <inheritdoc/>
        public override void Complete()
        {
            // Counted before base.Complete runs, so the count already includes this frame by the
            // time the base class acts on the completion.
            this.CompletedFramesCount += 1;

            // Analyze the frame success.
            base.Complete();

            // A fresh stamp on each Complete means the timestamp records when the latest frame
            // finished, not the first one.
            this.Timestamp = new Timestamp();
        }

        /// <inheritdoc/>
        public override void Reset()
        {
            base.Reset();
            // Clearing the stamp after base.Reset returns IsValid to false until the next
            // Complete.
            this.Timestamp = null;
        }

        /// <inheritdoc/>
        public byte[] GetValue(int length)
        {
            // With no store there is nothing to read, so null is returned and Index is not moved.
            if (this.Store == null)
            {
                return null;
            }

            var valueBytes = new byte[length];
            // Array.Copy throws if fewer than length bytes remain after Index; Index is only
            // advanced afterwards, so a failed read leaves the position where it was.
            Array.Copy(this.Store, this.Index, valueBytes, 0, length);

            // Bytes are reversed when the frame order differs from the system order, so callers of
            // the typed readers get values in the system's order.
            if (ByteOrdering.SystemOrder != this.ByteOrder)
            {
                // Example: on a little-endian machine where SystemOrder is little-endian, a
                // big-endian frame holding 01 02 is reversed to 02 01, and ToInt16 then reads
                // 0x0102 = 258. When the orders match, the bytes stay as stored.
                Array.Reverse(valueBytes);
            }

            // Advancing by length lets consecutive calls read consecutive fields, such as a 2-byte
            // value followed by a 4-byte value at Index+2.
            this.Index += length;

            return valueBytes;
        }

        /// <inheritdoc/>
        public byte[] GetValue(int length, bool reverse)
        {
            // Byte-order conversion and the Index advance have already happened here; reverse only
            // adds a flip on top of them.
            byte[] valueBytes = this.GetValue(length);
            if (reverse)
            {
                // A second reversal on top of the byte-order one, so reverse=true undoes it when
                // orders differ.
                Array.Reverse(valueBytes);
            }

            return valueBytes;
        }

        /// <inheritdoc/>
        public void GetValue(out byte[] data, int length)
        {
            // Same read as the returning overload; only the way the result is handed back differs.
            data = this.GetValue(length);
        }

        /// <inheritdoc/>
        public void GetValue(out byte[] data, int length, bool reverse)
        {
            data = this.GetValue(length, reverse);
        }

        /// <inheritdoc/>
        public void GetValue(out byte numval)
        {
            // A single byte needs no reordering, so it is read directly and Index moves by one;
            // there is no null-store check on this path.
            numval = this.Store[this.Index++];
        }

        /// <inheritdoc/>
        public void GetValue(out short numval)
        {
            // false leaves just the byte-order conversion in place, so the value is decoded in
            // system order.
            byte[] valueBytes = this.GetValue(2, false);
            numval = BitConverter.ToInt16(valueBytes, 0);
        }

        /// <inheritdoc/>
        public void GetValue(out short numval, bool reverse)
        {
            // reverse=true flips the already converted bytes. When orders differ this restores the
            // frame's own order; when they match it swaps them, so 01 02 is read as if stored 02
            // 01.
            byte[] valueBytes = this.GetValue(2, reverse);
            numval = BitConverter.ToInt16(valueBytes, 0);
        }

        /// <inheritdoc/>
        public void GetValue(out ushort numval)
        {
            byte[] valueBytes = this.GetValue(2, false);
            numval = BitConverter.ToUInt16(valueBytes, 0);
        }

        /// <inheritdoc/>
        public void GetValue(out ushort numval, bool reverse)
        {
            byte[] valueBytes = this.GetValue(2, reverse);
            numval = BitConverter.ToUInt16(valueBytes, 0);
        }

        /// <inheritdoc/>
        public void GetValue(out int numval)
        {
            // Every typed overload follows this pattern with a fixed width: 2 bytes for 16-bit, 4
            // for 32-bit and float, 8 for 64-bit and double.
            byte[] valueBytes = this.GetValue(4, false);
            numval = BitConverter.ToInt32(valueBytes, 0);
        }

        /// <inheritdoc/>
        public void GetValue(out int numval, bool reverse)
        {
            byte[] valueBytes = this.GetValue(4, reverse);
            numval = BitConverter.ToInt32(valueBytes, 0);
        }

        /// <inheritdoc/>
        public void GetValue(out uint numval)
        {
            byte[] valueBytes = this.GetValue(4, false);
            numval = BitConverter.ToUInt32(valueBytes, 0);
        }

        /// <inheritdoc/>
        public void GetValue(out uint numval, bool reverse)
        {
            byte[] valueBytes = this.GetValue(4, reverse);
            numval = BitConverter.ToUInt32(valueBytes, 0);
        }

        /// <inheritdoc/>
        public void GetValue(out long numval)
        {
            byte[] valueBytes = this.GetValue(8, false);
            numval = BitConverter.ToInt64(valueBytes, 0);
        }

        /// <inheritdoc/>
        public void GetValue(out long numval, bool reverse)
        {
            byte[] valueBytes = this.GetValue(8, reverse);
            numval = BitConverter.ToInt64(valueBytes, 0);
        }

        /// <inheritdoc/>
        public void GetValue(out ulong numval)
        {
            byte[] valueBytes = this.GetValue(8, false);
            numval = BitConverter.ToUInt64(valueBytes, 0);
        }

        /// <inheritdoc/>
        public void GetValue(out ulong numval, bool reverse)
        {
            byte[] valueBytes = this.GetValue(8, reverse);
            numval = BitConverter.ToUInt64(valueBytes, 0);
        }

        /// <inheritdoc/>
        public void GetValue(out float numval)
        {
            // Floats get the same reordering as integers because BitConverter.ToSingle reads the
            // four bytes in machine order.
            byte[] valueBytes = this.GetValue(4, false);
            numval = BitConverter.ToSingle(valueBytes, 0);
        }

        /// <inheritdoc/>
        public void GetValue(out float numval, bool reverse)
        {
            byte[] valueBytes = this.GetValue(4, reverse);
            numval = BitConverter.ToSingle(valueBytes, 0);
        }

        /// <inheritdoc/>
        public void GetValue(out double numval)
        {
            byte[] valueBytes = this.GetValue(8, false);
            numval = BitConverter.ToDouble(valueBytes, 0);
        }

        /// <inheritdoc/>
        public void GetValue(out double numval, bool reverse)
        {
            byte[] valueBytes = this.GetValue(8, reverse);
            numval = BitConverter.ToDouble(valueBytes, 0);
        }

        /// <inheritdoc/>
        public short GetInt16Value()
        {
            // These returning readers mirror the out-parameter overloads one for one and move
            // Index the same way, so the two styles can be mixed within one frame.
            byte[] valueBytes = this.GetValue(2, false);
            return BitConverter.ToInt16(valueBytes, 0);
        }

        /// <inheritdoc/>
        public short GetInt16Value(bool reverse)
        {
            byte[] valueBytes = this.GetValue(2, reverse);
            return BitConverter.ToInt16(valueBytes, 0);
        }

        /// <inheritdoc/>
        public ushort GetUInt16Value()
        {
            byte[] valueBytes = this.GetValue(2, false);
            return BitConverter.ToUInt16(valueBytes, 0);
        }

        /// <inheritdoc/>
        public ushort GetUInt16Value(bool reverse)
        {
            byte[] valueBytes = this.GetValue(2, reverse);
            return BitConverter.ToUInt16(valueBytes, 0);
        }

        /// <inheritdoc/>
        public int GetInt32Value()
        {
            byte[] valueBytes = this.GetValue(4, false);
            return BitConverter.ToInt32(valueBytes, 0);
        }

        /// <inheritdoc/>
        public int GetInt32Value(bool reverse)
        {
            // As with the out overloads, reverse applies after the byte-order conversion, not in
            // place of it.
            byte[] valueBytes = this.GetValue(4, reverse);
            return BitConverter.ToInt32(valueBytes, 0);
        }

        /// <inheritdoc/>
        public uint GetUInt32Value()
        {
            byte[] valueBytes = this.GetValue(4, false);
            return BitConverter.ToUInt32(valueBytes, 0);
        }

        /// <inheritdoc/>
        public uint GetUInt32Value(bool reverse)
        {
            byte[] valueBytes = this.GetValue(4, reverse);
            return BitConverter.ToUInt32(valueBytes, 0);
        }

        /// <inheritdoc/>
        public long GetInt64Value()
        {
            byte[] valueBytes = this.GetValue(8, false);
            return BitConverter.ToInt64(valueBytes, 0);
        }

        /// <inheritdoc/>
        public long GetInt64Value(bool reverse)
        {
            byte[] valueBytes = this.GetValue(8, reverse);
            return BitConverter.ToInt64(valueBytes, 0);
        }

        /// <inheritdoc/>
        public ulong GetUInt64Value()
        {
            byte[] valueBytes = this.GetValue(8, false);
            return BitConverter.ToUInt64(valueBytes, 0);
        }

        /// <inheritdoc/>
        public ulong GetUInt64Value(bool reverse)
        {
            byte[] valueBytes = this.GetValue(8, reverse);
            return BitConverter.ToUInt64(valueBytes, 0);
        }

        /// <inheritdoc/>
        public float GetSingleValue()
        {
            byte[] valueBytes = this.GetValue(4, false);
            return BitConverter.ToSingle(valueBytes, 0);
        }

        /// <inheritdoc/>
        public float GetSingleValue(bool reverse)
        {
            byte[] valueBytes = this.GetValue(4, reverse);
            return BitConverter.ToSingle(valueBytes, 0);
        }

        /// <inheritdoc/>
        public double GetDoubleValue()
        {
            byte[] valueBytes = this.GetValue(8, false);
            return BitConverter.ToDouble(valueBytes, 0);
        }

        /// <inheritdoc/>
        public double GetDoubleValue(bool reverse)
        {
            // Reads 8 bytes; as with every reader here, a short store throws from Array.Copy
            // before Index changes.
            byte[] valueBytes = this.GetValue(8, reverse);
            return BitConverter.ToDouble(valueBytes, 0);
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the FrameReceivedDataBase class with another from this class instance.
        /// </summary>
        protected FrameReceivedDataBase(FrameReceivedDataBase other)
            : base(other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // Only the count and the timestamp are copied; the timestamp object is shared by
            // reference. ID, PayloadStartIndex and PayloadLength are not assigned here, so in the
            // copy they hold 0 rather than the -1 the public constructors use.
            this.CompletedFramesCount = other.CompletedFramesCount;
            this.Timestamp = other.Timestamp;
        }
    }
}
