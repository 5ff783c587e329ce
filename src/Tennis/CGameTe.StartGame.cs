/*
 * Sets up, ends and draws a tennis match for the game class. StartGame runs a first pass that
 * resets per-match flags and ini keys, prepares either the online session or local demo playback,
 * seeds the random generator and picks the court and stadium; in 3D mode it may load a Unity scene
 * and return early with m_StartingGameSection saved, and a call with First false then runs only
 * the post-loading part. Stop and StopSub end the match, save stats and, for online matches, turn
 * the set, game and point scores into a rating change written to ini and BackupElo. The rendering
 * methods draw off-screen arrows, HUD layers and the live or predicted court, and StartReplay and
 * StopReplay switch the replay on and off.
 */
#define _DEBUG
using System;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;
using jTimer = System.Diagnostics.Stopwatch;


internal partial class CGameTe : CGame
{
	/// <summary>
	/// Returns true on every path, including the early return that waits for a scene load. Section
	/// names the ini section read for Stadium, Court and NbSet.
	/// </summary>
	override public bool StartGame(string Section = null, string Mode = null, bool First = true)
	{
		if (First)
		{
			LogJoystickState();

			#region Generic Stuff
			if (Section == null)
				Section = "TrainingClub";

			m_ConnectionLostOnStart = false;

			m_Rematch = false;

			if (CGameSys.m_Modded)
			{
				CAchievements.UnlockAchievement(EAchievement.e_ACH_Apparemment_pas);
			}

			// Clears prediction, skipping and network-demo state so that none of it carries over
			// from the previous match.
			m_pPredCourt.m_Prediction = false;
			SetSkipping(ESkippingDemoPlay.e_SDP_None);
			m_AutoSkippingTo = ESkippingDemoPlay.e_SDP_None;
			m_Court.m_DemoFromNetwork = false;

			// These keys are zeroed here because StopSub writes the match's rating changes and
			// quit penalties into them.
			CToo.m_Ini.SetValue("NW_Intern", "QuitPenalty", 0);
			CToo.m_Ini.SetValue("NW_Intern", "OtherQuitPenalty", 0);
			CToo.m_Ini.SetValue("NW_Intern", "EloChangeT1", 0);
			CToo.m_Ini.SetValue("NW_Intern", "EloChangeT2", 0);
			m_CancelEloPenalty = false;
			#endregion
			#region NwGame-specific
			if ("NwGame".Equals(Mode, StringComparison.OrdinalIgnoreCase))
			{

				// With PlayerCfg 0, BackupElo is given a reduced rating (Elo 1000 gives 980) and
				// game and give-up counts each raised by one before play starts; StopSub later
				// gives it the unchanged ini figures again because m_AutoEloPenalty is set.
				if (CToo.m_Ini.GetInt("NW_Intern", "PlayerCfg", 0) == 0)
				{
					for (int PNum = 0; PNum < 4; PNum++)
						m_Court.m_Player[PNum].m_LoadedLevel = 0;

					CGameSys.m_pCurrent.BackupElo(
						(int)(CToo.m_Ini.GetInt("OnlineRanking", "Elo", 1000) * 0.98f),
						CToo.m_Ini.GetInt("OnlineRanking", "NbGame", 0) + 1,
						CToo.m_Ini.GetInt("OnlineRanking", "NbGiveUp", 0) + 1,
						true, false);
					m_AutoEloPenalty = true;
				}

				// An error status is recorded in m_ConnectionLostOnStart and forced to InProgress,
				// so the network set-up below still runs and CNetwork.ConnectionLost is only
				// called once the post-loading state has been reset.
				if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_Error)
				{
					m_ConnectionLostOnStart = true;
					CNetworkSys.m_Status = CNetworkSys.EStatus.e_InProgress;
				}
				else if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_Spectating)
				{
					if (CNetworkSys.m_Hosting)
						CNetworkSys.m_Status = CNetworkSys.EStatus.e_InProgress;
				}
				else
				{
					if (CNetworkSys.m_Hosting)
					{
						// The host goes through NotConnected while contacting the global server,
						// then has its public id cleared and is set to InProgress.
						CNetworkSys.m_Status = CNetworkSys.EStatus.e_NotConnected;
						CNetworkSys.GlobalServerContact();
						CNetworkSys.m_PublicId = 0;
						CNetworkSys.m_Status = CNetworkSys.EStatus.e_InProgress;
					}
				}

				// The rematch flag is read once and cleared, so a later start is a rematch only if
				// the flag is set again.
				m_Rematch = CToo.m_Ini.GetBool("NW_Intern", "Rematch", false);
				CToo.m_Ini.SetValue("NW_Intern", "Rematch", 0);

				CToo.m_Ini.SetValue("NW_Intern", "Hosting", CNetworkSys.m_Hosting);

				CNetwork.m_Scoring = 0;

				if (CGameSys.m_DemoMode == EDemoMode.e_Playing)
					CGameSys.m_DemoMode = EDemoMode.e_None;

				// m_pSwappedInput points at this table until StopSub sets it to null. All nine
				// entries are set to -1, then each human local player gets a slot: 0 or 1 when
				// observing (PlayerCfg 4), otherwise 0 or 2; local players 1 and 3 give
				// m_SwappedInput[1]=0 and m_SwappedInput[3]=2.
				m_pSwappedInput = m_SwappedInput;

				for (int c = 0; c < 9; c++)
					m_SwappedInput[c] = -1;

				var Observing = CToo.m_Ini.GetInt("NW_Intern", "PlayerCfg", 0) == 4;
				for (int LocalIndex = 0; LocalIndex < 2; LocalIndex++)
				{
					CPlayer P = m_Court.m_Player[m_Court.m_LocalPlayer[LocalIndex]];
					if (P.m_Info.Soul == ESoul.e_Human)
						m_SwappedInput[m_Court.m_LocalPlayer[LocalIndex]] = Observing ? LocalIndex : LocalIndex * 2;
				}
			}
			#endregion
			#region Non-NwGame-specific
			else
			{
				#region Local (non-net) game
				for (int PlayerNum = 0; PlayerNum < 4; PlayerNum++)
				{
					m_Court.m_Player[PlayerNum].m_Distant = false;
				}
				// Outside a running online session the status falls back to NotConnected, unless
				// the network is disabled, and any web session is closed and its id cleared.
				if (CNetworkSys.m_Status != CNetworkSys.EStatus.e_InProgress)
				{
					if (CNetworkSys.m_Status != CNetworkSys.EStatus.e_Disabled)
						CNetworkSys.m_Status = CNetworkSys.EStatus.e_NotConnected;
					if (CNetworkSys.m_SessionId != 0)
					{
						CNetworkSys.KeepWebSessionAlive(false, false);
						CNetworkSys.m_SessionId = 0;
					}
				}
				#endregion
				#region Sync with previous stuff
				CNetwork.SetOtherPeerState(CNetworkSys.EMisc.e_Idle);
				#endregion
				#region Demo playback (no network)
				// Demo playback is only looked up outside a tour match. Intern/RecordPlay wins and
				// plays without streaming; when it is empty, Record/Play is used with streaming
				// on. Any non-empty name switches the mode to Playing.
				if (CGame.m_Tour.m_InMatch == CWorldTour.EInMatch.e_IM_No)
				{
					CGameSys.m_DemoName = CToo.m_Ini.GetString("Intern", "RecordPlay", string.Empty);
					CGameSys.m_DemoStreaming = EDemoStreaming.e_No;
					if (CGameSys.m_DemoName.Length == 0)
					{
						CGameSys.m_DemoStreaming = EDemoStreaming.e_Yes;
						CGameSys.m_DemoName = CToo.m_Ini.GetString("Record", "Play", string.Empty);
					}
					if (CGameSys.m_DemoName.Length > 0)
						CGameSys.m_DemoMode = EDemoMode.e_Playing;
				}
				else
				{
					if (CGameSys.m_DemoMode == EDemoMode.e_Playing)
						CGameSys.m_DemoMode = EDemoMode.e_None;
				}
				#endregion
			}
			#endregion

			#region Common

			// Auto-recording only switches to recording when no demo is being played.
			m_AutoRecord = (EAutoRecord)CToo.m_Ini.GetInt("Record", "AutoRecord", (int)EAutoRecord.e_no);
			if ((m_AutoRecord != EAutoRecord.e_no) && (CGameSys.m_DemoMode != EDemoMode.e_Playing))
				CGameSys.m_DemoMode = EDemoMode.e_Recording;

			CNetwork.SeedMatch();
			// A rematch reseeds from m_RandSeed*3 with two fixed values; otherwise the current
			// first state word is kept in m_RandSeed so a later rematch can rebuild the same seed
			// from it.
			if (m_Rematch)
			{
				CGameSys.m_Random.SetSeed((uint)(m_RandSeed * 3), 613566701u, 858993401u);
			}
			else
			{
				m_RandSeed = (int)CGameSys.m_Random.m_s1;
			}

			// Defaults are stadium -1 and court 7. Because they are out parameters, DemoOpen
			// overwrites both values whenever it is called, and a successful open snapshots the
			// random state for the checks made after Court.Init.
			int StadNum = CToo.m_Ini.GetInt(Section, "Stadium", -1);
			int CourtType = CToo.m_Ini.GetInt(Section, "Court", 7);

			if ((CGameSys.m_DemoMode == EDemoMode.e_Playing) && DemoOpen(out StadNum, out CourtType))
				m_RandomBak.CopyFrom(CGameSys.m_Random);

			HandleMenuLight();

			m_Court.SetNum(Section, CourtType, StadNum);

			// In 3D mode the stadium scene is loaded when Load asks for it or the active scene has
			// another name (compared ignoring case); the method then returns early and the
			// post-loading part below is skipped for this call.
			bool UnloadResources = m_Court.m_Stadium.Load(StadNum, GetStadiumMode());

			if (GetStadiumMode() == EStadiumMode.e_3d)
			{
				Scene LoadedScene = SceneManager.GetActiveScene();
				if (UnloadResources || (!LoadedScene.name.Equals(m_Court.m_Stadium.m_Name, StringComparison.OrdinalIgnoreCase)))
				{
					SceneManager.LoadScene(m_Court.m_Stadium.m_Name);
					m_StartingGameSection = Section;
					CGameSys.m_Initializing = CGameSys.EInitializing.e_WaitingSceneBeforeGame;
					return true;
				}
			}

			#endregion
		}
		#region Common post-stadium loading

		// From here on the code runs on both the first call and the call made after the scene is
		// loaded.
		m_WinMatch = 0;

		m_NewPause = -1;

		m_CurrentTime = 0;

		m_Court.Init(Section, m_Rematch);

		m_Replay.Init(m_Court.m_Player);
		m_Replay.Reset();

		if (CGameSys.m_DemoMode == EDemoMode.e_Recording)
		{
			DemoStartRecording();
		}
		else if (CGameSys.m_DemoMode == EDemoMode.e_Playing)
		{
			// During playback, court and replay set-up must not have consumed random numbers: all
			// three state words must still match the snapshot taken after DemoOpen.
			CAssert.Check(CGameSys.m_Random.m_s1 == m_RandomBak.m_s1, string.Empty);
			CAssert.Check(CGameSys.m_Random.m_s2 == m_RandomBak.m_s2, string.Empty);
			CAssert.Check(CGameSys.m_Random.m_s3 == m_RandomBak.m_s3, string.Empty);
		}

		CGameSys.PlayMusic(EMusic.e_main, true);

		ResetTime();

		// NoHuman stays true only when no player slot has a human soul; the loop stops at the
		// first human found.
		bool NoHuman = true;
		{
			for (int PlayerNum = 0; PlayerNum < CCourt.m_NbPlayer; PlayerNum++)
			{
				CPlayer P = m_Court.m_Player[PlayerNum];
				if (P.m_Info.Soul == ESoul.e_Human)
				{
					NoHuman = false;
					break;
				}
			}
		}

		#region NwPlayer and NwTv Specific
		if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress)
		{
			Debug.LogFormat("\n\t===Net Start===\n\tNbLagFrame = {0:D}; NbHuman = {1:D}\n", CNetworkSys.m_NbLagFrame, CNetwork.m_NbLocalHuman);

			CNetwork.SendMiscState(CNetworkSys.EMisc.e_Idle, true);

			CToo.m_Ini.SetValue("NW_Intern", "NbLagFrame", CNetworkSys.m_NbLagFrame);

			// A client overwrites the section's Court, Stadium and NbSet with the NW_Intern backup
			// values, defaulting to 0, -1 and 1.
			if (!CNetworkSys.m_Hosting)
			{
				CToo.m_Ini.SetValue(Section, "Court", CToo.m_Ini.GetInt("NW_Intern", "CourtBak", 0));
				CToo.m_Ini.SetValue(Section, "Stadium", CToo.m_Ini.GetInt("NW_Intern", "StadiumBak", -1));
				CToo.m_Ini.SetValue(Section, "NbSet", CToo.m_Ini.GetInt("NW_Intern", "NbSetBak", 1));
			}

			if (CNetwork.m_OtherTrial && CGameSys.m_Trial)
			{
				m_NwTrialTime = 636f;
			}
			else
			{ // -4 stands for: there was no trial time limit to begin with
				m_NwTrialTime = -4f;
			}
			CNetworkSys.BlockChat(false);
			CNetworkSys.OtherBlockChat(false);
		}
		#endregion
		#region Non-network Specific
		else
		{
			m_NwTrialTime = -1f; // Trial Time, in Game
			if (CGameSys.m_DemoMode == EDemoMode.e_Playing)
			{
				CToo.m_Ini.SetValue("NW_Intern", "NbLagFrame", CNetworkSys.m_NbLagFrame);
			}
			else
			{
				// The help menu opens paused only when a human is playing and no demo is being
				// played back.
				if (CToo.m_Ini.GetBool("Menu", "AutoShowHelp", true) && !NoHuman)
				{
					SetPause(false, 1);
					OpenInGameMenu("InGameHelp", 1f);
				}
			}
		}
		#endregion

		CToo.m_Ini.SetValue("NW_Intern", "Status", CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress);
		// DemoPlayback is 2 for a demo received over the network, 1 for a local one and 0 when
		// nothing is being played.
		CToo.m_Ini.SetValue("Intern", "DemoPlayback", (CGameSys.m_DemoMode == EDemoMode.e_Playing) ? (m_Court.m_DemoFromNetwork ? 2 : 1) : 0);
		CToo.m_Ini.SetValue("Intern", "DemoMode", (int)CGameSys.m_DemoMode);
		CToo.m_Ini.SetValue("NW_Intern", "TrialTime", -1);
		m_pLagRatio.SetValue(0);

		m_MyLastGoodTime = CToo.m_SystemTime;
		m_HisLastGoodTime = CToo.m_SystemTime;
		m_MyBadWhenGaveUp = 0;
		m_MaxMenuTime = 60f;
		m_MatchStartTime = CToo.m_SystemTime;
		m_OnImportantPoint = -1;
		m_Court.m_NbCoachedPlayer = 0;
		CMenuManagerSys.m_BgGameAvailable = true;

		m_AutoSkippingTo = ESkippingDemoPlay.e_SDP_None;
		m_SkipWaitingTime = false;

		// The connection loss seen before the match is reported only now, after the timers and
		// menu state have been reset.
		if (m_ConnectionLostOnStart)
		{
			CNetwork.ConnectionLost(true);
		}

		if (CGameSys.m_DemoMode == EDemoMode.e_Playing)
		{
			OpenInGameMenu("HudDemoPlaying", 0);
		}
		else if (NoHuman)
		{
			// In a tour match only AI players whose tour entry is human are coachable; otherwise
			// every occupied slot is. Players 0 and 2 give CoachedPlayerNum1=1,
			// CoachedPlayerNum2=3 and NbCoachablePlayer=2.
			for (int n = 0; n < CCourt.m_NbPlayer; n++)
			{
				var P = m_Court.m_Player[n];
				if (m_Tour.m_InMatch == CWorldTour.EInMatch.e_IM_Yes)
				{
					if ((P.m_Info.Soul != ESoul.e_AI) || (P.m_InfoBnk.TourNum == -1) || (!CGame.m_Tour.GetPlayerTour(P.m_InfoBnk.TourNum).Human))
						continue;
				}
				else
				{
					if (P.m_Info.Soul == ESoul.e_None) continue;
				}

				string key = string.Format("CoachedPlayerNum{0}", (char)('1' + m_Court.m_NbCoachedPlayer));
				CToo.m_Ini.SetValue("Intern", CMenuManagerSys.GetIniText(key), n + 1);
				m_Court.m_NbCoachedPlayer++;
			}

			CToo.m_Ini.SetValue("Intern", "NbCoachablePlayer", m_Court.m_NbCoachedPlayer);
			OpenInGameMenu("RTM_Coaching", 0);
		}
		else
		{
			// Picks the easiest AI: merit is Level*100 + (10 - SubLevel), and the lowest merit
			// wins, so a lower level wins first and, within one level, a higher sublevel. Level 2
			// sub 5 (merit 205) beats level 2 sub 3 (merit 207) and stores 205. With no AI the
			// stored value is left unchanged.
			int D3dMerit = 10000;
			for (int PlayerNum = 0; PlayerNum < CCourt.m_NbPlayer; PlayerNum++)
			{
				CPlayer P = m_Court.m_Player[PlayerNum];
				if (P.m_Info.Soul == ESoul.e_AI)
				{
					int CurrMerit = P.m_Info.Level * 100 + (10 - P.m_Info.GetSubLevel());
					if (CurrMerit < D3dMerit)
					{
						D3dMerit = CurrMerit;
						CGameSys.m_Difficulty3dLevel = P.m_Info.Level * 100 + P.m_Info.GetSubLevel();
					}
				}
			}
		}

		SetLastRunningTime();
		#endregion

		#region NwPlayer Specific
		if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress)
		{
			string hello = CMenuManagerSys.GetTextDirect("ChatStart");
			// The first start line falls back to "***" when its text is missing; the second is
			// added only if it exists.
			CNetworkSys.AddChatLine(hello ?? "***", -1, true, false);

			hello = CMenuManagerSys.GetTextDirect("ChatStart2");
			if (hello != null)
				CNetworkSys.AddChatLine(hello, -1, true, false);
		}
		#endregion

		#region NET Sessions
		if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress)
		{
			// The prediction court is initialised and then filled from the live court before
			// online play begins.
			CPredictionCopy.CopyPredInit( m_pPredCourt, m_Court );
			CPredictionCopy.CopyPred( m_pPredCourt, m_Court );
		}
		#endregion

		return true;
	}

	public static bool OpenInGameMenu(string Name = "InGame", float Param1 = 0)
	{
		// AfterAnim runs before the menu opens; the result is whatever CGameSys.OpenInGameMenu
		// returns.
		AfterAnim();
		return CGameSys.OpenInGameMenu(Name, Param1);
	}

	// Records when the game was last played and at which difficulties (the stats LastRunTime, Difficulty, Difficulty3D).
	internal void SetLastRunningTime()
	{
		// Each stat id is the position of its name in m_StatID, cast to the enum; the time is Unix
		// seconds cast to int.
		CAchievements.SetStat((EAchievementStat)Array.IndexOf(m_StatID, "LastRunTime"), (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(), false);
		CAchievements.SetStat((EAchievementStat)Array.IndexOf(m_StatID, "Difficulty"), CGameSys.m_DifficultyLevel, false);
		CAchievements.SetStat((EAchievementStat)Array.IndexOf(m_StatID, "Difficulty3D"), CGameSys.m_Difficulty3dLevel, false);
	}

	public override bool Stop(string Mode = null)
	{
		// A match that has not ended yet is saved when Mode is SaveMatch: tour matches go to
		// LastLoaded.match and leave tour-match state, other matches are saved under TrainingClub.
		if (m_Court.m_GameState != EGameState.e_GS_MatchEnded)
		{
			bool SaveStats = true;
			if ((Mode != null) && Mode.Equals("SaveMatch", StringComparison.OrdinalIgnoreCase))
			{
				if (CGame.m_Tour.m_InMatch == CWorldTour.EInMatch.e_IM_Yes)
				{
					CGame.m_Tour.SaveMatch("LastLoaded.match", true);
					CToo.m_Ini.SetValue("WT_Sav", "InMatch", 1);

					CGame.m_Tour.m_InMatch = CWorldTour.EInMatch.e_IM_No;
				}
				else
				{ // The current match is started as a non-tour match
					CGame.m_Tour.SaveMatch("TrainingClub", false);
				}
				// Marking the match ended before StopSub makes its FirstTime false, so a saved
				// match skips the online rating update and ExportMatchStats, and it saves no
				// stats.
				m_Court.m_GameState = EGameState.e_GS_MatchEnded;
				SaveStats = false;
			}
			return StopSub(SaveStats);
		}
		else
		{
			// An already ended match only records the running time and, for a host left in error,
			// hosts again on the same port.
			SetLastRunningTime();
			if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_Error && CNetworkSys.m_Hosting)
				CNetworkSys.Host(CNetworkSys.m_Port);	// the opponent was lost during the match: waiting for another, listed again
			return true;
		}
	}


	internal bool StopSub(bool SaveStats = true, bool Exiting = false)
	{
		// FirstTime guards the work that must happen once per match: the rating update and
		// ExportMatchStats.
		bool FirstTime = (m_Court.m_GameState != EGameState.e_GS_MatchEnded);
		m_Court.m_GameState = EGameState.e_GS_MatchEnded;
		m_Court.m_RenderResult = true;

		if (SaveStats)
		{
			m_Court.SavePlayersStat();
			for (int PlayerNum = 0; PlayerNum < CCourt.m_NbPlayer; PlayerNum++)
			{
				CPlayer P = m_Court.m_Player[PlayerNum];
				// Dist[0] is scaled by 0.00001 before being added, so 250000 adds 2.5 to the
				// distance stat.
				P.IncreaseStat(EAchievementStat.e_Distance, P.m_Info.Dist[0] * 0.01f * 0.001f);
			}
		}

		// The demo mode is read before DemoClose runs, and that value is what ExportMatchStats
		// receives.
		EDemoMode DemoMode = CGameSys.m_DemoMode;
		DemoClose();
		m_pSwappedInput = null;

		if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_Error)
		{
			CToo.m_Ini.SetValue("NW_Intern", "CheckBld", 0);
		}

		if (FirstTime)
		{
			if ((CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress) || (CNetworkSys.m_Status == CNetworkSys.EStatus.e_Error))
			{
				m_OnlineMatchLost = false;

				if (m_Court.m_PlayerCfg == 0)
				{
					int OldElo = CToo.m_Ini.GetInt("OnlineRanking", "Elo", 1000);
					int NbGame = CToo.m_Ini.GetInt("OnlineRanking", "NbGame", 0) + 1;
					int NbXxx = CToo.m_Ini.GetInt("OnlineRanking", "NbGiveUp", 0);
					int GameBalance = 0;
					int SetNum = 0;
					int NewElo = OldElo;

					// Exiting with no give-up recorded is scored as a give-up by the side
					// CToo.OppIndex returns.
					if ((m_Court.m_GiveUp == -1) && Exiting)
					{
						m_Court.m_GiveUp = CToo.OppIndex(CNetworkSys.m_Hosting);
					}

					// In these cases the other side's set count goes back to m_SetBeforeGiveUp.
					// The give-up is then either handed to the other side, who is credited with
					// all the sets, or cleared.
					if ((m_NwTrialTime == 0)
						|| (m_NwTrialTime == -2)
						|| (((m_Court.m_GiveUp == CToo.OppIndex(CNetworkSys.m_Hosting)) && CNetwork.IsBadState(m_OtherPeerStateWhenGaveUp))
						|| ((m_Court.m_GiveUp == CToo.Index(CNetworkSys.m_Hosting)) && (m_MyBadWhenGaveUp != 0))))
					{
						m_Court.m_Set[m_Court.m_GiveUp ^ 1] = m_Court.m_SetBeforeGiveUp;
						if ((m_NwTrialTime != -2) && (m_NwTrialTime != 0) // Was not the TL that stopped the match
							&& ((m_Court.m_GiveUp == CToo.Index(CNetworkSys.m_Hosting)) && (m_MyBadWhenGaveUp != 0) && (CToo.m_SystemTime - m_MyLastGoodTime >= 30) || (m_Court.m_GiveUp == CToo.OppIndex(CNetworkSys.m_Hosting)) && ((CToo.m_SystemTime - m_HisLastGoodTime) >= 30))
							&& (m_Court.m_SetBeforeGiveUp < m_Court.m_NbSet))
						{
							m_Court.m_GiveUp ^= 1;
							m_Court.m_Set[m_Court.m_GiveUp ^ 1] = m_Court.m_NbSet;
						}
						else
						{
							m_Court.m_GiveUp = -1;
						}
						CToo.m_Ini.SetValue("StatTeam1Set0", "GiveUp", m_Court.m_GiveUp);
						m_Court.UpdateStat(false);      // the match's end shows the sets given back
					}

					// With sets level, in a started match where the current set is one game apart,
					// the balance is seeded with the opposite difference and the count with -1, so
					// the loop cancels that lead. Set score 3-2 starts at -1, then the loop adds 1
					// to reach 0, and the count ends at 4.
					if (m_Court.m_Set[0] == m_Court.m_Set[1])
					{
						if ((m_Court.m_SetNum > 0) || (m_Court.m_Score[0][0] + m_Court.m_Score[0][1] > 2))
						{
							if (Mathf.Abs(m_Court.m_Score[m_Court.m_SetNum][0] - m_Court.m_Score[m_Court.m_SetNum][1]) == 1)
							{
								GameBalance = m_Court.m_Score[m_Court.m_SetNum][1] - m_Court.m_Score[m_Court.m_SetNum][0];
								--SetNum;
							}
						}
					}

					// GameBalance adds each set's game difference plus one for a side reaching
					// NbGamePerSet+1 games; SetNum counts games played plus one per such set. With
					// 6 games per set, 7-5 gives balance 3 and count 13.
					for (int SetNum_i = 0; SetNum_i <= m_Court.m_SetNum; SetNum_i++)
					{
						if (m_Court.m_Score[SetNum_i][0] == m_Court.m_NbGamePerSet + 1)
						{
							++GameBalance;
							++SetNum;
						}
						else if (m_Court.m_Score[SetNum_i][1] == m_Court.m_NbGamePerSet + 1)
						{
							--GameBalance;
							++SetNum;
						}
						GameBalance += (m_Court.m_Score[SetNum_i][0] - m_Court.m_Score[SetNum_i][1]);
						SetNum += (m_Court.m_Score[SetNum_i][0] + m_Court.m_Score[SetNum_i][1]);
					}

					bool Count = true;
					bool Trial = false;
					// Trial marks a give-up after fewer than two counted games by the side that is
					// behind in games or, with games level, behind by two points or more; the
					// rating is then left unchanged and the quit penalty is milder.
					if ((m_Court.m_GiveUp != -1) && (SetNum < 2))
					{
						if ((GameBalance > 0) && (m_Court.m_GiveUp == 1) || ((GameBalance < 0) && (m_Court.m_GiveUp == 0)))
						{
							Trial = true;
						}
						else if (GameBalance == 0)
						{
							if ((m_Court.m_Points[0] >= m_Court.m_Points[1] + 2) && (m_Court.m_GiveUp == 1) || ((m_Court.m_Points[0] <= m_Court.m_Points[1] - 2) && (m_Court.m_GiveUp == 0)))
							{
								Trial = true;
							}
						}
					}

					// A two-point lead in the current game adds one game to the balance and the
					// count, but only when the balance is not zero. GameBal_4Cnv also gains one
					// when the side that is behind on points is the one giving up.
					int GameBal_4Cnv = SetNum;
					if (GameBalance != 0)
					{
						if (m_Court.m_Points[0] >= m_Court.m_Points[1] + 2)
						{
							++GameBalance;
							++SetNum;
							if (m_Court.m_GiveUp == 1) ++GameBal_4Cnv;
						}
						else if (m_Court.m_Points[0] <= m_Court.m_Points[1] - 2)
						{
							--GameBalance;
							++SetNum;
							if (m_Court.m_GiveUp == 0) ++GameBal_4Cnv;
						}
					}


					// The online-win stat goes up once at least 6 games are counted and m_GiveUp
					// is not the (Hosting ? 0 : 1) side.
					if (SetNum >= 6)
					{
						if (m_Court.m_GiveUp != (CNetworkSys.m_Hosting ? 0 : 1))
						{
							CAchievements.IncreaseStat(EAchievementStat.e_WinOnline, 1);
						}
					}

					// The rating changes only after 4 or more games, a give-up with GameBal_4Cnv
					// of at least 2, or a Trial; otherwise a give-up by the (Hosting ? 0 : 1) side
					// after at least one game only raises the give-up count, and any other case
					// stores nothing.
					if ((SetNum >= 4) || ((m_Court.m_GiveUp != -1) && (GameBal_4Cnv >= 2)) || Trial)
					{
						bool CancelWin = false;

						float PointDiffDiv = CToo.m_Ini.GetInt("NW_Intern", "PointDiffDiv", 6);
						float WinningExpDiv = CToo.m_Ini.GetInt("NW_Intern", "WinningExpDiv", 2000);
						float ConvergSpeed = CToo.m_Ini.GetInt("NW_Intern", "ConvergSpeed", 100);

						var winner = GameBalance > 0 ? 0 : 1;

						// When the side ahead in games is the one giving up, a lost connection
						// with that side down 0-1 in sets swaps the sets, clears the give-up and
						// halves the result later; otherwise the balance drops to 0.
						if ((GameBalance != 0) && (m_Court.m_GiveUp == winner))
						{
                            if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_Error && m_Court.m_Set[winner] == 0 && m_Court.m_Set[winner^1] == 1)
                            {
                               m_Court.m_Set[winner] = 1;
                               m_Court.m_Set[winner^1] = 0;
                               m_Court.m_GiveUp = -1;
                               CancelWin = true;
                            }
                            else
							{
								GameBalance = 0;
							}
						}
						else if ((m_Court.m_Set[0] != m_Court.m_Set[1]) && (GameBalance * (m_Court.m_Set[0] - m_Court.m_Set[1]) <= 0))
						{
							GameBalance = 1;
						}

						GameBalance = Mathf.Abs(GameBalance);
						// GameBalance is already non-negative here. A balance of 0 gives 0.5; a
						// balance of 6 with the divisor 6 gives 1 - 0.25 = 0.75.
						float PointDiffFactor = 1 - Mathf.Pow(0.5f, 1 + (GameBalance / PointDiffDiv));
						float MyElo = OldElo;
						float OppElo = Mathf.Max(CNetworkSys.m_OpponentElo, 300); // assuming a darn easy opponent

						// Expected score on a logistic curve: my 1000 against 1200 with divisor
						// 2000 gives 1/(1+10^0.1), about 0.443.
						float WinningExp = 1.0f / (1.0f + Mathf.Pow(10.0f, (OppElo - MyElo) / WinningExpDiv));
						if ((m_Court.m_Set[CNetworkSys.m_Hosting ? 0 : 1] - m_Court.m_Set[CNetworkSys.m_Hosting ? 1 : 0] < 0)
							|| ((m_Court.m_Set[0] == m_Court.m_Set[1]) && (GameBalance < 0)))
						{ // I lost
							m_OnlineMatchLost = true;
							
							// A loss flips the factor, so 0.75 becomes 0.25. Each clamp below sets
							// the expectation equal to the factor, which makes the change round to
							// 0.
							PointDiffFactor = 1 - PointDiffFactor;
							if ((WinningExp < PointDiffFactor) && (SetNum - GameBalance <= 2))
								WinningExp = PointDiffFactor;

							if (WinningExp < PointDiffFactor)
							{
								if (m_Court.m_GiveUp == (CNetworkSys.m_Hosting ? 0 : 1))
								{
									WinningExp = PointDiffFactor;
								}
							}

							if (WinningExp > PointDiffFactor)
							{
								if (m_Court.m_GiveUp == (CNetworkSys.m_Hosting ? 1 : 0))
								{
									WinningExp = PointDiffFactor;
								}
							}
							// Rounds half up: 100*(0.25-0.443)+0.5 = -18.8, floored to -19.
							NewElo += Mathf.FloorToInt(ConvergSpeed * (PointDiffFactor - WinningExp) + 0.5f);
						}
						else
						{ // I won
							m_OnlineMatchLost = false;
							if ((WinningExp > PointDiffFactor) && (SetNum - GameBalance <= 2))
								WinningExp = PointDiffFactor;

							if ((WinningExp < PointDiffFactor) && (m_Court.m_GiveUp == CToo.OppIndex(CNetworkSys.m_Hosting)))
							{
								WinningExp = PointDiffFactor;
							}

							if ((WinningExp > PointDiffFactor) && (m_Court.m_GiveUp == CToo.Index(CNetworkSys.m_Hosting)))
							{
								WinningExp = PointDiffFactor;
							}

							// Rounds half down: 100*(0.75-0.443)-0.5 = 30.2, which becomes 31.
							NewElo += Mathf.CeilToInt(ConvergSpeed * (PointDiffFactor - WinningExp) - 0.5f);
						}

						if (Trial)
						{
							NewElo = OldElo;
						}

						int EloDiff = NewElo - OldElo;

						// Keeps about half the change: 15 is cut by 7 to leave 8, and the game is
						// not counted.
						if(CancelWin)
						{
                            EloDiff /= 2;
					        NewElo -= EloDiff;
							EloDiff = NewElo - OldElo;
							NbGame--;
						}

						// The local side's change goes to EloChangeT1 when hosting and EloChangeT2
						// otherwise, and the other key gets the negated value; the opponent's
						// rating, game count and online level are updated to match.
						CToo.m_Ini.SetValue("NW_Intern", CNetworkSys.m_Hosting ? "EloChangeT1" : "EloChangeT2", EloDiff);
						CToo.m_Ini.SetValue("NW_Intern", CNetworkSys.m_Hosting ? "EloChangeT2" : "EloChangeT1", -EloDiff);
						var OtherNbGame = CToo.m_Ini.GetInt("NW_Intern", "OtherNbGameELO", 0) + 1;
						CNetworkSys.m_OpponentElo -= EloDiff;
						CToo.m_Ini.SetValue("NW_Intern", "OtherELO", CNetworkSys.m_OpponentElo);
						CToo.m_Ini.SetValue("NW_Intern", "OtherNbGameELO", OtherNbGame);
						CToo.m_Ini.SetValue("NW_Intern", "OtherLevel", CNetwork.GetOnlineLevel(CNetworkSys.m_OpponentElo, OtherNbGame));

						// The quit penalty works on NewElo after the rating change: 1500 times
						// 0.99 is 1485; with HudInfo 4 it becomes 1440, and Exiting takes it to
						// 1425, so the penalty is 75.
						if (m_Court.m_GiveUp == CToo.OppIndex(CNetworkSys.m_Hosting))
						{
							int OldElo_161101 = NewElo;
							if (Trial) NewElo = (int)(NewElo * 0.995f);
							else NewElo = (int)(NewElo * 0.99f);

							if (CToo.m_Ini.GetInt("Intern", "HudInfo", 0) == 4) NewElo = (int)(NewElo * 0.97f);

							if (Exiting) NewElo = (int)(NewElo * 0.99f);

							CToo.m_Ini.SetValue("NW_Intern", "QuitPenalty", OldElo_161101 - NewElo);
							NbXxx++;
						}
						else if (m_Court.m_GiveUp == CToo.Index(CNetworkSys.m_Hosting))
						{
							// Here NewElo is not changed; the same rates, without the Exiting
							// factor, are applied to the opponent's rating to give QuitPenalty.
							float rate_161101 = Trial ? 0.995f : 0.99f;
							if (CToo.m_Ini.GetInt("Intern", "HudInfo", 0) == 4) rate_161101 *= 0.97f;
							CToo.m_Ini.SetValue("NW_Intern", "OtherQuitPenalty", true);
							CToo.m_Ini.SetValue("NW_Intern", "QuitPenalty", CNetworkSys.m_OpponentElo - (int)(CNetworkSys.m_OpponentElo * rate_161101));
						}
					}
					else if ((m_Court.m_GiveUp == (CNetworkSys.m_Hosting ? 0 : 1)) && (SetNum >= 1))
					{
						NbXxx++;
					}
					else
					{
						Count = false;
					}

					if (Count)
					{
						CGameSys.m_pCurrent.BackupElo(NewElo, NbGame, NbXxx, false, false, false);
					}
				}
				else
				{
					// Outside PlayerCfg 0 only games are counted, and the singles or coop-double
					// win stat rises once 6 or more are reached.
					var SetNum = 0;
					for (int SetNum_i = 0; SetNum_i <= m_Court.m_SetNum; SetNum_i++)
					{
						if (m_Court.m_Score[SetNum_i][0] == m_Court.m_NbGamePerSet + 1)
							++SetNum;
						else if (m_Court.m_Score[SetNum_i][1] == m_Court.m_NbGamePerSet + 1)
							++SetNum;
						SetNum += (m_Court.m_Score[SetNum_i][0] + m_Court.m_Score[SetNum_i][1]);
					}
					if (SetNum >= 6)
					{
						if ((m_Court.m_GiveUp != (CNetworkSys.m_Hosting ? 0 : 1)) || m_Court.CoopDouble())
						{
							CAchievements.IncreaseStat(m_Court.CoopDouble() ? EAchievementStat.e_WinDoubleOnline : EAchievementStat.e_WinSimpleOnline, 1);
						}
					}
				}
				CNetwork.ClearState();
			}
		}

		// This repeats the BackupElo call for the match start's pre-stored penalty using the
		// current ini figures, which the rating update may already have replaced.
		if (m_AutoEloPenalty)
		{
			CGameSys.m_pCurrent.BackupElo(
				CToo.m_Ini.GetInt("OnlineRanking", "Elo", 1000),
				CToo.m_Ini.GetInt("OnlineRanking", "NbGame", 0),
				CToo.m_Ini.GetInt("OnlineRanking", "NbGiveUp", 0),
				false, false, false);
		}


		if (CGameSys.m_Trial && !CToo.m_InBrowser)
		{
			CToo.m_Ini.SetValue("TrainingClub", "NbSet", 1);
		}

		if (FirstTime && (m_Court.m_Match != 0))
		{
			m_Court.ExportMatchStats(DemoMode);
		}

		if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_Error)
			CToo.m_Ini.SetValue("NW_Intern", "OtherELO", string.Empty);     // the opponent lost: his ELO goes with his name, once the match's log has it

		// Loaded levels are cleared for all four players, as at the start of an online match.
		for (int PNum = 0; PNum < 4; PNum++)
			m_Court.m_Player[PNum].m_LoadedLevel = 0;

		return true;
	}

	internal static void DrawOutOfScreenArrow(CCamTe Cam)
	{
		CBall B = m_Court.m_Ball;
		var ballscreenpt = Cam.m_UnityCam.WorldToViewportPoint(CObject3D.GetWorldPos(B.m_Pos));
		// The ball gets an arrow only when it is more than one unit in front of the camera and
		// above the top of the view. It is drawn at the top edge, with a depth that grows with the
		// overshoot: viewport y 1.2 gives 1.35.
		if ((ballscreenpt.z > 1f) && (ballscreenpt.y > 1f))
		{
			var pixelRect = Cam.m_UnityCam.pixelRect;
			Vector2 ArrowScreenPt = new Vector2(ballscreenpt.x * pixelRect.width, pixelRect.height) + pixelRect.position;
			float ArrowDepth = 0.75f + (ballscreenpt.y - 1f) * 3;

			m_Sprite[0].Draw(ArrowScreenPt, ArrowDepth);
		}

		for (int PNum = 0; PNum < CCourt.m_NbPlayer; PNum++)
		{
			CPlayer P = m_Court.m_Player[PNum];

			if (P.m_Info.Soul != ESoul.e_None)
			{
				Vector3 PlayPos = CObject3D.GetWorldPos(P.m_Pos);
				// The player's point is raised by the scaled previous height before projection.
				// Players more than 0.25 in front who are below the bottom or beyond either side
				// get an arrow with x clamped to 0..1 and y kept at 0 or above.
				PlayPos.y += P.m_PrevHeight.GetFloatChecked() * 0.0095f;
				ballscreenpt = Cam.m_UnityCam.WorldToViewportPoint(PlayPos);
				if (ballscreenpt.z > 0.25f)
				{
					if ((ballscreenpt.y < 0f) || (ballscreenpt.x < 0f) || (ballscreenpt.x > 1f))
					{
						var pixelRect = Cam.m_UnityCam.pixelRect;
						Vector2 ArrowScreenPt = new Vector2(Mathf.Clamp01(ballscreenpt.x) * pixelRect.width, Mathf.Max(0, ballscreenpt.y) * pixelRect.height) + pixelRect.position;

						m_Sprite[1].Draw(ArrowScreenPt, 1);
					}
				}
			}
		}
	}

	internal static void RenderMyObject2D()
	{
		if (m_RunGame)
		{
			GUI.matrix = Matrix4x4.identity;
			// In split screen each of the two cameras draws its own arrows.
			if (m_Court.m_SplitScreen == CCourt.ESplitScreen.e_Yes)
			{
				DrawOutOfScreenArrow(m_CamSplit3D[0]);
				DrawOutOfScreenArrow(m_CamSplit3D[1]);
			}
			else
			{
				DrawOutOfScreenArrow(m_Cam3D);
			}
		}

		// The HUD is drawn when menus are hidden or an in-game menu is not full screen.
		if ((CGameSys.m_Menu <= EMenuState.e_Hide) || (!CMenuManagerSys.m_FullScreen && CMenuManagerSys.m_InGame))
		{
			m_Court.Render2dUnder3d();

			if (m_Court.m_pHudAboveMenu != null)
			{
				// The auto-reload request is cleared every time, but the menus are only reloaded
				// in dev mode.
				if (CMenuManagerSys.m_AutoReload)
				{
					if (CGameSys.m_pDevMode.GetBool())
						m_MenuManager.Reload(CMenu.EReload.e_Init);

					CMenuManagerSys.m_AutoReload = false;
				}

				bool DidSth = (CGameSys.m_Menu > EMenuState.e_Hide);

				CMenuManagerSys.ClearScreenMode();

				// This flag is true only while a top menu slides in with the same screen mode as
				// the HUD, and it is reset after the HUD is drawn.
				CMenuManagerSys.m_RenderingTopMenu = ((CGameSys.m_Menu == EMenuState.e_SlideIn) && (CMenuManagerSys.m_pTopMenu != null) && (CMenuManagerSys.m_pTopMenu.GetScreenMode() == m_Court.m_pHudAboveMenu.GetScreenMode()));

				if (m_Court.m_pHudCustom != null)
				{
					CMenuManagerSys.SetViewPort(m_Court.m_pHudCustom);
					m_Court.m_pHudCustom.Render(Vector2.zero, false, true, true);
				}

				CMenuManagerSys.SetViewPort(m_Court.m_pHudAboveMenu);
				m_Court.m_pHudAboveMenu.Render(Vector2.zero, false, true, DidSth);

				CMenuManagerSys.m_RenderingTopMenu = false;
			}
		}
	}

	internal static void RenderMyObject3D()
	{
		bool ReplayRunning = (m_Replay.m_Playing && (m_Replay.m_PlaySpeed != 0));

		// The coefficient is 1, meaning no blending, when paused, not running, with smooth
		// rendering off, or while a full-screen or background-less menu slides in over a stopped
		// replay. Otherwise it is the share of the fixed step already elapsed: 0.005 s of a 0.02 s
		// step gives 0.25.
		m_InterpolationCoeff = (((CGameSys.m_Menu == EMenuState.e_SlideIn) && (CMenuManagerSys.m_FullScreen || !CMenuManagerSys.m_BgGameAvailable) && !ReplayRunning && ((CGameSys.m_DemoMode != EDemoMode.e_Playing) || ReplayRunning))
			|| !m_RunGame || !m_pSmoothRendering.GetBool() || CGameSys.m_Pause)
			? 1f
			: Mathf.Clamp01((Time.time - CGameSys.m_LastFixedTime) / Time.fixedDeltaTime);

		// Render3D...
		{
			if (!m_GuiLessScreenshot)
			{
				// The predicted court is drawn with CPlayer.m_pCourt pointing at it, and the
				// pointer is put back right after so player code sees the live court again.
				if ((m_pPredCourt.m_Prediction) && !m_Replay.m_Playing)
				{
					CPlayer.m_pCourt = m_pPredCourt;
					m_pPredCourt.Render3D();
					CPlayer.m_pCourt = m_Court;
				}
				else
				{
					m_Court.Render3D();
				}
			}
		}
	}

	internal static bool StartReplay()
	{
		// Returns false if a replay is already running, if Start did not begin playback, or if the
		// Replay menu does not open.
		if (m_Replay.m_Playing)
		{

			return false;
		}

		m_Replay.Start();
		if (!m_Replay.m_Playing) return false;

		// The ball's hidden state is saved and the ball is shown during the replay; StopReplay
		// restores it.
		m_Replay.m_BallHidden = m_Court.m_Ball.m_Hidden;
		m_Court.m_Ball.m_Hidden = false;

		if (OpenInGameMenu("Replay"))
		{
			CNetwork.SendMiscState(CNetworkSys.EMisc.e_Replay, true);
			PrintInfo("Replay");
			return true;
		}
		return false;
	}

	internal static void StopReplay()
	{
		if (!m_Replay.m_Playing)
			return;

		{
			m_Replay.End();
			PrintInfo(CCourt.m_MatchInfo[m_Court.m_Match]);
			m_Court.m_Ball.m_Hidden = m_Replay.m_BallHidden;
			// A skip requested while the replay was playing is applied now, once, and then
			// cleared.
			if (m_AutoSkippingTo != ESkippingDemoPlay.e_SDP_None)
			{
				SetSkipping(m_AutoSkippingTo);
				m_AutoSkippingTo = ESkippingDemoPlay.e_SDP_None;
			}
		}
	}
}
