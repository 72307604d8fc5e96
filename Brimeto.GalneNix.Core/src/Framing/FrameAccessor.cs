using System;
using System.Collections.ObjectModel;
using System.Linq;


namespace Brimeto.GalneNix.Core.Framing
{
    /// <summary>
    /// Static helpers that read typed values from an IFrameData store at its current Index and
    /// append typed values to the end of it. Each read advances Index by the number of bytes taken,
    /// and each append advances Index by the number of bytes written.
    /// </summary>
    public static class FrameAccessor
    {
        #region Methods

        #region GetValue
        /// <summary>
        /// Gets the specified data from the data stream.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="length">The length.</param>
        /// <returns>byte array of data representing the data requested.</returns>
        public static byte[] GetValue(IFrameData frame, int length)
        {
            // Stays null on the early returns, so callers must be ready for a null result.
            byte[] buffer = null;

            // ensure that there is a place to get the data from
            if (frame == null)
                return null;

            // ensure that there is data in the store to pull from
            if (frame.Store == null)
                return null;

            // Array.Copy throws if Index plus length runs past the end of the store. The throw
            // happens before Index is changed, so a failed read leaves the position where it was.
            buffer = new byte[length];

            // copy the data requested from the store
            Array.Copy(frame.Store, frame.Index, buffer, 0, length);

            // move the index up
            frame.Index += length;

            // whats returned is no longer connected to the store
            return buffer;
        }

        /// <summary>
        /// Gets the specified data from the data stream.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="length">The length.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        /// <returns>Byte array containing value from the frame.</returns>
        public static byte[] GetValue(IFrameData frame, int length, bool reverse)
        {
            byte[] buffer = null;

            // ensure that there is a place to get the data from
            if (frame == null)
                return null;

            // ensure that there is data in the store to pull from
            if (frame.Store == null)
                return null;

            // Reversal happens on this copy only, so the bytes in the store keep their order.
            buffer = new byte[length];

            // copy the data requested from the store
            Array.Copy(frame.Store, frame.Index, buffer, 0, length);

            // move the index up
            frame.Index += length;

            // reverse the bytes if specified
            if (reverse && length > 1)
                Array.Reverse(buffer);

            // whats returned is no longer connected to the store
            return buffer;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="readLength">Length of the read.</param>
        /// <param name="startIndex">The start index.</param>
        /// <param name="arrayLength">Length of the array.</param>
        /// <param name="byteOrder">The byte order.</param>
        /// <returns>byte Array</returns>
        public static byte[] GetValue(IFrameData frame, int readLength, int startIndex,
            int arrayLength, ByteOrderType byteOrder
            )
        {
            byte[] tmpBuffer = null;

            // ensure that there is a place to get the data from
            if (frame == null)
                return null;

            // ensure that there is data in the store to pull from
            if (frame.Store == null)
                return null;

            // number of bytes to fill with the sign
            int fillLength = 8 - readLength;

            tmpBuffer = new byte[arrayLength];

            // copy data from store to store defined by startIndex and length
            Array.Copy(frame.Store, frame.Index, tmpBuffer, startIndex, readLength);

            // if SystemOrder then reverse array
            if (((int)byteOrder == (int)ByteOrderType.SystemOrder) && readLength > 1)
                Array.Reverse(tmpBuffer, startIndex, readLength);

            // move the index up
            frame.Index += readLength;

            // Get MSB and see if negatively signed
            byte msb;
            // if SystemOrder (LittleEndian)
            if ((int)byteOrder == (int)ByteOrderType.SystemOrder)
            {
                // In the SystemOrder path startIndex is 0, so after reversal the top byte of the
                // value sits at readLength - 1. For example, store bytes 80 00 01 become 01 00 80,
                // the top bit is set, and bytes 3..7 become FF. BitConverter then yields -8388607.
                msb = (byte)(((tmpBuffer[readLength - 1] & 0x80) == 0x80) ? 255 : 0);
                // Fills every byte above the value with 0xFF for a negative value and 0x00
                // otherwise, so ToInt64 sees the same sign as the short value.
                for (int i = 0; i < fillLength; i++)
                    tmpBuffer[readLength + i] = msb;
            }
            else
            {
                msb = (byte)((readLength > 0 && (tmpBuffer[startIndex] & 0x80) == 0x80) ? 255 : 0);
                for (int i = 0; i < fillLength; i++)
                    tmpBuffer[i] = msb;
            }

            // whats returned is no longer connected to the store
            return tmpBuffer;
        }


        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="data">The data.</param>
        /// <param name="length">The length.</param>
        public static void GetValue(IFrameData frame, out byte[] data, int length)
        {
            data = FrameAccessor.GetValue(frame, length);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="data">The data.</param>
        /// <param name="length">The length.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        public static void GetValue(IFrameData frame, out byte[] data, int length, bool reverse)
        {
            data = FrameAccessor.GetValue(frame, length, reverse);
        }


        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="value">The value.</param>
        public static void GetValue(IFrameData frame, out sbyte value)
        {
            byte[] buf = frame.Store;

            //return typed result.
            value = (sbyte)(buf[frame.Index++]);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="value">The value.</param>
        public static void GetValue(IFrameData frame, out byte value)
        {
            byte[] buf = frame.Store;

            //return typed result.
            value = buf[frame.Index++];
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="value">The value.</param>
        public static void GetValue(IFrameData frame, out short value)
        {
            // A null frame throws on frame.ByteOrder before the null check in the called read. A
            // null store makes data null, and BitConverter then throws.
            byte[] data = FrameAccessor.GetValue(frame, 2, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));

            //return typed result.
            value = BitConverter.ToInt16(data, 0);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="value">The value.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        public static void GetValue(IFrameData frame, out short value, bool reverse)
        {
            byte[] data = FrameAccessor.GetValue(frame, 2, reverse);

            //return typed result.
            value = BitConverter.ToInt16(data, 0);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="value">The value.</param>
        public static void GetValue(IFrameData frame, out ushort value)
        {
            byte[] data = FrameAccessor.GetValue(frame, 2, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));

            //return typed result.
            value = BitConverter.ToUInt16(data, 0);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="value">The value.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        public static void GetValue(IFrameData frame, out ushort value, bool reverse)
        {
            byte[] data = FrameAccessor.GetValue(frame, 2, reverse);

            //return typed result.
            value = BitConverter.ToUInt16(data, 0);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="value">The value.</param>
        public static void GetValue(IFrameData frame, out int value)
        {
            byte[] data = FrameAccessor.GetValue(frame, 4, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));

            //return typed result.
            value = BitConverter.ToInt32(data, 0);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="value">The value.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        public static void GetValue(IFrameData frame, out int value, bool reverse)
        {
            byte[] data = FrameAccessor.GetValue(frame, 4, reverse);

            //return typed result.
            value = BitConverter.ToInt32(data, 0);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="value">The value.</param>
        public static void GetValue(IFrameData frame, out uint value)
        {
            byte[] data = FrameAccessor.GetValue(frame, 4, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));

            //return typed result.
            value = BitConverter.ToUInt32(data, 0);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="value">The value.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        public static void GetValue(IFrameData frame, out uint value, bool reverse)
        {
            byte[] data = FrameAccessor.GetValue(frame, 4, reverse);

            //return typed result.
            value = BitConverter.ToUInt32(data, 0);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="value">The value.</param>
        public static void GetValue(IFrameData frame, out long value)
        {
            byte[] data = FrameAccessor.GetValue(frame, 8, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));

            //return typed result.
            value = BitConverter.ToInt64(data, 0);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="value">The value.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        public static void GetValue(IFrameData frame, out long value, bool reverse)
        {
            byte[] data = FrameAccessor.GetValue(frame, 8, reverse);

            //return typed result.
            value = BitConverter.ToInt64(data, 0);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="value">The value.</param>
        /// <param name="readLength">Length of the read.</param>
        /// <param name="byteOrder">The byte order.</param>
        public static void GetValue(IFrameData frame, out long value, int readLength, ByteOrderType byteOrder)
        {
            value = FrameAccessor.GetInt64Value(frame, readLength, byteOrder);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="value">The value.</param>
        public static void GetValue(IFrameData frame, out ulong value)
        {
            byte[] data = FrameAccessor.GetValue(frame, 8, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));

            //return typed result.
            value = BitConverter.ToUInt64(data, 0);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="value">The value.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        public static void GetValue(IFrameData frame, out ulong value, bool reverse)
        {
            byte[] data = FrameAccessor.GetValue(frame, 8, reverse);

            //return typed result.
            value = BitConverter.ToUInt64(data, 0);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="value">The value.</param>
        /// <param name="readLength">Length of the read.</param>
        /// <param name="byteOrder">The byte order.</param>
        public static void GetValue(IFrameData frame, out ulong value, int readLength, ByteOrderType byteOrder)
        {
            value = FrameAccessor.GetUInt64Value(frame, readLength, byteOrder);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="value">The value.</param>
        public static void GetValue(IFrameData frame, out float value)
        {
            byte[] data = FrameAccessor.GetValue(frame, 4, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));

            //return typed result.
            value = BitConverter.ToSingle(data, 0);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="value">The value.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        public static void GetValue(IFrameData frame, out float value, bool reverse)
        {
            byte[] data = FrameAccessor.GetValue(frame, 4, reverse);

            //return typed result.
            value = BitConverter.ToSingle(data, 0);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="value">The value.</param>
        public static void GetValue(IFrameData frame, out double value)
        {
            byte[] data = FrameAccessor.GetValue(frame, 8, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));

            //return typed result.
            value = BitConverter.ToDouble(data, 0);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="value">The value.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        public static void GetValue(IFrameData frame, out double value, bool reverse)
        {
            byte[] data = FrameAccessor.GetValue(frame, 8, reverse);

            //return typed result.
            value = BitConverter.ToDouble(data, 0);
        }


        /// <summary>
        /// Gets the value
        /// </summary>
        /// <param name="frame">byte value</param>
        /// <returns></returns>
        public static byte GetValue(IFrameData frame)
        {
            return FrameAccessor.GetByteValue(frame);
        }

        /// <summary>
        /// Gets the byte value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <returns></returns>
        public static byte GetByteValue(IFrameData frame)
        {
            // Unlike the out-byte overload, this goes through the null-checked read. For one byte
            // the reverse flag has no effect.
            byte[] data = FrameAccessor.GetValue(frame, 1, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));

            //return typed result.
            return data[0];
        }

        /// <summary>
        /// Gets the sbyte value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <returns></returns>
        public static sbyte GetSByteValue(IFrameData frame)
        {
            byte[] data = FrameAccessor.GetValue(frame, 1, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));

            //return typed result.
            return (sbyte)data[0];
        }

        /// <summary>
        /// Gets the int16 value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <returns></returns>
        public static short GetInt16Value(IFrameData frame)
        {
            byte[] data = FrameAccessor.GetValue(frame, 2, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));

            //return typed result.
            return BitConverter.ToInt16(data, 0);
        }

        /// <summary>
        /// Gets the int16 value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        /// <returns></returns>
        public static short GetInt16Value(IFrameData frame, bool reverse)
        {
            byte[] data = FrameAccessor.GetValue(frame, 2, reverse);

            //return typed result.
            return BitConverter.ToInt16(data, 0);
        }

        /// <summary>
        /// Gets the uint16 value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <returns></returns>
        public static ushort GetUInt16Value(IFrameData frame)
        {
            byte[] data = FrameAccessor.GetValue(frame, 2, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));

            //return typed result.
            return BitConverter.ToUInt16(data, 0);
        }

        /// <summary>
        /// Gets the uint16 value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        /// <returns></returns>
        public static ushort GetUInt16Value(IFrameData frame, bool reverse)
        {
            byte[] data = FrameAccessor.GetValue(frame, 2, reverse);

            //return typed result.
            return BitConverter.ToUInt16(data, 0);
        }

        /// <summary>
        /// Gets the int32 value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <returns></returns>
        public static int GetInt32Value(IFrameData frame)
        {
            byte[] data = FrameAccessor.GetValue(frame, 4, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));

            //return typed result.
            return BitConverter.ToInt32(data, 0);
        }

        /// <summary>
        /// Gets the int32 value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        /// <returns></returns>
        public static int GetInt32Value(IFrameData frame, bool reverse)
        {
            byte[] data = FrameAccessor.GetValue(frame, 4, reverse);

            //return typed result.
            return BitConverter.ToInt32(data, 0);
        }

        /// <summary>
        /// Gets the uint32 value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <returns></returns>
        public static uint GetUInt32Value(IFrameData frame)
        {
            byte[] data = FrameAccessor.GetValue(frame, 4, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));

            //return typed result.
            return BitConverter.ToUInt32(data, 0);
        }

        /// <summary>
        /// Gets the uint32 value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        /// <returns></returns>
        public static uint GetUInt32Value(IFrameData frame, bool reverse)
        {
            byte[] data = FrameAccessor.GetValue(frame, 4, reverse);

            //return typed result.
            return BitConverter.ToUInt32(data, 0);
        }

        /// <summary>
        /// Gets the int64 value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <returns></returns>
        public static long GetInt64Value(IFrameData frame)
        {
            byte[] data = FrameAccessor.GetValue(frame, 8, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));

            //return typed result.
            return BitConverter.ToInt64(data, 0);
        }

        /// <summary>
        /// Gets the int64 value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        /// <returns></returns>
        public static long GetInt64Value(IFrameData frame, bool reverse)
        {
            byte[] data = FrameAccessor.GetValue(frame, 8, reverse);

            //return typed result.
            return BitConverter.ToInt64(data, 0);
        }


        /// <summary>
        /// Gets the int64 value. Expects Big endian values (GPB) when byteOrder is NetworkOrder
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="readLength">Length of the read.</param>
        /// <param name="byteOrder">The byte order.</param>
        /// <returns></returns>
        public static long GetInt64Value(IFrameData frame, int readLength, ByteOrderType byteOrder)
        {
            // A null frame or store makes data null, and BitConverter then throws.
            byte[] data = byteOrder == ByteOrderType.NetworkOrder ? FrameAccessor.GetValue(frame, readLength, 8 - readLength, 8, byteOrder) : FrameAccessor.GetValue(frame, readLength, 0, 8, byteOrder);

            //return typed result.
            return BitConverter.ToInt64(data, 0);
        }

        /// <summary>
        /// Gets the uint64 value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <returns></returns>
        public static ulong GetUInt64Value(IFrameData frame)
        {
            byte[] data = FrameAccessor.GetValue(frame, 8, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));

            //return typed result.
            return BitConverter.ToUInt64(data, 0);
        }

        /// <summary>
        /// Gets the uint64 value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        /// <returns></returns>
        public static ulong GetUInt64Value(IFrameData frame, bool reverse)
        {
            byte[] data = FrameAccessor.GetValue(frame, 8, reverse);

            //return typed result.
            return BitConverter.ToUInt64(data, 0);
        }

        /// <summary>
        /// Gets the uint64 value. Expects Big endian values (GPB) when byteOrder is NetworkOrder
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="readLength">Length of the read.</param>
        /// <param name="byteOrder">The byte order.</param>
        /// <returns></returns>
        public static ulong GetUInt64Value(IFrameData frame, int readLength, ByteOrderType byteOrder)
        {
            byte[] data = byteOrder == ByteOrderType.NetworkOrder ? FrameAccessor.GetValue(frame, readLength, 8 - readLength, 8, byteOrder) : FrameAccessor.GetValue(frame, readLength, 0, 8, byteOrder);

            // unsigned values are zero extended
            Array.Clear(data, byteOrder == ByteOrderType.NetworkOrder ? 0 : readLength, 8 - readLength);

            //return typed result.
            return BitConverter.ToUInt64(data, 0);
        }

        /// <summary>
        /// Gets the single value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <returns></returns>
        public static float GetSingleValue(IFrameData frame)
        {
            byte[] data = FrameAccessor.GetValue(frame, 4, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));

            //return typed result.
            return BitConverter.ToSingle(data, 0);
        }

        /// <summary>
        /// Gets the single value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        /// <returns></returns>
        public static float GetSingleValue(IFrameData frame, bool reverse)
        {
            byte[] data = FrameAccessor.GetValue(frame, 4, reverse);

            //return typed result.
            return BitConverter.ToSingle(data, 0);
        }

        /// <summary>
        /// Gets the double value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <returns></returns>
        public static double GetDoubleValue(IFrameData frame)
        {
            byte[] data = FrameAccessor.GetValue(frame, 8, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));

            //return typed result.
            return BitConverter.ToDouble(data, 0);
        }

        /// <summary>
        /// Gets the double value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        /// <returns></returns>
        public static double GetDoubleValue(IFrameData frame, bool reverse)
        {
            byte[] data = FrameAccessor.GetValue(frame, 8, reverse);

            //return typed result.
            return BitConverter.ToDouble(data, 0);
        }

        /// <summary>
        /// Gets the string value.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="length">The length.</param>
        /// <returns></returns>
        public static string GetStringValue(IFrameData frame, int length)
        {
            var data = FrameAccessor.GetValue(frame, length, false);

            //return typed result.
            return System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
        }

        /// <summary>
        /// Gets the uint32 values.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="count">The count.</param>
        /// <returns></returns>
        public static ReadOnlyCollection<uint> GetUInt32Values(IFrameData frame, int count)
        {
            var ret = new uint[count];

            for (int i = 0; i < count; i++)
            {
                FrameAccessor.GetValue(frame, out ret[i]);
            }

            // The collection wraps a copy made by ToArray, so ret itself is never exposed.
            return new ReadOnlyCollection<uint>(ret.ToArray());
        }

        /// <summary>
        /// Gets the uint32 values.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="count">The count.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        /// <returns></returns>
        public static ReadOnlyCollection<uint> GetUInt32Values(IFrameData frame, int count, bool reverse)
        {
            var ret = new uint[count];

            for (int i = 0; i < count; i++)
            {
                FrameAccessor.GetValue(frame, out ret[i], reverse);
            }

            return new ReadOnlyCollection<uint>(ret.ToArray());
        }
        #endregion  GetValue

        #region Add
        /// <summary>
        /// Adds the specified new value to the data stream.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="newval">The newval.</param>
        public static void Add(IFrameData frame, byte newval)
        {
            frame.Add(newval);
        }

        /// <summary>
        /// Adds the specified data.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="data">The data.</param>
        public static void Add(IFrameData frame, byte[] data)
        {
            // Make space for thwe additional bytes in the data store - resizes by the number of bytes given at the end
            // of the existing storage.
            frame.AddStorage(data.Length);

            // Copy new bytes into newly added space
            Array.Copy(data, 0, frame.Store, frame.Store.Length - data.Length, data.Length);

            // Setting Index past the store length throws from the FrameData setter. This only
            // stays in range when Index was at most Store.Length minus data.Length before the
            // call.
            frame.Index += data.Length;
        }

        /// <summary>
        /// Adds the specified data.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="data">The data.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        public static void Add(IFrameData frame, byte[] data, bool reverse)
        {
            byte[] buffer = data;

            if (reverse && data.Length > 1)
            {
                // Cloning before the reversal keeps the caller's array unchanged.
                buffer = (byte[])data.Clone();
                Array.Reverse(buffer);
            }

            Add(frame, buffer);
        }

        /// <summary>
        /// Add new data
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="data">new value</param>
        /// <param name="length">length of new value</param>
        public static void Add(IFrameData frame, byte[] data, short length)
        {
            // Make space for thwe additional bytes in the data store - resizes by the number of bytes given at the end
            // of the existing storage.
            frame.AddStorage(data.Length);

            // Copy new bytes into newly added space
            Array.Copy(data, 0, frame.Store, frame.Store.Length - data.Length, data.Length);

            frame.Index += data.Length;
        }

        /// <summary>
        /// Add new data
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="data">new value</param>
        /// <param name="length">length of new value</param>
        /// <param name="reverse">if true, reverse order</param>
        public static void Add(IFrameData frame, byte[] data, short length, bool reverse)
        {
            byte[] buffer = data;

            if (reverse && data.Length > 1)
            {
                buffer = (byte[])data.Clone();
                Array.Reverse(buffer);
            }

            Add(frame, buffer);
        }

        /// <summary>
        /// Add new data starting at index to array of specified length
        /// </summary>
        /// <param name="frame">frame to add data to</param>
        /// <param name="data">new data to add</param>
        /// <param name="index">at what index to start from</param>
        /// <param name="length">length of new data</param>
        public static void Add(IFrameData frame, byte[] data, int index, int length)
        {
            // Make space for thwe additional bytes in the data store - resizes by the number of bytes given at the end
            // of the existing storage.
            frame.AddStorage(length);

            // Copy new bytes into newly added space
            Array.Copy(data, index, frame.Store, frame.Store.Length - length, length);

            frame.Index += length;
        }

        /// <summary>
        /// Add new data starting at index to array of specified length
        /// </summary>
        /// <param name="frame">frame to add data to</param>
        /// <param name="data">new data to add</param>
        /// <param name="index">at what index to start from</param>
        /// <param name="length">length of new data</param>
        /// <param name="reverse">if true, reverse order</param>
        public static void Add(IFrameData frame, byte[] data, int index, int length, bool reverse)
        {
            byte[] buffer = data;

            if (reverse && data.Length > 1)
            {
                buffer = new byte[length];
                Array.Copy(data, index, buffer, 0, length);
                Array.Reverse(buffer);
                index = 0;
            }

            Add(frame, buffer, index, length);
        }

        /// <summary>
        /// Adds value to frame.
        /// </summary>
        /// <param name="frame">frame.</param>
        /// <param name="value">value.</param>
        public static void Add(IFrameData frame, short value)
        {
            // The length argument passed in these overloads is ignored by the receiving Add. All
            // bytes from BitConverter.GetBytes are written.
            FrameAccessor.Add(frame, BitConverter.GetBytes(value), 2, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));
        }

        /// <summary>
        /// Adds value to frame.
        /// </summary>
        /// <param name="frame">frame.</param>
        /// <param name="value">value.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        public static void Add(IFrameData frame, short value, bool reverse)
        {
            FrameAccessor.Add(frame, BitConverter.GetBytes(value), 2, (ByteOrdering.SystemOrder == frame.ByteOrder) ? reverse : !reverse);
        }

        /// <summary>
        /// Adds value to frame.
        /// </summary>
        /// <param name="frame">frame.</param>
        /// <param name="value">value.</param>
        public static void Add(IFrameData frame, ushort value)
        {
            FrameAccessor.Add(frame, BitConverter.GetBytes(value), 2, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));
        }

        /// <summary>
        /// Adds value to frame.
        /// </summary>
        /// <param name="frame">frame.</param>
        /// <param name="value">value.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        public static void Add(IFrameData frame, ushort value, bool reverse)
        {
            FrameAccessor.Add(frame, BitConverter.GetBytes(value), 2, (ByteOrdering.SystemOrder == frame.ByteOrder) ? reverse : !reverse);
        }

        /// <summary>
        /// Adds value to frame.
        /// </summary>
        /// <param name="frame">frame.</param>
        /// <param name="value">value.</param>
        public static void Add(IFrameData frame, int value)
        {
            FrameAccessor.Add(frame, BitConverter.GetBytes(value), 2, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));
        }

        /// <summary>
        /// Adds value to frame.
        /// </summary>
        /// <param name="frame">frame.</param>
        /// <param name="value">value.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        public static void Add(IFrameData frame, int value, bool reverse)
        {
            FrameAccessor.Add(frame, BitConverter.GetBytes(value), 4, (ByteOrdering.SystemOrder == frame.ByteOrder) ? reverse : !reverse);
        }

        /// <summary>
        /// Adds value to frame.
        /// </summary>
        /// <param name="frame">frame.</param>
        /// <param name="value">value.</param>
        public static void Add(IFrameData frame, uint value)
        {
            FrameAccessor.Add(frame, BitConverter.GetBytes(value), 4, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));
        }

        /// <summary>
        /// Adds value to frame.
        /// </summary>
        /// <param name="frame">frame.</param>
        /// <param name="value">value.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        public static void Add(IFrameData frame, uint value, bool reverse)
        {
            FrameAccessor.Add(frame, BitConverter.GetBytes(value), 4, (ByteOrdering.SystemOrder == frame.ByteOrder) ? reverse : !reverse);
        }

        /// <summary>
        /// Adds value to frame.
        /// </summary>
        /// <param name="frame">frame.</param>
        /// <param name="value">value.</param>
        public static void Add(IFrameData frame, long value)
        {
            FrameAccessor.Add(frame, BitConverter.GetBytes(value), 8, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));
        }

        /// <summary>
        /// Adds value to frame.
        /// </summary>
        /// <param name="frame">frame.</param>
        /// <param name="value">value.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        public static void Add(IFrameData frame, long value, bool reverse)
        {
            FrameAccessor.Add(frame, BitConverter.GetBytes(value), 8, (ByteOrdering.SystemOrder == frame.ByteOrder) ? reverse : !reverse);
        }

        /// <summary>
        /// Adds value to frame.
        /// </summary>
        /// <param name="frame">frame.</param>
        /// <param name="value">value.</param>
        public static void Add(IFrameData frame, ulong value)
        {
            FrameAccessor.Add(frame, BitConverter.GetBytes(value), 2, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));
        }

        /// <summary>
        /// Adds value to frame.
        /// </summary>
        /// <param name="frame">frame.</param>
        /// <param name="value">value.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        public static void Add(IFrameData frame, ulong value, bool reverse)
        {
            FrameAccessor.Add(frame, BitConverter.GetBytes(value), 2, (ByteOrdering.SystemOrder == frame.ByteOrder) ? reverse : !reverse);
        }

        /// <summary>
        /// Adds value to frame.
        /// </summary>
        /// <param name="frame">frame.</param>
        /// <param name="value">value.</param>
        public static void Add(IFrameData frame, float value)
        {
            FrameAccessor.Add(frame, BitConverter.GetBytes(value), 2, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));
        }

        /// <summary>
        /// Adds value to frame.
        /// </summary>
        /// <param name="frame">frame.</param>
        /// <param name="value">value.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        public static void Add(IFrameData frame, float value, bool reverse)
        {
            FrameAccessor.Add(frame, BitConverter.GetBytes(value), 2, (ByteOrdering.SystemOrder == frame.ByteOrder) ? reverse : !reverse);
        }

        /// <summary>
        /// Adds value to frame.
        /// </summary>
        /// <param name="frame">frame.</param>
        /// <param name="value">value.</param>
        public static void Add(IFrameData frame, double value)
        {
            FrameAccessor.Add(frame, BitConverter.GetBytes(value), 2, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));
        }

        /// <summary>
        /// Adds value to frame.
        /// </summary>
        /// <param name="frame">frame.</param>
        /// <param name="value">value.</param>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        public static void Add(IFrameData frame, double value, bool reverse)
        {
            FrameAccessor.Add(frame, BitConverter.GetBytes(value), 2, (ByteOrdering.SystemOrder == frame.ByteOrder) ? reverse : !reverse);
        }

        /// <summary>
        /// Adds value to frame.
        /// </summary>
        /// <param name="frame">frame.</param>
        /// <param name="value">value.</param>
        /// <param name="prefixLength">if set to <c>true</c> [prefix length].</param>
        public static void Add(IFrameData frame, string value, bool prefixLength)
        {
            byte[] newPayload = System.Text.Encoding.ASCII.GetBytes(value);

            // When prefixLength is set, the prefix is the 4 bytes of an int byte count, in the
            // frame's order, written before the payload.
            if (prefixLength)
                FrameAccessor.Add(frame, BitConverter.GetBytes(newPayload.Length), 2, (ByteOrdering.SystemOrder == frame.ByteOrder ? false : true));

            FrameAccessor.Add(frame, newPayload);
        }
        #endregion Add
        #endregion Methods
    }
}
