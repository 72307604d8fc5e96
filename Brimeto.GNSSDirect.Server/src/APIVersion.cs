namespace Brimeto.GNSSDirect.Server
{
    /// <summary>
    /// Version byte that v2 packets carry in their frame header; the first frame of a connection
    /// picks the packet data handler by it.
    /// </summary>
    public enum APIVersion : byte
    {
        DirectServerV2 = 2,
    }

    /// <summary>
    /// Version byte of v1 system packets. It equals the version byte of v1 GNSS packets, so a
    /// client's framer, which keeps to the version of its first frame, takes both.
    /// </summary>
    public enum PacketCategory : byte
    {
        System = 1,
    }

    /// <summary>
    /// Offsets within the packet data a handler is given. The framer strips the header, so the
    /// data starts at 0.
    /// </summary>
    public enum PacketOffset
    {
        DATA = 0,
    }
}
