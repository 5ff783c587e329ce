// The player scorings run from e_EOG_MostTitles to e_EOG_MostYearEndedNum1.
internal enum EEndOfGame
{
    e_EOG_BestCoach,
    e_EOG_MostTitles,
    e_EOG_MostWeekNum1,
    e_EOG_MostGrandSlam,
    e_EOG_MostYearEndedNum1,
    e_EOG_OverallScores
}
