namespace Brimeto.GalneNix.Core.Framing
{
    /// <summary>
    /// Constants that are shared between any object that wants to pass a CSV (Comma Separated Values) encoded packet.
    /// </summary>
    public static class CSVFrameConstants
    {
        /// <summary>
        /// All readable, non-printable ASCII characters, all printable ASCII characters and space are considered valid.
        /// </summary>
        public const byte ValidCharactersRangeBegin = 0x20;

        /// <summary>
        /// All readable, non-printable ASCII characters, all printable ASCII characters and space are considered valid.
        /// </summary>
        public const byte ValidCharactersRangeEnd = 0xFE;

        /// <summary>
        /// Constants related to ASCII 0-9, A-Z, a-z characters.
        /// </summary>
        public static class ValidCharactersSentenceID
        {
            /// <summary>
            /// The UpperAlpha (65 'A') beginning value.
            /// </summary>
            public const byte UpperAlphaBegin = 0x41;
            /// <summary>
            /// The UpperAlpha (90 'Z') ending value.
            /// </summary>
            public const byte UpperAlphaEnd = 0x5A;

            /// <summary>
            /// The LowerAlpha (97 'a') beginning value.
            /// </summary>
            public const byte LowerAlphaBegin = 0x61;
            /// <summary>
            /// The LowerAlpha (122 'z') ending value.
            /// </summary>
            public const byte LowerAlphaEnd = 0x7A;

            /// <summary>
            /// The Numeric (48 '0') beginning value.
            /// </summary>
            public const byte NumericBegin = 0x30;
            /// <summary>
            /// The Numeric (57 '9') ending value.
            /// </summary>
            public const byte NumericEnd = 0x39;
        }

        /// <summary>
        /// Characters set aside as markers, so a frame body cannot use them as ordinary text. Four
        /// characters: exclamation mark, backslash, caret and tilde; the verbatim string keeps the
        /// backslash literal.
        /// </summary>
        public const string ReservedMarkers = @"!\^~";

        /// <summary>
        /// Byte values that frame a sentence: a field ends at Delimiter and a sentence ends with
        /// EOS1 followed by EOS2, so one sentence reads as "A,B\r\n" on the wire.
        /// </summary>
        public static class Markers
        {
            /// <summary>
            /// The end of sentence 1 character (carriage return (CR))
            /// </summary>
            public const byte EOS1 = 0x0D; // 13 '\r'
            /// <summary>
            /// The end of sentence 2 character (line feed (LF))
            /// </summary>
            public const byte EOS2 = 0x0A; // 10 '\n'
            /// <summary>
            /// The field delimiter (comma ',')
            /// </summary>
            public const byte Delimiter = 0x2C; // 44 ','
        }
    }
}
