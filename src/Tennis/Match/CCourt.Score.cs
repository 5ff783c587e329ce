/*
 * Applies the end of a rally to the match. NewPoint takes the scoring team and updates the per-set
 * statistics for server, returner and scorer. It then advances points, games and tie-break state;
 * when a set or the match is decided it hands off to WinSet and from there to WinMatch. It also
 * picks the umpire announcement, HUD messages, AI gestures, autosaves and injury checks. All these
 * methods share m_Points, m_Tie, m_Score[set][team], m_Set, m_SetNum and the server/returner
 * fields. WinSet clears m_Tie before NewPoint sets up any tie-break for the next set, so that
 * order matters. SetGameScore mirrors the current points into the ini store after each point.
 */
using UnityEngine;

internal partial class CCourt
{
    /// <summary>
    /// CanDelay lets a network game defer the point to CNetwork instead of scoring it here.
    /// ScoringTeam must be 0 or 1 and is used to index two-team arrays throughout.
    /// </summary>
    internal void NewPoint(int ScoringTeam, bool CanDelay = true)
    {
        // Stays 0 unless the returner leads with game points still to play; it is copied into
        // m_NbPrevBreakPoint at the end, so the next point can tell that break chances were lost.
        int nbBreakPoint = 0;
        // e_HudI_Max means no game, set, match or break point was flagged; it becomes
        // m_PrevHudInfo for the next point.
        EHudInfo hudInfo = EHudInfo.e_HudI_Max;
        bool setWon = false;
        // A prediction court only simulates play and must never touch the real score.
        if (this.m_Prediction)
        {
            return;
        }
        CAssert.Check(ScoringTeam == 0 || ScoringTeam == 1, string.Empty);
        // Clamps any larger value to 1 so the array indexing below stays in range even when the
        // assert is not fatal.
        ScoringTeam = Mathf.Min(1, ScoringTeam);
        // In a network game the point is only reported here and the method returns without
        // scoring. The score changes only through a call with CanDelay false or outside a network
        // game.
        if (this.m_NetworkGame && CanDelay)
        {
            CNetwork.Scoring(ScoringTeam);
            this.m_NbFrameForNetworkScore = 0;
            return;
        }
        // m_Last[0] is the index of the player who made the last stroke; & 1 gives that player's
        // team, since slots 0 and 2 are team 0 and slots 1 and 3 are team 1.
        int lastTeam = this.m_Last[0] & 1;
        CPlayer lastPlayer = this.m_Player[this.m_Last[0]];
        CPlayer opponent = this.m_Player[lastTeam ^ 1];
        CCoach.SHumanExtra.SInfo info = lastPlayer.m_Info;
        // In doubles, when the opponent in slot 0/1 made no stroke, the partner in slot 2/3 is
        // taken as the opponent. Gesture choice uses it when the last stroke counts as a winner
        // for the other side.
        if (opponent.m_LastStrikeControl == EStrikeControl.e_None && this.m_DoubleTeam[lastTeam ^ 1])
        {
            opponent = this.m_Player[(lastTeam ^ 1) + 2];
        }
        this.Scoring(ScoringTeam);
        // In point-demo mode the outcome is scripted; a point that does not match
        // m_DemoScoringTeam (stored as team + 1) is dropped before any state changes.
        if (CGameSys.m_DemoMode == EDemoMode.e_DM_PointDemo)
        {
            CAssert.Check(this.m_DemoScoringTeam == ScoringTeam + 1, string.Empty);
            if (this.m_DemoScoringTeam != ScoringTeam + 1)
            {
                return;
            }
        }
        this.m_LastScoringTeam = ScoringTeam;
        // Alternates the service side sign after each point; tie-break server changes and game
        // wins overwrite it below.
        this.m_Ball.m_ServiceSide.Set(-this.m_Ball.m_ServiceSide);
        int serverTeam = this.m_ServerTeam & 1;
        int returnerTeam = this.m_ReturnerTeam & 1;
        CTooFloat[] serverStat = this.m_Stat[this.m_SetNum][serverTeam].m_Stat;
        CTooFloat[] returnerStat = this.m_Stat[this.m_SetNum][returnerTeam].m_Stat;
        CTooFloat[] scorerStat = this.m_Stat[this.m_SetNum][ScoringTeam].m_Stat;
        // Tested before m_Points is incremented, so it reflects the score the point was played at.
        // Outside a tie-break, a returner on at least 3 points and ahead means the point was a
        // break point. Example: 30-40 is server 2, returner 3.
        if (this.m_Tie == 0 && this.m_Points[serverTeam ^ 1] >= 3 && this.m_Points[serverTeam ^ 1] - this.m_Points[serverTeam] > 0)
        {
            this.m_Stat[this.m_SetNum][serverTeam ^ 1].m_Stat[14] += 1f;
            // The server saved the break point with an m_Last[1] stroke of 5 or 6 that was not a
            // forced error. The counter resets when the game ends, so the triple achievement fires
            // only within one game.
            if (ScoringTeam == serverTeam && (this.m_Last[1] == 5 || this.m_Last[1] == 6) && lastPlayer.m_ForcedError == EForcedError.e_FE_None)
            {
                lastPlayer.Achieved(EAchievement.e_Ach_BreakPointSavedWithAce);
                this.m_NbBreakPointSavedByAceInThisGame++;
                if (this.m_NbBreakPointSavedByAceInThisGame == 3)
                {
                    lastPlayer.Achieved(EAchievement.e_Ach_BreakPointSaved3TimesInAnyGame);
                }
            }
        }
        this.CountWinner(ScoringTeam);
        this.m_Points[ScoringTeam]++;
        this.m_Stat[this.m_SetNum][ScoringTeam].m_Stat[19] += 1f;
        serverStat[2]++;
        // The service speed record is skipped only for a second serve whose last stroke kind is 6
        // and which ended with a fault.
        if (this.m_ServiceNum == 0 || this.m_Ball.m_Fault == EFault.e_None || this.m_Last[1] != 6)
        {
            serverStat[5] = CMath.Max(this.m_ServiceSpeed, serverStat[5]);
        }
        // First-serve and second-serve counters go into separate slots; a second serve is counted
        // only under the same condition as the speed record.
        if (this.m_ServiceNum == 0)
        {
            serverStat[0]++;
            serverStat[6] += this.m_ServiceSpeed;
            if (serverTeam == ScoringTeam)
            {
                serverStat[1]++;
            }
        }
        else if (this.m_Ball.m_Fault == EFault.e_None || this.m_Last[1] != 6)
        {
            serverStat[3]++;
            serverStat[7] += this.m_ServiceSpeed;
            if (serverTeam == ScoringTeam)
            {
                serverStat[4]++;
            }
        }
        if (this.m_ServeVolleying)
        {
            serverStat[21]++;
            if (serverTeam == ScoringTeam)
            {
                serverStat[20]++;
            }
        }
        else
        {
            serverStat[23]++;
            if (serverTeam == ScoringTeam)
            {
                serverStat[22]++;
            }
        }
        // For each team, checks its one or two players (slots i and i + 2). The first active
        // player whose last stroke matches the listed strokes, or who is within 790 on Y in
        // singles, counts the point in slot 16, plus slot 15 if that team scored; the break stops
        // it counting twice in doubles.
        for (int i = 0; i < 2; i++)
        {
            int j;
            for (j = i; j < 4; j += 2)
            {
                CPlayer player = this.m_Player[j];
                if (player.m_Info.Soul != ESoul.e_None && (player.m_LastStrike == EAnimation.e_Smash || player.m_LastStrike == EAnimation.e_SmashBH || player.m_LastStrike == EAnimation.e_VolleyFH || player.m_LastStrike == EAnimation.e_VolleyBH || player.m_LastStrikeBeforeRebound || (!this.m_DoubleTeam[i] && CMath.Abs(player.m_YonLastStrike) < 790)))
                {
                    this.m_Stat[this.m_SetNum][i].m_Stat[16] += 1f;
                    if (i == ScoringTeam)
                    {
                        this.m_Stat[this.m_SetNum][i].m_Stat[15] += 1f;
                    }
                    break;
                }
            }
            if (j == 4)
            {
                this.m_Stat[this.m_SetNum][i].m_Stat[18] += 1f;
                if (i == ScoringTeam)
                {
                    this.m_Stat[this.m_SetNum][i].m_Stat[17] += 1f;
                }
            }
        }
        int nbStrike = this.m_Ball.m_NbStrike;
        // Only a point that ended after exactly two strikes counts here, and only when the
        // returner's team won it.
        if (returnerTeam == ScoringTeam && nbStrike > 1 && nbStrike <= 2)
        {
            returnerStat[29] += 1f;
            this.m_Player[returnerTeam].IncreaseStat(EAchievementStat.e_Stat_PointWonWithReturner);
        }
        bool dropShotWinner = false;
        bool volleyDropShotWinner = false;
        // The drop-shot counters are split on m_Last[1]: kinds 0 and 1 go to slot 31, every other
        // kind to slot 32 and the volley drop achievement.
        if (this.GetLastInterestingStrike() == EStrikeControl.e_DropShot && (this.m_Ball.m_Fault == EFault.e_None || lastPlayer.m_ForcedError == EForcedError.e_FE_CountAsWinnerForOpponent))
        {
            if (this.m_Last[1] == 0 || this.m_Last[1] == 1)
            {
                scorerStat[31] += 1f;
                dropShotWinner = true;
            }
            else
            {
                scorerStat[32] += 1f;
                volleyDropShotWinner = true;
                lastPlayer.Achieved(EAchievement.e_Ach_VolleyDropWinner);
            }
        }
        // When the point ended on a fault or on a forced error counted as a winner, the last
        // strike did not land. It is removed from the rally length before bucketing.
        if (this.m_Ball.m_Fault != EFault.e_None || lastPlayer.m_ForcedError == EForcedError.e_FE_CountAsWinnerForOpponent)
        {
            nbStrike--;
        }
        // Rally-length buckets: up to 4 strikes, 5 to 8, and more than 8. Example: 7 strikes
        // ending in a fault become 6 and land in slot 25.
        if (nbStrike <= 4)
        {
            scorerStat[24] += 1f;
        }
        else if (nbStrike <= 8)
        {
            scorerStat[25] += 1f;
        }
        else
        {
            scorerStat[26] += 1f;
        }
        // Total strikes and number of points are both added to team 0's row, so an average rally
        // length can be derived from these two slots.
        this.m_Stat[this.m_SetNum][0].m_Stat[33] += (float)nbStrike;
        this.m_Stat[this.m_SetNum][0].m_Stat[34] += 1f;
        // In a tie-break, after every odd point total (1, 3, 5...) the serve passes on. (x - 1) &
        // 3 cycles the four server slots 0→3→2→1→0, and (x - 1) & 1 toggles the returner team.
        if (this.m_Tie != 0 && (this.m_Points[0] + this.m_Points[1] & 1) != 0)
        {
            this.m_ServerTeam = (this.m_ServerTeam - 1 & 3);
            this.m_ReturnerTeam = (this.m_ReturnerTeam - 1 & 1);
            this.m_Ball.m_ServiceSide.Set(-1);
        }
        // Outside a tie-break, 4-4 folds back to 3-3, so advantage is always 4-3 and deuce is
        // always 3-3.
        if (this.m_Points[0] == 4 && this.m_Points[1] == 4 && this.m_Tie == 0)
        {
            this.m_Points[1] = (this.m_Points[0] = 3);
        }
        if (this.m_Points[0] == 3 && this.m_Points[1] == 3 && this.m_Tie == 0)
        {
            this.m_NbDeuce++;
        }
        if (this.m_Tie == 0)
        {
            int pointsA = this.m_Points[0];
            int pointsB = this.m_Points[1];
            // Announcement points are read from the server's point of view, so the called score is
            // server first.
            int serverPoints = this.m_Points[this.m_Server & 1];
            int returnerPoints = this.m_Points[this.m_ReturnerTeam & 1];
            if (serverPoints == 4 && returnerPoints == 3)
            {
                this.m_NextAnnouncement = ESoundTe.e_Snd_Score_Adv1;
            }
            else if (returnerPoints == 4 && serverPoints == 3)
            {
                this.m_NextAnnouncement = ESoundTe.e_Snd_Score_Adv2;
            }
            else
            {
                if ((this.m_Server & 1) != 0)
                {
                    // Swaps so pointsA is the server's count. The sound index is pointsA * 4 +
                    // pointsB - 1 from e_Snd_Score_0_0; for example, server 2 and returner 1 gives
                    // offset 8.
                    CToo.Swap<int>(ref pointsA, ref pointsB);
                }
                if (pointsA < 4 && pointsB < 4)
                {
                    this.m_NextAnnouncement = ESoundTe.e_Snd_Score_0_0 + (pointsA * 4 + pointsB - 1);
                }
                else
                {
                    this.m_NextAnnouncement = ESoundTe.es_None;
                }
            }
        }
        else
        {
            this.m_NextAnnouncement = ESoundTe.es_None;
        }
        // In a tie-break, ends change after every 6 points in total, with 20 units of simulated
        // time added.
        if (this.m_Tie != 0 && (this.m_Points[0] + this.m_Points[1]) % 6 == 0)
        {
            this.m_WillSwapEnds = ESwapEnds.e_SwapEnds_Play;
            this.m_GoingToAddSimulTime += 20;
        }
        bool gameWon = false;
        // A game needs at least 4 + m_Tie points and a 2-point lead. With the default 7-point
        // tie-break m_Tie is 3, so 7 points are needed; with the master tie-break of 10 it is 6.
        if (this.m_Points[ScoringTeam] >= 4 + this.m_Tie && this.m_Points[ScoringTeam] - this.m_Points[ScoringTeam ^ 1] >= 2)
        {
            this.m_NbDeuce = 0;
            this.m_Score[this.m_SetNum][ScoringTeam]++;
            this.m_GameNum++;
            this.m_NextAnnouncement = ESoundTe.e_Snd_Game_A + ScoringTeam;
            gameWon = true;
            // Slot 13 is bumped only when the receiving team takes a regular game.
            if (ScoringTeam != (this.m_ServerTeam & 1) && this.m_Tie == 0)
            {
                this.m_Stat[this.m_SetNum][ScoringTeam].m_Stat[13] += 1f;
            }
            // After a tie-break, the server and returner saved at its start are restored before
            // the normal per-game rotation below is applied.
            if (this.m_Tie != 0)
            {
                this.m_ServerTeam = this.m_ServerTie;
                this.m_ReturnerTeam = this.m_ReturnerTie;
                for (int j = 0; j < 2; j++)
                {
                    this.m_Player[j * 2 + ScoringTeam].Achieved(EAchievement.e_Ach_WinTieBreak);
                }
            }
            this.m_ServerTeam = (this.m_ServerTeam - 1 & 3);
            this.m_ReturnerTeam = (this.m_ReturnerTeam - 1 & 1);
            this.m_Ball.m_ServiceSide.Set(1);
            CTooFloat simulTimeFactor = 0f;
            // Ends change after odd game totals. The simulated-time factor is 20% after the first
            // game and 100% after later ones. Example: 2-1 gives total 3, so ends swap and 80
            // units are added.
            if ((this.m_Score[this.m_SetNum][0] + this.m_Score[this.m_SetNum][1] & 1) != 0)
            {
                this.m_WillSwapEnds = ESwapEnds.e_SwapEnds_Play;
                if (this.m_Score[this.m_SetNum][0] + this.m_Score[this.m_SetNum][1] > 1)
                {
                    simulTimeFactor = 1f;
                }
                else
                {
                    simulTimeFactor = CTF.Pc(20);
                }
            }
            // Rule counts are re-read from the ini between games, except in online play and point
            // demos, so both peers and demos keep the values they started with.
            if (CNetworkSys.m_Status != CNetworkSys.EStatus.e_InProgress && CGameSys.m_DemoMode != EDemoMode.e_DM_PointDemo)
            {
                this.m_NbGamePerSet = CToo.m_Ini.GetInt(this.m_IniSection, "GamesPerSet", 6, true);
                this.m_NbPointInTieBreak = CToo.m_Ini.GetInt("Game", "NbTieBreakPoint", 7, true);
                this.m_NbPointInMasterTieBreak = CToo.m_Ini.GetInt("Game", "NbMasterTbPoint", 10, true);
            }
            // At NbGamePerSet-all a tie-break starts. The last set only gets one with e_Normal or
            // e_Master; other modes except e_AllOff allow it before the last set, and every mode
            // allows it in set 0.
            if (this.m_Score[this.m_SetNum][0] == this.m_NbGamePerSet && this.m_Score[this.m_SetNum][1] == this.m_NbGamePerSet && (this.m_TieInLastSet == ETieInLastSet.e_Normal || this.m_TieInLastSet == ETieInLastSet.e_Master || (this.m_TieInLastSet != ETieInLastSet.e_AllOff && (this.m_SetNum < this.m_LastSet || this.m_SetNum == 0))))
            {
                this.m_Tie = this.m_NbPointInTieBreak - 4;
                this.m_Match = 2;
                this.m_ServerTie = this.m_ServerTeam;
                this.m_ReturnerTie = this.m_ReturnerTeam;
            }
            else if ((this.m_Score[this.m_SetNum][ScoringTeam] >= this.m_NbGamePerSet && this.m_Score[this.m_SetNum][ScoringTeam] - this.m_Score[this.m_SetNum][ScoringTeam ^ 1] >= 2) || this.m_Tie != 0)
            {
                if (this.m_Tie != 0)
                {
                    // Only the loser's tie-break points are stored in m_ScoreTie.
                    this.m_ScoreTie[this.m_SetNum][ScoringTeam ^ 1] = this.m_Points[ScoringTeam ^ 1];
                }
                setWon = true;
                // WinSet increments m_SetNum and resets m_Tie to 0, so the checks below decide
                // whether the new set opens straight into a tie-break.
                this.WinSet(ScoringTeam);
                simulTimeFactor = CTF.Pc(125);
                // m_SetNum already points at the new set here, so the master tie-break is set up
                // when the set about to start is the last one. A NbGamePerSet of 0 makes every
                // later set a regular tie-break.
                if (this.m_SetNum == this.m_LastSet && this.m_TieInLastSet == ETieInLastSet.e_Master)
                {
                    this.m_Tie = this.m_NbPointInMasterTieBreak - 4;
                    this.m_Match = 3;
                }
                else if (this.m_NbGamePerSet == 0)
                {
                    this.m_Tie = this.m_NbPointInTieBreak - 4;
                    this.m_Match = 2;
                }
                if (this.m_Tie != 0)
                {
                    this.m_ServerTie = this.m_ServerTeam;
                    this.m_ReturnerTie = this.m_ReturnerTeam;
                }
            }
            else
            {
                // A non-deciding game ends any tie-break state.
                this.m_Tie = 0;
                this.m_Match = 1;
            }
            // The cast is true only for a nonzero factor; no time is added once the match has
            // ended.
            if ((bool)simulTimeFactor && this.m_GameState != EGameState.e_GS_MatchEnd)
            {
                this.m_GoingToAddSimulTime += (int)(80 * simulTimeFactor);
            }
            // Points and the per-game ace-save counter reset only after UpdateStat has seen the
            // finished game? No: they reset before UpdateStat(true), which therefore runs on a 0-0
            // game score.
            this.m_Points[1] = (this.m_Points[0] = 0);
            this.m_NbBreakPointSavedByAceInThisGame = 0;
            this.UpdateStat(true);
            // Autosave level 2 or higher saves after every game, level 3 or higher after every
            // point too, while a tour match is running.
            if (this.m_GameState != EGameState.e_GS_MatchEnd && CGame.m_Tour.m_InMatch != CWorldTour.EInMatch.e_IM_No && CToo.m_Ini.GetInt("Game", "Autosave", 3, true) >= 2)
            {
                CGame.m_Tour.Save("WT_Current.Sav", CWorldTour.ESaveMatch.e_InProgress);
            }
        }
        else
        {
            // m_PrevHudInfo is what the previous point flagged, so these count points won by a
            // team that faced a match or set point.
            if (this.m_PrevHudInfo == EHudInfo.e_HudI_MatchPoint)
            {
                scorerStat[28] += 1f;
            }
            else if (this.m_PrevHudInfo == EHudInfo.e_HudI_SetPoint)
            {
                scorerStat[27] += 1f;
            }
            this.UpdateStat(false);
            if (CGame.m_Tour.m_InMatch != CWorldTour.EInMatch.e_IM_No && CGameTe.m_SkippingTo <= ESkippingDemoPlay.e_SDP_Delay && CToo.m_Ini.GetInt("Game", "Autosave", 3, true) >= 3)
            {
                CGame.m_Tour.Save("WT_Current.Sav", CWorldTour.ESaveMatch.e_InProgress);
            }
            // The server needs 3 + m_Tie points and a lead for a game point; inside a tie-break
            // that game is a set point, or a match point when the server's team is one set from
            // m_NbSet. The lead is passed as the count, for example 40-15 gives 2.
            if (this.m_Points[this.m_ServerTeam & 1] >= 3 + this.m_Tie && this.m_Points[this.m_ServerTeam & 1] > this.m_Points[this.m_ReturnerTeam & 1])
            {
                hudInfo = EHudInfo.e_HudI_GamePoint;
                if (this.m_Tie != 0)
                {
                    if (this.m_Set[this.m_ServerTeam & 1] == this.m_NbSet - 1)
                    {
                        hudInfo = EHudInfo.e_HudI_MatchPoint;
                    }
                    else
                    {
                        hudInfo = EHudInfo.e_HudI_SetPoint;
                    }
                }
                hudInfo = this.SetHudInfo(hudInfo, this.m_Points[this.m_ServerTeam & 1] - this.m_Points[this.m_ReturnerTeam & 1], 0, true);
            }
            else if (this.m_Points[this.m_ReturnerTeam & 1] >= 3 + this.m_Tie && this.m_Points[this.m_ReturnerTeam & 1] > this.m_Points[this.m_ServerTeam & 1])
            {
                hudInfo = EHudInfo.e_HudI_BreakPoint;
                if (this.m_Tie != 0)
                {
                    if (this.m_Set[this.m_ReturnerTeam & 1] == this.m_NbSet - 1)
                    {
                        hudInfo = EHudInfo.e_HudI_MatchPoint;
                    }
                    else
                    {
                        hudInfo = EHudInfo.e_HudI_SetPoint;
                    }
                }
                // The size of the returner's lead is the number of break points. For example,
                // 15-40 gives 2, and the value also drives the crowd reaction on the next point.
                nbBreakPoint = this.m_Points[this.m_ReturnerTeam & 1] - this.m_Points[this.m_ServerTeam & 1];
                hudInfo = this.SetHudInfo(hudInfo, nbBreakPoint, 1, true);
            }
        }
        this.UpdateInternetScore();
        this.SetGameScore();
        // Players rest between points only when ends change or a set was won.
        this.m_RestMode = ((this.m_WillSwapEnds != ESwapEnds.e_SwapEnds_Play && !setWon) ? ERestMode.e_RM_None : ERestMode.e_RM_Classic);
        // m_PlaySide is flipped here directly, and the pending flag is cleared, unless the match
        // has ended.
        if (this.m_WillSwapEnds != ESwapEnds.e_SwapEnds_None && this.m_GameState != EGameState.e_GS_MatchEnd)
        {
            if (this.m_WillSwapEnds == ESwapEnds.e_SwapEnds_Play)
            {
                this.m_PlaySide.Swap();
            }
            this.m_WillSwapEnds = ESwapEnds.e_SwapEnds_None;
        }
        if (this.m_Ball.m_Fault == EFault.e_None || lastPlayer.m_ForcedError == EForcedError.e_FE_CountAsWinnerForOpponent)
        {
            if (this.m_Last[1] == 5 || this.m_Last[1] == 6)
            {
                // The chance to show the ace message is m_GameNum / (aces + m_GameNum + 1), so it
                // grows through the match. Example: game 5 with 2 aces gives 5/8.
                if (lastPlayer.m_ForcedError == EForcedError.e_FE_None && CGameTe.RandomF() < new CTooFloat(this.m_GameNum) / (info.Ace[0] + this.m_GameNum + 1))
                {
                    this.SetHudInfo(EHudInfo.e_HudI_Ace, info.Ace[0], 0, true);
                }
            }
            else if (lastPlayer.m_ForcedError == EForcedError.e_FE_None && (this.m_Last[1] == 0 || this.m_Last[1] == 1 || this.m_Last[1] == 2 || this.m_Last[1] == 3 || this.m_Last[1] == 4))
            {
                // The fifth value of the stroke's NbStrike row feeds the HUD count. The chance is
                // half of the ace formula; for example, game 4 with 3 such winners gives 4 * 0.5 /
                // 8 = 0.25.
                int nbWinner = (int)info.NbStrike[this.m_Last[1]][4];
                if (CGameTe.RandomF() < this.m_GameNum * CTF.m_Half / (nbWinner + this.m_GameNum + 1))
                {
                    this.SetHudInfo(EHudInfo.e_HudI_Winner, nbWinner, this.m_Last[1], true);
                }
            }
            if (info.Soul == ESoul.e_AI)
            {
                CPlayer gesturePlayer = (lastPlayer.m_ForcedError != EForcedError.e_FE_CountAsWinnerForOpponent) ? lastPlayer : opponent;
                // An AI player celebrates when break points were just lost, when a set was won, or
                // at random. The random chance is 1 - 10 / (strikes + 10), so a 10-strike rally
                // gives 50%.
                if ((this.m_NbPrevBreakPoint != 0 && nbBreakPoint == 0) || setWon || CGameTe.RandomF() > new CTooFloat(10) / (this.m_Ball.m_NbStrike + 10))
                {
                    CTooFloat rnd = CGameTe.RandomF();
                    // The set-win gesture depends on the set count: level sets, the gesturer's
                    // team still behind, or ahead.
                    if (setWon && this.m_Set[0] == this.m_Set[1])
                    {
                        gesturePlayer.AiSetGesture((rnd < CTF.Pc(50)) ? EAnimation.e_ArmsUpLeft : EAnimation.e_ArmsUp);
                    }
                    else if (setWon && this.m_Set[gesturePlayer.m_Num & 1] < this.m_Set[(gesturePlayer.m_Num & 1) ^ 1])
                    {
                        gesturePlayer.AiSetGesture((rnd < CTF.Pc(20)) ? EAnimation.e_ArmsUpLeft : ((rnd < CTF.Pc(40)) ? EAnimation.e_ArmsUp : EAnimation.e_ArmsUpRight));
                    }
                    else
                    {
                        gesturePlayer.AiSetGesture((rnd < CTF.Pc(50)) ? EAnimation.e_ArmsUp : EAnimation.e_ArmsUpRight);
                    }
                }
                else if (lastPlayer.m_GotLucky || (lastPlayer.m_NetOnStrikeNum >= 0 && this.m_Ball.m_NbStrike - lastPlayer.m_NetOnStrikeNum <= 3))
                {
                    gesturePlayer.AiSetGesture(EAnimation.e_Sorry);
                }
            }
        }
        else
        {
            int nbError = 1;
            if (this.m_Last[1] == 6)
            {
                // m_Last[1] of 6 reads its count from row 5 of m_Stat for the last striker's team;
                // the HUD chance is m_GameNum / (count + m_GameNum).
                nbError = this.m_Stat[5][lastTeam].m_Stat[9].GetInt();
                if (CGameTe.RandomF() < new CTooFloat(this.m_GameNum) / (nbError + this.m_GameNum))
                {
                    this.SetHudInfo(EHudInfo.e_HudI_DoubleFault, this.m_Stat[5][lastTeam].m_Stat[9].GetFloatChecked(), 0, true);
                }
            }
            else if (this.m_Last[1] != 5 && lastPlayer.m_ForcedError == EForcedError.e_FE_None)
            {
                nbError = (int)info.NbStrike[this.m_Last[1]][2];
                if (this.m_Last[1] == 0 || this.m_Last[1] == 1 || this.m_Last[1] == 2 || this.m_Last[1] == 3 || this.m_Last[1] == 4)
                {
                    if (CGameTe.RandomF() < this.m_GameNum * CTF.m_Half / (nbError + this.m_GameNum + 2))
                    {
                        this.SetHudInfo(EHudInfo.e_HudI_Error, nbError, this.m_Last[1], true);
                    }
                }
            }
            // An erring AI player replays a stroke motion: 20% backhand, 40% forehand, 40% lob.
            if (info.Soul == ESoul.e_AI && ((this.m_NbPrevBreakPoint != 0 && nbBreakPoint == 0) || setWon || CGameTe.RandomF() < this.m_GameNum * CTF.m_Half / (nbError + this.m_GameNum + 2)))
            {
                CTooFloat rnd = CGameTe.RandomF();
                lastPlayer.AiSetGesture((rnd < CTF.Pc(20)) ? EAnimation.e_Backhand : ((rnd < CTF.Pc(60)) ? EAnimation.e_Forehand : EAnimation.e_Lob));
            }
            // The previous point offered break points and this one does not, so the crowd groans
            // at once if applause was called with nothing playing; otherwise the groan is queued
            // through m_CrowdDisappointed.
            if (this.m_NbPrevBreakPoint != 0 && nbBreakPoint == 0)
            {
                if (this.m_ApplauseCalled && this.m_LastApplause == ESoundTe.es_None)
                {
                    this.m_LastApplause = this.PlayAnnounce(ESoundTe.e_Snd_Crowd_Disappointed, -1);
                }
                else
                {
                    this.m_CrowdDisappointed = true;
                }
            }
        }
        // Reactions from every active AI player: scorers who got lucky on an opponent's fault
        // apologise, losers who guessed the ball out replay a stroke, and losers of a clean winner
        // may applaud a long rally.
        for (int i = 0; i < 4; i++)
        {
            CPlayer player = this.m_Player[i];
            if (player.m_Info.Soul != ESoul.e_None)
            {
                if (player.m_Info.Soul == ESoul.e_AI)
                {
                    if ((i & 1) == ScoringTeam)
                    {
                        if (lastPlayer.m_ForcedError != EForcedError.e_FE_CountAsWinnerForOpponent && this.m_Ball.m_Fault != EFault.e_None && player.m_GotLucky)
                        {
                            player.AiSetGesture(EAnimation.e_Sorry);
                        }
                    }
                    else if (player.m_GuessedOut)
                    {
                        CTooFloat rnd = CGameTe.RandomF();
                        player.AiSetGesture((rnd < CTF.Pc(40)) ? EAnimation.e_Backhand : ((rnd < CTF.Pc(65)) ? EAnimation.e_Forehand : EAnimation.e_Lob));
                    }
                    else if (this.m_Ball.m_Fault == EFault.e_None || lastPlayer.m_ForcedError == EForcedError.e_FE_CountAsWinnerForOpponent)
                    {
                        // Applause needs at least 10 strikes. The chance grows with each strike
                        // past 9 and is certain from 25.
                        if (this.m_Ball.m_NbStrike >= 10 && (this.m_Ball.m_NbStrike >= 25 || CGameTe.RandomF() < (this.m_Ball.m_NbStrike - 9) * (CTF.m_Half >> 4)))
                        {
                            player.AiSetGesture(EAnimation.e_Applause);
                        }
                    }
                }
            }
        }
        // Same long-rally test as the applause, rolled again. From 50 strikes both slots of the
        // scoring team get the very-long-rally achievement.
        if (this.m_Ball.m_NbStrike >= 10 && (this.m_Ball.m_NbStrike >= 25 || CGameTe.RandomF() < (this.m_Ball.m_NbStrike - 9) * (CTF.m_Half >> 4)))
        {
            this.SetHudInfo(EHudInfo.e_HudI_StrikeCount, this.m_Ball.m_NbStrike, 0, true);
            if (this.m_Ball.m_NbStrike >= 50)
            {
                for (int i = 0; i < 2; i++)
                {
                    this.m_Player[i * 2 + ScoringTeam].Achieved(EAchievement.e_Ach_VeryLongRallyWinner);
                }
            }
        }
        // At most one of these three extra HUD messages is shown per point, each with a 35%
        // chance, in this order of priority.
        if (dropShotWinner && CGameTe.RandomF() < CTF.Pc(35))
        {
            this.SetHudInfo(EHudInfo.e_HudI_DropShotWinner, this.m_Stat[5][ScoringTeam].m_Stat[31].GetFloatChecked(), 0, true);
        }
        else if (volleyDropShotWinner && CGameTe.RandomF() < CTF.Pc(35))
        {
            this.SetHudInfo(EHudInfo.e_HudI_VolleyDropShotWinner, this.m_Stat[5][ScoringTeam].m_Stat[32].GetFloatChecked(), 0, true);
        }
        else if (this.m_Ball.m_Fault == EFault.e_None && (bool)this.m_LastSpeed && this.m_Last[1] != 5 && this.m_Last[1] != 6 && CGameTe.RandomF() < CTF.Pc(35))
        {
            this.SetHudInfo(EHudInfo.e_HudI_WinnerSpeed, this.m_LastSpeed.GetFloatChecked(), 0, true);
        }
        // Saved for the next call: set or match point counting and the lost-break-point checks
        // read them.
        this.m_PrevHudInfo = hudInfo;
        this.m_NbPrevBreakPoint = nbBreakPoint;
        // Each point adds 3 to the allowed menu time, capped at 75; WinSet sets it straight to 75.
        CGameTe.m_MaxMenuTime = Mathf.Min(75f, CGameTe.m_MaxMenuTime + 3f);
        if (this.m_GameState != EGameState.e_GS_MatchEnd && this.m_GameState != EGameState.e_GS_MatchEnded && CGame.m_Tour.m_InMatch == CWorldTour.EInMatch.e_IM_Yes)
        {
            // A negative m_HandleInjuryRisk means no check is pending. Otherwise the value grows
            // by 1 / 0.857² (about 1.36×) per point until it exceeds 0.857 or a game ends; then
            // every tour player is checked once. Example: 0.5 becomes 0.68, then 0.93, and the
            // check runs on the third point.
            if (this.m_HandleInjuryRisk >= 0f)
            {
                if (gameWon || this.m_HandleInjuryRisk > 0.857f)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        CPlayer player = this.m_Player[i];
                        if (player.m_Info.Soul != ESoul.e_None && player.m_InfoBnk.TourNum != -1)
                        {
                            // Doubles players get one fifth of the singles injury weight.
                            float multFactor = 1f * ((!this.m_DoubleTeam[i & 1]) ? 1f : 0.2f);
                            CPlayerBnk playerBnk = CGame.m_Tour.GetPlayerBnk(player.m_InfoBnk.TourNum);
                            // Skills are copied back into the tour record before the risk is
                            // evaluated on it.
                            player.CopyBackSkillToWorldTourPlayer();
                            if (CGame.m_Tour.HandleInjuryRisk(playerBnk, true, multFactor, true))
                            {
                                // The first injured player stops the checks, halts skipping and
                                // pauses the game until the injury status is handled.
                                this.m_WaitingForInjuryStatus = i;
                                this.m_JustGotInjured = true;
                                CGameTe.SetSkipping(ESkippingDemoPlay.e_SDP_None);
                                CGameTe.m_RunGame = false;
                                break;
                            }
                        }
                    }
                    this.m_HandleInjuryRisk = -1f;
                }
                else
                {
                    this.m_HandleInjuryRisk /= CMath.Squared(0.857f);
                }
            }
            if (gameWon)
            {
                // Every won game re-rolls the pending value, so the next check falls a few points
                // into the following game.
                this.m_HandleInjuryRisk = CWorldTour.TemRandom();
            }
        }
    }

    /// <summary>
    /// Publishes the current game or tie-break points for both teams into the ini store, under the
    /// fixed sections StatTeam1Set0 and StatTeam2Set0.
    /// </summary>
    internal void SetGameScore()
    {
        CToo.m_Ini.SetValue("Intern", "TieBreak", (double)this.m_Tie);
        for (int i = 0; i < 2; i++)
        {
            string section = (i == 0) ? "StatTeam1Set0" : "StatTeam2Set0";
            if (this.m_Tie != 0)
            {
                // Tie-break points below 10 are zero-padded to two digits, for example "07";
                // larger ones are written as numbers.
                if (this.m_Points[i] < 10)
                {
                    CToo.m_Ini.SetValue(section, "Score", this.m_Points[i].ToString("D2"));
                }
                else
                {
                    CToo.m_Ini.SetValue(section, "Score", (double)this.m_Points[i]);
                }
            }
            else
            {
                // Regular games map points to a text key by character: 0 points gives "Score01", 3
                // gives "Score04", and advantage (4) gives "Score05".
                string key = "Score0" + (char)(49 + this.m_Points[i]);
                CToo.m_Ini.SetValue(section, "Score", CMenuManagerSys.GetTextDirect(key, true, false));
            }
            CToo.m_Ini.SetValue(section, "ScoreNum", (double)this.m_Points[i]);
        }
    }

    /// <summary>
    /// Changes ends right away: every player plays the swap animation, has any strike cancelled and
    /// has their side flipped. The game then waits in e_GS_WaitaBit for 1000 time units, with the
    /// previous state kept in m_GameStateBak.
    /// </summary>
    internal void SwapEnds()
    {
        this.m_WillSwapEnds = ESwapEnds.e_SwapEnds_None;
        for (int i = 0; i < 4; i++)
        {
            CPlayer player = this.m_Player[i];
            CSpriteState spriteState = player.m_SpriteState;
            CTooFloat speedMult = 0f;
            // The speed multiplier of 0 is passed as-is to SetAnim3d.
            spriteState.SetAnim3d(EAnimation.e_SwapEnds, false, speedMult, EAnimation.e_Forehand);
            player.m_Striking = EStrikePhase.e_None;
            player.m_Side.Swap();
        }
        this.m_GameStateBak = this.m_GameState;
        this.m_GameState = EGameState.e_GS_WaitaBit;
        this.m_WaitTime = (CGameTe.m_CurrentTime + 1000).GetInt();
        CGameTe.PrintInfo("ChangeOfEnds", new object[0]);
        this.m_PlaySide.Swap();
    }

    /// <summary>
    /// Records a set won by Team and either ends the match or moves on to the next set. It is
    /// called from NewPoint before that method decides on the next set's tie-break.
    /// </summary>
    internal void WinSet(int Team)
    {
        // The 6-0 achievement is given only in the m_PlayerCfg 0 setup, to slot Team and slot Team
        // ^ 1.
        if (this.m_Score[this.m_SetNum][Team] == 6 && this.m_Score[this.m_SetNum][Team ^ 1] == 0 && this.m_PlayerCfg == 0)
        {
            this.m_Player[Team].Achieved(EAchievement.e_Ach_DoubleBagel);
            this.m_Player[Team ^ 1].Achieved(EAchievement.e_Ach_DoubleBagled);
        }
        this.m_Set[Team]++;
        // m_CurrentTime is divided by 1000 to store the set duration; the last-set markers then
        // move forward, so the next set measures from here.
        this.m_SetTime[this.m_SetNum] = ((CGameTe.m_CurrentTime - this.m_LastSetTime) / 1000).GetInt();
        this.m_SetAddSimulTime[this.m_SetNum] = this.m_AddSimulTime - this.m_LastSetAddSimulTime;
        this.m_LastSetTime = CGameTe.m_CurrentTime.GetInt();
        this.m_LastSetAddSimulTime = this.m_AddSimulTime;
        int nbGame = this.m_Score[this.m_SetNum][Team] + this.m_Score[this.m_SetNum][Team ^ 1];
        for (int i = 0; i < 4; i++)
        {
            CPlayer player = this.m_Player[i];
            if (player.m_Info.Soul != ESoul.e_None)
            {
                bool winner = (i & 1) == Team;
                player.PlayingOnSurface(this.m_DoubleTeam[i & 1] ? 1 : 0, nbGame, winner);
                // Losing AI tour players who are not the human's own tour player get their
                // energy-spending coaching set to 100.
                if (!winner && player.m_Info.Soul == ESoul.e_AI && player.m_InfoBnk.TourNum != -1 && !player.m_HumanWorldTourPlayer)
                {
                    player.SetCoaching(ECoachingValue.e_EnergySpending, 100);
                }
            }
        }
        // m_NbSet is the number of sets needed to win, since a team reaching it wins the match.
        // Otherwise m_SetNum advances and the set is announced.
        if (this.m_Set[Team] >= this.m_NbSet)
        {
            this.WinMatch(Team, false);
        }
        else
        {
            this.m_SetNum++;
            this.m_NextAnnouncement = ESoundTe.e_Snd_Set_A + Team;
        }
        // Tie-break state is cleared here whatever happens; NewPoint may set it up again for the
        // new set.
        this.m_Tie = 0;
        this.m_Match = 1;
        CGameTe.m_MaxMenuTime = 75f;
    }

    /// <summary>
    /// Ends the match for Team, either normally or because the other side gave up. The state guard
    /// makes further calls do nothing once the match is ending or over.
    /// </summary>
    internal void WinMatch(int Team, bool GiveUp = false)
    {
        if (this.m_GameState != EGameState.e_GS_MatchEnd && this.m_GameState != EGameState.e_GS_MatchEnded)
        {
            if ((bool)this.m_Stat[5][Team].m_Stat[28])
            {
                for (int i = 0; i < 2; i++)
                {
                    this.m_Player[i * 2 + Team].Achieved(EAchievement.e_Ach_LosePointWithAceOnMatchPoint);
                }
            }
            int gameDiff = 0;
            bool humanWinner = false;
            // The match is tight when the winner's average game margin per set is under 2 and
            // nobody gave up. Example: 6-4 6-3 gives 5 over 2 sets, 2.5, so it is not tight.
            for (int j = 0; j <= this.m_SetNum; j++)
            {
                gameDiff += this.m_Score[j][Team] - this.m_Score[j][Team ^ 1];
            }
            bool tightMatch = (float)gameDiff / (this.m_SetNum + 1f) < 2f && !GiveUp;
            for (int k = Team; k < 4; k += 2)
            {
                CPlayer player = this.m_Player[k];
                if (player.m_Info.Soul != ESoul.e_None)
                {
                    player.AiSetGesture(tightMatch ? EAnimation.e_WinMatchTight : EAnimation.e_WinMatch);
                    if (player.m_Info.Soul == ESoul.e_Human)
                    {
                        humanWinner = true;
                    }
                }
            }
            CToo.m_Ini.SetValue("Intern", "Crushed", 0.0);
            // Crushed is computed only for a single human in slot 0 beating a leveled AI without
            // losing a set, outside the tour and trials, with at least 3 games per set.
            if (this.m_PlayerCfg == 0 && this.m_Set[1] == 0 && CGame.m_Tour.m_InMatch == CWorldTour.EInMatch.e_IM_No && CGameTe.m_NwTrialTime == -1f && this.m_Player[0].m_Info.Soul == ESoul.e_Human && this.m_Player[1].m_Info.Soul == ESoul.e_AI && this.m_Player[1].m_Info.Level > 0 && this.m_NbGamePerSet >= 3 && CGameSys.m_DemoMode != EDemoMode.e_DM_PointDemo)
            {
                float lostGames = 0f;
                int setIndex;
                // Averages the games lost per set, stopping at the first set where team 0 fell
                // short of NbGamePerSet games; it then scales to 6-game sets. Example: 6-1 6-2
                // gives 1.5, so Crushed is 1.5.
                for (setIndex = 0; setIndex <= this.m_SetNum; setIndex++)
                {
                    if (this.m_Score[setIndex][0] < this.m_NbGamePerSet)
                    {
                        break;
                    }
                    lostGames += this.m_Score[setIndex][1];
                }
                lostGames /= this.m_SetNum + 1f;
                lostGames *= 6f / this.m_NbGamePerSet;
                if (setIndex > this.m_SetNum && lostGames <= 2f)
                {
                    CToo.m_Ini.SetValue("Intern", "Crushed", (double)(3f - lostGames));
                }
            }
            if (GiveUp)
            {
                // m_GiveUp stores the team that gave up; the winner's set count is kept in
                // m_SetBeforeGiveUp and then forced to m_NbSet.
                this.m_GiveUp = (Team ^ 1);
                this.m_SetTime[this.m_SetNum] = ((CGameTe.m_CurrentTime - this.m_LastSetTime) / 1000).GetInt();
                this.m_SetAddSimulTime[this.m_SetNum] = this.m_AddSimulTime - this.m_LastSetAddSimulTime;
                this.m_SetBeforeGiveUp = this.m_Set[Team];
                this.m_Set[Team] = this.m_NbSet;
                CGameTe.m_OtherPeerStateWhenGaveUp = CNetworkSys.m_OtherPeerState;
            }
            else if (CGame.m_Tour.m_InMatch == CWorldTour.EInMatch.e_IM_Yes)
            {
                if (this.m_NbCoachedPlayer > 0)
                {
                    CAchievements.IncreaseStat(EAchievementStat.e_Stat_WithCoach, 1, true);
                }
                else if (humanWinner)
                {
                    CAchievements.IncreaseStat(EAchievementStat.e_Stat_WithoutCoach, 1, true);
                }
            }
            // A ball that is still being served when the match ends is hidden and marked with two
            // rebounds.
            if (this.m_GameState == EGameState.e_GS_Play && this.m_ServicePhase < EServicePhase.e_SP_BallReceiving)
            {
                this.m_Ball.m_NbRebound = 2;
                this.m_Ball.Hide();
            }
            this.m_NextAnnouncement = ESoundTe.e_Snd_WinMatch_A + Team;
            // Slot 5 of the time arrays receives the whole match's totals rather than a per-set
            // delta.
            this.m_SetTime[5] = (CGameTe.m_CurrentTime / 1000).GetInt();
            this.m_SetAddSimulTime[5] = this.m_AddSimulTime;
            if (this.m_Player[Team + 2].m_Info.Soul != ESoul.e_None)
            {
                CGameTe.PrintInfo("TeamWin", new object[]
                {
                    Team + 1
                });
            }
            else
            {
                CGameTe.PrintInfo("PlayerWin", new object[]
                {
                    Team + 1
                });
            }
            if (this.m_NextAnnouncement != ESoundTe.es_None)
            {
                this.PlayAnnounce(this.m_NextAnnouncement, this.m_AnnounceLanguage);
            }
            this.m_Tie = 0;
            this.m_Match = 1;
            this.m_GameState = EGameState.e_GS_MatchEnd;
            // The result screen waits 1500 time units after a give-up, 2000 after a tight match
            // and 1750 otherwise.
            this.m_WaitTime = (CGameTe.m_CurrentTime + ((!GiveUp) ? ((!tightMatch) ? 1750 : 2000) : 1500)).GetInt();
            // On the real court the result is rendered, and the prediction court's flag is
            // cleared.
            if (!this.m_Prediction)
            {
                this.m_RenderResult = true;
                CGameTe.m_pPredCourt.m_Prediction = false;
            }
        }
    }
}
