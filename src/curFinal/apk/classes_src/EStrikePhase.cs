/// <summary>
/// e_None is 0, so a default field reads as not striking, as both aliases say.
/// </summary>
internal enum EStrikePhase
{
    e_None,
    e_Before,
    e_After,

    // Names other pieces give to the same values
    e_SP_NotStriking = e_None,
    e_StrikePhase_Idle = e_None
}
