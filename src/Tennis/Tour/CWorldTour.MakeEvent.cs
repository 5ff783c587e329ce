/*
 * Builds the entries and draws for two special tour events, and holds two bracket helpers. The
 * Olympics routine walks the ranking in order and enters players into the main draw under
 * per-country quotas, then into a linked qualifying event. Each entry is marked in m_pNextIn: the
 * bank number for a main-draw place, or the bank number plus m_MaxTournament for a qualifying
 * place. The Davis Cup routine keeps the main team list in m_Davis[0] and the qualifying list in
 * m_Davis[1], and rebuilds both at the turn of the year. It then staffs each team with humans and
 * the country's best players, calls FindStadiumInCountry for venues, and maps ties onto event
 * matches. Its category-1 pass reads host flags that only its category-0 pass writes.
 */
using UnityEngine;
using static CGame;
using static CInterface;
using static CWorldTour;
using static CPlayer;
using static CTooIni;

internal partial class CWorldTour
{
	/// <summary>
	/// Walks active players in ranking order for category c. Each one goes into the main draw while
	/// places remain, otherwise into the qualifying event of PrevWeek. The walk stops at the first
	/// player who fits neither. In category 1 players are paired by country: the first eligible
	/// player of a country is parked, and is entered only when a second one turns up.
	/// </summary>
	internal void MakeOlympics(int TrnInWeek, int c, int Week)
	{
		var pEvent = m_TournamentOfNextWeek[TrnInWeek][c];
		var pBnk = GetTourBnk(pEvent.BnkNum);
		var pCategory = m_Category[pBnk.Category];

		// These counters must be reset on every call, because the quota tests below treat them as
		// counts for this event alone.
		for (int i = 0; i < m_NbCountry; i++)
		{
			m_Country[i].NbPlayerForOlympics = 0;
			m_Country[i].FirstOlympicsPlayer = -1;
		}
		for (int i = 0; i < m_NbPlayerActive; i++)
		{
			int TourNum = m_SortedPlayer[0][i].r2p[(int)ETour.e_Tour_Pro][c][0];
			SPlayerTour pTour = GetPlayerTour(TourNum);
			CPlayerBnk pBnk2 = GetPlayerBnk(TourNum);
			// A value other than -1 means the player already has an entry, either from an earlier
			// pass or as a stored partner.
			if (m_pNextIn[c][TourNum] != -1)
				continue;
			if (IsHuman(TourNum))
			{
				if (TournamentPlanned(pTour, pBnk.Week, c) != pEvent.BnkNum)
					continue;
				if (pTour.Incapacitated)
				{
					// If the main draw is already full the player would go to qualifying, so that
					// event's day is used; otherwise the main event's day index, offset by
					// es_MaxTournamentPerWeek, is used.
					int Day = m_NbPlayerIn[c][1][TrnInWeek] >= pBnk.DirectDraw[c] ? pEvent.PrevWeek : TrnInWeek + es_MaxTournamentPerWeek;
					int FirstDay = GetFirstPlayingDay(Day, c);

					// A human is turned away when their recovery lasts until the first playing day
					// or later.
					if (GetNbRecoveringDay(pTour.TourNum, true, true) >= FirstDay)
					{
						GetHumanExtra(pTour).CantEnterBecauseOfInjury = true ;
						WaitForMenu(EMenu.e_Menu_CantPlayCozInjury, -1, c, TourNum, pEvent.BnkNum, 0, false);
						continue;
					}
				}
			}
			else
			{
				// Only AI players face the cap of four per country; humans bypass it.
				if (m_Country[pBnk2.Country].NbPlayerForOlympics >= 4)
					continue;
				// Presence is an AI player's chance of turning up. For the year's top four at a
				// top-presence event it moves halfway to 1, so a TopPresence of 0.96 becomes 0.98.
				float Presence = pBnk.TopPresence;
				if (Presence >= 0.95f && pBnk2.GetYearRanking(m_Global.YearIndex + m_Global.StartYear, false, true) < 4)
					Presence = (1 + Presence) * 0.5f;
				if (TemRandom() >= Presence)
					continue;
			}
			// Once only qualifying places remain, players already committed to another event are
			// passed over.
			if (m_NbPlayerIn[c][1][TrnInWeek] >= pBnk.DirectDraw[c] && pTour.TournamentBnk != -1 && pTour.TournamentBnk != pEvent.BnkNum)
				continue;
			int SecondPlayer = -1;

			// A country that already has a pair gets no second one. The first candidate is parked
			// in FirstOlympicsPlayer; the next becomes SecondPlayer, and the parked player is
			// entered as TourNum.
			if (c == 1)
			{
				if (m_Country[pBnk2.Country].NbPlayerForOlympics != 0)
					continue;
				if (m_Country[pBnk2.Country].FirstOlympicsPlayer == -1)
				{
					m_Country[pBnk2.Country].FirstOlympicsPlayer = (short)TourNum;
					continue;
				}
				else if (m_NbPlayerIn[c][1][TrnInWeek] >= pBnk.DirectDraw[c])
				{
					// When only qualifying places remain and the parked player is committed
					// elsewhere, the current player is parked instead and the search for a partner
					// goes on.
					var pTour1 = GetPlayerTour(m_Country[pBnk2.Country].FirstOlympicsPlayer);
					if (pTour1.TournamentBnk != -1 && pTour1.TournamentBnk != pEvent.BnkNum)
					{
						m_Country[pBnk2.Country].FirstOlympicsPlayer = (short)TourNum;
						continue;
					}
				}
				SecondPlayer = TourNum;
				TourNum = m_Country[pBnk2.Country].FirstOlympicsPlayer;
			}

			int Pos;
			if (m_NbPlayerIn[c][1][TrnInWeek] < pBnk.DirectDraw[c])
			{
				// Skips players still busy next week. In category 1 this applies only while the
				// entered player has no category-0 entry.
				if (StillPlayingOnWeek(TourNum, Week + 1) && (c == 0 || m_pNextIn[(int)(sbyte)c ^ 1][TourNum] == -1))
					continue;
				bool Direct = false;
				// This is the quota near the end of the main draw. With DirectDraw 64 and
				// NbWildcard 8, once 62 players are in, the last two places go only to countries
				// with no entry yet; once 56 are in, only to countries with at most one entry.
				if (m_NbPlayerIn[c][1][TrnInWeek] >= pBnk.DirectDraw[c] - pCategory.NbWildcard / 4)
				{
					if (m_Country[pBnk2.Country].NbPlayerForOlympics >= 1)
						continue;
				}
				else if (m_NbPlayerIn[c][1][TrnInWeek] >= pBnk.DirectDraw[c] - pCategory.NbWildcard)
				{
					if (m_Country[pBnk2.Country].NbPlayerForOlympics >= 2)
						continue;
				}

				// Pos takes the slot index before the count grows.
				Pos = m_NbPlayerIn[c][1][TrnInWeek]++;
				if (Direct)
					pEvent.Seed[Pos] = -4;
				PutPlayerDirect(pEvent, Pos, TourNum, c);
				m_pNextIn[c][TourNum] = pEvent.BnkNum;
				if (c == 1)
					pEvent.Partner[Pos] = (short)SecondPlayer;
			}
			else if (pEvent.PrevWeek != -1)
			{
				// The main draw is full, so the player falls back to the qualifying event reached
				// through PrevWeek.
				var pLastEvt = m_TournamentOfWeek[pEvent.PrevWeek][c];

				if (m_NbPlayerIn[c][0][pEvent.PrevWeek] < pLastEvt.Draw)
				{
					Pos = m_NbPlayerIn[c][0][pEvent.PrevWeek]++;
					pLastEvt.PutPlayer(Pos, TourNum);
					// The offset m_MaxTournament marks a qualifying entry apart from a main-draw
					// entry; the human check at the end tests both forms.
					m_pNextIn[c][TourNum] = pEvent.BnkNum + m_MaxTournament;
					pTour.TournamentBnk = pEvent.BnkNum;
					Debug.LogFormat("{0:D}: {1:D} - {2}\n", Pos, TourNum, GetPlayerBnk(TourNum).Name);
					if (c == 1)
					{
						SetPartner(TourNum, SecondPlayer, 0, false);	// RightSide
						SetPartner(TourNum, SecondPlayer, 1, false);	// LeftSide
						GetPlayerTour(TourNum).TournamentBnk = pEvent.BnkNum;
					}
				}
				else
					break;
			}
			else
				break;
			// The partner gets the same entry code, so later iterations skip them through the
			// m_pNextIn test.
			if (c == 1)
				m_pNextIn[c][SecondPlayer] = m_pNextIn[c][TourNum];
			// In category 1 a pair counts once toward its country.
			m_Country[pBnk2.Country].NbPlayerForOlympics++;
		}
		if (c == 1)
		{ // inform human coutries
			for (int i = 0; i < m_NbPlayerHuman; i++)
			{
				var pTour = GetHumanTour(i);
				// A human who planned this event but holds no main or qualifying entry in either
				// category, and was not turned away for injury, gets the can't-enter menu. The
				// category-0 entries read here are whatever they held before this pass.
				if (TournamentPlanned(pTour, pBnk.Week) == pEvent.BnkNum
					&& m_pNextIn[0][pTour.TourNum] != pEvent.BnkNum
					&& m_pNextIn[0][pTour.TourNum] != pEvent.BnkNum + m_MaxTournament
					&& m_pNextIn[1][pTour.TourNum] != pEvent.BnkNum
					&& m_pNextIn[1][pTour.TourNum] != pEvent.BnkNum + m_MaxTournament
					&& GetHumanExtra(pTour).CantEnterBecauseOfInjury == false )
				{
					WaitForMenu(EMenu.e_Menu_CantEnterEvent, TrnInWeek, c, GetHuman(i), 2, 0, false);
				}
			}
		}
	}


	/// <summary>
	/// Picks a ground and stadium for a home team. Only tournaments in the team's own country whose
	/// ground index is below NbGround compete, ranked by total USD gain. The best one whose surface
	/// type equals Team.Ground is taken outright. Otherwise the best off-surface one may be taken,
	/// with a chance that shrinks as the gap in surface speed grows. Tournaments abroad can only
	/// supply a fallback stadium.
	/// </summary>
	internal void FindStadiumInCountry(SDavisCup.STeam Team, int NbGround)
	{
		int BestRight = -1;
		int BestRightGain = 0;
		int BestForce = -1;
		int BestForceGain = 0;
		int OtherCountry = -1;
		int CountryZone = m_Country[Team.Country].Zone;
		bool IsTooLate = false;
		bool IsTooEarly = false;

		// In these zones outdoor venues are excluded in weeks 21–34, and indoor venues before week
		// 18 or after week 40.
		if (CountryZone == (int)Zone.e_Zone_BRE_SA || CountryZone == (int)Zone.e_Zone_AUS)
		{
			IsTooLate = m_Global.Week > 20 && m_Global.Week < 35;
			IsTooEarly = m_Global.Week < 18 || m_Global.Week > 40;
		}
		else if (CountryZone == (int)Zone.e_Zone_EUR || CountryZone == (int)Zone.e_Zone_SCD || CountryZone == (int)Zone.e_Zone_RUS)
		{
			// In these zones outdoor venues are excluded before week 10 and after week 45, and
			// indoor venues in weeks 15–45; weeks 10–14 allow both. All other zones have no season
			// filter.
			IsTooLate = m_Global.Week < 10 || m_Global.Week > 45;
			IsTooEarly = m_Global.Week > 14 && m_Global.Week < 46;
		}
		for (int i = 0; i < m_NbTournament; i++)
		{
			STournamentBnk pBnk = m_TourBnk[i];

			if (IsTooLate && pBnk.Indoor == false || IsTooEarly && pBnk.Indoor == true)
				continue;
			if (pBnk.Country == Team.Country && pBnk.Ground < NbGround)
			{
				if (m_GroundToSurfaceType[pBnk.Ground] == Team.Ground)
				{
					// On a tie in gain the earlier tournament stays, because only a strictly
					// larger gain replaces it.
					if (BestRight < 0 || pBnk.GetTotalUsdGain() > BestRightGain)
					{
						BestRight = i;
						BestRightGain = pBnk.GetTotalUsdGain();
					}
				}
				else if (BestForce < 0 || pBnk.GetTotalUsdGain() > BestForceGain)
				{
					BestForce = i;
					BestForceGain = pBnk.GetTotalUsdGain();
				}
			}
			else if (OtherCountry < 0)
			{
				// Only the first foreign tournament of a category ranked at least e_Rank_1000 that
				// passes the 5% draw is kept.
				SCategory pCategory = m_Category[pBnk.Category];
				if ((sbyte)pCategory.TypeRank >= (sbyte)ERank.e_Rank_1000 && TemRandom() < 0.05f)
					OtherCountry = pBnk.GetStadium(0);
			}
		}
		if (BestRight >= 0)
		{
			Team.Ground = m_TourBnk[BestRight].Ground;
			Team.Stadium = (short)m_TourBnk[BestRight].GetStadium(0);
		}
		else
		{
			const int es_Default = 3;	// ES_BLITZ_11 (outdoor)
			// The stadium falls back to the foreign pick if there is one, else es_Default. The
			// ground stays as it was unless the forced pick below succeeds.
			Team.Stadium = (short)(OtherCountry < 0 ? es_Default : OtherCountry);
			if (BestForce >= 0)
			{
				int ForceGround = m_GroundToSurfaceType[Mathf.Min(m_TourBnk[BestForce].Ground, 519/*Ground.SGroundNumber - 1*/)];
				// The chance of accepting the off-surface venue is half of one minus the speed
				// gap, floored at 0. Speeds 0.6 and 0.4 give 0.5 × 0.8 = 0.4, and a gap of 1 or
				// more gives 0.
				float ForcePerf = BestForce >= 0 ? Mathf.Max(0, 0.5f * (1 - Mathf.Abs(m_SurfaceTypeSpeed[Team.Ground] - m_SurfaceTypeSpeed[ForceGround]))) : 0;
				if (TemRandom() < ForcePerf)
				{
					Team.Ground = m_TourBnk[BestForce].Ground;
					Team.Stadium = (short)m_TourBnk[BestForce].GetStadium(0);
				}
			}
		}
	}


	/// <summary>
	/// Sets up one week's round of the main competition (m_Davis[0]) or the qualifying competition
	/// (m_Davis[1]) for category c. Category 0 has four matches per tie and category 1 has one. At
	/// a new year it rebuilds the team lists first. It then sizes the event, gives every team still
	/// in up to two players, and maps the ties onto event matches.
	/// </summary>
	internal void MakeDavis(int TrnInWeek, int c)
	{
		var pEvent = m_TournamentOfWeek[TrnInWeek][c];
		var pBnk = GetTourBnk(pEvent.BnkNum);
		var pDavis = m_Davis[pEvent.Qualif ? 1 : 0];
		bool NewYear = false;
		int Count, NbMatch;
		const ETour es_DavisTour = ETour.e_Tour_Pro;

		CAssert.Check(pDavis.Round != 0 && pDavis.NbRound != 0, string.Empty);
		Debug.Log("MakeDavis - 1");

		// Round 0 means the competition is not running. A main Round of -1 lets only the bank
		// whose DavisRound is 0 start the new year; any other case cancels this event by clearing
		// BnkNum.
		if (pDavis.Round == 0 || m_Davis[0].Round == -1 && pBnk.DavisRound != 0)
		{ // tournament cancel ? (Last Davis Cup is not over)
			pEvent.BnkNum = -1;
			return;
		}
		if (m_Davis[0].Round == -1)
		{ // new year
			CAssert.Check(!pEvent.Qualif, string.Empty);
			// Main NbRound 4 gives 16 teams, and qualifying is capped at 3 rounds. With 1
			// qualifying round, qualifying holds (16 / 2) << 1 = 16 teams, and its 8 survivors
			// fill half the main draw.
			pDavis.NbTeam = 1 << pDavis.NbRound;
			m_Davis[1].NbRound = m_Category[pBnk.Category].Qualif[0].NbRound;
			if (m_Davis[1].NbRound >= pDavis.NbRound)
				m_Davis[1].NbRound = pDavis.NbRound - 1;
			m_Davis[1].NbTeam = (pDavis.NbTeam >> 1) << m_Davis[1].NbRound;

			if (m_Global.YearIndex == 0 || m_Davis[1].RoundToMatch[0] == -1)
			{ // the first year, the game forgot to fill in the countries
				if (m_Global.YearIndex != 0)
					Debug.Log("Info: Davis Cup seems to be corrupted; trying to reset it...\n");
				const bool es_NumTeam = false;   // list are in the form of "L01 = uka"
				// Qualifying team j from the lists lands at index j + HalfTeam. The lower
				// qualifying slots are filled from main first-round losers in the qualifying
				// branch below.
				int HalfTeam = m_Davis[0].NbTeam >> 1;

				int[] pNbCountry = GetNbPlayerByCountry(es_NumTeam);
				var pList = m_DavisCupCountryList[m_WTA ? 1 : 0];

				for (int i = 0; i < m_NbCountry; i++)
					m_Country[i].InDavis = false;
				foreach (var t in pDavis.Team)
					t.Clear();
				foreach (var t in m_Davis[1].Team)
					t.Clear();

				// Pass 0 reads the configured country lists for every slot. Pass 1 fills the slots
				// still at -1 with the country of the best-ranked AI player whose country is not
				// yet in and has at least two players.
				for (int Time = 0; Time < 2; Time++)
				{
					for (int j = 0; j < Mathf.Max(pDavis.NbTeam, m_Davis[1].NbTeam >> 1); j++)
					{
						// Slot j reads key L01, L02 and so on. A missing key passes a placeholder
						// name to GetCountryNum.
						string key = "L" + (j + 1).ToString("D2");
						for (var QualMain = 0; QualMain < 2; QualMain++)
						{
							// The qualifying lists cover only half the qualifying teams.
							if (j >= (m_Davis[QualMain].NbTeam >> QualMain))
								continue;
							if (Time == 0)
							{ //// first (all main draw) ////
								CTooIni.CEntry d;
								string s;
								if (pList[QualMain].TryGetValue(key, out d))
								{
									s = d.m_Value;
								}
								else
								{
									s = "--No Davis Cup Country List '" + key + "'--";
								}
								int Country = GetCountryNum(s, EFindCountry.e_FC_Code2L, "unknown");

								// Duplicate countries, and countries with fewer than two players,
								// get a warning and leave the slot empty for pass 1.
								if (m_Country[Country].InDavis)
									Debug.LogWarningFormat("Warning: Country {0} ({1}) is more than once in Davis Cup !\n", m_Country[Country].pName, m_Country[Country].pCode3L);
								else if (pNbCountry[Country] < 2)
									Debug.LogWarningFormat("Warning: Country {0} ({1}) doesn't have enough players to play Davis Cup ({2:D} player) !\n", m_Country[Country].pName, m_Country[Country].pCode3L, pNbCountry[Country]);
								else
								{
									m_Davis[QualMain].Team[j + QualMain * HalfTeam].Country = (short)Country;
									m_Country[Country].InDavis = true;
								}
							}
							else if (m_Davis[QualMain].Team[j + QualMain * HalfTeam].Country == -1)
							{ //// second (other, ban = 2) ////
								int Index = 0;
								for (; Index < m_NbPlayerActive; Index++)
								{
									int PlayerNum = m_SortedPlayer[0][Index].r2p[(int)(sbyte)es_DavisTour][0][0];   // who is the best
									int Country = GetPlayerBnk(PlayerNum).Country;

									if (!IsHuman(PlayerNum) && !m_Country[Country].InDavis && pNbCountry[Country] >= 2)
									{
										m_Davis[QualMain].Team[j + QualMain * HalfTeam].Country = (short)Country;
										m_Country[Country].InDavis = true;
										break;
									}
								}
								// With no eligible country left, the game logs the shortfall and
								// quits.
								if (Index >= m_NbPlayerActive)
								{
									Debug.LogErrorFormat("Error: Not enough countries to fill Team Cup Draw- Need {0:D} for Main / {1:D} for Qualies, coz {2:D} rounds\n", m_Davis[0].NbTeam, m_Davis[1].NbTeam / 2, pDavis.NbRound);
									CGameSys.m_pCurrent.Exit(EStatus.e_Status_Quit);
								}
							}
						}
					}
				}
			}
			else
			{ // Davis from previous year
				// Next year's main teams are the champion, found as Player[0] of the entry past
				// the final, then the losers of rounds NbRound-1 down to 1, then the winners of
				// the last qualifying round. With 16 teams that is 1 + 1 + 2 + 4 kept from the
				// main draw plus 8 from qualifying.
				int Match = pDavis.RoundToMatch[pDavis.NbRound];
				int Team = pDavis.Match[Match].Player[0];
				m_NewYearCountry[0] = pDavis.Team[Team].Country;
				Count = 1;
				for (int Round = pDavis.NbRound - 1; Round >= 1; Round--)
				{
					Match = pDavis.RoundToMatch[Round];
					NbMatch = 1 << (pDavis.NbRound - Round - 1);
					for (int MatNum2 = 0; MatNum2 < NbMatch; MatNum2++)
					{
						var pMatch = pDavis.Match[Match + MatNum2];
						// Winner ^ 1 selects the losing side.
						Team = pMatch.Player[(int)(sbyte)pMatch.Winner ^ 1];
						m_NewYearCountry[Count] = pDavis.Team[Team].Country;
						Count++;
					}
				}
				Match = m_Davis[1].RoundToMatch[m_Davis[1].NbRound - 1];
				NbMatch = 1 << (pDavis.NbRound - 1);
				for (int MatNum2 = 0; MatNum2 < NbMatch; MatNum2++)
				{
					var pMatch = m_Davis[1].Match[Match + MatNum2];
					Team = pMatch.Player[pMatch.Winner];
					m_NewYearCountry[Count] = m_Davis[1].Team[Team].Country;
					Count++;
				}
				CAssert.Check(Count == pDavis.NbTeam, string.Empty);

				foreach (var t in pDavis.Team)
					t.Clear();
				for (int i = 0; i < pDavis.NbTeam; i++)
					pDavis.Team[i].Country = (short)m_NewYearCountry[i];

				// Next year's qualifying keeps its own losers from every round, skipping empty
				// sides (-1), and places them starting at index main NbTeam / 2. With 16
				// qualifying teams and one round, the 8 losers go to slots 8–15.
				Count = 0;
				for (int Round = m_Davis[1].NbRound - 1; Round >= 0; Round--)
				{
					Match = m_Davis[1].RoundToMatch[Round];
					NbMatch = pDavis.NbTeam >> 1 << (m_Davis[1].NbRound - Round - 1);

					for (int MatNum2 = 0; MatNum2 < NbMatch; MatNum2++)
					{
						var pMatch = m_Davis[1].Match[Match + MatNum2];
						Team = pMatch.Player[(int)(sbyte)pMatch.Winner ^ 1];
						if (Team > -1)
						{
							m_NewYearCountry[Count] = m_Davis[1].Team[Team].Country;
							Count++;
						}
					}
				}

				foreach (var t in m_Davis[1].Team)
					t.Clear();
				NbMatch = m_Davis[1].NbTeam >> 1;
				CAssert.Check(Count == NbMatch, string.Empty);
				Count = m_Davis[0].NbTeam >> 1;
				for (int MatNum2 = 0; MatNum2 < NbMatch; MatNum2++)
					m_Davis[1].Team[MatNum2 + Count].Country = (short)m_NewYearCountry[MatNum2];
			}
			// Humans who planned this event but whose country is in neither list take qualifying
			// slots, counting down from index NbTeam / 2 - 1. The search scans 128 entries of both
			// team arrays.
			Count = m_Davis[1].NbTeam >> 1;

			for (int i = 0; i < m_NbPlayerHuman; i++)
			{
				var pTour = GetHumanTour(i);
				var pBnk2 = GetHumanBnk(i);

				if (TournamentPlanned(pTour, pBnk.Week) == pEvent.BnkNum)
				{
					int j = 0;
					for (; j < 128; j++)
					{
						if (pBnk2.Country == pDavis.Team[j].Country || pBnk2.Country == m_Davis[1].Team[j].Country)
							break;
					}
					if (j == 128)
					{
						Count--;
						m_Davis[1].Team[Count].Country = pBnk2.Country;
					}
				}
			}
			NewYear = true;
		}
		else if (pEvent.Qualif && pDavis.Round == -1)
		{ // set winners of qualies
			// Each main first-round match gives its Winner ^ 1 side to the next low qualifying
			// slot.
			int Match = m_Davis[0].RoundToMatch[0];
			NbMatch = 1 << (m_Davis[0].NbRound - 1);
			for (int j = 0; j < NbMatch; j++)
			{
				var pMatch = m_Davis[0].Match[Match + j];
				int Team = pMatch.Player[pMatch.Winner ^ 1];
				pDavis.Team[j].Country = m_Davis[0].Team[Team].Country;
			}
			NewYear = true;
		}
		Debug.Log("MakeDavis - 2");
		if (NewYear)
		{
			// RoundToMatch becomes the cumulative match offset of each round. 16 teams over 4
			// rounds give 0, 8, 12, 14, 15. Round counts down, so NbRound - Round is the index of
			// the round being played.
			FillDavisCupDraw(pEvent);
			pDavis.Round = pDavis.NbRound;
			NbMatch = 0;
			for (int i = 0; i <= pDavis.NbRound; i++)
			{
				pDavis.RoundToMatch[i] = (short)NbMatch;
				NbMatch += pDavis.NbTeam >> (i + 1);
			}
			Debug.Log("MakeDavis - 3");
		}
		// Each tie gives four matches in category 0 and one in category 1, and the draw halves
		// with each round played. In round one, 16 teams give Draw 64 (32 matches) in category 0
		// and Draw 16 in category 1; the next round gives 32 and 8.
		NbMatch = (pDavis.NbTeam >> 1) * (c == 0 ? 4 : 1);
		if (pEvent.Qualif && pDavis.Round > 1)
			NbMatch >>= 1;
		pBnk.NbRound[c] = 1;
		pBnk.DirectDraw[c] = pBnk.Draw[c] = (short)((NbMatch * 2) >> (pDavis.NbRound - pDavis.Round));
		pDavis.Playing[c] = SDavisCup.EPlaying.e_Yes;
		pEvent.NbRound = pEvent.Round = 1;
		pEvent.Draw = pBnk.Draw[c];
		pEvent.NbMatch = (short)(pEvent.Draw >> 1);
		int pMatch2 = pDavis.RoundToMatch[pDavis.NbRound - pDavis.Round];
		int NbTeam = (pDavis.NbTeam >> (pDavis.NbRound - pDavis.Round));
		// The setting comes from the Intern INI section and defaults to m_NbGround. A value of 20
		// or more enables TemRandom(5) grounds and the stadium search.
		int NbGround = CToo.m_Ini.GetInt("Intern", "AutoNbCourt", CGame.m_NbGround, true);
		bool AutoNbCourt = NbGround >= 20;

		if (!pEvent.Qualif)
		{
			CArray.Clear(m_HumanNotRankedWellEnough[c]);
		}
		for (int MatNum = 0; MatNum < NbTeam; MatNum++)
		{
			// Later qualifying rounds skip ties that have a -2 side.
			if (pEvent.Qualif && pDavis.Round > 1)
			{	// qual take winner of tier, other take runner-up
				while (true)
				{
					var Tie = pDavis.Match[pMatch2 + (MatNum >> 1)];
					if (Tie.Player[0] != -2 && Tie.Player[1] != -2)
						break;
					if (++MatNum >= NbTeam)
						break;
				}
				if (MatNum >= NbTeam)
					break;
			}
			int NbHp = 0;
			// MatNum >> 1 picks the tie and MatNum & 1 its side, so teams 0 and 1 meet in the
			// round's first tie.
			SDavisCup.STeam Team = pDavis.Team[pDavis.Match[pMatch2 + (MatNum >> 1)].Player[MatNum & 1]];
			for (int j = 0; j < m_NbPlayerActive; j++)
			{
				int TourNum = m_SortedPlayer[0][j].r2p[(int)(sbyte)es_DavisTour][c][0];

				if (!IsHuman(TourNum))
					continue;
				var pTour = GetPlayerTour(TourNum);
				var pBnk2 = GetPlayerBnk(TourNum);

				// Humans of the team's country who planned this event take slots c*2 and c*2+1. A
				// third such human is flagged as not ranked well enough. One with 4 or more
				// recovering days and efficiency at or below 0.97 gets the injury menu instead.
				if (TournamentPlanned(pTour, pBnk.Week, c) == pEvent.BnkNum
					&& pBnk2.Country == Team.Country)
				{
					if (NbHp >= 2)
					{
						pTour.TournamentBnk = -1;	// Not Ranked Well Enough
						m_HumanNotRankedWellEnough[c][pTour.HumanNum] = true;
					}
					else if (GetNbRecoveringDay(pTour.TourNum, false, true) < 4 || GetHumanExtra(pTour).GetPlayEfficiency() > 0.97f)
					{
						Team.Player[NbHp + c * 2] = pBnk2.TourNum;
						NbHp++;
						pTour.TournamentBnk = pEvent.BnkNum;
						pTour.Compet[c].TrnInWeek = (sbyte)TrnInWeek;
						SetCountryPartner(pTour.HumanNum, false);
					}
					else
					{
						WaitForMenu(EMenu.e_Menu_CantPlayCozInjury, -1, c, pTour.TourNum, pEvent.BnkNum, 0, false);
					}
				}
			}

			// make sure best player is in position 0
			if (NbHp == 2 && GetPlayerTour(Team.Player[0 + c * 2]).Compet[c].Rank[(int)(sbyte)es_DavisTour][0].Index < GetPlayerTour(Team.Player[1 + c * 2]).Compet[c].Rank[(int)(sbyte)es_DavisTour][0].Index)
				CToo.Swap(ref Team.Player[0 + c * 2], ref Team.Player[1 + c * 2]);

			// pTourNumFirst keeps the human count. AI picks may add up to two more, and any pick
			// past the second replaces a human.
			int pTourNumFirst = NbHp;

			GetBestPlayerInCountry(es_DavisTour, c, 2, m_DavisBestPlayer, m_DavisBestRankPerYear, Team.Country, true);
			for (int j = 0; j < 2 && NbHp < 2 + pTourNumFirst; j++)
			{
				int TourNum = m_DavisBestPlayer[j];

				if (TourNum == -1)
					continue;
				var pTour = GetPlayerTour(TourNum);

				if (NbHp >= 2)
				{
					// The AI candidate takes the human's slot NbHp & 1 only if it is clearly
					// better. AI Pos 10 against human Pos 40 passes the first test, since 10 × 1.2
					// + 5 = 17 < 40. Pow is then 1.2 × 20 / 50 = 0.48, so the AI reputation must
					// exceed 0.48 times the human's.
					int OtherTourNum = Team.Player[(NbHp & 1) + c * 2];
					var pOtherTour = GetPlayerTour(OtherTourNum);
					CAssert.Check(pOtherTour.Human, string.Empty);
					float Pow = 1.2f * (pTour.Compet[c].Rank[(int)(sbyte)es_DavisTour][0].Pos + 10) / (pOtherTour.Compet[c].Rank[(int)(sbyte)es_DavisTour][0].Pos + 10);
					if (pTour.Compet[c].Rank[(int)(sbyte)es_DavisTour][0].Pos * 1.2f + 5 < pOtherTour.Compet[c].Rank[(int)(sbyte)es_DavisTour][0].Pos
						&& pTour.Compet[c].Reputation > pOtherTour.Compet[c].Reputation * Pow)
					{
						pOtherTour.TournamentBnk = -1;	// Not Ranked Well Enough
						pOtherTour.Compet[c].TrnInWeek = -1;
						m_HumanNotRankedWellEnough[c][pOtherTour.HumanNum] = true;
						Team.Player[(NbHp & 1) + c * 2] = (short)TourNum;
					}
					else
					{
						continue;
					}
				}
				else
					Team.Player[NbHp + c * 2] = (short)TourNum;
				CAssert.Check(pTour.Compet[c].PlayFlag == 0 || pTour.Compet[c].Wildcard, string.Empty);
				CAssert.Check(m_pNextIn[c][TourNum] == -1, string.Empty);
				NbHp++;
				// The picked AI player is withdrawn from other events this week; category 1 makes
				// two calls, with arguments 0 and 1.
				if (c == 0)
					RemovePlayerFromTournament(TourNum, ECatType.e_Davis, 2, -1, true, pEvent.BnkNum);
				else
				{
					RemovePlayerFromTournament(TourNum, ECatType.e_Davis, 0, -1, false, pEvent.BnkNum);
					RemovePlayerFromTournament(TourNum, ECatType.e_Davis, 1, -1, true, pEvent.BnkNum);
				}
				pTour.TournamentBnk = pEvent.BnkNum;
				pTour.Compet[c].TrnInWeek = (sbyte)TrnInWeek;
			}
			// With fewer than two players, fit humans of the country who did not plan this event
			// are drafted. They get a menu when they planned no category of it.
			if (NbHp < 2)
			{
				for (int j = 0; j < m_NbPlayerHuman && NbHp < 2; j++)
				{
					var pTour = GetHumanTour(j);
					var pBnk2 = GetHumanBnk(j);

					if (TournamentPlanned(pTour, pBnk.Week, c) != pEvent.BnkNum
						&& pBnk2.Country == Team.Country
						&& GetNbRecoveringDay(pTour.TourNum, false, true) < 4)
					{
						RemovePlayerFromTournament(pBnk2.TourNum, ECatType.e_Davis, 2, -1, true, pEvent.BnkNum);
						Team.Player[NbHp + c * 2] = pBnk2.TourNum;
						NbHp++;
						if (TournamentPlanned(pTour, pBnk.Week) != pEvent.BnkNum)
							WaitForMenu(EMenu.e_Menu_NeededForDavis, TrnInWeek, c, pBnk2.TourNum, 0, 0);
						pTour.TournamentBnk = pEvent.BnkNum;
						pTour.Compet[c].TrnInWeek = (sbyte)TrnInWeek;
					}
				}
			}
			CAssert.Check(NbHp >= 2 && NbHp <= 2 + pTourNumFirst, string.Empty);

			if (c == 0 && NbHp >= 2)
			{
				// make sure best player is in position 0
				if (GetPlayerTour(Team.Player[0]).Compet[c].Rank[(int)(sbyte)es_DavisTour][0].Index > GetPlayerTour(Team.Player[1]).Compet[c].Rank[(int)(sbyte)es_DavisTour][0].Index)
					CToo.Swap(ref Team.Player[0], ref Team.Player[1]);
				// Skill 18 of both players, taken as fractions, is summed. Above 0.8 the team has
				// a (sum − 0.8) × 2 chance of ground 0. Skills 50 and 45 give 0.95, so a 30%
				// chance.
				float TourHpEff = GetPlayerBnk(Team.Player[0]).Skill[18] * 0.01f
								+ GetPlayerBnk(Team.Player[1]).Skill[18] * 0.01f;
				if (TourHpEff > 0.8f && TemRandom() < (TourHpEff - 0.8f) * 2)
				{	// weather sorry, only play indoor
					Team.Ground = 0;
				}
				else
				{
					// At most two draws are made to avoid ground 1, and the second draw is kept
					// whatever it is.
					for (int j = 0; j < 2; j++)
					{
						if (AutoNbCourt)
							Team.Ground = (short)TemRandom(5);
						else
							Team.Ground = (short)TemRandom(CGame.m_NbGround);
						if (Team.Ground != 1)
							break;
					}
				}
				if (AutoNbCourt)
					FindStadiumInCountry(Team, NbGround);
			}
			if (NbHp >= 2)
			{
				RaiseMoral(Team.Player[c * 2], 3, 100, ESkill.e_Motivation);
				RaiseMoral(Team.Player[c * 2 + 1], 3, 100, ESkill.e_Motivation);
			}
		}
		Debug.Log("MakeDavis - 4");
		int dim;
		// Fills the event's per-round match offsets; with NbRound 1 these are 0 and NbMatch.
		for (int i = dim = 0; i <= pEvent.NbRound; pEvent.RoundToMatch[i] = ((short)dim), dim += (pEvent.NbMatch >> i++)) ;
		int Match1 = pDavis.RoundToMatch[pDavis.NbRound - pDavis.Round];
		pMatch2 = Match1;
		// Every event match maps back to its tie, and unmapped entries stay -1.
		CArray.Fill(pDavis.TrnToDavisMatch[c], (short)-1, -1);

		if (c == 0)
		{
			pDavis.RoundToVirtualTrnBnk[pDavis.NbRound - pDavis.Round] = (short)GetTrnVirtualNum(pEvent.BnkNum);
			// Event matches MatNum and MatNum+1 are one tie's two rubbers. At the halfway point
			// pMatch2 restarts, so each tie gets a second pair. With 8 ties and 32 matches,
			// matches 0–15 pair A0–B1 and A1–B0, and 16–31, after the swap, pair A0–B0 and A1–B1.
			for (int MatNum = 0; MatNum < pEvent.NbMatch; MatNum += 2, pMatch2++)
			{
				if (MatNum == pEvent.NbMatch >> 1)
				{ // used for make most of qual back to back
					pMatch2 = pDavis.RoundToMatch[pDavis.NbRound - pDavis.Round];
				}
				if (pEvent.Qualif && pDavis.Round > 1)
				{	// qual take winner of tier, other take runner-up
					// Placeholder ties are skipped up to twice NbMatch past the round's first tie;
					// the loop header still advances pMatch2.
					while ((pDavis.Match[pMatch2].Player[0] == -2 || pDavis.Match[pMatch2].Player[1] == -2) && pMatch2 < (pEvent.NbMatch << 1) + Match1)
						pMatch2++;
					if (pMatch2 >= (pEvent.NbMatch << 1) + Match1)
						continue;
				}
				SDavisCup.STeam Player0 = pDavis.Team[pDavis.Match[pMatch2].Player[0]];
				SDavisCup.STeam Player1 = pDavis.Team[pDavis.Match[pMatch2].Player[1]];
				pEvent.Match[MatNum].Player[0] = Player0.Player[0];
				pEvent.Match[MatNum].Player[1] = Player1.Player[1];
				pEvent.Match[MatNum + 1].Player[0] = Player0.Player[1];
				pEvent.Match[MatNum + 1].Player[1] = Player1.Player[0];
				if (MatNum >= pEvent.NbMatch >> 1)
					CToo.Swap(ref pEvent.Match[MatNum].Player[1], ref pEvent.Match[MatNum + 1].Player[1]);
				else
				{
					CArray.Fill2d(pDavis.Match[pMatch2].Score, (sbyte)-1);
					pDavis.Match[pMatch2].Score[0][0] = pDavis.Match[pMatch2].Score[0][1] = 0;
					pDavis.Match[pMatch2].Round = (sbyte)(pDavis.NbRound - pDavis.Round);
					CAssert.Check(Player0.Ground >= 0 && Player1.Ground >= 0, string.Empty);

					// The host is drawn by coin flip, only in the first half. The guest takes the
					// host's ground, so Player0.Ground below is the host's, and a Host of false on
					// the match marks Player0 as host.
					if (TemRandom() < 0.5f)
					{
						pDavis.Match[pMatch2].Host = false;
						Player0.Host = true;
						Player1.Ground = Player0.Ground;
						Player1.Host = false;
					}
					else
					{
						pDavis.Match[pMatch2].Host = true;
						Player1.Host = true;
						Player0.Ground = Player1.Ground;
						Player0.Host = false;
					}
					pEvent.Ground[MatNum >> 1] = Player0.Ground;
					pEvent.Stadium[MatNum >> 1] = Player0.Stadium;
				}
				pDavis.TrnToDavisMatch[c][MatNum] = (short)pMatch2;
				pDavis.TrnToDavisMatch[c][MatNum + 1] = (short)pMatch2;
			}
		}
		else
		{
			// Each tie has one match between the slot-2 players, at the host's ground and stadium.
			// Host flags are written only by the category-0 pass, so they hold whatever that pass
			// set.
			for (int MatNum = 0; MatNum < pEvent.NbMatch; MatNum++, pMatch2++)
			{
				if (pEvent.Qualif && pDavis.Round > 1)
				{	// qual take the winner of tie, other take the runner-up
					while ((pDavis.Match[pMatch2].Player[0] == -2 || pDavis.Match[pMatch2].Player[1] == -2) && pMatch2 < (pEvent.NbMatch << 1) + Match1)
						pMatch2++;
					if (pMatch2 >= (pEvent.NbMatch << 1) + Match1)
						break;
				}
				SDavisCup.STeam Player0 = pDavis.Team[pDavis.Match[pMatch2].Player[0]];
				SDavisCup.STeam Player1 = pDavis.Team[pDavis.Match[pMatch2].Player[1]];
				pEvent.Match[MatNum].Player[0] = Player0.Player[2];
				pEvent.Match[MatNum].Player[1] = Player1.Player[2];

				pEvent.Ground[MatNum] = Player0.Host ? Player0.Ground : Player1.Ground;
				pEvent.Stadium[MatNum] = Player0.Host ? Player0.Stadium : Player1.Stadium;

				pDavis.TrnToDavisMatch[c][MatNum] = (short)pMatch2;
			}
		}
		Debug.Log("MakeDavis - 5");
		// Fit humans who planned this week but got no place lose this category's planning flag
		// unless AutoRebook is set. The planned tournament is cleared once neither flag remains. A
		// menu follows only if this category was planned, passing 1 when the human was flagged as
		// not ranked well enough.
		if (pEvent.Qualif || pDavis.Round > m_Davis[1].NbRound)
		{
			for (int i = 0; i < m_NbPlayerHuman; i++)
			{
				var pTour = GetHumanTour(i);
				if (TournamentPlanned(pTour, pBnk.Week, -1) == pEvent.BnkNum
					&& pTour.TournamentBnk != pEvent.BnkNum
					&& GetNbRecoveringDay(pTour.TourNum, false, true) < 4)
				{
					var pExtra = GetHumanExtra(pTour);
					var pPlanning = pExtra.Planning[pBnk.Week];
					bool Single;

					if (c == 0)
					{
						Single = pPlanning.Single;
						if (pExtra.AutoRebook == false)
							pPlanning.Single = false;
					}
					else
					{
						Single = pPlanning.Double;
						if (pExtra.AutoRebook == false)
							pPlanning.Double = false;
					}
					if (!pPlanning.Single && !pPlanning.Double)
						pPlanning.Tournament = -1;
					if (Single)
					{
						WaitForMenu(EMenu.e_Menu_CantEnterEvent, TrnInWeek, c, GetHuman(i), m_HumanNotRankedWellEnough[c][i] ? 1 : 0, 0);
					}
				}
			}
		}
		Debug.Log("MakeDavis - 6");
	}

	/// <summary>
	/// Writes seed indices 0..NbSeed-1 into the Player slots of NbMatch first-round matches so the
	/// top seeds are spread apart. Val = 2^Recurs − 1 − Current pairs each seed with one whose sum
	/// is 2^Recurs − 1. For NbSeed 4 and NbMatch 4, match 0 top gets 0, match 3 bottom gets 1,
	/// match 2 top gets 2 and match 1 bottom gets 3.
	/// </summary>
	internal void PlaceSeed(int NbSeed, int NbMatch, SMatch[] pMatch, int Index = 0, int Recurs = 0, bool Down = false, int Current = 0)
	{
		int Seed = (1 << Recurs) - 1;
		int Val = Seed - Current;

		if (Val >= NbSeed)
			return;
		if (NbMatch == 0) // avoid loop
			return;

		if (!Down)
			pMatch[Index].Player[0] = (short)Val;
		else
			pMatch[Index + NbMatch - 1].Player[1] = (short)Val;

		// After the first level each step halves the range: one call covers the upper half from
		// Index + NbMatch, the other keeps Index, and Current carries the seed the next one pairs
		// with.
		Recurs++;
		if (Recurs > 1)
		{
			NbMatch >>= 1;
			PlaceSeed(NbSeed, NbMatch, pMatch, Index + NbMatch, Recurs, false, Down ? Val : Current);
		}
		PlaceSeed(NbSeed, NbMatch, pMatch, Index, Recurs, true, Down ? Current : Val);
	}


	/// <summary>
	/// With NbRound given, DrawSize is rounded up to a multiple of 2^NbRound and then halved. For
	/// DrawSize 28 and NbRound 3, Mask is 7 and (28 + 7) &amp; ~7 = 32, giving 16 matches; + binds
	/// before &amp; here.
	/// </summary>
	internal int GetNb1stRoundMatch(int DrawSize, int NbRound = 0)
	{
		if (NbRound != 0)
		{
			int Mask = (1 << NbRound) - 1;

			return (DrawSize + Mask & ~Mask) >> 1;
		}
		// Here - binds before <<, so the result is 1 shifted by one less than
		// CMath.Log2Int(DrawSize - 1).
		return 1 << CMath.Log2Int(DrawSize - 1) - 1;
	}
}
