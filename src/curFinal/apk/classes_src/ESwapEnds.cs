internal enum ESwapEnds
{
    e_SwapEnds_None,
    e_SwapEnds_User,
    e_SwapEnds_Play
}
