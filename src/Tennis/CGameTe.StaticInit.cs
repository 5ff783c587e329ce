/*
 * Sets up the tennis game subclass at startup and provides runtime helpers for crash reports,
 * input mapping, tour threading and focus handling. StaticInit assigns shared CGameSys and
 * CNetworkSys statics before calling the base StaticInit, then wires the court, players and ball
 * to ini entries, loads assets, and either starts a game at once or plays the menu sound, ending
 * with an analytics event sent on a new day of the year. Crash reporting runs from Crashed, which
 * only sets a waiting flag, to SendCrashReport, whose coroutine builds a form of files through
 * AddFile while keeping a running size total. WaitForMainThread and ThreadedTourProcess hand
 * control back and forth between the tour thread and the main thread through two wait handles.
 */
using System.Collections;
using System.Diagnostics;
using System;
using System.IO;
using System.Text;

using Debug = UnityEngine.Debug;
using IEnumerator = System.Collections.IEnumerator;
using Path = System.IO.Path;
using Random = UnityEngine.Random;

using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Networking;

using Stopwatch = System.Diagnostics.Stopwatch;
using Object = UnityEngine.Object;
using Thread = System.Threading.Thread;

partial class CGameTe : CGame
{
	//========
	// StaticInit
	//========
	internal bool StaticInit(string GameName)
	{
		// Starts the stopwatch whose elapsed time is logged as the total init time near the end of
		// this method.
		CToo.m_StopWatch.Start(true);

		if (m_LogTeRandom)
		{
			m_MyLogTeRandom = true;
			Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.ScriptOnly);
		}
		// Keeps the split-screen camera alive across scene loads.
		Object.DontDestroyOnLoad(m_SplitCam);
		CGameSys.m_pMenuManager = m_MenuManager;
		CMenuManagerSys.m_MainMenu = "MainTe";
		CGameSys.m_MaxDayTrial = -1;
		CGameSys.m_MaxPlayers = 4;
		CGameSys.m_pMusicMask = g_MusicMask;

		CGameSys.m_TrialCheckFile = "Menu/Scripts/MenuBase2.Def";
		CGameSys.m_TrialCheckCode = "ABCD";
		CGameSys.m_GameNameNoVersion = "Tennis Elbow Manager 2";
		CGameSys.m_GameUnityName = CGameSys.m_GameNameNoVersion;
		CGameSys.m_GameNameShort = CGameSys.m_TrialRegKey = "TEM2";
		CGameSys.m_GameVersion = "1.0e";
		CGameSys.m_GameBuild = 56;
		CGameSys.m_pKeyForbidList = CGlobal.m_KeyForbidList;
		CNetworkSys.m_pKeepSessionAliveUrl = "http://games.example/tennis/online/TE4_SessionAlive.php";
		CNetworkSys.m_pServerListUrl = "http://games.example/tennis/online/TE4_ServerList.php";
		CNetworkSys.m_pServerUrl = "http://games.example/tennis/online/TE4_Server.php";
		CNetworkSys.m_pChatLogUrl = "http://games.example/tennis/online/TE4_ChatLog.php";
		CNetworkSys.m_AutoLagMode = CNetworkSys.EAutoLag.Slow;
		CGameSys.m_pTrialAccount = "OnTrAc";
		CGameSys.m_LoadingScreen43 = false;
		CGameSys.m_pJoyIniString = m_JoyIniString;
		CGameSys.m_pKeyIniString = m_KeyIniString;
		CGameSys.m_NbInputButtons = 27;
		CGameSys.m_SteamAppIdNum = 0;
		// Interface init is held off while the base StaticInit runs, and switched back on right
		// after it; InitInterface is then called only once the sine table and frame timing are
		// set.
		CGameSys.m_CanInitInterface = false;
		// Every static above is assigned before this call; if the base init fails, nothing below
		// runs and false is returned.
		if (!base.StaticInit("Tennis Elbow Manager 2 v1.0e"))
		{
			return false;
		}

		CGameSys.m_CanInitInterface = true;

		CTF.LoadSin("Data/Sin.Tab");

		// Rounds to the nearest integer, e.g. 59.6 becomes floor(60.1) = 60.
		m_ProcessFps = Mathf.FloorToInt(CGameSys.m_ProcessFps + 0.5f);
		// Integer microseconds per frame: at 60 fps, 1000000 / 60 = 16666.
		m_TimeByFrame = CTF.Pm(1000000 / m_ProcessFps);
		m_SecondByFrame = m_TimeByFrame / 1000;
		// The configured rate must already be within 0.01 of an integer, so 60.0 passes while
		// 59.94 would fail the check.
		CAssert.Check(Mathf.Abs((float)m_ProcessFps - CGameSys.m_ProcessFps) < 0.01f);

		InitInterface();

		// Trial7 is -1 once a trial has run out, 1 when fewer than 7 trial days remain, and 0
		// otherwise, including for non-trial runs.
		if (CGameSys.m_Trial && CGameSys.m_DayLeft < 0)
		{
			CToo.m_Ini.SetValue("Intern", "Trial7", -1);
		}
		else if (CGameSys.m_Trial && CGameSys.m_DayLeft < 7)
		{
			CToo.m_Ini.SetValue("Intern", "Trial7", 1);
		}
		else
		{
			CToo.m_Ini.SetValue("Intern", "Trial7", 0);
		}

		{
			string DmoFolder
				= CGameSys.m_DataFolder
				+ es_DemoFolder;

			CToo.m_Ini.SetValue("Intern", "DmoFolder", DmoFolder);
			// The demo folder is only created on the first run; later runs reuse it.
			if (CGameSys.m_1stTimeRun)
			{
				CTooFile.CreateDir(DmoFolder);
			}

			m_pModelIni = new CTooIni("Specifics/Ini/Models.Ini", true, false);
		}

		m_Court.m_Ball.m_pCourt = m_Court;
		CPlayer.m_pCourt = m_Court;
		// Sets the point-ratio talent to 1 for all four court players.
		for (int i = 0; i < 4; i++)
		{
			CPlayer pPlayer = m_Court.m_Player[i];
			pPlayer.m_Talent[(int)ETalent.e_PointRatio] = (CTooFloat)1;
		}

		m_pMph = CGameSys.TrackEntry("Game", "Mph");
		m_pStrikeSpeed = CGameSys.TrackEntry("Intern", "StrikeSpeed");
		m_pSpeedKmh = CGameSys.TrackEntry("Intern", "SpeedKmh");
		m_pSpeedMph = CGameSys.TrackEntry("Intern", "SpeedMph");
		m_pReplaySpeed = CGameSys.TrackEntry("Intern", "ReplaySpd", 1.0f);
		m_pReplayPos = CGameSys.TrackEntry("Intern", "ReplayPos");
		m_pDetailLevel = CGameSys.TrackEntry("Game", "LOD", 2f);
		m_pSplitScreen = CGameSys.TrackEntry("Game", "SplitScreen", 2f);
		m_pHudInfoS = CGameSys.TrackEntry("Intern", "IG_InfoS");
		m_pScrollX = CGameSys.TrackEntry("Intern", "ScrollX");
		m_pShowError = CGameSys.TrackEntry("Game", "ShowErrors", 1f);
		m_pMouseAim = CGameSys.TrackEntry("Controller", "MouseAim", 1f);
		m_pCameraMode = CGameSys.TrackEntry("Camera", "Mode", 1f);
		m_pZoomStart = CGameSys.TrackEntry("Camera", "ZoomStart");
		m_pCameraZoom = CGameSys.TrackEntry("Camera", "Zoom", 1f);
		m_pStrikeCount = CGameSys.TrackEntry("Intern", "StrikeCount");
		m_pShowStrikeSpeed = CGameSys.TrackEntry("Game", "ShowStrikeSpeed");
		m_pSimulMatchTime = CGameSys.TrackEntry("Game", "SimulMatchTime");
		m_pPresetChat1 = CGameSys.TrackEntry("Menu", "PresetChat1");
		m_pPresetChat2 = CGameSys.TrackEntry("Menu", "PresetChat2");
		m_pLagRatio = CGameSys.TrackEntry("NW_Intern", "LagRatio");
		m_pCamFollowMode = CGameSys.TrackEntry("Camera", "FollowMode");
		m_pStrikeNeedButton = CGameSys.TrackEntry("Menu", "StrikeNeedButton", 1f);
		m_pFaultOnSameSide = CGameSys.TrackEntry("Sound", "FaultOnSameSide", 1);
		m_pPointTime = CGameSys.TrackEntry("Intern", "PointTime");
		m_pOverallPointTime = CGameSys.TrackEntry("Intern", "OverallPointTime");
		m_pDmoWaitingForData = CGameSys.TrackEntry("NW_Intern", "DmoWaitingForData");
		m_pSmoothRendering = CGameSys.TrackEntry("3dEngine", "SmoothRender", 1);
		m_pInfoBoard = CGameSys.TrackEntry("Intern", "InfoBoard");
		m_Court.m_Ball.m_pMotionBlur = CGameSys.TrackEntry("3dEngine", "BallMotionBlur", 1);
		m_Court.m_Ball.m_pRealShadow = CGameSys.TrackEntry("3dEngine", "BallShadowReal");
		// Clamps a stored camera zoom above 1 back down to 1.
		if (m_pCameraZoom.GetFloat() > 1)
		{
			m_pCameraZoom.SetValue(1);
		}

		m_LastCameraMode = (ECameraMode)m_pCameraMode.GetValue();

		for (int i = 0; i < 4; i++)
		{
			CPlayer pPlayer = m_Court.m_Player[i];
			// Builds section names "InGame_p1" to "InGame_p4" by adding the player index to the
			// character '1'.
			string IniSection = "InGame_p" + (char)('1' + i);
			string IniText = CMenuManagerSys.GetIniText(IniSection);
			pPlayer.m_pBreathEntry = CGameSys.TrackEntry(IniText, "Breath", 2f);
			pPlayer.m_pEnergyEntry = CGameSys.TrackEntry(IniText, "Energy", 2f);
			pPlayer.m_pShortFormEntry = CGameSys.TrackEntry(IniText, "ShortForm", 2f);
			pPlayer.m_pStrikeSpeed = CGameSys.TrackEntry(IniText, "StrikeSpeed");
			pPlayer.m_pStressEntry = CGameSys.TrackEntry(IniText, "Stress");
		}

		CBall.m_pScaleSize = CGameSys.TrackEntry("Ball", "Scale", 2f);

		m_Court.m_Ball.LoadCurves("Data/BallCurves.Dat");

		CToo.m_Ini.SetValue("Intern", "IG_Message", -1);

		// m_LastGrunt is the sum of the male and female grunt type counts.
		m_LastGrunt = CToo.m_Ini.GetInt("Male_Grunt", "NbType") + CToo.m_Ini.GetInt("Female_Grunt", "NbType");

		m_Court.m_ShowServeImpact = CToo.m_Ini.GetInt("Game", "ShowServeImpact");
		CPlayer.m_AllStrikeToServe = CToo.m_Ini.GetBool("Controller", "AllStrikeToServe");

		UpdateMyFxVolume();

		// The outfit bank is set up here only in trial mode or when no tour is loaded.
		if (CGameSys.m_Trial || !m_LoadTour)
		{
			CGame.m_Tour.InitOutfitBnk();
		}

		m_pMenuTimeOff = CMenuManagerSys.GetMenu("MenuTimeOff");
		m_Court.m_MouseAim.Obj = new CObject3D("MouseAim", CObject3D.EGrabMaterial.e_Shared, true);
		m_Court.m_MouseAim.Center = new CObject3D("MouseAimCenter", CObject3D.EGrabMaterial.e_Shared, true);
		m_Court.m_MouseAim.Arrow = new CObject3D("MouseAimArrow", CObject3D.EGrabMaterial.e_Shared, true);

		// Takes the shared material from the first MeshRenderer under the mouse-aim object, so
		// changing it affects every renderer using that material.
		MeshRenderer pMeshRenderer = m_Court.m_MouseAim.Obj.m_Obj.GetComponentInChildren<MeshRenderer>();
		m_Court.m_MouseAim.m_Material = pMeshRenderer.sharedMaterial;

		// Starts in the match-ended state, which GoBackToHostMenu treats as having no match to
		// leave.
		m_Court.m_GameState = EGameState.e_GS_MatchEnded;

		InitRendering();

		Debug.LogFormat("\t===> Total Init Time = " + (CToo.m_StopWatch.GetElapsedMs() * 0.001f).ToString("f1") + "s\n");
		CGameSys.m_Active = true;

		if (CGameSys.m_Modded)
		{
			CAchievements.UnlockAchievement(EAchievement.e_Hack_TEM2);
		}

		Texture2D pGlobalTexture = CTooFile.LoadTexture("Menu/Art/Misc_00", true, false, true, false);

		// Both sprites are cut from different rectangles of the same menu texture.
		m_Sprite[0] = new CSprite()
		{
			m_TexCoord = new Rect(39, 0, 29, 30),
			m_Hotspot = new Vector2(14.5f, 0),
			m_Realsize = new Vector2(20, 30)
		};
		m_Sprite[0].SetTexture(pGlobalTexture);

		m_Sprite[1] = new CSprite()
		{
			m_TexCoord = new Rect(69, 2, 58, 60),
			m_Hotspot = new Vector2(29, 64)
		};
		m_Sprite[1].SetTexture(pGlobalTexture);


		// Quaternion products apply the right operand first: a -90 degree turn about the up axis,
		// then 90 degrees about the right axis.
		CPlayer.m_ManToWomanHandRotation
			= Quaternion.AngleAxis(90, Vector3.right)
			* Quaternion.AngleAxis(-90, Vector3.up);

		// With a start-game mode set, or a menu state earlier than booting, the tour flag is
		// cleared and a game starts straight away; otherwise only non-trial runs play the menu
		// sound.
		if (m_StartGame != EStartGame.e_Off
		|| CGameSys.m_Menu < EMenuState.e_Booting)
		{
			CToo.m_Ini.SetValue("Menu", "Tour", 0);

			if (m_StartGame != EStartGame.e_Off)
			{
				CToo.m_Ini.SetValue("TrainingClub", "GameType", (int)m_StartGame);
				CToo.m_Ini.SetValue("Intern", "GameType", (int)m_StartGame);
			}

			StartGame(null, null, true);
		}
		else if (!CGameSys.m_Trial)
		{
			PlaySound(ESoundTe.e_Sound_Menu, es_NoPan, true);
		}

		CMenuManagerSys.SetSysCursor(CMenuManagerSys.ESystemCursor.e_Computer, true);

		// Starts the LateFixedUpdate coroutine on this component.
		StartCoroutine(LateFixedUpdate());

		// Days since the last analytics event, by day of year; the default of -7 makes a first run
		// positive, e.g. day 10 - (-7) = 17.
		int Days = DateTime.Now.DayOfYear - CToo.m_Ini.GetInt("Menu", "LastAnalytics", -7);
		// Wraps across a year end: last day 360 and today 3 give 3 - 360 + 365 = 8.
		if (Days < 0)
		{
			Days += 365;
		}
		if (Days > 0)
		{
			AnalyticsResult Result;
			// When Steam is in use but its manager failed to initialise, a "SteamCP" event is sent
			// and trial mode is forced unless Menu/ForceT holds -1234.
			if (CGameSys.m_Steam && !SteamManager.Initialized)
			{
				Result = Analytics.CustomEvent("SteamCP");
				if (CToo.m_Ini.GetInt("Menu", "ForceT") != -1234)
				{
					CGameSys.ForceTrial(true);
				}
			}
			else
			{
				if (CGameSys.m_Steam)
				{
					// A successful Steam start resets the ForceT value to 0.
					CToo.m_Ini.SetValue("Menu", "ForceT", 0);
				}

				Result
					= Analytics.CustomEvent(CGameSys.m_Steam ? "Steam" : "Full");
			}

			// Recording today's day of year keeps further events from being sent until the day
			// changes.
			CToo.m_Ini.SetValue("Menu", "LastAnalytics", DateTime.Now.DayOfYear);

			Debug.LogFormat("\tAnalytics Event: {0}\n", Result);
		}

		return true;
	}

	//========
	// UpdateIni
	//========
	public override bool UpdateIni(CTooIni pDefaultIni)
	{
		// Reports a change if either the base update or the sub-build update made one.
		bool NewIni = base.UpdateIni(pDefaultIni);

		if (m_IniUpdate != null)
		{
			NewIni |= CGameSys.UpdateIni(pDefaultIni, m_IniUpdate, CGlobal.es_GameSubBuild, "SubBuildTe");
		}

		return NewIni;
	}

	//========
	// Registered
	//========
	public override void Registered()
	{
		// The world tour is only initialised when the trial tour flag is off.
		if (!CGlobal.m_TrialTour)
		{
			InitWorldTour();
		}
	}

	//========
	// SetMouseCursor
	//========
	internal static void SetMouseCursor()
	{
		// Shows the select cursor when the current player setup needs the mouse and the wait
		// cursor otherwise, then turns mouse aiming off and hides its object and center marker.
		bool NeedVisibleMouse
			= CGameSys.m_pCurrent.NeedMouseToPlay(m_Court.m_PlayerCfg);

		CMenuManagerSys.SetSysCursor(NeedVisibleMouse ? CMenuManagerSys.ESystemCursor.e_Select : CMenuManagerSys.ESystemCursor.e_Wait, false);

		m_Court.m_MouseAim.Aiming = EMouseAim.e_MA_Off;
		m_Court.m_MouseAim.Obj.SetActive(false);
		m_Court.m_MouseAim.Center.SetActive(false);
	}

	//========
	// GetInputDataFlag
	//========
	public override CInputData.EFlag GetInputDataFlag(EInButton Button)
	{
		// Flags combine: up/down buttons and their _R forms are relative, left/right are
		// horizontal, buttons up to e_In_Down in enum order navigate menus, and the mouse-hat
		// range only navigates menus.
		CInputData.EFlag Flag = 0;

		if (Button == EInButton.e_In_Up
		|| Button == EInButton.e_In_Down
		|| Button == EInButton.e_In_Up_R
		|| Button == EInButton.e_In_Down_R)
		{
			Flag |= CInputData.EFlag.IsRelative;
		}
		else if (Button == EInButton.e_In_Left
		|| Button == EInButton.e_In_Right)
		{
			Flag |= CInputData.EFlag.IsHorizontal;
		}

		if (Button <= EInButton.e_In_Down)
		{
			Flag |= CInputData.EFlag.NavigateMenu;
		}
		if (Button >= EInButton.e_In_Left_MouseHat
		&& Button <= EInButton.e_In_Up_MouseHat)
		{
			Flag |= CInputData.EFlag.OnlyNavigateMenu;
		}

		return Flag;
	}

	//========
	// GetInputDataContext
	//========
	public override int GetInputDataContext(EInButton Button)
	{
		// Splits buttons into two contexts by enum order: those at or after e_In_Up_R, and all
		// earlier ones.
		return CToo.Index(Button >= EInButton.e_In_Up_R);
	}

	//========
	// GetFirstMouseStrikeButton
	//========
	public override int GetFirstMouseStrikeButton()
	{
		return (int)EInButton.e_In_Strike_MouseHat;
	}

	//========
	// ResetTime
	//========
	new internal static void ResetTime()
	{
		// After the base reset, the process and fixed clocks are also zeroed.
		CGameSys.ResetTime();

		CGameSys.m_ProcessTime
			= CGameSys.m_FixedTime
			= 0;
	}

	//========
	// Crashed
	//========
	public override void Crashed()
	{
		base.Crashed();

		// The report itself is not sent here; SendCrashReportSub clears this flag once it has
		// started gathering data.
		m_WaitingToSendCrashReport = true;
	}

	//========
	// SendCrashReport
	//========
	internal static void SendCrashReport(string Email = null, string Body = null)
	{
		// Runs the sending coroutine on the current game instance, since this static method has no
		// component of its own to start it on.
		CGameSys.m_pCurrent.StartCoroutine
			(SendCrashReportSub(Email, Body));
	}

	/// <summary>
	/// Adds one file to the form and returns the new running total, which callers must pass back
	/// into the next call.
	/// </summary>
	internal static int AddFile
		(WWWForm Form,
		int TotalSize,
		string EntryName,
		byte[] Data,
		string FileName = null,
		string MimeType = null)
	{
		// Limits are 38 MiB for the whole form and 36 MiB for a single file.
		const int
		MaxSize = 38 << 20,
		MaxSizePerFile = 36 << 20;

		// An oversized file is replaced by a compressed text note of its size and the entry gets a
		// "_TooBig.txt" suffix; e.g. 30 MiB already sent plus a 10 MiB file gives 40 MiB, over the
		// limit.
		if (Data.Length + TotalSize > MaxSize
		|| Data.Length > MaxSizePerFile)
		{
			Data = Encoding.UTF8.GetBytes
				(string.Format("File '{0}' is too big (Size = {1}KB ; Current Total Size = {2}KB)"
				, FileName ?? EntryName
				, Data.Length / 1024
				, TotalSize / 1024));
			Data = CTooFile.CompressData(Data);
			EntryName += "_TooBig.txt";
		}

		Form.AddBinaryData(EntryName, Data, FileName, MimeType);

		TotalSize += Data.Length;

		return TotalSize;
	}

	/// <summary>
	/// Compresses the file at FileName into memory and uploads it under EntryName, also passing
	/// FileName as the form file name.
	/// </summary>
	internal static int AddFile
		(WWWForm Form,
		int TotalSize,
		string EntryName,
		string FileName = null,
		string MimeType = null)
	{
		return AddFile
			(Form
			, TotalSize
			, EntryName
			, CTooFile.CompressFileToMemory(FileName, true)
			, FileName
			, MimeType);
	}

	internal static IEnumerator SendCrashReportSub(string Email, string Body)
	{
		m_SendingCrashReport = true;

		// Forces a garbage collection before the large allocations made while building the report.
		System.GC.Collect();

		// When no screenshot is ready, one is requested and the coroutine waits frame by frame
		// until it is stored.
		if (CGameSys.m_CrashScreenshot == null)
		{
			CGameSys.m_pCurrent.SaveScreenshotJpg(null, true);
			while (CGameSys.m_CrashScreenshot == null)
			{
				yield return null;
			}
		}
		// Takes the screenshot and clears the shared slot, so a later report captures a fresh one.
		byte[] CrashScreenshot = CGameSys.m_CrashScreenshot;
		CGameSys.m_CrashScreenshot		= null;
		m_WaitingToSendCrashReport	= false;

		DateTime Now = DateTime.Now;
		string ModeStr
			= m_CrashReportMode == CLoop.EReport.e_Report_UserReport
			? "Bug"
			: "Crash";

		// The tag holds the short game name plus year, zero-padded month, day, hour and minute.
		string Tag
			= string.Format("Crash - {0} - {1}-{2:D2}-{3:D2}_{4:D2}.{5:D2} - ",
			CGameSys.m_GameNameShort, Now.Year, Now.Month, Now.Day, Now.Hour, Now.Minute);

		string Url
			= "https://games.example/mail.php";

		// A null email becomes "Trial" in trial mode or the user's email otherwise; an empty one
		// becomes "anonymous".
		if (Email == null)
		{
			Email
				= CGameSys.m_Trial
				? "Trial"
				: CGameSys.m_UserEmail;
		}
		else if (Email.Length == 0)
		{
			Email = "anonymous";
		}

		WWWForm	Form = new WWWForm();

		Form.AddField("subject",
			string.Format("{0}Report: {1} [{2}]",
			ModeStr,
			CGameSys.m_GameNameShort,
			CGameSys.GetBuildPlusSubBuild()));
		Form.AddField("email", Email);

		Form.AddField("tag", Tag);

		if (Body != null)
		{
			Form.AddField("body", Body);
		}

		#region CRASH REPORT
		// Any failure while gathering files is logged and the report is still sent with whatever
		// was added before it.
		try
		{
			int	TotalSize = 0;

			if (CrashScreenshot != null)
			{
				TotalSize = AddFile(Form, TotalSize, "screenshot", CrashScreenshot, "Screenshot.jpg", "image/jpeg");
			}

			string LastSaveName = CGame.GetLastSaveName();
			// Modded tour files are included when a save exists, the crash happened in the tour
			// loop, or the in-world-tour flag is set.
			if (LastSaveName != null || CLoop.m_CrashInLoop == ELoop.e_Loop_Tour || CToo.m_Ini.GetBool("WT_Intern", "InWT"))
			{
				for (int i = 0; i < m_ModdedFileForReport.Length; i++)
				{
					string FileName
						= CGame.m_Tour.TourTypeName(m_ModdedFileForReport[i]);

					string ModdedFile = CTooFile.FindModdedFile(FileName);
					if (ModdedFile != null)
					{
						TotalSize = AddFile
							(Form
							, TotalSize
							, FileName
							, CTooFile.CompressFileToMemory(ModdedFile, true));
					}
				}
			}

			if (LastSaveName != null)
			{
				// The first passes cover the recorded saves; the last three try Tour22.sav to
				// Tour24.sav in the folder of the first save, e.g. the first extra pass gives This
				// = 0 and Tour22.sav.
				for (int i = 0; i < CGame.m_Tour.m_LastSavedGame.Length + 3; i++)
				{
					if (i < CGame.m_Tour.m_LastSavedGame.Length)
					{
						LastSaveName = CGame.m_Tour.m_LastSavedGame[i];
					}
					else
					{
						// Without a first save there is no folder to look in, so the extra
						// candidates are skipped.
						if (CGame.m_Tour.m_LastSavedGame[0] == null)
						{
							break;
						}

						int This = i - CGame.m_Tour.m_LastSavedGame.Length;

						LastSaveName = CTooFile.PutName
							(CGame.m_Tour.m_LastSavedGame[0],
							string.Format("Tour{0}.sav", 22 + This));

						int Same;
						for (Same = 0; Same < CGame.m_Tour.m_LastSavedGame.Length; Same++)
						{
							if(LastSaveName.Equals(CGame.m_Tour.m_LastSavedGame[Same], StringComparison.InvariantCultureIgnoreCase))
							{
								break;
							}
						}

						// A candidate that matches a recorded save, ignoring case, was already
						// sent and is skipped.
						if (Same < CGame.m_Tour.m_LastSavedGame.Length)
						{
							continue;
						}
					}

					// Each existing save is uploaded under its bare name, along with any .ini and
					// .match file sharing that name.
					if (LastSaveName != null && CTooFile.Exist(LastSaveName))
					{
						string Label
							= CTooFile.PutExt
							(CTooFile.GetName(LastSaveName)
							, string.Empty);

						Debug.LogFormat("Label{0} = {1}", i, Label);

						TotalSize = AddFile
							(Form
							, TotalSize
							, Label + ".sav"
							, CTooFile.CompressFileToMemory(LastSaveName, true));

						string IniName = CTooFile.PutExt(LastSaveName, ".ini");
						if (CTooFile.Exist(IniName))
						{
							TotalSize = AddFile
								(Form
								, TotalSize
								, Label + ".ini"
								, CTooFile.CompressFileToMemory(IniName, true));
						}

						string MatchName = CTooFile.PutExt(LastSaveName, ".match");
						if (CTooFile.Exist(MatchName))
						{
							TotalSize = AddFile
								(Form
								, TotalSize
								, Label + ".match"
								, CTooFile.CompressFileToMemory(MatchName, true));
						}
					}
				}
			}

			if (CTooFile.Exist("Tennis.ini"))
			{
				TotalSize = AddFile
					(Form
					, TotalSize
					, "Tennis.ini"
					, CTooFile.CompressFileToMemory("Tennis.ini", true));
			}

			// The profile ini is sent only for a profile not named "Default" whose ini file
			// exists.
			if (!string.Equals
				(CTooFile.GetName(CGameSys.m_Profile), "Default", StringComparison.InvariantCultureIgnoreCase)
				&& CTooFile.Exist(CGameSys.m_Profile + ".ini"))
			{
				TotalSize = AddFile
					(Form
					, TotalSize
					, CTooFile.GetName(CGameSys.m_Profile) + ".ini"
					, CTooFile.CompressFileToMemory(CGameSys.m_Profile + ".ini", true));
			}

			if (CGameSys.m_pDemoFile != null)
			{
				// A demo still being recorded is flushed first so the file on disk holds its
				// latest data.
				CGameSys.m_pDemoFile.Flush();
				TotalSize = AddFile
					(Form
					, TotalSize
					, "LastGame.dmo"
					, CTooFile.CompressFileToMemory(CGameSys.m_DemoName, true));
			}
			else if (!string.IsNullOrEmpty(CGameSys.m_DemoName) && CTooFile.Exist(CGameSys.m_DemoName))
			{
				TotalSize = AddFile
					(Form
					, TotalSize
					, "LastGameDone.dmo"
					, CTooFile.CompressFileToMemory(CGameSys.m_DemoName, true));
			}
		}
		catch (Exception e)
		{
			Debug.LogErrorFormat("Crashed in SendCrash ! ({0})", e);
		}
		#endregion

		Debug.LogFormat("{0} Tour Base(s) Modded"
			, CGame.m_Tour.CountModdedBases());

		LogJoystickState();

		string LogFile = CToo.GetLogFilename();
		string Log = string.Format("Log '{0}' Not Found", LogFile);
		if (LogFile != null && LogFile.Length > 0)
		{
			Debug.LogFormat("LogFile = {0}", LogFile);

			// Opened with read-write sharing so the log can be read while it is still open for
			// writing elsewhere.
			CTooTextFile pLogFile
				= CTooFile.Open(LogFile, true, FileAccess.Read, false, FileShare.ReadWrite) as CTooTextFile;
			if (pLogFile != null)
			{
				// Backslashes are turned into forward slashes; without a readable log the "Not
				// Found" text is sent instead.
				Log = pLogFile.ReadAll().Replace('\\', '/');
				pLogFile.Close();
				pLogFile = null;
			}
		}
		Form.AddField("atcm", Log);

		m_WwwCrash = UnityWebRequest.Post(Url, Form);

		// Waits for the upload, then logs the error or the server's reply and clears the sending
		// flag.
		yield return CInternet.SendRequest(m_WwwCrash);

		if (CInternet.GotError(m_WwwCrash))
		{
			Debug.Log(m_WwwCrash.error);
		}
		else
		{
			Debug.LogFormat("Form upload complete :\n{0}"
				, m_WwwCrash.downloadHandler.text);
		}

		m_SendingCrashReport = false;
	}

	internal static void LogJoystickState()
	{
		// For gamepads 1 to 4, logs every pressed button, found by offsetting the key code by the
		// pad's first button index, and every non-zero axis.
		for (int i = (int)EInput.e_Gamepad_1; i <= (int)EInput.e_Gamepad_4; i++)
		{
			CTooInterface JoyInt = CGameSys.m_pAttachedInput[i];

			Debug.LogFormat("===> Interface #{0} - {1}", i, JoyInt.m_Name);

			bool ButtonFree = true;
			bool AxisFree = true;

			for (int ButtonIndex = 0; ButtonIndex < JoyInt.m_ButtonState.Length; ButtonIndex++)
			{
				bool Button	= CInput.GetKey((KeyCode)(ButtonIndex + JoyInt.m_FirstButtonIndex));
				if (Button)
				{
					Debug.LogFormat("\tButton #{0:D2} = {1}", ButtonIndex, Button);
					ButtonFree = false;
				}
			}
			if (ButtonFree)
			{
				Debug.Log("\tNo Button Pressed");
			}
			for (int AxisIndex = 0; AxisIndex < JoyInt.m_AxisName.Length; AxisIndex++)
			{
				float Axis = CInput.GetJoyAxis(JoyInt.m_AxisName[AxisIndex]);
				if (Axis != 0)
				{
					Debug.LogFormat("\tAxis #{0:D2} = {1}", AxisIndex, Axis);
					AxisFree = false;
				}
			}
			if (AxisFree)
			{
				Debug.Log("\tNo Axis Pressed");
			}
		}
	}

	//========
	// WaitForMainThread
	//========
	internal static bool WaitForMainThread(string Info = null, bool DeepCall = true)
	{
		// Called on the tour thread; returns false at once when the main thread has already ended.
		if (m_MainThreadEnded)
		{
			return false;
		}

		// The info text is logged only when the first buffered menu slot is set.
		if (Info != null && CGameSys.m_BufferedMenu[0] != null)
		{
			Debug.Log(Info);
		}

		CGame.m_Tour.m_InProcess = false;

		m_TourThreadInDeepCall = DeepCall;

		// Wakes the main thread's wait, then blocks this thread until the main thread signals
		// back; the in-process flag is off for that time.
		m_WaitForTourThread.Set();

		m_WaitForMainThread.WaitOne();

		m_TourThreadInDeepCall = false;
		CGame.m_Tour.m_InProcess = true;

		// False here means the main thread ended while this thread was waiting.
		return !m_MainThreadEnded;
	}

	//========
	// ThreadedTourProcess
	//========
	internal void ThreadedTourProcess()
	{
		// The tour thread loop: each pass runs one tour step, logs any exception from it, then
		// yields to the main thread.
		CGame.m_Tour.m_InProcess = true;

		while (true)
		{
			CLoop.Enter(ELoop.e_Thread_Tour);
			try
			{
				CGame.m_ProcessTour = CGame.m_Tour.Process();

				CLoop.Exit(ELoop.e_Thread_Tour);
			}
			catch (Exception e)
			{
				CLoop.Log("Crashing in Tour",
					e,
					CMenuItem.GetCurrentInfo()
					+ CGame.m_Tour.GetInfo());

				CLoop.Check(ELoop.e_Thread_Tour, e);
			}
			if (!WaitForMainThread(null, false))
			{
				// Once the main thread has ended, the ended flag is set and the tour handle
				// signalled one last time, so a main-thread waiter is released.
				m_TourThreadEnded = true;
				m_WaitForTourThread.Set();
				return;
			}
		}
	}

	//========
	// GoBackToHostMenu
	//========
	internal	void GoBackToHostMenu()
	{
		// Only acts while a match is running; the match is stopped with "SaveMatch" when m_Match
		// is non-zero.
		if (m_Court.m_GameState != EGameState.e_GS_MatchEnded)
		{
			//Leave match
			Stop(m_Court.m_Match != 0 ? "SaveMatch" : null);

			CMenuManagerSys.MenuRestore();

			CGameSys.m_Menu = EMenuState.e_InMenu;

			CNetwork.LoadPlayers(true);
		}
	}

	//========
	// ForceActive
	//========
	internal bool ForceActive()
	{
		// Stays active while an unpaused game runs, while networking is connecting or further
		// along, or while a demo is being skipped through.
		return	(!m_Court.m_AutoPause && m_RunGame)
			|| CNetworkSys.m_Status >= CNetworkSys.EStatus.e_Connecting
			|| m_SkippingTo != ESkippingDemoPlay.e_SDP_None;
	}

	//========
	// OnApplicationFocus
	//========
	public override void OnApplicationFocus(bool Focus)
	{
		base.OnApplicationFocus(Focus, ForceActive());
	}

	//========
	// LateFixedUpdateIsAfterUpdate
	//========
	internal bool LateFixedUpdateIsAfterUpdate()
	{
		// True only when no game is running and the menu is shown.
		return !m_RunGame
			&& CGameSys.m_Menu == EMenuState.e_InMenu;
	}
}
