using System;
using UnityEngine;



internal partial class CWorldTour
{
	internal void GiveRankingPointsForFakeYear(int CurrentWeek = 0, bool ForHuman = false)
	{
		int num;
		int num2;
		int index;
		int num3 = 52;
		float @float = CToo.m_Ini.GetFloat(this.m_RankingEntry[this.m_Wind], "InitPointCoeff", 0.222f);
		float float2 = CToo.m_Ini.GetFloat(this.m_RankingEntry[this.m_Wind], "InitPointDivAdd", 5f);
		float float3 = CToo.m_Ini.GetFloat(this.m_RankingEntry[this.m_Wind], "InitPointJuniorX", 0.25f);
		int currentYear = this.m_Global.GetCurrentYear();
		CWorldTour.m_TmpRandom.SetSeed(this.m_Global.GameSID, 613566701u, 858993401u);
		int num4 = 0;
		if (!ForHuman)
		{
			num = 0;
			for (; num < this.m_NbPlayerActive; num++)
			{
				CPlayerBnk playerBnk = this.GetPlayerBnk(this.m_pActivePlayer[num]);
				CAssert.Check(playerBnk.TourNum == this.m_pActivePlayer[num], string.Empty);
				if (playerBnk.Junior)
				{
					SPlayerTour playerTour = this.GetPlayerTour(playerBnk.TourNum);
					int num5 = (int)playerBnk.GetYearRanking(currentYear - playerBnk.Date[4] - 1, false, true);
					int num6 = (num5 == 30000 || num5 == -1) ? 0 : (this.m_NbPlayerActive - num5);
					playerTour.Compet[0].Rank[1][0].TotalPoint = (ushort)num6;
					this.SetBaseSort(ETour.e_Tour_Junior, num4++, 0, 0, playerBnk.TourNum);
				}
			}
			CAssert.Check(num4 == this.m_NbActiveJunior, string.Empty);
			this.BubbleSortRank(ETour.e_Tour_Junior, 0, 0, null);
		}
		SCareer[] array = CArrayTe.NewSCareer(this.m_NbPlayerActive);
		for (num2 = 0; num2 < 100; num2++)
		{
			CWorldTour.SCategory sCategory = this.m_Category[num2];
			if (sCategory.TypeNum == CWorldTour.ECatType.e_Masters && (sbyte)sCategory.Tour == 0)
			{
				CWorldTour.STournamentBnk sTournamentBnk = sCategory.m_Next as CWorldTour.STournamentBnk;
				while (sTournamentBnk != null)
				{
					num3 = Mathf.Min(sTournamentBnk.Week - 1, num3);
					sTournamentBnk = (sTournamentBnk.m_Next as CWorldTour.STournamentBnk);
				}
			}
		}
		if (!ForHuman)
		{
			num4 = 0;
			num = 0;
			for (; num < this.m_NbPlayerActive; num++)
			{
				index = this.m_pActivePlayer[num];
				CAssert.Check(index != -1, string.Empty);
				if (this.GetPlayerBnk(index).Junior)
				{
					index = this.m_SortedPlayer[0][num4++].r2p[1][0][0];
					CAssert.Check(this.GetPlayerBnk(index).Junior, string.Empty);
				}
				CPlayerBnk playerBnk2 = this.GetPlayerBnk(index);
				if (!this.IsHuman(index))
				{
					index = (int)(20000f * @float);
					float v2;
					ETour tour;
					if (playerBnk2.Junior)
					{
						if (playerBnk2.GetCurrentAge(false) == 14)
						{
							continue;
						}
						v2 = (float)num4;
						index = Mathf.RoundToInt((float)index * float3);
						tour = (playerBnk2.Junior ? ETour.e_Tour_Junior : ETour.e_Tour_Pro);
					}
					else
					{
						if (currentYear - playerBnk2.Date[4] - 1 < -1)
						{
							continue;
						}
						v2 = playerBnk2.GetYearRanking(currentYear - playerBnk2.Date[4] - 1, false, true);
						if (v2 == 30000f || v2 == -1f)
						{
							continue;
						}
						tour = (playerBnk2.Junior ? ETour.e_Tour_Junior : ETour.e_Tour_Pro);
					}
					int num7 = (int)((float)index / (Mathf.Floor(v2) + float2) * CMath.Squared(1f + v2 - Mathf.Floor(v2)));
					float num8 = 40f;
					float singleDouble = playerBnk2.GetSingleDouble(currentYear - 1);
					if (singleDouble > 0f)
					{
						num8 *= 1f - singleDouble;
						index = (int)((float)num7 * (1f - singleDouble * 0.75f) + 0.5f);
					}
					else
					{
						index = num7;
					}
					int num9 = (v2 < 150f) ? num3 : 48;
					num2 = CurrentWeek;
					for (; num2 < 52; num2++)
					{
						for (int k = 0; k < 2; k++)
						{
							playerBnk2.Career[k][num2].Clear();
						}
					}
					num2 = 52 - num9;
					while (num2 < 52)
					{
						if (CWorldTour.m_TmpRandom.Get(100) < num8)
						{
							SCareer sCareer = num2 + CurrentWeek == 52 ? array[num] : ((num2 + CurrentWeek < 52) ? playerBnk2.Career[0][num2 + CurrentWeek] : CWorldTour.m_TmpCareer);
							sCareer.TournamentBnk = 0;
							sCareer.LostRound = 0;
							sCareer.Points[(int)tour][1] = (short)CWorldTour.m_TmpRandom.Get(index);
							if (v2 >= 150f && sCareer.Points[(int)tour][1] <= 2)
							{
								if (sCareer.Points[(int)tour][1] != 0)
								{
									sCareer.Points[(int)tour][0] = (short)(CWorldTour.m_TmpRandom.Get((int)(sCareer.Points[(int)tour][1] - 1)) + 1);
									sCareer.Points[(int)tour][1] = 0;
								}
								else
								{
									sCareer.Points[(int)tour][1] = (sCareer.Points[(int)tour][0] = 0);
								}
							}
							else
							{
								sCareer.Points[(int)tour][0] = sCareer.Points[(int)tour][1];
							}
						}
						num2++;
					}
					if (singleDouble < 0f)
					{
						switch (playerBnk2.Style)
						{
						case EPlayStyle.e_Defender:
							num8 = 5f;
							break;
						case EPlayStyle.e_PowerBaseliner:
							num8 = 10f;
							break;
						default:
							num8 = 15f;
							break;
						case EPlayStyle.e_Varied:
							num8 = 30f;
							break;
						case EPlayStyle.e_Volleyer:
							num8 = 35f;
							break;
						case EPlayStyle.e_Counter:
							num8 = 20f;
							break;
						}
						num8 *= 1f + singleDouble;
						index = (int)((float)num7 * (1f + singleDouble * 0.75f) + 0.5f);
					}
					else
					{
						num8 = 40f;
						index = num7;
					}
					num2 = 0;
					while (num2 < 46)
					{
						if (CWorldTour.m_TmpRandom.Get(100) < num8)
						{
							SCareer ptr = num2 + CurrentWeek == 52 ? array[num] : ((num2 + CurrentWeek < 52) ? playerBnk2.Career[1][num2 + CurrentWeek] : CWorldTour.m_TmpCareer);
							ptr.TournamentBnk = 0;
							ptr.LostRound = 0;
							ptr.Points[(int)tour][1] = (short)CWorldTour.m_TmpRandom.Get(index);
							ptr.Points[(int)tour][0] = ptr.Points[(int)tour][1];
						}
						num2++;
					}
				}
			}
		}
		for (num2 = 0; num2 < 100; num2++)
		{
			CWorldTour.SCategory sCategory2 = this.m_Category[num2];
			if (sCategory2.TypeNum != CWorldTour.ECatType.e_Masters || !ForHuman)
			{
				if (sCategory2.NbSeed[0] >= 32 || sCategory2.TypeNum == CWorldTour.ECatType.e_Masters || sCategory2.TypeNum == CWorldTour.ECatType.e_Slam)
				{
					CWorldTour.STournamentBnk sTournamentBnk2 = sCategory2.m_Next as CWorldTour.STournamentBnk;
					while (sTournamentBnk2 != null)
					{
						int num10 = CMath.Modulo(52 - sTournamentBnk2.Week - 1, 52);
						if (sCategory2.TypeNum == CWorldTour.ECatType.e_Masters)
						{
							int num11 = sCategory2.Point[(int)sCategory2.Tour][0][0][0];
							int bestPlayer = sTournamentBnk2.GetBestPlayer();
							num = 0;
							while (num < 8)
							{
								for (int i = 0; i < this.m_NbPlayerActive; i++)
								{
									index = this.m_pActivePlayer[i];
									CPlayerBnk playerBnk3 = this.GetPlayerBnk(index);
									if (!(playerBnk3.Junior ^ sCategory2.Tour == ETour.e_Tour_Junior))
									{
										if (currentYear - playerBnk3.Date[4] - 1 >= 0)
										{
											int yearRanking = (int)playerBnk3.GetYearRanking(currentYear - playerBnk3.Date[4] - 1, false, true);
											if (yearRanking + (int)Mathf.Floor(Mathf.Max(0f, playerBnk3.GetSingleDouble(currentYear - 1) * 16f)) == num + 1 + bestPlayer && !this.GetPlayerTour(index).Human)
											{
												int num12 = 0;
												if (num10 + CurrentWeek <= 52)
												{
													SCareer sCareer2 = (num10 + CurrentWeek == 52) ? array[i] : playerBnk3.Career[num12][num10 + CurrentWeek];
													sCareer2.Points[(int)sCategory2.Tour][1] = (short)(num11 * 5 / (4 * num + 3));
													sCareer2.Points[(int)sCategory2.Tour][0] = sCareer2.Points[(int)sCategory2.Tour][1];
													sCareer2.TournamentBnk = (short)sTournamentBnk2.Num;
												}
											}
										}
									}
								}
								num++;
							}
						}
						else if (num10 != 0)
						{
							int num13 = sCategory2.Point[(int)sCategory2.Tour][0][0][0];
							num4 = 0;
							for (num = 0; num < this.m_NbPlayerActive; num++)
							{
								index = this.m_pActivePlayer[num];
								CAssert.Check(index != -1, string.Empty);
								if (!ForHuman && this.GetPlayerBnk(index).Junior)
								{
									index = this.m_SortedPlayer[0][num4++].r2p[1][0][0];
									CAssert.Check(this.GetPlayerBnk(index).Junior, string.Empty);
								}
								CPlayerBnk playerBnk4 = this.GetPlayerBnk(index);
								if (!(playerBnk4.Junior ^ sCategory2.Tour == ETour.e_Tour_Junior))
								{
									if (!(this.GetPlayerTour(index).Human ^ ForHuman))
									{
										int num14;
										if (playerBnk4.Junior)
										{
											if (playerBnk4.GetCurrentAge(false) == 14)
											{
												continue;
											}
											num14 = num4 + 8;
										}
										else
										{
											num14 = (int)playerBnk4.GetYearRanking(currentYear - playerBnk4.Date[4] - 1, false, true);
											if (num14 == 30000 || num14 == -1)
											{
												continue;
											}
										}
										for (int j = 0; j < 2; j++)
										{
											SCareer sCareer3 = num10 + CurrentWeek == 52 ? array[num] : ((num10 + CurrentWeek < 52) ? playerBnk4.Career[j][num10 + CurrentWeek] : CWorldTour.m_TmpCareer);
											SCareer sCareer4 = (sTournamentBnk2.NbWeek[0] == 1) ? sCareer3 : ((num10 - 1 + CurrentWeek == 52) ? array[num] : ((num10 - 1 + CurrentWeek < 52) ? playerBnk4.Career[j][num10 - 1 + CurrentWeek] : CWorldTour.m_TmpCareer));
											int num15 = (int)Mathf.Max((int)sCareer3.Points[(int)sCategory2.Tour][1], (int)sCareer4.Points[(int)sCategory2.Tour][1]);
											int num16 = num14;
											float num17 = 40f;
											float singleDouble2 = playerBnk4.GetSingleDouble(currentYear - 1);
											if (j == 0)
											{
												if (singleDouble2 > 0f)
												{
													num17 *= 1f - singleDouble2;
													num16 += (int)(singleDouble2 * 100f);
												}
											}
											else
											{
												if (singleDouble2 < 0f)
												{
													num17 *= 1f + singleDouble2;
													num16 -= (int)(singleDouble2 * 100f);
												}
											}
											int num18 = (int)(CMath.Squared(CWorldTour.m_TmpRandom.Get()) * (float)num13 * 9f / (float)(num16 + 5) + 1f);
											if (num15 <= num18 / 2)
											{
												num15 = num18;
											}
											if (sTournamentBnk2.NbWeek[0] == 2)
											{
												sCareer4.Points[(int)sCategory2.Tour][1] = 0;
												if (num16 < sTournamentBnk2.DirectDraw[j] * (j + 1))
												{
													if (CWorldTour.m_TmpRandom.Get(100) < sTournamentBnk2.TopPresence * 100f)
													{
														sCareer4.Points[(int)sCategory2.Tour][1] = (short)num15;
													}
												}
												else if (CWorldTour.m_TmpRandom.Get(100) < num17)
												{
													sCareer4.Points[(int)sCategory2.Tour][1] = (short)num15;
												}
												sCareer3.TournamentBnk = -1;
												sCareer3.LostRound = 0;
												sCareer3.Points[(int)sCategory2.Tour][1] = (sCareer3.Points[(int)sCategory2.Tour][0] = 0);
												sCareer4.Points[(int)sCategory2.Tour][0] = sCareer4.Points[(int)sCategory2.Tour][1];
												sCareer4.TournamentBnk = (short)sTournamentBnk2.Num;
											}
											else
											{
												sCareer3.Points[(int)sCategory2.Tour][0] = sCareer3.Points[(int)sCategory2.Tour][1];
												sCareer3.TournamentBnk = (short)sTournamentBnk2.Num;
											}
										}
									}
								}
							}
						}
						sTournamentBnk2 = (sTournamentBnk2.m_Next as CWorldTour.STournamentBnk);
					}
				}
			}
		}
	}

	internal void StartNew(CWorldTour.ENgMode Mode = CWorldTour.ENgMode.e_NG_Manual)
	{
		if (Mode == CWorldTour.ENgMode.e_NG_Auto)
		{
			this.m_Global.Difficulty = 3;
			CToo.m_Ini.SetValue("WT_Sav", "Diff", (double)this.m_Global.Difficulty);
			CToo.m_Ini.SetValue("WT_Sav", "SubDiff", 10.0);
			CToo.m_Ini.SetValue("WT_Sav", "NbSet_qn", 1.0);
		}
		CGameSys.m_DifficultyLevel = this.m_Global.Difficulty;
		if (Mode != CWorldTour.ENgMode.e_NG_Manual)
		{
			this.SetDataForNewGame(Mode);
		}
		else
		{
			this.ImportFromMenu(true, "WorldTour");
		}
		this.m_TrialEnded.Loaded = false;
		this.GetHumanBnk(0, -1).LowerPotentialFromAge(false);
		this.ClearActivePlayerDb();
		this.SetActivePlayers(CWorldTour.ESapMode.e_SAP_Loading, -1);
		this.GiveRankingPointsForFakeYear(0, false);
		foreach (CWorldTour.STournamentWeek[] array in this.m_TournamentOfWeek)
		{
			foreach (CWorldTour.STournamentWeek sTournamentWeek in array)
			{
				sTournamentWeek.Clear();
			}
		}
		foreach (CWorldTour.STournamentWeek[] array3 in this.m_TournamentOfNextWeek)
		{
			foreach (CWorldTour.STournamentWeek sTournamentWeek2 in array3)
			{
				sTournamentWeek2.Clear();
			}
		}
		int num2;
		int num3;
		for (num2 = 0; num2 < CWorldTour.m_MaxYear; num2++)
		{
			if (this.m_pTournamentResultDb[num2] != null)
			{
				CArray.Fill<byte>(this.m_pTournamentResultDb[num2].m_Buffer, 255, -1);
			}
		}
		this.m_Global.DayOfWeek = 7;
		this.m_Global.Week = 0;
		this.m_Global.TotalWeekNum = 0;
		this.m_Global.RealWeek = 52;
		this.m_Global.RealYear = (ushort)((int)this.m_Global.StartYear - 1);
		num2 = 0;
		while (num2 < 2)
		{
			this.m_Davis[num2].Round = -1;
			CArray.Fill<CWorldTour.SDavisCup.EPlaying>(this.m_Davis[num2].Playing, (CWorldTour.SDavisCup.EPlaying)(-1), -1);
			foreach (CWorldTour.SDavisCup.STeam sTeam in this.m_Davis[num2].Team)
			{
				sTeam.Clear();
			}
			num2++;
		}
		if (Mode <= CWorldTour.ENgMode.e_NG_Manual)
		{
			this.MakeRanking(CWorldTour.EUpdateDeltaPos.e_SetTo0);
			this.m_CanSave = false;
			this.MakeTour(-1);
			this.m_CanSave = true;
			bool flag = false;
			int num4 = 0;
			for (; num4 < this.m_NbPlayerHuman; num4++)
			{
				CPlayerBnk humanBnk = this.GetHumanBnk(num4, -1);
				if (humanBnk.StartRank != 30000)
				{
					flag = true;
					int num5 = humanBnk.StartRank - 1;
					for (int i = 0; i < num4; i++)
					{
						if (this.GetHumanBnk(i, -1).StartRank < humanBnk.StartRank)
						{
							num5--;
						}
					}
					num5 = Mathf.Clamp(num5, 0, this.m_NbPlayerActive - 1);
					for (int j = 0; j < 2; j++)
					{
						num3 = this.m_SortedPlayer[0][num5].r2p[0][j][0];
						int totalPoint = (int)this.GetPlayerTour(num3).Compet[j].Rank[0][0].TotalPoint;
						int num6;
						if (num5 != 0)
						{
							num3 = this.m_SortedPlayer[0][num5 - 1].r2p[0][j][0];
							int totalPoint2 = (int)this.GetPlayerTour(num3).Compet[j].Rank[0][0].TotalPoint;
							num6 = (totalPoint2 + totalPoint + 1 >> 1);
						}
						else
						{
							num6 = totalPoint;
							if (humanBnk.StartRank == 1)
							{
								num6 = (int)((float)num6 * 1.15f);
							}
						}
						if (this.m_GameMode == CWorldTour.EGameMode.e_Season)
						{
							float singleDouble = humanBnk.GetSingleDouble((int)(this.m_Global.StartYear + this.m_Global.YearIndex) - 1);
							if (j == 0 && singleDouble > 0f)
							{
								num6 = (int)((float)num6 * (1f - singleDouble * 0.75f) * (1f - singleDouble));
							}
							else if (j == 1 && singleDouble < 0f)
							{
								num6 = (int)((float)num6 * (1f + singleDouble * 0.75f) * (1f + singleDouble));
							}
						}
						int k = 0;
						while (k < 15)
						{
							SCareer sCareer = humanBnk.Career[j][9 + k * 3];
							sCareer.TournamentBnk = 0;
							sCareer.LostRound = 0;
							if (k == 14)
							{
								sCareer.Points[0][0] = (short)(num6 - num6 / 15 * 14);
							}
							else
							{
								sCareer.Points[0][0] = (short)(num6 / 15);
							}
							if (num5 <= 150)
							{
								sCareer.Points[0][1] = (short)((int)sCareer.Points[0][0] / 5);
							}
							k++;
						}
						SPlayerTour playerTour = this.GetPlayerTour(humanBnk.TourNum);
						CWorldTour.SRank sRank = playerTour.Compet[j].Rank[0][0];
						sRank.Pos = (short)num5;
					}
				}
			}
			this.GiveRankingPointsForFakeYear(0, true);
			if (flag)
			{
				this.MakeRanking(CWorldTour.EUpdateDeltaPos.e_No);
			}
			for (num2 = 0; num2 < this.m_NbPlayerActive; num2++)
			{
				num3 = this.m_pActivePlayer[num2];
				CAssert.Check(num3 != -1, string.Empty);
				this.FlagPerformance(num3, true);
				for (int k = 0; k < 2; k++)
				{
					CWorldTour.SCompetition ptr = this.GetPlayerTour(num3).Compet[k];
					ptr.Reputation = this.m_Reputation[1] / (((float)ptr.Rank[0][0].Pos + this.m_Reputation[2]) * (1f - this.m_Reputation[0]));
					ptr.BestRank = ptr.Rank[0][0].Pos;
					if (k == 1)
					{
						ptr.Reputation *= this.m_Reputation[4];
					}
				}
			}
		}
		this.m_Global.StartDifficulty = this.m_Global.Difficulty;
		this.m_Global.DifficultyChangeCounter = 0;
		this.m_Global.WeekMade = false;
		this.m_Global.SaveNum = 0;
		this.m_DoRound = new CWorldTour.SDoRound();
		this.ExportDynamicValue();
		this.ExportToMenu("WorldTour", true, -1);
		this.DoRound(true);
	}

	internal void PrepareHumanMatch(int TrnOfWeek, CWorldTour.SMatch Match, int MatchIndexInRound, int c, bool SwapPlayer, int RealNbSet, int Ground, CWorldTour.EMatchPreview Preview, string Entry, bool Bronze)
	{
		int num = -1;
		int[] array = new int[]
		{
			Match.Player[SwapPlayer ? 1 : 0],
			Match.Player[SwapPlayer ? 0 : 1]
		};
		SPlayerTour playerTour = this.GetPlayerTour(array[0]);
		SPlayerTour playerTour2 = this.GetPlayerTour(array[1]);
		CWorldTour.STournamentWeek sTournamentWeek = this.m_TournamentOfWeek[TrnOfWeek][c];
		CWorldTour.STournamentBnk tourBnk = this.GetTourBnk(sTournamentWeek.BnkNum);
		CWorldTour.SCategory sCategory = this.m_Category[(int)tourBnk.Category];
		CToo.m_Ini.SetValue(this.m_pSection, "TieInLastSet", (double)tourBnk.LastSetTieBreak[c][CToo.Index(sTournamentWeek.Qualif)]);
		CToo.m_Ini.SetValue(this.m_pSection, "PlayerCfg", (double)((c == 1) ? 3 : 0));
		CToo.m_Ini.SetValue(this.m_pSection, "Court", (double)(Ground + 1));
		CToo.m_Ini.SetValue(this.m_pSection, "Stadium", (double)Mathf.Max(1, (int)tourBnk.GetStadium(Ground + 1)));
		tourBnk.ExportCustomBackground();
		int num2;
		if (CToo.m_Ini.GetString("WT_Static", "Country_FRA", "FRA").Contains(this.m_Country[(int)tourBnk.Country].pCode3L))
		{
			num2 = 1;
		}
		else
		{
			num2 = 0;
		}
		CToo.m_Ini.SetValue(this.m_pSection, "AnnLang", (double)num2);
		CToo.m_Ini.SetValue("WT_Intern", "TrnName", tourBnk.Name);
		CToo.m_Ini.SetValue("WT_Intern", "TrnNum", (double)sTournamentWeek.BnkNum);
		CToo.m_Ini.SetValue("WT_Intern", "TrnCat", (ulong)tourBnk.Category);
		if (sCategory.TypeNum == CWorldTour.ECatType.e_Davis)
		{
			CWorldTour.SDavisCup sDavisCup = this.m_Davis[CToo.Index(sTournamentWeek.Qualif)];
			CPlayerBnk playerBnk = this.GetPlayerBnk(array[0]);
			CPlayerBnk playerBnk2 = this.GetPlayerBnk(array[1]);
			for (num2 = 0; num2 < 128; num2++)
			{
				ref CWorldTour.SDavisCup.STeam ptr = ref sDavisCup.Team[num2];
				if (ptr.Country == playerBnk.Country || ptr.Country == playerBnk2.Country)
				{
					if (ptr.Host)
					{
						CToo.m_Ini.SetValue("WT_Intern", "Country", this.m_Country[(int)ptr.Country].pName);
						break;
					}
				}
			}
			CAssert.Check(num2 < 128, string.Empty);
			num2 = this.GetDisplayRound(sDavisCup.NbRound - tourBnk.DavisRound + (sTournamentWeek.Qualif ? 1 : 0), sTournamentWeek.Qualif, 0, tourBnk, false, 0, false);
		}
		else
		{
			num2 = this.GetDisplayRound(sTournamentWeek.Round, sTournamentWeek.Qualif, c, tourBnk, false, MatchIndexInRound, Bronze);
			CToo.m_Ini.SetValue("WT_Intern", "Country", this.m_Country[(int)tourBnk.Country].pName);
		}
		CToo.m_Ini.SetValue("WT_Intern", "Round", (double)num2);
		this.HumanMatchToCourt(TrnOfWeek, Match, c, SwapPlayer, Entry);
		if (!CToo.m_Ini.GetBool("Menu", "Human3dMatch", false))
		{
			CToo.m_Ini.SetValue(this.m_pSection, "NbSet", (double)RealNbSet);
		}
		this.SetDisplayFlag(false, -1, 0);
		int[] array2 = new int[2];
		CArray.Fill<int>(this.m_PlayerInMenu, -1, -1);
		for (num2 = 0; num2 < 2 + c * 2; num2++)
		{
			string text = this.m_pSection + "_p" + (char)(49 + num2);
			int num4;
			if (c == 1)
			{
				int[] array3 = new int[]
				{
					array[num2 & 1],
					((num2 & 1) != 0) ? playerTour2.Partner[0] : playerTour.Partner[0]
				};
				if (this.IsHuman(array3[1]))
				{
					if (!this.IsHuman(array3[0]) || array3[0] > array3[1])
					{
						CToo.Swap<int>(ref array3[0], ref array3[1]);
					}
				}
				num4 = array3[num2 >> 1];
			}
			else
			{
				num4 = array[num2];
			}
			SPlayerTour playerTour3 = this.GetPlayerTour(num4);
			CPlayerBnk playerBnk3 = this.GetPlayerBnk(num4);
			this.m_PlayerInMenu[num2] = num4;
			CToo.m_Ini.SetValue(text, "TourNum", (double)num4);	// the court's player is this tour player (CPlayer.Load)
			this.SetDisplayFlag(true, num4, 0);
			if (this.IsHuman(num4))
			{
				CCoach.SHumanExtra humanExtra = this.GetHumanExtra(playerTour3);
				humanExtra.EnergyMode = 0;
				if (sTournamentWeek.NbRound == sTournamentWeek.Round && !playerTour3.Compet[c].Qualified)
				{
					humanExtra.MatchTactic = playerBnk3.Style;
				}
				if (c == 0)
				{
					this.GetHeadToHead(text, array[num2 ^ 1], playerTour3.HumanNum, sCategory.Tour, CWorldTour.EH2HMode.e_ForHumanMatch, null);
				}
				else
				{
					CToo.m_Ini.SetValue(text, "H2H_NameS", -1.0);
				}
				if (num == -1)
				{
					num = num4;
				}
			}
			else if (c == 0)
			{
				if (this.m_HumanMatch == CWorldTour.EHumanMatch.e_CPU)
				{
					this.GetHeadToHead(text, num4, array[num2 ^ 1], sCategory.Tour, CWorldTour.EH2HMode.e_ForCpuMatch, null);
				}
				else
				{
					this.GetHeadToHead(text, num4, this.GetPlayerTour(array[num2 ^ 1]).HumanNum, sCategory.Tour, CWorldTour.EH2HMode.e_Normal, null);
				}
			}
			else
			{
				CToo.m_Ini.SetValue(text, "H2H_NameS", -1.0);
			}
			playerBnk3.Rank = (short)(playerTour3.Compet[c].Rank[(int)sCategory.Tour][0].Pos + 1);
			CToo.m_Ini.SetValue(text, "Seed", (double)playerTour3.Compet[c].Seed);
			CToo.m_Ini.SetValue(text, "FormOfDay", (double)GetFormOfDay(playerBnk3, this.m_GoodDayRate, 0f));
			if (num2 >= 2)
			{
				array2[num2 & 1] = (array2[num2 & 1] + (int)playerBnk3.Rank) / 2;
			}
			else
			{
				array2[num2 & 1] = (int)playerBnk3.Rank;
			}
		}
		if (sCategory.TypeNum == CWorldTour.ECatType.e_Davis)
		{
			this.m_CrowdDensity = 0.85f;
		}
		else if (sTournamentWeek.Qualif)
		{
			if (c == 1)
			{
				this.m_CrowdDensity = 0.35f + CToo.Random() * 0.2f;
			}
			else
			{
				this.m_CrowdDensity = 0.3f + CToo.Random() * 0.15f;
			}
		}
		else
		{
			int bestPlayer = tourBnk.GetBestPlayer();
			num2 = 0;
			while (num2 < 2)
			{
				if (c == 1)
				{
					array2[num2] -= ((int)(sTournamentWeek.Rank[0][0] + sTournamentWeek.Rank[0][1]) / 2 + bestPlayer) / 2;
				}
				else
				{
					array2[num2] -= (int)(sTournamentWeek.Rank[0][0] + bestPlayer) / 2;
				}
				int num5 = array[num2];
				int seed = this.GetPlayerTour(num5).Compet[c].Seed;
				if (seed >= 0)
				{
					array2[num2] = (array2[num2] + seed) / 2;
				}
				num2++;
			}
			if (array2[0] < array2[1])
			{
				array2[1] = Mathf.Min(array2[1], array2[0] + 50);
			}
			else
			{
				array2[0] = Mathf.Min(array2[0], array2[1] + 50);
			}
			this.m_CrowdDensity = 0.4f + 3.6f / (float)(sTournamentWeek.Round + 5);
			this.m_CrowdDensity *= Mathf.Lerp(0.9f + CToo.Random() * 0.1f, 0.4f + 30.6f / (float)Mathf.Max(51, array2[0] + array2[1] + 50), ((float)sTournamentWeek.Round - 1f) / ((float)sTournamentWeek.NbRound - 1f));
			if (c == 1)
			{
				this.m_CrowdDensity *= 0.7f;
			}
		}
		if (sCategory.TypeNum == CWorldTour.ECatType.e_Davis)
		{
			this.WaitForMenu(CWorldTour.EMenu.e_Menu_BoardDraw, TrnOfWeek, c, num, 1f, 0f, false);
		}
		if (Preview == CWorldTour.EMatchPreview.e_MP_NoneOrRealTime)
		{
			this.WaitForMenu(CWorldTour.EMenu.e_Menu_ShowMatch, TrnOfWeek, c, num, 0f, 0f, false);
		}
		else
		{
			CToo.m_Ini.SetValue("WT_Intern", "RealTimeMatch", Preview == CWorldTour.EMatchPreview.e_MP_OffThen3dMatch);
		}
		if (CToo.m_Ini.GetBool("WT_Intern", "RealTimeMatch", false))
		{
			if (Preview == CWorldTour.EMatchPreview.e_MP_OffThen3dMatch)
			{
				this.ExportToMenu(this.m_pSection, false, c);
			}
			if (CToo.m_Ini.GetBool("Menu", "Human3dMatch", false))
			{
				for (num2 = 0; num2 < 4; num2++)
				{
					if (this.m_PlayerInMenu[num2] != -1)
					{
						SPlayerTour playerTour4 = this.GetPlayerTour(this.m_PlayerInMenu[num2]);
						if (playerTour4.Human)
						{
							CCoach.SHumanExtra humanExtra2 = this.GetHumanExtra(playerTour4);
							if (humanExtra2.InfoTe.Soul == ESoul.e_Human)
							{
								break;
							}
						}
					}
				}
				if (num2 == 4)
				{
					CToo.m_Ini.SetValue(this.m_pSection, "NbSet", (double)RealNbSet);
				}
			}
			CToo.m_Ini.SetValue(this.m_pSection, "WhiteOutfit", tourBnk.WhiteOutfit);
			SetMenu("WT_StartRealTimeMatch", false);
		}
		else
		{
			CToo.m_Ini.SetValue(this.m_pSection, "NbSet", (double)RealNbSet);
		}
	}

	internal void RaiseXp(CPlayerBnk pb, float Xp)
	{
		if (this.m_GameMode == CWorldTour.EGameMode.e_GP)
		{
			pb.Skill[35] = Mathf.Min(100f, pb.Skill[35] + Xp);
		}
	}
}
