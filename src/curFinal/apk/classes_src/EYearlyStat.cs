/// <summary>
/// Two index sets share this enum: player stats run 0 to 7 with count 8, and coach stats restart at
/// 0 with count 6, so e_Coach_CareerScore equals e_Ranking.
/// </summary>
internal enum EYearlyStat
{
    e_Ranking,
    e_Prize,
    e_Cash,
    e_MainTitle,
    e_JuniorRanking,
    e_JuniorTitle,
    e_Pad2,
    e_Pad1,
    e_NbYearlyPlayerStat,
    e_Coach_CareerScore = 0,
    e_Coach_Cash,
    e_Coach_Pad4,
    e_Coach_Pad3,
    e_Coach_Pad2,
    e_Coach_Pad1,
    e_NbYearlyCoachStat
}
