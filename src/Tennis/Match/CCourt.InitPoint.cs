/*
 * Resets the court between points, sets up each service, turns score and ranking into player
 * stress, records where returners stood, and publishes the serve speed. InitPoint is the main
 * entry. It clears per-point state and applies any pending rest. When m_Match is nonzero it calls
 * InitService. When m_Match is 0 it stages a rally already under way. When Start is false it waits
 * for a restart instead. InitService resets the players, runs CalculateStress (which feeds
 * RaiseStress) and then positions everyone, reading the per-player defaults that SetReturnY seeds
 * and SetReturnerY later overwrites.
 */
using System;
using UnityEngine;

partial class CCourt
{
    internal static void SetColorScale(CObject3D Obj, float ColorScale)
    {
        Obj.m_Material.SetFloat("_ColorScale", ColorScale);
    }

    /// <summary>
    /// FirstInit zeroes the point counter before Start increments it, so calling with both set
    /// leaves m_PointNum at 1.
    /// </summary>
    internal void InitPoint(bool Start = true, bool FirstInit = false)
    {
        if (FirstInit)
        {
            m_PointNum = 0;
        }
        if (Start)
        {
            m_PointNum++;
        }
        // Normalises the play side to exactly ±1, with 0 becoming 1, so the sign products below
        // stay in that range.
        m_PlaySide.Set(m_PlaySide.m_Side >= 0 ? 1 : -1);
        for (int i = 0; i < 4; i++)
        {
            // Even-indexed players take the opposite of the play side and odd-indexed players take
            // it directly. With m_PlaySide 1, players 0 and 2 get -1 and players 1 and 3 get 1, so
            // partners i and i^2 always share a side.
            m_Player[i].m_Side.Set(((i & 1) == 0 ? -m_PlaySide : (int)m_PlaySide));
        }
        m_InvertPlayerOrder = false;
        m_NextAnnouncement = default(ESoundTe);
        m_DemoScoringTeam = 0;
        m_DemoSaveForm = (m_NetworkSendForm = true);
        m_LastScoringTeam = -1;
        m_CrowdDisappointed = false;
        m_ApplauseTime = CTF.m_0;
        m_ApplauseCalled = false;
        m_Last[2] = -1;
        m_LastSpeed = CTF.m_0;
        m_CheckFaultForHelper = false;
        m_TimeAtStartOfPoint = CGameTe.m_CurrentTime;
        m_OverallPointTime = 0f;
        ClearDangerZone();
        m_ServicePhase = EServicePhase.e_SP_Finished;
        CGameSys.m_pCurrent.SetPause(false, 1);
        m_Frame = 0;
        // NbPointInGame counts the points already played in the current game by both teams.
        CTooFloat NbPointInGame = m_Points[0] + m_Points[1];
        m_BreathToForm = CTF.Pm(1250);
        // Past four points the base value shrinks by 4*(sqrt(n)-sqrt(n-1)). For n=5 that is
        // 4*(2.236-2)=0.944, and for n=9 it is 4*(3-2.828)=0.686, so long deuce games lower it
        // further.
        if (NbPointInGame > 4)
        {
            m_BreathToForm *= (CMath.Sqrt(NbPointInGame) - CMath.Sqrt(NbPointInGame - 1)) * 4;
        }
        CGameTe.PrintInfo(m_MatchInfo[m_Match], new object[0]);
        // A pending rest sets RestTime, then applies it to every present player. RestTime defaults
        // to CTF.m_1 and is lengthened or shortened by the rest mode and score checked below.
        if (m_RestMode != ERestMode.e_RM_None)
        {
            CTooFloat RestTime = CTF.m_1;
            // A side swap gets the longer Pc(125) only when no games have been played yet in the
            // current set.
            if (m_RestMode == ERestMode.e_RM_SwapSide)
            {
                if (m_Score[m_SetNum][0] + m_Score[m_SetNum][1] == 0)
                {
                    RestTime = CTF.Pc(125);
                }
            }
            else if (m_RestMode == ERestMode.e_RM_Resync)
            {
                // A resync rest becomes an ordinary point rest with the short Pc(40) time.
                m_RestMode = ERestMode.e_RM_Point;
                RestTime = CTF.Pc(40);
            }
            else if (m_RestMode == ERestMode.e_RM_Point && m_Points[0] + m_Points[1] == 0 && m_ServiceNum == 0 && (m_Ball.m_Net == 0 || m_ServicePhase == EServicePhase.e_SP_Finished))
            {
                // The longest rest, Pc(200), applies only to a point rest at 0-0 in points on the
                // first service. m_ServicePhase was already set to e_SP_Finished above, so that
                // half of the last clause holds here.
                RestTime = CTF.Pc(200);
            }
            for (int j = 0; j < 4; j++)
            {
                if (m_Player[j].m_Info.Soul != ESoul.e_None)
                {
                    m_Player[j].Rest(m_RestMode, RestTime);
                }
            }
            // Cleared so the same rest is not applied again at the next point.
            m_RestMode = ERestMode.e_RM_None;
        }
        m_Ball.Reset();
        if (Start)
        {
            int StrikerNum;
            if (m_Match != 0)
            {
                // With m_NbGamePerSet at 0 and no tie-break running, the point starts a tie-break.
                // m_Tie stores the target minus four. m_Match becomes 3 for a master tie-break in
                // the last set and 2 otherwise, and the tie-break's server and returner teams are
                // captured.
                if (m_NbGamePerSet == 0 && m_Tie == 0)
                {
                    if (m_SetNum == m_LastSet && m_TieInLastSet == ETieInLastSet.e_Master)
                    {
                        m_Tie = m_NbPointInMasterTieBreak - 4;
                        m_Match = 3;
                    }
                    else
                    {
                        m_Tie = m_NbPointInTieBreak - 4;
                        m_Match = 2;
                    }
                    m_ServerTie = m_ServerTeam;
                    m_ReturnerTie = m_ReturnerTeam;
                }
                m_GameState = EGameState.e_GS_Service;
                m_CrowdAttitude = 0;
                InitService();
            }
            else
            {
                for (int k = 0; k < 4; k++)
                {
                    m_Player[k].Reset();
                }
                // Player 1 strikes if player 0 is human or player 1 is AI; otherwise player 0
                // strikes.
                if (m_Player[0].m_Info.Soul == ESoul.e_Human || m_Player[1].m_Info.Soul == ESoul.e_AI)
                {
                    StrikerNum = 1;
                }
                else
                {
                    StrikerNum = 0;
                }
                CPlayer player = m_Player[StrikerNum];
                CGameTe.m_Replay.Reset();
                // The striker is placed 1300 units deep on its own side. In doubles it is also
                // moved 256 units off the centre line, and m_Good matches its position so it does
                // not move at once.
                CTooFloat startY = (CTooFloat)(1300 * player.m_Side);
                player.m_Good.y = startY;
                player.y = startY;
                CTooFloat startX = (CTooFloat)(m_DoubleTeam[StrikerNum] ? 256 * player.m_Side : 0);
                player.m_Good.x = startX;
                player.x = startX;
                // The ball starts at the forehand sweet spot, 1250 units deep and at height 120,
                // ready for a stroke that is already finished.
                m_Ball.SetNewOrigin(player.x + player.StrikeSweetSpot(EAnimation.e_Forehand).x * player.m_Side, (CTooFloat)(1250 * player.m_Side), 120);
                m_GameState = EGameState.e_GS_Rally;
                player.m_Striking = EStrikePhase.e_After;
                // The forehand starts at a negative offset taken from m_InfoSup[0]. Updating the
                // animator at zero delta poses the model before the impact ball position is stored
                // for IK.
                player.m_SpriteState.SetAnim3d(EAnimation.e_Forehand, false, -player.m_Anim[0].m_InfoSup[0], EAnimation.e_Forehand);
                player.AnimateUnity(false);
                player.m_Animator.Update(0f);
                player.m_IK.m_TimeOnImpact = 0f;
                player.m_IK.m_BallPosOnImpact = CObject3D.GetWorldPos(m_Ball.m_Origin);
                m_Ball.m_GoSide.Set(-player.m_Side);
                LastStrike(player, 0, EStrikeControl.e_Normal, -1);
                player.m_HeadRotationX = (player.m_HeadRotationY = 0f);
                // OppTeam is the team index opposite the striker. Both of its players (OppTeam and
                // OppTeam+2) forget their known good position.
                int OppTeam = ((StrikerNum & 1) ^ 1);
                SStrikeContext strikeContext = CPlayer.m_Sc;
                player.InitStrikeContext(strikeContext, EStrikeContext.e_Hitting);
                // The index (1 - side)/2 maps side 1 to team 0 and side -1 to team 1. In doubles
                // the aim mirrors the striker's x; otherwise it aims at the centre.
                strikeContext.AimX = (m_DoubleTeam[(1 - (int)player.m_Side) / 2] ? -player.x : CTF.m_0);
                // TargetY is -914.5 times the striker's side, which lands the ball in the opposite
                // half.
                strikeContext.TargetY = -1829 * player.m_Side * CTF.m_Half;
                strikeContext.Precision = 100;
                strikeContext.Speed = 95;
                strikeContext.NbRebound = 1;
                // Random jitter moves AimX by up to ±50 and TargetY by 0 to 100 toward the
                // striker's side. Speed ends between 90 and 100.
                strikeContext.AimX += (CGameTe.RandomF() - CTF.m_Half) * 100 * player.m_Side;
                strikeContext.TargetY += CGameTe.RandomF() * 100 * player.m_Side;
                strikeContext.Precision = CTF.m_Half;
                strikeContext.Speed = 90 + CGameTe.RandomF() * 10;
                player.SendBallTo(strikeContext, strikeContext.Speed, es_Net_PoleWidth, CTF.m_0, EStrikeType.e_Strike_Normal);
                // PreRebound runs after SendBallTo so it sees the new trajectory. The stroke is
                // then counted as strike 1 with its hit sound panned by ball x / 16.
                m_Ball.PreRebound(true);
                m_Player[OppTeam].ClearKnowGoodPos();
                m_Player[OppTeam + 2].ClearKnowGoodPos();
                CGameTe.PlaySound(ESoundTe.e_Snd_hit, (int)m_Ball.x / 16, true, 0, -1, 1f);
                m_Ball.m_NbStrike = 1;
            }
            // Extra simulation time is added on the staged rally or on a first service, and any
            // queued amount is consumed. A second service always adds a further 5.
            if (m_Match == 0 || m_ServiceNum == 0)
            {
                m_AddSimulTime += es_MaxCamBorderPlayerDown + m_GoingToAddSimulTime;
                m_GoingToAddSimulTime = 0;
            }
            if (m_ServiceNum != 0)
            {
                m_AddSimulTime += 5;
            }
        }
        else
        {
            for (int k = 0; k < 4; k++)
            {
                // Without Start, players soft-reset, the game waits 500 time units in
                // e_GS_WaitRestart, and the ball is hidden and stopped.
                m_Player[k].Reset(true);
            }
            m_WaitTime = (CGameTe.m_CurrentTime + 500).GetInt();
            m_GameState = EGameState.e_GS_WaitRestart;
            m_Ball.Hide();
            m_Ball.m_Speed.x = (m_Ball.m_Speed.y = (m_Ball.m_Speed.z = CTF.m_0));
        }
        // Drops the five judge animations. When m_Match is 0, judges 1 and 4 are skipped.
        for (int k = 0; k < 5; k++)
        {
            if (m_Match != 0 || (k != 1 && k != 4))
            {
                if (k == 4)
                {
                    // Judge 4 uses index 4 or 9 depending on which side the current server stands
                    // on, and is set without blending.
                    EAnimatedNpc animatedNpc = (EAnimatedNpc)(k + ((m_Player[m_Server].m_Side > 0) ? 5 : 0));
                    SetJudgeAnim(animatedNpc, EAnimation.e_NpcAnim_JudgeGoDown, false);
                }
                else
                {
                    SetJudgeAnim((EAnimatedNpc)k, EAnimation.e_NpcAnim_JudgeGoDown, true);
                }
            }
        }
        m_LastApplause = ESoundTe.es_None;
        // The forced garbage collection runs before CGameSys.ResetTime, so its pause falls before
        // the clock restarts.
        GC.Collect();
        CGameSys.ResetTime();
    }

    internal CTooFloat GetUnifiedTime()
    {
        // Elapsed time since the start of the point, added to the time at which that point began.
        return m_TimeAtStartOfPoint + m_PointTime;
    }

    /// <summary>
    /// Players 0 and 1 are processed first and fill the team slots. Players 2 and 3 then average
    /// into their partner's slot, so ranks 10 and 20 give a team rank of 15.
    /// </summary>
    internal void CalculateStress(bool FirstService)
    {
        bool AllOnTour = true;
        for (int i = 0; i < 4; i++)
        {
            CPlayer player = m_Player[i];
            if (player.m_Info.Soul == ESoul.e_None)
            {
                continue;
            }
            player.CalculateRallyForceAndStress();
            if (player.m_InfoBnk.TourNum == -1)
            {
                AllOnTour = false;
            }
            if (i >= 2)
            {
                m_PlayerRank[i & 1] = (m_PlayerRank[i & 1] + player.m_InfoBnk.Rank) / 2;
                m_RallyForce[i & 1] = (m_RallyForce[i & 1] + player.m_RallyForce) / 2;
            }
            else
            {
                m_PlayerRank[i] = player.m_InfoBnk.Rank;
                m_RallyForce[i] = player.m_RallyForce;
            }
        }
        // The rank gap counts only in a world-tour match where every player has a TourNum other
        // than -1; otherwise it is 0 and the favourite step is skipped.
        int RankDiff = ((AllOnTour && m_WorldTourMatch) ? (m_PlayerRank[0] - m_PlayerRank[1]) : 0);
        if (Mathf.Abs(RankDiff) >= 10 && !m_DemoJustStarted)
        {
            // A lower rank number is treated as stronger. Ranks 5 versus 30 give -25, so team 1 is
            // the underdog. The loop visits only the favourite team's players, stepping by 2.
            int UnderdogTeam = ((RankDiff < 0) ? 1 : 0);
            for (int j = UnderdogTeam ^ 1; j < 4; j += 2)
            {
                CPlayer player = m_Player[j];
                if (player.m_Info.Soul == ESoul.e_None)
                {
                    continue;
                }
                // Stress is applied only while the favourite has at least as many sets as the
                // underdog and its rally force leads by at least m_StressMinDiff.
                if (m_Set[j & 1] >= m_Set[UnderdogTeam])
                {
                    CTooFloat ForceDiff = player.m_RallyForce - m_RallyForce[UnderdogTeam];
                    if (ForceDiff >= m_StressMinDiff)
                    {
                        CTooFloat ColdBloodExp = player.m_Skill[29] / 10;
                        CTooFloat BaseStress = ForceDiff * CPlayer.m_StressLowering;
                        CTooFloat RandomScale = CGameTe.RandomF();
                        // The random scale lies between 0.25 and 1. A higher exponent from skill
                        // 29 pulls it toward 0.25: r=0.5 with exponent 2 gives
                        // 0.25*0.75+0.25=0.4375.
                        RandomScale = CMath.Pow(RandomScale, ColdBloodExp) * CTF.Pc(75) + CTF.Pc(25);
                        if ((bool)player.m_RallyStressRate)
                        {
                            CTooFloat NewStressRate = RandomScale * BaseStress / player.m_RallyForce;
                            // An existing rate moves 25% toward the new one, but only on a first
                            // service or when the new rate is higher. With no rate yet, it is
                            // assigned directly.
                            if (FirstService || NewStressRate > player.m_RallyStressRate)
                            {
                                player.m_RallyStressRate = CMath.Lerp(player.m_RallyStressRate, NewStressRate, CTF.Pc(25));
                            }
                        }
                        else
                        {
                            player.m_RallyStressRate = RandomScale * BaseStress / player.m_RallyForce;
                        }
                        player.m_HudStress += player.m_RallyStressRate.GetFloatChecked() * 50f;
                    }
                    else
                    {
                        player.m_RallyStressRate = CTF.m_0;
                    }
                }
            }
        }
        // &1 reduces player indices to team indices.
        int ServerTeam = m_ServerTeam & 1;
        int ReturnerTeam = m_ReturnerTeam & 1;
        if (m_Tie != 0)
        {
            // For a tie-break played to 7, the leader reaching 6 stresses the trailing team. The
            // returner gets 30% when the server leads and the server gets 15% when the returner
            // leads. The server alone gets 8% when the score is level at 9 or more. The return
            // skips all set-level rules.
            int NbPointInTie = m_Tie + 4;
            if (m_Points[ServerTeam] >= NbPointInTie - 1 && m_Points[ServerTeam] > m_Points[ReturnerTeam])
            {
                RaiseStress(ReturnerTeam, CTF.Pc(30));
            }
            else if (m_Points[ReturnerTeam] >= NbPointInTie - 1 && m_Points[ReturnerTeam] > m_Points[ServerTeam])
            {
                RaiseStress(ServerTeam, CTF.Pc(15));
            }
            else if (m_Points[ServerTeam] >= NbPointInTie + 2 && m_Points[ServerTeam] == m_Points[ReturnerTeam])
            {
                RaiseStress(ServerTeam, CTF.Pc(8));
            }
            return;
        }
        if (m_SetNum == m_LastSet)
        {
            // In the last set, a team ahead with at least 6 games stresses the other: 40% for the
            // returner when the server leads, 20% for the server when the returner leads.
            if (m_Score[m_SetNum][ServerTeam] >= 6 && m_Score[m_SetNum][ServerTeam] > m_Score[m_SetNum][ReturnerTeam])
            {
                RaiseStress(ReturnerTeam, CTF.Pc(40));
            }
            else if (m_Score[m_SetNum][ReturnerTeam] >= 6 && m_Score[m_SetNum][ReturnerTeam] > m_Score[m_SetNum][ServerTeam])
            {
                RaiseStress(ServerTeam, CTF.Pc(20));
            }
        }
        else if (m_Set[ServerTeam] < m_Set[ReturnerTeam])
        {
            // Outside the last set, a server trailing in sets takes 10%.
            RaiseStress(ServerTeam, CTF.Pc(10));
        }
        // Game-score rules are checked in addition to the set rules above.
        if (m_Score[m_SetNum][ServerTeam] >= m_Score[m_SetNum][ReturnerTeam] + 1 && m_Score[m_SetNum][ServerTeam] <= m_Score[m_SetNum][ReturnerTeam] + 2)
        {
            // The ratio compares team forces, each floored at 1, and folds it below 1 before
            // squaring. Forces 40 and 80 give 0.25, so the 15% becomes 3.75%, and mismatched teams
            // feel less of this stress.
            CTooFloat ForceRatio = CMath.Max(CTF.m_1, m_RallyForce[0]) / CMath.Max(CTF.m_1, m_RallyForce[1]);
            ForceRatio = ((ForceRatio < 1) ? ForceRatio : (1 / ForceRatio));
            ForceRatio = CMath.Squared(ForceRatio);
            RaiseStress(ReturnerTeam, CTF.Pc(15) * ForceRatio);
        }
        else if (m_Score[m_SetNum][ServerTeam] <= m_Score[m_SetNum][ReturnerTeam] - 2 && m_Score[m_SetNum][ServerTeam] >= m_Score[m_SetNum][ReturnerTeam] - 3)
        {
            CTooFloat ForceRatio = CMath.Max(CTF.m_1, m_RallyForce[0]) / CMath.Max(CTF.m_1, m_RallyForce[1]);
            ForceRatio = ((ForceRatio < 1) ? ForceRatio : (1 / ForceRatio));
            ForceRatio = CMath.Squared(ForceRatio);
            RaiseStress(ServerTeam, CTF.Pc(10) * ForceRatio);
        }
        else if (m_Score[m_SetNum][ServerTeam] == m_Score[m_SetNum][ReturnerTeam] - 1 && m_Score[m_SetNum][ReturnerTeam] >= 5 && m_SetNum != m_LastSet)
        {
            RaiseStress(ServerTeam, CTF.Pc(5));
        }
    }

    internal void RaiseStress(int Team, CTooFloat Coeff)
    {
        // Visits both players of the team, Team and Team+2. Players with no soul are skipped.
        for (int i = Team; i < 4; i += 2)
        {
            CPlayer player = m_Player[i];
            if (player.m_Info.Soul == ESoul.e_None)
            {
                continue;
            }
            // Personal reduction is subtracted before the player's coefficient scales the result.
            // The sum is floored at 0 and the rate is capped at 75%, while the HUD value gets the
            // uncapped addition times 100.
            CTooFloat AddedStress = CMath.Max(CTF.m_0, (Coeff - player.m_StressReduction) * player.m_StressCoeff);
            player.m_StressRate = CMath.Min(CTF.Pc(75), player.m_StressRate + AddedStress);
            player.m_HudStress += 100f * AddedStress.GetFloatChecked();
        }
    }

    internal void SetReturnerY(bool AsPartner = false)
    {
        CPlayer player = m_Player[(AsPartner ? (m_Returner ^ 2) : m_Returner)];
        // AI returners return at once, so nothing is recorded for them.
        if (player.m_Info.Soul == ESoul.e_AI)
        {
            return;
        }
        CTooFloat MinY = ((AsPartner ? 150 : ((player.m_Info.Soul == ESoul.e_AI) ? 1289 : 840)));
        // The absolute depth is clamped to between 150 (partner) or 840 (returner) and 1689, and
        // stored per service number.
        CTooFloat NewReturnY = CMath.Clamp(CMath.Abs(player.y), MinY, CTF.Fi(1689));
        if (!AsPartner)
        {
            player.m_ReturnY[m_ServiceNum] = NewReturnY.GetInt();
            // In doubles, the partner's depth is recorded through a call with AsPartner set, which
            // does not recurse again.
            if (m_DoubleTeam[player.m_Num & 1])
            {
                SetReturnerY(true);
            }
        }
        else
        {
            player.m_ReturnYasPartner[m_ServiceNum] = NewReturnY.GetInt();
        }
    }

    internal void InitService(bool First = true)
    {
        ClearDangerZone();
        m_ServicePhase = EServicePhase.e_SP_Position;
        m_Frame = 0;
        if (First)
        {
            // A queued auto-skip target is applied once and then cleared.
            if (CGameTe.m_AutoSkippingTo != 0)
            {
                CGameTe.SetSkipping(CGameTe.m_AutoSkippingTo);
                CGameTe.m_AutoSkippingTo = ESkippingDemoPlay.e_SDP_None;
            }
            m_ServiceNum = 0;
            // In doubles the team value is used as the full player index; in singles &1 picks
            // player 0 or 1.
            if (m_DoubleTeam[m_ServerTeam & 1])
            {
                m_Server = m_ServerTeam;
            }
            else
            {
                m_Server = m_ServerTeam & 1;
            }
            if (m_DoubleTeam[m_ReturnerTeam & 1])
            {
                // & binds before ^, so this is ((team + 1 - side) & 3) ^ swap. For returner team
                // 1, side 1 gives player 1 and side -1 gives (1+2)&3 = player 3, so the service
                // side chooses which partner returns.
                m_Returner = (m_ReturnerTeam + (1 - (int)m_Ball.m_ServiceSide) & 3 ^ m_DoubleSwapReturnSide[m_ReturnerTeam & 1]);
                CPlayer player = m_Player[m_Returner];
                CPlayer pReturnerPartner = m_Player[m_Returner ^ 2];
                // Early in a set, at 0-0 in points, a human on the returning doubles team triggers
                // a 10000-unit wait in e_SP_WaitDoubleSwapReturnSide. The human's name is first
                // stored under Intern/IGM_Param1.
                if (m_Score[m_SetNum][0] + m_Score[m_SetNum][1] <= 1 && m_Points[0] + m_Points[1] == 0 &&
                    (player.m_Info.Soul == ESoul.e_Human || pReturnerPartner.m_Info.Soul == ESoul.e_Human))
                {
                    CToo.m_Ini.SetValue("Intern", "IGM_Param1", (((player.m_Info.Soul == ESoul.e_Human) ? player : pReturnerPartner)).m_InfoBnk.Name);
                    m_WaitTime = (CGameTe.m_CurrentTime + 10000).GetInt();
                    m_ServicePhase = EServicePhase.e_SP_WaitDoubleSwapReturnSide;
                }
            }
            else
            {
                m_Returner = m_ReturnerTeam & 1;
            }
            m_Player[m_Returner].m_NbFrameToStrike = -125;
            // At 0-0 in points the break-point flag is cleared and serving info is refreshed.
            if (m_Points[0] == 0 && m_Points[1] == 0)
            {
                m_GotBreakPoint = false;
                SetServingInfo(true);
            }
            m_OverallPointTime = 0f;
        }
        CPlayer pServer = m_Player[m_Server];
        CPlayer pReturner = m_Player[m_Returner];
        m_CrowdAttitude = 0;
        m_MouseAim.Aiming = EMouseAim.e_MA_Off;
        m_Ball.Hide();
        m_Ball.m_GoSide.Set(0);
        m_Ball.Reset();
        m_ServeVolleying = false;
        for (int i = 0; i < 4; i++)
        {
            m_Player[i].Reset(true);
        }
        // Stress is computed after the soft resets and before LastReset. Passing First lets the
        // stress rate be blended on every first service.
        CalculateStress(First);
        for (int j = 0; j < 4; j++)
        {
            CPlayer player = m_Player[j];
            if (player.m_Info.Soul != ESoul.e_None)
            {
                player.LastReset();
            }
        }
        CGameTe.PrintInfo(m_ServiceInfo[m_ServiceNum], new object[0]);
        if (pServer.m_Info.Soul == ESoul.e_Human)
        {
            // A human server's x comes from m_ServX at side+1+ServiceNum. Side -1 on first service
            // reads slot 0, and side 1 on second service reads slot 3. An AI server stands 175
            // units off centre in doubles and 100 in singles.
            pServer.x = pServer.m_ServX[(int)m_Ball.m_ServiceSide + 1 + m_ServiceNum] * pServer.m_Side;
        }
        else
        {
            pServer.x = (m_DoubleTeam[m_Server & 1] ? -175 : -100) * pServer.m_Side * m_Ball.m_ServiceSide;
        }
        CTooFloat x;
        pServer.m_Good.x = (m_Ball.m_Origin.x = x = pServer.x);
        // The chained assignments put the server, its target and the ball origin on the baseline.
        // The scratch variable x only carries the value.
        m_Ball.m_Origin.y = (pServer.m_Good.y = pServer.y = x = es_GroundBaseLine * pServer.m_Side);
        if (m_DoubleTeam[m_Server & 1])
        {
            CPlayer pServerPartner = m_Player[m_Server ^ 2];
            // The serving partner stands 350 units across and 380 deep on its own side.
            pServerPartner.m_Good.x = (pServerPartner.x = x = 350 * pServerPartner.m_Side * m_Ball.m_ServiceSide);
            pServerPartner.m_Good.y = (pServerPartner.y = x = 380 * pServerPartner.m_Side);
        }
        pReturner.y = pReturner.SetReturnY(pServer);
        pReturner.x = pReturner.SetReturnX(pServer);
        if (m_DoubleTeam[m_Returner & 1])
        {
            CPlayer pReturnerPartner = m_Player[m_Returner ^ 2];
            // The returning partner's depth is the value SetReturnerY stored for this service
            // number.
            pReturnerPartner.m_Good.x = (pReturnerPartner.x = x = 200 * pReturnerPartner.m_Side * m_Ball.m_ServiceSide);
            pReturnerPartner.m_Good.y = (pReturnerPartner.y = x = pReturnerPartner.m_ReturnYasPartner[m_ServiceNum] * pReturnerPartner.m_Side);
        }
        m_PointTime = CTF.m_0;
        pServer.m_Striking = EStrikePhase.e_Before;
        CSpriteState ReturnerSprite = pReturner.m_SpriteState;
        // The returner starts animation 24 and a local server starts animation 23. On a network
        // game the server instead starts e_ServiceWaiting at a negative offset from m_Anim[23].
        int ReturnerAnim = 24;
        bool ReturnerBlend = false;
        x = CTF.m_0;
        ReturnerSprite.SetAnim3d((EAnimation)ReturnerAnim, ReturnerBlend, x, EAnimation.e_Forehand);
        if (m_NetworkGame)
        {
            pServer.m_SpriteState.SetAnim3d(EAnimation.e_ServiceWaiting, false, -pServer.m_Anim[23].m_InfoSup[1], EAnimation.e_Forehand);
        }
        else
        {
            CSpriteState ServerSprite = pServer.m_SpriteState;
            int ServerAnim = 23;
            bool ServerBlend = false;
            x = CTF.m_0;
            ServerSprite.SetAnim3d((EAnimation)ServerAnim, ServerBlend, x, EAnimation.e_Forehand);
        }
        for (int j = 0; j < 4; j++)
        {
            CPlayer player = m_Player[j];
            if (player.m_Info.Soul != ESoul.e_None)
            {
                // Positions and angles are committed before the previous animation state is saved,
                // so the next interpolation starts from these poses.
                player.SetPosAng(-1);
                player.SavePreviousAnimState(true);
            }
        }
        if (m_Prediction)
        {
            m_SavePlayerPrevState = true;
        }
    }

    internal void ServiceSpeed(CPlayer Server = null)
    {
        // Service speed is the length of the launch velocity scaled by Pm(36). The mph readout
        // multiplies by 0.621, and both readouts round by adding 0.5 before truncating.
        m_ServiceSpeed = m_Ball.m_Speed0.Norme() * CTF.Pm(36);
        CGameTe.m_pSpeedMph.SetValue((double)(int)(m_ServiceSpeed.GetFloatChecked() * 0.621f + 0.5f));
        CGameTe.m_pSpeedKmh.SetValue((double)(int)(m_ServiceSpeed.GetFloatChecked() + 0.5f));
        if (Server != null)
        {
            // The server's own readout follows the mph/km-h setting and uses Mathf.Round.
            Server.m_pStrikeSpeed.SetValue((double)Mathf.Round(m_ServiceSpeed.GetFloatChecked() * ((CGameTe.m_pMph.GetBool() ? 0.621f : 1f))));
        }
    }

    internal void SetReturnY(bool OnResync = false)
    {
        // Seeds the same defaults for all four players, whatever OnResync is. Serve x is 100 in
        // slots 0-1 and -100 in slots 2-3. Return depth is 1439 on first service and 1314 on
        // second, and partner depth is 590.
        for (int i = 0; i < 4; i++)
        {
            CPlayer player = m_Player[i];
            player.m_ServX[0] = (player.m_ServX[1] = 100);
            player.m_ServX[2] = (player.m_ServX[3] = -100);
            for (int j = 0; j < 2; j++)
            {
                player.m_ReturnY[j] = 1439 - j * 125;
                player.m_ReturnYasPartner[j] = 590;
            }
        }
    }

    internal void SaveInput(bool ForNextFrame)
    {
        // Runs only when lag frames are set, and only for human players.
        if (m_NbLagFrame != 0)
        {
            for (int i = 0; i < 4; i++)
            {
                CPlayer player = m_Player[i];
                if (player.m_Info.Soul != ESoul.e_Human)
                {
                    continue;
                }
                player.SaveInput(ForNextFrame);
                // A server before service phase 7 ignores min(10, lag) frames. Everyone else uses
                // clamp((lag*75-66)/100-2, 0, 15) in integer arithmetic: lag 4 gives 0, lag 6
                // gives 1, and lag 24 gives 15.
                player.m_NbFrameIgnoredForStrike = ((m_Server == player.m_Num && (int)m_ServicePhase < 7) ? Mathf.Min(10, m_NbLagFrame) : Mathf.Clamp((m_NbLagFrame * 75 - 66) / 100 - 2, 0, 15));
                if (m_Ball.OnReturnOfServe() && player.m_Num == m_Returner)
                {
                    // On the return of serve the returner's count is halved, rounding up, so 3
                    // becomes 2.
                    player.m_NbFrameIgnoredForStrike = player.m_NbFrameIgnoredForStrike + 1 >> 1;
                }
            }
        }
    }
}
