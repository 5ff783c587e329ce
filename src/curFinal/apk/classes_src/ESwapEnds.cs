/// <summary>
/// e_SE_None aliases e_SwapEnds_None, 0, which is also the default value.
/// </summary>
internal enum ESwapEnds
{
    e_SwapEnds_None,
    e_SwapEnds_User,
    e_SwapEnds_Play,

    // Names other pieces give to the same values
    e_SE_None = e_SwapEnds_None
}
