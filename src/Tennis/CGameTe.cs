/*
 * Extends CGame with the tennis-specific state and helpers: Inspector tuning flags, many static
 * fields shared across the game (ini entries, timing, replay and skip state, crash-report and
 * thread flags), and rendering, pause and skill-training logic. On the rendering side it applies
 * post-processing profiles to the main and split cameras, seeds the camera from the court
 * defaults, and picks the stadium mode. When the mesh LOD setting changes, it reloads the player
 * models while keeping their animation state. SetPause keeps the shared random generator and the
 * online pause status consistent with the local pause flag. TrainCfg turns a slider step into a
 * skill value while charging experience or training hours. Several static helpers cast
 * CGameSys.m_pCurrent to CGameTe, so a CGameTe must be the current game.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.Threading;
using UnityEngine.PostProcessing;
using UnityEngine.Rendering;

partial class CGameTe : CGame
{
    internal const int es_NoPan = -10000;
    internal const int es_MaxCourtLoD = 5;
    // CGameSol
    internal const string es_DemoFolder = "Profiles/Demos/";
    internal const string es_DemoHeader = "DemoTEM2-1.0a.0";

    public Camera m_SplitCam;
    public bool m_LogTeRandom = false;
    public bool m_UseBundle = false;
    public int m_ComputeOffHandTarget = 0;
    public bool m_Ik = true;
    public bool m_IkStrike = true;
    public bool m_IkSolve = true;
    public bool m_IkLegOnStrike = true;
    public bool m_IkBack = true;
    public bool m_IkHead = true;
    public bool m_IkLegOnRun = true;
    public bool m_IkOffHand = true;
    public bool m_MixPelvis = true;
    public bool m_ResyncOnlineAnim = true;
    public bool m_Interpolation = true;
    public int m_DebugHelper = 0;
    public EAnimation m_ForceMenuAnimation = EAnimation.es_None;
    public Material m_TextMaterialOutdoor2D;
    public Material m_TextMaterialIndoor2D;
    public PostProcessingProfile m_PostProcessingOutdoor;
    public PostProcessingProfile m_PostProcessingIndoor;
    private float m_NbLoopWhenSkipping = 100f;
    internal const float es_MaxAwayTime = 30f;

    internal static EAutoRecord m_AutoRecord;
    /// <summary>
    /// When set, maps each player slot to an index into CGameSys.m_pInput; NeedMouseToPlay treats
    /// -1 or an index past the input array as no input for that slot, and when the array is null
    /// each slot uses its own index.
    /// </summary>
    internal static int[] m_pSwappedInput;
    internal static float m_InterpolationCoeff;
    internal static bool m_DemoDifferentBuild;
    internal static bool m_OnlineMatchLost;
    internal static bool m_RunGame;
    internal static bool m_PrevPrevRunGame;
    internal static bool m_MyLogTeRandom = false;
    internal static bool m_GuiLessScreenshot;
    internal static bool m_HideGui;
    internal static CTooFloat m_TimeByFrame;
    internal static CTooFloat m_SecondByFrame;
    internal static CTooFloat m_CurrentTime;
    internal static int m_ProcessFps;
    internal static int m_LastGrunt;
    internal static ECameraMode m_LastCameraMode;
    internal static CGameSys.CIniEntry m_pMph;
    internal static CGameSys.CIniEntry m_pStrikeSpeed;
    internal static CGameSys.CIniEntry m_pSpeedKmh;
    internal static CGameSys.CIniEntry m_pSpeedMph;
    internal static CGameSys.CIniEntry m_pReplaySpeed;
    internal static CGameSys.CIniEntry m_pReplayPos;
    internal static CGameSys.CIniEntry m_pDetailLevel;
    internal static CGameSys.CIniEntry m_pSplitScreen;
    internal static CGameSys.CIniEntry m_pHudInfoS;
    internal static CGameSys.CIniEntry m_pScrollX;
    internal static CGameSys.CIniEntry m_pShowError;
    internal static CGameSys.CIniEntry m_pMouseAim;
    internal static CGameSys.CIniEntry m_pCameraMode;
    internal static CGameSys.CIniEntry m_pCameraZoom;
    internal static CGameSys.CIniEntry m_pShowStrikeSpeed;
    internal static CGameSys.CIniEntry m_pZoomStart;
    internal static CGameSys.CIniEntry m_pStrikeCount;
    internal static CGameSys.CIniEntry m_pSimulMatchTime;
    internal static CGameSys.CIniEntry m_pPresetChat1;
    internal static CGameSys.CIniEntry m_pPresetChat2;
    internal static CGameSys.CIniEntry m_pLagRatio;
    internal static CGameSys.CIniEntry m_pCamFollowMode;
    internal static CGameSys.CIniEntry m_pStrikeNeedButton;
    internal static CGameSys.CIniEntry m_pFaultOnSameSide;
    internal static CGameSys.CIniEntry m_pPointTime;
    internal static CGameSys.CIniEntry m_pOverallPointTime;
    internal static CGameSys.CIniEntry m_pDmoWaitingForData;
    internal static CGameSys.CIniEntry m_pSmoothRendering;
    internal static CGameSys.CIniEntry m_pInfoBoard;
    internal static CNetworkSys.EMisc m_OtherPeerStateWhenGaveUp;
    internal static int m_RandSeed;
    internal static int m_WinMatch;
    internal static bool m_CancelEloPenalty;
    internal static bool m_AutoEloPenalty;
    internal static float m_NwTrialTime;
    internal static float m_MaxMenuTime;
    internal static double m_MyLastGoodTime;
    internal static double m_LastExitMenuTime;
    internal static double m_HisLastGoodTime;
    internal static double m_MatchStartTime;
    internal static AudioListener m_AudioListener;
    internal static bool m_ImportantPoint_Replay;
    internal static bool m_ImportantPoint_AutoSkip;
    internal static bool m_SkipWaitingTime;
    internal static EShadowMode m_ShadowMode;
    internal static int m_BaseCullingMask;
    internal static ESkippingDemoPlay m_SkippingTo;
    internal static ESkippingDemoPlay m_AutoSkippingTo;
    internal static int m_SkippingFrom;
    internal static int m_OnImportantPoint;

    internal CGameTe()
    {
    }

    /// <summary>
    /// Yields null when the current game is not a CGameTe, because the cast uses "as".
    /// </summary>
    internal static CGameTe GetCurrent()
    {
        return CGameSys.m_pCurrent as CGameTe;
    }

    /// <summary>
    /// Dereferences the cast result directly, so it throws unless the current game is a CGameTe.
    /// </summary>
    internal static void SetPostProcessing(bool Indoor)
    {
        CGameTe GameTe = CGameSys.m_pCurrent as CGameTe;
        SetPostProcessing(Indoor ? GameTe.m_PostProcessingIndoor : GameTe.m_PostProcessingOutdoor);
    }

    /// <summary>
    /// A null profile leaves every camera untouched, including skipping UpdateDisplay; otherwise
    /// every camera is refreshed even if it has no post-processing component.
    /// </summary>
    internal static void SetPostProcessing(PostProcessingProfile Profile)
    {
        if (Profile != null)
        {
            // Index -1 stands for the main camera m_Cam3D, so one loop covers it and then each
            // split-screen camera.
            for (int i = -1; i < m_CamSplit3D.Length; i++)
            {
                CCamTe Cam = i < 0 ? m_Cam3D : m_CamSplit3D[i];
                if (Cam.m_PostProccessing != null)
                {
                    Cam.m_PostProccessing.profile = Profile;
                }
                Cam.UpdateDisplay();
            }
        }
    }

    internal static Material GetTextMaterial(bool Indoor)
    {
        return Indoor ? (CGameSys.m_pCurrent as CGameTe).m_TextMaterialIndoor2D : (CGameSys.m_pCurrent as CGameTe).m_TextMaterialOutdoor2D;
    }

    /// <summary>
    /// Scales the shared generator's draw by NumMax and truncates toward zero, e.g. a draw of 0.73
    /// with NumMax 10 gives 7.
    /// </summary>
    internal static int Random(int NumMax)
    {
        return (int)(CGameSys.m_Random.Get() * NumMax);
    }

    /// <summary>
    /// Wraps the raw 32-bit draw from the same shared generator, so these calls advance the same
    /// sequence as Random.
    /// </summary>
    internal static CTooFloat RandomF()
    {
        return new CTooFloat((long)CGameSys.m_Random.GetInt32());
    }

    /// <summary>
    /// Returns a signed value whose magnitude is MaxDelta * |RndS|^a with a = ln(AvrDelta/MaxDelta)
    /// / ln(Pc(50)); taking Pc(50) as one half, |RndS| = 0.5 yields exactly AvrDelta. Example:
    /// MaxDelta 1, AvrDelta 0.25 gives a = 2, so |RndS| 0.5 gives 0.25 and |RndS| 1 gives 1.
    /// </summary>
    internal static CTooFloat GetGaussianNumber(CTooFloat MaxDelta, CTooFloat AvrDelta)
    {
        // AvrDelta in [0;1]
        CTooFloat lnAvrDelta = CMath.Ln(AvrDelta / MaxDelta);
        // lnAvrDelta = Ln(Pc(50))a
        // a = lnAvrDelta / Ln(Pc(50))
        CTooFloat RndU = RandomF();
        // Shifting left by one doubles the centred draw, spreading it from about half a unit on
        // each side to a full unit.
        CTooFloat RndS = (RndU - CTF.Pc(50)) << 1;
        CTooFloat lnAvrDelta2 = lnAvrDelta / CMath.Ln(CTF.Pc(50));
        CTooFloat Ret = MaxDelta * CMath.Pow(CMath.Abs(RndS), lnAvrDelta2);
        // The sign of the centred draw picks the side, so results are symmetric around zero.
        return RndS > 0 ? Ret : -Ret;
    }

    /// <summary>
    /// Same curve as GetGaussianNumber, but it returns only the magnitude, so the result runs from
    /// 0 to MaxDelta.
    /// </summary>
    internal static CTooFloat GetGaussianNumberAbs(CTooFloat MaxDelta, CTooFloat AvrDelta)
    {
        // AvrDelta in [0;1]
        CTooFloat lnAvrDelta = CMath.Ln(AvrDelta / MaxDelta);
        // lnAvrDelta = Ln(Pc(50))a
        // a = lnAvrDelta / Ln(Pc(50))
        CTooFloat RndU = RandomF();
        CTooFloat RndS = (RndU - CTF.Pc(50)) << 1;
        CTooFloat lnAvrDelta2 = lnAvrDelta / CMath.Ln(CTF.Pc(50));
        CTooFloat Ret = MaxDelta * CMath.Pow(CMath.Abs(RndS), lnAvrDelta2);
        return Ret;
    }

    /// <summary>
    /// Packs two flags: bit 1 is set when any menu is open and bit 0 when the game is not active.
    /// For example, an open menu with an inactive game gives 3.
    /// </summary>
    internal static void SetMyBadWhenGaveUp()
    {
        m_MyBadWhenGaveUp =
            (CGameSys.m_Menu != EMenuState.none ? 1 : 0) << 1 |
            ((CGameSys.m_Active ? 0 : 1) << 0);
    }

    /// <summary>
    /// Copies the court's default camera focal, height, distance and tilt into the main camera; the
    /// tilt is stored negated.
    /// </summary>
    internal static void InitRendering()
    {
        m_Cam3D.m_Focal = m_Court.m_DefaultCam.Focal;
        m_Cam3D.m_Pos.y = m_Court.m_DefaultCam.Height;
        // Keeps the camera on its current end of the court. A positive z stays at +Dist, while
        // zero or negative z goes to -Dist.
        m_Cam3D.m_Pos.z = m_Cam3D.m_Pos.z > 0 ? m_Court.m_DefaultCam.Dist : -m_Court.m_DefaultCam.Dist;
        m_Cam3D.m_Ang.x = -m_Court.m_DefaultCam.Angle;

        // The shadow mode comes from the ini and defaults to 2 when the key is absent.
        m_ShadowMode = (EShadowMode)CToo.m_Ini.GetInt("3dEngine", "Shadow", 2);
    }

    /// <summary>
    /// Applies stadium mode and mesh LOD only when the base accepts the video update, yet it
    /// reports true in every case.
    /// </summary>
    public override bool UpdateVideo() // GameTe
    {
        if (base.UpdateVideo())
        {
            m_Court.m_Stadium.SetMode(GetStadiumMode());
            int MeshLOD = CToo.m_Ini.GetInt("3dEngine", "MeshLOD", 1);
            // Models are reloaded only when the ini LOD differs from the one in use, so repeated
            // calls with an unchanged setting cost nothing.
            if (MeshLOD != CGameSys.m_MeshLod)
            {
                CGameSys.m_MeshLod = MeshLOD;
                // Walks all four court slots; slots without a spawned object are skipped.
                for (int Num = 0; Num < 4; Num++)
                {
                    CPlayer pPlayer = m_Court.m_Player[Num];
                    if (pPlayer.m_Obj != null)
                    {
                        // Animation time, layer and active state are captured before LoadModel
                        // replaces the object, because the new object would not carry them.
                        float LocalTime = pPlayer.m_Animator.GetCurrentTime();
                        int Layer = pPlayer.m_Obj.layer;
                        bool Active = pPlayer.m_Obj.activeSelf;
                        pPlayer.LoadModel(false);
                        pPlayer.SetLayer(Layer);
                        pPlayer.m_Obj.SetActive(Active);
                        // The current animation is replayed at the saved time. The zero-delta
                        // Update then evaluates that pose immediately, so the new model does not
                        // start in its default pose.
                        if (pPlayer.m_Animator.m_CurrentAnim != EAnimation.es_None)
                        {
                            pPlayer.m_Animator.PlayDirect(pPlayer.m_Animator.m_CurrentAnim, LocalTime, 0);
                        }
                        pPlayer.m_Animator.Update(0f);
                        pPlayer.SetPosAng(-1, true);
                        // The refreshed pose is saved as both the new and the previous state, so
                        // anything reading both does not see a jump from the old model.
                        pPlayer.SaveNew();
                        pPlayer.SavePrevious();
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Runs the base display update first, then refreshes each split-screen camera; the main camera
    /// is not touched here.
    /// </summary>
    public override bool UpdateDisplay(bool StartUp = false) // GameTe
    {
        base.UpdateDisplay(StartUp);

        for (int Num = 0; Num < m_CamSplit3D.Length; ++Num)
        {
            m_CamSplit3D[Num].UpdateDisplay();
        }
        return true;
    }

    public override void ScreenReset()
    {
        base.ScreenReset();
        // The court camera is reinitialised only in non-3D stadium modes, and only once the court
        // ini is loaded, because InitCam depends on it.
        if (m_Court.m_Stadium.m_Mode != EStadiumMode.e_3d && m_Court.m_pCourtIni != null)
        {
            m_Court.InitCam();
        }
        if (CGame.m_CoachCenterScene != null)
        {
            CGame.m_CoachCenterScene.SetFoV();
        }
    }

    internal static void HandleMenuLight(bool On = false)
    {
    }

    internal const float es_MinCamDist = 320f;
    internal const float es_MidCamDist = 5945f;
    internal const float es_MaxCamDist = 4161.5f;
    internal const float es_MinCamHeight = 400f;
    internal const float es_MidCamHeight = 1500f;
    internal const float es_MaxCamHeight = 2300;
    internal const float es_MidHeight = 0.65f;

    static string m_StartingGameSection;
    /// <summary>
    /// Name of the scene last accepted by LoadScene; it tells whether the loading-screen image
    /// belongs to a different scene.
    /// </summary>
    static string m_LoadingScene;

    /// <summary>
    /// When the base starts loading, a loading image from another scene is released. The name is
    /// then recorded and initialisation enters the LoadScene stage. When the base refuses, the
    /// coach center scene is set instead.
    /// </summary>
    public override bool LoadScene(string Name) // GameTe
    {
        if (base.LoadScene(Name))
        {
            if (m_LoadingSceneImage != null && Name != m_LoadingScene)
            {
                m_LoadingSceneImage.Release();
                m_LoadingSceneImage = null;
            }
            m_LoadingScene = Name;
            CGameSys.m_Initializing = CGameSys.EInitializing.LoadScene;
            return true;
        }
        if (CGame.m_CoachCenterScene != null)
        {
            CGame.m_CoachCenterScene.Set();
        }
        else
        {
            // This branch runs only when the coach center scene is null, so the check always fails
            // here and reports the missing scene.
            CAssert.Check(CGame.m_CoachCenterScene != null, "Coach Center isn't loaded ?!?");
        }
        return false;
    }

    public override void UnsetScene(string Name)
    {
        // The coach center is unset only when the named scene is the active one. In the else
        // branch the check fails only if the coach center is missing; a mere name mismatch passes
        // silently.
        if (SceneManager.GetActiveScene().name == Name && CGame.m_CoachCenterScene != null)
        {
            CGame.m_CoachCenterScene.Unset();
        }
        else
        {
            CAssert.Check(CGame.m_CoachCenterScene != null, "Coach Center isn't loaded ?!?");
        }
    }

    internal static EStadiumMode GetStadiumMode()
    {
        // An expired trial in an online match in progress is forced to the 2D stadium; every other
        // case reads the ini, which defaults to 1.
        if (CGameSys.m_Trial && CGameSys.m_DayLeft < 0 && CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress) // Temp trial limit (can play but no rank and reward)
        {
            return EStadiumMode.e_2d;
        }
        return (EStadiumMode)CToo.m_Ini.GetInt("3dEngine", "Stadium3d", 1);
    }

    /// <summary>
    /// Seeds first-run graphics defaults from the GPU tier and quality level. For example, Tier2 at
    /// quality 2 can use medium but not high, which gives Shadow 2, FSAA 1 and ambient occlusion
    /// on.
    /// </summary>
    public override void FirstTimeInit() // GameTe
    {
        base.FirstTimeInit();

        bool CanUseHigh = Graphics.activeTier >= GraphicsTier.Tier3 && QualitySettings.GetQualityLevel() >= 3;
        bool CanUseMedium = Graphics.activeTier >= GraphicsTier.Tier2 && QualitySettings.GetQualityLevel() >= 2;
        // Very low needs only one condition, either tier at or below Tier1 or quality 0, while the
        // high and medium flags need both a tier and a quality level.
        bool UseVeryLow = Graphics.activeTier <= GraphicsTier.Tier1 || QualitySettings.GetQualityLevel() == 0;

        CToo.m_Ini.SetValue("3dEngine", "MeshLOD", 1d);
        CToo.m_Ini.SetValue("3dEngine", "Shadow", (double)(CanUseHigh ? 3 : 2));
        CToo.m_Ini.SetValue("3dEngine", "Stadium3d", (double)CToo.OppIndex(UseVeryLow));
        CToo.m_Ini.SetValue("Game", "LOD", 3d);
        CToo.m_Ini.SetValue("Display", "FSAA", (double)(CanUseHigh ? 2 : CanUseMedium ? 1 : 0));
        CToo.m_Ini.SetValue("Display", "AmbientOcclusion", CanUseMedium);
    }

    /// <summary>
    /// Looks the key up as menu text before formatting it; PrintInfoDirect formats the given string
    /// as is. Both write into the m_pInfoBoard ini entry.
    /// </summary>
    internal static void PrintInfo(string Str, params object[] Params)
    {
        m_pInfoBoard.SetValue(string.Format(CMenuManagerSys.GetTextDirect(Str), Params));
    }

    internal static void PrintInfoDirect(string Str, params object[] Params)
    {
        m_pInfoBoard.SetValue(string.Format(Str, Params));
    }

    /// <summary>
    /// Besides answering, this sets CGameSys.m_NbPlayer: 4 when PlayerCfg is nonzero, 2 otherwise.
    /// The AutoSkip demo path returns before that assignment.
    /// </summary>
    public override bool NeedMouseToPlay(int PlayerCfg)
    {
        if (CGameSys.m_DemoMode == EDemoMode.AutoSkip)
        {
            return false;
        }

        CGameSys.m_NbPlayer = PlayerCfg != 0 ? 4 : 2;
        for (int Num = 0; Num < CGameSys.m_NbPlayer; ++Num)
        {
            CPlayer pPlayer = m_Court.m_Player[Num];
            // Only human slots are checked; the answer is true as soon as one of them is driven by
            // the first attached input.
            if (pPlayer.m_Info.Soul != ESoul.e_Human)
            {
                continue;
            }
            if (m_pSwappedInput != null)
            {
                // The swapped index is range-checked before indexing m_pInput, so an unassigned
                // (-1) or stale entry is treated as no input.
                if (m_pSwappedInput[Num] != -1 && m_pSwappedInput[Num] < CGameSys.m_pInput.Length &&
                    CGameSys.m_pInput[m_pSwappedInput[Num]] == CGameSys.m_pAttachedInput[0])
                {
                    return true;
                }
            }
            else
            if (CGameSys.m_pInput[Num] == CGameSys.m_pAttachedInput[0])
            {
                return true;
            }
        }
        return false;
    }

    public override void SetPause(bool Pause, int SendState = 1)
    {
        // Pause changes are ignored entirely while a replay is playing, including the network
        // notification.
        if (m_Replay.m_Playing)
        {
            return;
        }

        bool PrevPause = CGameSys.m_Pause;
        // Outside the match menu, or when the top menu asks not to send pause on escape, the base
        // handles pausing; otherwise only the flag is set here.
        if (CGameSys.m_Menu != EMenuState.Match || CMenuManagerSys.m_pTopMenu != null && (CMenuManagerSys.m_pTopMenu.m_Flag & CMenu.EFlag.DontSendPauseOnEscape) != 0)
        {
            base.SetPause(Pause, SendState);
        }
        else
        {
            CGameSys.m_Pause = Pause;
        }
        CToo.m_Ini.SetValue("Intern", "IG_Message", (double)(Pause ? 0 : -1));

        // On a real transition any SendState other than -1 is forced to 1, so the peer is told
        // even if the caller passed 0.
        if (Pause != PrevPause)
        {
            if (SendState != -1)
            {
                SendState = 1;
            }
            // The generator seed is saved on entering pause and restored on leaving it, so draws
            // made during the pause are rolled back.
            if (!Pause)
            {
                CGameSys.m_Random.RestoreSeed();
                m_LastExitMenuTime = CToo.m_SystemTime;
            }
            else
            {
                CGameSys.m_Random.SaveSeed();
            }
        }

        // With sending on, the new state goes to the peer and a remote pause is cleared locally.
        // Without sending, an online match only updates the local misc status.
        if (SendState == 1)
        {
            CNetwork.SendMiscState(Pause ? CNetworkSys.EMisc.e_Pause : CNetworkSys.EMisc.e_None);
            if (CNetworkSys.m_OtherPeerState == CNetworkSys.EMisc.e_Pause)
            {
                CNetwork.SetOtherPeerState(CNetworkSys.EMisc.e_None);
            }
        }
        else if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress)
        {
            if (!Pause)
            {
                if (CNetwork.m_MiscStatus == CNetworkSys.EMisc.e_Pause)
                {
                    CNetwork.m_MiscStatus = CNetworkSys.EMisc.e_None;
                }
            }
            else
            {
                // Pause is recorded only over a None status, so another pending misc state is
                // kept.
                if (CNetwork.m_MiscStatus == CNetworkSys.EMisc.e_None)
                {
                    CNetwork.m_MiscStatus = CNetworkSys.EMisc.e_Pause;
                }
            }
        }
        // Set again here because the base path may have left a different value.
        CGameSys.m_Pause = Pause;
    }

    /// <summary>
    /// Menu handler for a skill slider. The config params are range min (0), range max (1), step
    /// count (2), human slot (3) and an optional skill cap (4); GetFloat(-1) is the current value.
    /// </summary>
    internal static void TrainCfg(CMenuItem pItem, CMenuItem.SAction Action, int Way, ref bool Ret, ref int Sound)
    {
        CTooIni.CSection pSection = Action.pCfg.m_pEntry.m_Section;
        float percent;
        float Value = Action.pCfg.GetFloat(-1);
        int HumanNum = Action.pCfg.GetInt(3);
        if (CMenuManagerSys.m_MousePercent != -1f && (pItem.m_Flag & CMenuItem.EFlag.Drag) != 0) // MouseMove
        {
            percent = CMenuManagerSys.m_MousePercent;
            Way = 0;
            // Sound is muted on every drag event after the first, since m_MouseDrag is raised to 1
            // only after this test.
            if (CMenuManagerSys.m_MouseDrag != 0)
            {
                Sound = 0;
            }
            CMenuManagerSys.m_MouseDrag = 1;
        }
        else
        {
            // Converts the current value to a 0..1 fraction of the range; a zero-width range
            // leaves it as the raw offset.
            percent = Value;
            percent -= Action.pCfg.GetFloat(0);
            float Percent2 = (Action.pCfg.GetFloat(1) - Action.pCfg.GetFloat(0));
            if (Mathf.Abs(Percent2) != 0f)
            {
                percent /= Percent2;
            }
        }

        // Rounds the fraction to a step and adds the keyboard direction. For example, range
        // 0..100, 100 steps, value 40 and Way +1 give 0.4 and then n = 41.
        int n = (int)(Action.pCfg.GetValue(2) * percent + 0.5d) + Way;
        // The cap comes from param 4 and falls back to 100 when the param is absent or zero.
        int FullMax = (Action.pCfg.m_NbParam > 3) ? Action.pCfg.GetInt(4) : (int)(100 + 0.001f);
        if (FullMax == 0)
        {
            FullMax = (int)(100 + 0.001f);
        }
        float skill = TrainCfg(pSection, CPlayerBnk.SkillNumFromName(Action.pCfg.m_pEntry.m_Name), Value, n, Action.pCfg.GetInt(0), Action.pCfg.GetInt(1), Action.pCfg.GetInt(2), HumanNum, FullMax);
        Action.pCfg.m_pEntry.SetValue(skill);
    }

    /// <summary>
    /// Converts step n into a new skill value and charges the change against
    /// Experience/TotalPoints, or against training hours. Bounds: MinPoint is the lowest step,
    /// DivSum the highest step.
    /// </summary>
    internal static float TrainCfg(CTooIni.CSection pSection, int SkillNum, float InitialPoint, int n, float RangeMin, float RangeMax, float Div, int HumanNum, float SkillCap)
    {
        ECharSheet EditSheet = (ECharSheet)CToo.m_Ini.GetInt("Intern", "EditSheet", (int)ECharSheet.Fixed);
        CPlayerBnk EditedBnk;
        float Experience = 0f;
        float PrevExperience = 0f;
        float MinPoint = 0f;
        float DivSum = Div;
        float DiffExp;

        // The fractional part is set aside and added back to the result. When it is 0.5 or more,
        // both the top step and n drop by one.
        float MagicPointDec = InitialPoint - Mathf.Floor(InitialPoint);
        InitialPoint = Mathf.Floor(InitialPoint);
        if (MagicPointDec >= 0.5f)
        {
            DivSum -= 1;
            n -= 1;
        }

        if (pSection != null)
        {
            // Creation and training spend "Experience"; other sheets read "TotalPoints". Either
            // defaults to 100.
            string ExpName = (EditSheet == ECharSheet.Creation || EditSheet == ECharSheet.Training) ? "Experience" : "TotalPoints";
            Experience = pSection.GetInt(ExpName, 100);
        }
        if (EditSheet == ECharSheet.FreeMode)
        {
            float Points = 0f;
            MagicPointDec = 0f;
            if (pSection != null)
            {
                float vcur = 0f;
                float FullPoints = CPlayerBnk.GetExponentialPoint(100);
                // Free mode recomputes the budget across all 42 skills: for each trainable skill,
                // its full cost minus its spent cost. Mode-2 skills are costed with
                // GetExponentialPoint.
                for (int Num = 0; Num < 42; Num++)
                {
                    if (CPlayerBnk.m_SkillTrainMode[Num] <= 0)
                    {
                        continue;
                    }
                    float Val = pSection.GetFloat(CPlayerBnk.m_SkillName[Num]);
                    if (CPlayerBnk.m_SkillTrainMode[Num] == 2)
                    {
                        Points += CPlayerBnk.GetExponentialPoint(Val);
                        vcur += FullPoints;
                    }
                    else
                    {
                        Points += Val;
                        vcur += 100f;
                    }
                }
                Experience = vcur - Points;
            }
        }
        else if (EditSheet == ECharSheet.Creation || EditSheet == ECharSheet.Training)
        {
            EditedBnk = CGame.m_Tour.GetHumanBnk(HumanNum % 4, -1);
            if (EditSheet == ECharSheet.Training)
            {
                PrevExperience = Experience;
                // The training budget is hours times points per hour, floored after adding 0.25.
                Experience = Mathf.Floor(CGame.m_Tour.m_TrainTe.NbTrainingHour * CGame.m_Tour.m_TrainTe.PointByHour + 0.25f);
                // For skills with no train mode the slider may move both ways around the bank's
                // stored skill, and the bounds widen by the hours left. Trainable skills cannot go
                // below the stored value.
                if (CPlayerBnk.m_SkillTrainMode[SkillNum] <= 0)
                {
                    DiffExp = InitialPoint - Mathf.Floor(EditedBnk.Skill[SkillNum]);
                    if (DiffExp >= 0)
                    {
                        MinPoint = Mathf.Max(0f, Mathf.Floor(EditedBnk.Skill[SkillNum]) - Experience - DiffExp);
                        DivSum = Mathf.Min(DivSum, InitialPoint + Experience);
                    }
                    else
                    {
                        MinPoint = Mathf.Max(0f, InitialPoint - Experience);
                        DivSum = Mathf.Min(100f, Mathf.Floor(EditedBnk.Skill[SkillNum]) + Experience - DiffExp);
                    }
                }
                else
                {
                    MinPoint = Mathf.Floor(EditedBnk.Skill[SkillNum]);
                    if (CPlayerBnk.m_SkillTrainMode[SkillNum] != 2)
                    {
                        DivSum = Mathf.Min(InitialPoint + Experience, DivSum);
                    }
                }
            }
            else
            {
                MinPoint = 0;
                if (CPlayerBnk.m_SkillTrainMode[SkillNum] <= 0)
                {
                    DivSum = 100f;
                }
                else if (CPlayerBnk.m_SkillTrainMode[SkillNum] != 2)
                {
                    DivSum = Mathf.Min(InitialPoint + Experience, DivSum);
                }
            }
        }
        else
        {
            // Any other sheet value is reported; the function still continues with a zero budget.
            CAssert.Check(false, string.Empty);
        }
        // The top step never exceeds the cap, e.g. 100 by default.
        DivSum = Mathf.Min(DivSum, SkillCap); // Max Skill Available

        float SliderPoint;
        float NewSkill;
        // For exponential skills, the existing comment explains the need. The slider steps down
        // one point at a time until the exponential cost difference from the starting point fits
        // the budget.
        if (CPlayerBnk.m_SkillTrainMode[SkillNum] == 2 && (EditSheet == ECharSheet.Creation || EditSheet == ECharSheet.Training))
        {
            SliderPoint = n * (RangeMax - RangeMin);
            if (Div != 0)
            {
                SliderPoint /= Div;
            }
            SliderPoint += RangeMin;
            SliderPoint = Mathf.Clamp(SliderPoint, MinPoint, DivSum);

            // We need to calculate the correct number of points used because ignored points can't be reused. Else we could
            // edit a skill until find 2 or 3 points, then removing the skill with the last 1 point and we got 3 free points
            float LastPoint = CPlayerBnk.GetExponentialPoint(InitialPoint);
            while (true)
            {
                float Tmp = CPlayerBnk.GetExponentialPoint(SliderPoint);
                DiffExp = Tmp - LastPoint;
                if (DiffExp <= Experience)
                {
                    break;
                }
                SliderPoint -= 1;
            }
            NewSkill = SliderPoint + MagicPointDec;
        }
        else
        {
            // Linear case: n is clamped first, then mapped to the range. For example, 0..100 over
            // 100 steps maps n 41 to 41, so the cost is 41 - 40 = 1.
            n = (int)Mathf.Clamp(n, MinPoint, DivSum);
            SliderPoint = n * (RangeMax - RangeMin);
            if (Div != 0)
            {
                SliderPoint /= Div;
            }
            SliderPoint += RangeMin;
            NewSkill = SliderPoint + MagicPointDec;
            if (CPlayerBnk.m_SkillTrainMode[SkillNum] == 2)
            {
                DiffExp = CPlayerBnk.GetExponentialPoint(SliderPoint) - CPlayerBnk.GetExponentialPoint(InitialPoint);
            }
            else
            {
                DiffExp = SliderPoint - InitialPoint;
            }
        }


        if (pSection != null)
        {
            if (EditSheet == ECharSheet.Training)
            {
                // For untrainable skills the cost is the change in distance from the bank's stored
                // skill, so moving back toward it refunds hours.
                if (CPlayerBnk.m_SkillTrainMode[SkillNum] <= 0)
                {
                    EditedBnk = CGame.m_Tour.GetHumanBnk(HumanNum % 4, -1);
                    DiffExp = Mathf.Abs(SliderPoint - EditedBnk.Skill[SkillNum]) - Mathf.Abs(InitialPoint - EditedBnk.Skill[SkillNum]);
                }
                // The spent points are converted to hours. For example, 7.5 hours left gives
                // ceil(1.25 - 0.01) = 2 days and minute 30, stored as "7:30" when the text form is
                // in use.
                CGame.m_Tour.m_TrainTe.NbTrainingHour -= DiffExp / CGame.m_Tour.m_TrainTe.PointByHour;
                CGame.m_Tour.m_TrainTe.NbTrainingDay = Mathf.Ceil(CGame.m_Tour.m_TrainTe.NbTrainingHour / 6 - 0.01f);
                int Minute = Mathf.FloorToInt((CGame.m_Tour.m_TrainTe.NbTrainingHour * 60) + 0.5f) % 60;

                if (CGame.m_Tour.m_TrainTe.Hour.Length > 0)
                {
                    CGame.m_Tour.m_TrainTe.Hour = string.Format("{0:D}:{1:D2}", (int)(CGame.m_Tour.m_TrainTe.NbTrainingHour + 0.05f), Minute);
                    CToo.m_Ini.SetValue("WT_Intern", "NbTrainingHour", CGame.m_Tour.m_TrainTe.Hour);
                }
                else
                {
                    CToo.m_Ini.SetValue("WT_Intern", "NbTrainingHour", CGame.m_Tour.m_TrainTe.NbTrainingHour);
                }

                CToo.m_Ini.SetValue("WT_Intern", "NbTrainingDay", CGame.m_Tour.m_TrainTe.NbTrainingDay);
                // The stored value is restored so the section is charged from its saved experience
                // rather than the hour-based budget.
                Experience = PrevExperience;
            }

            if ((EditSheet == ECharSheet.Creation && CPlayerBnk.m_SkillTrainMode[SkillNum] > 0) || EditSheet == ECharSheet.Training)
            {
                pSection.SetValue("Experience", Experience - DiffExp);
            }
            // TotalPoints is always written, but it is reduced only for trainable skills or in
            // training.
            if (CPlayerBnk.m_SkillTrainMode[SkillNum] > 0 || EditSheet == ECharSheet.Training)
            {
                Experience -= DiffExp;
            }

            pSection.SetValue("TotalPoints", Experience);
        }

        if (EditSheet == ECharSheet.FreeMode && pSection != null) // PLAYERTE
        {
            // Free-mode edits rebuild the player's stats from the edited section right away.
            m_Court.m_Player[HumanNum % 4].ResetStat(pSection.m_Name);
        }
        return NewSkill;
    }

    /// <summary>
    /// Restores every trainable skill that is below its pre-drop value. Range 0..100 over 100 steps
    /// makes n equal the target skill, and the cost is charged under the edit sheet currently set
    /// in the ini.
    /// </summary>
    internal static void AutoRetrain(CMenuItem.SAction Action)
    {
        CTooIni.CSection pSection = CToo.m_Ini.FindSection(Action.pCfg.GetString(0), false);
        int HumanNum = (int)Action.pCfg.GetValue(1);
        for (int Num = 0; Num < 42; Num++)
        {
            if (CPlayerBnk.m_SkillTrainMode[Num] <= 0)
            {
                continue;
            }
            float CurSkill = pSection.GetFloat(CPlayerBnk.m_SkillName[Num]);
            if (CurSkill < CGame.m_Tour.m_SkillBeforeDrop[Num])
            {
                float SkillGoal = TrainCfg(pSection, Num, CurSkill, (int)Mathf.Round(CGame.m_Tour.m_SkillBeforeDrop[Num]), 0f, 100f, 100f, HumanNum, 100f);
                pSection.SetValue(CPlayerBnk.m_SkillName[Num], SkillGoal);
            }
        }
    }

    internal static bool m_DoAfterAnim;
    internal static bool m_SaveReplaySnapShot;

    float m_MaxLoopWhenSkipping = 0;
    static CImage m_LoadingImage;
    /// <summary>
    /// Image tied to m_LoadingScene; LoadScene releases it and clears it when a different scene
    /// starts loading.
    /// </summary>
    static CImage m_LoadingSceneImage;
    static bool m_Rematch;
    static bool m_ConnectionLostOnStart;

    internal static UnityWebRequest m_WwwCrash;
    internal static bool m_SendingCrashReport;
    internal static bool m_WaitingToSendCrashReport;
    private static CLoop.EReport m_CrashReportMode;
    internal static Thread m_TourThread;
    internal static bool m_TourThreadInDeepCall;
    internal static bool m_MainThreadEnded;
    internal static bool m_TourThreadEnded;
}
