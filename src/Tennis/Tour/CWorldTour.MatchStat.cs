/*
 * Simulates physical wear, injuries and synthetic match statistics for the tour. HandleInjuryRisk
 * raises a player's injury-risk skill when Skill[24] falls under a threshold, rolls for an injury,
 * picks an entry from m_Injury, fills a coach extra record with its gravity and length, and queues
 * a menu. GenerateMatchStat takes two CStat objects that already hold serve and point counts and
 * fills in aces, double faults, the first/second serve split, net approaches, winners and unforced
 * errors, using scratch arrays (m_VolleyRate, m_ServerChance, m_RallyWeight, m_VolleySkill,
 * m_AntiVolleySkill) that it clears on entry. ComputeMatchRate builds a scaled stat set from one
 * server's points, runs GenerateMatchStat on it and turns the result into ratios in m_Mi.Rate.
 */
#pragma warning disable 162
#pragma warning disable 429

using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

partial class CWorldTour
{
#region "Private Functions"

	// return True if we can train
	internal bool					HandleInjuryRisk(CPlayerBnk pb, bool InMatch, float Tiredness = 1f, bool ForRealTime = false)
	{
		// A match uses a higher Resistance, so the Threshold below is higher and risk starts
		// rising sooner; e.g. in a match with Skill[20] = 50 the threshold is 90 - 15 = 75.
		float	Resistance	= InMatch ? 90f : 60f;
		float	CoefD		= InMatch ? 0.3f : 0.2f;

		// CPU players in a training match never train or get injured here; otherwise their risk is
		// rebuilt each call from Skill[25], e.g. Skill[25] = 80 gives 4. Humans bail out when
		// CGame.m_TE is set.
		if ( !IsHuman(pb) )
		{
			if ( m_TrainingMatch )
				return false;

			// Progressive evolution
			pb.Skill[(int)ESkill.e_InjuryRisk]	= (100f - pb.Skill[25]) * 0.2f;
		}
		else if ( CGame.m_TE )
			return false;

		float	Threshold	= Resistance - pb.Skill[20] * CoefD;
		// Risk only grows while Skill[24] is below the threshold; above it the stored risk is left
		// as it is.
		if ( pb.Skill[24] < Threshold )
		{
			float	Wear	= InMatch ? 0.01f : 0.025f;

			// Risk gain scales with how far Skill[24] is under the threshold, e.g. Tiredness 1,
			// gap 15, Resistance 90 gives 0.167, then the age factor, then the flat Wear of 0.01
			// in a match.
			float	IncapPoint	= Tiredness * (Threshold - pb.Skill[24]) / Resistance;
			IncapPoint	*= 1f + pb.OldAgeCoeff * m_RiskInjuryOldAgeIncrease;

			IncapPoint	+= Wear;

			// coach corvee
			CCoach	Coach	= m_Coach[GetPlayerTour(pb.TourNum).CoachNum];
			if ( Coach.Have(ECoachCenterEquipement.e_MedicalUpgrade_Cryo) )
				IncapPoint	*= 1f - Coach.GetBonus(ECoachCenterEquipement.e_MedicalUpgrade_Cryo, 0);

			IncapPoint	*= 1f - pb.Talent[3] * 0.33f * 0.01f;

			// Injury risk is kept at 100 or below.
			pb.Skill[(int)ESkill.e_InjuryRisk]	= Mathf.Min(pb.Skill[(int)ESkill.e_InjuryRisk] + IncapPoint, 100f);
		}

		// Per-call injury chance rises steeply with risk: at 50 it is (0.5^2.5 × 0.35 + 0.025) /
		// 100 ≈ 0.087%, at 100 about 0.375%, before scaling by Tiredness.
		float	RiskInjury	= Mathf.Pow(pb.Skill[(int)ESkill.e_InjuryRisk] * 0.01f, 2.5f) * 0.35f + 0.025f;
		RiskInjury	*= 0.01f;
		RiskInjury	*= Tiredness;

		// Reduce injury with fatiguality
		if ( m_Mi.SetNum >= 2 )
			RiskInjury	*= 1f - m_Mi.SetNum * 0.125f;

		// One random draw per call; in a match m_CanInjury can veto it entirely, or veto it while
		// risk is under 50.
		bool	IsInjured	= TemRandom() < RiskInjury;
		if ( InMatch )
		{
			if (	m_CanInjury == ECAnInjury.e_CI_No
				||	(m_CanInjury == ECAnInjury.e_CI_OnlyCritical && pb.Skill[(int)ESkill.e_InjuryRisk] < 50f)
			)
				IsInjured	= false;
		}

		// A player whose Skill[24] has reached zero in a match is put out even without an injury
		// roll.
		if ( IsInjured || (pb.Skill[24] <= 0f && InMatch) )
		{
			SPlayerTour	pt	= GetPlayerTour(pb.TourNum);
			pt.Incapacitated	= true;
			m_GotInjuredCount++;

			// CPU players share m_CpuExtra, cleared here so no earlier injury leaks in; humans use
			// their persistent record, so their current InjuryNum and InjuryGravity steer the
			// choice below.
			m_CpuExtra.Clear();
			CCoach.SHumanExtra	CoachXtra	= pt.Human ? GetHumanExtra(pt) : m_CpuExtra;

			float	IR	= pb.Skill[(int)ESkill.e_InjuryRisk];
			// When a bearable injury already exists, IR is pulled halfway towards 1, which
			// shortens the new duration.
			if ( IsInjured )
			{
				// Limit injury to this CoachXtra.InjuryNum
				if ( CoachXtra.InjuryGravity == EInjuryGravity.e_IG_Bearable )
					IR	= Mathf.Lerp(IR, 1f, 0.5f);
			}

			// The exponent 20/(IR+5) shapes the draw: IR 15 gives a uniform value, IR 95 gives
			// exponent 0.2 and pushes Rnd towards 1, i.e. longer injuries. At IR 25 or less Rnd is
			// also capped at IR/100.
			float	Rnd		= Mathf.Pow(TemRandom(), 20f / (IR + 5f));
			if ( IR <= 25f )
				Rnd	= Mathf.Min(IR * 0.01f, Rnd);
			float	WeekS	= Mathf.Max(0.10714286f, m_InjuryMinWeek + Rnd * (m_InjuryMaxWeek - m_InjuryMinWeek));

			int		InjuryNum	= 0;
			int		MaxW		= 0;
			int		PtsTot		= 0;
			int		BestMinW	= -1;
			bool	IR_Match	= false;
			bool	ThisInjury	= false;
			float	BestDT		= 0f;

			// Determine Injury from List
			if ( IsInjured )
			{
				// A bearable injury stays the same entry, only capped at that entry's NbWeekMax +
				// 2 weeks.
				if ( CoachXtra.InjuryGravity == EInjuryGravity.e_IG_Bearable )	// Can only happened if less than 1w
				{
					InjuryNum	= CoachXtra.InjuryNum;
					WeekS		= Mathf.Min(WeekS, m_Injury[InjuryNum].NbWeekMax + 2f);
				}
				else
				{
					// Weighted pick in two passes. Pass 0 sums the Weight of every entry whose
					// week and risk ranges contain WeekS and the risk, and remembers the nearest
					// non-matching entry. Pass 1 subtracts those weights from a random MaxW until
					// it drops to zero or below; e.g. weights 10 and 30 with a draw of 25 go 15,
					// then -15, picking the second.
					for ( int Pass = 0; Pass < 2; Pass++ )
					{
						// Index 0 is never drawn here; it is only the fallback and the non-injury
						// entry.
						InjuryNum	= 1;
						for ( ; InjuryNum < es_MaxInjury; InjuryNum++ )
						{
							SInjury	ci	= m_Injury[InjuryNum];
							if ( ci.Weight == 0 )
								continue;

							// The + 0.99 lets a fractional WeekS past NbWeekMax still count as
							// inside the range.
							if (	(WeekS >= ci.NbWeekMin && WeekS <= ci.NbWeekMax + 0.99f)
								&&	pb.Skill[(int)ESkill.e_InjuryRisk] >= ci.IrMin && pb.Skill[(int)ESkill.e_InjuryRisk] <= ci.IrMax		)
							{
								if ( Pass == 0 )
								{
									PtsTot		+= ci.Weight;
									IR_Match	= true;

									if (	CoachXtra.InjuryNum == InjuryNum
										&&	WeekS < ci.NbWeekMax * 2
										&&	WeekS > ci.NbWeekMin / 2	)
									{
										ThisInjury	= true;
									}
								}
								else
								{
									MaxW		-= ci.Weight;
									if ( CoachXtra.InjuryNum == InjuryNum )
										MaxW		-= PtsTot / 2;

									if ( MaxW <= 0 )
										break;
								}
							}
							else if ( Pass == 0 )
							{
								// Distance to both ends of the range, e.g. WeekS 3 against weeks
								// 5–8 gives 2 + 5 = 7.
								float	D	= Mathf.Abs(WeekS - ci.NbWeekMin) + Mathf.Abs(WeekS - ci.NbWeekMax);
								if ( BestMinW == -1 || D < BestDT )
								{
									BestMinW	= InjuryNum;
									BestDT		= D;
								}
							}
						}

						if ( Pass == 0 )
						{
							// With no matching entry the nearest one by that distance is used, or
							// entry 0 when every entry has zero weight.
							if ( !IR_Match )
							{
								InjuryNum	=	BestMinW == -1
											?	0
											:	BestMinW;
								break;
							}

							if ( ThisInjury )
								PtsTot	*= 2;
							MaxW	= TemRandom(PtsTot);
						}
					}
				}

				// Both levels are stored in days, e.g. 1.5 weeks gives 10.5.
				CoachXtra.InjuryLevelStart	=	CoachXtra.InjuryLevel	=
				WeekS * 7f;
			}
			else
			{
				// Exhaustion without an injury roll uses entry 0 and a half-day level.
				InjuryNum	= 0;
				CoachXtra.InjuryLevelStart = CoachXtra.InjuryLevel = 0.5f;
			}

			bool		ContinueTraining	= true;
			SInjury		ci2					= m_Injury[InjuryNum];
			CoachXtra.InjuryNum		= (sbyte) InjuryNum;

			// GRAVITY
			if ( IsInjured && pt.Human )
			{
				// A human with no current injury, a low Rnd and an entry that still allows play
				// gets a bearable injury and is not put out.
				if ( CoachXtra.InjuryGravity == EInjuryGravity.e_IG_None && Rnd < 0.5f && ci2.PlayEfficiency > 0f )
				{
					CoachXtra.InjuryGravity	= EInjuryGravity.e_IG_Bearable;
					pt.Incapacitated		= false;
				}
				else
				{
					// Otherwise gravity follows WeekS's position in the entry's range: min 1, max
					// 4, WeekS 3.5 gives 3 × 2.5 / 3.1 = 2.42, so Gk = 2 steps past e_IG_Medium.
					int		Gk	= (int) (3f * (WeekS - ci2.NbWeekMin) / (ci2.NbWeekMax - ci2.NbWeekMin + 0.1f));
					CoachXtra.InjuryGravity	= EInjuryGravity.e_IG_Medium + Gk;
				}
				CoachXtra.PlayEfficiency			= ci2.PlayEfficiency;
				CoachXtra.InjuryMaxIncapicity		= 1f - ci2.PlayEfficiency;
				// Gravity past e_IG_Serious is pulled back to Serious, or to Medium for one week
				// or less.
				if ( CoachXtra.InjuryGravity > EInjuryGravity.e_IG_Serious )
				{
					if ( WeekS <= 1f )
						CoachXtra.InjuryGravity	= EInjuryGravity.e_IG_Medium;
					else
						CoachXtra.InjuryGravity	= EInjuryGravity.e_IG_Serious;
				}
			}
			else if ( !pt.Human )
			{
				// CPU gravity is random: Medium about 65% of the time, otherwise Serious.
				float	N = TemRandom();
				CoachXtra.InjuryGravity	= N < 0.65f ? EInjuryGravity.e_IG_Medium : EInjuryGravity.e_IG_Serious;
			}
			else
			{
				// A human put out only by exhaustion gets Light gravity.
				CoachXtra.InjuryGravity		= EInjuryGravity.e_IG_Light;
			}

			// Message
			if ( !pt.Human )
			{
				// CPU injuries are announced unless the human is the opponent in this match.
				if ( m_HumanMatch != EHumanMatch.e_HM_Opponent )
					WaitForMenu(EMenu.e_Menu_InjuredCPU, -1, -1, pb.TourNum, CoachXtra.InjuryNum, (int)CoachXtra.InjuryGravity, ForRealTime);
			}
			else if ( InMatch && !m_TrainingMatch )
			{
				// The menu argument is 0 when the player is out and 1 when the player can keep
				// playing.
				WaitForMenu(EMenu.e_Menu_Injured, -1, -1, pb.TourNum, pt.Incapacitated ? 0 : 1, 0f, ForRealTime);

				if ( !ForRealTime ) 
				{
					if ( !pt.Incapacitated ) 
					{
						// With the ini flag TrainWhenInjured set, ContinueTraining becomes false
						// and risk rises by 5, capped at 100.
						ContinueTraining	= !CToo.m_Ini.GetBool("WT_Intern", "TrainWhenInjured", false);

						// if user want to continue, add 5 to the injury risk
						if ( !ContinueTraining )
							pb.Skill[(int)ESkill.e_InjuryRisk]	= Mathf.Min(100f, pb.Skill[(int)ESkill.e_InjuryRisk] + 5f);
					}
				}
			}
			else
			{
				// A human hurt outside a real match is recorded by HumanNum so the injury can be
				// shown later.
				CToo.m_Ini.SetValue("WT_Intern", "GotInjured", (ulong)pt.HumanNum);
			}

			// Reached only after an injury or exhaustion; the no-injury path below returns false.
			return ContinueTraining;
		}

		return false;
	}

	/// <summary>
	/// Tiredness per game is 0.02 for the set winner and 0.01 for the loser, halved when c is 1;
	/// e.g. a winner over 6 games with c = 0 gets 0.12. Skills are copied back before returning
	/// false in every case.
	/// </summary>
	internal bool			FinishedSet(CMatchPlayer Mp, int c, int NbPlayedGame, bool Won)
	{
		// Fatigue plus one if plus
		float	Tiredness	= Won
							? 0.02f
							: 0.01f;
		if ( c == 1 )
			Tiredness	*= 0.5f;

		PlayingOnSurface(Mp.m_Pb, Tiredness * NbPlayedGame);
		CopyBackSkill(Mp);

		return false;
	}

	/// <summary>
	/// Expects pMatchStat indexed by team (0/1) with m_FirstServe[1] as serve points and
	/// m_WinningOn1stServe[1] as points won on serve; slot 1 of the latter is overwritten later.
	/// Players 2 and 3 are doubles partners and are averaged in by halving the team value and
	/// adding half of their own.
	/// </summary>
	internal void			GenerateMatchStat(CStat[] pMatchStat, float[] BonusGround, int[] PointWon, int Server = -1)
	{
		// #0. Clear
		CArray.Clear<float>(m_VolleyRate);
		CArray.Clear<float>(m_VolleySkill);
		CArray.Clear<float>(m_AntiVolleySkill);
		CArray.Clear<float>(m_ServerChance);
		CArray.Clear<float>(m_RallyWeight);

		// #1. Initial First Serve, Ace, Double Defaults
		int		Pl, Player, T;
		float	Pph;
		for ( Pl = 0; Pl < m_Mi.NbPlayer; Pl++ )
		{
			// Pl & 1 is the team; Pl ^ 1 is the opponent facing Pl, Pl ^ 3 the other opponent.
			Player			= Pl & 1;
			CStat	ms		= pMatchStat[Player];

			// Init. Server Chance
			Pph		= m_Mp[Pl].m_Pb.Skill[(int)ESkill.e_Ace] - m_Mp[Pl].m_Pb.Skill[(int)ESkill.e_Service];
			// Serve-skill gap: Ace minus Service, plus a fifth of FirstServe minus Service.
			Pph	+= (m_Mp[Pl].m_Pb.Skill[(int)ESkill.e_FirstServe] - m_Mp[Pl].m_Pb.Skill[(int)ESkill.e_Service]) * 0.2f;

			// #A. EnergySave apply to accuracity
			float	efficiencyCoef	= m_Mp[Pl].m_FormOfDay;
			// Form of day is divided by the energy-save factor of the chosen mode; mode 0 keeps it
			// as is.
			if ( m_Mp[Pl].m_EnergyMode != 0 )
				efficiencyCoef	/= m_EnergySave[0, m_Mp[Pl].m_EnergyMode - 1];

			// #B. Luck positive or negative to compute serve
			if ( Server == -1 || (Pl ^ 2) != Server )
			{
				// The serve block runs for everyone when Server is -1; with a given Server it
				// skips that server's partner (Pl ^ 2). Partner entries other than the server are
				// halved as training doubles.
				bool	PhTraining		= Pl >= 2 && !(Pl == Server);
				float	PphReel			= Pph;

				Pph		*= 0.01f;
				// Turns the gap (now /100) into a first-serve-in ratio: a gap of 0 or more
				// approaches 1 as it grows, a negative gap decays from 0.6.
				Pph		= Pph >= 0	?	1f - es_Coach_MaxLuckBonus * Mathf.Pow(0.9f, Pph * 17.5f)
									:	0.6f * Mathf.Pow(0.875f, -Pph * es_RestBaseRate);

				// Gaussian jitter around 1.
				Pph		*= CToo.GetGaussianNum(1f, 0.06f, 0.03f);

				if ( PhTraining )
				{
					// Halve the existing count so the partner's half is averaged in.
					ms.m_FirstServe[0]	>>= 1;
					Pph					*= 0.5f;
				}

				// First serves in = serve points × ratio; the rest are stored as second serves in
				// m_WinningOn2ndServe[1].
				ms.m_FirstServe[0]	+= Mathf.RoundToInt(ms.m_FirstServe[1] * Pph);
				ms.m_WinningOn2ndServe[1]	= ms.m_FirstServe[1] - ms.m_FirstServe[0];

				// ServerChange
				float	SersoChance	=	m_Mp[Player ^ 1].m_Force[0]
									/	m_Mp[Player].m_Force[0];
				// Uses the ratio of opponent team Force[0] to own team Force[0], indexed by team
				// rather than by player.
				float	ServChance	= GetServerChance(m_Mp[Pl].m_Force[1], SersoChance);

				Pph		= 1f - ServChance;
				// Double-fault rate: e.g. gap 0 clamps to 80 so the factor is 0.2; with ServChance
				// 0.6 this gives 0.4 × 0.2 = 0.08.
				Pph	*= 1f - Mathf.Clamp(80f + PphReel * 35f / 50f, 25f, 95f) * 0.01f;

				if ( PhTraining )
				{
					ms.m_DoubleFault		>>= 1;
					Pph						*= 0.5f;
					// Doubles averages the two partners' server chances.
					m_ServerChance[Player]	= (m_ServerChance[Player] + ServChance) * 0.5f;
				}
				else
				{
					m_ServerChance[Player]	= ServChance;
				}

				if ( ms.m_WinningOn2ndServe[1] != 0 )
				{
					float	DfMmv;
					// E.g. 40 second serves and Pph 0.08 give DfMmv = 40 × 0.16 = 6.4 (if under
					// es_Coach_MaxLuckBonus), which sets the Gaussian draw of added double faults.
					DfMmv	= ms.m_WinningOn2ndServe[1] * Mathf.Min(es_Coach_MaxBusinessBonus, Pph * 2f);
					ms.m_DoubleFault	+= Mathf.RoundToInt(CToo.GetGaussianNum(DfMmv * 0.5f, DfMmv * 0.5f, DfMmv * es_MinSat));
				}

				// #C. First Serve Won
				float	SaveService		= m_Mp[Pl].m_Pb.Skill[(int)ESkill.e_Service];
				float	SaveFirstServe	= m_Mp[Pl].m_Pb.Skill[(int)ESkill.e_FirstServe];
				m_Mp[Pl].m_Pb.Skill[(int)ESkill.e_Service]		*= 0.5f;
				m_Mp[Pl].m_Pb.Skill[(int)ESkill.e_FirstServe]	*= 0.5f;

				Pph					= GetServeVsReturn(	m_Mp[Pl].m_Pb, m_Mi.Compet, BonusGround,
														m_Mp[Pl].m_XpBoost[0] * m_Mp[Pl].m_ColdBlood,
														m_Mp[Pl ^ 1].m_Pb,
														m_Mi.Compet == 1 ? m_Mp[Pl ^ 3].m_Pb : null,
														m_Mp[Pl ^ 1].m_Force[2],
														Pl & 1);
				Pph					= GetServerChance(Pph, SersoChance);

				m_Mp[Pl].m_Pb.Skill[(int)ESkill.e_Service]		= SaveService;
				m_Mp[Pl].m_Pb.Skill[(int)ESkill.e_FirstServe]	= SaveFirstServe;

				Pph					= Mathf.Clamp(ServChance / (Pph + 0.001f), 0.5f, 2f) * 100f;

				if ( PhTraining )
				{
					ms.m_WinningOn2ndServe[0]	>>= 1;
					Pph						*= 0.5f;
				}
				ms.m_WinningOn2ndServe[0]	+= Mathf.RoundToInt(Pph);

				// #D. Init Ace
				if ( PhTraining )
				{
					ms.m_Ace	>>= 1;
					ms.m_AceOn2nd	>>= 1;
				}
				// T = 0 counts aces on first serves, T = 1 on second serves, which are halved and
				// scaled by the Ace–Service gap.
				for ( T = 0; T < 2; T++ )
				{
					Pph		= m_Mp[Pl].m_Pb.Skill[(int)ESkill.e_Service] + m_Mp[Pl].m_Pb.Skill[(int)ESkill.e_FirstServe];
					if ( T != 0 )
					{
						float	Asx = (m_Mp[Pl].m_Pb.Skill[(int)ESkill.e_Ace] - m_Mp[Pl].m_Pb.Skill[(int)ESkill.e_Service]) * 0.01f;
						Pph *= 0.5f * (1f + Asx * 0.75f);
					}
					// E.g. Service + FirstServe = 140 and opponent Force[2] = 20 give 63.1 - 10 =
					// 53.1, so 0.531, squared and doubled 0.564, before form, surface and talent
					// factors.
					Pph		=	Mathf.Max(T != 0 ? 0f : 5f, Pph * 0.45f + 0.1f - m_Mp[Pl ^ 1].m_Force[2] * 0.5f) * 0.01f;
					Pph		=	CMath.Squared(Pph) * 2f;

					// For each bonus
					Pph		*=	efficiencyCoef * 2.5f;
					Pph		*=	GetSurfaceScale(BonusGround, m_GMS_AceRatePerSurf);
					// Talent
					if ( BonusGround[42] > 0f )
						Pph	=	Mathf.Min(es_Coach_MaxLuckBonus,
									Pph * (1f + es_MinSat * CMath.Squared(BonusGround[42] * m_Mp[Pl].m_Pb.Talent[4] * 0.01f))
								);
					// Doublette malus
					if ( PhTraining )
						Pph *= 0.5f;

					// Fix First Serve to Double Fault
					int		FirstForReal	= (int) Mathf.Min(ms.m_WinningOn1stServe[1] * 0.5f, ms.m_WinningOn2ndServe[1] * ms.m_WinningOn2ndServe[0] * 0.01f);
					int		NewAce			= T == 0 ? ms.m_WinningOn1stServe[1] - FirstForReal : FirstForReal;

					NewAce	= Mathf.RoundToInt(NewAce * Pph);

					// m_AceOn2nd is a subset of m_Ace.
					ms.m_Ace	+= NewAce;
					if ( T != 0 )
						ms.m_AceOn2nd	+= NewAce;
				}
			}

			// #2. Pourcentage de Volley réussi
			// Style to Volley
			EPlayStyle	Style	= m_Mp[Pl].m_Pb.Style;
			// In doubles, Varied and Volleyer map to e_Nb and every other style to Volleyer, so
			// the style tables need an e_Nb entry.
			if ( m_Mi.Compet == 1 )
			{
				if ( Style == EPlayStyle.e_Varied || Style == EPlayStyle.e_Volleyer )
					Style	= EPlayStyle.e_Nb;
				else
					Style	= EPlayStyle.e_Volleyer;
			}
			for ( int Divide = 0; Divide < 2; Divide++ )
			{
				// Divide 0 reads the volley rate when serving, 1 when returning; e_Nb uses an
				// additive surface shift instead of the scale.
				Pph		= ((Divide != 0) ? m_GMS_StyleToVolleyOnReturn : m_GMS_StyleToVolleyOnServer)[(int) Style];
				if ( m_WTA )
					Pph *= 0.75f;

				// Surface to Volley
				if ( Style != EPlayStyle.e_Nb )
					Pph	*=	GetSurfaceScale(BonusGround, m_GMS_SurfToVolley);
				else
					Pph	+= (BonusGround[42] - 1f) * 0.1f;

				// Doublette
				if ( Pl >= 2 )
				{
					// Halve the team value so the partner's half is averaged in.
					m_VolleyRate[Player, Divide]	*= 0.5f;
					Pph		*= 0.5f;
				}

				m_VolleyRate[Player, Divide]	+= Pph;
			}

			// #3. Strategy
			// We compute here all effect to volley success, and all skill relative to volley
			for ( int NoR = 0; NoR < 2; NoR++ )
			{
				// NoR 0 averages VolleyList skills, NoR 1 AntiVolleyList skills; the weights must
				// not total zero. E.g. 60 (weight 2) and 80 (weight 1) give 66.7, adding 0.667.
				float					Moyenne		= 0f;
				int						NbPoints	= 0;
				CWeightedSkill[]		Slt			= (NoR == 0 ? VolleyList : AntiVolleyList);
				float[]					Energie		= (NoR == 0 ? m_VolleySkill : m_AntiVolleySkill);

				int	J	= 0;
				for ( ; J < Slt.Length; J++ )
				{
					Moyenne		+= m_Mp[Pl].m_Pb.Skill[(int) Slt[J].Skill] * Slt[J].Weight;
					NbPoints	+= Slt[J].Weight;
				}
				Moyenne	/= NbPoints;

				// Doublette
				if ( Pl >= 2 )
				{
					Energie[Player]	*= 0.5f;
					Moyenne	*= 0.5f;
				}

				Energie[Player]	+= Moyenne * 0.01f;
			}

			// Bloc Winner, Fault
			float						Lambda	= es_RestBaseRate;
			// Doublette
			if ( Pl >= 2 )
			{
				// Halve both team rally weights so the partner's half is averaged in.
				m_RallyWeight[Player, 0]	*= 0.5f;
				m_RallyWeight[Player, 1]	*= 0.5f;
				Lambda	*= 0.5f;
			}

			for ( int NoR = 0; NoR < 2; NoR++ )
			{
				// NoR 0 builds the winner weight from surface and own style, NoR 1 the
				// forced-fault weight from the opponent's style.
				Pph		= Lambda * 0.1f;
				if ( NoR == 0 )
				{
					Pph		*=	GetSurfaceScale(BonusGround, m_GMS_SurfToWinner);
					Pph		*=	m_GMS_StyleToWinner[(int) Style];
				}
				else
					Pph		*=	m_GMS_OtherStyleToFault[(int) m_Mp[Pl ^ 1].m_Pb.Style];

				// Performance du joueur limitée par la performance de son adversaire
				float					Mpph	= 0f;
				float					OppM	= 0f;
				int						Moy		= 0;
				int						Alt		= 0;
				CWeightedSkill[]		Slt		= (NoR == 0 ? WinnerSkill : FaultSkill);

				for ( int J = 0; J < Slt.Length; J++ )
				{
					// Here Weight only flags the side: 0 averages this player's skill, nonzero
					// averages 100 minus the opponent's; each average contributes half.
					if ( Slt[J].Weight == 0 )
					{
						Moy++;
						Mpph	+= m_Mp[Pl].m_Pb.Skill[(int) Slt[J].Skill] * Pph;
					}
					else
					{
						Alt++;
						OppM	+= (100f - m_Mp[Pl ^ 1].m_Pb.Skill[(int) Slt[J].Skill]) * Pph;
					}
				}
				if ( Moy != 0 )
					m_RallyWeight[Player, NoR]	+= 0.5f * Mpph / Moy;
				if ( Alt != 0 )
					m_RallyWeight[Player, NoR]	+= 0.5f * OppM / Alt;
			}

			// Skill/Surface/RallyStyle
			for ( int J = 0; J < BonusFlag.Length; J++ )
			{
				// Each matching bonus flag adds its winner and forced-fault weights, scaled by
				// Lambda.
				if ( (m_BonusFlag[Player] & (int) BonusFlag[J].Bonus) != 0 )
				{
					m_RallyWeight[Player, 0] += Lambda * BonusFlag[J].WinnerWeight;
					m_RallyWeight[Player, 1] += Lambda * BonusFlag[J].ForcedFaultWeight;
				}
			}

			// Fastest Serve and Avg Serve
			float	Sa	= m_Mp[Pl].m_Pb.Skill[(int)ESkill.e_Service] * 0.01f;
			float	St	= m_Mp[Pl].m_Pb.Skill[(int)ESkill.e_Ace] * 0.01f;
			// Top speed from Service: 80 gives 95 + 84.8 = 179.8, × 1.135 ≈ 204.1.
			float	tF	= 95f + 106f * Sa;
			if ( m_WTA )
				tF	= tF * RemapFeminineScaleFromRate(m_WomanServeEfficiency, Sa);
			tF		*= 1.135f;
			St		-= Sa;
			// rN is 1 when Ace equals Service and falls below 1 as Ace exceeds it, lifting the
			// random part towards its maximum.
			float	rN	=	Mathf.Log(Mathf.Clamp(St, -0.99f, 0.99f) * 0.5f + 0.5f)
						/	Mathf.Log(0.5f);
			Pph		=	0.9f + 0.05f * (1f + BonusGround[42]) * 0.5f + 0.05f * Mathf.Pow(TemRandom(), rN);
			// Fastest serve keeps the maximum; the averages are summed and halved for partners.
			ms.m_FastestServe	= Mathf.Max(ms.m_FastestServe, tF * Pph);
			Pph		=	0.80f + 0.025f * (1f + BonusGround[42]) * 0.5f + 0.1f * Mathf.Pow(0.45f + 0.1f * TemRandom(), rN);
			ms.m_Avr1stServeSpeed	+= tF * Pph;
			Pph		=	0.65f + 0.0125f * (1f + BonusGround[42]) * 0.5f + 0.15f * Mathf.Pow(0.45f + 0.1f * TemRandom(), rN);
			ms.m_Avr2ndServeSpeed	+= tF * Pph;

			// Doublette
			if ( Pl >= 2 )
			{
				ms.m_Avr1stServeSpeed *= 0.5f;
				ms.m_Avr2ndServeSpeed *= 0.5f;
			}
		}

		// #. Compute relative NetApproach and Volley Win depending on NetApproach and Volley Rate
		int	I;
		// Volley rates scale by volley skill over the opponent's anti-volley skill, clamped
		// 0.3..1; on serve (I == 0) the factor is softened halfway to 1, so 0.5 becomes 0.75.
		for ( int NmNet = 0; NmNet < 2; NmNet++ )
		{
			// #4.(a) Net Approach Rate Win && Number && Net Approach (Serveur contre Relanceur!!)
			for ( I = 0; I < 2; I++ )
			{
				float	RateNatk		= Mathf.Clamp(
											(m_VolleySkill[NmNet] + 0.35f) / (m_AntiVolleySkill[NmNet ^ 1] + 0.35f),
											0.3f, 1f
										);

				if ( I == 0 )
					RateNatk		=	(RateNatk + 1f) * 0.5f;

				m_VolleyRate[NmNet, I]	*= RateNatk;
			}
		}

		for ( int toFlood = 0; toFlood < 2; toFlood++ )
		{
			// When serve-side and opponent return-side volley rates together reach the limit, both
			// are cut; F keeps the return rate from before the cut for the second line.
			if ( m_VolleyRate[toFlood, 0] + m_VolleyRate[toFlood ^ 1, 1] >= es_Coach_MaxLuckBonus )
			{
				float	F	= m_VolleyRate[toFlood ^ 1, 1];
				m_VolleyRate[toFlood ^ 1, 1] *= 1f
					- m_VolleyRate[toFlood, 0] * es_Coach_MaxLuckBonus;
				m_VolleyRate[toFlood, 0] *= 1f - F * 0.2f;
			}
		}

		// #4.(b) First Serve
		int	TotalPointWon		= 0;
		for ( int NoR = 0; NoR < 2; NoR++ )
		{
			// Here NoR is the Server
			CStat	ms1	= pMatchStat[NoR];

			TotalPointWon		+= PointWon[NoR] - ms1.m_DoubleFault - ms1.m_Ace;
			// Rally points on serve exclude double faults and aces.
			m_TotalNormalPointOnServe[NoR]	= ms1.m_FirstServe[1] - ms1.m_DoubleFault - ms1.m_Ace;
		}

		// Apply NetApproach
		for ( I = 0; I < 2; I++ )
		{
			CStat	ms2	= pMatchStat[I];

			// Tw keeps points won on serve before slot 1 is replaced by first serves in; if either
			// serve count is zero, all of Tw goes to the other slot.
			int		Tw		= ms2.m_WinningOn1stServe[1];
			ms2.m_WinningOn1stServe[1]	= ms2.m_FirstServe[0];

			if ( ms2.m_WinningOn1stServe[1] == 0 || ms2.m_WinningOn2ndServe[1] == 0 )
			{
				if ( ms2.m_WinningOn1stServe[1] == 0 )
					ms2.m_WinningOn2ndServe[0]	= Tw;
				else
					ms2.m_WinningOn1stServe[0]	= Tw;
			}
			else
			{
				// Solves Tw = Force × N × first + Force × second, then the empty loop steps Force
				// down by 0.04 until the first-serve win rate is under 0.95. E.g. 60 first, 40
				// second, N 1.25, Tw 70: Force 0.609, first won 45, second won 25.
				float	N = ms2.m_WinningOn2ndServe[0] * 0.01f + 0.05f;

				// x / (Wfs * N + Wss) = T / (Tfs * N + Tss) = Force
				float	Force	=	Tw
								/	(ms2.m_WinningOn1stServe[1] * N + ms2.m_WinningOn2ndServe[1]);

				// Only limit for the first serve.
				for ( ; Force * N >= 0.95f; Force -= 0.04f ) { }

				ms2.m_WinningOn1stServe[0]	= Mathf.FloorToInt(Force * N * ms2.m_WinningOn1stServe[1]);
				ms2.m_WinningOn2ndServe[0]	= Tw - ms2.m_WinningOn1stServe[0];

				// Post-check if more point than 2nd serve.
				if ( ms2.m_WinningOn2ndServe[0] > ms2.m_WinningOn2ndServe[1] )
				{
					ms2.m_WinningOn1stServe[0]	+= ms2.m_WinningOn2ndServe[0] - ms2.m_WinningOn2ndServe[1];
					ms2.m_WinningOn2ndServe[0]	= ms2.m_WinningOn2ndServe[1];
				}

				// Subtracting ap_DF keeps a non-zero denominator; the loop then moves points from
				// second to first serve until the first-serve win rate exceeds it, e.g. 45/60 =
				// 0.75 against 25/37 = 0.676 needs no move.
				int	ap_DF	= ms2.m_DoubleFault;
				CAssert.Check(ap_DF < ms2.m_WinningOn2ndServe[1], string.Empty);
				if ( ap_DF == ms2.m_WinningOn2ndServe[1] )
					ap_DF--;

				while (	(float) ms2.m_WinningOn1stServe[0] / ms2.m_WinningOn1stServe[1]
						<=
						(float) ms2.m_WinningOn2ndServe[0] / (ms2.m_WinningOn2ndServe[1] - ap_DF)
						&&	ms2.m_WinningOn1stServe[0] < ms2.m_WinningOn1stServe[1]
						&&	ms2.m_WinningOn2ndServe[0] != 0
					)
				{
					ms2.m_WinningOn1stServe[0]++;
					ms2.m_WinningOn2ndServe[0]--;
				}
				CAssert.Check(ms2.m_WinningOn1stServe[0] <= ms2.m_WinningOn1stServe[1], string.Empty);
			}
		}

		// NetApproach
		for ( I = 0; I < 2; I++ )
		{
			CStat	ms2	= pMatchStat[I];
			CStat	fms	= pMatchStat[I ^ 1];

			// Approaches = own rally serve points × serve volley rate + opponent rally serve
			// points × return volley rate.
			ms2.m_NetApproach[1]	=	(int) (m_TotalNormalPointOnServe[I] * m_VolleyRate[I, 0]
										+	m_TotalNormalPointOnServe[I ^ 1] * m_VolleyRate[I, 1]);
			float		S	=	m_ServerChance[I] * m_TotalNormalPointOnServe[I] * m_VolleyRate[I, 0]
								* 2f * (ms2.m_WinningOn1stServe[0] + ms2.m_WinningOn2ndServe[0])
								/ Mathf.Max(1, ms2.m_WinningOn1stServe[1] + ms2.m_WinningOn2ndServe[1]);

			// Mat and Matq each lie in 0.5..2, so Mrf lies in 0.4..0.7 and weights net wins on
			// return.
			float	Mat	=	Mathf.Clamp(
								m_Mp[I ^ 1].m_Force[0] / m_Mp[I].m_Force[0],
								0.5f, 2f
							);
			float	Matq	=	Mathf.Clamp(
									(m_VolleySkill[I] + 0.5f) / (m_AntiVolleySkill[I ^ 1] + es_Coach_MaxLuckBonus),
									0.5f, 2f
								);

			float	Mrf		=	0.3f + Mathf.Sqrt(Mathf.Clamp(Mat * Matq, 0f, 4f)) * 0.2f;
			S	+=	m_TotalNormalPointOnServe[I ^ 1] * m_VolleyRate[I, 1] * Mrf * 1.5f
					* (fms.m_WinningOn1stServe[1] + fms.m_WinningOn2ndServe[1]
						- (fms.m_WinningOn1stServe[0] + fms.m_WinningOn2ndServe[0]))
					/ Mathf.Max(1, fms.m_WinningOn1stServe[1] + fms.m_WinningOn2ndServe[1]);
			// Net points won stay under 95% of approaches (+0.25), with +0.75 before truncation.
			ms2.m_NetApproach[0]	= (int) Mathf.Min(S + 0.75f, ms2.m_NetApproach[1] * 0.95f + 0.25f);
		}

		// #5. Winner, Faute
		for ( I = 0; I < 2; I++ )
		{
			CStat	ms1	= pMatchStat[I];
			CStat	fms	= pMatchStat[I ^ 1];

			// The base rate added to both weights keeps RW above zero for the split below.
			m_RallyWeight[I, 0]	+= es_RestBaseRate;
			m_RallyWeight[I, 1]	+= es_RestBaseRate;
			float	RW	= m_RallyWeight[I, 0] + m_RallyWeight[I, 1];

			// Rally points won exclude own aces and opponent double faults; e.g. 50 with weights 3
			// and 2 gives 30 winners and 20 opponent unforced errors.
			int	Loser	= PointWon[I] - ms1.m_Ace - fms.m_DoubleFault;
			if ( Loser < 0 )
			{
				Loser	= 0;
			}
			int	W	= (int) (Loser * m_RallyWeight[I, 0] / RW);

			ms1.m_Winner			+= W;
			fms.m_UnforcedError		+= Loser - W;
		}
	}

	/// <summary>
	/// Above a rate of 0.5 the scale is unchanged; below, it moves from 1 - (1 - Scale) × es_MinSat
	/// at 0 to Scale at 0.5.
	/// </summary>
	internal float			RemapFeminineScaleFromRate(float Scale, float Rate)
	{
		if ( Rate > 0.5f )
			return Scale;
		else
			return Mathf.Lerp(1f - (1f - Scale) * es_MinSat, Scale, Rate * 2f);
	}

	internal void			ComputeMatchRate(int Server, float[] BonusGround, int PointServerWon, int PointServerLoss)
	{
		int		i;
		// Addition binds before <=, so any PointServerWon of 1 or less scales counts by 500,
		// otherwise by 100, to limit integer rounding in GenerateMatchStat.
		int		Div		= PointServerWon + PointServerWon <= 2 ? 5 * 100 : 1 * 100;

		for ( i = 0; i < 2; i++ )
		{
			CStat	ms	= m_MR_MatchStat[i];

			ms.Clear();
			// Only the server's team gets serve points; points won on serve go into
			// m_WinningOn1stServe[1], the slot GenerateMatchStat reads as Tw.
			if ( i == (Server & 1) )
			{
				ms.m_FirstServe[1]				= (PointServerWon + PointServerLoss) * Div;
				m_MR_PointWon[i]				=
				ms.m_WinningOn1stServe[1]		= PointServerWon * Div;
			}
			else
			{
				m_MR_PointWon[i]	= PointServerLoss * Div;
			}
			ms.m_TotalPoint	= m_MR_PointWon[i];
		}

		// Passing Server skips the serve block for the server's partner.
		GenerateMatchStat(m_MR_MatchStat, BonusGround, m_MR_PointWon, Server);

		CStat	msServer	= m_MR_MatchStat[Server & 1];
		// & binds before ^, so this is the other team.
		CStat	msReceiver	= m_MR_MatchStat[Server & 1 ^ 1];

		float[]	MR	= m_Mi.Rate;
		CArray.Clear<float>(MR);

		// #1. Rate First Serve
		if ( msServer.m_WinningOn1stServe[0] != 0 )
		{
			// Share of serve points won that came on first serve; left 0 when there are none.
			MR[(int)EMatchRate.e_MR_WinOn1stServe]	= msServer.m_WinningOn1stServe[0] / (float) (msServer.m_WinningOn1stServe[0] + msServer.m_WinningOn2ndServe[0]);
		}

		// #2. Rate Return fail First Serve
		int		LostOn1stServe	= msServer.m_WinningOn1stServe[1] - msServer.m_WinningOn1stServe[0];
		int		LostOn2ndServe	= msServer.m_WinningOn2ndServe[1] - msServer.m_WinningOn2ndServe[0];
		if ( LostOn1stServe != 0 )
		{
			MR[(int)EMatchRate.e_MR_LossOn1stServe]	= LostOn1stServe / (float) (LostOn1stServe + LostOn2ndServe);
		}

		// #3. Rate Ace, DoubleDefaut
		// Rate Ace
		if ( msServer.m_WinningOn1stServe[0] != 0 )
		{
			// Aces on first serve per first-serve point won.
			MR[(int)EMatchRate.e_MR_AceOn1stServe]	= (msServer.m_Ace - msServer.m_AceOn2nd) / (float) msServer.m_WinningOn1stServe[0];
		}
		if ( msServer.m_WinningOn2ndServe[0] != 0 )
		{
			MR[(int)EMatchRate.e_MR_AceOn2ndServe]	= msServer.m_AceOn2nd / (float) msServer.m_WinningOn2ndServe[0];
		}
		// Rate DoubleDefaut
		if ( msServer.m_WinningOn2ndServe[1] != 0 )
		{
			MR[(int)EMatchRate.e_MR_DoubleFault]	= msServer.m_DoubleFault / (float) msServer.m_WinningOn2ndServe[1];
		}

		// #4. Rate Volley
		float	NetShare	= m_MR_PointWon[Server & 1] == 0
							  ? 0f
							  : msServer.m_NetApproach[0]
							  / (float) m_MR_PointWon[Server & 1];
		// Both rally-win rates take what the net share of points won leaves.
		MR[(int)EMatchRate.e_MR_WinOnRallyOn1stServe]	= 1f - NetShare;
		MR[(int)EMatchRate.e_MR_WinOnRallyOn2ndServe]	= 1f - NetShare;

		// Approaches not converted, as a share of the receiver's points won.
		float	ReturnNetShare	= m_MR_PointWon[(Server & 1) ^ 1] == 0
							  ? 0f
							  : (msServer.m_NetApproach[1] - msServer.m_NetApproach[0])
							  / (float) m_MR_PointWon[(Server & 1) ^ 1];
		MR[(int)EMatchRate.e_MR_LossOnRallyOn1stServe]	= 1f - ReturnNetShare;
		MR[(int)EMatchRate.e_MR_LossOnRallyOn2ndServe]	= 1f - ReturnNetShare;

		// Rate Winning. ...
		float	Sqjug		= Mathf.Min(msServer.m_NetApproach[0] * 0.33f, msReceiver.m_UnforcedError * 0.66f);
		float	Nmhdsq		= Mathf.Min(msServer.m_NetApproach[0] - Sqjug, msServer.m_Winner * 0.95f);
		float	Ahn			= msServer.m_Winner - Nmhdsq;
		float	Ahn2		= msReceiver.m_UnforcedError - Sqjug;
		MR[(int)EMatchRate.e_MR_WinnerOnRally]	= Ahn / Mathf.Max(0.1f, Ahn + Ahn2);
		MR[(int)EMatchRate.e_MR_WinnerOnNet]	= Nmhdsq / Mathf.Max(0.1f, Nmhdsq + Sqjug);

		// Rate Winning. ...
		float	Sqjug1		= Mathf.Min((msServer.m_NetApproach[1] - msServer.m_NetApproach[0]) * 0.66f, msReceiver.m_Winner * 0.95f);
		float	Sqjug2		=	Mathf.Min(msServer.m_NetApproach[1] - msServer.m_NetApproach[0] - Sqjug1,
									msServer.m_UnforcedError * 0.66f);
		float	Nmhdsq2		= msServer.m_UnforcedError - Sqjug2;
		float	Ahn2b		= msReceiver.m_Winner - Sqjug1;
		MR[(int)EMatchRate.e_MR_FaultOnRally]	= Nmhdsq2 / Mathf.Max(0.1f, Nmhdsq2 + Ahn2b);
		MR[(int)EMatchRate.e_MR_FaultOnNet]	= Sqjug2 / Mathf.Max(0.1f, Sqjug2 + Sqjug1);

		// Rate Winning. ...
		float	Sqjug3	= Mathf.Min(msReceiver.m_NetApproach[0] * 0.33f, msServer.m_UnforcedError * 0.66f);
		float	Sqjug4	= Mathf.Min(msReceiver.m_NetApproach[0] - Sqjug3, msReceiver.m_Winner * 0.95f);
		float	Sqjug2b	= msReceiver.m_NetApproach[1] - msReceiver.m_NetApproach[0] - Sqjug3;
		// Divides by the server's scaled serve points, which is nonzero whenever any point was
		// given.
		float	Sqjug2r	= Sqjug2b * Nmhdsq / msServer.m_FirstServe[1];
		float	Sqjug5	= msReceiver.m_NetApproach[0] - Sqjug4;
		float	Sqjug2c	= Mathf.Min(msReceiver.m_NetApproach[1] - msReceiver.m_NetApproach[0] - Sqjug2b,
							msReceiver.m_UnforcedError * 0.66f);
		float	Hgun	= Mathf.Min(
							msReceiver.m_NetApproach[0] * 0.33f,
							Mathf.Min(msServer.m_UnforcedError * 0.66f, Sqjug5 * 0.98f));
		MR[(int)EMatchRate.e_MR_RallyWinnerAgainstNet]	= (Sqjug2b - Sqjug2r) / Mathf.Max(0.1f, Ahn);
		MR[(int)EMatchRate.e_MR_RallyFaultAgainstNet]	= Hgun / Mathf.Max(0.1f, (float) msServer.m_UnforcedError);
		MR[(int)EMatchRate.e_MR_NetWinnerAgainstNet]	= Sqjug2r / Mathf.Max(0.1f, Ahn);
		MR[(int)EMatchRate.e_MR_NetFaultAgainstNet]	= (Sqjug5 - Hgun) / Mathf.Max(0.1f, Sqjug2);

		// Rate Winning. ...
		float	Sqjug6		= Sqjug2c * 0.8f;
		// Integer floors of 1 guard against an empty error count.
		MR[(int)EMatchRate.e_MR_RallyWonAgainstNetFault]	= Sqjug6 / Mathf.Max(1, msReceiver.m_UnforcedError);
		MR[(int)EMatchRate.e_MR_NetWonAgainstNetFault]	= Sqjug2c * 0.2f / Mathf.Max(1, msReceiver.m_UnforcedError);

		// Rate Winning. ...
		float	Sqjug7		= msReceiver.m_NetApproach[0] * 0.8f;
		MR[(int)EMatchRate.e_MR_RallyLossAgainstNet]	= Sqjug7 / Mathf.Max(1, msReceiver.m_TotalPoint);
		MR[(int)EMatchRate.e_MR_NetLossAgainstNet]	= msReceiver.m_NetApproach[0] * 0.2f / Mathf.Max(1, msReceiver.m_TotalPoint);

		// #6. Force of Player on Service
		for ( int I = 0; I < m_Mi.NbPlayer; I++ )
		{
			// Slots 21 and 22 take the server's and receiver's teams; in doubles each partner adds
			// half. E.g. Accuracy 60, Speed 50 gives 85 / 310 ≈ 0.274.
			int		J		= (I & 1) == (Server & 1)
							  ? 21
							  : 22;

			float	DoublesScale	= m_Mi.NbPlayer > 2 ? 0.5f : 1f;

			CPlayerBnk	pb	= m_Mp[I].m_Pb;

			MR[J] += DoublesScale * (pb.Skill[((int) ESkill.e_Accuracy)] + 25f)
							 / (pb.Skill[((int) ESkill.e_Accuracy)] + pb.Skill[((int) ESkill.e_Speed)] * 3f + 100f);
		}
	}

#endregion
#region "Public Functions"

	/// <summary>
	/// Writes the event and the current system time to the ini section of Team 0 or 1, swapping
	/// sections when SwapExportTeam is set.
	/// </summary>
	internal void					SetMatchEvent(int Team, EMatchEvent Event)
	{
		string	T1		= "Match_t1";
		string	T2		= "Match_t2";
		if ( m_Mi.SwapExportTeam )
			CToo.Swap(ref T1, ref T2);

		CToo.m_Ini.SetValue(Team == 0 ? T1 : T2, "Event", (double)Event);
		CToo.m_Ini.SetValue(Team == 0 ? T1 : T2, "EventTime", CToo.m_SystemTime);
	}
#endregion
}
