// The framework's counts of the career's tables (the "Java" names are the maker's), as the World Tour sizes them.
internal static class CNbJava
{
    internal const int e_Compet_Double  = 1;
    internal const int e_NbCompetS      = 2;                    // singles, doubles
    internal const int e_NbTourS        = (int)ETour.e_NbTour;  // pro, junior
    internal const int e_NbRankingS     = 2;                    // 52 weeks, race (ERank)
    internal const int e_NbSetS         = 5;
    internal const int e_NbWeekOfYear   = 52;
}
