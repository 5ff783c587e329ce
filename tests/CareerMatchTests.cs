using System.Collections.Generic;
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
            // The on-court match runs in real time, so this run is given ten times the budget of a
            // simulated one.
            Assert.Equal(0, Game.Play(50000000, Keys(ToHub, PlanChallenger,
                Times(9, "DownArrow"), "RightArrow", Times(9, "UpArrow"),           // Your matches: On court
                Times(7, "Return"), "Return", "Return",                             // to the match, on court
                "wait 60000", "F8", "wait 60000", "F8", "wait 60000",                // played to its end (F8 closes a set's statistics)
                "DownArrow", "DownArrow", "Return", "DownArrow", "Return",          // Match over: Continue; back to the tour
                Times(4, "Return"), Quit)));

            // The opponent is the text after " - " in the title.
            string Opponent = ScreensOf(Game, "^Match of the week: Player - ").First()[0].Split(" - ")[1];
            Assert.NotEmpty(ScreensOf(Game, "^Porment Challenger: Player - " + Regex.Escape(Opponent) + ", on court$"));
            // The first "Match over" line, which may repeat on later frames.
            string Over = Regex.Match(Game.Screens, @"^Match over: .*", RegexOptions.Multiline).Value;   // played to its end (over the HUD)
            // Each " a/b" is a set, with the player's games first.
            MatchCollection Sets = Regex.Matches(Over, @" (\d+)/(\d+)");                                  // its sets
            Assert.NotEmpty(Sets);
            // Sets.Count / 2 is integer division. For example, with three sets, 3 / 2 = 1, so
            // winning takes two.
            bool Won = Sets.Count(m => int.Parse(m.Groups[1].Value) > int.Parse(m.Groups[2].Value)) > Sets.Count / 2;
            Assert.DoesNotContain(ScreensOf(Game, "^Porment Challenger: Player - "), s => !s[0].EndsWith(", on court"));   // not simulated
            if (Won)    // the next round's match
                Assert.Contains(ScreensOf(Game, "^Match of the week: Player - "), s => !s[0].EndsWith(Opponent));
            else        // out in the first round of the qualifying
                Assert.Equal("  Reached: Qualifying 1st round", ScreensOf(Game, "^Week's result: Porment Challenger").Single()[1]);
            Assert.DoesNotMatch("Crash(ed|ing) in", Game.Log);
        }
    }

    // The manager's orders for a simulated match ("Match of the week": Simulate it), chosen in the "Match" menu: a
    // tactic other than his own style costs him efficiency; an energy saving keeps a share of his form (the energy shown)
    [Fact]
    public void OrdersChosenInTheMatchMenuAreThoseTheSimulatedMatchIsPlayedWith()
    {
        using (var Game = new GameProcess { KeyByScreen = true })
        {
            Assert.Equal(0, Game.Play(50000000, Keys(ToHub, PlanChallenger, Times(6, "Return"), "DownArrow", "Return",  // Simulate it
                Times(3, "DownArrow"), "RightArrow", "DownArrow", "RightArrow",       // Tactic: the next style; Energy saving: Strong
                Times(3, "UpArrow"), "Return", "wait 600", Quit)));                   // Play it to the result

            List<string[]> Menu = ScreensOf(Game, "^Porment Challenger: Player - ");
            string[] First = Menu.First(s => s[8].StartsWith("> ")), Chosen = Menu.First(s => s.Contains("> Energy saving: Strong"));
            Assert.Matches(@"^> Tactic \(0 % less efficient\): ", First[8]);                 // his own style
            Assert.Matches(@"^  Tactic \([1-9]\d* % less efficient\): ", Chosen[8]);         // another, at a cost
            Assert.True(Number(Chosen[4], "energy") < Number(First[4], "energy"), "the form kept the same");
            // The last screen's twelfth line holds the final score.
            Assert.Matches(@"^  Final score: \d", Menu.Last()[11]);
        }
    }
}
