/*
 * Menu-side tour helpers: they map draw rounds to display rows and fill ini sections with a
 * player's career review. They also find the ranking page holding the first human, step a ranking
 * slider across players, and convert between bank tournaments, the week's tournament slots and a
 * flat index in which a Davis round expands to several entries. The menu-action methods read their
 * parameters from Action.pCfg and store their result with SetValue(…, -1). GetNbTournament and
 * GetDrawIndex set m_MenuDraw.Mode, which GetTournament reads; GetTournament also sets
 * m_MenuDraw.SubDraw. GetTrnVirtualNum and the bank branch of GetTournament share the Davis
 * block-size formula and invert each other.
 */
using UnityEngine;

/* -------------------------------- *
 *          CWorldTour
 * -------------------------------- */
partial class CWorldTour
{
	/// <summary>
	/// Turns a draw round into a display row: a negative Round gives -1 and Bronze gives 23.
	/// Qualifying rounds land from row 12 upward, late main-draw rounds are renumbered to end at
	/// row 9, and other rounds pass through unchanged. Davis round counts replace the bank ones
	/// when the category is Davis or DavisDraw is set.
	/// </summary>
	internal int GetDisplayRound(int Round, bool Qualif, int c, STournamentBnk BnkTrn, bool DavisDraw = false, int MatchIndexInRound = 0, bool Bronze = false)
	{
		if (Round < 0)
			return -1;

		if (Bronze) { return 23; }
		SCategory Category		= m_Category[(int)BnkTrn.Category];
		// Draws of 64 or more (outside Davis) raise the lowest renumbered late round from 4 to 5,
		// see the last branch.
		bool	BriefDraw		= BnkTrn.Draw[c] >= 64 && (Category.TypeNum != ECatType.e_Davis);
		int		RoundNum		= (Category.TypeNum == ECatType.e_Davis || DavisDraw) ? m_Davis[Qualif ? 1 : 0].NbRound : BnkTrn.NbRound[c];

		if (DavisDraw)
			BriefDraw = m_Davis[Qualif ? 1 : 0].NbTeam >= 64;

		if (Qualif)
		{
			if (Category.TypeNum == ECatType.e_Davis || DavisDraw)
			{
				if (Round == 1)
					return es_NbWeekLookingForCoach;
			}

			// Qualifying round 0 shows as 12; later rounds count down from 15 and are shifted by
			// the qualifying round count, e.g. Round 1 with 3 qualifying rounds gives 15 - 1 + 3 =
			// 17.
			if (Round == 0)
				Round = 12;
			else
			{
				Round = 15 - Round;
				if (DavisDraw)
					Round += RoundNum;
				else
					Round += Category.Qualif[c].NbRound;
			}
		}
		else if (!DavisDraw && (Round == 1 && MatchIndexInRound == 1))
			Round = 14;
		else if (!DavisDraw && Category.Group != 0 && (RoundNum - Round) <= 0 && Round < 7)	// cf loser group display, last week
		{
			int Offset = BnkTrn.Draw[c] / 2 - 2;
			Round = 9 - (RoundNum + Offset - Round);
		}
		else if (Round > 3 + (BriefDraw ? 1 : 0) && Round <= 7)
			Round = 9 - (RoundNum - Round);
		else if (Round == -1)
			Round = 11;

		return Round;
	}

	/// <summary>
	/// Writes a player's review into the ini section named by param 5. Params: 0 player, 1 type
	/// 0..3 (2 and 3 write per-category tables, 0 and 1 write totals; parity picks the review
	/// slot), 2 competition bit, 3 tour, 4 calendar year.
	/// </summary>
	internal void GetPlayerReview(CMenuItem.SAction Action)
	{
		int			Num			= Mathf.Clamp(Action.pCfg.GetInt(0), 0, m_NbPlayerTotal - 1);
		int			Type		= Mathf.Clamp(Action.pCfg.GetInt(1), 0, 3);
		int			Compet		= Action.pCfg.GetInt(2) & 1;
		// Calendar year becomes an index from the start year, clamped to 0..current index.
		int			Year		= Mathf.Clamp(Action.pCfg.GetInt(4) - m_Global.StartYear, 0, m_Global.YearIndex);
		string		SecName		= Action.pCfg.GetString(5);
		ETour		Tour		= (ETour)(sbyte)Mathf.Clamp(Action.pCfg.GetInt(3), 0, 1);
		bool		Title		= Type >= 2;

		CTooIni.CSection	Sec = CToo.m_Ini.FindSection(SecName, true);
			
		Type %= 2;
		// For a past year with type 0, RebuildPlayerCareer recomputes the career and m_MenuReview
		// and m_MenuCareer then supply the values instead of the player's stored review.
		bool UseMenuCareer = (Type == 0) && (Year != m_Global.YearIndex) ? true : false;
		if (UseMenuCareer) 
			RebuildPlayerCareer(Num, Year, Compet);		

		SPlayerTour 	PlayerTour	= GetPlayerTour(Num);
		SReview			Review		= UseMenuCareer ? m_MenuReview[(int)Tour][Compet] : PlayerTour.Compet[Compet].Review[(int)Tour][Type];
		int				i;

		// Titres
		if (Title)
		{
			// Ten categories each, keyed by the texts for TitleCat01..TitleCat10, WinCat01.. and
			// LossCat01...
			for (i = 0; i < 10; i++)
			{
				string	pTxt = "TitleCat" + (i + 1).ToString("D2");
				Sec.SetValue(CMenuManagerSys.GetIniText(pTxt), Review.NbTitle[i], CToo.m_Ini);
			}
			for (i = 0; i < 10; i++)
			{
				string	pTxt = "WinCat" + (i + 1).ToString("D2");
				Sec.SetValue(CMenuManagerSys.GetIniText(pTxt), Review.NbWin[i], CToo.m_Ini);
			}
			for (i = 0; i < 10; i++)
			{
				string	pTxt = "LossCat" + (i + 1).ToString("D2");
				Sec.SetValue(CMenuManagerSys.GetIniText(pTxt), Review.NbLoss[i], CToo.m_Ini);
			}
		}
		else
		{
			int NbWin		= 0;
			int NbLoss		= 0;
			int AtpTitles	= 0;
			int OtherTitles = 0;
			int LastATP;
						
			for (i = 0; i < 10; i++)										/* Victoires */
				NbWin += Review.NbWin[i];
			Sec.SetValue("Wins", NbWin, CToo.m_Ini);
			
			for (i = 0; i < 10; i++)										/* Défaites */
				NbLoss += Review.NbLoss[i];
			Sec.SetValue("Losses", NbLoss, CToo.m_Ini);
			
			// Categories below this limit count as main titles and the rest up to 9 as other
			// titles; a limit of 4 sums 0..3 against 4..9.
			LastATP = (int)GetMainTournamentTypeRankLimit(Tour);
			for (i = 0; i < LastATP; i++)									/* Titres ATP */
				AtpTitles += Review.NbTitle[i];
			Sec.SetValue("AtpTitles", AtpTitles, CToo.m_Ini);
			
			for (i = LastATP; i <= 9; i++)									/* Autres titres */
				OtherTitles += Review.NbTitle[i];
			Sec.SetValue("OtherTitles", OtherTitles, CToo.m_Ini);
		}

		Sec.SetValue("Prize", Review.Gain, CToo.m_Ini);						// Prix gagné
		Sec.SetValue("PrizeF", CToo.FormatNumber(Review.Gain, " $"), CToo.m_Ini);
		// The rank slot is the opposite of the review type: review 0 reads rank 1 and review 1
		// reads rank 0. Rank is written 1-based.
		Type = (Type != 0) ? 0 : 1;

		if (UseMenuCareer) 
			Sec.SetValue("Rank", m_MenuCareer[0].Pos[(int)Tour][0] + 1, CToo.m_Ini);	// Position au classement
		else 
			Sec.SetValue("Rank", PlayerTour.Compet[Compet].Rank[(int)Tour][Type].Pos + 1, CToo.m_Ini);	// Position au classement
	}

	/// <summary>
	/// Stores the first row of the ranking page that holds the first human, using param 2 as rows
	/// per page: a human at row 23 with 10 rows gives 20. Stores 0 when none is found; a nonzero
	/// group param stores nothing.
	/// </summary>
	internal void Get1stHumanRankPage(CMenuItem.SAction Action)
	{
		int Compet = Action.pCfg.GetInt(0) & 1;								/* Senior ou Vétéran */
		int Type   = Action.pCfg.GetInt(1) & 1;								/* Live ou Points */
		int Group  = Action.pCfg.GetInt(3);
		ETour Tour = (ETour)(sbyte)Mathf.Clamp(Action.pCfg.GetInt(4), 0, 1);								/* Tour ATP */
	
		if (Group != 0)
			return;
		// Competition 1 with type 1 lists race teams; the scan stops at an empty row or a team
		// missing a player, and either player being human counts.
		if (Compet == 1 && Type == 1)
		{
			int		i;
			for (i = 0; i < es_MaxTeamRace; i++)
			{
				if (m_SortedPlayer[0][i].r2p[(int)Tour][Compet][Type] == -1)
				{
					// Forcing i to the end makes the check after the loop store page 0.
					i = es_MaxTeamRace;
					break;
				}
				SRaceTeam	Team = m_TeamRace[(int)Tour][m_SortedPlayer[0][i].r2p[(int)Tour][Compet][Type]];

				if (Team.p0 == -1 || Team.p1 == -1)
				{
					i = es_MaxTeamRace;
					break;
				}

				if (IsHuman((int)Team.p0) || IsHuman((int)Team.p1))
				{
					int		DispNb = Action.pCfg.GetInt(2);
					Action.pCfg.SetValue(i - (i % DispNb), -1);
					break;
				}
			}
			if (i == es_MaxTeamRace)
				Action.pCfg.SetValue(0, -1);
		}
		else
		{
			int		i;
			for (i = 0; i < m_NbPlayerActive; i++)
			{
				int			Num		= m_SortedPlayer[0][i].r2p[(int)Tour][Compet][Type];

				if (IsHuman(Num))
				{
					int		DispNb = Action.pCfg.GetInt(2);
					Action.pCfg.SetValue(i - (i % DispNb), -1);
					break;
				}
			}
			if (i == m_NbPlayerActive)
				Action.pCfg.SetValue(0, -1);
		}
	}

	/// <summary>
	/// Slider handler that steps the ranked player shown by a menu item. The Cfg value holds a
	/// player number; params are 3 competition, 4 ranking type, 5 tour, 6 skip flag and optional 7
	/// sorting mode. The chosen player number is written back.
	/// </summary>
	internal void SlideRankedPlayer(CMenuItem pItem, ref int ActionNum, int Way, ref bool Ret, ref int Sound)
	{
		CMenuItem.SAction		Action				= pItem.m_pAction[ActionNum];
		int						Num					= Action.pCfg.GetInt(-1);					// Num du joueur
		int						Compet				= Action.pCfg.GetInt(3);
		int						Type				= Action.pCfg.GetInt(4);
		bool					Skip				= Action.pCfg.GetBool(6);					// skip les joueurs non affichés dans le classement
		int						FirstPlayer			= Num;
		int						LastPlayer			= -1;
		int						ReloadPlayer;
		ETour					Tour				= (ETour)(sbyte)Mathf.Clamp(Action.pCfg.GetInt(5), 0, 1);			// Tour ATP
		EGetPlayerRankingInfo	RankSorting			= (Action.pCfg.m_NbParam > 7 ? (EGetPlayerRankingInfo) Action.pCfg.GetInt(7) : EGetPlayerRankingInfo.e_GPRI_ShowDefault);
		bool					First				= true;

		if (Compet == (int)ECompet.e_Compet_Nb) Compet = 0;

		// Sorting first keeps m_SortedPlayer current before indexes are mapped to players.
		SortPlayers(Tour, 0, Compet, Type);
		do
		{
			ReloadPlayer = Num;
			// Filtered or retired lists: the slider moves over slot indexes, so the player is
			// turned into a slot, slid, and turned back; a player not in the list starts at slot
			// 0.
			if (RankSorting == EGetPlayerRankingInfo.e_GPRI_ShowRetiredPlayer ||
						(m_NbFilteredPlayer >= 0 && (Compet != (int)ECompet.e_Compet_Vet || Type != (int)EMood.e_Normal)))
			{
				int		i;

				int		MaxNb;
				short[]	pSlotPlayer;
				if (m_NbFilteredPlayer >= 0)
				{
					MaxNb = m_NbFilteredPlayer;
					pSlotPlayer = m_pFilteredPlayer;
				}
				else
				{
					MaxNb = m_NbRetiredPlayer;
					pSlotPlayer = m_pRetiredPlayer;
				}

				for (i = 0; i < MaxNb; i++)						/* trouve l'index du joueur affiché */
				{
					if (pSlotPlayer[i] == Num)
						break;
				}
				Num = (i < MaxNb) ? i : 0;
				Action.pCfg.SetValue(Num, -1);
				
				CMenuManagerSys.SlideCfg(pItem, ref ActionNum, Way, ref Ret, ref Sound);		/* Valeur affichée sélectionnée (dans Action.Cfg) */
				Num = Action.pCfg.GetInt(-1);													/* num du slot affiché actuellement */
				CAssert.Check(Num >= 0 && Num < MaxNb);
				Num = pSlotPlayer[Num];															/* joueur affiché dans le slot */
			}
			else
			if (Compet == (int)ECompet.e_Compet_Vet && Type == (int)EMood.e_Normal)
			{
				CAssert.Check(Skip == false);
				int		Pos	= GetPlayerTour(Num).Compet[Compet].Rank[(int)Tour][Type].Pos;
				int		First1st = GetPlayerTour(Num).Compet[Compet].Rank[(int)Tour][0].Pos;
				int		i;

				int		BestPos = -1;
				int		BestPos1st = -1;
				for (i = 0; i < m_NbPlayerActive; i++)
				{
					int			Num1		= m_pActivePlayer[i];										// parcours des joueurs actifs
					CAssert.Check(Num1 != -1);
					SPlayerTour	Player		= GetPlayerTour(Num1);
					SRank		Rank		= Player.Compet[Compet].Rank[(int)Tour][Type];
					SRank		senior_Rank	= Player.Compet[Compet].Rank[(int)Tour][0];
					if (Tour == ETour.e_Tour_Junior && !GetPlayerBnk(Num1).Junior) continue;

					// While on a ranked player, unranked candidates are skipped so stepping stays
					// in the ranked part until it runs out.
					if (Rank.Pos == -1 && Pos != -1) continue;

					if (Way >= 0)
					{
						// Forward from an unranked player: the nearest larger type 0 position
						// among unranked players.
						if (Pos == -1)
						{
							if (Rank.Pos == -1 && senior_Rank.Pos > First1st)
							{
								if (BestPos1st == -1 || senior_Rank.Pos < BestPos1st)
								{
									BestPos = Num1;
									BestPos1st = senior_Rank.Pos;
								}
							}
						}
						else
						if (Rank.Pos > Pos || (Rank.Pos == Pos && Num1 > Num))
						{
							if (BestPos1st == -1 || Rank.Pos < BestPos1st || (Rank.Pos == BestPos1st && Num1 < BestPos))
							{
								BestPos = Num1;
								BestPos1st = Rank.Pos;
							}
						}
					}
					else
					{
						if (Pos == -1)
						{
							if (Rank.Pos == -1 && senior_Rank.Pos < First1st)
							{
								if (BestPos1st == -1 || senior_Rank.Pos > BestPos1st)
								{
									BestPos = Num1;
									BestPos1st = senior_Rank.Pos;
								}
							}
						}
						else
						if (Rank.Pos < Pos || (Rank.Pos == Pos && Num1 < Num))
						{
							if (BestPos1st == -1 || Rank.Pos > BestPos1st || (Rank.Pos == BestPos1st && Num1 > BestPos))
							{
								BestPos = Num1;
								BestPos1st = Rank.Pos;
							}
						}
					}
				}
				
				// No neighbour found: wrap around or cross between the ranked and unranked parts.
				if (BestPos == -1)
				{
					if (Way >= 0)
					{
						// Past the last ranked player, jump to the first player in type 0 order
						// who has no veteran rank.
						if (Pos != -1)
						{
							for (i = 0; i < m_NbPlayerActive; i++)
							{
								int		Num1 = m_SortedPlayer[0][i].r2p[(int)Tour][Compet][0];
								if (Tour == ETour.e_Tour_Junior && !GetPlayerBnk(Num1).Junior) continue;

								if (GetPlayerTour(Num1).Compet[(int)ECompet.e_Compet_Vet].Rank[(int)Tour][Type].Pos == -1)
								{
									BestPos = Num1;
									break;
								}
							}
						}

						// Otherwise wrap to the top: a valid first sorted entry indexes m_TeamRace
						// and the lower of its two players is taken; else the lower of the first
						// two type 0 players, or on the junior tour the first junior in that
						// order.
						if (BestPos == -1)
						{
							if (m_SortedPlayer[0][0].r2p[(int)Tour][Compet][Type] != -1)
							{
								SRaceTeam	Team	= m_TeamRace[(int)Tour][m_SortedPlayer[0][0].r2p[(int)Tour][Compet][Type]];
								BestPos = Mathf.Min(Team.p0, Team.p1);
							}
							else
							{
								BestPos = Mathf.Min(m_SortedPlayer[0][0].r2p[(int)Tour][Compet][0], m_SortedPlayer[0][1].r2p[(int)Tour][Compet][0]);
								if (Tour == ETour.e_Tour_Junior) {
									for (i = 0; i < m_NbPlayerActive; i++)
									{
										int		Num1 = m_SortedPlayer[0][i].r2p[(int)Tour][Compet][0];

										if (GetPlayerBnk(Num1).Junior) {
											BestPos = Num1;
											break;
										}
									}
								}
							}
						}
					}
					else
					{
						// Backward keeps the highest veteran position seen. From a ranked player,
						// meeting an unranked one stops the scan and wraps to the last type 0
						// player (last junior on that tour); from an unranked player it reaches
						// the last ranked one.
						for (i = 0; i < m_NbPlayerActive; i++)
						{
							int			Num1 = m_pActivePlayer[i];
							if (Tour == ETour.e_Tour_Junior && !GetPlayerBnk(Num1).Junior) continue;
							int			Pos1		= GetPlayerTour(Num1).Compet[(int)ECompet.e_Compet_Vet].Rank[(int)Tour][Type].Pos;
							
							if (Pos != -1 && Pos1 == -1)
								break;

							if (BestPos1st == -1 || Pos1 > BestPos1st)
							{
								BestPos = Num1;
								BestPos1st = Pos1;
							}
						}
						if (i < m_NbPlayerActive)
						{
							BestPos = m_SortedPlayer[0][m_NbPlayerActive - 1].r2p[(int)Tour][Compet][0];
							if (Tour == ETour.e_Tour_Junior) {
								for (i = m_NbPlayerActive - 1; i >= 0; i--)
								{
									int		Num1 = m_SortedPlayer[0][i].r2p[(int)Tour][Compet][0];

									if (GetPlayerBnk(Num1).Junior) {
										BestPos = Num1;
										break;
									}
								}
							}
						}
					}
				}
				CAssert.Check(BestPos != -1);
				Num = BestPos;
			}
			else
			{
				// Default: the slider runs over rank indexes, so the player becomes an index,
				// slides, and is mapped back through the sorted table.
				Num = GetPlayerTour(Num).Compet[Compet].Rank[(int)Tour][Type].Index;
				if (Num == -1)
				{
					CAssert.Check(false);
					// A player without an index falls back to the top sorted entry.
					Num = m_SortedPlayer[0][0].r2p[(int)Tour][Compet][Type];
				}
				
				Action.pCfg.SetValue(Num, -1);
				CMenuManagerSys.SlideCfg(pItem, ref ActionNum, Way, ref Ret, ref Sound);
				Num = Action.pCfg.GetInt(-1);
				CAssert.Check(Num >= 0 && Num < m_MaxPlayerTotal);
				Num	= Mathf.Clamp(Num, 0, m_MaxPlayerTotal);
				Num	= m_SortedPlayer[0][Num].r2p[(int)Tour][Compet][Type];
				// The first result is kept; when a later skip step lands on it again, the loop
				// ends after a full cycle.
				if (First)
				{
					LastPlayer	= Num;
					First = false;
				}
				else
					if (Num == LastPlayer) break;
			}
		} while (Skip && (GetPlayerTour(Num).Compet[(int)ECompet.e_Compet_Senior_Female].DisplayFlag == false && (Num != FirstPlayer) && (Num != ReloadPlayer)));		// Next Skip not Senior not displayed
		Action.pCfg.SetValue(Num, -1);
	}

	/// <summary>
	/// Counts flat entries for bank tournaments before TrnNum whose week is below MaxWeek: one per
	/// tournament plus extra entries for a Davis round. The bank branch of GetTournament inverts
	/// this.
	/// </summary>
	internal int GetTrnVirtualNum(int TrnNum, int MaxWeek = 53)
	{
		int		Num			= 0;
		// Subtraction binds tighter than the shift: 1 << (NbRound - 1), so 4 rounds give 8.
		int		DavisMaxRound	= 1 << m_Davis[0].NbRound - 1;

		for( int i = 0 ; i < m_NbTournament ; i++ )
		{
			STournamentBnk		BnkTrn		= GetTourBnk( i );
			if (BnkTrn.Week >= MaxWeek) break;
			if (i >= TrnNum) break;

			Num ++;
			SCategory			Category	= m_Category[ (int) BnkTrn.Category ];

			if( Category.TypeNum == ECatType.e_Davis )
			{
				// Outside the second Davis structure a round spans 2^(NbRound - DavisRound - 1)
				// entries: 4 rounds and DavisRound 0 give 8, so 7 are added.
				if (BnkTrn.DavisRound == 0 || BnkTrn.DavisRound > m_Davis[1].NbRound)
					Num += (1 << (m_Davis[0].NbRound - BnkTrn.DavisRound - 1)) - 1;
				else
				{
					// Otherwise DavisMaxRound is shifted by the remaining rounds and halved except
					// for the last one. With DavisMaxRound 8 and m_Davis[1].NbRound 2, round 1
					// gives 16 halved to 8 and round 2 gives 8.
					int Offset	= DavisMaxRound << (m_Davis[1].NbRound - BnkTrn.DavisRound);
					if (BnkTrn.DavisRound != m_Davis[1].NbRound)
						Offset	>>= 1;
					Num += (Offset - 1);
				}
			}
		}
		return Num;
	}

	/// <summary>
	/// Returns how many tournaments the draw menu can page through, stores it as the Cfg value and
	/// sets m_MenuDraw.Mode. Params: 0 mode, 1 week slot 0..1, 2 tour -1..1, 3 compared against the
	/// year index.
	/// </summary>
	internal int GetNbTournament(CMenuItem.SAction Action)
	{
		m_MenuDraw.Mode				= (EDrawOf)Action.pCfg.GetInt(0);
		int	Week					= Mathf.Clamp(Action.pCfg.GetInt(1), 0, 1);
		int	MinWeek					= Action.pCfg.GetInt(3);
		ETour Tour					= (ETour)(sbyte)Mathf.Clamp(Action.pCfg.GetInt(2), -1, 1);
		int	TourNb					= 0;

		if( m_MenuDraw.Mode == EDrawOf.e_Davis )	{ Action.pCfg.SetValue(1, -1); return 1; }

		if( m_MenuDraw.Mode == EDrawOf.e_Orga )
		{
			for (int i = 0; i < es_MaxTournamentPerWeek; i++)										// Recherche du nombre de tournois de la semaine
			{
				STournamentWeek		TourWeek = m_TournamentOfWeek[i][Week];
				
				if( TourWeek.BnkNum != -1 )
				{
					SCategory		pCategory = m_Category[ (int) m_TourBnk[ (int) TourWeek.BnkNum ].Category ];
					if( Tour != ETour.e_Tour_All && pCategory.Tour != Tour ) continue;

					// A Davis round counts Draw/2 entries in week slot 1 and Draw/8 in slot 0:
					// Draw 16 gives 8 or 2.
					if( pCategory.TypeNum == ECatType.e_Davis ) TourNb += TourWeek.Draw / ( (Week == 1) ? 2 : 8 );
					else TourNb ++;
				}
			}

			Action.pCfg.SetValue(TourNb, -1);
			return TourNb;
		}

		// Other modes become bank mode: past years count every week, the current year only up to
		// the current week, since MaxWeek is exclusive.
		m_MenuDraw.Mode	= EDrawOf.e_Bank;
		if (m_Global.YearIndex > MinWeek)
			TourNb = GetTrnVirtualNum(m_NbTournament, 53);
		else
			TourNb = GetTrnVirtualNum(m_NbTournament, m_Global.Week + 1);

		Action.pCfg.SetValue(TourNb, -1);
		return TourNb;
	}

	internal int GetDrawIndex(CMenuItem.SAction Action)								// renvoie le N° du tournoi à afficher, partir du num de tournoi interne
	{
		int		RetNum			= Action.pCfg.GetInt(0);							// wTourNum
		int		BnkNum			= Action.pCfg.GetInt(1);							// wTourBnkNum
		m_MenuDraw.Mode			= (EDrawOf)Action.pCfg.GetInt(2);					// wDrawMode
		int		Week				= Mathf.Clamp(Action.pCfg.GetInt(3), 0, 1);	// wWeek
		bool	Qualif				= Action.pCfg.GetBool(4);						// wQualif
		ETour Tour				= (ETour)(sbyte)Mathf.Clamp(Action.pCfg.GetInt(5), -1, 1);	// wTour
		int		Num				= 0;

		if( m_MenuDraw.Mode == EDrawOf.e_Davis )		{ Action.pCfg.SetValue(0, -1); return 0; }

		// Counts entries of earlier slots with the same tour filter and Davis rule as
		// GetNbTournament until the slot with this BnkNum and Qualif; a Davis slot adds RetNum as
		// its tie. Not found, or bank mode, returns -1 and leaves the Cfg value as it was.
		if( m_MenuDraw.Mode == EDrawOf.e_Orga )
		{
			for (int i = 0; i < es_MaxTournamentPerWeek; i++)							// Recherche du N° du tournoi à afficher
			{
				STournamentWeek		TourWeek = m_TournamentOfWeek[i][Week];
				
				if( TourWeek.BnkNum != -1 )
				{
					SCategory		pCategory = m_Category[ (int) m_TourBnk[ (int) TourWeek.BnkNum ].Category ];
					if( TourWeek.BnkNum == BnkNum && TourWeek.Qualif == Qualif )
					{
						if( pCategory.TypeNum == ECatType.e_Davis ) 
							Num += RetNum;

						Action.pCfg.SetValue(Num, -1);
						return Num;
					}
					else if( Tour == ETour.e_Tour_All || pCategory.Tour == Tour )
					{
						if( pCategory.TypeNum == ECatType.e_Davis )
							Num += TourWeek.Draw / ( (Week == 1) ? 2 : 8 );
						else
							Num ++;
					}
				}
			}
			return -1;
		}

		m_MenuDraw.Mode	= EDrawOf.e_Bank;
		return -1;
	}

	/* sort unordered retired player tab by criteria, avoiding useless work */
	internal void SortRetiredPlayer(int Sort, int c, int CacheH2H)
	{
		// Head-to-head sorts need a cache entry; without one they fall back to name order. With
		// one, an unchanged sort against the same opponent returns at once.
		if (Sort == (int)ERankingSort.e_RS_HeadToHead || Sort == (int)ERankingSort.e_RS_HeadToHeadLoss)
		{
			if (CacheH2H != -1)
			{
				if (Sort == m_RetiredPlayerSort && m_HeadToHeadCacheInfo[CacheH2H].Player == m_RetiredPlayerSortH2H)
					return;
				m_RetiredPlayerSortH2H = m_HeadToHeadCacheInfo[CacheH2H].Player;
			}
			else
			{
				Sort = (int)ERankingSort.e_RS_Name;
				m_RetiredPlayerSortH2H = -1;
			}
		}
		else
			m_RetiredPlayerSortH2H = -1;

		// No work when sort and competition match the previous call.
		if (Sort == m_RetiredPlayerSort && c == m_RetiredPlayerSortCompet)
			return;
		m_RetiredPlayerSort = Sort;
		m_RetiredPlayerSortCompet = c;
		// Exchange sort: slot i is compared with each later slot and swapped when Diff is
		// positive, so after pass i it holds the smallest remaining player. Both entries are
		// reread per j because a swap changes slot i.
		for (int i = 0; i < m_NbRetiredPlayer; i++)
		{
			for (int j = i + 1; j < m_NbRetiredPlayer; j++)
			{
				SPlayerTour	pTourA		= GetPlayerTour(m_pRetiredPlayer[i]);
				SPlayerTour	pTourB		= GetPlayerTour(m_pRetiredPlayer[j]);
				CPlayerBnk	pBankA		= GetPlayerBnk(pTourA.TourNum);
				CPlayerBnk	pBankB		= GetPlayerBnk(pTourB.TourNum);
				int			Diff		= 0;

				switch ((ERankingSort)Sort)
				{
				case ERankingSort.e_RS_Name:
					Diff = string.Compare(pBankA.Name, pBankB.Name, true);
					break;

				case ERankingSort.e_RS_Country:
					Diff = string.Compare(m_Country[(int)pBankA.Country].pName, m_Country[(int)pBankB.Country].pName);
					break;

				case ERankingSort.e_RS_HeadToHead:
				case ERankingSort.e_RS_HeadToHeadLoss:

					SHeadToHead pH2HA = m_pHeadToHeadCache[CacheH2H][(int)pTourA.TourNum];
					SHeadToHead pH2HB = m_pHeadToHeadCache[CacheH2H][(int)pTourB.TourNum];

					// Head-to-head puts more wins first; ties put players who met the opponent
					// ahead of those who never did, then fewer losses. The loss variant puts more
					// losses first, then fewer wins.
					Diff = (Sort == (int)ERankingSort.e_RS_HeadToHead) ? pH2HB.Win - pH2HA.Win : pH2HB.Loss - pH2HA.Loss;
					if (Diff == 0)
					{
						// first pop the duo who have not been played together to the bottom.
						int ATeam = pH2HA.Win + pH2HA.Loss;
						int BTeam = pH2HB.Win + pH2HB.Loss;
						Diff = (BTeam != 0 ? 1 : 0) - (ATeam != 0 ? 1 : 0);
						if (Diff == 0)
							Diff = (Sort == (int)ERankingSort.e_RS_HeadToHead) ? pH2HA.Loss - pH2HB.Loss : pH2HA.Win - pH2HB.Win;
					}
					break;

				case ERankingSort.e_RS_Age:
					// Youngest first.
					Diff = pBankA.GetCurrentAge() - pBankB.GetCurrentAge();
					break;
				}

				// Remaining ties fall to best rank in c, then the Date year value, then name
				// except in country order.
				if (Diff == 0)
				{
					Diff = pTourA.BestRank[c] - pTourB.BestRank[c];
					if (Diff == 0)
					{
						Diff = pBankA.Date[(int)EQuickDate.e_Year] - pBankB.Date[(int)EQuickDate.e_Year];
						if (Diff == 0 && Sort != (int)ERankingSort.e_RS_Country)
							Diff = string.Compare(pBankA.Name, pBankB.Name, true);
					}
				}
				if (Diff > 0)
					CToo.Swap<short>(ref m_pRetiredPlayer[i], ref m_pRetiredPlayer[j]);

			}
		}
	}

	/// <summary>
	/// Returns the week slot or tournament result for menu index n under m_MenuDraw.Mode and sets
	/// m_MenuDraw.SubDraw to the Davis tie inside it.
	/// </summary>
	internal STournamentWeek GetTournament(int n, int c, ETour Tour, bool Qualif, int Year, int Cache = 0)
	{
		int		i;
		bool	DavisDraw = false;

		if (m_MenuDraw.Mode == EDrawOf.e_Davis || n < 0)
		{
			m_MenuDraw.SubDraw = 0;
			CAssert.Check(m_MenuDraw.Mode == EDrawOf.e_Davis);
			return m_TournamentOfWeek[0][0];
		}

		if (m_MenuDraw.Mode == EDrawOf.e_Orga)
		{
			// An index at or above 2 * m_MaxTournament selects by bank number (after subtracting)
			// and Qualif, leaving SubDraw unchanged.
			if (n >= m_MaxTournament * 2) {
				DavisDraw = true;
				n -= m_MaxTournament * 2;
			}
			else
				m_MenuDraw.SubDraw = 0;

			for (i = 0; i < es_MaxTournamentPerWeek; ++i)
			{
				STournamentWeek		TourWeek = m_TournamentOfWeek[i][c];

				if (DavisDraw)
				{
					if (TourWeek.BnkNum == n && TourWeek.Qualif == Qualif)
						break;
					continue;
				}
				if (TourWeek.BnkNum != -1)
				{
					SCategory Category = m_Category[(int)m_TourBnk[(int)TourWeek.BnkNum].Category];
					if (Tour != ETour.e_Tour_All && Category.Tour != Tour) continue;

					// Same walk as GetNbTournament: a Davis slot takes Cs indexes, and an index
					// inside it becomes SubDraw.
					if (Category.TypeNum == ECatType.e_Davis)
					{
						int		Cs = TourWeek.Draw / ((c == 1) ? 2 : 8);

						if (n < Cs)
						{
							m_MenuDraw.SubDraw = n;
							break;
						}

						n -= Cs;
					}
					else
					{
						if (n == 0)
						{
							m_MenuDraw.SubDraw = 0;
							break;
						}
						n--;
					}
				}
			}
			CAssert.Check(!(i == es_MaxTournamentPerWeek) || !DavisDraw);
			// An index past every slot returns the last slot.
			if (i == es_MaxTournamentPerWeek)
				i = (es_MaxTournamentPerWeek - 1);
			return m_TournamentOfWeek[i][c];
		}

		CAssert.Check(m_MenuDraw.Mode == EDrawOf.e_Bank);
		int DavisMaxRound = 1 << m_Davis[0].NbRound - 1;
		
		m_MenuDraw.SubDraw = 0;
		// Bank mode inverts GetTrnVirtualNum. With tournaments 0 normal, 1 Davis of 8 entries, 2
		// normal: n 5 gives RoundNum 7, 5 - 7 is not above 1, so SubDraw 4 and bank 1; n 9 becomes
		// 2, the loop ends at i 3 and i-- gives 2.
		for (i = 0; i <= n; ++i)
		{
			// An index past the bank end returns the last tournament's result.
			if (i >= m_NbTournament)
			{
				CAssert.Check(i < m_NbTournament);
				return GetTournamentResult(i - 1, c, Qualif, Year, Cache, true);
			}

			STournamentBnk BnkTrn = GetTourBnk(i);
			if (m_Category[(int)BnkTrn.Category].TypeNum == ECatType.e_Davis)
			{
				int		RoundNum;

				if (BnkTrn.DavisRound == 0 || BnkTrn.DavisRound > m_Davis[1].NbRound)
					RoundNum = 1 << (m_Davis[0].NbRound - BnkTrn.DavisRound - 1);
				else
				{
					RoundNum = DavisMaxRound << (m_Davis[1].NbRound - BnkTrn.DavisRound);
					if (BnkTrn.DavisRound != m_Davis[1].NbRound)
						RoundNum >>= 1;
				}
				
				RoundNum--;
				if (n - RoundNum > i)
				{
					n -= RoundNum;
				}
				else
				{
					m_MenuDraw.SubDraw = n - i;
					i++;
					break;
				}
			}
		}
		i--;
		return GetTournamentResult(i, c, Qualif, Year, Cache, true);
	}

	/// <summary>
	/// Ground values 0..519 map through m_IconGround; the unsigned cast puts negatives above the
	/// bound, so they and larger values come back unchanged.
	/// </summary>
	internal int GetIconGround(int Ground) {
		return ((uint) Ground < 520u) ? m_IconGround[Ground] : Ground;
	}
}
