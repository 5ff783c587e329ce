/*
 * Handles the coach's side of the world tour: hiring and firing support-team trainers, signing and
 * releasing players, recording contract history, and reporting coach, contract and end-of-game
 * figures to the menus. Every method works on the coach at m_CurrentCoach, and most take their
 * arguments from the menu action's config and write results back into it or into the shared ini.
 * Team slots track their players as bit masks (PayFor, TravelWith), where bit p stands for the
 * coach's p-th player. Because of that, RecruitPlayer, ReleasePlayer and SwapPlayerOrder must keep
 * these masks, each player's HumanNum and the m_Player order in step with one another.
 */
using System;

using UnityEngine;

internal partial class CWorldTour
{
	/// <summary>
	/// Toggles a trainer: if the filtered trainer index already fills a team slot it is paid off
	/// and removed; otherwise it takes the first free slot. Config param 0 is the trainer index and
	/// param 1 the wage.
	/// </summary>
	internal void HireFire(CMenuItem.SAction Action)
	{
		int TrainerIndex	= Action.pCfg.GetInt(0);
		int Wage			= Action.pCfg.GetInt(1);

		TrainerIndex		= FilterTrainerIndex(TrainerIndex, Wage);
		CCoach C			= m_Coach[m_CurrentCoach];
		int TeamNum			= C.GetTrainerIndex(TrainerIndex);
		// GetTrainerIndex returns the team slot holding this trainer, or -1 when the trainer is
		// not hired.
		if(TeamNum != -1)		
		{
			C.PayTrainer(TeamNum, true);

			// Num is checked again after PayTrainer, and the team count is decremented only if the
			// slot is still occupied, so a slot already emptied is never counted twice.
			if(C.m_Team[TeamNum].Num != -1)
			{
				C.m_Team[TeamNum].Num	= -1;
				C.m_NbTeam--;
			}

			CToo.m_Ini.SetValue("WT_Intern", "Hired1stType", -1.0);	// Hire causes this!
		}
		else
		{
			// Slots 0 to 30 are scanned and only the first empty slot (Num == -1) is taken; the
			// loop stops there.
			for(int r = 0; r < 31; r++)
			{
				CCoach.STeam T		= C.m_Team[r];
				if(T.Num == -1)
				{
					T.Num			= (sbyte)TrainerIndex;
					T.AtTournament	= -1;
					T.PayFor = T.TravelWith = 0;

					// A new trainer is paid by every player whose Cash is positive, one bit per
					// player. For example, players 0 and 2 with cash give PayFor = 0b101.
					for(int p = 0; p < C.m_NbPlayer; p++)
					{
						if(C.m_Player[p].Cash > 0)
							T.PayFor |= (short)(1 << p);
					}

					C.m_NbTeam++;
					if(C.m_NbTeam == 5)
						CAchievements.UnlockAchievement(EAchievement.e_AI_5Assist);

					break;
				}
			}// w

			// 1stTypeBonus
			STrainer E		= m_Trainer[TrainerIndex];
			// m_Trainer1st keeps one bit per trainer skill type. "Hired1stType" gets the type
			// index only the first time that type is hired, and -1 on later hires and on fires.
			int SkillIndex	= (int)GetType(E.MajorSkill);
			if((C.m_Trainer1st & 1 << SkillIndex) == 0)
			{
				C.m_Trainer1st |= 1 << SkillIndex;
				CToo.m_Ini.SetValue("WT_Intern", "Hired1stType", (double)SkillIndex);	// Hire causes this!				
			}
			else
			{
				CToo.m_Ini.SetValue("WT_Intern", "Hired1stType", -1.0);	// Hire causes this!
			}
		}
	}// HireFireTrainer

	/// <summary>
	/// Changes one player's relation to an already hired trainer. In travel mode the trainer
	/// travels with that player alone, who then also pays. In mode 0 the player's pay bit is
	/// flipped.
	/// </summary>
	internal void ToogleTeamWageTravel(CMenuItem.SAction Action)
	{
		int				TrainerIndex		= Action.pCfg.GetInt(0);		
		int				PlayerNum			= Action.pCfg.GetInt(1);
		ETeamSelectMode	Mode				= (ETeamSelectMode)Action.pCfg.GetInt(2);

		CCoach	C					= m_Coach[m_CurrentCoach];
		TrainerIndex				= FilterTrainerIndex(TrainerIndex, -1);
		int TeamIndex				= C.GetTrainerIndex(TrainerIndex);
			
		CAssert.Check(TeamIndex != -1, "???"); 
			
		CCoach.STeam	Team		= C.m_Team[TeamIndex];
		int mask					= 1 << PlayerNum;
		// TravelWith is set to this single player's mask rather than OR-ed, so switching travel to
		// another player drops the previous one.
		if(Mode == ETeamSelectMode.e_Mode_Travel)
		{
			if( (Team.TravelWith & mask) == 0 )
			{
				Team.TravelWith = (short)mask;
				Team.PayFor		|= (short)mask;				
			}
			else
				Team.TravelWith = (short)0;
		}
		else
		if(Mode == 0)
		{
			// The XOR is zero only when this player is the sole payer, so dropping their payment
			// pays the trainer off and frees the slot.
			if( (Team.PayFor ^ mask) == 0)
			{
				C.PayTrainer(TeamIndex, false);
				
				if(C.m_Team[TeamIndex].Num != -1) 
				{
					C.m_Team[TeamIndex].Num = -1;
					C.m_NbTeam--;
				}
			}

			// A player who stops paying also stops traveling with the trainer; the pay bit is
			// flipped only after this test.
			if((Team.PayFor & mask) != 0)
				Team.TravelWith &= (short)~mask;

			Team.PayFor ^= (short)mask;
		}
	}// ToogleTeamWageTravel

	/// <summary>
	/// Returns false only when the trainer skill matching the requested training has a negative
	/// trainer bonus for this player. Trainings with no matching trainer skill (SkillNum -1) are
	/// always available.
	/// </summary>
	internal bool TrainerAvailable(int TourNum, ETrainingKind Kind, int SkillNum)
	{
		bool						RetVal		= true;
		CPlayerBnk					P			= GetPlayerBnk(TourNum);
		ETrainerSkill				Skill		= ETrainerSkill.e_TS_Aggressivity;

		switch(Kind)
		{
			case ETrainingKind.e_Skill:
				Skill						= PlayerSkillToTrainerSkill((ESkill)SkillNum);
				// A skill that maps to e_Skill_CompleteServe has no single trainer to check, so it
				// is treated like an unmapped training.
				SkillNum					= Skill == ETrainerSkill.e_Skill_CompleteServe ? -1 : (int)Skill;
			break;

			case ETrainingKind.e_Mental:
				SkillNum					= (int)ETrainerSkill.e_TS_Mental;
			break;

			case ETrainingKind.e_Bundle:
			{
				switch((ETraining)SkillNum)
				{
					case ETraining.e_TP_Jogging:
						SkillNum			= (int)ETrainerSkill.e_TS_Stamina;
					break;

					case ETraining.e_TP_Bicycle:
						SkillNum			= (int)ETrainerSkill.e_TS_Bicycle;
					break;

					case ETraining.e_TP_Swimming:
						SkillNum			= (int)ETrainerSkill.e_TS_Swimming;
					break;

					default:
						SkillNum			= -1;
					break;
				}
			}					
			break;

			default:
				SkillNum					= -1;
			break;
		}

		if(SkillNum != -1)
		{
			float		TBonus			= GetTrainerBonus(P, (ETrainerSkill)SkillNum, EBasePoint.e_BasePointWithNegativeBonus);
			if(TBonus < 0f)
				RetVal					= false;
		}

		return RetVal;
	}// TrainerAvailable
	/// <summary>
	/// Writes the current coach's profile into the ini section named by config string 0, creating
	/// the section if needed, for the menu to read.
	/// </summary>
	internal void GetCoachInfo(CMenuItem.SAction Action)
	{
		CCoach			C				= m_Coach[m_CurrentCoach];
		// Trainer slot 80 is read as a fixed entry; only its first SkillLevel is shown as the
		// speciality bonus.
		STrainer		NullTrainer		= CGame.m_Tour.m_Trainer[80];
		string			EntryName		= Action.pCfg.GetString(0);
		CTooIni.CSection SAR			= CToo.m_Ini.FindSection(EntryName, true, true);
        SAR						.SetValue("Name",					C.m_Name,							CToo.m_Ini);
		SAR						.SetValue("Country",				m_Country[C.m_CenterCountry].pName, CToo.m_Ini);
		SAR						.SetValue("CountryNum",				C.m_CenterCountry,					CToo.m_Ini);
		SAR						.SetValue("Speciality",				(int)C.m_TrainerSkill,				CToo.m_Ini);
		SAR						.SetValue("SpecialityBonus",		NullTrainer.SkillLevel[0],			CToo.m_Ini);
		SAR						.SetValue("SpecialityLevel",		C.m_TrainerSkillLevel,				CToo.m_Ini);
		SAR						.SetValue("Charisma",				C.m_Charisma,						CToo.m_Ini);
		// Charisma is rescaled from the range [es_MinSat, 1] onto 0..3 and rounded, with anything
		// below es_MinSat clamped to 0. A charisma two thirds of the way from es_MinSat to 1 shows
		// a bonus of 2.
		SAR						.SetValue("CharismaBonus",			Mathf.Max(0, Mathf.RoundToInt((C.m_Charisma - es_MinSat) / (1f - es_MinSat) * 3f)), CToo.m_Ini);
		SAR						.SetValue("Business",				C.m_Business,						CToo.m_Ini);
		// The product is turned into a percentage and floored to eighths. For example, 0.1234
		// becomes 12.34, then 98.72 eighths, floored to 98, giving 12.25.
		SAR						.SetValue("BusinessBonus",			Mathf.Floor(C.m_Business * es_Coach_MaxBusinessBonus * 100f * 8f) / 8f,	CToo.m_Ini);
		SAR						.SetValue("Potential",				C.m_PotentialDetection,				CToo.m_Ini);
		SAR						.SetValue("PotentialMax",			C.m_PotentialDetectionValue,		CToo.m_Ini);
		SAR						.SetValue("Luck",					C.m_Luck,							CToo.m_Ini);
		SAR						.SetValue("LuckBonus",				Mathf.Floor(C.m_Luck * es_Coach_MaxLuckBonus * 100f * 8f) / 8f, CToo.m_Ini);
		SAR						.SetValue("Cash",					C.m_Cash,							CToo.m_Ini);
		SAR						.SetValue("CashF",					CToo.FormatNumber(C.m_Cash, null),	CToo.m_Ini);

		SAR						.SetValue("NbContractSuceeded",		(int)C.m_NbContractSuceeded,		CToo.m_Ini);
		SAR						.SetValue("NbContractFailed",		(int)C.m_NbContractFailed,			CToo.m_Ini);
		SAR						.SetValue("NbContratTotal",			(int)C.m_NbContratTotal,			CToo.m_Ini);
		SAR						.SetValue("NbContractCancelled",	(int)C.m_NbContractCancelled,		CToo.m_Ini);
		SAR						.SetValue("NbContractDissolved",	(int)C.m_NbContractDissolved,		CToo.m_Ini);

		const float MaxPayedReputation = 15000f;
		// Reputation is shown as a square-root curve of its share of 15000, capped at 100. A
		// reputation of 3750 is 0.25 of the cap, whose root is 0.5, so it displays as 50.
		float Percent			= Mathf.Sqrt(Mathf.Clamp(C.m_Reputation / MaxPayedReputation, 0f, 1f)) * 100;
		SAR						.SetValue("Reputation",				Percent,							CToo.m_Ini);

		SAR						.SetValue("CareerScore",			Math.Floor(C.m_CareerScore),		CToo.m_Ini);

		// When the coach-center scene exists it fills the equipment entries itself. Otherwise each
		// equipment kind gets a key from GetIniText("EquipmentN") whose value says whether the
		// coach owns it.
		if(CGame.m_CoachCenterScene)
			CGame.m_CoachCenterScene.GetEquipmentInfo(SAR);
		else
		for(ECoachCenterEquipement i = 0; i < ECoachCenterEquipement.e_Nb; i++)
		{
			string EquipmentKind	= "Equipment" + (int)i;
			SAR					.SetValue(CMenuManagerSys.GetIniText(EquipmentKind), C.Have(i), CToo.m_Ini);
		}
	}// GetCoachInfo

	/// <summary>
	/// Sets one coach talent from config float 0, selected by config int 1. Bonuses are then
	/// rebuilt so the derived values follow the change.
	/// </summary>
	internal void SetCoachQuality(CMenuItem.SAction Action)
	{
		float			Value			= Action.pCfg.GetFloat(0);
		ECoachTalent	Talent			= (ECoachTalent)Action.pCfg.GetInt(1);
		CCoach			C				= m_Coach[m_CurrentCoach];

		switch(Talent)
		{
			case ECoachTalent.e_SpecialityLevel:
				C.m_TrainerSkillLevel	= Value;
				break;

			case ECoachTalent.e_Charisma:
				C.m_Charisma			= Value;
				break;

			case ECoachTalent.e_Business:
				C.m_Business			= Value;
				break;

			case ECoachTalent.e_Potential:
				C.m_PotentialDetection	= Value;
				break;

			case ECoachTalent.e_Luck:
				C.m_Luck				= Value;
				break;

			case ECoachTalent.e_Speciality:
				C.m_TrainerSkill		= (ETrainerSkill)Value;
				break;

			case ECoachTalent.e_Country:
				C.m_CenterCountry		= (int)Value;
				break;
					   
			case ECoachTalent.e_Name:
				// For the name, config param 0 is read as a string instead of the float read
				// above.
				C.m_Name				= Action.pCfg.GetString(0);
				break;
		}

		C.SetSkillBonuses();
	}// SetCoachQuality
	/// <summary>
	/// Counts the AI players currently open to this coach, optionally filtered by tour and goal
	/// competition. It flags each match for display and computes its goal and commission; the count
	/// goes back into the config value.
	/// </summary>
	internal void GetNbPlayerLookingForCoach(CMenuItem.SAction Action)
	{
		ETour					TourMask	= (ETour)(sbyte)Mathf.Clamp(Action.pCfg.GetInt(0), -1, (int)ETour.e_Nb - 1);
		// ECompet.e_Nb is allowed by the clamp and means "any competition" in the filter below.
		ECompet					Compet		= (ECompet)Mathf.Clamp(Action.pCfg.GetInt(1), (int)ECompet.e_WT, (int)ECompet.e_Nb);

		CCoach					C			= m_Coach[m_CurrentCoach];
		int						NbPlayer	= 0;
		// Charisma raises the coach's effective reputation by a factor of 1 + (charisma *
		// 0.005)^0.28. For example, charisma 100 gives 0.5^0.28, about 0.82, so reputation is
		// multiplied by about 1.82.
		float					Reputation	= C.m_Reputation * (1f + Mathf.Pow(C.m_Charisma * 0.005f, 0.28f));
		float					MaxByRank	= m_Reputation[1] / (m_Reputation[2] * (1f - m_Reputation[0]));
		{
			Reputation					*= CToo.m_Ini.GetFloat("CoachReputation", "RecruitMul", 0.9f);
			Reputation					+= CToo.m_Ini.GetFloat("CoachReputation", "RecruitAdd", -20f);

			MaxByRank					*= CToo.m_Ini.GetFloat("CoachReputation", "RecruitMinCapCoeff", 0.5f);
		}
		// FinalMaxRep is the lower of the adjusted coach reputation and the rank-based cap. It is
		// used only in the 2.5% rank test below, while players are compared against Reputation
		// itself.
		float							FinalMaxRep	= Mathf.Min(Reputation, MaxByRank);

		SetDisplayFlag(false, -1, 0);
		CToo.m_Ini.SetValue("WT_Intern", "NbWeekSinceLastRecruit", C.m_NbWeekSinceLastRecruit.AsDouble());

		// The ini value is 1-based, so the default 0 gives -1, which matches no index. The value
		// is compared with the position in the active-player list, not with a tour number.
		int ForceNum				= CToo.m_Ini.GetInt("Coach", "ForceRecruit", 0, true) - 1;
		
		for(int i = 0; i < m_NbPlayerActive; i++)
		{
			int						TourNum		= m_pActivePlayer[i];
			SPlayerTour				T			= GetPlayerTour(TourNum);
			CPlayerBnk				P			= GetPlayerBnk(TourNum);

			if(TourMask != ETour.e_Tour_All && P.GetCurrentTour() != TourMask)
				continue;

			if(Compet != ECompet.e_Nb && GetCoachGoalCompet(P) != Compet)
				continue;

			if(!T.Human)
			{
				bool				ForceRecruit	= i == ForceNum;
				// A forced player skips the availability checks. Otherwise the player must not be
				// in the last contract year, must have a negative NbWeekLookingForCoach, and must
				// never have been coached before.
				if(ForceRecruit || (!T.LastYear && T.NbWeekLookingForCoach < 0 && !T.WasHuman))
				{
					float			PReputation		= GetTotalReputation(T);
					// Same formula as MaxByRank but shifted by the player's best rank, so a better
					// (lower) best rank gives a larger value.
					float			LocalMaxByRank	= m_Reputation[1] / ((P.BestRank + m_Reputation[2]) * (1f - m_Reputation[0]));

					if(PReputation <= Reputation && LocalMaxByRank >= FinalMaxRep * 0.025f)
					{
						SetDisplayFlag(true, TourNum, 0);
						NbPlayer++;

						ComputeCoachGoalAndCommission(T);
					}
				}
			}
		}

		Action.pCfg.SetValue((double)NbPlayer);
	}// GetNbPlayerLookingForCoach
	/// <summary>
	/// Fills the player's CoachCommission and CoachGoal. Reputations passed as -1 are computed
	/// here, so callers that already have them can skip the work.
	/// </summary>
	internal void ComputeCoachGoalAndCommission(SPlayerTour p, float Reputation = -1f, float CoachReput = -1f)
	{
		CPlayerBnk										P		= GetPlayerBnk(p.TourNum);
		CCoach											C		= m_Coach[m_CurrentCoach];
		
		// The starting commission is 20 minus up to 5 points, one point per 10 places of rank
		// position beyond es_MaxH2hMatch, using integer division. A position 120 beyond gives 600
		// / 50 = 12, clamped to 5, so the commission starts at 15.
		int												OldComission = 20 - Mathf.Clamp((p.Compet[0].Rank[0][0].Pos - es_MaxH2hMatch) * 5 / 50, 0, 5);
		if (Reputation == -1f)
		{
			Reputation									= GetTotalReputation(p);
		}

		if(CoachReput == -1f)
		{
			CoachReput									= C.m_Reputation * (1f + Mathf.Pow(C.m_Charisma * 0.005f, 0.28f));
		}
		
		if(p.Human)
		{
			OldComission								= Mathf.Min(OldComission + 1, 20);
		}
			
		
		// How well known is the player: Main factor
		// How well known is the coach: Secondary factor
		float Combo = (CoachReput + 1f) / (Reputation + 1f);
		// The commission is capped at five times the ratio of coach reputation to player
		// reputation, each plus one. With a coach at 999 and a player at 249 the ratio is 4,
		// giving a cap of 20, so the starting commission stands.
		p.CoachCommission = (byte)Mathf.Min(OldComission, (int)(5f * Combo));


		// During week 52 the next year's expected ranking is used.
		int											CurrentYear		= m_Global.YearIndex + m_Global.StartYear - 1;
		if(m_Global.Week == 52)
			CurrentYear++;

		int											ComputeYear		= (int)P.GetYearRanking(CurrentYear);
		// Goal 2 is for players well ahead of their expected ranking for the year. With an
		// expected 100, a rank below 85 gives goal 2, a rank below 120 gives goal 1 only if the
		// player is younger than m_OldAge, and anything else gives 0.
		if(P.Rank < ComputeYear * 0.9f - 5)
			p.CoachGoal									= 2;
		else
		if(P.Rank < ComputeYear * 1.15f + 5 && P.GetCurrentAge(true) < m_OldAge)
			p.CoachGoal									= 1;
		else
			p.CoachGoal									= 0;
	}// ComputeCoachGoalAndCommission

	/// <summary>
	/// Returns per-mode potentials for one skill of player config int 2. Mode 0 goes into the
	/// config value and each later mode into param Mode-1.
	/// </summary>
	internal void GetPotential(CMenuItem.SAction Action)
	{
		CCoach					C				= m_Coach[m_CurrentCoach];
		int						TourNum			= Action.pCfg.GetInt(2);
		ESkill					SkillNum		= (ESkill)Action.pCfg.GetInt(3);
		SPlayerTour				T				= GetPlayerTour(TourNum);
		CPlayerBnk				P				= GetPlayerBnk(TourNum);

		// A zero first potential is treated as not yet computed. Computing it may change skills,
		// so AI players are re-normalized to their previous year unless that year is the -999
		// marker.
		if(P.Potential[0] == 0f)
		{
			int NormalizeValue = P.SkillNormalizedForYear;
			P.ComputePotentials(false);
			if (!T.Human && NormalizeValue != -999)
				P.NormalizeSkill(NormalizeValue);
		}

		for(CPlayerBnk.EPotentialMode Mode = CPlayerBnk.EPotentialMode.e_PM_Uncapped; Mode <= CPlayerBnk.EPotentialMode.e_PM_JuniorCapped; Mode++)
		{
			float Potential;
			
			if(Mode == CPlayerBnk.EPotentialMode.e_PM_JuniorCapped)
			{
				// The junior-capped mode has a theoretical value only for skills that have a
				// potential, for players in junior training; otherwise it is -1000.
				if(m_HavePotential[(int)SkillNum] && P.IsJuniorTraining())
				{
					Potential	= GetTheoreticalPotential(P, SkillNum);
				}
				else
				{
					Potential	= -1000;
				}
			}
			else
			{
				Potential = P.GetPotential(SkillNum, Mode);
			}

			// A value is negated for the coach's first player, for values at or below the coach's
			// detection value, and for skills with no potential. Any other value is replaced by
			// the detection value, so a positive result never exceeds it.
			if((T.Human && T.HumanNum.AsInt() == 0) || (Potential <= C.m_PotentialDetectionValue) || !m_HavePotential[(int)SkillNum])
			{
				Potential = -Potential;
			}
			else
			{
				Potential = C.m_PotentialDetectionValue;
			}

			if(Mode > 0)
			{
				CParam				p			= Action.pCfg.GetParam((int)Mode - 1);
				p.SetValue(Potential);
			}
			else
				Action.pCfg.SetValue((double)Potential);
		}
	}// GetPotential
	/// <summary>
	/// Signs player config int 0 and sets up their contract from the ini entry named by config
	/// string 1. A player who is already human only gets the contract data refreshed.
	/// </summary>
	internal void RecruitPlayer(CMenuItem.SAction Action)
	{
		CCoach					C	= m_Coach[m_CurrentCoach];
		int						PlayerNum = Action.pCfg.GetInt(0);
		string					RankEntry = Action.pCfg.GetString(1);

		if(PlayerNum >= m_NbPlayerTotal || PlayerNum < 0)
		{
			CAssert.Check((uint)PlayerNum < m_MaxPlayerTotal);
			Debug.LogWarningFormat("Warning: bad PlayerNum to recruit ( = {0:D}; max = {1:D})\n", PlayerNum, m_NbPlayerTotal);
		}
		else
		{
			SPlayerTour PlayerTour	= GetPlayerTour(PlayerNum);
			bool PlayerWasHuman		= PlayerTour.Human;

			if(!PlayerTour.Human)
			{
				CAssert.Check(m_NbPlayerHuman < 9);

				// At most 9 players can be managed; recruiting a tenth does nothing.
				if(m_NbPlayerHuman >= 9)
					return;

				GetPlayerBnk(PlayerNum).NormalizeSkill(-2);
				C.AddPlayer(PlayerNum);
				m_NbPlayerHuman++;
				C.m_NbWeekSinceLastRecruit = 0;

				CToo.m_Ini.SetValue("WT_Intern", "NbPlayer", m_NbPlayerHuman);
				CToo.m_Ini.SetValue("WT_Intern", "NbWeekSinceLastRecruit", 0.0);
				CAssert.Check(m_NbPlayerHuman == C.m_NbPlayer, "Should be equal");

				if(m_NbPlayerHuman == 4)
					CAchievements.UnlockAchievement(EAchievement.e_AI_4Managed);

				if(PlayerTour.Compet[0].Rank[0][0].Pos == 0)
					CAchievements.UnlockAchievement(EAchievement.e_AI_1stPlayer);
			}

			CAssert.Check(PlayerTour.HumanNum != 0);

			if(PlayerTour.HumanNum != 0)
			{
				CCoach.SHumanExtra		XPlayer					= GetHumanExtra(PlayerTour);
				CPlayerBnk				P						= GetPlayerBnk(PlayerNum);

				// Goal rank, drop rank, goal competition and junior/pro tour come from the rank
				// entry. A missing drop rank defaults to the total number of players.
				XPlayer.GoalRank				= (short)CToo.m_Ini.GetInt(	RankEntry, m_RankInfoEntry[0][ 9], 0);
				XPlayer.DropRank				= (short)CToo.m_Ini.GetInt(	RankEntry, m_RankInfoEntry[0][10], m_NbPlayerTotal);
				XPlayer.GoalCompet				= (byte)CToo.m_Ini.GetInt(	RankEntry, m_RankInfoEntry[0][11], 0);
				XPlayer.GoalTour				= CToo.m_Ini.GetBool(		RankEntry, m_RankInfoEntry[0][12], false) ? ETour.e_Tour_Junior : ETour.e_Tour_Pro;
				XPlayer.PercentForCoach			= PlayerTour.CoachCommission;
				XPlayer.GoalDone				= false;
				XPlayer.OverAllContractNum		= C.m_NbAllContract;

				XPlayer.SwitchedToPro			= !P.IsJunior();
				// Avoids rounding errors on the potentials: this way, potential skills are always the same.
				P.Skill[35] = Mathf.Max(0, Mathf.Round(P.Skill[35]));

				if(PlayerTour.LastYear)
				{
					// For a player in the last contract year the contract runs to the end of the
					// season: at week 10 it lasts 52 - 11 = 41 weeks, and at week 52 it lasts a
					// full 52.
					XPlayer.ContractWeek				= (short)(52 - (m_Global.Week == 52 ? 0 : m_Global.Week + 1));
				}
				else
				{
					XPlayer.ContractWeek				= (short)CToo.m_Ini.GetInt("Coach", "ContractLength", 52);
				}

				C.m_NbContratTotal++;
				P.ComputePotentials(false);

				// Previously lost potential...
				if(PlayerTour.WasHuman)
				{
					for(int q = 0; q < 16; q++)
					{
						SWasHuman	H						= m_WasHuman[q];

						if(H.TourNum == PlayerTour.TourNum)
						{
							// A returning player's trained potential is blended from the fresh
							// potential toward the saved one by the weeks left on the saved entry.
							// With 26 of 52 weeks left it lands halfway.
							float coef					= (float)H.NbWeek / 52f;
							for(int i = 0; i < (int)ESkill.e_Nb; i++)
							{
								XPlayer.TrainedPotential[i] = Mathf.Lerp(P.Potential[i], H.TrainedPotential[i], coef);
							}

							XPlayer.CoeffCounterOldAge						= H.CoeffCounterOldAge;
							XPlayer.NbYearCounterOldAge						= H.NbYearCounterOldAge;
						}
					}
				}
				else
				if(P.IsJuniorTraining())
				{
					// New juniors are usually not at their peak (either skill or physically). This means they are way more likely to improve
					// This also simulates how coaches "carefully" train young players (such as not over-playing them. See MotivationNormalizationLimit)
					const float startCoef		= 1f;
					const float endCoef			= 0.55f;		// Depending on age, different capping upwards is liekly to be used

					// Always the same to avoid various problems of the past like the recruitable potential different with a fluid one
					float sacrifice				= Mathf.Lerp(startCoef, endCoef, P.GetJuniorTrainingAgeCoeff());

					for(int i = 0; i < (int)ESkill.e_Nb; i++)
					{
						// The junior's target moves from the current skill toward the theoretical
						// potential by the sacrifice factor, which goes from 1 down to 0.55 with
						// the age coefficient, and it never drops below the current skill. Skills
						// without a potential get 100.
						XPlayer.TrainedPotential[i] = m_HavePotential[i] ? Mathf.Max(P.Skill[i], Mathf.Lerp(P.Skill[i], GetTheoreticalPotential(P, (ESkill)i), sacrifice)) : 100;
					}
				}
				else
				{
					// Nothing special
					CArray.CopyFrom(XPlayer.TrainedPotential, P.Potential);
				}

				PlayerTour.WasHuman						= false;

				// Save it
				if(C.m_NbAllContract < C.m_AllContract.Length)
				{
					CCoach.SContract	co					= C.m_AllContract[C.m_NbAllContract++];
					CPlayerBnk			Bnk					= GetPlayerBnk(PlayerNum);

					co.Junior								= Bnk.GetCurrentTour() == ETour.e_Tour_Junior;
					co.PlayerNum							= (short)PlayerNum;
					co.Start.Reputation						= GetTotalReputation(PlayerTour);
					for(int q = 0; q < 2; q++)
						co.Start.Rank[q]					= PlayerTour.Compet[q].Rank[co.Junior ? 1 : 0][0].Pos;

					// Weeks are stored as an absolute count from the start: YearIndex * 52 plus
					// the 0-based week.
					co.Start.Week							= (short)(m_Global.YearIndex * 52 + (m_Global.Week - 1));
					co.GoalType								= PlayerTour.CoachGoal;
					co.GoalRank								= XPlayer.GoalRank;
					co.DropRank								= XPlayer.DropRank;
					co.PercentForCoach						= XPlayer.PercentForCoach;
					co.GoalCompet							= XPlayer.GoalCompet;
					co.Result								= EContractResult.e_Running;
				}

				if(!PlayerWasHuman)
				{
					// [0] Is singles = first compet
					for(int i = 0; i < 2; i++)
					{
						int					t1ST	= m_pNextIn[i][PlayerNum];
						if(t1ST != -1)
						{
							int		TournIndex	= t1ST % m_MaxTournament;
							// Each upcoming tournament the new player was entered in, for singles
							// and doubles, is passed to TogglePlanning as a negative, one-offset
							// index, so tournament 0 becomes -1.
							TogglePlanning((int)PlayerTour.HumanNum, i, -1, -(TournIndex + 1), 0);
						}
					}
				}
			}
		}
	}// RecruitPlayer

	/// <summary>
	/// Fills the end snapshot and result of the contract that RecruitPlayer recorded for this
	/// player, if it was recorded.
	/// </summary>
	internal void ContractEnd(int PlayerNum, EContractResult Result)
	{
		CCoach					C				= m_Coach[m_CurrentCoach];
		SPlayerTour				PlayerTour		= GetPlayerTour(PlayerNum);
		CCoach.SHumanExtra		XPlayer			= GetHumanExtra(PlayerTour);

		if(XPlayer.OverAllContractNum < C.m_AllContract.Length)
		{
			CCoach.SContract	co				= C.m_AllContract[XPlayer.OverAllContractNum];

			CAssert.Check(co.PlayerNum == PlayerNum);

			co.End.Reputation					= GetTotalReputation(PlayerTour);
			for(int q = 0; q < 2; q++)
				co.End.Rank[q]					= PlayerTour.Compet[q].Rank[co.Junior ? 1 : 0][0].Pos;

			co.End.Week							= (short)(m_Global.YearIndex * 52 + (m_Global.Week - 1));
			co.Result							= Result;

			if(Result == EContractResult.e_Succeeded)
				CAchievements.UnlockAchievement(EAchievement.e_AI_1stDeal);
		}
	}// ContractEnd

	/// <summary>
	/// Removes player config int 0 from the coach. Config int 1 equal to 0 means the player was
	/// fired, which also ends the contract as cancelled and may cost reputation.
	/// </summary>
	internal void ReleasePlayer(CMenuItem.SAction Action)
	{
		CCoach						C			= m_Coach[m_CurrentCoach];
		int							TourNum		= Action.pCfg.GetInt(0);
		SPlayerTour					X			= GetPlayerTour(TourNum);
		CAssert.Check(X.Human);

		if(!X.Human)
			return;

		CCoach.SHumanExtra			P			= GetHumanExtra(X);

		if(Action.pCfg.GetInt(1) == 0)	// Fired?
		{
			C.m_NbContractCancelled++;
			ContractEnd(TourNum, EContractResult.e_Cancelled);

			float					Reput		= GetTotalReputation(X);

			// The penalty applies when the player's reputation fell or their cash is negative. If
			// it halved, Lose is 0.375 and the coach keeps 87.5% of their reputation. Debt scales
			// Lose down to 0 at 40000, leaving the 80% floor.
			if(Reput < P.ReputationWhenRecruited || P.Cash < 0)
			{
				float				Lose		= Reput / P.ReputationWhenRecruited * 0.75f;
				if(P.Cash < 0)
					Lose					*= Mathf.Max(0f, 1f - Mathf.Pow(-P.Cash / 40000f, 1.25f));

				if(Lose < 1.0f)
					C.m_Reputation			*= 0.8f + 0.2f * Lose;
			}
		}

		if(!X.InCoachCenter)
		{
			// Looks for another player at the same tournament; c ends equal to m_NbPlayer when
			// there is none.
			int					c			= 0;
			for(; c < C.m_NbPlayer; c++)
			{
				if(c == X.HumanNum)
					continue;

				if(C.m_Player[c].AtTournament == P.AtTournament)
					break;
			}

			if((c == C.m_NbPlayer) && (C.m_AtTournament == P.AtTournament))
			{
				C.m_Team[30].AtTournament = C.m_AtTournament = -1;				
			}

			// Trainers at that tournament either stop traveling when nobody is left, or switch to
			// travel with, and be paid by, the remaining player c. The bit for c is renumbered by
			// the compaction below.
			for(int t = 0; t < 30; t++)
			{
				CCoach.STeam		T		= C.m_Team[t];
				if(T.Num == -1)
					continue;

				if(T.AtTournament == P.AtTournament)
				{
					if(c == C.m_NbPlayer)
					{
						T.AtTournament = -1;
						T.TravelWith = 0;
					}
					else
					{
						T.TravelWith = (short)(1 << c);
						T.PayFor |= T.TravelWith;
					}
				}
			}
		}
		
		// Less player...
		for(int w = 0; w < 30; w++)
		{
			CCoach.STeam		T		= C.m_Team[w];
			// A keeps the bits below the released player's number and B the bits above it.
			// Removing bit 1 from 0b1011 keeps 0b1 and shifts 0b1000 down to 0b100, giving 0b101.
			int A						= X.HumanNum == 0 ? 0 : (1 << X.HumanNum) - 1;
			int B						= ~((1 << (X.HumanNum + 1)) - 1);

			if(T.Num == -1)
				continue;

			T.TravelWith				= (short)((T.TravelWith & A) + ((T.TravelWith & B) >> 1));
			T.PayFor					= (short)((T.PayFor & A) + ((T.PayFor & B) >> 1));
			// A trainer left with no payer falls back to the first player.
			if(T.PayFor == 0)
				T.PayFor = 1;
		}

		// The released entry is bubbled to the end of m_Player, and each player moved down has its
		// HumanNum lowered to match its new slot.
		for(int i = X.HumanNum + 1; i < C.m_NbPlayer; i++)
		{
			CCoach.SHumanExtra Swap		= C.m_Player[i - 1];
			C.m_Player[i - 1]			= C.m_Player[i];
			C.m_Player[i]				= Swap;
			SPlayerTour			Y		= GetPlayerTour(C.m_Player[i - 1].TourNum);
			CAssert.Check(Y.Human && Y.HumanNum == i);
			Y.HumanNum--;
		}

		C.m_NbPlayer--;
		X.Human				= false;
		X.WasHuman			= true;
		
		// Save this player in old player list..
		int					OldPos				= 16;
		// The saved-player table has 16 entries. The first free one (NbWeek 0) is used; if none is
		// free, the one with the fewest weeks left is overwritten.
		for(int i = 0; i < 16; i++)
		{
			if(m_WasHuman[i].NbWeek == 0)
			{
				OldPos			= i;
				break;
			}
			else
			if(OldPos == 16 || m_WasHuman[i].NbWeek < m_WasHuman[OldPos].NbWeek)
			{
				OldPos			= i;
			}
		}

		SWasHuman			W	= m_WasHuman[OldPos];
		// The evicted player loses its returning status, since its saved data is about to be
		// overwritten.
		if(W.NbWeek != 0)	GetPlayerTour(W.TourNum).WasHuman			= false;
							W.TourNum									= (short)TourNum;
							W.NbWeek									= 52;
							CArray.CopyFrom(W.Skill, GetPlayerBnk(TourNum).Skill);
							CArray.CopyFrom(W.TrainedPotential, P.TrainedPotential);
							W.CoeffCounterOldAge						= P.CoeffCounterOldAge;
							W.NbYearCounterOldAge						= P.NbYearCounterOldAge;

		m_NbPlayerHuman--;
		CToo.m_Ini.SetValue("WT_Intern", "NbPlayer", m_NbPlayerHuman);
		ExportToMenu("WorldTour", true);

	}// ReleasePlayer

	// Contract
	internal void GetNbOverallContract(CMenuItem.SAction Action)
	{
		CCoach				C			= m_Coach[m_CurrentCoach];
		Action.pCfg.SetValue(C.m_NbAllContract);
	}

	/// <summary>
	/// Writes contract config int 0 into the ini section named by config string 1; out-of-range or
	/// negative numbers write nothing.
	/// </summary>
	internal void GetContractInfo(CMenuItem.SAction Action)
	{
		CCoach				C			= m_Coach[m_CurrentCoach];
		int					CoNum		= Action.pCfg.GetInt(0);
		string				CoEntry		= Action.pCfg.GetString(1);
		CTooIni.CSection	SAR			= CToo.m_Ini.FindSection(CoEntry, true, false);

		if((uint)CoNum < C.m_NbAllContract)
		{
			CCoach.SContract	Co			= C.m_AllContract[CoNum];
			CPlayerBnk			P			= GetPlayerBnk(Co.PlayerNum);
			SAR						.SetValue("Name",				P.Name,								CToo.m_Ini);
			SAR						.SetValue("Country",			m_Country[(int)P.Country].pName,	CToo.m_Ini);
			SAR						.SetValue("TourNum",			(int)Co.PlayerNum,					CToo.m_Ini);

			// Absolute weeks are split back into a calendar year and a 1-based week: week 60 is
			// week 9 of StartYear + 1. Ranks are shown 1-based as well.
			SAR						.SetValue("StartYear",			Co.Start.Week / 52 + m_Global.StartYear, CToo.m_Ini);
			SAR						.SetValue("StartWeek",			Co.Start.Week % 52 + 1,				CToo.m_Ini);
			SAR						.SetValue("StartRankSingle",	Co.Start.Rank[0] + 1,				CToo.m_Ini);
			SAR						.SetValue("StartRankDouble",	Co.Start.Rank[1] + 1,				CToo.m_Ini);

			SAR						.SetValue("Junior",				Co.Junior,							CToo.m_Ini);

			// A running contract has no end week (-1), and its end ranks are the player's current
			// ones.
			if(Co.Result == EContractResult.e_Running)
			{
				SAR					.SetValue("EndYear",			-1,									CToo.m_Ini);
				SAR					.SetValue("EndWeek",			-1,									CToo.m_Ini);
				SPlayerTour			T			= GetPlayerTour(Co.PlayerNum);
				SAR					.SetValue("EndRankSingle",		T.Compet[0].Rank[Co.Junior ? 1 : 0][0].Pos + 1, CToo.m_Ini);
				SAR					.SetValue("EndRankDouble",		T.Compet[1].Rank[Co.Junior ? 1 : 0][0].Pos + 1, CToo.m_Ini);
			}
			else
			{
				SAR					.SetValue("EndYear",			(Co.End.Week / 52 + m_Global.StartYear),	CToo.m_Ini);
				SAR					.SetValue("EndWeek",			Co.End.Week % 52 + 1,					CToo.m_Ini);
				SAR					.SetValue("EndRankSingle",		Co.End.Rank[0] + 1,						CToo.m_Ini);
				SAR					.SetValue("EndRankDouble",		Co.End.Rank[1] + 1,						CToo.m_Ini);
			}

			SAR						.SetValue("CoachGoalRank",		Co.GoalRank,						CToo.m_Ini);
			SAR						.SetValue("CoachGoalType",		Co.GoalType,						CToo.m_Ini);
			SAR						.SetValue("CoachComission",		Co.PercentForCoach,					CToo.m_Ini);
			SAR						.SetValue("Result",				(byte)Co.Result,					CToo.m_Ini);

			SAR						.SetValue("Compet",				Co.GoalCompet,						CToo.m_Ini);
		}
	}// GetContractInfo


	/// <summary>
	/// Swaps two managed players' slots in m_Player and their HumanNum values. In every team slot's
	/// pay and travel masks, the bits at TourNum1 and TourNum2 are exchanged.
	/// </summary>
	internal void SwapPlayerOrder(CMenuItem.SAction Action)
	{
		CCoach					C					= m_Coach[m_CurrentCoach];
		int						TourNum1			= Action.pCfg.GetInt(0);	// TourNum1.. !!
		int						TourNum2			= Action.pCfg.GetInt(1);	
		SPlayerTour				T1					= GetHumanTour(TourNum1);
		SPlayerTour				T2					= GetHumanTour(TourNum2);

		// Modify human position
		CToo.Swap(ref C.m_Player[T1.HumanNum], ref C.m_Player[T2.HumanNum]);
		int						Swap				= T1.HumanNum;
		T1.HumanNum									= T2.HumanNum;
		T2.HumanNum									= (byte)Swap;
		
		short					mask1				= (short)(1 << TourNum1);
		short					mask2				= (short)(1 << TourNum2);

		// in team?
		for(int t = 0; t < 31; t++)
		{
			CCoach.STeam		Team				= C.m_Team[t];
			if(Team.Num == -1) continue;

			// Bit 1 is saved before it is overwritten so the two bits can be exchanged without a
			// temporary mask.
			int					On1					= Team.PayFor & mask1;
			if((Team.PayFor & mask2) != 0)		Team.PayFor |= mask1;
			else								Team.PayFor &= (short)~mask1;
			if(On1!=0)							Team.PayFor |= mask2;
			else								Team.PayFor &= (short)~mask2;

			On1									= Team.TravelWith & mask1;
			if((Team.TravelWith & mask2) != 0)  Team.TravelWith |= mask1;
			else								Team.TravelWith &= (short)~mask1;
			if(On1!=0)							Team.TravelWith |= mask2;
			else								Team.TravelWith &= (short)~mask2;
		}
	}// SwapPlayerOrder

	/// <summary>
	/// Sets the bought equipment bit and takes its cost from the coach's cash.
	/// </summary>
	internal void BuyEquipment(CMenuItem.SAction Action)
	{
		CCoach					C				= m_Coach[m_CurrentCoach];
		ECoachCenterEquipement	e				= (ECoachCenterEquipement)Action.pCfg.GetInt(0);
		int						Cost			= Action.pCfg.GetInt(1);

		CAssert.Check(C.Have(e) == false);

		C.m_Equipment							|= (1 << (int)e);
		C.m_Cash								-= Cost;

		CAssert.Check(C.m_Cash >= 0);
		CGame.m_CoachCenterScene.SetVisibility();

		// (1 << e_Nb) - 1 has one bit per equipment kind, so the achievement unlocks once every
		// kind is owned.
		if((int)C.m_Equipment == (1 << (int)ECoachCenterEquipement.e_Nb) - 1)
		{
			CAchievements.UnlockAchievement(EAchievement.e_CC_Equip);
		}
	}// BuyEquipment

	/// <summary>
	/// Returns the end-of-game score for the first managed player in competition c for the chosen
	/// mode.
	/// </summary>
	internal int GetEndofGameScore(EEndOfGame Mode, int c)
	{
		CCoach					C				= m_Coach[m_CurrentCoach];
		SPlayerTour				T				= GetHumanTour(0);
		CCoach.SHumanExtra		P				= GetHumanExtra(T);
		SReview					review			= T.Compet[c].Review[0][1];
		
		switch(Mode)
		{
			case EEndOfGame.e_EOG_BestCoach:
				return Mathf.RoundToInt(C.m_CareerScore);

			case EEndOfGame.e_EOG_MostTitles:
			{
				int NbTournament = 0;
				// Titles are summed over the tournament types up to the pro tour's main-type rank
				// limit.
				for(int i = 0; i < GetMainTournamentTypeRankLimit(ETour.e_Tour_Pro).AsSByte(); i++)
					NbTournament += (int)review.NbTitle[i];

				return NbTournament;
			}

			case EEndOfGame.e_EOG_MostWeekNum1:
				return P.Stats[0, c, 2, 18];

			case EEndOfGame.e_EOG_MostGrandSlam:
				return review.NbTitle[0];

			case EEndOfGame.e_EOG_MostYearEndedNum1:
				return P.Stats[0, c, 2, 19];

			case EEndOfGame.e_EOG_OverallScores:
			{
				int Score = 0;
				// The overall score sums the modes from MostTitles to MostYearEndedNum1, each
				// weighted by m_EogScoreCoeff and truncated to an integer before being added.
				for(EEndOfGame Scoring = EEndOfGame.e_EOG_MostTitles; Scoring <= EEndOfGame.e_EOG_MostYearEndedNum1; Scoring++)
					Score += (int)((float)GetEndofGameScore(Scoring, c) * m_EogScoreCoeff[(int)Scoring]);

				return Score;
			}
		}

		return 0;
	}// GetEndofGameScore
}// CWorldTour
