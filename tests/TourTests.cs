using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

// The World Tour career through CWorldTour, started as CGame starts it (CGame.Init then InitWorldTour):
// the shipped data (data/), the player's profile in a temp folder, the tour processed week after week
// as the tour thread of CGameTe does it, without menus (no menu is found, so none is waited for).
public class TourTests : IDisposable
{
    private readonly string m_Temp = Path.Combine(Path.GetTempPath(), "tem2-tour-" + Guid.NewGuid().ToString("N"));
    private readonly string m_OldData = Environment.GetEnvironmentVariable("TEM2_DATA");
    private readonly string m_OldProfile = Environment.GetEnvironmentVariable("TEM2_PROFILE");

    public TourTests()
    {
        Directory.CreateDirectory(m_Temp);
        Environment.SetEnvironmentVariable("TEM2_DATA", RepoData());
        Environment.SetEnvironmentVariable("TEM2_PROFILE", m_Temp);

        // what CGameSys.FirstStaticInit leaves for the tour: the settings, the profile, the dev mode entry
        CToo.m_Ini = new CTooIni(CTooFile.GetBasePath() + "Tennis.Ini");
        CGameSys.m_GameSubBuild = uint.Parse(CToo.RemoveChars(CTooFile.ReadAllFile("Specifics/Data/SubBuild.txt"), '-', '.'));  // CGameTe.Start
        CToo.m_Ini.m_FileName = m_Temp + "/Tennis.Ini";                 // never written into data/
        CGameSys.m_Profile = m_Temp + "/Profiles/Test";
        CTooFile.CreateDir(CGameSys.m_Profile + "/");
        CGameSys.m_pDevMode = CGameSys.TrackEntry("Game", "DevMode");
        CMenuManagerSys.ParseLanguageFile(CGameSys.GetLangage(), -1, "Text");
        CToo.m_Ini.SetValue("Intern", "AutoNbBaseCourt", 9);              // CGame.StaticInit: the courts found in data/Courts
        CToo.m_Ini.SetValue("WT_Static", "WTA", 0);
        CToo.m_Ini.SetValue("Game", "AutoWeeklySave", 0);
        CMenuManagerSys.Manager.Dispose();                                // no menu (a test before may have loaded the scripts)
    }

    public void Dispose()
    {
        CGame.m_Tour = null;
        CGame.m_ProcessTour = false;                                      // else the next game's tour thread plays on at once
        Environment.SetEnvironmentVariable("TEM2_DATA", m_OldData);
        Environment.SetEnvironmentVariable("TEM2_PROFILE", m_OldProfile);
        Directory.Delete(m_Temp, true);
    }

    private static string RepoData()
    {
        DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(d.FullName, "data", "Tennis.Ini"))) d = d.Parent;
        return Path.Combine(d.FullName, "data");
    }

    // ============================================================================= the program's steps
    // CGame.Init: a new CWorldTour, its countries; InitWorldTour: the banks, then the current save, which
    // starts a new career when there is none
    private static CWorldTour StartCareer()
    {
        CWorldTour Tour = CGame.m_Tour = new CWorldTour();
        Tour.LoadCountryNameAndStuff();
        Tour.InitBank();
        Assert.False(Tour.Load("WT_Current.Sav", true));               // no save yet: a new career
        Assert.True(Tour.m_NbTournament > 0 && Tour.m_NbPlayerActive > 0);
        return Tour;
    }

    // CGameTe.ThreadedTourProcess, one call after the other, until Done (at most MaxCalls calls)
    private static void Play(CWorldTour Tour, Func<bool> Done, int MaxCalls = 5000)
    {
        Tour.m_InProcess = true;
        for (int i = 0; i < MaxCalls && !Done(); i++)
        {
            CGame.m_ProcessTour = true;                                 // the menus' "continue"
            CGame.m_ProcessTour = Tour.Process();
        }
        Assert.True(Done(), "the tour didn't get there");
    }

    private static void PlayWeeks(CWorldTour Tour, int NbWeek)
    {
        int Target = Tour.m_Global.TotalWeekNum + NbWeek;
        Play(Tour, () => Tour.m_Global.TotalWeekNum >= Target);
    }

    private static IEnumerable<int> ActivePlayers(CWorldTour Tour)
    {
        for (int a = 0; a < Tour.m_NbPlayerActive; a++)
            yield return Tour.m_pActivePlayer[a];
    }

    // The state a save gives back: calendar, players in the tour, results, the human's career and ranking points, draws.
    private static string Fingerprint(CWorldTour Tour)
    {
        StringBuilder s = new StringBuilder();
        CWorldTour.SDynamicGlobal g = Tour.m_Global;
        s.Append($"{g.Week} {g.DayOfWeek} {g.YearIndex} {g.StartYear} {g.TotalWeekNum} {g.RealWeek} {g.RealYear} {g.Difficulty}\n");
        s.Append($"{Tour.m_NbPlayerTotal} {Tour.m_NbPlayerHuman} {Tour.m_NbPlayerActive} {Tour.m_NbTournament}\n");
        foreach (int p in ActivePlayers(Tour))
        {
            SPlayerTour pt = Tour.GetPlayerTour(p);
            CPlayerBnk pb = Tour.GetPlayerBnk(p);
            s.Append(p).Append(' ').Append(pb.Name);
            for (int c = 0; c < 2; c++)
            {
                CWorldTour.SCompetition ct = pt.Compet[c];
                for (int r = 0; r < 2 && Tour.IsHuman(p); r++)
                    s.Append($" {ct.Rank[0][r].TotalPoint}");
                s.Append($" {ct.Review[0][0].Gain}/{ct.Review[0][1].Gain}/{string.Join(",", ct.Review[0][1].NbTitle)}");
                for (int w = 0; w < 52 && Tour.IsHuman(p); w++)     // a computer's career (and ranking) is remade at a load
                {
                    SCareer k = pb.Career[c][w];
                    s.Append($" {k.TournamentBnk},{k.LostRound},{k.Points[0][0]},{k.Gain}");
                }
            }
            s.Append('\n');
        }
        CPlayerBnk Human = Tour.GetHumanBnk(0, -1);
        foreach (float f in Human.Skill)
            s.Append(f.ToString("R")).Append(' ');
        s.Append('\n');
        for (int t = 0; t < CWorldTour.es_MaxTournamentPerWeek; t++)
            for (int c = 0; c < 2; c++)
            {
                CWorldTour.STournamentWeek w = Tour.m_TournamentOfWeek[t][c];
                s.Append($"{w.BnkNum},{w.Round},{w.NbMatch}:");
                for (int i = 0; i < w.NbMatch * 2; i++)
                    s.Append(w.GetPlayer(i)).Append(',');
                s.Append(';');
            }
        return s.ToString();
    }

    private static SCareer Result(CWorldTour Tour, int TrnBnk, int Points)
    {
        SCareer k = new SCareer();
        k.Clear();
        k.TournamentBnk = (short)TrnBnk;
        k.LostRound = 3;
        k.Points[(int)ETour.e_Tour_Pro][(int)ERank.e_Rank52Weeks] = (short)Points;
        return k;
    }

    // ============================================================================= the tests
    [Fact]
    public void SavedCareerLoadsBackToTheSameState()
    {
        CWorldTour Tour = StartCareer();
        PlayWeeks(Tour, 6);
        Assert.True(Tour.Save("TourTest.sav", CWorldTour.ESaveMatch.e_No));
        string Saved = Fingerprint(Tour);

        PlayWeeks(Tour, 2);                                             // the state moves on
        Assert.NotEqual(Saved, Fingerprint(Tour));

        Assert.True(Tour.Load("TourTest.sav", false));
        Assert.False(Tour.m_Locked);
        Assert.Equal(Saved, Fingerprint(Tour));

        CWorldTour Other = CGame.m_Tour = new CWorldTour();             // a fresh program loading it
        Other.LoadCountryNameAndStuff();
        Other.InitBank();
        Assert.True(Other.Load("TourTest.sav", true));
        Assert.Equal(Saved, Fingerprint(Other));
    }

    [Fact]
    public void TrialCareerEndsWhenTheHumanGetsIntoTheTop20()
    {
        // this copy runs as a trial (no key): the tour thread ends its career in the top 20, not before
        CWorldTour Tour = StartCareer();
        PlayWeeks(Tour, 2);
        Tour.m_InProcess = CGame.m_ProcessTour = true;
        int Human = Tour.GetHuman(0, -1);
        CWorldTour.SRank Rank = Tour.GetPlayerTour(Human).Compet[0].Rank[(int)ETour.e_Tour_Pro][(int)ERank.e_Rank52Weeks];
        Rank.Pos = 20;
        Tour.FlagPerformance(Human);
        Assert.Equal(ETrialend.e_TrialEnd_None, Tour.m_TrialEnded.Mode);
        Rank.Pos = 19;
        Tour.FlagPerformance(Human);
        Assert.Equal(ETrialend.e_TrialEnd_Top20, Tour.m_TrialEnded.Mode);
        Assert.Equal(Human, (int)Tour.m_TrialEnded.PlayerNum);

        int WeeksPlayed = Tour.m_Global.TotalWeekNum;
        Tour.Process();                                                 // the trial-end menu, then a new career
        Assert.Equal(ETrialend.e_TrialEnd_None, Tour.m_TrialEnded.Mode);
        Assert.True(Tour.m_Global.TotalWeekNum < WeeksPlayed);
        Assert.Equal(0, Tour.m_Global.YearIndex);
    }

    // The human number one at difficulty 5 gets the last of the number-one achievements (Rank1_0..Rank1_4), not the top 10's
    [Fact]
    public void NumberOneAtTheHardestDifficultyUnlocksTheHardestNumberOneAchievement()
    {
        CWorldTour Tour = StartCareer();
        CAchievements.Init(CGame.es_SteamStatsVersion, CGame.m_AchievementID, CGame.m_StatID, new CAchievements.EStatTypes[CGame.m_StatID.Length], null);   // CGame.Init
        Tour.m_InProcess = CGame.m_ProcessTour = true;
        Tour.m_Global.Difficulty = 5;
        int Human = Tour.GetHuman(0, -1);
        Tour.GetPlayerTour(Human).Compet[0].Rank[(int)ETour.e_Tour_Pro][(int)ERank.e_Rank52Weeks].Pos = 0;
        TextWriter Err = Console.Error;
        StringWriter Log = new StringWriter();
        Console.SetError(Log);
        try { Tour.FlagPerformance(Human); }
        finally { Console.SetError(Err); }
        Assert.Contains("Achievement unlocked: Rank1_4", Log.ToString());
        Assert.DoesNotContain("Achievement unlocked: Rank10", Log.ToString());
    }

    // A computer player made for the career wears every piece of the outfit banks but the racket
    [Fact]
    public void CareerPlayersWearEveryOutfitPieceButTheRacket()
    {
        CWorldTour Tour = StartCareer();
        foreach (int p in ActivePlayers(Tour))
        {
            if (Tour.IsHuman(p))
                continue;
            SOutfitCfg[] Outfit = Tour.GetPlayerBnk(p).Outfit;
            for (int i = 0; i < CPlayerBnk.m_OutfitBnk.Length - 1; i++)
                Assert.False(Outfit[i].Unassigned(), CPlayerBnk.m_OutfitBnk[i].Name);
        }
    }

    [Fact]
    public void RankingCountsTheBestResultsOfTheLast52Weeks()
    {
        CWorldTour Tour = StartCareer();
        CToo.m_Ini.SetValue(Tour.m_RankingEntry[Tour.m_Wind], "NbBestTrnS", 6);

        // a tournament that counts only when among the best: not forced, not a Masters Series, pro tour
        int Trn = -1;
        for (int t = 0; t < Tour.m_NbTournament && Trn == -1; t++)
        {
            CWorldTour.SCategory Cat = Tour.m_Category[Tour.m_TourBnk[t].Category];
            if (!Cat.ForcedRank && Cat.Tour == ETour.e_Tour_Pro && Cat.TypeRank != CWorldTour.ETypeRank.e_MasterSeries
                && Cat.TypeNum != CWorldTour.ECatType.e_Davis && Cat.TypeNum != CWorldTour.ECatType.e_Masters)
                Trn = t;
        }
        Assert.NotEqual(-1, Trn);

        // the last active pro out of the top 10 (the women's tour counts a top 10's best results otherwise), with 8
        // results: 80 points 51 weeks ago, then 10 to 70
        int Player = -1;
        foreach (int p in ActivePlayers(Tour))
            if (!Tour.IsHuman(p) && !Tour.GetPlayerBnk(p).Junior && Tour.GetPlayerTour(p).Compet[0].Rank[(int)ETour.e_Tour_Pro][(int)ERank.e_Rank52Weeks].Pos >= 10)
                Player = p;
        CPlayerBnk pb = Tour.GetPlayerBnk(Player);
        SPlayerTour pt = Tour.GetPlayerTour(Player);
        for (int w = 0; w < 52; w++)
            pb.Career[0][w].Clear();
        pb.Career[0][51].CopyFrom(Result(Tour, Trn, 80));
        for (int i = 1; i <= 7; i++)
            pb.Career[0][2 * i].CopyFrom(Result(Tour, Trn, 10 * i));

        Tour.MakeRanking(CWorldTour.EUpdateDeltaPos.e_No);
        CWorldTour.SRank Rank = pt.Compet[0].Rank[(int)ETour.e_Tour_Pro][(int)ERank.e_Rank52Weeks];
        Assert.Equal(80 + 70 + 60 + 50 + 40 + 30, Rank.TotalPoint);        // the best 6 of 8
        Assert.Equal(8, Rank.NbPlayedTournament);

        // a week later, the 80 points are 52 weeks old: they drop and the 20 points count instead
        CWorldTour.SCompetition ct = pt.Compet[0];
        ct.TrnInWeek = -1;
        ct.Playing = ct.CareerArchived = false;
        Tour.ArchiveCareer(Player, false, 2);
        Assert.Equal(-1, pb.Career[0][0].TournamentBnk);
        Assert.Equal(70, pb.Career[0][15].Points[(int)ETour.e_Tour_Pro][(int)ERank.e_Rank52Weeks]);   // a week older
        Tour.MakeRanking(CWorldTour.EUpdateDeltaPos.e_No);
        Assert.Equal(70 + 60 + 50 + 40 + 30 + 20, Rank.TotalPoint);
        Assert.Equal(7, Rank.NbPlayedTournament);
    }

    [Fact]
    public void DrawPlacesTheSeedsApartAndInRankingOrder()
    {
        CWorldTour Tour = StartCareer();

        // the seeding pattern: seeds 0 and 1 in the two halves, 0 to 3 in the four quarters...
        CWorldTour.SMatch[] Draw = CArrayTe.NewSMatch(16);
        Tour.PlaceSeed(32, 16, Draw);
        AssertSeedsApart(32, 32, i => Draw[i >> 1].Player[i & 1]);
        Assert.Equal(0, Draw[0].Player[0]);
        Assert.Equal(1, Draw[15].Player[1]);

        // the draws of the first weeks: seeds apart, in the order of the entry ranking
        int NbChecked = 0;
        for (int Week = 0; Week < 3; Week++)
        {
            for (int t = 0; t < CWorldTour.es_MaxTournamentPerWeek; t++)
            {
                CWorldTour.STournamentWeek w = Tour.m_TournamentOfWeek[t][0];
                if (w.BnkNum == -1 || w.Qualif || w.NbSeededPlayer < 2)
                    continue;
                CWorldTour.SCategory Cat = Tour.m_Category[Tour.GetTourBnk(w.BnkNum).Category];
                if (Cat.TypeNum == CWorldTour.ECatType.e_Davis || Cat.TypeNum == CWorldTour.ECatType.e_Masters)
                    continue;
                int Size = w.RoundToMatch[1] * 2;                          // the first round's slots (the week is played)
                AssertSeedsApart(Size, w.NbSeededPlayer, i => w.Seed[i]);
                int[] SlotOfSeed = new int[w.NbSeededPlayer];
                for (int i = 0; i < Size; i++)
                    if (w.Seed[i] >= 0 && w.Seed[i] < w.NbSeededPlayer)
                        SlotOfSeed[w.Seed[i]] = i;
                for (int s = 1; s < w.NbSeededPlayer; s++)
                    Assert.True(w.Rank[SlotOfSeed[s - 1]][0] <= w.Rank[SlotOfSeed[s]][0], "seeds out of ranking order");   // tied players share a position
                for (int i = 0; i < Size; i++)
                    if (w.Seed[i] < 0 && w.GetPlayer(i) >= 0 && w.Seed[i] != -4 && w.Seed[i] != -3)
                        Assert.True(w.Rank[i][0] >= w.Rank[SlotOfSeed[w.NbSeededPlayer - 1]][0] || w.Rank[i][0] < 0);
                NbChecked++;
            }
            PlayWeeks(Tour, 1);
        }
        Assert.True(NbChecked >= 3);
    }

    [Fact]
    public void ATournamentsForcedSurfaceSpeedWinsOverItsCourts()
    {
        CWorldTour Tour = StartCareer();
        CWorldTour.STournamentBnk Bnk = null;
        for (int i = 0; i < Tour.m_NbTournament && Bnk == null; i++)
        {
            CWorldTour.STournamentBnk b = Tour.GetTourBnk(i);
            if (Math.Abs(b.SurfaceSpeed) <= 1 && b.SurfaceSpeed != Tour.m_GroundToSpeed[b.Ground])
                Bnk = b;
        }
        Assert.NotNull(Bnk);
        float[] Bonus = new float[(int)ESkill.e_BG_Max];                    // as a round of the tournament gets it
        Assert.Equal(Bnk.SurfaceSpeed, Tour.GetBonusGround(Bnk.Ground, Bonus, Bnk.SurfaceSpeed));
        Assert.Equal(Bnk.SurfaceSpeed, Bonus[(int)ESkill.e_BG_SurfaceSpeed]);
        Assert.Equal(Tour.m_GroundToSpeed[Bnk.Ground], Tour.GetBonusGround(Bnk.Ground, Bonus));     // not forced: its court's
    }

    // Each seed once, and for every power of two k up to the number of seeds, the seeds below k each in
    // their own block of Size/k slots
    private static void AssertSeedsApart(int Size, int NbSeed, Func<int, int> SeedAt)
    {
        int[] SlotOfSeed = new int[NbSeed];
        for (int s = 0; s < NbSeed; s++) SlotOfSeed[s] = -1;
        for (int i = 0; i < Size; i++)
        {
            int s = SeedAt(i);
            if (s < 0 || s >= NbSeed) continue;
            Assert.Equal(-1, SlotOfSeed[s]);
            SlotOfSeed[s] = i;
        }
        Assert.DoesNotContain(-1, SlotOfSeed);
        for (int k = 2; k <= NbSeed; k <<= 1)
        {
            HashSet<int> Blocks = new HashSet<int>();
            for (int s = 0; s < k; s++)
                Assert.True(Blocks.Add(SlotOfSeed[s] / (Size / k)), $"seeds {k} apart share a block");
        }
    }
}
