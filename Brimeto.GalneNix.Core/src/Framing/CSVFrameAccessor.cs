/*
 * Reads comma-separated fields out of a frame's stored bytes. Each call decodes the first
 * frame.Count bytes of frame.Store as ASCII and splits the whole text again, so reading several
 * fields repeats that work. Typed overloads take a ref target and overwrite it only when the field
 * is non-empty, so an empty field keeps the caller's value. The GetFieldX methods wrap these with
 * a zero start value.
 */
using System;
using System.Globalization;
using System.Text;

namespace Brimeto.GalneNix.Core.Framing
{
    public static class CSVFrameAccessor
    {
        public static void GetField(IFrameData frame, byte index, out String data)
        {
            String csv = Encoding.ASCII.GetString(frame.Store, 0, frame.Count);

            // Splitting is on every comma with no quoting, and fields keep any surrounding spaces.
            // An index past the last field throws IndexOutOfRangeException.
            data = csv.Split(',')[index];
        }

        /// <summary>
        /// An empty field leaves data untouched rather than setting an empty array.
        /// </summary>
        public static void GetField(IFrameData frame, byte index, ref byte[] data)
        {
            String value;
            GetField(frame, index, out value);
            if (!String.IsNullOrEmpty(value))
                data = Encoding.ASCII.GetBytes(value);
        }

        /// <summary>
        /// This overload and the byte one below take the ASCII code of the field's first character
        /// rather than parsing a number. A field of "7" gives 55, not 7, and later characters are
        /// ignored.
        /// </summary>
        public static void GetField(IFrameData frame, byte index, ref sbyte data)
        {
            String value;
            GetField(frame, index, out value);
            if (!String.IsNullOrEmpty(value))
                data = (SByte)Encoding.ASCII.GetBytes(value)[0];
        }

        public static void GetField(IFrameData frame, byte index, ref byte data)
        {
            String value;
            GetField(frame, index, out value);
            if (!String.IsNullOrEmpty(value))
                data = Encoding.ASCII.GetBytes(value)[0];
        }

        /// <summary>
        /// The numeric overloads parse with the caller's NumberStyles under the invariant culture.
        /// Bad text throws FormatException and out-of-range text throws OverflowException. With
        /// NumberStyles.HexNumber, "FF" gives 255 here in the byte form but -1 in this sbyte form.
        /// </summary>
        public static void GetField(IFrameData frame, byte index, ref sbyte data, NumberStyles style)
        {
            String value;
            GetField(frame, index, out value);
            if (!String.IsNullOrEmpty(value))
                data = sbyte.Parse(value, style, CultureInfo.InvariantCulture);
        }

        public static void GetField(IFrameData frame, byte index, ref byte data, NumberStyles style)
        {
            String value;
            GetField(frame, index, out value);
            if (!String.IsNullOrEmpty(value))
                data = byte.Parse(value, style, CultureInfo.InvariantCulture);
        }

        public static void GetField(IFrameData frame, byte index, ref short data, NumberStyles style)
        {
            String value;
            GetField(frame, index, out value);
            if (!String.IsNullOrEmpty(value))
                data = short.Parse(value, style, CultureInfo.InvariantCulture);
        }

        public static void GetField(IFrameData frame, byte index, ref ushort data, NumberStyles style)
        {
            String value;
            GetField(frame, index, out value);
            if (!String.IsNullOrEmpty(value))
                data = ushort.Parse(value, style, CultureInfo.InvariantCulture);
        }

        public static void GetField(IFrameData frame, byte index, ref int data, NumberStyles style)
        {
            String value;
            GetField(frame, index, out value);
            if (!String.IsNullOrEmpty(value))
                data = Int32.Parse(value, style, CultureInfo.InvariantCulture);
        }

        public static void GetField(IFrameData frame, byte index, ref uint data, NumberStyles style)
        {
            String value;
            GetField(frame, index, out value);
            if (!String.IsNullOrEmpty(value))
                data = UInt32.Parse(value, style, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The invariant culture means '.' is always the decimal separator, so "1.5" reads as 1.5
        /// whatever the machine's locale.
        /// </summary>
        public static void GetField(IFrameData frame, byte index, ref float data, NumberStyles style)
        {
            String value;
            GetField(frame, index, out value);
            if (!String.IsNullOrEmpty(value))
                data = float.Parse(value, style, CultureInfo.InvariantCulture);
        }

        public static void GetField(IFrameData frame, byte index, ref double data, NumberStyles style)
        {
            String value;
            GetField(frame, index, out value);
            if (!String.IsNullOrEmpty(value))
                data = Double.Parse(value, style, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The field must match format exactly under the invariant culture, otherwise ParseExact
        /// throws FormatException. An empty field keeps the caller's value.
        /// </summary>
        public static void GetField(IFrameData frame, byte index, ref DateTime data, String format)
        {
            String value;
            GetField(frame, index, out value);
            if (!String.IsNullOrEmpty(value))
                data = System.DateTime.ParseExact(value, format, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Unlike the ref overloads, this always returns a new array, so an empty field gives an
        /// empty array rather than null.
        /// </summary>
        public static byte[] GetField(IFrameData frame, byte index)
        {
            String value;
            GetField(frame, index, out value);
            return Encoding.ASCII.GetBytes(value);
        }

        /// <summary>
        /// These wrappers start from 0, so an empty field returns 0. Callers cannot tell that apart
        /// from a field that really holds zero.
        /// </summary>
        public static sbyte GetFieldSByte(IFrameData frame, byte index, NumberStyles style)
        {
            sbyte data = 0;
            GetField(frame, index, ref data, style);
            return data;
        }

        public static byte GetFieldByte(IFrameData frame, byte index, NumberStyles style)
        {
            byte data = 0;
            GetField(frame, index, ref data, style);
            return data;
        }

        public static short GetFieldInt16(IFrameData frame, byte index, NumberStyles style)
        {
            short data = 0;
            GetField(frame, index, ref data, style);
            return data;
        }

        public static ushort GetFieldUInt16(IFrameData frame, byte index, NumberStyles style)
        {
            ushort data = 0;
            GetField(frame, index, ref data, style);
            return data;
        }

        public static int GetFieldInt32(IFrameData frame, byte index, NumberStyles style)
        {
            int data = 0;
            GetField(frame, index, ref data, style);
            return data;
        }

        public static uint GetFieldUInt32(IFrameData frame, byte index, NumberStyles style)
        {
            uint data = 0;
            GetField(frame, index, ref data, style);
            return data;
        }

        public static Single GetFieldSingle(IFrameData frame, byte index, NumberStyles style)
        {
            Single data = 0;
            GetField(frame, index, ref data, style);
            return data;
        }

        public static double GetFieldDouble(IFrameData frame, byte index, NumberStyles style)
        {
            double data = 0;
            GetField(frame, index, ref data, style);
            return data;
        }
    }
}
