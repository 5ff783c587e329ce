/*
 * Builds yearly career rankings for computer-controlled players and creates replacement players
 * when others retire. Regenerate picks a source player of the same country and clones it through
 * CreateNewFictionalPlayer. It then gives the clone a best rank from the shared pool, finishes it
 * through FinalizeNewPlayer and calls Evolve with Firstcall set. That first call fixes the career
 * length, the rising and falling phases and the -4 "to compute" markers; later Evolve calls fill
 * one year each from those phases. HarmonizeRankings then renumbers the current year's top 100 per
 * singles and doubles and writes the result into both RankPerYear arrays, which Evolve keeps in
 * step.
 */
using System;
using UnityEngine;

partial class CWorldTour
{
	//-------------------------------------------------------------------------
	internal void	Evolve(CPlayerBnk pb, bool Firstcall = false, int ForcedYearIndex = -1)
	{
		// Human players keep their rankings as they are; nothing below runs for them.
		if (IsHuman(pb))
			return;

		int		i;

		if (Firstcall)
		{
			// The years already filled in RankPerYear count as guideline years; the e_NbYear slot
			// is later overwritten with the full career length.
			int		NbActiveGuidelineYears	= pb.Date[(int)CPlayerBnk.EPlayerDate.e_NbYear];
			// Holds the incoming best rank so that later steps can check the adjusted rank only
			// got better and can tell whether special skills must be adapted.
			int		BestRank				= pb.BestRank;
			bool	OutdatedGuideline		= false;

			// Only a warning: the copy below uses the shorter of the two array lengths, so
			// execution goes on.
			if (NbActiveGuidelineYears > pb.RankPerYear.Length)
				Debug.LogWarningFormat("'{0}' has wrong EPlayerDate.e_NbYear with {1} and only {2} RankPerYear", pb, NbActiveGuidelineYears, pb.RankPerYear.Length);

			// With no guideline years this is 0, which takes none of the rank-based extensions
			// below.
			int		LastPrepYearRank	= (NbActiveGuidelineYears != 0) ? (int)pb.RankPerYear[NbActiveGuidelineYears - 1] : 0;

			// For this marker the career just loses its last year; the length rules below are
			// skipped and OutdatedGuideline stays false.
			if (LastPrepYearRank == -3)		// Joueurs auditionnés dont la rangée a été stoppée en cours d'année
			{
				pb.Date[(int)CPlayerBnk.EPlayerDate.e_NbYear]--;
			}
			else
			{
				// If the guideline already reaches the tour's last played year, the career length
				// is kept and the best-rank boost further down is skipped.
				int		AgeMoreGuideline	= pb.Date[(int)CPlayerBnk.EPlayerDate.e_YearStart] + pb.Date[(int)CPlayerBnk.EPlayerDate.e_NbYear];

				if (AgeMoreGuideline <= m_LastYear[m_Wind])
				{
					OutdatedGuideline = true;
				}
				else
				{
					// Détermination des années restantes d'évolution
					if (pb.GlobalSingleDouble >= 0.75f)
					{
						// Length is chosen by priority: mostly-doubles profile 16, best rank 1 to
						// 4 gets 12, better than m_PoorRank takes es_NbWeekLookingForCoach,
						// otherwise 14. A BestRank of 0 counts as unranked.
						pb.Date[(int)CPlayerBnk.EPlayerDate.e_NbYear] = 16;
					}
					else if (pb.BestRank != 0 && pb.BestRank < 5)
					{
						pb.Date[(int)CPlayerBnk.EPlayerDate.e_NbYear] = 12;
					}
					else if (pb.BestRank != 0 && pb.BestRank < m_PoorRank)
					{
						pb.Date[(int)CPlayerBnk.EPlayerDate.e_NbYear] = CWorldTour.es_NbWeekLookingForCoach;
					}
					else
					{
						pb.Date[(int)CPlayerBnk.EPlayerDate.e_NbYear] = 14;
					}

					// A strong last guideline year extends the career: with 5 guideline years, a
					// final rank of 8 forces at least 7 years and a rank of 20 at least 6.
					if (LastPrepYearRank > 0)
					{
						if (LastPrepYearRank <= 10)
						{
							pb.Date[(int)CPlayerBnk.EPlayerDate.e_NbYear] = (short)Mathf.Max(NbActiveGuidelineYears + 2, (int)pb.Date[(int)CPlayerBnk.EPlayerDate.e_NbYear]);
						}
						else if (LastPrepYearRank <= 35)
						{
							pb.Date[(int)CPlayerBnk.EPlayerDate.e_NbYear] = (short)Mathf.Max(NbActiveGuidelineYears + 1, (int)pb.Date[(int)CPlayerBnk.EPlayerDate.e_NbYear]);
						}
					}

					// Age in the final career year is start plus length minus birth. Example:
					// start 2000, length 12, birth 1982 gives 30; a minimum of 32 would add 2
					// years.
					int		AgeRetirement	= pb.Date[(int)CPlayerBnk.EPlayerDate.e_YearStart] + pb.Date[(int)CPlayerBnk.EPlayerDate.e_NbYear] - pb.Date[(int)CPlayerBnk.EPlayerDate.e_YearBirth];

					if (AgeRetirement < m_MinRetiringAge)
						pb.Date[(int)CPlayerBnk.EPlayerDate.e_NbYear] += (short)(m_MinRetiringAge - AgeRetirement);

					// The career is never shorter than the years already filled, so guideline
					// ranks stay inside the arrays.
					pb.Date[(int)CPlayerBnk.EPlayerDate.e_NbYear] = (short)Mathf.Max((int)pb.Date[(int)CPlayerBnk.EPlayerDate.e_NbYear], NbActiveGuidelineYears);
				}
			}

			// The array is reallocated only when the length differs.
			if (pb.Evolve.RankPerYear == null  ||  pb.Evolve.RankPerYear.Length != pb.Date[(int)CPlayerBnk.EPlayerDate.e_NbYear])
				pb.Evolve.RankPerYear = new float[pb.Date[(int)CPlayerBnk.EPlayerDate.e_NbYear]];

			// Guideline ranks are copied first; the loop after it then overwrites every later year
			// with -4, which later calls read as "not yet computed".
			int		NbCommonYears	= Mathf.Min(pb.RankPerYear.Length, pb.Evolve.RankPerYear.Length);
			for (i = 0; i < NbCommonYears; i++)
				pb.Evolve.RankPerYear[i] = pb.RankPerYear[i];

			for (i = NbActiveGuidelineYears; i < pb.Evolve.RankPerYear.Length; i++)
				pb.Evolve.RankPerYear[i] = -4.0f;

			// When the career outgrew pb.RankPerYear, both fields now refer to one array, so later
			// writes to either show in both; otherwise the -4 markers are written separately.
			if (pb.Evolve.RankPerYear.Length > pb.RankPerYear.Length)
			{
				pb.RankPerYear = pb.Evolve.RankPerYear;
			}
			else for (i = NbActiveGuidelineYears; i < pb.Evolve.RankPerYear.Length; i++)
			{
				pb.RankPerYear[i] = -4.0f;
			}

			// Age at the start of the career, used to turn ages into year indexes from the start.
			int		PreActiveAge		= pb.Date[(int)CPlayerBnk.EPlayerDate.e_YearStart] - pb.Date[(int)CPlayerBnk.EPlayerDate.e_YearBirth];

			// Rising years are a Gaussian age sample minus the starting age, never below 0.
			// Example: a sample of 25 with start age 17 gives 8 rising years.
			pb.Evolve.NbRisingYear		= (sbyte)Mathf.Max(0, (int)CToo.GetGaussianNum(25.25f, 5.0f, 0.05f) - PreActiveAge);
			// The first falling year index is capped by es_AutoSaveSlot and then pushed later for
			// doubles-leaning players and for former number ones.
			pb.Evolve.FirstFallingYear	= (sbyte)Mathf.Min(CWorldTour.es_AutoSaveSlot, TemRandom(4) + m_FallingAge - PreActiveAge);

			if (pb.GlobalSingleDouble >= 0.25f)
				pb.Evolve.FirstFallingYear += (sbyte)(TemRandom(2) + 1);

			if (pb.GlobalSingleDouble > 0.5f)
				pb.Evolve.FirstFallingYear += 1;
			else if (pb.BestRank == 1)
				pb.Evolve.FirstFallingYear += 1;

			// The fall runs from FirstFallingYear to the larger of the career length and
			// es_NbResultForRankingWTA. Example: length 14 and first falling year 10 give 5
			// falling years.
			pb.Evolve.NbFallingYear		= (sbyte)(Mathf.Max(CWorldTour.es_NbResultForRankingWTA, pb.Evolve.RankPerYear.Length) - pb.Evolve.FirstFallingYear + 1);

			if (OutdatedGuideline == false)
			{
				if (NbActiveGuidelineYears != 0)
				{
					// In the rising phase the best rank is divided by (rising years left + 1)^2 +
					// 1. Example: BestRank 200, 6 rising years, 4 guideline years gives 200 / 10 =
					// 20, then TemRandom(10) is subtracted, never below 1.
					if (NbActiveGuidelineYears <= pb.Evolve.NbRisingYear)
					{
						// Plus le joueur à un rang éloigné de son objectif en fin première saison mineure, plus son évolution sera rapide
						pb.BestRank	= (short)(pb.BestRank / (CMath.SquaredI(pb.Evolve.NbRisingYear - NbActiveGuidelineYears + 1) + 1));
						pb.BestRank	= (short)Mathf.Max(pb.BestRank - TemRandom(10), 1);	// Sinon trop figé pour l'historique
					}
					else if (NbActiveGuidelineYears < pb.Evolve.FirstFallingYear - 1)
					{
						// In the plateau the divisor grows with the years left before the fall;
						// adding 0.99 before truncation nearly rounds up. The random reduction
						// after it scales with those years and with the rank itself.
						pb.BestRank	= (short)(pb.BestRank / ((pb.Evolve.FirstFallingYear - NbActiveGuidelineYears - 1) * CWorldTour.es_Coach_MaxBusinessBonus + 1.0f) + 0.99f);

						int		Rand	= TemRandom((int)((pb.Evolve.FirstFallingYear - NbActiveGuidelineYears) * (1.0f + pb.BestRank / CWorldTour.es_RestBaseRate)));
						pb.BestRank	= (short)Mathf.Max(pb.BestRank - Rand, 1);
					}
				}

				// Des fois on reste bloqué aux alentours de 650
				while (pb.BestRank >= 650)
					pb.BestRank -= CWorldTour.es_MaxTravelZone;

				// Ranks are numbers where smaller is better, so every adjustment above may only
				// have lowered the value.
				CAssert.Check(BestRank >= pb.BestRank);

				// Skills are adapted only when the best rank changed.
				if (pb.BestRank != BestRank)
					AdaptSpecialSkills(pb, false, -1.0f);
			}

			// Valeur définitive en fonction d'un Best Rank éventuellement modifié
			pb.Evolve.BestRank		= pb.BestRank;
			// Rank reached at the end of the fall: twice the best rank plus 50 plus
			// TemRandom(BestRank * 10), capped at es_WorstRank. Example: best 10 gives 70 plus
			// TemRandom(100).
			pb.Evolve.FallingRank	= (short)Mathf.Min(pb.BestRank * 2 + 50 + TemRandom(pb.BestRank * 10), CWorldTour.es_WorstRank);
			// Used as the exponent on fall progress below; under 1 the drop comes early in the
			// fall, over 1 it comes late.
			pb.Evolve.FallingPower	= TemRandom() * 2.5f + 0.25f;
		}

		// Year index counted from the career start, unless the caller forces one.
		i = (ForcedYearIndex >= 0) ? ForcedYearIndex : m_Global.GetCurrentYear() - pb.Date[(int)CPlayerBnk.EPlayerDate.e_YearStart];

		// Nothing is done before the career starts or for the year just after the last one.
		if (i < 0  ||  i == pb.Evolve.RankPerYear.Length)
			return;

		// A value other than -4 is a preset rank. It is copied and flagged, and HarmonizeRankings
		// keeps flagged players in a separate list.
		if (pb.Evolve.RankPerYear[i] != -4)
		{
			// Le joueur est auditionne et son rang est défini
			CAssert.Check(pb.Evolve.RankPerYear.Length > i, "Corrupted RankPerYear");
			pb.RankPerYear[i]							= pb.Evolve.RankPerYear[i];
			pb.Evolve.ManualRankingForCurrentYear		= true;
		}
		else
		{
			// A year still to compute must carry the -4 marker in both arrays.
			CAssert.Check(pb.RankPerYear[i] == -4);

			pb.Evolve.ManualRankingForCurrentYear		= false;

			if (i == 0)
			{
				// First-year rank is BestRank + 100 plus a random span of min(100 +
				// (BestRank/5)^2, active players − BestRank − 100). Example: BestRank 50 with 1000
				// active gives 150 + TemRandom(200).
				int		NbValidPlayOrder   = Mathf.Min(100 + CMath.SquaredI(pb.BestRank / 5), m_NbPlayerActive - (pb.BestRank + 100));
						NbValidPlayOrder   = pb.BestRank + 100 + TemRandom(NbValidPlayOrder);

				pb.RankPerYear[i]			= Mathf.Min(NbValidPlayOrder, CWorldTour.es_WorstRank);
			}
			else
			{
				if (i < pb.Evolve.NbRisingYear)
				{
					// Progress goes through two square roots, which is a fourth root. Example:
					// year 2 of 8 gives 0.25, then 0.5, then about 0.71; first-year 300 and best
					// 20 give a limit of about 102.
					float	RisingRace			= Mathf.Pow((float)i / (float)pb.Evolve.NbRisingYear, 0.5f);
					float	Limite				= Mathf.Lerp(pb.RankPerYear[0], pb.BestRank, Mathf.Sqrt(RisingRace));

					float	MinRank				= 0.0f;
					int		PresumeNbRanking		= 0;

					// The limit may not be worse than the average of up to three previous positive
					// ranks, so a career does not slide back while rising.
					for (int j = 0; j < 3  &&  j < i; j++)
					{
						int		LastYear	= i - 1 - j;

						if (pb.RankPerYear[LastYear] > 0.0f)
						{
							MinRank					   += (int)(pb.RankPerYear[LastYear]);
							PresumeNbRanking++;
						}
					}

					if (PresumeNbRanking > 0)
						Limite				= Mathf.Min(Limite, MinRank / PresumeNbRanking);

					float	Evolve				= Limite - pb.BestRank;

					// The factor TemRandom() * 0.8 - 0.3 moves the rank toward the best rank when
					// negative and away from it when positive. The result is clamped between
					// BestRank and es_WorstRank.
					pb.RankPerYear[i]			= (int)Mathf.Clamp((int)(Limite + Evolve * (TemRandom() * 0.8f - 0.3f)), (int)pb.BestRank, CWorldTour.es_WorstRank);
				}
				else if (i >= pb.Evolve.FirstFallingYear)
				{
					// FallingRank is stored back, so the 1.15 × first-year cap holds for all later
					// years.
					pb.Evolve.FallingRank	= (short)Mathf.Min(pb.Evolve.FallingRank, pb.RankPerYear[0] * 1.15f);

					// Example: second falling year of 5 gives 0.4, and power 2 gives 0.16. With
					// best 10 and falling rank 80 the limit is 10 × 0.84 + 80 × 0.16 = 21.2.
					float	FallRace			= (float)(i - pb.Evolve.FirstFallingYear + 1) / (float)pb.Evolve.NbFallingYear;
							FallRace		= Mathf.Pow(FallRace, pb.Evolve.FallingPower);

					float	Limite			= pb.BestRank * (1.0f - FallRace) + pb.Evolve.FallingRank * FallRace;

					float	Evolve			= Limite - pb.BestRank;

					// The lower bound max(BestRank, 0.6 × previous − 40) stops a falling player
					// from jumping up too far. Example: previous 200 cannot become better than 80.
					pb.RankPerYear[i]			= Mathf.Clamp((int)(Limite + Evolve * (TemRandom() * 0.8f - 0.3f)), Mathf.Max((int)pb.BestRank, (int)(0.6f * pb.RankPerYear[i - 1]) - 40), CWorldTour.es_WorstRank);
				}
				else
				{
					// In the plateau years a squared random value favours the low end of each
					// range. Example: best 20 ranges from 18 to 75; a best of 1 ranges from 0.5 to
					// 10.
					float	Rand	= TemRandom();

					int		NextStep	= (pb.BestRank == 1)
											? Mathf.RoundToInt(Mathf.Lerp(pb.BestRank * 0.5f, pb.BestRank * 3.0f + 7.0f, Mathf.Pow(Rand, 2.0f)))
											: (pb.BestRank < 8)
												? Mathf.RoundToInt(Mathf.Lerp(pb.BestRank * 0.5f, pb.BestRank * 1.5f + 25.0f, Mathf.Pow(Rand, 2.5f)))
												: Mathf.RoundToInt(Mathf.Lerp(pb.BestRank * 0.9f, pb.BestRank * 3.5f + 5.0f, Mathf.Pow(Rand, 2.0f)));

					// In rare years Pow(TemRandom(), 2) × 50 + 5 is added as an extra drop.
					if (TemRandom() < 0.1f)
						NextStep += (int)(Mathf.Pow(TemRandom(), 2.0f) * 50.0f + 5.0f);

					pb.RankPerYear[i]	= Mathf.Clamp(NextStep, (int)pb.BestRank, CWorldTour.es_WorstRank);

					// Only on the first call the rank cannot beat floor(sqrt(previous)); a
					// previous 100 keeps it at 10 or worse.
					if (i != 0  &&  Firstcall  &&  pb.RankPerYear[i - 1] > 0)
						pb.RankPerYear[i] = Mathf.Max(Mathf.Floor(Mathf.Sqrt(pb.RankPerYear[i - 1])), pb.RankPerYear[i]);
				}

				// Top-3 players who started more than two years before the last tour year get a
				// capped drop. In the first game years the cap is previous × 2 + 1. Later, outside
				// the final career year, it is BestRank × 5 + 15, so best 2 gives 25.
				if (pb.RankPerYear[i - 1] > 0  &&  pb.BestRank <= 3  &&  pb.Date[(int)CPlayerBnk.EPlayerDate.e_YearStart] < m_LastYear[m_Wind] - 2)
				{
					if (m_Global.YearIndex <= 1)
					{
						pb.RankPerYear[i] = Mathf.Min(pb.RankPerYear[i], pb.RankPerYear[i - 1] * 2.0f + 1);
					}
					else
					{
						if (i < pb.Date[(int)CPlayerBnk.EPlayerDate.e_NbYear] - 1)
							pb.RankPerYear[i] = Mathf.Min(pb.RankPerYear[i], pb.BestRank * 5 + 15);
					}
				}
			}

			// Whole ranks are stored in both arrays; only HarmonizeRankings later adds fractions.
			pb.Evolve.RankPerYear[i]	= pb.RankPerYear[i] = Mathf.Floor(pb.RankPerYear[i]);

			if (pb.BestRank < 10)
				Debug.LogFormat("{0} ; RpY {1} = {2}", pb, i, pb.RankPerYear[i]);
		}
	}


	//-------------------------------------------------------------------------
	internal CPlayerBnk		CreateNewFictionalPlayer(CPlayerBnk Other, int StartYear)
	{
		// The bank is grown when full, before the new slot at m_NbPlayerTotal is used.
		if (m_NbPlayerTotal == m_MaxPlayerTotal)
			ExtendBanks(-1);

		// The slot is cleared first and then filled with a copy of the source player.
		ClearPlayer(m_NbPlayerTotal);

		CPlayerBnk	NewPb			= GetPlayerBnk(m_NbPlayerTotal);

		NewPb.CopyFrom(Other);

		NewPb.Date[(int)CPlayerBnk.EPlayerDate.e_YearStart]	= (short)StartYear;
		// Birth year is set so the player starts at m_StartAge.
		NewPb.Date[(int)CPlayerBnk.EPlayerDate.e_YearBirth]	= (short)(NewPb.Date[(int)CPlayerBnk.EPlayerDate.e_YearStart] - m_StartAge);
		NewPb.CalculateBdDayInYear();
		// 30000 matches the empty value HarmonizeRankings uses, far beyond any real rank.
		NewPb.Rank			= 30000;
		// TourNum takes the slot index; the total count is raised only afterwards.
		NewPb.TourNum		= (short)m_NbPlayerTotal++;

		// The seed mixes the source TourNum with the new TourNum shifted 16 bits, so the outfit
		// depends only on this pair.
		m_TmpRandom.SetSeed((uint)Other.TourNum + (uint)((uint)NewPb.TourNum << 16), 613566701, 858993401);
		LoadOutfitBnk(NewPb, m_TmpRandom, null, null, null, false);

		return NewPb;
	}


	//-------------------------------------------------------------------------
	internal void	FinalizeNewPlayer(CPlayerBnk NewPb, bool PureJunior = false)
	{
		// Names come first, then style and hand, and base skills last.
		NewPb.SetShortNames(false);
		NewPb.Style			= GetRandomStyle();

		SetDoubleHand(NewPb, PureJunior);

		SetBaseSkill(NewPb, true);
	}


	//-------------------------------------------------------------------------
	internal void	Regenerate(CPlayerBnk pb, short[] pBestRank, int NbRetiring, int RetiringIndex, int CurrentYear, ref int NbTopRank)
	{
		// ++ Trouve prénom, nom et date de naissance
		int						RegenerationIndex	= m_Country[pb.Country].RegenerationIndex;

		// Each country keeps its own cursor into the base bank; out-of-range values wrap to 0.
		if (RegenerationIndex >= m_NbPlayerBnkBase)
			RegenerationIndex		= 0;

		int						InitRegenerationIndex	= RegenerationIndex;

		// On ricoche afin de ne pas prendre le nouveau en cours de création
		pb.Evolve.ManualRankingForCurrentYear	= false;

		// Circular scan from the cursor. Loop counts full turns: turn 0 needs the same country, an
		// inactive source and BestRank ≥ es_MinCloneRank. Turn 1 accepts active sources, turn 2
		// ignores the rank, and after turn 3 the current entry is taken with an error.
		for (int Loop = 0; ; )
		{
			CPlayerBnk		BnkSrc;

			BnkSrc = GetPlayerBnk(RegenerationIndex++);

			if (RegenerationIndex >= m_NbPlayerBnkBase)
				RegenerationIndex					   = 0;

			if (RegenerationIndex == InitRegenerationIndex)
				Loop++;

			bool	Found	= (BnkSrc.Country == pb.Country  &&  (BnkSrc.CurrentActiveIndex == -1  ||  Loop > 0))
								&&  (BnkSrc.BestRank >= CWorldTour.es_MinCloneRank  ||  Loop > 1);

			if (Loop > 3)
			{
				Debug.LogError("Regenerate Failure!");
				Found	= true;
			}

			if (Found)
			{
				// The cursor is saved past the chosen source, so the next clone for this country
				// starts after it.
				m_Country[pb.Country].RegenerationIndex	= (short)RegenerationIndex;

				CPlayerBnk	NewPb						= CreateNewFictionalPlayer(BnkSrc, CurrentYear);

				// Rnd is remapped so the country's TopRatio becomes its chance to take one of the
				// remaining top slots. Example: TopRatio 0.2 and half the slots top maps 0.1 to
				// 0.25 and 0.6 to 0.75.
				float		Rnd							= TemRandom();
				float		TopRatio					= Mathf.Max(0.01f, m_Country[pb.Country].m_TopPlayerRatio[m_Wind].TopPlayerRatio);
				float		RatioTopRemaining			= NbTopRank / ((float)(NbRetiring - RetiringIndex));

				if (RatioTopRemaining > 0.0f  &&  RatioTopRemaining < 1.0f)
				{
					if (Rnd < TopRatio)
						Rnd									*= RatioTopRemaining / TopRatio;
					else
						Rnd									 = (Rnd - TopRatio) * (1.0f - RatioTopRemaining) / (1.0f - TopRatio) + RatioTopRemaining;
				}

				// Landing in the top share uses up one top slot for the retirees still to come.
				if (Rnd < RatioTopRemaining)
					NbTopRank--;

				// Picks the Indice-th entry of pBestRank that is still unused; used entries are
				// set to -1 and skipped.
				int			Indice						= (int)(Rnd * (NbRetiring - RetiringIndex));

				for (int i = 0; Indice >= 0; i++)
				{
					if (pBestRank[i] < 0)	// < 0 to ignore
						continue;

					if (Indice == 0)
					{
						NewPb.BestRank					= pBestRank[i];
						pBestRank[i]					= -1;	// To ignore it next times
						break;
					}

					Indice--;
				}

				CAssert.Check(Indice >= 0);

				// Zero guideline years makes the first Evolve call plan the whole career from
				// scratch.
				NewPb.Date[(int)CPlayerBnk.EPlayerDate.e_NbYear]	= 0;

				if (SetRandomName(NewPb, NewPb.Country, false, false) == false)
				{
					bool		IsNameOfLivingPlayer			= false;

					// Looks for a clone of the same country, active within the last four years,
					// with the same name, among players created after the base bank.
					if (BnkSrc.CurrentActiveIndex == -1)	// The player is legitimate (the 'actives' have their own surname, they are no clone!) 
					{
						for (int i = m_NbPlayerBnkBase; i < m_NbPlayerTotal; i++)
						{
							if (i == NewPb.TourNum)
								continue;

							CPlayerBnk	Other	= GetPlayerBnk(i);

							if (Other.Country == NewPb.Country  &&  Other.Date[(int)CPlayerBnk.EPlayerDate.e_YearStart] + Other.Date[(int)CPlayerBnk.EPlayerDate.e_NbYear] > CurrentYear - 4  &&  Other.Name.Equals(NewPb.Name))
							{
								IsNameOfLivingPlayer	= true;
								break;
							}
						}
					}

					// A clone of an active source or of a living player gets its first name from
					// the next USA player. The part before the separator is taken from that
					// player, and ones without a first name or with the same first name are
					// skipped.
					if (BnkSrc.CurrentActiveIndex != -1	||  IsNameOfLivingPlayer)
					{
						if (m_UsaCountry != -1)		// Usa names have a bug
						{
							if ((uint)m_UsaNamePlayerIndex >= m_NbPlayerBnk)
								m_UsaNamePlayerIndex	= 0;

							if (NewPb.NbFirstNameChar > 0  &&  NewPb.NbFirstNameChar + 1 < NewPb.Name.Length)
							{
								for (int	j = 0; j < m_NbPlayerBnkBase; j++)
								{
									int		UsaIdx		= j + m_UsaNamePlayerIndex;

									if (UsaIdx >= m_NbPlayerBnk)
										UsaIdx			-= m_NbPlayerBnk;

									CPlayerBnk	BnkUsa	= GetPlayerBnk(UsaIdx);

									if (BnkUsa.Country == m_UsaCountry)
									{
										if (BnkUsa.NbFirstNameChar == 0)
											continue;

										int		MIn		= BnkUsa.NbFirstNameChar + 1;

										if (string.Compare(BnkUsa.Name, 0, NewPb.Name, 0, MIn, true) == 0)
											continue;

										// On ne retient que l'initial
										string	Sur		= NewPb.Name;

										// Names store the first name, one separator character,
										// then the surname. Example: "Ab Cdef" with a US entry
										// "Xyz Q" becomes "Xyz Cdef" and NbFirstNameChar 3.
										NewPb.Name		= BnkUsa.Name.Substring(0, MIn);	// On place directement le prénom US dans le nom
										NewPb.Name		+= Sur.Substring(NewPb.NbFirstNameChar + 1);
										NewPb.NbFirstNameChar	= (byte)(MIn - 1);
										m_UsaNamePlayerIndex	= UsaIdx + 1;
										break;
									}
								}
							}
						}
					}
				}

				FinalizeNewPlayer(NewPb);

				// Evolve must come after FinalizeNewPlayer, since it may call AdaptSpecialSkills
				// on the base skills.
				Evolve(NewPb, true);

				break;
			}
		}
	}


	//-------------------------------------------------------------------------
	private EPlayStyle	GetRandomStyle()
	{
		// Cumulative thresholds; the two tours differ only in how Varied and AllRounder are split,
		// and the last 10 percent returns e_Counter.
		float	Rnd			= TemRandom();

		if (m_WTA)
		{
			if (Rnd < 0.18f)
				return EPlayStyle.e_Defender;
			if (Rnd < 0.25f)
				return EPlayStyle.e_Bulldog;
			if (Rnd < 0.39f)
				return EPlayStyle.e_PowerBaseliner;
			if (Rnd < 0.45f)
				return EPlayStyle.e_CounterPuncher;
			if (Rnd < 0.63f)
				return EPlayStyle.e_Puncher;
			if (Rnd < 0.75f)
				return EPlayStyle.e_Varied;
			if (Rnd < 0.83f)
				return EPlayStyle.e_AllRounder;
			if (Rnd < 0.90f)
				return EPlayStyle.e_Volleyer;
		}
		else
		{
			if (Rnd < 0.18f)
				return EPlayStyle.e_Defender;
			if (Rnd < 0.25f)
				return EPlayStyle.e_Bulldog;
			if (Rnd < 0.39f)
				return EPlayStyle.e_PowerBaseliner;
			if (Rnd < 0.45f)
				return EPlayStyle.e_CounterPuncher;
			if (Rnd < 0.63f)
				return EPlayStyle.e_Puncher;
			if (Rnd < 0.74f)
				return EPlayStyle.e_Varied;
			if (Rnd < 0.81f)
				return EPlayStyle.e_AllRounder;
			if (Rnd < 0.90f)
				return EPlayStyle.e_Volleyer;
		}

		return EPlayStyle.e_Counter;
	}


	
	//-------------------------------------------------------------------------
	internal void	HarmonizeRankings()
	{
		int		CurrentYear		= m_Global.GetCurrentYear();
		float	BestKnowledgeDuration;
		const int	MaxPlayer		= 100;

		// Ties are broken by how close a player's age is to this value, so players near their peak
		// age rank higher.
		if (m_WTA)
			BestKnowledgeDuration	= 22.6f;
		else
			BestKnowledgeDuration	= 25.1f;

		int		RankingIndex, i, j, BestRank;

		// Pass 0 takes singles players (GlobalSingleDouble ≤ 0), pass 1 doubles players.
		for (RankingIndex = 0; RankingIndex < 2; RankingIndex++)
		{
			// Row 0 holds computed ranks and row 1 preset ranks, each a list of up to 100 player
			// indexes sorted by rank, with 30000 as the empty rank.
			int[][]		pIndex		= CArray.New<int>(2, MaxPlayer, true);
			int[][]		pBestRank	= CArray.New<int>(2, MaxPlayer, true);

			CArray.Fill2d<int>(pIndex, -1);

			for (i = 0; i < MaxPlayer; i++)
				pBestRank[0][i] = pBestRank[1][i] = 30000;

			for (i = 0; i < m_NbPlayerTotal; i++)
			{
				CPlayerBnk	Pbi		= GetPlayerBnk(i);
				if (IsHuman(Pbi)  ||  Pbi.Date[(int)CPlayerBnk.EPlayerDate.e_NbYear] == 0)
					continue;
				if ((RankingIndex == 0  && Pbi.GlobalSingleDouble > 0.0f) || (RankingIndex != 0 && Pbi.GlobalSingleDouble <= 0.0f))
					continue;

				int		Year	= CurrentYear - Pbi.Date[(int)CPlayerBnk.EPlayerDate.e_YearStart];

				if (Year < 0  ||  Year >= Pbi.Date[(int)CPlayerBnk.EPlayerDate.e_NbYear])
					continue;

				// Years marked -2 are skipped backwards; with none valid, the current Rank is
				// used.
				for (; Year >= 0  &&  Pbi.RankPerYear[Year] == -2.0f; Year--) ;	// Skip years with invalid ranking for the player
				BestRank		= (Year < 0) ? Pbi.Rank : (int)Pbi.RankPerYear[Year];

				if (BestRank <= 0)
					continue;

				float	DateDistance = Mathf.Abs(BestKnowledgeDuration - (CurrentYear - Pbi.Date[(int)CPlayerBnk.EPlayerDate.e_YearBirth]));
				int		ManualRanking = (Pbi.Evolve.ManualRankingForCurrentYear) ? 1 : 0;

				for (j = 0; j < MaxPlayer; j++)
				{
					CPlayerBnk	PbjPH	= GetPlayerBnk(Mathf.Max(0, pIndex[ManualRanking][j]));

					// Insert before the first empty slot or the first worse rank. Ties go to the
					// better career best rank, then to the age nearer the age above.
					if (pIndex[ManualRanking][j] == -1  ||  BestRank < pBestRank[ManualRanking][j]  ||  (BestRank == pBestRank[ManualRanking][j]  &&  (Pbi.BestRank < PbjPH.BestRank  ||  (Pbi.BestRank == PbjPH.BestRank  &&  DateDistance < Mathf.Abs(BestKnowledgeDuration - (CurrentYear - PbjPH.Date[(int)CPlayerBnk.EPlayerDate.e_YearBirth]))))))
					{
						// On vire éventuellement le dernier
						if (pIndex[ManualRanking][MaxPlayer - 1] != -1)
						{
							CPlayerBnk	PbDel	= GetPlayerBnk(pIndex[ManualRanking][MaxPlayer - 1]);

							Year			= CurrentYear - PbDel.Date[(int)CPlayerBnk.EPlayerDate.e_YearStart];
							PbDel.RankPerYear[Year]	= Mathf.Max((int)PbDel.RankPerYear[Year], MaxPlayer + 1);
						}

						System.Array.Copy(pIndex[ManualRanking],	j, pIndex[ManualRanking],		j + 1, MaxPlayer - j - 1);
						System.Array.Copy(pBestRank[ManualRanking],	j, pBestRank[ManualRanking],	j + 1, MaxPlayer - j - 1);
						pIndex[ManualRanking][j]				= i;
						pBestRank[ManualRanking][j]				= BestRank;
						break;
					}
				}
			}

			Debug.LogFormat("=== Fictionnal Top Players in {0:D} ({1}) ===\n", CurrentYear, (RankingIndex != 0 ? "Doubles" : "Singles"));

			int		k2	= 0;

			// Computed players get consecutive ranks from 1, skipping ranks held by preset
			// players. Example: a preset rank 3 gives the others 1, 2, 4, 5.
			BestRank			= 1;
			for (j = 0; j < MaxPlayer  &&  BestRank < 100; j++, BestRank++)
			{
				int		SkipDoublePosition = 0;

				while (k2 < MaxPlayer  &&  BestRank == pBestRank[1][k2])
				{
					k2++;
					SkipDoublePosition++;
				}

				BestRank += SkipDoublePosition;

				if (pIndex[0][j] == -1)
				{
					// Doubles warn only when fewer than 40 players were found.
					if (RankingIndex == 0  ||  (RankingIndex == 1  &&  j < 40))
					{
						Debug.LogWarningFormat("Warning: not enough Top Players for {0} in Year {1:D} (got {2:D} instead of {3:D})\n", ((RankingIndex != 0) ? "Doubles" : "Singles"), CurrentYear, j, MaxPlayer);
					}
					break;
				}

				CPlayerBnk	Pb	= GetPlayerBnk(pIndex[0][j]);

				int		Year	= CurrentYear - Pb.Date[(int)CPlayerBnk.EPlayerDate.e_YearStart];

				if (BestRank <= 10  ||  (RankingIndex == 0  &&  BestRank <= 25))
					Debug.LogFormat("{0:D} - {1}\n", BestRank, Pb.Name);

				if (pBestRank[0][j] > BestRank)
				{
					CAssert.Check(pIndex[0][j] != -1);
					CAssert.Check(Year >= 0  &&  Year < Pb.Date[(int)CPlayerBnk.EPlayerDate.e_NbYear]);
				}

				// A harmonized rank better than the career best becomes the new best, and skills
				// are adapted to it.
				if (Pb.BestRank > BestRank)
				{
					Pb.BestRank = (short)BestRank;
					AdaptSpecialSkills(Pb, false, -1.0f);
				}

				Pb.RankPerYear[Year]													= BestRank;

				// Only ranks 1 to 4 get a hundredth-based fraction. Example: rank 1 with
				// TemRandom(7) = 5 becomes 1.03; from rank 3 on, the fraction is 0.01 at most.
				if (BestRank <= 4)
					Pb.RankPerYear[Year] += Mathf.Max(0, TemRandom(7) - Mathf.Min(6, 2 + (BestRank - 1) * 2)) * 0.01f;

				Pb.Evolve.RankPerYear[Year]												= Pb.RankPerYear[Year];
			}
		}
	}


	//-------------------------------------------------------------------------
	internal void	ClearActivePlayers()
	{
		CArray.Fill<short>(m_pActivePlayer, -1);
	}
}
