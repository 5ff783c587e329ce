// Round numbers that RebuildCareer takes beside the real rounds.
internal partial class CWorldTour
{
    internal partial class SCompetition
    {
        /// <summary>
        /// The explicit 10 keeps this number fixed whatever members are added above it.
        /// </summary>
        internal enum EReviewIndex
        {
            e_RevIdx_OldChampion = 10     // the title holder of a past year who is not in the result
        }
    }
}
