using System;
using UnityEngine;

internal partial class CWorldTour
{
	internal void UpdateMoralAfterMatch(SPlayerTour p, bool Won, SMatch Match, int c, int Opponent)
	{
		STournamentWeek sTournamentWeek = m_TournamentOfWeek[p.Compet[c].TrnInWeek][c];
		STournamentBnk tourBnk = GetTourBnk(sTournamentWeek.BnkNum);
		SCategory sCategory = m_Category[tourBnk.Category];
		CCoach.SHumanExtra humanExtra = GetHumanExtra(p);
		int num = Match.Player[Opponent];
		SPlayerTour playerTour = GetPlayerTour(num);
		float num2 = p.Compet[c].Reputation;
		float num3 = playerTour.Compet[c].Reputation;
		int rank = playerTour.Compet[c].Rank[(int)(sbyte)sCategory.Tour][0].Pos;
		int rank2 = p.Compet[c].Rank[(int)(sbyte)sCategory.Tour][0].Pos;
		if (c == 1)
		{
			if (p.Partner[0] != -1)
			{
				num2 = num2 * 0.75f + GetPlayerTour(p.Partner[0]).Compet[c].Reputation * 0.25f;
			}
			if (playerTour.Partner[0] != -1)
			{
				num3 = (num3 + GetPlayerTour(playerTour.Partner[0]).Compet[c].Reputation) * 0.5f;
				rank = (rank + GetPlayerTour(playerTour.Partner[0]).Compet[c].Rank[(int)(sbyte)sCategory.Tour][0].Pos) >> 1;
			}
			if (p.Partner[0] != -1)
			{
				rank2 = (rank2 + GetPlayerTour(p.Partner[0]).Compet[c].Rank[(int)(sbyte)sCategory.Tour][0].Pos) >> 1;
			}
		}
		CPlayerBnk playerBnk = GetPlayerBnk(p.TourNum);
		float num4 = GetTournamentRankRatio(p, c, 2f) * 30f;
		float num5 = ((playerBnk.FavoriteGroundSpeed != -2f) ? playerBnk.FavoriteGroundSpeed : m_StyleToFavGroundSpeed[(byte)playerBnk.Style]);
		if (Mathf.Abs(num5 - GetSurfaceSpeed(tourBnk)) > 0.25f)
		{
			num4 *= 0.75f;
		}
		if (Won)
		{
			int num6 = m_Global.TotalWeekNum - humanExtra.LastWinWeek;
			if (num6 > 5)
			{
				float num7 = Mathf.Min(1f, num3 / num2);
				float num8 = Mathf.Min(1f, num6 / 30f);
				num7 = (num7 + GetTournamentRankRatio(p, c, 1f)) * 0.5f;
				RaiseMoral(p.TourNum, num8 * 35f, 50f * (1f - num7) + 90f * num7, ESkill.e_Motivation);
			}
			humanExtra.LastWinWeek = (short)m_Global.TotalWeekNum;
			float num9 = Mathf.Pow(num3 / num2, 0.5f);
			num9 = Mathf.Min(50f, num9 * 15f);
			if (sCategory.Tour == ETour.e_Tour_Junior && !playerBnk.JuniorFinalYear)
			{
				num9 *= 2f;
			}
			RaiseMoral(p.TourNum, num9 * 0.1f, 100f, ESkill.e_Motivation);
			if (sTournamentWeek.Round == 1)
			{
				RaiseMoral(p.TourNum, num4, 100f, ESkill.e_Motivation);
				num9 *= 2f;
			}
			RaiseMoral(p.TourNum, num9, 100f, ESkill.e_SelfEsteem);
		}
		else
		{
			float num10 = num2 / num3;
			if (rank2 < (rank + 5) * 5)
			{
				num10 = Mathf.Min(num10, (rank + 5f) / ((float)rank2 + 5f));
				num10 = Mathf.Pow(num10, 0.75f) * 10f;
			}
			else
			{
				num10 = 0f;
			}
			float num11 = Mathf.Min(25f, num10);
			if (sTournamentWeek.Round <= 2 && num4 >= 1f)
			{
				RaiseMoral(p.TourNum, num4 / (float)(2 << sTournamentWeek.Round), 100f, ESkill.e_Motivation);
				num11 = Mathf.Min(25f, num10 * (float)(1 << sTournamentWeek.Round));
			}
			else
			{
				ReduceMoral(p.TourNum, num11 * 0.1f, 0f, ESkill.e_Motivation);
			}
			ReduceMoral(p.TourNum, num11, 0f, ESkill.e_SelfEsteem);
		}
	}

	internal void UpdateMoralWhenPractice(SPlayerTour p, CPlayerBnk ppb, int NbHour)
	{
		CPlayerBnk playerBnk = GetPlayerBnk(p.TourNum);
		float num = 0f;
		if (p.InCoachCenter)
		{
			num = 0.5f;
		}
		else if (playerBnk.Country == ppb.Country)
		{
			num = 1f;
		}
		else if (GetPlayerTour(ppb.TourNum).Human)
		{
			num = 1f;
		}
		else
		{
			float totalReputation = GetTotalReputation(p);
			float totalReputation2 = GetTotalReputation(GetPlayerTour(ppb.TourNum));
			num = Mathf.Min(2f, totalReputation2 * 0.5f / totalReputation);
		}
		if (num > 0f)
		{
			RaiseMoral(p.TourNum, num * (float)NbHour * 1f, 60f, ESkill.e_Motivation);
		}
	}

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
		int num = 0;
		for (int i = 0; i < cCoach.m_NbPlayer; i++)
		{
			CCoach.SHumanExtra sHumanExtra = cCoach.m_Player[i];
			if (sHumanExtra.TourNum != p.TourNum && sHumanExtra.AtTournament == humanExtra.AtTournament)
			{
				num++;
			}
		}
		if (cCoach.m_AtTournament == humanExtra.AtTournament)
		{
			num++;
		}
		for (int j = 0; j < 30; j++)
		{
			CCoach.STeam sTeam = cCoach.m_Team[j];
			if (sTeam.Num != -1 && sTeam.AtTournament == humanExtra.AtTournament)
			{
				num++;
			}
		}
		if (num < 3)
		{
			float num2 = (float)(3 - num) / 3f;
			ReduceMoral(p.TourNum, num2 * 1f, 20f, ESkill.e_Motivation);
		}
		else if (num > 3)
		{
			float num3 = Mathf.Min(1f, (float)(num - 3) / 2f);
			RaiseMoral(p.TourNum, num3 * 1f, 80f, ESkill.e_Motivation);
		}
	}

	internal ETypeRank GetMainTournamentTypeRankLimit(ETour Tour)
	{
		return (sbyte)Tour == 0 ? ETypeRank.e_Challenger : ETypeRank.e_IntSeries;
	}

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
		humanExtra.Stats[(int)(sbyte)Tour, c, 1, (int)Streak] = (short)Mathf.Max((int)humanExtra.Stats[(int)(sbyte)Tour, c, 0, (int)Streak], (int)humanExtra.Stats[(int)(sbyte)Tour, c, 1, (int)Streak]);
	}

	internal void UpdateStatAfterMatch(SPlayerTour p, bool Won, SMatch Match, int c, int Opponent)
	{
		STournamentWeek sTournamentWeek = m_TournamentOfWeek[p.Compet[c].TrnInWeek][c];
		STournamentBnk tourBnk = GetTourBnk(sTournamentWeek.BnkNum);
		SCategory sCategory = m_Category[tourBnk.Category];
		CCoach.SHumanExtra humanExtra = GetHumanExtra(p);
		int num = Match.Player[Opponent];
		SPlayerTour playerTour = GetPlayerTour(num);
		int num2 = playerTour.Compet[c].Rank[(int)(sbyte)sCategory.Tour][0].Pos;
		if (sTournamentWeek.Qualif && sCategory.TypeNum != ECatType.e_Davis)
		{
			return;
		}
		if (c == 1 && playerTour.Partner[0] != -1)
		{
			num2 = (num2 + GetPlayerTour(playerTour.Partner[0]).Compet[c].Rank[(int)(sbyte)sCategory.Tour][0].Pos) >> 1;
		}
		if (Won && num2 < humanExtra.EventStat[(int)(sbyte)sCategory.Tour, c, 1, 4])
		{
			SetEventStat(p, sCategory.Tour, c, EEvent.e_Event_Week, num2, sTournamentWeek.BnkNum, sTournamentWeek.Round, num, playerTour.Partner[0]);
		}
		if ((sbyte)sCategory.Tour == 0 && (sbyte)sCategory.TypeRank >= 7)
		{
			if (Won && sTournamentWeek.Round == 1 && humanExtra.EventStat[(int)(sbyte)sCategory.Tour, c, 2, 0] == 0)
			{
				SetEventStat(p, sCategory.Tour, c, EEvent.e_Event_Tournament, sTournamentWeek.BnkNum, sTournamentWeek.BnkNum, sTournamentWeek.Round, num, playerTour.Partner[0]);
			}
		}
		else
		{
			int num3 = m_GroundToSurfaceType[Mathf.Clamp(tourBnk.Ground, 0, 519)];
			if (Won)
			{
				AddStreak(p, EStreak.e_Streak_Win, sCategory.Tour, c);
				AddStreak(p, (EStreak)(7 + num3), sCategory.Tour, c);
				if (num2 < 10)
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
				if (sCategory.TypeNum == ECatType.e_Davis)
				{
					return;
				}
				if (sTournamentWeek.Round == 1)
				{
					AddStreak(p, EStreak.e_Streak_Title, sCategory.Tour, c);
					AddStreak(p, (EStreak)(12 + num3), sCategory.Tour, c);
					if (humanExtra.EventStat[(int)(sbyte)sCategory.Tour, c, 3, 0] == 0)
					{
						SetEventStat(p, sCategory.Tour, c, EEvent.e_Event_Round, sTournamentWeek.BnkNum, sTournamentWeek.BnkNum, sTournamentWeek.Round, num, playerTour.Partner[0]);
					}
					if ((sbyte)sCategory.TypeRank == 0)
					{
						if ((sbyte)sCategory.Tour == 0 && tourBnk.DavisRound >= 1 && tourBnk.DavisRound <= 4)
						{
							int num4 = CAchievements.GetStatInt(EAchievementStat.EAS_DavisWinLocation);
							num4 |= 1 << tourBnk.DavisRound - 1;
							CAchievements.SetStat(EAchievementStat.EAS_DavisWinLocation, num4 & 0xF, true);
						}
						AddStreak(p, EStreak.e_Streak_TitleSlam, sCategory.Tour, c);
						int num5 = humanExtra.Stats[(int)(sbyte)sCategory.Tour, c, 0, 6];
						if (num5 >= 4 && (sbyte)sCategory.Tour == 0)
						{
							if (tourBnk.DavisRound == 4)
							{
								CAchievements.UnlockAchievement(EAchievement.Achv_Davis_Cup);
								WaitForMenu(EMenu.e_Menu_Performance, -1, c, p.TourNum, 8f, 0f, false);
							}
							else if (num5 % 4 == 0)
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
				bool flag = true;
				if (sCategory.TypeRank == ETypeRank.e_Master)
				{
					if (sTournamentWeek.NbMatch * 2 >= tourBnk.Draw[c])
					{
						flag = false;
					}
				}
				else if (sCategory.TypeNum == ECatType.e_Davis)
				{
					flag = false;
				}
				EndStreak(p, EStreak.e_Streak_Win, sCategory.Tour, c);
				EndStreak(p, (EStreak)(7 + num3), sCategory.Tour, c);
				if (num2 < 10)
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
					if (flag)
					{
						EndStreak(p, EStreak.e_Streak_TitleMastersSeries, sCategory.Tour, c);
					}
				}
				if (flag)
				{
					EndStreak(p, EStreak.e_Streak_Title, sCategory.Tour, c);
					EndStreak(p, (EStreak)(12 + num3), sCategory.Tour, c);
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
				if (sCompetition.Rank[0][0].Pos == 0)
				{
					AddStreak(playerTour, EStreak.e_Streak_WeekNum1, tour, i);
				}
				else
				{
					EndStreak(playerTour, EStreak.e_Streak_WeekNum1, tour, i);
				}
				if (sCompetition.Rank[j][0].Pos < humanExtra.EventStat[j, i, 0, 4])
				{
					SCareer sCareer = playerBnk.Career[i][0];
					SetEventStat(playerTour, tour, i, EEvent.e_Event_Year, sCompetition.Rank[j][0].Pos, sCareer.TournamentBnk, sCareer.LostRound);
				}
			}
			if (m_Global.Week != 51)
			{
				continue;
			}
			int[] array = humanExtra.YearlyStat[m_Global.YearIndex][i];
			array[2] = humanExtra.Cash;
			array[1] = 0;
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
				array[(k == 0) ? 0 : 4] = sCompetition.Rank[k][0].Pos;
				array[1] += sReview.Gain;
				int num = (sbyte)GetMainTournamentTypeRankLimit((ETour)(sbyte)k);
				int num2 = 0;
				for (int l = 0; l < num; l++)
				{
					num2 += sReview.NbTitle[l];
				}
				array[(k == 0) ? 3 : 5] = num2;
			}
		}
	}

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

	internal void FillDavisCupDraw(STournamentWeek NextTrn)
	{
		SDavisCup sDavisCup = m_Davis[NextTrn.Qualif ? 1 : 0];
		int num = (NextTrn.Qualif ? sDavisCup.NbRound : 1);
		foreach (SMatch match in sDavisCup.Match)
		{
			match.Clear();
		}
		int num2 = sDavisCup.NbTeam >> 1;
		PlaceSeed(sDavisCup.NbTeam, sDavisCup.NbTeam >> 1, NextTrn.Match, 0, 0, false, 0);
		for (int j = 0; j < sDavisCup.NbTeam; j++)
		{
			int player = NextTrn.GetPlayer(j);
			if (player > -1 && player < sDavisCup.NbTeam >> num)
			{
				sDavisCup.Match[j >> 1].Player[j & 1] = (short)player;
				sDavisCup.Team[player].Seed = (sbyte)(player + 1);
				if (NextTrn.Qualif)
				{
					int num3 = (((j & 1) != 0) ? (-1) : 1);
					int num4 = num3;
					int num5 = (1 << num - 1) - 1;
					for (int k = 0; k < num5; k++)
					{
						NextTrn.PutPlayer(j + num4, -2);
						sDavisCup.Match[j + num4 >> 1].Player[j + num4 & 1] = -2;
						num4 += num3;
					}
				}
			}
			CAssert.Check(NextTrn.Qualif || player > -1, string.Empty);
		}
		for (int l = 0; l < sDavisCup.NbTeam; l++)
		{
			int player2 = NextTrn.GetPlayer(l);
			if ((player2 <= -1 || player2 >= sDavisCup.NbTeam >> num) && player2 != -2)
			{
				int num3 = TemRandom(num2) + 1;
				int m;
				for (m = 0; m < sDavisCup.NbTeam && num3 > 0; m++)
				{
					if (sDavisCup.Match[m >> 1].Player[m & 1] == -1 && --num3 == 0)
					{
						sDavisCup.Match[m >> 1].Player[m & 1] = (short)player2;
						num2--;
						break;
					}
				}
				CAssert.Check(m < sDavisCup.NbTeam, string.Empty);
			}
		}
		CAssert.Check(num2 == 0, string.Empty);
		if (!NextTrn.Qualif)
		{
			return;
		}
		int num6 = sDavisCup.NbTeam >> sDavisCup.NbRound;
		for (int n = 0; n < sDavisCup.NbTeam >> 1; n++)
		{
			int num7 = -1;
			int num8 = -1;
			for (int num9 = 0; num9 < sDavisCup.NbTeam; num9++)
			{
				int num10 = sDavisCup.Match[num9 >> 1].Player[num9 & 1];
				if (num10 < num6)
				{
					continue;
				}
				if (num7 == -1 || num10 < num8)
				{
					num7 = num9;
					num8 = num10;
				}
			}
			CAssert.Check(num7 != -1, string.Empty);
			num6 = num8 + 1;
			sDavisCup.Match[num7 >> 1].Player[num7 & 1] = (short)((sDavisCup.NbTeam >> sDavisCup.NbRound) + n);
		}
	}

	internal bool GetBestPlayerInCountry(ETour Tour, int c, int NbPlayer, int[] pBestPlayer, int[] pBestRankPerYear, int Country, bool NoHuman)
	{
		int num = 0;
		CArray.Fill<int>(pBestPlayer, -1, -1);
		for (int i = 0; i < m_NbPlayerActive; i++)
		{
			int num2 = m_pActivePlayer[i];
			if (IsHuman(num2) && NoHuman)
			{
				continue;
			}
			CPlayerBnk playerBnk = GetPlayerBnk(num2);
			if (playerBnk.GetCurrentTour() == ETour.e_Tour_Junior || (Country != -1 && playerBnk.Country != Country))
			{
				continue;
			}
			int num3 = (int)playerBnk.GetYearRanking(m_Global.YearIndex + m_Global.StartYear, false, true);
			if (OffTime(num2, false, true))
			{
				num3 = 3000;
			}
			if (num3 < 0)
			{
				num3 = 2000;
			}
			float singleDouble = playerBnk.GetSingleDouble(-2);
			if (singleDouble > 0.25f ^ (c == 1))
			{
				num3 = ((c != 1) ? ((int)(num3 * 2 + 15 + Mathf.Max(0f, Mathf.Abs(singleDouble) - 0.25f) / 0.75f * 45f)) : ((int)(num3 * 2 + 20 + Mathf.Max(0f, Mathf.Abs(singleDouble) - 0.25f) / 0.75f * 15f)));
			}
			for (int j = 0; j < NbPlayer; j++)
			{
				if (pBestPlayer[j] == -1)
				{
					pBestPlayer[j] = num2;
					pBestRankPerYear[j] = num3;
					num++;
					break;
				}
				if (num3 < pBestRankPerYear[j])
				{
					Array.Copy(pBestPlayer, j, pBestPlayer, j + 1, NbPlayer - j - 1);
					Array.Copy(pBestRankPerYear, j, pBestRankPerYear, j + 1, NbPlayer - j - 1);
					pBestPlayer[j] = num2;
					pBestRankPerYear[j] = num3;
					break;
				}
			}
		}
		return num >= NbPlayer;
	}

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
			int num = -1;
			for (int i = 0; i < m_NbPlayerActive; i++)
			{
				n = m_pActivePlayer[i];
				if (IsHuman(n))
				{
					continue;
				}
				CPlayerBnk playerBnk = GetPlayerBnk(n);
				CPlayerBnk playerBnk2 = GetPlayerBnk(num);
				if (!m_Country[playerBnk.Country].InDavis && (num == -1 || (playerBnk.Date[4] + playerBnk.Date[5] >= playerBnk2.Date[4] + playerBnk2.Date[5] && (playerBnk.BestRank > playerBnk2.BestRank || playerBnk.BestRank > 250))))
				{
					num = n;
				}
			}
			humanExtra.DavisPartner = (short)num;
		}
		n = humanExtra.DavisPartner;
		CAssert.Check(n != -1 || Loading, string.Empty);
		if (n != -1)
		{
			CPlayerBnk playerBnk3 = GetPlayerBnk(n);
			playerBnk3.Country = humanBnk.Country;
		}
	}
}
