// Stand-in for UnityEngine.Debug (Unity's log): writes the game's log lines to the standard error and counts the errors.
namespace UnityEngine
{
    public static class Debug
    {
        public static int errorCount;

        public static void Log(object message) { System.Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { System.Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { errorCount++; System.Console.Error.WriteLine("Error: " + message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
    }
}
