/// <summary>
/// Stored in one byte, e_Max is 3, three aliases equal e_None (0), and e_Computer equals e_AI (2).
/// </summary>
internal enum ESoul : byte
{
    e_None,
    e_Human,
    e_AI,
    e_Max,

    // Names other pieces give to the same values
    e_Computer = e_AI,
    e_NoType = e_None,
    se_None = e_None,
    e_Soul_Inactif = e_None
}
