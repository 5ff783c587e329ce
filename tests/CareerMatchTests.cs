using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Career;

// The World Tour's human match played on court: "Your matches: On court" in the hub, then the
// human's match asked (WT_ShowMatch), started on court (WT_StartRealTimeMatch, startgame WorldTour), played to its
// end by the players' AI (the career's player is coached), and its result handed back to the tour's draw.
public class CareerMatchTests
{
    [Fact]
    public void HumansMatchIsPlayedOnCourtAndItsResultCountsInTheDraw()
    {
        using (var Game = new GameProcess { KeyByScreen = true })
        {
            Assert.Equal(0, Game.Play(50000000, Keys(ToHub, PlanChallenger,
                Times(9, "DownArrow"), "RightArrow", Times(9, "UpArrow"),           // Your matches: On court
                Times(7, "Return"), "Return", "Return",                             // to the match, on court
                "wait 60000", "F8", "wait 60000", "F8", "wait 60000",                // played to its end (F8 closes a set's statistics)
                "DownArrow", "DownArrow", "Return", "DownArrow", "Return",          // Match over: Continue; back to the tour
                Times(4, "Return"), Quit)));

            string Opponent = ScreensOf(Game, "^Match of the week: Player - ").First()[0].Split(" - ")[1];
            Assert.NotEmpty(ScreensOf(Game, "^Porment Challenger: Player - " + Regex.Escape(Opponent) + ", on court$"));
            string Over = Regex.Match(Game.Screens, @"^Match over: .*", RegexOptions.Multiline).Value;   // played to its end (over the HUD)
            MatchCollection Sets = Regex.Matches(Over, @" (\d+)/(\d+)");                                  // its sets
            Assert.NotEmpty(Sets);
            bool Won = Sets.Count(m => int.Parse(m.Groups[1].Value) > int.Parse(m.Groups[2].Value)) > Sets.Count / 2;
            Assert.DoesNotContain(ScreensOf(Game, "^Porment Challenger: Player - "), s => !s[0].EndsWith(", on court"));   // not simulated
            if (Won)    // the next round's match
                Assert.Contains(ScreensOf(Game, "^Match of the week: Player - "), s => !s[0].EndsWith(Opponent));
            else        // out in the first round of the qualifying
                Assert.Equal("  Reached: Qualifying 1st round", ScreensOf(Game, "^Week's result: Porment Challenger").Single()[1]);
            Assert.DoesNotMatch("Crash(ed|ing) in", Game.Log);
        }
    }
}
