/// <summary>
/// Id of a received UBX message: the frame's class in the high byte, its id in the low byte
/// (UBXFrameReceiver sets ID so).
/// </summary>
/// <remarks>
/// Each decoder takes its id from the hidden BitReader table, <c>(FrameId)BitReader.bas(n)</c>,
/// and the real ids are not known here. Each named member holds the same value its decoder class
/// gets, which with the BitReader stand-in is the number n, so a member and its decoder always
/// agree; they are not the device's message ids.
/// </remarks>
internal enum FrameId : ushort
{
    SensorMessage = 0,
    CounterMessage = 10,
    GroupedFrameMessage = 11,
    CountersMessage = 12,
    PositionMessage = 13,
    TrackMessage = 14,
    ChannelStatusFrame = 15,
    PositionFrame = 17,
    TimeFrame = 18,
    TrackFrame = 19,
    StatusReport = 20,
    ChannelReport = 21,
    SatelliteReport = 22,
}
