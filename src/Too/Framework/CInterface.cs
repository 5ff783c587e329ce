// A player's input as the network sends it; the World Tour's events name it (using static CInterface) and use none
// of its members.
internal class CInterface
{
}
