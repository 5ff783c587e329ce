/*
 * Fills INI sections and menu parameters with ranking, career and coach-goal data for the tour
 * menus. Each action entry point reads its arguments from Action.pCfg by index and clamps most of
 * them. It writes results either into a named CTooIni section or back into CParam outputs. The
 * action form of GetPlayerRankInfo either lists a human's sparring partners or passes the row to
 * the overload. The overload orders m_SortedPlayer through SortPlayers or SortRetiredPlayer, turns
 * a row into a player number, and writes entries for that player and, where one exists, a partner.
 * SortPlayers records each finished sort in m_LastWeekSorted, so repeated calls reuse the same
 * order until that marker is reset.
 */
using System;
using UnityEngine;

internal partial class CWorldTour
{
	/// <summary>
	/// Parameters by index: 0 row, 1 competition c, 2 rank slot r, 3 tour, 4 section name, 5 mode,
	/// 6 number of sparring partner rows, 7 human index, 8 head-to-head cache, 9 sort. Indices 5 to
	/// 9 fall back to defaults when m_NbParam shows they were not supplied.
	/// </summary>
	internal void GetPlayerRankInfo(CMenuItem.SAction Action)
	{
		int NbParam = Action.pCfg.GetInt(0);
		int c = Mathf.Clamp(Action.pCfg.GetInt(1), 0, 1);
		int r = Mathf.Clamp(Action.pCfg.GetInt(2), 0, 1);
		int nb_Human = (Action.pCfg.m_NbParam <= 6) ? 0 : Action.pCfg.GetInt(6);
		int cacheH2H = (Action.pCfg.m_NbParam <= 8) ? -1 : Mathf.Clamp(Action.pCfg.GetInt(8), -1, 3);
		int sort = (Action.pCfg.m_NbParam <= 9) ? 0 : Mathf.Clamp(Action.pCfg.GetInt(9), 0, 7);
		string p_SectName = Action.pCfg.GetString(4);
		ETour pr_Tour = (ETour)((sbyte)Mathf.Clamp(Action.pCfg.GetInt(3), 0, 1));
		CWorldTour.EGetPlayerRankingInfo mode = (Action.pCfg.m_NbParam <= 5) ? CWorldTour.EGetPlayerRankingInfo.e_GPRI_ShowRanking : ((CWorldTour.EGetPlayerRankingInfo)Action.pCfg.GetInt(5));
		CTooIni.CSection section = CToo.m_Ini.FindSection(p_SectName, true, true);
		// CurrentPartner mode never lists sparring partners, so every row goes to the overload.
		if (mode == CWorldTour.EGetPlayerRankingInfo.e_GPRI_CurrentPartner)
		{
			nb_Human = 0;
		}
		// Rows below nb_Human are sparring partners and later rows are shifted down by nb_Human.
		// Example: with nb_Human 3, row 1 is a partner and row 5 becomes overload row 2.
		if (NbParam < nb_Human)
		{
			CAssert.Check(Action.pCfg.m_NbParam > 7, string.Empty);
			int HumanNum = Action.pCfg.GetInt(7);
			CAssert.Check(HumanNum < this.m_NbPlayerHuman, string.Empty);
			// The assertion is backed by this return, so an out-of-range human index leaves the
			// section unwritten.
			if (HumanNum >= this.m_NbPlayerHuman)
			{
				return;
			}
			SPlayerTour humanTour = this.GetHumanTour(HumanNum, -1);
			CCoach.SHumanExtra humanExtra = this.GetHumanExtra(humanTour);
			CCoach coach = this.m_Coach[(int)humanTour.CoachNum];
			// Scans all 31 coach team slots for trainers at the same tournament as the human whose
			// major or minor skill is sparring partner. Each qualifying trainer that is not
			// selected decrements NbParam, so the row counts down to the trainer it names.
			for (int i = 0; i < 31; i++)
			{
				CCoach.STeam team = coach.m_Team[i];
				if (team.Num != -1 && team.AtTournament == humanExtra.AtTournament)
				{
					STrainer sTrainer = this.m_Trainer[(int)team.Num];
					if (sTrainer.MajorSkill == ETrainerSkill.e_TS_SparringPartner || sTrainer.MinorSkill == ETrainerSkill.e_TS_SparringPartner)
					{
						if (NbParam == 0 || team.Num == -(NbParam + 2))
						{
							// SkillLevel slot 0 holds the major skill level and slot 1 the minor.
							int SkillIndex = (sTrainer.MajorSkill == ETrainerSkill.e_TS_SparringPartner) ? 0 : 1;
							section.SetValue("SparringPartner", true, CToo.m_Ini);
							// Example: team.Num 5 is written as -(5+2)+40000 = 39993.
							section.SetValue("Num", (double)(-(team.Num + 2) + 40000), CToo.m_Ini);
							section.SetValue("Rank", (double)sTrainer.SkillLevel[SkillIndex], CToo.m_Ini);
							section.SetValue(CWorldTour.m_RankInfoEntry[0][0], sTrainer.Name, CToo.m_Ini);
							// Entries 5 and 6 get -1 and 0, the same values the overload writes
							// for a player who is not human.
							section.SetValue(CWorldTour.m_RankInfoEntry[0][5], -1.0, CToo.m_Ini);
							section.SetValue(CWorldTour.m_RankInfoEntry[0][6], 0.0, CToo.m_Ini);
							// Only the first match is written; when nothing matches, the section
							// keeps whatever it held before.
							break;
						}
						if (NbParam > 0)
						{
							NbParam--;
						}
					}
				}
			}
		}
		else
		{
			this.GetPlayerRankInfo(pr_Tour, NbParam - nb_Human, c, r, section, -1, mode, sort, cacheH2H);
		}
	}

	/// <summary>
	/// Parameters: 1 player, 2 calendar year, 3 to 5 outputs for previous rank, year rank and
	/// bonus, 6 junior flag. The overload writes Date[4] as TurnedPro and Date[4]+Date[5] as
	/// Retired, so the calendar year becomes a career year index. Example: Date[4] 2010 and year
	/// 2013 give index 3, which is valid while 3 &lt; Date[5].
	/// </summary>
	internal void GetRankPerYear(CMenuItem.SAction Action)
	{
		int PlayerNum = Mathf.Clamp(Action.pCfg.GetInt(1), 0, this.m_NbPlayerTotal - 1);
		int year = Action.pCfg.GetInt(2);
		CParam PrevRankParam = Action.pCfg.GetParam(3);
		CParam YearRankParam = Action.pCfg.GetParam(4);
		CParam BonusParam = Action.pCfg.GetParam(5);
		bool junior = Action.pCfg.GetBool(6);
		CPlayerBnk playerBnk = this.GetPlayerBnk(PlayerNum);
		year -= (int)playerBnk.Date[4];
		int PrevRank;
		int YearRank;
		float RankBonus;
		if (year < (int)playerBnk.Date[5])
		{
			// Junior is overridden so GetYearRanking reads the requested tour, and it is restored
			// after the reads. Any exit added between these points would leave the bank's flag
			// changed.
			bool SavedJunior = playerBnk.Junior;
			playerBnk.Junior = junior;
			// The first pro year has no previous year to read, so it uses StartRank, and the value
			// 30000 is replaced by 1000.
			if (year == 0 && !junior)
			{
				PrevRank = ((playerBnk.StartRank != 30000) ? ((int)playerBnk.StartRank) : 1000);
			}
			else
			{
				PrevRank = (int)playerBnk.GetYearRanking(year - 1, false, true);
			}
			// A junior previous rank of 30000 is shown as 1500.
			if (junior && PrevRank == 30000)
			{
				PrevRank = 1500;
			}
			// The integer part is the rank and the fraction times 100 is the bonus. Example: 12.35
			// gives YearRank 12 and a bonus of about 35.
			float RankWithBonus = playerBnk.GetYearRanking(year, true, true);
			YearRank = Mathf.FloorToInt(RankWithBonus);
			RankBonus = (RankWithBonus - (float)YearRank) * 100f;
			playerBnk.Junior = SavedJunior;
		}
		else
		{
			// Years at or beyond the career length report -1 for both ranks and no bonus.
			PrevRank = (YearRank = -1);
			RankBonus = 0f;
		}
		PrevRankParam.SetValue((float)PrevRank);
		YearRankParam.SetValue((float)YearRank);
		BonusParam.SetValue(RankBonus);
	}

	/// <summary>
	/// Parameters: 0 section, 1 human index clamped to the human count, 2 whether the season is
	/// active, 3 tour, which is used unclamped as an array index.
	/// </summary>
	internal void GetSeasonEndInfo(CMenuItem.SAction Action)
	{
		string p_SectName = Action.pCfg.GetString(0);
		int HumanIndex = Mathf.Clamp(Action.pCfg.GetInt(1), 0, this.m_NbPlayerHuman - 1);
		bool p_CurrentActive = Action.pCfg.GetBool(2);
		ETour pr_Tour = (ETour)((sbyte)Action.pCfg.GetInt(3));
		SPlayerTour humanTour = this.GetHumanTour(HumanIndex, -1);
		CCoach.SHumanExtra humanExtra = this.GetHumanExtra(humanTour);
		CPlayerBnk playerBnk = this.GetPlayerBnk((int)humanTour.TourNum);
		CTooIni.CSection pSection = CToo.m_Ini.FindSection(p_SectName, true, false);
		// SeasonStrength is split the same way as the year ranking. Example: 7.4 gives Rank 7 and
		// Bonus about 40.
		int SeasonRank = Mathf.FloorToInt(humanExtra.SeasonStrength);
		pSection.SetValue("Name", playerBnk.Name, CToo.m_Ini);
		pSection.SetValue("Rank", (double)SeasonRank, CToo.m_Ini);
		pSection.SetValue("Bonus", (double)((humanExtra.SeasonStrength - (float)SeasonRank) * 100f), CToo.m_Ini);
		float num2;
		int NextRank;
		// The projected next-season rank is computed only for an active season; otherwise NextRank
		// is -1 and NextBonus is 0.
		if (p_CurrentActive)
		{
			num2 = playerBnk.GetNewSeasonRanking(humanExtra.RankPerYearDeltaForSeasons);
			NextRank = Mathf.FloorToInt(num2);
			num2 -= (float)NextRank;
		}
		else
		{
			num2 = 0f;
			NextRank = -1;
		}
		pSection.SetValue("NextRank", (double)NextRank, CToo.m_Ini);
		pSection.SetValue("NextBonus", (double)(num2 * 100f), CToo.m_Ini);
		// Competition 0 feeds RankS and competition 1 feeds RankD, each from rank slot 0 of the
		// given tour.
		pSection.SetValue("RankS", (double)((int)humanTour.Compet[0].Rank[(int)((sbyte)pr_Tour)][0].Pos), CToo.m_Ini);
		pSection.SetValue("RankD", (double)((int)humanTour.Compet[1].Rank[(int)((sbyte)pr_Tour)][0].Pos), CToo.m_Ini);
	}

	/// <summary>
	/// Orders the first GetNbActivePlayer entries of m_SortedPlayer[Sort] for one tour, c and r in
	/// place. It returns the table index the caller must read, which is 0 whenever no sort applies.
	/// </summary>
	internal int SortPlayers(ETour Tour, int Sort, int c, int r, int CacheH2H = -1)
	{
		// Sort 0, the team race (c 1 and r 1), and head-to-head sorts with no cache all fall back
		// to table 0.
		if (Sort == 0 || (c == 1 && r == 1) || ((Sort == 3 || Sort == 4) && CacheH2H == -1))
		{
			return 0;
		}
		// A head-to-head order depends on whose cache is loaded, so the marker stores that player
		// and the list is re-sorted when it changes. Other sorts store 1 and are reused while the
		// marker is not -1.
		if (Sort == 3 || Sort == 4)
		{
			CAssert.Check(CacheH2H != -1, string.Empty);
			if (this.m_HeadToHeadCacheInfo[CacheH2H].Player == this.m_LastWeekSorted[Sort - 1, (int)((sbyte)Tour), c, r])
			{
				return Sort;
			}
		}
		else if (this.m_LastWeekSorted[Sort - 1, (int)((sbyte)Tour), c, r] != -1)
		{
			return Sort;
		}
		int nbActivePlayer = this.GetNbActivePlayer(Tour);
		CWorldTour.CRank2Player[] Sorted = this.m_SortedPlayer[Sort];
		// Swap sort: each i is compared with every later j and they are swapped when Diff > 0.
		// Positive Diff means j belongs before i. Sorted[i] is re-read on each inner step because
		// a swap can replace it. The cost grows with the square of the active count.
		for (int i = 0; i < nbActivePlayer; i++)
		{
			for (int j = i + 1; j < nbActivePlayer; j++)
			{
				SPlayerTour playerTour = this.GetPlayerTour(Sorted[i].r2p[(int)((sbyte)Tour)][c][r]);
				CPlayerBnk playerBnk = this.GetPlayerBnk(Sorted[i].r2p[(int)((sbyte)Tour)][c][r]);
				SPlayerTour playerTour2 = this.GetPlayerTour(Sorted[j].r2p[(int)((sbyte)Tour)][c][r]);
				CPlayerBnk playerBnk2 = this.GetPlayerBnk(Sorted[j].r2p[(int)((sbyte)Tour)][c][r]);
				CWorldTour.SRank rank = playerTour.Compet[c].Rank[(int)((sbyte)Tour)][r];
				CWorldTour.SRank rank2 = playerTour2.Compet[c].Rank[(int)((sbyte)Tour)][r];
				int Diff = 0;
				switch ((CWorldTour.ERankingSort)Sort)
				{
				case CWorldTour.ERankingSort.e_RS_Name:
					// Case-insensitive comparison, so Name order ignores letter case.
					Diff = string.Compare(playerBnk.Name, playerBnk2.Name, true);
					break;
				case CWorldTour.ERankingSort.e_RS_Country:
					Diff = string.Compare(this.m_Country[(int)playerBnk.Country].pName, this.m_Country[(int)playerBnk2.Country].pName);
					break;
				case CWorldTour.ERankingSort.e_RS_HeadToHead:
				case CWorldTour.ERankingSort.e_RS_HeadToHeadLoss:
				{
					CWorldTour.SHeadToHead sHeadToHead = this.m_pHeadToHeadCache[CacheH2H][(int)playerTour.TourNum];
					CWorldTour.SHeadToHead sHeadToHead2 = this.m_pHeadToHeadCache[CacheH2H][(int)playerTour2.TourNum];
					// Sort 3 puts more wins first and sort 4 more losses first. On a tie, players
					// with any head-to-head match come before those with none. Then sort 3 puts
					// fewer losses first and sort 4 fewer wins first.
					Diff = ((Sort != 3) ? (sHeadToHead2.Loss - sHeadToHead.Loss) : (sHeadToHead2.Win - sHeadToHead.Win));
					if (Diff == 0)
					{
						int NbH2HMatch = sHeadToHead.Win + sHeadToHead.Loss;
						int NbH2HMatch2 = sHeadToHead2.Win + sHeadToHead2.Loss;
						Diff = ((NbH2HMatch2 == 0) ? 0 : 1) - ((NbH2HMatch == 0) ? 0 : 1);
						if (Diff == 0)
						{
							Diff = ((Sort != 3) ? (sHeadToHead.Win - sHeadToHead2.Win) : (sHeadToHead.Loss - sHeadToHead2.Loss));
						}
					}
					break;
				}
				case CWorldTour.ERankingSort.e_RS_Age:
					// Age2 minus age1 moves older players ahead.
					Diff = playerBnk2.GetCurrentAge(true) - playerBnk.GetCurrentAge(true);
					break;
				case CWorldTour.ERankingSort.e_RS_Move:
					// Larger DeltaPos comes first.
					Diff = rank2.DeltaPos - rank.DeltaPos;
					break;
				case CWorldTour.ERankingSort.e_RS_Tournament:
					// More played tournaments come first.
					Diff = rank2.NbPlayedTournament - rank.NbPlayedTournament;
					break;
				}
				// Ties fall back to ascending rank Index, then case-insensitive name, except that
				// sort 1 skips the name step.
				if (Diff == 0)
				{
					Diff = rank.Index - rank2.Index;
					if (Diff == 0 && Diff == 0 && Sort != 1)
					{
						Diff = string.Compare(playerBnk.Name, playerBnk2.Name, true);
					}
				}
				if (Diff > 0)
				{
					CToo.Swap<int>(ref Sorted[i].r2p[(int)((sbyte)Tour)][c][r], ref Sorted[j].r2p[(int)((sbyte)Tour)][c][r]);
				}
			}
		}
		if (Sort == 3 || Sort == 4)
		{
			this.m_LastWeekSorted[Sort - 1, (int)((sbyte)Tour), c, r] = this.m_HeadToHeadCacheInfo[CacheH2H].Player;
		}
		else
		{
			this.m_LastWeekSorted[Sort - 1, (int)((sbyte)Tour), c, r] = 1;
		}
		return Sort;
	}

	/// <summary>
	/// Resolves row n into a player number according to Mode and writes rank, points, head-to-head,
	/// age and the m_RankInfoEntry rows. num keeps the row so an unresolved player can still show a
	/// rank.
	/// </summary>
	internal void GetPlayerRankInfo(ETour Tour, int n, int c, int r, CTooIni.CSection pSection, int Partner = -1, CWorldTour.EGetPlayerRankingInfo Mode = CWorldTour.EGetPlayerRankingInfo.e_GPRI_ShowRanking, int Sort = 0, int CacheH2H = -1)
	{
		int num = n;
		ETour pr_Tour = Tour;
		// TrainPartner is handled as DoublePartner, and both look players up on the pro tour.
		// pr_Tour keeps the requested tour for the rank read further down.
		if (Mode == CWorldTour.EGetPlayerRankingInfo.e_GPRI_TrainPartner)
		{
			Mode = CWorldTour.EGetPlayerRankingInfo.e_GPRI_DoublePartner;
			Tour = ETour.e_Tour_Pro;
		}
		else if (Mode == CWorldTour.EGetPlayerRankingInfo.e_GPRI_DoublePartner)
		{
			Tour = ETour.e_Tour_Pro;
		}
		// Retired players are always listed on the pro tour with rank slot 0 and use their own
		// sort.
		if (Mode == CWorldTour.EGetPlayerRankingInfo.e_GPRI_ShowRetiredPlayer)
		{
			r = 0;
			pr_Tour = (Tour = ETour.e_Tour_Pro);
			this.SortRetiredPlayer(Sort, c, CacheH2H);
		}
		else
		{
			// Sort becomes the table actually ordered, which may be 0.
			Sort = this.SortPlayers(Tour, Sort, c, r, CacheH2H);
		}
		CWorldTour.CRank2Player[] Sorted = this.m_SortedPlayer[Sort];
		int num2;
		// Walks the list and counts only players with Compet[0].DisplayFlag set. Example: row 2
		// over A shown, B hidden, C shown, D shown picks D. With an n of 40000 or more, num2
		// itself is used as the player number instead of the sorted entry.
		if (Mode == CWorldTour.EGetPlayerRankingInfo.e_GPRI_DoublePartner || (Mode == CWorldTour.EGetPlayerRankingInfo.e_GPRI_RecruitPlayer && n < 40000))
		{
			if (n >= 40000)
			{
				num -= 40000;
			}
			int nbFilteredPlayer = this.m_NbPlayerActive;
			if (this.m_NbFilteredPlayer >= 0)
			{
				nbFilteredPlayer = this.m_NbFilteredPlayer;
			}
			num2 = 0;
			while (num2 < nbFilteredPlayer)
			{
				int PlayerNum;
				if (this.m_NbFilteredPlayer >= 0)
				{
					PlayerNum = (int)this.m_pFilteredPlayer[num2];
				}
				else
				{
					PlayerNum = ((n >= 40000) ? num2 : ((int)Sorted[num2].r2p[(int)((sbyte)Tour)][c][r]));
				}
				// A -1 entry ends the walk with no player.
				if (PlayerNum == -1)
				{
					n = -1;
					break;
				}
				SPlayerTour playerTour = this.GetPlayerTour(PlayerNum);
				if (playerTour.Compet[0].DisplayFlag)
				{
					if (num == 0)
					{
						n = (num = PlayerNum);
						break;
					}
					num--;
				}
				num2++;
			}
			// If the walk reaches m_NbPlayerActive without a match, no player is shown; outside
			// the team race the assertion flags that case.
			if (c == 1 && r == 1)
			{
				if (num2 == this.m_NbPlayerActive)
				{
					n = -1;
				}
			}
			else
			{
				CAssert.Check(num2 < this.m_NbPlayerActive, string.Empty);
				if (num2 == this.m_NbPlayerActive)
				{
					n = -1;
				}
			}
		}
		else if (n >= 40000)
		{
			n -= 40000;
			if (c == 1 && r == 1 && Mode != CWorldTour.EGetPlayerRankingInfo.e_GPRI_CurrentPartner && Mode != CWorldTour.EGetPlayerRankingInfo.e_GPRI_RecruitPlayer)
			{
				CAssert.Check(n < 200, string.Empty);
				n = Mathf.Clamp(n, 0, 199);
			}
			else
			{
				n = Mathf.Clamp(n, 0, this.m_NbPlayerTotal - 1);
			}
			num = n;
		}
		else if (Mode == CWorldTour.EGetPlayerRankingInfo.e_GPRI_ShowRetiredPlayer)
		{
			if (this.m_NbRetiredPlayer == 0)
			{
				n = -1;
			}
			else
			{
				n = ((this.m_NbFilteredPlayer < 0) ? ((int)this.m_pRetiredPlayer[Mathf.Clamp(n, 0, this.m_NbRetiredPlayer - 1)]) : ((int)this.m_pFilteredPlayer[Mathf.Clamp(n, 0, this.m_NbFilteredPlayer - 1)]));
			}
		}
		else
		{
			// A row into the sorted table, or into m_pFilteredPlayer when a filter is active
			// (m_NbFilteredPlayer >= 0).
			n = ((this.m_NbFilteredPlayer < 0) ? ((int)Sorted[Mathf.Clamp(n, 0, this.m_NbPlayerActive - 1)].r2p[(int)((sbyte)Tour)][c][r]) : ((int)this.m_pFilteredPlayer[Mathf.Clamp(n, 0, this.m_NbPlayerActive - 1)]));
		}
		int PartnerNum = -1;
		// n is clamped so an unresolved -1 still indexes a valid team entry. This entry's rank,
		// points and move are written whenever a partner number is known.
		CWorldTour.SRaceTeam sRaceTeam = this.m_TeamRace[(int)((sbyte)Tour)][Mathf.Clamp(n, 0, this.m_TeamRace[(int)((sbyte)Tour)].Length - 1)];
		int PosMoved = 0;
		// In the team race, n is a team index, replaced by the team's first player p0 with p1 as
		// partner.
		if (c == 1 && r == 1 && Mode != CWorldTour.EGetPlayerRankingInfo.e_GPRI_CurrentPartner)
		{
			if (n != -1 && sRaceTeam.p0 != -1)
			{
				n = sRaceTeam.p0;
				PartnerNum = sRaceTeam.p1;
			}
		}
		else if (Partner != -1)
		{
			PartnerNum = Partner;
		}
		// Max(0, n) keeps the lookup valid for -1; the result is read only when n is a real
		// player.
		SPlayerTour playerTour2 = this.GetPlayerTour(Mathf.Max(0, n));
		pSection.SetValue("SparringPartner", 0.0, CToo.m_Ini);
		if (PartnerNum != -1)
		{
			pSection.SetValue("PartnerNum", (double)PartnerNum, CToo.m_Ini);
			pSection.SetValue("Rank", (double)((int)(sRaceTeam.Pos + 1)), CToo.m_Ini);
			pSection.SetValue("Points", (double)sRaceTeam.TotalPoint, CToo.m_Ini);
			pSection.SetValue("TrnPlayed", (double)sRaceTeam.NbPlayedTournament, CToo.m_Ini);
			PosMoved = (int)sRaceTeam.DeltaPos;
		}
		else if (n == -1)
		{
			pSection.SetValue("PartnerNum", -1.0, CToo.m_Ini);
			if (Mode == CWorldTour.EGetPlayerRankingInfo.e_GPRI_DoublePartner || Mode == CWorldTour.EGetPlayerRankingInfo.e_GPRI_RecruitPlayer)
			{
				pSection.SetValue("Rank", "--", CToo.m_Ini);
			}
			else
			{
				pSection.SetValue("Rank", (double)(num + 1), CToo.m_Ini);
			}
			pSection.SetValue("Points", 0.0, CToo.m_Ini);
			pSection.SetValue("TrnPlayed", 0.0, CToo.m_Ini);
		}
		else
		{
			if (Mode == CWorldTour.EGetPlayerRankingInfo.e_GPRI_ShowRetiredPlayer)
			{
				CPlayerBnk playerBnk = this.GetPlayerBnk(n);
				// Retired players show their best rank (1-based), turned-pro year and retirement
				// year in place of points.
				pSection.SetValue("Rank", (double)(playerTour2.BestRank[c] + 1), CToo.m_Ini);
				pSection.SetValue("TurnedPro", (double)playerBnk.Date[4], CToo.m_Ini);
				pSection.SetValue("Retired", (double)(playerBnk.Date[4] + playerBnk.Date[5]), CToo.m_Ini);
			}
			else
			{
				CWorldTour.SRank sRank = playerTour2.Compet[c].Rank[(int)((sbyte)pr_Tour)][r];
				// Pos -1 means unranked, so Rank becomes 0 with zero points.
				if (sRank.Pos != -1)
				{
					pSection.SetValue("Rank", (double)(sRank.Pos + 1), CToo.m_Ini);
					pSection.SetValue("Points", (double)sRank.TotalPoint, CToo.m_Ini);
					pSection.SetValue("TrnPlayed", (double)sRank.NbPlayedTournament, CToo.m_Ini);
					PosMoved = (int)sRank.DeltaPos;
				}
				else
				{
					pSection.SetValue("Rank", (double)(sRank.Pos + 1), CToo.m_Ini);
					pSection.SetValue("Points", 0.0, CToo.m_Ini);
					pSection.SetValue("TrnPlayed", 0.0, CToo.m_Ini);
				}
			}
			// Head-to-head record against the cached player. The cached player's own row gets
			// H2H_Win -1.
			if (CacheH2H != -1)
			{
				if (this.m_HeadToHeadCacheInfo[CacheH2H].Player != n)
				{
					CWorldTour.SHeadToHead sHeadToHead = this.m_pHeadToHeadCache[CacheH2H][n];
					pSection.SetValue("H2H_Win", (double)sHeadToHead.Win, CToo.m_Ini);
					pSection.SetValue("H2H_Loss", (double)sHeadToHead.Loss, CToo.m_Ini);
				}
				else
				{
					pSection.SetValue("H2H_Win", -1.0, CToo.m_Ini);
				}
			}
			if (Mode == CWorldTour.EGetPlayerRankingInfo.e_GPRI_NewGamePickPlayer)
			{
				pSection.SetValue("Age", (double)this.GetPlayerBnk(n).Date[2], CToo.m_Ini);
			}
			else
			{
				pSection.SetValue("Age", (double)this.GetPlayerBnk(n).GetCurrentAge(true), CToo.m_Ini);
			}
		}
		pSection.SetValue("Num", (double)n, CToo.m_Ini);
		pSection.SetValue("PosMoved", (double)PosMoved, CToo.m_Ini);
		// Pass 0 writes the player's entry row and pass 1 the partner's. The loop stops after pass
		// 0 and zeroes row 1's entry 6 unless this is the team race or a Partner was given.
		for (int i = 0; i < 2; i++)
		{
			// The unsigned cast also catches negatives other than -1. Example: -5 becomes a huge
			// value, is logged, and gets the placeholders.
			if (n == -1 || (long)(uint)n >= (long)this.m_NbPlayerTotal)
			{
				if ((long)(uint)n >= (long)this.m_NbPlayerTotal && n != -1)
				{
					CAssert.Check((long)(uint)n < (long)this.m_NbPlayerTotal, string.Empty);
					Debug.LogErrorFormat("Error: invalid PlayerNum => {0:D} (loop {1:D})\n", new object[]
					{
						n,
						i
					});
				}
				pSection.SetValue(CWorldTour.m_RankInfoEntry[i][0], "---", CToo.m_Ini);
				pSection.SetValue(CWorldTour.m_RankInfoEntry[i][1], "---", CToo.m_Ini);
				pSection.SetValue(CWorldTour.m_RankInfoEntry[i][2], "---", CToo.m_Ini);
				for (int j = 3; j < CWorldTour.m_RankInfoEntry[i].Length; j++)
				{
					int num6 = j;
					pSection.SetValue(CWorldTour.m_RankInfoEntry[i][num6], -1.0, CToo.m_Ini);
				}
				pSection.SetValue(CWorldTour.m_RankInfoEntry[i][6], 0.0, CToo.m_Ini);
			}
			else
			{
				CPlayerBnk playerBnk2 = this.GetPlayerBnk(n);
				SPlayerTour playerTour3 = this.GetPlayerTour(n);
				pSection.SetValue(CWorldTour.m_RankInfoEntry[i][0], playerBnk2.Name, CToo.m_Ini);
				pSection.SetValue(CWorldTour.m_RankInfoEntry[i][1], playerBnk2.ShortName, CToo.m_Ini);
				pSection.SetValue(CWorldTour.m_RankInfoEntry[i][2], playerBnk2.VeryShortName, CToo.m_Ini);
				pSection.SetValue(CWorldTour.m_RankInfoEntry[i][3], this.m_Country[(int)playerBnk2.Country].pName, CToo.m_Ini);
				pSection.SetValue(CWorldTour.m_RankInfoEntry[i][4], this.m_Country[(int)playerBnk2.Country].pCode3L, CToo.m_Ini);
				// Training hours and the 1-based human number apply only to humans; others get -1
				// and 0.
				pSection.SetValue(CWorldTour.m_RankInfoEntry[i][5], (double)(this.IsHuman(n) ? playerTour3.NbTrainingHour : -1), CToo.m_Ini);
				pSection.SetValue(CWorldTour.m_RankInfoEntry[i][6], (double)(this.IsHuman(n) ? ((float)playerTour3.HumanNum + 1f) : 0f), CToo.m_Ini);
				// Recruit mode adds coach-goal data for the main player. When the goal is in
				// doubles or the junior tour, Rank is overwritten with that ranking if it exists.
				if (i == 0 && Mode == CWorldTour.EGetPlayerRankingInfo.e_GPRI_RecruitPlayer)
				{
					pSection.SetValue(CWorldTour.m_RankInfoEntry[i][7], (double)playerTour3.CoachGoal, CToo.m_Ini);
					pSection.SetValue(CWorldTour.m_RankInfoEntry[i][8], (double)playerTour3.CoachCommission, CToo.m_Ini);
					int GoalRank;
					int DropRank;
					int CoachC;
					bool JuniorGoal;
					this.GetCoachGoal(playerBnk2, out GoalRank, out DropRank, out CoachC, out JuniorGoal);
					pSection.SetValue(CWorldTour.m_RankInfoEntry[i][9], (double)GoalRank, CToo.m_Ini);
					pSection.SetValue(CWorldTour.m_RankInfoEntry[i][10], (double)DropRank, CToo.m_Ini);
					pSection.SetValue(CWorldTour.m_RankInfoEntry[i][11], (double)CoachC, CToo.m_Ini);
					pSection.SetValue(CWorldTour.m_RankInfoEntry[i][12], JuniorGoal, CToo.m_Ini);
					if (CoachC != 0 || JuniorGoal)
					{
						CWorldTour.SRank sRank2 = playerTour3.Compet[CoachC].Rank[JuniorGoal ? 1 : 0][r];
						if (sRank2.Pos != -1)
						{
							pSection.SetValue("Rank", (double)(sRank2.Pos + 1), CToo.m_Ini);
						}
					}
				}
				playerBnk2.SavePhotos(pSection);
			}
			if ((c != 1 || r != 1) && Partner == -1)
			{
				pSection.SetValue(CWorldTour.m_RankInfoEntry[1][6], 0.0, CToo.m_Ini);
				break;
			}
			// A partner of -1 makes pass 1 write placeholders.
			n = PartnerNum;
		}
	}

	internal ECompet GetCoachGoalCompet(CPlayerBnk pb)
	{
		// A GlobalSingleDouble of 0.25 or less picks competition 0, otherwise 1.
		return (ECompet)((pb.GlobalSingleDouble <= 0.25) ? 0 : 1);
	}

	/// <summary>
	/// Derives a target rank and a drop rank from the player's rank Index in the coach-goal
	/// competition on the current tour. Players younger than m_OldAge use multiplier 1.3 and offset
	/// 3; older players use 1.4 and 5.
	/// </summary>
	internal void GetCoachGoal(CPlayerBnk pb, out int GoalRank, out int DropRank, out int CoachC, out bool JuniorGoal)
	{
		SPlayerTour playerTour = this.GetPlayerTour(pb.TourNum);
		int currentAge = pb.GetCurrentAge(true);
		float RankMul = (float)((currentAge < this.m_OldAge) ? 1.3 : 1.4);
		float RankAdd = (float)((currentAge < this.m_OldAge) ? 3.0 : 5.0);
		ETour currentTour = pb.GetCurrentTour();
		JuniorGoal = (currentTour == ETour.e_Tour_Junior);
		CoachC = (int)this.GetCoachGoalCompet(pb);
		GoalRank = 0;
		int RankIndex = (int)playerTour.Compet[CoachC].Rank[(int)((sbyte)currentTour)][0].Index;
		if (JuniorGoal)
		{
			switch ((ECoachGoal)playerTour.CoachGoal)
			{
			case ECoachGoal.e_CoachGoal_Stand:
				// Example: Index 40, young: (40*2.3+3)*0.5 = 47.5, which truncates to 47, capped
				// at m_NbPlayerActive-100.
				GoalRank = Mathf.Min((int)(((float)RankIndex * (1f + RankMul) + RankAdd) * 0.5f), this.m_NbPlayerActive - 100);
				break;
			case ECoachGoal.e_CoachGoal_Tourney:
				// The junior tourney goal is 8 from Index 6 up, else 0.
				if (RankIndex >= 6)
				{
					GoalRank = 8;
				}
				else
				{
					GoalRank = 0;
				}
				break;
			case ECoachGoal.e_CoachGoal_Up:
				// If the best rank is well ahead of the current one, the goal lies between them;
				// otherwise it is 90% of Index.
				if (pb.BestRank <= (double)((float)RankIndex * 0.75f))
				{
					GoalRank = (int)(((double)RankIndex + pb.BestRank) * 0.70000000298023224);
				}
				else
				{
					GoalRank = (int)((float)RankIndex * 0.9f);
				}
				break;
			}
		}
		else
		{
			switch ((ECoachGoal)playerTour.CoachGoal)
			{
			case ECoachGoal.e_CoachGoal_Stand:
				GoalRank = Mathf.Min((int)(((float)RankIndex * (1f + RankMul) + RankAdd) * 0.5f), this.m_NbPlayerActive - 100);
				break;
			case ECoachGoal.e_CoachGoal_Tourney:
				// Pro tourney codes by Index: 250+ gives 8, 100-249 gives 7, 25-99 gives 6, 15-24
				// gives 5, 5-14 gives 4, below 5 gives 0.
				if (RankIndex >= 25)
				{
					if (RankIndex >= 100)
					{
						if (RankIndex < 250)
						{
							GoalRank = 7;
						}
						else
						{
							GoalRank = 8;
						}
					}
					else
					{
						GoalRank = 6;
					}
				}
				else if (RankIndex >= 15)
				{
					GoalRank = 5;
				}
				else if (RankIndex >= 5)
				{
					GoalRank = 4;
				}
				else
				{
					GoalRank = 0;
				}
				break;
			case ECoachGoal.e_CoachGoal_Up:
				if (pb.BestRank <= (double)((float)RankIndex * 0.75f))
				{
					// Example: young, Index 100, best 50: 50 <= 75, so (100+50)*0.5 = 75. If the
					// best rank were 80, the goal would be 75 by the else branch.
					GoalRank = (int)(((double)RankIndex + pb.BestRank) * (double)((currentAge < this.m_OldAge) ? 0.5f : 0.75f));
				}
				else
				{
					GoalRank = (int)((float)RankIndex * 0.75f);
				}
				break;
			}
		}
		// Goals other than type 1 above 55 go through BeautifulNumber with range-dependent
		// arguments, minus 1.
		if (playerTour.CoachGoal != 1)
		{
			if (GoalRank > 200)
			{
				GoalRank = BeautifulNumber(GoalRank, 2, 1) - 1;
			}
			else if (GoalRank >= 100)
			{
				GoalRank = BeautifulNumber(GoalRank, 3, 5) - 1;
			}
			else if (GoalRank > 55)
			{
				GoalRank = BeautifulNumber(GoalRank, 2, 5) - 1;
			}
		}
		// Example: Index 40, young: 40*1.3+3 = 55, which is not above 55 and is kept. Capped at
		// m_NbPlayerActive-50. The returns only skip the remaining range checks.
		DropRank = Mathf.Min((int)((float)RankIndex * RankMul + RankAdd), this.m_NbPlayerActive - 50);
		if (DropRank > 200)
		{
			DropRank = BeautifulNumber(DropRank, 2, 1) - 1;
			return;
		}
		if (DropRank >= 100)
		{
			DropRank = BeautifulNumber(DropRank, 3, 5) - 1;
			return;
		}
		if (DropRank > 55)
		{
			DropRank = BeautifulNumber(DropRank, 2, 5) - 1;
		}
	}

	/// <summary>
	/// Parameter 0 is the player and 1 and 2 are outputs. First year = max(StartYear, min(year of
	/// turning 14, turned-pro year)). Example: born 1990, pro 2006, StartYear 2000 gives 2004. Last
	/// year = min(retirement year, RealYear).
	/// </summary>
	internal void GetCareerYears(CMenuItem.SAction Action)
	{
		int PlayerNum = Mathf.Clamp(Action.pCfg.GetInt(0), 0, this.m_NbPlayerTotal - 1);
		CPlayerBnk playerBnk = this.GetPlayerBnk(PlayerNum);
		int Age14Year = (int)playerBnk.Date[2] + 14;
		int CareerFirstYear = Mathf.Max(Mathf.Min(Age14Year, (int)playerBnk.Date[4]), (int)this.m_Global.StartYear);
		int CareerLastYear = Mathf.Min((int)playerBnk.Date[4] + (int)playerBnk.Date[5], (int)this.m_Global.RealYear);
		CParam FirstYearParam = Action.pCfg.GetParam(1);
		CParam LastYearParam = Action.pCfg.GetParam(2);
		FirstYearParam.SetValue((float)CareerFirstYear);
		LastYearParam.SetValue((float)CareerLastYear);
	}

	/// <summary>
	/// Parameters: 0 player, 1 week offset 0..51, 2 c, 3 rank, 4 tour, 5 year, 6 section. The
	/// current year of an active player reads the bank's Career[c]; other cases rebuild into
	/// m_MenuCareer first.
	/// </summary>
	internal void GetPlayerActivity(CMenuItem.SAction Action)
	{
		int PlayerNum = Mathf.Clamp(Action.pCfg.GetInt(0), 0, this.m_NbPlayerTotal - 1);
		int num2 = Mathf.Clamp(Action.pCfg.GetInt(1), 0, 51);
		int c = Mathf.Clamp(Action.pCfg.GetInt(2), 0, 1);
		int rank = Mathf.Clamp(Action.pCfg.GetInt(3), 0, 1);
		int year = Mathf.Clamp(Action.pCfg.GetInt(5) - (int)this.m_Global.StartYear, 0, (int)this.m_Global.YearIndex);
		string p_SectName = Action.pCfg.GetString(6);
		CTooIni.CSection section = CToo.m_Ini.FindSection(p_SectName, true, false);
		ETour tour = (ETour)((sbyte)Mathf.Clamp(Action.pCfg.GetInt(4), 0, 1));
		SPlayerTour playerTour = this.GetPlayerTour(PlayerNum);
		bool LiveCareer = year == (int)this.m_Global.YearIndex && playerTour.Active;
		if (!LiveCareer)
		{
			this.RebuildPlayerCareer(PlayerNum, year, c);
		}
		// Example: live at Week 10 with offset 51 gives (60 mod 52)+1 = 9. Outside a live career
		// the week is offset+1.
		int WeekShown = CMath.Modulo((int)(LiveCareer ? this.m_Global.Week : 53) + num2 - 1, 52) + 1;
		section.SetValue("Week", (double)WeekShown, CToo.m_Ini);
		// The offset becomes a career index counted from the end, so offset 51 reads index 0.
		num2 = 51 - num2;
		// Archived careers shift by one, and an index reaching 52 has no stored week.
		if (LiveCareer && playerTour.Compet[c].CareerArchived)
		{
			num2++;
			if (num2 >= 52)
			{
				section.SetValue("LastYear", 1.0, CToo.m_Ini);
				section.SetValue("Tournament", -1.0, CToo.m_Ini);
				return;
			}
		}
		SCareer sCareer = (!LiveCareer) ? this.m_MenuCareer[num2] : this.GetPlayerBnk(PlayerNum).Career[c][num2];
		// Indices from LastYearStart on belong to the previous calendar year, except e_WildCard
		// entries of a week-1 tournament.
		int LastYearStart = (int)((!LiveCareer) ? 51 : (this.m_Global.Week - 1));
		if (num2 >= LastYearStart)
		{
			section.SetValue("LastYear", 1.0, CToo.m_Ini);
			if (sCareer.Is(SCareer.EFlag.e_WildCard) && sCareer.TournamentBnk != -1 && this.m_TourBnk[(int)sCareer.TournamentBnk].Week == 1)
			{
				section.SetValue("CareerYear", (double)((int)this.m_Global.StartYear + year), CToo.m_Ini);
			}
			else
			{
				section.SetValue("CareerYear", (double)((int)this.m_Global.StartYear + year - 1), CToo.m_Ini);
			}
		}
		else
		{
			section.SetValue("LastYear", 0.0, CToo.m_Ini);
			section.SetValue("CareerYear", (double)((int)this.m_Global.StartYear + year), CToo.m_Ini);
		}
		// Positions are stored 0-based and shown 1-based.
		section.SetValue("EntryPos", (double)((int)sCareer.Pos[(int)((sbyte)tour)][0] + 1), CToo.m_Ini);
		section.SetValue("RacePos", (double)((int)sCareer.Pos[(int)((sbyte)tour)][1] + 1), CToo.m_Ini);
		// No tournament, or a doubles week without a partner, writes Tournament -1 and nothing
		// further.
		if (sCareer.TournamentBnk == -1 || (c == 1 && sCareer.Partner < 0))
		{
			section.SetValue("Tournament", -1.0, CToo.m_Ini);
			return;
		}
		CWorldTour.STournamentBnk tourBnk = this.GetTourBnk(sCareer.TournamentBnk);
		CWorldTour.SCategory sCategory = this.m_Category[(int)tourBnk.Category];
		int RoundLost = sCareer.LostRound;
		RoundLost = this.GetDisplayRound(RoundLost, sCareer.Is(SCareer.EFlag.e_WildCard), c, tourBnk, false, 0, sCareer.Is(SCareer.EFlag.e_UTS));
		section.SetValue("LostRound", (double)RoundLost, CToo.m_Ini);
		section.SetValue("TrnBnkNum", (double)sCareer.TournamentBnk, CToo.m_Ini);
		section.SetValue("TrnQualif", (double)((!sCareer.Is(SCareer.EFlag.e_WildCard)) ? 0 : 1), CToo.m_Ini);
		// Davis categories show the category name instead of the tournament name.
		if (sCategory.TypeNum == CWorldTour.ECatType.e_Davis)
		{
			section.SetValue("Tournament", sCategory.pName.GetText(false), CToo.m_Ini);
		}
		else
		{
			section.SetValue("Tournament", tourBnk.Name, CToo.m_Ini);
		}
		section.SetValue("EntryPoints", (double)sCareer.Points[(int)((sbyte)tour)][0], CToo.m_Ini);
		section.SetValue("RacePoints", (double)sCareer.Points[(int)((sbyte)tour)][1], CToo.m_Ini);
		bool Counted = sCareer.Is((tour == ETour.e_Tour_Pro) ? SCareer.EFlag.e_CountedEntry : SCareer.EFlag.e_JuniorCountedEntry, (ERank)rank);
		// Counted is 0 when the entry counted for this tour and rank, and -1 otherwise.
		section.SetValue("Counted", (double)((!Counted) ? -1 : 0), CToo.m_Ini);
		section.SetValue("Prize", (double)sCareer.Gain, CToo.m_Ini);
		section.SetValue("PrizeF", CToo.FormatNumber(sCareer.Gain, " $"), CToo.m_Ini);
		section.SetValue("Forced", (double)((!sCareer.Is(SCareer.EFlag.e_WildCard) && sCategory.ForcedRank) ? 1 : -1), CToo.m_Ini);
		section.SetValue("Junior", sCategory.Tour == ETour.e_Tour_Junior, CToo.m_Ini);
		// In doubles PartnerNum is always written, and the short name only when a partner exists.
		if (c == 1)
		{
			if (sCareer.Partner != -1)
			{
				CPlayerBnk playerBnk = this.GetPlayerBnk(sCareer.Partner);
				section.SetValue("Partner", playerBnk.ShortName, CToo.m_Ini);
			}
			section.SetValue("PartnerNum", (double)sCareer.Partner, CToo.m_Ini);
		}
	}
}
