/// <summary>
/// Sub-record IDs of the multi-part epoch message (the first byte of a FrameReceiver frame).
/// ReceivedDataFactory dispatches on the short names and each typed message checks its frame
/// against the upper-case name, so each pair below names one record. The wire values are not in
/// the first commit (several records are matched against ConstantTable values instead), so the
/// members are numbered in order here and do not match a real receiver.
/// </summary>
internal enum EpochSubtype
{
    None = 0,
    ReceiverStatus = 1,
    POSITIONXYZ = 2,
    Vector = POSITIONXYZ,
    Position = 3,
    QUATERNION = 4,
    Quaternion = QUATERNION,
    POSITIONLLH = 5,
    Point = POSITIONLLH,
    POSITIONVEND = 6,
    Imu = POSITIONVEND,
    EPVTTIME = 7,
    SUNSATELINFO = 8,
    SWEEPBATCH = 9
}
