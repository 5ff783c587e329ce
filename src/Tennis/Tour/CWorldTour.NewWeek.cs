/*
 * Advances the career simulation by one week and provides the scheduling and court-surface helpers
 * that this code and match code use. NewWeek drives the week change: for every active player it
 * archives career data, applies training decay through DropSkills, rebooks or clears human
 * plannings and writes the week's ranks into the yearly rank database. It then advances the
 * calendar, recomputes rankings and reputation, runs FlagPerformance and the human-only updates
 * (sponsor, accounting, funding, aging trainers, contracts) and resets the week's caches.
 * DavisRoundFinished closes a Davis round by settling byes and scores and moving winners forward.
 * SetPlayDay and GetFirstPlayingDay decode per-day bit masks into the half of a draw that plays
 * each day, while GetCourtDir, GetSurfaceType and the two GetBonusGround overloads map a ground
 * number to its folder, its lazily cached surface type and its per-skill bonuses.
 */
using UnityEngine;
using System;
using TMPro;

partial class CWorldTour
{
	// Dim drop factor
	internal void DropSkills(int PlayerNum)
	{
		SPlayerTour pt = GetPlayerTour(PlayerNum);
		CPlayerBnk pb = GetPlayerBnk(PlayerNum);

		// Reads the per-day retention factor for the current difficulty, 0.999 when the ini lacks
		// it, then widens the loss by Talent[2]: with 0.999 and a talent of 400 the loss 0.001
		// becomes 0.0011, so v1 is 0.9989.
		float v1 = CToo.m_Ini.GetFloat("WT_Training", m_DropDiff[m_Global.Difficulty], 0.999f);
		v1 = 1f - ((1f - v1) * (1f + pb.Talent[2] / 4000f));

		CAssert.Check(pt.NbDaySinceLastDrop >= 0);
		// Physical skills keep v1 to the power of the days since the last drop, so 0.999 over 7
		// days gives about 0.993; the assertion keeps a negative day count from turning the factor
		// into a gain.
		m_DimAll[(int)ETrainingType.e_TT_Physical - 1] = Mathf.Pow(v1, pt.NbDaySinceLastDrop);

		// Mental skills lose half as fast: v2 sits midway between v1 and 1, and a non-zero old-age
		// coefficient pulls it further towards 1 by the SlowMentalDrop share, 0.5 by default.
		float v2 = (1.0f + v1) / 2.0f;
		if (pb.OldAgeCoeff != 0f)
			v2 += (1.0f - v2) * pb.OldAgeCoeff * CToo.m_Ini.GetFloat("WT_OldAge", "SlowMentalDrop", 0.5f);
		m_DimAll[(int)ETrainingType.e_TT_Mental - 1] = Mathf.Pow(v2, pt.NbDaySinceLastDrop);

		// Technical skills start from v1 and move towards 1 by OldAgeCoeff times
		// m_TrainTechnicSkillOldAgeDrop, so a coefficient of zero keeps the physical rate.
		float v3 = v1 + (1f - v1) * pb.OldAgeCoeff * m_TrainTechnicSkillOldAgeDrop;
		m_DimAll[(int)ETrainingType.e_TT_Technic - 1] = Mathf.Pow(v3, pt.NbDaySinceLastDrop);

		// Each of the 42 skills names its decay family in m_DropSkill as a 1-based training type;
		// 0 means the skill is not decayed here.
		for (int k = 0; k < 42; k++)
		{
			if (m_DropSkill[k] == 0) continue;
			pb.Skill[k] *= m_DimAll[m_DropSkill[k] - 1];
		}

		// Resetting the counter makes the next call decay only the days added after this one.
		pt.NbDaySinceLastDrop = 0;
	}

	/// <summary>
	/// Runs for both competitions, index 0 and 1, and records each rank milestone once in the
	/// PerfRank bit set, so a milestone reached again later is not reported twice. Init suppresses
	/// every menu and the trial handling while still setting the bits.
	/// </summary>
	internal void FlagPerformance(int PlayerNum, bool Init = false)
	{
		SPlayerTour pt = GetPlayerTour(PlayerNum);
		bool IfHuman = pt.Human && !Init;
		for (int ISingle = 0; ISingle < 2; ISingle++)
		{
			SCompetition ct = pt.Compet[ISingle];
			int i;
			// At week 51 a first place in Rank[0][1] bumps NbYear1st; the menu receives 9 plus the
			// count before the bump as its performance index.
			if (m_Global.Week == 51 && ct.Rank[0][1].Pos == 0)
			{
				if (IfHuman)
					WaitForMenu(EMenu.e_Menu_Performance, -1, ISingle, PlayerNum, 9 + ct.NbYear1st);
				ct.NbYear1st++;
			}
			// In trial mode, reaching the top 20 of the main ranking records a trial end for this
			// competition and player.
			if (IfHuman && CGameSys.m_Trial && ct.Rank[0][0].Pos < 20)
			{
				m_TrialEnded.Mode = ETrialend.e_TrialEnd_Top20;
				m_TrialEnded.Compet = ISingle;
				m_TrialEnded.PlayerNum = PlayerNum;
			}
			int iGood = -1;
			// Walks the seven thresholds from index 6 down to 0 and sets the bit of each one newly
			// beaten; because the loop descends, iGood ends on the smallest index crossed and
			// stays -1 when nothing is new.
			for (i = 6; i >= 0; i--)
				if (ct.Rank[0][0].Pos < m_PerfRank[i] && (ct.PerfRank & (1 << i)) == 0)
				{
					iGood = i;
					ct.PerfRank |= (byte)(1 << i);
				}
			if (IfHuman && iGood != -1)
			{
				// Runs outside trial mode for a milestone at index e_Perf_Rank10 or better while
				// m_DoubleTrialCheck is still e_None: it moves to e_Passed when m_PerfDef contains
				// "MenuData", otherwise to e_Failed and every milestone bit of this competition is
				// cleared.
				if (!CGameSys.m_Trial && m_DoubleTrialCheck == CWorldTour.EDoubleCheck.e_None && iGood <= (int)EPerformance.e_Perf_Rank10)
				{
					if (m_PerfDef != null && m_PerfDef.IndexOf("MenuData") >= 0)
						m_DoubleTrialCheck = CWorldTour.EDoubleCheck.e_Passed;
					if (m_DoubleTrialCheck == CWorldTour.EDoubleCheck.e_None)
					{
						m_DoubleTrialCheck = CWorldTour.EDoubleCheck.e_Failed;
						ct.PerfRank = 0;
					}
				}
				// iGood is cast straight to EPerformance, so the enum order has to follow the
				// order of the m_PerfRank thresholds.
				switch ((EPerformance)iGood)
				{
					case EPerformance.e_Perf_Rank1:
						// The top-1 achievement is chosen per difficulty, clamped to levels 0 to
						// 4, and only when the difficulty is not below the starting one and has
						// changed at most once.
						if (m_Global.Difficulty >= m_Global.StartDifficulty && m_Global.DifficultyChangeCounter <= 1)
							CAchievements.UnlockAchievement(EAchievement.e_Achievement_Top1_Difficulty0 + Mathf.Clamp(m_Global.Difficulty, 0, 4));
						break;
					case EPerformance.e_Perf_Rank10:
						CAchievements.UnlockAchievement(EAchievement.e_Achievement_Top10);
						break;
					case EPerformance.e_Perf_Rank20:
						CAchievements.UnlockAchievement(EAchievement.e_Achievement_Top20);
						break;
					case EPerformance.e_Perf_Rank50:
						CAchievements.UnlockAchievement(EAchievement.e_Achievement_Top50);
						break;
					case EPerformance.e_Perf_Rank100:
						CAchievements.UnlockAchievement(EAchievement.e_Achievement_Top100);
						break;
					case EPerformance.e_Perf_Rank200:
						CAchievements.UnlockAchievement(EAchievement.e_Achievement_Top200);
						break;
					case EPerformance.e_Perf_Rank500:
						CAchievements.UnlockAchievement(EAchievement.e_Achievement_Top500);
						break;
				}
				WaitForMenu(EMenu.e_Menu_Performance, -1, ISingle, PlayerNum, iGood);
			}
		}
	}

	/// <summary>
	/// Closes the current week and opens the next. Order matters: the rank database is filled from
	/// the old week's rankings before m_Global.Week is incremented and MakeRanking runs, and
	/// reputation and performance flags then read the new rankings.
	/// </summary>
	internal void NewWeek()
	{
		int i, j;
		int iWeek = m_Global.Week;
		int iYear = m_Global.YearIndex;
		// iWeek and iYear name the database slot of the week being closed; week 52 is stored as
		// slot 0 of the following year.
		if (iWeek == 52)
		{
			iWeek = 0;
			iYear++;
		}

		// Yearly rank arrays are created on first use, one sized for all active players and one
		// for juniors; from m_MaxYear on nothing is recorded.
		if (iYear < m_MaxYear && m_ActivePlayerDb[0][iYear].pAllRank == null)
		{
			m_ActivePlayerDb[0][iYear].pAllRank = CArrayTe.NewSRankDb(m_NbPlayerActive);
			m_ActivePlayerDb[1][iYear].pAllRank = CArrayTe.NewSRankDb(m_NbActiveJunior);
		}
		// Cursor into the junior rank array, advanced as juniors are met in m_pActivePlayer order;
		// after the loop it must equal that array's length.
		int iSubJuniorRank = 0;
		for (i = 0; i < m_NbPlayerActive; i++)
		{
			int iPlayerNum = m_pActivePlayer[i];
			CAssert.Check(iPlayerNum != (int)CPlayerBnk.EError.e_InactivePlayer);
			SPlayerTour pt = GetPlayerTour(iPlayerNum);
			CPlayerBnk pb = GetPlayerBnk(iPlayerNum);
			CAssert.Check(pb.TourNum == iPlayerNum);
			CAssert.Check(pt.TourNum == iPlayerNum);
			// ArchiveCareer reports whether skill decay is due; both CareerArchived flags are
			// cleared right after so the two competitions start the next week unarchived.
			bool TimeToDimDrop = ArchiveCareer(iPlayerNum, false, 2);
			pt.Compet[1].CareerArchived = pt.Compet[0].CareerArchived = false;
			// From week 52 on, the first weekly review slot of both competitions is emptied for
			// the new season.
			if (m_Global.Week >= 52)
			{
				// Clear weekly review
				for (int ISingle = 0; ISingle < 2; ISingle++)
				{
					pt.Compet[0].Review[ISingle][0].Clear();
					pt.Compet[1].Review[ISingle][0].Clear();
				}
			}
			if (pt.Human)
			{
				// In m_TE mode humans gain weekly experience while in junior training and get no
				// decay here; otherwise seven days join the decay counter and DropSkills applies
				// them when ArchiveCareer says it is time.
				if (CGame.m_TE)
				{
					if (pb.IsJuniorTraining())
						RaiseXp(pb, m_XpPerWeekForJunior);
				}
				else
				{
					pt.NbDaySinceLastDrop += 7;
					if (TimeToDimDrop)
						DropSkills(pt.TourNum);
				}
				CCoach.SHumanExtra ex = GetHumanExtra(pt);
				CCoach.SHumanExtra.SPlanning p = ex.Planning[m_Global.Week];
				// Without auto-rebook this week's planning is cleared. With it, a booked
				// tournament that is not active next calendar year is replaced by the first
				// tournament with the same week and Family that is, or cleared when none exists.
				if (!ex.AutoRebook)
					p.Clear();
				else if (p.Tournament != -1)
				{
					STournamentBnk tnb = GetTourBnk(p.Tournament);
					if (!tnb.IsActive(m_Global.StartYear + m_Global.YearIndex + 1))
					{
						bool RebookDone = false;
						if (tnb.Family != null)
						{
							for (int itm = 0; itm < m_NbTournament; itm++)
							{
								STournamentBnk tnb0 = m_TourBnk[itm];
								if (tnb0.Week == tnb.Week &&
									tnb0.Family == tnb.Family &&
									tnb0.IsActive(m_Global.StartYear + m_Global.YearIndex + 1))
								{
									p.Tournament = (short)itm;
									RebookDone = true;
									break;
								}
							}
						}
						if (!RebookDone)
							p.Clear();
					}
				}
				// Stores this week's career snapshot at index TotalWeekNum - 1; when TotalWeekNum
				// is 0 there is no slot to fill.
				if (m_Global.TotalWeekNum != 0)
					for (int iSingle = 0; iSingle < 2; iSingle++)
						ex.Career[iSingle][m_Global.TotalWeekNum - 1].CopyFrom(pb.Career[iSingle][0]);
				// Skill 35 is rounded to the nearest whole number and kept non-negative, so 3.6
				// becomes 4 and -0.7 becomes 0.
				pb.Skill[35] = Mathf.Max(0, Mathf.Floor(pb.Skill[35] + 0.5f));
			}
			else
			{
				// Computer players have Incapacitated cleared and carry no decay days; past
				// m_OldAge their potentials are recomputed each week.
				pt.Incapacitated = false;
				pt.NbDaySinceLastDrop = 0;
				if (pb.GetCurrentAge(true) >= m_OldAge)
					pb.ComputePotentials(false);
			}

			// The coach-search counter moves one step towards zero from either side; at zero it
			// restarts at es_NbWeekLookingForCoach, negated with a 20% chance.
			if (pt.NbWeekLookingForCoach > 0)
				pt.NbWeekLookingForCoach--;
			else if (pt.NbWeekLookingForCoach < 0)
				pt.NbWeekLookingForCoach++;
			if (pt.NbWeekLookingForCoach == 0)
			{
				pt.NbWeekLookingForCoach = es_NbWeekLookingForCoach;
				if (TemRandom() < 0.2f)
					pt.NbWeekLookingForCoach *= -1;
			}

			if (iYear < m_MaxYear)
			{
				CAssert.Check(pb.CurrentActiveIndex != -1);
				for (int iJunior = 0; iJunior < 2; iJunior++)
				{
					// Seniors write to their CurrentActiveIndex slot; juniors use the running
					// junior cursor instead.
					int iw = pb.CurrentActiveIndex;
					if (iJunior == 1)
					{
						// A non-junior found at the cursor's slot still advances the cursor, so
						// the juniors after it stay aligned.
						if (!pb.IsJunior())
						{
							if (iSubJuniorRank < m_ActivePlayerDb[1][iYear].pAllRank.Length && m_ActivePlayerDb[iJunior][iYear].pAllRank[iSubJuniorRank].PlayerNum == iPlayerNum)
								iSubJuniorRank++;
							continue;
						}
						// In week slot 0 any junior takes the next slot; in later weeks the slot
						// under the cursor must already belong to this player, or nothing is
						// written.
						if (iSubJuniorRank >= m_ActivePlayerDb[1][iYear].pAllRank.Length || (iWeek > 0 && m_ActivePlayerDb[iJunior][iYear].pAllRank[iSubJuniorRank].PlayerNum != iPlayerNum))
							continue;
						iw = iSubJuniorRank++;
					}
					CWorldTour.SRankDb rdb = m_ActivePlayerDb[iJunior][iYear].pAllRank[iw];
					rdb.PlayerNum = (short)iPlayerNum;
					for (int iSingle = 0; iSingle < 2; iSingle++)
						for (int iTotal = 0; iTotal < 2; iTotal++)
						{
							// Writes position, points, delta and tournament count for each
							// competition and both iTotal tables, taken from Career[..][1] and the
							// competition ranks.
							CWorldTour.SRankInfoDb dbinfo = rdb.Info[iWeek][iSingle][iTotal];
							dbinfo.Pos = (short)pb.Career[iSingle][1].Pos[iJunior][iTotal];
							dbinfo.Points = pb.Career[iSingle][1].Points[iJunior][iTotal];
							dbinfo.Delta = pt.Compet[iSingle].Rank[iJunior][iTotal].DeltaPos;
							dbinfo.NbTournament = (sbyte)pt.Compet[iSingle].Rank[iJunior][iTotal].NbPlayedTournament;
						}
				}
			}
		}
		// Every junior slot of the year must have been visited once by the cursor.
		CAssert.Check(iSubJuniorRank == m_ActivePlayerDb[1][iYear].pAllRank.Length);
		for (int iSingle = 0; iSingle < 2; iSingle++)
			for (int iTrnOfWeek = 0; iTrnOfWeek < CWorldTour.es_MaxTournamentPerWeek; iTrnOfWeek++)
			{
				STournamentWeek tw = m_TournamentOfWeek[iTrnOfWeek][iSingle];
				// Only this week's tournaments whose Round has reached 0 are saved to the
				// database.
				if (tw.BnkNum != -1 && tw.Round == 0)
					SaveTournamentToDb(tw, iSingle);
			}

		m_Global.WeekMade = false; // prepare the calculation of next start
		m_Global.Week++;
		// Past week 52 the year ends: both Davis cups copy their matches and the countries of
		// their 128 team slots into the year archive, Round resets to -1, the year index grows,
		// the week restarts at 1 and team race tables are cleared.
		if (m_Global.Week >= 53)
		{
			for (i = 0; i < 2; i++)
			{
				SDavisCup cup = m_Davis[i];
				for (j = 0; j < cup.Match.Length; j++)
					cup.AllYearMatch[m_Global.YearIndex][j].CopyFrom(cup.Match[j]);
				for (j = 0; j < 128; j++)
					cup.AllYearCountry[m_Global.YearIndex][j] = cup.Team[j].Country;
			}
			m_Davis[0].Round = m_Davis[1].Round = -1;

			m_Global.YearIndex++;
			m_Global.Week = 1;
			foreach (SRaceTeam[] rt in m_TeamRace)
				foreach (SRaceTeam r in rt)
					r.Clear();
			// A trial stops once two years have been played, reported against the first human.
			if (CGameSys.m_Trial && m_Global.YearIndex >= 2)
			{
				m_TrialEnded.Mode = ETrialend.e_TrialEnd_2Year;
				m_TrialEnded.Compet = -1;
				m_TrialEnded.PlayerNum = GetHuman(0);
			}
		}
		// At week 52 the active player set is rebuilt for the new year before the ranking is
		// computed.
		if (m_Global.Week == 52)
			SetActivePlayers(ESapMode.e_SAP_NewYear);
		MakeRanking(EUpdateDeltaPos.e_Yes);

		// Floor for reputation: the value of the rank term when the mean of current and best
		// position equals twice the active player count.
		float BestReputationPerf = (float)m_Reputation[1] / (float)(m_NbPlayerActive * 2.0f + m_Reputation[2]);
		for (int ISingle = 0; ISingle < 2; ISingle++)
		{
			// Doubles reputation is scaled by m_Reputation[4], singles by 1.
			float ccr = ISingle == 1 ? m_Reputation[4] : 1.0f;
			for (i = 0; i < m_NbPlayerActive; i++)
			{
				int iPlayerNum = m_pActivePlayer[i];
				CAssert.Check(iPlayerNum != (int)CPlayerBnk.EError.e_InactivePlayer);
				SCompetition ct = GetPlayerTour(iPlayerNum).Compet[ISingle];
				if (ct.Rank[0][0].Pos < ct.BestRank)
					ct.BestRank = ct.Rank[0][0].Pos;
				// Reputation decays by m_Reputation[0] each week, gains a rank term falling with
				// the mean of current and best position, and a movement term: DeltaPos times
				// m_Reputation[3], divided by sqrt((Pos+2)/2) and by the offset position. At
				// position 0 the square root is 1, so movement weighs most near the top; a
				// positive DeltaPos also enlarges the divisor.
				float DeltaDiv = Mathf.Sqrt((ct.Rank[0][0].Pos + 2) * 0.5f);
				int PosOffset = ct.Rank[0][0].Pos + (int)m_Reputation[2];
				if (ct.Rank[0][0].DeltaPos > 0)
					PosOffset += ct.Rank[0][0].DeltaPos;
				ct.Reputation = ct.Reputation * m_Reputation[0]
					+ ((float)m_Reputation[1] / ((ct.Rank[0][0].Pos + ct.BestRank) * 0.5f + m_Reputation[2])
					+ (float)ct.Rank[0][0].DeltaPos * m_Reputation[3] / (DeltaDiv * PosOffset)) * ccr;
				ct.Reputation = Mathf.Max(ct.Reputation, BestReputationPerf);
			}
		}
		CCoach c = m_Coach[m_CurrentCoach];
		c.PayTeam();

		if (m_Global.Week == 52)
			CAchievements.IncreaseStat(EAchievementStat.e_Career_NewYearEvent);
		
		// Computer players get their milestone flags first; humans follow in the next loop, where
		// the same call can also queue menus.
		for (i = 0; i < m_NbPlayerActive; i++)
		{
			int iPlayerNum = m_pActivePlayer[i];
			CAssert.Check(iPlayerNum != (int)CPlayerBnk.EError.e_InactivePlayer);
			if (!IsHuman(iPlayerNum))
				FlagPerformance(iPlayerNum);
		}

		float EvalScore = 0, EvalDepression = 0;
		float EvalMotivation = 0;
		// For each human the coach evaluation collects three sums: the week-on-week reputation
		// change, the square-rooted change since recruitment (gains scaled by es_MinSat, losses
		// not), and the raw reputation.
		for (i = 0; i < m_NbPlayerHuman; i++)
		{
			int iPlayerNum = GetHuman(i);
			UpdateSponsor(iPlayerNum);
			UpdateAccounting(iPlayerNum);
			FlagPerformance(iPlayerNum);
			WaitForMenu(EMenu.e_Menu_WeekResult, -1, 0, iPlayerNum);
			SPlayerTour pt = GetPlayerTour(iPlayerNum);
			CCoach.SHumanExtra ex = GetHumanExtra(pt);
			float rep = GetTotalReputation(pt);
			EvalMotivation += rep - ex.LastWeekReputation;
			ex.LastWeekReputation = rep;
			float rdiff = rep - ex.ReputationWhenRecruited;
			EvalScore += rdiff < 0 ? -Mathf.Sqrt(-rdiff) : Mathf.Sqrt(rdiff) * es_MinSat;
			EvalDepression += rep;

			ex.NbTrainedDayThisWeek = 0;
			CPlayerBnk pb = GetPlayerBnk(iPlayerNum);
			// Human 0 only has potentials lowered by age here, while every other human has them
			// fully recomputed each week.
			if (i != 0)
				pb.ComputePotentials(false);
			else
				pb.LowerPotentialFromAge(false); // player is allowed to increase his characteristics only once a year
			MoralWeeklyUpdate(iPlayerNum);
			StatWeeklyUpdate(iPlayerNum);

			// Junior funding is m_JuniorFunding plus m_JuniorFundingAdd per year of age over 14,
			// paid in 52 parts; week 1 takes the remainder so the year sums exactly. With Revenue
			// 1000 each week passes -19 and week 1 passes -(1000 - 19*51) = -31.
			if (pb.IsJunior() && m_Global.Week > 0)
			{
				int Revenue = m_JuniorFunding + (pb.GetCurrentAge(false) - 14) * m_JuniorFundingAdd;
				if (m_Global.Week == 1 && !CGame.m_TE)
					WaitForMenu(EMenu.e_Menu_GenericMessage, -1, -1, iPlayerNum, 0f, Revenue);
				int v = Revenue / 52;
				if (m_Global.Week != 1)
					Pay(ex, EMoney.e_MA_Federation, -v);
				else
					Pay(ex, EMoney.e_MA_Federation, -(Revenue - v * 51));
			}

			// Scans the 31 team slots for trainers at the same tournament as this human whose
			// major or minor skill is aging, keeping the highest matching level and their count.
			float AgingSkillLevel = 0;
			int NbTrainer = 0;
			for (j = 0; j < 31; j++)
			{
				CCoach.STeam tr = c.m_Team[j];
				if (tr.Num == -1)
					continue;
				STrainer trnr = m_Trainer[tr.Num];
				if (tr.AtTournament != ex.AtTournament)
					continue;
				if (trnr.MajorSkill == ETrainerSkill.e_TS_AgingSpecialist)
					AgingSkillLevel = Mathf.Max(AgingSkillLevel, trnr.SkillLevel[0]);
				else if (trnr.MinorSkill == ETrainerSkill.e_TS_AgingSpecialist)
					AgingSkillLevel = Mathf.Max(AgingSkillLevel, trnr.SkillLevel[1]);
				else
					continue;
				NbTrainer++;
			}
			if (NbTrainer > 0)
			{
				// Extra trainers add halving bonuses, 1 + 1/2 + 1/4, so three trainers give 1.75.
				// Each week the year counter grows by bonus*2/52 up to level/20 and the
				// coefficient by level*bonus*2/52 up to the level; with no trainer they shrink by
				// 3/52 and 1/52 down to 0.
				float baseWeek = AgingSkillLevel / 20;
				float bonusFactorTrnr = 1;
				for (j = 1; j < NbTrainer; j++) 
					bonusFactorTrnr += 1f / (1 << j);
				ex.NbYearCounterOldAge = Mathf.Min(baseWeek, ex.NbYearCounterOldAge + (bonusFactorTrnr * 2f / 52f));
				ex.CoeffCounterOldAge = Mathf.Min(AgingSkillLevel, ex.CoeffCounterOldAge + (AgingSkillLevel * bonusFactorTrnr * 2f / 52f));
			}
			else
			{
				ex.NbYearCounterOldAge = Mathf.Max(0, ex.NbYearCounterOldAge - (3f / 52.0f));
				ex.CoeffCounterOldAge = Mathf.Max(0, ex.CoeffCounterOldAge - (1f / 52.0f));
			}

			// Contracts apply to humans other than index 0. When the countdown reaches zero the
			// contract ends; otherwise each week with the goal rank worse than DropRank counts,
			// and MaxDropWeek of them in a row (6 by default) dissolve the contract, while any
			// better week resets the count.
			if (ex.ContractWeek != 0 && i != 0)
			{
				ex.ContractWeek--;
				if (ex.ContractWeek == 0)
				{
					WaitForMenu(EMenu.e_Menu_ContractEnded, -1, -1, iPlayerNum);
				}
				else if (pt.Compet[(int)ex.GoalCompet].Rank[(int)ex.GoalTour][0].Pos > ex.DropRank)
				{
					ex.NbWeekUnderDropRank++;
					if (ex.NbWeekUnderDropRank >= CToo.m_Ini.GetInt("Coach", "MaxDropWeek", 6, true))
					{
						m_Coach[m_CurrentCoach].m_NbContractDissolved++;
						ContractEnd(iPlayerNum, EContractResult.e_Dissolved);
						WaitForMenu(EMenu.e_Menu_ContractEnded, -1, -1, iPlayerNum, 1f);
						// Steps the index back so the next iteration reads slot i again.
						i--;
					}
					else
						WaitForMenu(EMenu.e_Menu_ContractWarning, -1, -1, iPlayerNum);

				}
				else
					ex.NbWeekUnderDropRank = 0;
			}
		}

		// Each of the 16 former-human slots keeps its old-age counters shrinking at the rates used
		// for a human without an aging trainer until NbWeek runs out, then the player's WasHuman
		// flag is cleared.
		for (i = 0; i < 16; i++)
		{
			SWasHuman wh = m_WasHuman[i];
			if (wh.NbWeek == 0) continue;
			wh.NbYearCounterOldAge = Mathf.Max(0, wh.NbYearCounterOldAge - (3f / 52.0f));
			wh.CoeffCounterOldAge = Mathf.Max(0, wh.CoeffCounterOldAge - (1f / 52.0f));
			wh.NbWeek--;
			if (wh.NbWeek == 0)
				GetPlayerTour(wh.TourNum).WasHuman = false;
		}

		// Coach reputation decays by m_Reputation[9] and adds the weighted sums divided by the
		// square root of the human count, so 4 humans divide by 2; the recruitment score only
		// counts when negative.
		float FreqEval = Mathf.Sqrt(m_NbPlayerHuman);
		c.m_Reputation *= m_Reputation[9];
		c.m_Reputation += (EvalMotivation * m_Reputation[10]) / FreqEval;
		c.m_Reputation += EvalDepression * m_Reputation[11] / FreqEval;
		if (EvalScore < 0)
			c.m_Reputation += (EvalScore * m_Reputation[12]) / FreqEval;
		// Career score grows by a thousandth of the coach reputation times a difficulty factor
		// that defaults to 1.
		c.m_CareerScore += c.m_Reputation * 0.001f * CToo.m_Ini.GetFloat("Coach", m_CoachDiff[m_Global.Difficulty], 1f);
		CAchievements.SetStat(EAchievementStat.e_Career_HighestCareerScore, (int)c.m_CareerScore);
		c.m_NbWeekSinceLastRecruit++;

		// Week-bound caches are invalidated: the tournament result year is set to -1 and
		// head-to-head entries are cleared.
		for (i = 0; i < 2; i++)
			m_TournamentResultCache[i].Year = -1;

		foreach (SHeadToHeadCacheInfo it in m_HeadToHeadCacheInfo)
			it.Clear();
		foreach (SH2hDetail it in m_H2hDetailCache)
			it.Clear();
		m_HeadToHeadCacheRunFlag = 0;
		m_MenuCareerPlayerNum = -1;
		m_Global.SetRealWeek();
		m_Global.RealYear = (ushort)(m_Global.StartYear + m_Global.YearIndex);
		// TotalWeekNum counts 52 weeks per year from the start, so year index 2 week 5 gives 109.
		m_Global.TotalWeekNum = m_Global.YearIndex * 52 + m_Global.Week;

		ExportDynamicValue();

		// In week 2, trainers available by the current real year are numbered in order; those
		// whose FromYear is this year queue a new-trainer menu with that number, except in m_TE
		// mode.
		if (m_Global.Week == 2)
		{
			int NewTrainerNum = 0;
			for (i = 0; i < m_NbTrainer; i++)
			{
				STrainer tr = m_Trainer[i];
				if (tr.FromYear > m_Global.RealYear)
					continue;
				if (tr.FromYear == m_Global.RealYear && !CGame.m_TE)
					WaitForMenu(EMenu.e_Menu_NewTrainer, -1, -1, -1, NewTrainerNum);
				NewTrainerNum++;
			}
		}
	}

	/// <summary>
	/// Handles the end of a Davis week for competition c; only c == 0 settles matches, c == 1 just
	/// clears its Playing state. Settles every match of the current round, moves winners into the
	/// next round, records lost rounds for team players and decrements Round, which counts down to
	/// 1 for the final.
	/// </summary>
	internal bool DavisRoundFinished(int TrnOfWeek, int c)
	{
		STournamentWeek tw = m_TournamentOfWeek[TrnOfWeek][c];
		SDavisCup cup = m_Davis[tw.Qualif ? 1 : 0];

		cup.Playing[c] = SDavisCup.EPlaying.e_None;
		if (c == 1) return true;
		// RoundToMatch gives the first match index of the current and next rounds; the current
		// round has NbTeam >> (NbRound - Round + 1) matches, so 16 teams with 4 rounds at Round 4
		// gives 8.
		int iM, iMatch = cup.RoundToMatch[cup.NbRound - cup.Round];
		int iM2 = cup.RoundToMatch[cup.NbRound - cup.Round + 1];
		int iNbMatch = cup.NbTeam >> (cup.NbRound - cup.Round + 1);
		for (iM = 0; iM < iNbMatch; iM++)
		{
			SMatch m = cup.Match[iM + iMatch];
			int p1 = m.Player[0];
			int p2 = m.Player[1];
			// A missing opponent is a bye: the present team wins and Score[0][0] = -1 marks it.
			// Otherwise the higher first score wins, and p1 is swapped so it holds the winner and
			// p2 the loser.
			if (p2 == SDavisCup.NO_PLAYER)
			{
				m.Winner = 0;
				m.Score[0][0] = -1;
			}
			else if (p1 == SDavisCup.NO_PLAYER)
			{
				m.Winner = 1;
				CToo.Swap<int>(ref p1, ref p2);
				m.Score[0][0] = -1;
			}
			else
			{
				if (m.Score[0][0] < m.Score[0][1])
				{
					m.Winner = 1;
					CToo.Swap<int>(ref p1, ref p2);
				}
				else
					m.Winner = 0;
				CAssert.Check(m.Score[0][1] != m.Score[0][2]);
			}
			// Max(0, …) keeps NO_PLAYER from indexing below the team array.
			SDavisCup.STeam t1 = cup.Team[Mathf.Max(0, p1)];
			SDavisCup.STeam t2 = cup.Team[Mathf.Max(0, p2)];
			// The winner enters next-round match iM/2, as first player for even iM and second for
			// odd, so match 5 feeds slot 1 of match 2.
			cup.Match[iM2 + (iM >> 1)].Player[iM & 1] = (short)p1;
			// Players 0 and 1 are recorded as singles and 2 and 3 as doubles; the winning team is
			// passed the current round (0 in the final), the losing team the current round.
			for (int im = 0; im < 4; im++)
			{
				int iSimple = im < 2 ? 0 : 1;
				int iRound = cup.Round > 1 ? cup.Round : 0;
				if (p1 != SDavisCup.NO_PLAYER)
					SetLostRound(t1.Player[im], iSimple, iRound, iRound != 0);
				if (p2 != SDavisCup.NO_PLAYER)
					SetLostRound(t2.Player[im], iSimple, cup.Round);
			}
			// In the final each human whose tournament is a Davis event may get a menu: for the
			// qualifying cup a playoff won or lost, each shown once across humans; for the main
			// cup a victory for the winning team's country, which ends the loop.
			if (cup.Round == 1) // final
			{
				bool SkipPlayOff = false, SkipVictory = false;
				for (int i = 0; i < m_NbPlayerHuman; i++)
				{
					SPlayerTour pt = GetHumanTour(i);
					CPlayerBnk pb = GetHumanBnk(i);
					if (pt.TournamentBnk != CCoach.NO_TOURNAMENT_FINAL)
					{
						SCategory c0 = m_Category[(int)m_TourBnk[(int)pt.TournamentBnk].Category];
						if (c0.TypeNum == CWorldTour.ECatType.e_Davis)
						{
							if (tw.Qualif) // playoff promotion
							{
								if (p1 != SDavisCup.NO_PLAYER && pb.Country == t1.Country)
								{
									if (!SkipPlayOff)
									{
										WaitForMenu(EMenu.e_Menu_DavisPlayoffWon, TrnOfWeek, c, pb.TourNum);
										SkipPlayOff = true;
									}
								}
								else if (p2 != SDavisCup.NO_PLAYER && pb.Country == t2.Country && !SkipVictory)
								{
									WaitForMenu(EMenu.e_Menu_DavisPlayoffLost, TrnOfWeek, c, pb.TourNum);
									SkipVictory = true;
								}
							}
							else if (pb.Country == t1.Country)
							{
								WaitForMenu(EMenu.e_Menu_Victory, TrnOfWeek, c, pb.TourNum);
								break;
							}
						}
					}
				}
			}
		}
		cup.Round--;
		return true;
	}

	/// <summary>
	/// Maps a court number to its folder: numbers from es_HiddenCoachCenterCourt go to
	/// CoachCenterCourt, numbers above the base court count (4 by default) to CustomCourt, the rest
	/// to Court, each renumbered and zero-padded. With 4 base courts, 3 gives "Court03/" and 6
	/// gives "CustomCourt02/".
	/// </summary>
	internal string GetCourtDir(int Num)
	{
		string pDir;
		if (Num >= es_HiddenCoachCenterCourt)
		{
			pDir = "CoachCenterCourt";
			Num -= es_HiddenCoachCenterCourt;
		}
		else
		{
			int NbBaseCourt = CToo.m_Ini.GetInt("Intern", "AutoNbBaseCourt", 4, true);
			if (Num > NbBaseCourt)
			{
				pDir = "CustomCourt";
				Num -= NbBaseCourt;
			}
			else
				pDir = "Court";
		}

		return pDir + Num.ToString("D2") + '/';
	}

	/// <summary>
	/// Decides which half of a tournament's matches play on DayOfWeek: FirstMatch is 0 or NbMatch/2
	/// and LastMatch NbMatch/2 or NbMatch, so a day plays the first half, the second, both or none.
	/// TrnOfWeek values from es_MaxTournamentPerWeek on select next week's tournaments.
	/// </summary>
	internal void SetPlayDay(int TrnOfWeek, int c, out int FirstMatch, out int LastMatch, int DayOfWeek)
	{
		STournamentWeek tw = TrnOfWeek < CWorldTour.es_MaxTournamentPerWeek ? m_TournamentOfWeek[TrnOfWeek][c] : m_TournamentOfNextWeek[TrnOfWeek - CWorldTour.es_MaxTournamentPerWeek][c];
		STournamentBnk tb = GetTourBnk(tw.BnkNum);
		SCategory Cat = m_Category[(int)tb.Category];
		long d1 = 0, d2 = 0;
		FirstMatch = 0;
		LastMatch = tw.NbMatch;
		int StartWeekNum = tw.Qualif ? 1 : 0;
		// The two masks come from the Davis, Masters or per-round tables; other tours over six
		// rounds use the two-week table except for their final listed round.
		if (Cat.TypeNum == ECatType.e_Davis)
		{
			CAssert.Check(tw.NbRound == 1);
			d1 = m_PlayDayDavis[(c << 1)];
			d2 = m_PlayDayDavis[1 + (c << 1)];
			StartWeekNum = 0;
		}
		else if (Cat.TypeNum == ECatType.e_Masters)
		{
			CAssert.Check(tb.NbRound[c] <= 6);
			d1 = m_PlayDayMasters[0];
			d2 = m_PlayDayMasters[1];
		}
		else
		{
			int TourNbWeek = tw.Qualif ? Mathf.Max(Cat.Qualif[0].NbRound, Cat.Qualif[1].NbRound) : Mathf.Max(tb.NbRound[0], tb.NbRound[1]);
			int Round = tw.NbRound - 1;
			CAssert.Check(Round < 7);
			if (TourNbWeek <= 6 || Round == TourNbWeek - 1)
			{
				// A 96-player draw reads the next row, so each of its rounds takes the schedule of
				// one round later.
				if (Mathf.Max(tb.Draw[0], tb.Draw[1]) == 96)
					Round++;
				d1 = m_PlayDay[Round, 0];
				d2 = m_PlayDay[Round, 1];
			}
			else
			{
				// Two-week tours shift the row down by 6, clamped at 0, so a 7th round reads row
				// 1.
				Round = Mathf.Max(0, Round + 1 - 6);
				d1 = m_PlayDay2WeekDouble[Round, 0];
				d2 = m_PlayDay2WeekDouble[Round, 1];
			}
		}

		int qi = tw.Qualif ? 1 : 0;
		// A category mask replaces the default only when both of its masks have at least NbRound
		// non-zero 4-bit groups; 14 groups are checked for up to six rounds and 7 beyond.
		if (Cat.PlayDayMask[c, qi, 0] != 0)
		{
			bool Full = true;
			const long SoloRoundMaskMax = 0x00FFFFFFFFFFFFFFL;
			const long DuoRoundMaskMax = 0x0FFFFFFF;
			long MaskMax = tw.NbRound <= 6 ? SoloRoundMaskMax : DuoRoundMaskMax;
			for (int i = 0; i < 2; i++)
			{
				long Mask = Cat.PlayDayMask[c, qi, i];
				int NbTotalRound = 0;
				for (long Base = 0x000F; Base <= MaskMax; Base <<= 4)
					if ((Base & Mask) != 0)
						NbTotalRound++;
				if (NbTotalRound < tw.NbRound)
				{
					Full = false;
					break;
				}
			}
			if (Full)
			{
				d1 = Cat.PlayDayMask[c, qi, 0];
				d2 = Cat.PlayDayMask[c, qi, 1];
			}
		}

		// Each day takes 4 bits and each week 28, counted from the tournament's start week (one
		// more for qualifying outside Davis); only bit 0 of a day's group is tested. Day 3 of the
		// start week gives a shift of 8, the same day a week later 36.
		int Shifter = 4 * (DayOfWeek - 1 + 7 * CMath.Modulo(m_Global.Week - tb.Week + StartWeekNum, 52));
		if (((d1 >> Shifter) & 1) != 0)
			FirstMatch = 0;
		else
			FirstMatch = tw.NbMatch >> 1;
		if (((d2 >> Shifter) & 1) != 0)
			LastMatch = tw.NbMatch;
		else
			LastMatch = tw.NbMatch >> 1;
	}
	
	/// <summary>
	/// Returns the first day from 1 to 7 on which SetPlayDay yields a non-empty match range, or 7
	/// when none does.
	/// </summary>
	internal int GetFirstPlayingDay(int TrnOfWeek, int c)
	{
		for (int dow = 1; dow <= 7; dow++)
		{
			int i1, i2;
			SetPlayDay(TrnOfWeek, c, out i1, out i2, dow);
			if (i1 < i2)
				return dow;
		}
		return 7;
	}

	internal EStreak GetSurfaceType(int Ground, int Stadium)
	{
		// The ground is clamped to the 520 cached entries before the lookup.
		EStreak eSurface = (EStreak)CGame.m_Tour.m_GroundToSurfaceType[Mathf.Clamp(Ground, 0, 519)];
		return eSurface;
	}

	/// <summary>
	/// Returns the surface speed for a ground and, when pBonusGround is given, fills it with
	/// per-skill bonuses. A ground cached as -1 is read once from its Court.Ini to store its type,
	/// clamped to 0-4; a TrnSurfaceSpeed within [-1, 1] overrides the court value, while the
	/// default 2 lets the court decide.
	/// </summary>
	internal float GetBonusGround(int Ground, float[] pBonusGround = null, float TrnSurfaceSpeed = 2f)
	{
		Ground = Mathf.Min(m_GroundToSurfaceType.Length - 1, Ground);
		float SurfaceSpeed;
		if (m_GroundToSurfaceType[Ground] == -1)
		{
			string pDir = "Courts/" + GetCourtDir(Ground + 1) + "Court.Ini";
			CTooIni tc = new CTooIni(pDir, false, false);
			if (Mathf.Abs(TrnSurfaceSpeed) <= 1f) // tournament really forces the surface
				SurfaceSpeed = TrnSurfaceSpeed;
			else
				SurfaceSpeed = Mathf.Clamp(tc.GetFloat("Physics", CPlayerBnk.m_SkillName[42], 0f), -1f, 1f);
			Ground = Mathf.Min(Ground, 519);
			CAssert.Check(tc.m_Section.Count > 0 || Ground >= 9);
			// When Type is absent the default is the ground number plus one if the file has a
			// section, else 1; the stored value is 0-based.
			m_GroundToSurfaceType[Ground] = (sbyte)(tc.GetInt("Physics", "Type", (tc.Get1stSection() != null) ? Ground + 1 : 1, true) - 1);
			CAssert.Check((m_GroundToSurfaceType[Ground] >= 0 && m_GroundToSurfaceType[Ground] <= 4) || CGameSys.m_Modded);
			m_GroundToSurfaceType[Ground] = (sbyte)Mathf.Clamp(m_GroundToSurfaceType[Ground], 0, 4);
		}
		else if (Mathf.Abs(TrnSurfaceSpeed) <= 1f) // tournament really forces the surface
			SurfaceSpeed = TrnSurfaceSpeed;
		else
			SurfaceSpeed = m_GroundToSpeed[Ground];
		if (pBonusGround != null)
			GetBonusGround(pBonusGround, SurfaceSpeed);
		return SurfaceSpeed;
	}

	/// <summary>
	/// Fills 42 skill multipliers from the signed speed stored at index 42; the sign picks the
	/// table row. Skills 6-9 blend from 1 at speed 0 to the table value at speed ±1, so 1.2 at 0.5
	/// gives 1.1. Table values above -1 scale from 0, and values at or below -1 follow -1 / (1 -
	/// |s| / -t), going from -1 at speed 0 to t at full speed: t = -2, s = 0.5 gives -1.33.
	/// </summary>
	internal void GetBonusGround(float[] pBonusGround, float SurfaceSpeed)
	{
		pBonusGround[42] = SurfaceSpeed;
		int SignI = pBonusGround[42] < 0 ? 0 : 1;
		for (int i = 0; i < 42; i++)
		{
			if (i >= 6 && i <= 9)
				pBonusGround[i] = 1 * (1f - Mathf.Abs(pBonusGround[42])) + m_BonusGroundPerSkill[SignI,i] * Mathf.Abs(pBonusGround[42]);
			else if (m_BonusGroundPerSkill[SignI, i] > -1)
				pBonusGround[i] = m_BonusGroundPerSkill[SignI, i] * Mathf.Abs(pBonusGround[42]);
			else
			{
				float v = 1f / (-m_BonusGroundPerSkill[SignI, i]);
				v = 1f - (v * Mathf.Abs(pBonusGround[42]));
				pBonusGround[i] = -1 / v;
			}
		}
	}
}
