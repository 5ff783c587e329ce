/*
 * Handles several world-tour menu actions and the doubles partner logic. The actions export a
 * player's yearly stats to a CSV file, flip or set a per-match value on undecided draw matches,
 * parse a typed match score, list past champions into INI sections, look up countries in name
 * order, and search the player lists with cached results. Each action reads its inputs from
 * Action.pCfg and writes results back to it or into m_Ini sections. GetPartner keeps or replaces a
 * player's doubles partner using PartnerHasBetterRanking, CompatibleScheduleForDouble and
 * GetScoreDoubleTeam, and marks the chosen player in m_pNextIn[1]. SetPartner keeps the Partner
 * slots of both players linked to each other.
 */
using UnityEngine;

internal partial class CWorldTour
{
/////////////////////////////////////////////
	internal void ExportYearlyStatToCsv (CMenuItem.SAction Action)
	{
		int i;
		// Menu values are clamped so they cannot index past the player, competition or tour
		// arrays; a player number above the range becomes the last player.
		int PlayerNum = Mathf.Clamp(Action.pCfg.GetInt(0), 0, m_MaxPlayerTotal-1);
		int CompetNum = Mathf.Clamp(Action.pCfg.GetInt(1), 0, CNbJava.e_NbCompetS-1);
		ETour Tour = (ETour)Mathf.Clamp(Action.pCfg.GetInt(2), 0, CNbJava.e_NbTourS-1);

		CPlayerBnk pBnk = GetPlayerBnk(PlayerNum);
		 SPlayerTour pTour = GetPlayerTour(PlayerNum);
		 SCompetition pCompet = pTour.Compet[CompetNum];
		 CCoach.SHumanExtra pExtra = GetHumanExtra(pTour);
		 CCoach pCoach = m_Coach[pTour.CoachNum];

		// Only the file path uses the cleaned name; the raw pBnk.Name is still written inside the
		// file.
		string Name = CTooFile.CleanFilename(pBnk.Name);
		string Filename = string.Format("{0}{1}_YearlyStat # {2}.csv", CGameSys.m_DataFolder, "TEM2", Name);

		 CTooFile File = CTooFile.Create(Filename, true);
		if (File == null)
		{
			Debug.LogWarningFormat("Warning: can't create CSV file '{0}'\n", Filename);
			return;
		}

		// Filename is reused from here on as a buffer for each CSV line, with fields separated by
		// "; ".
		Filename = string.Format("{0}; {1}\r\n{2}; {3:D}\r\n",
				CMenuSys.GetText("Name", true), pBnk.Name,
				CMenuSys.GetText("Age", true), pBnk.GetCurrentAge()
				);
		File.WriteString(Filename);

		// The title text may contain line breaks, so \r is removed and \n becomes a space to keep
		// the header on one CSV row.
		string MainTitle = CMenuSys.GetText("NbMainTitle", true).Replace("\r", "");
		MainTitle = MainTitle.Replace('\n', ' ');
		Filename = string.Format("\r\n{0}; {1}; {2}; {3}; {4}; {5}",
				CMenuSys.GetText("Year", true), CMenuSys.GetText("Rank", true), MainTitle, CMenuSys.GetText("Prize", true), CMenuSys.GetText("Cash", true), CMenuSys.GetText("CoachScore", true)
				);
		File.WriteString(Filename);

		for (i = 0; i < m_MaxYear; ++i)
		{
			Filename = string.Format("\r\n{0:D}; ", m_Global.StartYear+i);

			// Future years print "---", and so do past years whose stored prize and ranking are
			// both zero; the current year always uses live data.
			if (i > m_Global.YearIndex || (i < m_Global.YearIndex && pExtra.YearlyStat[i][CompetNum][(int)EYearlyStat.e_Prize] == 0 && pExtra.YearlyStat[i][CompetNum][(int)EYearlyStat.e_Ranking] == 0))
			{
				Filename += "---";
			}
			else if (i == m_Global.YearIndex)
			{
				int tmp;
				int NbTitle = 0;
				// For the current year, titles are summed over tournament types below
				// GetMainTournamentTypeRankLimit from the first review entry; Pos is 0-based,
				// hence the +1.
				SReview pReview = pCompet.Review[(int)Tour][0];
				for (tmp = 0; tmp < (int)GetMainTournamentTypeRankLimit(Tour); ++tmp)
				{
					NbTitle += pReview.NbTitle[tmp];
				}

				Filename += string.Format("{0:D}; {1:D}; {2:D}; {3:D}; {4:D}",
						pCompet.Rank[(int)Tour][0].Pos+1, NbTitle, pCompet.Review[(int)Tour][0].Gain, pExtra.Cash, (int)pCoach.m_CareerScore);
			}
			else
			{
				// Prize and title values are treated as running totals, so a past year's figure is
				// its value minus the previous year's: prize 500 with 300 the year before prints
				// 200. Year 0 is printed as stored.
				int Gain = pExtra.YearlyStat[i][CompetNum][(int)EYearlyStat.e_Prize], NbTitle = pExtra.YearlyStat[i][CompetNum][(int)EYearlyStat.e_MainTitle];


				if (i != 0)
				{
					Gain -= pExtra.YearlyStat[i-1][CompetNum][(int)EYearlyStat.e_Prize];
					NbTitle -= pExtra.YearlyStat[i-1][CompetNum][(int)EYearlyStat.e_MainTitle];
				}

				// Cash and coach career score are printed as stored, without subtracting the
				// previous year.
				Filename += string.Format("{0:D}; {1:D}; {2:D}; {3:D}; {4:D}",
				pExtra.YearlyStat[i][CompetNum][(int)EYearlyStat.e_Ranking]+1, NbTitle, Gain, pExtra.YearlyStat[i][CompetNum][(int)EYearlyStat.e_Cash], pCoach.m_YearlyStat[i][(int)EYearlyStat.e_Coach_CareerScore]);
			}
			File.WriteString(Filename);
		}

		File.Close();
	}

/////////////////////////////////////////////
	internal void ViewCpuMatch (EViewCpuMatch Mode, STournamentWeek pTrn = null)
	{

		// Without an explicit tournament, the one shown in the draw menu is used; with neither,
		// nothing changes.
		if (pTrn == null)
			pTrn = m_MenuDraw.pTrn;
		if (pTrn == null)
			return;

		int i;

		if (Mode == EViewCpuMatch.e_Toggle)
		{
			// Only undecided matches (Winner == -1) among the 128 slots change. XOR with -1 flips
			// every bit of Score[4][2], so 0 becomes -1 and -1 becomes 0.
			for (i = 0; i < 128; ++i)
			{
				if (pTrn.Match[i].Winner == -1)
					pTrn.Match[i].Score[4][2] ^= -1;
			}
		}
		else
		{
			// Other modes store their integer value minus one in Score[4][2] of every undecided
			// match.
			Mode = (EViewCpuMatch)((int)Mode - 1);
			for (i = 0; i < 128; ++i)
			{
				if (pTrn.Match[i].Winner == -1)
					pTrn.Match[i].Score[4][2] = (sbyte)Mode;
			}
		}
	}

/////////////////////////////////////////////
	internal void ToggleViewMatch (CMenuItem.SAction Action)
	{
		if (m_MenuDraw.pTrn == null)
			return;
		int CursorX = Action.pCfg.GetInt(0);
		int Match = Action.pCfg.GetInt(1);
		int tmp;

		if (m_MenuDraw.NbTrnRound <= 0)
			return;

		// GetPlayerInRound may update Match through ref, and the value is flipped only when it
		// returns -1.
		tmp = GetPlayerInRound(m_MenuDraw.pTrn, CursorX, m_MenuDraw.FirstRound, ref Match, m_MenuDraw.Scroll);
		if (tmp == -1)
			m_MenuDraw.pTrn.Match[Match].Score[4][2] ^= -1;
	}

/////////////////////////////////////////////
static int GetNextNum (string Str, ref int Offset)
{
	// Skips non-digit characters, parses the digit run starting at Offset, then moves Offset past
	// that run so the next call starts after it. For "6-4 7-6(5)" successive calls return 6, 4, 7,
	// 6 and 5. When no digit remains, it returns 0 with Offset at the string end.
	while (Offset < Str.Length)
	{
		if (Str[Offset] >= '0' && Str[Offset] <= '9')
		{
			int Num = CToo.ParseInt (Str, Offset);
			++Offset;
			while (Offset < Str.Length && Str[Offset] >= '0' && Str[Offset] <= '9')
				++Offset;
			return Num;
		}
		++Offset;
	}

	return 0;
}
	internal void EnterMatchScore (CMenuItem.SAction Action)
	{
		string Str = Action.pCfg.GetString();

		// Parsing happens only while a match and its sets-won array are pending; the input string
		// is cleared either way at the end.
		if (m_pCurrentMatch != null && m_pCurrentSetWon != null)
		{
			int i;
			int o = 0;
			// SwapExportTeam decides which score column takes the first number of each set pair.
			int Man = m_Mi.SwapExportTeam ? 1 : 0;
			int Ext = m_Mi.SwapExportTeam ? 0 : 1;
			sbyte[][] Score = CArray.New<sbyte>(CNbJava.e_NbSetS, 3, true);
			int[] SetWon = new int[2];

			// Column 2 of each set row holds tiebreak points, and every cell starts at -1 so
			// unplayed sets stay -1.
			CArray.Fill2d<sbyte> (Score, -1);


			for (i = 0; i < CNbJava.e_NbSetS && o < Str.Length; ++i)
			{
				Score[i][Man] = (sbyte)GetNextNum(Str, ref o);
				Score[i][Ext] = (sbyte)GetNextNum(Str, ref o);

				// A 7-6 set reads a third number as the loser's tiebreak points, and the winner
				// gets max(loser+2, 7): "(5)" gives 7-5, "(10)" gives 12-10. m_Mi.Tie reflects
				// only the last parsed set.
				if (Mathf.Max(Score[i][Man], Score[i][Ext]) == 7 && Mathf.Min(Score[i][Man], Score[i][Ext]) == 6)
				{
					Score[i][2] = (sbyte)GetNextNum (Str, ref o);

					int w, l;

					if (Score[i][Man] > Score[i][Ext])
					{
						w = Man;
						l = Ext;
					}
					else
					{
						w = Ext;
						l = Man;
					}

					m_Mi.Score[w] = Mathf.Max(Score[i][2]+2, 7);
					m_Mi.Score[l] = Score[i][2];
					m_Mi.Tie = 1;
				}
				else
					m_Mi.Tie = 0;

				// Equal game counts stop parsing without counting a set, for example the 0-0 pair
				// produced when the string runs out.
				if (Score[i][Man] == Score[i][Ext])
					break;

				if (Score[i][Man] > Score[i][Ext])
					++SetWon[Man];
				else
					++SetWon[Ext];
			}


			// The score is accepted only if the whole string was consumed and the sets won differ.
			// SetNum becomes i-1, the last counted set when the loop ends normally.
			if (o == Str.Length && Mathf.Abs(SetWon[0] - SetWon[1]) > 0)
			{
				CArray.CopyFrom (m_pCurrentMatch.Score, Score, 0);
				CArray.CopyFrom (m_pCurrentSetWon, SetWon, 0);
				m_Mi.SetNum = i-1;
				ExportMatchInfo(m_pCurrentMatch);
			}
		}
		Action.pCfg.SetString(string.Empty);
	}

/////////////////////////////////////////////
	internal void GetNbPastChampions (CMenuItem.SAction Action)
	{
		int TournamentNum = Action.pCfg.GetInt(0);
		int DrawType = Action.pCfg.GetInt(1);
		CParam Name = Action.pCfg.GetParam(2);

		int i, NbYear = 0, Ref = 0;

		// The unsigned cast also rejects negative tournament numbers.
		if ((uint)TournamentNum < m_NbTournament)
		{
			STournamentBnk pBnk = GetTourBnk(TournamentNum);
			// Past years are all counted, and the current year is added once the tournament has
			// ended: start week 10 and a longest draw of 2 weeks count from week 12.
			NbYear = m_Global.YearIndex;

			if (pBnk.Week + Mathf.Max(pBnk.NbWeek[0], pBnk.NbWeek[1]) <= m_Global.Week)
				++NbYear;

			Name.SetString(pBnk.Name);

			for (i = 0; i < NbYear; ++i)
			{
				int Year = i + m_Global.StartYear;
				int TrnB = TournamentNum;

				// In a year when this tournament is inactive, another tournament of the same
				// family is used instead; the year is skipped if none exists.
				if (pBnk.IsActive(Year) == false)
				{
					TrnB = GetTournamentInFamily(pBnk.Family, Year, TournamentNum);
					if (TrnB == -1)
						continue;
				}

				STournamentWeek pResult = GetTournamentResult(TrnB, DrawType, false, i, 0);
				if (pResult.NbRound <= 0)
				{
					CAssert.Check(pResult.NbRound > 0);
					continue;
				}
				// Sections are named Champion00, Champion01 and so on by Ref, which counts only
				// written years and is returned as the result.
				string Section = "Champion" + Ref.ToString("D2");
				CTooIni.CSection Sec = CToo.m_Ini.SetSectionDoNotSave(Section, true, true);
				++Ref;

				// The final is the match of the last round, and Winner 0 means Player[0] won.
				// Negative player slots are clamped to 0 for the bank lookup, and their names are
				// replaced by the DrawBye text.
				SMatch pMatch = pResult.Match[pResult.RoundToMatch[pResult.NbRound-1]];
				 bool Swap = pMatch.Winner == 0 ? false : true;
				CPlayerBnk pWinner = GetPlayerBnk(Mathf.Max(0, pMatch.Player[Swap ? 1 : 0]));
				 CPlayerBnk pLoser = GetPlayerBnk(Mathf.Max(0, pMatch.Player[Swap ? 0 : 1]));

				Sec.SetValue("Year", Year, CToo.m_Ini);
				Sec.SetValue("TrnNum", TrnB, CToo.m_Ini);


				if (pMatch.Player[Swap ? 1 : 0] >= 0)
					Sec.SetValue("Winner", pWinner.ShortName, CToo.m_Ini);
				else
					Sec.SetValue("Winner", CMenuSys.GetText("DrawBye", true), CToo.m_Ini);
				if (pMatch.Player[Swap ? 0 : 1] >= 0)
					Sec.SetValue("Loser", pLoser.ShortName, CToo.m_Ini);
				else
					Sec.SetValue("Loser", CMenuSys.GetText("DrawBye", true), CToo.m_Ini);

				Sec.SetValue("WinnerNum", pWinner.TourNum, CToo.m_Ini);
				Sec.SetValue("LoserNum", pLoser.TourNum, CToo.m_Ini);

				if (DrawType == 1)
				{ // Double
					// Partner numbers of -1 are still written, but partner names are written only
					// when a partner exists.
					int WinnerNumP = pResult.GetPartner(pWinner.TourNum);
					int LoserNumP = pResult.GetPartner(pLoser.TourNum);

					Sec.SetValue("WinnerNumP", WinnerNumP, CToo.m_Ini);
					Sec.SetValue("LoserNumP", LoserNumP, CToo.m_Ini);
					if (WinnerNumP != -1)
						Sec.SetValue("WinnerP", GetPlayerBnk(WinnerNumP).ShortName, CToo.m_Ini);
					if (LoserNumP != -1)
						Sec.SetValue("LoserP", GetPlayerBnk(LoserNumP).ShortName, CToo.m_Ini);
				}

				Sec.SetValue("Score", FormatScore(pMatch, true), CToo.m_Ini);
			}
		}
		else
			CAssert.Check((uint)TournamentNum < m_MaxTournament);

		Action.pCfg.SetValue((double)Ref);
	}

/////////////////////////////////////////////
	internal void GetSortedCountry (CMenuItem.SAction Action)
	{
		string Name = Action.pCfg.GetString(0);
		int Idx = Action.pCfg.GetInt(1);

		// The order is built once and cached in m_pSortedCountry: indices sorted
		// case-insensitively by country name with an exchange sort.
		if (m_pSortedCountry == null)
		{
			m_pSortedCountry = new int[m_NbCountry];
			int i;
			for (i = 0; i < m_NbCountry; ++i)
				m_pSortedCountry[i] = i;

			for (i = 0; i < m_NbCountry; ++i)
			{
				for (int j = i+1; j < m_NbCountry; ++j)
				{
					if (string.Compare (m_Country[m_pSortedCountry[i]].pName, m_Country[m_pSortedCountry[j]].pName, true) > 0)
						CToo.Swap (ref m_pSortedCountry[i], ref m_pSortedCountry[j]);
				}
			}
		}

		// Idx is a position in name order. It is clamped and turned into the real country index,
		// which is what CountryIndex receives.
		Idx = m_pSortedCountry[Mathf.Clamp(Idx, 0, m_NbCountry-1)];
		CCountry pC = m_Country[Idx];
		CTooIni.CSection Sec = CToo.m_Ini.FindSection(Name, true, true);

		Sec.SetValue("CountryName", pC.pName, CToo.m_Ini);
		Sec.SetValue("CountryIndex", Idx, CToo.m_Ini);
		Sec.SetValue("CountryCode2L", pC.pCode, CToo.m_Ini);
		Sec.SetValue("CountryCode3L", pC.pCode3L, CToo.m_Ini);
	}

/////////////////////////////////////////////
	internal void GetNbFilteredPlayer (CMenuItem.SAction Action)
	{
		string Filter = Action.pCfg.GetString(0);
		// Compet may reach e_NbCompetS, and that value is mapped to 0 just below.
		int Compet = Mathf.Clamp(Action.pCfg.GetInt(1), 0, CNbJava.e_NbCompetS);
		int Rank = Mathf.Clamp(Action.pCfg.GetInt(2), 0, CNbJava.e_NbRankingS-1);
		ETour Tour = (ETour)Mathf.Clamp(Action.pCfg.GetInt(3), 0, CNbJava.e_NbTourS-1);
		EGetPlayerRankingInfo Mode = (EGetPlayerRankingInfo)Action.pCfg.GetInt(4);
		int Country = Mathf.Clamp(Action.pCfg.GetInt(5), -1, 3);
		int Sort = Mathf.Clamp(Action.pCfg.GetInt(6), 0, 7);

		if (Compet == CNbJava.e_NbCompetS)
			Compet = 0;

		// Trailing whitespace is trimmed and underscores are removed before matching.
		string Search = CToo.RemoveChar(Filter.TrimEnd (), '_');

		// When the search text (ignoring case) and every parameter match the last call, the cached
		// count is reused; for an empty search the count is -1 and no value is written.
		if (Search.Equals(m_PlayerFilterSearch, System.StringComparison.OrdinalIgnoreCase) && (m_pFilteredPlayer != null || Search.Length == 0))
		{ // same search
			if (Compet == m_FilterCompet && Rank == m_FilterRanking && Mode == m_FilterMode && Sort == m_FilterSort && Tour == m_FilterTour && Country == m_FilterCountry)
			{ // same parameter
				if (m_NbFilteredPlayer >= 0)
					Action.pCfg.SetValue(m_NbFilteredPlayer);
				return;
			}
		}
		m_PlayerFilterSearch = Search;
		m_FilterCompet = Compet;
		m_FilterRanking = Rank;
		m_FilterMode = Mode;
		m_FilterSort = Sort;
		m_FilterTour = Tour;
		m_FilterCountry = Country;

		// An empty search stores -1 and returns without setting a value.
		if (m_PlayerFilterSearch.Length == 0)
		{
			m_NbFilteredPlayer = -1;
			return;
		}

		// The buffer is allocated once, sized for the larger of the retired and active player
		// counts.
		if (m_pFilteredPlayer == null)
			m_pFilteredPlayer = new short[Mathf.Max(m_NbRetiredPlayer, m_NbPlayerActive)];

		int Max = Action.pCfg.GetInt(-1);

		// Retired players are sorted separately and read from m_pRetiredPlayer, with the tour
		// forced to pro.
		if (Mode == EGetPlayerRankingInfo.e_GPRI_ShowRetiredPlayer)
		{
			SortRetiredPlayer(Sort, Compet, Country);
			CAssert.Check(Max == m_NbRetiredPlayer);
			Tour = ETour.e_Tour_Pro;
		}
		else
		{
			// SortPlayers returns the sort index actually used to pick the m_SortedPlayer list.
			Sort = SortPlayers(Tour, Sort, Compet, Rank, Country);
			CAssert.Check(Max <= m_NbPlayerActive);
		}

		CRank2Player[] pP = m_SortedPlayer[Sort];

		m_NbFilteredPlayer = 0;
		// Recruit and double-partner modes scan every active player of the tour and skip empty or
		// hidden entries.
		bool LimitNb = Mode == EGetPlayerRankingInfo.e_GPRI_RecruitPlayer || Mode == EGetPlayerRankingInfo.e_GPRI_DoublePartner;
		if (LimitNb)
			Max = Tour == ETour.e_Tour_Junior ? m_NbActiveJunior : m_NbPlayerActive;
		for (int i = 0; i < Max; ++i)
		{
			int Stable;

			if (Mode == EGetPlayerRankingInfo.e_GPRI_ShowRetiredPlayer)
				Stable = m_pRetiredPlayer[i];
			else
			{
				Stable = pP[i].r2p[(int)Tour][Compet][Rank];
				if (LimitNb && (Stable == -1 || GetPlayerTour(Stable).Compet[0].DisplayFlag == false))
					continue;
			}

			int Num = Stable, Num2 = -1;

			// In the doubles ranking (Compet 1, Rank 1) an entry may be a team, so both members
			// are tested.
			if (Compet == 1 && Rank == 1 && Stable != -1 && LimitNb == false && m_TeamRace[(int)Tour][Stable].p0 != -1)
			{
				Num = m_TeamRace[(int)Tour][Stable].p0;
				Num2 = m_TeamRace[(int)Tour][Stable].p1;
			}

			// A member matches if the search text appears in their name, country name or 3-letter
			// code, ignoring case. The list entry is stored once, even if both members match.
			for (int j = 0; j < 2; ++j)
			{
				if (Num >= 0)
				{
					 CPlayerBnk pBnk = GetPlayerBnk(Num);
					if (pBnk.Name.IndexOf(m_PlayerFilterSearch, System.StringComparison.InvariantCultureIgnoreCase) >= 0 ||
						m_Country[(int)pBnk.Country].pName.IndexOf(m_PlayerFilterSearch, System.StringComparison.InvariantCultureIgnoreCase) >= 0 ||
						m_Country[(int)pBnk.Country].pCode3L.IndexOf(m_PlayerFilterSearch, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
					{
						m_pFilteredPlayer[m_NbFilteredPlayer++] = (short)Stable;
						break;
					}
				}
				Num = Num2;
			}
		}

		Action.pCfg.SetValue(m_NbFilteredPlayer);
	}

/////////////////////////////////////////////
	internal bool PartnerHasBetterRanking (ETour Tour, int Num, bool NextWeek, bool NoHumanPartner = false)
	{
		 SPlayerTour pP0 = GetPlayerTour(Num);
		// NextWeek picks the Partner slot used throughout the method; with no partner it returns
		// false.
		if (pP0.Partner[NextWeek ? 1 : 0] == -1)
			return false;
 SPlayerTour pP1 = GetPlayerTour(pP0.Partner[NextWeek ? 1 : 0]);

		// One-sided links are repaired first. A partner with no link is linked back. If Num is
		// human, a non-human player taking the partner is dropped. If the partner is human and Num
		// is not, Num's own link is cleared and false is returned.
		CAssert.Check(pP1.Partner[NextWeek ? 1 : 0] == Num);
		if (pP1.Partner[NextWeek ? 1 : 0] != Num)
		{
			if (pP1.Partner[NextWeek ? 1 : 0] == -1)
				pP1.Partner[NextWeek ? 1 : 0] = (short)Num;
			else if (IsHuman(Num))
			{
				SPlayerTour pP2 = GetPlayerTour(pP1.Partner[NextWeek ? 1 : 0]);
				if (pP2.Human == false)
				{
					pP2.Partner[NextWeek ? 1 : 0] = -1;
					pP1.Partner[NextWeek ? 1 : 0] = (short)Num;
				}
			}
			else if (pP1.Human)
			{
				pP0.Partner[NextWeek ? 1 : 0] = -1;
				return false;
			}
		}

		if (NoHumanPartner)
		{ // NoHumanPartner
			// With NoHumanPartner, a human partner of a non-human player ranks better. If only one
			// of the two is off, the player who is still on ranks better. If both are off, the
			// lower player number ranks better.
			if (IsHuman(pP0.Partner[NextWeek ? 1 : 0]) && IsHuman(Num) == false)
				return true;


			bool p1Off = OffTime(pP1.TourNum);
			bool p0Off = OffTime(pP0.TourNum);
			if (p1Off && !p0Off)
				return false;
			if (p0Off && !p1Off)
				return true;
			if (p0Off && p1Off)
				return pP0.Partner[NextWeek ? 1 : 0] < Num;
		}

		// Lower doubles ranking index is better, so true means the partner is ranked above Num.
		int Pos = pP0.Compet[1].Rank[(int)Tour][0].Index;
		int Pos1 = pP1.Compet[1].Rank[(int)Tour][0].Index;

		if (Pos1 == Pos)
		{
			 CPlayerBnk pBnk = GetPlayerBnk(pP0.TourNum);
			 CPlayerBnk pBnk1 = GetPlayerBnk(pP1.TourNum);

			// On tied indices a junior is considered outranked by a non-junior partner, so this
			// returns true when Num is the junior.
			if (pBnk.Junior != pBnk1.Junior)
				return pBnk.Junior;

			CAssert.Check(Pos1 != Pos);

			// never happen
				return pP0.Partner[NextWeek ? 1 : 0] < Num;
		}

		return Pos1 < Pos;
	}

/////////////////////////////////////////////
	internal int GetScoreDoubleTeam (int Num0, int Num1, int Ranking = 1)
	{
		 CPlayerBnk pPlayer = GetPlayerBnk(Num0);
		int i;
		// Ranking 0 scans a whole year of career weeks, and any other value scans only the weeks
		// before the current one.
		int Rnk = Ranking == 0 ? CNbJava.e_NbWeekOfYear : m_Global.Week-1;
		int Score = 0;

		for (i = 0; i < Rnk; ++i)
		{
			 SCareer pCareer = pPlayer.Career[CNbJava.e_Compet_Double][i];

			if (pCareer.TournamentBnk == -1)
				continue;

			if (pCareer.Partner != Num1)
				continue;

			// Points come from doubles career weeks played with Num1, read for the tour of that
			// tournament's category.
			SCategory Cat = m_Category[m_TourBnk[pCareer.TournamentBnk].Category];
			Score += pCareer.Points[(int)Cat.Tour][Ranking] + pCareer.Points[(int) Cat.Tour][Ranking];
		}

		return Score;
	}

/////////////////////////////////////////////
	internal int GetPartner (int Num, int TrnB)
	{
		 SPlayerTour pP = GetPlayerTour(Num);
		 CPlayerBnk pBnk = GetPlayerBnk(Num);
		// Tournament numbers at or above m_MaxTournament are Davis events, which use Partner slot
		// 0; other events use slot 1.
		bool Davis = TrnB >= m_MaxTournament;
		ETour Tour = pBnk.Junior ? ETour.e_Tour_Junior : ETour.e_Tour_Pro;

		CAssert.Check(pP.YearOff == false);

		int Ptn = pP.Partner[Davis ? 0 : 1];
		if (Ptn != -1)
		{
			 SPlayerTour pPartner = GetPlayerTour(Ptn);

			// For a Davis event, if the partner is linked back only in slot 0 and not slot 1, both
			// slot-0 links are cleared and a new search follows.
			if (Davis && pPartner.Partner[1] != Num && pPartner.Partner[0] == Num)
			{
				pP.Partner[0] = pPartner.Partner[0] = -1;
			}
			else
			{
				 CPlayerBnk pBnk1 = GetPlayerBnk(Ptn);
				bool PlayerToRecruit = false;
				if (pBnk.Junior == pBnk1.Junior)
				{
					CAssert.Check(pPartner.Partner[Davis ? 0 : 1] == Num);
					CAssert.Check(m_pNextIn[1][Ptn] == -1 || m_pNextIn[1][Ptn] >= m_MaxTournament || m_Category[m_TourBnk[m_pNextIn[1][Ptn]].Category].TypeNum == ECatType.e_Olympics);

					// An available non-Davis favourite partner, while the current partner is a
					// non-human, marks the current team for replacement.
					if (pBnk.FavoritePartner != -1 && Davis == false && pBnk.FavoritePartner != Ptn && IsHuman(Ptn) == false && OffTime(pBnk.FavoritePartner, false, false) == false)
					{
						PlayerToRecruit = true;
					}

					// The current partner is kept only if not retiring, not off, not already on a
					// doubles roster and schedule-compatible. Even then it is kept only on a
					// random roll below the team's double score plus 50.
					if ((pPartner.LastYear && m_Global.RetiringTime) == false)
					{
						if (OffTime(pPartner.TourNum, false, false) == false && m_pNextIn[1][Ptn] == -1 && PlayerToRecruit == false)
						{
							CAssert.Check(PartnerHasBetterRanking(Tour, Num, !Davis, true) == false);
							if (CompatibleScheduleForDouble(Ptn, TrnB) != ECompatibleSchedule.e_No)
							{
								if (TemRandom(100) < GetScoreDoubleTeam(Ptn, pPartner.Partner[Davis ? 0 : 1]) + 50)
								{
									m_pNextIn[1][Ptn] = TrnB;
									return Ptn;
								}
							}
						}
					}
				}

				CAssert.Check(Davis == false || (pP.Partner[0] == pP.Partner[1]));
				CAssert.Check(Davis == false || (pPartner.Partner[0] == pPartner.Partner[1]));
				// A team that is not kept is broken in every slot from the event's slot up to 1.
				for (int i = Davis ? 0 : 1; i < 2; ++i)
				{
					pP.Partner[i] = pPartner.Partner[i] = -1;
				}
			}
		}

		// Young and Old come from the singles ranking index, and candidates at the opposite end
		// are rejected later; juniors skip this check.
		bool Young = pP.Compet[0].Rank[(int)Tour][0].Index > es_ATP_FallingAge;
		bool Old = pP.Compet[0].Rank[(int)Tour][0].Index < 15;

		if (pBnk.Junior)
			Young = Old = false;

		int Ranking = pP.Compet[1].Rank[(int)Tour][0].Index;
		float Dbl = pBnk.GetSingleDouble(-2);
		bool fst = true;
		int nPla = GetNbActivePlayer(Tour);
		// The search depth is min(1.2·Ranking+100, (Ranking+nPla−50)/2). Ranking 100 with 500
		// active players gives min(220, 275) = 220, and Davis events cap it at nPla/2.
		int Max = (int)Mathf.Min(Ranking * 1.2f + 100, (Ranking+nPla-50)*0.5f);
		if (Davis)
			Max = Mathf.Min(Max, nPla/2);
		for (int i = Ranking+1; i < nPla; ++i)
		{
			// Candidates are taken in doubles ranking order, starting just below the player.
			int r = m_SortedPlayer[0][i].r2p[(int)Tour][1][0];

			if (fst)
			{
				fst = false;
				// On the first pass the favourite partner is tried if ranked at or below the
				// player and not off. --i makes the next pass examine the normal candidate for
				// this position.
				if (pBnk.FavoritePartner != -1 && GetPlayerTour(pBnk.FavoritePartner).Compet[1].Rank[(int)Tour][0].Index >= Ranking && OffTime(pBnk.FavoritePartner, false, false) == false)
				{
					r = pBnk.FavoritePartner;
					--i;
				}
			}

			 SPlayerTour pP1 = GetPlayerTour(r);

			 CPlayerBnk pBnk1 = GetPlayerBnk(r);

			if (pBnk.Junior ^ pBnk1.Junior)
				continue;

			if (pP1.Human)
				continue;

			if (Young || Old)
			{
				int Rank = pP1.Compet[0].Rank[(int)Tour][0].Index;
				if (Young && Rank < 15 || Old && Rank > es_ATP_FallingAge)
					continue;
			}

			float mPtnDbl = pBnk1.GetSingleDouble(-2);
			// Candidates are rejected when either single/double balance value is negative and the
			// gap is at least es_Coach_MaxLuckBonus, unless they are the favourite. They are also
			// rejected when the candidate is at or below -1 while the player is above it.
			if (Mathf.Min(Dbl, mPtnDbl) < 0 && Mathf.Abs(Dbl - mPtnDbl) >= es_Coach_MaxLuckBonus && r != pBnk.FavoritePartner)
				continue;
			if (mPtnDbl <= -1 && Dbl > -1)
				continue;

			int Ranking1 = pP1.Compet[1].Rank[(int)Tour][0].Index;
			CAssert.Check(Ranking1 >= Ranking);
			// On an equal ranking index, only higher player numbers qualify, so two tied players
			// do not both pick each other.
			if (OffTime(pP1.TourNum, false, false) == false && (Ranking1 != Ranking || r > Num) && (pP1.LastYear == false || m_Global.RetiringTime == false) && m_pNextIn[1][r]==-1)
			{
				ECompatibleSchedule Com;
				int j = Davis ? 0 : 1;
				// A candidate is skipped when its current partner ranks better (unless it is the
				// favourite and that partner is non-human). It is also skipped when a random roll
				// exceeds a threshold, which falls as the existing team's double score rises.
				// Partners with incompatible schedules are ignored.
				for (; j < 2; ++j)
				{
					if (pP1.Partner[j] != -1)
					{
						if (PartnerHasBetterRanking(Tour, r, j == 0 ? false : true, true) && (r != pBnk.FavoritePartner || IsHuman(pP1.Partner[j])))
							break;
						if (pP1.Partner[j] == -1)
							continue;
						Com = CompatibleScheduleForDouble(pP1.Partner[j], m_pNextIn[0][r]);
						if (Com == ECompatibleSchedule.e_No)
							continue;
						if (TemRandom(100) > 2+500*(3-(int)Com)/(GetScoreDoubleTeam(r, pP1.Partner[j], 1)+10))
							break;
					}
				}

				if (j < 2)
					continue;

				Com = CompatibleScheduleForDouble(r, TrnB);
				if (Com == ECompatibleSchedule.e_No)
					continue;
				// Com is overwritten with e_SuperFree, so the scoring below always uses that
				// value.
				Com = ECompatibleSchedule.e_SuperFree;

				CAssert.Check(pP1 != pP);
				// Score grows with the rank gap: Ranking 10 and i 30 give 29/39.5 ≈ 0.73, which
				// becomes 0.27 after 1−Score, or 0.45 when the players share a country (0.73·0.75
				// first).
				float Score = Mathf.Clamp((Ranking + 19.0f) / ((i+Ranking)*0.5f + 19.5f), 0.01f, 0.99f);
				if (pBnk.Country == pBnk1.Country)
					Score *= 0.75f;
				Score = 1 - Score;
				if (Com == ECompatibleSchedule.e_Free)
					Score = Score * 0.5f;
				// The candidate is accepted on any of these: the history-based roll, reaching Max,
				// the style-adjusted Score roll, or being the favourite.
				if (TemRandom(100) > 2+2000*(3-(int)Com)/(GetScoreDoubleTeam(Num, r, 1)+10) || i >= Max || TemRandom(100) <= Score * 100 * m_AdjustDouble[(int)pBnk1.Style] || r == pBnk.FavoritePartner )
				{
					// Existing links of both players are cleared in the affected slots before the
					// new pair is linked in slot 1, and also slot 0 for Davis events.
					for (j = Davis ? 0 : 1; j < 2; ++j)
					{
						// break former team
						if (pP1.Partner[j] != -1)
						{
							 SPlayerTour p1 = GetPlayerTour(pP1.Partner[j]);
							CAssert.Check(p1.Partner[j] == r);
							p1.Partner[j] = -1;
							pP1.Partner[j] = -1;
						}

						// break new team
						if (pP.Partner[j] != -1)
						{
							CAssert.Check(j != 0);
							 SPlayerTour pn = GetPlayerTour(pP.Partner[j]);
							CAssert.Check(pn.Partner[j] == Num);
							pn.Partner[j] = -1;
							pP.Partner[j] = -1;
						}
					}

					pP.Partner[1] = (short)r;
					pP1.Partner[1] = (short)Num;

					if (Davis)
					{ // no singles tournament this week
						pP.Partner[0] = (short)r;
						pP1.Partner[0] = (short)Num;
					}

					m_pNextIn[1][r] = TrnB; // add to double roster
					return r;
				}
			}
		}


		// -1 means no candidate was accepted within the ranking list.
		return -1;
	}

/////////////////////////////////////////////
	internal bool StillPlayingOnWeek (int NumP, int Week)
	{
		 SPlayerTour pP = GetPlayerTour(NumP);
		// The singles slot is used when the player is in a tournament this week, otherwise the
		// doubles slot; with neither, the result is false.
		int i = pP.Compet[0].TrnInWeek == -1 ? 1 : 0;

		if (pP.Compet[i].TrnInWeek == -1)
			return false;

		STournamentWeek pTrnResult = m_TournamentOfWeek[pP.Compet[i].TrnInWeek][i];
		CAssert.Check(pP.TournamentBnk != -1);
		CAssert.Check(pP.TournamentBnk == pTrnResult.BnkNum);

		 STournamentBnk pBnk = GetTourBnk(pP.TournamentBnk);
		// The end week counts only NbWeek[0], so the result is true while the tournament runs past
		// the given week.
		int EndWeek = pBnk.Week + pBnk.NbWeek[0];


		return EndWeek > Week;
	}

/////////////////////////////////////////////
	internal ECompatibleSchedule CompatibleScheduleForDouble (int Partner, int TrnB)
	{
		// Possible results are e_No, e_Free and e_SuperFree. A regular event is e_SuperFree when
		// it matches the partner's next singles event, e_Free when none is planned, and e_No if
		// the partner is already on a doubles roster or still playing next week.
		if (TrnB == -1)
			return ECompatibleSchedule.e_SuperFree;

		SPlayerTour pP = GetPlayerTour(Partner);

		if (TrnB < m_MaxTournament)
		{
			if (m_pNextIn[1][Partner] != -1)
				return ECompatibleSchedule.e_No;
			if (m_pNextIn[0][Partner] % m_MaxTournament == TrnB)
				return ECompatibleSchedule.e_SuperFree;
			if (StillPlayingOnWeek(Partner, m_Global.Week + 1))
				return ECompatibleSchedule.e_No;
			if (m_pNextIn[0][Partner] == -1)
				return ECompatibleSchedule.e_Free;
		}
		else if (m_pNextIn[0][Partner] % m_MaxTournament == TrnB - m_MaxTournament || m_pNextIn[0][Partner] == -1)
		{ // davis team event
			if (pP.TournamentBnk == -1 || pP.TournamentBnk == TrnB - m_MaxTournament)
			{	
				if (m_pNextIn[0][Partner] == -1)
					return ECompatibleSchedule.e_Free;
				return ECompatibleSchedule.e_SuperFree;
			}
		}
		return ECompatibleSchedule.e_No;
	}

/////////////////////////////////////////////
	internal void SetPartner (int p0, int p1, int Week = 0, bool ForDavis = false, bool Recurs = false)
	{
		SPlayerTour pP0 = GetPlayerTour(p0);

		// The old partner's back-link is cleared first. With ForDavis, an old partner not in a
		// tournament this week but attached to a non-Davis tournament also loses that tournament.
		if (pP0.Partner[Week] != p1)
		{
			if (pP0.Partner[Week] != -1)
			{
				SPlayerTour pOldP1 = GetPlayerTour(pP0.Partner[Week]);

				if (ForDavis && pOldP1.Compet[0].TrnInWeek == -1 && pOldP1.TournamentBnk != -1 && m_Category[m_TourBnk[pOldP1.TournamentBnk].Category].TypeNum != ECatType.e_Davis)
					pOldP1.TournamentBnk = -1;

				pOldP1.Partner[Week] = -1;
			}
			pP0.Partner[Week] = (short)p1;
		}

		// One recursive call sets the reverse link, and Recurs stops further calls; p1 = -1 only
		// unlinks p0.
		if (Recurs == false && p1 != -1)
		{
			SetPartner(p1, p0, Week, ForDavis, true);
		}
	}

/////////////////////////////////////////////
	internal void SetDavisDoublePartner (int TrnInWeek)
	{
		STournamentWeek pTrnR = m_TournamentOfWeek[TrnInWeek][1];

		// A qualifying draw uses the second Davis cup entry.
		SDavisCup pWeek = m_Davis[pTrnR.Qualif ? 1 : 0];

		for (int d = 0; d < pTrnR.NbMatch; ++d)
		{
			int DavisMatch = pWeek.TrnToDavisMatch[1][d];
			SDavisCup.STeam pTD0 = pWeek.Team[pWeek.Match[DavisMatch].Player[0]];
			SDavisCup.STeam pTD1 = pWeek.Team[pWeek.Match[DavisMatch].Player[1]];
			CAssert.Check(pTrnR.Match[d].Player[0] == pTD0.Player[2]);
			CAssert.Check(pTrnR.Match[d].Player[1] == pTD1.Player[2]);
			// Team player slots 2 and 3 are paired in Partner slot 0 with ForDavis set, for each
			// doubles match of the week.
			if (pTD0.Player[2] != -1)
				SetPartner(pTD0.Player[2], pTD0.Player[3], 0, true);
			if (pTD1.Player[2] != -1)
				SetPartner(pTD1.Player[2], pTD1.Player[3], 0, true);
		}
	}
}
