internal enum ETrainingKind : byte
{
    e_Skill,
    e_Body,
    e_Mental,
    e_Practice,
    e_Bundle
}
