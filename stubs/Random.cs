// Stand-in for UnityEngine.Random: the game only names it (using Random = UnityEngine.Random) and draws its numbers
// from its own CRandom.
namespace UnityEngine
{
    public static class Random
    {
    }
}
