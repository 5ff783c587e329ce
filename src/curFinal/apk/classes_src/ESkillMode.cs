/// <summary>
/// e_SkillMode_None aliases Free, so both read as 0, the default value.
/// </summary>
internal enum ESkillMode
{
    e_SkillMode_Free,
    e_SkillMode_Fair,
    e_SkillMode_Realist,

    // Names other pieces give to the same values
    e_SkillMode_None = e_SkillMode_Free
}
