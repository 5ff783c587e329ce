/*
 * Handles match flow between points on the court. Applause turns an accumulated crowd attitude
 * into one crowd sound per point. SetServingInfo and IsImportantPoint read the score to flag set
 * or match situations. WaitRestart plays the queued announcement and calls InitPoint once
 * m_WaitTime passes. EnterCheatCode collects typed letters in m_Trainer, and CheckCheatCode
 * matches them against fixed codes. DemoStartRecording and DemoStartPlaying write and read a demo
 * header field by field, so both must keep the same order and types, with the version byte
 * deciding which fields exist.
 */
using System;
using UnityEngine;

// Handle the course of the game: scoring, announcement, end of match, etc...

partial class CCourt
{
	//-----------------------
	//----  Announcement ----
	//-----------------------

	// It's the same function for sport, but the cheering in only display for important moment of the match.
	internal ESoundTe Applause()
	{
		// Strange marks a point that was neither clean nor a forced error. It caps the cheering at
		// the app2 tier even when attitude reaches 200 or more.
		bool	Strange=false;

		// Only one reaction is allowed per point, because m_ApplauseCalled is set below. The
		// prediction court never plays sounds. Both cases return es_None without touching any
		// state.
		if(m_ApplauseCalled||m_Prediction)
			return(ESoundTe.es_None);

		ESoundTe	Cheering=ESoundTe.es_None;

		m_ApplauseTime   =(CTooFloat)0;

		m_ApplauseCalled=true;

		m_CrowdWahaTime=(CTooFloat)0;

		// The player at m_Last[0] supplies the error status that decides how much attitude is
		// added.
		CPlayer winner=m_Player[m_Last[0]];
		// The first matching branch applies. A clean point or a forced error counted as a winner
		// adds 80. A possible forced error adds 20. Anything else falls to the Strange branch.
		if(m_Ball.m_Fault==0||winner.m_ForcedError==EForcedError.e_FE_CountAsWinnerForOpponent)
			m_CrowdAttitude+=80;
		else if(m_Ball.m_Fault==0||winner.m_ForcedError==EForcedError.e_FE_Possible)
			m_CrowdAttitude+=20;
		else
		{
			Strange=true;

			EStrikeControl ctrl=GetLastInterestingStrike();
			// With attitude already above 100 and one of the listed m_Last strike conditions true,
			// attitude drops to 0 and the crowd is marked disappointed. Otherwise it is halved,
			// for example from 90 to 45.
			if(m_CrowdAttitude>100&&
			   ((m_Last[1]==4&&m_Last[4]>300)||
			    (ctrl==EStrikeControl.e_DropShot&&m_Last[4]>500)||
			    ((ctrl==EStrikeControl.e_ShortAcceleration||ctrl==EStrikeControl.e_Acceleration)&&
			     (Mathf.Abs(m_Last[5])<1139&&m_Last[4]>es_MaxCamBorder))))
			{
				m_CrowdAttitude=0;
				m_CrowdDisappointed=true;
			}
			else
				m_CrowdAttitude/=2;
		}

		// Cheering happens only in a match and above 20. Each tier also raises attitude so the
		// next point starts high. For example, 0+80=80 gives app1 and sets 256. A following clean
		// point gives 256+80=336, which reaches app3 unless Strange.
		if((m_Match!=0)&&(m_CrowdAttitude>20))
		{
				 if(m_CrowdAttitude< 60){Cheering=ESoundTe.e_Snd_app0;m_CrowdAttitude=192;}
			else if(m_CrowdAttitude<120){Cheering=ESoundTe.e_Snd_app1;m_CrowdAttitude=256;}
			else if(m_CrowdAttitude<200||Strange){Cheering=ESoundTe.e_Snd_app2;m_CrowdAttitude=320;}
			else						{Cheering=ESoundTe.e_Snd_app3;m_CrowdAttitude=384;}
		}
		else
		{
			// The disappointed sound can only play when no cheering tier is chosen.
			// m_CrowdDisappointed is not cleared here.
			if(m_CrowdDisappointed){Cheering=ESoundTe.e_Snd_Crowd_Disappointed;}
			m_CrowdAttitude=0;
		}

		if(Cheering!=ESoundTe.es_None)
		{
			// The end time, in milliseconds, comes from the length of the clip the sound engine
			// last played. The attitude-based formula below is used only when no clip is
			// available.
			m_LastApplause=PlayAnnounce(Cheering);
			m_ApplauseEndTime=-1;
			if(CSoundEngine.m_LastPlayedClip!=null)
				m_ApplauseEndTime=CGameTe.m_CurrentTime.GetInt()+(int)(CSoundEngine.m_LastPlayedClip.length*1000);
			if(m_ApplauseEndTime<0)
				m_ApplauseEndTime=(CGameTe.m_CurrentTime+(2+(CTF)m_CrowdAttitude*CTF.Pm( 5))*es_Court_MaxX).GetInt();

			// This stores the boosted value after the tier, for example 256 after app1.
			m_LastCrowdAttitude=m_CrowdAttitude;
		}
		// When nothing plays, the value from an earlier call comes back unchanged.
		return(m_LastApplause);
	}


	//------------------------
	//----  Serveing Info ----
	//------------------------

	// Compute the availability in score in order to display serving infos
	internal void SetServingInfo(bool GameStart=true)
	{
		// e_HudI_Max means no special serving situation. It remains during a tie-break or when
		// neither side is one game from the set.
		m_ServingInfo=EHudInfo.e_HudI_Max;

		if(m_Tie==0)
		{
			// Team indices are masked with &1 because score arrays hold two sides while teams run
			// 0..3. Example: server leads 5-4 with 6 games per set.
			if(m_Score[m_SetNum][m_ServerTeam&1]>=m_NbGamePerSet-1&&m_Score[m_SetNum][m_ServerTeam&1]>m_Score[m_SetNum][m_ReturnerTeam&1])
			{
				// Holding m_NbSet-1 sets means this set would also win the match.
				if(m_Set[m_ServerTeam&1]==m_NbSet-1)
				{
					// With GameStart false, m_ServingInfo is recomputed without a HUD popup.
					if(GameStart)
						SetHudInfo(EHudInfo.e_HudI_ServingForMatch);
					m_ServingInfo=EHudInfo.e_HudI_ServingForMatch;
				}
				else
				{
					if(GameStart)
						SetHudInfo(EHudInfo.e_HudI_ServingForSet);
					m_ServingInfo=EHudInfo.e_HudI_ServingForSet;
				}
			}
			else if(m_Score[m_SetNum][m_ReturnerTeam&1]>=m_NbGamePerSet-1&&m_Score[m_SetNum][m_ReturnerTeam&1]>m_Score[m_SetNum][m_ServerTeam&1])
			{
				// The returner leads, so the server is serving to stay in the set or match.
				if(m_Set[m_ReturnerTeam&1]==m_NbSet-1)
				{
					if(GameStart)
						SetHudInfo(EHudInfo.e_HudI_ServingToStayInMatch);
					m_ServingInfo=EHudInfo.e_HudI_ServingToStayInMatch;
				}
				else
				{
					if(GameStart)
						SetHudInfo(EHudInfo.e_HudI_ServingToStayInSet);
					m_ServingInfo=EHudInfo.e_HudI_ServingToStayInSet;
				}
			}
		}
	}


	//----------------------------
	//----  Scoring and Reset ----
	//----------------------------

	// Once a player has won a point, the game continue by this function until InitPoint.
	internal void WaitRestart()
	{
		// Announcements happen only on the real court. The prediction court still runs Rally and
		// the restart check below.
		if(m_Prediction==false)
		{
			if(m_NextAnnouncement!=0)
			{
				// With no applause pending, the announcement may start within 1500 ms of the
				// restart time.
				if(CGameTe.m_CurrentTime+es_MinY>m_WaitTime||(CGameTe.m_CurrentTime+1500>m_WaitTime&&m_LastApplause==ESoundTe.es_None))
				{
					// Display a popup to print stats on set
					if(m_NextAnnouncement==ESoundTe.e_Snd_Score_Set1||m_NextAnnouncement==ESoundTe.e_Snd_Score_Set2)
					{
						// The stats menu is skipped when skipping to the end or when the ini
						// disables it. When it opens, the replay availability and the set to
						// display are stored.
						if(CGameTe.m_SkippingTo!=ESkippingDemoPlay.e_SDP_End&&CToo.m_Ini.GetBool("Game","EndOfSetStat",true))
						{
							if(CGameTe.OpenInGameMenu("MatchStat"))
							{
								CToo.m_Ini.SetValue("Intern","Replay",CGameTe.m_Replay.m_NbSnapShot!=0 ? 1 : 0);
								CToo.m_Ini.SetValue("Intern","MatchBoardSet",m_SetNum);
							}
						}
					}

					PlayAnnounce(m_NextAnnouncement,m_AnnounceLanguage);
					// Clearing the queued sound makes it play only once.
					m_NextAnnouncement=0;
				}
			}
		}
		// Rally still runs while waiting for the restart.
		Rally();

		// For a network demo, the restart is held while CNetwork.m_Scoring is nonzero.
		if(CGameTe.m_CurrentTime>=m_WaitTime&&!(m_DemoFromNetwork&&CNetwork.m_Scoring!=0))
		{
			InitPoint(true);
		}
	}

	// Compute the opposite team result which receive the ball
	internal int BallGoToTeam()
	{
		// The ball's travel side is multiplied by player 0's side. A non-negative product gives
		// team 0, including zero. For example, GoSide -1 with Side 1 gives -1, so team 1.
		return(m_Ball.m_GoSide*m_Player[0].m_Side>=0 ? 0 : 1);
	}

	// This kind of cheatings discover hidden feature!
	internal void EnterCheatCode()
	{
		// Key chords toggle win-all-points only outside network play in progress.
		if(CNetworkSys.m_Status!=CNetworkSys.EStatus.e_InProgress)// Network demos can't be altered with cheat code
		{
			if(Input.GetKey(KeyCode.BackQuote)&&Input.GetKey(KeyCode.RightShift)&&Input.GetKey(KeyCode.KeypadMinus))
			{
				// The message and m_LastCheatCode change only on a real state change, so holding
				// the chord repeats nothing.
				if((m_CheatMode&ECheat.e_Cheat_WinAllPoint)==0){CGameTe.PrintInfo("WinAllPoints");m_LastCheatCode=ECheat.e_Cheat_WinAllPoint;}
				m_CheatMode|=ECheat.e_Cheat_WinAllPoint;
			}
			else if(Input.GetKey(KeyCode.LeftControl)&&Input.GetKey(KeyCode.LeftAlt)&&Input.GetKey(KeyCode.Keypad0))
			{
				if((m_CheatMode&ECheat.e_Cheat_WinAllPoint)!=0){CGameTe.PrintInfo("NormalPoints");m_LastCheatCode=ECheat.e_Cheat_WinAllPoint;}
				m_CheatMode&=~ECheat.e_Cheat_WinAllPoint;
			}
		}

		{
			// Any prefix before the first "mt" is dropped, so the buffer starts with "mt".
			int	Pos=m_Trainer.IndexOf("mt");
			if(Pos>=1)
				m_Trainer=m_Trainer.Substring(Pos);
		}
		// Backspace removes one character and echoes the buffer.
		if(Input.GetKeyDown(KeyCode.Backspace))
		{
			if(m_Trainer.Length!=0)m_Trainer=m_Trainer.Substring(0,m_Trainer.Length-1);
			CGameTe.PrintInfoDirect(m_Trainer);
		}
		else if(CInput.AnyKeyDown())
		{
			// The buffer grows strictly as "m", then "mt", then letters. A wrong first key leaves
			// it empty. After "mt", every letter pressed this frame is appended and a check is
			// requested.
			if(m_Trainer.Length==0)
			{
				if(Input.GetKeyDown(KeyCode.M))m_Trainer="m";
			}
			else if(m_Trainer.Length==1)
			{
				if(Input.GetKeyDown(KeyCode.T))m_Trainer="mt";
			}
			else
			{
				for(KeyCode Key=KeyCode.A;Key<=KeyCode.Z;Key++)
				{
					if(Input.GetKeyDown(Key))
					{
						// KeyCode.A to KeyCode.Z are consecutive, so the offset maps to a
						// lowercase letter.
						m_Trainer+=(char)('a'+(Key-KeyCode.A));
						m_NeedToCheckCheatCode=true;
					}
				}
			}
		}
	}

	// Called once a second to see if there is some keys in the buffer that match
	//   a known cheat code...
	internal void CheckCheatCode(bool ForceCheck=false) // Try to find a cheat code matching
	{
		// ForceCheck bypasses the pending flag.
		if(m_NeedToCheckCheatCode||ForceCheck)
		{
			m_NeedToCheckCheatCode=false;
			// Codes need more than the bare "mt" prefix.
			if(m_Trainer.Length>2)
			{
				bool	CheatEnabled=true;

				CGameTe.PrintInfoDirect(m_Trainer);

				{
					// Keeping the last "mt" lets a fresh attempt win, so "mtxmtrun" becomes
					// "mtrun".
					int	Pos=m_Trainer.LastIndexOf("mt");
					if(Pos>0)
						m_Trainer=m_Trainer.Substring(Pos);
				}
				// "mtbal" is tested before the network check, so it also works in network play. It
				// cycles the ball scale index and wraps to 0.
				if(m_Trainer=="mtbal")
				{
					int		i=CBall.m_pScaleSize.GetInt();
					if(++i>=es_Net_PoleWidth)i=0;
					CBall.m_pScaleSize.SetValue(i);
					if(i!=0)
						CGameTe.PrintInfo("BallGrows");
					else
						CGameTe.PrintInfo("NormalBall");
				}
				else if(CNetworkSys.m_Status==CNetworkSys.EStatus.e_InProgress)
				{
					// During network play every other code is rejected, and the buffer is kept.
					CheatEnabled=false;
				}
				else if(m_Trainer=="mtbozo")
				{
					// Toggles the flag, then reapplies it to each active player of the four and
					// recomputes their sweet spots.
					m_CheatMode^=ECheat.e_Cheat_Bozo;
					for(int	i=0;i<4;i++)	// Number of player
					{
						CPlayer	Player=m_Player[i];
						if(Player.m_Info.Soul!=ESoul.e_Soul_Inactif)		// Active ?
						{
							Player.Bozo();
							Player.ComputeStrikeSweetSpot();
							Player.CalculatePersonalSweetspot(true);
						}
					}
					CGameTe.PrintInfo((m_CheatMode&ECheat.e_Cheat_Bozo)!=0 ? "Bozo" : "NoBozo");

					m_LastCheatCode=ECheat.e_Cheat_Bozo;
				}
				else if(m_Trainer=="mtwin"&&m_SetNum<m_NbSet*2-1)
				{
					// Gives team 0 the current set. It enters the wait state and steps the server
					// and returner back by one modulo 4, so 0 becomes -1, which &3 turns into 3.
					// It then clears points and calls WinSet(0). If team 0 now has m_NbSet sets,
					// the Retired flag is written.
					m_WaitTime=(CGameTe.m_CurrentTime+es_Court_MaxY).GetInt();
					m_GameState=EGameState.e_GS_WaitRestart;
					m_ServerTeam--;
					m_ServerTeam&=3;
					m_ReturnerTeam--;
					m_ReturnerTeam&=3;
					m_Ball.m_ServiceSide.Set(1);
					m_Points[0]=m_Points[1]=0;

					m_NbBreakPointSavedByAceInThisGame=0;

					WinSet(0);
					if(m_Set[0]>=m_NbSet)
						CToo.m_Ini.SetValue("Intern","Retired",1);

					CGameTe.PrintInfo("CheatingSet");

					m_LastCheatCode=ECheat.e_Cheat_WinSet;
				}
				else if(m_Trainer=="mtkil")
				{
					// Marks the match retired, gives team 0 m_NbSet sets and ends the match.
					CToo.m_Ini.SetValue("Intern","Retired",1);

					m_Set[0]=m_NbSet;
					WinMatch(0);

					m_LastCheatCode=ECheat.e_Cheat_Kill;
				}
				else if(m_Trainer=="mtrun")
				{
					// Toggles high speed and prints the resulting state.
					m_CheatMode^=ECheat.e_Cheat_HiSpeed;
					if((m_CheatMode&ECheat.e_Cheat_HiSpeed)!=0)CGameTe.PrintInfo("HighSpeed");
					else                                       CGameTe.PrintInfo("NormalSpeed");
					m_LastCheatCode=ECheat.e_Cheat_HiSpeed;
				}
				else if(m_Trainer=="mtall")
				{
					// The message is chosen before the toggle, so it names the new state.
					if((m_CheatMode&ECheat.e_Cheat_WinAllPoint)==0)CGameTe.PrintInfo("WinAllPoints");
					else                                           CGameTe.PrintInfo("NormalPoints");

					m_CheatMode^=ECheat.e_Cheat_WinAllPoint;
					m_LastCheatCode=ECheat.e_Cheat_WinAllPoint;
				}
				else
				{
					CheatEnabled=false;
				}

				// A recognised code clears the buffer. An unknown one keeps it so more letters can
				// be typed.
				if(CheatEnabled)
					m_Trainer=string.Empty;
			}
		}
	}

	/// <summary>
	/// Only when show-error is on, the last strike has a sweet-spot value (m_Last[2] not -1) and
	/// the match is not over, does this show and save the last hitter's aiming. It also writes the
	/// time, that value and the screen-relative side to Intern ini keys.
	/// </summary>
	internal void ShowLastAim()
	{
		CPlayer	Player=m_Player[m_Last[0]];
		if(CGameTe.m_pShowError.GetBool()&&m_Last[2]!=-1&&m_GameState!=EGameState.e_GS_MatchEnd)
		{
			Player.ShowAiming();
			Player.m_AimingFront.SaveBoth();
			Player.m_AimingBack.SaveBoth();

			CToo.m_Ini.SetValue("Intern","TimeSweetSpot",CToo.m_Time);
			CToo.m_Ini.SetValue("Intern","HudSweetSpot",m_Last[2]);
			CToo.m_Ini.SetValue("Intern","SweetSpotSide",Player.m_Side*m_Cam.RenderSide);
		}
	}

	/// <summary>
	/// Records a faulted last strike in the current set's stats for the hitter's side
	/// (m_Last[0]&amp;1), and counts it per strike type when no forced error applies.
	/// </summary>
	internal void LastStrikeOut()
	{
		int	player=m_Last[0]&1;
		CPlayer	Player=m_Player[m_Last[0]];

		CGameTe.PrintInfo("Fault");
		if(m_Last[1]==6)
			m_Stat[m_SetNum][player].m_Stat[9]++;			// Lob hitted by the midle of the court
		else if(m_Last[1]!=5)
		{
			if(Player.m_ForcedError==EForcedError.e_FE_None)
				m_Stat[m_SetNum][player].m_Stat[12]++;		// Out
			else if(Player.m_ForcedError==EForcedError.e_FE_Possible||Player.m_ForcedError==EForcedError.e_FE_CountAsWinnerForOpponent)
				m_Stat[m_SetNum][player].m_Stat[11]++;		// Net

			// On the ball's second strike in a match, the server's serve is saved as a winner
			// under stat 5+m_ServiceNum.
			if(m_Ball.m_NbStrike==2&&m_Match!=0)
				m_Player[m_Server].SaveStrikeResult((EStrikeStat)(5+m_ServiceNum),ref m_Ball.m_Pos,SStrikeResult.EResult.e_Winner,true);

			// Schedules applause 500 ms later unless a time is already set.
			if(!m_ApplauseTime)m_ApplauseTime=CGameTe.m_CurrentTime+500;
		}
		if(Player.m_ForcedError==EForcedError.e_FE_None)
			Player.m_Info.NbStrike[m_Last[1]][2]++;
	}

	//------------------------
	//----  Annoucer mood ----
	//------------------------

	internal bool IsImportantPoint()
	{
		// Check if it's a very important point either for set or game...
		// If yes, have a few more applause.
		if(m_Frame>0)
			return(false);
		// A side threshold is 3 plus m_Tie. Each Is() check gates one announcement category, and
		// the first enabled match returns true.
		if(m_Points[m_ReturnerTeam&1]>=3+m_Tie&&m_Points[m_ReturnerTeam&1]>m_Points[m_ServerTeam&1])
		{
			if(m_Tie!=0)
			{
				if(m_Set[m_ReturnerTeam&1]==m_NbSet-1&&Is(EImportantPoint.e_IP_Match))return(true);	// It's points on the verge of winning the match
				if(Is(EImportantPoint.e_IP_Set))return(true);
			}

			if(m_ServingInfo==EHudInfo.e_HudI_ServingToStayInMatch&&Is(EImportantPoint.e_IP_Match))return(true);			// It's points on the verge of winning the match
			if(m_ServingInfo==EHudInfo.e_HudI_ServingToStayInSet&&Is(EImportantPoint.e_IP_Set))return(true);				// It's points on the verge of winning the set
			if(Is(EImportantPoint.e_IP_Break))return(true);							// It's breaks point to win the game
		}

		// The same checks apply for the server, ending with a plain game point.
		if(m_Points[m_ServerTeam&1]>=3+m_Tie&&m_Points[m_ServerTeam&1]>m_Points[m_ReturnerTeam&1])
		{
			if(m_Tie!=0)
			{
				if(m_Set[m_ServerTeam&1]==m_NbSet-1&&Is(EImportantPoint.e_IP_Match))return(true);	// It's points on the verge of winning the match
				if(Is(EImportantPoint.e_IP_Set))return(true);
			}

			if(m_ServingInfo==EHudInfo.e_HudI_ServingForMatch&&Is(EImportantPoint.e_IP_Match))return(true);	// It's points on the verge of winning the match
			if(m_ServingInfo==EHudInfo.e_HudI_ServingForSet&&Is(EImportantPoint.e_IP_Set))return(true);		// It's points on the verge of winning the set
			if(Is(EImportantPoint.e_IP_Game))return(true);								// It's a game which consists of 4 points
		}
		// The tie-break start and deuce are checked last.
		if(IsTieBreakStart()&&Is(EImportantPoint.e_IP_TieBreakStart))return(true);
		if(m_Tie!=0)
		{
			if(Is(EImportantPoint.e_IP_AllTieBreak))return(true);							// It's a tie-break announcement
		}
		else if(m_Points[0]==3&&m_Points[1]==3&&Is(EImportantPoint.e_IP_Deuce))return(true);

		return(false);
	}

	/// <summary>
	/// Reseeds the shared random generator with Seed and restarts the point. The rest mode is none
	/// only while still in the service phase before a fault. It also counts the desync, shifts
	/// m_AddSimulTime, and clears IK on active players of both the real and prediction courts.
	/// </summary>
	internal void Resynch(int Seed=0)
	{
		CGameSys.m_Random.SetSeed((uint)Seed, 613566701u, 858993401u);
		if(m_GameState==EGameState.e_GS_ServicePhase&&m_ServicePhase<EServicePhase.e_SP_Fault)
			m_RestMode=ERestMode.e_RM_None;
		else
			m_RestMode=ERestMode.e_RM_Resync;
		InitPoint(true);
		CToo.m_Ini.SetValue("NW_Intern","TimeResync",CToo.m_Time);
		m_Resynched=Seed;
		m_AddSimulTime-=es_MaxCamBorderPlayerDown;		// .35 sec where the result is visible on the screen but the IA server is already stop to give next frame
		CNetworkSys.m_NbDesync++;
		for(int p = 0; p < m_Player.Length; p++)
		{
			CPlayer	Player=m_Player[p];
			if(Player.m_Info.Soul!=ESoul.e_Soul_Inactif)		// Active ?
			{
				Player.m_IK.Clear();
				CGameTe.m_pPredCourt.m_Player[p].m_IK.Clear();
			}
		}
		SetReturnY(true);
	}

	internal bool DemoStartRecording(CTooFile Fp)
	{
		// DemoStartPlaying also accepts lower versions, skipping fields newer than them.
		Fp.WriteByte(3);					// 3 or 2, see reading below
		Fp.WriteShort((short)m_Num);
		Fp.WriteShort((short)m_Stadium.m_Num);
		Fp.WriteSByte((sbyte)m_PlayerCfg);			// Tournament or Match between two player
		Fp.WriteSByte((sbyte)m_NbGamePerSet);				// Number of game to win a set
		Fp.WriteSByte((sbyte)m_TieInLastSet);			// Can we use tie break in the last set?
		Fp.WriteSByte((sbyte)m_NbPointInTieBreak);			// Number of points to win a tie-break
		Fp.WriteSByte((sbyte)m_NbPointInMasterTieBreak);	// Number of points to win a master tie-break
		Fp.WriteSByte((sbyte)m_NwControlMode);
		Fp.WriteBool(m_NwTiredness);
		Fp.WriteSByte((sbyte)m_NbSet);
		Fp.WriteTF(CPlayer.m_SweetSpotRadius);
		Fp.WriteTF(CPlayer.m_SweetSpotScale);
		Fp.WriteSByte((sbyte)m_GameType);
		Fp.WriteTF(CPlayer.m_MinAiServiceTime);
		Fp.WriteSByte((sbyte)m_SkillMode);
		Fp.WriteTF(m_Ball.m_k);
		Fp.WriteTF(m_Ball.m_e);
		Fp.WriteBool(m_Ball.m_OnGrass);
		Fp.WriteTF(m_Ball.m_DeltaE);
		Fp.WriteTF(m_SurfaceSpeed);
		Fp.WriteTF(m_HiDeceleration);
		Fp.WriteTF(m_CounterBalance);
		Fp.WriteSByte((sbyte)m_ReboundSound);
		Fp.WriteSByte((sbyte)m_SkidSound);
		Fp.WriteTF(m_Ball.m_CoF);
		Fp.WriteTF(m_Ball.m_NormalReactionDistanceFromCenterOfMass);	//! Distance from plane of court for normal reaction
		Fp.WriteTF(m_Ball.m_CoR.m_c);
		Fp.WriteTF(m_Ball.m_CoR.m_d);
		Fp.WriteTF(m_Ball.m_CoR.m_e);
		Fp.WriteTF(m_Ball.m_CoR.m_f);
		// The count of 43 must match the reader loop.
		for(int	i=0;i<43;i++)
			Fp.WriteTF(CPlayer.m_BonusGround[i]);

		Fp.WriteByte((byte)m_CheatMode);
		Fp.WriteTF(m_MtRunAcceleration);
		Fp.WriteTF(m_MtRunMaxSpeed);
		Fp.WriteTF(m_MtRunAiAcceleration);
		Fp.WriteTF(m_MtRunAiMaxSpeed);
		Fp.WriteByte((byte)m_Feminize);
		Fp.WriteSByte((sbyte)m_ReturnerTeam);
		Fp.WriteSByte((sbyte)m_ServerTeam);
		Fp.WriteBool(CNetworkSys.m_Status==CNetworkSys.EStatus.e_InProgress);
		Fp.WriteSByte((sbyte)CNetworkSys.m_NbLagFrame);
		Fp.WriteTF(CPlayer.m_EliteSweetSpotScale);
		Fp.WriteTF(CPlayer.m_WtaServeSpeedCoeff);
		Fp.WriteBool(m_WhiteOutfit);

		Fp.WriteTF(CPlayer.m_AiFasterReturner);
		Fp.WriteTF(CPlayer.m_AiFasterServer);
		Fp.WriteBool(m_ResumedMatch);

		Fp.WriteTF(CPlayer.m_BallDifficultyScaleForVolley);

		Fp.WriteTF(CPlayer.m_StressLowering);
		Fp.WriteTF(CPlayer.m_SurfaceLowering);
		Fp.WriteInt(m_StressMinDiff);
		Fp.WriteTF(m_RoundStress);
		Fp.WriteTF(CPlayer.m_CoachingMalusScale);

		Fp.WriteFloat(m_Stadium.m_CrowdDensity);
		Fp.WriteUInt(m_Stadium.m_CrowdSeed);
		Fp.WriteBool(m_WorldTourMatch);
		Fp.WriteBool(m_DavisMatch);
		// A null HUD name is written as empty, and the reader turns empty back into null.
		Fp.WriteString(m_pCustomHudName??string.Empty);
		for(int i=0;i<m_TeamName.Length;i++)
		{
			Fp.WriteString(m_TeamName[i]);
			Fp.WriteString(m_TeamNameShort[i]);
		}
		Fp.WriteString(m_pChairUmpireName);
		Fp.WriteString(m_pLineJudgeChairName);

		// These versions are read back and passed to each player's Load.
		Fp.WriteShort((short)CCoach.SHumanExtra.SInfo.GetSaveVersion());
		Fp.WriteShort((short)CPlayerBnk.GetSaveVersion());
		// The Soul byte comes first, and inactive players write nothing more.
		for(int	i=0;i<4;i++)
		{
			CPlayer	Player=m_Player[i];
			Fp.WriteSByte((sbyte)Player.m_Info.Soul);
			if(Player.m_Info.Soul!=ESoul.e_Soul_Inactif)
			{
				Player.m_Info.Save(Fp);
				Player.m_InfoBnk.Save(Fp,true);
				for(int	j=0;j<42;j++)
				{
					Fp.WriteTF(Player.m_Skill[j]);
					Fp.WriteTF(Player.m_OriginalSkill[j]);
				}
				for(int j=0;j<35;j++)
					Fp.WriteTF(Player.m_Talent[j]);

				for(int age=0;age<2;age++)			//! current age and future age
					for(int j=0;j<18;j++)
						Fp.WriteShort((short)Player.m_CoachingValue[age][j]);
				Fp.WriteByte((byte)Player.m_TacticForCoaching);

				Fp.WriteTF(Player.m_BallDifficultyScale);
				Fp.WriteTF(Player.m_PrecisionScale);
				Fp.WriteTF(Player.m_LevelFraction);
				Fp.WriteTF(Player.m_FormOfDay);
				Fp.WriteTF(Player.m_TiredBreath);
				Fp.WriteTF(Player.m_PlayEfficiency);
				Fp.WriteTF(Player.m_MaxXpBoost);
				Fp.WriteTF(Player.m_CoachingMalusStart);
				Fp.WriteBool(Player.m_HumanWorldTourPlayer);
				Fp.WriteTF(Player.m_RallyStressRate);
			}
		}
		// This sentinel is compared by the reader.
		Fp.WriteInt(0x1234);		// Safety
		return(true);
	}

	/// <summary>
	/// Reads a header in DemoStartRecording's order. The version byte v gates fields. The second
	/// short is returned: the stadium number for v&gt;=1, or the tournament number for v&lt;1. A
	/// sentinel mismatch only logs an error.
	/// </summary>
	internal int DemoStartPlaying(CTooFile  Fp)
	{
		// Files with v<1 store a single short, read as t.
		int		v=Fp.ReadByte();
		if(v>=1)
			m_Num=Fp.ReadShort();		// It's the number of the tournament
		int		t=Fp.ReadShort();
			//---- Version 1
		if(v<1)
			m_Num=t;		// It's the number of the tournament

		m_PlayerCfg=Fp.ReadSByte();
		m_NbGamePerSet=Fp.ReadSByte();
		m_TieInLastSet=(ETieInLastSet)(byte)Fp.ReadSByte();
		m_NbPointInTieBreak=Fp.ReadSByte();
		m_NbPointInMasterTieBreak=Fp.ReadSByte();
		m_NwControlMode=(EControlMode)Fp.ReadSByte();
		m_NwTiredness=Fp.ReadBool();
		m_NbSet=Fp.ReadSByte();
		CPlayer.m_SweetSpotRadius=Fp.ReadTF();
		CPlayer.m_SweetSpotScale=Fp.ReadTF();
		m_GameType=Fp.ReadSByte();
		CPlayer.m_MinAiServiceTime=Fp.ReadTF();
		m_SkillMode=(ESkillMode)Fp.ReadSByte();
		m_Ball.m_k=Fp.ReadTF();
		m_Ball.m_e=Fp.ReadTF();
		m_Ball.m_OnGrass=Fp.ReadBool();
		m_Ball.m_DeltaE=Fp.ReadTF();
		m_SurfaceSpeed=Fp.ReadTF();
		m_HiDeceleration=Fp.ReadTF();
		m_CounterBalance=Fp.ReadTF();
		m_ReboundSound=Fp.ReadSByte();
		m_SkidSound=Fp.ReadSByte();
		m_Ball.m_CoF=Fp.ReadTF();
		m_Ball.m_NormalReactionDistanceFromCenterOfMass=Fp.ReadTF();	//! Distance from plane of court for normal reaction
		m_Ball.m_CoR.m_c=Fp.ReadTF();
		m_Ball.m_CoR.m_d=Fp.ReadTF();
		m_Ball.m_CoR.m_e=Fp.ReadTF();
		m_Ball.m_CoR.m_f=Fp.ReadTF();
		for(int	i=0;i<43;i++)
		    CPlayer.m_BonusGround[i]=Fp.ReadTF();

		m_CheatMode=(ECheat)Fp.ReadByte();
		m_MtRunAcceleration=Fp.ReadTF();
		m_MtRunMaxSpeed=Fp.ReadTF();
		m_MtRunAiAcceleration=Fp.ReadTF();
		m_MtRunAiMaxSpeed=Fp.ReadTF();
		m_Feminize=(EFeminize)Fp.ReadSByte();
		m_ReturnerTeam=Fp.ReadSByte();
		m_ServerTeam=Fp.ReadSByte();
		m_DemoFromNetwork=Fp.ReadBool();
		CNetworkSys.m_NbLagFrame=Fp.ReadSByte();
		CPlayer.m_EliteSweetSpotScale=Fp.ReadTF();
		CPlayer.m_WtaServeSpeedCoeff=Fp.ReadTF();
		m_WhiteOutfit=Fp.ReadBool();
		CPlayer.m_AiFasterReturner=Fp.ReadTF();
		CPlayer.m_AiFasterServer=Fp.ReadTF();
		// The value written from m_ResumedMatch is read into m_DemoResumeMatch.
		m_DemoResumeMatch=Fp.ReadBool();
		CPlayer.m_BallDifficultyScaleForVolley=Fp.ReadTF();
		// A zero volley scale is replaced by CTF.Pc(100).
		if(!CPlayer.m_BallDifficultyScaleForVolley)
			CPlayer.m_BallDifficultyScaleForVolley=CTF.Pc(100);

		CPlayer.m_StressLowering=Fp.ReadTF();
		CPlayer.m_SurfaceLowering=Fp.ReadTF();
		m_StressMinDiff=Fp.ReadInt();
		m_RoundStress=Fp.ReadTF();
		CPlayer.m_CoachingMalusScale=Fp.ReadTF();

		m_Stadium.m_CrowdDensity=Fp.ReadFloat();
		m_Stadium.m_CrowdSeed=Fp.ReadUInt();

		// These are defaults for v<2 files, which lack the version shorts.
		int	sinfoVersion=1;
		int	bnkVersion=4;

		if(v>=2)
		{
			m_WorldTourMatch=Fp.ReadBool();
			m_DavisMatch=Fp.ReadBool();
			m_pCustomHudName=Fp.ReadString();
			if(m_pCustomHudName.Length==0)
				m_pCustomHudName=null;
			for(int i=0;i<m_TeamName.Length;i++)
			{
				m_TeamName[i]=Fp.ReadString();
				m_TeamNameShort[i]=Fp.ReadString();
			}
			if(v>=3)
			{
				m_pChairUmpireName=Fp.ReadString();
				m_pLineJudgeChairName=Fp.ReadString();
			}

			sinfoVersion=Fp.ReadShort();
			bnkVersion=Fp.ReadShort();
		}
		else
		{
			// Defaults used for v<2 files.
			m_DavisMatch=false;
			m_TeamName[0]=null;
			m_pCustomHudName=null;
			m_pChairUmpireName=null;
		}

		for(int i = 0; i < 4; i++)
		{
			CPlayer	Player=m_Player[i];
			Player.m_Info.Soul=(ESoul)(byte)Fp.ReadSByte();
			if(Player.m_Info.Soul!=ESoul.e_Soul_Inactif)
			{
				Player.m_Info.Load(Fp,sinfoVersion);
				Player.m_InfoBnk.Load(Fp,bnkVersion,true);
				for(int	j=0;j<42;j++)
				{
					Player.m_Skill[j]=Fp.ReadTF();
					Player.m_OriginalSkill[j]=Fp.ReadTF();
					// The skill is overwritten by the original skill, so playback starts from the
					// unmodified values.
					Player.m_Skill[j]=Player.m_OriginalSkill[j];
				}
				for(int j=0;j<35;j++)
					Player.m_Talent[j]=Fp.ReadTF();

				for(int age=0;age<2;age++)			//! current age and future age
					for(int	j=0;j<18;j++)			// All coaching values: service speed, support height, etc...
						Player.m_CoachingValue[age][j]=Fp.ReadShort();
				Player.m_TacticForCoaching=Fp.ReadByte();

				Player.m_BallDifficultyScale=Fp.ReadTF();
				Player.m_PrecisionScale=Fp.ReadTF();
				Player.m_LevelFraction=Fp.ReadTF();
				Player.m_FormOfDay=Fp.ReadTF();
				Player.m_TiredBreath=Fp.ReadTF();
				Player.m_PlayEfficiency=Fp.ReadTF();
				Player.m_MaxXpBoost=Fp.ReadTF();
				Player.m_CoachingMalusStart=Fp.ReadTF();
				Player.m_HumanWorldTourPlayer=Fp.ReadBool();
				// The rally stress rate exists only from version 2.
				if(v>=2)
					Player.m_RallyStressRate=Fp.ReadTF();
			}
		}

		// For older files, a world tour match is inferred from both players having a TourNum.
		if(v<2)
			m_WorldTourMatch=m_Player[0].m_InfoBnk.TourNum!=-1&&m_Player[1].m_InfoBnk.TourNum!=-1;	// We may miss some but not a big deal

		if(Fp.ReadInt()!=0x1234)
			Debug.LogError("Error: .dmo header corrupted!\n");

		// Flags the court that a demo has just started playing.
		m_DemoJustStarted=true;

		return(t);
	}
}
