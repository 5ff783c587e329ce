/// <summary>
/// e_Normal and e_SS_Normal both equal e_SS_Rally, value 0, the default.
/// </summary>
internal enum EStrikeStance
{
    e_SS_Rally,
    e_SS_Volley,
    e_SS_Smash,

    // Names other pieces give to the same values
    e_Normal = e_SS_Rally,
    e_SS_Normal = e_SS_Rally
}
