// Named by the World Tour's events (using static CInterface, CWorldTour.MakeEvent.cs), which use none of its members.
internal class CInterface
{
}
