/// <summary>
/// Stored as a byte; e_JSG_Equilibrium is another name for e_JSG_Balanced (0).
/// </summary>
internal enum EJuniorSkillGoal : byte
{
    e_JSG_Balanced,
    e_JSG_Power,
    e_JSG_Consistency,
    e_JSG_Precision,
    e_JSG_Equilibrium = e_JSG_Balanced
}
