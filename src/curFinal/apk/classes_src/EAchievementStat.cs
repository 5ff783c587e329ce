internal enum EAchievementStat
{
    e_Stat_PointWonWithReturner,
    e_Stat_WithCoach,
    e_Stat_WithoutCoach,
    e_Distance,
    e_WinOnline,
    e_WinSimpleOnline,
    e_WinDoubleOnline,
    EAS_DavisWinLocation,
    s_Aces,
    s_ServerBeatenOpponent,
    e_Career_NewYearEvent,
    e_Career_HighestCareerScore,
    Ace = s_Aces
}
