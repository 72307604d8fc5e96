using System;
using System.Text;
using System.Globalization;
using System.Linq;

namespace Brimeto.GalneNix.Core
{
    /// <summary>
    /// Static utility class providing extension method for byte-array
    /// display.
    /// </summary>
    public static class ByteArrayPrinter
    {
        /// <summary>
        /// Provides a visual Hex Dump with each byte line up visually
        /// with its representation in ASCII.
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns>Formatted Hex Dump</returns>
        public static String PrettyPrint(this byte[] bytes)
        {
            // Bytes above 127 decode as '?' under ASCII, so the text row shows them that way.
            string bString = Encoding.ASCII.GetString(bytes, 0, bytes.Length);
            StringBuilder sb = new StringBuilder(bytes.Length * 6);
            StringBuilder sbAscii = new StringBuilder(bytes.Length * 6);

            // Each byte gives two characters in the text row plus two spaces of padding. The hex
            // row holds the byte value as two hex digits followed by two spaces, so byte 0x0A
            // gives "0A  ".
            for (int i = 0; i < bytes.Length; i += 0x1)
            {

                char d = bString[i];

                switch (d)
                {
                    case '\0':
                        sb.Append(@"\0");
                        break;
                    case '\n':
                        sb.Append(@"\n");
                        break;
                    case '\r':
                        sb.Append(@"\r");
                        break;
                    case '\t':
                        sb.Append(@"\t");
                        break;
                    default:
                        sb.Append(' ');
                        sb.Append((char.IsControl(d) ? ' ' : d));
                        break;
                }
                // Give it some padding between the bytes
                sb.Append(@"  ");

                // Dissect byte as hex for the 'ASCII dump'
                byte b = bytes[i];
                sbAscii.AppendFormat(CultureInfo.InvariantCulture, @"{0:X2}  ", b);
            }
            // Retrim those two annoying characters...
            if (bytes.Any())
            {
                // Drops the two trailing spaces of padding. This is skipped for an empty array,
                // which would otherwise make the length negative.
                sb.Length -= 0x2;
                sbAscii.Length -= 0x2;
            }
            // Each row starts on a line of its own, so the text row stands above the hex row.
            return string.Format("\n{0}\n{1}", sb, sbAscii);
        }
    }
}
