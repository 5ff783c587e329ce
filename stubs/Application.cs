// Stand-in for UnityEngine.Application (with LogType and StackTraceLogType): quitting through the player loop,
// screenshots written as PNG files of the undrawn screen, URLs logged instead of opened, the log's stack trace setting.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error = 0, Warning = 2, Log = 3 }

    public enum StackTraceLogType { None = 0, ScriptOnly = 1 }

    public enum RuntimePlatform { LinuxPlayer = 13, WebGLPlayer = 17 }

    public static class Application
    {
        // A standalone player on this machine; its log goes to the standard error, so there is no log file
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string consoleLogPath { get { return string.Empty; } }

        internal static readonly Dictionary<LogType, StackTraceLogType> m_StackTrace = new Dictionary<LogType, StackTraceLogType>();
        private static string s_ScreenshotFile;
        private static int s_ScreenshotSize;

        public static bool runInBackground { get; set; }

        // The application quits at the end of the frame, after OnApplicationQuit, unless a script calls CancelQuit
        public static void Quit() { PlayerLoopStandIn.m_QuitRequested = true; }
        public static void CancelQuit() { PlayerLoopStandIn.m_QuitCancelled = true; }

        // Written at the end of the frame, superSize times the screen's size
        public static void CaptureScreenshot(string filename, int superSize)
        {
            s_ScreenshotFile = filename;
            s_ScreenshotSize = Mathf.Max(1, superSize);
        }

        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { m_StackTrace[logType] = stackTraceType; }

        // No run opens an outside program or host: the URL is logged
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

        internal static void TakePendingScreenshot()
        {
            if (s_ScreenshotFile == null) return;
            var shot = new Texture2D(Screen.width * s_ScreenshotSize, Screen.height * s_ScreenshotSize, TextureFormat.RGB24, false);
            shot.Fill(Camera.m_ScreenColor);
            File.WriteAllBytes(s_ScreenshotFile, shot.EncodeToPNG());
            s_ScreenshotFile = null;
        }
    }
}
