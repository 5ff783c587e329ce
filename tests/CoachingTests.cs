using UnityEngine;
using Xunit;

// Coaching during a match with no human: from the program's start to an exhibition between computer players, whose
// start opens the "Coaching" menu over the match; its items slide the coached player's values (InGame_p<N>), which
// CPlayer.Coaching applies at the next frame.
[Collection("Game")]
public class CoachingTests : IClassFixture<MatchGame>
{
    private static void Press(params string[] Keys)
    {
        foreach (string Key in Keys)
        {
            PlayerLoopStandIn.QueueInput(Key);
            PlayerLoopStandIn.Run(3);
        }
    }

    [Fact]
    public void TheCoachingMenuSlidesTheCoachedPlayersValueAndNotTheOthers()
    {
        Press("Return", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "RightArrow",   // Exhibition match: player 1 the computer
            "DownArrow", "DownArrow", "Return");                                            // Start the match
        for (int i = 0; i < 600 && !CMenuManagerSys.IsTopMenu("RTM_Coaching"); i++)
            PlayerLoopStandIn.Step();
        Assert.Contains("> Player: A.Exhibit", PlayerLoopStandIn.shownTexts);
        CPlayer[] Player = CGameTe.m_Court.m_Player;
        float[] Dist = { Player[0].m_BaseRallyDist.GetFloatChecked(), Player[1].m_BaseRallyDist.GetFloatChecked() };

        Press("DownArrow", "DownArrow", "RightArrow");                                     // Baseline distance: 10
        Assert.Contains("> Baseline distance: 10", PlayerLoopStandIn.shownTexts);
        Assert.Equal(10, Player[0].GetCoaching(ECoachingValue.e_Baseline));
        Assert.True(Player[0].m_BaseRallyDist.GetFloatChecked() > Dist[0]);                                   // further back
        Assert.Equal(0, Player[1].GetCoaching(ECoachingValue.e_Baseline));
        Assert.Equal(Dist[1], Player[1].m_BaseRallyDist.GetFloatChecked());
    }
}
