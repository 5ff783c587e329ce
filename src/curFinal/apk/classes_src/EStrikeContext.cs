/// <summary>
/// The aliases equal e_Hitting (0) and e_Aiming (1), and e_Serving has none.
/// </summary>
internal enum EStrikeContext
{
    e_Hitting,
    e_Aiming,
    e_Serving,

    // Names other pieces give to the same values
    e_SC_SetStrike = e_Hitting,
    e_SC_Aiming = e_Aiming
}
