/// <summary>
/// e_Max is 7, the number of stat kinds, and es_SrvFhSpin equals e_1stService, 5.
/// </summary>
internal enum EStrikeStat
{
    e_ForeHand,
    e_Backhand,
    e_VolleyFH,
    e_VolleyBH,
    e_Smash,
    e_1stService,
    e_2ndService,
    e_Max,

    // Names other pieces give to the same values
    es_SrvFhSpin = e_1stService
}
