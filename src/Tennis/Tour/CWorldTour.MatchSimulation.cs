/*
 * Simulates one tennis match, singles when c is 0 and doubles when c is 1, and returns the index
 * of the winning team. Slots 0 and 1 of m_Mp hold the two sides and slots 2 and 3 their partners;
 * the team of slot i is i & 1. After the setup, an outer loop recomputes every force from current
 * energy and stress. An inner loop then plays games until a set ends or the set-order flag
 * changes. When a human takes part, settings, pacing and the final statistics pass through the
 * CToo.m_Ini store, and every slot is restored before returning.
 */
using System;
using System.Linq;
using UnityEngine;

//-----------------------------------------------------------------------------
//							   class CWorldTour
//-----------------------------------------------------------------------------
internal partial class CWorldTour
{
//-------------------------------
	internal int MatchSimulation(SMatch Match, int c, int NbSet, int Ground, float[] BonusGround, int[] SetWon, int[] PointWon
		, ETieInLastSet LastSetWithTie, bool Training = false, EHumanMatch HumanMatch = EHumanMatch.e_None, STournamentBnk pBnkTrn = null)
	{
		const int MAX_PLAYER = 4;
	    int i, j, Winner = -1;
	    SPlayerTour pp;
	    // Holds each slot's player bank after energy adjustment; it is passed as the opponent when
	    // forces are computed.
	    CPlayerBnk[] TeamBak = CArrayTe.NewCPlayerBnk(MAX_PLAYER);

	    // The partners are always looked up, but every later loop stops at NbPlayer, so singles
	    // uses only slots 0 and 1.
	    m_Index[0] = Match.Player[0];       m_Index[1] = Match.Player[1];
	    m_Index[2] = GetPlayerTour(m_Index[0]).Partner[0];
	    m_Index[3] = GetPlayerTour(m_Index[1]).Partner[0];
		ETour eTour;
		// Without a tournament bank, the junior tour is used only if every active player is
		// junior. (c + 1) * 2 checks 2 slots in singles and 4 in doubles.
		if (pBnkTrn == null)
		{	bool bAllJunior = true;
			for (i = 0; i < (c + 1) * 2; i++)
				if (!GetPlayerBnk(m_Index[i]).IsJunior())
				{	bAllJunior = false;
					break;
				}
			eTour = bAllJunior ? ETour.e_Tour_Junior : ETour.e_Tour_Pro;
		}
		else
			eTour = m_Category[(int)pBnkTrn.Category].Tour;

		// These are the ini section names for the first and second exported team; they are swapped
		// when only the opponent side has a human.
		string pSection = "Match_t1", pSectionOpp = "Match_t2";
		int Score = -1;
	    m_Mi.Clear();
		for (i = 0; i < m_Mp.Length; i++)
			m_Mp[i].Clear();
		m_Mi.NbPlayer = c == 1 ? (byte)4 : (byte)2;
	    m_Mi.Ground   = Ground;
	    m_Mi.Compet   = c;
		m_Mi.NbBreakPointSavedByAceInThisGame = 0;
		float Embellishment, Bad;
		int InitTeam, InitReturn = 0, InitTieTeam = 0;

		// A random draw picks the first serving team; InitTeam holds the other team and is used as
		// the receiver throughout.
		if ((TemRandom(16) & 8) != 0)
		{	m_Mi.ServerTeam = 0;
			InitTeam = 1;
		}
		else
		{	m_Mi.ServerTeam = 1;
			InitTeam = 0;
		}
// Score setting
	    Match.Score[m_Mi.SetNum][0] = Match.Score[m_Mi.SetNum][1] = 0;
	    Match.PlayedSet = 1;
		// Index of the deciding set. For example, NbSet 3 gives a best of five, and 3 * 2 - 2 = 4
		// is the fifth set.
		int NumSetFinalMargin2 = NbSet * 2 - 2;
		for (i = 0; i < m_Mi.NbPlayer; i++)
			m_Mp[i].m_Rank = GetPlayerTour(m_Index[i]).Compet[c].Rank[(sbyte)eTour][0].Pos;
		m_PlayerRank[0] = m_Mp[0].m_Rank;
		m_PlayerRank[1] = m_Mp[1].m_Rank;
		// Doubles averages the two partners' rank positions with a shift. For example, 10 and 31
		// give 20.
		if (c == 1)
		{	m_PlayerRank[0] = (m_PlayerRank[0] + m_Mp[2].m_Rank) >> 1;
			m_PlayerRank[1] = (m_PlayerRank[1] + m_Mp[3].m_Rank) >> 1;
		}
		// Positive when team 0 has the larger rank position; its sign and size drive the flashy
		// bonus, the upset stress and the set inversion.
		int RankGap = m_PlayerRank[0] - m_PlayerRank[1];
// Compute Team force
		for (i = 0; i < m_Mi.NbPlayer; i++)
		{	m_Mp[i].Set(GetPlayerBnk(m_Index[i]));
			// Talent 31 and the injury talent each take 5% off skills 3 and 0 before any force is
			// computed.
			if (m_Mp[i].m_Pb.Talent[31] != 0) // Mental Strength
				m_Mp[i].m_Pb.Skill[3] *= 0.95f;
			if (m_Mp[i].m_Pb.Talent[es_MaxInjury] != 0) // Injury Prone
				m_Mp[i].m_Pb.Skill[0] *= 0.95f;
		}
		// First force estimate, used only to choose the flashy bonus below. i ^ 1 maps slot 0 to 1
		// and 2 to 3, so each slot is weighed against a slot of the other team.
		for (i = 0; i < m_Mi.NbPlayer; i++)
		{	float Force = 0;
			if (c == 0)
				Force = ApplyBonusMalus(m_Mp[i].m_Pb, m_Mp[i ^ 1].m_Pb, BonusGround, i & 1);
			m_Mp[i].m_Force[0] = GetRallyForce(m_Mp[i].m_Pb, c, BonusGround, es_BaseRallyPoint, m_Mp[i ^ 1].m_Pb, true, i & 1) + Force;
		}
		for (i = 0; i < m_Mi.NbPlayer; i++)
		{	Embellishment = 0;
			// In singles, a side gets talent 8 added to its form only if its force beats the
			// opponent's by more than 10% and its rank position is over 10 below the opponent's.
			if (c == 0 && m_Mp[i].m_Force[0] > m_Mp[i ^ 1].m_Force[0] * 1.1f)
				if ((RankGap > 10 && i != 0) || (RankGap < -10 && i == 0))
					Embellishment = m_Mp[i].m_Pb.Talent[8]; // Flashy
			// The base form is kept so that energy-mode multipliers can be undone later.
			m_Mp[i].m_FormOfDay = m_Mp[i].m_BaseFormOfDay = GetFormOfDay(m_Mp[i].m_Pb, Embellishment);
			m_Mp[i].m_PlayerStyleEfficiency = 1;
			m_Mp[i].ApplyFormOfDay();
		}

		CMenu pMenu = null;
		if (HumanMatch != EHumanMatch.e_None)
		{
			m_pCurrentMatch = Match;
			m_pCurrentSetWon = SetWon;
// Swap export team
			if (!IsHuman(m_Index[0]))
				if (c == 0 || !IsHuman(m_Index[2]))
					if (IsHuman(m_Index[1]) || (c == 1 && IsHuman(m_Index[3])))
					{	m_Mi.SwapExportTeam = true;
						CToo.Swap(ref pSection, ref pSectionOpp);
					}

			// Lower normalised strength gives a larger XP boost bonus. For example, a PlayForce of
			// 0.8 gives (0.2 * 100 + 0.5) = 20.
			for (i = 0; i < m_Mi.NbPlayer; i++)
			{
				SPlayerTour pTour = GetPlayerTour(m_Mp[i].m_Pb.TourNum);
				if (!pTour.Human)
					continue;

				float PlayForce = 0;
				int MatMode = c == 0 ? -1 : -2;
				m_NormedForce[0] = GetRallyForce(m_Mp[i].m_Pb, MatMode, BonusGround, 0, null, true, 0);
				m_NormedForce[1] = GetReturnForce(m_Mp[i].m_Pb, MatMode, BonusGround);
				m_NormedForce[2] = GetServeVsReturn(m_Mp[i].m_Pb, MatMode, BonusGround
					, 1, null, null, 0, -1);
				for (j = 0; j < 3; j++)
					PlayForce += m_NormedForce[j] * CPlayerBnk.m_NormWeight[j];
				PlayForce /= 300;
				m_Mp[i].m_XpBoostBonus = (int)((1.0f - PlayForce) * 100 + 0.5f);
			}
			
			CToo.m_Ini.SetValue("WT_Intern", "Server", m_Mi.ServerTeam ^ (m_Mi.SwapExportTeam ? 1 : 0));
			CToo.m_Ini.SetValue(pSection, "Retired", 0);
			CToo.m_Ini.SetValue(pSectionOpp, "Retired", 0);
			CToo.m_Ini.SetValue("Intern", "NbPlayer", m_Mi.NbPlayer);
			// If no match menu can be opened, the match falls back to a silent simulation.
			if ((pMenu = SetMenu("Match", false)) != null)
			{	bool bInit = true;
				ExportMatchInfo(Match, true);

				// Polls the menu until it sets StartMatch. Each pass reads the human choices,
				// applies them, exports a preview, then resets form to base so the multipliers
				// never stack between passes.
				do
				{
					if (!CGameTe.WaitForMainThread())
						break;
					for (i = 0; i < m_Mi.NbPlayer; i++)
					{
						// Reset power efficiecency because choice may be changed...
						// but it will be applied only once stats allocation is done. keep it simple ;)
						m_Mp[i].m_PlayerStyleEfficiency = 1;
						if (!IsHuman(m_Index[i]))
							continue;
						// The suffix is _p1.._p4 after the mirror; for example, slot 0 becomes _p2
						// when swapped.
						string Suf = "_p" + (char)('1' + (i ^ (m_Mi.SwapExportTeam ? 1 : 0)));
						pp = GetPlayerTour(m_Index[i]);
						CCoach.SHumanExtra he = GetHumanExtra(pp);
						he.EnergyMode = (sbyte)CToo.m_Ini.GetInt(m_pSection + Suf, "EnergyMode", 0);
						// Only on the first pass, the ini boost values are zeroed so stale values
						// are not read.
						if (bInit)
						{	CToo.m_Ini.SetValue(m_pSection + Suf, "XpBoost", 0);
							CToo.m_Ini.SetValue(m_pSection + Suf, "XpBoostCost", 0);
						}
						m_Mp[i].m_XpBoost[0] = CToo.m_Ini.GetFloat(m_pSection + Suf, "XpBoost", 0);
						m_Mp[i].m_XpBoost[1] = CToo.m_Ini.GetFloat(m_pSection + Suf, "XpBoostCost", 0);
						// EnergyMode is 1-based and indexes row 0 of m_EnergySave.
						if (he.EnergyMode != 0)
						{	m_Mp[i].m_FormOfDay *= m_EnergySave[0, he.EnergyMode - 1];
							m_Mp[i].ApplyFormOfDay();
						}

						m_Mp[i].m_Energy = m_Mp[i].m_Pb.GetEnergyLevel();
						if (c == 0)
						{	he.MatchTactic = (EPlayStyle)CToo.m_Ini.GetInt(m_pSection + Suf, "MatchTactic", 0);
							// Playing a tactic other than the natural style scales force by a
							// table efficiency. A coach who is not with the player costs up to
							// 0.02 more; an assistant bonus of 25 cancels that cost.
							if (he.MatchTactic != m_Mp[i].m_Pb.Style)
							{	m_Mp[i].m_PlayerStyleEfficiency = m_StyleToTacticEfficiency[(byte)m_Mp[i].m_Pb.Style, (byte)he.MatchTactic];
								CCoach pCoach = m_Coach[pp.CoachNum];
								if (!pCoach.IsWithPlayer(m_Index[i]))
								{	float AssistantBonus = GetTrainerBonus(m_Mp[i].m_Pb, ETrainerSkill.e_TS_Assistant, EBasePoint.e_BasePoint);
									m_Mp[i].m_PlayerStyleEfficiency -= 0.02f * (1 - AssistantBonus * 4 * 0.01f);
								}
								if (m_Mp[i].m_Pb.Talent[9] != 0) // Tactical
								{	float Diff = (1 - m_Mp[i].m_PlayerStyleEfficiency) * m_Mp[i].m_Pb.Talent[9] * 667 / 100 + 0.05f;
									m_Mp[i].m_PlayerStyleEfficiency = Mathf.Floor(m_Mp[i].m_PlayerStyleEfficiency * 1000 + Diff) / 1000f;
								}
							}
						}
					}

					ExportMatchInfo(Match, true);
					for (i = 0; i < m_Mi.NbPlayer; i++)
					{	m_Mp[i].m_FormOfDay = m_Mp[i].m_BaseFormOfDay;
						m_Mp[i].ApplyFormOfDay();
					}
					bInit = false;
				}
				while (CToo.m_Ini.GetBool("WT_Intern", "StartMatch") == false);
			}
			else
				HumanMatch = EHumanMatch.e_None;
		}

		for (i = 0; i < m_Mi.NbPlayer; i++)
		{	m_MatchPlayerStyle[i] = m_Mp[i].m_Pb.Style;
			m_Mp[i].m_EnergyMode = 0;
// XP boost
			if (m_Mp[i].m_XpBoost[0] != 0)
			{	m_Mp[i].m_Pb.Skill[35] -= m_Mp[i].m_XpBoost[1];
				m_Mp[i].m_SkillBak[35] = m_Mp[i].m_Pb.Skill[35];
			}
			// The boost changes from a percentage into a force multiplier: 10 becomes 1.1 and 0
			// becomes 1.
			m_Mp[i].m_XpBoost[0] = m_Mp[i].m_XpBoost[0] / 100 + 1;
// Energy save mode
			if (IsHuman(m_Index[i]))
			{
				string Suf = m_pSection + "_p" + (char)('1' + (i ^ (m_Mi.SwapExportTeam ? 1 : 0)));
				string Section = CMenuManagerSys.GetIniText(Suf);
				pp = GetPlayerTour(m_Index[i]);
				CCoach.SHumanExtra he = GetHumanExtra(pp);

				if (HumanMatch != EHumanMatch.e_None)
					he.EnergyMode = (sbyte)CToo.m_Ini.GetInt(Section, "EnergyMode", 0);

				m_Mp[i].m_EnergyMode = he.EnergyMode;

				if (c == 0)
				{	if (HumanMatch != EHumanMatch.e_None)
						he.MatchTactic = (EPlayStyle)CToo.m_Ini.GetInt(Section, "MatchTactic", 0);
					if (he.MatchTactic != m_Mp[i].m_Pb.Style)
						m_MatchPlayerStyle[i] = m_Mp[i].m_Pb.Style = he.MatchTactic;
				}
			}
// AI Energy save mode
			if (!IsHuman(m_Index[i]))
			{	if (m_PlayerRank[i & 1 ^ 1] > m_Mp[i].m_Rank * 3 + 100
						&& (m_Mp[i].m_Force[0] > m_Mp[i == 0 ? 1 : 0].m_Force[0] * 1.3f))
				{	if (m_Mp[i].m_FormOfDay > 0.95f)
						m_Mp[i].m_EnergyMode = 2;
					else if (m_Mp[i].m_FormOfDay > 0.85f)
						m_Mp[i].m_EnergyMode = 1;
				}
				else if (m_PlayerRank[i & 1 ^ 1] > m_Mp[i].m_Rank * 2 + 50
					&& m_Mp[i].m_Force[0] > m_Mp[i == 0 ? 1 : 0].m_Force[0] * 1.2f
					&& m_Mp[i].m_FormOfDay > 0.95f)
					m_Mp[i].m_EnergyMode = 1;
			}
			if (m_Mp[i].m_EnergyMode != 0)
			{	m_Mp[i].m_FormOfDay *= m_EnergySave[0, m_Mp[i].m_EnergyMode - 1];
				m_Mp[i].ApplyFormOfDay();
			}
		}
		// InitInverted is passed to GetRallyForce; when a set ends or this flag changes, the inner
		// loop breaks so forces are rebuilt.
		bool InitInverted = false, FinishedMatch = false;
	    while (!FinishedMatch)
		{
			for (i = 0; i < m_Mi.NbPlayer; i++)
			{
				m_Mp[i].m_HudBaseStress = 0;
				// Skills are restored from SkillBak at each pass, so the energy penalties below
				// never compound.
				CArray.CopyFrom(m_Mp[i].m_Pb.Skill, m_Mp[i].m_SkillBak);
				m_Mp[i].m_Pb.Style = m_MatchPlayerStyle[i];
				// The stress coefficient runs from 1.5 at skill 29 = 0 down to 0.75 at 100.
				m_Mp[i].m_StressCoeff = 1.5f - m_Mp[i].m_Pb.Skill[29] / 100 * 0.75f;
// Body energy effect on player stats
				Bad = 80 - m_Mp[i].m_Pb.Skill[20] * 0.6f;
				if (m_Mp[i].m_Pb.Skill[24] < Bad)
				{	m_Mp[i].m_Energy = 1 - (Bad - m_Mp[i].m_Pb.Skill[24]) / 100;
					m_Mp[i].m_Energy = Mathf.Pow(m_Mp[i].m_Energy, 1 / (1.05f - es_Coach_MaxBusinessBonus * m_Mp[i].m_Pb.Skill[34] * 0.01f));
					m_Mp[i].m_Pb.Skill[0] *= m_Mp[i].m_Energy;
					m_Mp[i].m_Pb.Skill[3] *= m_Mp[i].m_Energy;
					m_Mp[i].m_Pb.Skill[6] *= (m_Mp[i].m_Energy + 1) / 2;

					m_Mp[i].m_Pb.Skill[19] *= m_Mp[i].m_Energy;
					m_Mp[i].m_Pb.Skill[21] *= m_Mp[i].m_Energy;
					if (m_Mp[i].m_Pb.Skill[24] < Bad * 0.5f)
					{	m_Mp[i].m_Pb.Skill[1] *= m_Mp[i].m_Energy;
						m_Mp[i].m_Pb.Skill[4] *= m_Mp[i].m_Energy;
						m_Mp[i].m_Pb.Skill[8] *= (m_Mp[i].m_Energy + 1) / 2;
					}
				}
				else
					m_Mp[i].m_Energy = 1;

				// An AI player with no energy mode switches to mode 2 mid-match once skill 24
				// falls below the need for this competition.
				if (m_Mp[i].m_EnergyMode == 0 && !IsHuman(m_Index[i]) && m_Mp[i].m_Pb.Skill[24] < m_NeededEnergy[c])
				{	m_Mp[i].m_EnergyMode = 2;
					m_Mp[i].m_FormOfDay *= m_EnergySave[0, m_Mp[i].m_EnergyMode - 1];
				}

				m_Mp[i].ApplyFormOfDay();
				TeamBak[i] = m_Mp[i].m_Pb;
			}
// Compute team force
			CArray.Clear(m_BonusFlag);
			for (i = 0; i < m_Mi.NbPlayer; i++)
			{	float Force = 0;
				if (c == 0)
					Force = ApplyBonusMalus(m_Mp[i].m_Pb, TeamBak[i ^ 1], BonusGround, i & 1);
				// Rally force is scaled by tactic efficiency and the XP multiplier; the return
				// force goes to entry 2.
				m_Mp[i].m_Force[0] = GetRallyForce(m_Mp[i].m_Pb, c, BonusGround, es_BaseRallyPoint
						, TeamBak[i ^ 1], InitInverted, i & 1)
					* m_Mp[i].m_PlayerStyleEfficiency * m_Mp[i].m_XpBoost[0] + Force;
				m_Mp[i].m_Force[2] = GetReturnForce(m_Mp[i].m_Pb, c, BonusGround) * m_Mp[i].m_XpBoost[0];
			}

// double team: merge players
			if (c == 1)
				for (i = 0; i < 2; i++)
					for (int k = 0; k < 4; k++)
						m_Mp[i].m_Force[k] = (m_Mp[i].m_Force[k] + m_Mp[i + 2].m_Force[k]) / 2;
// Stress
			for (i = 0; i < m_Mi.NbPlayer; i++)
			{
				if (m_Mp[i].m_HudBaseStress < 1)
				{	m_Mp[i].m_HudBaseStress = (1 - m_Mp[i].m_BaseFormOfDay) * 50 / (m_Mp[i].m_SkillBak[29] + 50);
					m_Mp[i].m_HudBaseStress *= 25;
				}
				else
					CAssert.Check(false);
				// Ranking bonus: with 100 active players, rank 1 gives (100 - 1 + 1) * 20 / 100 =
				// 20, squared and halved to 200. Ranks past the active count give 0. It is halved
				// again in doubles because both partners add to the same team slot.
				Bad = (m_NbPlayerActive - m_Mp[i].m_Rank + 1) * 20 / m_NbPlayerActive;
				Bad = CMath.Squared(Mathf.Max(0, Bad)) * 0.5f;
				if (c == 1)
					Bad *= 0.5f;
				m_Mp[i & 1].m_Force[0] += Bad;
			}
			Winner = (int)(m_Mp[0].m_Force[0] - m_Mp[1].m_Force[0]);
			// XOR is negative when the force difference and RankGap have opposite signs. The side
			// ahead on force then loses a random share of the gap, unless it already trails in
			// sets.
			if (Mathf.Abs(Winner) >= m_StressMinDiff && Mathf.Abs(RankGap) >= 10 && ((Winner ^ RankGap) < 0)) // won't happen if rank gap < 10
			{	i = Winner > 0 ? 0 : 1; // team 1 is weaker and upset by its bad ranking (team direction 0 or 1)
				if (SetWon[i] >= SetWon[i ^ 1]) // won't happen if upset team is first loose
				{	Winner = Mathf.Abs(Winner);
					float WinnerPower = c == 1 ? (GetStressPow(m_Mp[i].m_Pb) + GetStressPow(m_Mp[i + 2].m_Pb)) * 0.5f
							: GetStressPow(m_Mp[i].m_Pb);
					float Forsworn = Winner * m_StressLowering;
					Bad = TemRandom();
					Bad = Mathf.Pow(Bad, WinnerPower);
					m_Mp[i].m_Force[0] = Mathf.Max(0, m_Mp[i].m_Force[0] - Bad * Forsworn);
					m_Mp[i + 2].m_HudBaseStress = m_Mp[i].m_HudBaseStress = Bad * 50;
				}
			}
			// Skill 29 below the round stress cuts force by 5% plus up to 20%. A deficit of 10
			// gives 0.85, or 0.925 when the team is behind in sets. The factor is kept as
			// m_ColdBlood for the serve calculation.
			for (i = 0; i < m_Mi.NbPlayer; i++)
				if (m_Mp[i].m_Pb.Skill[29] < m_RoundStress)
				{	Embellishment = Mathf.Min(0.2f, (m_RoundStress - m_Mp[i].m_Pb.Skill[29]) * 0.01f);
					Embellishment += 0.05f;
					m_Mp[i].m_HudBaseStress += Embellishment * 100 * 2;
					Embellishment = 1 - Embellishment;
					if (SetWon[i & 1] < SetWon[i & 1 ^ 1])
						Embellishment = (Embellishment + 1) / 2;
					m_Mp[i].m_Force[0] *= Embellishment;
					m_Mp[i].m_Force[2] *= Embellishment;
					m_Mp[i].m_ColdBlood = Embellishment;
				}
				else
					m_Mp[i].m_ColdBlood = 1;
			// Serve force faces the opponent's return force; in doubles, i ^ 3 adds the other
			// opponent (0 with 3, 1 with 2).
			for (i = 0; i < m_Mi.NbPlayer; i++)
				m_Mp[i].m_Force[1] = GetServeVsReturn(m_Mp[i].m_Pb, c, BonusGround
					, m_Mp[i].m_XpBoost[0] * m_Mp[i].m_ColdBlood, m_Mp[i ^ 1].m_Pb
					, c == 1 ? m_Mp[i ^ 3].m_Pb : null, m_Mp[i ^ 1].m_Force[2], i & 1);
// Human playing with a suboptimal technique
			for (i = 0; i < m_Mi.NbPlayer; i++)
			{	pp = GetPlayerTour(m_Mp[i].m_Pb.TourNum);
				if (pp.Human)
					for (j = 0; j <= 2; j++) // service return don't change because return technique is pointless to change while serving
						m_Mp[i].m_Force[j] *= GetHumanExtra(pp).GetPlayEfficiency();
			}

			// Entry 3 is the chance of holding serve, from the serve force and the ratio of the
			// opponent's rally force to the own team's force.
			for (i = 0; i < m_Mi.NbPlayer; i++)
				m_Mp[i].m_Force[3] = GetServerChance(m_Mp[i].m_Force[1], m_Mp[i ^ 1].m_Force[0] / m_Mp[i & 1].m_Force[0]);
			if (c == 1) // merge players
				for (i = 0; i < 2; i++)
					m_Mp[i].m_Force[3] = (m_Mp[i].m_Force[3] + m_Mp[i + 2].m_Force[3]) / 2;
// Tie break team force bonus
			Winner = (int)(m_Mp[0].m_Force[0] - m_Mp[1].m_Force[0]);
			i = Winner > 0 ? 0 : 1;
			if (m_Mp[i].m_Force[3] > m_Mp[1 - i].m_Force[3])
				m_Mp[i].m_Force[0] += Mathf.Max(Mathf.Pow(Mathf.Abs(Winner), es_Coach_MaxLuckBonus) * 60, 500);
			else
				m_Mp[i].m_Force[0] += 500;

			if (HumanMatch != EHumanMatch.e_None)
				for (i = 0; i < 2; i++) // solo or double team
					for (j = 0; j < m_BonusEntry.Length; j++)
						CToo.m_Ini.SetValue((i & 1) != 0 ? pSectionOpp : pSection, m_BonusEntry[j], ((m_BonusFlag[i] & 1 << j) != 0 ? 1f : 0));
// Match
			int LoserPoint = 0, WinnerPoint = 0;
			while (true)
			{
				int NewSet = 0;
				int AreaSet;
				// ServerTeam cycles through 0..3, so ServTm is the serving team. AreaSet is the
				// serving slot in doubles and the team in singles.
				int ServTm = m_Mi.ServerTeam & 1, TmpTm;

				for (i = 0; i < m_Mi.NbPlayer; i++)
					m_Mp[i].m_HudStress = m_Mp[i].m_HudBaseStress;

				if (c == 1)
					AreaSet = m_Mi.ServerTeam;
				else
					AreaSet = ServTm;

				TmpTm = InitTeam & 1; // Receive team
				// Chance is the receiver's rally force over the server's; values above 1 favour
				// breaking.
				float Chance = m_Mp[TmpTm].m_Force[0] / m_Mp[ServTm].m_Force[0];
				float ServChance = m_Mp[AreaSet].m_Force[1];

				if (m_Mi.Tie != 0)
				{
					// Tie-break pressure. With Tie 7 and the server leading 6-4, the receiver's
					// Chance falls to one eighth.
					if (m_Mi.Score[ServTm] >= m_Mi.Tie - 1 && m_Mi.Score[ServTm] > m_Mi.Score[TmpTm])
					{
						Chance *= 0.125f;
						RaiseStress(TmpTm, 25);
					}
					else if (m_Mi.Score[TmpTm] >= m_Mi.Tie - 1 && m_Mi.Score[TmpTm] > m_Mi.Score[ServTm])
					{
						ServChance -= 0.1f * m_Mp[AreaSet].m_StressCoeff;
						Chance *= 1 + 1.25f * m_Mp[AreaSet].m_StressCoeff;
						RaiseStress(ServTm, 25);
					}
					else if (m_Mi.Score[ServTm] >= m_Mi.Tie + 2 && m_Mi.Score[ServTm] == m_Mi.Score[TmpTm])
					{
						ServChance -= es_MinSat * m_Mp[AreaSet].m_StressCoeff;
						Chance *= 1 + 1.125f * m_Mp[AreaSet].m_StressCoeff;
						RaiseStress(ServTm, 12.5f);
					}
				}
				else
				{
					// In the deciding set, a side ahead at 6 games or more presses the other side.
					if (m_Mi.SetNum == NumSetFinalMargin2) // final set
					{
						if (Match.Score[m_Mi.SetNum][ServTm] >= 6 && Match.Score[m_Mi.SetNum][ServTm] > Match.Score[m_Mi.SetNum][TmpTm])
						{
							Chance /= 1 + 3 * m_Mp[TmpTm].m_StressCoeff;
							RaiseStress(TmpTm, 50);
						}
						else if (Match.Score[m_Mi.SetNum][TmpTm] >= 6 && Match.Score[m_Mi.SetNum][TmpTm] > Match.Score[m_Mi.SetNum][ServTm])
						{
							ServChance -= 0.02f * m_Mp[AreaSet].m_StressCoeff;
							Chance *= 1 + 0.1f * m_Mp[AreaSet].m_StressCoeff;
							RaiseStress(ServTm, 5);
						}
					}
					else if (SetWon[ServTm] < SetWon[InitTeam & 1]) // loosing set
					{
						Chance *= 1 + 0.04f * m_Mp[AreaSet].m_StressCoeff;
						RaiseStress(ServTm, 2);
					}
					// When the server leads by 1 or 2 games, closeness favours it. Excess forces
					// of 500 and 250 give a ratio of 0.5, squared to 0.25 and then scaled by the
					// stress coefficient.
					if (Match.Score[m_Mi.SetNum][ServTm] >= Match.Score[m_Mi.SetNum][TmpTm] + 1
							&& Match.Score[m_Mi.SetNum][ServTm] <= Match.Score[m_Mi.SetNum][TmpTm] + 2)
					{
						Embellishment = Mathf.Max(1, m_Mp[0].m_Force[0] - es_BaseRallyPoint) / Mathf.Max(1, m_Mp[1].m_Force[0] - es_BaseRallyPoint);
						Embellishment = Embellishment < 1 ? Embellishment : 1 / Embellishment; // below 1 when team's strengths are diverging
						Embellishment = Mathf.Pow(Embellishment, 2);
						Embellishment *= m_Mp[TmpTm].m_StressCoeff;
						ServChance += 0.05f * Embellishment;
						Chance /= 1 + 0.35f * Embellishment;
						RaiseStress(TmpTm, 30);
					}
					else if (Match.Score[m_Mi.SetNum][ServTm] <= Match.Score[m_Mi.SetNum][TmpTm] - 2
							&& Match.Score[m_Mi.SetNum][ServTm] >= Match.Score[m_Mi.SetNum][TmpTm] - 3)
					{
						Embellishment = Mathf.Max(1, m_Mp[0].m_Force[0] - es_BaseRallyPoint) / Mathf.Max(1, m_Mp[1].m_Force[0] - es_BaseRallyPoint);
						Embellishment = Embellishment < 1 ? Embellishment : 1 / Embellishment; // below 1 when team's strengths are diverging
						Embellishment = Mathf.Pow(Embellishment, 2);
						Embellishment *= m_Mp[AreaSet].m_StressCoeff;
						ServChance -= 0.05f * Embellishment;
						Chance *= 1 + 0.35f * Embellishment;
						RaiseStress(ServTm, 30);
					}
					else if (Match.Score[m_Mi.SetNum][ServTm] == Match.Score[m_Mi.SetNum][TmpTm] - 1
							&& Match.Score[m_Mi.SetNum][TmpTm] >= 5
							&& m_Mi.SetNum != NumSetFinalMargin2) // comeback or set saving
					{
						ServChance -= 0.03f * m_Mp[AreaSet].m_StressCoeff;
						Chance *= 1 + 0.1f * m_Mp[AreaSet].m_StressCoeff;
						RaiseStress(ServTm, es_RestBaseRate);
					}
				}

				ServChance = GetServerChance(ServChance, Chance);
				bool ShowMatch = HumanMatch != 0 && CToo.m_Ini.GetBool("WT_Intern", "ShowMatch", true);
				// Paces the display by WaitTimePerGame seconds. The timer restarts while another
				// menu is on top, and after half the delay the new server is exported.
				if (ShowMatch && CToo.m_Ini.GetBool("WT_Static", "PointByPoint") == false)
				{	ExportMatchInfo(Match, false);
					double Start = CToo.m_SystemTime;
					float Delay = CToo.m_Ini.GetFloat("WT_Static", "WaitTimePerGame", 0.5f);

					while (CToo.m_SystemTime - Start < Delay && CToo.m_Ini.GetBool("WT_Intern", "ShowMatch", true) && CToo.m_Ini.GetBool("WT_Static", "PointByPoint") == false)
					{	if (!CGameTe.WaitForMainThread())
						{	HumanMatch = EHumanMatch.e_None;
							break;
						}

						Delay = CToo.m_Ini.GetFloat("WT_Static", "WaitTimePerGame", 0.5f);
						if (CMenuManagerSys.m_pTopMenu != pMenu)
							Start = CToo.m_SystemTime;
						if (CToo.m_SystemTime - Start >= Delay * 0.5f)
							CToo.m_Ini.SetValue("WT_Intern", "Server", AreaSet ^ (m_Mi.SwapExportTeam ? 1 : 0));
					}
				}

				float RandChance = TemRandom();
				// In tie-breaks the chance is reshaped, then kept within 0.05..0.95. For example,
				// 0.7 becomes 0.58 and then 0.05 + 0.9 * 0.58 = 0.572.
				if (m_Mi.Tie != 0)
				{	if (ServChance > 0.5f)
						ServChance = 0.5f + Mathf.Pow((ServChance - 0.5f) * 2.0f, 2) * 0.5f;
					else
						ServChance = 0.5f - Mathf.Pow((0.5f - ServChance) * 2.0f, 2) * 0.5f;
					ServChance = Mathf.Lerp(0.05f, 0.95f, ServChance);
				}
				Winner = RandChance < ServChance ? ServTm : InitTeam & 1;
				if (m_Mi.Tie != 0)
				{
					// In tie-breaks WinnerPoint counts team 0's points and LoserPoint team 1's.
					PointWon[Winner]++;
					if (Winner == 0)
						WinnerPoint++;
					else
						LoserPoint++;
				}
				else
				{	LoserPoint = WinnerPoint = 0;
					// RandChance is rescaled to 0..1 within the winning branch; for a break it is
					// further bent by a power of 1.5.
					if (Winner == ServTm)
						RandChance /= ServChance;
					else
					{	RandChance = (RandChance - ServChance) / (1.0f - ServChance);
						ServChance = 1.0f - ServChance;
						RandChance = Mathf.Pow(RandChance / ServChance, 1.5f);
					}

					// A hold chance of 0.7 gives 0.392, so the first threshold is 0.608. Each pass
					// under the threshold adds a loser point, and the threshold drops by 0.67, or
					// by 0.44 from three points on.
					ServChance *= ServChance * 0.8f;
					Embellishment = 1 - ServChance;
					WinnerPoint = 4;
					for (i = 0; i < 12; i++)
					{	if (RandChance > Embellishment)
							break;
						LoserPoint++;
						// From the third loser point onwards, points come in pairs. The possible
						// scores are 4-0, 4-1, 4-2, 6-4, 8-6 and so on, because WinnerPoint gains
						// LoserPoint - 2.
						if (LoserPoint >= 3)
						{	LoserPoint++;
							Embellishment *= 0.44f;
						}
						else
						{	Embellishment *= 0.67f;
							RandChance += 0.00006f;
						}
					}
					PointWon[Winner ^ 1] += LoserPoint;
					if (LoserPoint >= 3)
						WinnerPoint += LoserPoint - 2;
					PointWon[Winner] += WinnerPoint;
					if (HumanMatch != 0 && Winner != ServTm)
						m_Mi.Stat[Winner].m_BreakPoint[0]++;
				}

				if (HumanMatch != 0)
				{	int Result0, Result1;
					// Result0 is always the server's points and Result1 the receiver's.
					if (m_Mi.Tie != 0)
					{	if (Winner == ServTm)
						{	Result0 = 1;
							Result1 = 0;
						}
						else
						{	Result0 = 0;
							Result1 = 1;
						}
					}
					else
					{	if (Winner == ServTm)
						{	Result0 = WinnerPoint;
							Result1 = LoserPoint;
						}
						else
						{	Result0 = LoserPoint;
							Result1 = WinnerPoint;
						}
					}
					ComputeMatchRate(AreaSet, BonusGround, Result0, Result1);
					// If the point-by-point view stops, the display is turned off and this pass
					// ends before the score is updated.
					if (!ShowPointByPoint(Match, AreaSet, BonusGround, Result0, Result1))
					{	HumanMatch = EHumanMatch.e_None;
						break;
					}
					if (Winner != ServTm && ShowMatch)
						CToo.m_Ini.SetValue(Winner != 0 ? pSectionOpp : pSection, m_Mi.Tie != 0 ? "MiniBreakTime" : "BreakTime", CToo.m_SystemTime);
				}
// Score points
				if (m_Mi.Tie != 0)
				{
					m_Mi.Stat[ServTm].m_FirstServe[1]++;
					m_Mi.Score[Winner]++;
					// The tie-break goes on until Tie is reached with a 2-point lead; 7-6
					// continues, 8-6 ends. The server changes after the first point and then every
					// two points.
					if (m_Mi.Score[Winner] < m_Mi.Tie || m_Mi.Score[Winner] - m_Mi.Score[Winner ^ 1] < 2)
					{	if (((m_Mi.Score[0] + m_Mi.Score[1]) & 1) != 0)
						{
							m_Mi.ServerTeam = m_Mi.ServerTeam - 1 & 3;
							InitTeam = InitTeam - 1 & 3;
						}
						continue;
					}
					// The tie-break's first server is restored, and the rotation below then passes
					// the serve on.
					m_Mi.ServerTeam = InitReturn;
					InitTeam = InitTieTeam;
					for (i = Winner; i < m_Mi.NbPlayer; i += 2)
						m_Mp[i].m_Pb.Achieved(EAchievement.e_Ach_TieTier);
				}
				else
				{
					m_Mi.Stat[ServTm].m_FirstServe[1] += LoserPoint + WinnerPoint;
				}
				Match.Score[m_Mi.SetNum][Winner]++;
				m_Mi.NbBreakPointSavedByAceInThisGame = 0;
				// (x - 1) & 3 cycles 0→3→2→1, so serving alternates between teams and, in doubles,
				// goes through all four slots.
				m_Mi.ServerTeam = m_Mi.ServerTeam - 1 & 3;
				InitTeam = InitTeam - 1 & 3;
// Win the set?
				if (Match.Score[m_Mi.SetNum][0] == 6 && Match.Score[m_Mi.SetNum][1] == 6
									&& (LastSetWithTie == ETieInLastSet.e_Normal || LastSetWithTie == ETieInLastSet.e_Master
										|| (LastSetWithTie != ETieInLastSet.e_AllOff && m_Mi.SetNum < NumSetFinalMargin2)))
				{
					m_Mi.Tie = 7;
					CArray.Clear(m_Mi.Score);
					InitReturn = m_Mi.ServerTeam;
					InitTieTeam = InitTeam;
				}
				else if ((Match.Score[m_Mi.SetNum][Winner] >= 6 && Match.Score[m_Mi.SetNum][Winner] - Match.Score[m_Mi.SetNum][Winner ^ 1] >= 2)
						|| m_Mi.Tie != 0)
				{
					SetWon[Winner]++;
					// The 10-point tie-break is left out of the set and tie-break counts.
					if (m_Mi.Tie != 10) // don't count as a set in stats
					{	m_GS_NbSet[c]++;
						if (m_Mi.Tie != 0)
							m_GS_NbTieBreak[c]++;
					}
					if (Match.Score[m_Mi.SetNum][Winner] == 6 && Match.Score[m_Mi.SetNum][Winner ^ 1] == 0 && c == 0)
					{	m_Mp[Winner].m_Pb.Achieved(EAchievement.e_Ach_DoubleBagel);
						m_Mp[Winner ^ 1].m_Pb.Achieved(EAchievement.e_Ach_Bagel);
					}
					for (i = 0; i < m_Mi.NbPlayer; i++)
						FinishedSet(m_Mp[i], c, Match.Score[m_Mi.SetNum][0] + Match.Score[m_Mi.SetNum][1], (i & 1) == Winner);
					if (m_Mi.Tie != 0)
						Match.Score[m_Mi.SetNum][2] = (sbyte)m_Mi.Score[Winner ^ 1];
					if (SetWon[Winner] >= NbSet)
					{	FinishedGame(c, Winner, WinnerPoint + LoserPoint, BonusGround[42], true);
						FinishedMatch = true;
						break;
					}
					m_Mi.SetNum++;
					Match.PlayedSet++;
					if (m_Mi.SetNum == 4)
						Match.Score[4][2] = -1;
					Match.Score[m_Mi.SetNum][0] = Match.Score[m_Mi.SetNum][1] = 0;
					m_Mi.Tie = 0;
					// NewSet -1 forces the forces to be rebuilt, and the losing side's energy
					// modes are dropped.
					NewSet = -1;
					for (i = Winner ^ 1; i < m_Mi.NbPlayer; i += 2)
						if (m_Mp[i].m_EnergyMode != 0)
						{	m_Mp[i].m_FormOfDay = m_Mp[i].m_BaseFormOfDay;
							m_Mp[i].ApplyFormOfDay();
							m_Mp[i].m_EnergyMode = 0;
							pp = GetPlayerTour(m_Mp[i].m_Pb.TourNum);
							if (pp.Human)
								GetHumanExtra(pp).EnergyMode = 0;
						}
					// With Master, the deciding set is played as one tie-break to 10.
					if (m_Mi.SetNum == NumSetFinalMargin2 && LastSetWithTie == ETieInLastSet.e_Master)
					{
						m_Mi.Tie = 10;
						CArray.Clear(m_Mi.Score);
						InitReturn = m_Mi.ServerTeam;
						InitTieTeam = InitTeam;
					}
				}
				else if (Match.Score[m_Mi.SetNum][0] + Match.Score[m_Mi.SetNum][1] == 4)
					NewSet = 1;
// Check retired
				Score = FinishedGame(c, Winner, WinnerPoint + LoserPoint, BonusGround[42], false);
				if (Score != -1)
				{	for (i = 0; i < m_Mi.NbPlayer; i++)
						FinishedSet(m_Mp[i], c, Match.Score[m_Mi.SetNum][0] + Match.Score[m_Mi.SetNum][1], (i & 1) == Winner);
					if (m_Mi.Tie != 0)
						Match.Score[m_Mi.SetNum][2] = (sbyte)m_Mi.Score[Winner ^ 1];
					SetWon[Score] = NbSet;
					Match.Retired = true;
					FinishedMatch = true;
					Winner = Score;
					break;
				}
// Inverted set score order
				if (NewSet != 0)
				{
					bool OldInvert;
					if (m_Mi.SetNum == 0)
						OldInvert = Match.Score[m_Mi.SetNum][0] + Match.Score[m_Mi.SetNum][1] >= 4;
					else if (Mathf.Abs(RankGap) < 20 || m_Mi.SetNum == NumSetFinalMargin2)
						OldInvert = true;
					else if (RankGap < 0)
						OldInvert = SetWon[0] < SetWon[1];
					else
						OldInvert = SetWon[0] > SetWon[1];
					if (OldInvert != InitInverted || NewSet == -1)
					{	InitInverted = OldInvert;
						break;
					}
				}
			}
		}
// Copy statistics for:
//	- score history popup on match
//	- show match at the end
		if (HumanMatch != 0)
		{	ExportMatchInfo(Match, false);
			for (i = 0; i < 2; i++)
				m_Mi.Stat[i].m_TotalPoint = PointWon[i];
			foreach (var s in m_MatchStat)
				s.Clear();
			GenerateMatchStat(m_MatchStat, BonusGround, PointWon);
			for (i = 0; i < 2; i++)
			{	m_Mi.Stat[i].m_FastestServe = m_MatchStat[i].m_FastestServe;
				m_Mi.Stat[i].m_Avr1stServeSpeed = m_MatchStat[i].m_Avr1stServeSpeed;
				m_Mi.Stat[i].m_Avr2ndServeSpeed = m_MatchStat[i].m_Avr2ndServeSpeed;
			}
			m_Mi.Stat[m_Mi.SwapExportTeam ? 1 : 0].Save("StatTeam1Set0");
			m_Mi.Stat[m_Mi.SwapExportTeam ? 0 : 1].Save("StatTeam2Set0");

			if (Score != -1)
				CToo.m_Ini.SetValue(Score != 0 ? pSection : pSectionOpp, "Retired", 1);
// Score of the match (for match review)
			CToo.m_Ini.SetValue("StatTeam1Set0", "GiveUp", Score != -1 ? (Score == 0) ^ m_Mi.SwapExportTeam ? 1 : 0 : -1);
			int Pt = 0;
			string PrScore = string.Empty;
			// Builds text such as "6/4  7/6(5)  " in the exported team order, and totals the games
			// for the duration estimate.
			for (i = 0; i < m_Mi.SetNum + 1; i++)
			{
				if (Match.Score[i][2] != -1)
					PrScore += String.Format("{0:D}/{1:D}({2:D})", Match.Score[i][m_Mi.SwapExportTeam ? 1 : 0], Match.Score[i][m_Mi.SwapExportTeam ? 0 : 1], Match.Score[i][2]);
				else
					PrScore += String.Format("{0:D}/{1:D}", Match.Score[i][m_Mi.SwapExportTeam ? 1 : 0], Match.Score[i][m_Mi.SwapExportTeam ? 0 : 1]);
				Pt += Match.Score[i][0] + Match.Score[i][1];
				PrScore += "  ";
			}
			CToo.m_Ini.SetValue("StatTeam1Set0", "PrScore", PrScore);
			// Seconds per point come from the surface, minus each player's style speed; doubles
			// remaps the styles and halves their effect.
			float Speed = GetSurfaceScale(BonusGround, m_SecondPerSurfPoint);
			for (i = 0; i < m_Mi.NbPlayer; i++)
			{
				var Style = m_Mp[i].m_Pb.Style;
				if (c == 1)
				{
					if (Style == EPlayStyle.e_Varied || Style == EPlayStyle.e_Volleyer)
						Style = EPlayStyle.e_Nb;
					else
						Style = EPlayStyle.e_Volleyer;
					Speed -= m_StyleToSpeeding[(byte)Style] * 0.5f;
				}
				else
					Speed -= m_StyleToSpeeding[(byte)Style];

				pp = GetPlayerTour(m_Mp[i].m_Pb.TourNum);
				if (pp.Human && (i & 1) == Winner) // player won
				{	CCoach.SHumanExtra he = GetHumanExtra(pp);
					if (he.MatchTactic != m_Mp[i].m_PlayStyleBak)
						CAchievements.UnlockAchievement(EAchievement.e_Ach_Workaholic);
				}
			}
			// For example, 150 points at 20 s plus 38 / 2 * 90 s gives 4710 s. With a factor of 1,
			// this reads 1:18.
			int Time = (int)(((PointWon[0] + PointWon[1]) * Speed + Pt / 2 * 90) * CToo.GetGaussianNum(1, es_Coach_MaxBusinessBonus));
			PrScore = string.Format("{0:D}:{1:D2}", Time / 3600, Time / 60 % 60);
			CToo.m_Ini.SetValue("StatTeam1Set0", "PrTime", PrScore);
			CToo.m_Ini.SetValue("WT_Intern", "ShowMatch", 0);
			CToo.m_Ini.SetValue("WT_Intern", "Server", -1);
			// Waits until the match menu has no next or previous menu linked before returning.
			while (pMenu.m_Next != null || pMenu.m_Prev != null)
			{	if (!CGameTe.WaitForMainThread())
					break;
			}
			CGame.m_DontRenderNextFrame = true;
			// A nonzero WinLoose value forces the result: minus one, it is the exported team
			// index, mapped back through the mirror.
			if ((i = CToo.m_Ini.GetInt("WT_Intern", "WinLoose")) != 0)
			{	Winner = --i ^ (m_Mi.SwapExportTeam ? 1 : 0);
				SetWon[Winner] = NbSet;
				SetWon[Winner ^ 1] = 0;
			}
		}
		// Every slot is restored before the winning team index is returned.
		for (i = 0; i < m_Mi.NbPlayer; i++)
			m_Mp[i].Restore();
		return Winner;
	}
}
