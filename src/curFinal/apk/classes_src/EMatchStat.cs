// Index of CStat.m_Stat (35 entries), as CCourt fills them (NewPoint, CountWinner, LastStrikeOut, SetHudInfo) and
// CStat.Save reads them back: 0-4 the serve counts, 5 the fastest serve, 6/7 the sums of the 1st/2nd serve speeds, 8 aces,
// 9 double faults, 10-12 winners and errors, 13/14 break points converted/faced, 15/16 net points won/played, 17/18
// baseline points won/played, 19 points won, 20-23 serve-and-volley points, 24-26 rallies won by length, 27/28 set and
// match points saved, 29 return winners, 30 games with a break point, 31/32 drop shot winners, 33/34 strikes and rallies.
internal enum EMatchStat
{
    e_MS_1stServeIn = 0,
    e_MS_1stServeWon = 1,
    e_MS_1stServeTotal = 2,
    e_MS_2ndServeIn = 3,
    e_MS_2ndServeWon = 4,
    e_MS_FastestServe = 5,
    e_MS_Avr1stServeSpeed = 6,
    e_MS_Avr2ndServeSpeed = 7,
    e_MS_Ace = 8,
    e_MS_DoubleFaults = 9,
    e_MS_Winner = 10,
    e_MS_ForcedError = 11,
    e_MS_UnforcedError = 12,
    e_MS_BreakPointConverted = 13,
    e_MS_BreakPointPlayed = 14,
    e_MS_NetApproachWon = 15,
    e_MS_NetApproachTotal = 16,
    e_MS_TotalPoint = 19,
    e_MS_ShortRallyWon = 24,
    e_MS_MediumRallyWon = 25,
    e_MS_LongRallyWon = 26,
    e_MS_SetPointSaved = 27,
    e_MS_MatchPointSaved = 28,
    e_MS_ReturnWinner = 29,
    e_MS_GameWithBreakPoint = 30,
    e_MS_TotalRallyStrikes = 33,
    e_MS_TotalRally = 34,

    // Names other pieces give: a point won by a strike that is not a serve; the one stat CCourt.UpdateStat takes as the
    // greatest over the sets instead of their sum (the fastest serve is the only one kept as a maximum)
    e_MS_WinnerOppError = e_MS_Winner,
    e_MS_LongestRally = e_MS_FastestServe
}
