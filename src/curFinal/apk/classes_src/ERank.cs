// Ranking kind of a career entry (CNbJava.e_NbRankingS: 52 weeks, race).
internal enum ERank : sbyte
{
    e_Rank52Weeks,
    e_Race,
    e_Rank_1000	// category rankings from the 1000 level up (CWorldTour.MakeEvent)
}
