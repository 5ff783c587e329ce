// The game's typed array allocators: each allocates the array and constructs every element.
internal static class CArrayTe
{
    // -----
    internal static CPlayerBnk[] NewCPlayerBnk(int n) { return CArray.New<CPlayerBnk>(n, true); }
    /// <summary>
    /// Each wrapper fixes the element type and hands the counts and the construct flag to
    /// CArray.New; nothing else happens here.
    /// </summary>
    internal static SPlayerTour[] NewSPlayerTour(int n) { return CArray.New<SPlayerTour>(n, true); }
    internal static SCareer[] NewSCareer(int n) { return CArray.New<SCareer>(n, true); }
    /// <summary>
    /// Overloaded on the number of counts: two counts give a jagged array of n1 rows of n2
    /// elements. CPlayerBnk.Career is built with 2 and 52.
    /// </summary>
    internal static SCareer[][] NewSCareer(int n1, int n2) { return CArray.New<SCareer>(n1, n2, true); }
    internal static CSchedule[] NewCSchedule(int n) { return CArray.New<CSchedule>(n, true); }
    internal static CCourt.CStat[][] NewCStat(int n1, int n2) { return CArray.New<CCourt.CStat>(n1, n2, true); }
    internal static SSoundByFrame[][] NewSSoundByFrame(int n1, int n2) { return CArray.New<SSoundByFrame>(n1, n2, true); }
    internal static SStrikeResult[][] NewSStrikeResult(int n1, int n2) { return CArray.New<SStrikeResult>(n1, n2, true); }

    // -----
    internal static CCoach.SContract[] NewSContract(int n) { return CArray.New<CCoach.SContract>(n, true); }
    internal static CCoach.SHumanExtra[] NewSHumanExtra(int n) { return CArray.New<CCoach.SHumanExtra>(n, true); }
    internal static CCoach.SHumanExtra.SPlanning[] NewSPlanning(int n) { return CArray.New<CCoach.SHumanExtra.SPlanning>(n, true); }

    // -----
    internal static CWorldTour.CRank2Player[] NewCRank2Player(int n) { return CArray.New<CWorldTour.CRank2Player>(n, true); }
    internal static CWorldTour.SH2hMatch[] NewSH2hMatch(int n) { return CArray.New<CWorldTour.SH2hMatch>(n, true); }
    internal static CWorldTour.SHeadToHead[] NewSHeadToHead(int n) { return CArray.New<CWorldTour.SHeadToHead>(n, true); }
    internal static CWorldTour.SMatch[] NewSMatch(int n) { return CArray.New<CWorldTour.SMatch>(n, true); }
    /// <summary>
    /// Same name as the one-count NewSMatch; the number of arguments picks the flat or the jagged
    /// form.
    /// </summary>
    internal static CWorldTour.SMatch[][] NewSMatch(int n1, int n2) { return CArray.New<CWorldTour.SMatch>(n1, n2, true); }
    internal static CWorldTour.SRank[][] NewSRank(int n1, int n2) { return CArray.New<CWorldTour.SRank>(n1, n2, true); }
    internal static CWorldTour.SRankDb[] NewSRankDb(int n) { return CArray.New<CWorldTour.SRankDb>(n, true); }
    internal static CWorldTour.SReview[][] NewSReview(int n1, int n2) { return CArray.New<CWorldTour.SReview>(n1, n2, true); }
    /// <summary>
    /// STeam sits two levels deep, inside CWorldTour.SDavisCup.
    /// </summary>
    internal static CWorldTour.SDavisCup.STeam[] NewSTeam(int n) { return CArray.New<CWorldTour.SDavisCup.STeam>(n, true); }
    internal static CWorldTour.STournamentBnk[] NewSTournamentBnk(int n) { return CArray.New<CWorldTour.STournamentBnk>(n, true); }
    internal static CWorldTour.STournamentDbHeader[][] NewSTournamentDbHeader(int n1, int n2) { return CArray.New<CWorldTour.STournamentDbHeader>(n1, n2, true); }

    /// <summary>
    /// Three counts give n1 arrays, each holding n2 arrays of n3 elements.
    /// </summary>
    internal static CWorldTour.SRankInfoDb[][][] NewSRankInfoDb(int n1, int n2, int n3) { return CArray.New<CWorldTour.SRankInfoDb>(n1, n2, n3, true); }
}
