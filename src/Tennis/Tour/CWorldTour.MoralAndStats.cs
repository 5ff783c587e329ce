/*
 * Applies the effects of weekly events to a tour player's morale and career statistics, and builds
 * some Davis Cup line-ups. After a match, UpdateMoralAfterMatch and UpdateStatAfterMatch both look
 * up the tournament week, its bank entry and its category for competition c. The first passes
 * amounts to RaiseMoral and ReduceMoral; the second passes them to AddStreak, EndStreak and
 * SetEventStat, which write into the Stats and EventStat arrays of the player's human-extra
 * record. StatWeeklyUpdate reads rankings into those records and into yearly tables at the end of
 * the year. FillDavisCupDraw, GetBestPlayerInCountry and SetCountryPartner place teams, rank
 * candidates and attach a partner to a human player.
 */
using System;
using UnityEngine;

internal partial class CWorldTour
{
	/// <summary>
	/// When c is 1, both sides blend in their first partner's reputation and rank. A lower rank Pos
	/// is a better rank: Pos 0 is treated as number one elsewhere in this class.
	/// </summary>
	internal void UpdateMoralAfterMatch(SPlayerTour p, bool Won, SMatch Match, int c, int Opponent)
	{
		STournamentWeek sTournamentWeek = m_TournamentOfWeek[p.Compet[c].TrnInWeek][c];
		STournamentBnk tourBnk = GetTourBnk(sTournamentWeek.BnkNum);
		SCategory sCategory = m_Category[tourBnk.Category];
		CCoach.SHumanExtra humanExtra = GetHumanExtra(p);
		int OpponentNum = Match.Player[Opponent];
		SPlayerTour playerTour = GetPlayerTour(OpponentNum);
		float OwnReputation = p.Compet[c].Reputation;
		float OppReputation = playerTour.Compet[c].Reputation;
		int OppRank = playerTour.Compet[c].Rank[(int)(sbyte)sCategory.Tour][0].Pos;
		int OwnRank = p.Compet[c].Rank[(int)(sbyte)sCategory.Tour][0].Pos;
		if (c == 1)
		{
			if (p.Partner[0] != -1)
			{
				// The player's own side weighs its partner at a quarter, while the opponent's side
				// is an even average. Example: own 40 and partner 80 give 40*0.75 + 80*0.25 = 50.
				OwnReputation = OwnReputation * 0.75f + GetPlayerTour(p.Partner[0]).Compet[c].Reputation * 0.25f;
			}
			if (playerTour.Partner[0] != -1)
			{
				OppReputation = (OppReputation + GetPlayerTour(playerTour.Partner[0]).Compet[c].Reputation) * 0.5f;
				// Halving with >>1 gives the integer mean of the two ranks, rounded down for
				// non-negative positions.
				OppRank = (OppRank + GetPlayerTour(playerTour.Partner[0]).Compet[c].Rank[(int)(sbyte)sCategory.Tour][0].Pos) >> 1;
			}
			if (p.Partner[0] != -1)
			{
				OwnRank = (OwnRank + GetPlayerTour(p.Partner[0]).Compet[c].Rank[(int)(sbyte)sCategory.Tour][0].Pos) >> 1;
			}
		}
		CPlayerBnk playerBnk = GetPlayerBnk(p.TourNum);
		float TrnMoralBonus = GetTournamentRankRatio(p, c, 2f) * 30f;
		// A stored favourite speed of -2 means none is set, so the default for the player's style
		// is used instead.
		float FavGroundSpeed = ((playerBnk.FavoriteGroundSpeed != -2f) ? playerBnk.FavoriteGroundSpeed : m_StyleToFavGroundSpeed[(byte)playerBnk.Style]);
		// A surface whose speed differs from the favourite by more than 0.25 cuts the tournament
		// bonus by a quarter.
		if (Mathf.Abs(FavGroundSpeed - GetSurfaceSpeed(tourBnk)) > 0.25f)
		{
			TrnMoralBonus *= 0.75f;
		}
		if (Won)
		{
			// LastWinWeek is still the previous win here, because it is overwritten only after
			// this check. A drought of more than 5 weeks gives a motivation boost that grows to
			// its full size at 30 weeks. Example: 15 weeks gives 0.5 * 35 = 17.5. The third
			// argument moves from 50 to 90 as WinValue moves from 0 to 1.
			int NbWeekNoWin = m_Global.TotalWeekNum - humanExtra.LastWinWeek;
			if (NbWeekNoWin > 5)
			{
				float WinValue = Mathf.Min(1f, OppReputation / OwnReputation);
				float NoWinRatio = Mathf.Min(1f, NbWeekNoWin / 30f);
				WinValue = (WinValue + GetTournamentRankRatio(p, c, 1f)) * 0.5f;
				RaiseMoral(p.TourNum, NoWinRatio * 35f, 50f * (1f - WinValue) + 90f * WinValue, ESkill.e_Motivation);
			}
			humanExtra.LastWinWeek = (short)m_Global.TotalWeekNum;
			// The gain uses the square root of the reputation ratio, times 15 and capped at 50.
			// Example: opponent 400 and own 100 give sqrt(4) * 15 = 30. Motivation then gets a
			// tenth of that.
			float MoralGain = Mathf.Pow(OppReputation / OwnReputation, 0.5f);
			MoralGain = Mathf.Min(50f, MoralGain * 15f);
			if (sCategory.Tour == ETour.e_Tour_Junior && !playerBnk.JuniorFinalYear)
			{
				MoralGain *= 2f;
			}
			RaiseMoral(p.TourNum, MoralGain * 0.1f, 100f, ESkill.e_Motivation);
			// Winning round 1 is counted as a title in UpdateStatAfterMatch. The self-esteem gain
			// is doubled only after the motivation call, so motivation still gets a tenth of the
			// undoubled value.
			if (sTournamentWeek.Round == 1)
			{
				RaiseMoral(p.TourNum, TrnMoralBonus, 100f, ESkill.e_Motivation);
				MoralGain *= 2f;
			}
			RaiseMoral(p.TourNum, MoralGain, 100f, ESkill.e_SelfEsteem);
		}
		else
		{
			// A loss hurts only when the player's rank is below (OppRank + 5) * 5. The reputation
			// ratio is then capped by the rank ratio and softened by a 0.75 power. Example: own
			// rank 20, opponent 50, reputation ratio 1.5: the cap is 55/25 = 2.2, so 1.5^0.75 * 10
			// gives about 13.6. Otherwise the loss is zero.
			float UpsetFactor = OwnReputation / OppReputation;
			if (OwnRank < (OppRank + 5) * 5)
			{
				UpsetFactor = Mathf.Min(UpsetFactor, (OppRank + 5f) / ((float)OwnRank + 5f));
				UpsetFactor = Mathf.Pow(UpsetFactor, 0.75f) * 10f;
			}
			else
			{
				UpsetFactor = 0f;
			}
			float MoralLoss = Mathf.Min(25f, UpsetFactor);
			// Losing in rounds 0 to 2 with a bonus of at least 1 still gives motivation: bonus/2
			// in round 0, bonus/4 in round 1 and bonus/8 in round 2. The self-esteem loss is
			// scaled by 1, 2 or 4 and capped at 25. All other losses cost a tenth of the loss in
			// motivation instead.
			if (sTournamentWeek.Round <= 2 && TrnMoralBonus >= 1f)
			{
				RaiseMoral(p.TourNum, TrnMoralBonus / (float)(2 << sTournamentWeek.Round), 100f, ESkill.e_Motivation);
				MoralLoss = Mathf.Min(25f, UpsetFactor * (float)(1 << sTournamentWeek.Round));
			}
			else
			{
				ReduceMoral(p.TourNum, MoralLoss * 0.1f, 0f, ESkill.e_Motivation);
			}
			ReduceMoral(p.TourNum, MoralLoss, 0f, ESkill.e_SelfEsteem);
		}
	}

	/// <summary>
	/// ppb is the practice partner. The coefficient is 0.5 in the coach centre and 1 for a partner
	/// from the same country or a human partner. Otherwise it is half the partner's total
	/// reputation relative to the player's own, capped at 2. Example: partner 300 and own 100 give
	/// 1.5, so 3 hours raise motivation by 4.5.
	/// </summary>
	internal void UpdateMoralWhenPractice(SPlayerTour p, CPlayerBnk ppb, int NbHour)
	{
		CPlayerBnk playerBnk = GetPlayerBnk(p.TourNum);
		float PracticeCoeff = 0f;
		if (p.InCoachCenter)
		{
			PracticeCoeff = 0.5f;
		}
		else if (playerBnk.Country == ppb.Country)
		{
			PracticeCoeff = 1f;
		}
		else if (GetPlayerTour(ppb.TourNum).Human)
		{
			PracticeCoeff = 1f;
		}
		else
		{
			float totalReputation = GetTotalReputation(p);
			float PartnerReputation = GetTotalReputation(GetPlayerTour(ppb.TourNum));
			PracticeCoeff = Mathf.Min(2f, PartnerReputation * 0.5f / totalReputation);
		}
		// Skipped when the coefficient is zero or less, for example when the partner's reputation
		// is zero.
		if (PracticeCoeff > 0f)
		{
			RaiseMoral(p.TourNum, PracticeCoeff * (float)NbHour * 1f, 60f, ESkill.e_Motivation);
		}
	}

	/// <summary>
	/// Only plane classes 1 and 4 have an effect: class 1 costs one point per travel hour and class
	/// 4 gives half a point per hour. Other classes leave morale unchanged.
	/// </summary>
	internal void UpdateMoralWhenTravel(SPlayerTour p, float NbTravelHour)
	{
		CCoach.SHumanExtra humanExtra = GetHumanExtra(p);
		if (humanExtra.PlaneClass == 1)
		{
			ReduceMoral(p.TourNum, NbTravelHour * 1f, 40f, ESkill.e_Motivation);
		}
		else if (humanExtra.PlaneClass == 4)
		{
			RaiseMoral(p.TourNum, NbTravelHour * 0.5f, 60f, ESkill.e_Motivation);
		}
	}

	/// <summary>
	/// Hotel stars 1 and 4 change motivation directly. The player then counts companions at the
	/// same tournament: the coach's other players, the coach, and occupied team slots.
	/// </summary>
	internal void UpdateMoralWhenHotel(SPlayerTour p)
	{
		CCoach.SHumanExtra humanExtra = GetHumanExtra(p);
		if (humanExtra.HotelStar == 1)
		{
			ReduceMoral(p.TourNum, 2f, 30f, ESkill.e_Motivation);
		}
		else if (humanExtra.HotelStar == 4)
		{
			RaiseMoral(p.TourNum, 1f, 70f, ESkill.e_Motivation);
		}
		CCoach cCoach = m_Coach[p.CoachNum];
		int NbCompany = 0;
		for (int i = 0; i < cCoach.m_NbPlayer; i++)
		{
			CCoach.SHumanExtra sHumanExtra = cCoach.m_Player[i];
			// The player's own entry is excluded by its TourNum, so the player never counts as
			// company.
			if (sHumanExtra.TourNum != p.TourNum && sHumanExtra.AtTournament == humanExtra.AtTournament)
			{
				NbCompany++;
			}
		}
		if (cCoach.m_AtTournament == humanExtra.AtTournament)
		{
			NbCompany++;
		}
		for (int j = 0; j < 30; j++)
		{
			CCoach.STeam sTeam = cCoach.m_Team[j];
			if (sTeam.Num != -1 && sTeam.AtTournament == humanExtra.AtTournament)
			{
				NbCompany++;
			}
		}
		// Fewer than 3 companions costs up to 1 point, scaled by (3 - n)/3; one companion costs
		// 2/3. More than 3 gives up to 1 point, reached at 5. Exactly 3 changes nothing.
		if (NbCompany < 3)
		{
			float LonelyRatio = (float)(3 - NbCompany) / 3f;
			ReduceMoral(p.TourNum, LonelyRatio * 1f, 20f, ESkill.e_Motivation);
		}
		else if (NbCompany > 3)
		{
			float CompanyRatio = Mathf.Min(1f, (float)(NbCompany - 3) / 2f);
			RaiseMoral(p.TourNum, CompanyRatio * 1f, 80f, ESkill.e_Motivation);
		}
	}

	/// <summary>
	/// Tour 0 returns Challenger and other tours return IntSeries. StatWeeklyUpdate uses the result
	/// as an exclusive upper bound on the TypeRank indexes that count as main titles.
	/// </summary>
	internal ETypeRank GetMainTournamentTypeRankLimit(ETour Tour)
	{
		return (sbyte)Tour == 0 ? ETypeRank.e_Challenger : ETypeRank.e_IntSeries;
	}

	/// <summary>
	/// Stats slot 0 holds the current streak, slot 1 the best and slot 2 the total. Ending a streak
	/// clears only the current value, so the best and the total are kept.
	/// </summary>
	internal void EndStreak(SPlayerTour p, EStreak Streak, ETour Tour, int c)
	{
		CCoach.SHumanExtra humanExtra = GetHumanExtra(p);
		humanExtra.Stats[(int)(sbyte)Tour, c, 0, (int)Streak] = 0;
	}

	internal void AddStreak(SPlayerTour p, EStreak Streak, ETour Tour, int c)
	{
		CCoach.SHumanExtra humanExtra = GetHumanExtra(p);
		humanExtra.Stats[(int)(sbyte)Tour, c, 2, (int)Streak] += 1;
		humanExtra.Stats[(int)(sbyte)Tour, c, 0, (int)Streak] += 1;
		// The best streak is raised only after the current streak has been incremented, so it can
		// include the increment just made.
		humanExtra.Stats[(int)(sbyte)Tour, c, 1, (int)Streak] = (short)Mathf.Max((int)humanExtra.Stats[(int)(sbyte)Tour, c, 0, (int)Streak], (int)humanExtra.Stats[(int)(sbyte)Tour, c, 1, (int)Streak]);
	}

	/// <summary>
	/// Qualifying matches are ignored unless they are Davis Cup. When c is 1, the opponent's rank
	/// is the mean with their partner, as in the morale update.
	/// </summary>
	internal void UpdateStatAfterMatch(SPlayerTour p, bool Won, SMatch Match, int c, int Opponent)
	{
		STournamentWeek sTournamentWeek = m_TournamentOfWeek[p.Compet[c].TrnInWeek][c];
		STournamentBnk tourBnk = GetTourBnk(sTournamentWeek.BnkNum);
		SCategory sCategory = m_Category[tourBnk.Category];
		CCoach.SHumanExtra humanExtra = GetHumanExtra(p);
		int OpponentNum = Match.Player[Opponent];
		SPlayerTour playerTour = GetPlayerTour(OpponentNum);
		int OppRank = playerTour.Compet[c].Rank[(int)(sbyte)sCategory.Tour][0].Pos;
		if (sTournamentWeek.Qualif && sCategory.TypeNum != ECatType.e_Davis)
		{
			return;
		}
		if (c == 1 && playerTour.Partner[0] != -1)
		{
			OppRank = (OppRank + GetPlayerTour(playerTour.Partner[0]).Compet[c].Rank[(int)(sbyte)sCategory.Tour][0].Pos) >> 1;
		}
		// A win sets a new record when the beaten opponent's rank is lower than the score stored
		// in event entry 1.
		if (Won && OppRank < humanExtra.EventStat[(int)(sbyte)sCategory.Tour, c, 1, 4])
		{
			SetEventStat(p, sCategory.Tour, c, EEvent.e_Event_Week, OppRank, sTournamentWeek.BnkNum, sTournamentWeek.Round, OpponentNum, playerTour.Partner[0]);
		}
		// On tour 0, categories with TypeRank 7 or above update no streaks. They record only a
		// first title, and only while the year field of event entry 2 is still zero.
		if ((sbyte)sCategory.Tour == 0 && (sbyte)sCategory.TypeRank >= 7)
		{
			if (Won && sTournamentWeek.Round == 1 && humanExtra.EventStat[(int)(sbyte)sCategory.Tour, c, 2, 0] == 0)
			{
				SetEventStat(p, sCategory.Tour, c, EEvent.e_Event_Tournament, sTournamentWeek.BnkNum, sTournamentWeek.BnkNum, sTournamentWeek.Round, OpponentNum, playerTour.Partner[0]);
			}
		}
		else
		{
			// The ground index is clamped to 0..519 before the table lookup. SurfaceType offsets
			// the streak enum: 7 onward holds per-surface wins and 12 onward holds per-surface
			// titles.
			int SurfaceType = m_GroundToSurfaceType[Mathf.Clamp(tourBnk.Ground, 0, 519)];
			if (Won)
			{
				AddStreak(p, EStreak.e_Streak_Win, sCategory.Tour, c);
				AddStreak(p, (EStreak)(7 + SurfaceType), sCategory.Tour, c);
				if (OppRank < 10)
				{
					AddStreak(p, EStreak.e_Streak_WinTop10, sCategory.Tour, c);
				}
				if ((sbyte)sCategory.TypeRank == 0)
				{
					AddStreak(p, EStreak.e_Streak_WinSlam, sCategory.Tour, c);
				}
				else if (sCategory.TypeRank == ETypeRank.e_MasterSeries || sCategory.TypeRank == ETypeRank.e_Master)
				{
					AddStreak(p, EStreak.e_Streak_WinMastersSeries, sCategory.Tour, c);
				}
				// Davis Cup wins feed the win streaks but return before the title and final
				// streaks.
				if (sCategory.TypeNum == ECatType.e_Davis)
				{
					return;
				}
				if (sTournamentWeek.Round == 1)
				{
					AddStreak(p, EStreak.e_Streak_Title, sCategory.Tour, c);
					AddStreak(p, (EStreak)(12 + SurfaceType), sCategory.Tour, c);
					// The first title is recorded only once, while the year field of event entry 3
					// is zero.
					if (humanExtra.EventStat[(int)(sbyte)sCategory.Tour, c, 3, 0] == 0)
					{
						SetEventStat(p, sCategory.Tour, c, EEvent.e_Event_Round, sTournamentWeek.BnkNum, sTournamentWeek.BnkNum, sTournamentWeek.Round, OpponentNum, playerTour.Partner[0]);
					}
					if ((sbyte)sCategory.TypeRank == 0)
					{
						// Davis rounds 1 to 4 each set bit DavisRound - 1 in the achievement stat,
						// which is masked to 4 bits. Example: round 3 sets the value 4.
						if ((sbyte)sCategory.Tour == 0 && tourBnk.DavisRound >= 1 && tourBnk.DavisRound <= 4)
						{
							int DavisWinLocation = CAchievements.GetStatInt(EAchievementStat.EAS_DavisWinLocation);
							DavisWinLocation |= 1 << tourBnk.DavisRound - 1;
							CAchievements.SetStat(EAchievementStat.EAS_DavisWinLocation, DavisWinLocation & 0xF, true);
						}
						AddStreak(p, EStreak.e_Streak_TitleSlam, sCategory.Tour, c);
						// Reads current-streak slot 6. From 4 on tour 0, a DavisRound of 4 unlocks
						// one achievement and opens the performance menu with 8. Otherwise every
						// multiple of 4 unlocks the other achievement with 7.
						int SlamTitleStreak = humanExtra.Stats[(int)(sbyte)sCategory.Tour, c, 0, 6];
						if (SlamTitleStreak >= 4 && (sbyte)sCategory.Tour == 0)
						{
							if (tourBnk.DavisRound == 4)
							{
								CAchievements.UnlockAchievement(EAchievement.Achv_Davis_Cup);
								WaitForMenu(EMenu.e_Menu_Performance, -1, c, p.TourNum, 8f, 0f, false);
							}
							else if (SlamTitleStreak % 4 == 0)
							{
								CAchievements.UnlockAchievement(EAchievement.Achv_Grand_Slam);
								WaitForMenu(EMenu.e_Menu_Performance, -1, c, p.TourNum, 7f, 0f, false);
							}
						}
					}
					else if (sCategory.TypeRank == ETypeRank.e_MasterSeries || sCategory.TypeRank == ETypeRank.e_Master)
					{
						AddStreak(p, EStreak.e_Streak_TitleMastersSeries, sCategory.Tour, c);
					}
				}
				else if (sTournamentWeek.Round == 2)
				{
					AddStreak(p, EStreak.e_Streak_Final, sCategory.Tour, c);
				}
			}
			else
			{
				// Title streaks survive a Davis Cup loss, and a Master loss when NbMatch * 2 is at
				// least the draw size for c.
				bool EndTitleStreak = true;
				if (sCategory.TypeRank == ETypeRank.e_Master)
				{
					if (sTournamentWeek.NbMatch * 2 >= tourBnk.Draw[c])
					{
						EndTitleStreak = false;
					}
				}
				else if (sCategory.TypeNum == ECatType.e_Davis)
				{
					EndTitleStreak = false;
				}
				EndStreak(p, EStreak.e_Streak_Win, sCategory.Tour, c);
				EndStreak(p, (EStreak)(7 + SurfaceType), sCategory.Tour, c);
				// The top-10 streak ends only when the winner is top 10 themselves.
				if (OppRank < 10)
				{
					EndStreak(p, EStreak.e_Streak_WinTop10, sCategory.Tour, c);
				}
				if ((sbyte)sCategory.TypeRank == 0)
				{
					EndStreak(p, EStreak.e_Streak_WinSlam, sCategory.Tour, c);
					EndStreak(p, EStreak.e_Streak_TitleSlam, sCategory.Tour, c);
				}
				else if (sCategory.TypeRank == ETypeRank.e_MasterSeries || sCategory.TypeRank == ETypeRank.e_Master)
				{
					EndStreak(p, EStreak.e_Streak_WinMastersSeries, sCategory.Tour, c);
					if (EndTitleStreak)
					{
						EndStreak(p, EStreak.e_Streak_TitleMastersSeries, sCategory.Tour, c);
					}
				}
				if (EndTitleStreak)
				{
					EndStreak(p, EStreak.e_Streak_Title, sCategory.Tour, c);
					EndStreak(p, (EStreak)(12 + SurfaceType), sCategory.Tour, c);
					// A loss in round 1 means the final was reached, so the final streak is
					// cleared only for losses in round 2 or earlier rounds.
					if (sTournamentWeek.Round >= 2)
					{
						EndStreak(p, EStreak.e_Streak_Final, sCategory.Tour, c);
					}
				}
			}
		}
	}

	internal void StatWeeklyUpdate(int PlayerNum)
	{
		SPlayerTour playerTour = GetPlayerTour(PlayerNum);
		CCoach.SHumanExtra humanExtra = GetHumanExtra(playerTour);
		CPlayerBnk playerBnk = GetPlayerBnk(PlayerNum);
		// In week 52 the coach's career score and cash are copied into the current year's row.
		if (m_Global.Week == 52)
		{
			CCoach cCoach = m_Coach[playerTour.CoachNum];
			cCoach.m_YearlyStat[m_Global.YearIndex][0] = (int)cCoach.m_CareerScore;
			cCoach.m_YearlyStat[m_Global.YearIndex][1] = cCoach.m_Cash;
		}
		for (int i = 0; i < 2; i++)
		{
			SCompetition sCompetition = playerTour.Compet[i];
			for (int j = 0; j < 2; j++)
			{
				ETour tour = (ETour)(sbyte)j;
				// A tour-0 position of 0 extends the number-one week streak; any other position
				// ends it.
				if (sCompetition.Rank[0][0].Pos == 0)
				{
					AddStreak(playerTour, EStreak.e_Streak_WeekNum1, tour, i);
				}
				else
				{
					EndStreak(playerTour, EStreak.e_Streak_WeekNum1, tour, i);
				}
				// A year ranking below the score stored in event entry 0 is recorded together with
				// the first career row's tournament and lost round.
				if (sCompetition.Rank[j][0].Pos < humanExtra.EventStat[j, i, 0, 4])
				{
					SCareer sCareer = playerBnk.Career[i][0];
					SetEventStat(playerTour, tour, i, EEvent.e_Event_Year, sCompetition.Rank[j][0].Pos, sCareer.TournamentBnk, sCareer.LostRound);
				}
			}
			// The yearly summary is built only in week 51. YearStat holds rank per tour at indexes
			// 0 and 4, summed gains at 1, cash at 2, and main titles per tour at 3 and 5. Index 1
			// is reset first because it is accumulated.
			if (m_Global.Week != 51)
			{
				continue;
			}
			int[] YearStat = humanExtra.YearlyStat[m_Global.YearIndex][i];
			YearStat[2] = humanExtra.Cash;
			YearStat[1] = 0;
			for (int k = 0; k < 2; k++)
			{
				if (sCompetition.Rank[0][1].Pos == 0)
				{
					AddStreak(playerTour, EStreak.e_Streak_YearNum1, (ETour)(sbyte)k, i);
				}
				else
				{
					EndStreak(playerTour, EStreak.e_Streak_YearNum1, (ETour)(sbyte)k, i);
				}
				SReview sReview = sCompetition.Review[k][1];
				YearStat[(k == 0) ? 0 : 4] = sCompetition.Rank[k][0].Pos;
				YearStat[1] += sReview.Gain;
				int TypeRankLimit = (sbyte)GetMainTournamentTypeRankLimit((ETour)(sbyte)k);
				int NbMainTitle = 0;
				// Adds up the titles for TypeRank indexes below the limit: Challenger for tour 0
				// and IntSeries otherwise.
				for (int l = 0; l < TypeRankLimit; l++)
				{
					NbMainTitle += sReview.NbTitle[l];
				}
				YearStat[(k == 0) ? 3 : 5] = NbMainTitle;
			}
		}
	}

	/// <summary>
	/// Each event entry holds seven shorts: year, week, tournament, round, score and two extras.
	/// The defaults of -1 mark fields the caller does not supply.
	/// </summary>
	internal void SetEventStat(SPlayerTour p, ETour Tour, int c, EEvent Event, int Score, int Tournament = -1, int Round = -1, int ExtraInfo = -1, int ExtraInfo2 = -1)
	{
		CCoach.SHumanExtra humanExtra = GetHumanExtra(p);
		humanExtra.EventStat[(int)(sbyte)Tour, c, (int)Event, 0] = (short)(m_Global.YearIndex + m_Global.StartYear);
		humanExtra.EventStat[(int)(sbyte)Tour, c, (int)Event, 1] = (short)m_Global.Week;
		humanExtra.EventStat[(int)(sbyte)Tour, c, (int)Event, 2] = (short)Tournament;
		humanExtra.EventStat[(int)(sbyte)Tour, c, (int)Event, 3] = (short)Round;
		humanExtra.EventStat[(int)(sbyte)Tour, c, (int)Event, 4] = (short)Score;
		humanExtra.EventStat[(int)(sbyte)Tour, c, (int)Event, 5] = (short)ExtraInfo;
		humanExtra.EventStat[(int)(sbyte)Tour, c, (int)Event, 6] = (short)ExtraInfo2;
	}

	/// <summary>
	/// Draw entry 1 is used for qualifying and entry 0 otherwise. Players numbered below NbTeam
	/// &gt;&gt; SeedShift are seeds and keep the slot that NextTrn gives them; half the slots are
	/// left for a random draw.
	/// </summary>
	internal void FillDavisCupDraw(STournamentWeek NextTrn)
	{
		SDavisCup sDavisCup = m_Davis[NextTrn.Qualif ? 1 : 0];
		int SeedShift = (NextTrn.Qualif ? sDavisCup.NbRound : 1);
		foreach (SMatch match in sDavisCup.Match)
		{
			match.Clear();
		}
		int NbFreeSlot = sDavisCup.NbTeam >> 1;
		PlaceSeed(sDavisCup.NbTeam, sDavisCup.NbTeam >> 1, NextTrn.Match, 0, 0, false, 0);
		for (int j = 0; j < sDavisCup.NbTeam; j++)
		{
			int player = NextTrn.GetPlayer(j);
			if (player > -1 && player < sDavisCup.NbTeam >> SeedShift)
			{
				// Slot j maps to match j >> 1 and side j & 1.
				sDavisCup.Match[j >> 1].Player[j & 1] = (short)player;
				sDavisCup.Team[player].Seed = (sbyte)(player + 1);
				if (NextTrn.Qualif)
				{
					// In qualifying, each seed gets (1 << (SeedShift - 1)) - 1 byes marked -2.
					// They are placed next to it, stepping up from an even slot and down from an
					// odd slot. Example: SeedShift 3 gives 3 byes.
					int ByeStep = (((j & 1) != 0) ? (-1) : 1);
					int ByeOffset = ByeStep;
					int NbBye = (1 << SeedShift - 1) - 1;
					for (int k = 0; k < NbBye; k++)
					{
						NextTrn.PutPlayer(j + ByeOffset, -2);
						sDavisCup.Match[j + ByeOffset >> 1].Player[j + ByeOffset & 1] = -2;
						ByeOffset += ByeStep;
					}
				}
			}
			CAssert.Check(NextTrn.Qualif || player > -1, string.Empty);
		}
		for (int l = 0; l < sDavisCup.NbTeam; l++)
		{
			int player2 = NextTrn.GetPlayer(l);
			if ((player2 <= -1 || player2 >= sDavisCup.NbTeam >> SeedShift) && player2 != -2)
			{
				// The non-seed takes the SlotRoll-th slot still marked -1, counted in slot order.
				// NbFreeSlot shrinks as slots fill, so every roll is limited to the slots that
				// remain.
				int SlotRoll = TemRandom(NbFreeSlot) + 1;
				int m;
				for (m = 0; m < sDavisCup.NbTeam && SlotRoll > 0; m++)
				{
					if (sDavisCup.Match[m >> 1].Player[m & 1] == -1 && --SlotRoll == 0)
					{
						sDavisCup.Match[m >> 1].Player[m & 1] = (short)player2;
						NbFreeSlot--;
						break;
					}
				}
				CAssert.Check(m < sDavisCup.NbTeam, string.Empty);
			}
		}
		CAssert.Check(NbFreeSlot == 0, string.Empty);
		if (!NextTrn.Qualif)
		{
			return;
		}
		// In qualifying, non-seed team numbers are renumbered in ascending order to consecutive
		// values from NbTeam >> NbRound. Each pass finds the smallest number not yet processed;
		// byes (-2) fall below the minimum and are skipped. Example: teams 9, 14 and 11 become 8,
		// 10 and 9 when the base is 8.
		int MinTeamNum = sDavisCup.NbTeam >> sDavisCup.NbRound;
		for (int n = 0; n < sDavisCup.NbTeam >> 1; n++)
		{
			int BestSlot = -1;
			int BestTeamNum = -1;
			for (int Slot = 0; Slot < sDavisCup.NbTeam; Slot++)
			{
				int TeamNum = sDavisCup.Match[Slot >> 1].Player[Slot & 1];
				if (TeamNum < MinTeamNum)
				{
					continue;
				}
				if (BestSlot == -1 || TeamNum < BestTeamNum)
				{
					BestSlot = Slot;
					BestTeamNum = TeamNum;
				}
			}
			CAssert.Check(BestSlot != -1, string.Empty);
			MinTeamNum = BestTeamNum + 1;
			sDavisCup.Match[BestSlot >> 1].Player[BestSlot & 1] = (short)((sDavisCup.NbTeam >> sDavisCup.NbRound) + n);
		}
	}

	internal bool GetBestPlayerInCountry(ETour Tour, int c, int NbPlayer, int[] pBestPlayer, int[] pBestRankPerYear, int Country, bool NoHuman)
	{
		int NbFound = 0;
		CArray.Fill<int>(pBestPlayer, -1, -1);
		for (int i = 0; i < m_NbPlayerActive; i++)
		{
			int PlayerNum = m_pActivePlayer[i];
			if (IsHuman(PlayerNum) && NoHuman)
			{
				continue;
			}
			CPlayerBnk playerBnk = GetPlayerBnk(PlayerNum);
			if (playerBnk.GetCurrentTour() == ETour.e_Tour_Junior || (Country != -1 && playerBnk.Country != Country))
			{
				continue;
			}
			// An off-time player ranks 3000 and a negative ranking becomes 2000, so both sort
			// after ranked players.
			int YearRank = (int)playerBnk.GetYearRanking(m_Global.YearIndex + m_Global.StartYear, false, true);
			if (OffTime(PlayerNum, false, true))
			{
				YearRank = 3000;
			}
			if (YearRank < 0)
			{
				YearRank = 2000;
			}
			float singleDouble = playerBnk.GetSingleDouble(-2);
			// A player who leans toward the other discipline for c is penalised. The rank is
			// doubled and a penalty is added: 15 to 60 for c not 1, or 20 to 35 for c equal to 1,
			// rising as |singleDouble| goes from 0.25 to 1. Example: c 0, rank 10 and singleDouble
			// -1 give 20 + 15 + 45 = 80.
			if (singleDouble > 0.25f ^ (c == 1))
			{
				YearRank = ((c != 1) ? ((int)(YearRank * 2 + 15 + Mathf.Max(0f, Mathf.Abs(singleDouble) - 0.25f) / 0.75f * 45f)) : ((int)(YearRank * 2 + 20 + Mathf.Max(0f, Mathf.Abs(singleDouble) - 0.25f) / 0.75f * 15f)));
			}
			// Keeps the arrays sorted by rank, best first. Inserting shifts the tail down by one
			// and drops the last entry. Ties keep the earlier player, because the comparison is
			// strict.
			for (int j = 0; j < NbPlayer; j++)
			{
				if (pBestPlayer[j] == -1)
				{
					pBestPlayer[j] = PlayerNum;
					pBestRankPerYear[j] = YearRank;
					NbFound++;
					break;
				}
				if (YearRank < pBestRankPerYear[j])
				{
					Array.Copy(pBestPlayer, j, pBestPlayer, j + 1, NbPlayer - j - 1);
					Array.Copy(pBestRankPerYear, j, pBestRankPerYear, j + 1, NbPlayer - j - 1);
					pBestPlayer[j] = PlayerNum;
					pBestRankPerYear[j] = YearRank;
					break;
				}
			}
		}
		// NbFound counts only fills of empty slots, so true means every one of the NbPlayer places
		// was filled.
		return NbFound >= NbPlayer;
	}

	/// <summary>
	/// When NbPlayerFromCountry finds no player for the human's country, an AI player is borrowed
	/// as DavisPartner and moved to that country. The parameter n is reused first as a loop
	/// variable and then as the partner index.
	/// </summary>
	internal void SetCountryPartner(int n, bool Loading)
	{
		CPlayerBnk humanBnk = GetHumanBnk(n, -1);
		if (NbPlayerFromCountry(humanBnk.Country, false, true) >= 1)
		{
			return;
		}
		CCoach.SHumanExtra humanExtra = GetHumanExtra(GetPlayerTour(humanBnk.TourNum));
		if (humanExtra.DavisPartner != -1 && !GetPlayerTour(humanExtra.DavisPartner).Active)
		{
			humanExtra.DavisPartner = -1;
		}
		if (humanExtra.DavisPartner == -1 && !Loading)
		{
			int BestPartner = -1;
			for (int i = 0; i < m_NbPlayerActive; i++)
			{
				n = m_pActivePlayer[i];
				if (IsHuman(n))
				{
					continue;
				}
				CPlayerBnk playerBnk = GetPlayerBnk(n);
				CPlayerBnk BestPartnerBnk = GetPlayerBnk(BestPartner);
				// A candidate must come from a country not in the Davis Cup. To replace the
				// current pick, it needs a Date[4] + Date[5] sum at least as large and either a
				// higher BestRank value or a BestRank above 250.
				if (!m_Country[playerBnk.Country].InDavis && (BestPartner == -1 || (playerBnk.Date[4] + playerBnk.Date[5] >= BestPartnerBnk.Date[4] + BestPartnerBnk.Date[5] && (playerBnk.BestRank > BestPartnerBnk.BestRank || playerBnk.BestRank > 250))))
				{
					BestPartner = n;
				}
			}
			humanExtra.DavisPartner = (short)BestPartner;
		}
		n = humanExtra.DavisPartner;
		// A missing partner is allowed only while loading, because no new partner is chosen then.
		CAssert.Check(n != -1 || Loading, string.Empty);
		if (n != -1)
		{
			CPlayerBnk playerBnk3 = GetPlayerBnk(n);
			playerBnk3.Country = humanBnk.Country;
		}
	}
}
