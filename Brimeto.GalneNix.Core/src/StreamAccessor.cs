/*
 * Reads and writes primitives, strings, GUIDs and dates as raw bytes on a Stream, with each writer
 * producing the layout its matching reader expects. Numbers go through BitConverter in host byte
 * order, strings are UTF-8 behind a 1-, 2- or 4-byte length prefix, and dates travel as the 8-byte
 * ToBinary value. The Get, Get...Count and GetFull readers return false on a short stream, and the
 * GetInt32-style wrappers turn that false into EndOfStreamException. Multi-byte reads go through
 * ReadFull, so data arriving in pieces still decodes, and bytes read before a failure are not put
 * back.
 */
using System;
using System.IO;
using System.Text;

namespace Brimeto.GalneNix.Core
{
    /// <summary>
    /// Most writers are extension methods on Stream, but WriteOneByteCount and WriteFull are plain
    /// static calls, and none of the readers are extensions.
    /// </summary>
    public static class StreamAccessor
    {
        #region Gets
        /// <summary>
        /// Throws EndOfStreamException unless exactly length bytes arrive. Read is called
        /// repeatedly until length bytes have arrived or the stream ends.
        /// </summary>
        public static byte[] GetBytes(Stream stream, int length)
        {
            byte[] buffer;

            // Get reports a zero length as false too, because ReadFull then returns 0, so
            // GetBytes(stream, 0) throws EndOfStreamException instead of returning an empty array.
            if(!Get(stream, out buffer, length))
            {
                throw new EndOfStreamException();
            }

            return buffer;
        }

        /// <summary>
        /// Reads the two bytes that Write(Stream, char) emits.
        /// </summary>
        public static char GetChar(Stream stream)
        {
            char data;

            // A stream that ends after one byte gives false here, and that one byte stays
            // consumed.
            if(!Get(stream, out data))
            {
                throw new EndOfStreamException();
            }
            return data;
        }

        /// <summary>
        /// Reads one byte, and any nonzero byte gives true.
        /// </summary>
        public static bool GetBool(Stream stream)
        {
            bool data;

            if(!Get(stream, out data))
            {
                throw new EndOfStreamException();
            }
            return data;
        }

        public static byte GetByte(Stream stream)
        {
            byte data;

            if(!Get(stream, out data))
            {
                throw new EndOfStreamException();
            }
            return data;
        }

        public static sbyte GetInt8(Stream stream)
        {
            sbyte data;

            if(!Get(stream, out data))
            {
                throw new EndOfStreamException();
            }
            return data;
        }

        /// <summary>
        /// Same as GetByte; the name pairs with GetInt8.
        /// </summary>
        public static byte GetUInt8(Stream stream)
        {
            return GetByte(stream);
        }

        /// <summary>
        /// This and the numeric wrappers below call the matching Get overload and throw
        /// EndOfStreamException when it returns false, for example when only 2 of the 4 bytes of an
        /// int arrive.
        /// </summary>
        public static short GetInt16(Stream stream)
        {
            short data;

            if(!Get(stream, out data))
            {
                throw new EndOfStreamException();
            }
            return data;
        }

        public static ushort GetUInt16(Stream stream)
        {
            ushort data;

            if(!Get(stream, out data))
            {
                throw new EndOfStreamException();
            }
            return data;
        }

        public static int GetInt32(Stream stream)
        {
            int data;

            if(!Get(stream, out data))
            {
                throw new EndOfStreamException();
            }
            return data;
        }

        public static uint GetUInt32(Stream stream)
        {
            uint data;

            if(!Get(stream, out data))
            {
                throw new EndOfStreamException();
            }
            return data;
        }

        public static long GetInt64(Stream stream)
        {
            long data;

            if(!Get(stream, out data))
            {
                throw new EndOfStreamException();
            }
            return data;
        }

        public static ulong GetUInt64(Stream stream)
        {
            ulong data;

            if(!Get(stream, out data))
            {
                throw new EndOfStreamException();
            }
            return data;
        }

        public static float GetFloat(Stream stream)
        {
            float data;

            if(!Get(stream, out data))
            {
                throw new EndOfStreamException();
            }
            return data;
        }

        public static double GetDouble(Stream stream)
        {
            double data;

            if(!Get(stream, out data))
            {
                throw new EndOfStreamException();
            }
            return data;
        }

        /// <summary>
        /// Also throws EndOfStreamException when the count byte arrives but fewer text bytes
        /// follow; a count of 0 gives an empty string.
        /// </summary>
        public static string GetStringOneByteCount(Stream stream)
        {
            string data;

            if(!GetOneByteCount(stream, out data))
            {
                throw new EndOfStreamException();
            }
            return data;
        }

        /// <summary>
        /// The two-byte count allows up to 65535 UTF-8 bytes; any shortfall throws
        /// EndOfStreamException.
        /// </summary>
        public static string GetStringTwoByteCount(Stream stream)
        {
            string data;

            if(!GetTwoByteCount(stream, out data))
            {
                throw new EndOfStreamException();
            }
            return data;
        }

        /// <summary>
        /// Throws EndOfStreamException, not a format error, for a negative length prefix or one
        /// larger than what remains in a seekable stream, since GetFull reports both as false.
        /// </summary>
        public static string GetStringFull(Stream stream)
        {
            string data;

            if(!GetFull(stream, out data))
            {
                throw new EndOfStreamException();
            }
            return data;
        }

        /// <summary>
        /// Reads the 16 bytes that Write(Stream, Guid) produces.
        /// </summary>
        public static Guid GetGuid(Stream stream)
        {
            Guid data;

            if(!Get(stream, out data))
            {
                throw new EndOfStreamException();
            }
            return data;
        }

        /// <summary>
        /// Consumes 8 bytes, the same as GetInt64.
        /// </summary>
        public static DateTime GetDateTime(Stream stream)
        {
            DateTime data;

            if (!Get(stream, out data))
            {
                throw new EndOfStreamException();
            }
            return data;
        }

        /// <summary>
        /// Calls Read until length bytes have arrived or the stream ends. Returns false if the stream is at its end,
        /// and value is then null. Also returns false if fewer than length bytes came back, and
        /// value then keeps the partly filled array. A negative length fails in the array
        /// allocation.
        /// </summary>
        public static bool Get(Stream stream, out byte[] value, int length)
        {
            // A null stream throws NullReferenceException here and in every other reader, while
            // the writers simply return.
            if(stream == null)
            {
                throw new NullReferenceException();
            }

            value = new byte[length];

            // Bytes fill value from index 0; any tail that did not arrive stays zero.
            int count = ReadFull(stream, value, length);

            // Zero bytes read, whether the stream was already at its end or length was 0, clears
            // value to null.
            if(count <= 0)
            {
                value = null;
                return false;
            }

            // Here value still holds what did arrive, for example 3 of 8 bytes followed by zeros.
            if(count != length)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns how many bytes were placed at the start of buffer. Read may hand back fewer
        /// bytes than asked, so the loop keeps asking for the rest at the current offset, and only
        /// a Read of 0, the end of the stream, stops it early. For length 8 with deliveries of 3
        /// and then 5 bytes, count goes 3, then 8, and the loop ends.
        /// </summary>
        private static int ReadFull(Stream stream, byte[] buffer, int length)
        {
            int count = 0;
            int read;

            while (count < length && (read = stream.Read(buffer, count, length - count)) > 0)
            {
                count += read;
            }

            return count;
        }

        public static bool Get(Stream stream, out char value)
        {
            if (stream == null)
            {
                throw new NullReferenceException();
            }

            // value is set before any read so the out parameter is assigned on every return path;
            // callers see '\0' on failure.
            value = '\0';

            // A char is two bytes, as Write(Stream, char) and ByteAccessor give it.
            const int size = sizeof(char);

            byte[] buffer = new byte[size];

            if (ReadFull(stream, buffer, size) != size)
            {
                return false;
            }

            // BitConverter uses the host byte order, the same order Write(Stream, char) used, so a
            // round trip on one machine gives back the same char.
            value = BitConverter.ToChar(buffer, 0);
            return true;
        }

        public static bool Get(Stream stream, out bool value)
        {
            if(stream == null)
            {
                throw new NullReferenceException();
            }

            value = false;

            byte[] buffer = new byte[1];

            // A single Read call is enough for one byte, since Read returns 0 only at the end of
            // the stream.
            int count = stream.Read(buffer, 0, 1);

            if (count <= 0)
            {
                return false;
            }

            if (count != 1)
            {
                return false;
            }

            value = BitConverter.ToBoolean(buffer, 0);
            return true;
        }

        public static bool Get(Stream stream, out sbyte value)
        {
            if (stream == null)
            {
                throw new NullReferenceException();
            }

            value = 0;

            // ReadByte returns 0 to 255, or -1 at the end of the stream, so -1 is the only failure
            // signal.
            int data = stream.ReadByte();

            if (data == -1)
            {
                return false;
            }

            // The cast keeps the low 8 bits, so 200 becomes -56.
            value = (sbyte)data;
            return true;
        }

        public static bool Get(Stream stream, out byte value)
        {
            if(stream == null)
            {
                throw new NullReferenceException();
            }

            value = 0;

            int data = stream.ReadByte();

            // At the end of the stream value stays 0 and the method returns false rather than
            // throwing.
            if(data == -1)
            {
                return false;
            }

            // data is 0 to 255 here, so the cast loses nothing.
            value = (byte)data;
            return true;
        }

        public static bool Get(Stream stream, out short value)
        {
            if(stream == null)
            {
                throw new NullReferenceException();
            }

            value = 0;

            const int size = sizeof(short);

            byte[] buffer = new byte[size];

            // The numeric readers below all follow this pattern. They read until size bytes have
            // arrived, and a stream that ends first returns false with value left at 0.
            int count = ReadFull(stream, buffer, size);

            if(count <= 0)
            {
                return false;
            }

            if(count != size)
            {
                return false;
            }

            // Converts in host byte order: bytes 34 12 become 0x1234 on a little-endian machine.
            value = BitConverter.ToInt16(buffer, 0);
            return true;
        }

        public static bool Get(Stream stream, out ushort value)
        {
            if (stream == null)
            {
                throw new NullReferenceException();
            }

            value = 0;

            const int size = sizeof(ushort);

            byte[] buffer = new byte[size];

            int count = ReadFull(stream, buffer, size);

            if (count <= 0)
            {
                return false;
            }

            if (count != size)
            {
                return false;
            }

            value = BitConverter.ToUInt16(buffer, 0);
            return true;
        }

        public static bool Get(Stream stream, out int value)
        {
            if(stream == null)
            {
                throw new NullReferenceException();
            }

            value = 0;

            const int size = sizeof(int);

            byte[] buffer = new byte[size];

            int count = ReadFull(stream, buffer, size);

            if(count <= 0)
            {
                return false;
            }

            if(count != size)
            {
                return false;
            }

            value = BitConverter.ToInt32(buffer, 0);
            return true;
        }

        public static bool Get(Stream stream, out uint value)
        {
            if (stream == null)
            {
                throw new NullReferenceException();
            }

            value = 0;

            const int size = sizeof(uint);

            byte[] buffer = new byte[size];

            int count = ReadFull(stream, buffer, size);

            if (count <= 0)
            {
                return false;
            }

            if (count != size)
            {
                return false;
            }

            value = BitConverter.ToUInt32(buffer, 0);
            return true;
        }

        public static bool Get(Stream stream, out long value)
        {
            if(stream == null)
            {
                throw new NullReferenceException();
            }

            value = 0;

            const int size = sizeof(long);

            byte[] buffer = new byte[size];

            int count = ReadFull(stream, buffer, size);

            if(count <= 0)
            {
                return false;
            }

            if(count != size)
            {
                return false;
            }

            value = BitConverter.ToInt64(buffer, 0);
            return true;
        }

        public static bool Get(Stream stream, out ulong value)
        {
            if (stream == null)
            {
                throw new NullReferenceException();
            }

            value = 0;

            const int size = sizeof(ulong);

            byte[] buffer = new byte[size];

            int count = ReadFull(stream, buffer, size);

            if (count <= 0)
            {
                return false;
            }

            if (count != size)
            {
                return false;
            }

            value = BitConverter.ToUInt64(buffer, 0);
            return true;
        }

        public static bool Get(Stream stream, out float value)
        {
            if(stream == null)
            {
                throw new NullReferenceException();
            }

            value = 0;

            const int size = sizeof(float);

            byte[] buffer = new byte[size];

            int count = ReadFull(stream, buffer, size);

            if(count <= 0)
            {
                return false;
            }

            if(count != size)
            {
                return false;
            }

            // The 4 bytes are the raw IEEE 754 bit pattern, so NaN and infinities round-trip as
            // well.
            value = BitConverter.ToSingle(buffer, 0);
            return true;
        }

        public static bool Get(Stream stream, out double value)
        {
            if(stream == null)
            {
                throw new NullReferenceException();
            }

            value = 0;

            const int size = sizeof(double);

            byte[] buffer = new byte[size];

            int count = ReadFull(stream, buffer, size);

            if(count <= 0)
            {
                return false;
            }

            if(count != size)
            {
                return false;
            }

            value = BitConverter.ToDouble(buffer, 0);
            return true;
        }

        public static bool GetOneByteCount(Stream stream, out string value)
        {
            if(stream == null)
            {
                throw new NullReferenceException();
            }

            // value stays null on every false return, so a caller can tell failure from an empty
            // string.
            value = null;

            byte length;

            // A missing count byte fails before anything is allocated.
            if(!Get(stream, out length))
            {
                return false;
            }

            // A length byte of 0 yields an empty array and no bytes are read. The next check then
            // lets this through, and the result is an empty string rather than a failure.
            byte[] buffer = new byte[length];

            // For length 0 ReadFull returns at once without calling Read.
            int count = ReadFull(stream, buffer, length);

            if(count <= 0 && length > 0)
            {
                return false;
            }

            // A short read, for example count byte 5 but only 2 text bytes left, returns false
            // after consuming those 3 bytes.
            if(count != length)
            {
                return false;
            }

            // Bytes that are not valid UTF-8 do not fail here; GetString puts replacement
            // characters in their place.
            value = Encoding.UTF8.GetString(buffer);
            return true;
        }

        public static bool GetTwoByteCount(Stream stream, out string value)
        {
            if (stream == null)
            {
                throw new NullReferenceException();
            }

            value = null;

            ushort length;

            if (!Get(stream, out length))
            {
                return false;
            }

            // The ushort prefix caps this allocation at 65535 bytes.
            byte[] buffer = new byte[length];

            int count = ReadFull(stream, buffer, length);

            // Same checks as GetOneByteCount: a 0 prefix gives an empty string and any shortfall
            // gives false.
            if (count <= 0 && length > 0)
            {
                return false;
            }

            if (count != length)
            {
                return false;
            }

            value = Encoding.UTF8.GetString(buffer);
            return true;
        }

        public static bool GetFull(Stream stream, out string value)
        {
            if (stream == null)
            {
                throw new NullReferenceException();
            }

            value = null;

            int length;

            // The 4-byte prefix comes from Get(Stream, out int), in host byte order.
            if (!Get(stream, out length))
            {
                return false;
            }

            // The prefix is a signed int, so a negative value is turned away before it reaches the
            // array allocation.
            if (length < 0)
            {
                return false;
            }

            // On a seekable stream a prefix larger than what remains fails before allocation: with
            // 10 bytes left after the prefix, a length of 100 returns false. Non-seekable streams
            // skip this check and fail later when ReadFull comes up short.
            if (stream.CanSeek && length > stream.Length - stream.Position)
            {
                return false;
            }

            byte[] buffer = new byte[length];

            int count = ReadFull(stream, buffer, length);

            if (count <= 0 && length > 0)
            {
                return false;
            }

            // A short read on a non-seekable stream ends here, with the prefix and the partial
            // text already consumed.
            if (count != length)
            {
                return false;
            }

            value = Encoding.UTF8.GetString(buffer);
            return true;
        }

        public static bool Get(Stream stream, out Guid value)
        {
            if (stream == null)
            {
                throw new NullReferenceException();
            }

            value = Guid.Empty;

            // Guid.Empty.ToByteArray() serves only to get a 16-byte buffer, which ReadFull
            // overwrites.
            byte[] buffer = Guid.Empty.ToByteArray();

            int count = ReadFull(stream, buffer, buffer.Length);

            // An empty stream and a partial GUID both return false with value left as Guid.Empty.
            if (count <= 0)
            {
                return false;
            }

            if (count != buffer.Length)
            {
                return false;
            }

            // new Guid(byte[]) reads the same field layout that ToByteArray wrote, so
            // Write(Stream, Guid) round-trips.
            value = new Guid(buffer);
            return true;
        }

        public static bool Get(Stream stream, out DateTime value)
        {
            if(stream == null)
            {
                throw new NullReferenceException();
            }

            long data = 0;
            // new DateTime() equals DateTime.MinValue, the value left on failure.
            value = new DateTime();

            // Fails under the same conditions as Get(Stream, out long), leaving value at MinValue.
            if (!Get(stream, out data))
            {
                return false;
            }

            // The inverse of the ToBinary call in Write(Stream, DateTime), restoring both ticks
            // and Kind.
            value = DateTime.FromBinary(data);

            return true;
        }
        #endregion

        #region Puts
        /// <summary>
        /// Writes the bytes with no length prefix, so the reader has to know the length, as
        /// GetBytes does. A null stream, a null array or an empty array writes nothing.
        /// </summary>
        public static void Write(this Stream stream, byte[] data)
        {
            if(stream == null || data == null || data.Length == 0)
            {
                return;
            }

            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// BitConverter gives two bytes in host order, the layout GetChar reads.
        /// </summary>
        public static void Write(this Stream stream, char data)
        {
            if(stream == null)
            {
                return;
            }

            byte[] buffer = BitConverter.GetBytes(data);

            stream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// GetBytes(bool) gives one byte, 1 for true and 0 for false.
        /// </summary>
        public static void Write(this Stream stream, bool data)
        {
            if (stream == null)
            {
                return;
            }

            byte[] buffer = BitConverter.GetBytes(data);

            stream.Write(buffer, 0, buffer.Length);
        }

        public static void Write(this Stream stream, byte data)
        {
            if(stream == null)
            {
                return;
            }

            byte[] buffer = new byte[1] { data };

            stream.Write(buffer, 0, buffer.Length);
        }

        public static void Write(this Stream stream, sbyte data)
        {
            if (stream == null)
            {
                return;
            }

            // The cast keeps the bit pattern, so -1 is written as 0xFF and GetInt8 turns it back
            // into -1.
            byte[] buffer = new byte[1] { (byte)data };

            stream.Write(buffer, 0, buffer.Length);
        }

        public static void Write(this Stream stream, short data)
        {
            if(stream == null)
            {
                return;
            }

            // This and the numeric writers below emit exactly sizeof the type in bytes: 2 for
            // short and ushort, 4 for int, uint and float, 8 for long, ulong and double.
            byte[] buffer = BitConverter.GetBytes(data);

            stream.Write(buffer, 0, buffer.Length);
        }

        public static void Write(this Stream stream, ushort data)
        {
            if (stream == null)
            {
                return;
            }

            byte[] buffer = BitConverter.GetBytes(data);

            stream.Write(buffer, 0, buffer.Length);
        }

        public static void Write(this Stream stream, int data)
        {
            if(stream == null)
            {
                return;
            }

            byte[] buffer = BitConverter.GetBytes(data);

            stream.Write(buffer, 0, buffer.Length);
        }

        public static void Write(this Stream stream, uint data)
        {
            if (stream == null)
            {
                return;
            }

            byte[] buffer = BitConverter.GetBytes(data);

            stream.Write(buffer, 0, buffer.Length);
        }

        public static void Write(this Stream stream, long data)
        {
            if(stream == null)
            {
                return;
            }

            byte[] buffer = BitConverter.GetBytes(data);

            stream.Write(buffer, 0, buffer.Length);
        }

        public static void Write(this Stream stream, ulong data)
        {
            if (stream == null)
            {
                return;
            }

            byte[] buffer = BitConverter.GetBytes(data);

            stream.Write(buffer, 0, buffer.Length);
        }

        public static void Write(this Stream stream, float data)
        {
            if(stream == null)
            {
                return;
            }

            byte[] buffer = BitConverter.GetBytes(data);

            stream.Write(buffer, 0, buffer.Length);
        }

        public static void Write(this Stream stream, double data)
        {
            if(stream == null)
            {
                return;
            }

            byte[] buffer = BitConverter.GetBytes(data);

            stream.Write(buffer, 0, buffer.Length);
        }

        public static void WriteOneByteCount(Stream stream, string data)
        {
            if(stream == null)
            {
                return;
            }

            // The prefix is the UTF-8 byte count, truncated to 8 bits, and the number of
            // bytes written equals that count. For example, "abc" becomes
            // 03 61 62 63. A null string and an empty string both become a lone 0 byte, and both
            // read back as an empty string.
            byte length = !string.IsNullOrEmpty(data) ? (byte)Encoding.UTF8.GetByteCount(data) : (byte)0;

            stream.WriteByte(length);

            if(length <= 0)
            {
                return;
            }

            byte[] buffer = Encoding.UTF8.GetBytes(data);

            stream.Write(buffer, 0, length);
        }

        public static void WriteTwoByteCount(this Stream stream, string data)
        {
            if (stream == null)
            {
                return;
            }

            // Same layout as WriteOneByteCount, but with a two-byte prefix, so byte counts
            // are truncated to 16 bits.
            ushort length = !string.IsNullOrEmpty(data) ? (ushort)Encoding.UTF8.GetByteCount(data) : (ushort)0;

            // The prefix is written in host order, for example a 300-byte count as 2C 01 on a
            // little-endian machine, which GetTwoByteCount reads back.
            byte[] array = BitConverter.GetBytes(length);

            stream.Write(array, 0, array.Length);

            if (length <= 0)
            {
                return;
            }

            byte[] buffer = Encoding.UTF8.GetBytes(data);

            stream.Write(buffer, 0, length);
        }

        public static void WriteFull(Stream stream, string data)
        {
            if (stream == null)
            {
                return;
            }

            // The prefix is the full UTF-8 byte count as a 4-byte int, with no truncation. For
            // example, "abc" gives 03 00 00 00 61 62 63 on a little-endian machine, and null or
            // empty text gives four zero bytes.
            int length = !string.IsNullOrEmpty(data) ? Encoding.UTF8.GetByteCount(data) : 0;

            byte[] array = BitConverter.GetBytes(length);

            stream.Write(array, 0, array.Length);

            if (length <= 0)
            {
                return;
            }

            byte[] buffer = Encoding.UTF8.GetBytes(data);

            // Writes exactly the byte count the prefix promised, so GetFull reads the text and
            // stops at its end.
            stream.Write(buffer, 0, length);
        }

        public static void Write(this Stream stream, Guid data)
        {
            if (stream == null)
            {
                return;
            }

            // ToByteArray gives 16 bytes, the length Get(Stream, out Guid) reads.
            byte[] buffer = data.ToByteArray();

            stream.Write(buffer, 0, buffer.Length);
        }

        public static void Write(this Stream stream, DateTime data)
        {
            if(stream == null)
            {
                return;
            }

            // ToBinary packs ticks and Kind into one long, written as 8 bytes.
            byte[] buffer = BitConverter.GetBytes(data.ToBinary());

            stream.Write(buffer, 0, buffer.Length);
        }
        #endregion
    }
}
