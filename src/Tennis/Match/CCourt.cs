/*
 * Holds the state of one tennis court and match (score tables, serve roles, crowd and sound
 * timing, camera settings, 3D scene objects and statistics) as one part of a partial class. The
 * constructor sets up a default camera and numbers the four player slots. InitCam works out the
 * split-screen layout, scroll limits and side borders from the screen ratio and writes the border
 * values into the "Intern" ini section. LoadCourtTexture builds the folder path with AddCourtDir
 * and reloads or blends the ground texture when the file or the attrition level changes. It then
 * copies HUD positions into "Intern" and calls InitRendering. Uninit releases the players on every
 * call and, with Delete, frees the scene objects too; Dispose is Uninit(true).
 */
using UnityEngine;

internal partial class CCourt {
  /// <summary>
  /// Starts at e_GS_MatchEnded, so IsRunning reports false until some other code moves the state
  /// on.
  /// </summary>
  internal EGameState m_GameState = EGameState.e_GS_MatchEnded;
  internal EGameState m_GameStateBak;
  internal ESoundTe m_LastApplause;
  internal ESoundTe m_NextAnnouncement;
  internal int m_WaitTime;
  internal int m_ApplauseEndTime;
  internal int m_CrowdAttitude;
  internal int m_LastCrowdAttitude;
  internal int m_Match;
  internal int m_LastSet;
  internal int m_AnnounceLanguage;
  internal int m_Num;
  internal int m_ReboundSound;
  internal int m_SkidSound;
  internal int m_NbFrameForNetworkScore;
  internal int m_AddSimulTime;
  internal int m_GoingToAddSimulTime;
  internal int m_Frame;
  internal int m_PrevDrawTime = -1;
  internal int m_StressMinDiff;
  internal int m_WaitingForInjuryStatus;
  internal ECheat m_CheatMode;
  internal ESplitScreen m_SplitScreen;
  internal ESplitScreen m_OppositeSplitScreen;
  internal ETieInLastSet m_TieInLastSet;
  internal ESwapEnds m_WillSwapEnds;
  internal bool m_AutoPause = true;
  internal bool m_HandleDouble;
  internal bool m_CheckFaultForHelper;
  internal bool m_ServeVolleying;
  internal bool m_SwapChairUmpire;
  internal bool m_NwTiredness;
  internal bool m_DemoFromNetwork;
  internal bool m_NetworkGame;
  internal bool m_CrowdDisappointed;
  internal bool m_ApplauseCalled;
  internal bool m_Prediction;
  internal bool m_FinalPred;
  internal bool m_InPred;
  internal bool m_LerpPos;
  internal bool m_SavePlayerPrevState;
  internal bool m_WhiteOutfit;
  internal bool m_BlinkTime;
  internal bool m_DemoRecordDebug;
  internal bool m_ExtraDebug;
  internal bool m_HideDangerZone;
  internal bool m_JustGotInjured;
  internal bool m_MatchTimeBlinking;
  internal bool m_WorldTourMatch;
  internal bool m_DavisMatch;
  internal bool m_DemoJustStarted;
  internal bool m_DemoMatchResumed;
  internal EImportantPoint m_ImportantPoint;
  internal float m_OverallPointTime;
  internal float m_HandleInjuryRisk;
  internal float m_PreviousAttrition;
  internal EControlMode m_NwControlMode;
  internal int m_NwPreview;
  internal int m_ForcePreview;
  internal int m_ShowServeImpact;
  internal SCam m_DefaultCam = new SCam();
  internal SCam m_Cam = new SCam();
  internal string m_CourtPath;
  internal string m_IniSection = string.Empty;
  internal string m_MatchTime;
  internal string m_MatchTimeBlink;
  internal string m_Trainer;
  internal string[] m_TeamName = new string[2];
  internal string[] m_TeamNameShort = new string[2];
  internal string m_PreviousGroundFile;
  internal CTooIni m_pCourtIni;
  internal CTooIni.CSection m_pCamSection;
  internal string m_pCustomHudName;
  internal string m_pChairUmpireName;
  internal string m_pLineJudgeChairName;
  internal CMenu m_pHudMenu;
  internal CMenu m_pHudAboveMenu;
  internal CMenu m_pHudCustom;
  internal CMenu m_pInGameAnnounce;
  internal CGameSys.CIniEntry m_pInternFxNum;
  internal CGameSys.CIniEntry m_pInternFxSubNum;
  internal Texture2D m_pCourtTex;
  internal bool[] m_DoubleTeam = new bool[2];
  internal int[] m_DoubleSwapReturnSide = new int[2];
  internal int m_GameType;
  internal int m_NbSet;
  internal int m_PlayerCfg;
  internal EServicePhase m_ServicePhase;
  internal int m_SetNum;
  internal int m_GameNum;
  internal int m_NbGamePerSet;
  internal int m_NbPointInTieBreak;
  internal int m_NbPointInMasterTieBreak;
  internal int m_ServiceNum;
  internal int m_Tie;
  internal int m_Returner;
  internal int m_Server;
  internal int m_ReturnerTeam;
  internal int m_ServerTeam;
  internal int m_ServerTie;
  internal int m_ReturnerTie;
  internal int[] m_Last = new int[7];
  /// <summary>
  /// Jagged table of five rows with two entries each, allocated up front so rows never need a null
  /// check.
  /// </summary>
  internal int[][] m_Score = CArray.New<int>(5, 2);
  internal int[][] m_ScoreTie = CArray.New<int>(5, 2);
  /// <summary>
  /// Read by IsTieBreakStart: two zeros here while m_Tie is nonzero mark the first point of a
  /// tie-break.
  /// </summary>
  internal int[] m_Points = new int[2];
  internal int m_GiveUp;
  internal int[] m_Set = new int[2];
  internal int[] m_SetTime = new int[6];
  internal int m_LastSetTime;
  internal int[] m_SetAddSimulTime = new int[6];
  internal int m_LastSetAddSimulTime;
  internal int m_SetBeforeGiveUp;
  internal int m_NbDeuce;
  internal int m_NbAiGame;
  internal int m_NbLagFrame;
  internal int m_CamAutoPlayer;
  internal int m_ShowHelperOnlyFor;
  internal int m_NbBreakPointSavedByAceInThisGame;
  internal int m_NbFrameToRestoreForm;
  internal int m_PlayingSurface;
  internal float m_HudInfoStartTime;
  internal float m_HudInfoShowTime;
  internal float m_HudInfoAppearTime;
  internal float m_CrowdVolume;
  internal float m_CrowdWahaVol;
  internal float m_GruntVolume;
  internal CTooFloat m_LastSpeed;
  internal CTooFloat m_ServiceSpeed;
  internal CTooFloat m_SurfaceSpeed;
  internal CTooFloat m_HiDeceleration;
  internal CTooFloat m_CounterBalance;
  internal CTooFloat m_RoundStress;
  internal CTooFloat m_BreathToForm;
  internal CTooFloat m_PlayingSurfaceAlt;
  internal CTooFloat m_ApplauseTime;
  internal CTooFloat m_CrowdWahaTime;
  internal CTooFloat m_PointTime;
  internal CTooFloat m_GruntTime;
  internal CTooFloat m_LastStrikeTime;
  internal CTooFloat m_MtRunAcceleration;
  internal CTooFloat m_MtRunMaxSpeed;
  internal CTooFloat m_MtRunAiAcceleration;
  internal CTooFloat m_MtRunAiMaxSpeed;
  internal CTooFloat m_TimeAtStartOfPoint;
  internal EHudInfo m_ServingInfo;
  internal EHudInfo m_PrevHudInfo;
  internal bool m_InvertPlayerOrder;
  internal bool m_DemoSaveForm;
  internal bool m_NetworkSendForm;
  internal bool m_GotBreakPoint;
  internal bool m_ResumedMatch;
  internal CStat[][] m_Stat = CArrayTe.NewCStat(6, 2);
  internal CStat[][] m_LastGameStat = CArrayTe.NewCStat(8, 2);
  internal CStat[] m_AiStat = CArray.New<CStat>(2);
  internal CStat[] m_PrevStat = CArray.New<CStat>(2);
  internal int[] m_LocalPlayer = new int[2];
  internal int[] m_DistantPlayer = new int[2];
  internal CBall m_Ball = new CBall();
  /// <summary>
  /// Not stored per court: the property reads the global CGameSys.m_NbPlayer on every access.
  /// </summary>
  internal static int m_NbPlayer { get { return CGameSys.m_NbPlayer; } }
  /// <summary>
  /// Always four slots, matching es_MaxPlayer; Uninit and InitCam loop over exactly four, and the
  /// constructor writes each slot's index into it.
  /// </summary>
  internal CPlayer[] m_Player = CArray.New<CPlayer>(4);
  internal CSpriteState[] m_SpriteState = CArray.New<CSpriteState>(18);
  internal CSide m_PlaySide = new CSide();
  internal UnityEngine.GameObject m_Line3d;
  internal CObject3D m_BallTrace;
  internal CObject3D m_BallPreview;
  internal CObject3D m_DangerZone;
  internal CObject3D m_BallShadow;
  internal CObject3D m_Net;
  internal CObject3D m_ChairUmpire;
  internal Transform m_ChairUmpireHead;
  internal Transform m_ChairUmpireNeck;
  internal Quaternion m_ChairUmpireHeadBaseRotation;
  internal Quaternion m_ChairUmpireNeckBaseRotation;
  internal Vector3 m_ChairUmpireHeadCurrentRotation;
  internal SObject[] m_AllObject;
  internal CObject3D[] m_BallBoy = new CObject3D[2];
  internal CObject3D[] m_BallBoyStand = new CObject3D[4];
  internal CObject3D[] m_CameraMan = new CObject3D[2];
  internal CObject3D[] m_LineJudge = new CObject3D[10];
  internal CObject3D[] m_LineJudgeChair = new CObject3D[4];
  internal CObject3D[] m_CrowdAnimated = new CObject3D[8];
  internal CAnimator[] m_LineJudgeAnimator = new CAnimator[10];
  internal CCrowdAnimator[] m_CrowdAnimator = new CCrowdAnimator[8];
  /// <summary>
  /// Four-level jagged array of 2x2x2x8 entries; Uninit walks each level by its Length and nulls
  /// every slot it frees.
  /// </summary>
  internal CObject3D[][][][] m_pCrowdType = CArray.New<CObject3D>(2, 2, 2, 8, false);
  internal CAnim3D[] m_NpcAnim = CArray.New<CAnim3D>(13);
  internal CStadium m_Stadium = new CStadium();
  internal SMouseAim m_MouseAim = new SMouseAim();
  /// <summary>
  /// Sized 32 by 2, the same as es_MaxBufferingFrame and es_MaxCourtSoundPerFrame.
  /// </summary>
  internal SSoundByFrame[][] m_SoundByFrame = CArrayTe.NewSSoundByFrame(32, 2);
  internal CSkin[] m_Skin = CArray.New<CSkin>(5);
  internal ECheat m_LastCheatCode;
  internal EFeminize m_Feminize;
  internal EDemoSpecialEvent m_DemoSpecialEvent;
  internal int m_Scoring;
  internal int m_Grunt;
  internal int m_GruntPan;
  internal int m_NbPrevBreakPoint;
  internal int m_BaseSoundNum;
  internal int m_NbCoachedPlayer;
  internal int m_CoachingValueChanged;
  internal ESkillMode m_SkillMode;
  internal ERestMode m_RestMode;
  internal bool m_CourtTexIsAnAsset;
  internal int m_LastScoringTeam;
  internal int m_Resynched;
  internal int m_DemoScoringTeam;
  internal int m_DemoAllowDebug;
  internal float m_ScaleU;
  internal float m_CamMulSide;
  internal float m_MaxScrollX;
  internal float m_BgScrollX;
  internal float m_WideBorder;
  internal const int es_NetWidthDoublesAdd = 137;
  internal const int es_GroundBaseLine = 1189;
  internal const int es_GroundServiceLine = 640;
  internal const int es_MaxPlayer = 4;
  internal const int es_MinY = 150;
  internal const int es_MaxY = 1800;
  internal const int es_MaxYforCamera = 1800;
  internal const int es_MaxX = 800;
  internal const int es_Court_MaxX = 1000;
  internal const int es_Court_MaxY = 2000;
  internal const int es_LineJudgeDepth = 1850;
  internal const int es_LineJudgeWidth = -845;
  internal const int es_MaxServePerMatch = 350;
  internal const int es_Stat_NbAiGame = 8;
  internal const int es_TrialCourt = 7;
  internal const int es_NbCrowdAnimGroup = 8;
  internal const int es_MaxBufferingFrame = 32;
  /// <summary>
  /// Equals es_MaxBufferingFrame minus one, so ANDing a frame counter with it wraps into 32 slots;
  /// frame 35 &amp; 31 gives slot 3.
  /// </summary>
  internal const int es_BufferingFrameMask = 31;
  internal const int es_MaxCourtSoundPerFrame = 2;
  internal const int es_MaxPlayerSoundPerFrame = 2;
  internal const int es_Net_PoleWidth = 10;
  internal const float es_MinSideDistToRotate = 50;
  internal const float es_MarkZf = 0.4f;
  internal const float es_MouseAimZ = 0.8f;
  internal const float es_NonDecalHeight = 0.6f;
  internal const float es_ShadowHeight = 0.5f;
  internal const int es_MaxAnimSection = 2;
  static UnityEngine.AssetBundle m_2dBackgroundBundle;
  internal int m_PointNum;
  internal bool m_NeedToCheckCheatCode;
  internal ESkippingDemoPlay m_LastDemoSkip;
  const int es_MaxHtmlLogSize = 1048576;
  const string m_MatchStats_HtmlFooter = "</body>\n</html>\n";
  internal static string m_MphText;
  internal static string m_KmhText;
  const int es_GetDefaultLod = -111;
  const int es_MaxCamBorder = 250;
  const int es_MaxCamBorderPlayerDown = 15;
  static CObject3D m_PrevMouseAimShown;
  internal bool m_RenderResult = true;
  internal bool m_DemoResumeMatch;
  internal bool m_DemoHelperUpdated;

  /// <summary>
  /// InitCam copies m_DefaultCam into m_Cam whenever split screen is off, so these values are the
  /// single-view starting camera.
  /// </summary>
  internal CCourt() {
    m_AutoPause = true;
    // Camera per default
    m_DefaultCam.Angle = 0.3008f;
    m_DefaultCam.Height = 885;
    m_DefaultCam.Dist = 3088;
    m_DefaultCam.Focal = 1.4356f;
    m_DefaultCam.RenderSide.Set(1);
    // init player num
    for (int Idx = 0; Idx < 4; Idx++) {
      m_Player[Idx].m_Num = Idx;
    }
    m_HiDeceleration = 1;
  }

  /// <summary>
  /// Treats EImportantPoint as bit flags: the result is true if any bit of Type is set, so a
  /// combined mask matches when any one of its flags is present.
  /// </summary>
  internal bool Is(EImportantPoint Type) {
    return (m_ImportantPoint & Type) != 0;
  }

  /// <summary>
  /// True only when a tie-break is active and neither side has a point yet; m_Tie 1 with points 0
  /// and 0 gives true, and points 1 and 0 give false.
  /// </summary>
  internal bool IsTieBreakStart() {
    return (m_Tie != 0) && ((m_Points[0] == 0) && (m_Points[1] == 0));
  }

  internal void Dispose() {
    Uninit(true);
  }

  internal bool IsRunning() {
    return m_GameState != EGameState.e_GS_MatchEnded;
  }

  /// <summary>
  /// With Delete false, only the players are released (with Uninit(false)) and the court assets
  /// stay loaded for reuse. With Delete true, the textures, crowd, NPC animations, court objects
  /// and skins are freed as well.
  /// </summary>
  internal void Uninit(bool Delete = false) {
    int i;
    if (Delete) {
      m_pCourtIni = null;
      CToo.Free(ref m_pCourtTex, m_CourtTexIsAnAsset);
      m_Stadium.Uninit();
      for (i = 0; i < m_pCrowdType.Length; i++) {
        for (int j = 0; j < m_pCrowdType[i].Length; j++) {
          for (int k = 0; k < m_pCrowdType[i][j].Length; k++) {
            for (int l = 0; l < m_pCrowdType[i][j][k].Length; l++) {
              if (m_pCrowdType[i][j][k][l] != null) {
                m_pCrowdType[i][j][k][l].Uninit();
                m_pCrowdType[i][j][k][l] = null;
              }
            }
          }
        }
      }
      for (i = 0; i < m_CrowdAnimated.Length; i++) {
        if (m_CrowdAnimated[i] != null) {
          m_CrowdAnimated[i].Uninit();
          m_CrowdAnimated[i] = null;
        }
      }
      // These entries come preallocated from CArray.New, so each one is uninitialised in place and
      // never set to null.
      for (i = 0; i < m_NpcAnim.Length; i++) {
        m_NpcAnim[i].Uninit();
      }
      if (m_Line3d != null) {
        CToo.Destroy(ref m_Line3d);
        CToo.Destroy(ref m_CourtLine[0]);
        CToo.Destroy(ref m_CourtLine[1]);
      }
      // m_BallTrace guards the whole group of court objects. Setting it to null makes a second
      // Uninit(true) skip this block, which matters because m_Ball and the others are already null
      // by then.
      if (m_BallTrace != null) {
        m_DangerZone.Uninit();
        m_DangerZone = null;
        m_BallTrace.Uninit();
        m_BallTrace = null;
        m_BallPreview.Uninit();
        m_BallPreview = null;
        m_Net.Uninit();
        m_Net = null;
        m_ChairUmpire.Uninit();
        m_ChairUmpire = null;
        m_Ball.Uninit();
        m_Ball = null;
        m_BallShadow.Uninit();
        m_BallShadow = null;
        for (i = 0; i < 2; i++) {
          if (m_BallBoy[i] != null) {
            m_BallBoy[i].Uninit();
          }
          if (m_CameraMan[i] != null) {
            m_CameraMan[i].Uninit();
          }
        }
        for (i = 0; i < 4; i++) {
          if (m_BallBoyStand[i] != null) {
            m_BallBoyStand[i].Uninit();
          }
          m_LineJudgeChair[i].Uninit();
        }
        CArray.Clear(m_LineJudgeAnimator);
        CArray.Clear(m_CrowdAnimator);
      }
    }
    for (i = 0; i < 4; i++) {
      m_Player[i].Uninit(Delete);
    }
    // Skins are released only on full deletion; a plain Uninit keeps them for the next match.
    if (Delete) {
      for (i = 0; i < 5; i++) {
        m_Skin[i].Uninit();
      }
    }
  }

  internal void InitCam(bool Update = false) {
    // Bitmask of the sides that have a local human: even player slots set bit 0 and odd slots set
    // bit 1. Remote humans in an online game are skipped. For example, humans in slots 0 and 1
    // give 1|2 = 3, meaning both sides are local.
    int PlayerCount = 0;
    for (int i = 0; i < 4; i++) {
      if (m_Player[i].m_Info.Soul == ESoul.e_Human) {
        if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress && m_Player[i].m_Distant) {
          continue;
        }
        PlayerCount |= 1 << (i & 1);
      }
    }
    m_Stadium.m_NeedClearingFor2d = false;
    // The non-3D stadium modes can't use camera modes from e_Replay upward, so such a mode is
    // reset to e_Standard.
    if (m_Stadium.m_Mode != EStadiumMode.e_3d && CGameTe.m_pCameraMode.GetInt() >= (int) ECameraMode.e_Replay) {
      CGameTe.m_pCameraMode.SetValue((double) ECameraMode.e_Standard);
    }
    int SplitScreen = CGameTe.m_pSplitScreen.GetInt();
    // While a demo is being recorded, split-screen setting 1 is treated as off; setting 2 still
    // forces split screen.
    if (CGameSys.m_DemoMode == EDemoMode.e_Recording && SplitScreen == 1) {
      SplitScreen = 0;
    }
    // Split screen is on for setting 2, or for setting 1 when both sides have a local human. In
    // the setting-1 case, an online game also needs CoopDouble().
    bool Active = ((SplitScreen == 2) || ((SplitScreen == 1) && (PlayerCount == 3) && (CNetworkSys.m_Status != CNetworkSys.EStatus.e_InProgress || CoopDouble())));
    const float RefRatio = 4f / 3f;
    float LogicalWidthOfCourt = 640f;
    // This is a width in logical units, not a ratio: 640 scaled by the court's 2D aspect relative
    // to 4:3. A court aspect of exactly 4/3 gives 640.
    float AspectRatio = LogicalWidthOfCourt * m_Stadium.Get2dCourtAspectRatio() / RefRatio;
    // On a 16:9 screen this gives (4/3)/(16/9) = 0.75. Split screen halves it to 0.375, because
    // each view is half as tall and so relatively wider.
    m_ScaleU = RefRatio / CGui.m_Ratio;
    if (Active) {
      m_ScaleU *= 0.5f;
    }
    // Values within 0.001 of 1 are snapped to exactly 1, so a 4:3 screen gets no border or scroll
    // from rounding noise.
    if (Mathf.Abs(m_ScaleU - 1) < 0.001f) {
      m_ScaleU = 1;
    }
    float VisibleWidth = LogicalWidthOfCourt / m_ScaleU;
    // With m_ScaleU 0.75, VisibleWidth is 853.33 and each side border is (853.33 - 640) / 2 =
    // 106.67. A screen narrower than 4:3 makes the border negative.
    m_WideBorder = (VisibleWidth - LogicalWidthOfCourt) / 2f;
    // On screens at least as wide as 4:3, the scroll limit is half of the court width that doesn't
    // fit, clamped at zero. For example, AspectRatio 640 against VisibleWidth 853.33 gives a limit
    // of 0 and m_BgScrollX -106.67.
    if (m_ScaleU <= 1f) {
      m_MaxScrollX = Mathf.Max(0f, (AspectRatio - VisibleWidth) / 2f);
      m_BgScrollX = (AspectRatio - VisibleWidth) / 2f;
    } else {
      // On narrower screens the court width is scaled up instead. At a 1:1 ratio, m_ScaleU is
      // 1.333 and 640 × 1.333 = 853.33, so (853.33 - 640) / 2 = 106.67, floored to 106.
      m_MaxScrollX = Mathf.Floor((AspectRatio * m_ScaleU - LogicalWidthOfCourt) / 2f);
      m_BgScrollX = (AspectRatio * m_ScaleU - LogicalWidthOfCourt) / 2f;
    }
    // Scroll limits under half a unit are treated as no scroll at all.
    if (Mathf.Abs(m_MaxScrollX) < 0.5f) {
      m_MaxScrollX = 0f;
    }
    // These values go into the "Intern" ini section so that ini-driven layout can read them. Left
    // and Right are the x coordinates of the visible edges; a border of 106.67 gives -106.67 and
    // 746.67. WideBorderNeg is nonzero only on narrow screens.
    CToo.m_Ini.SetValue("Intern", "WideBorder", (double) m_WideBorder);
    CToo.m_Ini.SetValue("Intern", "WideBorderNeg", (double) Mathf.Min(0f, m_WideBorder));
    CToo.m_Ini.SetValue("Intern", "WideBorderLeft", (double) -m_WideBorder);
    CToo.m_Ini.SetValue("Intern", "WideBorderRight", (double) (LogicalWidthOfCourt + m_WideBorder));
    if (Active) {
      m_SplitScreen = ESplitScreen.e_Yes;
      CGameTe.m_CamSplit3D[1].SetActive(true);
      // The closer split-screen camera values apply only in 3D or with a custom camera; otherwise
      // m_Cam keeps whatever it held before.
      if (m_Stadium.m_Mode == EStadiumMode.e_3d || CToo.m_Ini.GetBool("Camera", "Custom", false)) {
        m_Cam.Angle = 0.1492f;
        m_Cam.Height = 459;
        m_Cam.Dist = 3293;
        m_Cam.Focal = 1.4859f;
      }
      bool SplitScreenSwap = CToo.m_Ini.GetBool("Game", "SplitScreenSwap", false);
      for (int i = 0; i < 2; i++) {
        CCamTe Cam = CGameTe.m_CamSplit3D[i];
        // Unity viewport rects start at the bottom-left, so camera 0 draws the lower half and
        // camera 1 the upper half.
        Cam.m_UnityCam.rect = (i == 0) ? new Rect(0, 0, 1, 0.5f) : new Rect(0, 0.5f, 1, 0.5f);
        Cam.m_Pos.y = m_Cam.Height;
        Cam.m_Ang.x = -m_Cam.Angle;
        // Camera 0 sits at -Dist and camera 1 at +Dist, and SplitScreenSwap exchanges them. A
        // camera on the positive side is turned by PI so that it still faces the court.
        Cam.m_Pos.z = ((i != 0) != SplitScreenSwap) ? m_Cam.Dist : -m_Cam.Dist;
        Cam.m_Ang.y = 0;
        if (Cam.m_Pos.z > 0) {
          Cam.m_Ang.y += Mathf.PI;
        }
        if (Cam.m_2d) {
          Cam.m_MaxUnzoom = 1.5140024f;
        }
        CGameTe.UpdateCam3d(Cam, CGameTe.m_Cam3D.m_Height * 0.2f, CGameTe.m_Cam3D.m_Aperture);
        Cam.m_FollowMode = (EFollowMode) CToo.m_Ini.GetInt("Camera", "FollowMode", (int) EFollowMode.e_Normal);
        Cam.ClampFor2d(m_Stadium);
      }
      // The 2D background is fitted to camera 0 only, even though both views are active.
      m_Stadium.AdaptBackground2d(CGameTe.m_CamSplit3D[0], true);
    } else {
      CCamTe Cam = CGameTe.m_Cam3D;
      // Single view: m_Cam goes back to the defaults and the second camera is turned off before
      // the main camera is updated.
      m_Cam.CopyFrom(m_DefaultCam);
      CGameTe.m_CamSplit3D[1].SetActive(false);
      if (!Update) {
        CGameTe.UpdateCam3d();
      }
      Cam.m_UnityCam.rect = new Rect(0, 0, 1, 1);
      // An online guest that is neither hosting nor in a coop double gets e_OppSide.
      if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress && !CNetworkSys.m_Hosting && !CoopDouble()) {
        m_SplitScreen = ESplitScreen.e_OppSide;
      } else {
        m_SplitScreen = ESplitScreen.e_No;
      }
      ECameraMode Mode = (ECameraMode) CGameTe.m_pCameraMode.GetInt();
      // A near-zero translation is taken to mean the camera is not panning sideways.
      bool Subjective = Mathf.Abs(Cam.m_Translation) < 0.1f;
      // On a full init, or in the subjective, third-person and non-panning modes, the yaw is reset
      // to face the court from whichever end the camera is on. Otherwise an Update keeps the
      // current yaw.
      if (!Update
        || (Mode == ECameraMode.e_Subjective || Mode == ECameraMode.e_3rdPerson
        || ((Mode <= default(ECameraMode) && Subjective))
        || (Mode == ECameraMode.e_Scrolling && Subjective))) {

        Cam.m_Ang.y = (Cam.m_Pos.z > 0) ? Mathf.PI : 0;
      }
      // m_Cam is read back from the live camera, replacing the defaults copied above. When Update
      // is true, UpdateCam3d was skipped, so these values reflect the camera's existing state.
      m_Cam.Focal = Cam.m_Focal;
      m_Cam.Height = Cam.m_Pos.y;
      m_Cam.Dist = Mathf.Abs(Cam.m_Pos.z);
      m_Cam.Angle = -Cam.m_BaseAngX;
      Cam.m_FollowMode = (EFollowMode) CToo.m_Ini.GetInt("Camera", "FollowMode", (int) EFollowMode.e_Normal);
      Cam.ClampFor2d(m_Stadium);
      m_Stadium.AdaptBackground2d(Cam, false);
      if (Cam.m_2d) {
        // Unzoom is never below 1. For example, a 16:9 view over a 4:3 court allows (16/9)/(4/3) =
        // 1.333.
        Cam.m_MaxUnzoom = Mathf.Max(1f, Cam.m_UnityCam.aspect / m_Stadium.Get2dCourtAspectRatio());
      }
    }
  }

  internal static string AddCourtDir(int Num) {
    int AutoNbBaseCourt = CToo.m_Ini.GetInt("Intern", "AutoNbBaseCourt", 8, true);
    // Numbers above the base-court count (default 8) map to custom folders counted from 1. With
    // the default, Num 10 gives "Courts/CustomCourt02/", while 8 still gives "Courts/Court08/".
    if (Num > AutoNbBaseCourt) {
      Num -= AutoNbBaseCourt;
      return "Courts/" + string.Format("CustomCourt{0:D2}/", Num);
    } else {
      return "Courts/" + string.Format("Court{0:D2}/", Num);
    }
  }

  internal void LoadCourtTexture() {
    // Trial builds always load court es_TrialCourt, whatever m_Num is.
    int Num = (CGameSys.m_Trial) ? CCourt.es_TrialCourt : m_Num;
    bool Tile = false;
    float Attrition = CToo.m_Ini.GetFloat(m_IniSection, "Attrition", 0f);
    string FileName = AddCourtDir(Num) + "Court";
    if (m_Stadium.m_Mode == EStadiumMode.e_3d) {
      FileName += "Tex";
    }
    Texture2D AttritionTex = null;
    string AttritionFileName = null;
    bool AttritionIsAnAsset = false;
    // An attrition of exactly 1 means the worn texture is used as it is, with no blending.
    bool AttritionWillBeUsed = Attrition == 1;

    if (Tile) {
      if (m_2dBackgroundBundle == null) {
        m_2dBackgroundBundle = CTooFile.LoadBundle("2d-Backgrounds", true);
      }
      CTooFile.SetBundle(m_2dBackgroundBundle, !CGameTe.GetCurrent().m_UseBundle);
    }
    // The worn "_used" texture is loaded only when there is no court texture yet, the file
    // changed, or a nonzero attrition differs from the last one applied.
    if (m_pCourtTex == null || FileName != m_PreviousGroundFile || (Attrition != 0 && !Mathf.Approximately(Attrition, m_PreviousAttrition))) {
      AttritionFileName = FileName + "_used";
      AttritionTex = CTooFile.LoadTexture(AttritionFileName, ref AttritionIsAnAsset, false, AttritionWillBeUsed);
    }
    // Rebuild when the texture is missing or the file changed, or when attrition changed and
    // either a worn texture exists or the previous attrition was nonzero. In that last case,
    // moving from 0.5 back to 0 skips the load above and still reaches the plain reload below.
    if (m_pCourtTex == null || FileName != m_PreviousGroundFile || (!Mathf.Approximately(Attrition, m_PreviousAttrition) && (AttritionTex != null || m_PreviousAttrition != 0))) {
      CToo.Free(ref m_pCourtTex, m_CourtTexIsAnAsset);
      m_PreviousGroundFile = FileName;
      if (Attrition != 0 && AttritionTex != null) {
        m_PreviousAttrition = Attrition;
        if (AttritionWillBeUsed) {
          m_pCourtTex = AttritionTex;
          if (!AttritionIsAnAsset) {
            m_pCourtTex.Apply(true, true);
          }
          m_CourtTexIsAnAsset = AttritionIsAnAsset;
        } else {
          m_pCourtTex = CTooFile.LoadTexture(FileName, ref m_CourtTexIsAnAsset, true);
          // Blending works per pixel, so both textures must match in size; on a mismatch a warning
          // is logged and the plain texture already loaded is kept.
          if (AttritionTex.width == m_pCourtTex.width && AttritionTex.height == m_pCourtTex.height) {
            Color32[] OriginalColors = m_pCourtTex.GetPixels32();
            Color32[] WornColors = AttritionTex.GetPixels32();
            for (int n = WornColors.Length, i = 0; i < n; i++) {
              // Each channel moves toward the worn colour by Attrition; at 0.5, channels of 200
              // and 100 give 150.
              OriginalColors[i] = Color32.Lerp(OriginalColors[i], WornColors[i], Attrition);
            }
            int width = AttritionTex.width;
            int height = AttritionTex.height;
            CToo.Free(ref m_pCourtTex, m_CourtTexIsAnAsset);
            CToo.Free(ref AttritionTex, AttritionIsAnAsset);
            // The blended result is a fresh RGB24 texture with mipmaps. It is compressed, then
            // made non-readable by Apply(true, true), and is owned here rather than being an
            // asset.
            m_pCourtTex = new Texture2D(width, height, TextureFormat.RGB24, true);
            m_pCourtTex.SetPixels32(OriginalColors);
            m_pCourtTex.Apply();
            m_pCourtTex.Compress(true);
            m_pCourtTex.Apply(true, true);
            m_CourtTexIsAnAsset = false;
          } else {
            Debug.LogWarningFormat("Can't do attrition on {0} with {1} because the dimensions don't match ({2}x{3} vs {4}x{5})", FileName, AttritionFileName, m_pCourtTex.width, m_pCourtTex.height, AttritionTex.width, AttritionTex.height);
          }
        }
      } else {
        // No attrition, or no worn texture: record 0 so that a later nonzero value triggers a
        // reload.
        m_PreviousAttrition = 0f;
      }
      // Fallback for the paths that produced no texture, such as a rebuild with no worn texture.
      if (m_pCourtTex == null) {
        m_pCourtTex = CTooFile.LoadTexture(FileName, ref m_CourtTexIsAnAsset, true, true, true);
      }
    }
    if (Tile) {
      CTooFile.ClearBundle();
    }
    // m_pCourtIni must already be loaded. The HUD positions are copied into "Intern" with these
    // fallbacks before InitRendering runs.
    m_pCamSection = m_pCourtIni.FindSection("Camera", false, false);
    CToo.m_Ini.SetValue("Intern", "InfoX", m_pCourtIni.GetDouble("HUD", "InfoX", 320d));
    CToo.m_Ini.SetValue("Intern", "InfoY", m_pCourtIni.GetDouble("HUD", "InfoY", 0.5));
    CToo.m_Ini.SetValue("Intern", "ServeX", m_pCourtIni.GetDouble("HUD", "ServeX", 90.5));
    CToo.m_Ini.SetValue("Intern", "ServeY", m_pCourtIni.GetDouble("HUD", "ServeY", 15d));
    CToo.m_Ini.SetValue("Intern", "TimeX", m_pCourtIni.GetDouble("HUD", "TimeX", 537d));
    CToo.m_Ini.SetValue("Intern", "TimeY", m_pCourtIni.GetDouble("HUD", "TimeY", 59d));
    InitRendering();
  }

  internal void SetSkin(CObject3D Obj, ESkin Skin, string Entry, string DefaultSkin = null) {
    // The enum value picks the skin slot, and the stadium's ini section supplies the entry that
    // Set reads.
    m_Skin[(int) Skin].Set(Obj, m_Stadium.m_IniSection, Entry, DefaultSkin);
  }
}
