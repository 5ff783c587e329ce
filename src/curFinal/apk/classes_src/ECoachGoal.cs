/// <summary>
/// Three coach goals, numbered 0 to 2 in the order listed.
/// </summary>
internal enum ECoachGoal
{
    e_CoachGoal_Stand,
    e_CoachGoal_Up,
    e_CoachGoal_Tourney
}
