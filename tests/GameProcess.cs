using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

// The program as a player runs it: example/ in a process of its own, with its own profile folder, fed lines on its
// standard input; its screens (standard output) and its log (standard error) are kept for the test to read.
public sealed class GameProcess : IDisposable
{
    /// <summary>
    /// Each instance gets its own folder, so runs never share a profile; Dispose deletes it with
    /// its contents.
    /// </summary>
    public readonly string Profile = Path.Combine(Path.GetTempPath(), "tem2-run-" + Guid.NewGuid().ToString("N"));
    public readonly Dictionary<string, string> Environment = new Dictionary<string, string>();   // more variables for the program
    public string Screens = string.Empty, Log = string.Empty;
    // Each key line sent once the screens have answered the line before (a new screen, or 5 s): the World Tour's
    // thread may take longer than the second the main thread waits for it, and a key line read meanwhile goes to no
    // menu. "wait" lines and letters typed in a match (a cheat code: no screen answers them) go at once.
    public bool KeyByScreen;

    public GameProcess() { Directory.CreateDirectory(Profile); }

    public string ProfileFile(string Name) { return Path.Combine(Profile, "Profiles", "Default", Name); }

    // Runs the program for at most MaxFrames frames with these input lines; returns its exit code. A line
    // "await TEXT" is not sent: the lines after it wait (a minute at most) until the screens or the log show TEXT.
    public int Play(int MaxFrames, params string[] Lines)
    {
        // The frame limit is the program's only argument.
        var Info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Example.dll") + "\" " + MaxFrames)
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        Info.Environment["TEM2_PROFILE"] = Profile;
        // These are added after TEM2_PROFILE, so a variable here with the same name wins.
        foreach (var Variable in Environment) Info.Environment[Variable.Key] = Variable.Value;
        using (Process P = Process.Start(Info))
        {
            var Out = new StringBuilder();
            var Err = new StringBuilder();
            int NbScreen = 0;
            // The handlers run on other threads, so the test thread reads Out and NbScreen under
            // the same lock.
            P.OutputDataReceived += (s, e) => { if (e.Data != null) lock (Out) { Out.AppendLine(e.Data); if (e.Data.StartsWith("--- screen")) NbScreen++; } };
            P.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (Err) Err.AppendLine(e.Data); };
            P.BeginOutputReadLine();
            P.BeginErrorReadLine();
            foreach (string Line in Lines)
            {
                if (!Line.StartsWith("await "))
                {
                    int Before;
                    // The count is taken before the line goes, so a screen that answers it quickly
                    // is not missed.
                    lock (Out) Before = NbScreen;
                    P.StandardInput.WriteLine(Line);
                    P.StandardInput.Flush();
                    // The wait applies only with KeyByScreen set. It ends at the first new screen,
                    // after 5 s, or when the program exits.
                    for (var Clock = Stopwatch.StartNew(); KeyByScreen && !Line.StartsWith("wait") && Line != "quit" && Line.Length > 1
                        && Clock.ElapsedMilliseconds < 5000 && !P.HasExited && NbScreen == Before; Thread.Sleep(2)) { }
                    continue;
                }
                // Both outputs are checked every 5 ms. After a minute, or once the program exits,
                // the next lines go anyway.
                for (var Clock = Stopwatch.StartNew(); Clock.ElapsedMilliseconds < 60000 && !P.HasExited; Thread.Sleep(5))
                    lock (Out) lock (Err)
                        if (Out.ToString().Contains(Line.Substring(6)) || Err.ToString().Contains(Line.Substring(6)))
                            break;
            }
            // The program then reads the end of its input after the last line.
            P.StandardInput.Close();
            // The program gets ten minutes at most; Kill(true) also ends its child processes.
            if (!P.WaitForExit(600000)) P.Kill(true);
            // Without a timeout, WaitForExit also waits until redirected output is read to its
            // end, so Screens and Log are complete.
            P.WaitForExit();
            lock (Out) Screens = Out.ToString();
            lock (Err) Log = Err.ToString();
            return P.ExitCode;
        }
    }

    public void Dispose() { Directory.Delete(Profile, true); }
}
