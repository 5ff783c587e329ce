/// <summary>
/// Stored in one byte, e_Normal aliases e_Skill, value 0, the default.
/// </summary>
internal enum ETrainingKind : byte
{
    e_Skill,
    e_Body,
    e_Mental,
    e_Practice,
    e_Bundle,

    // Names other pieces give to the same values
    e_Normal = e_Skill
}
