using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The replay of the last point and the recorded matches (issue 10, job 7), played from the program's start as a
// player plays them: the example in its own process (GameProcess), fed key lines, its screens, log and files read back.
public class ReplayTests
{
    // Main menu → Exhibition match: games per set 1 (6 → 1), player 1 the computer (player 2 is), Start the match
    static readonly string[] ComputerMatch = { "wait 30", "Return", "DownArrow", "DownArrow", "RightArrow", "DownArrow",
        "DownArrow", "RightArrow", "DownArrow", "DownArrow", "Return" };

    static string[] Times(int Nb, params string[] Lines)
    {
        return Enumerable.Repeat(Lines, Nb).SelectMany(l => l).ToArray();
    }

    // The replay of the point (CReplay): the key R during the match, then Escape → Pause → Replay; the replay runs to
    // its end (speed 0), Return leaves it (back to the match, or to the pause menu, where Resume goes on), and the match
    // goes on to its end. A point being served has no replay yet: each is tried a few times, between points; a long
    // point takes as many frames to replay.
    [Fact]
    public void ReplayOfThePointRunsAndTheMatchGoesOn()
    {
        using (var Game = new GameProcess())
        {
            Assert.Equal(0, Game.Play(100000, ComputerMatch.Concat(new[] { "wait 1500" })
                .Concat(Times(3, "R", "wait 1500", "Return", "wait 400"))
                .Concat(Times(3, "Escape", "wait 5", "DownArrow", "Return", "wait 1500", "Return", "wait 5", "UpArrow", "Return", "wait 400"))
                .Concat(new[] { "await   Match log: ", "wait 5", "quit" }).ToArray()));
            int Pause = Game.Screens.IndexOf("\nPause\n");
            Assert.True(Pause > 0, "no pause menu");
            string ByKey = Game.Screens.Substring(0, Pause), ByMenu = Game.Screens.Substring(Pause);
            Assert.Contains("\nReplay (speed 1)\n", ByKey);
            Assert.Contains("\nReplay (speed 0)\n", ByKey);
            Assert.Contains("\nReplay (speed 1)\n", ByMenu);
            Assert.Contains("\nReplay (speed 0)\n", ByMenu);
            Assert.Contains("\nMatch over: ", ByMenu);
        }
    }

    // A match recorded (Options: Record the matches, the last one) and played back from "Recorded matches": the
    // demo is Profiles/Demos/LastGame.dmo, and its playback ends on the same score and match time
    [Fact]
    public void RecordedMatchPlaysBackToTheSameScore()
    {
        using (var Game = new GameProcess())
        {
            Assert.Equal(0, Game.Play(200000, new[] { "wait 30", "UpArrow", "UpArrow", "Return",      // Options
                    "UpArrow", "UpArrow", "UpArrow", "RightArrow", "DownArrow", "Return",                // Record the matches, Apply
                    "wait 5", "UpArrow", "UpArrow", "UpArrow", "UpArrow" }                               // Exhibition match
                .Concat(ComputerMatch.Skip(1))
                .Concat(new[] { "await   Match log: ", "wait 5", "DownArrow", "DownArrow", "Return",          // Continue
                    "wait 5", "Escape", "wait 5", "DownArrow", "DownArrow", "DownArrow", "Return",          // Recorded matches
                    "wait 5", "DownArrow", "Return", "await ended ---", "wait 300", "quit" }).ToArray()));  // Play it
            Assert.True(File.Exists(Path.Combine(Game.Profile, "Profiles", "Demos", "LastGame.dmo")));
            Assert.Contains("  Record the matches: The last one", Game.Screens);
            int Demos = Game.Screens.IndexOf("\n  Recorded: 1\n");
            Assert.True(Demos > 0, "the demo is not listed");
            Assert.Contains("\n  LastGame\n", Game.Screens.Substring(Demos));
            Assert.Contains("Started Demo '" + Game.Profile.Replace('\\', '/'), Game.Log);
            Assert.Contains("\nMatch over: ", Game.Screens.Substring(Demos));
            Assert.Single(Regex.Matches(Game.Screens, @"Match over: .*").Select(m => m.Value).Distinct());
        }
    }
}
