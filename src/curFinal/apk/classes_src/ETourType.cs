/// <summary>
/// Tour types valued 0 to 3; e_TT_Nb, 4, gives their count.
/// </summary>
internal enum ETourType
{
    e_TT_Main,
    e_TT_Challenger,
    e_TT_Future,
    e_TT_Junior,
    e_TT_Nb
}
