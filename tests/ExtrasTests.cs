using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// The rest that the menus and keys offer, played from the program's start as a player plays
// them: the example in its own process (GameProcess), fed key lines, its screens, log and files read back.
public class ExtrasTests
{
    // From the main menu (on Exhibition match) to the Options menu
    static readonly string[] ToOptions = { "wait 30", "UpArrow", "UpArrow", "Return" };

    // The crash report: F11 opens the crash menu, "Send the report" uploads it to the web server (mail.php) with the
    // screenshot and the settings; the menu's "Don't send it" parses with what its action needs
    [Fact]
    public void F11SendsTheCrashReportToTheWebServer()
    {
        var Web = new WebServer();
        using (var Game = new GameProcess())
        {
            // Started on port 0, the server takes a free port; Start returns it for TEM2_SERVER.
            Game.Environment["TEM2_SERVER"] = "127.0.0.1:" + Web.Start(0);
            // Stop sits in finally, so the server is stopped even when Play throws.
            try
            {
                Assert.Equal(0, Game.Play(100000, "wait 30", "F11", "await The game ran into an error", "Return", "await Form upload complete", "quit"));
            }
            finally { Web.Stop(); }
            Assert.Contains("  A report can be sent (user report: 1)", Game.Screens);
            Assert.DoesNotContain("not enough parameters", Game.Log);
            WebServer.CUpload Report = Assert.Single(Web.Uploads);
            Assert.Equal("BugReport: TEM2 [56.202106290]", Report.Fields["subject"]);
            Assert.Equal("anonymous", Report.Fields["email"]);
            Assert.Equal("Sent from the crash menu", Report.Fields["body"]);
            Assert.StartsWith("Crash - TEM2 - ", Report.Fields["tag"]);
            // A JPEG starts with the bytes FF D8.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, Report.Files["Screenshot.jpg"].Take(2));
            // The settings file is uploaded gzip-compressed.
            using (var Ini = new StreamReader(new GZipStream(new MemoryStream(Report.Files["Tennis.ini"]), CompressionMode.Decompress)))
                Assert.Contains("[TrainingClub]", Ini.ReadToEnd());
        }
    }

    // The screenshot key (F2): a PNG and a JPG of the screen, numbered, in the profile folder
    [Fact]
    public void F2WritesTheScreenshotInTheProfileFolder()
    {
        using (var Game = new GameProcess())
        {
            Assert.Equal(0, Game.Play(2000, "wait 30", "F2", "wait 5", "quit"));
            // These are the first four bytes of the PNG signature. A fresh profile numbers its
            // first screenshot 0001.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(Path.Combine(Game.Profile, "TEM2_Screenshot0001.png")).Take(4));
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(Path.Combine(Game.Profile, "TEM2_Screenshot0001.jpg")).Take(2));
        }
    }

    // The GPU benchmark (Options): its object drawn over and over, the polygon rate and the frame rate shown
    [Fact]
    public void GpuBenchmarkShowsItsRates()
    {
        using (var Game = new GameProcess())
        {
            // Six DownArrows from the Options menu's first line reach the benchmark.
            Assert.Equal(0, Game.Play(100000, ToOptions.Concat(Enumerable.Repeat("DownArrow", 6))
                .Concat(new[] { "Return", "await BenchmarkGPU result", "wait 5", "quit" }).ToArray()));
            Assert.Contains("============ BenchmarkGPU with Prefab 'BenchmarkGPU' made of 12 triangles", Game.Log);
            // Here only the presence of the rates is checked; the log gives their value.
            Match Rates = Regex.Match(Game.Screens, @"  Polygons: ([\d.]+) M/s, (\d+) fps");
            Assert.True(Rates.Success, "no rates shown");
            // The rate measured (the screen rounds it to 0.1 M/s: a loaded machine may show 0.0)
            Assert.True(float.Parse(Regex.Match(Game.Log, @"BenchmarkGPU result: ([\d.]+)k").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) > 0);
        }
    }

    // Dev mode (Game/DevMode in the profile's settings): the dev overlay is drawn over the menus
    [Fact]
    public void DevModeDrawsTheDevOverlay()
    {
        using (var Game = new GameProcess())
        {
            Directory.CreateDirectory(Path.Combine(Game.Profile, "Profiles"));
            // This is written before Play so the program reads it at its start.
            File.WriteAllText(Path.Combine(Game.Profile, "Profiles", "Default.ini"), "[Game]\nDevMode=1\n");
            Assert.Equal(0, Game.Play(2000, "wait 30", "quit"));
            Assert.Matches(@"\nFps: [\d.]+; TimeS: [\d.]+ / Spin: ", Game.Screens);
        }
    }

    // Sounds through the stand-in: the menu music at the main menu, a sound when the menu's selection moves
    [Fact]
    public void MenusPlayTheirMusicAndSounds()
    {
        using (var Game = new GameProcess())
        {
            Assert.Equal(0, Game.Play(2000, "wait 30", "DownArrow", "wait 5", "quit"));
            // Log lines were appended with the platform's line end, so a '\r' may remain after
            // splitting on '\n'.
            string[] Played = Game.Log.Split('\n').Where(l => l.StartsWith("AudioSource.Play: ")).Select(l => l.TrimEnd('\r')).ToArray();
            // Exactly these two, in order: the music started once, one sound for the one
            // DownArrow.
            Assert.Equal(new[] { "AudioSource.Play: Menu (loop)", "AudioSource.Play: MenuMove" }, Played);
        }
    }

    // Modding: files of a mod folder (<data>/Mods/<Mod>/) win over the game's: a text of the loading screen, the
    // players of the tour (the number one renamed, in the rankings); the modding achievement is unlocked
    [Fact]
    public void ModFolderFilesWinAndUnlockTheModdingAchievement()
    {
        // The data folder the program is pointed at holds links to every base entry, plus a Mods
        // folder of its own.
        string Data = Path.Combine(Path.GetTempPath(), "tem2-mod-" + Guid.NewGuid().ToString("N"));
        using (var Game = new GameProcess())
        {
            try
            {
                string Base = CTooFile.GetBasePath();
                Directory.CreateDirectory(Data);
                // The links give the program the whole base data without copying it.
                foreach (string Entry in Directory.GetFileSystemEntries(Base))
                    File.CreateSymbolicLink(Path.Combine(Data, Path.GetFileName(Entry)), Entry);
                string Mod = Path.Combine(Data, "Mods", "MyMod");
                Directory.CreateDirectory(Path.Combine(Mod, "Ini"));
                Directory.CreateDirectory(Path.Combine(Mod, "Text"));
                // The line must read exactly "Loading = Loading" with a '\n' end. Otherwise the
                // text is unchanged and the first-screen check fails.
                File.WriteAllText(Path.Combine(Mod, "Text", "English.txt"), File.ReadAllText(Base + "Text/English.txt").Replace("Loading = Loading\n", "Loading = Loading the modded game\n"));
                foreach (string Tour in new[] { "ATP", "WTA" })
                {
                    string Players = File.ReadAllText(Base + "Ini/Players." + Tour + ".Ini");
                    // The first Name entry of the file is renamed everywhere its text appears.
                    string First = Regex.Match(Players, @"Name\t=\t(.+)").Groups[1].Value;
                    File.WriteAllText(Path.Combine(Mod, "Ini", "Players." + Tour + ".Ini"), Players.Replace(First, "Modded Champion"));
                }
                Game.Environment["TEM2_DATA"] = Data;
                Assert.Equal(0, Game.Play(100000, "wait 30", "DownArrow", "Return", "Return", "await World Tour: ",
                    "DownArrow", "DownArrow", "DownArrow", "DownArrow", "Return", "await Rankings 20", "Escape", "wait 200", "quit"));
            }
            finally
            {
                // Mods is a real folder, so it is deleted with its contents before the links go.
                if (Directory.Exists(Path.Combine(Data, "Mods"))) Directory.Delete(Path.Combine(Data, "Mods"), true);
                foreach (string Link in Directory.GetFileSystemEntries(Data)) File.Delete(Link);     // the links only, not the data
                Directory.Delete(Data);
            }
            // The loading screen is the very first screen, so the modded text shows before any
            // menu.
            Assert.StartsWith("--- screen, frame 1 ---\nLoading the modded game\n", Game.Screens);
            Assert.Contains("\n  1. Modded Champion (", Game.Screens);
            Assert.Contains("\t1 Tour Base(s) Modded", Game.Log);
            Assert.Contains("Achievement unlocked: Modding", Game.Log);
        }
    }

    // From the main menu to an exhibition match of one set of one game (player 1 played by Player1, player 2 the computer)
    static string[] ToExhibition(string Player1)
    {
        // The five LeftArrows bring "Games per set" to 1. The RightArrow on "Player 1" makes it
        // the computer.
        return new[] { "wait 30", "Return", "wait 5", "DownArrow", "DownArrow" }.Concat(Enumerable.Repeat("LeftArrow", 5))
            .Concat(new[] { "DownArrow", "DownArrow" }).Concat(Player1 == "Computer" ? new[] { "RightArrow" } : new string[0])
            .Concat(new[] { "DownArrow", "DownArrow", "Return", "await Loading Player #3" }).ToArray();
    }

    // In a match played by the computer on both sides (dev mode): Control+F2 exports the 2D court and logs its camera,
    // C turns the custom camera on (its angle, kept in the settings); the strikes, bounces, crowd and umpire are heard;
    // the cheat code "mtall" typed in play gives every point to player 1
    [Fact]
    public void MatchKeysCameraCourtExportSoundsAndCheatCode()
    {
        using (var Game = new GameProcess())
        {
            Directory.CreateDirectory(Path.Combine(Game.Profile, "Profiles"));
            File.WriteAllText(Path.Combine(Game.Profile, "Profiles", "Default.ini"), "[Game]\nDevMode=1\n");
            Assert.Equal(0, Game.Play(100000, ToExhibition("Computer").Concat(new[] { "wait 100", "m", "t", "a", "l", "l", "wait 500",
                "LeftControl F2", "wait 30", "C", "wait 5", "LeftControl F2", "await Match over", "wait 5", "quit" }).ToArray()));
            // Control+F2 is pressed twice, so this checks the second export, numbered 0002.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(Path.Combine(Game.Profile, "TEM2_2dCourt0002.png")).Take(4));
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(Path.Combine(Game.Profile, "TEM2_2dCourt0002.jpg")).Take(2));
            // Each export logs one Angle line, and the C between them changes the angle.
            string[] Angle = Regex.Matches(Game.Log, @"\nAngle +=\t(\S+)").Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(2, Angle.Length);
            Assert.NotEqual(Angle[0], Angle[1]);
            // [^\[]* keeps the match inside [Camera]: no other section's header may come between.
            Assert.Matches(@"\[Camera\][^\[]*Custom=1", File.ReadAllText(Path.Combine(Game.Profile, "Profiles", "Default.ini")));
            foreach (string Sound in new[] { "Hit_", "Service_", "ground", "app", "Score_15_0", "Score_Game1" })
                Assert.Contains("AudioSource.Play: " + Sound, Game.Log);
            Assert.Contains("Match over: Alan Exhibit - Boris Sample 2/0 ", Game.Screens);
        }
    }

    // A human's match in dev mode (the dev overlay's B0<up/down><R/L>: player 1's input) with more settings: the serve
    // help closed, then these keys
    static void PlayHumanInDevMode(GameProcess Game, string Settings, params string[] Keys)
    {
        Directory.CreateDirectory(Path.Combine(Game.Profile, "Profiles"));
        // Settings follow the DevMode line, so they land in [Game] unless they start with a
        // section header of their own.
        File.WriteAllText(Path.Combine(Game.Profile, "Profiles", "Default.ini"), "[Game]\nDevMode=1\n" + Settings);
        // The "Return" after the first wait closes the serve help.
        Assert.Equal(0, Game.Play(100000, ToExhibition("Human").Concat(new[] { "wait 30", "Return", "wait 200" }).Concat(Keys)
            .Concat(new[] { "quit" }).ToArray()));
    }

    // With one camera (Game/SplitScreen 0): V swaps the camera's ends, the camera going to the other end, where the
    // arrows follow it: RightArrow, which sent the human right, sends him left; L changes the detail level, shown on the
    // match's info board
    [Fact]
    public void VSwapsTheCameraEndsAndLShowsTheDetailLevel()
    {
        using (var Game = new GameProcess())
        {
            PlayHumanInDevMode(Game, "SplitScreen=0\n", "RightArrow*60", "wait 20", "V", "wait 30", "RightArrow*60", "wait 20", "L", "wait 30");
            Match Right = Regex.Match(Game.Screens, @"; B0[udc]-R / "), Left = Regex.Match(Game.Screens, @"; B0[udc]-L / ");
            // The same RightArrow shows R before the swap and L after it, so the R must come
            // first.
            Assert.True(Right.Success && Left.Success && Right.Index < Left.Index, "the arrow not turned by the swap");
            Assert.Contains("\n  Detail level ", Game.Screens);
        }
    }

    // Mouse aim (Controller/MouseAim, player 1 on the mouse: Controller/Input_p1 0): the mouse moved right, then left,
    // sends the human that way; Mouse1 gives fire 2
    [Fact]
    public void MouseAimMovesTheHuman()
    {
        using (var Game = new GameProcess())
        {
            // The mouse x goes from 100 to 1800 and back to 100, with y kept at 300; Mouse1 comes
            // last.
            PlayHumanInDevMode(Game, "[Controller]\nInput_p1=0\n", "mouse 100 300", "wait 60", "mouse 1800 300", "wait 60", "mouse 100 300", "wait 60", "Mouse1*30");
            Assert.Matches(@"; B0[udc]-R / ", Game.Screens);
            Assert.Matches(@"; B2", Game.Screens);
            Assert.Matches(@"; B0[udc]-L / ", Game.Screens);
        }
    }
}
