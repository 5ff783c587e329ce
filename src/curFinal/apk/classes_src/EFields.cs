// Ranking fields of a week in SRankDb.Info (singles, doubles).
internal partial class CWorldTour
{
    internal partial class SRank
    {
        internal enum EFields
        {
            /// <summary>
            /// Single is 0 and Double is 1, so keep this order for the week's fields.
            /// </summary>
            Single,
            Double
        }
    }
}
