/*
 * Replays a game whose result is already known, one point at a time, from how many points the
 * server wins and loses. Before each point it exports the match info and waits out a configurable
 * delay. It then picks the winner of the point so the budgets run out with the right side winning,
 * and updates the game score in m_Mi. Each point also gets a serve, rally or net story drawn
 * against m_Mi.Rate, which feeds the CStat counters, raises a match event and credits achievements
 * to the server's entry in m_Mp. Score keeping and the closing checks run only when m_Mi.Tie is 0.
 */
using System;
using System.Linq;

using UnityEngine;


internal partial class CWorldTour
{
	#region ShowPointByPoint
	/// <summary>
	/// Returns false if waiting for the main thread fails, which leaves the game partly played.
	/// Returns true once both point budgets are spent.
	/// </summary>
	internal bool           ShowPointByPoint( SMatch Match, int Server, /*In*/float[] BonusGround,/*/In*/int PointServerWon, int PointServerLoss )
	{
        // The delay restarts whenever the top menu is not the one captured here.
        CMenu LastMenu = CMenuManagerSys.m_pTopMenu;
        // Score is zeroed here and updated below only outside a tiebreak.
        if( m_Mi.Tie == 0 )
			CArray.Clear( m_Mi.Score );
        // The stored server index is flipped when SwapExportTeam is set.
        CToo.m_Ini.SetValue("WT_Intern", "Server", Server ^ (m_Mi.SwapExportTeam ? 1 : 0) );
        // BackServ keeps the full index for m_Mp, while Server is reduced to side 0 or 1 for Score
        // and Stat.
        int BackServ = Server;

        Server &= 1;
		int Receiv = Server^1;
		// True when the receiver takes the game. Equal budgets count as a server game.
		bool KeyPoint = PointServerWon < PointServerLoss;
        // i is the number of points still to play, counting the current one.
        for( int i = PointServerWon + PointServerLoss; i > 0; i-- )
        {
            ExportMatchInfo( Match, false );
            double LastTime = CToo.m_SystemTime;
            float WaitTime = CToo.m_Ini.GetFloat( "WT_Static","WaitTimePerGame");
            // Ending early when ShowMatch or PointByPoint is off skips the delay. WaitTime is read
            // again on each pass, so a changed setting applies at once.
            while( CToo.m_SystemTime - LastTime < WaitTime && CToo.m_Ini.GetBool( "WT_Intern", "ShowMatch" ) && CToo.m_Ini.GetBool( "WT_Static", "PointByPoint" ) )
            {
                #region WaitForMainThread
                if (!CGameTe.WaitForMainThread())
                    return false;
                #endregion
                WaitTime = CToo.m_Ini.GetFloat("WT_Static", "WaitTimePerGame");
                // While another menu is on top the timer keeps resetting, so no point advances
                // behind it.
                if (CMenuManagerSys.m_pTopMenu != LastMenu)
                    LastTime = CToo.m_SystemTime;
            }
			bool ServWin = false;
			bool BreakGame = false;
            #region Server and receiv point
            // The receiver has a break point when it has at least 3 points and leads.
            if ( m_Mi.Tie == 0 && m_Mi.Score[ Receiv ] >= 3 && m_Mi.Score[Receiv] > m_Mi.Score[Server] )
			{
				m_Mi.Stat[Receiv].m_BreakPoint[1]++;
				BreakGame = true;
			}
			switch ( i )
			{
				// The last point always goes to the game's winner.
				case 1:	
                    ServWin = KeyPoint == false;
                    break;
				// With two points left, the game winner takes this point when the score is level.
				// Otherwise, with KeyPoint set, receiver 3 and server 2 gives ServWin true, while
				// receiver 2 and server 1 gives false.
				case 2:
					if ( m_Mi.Score[Server] == m_Mi.Score[Receiv] )
						ServWin = KeyPoint == false;
					else if ( KeyPoint )
						ServWin = ( m_Mi.Score[Receiv] > m_Mi.Score[Server] && (m_Mi.Score[Receiv] == 2) == false );
					else
						ServWin = ( m_Mi.Score[Server] <= m_Mi.Score[Receiv] || m_Mi.Score[Server] == 2 );
					break;
				// A side that leads with 3 or more loses the point so the game lasts until its
				// budget is spent.
				default:
					if ( m_Mi.Score[Server] > m_Mi.Score[Receiv] && m_Mi.Score[Server] >= 3 )
						ServWin = false;
					else if ( m_Mi.Score[Server] < m_Mi.Score[Receiv] && m_Mi.Score[Receiv] >= 3 ) 
						ServWin = true;
					else
					{
						// Each side's weight is its remaining budget, capped by what it still
						// needs to reach 4.
						float ServPP = Mathf.Min(PointServerWon, 4 - m_Mi.Score[Server] );
						float RcvPP = Mathf.Min(PointServerLoss, 4 - m_Mi.Score[Receiv]);
						// A side with zero weight cannot take the point.
						if( ServPP == 0 )
							ServWin = false;
						else if( RcvPP == 0 )
							ServWin = true;
						else
						{
							// At 3-3 the weight of the side that must win the game is raised.
							if (m_Mi.Score[Server] == 3 && m_Mi.Score[Receiv] == 3)
							{
								if (KeyPoint)
									RcvPP *= 1.25f;
								else
									ServPP *= 1.75f;
							} 
							// The chance lies between 0.25 and 0.75. For example, ServPP 3 and
							// RcvPP 1 give 0.5 * (0.5 + 0.75) = 0.625.
							ServWin = TemRandom() < 0.5f * (0.50f + ServPP / (ServPP + RcvPP));
						}
					}
					break;
			}
			if ( ServWin )
				PointServerWon--;
			else
				PointServerLoss--;
			if ( m_Mi.Tie == 0 )
			{
				// Receiv^1 is Server, so this adds the point to whichever side won it.
				m_Mi.Score[Receiv^(ServWin?1:0)]++;
				// Both sides at 4 means an advantage was lost, so the score goes back to 3-3.
				if (m_Mi.Score[Server] >= 4 && m_Mi.Score[Receiv] >= 4)
				{
					CAssert.Check(m_Mi.Score[Server] == m_Mi.Score[Receiv], string.Empty );
					m_Mi.Score[Server] = m_Mi.Score[Receiv] = 3;
				}				
			}
			#endregion
			#region Stat
			// Stat is indexed by side, with the same Server and Receiv as Score.
			CStat StatSv = m_Mi.Stat[Server], StatRc = m_Mi.Stat[Receiv];
			if (ServWin)
			{
				int Type = 0;
				// Index [0] counts points won on that serve and [1] counts points played, since
				// the losing branch raises only [1].
				if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_WinOn1stServe])
				{
					StatSv.m_FirstServe[0]++;
					StatSv.m_WinningOn1stServe[0]++;
					StatSv.m_WinningOn1stServe[1] += 1;
				}
				else
				{
					Type = 1;
					StatSv.m_WinningOn2ndServe[0]++;
					StatSv.m_WinningOn2ndServe[1] += 1;
				}

				#region AceServ
				// Adding Type picks the second-serve rate, so each second-serve EMatchRate entry
				// must follow its first-serve one.
				if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_AceOn1stServe + Type])
				{
					#region Ace
					StatSv.m_Ace++;
					m_Mp[BackServ].m_Pb.IncreaseStat(EAchievementStat.Ace);
					if (BreakGame)
					{
						m_Mp[BackServ].m_Pb.Achieved(EAchievement.Ace_DuringBreakPoint);
						m_Mi.NbBreakPointSavedByAceInThisGame++;
						// The test for exactly 3 makes the achievement fire once. The counter is
						// not reset in this method.
						if (m_Mi.NbBreakPointSavedByAceInThisGame == 3)
							m_Mp[BackServ].m_Pb.Achieved(EAchievement.Ace_3BreakPointInOneGame);
					}
					#endregion
					if (Type != 0)
					{
						StatSv.m_AceOn2nd++;
						SetMatchEvent(Server, EMatchEvent.e_ME_AceOn2nd);
					}
					else
					{
						SetMatchEvent(Server, EMatchEvent.e_ME_Ace);
					}
				}
				#endregion
				#region WinningSev
				else if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_WinOnRallyOn1stServe + Type])
				{
					// A rally point goes either to a server winner or to a receiver error, each
					// with its own net or lob event.
					if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_WinnerOnRally])
					{
						StatSv.m_Winner++;
						if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_WinnerOnNet])
						{
							StatRc.m_NetApproach[1]++;
							if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_LobRate])
							{
								SetMatchEvent(Server, EMatchEvent.e_ME_Lob);
							}
							else
							{
								SetMatchEvent(Server, EMatchEvent.e_ME_Passing);
							}
						}
						else
						{
							SetMatchEvent(Server, EMatchEvent.e_ME_WinnerOnRally);
						}
					}
					else
					{
						StatRc.m_UnforcedError++;
						if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_NetFaultAgainstNet])
						{
							StatRc.m_NetApproach[1]++;
							SetMatchEvent(Receiv, EMatchEvent.e_ME_FaultOnNet);
						}
						else
						{
							SetMatchEvent(Receiv, EMatchEvent.e_ME_FaultOnRally);
						}
					}
				}
				#endregion
				#region WinningOnNet
				else
				{
					// Net play by the server counts toward both of its NetApproach entries.
					StatSv.m_NetApproach[0]++;
					StatSv.m_NetApproach[1]++;
					if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_WinnerOnNet])
					{
						StatSv.m_Winner++;
						if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_NetWinnerAgainstNet])
						{
							StatRc.m_NetApproach[1]++;
							if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_LobRate])
							{
								SetMatchEvent(Server, EMatchEvent.e_ME_LobFromNet);
							}
							else
							{
								SetMatchEvent(Server, EMatchEvent.e_ME_PassingFromNet);
							}
						}
						else
						{
							SetMatchEvent(Server, EMatchEvent.e_ME_WinnerOnNet);
						}
					}
					else
					{
						StatRc.m_UnforcedError++;

						if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_NetWonAgainstNetFault])
						{
							StatRc.m_NetApproach[1]++;
							if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_RetLobRate])
								SetMatchEvent(Receiv, EMatchEvent.e_ME_LobFaultFromNet);
							else
								SetMatchEvent(Receiv, EMatchEvent.e_ME_PassingFaultFromNet);
						}
						else
						{
							if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_RetLobRate])
								SetMatchEvent(Receiv, EMatchEvent.e_ME_LobFault);
							else
								SetMatchEvent(Receiv, EMatchEvent.e_ME_PassingFault);
						}
					}
				}
				#endregion
			}
			else	// Returning point
			{
                #region Double serve
                // On points the server loses, only the played count of the serve is raised.
                int Type = 0;
                if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_LossOn1stServe])
				{
					StatSv.m_FirstServe[0]++;
                    StatSv.m_WinningOn1stServe[1] += 1;
				}
				else
				{
					Type = 1;
                    StatSv.m_WinningOn2ndServe[1] += 1;
				}
				// A double fault is possible only on a second serve.
				if (Type != 0 && TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_DoubleFault])
				{
					StatSv.m_DoubleFault ++;
					SetMatchEvent(Server, EMatchEvent.e_ME_DoubleFault);
				} 
				#endregion
				else if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_LossOnRallyOn1stServe + Type])
				{
					// From Rally
					if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_FaultOnRally])
					{
						StatSv.m_UnforcedError++;
						if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_RallyLossAgainstNet])
						{
							StatRc.m_NetApproach[0]++;
							StatRc.m_NetApproach[1]++;
							if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_LobRate])
							{
								SetMatchEvent(Server, EMatchEvent.e_ME_LobFault);
							}
							else
							{
								SetMatchEvent(Server, EMatchEvent.e_ME_PassingFault);
							}
						}
						else
						{
							SetMatchEvent(Server, EMatchEvent.e_ME_FaultOnRally);
						}
					}
					#region From Rally Winning
					else
					{
						StatRc.m_Winner++;
						if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_RallyLossAgainstNet])
						{
							StatRc.m_NetApproach[0]++;
							StatRc.m_NetApproach[1]++;
							SetMatchEvent(Receiv, EMatchEvent.e_ME_WinnerOnNet);
						}
						else
						{
							SetMatchEvent(Receiv, EMatchEvent.e_ME_WinnerOnRally);
						}
					}
					#endregion
				}
				else
				{
					// From Net
					StatSv.m_NetApproach[1]++;
					if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_FaultOnNet])
					{
						StatSv.m_UnforcedError++;
						if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_NetLossAgainstNet])
						{
							StatRc.m_NetApproach[0]++;
							StatRc.m_NetApproach[1]++;

							if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_LobRate])
								SetMatchEvent(Server, EMatchEvent.e_ME_LobFaultFromNet);
							else
								SetMatchEvent(Server, EMatchEvent.e_ME_PassingFaultFromNet);
						}
						else
						{
							SetMatchEvent(Server, EMatchEvent.e_ME_FaultOnNet);
						}
					}
					else
					{
						StatRc.m_Winner++;
						if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_NetLossAgainstNet])
						{
							StatRc.m_NetApproach[0]++;
							StatRc.m_NetApproach[1]++;
							if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_RetLobRate])
								SetMatchEvent(Receiv, EMatchEvent.e_ME_LobFromNet);
							else
								SetMatchEvent(Receiv, EMatchEvent.e_ME_PassingFromNet);
						}
						else
						{
							if (TemRandom() < m_Mi.Rate[(int)EMatchRate.e_MR_RetLobRate])
							{
								SetMatchEvent(Receiv, EMatchEvent.e_ME_Lob);
							}
							else
							{
								SetMatchEvent(Receiv, EMatchEvent.e_ME_Passing);
							}
						}
					}
				}
			}
			#endregion
		}
		// The closing checks confirm the game winner passed 3 points and ends ahead.
		if( m_Mi.Tie == 0)
		{
			CAssert.Check( m_Mi.Score[Server] != m_Mi.Score[Receiv], string.Empty );
			CAssert.Check( m_Mi.Score[Server^(KeyPoint?1:0)] > 3, string.Empty );
			CAssert.Check( m_Mi.Score[Server^(KeyPoint?1:0)] > m_Mi.Score[Server^(KeyPoint?1:0)^1], string.Empty );
        }		
        return true;
    }
	#endregion
}
