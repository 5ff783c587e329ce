/// <summary>
/// e_MA_Off and e_MA_No are other names for e_MA_None (0).
/// </summary>
internal enum EMouseAim
{
    e_MA_None,
    e_MA_Run,
    e_MA_Strike,
    e_MA_Off = e_MA_None,
    e_MA_No = e_MA_None
}
