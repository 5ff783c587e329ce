/*
 * Copies simulation state from one court, with its ball and players, into another court through
 * extension methods on each type, leaving Dst with the same values Src held. CopyPredInit is the
 * setup pass: it runs the full per-player copy, adds per-player IK and animation values, and
 * copies the court's scene objects. CopyPred on the court copies match, score, statistics, ball
 * and player state, and calls down into the ball, player, sprite, side, stat, mouse-aim and
 * sound-slot copies, which call the smaller copies for their own nested members. Arrays go element
 * by element into the destination's existing arrays, so each source array must be at least as long
 * as its destination, while other fields are assigned directly. A static flag refuses a court copy
 * that starts while another court copy is still running.
 */
using UnityEngine;

/// <summary>
/// Holds only static extension methods and the shared re-entry flag, so every method here reads
/// from its second argument and writes into the object it extends.
/// </summary>
internal static class CPredictionCopy
{
    /// <summary>
    /// Setup copy for a whole court: each player slot gets CopyPredInit, whatever its soul, and
    /// then the scene objects (ball boy and stand, net, umpire and head/neck bones, camera man,
    /// line judge, crowd, animators, object list, NPC animation and stadium) are assigned from Src.
    /// It copies none of the match, score or ball state, which is left to CopyPred(CCourt).
    /// </summary>
    static internal void CopyPredInit(this CCourt Dst, CCourt Src)
    {
        // The loop is bounded by Dst's player count and reads Src with the same index, so Src must
        // have at least as many players, or the indexing throws.
        for (int i = 0; i < Dst.m_Player.Length; i++)
            Dst.m_Player[i].CopyPredInit(Src.m_Player[i]);
        // Scene members are assigned straight across, with no per-member copy method like the
        // players get above.
        Dst.m_BallBoy = Src.m_BallBoy;
        Dst.m_BallBoyStand = Src.m_BallBoyStand;
        Dst.m_Net = Src.m_Net;
        Dst.m_ChairUmpire = Src.m_ChairUmpire;
        Dst.m_ChairUmpireHead = Src.m_ChairUmpireHead;
        Dst.m_ChairUmpireNeck = Src.m_ChairUmpireNeck;
        // The umpire's base head and neck rotations and the current head rotation are taken
        // together, so Dst keeps the same rest pose and the same offset from it as Src.
        Dst.m_ChairUmpireHeadBaseRotation = Src.m_ChairUmpireHeadBaseRotation;
        Dst.m_ChairUmpireNeckBaseRotation = Src.m_ChairUmpireNeckBaseRotation;
        Dst.m_ChairUmpireHeadCurrentRotation = Src.m_ChairUmpireHeadCurrentRotation;
        Dst.m_CameraMan = Src.m_CameraMan;
        Dst.m_LineJudge = Src.m_LineJudge;
        Dst.m_LineJudgeChair = Src.m_LineJudgeChair;
        // Crowd type and crowd animator are copied along with the animated crowd, so all three
        // describe the same crowd in Dst.
        Dst.m_CrowdAnimated = Src.m_CrowdAnimated;
        Dst.m_LineJudgeAnimator = Src.m_LineJudgeAnimator;
        Dst.m_CrowdAnimator = Src.m_CrowdAnimator;
        Dst.m_pCrowdType = Src.m_pCrowdType;
        Dst.m_AllObject = Src.m_AllObject;
        Dst.m_NpcAnim = Src.m_NpcAnim;
        Dst.m_Stadium = Src.m_Stadium;
    }

    /// <summary>
    /// Setup copy for one player: runs the full CopyPred, then, only for a player whose soul is not
    /// e_None, fills in the IK, heel, impact and scaling values and resets interpolation. For a
    /// player with soul e_None it copies exactly what CopyPred copies and nothing more.
    /// </summary>
    static internal void CopyPredInit(this CPlayer Dst, CPlayer Src)
    {
        // This must run first: the block below reads Dst.m_Transform and Dst.m_Info, and both have
        // just been assigned from Src here.
        Dst.CopyPred(Src);
        // The check reads Dst's info after m_Info.CopyPred has run, so it decides on the player
        // being set up and not on a separate flag.
        if (Dst.m_Info.Soul != ESoul.e_None)
        {
            Dst.SaveBoth();
            // m_PrevPredPos was already copied from Src inside CopyPred; here it is replaced by
            // the local position read through the m_Transform that CopyPred just assigned.
            Dst.m_PrevPredPos = Dst.m_Transform.localPosition;
            Dst.m_ScalingForAnim = Src.m_ScalingForAnim;
            Dst.m_HandBounceScale = Src.m_HandBounceScale;
            Dst.m_FullBodyIK = Src.m_FullBodyIK;
            Dst.m_PlantHeel = Src.m_PlantHeel;
            Dst.m_OnImpact = Src.m_OnImpact;
            Dst.m_CurrentAnimIK = Src.m_CurrentAnimIK;
            Dst.m_ScalingForAnim = Src.m_ScalingForAnim;
            Dst.m_HandBounceScale = Src.m_HandBounceScale;
            // m_SkinMeshLayer was assigned from Src inside CopyPred; this sets its m_Player to Dst
            // so the layer refers to the player being set up.
            Dst.m_SkinMeshLayer.m_Player = Dst;
            // Cleared so that the next frame of the set-up player is interpolated as normal.
            Dst.m_DontInterpolateNextFrame = false;
            // Pelvis base position and rotation are taken from Src's IK so both players share the
            // same pelvis reference pose.
            Dst.m_IK.m_PelvisBasePos = Src.m_IK.m_PelvisBasePos;
            Dst.m_IK.m_PelvisBaseRot = Src.m_IK.m_PelvisBaseRot;
            // Replaces the m_CurrentAnimIK value copied a few lines above, so every initialized
            // player with a soul starts with es_None.
            Dst.m_CurrentAnimIK = EAnimation.es_None;
            // The base head rotation for IK is copied last; with the pelvis values it completes
            // the IK reference pose.
            Dst.m_IkHeadBaseRotation = Src.m_IkHeadBaseRotation;
        }
    }

    /// <summary>
    /// Shared by every court because it is static. It is true while any CopyPred(CCourt) call is in
    /// progress, and CopyPred(CCourt) is the only method that sets or clears it.
    /// </summary>
    static private bool m_InCopy = false;
    /// <summary>
    /// Per-update court copy: match flow and timers, match configuration, score and statistics
    /// tables, sound and HUD values, the ball, every player whose Src soul is not e_None, sprite
    /// states, play side, camera scroll and display flags, mouse aim and per-frame sound slots.
    /// Re-entry is refused through m_InCopy.
    /// </summary>
    static internal void CopyPred(this CCourt Dst, CCourt Src)
    {
        // A second CopyPred(CCourt) started while one is running, on any pair of courts, logs the
        // error and returns with Dst left as it was.
        if (m_InCopy)
        {
            Debug.LogError("CPredictionCopy infinite recursion detected !\n");
            return;
        }

        // Set before any field is touched, so a nested call made during the copy is refused by the
        // check above.
        m_InCopy = true;

        // Plain fields are assigned one by one; match state, flags, timers, configuration
        // references and HUD/ini references all follow this pattern down to the table copies.
        Dst.m_GameState = Src.m_GameState;
        Dst.m_GameStateBak = Src.m_GameStateBak;
        Dst.m_LastApplause = Src.m_LastApplause;
        Dst.m_NextAnnouncement = Src.m_NextAnnouncement;
        Dst.m_WaitTime = Src.m_WaitTime;
        Dst.m_ApplauseEndTime = Src.m_ApplauseEndTime;
        Dst.m_CrowdAttitude = Src.m_CrowdAttitude;
        Dst.m_LastCrowdAttitude = Src.m_LastCrowdAttitude;
        // m_Match is assigned directly, with no nested copy method.
        Dst.m_Match = Src.m_Match;
        Dst.m_LastSet = Src.m_LastSet;
        Dst.m_AnnounceLanguage = Src.m_AnnounceLanguage;
        Dst.m_Num = Src.m_Num;
        Dst.m_ReboundSound = Src.m_ReboundSound;
        Dst.m_SkidSound = Src.m_SkidSound;
        Dst.m_NbFrameForNetworkScore = Src.m_NbFrameForNetworkScore;
        Dst.m_AddSimulTime = Src.m_AddSimulTime;
        Dst.m_GoingToAddSimulTime = Src.m_GoingToAddSimulTime;
        Dst.m_Frame = Src.m_Frame;
        Dst.m_StressMinDiff = Src.m_StressMinDiff;
        Dst.m_WaitingForInjuryStatus = Src.m_WaitingForInjuryStatus;
        Dst.m_CheatMode = Src.m_CheatMode;
        Dst.m_SplitScreen = Src.m_SplitScreen;
        Dst.m_OppositeSplitScreen = Src.m_OppositeSplitScreen;
        Dst.m_TieInLastSet = Src.m_TieInLastSet;
        Dst.m_WillSwapEnds = Src.m_WillSwapEnds;
        Dst.m_AutoPause = Src.m_AutoPause;
        Dst.m_HandleDouble = Src.m_HandleDouble;
        Dst.m_CheckFaultForHelper = Src.m_CheckFaultForHelper;
        Dst.m_ServeVolleying = Src.m_ServeVolleying;
        Dst.m_SwapChairUmpire = Src.m_SwapChairUmpire;
        Dst.m_NwTiredness = Src.m_NwTiredness;
        Dst.m_DemoFromNetwork = Src.m_DemoFromNetwork;
        Dst.m_NetworkGame = Src.m_NetworkGame;
        Dst.m_CrowdDisappointed = Src.m_CrowdDisappointed;
        Dst.m_ApplauseCalled = Src.m_ApplauseCalled;
        // The prediction flags m_Prediction, m_FinalPred and m_InPred are copied like any other
        // field, so Dst takes the same prediction mode Src is in.
        Dst.m_Prediction = Src.m_Prediction;
        Dst.m_FinalPred = Src.m_FinalPred;
        Dst.m_InPred = Src.m_InPred;
        Dst.m_LerpPos = Src.m_LerpPos;
        Dst.m_SavePlayerPrevState = Src.m_SavePlayerPrevState;
        Dst.m_WhiteOutfit = Src.m_WhiteOutfit;
        Dst.m_BlinkTime = Src.m_BlinkTime;
        Dst.m_DemoRecordDebug = Src.m_DemoRecordDebug;
        Dst.m_ExtraDebug = Src.m_ExtraDebug;
        Dst.m_HideDangerZone = Src.m_HideDangerZone;
        Dst.m_JustGotInjured = Src.m_JustGotInjured;
        Dst.m_MatchTimeBlinking = Src.m_MatchTimeBlinking;
        Dst.m_WorldTourMatch = Src.m_WorldTourMatch;
        Dst.m_DavisMatch = Src.m_DavisMatch;
        Dst.m_DemoJustStarted = Src.m_DemoJustStarted;
        Dst.m_DemoMatchResumed = Src.m_DemoMatchResumed;
        Dst.m_ImportantPoint = Src.m_ImportantPoint;
        Dst.m_OverallPointTime = Src.m_OverallPointTime;
        Dst.m_HandleInjuryRisk = Src.m_HandleInjuryRisk;
        Dst.m_PreviousAttrition = Src.m_PreviousAttrition;
        Dst.m_NwControlMode = Src.m_NwControlMode;
        Dst.m_NwPreview = Src.m_NwPreview;
        Dst.m_ForcePreview = Src.m_ForcePreview;
        Dst.m_ShowServeImpact = Src.m_ShowServeImpact;
        Dst.m_DefaultCam = Src.m_DefaultCam;
        Dst.m_Cam = Src.m_Cam;
        Dst.m_CourtPath = Src.m_CourtPath;
        Dst.m_IniSection = Src.m_IniSection;
        Dst.m_MatchTime = Src.m_MatchTime;
        Dst.m_MatchTimeBlink = Src.m_MatchTimeBlink;
        Dst.m_Trainer = Src.m_Trainer;
        Dst.m_PreviousGroundFile = Src.m_PreviousGroundFile;
        Dst.m_TeamName = Src.m_TeamName;
        Dst.m_TeamNameShort = Src.m_TeamNameShort;
        Dst.m_pCourtIni = Src.m_pCourtIni;
        Dst.m_pCamSection = Src.m_pCamSection;
        Dst.m_pCustomHudName = Src.m_pCustomHudName;
        Dst.m_pHudMenu = Src.m_pHudMenu;
        Dst.m_pHudAboveMenu = Src.m_pHudAboveMenu;
        Dst.m_pHudCustom = Src.m_pHudCustom;
        Dst.m_pInGameAnnounce = Src.m_pInGameAnnounce;
        Dst.m_pInternFxNum = Src.m_pInternFxNum;
        Dst.m_pInternFxSubNum = Src.m_pInternFxSubNum;
        Dst.m_pCourtTex = Src.m_pCourtTex;
        // Match format values (game type, number of sets, games per set, tie-break lengths) come
        // before server, returner and score fields, keeping configuration and current score
        // together.
        Dst.m_GameType = Src.m_GameType;
        Dst.m_NbSet = Src.m_NbSet;
        Dst.m_PlayerCfg = Src.m_PlayerCfg;
        Dst.m_ServicePhase = Src.m_ServicePhase;
        Dst.m_SetNum = Src.m_SetNum;
        Dst.m_GameNum = Src.m_GameNum;
        Dst.m_NbGamePerSet = Src.m_NbGamePerSet;
        Dst.m_NbPointInTieBreak = Src.m_NbPointInTieBreak;
        Dst.m_NbPointInMasterTieBreak = Src.m_NbPointInMasterTieBreak;
        Dst.m_ServiceNum = Src.m_ServiceNum;
        Dst.m_Tie = Src.m_Tie;
        Dst.m_DoubleTeam = Src.m_DoubleTeam;
        // Array.Copy writes into Dst's own array rather than replacing it, so Dst keeps a separate
        // array; the length used is Dst's, and Src must be at least that long.
        System.Array.Copy(Src.m_DoubleSwapReturnSide, Dst.m_DoubleSwapReturnSide, Dst.m_DoubleSwapReturnSide.Length);
        Dst.m_Returner = Src.m_Returner;
        Dst.m_Server = Src.m_Server;
        Dst.m_ReturnerTeam = Src.m_ReturnerTeam;
        Dst.m_ServerTeam = Src.m_ServerTeam;
        Dst.m_ServerTie = Src.m_ServerTie;
        Dst.m_ReturnerTie = Src.m_ReturnerTie;
        Dst.m_GiveUp = Src.m_GiveUp;
        // m_Last and the arrays below follow the same Array.Copy pattern, copying Dst's length of
        // values from the start of Src's array.
        System.Array.Copy(Src.m_Last, Dst.m_Last, Dst.m_Last.Length);
        // Score tables are jagged: each row is copied separately with the row length from Dst.
        // With, for example, 2 rows of 5, the loop makes 2 Array.Copy calls moving 10 values in
        // all.
        for (int i = 0; i < Dst.m_Score.Length; i++)
            System.Array.Copy(Src.m_Score[i], Dst.m_Score[i], Dst.m_Score[i].Length);
        // The tie-break score table uses the same row-by-row copy as m_Score.
        for (int i = 0; i < Dst.m_ScoreTie.Length; i++)
            System.Array.Copy(Src.m_ScoreTie[i], Dst.m_ScoreTie[i], Dst.m_ScoreTie[i].Length);
        // Points, sets, set times and extra simulation time per set are flat arrays copied into
        // Dst's existing storage.
        System.Array.Copy(Src.m_Points, Dst.m_Points, Dst.m_Points.Length);
        System.Array.Copy(Src.m_Set, Dst.m_Set, Dst.m_Set.Length);
        System.Array.Copy(Src.m_SetTime, Dst.m_SetTime, Dst.m_SetTime.Length);
        System.Array.Copy(Src.m_SetAddSimulTime, Dst.m_SetAddSimulTime, Dst.m_SetAddSimulTime.Length);
        Dst.m_LastSetTime = Src.m_LastSetTime;
        Dst.m_LastSetAddSimulTime = Src.m_LastSetAddSimulTime;
        Dst.m_SetBeforeGiveUp = Src.m_SetBeforeGiveUp;
        Dst.m_NbDeuce = Src.m_NbDeuce;
        Dst.m_NbAiGame = Src.m_NbAiGame;
        Dst.m_NbLagFrame = Src.m_NbLagFrame;
        Dst.m_CamAutoPlayer = Src.m_CamAutoPlayer;
        Dst.m_ShowHelperOnlyFor = Src.m_ShowHelperOnlyFor;
        Dst.m_NbBreakPointSavedByAceInThisGame = Src.m_NbBreakPointSavedByAceInThisGame;
        Dst.m_NbFrameToRestoreForm = Src.m_NbFrameToRestoreForm;
        Dst.m_PlayingSurface = Src.m_PlayingSurface;
        // Each stat row holds CStat objects; each object's own m_Stat array is copied. The inner
        // loop is bounded by Src's row length, so each Dst row must be at least as long as the
        // matching Src row.
        for (int i = 0; i < Dst.m_Stat.Length; i++)
        {
            CCourt.CStat[] Dt = Dst.m_Stat[i];
            CCourt.CStat[] Sc = Src.m_Stat[i];
            for (int j = 0, n = Sc.Length; j < n; j++)
                Dt[j].CopyPred(Sc[j]);
        }
        // Last-game statistics use the same two-level copy as m_Stat.
        for (int i = 0; i < Dst.m_LastGameStat.Length; i++)
        {
            CCourt.CStat[] Dt = Dst.m_LastGameStat[i];
            CCourt.CStat[] Sc = Src.m_LastGameStat[i];
            for (int j = 0, n = Sc.Length; j < n; j++)
                Dt[j].CopyPred(Sc[j]);
        }
        // AI and previous statistics are single rows of CStat, each copied through CStat.CopyPred.
        for (int i = 0; i < Dst.m_AiStat.Length; i++)
            Dst.m_AiStat[i].CopyPred(Src.m_AiStat[i]);
        for (int i = 0; i < Dst.m_PrevStat.Length; i++)
            Dst.m_PrevStat[i].CopyPred(Src.m_PrevStat[i]);
        // HUD timing, volumes, speeds, crowd and point times and run tuning values are plain
        // assignments.
        Dst.m_HudInfoStartTime = Src.m_HudInfoStartTime;
        Dst.m_HudInfoShowTime = Src.m_HudInfoShowTime;
        Dst.m_HudInfoAppearTime = Src.m_HudInfoAppearTime;
        Dst.m_CrowdVolume = Src.m_CrowdVolume;
        Dst.m_CrowdWahaVol = Src.m_CrowdWahaVol;
        Dst.m_GruntVolume = Src.m_GruntVolume;
        Dst.m_LastSpeed = Src.m_LastSpeed;
        Dst.m_ServiceSpeed = Src.m_ServiceSpeed;
        Dst.m_SurfaceSpeed = Src.m_SurfaceSpeed;
        Dst.m_HiDeceleration = Src.m_HiDeceleration;
        Dst.m_CounterBalance = Src.m_CounterBalance;
        Dst.m_RoundStress = Src.m_RoundStress;
        Dst.m_BreathToForm = Src.m_BreathToForm;
        Dst.m_PlayingSurfaceAlt = Src.m_PlayingSurfaceAlt;
        Dst.m_ApplauseTime = Src.m_ApplauseTime;
        Dst.m_CrowdWahaTime = Src.m_CrowdWahaTime;
        Dst.m_PointTime = Src.m_PointTime;
        Dst.m_TimeAtStartOfPoint = Src.m_TimeAtStartOfPoint;
        Dst.m_GruntTime = Src.m_GruntTime;
        Dst.m_LastStrikeTime = Src.m_LastStrikeTime;
        Dst.m_MtRunAcceleration = Src.m_MtRunAcceleration;
        Dst.m_MtRunMaxSpeed = Src.m_MtRunMaxSpeed;
        Dst.m_MtRunAiAcceleration = Src.m_MtRunAiAcceleration;
        Dst.m_MtRunAiMaxSpeed = Src.m_MtRunAiMaxSpeed;
        Dst.m_ServingInfo = Src.m_ServingInfo;
        Dst.m_PrevHudInfo = Src.m_PrevHudInfo;
        Dst.m_InvertPlayerOrder = Src.m_InvertPlayerOrder;
        Dst.m_DemoSaveForm = Src.m_DemoSaveForm;
        Dst.m_NetworkSendForm = Src.m_NetworkSendForm;
        Dst.m_GotBreakPoint = Src.m_GotBreakPoint;
        Dst.m_ResumedMatch = Src.m_ResumedMatch;
        Dst.m_DemoResumeMatch = Src.m_DemoResumeMatch;
        Dst.m_DemoHelperUpdated = Src.m_DemoHelperUpdated;
        Dst.m_CourtTexIsAnAsset = Src.m_CourtTexIsAnAsset;
        Dst.m_LastScoringTeam = Src.m_LastScoringTeam;
        Dst.m_Resynched = Src.m_Resynched;
        Dst.m_DemoScoringTeam = Src.m_DemoScoringTeam;
        Dst.m_DemoAllowDebug = Src.m_DemoAllowDebug;
        Dst.m_LastCheatCode = Src.m_LastCheatCode;
        Dst.m_Feminize = Src.m_Feminize;
        Dst.m_DemoSpecialEvent = Src.m_DemoSpecialEvent;
        Dst.m_Scoring = Src.m_Scoring;
        Dst.m_Grunt = Src.m_Grunt;
        Dst.m_GruntPan = Src.m_GruntPan;
        Dst.m_NbPrevBreakPoint = Src.m_NbPrevBreakPoint;
        Dst.m_BaseSoundNum = Src.m_BaseSoundNum;
        Dst.m_NbCoachedPlayer = Src.m_NbCoachedPlayer;
        Dst.m_CoachingValueChanged = Src.m_CoachingValueChanged;
        Dst.m_LocalPlayer = Src.m_LocalPlayer;
        Dst.m_DistantPlayer = Src.m_DistantPlayer;
        Dst.m_SkillMode = Src.m_SkillMode;
        Dst.m_RestMode = Src.m_RestMode;
        // The ball is copied with CBall.CopyPred, which covers its trajectory, rebound, trace,
        // interpolation and physics values.
        Dst.m_Ball.CopyPred(Src.m_Ball);
        // Only slots whose Src player has a soul other than e_None are copied. With two slots
        // where Src.m_Player[1] has e_None, slot 0 is copied and slot 1 keeps whatever Dst already
        // held.
        for (int i = 0; i < Dst.m_Player.Length; i++)
        {
            CPlayer P2 = Src.m_Player[i];
            if (P2.m_Info.Soul != ESoul.e_None)
                Dst.m_Player[i].CopyPred(P2);
        }
        // Each court sprite state is copied, including its animation-start record.
        for (int i = 0; i < Dst.m_SpriteState.Length; i++)
            Dst.m_SpriteState[i].CopyPred(Src.m_SpriteState[i]);
        // m_PlaySide goes through CRectangle.CopyPred, which copies its four edges into Dst's
        // rectangle.
        Dst.m_PlaySide.CopyPred(Src.m_PlaySide);
        Dst.m_ScaleU = Src.m_ScaleU;
        Dst.m_CamMulSide = Src.m_CamMulSide;
        Dst.m_MaxScrollX = Src.m_MaxScrollX;
        Dst.m_BgScrollX = Src.m_BgScrollX;
        Dst.m_WideBorder = Src.m_WideBorder;
        // Display flags and objects (3D lines, ball trace, preview, danger zone, shadow) are
        // assigned as they are.
        Dst.m_Line3d = Src.m_Line3d;
        Dst.m_BallTrace = Src.m_BallTrace;
        Dst.m_BallPreview = Src.m_BallPreview;
        Dst.m_DangerZone = Src.m_DangerZone;
        Dst.m_BallShadow = Src.m_BallShadow;
        // Mouse aim copies its objects, material, target and aiming flags through
        // SMouseAim.CopyPred.
        Dst.m_MouseAim.CopyPred(Src.m_MouseAim);
        // Per-frame sound slots are jagged like the stat tables: the outer loop uses Dst's length,
        // the inner one Src's row length, and each slot copies the asked, played and sub numbers.
        for (int i = 0; i < Dst.m_SoundByFrame.Length; i++)
        {
            SSoundByFrame[] Dt = Dst.m_SoundByFrame[i];
            SSoundByFrame[] Sc = Src.m_SoundByFrame[i];
            for (int j = 0, n = Sc.Length; j < n; j++)
                Dt[j].CopyPred(Sc[j]);
        }
        Dst.m_Skin = Src.m_Skin;
        Dst.m_PointNum = Src.m_PointNum;
        Dst.m_NeedToCheckCheatCode = Src.m_NeedToCheckCheatCode;
        Dst.m_LastDemoSkip = Src.m_LastDemoSkip;
        Dst.m_PrevDrawTime = Src.m_PrevDrawTime;

        // Clears the flag only when every step above completes; with no try/finally around the
        // body, if a copy step throws, m_InCopy stays true and later court copies log the error
        // and return.
        m_InCopy = false;
    }

    /// <summary>
    /// Copies a camera setting: angle, height, distance, focal value and render side.
    /// </summary>
    static internal void CopyPred(this CCourt.SCam Dst, CCourt.SCam Src)
    {
        Dst.Angle = Src.Angle;
        Dst.Height = Src.Height;
        Dst.Dist = Src.Dist;
        Dst.Focal = Src.Focal;
        Dst.RenderSide = Src.RenderSide;
        Dst.RenderSide.CopyPred(Src.RenderSide);
    }

    /// <summary>
    /// Copies the statistic values into Dst's existing m_Stat array; Src's array must be at least
    /// as long as Dst's.
    /// </summary>
    static internal void CopyPred(this CCourt.CStat Dst, CCourt.CStat Src)
    {
        System.Array.Copy(Src.m_Stat, Dst.m_Stat, Dst.m_Stat.Length);
    }

    /// <summary>
    /// Copies the ball's whole state: pose and spin, trajectory origin and speeds, rebound and
    /// trace data, side records, net contact, history buffers, physics coefficients, look-ahead
    /// steps, interpolation targets and rendering references.
    /// </summary>
    static internal void CopyPred(this CBall Dst, CBall Src)
    {
        // Position, rotation, spin axis and scaling come first, followed by starting and current
        // speed and spin, from which the rest of the trajectory values follow.
        Dst.m_Pos = Src.m_Pos;
        Dst.m_Quaternion = Src.m_Quaternion;
        Dst.m_SpinAxis = Src.m_SpinAxis;
        Dst.m_MeshRenderer = Src.m_MeshRenderer;
        Dst.m_Scaling = Src.m_Scaling;
        Dst.m_Trace = Src.m_Trace;
        Dst.m_Origin = Src.m_Origin;
        Dst.m_Speed0 = Src.m_Speed0;
        Dst.m_Speed = Src.m_Speed;
        Dst.m_Spin0 = Src.m_Spin0;
        Dst.m_Spin = Src.m_Spin;
        Dst.m_ReboundPos = Src.m_ReboundPos;
        Dst.m_ReboundSpd = Src.m_ReboundSpd;
        Dst.m_TracePos = Src.m_TracePos;
        Dst.m_TraceDir = Src.m_TraceDir;
        Dst.m_Time = Src.m_Time;
        Dst.m_GroundTime = Src.m_GroundTime;
        // Go side and service side are CSide objects; their m_Side value is copied and Dst keeps
        // its own CSide instances.
        Dst.m_GoSide.CopyPred(Src.m_GoSide);
        Dst.m_ServiceSide.CopyPred(Src.m_ServiceSide);
        // Rebound, strike and fault counts are copied with the trace and preview flags, so Dst's
        // point state matches Src.
        Dst.m_NbRebound = Src.m_NbRebound;
        Dst.m_NbStrike = Src.m_NbStrike;
        Dst.m_Fault = Src.m_Fault;
        Dst.m_TracePreview = Src.m_TracePreview;
        Dst.m_HiddenSub = Src.m_HiddenSub;
        Dst.m_CreatePreview = Src.m_CreatePreview;
        Dst.m_ClippedNet = Src.m_ClippedNet;
        Dst.m_Net = Src.m_Net;
        Dst.m_NetStep = Src.m_NetStep;
        Dst.m_NetAhead = Src.m_NetAhead;
        // The history entries are copied one by one by their own CopyPred (position, spin axis,
        // rotation); the loop uses Dst's length and indexes Src in step.
        for (int i = 0; i < Dst.m_Previous.Length; i++)
            Dst.m_Previous[i].CopyPred(Src.m_Previous[i]);
        Dst.m_pMotionBlur = Src.m_pMotionBlur;
        Dst.m_pRealShadow = Src.m_pRealShadow;
        // Each m_All entry copies position, speed and spin; as above, Src must have at least Dst's
        // number of entries.
        for (int i = 0; i < Dst.m_All.Length; i++)
            Dst.m_All[i].CopyPred(Src.m_All[i]);
        // Rebound positions are copied by Array.Copy into Dst's array, bounded by Dst's length.
        System.Array.Copy(Src.m_AllReboundPos, Dst.m_AllReboundPos, Dst.m_AllReboundPos.Length);
        Dst.m_StepTime = Src.m_StepTime;
        Dst.m_AirDrag = Src.m_AirDrag;
        Dst.m_SpinLoss = Src.m_SpinLoss;
        // Physics coefficients (air drag, spin loss, restitution and friction values,
        // normal-reaction distance) are copied so Dst's ball integrates with the same parameters.
        Dst.m_k = Src.m_k;
        Dst.m_e = Src.m_e;
        Dst.m_DeltaE = Src.m_DeltaE;
        Dst.m_CoF = Src.m_CoF;
        Dst.m_NormalReactionDistanceFromCenterOfMass = Src.m_NormalReactionDistanceFromCenterOfMass;
        Dst.m_CoR = Src.m_CoR;
        Dst.m_OnGrass = Src.m_OnGrass;
        Dst.m_NoticeablyInTheNet = Src.m_NoticeablyInTheNet;
        // Look-ahead counts and step indices come before the step arrays that they index.
        Dst.m_NbStepAhead = Src.m_NbStepAhead;
        Dst.m_NbReboundAhead = Src.m_NbReboundAhead;
        Dst.m_BaseStep = Src.m_BaseStep;
        Dst.m_CurrentStep = Src.m_CurrentStep;
        // Top and rebound step tables are copied into Dst's arrays with Dst's lengths.
        System.Array.Copy(Src.m_TopStep, Dst.m_TopStep, Dst.m_TopStep.Length);
        System.Array.Copy(Src.m_ReboundStep, Dst.m_ReboundStep, Dst.m_ReboundStep.Length);
        // m_pCourt is assigned from Src, not set to the court that owns Dst.
        Dst.m_pCourt = Src.m_pCourt;
        // Interpolation state (current and next position, spin axis, rotation and the
        // interpolation flags) is copied so Dst continues the same in-between frame as Src.
        Dst.m_InterpolatedPos = Src.m_InterpolatedPos;
        Dst.m_NextPos = Src.m_NextPos;
        Dst.m_NextSpinAxis = Src.m_NextSpinAxis;
        Dst.m_InterpolatedQuat = Src.m_InterpolatedQuat;
        Dst.m_NextQuat = Src.m_NextQuat;
        Dst.m_QuaternionIdentity = Src.m_QuaternionIdentity;
        Dst.m_Interpolating = Src.m_Interpolating;
        Dst.m_InterpolatingToNextStep = Src.m_InterpolatingToNextStep;
        Dst.m_SmoothInHand = Src.m_SmoothInHand;
        Dst.m_RealShadow = Src.m_RealShadow;
        Dst.m_InHand = Src.m_InHand;
        Dst.m_MyColor = Src.m_MyColor;
        Dst.m_MotionBlurRoot = Src.m_MotionBlurRoot;
        // Scene object, transform and material are assigned last, after all simulation values.
        Dst.m_Obj = Src.m_Obj;
        Dst.m_Transform = Src.m_Transform;
        Dst.m_Material = Src.m_Material;
        Dst.m_HitWall = Src.m_HitWall;
    }

    /// <summary>
    /// Copies one history entry: rotation, spin axis and position.
    /// </summary>
    static internal void CopyPred(this CBall.SPrevious Dst, CBall.SPrevious Src)
    {
        Dst.Quat = Src.Quat;
        Dst.SpinAxis = Src.SpinAxis;
        Dst.Pos = Src.Pos;
    }

    /// <summary>
    /// Copies one m_All entry of the ball: position, speed and spin.
    /// </summary>
    static internal void CopyPred(this CBall.CAll Dst, CBall.CAll Src)
    {
        Dst.Pos = Src.Pos;
        Dst.Speed = Src.Speed;
        Dst.Spin = Src.Spin;
    }

    /// <summary>
    /// Full copy of one player, done for every player it is called on; the soul filter lives in the
    /// callers. It covers position and racket points, info and skill arrays, stress and energy
    /// values, bones and body axes, strike and input state, AI timing, coaching values, run models,
    /// sides, rotations, reach limits, per-frame input and sound buffers, and scene references.
    /// </summary>
    static internal void CopyPred(this CPlayer Dst, CPlayer Src)
    {
        Dst.m_Pos = Src.m_Pos;
        // m_SkinMeshLayer is assigned here; CopyPredInit later repoints its m_Player at Dst.
        Dst.m_SkinMeshLayer = Src.m_SkinMeshLayer;
        Dst.m_OverrideController = Src.m_OverrideController;
        Dst.m_RacketCenter = Src.m_RacketCenter;
        Dst.m_RacketEnd = Src.m_RacketEnd;
        Dst.m_BallLocalPosInHandCenter = Src.m_BallLocalPosInHandCenter;
        // m_Info goes through SInfo.CopyPred, which copies strike counts, distances, aces, scales,
        // soul, level, gender flag and auto-positioning.
        Dst.m_Info.CopyPred(Src.m_Info);
        // Current, original and start-of-point skills and the talent array are copied into Dst's
        // arrays, so Src's arrays must be at least as long as Dst's.
        System.Array.Copy(Src.m_Skill, Dst.m_Skill, Dst.m_Skill.Length);
        System.Array.Copy(Src.m_OriginalSkill, Dst.m_OriginalSkill, Dst.m_OriginalSkill.Length);
        System.Array.Copy(Src.m_StartOfPointSkill, Dst.m_StartOfPointSkill, Dst.m_StartOfPointSkill.Length);
        System.Array.Copy(Src.m_Talent, Dst.m_Talent, Dst.m_Talent.Length);
        Dst.m_BallDifficultyScale = Src.m_BallDifficultyScale;
        Dst.m_PrecisionScale = Src.m_PrecisionScale;
        Dst.m_LevelFraction = Src.m_LevelFraction;
        Dst.m_ScalingTF = Src.m_ScalingTF;
        Dst.m_StressCoeff = Src.m_StressCoeff;
        Dst.m_StressReduction = Src.m_StressReduction;
        Dst.m_StressRate = Src.m_StressRate;
        Dst.m_RallyStressRate = Src.m_RallyStressRate;
        Dst.m_RallyForce = Src.m_RallyForce;
        Dst.m_MaxEnergyThreshold = Src.m_MaxEnergyThreshold;
        Dst.m_PlayEfficiency = Src.m_PlayEfficiency;
        Dst.m_InfoBnk = Src.m_InfoBnk;
        Dst.m_PrevOutfit = Src.m_PrevOutfit;
        Dst.m_PrevWhiteOutfit = Src.m_PrevWhiteOutfit;
        Dst.m_NoAlternateAccelerationAnim = Src.m_NoAlternateAccelerationAnim;
        Dst.m_PrevNoAltAccAnim = Src.m_PrevNoAltAccAnim;
        Dst.m_AllowAutoPosWhenPressingBeforeOpponentStrike = Src.m_AllowAutoPosWhenPressingBeforeOpponentStrike;
        Dst.m_PrevUpdateForMenu = Src.m_PrevUpdateForMenu;
        Dst.m_Anim = Src.m_Anim;
        Dst.m_Animator = Src.m_Animator;
        Dst.m_MenuObject3d = Src.m_MenuObject3d;
        // Sprite state and leg state are copied by their own CopyPred methods rather than
        // assigned.
        Dst.m_SpriteState.CopyPred(Src.m_SpriteState);
        Dst.m_LegState.CopyPred(Src.m_LegState);
        Dst.m_pMeshSection = Src.m_pMeshSection;
        Dst.m_FutureAnim = Src.m_FutureAnim;
        // Bone references are assigned one by one, so Dst's bone fields hold the same values as
        // Src's.
        Dst.m_pBoneHandL = Src.m_pBoneHandL;
        Dst.m_pBoneHandR = Src.m_pBoneHandR;
        Dst.m_pBoneRacket = Src.m_pBoneRacket;
        Dst.m_pBoneRacketDelta = Src.m_pBoneRacketDelta;
        Dst.m_pBonePelvis = Src.m_pBonePelvis;
        Dst.m_pBoneRootRotation = Src.m_pBoneRootRotation;
        Dst.m_pBoneBase = Src.m_pBoneBase;
        Dst.m_pBoneHead = Src.m_pBoneHead;
        Dst.m_pBoneNeck = Src.m_pBoneNeck;
        Dst.m_pBoneUpperSpine = Src.m_pBoneUpperSpine;
        Dst.m_pBoneSpine = Src.m_pBoneSpine;
        Dst.m_pBoneLegLeft = Src.m_pBoneLegLeft;
        Dst.m_pBoneLegRight = Src.m_pBoneLegRight;
        Dst.m_pBoneClavicleLeft = Src.m_pBoneClavicleLeft;
        Dst.m_pBoneClavicleRight = Src.m_pBoneClavicleRight;
        Dst.m_pBoneRacketMesh = Src.m_pBoneRacketMesh;
        Dst.m_pBoneRacketVisible = Src.m_pBoneRacketVisible;
        Dst.m_pBoneSweetSpot = Src.m_pBoneSweetSpot;
        Dst.m_pBoneArmTwist0L = Src.m_pBoneArmTwist0L;
        Dst.m_pBoneArmTwist1L = Src.m_pBoneArmTwist1L;
        Dst.m_pBoneArmTwist0R = Src.m_pBoneArmTwist0R;
        Dst.m_pBoneArmTwist1R = Src.m_pBoneArmTwist1R;
        Dst.m_pBoneUpperArmL = Src.m_pBoneUpperArmL;
        Dst.m_pBoneUpperArmR = Src.m_pBoneUpperArmR;
        Dst.m_pBoneOffHandRegular = Src.m_pBoneOffHandRegular;
        Dst.m_pBoneOffHandAlternate = Src.m_pBoneOffHandAlternate;
        Dst.m_pBoneHandCenterL = Src.m_pBoneHandCenterL;
        Dst.m_pBoneHandCenterR = Src.m_pBoneHandCenterR;
        Dst.m_HeadWorldAxisX = Src.m_HeadWorldAxisX;
        Dst.m_HeadWorldAxisY = Src.m_HeadWorldAxisY;
        Dst.m_HeadWorldAxisZ = Src.m_HeadWorldAxisZ;
        Dst.m_HandUpAxis = Src.m_HandUpAxis;
        Dst.m_RacketBasePos = Src.m_RacketBasePos;
        Dst.m_ClavicleLeftBasePos = Src.m_ClavicleLeftBasePos;
        Dst.m_ClavicleRightBasePos = Src.m_ClavicleRightBasePos;
        Dst.m_RacketBaseRotation = Src.m_RacketBaseRotation;
        Dst.m_StrikeSweetSpot = Src.m_StrikeSweetSpot;
        Dst.m_StrikeRacketEnd = Src.m_StrikeRacketEnd;
        Dst.m_StrikeRacketStart = Src.m_StrikeRacketStart;
        Dst.m_HandThrowBall = Src.m_HandThrowBall;
        Dst.m_HandThrowBallBase = Src.m_HandThrowBallBase;
        Dst.m_HandThrowBallUp = Src.m_HandThrowBallUp;
        Dst.m_HandBounceBall = Src.m_HandBounceBall;
        Dst.m_HandBounceBallBase = Src.m_HandBounceBallBase;
        Dst.m_HandBounceBallUp = Src.m_HandBounceBallUp;
        Dst.m_ServeRacketHitBase = Src.m_ServeRacketHitBase;
        Dst.m_ServeRacketHitDir = Src.m_ServeRacketHitDir;
        Dst.m_Good = Src.m_Good;
        Dst.m_From = Src.m_From;
        Dst.m_Inertia = Src.m_Inertia;
        Dst.m_LastAccelBonus = Src.m_LastAccelBonus;
        Dst.m_PositionOnLastStrike = Src.m_PositionOnLastStrike;
        Dst.m_InertiaPositionOnLastStrike = Src.m_InertiaPositionOnLastStrike;
        Dst.m_Fire = Src.m_Fire;
        Dst.m_LastPreparation = Src.m_LastPreparation;
        Dst.m_LastDirFrame = Src.m_LastDirFrame;
        Dst.m_LastDir = Src.m_LastDir;
        // Serve X and return Y positions, including the partner variant, are flat arrays copied
        // with Dst's lengths.
        System.Array.Copy(Src.m_ServX, Dst.m_ServX, Dst.m_ServX.Length);
        System.Array.Copy(Src.m_ReturnY, Dst.m_ReturnY, Dst.m_ReturnY.Length);
        System.Array.Copy(Src.m_ReturnYasPartner, Dst.m_ReturnYasPartner, Dst.m_ReturnYasPartner.Length);
        Dst.m_MouseJx = Src.m_MouseJx;
        Dst.m_MouseJy = Src.m_MouseJy;
        Dst.m_SubjectiveAngX = Src.m_SubjectiveAngX;
        Dst.m_SubjectiveAngY = Src.m_SubjectiveAngY;
        Dst.m_HudStress = Src.m_HudStress;
        // Joystick values (m_Vjx, m_Wjx, m_Wjz, m_Jx, m_Jy) are copied with the serve-time copies,
        // so Dst sees the same input Src saw.
        Dst.m_Vjx = Src.m_Vjx;
        Dst.m_Wjx = Src.m_Wjx;
        Dst.m_Wjz = Src.m_Wjz;
        Dst.m_Jx = Src.m_Jx;
        Dst.m_Jy = Src.m_Jy;
        Dst.m_InputLastAmplitudeRaiseTime = Src.m_InputLastAmplitudeRaiseTime;
        Dst.m_JxOnServe = Src.m_JxOnServe;
        Dst.m_JyOnServe = Src.m_JyOnServe;
        Dst.m_FormOfDay = Src.m_FormOfDay;
        Dst.m_PreparationTime = Src.m_PreparationTime;
        Dst.m_TimeLeftAfterReachBall = Src.m_TimeLeftAfterReachBall;
        Dst.m_SpeedWhenReachingBall = Src.m_SpeedWhenReachingBall;
        Dst.m_PrevHeight = Src.m_PrevHeight;
        Dst.m_PrevWeight = Src.m_PrevWeight;
        Dst.m_YonLastStrike = Src.m_YonLastStrike;
        Dst.m_PrevPrecision = Src.m_PrevPrecision;
        Dst.m_PerfectPositionSecond = Src.m_PerfectPositionSecond;
        Dst.m_PrevMuscleRatio = Src.m_PrevMuscleRatio;
        Dst.m_InputPreviousAmplitude = Src.m_InputPreviousAmplitude;
        Dst.m_BallTooHighStrike = Src.m_BallTooHighStrike;
        Dst.m_LastStrikeBeforeRebound = Src.m_LastStrikeBeforeRebound;
        Dst.m_GuessedOut = Src.m_GuessedOut;
        Dst.m_GotLucky = Src.m_GotLucky;
        Dst.m_Aimed = Src.m_Aimed;
        Dst.m_TurningAroundStrike = Src.m_TurningAroundStrike;
        Dst.m_Distant = Src.m_Distant;
        Dst.m_ForcedError = Src.m_ForcedError;
        Dst.m_Striking = Src.m_Striking;
        Dst.m_LastStrike = Src.m_LastStrike;
        // Frames-to-strike counters and the strike-blocking frame are copied together, so Dst
        // strikes on the same frame Src would.
        Dst.m_NbFrameToStrike = Src.m_NbFrameToStrike;
        Dst.m_NbFrameToStrikeAlt = Src.m_NbFrameToStrikeAlt;
        Dst.m_NbFrameToStrikeBeforePrediction = Src.m_NbFrameToStrikeBeforePrediction;
        Dst.m_DoNoStrikeBeforeFrame = Src.m_DoNoStrikeBeforeFrame;
        Dst.m_NetOnStrikeNum = Src.m_NetOnStrikeNum;
        Dst.m_NbDefaultStrike = Src.m_NbDefaultStrike;
        Dst.m_Num = Src.m_Num;
        Dst.m_NbSkid = Src.m_NbSkid;
        Dst.m_LastSkidTime = Src.m_LastSkidTime;
        Dst.m_Grunt = Src.m_Grunt;
        Dst.m_SimpleSkill = Src.m_SimpleSkill;
        Dst.m_LoadedLevel = Src.m_LoadedLevel;
        Dst.m_FireOnServe = Src.m_FireOnServe;
        Dst.m_InputDirectionBit = Src.m_InputDirectionBit;
        Dst.m_InputAmplitudeBit = Src.m_InputAmplitudeBit;
        Dst.m_AccelerationSmoke = Src.m_AccelerationSmoke;
        Dst.m_pShadowSimple = Src.m_pShadowSimple;
        Dst.m_AccelerationSmokePP = Src.m_AccelerationSmokePP;
        Dst.m_AimingFront = Src.m_AimingFront;
        Dst.m_AimingBack = Src.m_AimingBack;
        Dst.m_KnowGoodPos = Src.m_KnowGoodPos;
        Dst.m_GoodBallStep = Src.m_GoodBallStep;
        Dst.m_NbSecondBeforeThink = Src.m_NbSecondBeforeThink;
        Dst.m_RecheckSecond = Src.m_RecheckSecond;
        Dst.m_MaxSpeed = Src.m_MaxSpeed;
        Dst.m_SpeedResistancePow = Src.m_SpeedResistancePow;
        Dst.m_AccCoeff = Src.m_AccCoeff;
        Dst.m_FemaleSkillSub = Src.m_FemaleSkillSub;
        Dst.m_LevelSkillScale = Src.m_LevelSkillScale;
        Dst.m_LevelDistributionPow = Src.m_LevelDistributionPow;
        Dst.m_PreparationScale = Src.m_PreparationScale;
        Dst.m_PreparationScaleToVolley = Src.m_PreparationScaleToVolley;
        Dst.m_BaseRallyDist = Src.m_BaseRallyDist;
        Dst.m_RacketReachDiff = Src.m_RacketReachDiff;
        Dst.m_RacketVolleyReachDiff = Src.m_RacketVolleyReachDiff;
        Dst.m_AccelerationHalfLife = Src.m_AccelerationHalfLife;
        Dst.m_NbAcceleration = Src.m_NbAcceleration;
        // Breath, energy, their restore values and tiredness are copied with the loaded difficulty
        // and precision scales.
        Dst.m_Breath = Src.m_Breath;
        Dst.m_Energy = Src.m_Energy;
        Dst.m_RestoreBreath = Src.m_RestoreBreath;
        Dst.m_RestoreEnergy = Src.m_RestoreEnergy;
        Dst.m_TiredBreath = Src.m_TiredBreath;
        Dst.m_Tiredness = Src.m_Tiredness;
        Dst.m_InitialTiredness = Src.m_InitialTiredness;
        Dst.m_LoadedBallDifficultyScale = Src.m_LoadedBallDifficultyScale;
        Dst.m_LoadedPrecisionScale = Src.m_LoadedPrecisionScale;
        Dst.m_GoodStrikeTime = Src.m_GoodStrikeTime;
        Dst.m_LastStrikeTime = Src.m_LastStrikeTime;
        Dst.m_BlockTime = Src.m_BlockTime;
        Dst.m_1stButtonReleaseTimeOnServe = Src.m_1stButtonReleaseTimeOnServe;
        Dst.m_2ndButtonReleaseTimeOnServe = Src.m_2ndButtonReleaseTimeOnServe;
        Dst.m_WingSideRatio = Src.m_WingSideRatio;
        Dst.m_LastAccelerationTime = Src.m_LastAccelerationTime;
        // The tiring-rate array is copied into Dst's existing array.
        System.Array.Copy(Src.m_TiringRate, Dst.m_TiringRate, Dst.m_TiringRate.Length);
        Dst.m_StyleFlag = Src.m_StyleFlag;
        Dst.m_pBreathEntry = Src.m_pBreathEntry;
        Dst.m_pEnergyEntry = Src.m_pEnergyEntry;
        Dst.m_pShortFormEntry = Src.m_pShortFormEntry;
        Dst.m_pStrikeSpeed = Src.m_pStrikeSpeed;
        Dst.m_pStressEntry = Src.m_pStressEntry;
        Dst.m_ComboShot = Src.m_ComboShot;
        Dst.m_ComboShotActivated = Src.m_ComboShotActivated;
        Dst.m_ComboShotStep = Src.m_ComboShotStep;
        Dst.m_LastComboPhaseTime = Src.m_LastComboPhaseTime;
        Dst.m_pBallGoodStep = Src.m_pBallGoodStep;
        Dst.m_AimIk = Src.m_AimIk;
        Dst.m_RotationLimit = Src.m_RotationLimit;
        Dst.m_LastSpineForward = Src.m_LastSpineForward;
        Dst.m_CoachingValue = Src.m_CoachingValue;
        Dst.m_CoachingValueChanged = Src.m_CoachingValueChanged;
        Dst.m_XpBoostNbPoint = Src.m_XpBoostNbPoint;
        Dst.m_TacticForCoaching = Src.m_TacticForCoaching;
        Dst.m_pCoachingEntry = Src.m_pCoachingEntry;
        Dst.m_pCoachingMalus = Src.m_pCoachingMalus;
        Dst.m_MaxXpBoost = Src.m_MaxXpBoost;
        Dst.m_XpBoost = Src.m_XpBoost;
        Dst.m_CoachingMalus = Src.m_CoachingMalus;
        Dst.m_CoachingMalusStart = Src.m_CoachingMalusStart;
        Dst.m_CoachingTemporaryMalus = Src.m_CoachingTemporaryMalus;
        Dst.m_CoachingLastChangeTime = Src.m_CoachingLastChangeTime;
        Dst.m_CoachingLastChangedValue = Src.m_CoachingLastChangedValue;
        Dst.m_CoachingGiveMalusForChange = Src.m_CoachingGiveMalusForChange;
        Dst.m_HumanWorldTourPlayer = Src.m_HumanWorldTourPlayer;
        // Each acceleration run model is copied through SRun.CopyPred; the loop is bounded by
        // Dst's count and reads Src with the same index.
        for (int i = 0; i < Dst.m_Acceleration.Length; i++)
            Dst.m_Acceleration[i].CopyPred(Src.m_Acceleration[i]);
        // Average acceleration and the two deceleration run models use the same SRun copy as the
        // array above.
        Dst.m_AvgAcc.CopyPred(Src.m_AvgAcc);
        Dst.m_DecelerationCool.CopyPred(Src.m_DecelerationCool);
        Dst.m_DecelerationHard.CopyPred(Src.m_DecelerationHard);
        Dst.m_RunPhase = Src.m_RunPhase;
        // m_Side and m_BallGoSideOnLastNoButton are CSide objects copied by value of their m_Side
        // field.
        Dst.m_Side.CopyPred(Src.m_Side);
        Dst.m_BallGoSideOnLastNoButton.CopyPred(Src.m_BallGoSideOnLastNoButton);
        Dst.m_RacketLeft = Src.m_RacketLeft;
        Dst.m_RacketRight = Src.m_RacketRight;
        Dst.m_Rotation = Src.m_Rotation;
        Dst.m_BaseRotation = Src.m_BaseRotation;
        Dst.m_TargetRotation = Src.m_TargetRotation;
        Dst.m_LegStrikeSecond = Src.m_LegStrikeSecond;
        Dst.m_ScaleFromBaseHeight = Src.m_ScaleFromBaseHeight;
        Dst.m_RacketScale = Src.m_RacketScale;
        Dst.m_MaxHeight = Src.m_MaxHeight;
        Dst.m_MaxHeightFH = Src.m_MaxHeightFH;
        Dst.m_MaxHeightBH = Src.m_MaxHeightBH;
        Dst.m_OverHeadHeight = Src.m_OverHeadHeight;
        Dst.m_FarthestSweetSpotLeft = Src.m_FarthestSweetSpotLeft;
        Dst.m_FarthestSweetSpotRight = Src.m_FarthestSweetSpotRight;
        Dst.m_MaxRacketReachLeft = Src.m_MaxRacketReachLeft;
        Dst.m_MaxRacketReachRight = Src.m_MaxRacketReachRight;
        Dst.m_VolleySweetSpotLeft = Src.m_VolleySweetSpotLeft;
        Dst.m_VolleySweetSpotRight = Src.m_VolleySweetSpotRight;
        Dst.m_RallySweetSpotLeft = Src.m_RallySweetSpotLeft;
        Dst.m_RallySweetSpotRight = Src.m_RallySweetSpotRight;
        Dst.m_LastGoodVolleyY = Src.m_LastGoodVolleyY;
        Dst.m_MaxSpeedChk = Src.m_MaxSpeedChk;
        Dst.m_MaxAccChk = Src.m_MaxAccChk;
        Dst.m_HeadRotationX = Src.m_HeadRotationX;
        Dst.m_HeadRotationY = Src.m_HeadRotationY;
        Dst.m_PrevPredHeadRotX = Src.m_PrevPredHeadRotX;
        Dst.m_PrevPredHeadRotY = Src.m_PrevPredHeadRotY;
        Dst.m_RotCoeff = Src.m_RotCoeff;
        Dst.m_LastMove = Src.m_LastMove;
        Dst.m_StrikeControlId = Src.m_StrikeControlId;
        Dst.m_StrikeControl = Src.m_StrikeControl;
        Dst.m_LastStrikeControl = Src.m_LastStrikeControl;
        // Prediction counters and flags (unsure count, ignored frames, sure-shot and always-sure
        // prediction) are copied before m_PrevPredPos, which CopyPredInit may overwrite
        // afterwards.
        Dst.m_NbUnsurePrediction = Src.m_NbUnsurePrediction;
        Dst.m_NbFrameIgnoredForStrike = Src.m_NbFrameIgnoredForStrike;
        Dst.m_SureShotPrediction = Src.m_SureShotPrediction;
        Dst.m_AlwaysSurePred = Src.m_AlwaysSurePred;
        Dst.m_PrevPredPos = Src.m_PrevPredPos;
        // Per-frame inputs are copied entry by entry through SInput.CopyPred (stick axes, fire and
        // derived axes).
        for (int i = 0; i < Dst.m_InputByFrame.Length; i++)
            Dst.m_InputByFrame[i].CopyPred(Src.m_InputByFrame[i]);
        // Per-frame sound slots use the same jagged copy as the court's: outer length from Dst,
        // inner length from Src's row.
        for (int i = 0; i < Dst.m_SoundByFrame.Length; i++)
        {
            SSoundByFrame[] Dt = Dst.m_SoundByFrame[i];
            SSoundByFrame[] Sc = Src.m_SoundByFrame[i];
            for (int j = 0, n = Sc.Length; j < n; j++)
                Dt[j].CopyPred(Sc[j]);
        }
        Dst.m_IniSection = Src.m_IniSection;
        Dst.m_BoneSectionName = Src.m_BoneSectionName;
        Dst.m_pInGameSection = Src.m_pInGameSection;
        Dst.m_AnimJustLoaded = Src.m_AnimJustLoaded;
        Dst.m_OutfitImageProcessingTime = Src.m_OutfitImageProcessingTime;
        Dst.m_PreviousHand = Src.m_PreviousHand;
        Dst.m_NewMeshForCalculateSweetSpot = Src.m_NewMeshForCalculateSweetSpot;
        Dst.m_pInterface = Src.m_pInterface;
        Dst.m_MinAutoPosSpeed = Src.m_MinAutoPosSpeed;
        Dst.m_CSS_PrevLeftHanded = Src.m_CSS_PrevLeftHanded;
        Dst.m_CSS_PrevScaling = Src.m_CSS_PrevScaling;
        Dst.m_StrikeAvrStat = Src.m_StrikeAvrStat;
        Dst.m_BoneList = Src.m_BoneList;
        Dst.m_Scaling = Src.m_Scaling;
        Dst.m_1stSkinMesh = Src.m_1stSkinMesh;
        Dst.m_BlendShaped = Src.m_BlendShaped;
        // Previous and new position, scale axis and rotation are copied as pairs, so Dst
        // interpolates between the same two poses as Src.
        Dst.m_PrevPos = Src.m_PrevPos;
        Dst.m_NewPos = Src.m_NewPos;
        Dst.m_PrevScaleAxis = Src.m_PrevScaleAxis;
        Dst.m_NewScaleAxis = Src.m_NewScaleAxis;
        Dst.m_PrevQuaternion = Src.m_PrevQuaternion;
        Dst.m_NewQuaternion = Src.m_NewQuaternion;
        // Scene object, transform and material are assigned last; CopyPredInit reads this
        // m_Transform just after.
        Dst.m_Obj = Src.m_Obj;
        Dst.m_Transform = Src.m_Transform;
        Dst.m_Material = Src.m_Material;
    }

    /// <summary>
    /// Copies player info: the jagged strike-count table row by row with Dst's row lengths, the
    /// distance and ace arrays, then the scalar values including Soul, which the player copies test
    /// against e_None.
    /// </summary>
    static internal void CopyPred(this CCoach.SHumanExtra.SInfo Dst, CCoach.SHumanExtra.SInfo Src)
    {
        for (int i = 0; i < Dst.NbStrike.Length; i++)
            System.Array.Copy(Src.NbStrike[i], Dst.NbStrike[i], Dst.NbStrike[i].Length);
        System.Array.Copy(Src.Dist, Dst.Dist, Dst.Dist.Length);
        System.Array.Copy(Src.Ace, Dst.Ace, Dst.Ace.Length);
        Dst.BallDifficultyScale = Src.BallDifficultyScale;
        Dst.PrecisionScale = Src.PrecisionScale;
        Dst.LastBusyDay = Src.LastBusyDay;
        Dst.Fatiguable = Src.Fatiguable;
        Dst.Soul = Src.Soul;
        Dst.Level = Src.Level;
        Dst.LevelFraction = Src.LevelFraction;
        Dst.Female = Src.Female;
        Dst.AutoPos = Src.AutoPos;
    }

    /// <summary>
    /// Copies one running model: the coefficients a, b, c, vt, p and preQ, the margins and speed
    /// scale, the acceleration values and the current time, distance, acceleration and speed
    /// values.
    /// </summary>
    static internal void CopyPred(this CPlayer.SRun Dst, CPlayer.SRun Src)
    {
        Dst.a = Src.a;
        Dst.b = Src.b;
        Dst.c = Src.c;
        Dst.vt = Src.vt;
        Dst.p = Src.p;
        Dst.preQ = Src.preQ;
        Dst.LowMargin = Src.LowMargin;
        Dst.HighMargin = Src.HighMargin;
        Dst.SpeedScale = Src.SpeedScale;
        Dst.AccStart = Src.AccStart;
        Dst.AccGain = Src.AccGain;
        Dst.Time = Src.Time;
        Dst.Dist = Src.Dist;
        Dst.Acc = Src.Acc;
        Dst.SpeedGain = Src.SpeedGain;
        Dst.Speed0 = Src.Speed0;
    }

    /// <summary>
    /// Copies one frame of input: the two stick axes, the fire value and the three derived axes.
    /// </summary>
    static internal void CopyPred(this CPlayer.SInput Dst, CPlayer.SInput Src)
    {
        Dst.Jx = Src.Jx;
        Dst.Jy = Src.Jy;
        Dst.Fire = Src.Fire;
        Dst.Vjx = Src.Vjx;
        Dst.Wjx = Src.Wjx;
        Dst.Wjz = Src.Wjz;
    }

    /// <summary>
    /// Copies a strike result: bounce, result code and side, the side through CSide.CopyPred.
    /// </summary>
    static internal void CopyPred(this SStrikeResult Dst, SStrikeResult Src)
    {
        Dst.Bounce = Src.Bounce;
        Dst.Result = Src.Result;
        Dst.Side.CopyPred(Src.Side);
    }

    /// <summary>
    /// Copies one grounded-foot IK record: foot position, grounded flag and weight.
    /// </summary>
    static internal void CopyPred(this CPlayer.CIkGroundedFoot Dst, CPlayer.CIkGroundedFoot Src)
    {
        Dst.m_Pos = Src.m_Pos;
        Dst.m_Grounded = Src.m_Grounded;
        Dst.m_Weight = Src.m_Weight;
    }

    /// <summary>
    /// Copies animation playback state: current, previous and pending animation, pending blend and
    /// delay, current time, previous end time, and the start record through CAnimStart.CopyPred.
    /// </summary>
    static internal void CopyPred(this CSpriteState Dst, CSpriteState Src)
    {
        Dst.m_Anim = Src.m_Anim;
        Dst.m_PrevAnim = Src.m_PrevAnim;
        Dst.m_PendingAnim = Src.m_PendingAnim;
        Dst.m_PendingAnimBlend = Src.m_PendingAnimBlend;
        Dst.m_CurrentTime = Src.m_CurrentTime;
        Dst.m_PendingDelay = Src.m_PendingDelay;
        Dst.m_PreviousAnimEndTime = Src.m_PreviousAnimEndTime;
        Dst.m_AnimStart.CopyPred(Src.m_AnimStart);
    }

    /// <summary>
    /// Copies the four edges xl, yu, xr and yd, so Dst covers the same area as Src.
    /// </summary>
    static internal void CopyPred(this CRectangle Dst, CRectangle Src)
    {
        Dst.xl = Src.xl;
        Dst.yu = Src.yu;
        Dst.xr = Src.xr;
        Dst.yd = Src.yd;
    }

    /// <summary>
    /// Copies the animation-start record: animation, time, current speed, blend and game time.
    /// </summary>
    static internal void CopyPred(this CAnimStart Dst, CAnimStart Src)
    {
        Dst.m_Anim = Src.m_Anim;
        Dst.m_Time = Src.m_Time;
        Dst.m_CurrentSpeed = Src.m_CurrentSpeed;
        Dst.m_Blend = Src.m_Blend;
        Dst.m_GameTime = Src.m_GameTime;
    }

    /// <summary>
    /// Copies the one m_Side value; Dst keeps its own CSide object.
    /// </summary>
    static internal void CopyPred(this CSide Dst, CSide Src)
    {
        Dst.m_Side = Src.m_Side;
    }

    /// <summary>
    /// Copies mouse-aim state: the aim objects and material as assigned values, then target,
    /// aiming, smoothing, strike height and serving flag.
    /// </summary>
    static internal void CopyPred(this SMouseAim Dst, SMouseAim Src)
    {
        Dst.Obj = Src.Obj;
        Dst.Center = Src.Center;
        Dst.Arrow = Src.Arrow;
        Dst.m_Material = Src.m_Material;
        Dst.Target = Src.Target;
        Dst.Aiming = Src.Aiming;
        Dst.Smooth = Src.Smooth;
        Dst.StrikeY = Src.StrikeY;
        Dst.Serving = Src.Serving;
    }

    /// <summary>
    /// Copies one sound slot: the requested number, the number already played and the sub number.
    /// </summary>
    static internal void CopyPred(this SSoundByFrame Dst, SSoundByFrame Src)
    {
        Dst.NumAsked = Src.NumAsked;
        Dst.NumPlayed = Src.NumPlayed;
        Dst.SubNum = Src.SubNum;
    }
}
