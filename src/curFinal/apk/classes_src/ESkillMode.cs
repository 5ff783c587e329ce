internal enum ESkillMode
{
    e_SkillMode_Free,
    e_SkillMode_Fair,
    e_SkillMode_Realist
}
