/*
 * Builds the ranking state for a new world-tour game and prepares a human's match for play.
 * GiveRankingPointsForFakeYear fills each player's weekly singles and doubles career slots with
 * random points for an invented previous year, so a ranking exists before any real tournament.
 * StartNew resets the calendar, results and Davis Cup state, and runs that method once for
 * computer players. It then places humans who have a start rank, runs the method again for humans
 * only, ranks everyone and starts the first round. PrepareHumanMatch writes match, player and
 * crowd settings into ini sections and opens menus; RaiseXp adds to one skill in GP mode only.
 */
using System;
using UnityEngine;



internal partial class CWorldTour
{
	/// <summary>
	/// Career[0] holds singles and Career[1] doubles; a write to week offset w lands in slot w +
	/// CurrentWeek. If that sum is exactly 52, the write goes to a local Week52Career entry that is
	/// dropped on return, and above 52 it goes to the shared m_TmpCareer scratch. With ForHuman
	/// false, the random weekly points, junior ordering and Masters results are made for non-human
	/// players only. With ForHuman true, only the tournament pass runs, it skips Masters, and it
	/// writes only to human players.
	/// </summary>
	internal void GiveRankingPointsForFakeYear(int CurrentWeek = 0, bool ForHuman = false)
	{
		int num;
		int num2;
		int index;
		// Starts at 52 and is lowered to the earliest tour-0 Masters week minus one; it becomes
		// the count of trailing weeks that get points for players ranked under 150.
		int FirstMastersWeek = 52;
		float InitPointCoeff = CToo.m_Ini.GetFloat(this.m_RankingEntry[this.m_Wind], "InitPointCoeff", 0.222f);
		float InitPointDivAdd = CToo.m_Ini.GetFloat(this.m_RankingEntry[this.m_Wind], "InitPointDivAdd", 5f);
		float InitPointJuniorX = CToo.m_Ini.GetFloat(this.m_RankingEntry[this.m_Wind], "InitPointJuniorX", 0.25f);
		int currentYear = this.m_Global.GetCurrentYear();
		// Reseeding from the game's SID makes the invented year come out the same every time for
		// the same game.
		CWorldTour.m_TmpRandom.SetSeed(this.m_Global.GameSID, 613566701u, 858993401u);
		int NbJunior = 0;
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
					int LastYearRank = (int)playerBnk.GetYearRanking(currentYear - playerBnk.Date[4] - 1, false, true);
					// A last-year rank of 30000 or -1 counts as unranked and gives 0. Otherwise a
					// better rank gives more sort points: with 100 active players, rank 10 gives
					// 90.
					int JuniorPoint = (LastYearRank == 30000 || LastYearRank == -1) ? 0 : (this.m_NbPlayerActive - LastYearRank);
					playerTour.Compet[0].Rank[1][0].TotalPoint = (ushort)JuniorPoint;
					// Each junior gets a base-sort entry keyed by TourNum; the bubble sort that
					// follows orders juniors by these points, and the loops below rely on that
					// order.
					this.SetBaseSort(ETour.e_Tour_Junior, NbJunior++, 0, 0, playerBnk.TourNum);
				}
			}
			CAssert.Check(NbJunior == this.m_NbActiveJunior, string.Empty);
			this.BubbleSortRank(ETour.e_Tour_Junior, 0, 0, null);
		}
		// One entry per position in m_pActivePlayer, indexed by that position (num or i), to
		// absorb writes that land exactly on week 52.
		SCareer[] Week52Career = CArrayTe.NewSCareer(this.m_NbPlayerActive);
		for (num2 = 0; num2 < 100; num2++)
		{
			CWorldTour.SCategory sCategory = this.m_Category[num2];
			if (sCategory.TypeNum == CWorldTour.ECatType.e_Masters && (sbyte)sCategory.Tour == 0)
			{
				CWorldTour.STournamentBnk sTournamentBnk = sCategory.m_Next as CWorldTour.STournamentBnk;
				while (sTournamentBnk != null)
				{
					// Example: tour-0 Masters in weeks 10 and 14 give FirstMastersWeek = 9.
					FirstMastersWeek = Mathf.Min(sTournamentBnk.Week - 1, FirstMastersWeek);
					sTournamentBnk = (sTournamentBnk.m_Next as CWorldTour.STournamentBnk);
				}
			}
		}
		if (!ForHuman)
		{
			NbJunior = 0;
			num = 0;
			for (; num < this.m_NbPlayerActive; num++)
			{
				index = this.m_pActivePlayer[num];
				CAssert.Check(index != -1, string.Empty);
				if (this.GetPlayerBnk(index).Junior)
				{
					// Junior slots in the active list are swapped for juniors in sorted order, so
					// after the increment NbJunior is the junior's 1-based sorted place, which
					// becomes its rank below.
					index = this.m_SortedPlayer[0][NbJunior++].r2p[1][0][0];
					CAssert.Check(this.GetPlayerBnk(index).Junior, string.Empty);
				}
				CPlayerBnk playerBnk2 = this.GetPlayerBnk(index);
				if (!this.IsHuman(index))
				{
					// index is reused as the point budget: 20000 * 0.222 = 4440 with the default
					// coefficient, and juniors are cut to a quarter, 1110.
					index = (int)(20000f * InitPointCoeff);
					float PlayerRank;
					ETour tour;
					if (playerBnk2.Junior)
					{
						// Juniors aged 14 get no invented points at all.
						if (playerBnk2.GetCurrentAge(false) == 14)
						{
							continue;
						}
						PlayerRank = (float)NbJunior;
						index = Mathf.RoundToInt((float)index * InitPointJuniorX);
						tour = (playerBnk2.Junior ? ETour.e_Tour_Junior : ETour.e_Tour_Pro);
					}
					else
					{
						// Players whose year index is below -1, and below that unranked players
						// (30000 or -1), are skipped and keep whatever their career slots already
						// hold.
						if (currentYear - playerBnk2.Date[4] - 1 < -1)
						{
							continue;
						}
						PlayerRank = playerBnk2.GetYearRanking(currentYear - playerBnk2.Date[4] - 1, false, true);
						if (PlayerRank == 30000f || PlayerRank == -1f)
						{
							continue;
						}
						tour = (playerBnk2.Junior ? ETour.e_Tour_Junior : ETour.e_Tour_Pro);
					}
					// MaxPoint = budget / (floor(rank) + InitPointDivAdd) * (1 + frac(rank))^2.
					// Example: rank 10, budget 4440, DivAdd 5 gives 4440 / 15 * 1 = 296. Only a
					// fractional rank raises the squared factor, toward nearly 4.
					int MaxPoint = (int)((float)index / (Mathf.Floor(PlayerRank) + InitPointDivAdd) * CMath.Squared(1f + PlayerRank - Mathf.Floor(PlayerRank)));
					float PlayChance = 40f;
					float singleDouble = playerBnk2.GetSingleDouble(currentYear - 1);
					// A positive single/double value lowers the singles play chance and ceiling.
					// Example: 0.4 gives a 24% chance and a ceiling of MaxPoint * 0.7, rounded.
					if (singleDouble > 0f)
					{
						PlayChance *= 1f - singleDouble;
						index = (int)((float)MaxPoint * (1f - singleDouble * 0.75f) + 0.5f);
					}
					else
					{
						index = MaxPoint;
					}
					int NbPointWeek = (PlayerRank < 150f) ? FirstMastersWeek : 48;
					num2 = CurrentWeek;
					// Both singles and doubles slots from CurrentWeek to 51 are cleared first, so
					// points from an earlier run don't pile up.
					for (; num2 < 52; num2++)
					{
						for (int k = 0; k < 2; k++)
						{
							playerBnk2.Career[k][num2].Clear();
						}
					}
					num2 = 52 - NbPointWeek;
					// Runs over the last NbPointWeek week offsets, rolling the play chance once
					// per week.
					while (num2 < 52)
					{
						if (CWorldTour.m_TmpRandom.Get(100) < PlayChance)
						{
							SCareer SingleCareer = num2 + CurrentWeek == 52 ? Week52Career[num] : ((num2 + CurrentWeek < 52) ? playerBnk2.Career[0][num2 + CurrentWeek] : CWorldTour.m_TmpCareer);
							SingleCareer.TournamentBnk = 0;
							SingleCareer.LostRound = 0;
							// The singles draw is bounded by the ceiling in index and stored in
							// component 1 of the player's tour entry.
							SingleCareer.Points[(int)tour][1] = (short)CWorldTour.m_TmpRandom.Get(index);
							// For players ranked 150 or worse, a draw of 1 or 2 is moved to
							// component 0 as Get(draw - 1) + 1 and component 1 is cleared; a draw
							// of 0 clears both. In every other case component 0 copies component
							// 1.
							if (PlayerRank >= 150f && SingleCareer.Points[(int)tour][1] <= 2)
							{
								if (SingleCareer.Points[(int)tour][1] != 0)
								{
									SingleCareer.Points[(int)tour][0] = (short)(CWorldTour.m_TmpRandom.Get((int)(SingleCareer.Points[(int)tour][1] - 1)) + 1);
									SingleCareer.Points[(int)tour][1] = 0;
								}
								else
								{
									SingleCareer.Points[(int)tour][1] = (SingleCareer.Points[(int)tour][0] = 0);
								}
							}
							else
							{
								SingleCareer.Points[(int)tour][0] = SingleCareer.Points[(int)tour][1];
							}
						}
						num2++;
					}
					// A negative single/double value makes doubles depend on play style: for a
					// Volleyer at -0.5 the chance is 35 * 0.5 = 17.5% and the ceiling is MaxPoint
					// * 0.625. Other players use 40% and the full MaxPoint.
					if (singleDouble < 0f)
					{
						switch (playerBnk2.Style)
						{
						case EPlayStyle.e_Defender:
							PlayChance = 5f;
							break;
						case EPlayStyle.e_PowerBaseliner:
							PlayChance = 10f;
							break;
						default:
							PlayChance = 15f;
							break;
						case EPlayStyle.e_Varied:
							PlayChance = 30f;
							break;
						case EPlayStyle.e_Volleyer:
							PlayChance = 35f;
							break;
						case EPlayStyle.e_Counter:
							PlayChance = 20f;
							break;
						}
						PlayChance *= 1f + singleDouble;
						index = (int)((float)MaxPoint * (1f + singleDouble * 0.75f) + 0.5f);
					}
					else
					{
						PlayChance = 40f;
						index = MaxPoint;
					}
					num2 = 0;
					// Doubles fill week offsets 0 to 45 whatever the player's rank, and component
					// 0 always mirrors component 1.
					while (num2 < 46)
					{
						if (CWorldTour.m_TmpRandom.Get(100) < PlayChance)
						{
							SCareer DoubleCareer = num2 + CurrentWeek == 52 ? Week52Career[num] : ((num2 + CurrentWeek < 52) ? playerBnk2.Career[1][num2 + CurrentWeek] : CWorldTour.m_TmpCareer);
							DoubleCareer.TournamentBnk = 0;
							DoubleCareer.LostRound = 0;
							DoubleCareer.Points[(int)tour][1] = (short)CWorldTour.m_TmpRandom.Get(index);
							DoubleCareer.Points[(int)tour][0] = DoubleCareer.Points[(int)tour][1];
						}
						num2++;
					}
				}
			}
		}
		// Second pass: only categories with at least 32 seeds, Masters or Slams add tournament
		// results, and Masters are left out when ForHuman is set.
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
						// Maps the tournament week to a career slot: week 10 gives 41, week 51
						// gives 0 and week 0 gives 51.
						int CareerWeek = CMath.Modulo(52 - sTournamentBnk2.Week - 1, 52);
						if (sCategory2.TypeNum == CWorldTour.ECatType.e_Masters)
						{
							// Masters: for places num 0 to 7, the non-human player whose last-year
							// rank plus floor(max(0, singleDouble * 16)) equals bestPlayer + num +
							// 1 gets WinnerPoint * 5 / (4 * num + 3) singles points. With
							// WinnerPoint 1000: place 0 gets 1666, place 1 gets 714, place 7 gets
							// 161.
							int WinnerPoint = sCategory2.Point[(int)sCategory2.Tour][0][0][0];
							int bestPlayer = sTournamentBnk2.GetBestPlayer();
							num = 0;
							while (num < 8)
							{
								for (int i = 0; i < this.m_NbPlayerActive; i++)
								{
									index = this.m_pActivePlayer[i];
									CPlayerBnk playerBnk3 = this.GetPlayerBnk(index);
									// The player's junior flag must match whether the category
									// belongs to the junior tour.
									if (!(playerBnk3.Junior ^ sCategory2.Tour == ETour.e_Tour_Junior))
									{
										if (currentYear - playerBnk3.Date[4] - 1 >= 0)
										{
											int yearRanking = (int)playerBnk3.GetYearRanking(currentYear - playerBnk3.Date[4] - 1, false, true);
											if (yearRanking + (int)Mathf.Floor(Mathf.Max(0f, playerBnk3.GetSingleDouble(currentYear - 1) * 16f)) == num + 1 + bestPlayer && !this.GetPlayerTour(index).Human)
											{
												int c = 0;
												// Only singles slots are written here, and only
												// while the slot stays at or below 52.
												if (CareerWeek + CurrentWeek <= 52)
												{
													SCareer sCareer2 = (CareerWeek + CurrentWeek == 52) ? Week52Career[i] : playerBnk3.Career[c][CareerWeek + CurrentWeek];
													sCareer2.Points[(int)sCategory2.Tour][1] = (short)(WinnerPoint * 5 / (4 * num + 3));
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
						else if (CareerWeek != 0)
						{
							int WinnerPoint = sCategory2.Point[(int)sCategory2.Tour][0][0][0];
							NbJunior = 0;
							for (num = 0; num < this.m_NbPlayerActive; num++)
							{
								index = this.m_pActivePlayer[num];
								CAssert.Check(index != -1, string.Empty);
								if (!ForHuman && this.GetPlayerBnk(index).Junior)
								{
									index = this.m_SortedPlayer[0][NbJunior++].r2p[1][0][0];
									CAssert.Check(this.GetPlayerBnk(index).Junior, string.Empty);
								}
								CPlayerBnk playerBnk4 = this.GetPlayerBnk(index);
								if (!(playerBnk4.Junior ^ sCategory2.Tour == ETour.e_Tour_Junior))
								{
									// Processes humans only when ForHuman is set, and non-humans
									// only when it is not.
									if (!(this.GetPlayerTour(index).Human ^ ForHuman))
									{
										int PlayerRank;
										if (playerBnk4.Junior)
										{
											if (playerBnk4.GetCurrentAge(false) == 14)
											{
												continue;
											}
											// Juniors rank as their sorted junior place plus 8.
											PlayerRank = NbJunior + 8;
										}
										else
										{
											PlayerRank = (int)playerBnk4.GetYearRanking(currentYear - playerBnk4.Date[4] - 1, false, true);
											if (PlayerRank == 30000 || PlayerRank == -1)
											{
												continue;
											}
										}
										for (int j = 0; j < 2; j++)
										{
											SCareer sCareer3 = CareerWeek + CurrentWeek == 52 ? Week52Career[num] : ((CareerWeek + CurrentWeek < 52) ? playerBnk4.Career[j][CareerWeek + CurrentWeek] : CWorldTour.m_TmpCareer);
											// For two-week events, sCareer4 is the slot before the
											// tournament week; for one-week events both names
											// refer to the same slot.
											SCareer sCareer4 = (sTournamentBnk2.NbWeek[0] == 1) ? sCareer3 : ((CareerWeek - 1 + CurrentWeek == 52) ? Week52Career[num] : ((CareerWeek - 1 + CurrentWeek < 52) ? playerBnk4.Career[j][CareerWeek - 1 + CurrentWeek] : CWorldTour.m_TmpCareer));
											// The starting result is the larger of the weekly
											// points already drawn in the two slots.
											int TrnPoint = (int)Mathf.Max((int)sCareer3.Points[(int)sCategory2.Tour][1], (int)sCareer4.Points[(int)sCategory2.Tour][1]);
											int CompetRank = PlayerRank;
											float PlayChance = 40f;
											float singleDouble2 = playerBnk4.GetSingleDouble(currentYear - 1);
											if (j == 0)
											{
												if (singleDouble2 > 0f)
												{
													PlayChance *= 1f - singleDouble2;
													// Rank worsens in the event the player leans away
													// from. Example: singles with singleDouble 0.3 turns
													// rank 20 into 50 and the chance into 28%.
													CompetRank += (int)(singleDouble2 * 100f);
												}
											}
											else
											{
												if (singleDouble2 < 0f)
												{
													PlayChance *= 1f + singleDouble2;
													CompetRank -= (int)(singleDouble2 * 100f);
												}
											}
											// RandomPoint = r^2 * WinnerPoint * 9 / (CompetRank +
											// 5) + 1. Example: r = 0.5, WinnerPoint 1000, rank 20
											// gives 0.25 * 9000 / 25 + 1 = 91. It replaces the
											// existing points only if they are at most half of it.
											int RandomPoint = (int)(CMath.Squared(CWorldTour.m_TmpRandom.Get()) * (float)WinnerPoint * 9f / (float)(CompetRank + 5) + 1f);
											if (TrnPoint <= RandomPoint / 2)
											{
												TrnPoint = RandomPoint;
											}
											// Two-week events keep the result only in the earlier
											// slot and empty the tournament-week slot with
											// TournamentBnk -1. Players inside the direct draw
											// (the limit is doubled for doubles) enter with
											// probability TopPresence; others enter with
											// PlayChance.
											if (sTournamentBnk2.NbWeek[0] == 2)
											{
												sCareer4.Points[(int)sCategory2.Tour][1] = 0;
												if (CompetRank < sTournamentBnk2.DirectDraw[j] * (j + 1))
												{
													if (CWorldTour.m_TmpRandom.Get(100) < sTournamentBnk2.TopPresence * 100f)
													{
														sCareer4.Points[(int)sCategory2.Tour][1] = (short)TrnPoint;
													}
												}
												else if (CWorldTour.m_TmpRandom.Get(100) < PlayChance)
												{
													sCareer4.Points[(int)sCategory2.Tour][1] = (short)TrnPoint;
												}
												sCareer3.TournamentBnk = -1;
												sCareer3.LostRound = 0;
												sCareer3.Points[(int)sCategory2.Tour][1] = (sCareer3.Points[(int)sCategory2.Tour][0] = 0);
												sCareer4.Points[(int)sCategory2.Tour][0] = sCareer4.Points[(int)sCategory2.Tour][1];
												sCareer4.TournamentBnk = (short)sTournamentBnk2.Num;
											}
											else
											{
												// One-week events keep the slot's existing points,
												// copy component 1 into 0 and tag the tournament
												// number.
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
		// Auto mode fixes difficulty at 3 and writes the matching save settings before the shared
		// difficulty is copied to CGameSys.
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
		// The invented year for computer players must come after SetActivePlayers, because it
		// walks m_pActivePlayer and m_NbPlayerActive.
		this.GiveRankingPointsForFakeYear(0, false);
		foreach (CWorldTour.STournamentWeek[] TrnOfWeek in this.m_TournamentOfWeek)
		{
			foreach (CWorldTour.STournamentWeek sTournamentWeek in TrnOfWeek)
			{
				sTournamentWeek.Clear();
			}
		}
		foreach (CWorldTour.STournamentWeek[] TrnOfNextWeek in this.m_TournamentOfNextWeek)
		{
			foreach (CWorldTour.STournamentWeek sTournamentWeek2 in TrnOfNextWeek)
			{
				sTournamentWeek2.Clear();
			}
		}
		int num2;
		int PlayerNum;
		for (num2 = 0; num2 < CWorldTour.m_MaxYear; num2++)
		{
			if (this.m_pTournamentResultDb[num2] != null)
			{
				// Every existing tournament-result buffer is filled with 255.
				CArray.Fill<byte>(this.m_pTournamentResultDb[num2].m_Buffer, 255, -1);
			}
		}
		// The calendar starts at week 52 of the year before StartYear, so the first DoRound moves
		// into the start year.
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
		// Ranking setup runs only for modes ordered at or below e_NG_Manual.
		if (Mode <= CWorldTour.ENgMode.e_NG_Manual)
		{
			this.MakeRanking(CWorldTour.EUpdateDeltaPos.e_SetTo0);
			// Saving is blocked while MakeTour builds the tour.
			this.m_CanSave = false;
			this.MakeTour(-1);
			this.m_CanSave = true;
			bool AnyStartRank = false;
			int HumanNum = 0;
			for (; HumanNum < this.m_NbPlayerHuman; HumanNum++)
			{
				CPlayerBnk humanBnk = this.GetHumanBnk(HumanNum, -1);
				// A StartRank of 30000 means no chosen start. Each earlier human with a better
				// StartRank moves this one up a place. Example: humans at ranks 5 and 10 put the
				// second at position 8.
				if (humanBnk.StartRank != 30000)
				{
					AnyStartRank = true;
					int StartPos = humanBnk.StartRank - 1;
					for (int i = 0; i < HumanNum; i++)
					{
						if (this.GetHumanBnk(i, -1).StartRank < humanBnk.StartRank)
						{
							StartPos--;
						}
					}
					StartPos = Mathf.Clamp(StartPos, 0, this.m_NbPlayerActive - 1);
					for (int j = 0; j < 2; j++)
					{
						PlayerNum = this.m_SortedPlayer[0][StartPos].r2p[0][j][0];
						int totalPoint = (int)this.GetPlayerTour(PlayerNum).Compet[j].Rank[0][0].TotalPoint;
						int StartPoint;
						if (StartPos != 0)
						{
							PlayerNum = this.m_SortedPlayer[0][StartPos - 1].r2p[0][j][0];
							int totalPoint2 = (int)this.GetPlayerTour(PlayerNum).Compet[j].Rank[0][0].TotalPoint;
							// The start points are the rounded average of the players at StartPos
							// and one place above it: 1200 and 1000 give 1100. At position 0 the
							// leader's points are used, raised by 15% only when StartRank is 1.
							StartPoint = (totalPoint2 + totalPoint + 1 >> 1);
						}
						else
						{
							StartPoint = totalPoint;
							if (humanBnk.StartRank == 1)
							{
								StartPoint = (int)((float)StartPoint * 1.15f);
							}
						}
						if (this.m_GameMode == CWorldTour.EGameMode.e_Season)
						{
							float singleDouble = humanBnk.GetSingleDouble((int)(this.m_Global.StartYear + this.m_Global.YearIndex) - 1);
							if (j == 0 && singleDouble > 0f)
							{
								// In Season mode a singles leaning of 0.4 scales singles points by
								// 0.7 * 0.6 = 0.42; doubles are scaled the same way for a negative
								// value.
								StartPoint = (int)((float)StartPoint * (1f - singleDouble * 0.75f) * (1f - singleDouble));
							}
							else if (j == 1 && singleDouble < 0f)
							{
								StartPoint = (int)((float)StartPoint * (1f + singleDouble * 0.75f) * (1f + singleDouble));
							}
						}
						int k = 0;
						// The points are spread over 15 slots, weeks 9, 12, ..., 51, and the last
						// slot takes the remainder: 1100 gives 73 each and 78 last. Positions up
						// to 150 also get a fifth of each share in component 1.
						while (k < 15)
						{
							SCareer sCareer = humanBnk.Career[j][9 + k * 3];
							sCareer.TournamentBnk = 0;
							sCareer.LostRound = 0;
							if (k == 14)
							{
								sCareer.Points[0][0] = (short)(StartPoint - StartPoint / 15 * 14);
							}
							else
							{
								sCareer.Points[0][0] = (short)(StartPoint / 15);
							}
							if (StartPos <= 150)
							{
								sCareer.Points[0][1] = (short)((int)sCareer.Points[0][0] / 5);
							}
							k++;
						}
						SPlayerTour playerTour = this.GetPlayerTour(humanBnk.TourNum);
						CWorldTour.SRank sRank = playerTour.Compet[j].Rank[0][0];
						// The position is set directly so the later ranking and reputation steps
						// see the chosen start place.
						sRank.Pos = (short)StartPos;
					}
				}
			}
			this.GiveRankingPointsForFakeYear(0, true);
			if (AnyStartRank)
			{
				// Re-ranking happens only when some human was given a start rank.
				this.MakeRanking(CWorldTour.EUpdateDeltaPos.e_No);
			}
			for (num2 = 0; num2 < this.m_NbPlayerActive; num2++)
			{
				PlayerNum = this.m_pActivePlayer[num2];
				CAssert.Check(PlayerNum != -1, string.Empty);
				this.FlagPerformance(PlayerNum, true);
				for (int k = 0; k < 2; k++)
				{
					CWorldTour.SCompetition pCompet = this.GetPlayerTour(PlayerNum).Compet[k];
					// Reputation = R[1] / ((Pos + R[2]) * (1 - R[0])) from the rank position,
					// further scaled by R[4] for doubles; the best rank starts at the current
					// position.
					pCompet.Reputation = this.m_Reputation[1] / (((float)pCompet.Rank[0][0].Pos + this.m_Reputation[2]) * (1f - this.m_Reputation[0]));
					pCompet.BestRank = pCompet.Rank[0][0].Pos;
					if (k == 1)
					{
						pCompet.Reputation *= this.m_Reputation[4];
					}
				}
			}
		}
		this.m_Global.StartDifficulty = this.m_Global.Difficulty;
		this.m_Global.DifficultyChangeCounter = 0;
		this.m_Global.WeekMade = false;
		this.m_Global.SaveNum = 0;
		// The round state is replaced before export, so DoRound(true) starts from a fresh state.
		this.m_DoRound = new CWorldTour.SDoRound();
		this.ExportDynamicValue();
		this.ExportToMenu("WorldTour", true, -1);
		this.DoRound(true);
	}

	internal void PrepareHumanMatch(int TrnOfWeek, CWorldTour.SMatch Match, int MatchIndexInRound, int c, bool SwapPlayer, int RealNbSet, int Ground, CWorldTour.EMatchPreview Preview, string Entry, bool Bronze)
	{
		int HumanPlayer = -1;
		// Players[0] is the side shown first; SwapPlayer reverses the match order.
		int[] Players = new int[]
		{
			Match.Player[SwapPlayer ? 1 : 0],
			Match.Player[SwapPlayer ? 0 : 1]
		};
		SPlayerTour playerTour = this.GetPlayerTour(Players[0]);
		SPlayerTour playerTour2 = this.GetPlayerTour(Players[1]);
		CWorldTour.STournamentWeek sTournamentWeek = this.m_TournamentOfWeek[TrnOfWeek][c];
		CWorldTour.STournamentBnk tourBnk = this.GetTourBnk(sTournamentWeek.BnkNum);
		CWorldTour.SCategory sCategory = this.m_Category[(int)tourBnk.Category];
		CToo.m_Ini.SetValue(this.m_pSection, "TieInLastSet", (double)tourBnk.LastSetTieBreak[c][CToo.Index(sTournamentWeek.Qualif)]);
		CToo.m_Ini.SetValue(this.m_pSection, "PlayerCfg", (double)((c == 1) ? 3 : 0));
		CToo.m_Ini.SetValue(this.m_pSection, "Court", (double)(Ground + 1));
		CToo.m_Ini.SetValue(this.m_pSection, "Stadium", (double)Mathf.Max(1, (int)tourBnk.GetStadium(Ground + 1)));
		tourBnk.ExportCustomBackground();
		int num2;
		// AnnLang is 1 when the host country's three-letter code appears in the Country_FRA ini
		// string.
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
			CPlayerBnk playerBnk = this.GetPlayerBnk(Players[0]);
			CPlayerBnk playerBnk2 = this.GetPlayerBnk(Players[1]);
			// Looks for the hosting team among teams of either player's country; a matching team
			// that is not the host is passed over, and the assert requires that a host is found.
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
		int[] SideRank = new int[2];
		CArray.Fill<int>(this.m_PlayerInMenu, -1, -1);
		// Two sections for singles, four for doubles, named _p1 to _p4.
		for (num2 = 0; num2 < 2 + c * 2; num2++)
		{
			string PlayerSection = this.m_pSection + "_p" + (char)(49 + num2);
			int PlayerNum;
			if (c == 1)
			{
				// In doubles, num2 & 1 picks the side and num2 >> 1 picks the team member. A human
				// partner is moved first unless the main player is a human with a lower number, so
				// p1 and p2 take each side's first member.
				int[] TeamPlayer = new int[]
				{
					Players[num2 & 1],
					((num2 & 1) != 0) ? playerTour2.Partner[0] : playerTour.Partner[0]
				};
				if (this.IsHuman(TeamPlayer[1]))
				{
					if (!this.IsHuman(TeamPlayer[0]) || TeamPlayer[0] > TeamPlayer[1])
					{
						CToo.Swap<int>(ref TeamPlayer[0], ref TeamPlayer[1]);
					}
				}
				PlayerNum = TeamPlayer[num2 >> 1];
			}
			else
			{
				PlayerNum = Players[num2];
			}
			SPlayerTour playerTour3 = this.GetPlayerTour(PlayerNum);
			CPlayerBnk playerBnk3 = this.GetPlayerBnk(PlayerNum);
			this.m_PlayerInMenu[num2] = PlayerNum;
			CToo.m_Ini.SetValue(PlayerSection, "TourNum", (double)PlayerNum);	// the court's player is this tour player (CPlayer.Load)
			this.SetDisplayFlag(true, PlayerNum, 0);
			if (this.IsHuman(PlayerNum))
			{
				CCoach.SHumanExtra humanExtra = this.GetHumanExtra(playerTour3);
				humanExtra.EnergyMode = 0;
				if (sTournamentWeek.NbRound == sTournamentWeek.Round && !playerTour3.Compet[c].Qualified)
				{
					humanExtra.MatchTactic = playerBnk3.Style;
				}
				if (c == 0)
				{
					this.GetHeadToHead(PlayerSection, Players[num2 ^ 1], playerTour3.HumanNum, sCategory.Tour, CWorldTour.EH2HMode.e_ForHumanMatch, null);
				}
				else
				{
					CToo.m_Ini.SetValue(PlayerSection, "H2H_NameS", -1.0);
				}
				if (HumanPlayer == -1)
				{
					HumanPlayer = PlayerNum;
				}
			}
			else if (c == 0)
			{
				if (this.m_HumanMatch == CWorldTour.EHumanMatch.e_CPU)
				{
					this.GetHeadToHead(PlayerSection, PlayerNum, Players[num2 ^ 1], sCategory.Tour, CWorldTour.EH2HMode.e_ForCpuMatch, null);
				}
				else
				{
					this.GetHeadToHead(PlayerSection, PlayerNum, this.GetPlayerTour(Players[num2 ^ 1]).HumanNum, sCategory.Tour, CWorldTour.EH2HMode.e_Normal, null);
				}
			}
			else
			{
				CToo.m_Ini.SetValue(PlayerSection, "H2H_NameS", -1.0);
			}
			// Ranks are stored 1-based from the 0-based position.
			playerBnk3.Rank = (short)(playerTour3.Compet[c].Rank[(int)sCategory.Tour][0].Pos + 1);
			CToo.m_Ini.SetValue(PlayerSection, "Seed", (double)playerTour3.Compet[c].Seed);
			CToo.m_Ini.SetValue(PlayerSection, "FormOfDay", (double)GetFormOfDay(playerBnk3, this.m_GoodDayRate, 0f));
			if (num2 >= 2)
			{
				// SideRank becomes the first member's rank, and in doubles the average with the
				// partner: 10 and 30 give 20.
				SideRank[num2 & 1] = (SideRank[num2 & 1] + (int)playerBnk3.Rank) / 2;
			}
			else
			{
				SideRank[num2 & 1] = (int)playerBnk3.Rank;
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
					// SideRank becomes relative to the field, and seeded players are averaged with
					// their seed. The weaker side is then capped at 50 places behind the stronger.
					SideRank[num2] -= ((int)(sTournamentWeek.Rank[0][0] + sTournamentWeek.Rank[0][1]) / 2 + bestPlayer) / 2;
				}
				else
				{
					SideRank[num2] -= (int)(sTournamentWeek.Rank[0][0] + bestPlayer) / 2;
				}
				int PlayerNum = Players[num2];
				int seed = this.GetPlayerTour(PlayerNum).Compet[c].Seed;
				if (seed >= 0)
				{
					SideRank[num2] = (SideRank[num2] + seed) / 2;
				}
				num2++;
			}
			if (SideRank[0] < SideRank[1])
			{
				SideRank[1] = Mathf.Min(SideRank[1], SideRank[0] + 50);
			}
			else
			{
				SideRank[0] = Mathf.Min(SideRank[0], SideRank[1] + 50);
			}
			// The base density falls with the round: round 1 gives 0.4 + 3.6 / 6 = 1.0. Over later
			// rounds it blends from a random term toward 0.4 + 30.6 / max(51, sum + 50). A
			// side-rank sum of 100 gives 0.604.
			this.m_CrowdDensity = 0.4f + 3.6f / (float)(sTournamentWeek.Round + 5);
			this.m_CrowdDensity *= Mathf.Lerp(0.9f + CToo.Random() * 0.1f, 0.4f + 30.6f / (float)Mathf.Max(51, SideRank[0] + SideRank[1] + 50), ((float)sTournamentWeek.Round - 1f) / ((float)sTournamentWeek.NbRound - 1f));
			if (c == 1)
			{
				this.m_CrowdDensity *= 0.7f;
			}
		}
		if (sCategory.TypeNum == CWorldTour.ECatType.e_Davis)
		{
			this.WaitForMenu(CWorldTour.EMenu.e_Menu_BoardDraw, TrnOfWeek, c, HumanPlayer, 1f, 0f, false);
		}
		// Davis Cup first shows the board draw. A preview of NoneOrRealTime waits on the match
		// menu; other previews only set RealTimeMatch.
		if (Preview == CWorldTour.EMatchPreview.e_MP_NoneOrRealTime)
		{
			this.WaitForMenu(CWorldTour.EMenu.e_Menu_ShowMatch, TrnOfWeek, c, HumanPlayer, 0f, 0f, false);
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
				// With 3D human matches, NbSet is written only if none of the up to four players
				// is a human whose soul is e_Human.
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
			// Applies only in GP mode, and the skill is capped at 100.
			pb.Skill[35] = Mathf.Min(100f, pb.Skill[35] + Xp);
		}
	}
}
