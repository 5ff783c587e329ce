using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The exhibition match (Training Club) played from the program's start as a player plays it: the
// example in its own process (GameProcess), fed key lines, its screens, log and files read back.
public class ExhibitionTests
{
    // From the main menu to the exhibition menu, "Games per set" down to 1, the cursor left on "Player 1"
    static readonly string[] ToPlayer1 = { "wait 30", "Return", "DownArrow", "DownArrow", "LeftArrow", "LeftArrow", "LeftArrow", "LeftArrow", "LeftArrow", "DownArrow", "DownArrow" };
    // From "Player 1" to "Start the match", chosen
    static readonly string[] Start = { "DownArrow", "DownArrow", "Return" };

    // The last "Match statistics" screen: player 1's and player 2's numbers of a line
    static int[] Stat(string Screens, string Line)
    {
        // Only the last statistics screen is read, since earlier ones hold older numbers. With no
        // statistics screen, LastIndexOf gives -1 and Substring throws, failing the test.
        string Last = Screens.Substring(Screens.LastIndexOf("Match statistics: "));
        // The name is escaped because names such as "Fastest serve (km/h)" hold regex characters.
        // Anything but '-' or a line end may follow the first number, then " - " and the second.
        Match m = Regex.Match(Last, "  " + Regex.Escape(Line) + @": (\d+)[^-\n]* - (\d+)");
        Assert.True(m.Success, "no line " + Line);
        return new[] { int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value) };
    }

    // The computer against the computer: the match is played to its end, its score and statistics are shown, its
    // log is written in the profile folder, and Continue goes back to the exhibition menu
    [Fact]
    public void ComputerAgainstComputerPlaysToTheEndAndWritesTheMatchLog()
    {
        using (var Game = new GameProcess())
        {
            // ToPlayer1 leaves the cursor on "Player 1", and the RightArrow there turns player 1
            // from the human to the computer.
            Assert.Equal(0, Game.Play(60000, ToPlayer1.Concat(new[] { "RightArrow" }).Concat(Start).Concat(new[] {
                "await Match over", "await Match over",         // (a match may outlast the minute an await waits)
                "Return", "await Total points won", "Escape",   // Match statistics, back
                "DownArrow", "Return", "await Match log: /",    // the log's name
                "DownArrow", "Return", "wait 10", "quit" }).ToArray()));   // Continue
            Match Over = Regex.Match(Game.Screens, @"Match over: Alan Exhibit - Boris Sample \d+/\d+\S* \(\d:\d\d'\d\d\), sets won (\d)-(\d)");
            Assert.True(Over.Success, "no match end");
            // One game per set gives one set, so the sets won add up to 1.
            Assert.Equal(1, int.Parse(Over.Groups[1].Value) + int.Parse(Over.Groups[2].Value));
            Assert.True(Stat(Game.Screens, "Total points won").Sum() >= 8);
            // The log's name is shown as an absolute path, hence the leading '/'.
            string Log = Regex.Match(Game.Screens, @"Match log: (/.*)").Groups[1].Value;
            // The first match log of a fresh profile is numbered 001.
            Assert.Equal(Game.ProfileFile("MatchLog - TrainingClub.001.html"), Log);
            string Html = File.ReadAllText(Log);
            Assert.StartsWith("<html>", Html);
            Assert.Matches(@"(Alan Exhibit|Boris Sample) \(.*\) def\. (Alan Exhibit|Boris Sample) .* - Training Club", Html);
            Assert.EndsWith("</html>\n", Html);
            // Comparing last positions shows the menu was drawn after the match's end, not only
            // before it.
            Assert.True(Game.Screens.LastIndexOf("> Start the match") > Game.Screens.LastIndexOf("Match over"), "not back to the exhibition menu");
        }
    }

    // A human (player 1, the keyboard) against the computer: strike button pressed again and again (LeftAlt, which
    // also serves), then F8 shows the statistics: the human served, points were won and lost on both sides
    [Fact]
    public void HumanServesStrikesAndPointsAreWonAndLost()
    {
        using (var Game = new GameProcess())
        {
            var Strikes = Enumerable.Range(0, 220).SelectMany(i => new[] { "LeftAlt*20", "wait 25" });
            // Six DownArrows reach "Start the match" as ToPlayer1's four and Start's two do. The
            // menu is left as it is: games per set not lowered, player 1 not changed.
            Assert.Equal(0, Game.Play(12000, new[] { "wait 30", "Return" }.Concat(Enumerable.Repeat("DownArrow", 6)).Concat(new[] { "Return" })
                .Concat(Strikes).Concat(new[] { "F8", "await Match statistics: ", "quit" }).ToArray()));
            // First is player 1, the human on the keyboard.
            Assert.True(Stat(Game.Screens, "1st serve in").First() > 0, "the human never served");
            Assert.True(Stat(Game.Screens, "Fastest serve (km/h)").First() > 0, "the human's serve was never hit");
            int[] Points = Stat(Game.Screens, "Total points won");
            Assert.True(Points[0] > 0 && Points[1] > 0, "points won " + Points[0] + " - " + Points[1]);
        }
    }

    // Doubles with a human (player 1, the keyboard, his partner and the other team the computer): each team serves and
    // receives in turn and the match is played to its end
    [Fact]
    public void DoublesWithAHumanPlaysToTheEnd()
    {
        using (var Game = new GameProcess())
        {
            var Strikes = Enumerable.Range(0, 500).SelectMany(i => new[] { "LeftAlt*20", "wait 25" });
            // The RightArrow goes on the exhibition menu's first line, right after "Return" opens
            // the menu, before the games per set are lowered.
            Assert.Equal(0, Game.Play(40000, ToPlayer1.Take(2).Concat(new[] { "RightArrow" }).Concat(ToPlayer1.Skip(2)).Concat(Start)
                .Concat(Strikes).Concat(new[] { "await Match over", "await Match over", "quit" }).ToArray()));    // (Players: Doubles)
            Assert.Contains("Match over: A.Exhibit / C.Partner - B.Sample / D.Double ", Game.Screens);
        }
    }

    // Giving up: the serve help closed, Escape opens the pause menu over a human's match, "Give up" ends it, the
    // computer winning the set, and Continue goes back to the exhibition menu it was started from
    [Fact]
    public void GivingUpEndsTheMatchForTheOtherSide()
    {
        using (var Game = new GameProcess())
        {
            Assert.Equal(0, Game.Play(3000, ToPlayer1.Concat(Start).Concat(new[] {
                "wait 60", "Return", "wait 30", "Escape", "DownArrow", "DownArrow", "DownArrow", "Return",   // the help's OK, Pause, Give up
                "await Match over", "DownArrow", "DownArrow", "Return", "wait 10", "quit" }).ToArray()));   // Continue
            // The selection is marked "> ", so this counts pause menus drawn with Resume selected.
            Assert.Equal(1, Regex.Matches(Game.Screens, "\n> Resume\n").Count);     // no pause menu but the one opened
            // The match is given up before any point, so the score is 0/0.
            Assert.Contains("Match over: Alan Exhibit - Boris Sample 0/0 (0:00'0", Game.Screens);
            Assert.Contains("), sets won 0-1\n", Game.Screens);
            Assert.True(Game.Screens.LastIndexOf("> Start the match") > Game.Screens.LastIndexOf("Match over"), "not back to the exhibition menu");
        }
    }
}
