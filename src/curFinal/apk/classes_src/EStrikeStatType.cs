internal enum EStrikeStatType
{
    /// <summary>
    /// Because e_None is -1, e_Game starts at 0 and e_TypeMax is 6.
    /// </summary>
    e_None = -1,
    e_Game,
    e_Total,
    e_GameOut,
    e_TotalOut,
    e_GameWinner,
    e_TotalWinner,
    e_TypeMax,

    // Names other pieces give to the same values
    e_Winner = e_GameWinner
}
