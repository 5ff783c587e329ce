using System;
using System.Diagnostics;
using System.IO;
using System.Text;

// The program as a player runs it: example/ in a process of its own, with its own profile folder, fed lines on its
// standard input; its screens (standard output) and its log (standard error) are kept for the test to read.
public sealed class GameProcess : IDisposable
{
    public readonly string Profile = Path.Combine(Path.GetTempPath(), "tem2-run-" + Guid.NewGuid().ToString("N"));
    public string Screens = string.Empty, Log = string.Empty;

    public GameProcess() { Directory.CreateDirectory(Profile); }

    public string ProfileFile(string Name) { return Path.Combine(Profile, "Profiles", "Default", Name); }

    // Runs the program for at most MaxFrames frames with these input lines; returns its exit code
    public int Play(int MaxFrames, params string[] Lines)
    {
        var Info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Example.dll") + "\" " + MaxFrames)
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        Info.Environment["TEM2_PROFILE"] = Profile;
        using (Process P = Process.Start(Info))
        {
            var Err = new StringBuilder();
            P.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (Err) Err.AppendLine(e.Data); };
            P.BeginErrorReadLine();
            foreach (string Line in Lines) P.StandardInput.WriteLine(Line);
            P.StandardInput.Close();
            Screens = P.StandardOutput.ReadToEnd();
            if (!P.WaitForExit(600000)) P.Kill(true);
            P.WaitForExit();
            lock (Err) Log = Err.ToString();
            return P.ExitCode;
        }
    }

    public void Dispose() { Directory.Delete(Profile, true); }
}
