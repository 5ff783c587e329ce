/// <summary>
/// Values run 0 to 3, and the two aliases reuse 0 and 2, so a switch cannot list both names of a
/// pair.
/// </summary>
internal enum ERunPhase
{
    e_RP_OnSpot,
    e_RP_Accelerate,
    e_RP_DecelerateCool,
    e_RP_DecelerateHard,

    // Names other pieces give to the same values
    e_RP_Natural = e_RP_OnSpot,
    e_RP_Balance = e_RP_DecelerateCool
}
