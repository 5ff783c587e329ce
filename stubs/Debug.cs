// Stand-in for UnityEngine.Debug (Unity's log): writes the game's log lines to the standard error.
namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { System.Console.Error.WriteLine(message); }
    }
}
