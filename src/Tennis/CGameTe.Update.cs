using UnityEngine;
using System;
using System.Collections;
using System.Threading;
using System.Linq;
using Long = System.Int64;
using TMPro;

#if SERVERTOOL
using Steamworks.ServerList;
#endif

partial class CGameTe : CGame
{
	public override void Update ()
	{
		if(CLoop.m_NeedToSendReport != CLoop.EReport.e_Report_None)
		{
			bool OpeningMenu = true;
			if(CLoop.m_NeedToSendReport == CLoop.EReport.e_Report_RAMError)
			{
				if(CGameSys.m_Menu != EMenuState.e_MS_NotLoaded)
					CMenuManagerSys.OpenMenu("MessageGeneric", 3, 1, 0, 0, CGlobal.es_MinRamGB, CMenuManagerSys.ESetTopMenuFlag.DeleteHistory|CMenuManagerSys.ESetTopMenuFlag.Refresh|CMenuManagerSys.ESetTopMenuFlag.Escape);
			}
			else
			{
				if(CGameSys.m_CrashScreenshot != null)
				{
					string LastGame = CGame.GetLastSaveName();
					CToo.m_Ini.SetValue("Intern", "LastSavedGame", LastGame !=	null ? LastGame : "-1");

					m_CrashReportMode = CLoop.m_NeedToSendReport;

					if(m_MenuManager == null || !CMenuManagerSys.OpenMenu("CrashLog", CLoop.m_NeedToSendReport==CLoop.EReport.e_Report_UserReport?1:0, 0, 0, 0, 0, CMenuManagerSys.ESetTopMenuFlag.DeleteHistory|CMenuManagerSys.ESetTopMenuFlag.Refresh|CMenuManagerSys.ESetTopMenuFlag.Escape))
						SendCrashReport(null, null);
				}
				else
					OpeningMenu = false;
			}

			if(OpeningMenu)
			{
				CLoop.m_NeedToSendReport = CLoop.EReport.e_Report_None;
				CGameSys.m_Initializing = CGameSys.EInitializing.e_NotRunning;
			}
		}

		if(CGameSys.m_Initializing != CGameSys.EInitializing.e_NotRunning)
		{
			if(CGameSys.m_Initializing == CGameSys.EInitializing.e_ChangeScene)
				if(!m_Court.m_Stadium.LoadScene())
				{
					CLoop.Enter(ELoop.e_Initializing);
					try
					{
						StartGame(m_StartingGameSection, null, false);
						CGameSys.m_Initializing = CGameSys.EInitializing.e_NotRunning;
						CLoop.Exit(ELoop.e_Initializing);
					}
					catch(Exception ex)
					{
						CLoop.Log("Crashed in StartGame()", ex, CMenuItem.GetCurrentInfo() + CGame.m_Tour.GetInfo());
						CLoop.Check(ELoop.e_Initializing, ex);
					}
				}
		}
		else
		{
			if(!LateFixedUpdateIsAfterUpdate())
				m_DoAfterAnim = false;

			EMenuState MenuState = CGameSys.m_Menu;
			CMenu TopMenu = CMenuManagerSys.m_pTopMenu;
			base.Update();

			if(CGameSys.m_Initializing == CGameSys.EInitializing.e_ChangeScene)
				return;

			if(CGameSys.m_Steam && SteamManager.Initialized)
			{
				if(CSteam.m_OverlayOn)
				{
					if(!ForceActive())
					{
						OnApplicationFocus(false, false);
						CGameSys.m_PausedFromSteamOverlay = true;
					}
				}
				else if(CGameSys.m_PausedFromSteamOverlay)
				{
					OnApplicationFocus(true, false);
					CGameSys.m_PausedFromSteamOverlay = false;
				}
			}

			if(CNetworkSys.m_Status == CNetworkSys.EStatus.e_WaitingOpponent || CNetworkSys.m_Status == CNetworkSys.EStatus.e_Connecting || CNetworkSys.m_Status == CNetworkSys.EStatus.e_Finished || CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress || m_WinMatch != 0)
			{	// GaveUp on sync match is sent for all peers. But peer isn't set as END until match is ended. So the opponent will go into a "wait" mode (NW_CheckCommand case EMisc.e_IGaveUp)
				m_Network.Process();	// this process packets. Not needed while downloading game lists.

				if(CNetworkSys.m_Status == CNetworkSys.EStatus.e_WaitingOpponent && !CGameSys.m_HasFocus)
					Thread.Sleep(40);

				if(CGameSys.m_Menu == EMenuState.e_MS_Nothing && CGameSys.m_Active && m_MyBadWhenGaveUp == 0) // m_MyBadWhenGaveUp == 0 => We have not gave up, although opponents might have.
					if(CNetworkSys.m_OtherPeerState == 0 || CToo.m_SystemTime < m_MyLastGoodTime+19.499999284744263)
						m_MyLastGoodTime = CToo.m_SystemTime;

				if(CNetworkSys.m_OtherPeerState == 0 && m_Court.m_GameState < EGameState.e_GS_MatchEnded)
					if(CToo.m_SystemTime < m_MyLastGoodTime+1.0f || CToo.m_SystemTime < m_HisLastGoodTime+19.499999284744263)
						m_HisLastGoodTime = CToo.m_SystemTime;

				if(m_CancelEloPenalty)
					CancelEloPenalty();

				if(CNetworkRoot.m_NbPeer == 1 && CNetworkSys.m_Hosting && CNetworkSys.m_Status == CNetworkSys.EStatus.e_WaitingOpponent)
				{
					if(CGameSys.m_Active)
						CGameSys.PlaySound(ESound.e_SndMisc_HostDone, true);

					GoBackToHostMenu();
					CNetwork.Connecting(null);

					//	Server cannot be in contact (especially with OnServerContacted) because, while downloading opponent data, we send ALSO an empty packet, to be able to get the whole packet. Set this flag to deal with this.
					CNetwork.m_NeedGlobalServerContact = true;
				}

				if(CNetworkSys.m_Status == CNetworkSys.EStatus.e_Connecting && CNetworkSys.m_Hosting && CNetworkSys.m_OpponentId != 0 && CNetwork.m_NeedGlobalServerContact)
				{
					if(CNetworkSys.m_OpponentId < 0)
						CNetworkSys.m_OpponentId = 0;

					CNetworkSys.GlobalServerContact(true);
					CNetwork.m_NeedGlobalServerContact = false;
				}

				if(m_WinMatch != 0)
				{
					m_Court.WinMatch(m_WinMatch-1, true);
					m_WinMatch = 0;
				}

				if(m_NewPause != -1)
				{
					if(m_NewPause == 2)
					{
						CToo.m_Ini.SetValue("NW_Intern", "Rejected", 1);
						CToo.m_Ini.SetValue("NW_Intern", "CloseSession", 0);
						CNetworkSys.CloseSession();
						CMenuManagerSys.MenuBack(true);
						CMenuManagerSys.OpenMenu("NwRejected", 0, 0, 0, 0, 0, CMenuManagerSys.ESetTopMenuFlag.e_Push);
					}
					else
						SetPause(m_NewPause != 0, -1);

					m_NewPause = -1;
				}

				if(CNetworkSys.m_Status != CNetworkSys.EStatus.e_InProgress || m_Court.m_GameState == EGameState.e_GS_MatchEnded || CGameSys.m_Menu != EMenuState.e_MS_Nothing || CGameSys.m_Pause)
					CNetworkSys.GlobalServerContact(false);
			}
			else
			{
				// Must process even if not running, because of session system.
				if(CNetworkBase.IsRunning())
					m_Network.Process();
				
				// Session must be kept alive 
				if(CNetworkSys.m_SessionId != 0)
				{
					CNetworkSys.KeepWebSessionAlive(true);

					if(!CGameSys.m_Active)
						return;
				}
			}

			if(!CGameSys.m_Active && CNetworkSys.m_Status != CNetworkSys.EStatus.e_InProgress && m_SkippingTo == ESkippingDemoPlay.e_SDP_None)
			{
				Thread.Sleep(10);
				return;
			}

			int KeyMenuNum = -1;
			bool WasRunning = m_RunGame;
			m_RunGame = false;
			bool Playing2d = true,
				 ForceOpenChat = false,
				 OpenMenu = false;
			bool GoodTime = false;
			if(CGameSys.m_Menu <= 0 && CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress && !m_Replay.m_Playing && !CGameSys.m_Pause && CNetworkSys.m_OtherPeerState == CNetworkSys.EMisc.e_None)
			{
				GoodTime = m_Court.m_GameState != EGameState.e_GS_WaitRestart && (m_Court.m_GameState != EGameState.e_GS_ServiceMiss || m_Court.m_ServicePhase != EServicePhase.e_SP_Position || m_Court.m_PointTime > 1000) && m_Court.m_Ball.m_NbRebound < 2 || CToo.m_SystemTime-m_LastExitMenuTime < 1.5;
				if(m_Court.m_GameState != EGameState.e_GS_MatchEnded)
					if(m_MaxMenuTime < 20 || GoodTime)
						KeyMenuNum = GoodTime ? 0 : 1;
			}

			bool RunMenu = (CGameSys.m_Menu <= 0 || CMenuManagerSys.RunGame()) && KeyMenuNum == -1;
			if(CInput.AnyKeyDown() || CMenuManagerSys.m_EscPressed)
			{
				if(CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress)
				{
					if(CInput.GetKeyReapeat(EKey.e_Key_Chat))
					{
						CNetworkSys.AddPresetChat(-1, false);
						if(CNetworkSys.m_ChatBlocked)
							SetPause(false, 1);
					}
					else
						if(CNetworkSys.m_OtherBlockMyChat)
						CNetworkSys.AddPresetChat(41, true);
					else
						for(EKey k = EKey.e_Key_PresetChatFirst, k1 = EKey.e_Key_PresetChatLast; k <= k1; k++)
							if(CInput.GetKeyReapeat(k))
							{
								if(!GoodTime && KeyMenuNum < 0)
									CNetworkSys.AddPresetChat((int)k-(int)(EKey.e_Key_PresetChatFirst), false);
								else
									ForceOpenChat = true;
							}
				}
				else
					if(WasRunning)
						m_Court.EnterCheatCode();

				OpenMenu = CInput.GetKeyReapeat(EKey.e_Key_F12) || CMenuManagerSys.m_EscPressed;

				if(CInput.GetKeyReapeat(EKey.e_Key_F8))
				{
					if(RunMenu)
					{
						if(OpenInGameMenu("MatchStat"))
						{
							CToo.m_Ini.SetValue("Intern", "MatchBoardSet", m_Court.m_SetNum+1);
							CNetwork.SendMiscState(CNetworkSys.EMisc.e_PlayerGroup);
						}
					}
					else
						if(CMenuManagerSys.IsTopMenu("MatchStat"))
						CMenuManagerSys.MenuBack(false);
					else
						ForceOpenChat = true;
				}

				int NbHuman = 0;
				int Player2Show = -1;
				for(int i = 0; i < 4; i++)
					if(m_Court.m_Player[i].m_Info.Soul != ESoul.e_None)
					{
						if(CInput.GetKeyReapeat(EKey.e_Key_F9+i))
							Player2Show = NbHuman;

						NbHuman++;
					}


				if(Player2Show >= 0)
				{
					if(RunMenu)
					{
						CToo.m_Ini.SetValue("Intern", "NbStatPlayer", NbHuman);
						if(OpenInGameMenu("PlayerStat"))
							CNetwork.SendMiscState(CNetworkSys.EMisc.e_PlayerGroup);

						CToo.m_Ini.SetValue("Intern", "StatPlayer", Player2Show);
					}
					else
						if(CMenuManagerSys.IsTopMenu("PlayerStat"))
					{
							if(Player2Show == CToo.m_Ini.GetInt("Intern", "StatPlayer", -1))
								CMenuManagerSys.MenuBack(false);
							else
								CToo.m_Ini.SetValue("Intern", "StatPlayer", Player2Show);
					}
					else
						ForceOpenChat = true;
				}

				if(CInput.GetKeyReapeat(EKey.e_Key_Pause))
					if(RunMenu)
					{
						if(CNetworkSys.m_OtherBlockMyChat)
							CNetworkSys.AddPresetChat(41, true);
						else
						{
							SetPause(!CGameSys.m_Pause, 1);
							
							if(!CGameSys.m_Pause)
								m_LastExitMenuTime = CToo.m_SystemTime - 0.5f;
						}
					}
					else
						ForceOpenChat = true;
			}

			// Up here, not all is input, but there are all those affecting menus.

			if(MenuState == EMenuState.e_MS_InMenu)
			{
				if(OpenMenu)
					if(CGameSys.m_Menu == EMenuState.e_MS_Nothing || CMenuManagerSys.m_pTopMenu != TopMenu)
						OpenMenu = false;

				if(CGameSys.m_Menu == EMenuState.e_MS_InMenu && m_Court.m_GameState != EGameState.e_GS_MatchEnded && CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress && CNetworkSys.m_OtherPeerState != CNetworkSys.EMisc.e_Pause && m_CurrentTime.GetFloatChecked() >= 0.001f)
				{
					m_MaxMenuTime -= Time.unscaledDeltaTime;
					if(m_MaxMenuTime <= 0)
					{
						Debug.LogFormat("\tAutoback: GS {0:D} ; OPS {1:D} ; Time {2:g}", m_Court.m_GameState, CNetworkSys.m_OtherPeerState, m_CurrentTime.GetFloatChecked());
						CMenuManagerSys.ExitMenu();
						m_MaxMenuTime = 0;
						CGameSys.m_Menu = EMenuState.e_MS_Nothing;
					}
				}

				if(CGameSys.m_Menu == EMenuState.e_MS_Nothing)
				{
					SetMouseCursor();
					SetPause(CGameSys.m_Pause, 1);
					m_LastExitMenuTime = CToo.m_SystemTime;
					if(!m_CurrentTime)
						m_LastExitMenuTime -= 5;
				}
				else
					if(CMenuManagerSys.RunGame())
						m_RunGame = true;
			}
			else
			{
				if(CGameSys.m_Menu != EMenuState.e_MS_InMenu)
					m_RunGame = true;

				if(GettingChatInput())
					Playing2d = false;

				for(int i = 0; i < CGameSys.m_MaxPlayers; i++)
					if(m_Court.m_Player[i].m_Info.Soul == ESoul.e_Human)
						if(Playing2d || CGameSys.m_pInput[i] != CGameSys.m_pAttachedInput[1] && CGameSys.m_pInput[i] != CGameSys.m_pAttachedInput[2])
							if(CGameSys.m_pInput[i].GetDeltaState((int)CGameSys.EPhysCommand.e_Pause) == CInputData.EDeltaState.e_Up)
							{
								if(KeyMenuNum == -1)
									OpenMenu = true;
								else
								{
									CToo.m_Ini.SetValue("NW_Intern", "CantNum", KeyMenuNum);
									CToo.m_Ini.SetValue("NW_Intern", "CantTime", CToo.m_SystemTime+0.5);
								}
							}

			}

			CheckBufferedMenu();

			if(CGame.m_ProcessTour && !m_WaitingToSendCrashReport)
			{
				if(!CGame.m_Tour.m_InProcess)
				{
					CGameSys.m_OnAnotherThread = true;

					if(m_TourThread == null)
					{
						m_TourThread = new Thread(ThreadedTourProcess);
						m_TourThread.Start();
					}
					else
					{
						m_WaitForTourThread.Reset();
						m_WaitForMainThread.Set();
					}

					if(m_WaitForTourThread.WaitOne(1000))
					{
						CGameSys.m_OnAnotherThread = false;
						CheckBufferedMenu();
					}
					else
						Debug.LogWarning("ThreadedTourProcess() Timed out");
				}
			}
			else if(CGameSys.m_OnAnotherThread && !CGame.m_Tour.m_InProcess)
			{
				CGameSys.m_OnAnotherThread = false;
			}

			CGame.m_Tour.CheckTrialEnd();
			
			if(CGameSys.m_BufferedSound != ESound.e_None)
			{
				CGameSys.PlaySound(CGameSys.m_BufferedSound, CGameSys.m_BufferSoundAllowDuplicate);
				CGameSys.m_BufferedSound = ESound.e_None;
			}


			if(CGameSys.m_DoScreenShot)
			{
				CGameSys.m_DoScreenShot = false;
				StartCoroutine(CGameSys.m_pCurrent.SaveScreenshotJpg_Asynch(CGameSys.m_ScreenShotFileName, CGameSys.m_ScreenShotForCrashLog));
			}

			bool MenuIsUp = GettingChatInput() || m_Court.m_GameState == EGameState.e_GS_MatchEnded;
			if(CGameSys.m_TimeScale == 0)
			{
				if(CGameSys.m_Menu == EMenuState.e_MS_InMenu && !CMenuManagerSys.m_FullScreen && CMenuManagerSys.m_BgGameAvailable)
					UpdateCamera();
				if(m_RunGame && !MenuIsUp && !m_Replay.m_Playing && !CGameSys.m_Pause && !CSteam.m_OverlayOn && !CNetwork.m_WaitingForPacket)
					CGameSys.m_TimeScale = 1;
			}
			else
			{
				if(m_RunGame && MenuIsUp)
					CGameSys.m_TimeScale = 0;
			}

			if(CGameSys.m_pDevMode.GetBool() && m_RunGame && CInput.AnyKey())
			{
				bool CamPosChanged = false;
				bool SpeedChanged = false;
				if(CInput.GetKeyReapeat(EKey.e_Key_F4))
				{
					m_CameraSpeed = Mathf.Min(128, m_CameraSpeed*2);
					SpeedChanged = true;
				}
				if(CInput.GetKeyReapeat(EKey.e_Key_F5))
				{
					m_CameraSpeed = Mathf.Max(1.0f/32, m_CameraSpeed/2);
					SpeedChanged = true;
				}
				if(SpeedChanged)
					m_pInfoBoard.SetValue("Camera Speed x"+(m_CameraSpeed>=1 ? m_CameraSpeed.ToString("0") : "1/"+(1/m_CameraSpeed).ToString("0")));

				if(CInput.GetKeyReapeat(EKey.e_Key_Numpad3) && CNetworkSys.m_Status != CNetworkSys.EStatus.e_InProgress)
					CGameSys.m_TimeScale = Mathf.Min(100, CGameSys.m_TimeScale*1.333f);

				if(CInput.GetKeyReapeat(EKey.e_Key_Numpad2) && CNetworkSys.m_Status != CNetworkSys.EStatus.e_InProgress)
					CGameSys.m_TimeScale = Mathf.Max(0.001f, CGameSys.m_TimeScale/1.333f);

				if(CInput.GetKeyReapeat(EKey.e_Key_Numpad9))
				{
					m_Cam3D.m_Ang.x -= 0.01f*m_CameraSpeed;
					m_Cam3D.m_BaseAngX -= 0.01f*m_CameraSpeed;
					CamPosChanged = true;
				} 
				if(CInput.GetKeyReapeat(EKey.e_Key_Numpad8))
				{
					m_Cam3D.m_Ang.x += 0.01f*m_CameraSpeed;
					m_Cam3D.m_BaseAngX += 0.01f*m_CameraSpeed;
					CamPosChanged = true;
				}

				if(CInput.GetKeyReapeat(EKey.e_Key_Numpad0))
				{
					m_Cam3D.m_Focal *= 1.025f;
					CamPosChanged = true;
				} 
				if(CInput.GetKeyReapeat(EKey.e_Key_NumpadPeriod))
				{
					m_Cam3D.m_Focal /= 1.025f;
					CamPosChanged = true;
				}

				if(CInput.GetKeyReapeat(EKey.e_Key_Numpad5))
				{
					m_Cam3D.m_Pos.y += 1*m_CameraSpeed;
					CamPosChanged = true;
				} 
				if(CInput.GetKeyReapeat(EKey.e_Key_Numpad4))
				{
					m_Cam3D.m_Pos.y -= 1*m_CameraSpeed;
					CamPosChanged = true;
				}

				if(CInput.GetKeyReapeat(EKey.e_Key_Numpad7))
				{
					m_Cam3D.m_Pos.z += 1*m_CameraSpeed;
					CamPosChanged = true;
				} 
				if(CInput.GetKeyReapeat(EKey.e_Key_Numpad6))
				{
					m_Cam3D.m_Pos.z -= 1*m_CameraSpeed;
					CamPosChanged = true;
				}

				if(CInput.GetKeyReapeat(EKey.e_Key_CustomCamera) || CInput.GetKeyReapeat(EKey.e_Key_SaveCamera))
				{
					bool CustomCamera = CToo.m_Ini.GetBool("Camera", "Custom", false);

					// Use !=CustomCamera, not just when saving it. So when loading a game with custom cam, the reset will still not be custom. Which is the desired behaviour: When you realy get into a custom camera, then it becomes custom; not just if you load a different cam and move in it.
					if(CInput.GetKeyReapeat(EKey.e_Key_SaveCamera) || CustomCamera)
					{
						CToo.m_Ini.SetValue("Camera", "Custom", 1);
						CToo.m_Ini.SetValue("Camera", "CustomFocal", m_Cam3D.m_Focal);
						CToo.m_Ini.SetValue("Camera", "Height", m_Cam3D.m_Pos.y);
						CToo.m_Ini.SetValue("Camera", "Dist", Mathf.Abs(m_Cam3D.m_Pos.z));
						CToo.m_Ini.SetValue("Camera", "Angle", m_Cam3D.m_Ang.x * Mathf.Rad2Deg);

						string SaveMyCam = string.Format("{0}{1}{2}{3}", 
							CToo.GetPadded("Focal", m_Cam3D.m_Focal), 
							CToo.GetPadded("Angle", m_Cam3D.m_Ang.x * Mathf.Rad2Deg), 
							CToo.GetPadded("Dist", Mathf.Abs(m_Cam3D.m_Pos.z)), 
							CToo.GetPadded("Height", m_Cam3D.m_Pos.y));

						Debug.Log("Camera for 2D Court: put this in your Court.ini, under [Camera]:\n" + SaveMyCam);
					}

					if(!CustomCamera)
						m_Court.m_pCamSection = m_Court.m_pCourtIni != null ? m_Court.m_pCourtIni.FindSection("Camera") : null;
					else
						m_Court.m_pCamSection = null;

					if(CInput.GetKeyReapeat(EKey.e_Key_CustomCamera))
					{
						CToo.m_Ini.SetValue("Camera", "Custom", !CustomCamera);
						UpdateCam3d(null, -1, -1, true);
					}
					else
						if(m_Court.m_pCourtIni != null)
							m_Court.InitCam(true);
				}

				if(CInput.GetKeyReapeat(EKey.e_Key_ResetCamera))
				{
					CToo.m_Ini.SetValue("Camera", "Custom", 0);
					m_Court.m_pCamSection = m_Court.m_pCourtIni != null ? m_Court.m_pCourtIni.FindSection("Camera") : null;
					UpdateCam3d(null, -1, -1, true);
				}

				if(CInput.GetKeyReapeat(EKey.e_Key_ReloadAnim))
					for(int i = 0; i < 4; i++)
					{
						CPlayer Player = m_Court.m_Player[i];
						if(Player.m_Info.Soul == ESoul.e_Human)
							Player.LoadAllAnim(true);
					}

				if(CamPosChanged)
					if(m_Court.m_pCourtIni != null)
						m_Court.InitCam(true);
			}

			if(CInput.AnyKeyDown())
			{
				if(CInput.GetKey(EKey.e_Key_Replay) && m_RunGame && Playing2d)
				{
					if(RunMenu)
						StartReplay();
					else
						ForceOpenChat = true;
				}

				if(CInput.GetKey(EKey.e_Key_F11))
				{
					if(RunMenu || CNetworkSys.m_Status != CNetworkSys.EStatus.e_InProgress)
						CLoop.NeedToSendReport(CLoop.EReport.e_Report_UserReport);
					else
						ForceOpenChat = true;
				}

				if(CInput.GetKey(EKey.e_Key_SwapCameraEnds) && m_pCameraMode.GetInt() < 5)
					m_Court.SwapCameraEnds();

				if(CInput.GetKey(EKey.e_Key_Mph))
					m_pMph.SetValue(!m_pMph.GetBool());

				if(CInput.GetKey(EKey.e_Key_ServeImpact))
				{
					m_Court.m_ShowServeImpact++;
					if(m_Court.m_ShowServeImpact > 2)
						m_Court.m_ShowServeImpact = 0;
				}

				if(CInput.GetKey(EKey.e_Key_DetailLevel))
				{
					int LOD = (m_pDetailLevel.GetInt()+1)%5;
					m_pDetailLevel.SetValue(LOD);
					PrintInfo("LOD_0"+(char)('1'+LOD));
					m_Court.UpdateLod();
				}

				if(CGameSys.m_DemoMode == EDemoMode.e_RecordedGame)
				{
					if(CInput.GetKey(EKey.e_Key_SkipSet))
						SkipTo(ESkippingDemoPlay.e_SDP_Set);

					if(CInput.GetKey(EKey.e_Key_SkipGame))
						SkipTo(ESkippingDemoPlay.e_SDP_Game);

					if(CInput.GetKey(EKey.e_Key_SkipImportantPoint))
						SkipTo(ESkippingDemoPlay.e_SDP_ImportantPoint);

					if(CInput.GetKey(EKey.e_Key_SkipPoint))
						SkipTo(ESkippingDemoPlay.e_SDP_Point);
				}

				if(CInput.GetKey(EKey.e_Key_Screenshot))
				{
					string pUnique = CTooFile.GetNumeratedName(CGameSys.m_GameNameShort+"_Screenshot.png", 9999);
					Application.CaptureScreenshot(pUnique, CToo.m_Ini.GetInt("Game", "ScreenshotSizeX", 1));

					SaveScreenshotJpg(CTooFile.PutExt(pUnique, ".jpg"), false);
					if(CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress)
						CNetworkSys.AddPresetChat(42, false);
				}

				if(CInput.GetKey(EKey.e_Key_Save2dCourt) && CNetworkSys.m_Status != CNetworkSys.EStatus.e_InProgress)
					StartCoroutine(Save2dCourt());

				if(CInput.GetKey(EKey.e_Key_HideGui))
					m_HideGui = !m_HideGui;
			}

			if(OpenMenu || ForceOpenChat)	// Put it outside that CInput.AnyKeyDown()
				if(KeyMenuNum != -1)
				{
					OpenMenu = false;
					CToo.m_Ini.SetValue("NW_Intern", "CantNum", KeyMenuNum);
					CToo.m_Ini.SetValue("NW_Intern", "CantTime", CToo.m_SystemTime+0.5);
				}

			if(OpenMenu)
				if(CGameSys.m_Menu > 0 && !CMenuManagerSys.RunGame())
					OpenMenu = false;

			if(OpenMenu)
			{
				if(CGameSys.m_Pause && CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress)
					SetPause(false, 1);	// Stop playing. This doesn't unpause anything, in an online game.
				else
				{
					m_Court.m_MouseAim.Aiming = EMouseAim.e_MA_Off;
					SetPause(false, 1);	// Stop playing. This doesn't unpause anything, in an online game.
					SetSkipping(ESkippingDemoPlay.e_SDP_None);
					if(m_Court.m_GameState == EGameState.e_GS_MatchEnded)
						OpenInGameMenu("MatchEnd");
					else
						if(OpenInGameMenu("InGame"))
						{
							CNetwork.SendMiscState(CNetworkSys.EMisc.e_Pause);
							CToo.m_Ini.SetValue("Intern", "Replay", m_Replay.m_NbSnapShot > 0);
						}

					m_RunGame = false;
				}

				CMenuManagerSys.m_EscPressed = false;
			}

			if(CGameSys.m_Menu <= 0 || (!CMenuManagerSys.m_FullScreen && CMenuManagerSys.m_BgGameAvailable))
			{
				if(!CGameSys.m_Quitted && CGameSys.m_Initializing == CGameSys.EInitializing.e_NotRunning)	// not the court of a match start waiting for its scene: online, its players are loaded, not built
					RenderMyObject3D();

				m_Cam3D.m_UnityCam.cullingMask = m_BaseCullingMask;
				m_SplitCam.cullingMask = m_BaseCullingMask;
			}
			else
			{
				m_SplitCam.cullingMask = m_Cam3D.m_UnityCam.cullingMask = 0;
			}

			if(m_RunGame)
			{
				if(CNetwork.m_WaitingForPacket)
				{
					if(CNetworkSys.m_Status != CNetworkSys.EStatus.e_InProgress || CNetwork.IsNeededPacketArrived())
					{
						CNetwork.m_WaitingForPacket = false;
						CGameSys.m_TimeScale = 1;
					}
					else
						m_DoAfterAnim = true;
				}

				if(m_Replay.m_Playing)
					m_Replay.UpdateSpeed();
				else
					if(m_SkippingTo != ESkippingDemoPlay.e_SDP_None)
					{
						BeforeAnim();
						GameLoop();
						MyLateFixedUpdate(true);
					}
						else
				{
					// Anime before collision computing. So we can animate force feedback when colliding with a racket (which is running animation).
					m_Court.AnimateUnityAllNPC(Time.deltaTime);
				}
			}
			else
			{
				if(WasRunning || m_PrevPrevRunGame)
					m_DoAfterAnim = true;

				BeforeAnim();
			}

			m_PrevPrevRunGame = WasRunning;
		}
	}

	void CheckBufferedMenu()
	{
		// We can have more than one.
		for(int i = 0; i < CGameSys.m_BufferedMenu.Length; i++)
		{
			if(CGameSys.m_BufferedMenu[i] == null)
				break;

			bool OnAnotherThreadWas = CGameSys.m_OnAnotherThread;
			// Set this to false, since we check that in MenuManagerSys.Update
			CGameSys.m_OnAnotherThread = false;

			Debug.Log("Set Buffered Menu "+CGameSys.m_BufferedMenu[i]);

			CLoop.Enter(ELoop.e_Menu);
			try
			{
				CMenuManagerSys.SetTopMenu(CGameSys.m_BufferedMenu[i], CMenuManagerSys.ESetTopMenuFlag.DeleteHistory|CMenuManagerSys.ESetTopMenuFlag.Refresh|CMenuManagerSys.ESetTopMenuFlag.Escape);

			if((CMenuManagerSys.m_pTopMenu.m_Flag & CMenu.EFlag.InGame) == 0)
				m_RunGame = false;

				CLoop.Exit(ELoop.e_Menu);
			}
			catch(Exception ex)
			{
				CLoop.Log("Crashed in CheckBufferedMenu()", ex, CMenuItem.GetCurrentInfo() + CGame.m_Tour.GetInfo());
				CLoop.Check(ELoop.e_Menu, ex);
				CMenuManagerSys.m_InProcess = false;
			}

			CGameSys.m_BufferedMenu[i] = null;
			CGameSys.m_OnAnotherThread = OnAnotherThreadWas;
		}
	}

	void LateUpdate()
	{
		if(m_RunGame)
		{
			m_Court.ApplyCrowdAnim();
		}
		else
			if(CGameSys.m_Menu == EMenuState.e_MS_InMenu)
				MyLateFixedUpdate();
	}

	internal static bool GettingChatInput()
	{
		return CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress && CGameSys.m_Menu != EMenuState.e_MS_InMenu && (CGameSys.m_Pause || CNetworkSys.m_OtherPeerState == CNetworkSys.EMisc.e_Ask4Pause || m_Court.m_GameState == EGameState.e_GS_MatchEnded);
	}

	internal void BeforeAnim()
	{
		CPlayer [] aPlayer = m_Court.m_Player;

		bool CallLoadPrevious = m_Replay.m_Playing && !m_Replay.m_SkippedFrame || !m_Replay.m_Playing && CGameSys.m_Menu == EMenuState.e_MS_InMenu && m_Court.IsRunning() && !m_RunGame;

		for(int i = 0; i < aPlayer.Length; i++)
		{
			CPlayer Player = aPlayer[i];
			if(Player.m_Obj != null && Player.m_Obj.activeSelf)
				Player.BeforeAnim(CallLoadPrevious);
		}
	}

	internal static void AfterAnim(bool SkippingFrame = false)
	{
		CCourt Court = m_Court.m_RenderResult ? m_Court : m_pPredCourt;

		CPlayer [] aPlayer = Court.m_Player;
		CPlayer.m_pCourt = Court;

		for(int i = 0; i < aPlayer.Length; i++)
		{
			CPlayer Player = aPlayer[i];
			if(Player.m_Obj != null && Player.m_Obj.activeSelf)
			{
				if(!m_Replay.m_Playing || m_Replay.m_SkippedFrame)
					Player.m_SkinMeshLayer.Mix(SkippingFrame);

				if(!SkippingFrame)
				{
					Player.AfterAnim(true);
					Player.LookBall();

					Player.SaveNew();

	// Must save previous pos agai, because of boing, else we get blue trailing effect.
					if(Player.m_DontInterpolateNextFrame)
					{
						Player.SavePrevious();
						Player.m_DontInterpolateNextFrame = false;
					}
				}
			}
		}
	
		if(!SkippingFrame && Court.m_Ball.m_InHand != null && !m_Replay.m_Playing)
		{
			Court.m_Ball.m_InHand.PutBallInHandAfterAnim();
		}

		CPlayer.m_pCourt = m_Court;
	}

	public override void OnPreRender()
	{
		base.OnPreRender();

		if(m_Court.m_Stadium.m_NeedClearingFor2d)
			if(m_RunGame || !CMenuManagerSys.NeedClearing(null))	// Either is running match or is not showing the matchend.
				CGui.Clear();
	}

	IEnumerator LateFixedUpdate()
	{
		WaitForFixedUpdate Wait = new WaitForFixedUpdate();
		while(true)
		{
			yield return Wait;

			if(m_SkippingTo == ESkippingDemoPlay.e_SDP_None)
				MyLateFixedUpdate();
		}
	}

	void MyLateFixedUpdate(bool SkippingFrame = false)
	{
		if(m_DoAfterAnim)
			AfterAnim(SkippingFrame);

		if(m_SaveReplaySnapShot)
		{
			m_SaveReplaySnapShot = false;
			m_Replay.SaveSnapShot(false);
		}
	}

	void FixedUpdate()
	{
		if(m_SkippingTo == ESkippingDemoPlay.e_SDP_None)
			GameLoop();
	}
}
