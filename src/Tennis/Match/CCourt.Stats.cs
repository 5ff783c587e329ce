/*
 * Collects per-set and whole-match statistics for both teams, writes them and the set scores,
 * times, ratings and player data into the shared ini store, and keeps a weighted history of recent
 * games in m_AiStat. UpdateStat must run before any reader of the "StatTeam…" sections, because it
 * rebuilds the totals row m_Stat[5] from sets 0 to 4 each time. CountWinner and SavePlayersStat
 * feed and persist the per-player counters. ExportMatchStats appends one HTML entry per match to a
 * log file, using the Export and ExportTd overloads to build the stats table. SetJudgeAnim drives
 * the line-judge sprites and mirrors each change onto the judge five slots further on.
 */
using System;
using System.IO;
using UnityEngine;

internal partial class CCourt
{
    /// <summary>
    /// Index 5 of m_Stat is the match-total row and indices 0 to 4 are sets; the totals are cleared
    /// and summed again from scratch on every call, so calling it repeatedly never double-counts.
    /// </summary>
    internal void UpdateStat(bool ScoreGame = false)
    {
        m_Stat[5][0].Clear();
        m_Stat[5][1].Clear();
        // Every stat is summed across sets except the longest rally, which takes the maximum; for
        // example, rallies of 12 and 20 in two sets give 20, not 32.
        for (int i = 0; i < 5; i++)
        {
            for (int j = 0; j < 2; j++)
                for (int k = 0; k < 35; k++)
                    if (k == (int)EMatchStat.e_MS_LongestRally)
                        m_Stat[5][j].m_Stat[k] = CMath.Max(m_Stat[5][j].m_Stat[k], m_Stat[i][j].m_Stat[k]);
                    else
                        m_Stat[5][j].m_Stat[k] += m_Stat[i][j].m_Stat[k];

            // The set digit is i + '1', so set index 2 is stored under "StatTeam1Set3", and "Set0"
            // is left for the match totals written below.
            string Section = "StatTeam1Set" + (char)(i + '1');
            // Each team's stats are saved together with the opponent's row, so both sections are
            // written from the same pair of objects.
            m_Stat[i][0].Save(Section, m_Stat[i][1]);
            Section = "StatTeam2Set" + (char)(i + '1');
            m_Stat[i][1].Save(Section, m_Stat[i][0]);
        }

        CToo.m_Ini.SetValue("Intern", "CurrentSet", m_SetNum + 1);
        // The server flag is written as -1 for the team that is serving and 0 for the other,
        // picked by the low bit of m_ServerTeam.
        CToo.m_Ini.SetValue("StatTeam1Set0", "Serv", (m_ServerTeam & 1) != 0 ? -1 : 0);
        CToo.m_Ini.SetValue("StatTeam2Set0", "Serv", (m_ServerTeam & 1) != 0 ? 0 : -1);
        // Set and match times are refreshed only while the match is still running, so once it ends
        // the last stored durations stay fixed.
        if (m_GameState != EGameState.e_GS_MatchEnd && m_GameState != EGameState.e_GS_MatchEnded)
        {
            m_SetTime[m_SetNum] = ((CGameTe.m_CurrentTime - m_LastSetTime) / es_Court_MaxX).GetInt();
            m_SetTime[5] = (CGameTe.m_CurrentTime / es_Court_MaxX).GetInt();
            m_SetAddSimulTime[m_SetNum] = m_AddSimulTime - m_LastSetAddSimulTime;
            m_SetAddSimulTime[5] = m_AddSimulTime;
        }
        m_Stat[5][0].Save("StatTeam1Set0", m_Stat[5][1]);
        m_Stat[5][1].Save("StatTeam2Set0", m_Stat[5][0]);

        string LastScoreText = string.Empty,
            ScoreText;

        // Loops over the sets played so far, including the current one, and builds both the
        // per-set score text and the joined "LastScoreText" for the whole match.
        for (int i = 0; i <= m_SetNum; i++)
        {
            string Section = "StatTeam1Set" + (char)(i + '1'),
                LocalSection = CMenuManagerSys.GetIniText(Section);

            // The tie-break figure of whichever team has one (not -1) goes in brackets; for
            // example, 7 and 6 games with a tie-break value of 5 gives "7/6(5)".
            if (m_ScoreTie[i][0] != -1)
                ScoreText = string.Format("{0:D}/{1:D}({2:D})", m_Score[i][0], m_Score[i][1], m_ScoreTie[i][0]);
            else
                if (m_ScoreTie[i][1] != -1)
                    ScoreText = string.Format("{0:D}/{1:D}({2:D})", m_Score[i][0], m_Score[i][1], m_ScoreTie[i][1]);
                else
                    ScoreText = string.Format("{0:D}/{1:D}", m_Score[i][0], m_Score[i][1]);
            if (i != 0)
                LastScoreText += " ";
            LastScoreText += ScoreText;
            CToo.m_Ini.SetValue(LocalSection, "PrScore", ScoreText);

            // When simulated match time is enabled, the extra simulated seconds for that set are
            // added before formatting.
            int Seconds = m_SetTime[i];
            if (CGameTe.m_pSimulMatchTime.GetBool())
                Seconds += m_SetAddSimulTime[i];

            // Seconds become h:mm'ss; for example, 3725 seconds gives 1 hour, 2 minutes and 5
            // seconds, "1:02'05".
            ScoreText = string.Format(
                "{0:D}:{1:D2}'{2:D2}"
                , Seconds / 60 / 60
                , Seconds / 60 % 60
                , Seconds % 60);
            CToo.m_Ini.SetValue(LocalSection, "PrTime", ScoreText);
            CToo.m_Ini.SetValue(LocalSection, "PrTimeMin", Seconds / 60);

            for (int j = 0; j < 2; j++)
            {
                // The first pass writes team 1's section; at the end of it LocalSection is
                // switched to team 2's set section, so the second pass writes there.
                CToo.m_Ini.SetValue(LocalSection, "Score", m_Score[i][j]);
                // The team that gave up is marked as retired only in the current set; earlier sets
                // keep their tie-break value or -1.
                if ((i == m_SetNum) && (j == m_GiveUp))
                    CToo.m_Ini.SetValue(LocalSection, "ScoreSmall", CMenuManagerSys.GetTextDirect("EOM_Retired"));
                else
                    if (m_ScoreTie[i][j] != -1)
                        CToo.m_Ini.SetValue(LocalSection, "ScoreSmall", m_ScoreTie[i][j]);
                    else
                        CToo.m_Ini.SetValue(LocalSection, "ScoreSmall", -1);

                if (j == 0)
                {
                    Section = "StatTeam2Set" + (char)(i + '1');
                    LocalSection = CMenuManagerSys.GetIniText(Section);
                }
            }
        }

        for (int j = 0; j < 2; j++)
        {
            string Section = "StatTeam" + (char)(j + '1'),
                LocalSection = CMenuManagerSys.GetIniText(Section);

            // The XOR picks the local player's own ranking for team 1 when hosting and for team 2
            // when joining; the other team gets the values stored for the remote opponent.
            CToo.m_Ini.SetValue(LocalSection, "EloLevel",
                ((j != 0) ^ CNetworkSys.m_Hosting)
                ? CToo.m_Ini.GetInt("OnlineRanking", "Level")
                : CToo.m_Ini.GetInt("NW_Intern", "OtherLevel"));
            CToo.m_Ini.SetValue(LocalSection, "Elo",
                ((j != 0) ^ CNetworkSys.m_Hosting)
                ? CToo.m_Ini.GetInt("OnlineRanking", "Elo")
                : CToo.m_Ini.GetInt("NW_Intern", "OtherELO"));
            CToo.m_Ini.SetValue(LocalSection, "EloNbGame",
                ((j != 0) ^ CNetworkSys.m_Hosting)
                ? CToo.m_Ini.GetString("OnlineRanking", "NbGame", string.Empty)
                : CToo.m_Ini.GetString("NW_Intern", "OtherNbGameELO", string.Empty));
            CToo.m_Ini.SetValue(LocalSection, "NbSet", m_Set[j]);
        }
        // The joined score of all sets, such as "6/4 3/6 7/6(5)", goes into the match-total
        // section.
        CToo.m_Ini.SetValue("StatTeam1Set0", "PrScore", LastScoreText);
        {
            int Seconds = m_SetTime[5];
            if (CGameTe.m_pSimulMatchTime.GetBool())
                Seconds += m_SetAddSimulTime[5];

            string Text = string.Format(
                "{0:D}:{1:D2}'{2:D2}"
                , Seconds / 60 / 60
                , Seconds / 60 % 60
                , Seconds % 60);
            CToo.m_Ini.SetValue("StatTeam1Set0", "PrTime", Text);
        }
        CToo.m_Ini.SetValue("StatTeam1Set0", "GiveUp", m_GiveUp);

        // Player sections are numbered in order over occupied slots only, so with slots 0 and 2
        // filled they become "InGame_p1" and "InGame_p2".
        int NumPlayer = 0;
        for (int p = 0; p < 4; p++)
        {
            if (m_Player[p].m_Info.Soul == ESoul.se_None)
                continue;

            string Section = "InGame_p" + (char)(NumPlayer + '1');
            m_Player[p].Save(CMenuManagerSys.GetIniText(Section), EStrikeStatType.e_Game, true);
            NumPlayer++;
        }
        CToo.m_Ini.SetValue("Intern", "NbStatPlayer", NumPlayer);
        CToo.m_Ini.SetValue("Intern", "SectionMode", "InGame");

        // ScoreGame == true if current data is end of game
        if (ScoreGame)
        {
            // State is the number of games played in the current set: 1 means the first game of a
            // set has just finished, and 0 means no game counted in this set.
            int State = m_Score[m_SetNum][0] + m_Score[m_SetNum][1];
            // The history holds up to 8 games; each slot moves one place older (slot 6 into 7,
            // down to slot 0 into 1), which frees slot 0 for the newest game.
            m_NbAiGame = Mathf.Min(m_NbAiGame + 1, 8);
            for (int g = 0; g < 7; g++)
                for (int t = 0; t < 2; t++)
                    m_LastGameStat[8 - g - 1][t].CopyFrom(m_LastGameStat[8 - g - 2][t]);
            for (int t = 0; t < 2; t++)
            {
                CTooFloat Sum = (CTooFloat)0;
                m_AiStat[t].Clear();
                // For a later game, the game's own stats are the current set's running stats minus
                // the m_PrevStat snapshot taken after the previous game.
                if (State != 1)
                {
                    int i, M = m_SetNum;
                    // With no game in the current set, the difference is taken against the
                    // previous set; before the first set (M below 0) slot 0 is cleared for both
                    // teams.
                    if (State == 0) // Game Cancelled (fast forward), player 1 and player 2 with 0 game
                        M--;
                    if (M >= 0)
                    {
                        for (i = 0; i < 35; i++)
                            m_LastGameStat[0][t].m_Stat[i] = m_Stat[M][t].m_Stat[i] - m_PrevStat[t].m_Stat[i];
                    }
                    else
                        foreach (CStat LastGameStat in m_LastGameStat[0])
                            LastGameStat.Clear();
                }
                else    // Game won by player
                    m_LastGameStat[0][t].CopyFrom(m_Stat[m_SetNum][t]);
                // The snapshot is updated after every game, so the next call's subtraction
                // isolates just the next game.
                m_PrevStat[t].CopyFrom(m_Stat[m_SetNum][t]);
                // The weights fall from 16 for the newest game; with three games the weights are
                // 16, 15 and 14 with a sum of 45, so m_AiStat is a weighted mean that leans toward
                // recent games.
                for (int g = 0; g < m_NbAiGame; g++)
                {
                    CTooFloat Coef = (CTooFloat)(16 - g);
                    for (int i = 0; i < 35; i++)
                        m_AiStat[t].m_Stat[i] += m_LastGameStat[g][t].m_Stat[i] * Coef;
                    Sum += Coef;
                }
                for (int i = 0; i < 35; i++)
                    m_AiStat[t].m_Stat[i] /= Sum;
            }
        }
    }


    /// <summary>
    /// Counts a rally won by the last hitter when the ball ended without a fault. A serve that was
    /// not forced by the opponent becomes an ace; any other stroke becomes a winner stat for the
    /// team.
    /// </summary>
    internal void CountWinner(int ScoringTeam)
    {
        // m_Last[0] holds the index of the player who hit last, and m_Last[1] the strike-stat
        // category of that hit.
        CPlayer WinMan = m_Player[m_Last[0]];
        CCoach.SHumanExtra.SInfo HumInfo = WinMan.m_Info;
        if (m_Ball.m_Fault == EFault.e_None)
        {
            // The team is the low bit of the player number, which must match the team that scored.
            int WinTeam = WinMan.m_Num & 1;
            CAssert.Check(WinTeam == ScoringTeam);
            HumInfo.NbStrike[m_Last[1]][(int)EStrikeStatType.e_Winner]++;
            if (m_Last[6] != 0       // an instant of time has elapsed since last hit
                && m_Last[1] == 0)
                WinMan.IncreaseStat(EAchievementStat.s_ServerBeatenOpponent);

            if (((m_Last[1] == (int)EStrikeStat.e_1stService)
                || (m_Last[1] == (int)EStrikeStat.e_2ndService))
                && WinMan.m_ForcedError == EForcedError.e_FE_None)
            {  // Real Ace, not set out of by a comptuer opponent
                WinMan.IncreaseStat(EAchievementStat.s_Aces);
                HumInfo.Ace[0]++;
                // Inform Stats of Another Ace
                m_Stat[m_SetNum][WinTeam].m_Stat[(int)EMatchStat.e_MS_Ace]++;
                // The service stroke type is offset from the first service entry by m_ServiceNum,
                // and the result is recorded at the ball's current position.
                WinMan.SaveStrikeResult((EStrikeStat)(m_ServiceNum + (int)EStrikeStat.es_SrvFhSpin),
                    ref m_Ball.m_Pos, SStrikeResult.EResult.e_Ace, true);
            }
            else
                m_Stat[m_SetNum][WinTeam].m_Stat[(int)EMatchStat.e_MS_WinnerOppError]++;
        }
    }


    /// <summary>
    /// Adds this match's per-player counters into their running totals and saves them. Nothing is
    /// saved when no ini section is set or in either arcade demo mode.
    /// </summary>
    internal void SavePlayersStat()
    {
        if (m_IniSection.Length == 0
            || (CGameSys.m_DemoMode == EDemoMode.e_DmArcadeNormal)
            || (CGameSys.m_DemoMode == EDemoMode.e_DmArcadeDouble))
            return;
        for (int p = 0; p < CGameSys.m_MaxPlayers; p++)
        {
            CPlayer Player = m_Player[p];
            if (Player.m_Info.Soul == ESoul.se_None)
                continue;

            int k = p;
            bool VarSkill = false;

            // In an online trial only the local player is saved, and k is remapped so the saved
            // section number is counted from the local player's side.
            if (CGameTe.m_NwTrialTime != -1f)
            {
                if ((m_PlayerCfg & 4) != 0) // Double online
                {
                    // In online doubles the host keeps slots 0 and 1 (it skips 2 and stops at 3),
                    // while the joining side keeps only slot 2, saved as k = 0.
                    if ((p != 2) ^ CNetworkSys.m_Hosting)
                        continue;
                    if (CNetworkSys.m_Hosting)
                    {
                        if (p >= 2)
                            break;
                    }
                    else
                        k -= 2;
                    VarSkill = true;
                }
                else
                {
                    // In online singles the host keeps even slots and the joining side keeps odd
                    // slots, shifted down by one; for example, the client's slot 1 is saved as k =
                    // 0.
                    if (((p + (CNetworkSys.m_Hosting ? 1 : 0)) & 1) == 0)
                        continue;
                    k -= CNetworkSys.m_Hosting ? 0 : 1;
                    VarSkill = true;
                }
            }


            CCoach.SHumanExtra.SInfo Info = Player.m_Info;

            // Index 0 holds this match's value and index 1 the total; the distance adds Dist[0] /
            // 1000 + 1, so 2500 adds 3.
            Info.Dist[1] += Info.Dist[0] / 1000 + 1;
            Info.Ace[1] += Info.Ace[0];

            for (int i = 0; i < 7; i++)
            {
                // NbStrike stores three match-to-total pairs per strike type: 0 into 1, 2 into 3
                // and 4 into 5.
                Info.NbStrike[i][1] += Info.NbStrike[i][0];
                Info.NbStrike[i][3] += Info.NbStrike[i][2];
                Info.NbStrike[i][5] += Info.NbStrike[i][4];
            }

            string Section = m_IniSection + "_p";
            if (m_WorldTourMatch)
            {
                // In world-tour matches only human tour players are saved, and their counters are
                // copied into the tour's per-human record rather than saved from the player
                // object.
                if (!CGame.m_Tour.IsHuman(Player.m_InfoBnk.TourNum))
                    continue;
                // Find the man
                SPlayerTour PlayerTour = CGame.m_Tour.GetPlayerTour(Player.m_InfoBnk.TourNum);
                CCoach.SHumanExtra HumanExtra = CGame.m_Tour.GetHumanExtra(PlayerTour);

                // Add To WT Total
                CArray.CopyFrom(HumanExtra.InfoTe.NbStrike, Info.NbStrike);
                CArray.CopyFrom(HumanExtra.InfoTe.Dist, Info.Dist);
                CArray.CopyFrom(HumanExtra.InfoTe.Ace, Info.Ace);

                // The section suffix comes from the tour's human number, not the court slot.
                Section += (char)(PlayerTour.HumanNum + '1');

                HumanExtra.InfoTe.Save(CMenuManagerSys.GetIniText(Section), EStrikeStatType.e_Total, true);
            }
            else
            {
                Section += (char)(k + '1');
                // The difficulty and precision scales are briefly set back to their loaded values
                // so those values are the ones saved; the in-match values are restored right
                // after.
                CTooFloat Var1 = Player.m_BallDifficultyScale, Var2 = Player.m_PrecisionScale;
                Player.m_BallDifficultyScale = Player.m_LoadedBallDifficultyScale;
                Player.m_PrecisionScale = Player.m_LoadedPrecisionScale;
                Player.Save(CMenuManagerSys.GetIniText(Section), EStrikeStatType.e_Total, VarSkill);
                Player.m_BallDifficultyScale = Var1;
                Player.m_PrecisionScale = Var2;
            }
        }
    }


    /// <summary>
    /// Copies the whole HTML header file into the log if it can be read, and only logs a warning
    /// otherwise.
    /// </summary>
    internal static void ExportHeader(CTooFile Fp, string HeaderName = @"Ini/MatchLog-Header.html")
    {
        string Text = CTooFile.ReadAllFile(HeaderName);
        if (Text != null)
            Fp.WriteString(Text);
        else
            Debug.LogWarningFormat("Can't find '{0}'", HeaderName);
    }

	/// <summary>
	/// Appends one match entry to an HTML log: the names (winner first), the score, the round and
	/// court, the times, the date and a collapsible stats table. A log over 1 MiB links to a new
	/// file.
	/// </summary>
	internal void ExportMatchStats(EDemoMode DemoMode)
	{
        bool MatchWon;
        string FileName;
        CTooTextFile Fp = null;
        int i;
        // FirstPlayer is the team whose set count reached m_NbSet, so the line and score always
        // read winner first.
        int FirstPlayer = m_Set[0] == m_NbSet ? 0 : 1;
        int SecondPlayer = FirstPlayer ^ 1;
        CWorldTour Tour = CGame.m_Tour;
        MatchWon = Tour.m_InMatch != CWorldTour.EInMatch.e_IM_No;

        // No games in the first set and still on the first set means nothing was played, so no
        // entry is written.
        if (m_Score[0][0] + m_Score[0][1] + m_SetNum == 0)
            return; // No score - No stats

        if ((DemoMode == EDemoMode.e_DmArcadeNormal)
                || (DemoMode == EDemoMode.e_DmArcadeDouble))
        {
            if (!CToo.m_Ini.GetBool("Record", "LogMatch"))
                return; // No match stats for demo in cabinet
        }
		// The millisecond counter, truncated to int, becomes the id that ties the checkbox to its
		// table in SetVis.
		int id = unchecked((int)CToo.GetMilliseconds());
		int FileNum;

        FileName = CGameTe.GetMatchLogName(MatchWon, out FileNum, false);
        Fp = CTooFile.OpenText(FileName, FileAccess.ReadWrite);
        if (Fp == null)
        {
            // A new log gets the header; an existing log is rewound by the footer's length, or by
            // its whole size if that is smaller, so the new entry overwrites the old footer and a
            // fresh footer is written at the end.
            Fp = CTooFile.CreateText(FileName, true);
			if (Fp == null)
			{
				Debug.LogWarningFormat("Warning: can't create MatchLog '{0}'\n", FileName);
				return;
			}
            ExportHeader(Fp);
        }
        else
            Fp.Seek(-Mathf.Min(((int)Fp.GetSize()), m_MatchStats_HtmlFooter.Length), SeekOrigin.End);    // Rewind if file exists

        Export(Fp, "<p><input type=\"checkbox\" onClick=\"SetVis(this, '{0}')\">", id);
        if (MatchWon)
        {
            bool DoubleMatch = m_DoubleTeam[0];
            string PlayerName;
            int TourNum = CToo.m_Ini.GetInt("WT_Intern", "TrnCat"),
                Pos;
            CWorldTour.SCategory TourCat = CGame.m_Tour.m_Category[TourNum];
            for (i = 0; i < 2; i++)
            {
                int Num = i ^ FirstPlayer;
                CPlayer Man = m_Player[Num];
                // Rankings are stored 0-based and shown 1-based, from the doubles or singles
                // competition of the tournament's tour.
                Pos = Tour.GetPlayerTour(Man.m_InfoBnk.TourNum).Compet[DoubleMatch ? 1 : 0].Rank[(int)TourCat.Tour][0].Pos + 1;
                if (m_DoubleTeam[Num])
                {
                    int Partner = Tour.GetPlayerTour(m_Player[Num + 2].m_InfoBnk.TourNum).Compet[DoubleMatch ? 1 : 0].Rank[(int)TourCat.Tour][0].Pos + 1;
                    Export(Fp, "{0} ({1}) & {2} ({3}) ",
                        Man.m_InfoBnk.Name, Pos,
                        m_Player[Num + 2].m_InfoBnk.Name, Partner);
                }
                else if (Man.m_Info.Soul == ESoul.e_AI)
                {
                    if (Man.m_FormOfDay >= 0 && CToo.m_Ini.GetBool("WT_FormOfDay", "Active"))
                    {
                        // The fractional part of level plus level fraction is used for the shown
                        // sub-level.
                        CTooFloat FormOfDayF = Man.m_Info.Level + Man.m_LevelFraction;
                        CTooFloat FormOfDayG = FormOfDayF - (int)FormOfDayF;
                        // The level text key is built from the integer level; for example, level 2
                        // gives "Level04".
                        PlayerName = "Level0" + (char)('6' - (int)FormOfDayF);

                        Export(Fp, "{0} (#{1} - {2}-{3} {4:0.0}%) "
                            , Man.m_InfoBnk.Name
                            , Pos
                            , CMenuManagerSys.GetTextDirect(PlayerName)
                            , es_Net_PoleWidth - (int)(FormOfDayG * es_Net_PoleWidth + CTF.Pc(50))
                            , Man.m_FormOfDay.GetFloatChecked() * 100f);
                    }
                    else
                    {
                        PlayerName = "Level0" + (char)('6' - Man.m_Info.Level);
                        Export(Fp, "{0} ({1} - {2}-{3}) "
                            , Man.m_InfoBnk.Name
                            , Pos
                            , CMenuManagerSys.GetTextDirect(PlayerName)
                            , es_Net_PoleWidth - (int)((Man.m_Info.LevelFraction) * es_Net_PoleWidth + 0.5f)
                            );
                    }
                }
                else
                {
                    if (Man.m_FormOfDay >= 0 && CToo.m_Ini.GetBool("WT_FormOfDay", "Active"))
                    {
                        Export(Fp, "{0} ({1} - {2:0.0}%) "
                            , Man.m_InfoBnk.Name
                            , Pos
                            , Man.m_FormOfDay.GetFloatChecked() * 100f);
                    }
                    else
                    {
                        Export(Fp, "{0} ({1}) "
                            , Man.m_InfoBnk.Name
                            , Pos
                            );
                    }
                }
                // After the first (winning) name, the localized "defeated" text goes between the
                // two names.
                if (i == 0)
                    Export(Fp, "{0} ", CMenuManagerSys.GetTextDirect("ResultDefeated"));
            }
        }
        else
        {
            for (i = 0; i < 2; i++)
            {
                int Num = i ^ FirstPlayer;
                CPlayer Man = m_Player[Num];
                if (m_DoubleTeam[Num])
                    Export(Fp, "{0} & {1} ", Man.m_InfoBnk.Name, m_Player[Num + 2].m_InfoBnk.Name);
                else
                    if (m_NetworkGame && (CGameSys.m_DemoMode != EDemoMode.e_DmArcadeNormal) && (CGameSys.m_DemoMode != EDemoMode.e_DmArcadeDouble))
                    Export(Fp, "{0} (ELO: {1} {2:+#;-#;0} ; Crc = {3}) "
                        , Man.m_InfoBnk.Name
                        , (((Num != 0) ^ CNetworkSys.m_Hosting)
                            ? CToo.m_Ini.GetInt("OnlineRanking", "Elo")
                            : CToo.m_Ini.GetInt("NW_Intern", "OtherELO"))
                        , CToo.m_Ini.GetInt("NW_Intern", Num != 0 ? "EloChangeT2" : "EloChangeT1")
						, Man.GetSkillCrc());
                else
                    if (Man.m_Info.Soul == ESoul.e_AI)
                {
                    string PlayerName = "Level0" + (char)('6' - Man.m_Info.Level);
                    Export(Fp, "{0} ({1}-{2}) "
                        , Man.m_InfoBnk.Name
                        , CMenuManagerSys.GetTextDirect(PlayerName)
                        , es_Net_PoleWidth - (int)(Man.m_LevelFraction * es_Net_PoleWidth + CTF.Pc(50))
                        );
                }
                else
                    Export(Fp, "{0} ", Man.m_InfoBnk.Name);
                if (i == 0)
                    Export(Fp, "{0} ", CMenuManagerSys.GetTextDirect("ResultDefeated"));
            }
        }
        // Print score
        Export(Fp, ":");
        for (i = 0; i < m_SetNum + 1; i++)
        {
            // The score is printed from the winner's side, with the tie-break value of whichever
            // team has one.
            if (m_ScoreTie[i][FirstPlayer] != -1)
                Export(Fp, " {0}/{1}({2})", m_Score[i][FirstPlayer], m_Score[i][SecondPlayer], m_ScoreTie[i][FirstPlayer]);
            else
                if (m_ScoreTie[i][SecondPlayer] != -1)
                Export(Fp, " {0}/{1}({2})", m_Score[i][FirstPlayer], m_Score[i][SecondPlayer], m_ScoreTie[i][SecondPlayer]);
            else
                Export(Fp, " {0}/{1}", m_Score[i][FirstPlayer], m_Score[i][SecondPlayer]);
        }

        if (m_GiveUp != -1)
            Export(Fp, "{0}", CMenuManagerSys.GetTextDirect("DB_Retired"));

        string Text;
        if (MatchWon)
        {
            int Round = CToo.m_Ini.GetInt("WT_Intern", "Round", -1, true);
            // A stored round of 0 is treated as 1; the text key is then Round + 2 in two digits,
            // so round 1 gives "Round03" and the default -1 gives "Round01".
            if (Round == 0)     // Main & Final round
                Round = 1;
            Text = "Round" + (Round + 2).ToString("D2");
            Export(Fp, " - {0} - {1}", CMenuManagerSys.GetTextDirect(Text), CToo.m_Ini.GetString("WT_Intern", "TrnName", "NoName"));
        }

        // Outside trial mode with a tour loaded, the court number is looked up in the tour's
        // ground table, with the index capped at 519.
        Text = "Court" + (!CGameSys.m_Trial && (CGameSys.m_pCurrent as CGameTe).m_LoadTour ? Tour.m_IconGround[Mathf.Min(519, m_Num)] : m_Num).ToString("D2");
        Export(Fp, " - {0}", CMenuManagerSys.GetTextDirect(Text));
        for (i = 0; i < 2; i++)
        {
            // The first pass prints real match time and the second adds simulated time in
            // brackets.
            int Seconds = m_SetTime[5];

            if (i != 0)
                Seconds += m_SetAddSimulTime[5];
            Text = Seconds / 60 / 60 + ":" + (Seconds / 60 % 60).ToString("D2") + "'" + (Seconds % 60).ToString("D2");
            if (i != 0)
                Export(Fp, " ({0})", Text);
            else
                Export(Fp, " - {0}", Text);
        }
        DateTime marm = DateTime.Now;
        Export(Fp, " - {0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}", marm.Year, marm.Month, marm.Day, marm.Hour, marm.Minute);

        if (MatchWon)
            Export(Fp, " ({0} ; {1} {2})", Tour.m_Global.RealYear, CMenuManagerSys.GetTextDirect("Week"), Tour.m_Global.RealWeek);
        if (m_NetworkGame)
            Export(Fp, " [Online]");
        Export(Fp, "</p>\n");
        Export(Fp, id, m_Stat[5][FirstPlayer], m_Stat[5][SecondPlayer]);

        Export(Fp, "<hr>\n");

        // Only the training log is rolled over; once it reaches 1 MiB a link to the next numbered
        // file is added, and that file is created with a header, a back link and a footer.
        if (!MatchWon && (Fp.GetSize() >= (1024 * 1024)))
        {	// Over one meg. Save it to next file.
            string Next = string.Format("MatchLog - TrainingClub.{0:D3}.html", FileNum + 1);
            Export(Fp, "<p></p><p><a href=\"{0}\">{1}</a></p>", Next, CMenuManagerSys.GetTextDirect("Next"));

            {
                string NewFileName = CGameSys.AddPathToProfile(Next);
                CTooTextFile NFp = CTooFile.CreateText(NewFileName, true);
                ExportHeader(NFp);
				string Prev = string.Format("MatchLog - TrainingClub.{0:D3}.html", FileNum);
				Export(NFp, "<p><a href=\"{0}\">{1}</a></p><p></p>", Prev, CMenuManagerSys.GetTextDirect("Previous"));

				Export(NFp, "<hr>\n");
                Export(NFp, m_MatchStats_HtmlFooter);
                NFp.Close();
                NFp = null;
            }
        }
        // The footer is written last, which the rewind above relies on when the next entry is
        // added.
        Export(Fp, m_MatchStats_HtmlFooter);
        Fp.Close();
        Fp = null;
    }

    internal void Export(CTooTextFile Fp, string Str, params object[] Params)
    { Fp.WriteString(string.Format(Str, Params)); }


    /// <summary>
    /// Writes a two-column stats table: each half-row is left value, label, right value, with the
    /// winner's stats in w and the loser's in l.
    /// </summary>
    internal void Export(CTooTextFile Fp, int Id, CStat w, CStat l)
    {
        string s5 = string.Format("{0:D}", 5),
            s8 = string.Format("{0:D}", 8);

        Export(Fp, "<table id=\"{0}\">", Id);
        // New impl : 2 columns of stats
        m_MphText = CMenuManagerSys.GetTextDirect("MphKmh02");
        m_KmhText = CMenuManagerSys.GetTextDirect("MphKmh01");

        int NbStatsExported = 0;
        for (int i = 0; i < m_ExportStat.Length; i++)
            NbStatsExported++;
        // Items is the number of rows, half the stats rounded up; 7 stats give 4 rows, and the
        // fourth row has no right half.
        int Items = (NbStatsExported + 1) >> 1;

        for (int i = 0; i < Items; i++)
        {
            Export(Fp, "<tr>");
            for (int j = 0; j < 2; j++)
            {
                if (j != 0)
                {
                    // Test if nothing to do in right part
                    if (i + Items >= NbStatsExported)
                        break;
                    Export(Fp, "<td>{0}</td>\n", "&nbsp;");
                }

                SExportStat s = m_ExportStat[(j == 0) ? i : (i + Items)];
                // k gives a checkerboard of row styles: row 0 gives 0 then 1 and row 1 gives 1
                // then 0, and k + 2 marks the label cell.
                int k = ((i * 2) + j + 1) / 2 & 1;
                if (s.Mode == SExportStat.EMode.e_SingleValue)
                {
                    ExportTd(Fp, k, string.Empty);
                    // Single-value entries show one number in the label column, taken from w or l
                    // depending on whether w's entry 34 is nonzero.
                    if ((bool)w.m_Stat[34])
                        ExportTd(Fp, k + 2, s, w, l);
                    else
                        ExportTd(Fp, k + 2, s, l, w);
                    ExportTd(Fp, k, string.Empty);
                }
                else
                {
                    ExportTd(Fp, k, s, w, l);
                    // Rally-length stats can be stored with a negative Num, so the absolute value
                    // is compared, and their labels get 5 and/or 8 formatted into the localized
                    // text.
                    if (Mathf.Abs((int)s.Num) >= (int)EMatchStat.e_MS_ShortRallyWon
                        && Mathf.Abs((int)s.Num) <= (int)EMatchStat.e_MS_LongRallyWon)
                    {
                        string ShortStat = CMenuManagerSys.GetTextDirect(s.Name);
                        EMatchStat Stat = (EMatchStat)Mathf.Abs((int)s.Num);
                        switch (Stat)
                        {
                            case EMatchStat.e_MS_ShortRallyWon:
                                ExportTd(Fp, k + 2, ShortStat, s5);
                                break;
                            case EMatchStat.e_MS_MediumRallyWon:
                                ExportTd(Fp, k + 2, ShortStat, s5, s8);
                                break;
                            case EMatchStat.e_MS_LongRallyWon:
                                ExportTd(Fp, k + 2, ShortStat, s8);
                                break;
                        }
                    }
                    else
                        ExportTd(Fp, k + 2, CMenuManagerSys.GetTextDirect(s.Name));
                    ExportTd(Fp, k, s, l, w);
                }
            }
            Export(Fp, "</tr>\n");
        }
        Export(Fp, "</table>");
    }

    /// <summary>
    /// Writes one table cell: TdType bit 1 chooses the "c" or "d" class and bit 0 chooses "2" or
    /// "1", so 0 is "d1" and 3 is "c2".
    /// </summary>
    internal void ExportTd(CTooTextFile Fp, int TdType, string Str, params object[] Params)
    {
        string Text = string.Format(Str, Params);

        Fp.Write("<td class=\"");
        if ((TdType & 1) != 0)
        {
            if ((TdType & 2) != 0)
                Fp.Write("c2\">");
            else
                Fp.Write("d2\">");
        }
        else
        {
            if ((TdType & 2) != 0)
                Fp.Write("c1\">");
            else
                Fp.Write("d1\">");
        }
        Fp.Write(Text);
        Fp.Write("</td>");
    }

    /// <summary>
    /// Formats one stat cell according to the entry's mode: percent, single value, average or raw
    /// value, with speeds converted to the chosen unit.
    /// </summary>
    internal void ExportTd(CTooTextFile Fp, int TdType, SExportStat s, CStat t1, CStat t2)
    {
        if (s.Mode == SExportStat.EMode.e_Percent)
        {
            float Ral1, Ral2; // use of float to prevent integer overflow when calculating percentage
            // A negative Num means this team's share of both teams' combined count; for example,
            // 30 against 20 gives 30 out of 50.
            if ((int)s.Num < 0)
            {
                Ral1 = t1.m_Stat[-(int)s.Num].GetFloatChecked();
                Ral2 = t1.m_Stat[-(int)s.Num].GetFloatChecked() + t2.m_Stat[-(int)s.Num].GetFloatChecked();
            }
            else
                if ((int)s.Other < 0)
            {
                int Act1 = (t2.m_Stat[0]
                            + t2.m_Stat[3]
                            + t2.m_Stat[(int)EMatchStat.e_MS_DoubleFaults]).GetInt();
                int Act2 = (t2.m_Stat[1]
                            + t2.m_Stat[4]).GetInt();
                Ral1 = Act1 - Act2;
                Ral2 = Act1;	// this could be further subdivided, if desired
            }
            else
            {
                Ral1 = t1.m_Stat[(int)s.Num].GetFloatChecked();
                Ral2 = t1.m_Stat[(int)s.Other].GetFloatChecked();
                // For second-serve points won, double faults are added to the base, because a
                // double fault is a second serve that did not go in.
                if ((s.Num == EMatchStat.e_MS_2ndServeWon) && (s.Other == EMatchStat.e_MS_2ndServeIn))
                    Ral2 += t1.m_Stat[(int)EMatchStat.e_MS_DoubleFaults].GetFloatChecked();
            }
            ExportTd(Fp, TdType, t1.PrintPercent(Ral1, Ral2));
        }
        else if (s.Mode == SExportStat.EMode.e_SingleValue)
        {
            // The quotient is scaled by es_Net_PoleWidth and rounded half up by adding half the
            // divisor first; a zero divisor gives 0.
            int T = (bool)t1.m_Stat[(int)s.Other] ? (int)((t1.m_Stat[(int)s.Num] * es_Net_PoleWidth + (t1.m_Stat[(int)s.Other] >> 1)) / t1.m_Stat[(int)s.Other]) : 0;
            ExportTd(Fp, TdType,
                CMenuManagerSys.GetTextDirect(s.Name),
                (T / es_Net_PoleWidth).ToString() + '.' + (T % es_Net_PoleWidth).ToString());
        }
        else
        {	// Average
            float f;
            if (s.Mode == SExportStat.EMode.e_Average)
                f = (bool)t1.m_Stat[(int)s.Other] ? (t1.m_Stat[(int)s.Num] / t1.m_Stat[(int)s.Other]).GetFloatChecked() : 0;
            else
                f = t1.m_Stat[(int)s.Num].GetFloatChecked();
            if (s.Speed)
            {
                if (CGameTe.m_pMph.GetBool() == true)
                    ExportTd(Fp, TdType, "{0} {1}", (int)(f * 0.621f + 0.5f), m_MphText);    // Mile per hour
				else
                    ExportTd(Fp, TdType, "{0} {1}", (int)(f + 0.5f), m_KmhText);          // Kilo meter per hour
            }
            else
            {
                string Str = f.ToString("g");
                ExportTd(Fp, TdType, Str);
            }
        }
    }


    /// <summary>
    /// Swaps the two judge animations that mirror each other; every other animation is returned
    /// unchanged.
    /// </summary>
    internal static EAnimation GetOppAnim(EAnimation Anim)
    {
        if (Anim == EAnimation.e_NpcAnim_JudgeOutLeft)
            return EAnimation.e_NpcAnim_LastJudgeStand;
        else if (Anim == EAnimation.e_NpcAnim_LastJudgeStand)
            return EAnimation.e_NpcAnim_JudgeOutLeft;
        else
            return Anim;
    }
    /// <summary>
    /// Sets a line judge's animation and by default also sets it on the matching judge at n + 5;
    /// the nested call passes false, so the mirroring stops after one level.
    /// </summary>
    internal void SetJudgeAnim(EAnimatedNpc n, EAnimation Anim, bool SetOpposite = true)
    {
        CSpriteState NpcState = m_SpriteState[(int)n];
        CAssert.Check((int)Anim >= (int)EAnimation.e_NpcAnim__First);
        if (SetOpposite)
        {
            ELineJudge Judge = (ELineJudge)n;
            // Judges up to the service line get the mirrored animation, and the rest get the same
            // one.
            if ((int)Judge <= (int)ELineJudge.e_LineJudge_ServiceLine)
            {
                EAnimatedNpc OppositeJugde = (EAnimatedNpc)((int)n + 5);
                SetJudgeAnim(OppositeJugde, GetOppAnim(Anim), false);
            }
            else
                SetJudgeAnim((EAnimatedNpc)((int)n + 5), Anim, false);
        }

        bool FirstAnim = false;
        // The "1st" request starts the go-down animation already at its end, so the judge appears
        // in place without playing it.
        if (Anim == EAnimation.e_NpcAnim_1st)
        {
            Anim = EAnimation.e_NpcAnim_JudgeGoDown;
            FirstAnim = true;
        }
        // These four judges use the animation five entries further on in the enum.
        if ((n == EAnimatedNpc.e_LineJudge_Baseline)
                || (n == EAnimatedNpc.e_LineJudge_ServiceLine)
				|| (n == EAnimatedNpc.e_LineJudgeDown_Baseline)
				|| (n == EAnimatedNpc.e_LineJudgeDown_ServiceLine))	// E3 specific
			Anim += 5;

        CAnim3D NpcAnim = m_NpcAnim[CSpriteState.GetNpcAnimIndex(NpcState.m_Anim)];
        // An animation that has run past its length is clamped to its end, negative when it plays
        // backward, so the check below treats it as finished.
        if ((NpcState.m_Anim != EAnimation.es_None) && (CMath.Abs(NpcState.m_CurrentTime) >= NpcAnim.m_TotalTimeTF))
        {
            NpcState.m_CurrentTime = NpcAnim.m_TotalTimeTF;
            if (NpcAnim.m_Speed < 0)
                NpcState.m_CurrentTime *= -1;
        }

        // While the current animation is still playing, a different one is queued with a random
        // start delay instead of cutting in.
        if ((NpcState.m_Anim != EAnimation.es_None) && !FirstAnim && (CMath.Abs(NpcState.m_CurrentTime) < NpcAnim.m_TotalTimeTF))
        {
            if (NpcState.m_Anim != Anim)
            {
                NpcState.m_PendingAnim = Anim;
                NpcState.m_PendingDelay = CTooFloat.NewChecked(CToo.Random() * 0.3f);
            }
        }
        else if (FirstAnim)
        {
            // The first animation starts at minus (total time less CTF.Pm(1)), just short of its
            // end.
            CTooFloat T = m_NpcAnim[CSpriteState.GetNpcAnimIndex(Anim)].m_TotalTimeTF - CTF.Pm(1);
            NpcState.SetAnim3d(Anim, false, -T);
        }
        else if (NpcState.m_Anim != Anim)
            NpcState.SetAnim3d(Anim, false, CTooFloat.NewChecked(CToo.Random() * 0.3f));
    }
}
