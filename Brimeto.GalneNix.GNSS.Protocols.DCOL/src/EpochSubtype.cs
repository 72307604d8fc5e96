/// <summary>
/// Sub-record IDs of the multi-part epoch message (the first byte of a FrameReceiver frame).
/// ReceivedDataFactory dispatches on the short names and each typed message checks its frame
/// against the upper-case name, so each pair below names one record. None, ReceiverStatus and
/// Vector take the values ReceiverDataFactory switches on; Quaternion and Imu sit 1 and 4 after
/// Position as there. The other wire values are hidden (several records are matched against
/// ConstantTable values instead), so the remaining members are numbered on in order and do not
/// match a real receiver.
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
    POSITIONVEND = 7,
    Imu = POSITIONVEND,
    EPVTTIME = 8,
    SUNSATELINFO = 9,
    SWEEPBATCH = 10
}
