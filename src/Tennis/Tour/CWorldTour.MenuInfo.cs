/*
 * Builds menu data for the world-tour career mode: it picks sparring partners for a human player,
 * reports save slots, sponsor, accounting and trainer details into the shared CToo.m_Ini store,
 * and edits a human's weekly tournament planning. Menu actions arrive as CMenuItem.SAction, whose
 * pCfg holds positional parameters, and results go back into pCfg or into INI sections.
 * GetTrainPartner clears the display flags through SetDisplayFlag, then feeds each candidate to
 * AddTrainPartner, which uses those flags to skip repeats. TogglePlanning finds its tournament
 * through GetWeekTournamentBySlot, which refills m_TrnInWeek.
 */
using UnityEngine;
using System;
using System.IO;

partial class    CWorldTour
{
	/// <summary>
	/// Counts one candidate partner n and, among the candidates, keeps in the tree leaf of Param
	/// the one whose GetForces value is closest to HumanForce. A negative n marks a team trainer
	/// rather than a tour player, so trainers skip the eligibility checks and the display flag. A
	/// tour player is rejected when endurance is under 30, when incapacitated, or when already
	/// flagged in singles, which stops the same player being counted twice across the caller's
	/// loops.
	/// </summary>
	internal void	AddTrainPartner(int n, CParam Param, ref int NbPartner, ref int NbPartnerCPU, float HumanForce)
	{
		if (n >= 0)
		{
			if (GetPlayerBnk(n).Skill[(int)ESkill.e_S_Endurance] < 30 || GetPlayerTour(n).Incapacitated || GetPlayerTour(n).Compet[0].DisplayFlag)
				return;
		}

		// When Param is not a leaf, no best partner is tracked, but the counters below still
		// increase.
		CInterpreter.CTreeLeafIni	pLeaf = Param.m_Tree as CInterpreter.CTreeLeafIni;
		if (pLeaf != null)
			if (NbPartnerCPU > 0)
			{
				// While no CPU partner has been counted yet, each candidate overwrites the stored
				// value unconditionally; after that, a tour player replaces it only when closer in
				// strength. Example: with HumanForce 60, a stored player at 55 (distance 5) is
				// replaced by a new one at 62 (distance 2).
				int		NumPrevious = pLeaf.m_Cfg.GetInt();

				// A stored negative index is never replaced by this comparison, and a trainer
				// candidate never replaces a stored one.
				if (n >= 0 && NumPrevious >= 0)
				{
					float	PrevForces = Mathf.Abs(GetPlayerBnk(NumPrevious).GetForces() - HumanForce);
					float	NewForces = Mathf.Abs(GetPlayerBnk(n).GetForces() - HumanForce);

					if (NewForces < PrevForces)
						pLeaf.m_Cfg.SetValue(n);
				}
			}
			else
				pLeaf.m_Cfg.SetValue(n);

		NbPartner++;
		// NbPartnerCPU counts candidates that IsHuman rejects; GetTrainPartner uses it to decide
		// whether to retry with wider criteria.
		if (IsHuman(n) == false)
			NbPartnerCPU++;
		
		// Flagging the player makes any later call for the same player return early at the top
		// check.
		if (n >= 0)
			SetDisplayFlag(true, n);			
	}

	/// <summary>
	/// Searches both m_Davis entries over 128 team slots each and returns the first team whose
	/// Country matches, or null when none does.
	/// </summary>
	internal SDavisCup.STeam	GetDavisTeam(int Country)
	{
		for (int	n = 0; n < 2; n++)
			for (int m = 0; m < 128; m ++)
				if (m_Davis[n].Team[m].Country == Country)
					return m_Davis[n].Team[m];

		return null;
	}

	/// <summary>
	/// Builds the sparring-partner count for human NumPlayer and writes it to pCfg. pCfg slot 1 is
	/// the cap on partners, slot 2 holds the best-partner parameter, and slot 3 receives the number
	/// of team trainers. The first pass adds team sparring trainers and other training humans at
	/// the same location, then tour players from the Davis Cup team or from the current draw,
	/// limited to a rank window. If at most one CPU partner is found outside the coach center, the
	/// method calls itself with Recurs true, which relaxes the round and rank filters.
	/// </summary>
	internal void				GetTrainPartner(CMenuItem.SAction Action, bool Recurs = false)
	{
		int			NumPlayer = Action.pCfg.GetInt();
		int			MaxPlayer = Action.pCfg.GetInt(1);
		CParam		Param = Action.pCfg.GetParam(2);
		int			NbPartner = 0, NbPartnerCPU = 0;
		SPlayerTour	PlayerTour = GetHumanTour(NumPlayer);
		CPlayerBnk	PlayerBnk = GetHumanBnk(NumPlayer);
		CCoach.SHumanExtra	HumainExtra = GetHumanExtra(PlayerTour);
		float		HumanForce = PlayerBnk.GetForces();

		// Only the first pass resets state: the count, the best-partner parameter and every
		// singles display flag, so that players added in this pass can be detected as repeats.
		if (Recurs == false)
		{
			int				NbTeamPartner = 0;
			CCoach			pCoach = m_Coach[PlayerTour.CoachNum];
			Action.pCfg.SetValue(0);
			Param.SetValue((float)-1);
			SetDisplayFlag(false);

			// Only team trainers at the same location qualify, and only when their major or minor
			// skill is sparring partner.
			for (int n = 0; n < 31; n++)
			{
				CCoach.STeam	STeam = pCoach.m_Team[n];

				if (STeam.Num == -1 || STeam.AtTournament != HumainExtra.AtTournament)
					continue;
				STrainer	Trainer = m_Trainer[STeam.Num];
				if (Trainer.MajorSkill != ETrainerSkill.e_TS_SparringPartner && Trainer.MinorSkill != ETrainerSkill.e_TS_SparringPartner)
					continue;
				NbTeamPartner++;
				// Trainers are passed as negative codes offset by 2 plus es_NumForBank. With
				// es_NumForBank 10, trainer 3 becomes -15, which AddTrainPartner treats as a
				// trainer.
				AddTrainPartner(-(STeam.Num + 2 + es_NumForBank), Param, ref NbPartner, ref NbPartnerCPU, HumanForce);
			}

			CParam	ParamTeamPartner = Action.pCfg.GetParam(3);
			ParamTeamPartner.SetValue(NbTeamPartner);
			
			// Other humans count only if they have training hours and are at the same tournament
			// location.
			for (int n = 0; n < m_NbPlayerHuman; n++)
			{
				if (n == NumPlayer)
					continue;

				SPlayerTour	PlayerTourTmp = GetHumanTour(n);
				CCoach.SHumanExtra	HumainExtraTmp = GetHumanExtra(PlayerTourTmp);
				if (PlayerTourTmp.NbTrainingHour > 0 && HumainExtraTmp.AtTournament == HumainExtra.AtTournament)
					AddTrainPartner(GetHuman(n), Param, ref NbPartner, ref NbPartnerCPU, HumanForce);
			}
		}
		else
		{
			// The retry pass starts from the count stored in pCfg by the first pass instead of
			// resetting it, so new partners add to the earlier ones. Display flags set in the
			// first pass also stay set, so the same players are not counted again.
			NbPartner = Action.pCfg.GetInt(-1);
		}
			
		// Players in the coach center get only the trainer and human candidates above.
		if (PlayerTour.InCoachCenter == false)
		{
			// When the location resolves to a Davis Cup country, partners come from the human's
			// national team. Up to four entries are checked, skipping the human, empty slots and
			// other humans.
			if (GetDavisCupCountryFromLocation(HumainExtra.AtTournament) != null)
			{
				SDavisCup.STeam		STeam =  GetDavisTeam(PlayerBnk.Country);

				CAssert.Check(STeam != null);

				if (STeam != null)
					for (int n = 0; n < 4; n++)
					{
						int		Num = STeam.Player[n];
						
						if (Num == PlayerTour.TourNum || Num < 0 || IsHuman(Num))
							continue;

						AddTrainPartner(Num, Param, ref NbPartner, ref NbPartnerCPU, HumanForce);
						if (NbPartner >= MaxPlayer)
							break;
					}
			}
			else
			{
				// Otherwise the location is a tournament bank index, and BnkEnded means the
				// human's tournament is over.
				int			Bnk = HumainExtra.AtTournament;
				bool		BnkEnded = PlayerTour.TournamentBnk == -1;
				CAssert.Check(Bnk != -1);
				SCategory	Category = m_Category[m_TourBnk[Bnk].Category];
				CAssert.Check(Category.TypeNum != ECatType.e_Davis);
				
				// cat 0 is singles and cat 1 doubles, matching the Compet index.
				for (int cat = 0; cat < 2; cat++)
				{
					// Playing is true while the human has not lost in this category and the
					// tournament is still running. The rank window runs from half the rank minus
					// 10 up to twice the rank plus 25; for rank 40 that is 10 to 105.
					bool	Playing = PlayerTour.Compet[cat].LostRound == -1 && !BnkEnded;
					int		rank = PlayerTour.Compet[cat].Rank[PlayerBnk.Junior ? 1 : 0][0].Pos;
					int		RankLower = rank / 2 - 10;
					int		RankHigher = rank * 2 + 25;
					int		NumWeek;

					// Finds this week's draw for the bank; if there is none in this category, the
					// category is skipped.
					for (NumWeek = 0; NumWeek < es_MaxTournamentPerWeek; NumWeek++)
						if (m_TournamentOfWeek[NumWeek][cat].BnkNum == Bnk)
							break;
					if (NumWeek == es_MaxTournamentPerWeek)
						continue;
					STournamentWeek	TournOfWeek = m_TournamentOfWeek[NumWeek][cat];
					// Round is the round in which the human lost, taken from the career record
					// once the tournament has ended. While the human is playing, or after the end,
					// the draw's current round is compared instead.
					int		Round = BnkEnded ? PlayerBnk.Career[cat][0].LostRound : PlayerTour.Compet[cat].LostRound;
					int		RoundToCompare = BnkEnded || Playing ? TournOfWeek.Round : Round;
					int		NbMatch = TournOfWeek.NbMatch;
					// A human eliminated at round 1 or earlier of a main draw gets no partners
					// from this category.
					if (Playing == false && (Round <= 1 && TournOfWeek.Qualif == false))
						continue;
					if (RoundToCompare < 0)
					{
						CAssert.Check(RoundToCompare >= 0);
						RoundToCompare = TournOfWeek.Round;
					}
					// Converts the round into a count from the final and clamps it at 0, which is
					// how RoundToMatch is indexed.
					RoundToCompare = TournOfWeek.NbRound - RoundToCompare;
					if (RoundToCompare < 0)
					{
						CAssert.Check(RoundToCompare >= 0);
						RoundToCompare = 0;
					}
					// On the retry pass the search moves one round earlier and doubles the
					// matches, except in a Masters category past its first round. Example: index 2
					// becomes 1, and 4 matches become 8.
					if (Recurs)
						if (RoundToCompare != 0)
							if (Category.TypeNum != ECatType.e_Masters || TournOfWeek.Round == 1)
							{
								RoundToCompare--;
								NbMatch *= 2;
							}

					// For a human no longer playing, the match count comes from the draw size as
					// Draw / 2^(RoundToCompare + 1), so a 32 draw at index 1 gives 8 matches.
					if (Playing == false)
						NbMatch = TournOfWeek.Draw / (1 << (RoundToCompare + 1));
					int		FirstMatch = TournOfWeek.RoundToMatch[RoundToCompare];

					for (int nf = 0; nf < NbMatch; nf++)
					{
						// Unfinished matches that include the human, or in doubles include a
						// player whose partner is the human, are skipped, which keeps the human's
						// own pending match out of the list.
						SMatch	pMatch = TournOfWeek.Match[FirstMatch + nf];

						if (pMatch.Winner == -1)
							if (pMatch.Player[0] == PlayerTour.TourNum || pMatch.Player[1] == PlayerTour.TourNum)
								continue;
							else
								if (cat == 1)
								{
									int		player;

									for (player = 0; player < 2; player++)
										if (pMatch.Player[player] >= 0)
											if (GetPlayerTour(pMatch.Player[player]).Partner[0] == PlayerTour.TourNum)
												break;
									if (player < 2)
										continue;
								}
							
						// In doubles, cat2 also visits each listed player's partner through
						// Partner[0]; in singles only the listed player is visited.
						for (int np = 0; np < 2; np++)
							for (int cat2 = 0; cat2 < cat + 1; cat2++)
							{
								int		Player = pMatch.Player[np];
                                
								if (cat2 != 0)
									if (Player >= 0)
										Player = GetPlayerTour(Player).Partner[0];

								if (Player < 0 || IsHuman(Player))
									continue;

								// The candidate's rank is read at Rank index Category.Tour, while
								// the human's rank came from the junior flag; the retry pass
								// ignores the rank window.
								rank = GetPlayerTour(Player).Compet[cat].Rank[(int)Category.Tour][0].Pos;
								if (Recurs || (rank >= RankLower && rank <= RankHigher))
								{
									AddTrainPartner(Player, Param, ref NbPartner, ref NbPartnerCPU, HumanForce);
									// This break leaves only the cat2 loop; the checks that follow
									// stop the match and category loops once the cap is reached.
									if (NbPartner >= MaxPlayer)
										break;
								}
							}
						if (NbPartner >= MaxPlayer)
							break;
					}
					if (NbPartner >= MaxPlayer)
						break;
				}
			}
		}
		// Writes the final count into pCfg before any retry, and the retry reads it back.
		Action.pCfg.SetValue(NbPartner);
		
		// If  we don't found a reasonible number of sparring, recall the function
		if (NbPartnerCPU <= 1 && Recurs == false && PlayerTour.InCoachCenter == false)
			GetTrainPartner(Action, true);
	}
	
	/// <summary>
	/// Sets DisplayFlag in competition c for player i, or for all m_NbPlayerTotal players when i is
	/// -1. A c of 2 applies the value to both competitions by calling itself for 0 and then 1.
	/// </summary>
	internal void				SetDisplayFlag(bool Value, int i = -1, int c = 0)
	{
		if (c == 2)
		{
			SetDisplayFlag(Value, i, 0);
			SetDisplayFlag(Value, i, 1);
			return;
		}

		if (i != -1)
		{
			GetPlayerTour(i).Compet[c].DisplayFlag = Value;
		}
		else
		{
			for (i = 0; i < m_NbPlayerTotal; i++)
				GetPlayerTour(i).Compet[c].DisplayFlag = Value;
		}
	}

	/// <summary>
	/// Fills save-slot INI sections, named Info plus the slot number, from the .sav files in the
	/// profile folder or its WTA subfolder. Every slot first gets NameCode -1. A file that passes
	/// CheckSavValidity sets NameCode 0 and its header fields, a locked save sets -3 and raises
	/// WT_Intern Locked, and any other file sets -2. It also records whether the drive has at least
	/// 25 MB free.
	/// </summary>
	internal void				GetTourSavInfo(CMenuItem.SAction Action)
	{
		string				Info = Action.pCfg.GetString();
		int					NbSav = Action.pCfg.GetInt(1);
		bool				InWTA = Action.pCfg.GetBool(2);
		int					NumWTA = CToo.Index(InWTA);
		string				Path = CGameSys.m_Profile;

		if (InWTA)
			Path += "/WTA";

		for (int n = 0; n < NbSav; n++)
		{
			string				Section = Info + n;
			CToo.m_Ini.SetValue(CMenuManagerSys.GetIniText(Section), "NameCode", -1);
		}

		// The free-space check runs only for paths with a drive letter. Any exception from
		// DriveInfo turns the check off for later calls through DriveInfoAvailable.
		if (Path.Length > 2 && Path[1] == ':')
		{
			try
			{
				if (DriveInfoAvailable)
				{
					DriveInfo		di = new DriveInfo(Path);

					CToo.m_Ini.SetValue("WT_Intern", "SavEnoughSpace", (di.AvailableFreeSpace >= 25 * 1024 * 1024 ? true : false));
				}
			}
			catch
			{
				DriveInfoAvailable = false;
			}
		}
		// The needed space is reported as 25, and Locked is reset before the files are scanned.
		CToo.m_Ini.SetValue("WT_Intern", "SavNeededSpace", 25ul);
		CToo.m_Ini.SetValue("WT_Intern", "Locked", 0);

		string[]			Files = CTooFile.FindFilesDirect(Path, "*.sav", true);

		for (int n = 0; n < Files.Length; n++)
		{
			string name = Files[n];
			// m_SaveHeader is shared, and the branches below read whatever it holds after this
			// call.
			CTooFile	pFile = CheckSavValidity(name, m_SaveHeader, InWTA ? 1 : 0);
			name = CTooFile.GetName(name);
			
			int			Index;
						
			// A name that starts with Tour and is longer than six characters maps to the slot
			// given by its fifth and sixth characters read as two digits, so Tour07x gives 7.
			// Other names map to slot NbSav - 1.
			if (CToo.StartsWith(name, "Tour", 0) == true && name.Length > 6)
			{
				Index = (name[4] - '0') * 10 + (name[5] - '0');
			}
			else
			{
				Index = NbSav - 1;
			}
			
			string				pSection = Info + Index;
			CTooIni.CSection	pSectNameCode = CToo.m_Ini.FindSection(CMenuManagerSys.GetIniText(pSection), true);

			if (pFile != null)
			{
				if (pSectNameCode != null)
				{
					pSectNameCode.SetValue("Name", m_SaveHeader.ShortName, CToo.m_Ini);
					pSectNameCode.SetValue("NameCode", 0, CToo.m_Ini);
					pSectNameCode.SetValue("Year", m_SaveHeader.RealYear, CToo.m_Ini);
					// Week 0 is shown as 52.
					pSectNameCode.SetValue("Week", m_SaveHeader.Week != 0 ? m_SaveHeader.Week : 52, CToo.m_Ini);
					pSectNameCode.SetValue("Day", m_SaveHeader.Day, CToo.m_Ini);
					// c is clamped to 0 or 1 before it is passed on as the category index.
					m_SaveHeader.c = (sbyte)Mathf.Clamp((int)m_SaveHeader.c, 0, 1);
					// The round is computed only when the save's bank version is 2 and matches the
					// bank loaded for this tour; otherwise -1 is stored. TrnBnkNum is clamped to
					// the bounds of the bank array.
					Index = m_SaveHeader.BankVersion == 2 && m_SaveHeader.BankVersion == m_BankVersion[NumWTA] ? GetDisplayRound(m_SaveHeader.Round,
						m_SaveHeader.Qualif, m_SaveHeader.c, m_TourBnkAll[NumWTA][Mathf.Clamp((int)m_SaveHeader.TrnBnkNum, 0, m_TourBnkAll[NumWTA].Length -1)], false, 0, false) : -1;
					pSectNameCode.SetValue("Round", Index, CToo.m_Ini);
					DateTime	T = m_SaveHeader.Time;
					// Formats the save time as yy/mm/dd hh:mm with two-digit fields.
					string		Time = string.Format("{0:D2}/{1:D2}/{2:D2} {3:D2}:{4:D2}", T.Year % 100, T.Month, T.Day, T.Hour, T.Minute);
					pSectNameCode.SetValue("Time", Time, CToo.m_Ini);
					pFile.Close();
				}
			}
			else if (Locked(m_SaveHeader))
			{
				CToo.m_Ini.SetValue("WT_Intern", "Locked", true);
				if (pSectNameCode != null)
					pSectNameCode.SetValue("NameCode", -3, CToo.m_Ini);
			}
			else if (pSectNameCode != null)
				pSectNameCode.SetValue("NameCode", -2, CToo.m_Ini);
		}
		
		// UnLock runs once after the scan if any save was found locked.
		if (CToo.m_Ini.GetBool("WT_Intern", "Locked", false))
			UnLock(true);
	}

	/// <summary>
	/// Walks Slot steps through the tournaments of successive weeks, starting at Week. It returns
	/// the tournament index at that step from m_TrnInWeek, or the position within the week when
	/// ReturnIndex is set. Week is advanced in place and wraps from 52 to 1, so the caller learns
	/// the week. Example: with weeks holding 2 and 3 tournaments, slots 0 and 1 fall in the first
	/// week and slot 2 gives position 0 of the next week.
	/// </summary>
	internal int				GetWeekTournamentBySlot(int HumanNum, ref int Week, int Slot, bool ReturnIndex = false, ETour Tour = ETour.e_Tour_All, int TypeRankFilterLow = -1, int TypeRankFilterHigh = -1)
	{
		bool		FirstWeek = true;
		int			NumWeek = 0, Max = 2;

		do
		{
			NumWeek++;
			if (NumWeek >= Max)
			{
				FirstWeek = true;
				Week++;
				if (Week == 53)
					Week = 1;
			}
			if (FirstWeek)
			{
				// Week 52 while the global week is 0 counts as empty: Max is 0 and the first entry
				// is -1, so a slot landing there returns -1.
				if (Week == 52 && m_Global.Week == 0)
				{
					Max = 0;
					m_TrnInWeek[0] = -1;
				}
				else
					Max = GetTournamentForWeek(Week, false, HumanNum, Tour, 0, TypeRankFilterLow, TypeRankFilterHigh);
				NumWeek = 0;
				FirstWeek = false;
			}
		}
		while (Slot-- > 0);
		CAssert.Check(NumWeek < es_MaxTournamentPerWeek);
		if (ReturnIndex)
			return NumWeek;
		return m_TrnInWeek[NumWeek];
	}

	/// <summary>
	/// Menu entry that reads the human, tournament type, week, slot, cancel fee, tour and two rank
	/// filters from pCfg, toggles the planning, then recalculates that human's tournament limit.
	/// The tour value is clamped to -1..1 before the cast.
	/// </summary>
	internal void				TogglePlanning(CMenuItem.SAction Action)
	{
		int		HumanNum = Action.pCfg.GetInt(0);
		int		Week = Action.pCfg.GetInt(2);
		int		Tournament = Action.pCfg.GetInt(1);
		int		Slot = Action.pCfg.GetInt(3);
		int		Cancel = Action.pCfg.GetInt(4);
		int		NumTour = Action.pCfg.GetInt(6);
		int		NumRank = Action.pCfg.GetInt(7);
		ETour	Current = (ETour)Mathf.Clamp(Action.pCfg.GetInt(5), -1, 1);

		TogglePlanning(HumanNum, Tournament, Week, Slot, Cancel, Current, NumTour, NumRank);
		SPlayerTour	PlayerTour = GetHumanTour(HumanNum);
		CPlayerBnk	PlayerBnk = GetPlayerBnk(PlayerTour.TourNum);
		CCoach.SHumanExtra		HumanExtra = GetHumanExtra(PlayerTour);
		CalculateTournamentLimit(PlayerBnk, HumanExtra);
	}

	/// <summary>
	/// Switches singles (Type 0) or doubles (Type 1) registration for one tournament in a human's
	/// weekly planning. A Slot of 0 or more selects the tournament through GetWeekTournamentBySlot,
	/// and a negative Slot encodes the index directly as -(index + 1), so -1 means index 0. Picking
	/// a different tournament clears the week's flags, and doubles choices are copied to a human
	/// partner. For two-week tournaments, the next week's entries are toggled by recursion.
	/// </summary>
	internal void				TogglePlanning(int HumanNum, int Type, int Week, int Slot, int CancelFee = 0, ETour Tour = ETour.e_Tour_All, int TypeRankFilterLow = -1, int TypeRankFilterHigh = -1)
	{
		int				TournamentIndex;

		if (Slot >= 0)
		{
			TournamentIndex = GetWeekTournamentBySlot(HumanNum, ref Week, Slot, false, Tour, TypeRankFilterLow, TypeRankFilterHigh);
			if (TournamentIndex == -1)
			{
				CAssert.Check(false);
				return;
			}
		}
		else
			TournamentIndex = -Slot - 1;
		STournamentBnk	pBnk = GetTourBnk(TournamentIndex);
		// Week -1 skips this consistency check; the planning week always comes from the bank.
		CAssert.Check(Week == -1 || Week == pBnk.Week);
		SPlayerTour		PlayerTour = GetHumanTour(HumanNum);
		CCoach.SHumanExtra		HumainExtra = GetHumanExtra(PlayerTour);
		CCoach.SHumanExtra.SPlanning	HumainExtraPlanning = HumainExtra.Planning[pBnk.Week];

		if (CancelFee != 0)
		{
			// The cancel fee applies only when the toggled type is already set in this week's
			// planning.
			if ((Type == 0 && HumainExtraPlanning.Single) || (Type == 1 && HumainExtraPlanning.Double))
			{
				int				Found;
				CAssert.Check(PlayerTour.TournamentBnk != TournamentIndex);
				// Looks the tournament up among next week's draws; removal is skipped if it is not
				// found, but the fee is still paid.
				for (Found = 0; Found < es_MaxTournamentPerWeek; Found++)
				{
					STournamentWeek	pWeek = m_TournamentOfNextWeek[Found][Type];
					if (pWeek.BnkNum == TournamentIndex)
						break;
				}
				if (Found < es_MaxTournamentPerWeek)
					RemovePlayerFromTournament(PlayerTour.TourNum, ECatType.e_None, Type, -1, true, -1 ,Found);
				Pay(HumainExtra, EMoney.e_MA_Taxes, CancelFee);
			}
		}

		// Moving to another tournament while holding a doubles entry with a human partner drops
		// the partner's doubles flag for that week, and clears the partner's tournament when no
		// flag remains.
		if (HumainExtraPlanning.Tournament != -1 && HumainExtraPlanning.Tournament != TournamentIndex && HumainExtraPlanning.Double && IsHuman(PlayerTour.Partner[1]))
		{
			SPlayerTour				PartnerTour = GetPlayerTour(PlayerTour.Partner[1]);
			CCoach.SHumanExtra.SPlanning		PartnerExtraPlanning = GetHumanExtra(PartnerTour).Planning[pBnk.Week];

			if (HumainExtraPlanning.Double)
			{
				CAssert.Check(PartnerExtraPlanning.Tournament == HumainExtraPlanning.Tournament);
				if (PartnerExtraPlanning.Tournament == HumainExtraPlanning.Tournament)
				{
					PartnerExtraPlanning.Double = false;
					if (PartnerExtraPlanning.Single == false && PartnerExtraPlanning.Double == false)
						PartnerExtraPlanning.Tournament = -1;
				}
			}
		}
		
		// Flags belong to the stored tournament, so they are reset when it changes; the toggle
		// below then turns the chosen type on.
		if (HumainExtraPlanning.Tournament == -1 || HumainExtraPlanning.Tournament != TournamentIndex)
			HumainExtraPlanning.Double = HumainExtraPlanning.Single = false;

		HumainExtraPlanning.Tournament = (short)TournamentIndex;

		if (Type == 0)
			HumainExtraPlanning.Single = !HumainExtraPlanning.Single;
		else
		{
			HumainExtraPlanning.Double = !HumainExtraPlanning.Double;
		
			SCategory	Category = m_Category[pBnk.Category];

			// A human partner mirrors the doubles flag except in Davis Cup and Masters categories.
			// The partner's tournament is set to this one, or cleared when both of the partner's
			// flags are off.
			if (IsHuman(PlayerTour.Partner[1]) && Category.TypeNum != ECatType.e_Davis && Category.TypeNum != ECatType.e_Masters)
			{
				SPlayerTour				PartnerTour = GetPlayerTour(PlayerTour.Partner[1]);
				CCoach.SHumanExtra.SPlanning		PartnerExtraPlanning = GetHumanExtra(PartnerTour).Planning[pBnk.Week];

				if (PartnerExtraPlanning.Tournament == -1 || (PartnerExtraPlanning.Tournament != TournamentIndex && HumainExtraPlanning.Double))
					PartnerExtraPlanning.Double = PartnerExtraPlanning.Single = false;
				CAssert.Check(PartnerExtraPlanning.Double == !HumainExtraPlanning.Double);
				PartnerExtraPlanning.Double = HumainExtraPlanning.Double;
				if (PartnerExtraPlanning.Single == false && PartnerExtraPlanning.Double == false)
					PartnerExtraPlanning.Tournament = -1;
				else
					PartnerExtraPlanning.Tournament = HumainExtraPlanning.Tournament;
			}
		}
		// A week with no flag set holds no tournament. When either category spans two weeks, the
		// next week's existing entries are toggled through negative Slot codes for their own
		// tournament, which flips set flags off.
		if (HumainExtraPlanning.Single == false && HumainExtraPlanning.Double == false)
			HumainExtraPlanning.Tournament = -1;
		else if (pBnk.NbWeek[0] == 2 || pBnk.NbWeek[1] == 2)
		{
			// Week 52 wraps to 1; other weeks add one.
			int								NextWeek = pBnk.Week % 52 + 1;
			CCoach.SHumanExtra.SPlanning	NextPlanning = HumainExtra.Planning[NextWeek];
			if (NextPlanning.Tournament != -1)
			{
				if (NextPlanning.Single)
					TogglePlanning(HumanNum, 0, NextWeek, -(NextPlanning.Tournament + 1), 0, (ETour)(-1), -1, -1);
				if (NextPlanning.Double)
					TogglePlanning(HumanNum, 1, NextWeek, -(NextPlanning.Tournament + 1), 0, (ETour)(-1), -1, -1);
			}
		}
	}
	
	/// <summary>
	/// Copies the human's sponsor contract, objective and reputation into INI section Info. The
	/// sponsor name and advantage are written only when a sponsor is set, and the objective details
	/// only when an objective is also set.
	/// </summary>
	internal void				GetSponsorInfo(CMenuItem.SAction Action)
	{
		int				HumanNum = Action.pCfg.GetInt();
		string			Info = Action.pCfg.GetString(1);
		SPlayerTour		PlayerTour = GetHumanTour(HumanNum);
		CCoach.SHumanExtra		HumanExtra = GetHumanExtra(PlayerTour);
		CToo.m_Ini.SetValue(Info, "Sponsor", HumanExtra.Sponsor);
		CToo.m_Ini.SetValue(Info, "SponsorWage", HumanExtra.SponsorWage);
		CToo.m_Ini.SetValue(Info, "SponsorNbWeek", HumanExtra.SponsorNbWeek);
		CToo.m_Ini.SetValue(Info, "SponsorTaxes", HumanExtra.SponsorTaxes);
		// With weeks remaining, SponsorTotalWeek is written as it is. Otherwise it is written in
		// years when it is 52 or more (LgtYear 1, so 78 weeks gives 1.5), and in months below that
		// (LgtYear 0, integer maths, so 26 weeks gives 6).
		if (HumanExtra.SponsorNbWeek != 0)
			CToo.m_Ini.SetValue(Info, "SponsorTotalWeek", HumanExtra.SponsorTotalWeek);
		else
			if (HumanExtra.SponsorTotalWeek >= 52)
			{
				CToo.m_Ini.SetValue(Info, "LgtYear", 1);
				CToo.m_Ini.SetValue(Info, "SponsorTotalWeek", HumanExtra.SponsorTotalWeek / 52f);
			}
			else
			{
				CToo.m_Ini.SetValue(Info, "LgtYear", 0);
				CToo.m_Ini.SetValue(Info, "SponsorTotalWeek", 12 * HumanExtra.SponsorTotalWeek / 52);
			}
		CToo.m_Ini.SetValue(Info, "Objective", (int)HumanExtra.Objective);
		CToo.m_Ini.SetValue(Info, "NbObjective", (int)HumanExtra.NbObjective);
		CToo.m_Ini.SetValue(Info, "NbObjectiveDone", (int)HumanExtra.NbObjectiveDone);

		CToo.m_Ini.SetValue(Info, "ObjectiveWage", (int)HumanExtra.ObjectiveWage);
		// These later writes replace the numeric wage values written above with formatted strings.
		CToo.m_Ini.SetValue(Info, "SponsorWage", CToo.FormatNumber(HumanExtra.SponsorWage));
		CToo.m_Ini.SetValue(Info, "ObjectiveWage", CToo.FormatNumber(HumanExtra.ObjectiveWage));
		
		float	Value = GetTotalReputation(PlayerTour);
		float	maxReputation = m_Reputation[1] / (m_Reputation[2] * (1f - m_Reputation[0]));

		// The shown reputation is the square root of its fraction of maxReputation, clamped to
		// 0..1 and scaled to 0..100, so a quarter of the maximum shows as 50.
		Value = (Mathf.Sqrt(Mathf.Clamp(Value / maxReputation, 0f, 1f))) * 100f;
		CToo.m_Ini.SetValue(Info, "Reputation", Value);

		if (HumanExtra.Sponsor == -1)
			return;
		SSponsor		Sponsor = m_Sponsor[HumanExtra.Sponsor];

		CToo.m_Ini.SetValue(Info, "SponsorName", Sponsor.pName);
		CToo.m_Ini.SetValue(Info, "SponsorAdvantage", (int)Sponsor.Advantage);
		if (HumanExtra.Objective == -1)
			return;
		SObjective		Objective = m_Objective[HumanExtra.Objective];

		CToo.m_Ini.SetValue(Info, "ObjectiveTrnType", (int)Objective.TournamentType);
		CToo.m_Ini.SetValue(Info, "ObjectiveRound", Objective.Round);
		CToo.m_Ini.SetValue(Info, "ObjectiveNum", Objective.Num);
	}

	/// <summary>
	/// Writes three columns of formatted accounting entries into sections Info, Info52 and Info01.
	/// The columns come from Accounting rows 1 and 2, and from row 3 plus the offset of the year in
	/// pCfg slot 4 from StartYear, so StartYear + 2 reads row 5. The entry count is
	/// es_NbWeekLookingForCoach, and m_AccountingEntry supplies the key names.
	/// </summary>
	internal void				GetAccountingInfo(CMenuItem.SAction Action)
	{
		int				HumanNum = Action.pCfg.GetInt();
		int				YearIndex = Action.pCfg.GetInt(4) - m_Global.StartYear;
		string			Info = Action.pCfg.GetString(1);
		string			Info52 = Action.pCfg.GetString(2);
		string			Info01 = Action.pCfg.GetString(3);
		SPlayerTour		PlayerTour = GetHumanTour(HumanNum);
		CCoach.SHumanExtra		HumanExtra = GetHumanExtra(PlayerTour);

		for (int n = 0; n < es_NbWeekLookingForCoach; n++)
		{
			CToo.m_Ini.SetValue(Info, m_AccountingEntry[n], CToo.FormatNumber(HumanExtra.Accounting[1, n]));
			CToo.m_Ini.SetValue(Info52, m_AccountingEntry[n], CToo.FormatNumber(HumanExtra.Accounting[2, n]));
			CToo.m_Ini.SetValue(Info01, m_AccountingEntry[n], CToo.FormatNumber(HumanExtra.Accounting[3 + YearIndex, n]));
		}
	}
	
	/// <summary>
	/// Marks the human as switched to pro, stamps the date as YearIndex * 100 + Week (year index 3,
	/// week 12 gives 312), and sets up the player's bank data for the current year. Humans with
	/// HumanNum above 0 also get new goals from GetCoachGoal. Junior registrations are then
	/// removed, and the active players are recomputed in loading mode.
	/// </summary>
	internal void				GoPro(CMenuItem.SAction Action)
	{
		int				HumanNum = Action.pCfg.GetInt();
		SPlayerTour		PlayerTour = GetHumanTour(HumanNum);
		CPlayerBnk		PlayerBnk = GetHumanBnk(HumanNum);
		CCoach.SHumanExtra		HumanExtra = GetHumanExtra(PlayerTour);

		HumanExtra.SwitchedToPro = true;
		HumanExtra.SwitchedToProDate = m_Global.YearIndex * 100 + m_Global.Week;
		PlayerBnk.DynamicSetup(m_Global.StartYear + m_Global.YearIndex);
		if (PlayerTour.HumanNum > 0)
		{
			int		Param1, Param2, Param3;
			bool	Param4;

			GetCoachGoal(PlayerBnk, out Param1, out Param2, out Param3, out Param4);
			HumanExtra.GoalRank = (short)Param1;
			HumanExtra.DropRank = (short)Param2;
			HumanExtra.GoalCompet = (byte)Param3;
			HumanExtra.GoalTour = Param4 ? ETour.e_Tour_Junior : ETour.e_Tour_Pro;
		}
		UnregisterAllJuniorTournament(PlayerTour);
		SetActivePlayers(CWorldTour.ESapMode.e_SAP_Loading);
	}

	/// <summary>
	/// Clears every planning entry from index 0 to 52 whose tournament belongs to a junior-tour
	/// category and keeps the others. The player must be human.
	/// </summary>
	internal void				UnregisterAllJuniorTournament(SPlayerTour p)
	{
		CAssert.Check(p.Human);
		CCoach.SHumanExtra	pHumain = GetHumanExtra(p);

		for (int n = 0; n <= 52; n++)
		{
			CCoach.SHumanExtra.SPlanning	pPlanning = pHumain.Planning[n];
			if (pPlanning.Tournament == -1)
				continue;
			STournamentBnk	Bnk = GetTourBnk(pPlanning.Tournament);
			SCategory		Category = m_Category[Bnk.Category];
			if (Category.Tour != ETour.e_Tour_Junior)
				continue;
			pPlanning.Single = pPlanning.Double = false;
			pPlanning.Tournament = -1;
		}
	}

	/// <summary>
	/// Counts trainers for the menu and writes the count to pCfg. SkillType -1 counts the filled
	/// slots in the current coach's team, 0 counts every trainer available by this real year, and
	/// any other value counts available trainers with that major or minor skill.
	/// </summary>
	internal void				GetNbTrainer(CMenuItem.SAction Action)
	{
		int					SkillType = Action.pCfg.GetInt();
		CCoach				pCoach = m_Coach[m_CurrentCoach];
		int					Nb;
		int					NbStaff = 0;
		
		if (SkillType == -1)
		{
			for (Nb = 0; Nb < 31; Nb++)
				if (pCoach.m_Team[Nb].Num != -1)
					NbStaff++;
		}
		else
		{
			for (Nb = 0; Nb < m_NbTrainer; Nb++)
			{
				STrainer		Trainer = m_Trainer[Nb];

				if (SkillType != 0 && (int)Trainer.MajorSkill != SkillType && (int)Trainer.MinorSkill != SkillType)
					continue;

				if (Trainer.FromYear > m_Global.RealYear)
					continue;
				NbStaff++;
			}
		}
		Action.pCfg.SetValue(NbStaff);
	}

	/// <summary>
	/// Turns a list position into a trainer index, using the same filters as GetNbTrainer so that
	/// position Num maps to the Num-th match. Example: with FilterType -1, team slots 0 and 2
	/// filled and Num 1, it returns the trainer in slot 2. If no match is reached, the leftover
	/// count is returned; the result is clamped to 0..80.
	/// </summary>
	internal int FilterTrainerIndex(int Num, int FilterType)
	{
		CCoach	pCoach = m_Coach[m_CurrentCoach];
		
		if (FilterType == -1)
		{
			for (int n = 0; n < 31; n++)
				if (pCoach.m_Team[n].Num != -1)
					if (Num <= 0)
					{
						Num = pCoach.m_Team[n].Num;
						break;
					}
					else
						Num--;
		}
		else
		{
			for (int n = 0; n < m_NbTrainer; n++)
			{
				STrainer		Trainer = m_Trainer[n];

				if (FilterType != 0 && (int)Trainer.MajorSkill != FilterType && (int)Trainer.MinorSkill != FilterType)
					continue;

				if (Trainer.FromYear > m_Global.RealYear)
					continue;

				if (Num <= 0)
				{
					Num = n;
					break;
				}
				else
					Num--;
			}
		}

		return Mathf.Clamp(Num, 0, 80);
	}

	/// <summary>
	/// Fills INI section Info with one trainer's details. pCfg slot 0 is the list position and slot
	/// 1 the filter, as in GetNbTrainer; with filter -1, slot 3 picks the coached player whose bit
	/// is tested in PayFor and TravelWith. Index 80, or m_NbTrainer, stands for the coach entry and
	/// sets Coach. CanHire is 0 for a trainer already in the team and 2 when the team is full.
	/// </summary>
	internal void				GetTrainerInfo(CMenuItem.SAction Action)
	{
        int SlotNum = Action.pCfg.GetInt();
        int FilterType = Action.pCfg.GetInt(1);
        string Info = Action.pCfg.GetString(2);
        CCoach pCoach = m_Coach[m_CurrentCoach];
        int TmpExtraParam = FilterType == -1 ? Action.pCfg.GetInt(3) : 0;

        CTooIni.CSection pInfo = CToo.m_Ini.FindSection(Info, true);
        SlotNum = FilterTrainerIndex(SlotNum, FilterType);
        if (SlotNum == m_NbTrainer || SlotNum == 80)
        {
            CToo.m_Ini.SetValue(Info, "Coach", true);
            SlotNum = 80;
        }
        else
        {
            CToo.m_Ini.SetValue(Info, "Coach", 0);
        }
        STrainer Trainer = m_Trainer[SlotNum];
        int TeamNum = pCoach.GetTrainerIndex(SlotNum);

        // The number of extra hires grows with charisma above es_MinSat and reaches 3 when
        // m_Charisma is 1; below es_MinSat it is 0.
        int NbMaxCoachPerPlayer = Mathf.Max(0, Mathf.RoundToInt(3f * (pCoach.m_Charisma - es_MinSat) / (1 - es_MinSat)));
        if (TeamNum != -1) //Already in game
        {
            CCoach.STeam Team = pCoach.m_Team[(int)TeamNum];
            pInfo.SetValue("CanHire", 0, CToo.m_Ini);
            CToo.m_Ini.SetValue(Info, "CurrentLocation", GetDavisCupCountryFromLocation(Team.AtTournament) ?? (Team.AtTournament != -1 ? m_TourBnk[(int)Team.AtTournament].Name : m_pCoachCenter.GetText(false)));
        }
        else
        {
            // Team capacity is three trainers per player plus that bonus.
            if (pCoach.m_NbTeam < pCoach.m_NbPlayer * 3 + NbMaxCoachPerPlayer)
            {
                int i;

                for (i = 0; i < pCoach.m_NbPlayer; i++)
                    if (pCoach.m_Player[i].Cash >= Trainer.WeeklyWage)
                        break;
                if (i == (int)pCoach.m_NbPlayer)
                    pInfo.SetValue("CanHire", 1, CToo.m_Ini);
                else
                    pInfo.SetValue("CanHire", 0, CToo.m_Ini);
            }
            else
            {
                pInfo.SetValue("CanHire", 2, CToo.m_Ini);
                CToo.m_Ini.SetValue(Info, "MaxTrainerPerPlayer", 3);
            }
        }
        CToo.m_Ini.SetValue(Info, "InTeam", TeamNum != -1 ? true : false);
        CToo.m_Ini.SetValue(Info, "Name", Trainer.Name);
        CToo.m_Ini.SetValue(Info, "NameS", Trainer.ShortName);
        CToo.m_Ini.SetValue(Info, "NameVS", Trainer.VeryShortName);
        CToo.m_Ini.SetValue(Info, "MajorSkillNum", (int)Trainer.MajorSkill);
        CToo.m_Ini.SetValue(Info, "MinorSkillNum", (int)Trainer.MinorSkill);
        CToo.m_Ini.SetValue(Info, "MajorSkillBonus", (int)Trainer.SkillLevel[0]);
        CToo.m_Ini.SetValue(Info, "MinorSkillBonus", (int)Trainer.SkillLevel[1]);
        CToo.m_Ini.SetValue(Info, "OtherSkillsBonus", (int)Trainer.SkillLevel[2]);
        CToo.m_Ini.SetValue(Info, "WeeklyWage", (int)Trainer.WeeklyWage);
        // Plane codes 4 and 2 map to 2 and 1, and anything else to 0. Hotel codes 4 and 2 map to 5
        // and 3, and anything else to 1.
        CToo.m_Ini.SetValue(Info, "Plane", Trainer.Plane == 4 ? 2 : Trainer.Plane == 2 ? 1 : 0);
        CToo.m_Ini.SetValue(Info, "Hotel", Trainer.Hotel == 4 ? 5 : Trainer.Hotel == 2 ? 3 : 1);
        CToo.m_Ini.SetValue(Info, "MajorType", (int)GetType(Trainer.MajorSkill));
        CToo.m_Ini.SetValue(Info, "MinorType", (int)GetType(Trainer.MinorSkill));

        if (FilterType == -1)
        {
            CCoach.STeam Team = pCoach.m_Team[(int)TeamNum];
            // PayFor and TravelWith are bit masks over the coach's players, and bit TmpExtraParam
            // is the selected player. OnlyOnePayFor is true when that bit is the only one set, or
            // when none is.
            int PayFor = Team.PayFor & (1 << TmpExtraParam);

            CToo.m_Ini.SetValue(Info, "PayFor", PayFor != 0 ? true : false);
            CToo.m_Ini.SetValue(Info, "OnlyOnePayFor", PayFor == Team.PayFor);
            CToo.m_Ini.SetValue(Info, "TravelWith", (Team.TravelWith & (1 << TmpExtraParam)) != 0 ? true : false);
            // When the trainer does not travel with this player, NbTeamOnTravel counts the team
            // members who do; otherwise it is -1.
            if ((Team.TravelWith & (1 << TmpExtraParam)) == 0)
            {
                int NbTeamOnTravel = 0;
                int i;

                for (i = 0; i < 31; i++)
                    if (pCoach.m_Team[i].Num != -1 && (pCoach.m_Team[i].TravelWith & (1 << TmpExtraParam)) != 0)
                        NbTeamOnTravel++;
                CToo.m_Ini.SetValue(Info, "NbTeamOnTravel", NbTeamOnTravel);
            }
            else
                CToo.m_Ini.SetValue(Info, "NbTeamOnTravel", -1);
            // CantPay splits the wage among the players already paying plus the selected one, so
            // with two payers the selected player needs WeeklyWage / 3.
            if (PayFor == 0)
            {
                int NbPlayer = 1;
                int i;

                for (i = 0; i < pCoach.m_NbPlayer; i++)
                    if ((Team.PayFor & (1 << i)) != 0)
                        NbPlayer++;

                CToo.m_Ini.SetValue(Info, "CantPay", (pCoach.m_Player[TmpExtraParam].Cash < Trainer.WeeklyWage / NbPlayer));
            }
            else
                CToo.m_Ini.SetValue(Info, "CantPay", false);
            if (Team.AtTournament == -1 && pCoach.m_Player[TmpExtraParam].AtTournament == -1)
                CToo.m_Ini.SetValue(Info, "Travelling", false);
            else
                CToo.m_Ini.SetValue(Info, "Travelling", true);
        }
        else
            CToo.m_Ini.SetValue(Info, "Travelling", TeamNum != -1 && pCoach.m_Team[TeamNum].AtTournament != -1);
	}

	/// <summary>
	/// Maps four support skills to the skill type shown for them: physiotherapist to rally,
	/// sparring partner to service, assistant to special shots and aging specialist to volley.
	/// Every other skill gives e_TS_None.
	/// </summary>
	internal ETrainerSkill		GetType(ETrainerSkill TrainerSkill)
	{
		switch (TrainerSkill)
		{
			case	ETrainerSkill.e_TS_Physiotherapist:

				return ETrainerSkill.e_TS_Rally;
			
			case	ETrainerSkill.e_TS_SparringPartner:

				return ETrainerSkill.e_TS_Service;
			
			case	ETrainerSkill.e_TS_Assistant:

				return ETrainerSkill.e_TS_SpecialShots;
			
			case	ETrainerSkill.e_TS_AgingSpecialist:

				return ETrainerSkill.e_TS_Volley;

			default:
		
				return ETrainerSkill.e_TS_None;
		}
	}
}
