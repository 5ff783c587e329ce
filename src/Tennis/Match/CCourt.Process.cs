/*
 * Advances the court by one simulation frame. Process clears this frame's sound slots and settles
 * any pending injury. It runs coaching, advances the frame counter and timers, and animates the
 * HUD info value. It then calls the handler for the current game state and plays end-of-point
 * reactions and delayed sounds. When network lag frames exist, it loads this court's state into
 * the prediction court and calls that court's Process once per lag frame, feeding it sent local
 * inputs and received or guessed distant inputs. Random seed and current time are saved before
 * that loop and restored after it. Service runs the players during a service and decides, from
 * rebounds, faults and the net result, whether to restart, end the point or start the rally.
 */
using UnityEngine;
using System.Linq;
using System;
using System.Runtime.CompilerServices;

internal partial class	CCourt
{
	//=====================================================================
	internal bool	Process()
	{
		// Sound clearing, injury handling, demo and cheat checks, delayed sounds and nested
		// prediction all run only on the real court. The prediction court has m_Prediction set to
		// true before its Process is called.
		if (!m_Prediction)
		{
			// Sound slots form a ring indexed by m_Frame masked with es_BufferingFrameMask, so
			// this slot still holds sounds from an older frame that used the same index.
			if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress)
			{
				// Clear future frame sound
				foreach (SSoundByFrame soundByFrame in m_SoundByFrame[m_Frame & es_BufferingFrameMask])
				{
					soundByFrame.Clear();
				}

				for (int i = 0; i < 4; i++)
				{
					CPlayer player = m_Player[i];

					// Seats whose soul is e_None are empty and are skipped in every per-player
					// loop here.
					if (player.m_Info.Soul == ESoul.e_None)
					{	continue;
					}
					foreach (SSoundByFrame soundByFrame in player.m_SoundByFrame[m_Frame & es_BufferingFrameMask])
					{
						soundByFrame.Clear();
					}
				}
			}

			// m_WaitingForInjuryStatus holds a player index, or -1 when nothing is pending. Its
			// low bit is the team, so player 3 makes team 1 the one giving up, and WinMatch(3 & 1
			// ^ 1) awards the match to team 0. Here & binds tighter than ^.
			if (m_WaitingForInjuryStatus >= 0)
			{
				CPlayer player = m_Player[m_WaitingForInjuryStatus];
				m_GiveUp = m_WaitingForInjuryStatus & 1;

				if (player.m_InfoBnk.TourNum != -1)
				{	SPlayerTour playerTour = CGame.m_Tour.GetPlayerTour(player.m_InfoBnk.TourNum);

					if (playerTour.Human)
					{	
						// When the TrainWhenInjured key is set for a human tour player, the
						// give-up is cancelled instead. Stamina is restored and play efficiency is
						// recomputed.
						bool playWhenInjured = !CToo.m_Ini.GetBool("WT_Intern", "TrainWhenInjured", false);

						if (!playWhenInjured)
						{
							CPlayerBnk playerBnk = CGame.m_Tour.GetPlayerBnk(player.m_InfoBnk.TourNum);
							// Stamina gains 5 but is capped at 100, so 97 becomes 100.
							playerBnk.Skill[(int)ESkill.e_Stamina] = Mathf.Min(100, playerBnk.Skill[(int)ESkill.e_Stamina] + 5);
							player.m_PlayEfficiency = CTooFloat.NewChecked(CGame.m_Tour.GetHumanExtra(playerTour).GetPlayEfficiency());
							m_GiveUp = -1;
						}
					}
				}
				// -1 means nobody gives up, so WinMatch is called only when the retirement stands.
				if (m_GiveUp != -1)
				{	WinMatch(m_WaitingForInjuryStatus & 1 ^ 1, true);
				}
			}
		}

		if (CGameSys.m_DemoMode == EDemoMode.e_Playing && !DemoPlaying())
		{
		}

		// Bit i of m_CoachingValueChanged is set when AI player i's Coaching call returns true.
		// For example, players 1 and 2 changing gives 6.
		if (m_NbCoachedPlayer > 0)
		{
			m_CoachingValueChanged = 0;
			for (int i = 0; i < 4; i++)
			{	CPlayer player = m_Player[i];
				if (player.m_Info.Soul == ESoul.e_AI && player.Coaching(null, false))	m_CoachingValueChanged |= 1 << i;
			}
		}

		m_Frame++;


		m_InvertPlayerOrder = !m_InvertPlayerOrder;

		// The published value is the time before this frame's increment.
		CGameTe.m_pPointTime.SetValue(m_PointTime.GetFloatChecked());
		m_PointTime += CGameTe.m_SecondByFrame;

		CGameTe.m_pOverallPointTime.SetValue(m_OverallPointTime);
		m_OverallPointTime += CGameSys.m_SecondByFrame;


		// A start time of -1 means no HUD info is shown. The published value rises from -1 to 0
		// over the appear time, holds at 0, falls back to -1 over the last appear-time window, and
		// is then disabled. For example, with start 0, show 3 and appear 0.5, it fades in over 0
		// to 0.5 and out over 2.5 to 3. If the show time is shorter than twice the appear time,
		// the fade-out branch is tested first and wins the overlap.
		if (m_HudInfoStartTime != -1)
		{
			float time = CGameTe.m_CurrentTime.GetFloatChecked();
			if (time >= m_HudInfoStartTime + m_HudInfoShowTime)
			{
				CGameTe.m_pHudInfoS.SetValue(-1);
				m_HudInfoStartTime = -1f;
			}
			else if (time >= m_HudInfoStartTime + m_HudInfoShowTime - m_HudInfoAppearTime)
			{
				float t = (time - (m_HudInfoStartTime + m_HudInfoShowTime - m_HudInfoAppearTime)) / m_HudInfoAppearTime;
				CGameTe.m_pHudInfoS.SetValue(Mathf.Sin((t + 1) * CMath.ex_pi_div2) - 1);
			}
			else if (time < m_HudInfoStartTime + m_HudInfoAppearTime)
			{
				float t = (time - m_HudInfoStartTime) / m_HudInfoAppearTime;
				CGameTe.m_pHudInfoS.SetValue(Mathf.Sin(t * CMath.ex_pi_div2) - 1);
			}
			else
			{
				CGameTe.m_pHudInfoS.SetValue(0);
			}
		}
		

		// m_Trace is decreased by Unity's real frame delta, not by the fixed simulation step used
		// for the timers above.
		m_Ball.m_Trace -= Time.deltaTime;
		
		{
			// Any state without a case here, such as e_GS_MatchEnded, does no state work.
			switch (m_GameState)
			{
				case EGameState.e_GS_Service:    Service();		break;
				case EGameState.e_GS_Rally:      Rally();			break;
				case EGameState.e_GS_WaitRestart: WaitRestart();	break;
				

				case EGameState.e_GS_MatchEnd:
					// Until m_WaitTime is reached, the match-end state keeps running Rally so the
					// ball and players keep moving.
					if (CGameTe.m_CurrentTime >= m_WaitTime)
					{
						// save match result
						// 0 not quit; 1 : user quit; 2: other quit; 3: disconnected; 4: aborted by host

						// Host can give up to become Invited
						// Invited can give up to become Host

						if ((CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress || CNetworkSys.m_Status == CNetworkSys.EStatus.e_Error))
						{
							// m_NwTrialTime selects the quit code. Code 2 also requires the
							// network to be in error.
							if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_Error && CGameTe.m_NwTrialTime == -3)
							{
								CToo.m_Ini.SetValue("NW_Intern", "OtherQuit", 2);
							}
							else if (CGameTe.m_NwTrialTime == 0)
							{
								CToo.m_Ini.SetValue("NW_Intern", "OtherQuit", 3);
							}
							else if (CGameTe.m_NwTrialTime == -2)
							{
								CToo.m_Ini.SetValue("NW_Intern", "OtherQuit", 4);
							}
							else
							{
								// The final case stores a boolean: whether m_GiveUp equals
								// CToo.Index of the hosting flag.
								CToo.m_Ini.SetValue("NW_Intern", "OtherQuit", m_GiveUp == CToo.Index(CNetworkSys.m_Hosting));
							}

							CToo.m_Ini.SetValue("NW_Intern", "OtherPeerState", 0);
						}
						else
						{
							CToo.m_Ini.SetValue("NW_Intern", "OtherQuit", 0.0);
						}

						bool hasMenu = CGameTe.OpenInGameMenu("MatchEnd", 0f);

						// The Replay flag is written only when the menu opened. It is 1 when at
						// least one replay snapshot exists.
						if (hasMenu) CToo.m_Ini.SetValue("Intern", "Replay", (CGameTe.m_Replay.m_NbSnapShot == 0) ? 0 : 1);
						
						CGameSys.m_pCurrent.Stop((string)null);
						// After this, the switch has no case for the state, and the prediction
						// block also excludes it, so the match stops advancing.
						m_GameState = EGameState.e_GS_MatchEnded;
					}
					else
					{	Rally();
					}
					break;

				// Rally keeps running during the pause, and the saved state in m_GameStateBak is
				// restored once the timer expires.
				case EGameState.e_GS_WaitaBit:
					Rally();
					if (CGameTe.m_CurrentTime >= m_WaitTime)
					{	m_GameState = m_GameStateBak;
					}
					break;
			}
		}
		
		
		
		// && binds tighter than ||. Reactions play when a scoring team is known and either the
		// service phase is finished while in WaitRestart, or it is a non-zero m_Match with the
		// ball out, or the match is ending.
		if (m_LastScoringTeam != -1 && (m_ServicePhase == EServicePhase.e_SP_Finished && (m_GameState == EGameState.e_GS_WaitRestart || m_Match != 0 && m_Ball.m_Fault == EFault.e_Out) || m_GameState == EGameState.e_GS_MatchEnd))
		{
			for (int i = 0; i < 4; i++)
			{
				var pp = m_Player[i];
				// Only human players qualify, and only when not mid-strike, with an animation
				// below e_SrvForward and m_Fire equal to 3.
				if (pp.m_Info.Soul != ESoul.e_Human || (pp.m_Striking != EStrikePhase.e_None && pp.m_Striking != EStrikePhase.e_After))	continue;
				if (pp.m_SpriteState.m_Anim >= EAnimation.e_SrvForward || pp.m_Fire != 3)	continue;


				// m_TmpMulSide carries the negated side, so the stick sign tests below depend on
				// the player's court half.
				m_TmpMulSide.Set(-pp.m_Side);
				// Players not on the scoring team stagger and the scoring team celebrates. A
				// purely vertical stick picks variant A, a purely horizontal stick picks variant
				// B, and diagonal or centred input plays nothing.
				if ((i & 1) != m_LastScoringTeam)
				{
					if (pp.m_Jx == 0)
					{
						if (pp.m_Jy * m_TmpMulSide < 0)			pp.m_SpriteState.SetAnim3d(EAnimation.e_Stagger_GroupA1, true);
						else if (pp.m_Jy * m_TmpMulSide > 0)	pp.m_SpriteState.SetAnim3d(EAnimation.e_Stagger_GroupA2, true);
					}
					else
					{
						if (pp.m_Jy == 0)
						{
							// For horizontal input, the side factor is also multiplied by the hand
							// talent, cast to sbyte.
							m_TmpMulSide.m_Side *= (sbyte)pp.m_Talent[(int)ETalent.e_Hand];
							if (pp.m_Jx * m_TmpMulSide < 0)			pp.m_SpriteState.SetAnim3d(EAnimation.e_Stagger_GroupB1, true);
							else if (pp.m_Jx * m_TmpMulSide > 0)	pp.m_SpriteState.SetAnim3d(EAnimation.e_Stagger_GroupB2, true);
						}
					}
				}
				else
				{
					if (pp.m_Jx == 0)
					{
						if (pp.m_Jy * m_TmpMulSide < 0)			pp.m_SpriteState.SetAnim3d(EAnimation.e_Happy_GroupA1, true);
						else if (pp.m_Jy * m_TmpMulSide > 0)	pp.m_SpriteState.SetAnim3d(EAnimation.e_Happy_GroupA2, true);
					}
					else
					{
						if (pp.m_Jy == 0)
						{
							m_TmpMulSide.m_Side *= (sbyte)pp.m_Talent[(int)ETalent.e_Hand];
							if (pp.m_Jx * m_TmpMulSide < 0)			pp.m_SpriteState.SetAnim3d(EAnimation.e_Happy_GroupB1, true);
							else if (pp.m_Jx * m_TmpMulSide > 0)	pp.m_SpriteState.SetAnim3d(EAnimation.e_Happy_GroupB2, true);
						}
					}
				}
			}
		}


		if (!m_Prediction)
		{
			if (CGameSys.m_DemoMode == EDemoMode.e_Playing)
			{	DemoCheckScore(false);
			}
			else
			{
				CheckCheatCode(false);

				if (CGameSys.m_DemoMode == EDemoMode.e_Recording)	DemoRecording(false);
			}

			// Applause has priority. A due crowd sound waits for a later frame in which applause
			// does not fire. Resetting a time to 0 disarms it.
			if ((bool)m_ApplauseTime && m_ApplauseTime <= CGameTe.m_CurrentTime)
			{	Applause();
			}
			else if (m_CrowdWahaTime > 0 && m_CrowdWahaTime < CGameTe.m_CurrentTime)
			{	PlayAnnounce(ESoundTe.e_Snd_Crowd_Waha, -1);
				m_CrowdWahaTime = new CTooFloat(0);
			}

			if (m_GruntTime > 0 && m_GruntTime < CGameTe.m_CurrentTime)
			{	CGameTe.PlaySound((ESoundTe)m_Grunt, m_GruntPan);
				m_GruntTime = new CTooFloat(0);
			}

			// m_JustGotInjured keeps m_WaitingForInjuryStatus alive for exactly one more frame. An
			// injury flagged during frame N survives the end of N, is handled at the top of N+1,
			// and is reset to -1 at the end of N+1.
			if (!m_JustGotInjured)
			{
				m_WaitingForInjuryStatus = -1;
			}
			else
			{	m_JustGotInjured = false;
			}
		}

		SaveInput(false);


		DrawTime();

		// Prediction runs only on the real court, while online, with lag frames to cover and the
		// match not over.
		if (!m_Prediction && m_NbLagFrame != 0 && 
			CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress && 
			m_GameState != EGameState.e_GS_MatchEnd && m_GameState != EGameState.e_GS_MatchEnded)
		{	CCourt			pPredCourt = CGameTe.m_pPredCourt;
			bool			bPredPrediction = pPredCourt.m_Prediction;
			
			// The prediction players' previous and new transform data is carried onto this court's
			// players before CopyPred syncs the two courts.
			for (int i = 0; i < 4; i++)
			{	CPlayer player = m_Player[i];
				CPlayer predplayer = pPredCourt.m_Player[i];
				if (player.m_Info.Soul == ESoul.e_None)	    continue;
				player.m_PrevPredHeadRotX = predplayer.m_PrevPredHeadRotX;
				player.m_PrevPredHeadRotY = predplayer.m_PrevPredHeadRotY;
				player.m_PrevPos = predplayer.m_PrevPos;
				player.m_PrevQuaternion = predplayer.m_PrevQuaternion;
				player.m_PrevScaleAxis = predplayer.m_PrevScaleAxis;
				player.m_NewPos = predplayer.m_NewPos;
				player.m_NewQuaternion = predplayer.m_NewQuaternion;
				player.m_NewScaleAxis = predplayer.m_NewScaleAxis;
				player.m_PrevPredPos = predplayer.m_Transform.localPosition;
			}
			m_Ball.m_Scaling = pPredCourt.m_Ball.m_Scaling;


			CPredictionCopy.CopyPred(pPredCourt, this);
			// The static CPlayer.m_pCourt and the ball's court pointer are redirected so player
			// and ball code act on the prediction court. The player pointer is restored to this
			// court after the loop.
			CPlayer.m_pCourt = pPredCourt;
			pPredCourt.m_Ball.m_pCourt = pPredCourt;

			pPredCourt.m_Prediction = true;
			pPredCourt.m_SavePlayerPrevState = false;
			m_InPred = true;

			// The seed and current time are restored after the loop, so prediction does not shift
			// the real court's random sequence or clock. The loop advances the clock by
			// m_TimeByFrame per frame.
			CGameSys.m_Random.SaveSeed();
			
			CTooFloat timeBackup = CGameTe.m_CurrentTime;

			for (int i = 0; i < 4; i++)
			{	CPlayer player = m_Player[i];
				CPlayer predplayer = pPredCourt.m_Player[i];
				if (player.m_Info.Soul == ESoul.e_None)	    continue;
				CPredictionProcess predprocess = m_PredProccess [i];
				predprocess.Clear();

				player.m_NbUnsurePrediction = 0;
				predplayer.m_SureShotPrediction = predplayer.m_AlwaysSurePred = true;

				predplayer.m_SubjectiveAngX = player.m_SubjectiveAngX;
				predplayer.m_SubjectiveAngY = player.m_SubjectiveAngY;



				// For a distant human player, this counts how many recent buffered frames repeat
				// the current input: same fire, and axis within a quarter. The count starts at 1.
				// With lag 3, where two frames match and the third differs, the result is 3.
				if (player.m_Info.Soul == ESoul.e_Human && player.m_Distant)
				{	predprocess.NbFrameWithSameInputOnX = predprocess.NbFrameWithSameInputOnY = 1;
					for (int iDistFrame = 0; iDistFrame < m_NbLagFrame; iDistFrame++)
					{	CPlayer.SInput	input1 = player.m_InputByFrame[(m_Frame - 1 - iDistFrame) & es_BufferingFrameMask];
						
						if (input1.Fire != player.m_Fire || CMath.Abs(input1.Jx - player.m_Jx) > CTF.m_Quarter)	break;

						predprocess.NbFrameWithSameInputOnX++;
					}
					for (int iDistFrame = 0; iDistFrame < m_NbLagFrame; iDistFrame++)
					{	CPlayer.SInput	input1 = player.m_InputByFrame[(m_Frame - 1 - iDistFrame) & es_BufferingFrameMask];
						
						if (input1.Fire != player.m_Fire || CMath.Abs(input1.Jy - player.m_Jy) > CTF.m_Quarter)	break;

						predprocess.NbFrameWithSameInputOnY++;
					}
				}
			}


			CTooFloat		d1;
			for (int iFrame = 0; iFrame < m_NbLagFrame; iFrame++)
			{	int			iSentFrame, j, k;

				// The output ring has 64 entries. With 130 sent and lag 3, iFrame 0, 1 and 2 read
				// slots 63, 0 and 1. The offset uses CNetworkSys.m_NbLagFrame, while the loop
				// bound uses m_NbLagFrame.
				iSentFrame = ((CNetwork.m_NbOutputSent) - (CNetworkSys.m_NbLagFrame) + iFrame) & 63;
				CNetwork.SInterfaceMessage	message = CNetwork.m_Output[iSentFrame];

				j = 0;

				// j advances only for human local players, so interface slot j belongs to the j-th
				// human local player. A Special entry zeroes that player's input.
				for (k = 0; k < 2; k++)
				{	CPlayer playerLocal = pPredCourt.m_Player[m_LocalPlayer[k]];
					if (playerLocal.m_Info.Soul != ESoul.e_Human)    continue;

					if (message.Interface[j].Special)
					{	playerLocal.m_Fire = 0;
						playerLocal.m_Jx = playerLocal.m_Jy = new CTooFloat(0);
					}
					else
					{	message.Interface[j].GetAxis(out playerLocal.m_Jx, out playerLocal.m_Jy);
						playerLocal.m_Fire = message.Interface[j].Button;
					}

					j++;
				}


				// The received input ring is read at the same slot index as the sent one.
				message = CNetwork.m_Input[iSentFrame];

				j = 0;

				for (k = 0; k < 2; k++)
				{	int iDistPlayer = m_DistantPlayer[k];
					CPlayer playerDistant = pPredCourt.m_Player[iDistPlayer];
					if (playerDistant.m_Info.Soul != ESoul.e_Human)
					{	continue;
					}
					CPredictionProcess predprocess = m_PredProccess[iDistPlayer];


					// An e_InterfaceDistExtra header means no real input arrived, so the previous
					// input is kept and trimmed. While firing, Jx is cleared if it pushes past the
					// lane limit. If the player's team is doubled or the ball heads to the other
					// team, each axis is cleared once unsure frames exceed half the same-input
					// run; a run of 5 clears from the third unsure frame. Otherwise, if the strike
					// frame is known, the estimated position decides the reset.
					if (message.Header.Id == CNetworkSys.EId.e_InterfaceDistExtra)
					{	if (playerDistant.m_Fire != 0)
						{	d1 = m_DoubleTeam[playerDistant.m_Num & 1 ^ 1] ? es_GroundLaneOutside : es_GroundLaneInside;

							if (playerDistant.m_Jx * playerDistant.m_Vjx > d1)	playerDistant.m_Jx = new CTooFloat(0);
						}
						else if (m_DoubleTeam[playerDistant.m_Num & 1] || BallGoToTeam() != (playerDistant.m_Num & 1))
						{	if (playerDistant.m_NbUnsurePrediction > predprocess.NbFrameWithSameInputOnX >> 1)	playerDistant.m_Jx = new CTooFloat(0);
							if (playerDistant.m_NbUnsurePrediction > predprocess.NbFrameWithSameInputOnY >> 1)	playerDistant.m_Jy = new CTooFloat(0);
						}
						else if (playerDistant.m_NbFrameToStrike != CPlayer.es_FTS_Unknown)
						{	SPointTF	estimated;
							playerDistant.GetInertiaPos(out estimated, false, (playerDistant.m_NbFrameToStrike - 1) * CGameTe.m_SecondByFrame);
							// Jx is cleared when m_Good.x falls within racket reach of the
							// estimated strike position. Jy is cleared when that position is
							// within 75 of m_Good.y.
							if (estimated.x - playerDistant.m_RacketLeft <= playerDistant.m_Good.x && estimated.x + playerDistant.m_RacketRight >= playerDistant.m_Good.x)	playerDistant.m_Jx = new CTooFloat(0);
							if (CMath.Abs(estimated.y - playerDistant.m_Good.y) < 75)													playerDistant.m_Jy = new CTooFloat(0);
						}
						playerDistant.m_NbUnsurePrediction++;
					}
					else
					{	if (message.Interface[j].Special)
						{	playerDistant.m_Fire = 0;
							playerDistant.m_Jx = playerDistant.m_Jy = new CTooFloat(0);
						}
						else
						{	message.Interface[j].GetAxis(out playerDistant.m_Jx, out playerDistant.m_Jy);
							playerDistant.m_Fire = message.Interface[j].Button;
						}

						// The same-input run is recomputed only while no frame has been guessed
						// yet, and LastSureFrame is then recorded. After any guessed frame, later
						// real inputs still count as unsure.
						if (playerDistant.m_NbUnsurePrediction == 0)
						{	predprocess.NbFrameWithSameInputOnX = predprocess.NbFrameWithSameInputOnY = 1;
							for (int iDistFrame = 0; iDistFrame < m_NbLagFrame; iDistFrame++)
							{	CPlayer.SInput	input1 = playerDistant.m_InputByFrame[(pPredCourt.m_Frame - iDistFrame) & es_BufferingFrameMask];
								
								if (input1.Fire != playerDistant.m_Fire || input1.Jx != (int)playerDistant.m_Jx)	break;

								predprocess.NbFrameWithSameInputOnX++;
							}
							for (int iDistFrame = 0; iDistFrame < m_NbLagFrame; iDistFrame++)
							{	CPlayer.SInput	input1 = playerDistant.m_InputByFrame[(pPredCourt.m_Frame - iDistFrame) & es_BufferingFrameMask];
								
								if (input1.Fire != playerDistant.m_Fire || input1.Jy != (int)playerDistant.m_Jy)	break;

								predprocess.NbFrameWithSameInputOnY++;
							}
							
							predprocess.LastSureFrame = iFrame + 1;
						}
						else
						{	playerDistant.m_NbUnsurePrediction++;
						}
					}

					// The shot stays sure while the frames since the last real input are at most
					// m_NbFrameIgnoredForStrike. For example, with LastSureFrame 1 and iFrame 3,
					// the gap is 3.
					playerDistant.m_SureShotPrediction = (iFrame + 1) - predprocess.LastSureFrame <= playerDistant.m_NbFrameIgnoredForStrike;
					playerDistant.m_AlwaysSurePred = (iFrame + 1) <= playerDistant.m_NbFrameIgnoredForStrike;
					j++;
				}


				// Lerping needs the prediction court to have already been in prediction mode and
				// past frame 20. Only the last lag frame sets m_RenderResult, so only that step
				// calls UpdateFormGUI in the prediction court.
				pPredCourt.m_LerpPos = bPredPrediction && pPredCourt.m_Frame > 20;
				pPredCourt.m_RenderResult = pPredCourt.m_FinalPred = (iFrame  == m_NbLagFrame - 1);

				pPredCourt.Process();

				CGameTe.m_CurrentTime += CGameTe.m_TimeByFrame;
			}

			CPlayer.m_pCourt = this;
			m_InPred = false;

			CGameSys.m_Random.RestoreSeed();
			
			CGameTe.m_CurrentTime = timeBackup;

		}
		else if (m_RenderResult)	UpdateFormGUI();



		if (!m_Prediction && m_ExtraDebug)
		{	CPlayer	player;

			// Skill and talent dumps stop once the current time passes CTF.Pm(17). The per-frame
			// ball and player lines continue.
			if (CGameTe.m_CurrentTime <= CTF.Pm(17))
			{	for (int iPlayer = 0; iPlayer < 4; iPlayer++)
				{	player = m_Player[iPlayer];

					if (player.m_Info.Soul == ESoul.e_None)
					{	continue;
					}
					Debug.LogFormat("Player{0:D}\n", iPlayer);
					for (int iSkill = 0; iSkill < 42; iSkill++)
					{
						Debug.LogFormat("Skill{0:D}; {1:f1}\n", iSkill, player.m_Skill[iSkill].GetFloatChecked());
					}
					for (int iSkill = 0; iSkill < 35; iSkill++)
					{
						Debug.LogFormat("Talent{0:D}; {1:f1}\n", iSkill, player.m_Talent[iSkill].GetFloatChecked());
					}
					Debug.LogFormat("Level = {0:D} - {1:g}\n", player.m_Info.Level, player.m_LevelFraction.GetFloatChecked());
					
				}
				Debug.LogFormat("HiDecel: {0:g}; CounterBalance: {1:g}\n", m_HiDeceleration.GetFloatChecked(),m_CounterBalance.GetFloatChecked());
			}

			Debug.LogFormat("\n====== Frame {0:D} =====\n", m_Frame);
			
			Debug.LogFormat("Ball : {0:f1} {1:f1} {2:f1} ; {3:f1} {4:f1} {5:f1}\n", m_Ball.x.GetFloatChecked(), m_Ball.y.GetFloatChecked(), m_Ball.z.GetFloatChecked(), m_Ball.m_Speed.x.GetFloatChecked(), m_Ball.m_Speed.y.GetFloatChecked(), m_Ball.m_Speed.z.GetFloatChecked());
			for (int iPlayer = 0; iPlayer < 4; iPlayer++)
			{	player = m_Player[iPlayer];

				if (player.m_Info.Soul == ESoul.e_None)
				{	continue;
				}
				Debug.LogFormat("Player{0:D} : ({1:g} - {2:g} - {3:D}) {4:f2} {5:f2} {6:f2} ; {7:f2} {8:f2} {9:f2}\n", iPlayer, player.m_Jx.GetFloatChecked(), player.m_Jy.GetFloatChecked(), player.m_Fire, player.x.GetFloatChecked(), player.y.GetFloatChecked(), player.z.GetFloatChecked(), player.m_Inertia.x.GetFloatChecked(), player.m_Inertia.y.GetFloatChecked(), player.m_Inertia.z.GetFloatChecked());
			}
		}

		

		return (true);
	}


	//=====================================================================
	internal void			Service()
	{
		// The ball's trajectory advances only once it has been launched.
		if (m_ServicePhase >= EServicePhase.e_SP_BallLaunched)	m_Ball.Curve();


		for (int i = 0; i < 4; i++)
		{	CPlayer		player;

			// Players are visited starting from the server. For example, server 2 gives the order
			// 2, 3, 0, 1.
			player = m_Player[(i + m_Server) % 4];
			if (player.m_Info.Soul == ESoul.e_None)	continue;

			if (player.m_Info.Soul == ESoul.e_Human)
			{	if (m_Server == player.m_Num && m_ServicePhase < EServicePhase.e_SP_Striked)
				{
					player.ServiceHuman();
				}
				else if (player.m_Fire != 0)
				{	player.AimHuman(true);
				}
				else
				{	player.m_KnowGoodPos &= (EKnowGoodPos) (-4);
					player.m_Vjx = new CTooFloat(0);
					if (player.m_Side * m_Ball.m_GoSide < 0)
					{	player.m_Wjx = player.m_Wjz = new CTooFloat(0);
					}

					player.MoveHuman(EMoveMode.e_Normal, false);
				}
			}
			else
			{	if (m_Server == player.m_Num && m_ServicePhase < EServicePhase.e_SP_Striked)
				{	player.ServiceAI();
				}
				else
				{
					player.ComputeAI();
				}
			}

			// The server's ball is reattached to the hand on every frame of the service.
			if (player.m_Num == m_Server)	player.PutBallInHand(false);
		}

		AnimSprites();

		if (m_ServicePhase == EServicePhase.e_SP_Idle)
		{
			// If the returner is not human, the partner (index ^ 2) is checked instead.
			CPlayer		player = m_Player[(m_Player[m_Returner].m_Info.Soul == ESoul.e_Human) ? m_Returner : (m_Returner ^ 2)];

			// While waiting, and either not firing or more than 9700 before m_WaitTime: a player
			// on the wrong x side swaps returner with the partner and restarts the service setup.
			// Otherwise the countdown is shown in rounded seconds, so 4400 remaining shows 4.
			if (CGameTe.m_CurrentTime < m_WaitTime &&  (player.m_Fire == 0 || CGameTe.m_CurrentTime < m_WaitTime - 9700))
			{
				if (CMath.OppSign(player.x, player.m_Good.x))
				{
					CToo.m_Ini.SetValue("Intern", "IG_Message", -1);
					m_DoubleSwapReturnSide[m_Returner & 1] ^= 2;
					m_Returner ^= 2;

					InitService(false);
					return;
				}
				else
				{	CToo.m_Ini.SetValue("Intern", "IG_Message", 1);
					CToo.m_Ini.SetValue("Intern", "IGM_Param2", Mathf.Floor((m_WaitTime - CGameTe.m_CurrentTime).GetFloatChecked() / 1000 + 0.5f));
					m_PointTime = new CTooFloat(0);
				}
			}
			else
			{
				CToo.m_Ini.SetValue("Intern", "IG_Message", -1);
				m_ServicePhase = EServicePhase.e_SP_Position;
			}

		}

		// Once the wait ends, a fault-free let cancels the last strike, the announce may play
		// depending on the net result, and the service is set up again.
		if (m_ServicePhase == EServicePhase.e_SP_WaitRestart)
		{
			if (CGameTe.m_CurrentTime >= m_WaitTime)
			{	if (m_Ball.m_Fault == EFault.e_None)	LastStrikeCancelled();
				if (!m_Prediction)
				{	if ((m_Ball.m_Net == CBall.ENet.e_Stopped && CGameTe.m_pFaultOnSameSide.GetBool()) || (m_Ball.m_Net == CBall.ENet.e_Clipped && (m_Ball.m_Fault == EFault.e_None || m_Ball.m_Fault == EFault.e_InWallAfterRebound || CGameTe.m_pFaultOnSameSide.GetBool())))
					{	PlayAnnounce((ESoundTe.e_Snd_Ann_2F_Rtr + m_ServiceNum), m_AnnounceLanguage);
					}
				}

				InitService(false);
			}
		}
		else if (m_Ball.m_NbRebound != 0)
		{	m_ServicePhase = EServicePhase.e_SP_Rebounded;
			// A fault on a second service (m_ServiceNum not 0) ends the point. A first fault, or
			// any net contact, waits and restarts, and a fault makes the next service the second
			// one.
			if (m_Ball.m_Fault != EFault.e_None || m_Ball.m_Net != CBall.ENet.e_None)
			{	if (m_ServiceNum != 0 && m_Ball.m_Fault != EFault.e_None)
				{	
					m_GameState = EGameState.e_GS_Rally;
					EndPoint(-1);
				}
				else
				{	
					m_ServicePhase = EServicePhase.e_SP_WaitRestart;
					m_WaitTime = (CGameTe.m_CurrentTime + es_Court_MaxX).GetInt();
					if (m_Ball.m_Fault != EFault.e_None)	m_ServiceNum = 1;
				}
			}
			else
			{	
				// A clean service starts the rally. The deuce count is printed at 3-3 outside a
				// tie-break when m_NbDeuce is non-zero; otherwise the match info is printed.
				m_GameState = EGameState.e_GS_Rally;
				if (m_Ball.m_Fault == EFault.e_None)
				{	if (m_NbDeuce != 0 && m_Points[0] == 3 && m_Points[1] == 3 && m_Tie == 0)	
					{	CGameTe.PrintInfo("Deuce#", m_NbDeuce);
					}
					else CGameTe.PrintInfo(m_MatchInfo[m_Match]);
				}
			}
		}
	}
}
