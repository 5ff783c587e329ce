// Ini Camera/FollowMode (default e_Normal).
internal enum EFollowMode
{
    e_FM_Auto,
    e_FM_NormalEnds,
    e_FM_Player1,
    e_FM_Player2,
    e_Normal = e_FM_Auto
}
