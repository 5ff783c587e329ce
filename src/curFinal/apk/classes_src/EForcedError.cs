/// <summary>
/// Four forced error kinds, 0 to 3, with e_FE_None as 0.
/// </summary>
internal enum EForcedError
{
    e_FE_None,
    e_FE_Possible,
    e_FE_CountAsWinnerForOpponent,
    e_FE_CountAsWinner
}
