using System;
using UnityEngine;

partial class CCourt
{
    internal static void SetColorScale(CObject3D Obj, float ColorScale)
    {
        Obj.m_Material.SetFloat("_ColorScale", ColorScale);
    }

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
        m_PlaySide.Set(m_PlaySide.m_Side >= 0 ? 1 : -1);
        for (int i = 0; i < 4; i++)
        {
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
        CTooFloat x = m_Points[0] + m_Points[1];
        m_BreathToForm = CTF.Pm(1250);
        if (x > 4)
        {
            m_BreathToForm *= (CMath.Sqrt(x) - CMath.Sqrt(x - 1)) * 4;
        }
        CGameTe.PrintInfo(m_MatchInfo[m_Match], new object[0]);
        if (m_RestMode != ERestMode.e_RM_None)
        {
            CTooFloat time_id = CTF.m_1;
            if (m_RestMode == ERestMode.e_RM_SwapSide)
            {
                if (m_Score[m_SetNum][0] + m_Score[m_SetNum][1] == 0)
                {
                    time_id = CTF.Pc(125);
                }
            }
            else if (m_RestMode == ERestMode.e_RM_Resync)
            {
                m_RestMode = ERestMode.e_RM_Point;
                time_id = CTF.Pc(40);
            }
            else if (m_RestMode == ERestMode.e_RM_Point && m_Points[0] + m_Points[1] == 0 && m_ServiceNum == 0 && (m_Ball.m_Net == 0 || m_ServicePhase == EServicePhase.e_SP_Finished))
            {
                time_id = CTF.Pc(200);
            }
            for (int j = 0; j < 4; j++)
            {
                if (m_Player[j].m_Info.Soul != ESoul.e_None)
                {
                    m_Player[j].Rest(m_RestMode, time_id);
                }
            }
            m_RestMode = ERestMode.e_RM_None;
        }
        m_Ball.Reset();
        if (Start)
        {
            int num;
            if (m_Match != 0)
            {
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
                if (m_Player[0].m_Info.Soul == ESoul.e_Human || m_Player[1].m_Info.Soul == ESoul.e_AI)
                {
                    num = 1;
                }
                else
                {
                    num = 0;
                }
                CPlayer player = m_Player[num];
                CGameTe.m_Replay.Reset();
                CTooFloat startY = (CTooFloat)(1300 * player.m_Side);
                player.m_Good.y = startY;
                player.y = startY;
                CTooFloat startX = (CTooFloat)(m_DoubleTeam[num] ? 256 * player.m_Side : 0);
                player.m_Good.x = startX;
                player.x = startX;
                m_Ball.SetNewOrigin(player.x + player.StrikeSweetSpot(EAnimation.e_Forehand).x * player.m_Side, (CTooFloat)(1250 * player.m_Side), 120);
                m_GameState = EGameState.e_GS_Rally;
                player.m_Striking = EStrikePhase.e_After;
                player.m_SpriteState.SetAnim3d(EAnimation.e_Forehand, false, -player.m_Anim[0].m_InfoSup[0], EAnimation.e_Forehand);
                player.AnimateUnity(false);
                player.m_Animator.Update(0f);
                player.m_IK.m_TimeOnImpact = 0f;
                player.m_IK.m_BallPosOnImpact = CObject3D.GetWorldPos(m_Ball.m_Origin);
                m_Ball.m_GoSide.Set(-player.m_Side);
                LastStrike(player, 0, EStrikeControl.e_Normal, -1);
                player.m_HeadRotationX = (player.m_HeadRotationY = 0f);
                int num2 = ((num & 1) ^ 1);
                SStrikeContext strikeContext = CPlayer.m_Sc;
                player.InitStrikeContext(strikeContext, EStrikeContext.e_Hitting);
                strikeContext.AimX = (m_DoubleTeam[(1 - (int)player.m_Side) / 2] ? -player.x : CTF.m_0);
                strikeContext.TargetY = -1829 * player.m_Side * CTF.m_Half;
                strikeContext.Precision = 100;
                strikeContext.Speed = 95;
                strikeContext.NbRebound = 1;
                strikeContext.AimX += (CGameTe.RandomF() - CTF.m_Half) * 100 * player.m_Side;
                strikeContext.TargetY += CGameTe.RandomF() * 100 * player.m_Side;
                strikeContext.Precision = CTF.m_Half;
                strikeContext.Speed = 90 + CGameTe.RandomF() * 10;
                player.SendBallTo(strikeContext, strikeContext.Speed, es_Net_PoleWidth, CTF.m_0, EStrikeType.e_Strike_Normal);
                m_Ball.PreRebound(true);
                m_Player[num2].ClearKnowGoodPos();
                m_Player[num2 + 2].ClearKnowGoodPos();
                CGameTe.PlaySound(ESoundTe.e_Snd_hit, (int)m_Ball.x / 16, true, 0, -1, 1f);
                m_Ball.m_NbStrike = 1;
            }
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
                m_Player[k].Reset(true);
            }
            m_WaitTime = (CGameTe.m_CurrentTime + 500).GetInt();
            m_GameState = EGameState.e_GS_WaitRestart;
            m_Ball.Hide();
            m_Ball.m_Speed.x = (m_Ball.m_Speed.y = (m_Ball.m_Speed.z = CTF.m_0));
        }
        for (int k = 0; k < 5; k++)
        {
            if (m_Match != 0 || (k != 1 && k != 4))
            {
                if (k == 4)
                {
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
        GC.Collect();
        CGameSys.ResetTime();
    }

    internal CTooFloat GetUnifiedTime()
    {
        return m_TimeAtStartOfPoint + m_PointTime;
    }

    internal void CalculateStress(bool FirstService)
    {
        bool flag = true;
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
                flag = false;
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
        int num = ((flag && m_WorldTourMatch) ? (m_PlayerRank[0] - m_PlayerRank[1]) : 0);
        if (Mathf.Abs(num) >= 10 && !m_DemoJustStarted)
        {
            int num2 = ((num < 0) ? 1 : 0);
            for (int j = num2 ^ 1; j < 4; j += 2)
            {
                CPlayer player2 = m_Player[j];
                if (player2.m_Info.Soul == ESoul.e_None)
                {
                    continue;
                }
                if (m_Set[j & 1] >= m_Set[num2])
                {
                    CTooFloat num3 = player2.m_RallyForce - m_RallyForce[num2];
                    if (num3 >= m_StressMinDiff)
                    {
                        CTooFloat num4 = player2.m_Skill[29] / 10;
                        CTooFloat b = num3 * CPlayer.m_StressLowering;
                        CTooFloat n = CGameTe.RandomF();
                        n = CMath.Pow(n, num4) * CTF.Pc(75) + CTF.Pc(25);
                        if ((bool)player2.m_RallyStressRate)
                        {
                            CTooFloat b2 = n * b / player2.m_RallyForce;
                            if (FirstService || b2 > player2.m_RallyStressRate)
                            {
                                player2.m_RallyStressRate = CMath.Lerp(player2.m_RallyStressRate, b2, CTF.Pc(25));
                            }
                        }
                        else
                        {
                            player2.m_RallyStressRate = n * b / player2.m_RallyForce;
                        }
                        player2.m_HudStress += player2.m_RallyStressRate.GetFloatChecked() * 50f;
                    }
                    else
                    {
                        player2.m_RallyStressRate = CTF.m_0;
                    }
                }
            }
        }
        int num5 = m_ServerTeam & 1;
        int num6 = m_ReturnerTeam & 1;
        if (m_Tie != 0)
        {
            int num7 = m_Tie + 4;
            if (m_Points[num5] >= num7 - 1 && m_Points[num5] > m_Points[num6])
            {
                RaiseStress(num6, CTF.Pc(30));
            }
            else if (m_Points[num6] >= num7 - 1 && m_Points[num6] > m_Points[num5])
            {
                RaiseStress(num5, CTF.Pc(15));
            }
            else if (m_Points[num5] >= num7 + 2 && m_Points[num5] == m_Points[num6])
            {
                RaiseStress(num5, CTF.Pc(8));
            }
            return;
        }
        if (m_SetNum == m_LastSet)
        {
            if (m_Score[m_SetNum][num5] >= 6 && m_Score[m_SetNum][num5] > m_Score[m_SetNum][num6])
            {
                RaiseStress(num6, CTF.Pc(40));
            }
            else if (m_Score[m_SetNum][num6] >= 6 && m_Score[m_SetNum][num6] > m_Score[m_SetNum][num5])
            {
                RaiseStress(num5, CTF.Pc(20));
            }
        }
        else if (m_Set[num5] < m_Set[num6])
        {
            RaiseStress(num5, CTF.Pc(10));
        }
        if (m_Score[m_SetNum][num5] >= m_Score[m_SetNum][num6] + 1 && m_Score[m_SetNum][num5] <= m_Score[m_SetNum][num6] + 2)
        {
            CTooFloat num8 = CMath.Max(CTF.m_1, m_RallyForce[0]) / CMath.Max(CTF.m_1, m_RallyForce[1]);
            num8 = ((num8 < 1) ? num8 : (1 / num8));
            num8 = CMath.Squared(num8);
            RaiseStress(num6, CTF.Pc(15) * num8);
        }
        else if (m_Score[m_SetNum][num5] <= m_Score[m_SetNum][num6] - 2 && m_Score[m_SetNum][num5] >= m_Score[m_SetNum][num6] - 3)
        {
            CTooFloat num8 = CMath.Max(CTF.m_1, m_RallyForce[0]) / CMath.Max(CTF.m_1, m_RallyForce[1]);
            num8 = ((num8 < 1) ? num8 : (1 / num8));
            num8 = CMath.Squared(num8);
            RaiseStress(num5, CTF.Pc(10) * num8);
        }
        else if (m_Score[m_SetNum][num5] == m_Score[m_SetNum][num6] - 1 && m_Score[m_SetNum][num6] >= 5 && m_SetNum != m_LastSet)
        {
            RaiseStress(num5, CTF.Pc(5));
        }
    }

    internal void RaiseStress(int Team, CTooFloat Coeff)
    {
        for (int i = Team; i < 4; i += 2)
        {
            CPlayer player = m_Player[i];
            if (player.m_Info.Soul == ESoul.e_None)
            {
                continue;
            }
            CTooFloat b = CMath.Max(CTF.m_0, (Coeff - player.m_StressReduction) * player.m_StressCoeff);
            player.m_StressRate = CMath.Min(CTF.Pc(75), player.m_StressRate + b);
            player.m_HudStress += 100f * b.GetFloatChecked();
        }
    }

    internal void SetReturnerY(bool AsPartner = false)
    {
        CPlayer player = m_Player[(AsPartner ? (m_Returner ^ 2) : m_Returner)];
        if (player.m_Info.Soul == ESoul.e_AI)
        {
            return;
        }
        CTooFloat x = ((AsPartner ? 150 : ((player.m_Info.Soul == ESoul.e_AI) ? 1289 : 840)));
        CTooFloat num = CMath.Clamp(CMath.Abs(player.y), x, CTF.Fi(1689));
        if (!AsPartner)
        {
            player.m_ReturnY[m_ServiceNum] = num.GetInt();
            if (m_DoubleTeam[player.m_Num & 1])
            {
                SetReturnerY(true);
            }
        }
        else
        {
            player.m_ReturnYasPartner[m_ServiceNum] = num.GetInt();
        }
    }

    internal void InitService(bool First = true)
    {
        ClearDangerZone();
        m_ServicePhase = EServicePhase.e_SP_Position;
        m_Frame = 0;
        if (First)
        {
            if (CGameTe.m_AutoSkippingTo != 0)
            {
                CGameTe.SetSkipping(CGameTe.m_AutoSkippingTo);
                CGameTe.m_AutoSkippingTo = ESkippingDemoPlay.e_SDP_None;
            }
            m_ServiceNum = 0;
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
                m_Returner = (m_ReturnerTeam + (1 - (int)m_Ball.m_ServiceSide) & 3 ^ m_DoubleSwapReturnSide[m_ReturnerTeam & 1]);
                CPlayer player = m_Player[m_Returner];
                CPlayer player2 = m_Player[m_Returner ^ 2];
                if (m_Score[m_SetNum][0] + m_Score[m_SetNum][1] <= 1 && m_Points[0] + m_Points[1] == 0 &&
                    (player.m_Info.Soul == ESoul.e_Human || player2.m_Info.Soul == ESoul.e_Human))
                {
                    CToo.m_Ini.SetValue("Intern", "IGM_Param1", (((player.m_Info.Soul == ESoul.e_Human) ? player : player2)).m_InfoBnk.Name);
                    m_WaitTime = (CGameTe.m_CurrentTime + 10000).GetInt();
                    m_ServicePhase = EServicePhase.e_SP_WaitDoubleSwapReturnSide;
                }
            }
            else
            {
                m_Returner = m_ReturnerTeam & 1;
            }
            m_Player[m_Returner].m_NbFrameToStrike = -125;
            if (m_Points[0] == 0 && m_Points[1] == 0)
            {
                m_GotBreakPoint = false;
                SetServingInfo(true);
            }
            m_OverallPointTime = 0f;
        }
        CPlayer player3 = m_Player[m_Server];
        CPlayer player4 = m_Player[m_Returner];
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
        CalculateStress(First);
        for (int j = 0; j < 4; j++)
        {
            CPlayer player5 = m_Player[j];
            if (player5.m_Info.Soul != ESoul.e_None)
            {
                player5.LastReset();
            }
        }
        CGameTe.PrintInfo(m_ServiceInfo[m_ServiceNum], new object[0]);
        if (player3.m_Info.Soul == ESoul.e_Human)
        {
            player3.x = player3.m_ServX[(int)m_Ball.m_ServiceSide + 1 + m_ServiceNum] * player3.m_Side;
        }
        else
        {
            player3.x = (m_DoubleTeam[m_Server & 1] ? -175 : -100) * player3.m_Side * m_Ball.m_ServiceSide;
        }
        CTooFloat x;
        player3.m_Good.x = (m_Ball.m_Origin.x = x = player3.x);
        m_Ball.m_Origin.y = (player3.m_Good.y = player3.y = x = es_GroundBaseLine * player3.m_Side);
        if (m_DoubleTeam[m_Server & 1])
        {
            CPlayer player6 = m_Player[m_Server ^ 2];
            player6.m_Good.x = (player6.x = x = 350 * player6.m_Side * m_Ball.m_ServiceSide);
            player6.m_Good.y = (player6.y = x = 380 * player6.m_Side);
        }
        player4.y = player4.SetReturnY(player3);
        player4.x = player4.SetReturnX(player3);
        if (m_DoubleTeam[m_Returner & 1])
        {
            CPlayer player7 = m_Player[m_Returner ^ 2];
            player7.m_Good.x = (player7.x = x = 200 * player7.m_Side * m_Ball.m_ServiceSide);
            player7.m_Good.y = (player7.y = x = player7.m_ReturnYasPartner[m_ServiceNum] * player7.m_Side);
        }
        m_PointTime = CTF.m_0;
        player3.m_Striking = EStrikePhase.e_Before;
        CSpriteState part_2 = player4.m_SpriteState;
        int anim_2 = 24;
        bool bool_2 = false;
        x = CTF.m_0;
        part_2.SetAnim3d((EAnimation)anim_2, bool_2, x, EAnimation.e_Forehand);
        if (m_NetworkGame)
        {
            player3.m_SpriteState.SetAnim3d(EAnimation.e_ServiceWaiting, false, -player3.m_Anim[23].m_InfoSup[1], EAnimation.e_Forehand);
        }
        else
        {
            CSpriteState part_3 = player3.m_SpriteState;
            int anim_3 = 23;
            bool bool_3 = false;
            x = CTF.m_0;
            part_3.SetAnim3d((EAnimation)anim_3, bool_3, x, EAnimation.e_Forehand);
        }
        for (int j = 0; j < 4; j++)
        {
            CPlayer player8 = m_Player[j];
            if (player8.m_Info.Soul != ESoul.e_None)
            {
                player8.SetPosAng(-1);
                player8.SavePreviousAnimState(true);
            }
        }
        if (m_Prediction)
        {
            m_SavePlayerPrevState = true;
        }
    }

    internal void ServiceSpeed(CPlayer Server = null)
    {
        m_ServiceSpeed = m_Ball.m_Speed0.Norme() * CTF.Pm(36);
        CGameTe.m_pSpeedMph.SetValue((double)(int)(m_ServiceSpeed.GetFloatChecked() * 0.621f + 0.5f));
        CGameTe.m_pSpeedKmh.SetValue((double)(int)(m_ServiceSpeed.GetFloatChecked() + 0.5f));
        if (Server != null)
        {
            Server.m_pStrikeSpeed.SetValue((double)Mathf.Round(m_ServiceSpeed.GetFloatChecked() * ((CGameTe.m_pMph.GetBool() ? 0.621f : 1f))));
        }
    }

    internal void SetReturnY(bool OnResync = false)
    {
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
                player.m_NbFrameIgnoredForStrike = ((m_Server == player.m_Num && (int)m_ServicePhase < 7) ? Mathf.Min(10, m_NbLagFrame) : Mathf.Clamp((m_NbLagFrame * 75 - 66) / 100 - 2, 0, 15));
                if (m_Ball.OnReturnOfServe() && player.m_Num == m_Returner)
                {
                    player.m_NbFrameIgnoredForStrike = player.m_NbFrameIgnoredForStrike + 1 >> 1;
                }
            }
        }
    }
}
