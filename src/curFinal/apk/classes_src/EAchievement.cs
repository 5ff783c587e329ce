// The achievements the game unlocks; each value is the index of its Steam name in CGame.m_AchievementID
internal enum EAchievement
{
    e_ACH_WT_Breaker,
    e_Ach_BreakPointSavedWithAce = 36,          // SaveBreakPointWithAce
    e_Ach_BreakPointSaved3TimesInAnyGame = 37,  // Save3BreakPointInSameGameWithAce
    e_Ach_VolleyDropWinner = 42,                // VolleyDropShotWinner
    e_Ach_WinTieBreak = 41,                     // WinTieBreak
    e_Ach_VeryLongRallyWinner = 44,             // LongRally
    e_Ach_DoubleBagel = 38,                     // Win6_0
    e_Ach_DoubleBagled = 39,                    // Lose6_0
    e_Ach_Bagel = 39,                           // Lose6_0
    e_Ach_LosePointWithAceOnMatchPoint = 43,    // WinMatchAfterSavingMatchPoint
    e_Ach_TieTier = 41,                         // WinTieBreak
    e_Ach_Workaholic = 47,                      // Tactician
    e_Hack_TEM2 = 45,                           // Modding
    e_ACH_Apparemment_pas = 45,                 // Modding
    Achv_Davis_Cup = 34,                        // GrandSlam
    Achv_Grand_Slam = 33,                       // GrandSlamNonYear
    e_AI_1stDeal = 52,                          // AnOfferHeCantRefuse
    e_AI_1stPlayer = 51,                        // DanceWithTheStar
    e_AI_4Managed = 48,                         // ATeam
    e_AI_5Assist = 49,                          // FullyStaffed
    e_CC_Equip = 50,                            // WithTennisCourtView
    e_Achievement_Top1_Difficulty0 = 22,	// FlagPerformance unlocks Rank1_<difficulty> for the number one (Rank1_0..Rank1_4: 5 counts as 4)
    e_Achievement_Top1_Difficulty1,
    e_Achievement_Top1_Difficulty2,
    e_Achievement_Top1_Difficulty3,
    e_Achievement_Top1_Difficulty4,
    e_Achievement_Top10,                        // Rank10
    e_Achievement_Top20,
    e_Achievement_Top50,
    e_Achievement_Top100,
    e_Achievement_Top200,
    e_Achievement_Top500,
    Ace_DuringBreakPoint = e_Ach_BreakPointSavedWithAce,
    Ace_3BreakPointInOneGame = e_Ach_BreakPointSaved3TimesInAnyGame
}
