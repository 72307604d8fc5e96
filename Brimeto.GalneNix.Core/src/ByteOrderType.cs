namespace Brimeto.GalneNix.Core
{
    /// <summary>
    /// The byte order of multi-byte values in a frame or stream.
    /// </summary>
    public enum ByteOrderType
    {
        /// <summary>
        /// The byte order is not known.
        /// </summary>
        Unknown,
        /// <summary>
        /// Least significant byte first.
        /// </summary>
        LittleEndian,
        /// <summary>
        /// Most significant byte first.
        /// </summary>
        BigEndian,
        /// <summary>
        /// The order of the system (little endian).
        /// </summary>
        SystemOrder = LittleEndian,
        /// <summary>
        /// The network order (big endian).
        /// </summary>
        NetworkOrder = BigEndian,
        Intel = LittleEndian,
        LE = LittleEndian,
        LSB = LittleEndian,
        MSB = BigEndian
    }
}
