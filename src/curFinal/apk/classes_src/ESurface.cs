/// <summary>
/// Court surfaces valued 0 to 3; e_Surf_Max, 4, gives their count.
/// </summary>
internal enum ESurface
{
    e_Surf_Hard,
    e_Surf_Carpet,
    e_Surf_Clay,
    e_Surf_Grass,
    e_Surf_Max
}
