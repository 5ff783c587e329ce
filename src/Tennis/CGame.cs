/*
 * Sets up the tennis game on top of CGameSys: StaticInit fills in game-specific settings,
 * registers the achievement and stat tables with CAchievements, counts the base and custom courts
 * on disk, then creates the world tour (CWorldTour) and loads the current save through
 * InitWorldTour. A "SaveCorrupted" ini flag is raised around that load, so a crash while loading
 * sends the next run into a new game. Crashed, GetCrashContext and OnApplicationQuit all go
 * through the static m_Tour, and quitting saves "WT_Current.Sav" only when no crash was recorded
 * during a tour.
 */
using UnityEngine;
using System;

class CGame : CGameSys
{
    internal static string[] g_KeyForbidList = new string[] {};
    /// <summary>
    /// Copied into m_MaxDayTrial the first time StaticInit creates the menu manager.
    /// </summary>
    internal const int	es_MaxDayTrial = -1;

    /// <summary>
    /// e_NbMusic equals the six entries of g_MusicMask and the m_NbMusic value set in StaticInit.
    /// </summary>
    internal enum EMyMusic
    {
        e_Music_EndGame = 5,
        e_NbMusic = 6,
    } 

    /// <summary>
    /// The 7 here is only a starting value: StaticInit overwrites it with "Game/NbBaseCourt" from
    /// the ini, which defaults to 9.
    /// </summary>
    internal static int 				m_NbGround = 7;
    /// <summary>
    /// Written to the ini as "Intern/Te" on every StaticInit.
    /// </summary>
    internal static bool 				m_TE = false;
    internal static bool 				m_DontRenderNextFrame = false;
    internal static string[]			g_MusicMask = new string[] {"Game", "Win", "Lost", "Menu", "Menu_Ingame", "MatchEnd"};
    internal const string				GAME_VERSION = "0.0";
    internal const int					GAME_BUILD = 1;
    internal const int					GAME_SUBBUILD = 1;
    /// <summary>
    /// Passed to CAchievements.Init together with the three tables below.
    /// </summary>
    internal const int					es_SteamStatsVersion = 2;

    internal static string[] m_AchievementID = new string[]
    {
        // READ ONLY !! These Achievements/Stats are on the Steam Store! Changing them will break the game (Crash)
         "NbAce_1"                                          // 0
        ,"NbAce_10"                                         // 1
        ,"NbAce_100"                                        // 2
        ,"NbAce_1000"                                       // 3
        ,"NbSeason_1"                                       // 4
        ,"NbSeason_2"                                       // 5
        ,"NbSeason_5"                                       // 6
        ,"NbSeason_10"                                      // 7
        ,"NbSeason_16"                                      // 8
        ,"NbMatchWT_1"                                      // 9
        
        ,"NbMatchWT_10"                                     // 10
        ,"NbMatchWT_100"                                    // 11
        ,"NbMatchWT_1000"                                   // 12
        ,"NbReturnWinner_1"                                 // 13
        ,"NbReturnWinner_10"                                // 14
        ,"NbReturnWinner_100"                               // 15
        ,"RunDistance_1"                                    // 16
        ,"RunDistance_10"                                   // 17
        ,"RunDistance_100"                                  // 18
        ,"ShoulderHeightAccWinnerFH_1"                      // 19
        
        ,"ShoulderHeightAccWinnerFH_10"                     // 20
        ,"ShoulderHeightAccWinnerFH_100"                    // 21
        ,"Rank1_0"                                          // 22
        ,"Rank1_1"                                          // 23
        ,"Rank1_2"                                          // 24
        ,"Rank1_3"                                          // 25
        ,"Rank1_4"                                          // 26
        ,"Rank10"                                           // 27
        ,"Rank20"                                           // 28
        ,"Rank50"                                           // 29
        
        ,"Rank100"                                          // 30
        ,"Rank200"                                          // 31
        ,"Rank500"                                          // 32
        ,"GrandSlamNonYear"                                 // 33
        ,"GrandSlam"                                        // 34
        ,"GrandSlamCareer"                                  // 35
        ,"SaveBreakPointWithAce"                            // 36
        ,"Save3BreakPointInSameGameWithAce"                 // 37
        ,"Win6_0"                                           // 38
        ,"Lose6_0"                                          // 39

        ,"BeatNumber1"										// 40
        ,"WinTieBreak"                                      // 41
        ,"VolleyDropShotWinner"                             // 42
        ,"WinMatchAfterSavingMatchPoint"                    // 43
        ,"LongRally"                                        // 44
        ,"Modding"                                          // 45
        ,"TheCoach"                                         // 46
        ,"Tactician"                                        // 47
        ,"ATeam"                                            // 48
        ,"FullyStaffed"                                     // 49
        
        ,"WithTennisCourtView"                              // 50
        ,"DanceWithTheStar"                                 // 51
        ,"AnOfferHeCantRefuse"                              // 52
        // read only !! add a new achievements after
    };

    /// <summary>
    /// Parallel to m_AchievementStatType index by index. For example, entry 13, "RunDistance",
    /// pairs with the only e_ST_Float in that table; all other stats are ints.
    /// </summary>
    internal static string[] m_StatID = new string[]
    {
        // READ ONLY !! These Achievements/Stats are on the Steam Store! Changing them will break the game (Crash)
         "StatsVersion"                         // 0
        ,"LastRunTime"                          // 1
        ,"Difficulty"                           // 2
        ,"Difficulty3D"                         // 3
        ,"PlayTimeWin"                          // 4
        ,"PlayTimeMac"                          // 5
        ,"PlayTimeLinux"                        // 6
        ,"NbAce"                                // 7
        ,"NbSeason"                             // 8
        ,"NbMatchWT"                            // 9
        
        ,"GrandSlamFlag"                        // 10
        ,"CareerScore"                          // 11
        ,"NbReturnWinner"                       // 12
        ,"RunDistance"                          // 13
        ,"ShoulderHeightAccWinnerFH"            // 14
        ,"NbOnlineSingles"                      // 15
        ,"NbOnlineDoublesVs"                    // 16
        ,"NbOnlineDoublesCoop"                  // 17
        ,"NbRealtTimeWorldTourMatchCoached"     // 18
        ,"NbRealtTimeWorldTourMatchPlayed"      // 19

        // read only !! add a new achievements after
    };
 
    /// <summary>
    /// An instance field, not static, sized 20 to match m_StatID. C# refuses to compile if the
    /// initializer count differs from the declared length, so adding a stat means changing both.
    /// </summary>
    internal CAchievements.EStatTypes[] m_AchievementStatType = new CAchievements.EStatTypes[20] 
    { 
        // READ ONLY !! These Achievements/Stats are on the Steam Store! Changing them will break the game (Crash)
         CAchievements.EStatTypes.e_ST_Int
        ,CAchievements.EStatTypes.e_ST_Int
        ,CAchievements.EStatTypes.e_ST_Int
        ,CAchievements.EStatTypes.e_ST_Int
        ,CAchievements.EStatTypes.e_ST_Int
        ,CAchievements.EStatTypes.e_ST_Int
        ,CAchievements.EStatTypes.e_ST_Int
        ,CAchievements.EStatTypes.e_ST_Int
        ,CAchievements.EStatTypes.e_ST_Int
        ,CAchievements.EStatTypes.e_ST_Int
        
        ,CAchievements.EStatTypes.e_ST_Int
        ,CAchievements.EStatTypes.e_ST_Int
        ,CAchievements.EStatTypes.e_ST_Int
        ,CAchievements.EStatTypes.e_ST_Float
        ,CAchievements.EStatTypes.e_ST_Int
        ,CAchievements.EStatTypes.e_ST_Int
        ,CAchievements.EStatTypes.e_ST_Int
        ,CAchievements.EStatTypes.e_ST_Int
        ,CAchievements.EStatTypes.e_ST_Int
        ,CAchievements.EStatTypes.e_ST_Int

        // read only !! add a new achievements after
   };

    internal CGame()
    {
    }

    /// <summary>
    /// When true, StaticInit builds the menus even when m_StartGame is not e_Off.
    /// </summary>
    public bool					m_LoadMenuWhenStartGame;
    /// <summary>
    /// Holds the result of an "as" cast of m_pMenuManager, so it is null if that manager is of
    /// another type. Dispose clears it.
    /// </summary>
    internal static CMenuManager m_pMenuManagerTem;
    /// <summary>
    /// Created in StaticInit. GetCrashContext and OnApplicationQuit dereference it without a null
    /// check.
    /// </summary>
    internal static CWorldTour	m_Tour;
    internal static CGameSys.CIniEntry m_pFlagCountry;
    internal static bool 		m_ProcessTour;
    /// <summary>
    /// Only ever OR-ed to true in Crashed, so once set it blocks the quit-time save for the rest of
    /// the run.
    /// </summary>
    internal static bool 		m_CrashedInTour = false;
    internal static CCoachCenter m_CoachCenterScene;
    private static CAchievements.fResetAchievements m_pResetAchievements;

	/// <summary>
	/// Ignores Info and always reports that a mouse is needed.
	/// </summary>
	public override bool	NeedMouseToPlay(int Info = 0)
	{
		return true;
	}

	/// <summary>
	/// FirstStaticInit gets the ini file name before StaticInit runs. Because a non-null game name
	/// is passed, StaticInit skips its stopwatch timing block.
	/// </summary>
	private void Start()
    {
		Debug.Log("Start - CGame");
        FirstStaticInit("Tennis.ini");
        StaticInit("Tennis Elbow Manager");
    }


	/// <summary>
	/// Restores the menu configuration and drops the cast manager reference before the base class
	/// disposes.
	/// </summary>
	internal void Dispose()
	{
		CMenuManagerSys.RestoreCfg();
		m_pMenuManagerTem = null;
		base.Dispose();
    }


	public override void ScreenReset()
    {
        base.ScreenReset();
        // After the base reset, -1 is stored in CMenuManagerTe.m_PrevCharSheetNum.
        CMenuManagerTe.m_PrevCharSheetNum = -1;
    }


    /// <summary>
    /// Returns the tour's first last-saved path only when one of three holds: the ini is absent,
    /// "WT_Intern/InWT" is set, or the game is in the e_InitGame phase. The tour, the entry and the
    /// file on disk must also all exist. In every other case it returns null.
    /// </summary>
    internal static string		GetLastSaveName()
    {
        return CToo.m_Ini == null || CToo.m_Ini.GetBool("WT_Intern", "InWT") || m_Initializing == EInitializing.e_InitGame ?
			m_Tour != null && m_Tour.m_LastSavedGame[0] != null && CTooFile.Exist(m_Tour.m_LastSavedGame[0]) ? m_Tour.m_LastSavedGame[0] : null : null;
		}


	public override void	Crashed()
	{
		// A crash counts as a tour crash only if GetLastSaveName finds a save file at that moment.
		m_CrashedInTour |= GetLastSaveName() != null;
        base.Crashed();
	}


	public override string	GetCrashContext()
	{
		return m_Tour.GetInfo();
	}


	/// <summary>
	/// e_Off is -1, so e_Warmup and e_Match take 0 and 1.
	/// </summary>
	public enum	EStartGame
	{
		 e_Off = -1
		,e_Warmup
		,e_Match
    };
	public EStartGame		m_StartGame = EStartGame.e_Off;
	public bool 			m_LoadTour = true;


	internal void	OnApplicationQuit()
	{
		// Saves only if all of these hold: no new game is being created, saving is not turned off,
		// the tour allows it, the game is not in dev mode unless the exit came from a menu action,
		// and no tour crash was recorded.
		if (!CToo.m_Ini.GetBool("WT_Intern", "CreatingNewGame") 
			&& !CToo.m_Ini.GetBool("WT_Intern", "NoSave")
			&& m_Tour.m_CanSave 
			&& (m_pDevMode.GetBool() == false || CMenuManagerSys.m_ExitedFromAction == true)
			&& m_CrashedInTour == false)
        {
			m_Tour.Save("WT_Current.Sav", CWorldTour.ESaveMatch.e_No);
        }

		// Runs whether or not a save happened.
		m_Tour.Uninit();
        base.OnApplicationQuit();
    }


	internal bool	StaticInit(string GameName)
	{
        // A null name starts the stopwatch here, and the matching block near the end stops it and
        // logs the total.
        if (GameName == null)
            CToo.m_StopWatch.Start(true);

        m_LoadTour = true;
		m_StartGame = EStartGame.e_Off;
        // The fixed game settings are filled in only when no menu manager exists yet, so a
        // repeated call keeps the first values.
        if (m_pMenuManager == null)
		{
			m_pMenuManager = new CMenuManager();
            m_MaxDayTrial = es_MaxDayTrial;
			m_MaxPlayers = 4;
			m_NbMusic = 6;
			m_pMusicMask = g_MusicMask;
			m_TrialCheckFile = "Menu/Scripts/MenuBase.Def";
			m_TrialCheckCode = "ABCD";
			m_GameNameNoVersion = "Tennis Elbow Manager 2";
			m_GameNameShort = "TEM2";
            m_GameVersion = GAME_VERSION;
            m_GameBuild = GAME_BUILD;
            m_GameSubBuild = GAME_SUBBUILD;
            m_pKeyForbidList = g_KeyForbidList;
		}
        CMenuManagerSys.m_WideScreenDefault = true;
        m_pMenuManagerTem =	m_pMenuManager as CMenuManager;
        m_AlternateTextEntry = "WT_Static";
        m_AlternateTextSection = "WTA";
		// If base initialization fails, this returns before achievements, courts or the tour are
		// set up, and m_Active is not set.
		if (!base.StaticInit(GameName))
			return false;

        CAchievements.Init(es_SteamStatsVersion, m_AchievementID, m_StatID, m_AchievementStatType, ResetAchievementStatic);

		Debug.Log(string.Format("\n===> {0} Init <=== (Version: {1}; Build: {2})\n", GameName, m_GameVersion, GetBuildPlusSubBuild()));

        // Courts are counted by probing files. With NbBaseCourt 9, Court10 present, Court11
        // missing, CustomCourt01 and 02 present and 03 missing, AutoNbBaseCourt becomes 10 and
        // AutoNbCourt 12. m_NbGround itself stays at 9.
        m_NbGround = CToo.m_Ini.GetInt("Game", "NbBaseCourt", 9);
        int NbGround = m_NbGround;
        int N = NbGround + 1;
        bool Custom = false;
        while (true)
        {
            string FileName = string.Format("Courts/{0}Court{1:D2}/Court.Ini", Custom ? "Custom" : string.Empty, N);
            if (CTooFile.FindModdedFile(FileName) != null)
            {
                N++;
                NbGround++;
            }
            else
            {
                // The second missing file, the one in the custom series, ends the scan.
                if (Custom)
                    break;

                CToo.m_Ini.SetValue("Intern", "AutoNbBaseCourt", NbGround);
                N = 1;
                Custom = true;
                // In trial mode the loop stops after the base scan, so custom courts are never
                // counted.
                if (m_Trial)
                    break;
            }
        }
        CToo.m_Ini.SetValue("Intern", "AutoNbCourt", NbGround);

        CToo.m_Ini.SetValue("Intern", "Te", m_TE);
        // The second argument is true only when the game is not starting straight into a warmup or
        // match.
        if (m_StartGame == EStartGame.e_Off || m_LoadMenuWhenStartGame)
            InitMenu(0, m_StartGame == EStartGame.e_Off);

        m_pFlagCountry = TrackEntry("Intern", "Country", 0f);

        CPlayerBnk.m_pNoNormalization = TrackEntry("WT_Intern", "NoNormalization", 0f);
        // The live "WT_Intern" entry is seeded from the "WT_Static" value, which defaults to 0.
        CPlayerBnk.m_pNoNormalization.SetValue(CToo.m_Ini.GetFloat("WT_Static", "NoNormalization", 0f));

        string		MyMenuName = null;
        // "InWT" stays true only while the tour is built and loaded, which lets GetLastSaveName
        // report a save during this phase.
        CToo.m_Ini.SetValue("WT_Intern", "InWT", true);
        m_Tour = new CWorldTour();
        if (m_ForcedTrial)
            m_Tour.UnLock(true);
        m_Tour.LoadCountryNameAndStuff();
        // The saved tour is loaded only when there is no direct start, trial mode allows a tour
        // (either CGlobal.m_TrialTour or not a trial), and m_LoadTour is set. Otherwise only the
        // ini entries are set up.
        if (m_StartGame == EStartGame.e_Off && (CGlobal.m_TrialTour || m_Trial == false) && m_LoadTour)
        {
			string	TargetMenuName = InitWorldTour();
			if (TargetMenuName != null)
				MyMenuName = TargetMenuName;
        }
        else
            m_Tour.InitIniEntry();
        CToo.m_Ini.SetValue("WT_Intern", "InWT", false);
        // A menu requested by InitWorldTour, such as "WT_Locked" or "WT_LoadCrashed", is pushed on
        // top, but only if a menu with that name exists.
        if (MyMenuName != null)
        {
            CMenu MyMenu = CMenuManagerSys.GetMenu(MyMenuName);
            if (MyMenu != null)
                CMenuManagerSys.SetTopMenu(MyMenu, CMenuManagerSys.ESetTopMenuFlag.e_Empty | CMenuManagerSys.ESetTopMenuFlag.e_Push | CMenuManagerSys.ESetTopMenuFlag.e_MoveMouse);
        }

		if (GameName == null)
		{
            CToo.m_StopWatch.Stop();
			Debug.Log(string.Format("\t===> Total Init Time = {0:g} s\n", CToo.m_StopWatch.GetElapsedMs() * 0.001f));
			PlaySound((ESound)0);
		}
		
        m_Active = true;
        return true;
    }


	/// <summary>
	/// Returns the name of a menu to show after loading, or null when no special menu is needed.
	/// </summary>
	internal string InitWorldTour()
    {
        // StartIfNeeded reports whether this call started the stopwatch, and only then does this
        // method stop it at the end.
        bool StopWatch = CToo.m_StopWatch.StartIfNeeded();
        double Time = CToo.m_StopWatch.GetElapsedMs();

        string TargetMenuName = null;
        m_Tour.InitBank();

		// Check if the last load of the save didn't crashed...
        if (CToo.m_Ini.GetBool("Game", "SaveCorrupted") == false)
        {
            // The flag is set and the ini saved before the load. If the load kills the process,
            // the next run finds the flag true and takes the new-game branch.
            CToo.m_Ini.SetValue("Game", "SaveCorrupted", true);

			CToo.m_Ini.Save();

			m_Tour.Load("WT_Current.Sav", true);	// true = Silent, don't check the last chosen menu because it would reload the last one that crashed !

            // Cleared only after Load returns, so a load that completes never leaves the flag set.
            CToo.m_Ini.SetValue("Game", "SaveCorrupted", false);
            CToo.m_Ini.Save();

            // A locked tour is unlocked right away, and the caller is told to show "WT_Locked".
            if (m_Tour.m_Locked == true)
			{
				m_Tour.UnLock(true);
				TargetMenuName = "WT_Locked";
			}
        }
        else
        {
            Debug.Log("Info: last attempt to load the current saved game crashed ! Starting a new game instead\n");
            if (m_Trial)
                CToo.m_Ini.SetValue("WT_Static", "WTA", CToo.GetRand(2));
            m_Tour.StartNew(CWorldTour.ENgMode.e_NG_Auto);

            // Once 2 has been stored, later passes through this branch skip the "WT_LoadCrashed"
            // menu.
            if (CToo.m_Ini.GetInt("Game", "SaveCorrupted", 0) != 2)
            {
                TargetMenuName = "WT_LoadCrashed";
				CToo.m_Ini.SetValue("Game", "SaveCorrupted", 2);
            }
        }

        Debug.Log(string.Format("Time to init World Tour : {0:f1}ms", CToo.m_StopWatch.GetElapsedMs() - Time));

        if (StopWatch)
            CToo.m_StopWatch.Stop();

        return TargetMenuName;
    }
}
