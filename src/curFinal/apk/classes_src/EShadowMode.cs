/// <summary>
/// Shadow levels valued 0 to 4; e_Nb, 5, gives their count.
/// </summary>
internal enum EShadowMode
{
    e_Simple = 0,
    e_Normal = 1,
    e_AlsoNpc = 2,
    e_AllPlusStadium = 3,
    e_AllPlusCrowd = 4,
    e_Nb = 5
}
