using System;
using System.Text;

namespace Brimeto.GalneNix.Core
{
    /// <summary>
    /// Provides facilities for convienently looking at byte arrays as other, more complex data types.
    /// </summary>
    public static class ByteAccessor
    {
        #region Access Methods

        /// <summary>
        /// Check whether the byte array <paramref name="data"/> is too short to
        /// access a single byte at <paramref name="index"/>.
        /// </summary>
        /// <param name="data">The array of bytes to look into.</param>
        /// <param name="index">The index to check if it is near the end of the <paramref name="data"/> array.</param>
        /// <returns>true if the end of the <paramref name="data"/> array has been reached, false otherwise.</returns>
        public static Boolean IsEndOfData(Byte[] data, Int32 index)
        {
            // The length is one byte, so for any index this returns true once index >= data.Length.
            return IsEndOfData(data, index, sizeof(Byte));
        }

        /// <summary>
        /// Check whether there are at least <paramref name="length"/> bytes left in the
        /// byte arrray <paramref name="data"/> at <paramref name="index"/>.
        /// </summary>
        /// <param name="data">The array of bytes to look into.</param>
        /// <param name="index">The index to check if it is near the end of the <paramref name="data"/> array.</param>
        /// <param name="length">The number of bytes that are required in the array.</param>
        /// <returns>false if there are at least <paramref name="length"/> bytes at
        /// <paramref name="index"/> in the <paramref name="data"/> array, true otherwise.</returns>
        public static Boolean IsEndOfData(Byte[] data, Int32 index, Int32 length)
        {
            // This is a plain bounds test. For a 4-byte array, index 3 with length 1 gives
            // 4 <= 4, which is false, so it is not at the end; index 4 with length 1 returns
            // true because data[4] does not exist.
            return ((index + length <= data.Length) ? false : true);
        }


        /// <summary>
        /// Returns a byte array of sub array <paramref name="data"/> from
        /// the index <paramref name="index"/> of length <paramref name="length"/>.
        /// </summary>
        /// <param name="data">The byte array to look into.</param>
        /// <param name="index">The index to grab the byte array from.</param>
        /// <param name="length">The length of the sub byte array to grab.</param>
        /// <returns>The byte array as specified.</returns>
        public static Byte[] GetBytes(Byte[] data, ref Int32 index, Int32 length)
        {
            Byte[] value;
            Get(data, ref index, length, out value);
            return value;
        }

        /// <summary>
        /// Returns the char located in <paramref name="data"/> at
        /// the index <paramref name="index"/>.
        /// </summary>
        /// <param name="data">The byte array to look into.</param>
        /// <param name="index">The index to grab the char from.</param>
        /// <returns>The char as specified.</returns>
        public static Char GetChar(Byte[] data, ref Int32 index)
        {
            Char value;
            Get(data, ref index, out value);
            return value;
		}

		/// <summary>
		/// Returns a true or false based on the byte located at <paramref name="index"/>.
		/// </summary>
		/// <param name="data">The byte array to look into.</param>
		/// <param name="index">The index to grab the boolean from.</param>
		/// <returns>The boolean as specified.</returns>
		public static Boolean GetBool(this Byte[] data, ref Int32 index)
		{
			Boolean value;
			Get(data, ref index, out value);
			return value;
		}

        /// <summary>
        /// Get a byte value located at the array index <paramref name="index"/>
        /// of the <paramref name="data"/> array.  Throws an exception
        /// if there is insufficient data to grab the specified type.
        /// </summary>
        /// <param name="data">The data to grab the <see cref="System.Byte"/> from.</param>
        /// <param name="index">The index to grab the <see cref="System.Byte"/> from.</param>
        /// <returns>The <see cref="System.Byte"/></returns>
        /// <exception cref="System.IndexOutOfRangeException">
        /// Thrown when there's insuffieicnt room in the <paramref name="data"/> array to access
        /// a variable of type <see cref="System.Byte"/> at index <paramref name="index"/>.
        /// </exception>
        public static Byte GetByte(this Byte[] data, ref Int32 index)
        {
            Byte value;
            Get(data, ref index, out value);
            return value;
        }

        /// <summary>
        /// Get a 8-bit value located at the array index <paramref name="index"/>
        /// of the <paramref name="data"/> array.  Throws an exception
        /// if there is insufficient data to grab the specified type.
        /// </summary>
        /// <param name="data">The data to grab the <see cref="System.SByte"/> from.</param>
        /// <param name="index">The index to grab the <see cref="System.SByte"/> from.</param>
        /// <returns>The <see cref="System.SByte"/></returns>
        /// <exception cref="System.IndexOutOfRangeException">
        /// Thrown when there's insuffieicnt room in the <paramref name="data"/> array to access
        /// a variable of type <see cref="System.SByte"/> at index <paramref name="index"/>.
        /// </exception>
        public static SByte GetInt8(Byte[] data, ref Int32 index)
        {
            SByte value;
            Get(data, ref index, out value);
            return value;
        }

        /// <summary>
        /// This is the same as GetByte; it exists so the names line up with the signed readers.
        /// </summary>
        public static Byte GetUInt8(Byte[] data, ref Int32 index)
        {
            return GetByte(data, ref index);
        }

        public static Int16 GetInt16(this Byte[] data, ref Int32 index)
        {
            Int16 value;
            Get(data, ref index, out value);
            return value;
        }

        public static UInt16 GetUInt16(this Byte[] data, ref Int32 index)
        {
            UInt16 value;
            Get(data, ref index, out value);
            return value;
        }

        public static Int32 GetInt32(Byte[] data, ref Int32 index)
        {
            Int32 value;
            Get(data, ref index, out value);
            return value;
        }

        public static UInt32 GetUInt32(this Byte[] data, ref Int32 index)
        {
            UInt32 value;
            Get(data, ref index, out value);
            return value;
        }

        public static Int64 GetInt64(Byte[] data, ref Int32 index)
        {
            Int64 value;
            Get(data, ref index, out value);
            return value;
        }

        public static UInt64 GetUInt64(Byte[] data, ref Int32 index)
        {
            UInt64 value;
            Get(data, ref index, out value);
            return value;
        }

        public static Single GetFloat(Byte[] data, ref Int32 index)
        {
            Single value;
            Get(data, ref index, out value);
            return value;
        }

        public static Double GetDouble(Byte[] data, ref Int32 index)
        {
            Double value;
            Get(data, ref index, out value);
            return value;
        }

        public static string GetStringOneByteCount(Byte[] data, ref Int32 index)
        {
            String value;
            GetOneByteCount(data, ref index, out value);
            return value;
        }

        public static string GetStringTwoByteCount(this Byte[] data, ref Int32 index)
        {
            String value;
            GetTwoByteCount(data, ref index, out value);
            return value;
        }

        public static string GetStringFull(Byte[] data, ref Int32 index)
        {
            String value;
            GetFull(data, ref index, out value);
            return value;
        }

        public static System.Guid GetGuid(Byte[] data, ref Int32 index)
        {
            Guid value;
            Get(data, ref index, out value);
            return value;
        }

        public static System.DateTime GetDateTime(Byte[] data, ref Int32 index)
        {
            System.DateTime value;
            Get(data, ref index, out value);
            return value;
        }

        #endregion

        #region Get Methods

        /// <summary>
        /// Accesses the sub array of the <paramref name="data"/> array starting a index
        /// <paramref name="index"/>, placing in the result in <paramref name="value"/>, with
        /// a total array size <paramref name="length"/>.    
        /// 
        /// <para>This function assumes that the there array has no special byte ordering.</para>
        /// </summary>
        /// <param name="data">The byte array to grab the array from.</param>
        /// <param name="index">The index to begin grabbing the array at.</param>
        /// <param name="length">The size of the array to grab.</param>
        /// <param name="value">The resulting byte array</param>
        public static void Get(Byte[] data, ref Int32 index, Int32 length, out Byte[] value)
        {
            // The new array is allocated before the copy, so a negative length throws there and
            // index stays unchanged.
            Byte[] result = new Byte[length];
            Array.Copy(data, index, result, 0, length);

            value = result;

            // The cursor only moves after a successful copy, so a failed read leaves index where
            // it was.
            index += length;
        }

        /// <summary>
        /// Accesses the next 16-bits of the <paramref name="data"/> array, starting at index <paramref name="index"/>,
        /// placing it in <paramref name="value"/>, and incrementing <paramref name="index"/> by 
        /// the size of the variable.
        /// </summary>
        /// <param name="data">The byte array to grab the char from.</param>
        /// <param name="index">The byte offset to grab the char from.</param>
        /// <param name="value">The resulting char.</param>
        public static void Get(Byte[] data, ref Int32 index, out Char value)
        {
            // BitConverter reads two bytes in machine order, so this is UTF-16 code unit decoding,
            // not a single ASCII byte.
            value = BitConverter.ToChar(data, index);
            index += sizeof(System.Char);
		}

		public static void Get(Byte[] data, ref Int32 index, out Boolean value)
		{
			// Only the byte at index is examined; any nonzero value gives true.
			value = BitConverter.ToBoolean(data, index);
			index += sizeof(System.Boolean);
		}

        /// <summary>
        /// Accesses the next 8-bits of the <paramref name="data"/> array, starting at index <paramref name="index"/>,
        /// placing it in <paramref name="value"/>, and incrementing <paramref name="index"/> by 
        /// the size of the variable.
        /// <para>
        /// This method is different in that it does not assume a byte ordering.
        /// </para>
        /// </summary>
        /// <param name="data">The byte array to grab the variable from.</param>
        /// <param name="index">The byte offset to grab the variable from.</param>
        /// <param name="value">The resulting variable.</param>
        public static void Get(Byte[] data, ref Int32 index, out Byte value)
        {
            // The index is checked by the array access; a read past the end throws
            // IndexOutOfRangeException before index changes.
            value = data[index];
            index += sizeof(System.Byte);
        }

        /// <summary>
        /// Accesses the next 8-bits of the <paramref name="data"/> array, starting at index <paramref name="index"/>,
        /// placing it in <paramref name="value"/>, and incrementing <paramref name="index"/> by 
        /// the size of the variable.
        /// <para>
        /// This method is different in that it does not assume a byte ordering.
        /// </para>
        /// </summary>
        /// <param name="data">The byte array to grab the variable from.</param>
        /// <param name="index">The byte offset to grab the variable from.</param>
        /// <param name="value">The resulting variable.</param>
        public static void Get(Byte[] data, ref Int32 index, out SByte value)
        {
            // The cast reinterprets the bit pattern without a range check, so 0xFF becomes -1.
            value = (SByte)data[index];
            index += sizeof(System.SByte);
        }

        /// <summary>
        /// Accesses the next 16-bits of the <paramref name="data"/> array, starting at index <paramref name="index"/>,
        /// placing it in <paramref name="value"/>, and incrementing <paramref name="index"/> by 
        /// the size of the variable.  This method assumes that the byte order being sent is the
        /// same byte ordering as the running hardware.
        /// </summary>
        /// <param name="data">The byte array to grab the variable from.</param>
        /// <param name="index">The byte offset to grab the variable from.</param>
        /// <param name="value">The resulting variable.</param>
        public static void Get(Byte[] data, ref Int32 index, out Int16 value)
        {
            // BitConverter throws when fewer than two bytes remain at index, and the cursor is not
            // moved in that case.
            value = BitConverter.ToInt16(data, index);
            index += sizeof(System.Int16);
        }

        /// <summary>
        /// Accesses the next unsigned 16-bits of the <paramref name="data"/> array, starting at index <paramref name="index"/>,
        /// placing it in <paramref name="value"/>, and incrementing <paramref name="index"/> by 
        /// the size of the variable.  This method assumes that the byte order being sent is the
        /// same byte ordering as the running hardware.
        /// </summary>
        /// <param name="data">The byte array to grab the variable from.</param>
        /// <param name="index">The byte offset to grab the variable from.</param>
        /// <param name="value">The resulting variable.</param>
        public static void Get(Byte[] data, ref Int32 index, out UInt16 value)
        {
            value = BitConverter.ToUInt16(data, index);
            index += sizeof(System.UInt16);
        }

        /// <summary>
        /// Accesses the next 32-bit variable of the <paramref name="data"/> array, starting at 
        /// index <paramref name="index"/>, placing it in <paramref name="value"/>, and 
        /// incrementing <paramref name="index"/> by the size of the variable.
        /// This method assumes that the byte ordering is the same as the running hardware.
        /// </summary>
        /// <param name="data">The byte array to grab the variable from.</param>
        /// <param name="index">The byte offset to grab the variable from.</param>
        /// <param name="value">The resulting variable.</param>
        public static void Get(Byte[] data, ref Int32 index, out Int32 value)
        {
            value = BitConverter.ToInt32(data, index);
            index += sizeof(System.Int32);
        }

        /// <summary>
        /// Accesses the next unsigned 32-bit variable of the <paramref name="data"/> array, starting at 
        /// index <paramref name="index"/>, placing it in <paramref name="value"/>, and 
        /// incrementing <paramref name="index"/> by the size of the variable.
        /// This method assumes that the byte ordering is the same as the running hardware.
        /// </summary>
        /// <param name="data">The byte array to grab the variable from.</param>
        /// <param name="index">The byte offset to grab the variable from.</param>
        /// <param name="value">The resulting variable.</param>
        public static void Get(Byte[] data, ref Int32 index, out UInt32 value)
        {
            value = BitConverter.ToUInt32(data, index);
            index += sizeof(System.UInt32);
        }

        /// <summary>
        /// Accesses the next 64-bit variable of the <paramref name="data"/> by tes array, starting at 
        /// index <paramref name="index"/>, placing it in <paramref name="value"/>, and 
        /// incrementing <paramref name="index"/> by the size of the variable.
        /// This method assumes that the byte ordering is the same as the running hardware.
        /// </summary>
        /// <param name="data">The byte array to grab the variable from.</param>
        /// <param name="index">The byte offset to grab the variable from.</param>
        /// <param name="value">The resulting variable.</param>
        public static void Get(Byte[] data, ref Int32 index, out Int64 value)
        {
            // The value is read in the machine's own byte order; data in another order must go
            // through ByteOrdering.Convert afterwards.
            value = BitConverter.ToInt64(data, index);
            index += sizeof(System.Int64);
        }

        /// <summary>
        /// Accesses the next 64-bit unsigned variable of the <paramref name="data"/> by tes array, starting at 
        /// index <paramref name="index"/>, placing it in <paramref name="value"/>, and 
        /// incrementing <paramref name="index"/> by the size of the variable.
        /// This method assumes that the byte ordering is the same as the running hardware.
        /// </summary>
        /// <param name="data">The byte array to grab the variable from.</param>
        /// <param name="index">The byte offset to grab the variable from.</param>
        /// <param name="value">The resulting variable.</param>
        public static void Get(Byte[] data, ref Int32 index, out UInt64 value)
        {
            value = BitConverter.ToUInt64(data, index);
            index += sizeof(System.UInt64);
        }

        /// <summary>
        /// Accesses the next 32-bit floating point variable of the <paramref name="data"/> array, starting at 
        /// index <paramref name="index"/>, placing it in <paramref name="value"/>, and 
        /// incrementing <paramref name="index"/> by the size of the variable.
        /// This method assumes that the byte ordering is the same as the running hardware.
        /// </summary>
        /// <param name="data">The byte array to grab the variable from.</param>
        /// <param name="index">The byte offset to grab the variable from.</param>
        /// <param name="value">The resulting variable.</param>
        public static void Get(Byte[] data, ref Int32 index, out Single value)
        {
            value = BitConverter.ToSingle(data, index);
            index += sizeof(System.Single);
        }

        /// <summary>
        /// Accesses the next 64-bit floating point variable of the <paramref name="data"/> array, starting at 
        /// index <paramref name="index"/>, placing it in <paramref name="value"/>, and 
        /// incrementing <paramref name="index"/> by the size of the variable.
        /// This method assumes that the byte ordering is the same as the running hardware.
        /// </summary>
        /// <param name="data">The byte array to grab the variable from.</param>
        /// <param name="index">The byte offset to grab the variable from.</param>
        /// <param name="value">The resulting variable.</param>
        public static void Get(Byte[] data, ref Int32 index, out Double value)
        {
            value = BitConverter.ToDouble(data, index);
            index += sizeof(System.Double);
        }

        /// <summary>
        /// Accesses the string located at index <paramref name="index"/> in the array <paramref name="data"/>.   
        /// This method assumes that the first byte of the string is the count
        /// to the second string, such that data[0] is the first length value, and 
        /// data[data[0]+ 1], is the next length value.
        /// </summary>
        /// <param name="data">The byte array to grab the string from.</param>
        /// <param name="index">The byte offset to grab the string from.</param>
        /// <param name="value">The resulting string.</param>
        public static void GetOneByteCount(Byte[] data, ref Int32 index, out String value)
        {
            // null, not an empty string, is returned for a zero length, so callers must handle
            // null.
            value = null;

            Byte length = 0;
            // This reads the count and moves the cursor past it, so the text starts at the updated
            // index.
            Get(data, ref index, out length);

            // For bytes {3,'a','b','c'} the result is "abc" and index ends at 4; for {0} the
            // result is null and index ends at 1.
            if (length != 0)
            {
                // The count is in bytes, not characters, so multibyte UTF-8 text yields fewer
                // chars than the length.
                value = Encoding.UTF8.GetString(data, index, length);

                index += length;
            }
        }

        /// <summary>
        /// Accesses the string located at index <paramref name="index"/> in the array 
        /// <paramref name="data"/>.  This method assumes that the first two bytes of the string 
        /// is the count to the second string, such that data[0] is the first length value, 
        /// and data[data[0]+ 1], is the next length value.  
        /// </summary>
        /// <param name="data">The byte array to grab the string from.</param>
        /// <param name="index">The byte offset to grab the string from.</param>
        /// <param name="value">The resulting string.</param>
        public static void GetTwoByteCount(Byte[] data, ref Int32 index, out String value)
        {
            value = null;

            UInt16 length = 0;
            // The two-byte count is read in machine order, like every other multi-byte read here.
            Get(data, ref index, out length);

            if (length != 0)
            {
                value = Encoding.UTF8.GetString(data, index, length);

                index += length;
            }
        }

        /// <summary>
        /// Accesses the string located at index <paramref name="index"/> in the array
        /// <paramref name="data"/>.  This method assumes that the length of the string
        /// is stored before it as an Int32.
        /// </summary>
        /// <param name="data">The byte array to grab the string from.</param>
        /// <param name="index">The byte offset to grab the string from.</param>
        /// <param name="value">The resulting string.</param>
        public static void GetFull(Byte[] data, ref Int32 index, out String value)
        {
            value = null;

            Int32 length = 0;
            // A negative count makes GetString throw after the cursor has already moved past the
            // four count bytes.
            Get(data, ref index, out length);

            if (length != 0)
            {
                value = Encoding.UTF8.GetString(data, index, length);

                index += length;
            }
        }

        /// <summary>
        /// Accesses the GUID located at index <paramref name="index"/> in the array 
        /// <paramref name="data"/>.  
        /// </summary>
        /// <param name="data">The byte array to grab the string from.</param>
        /// <param name="index">The byte offset to grab the string from.</param>
        /// <param name="value">The resulting GUID.</param>
        public static void Get(Byte[] data, ref Int32 index, out Guid value)
        {
            // This is used only to obtain a 16-byte buffer, which is then fully overwritten.
            Byte[] guidBytes = Guid.Empty.ToByteArray();

            Array.Copy(data, index, guidBytes, 0, 16);

            // The Guid(byte[]) constructor uses its mixed-endian layout, so the bytes must match
            // what Guid.ToByteArray produces.
            value = new Guid(guidBytes);

            // This always advances by 16, the length of the Guid buffer.
            index += guidBytes.Length;
        }

        /// <summary>
        /// Accesses the DateTime located at index <paramref name="index"/> in the array 
        /// <paramref name="data"/>.  This assumes that the value is stored as a 64-bit
        /// binary DateTime value.
        /// </summary>
        /// <param name="data">The byte array to grab the DateTime from.</param>
        /// <param name="index">The byte offset to grab the DateTime from.</param>
        /// <param name="value">The resulting DateTime.</param>
        public static void Get(Byte[] data, ref Int32 index, out System.DateTime value)
        {
            Int64 temp = 0;
            Get(data, ref index, out temp);

            // FromBinary keeps the DateTimeKind stored in the upper bits, so the value must come
            // from DateTime.ToBinary, not a raw tick count.
            value = System.DateTime.FromBinary(temp);
        }



        #endregion
    }
}
