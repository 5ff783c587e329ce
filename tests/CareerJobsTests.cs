using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Career;

// The World Tour's jobs played from the program's start as a player plays them: the example
// in its own process (GameProcess), fed key lines, its screens and files read back. A trial's first career is a
// men's or a women's one, drawn at random; the calendar is the same in both. In the menus, Return on a question
// takes its first answer, which always goes on, so a run of Returns plays week after week.
internal static class Career
{
    // ----- Key lines
    internal static string[] Keys(params object[] Parts)
    {
        // Each part is either one key line or a sequence of them (Times, another key array). The
        // string test comes first because a string is not an IEnumerable<string> and would fail
        // the cast. Any other part type throws InvalidCastException.
        List<string> Lines = new List<string>();
        foreach (object p in Parts)
            if (p is string s) Lines.Add(s);
            else Lines.AddRange((IEnumerable<string>)p);
        return Lines.ToArray();
    }

    /// <summary>
    /// N = 0 gives no keys. A negative N makes Enumerable.Repeat throw ArgumentOutOfRangeException.
    /// </summary>
    internal static IEnumerable<string> Times(int N, string Key) { return Enumerable.Repeat(Key, N); }

    // From the main menu to the World Tour's hub, on its first item (Play on)
    internal static readonly string[] ToHub = { "wait 30", "DownArrow", "Return", "Return" };
    // From the hub (on Play on): the calendar, week 4, its second tournament (the Porment Challenger) planned; back
    internal static readonly string[] PlanChallenger = Keys("DownArrow", "Return", "DownArrow", Times(4, "Return"), "DownArrow", "DownArrow", "Return", "Escape", "UpArrow");
    // Leaves the tour's thread time to stop, then closes the window (the tour is saved)
    internal static readonly string[] Quit = { "wait 200", "quit" };
    // In a match on court, its first frames over: the cheat code that wins it at once ("mtkil")
    internal static readonly string[] WinOnCourt = { "wait 300", "m", "t", "k", "i", "l", "wait 600" };
    // From a match over on court: Continue, then "Back to the tour" (the result handed to the draw)
    internal static readonly string[] BackToTheTour = { "DownArrow", "DownArrow", "Return", "DownArrow", "Return" };

    /// <summary>
    /// A first career's tour is drawn at random, so the save may sit in either folder. If the
    /// women's file is absent, the men's path is returned whether or not it exists, so File.Exists
    /// on the result still tests the one that counts.
    /// </summary>
    internal static string Save(GameProcess Game, string Name)
    {
        string Men = Game.ProfileFile(Name), Women = Game.ProfileFile("WTA/" + Name);
        return File.Exists(Women) ? Women : Men;
    }

    // The texts of the screens whose first line matches Title
    internal static List<string[]> ScreensOf(GameProcess Game, string Title) { return ScreensOf(Game.Screens, Title); }

    internal static List<string[]> ScreensOf(string Screens, string Title)
    {
        // Title is a regex matched against each screen's first line only, so callers escape "?",
        // "(" and the like. Lines are trimmed of '\r' so CRLF output compares like LF. For
        // example, "--- screen, frame 12 ---\nWorld Tour: Player\n  2017, week 3: rank 200" gives
        // { "World Tour: Player", "  2017, week 3: rank 200" }.
        return Regex.Split(Screens, @"^--- screen, frame \d+ ---\r?\n", RegexOptions.Multiline)
            .Select(s => s.Split('\n').Select(l => l.TrimEnd('\r')).ToArray())
            .Where(s => s.Length > 0 && Regex.IsMatch(s[0], Title)).ToList();
    }

    // The weeks the hub showed ("2017, week 3"), in order (a week shown again after another menu counted once)
    internal static List<string> Weeks(GameProcess Game) { return Weeks(Game.Screens); }

    internal static List<string> Weeks(string Screens)
    {
        List<string> Weeks = new List<string>();
        foreach (string[] s in ScreensOf(Screens, "^World Tour: "))
        {
            // A screen without a second line is read as "", which leaves the group empty and the
            // screen skipped. For example, "  2017, week 3: rank 200" gives "2017, week 3".
            string Week = Regex.Match(s.Length > 1 ? s[1] : "", @"^  (\d+, week \d+):").Groups[1].Value;
            // Only a repeat of the last week added is dropped. Other menus' screens are already
            // filtered out, so a week redrawn after them is not counted twice.
            if (Week.Length > 0 && (Weeks.Count == 0 || Weeks[Weeks.Count - 1] != Week)) Weeks.Add(Week);
        }
        return Weeks;
    }

    internal static float Number(string Line, string Before)
    {
        // Only the first "Before N" in the line is read, and the number must follow a single
        // space. Commas are thousands separators, dropped before an invariant parse. For example,
        // "Prize 12,500 $" with Before "Prize" gives 12500.
        Match m = Regex.Match(Line, Regex.Escape(Before) + @" (-?[\d,.]+)");
        Assert.True(m.Success, $"no '{Before} N' in '{Line}'");
        return float.Parse(m.Groups[1].Value.Replace(",", ""), System.Globalization.CultureInfo.InvariantCulture);
    }
}

// A new career, the coach and staff, the views
public class CareerJobsTests
{
    // A new career: the player made and changed, the calendar, a tournament planned and entered through its
    //    qualifying (the rules give a player without a ranking the qualifying of a Challenger)
    [Fact]
    public void NewCareerPlansATournamentAndEntersItsQualifying()
    {
        using (var Game = new GameProcess { KeyByScreen = true })
        {
            Assert.Equal(0, Game.Play(5000000, Keys("wait 30", "DownArrow", "Return", "DownArrow", "Return",   // World Tour, New career
                "DownArrow", "DownArrow", "RightArrow", "RightArrow",          // the country
                "DownArrow", "DownArrow", "DownArrow", "Return",               // Start the career
                PlanChallenger, Times(8, "Return"), Quit)));

            string[] NewGame = ScreensOf(Game, "^New career").Last();
            Assert.Contains("  Player: Player, age 17", NewGame);
            // The text after the first ": " on the line.
            string Country = NewGame.Single(l => l.Contains("Country: ")).Split(": ")[1];
            // The two RightArrows moved the country off its first value.
            Assert.NotEqual("FR", Country);                                 // the player's country changed
            // A new player enters in 2016, week 52 at rank 261. Later tests rely on the same start
            // (the rankings title, the CSV, the trial's restart).
            Assert.Contains(ScreensOf(Game, "^World Tour: Player$"), s => s[1].StartsWith("  2016, week 52: rank 261"));
            Assert.True(File.Exists(Save(Game, "WT_Current.Sav")));          // saved when started

            string[] Calendar = ScreensOf(Game, "^Calendar 2016").Last();
            // The last calendar screen has the row under the cursor and planned, while another
            // screen showed it as entry 1, planned 0. Both states must have been drawn.
            Assert.Contains(Calendar, l => l.StartsWith("> Porment Challenger (Challenger, 100,000$): entry 0, planned 1"));
            Assert.Contains(ScreensOf(Game, "^Calendar 2016"), s => s.Any(l => l.Contains("Porment Challenger (Challenger, 100,000$): entry 1, planned 0")));

            Assert.Contains("2017, week 1", Weeks(Game));
            // Single: the qualifying question is asked once, not every week.
            Assert.Single(ScreensOf(Game, "^Enter the qualifying of Porment Challenger\\?"));
            Assert.NotEmpty(ScreensOf(Game, "^Draw of Porment Challenger"));
            Assert.Contains(ScreensOf(Game, "^Porment Challenger: Player - "), s => s.Contains("  Round: Qualifying 1st round"));
            Assert.DoesNotMatch("Crash(ed|ing) in", Game.Log);
        }
    }
    // Coach and staff: a trainer hired (his wage paid every week) and fired; the training hours of a tournament
    //    given to the rally, and the skills it trains up
    [Fact]
    public void TrainerIsHiredAndFiredAndTrainingRaisesTheSkills()
    {
        using (var Game = new GameProcess { KeyByScreen = true })
        {
            Assert.Equal(0, Game.Play(5000000, Keys(ToHub, "DownArrow", "DownArrow", "DownArrow", "Return",     // Coach and staff
                "DownArrow", "DownArrow", "Return", "Escape", "UpArrow", "UpArrow", "UpArrow",                // hire the first trainer
                PlanChallenger, Times(6, "Return"), "DownArrow", "Return", Times(6, "Return"), Quit)));      // the training: rally

            List<string[]> Team = ScreensOf(Game, "^Coach Coach: ");
            Assert.Contains(Team, s => s[0].StartsWith("Coach Coach: 1 in the team") && s[3].EndsWith("in the team: 0"));
            Assert.Contains(Team, s => s[0].StartsWith("Coach Coach: 2 in the team") && s[3].EndsWith("in the team: 1"));
            string[] Training = ScreensOf(Game, "^Training: \\d+ hours before the match").First();
            Assert.True(Number(Training[0], "Training:") > 0);
            // The skills before the training, compared with the sheet after the restart.
            float Forehand = Number(Training[2], "forehand"), Backhand = Number(Training[2], "backhand");
            Assert.NotEmpty(ScreensOf(Game, "^Porment Challenger: Player - "));   // the match after the training

            // the program again: the skills trained, the wages paid; the trainer fired
            Assert.Equal(0, Game.Play(5000000, Keys(ToHub, "DownArrow", "DownArrow", "Return", "Escape",
                "DownArrow", "Return", "DownArrow", "DownArrow", "Return", "Escape", Quit)));
            string[] Sheet = ScreensOf(Game, "^Player \\(").Last();
            string Skills = Sheet.Single(l => l.StartsWith("  Forehand "));
            Assert.True(Number(Skills, "Forehand") > Forehand, Skills);
            Assert.True(Number(Skills, "backhand") > Backhand, Skills);
            // The "team" part of the cash line is negative once wages have been paid.
            Assert.True(Number(Sheet.Single(l => l.StartsWith("  Cash ")), "team") < 0);
            // Back to 1 and 0: the trainer fired.
            Assert.Contains(ScreensOf(Game, "^Coach Coach: "), s => s[0].StartsWith("Coach Coach: 1 in the team") && s[3].EndsWith("in the team: 0"));
            Assert.DoesNotMatch("Crash(ed|ing) in", Game.Log);
        }
    }

    // Views and exports: the rankings (singles and doubles), the player sheet, the yearly CSV, the outfit kept
    //    in the career, the head-to-head with the opponent of the human's match, in the records
    [Fact]
    public void RankingsSheetCsvOutfitAndHeadToHeadAreShown()
    {
        using (var Game = new GameProcess { KeyByScreen = true })
        {
            Assert.Equal(0, Game.Play(5000000, Keys(ToHub, Times(4, "DownArrow"), "Return", "DownArrow", "Return", "Escape",   // rankings
                "UpArrow", "UpArrow", "Return", "DownArrow", "DownArrow", "Return",                                          // player sheet, CSV
                "UpArrow", "Return", "DownArrow", "Return", "DownArrow", "DownArrow", "Return", "Escape",                    // a blue shirt
                "UpArrow", "UpArrow", PlanChallenger, Times(16, "Return"),                                                     // a match
                Times(5, "DownArrow"), "Return", Quit)));                                                                     // the records

            List<string[]> Rankings = ScreensOf(Game, "^Rankings 2016, week 52: Player is 261");
            // Singles is a screen whose Ranking line is not under the cursor. Doubles is the last
            // screen, after the item was changed.
            string[] Singles = Rankings.First(s => s.Contains("  Ranking: Singles")), Doubles = Rankings.Last();
            Assert.Contains("> Ranking: Doubles", Doubles);
            foreach (string[] Ranking in new[] { Singles, Doubles })
            {
                List<float> Points = new List<float>();
                for (int r = 1; r <= 10; r++)
                {
                    // Single: each rank from 1 to 10 is shown exactly once.
                    string Line = Ranking.Single(l => l.StartsWith("  " + r + ". "));
                    Assert.Matches(@"^  \d+\. .+ \([A-Z]{3}\) \d+ points, head-to-head 0-0$", Line);
                    // The number after the country's ")" is the points. For example, "  1. Name
                    // (ESP) 9,850 points, ..." gives 9850.
                    Points.Add(Number(Line, ")"));
                }
                // Points must not rise down the table. Equal points are allowed, since
                // OrderByDescending keeps their order.
                Assert.Equal(Points.OrderByDescending(p => p), Points);
            }
            // The ten lines after the first four must differ between the two tables, so the
            // Doubles view shows another list.
            Assert.NotEqual(Singles.Skip(4).Take(10), Doubles.Skip(4).Take(10));

            string[] Sheet = ScreensOf(Game, "^Player \\(").First();
            Assert.Contains("  Rank 261; this year 0 wins, 0 losses, 0 titles, 0 $", Sheet);
            Assert.Matches(@"^  Forehand [\d.]+, backhand [\d.]+, serve", Sheet.Single(l => l.StartsWith("  Forehand")));
            string[] Csv = File.ReadAllLines(Path.Combine(Game.Profile, "TEM2_YearlyStat # Player.csv"));
            Assert.Equal("Name; Player", Csv[0]);
            Assert.Equal("Year; Rank; Titles; Prize money; Cash; Coach score", Csv[3]);
            // The start's cash of 3000 appears here and in the expense check of the seasons test
            // (Travel, cash < 3000).
            Assert.Equal("2017; 261; 0; 0; 3000; 0", Csv[4]);
            Assert.Contains(ScreensOf(Game, "^Outfit of Player"), s => s.Contains("  Shirt: 0 1 255 170 100 100 25 0"));
            // The opponent is the text after " - " in the last match screen's title.
            string Opponent = ScreensOf(Game, "^Porment Challenger: Player - ").Last()[0].Split(" - ")[1];
            string H2h = ScreensOf(Game, "^Records").Last().Single(l => l.StartsWith("  Head-to-head with the last opponent"));
            // Exactly one match between them, won or lost.
            Assert.Matches("^  Head-to-head with the last opponent, " + Regex.Escape(Opponent) + @": (1-0|0-1)$", H2h);

            // the program again: the outfit is the career's
            Assert.Equal(0, Game.Play(5000000, Keys(ToHub, "DownArrow", "DownArrow", "Return", "DownArrow", "Return", Quit)));
            Assert.Contains(ScreensOf(Game, "^Outfit of Player"), s => s.Contains("  Shirt: 0 1 255 170 100 100 25 0"));
            Assert.DoesNotMatch("Crash(ed|ing) in", Game.Log);
        }
    }

    // A new career on the other tour: the Tour slid (LeftArrow/RightArrow runs the item's actions, the player made
    // again on the tour shown), started there (saved in that tour's folder), played through its first new year (the
    // other tour's players evolved: NbEvolved is never 0)
    [Fact]
    public void NewCareerOnTheSlidTourPassesItsFirstNewYear()
    {
        using (var Game = new GameProcess { KeyByScreen = true })
        {
            // 56 Returns take the new career from 2016, week 52 past the new year.
            Assert.Equal(0, Game.Play(5000000, Keys("wait 30", "DownArrow", "Return", "DownArrow", "Return",   // World Tour, New career
                "DownArrow", "RightArrow", Times(4, "DownArrow"), "Return", Times(56, "Return"), Quit)));      // the Tour slid, Start

            List<string[]> NewGame = ScreensOf(Game, "^New career");
            // Both "> Tour: " and "  Tour: " are 8 characters long, so Substring(8) leaves the
            // tour's name.
            string Shown = NewGame.Last().Single(l => l.StartsWith("> Tour: ") || l.StartsWith("  Tour: ")).Substring(8);
            // The first New career screen shows the tour before the slide, so the two names must
            // differ.
            Assert.NotEqual(NewGame.First().Single(l => l.Contains(" Tour: ")).Substring(8), Shown);
            bool Wta = Shown == "Women (WTA)";
            // The save exists only in the shown tour's folder and not in the other.
            Assert.True(File.Exists(Game.ProfileFile((Wta ? "WTA/" : "") + "WT_Current.Sav")));
            Assert.False(File.Exists(Game.ProfileFile((Wta ? "" : "WTA/") + "WT_Current.Sav")));
            // A bool concatenates as "True" or "False", which is the form the log line must end
            // with.
            Assert.EndsWith("Female = " + Wta + "; Year = 2017; Rank = 0)", Regex.Matches(Game.Log, @"==> Starting new game .*").Last().Value.TrimEnd('\r'));
            Assert.Contains("2018, week 1", Weeks(Game));
            Assert.Contains("NbEvolved = 260", Game.Log);
            // The line end makes only an exact 0 fail, not a count that begins with 0.
            Assert.DoesNotMatch(@"NbEvolved = 0\r?\n", Game.Log);
            Assert.DoesNotMatch("Crash(ed|ing) in", Game.Log);
        }
    }

    // The sponsor's offer on the player sheet (the whole sum) signed: paid each week over its weeks; loading an empty
    // slot says so and keeps the career in memory (the signed sponsor, the week)
    [Fact]
    public void SponsorIsSignedAndPaidAndAFailedLoadKeepsTheCareer()
    {
        using (var Game = new GameProcess { KeyByScreen = true })
        {
            Assert.Equal(0, Game.Play(5000000, Keys(ToHub, "Return", "DownArrow", "DownArrow", "Return",   // a week, the player sheet
                Times(3, "DownArrow"), "Return", "Escape", "UpArrow", "UpArrow", "Return", "Return",          // signed; two weeks
                Times(7, "DownArrow"), "Return", Times(3, "DownArrow"), "Return", "Return", "Escape",         // Load a career: slot C (empty)
                Times(5, "UpArrow"), "Return", Quit)));                                                        // the player sheet

            List<string[]> Sheets = ScreensOf(Game, "^Player \\(");
            string Offer = Sheets.First().Single(l => l.StartsWith("  Sponsor "));
            // Before signing, the sponsor line shows the whole offer with 0 weeks left.
            Assert.Matches(@"^  Sponsor \S.*: [\d,]+ \$ \(the whole offer until it is signed, then a week\), weeks left: 0$", Offer);
            Assert.Contains("  Sign the sponsor's offer", Sheets.First());
            // The first sheet without the offer line is the first one after signing.
            string Signed = Sheets.First(s => !s.Contains(Offer)).Single(l => l.StartsWith("  Sponsor "));
            float Sum = Number(Offer, ":"), Wage = Number(Signed, ":"), NbWeek = Number(Signed, "weeks left:");
            // NbWeek must be the sum divided by the wage, rounded up. For example, a sum of 10,000
            // at 1,500 a week gives 7 weeks (10,500 ≥ 10,000, 9,000 < 10,000). More than 2 weeks
            // keeps the two paid weeks from ending the contract.
            Assert.True(NbWeek > 2 && Wage * NbWeek >= Sum && Wage * (NbWeek - 1) < Sum, Offer + " / " + Signed);

            Assert.Single(ScreensOf(Game, "^No career could be loaded from this slot \\(empty or locked\\): the career goes on"));
            string[] Sheet = Sheets.Last();
            // Two weeks have been played since signing, so there are two fewer weeks left and
            // twice the wage in cash. The failed load reset neither.
            Assert.Equal(NbWeek - 2, Number(Sheet.Single(l => l.StartsWith("  Sponsor ")), "weeks left:"));
            Assert.Equal(2 * Wage, Number(Sheet.Single(l => l.StartsWith("  Cash ")), "sponsors"));
            // The exact list shows that the failed load moved no week.
            Assert.Equal(new[] { "2016, week 52", "2017, week 1", "2017, week 2", "2017, week 3" }, Weeks(Game));
            Assert.DoesNotContain("Assert failed", Game.Log);
            Assert.DoesNotMatch("Crash(ed|ing) in", Game.Log);
        }
    }

    // A qualifier plays the main draw of his tournament: the Porment Challenger (week 4) and the next week's Niafour
    // Challenger planned, the two qualifying matches won on court, the main draw's first match played that week (the
    // next week's qualifying, entered meanwhile, does not take his place in it)
    [Fact]
    public void QualifierPlaysTheMainDraw()
    {
        using (var Game = new GameProcess { KeyByScreen = true })
        {
            // Nine DownArrows reach the matches item, the arrow slides it, and nine UpArrows
            // return the cursor to Play on. LeftArrow slides it back to simulated.
            string[] ToOnCourt = Keys(Times(9, "DownArrow"), "RightArrow", Times(9, "UpArrow")), ToSimulated = Keys(Times(9, "DownArrow"), "LeftArrow", Times(9, "UpArrow"));
            Assert.Equal(0, Game.Play(50000000, Keys(ToHub, "DownArrow", "Return", "DownArrow", Times(4, "Return"),
                "DownArrow", "DownArrow", "Return", "UpArrow", "UpArrow", "Return", "DownArrow", "DownArrow", "Return", "Escape", "UpArrow",
                ToOnCourt, Times(7, "Return"), "Return", "Return", WinOnCourt, BackToTheTour,                   // qualifying 1st round
                Times(4, "Return"), "UpArrow", "Return", WinOnCourt, BackToTheTour,                            // 2nd round
                "Return", ToSimulated, Times(10, "Return"), Quit)));

            // The same "Match over" line can be drawn on several frames. Distinct lines count
            // matches, so there must be exactly two won 2-0.
            Assert.Equal(2, Regex.Matches(Game.Screens, @"^Match over:  Player - .* sets won 2-0$", RegexOptions.Multiline).Select(m => m.Value).Distinct().Count());
            Assert.Contains(ScreensOf(Game, "^Calendar"), s => s.Contains("> Niafour Challenger (Challenger, 100,000$): entry 0, planned 1"));
            // Screens before the Porment week's result are cut off. If that result never showed,
            // IndexOf gives -1 and Substring throws.
            string Screens = Game.Screens.Substring(Game.Screens.IndexOf("Week's result: Porment Challenger"));
            // The qualifier's result is "Qualified", while the match that follows is in the main
            // draw's 1st round.
            Assert.Equal("  Reached: Qualified", ScreensOf(Screens, "^Week's result: Porment Challenger").First()[1]);
            Assert.Contains(ScreensOf(Screens, "^Porment Challenger: Player - "), s => s.Contains("  Round: 1st round"));
            Assert.DoesNotContain("Wildcard for Porment Challenger", Game.Screens);
            Assert.DoesNotMatch("Crash(ed|ing) in", Game.Log);
        }
    }
}

// A career played through two seasons from the start (Challenger planned, then Return after Return): the first
// season and a restart, then the second season to the trial's end and the ended career loaded again. Played once
// for the two tests below.
public sealed class TwoSeasons : IDisposable
{
    /// <summary>
    /// One game is shared by both tests of CareerSeasonsTests. xUnit builds the fixture once for
    /// the class and disposes it after the last test.
    /// </summary>
    internal readonly GameProcess Game = new GameProcess { KeyByScreen = true };
    internal readonly string Season, Restart, ToTrialEnd, Reloaded, Log;

    public TwoSeasons()
    {
        // 70 Returns play from 2016, week 52 into 2018.
        Assert.Equal(0, Game.Play(5000000, Keys(ToHub, PlanChallenger, Times(70, "Return"), Quit)));
        Season = Game.Screens;
        Assert.True(File.Exists(Save(Game, "Tour22.sav")) && File.Exists(Save(Game, "Tour23.sav")) && File.Exists(Save(Game, "Tour24.sav")));
        // The screens are kept run by run, but the logs are joined so the crash checks cover all
        // four runs.
        Log = Game.Log;
        // the program again: the player's sheet, the records of the Masters Cup (tournament 102) and the Team Cup (84)
        Assert.Equal(0, Game.Play(5000000, Keys(ToHub, "DownArrow", "DownArrow", "Return", "Escape",
            "DownArrow", "DownArrow", "DownArrow", "Return", "DownArrow", "LeftArrow", "UpArrow", "Return",
            "DownArrow", Times(18, "LeftArrow"), "UpArrow", "Return", "Escape", Quit)));
        Restart = Game.Screens;
        Log += Game.Log;
        // 55 more Returns reach the trial's end.
        Assert.Equal(0, Game.Play(5000000, Keys(ToHub, Times(55, "Return"), Quit)));
        ToTrialEnd = Game.Screens;
        Log += Game.Log;
        // the ended career loaded again (Load a career, slot V) and played on
        Assert.Equal(0, Game.Play(5000000, Keys("wait 30", "DownArrow", "Return", "DownArrow", "DownArrow", "Return",
            Times(4, "DownArrow"), "Return", Times(3, "Return"), Quit)));
        Reloaded = Game.Screens;
        Log += Game.Log;
    }

    public void Dispose() { Game.Dispose(); }
}

public class CareerSeasonsTests : IClassFixture<TwoSeasons>
{
    private readonly TwoSeasons m_Run;

    public CareerSeasonsTests(TwoSeasons Run) { m_Run = Run; }

    // Weeks played: the draw of the human's tournament, his match simulated, the week's result (round, points,
    //    prize), his expenses, the ranking of every week; the season ends and the next begins, with the weekly
    //    autosaves; the events of the calendar (the Masters Cup, the Team Cup) played, their champions in the records
    [Fact]
    public void WeeksArePlayedThroughTheSeasonWithItsEvents()
    {
        string Season = m_Run.Season;
        Assert.NotEmpty(ScreensOf(Season, "^Draw of Porment Challenger"));
        Assert.Contains(ScreensOf(Season, "^Porment Challenger: Player - "), s => s.Contains("  Round: Qualifying 1st round"));
        string[] Result = ScreensOf(Season, "^Week's result: Porment Challenger").Single();
        Assert.Matches(@"^  Reached: ", Result[1]);
        Assert.Matches(@"^  Points \d+, rank \d+$", Result[2]);
        Assert.Matches(@"^  Prize [\d,]+ \$, taxes [\d,]+ \$$", Result[3]);
        Assert.True(Number(Result[3], "Prize") > 0);
        // The rank is no longer the start's 261.
        Assert.NotEqual(261, Number(Result[2], "rank"));                       // the ranking made again that week
        Assert.True(Number(ScreensOf(Season, "^Travel: ").First()[0], "cash") < 3000);   // the start's cash, less the expenses
        Assert.Single(ScreensOf(Season, "^Years left in the career: 24"));      // the season's end
        Assert.Contains("2018, week 1", Weeks(Season));                         // the next one
        Assert.Contains("Achievement unlocked: NbSeason_1", m_Run.Log);          // the season counted (the NbSeason stat)

        Assert.Contains(ScreensOf(Season, "^Porment Challenger: Player - "), s => s.Any(l => Regex.IsMatch(l, @"^  Form of the day \d+ %, energy [\d.]+ %")));
        string[] Sheet = ScreensOf(m_Run.Restart, "^Player \\(").Last();
        // [1-9]\d* requires at least one loss.
        Assert.Matches(@"^  Career: \d+ wins, [1-9]\d* losses", Sheet[3]);
        Assert.True(Number(Sheet[4], "Cash") < 0);                              // a season's expenses
        Assert.True(Number(Sheet.Single(l => l.StartsWith("  Forehand ")), "Forehand") < 5);   // skills untrained drop
        // The last Records screen showing tournament 102. Its fifth line is the 2017 final.
        string[] Records = ScreensOf(m_Run.Restart, "^Records").Where(s => s.Contains("  Tournament: 102")).Last();
        Assert.Contains("  Sorkgrour Masters Cup: 1 past champions", Records);
        Assert.Matches(@"^  2017: \S+ d\. \S+ \d", Records[4]);
        Records = ScreensOf(m_Run.Restart, "^Records").Where(s => s.Contains("  Tournament: 84")).Last();
        Assert.Contains("  Liantstialv Team Cup: 1 past champions", Records);
        Assert.Matches(@"^  2017: \S+ d\. \S+ \d", Records[4]);
        Assert.DoesNotMatch("Crash(ed|ing) in", m_Run.Log);
    }

    // The trial's limit: the career ends in its third season (saved in slot V), a new one starts; loading the
    //    ended career ends it again
    [Fact]
    public void TrialCareerEndsInTheThirdSeasonAndStaysEnded()
    {
        // Single with a predicate: the trial's end is shown once, saved in slot V.
        Assert.Single(ScreensOf(m_Run.ToTrialEnd, "^The trial is over: the trial career ends here"), s => s[1].StartsWith("  Saved in slot V "));
        List<string> Played = Weeks(m_Run.ToTrialEnd);
        Assert.Contains("2018, week 52", Played);
        Assert.DoesNotContain("2019, week 1", Played);                          // no third season
        // The Contains above keeps IndexOf from returning -1, which would read Played[0]. The week
        // after the last played is the new career's first.
        Assert.Equal("2016, week 52", Played[Played.IndexOf("2018, week 52") + 1]);   // a new career instead
        Assert.True(File.Exists(Save(m_Run.Game, "Tour21.sav")));

        // The ended career, loaded again, ends at once, this time in slot -1.
        Assert.Single(ScreensOf(m_Run.Reloaded, "^The trial is over: the trial career ends here"), s => s[1].StartsWith("  Saved in slot -1 "));
        Assert.DoesNotContain("2019, week 1", Weeks(m_Run.Reloaded));
        Assert.DoesNotMatch("Crash(ed|ing) in", m_Run.Log);
    }
}

// Save, load and continue; a locked save (the tour's own lock, CWorldTour.UnLock) is not loaded: the program
//    says so and starts a new career
public class CareerSaveTests
{
    [Fact]
    public void CareerContinuesAfterARestartLoadsASlotAndALockedSaveGivesANewCareer()
    {
        using (var Game = new GameProcess { KeyByScreen = true })
        {
            // Six DownArrows from the hub's first item reach the save item.
            string[] ToSave = Keys("DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "Return");
            Assert.Equal(0, Game.Play(5000000, Keys(ToHub, Times(3, "Return"),
                ToSave, "DownArrow", "Return",                                   // week 3 saved in slot B
                Times(6, "UpArrow"), "Return", "Return",         // weeks 4 and 5
                Times(7, "DownArrow"), "Return", "DownArrow", "DownArrow", "Return",   // slot B loaded
                Quit)));
            Assert.Contains("2017, week 5", Weeks(Game));
            // The last hub screen is back at week 3, the week of slot B.
            Assert.StartsWith("  2017, week 3:", ScreensOf(Game, "^World Tour: Player$").Last()[1]);
            Assert.True(File.Exists(Save(Game, "Tour01.sav")));

            // the program again: the career goes on from WT_Current.Sav (saved on quitting)
            Assert.Equal(0, Game.Play(5000000, Keys(ToHub, "Return", Quit)));
            // The restart resumes at week 3, as saved on quitting after slot B was loaded.
            Assert.StartsWith("  2017, week 3:", ScreensOf(Game, "^World Tour: Player$").First()[1]);
            Assert.Equal(new[] { "2017, week 3", "2017, week 4" }, Weeks(Game));

            // the saves locked: the program says so and starts a new career; the locked slot gives a new one too
            string OldProfile = CGameSys.m_Profile;
            // The lock runs in the test's own process, so the static profile is pointed at the
            // game's default profile while it acts on those files, then restored. Tests run one at
            // a time, so no other test sees the changed value meanwhile.
            CGameSys.m_Profile = Path.Combine(Game.Profile, "Profiles", "Default");
            new CWorldTour().UnLock(true);
            CGameSys.m_Profile = OldProfile;
            Assert.Equal(0, Game.Play(5000000, Keys("wait 30", "Return", ToHub,
                "DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "Return",   // Load a career
                "DownArrow", "DownArrow", "Return", Quit)));                                         // slot B
            Assert.Single(ScreensOf(Game, "^The saved careers are locked \\(this copy runs as a trial\\): a new career starts"));
            // Every hub screen is at the new career's first week, so slot B was not loaded.
            Assert.All(ScreensOf(Game, "^World Tour: Player$"), s => Assert.StartsWith("  2016, week 52:", s[1]));
            Assert.DoesNotMatch("Crash(ed|ing) in", Game.Log);
        }
    }
}
