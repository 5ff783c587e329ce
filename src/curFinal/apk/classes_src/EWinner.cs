// SMatch.Winner (an sbyte): the side that won the match.
internal partial class CWorldTour
{
    internal partial class SMatch
    {
        internal enum EWinner : sbyte
        {
            Player1,
            Player2
        }
    }
}
