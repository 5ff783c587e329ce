/*
 * Holds the state the whole game shares in statics and runs its start. FirstStaticInit opens the
 * player's profile settings, or copies the defaults on a first run, adds missing keys, loads the
 * language and fonts, and sets m_Initializing to e_InitGame. StaticInit then sets the fixed
 * timestep from ProcessFps and builds the input devices, and InitMenu loads the menu scripts. Each
 * frame, Update counts fps, polls every attached device and the menus, and turns the pause flag
 * into Time.timeScale; OnGUI draws the menus on repaint. CIniEntry gives live typed access to one
 * key of whichever CToo.m_Ini is current, and every setting's number-text conversion goes through
 * ParseValue and FormatValue. The virtual hooks hold minimal base behaviour that derived game
 * classes can replace.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

// The framework's game object: the MonoBehaviour that the scene carries (CGame and CGameTe derive from it).
// It holds the state the whole game shares (timing, trial, input devices, folders, menus) and the start:
// FirstStaticInit loads the settings, OnGUI steps m_Initializing, StaticInit, InitMenu and InitInterface follow.
internal class CGameSys : MonoBehaviour
{
    //-------------------------------------------------------------------
    // Start-up steps: FirstStaticInit sets e_InitGame, each repaint steps once, StaticInit runs at e_InitNext.
    // The steps from e_InitSimulate on wait for something else (an asynchronous init, a scene loading).
    internal enum EInitializing
    {
        /// <summary>
        /// Also the not-running state, since e_NotRunning aliases it, and the state OnSceneLoaded
        /// sets once a menu scene has finished loading.
        /// </summary>
        e_None,
        e_InitGame,
        e_InitNext,
        e_InitSimulate,
        e_InitMenu,                     // a scene loads (LoadScene): its loading screen is up
        e_WaitingSceneBeforeGame,       // StartGame waits for its stadium scene
        e_ChangeScene,                  // the scene has loaded: Update resumes StartGame
        /// <summary>
        /// These are aliases, not extra states, so they compare equal to their targets; a switch
        /// can't carry case labels for both an alias and its target.
        /// </summary>
        e_NotRunning = e_None,
        /// <summary>
        /// OnSceneLoaded moves this state back to e_None.
        /// </summary>
        LoadScene = e_InitMenu,
    }

    internal enum EObjectType
    {
        e_Whatever,
        /// <summary>
        /// GetPrefab looks this type up under the Stadium2d/ resources folder; e_Whatever uses the
        /// name as given.
        /// </summary>
        e_Stadium2d,
    }

    // Physical commands: the input buttons in the order of the binding strings (m_pKeyIniString).
    internal enum EPhysCommand
    {
        /// <summary>
        /// GetInputDataFlag compares the cast button number with e_Down, so only buttons 0 and 1
        /// (up and down) get the NavigateMenu flag.
        /// </summary>
        e_Up,
        e_Down,
        e_Left,
        e_Right,
        e_Action,
        e_Back,
        /// <summary>
        /// Values 6 and 7 have no name here; e_Pause is fixed at 8 instead of following e_Back.
        /// </summary>
        e_Pause = 8,                    // "MenuOpen"
    }

    //-------------------------------------------------------------------
    // A live binding of an ini key: reads and writes go to the entry of the current CToo.m_Ini. A section named
    // with %Section/Key% (InGame_p%Intern/CoachedPlayer%) follows that entry's value.
    internal class CIniEntry
    {
        internal string m_pSectionName;
        internal string m_pEntryName;
        /// <summary>
        /// Written into the ini only when the bound key is missing, so a stored value always wins
        /// over it.
        /// </summary>
        private string m_Default;
        /// <summary>
        /// The ini and expanded section this binding was last resolved against; a change to either
        /// makes m_pEntry look the key up again.
        /// </summary>
        private CTooIni m_pIni;
        /// <summary>
        /// Cached entry; it stays null until m_pEntry is first read.
        /// </summary>
        private CTooIni.CEntry m_pBound;
        private string m_pBoundSection;

        internal CIniEntry(string Section, string Entry, string Default)
        {
            m_pSectionName = Section;
            m_pEntryName = Entry;
            m_Default = Default;
        }

        internal CTooIni.CEntry m_pEntry
        {
            get
            {
                // The section name is expanded again on every read, and the result is compared
                // with the cached one, so a changed expansion rebinds the entry.
                string Section = CInterpreter.Expand(m_pSectionName);
                // Rebinds when nothing is cached yet, when CToo.m_Ini has been replaced by another
                // object, or when the expanded section differs.
                if (m_pBound == null || m_pIni != CToo.m_Ini || Section != m_pBoundSection)
                {
                    m_pIni = CToo.m_Ini;
                    m_pBoundSection = Section;
                    CTooIni.CSection pSection = m_pIni.FindSection(Section, true);
                    m_pBound = pSection.FindEntry(m_pEntryName);
                    // A missing key is created with m_Default and then fetched again, so the
                    // binding points at the entry that now lives in the ini.
                    if (m_pBound == null)
                    {
                        pSection.SetValue(m_pEntryName, m_Default);
                        m_pBound = pSection.FindEntry(m_pEntryName);
                    }
                }
                return m_pBound;
            }
        }

        /// <summary>
        /// A null stored value reads as an empty string; the numeric getters go through ParseValue,
        /// where null and empty both give 0.
        /// </summary>
        internal string GetString()     { return m_pEntry.m_Value ?? string.Empty; }
        internal double GetValue()      { return ParseValue(m_pEntry.m_Value); }
        internal float GetFloat()       { return (float)GetValue(); }
        /// <summary>
        /// The cast truncates towards zero: a stored 2.9 gives 2, and -2.9 gives -2.
        /// </summary>
        internal int GetInt()           { return (int)GetValue(); }
        /// <summary>
        /// Any non-zero number is true, so 0.5 and -1 read as true; text that is not a number reads
        /// as false unless it is the word true.
        /// </summary>
        internal bool GetBool()         { return GetValue() != 0; }

        /// <summary>
        /// Numbers are stored through FormatValue, so 3.0 is written as 3; booleans are stored as 1
        /// or 0, which GetBool reads back.
        /// </summary>
        internal void SetValue(double Value)    { m_pEntry.SetValue(FormatValue(Value)); }
        internal void SetValue(bool Value)      { m_pEntry.SetValue(Value ? "1" : "0"); }
        internal void SetValue(string Value)    { m_pEntry.SetValue(Value); }
    }

    // An ini migration: from SubBuild on, Section/Entry takes Value (see UpdateIni).
    internal class SIniUpdate
    {
        /// <summary>
        /// Compared with the sub-build recorded under Intern; the migration runs only when this
        /// value is greater.
        /// </summary>
        internal int SubBuild;
        internal string Section;
        internal string Entry;
        /// <summary>
        /// When null, the value comes from the game's defaults instead of a fixed text.
        /// </summary>
        internal string Value;
    }

    // Frames per second, measured over half a second.
    internal class CFps
    {
        private float m_Fps, m_Time;
        private int m_Frames;
        private bool m_Updated;

        internal void Count(float DeltaTime)
        {
            // Frames and time accumulate until half a second has passed. The rate is then frames
            // over that time, for example 30 frames in 0.51 s gives about 58.8, and both counters
            // restart.
            m_Frames++;
            m_Time += DeltaTime;
            // True only for the frame that closes a window, so a display can refresh once per half
            // second.
            m_Updated = m_Time >= 0.5f;
            if (m_Updated)
            {
                m_Fps = m_Frames / m_Time;
                m_Frames = 0;
                m_Time = 0;
            }
        }

        internal bool Updated()  { return m_Updated; }
        /// <summary>
        /// Reads 0 until the first half second has been counted.
        /// </summary>
        internal float Get()     { return m_Fps; }
    }

    //-------------------------------------------------------------------
    internal const string es_ProfileName = "Default";
    internal const int es_NbAttachedInput = 7;     // mouse, 2 keyboards, 4 gamepads
    /// <summary>
    /// Size of m_BufferedMenu.
    /// </summary>
    internal const int es_NbBufferedMenu = 8;

    /// <summary>
    /// Set by the first object to call FirstStaticInit; Dispose clears it only when it is that same
    /// object.
    /// </summary>
    internal static CGameSys m_pCurrent;
    internal static CMenuManagerSys m_pMenuManager;
    internal static EInitializing m_Initializing = EInitializing.e_None;
    internal static EMenuState m_Menu = EMenuState.e_MS_NotLoaded;

    // game
    internal static string m_GameNameNoVersion, m_GameNameShort, m_GameUnityName, m_GameVersion;
    internal static int m_GameBuild;
    internal static uint m_GameSubBuild;
    /// <summary>
    /// Size of m_pInput, which InitInterface fills with one device per player.
    /// </summary>
    internal static int m_MaxPlayers = 4;
    internal static int m_NbPlayer;
    internal static int m_NbMusic;
    internal static string[] m_pMusicMask;
    internal static string m_AlternateTextEntry, m_AlternateTextSection;
    /// <summary>
    /// m_Active follows focus unless running in the background is allowed (see OnApplicationFocus);
    /// m_Pause drives Time.timeScale in Update.
    /// </summary>
    internal static bool m_Active, m_Pause, m_Quitted, m_HasFocus = true, m_OnAnotherThread, m_PausedFromSteamOverlay;
    internal static bool m_1stTimeRun, m_Modded, m_Steam, m_LoadingScreen43;
    internal static int m_SteamAppIdNum;
    /// <summary>
    /// StaticInit seeds it from the system tick count, so the sequences differ between runs.
    /// </summary>
    internal static CRandom m_Random = new CRandom();
    internal static CIniEntry m_pDevMode;
    internal static int m_DevModeTest;
    internal static bool m_DebugFirstPersonService;
    internal static int m_DifficultyLevel, m_Difficulty3dLevel, m_MeshLod;
    internal static CMenu[] m_BufferedMenu = new CMenu[es_NbBufferedMenu];

    // trial and registration
    internal static bool m_Trial = true, m_ForcedTrial;
    /// <summary>
    /// m_DayLeft is int.MaxValue when there is no day limit; an m_MaxDayTrial of -1 turns the limit
    /// off.
    /// </summary>
    internal static int m_DayLeft, m_MaxDayTrial = -1;
    internal static string m_TrialCheckFile, m_TrialCheckCode, m_TrialRegKey, m_pTrialAccount;
    /// <summary>
    /// Empty by default, so no key or e-mail is forbidden until the game fills the list.
    /// </summary>
    internal static string[] m_pKeyForbidList = new string[0];
    internal static string m_UserCode = string.Empty, m_UserEmail = string.Empty;

    // folders
    internal static string m_DataFolder;           // writable: Profiles/ lives here
    internal static string m_Profile;              // Profiles/<name>, without the last '/'

    // timing
    internal static float m_ProcessFps, m_SecondByFrame, m_TimeByFrame;
    internal static float m_ProcessTime, m_FixedTime, m_LastFixedTime, m_TimeScale = 1;
    /// <summary>
    /// ResetTime replaces it with a fresh counter.
    /// </summary>
    internal static CFps m_Fps = new CFps();

    // input
    internal static CTooInterface[] m_pAttachedInput = new CTooInterface[0];
    /// <summary>
    /// Holds one entry per player; several players may share the same device object.
    /// </summary>
    internal static CTooInterface[] m_pInput = new CTooInterface[0];
    internal static string[] m_pJoyIniString, m_pKeyIniString;
    internal static int m_NbInputButtons;
    /// <summary>
    /// When false, StaticInit leaves the devices unbuilt.
    /// </summary>
    internal static bool m_CanInitInterface = true;
    internal static float m_MouseSens = 1;

    // demo
    internal static EDemoMode m_DemoMode;
    internal static string m_DemoName;
    internal static CTooFile m_pDemoFile;
    internal static EDemoStreaming m_DemoStreaming;

    // sound and screen
    internal static bool m_SoundFx = true;
    internal static CTooIni.CSection m_pFxSection;
    internal static ESound m_BufferedSound;
    internal static bool m_BufferSoundAllowDuplicate;
    internal static bool m_DoScreenShot, m_ScreenShotForCrashLog;
    internal static string m_ScreenShotFileName;
    internal static byte[] m_CrashScreenshot;
    internal static CGui.CFont m_DefaultFont = new CGui.CFont(), m_DefaultFontParam = new CGui.CFont();
    internal static CMenuObject3d m_VisibilityCameraMenu3D;

    /// <summary>
    /// Shortcut to the settings currently held in CToo.m_Ini.
    /// </summary>
    internal static CTooIni m_Ini { get { return CToo.m_Ini; } }

    public Camera m_CameraMenu3D;
    internal string m_Name;
    internal int m_LogGameplay;
    internal IDisposable m_KeyboardHook;

    //-------------------------------------------------------------------
    internal static double ParseValue(string Value)
    {
        double d;
        // null and empty both read as 0.
        if (string.IsNullOrEmpty(Value)) return 0;
        // Parsed with the invariant culture, so a decimal point reads the same on every system
        // locale: "1.5" is 1.5 even where the comma is the decimal separator.
        if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
        // Any other text gives 0, except true in any letter case, which gives 1.
        return string.Equals(Value, "true", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
    }

    internal static string FormatValue(double Value)
    {
        // Whole numbers whose size is below 1e15 are written without a decimal part (3.0 gives 3);
        // the bound keeps the long cast well inside its range.
        if (Value == Math.Floor(Value) && Math.Abs(Value) < 1e15)
            return ((long)Value).ToString(CultureInfo.InvariantCulture);
        // Other values, infinities and NaN included, are narrowed to float first, so digits beyond
        // float precision are not kept in the ini.
        return ((float)Value).ToString(CultureInfo.InvariantCulture);
    }

    // ====================================================================== Start
    internal void FirstStaticInit(string pIniDft)
    {
        // Only the first caller becomes the current game object; a later caller leaves the earlier
        // one in place.
        if (m_pCurrent == null) m_pCurrent = this;
        m_Name = name;
        DontDestroyOnLoad(gameObject);      // the game's object lives on through the stadium scenes

        m_DataFolder = GetDataFolder();
        // The profile path has no trailing slash. CreateDir therefore gets one added, and the user
        // ini is the folder name plus .ini beside the folder, as in <data>/Profiles/Default.ini.
        m_Profile = m_DataFolder + "Profiles/" + es_ProfileName;
        CTooFile.CreateDir(m_Profile + "/");

        // the game's defaults stay in the data folder; the player's settings live in the profile
        CTooIni pDefaultIni = new CTooIni(pIniDft);
        string UserIni = m_Profile + ".ini";
        // A missing user ini marks the first run. The defaults are then loaded as the player's
        // settings, and m_FileName is pointed at the profile's file afterwards.
        m_1stTimeRun = !File.Exists(UserIni);
        CToo.m_Ini = m_1stTimeRun ? new CTooIni(pIniDft) : new CTooIni(UserIni);
        CToo.m_Ini.m_FileName = UserIni;

        if (m_1stTimeRun) FirstTimeInit();
        // UpdateIni comes first in the test, so it runs on every start, even on a first run where
        // the save happens anyway.
        if (UpdateIni(pDefaultIni) || m_1stTimeRun) CToo.m_Ini.Save();

        m_pFxSection = CToo.m_Ini.FindSection("SoundFx", true);
        m_pDevMode = TrackEntry("Game", "DevMode");
        m_MouseSens = CToo.m_Ini.GetFloat("Controller", "MouseSens", 1f);
        CMenuManagerSys.ParseLanguageFile(GetLangage(), -1, "Text");
        m_DefaultFontParam.m_Width = CToo.m_Ini.GetFloat("Menu", "FontWidth", 12f);
        m_DefaultFontParam.m_Height = CToo.m_Ini.GetFloat("Menu", "FontHeight", 20f);
        m_DefaultFont.CopyFrom(m_DefaultFontParam);
        // The visibility component goes on the menu camera when the scene provides one; otherwise
        // it goes on a new empty object of that name.
        m_VisibilityCameraMenu3D = (m_CameraMenu3D != null ? m_CameraMenu3D.gameObject : new GameObject("CameraMenu3D")).AddComponent<CMenuObject3d>();
        CSoundEngine.Init(gameObject);

        // From here on, scene loads advance the waiting steps of m_Initializing; OnApplicationQuit
        // removes the handler.
        SceneManager.sceneLoaded += OnSceneLoaded;
        m_Initializing = EInitializing.e_InitGame;
    }

    // TEM2_PROFILE if set, else the game's data folder itself.
    internal static string GetDataFolder()
    {
        // When set, the variable moves the data folder. Backslashes become slashes and a single
        // trailing slash is ensured, so a value that ends with or without a separator gives the
        // same folder.
        string Folder = Environment.GetEnvironmentVariable("TEM2_PROFILE");
        if (string.IsNullOrEmpty(Folder)) Folder = CTooFile.GetBasePath();
        Folder = Folder.Replace('\\', '/');
        return Folder.EndsWith("/") ? Folder : Folder + "/";
    }

    static void OnSceneLoaded(Scene Loaded, LoadSceneMode Mode)
    {
        // Only the two waiting states move on; a scene load in any other state leaves
        // m_Initializing as it is.
        if (m_Initializing == EInitializing.e_WaitingSceneBeforeGame) m_Initializing = EInitializing.e_ChangeScene;
        else if (m_Initializing == EInitializing.e_InitMenu) m_Initializing = EInitializing.e_None;
    }

    // First run: the settings that depend on the machine.
    public virtual void FirstTimeInit()
    {
        // The current screen size is stored as the resolution, so UpdateVideo finds nothing to
        // change on the first start.
        CToo.m_Ini.SetValue("Display", "Width", Screen.width);
        CToo.m_Ini.SetValue("Display", "Height", Screen.height);
    }

    // Adds to the player's settings every key of the game's defaults that they lack. True when some were added.
    public virtual bool UpdateIni(CTooIni pDefaultIni)
    {
        bool Added = false;
        // Walks every section of the defaults through the m_Next chain, creating the matching
        // section in the player's ini when it is absent.
        for (CTooIni.CSection pSection = pDefaultIni.Get1stSection(); pSection != null; pSection = pSection.m_Next as CTooIni.CSection)
        {
            CTooIni.CSection pMine = CToo.m_Ini.FindSection(pSection.m_Name, true);
            for (CTooIni.CEntry pEntry = pSection.m_Entry; pEntry != null; pEntry = pEntry.m_Next as CTooIni.CEntry)
            {
                // A key that exists keeps the player's value, even an empty one; only absent keys
                // are copied.
                if (pMine.FindEntry(pEntry.m_Name) != null) continue;
                pMine.SetValue(pEntry.m_Name, pEntry.m_Value);
                Added = true;
            }
        }
        return Added;
    }

    // Runs the migrations newer than the sub-build recorded under Intern/Key, then records SubBuild.
    internal static bool UpdateIni(CTooIni pDefaultIni, SIniUpdate[] Updates, uint SubBuild, string Key)
    {
        // The last applied sub-build, or 0 when none is recorded, so every migration runs on a
        // fresh ini.
        long Done = (long)CToo.m_Ini.GetDouble("Intern", Key, 0);
        bool Changed = false;
        foreach (SIniUpdate Update in Updates)
        {
            // Migrations at or below the recorded value are skipped: with 5 recorded, a migration
            // at 5 is skipped and one at 6 runs.
            if (Update.SubBuild <= Done) continue;
            string Value = Update.Value ?? pDefaultIni.GetString(Update.Section, Update.Entry, string.Empty);
            CToo.m_Ini.SetValue(Update.Section, Update.Entry, Value);
            Changed = true;
        }
        // The record only moves forward; a SubBuild that is not above the stored one leaves it as
        // it is.
        if (SubBuild > Done)
        {
            CToo.m_Ini.SetValue("Intern", Key, (double)SubBuild);
            Changed = true;
        }
        return Changed;
    }

    internal bool StaticInit(string GameName)
    {
        Debug.LogFormat("CGameSys.StaticInit: {0}", GameName);
        InitTrial();

        // ProcessFps sets Unity's fixed step: the default of 100 gives 0.01 s per FixedUpdate.
        m_ProcessFps = CToo.m_Ini.GetFloat("Game", "ProcessFps", 100f);
        m_SecondByFrame = m_TimeByFrame = 1f / m_ProcessFps;
        Time.fixedDeltaTime = m_SecondByFrame;
        m_Random.SetSeed((uint)Environment.TickCount);
        ResetTime();

        if (m_CanInitInterface) InitInterface();
        UpdateDisplay(true);
        return true;
    }

    // Loads the menu scripts; the main menu goes on top unless a game starts straight away.
    internal void InitMenu(int Reload, bool ShowMainMenu)
    {
        // e_Booting covers the menu manager's loading, and e_MS_Nothing follows once it returns.
        m_Menu = EMenuState.e_Booting;
        CMenuManagerSys.Init((CMenu.EReload)Reload);
        m_Menu = EMenuState.e_MS_Nothing;

        // When no main menu is asked for, or none is found by that name, nothing is put on top and
        // no music starts.
        CMenu pMain = ShowMainMenu ? CMenuManagerSys.GetMenu(CMenuManagerSys.m_MainMenu) : null;
        if (pMain != null)
        {
            CMenuManagerSys.SetTopMenu(pMain, CMenuManagerSys.ESetTopMenuFlag.DeleteHistory);
            PlayMusic(EMusic.e_Music_Menu, true);
        }
    }

    // The input devices (mouse, two keyboards, four gamepads) and the player each one drives.
    internal void InitInterface()
    {
        // The button count is m_NbInputButtons when set; otherwise it is half the number of key
        // binding strings, so 16 strings give 8 buttons, and 0 when there are no bindings.
        int NbButton = m_NbInputButtons > 0 ? m_NbInputButtons : (m_pKeyIniString != null ? m_pKeyIniString.Length / 2 : 0);
        m_pAttachedInput = new CTooInterface[es_NbAttachedInput];
        // Device slots: 0 is the mouse, 1 and 2 are the keyboards, and 3 to 6 are the gamepads
        // with joystick index 0 to 3.
        m_pAttachedInput[0] = new CTooInterface("Mouse", CTooInterface.m_MouseIniString, NbButton, -1);
        for (int k = 0; k < 2; k++)
            m_pAttachedInput[1 + k] = new CTooInterface("Keyboard" + (k + 1), m_pKeyIniString, NbButton, -1);
        for (int j = 0; j < 4; j++)
            m_pAttachedInput[3 + j] = new CTooInterface("Joystick" + (j + 1), m_pJoyIniString ?? m_pKeyIniString, NbButton, j);

        CInput.LoadBindings();
        m_pInput = new CTooInterface[m_MaxPlayers];
        for (int i = 0; i < m_MaxPlayers; i++)
        {
            // Default devices: player 1 gets slot 1 (the first keyboard) and player i+1 gets slot
            // 2 + i, so players 2, 3 and 4 get gamepad slots 3, 4 and 5.
            int Device = CToo.m_Ini.GetInt("Controller", "Input_p" + (i + 1), i == 0 ? 1 : 2 + i, true);
            // Clamped so an out-of-range setting picks the nearest slot: -3 gives the mouse, and 9
            // gives the last gamepad.
            m_pInput[i] = m_pAttachedInput[Mathf.Clamp(Device, 0, es_NbAttachedInput - 1)];
        }
    }

    // ====================================================================== Trial
    // An unregistered copy runs as a trial. A key found in the forbid list is removed from the settings;
    // this build holds no key check of its own, so no key makes it a registered copy.
    internal static void InitTrial()
    {
        m_UserCode = CToo.m_Ini.GetString("Registration", "Code", string.Empty);
        m_UserEmail = CToo.m_Ini.GetString("Registration", "Email", string.Empty);
        if (m_UserCode.Length > 0)
        {
            // Only a key on the forbid list is wiped from the settings; any other key is kept but
            // still not accepted.
            if (IsKeyForbidden(m_UserCode, m_UserEmail))
            {
                Debug.LogWarning("Registration: this key is forbidden");
                CToo.m_Ini.SetValue("Registration", "Code", string.Empty);
                m_UserCode = string.Empty;
            }
            else Debug.LogWarning("Registration: key not recognised, the game runs as a trial");
        }
        // Set unconditionally, so every path through here leaves the copy in trial.
        m_Trial = true;

        // When the check file's text does not contain the check code, the trial is also marked as
        // forced.
        string CheckFile = m_TrialCheckFile != null ? CTooFile.ReadAllFile(m_TrialCheckFile) : null;
        if (CheckFile != null && m_TrialCheckCode != null && !CheckFile.Contains(m_TrialCheckCode))
            ForceTrial(true);

        // int.MaxValue means no day limit, and the value stays there when no trial length or check
        // file is set.
        m_DayLeft = int.MaxValue;
        if (m_MaxDayTrial >= 0 && m_TrialCheckFile != null)
        {
            string Path = CTooFile.FindModdedFile(m_TrialCheckFile);
            // Days are counted from the check file's last write, or from now when the file is not
            // found, which gives the full length. With 30 days allowed and a file written 31.5
            // days ago, the truncated 31 gives 30 - 31 = -1.
            DateTime Installed = Path != null ? File.GetLastWriteTime(Path) : DateTime.Now;
            m_DayLeft = m_MaxDayTrial - (int)(DateTime.Now - Installed).TotalDays;
        }
    }

    // The forbid list holds keys as they are, e-mails reversed, and e-mails as reversed (tld, domain, user) triples.
    internal static bool IsKeyForbidden(string Code, string Email)
    {
        string[] List = m_pKeyForbidList ?? new string[0];
        // E-mails are compared trimmed and in lower case, while the key is compared exactly.
        Email = (Email ?? string.Empty).Trim().ToLowerInvariant();
        string RevEmail = Reverse(Email);
        string Tld = null, Domain = null, User = null;
        int At = Email.IndexOf('@'), Dot = Email.LastIndexOf('.');
        if (At > 0 && Dot > At)
        {
            User = Reverse(Email.Substring(0, At));
            Domain = Reverse(Email.Substring(At + 1, Dot - At - 1));
            Tld = Reverse(Email.Substring(Dot + 1));
        }
        for (int i = 0; i < List.Length; i++)
        {
            // Each entry is compared with the key as stored and, lower-cased, with the whole
            // reversed e-mail; an empty e-mail skips the second test.
            if (List[i] == Code || (RevEmail.Length > 0 && List[i].ToLowerInvariant() == RevEmail)) return true;
            // The triple test needs three entries from i on, so a triple starting in either of the
            // last two places is never tested.
            if (Tld != null && i + 2 < List.Length && List[i] == Tld && List[i + 1] == Domain && List[i + 2] == User) return true;
        }
        return false;
    }

    static string Reverse(string s)
    {
        char[] c = s.ToCharArray();
        Array.Reverse(c);
        return new string(c);
    }

    internal static void ForceTrial(bool Force)
    {
        m_ForcedTrial = Force;
        if (Force) m_Trial = true;
    }

    // Called once a copy is registered: the trial banner goes.
    public virtual void Registered()
    {
        // Only the ini value changes here; m_Trial itself is left as it was.
        CToo.m_Ini.SetValue("Intern", "Trial7", 0);
    }

    // ====================================================================== Frame
    public virtual void Update()
    {
        // Uses unscaled time so the fps keeps counting while a pause holds the time scale at 0.
        m_Fps.Count(Time.unscaledDeltaTime);
        CInput.Update();
        // Every attached device is polled, not only those assigned to players.
        for (int i = 0; i < m_pAttachedInput.Length; i++) m_pAttachedInput[i].Update();
        CMenuManagerSys.Update();
        // Applied last in each frame: a pause forces a time scale of 0; otherwise m_TimeScale
        // applies.
        Time.timeScale = m_Pause ? 0 : m_TimeScale;
    }

    public virtual void OnGUI()
    {
        // Menus are drawn only on repaint; OnGUI also runs for layout and input events, which
        // would draw them more than once per frame.
        if (Event.current.type == EventType.Repaint)
            CMenuManagerSys.Render();
    }

    // The 3D objects shown by menus stay visible only while a menu asks for them.
    public virtual void OnPreRender()
    {
        CMenuObject3d.UpdateVisibility();
    }

    public virtual void OnApplicationFocus(bool Focus)
    {
        OnApplicationFocus(Focus, false);
    }

    internal void OnApplicationFocus(bool Focus, bool ForceActive)
    {
        m_HasFocus = Focus;
        // With runInBackground, the game stays active without focus; ForceActive lets a caller
        // keep it active as well.
        m_Active = Focus || ForceActive || Application.runInBackground;
    }

    internal void OnApplicationQuit()
    {
        m_Quitted = true;
        CSoundEngine.StopMusic();
        // Settings are saved on quit; the check covers a quit that happens before FirstStaticInit
        // has loaded them.
        if (CToo.m_Ini != null) CToo.m_Ini.Save();
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    internal void Exit(EStatus Status)
    {
        Debug.LogFormat("Exit: {0}", Status);
        m_Quitted = true;
        Application.Quit();
    }

    internal void Dispose()
    {
        if (m_KeyboardHook != null) m_KeyboardHook.Dispose();
        m_KeyboardHook = null;
        // Clears the shared pointer only when it still points at this object.
        if (m_pCurrent == this) m_pCurrent = null;
    }

    internal static void ResetTime()
    {
        // Restarts the fixed-time reference at Unity's current time and drops the fps samples
        // gathered so far.
        m_LastFixedTime = Time.time;
        m_Fps = new CFps();
    }

    // ====================================================================== Game hooks
    // The game's StartGame sets up the match; the menus are left by the action that called it.
    public virtual bool StartGame(string Section = null, string Mode = null, bool First = true)
    {
        // The base only marks the game as active and unpaused, then reports success.
        m_Active = true;
        m_Pause = false;
        return true;
    }

    public virtual bool Stop(string Mode = null)
    {
        m_Pause = false;
        return true;
    }

    /// <summary>
    /// The base does not use SendState; only the pause flag changes, and Update turns it into a
    /// time scale of 0.
    /// </summary>
    public virtual void SetPause(bool Pause, int SendState = 1)
    {
        m_Pause = Pause;
    }

    public virtual bool NeedMouseToPlay(int Info = 0)
    {
        // True when any player is driven by the mouse device in slot 0; false while no devices are
        // built.
        for (int i = 0; i < m_pInput.Length; i++)
            if (m_pAttachedInput.Length > 0 && m_pInput[i] == m_pAttachedInput[0]) return true;
        return false;
    }

    public virtual void ScreenReset()
    {
        // A zero height falls back to a 16:9 ratio instead of dividing by zero.
        CGui.m_Ratio = Screen.height > 0 ? Screen.width / (float)Screen.height : 16f / 9f;
        CMenuManagerSys.ClearScreenMode();
    }

    // Applies the resolution of the settings; true when it changed.
    public virtual bool UpdateVideo()
    {
        int Width = CToo.m_Ini.GetInt("Display", "Width", Screen.width);
        int Height = CToo.m_Ini.GetInt("Display", "Height", Screen.height);
        // Asking for the current size does nothing and returns false; full screen defaults to on.
        if (Width == Screen.width && Height == Screen.height) return false;
        Screen.SetResolution(Width, Height, CToo.m_Ini.GetBool("Display", "FullScreen", true));
        return true;
    }

    public virtual bool UpdateDisplay(bool StartUp = false)
    {
        ScreenReset();
        return true;
    }

    public virtual bool LoadScene(string Name)
    {
        // Loading the scene that is already active is refused and returns false; otherwise the
        // load replaces the current scene.
        if (SceneManager.GetActiveScene().name == Name) return false;
        SceneManager.LoadScene(Name);
        return true;
    }

    public virtual void UnsetScene(string Name)
    {
        // Unloads only when the named scene is the active one.
        if (SceneManager.GetActiveScene().name == Name)
            SceneManager.UnloadSceneAsync(Name);
    }

    public virtual void Crashed()
    {
        // Pauses and asks for a shot with no file name, which SaveScreenshotJpg_Asynch keeps in
        // m_CrashScreenshot instead of writing it to a file.
        m_Pause = true;
        SaveScreenshotJpg(null, true);
    }

    public virtual string GetCrashContext()
    {
        return CMenuItem.GetCurrentInfo();
    }

    public virtual void BackupElo(int Elo, int NbGame, int NbGiveUp, bool AntiCheater = false, bool OnConnection = false, bool OnStart = false)
    {
        // Only the three counts are stored; the base does not use the three flags.
        CToo.m_Ini.SetValue("OnlineRanking", "Elo", Elo);
        CToo.m_Ini.SetValue("OnlineRanking", "NbGame", NbGame);
        CToo.m_Ini.SetValue("OnlineRanking", "NbGiveUp", NbGiveUp);
    }

    public virtual void ResetAchievement(int PrevStatVersion)
    {
        Debug.LogFormat("Achievements: stats of version {0} kept", PrevStatVersion);
    }

    internal static void ResetAchievementStatic(int PrevStatVersion)
    {
        // Needs FirstStaticInit to have set m_pCurrent first.
        m_pCurrent.ResetAchievement(PrevStatVersion);
    }

    public virtual CInputData.EFlag GetInputDataFlag(EInButton Button)
    {
        // Up and down navigate menus; every other button gets no flag.
        return (int)Button <= (int)EPhysCommand.e_Down ? CInputData.EFlag.NavigateMenu : 0;
    }

    // One input context for every button.
    public virtual int GetInputDataContext(EInButton Button)
    {
        return 0;
    }

    // No button is a mouse strike unless the game says so.
    public virtual int GetFirstMouseStrikeButton()
    {
        // Returning the button count puts the first strike button past the last real one, so no
        // button index qualifies.
        return m_NbInputButtons;
    }

    // ====================================================================== Settings and text
    internal static CIniEntry TrackEntry(string Section, string Entry, float Default = 0)
    {
        // The default is written as text through FormatValue, and reading m_pEntry right away
        // creates the key when it is missing.
        CIniEntry pEntry = new CIniEntry(Section, Entry, FormatValue(Default));
        return pEntry.m_pEntry != null ? pEntry : null;
    }

    internal static string GetLangage()
    {
        return CToo.m_Ini.GetString("Menu", "Language", "English");
    }

    internal static string GetBuildPlusSubBuild()
    {
        return m_GameBuild + "." + m_GameSubBuild;
    }

    // Sub-builds are dates with a serial digit (YYYYMMDDn); older ones lack the digit.
    internal static uint GetAccurateSubBuild(uint SubBuild)
    {
        // Older sub-builds, below nine digits, gain a trailing 0 so they compare correctly with
        // newer ones: 12345678 becomes 123456780.
        return SubBuild < 100000000 ? SubBuild * 10 : SubBuild;
    }

    internal static string AddPathToProfile(string FileName, string SubFolder = null)
    {
        // Without a subfolder, the result is <profile>/file; with one, it is <profile>/sub/file.
        return m_Profile + "/" + (SubFolder != null ? SubFolder + "/" : string.Empty) + FileName;
    }

    internal static bool OpenInGameMenu(string Name, float Param1 = 0)
    {
        return CMenuManagerSys.OpenMenu(Name, Param1, 0, 0, 0, 0, CMenuManagerSys.ESetTopMenuFlag.InGame | CMenuManagerSys.ESetTopMenuFlag.Escape);
    }

    // ====================================================================== Objects, sound, screen
    internal static GameObject GetPrefab(string Name, EObjectType Type = EObjectType.e_Whatever, bool Warn = true)
    {
        string Path = Type == EObjectType.e_Stadium2d ? "Stadium2d/" + Name : Name;
        GameObject Prefab = Resources.Load<GameObject>(Path);
        // A missing prefab returns null; the warning can be turned off for optional ones.
        if (Prefab == null && Warn) Debug.LogWarningFormat("Warning: prefab '{0}' not found", Path);
        return Prefab;
    }

    internal static GameObject LoadObject(string Name)
    {
        GameObject Prefab = GetPrefab(Name);
        return Prefab != null ? UnityEngine.Object.Instantiate(Prefab) : null;
    }

    // Plays the framework sound n (SoundFx/SndMiscNN); returns the variant played, -1 when none.
    internal static int PlaySound(ESound n, bool AllowDuplicate = false)
    {
        // e_None plays nothing and returns -1 without calling the sound engine.
        if (n == ESound.e_None) return -1;
        // The sound is named by its number padded to two digits, so 7 gives SndMisc07.
        return CSoundEngine.Play("SndMisc" + ((int)n).ToString("D2"), !AllowDuplicate, 0, -1, 0, 1f);
    }

    // Plays the game sound n (SoundFx/SoundNN) with its pan and volume; returns the variant played.
    internal static int PlaySound(ESoundTe n, bool Reset, int Flag, int Pan, int SubNum, int Channel, float Volume)
    {
        // Flag is not used here; the name is Sound plus two digits, so 12 gives Sound12.
        return CSoundEngine.Play("Sound" + ((int)n).ToString("D2"), Reset, Pan, SubNum, Channel, Volume);
    }

    internal static void PlayMusic(EMusic Music, bool Loop)
    {
        // A music with no mask entry plays nothing.
        if (m_pMusicMask != null && (int)Music < m_pMusicMask.Length)
            CSoundEngine.PlayMusic("Sound/Music/" + m_pMusicMask[(int)Music], Loop);
    }

    // The shot is taken at the end of the next frame (Update starts SaveScreenshotJpg_Asynch).
    internal void SaveScreenshotJpg(string FileName, bool ForCrashLog)
    {
        m_ScreenShotFileName = FileName;
        m_ScreenShotForCrashLog = ForCrashLog;
        m_DoScreenShot = true;
    }

    internal IEnumerator SaveScreenshotJpg_Asynch(string FileName, bool ForCrashLog)
    {
        // Waits for the end of the frame so the read sees the finished picture.
        yield return new WaitForEndOfFrame();
        Texture2D Shot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        Shot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        Shot.Apply();
        byte[] Jpg = Shot.EncodeToJPG(90);
        // The texture is destroyed right after encoding at quality 90, so the shot only lives on
        // in the byte array.
        Destroy(Shot);
        // Crash shots stay in memory. Other shots go to FileName, taken as relative to the data
        // folder unless the path is rooted; with neither a crash shot nor a file name, the JPEG is
        // dropped.
        if (ForCrashLog) m_CrashScreenshot = Jpg;
        else if (FileName != null) File.WriteAllBytes(Path.IsPathRooted(FileName) ? FileName : m_DataFolder + FileName, Jpg);
    }
}
