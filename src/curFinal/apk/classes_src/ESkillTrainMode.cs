/// <summary>
/// Two negative values come before e_None at 0; e_Linear is 1 and e_Exponential is 2.
/// </summary>
internal enum ESkillTrainMode
{
    e_NotCountEvenForCPU = -2,
    e_NotCountForPoint = -1,
    e_None,
    e_Linear,
    e_Exponential
}
