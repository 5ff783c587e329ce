/*
 * Moves data between the world tour and the shared court (CGameTe.m_Court) and builds the doubles
 * race ranking. LoadMatch restores a saved match into the court from a file stream, reading fields
 * in a fixed order. HumanMatchToCourt sets up the court, ini values and the controller mapping
 * before a human match. HumanMatchPlayed writes the court's final score and stats back into the
 * tour match record. Small helpers map player numbers to tour and bank records and to human slots.
 * MakeTeamRaceRanking rebuilds team totals from career weeks and ranks them, then calls itself
 * with OnlyBestPartner to re-mark the counted weeks of each player's best team.
 */
using System;
using UnityEngine;

internal partial class CWorldTour {
	internal bool LoadMatch(CTooFile Fp, string SaveFile, bool ForTour) {
		CCourt court = CGameTe.m_Court;
		string header = Fp.ReadString();
		// The version byte gates optional fields: version 1 and up adds the rally stress rate, and
		// version 2 and up adds a stored serve cap and a per-side serve layout.
		int version = (int)Fp.ReadByte();
		// These defaults are set before the header check, so they stay in place even when the load
		// is rejected or skipped.
		court.m_GiveUp = -1;
		court.m_GameState = EGameState.e_GS_Service;
		if (header == "TeMatch0C") {
			int matchId = Fp.ReadInt();
			// When loading for the tour with a match already current, a file holding a different
			// match id is skipped but still returns true, so the caller sees no error.
			if (ForTour && this.m_CurrentMatchId != -1 && matchId != this.m_CurrentMatchId) {
				return true;
			}
			if (ForTour) {
				this.m_CurrentMatchId = matchId;
			}
		} else {
			UnityEngine.Debug.LogWarningFormat("Warning: can't open match file '{0}'; Header doesn't match\n", new object[]{
				SaveFile
			});
			return false;
		}
		int i;
		int j;
		// Every read below must follow the writer's exact order. An exception is logged and
		// returns false, and any court fields read before the failure keep their new values.
		try
		{
			for (i = 0; i < court.m_LastGameStat.Length; i++)
			{
				for (j = 0; j < court.m_LastGameStat[i].Length; j++)
				{
					court.m_LastGameStat[i][j].Load(Fp);
				}
			}
			for (i = 0; i < court.m_AiStat.Length; i++)
			{
				court.m_AiStat[i].Load(Fp);
			}
			for (i = 0; i < court.m_PrevStat.Length; i++)
			{
				court.m_PrevStat[i].Load(Fp);
			}
			// These calls read into the court's existing arrays rather than replacing them.
			Fp.Read(court.m_Score);
			Fp.Read(court.m_ScoreTie);
			Fp.Read(court.m_Points);
			Fp.Read(court.m_Set);
			for (i = 0; i < court.m_Stat.Length; i++)
			{
				for (j = 0; j < court.m_Stat[i].Length; j++)
				{
					court.m_Stat[i][j].Load(Fp);
				}
			}
			Fp.Read(court.m_SetTime);
			Fp.Read(court.m_SetAddSimulTime);
			CGameTe.m_CurrentTime = Fp.ReadTF();
			court.m_LastSetTime = Fp.ReadInt();
			court.m_LastSetAddSimulTime = Fp.ReadInt();
			court.m_Ball.m_ServiceSide.Set(Fp.ReadSByte());
			court.m_Tie = Fp.ReadInt();
			court.m_ReturnerTeam = Fp.ReadInt();
			court.m_ServerTeam = Fp.ReadInt();
			court.m_ServerTie = Fp.ReadInt();
			court.m_ReturnerTie = Fp.ReadInt();
			court.m_SetNum = Fp.ReadInt();
			court.m_PlaySide.Set(Fp.ReadSByte());
			// Only sets up to the current set number keep their scores. For example, with m_SetNum
			// 1, every slot from index 2 upward is zeroed.
			for (i = court.m_SetNum + 1; i < court.m_Score.Length; i++)
			{
				CArray.Clear<int>(court.m_Score[i]);
			}
			// A returner equal to the server is moved to the next team modulo 4. For example,
			// server 3 and returner 3 gives returner (3+1)&3 = 0.
			if (court.m_ReturnerTeam == court.m_ServerTeam)
			{
				court.m_ReturnerTeam = (court.m_ReturnerTeam + 1) & 3;
			}
			// A stored service side of 0 is replaced with 1.
			if ((int)court.m_Ball.m_ServiceSide == 0)
			{
				court.m_Ball.m_ServiceSide.Set(1);
			}
			// Four player records follow in court order.
			for (i = 0; i < 4; i++)
			{
				CPlayer player = court.m_Player[i];
				player.m_Info.Dist[0] = Fp.ReadInt();
				player.m_Info.Ace[0] = Fp.ReadInt();
				// Each of the seven strike rows stores only columns 0, 2 and 4.
				for (j = 0; j < 7; j++)
				{
					player.m_Info.NbStrike[j][0] = Fp.ReadInt();
					player.m_Info.NbStrike[j][2] = Fp.ReadInt();
					player.m_Info.NbStrike[j][4] = Fp.ReadInt();
				}
				player.m_Breath = Fp.ReadTF();
				player.m_Energy = Fp.ReadTF();
				player.m_TiredBreath = Fp.ReadTF();
				player.m_FormOfDay = Fp.ReadTF();
				Fp.Read(player.m_NbServe);
				int savedServe;
				// Files older than version 2 carry no serve cap, so 250 is used.
				if (version >= 2)
				{
					savedServe = (int)Fp.ReadShort();
				}
				else
				{
					savedServe = 250;
				}
				int maxServe = savedServe;
				int k;
				if (version >= 2)
				{
					// In the version 2 layout each side k holds min(m_NbServe[k], cap) results.
					// For example, 300 serves with a cap of 250 reads 250 records.
					for (k = 0; k < player.m_ServeResult.Length; k++)
					{
						int nbServe = Mathf.Min(player.m_NbServe[k], maxServe);
						for (j = 0; j < nbServe; j++)
						{
							player.m_ServeResult[k][j].Load(Fp);
						}
					}
				}
				else
				{
					// In the older layout results are interleaved: for each serve index, one
					// result per side. Because j never reaches the length, side equals j.
					for (k = 0; k < maxServe; k++)
					{
						for (j = 0; j < player.m_ServeResult.Length; j++)
						{
							int side = j % player.m_ServeResult.Length;
							player.m_ServeResult[side][k].Load(Fp);
						}
					}
				}
				player.m_XpBoostNbPoint = Fp.ReadShort();
				player.m_XpBoost = Fp.ReadTF();
				for (j = 0; j < 42; j++)
				{
					player.m_Skill[j] = Fp.ReadTF();
				}
				for (k = 0; k < 2; k++)
				{
					for (j = 0; j < 18; j++)
					{
						player.m_CoachingValue[k][j] = Fp.ReadShort();
					}
				}
				player.m_CoachingMalus = Fp.ReadTF();
				player.m_CoachingTemporaryMalus = Fp.ReadTF();
				player.m_CoachingLastChangeTime = Fp.ReadTF();
				player.m_CoachingLastChangedValue = (ECoachingValue)Fp.ReadSByte();
				player.m_CoachingGiveMalusForChange = Fp.ReadBool();
				if (version >= 1)
				{
					player.m_RallyStressRate = Fp.ReadTF();
				}
			}
			court.m_NbSet = Fp.ReadInt();
			court.m_AddSimulTime = Fp.ReadInt();
			// The give-up value is stored plus one, so a stored 0 restores the default of -1.
			court.m_GiveUp = (int)(Fp.ReadSByte() - 1);
			court.m_GameState = (EGameState)Fp.ReadSByte();
			court.m_Stadium.m_CrowdSeed = Fp.ReadUInt();
			court.m_Stadium.m_CrowdDensity = Fp.ReadFloat();
			court.m_RestMode = (ERestMode)Fp.ReadInt();
			for (i = 0; i < 2; i++)
			{
				court.m_DoubleSwapReturnSide[i] = Fp.ReadSByte();
			}
			court.m_PlayerCfg = Fp.ReadInt();
			court.m_NbDeuce = Fp.ReadInt();
			court.m_NbBreakPointSavedByAceInThisGame = Fp.ReadInt();
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogErrorFormat("Couldn't read match file '{0}' (error = {1})", new object[]{
				SaveFile,
				ex
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Sets up the court for a tour match that involves a human. SwapPlayer decides which match
	/// player takes court side 0. Here c == 1 means doubles, which gives four court slots instead
	/// of two. The method leaves the court in the match-ended state and the tour in preview mode.
	/// </summary>
	internal void HumanMatchToCourt(int TrnOfWeek, CWorldTour.SMatch Match, int c, bool SwapPlayer, string Entry) {
		CWorldTour.STournamentWeek week = this.m_TournamentOfWeek[TrnOfWeek][c];
		CWorldTour.STournamentBnk tourBnk = this.GetTourBnk(week.BnkNum);
		CWorldTour.SCategory category = this.m_Category[(int)tourBnk.Category];
		CCourt court = CGameTe.m_Court;
		int[] players = new int[]{
			Match.Player[SwapPlayer ? 1 : 0],
			Match.Player[SwapPlayer ? 0 : 1]
		};
		SPlayerTour playerTour = this.GetPlayerTour(players[0]);
		SPlayerTour playerTour2 = this.GetPlayerTour(players[1]);
		court.m_GameState = EGameState.e_GS_MatchEnded;
		this.m_InMatch = CWorldTour.EInMatch.e_IM_Preview;
		court.m_WhiteOutfit = tourBnk.WhiteOutfit;
		CToo.m_Ini.SetValue(this.m_pSection, "WhiteOutfit", tourBnk.WhiteOutfit);
		// For matches not run by the CPU, an autosave level of 2 or more backs up the current tour
		// save and then rewrites it before play.
		if (this.m_HumanMatch != CWorldTour.EHumanMatch.e_CPU && CToo.m_Ini.GetInt("Game", "Autosave", 3, true) >= 2)
		{
			CTooFile.Backup(CGameSys.AddPathToProfile("WT_Current.Sav", null));
			this.Save("WT_Current.Sav", CWorldTour.ESaveMatch.e_No);
		}
		// The set count comes from the ini entry and is clamped to 1..3.
		int nbSet = Mathf.Clamp(CToo.m_Ini.GetInt("WT_Sav", Entry, 1, true), 1, 3);
		CToo.m_Ini.SetValue("WT_Intern", "SetEntry", CMenuManagerSys.GetIniText(Entry));
		if (c == 1)
		{
			// Doubles limits the set count by category: NbDoubleSet when Round is above 1,
			// otherwise NbDoubleSetFinal. A lowered count sets SetEntry to -1.
			int maxSet = (week.Round > 1) ? category.NbDoubleSet : category.NbDoubleSetFinal;
			if (nbSet > maxSet)
			{
				nbSet = maxSet;
				CToo.m_Ini.SetValue("WT_Intern", "SetEntry", -1.0);
			}
		}
		// m_NbSet is zeroed so that the set count from a resumed match (InMatch) is used only if
		// LoadMatch actually stored one.
		court.m_NbSet = 0;
		if (CToo.m_Ini.GetBool("WT_Sav", "InMatch", false))
		{
			this.LoadMatch("LastLoaded.match", true);
		}
		CToo.m_Ini.SetValue(this.m_pSection, "NbSet", (double)((court.m_NbSet != 0) ? court.m_NbSet : nbSet));
		CGameTe.m_pSwappedInput = CGameTe.m_SwappedInput;
		int[] displacedInput = new int[9];
		int[] humanInput = new int[9];
		int nbSwap = 0;
		int n;
		// The input map starts as identity. Each court slot holding a human then takes that
		// human's input, and the displaced value is moved to the human's old index afterward. For
		// example, a human with HumanNum 2 on slot 0 gives slot 0 = 2 and slot 2 = 0.
		for (n = 0; n < 9; n++)
		{
			CGameTe.m_SwappedInput[n] = n;
		}
		for (n = 0; n < 2 + c * 2; n++)
		{
			int playerNum;
			if (c == 1)
			{
				// In doubles, n&1 picks the side and n>>1 picks the team member. A human partner
				// is placed first, and when both are human the lower number goes first.
				int[] team = new int[]{
					players[n & 1],
					((n & 1) != 0) ? playerTour2.Partner[0] : playerTour.Partner[0]
				};
				if (this.IsHuman(team[1]) && (!this.IsHuman(team[0]) || team[0] > team[1]))
				{
					CToo.Swap<int>(ref team[0], ref team[1]);
				}
				playerNum = team[n >> 1];
			}
			else
			{
				playerNum = players[n];
			}
			int humanNum = (int)this.GetPlayerTour(playerNum).HumanNum;
			if (this.IsHuman(playerNum) && CGameTe.m_SwappedInput[n] != humanNum)
			{
				humanInput[nbSwap] = humanNum;
				displacedInput[nbSwap] = CGameTe.m_SwappedInput[n];
				nbSwap++;
				CGameTe.m_SwappedInput[n] = humanNum;
			}
		}
		for (n = 0; n < nbSwap; n++)
		{
			CGameTe.m_SwappedInput[humanInput[n]] = displacedInput[n];
		}
		int rounds;
		// Davis Cup matches name each side after its country, and the rounds count comes from the
		// day of the week minus 5.
		if (category.TypeNum == CWorldTour.ECatType.e_Davis)
		{
			this.m_InDavisMatch = true;
			for (n = 0; n < 2; n++)
			{
				CWorldTour.CCountry country = this.m_Country[(int)this.GetPlayerBnk(players[n]).Country];
				court.m_TeamName[n] = country.pName;
				court.m_TeamNameShort[n] = country.pCode3L;
			}
			rounds = (int)(this.m_Global.DayOfWeek - 5);
		}
		else
		{
			// Outside Davis Cup, rounds is the count of remaining rounds. For a main draw, the
			// category's qualifying rounds are added.
			rounds = week.NbRound - week.Round;
			if (!week.Qualif)
			{
				rounds += category.Qualif[c].NbRound;
			}
			// The same tournament is searched for in the other draw type (singles or doubles)
			// across 45 week slots. The larger remaining round count is used.
			int other = 0;
			for (; other < 45; other++)
			{
				if (this.m_TournamentOfWeek[other][c ^ 1].BnkNum == week.BnkNum)
				{
					break;
				}
			}
			if (other < 45)
			{
				CWorldTour.STournamentWeek otherWeek = this.m_TournamentOfWeek[other][c ^ 1];
				CWorldTour.STournamentBnk otherBnk = this.GetTourBnk(otherWeek.BnkNum);
				CWorldTour.SCategory otherCategory = this.m_Category[(int)otherBnk.Category];
				other = otherWeek.NbRound - otherWeek.Round;
				if (!otherWeek.Qualif)
				{
					other += otherCategory.Qualif[c ^ 1].NbRound;
				}
				if (rounds < other)
				{
					rounds = other;
				}
			}
			this.m_InDavisMatch = false;
		}
		// Attrition grows with rounds and caps at 1. For example, 3 rounds gives 3/7 ≈ 0.43, and 7
		// or more gives 1.
		float attrition = Mathf.Min((float)rounds / 7f, 1f);
		CToo.m_Ini.SetValue(this.m_pSection, "Attrition", (double)attrition);
		CToo.m_Ini.SetValue("Intern", "Retired", 0.0);
		CToo.m_Ini.SetValue(this.m_pSection, "NoCorridor", 0.0);
	}

	/// <summary>
	/// Copies a finished court match into the tour result. The i0 and i1 arguments choose which
	/// array index receives court side 0 and court side 1.
	/// </summary>
	internal bool HumanMatchPlayed(int TrnOfWeek, CWorldTour.SMatch Match, int c, int[] SetWon, int[] PointWon, int i0, int i1) {
		Match.Retired = CToo.m_Ini.GetBool("Intern", "Retired", false);
		CToo.m_Ini.SetValue("Intern", "Played", 0.0);
		this.m_DoRound.HumanPlayed = true;
		// A retired match run by the CPU is dropped: the in-match and human-match states are
		// cleared and false is returned, so no scores are written.
		if (Match.Retired && this.m_HumanMatch == CWorldTour.EHumanMatch.e_CPU)
		{
			this.m_InMatch = CWorldTour.EInMatch.e_IM_No;
			Match.Retired = false;
			this.m_HumanMatch = CWorldTour.EHumanMatch.e_None;
			return false;
		}
		CCourt court = CGameTe.m_Court;
		SetWon[i0] = court.m_Set[0];
		SetWon[i1] = court.m_Set[1];
		// Points won come from the stat block at index 5, entry 19, for each side.
		PointWon[i0] = court.m_Stat[5][0].m_Stat[19].GetInt();
		PointWon[i1] = court.m_Stat[5][1].m_Stat[19].GetInt();
		// Sets 0 through m_SetNum inclusive are copied. The tie-break column takes whichever
		// side's tie score is not -1.
		for (int i = 0; i <= court.m_SetNum; i++)
		{
			Match.Score[i][i0] = (sbyte)court.m_Score[i][0];
			Match.Score[i][i1] = (sbyte)court.m_Score[i][1];
			Match.Score[i][2] = (sbyte)((court.m_ScoreTie[i][0] != -1) ? court.m_ScoreTie[i][0] : court.m_ScoreTie[i][1]);
		}
		// Skill changes made during the match are pushed back for all four court players.
		for (int j = 0; j < 4; j++)
		{
			court.m_Player[j].CopyBackSkillToWorldTourPlayer();
		}
		return true;
	}

	/// <summary>
	/// Negative player numbers never count as human.
	/// </summary>
	internal bool IsHuman(int Num) {
		return Num >= 0 && this.GetPlayerTour(Num).Human;
	}

	/// <summary>
	/// This overload has no negative check; it relies on pb.TourNum being a valid index.
	/// </summary>
	internal bool IsHuman(CPlayerBnk pb) {
		return this.GetPlayerTour((int)pb.TourNum).Human;
	}

	internal bool IsMainHuman(CPlayerBnk pb) {
		return this.IsHuman(pb) && this.GetPlayerTour((int)pb.TourNum).HumanNum == 0;
	}

	internal int GetNbActivePlayer(ETour Tour) {
		// The junior tour has its own active count; every other tour uses the main one.
		return (Tour == ETour.e_Tour_Junior) ? this.m_NbActiveJunior : this.m_NbPlayerActive;
	}

	internal CPlayerBnk GetPlayerBnk(int Num) {
		return (Num >= 0) ? this.m_PlayerBnk[Num] : null;
	}

	internal SPlayerTour GetPlayerTour(int Num) {
		return (Num >= 0) ? this.m_PlayerTour[Num] : null;
	}

	/// <summary>
	/// Maps a human index to a tour player number. With Coach left at -1 the current coach is used.
	/// When Num exceeds that coach's player count the loop moves to the next coach, and reaching
	/// coach index 1 returns -1.
	/// </summary>
	internal int GetHuman(int Num, int Coach = -1) {
		if (Coach == -1)
		{
			Coach = this.m_CurrentCoach;
		}
		else
		{
			CAssert.Check(Num < (int)this.m_Coach[Coach].m_NbPlayer, string.Empty);
		}
		while (Num >= (int)this.m_Coach[Coach].m_NbPlayer)
		{
			Num -= (int)this.m_Coach[Coach].m_NbPlayer;
			Coach++;
			CAssert.Check(Coach < 1, string.Empty);
			if (Coach >= 1)
			{
				return -1;
			}
		}
		return (int)this.m_Coach[Coach].m_Player[Num].TourNum;
	}

	internal SPlayerTour GetHumanTour(int Num, int Coach = -1) {
		// A -1 from GetHuman becomes null through GetPlayerTour's negative check.
		Num = this.GetHuman(Num, Coach);
		return this.GetPlayerTour(Num);
	}

	internal CPlayerBnk GetHumanBnk(int Num, int Coach = -1) {
		Num = this.GetHuman(Num, Coach);
		return this.GetPlayerBnk(Num);
	}

	internal CCoach.SHumanExtra GetHumanExtra(SPlayerTour h) {
		// Asserts that h is human, then looks up the extra data by its coach and human numbers.
		CAssert.Check(h.Human, string.Empty);
		return this.m_Coach[(int)h.CoachNum].m_Player[(int)h.HumanNum];
	}

	/// <summary>
	/// Looks up the slot of a team in the 200-entry race table. The pair is ordered so p0 ≤ p1, so
	/// (7,3) is searched as (3,7). The method returns the matching slot, otherwise the first free
	/// slot (p0 == -1), or -1 when the table is full and has no match.
	/// </summary>
	internal int GetRaceTeam(ETour Tour, int p0, int p1) {
		int freeSlot = -1;
		if (p0 > p1)
		{
			CToo.Swap<int>(ref p0, ref p1);
		}
		for (int i = 0; i < 200; i++)
		{
			if (p0 == (int)this.m_TeamRace[(int)Tour][i].p0 && p1 == (int)this.m_TeamRace[(int)Tour][i].p1)
			{
				return i;
			}
			if (freeSlot == -1 && this.m_TeamRace[(int)Tour][i].p0 == -1)
			{
				freeSlot = i;
			}
		}
		return freeSlot;
	}

	/// <summary>
	/// Rebuilds the doubles race ranking for Tour. nbWeek is the current week plus one, one less
	/// with e_No, and wraps to 0 past 52. The full pass totals every team from career weeks,
	/// compacts and sorts the team list, assigns positions and copies them to players. The
	/// OnlyBestPartner pass then re-marks counted weeks for each ranked player's best team.
	/// </summary>
	internal void MakeTeamRaceRanking(ETour Tour, CWorldTour.EUpdateDeltaPos UpdateDeltaPos = CWorldTour.EUpdateDeltaPos.e_Yes, int NbForcedLeft = 0, bool OnlyBestPartner = false) {
		int partner = 0;
		int bestTeam = 0;
		int nbWeek = (int)(this.m_Global.Week + 1);
		if (UpdateDeltaPos == CWorldTour.EUpdateDeltaPos.e_No)
		{
			nbWeek--;
		}
		else if (nbWeek > 52)
		{
			nbWeek = 0;
		}
		if (!OnlyBestPartner)
		{
			// Before the full pass, every sorted team slot and each active player's doubles career
			// position are reset to -1.
			for (int i = 0; i < this.m_NbPlayerActive; i++)
			{
				this.m_SortedPlayer[0][i].r2p[(int)Tour][1][1] = -1;
				if (UpdateDeltaPos != CWorldTour.EUpdateDeltaPos.e_No)
				{
					this.GetPlayerBnk(i).Career[1][0].Pos[(int)Tour][1] = -1;
				}
			}
			for (int i = this.m_NbPlayerActive; i < 200; i++)
			{
				this.m_SortedPlayer[0][i].r2p[(int)Tour][1][1] = -1;
			}
			for (int i = 0; i < 200; i++)
			{
				if (this.m_TeamRace[(int)Tour][i].p0 != -1)
				{
					CAssert.Check(this.m_TeamRace[(int)Tour][i].p1 != -1, string.Empty);
					if (!this.GetPlayerTour((int)this.m_TeamRace[(int)Tour][i].p0).Active || !this.GetPlayerTour((int)this.m_TeamRace[(int)Tour][i].p1).Active)
					{
						CWorldTour.SRaceTeam inactiveTeam = this.m_TeamRace[(int)Tour][i];
						inactiveTeam.p0 = inactiveTeam.p1 = -1;
					}
				}
			}
			// m_TeamWeek records the call (by nbWeek) in which a team was last totaled, so a pair
			// seen across several career weeks is totaled only once per call.
			CArray.Fill<sbyte>(this.m_TeamWeek, -1, -1);
		}
		CAssert.Check(200 <= this.m_MaxPlayerTotal, string.Empty);
		// nbBestTrn is how many best results count, read per ranking entry with a default of 11.
		int nbBestTrn = CToo.m_Ini.GetInt(this.m_RankingEntry[this.m_Wind], (Tour != ETour.e_Tour_Junior) ? "NbBestTrnD" : "NbBestTrnJuniorD", 11, true);
		SCareer.EFlag countedFlag = (Tour == ETour.e_Tour_Junior) ? SCareer.EFlag.e_JuniorCountedEntry : SCareer.EFlag.e_CountedEntry;
		SCareer.EFlag forcedFlag = (Tour == ETour.e_Tour_Junior) ? SCareer.EFlag.e_JuniorForced : SCareer.EFlag.e_Forced;
		for (int i = 0; i < this.m_NbPlayerActive; i++)
		{
			int playerNum = (int)this.m_pActivePlayer[i];
			CAssert.Check(playerNum != -1, string.Empty);
			SPlayerTour playerTour = this.GetPlayerTour(playerNum);
			CWorldTour.SCompetition compet = playerTour.Compet[1];
			SCareer[] career = this.GetPlayerBnk(playerNum).Career[1];
			// In the best-partner pass, unranked players are skipped. The first sorted team
			// containing the player is the best-ranked one, and its other member becomes the
			// partner. Only the last week index is then processed.
			if (OnlyBestPartner)
			{
				if (compet.Rank[(int)Tour][1].Pos == -1)
				{
					continue;
				}
				int j;
				for (j = 0; j < 200; j++)
				{
					int sortedTeam = (int)this.m_SortedPlayer[0][j].r2p[(int)Tour][1][1];
					if (sortedTeam != -1 && ((int)this.m_TeamRace[(int)Tour][sortedTeam].p0 == playerNum || (int)this.m_TeamRace[(int)Tour][sortedTeam].p1 == playerNum))
					{
						bestTeam = sortedTeam;
						break;
					}
				}
				CAssert.Check(j < 200, string.Empty);
				if (j == 200)
				{
					continue;
				}
				CWorldTour.SRaceTeam partnerTeam = this.m_TeamRace[(int)Tour][bestTeam];
				partner = (int)((partnerTeam.p0 == playerNum) ? partnerTeam.p1 : partnerTeam.p0);
				CAssert.Check(partnerTeam.p0 == playerNum || partnerTeam.p1 == playerNum, string.Empty);
			}
			else
			{
				if (UpdateDeltaPos != CWorldTour.EUpdateDeltaPos.e_No)
				{
					compet.Rank[(int)Tour][1].DeltaPos = compet.Rank[(int)Tour][1].Pos;
				}
				compet.Rank[(int)Tour][1].Pos = -1;
			}
			for (int j = OnlyBestPartner ? (nbWeek - 1) : 0; j < nbWeek; j++)
			{
				int nbBest = nbBestTrn;
				if (!OnlyBestPartner)
				{
					// In the full pass each pair is handled from its lower-numbered member only,
					// and inactive partners are skipped.
					if ((int)career[j].Partner == -1 || (int)career[j].Partner < playerNum)
					{
						continue;
					}
					partner = (int)career[j].Partner;
					if (!this.GetPlayerTour(partner).Active)
					{
						continue;
					}
				}
				int raceTeam = this.GetRaceTeam(Tour, playerNum, partner);
				// When the table is full and has no match, the scratch record m_NewTeam is filled
				// instead, and it is placed only if it beats the weakest team.
				CWorldTour.SRaceTeam team = (raceTeam != -1) ? this.m_TeamRace[(int)Tour][raceTeam] : CWorldTour.m_NewTeam;
				if (raceTeam != -1 && team.p0 != -1)
				{
					if (!OnlyBestPartner)
					{
						if ((int)this.m_TeamWeek[raceTeam] == nbWeek)
						{
							continue;
						}
						this.m_TeamWeek[raceTeam] = (sbyte)nbWeek;
						if (UpdateDeltaPos != CWorldTour.EUpdateDeltaPos.e_No)
						{
							team.DeltaPos = team.Pos;
						}
						// Until final ranking, Pos holds the team's own slot index.
						team.Pos = (short)raceTeam;
					}
				}
				else
				{
					CAssert.Check(!OnlyBestPartner, string.Empty);
					team.Clear();
					team.p0 = (short)playerNum;
					team.p1 = career[j].Partner;
				}
				team.TotalPoint = team.PointBestOther = 0;
				team.NbPlayedTournament = 0;
				int worstMasterWeek = -1;
				int worstMasterPoint = 9999999;
				int nbMasterSeries = 0;
				int k;
				// Counted flags are rebuilt from scratch for every week. A finished week with
				// LostRound 0 does not count, and an unfinished current week stops the scan. In
				// forced-rank categories, points from unfinished weeks with this partner are added
				// directly and use up a best slot, except Masters when m_WTA is false.
				for (k = 0; k < nbWeek; k++)
				{
					career[k].Clear(countedFlag, ERank.e_Race);
					bool counts = true;
					int tournamentBnk = (int)career[k].TournamentBnk;
					if (career[k].Is(SCareer.EFlag.e_Finished) && career[k].LostRound == 0)
					{
						counts = false;
					}
					if (k == nbWeek - 1 && !career[k].Is(SCareer.EFlag.e_Finished))
					{
						break;
					}
					if (tournamentBnk != -1 && counts)
					{
						CWorldTour.SCategory category = this.m_Category[(int)this.m_TourBnk[tournamentBnk].Category];
						if (category.Tour != Tour)
						{
							continue;
						}
						int masterPoint = -1;
						if ((int)career[k].Partner == partner && (int)career[k].Points[(int)Tour][0] + (int)career[k].QualifPoints[(int)Tour][0] != 0)
						{
							team.NbPlayedTournament += 1;
						}
						if (category.TypeRank == CWorldTour.ETypeRank.e_MasterSeries)
						{
							nbMasterSeries++;
						}
						if (category.ForcedRank && !career[k].Is(SCareer.EFlag.e_Finished))
						{
							CAssert.Check((int)career[k].Points[(int)Tour][1] >= 0, string.Empty);
							if ((int)career[k].Partner == partner)
							{
								team.TotalPoint += (ushort)((int)career[k].Points[(int)Tour][1] + (int)career[k].QualifPoints[(int)Tour][1]);
							}
							if ((int)career[k].Partner == partner || (int)career[k].Points[(int)Tour][0] + (int)career[k].QualifPoints[(int)Tour][0] == 0)
							{
								career[k].Set(countedFlag, ERank.e_Race);
							}
							if (category.TypeNum != CWorldTour.ECatType.e_Masters || this.m_WTA)
							{
								nbBest--;
							}
						}
						else if (career[k].Is(forcedFlag))
						{
							nbBest--;
							masterPoint = 0;
						}
						// masterPoint is only ever set to 0, in the forced branch, so the worst
						// master week found is a forced one worth 0.
						if (!this.m_WTA && masterPoint >= 0 && category.TypeRank == CWorldTour.ETypeRank.e_MasterSeries && (worstMasterWeek == -1 || masterPoint < worstMasterPoint))
						{
							worstMasterWeek = k;
							worstMasterPoint = masterPoint;
						}
					}
					else if (career[k].Is(forcedFlag))
					{
						nbBest--;
					}
				}
				// For non-WTA tour 0 with more than 8 master series weeks, that forced week is
				// released: its counted flag is cleared, 0 points are subtracted and one best slot
				// is given back.
				if (!this.m_WTA && (int)Tour == 0 && nbMasterSeries > 8 && worstMasterWeek != -1)
				{
					career[worstMasterWeek].Clear(countedFlag, ERank.e_Race);
					team.TotalPoint -= (ushort)worstMasterPoint;
					nbBest++;
				}
				// Weeks from the stopping point up to 52 lose their counted flag.
				while (k < 52)
				{
					career[k].Clear(countedFlag, ERank.e_Race);
					k++;
				}
				nbBest -= NbForcedLeft;
				CAssert.Check((int)Tour != 0 || nbBest >= (this.m_WTA ? 2 : 5), string.Empty);
				// Each pass greedily takes the highest-scoring uncounted week with this partner,
				// and ties keep the earlier week. For example, with nbBest 3 and points 100, 250,
				// 40, 250, it picks 250, 250 and then 100. The loop stops early when nothing above
				// 0 remains.
				for (int l = 0; l < nbBest; l++)
				{
					int bestPoint = 0;
					int bestWeek = -1;
					for (k = 0; k < nbWeek; k++)
					{
						if ((int)career[k].Partner == partner)
						{
							if (!career[k].Is(SCareer.EFlag.e_Finished) || career[k].LostRound != 0)
							{
								if (k == nbWeek - 1 && !career[k].Is(SCareer.EFlag.e_Finished))
								{
									break;
								}
								int point = (int)career[k].Points[(int)Tour][1] + (int)career[k].QualifPoints[(int)Tour][1];
								CAssert.Check(point >= 0, string.Empty);
								if (!career[k].Is(countedFlag, ERank.e_Race) && point > bestPoint)
								{
									bestPoint = point;
									bestWeek = k;
								}
							}
						}
					}
					if (bestPoint == 0)
					{
						break;
					}
					career[bestWeek].Set(countedFlag, ERank.e_Race);
					team.TotalPoint += (ushort)bestPoint;
					team.PointBestOther += (ushort)bestPoint;
				}
				if (!OnlyBestPartner)
				{
					// A team with no points is cleared. A new team that found no slot replaces the
					// lowest-total slot only when it has more points. 16777215 starts the search
					// above any ushort total.
					if (team.TotalPoint == 0)
					{
						team.Clear();
					}
					else if (raceTeam == -1)
					{
						int lowestPoint = 16777215;
						int lowestTeam = -1;
						for (int l = 0; l < 200; l++)
						{
							if ((int)this.m_TeamRace[(int)Tour][l].TotalPoint < lowestPoint)
							{
								CAssert.Check(this.m_TeamRace[(int)Tour][l].p0 != -1, string.Empty);
								lowestPoint = (int)this.m_TeamRace[(int)Tour][l].TotalPoint;
								lowestTeam = l;
							}
						}
						CAssert.Check(lowestTeam != -1, string.Empty);
						if ((int)this.m_TeamRace[(int)Tour][lowestTeam].TotalPoint < (int)team.TotalPoint)
						{
							this.m_TeamRace[(int)Tour][lowestTeam].CopyFrom(team);
							this.m_SortedPlayer[0][lowestTeam].r2p[(int)Tour][1][1] = lowestTeam;
							this.m_TeamWeek[lowestTeam] = (sbyte)nbWeek;
						}
					}
					else
					{
						this.m_SortedPlayer[0][raceTeam].r2p[(int)Tour][1][1] = raceTeam;
					}
				}
			}
		}
		if (OnlyBestPartner)
		{
			return;
		}
		// Valid sorted entries are moved from the end into the -1 gaps near the front so they
		// become contiguous before sorting. For example, [5,-1,9,-1,3] becomes [5,3,9,-1,-1].
		int last = 199;
		for (int i = 0; i < 200; i++)
		{
			if (this.m_SortedPlayer[0][i].r2p[(int)Tour][1][1] == -1)
			{
				while (last > i)
				{
					if (this.m_SortedPlayer[0][last].r2p[(int)Tour][1][1] != -1)
					{
						CWorldTour.SRaceTeam lastTeam = this.m_TeamRace[(int)Tour][(int)this.m_SortedPlayer[0][last].r2p[(int)Tour][1][1]];
						CAssert.Check(lastTeam.p0 != -1, string.Empty);
						CToo.Swap<int>(ref this.m_SortedPlayer[0][i].r2p[(int)Tour][1][1], ref this.m_SortedPlayer[0][last].r2p[(int)Tour][1][1]);
						last--;
						break;
					}
					last--;
				}
				if (last <= i)
				{
					break;
				}
			}
		}
		this.BubbleSortRank(Tour, 1, 1, this.m_TeamRankComparer);
		for (int i = 0; i < 200; i++)
		{
			int teamNum = this.m_SortedPlayer[0][i].r2p[(int)Tour][1][1];
			if (teamNum == -1)
			{
				break;
			}
			CAssert.Check((uint)teamNum < 200u, string.Empty);
			CWorldTour.SRaceTeam rankedTeam = this.m_TeamRace[(int)Tour][teamNum];
			rankedTeam.Pos = (short)i;
			if (i != 0)
			{
				CWorldTour.SRaceTeam prevTeam = this.m_TeamRace[(int)Tour][(int)this.m_SortedPlayer[0][i - 1].r2p[(int)Tour][1][1]];
				// Teams equal on total points, best-other points and tournaments played share the
				// previous team's position.
				if (rankedTeam.TotalPoint == prevTeam.TotalPoint && rankedTeam.PointBestOther == prevTeam.PointBestOther && rankedTeam.NbPlayedTournament == prevTeam.NbPlayedTournament)
				{
					rankedTeam.Pos = prevTeam.Pos;
				}
			}
			// DeltaPos becomes old position minus new, so moving from 12 to 8 gives +4. Teams with
			// no previous position get 9999.
			if (UpdateDeltaPos == CWorldTour.EUpdateDeltaPos.e_Yes && rankedTeam.DeltaPos != -1)
			{
				rankedTeam.DeltaPos -= rankedTeam.Pos;
			}
			else if (UpdateDeltaPos != CWorldTour.EUpdateDeltaPos.e_No)
			{
				rankedTeam.DeltaPos = 9999;
			}
			SPlayerTour tour0 = this.GetPlayerTour((int)rankedTeam.p0);
			SPlayerTour tour1 = this.GetPlayerTour((int)rankedTeam.p1);
			CAssert.Check(tour0 != null && tour0.Compet != null && tour1 != null && tour1.Compet != null, string.Empty);
			CWorldTour.SCompetition compet0 = tour0.Compet[1];
			CWorldTour.SCompetition compet1 = tour1.Compet[1];
			int pos0 = rankedTeam.Pos;
			int pos1 = rankedTeam.Pos;
			if (compet0.Rank[(int)Tour][0].Pos > compet1.Rank[(int)Tour][0].Pos)
			{
				CToo.Swap<int>(ref pos0, ref pos1);
			}
			// Teams are visited in rank order, so a player in several teams keeps the position of
			// the first, best-ranked one; later teams do not overwrite it.
			if (pos0 < (int)compet0.Rank[(int)Tour][1].Pos || compet0.Rank[(int)Tour][1].Pos == -1)
			{
				CAssert.Check(compet0.Rank[(int)Tour][1].Pos == -1, string.Empty);
				compet0.Rank[(int)Tour][1].Pos = (short)pos0;
				compet0.Rank[(int)Tour][1].TotalPoint = rankedTeam.TotalPoint;
				if (compet0.CareerArchived)
				{
					this.GetPlayerBnk((int)rankedTeam.p0).Career[1][1].Pos[(int)Tour][1] = (short)pos0;
				}
				if (UpdateDeltaPos != CWorldTour.EUpdateDeltaPos.e_No)
				{
					if (compet0.Rank[(int)Tour][1].DeltaPos == -1)
					{
						compet0.Rank[(int)Tour][1].DeltaPos = 9999;
					}
					else
					{
						compet0.Rank[(int)Tour][1].DeltaPos -= (short)pos0;
					}
				}
			}
			if (pos1 < (int)compet1.Rank[(int)Tour][1].Pos || compet1.Rank[(int)Tour][1].Pos == -1)
			{
				CAssert.Check(compet1.Rank[(int)Tour][1].Pos == -1, string.Empty);
				compet1.Rank[(int)Tour][1].Pos = (short)pos1;
				compet1.Rank[(int)Tour][1].TotalPoint = rankedTeam.TotalPoint;
				if (compet1.CareerArchived)
				{
					this.GetPlayerBnk((int)rankedTeam.p1).Career[1][1].Pos[(int)Tour][1] = (short)pos1;
				}
				if (UpdateDeltaPos != CWorldTour.EUpdateDeltaPos.e_No)
				{
					if (compet1.Rank[(int)Tour][1].DeltaPos == -1)
					{
						compet1.Rank[(int)Tour][1].DeltaPos = 9999;
					}
					else
					{
						compet1.Rank[(int)Tour][1].DeltaPos -= (short)pos1;
					}
				}
			}
		}
		for (int i = 0; i < this.m_NbPlayerActive; i++)
		{
			int activeNum = (int)this.m_pActivePlayer[i];
			SPlayerTour activeTour = this.GetPlayerTour(activeNum);
			CWorldTour.SRank rank = activeTour.Compet[1].Rank[(int)Tour][1];
			for (int j = 0; j < ((!activeTour.Compet[1].CareerArchived) ? 1 : 2); j++)
			{
				SCareer careerEntry = this.GetPlayerBnk((int)activeTour.TourNum).Career[1][j];
				// A total of 0 or 65535 marks an unranked player, whose career doubles position is
				// set to -1. Archived careers also update the second career entry.
				if (rank.TotalPoint == 0 || rank.TotalPoint == 65535)
				{
					careerEntry.Pos[(int)Tour][1] = -1;
				}
				else
				{
					careerEntry.Pos[(int)Tour][1] = (short)rank.Pos;
				}
			}
		}
		// The second pass runs on the freshly ranked teams to mark the counted weeks for each
		// player's best partner.
		this.MakeTeamRaceRanking(Tour, UpdateDeltaPos, NbForcedLeft, true);
	}
}
