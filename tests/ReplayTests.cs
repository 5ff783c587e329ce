using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The replay of the last point and the recorded matches, played from the program's start as a
// player plays them: the example in its own process (GameProcess), fed key lines, its screens, log and files read back.
public class ReplayTests
{
    // Main menu → Exhibition match: games per set 1 (6 → 1), player 1 the computer (player 2 is), Start the match
    static readonly string[] ComputerMatch = { "wait 30", "Return", "DownArrow", "DownArrow", "RightArrow", "DownArrow",
        "DownArrow", "RightArrow", "DownArrow", "DownArrow", "Return" };

    static string[] Times(int Nb, params string[] Lines)
    {
        // Repeats the whole sequence Nb times in order: Times(3, "R", "wait 100") gives six lines,
        // R and wait alternating.
        return Enumerable.Repeat(Lines, Nb).SelectMany(l => l).ToArray();
    }

    // The replay of the point (CReplay): the key R during the match, then Escape → Pause → Replay; the replay runs to
    // its end (speed 0) with no failed check, Return leaves it (back to the match, or to the pause menu, where Resume
    // goes on), and the match goes on to its end. A point being served has no replay yet: each is tried a few times
    // (R again while the replay runs does nothing; a try that fails lets the match run on, so R is tried a short while
    // apart, lest a short match end before the pause menu is tried; the menu's tries are spaced unevenly, so that they
    // do not all fall at the same moment of the points); a long point takes as many frames to replay.
    [Fact]
    public void ReplayOfThePointRunsAndTheMatchGoesOn()
    {
        using (var Game = new GameProcess())
        {
            Assert.Equal(0, Game.Play(100000, ComputerMatch.Concat(new[] { "wait 1000" })
                .Concat(Times(3, "R", "wait 100")).Concat(new[] { "wait 1400", "Return", "wait 400" })
                .Concat(new[] { 400, 170, 290, 230, 350 }.SelectMany(Wait => new[] { "Escape", "wait 5", "DownArrow", "Return", "wait 1500",
                    "Return", "wait 5", "UpArrow", "Return", "wait " + Wait }))
                .Concat(new[] { "await   Match log: ", "wait 5", "quit" }).ToArray()));
            // The first pause menu splits the screens: replays before it came from the R key,
            // replays after it from the menu.
            int Pause = Game.Screens.IndexOf("\nPause\n");
            Assert.True(Pause > 0, "no pause menu");
            string ByKey = Game.Screens.Substring(0, Pause), ByMenu = Game.Screens.Substring(Pause);
            Assert.Contains("\nReplay (speed 1)\n", ByKey);
            Assert.Contains("\nReplay (speed 0)\n", ByKey);
            Assert.Contains("\nReplay (speed 1)\n", ByMenu);
            Assert.Contains("\nReplay (speed 0)\n", ByMenu);
            Assert.Contains("\nMatch over: ", ByMenu);
            Assert.DoesNotContain("Assert failed", Game.Log);        // (the snapshots' size as summed)
        }
    }

    // The log from Start to End
    static string Part(string Log, string Start, string End)
    {
        int From = Log.IndexOf(Start);
        // The part keeps Start but not End; Substring throws if Start is absent, or if End does
        // not follow it.
        return Log.Substring(From, Log.IndexOf(End, From) - From);
    }

    // The sounds of a match in its log: strikes, bounces, the umpire's calls (its points one by one)
    static string[] Sounds(string Log)
    {
        // Menu sounds are left out, since the recording and its playback are reached through
        // different menus.
        return Log.Split('\n').Where(l => l.StartsWith("AudioSource.Play: ") && !l.Contains("Menu")).ToArray();
    }

    // A human's match (player 1, the keyboard: safe strikes and aims, held over the computer's strokes) recorded
    // (Options: Record the matches, the last one), a few points played, then won by the cheat code "mtkil"; played back
    // from "Recorded matches" in the same run: the demo is Profiles/Demos/LastGame.dmo, its playback plays the same points
    // (the same sounds, one by one) with no failed check and ends on the same score and match time; so too as the first
    // match of a later run
    [Fact]
    public void RecordedHumanMatchPlaysBackTheSamePoints()
    {
        using (var Game = new GameProcess())
        {
            Assert.Equal(0, Game.Play(200000, new[] { "wait 30", "UpArrow", "UpArrow", "Return",      // Options
                    "UpArrow", "UpArrow", "UpArrow", "RightArrow", "DownArrow", "Return",                // Record the matches, Apply
                    "wait 5", "UpArrow", "UpArrow", "UpArrow", "UpArrow" }                               // Exhibition match
                .Concat(ComputerMatch.Skip(1).Where((Line, i) => i != 6)).Concat(new[] { "wait 60" })   // (player 1 left human)
                .Concat(Times(20, "LeftControl*45 RightArrow*30", "wait 5", "LeftControl*40 UpArrow*25 LeftArrow*10", "wait 5", "LeftControl*40 DownArrow*18", "wait 5"))
                .Concat(new[] { "m", "t", "k", "i", "l", "await   Match log: ", "wait 5", "DownArrow", "DownArrow", "Return",  // Continue
                    "wait 5", "Escape", "wait 5", "DownArrow", "DownArrow", "DownArrow", "Return",          // Recorded matches
                    "wait 5", "DownArrow", "Return", "await ended ---", "wait 300", "quit" }).ToArray()));  // Play it
            Assert.True(File.Exists(Path.Combine(Game.Profile, "Profiles", "Demos", "LastGame.dmo")));
            Assert.Contains("  Record the matches: The last one", Game.Screens);
            int Demos = Game.Screens.IndexOf("\n  Recorded: 1\n");
            Assert.True(Demos > 0, "the demo is not listed");
            Assert.Contains("\n  LastGame\n", Game.Screens.Substring(Demos));
            // The log writes the profile path with forward slashes.
            string Started = "Started Demo '" + Game.Profile.Replace('\\', '/');
            Assert.Contains(Started, Game.Log);
            string Playback = Part(Game.Log, Started, "ended ---");
            // The recorded match's sounds: from its seed line up to the playback's start.
            string[] Played = Sounds(Part(Game.Log, "Demo Seed = ", Started));
            Assert.True(Played.Count(l => l.Contains("Score_")) >= 3, "too few points played");
            // Same sounds in the same order, one per strike, bounce or call.
            Assert.Equal(Played, Sounds(Playback));
            Assert.DoesNotContain("Assert failed", Playback);
            Assert.Contains("\nMatch over: ", Game.Screens.Substring(Demos));
            // The recorded match and its playback must end on one and the same "Match over" line.
            Assert.Single(Regex.Matches(Game.Screens, @"Match over: .*").Select(m => m.Value).Distinct());
            // Taken after the demo list, so the frames are the playback's, not the recorded
            // match's.
            int PlayedThrough = FirstPointFrames(Game.Screens.Substring(Demos));

            // Played back as the first match of a new run (the same profile), "Next point" (Return) 10 frames into its
            // first point: the points after it the same, with no failed check; the next point served well before it is
            // when played through: once the rest of the point has run at once and the pause between points (3.5 s at most)
            Assert.Equal(0, Game.Play(200000, "wait 30", "DownArrow", "DownArrow", "DownArrow", "Return", "wait 5",
                "DownArrow", "Return", "wait 10", "Return", "await ended ---", "wait 5", "quit"));
            Playback = Part(Game.Log, "Started Demo", "ended ---");
            // Next point cuts the first point short, so its sounds differ; both lists are compared
            // from the first umpire's call on.
            Assert.Equal(Played.SkipWhile(l => !l.Contains("Score_")), Sounds(Playback).SkipWhile(l => !l.Contains("Score_")));
            Assert.DoesNotContain("Assert failed", Playback);
            int Skipped = FirstPointFrames(Game.Screens);
            // Skipping must save more than 50 frames over playing through, and the next serve may
            // come no later than the 10 frames waited plus 360.
            Assert.True(Skipped < PlayedThrough - 50 && Skipped <= 10 + 360, Skipped + " frames to the next serve, " + PlayedThrough + " played through");
        }
    }

    // The frames from the first point's serve to the next point's (the HUD's "First serve") in these screens
    static int FirstPointFrames(string Screens)
    {
        int[] Serves = Regex.Matches(Screens, @"frame (\d+) ---\n  First serve\n").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        // Needs at least two serves in the screens; with fewer this throws.
        return Serves[1] - Serves[0];
    }

    // "Play it" with no demo recorded (the demo named is "OutOfRange") starts a plain match, given up; the demo asked is
    // dropped with it, so the next match started from the exhibition menu is recorded (Options: the last one)
    [Fact]
    public void NextMatchIsRecordedAfterPlayItWithNoDemo()
    {
        using (var Game = new GameProcess())
        {
            string[] GiveUp = { "wait 60", "Return", "wait 30", "Escape", "DownArrow", "DownArrow", "DownArrow", "Return", "await Match over" };
            Assert.Equal(0, Game.Play(20000, new[] { "wait 30", "UpArrow", "UpArrow", "Return",       // Options
                    "UpArrow", "UpArrow", "UpArrow", "RightArrow", "DownArrow", "Return",                // Record the matches, Apply
                    "wait 5", "UpArrow", "Return", "wait 5", "DownArrow", "Return" }                      // Recorded matches, Play it
                .Concat(GiveUp).Concat(new[] { "DownArrow", "DownArrow", "Return", "wait 5", "Escape",  // Continue, main menu
                    "wait 5", "UpArrow", "UpArrow", "UpArrow", "Return" }).Concat(Times(6, "DownArrow"))  // Exhibition match
                .Concat(new[] { "Return" }).Concat(GiveUp).Concat(new[] { "wait 10", "quit" }).ToArray()));   // Start the match
            // Exactly one missing-demo message: the match from the exhibition menu must not look
            // for the demo again.
            Assert.Single(Regex.Matches(Game.Log, "can't find Demo file .*OutOfRange"));
            // A seed logged after that message shows the later match was recorded.
            Assert.Contains("Demo Seed = ", Game.Log.Substring(Game.Log.IndexOf("can't find Demo file")));
            Assert.True(File.Exists(Path.Combine(Game.Profile, "Profiles", "Demos", "LastGame.dmo")));
        }
    }
}
