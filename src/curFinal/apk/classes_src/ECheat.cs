// CCourt.m_CheatMode holds several at once; demos store it as a byte.
[System.Flags]
internal enum ECheat
{
    e_None = 0,
    e_Cheat_WinAllPoint = 1,
    e_Cheat_HiSpeed = 2,
    e_Cheat_WinSet = 4,
    e_Cheat_Bozo = 8,
    e_Cheat_Kill = 16,
    e_BallWind = 32
}
