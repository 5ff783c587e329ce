/*
 * Takes players out of tournament draws, offers a player another qualifying draw when they cannot
 * enter the one they wanted, grants wildcards, counts a country's players in a draw, and writes a
 * finished draw into the yearly result database. All of these work on the same shared state: the
 * current-week table m_TournamentOfWeek, the next-week table m_TournamentOfNextWeek, each player's
 * per-competition SCompetition, and the m_pNextIn entry markers. Competition index 0 is singles
 * and 1 is doubles. GetWildCard calls RemovePlayerFromTournament to free the slot it fills.
 * EnterFullQualif hands its choices to a menu through the "WT_Intern" ini section and then reads
 * the player's answer back from that same section.
 */
using UnityEngine;

internal partial class CWorldTour
{
	/// <summary>
	/// Passing c = 2 handles singles first and then doubles. With NextWeek set, the player is
	/// searched for in the next-week table, either at TrnInWeekNum or, when that is -1, across all
	/// 45 entries. Otherwise only the current-week entry given by TrnInWeekNum, or by the
	/// competition's own TrnInWeek, is used. If StayInSingle equals the singles tournament's
	/// BnkNum, that singles draw is left untouched.
	/// </summary>
	internal void RemovePlayerFromTournament(int PlayerNum, CWorldTour.ECatType CatType = CWorldTour.ECatType.e_None, int c = 2, int SlotInDraw = -1, bool NextWeek = false, int StayInSingle = -1, int TrnInWeekNum = -1)
	{
		bool bothCompet = false;
		SPlayerTour playerTour = this.GetPlayerTour(PlayerNum);
		// The caller's slot is kept here so the next-week branch can assert that the slot found by
		// search matches it.
		int initialSlot = SlotInDraw;
		if (NextWeek && SlotInDraw != -1)
		{
			// For next week the slot is always found by searching the draw, so the caller's value
			// is only used for the assertion.
			SlotInDraw = -1;
		}
		if (c == 2)
		{
			bothCompet = true;
			c = 0;
		}
		else if (!NextWeek && this.GetPlayerTour(PlayerNum).Compet[c].TrnInWeek == -1 && TrnInWeekNum == -1)
		{
			// Nothing to remove: the player has no current-week entry in this competition and no
			// explicit index was given.
			return;
		}
		CAssert.Check(TrnInWeekNum == -1 || c != 2, string.Empty);
		while (true)
		{
			CWorldTour.SCompetition sCompetition = playerTour.Compet[c];
			// The week index is resolved once per competition, so every pass of the loop below
			// reads the same current-week entry.
			int weekIndex = (TrnInWeekNum == -1) ? sCompetition.TrnInWeek : TrnInWeekNum;
			for (int i = 0; i < 45; i++)
			{
				if (weekIndex != -1 || NextWeek)
				{
					// Only the next-week case with TrnInWeekNum == -1 actually varies with i.
					// Every other case reads one fixed entry and leaves the loop through a break.
					CWorldTour.STournamentWeek sTournamentWeek = NextWeek ? ((TrnInWeekNum == -1) ? this.m_TournamentOfNextWeek[i][c] : this.m_TournamentOfNextWeek[TrnInWeekNum][c]) : this.m_TournamentOfWeek[weekIndex][c];
					if (sTournamentWeek.BnkNum != -1)
					{
						if (SlotInDraw == -1)
						{
							SlotInDraw = this.GetSlotIndex(sTournamentWeek, PlayerNum, true);
						}
						CAssert.Check(SlotInDraw != -1 || NextWeek || c == 1, string.Empty);
						if (SlotInDraw == -1 && !NextWeek && c != 1)
						{
							Debug.LogWarningFormat("k {0} ({1}) Not In !", new object[]
							{
								PlayerNum,
								this.GetPlayerBnk((int)playerTour.TourNum).Country
							});
						}
						if (SlotInDraw == -1)
						{
							if (c == 1)
							{
								// In doubles the pair may be listed under the partner's number, so
								// the partner (next-week partner when NextWeek is set) is searched
								// for next.
								if (playerTour.Partner[NextWeek ? 1 : 0] != -1)
								{
									SlotInDraw = this.GetSlotIndex(sTournamentWeek, (int)playerTour.Partner[NextWeek ? 1 : 0], true);
									CAssert.Check(SlotInDraw != -1 || NextWeek, string.Empty);
								}
							}
							if (SlotInDraw == -1)
							{
								if (NextWeek)
								{
									if (TrnInWeekNum != -1)
									{
										break;
									}
								}
								else if (weekIndex != -1)
								{
									break;
								}
								// Only the next-week scan over all 45 entries gets here, so it
								// moves on to the next entry.
								continue;
							}
						}
						if (!NextWeek)
						{
							if (StayInSingle != sTournamentWeek.BnkNum || c != 0)
							{
								int trnInWeek = sCompetition.TrnInWeek;
								// The competition record is cleared only when it really points at
								// this draw, or when no explicit index was given. The asserts
								// check that the player has not already lost a round there.
								if (TrnInWeekNum == -1 || trnInWeek == -1)
								{
									CAssert.Check(playerTour.TournamentBnk == sTournamentWeek.BnkNum || trnInWeek == -1, string.Empty);
									CAssert.Check(sCompetition.LostRound == -1, string.Empty);
									sCompetition.TrnInWeek = -1;
									sCompetition.Playing = false;
								}
								// In the current week the slot keeps its position and is marked -2
								// for seed and player, and its rank is cleared.
								sTournamentWeek.Seed[SlotInDraw] = -2;
								sTournamentWeek.PutPlayer(SlotInDraw, -2);
								sTournamentWeek.Rank[SlotInDraw][0] = -1;
								if (c == 1)
								{
									if (playerTour.Partner[NextWeek ? 1 : 0] != -1)
									{
										CAssert.Check((sTournamentWeek.Partner[SlotInDraw] == -1 || sTournamentWeek.Partner[SlotInDraw] == playerTour.Partner[NextWeek ? 1 : 0] || sTournamentWeek.Partner[SlotInDraw] == PlayerNum), string.Empty);
										sTournamentWeek.Rank[SlotInDraw][1] = -1;
										sTournamentWeek.Partner[SlotInDraw] = -1;
										SPlayerTour partnerTour = this.GetPlayerTour((int)playerTour.Partner[NextWeek ? 1 : 0]);
										CWorldTour.SCompetition partnerCompet = partnerTour.Compet[c];
										// The partner's own competition record is reset under the
										// same conditions as the player's.
										if (TrnInWeekNum == -1 || trnInWeek == -1)
										{
											CAssert.Check(partnerTour.TournamentBnk == sTournamentWeek.BnkNum || trnInWeek == -1, string.Empty);
											CAssert.Check(partnerCompet.LostRound == -1, string.Empty);
											partnerCompet.TrnInWeek = -1;
											partnerCompet.Playing = false;
										}
										if (this.IsHuman((int)playerTour.Partner[NextWeek ? 1 : 0]) && CatType != CWorldTour.ECatType.e_None)
										{
											// For the current week, the menu receives the player's
											// TrnInWeek. The next-week call below passes its index
											// plus 45, which keeps the two tables apart.
											this.WaitForMenu(CWorldTour.EMenu.e_Menu_PartnerGoToDavis, trnInWeek, c, (int)playerTour.Partner[NextWeek ? 1 : 0], (CatType == CWorldTour.ECatType.e_Davis) ? 0f : 1f, 0f, false);
										}
									}
								}
							}
						}
						else
						{
							CAssert.Check(initialSlot == -1 || initialSlot == SlotInDraw, string.Empty);
							if (sTournamentWeek.BnkNum != StayInSingle || c != 0)
							{
								// In the next week the slot is simply emptied to -1, with no seed
								// or rank changes.
								sTournamentWeek.PutPlayer(SlotInDraw, -1);
							}
							if (this.IsHuman((int)playerTour.Partner[NextWeek ? 1 : 0]) && CatType != CWorldTour.ECatType.e_None)
							{
								this.WaitForMenu(CWorldTour.EMenu.e_Menu_PartnerGoToDavis, ((TrnInWeekNum == -1) ? i : TrnInWeekNum) + 45, c, (int)playerTour.Partner[NextWeek ? 1 : 0], (CatType == CWorldTour.ECatType.e_Davis) ? 0f : 1f, 0f, false);
							}
						}
						// Once one draw has been handled, this competition is done.
						break;
					}
				}
			}
			if (bothCompet && c == 0)
			{
				c = 1;
				// After singles, the doubles pass starts with a fresh slot search.
				SlotInDraw = -1;
			}
			else
			{
				if (TrnInWeekNum == -1 && playerTour.Compet[0].TrnInWeek == -1 && playerTour.Compet[1].TrnInWeek == -1)
				{
					// The tournament reference is dropped only when neither competition still
					// points at a current-week entry.
					playerTour.TournamentBnk = -1;
				}
				break;
			}
		}
	}
	/// <summary>
	/// Returns EEnter flags in which bit 1&lt;&lt;i is read as "another qualifying draw in
	/// competition i". These flags are first the offer and afterwards the answer read back from the
	/// ini. With SelectEndofWeekQualif set, the offer is always OtherAll and the late-week
	/// conditions below apply. With CpuWithHumanPartner set, eligibility and bookkeeping use the
	/// partner's record.
	/// </summary>
	internal CWorldTour.EEnter EnterFullQualif(int PlayerNum, int c, int TrnInWeek, bool CpuWithHumanPartner, bool SelectEndofWeekQualif = false)
	{
		CWorldTour.EEnter eEnter = CWorldTour.EEnter.e_Enter_No;
		SPlayerTour playerTour = this.GetPlayerTour(PlayerNum);
		CAssert.Check(playerTour.Partner[0] != -1 || !CpuWithHumanPartner, string.Empty);
		if (CpuWithHumanPartner && playerTour.Partner[0] == -1)
		{
			return CWorldTour.EEnter.e_Enter_No;
		}
		SPlayerTour humanTour = CpuWithHumanPartner ? this.GetPlayerTour((int)playerTour.Partner[0]) : playerTour;
		CCoach.SHumanExtra humanExtra = this.GetHumanExtra(humanTour);
		if (!SelectEndofWeekQualif)
		{
			CWorldTour.STournamentWeek sTournamentWeek = this.m_TournamentOfWeek[TrnInWeek][c];
			CWorldTour.STournamentBnk tourBnk = this.GetTourBnk(sTournamentWeek.BnkNum);
			CWorldTour.SCategory sCategory = this.m_Category[(int)tourBnk.Category];
			if (sCategory.HumanCanAlwaysPlayQualif)
			{
				// Categories where a human can always play qualifying skip the search if the
				// forced entry succeeds or is cancelled.
				eEnter = this.ForcePlayerIntoQueue(PlayerNum, humanExtra.DoQualif, c, 0, TrnInWeek);
			}
			if (eEnter == CWorldTour.EEnter.e_Enter_Yes || eEnter == CWorldTour.EEnter.e_Enter_Cancelled)
			{
				return eEnter;
			}
			// In doubles, when neither partner has a next-week entry, singles is offered as well
			// if the human has a singles tournament planned that week.
			if (c == 1 && this.m_pNextIn[0][PlayerNum] == -1 && playerTour.Partner[0] != -1 && this.m_pNextIn[0][(int)playerTour.Partner[0]] == -1)
			{
				if (this.TournamentPlanned(humanTour, (int)tourBnk.Week, 0) != -1)
				{
					eEnter = CWorldTour.EEnter.e_Enter_OtherAll;
				}
				else
				{
					eEnter = CWorldTour.EEnter.e_Enter_OtherDouble;
				}
			}
			else if (c == 0 && this.TournamentPlanned(humanTour, (int)tourBnk.Week, 1) == -1)
			{
				eEnter = CWorldTour.EEnter.e_Enter_OtherSingle;
			}
		}
		else
		{
			eEnter = CWorldTour.EEnter.e_Enter_OtherAll;
		}
		int nbOtherQualif = 0;
		// These shared buffers hold the per-competition "any draw available" flags and the list of
		// draws offered. They are reset before every search.
		CArray.Clear<bool>(CWorldTour.m_OtherQualifCompet);
		CArray.Fill<int>(this.m_OtherQualif, -1, -1);
		for (int i = 0; i < 2; i++)
		{
			if ((eEnter & (CWorldTour.EEnter)(1 << i)) != CWorldTour.EEnter.e_Enter_No)
			{
				if (i != 1 || playerTour.Partner[0] != -1)
				{
					if (i == 1 && playerTour.Partner[0] != -1 && SelectEndofWeekQualif)
					{
						CAssert.Check(humanTour.Partner[0] != -1, string.Empty);
						if (this.StillPlayingThisWeek(this.GetPlayerTour((int)humanTour.Partner[0]), false))
						{
							continue;
						}
					}
					for (int j = 0; j < 2; j++)
					{
						// Rank indices are kept per tour. For a doubles pair the smaller index of
						// the two is used.
						CWorldTour.m_QualifRank[j] = (int)humanTour.Compet[i].Rank[j][0].Index;
						if (i == 1 && playerTour.Partner[0] != -1)
						{
							CWorldTour.m_QualifRank[j] = Mathf.Min(CWorldTour.m_QualifRank[j], (int)this.GetPlayerTour((int)playerTour.Partner[0]).Compet[i].Rank[j][0].Index);
						}
					}
					for (int k = 0; k < 45; k++)
					{
						CArray.Clear<bool>(CWorldTour.m_Available);
						CWorldTour.STournamentWeek qualifWeek = this.m_TournamentOfWeek[k][i];
						if (qualifWeek.BnkNum != -1 && qualifWeek.Qualif)
						{
							CWorldTour.STournamentBnk qualifBnk = this.GetTourBnk(qualifWeek.BnkNum);
							CWorldTour.SCategory qualifCategory = this.m_Category[(int)qualifBnk.Category];
							if (qualifCategory.TypeNum != CWorldTour.ECatType.e_Davis)
							{
								if (i == 0)
								{
									// Starting the singles pass clears the doubles flag. The
									// doubles pass can then copy singles availability, set earlier
									// in this same loop, into m_Available[0].
									qualifBnk.AvailableQualif[1] = false;
								}
								bool directPossible = false;
								int mainDrawIndex = (int)qualifBnk.TrnOfweek[i][0];
								CWorldTour.STournamentWeek mainDrawWeek = this.m_TournamentOfNextWeek[mainDrawIndex][i];
								CAssert.Check(mainDrawWeek.BnkNum == qualifWeek.BnkNum, string.Empty);
								CAssert.Check(!mainDrawWeek.Qualif, string.Empty);
								if (SelectEndofWeekQualif)
								{
									if (mainDrawWeek.LastDirectAcceptance == -1)
									{
										directPossible = false;
									}
									else
									{
										// The player can still get in directly only when their
										// rank index is below that of the last player accepted
										// directly.
										int lastDirectRank = (int)this.GetPlayerTour((int)mainDrawWeek.LastDirectAcceptance).Compet[i].Rank[(int)qualifCategory.Tour][0].Index;
										if (CWorldTour.m_QualifRank[(int)qualifCategory.Tour] < lastDirectRank)
										{
											directPossible = true;
										}
									}
								}
								else
								{
									int directDraw = (int)qualifBnk.DirectDraw[i];
									// Outside the end-of-week case, direct entry is also possible
									// while the main draw has fewer entrants than DirectDraw.
									directPossible = (this.m_NbPlayerIn[i][1][mainDrawIndex] < directDraw);
									if (!directPossible && mainDrawWeek.LastDirectAcceptance != -1)
									{
										int lastDirectRank = (int)this.GetPlayerTour((int)mainDrawWeek.LastDirectAcceptance).Compet[i].Rank[(int)qualifCategory.Tour][0].Index;
										if (CWorldTour.m_QualifRank[(int)qualifCategory.Tour] < lastDirectRank)
										{
											directPossible = true;
										}
									}
								}
								bool qualifFull = false;
								if (SelectEndofWeekQualif)
								{
									if (!directPossible)
									{
										// Late in the week, a qualifying draw counts as full only
										// if its rounds fit into 7 minus the current DayOfWeek and
										// NbRound equals Round.
										if (qualifCategory.Qualif[i].NbRound <= 7 - (int)this.m_Global.DayOfWeek)
										{
											if (qualifWeek.NbRound == (int)qualifWeek.Round)
											{
												qualifFull = true;
											}
										}
									}
								}
								else if (!directPossible)
								{
									qualifFull = (this.m_NbPlayerIn[i][0][k] >= qualifWeek.Draw);
								}
								if (qualifFull && !qualifCategory.HumanCanAlwaysPlayQualif)
								{
									// A full draw can still be offered if, scanning from the last
									// slot, a non-human slot is empty or holds a worse-ranked
									// player. Slots seeded -4, which GetWildCard writes, are
									// skipped.
									for (int slot = qualifWeek.Draw - 1; slot >= 0; slot--)
									{
										int player = qualifWeek.GetPlayer(slot);
										if (!this.IsHuman(player))
										{
											if (player < 0 || ((int)this.GetPlayerTour(player).Compet[i].Rank[(int)qualifCategory.Tour][0].Index > CWorldTour.m_QualifRank[(int)qualifCategory.Tour] && qualifWeek.Seed[slot] != -4))
											{
												CWorldTour.m_Available[i] = true;
												break;
											}
										}
									}
								}
								else if (!directPossible)
								{
									if (!SelectEndofWeekQualif || (qualifCategory.HumanCanAlwaysPlayQualif && qualifWeek.NbRound == (int)qualifWeek.Round && qualifCategory.Qualif[i].NbRound <= 7 - (int)this.m_Global.DayOfWeek))
									{
										CWorldTour.m_Available[i] = true;
									}
								}
								qualifBnk.AvailableQualif[i] = CWorldTour.m_Available[i];
								if (CWorldTour.m_Available[i])
								{
									if (i == 1 && (eEnter & CWorldTour.EEnter.e_Enter_OtherSingle) != CWorldTour.EEnter.e_Enter_No && qualifBnk.TrnOfweek[0][1] != -1)
									{
										CWorldTour.STournamentWeek singleQualifWeek = this.m_TournamentOfWeek[(int)qualifBnk.TrnOfweek[0][1]][0];
										CAssert.Check(singleQualifWeek.Qualif, string.Empty);
										CWorldTour.m_Available[0] = qualifBnk.AvailableQualif[0];
									}
									for (int m = 0; m < 2; m++)
									{
										CWorldTour.m_OtherQualifCompet[m] |= CWorldTour.m_Available[m];
									}
									// Each tournament is listed once. When singles and doubles are
									// both available, the singles pass has already added it.
									// Entries are encoded as k + i*45, so doubles entry 3 becomes
									// 48.
									if (!CWorldTour.m_Available[i ^ 1])
									{
										this.m_OtherQualif[nbOtherQualif] = k + i * 45;
										nbOtherQualif++;
									}
								}
							}
						}
					}
				}
			}
		}
		for (int n = 0; n < 2; n++)
		{
			if (!CWorldTour.m_OtherQualifCompet[n])
			{
				// An offered competition with no available draw at all is removed from the flags.
				eEnter &= ~(CWorldTour.EEnter)(1 << n);
			}
		}
		CToo.m_Ini.SetValue("WT_Intern", "NbOtherQualif", (double)nbOtherQualif);
		CToo.m_Ini.SetValue("WT_Intern", "NoPartner", playerTour.Partner[0] == -1);
		// Cleared before the menu, so the read below only sees a value written by this menu.
		CToo.m_Ini.SetValue("WT_Intern", "EnterOtherQualif", 0UL);
		if (SelectEndofWeekQualif)
		{
			if (nbOtherQualif != 0)
			{
				this.WaitForMenu(CWorldTour.EMenu.e_Menu_SelectEowQualif, TrnInWeek, c, PlayerNum, (int)eEnter, 0f, false);
			}
		}
		else
		{
			this.WaitForMenu(CWorldTour.EMenu.e_Menu_CantEnterQualif, TrnInWeek, c, PlayerNum, (int)eEnter, 0f, false);
		}
		eEnter = (CWorldTour.EEnter)CToo.m_Ini.GetInt("WT_Intern", "EnterOtherQualif", -1, true);
		if (eEnter != CWorldTour.EEnter.e_Enter_No)
		{
			int bnkNum = CToo.m_Ini.GetInt("WT_Intern", "BnkNum", 0, true);
			// The unsigned cast also rejects negative numbers. For example, -1 becomes 4294967295,
			// which is never below m_MaxTournament.
			if ((long)((ulong)((uint)bnkNum)) < (long)this.m_MaxTournament)
			{
				CWorldTour.STournamentBnk chosenBnk = this.GetTourBnk(bnkNum);
				if (SelectEndofWeekQualif)
				{
					if ((eEnter & CWorldTour.EEnter.e_Enter_OtherSingle) != CWorldTour.EEnter.e_Enter_No)
					{
						// The singles qualif index goes in EndOfWeekQualif. A doubles qualif
						// chosen alongside it goes in EndOfWeekQualifDouble.
						humanExtra.EndOfWeekQualif = chosenBnk.TrnOfweek[0][1];
						humanExtra.EndOfWeekQualifCompet = 0;
						this.InsertPlayerInTournament((int)humanTour.TourNum, bnkNum, false, false, 0, false, true);
						if ((eEnter & CWorldTour.EEnter.e_Enter_OtherDouble) != CWorldTour.EEnter.e_Enter_No)
						{
							humanExtra.EndOfWeekQualifDouble = chosenBnk.TrnOfweek[1][1];
						}
					}
					else if ((eEnter & CWorldTour.EEnter.e_Enter_OtherDouble) != CWorldTour.EEnter.e_Enter_No)
					{
						humanExtra.EndOfWeekQualif = chosenBnk.TrnOfweek[1][1];
						humanExtra.EndOfWeekQualifCompet = 1;
					}
					if ((eEnter & CWorldTour.EEnter.e_Enter_OtherDouble) != CWorldTour.EEnter.e_Enter_No)
					{
						this.InsertPlayerInTournament((int)humanTour.TourNum, bnkNum, false, false, 1, false, true);
						SPlayerTour partnerTour = this.GetPlayerTour((int)humanTour.Partner[0]);
						if (partnerTour.TournamentBnk == -1)
						{
							// A partner not yet tied to any tournament is pointed at the chosen
							// doubles qualif.
							partnerTour.Compet[1].TrnInWeek = (sbyte)chosenBnk.TrnOfweek[1][1];
							partnerTour.TournamentBnk = (short)bnkNum;
						}
					}
				}
				else
				{
					if ((eEnter & CWorldTour.EEnter.e_Enter_OtherSingle) != CWorldTour.EEnter.e_Enter_No && chosenBnk.TrnOfweek[0][1] != -1)
					{
						if (c == 1)
						{
							// From a doubles request, the human is inserted into singles
							// qualifying. From a singles request, the player is queued instead.
							this.InsertPlayerInTournament((int)humanTour.TourNum, bnkNum, false, false, 0, false, false);
						}
						else
						{
							this.ForcePlayerIntoQueue(PlayerNum, EDoQualies.e_Yes, 0, 0, (int)chosenBnk.TrnOfweek[0][1]);
						}
						this.EnteredQualif(humanTour, 0, (int)chosenBnk.TrnOfweek[0][1]);
					}
					if ((eEnter & CWorldTour.EEnter.e_Enter_OtherDouble) != CWorldTour.EEnter.e_Enter_No)
					{
						if (c == 0)
						{
							// From singles, the doubles entry is only written into the human's
							// planning for that tournament's week.
							humanExtra.Planning[(int)chosenBnk.Week].Double = true;
							humanExtra.Planning[(int)chosenBnk.Week].Tournament = (short)bnkNum;
						}
						else if (chosenBnk.TrnOfweek[0][1] != -1)
						{
							this.ForcePlayerIntoQueue(PlayerNum, EDoQualies.e_Yes, 1, 0, (int)chosenBnk.TrnOfweek[1][1]);
						}
					}
				}
			}
		}
		return eEnter;
	}
	/// <summary>
	/// The first qualif recorded goes into EndOfWeekQualif with its competition. A second one must
	/// be doubles and goes into EndOfWeekQualifDouble. A doubles partner is marked as entering the
	/// qualifying draw, and a human partner's record is filled in the same way.
	/// </summary>
	internal void EnteredQualif(SPlayerTour p, int c, int TrnInWeek)
	{
		CCoach.SHumanExtra humanExtra = this.GetHumanExtra(p);
		if (humanExtra.EndOfWeekQualif == -1)
		{
			humanExtra.EndOfWeekQualif = (short)TrnInWeek;
			humanExtra.EndOfWeekQualifCompet = (byte)c;
		}
		else
		{
			CAssert.Check(c == 1, string.Empty);
			humanExtra.EndOfWeekQualifDouble = (short)TrnInWeek;
		}
		if (c == 1 && p.Partner[0] != -1)
		{
			// Qualifying entries in m_pNextIn are stored as BnkNum plus m_MaxTournament, which
			// sets them apart from main-draw entries stored as BnkNum alone.
			this.m_pNextIn[1][(int)p.Partner[0]] = this.m_TournamentOfWeek[TrnInWeek][c].BnkNum + this.m_MaxTournament;
			if (this.IsHuman((int)p.Partner[0]))
			{
				CCoach.SHumanExtra partnerExtra = this.GetHumanExtra(this.GetPlayerTour((int)p.Partner[0]));
				if (partnerExtra.EndOfWeekQualif == -1)
				{
					partnerExtra.EndOfWeekQualif = (short)TrnInWeek;
					partnerExtra.EndOfWeekQualifCompet = (byte)c;
					return;
				}
				partnerExtra.EndOfWeekQualifDouble = (short)TrnInWeek;
			}
		}
	}
	/// <summary>
	/// Gives pb a wildcard by displacing a foreign CPU player near the end of the draw. Returns
	/// false for Olympics, Davis and Masters categories, for doubles, when NbWildcard has reached
	/// the category limit, or when pb's country is not the tournament's. NbWildcard is incremented
	/// on success.
	/// </summary>
	internal bool GetWildCard(CPlayerBnk pb, CWorldTour.STournamentWeek WeekTrn, ref int NbWildcard, int c, int TrnOfWeek, bool Qualif = false)
	{
		CWorldTour.STournamentBnk tourBnk = this.GetTourBnk(WeekTrn.BnkNum);
		CWorldTour.SCategory sCategory = this.m_Category[(int)tourBnk.Category];
		if (sCategory.TypeNum == CWorldTour.ECatType.e_Olympics || sCategory.TypeNum == CWorldTour.ECatType.e_Davis || sCategory.TypeNum == CWorldTour.ECatType.e_Masters)
		{
			return false;
		}
		SPlayerTour playerTour = this.GetPlayerTour(pb.TourNum);
		bool forceMenu = false;
		int anyCountry = -1;
		int partner = (int)playerTour.Partner[Qualif ? 0 : 1];
		if (c == 1)
		{
			return false;
		}
		if (NbWildcard >= (int)sCategory.NbWildcard || (tourBnk.Country != pb.Country && tourBnk.Country != anyCountry))
		{
			return false;
		}
		int nbPlayerIn = this.m_NbPlayerIn[c][Qualif ? 0 : 1][TrnOfWeek];
		CAssert.Check(nbPlayerIn >= sCategory.NbWildcard * 2 + 1, string.Empty);
		// Only the last NbWildcard*2+1 filled slots are candidates. For example, with NbWildcard 2
		// and 20 players in, slots 19 down to 15 are checked.
		int nbCandidate = Mathf.Min(nbPlayerIn, (int)(sCategory.NbWildcard * 2 + 1));
		int i;
		int slot = -1;
		int player = -1;
		for (i = 0; i < nbCandidate; i++)
		{
			slot = nbPlayerIn - i - 1;
			player = WeekTrn.GetPlayer(slot);
			if (player >= 0 && this.GetPlayerBnk(player).Country != tourBnk.Country && !this.IsHuman(player) && player != (int)WeekTrn.LastDirectAcceptance)
			{
				break;
			}
		}
		if (i == nbCandidate)
		{
			return false;
		}
		// A main-draw wildcard targets the next-week table, which is why NextWeek is !Qualif.
		this.RemovePlayerFromTournament(player, CWorldTour.ECatType.e_None, c, -1, !Qualif, -1, -1);
		this.GetPlayerTour(player).Compet[c].Wildcard = false;
		playerTour.Compet[c].Wildcard = true;
		NbWildcard++;
		if (Qualif)
		{
			WeekTrn.PutPlayer(slot, (int)pb.TourNum);
			this.m_pNextIn[c][(int)pb.TourNum] = WeekTrn.BnkNum + this.m_MaxTournament;
			if (c == 1 && partner != -1)
			{
				this.m_pNextIn[c][partner] = WeekTrn.BnkNum + this.m_MaxTournament;
			}
		}
		else
		{
			this.PutPlayerDirect(WeekTrn, slot, (int)pb.TourNum, c);
			this.m_pNextIn[c][(int)pb.TourNum] = WeekTrn.BnkNum;
			if (c == 1 && partner != -1)
			{
				this.m_pNextIn[c][partner] = WeekTrn.BnkNum;
			}
		}
		// The -4 seed marks a wildcard slot. EnterFullQualif does not count such slots as free.
		WeekTrn.Seed[slot] = -4;
		this.m_pNextIn[c][player] = -1;
		if (c == 1)
		{
			SPlayerTour removedTour = this.GetPlayerTour(player);
			if (removedTour.Partner[Qualif ? 0 : 1] != -1)
			{
				this.m_pNextIn[c][(int)removedTour.Partner[Qualif ? 0 : 1]] = -1;
			}
			WeekTrn.Partner[slot] = (short)partner;
		}
		if (playerTour.Human || forceMenu)
		{
			if (!WeekTrn.Qualif)
			{
				// A main-draw index is shifted by 45 so the menu can tell it apart from a
				// qualifying index.
				TrnOfWeek += 45;
			}
			this.WaitForMenu(CWorldTour.EMenu.e_Menu_GotWildcard, TrnOfWeek, c, (int)pb.TourNum, 1f, 0f, false);
		}
		return true;
	}
	/// <summary>
	/// Counts players of Country across all match slots of NextTrn. When NextTrn.PrevWeek is 0, it
	/// also counts those in m_TournamentOfWeek[0][c].
	/// </summary>
	internal int GetNbPlayerOfCountryInDraw(CWorldTour.STournamentWeek NextTrn, int Country, int c)
	{
		int count = 0;
		for (int i = 0; i < 2; i++)
		{
			CWorldTour.STournamentWeek sTournamentWeek = (i != 0) ? this.m_TournamentOfWeek[(int)NextTrn.PrevWeek][c] : NextTrn;
			for (int j = 0; j < sTournamentWeek.NbMatch * 2; j++)
			{
				// Slot j maps to match j>>1, side j&1. For example, slot 5 is match 2, side 1.
				int player = sTournamentWeek.Match[j >> 1].Player[j & 1];
				if (player >= 0)
				{
					if (this.GetPlayerBnk(player).Country == Country)
					{
						count++;
					}
				}
			}
			if (NextTrn.PrevWeek == 0)
			{
				continue;
			}
			break;
		}
		return count;
	}
	internal bool IsIndoor(int Stadium)
	{
		// The section name pads the stadium number to two digits, so 7 reads "Stadium07". A
		// missing key reads as not indoor.
		return CToo.m_Ini.GetBool("Stadium" + Stadium.ToString("D2"), "Indoor", false);
	}
	/// <summary>
	/// Writes the draw's players, seeds, partners, winners, matches and category-specific data at
	/// the offsets given by the bank's database header for this competition and draw type.
	/// </summary>
	internal void SaveTournamentToDb(CWorldTour.STournamentWeek Trn, int c)
	{
		CWorldTour.STournamentBnk tourBnk = this.GetTourBnk(Trn.BnkNum);
		CWorldTour.SCategory sCategory = this.m_Category[(int)tourBnk.Category];
		int yearIndex = this.m_Global.YearIndex;
		// A week-1 qualifying draw saved while Week is not 0 is written into the next year's slot.
		if (tourBnk.Week == 1 && Trn.Qualif && this.m_Global.Week != 0)
		{
			yearIndex++;
		}
		CWorldTour.STournamentDbHeader sTournamentDbHeader = tourBnk.DbHeader[c][Trn.Qualif ? 1 : 0];
		CAssert.Check(sTournamentDbHeader.Offset[yearIndex] != -1, string.Empty);
		CAssert.Check(this.m_pTournamentResultDb[yearIndex] != null, string.Empty);
		int currentYear = this.m_Global.GetCurrentYear();
		if (this.m_pTournamentResultDb[yearIndex] == null && yearIndex == currentYear - (int)this.m_Global.StartYear)
		{
			// Offsets for the current year are computed on demand if that year's buffer is
			// missing.
			this.CalculateDbOffset(currentYear, (int)this.m_Global.StartYear, 1, this.m_TourBnkCrc[this.m_Wind], true, -1);
		}
		CByteBuffer cByteBuffer = this.m_pTournamentResultDb[yearIndex];
		CByteBuffer.SetBaseOffset(sTournamentDbHeader.Offset[yearIndex]);
		if (sTournamentDbHeader.OffsetLastDirectAcceptance != -1)
		{
			cByteBuffer.SetShort((int)Trn.LastDirectAcceptance, (int)sTournamentDbHeader.OffsetLastDirectAcceptance, false);
			CAssert.Check(!Trn.Qualif || Trn.LastDirectAcceptance == -1, string.Empty);
		}
		else
		{
			// Without a stored slot for it, the last direct acceptance is reset on the draw
			// itself.
			Trn.LastDirectAcceptance = -1;
		}
		CAssert.Check((int)sTournamentDbHeader.NbRound == (int)Trn.NbRound, string.Empty);
		CAssert.Check(sTournamentDbHeader.NbPlayer == Trn.RoundToMatch[1] * 2, string.Empty);
		for (int i = 0; i < (int)sTournamentDbHeader.NbPlayer; i++)
		{
			cByteBuffer.SetShort((int)Trn.Match[i >> 1].Player[i & 1], (int)sTournamentDbHeader.OffsetPlayer, i);
			cByteBuffer.SetByte((int)Trn.Seed[i], (int)sTournamentDbHeader.OffsetSeed, i);
			if (c == 1)
			{
				cByteBuffer.SetShort((int)Trn.Partner[i], (int)sTournamentDbHeader.OffsetPartner, i);
			}
		}
		if (sCategory.TypeNum == CWorldTour.ECatType.e_Davis)
		{
			CAssert.Check(Trn.LastDirectAcceptance == -1, string.Empty);
			int nbEntry = 64;
			int j;
			int entry;
			if (this.m_BankVersion[this.m_Wind] <= 1)
			{
				for (j = 0; j < nbEntry; j++)
				{
					// Older banks pack ground into the low byte and stadium into the high byte.
					// For example, ground 3 and stadium 12 give 3 | 12<<8 = 3075.
					short value = (short)((int)Trn.Ground[j] & 255 | (int)Trn.Stadium[j] << 8);
					cByteBuffer.SetShort((int)value, (int)sTournamentDbHeader.OffsetGround, j);
				}
			}
			else
			{
				// Newer banks use three shorts per entry: ground, stadium and a -1.
				nbEntry *= 3;
				j = (entry = 0);
				while (j < nbEntry)
				{
					cByteBuffer.SetShort((int)Trn.Ground[entry], (int)sTournamentDbHeader.OffsetGround, j);
					cByteBuffer.SetShort((int)Trn.Stadium[entry], (int)sTournamentDbHeader.OffsetGround, j + 1);
					cByteBuffer.SetShort(-1, (int)sTournamentDbHeader.OffsetGround, j + 2);
					j += 3;
					entry++;
				}
			}
		}
		int k;
		if (sCategory.TypeNum == CWorldTour.ECatType.e_Masters)
		{
			int masterIndex = 0;
			// Players of rounds 1 to NbRound-1 are stored one after another. The assert checks
			// that their count equals NbMatch*2 minus the first-round NbPlayer.
			for (int i = 1; i < (int)Trn.NbRound; i++)
			{
				int nbMatchInRound = Trn.RoundToMatch[i + 1] - Trn.RoundToMatch[i];
				k = 0;
				while (k < nbMatchInRound * 2)
				{
					cByteBuffer.SetShort((int)Trn.Match[Trn.RoundToMatch[i] + (k >> 1)].Player[k & 1], (int)sTournamentDbHeader.OffsetPlayerMaster, masterIndex);
					k++;
					masterIndex++;
				}
			}
			CAssert.Check(masterIndex == (int)sTournamentDbHeader.NbMatch * 2 - (int)sTournamentDbHeader.NbPlayer, string.Empty);
			CByteBuffer.SetStreamingOffset((int)sTournamentDbHeader.OffsetMasterResult);
			for (k = 0; k < (int)sTournamentDbHeader.NbPlayer; k++)
			{
				tourBnk.MasterResult[c][k].SaveToDb(cByteBuffer);
			}
		}
		k = 0;
		while (k < (int)sTournamentDbHeader.NbWinner)
		{
			// Winners are the players in the matches after the last round's start index,
			// RoundToMatch[NbRound].
			short winner = Trn.Match[(int)Trn.RoundToMatch[(int)Trn.NbRound] + (k >> 1)].Player[k & 1];
			cByteBuffer.SetShort((int)winner, (int)sTournamentDbHeader.OffsetWinner, k);
			CAssert.Check(winner >= 0, string.Empty);
			k++;
		}
		CByteBuffer.SetStreamingOffset((int)sTournamentDbHeader.OffsetMatchDb);
		k = 0;
		while (k < (int)sTournamentDbHeader.NbMatch)
		{
			// The last match is saved with NbSet[1], and every other match with NbSet[0].
			Trn.Match[k].SaveToDb(cByteBuffer, (int)sTournamentDbHeader.NbSet[(k == (int)sTournamentDbHeader.NbMatch - 1) ? 1 : 0]);
			k++;
		}
		k = 0;
		while (k < (int)sTournamentDbHeader.NbRound + 1)
		{
			CAssert.Check(sTournamentDbHeader.RoundToMatch[k] == Trn.RoundToMatch[k], string.Empty);
			k++;
		}
	}
}
