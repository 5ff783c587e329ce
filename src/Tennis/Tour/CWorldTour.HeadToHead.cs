/*
 * Builds head-to-head records between players from stored tournament results, and fills menu
 * values for tournament draws. ComputeAllHeadToHead scans yearly result buffers for one player. It
 * either tallies wins, losses and streaks against every opponent into a summary slot, or collects
 * up to es_MaxH2hMatch meetings with one opponent into a detail slot through AddH2hMatch.
 * GetHeadToHead, GetCacheHeadToHead and GetH2hDetail find or refill those slots, replacing the one
 * with the lowest run stamp, and write the results into Ini sections. GetDrawSlotInfo and
 * DrawLines read m_MenuDraw to describe one draw cell and to render bracket connector lines.
 */
using System;
using UnityEngine;

partial class CWorldTour
{
	/// <summary>
	/// Cap on meetings stored per detail slot; AddH2hMatch ignores further matches once NbMatch
	/// reaches it.
	/// </summary>
	internal const int es_MaxH2hMatch = 150;

	internal SActivePlayerDb[][] m_ActivePlayerDb;
	internal SCategory[] m_Category;

	internal int m_NbPlayerHuman;
	internal int m_NbTournament;
	internal int m_MaxPlayerTotal;

	internal CByteBuffer[] m_pTournamentResultDb;
	/// <summary>
	/// Added to a draw's player number before it is passed to GetPlayerRankInfo in GetDrawSlotInfo.
	/// </summary>
	internal const int es_NumForBank = 40000;

	/// <summary>
	/// Increasing stamp: each refill of a summary or detail slot takes the next value, so the slot
	/// with the smallest RunFlag is the one refilled longest ago and is chosen for replacement.
	/// Lookups that hit a slot don't restamp it.
	/// </summary>
	internal int m_HeadToHeadCacheRunFlag;

	internal SDavisCup[] m_Davis;
	internal CCountry[] m_Country;

	internal SMenuDraw m_MenuDraw;

	/// <summary>
	/// Summary slots, each indexed by opponent player number and filled by ComputeAllHeadToHead.
	/// </summary>
	internal SHeadToHead[][] m_pHeadToHeadCache;
	internal SH2hDetail[] m_H2hDetailCache;
	/// <summary>
	/// Owner, tour and run stamp of each summary slot.
	/// </summary>
	internal SHeadToHeadCacheInfo[] m_HeadToHeadCacheInfo;

	internal SDynamicGlobal m_Global;

	/// <summary>
	/// Upper bound on the year index ComputeAllHeadToHead scans, counted from m_Global.StartYear.
	/// </summary>
	internal static int m_MaxYear = 25;

	#region Draw

	#region DrawSlotInfo

	/// <summary>
	/// Writes one draw cell into m_MenuDraw.pSection. Slot and MatchIndex come from action params 0
	/// and 1, and GetPlayerInRound turns them into a code and may move MatchIndex. Codes -2, -1 and
	/// -6 (no rounds) write placeholder values and return; other codes are a Davis team index or a
	/// player number.
	/// </summary>
	internal void GetDrawSlotInfo(CMenuItem.SAction Action)
	{
		if( m_MenuDraw.pTrn == null )
		{
			return;
		}

		int NbPlayerInRound;
		int Slot		= (int)Action.pCfg.GetInt(0);
		int MatchIndex	= (int)Action.pCfg.GetInt(1);
		int PlayerNum;
		bool Bronze = false;

		if( m_MenuDraw.NbTrnRound <= 0 )
		{
			PlayerNum = -6;
		}
		else
		{
			PlayerNum = GetPlayerInRound( m_MenuDraw.pTrn, Slot, m_MenuDraw.FirstRound, ref MatchIndex, m_MenuDraw.Scroll, out Bronze );
		}

		m_MenuDraw.pSection.SetValue("Bronze", Bronze, CToo.m_Ini);

		if( PlayerNum == -2 )
		{
			m_MenuDraw.pSection.SetValue("NameCode", -2, CToo.m_Ini);
			m_MenuDraw.pSection.SetValue("PartnerNum", -1, CToo.m_Ini);
			m_MenuDraw.pSection.SetValue("Seed", -1, CToo.m_Ini);
			return;
		}

		if( PlayerNum == -1 || PlayerNum == -6 )
		{
			m_MenuDraw.pSection.SetValue("NameCode", (int)PlayerNum, CToo.m_Ini);

			if( PlayerNum == -1 )
			{
				m_MenuDraw.pSection.SetValue("PartnerNum", -1, CToo.m_Ini);
				m_MenuDraw.pSection.SetValue("Seed", -1, CToo.m_Ini);

				// ViewMatch is true when Score[4][2] of the match is 0; with no match it is -1.
				if( MatchIndex >= 0 )
				{
					m_MenuDraw.pSection.SetValue("ViewMatch", (m_MenuDraw.pTrn.Match[MatchIndex].Score[4][2] == 0), CToo.m_Ini);
				}
				else
				{
					m_MenuDraw.pSection.SetValue("ViewMatch", -1, CToo.m_Ini);
				}
			}

			return;
		}

		m_MenuDraw.pSection.SetValue("NameCode", 0, CToo.m_Ini);

		if( m_MenuDraw.Mode == EDrawOf.e_Davis )
		{
			SDavisCup		pDavis;
			SDavisCup.STeam	pTeam;

			pDavis = m_Davis[ (m_MenuDraw.Qualif ? 1 : 0) ];
			pTeam  = pDavis.Team[PlayerNum];
		
			m_MenuDraw.pSection.SetValue( "Name"	, m_Country[(int)pTeam.Country].pName	, CToo.m_Ini );
			m_MenuDraw.pSection.SetValue( "NameS"	, m_Country[(int)pTeam.Country].pName	, CToo.m_Ini );
			m_MenuDraw.pSection.SetValue( "NameVS"	, m_Country[(int)pTeam.Country].pCode3L	, CToo.m_Ini );
			m_MenuDraw.pSection.SetValue( "Country"	, m_Country[(int)pTeam.Country].pName	, CToo.m_Ini );
			m_MenuDraw.pSection.SetValue( "CountryS", m_Country[(int)pTeam.Country].pCode3L	, CToo.m_Ini );
			m_MenuDraw.pSection.SetValue( "Seed"	, pTeam.Seed	, CToo.m_Ini );

			// The index is clamped to 0 so a MatchIndex of -1 still reads a valid entry; the next
			// test rejects that case.
			SMatch	SC = pDavis.Match[Mathf.Max(0, MatchIndex)];

			if( MatchIndex != -1 && SC.Score[0][0] != -1 )
			{
				m_MenuDraw.pSection.SetValue("Score", FormatScore(SC, false), CToo.m_Ini);

				// MatchIndex becomes the position within SC's round.
				MatchIndex -= pDavis.RoundToMatch[SC.Round];

				// In qualifying, only earlier matches of the same round whose first score isn't -1
				// count toward the position. Example: of three earlier matches, one with score -1
				// and two with scores, the position is 2.
				if( m_MenuDraw.Qualif )
				{
					for (NbPlayerInRound = PlayerNum = 0; PlayerNum < MatchIndex; PlayerNum++)
					{
						if( pDavis.Match[pDavis.RoundToMatch[SC.Round] + PlayerNum].Score[0][0] != -1 )
						{
							NbPlayerInRound++;
						}
					}
				}
				else
				{
					NbPlayerInRound = MatchIndex;
				}

				// Num encodes the virtual bank as -2 minus the number: RoundToVirtualTrnBnk 10
				// plus position 3 gives 13, so Num is -15, which stays apart from -1.
				PlayerNum = pDavis.RoundToVirtualTrnBnk[SC.Round] + NbPlayerInRound;

				m_MenuDraw.pSection.SetValue( "Num"		, -2 - PlayerNum	, CToo.m_Ini );
			}
			else
			{
				m_MenuDraw.pSection.SetValue( "Score"	, -1	, CToo.m_Ini );
				m_MenuDraw.pSection.SetValue( "Num"		, -1	, CToo.m_Ini );
			}
		}
		else
		{
			int j = GetSlotIndex( m_MenuDraw.pTrn, PlayerNum, false );

			// Masters columns after the first show the player's group wins and losses, looked up
			// through the seed.
			if( m_MenuDraw.CatType == ECatType.e_Masters && m_MenuDraw.FirstRound != 0 )
			{
				int Num = m_MenuDraw.pTrn.Seed[j];
				SMasterResult pR = m_MenuDraw.MasterResult[Num];

				m_MenuDraw.pSection.SetValue( "Win"		, pR.MatchWon	, CToo.m_Ini );
				m_MenuDraw.pSection.SetValue( "Loss"	, pR.MatchLost	, CToo.m_Ini );
			}

			ETour tour = m_MenuDraw.pTrn.GetCategory().Tour;
			GetPlayerRankInfo(tour, PlayerNum + es_NumForBank, m_MenuDraw.c, 0, m_MenuDraw.pSection, j == -1 ? -1 : m_MenuDraw.pTrn.Partner[j], EGetPlayerRankingInfo.e_GPRI_ShowRanking);
			if( MatchIndex != -1 )
			{
				SMatch	SD = m_MenuDraw.pTrn.Match[MatchIndex];
				m_MenuDraw.pSection.SetValue("Score", FormatScore(SD, true), CToo.m_Ini);
			}
			else
			{
				m_MenuDraw.pSection.SetValue( "Score"	, -1	, CToo.m_Ini );
			}

			// Seed and rank are stored 0-based and shown 1-based; negative seeds pass unchanged.
			m_MenuDraw.pSection.SetValue( "Seed"	, (m_MenuDraw.pTrn.Seed[j] >= 0 ? m_MenuDraw.pTrn.Seed[j] + 1 : m_MenuDraw.pTrn.Seed[j])	, CToo.m_Ini );
			m_MenuDraw.pSection.SetValue( "Rank"	, m_MenuDraw.pTrn.Rank[j][0] + 1	, CToo.m_Ini );

			// Rank[j][1] is written as RankPartner only when m_MenuDraw.c is 1.
			if( m_MenuDraw.c == 1)
			{
				m_MenuDraw.pSection.SetValue( "RankPartner"	, m_MenuDraw.pTrn.Rank[j][1] + 1	, CToo.m_Ini );
			}
		}
	}

	#endregion

	#region DrawLines

	/// <summary>
	/// Renders one bracket column's connector graphic once per line, spaced evenly down the item's
	/// zone; item param 3 gives the column index.
	/// </summary>
	internal void DrawLines( CMenuItem Item, Vector2 Pos, CMenu pMenu )
	{
		if( m_MenuDraw.pTrn == null || m_MenuDraw.NbTrnRound <= 0 )
		{
			return;
		}

		int NbPlayerInRound, TrnDecal;
		int Index = (int)Item.m_pCfg.GetInt(3);
		bool Flag = false;
		float Clip = 1;

		int Index2 = Index;

		// Each Masters group round spans two columns: Index maps to its round (FirstRound 0, item
		// 3 gives round 1). Odd items set Flag and draw, even items only set Last, and Clip halves
		// the player count.
		if( m_MenuDraw.CatType == ECatType.e_Masters && m_MenuDraw.FirstRound < m_MenuDraw.NbGroupRound )
		{
			if( Index + (m_MenuDraw.FirstRound * 2) >= (m_MenuDraw.NbGroupRound * 2) )
			{
				return;
			}

			if( Index == m_MenuDraw.NbRound - 1 && (Index2 & 1) == 0 )
			{
				return;
			}

			Index = (Index + (m_MenuDraw.FirstRound * 2)) >> 1;
			Index -= (m_MenuDraw.FirstRound);
			Flag = ( Index2 & 1 ) == 0 ? false : true;
			Clip = 0.5f;
			Index2 &= 1;
		}

		// Last is forced to 1 for Davis odd columns and for the final round or the last visible
		// column.
		if( m_MenuDraw.CatType == ECatType.e_Davis && ((Index + m_MenuDraw.FirstRound) & 1) != 0 )
		{
			m_MenuDraw.pSection.SetValue( "Last", 1, CToo.m_Ini );
		}
		else if( Index + m_MenuDraw.FirstRound >= m_MenuDraw.LastRound || Index >= m_MenuDraw.NbRound - 1 )
		{
			m_MenuDraw.pSection.SetValue( "Last", 1, CToo.m_Ini );
		}
		else
		{
			m_MenuDraw.pSection.SetValue( "Last", Flag, CToo.m_Ini );
		}

		// Davis draws only in odd columns, and Index2 becomes the parity so the line count halves
		// once.
		if( m_MenuDraw.CatType == ECatType.e_Davis )
		{
			Index2 = (Index + m_MenuDraw.FirstRound) & 1;

			if( Index2 == 0 )
			{
				return;
			}
		}

		if( m_MenuDraw.CatType == ECatType.e_Masters && Index2 == 0 )
		{
			return;
		}

		// The line count halves per column: MaxSlot 16, Index2 1 and Decal 0 give 8 lines.
		TrnDecal = (m_MenuDraw.MaxSlot >> (Index2 + m_MenuDraw.Decal));

		CGraphicItem GraphicItem = Item.m_gi;

		float Space = GraphicItem.m_Zone.height / (TrnDecal * 2);
		float Space2= GraphicItem.m_Zone.height / (m_MenuDraw.MaxSlot);
		float ZoneH = GraphicItem.m_Zone.height;

		// Lines start part of a slot down: with Index2 + Decal = 2, the offset is (2 - 1) * 0.5 =
		// 0.5 slot heights.
		Pos.y += Space2 * (((1 << ((Index2 + m_MenuDraw.Decal) - 1)) - 1) * 0.5f);
		// The height shrinks to one connector's span for rendering and is restored at the end; no
		// return follows this point.
		GraphicItem.m_Zone.height = Space + 1.5f;

		NbPlayerInRound = (int)(GetNbPlayerInRound( m_MenuDraw.pTrn, Index + m_MenuDraw.FirstRound, false ) * Clip);
		// Caps the count to the players left below the scroll at this column's scale: 12 players
		// with Scroll 8 at Index2 1 allow 12 - 4 = 8.
		TrnDecal = Mathf.Min( TrnDecal, NbPlayerInRound - (m_MenuDraw.Scroll >> Index2) );

		// Only the first render gets RenderLast; later ones pass no flag.
		CGraphicItem.ERenderFlag Flags = CGraphicItem.ERenderFlag.e_RenderFlag_RenderLast;

		int TrnRound = 0, TrnMatch = 0;
		SDavisCup pDavis = m_Davis[ (m_MenuDraw.Qualif ? 1 : 0) ];

		bool FlagA = m_MenuDraw.Mode == EDrawOf.e_Davis && m_MenuDraw.Qualif;
		 
		// Davis qualifying walks the previous round's matches from the scrolled start, one per
		// line.
		if( FlagA )
		{
			TrnRound = 1 << (m_Davis[0].NbRound - 1);
			TrnMatch = pDavis.RoundToMatch[Index + m_MenuDraw.FirstRound - 1] + (m_MenuDraw.Scroll >> Index2);
		}

		// The step between lines covers both halves of a pair.
		Space *= 2;
		for( NbPlayerInRound = 0; NbPlayerInRound < TrnDecal; NbPlayerInRound++ )
		{
			if( FlagA )
			{
				short[]	TrnPlayerDavis = pDavis.Match[TrnMatch++].Player;

				// A match with -2 on both sides, or with -2 on one side and the other code below
				// TrnRound, gets no line, but Pos still advances so later lines stay aligned.
				if( TrnPlayerDavis[0] == -2 || TrnPlayerDavis[1] == -2 )
				{
					if( TrnPlayerDavis[0] == -2 && TrnPlayerDavis[1] == -2 )
					{
						Pos.y += Space;
						continue;
					}

					int Code = TrnPlayerDavis[0] == -2 ? TrnPlayerDavis[1] : TrnPlayerDavis[0];

					if( Code < TrnRound )
					{
						Pos.y += Space;
						continue;
					}
				}
			}

			GraphicItem.Render( pMenu, Pos, Flags );
			Pos.y += Space;
			Flags = (CGraphicItem.ERenderFlag)0;
		}

		GraphicItem.m_Zone.height = ZoneH;
	}

	#endregion

	#endregion

	#region Misc

	#region GetPlayerForceEx

	/// <summary>
	/// Fills nine values: the first goes to the action's own value, the others to params 1 to 8.
	/// </summary>
	internal void GetPlayerForceEx( CMenuItem.SAction Action )
	{
		float[] fTab = new float[9];

		int PlayerNum;

		PlayerNum = Action.pCfg.GetInt(0);
		GetPlayerForceEx( PlayerNum, fTab );

		Action.pCfg.SetValue( fTab[0], -1 );

		for( int i = 1; i < 9; i++ )
		{
			Action.pCfg.GetParam(i).SetValue( fTab[i] );
		}
	}

	internal void GetPlayerForceEx(int Num, float[] Value)
	{
		CArray.Fill( Value, 50 );
	}

	#endregion

	/// <summary>
	/// Binary search of the year's rank table for PlayerNum, returning null if the table is absent
	/// or the player isn't found. It asserts that Year is not past the current year index.
	/// </summary>
	internal SRankDb GetPlayerRankForYear(int PlayerNum, ETour Tour, int Year)
	{
		CAssert.Check(Year <= m_Global.YearIndex);

		if (m_ActivePlayerDb[(sbyte)Tour][Year].pAllRank == null)
		{
			return null;
		}

		int s = 0;
		int e = m_ActivePlayerDb[(sbyte)Tour][Year].pAllRank.Length - 1;

		while (true)
		{
			int Middle = (s + e) >> 1;
			int Code = m_ActivePlayerDb[(sbyte)Tour][Year].pAllRank[Middle].PlayerNum - PlayerNum;

			if (Code == 0)
			{
				return m_ActivePlayerDb[(sbyte)Tour][Year].pAllRank[Middle];
			}

			// Moves left when the middle entry's PlayerNum is smaller, so the table must be
			// ordered by descending PlayerNum. Searching [30,20,10] for 10: middle 20 sets s to 2,
			// and the next step finds 10.
			if (Code < 0)
			{
				e = Middle - 1;
			}
			else
			{
				s = Middle + 1;
			}

			if (s > e)
			{
				return null;
			}
		}
	}

	#region AddH2hMatch

	/// <summary>
	/// Appends one meeting to detail slot DetailCache: date, ground, stadium, round code, both
	/// players' singles ranks at that week, and the match stored winner first. Round is a round
	/// index, or -1 to derive it from MatchIndex.
	/// </summary>
	internal void AddH2hMatch( int DetailCache, STournamentWeek Trn, SMatch Match, int Round, int MatchIndex = -1, bool Bronze = false)
	{
		SH2hDetail	H2hDetail = m_H2hDetailCache[DetailCache];

		if( H2hDetail.NbMatch >= es_MaxH2hMatch )
		{
			return;
		}

		int			i;
		STournamentBnk	TrnBnk		= GetTourBnk(Trn.BnkNum);
		SCategory		Category	= m_Category[ TrnBnk.Category ];
		SH2hMatch		H2hMatch	= H2hDetail.H2hMatch[H2hDetail.NbMatch];

		H2hMatch.Year	= Trn.Year;
		// Qualifying is dated one week before the bank's week; week 0 wraps to week 52 of the
		// previous year.
		H2hMatch.Week	= (sbyte)(TrnBnk.Week - (Trn.Qualif ? 1: 0));

		if( H2hMatch.Week == 0 )
		{
			H2hMatch.Week = 52;
			H2hMatch.Year--;
		}

		H2hMatch.BnkNum = Trn.BnkNum;
		H2hMatch.Qualif = Trn.Qualif;

		if( Category.TypeNum == ECatType.e_Davis )
		{
			// The Davis tie number comes from MatchIndex: NbMatch 16 and MatchIndex 11 give 5 % 4
			// = 1, which picks the ground, the stadium and the virtual bank offset.
			int DamisMatch	= MatchIndex / 2;
			int DavisNum	= DamisMatch % (Trn.NbMatch >> 2);
			
			H2hMatch.Ground		= Trn.Ground[ DavisNum ];
			H2hMatch.Stadium	= Trn.Stadium[ DavisNum ];
			// The round is counted back from the last Davis round.
			H2hMatch.Round		= (byte)( m_Davis[0].NbRound - TrnBnk.DavisRound );	

			SDavisCup	pDavis	= m_Davis[ (Trn.Qualif ? 1 : 0) ];
			H2hMatch.VirtualBnkNum	= (short)(pDavis.RoundToVirtualTrnBnk[TrnBnk.DavisRound] + DavisNum);
		}
		else
		{
			H2hMatch.Ground		= TrnBnk.Ground;
			H2hMatch.Stadium	= (short)TrnBnk.GetStadium(0);

			if( Bronze )
			{
				H2hMatch.Round	= 23;
			}
			else
			{
				// Finds the first round whose next start passes MatchIndex: with RoundToMatch
				// 0,16,24 and MatchIndex 20, the round is 1.
				if( Round == -1 )
				{
					for( i = 0; Trn.RoundToMatch[i+1] <= MatchIndex; i++ )
					{
						CAssert.Check( i < Trn.NbRound );

						if( i >= Trn.NbRound )
						{
							break;
						}
					}

					Round = i;
				}

				// The stored round counts from the end, so with 5 rounds, round 4 gives 1. Masters
				// values above 2 become 10, and bronze matches use 23.
				H2hMatch.Round	= (byte)(Trn.NbRound - Round);

				if( Category.TypeNum == ECatType.e_Masters && H2hMatch.Round > 2)
				{
					H2hMatch.Round = 10;
				}
			}
		}

		int Week	= H2hMatch.Week;
		int Year	= H2hMatch.Year;

		// Undoes the week-52 wrap so the rank lookup uses the bank's year and week 0.
		if( Week == 52 )
		{
			Week = 0;
			Year++;
		}

		for( i = 0; i < 2; i++ )
		{
			SRankDb pRank = GetPlayerRankForYear( H2hDetail.Player[i], Category.Tour, Year );
			CAssert.Check( pRank != null );

			// Ranks are stored 1-based; if no rank record is found, Rank[i] isn't written.
			if( pRank != null )
			{
				H2hMatch.Rank[i] = (short)(pRank.Info[Week][ (int)SRank.EFields.Single ][0].Pos + 1);
			}
		}

		H2hMatch.Match.CopyFrom( Match );

		// Puts the winner in slot 0 by swapping the players and both sides of all five set scores,
		// then setting Winner to Player1.
		if( Match.Winner != (sbyte)SMatch.EWinner.Player1 )
		{
			CToo.Swap( ref H2hMatch.Match.Player[0], ref H2hMatch.Match.Player[1] );

			for( i = 0; i < 5; i++ )
			{
				CToo.Swap( ref H2hMatch.Match.Score[i][0], ref H2hMatch.Match.Score[i][1] );
			}

			H2hMatch.Match.Winner = (sbyte)SMatch.EWinner.Player1;
		}

		H2hDetail.NbMatch++;
	}

	#endregion

	/// <summary>
	/// Rebuilds head-to-head data over Tour for PlayerNum, or for the owner of summary slot Cache
	/// when PlayerNum is -1. Without OtherNum it clears slot Cache, tallies results against each
	/// opponent and returns -1. With OtherNum it returns a detail slot: one already holding the
	/// pair and tour is returned unchanged, otherwise the lowest-stamped slot is refilled.
	/// </summary>
	internal int ComputeAllHeadToHead( int PlayerNum, ETour Tour, int Cache, int OtherNum = -1 )
	{
		if( PlayerNum == -1 )
		{
			PlayerNum = m_HeadToHeadCacheInfo[Cache].Player;// Keep cache
			CAssert.Check( PlayerNum != -1 );
		}

		CPlayerBnk	PB = GetPlayerBnk( PlayerNum );
		// The year range comes from the player's bank data, relative to StartYear, clamped to
		// 0..m_MaxYear and later capped at the current year.
		int			YearStart = Mathf.Max(0, PB.GetFirstYear(Tour != ETour.e_Tour_Pro) - m_Global.StartYear);//DATE
		int			YearEnd   = Mathf.Min(m_MaxYear, PB.Date[4] + PB.Date[5] - m_Global.StartYear);//DATE
		int			DetailCache = -1;

		if( OtherNum != -1 )
		{
			CPlayerBnk	P4 = GetPlayerBnk( PlayerNum );
			YearStart	= Mathf.Max( YearStart, P4.GetFirstYear(Tour != ETour.e_Tour_Pro) - m_Global.StartYear );
			YearEnd		= Mathf.Min( YearEnd, P4.Date[4] + P4.Date[5] - m_Global.StartYear );

			CAssert.Check( m_HeadToHeadCacheInfo[Cache].Player == PlayerNum );

			int L = 0, i = 0;

			for( ; i < 4; i++ )
			{
				SH2hDetail	X = m_H2hDetailCache[i];

				if( X.Tour == Tour && ((X.Player[0] == PlayerNum && X.Player[1] == OtherNum) || (X.Player[0] == OtherNum && X.Player[1] == PlayerNum)) )
				{
					X.Inverted = PlayerNum > OtherNum;
					return i;
				}

				if( X.RunFlag < m_H2hDetailCache[L].RunFlag )
				{
					L = i;
				}
			}

			i = L;
			DetailCache = i;

			SH2hDetail	H2h = m_H2hDetailCache[i];

			H2h.Tour	= Tour;
			// Player[0] holds the smaller number and Inverted tells which side was requested:
			// PlayerNum 9 with OtherNum 4 gives Player {4, 9} and Inverted true.
			H2h.Inverted= (PlayerNum > OtherNum);
			H2h.NbMatch = 0;
			H2h.RunFlag	= ++m_HeadToHeadCacheRunFlag;
			H2h.Player[H2h.Inverted ? 1 : 0] = (short)PlayerNum;
			H2h.Player[H2h.Inverted ? 0 : 1] = (short)OtherNum;
		}//Otherwise Normal
		else
		{
			for( int i = 0; i < m_pHeadToHeadCache[Cache].Length; i++ )
			{
				m_pHeadToHeadCache[Cache][i].Clear();
			}

			m_HeadToHeadCacheInfo[Cache].RunFlag = ++m_HeadToHeadCacheRunFlag;
			m_HeadToHeadCacheInfo[Cache].Player = (short)PlayerNum;
		}

		m_HeadToHeadCacheInfo[Cache].Tour = Tour;
		// The +1 lets the loop, which runs while Year < YearEnd, include the current year.
		YearEnd = Mathf.Min( m_Global.YearIndex + 1, YearEnd );

		for( int Year = YearStart; Year < YearEnd; Year++ )
		{
			if( m_pTournamentResultDb[Year] == null )
			{
				continue;
			}

			int i;

			for( int Bnk = 0; Bnk < m_NbTournament; Bnk++ )
			{
				STournamentBnk	TB	= GetTourBnk(Bnk);
				SCategory		pC	= m_Category[ TB.Category ];

				if( Tour != ETour.e_Tour_All && pC.Tour != Tour )
				{
					continue;
				}

				for( int Qualif = 0; Qualif < 2; Qualif++ )
				{
					// Tournament not played
					bool 						B = Qualif == 0;
					STournamentDbHeader	pDB = TB.DbHeader[0][B ? 1 : 0];

					// Skips a pass with no result for the year, or one in the current year ending
					// after the current week: TB.Week for the first pass, TB.Week + NbWeek[0] for
					// the second.
					if( pDB.Offset[Year] == -1 || (Year == m_Global.YearIndex && m_Global.Week < (B ? TB.Week : TB.Week + TB.NbWeek[0])) )
					{
						continue;
					}

					CByteBuffer	pBuffer = m_pTournamentResultDb[Year];
					// Sets the shared read offset to the entrant list; GetShort then reads the
					// entries in order.
					CByteBuffer.SetBaseOffset( pDB.Offset[Year] + pDB.OffsetPlayer );

					if( OtherNum != -1 )
					{
						// Bit 1 marks PlayerNum and bit 2 marks OtherNum. The scan stops early
						// only when both are found; otherwise i reaches NbPlayer and the
						// tournament is skipped.
						int	TrnCodes = 0;

						for( i = 0; i < pDB.NbPlayer; i++ )
						{
							int	TrnNum = pBuffer.GetShort();

							if( TrnNum == PlayerNum )
							{
								TrnCodes |= 1;
							}

							if( TrnNum == OtherNum )
							{
								TrnCodes |= 2;
							}

							if( TrnCodes == 1 + 2 )
							{
								break;
							}
						}
					}
					else
					{
						for( i = 0; i < pDB.NbPlayer; i++ )
						{
							if( pBuffer.GetShort() == PlayerNum )
							{
								break;
							}
						}
					}

					if( i == pDB.NbPlayer )
					{
						continue;
					}

					STournamentWeek	pTour = GetTournamentResult( Bnk, 0, B, Year, 0, true );

					CAssert.Check( pTour.RoundToMatch[ pDB.NbRound ] == pDB.NbMatch );

					// Davis and Masters matches are all scanned, since a player can meet several
					// opponents in one event; walkovers don't count.
					if( pC.TypeNum == ECatType.e_Davis || pC.TypeNum == ECatType.e_Masters )
					{
						for( i = 0; i < pDB.NbMatch; i++ )
						{
							SMatch	pMatch = pTour.Match[i];

							if( pMatch.Player[0] != PlayerNum && pMatch.Player[1] != PlayerNum )
							{
								continue;
							}

							if( pMatch.Wo )
							{
								continue;
							}

							if( OtherNum != -1 )
							{
								if( pMatch.Player[0] == OtherNum || pMatch.Player[1] == OtherNum )
								{
									AddH2hMatch( DetailCache, pTour, pMatch, -1, i );
								}
							}
							else if( pMatch.Player[ pMatch.Winner ] == PlayerNum )
							{
								if( pMatch.Player[ pMatch.Winner ^ 1 ] >= 0 )
								{
									SHeadToHead	pH2h = m_pHeadToHeadCache[Cache][ (int)pMatch.Player[ pMatch.Winner ^ 1 ] ];
									// Streak counts consecutive wins as positive and losses as
									// negative: a win after -3 resets it to 0, then to 1. Its
									// final value depends on visit order: year, bank, pass, then
									// match.
									pH2h.Win++;

									if( pH2h.Streak < 0 )
									{
										pH2h.Streak = 0;
									}

									pH2h.Streak++;
								}
							}
							else
							{
								if( pMatch.Player[ pMatch.Winner ] >= 0 )
								{
									SHeadToHead	pH2h = m_pHeadToHeadCache[Cache][ (int)pMatch.Player[ pMatch.Winner ] ];
									pH2h.Loss++;

									if( pH2h.Streak > 0 )
									{
										pH2h.Streak = 0;
									}

									pH2h.Streak--;
								}
							}
						}
					}//END Master/Davis
					else
					{
						// In elimination draws the code finds the player's first-round match, then
						// follows the bracket.
						for( i = 0; i < pTour.RoundToMatch[1]; i++ )
						{
							SMatch	pMatch = pTour.Match[i];

							if( pMatch.Player[0] == PlayerNum || pMatch.Player[1] == PlayerNum )
							{
								break;
							}
						}

						if( i < pTour.RoundToMatch[1] )
						{
							// Olympics get a second pass for the bronze match.
							int	Level = (pC.TypeNum == ECatType.e_Olympics) ? 2 : 1;
							int MatchIndex = i;

							for( int y = 0; y < Level; y++ )
							{
								bool Bronze = y == 1;
								int j = Bronze ? pDB.NbRound - 1 : 0;

								for( ; j < pDB.NbRound; j++ )
								{
									// The player's match in round j: the position halves after
									// each win, so first-round match 5 leads to match 2, then
									// match 1.
									SMatch	pMatch = pTour.Match[ pTour.RoundToMatch[j] + MatchIndex ];

									if( Bronze && (pMatch.Player[0] != PlayerNum && pMatch.Player[1] != PlayerNum) )
									{
										break;
									}

									CAssert.Check( pMatch.Player[0] == PlayerNum || pMatch.Player[1] == PlayerNum );
									CAssert.Check( pMatch.Winner != -1 );
	
									if( pMatch.Winner < 0 )
									{
										continue;
									}

									// Detail mode stops at the meeting with OtherNum or at the
									// player's loss.
									if( OtherNum != -1 )
									{
										if( !pMatch.Wo && (pMatch.Player[0] == OtherNum || pMatch.Player[1] == OtherNum) )
										{
											AddH2hMatch( DetailCache, pTour, pMatch, j, -1, Bronze );
											break;
										}

										if( pMatch.Player[ pMatch.Winner ] != PlayerNum )
										{
											break;
										}

										MatchIndex >>= 1;
									}
									else
									{
										if( pMatch.Player[ pMatch.Winner ] == PlayerNum )
										{
											// Walkovers still advance the player but aren't
											// tallied.
											if( !pMatch.Wo && pMatch.Player[ pMatch.Winner ^ 1 ] >= 0 )
											{
												SHeadToHead	pH2h = m_pHeadToHeadCache[Cache][ (int)pMatch.Player[ pMatch.Winner ^ 1 ] ];
												pH2h.Win++;

												if( pH2h.Streak < 0 )
												{
													pH2h.Streak = 0;
												}

												pH2h.Streak++;
											}

											MatchIndex >>= 1;
										}
										else
										{
											if( !pMatch.Wo && pMatch.Player[ pMatch.Winner ] >= 0 )
											{
												SHeadToHead	pH2h = m_pHeadToHeadCache[Cache][ (int)pMatch.Player[ pMatch.Winner ] ];
												pH2h.Loss++;

												if( pH2h.Streak > 0 )
												{
													pH2h.Streak = 0;
												}

												pH2h.Streak--;
											}

											break;
										}
									}
								}//END Round

								// The bronze pass reads match RoundToMatch[NbRound - 1] + 1.
								if( pC.TypeNum == ECatType.e_Olympics )
								{
									MatchIndex = 1;
								}
							}//END Level
						}
						else
						{
							CAssert.Check( i < pTour.RoundToMatch[1] );
						}
					}
				}//END Qualif
			}//END Bnk
		}//END Year
		return DetailCache;
	}

	/// <summary>
	/// Writes H2H_Win, H2H_Loss, H2H_Name, H2H_NameS and H2H_OtherNum into pSection and returns the
	/// summary slot used, computing it on a miss. It returns -1 and writes H2H_NameS -1 for
	/// negative input or when both sides are the same player.
	/// </summary>
	internal int GetHeadToHead(string pSection, int PlayerNum, int HumanNum, ETour Tour, EH2HMode Mode = EH2HMode.e_Normal, CMenuItem.SAction pAction = null)
	{
		if( PlayerNum < 0 || (HumanNum < 0 && Mode != EH2HMode.e_Cache) )
		{
			CToo.m_Ini.SetValue(pSection, "H2H_NameS", -1);
			return -1;
		}

		if( Mode == EH2HMode.e_Normal )
		{
			// In normal mode, when PlayerNum is a human whose HumanNum isn't above the given
			// human's, the next human is used, wrapping around: with 2 humans, HumanNum 1 becomes
			// 0.
			if( IsHuman(PlayerNum) )
			{
				SPlayerTour	HumanPlayer = GetHumanTour(HumanNum);

				if( GetPlayerTour(PlayerNum).HumanNum <= HumanPlayer.HumanNum )
				{
					HumanNum = ( HumanNum + 1 ) % m_NbPlayerHuman;
				}
			}
		}

		CPlayerBnk	PB	= GetPlayerBnk(PlayerNum);
		// For CPU matches HumanNum is itself a player number, otherwise the human's tour number is
		// used. Cache mode uses PlayerNum and sets PlayerNum to -2, which no slot owner can match.
		int			NumA= Mode == EH2HMode.e_ForCpuMatch ? HumanNum : (Mode == EH2HMode.e_Cache ? -1 : GetHumanBnk(HumanNum).TourNum );

		if( Mode == EH2HMode.e_Cache )
		{
			NumA		= PlayerNum;
			PlayerNum	= -2;
		}

		if( NumA == PlayerNum )
		{
			CToo.m_Ini.SetValue(pSection, "H2H_NameS", -1);
			return -1;
		}

		int			i, C				= 0;
		bool 		Swap				= Mode != EH2HMode.e_ForHumanMatch;

		// A slot owned by either player for this tour serves, and Swap flips when NumA owns it.
		// The oldest slot C is used only on a miss, when the loop has run to the end.
		for( i = 0; i < 4; i++ )
		{
			SHeadToHeadCacheInfo	pInfoH2H = m_HeadToHeadCacheInfo[i];

			if( pInfoH2H.Player == PlayerNum && pInfoH2H.Tour == Tour )
			{
				break;
			}

			if( m_HeadToHeadCacheInfo[i].Player == NumA && pInfoH2H.Tour == Tour )
			{
				Swap = !Swap;
				break;
			}

			if( m_HeadToHeadCacheInfo[i].RunFlag < m_HeadToHeadCacheInfo[C].RunFlag )
			{
				C = i;
			}
		}//END for

		// The slot was refilled for NumA, so Swap flips as for a NumA hit.
		if( i == 4 )
		{
			ComputeAllHeadToHead( NumA, Tour, C );
			i = C;

			if( m_HeadToHeadCacheInfo[i].Player == NumA )
			{
				Swap = !Swap;
			}
		}

		// The other player's index in the owner's per-opponent table.
		int	PlayerNum2 = Mode != EH2HMode.e_Cache ? (m_HeadToHeadCacheInfo[i].Player == NumA ? PlayerNum : NumA) : -2;

		if( Mode != EH2HMode.e_Cache )
		{
			SHeadToHead	pH2h = m_pHeadToHeadCache[i][PlayerNum2];

			// Swap makes Win and Loss read from the named player's side in every non-cache mode:
			// in normal mode with PlayerNum's slot, his wins over NumA become NumA's H2H_Loss.
			CToo.m_Ini.SetValue(pSection, Swap ? "H2H_Loss" : "H2H_Win", (int)pH2h.Win);
			CToo.m_Ini.SetValue(pSection, Swap ? "H2H_Win" : "H2H_Loss", (int)pH2h.Loss);

			if( Mode == EH2HMode.e_ForHumanMatch )
			{
				CToo.m_Ini.SetValue(pSection, "H2H_Name", PB.Name);
				CToo.m_Ini.SetValue(pSection, "H2H_NameS", PB.ShortName);
				CToo.m_Ini.SetValue(pSection, "H2H_OtherNum", PlayerNum);
			}
			else
			{
				CToo.m_Ini.SetValue(pSection, "H2H_Name", GetPlayerBnk(NumA).Name);
				CToo.m_Ini.SetValue(pSection, "H2H_NameS", GetPlayerBnk(NumA).ShortName);
				CToo.m_Ini.SetValue(pSection, "H2H_OtherNum", NumA);
			}
		}

		if( pAction != null )
		{
			// Param 4 receives the slot and, outside cache mode, param 5 receives the opponent
			// index.
			CParam	p1 = pAction.pCfg.GetParam(4);
			CParam	p2 = pAction.pCfg.GetParam(5);

			p1.SetValue( i );

			if( Mode != EH2HMode.e_Cache )
			{
				p2.SetValue( PlayerNum2 );
			}
		}

		return i;
	}

	/// <summary>
	/// Fills a summary slot for action param 0, clamped to -1..m_MaxPlayerTotal-1, and tour param
	/// 1, clamped to -1..1. It writes the slot index to the action value and the owner's name to
	/// param 2, or -1 and an empty name when param 0 is -1.
	/// </summary>
	internal void GetCacheHeadToHead(CMenuItem.SAction Action)
	{
		int		Num = Mathf.Clamp( (int)Action.pCfg.GetInt(0), -1, m_MaxPlayerTotal - 1 );
		ETour	Tour= (ETour)(sbyte)Mathf.Clamp( (int)Action.pCfg.GetInt(1), -1, 1 );
		CParam	p2	= Action.pCfg.GetParam(2);

		if( Num != -1 )
		{
			// The null section is never written: in cache mode with Num ≥ 0, none of
			// GetHeadToHead's Ini writes run.
			int		x = GetHeadToHead(null, Num, -1, Tour, EH2HMode.e_Cache);

			Action.pCfg.SetValue( x, -1 );
			p2.SetString( GetPlayerBnk( m_HeadToHeadCacheInfo[x].Player ).Name );
		}
		else
		{
			Action.pCfg.SetValue( -1, -1 );
			p2.SetString( string.Empty );
		}
	}

	internal void GetH2hDetail( CMenuItem.SAction Action )
	{
		int		H2hCache		= (int)Action.pCfg.GetInt(0);
		int		OtherPlayerNum	= (int)Action.pCfg.GetInt(1);
		string	Section			= Action.pCfg.GetString(2);
		ETour	Tour			= (ETour)(sbyte)Mathf.Clamp( (int)Action.pCfg.GetInt(3), -1, 1 );

		GetH2hDetail( H2hCache, OtherPlayerNum, Section, Tour );
	}

	/// <summary>
	/// Writes into Section the detail of summary slot CacheH2H's owner against OtherPlayerNum:
	/// detail slot, meeting count, both names, numbers and current ranks, plus totals from the
	/// summary table.
	/// </summary>
	internal void GetH2hDetail(int CacheH2H, int OtherPlayerNum, string Section, ETour Tour)
	{
		int			D = ComputeAllHeadToHead( -1, Tour, CacheH2H, OtherPlayerNum );
		SH2hDetail	pH = m_H2hDetailCache[D];

		CToo.m_Ini.SetValue(Section, "H2hDetailCache"		, D				);
		CToo.m_Ini.SetValue(Section, "NbMatch"				, pH.NbMatch	);

		SHeadToHead	pHHT = m_pHeadToHeadCache[CacheH2H][OtherPlayerNum];

		// Asserts that every tallied win and loss also appears as a detail entry.
		CAssert.Check(pH.NbMatch == pHHT.Win + pHHT.Loss);

		// Player[Inverted ? 1 : 0] is the slot owner, so the plain fields describe the owner and
		// the Other fields the opponent.
		SPlayerTour	PL1 = GetPlayerTour( pH.Player[ pH.Inverted ? 1 : 0 ] );
		CPlayerBnk	PB1 = GetPlayerBnk( PL1.TourNum );

		SPlayerTour	PL2 = GetPlayerTour( pH.Player[ pH.Inverted ? 0 : 1 ] );
		CPlayerBnk	PB2 = GetPlayerBnk( PL2.TourNum );

		CToo.m_Ini.SetValue(Section, "Name"					, PB1.Name			);
		CToo.m_Ini.SetValue(Section, "NameS"				, PB1.ShortName		);
		CToo.m_Ini.SetValue(Section, "Num"					, PL1.TourNum		);
		// Tour -1 reads rank index 0.
		CToo.m_Ini.SetValue(Section, "CurrentRank"			, PL1.Compet[0].Rank[Mathf.Max(0, (int)Tour)][0].Pos);

		CToo.m_Ini.SetValue(Section, "OtherName"			, PB2.Name			);
		CToo.m_Ini.SetValue(Section, "OtherNameS"			, PB2.ShortName		);
		CToo.m_Ini.SetValue(Section, "OtherNum"				, PL2.TourNum		);
		CToo.m_Ini.SetValue(Section, "OtherCurrentRank"		, PL2.Compet[0].Rank[Mathf.Max(0, (int)Tour)][0].Pos);

		CToo.m_Ini.SetValue(Section, "TotalWin"				, pHHT.Win			);
		CToo.m_Ini.SetValue(Section, "TotalLoss"			, pHHT.Loss			);
	}
	#endregion

}
