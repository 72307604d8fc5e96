/// <summary>
/// Five phases numbered consecutively from 0 through 4.
/// </summary>
internal enum Phase
{
    Stage0 = 0,
    Stage1,
    Stage2,
    Stage3,
    Stage4,
};
