using System;

namespace Brimeto.GalneNix.Core
{
    /// <summary>
    /// Utility methods for byte ordering conversions.
    /// </summary>
    public static class ByteOrdering
    {
        /// <summary>
        /// Get the system's byte order.
        /// </summary>
        public static ByteOrderType SystemOrder
        {
            get
            {
                // BitConverter.IsLittleEndian reflects the running process, so this never returns
                // Unknown.
                return BitConverter.IsLittleEndian ? ByteOrderType.LittleEndian : ByteOrderType.BigEndian;
            }
        }

        /// <summary>
        /// Convert a short integer value into a value in the system's byte ordering.
        /// </summary>
        /// <param name="numval">The numeric value to be converted.</param>
        /// <param name="order">The byte ordering to be converted from.</param>
        /// <returns>A short integer value, converted to the system's byte order.</returns>
        /// <exception cref="ArgumentException">
        /// Thrown when an unknown byte ordering is 
        /// passed as the order parameter.
        /// </exception>
        public static short Convert(short numval, ByteOrderType order)
        {
            // Unknown is rejected before the comparison, because otherwise it would always differ
            // from SystemOrder and the bytes would be swapped silently.
            if (order == ByteOrderType.Unknown)
                throw new ArgumentException("Byte Order not understood");

            // Swapping is symmetric, so the same call converts either to or from the system order.
            // For example, 0x1234 read from a big-endian source on a little-endian machine becomes
            // 0x3412 as stored bytes and is returned as 0x1234.
            if (SystemOrder != order)
            {
                byte[] bytes = BitConverter.GetBytes(numval);
                Array.Reverse(bytes);
                return BitConverter.ToInt16(bytes, 0);
            }

            return numval;
        }

        /// <summary>
        /// Convert a unsigned short integer value into a value in the system's byte ordering.
        /// </summary>
        /// <param name="numval">The numeric value to be converted.</param>
        /// <param name="order">The byte ordering to be converted from.</param>
        /// <returns>An unsigned short integer value, converted to the system's byte order.</returns>
        /// <exception cref="ArgumentException">
        /// Thrown when an unknown byte ordering is 
        /// passed as the order parameter.
        /// </exception>
        public static ushort Convert(ushort numval, ByteOrderType order)
        {
            if (order == ByteOrderType.Unknown)
                throw new ArgumentException("Byte Order not understood");

            // The same rule as the short overload: it only swaps when the orders differ, and a
            // second swap restores the original value.
            if (SystemOrder != order)
            {
                byte[] bytes = BitConverter.GetBytes(numval);
                Array.Reverse(bytes);
                return BitConverter.ToUInt16(bytes, 0);
            }

            return numval;
        }

        /// <summary>
        /// Convert a integer value into a value in the system's byte ordering.
        /// </summary>
        /// <param name="numval">The numeric value to be converted.</param>
        /// <param name="order">The byte ordering to be converted from.</param>
        /// <returns>A integer value, converted to the system's byte order.</returns>
        /// <exception cref="ArgumentException">
        /// Thrown when an unknown byte ordering is 
        /// passed as the order parameter.
        /// </exception>
        public static int Convert(int numval, ByteOrderType order)
        {
            if (order == ByteOrderType.Unknown)
                throw new ArgumentException("Byte Order not understood");

            // Reversing all four bytes swaps the whole word, so 0x01020304 becomes 0x04030201, not
            // a swap of two 16-bit halves.
            if (SystemOrder != order)
            {
                byte[] bytes = BitConverter.GetBytes(numval);
                Array.Reverse(bytes);
                return BitConverter.ToInt32(bytes, 0);
            }

            return numval;
        }

        /// <summary>
        /// Convert a unsigned integer value into a value in the system's byte ordering.
        /// </summary>
        /// <param name="numval">The numeric value to be converted.</param>
        /// <param name="order">The byte ordering to be converted from.</param>
        /// <returns>An unsigned integer value, converted to the system's byte order.</returns>
        /// <exception cref="ArgumentException">
        /// Thrown when an unknown byte ordering is 
        /// passed as the order parameter.
        /// </exception>
        public static uint Convert(uint numval, ByteOrderType order)
        {
            if (order == ByteOrderType.Unknown)
                throw new ArgumentException("Byte Order not understood");

            if (SystemOrder != order)
            {
                byte[] bytes = BitConverter.GetBytes(numval);
                Array.Reverse(bytes);
                return BitConverter.ToUInt32(bytes, 0);
            }

            return numval;
        }

        /// <summary>
        /// Convert a long integer value into a value in the system's byte ordering.
        /// </summary>
        /// <param name="numval">The numeric value to be converted.</param>
        /// <param name="order">The byte ordering to be converted from.</param>
        /// <returns>A long integer value, converted to the system's byte order.</returns>
        /// <exception cref="ArgumentException">
        /// Thrown when an unknown byte ordering is 
        /// passed as the order parameter.
        /// </exception>
        public static long Convert(long numval, ByteOrderType order)
        {
            if (order == ByteOrderType.Unknown)
                throw new ArgumentException("Byte Order not understood");

            // All eight bytes are reversed, so the high and low 32-bit words change places as
            // well.
            if (SystemOrder != order)
            {
                byte[] bytes = BitConverter.GetBytes(numval);
                Array.Reverse(bytes);
                return BitConverter.ToInt64(bytes, 0);
            }

            return numval;
        }

        /// <summary>
        /// Convert a unsigned long integer value into a value in the system's byte ordering.
        /// </summary>
        /// <param name="numval">The numeric value to be converted.</param>
        /// <param name="order">The byte ordering to be converted from.</param>
        /// <returns>An unsigned long integer value, converted to the system's byte order.</returns>
        /// <exception cref="ArgumentException">
        /// Thrown when an unknown byte ordering is 
        /// passed as the order parameter.
        /// </exception>
        public static ulong Convert(ulong numval, ByteOrderType order)
        {
            if (order == ByteOrderType.Unknown)
                throw new ArgumentException("Byte Order not understood");

            if (SystemOrder != order)
            {
                byte[] bytes = BitConverter.GetBytes(numval);
                Array.Reverse(bytes);
                return BitConverter.ToUInt64(bytes, 0);
            }

            return numval;
        }


    }
}
