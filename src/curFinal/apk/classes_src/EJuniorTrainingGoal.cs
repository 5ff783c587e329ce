/// <summary>
/// Stored as a byte; three training goals numbered 0 to 2, balanced first.
/// </summary>
internal enum EJuniorTrainingGoal : byte
{
    e_JTG_Balanced,
    e_JTG_Skill,
    e_JTG_Potential
}
