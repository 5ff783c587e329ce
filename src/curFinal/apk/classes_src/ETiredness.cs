/// <summary>
/// Tiredness kinds valued 0 to 2; e_TN_Max, 3, gives their count.
/// </summary>
internal enum ETiredness
{
    e_TN_NormalStrike,
    e_TN_Acceleration,
    e_TN_Run,
    e_TN_Max
}
