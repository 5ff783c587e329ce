/*
 * Pushes match state out to the HUD and to a network session, and sets up players and the ground.
 * SetHudInfo turns break and game points into set or match points from the serving situation, then
 * writes the message fields to the "Intern" section of CToo.m_Ini. UpdateFormGUI fills each
 * player's breath, energy, form and stress gauges and maps HUD slots to players by camera side.
 * UpdateInternetScore builds a session name and score line while a network session is running. The
 * other methods load players from per-slot ini sections, move AI difficulty scales around an elite
 * player, weight skill points and pick the ground number.
 */
using System;

using UnityEngine;

internal partial class CCourt
{
    internal EHudInfo SetHudInfo(EHudInfo Info, float NbBall = 0, int Against = 0, bool DontOverwrite = true)
    {
        // A message replaces the current one only once 3000 time units have passed since the last
        // write, unless the caller passes false. Example: last write at 10000 and now 12500 gives
        // 13000 > 12500, so nothing is written; at 13500 the write goes through.
        DontOverwrite &= (m_HudInfoStartTime + 3000) > CGameTe.m_CurrentTime.GetFloatChecked();
        if (Info == EHudInfo.e_HudI_BreakPoint)
        {
            Against = 1;
            if (!m_GotBreakPoint)
            {
                m_GotBreakPoint = true;
                // The flag makes this count only once while it stays set, for the returner's side
                // in the current set.
                ++m_Stat[m_SetNum][m_Returner & 1].m_Stat[(int)EMatchStat.e_MS_GameWithBreakPoint];
            }
            // A break point while the server is serving to stay in the set or match means the
            // returner holds set or match point.
            if (m_ServingInfo == EHudInfo.e_HudI_ServingToStayInMatch)
                Info = EHudInfo.e_HudI_MatchPoint;
            else if (m_ServingInfo == EHudInfo.e_HudI_ServingToStayInSet)
                Info = EHudInfo.e_HudI_SetPoint;
        }
        else if(Info == EHudInfo.e_HudI_GamePoint)
        {
            if (m_ServingInfo == EHudInfo.e_HudI_ServingForMatch)
                Info = EHudInfo.e_HudI_MatchPoint;
            else if (m_ServingInfo == EHudInfo.e_HudI_ServingForSet)
                Info = EHudInfo.e_HudI_SetPoint;
            else
                return Info;
        }
        else if (Info == EHudInfo.e_HudI_Winner || Info == EHudInfo.e_HudI_Error)
        {
            if (!DontOverwrite)
            {
                CToo.m_Ini.SetValue("Intern", "HudInfoNum", NbBall);
                CToo.m_Ini.SetValue("Intern", "HudInfoOther", CMenuManagerSys.GetTextDirect(m_HudStrikeCode[Against]));
            }
            // For these kinds the count goes out through the extra fields, so HudNbBall is written
            // as 0.
            NbBall = 0;
        }
        else if (Info == EHudInfo.e_HudI_Ace || Info == EHudInfo.e_HudI_DoubleFault || Info == EHudInfo.e_HudI_StrikeCount
            || Info == EHudInfo.e_HudI_DropShotWinner || Info == EHudInfo.e_HudI_VolleyDropShotWinner)
        {
            if (!DontOverwrite)
            {
                CToo.m_Ini.SetValue("Intern", "HudInfoOther", NbBall);
            }
            NbBall = 0;
        }
        else if (Info == EHudInfo.e_HudI_WinnerSpeed)
        {
            bool MPH = CGameTe.m_pMph.GetBool();
            if (!DontOverwrite)
            {
                CToo.m_Ini.SetValue("Intern", "HudInfoNum", CMenuManagerSys.GetTextDirect(MPH ? "MphKmh02" : "MphKmh01"));
                if (MPH)
                    NbBall *= 0.621f;
                NbBall = Mathf.Floor(NbBall + 0.5f);
                CToo.m_Ini.SetValue("Intern", "HudInfoOther", NbBall);
            }
            NbBall = 0;
        }
        
        if (DontOverwrite)
            return Info;
        // The timer restarts only on a real write.
        m_HudInfoStartTime = CGameTe.m_CurrentTime.GetFloatChecked();
        CToo.m_Ini.SetValue("Intern", "HudInfo", (int)Info);
        CToo.m_Ini.SetValue("Intern", "HudNbBall", NbBall);
        CToo.m_Ini.SetValue("Intern", "HudBallRed", Against);
        return Info;
    }

    internal void UpdateFormGUI()
    {
        // Display in order Left Bottom, Left Top, Right Bottom, Right Top if pertinent
        for (int p = 0; p < 4; ++p)
        {
            CPlayer Player = m_Player[p];
            // HUD slot p shows player i. Bit 0 (the team) flips when RenderSide and player 0's y
            // share a sign. Bit 1 (the partner) flips for a doubles team whose partner at i+2 is
            // lower along x·RenderSide. Gauges are still written on m_Player[p].
            int i = p;
            if (m_Cam.RenderSide * m_Player[0].y > 0)
                i ^= 1;
            if (m_DoubleTeam[i & 1] && m_Player[(i & 1) + 2].x * m_Cam.RenderSide < m_Player[i & 1].x * m_Cam.RenderSide)
                i ^= 2;

            CPlayer GUIPlayer = Player;
            CToo.m_Ini.SetValue("Intern", "Hud_p" + (p + 1), i + 1);

            // Players with no soul or without fatigue get a breath value of 2 and no other gauges.
            if (Player.m_Info.Soul == ESoul.e_None || !Player.m_Info.Fatiguable)
            {
                GUIPlayer.m_pBreathEntry.SetValue(2);
                continue;
            }

            var ClampedBreathPtage = CMath.Clamp(Player.m_Breath, CTF.m_0, CTF.m_1).GetFloatChecked();
            GUIPlayer.m_pBreathEntry.SetValue(ClampedBreathPtage);

            // Mathf.Lerp clamps its t, so coaching of 50 or less gives the m_EnergySave[0,1]
            // factor and 100 gives 1. Coaching 75 gives t=0.5, halfway between them.
            var EnergyNow = Mathf.Sqrt(Player.m_Energy.GetFloatChecked())
                * Mathf.Lerp(CWorldTour.m_EnergySave[0, 1],
                    1, 2 * (Player.GetCoaching(ECoachingValue.e_EnergySpending) - 50) * 0.01f);
            GUIPlayer.m_pEnergyEntry.SetValue(EnergyNow);

            GUIPlayer.m_pShortFormEntry.SetValue(Player.m_Skill[(int)ESkill.e_Condition + 1].GetFloatChecked());

            // less sensitive as stress rises from 10 to 40
            float Stress = Player.m_HudStress * 2 * Mathf.Lerp(1.5f, 1, Mathf.Clamp01((Player.m_HudStress - 10) / 30));
            GUIPlayer.m_pStressEntry.SetValue(Stress);
        }
    }

    internal void UpdateInternetScore()
    {
        // Does nothing unless a network session is in progress.
        if (CNetworkSys.m_Status != CNetworkSys.EStatus.e_InProgress)
        return;

        CNetworkSys.m_SessionName = m_Player[0].m_InfoBnk.ShortName + " vs " + m_Player[1].m_InfoBnk.ShortName;

        CNetworkSys.m_Score = String.Empty;
        // Adds one "games/games" pair per set so far, separated by spaces, such as "6/4 3/2".
        for (int i = 0; i <= m_SetNum; ++i)
            CNetworkSys.m_Score += String.Format("{0}{1:D}/{2:D}", i != 0 ? " " : String.Empty, m_Score[i][0], m_Score[i][1]);
    
        if (m_GameState != EGameState.e_GS_MatchEnd && m_GameState != EGameState.e_GS_MatchEnded)
        {
            string Pt1, Pt2;
            // A tiebreak shows raw point counts. Otherwise points+1 picks a two-digit text key, so
            // 0 points reads "Score01".
            if (m_Tie != 0)
            {
                Pt1 = m_Points[0].ToString();
                Pt2 = m_Points[1].ToString();
            }
            else
            {
                Pt1 = CMenuManagerSys.GetTextDirect("Score" + (m_Points[0] + 1).ToString("D2"));
                Pt2 = CMenuManagerSys.GetTextDirect("Score" + (m_Points[1] + 1).ToString("D2"));
            }
            // A bullet on the outer side marks the serving team.
            if ((m_ServerTeam & 1) == 0)
                Pt1 = "•" + Pt1;
            else
                Pt2 = Pt2 + "•";
            CNetworkSys.m_Score += " -- " + Pt1 + ":" + Pt2;
        }
        // Sends the current time divided by 1000 as the "pt" parameter.
        SUrlParam[] Params = { new SUrlParam { Code = "pt", Value = (int)(CGameTe.m_CurrentTime.GetFloatChecked() / 1000) } };

        CNetworkSys.GlobalServerContact(true, default(CNetworkSys.d_OnServerContacted), Params);
    }

    internal bool CoopDouble()
    {
        // Bit 4 of m_PlayerCfg.
        return (m_PlayerCfg & 4) != 0;
    }

    internal void LoadPlayer(int i, bool ForNetPlay = false, int FromSlot = -1) // -1 Default
    {
        CPlayer Player = m_Player[i];
        Player.m_IniSection = m_IniSection;
        Player.m_IniSection += "_p";
        Debug.LogFormat("\tLoading Player #{0} from {1}[{2}]", i, Player.m_IniSection, FromSlot);
        if (FromSlot < 0)
                FromSlot = i;
        // Appends the slot digit, so court section "X" with slot 2 gives "X_p3". A FromSlot of -1
        // falls back to index i.
        Player.m_IniSection += (Char)(FromSlot + '1');

        if (CGameSys.m_DemoMode == EDemoMode.e_DM_PlaySingle)
        {
            // Demo single play only sets the grunt and loads nothing.
            Player.SetGrunt();
            return;
        }
        Player.Load(Player.m_IniSection, ForNetPlay);
        Player.LevelSet();
        if (Player.m_InfoBnk.TourNum == -1)
        {
            int FirstNameEnd = Player.m_InfoBnk.Name.LastIndexOf(' ');
            // The first-name length runs up to the last space. With no space, -1 clamps to 0.
            Player.m_InfoBnk.NbFirstNameChar = (byte)Mathf.Max(0, FirstNameEnd);
        }
        Player.m_InfoBnk.SetShortNames();
    }

    internal void SetEliteMode(int ElitePlayer)
    {
        // An index of -1 uses player 0 as the reference.
        CPlayer ElitePly = m_Player[Mathf.Max(0, ElitePlayer)];
        for (int i = 0; i < 4; ++i)
        {
            CPlayer p = m_Player[i];
            if (i == ElitePlayer || p.m_Info.Soul != ESoul.e_AI)
                continue;
            if (ElitePlayer != -1)
            {
                // AI players still at default scales of 1 copy the elite player's scales.
                if (p.m_BallDifficultyScale == 1 && p.m_PrecisionScale == 1)
                {
                    p.m_BallDifficultyScale = ElitePly.m_BallDifficultyScale;
                    p.m_PrecisionScale = ElitePly.m_PrecisionScale;
                }
            }
            else if (p.m_BallDifficultyScale == ElitePly.m_BallDifficultyScale && p.m_PrecisionScale == ElitePly.m_PrecisionScale)
            {
                // With -1, AI players whose scales match player 0's go back to CPU simulation
                // values.
                p.m_BallDifficultyScale = CPlayer.m_CpuSimuBallDifficultyScale;
                p.m_PrecisionScale = CPlayer.m_CpuSimuPrecisionScale;
            }
        }
    }

    internal static CTooFloat GetExponentialPoint(CTooFloat Skill)
    {
        // Points weigh 1 each up to 60, 2 each from 60 to 90 and 3 each above 90. Skill 95 gives
        // 15 + 60 + 60 = 135.
        CTooFloat ExpPt = CMath.Max(CTF.m_0, Skill - 90) * 3;
        ExpPt += CMath.Clamp(Skill - 60, CTF.m_0, (CTooFloat)30) * 2;
        ExpPt += CMath.Min((CTooFloat)60, Skill) * 1;
        return ExpPt;
    }

    internal void SetNum(String Section, int GroundNum, int StadiumNum)
    {
        if (CGameSys.m_DemoMode == EDemoMode.e_DM_PlaySingle)
                m_Num = GroundNum;
        else if (CNetworkSys.m_Status != CNetworkSys.EStatus.e_InProgress || CNetworkSys.m_Hosting)
        {
            m_Num = GroundNum;
            if (m_Num == 0)
                m_Num = CToo.m_Ini.GetInt("Stadium" + StadiumNum.ToString("D2"), "DefaultGround", 7);
        }
    }
}
