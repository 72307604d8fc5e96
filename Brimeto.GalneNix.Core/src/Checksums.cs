using System;

namespace Brimeto.GalneNix.Core
{
    /// <summary>
    /// None of these methods checks its bounds; a null array or a range past the end throws from
    /// the array access.
    /// </summary>
    public static class Checksums
    {
        /// <summary>
        /// Compute a simple additive value of all bytes in the given array.
        /// </summary>
        /// <param name="data">The array of bytes to compute the checksum of.</param>
        /// <param name="reverse">If true, the checksum is subtracted instead of added.</param>
        /// <returns>The calculated checksum.</returns>
        public static Int32 SimpleAdditive(Byte[] data, Boolean reverse)
        {
            return SimpleAdditive(data, 0, data.Length, reverse);
        }

        /// <summary>
        /// Compute a simple addivity value of all bytes in the given array, 
        ///   beginning at startIndex, and ending when length bytes have 
        ///   been added.
        /// </summary>
        /// <param name="data">The array of bytes to compute the checksum of.</param>
        /// <param name="startIndex">Index of the first byte in the array to add.</param>
        /// <param name="length">Total number of bytes to add to the checksum.</param>
        /// <param name="reverse">If true, the checksum is subtracted instead of added.</param>
        /// <returns>The calculated checksum.</returns>
        public static Int32 SimpleAdditive(Byte[] data, Int32 startIndex, Int32 length, Boolean reverse)
        {
            // The sum is kept in an Int32, so overflow is not a concern for any realistic buffer;
            // the largest value per byte is 255.
            Int32 b = 0;
            // An empty range, or a length of zero or less, returns 0 because the loop never runs.
            for (Int32 start = startIndex, end = startIndex + length; start < end; start++)
            {
                b += data[start];
            }

            // The negated sum is meant for schemes where the data plus the checksum totals zero;
            // the low byte of -b added to the low byte of b gives 0 modulo 256.
            if (reverse)
                return -b;
            return b;
        }

        /// <summary>
        /// Compute a simple Exclusive OR function of all bytes in the given array.
        /// </summary>
        /// <param name="data">The array of bytes to compute the checksum of.</param>
        /// <returns>The calculated checksum.</returns>
        public static Byte SimpleXORByte(Byte[] data)
        {
            return SimpleXORByte(data, 0, data.Length);
        }

        /// <summary>
        /// Compute a simple Exclusive OR function of all bytes in the given array, 
        ///   beginning at startIndex, and ending when length bytes have 
        ///   been operated on.
        /// </summary>
        /// <param name="data">The array of bytes to compute the checksum of.</param>
        /// <param name="startIndex">Index of the first byte in the array to compute checksum on.</param>
        /// <param name="length">Total number of bytes to use in the checksum calculation.</param>
        /// <returns>The calculated checksum.</returns>
        public static Byte SimpleXORByte(Byte[] data, Int32 startIndex, Int32 length)
        {
            // XOR of an empty range is 0, and any byte that appears an even number of times
            // cancels out.
            Byte b = 0;
            for (Int32 start = startIndex, end = startIndex + length; start < end; start++)
            {
                b = (Byte)(b ^ data[start]);
            }
            return b;
        }

        /// <summary>
        /// Compute a checksum value for the data array given beginning 
        /// at the startIndex and ending when the length number of bytes have been 
        /// examined.
        /// </summary>
        /// <param name="data">The array of bytes to compute the checksum of.</param>
        /// <param name="startIndex">Index of first byte to begin computing checksum on.</param>
        /// <param name="length">Total number of bytes to use in the checksum calculation.</param>
        /// <returns>The calculated checksum.</returns>
        public static UInt16 RFC1145(Byte[] data, Int32 startIndex, Int32 length)
        {
            // Both accumulators are bytes, so each addition wraps modulo 256 rather than 255. For
            // bytes {1,2}: byte0 goes 1 then 3, byte1 goes 1 then 4, and the result is 0x0304.
            Byte byte0 = 0;
            Byte byte1 = 0;
            for (Int32 start = startIndex, end = startIndex + length; start < end; start++)
            {
                byte0 += data[start];
                // byte1 adds the running byte0 after every step, so it weights earlier bytes more
                // heavily and makes the result depend on byte order.
                byte1 += byte0;
            }

            // byte0 goes in the high byte and byte1 in the low byte; swapping the shift would
            // change every result.
            return (UInt16)((byte0 << 8) + byte1);
        }



    }
}
