/*
 * Returns a copy of a string with every character for which Char.IsWhiteSpace is true removed,
 * keeping the other characters in order.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace Brimeto.GalneNix.Core
{
    public static class RemoveWhitespaceExtension
    {
        public static string RemoveWhitespace(this string input)
        {
            // A null input throws here, on input.Length, before anything is read.
            StringBuilder sb = new StringBuilder(input.Length);

            using (StringReader sr = new StringReader(input))
            {
                // Reads exactly once per character, so Read never reaches the end of the string.
                for (int i = 0; i < input.Length; i++)
                {
                    ushort value = (ushort)sr.Read();

                    unchecked
                    {
                        char c = (char)value;
                        if (!Char.IsWhiteSpace(c))
                        {
                            sb.Append(c);
                        }
                    }
                }
            }

            return sb.ToString();
        }
    }
}
