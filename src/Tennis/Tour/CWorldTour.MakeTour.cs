/*
 * Advances the tour by one week for both competitions (index 0, and index 1, which carries
 * partners). Next week's tournaments move into the current-week slots, qualifiers are carried into
 * main draws, and players who can no longer play are dropped. The following week's tournaments and
 * two-weeks-ahead qualifying rounds are then loaded. Players are entered for next week: humans by
 * their plans, computer players by rank order and a presence probability. Gaps are filled from the
 * bottom of the rankings. m_pNextIn, m_NbPlayerIn and m_Wildcard are rebuilt here, and competition
 * 0 runs before 1 so doubles entries can see singles ones.
 */
using UnityEngine;

internal partial class CWorldTour
{
	/// <summary>
	/// Returns true on its only return path, after setting m_Global.WeekMade. The current-week
	/// tables must be built from next week's tables before GetTournamentForWeek overwrites them.
	/// The steps below therefore run in a fixed order inside the per-competition loop.
	/// </summary>
	internal bool MakeTour(int Week)
	{
		const bool _true = true;
		int i, j, k, l, n;
		// Week numbers wrap after 52. For Week 51 this gives 52 and then 1; for Week 52 it gives 1
		// and 2.
		int nWeekM1 = Week == 52 ? 1 : Week + 1;
		int nWeekM2 = nWeekM1 == 52 ? 1 : nWeekM1 + 1;
		
		ETypeRank eTypeRank = ETypeRank.e_None;
		ETour eTour = ETour.e_Tour_All;
		// Settings that only decide which newly built draws are passed to ViewCpuMatch further
		// down. An out-of-range rank type falls back to e_None, and the tour value is clamped to
		// the -1..1 range.
		bool bViewQualif = CToo.m_Ini.GetBool("CpuMatch", "ViewQualif");
		int nViewCompet = CToo.m_Ini.GetInt("CpuMatch", "ViewCompet", 2);
		if (CToo.m_Ini.GetBool("CpuMatch", "View"))
		{
			eTypeRank = (ETypeRank)CToo.m_Ini.GetInt("CpuMatch", "ViewTypeRank");
			if (eTypeRank >= ETypeRank.e_Count)
			{
				eTypeRank = ETypeRank.e_None;
			}
			eTour = (ETour)Mathf.Clamp(CToo.m_Ini.GetInt("CpuMatch", "ViewTour"), -1, 1);
		}

		// Initialisation
		CArray.Fill(m_pNextIn[0], -1);
		CArray.Fill(m_pNextIn[1], -1);
		CArray.Fill3d(m_NbPlayerIn, -1);
		CArray.Clear(m_Wildcard);

		// Uses the global week, not the Week argument: it is true only for weeks 50 and 51. It
		// later keeps players flagged LastYear out of new entries.
		m_Global.RetiringTime = (m_Global.Week < 52 && m_Global.Week >= 50);
	   	for (i = 0; i < m_NbPlayerActive; i++)
		{
			int PlayerNum = m_pActivePlayer[i];
			CAssert.Check(PlayerNum != -1);
			SPlayerTour Tp = GetPlayerTour(PlayerNum);
		
			// Outside the second week of a doubles event, the planned partner (slot 1) becomes the
			// active partner (slot 0). A partner who is no longer active clears both slots, so no
			// pair keeps pointing at a retired player.
			if (!On2ndWeekOfDoublesTournament(Tp))
			{
				Tp.Partner[0] = Tp.Partner[1];
				k = Tp.Partner[0];
				Tp.Compet[0].DisplayFlag = Tp.Compet[0].DisplayFlag = false;
				CAssert.Check(k == -1 || (GetPlayerTour(k).Partner[1] == PlayerNum && GetPlayerTour(k).Active));
				if (k != -1 && !GetPlayerTour(k).Active)
				{
					Tp.Partner[0] = Tp.Partner[1] = -1;
				}
			}

			// Players with training hours left who are not playing this week have those hours
			// spent as rest before new hours are given at the end.
			if (Tp.NbTrainingHour != 0)
			{
				if (!StillPlayingThisWeek(Tp, false))
				{
					TrainBody(PlayerNum, ETraining.e_TP_Rest, Tp.NbTrainingHour);
				}
			}

			if (Tp.Human)
			{
				CCoach.SHumanExtra HumanExtra = GetHumanExtra(Tp);
				HumanExtra.PartnerChanged = false;
				HumanExtra.CantEnterBecauseOfInjury = false;

				// A human with no tournament in a competition cannot keep a qualified flag from an
				// earlier week, so the flag is forced off.
				for (j = 0; j < 2; j++)
				{
					if (Tp.Compet[j].TrnInWeek == -1)
					{
						CAssert.Check(!Tp.Compet[j].Qualified);
						Tp.Compet[j].Qualified = false;
					}
				}
			}
			else if (Tp.TournamentBnk == -1)
			{
				// Moves PlayingSurface one step in the direction of PlayingSurfaceAlt's sign, then
				// clamps it. For example, 41 with a positive alt becomes 42 and is clamped back to
				// 41; the alt is consumed either way.
				if (Tp.PlayingSurface != -1 && Tp.PlayingSurfaceAlt != 0.0f)
				{
					Tp.PlayingSurface += (sbyte)(Tp.PlayingSurfaceAlt < 0.0f ? -1 : 1);
					Tp.PlayingSurface = (sbyte)Mathf.Clamp(Tp.PlayingSurface, 37, 41);
					Tp.PlayingSurfaceAlt = 0.0f;
				}
			}
		}

		// Round counts down from NbRound to 0, so a slot at round 0 has finished. Finished main
		// draws and Davis ties free their slot. Finished qualifying draws stay, because their
		// winners are read when the matching main draw is moved in below.
		for (j = 0; j < 2; j++)
		{
			for (i = 0; i < es_MaxTournamentPerWeek; i++)
			{
				STournamentWeek pWeek = m_TournamentOfWeek[i][j];
				if (pWeek.BnkNum != -1)
				{
					STournamentBnk pTrnBnk = GetTourBnk(pWeek.BnkNum);
					SCategory pCategory = m_Category[(sbyte)pTrnBnk.Category];
					if (pWeek.Round == 0)
					{
						if (!pWeek.Qualif || pCategory.TypeNum == ECatType.e_Davis)
						{
							pWeek.BnkNum = -1;
						}
					}
				}
			}

			// Each next-week tournament is copied into a current-week slot. The main draw's slot
			// count, match data, round setup and seeds come from next week's entry, and the
			// qualifiers come from the linked qualifying slot.
			for (n = 0; n < es_MaxTournamentPerWeek; n++)
			{
				STournamentWeek pWeekNext = m_TournamentOfNextWeek[n][j];
				int iCurrWeekIndex;
				if (pWeekNext.BnkNum == -1)
				{
					continue;
				}
				iCurrWeekIndex = -1;
				// Find a compatible empty slot
				if (iCurrWeekIndex == -1)
				{
					// Takes the first empty slot, or the slot holding this tournament's own
					// qualifying draw (PrevWeek) if that comes first. In the second case the main
					// draw reuses that slot and still holds the qualifiers when they are read.
					for (k = 0; k < es_MaxTournamentPerWeek; k++)
					{
						if (m_TournamentOfWeek[k][j].BnkNum == -1 || k == pWeekNext.PrevWeek)
						{
							iCurrWeekIndex = k;
							break;
						}
					}
					CAssert.Check(iCurrWeekIndex != -1);
				}

				STournamentWeek pWeekCurr = m_TournamentOfWeek[iCurrWeekIndex][j];
				STournamentBnk pTrnBnk = GetTourBnk(pWeekNext.BnkNum);
				SCategory pCategory = m_Category[(sbyte)pTrnBnk.Category];

				pWeekCurr.BnkNum = pWeekNext.BnkNum;
				if (!pWeekNext.Qualif)
				{
					pTrnBnk.TrnOfweek[j][0] = (short)iCurrWeekIndex;
					pTrnBnk.TrnOfweek[j][1] = -1;
				}

				// Direct entrants come first in the draw. A qualifying draw starts at 0. iMaxMain
				// keeps the direct count before the qualifiers are appended after it.
				m_NbPlayerIn[j][0][iCurrWeekIndex] = pWeekNext.Qualif ? 0 : pTrnBnk.DirectDraw[j];
				int iMaxMain = m_NbPlayerIn[j][0][iCurrWeekIndex];

				// Transfer de la main draw pour un tournoi qualificatif
				if (pWeekNext.PrevWeek != iCurrWeekIndex)
				{
					foreach (SMatch pMatch in pWeekCurr.Match)
					{
						pMatch.Clear();
					}
				}
				if (pWeekNext.PrevWeek != -1)
				{
					STournamentWeek pTW = m_TournamentOfWeek[pWeekNext.PrevWeek][j];
					CAssert.Check(pWeekNext.PrevWeek >= n);
					CAssert.Check(pTW.Qualif == _true);
					CAssert.Check(!pWeekNext.Qualif);
					CAssert.Check(pTW.BnkNum == pWeekNext.BnkNum);

					// GetNbQualified returning -1 means one qualifier per match of the qualifying
					// draw.
					int iNbQualif = GetNbQualified(pTrnBnk, j);
					if (iNbQualif == -1)
					{
						iNbQualif = pTW.NbMatch;
					}

					// Qualifiers are appended after the direct entrants. For example, with 28
					// direct entries and 4 qualifiers they take positions 28 to 31, and the count
					// becomes 32. Each real player among them gets its Qualified flag set.
					for (k = 0; k < iNbQualif; k++)
					{
						l = pTW.RoundToMatch[pTW.NbRound] * 2 + k;      // the qualifiers: the winners of the last round, as PlayRound puts them
						l = pTW.GetPlayer(l);
						pWeekCurr.PutPlayer(k + m_NbPlayerIn[j][0][iCurrWeekIndex], l);
						if (l >= 0)
						{
							GetPlayerTour(l).Compet[j].Qualified = _true;
						}
					}
					m_NbPlayerIn[j][0][iCurrWeekIndex] += iNbQualif;

					// When the main draw reuses the qualifying slot, matches past the ones now
					// needed are cleared. An odd player count gets an empty opponent and no winner
					// in its last match. A separate qualifying slot is simply released.
					if (pWeekNext.PrevWeek == iCurrWeekIndex)
					{
						int iNbPlayerIn = m_NbPlayerIn[j][0][iCurrWeekIndex];
						for (i = (iNbPlayerIn + 1) >> 1; i < MAX_MATCH_PER_TOURNAMENT; i++)
						{
							pWeekCurr.Match[i].Clear();
						}
						if ((iNbPlayerIn & 1) != 0)
						{
							pWeekCurr.PutPlayer(iNbPlayerIn, -1);
							pWeekCurr.Match[iNbPlayerIn >> 1].Winner = -1;
						}
					}
					else
					{
						pTW.BnkNum = -1;
					}
				}
				// Copies whole matches for the direct entrants. With iMaxMain = 5, matches 0 and 1
				// carry players 0 to 3, and player 4 is copied on its own.
				for (i = 0; i < (iMaxMain >> 1); i++)
				{
					pWeekCurr.Match[i].CopyFrom(pWeekNext.Match[i]);
				}
				if ((iMaxMain & 1) != 0)
				{
					pWeekCurr.PutPlayer(iMaxMain - 1, pWeekNext.GetPlayer(iMaxMain - 1));
				}

				// An odd total leaves the next position explicitly empty so its match has no stale
				// opponent.
				if ((m_NbPlayerIn[j][0][iCurrWeekIndex] & 1) != 0)
				{
					pWeekCurr.PutPlayer(m_NbPlayerIn[j][0][iCurrWeekIndex], -1);
				}

				CArray.Fill(pWeekCurr.Partner, (short)-1);
				pWeekCurr.Qualif = pWeekNext.Qualif;
				pWeekCurr.RoundFilling = -1;
				pWeekCurr.LastDirectAcceptance = pWeekNext.LastDirectAcceptance;
				pWeekCurr.NbSeededPlayer = pWeekNext.NbSeededPlayer;

				// Davis ties are rebuilt by MakeDavis, and doubles Davis ties then get their
				// pairs. Other categories copy next week's round count, match count, draw size,
				// round mapping, grounds, stadiums and seeds. Olympic doubles also install the
				// partners chosen for next week.
				if (pCategory.TypeNum == ECatType.e_Davis)
				{
					// Handle Davis Cup matches
					MakeDavis(iCurrWeekIndex, j);
					if (j == 1 && pWeekCurr.BnkNum != -1)
					{
						SetDavisDoublePartner(iCurrWeekIndex);
					}
				}
				else
				{
					pWeekCurr.Round = pWeekNext.Round;
					pWeekCurr.NbRound = pWeekNext.NbRound;
					pWeekCurr.NbMatch = pWeekNext.NbMatch;
					pWeekCurr.Draw = pWeekNext.Draw;
					CArray.CopyFrom(pWeekCurr.RoundToMatch, pWeekNext.RoundToMatch, 0);
					CArray.CopyFrom(pWeekCurr.Ground, pWeekNext.Ground, 0);
					CArray.CopyFrom(pWeekCurr.Stadium, pWeekNext.Stadium, 0);
					CArray.CopyFrom(pWeekCurr.Seed, pWeekNext.Seed, 0);
					if (pCategory.TypeNum == ECatType.e_Olympics && j == 1)
					{
						for (i = 0; i < iMaxMain; i++)
						{
							int iTournamentPlayer = pWeekCurr.GetPlayer(i);
							if (iTournamentPlayer >= 0)
							{
								SetPartner(iTournamentPlayer, pWeekNext.Partner[i], 0, false, false);
							}
						}
					}
				}
				// Compacts the draw in place. Each player who can still enter (and, in doubles,
				// whose partner can too) is written to position k with its seed; everyone else is
				// dropped. This is safe because k never passes i.
				k = 0;
				for (i = 0; i < m_NbPlayerIn[j][0][iCurrWeekIndex]; i++)
				{
					int iTournamentPlayer = pWeekCurr.GetPlayer(i);
					if (iTournamentPlayer >= 0)
					{
						bool bCanPlay = _true;
						for (l = 0; l <= j; l++)
						{
							if (l == 1)
							{
								CAssert.Check(GetPlayerTour(iTournamentPlayer).Partner[0] != -1 && GetPlayerTour(GetPlayerTour(iTournamentPlayer).Partner[0]).Partner[0] == iTournamentPlayer);
								iTournamentPlayer = GetPlayerTour(iTournamentPlayer).Partner[0];
								if (iTournamentPlayer == -1)
								{
									break;
								}
								CAssert.Check(GetPlayerTour(iTournamentPlayer).Partner[0] != -1 && GetPlayerTour(GetPlayerTour(iTournamentPlayer).Partner[0]).Partner[0] == iTournamentPlayer);
							}
							SPlayerTour TpBase = GetPlayerTour(iTournamentPlayer);
							// A player committed to another tournament, or a doubles player with
							// no active partner, needs a closer look; anyone else is only checked
							// for injury.
							if ((TpBase.TournamentBnk != -1 && TpBase.TournamentBnk != pWeekNext.BnkNum) ||
								(j == 1 && TpBase.Partner[0] == -1))
							{
								// Max(0, …) keeps the lookup in range when the player has no
								// tournament. The result is only used when TournamentBnk is not
								// -1.
								STournamentBnk TTnBnk = GetTourBnk(Mathf.Max(0, TpBase.TournamentBnk));
								if (TpBase.TournamentBnk != -1)
								{
									// The commitment holds from the week before the other
									// tournament starts until it ends. For a tournament at week 20
									// with NbWeek[0] = 2, weeks 19 to 21 block entry; other weeks
									// clear the commitment and let the player in.
									if (Week < TTnBnk.Week - 1 || Week >= TTnBnk.Week + TTnBnk.NbWeek[0])
									{
										CAssert.Check(TpBase.TournamentBnk == -1);
										TpBase.TournamentBnk = -1;
									}
									else
									{
										bCanPlay = false;
									}
								}
								else
								{
									bCanPlay = false;
								}

								// A doubles player without a partner stops here. If they have no
								// singles tournament this week, their tournament commitment is
								// also dropped.
								if (j == 1 && TpBase.Partner[0] == -1)
								{
									if (TpBase.Compet[0].TrnInWeek == -1)
									{
										TpBase.TournamentBnk = -1;
									}
									break;
								}
							}
							else
							{
								if (CantPlayCozInjured(iCurrWeekIndex, j, TpBase))
								{
									bCanPlay = false;
								}
							}
						}

						// The second pass follows the same partner link. When the first pass
						// visited both players, it ends on the starting player, which is the id
						// stored at position k.
						if (bCanPlay)
						{
							for (l = 0; l <= j; l++)
							{
								if (l == 1)
								{
									iTournamentPlayer = GetPlayerTour(iTournamentPlayer).Partner[0];
								}

								CAssert.Check(iTournamentPlayer != -1);
								if (iTournamentPlayer != -1)
								{
									SPlayerTour TpBase = GetPlayerTour(iTournamentPlayer);

									TpBase.Compet[j].TrnInWeek = (sbyte)iCurrWeekIndex;
									TpBase.TournamentBnk = pWeekNext.BnkNum;
								}
							}
							pWeekCurr.PutPlayer(k, iTournamentPlayer);
							pWeekCurr.Seed[k] = pWeekCurr.Seed[i];
							k++;
						}
					}
				}

				// Only draws that have not started (Round still equals NbRound) are offered for
				// viewing, filtered by the rank type, tour, qualifying and competition settings
				// read at the top.
				if (pWeekCurr.Round == pWeekCurr.NbRound)
				{
					if ((sbyte)pCategory.TypeRank <= (sbyte)eTypeRank)
					{
						if (eTour == ETour.e_Tour_All || pCategory.Tour == eTour)
						{
							if (bViewQualif || !pWeekCurr.Qualif)
							{
								if (nViewCompet == 2 || j == nViewCompet)
								{
									ViewCpuMatch(EViewCpuMatch.e_All, pWeekCurr);
								}
							}
						}
					}
				}

				// From here on the slot's count is the compacted number of players who can play.
				m_NbPlayerIn[j][0][iCurrWeekIndex] = k;

				// For ordinary categories every position past the kept players, up to two per
				// match, is emptied and unseeded. This stops dropped players from lingering in the
				// draw.
				if (pCategory.TypeNum != ECatType.e_Davis && pCategory.TypeNum != ECatType.e_Olympics && pCategory.TypeNum != ECatType.e_Masters)
				{
					for (i = k; i < pWeekCurr.NbMatch * 2; i++)
					{
						pWeekCurr.PutPlayer(i, -1);
						pWeekCurr.Seed[i] = -1;
					}
				}
			}

			// Week 52 looks up the following calendar year, since the next two weeks wrap to 1 and
			// 2.
			int iYear = m_Global.YearIndex + m_Global.StartYear;
			if (Week == 52)
			{
				++iYear;
			}
			GetTournamentForWeek(m_Trn, iYear, j,
				nWeekM1, nWeekM2,
				(ETour)(-1), -1, -1, -1);

			// Tournament-to-slot links for this competition are reset and then set again only for
			// the tournaments loaded into next week below.
			for (i = 0; i < m_NbTournament; i++)
			{
				m_TourBnk[i].TrnOfweek[j][1] = m_TourBnk[i].TrnOfweek[j][0] = -1;
			}

			// m_Trn lists the banks found for the next two weeks, ended by -1. Its index i becomes
			// the next-week slot number.
			for (i = 0; i < es_MaxTournamentPerWeek;i++)
			{
				if (m_Trn[i] == -1)
				{
					break;
				}

				STournamentBnk pTrnBnk = GetTourBnk(m_Trn[i]);
				STournamentWeek pTWeek = m_TournamentOfNextWeek[i][j];
				SCategory pTrnCat = m_Category[(sbyte)pTrnBnk.Category];

				pTWeek.Clear();
				pTWeek.BnkNum = (short)m_Trn[i];
				pTWeek.PrevWeek = -1;
				pTWeek.LastDirectAcceptance = -1;
				pTWeek.Qualif = false;
				pTWeek.Year = (sbyte)m_Global.YearIndex;

				if (pTrnCat.TypeNum == ECatType.e_Masters)
				{
					pTrnBnk.Draw[j] = 8;
				}

				// A tournament whose own week is two weeks ahead appears next week as its
				// qualifying draw, sized from the category's qualifying settings.
				if (pTrnBnk.Week == nWeekM2)
				{
					// Qualifications
					pTWeek.Qualif = true;
					pTWeek.Round = pTWeek.NbRound = pTrnCat.Qualif[j].NbRound;
					pTWeek.Draw = (short)GetQualifDraw(pTrnCat.Qualif[j].Draw, pTrnCat.Qualif[j].NbRound, j, pTrnBnk);
					pTWeek.NbMatch = (short)(pTWeek.Draw >> 1);
					if (pTrnCat.Qualif[j].NbSeed == -1)
					{
						// With no fixed qualifying seed count, seeds equal Draw >> (NbRound - 1).
						// A 32 draw over 3 rounds gives 8.
						pTWeek.NbSeededPlayer = (sbyte)(pTWeek.Draw >> pTWeek.NbRound - 1);
					}
					else
					{
						pTWeek.NbSeededPlayer = pTrnCat.Qualif[j].NbSeed;
					}
				}
				else if (pTrnCat.TypeNum == ECatType.e_Davis)
				{
					// No direct acceptance for Davis cup
					pTrnBnk.DirectDraw[j] = 0;
					// A Davis entry following another Davis entry in the list is flagged Qualif,
					// so the main-draw and insertion steps skip it.
					if (i != 0 && m_Category[(sbyte)m_TourBnk[m_Trn[i - 1]].Category].TypeNum == ECatType.e_Davis)
					{
						pTWeek.Qualif = true;
					}
				}
				else
				{
					// A main draw with a qualifying stage links PrevWeek to the current-week slot
					// holding the same bank, where its qualifying draw runs this week.
					if (pTrnCat.Qualif[j].Draw != 0)
					{
						for (k = 0; k < es_MaxTournamentPerWeek; k++)
						{
							if (m_TournamentOfWeek[k][j].BnkNum == pTWeek.BnkNum)
							{
								pTWeek.PrevWeek = (sbyte)k;
								break;
							}
						}

						CAssert.Check(k < es_MaxTournamentPerWeek);
					}
				   	pTWeek.NbRound = pTWeek.Round = pTrnBnk.NbRound[j];
				   	// NbMatch is 2^(NbRound-1): 5 rounds give 16 first-round matches. A negative
				   	// seed setting is a shift of NbMatch. For example, -2 with 16 matches gives 16
				   	// >> 1 = 8 seeds.
				   	pTWeek.NbMatch = (short)(1 << (pTWeek.NbRound - 1));
				   	pTWeek.Draw = pTrnBnk.Draw[j];
				   	pTWeek.NbSeededPlayer = (sbyte)(pTrnCat.NbSeed[j] < 0 ? pTWeek.NbMatch >> (-pTrnCat.NbSeed[j] - 1) : pTrnCat.NbSeed[j]);
				}
				// Sets the starting count of next week's main-draw entries per category. Masters
				// start full at the forced draw of 8. Davis starts at its direct draw, and others
				// start empty. Olympic main draws are built by MakeOlympics.
				if (pTrnCat.TypeNum == ECatType.e_Masters)
				{
					m_NbPlayerIn[j][1][i] = pTrnBnk.Draw[j];
				}
				else if (pTrnCat.TypeNum == ECatType.e_Olympics)
				{
					m_NbPlayerIn[j][1][i] = 0;
					if (!pTWeek.Qualif)
					{
						MakeOlympics(i, j, Week);
					}
				}
				else if (pTrnCat.TypeNum == ECatType.e_Davis)
				{
					m_NbPlayerIn[j][1][i] = pTrnBnk.DirectDraw[j];
				}
				else
				{
					m_NbPlayerIn[j][1][i] = 0;
				}
				pTrnBnk.TrnOfweek[j][0] = (short)i;
				pTrnBnk.TrnOfweek[j][1] = pTWeek.PrevWeek;
			}

			// i is where the list ended, so every slot from there on is marked empty for next
			// week.
			for (; i < es_MaxTournamentPerWeek; i++)
			{
				m_TournamentOfNextWeek[i][j].BnkNum = -1;
			}
		}

		// Development-only count of active players with no tournament commitment at this point. j
		// and k are reused as scratch here.
		if (CGameSys.m_pDevMode.GetBool())
		{
			for (k = i = 0; i < m_NbPlayerActive; i++)
			{
				j = m_pActivePlayer[i];
				CAssert.Check(j != -1);
				if (GetPlayerTour(j).TournamentBnk == -1)
				{
					k++;
				}
			}
			Debug.LogFormat("Week {0:D2}: mid-step => Free Players: {1,3:D}\n", Week, k);
		}

		for (i = 0; i < m_NbPlayerHuman; ++i)
		{
			// Executez les quals obligatoires & non obliatoires, et plannifiez le tournoi
			CheckForcedTournament(i, false);
		}

		// For humans not busy in doubles this week (not entered, or already lost), the planned
		// partner becomes the active one. This only happens if that partner is equally free and
		// has no singles tournament this week; the partner's links are then set to point back.
		for (i = 0; i < m_NbPlayerHuman; ++i)
		{
			SPlayerTour Tp = GetHumanTour(i);
			if (Tp.Compet[1].TrnInWeek == -1 || Tp.Compet[1].LostRound != -1)
			{
				if (Tp.Partner[0] != Tp.Partner[1])
				{
					if (Tp.Partner[1] >= 0)
					{
						SPlayerTour Tp2 = GetPlayerTour(Tp.Partner[1]);

						CAssert.Check(Tp2.Partner[1] == Tp.TourNum);
						if (Tp2.Compet[0].TrnInWeek == -1)
						{
							if (Tp2.Compet[1].TrnInWeek == -1 || Tp2.Compet[1].LostRound != -1)
							{
								Tp.Partner[0] = Tp.Partner[1];
								Tp2.Partner[0] = Tp2.Partner[1] = Tp.TourNum;
							}
						}
					}
					else
					{
						Tp.Partner[0] = Tp.Partner[1];
					}
				}
			}
		}

		// Estimate the amount of players for direct acceptance of main tournaments, to compute the needed TopPresence
		int nNeed = 0;
		float nTotalAvailable = 0.0f;
		float fClassNeed;
		int nTournamentCount = 0;
		j = 0;
		// Only competition 0's next-week slots are scanned, but regular tournaments add the direct
		// and qualifying draws of both competitions to the need.
		for (i = 0; i < es_MaxTournamentPerWeek; i++)
		{
			STournamentWeek Wk = m_TournamentOfNextWeek[i][j];
			if (Wk.BnkNum == -1)
			{
				continue;
			}
			STournamentBnk Tbnk = GetTourBnk(Wk.BnkNum);
			SCategory TCat = m_Category[(sbyte)Tbnk.Category];

			if (TCat.Tour == ETour.e_Tour_Junior)
			{
				continue;
			}
			
			if (TCat.TypeNum == ECatType.e_Davis)
			{
				// A Davis tie counts 8 players per match and can draw on every active non-junior.
				nNeed += Wk.NbMatch * 8;
				nTotalAvailable += m_NbPlayerActive - m_NbActiveJunior;
				nTournamentCount++;
			}
			else
			{
				int nBestPlayer = Tbnk.GetBestPlayer();
				if (nBestPlayer <= 0 || Wk.Qualif)
				{
					continue;
				}

				nNeed += Tbnk.DirectDraw[0] + Tbnk.QualifDraw[0] + Tbnk.DirectDraw[1] + Tbnk.QualifDraw[1];
				// A regular main draw with a best-player limit above 0 can only use players
				// outside that limit, minus most juniors.
				nTotalAvailable += m_NbPlayerActive - nBestPlayer - (m_NbActiveJunior * 0.9f);
				nTournamentCount++;
			}
		}

		// Averages the available pool per counted tournament. With 128 players needed and 640
		// available on average, the minimum presence is 0.05 + 0.2 = 0.25.
		nTotalAvailable /= nTournamentCount;
		fClassNeed = 0.05f + nNeed / (float)nTotalAvailable;
	   	Debug.LogFormat("Need {0} players ; Available = {1:#.}/{2} ; MinTopPresence = {3}", nNeed, nTotalAvailable, m_NbPlayerActive, fClassNeed);

		for (j = 0; j < 2; j++)
		{
			// Insertion des joueurs
			for (ETour Class = ETour.e_Tour_Pro; Class < ETour.e_Tour_Count; Class++)
			{
				// Walks each class by ranking. For class 0, a fifth of the players plus all active
				// juniors form the rotating tail; other classes rotate an eighth. The players
				// ahead of the tail are taken in strict rank order.
				int iNbPlayer = GetNbActivePlayer(Class);
				int iAccessiblePlayers = iNbPlayer / ((sbyte)Class == 0 ? 5 : 8);
				if (Class == 0)
				{
					iAccessiblePlayers += GetNbActivePlayer(ETour.e_Tour_Junior);
				}
				int iLockedPlayers = iNbPlayer - iAccessiblePlayers;
				// Week 0, doubles, and a small class 0 disable rotation by making the locked part
				// larger than any class.
				if (Week == 0 || j != 0 || ((sbyte)Class == 0 && iNbPlayer < es_MaxTravelZone * es_OffTime))
				{
					iLockedPlayers = 999999;
				}
				int iCurrentLock = 0;
				int iCount = iNbPlayer - j;

				for (i = 0; i < iCount; i++)
				{
					int k2 = i;
					if (k2 >= iLockedPlayers)
					{
						k = k2 - iLockedPlayers;
						// Tail positions are rotated by 50 per week. With 300 locked and 200
						// accessible, position 350 in week 3 maps to 300 + (50 + 150) % 200 = 300.
						k2 = iLockedPlayers + (k + Week * 50) % iAccessiblePlayers;
					}

					// k is the player number at ranking position k2 of this class and competition.
					k = m_SortedPlayer[0][k2].r2p[(int)Class][j][0];

					CPlayerBnk Bnk = GetPlayerBnk(k);
					SPlayerTour Tp = GetPlayerTour(k);

					// Pour les joueurs humains
					if (IsHuman(k))
					{
						// Humans only enter tournaments they planned (TournamentPlanned), scanned
						// in next-week slot order. Their end-of-week qualifying records are reset
						// on the singles pass, and doubles requires a planned partner.
						if (Class == ETour.e_Tour_Junior && !Bnk.Junior)
						{
							continue;
						}

						CCoach.SHumanExtra pHuman = GetHumanExtra(Tp);
						EDoQualies eDoQualif = pHuman.DoQualif;

						if (j == 0)
						{
							pHuman.EndOfWeekQualif = -1;
							pHuman.EndOfWeekQualifDouble = -1;
						}
						else if (Tp.Partner[1] == -1)
						{
							continue;
						}

						// A player already placed for next week in this competition is not entered
						// twice.
						if (m_pNextIn[j][k] != -1)
						{
							continue;
						}

						// Le joueur est il avants en singles ?
						for (int t = 0; t < es_MaxTournamentPerWeek; t++)
						{
							STournamentWeek pWeek = m_TournamentOfNextWeek[t][j];
							if (pWeek.BnkNum == -1 || pWeek.Qualif)
							{
								continue;
							}
							STournamentBnk pTrnOfWeek = GetTourBnk(pWeek.BnkNum);
							if (TournamentPlanned(Tp, pTrnOfWeek.Week, j) != pWeek.BnkNum)
							{
								continue;
							}

							SCategory pTrnOfWeekCat = m_Category[(sbyte)pTrnOfWeek.Category];
							if (pTrnOfWeekCat.Tour != Class)
							{
								continue;
							}

							// Masters, Davis and Olympic entries are not made here, so meeting one
							// of them ends the search for this human.
							if (pTrnOfWeekCat.TypeNum == ECatType.e_Masters
								|| pTrnOfWeekCat.TypeNum == ECatType.e_Davis
								|| pTrnOfWeekCat.TypeNum == ECatType.e_Olympics)
							{
								break;
							}
							// With direct places full, the human tries a main-draw wildcard, then
							// the linked qualifying draw. A missing qualifying draw, a refusal in
							// the qualifying setting or an injury ends the attempt.
							if (m_NbPlayerIn[j][1][t] >= pTrnOfWeek.DirectDraw[j])
							{
								if (j == 1 && PartnerHasBetterRanking(Class, k, false, false))
								{
									// Bestie partner has better ranking than him, so he cant play this tournament
									break;
								}

								// Passage par qualif ?
								if (GetWildCard(Bnk, pWeek, ref m_Wildcard[j][0][t], j, t))
								{
									// Le joueur entre en main draw directment grace a un wild card
									break;
								}
								if (pWeek.PrevWeek == -1)
								{
									// Il n'y a pas de qualification, le joueur ne peut pas rentrer
									WaitForMenu(EMenu.e_Menu_NoQualif, -1, j, k, pWeek.BnkNum);
									break;
								}
								if (eDoQualif == EDoQualies.e_No)
								{
									break;
								}

								if (CantPlayCozInjured(pWeek.PrevWeek, j, Tp))
								{
									break;
								}

								STournamentWeek pPrevWeekQualif = m_TournamentOfWeek[pWeek.PrevWeek][j];
								// eRes stays e_Enter_Yes when the qualifying draw still has room,
								// so EnteredQualif runs for that case as well as for a successful
								// EnterFullQualif.
								EEnter eRes = EEnter.e_Enter_Yes;

								// En qualifs
								if (m_NbPlayerIn[j][0][pWeek.PrevWeek] >= pPrevWeekQualif.Draw)
								{
									// Le joueur peut deja aller ou sur les qualifs ?
									if (!pTrnOfWeekCat.HumanCanAlwaysPlayQualif && GetWildCard(Bnk, pPrevWeekQualif, ref m_Wildcard[j][1][pWeek.PrevWeek], j, pWeek.PrevWeek, true))
									{
										break;  // Le joueur entre en qualifs grace a un wild card
									}

									// With the qualifying draw full, a wildcard is tried first
									// unless the category lets humans always play qualifying.
									// Otherwise EnterFullQualif decides, and any result other than
									// e_Enter_Yes stops here.
									eRes = EnterFullQualif(k, j, pWeek.PrevWeek, false, false);
									if (j == 1)
									{
										if (eRes == EEnter.e_Enter_OtherDouble || eRes == EEnter.e_Enter_OtherAll)
										{
											eDoQualif = EDoQualies.e_Yes;
											break;
										}
									}

									if (eRes != EEnter.e_Enter_Yes)
									{
										break;
									}
								}
								else
								{
									// S'il doit confirmer
									if (eDoQualif == EDoQualies.e_Ask)
									{
										// A human set to be asked gets the confirmation menu. The
										// answer is read back from the WT_Intern EnterQualif
										// setting, which defaults to entering.
										WaitForMenu(EMenu.e_Menu_ConfirmEnterQualif, pWeek.PrevWeek, j, k, 0);
										if (!CToo.m_Ini.GetBool("WT_Intern", "EnterQualif", true))
										{
											break;
										}
									}
 									// Qualifying entries are appended at the current count.
 									// m_pNextIn stores the bank plus m_MaxTournament for them, so
 									// taking the value modulo m_MaxTournament recovers the bank.
 									pPrevWeekQualif.PutPlayer(m_NbPlayerIn[j][0][pWeek.PrevWeek], k);
        							m_NbPlayerIn[j][0][pWeek.PrevWeek]++;
									m_pNextIn[j][k] = pWeek.BnkNum + m_MaxTournament;
								}

								// On accepte directement le joueur en qualifs
								// A ce stade, on est sur que le joueur ira
								if (eRes == EEnter.e_Enter_Yes)
								{
									EnteredQualif(Tp, j, pWeek.PrevWeek);
								}
							}
							else
							{
								// Entrée en main draw

								if (j == 1 && PartnerHasBetterRanking(Class, k, true, false))
								{
									// Bestie partner has better ranking than him, so he cant play this tournament
									break;
								}

								// The injury check for a next-week main draw passes t offset by
								// es_MaxTournamentPerWeek, while qualifying and current-week
								// checks pass the current-week slot number.
								if (CantPlayCozInjured(t + es_MaxTournamentPerWeek, j, Tp))
								{
									break;
								}
								m_pNextIn[j][k] = pWeek.BnkNum;
								if (j == 1 && Tp.Partner[1] != -1)
								{
									// Si le joueur joue en double, on met son partenaire aussi en next week
									m_pNextIn[1][Tp.Partner[1]] = pWeek.BnkNum;
									// Both members of the pair are marked for next week. If the
									// partner has the smaller rank index, the partner's number is
									// the one placed in the draw.
									int k1 = Tp.Compet[1].Rank[(sbyte)pTrnOfWeekCat.Tour][0].Index;
									int k3 = GetPlayerTour(Tp.Partner[1]).Compet[1].Rank[(sbyte)pTrnOfWeekCat.Tour][0].Index;

									CAssert.Check(k3 > k1);
									if (k3 < k1)
									{
										k = Tp.Partner[1];
									}
								}

								PutPlayerDirect(pWeek, m_NbPlayerIn[j][1][t], k, j);
								m_NbPlayerIn[j][1][t]++;
							}
							break;
						}
					}
					else
					{
						// Pour les joueurs IA
						if ((Class == ETour.e_Tour_Junior) != Bnk.Junior)
						{
							continue;
						}

						// Computer players are entered only in their own tour. Juniors stop once
						// they reach their yearly tournament cap, and a final-year junior is
						// skipped from week 52 on.
						if (Class == ETour.e_Tour_Junior)
						{
							if (Bnk.JuniorFinalYear && m_Global.Week >= 52)
								continue;

							int iPlayedTournaments = Tp.Compet[j].Rank[(sbyte)Class][0].NbPlayedTournament;
							int iMaxPlayedTournaments = GetMaxJuniorTournamentPerYear(Bnk);
							if (iPlayedTournaments >= iMaxPlayedTournaments)
							{
								continue;
							}
						}
						bool bForcedRank = false;
						bool bHasPartner = false;
						int iFavoriteTournament = -1;
						EDoQualies eDoQualif = EDoQualies.e_No;
						if (Tp.LastYear)
						{
							if (m_Global.RetiringTime)
								continue;
						}
						if (m_pNextIn[j][k] != -1)
						{
							continue;
						}
						// A player still busy next week is skipped, except in doubles when their
						// singles entry for next week is already made.
						if (StillPlayingOnWeek(k, Week + 1))
						{
							if (j == 0 || m_pNextIn[j ^ 1][k] == -1)
							{
								continue;
							}
						}
						// A random draw above the player's participation coefficient skips them
						// this week, unless it is a doubles pass with a human partner.
						if (TemRandom() > Bnk.LastYearParticipationCoeff)
						{
							if (j != 1 || !IsHuman(Tp.Partner[1]))
							{
								continue;
							}
						}

						// bTrnAvailable is false when any of the last five career entries holds a
						// tournament. bNotSatisfied marks more than 29 tournaments played, or at
						// least three of those five entries filled, and it later damps the
						// presence chance.
						bool bTrnAvailable = true;
						for (l = 0; l < 5; l++)
						{
							if (Bnk.Career[j][l].TournamentBnk != -1)
							{
								bTrnAvailable = false;
								break;
							}
						}
						bool bNotSatisfied;
						if (Tp.GetNbPlayedTournament(j, Class) > 29)
						{
							bNotSatisfied = true;
						}
						else
						{
							int nConsecutiveTournament = 0;
							for (l = 0; l < 5; l++)
							{
								if (Bnk.Career[j][l].TournamentBnk != -1)
								{
									nConsecutiveTournament++;
								}
							}
							bNotSatisfied = nConsecutiveTournament >= 3;
						}

						// In singles, a favourite tournament makes the search start at that slot
						// and stop after it. A human partner with fewer than 21 tournaments played
						// forces availability on before GetFavoriteTournament is called.
						int t = 0;
						if (j == 0)
						{
							if (IsHuman(Tp.Partner[1]))
							{
								if (Tp.GetNbPlayedTournament(j, Class) < 21)
									bTrnAvailable = true;
							}
							iFavoriteTournament = GetFavoriteTournament(Tp, j, ref bTrnAvailable);
							if (iFavoriteTournament != -1)
							{
								t = iFavoriteTournament;
							}
						}
						else
						{
							if (IsHuman(Tp.Partner[1]))
							{
								SPlayerTour Tp2 = GetPlayerTour(Tp.Partner[1]);
								eDoQualif = GetHumanExtra(Tp2).DoQualif;
							}
						}

						float fSingleDouble = Bnk.GetSingleDouble(-2);
						// The XOR flips the preference test by competition. For k ≥ 100 with Rank
						// below 100, singles requires a single/double value under 0.5 and doubles
						// requires 0.5 or more.
						bool bMustEnterTournament = (k >= 100 && (Bnk.Rank >= 100 || (fSingleDouble >= 0.5f) ^ (j == 0)));

						for (; t < es_MaxTournamentPerWeek; t++)
						{
							STournamentWeek pWeek = m_TournamentOfNextWeek[t][j];
							if (bForcedRank)
								break;
							if (iFavoriteTournament != -1 && t != iFavoriteTournament)
								break;
							if (pWeek.BnkNum == -1 || pWeek.Qualif)
							{
								continue;
							}
							STournamentBnk pTrnOfWeek = GetTourBnk(pWeek.BnkNum);
							SCategory pTrnOfWeekCat = m_Category[(sbyte)pTrnOfWeek.Category];

							if ((pTrnOfWeekCat.Tour == ETour.e_Tour_Junior) != Bnk.Junior)
							{
								continue;
							}

							if (pTrnOfWeekCat.PureJunior && !Tp.Is(SPlayerTour.EFlag.e_PureJunior))
							{
								continue;
							}

							if (pTrnOfWeekCat.TypeNum == ECatType.e_Masters
								|| pTrnOfWeekCat.TypeNum == ECatType.e_Davis
								|| pTrnOfWeekCat.TypeNum == ECatType.e_Olympics)
							{
								continue;
							}

							// The player must go to the tournament their human partner's singles
							// plan allows. If the other competition already has an entry, it must
							// be for the same bank, whether it is main or qualifying.
							if (j == 0 && !SingleCompatibleWithHumanPartner(Tp, pWeek.BnkNum, Week))
								continue;

							// On doit avoir tous les mmes joueurs en main draw
							if (m_pNextIn[j ^ 1][k] != -1 && pWeek.BnkNum != m_pNextIn[j ^ 1][k] % m_MaxTournament)
							{
								continue;
							}
							if (j == 1 && IsHuman(Tp.Partner[1]))
							{
								// du point de vue du double, on doit jouer le tournoi dans la mme recheche de partenaire
								SPlayerTour Tp2 = GetPlayerTour(Tp.Partner[1]);
								if (TournamentPlanned(Tp2, pTrnOfWeek.Week, j) != pWeek.BnkNum)
								{
									continue;
								}
								bHasPartner = true;
							}
							// Has to skip
							if (TournamentMissedLastYear(Tp, pTrnOfWeek.Week, j, Class) && !bHasPartner)
							{
								continue;
							}

							// Ranking, country, per-country cap (singles only) and zone limits
							// apply only without a human partner. A ForcedRank category whose
							// direct places cover the player's position sets bForcedRank, which
							// ends the search after this tournament.
							if (!bHasPartner)
							{
								// Passe t il avec les classements ?
								if (Tp.Compet[j].Rank[(sbyte)pTrnOfWeekCat.Tour][0].Pos < pTrnOfWeek.GetBestPlayer())
								{
									continue;
								}
								if (pTrnOfWeek.CountryPlayer != -1 && pTrnOfWeek.CountryPlayer != Bnk.Country)
								{
									continue;
								}
								if (pTrnOfWeek.MaxPlayerPerCountry > 0 && j == 0
									&& GetNbPlayerOfCountryInDraw(pWeek, Bnk.Country, j) >= pTrnOfWeek.MaxPlayerPerCountry)
								{
									continue;
								}
								int iZone = pTrnOfWeek.GetZonePlayer();
								if (iZone != -1 && iZone != m_Country[Bnk.Country].Zone)
								{
									continue;
								}
								if (pTrnOfWeekCat.ForcedRank && Tp.Compet[j].Rank[(sbyte)pTrnOfWeekCat.Tour][0].Pos < pTrnOfWeek.DirectDraw[j])
								{
									bForcedRank = true;
								}
							}
							// The presence chance starts from the larger of the weekly minimum and
							// the tournament's own value. Players whose year ranking is below
							// TopTopRanking use TopTopPresence instead.
							float fTopPresence = Mathf.Max(fClassNeed, pTrnOfWeek.TopPresence);
							if (Bnk.GetYearRanking(m_Global.YearIndex + m_Global.StartYear) < pTrnOfWeek.TopTopRanking)
							{
								fTopPresence = pTrnOfWeek.TopTopPresence;
							}

							// In singles, when k > es_MaxTravelZone, Rank is below 100, fewer than
							// 21 tournaments have been played and bNotSatisfied is not set, the
							// chance is raised to 3.0.
							if (j == 0 && k > es_MaxTravelZone && Bnk.Rank < 100 && !bNotSatisfied)
							{
								if (Tp.GetNbPlayedTournament(j, Class) < 21)
								{
									// Tout en bas du tableau , on doit jouer au moins X fois
									fTopPresence = 3.0f;
								}
							}

							// Outside ForcedRank categories, a low chance is halved for k <
							// es_MaxInjury. bNotSatisfied also scales it by 0.5 or 0.75, depending
							// on k.
							if (!pTrnOfWeekCat.ForcedRank)
							{
								if (k < es_MaxInjury && fTopPresence <= 0.5f)
								{
									fTopPresence *= 0.5f;
								}
								if (bNotSatisfied)
								{
									fTopPresence *= (k < (2 * es_OffTime)) ? 0.5f : 0.75f;
								}
							}

							// Older former top-10 players are scaled down: OldAgeCoeff 0.75 gives
							// a factor of Lerp(1, 0.75, 0.25) = 0.9375. Otherwise the player's
							// habitual tournament moves the chance halfway to 1, for example 0.4
							// to 0.7.
							if (Bnk.OldAgeCoeff > 0.5f && !pTrnOfWeekCat.ForcedRank && Bnk.BestRank < 10)
							{
								// its too old for this tour, so he have to play least important tournaments
								fTopPresence *= Mathf.Lerp(1, 0.75f, Mathf.Min(1, Bnk.OldAgeCoeff - 0.5f));
							}
							else if (pWeek.BnkNum == Tp.Habit[j][0])
							{
								// He always play this one, lets do the half, half
								fTopPresence =  (1.0f + fTopPresence) * 0.5f;
							}
							// A home tournament also moves the chance halfway to 1.
							if (Bnk.Country == pTrnOfWeek.Country)
							{
								fTopPresence =  (1.0f + fTopPresence) * 0.5f;
							}
							// Doubles scales the chance by the player's style factor. Being
							// entered in this tournament's singles moves it halfway to 1, while a
							// top-10 singles player with a forced rank and no doubles lean drops
							// to a tenth.
							if (j == 1)
							{
								fTopPresence *= m_AdjustDouble[(byte)Bnk.Style];

								if (pWeek.BnkNum == m_pNextIn[0][k] % m_MaxTournament)
								{
									fTopPresence = (1.0f + fTopPresence) * 0.5f;
								}
								else if (Tp.Compet[0].Rank[(sbyte)pTrnOfWeekCat.Tour][0].Pos < 10 && bForcedRank && fSingleDouble <= 0.0f)
								{
									fTopPresence *= 0.1f;
								}
							}

							if (!pTrnOfWeekCat.ForcedRank && bMustEnterTournament && !bNotSatisfied)
							{
								fTopPresence = (1.0f + fTopPresence) * 0.5f;
							}

							// With direct places full, the player must go through qualifying.
							// Unless bNotSatisfied is set, that pulls the chance three quarters of
							// the way to 1: 0.4 becomes 0.85. Doubles players who must enter get
							// the same pull.
							if (m_NbPlayerIn[j][1][t] >= pTrnOfWeek.DirectDraw[j])
							{
								// Plus de place => Passage en qualifs obligatoire
								if (!bNotSatisfied)
								{
									fTopPresence = Mathf.Lerp(fTopPresence, 1.0f, 0.75f);
								}
							}
							else if (j == 1 && bMustEnterTournament && !bNotSatisfied)
							{
								fTopPresence = Mathf.Lerp(fTopPresence, 1.0f, 0.75f);
							}

							// s'il y a sat ce tournoi, on ne tiens pas compte des points a defendre
							if (!bForcedRank || fSingleDouble >= 0.99f)
							{
								// The single/double preference scales the chance. In singles a
								// positive value of 0.3 multiplies by 0.7; in doubles a negative
								// value of -0.4 multiplies by 0.6.
								if (j == 0)
								{
									if (fSingleDouble > 0.0f)
									{
										fTopPresence *= 1.0f - fSingleDouble;
									}
									if (IsHuman(Tp.Partner[1]))
									{
										if (fSingleDouble < 0.9f)
										{
											if (Tp.GetNbPlayedTournament(j, Class) < 21)
												fTopPresence =  (1.0f + fTopPresence) * 0.5f;
										}
									}
								}
								else if (fSingleDouble < 0.0f)
								{
									fTopPresence *= 1.0f + fSingleDouble;
								}
							}
							// A human partner's plan overrides the random draw, so such a pair is
							// always tried.
							if (TemRandom() < fTopPresence || bHasPartner)
							{
								if (m_NbPlayerIn[j][1][t] >= pTrnOfWeek.DirectDraw[j])
								{
									// Entrée en qualifs

									// Le joueur entre en main draw grace a un wild card
									if (GetWildCard(Bnk, pWeek, ref m_Wildcard[j][0][t], j, t))
									{
										break;
									}
									
									// Without a human partner, qualifying is skipped in the first
									// 12 weeks of the first year, when no qualifying draw exists,
									// or when the player is already committed elsewhere.
									if (!bHasPartner)
									{
										if (m_Global.YearIndex == 0 && Week < 13)
										{
											continue;
										}
										if (pWeek.PrevWeek == -1)
										{
											continue;
										}
										if (Tp.TournamentBnk != -1)
										{
											continue;
										}
									}
									if (j == 1 && PartnerHasBetterRanking(Class, k, true, false))
									{
										// Bestie partner has better ranking than him, so he cant play this tournament
										continue;
									}

									// Null when there is no qualifying draw. Both paths below
									// either leave first or have ruled out PrevWeek == -1 before
									// reading it.
									STournamentWeek pPrevWeekQualif = pWeek.PrevWeek == -1 ? null : m_TournamentOfWeek[pWeek.PrevWeek][j];

									// A human partner's qualifying choice follows the human's own
									// rules. The week is recorded on the human's extra data: the
									// first record goes to EndOfWeekQualif with its competition,
									// and a later doubles one goes to EndOfWeekQualifDouble.
									if (bHasPartner)
									{
										{
											CCoach.SHumanExtra pHuman = GetHumanExtra(GetPlayerTour(Tp.Partner[1]));
											SPlayerTour Tp2 = GetPlayerTour(Tp.Partner[1]);
											if (pWeek.PrevWeek == -1)
											{
												WaitForMenu(EMenu.e_Menu_NoQualif, -1, j, k, pWeek.BnkNum);
												break;
											}
											if (eDoQualif == EDoQualies.e_No)
											{
												break;
											}
											if (CantPlayCozInjured(pWeek.PrevWeek, j, Tp2, pWeek.BnkNum))
											{
												break;
											}
											EEnter res = EEnter.e_Enter_No;

											// En qualifs
											if (m_NbPlayerIn[j][0][pWeek.PrevWeek] >= pPrevWeekQualif.Draw)
											{
												// Le joueur peut deja aller ou sur les qualifs ?
												if (GetWildCard(Bnk, pPrevWeekQualif, ref m_Wildcard[j][1][t], j, t, true))
												{
													break;  // Le joueur entre en qualifs grace a un wild card
												}

												res = EnterFullQualif(k, j, pWeek.PrevWeek, true, false);
												if (j == 1)
												{
													if (res == EEnter.e_Enter_OtherDouble || res == EEnter.e_Enter_OtherAll)
													{
														eDoQualif = EDoQualies.e_Yes;
														break;
													}
												}

												if (res != EEnter.e_Enter_Yes)
												{
													break;
												}
											}
											// S'il doit confirmer
											else if (eDoQualif == EDoQualies.e_Ask)
											{
												WaitForMenu(EMenu.e_Menu_ConfirmEnterQualif, pWeek.PrevWeek, j, k, 0);
												if (!CToo.m_Ini.GetBool("WT_Intern", "EnterQualif", true))
												{
													break;
												}
											}
											if (pHuman.EndOfWeekQualif == -1)
											{
												pHuman.EndOfWeekQualif = pWeek.PrevWeek;
												pHuman.EndOfWeekQualifCompet = (byte)j;
											}
											else
											{
												CAssert.Check(j == 1);
												pHuman.EndOfWeekQualifDouble = pWeek.PrevWeek;
											}
											// res is e_Enter_No whenever the qualifying draw had
											// room. In that case the code falls through and
											// appends the player to the qualifying draw below.
											if (res != EEnter.e_Enter_No)
											{
												break;
											}
										}
									}
									else
									{
										// A computer player facing a full qualifying draw only
										// gets in by wildcard; otherwise the next tournament is
										// tried.
										if (m_NbPlayerIn[j][0][pWeek.PrevWeek] >= pPrevWeekQualif.Draw)
										{
											if (GetWildCard(Bnk, pPrevWeekQualif, ref m_Wildcard[j][1][pWeek.PrevWeek], j, pWeek.PrevWeek, true))
											{
												// Le joueur entre en qualifs grace a un wild card
												break;
											}
											continue;
										}
									}

									CAssert.Check(pWeek.LastDirectAcceptance == -1
												|| pTrnOfWeekCat.Tour == ETour.e_Tour_Junior
												|| pTrnOfWeekCat.TypeNum == ECatType.e_Olympics
												|| k >= GetPlayerTour(pWeek.LastDirectAcceptance).Compet[j].Rank[(sbyte)pTrnOfWeekCat.Tour][0].Index
												|| ((k >= iLockedPlayers) ^ (iCurrentLock == 0)));

									// A doubles player without a human partner needs GetPartner to
									// find one for the qualifying entry, which is passed as the
									// bank plus m_MaxTournament.
									if (j == 1 && !bHasPartner && GetPartner(k, pWeek.BnkNum + m_MaxTournament) == -1)
									{
										continue;
									}

									pPrevWeekQualif.PutPlayer(m_NbPlayerIn[j][0][pWeek.PrevWeek], k);
									m_NbPlayerIn[j][0][pWeek.PrevWeek]++;
									m_pNextIn[j][k] = pWeek.BnkNum + m_MaxTournament;
									break;
								}
								else
								{
									// Entrée en main draw
									if (j == 1 && PartnerHasBetterRanking(Class, k, true, false))
									{
										// Bestie partner has better ranking than him, so he cant play this tournament
										continue;
									}
									// A main-draw doubles entry needs a partner found by
									// GetPartner. With a human partner, that partner's injury is
									// checked and the partner is marked for this bank.
									if (j == 1 && !bHasPartner)
									{
										int iPartner = GetPartner(k, pWeek.BnkNum);
										if (iPartner == -1)
										{
											continue;
										}
										SPlayerTour Tp2 = GetPlayerTour(Tp.Partner[1]);
										CAssert.Check(Tp2.Partner[0] == -1 || Tp2.Partner[0] == k || m_pNextIn[1][Tp2.Partner[0]] < m_MaxTournament);
									}
									else if (bHasPartner) {
                                        SPlayerTour Tp2 = GetPlayerTour(Tp.Partner[1]);
                                        if (CantPlayCozInjured(t + es_MaxTournamentPerWeek, j, Tp2, pWeek.BnkNum)) {
                                            break;
                                        }
                                        m_pNextIn[1][Tp.Partner[1]] = pWeek.BnkNum;
                                    }
									PutPlayerDirect(pWeek, m_NbPlayerIn[j][1][t], k, j);
									m_NbPlayerIn[j][1][t]++;
								}
								// Marks the player for next week, then stops scanning tournaments
								// for them.
								m_pNextIn[j][k] = pWeek.BnkNum;
								break;
							}
						}
					}
				}
			}

			// Etape de remplissage des joueurs manquant
			for (i = 0; i < es_MaxTournamentPerWeek; i++)
			{
				STournamentWeek pWeekNext = m_TournamentOfNextWeek[i][j];
				// Each next-week slot is topped up in three ways. Next week's main draw and the
				// current-week qualifying draw are topped up only when the next-week slot holds a
				// real main draw, and a current-week main draw starting this week is handled
				// through the same slot index.
				for (EForcePlayerIn Force = EForcePlayerIn.e_NextWeekMain; Force < EForcePlayerIn.e_Count; Force++)
				{
					if ((Force != EForcePlayerIn.e_CurrentWeekMain) && (pWeekNext.BnkNum == -1 || pWeekNext.Qualif))
					{
						continue;
					}
					if ((Force == EForcePlayerIn.e_CurrentWeekQualif) && (pWeekNext.PrevWeek == -1))
					{
						continue;
					}
					// Selects the draw being filled for this mode. Qualifying uses the
					// current-week slot that PrevWeek points to.
					STournamentWeek pWeek = (Force == EForcePlayerIn.e_CurrentWeekMain ? m_TournamentOfWeek[i][j] :
									 Force == EForcePlayerIn.e_NextWeekMain ? pWeekNext : m_TournamentOfWeek[pWeekNext.PrevWeek][j]);
					// Max(0, …) keeps the lookup valid for an empty current-week slot; such a slot
					// is then skipped by the BnkNum check in the main-draw mode.
					STournamentBnk pTrnBnk = GetTourBnk(Mathf.Max(0, pWeek.BnkNum));
					SCategory pTrnCat = m_Category[(sbyte)pTrnBnk.Category];
					if (pTrnCat.TypeNum == ECatType.e_Davis || pTrnCat.TypeNum == ECatType.e_Masters || pTrnCat.TypeNum == ECatType.e_Olympics)
					{
						continue;
					}

					int iWeekAfter = -1;
					int iFreeSlot = -1;
					int iCurrWeek = Week;

					if (Force == EForcePlayerIn.e_CurrentWeekMain)
					{
						// Only a main draw starting this week, with matches set, is topped up.
						// Empty places are counted against the draw size, and the first free
						// position is remembered. Eligibility checks then use the previous week,
						// wrapping 0 to 52.
						if (!pWeek.Qualif && pWeek.BnkNum != -1 && m_TourBnk[pWeek.BnkNum].Week == Week && pWeek.NbMatch != 0)
						{
							int nPlayerCount = 0;
							for (l = 0; l < (pWeek.NbMatch * 2); l++)
							{
							   	if (pWeek.GetPlayer(l) >= 0)
							   	{
									nPlayerCount++;
							   	}
							   	else if (iFreeSlot == -1)
							   	{
									iFreeSlot = l;
							   	}
							}

							// Nombre de place disponibles pour la main
							l = pWeek.Draw - nPlayerCount;

							iCurrWeek = Week - 1;
							if (iCurrWeek == 0)
							{
								iCurrWeek = 52;
							}
						}
						else
						{
							continue;
						}
					}
					else
					{
						// Other modes use free places = capacity - entries: the qualifying draw
						// size against the current-week qualifying count, or the direct places
						// against the next-week main count.
						l = (pWeek.Qualif ? pWeek.Draw : pTrnBnk.DirectDraw[j]) - m_NbPlayerIn[j][(Force == EForcePlayerIn.e_CurrentWeekQualif) ? 0 : 1][Force == EForcePlayerIn.e_CurrentWeekQualif ? pWeekNext.PrevWeek : i];
						iWeekAfter = Force == EForcePlayerIn.e_CurrentWeekQualif ? pWeekNext.PrevWeek : i;
					}

					CAssert.Check((l >= 0));

					if (l > 0)
					{
						int iMax;
						// Candidates come from the bottom of the ranking, down to half the
						// best-player limit. For qualifying the floor also reaches the last direct
						// acceptance's rank index, halved for doubles and again for juniors: 180
						// in junior doubles becomes 45.
						int iOffset = pTrnBnk.GetBestPlayer() / 2;
						if (Force == EForcePlayerIn.e_CurrentWeekQualif)
						{
							int iLastPlayerRank = pWeekNext.LastDirectAcceptance == -1 ? 0 : GetPlayerTour(pWeekNext.LastDirectAcceptance).Compet[j].Rank[(sbyte)pTrnCat.Tour][0].Index;
							if (j == 1)
							{
								iLastPlayerRank >>= 1;
							}
							if (pTrnCat.Tour == ETour.e_Tour_Junior)
							{
								iLastPlayerRank >>= 1;
							}
							iOffset = Mathf.Max(iOffset, iLastPlayerRank);
						}
						CAssert.Check((iOffset >= 0));
						if (iOffset < 0) iOffset = 0;

						// Scans from the lowest-ranked active player upwards and stops when no
						// places remain or the floor is reached.
						for (iMax = GetNbActivePlayer(pTrnCat.Tour) - 1; iMax >= iOffset && l != 0; iMax--)
	                    {
							k = m_SortedPlayer[0][iMax].r2p[(sbyte)pTrnCat.Tour][j][0];

							if (IsHuman(k) || m_pNextIn[j][k] != -1)
							{
								continue;
							}

							CPlayerBnk pCareerPlayer = GetPlayerBnk(k);
							// Players must belong to the draw's tour, except that final-year
							// juniors may still fill junior draws.
							if ((pTrnCat.Tour != ETour.e_Tour_Junior || !pCareerPlayer.JuniorFinalYear) && ((pTrnCat.Tour == ETour.e_Tour_Junior) != pCareerPlayer.Junior))
							{
								continue;
							}

							SPlayerTour pPlayer = GetPlayerTour(k);

							if (pCareerPlayer.Junior)
							{
								int playedTournaments = pPlayer.Compet[j].Rank[(sbyte)pTrnCat.Tour][0].NbPlayedTournament;
								int availableTournaments = GetMaxJuniorTournamentPerYear(pCareerPlayer);
								if (Force == EForcePlayerIn.e_CurrentWeekQualif)
								{
									// Juniors filling qualifying get extra yearly allowance, using
									// integer division. With 100 pure juniors per year and 250
									// active juniors, the extra is 15 × 75 / 300 = 3.
									availableTournaments += Mathf.Max(0, (15 * (225 + m_NbPureJuniorPerYear[m_Wind] - m_NbActiveJunior)) / 300);
									if (playedTournaments >= availableTournaments)
									{
										continue;
									}
								}
								else if (playedTournaments >= availableTournaments)
								{
									continue;
								}
							}

							if (OffTime(k, false, false))
							{
								continue;
							}

							if (pPlayer.LastYear)
							{
								if (m_Global.RetiringTime)
								{
									continue;
								}
							}
							if (Force != EForcePlayerIn.e_CurrentWeekMain)
							{
								if (pPlayer.Compet[j].TrnInWeek != -1)
								{
									continue;
								}
							}

							// Ensure partner will go to tournament
							if (m_pNextIn[j ^ 1][k] != -1 && pWeekNext.BnkNum != m_pNextIn[j ^ 1][k] % m_MaxTournament)
							{
								// The other competition's entry, if any, must be for the same
								// tournament, so a player never splits between two events in one
								// week.
								continue;
							}

							if (j == 0 && !SingleCompatibleWithHumanPartner(pPlayer, pWeek.BnkNum, iCurrWeek))
								continue;

							// A different commitment blocks the next-week modes. For the
							// current-week main draw it blocks only if the player is still busy
							// next week.
							if (pPlayer.TournamentBnk != -1 && pPlayer.TournamentBnk != pWeek.BnkNum)
							{
								if (Force != EForcePlayerIn.e_CurrentWeekMain)
								{
									continue;
								}
								if (StillPlayingOnWeek(k, Week + 1))
								{
									continue;
								}
							}
							if (j == 1)
							{
								if (pTrnCat.Tour == ETour.e_Tour_Junior)
								{
									// Junior doubles excludes players with a single/double value
									// of exactly -1. It also excludes those whose pro singles
									// index is below twice the floor.
									if (pCareerPlayer.GetSingleDouble(-2) == -1.0f || pPlayer.Compet[0].Rank[(sbyte)ETour.e_Tour_Pro][0].Index < iOffset * 2)
									{
										continue;
									}
								}
								if (PartnerHasBetterRanking(pCareerPlayer.Junior ? ETour.e_Tour_Junior : ETour.e_Tour_Pro, k, true, true))
								{
									// A better-ranked partner normally rules the player out. In
									// qualifying filling, below the team-race limit and without a
									// human partner, the player's links in both partner slots are
									// cut on both sides so a new partner can be found.
									if (Force != EForcePlayerIn.e_CurrentWeekQualif || iMax <= (es_MaxTeamRace >> (sbyte)pTrnCat.Tour) || IsHuman(pPlayer.Partner[1]))
									{
										continue;
									}
									else
									{
										// Replace in third row
										for (int o = 0; o < 2; o++)
										{
											if (pPlayer.Partner[o] != -1)
											{
												SPlayerTour Tp2 = GetPlayerTour(pPlayer.Partner[o]);
												CAssert.Check(Tp2.Partner[o] == k);
												pPlayer.Partner[o] = Tp2.Partner[o] = -1;
											}
										}
									}
								}
								// The pairing call gets the bank offset by the fill mode times
								// m_MaxTournament.
								if (GetPartner(k, pWeek.BnkNum + (int)Force * m_MaxTournament) == -1)
								{
									continue;
								}
							}

							// Ajoute le joueur
							if (Force == EForcePlayerIn.e_CurrentWeekMain)
							{
								// The player takes the remembered free position. Marking them and
								// their partner as qualifying-coded keeps them out of the
								// following fill passes.
								CAssert.Check(iFreeSlot != -1);
								pWeek.PutPlayer(iFreeSlot, k);
								m_pNextIn[j][k] = pWeek.BnkNum + m_MaxTournament;
								if (j == 1)
								{
									CAssert.Check(pPlayer.Partner[0] != -1);
									if (pPlayer.Partner[0] != -1)
										m_pNextIn[j][pPlayer.Partner[0]] = pWeek.BnkNum + m_MaxTournament;
								}

								// A filler placed beyond the direct places, or ranked below the
								// last direct acceptance, gets seed -4. The empty-cell step later
								// turns -4 into a wildcard flag.
								if (pWeek.PrevWeek != -1 || pWeek.LastDirectAcceptance != -1)
								{
									if (iFreeSlot >= m_TourBnk[pWeek.BnkNum].DirectDraw[j])
									{
										pWeek.Seed[iFreeSlot] = -4; // Compet player is not seeded
									}
									else if (pWeek.LastDirectAcceptance != -1)
									{
										int iLastDirectAcceptanceIndex = GetPlayerTour(pWeek.LastDirectAcceptance).Compet[j].Rank[(sbyte)pTrnCat.Tour][0].Index;
										if (iMax > iLastDirectAcceptanceIndex)
										{
											pWeek.Seed[iFreeSlot] = -4; // Compet player is not seeded
										}
									}
								}
								// Advances to the next empty position. It may run off the end only
								// when this was the last place needed.
								iFreeSlot++;

								// Trouve la prochaine case libre
								for (; iFreeSlot < (pWeek.NbMatch * 2); iFreeSlot++)
								{
							   		if (pWeek.GetPlayer(iFreeSlot) < 0)
							   		{
								   		break;
							   		}
								}
								CAssert.Check((iFreeSlot < (pWeek.NbMatch * 2)) || (l == 1));
							}
							else
							{
								// Other modes append at the current count, into the qualifying
								// draw or next week's main draw. The mode is encoded into
								// m_pNextIn through the m_MaxTournament offset.
								if (Force == EForcePlayerIn.e_CurrentWeekQualif)
								{
									pWeek.PutPlayer(m_NbPlayerIn[j][0][iWeekAfter], k);
								}
								else
								{
									PutPlayerDirect(pWeek, m_NbPlayerIn[j][1][iWeekAfter], k, j);
								}
								m_pNextIn[j][k] = pWeekNext.BnkNum + (int)Force * m_MaxTournament;
								m_NbPlayerIn[j][Force == EForcePlayerIn.e_CurrentWeekQualif ? 0 : 1][iWeekAfter]++;

								if (j == 1)
								{
									CAssert.Check(pPlayer.Partner[Force == EForcePlayerIn.e_CurrentWeekQualif ? 0 : 1] != -1);
									if (pPlayer.Partner[Force == EForcePlayerIn.e_CurrentWeekQualif ? 0 : 1] != -1)
										m_pNextIn[j][pPlayer.Partner[Force == EForcePlayerIn.e_CurrentWeekQualif ? 0 : 1]] = pWeekNext.BnkNum + (int)Force * m_MaxTournament;
								}

								// When a main-draw filler ranks ahead of the last direct
								// acceptance, a worse-ranked accepted player is looked for, so the
								// two can trade places between the main draw and the qualifying
								// draw.
								if (Force != EForcePlayerIn.e_CurrentWeekQualif && pWeekNext.LastDirectAcceptance != -1)
								{
									int iLastDirectAcceptanceIndex = GetPlayerTour(pWeekNext.LastDirectAcceptance).Compet[j].Rank[(sbyte)pTrnCat.Tour][0].Index;
									if (iMax < iLastDirectAcceptanceIndex)
									{
										int iClientIndex = 30000;
										int iChoosenSlot = -2, iChoosenPlayer = -1;
										int iClient = -1;
										// z = -1 tests the last direct acceptance first. If it is
										// eligible and ranked below the filler, its position is
										// taken at once; otherwise the worst-ranked eligible main
										// entrant is chosen.
										for (int z = -1; z < m_NbPlayerIn[j][1][i]; z++)
										{
											int Main;
											if (z != -1)
											{
												Main = pWeekNext.Match[z >> 1].Player[z & 1];

												if (Main == pWeekNext.LastDirectAcceptance)
												{
													continue;
												}
											}
											else
											{
												Main = pWeekNext.LastDirectAcceptance;
											}
											SPlayerTour pPlayerTour = GetPlayerTour(Main);
											if (j == 0 && !SingleCompatibleWithHumanPartner(pPlayerTour, pWeek.BnkNum, Week))
												continue;
											if (pPlayerTour.TournamentBnk != -1 && pPlayerTour.TournamentBnk != pWeek.BnkNum)
											{
												continue;
											}
											if (j == 1)
											{
												SPlayerTour Tp2 = GetPlayerTour(pPlayerTour.Partner[1]);
												if (Tp2.TournamentBnk != -1 && Tp2.TournamentBnk != pWeek.BnkNum)
												{
													continue;
												}
											}

											int iPlayerIndex = pPlayerTour.Compet[j].Rank[(sbyte)pTrnCat.Tour][0].Index;
											if (iPlayerIndex > iMax)
											{
												if ((iChoosenSlot == -2 || iPlayerIndex > iClientIndex))
												{
													if (z == -1)
													{
														for (int z2 = 0; iChoosenSlot == -2 && z2 < m_NbPlayerIn[j][1][i]; z2++)
														{
															if (pWeekNext.Match[z2 >> 1].Player[z2 & 1] == pWeekNext.LastDirectAcceptance)
															{
																iChoosenSlot = z2;
															}
														}
														CAssert.Check(iChoosenSlot != -2);
														iClient = pWeekNext.LastDirectAcceptance;
														iClientIndex = iLastDirectAcceptanceIndex;
														break;
													}
													iClientIndex = iPlayerIndex;
													iChoosenSlot = z;
													iClient = Main;
												}
											}
										}
										if (iChoosenSlot != -2)
										{
											CAssert.Check(m_pNextIn[j][k] == m_pNextIn[j][iClient] + m_MaxTournament);

											// The two players exchange their next-week codes. In
											// doubles their partners' codes are exchanged too, and
											// the planned and active partner links are rewritten
											// so each pair stays mutually linked.
											CToo.Swap(ref m_pNextIn[j][k], ref m_pNextIn[j][iClient]);
											if (j == 1)
											{
												CAssert.Check(m_pNextIn[j][pPlayer.Partner[0]] == m_pNextIn[j][GetPlayerTour(iClient).Partner[1]] + m_MaxTournament);
												CToo.Swap(ref m_pNextIn[j][pPlayer.Partner[0]], ref m_pNextIn[j][GetPlayerTour(iClient).Partner[1]]);

												CAssert.Check(pPlayer.Partner[1] == -1 || pPlayer.Partner[1] == pPlayer.Partner[0]);
												pPlayer.Partner[1] = pPlayer.Partner[0];
												if (pPlayer.Partner[0] != -1)
												{
													SPlayerTour Tp2 = GetPlayerTour(pPlayer.Partner[0]);
													CAssert.Check(Tp2.Partner[1] == -1 || Tp2.Partner[1] == Tp2.Partner[0]);
													Tp2.Partner[1] = Tp2.Partner[0];
												}
												if (GetPlayerTour(iClient).Partner[0] != -1 && GetPlayerTour(iClient).Partner[0] != GetPlayerTour(iClient).Partner[1])
												{
													SPlayerTour Tp2 = GetPlayerTour(GetPlayerTour(iClient).Partner[0]);
													CAssert.Check(Tp2.Partner[0] == iClient);
													CAssert.Check(Tp2.Partner[1] != Tp2.Partner[0]);
													if (Tp2.Partner[1] == Tp2.Partner[0])
														Tp2.Partner[1] = -1;
													Tp2.Partner[0] = -1;
												}
												GetPlayerTour(iClient).Partner[0] = GetPlayerTour(iClient).Partner[1];
												if (GetPlayerTour(iClient).Partner[0] != -1)
												{
													SPlayerTour Tp2 = GetPlayerTour(GetPlayerTour(iClient).Partner[0]);
													if (Tp2.Partner[0] != -1 && Tp2.Partner[0] != Tp2.Partner[1])
													{
														SPlayerTour Tp3 = GetPlayerTour(Tp2.Partner[0]);
														Tp3.Partner[0] = -1;
														CAssert.Check(Tp3.Partner[1] != GetPlayerTour(iClient).Partner[0]);
													}
													Tp2.Partner[0] = Tp2.Partner[1];
												}
											}

											// A displaced human goes to qualifying only if their
											// setting allows it, after a prompt when they are set
											// to be asked. Otherwise the last qualifying place is
											// emptied and the human's next-week entry is removed.
											bool bCanPlay = true;
											SPlayerTour pClientPlayer = GetPlayerTour(iClient);
											if (pClientPlayer.Human)
												{
												CCoach.SHumanExtra pHuman = GetHumanExtra(pClientPlayer);

												if (pHuman.DoQualif == EDoQualies.e_Ask)
												{
													WaitForMenu(EMenu.e_Menu_ConfirmEnterQualif, iWeekAfter, j, iClient, 0);
													if (!CToo.m_Ini.GetBool("WT_Intern", "EnterQualif", true))
													{
														bCanPlay = false;
													}
												}
												else if (pHuman.DoQualif == EDoQualies.e_No)
												{
													bCanPlay = false;
												}
											}

											if (bCanPlay)
											{
												pWeek.PutPlayer(m_NbPlayerIn[j][0][iWeekAfter] - 1, iClient);
											}
											else
											{
												pWeek.PutPlayer(--m_NbPlayerIn[j][0][iWeekAfter], -1);
												m_pNextIn[j][iClient] = -1;
											}
											// The filler takes the displaced player's main-draw
											// position.
											PutPlayerDirect(pWeekNext, iChoosenSlot, k, j);

											// If the displaced player was the last direct
											// acceptance, the entrant with the largest rank index
											// in the main draw becomes the new one.
											if (iClient == pWeekNext.LastDirectAcceptance)
											{
	                                            // LastDirectAcceptance player has changed, get the new one
												iClientIndex = 30000;
												iClient = -1;
                                                for (int z = 0; z < m_NbPlayerIn[j][1][i]; z++)
												{
													int Main = pWeekNext.Match[z >> 1].Player[z & 1];
													SPlayerTour pPlayerTour = GetPlayerTour(Main);
													int iPlayerIndex = pPlayerTour.Compet[j].Rank[(sbyte)pTrnCat.Tour][0].Index;
													if (iClient == -1 || iPlayerIndex > iClientIndex)
													{
														iClient = Main;
														iClientIndex = iPlayerIndex;
													}
                                                }
                                                pWeekNext.LastDirectAcceptance = (short)iClient;
                                            }
                                        }
									}
								}
							}
							l--;
						}
                    }

					// Information
					if (Force != EForcePlayerIn.e_NextWeekMain && l > 0)
					{
						STournamentBnk pTrnOfWeek = m_TourBnk[pWeek.BnkNum];
						SCategory pTrnOfWeekCat = m_Category[(sbyte)pTrnOfWeek.Category];
						Debug.LogFormat("\tInfo: miss {0} players in {1} of '{2}' (week = {3}){4}\n", l, Force == EForcePlayerIn.e_CurrentWeekMain ? "Main Draw" : "Qualif", pTrnOfWeek.Name, Week, pTrnOfWeekCat.Tour == ETour.e_Tour_Junior ? " (Junior)" : string.Empty);
					}
				}
			}
			// Remplissage des cases vides de draw
			for (i = 0; i < es_MaxTournamentPerWeek; i++)
			{
				STournamentWeek pWeek = m_TournamentOfWeek[i][j];

				if (pWeek.BnkNum == -1)
					continue;
				// Only current-week draws that have not started are filled into their match
				// positions.
				if (pWeek.Round < pWeek.NbRound)
					continue;

				STournamentBnk pTrnOfWeek = GetTourBnk(pWeek.BnkNum);
				SCategory pTrnOfWeekCat = m_Category[(sbyte)pTrnOfWeek.Category];
				CArray.Fill(m_PlayerQueue, -1);

				// Collects the draw's positions into m_PlayerQueue. For ordinary qualifying draws
				// it stops at the counted entries, which must be empty beyond that point.
				k = pWeek.Draw;
				for (l = 0; l < k;l++)
				{
					m_PlayerQueue[l] = pWeek.GetPlayer(l);
					if (pWeek.Qualif && (m_NbPlayerIn[j][0][i] <= l) && (pTrnOfWeekCat.TypeNum != ECatType.e_Davis) && (pTrnOfWeekCat.TypeNum != ECatType.e_Olympics))
					{
						CAssert.Check(m_PlayerQueue[l] == -1);
						break;
					}
					// Each queued player has their display flag cleared and their seed reset
					// before FillPlayerInDraw assigns positions.
					if (m_PlayerQueue[l] >= 0)
					{
						SCompetition pCompet = GetPlayerTour(m_PlayerQueue[l]).Compet[j];
						pCompet.DisplayFlag = false;
						pCompet.Seed = -2;

						// Seed -4 becomes a wildcard flag in ordinary categories; Masters, Davis
						// and Olympic draws just lose the mark.
						if (pWeek.Seed[l] == -4)
						{
							if (pTrnOfWeekCat.TypeNum != ECatType.e_Masters && pTrnOfWeekCat.TypeNum != ECatType.e_Davis && pTrnOfWeekCat.TypeNum != ECatType.e_Olympics)
							{
								pCompet.Wildcard = true;
							}
							else
							{
								pWeek.Seed[l] = -1;
							}
						}
					}
				}
				FillPlayerInDraw(i, m_PlayerQueue, j);
			}
		}

		// Transfert les notifications aux coachs

		CCoach pCoach = m_Coach[m_CurrentCoach];

		// Sets each of the current coach's players' travel notice. GoingTo stays -2 while a player
		// is in a started draw or is a qualifier, is set to the tournament when a not-yet-started
		// draw awaits a non-qualified player, and is -1 when the player is not playing.
		for (i = 0; i < pCoach.m_NbPlayer; i++)
		{
			CCoach.SHumanExtra pHuman = pCoach.m_Player[i];
			SPlayerTour Tp = GetPlayerTour(pHuman.TourNum);
			pHuman.GoingFrom = pHuman.AtTournament;
			pHuman.GoingTo = -2;
			if (StillPlayingThisWeek(Tp, false))
			{
				j = (Tp.Compet[0].TrnInWeek != -1 ? 0 : 1);
				// A human with no entry in the chosen competition takes up the recorded
				// end-of-week qualifying slot. The doubles record is taken with it, and the
				// human's tournament becomes that slot's bank.
				if (Tp.Compet[j].TrnInWeek == -1 && pHuman.EndOfWeekQualif != -1)
				{
					k = pHuman.EndOfWeekQualif;
					j = pHuman.EndOfWeekQualifCompet;
					Tp.Compet[j].TrnInWeek = (sbyte)k;

					pHuman.EndOfWeekQualif = -1;
					if (pHuman.EndOfWeekQualifDouble != -1)
					{
						Tp.Compet[1].TrnInWeek = (sbyte)pHuman.EndOfWeekQualifDouble;
						pHuman.EndOfWeekQualifDouble = -1;
					}
					CAssert.Check(Tp.TournamentBnk == -1 || Tp.TournamentBnk == m_TournamentOfWeek[k][j].BnkNum);
					Tp.TournamentBnk = m_TournamentOfWeek[k][j].BnkNum;
				}
				CAssert.Check(Tp.Compet[j].TrnInWeek != -1);
				if (Tp.Compet[j].TrnInWeek != -1)
				{
					STournamentWeek pWeek = m_TournamentOfWeek[Tp.Compet[j].TrnInWeek][j];
					if (pWeek.NbRound == pWeek.Round)
					{
						if (!Tp.Compet[0].Qualified && !Tp.Compet[1].Qualified)
						{
							pHuman.GoingTo = Tp.TournamentBnk;
						}
					}
				}
			}
			else
			{
				pHuman.GoingTo = -1;
			}
		}

		int nFreePlayers = 0;
		for (i = j = 0; i < m_NbPlayerActive; i++)
		{
			k = m_pActivePlayer[i];
			CAssert.Check(k != -1);
			SPlayerTour Tp = GetPlayerTour(k);

			for (j = 0; j < 2; j++)
			{
				SCompetition pCompet = Tp.Compet[j];

				// A competition with no tournament this week cannot be marked as playing.
				if (pCompet.TrnInWeek == -1)
				{
					CAssert.Check(!pCompet.Playing);
					pCompet.Playing = false;
				}
			}

			// Free players get their rest, a full week of training hours and cleared played hours,
			// and are sent to the coaching centre.
			if (!StillPlayingThisWeek(Tp, false))
			{
				if (Tp.Human)
				{
					CCoach.SHumanExtra pHuman = GetHumanExtra(Tp);
					if (pHuman.SleepBeforeNextDay)
					{
						RestAndSleep(GetPlayerBnk(Tp.TourNum), true, true);
						pHuman.SleepBeforeNextDay = false;
					}
				}
				// Give new training hour
				GiveTrainingHourForDay(Tp, 7, true);
				Tp.NbPlayedHour = 0.0f;
				nFreePlayers++;
				GotoCoachCenter(Tp);
			}
			else
			{
				// Players still in the tour use singles while entered and unbeaten, otherwise
				// doubles. A human knocked out or not entered there falls back to the recorded
				// end-of-week qualifying slot.
				j = (Tp.Compet[0].TrnInWeek != -1 && Tp.Compet[0].LostRound == -1 ? 0 : 1);
				int iTrnInWeek = -1;
				bool bLastQualifDiscarded = false;
				if (Tp.Human)
				{
					if (Tp.Compet[j].LostRound != -1 || Tp.Compet[j].TrnInWeek == -1)
					{
						CCoach.SHumanExtra pHuman = GetHumanExtra(Tp);
						if (pHuman.EndOfWeekQualif != -1)
						{
							j = pHuman.EndOfWeekQualifCompet;
							iTrnInWeek = pHuman.EndOfWeekQualif;
							bLastQualifDiscarded = true;
						}
					}
				}
				
				if (!bLastQualifDiscarded)
				{
					iTrnInWeek = Tp.Compet[j].TrnInWeek;
				}
				CAssert.Check(iTrnInWeek != -1);

				if (iTrnInWeek != -1)
				{
					STournamentWeek pWeek = m_TournamentOfWeek[iTrnInWeek][j];
					if (pWeek.NbRound == pWeek.Round)
					{
						if (Tp.Human)
						{
							HandleLuckInDraw(Tp);
						}

						// For a draw that has not started, non-qualifiers and humans using the
						// recorded qualifying slot stop training and leave the coaching centre. A
						// human not already at that tournament is shown the travel plan with its
						// base price.
						if ((!Tp.Compet[0].Qualified && !Tp.Compet[1].Qualified) || bLastQualifDiscarded)
						{
							if (Tp.Human)
							{
								CCoach.SHumanExtra pHuman = GetHumanExtra(Tp);
								if (pHuman.AtTournament != pWeek.BnkNum)
								{
									WaitForMenu(EMenu.e_Menu_TravelPlan, -1, -1, Tp.TourNum, GetTravelBasePrice(Tp, false, pWeek.BnkNum), 1.0f);
								}
							}
							Tp.NbTrainingHour = 0;
							Tp.NbPlayedHour = 0.0f;
							Tp.InCoachCenter = false;
						}
					}

					if (Tp.Human)
					{
						UpdateMoralWhenPlayTournament(Tp);
					}
				}
			}
		}

		// Flight costs are paid after every player's destination for the week is settled.
		PayPlaneTicket();

		if (CGameSys.m_pDevMode.GetBool())
		{
			Debug.LogFormat("Week {0:D2}: Done ===========> Free Players: {1,3:D}...\n", Week, nFreePlayers);
		}

		m_Global.WeekMade = true;
		return true;
	}
}
