// The stats the game counts; each value is the index of its Steam name in CGame.m_StatID
internal enum EAchievementStat
{
    e_Stat_PointWonWithReturner = 12,   // NbReturnWinner
    e_Stat_WithCoach = 18,              // NbRealtTimeWorldTourMatchCoached
    e_Stat_WithoutCoach = 19,           // NbRealtTimeWorldTourMatchPlayed
    e_Distance = 13,                    // RunDistance
    e_WinOnline = 15,                   // NbOnlineSingles
    e_WinSimpleOnline = 16,             // NbOnlineDoublesVs
    e_WinDoubleOnline = 17,             // NbOnlineDoublesCoop
    EAS_DavisWinLocation = 10,          // GrandSlamFlag
    s_Aces = 7,                         // NbAce
    s_ServerBeatenOpponent = 14,        // ShoulderHeightAccWinnerFH
    e_Career_NewYearEvent = 8,          // NbSeason
    e_Career_HighestCareerScore = 11,   // CareerScore
    Ace = s_Aces
}
