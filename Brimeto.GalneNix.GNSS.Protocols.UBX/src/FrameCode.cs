/// <summary>
/// Code of an outgoing UBX message: its class in the high byte, its id in the low byte, as
/// FrameWriter writes them. Every code is cast from the hidden BitReader table, so no member is
/// named here.
/// </summary>
internal enum FrameCode : ushort
{
}
