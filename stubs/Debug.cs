// Stand-in for UnityEngine.Debug (Unity's log): writes the game's log lines to the standard error, with a stack trace
// where Application.SetStackTraceLogType asked for one, and counts the errors.
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    public static class Debug
    {
        public static int errorCount;

        public static void Log(object message) { Write(LogType.Log, string.Empty, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, "Warning: ", message); }
        public static void LogError(object message) { Interlocked.Increment(ref errorCount); Write(LogType.Error, "Error: ", message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }

        private static void Write(LogType type, string prefix, object message)
        {
            string text = prefix + message;
            if (Application.m_StackTrace.TryGetValue(type, out StackTraceLogType trace) && trace != StackTraceLogType.None)
                text += "\n" + new StackTrace(2, false);
            System.Console.Error.WriteLine(text);
        }
    }
}
