using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The game keeps its state in statics (CGameSys, CGameTe, CToo.m_Ini), so the tests sharing them
/// must run one at a time.
/// </summary>
[CollectionDefinition("Game", DisableParallelization = true)]
public class GameCollection { }

// The game for the match tests, booted once as the program's start builds the main scene (CGameTe on the main camera);
// at the end it closes and its objects are destroyed, so that nothing of it (the tour thread, a script reading the keys)
// runs on into the tests after.
public sealed class MatchGame : IDisposable
{
    /// <summary>
    /// A new empty profile folder for each fixture, so no settings or saves carry over from an
    /// earlier run; Dispose deletes it.
    /// </summary>
    private readonly string m_Profile = Path.Combine(Path.GetTempPath(), "tem2-match-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The caller's values are kept so that Dispose can put them back after the game is gone.
    /// </summary>
    private readonly string m_OldData = Environment.GetEnvironmentVariable("TEM2_DATA");
    private readonly string m_OldProfile = Environment.GetEnvironmentVariable("TEM2_PROFILE");
    internal readonly CGameTe m_Game;

    public MatchGame()
    {
        Directory.CreateDirectory(m_Profile);
        // Walks up from the test output folder to the first folder that holds data/Tennis.Ini.
        DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(d.FullName, "data", "Tennis.Ini"))) d = d.Parent;
        // Both variables are set before BuildMainScene, which reads its data and profile from
        // them.
        Environment.SetEnvironmentVariable("TEM2_DATA", Path.Combine(d.FullName, "data"));
        Environment.SetEnvironmentVariable("TEM2_PROFILE", m_Profile);
        m_Game = Program.BuildMainScene();
        // At most 600 frames, until initialization is over and a current game is set; the assert
        // after it fails the fixture if this never happens.
        for (int i = 0; i < 600 && (CGameSys.m_Initializing != CGameSys.EInitializing.e_None || CGameSys.m_pCurrent == null); i++)
            PlayerLoopStandIn.Step();
        Assert.Equal(CGameSys.EInitializing.e_None, CGameSys.m_Initializing);
    }

    // As the game closes (what Unity sends on quitting): the match stopped, the tour thread ended; then its objects go
    public void Dispose()
    {
        // Quit first, while the game's objects still exist for it to stop the match and the tour
        // thread.
        m_Game.OnApplicationQuit();
        CGameTe.m_MainThreadEnded = false;              // a static of the closed game: the next one starts again
        // Each pass destroys a whole game object, so FindObjectOfType finds fewer behaviours each
        // time and returns null once none is left.
        for (MonoBehaviour b; (b = UnityEngine.Object.FindObjectOfType<MonoBehaviour>()) != null; )
            UnityEngine.Object.DestroyImmediate(b.gameObject);
        // Cleared so that the next game's boot loop waits for its own current game and not this
        // one.
        CGameSys.m_pCurrent = null;
        Environment.SetEnvironmentVariable("TEM2_DATA", m_OldData);
        Environment.SetEnvironmentVariable("TEM2_PROFILE", m_OldProfile);
        // Deleted only after the variables are restored, so nothing is still pointed at the
        // folder.
        Directory.Delete(m_Profile, true);
    }
}

// The match as the game runs it: a Training Club match set up through the ini and CGameTe.StartGame as the exhibition
// menu starts it, then CCourt, CPlayer and CBall frame by frame through the Unity player loop stand-in.
[Collection("Game")]
public class MatchTests : IClassFixture<MatchGame>, IDisposable
{
    /// <summary>
    /// Static so that the static helpers can reach it: xUnit builds a new instance for each test,
    /// but the fixture and the game are shared.
    /// </summary>
    private static CGameTe s_Game;
    /// <summary>
    /// True only between StartGame and Stop, so Stop is called only on a running match.
    /// </summary>
    private static bool s_InMatch;

    public MatchTests(MatchGame Game)
    {
        s_Game = Game.m_Game;
    }

    public void Dispose()
    {
        // Each test's match is stopped after it, so the next test starts from the menus.
        StopMatch();
    }

    // The match is left as the menus leave it (CGameTe.Stop: the stats saved, the demo closed)
    private static void StopMatch()
    {
        if (s_InMatch)
            s_Game.Stop();
        s_InMatch = false;
    }

    // A Training Club match between two AIs on the trial's court
    private static CCourt StartMatch(int NbSet, int GamesPerSet, ETieInLastSet TieInLastSet)
    {
        // StartGame reads these settings, so they must be written before it is called.
        CToo.m_Ini.SetValue("TrainingClub", "GameType", 1);                // the menu's "Start the match"
        CToo.m_Ini.SetValue("Intern", "GameType", 1);
        CToo.m_Ini.SetValue("TrainingClub", "NbSet", NbSet);
        CToo.m_Ini.SetValue("TrainingClub", "GamesPerSet", GamesPerSet);
        CToo.m_Ini.SetValue("TrainingClub", "TieInLastSet", (int)TieInLastSet);
        CToo.m_Ini.SetValue("TrainingClub", "PlayerCfg", 0);
        CToo.m_Ini.SetValue("TrainingClub", "Court", CCourt.es_TrialCourt);
        for (int p = 1; p <= 2; p++)
        {
            CToo.m_Ini.SetValue("TrainingClub_p" + p, "Soul", (int)ESoul.e_AI);
            CToo.m_Ini.SetValue("TrainingClub_p" + p, "Level", 3);
        }
        // A match left from an earlier StartMatch in the same test is stopped before the next one
        // starts.
        StopMatch();
        // A fixed seed before StartGame, so the AIs and the ball repeat from run to run.
        CGameSys.m_Random.SetSeed(1234);
        Assert.True(s_Game.StartGame("TrainingClub", null, true));
        s_InMatch = true;
        // At most 600 frames to finish setting up the match; the court's number is checked after
        // that.
        for (int i = 0; i < 600 && CGameSys.m_Initializing != CGameSys.EInitializing.e_None; i++)
            PlayerLoopStandIn.Step();
        CCourt Court = CGameTe.m_Court;
        Assert.Equal(CCourt.es_TrialCourt, Court.m_Num);
        return Court;
    }

    // Frames until Done (at most MaxFrames); false if it never came
    private static bool RunUntil(Func<bool> Done, int MaxFrames)
    {
        for (int i = 0; i < MaxFrames; i++)
        {
            if (Done())
                return true;
            PlayerLoopStandIn.Step();
        }
        return Done();
    }

    private static bool Ended(CCourt Court)
    {
        // Both end states count as ended: the one while the end is shown and the one after it.
        return Court.m_GameState == EGameState.e_GS_MatchEnd || Court.m_GameState == EGameState.e_GS_MatchEnded;
    }

    // ---------------------------------------------------------------------------------------------
    // Points given as the court's end of point gives them (CCourt.NewPoint), each a winner
    private static void Points(CCourt Court, string Teams)
    {
        foreach (char c in Teams)
        {
            // The point is put down to the winning team's player; '0' gives team 0 and '1' gives
            // team 1.
            Court.m_Last[0] = c - '0';                          // a winner struck by the team's player
            // Cleared so that NewPoint does not treat the point as a fault left from an earlier
            // ball.
            Court.m_Ball.m_Fault = EFault.e_None;
            Court.NewPoint(c - '0', false);
        }
    }

    // Games to Team, four points each, until the set stands at Games0/Games1 (the other team first when behind)
    private static void GamesTo(CCourt Court, int Games0, int Games1)
    {
        // g is the current set's own row, so the games NewPoint adds show up in the loop
        // condition.
        int[] g = Court.m_Score[Court.m_SetNum];
        // The leading team gets the next game, so the set climbs evenly. From 1-0 to 6/5 it goes
        // 1-1, 2-1, 2-2 ... 5-5, and then team 0 wins it for 6-5.
        while (g[0] < Games0 || g[1] < Games1)
            Points(Court, g[0] < Games0 && (g[0] <= g[1] || g[1] >= Games1) ? "0000" : "1111");
    }

    [Fact]
    public void ScoringDeuceAdvantageTieBreakLastSetAndChangesOfEndsAndServer()
    {
        // The trial's exhibition: one set, a tie-break at 6-6 (the only set is the first one)
        Assert.True(CGameSys.m_Trial);
        // Two sets are asked for, but the trial plays one, as the next assert requires.
        CCourt Court = StartMatch(2, 6, ETieInLastSet.e_Normal);
        Assert.Equal(1, Court.m_NbSet);
        // The server team and the side are kept to check that they change after the first game.
        int Server = Court.m_ServerTeam & 1;
        int Ends = Court.m_PlaySide.m_Side;

        // Deuce, advantage, back to deuce, game
        Points(Court, "010101");
        Assert.Equal(3, Court.m_Points[0]);
        Assert.Equal(3, Court.m_Points[1]);
        Assert.Equal(1, Court.m_NbDeuce);
        // Advantage to team 0, counted as 4 points.
        Points(Court, "0");
        Assert.Equal(4, Court.m_Points[0]);
        // Back to deuce: 3-3 again, and the deuce count goes to 2.
        Points(Court, "1");
        Assert.Equal(3, Court.m_Points[0]);
        Assert.Equal(3, Court.m_Points[1]);
        Assert.Equal(2, Court.m_NbDeuce);
        Points(Court, "00");
        Assert.Equal(1, Court.m_Score[0][0]);
        Assert.Equal(0, Court.m_Points[0] + Court.m_Points[1]);
        // After the first game: the other team serves and the players change ends
        Assert.NotEqual(Server, Court.m_ServerTeam & 1);
        Assert.Equal(-Ends, Court.m_PlaySide.m_Side);
        // A set is won two games ahead: 6-5 goes on
        GamesTo(Court, 6, 5);
        Assert.False(Ended(Court));

        // 6-6: a tie-break to 7, won by two, the server changing after its first point, then every two
        GamesTo(Court, 6, 6);
        // m_Tie and m_Match are checked against the values the court gives a tie-break.
        Assert.Equal(3, Court.m_Tie);
        Assert.Equal(2, Court.m_Match);
        Ends = Court.m_PlaySide.m_Side;
        int TieServer = Court.m_ServerTeam & 1;
        Points(Court, "0");
        Assert.NotEqual(TieServer, Court.m_ServerTeam & 1);
        // Points 1-2: after the first point and then two more, the serve is back with the first
        // tie-break server.
        Points(Court, "11");
        Assert.Equal(TieServer, Court.m_ServerTeam & 1);
        Assert.Equal(Ends, Court.m_PlaySide.m_Side);
        // With 1-2, "001" makes 3-3, so six points have been played.
        Points(Court, "001");                                    // 3-3: six points, the players change ends
        Assert.Equal(-Ends, Court.m_PlaySide.m_Side);
        // From 3-3, "010101" gives 6-6; no set is given, since a tie-break needs a two-point lead.
        Points(Court, "010101");                                 // 6-6 in the tie-break: not yet
        Assert.Equal(0, Court.m_Set[0] + Court.m_Set[1]);
        // 8-6 is two points ahead: the set is 7-6 and the tie-break is kept as 6 for team 1.
        Points(Court, "00");                                     // 8-6: the set 7-6, the match
        Assert.Equal(1, Court.m_Set[0]);
        Assert.Equal(7, Court.m_Score[0][0]);
        Assert.Equal(6, Court.m_ScoreTie[0][1]);
        Assert.True(Ended(Court));

        // The setting without a tie-break in the last set: 6-6 goes on, won two games ahead, 8-6
        Court = StartMatch(1, 6, ETieInLastSet.e_AllOff);
        GamesTo(Court, 6, 6);
        Assert.Equal(0, Court.m_Tie);
        GamesTo(Court, 7, 6);
        Assert.False(Ended(Court));
        GamesTo(Court, 7, 7);
        GamesTo(Court, 8, 7);
        Assert.False(Ended(Court));
        // 8-7 is only one game ahead, so play goes on; 9-7 is two games ahead and ends the set and
        // the match.
        GamesTo(Court, 9, 7);
        Assert.Equal(1, Court.m_Set[0]);
        Assert.True(Ended(Court));
    }

    // ---------------------------------------------------------------------------------------------
    // The server's serve at Speed0 (cm/s) from where he stands, with the court's own ball, as the serve code sends it
    private static void Serve(CCourt Court, SPointTF Speed0)
    {
        CPlayer Server = Court.m_Player[Court.m_Server];
        CBall Ball = Court.m_Ball;
        // The phase is set to Hit before the flight is worked out, as the serve code does it.
        Court.m_ServicePhase = EServicePhase.e_SP_Hit;
        Ball.SetNewOrigin(Server.x, Server.y, 270);
        Ball.m_Speed0 = Speed0;
        Ball.SetSpin(10, 0);
        // The ball goes toward the side opposite the server's.
        Ball.m_GoSide.Set(-Server.m_Side);
        // Works out the flight ahead of time: FindServe reads the bounce and the net from it
        // before any frame is run.
        Ball.PreRebound();
        Ball.m_NbStrike = 1;
        Court.LastStrike(Server, Court.m_ServiceNum != 0 ? 6 : 5, EStrikeControl.e_Normal);
    }

    // A serve from Server toward the far half: vertical speeds tried until the ball lands (and touches the net) as wanted
    private static SPointTF FindServe(CCourt Court, Func<CBall, bool> Wanted)
    {
        CPlayer Server = Court.m_Player[Court.m_Server];
        CBall Ball = Court.m_Ball;
        // Aimed at a point halfway across the inside lane on the service side, 640 deep on the far
        // side; z is 0, so after Normalize only the direction across the ground is left.
        SPointTF Aim = new SPointTF(CCourt.es_GroundLaneInside * Ball.m_ServiceSide * Server.m_Side / 2 - Server.x, -640 * Server.m_Side - Server.y, 0);
        Aim.Normalize();
        // 601 vertical speeds, from low to high; the first that fits is used. Each try serves the
        // ball again, so the last try's state is left on the ball.
        for (int vz = -900; vz <= 300; vz += 2)
        {
            // 4000 cm/s across the ground, that is 40 m/s or 144 km/h, whatever z is.
            SPointTF Speed0 = Aim * 4000;
            Speed0.z = vz;
            Serve(Court, Speed0);
            if (Wanted(Ball))
                return Speed0;
        }
        // No speed in the range fits, and the test fails here.
        throw new Exception("no such serve");
    }

    private static void WaitForServe(CCourt Court)
    {
        // Waits at most 1200 frames for a serve that has not been struck yet.
        Assert.True(RunUntil(() => Court.m_GameState == EGameState.e_GS_Service && Court.m_ServicePhase < EServicePhase.e_SP_Hit, 60 * 20));
    }

    [Fact]
    public void ServiceFaultDoubleFaultAndLet()
    {
        CCourt Court = StartMatch(1, 6, ETieInLastSet.e_Normal);
        CBall Ball = Court.m_Ball;
        WaitForServe(Court);
        int ServerTeam = Court.m_ServerTeam & 1;

        // Long: a fault, the second serve comes
        SPointTF Long = FindServe(Court, b => b.m_NetAhead == CBall.ENet.e_None && b.m_ReboundStep[0] != -1
            && CMath.Abs(b.m_ReboundPos.y) > CCourt.es_GroundServiceLine + 30 && CMath.Abs(b.m_ReboundPos.y) < CCourt.es_GroundBaseLine);
        Serve(Court, Long);
        // Frames until the first bounce, when the fault is called.
        Assert.True(RunUntil(() => Ball.m_NbRebound != 0, 60 * 5));
        Assert.Equal(EFault.e_Out, Ball.m_Fault);
        Assert.Equal(1, Court.m_ServiceNum);
        Assert.Equal(EServicePhase.e_SP_WaitRestart, Court.m_ServicePhase);

        // A let on the second serve: touches the net, lands in the box, the second serve is played again
        WaitForServe(Court);
        // A serve that clips the net and lands in the box: CheckFault finds no fault at the bounce
        // position.
        SPointTF Let = FindServe(Court, b => b.m_NetAhead == CBall.ENet.e_Clipped && b.m_ReboundStep[0] != -1
            && !b.CheckFault(ref b.m_ReboundPos, false, true));
        Serve(Court, Let);
        Assert.True(RunUntil(() => Ball.m_NbRebound != 0, 60 * 5));
        Assert.Equal(CBall.ENet.e_Clipped, Ball.m_Net);
        Assert.Equal(EFault.e_None, Ball.m_Fault);
        Assert.Equal(1, Court.m_ServiceNum);
        // A let gives no point.
        Assert.Equal(0, Court.m_Points[0] + Court.m_Points[1]);

        // Into the net on the second serve: a double fault, the point to the receivers
        WaitForServe(Court);
        SPointTF Net = FindServe(Court, b => b.m_NetAhead == CBall.ENet.e_Stopped);
        Serve(Court, Net);
        Assert.True(RunUntil(() => Court.m_Points[0] + Court.m_Points[1] != 0, 60 * 5));
        // The double fault gives the point to the receivers: ServerTeam ^ 1.
        Assert.Equal(1, Court.m_Points[ServerTeam ^ 1]);
        Assert.Equal(CTooFloat.m_1, Court.m_Stat[0][ServerTeam].m_Stat[(int)EMatchStat.e_MS_DoubleFaults]);
    }

    // ---------------------------------------------------------------------------------------------
    // A groundstroke from the baseline at 100 km/h, 10 degrees up, 1 m high: the flight and bounce the court gives it
    private static CBall Strike(CCourt Court, CTooFloat Topspin, CTooFloat Slice)
    {
        CBall Ball = Court.m_Ball;
        // Reset first, so nothing of an earlier flight stays in the steps.
        Ball.Reset();
        Court.m_GameState = EGameState.e_GS_Rally;
        // A second strike, not a serve.
        Ball.m_NbStrike = 2;
        Ball.m_GoSide.Set(-1);
        // Struck from y 1189, the near baseline (half a 23.77 m court, in cm), 100 cm up, toward
        // the far side, where y is negative.
        Ball.SetNewOrigin(0, 1189, 100);
        CTooFloat v = CTooFloat.Fi(100) / CCourt.es_BallInAir;
        // A full turn is 4096 units here: 10 * 4096 / 360 = 113 in integer division (113.8).
        int a = 10 * 4096 / 360;
        Ball.m_Speed0 = new SPointTF(0, -v * CTooFloat.Cos(a), v * CTooFloat.Sin(a));
        Ball.SetSpin(Topspin, Slice);
        Ball.PreRebound(true);
        return Ball;
    }

    [Fact]
    public void BallFlightAndBounceOfAKnownStrike()
    {
        CCourt Court = StartMatch(1, 6, ETieInLastSet.e_Normal);

        CBall Ball = Strike(Court, 0, 0);
        int R = Ball.m_ReboundStep[0];
        CTooFloat Dt = CGameTe.m_SecondByFrame;
        // Flat: over the net, lands in the far half after about a second, the top of the flight before the net
        Assert.Equal(CBall.ENet.e_None, Ball.m_NetAhead);
        // y is negative on the far side: the ball lands between the far baseline (-1189) and 500
        // before the net.
        Assert.InRange(Ball.m_ReboundPos.y.GetFloatChecked(), -1189f, -500f);
        // The bounce step times the seconds per frame gives the time of flight.
        Assert.InRange((R * Dt).GetFloatChecked(), 0.7f, 1.5f);
        // The top of the flight is still on the near side (y > 0), so it comes before the net.
        Assert.True(Ball.m_TopStep[0] > 0 && Ball.GetStep(Ball.m_TopStep[0]).Pos.y > 0);
        // The bounce: the vertical speed turned up and cut by the restitution, the ball slowed along the court
        SPointTF In = Ball.GetStep(R - 1).Speed, Out = Ball.GetStep(R).Speed;
        Assert.True(In.z < 0 && Out.z > 0);
        // The vertical speed comes back up at 60 to 90 percent of its speed coming down.
        Assert.InRange((Out.z / -In.z).GetFloatChecked(), 0.6f, 0.9f);
        Assert.InRange((Out.y / In.y).GetFloatChecked(), 0.4f, 0.95f);
        CTooFloat FlatLength = Ball.m_ReboundPos.y, FlatKept = Out.y / In.y;
        SPointTF Landing = Ball.GetStep(R).Pos;
        // Played frame by frame, the ball goes through the same steps and rebounds there, in
        for (int i = 0; i < R; i++)
            Ball.Curve();
        Assert.Equal(1, Ball.m_NbRebound);
        Assert.Equal(EFault.e_None, Ball.m_Fault);
        Assert.Equal(Landing, Ball.m_Pos);

        // The same strike with topspin dives shorter and keeps more of its speed at the bounce; with slice it floats longer
        Ball = Strike(Court, 40, 0);
        // y is negative, so a larger value means a bounce nearer the net, that is, shorter.
        Assert.True(Ball.m_ReboundPos.y > FlatLength);
        Assert.True(Ball.GetStep(Ball.m_ReboundStep[0]).Speed.y / Ball.GetStep(Ball.m_ReboundStep[0] - 1).Speed.y > FlatKept);
        Ball = Strike(Court, 0, 30);
        // With slice the bounce is either not found (-1) or further than the flat one.
        Assert.True(Ball.m_ReboundStep[0] == -1 || Ball.m_AllReboundPos[0].y < FlatLength);

        // Played again from the same strike, the flight is the same to the last bit
        Ball = Strike(Court, 0, 0);
        // Exact equality: the same strike must give the same numbers bit for bit.
        Assert.Equal(FlatLength, Ball.m_ReboundPos.y);
    }

    // ---------------------------------------------------------------------------------------------
    // Coaching: an exhibition between computer players started from the main menu opens the "Coaching" menu over the
    // match; its items slide the coached player's orders (InGame_p<N>), which CPlayer.Coaching applies at the next frame
    [Fact]
    public void TheCoachingMenuSlidesTheCoachedPlayersOrderAndNotTheOthers()
    {
        // The match of an earlier test is stopped first, so the main menu is reached from a
        // stopped match.
        StopMatch();
        CMenuManagerSys.MenuBack(true);                                                 // the main menu (a match stopped here keeps its menus)
        for (int p = 1; p <= 2; p++)
            CToo.m_Ini.SetValue("TrainingClub_p" + p, "Soul", (int)ESoul.e_AI);     // the menu's "Computer"
        foreach (string Key in new[] { "Return", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "Return" })
            MenusTests.Press(Key);                                                      // Exhibition match, Start the match
        // Set here, so that Dispose stops the match these keys started.
        s_InMatch = true;
        // At most 600 frames for the Coaching menu to show over the match.
        Assert.True(RunUntil(() => System.Linq.Enumerable.Contains(PlayerLoopStandIn.shownTexts, "> Player: A.Exhibit"), 600), "no Coaching menu");
        CPlayer[] Player = CGameTe.m_Court.m_Player;
        // Both distances are kept, to check that only the coached player's changes.
        float[] Dist = { Player[0].m_BaseRallyDist.GetFloatChecked(), Player[1].m_BaseRallyDist.GetFloatChecked() };

        foreach (string Key in new[] { "DownArrow", "DownArrow", "RightArrow" })
            MenusTests.Press(Key);                                                      // Baseline distance: 10
        Assert.Contains("> Baseline distance: 10", PlayerLoopStandIn.shownTexts);
        Assert.Equal(10, Player[0].GetCoaching(ECoachingValue.e_Baseline));
        // A larger base rally distance means he stands further back.
        Assert.True(Player[0].m_BaseRallyDist.GetFloatChecked() > Dist[0]);             // further back
        Assert.Equal(0, Player[1].GetCoaching(ECoachingValue.e_Baseline));
        Assert.Equal(Dist[1], Player[1].m_BaseRallyDist.GetFloatChecked());

        // The XP boost: slid to its amount, then used, paid from his experience a point for a point, once a match
        float Xp = Player[0].m_Skill[35].GetFloatChecked();
        foreach (string Key in new[] { "UpArrow", "UpArrow", "UpArrow", "UpArrow", "UpArrow", "RightArrow", "RightArrow" })
            MenusTests.Press(Key);                                                      // XP boost: 20
        // Sliding the boost's amount does not use it.
        Assert.Equal(0, Player[0].m_XpBoost.GetFloatChecked());
        foreach (string Key in new[] { "DownArrow", "Return", "Return" })
            MenusTests.Press(Key);                                                      // Use the XP boost; not again
        Assert.True(Player[0].m_XpBoost.GetFloatChecked() > 0);
        // Exactly 20 is taken, once, though Return was pressed twice.
        Assert.Equal(Xp - 20, Player[0].m_Skill[35].GetFloatChecked());
    }
}
