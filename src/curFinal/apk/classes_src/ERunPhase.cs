internal enum ERunPhase
{
    e_RP_OnSpot,
    e_RP_Accelerate,
    e_RP_DecelerateCool,
    e_RP_DecelerateHard
}
