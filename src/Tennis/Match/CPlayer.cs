/*
 * Holds one player's tuning constants, its shared static values and its per-player state:
 * position, inertia, skills, talents, animation slots, bones, IK, input and stress and energy
 * values. The helpers here work on that state. SetMove turns sharp direction changes at speed into
 * a series of skid sounds, spaced in time. The bone helpers first resolve names through the model
 * ini section in m_BoneSectionName, then call the CSkinEntity base. The GetPointInBone overloads
 * map bone-local offsets into court coordinates. GetScalingForAnim, GetRacketEnd and the Bozo pair
 * derive sizes from the mesh height, the racket scale and a cheat flag.
 */
using RootMotion.FinalIK;
using System.Collections.Generic;
using UnityEngine;

internal partial class CPlayer : CSkinEntity
{
	internal const int es_RacketLenghtAfterSweetSpot = 20;

	internal const int es_RacketExtraReach = 40;

	internal const int es_RacketExtraReachWhenRunningToTheSide = 25;

	internal const int es_Deceleration = 7;

	internal const int es_MinMoveSpeed = 1;

	internal const int es_AccSlowDownCoeff = 2;

	internal const int es_AimRunGoodDist = 10;

	internal const int es_FrontStrikeDist = 40;

	internal const int es_BehindStrikeDist = 13;

	internal const int es_BehindExtraReachForError = 12;

	internal const int es_SafeStrikeHeight = 30;

	internal const int es_CV_MalusStart = -5;

	internal const int es_CV_MaxMalus = 15;

	internal const int es_BaseRallyPoint = 0;

	internal const int es_MaxGuessDistance = 12;

	internal const int es_MaxSpeedForBestLob = 1;

	internal const int es_MinPassWidth = 250;

	internal const int es_ShoesHeight = 2;

	internal const int es_BodyRotationSpeed = 50;

	internal const int es_DoubleGoodX = 256;

	internal const int es_MaxHeight = 215;

	internal const int es_RacketSize = 150;

	internal const int es_FTS_Unknown = -125;

	internal const int es_MaxOnlineTalent = 2;

	internal const float es_MouseAimScaling = 75f;

	/// <summary>
	/// Static, so every player shares one court; SetMove uses it for the skid sound index, the
	/// camera render side and PlaySound.
	/// </summary>
	internal static CCourt m_pCourt;

	internal static CTooFloat m_MinAiServiceTime;

	internal static CTooFloat m_AiFasterReturner;

	internal static CTooFloat m_AiFasterServer;

	internal static CTooFloat m_StressLowering;

	internal static CTooFloat m_SurfaceLowering;

	internal static Quaternion m_ManToWomanHandRotation;

	internal static bool m_AllStrikeToServe;

	internal static float m_Dg_LastSpin;

	internal static float m_Dg_LastNbPrecisionFrame;

	internal static float m_Dg_BallDifficulty;

	internal static float m_Dg_SweetSpotCoeff;

	internal static float m_Dg_SpeedIn;

	internal static float m_Dg_OutofControl;

	internal static float m_Dg_LastService;

	internal static float m_Dg_StrikeControlId;

	internal static float m_Dg_WantedSpeed;

	internal static float m_Dg_ExtraInfo;

	internal static float m_Dg_ExtraInfo2;

	internal static EStrikeControl m_Dg_StrikeControl;

	internal static float m_Dg_x;

	internal static float m_Dg_y;

	internal static float m_Dg_Kmh;

	internal static float m_Dg_Wz;

	internal static float m_Dg_Wx;

	internal static float m_Dg_Precision;

	internal static EBaseSkill m_Dg_SkillNum;

	internal static EStrikeType m_Dg_StrikeType;

	/// <summary>
	/// Backing storage for the x, y and z properties, which read and write its components directly.
	/// </summary>
	internal SPointTF m_Pos;

	/// <summary>
	/// Default offset (0, 50, 0) in SPointTF units.
	/// </summary>
	internal SPointTF m_RacketCenter = new SPointTF((CTooFloat)0, (CTooFloat)50, (CTooFloat)0);

	/// <summary>
	/// GetRacketEnd returns this unchanged for smashes and adds 40 * m_RacketScale to y for every
	/// other animation.
	/// </summary>
	internal SPointTF m_RacketEnd = new SPointTF((CTooFloat)0, 70 + CCourt.es_BallRadius, (CTooFloat)0);

	internal SPointTF m_BallLocalPosInHandCenter = new SPointTF((CTooFloat)(-10), (CTooFloat)4, (CTooFloat)0);

	internal CCoach.SHumanExtra.SInfo m_Info = new CCoach.SHumanExtra.SInfo();

	internal CSkinMeshLayer m_SkinMeshLayer;

	internal AnimatorOverrideController m_OverrideController;

	internal CTooFloat m_BallDifficultyScale;

	internal CTooFloat m_PrecisionScale;

	internal CTooFloat m_LevelFraction;

	/// <summary>
	/// Divided by 185/Height in GetScalingForAnim to give the animation scale.
	/// </summary>
	internal CTooFloat m_ScalingTF;

	internal CTooFloat m_StressCoeff;

	internal CTooFloat m_StressReduction;

	internal CTooFloat m_StressRate;

	internal CTooFloat m_RallyStressRate;

	internal CTooFloat m_RallyForce;

	internal CTooFloat m_MaxEnergyThreshold;

	internal CTooFloat m_PlayEfficiency;

	internal static CTooFloat m_CoachingMalusScale;

	internal long m_CoachingValueChanged;

	internal int m_XpBoostNbPoint;

	internal int m_TacticForCoaching;

	internal CGameSys.CIniEntry m_pCoachingMalus;

	/// <summary>
	/// 42 slots, the same size as m_OriginalSkill and m_StartOfPointSkill; the constructor zeroes
	/// all 42.
	/// </summary>
	internal CTooFloat[] m_Skill = new CTooFloat[42];

	internal CTooFloat[] m_OriginalSkill = new CTooFloat[42];

	internal CTooFloat[] m_StartOfPointSkill = new CTooFloat[42];

	/// <summary>
	/// 35 slots, all zeroed by the constructor.
	/// </summary>
	internal CTooFloat[] m_Talent = new CTooFloat[35];

	internal CPlayerBnk m_InfoBnk = new CPlayerBnk();

	internal SOutfitCfg[] m_PrevOutfit = CArray.New<SOutfitCfg>(15, true);

	/// <summary>
	/// 41 animation slots; Uninit(true) releases each of them.
	/// </summary>
	internal CAnim3D[] m_Anim = CArray.New<CAnim3D>(41, true);

	internal CSpriteState m_SpriteState = new CSpriteState();

	internal CSpriteState m_LegState = new CSpriteState();

	/// <summary>
	/// 11 entries, the same count as the modulo used by Anim2sk and Anim2stat.
	/// </summary>
	internal SPointTF[] m_StrikeSweetSpot = CArray.New<SPointTF>(11, true);

	internal SPointTF[] m_StrikeRacketEnd = CArray.New<SPointTF>(11, true);

	internal SPointTF[] m_StrikeRacketStart = CArray.New<SPointTF>(11, true);

	internal SPointTF m_ServeRacketHitDir = default(SPointTF);

	/// <summary>
	/// SetMove reads only the x component, to decide how many skid sounds to play and how far apart
	/// to space them.
	/// </summary>
	internal SPointTF m_Inertia = default(SPointTF);

	internal SPointTF m_LastAccelBonus = default(SPointTF);

	internal SPointTF m_PositionOnLastStrike = default(SPointTF);

	internal SPointTF m_InertiaPositionOnLastStrike = default(SPointTF);

	internal int[] m_ServX = new int[4];

	internal int[] m_ReturnY = new int[2];

	internal int[] m_ReturnYasPartner = new int[2];

	internal int[] m_SimpleSkill = new int[7];

	internal CTooFloat[] m_TiringRate = new CTooFloat[3];

	internal CGameSys.CIniEntry m_pBreathEntry;

	internal CGameSys.CIniEntry m_pEnergyEntry;

	internal CGameSys.CIniEntry m_pShortFormEntry;

	internal CGameSys.CIniEntry m_pStrikeSpeed;

	internal CGameSys.CIniEntry m_pStressEntry;

	internal EComboShot m_ComboShot;

	internal bool m_ComboShotActivated;

	internal int m_ComboShotStep;

	internal CTooFloat m_LastComboPhaseTime;

	internal CBall.CAll m_pBallGoodStep;

	internal AimIK m_AimIk;

	internal RotationLimit[] m_RotationLimit;

	/// <summary>
	/// Two rows of 18 values each, matching the shape of m_pCoachingEntry.
	/// </summary>
	internal int[][] m_CoachingValue = CArray.New<int>(2, 18, true);

	internal CGameSys.CIniEntry[][] m_pCoachingEntry = CArray.New<CGameSys.CIniEntry>(2, 18, true);

	/// <summary>
	/// Holds es_Acc_NbStep (7) entries.
	/// </summary>
	internal CPlayer.SRun[] m_Acceleration = CArray.New<CPlayer.SRun>(7, true);

	internal CPlayer.SRun m_AvgAcc = new CPlayer.SRun();

	internal CPlayer.SRun m_DecelerationCool = new CPlayer.SRun();

	internal CPlayer.SRun m_DecelerationHard = new CPlayer.SRun();

	internal CSide m_Side = new CSide();

	internal CSide m_BallGoSideOnLastNoButton = new CSide();

	internal CTooFloat m_MaxXpBoost;

	internal CTooFloat m_XpBoost;

	internal CTooFloat m_CoachingMalus;

	internal CTooFloat m_CoachingMalusStart;

	internal CTooFloat m_CoachingTemporaryMalus;

	internal CTooFloat m_CoachingLastChangeTime;

	internal ECoachingValue m_CoachingLastChangedValue;

	internal bool m_CoachingGiveMalusForChange;

	internal bool m_HumanWorldTourPlayer;

	internal Vector3 m_LastSpineForward;

	internal CTooFloat m_MinAutoPosSpeed;

	internal bool m_CSS_PrevLeftHanded;

	internal float m_CSS_PrevScaling;

	internal const int es_Acc_NbStep = 7;

	internal ERunPhase m_RunPhase;

	internal CTooFloat m_RacketLeft;

	internal CTooFloat m_RacketRight;

	internal CTooFloat m_Rotation;

	internal CTooFloat m_BaseRotation;

	internal CTooFloat m_TargetRotation;

	internal CTooFloat m_LegStrikeSecond;

	internal CTooFloat m_ScaleFromBaseHeight;

	/// <summary>
	/// Scales the 40-unit extension of the racket end in GetRacketEnd for all animations except
	/// smashes.
	/// </summary>
	internal CTooFloat m_RacketScale;

	internal CTooFloat m_MaxHeight;

	internal CTooFloat m_MaxHeightFH;

	internal CTooFloat m_MaxHeightBH;

	internal CTooFloat m_OverHeadHeight;

	internal CTooFloat m_FarthestSweetSpotLeft;

	internal CTooFloat m_FarthestSweetSpotRight;

	internal CTooFloat m_MaxRacketReachLeft;

	internal CTooFloat m_MaxRacketReachRight;

	internal CTooFloat m_VolleySweetSpotLeft;

	internal CTooFloat m_VolleySweetSpotRight;

	internal CTooFloat m_RallySweetSpotLeft;

	internal CTooFloat m_RallySweetSpotRight;

	internal CTooFloat m_LastGoodVolleyY;

	internal CTooFloat m_MaxSpeedChk;

	internal CTooFloat m_MaxAccChk;

	internal int m_NbFrameToStrike;

	internal int m_NbFrameToStrikeAlt;

	internal int m_NetOnStrikeNum;

	internal int m_NbDefaultStrike;

	internal int m_Num;

	/// <summary>
	/// Skid sounds still to play. SetMove sets it, decrements it once per sound played and zeroes
	/// it when the speed drops.
	/// </summary>
	internal int m_NbSkid;

	/// <summary>
	/// Time of the last skid sound. SetMove compares it with CGameTe.m_CurrentTime both to start a
	/// new skid series and to space the sounds within one.
	/// </summary>
	internal int m_LastSkidTime;

	internal int m_Grunt;

	internal int m_NbFrameToStrikeBeforePrediction;

	internal int m_DoNoStrikeBeforeFrame;

	internal int m_LoadedLevel;

	internal float m_HeadRotationX;

	internal float m_HeadRotationY;

	internal float m_PrevPredHeadRotX;

	internal float m_PrevPredHeadRotY;

	internal float m_RotCoeff;

	internal EPlayStyleFlag m_StyleFlag;

	internal int m_FireOnServe;

	/// <summary>
	/// Previous value passed to SetMove. A skid series can only start when the new move is its
	/// negation or zero.
	/// </summary>
	internal int m_LastMove;

	internal int m_InputDirectionBit;

	internal int m_InputAmplitudeBit;

	internal int m_StrikeControlId;

	internal EStrikeControl m_StrikeControl;

	internal EStrikeControl m_LastStrikeControl;

	internal CObject3D m_AccelerationSmoke;

	/// <summary>
	/// Released and set to null only by Uninit(true).
	/// </summary>
	internal CObject3D m_pShadowSimple;

	internal ParticleSystem m_AccelerationSmokePP;

	internal int m_NbUnsurePrediction;

	internal int m_NbFrameIgnoredForStrike;

	internal bool m_SureShotPrediction;

	internal bool m_AlwaysSurePred;

	internal CInterpolableObject3D m_AimingFront;

	internal CInterpolableObject3D m_AimingBack;

	internal string m_IniSection;

	/// <summary>
	/// Ini section that GetBoneName searches for bone aliases.
	/// </summary>
	internal string m_BoneSectionName;

	internal CTooIni.CSection m_pInGameSection;

	internal EKnowGoodPos m_KnowGoodPos;

	internal int m_GoodBallStep;

	internal CTooFloat m_NbSecondBeforeThink;

	internal CTooFloat m_RecheckSecond;

	internal CTooFloat m_MaxSpeed;

	internal CTooFloat m_SpeedResistancePow;

	internal CTooFloat m_AccCoeff;

	internal CTooFloat m_FemaleSkillSub;

	internal CTooFloat m_LevelSkillScale;

	internal CTooFloat m_LevelDistributionPow;

	internal CTooFloat m_PreparationScale;

	internal CTooFloat m_PreparationScaleToVolley;

	internal CTooFloat m_BaseRallyDist;

	internal CTooFloat m_RacketReachDiff;

	internal CTooFloat m_RacketVolleyReachDiff;

	internal CTooFloat m_AccelerationHalfLife;

	internal CTooFloat m_NbAcceleration;

	internal CTooFloat m_Breath;

	internal CTooFloat m_Energy;

	internal CTooFloat m_RestoreBreath;

	internal CTooFloat m_RestoreEnergy;

	internal CTooFloat m_TiredBreath;

	internal CTooFloat m_Tiredness;

	internal CTooFloat m_InitialTiredness;

	internal CTooFloat m_LoadedBallDifficultyScale;

	internal CTooFloat m_LoadedPrecisionScale;

	internal CTooFloat m_GoodStrikeTime;

	internal CTooFloat m_LastStrikeTime;

	internal CTooFloat m_BlockTime;

	internal CTooFloat m_1stButtonReleaseTimeOnServe;

	internal CTooFloat m_2ndButtonReleaseTimeOnServe;

	internal CTooFloat m_WingSideRatio;

	internal CTooFloat m_LastAccelerationTime;

	internal Dictionary<string, CCustomizedTexture> m_CustomizedTexture = new Dictionary<string, CCustomizedTexture>();

	internal Dictionary<string, Material> m_CustomizedMaterial = new Dictionary<string, Material>();

	internal Vector3 m_PrevPredPos = Vector3.zero;

	private const int es_HandBounceThrow_FrameAdvancePercent = 75;

	internal static int[] m_AnimNameHash;

	internal static int[] m_AnimSpeedHash;

	internal static int[][] m_AnimLayerNameHash;

	internal static int m_SpeedHash;

	internal double m_OutfitImageProcessingTime;

	internal EHand m_PreviousHand;

	internal bool m_NewMeshForCalculateSweetSpot;

	internal CPlayer.SInput[] m_InputByFrame = CArray.New<CPlayer.SInput>(32, true);

	internal SSoundByFrame[][] m_SoundByFrame = CArrayTe.NewSSoundByFrame(32, 2);

	internal SStrikeResult[][] m_ServeResult = CArrayTe.NewSStrikeResult(2, 350);

	/// <summary>
	/// Cleared on every Uninit call, whether or not All is set.
	/// </summary>
	internal int[] m_NbServe = new int[2];

	internal EAnimation m_FutureAnim;

	/// <summary>
	/// One flag per entry of m_AllAnimName.
	/// </summary>
	internal bool[] m_AnimJustLoaded = new bool[m_AllAnimName.Length];

	internal CSkinEntity.CBone m_pBoneHandL;

	internal CSkinEntity.CBone m_pBoneHandR;

	internal CSkinEntity.CBone m_pBoneRacket;

	internal CSkinEntity.CBone m_pBoneRacketDelta;

	internal CSkinEntity.CBone m_pBonePelvis;

	internal CSkinEntity.CBone m_pBoneRootRotation;

	internal CSkinEntity.CBone m_pBoneBase;

	internal CSkinEntity.CBone m_pBoneHead;

	internal CSkinEntity.CBone m_pBoneNeck;

	internal CSkinEntity.CBone m_pBoneUpperSpine;

	internal CSkinEntity.CBone m_pBoneSpine;

	internal CSkinEntity.CBone m_pBoneLegLeft;

	internal CSkinEntity.CBone m_pBoneLegRight;

	internal CSkinEntity.CBone m_pBoneClavicleLeft;

	internal CSkinEntity.CBone m_pBoneClavicleRight;

	internal CSkinEntity.CBone m_pBoneRacketMesh;

	internal CSkinEntity.CBone m_pBoneRacketVisible;

	internal CSkinEntity.CBone m_pBoneSweetSpot;

	internal CSkinEntity.CBone m_pBoneArmTwist0L;

	internal CSkinEntity.CBone m_pBoneArmTwist1L;

	internal CSkinEntity.CBone m_pBoneArmTwist0R;

	internal CSkinEntity.CBone m_pBoneArmTwist1R;

	internal CSkinEntity.CBone m_pBoneUpperArmL;

	internal CSkinEntity.CBone m_pBoneUpperArmR;

	internal CSkinEntity.CBone m_pBoneOffHandRegular;

	internal CSkinEntity.CBone m_pBoneOffHandAlternate;

	internal CSkinEntity.CBone m_pBoneHandCenterL;

	internal CSkinEntity.CBone m_pBoneHandCenterR;

	internal int m_HeadWorldAxisX;

	internal int m_HeadWorldAxisY;

	internal int m_HeadWorldAxisZ;

	internal int m_HandUpAxis;

	internal Vector3 m_RacketBasePos;

	internal Vector3 m_ClavicleLeftBasePos;

	internal Vector3 m_ClavicleRightBasePos;

	internal Quaternion m_RacketBaseRotation;

	internal SPointTF m_HandThrowBall;

	internal SPointTF m_HandThrowBallBase;

	internal SPointTF m_HandThrowBallUp;

	internal SPointTF m_HandBounceBall;

	internal SPointTF m_HandBounceBallBase;

	internal SPointTF m_HandBounceBallUp;

	internal SPointTF m_ServeRacketHitBase;

	internal SPointTF m_Good;

	internal SPointTF m_From;

	internal int m_Fire;

	internal int m_LastPreparation;

	internal int m_LastDirFrame;

	internal int m_LastDir;

	internal float m_MouseJx;

	internal float m_MouseJy;

	internal float m_SubjectiveAngX;

	internal float m_SubjectiveAngY;

	internal float m_HudStress;

	internal CTooFloat m_Vjx;

	internal CTooFloat m_Wjx;

	internal CTooFloat m_Wjz;

	internal CTooFloat m_Jx;

	internal CTooFloat m_Jy;

	internal CTooFloat m_InputLastAmplitudeRaiseTime;

	internal CTooFloat m_JxOnServe;

	internal CTooFloat m_JyOnServe;

	internal CTooFloat m_FormOfDay;

	internal CTooFloat m_PreparationTime;

	internal CTooFloat m_TimeLeftAfterReachBall;

	internal CTooFloat m_SpeedWhenReachingBall;

	internal CTooFloat m_PrevHeight;

	internal CTooFloat m_PrevWeight;

	internal CTooFloat m_YonLastStrike;

	internal CTooFloat m_PrevPrecision;

	internal CTooFloat m_PerfectPositionSecond;

	internal float m_PrevMuscleRatio;

	internal CTooFloat m_HandBounceScale;

	internal float m_InputPreviousAmplitude;

	internal bool m_BallTooHighStrike;

	internal bool m_LastStrikeBeforeRebound;

	internal bool m_GuessedOut;

	internal bool m_GotLucky;

	internal bool m_Aimed;

	internal bool m_TurningAroundStrike;

	internal bool m_Distant;

	internal bool m_PrevWhiteOutfit;

	internal bool m_NoAlternateAccelerationAnim;

	internal bool m_PrevNoAltAccAnim;

	internal bool m_DontInterpolateNextFrame;

	internal bool m_AllowAutoPosWhenPressingBeforeOpponentStrike;

	internal bool m_PrevUpdateForMenu;

	internal EForcedError m_ForcedError;

	internal CAnimator m_Animator;

	internal CMenuObject3d m_MenuObject3d;

	internal CPlayer.SPersistentIK m_IK;

	internal const int es_IkNbGetFuturePos = 2;

	internal FullBodyBipedIK m_FullBodyIK;

	/// <summary>
	/// When null, GetScalingForAnim falls back to a height of 185.
	/// </summary>
	internal CTooIni.CSection m_pMeshSection;

	internal PlantHeels m_PlantHeel;

	internal Vector3 m_PrevOffHandDelta;

	internal bool m_InStableOffHandPosition;

	internal bool m_StableOffHandThisFrame;

	internal float m_LookIkWeightSpeed;

	internal Vector3 m_LookingTarget;

	internal CTooFloat m_IkHead_PrevX;

	internal bool m_IkHeadInterpolatingFromCurrentAnim;

	internal float m_ScalingForAnim;

	internal EStrikePhase m_Striking;

	internal EAnimation m_LastStrike;

	internal const float es_Outfit_Precision = 100f;

	internal const float es_MinSat = 0.25f;

	private const string es_TexturePath = "Models/Textures/";

	private const string es_CustomMaterialTag = "Custom-";

	private const int es_ExtraFrameToStrike = 1;

	internal static double m_ElapsedMsForImpactPrediction;

	internal static int m_NbImpactPredictionLoop;

	internal const int es_DragSpeedThreshold = 1;

	internal CTooInterface m_pInterface;

	internal EAnimation m_CurrentAnimIK = EAnimation.es_None;

	internal CPlayer.CIkGroundedFoot[] m_GroundedFoot = CArray.New<CPlayer.CIkGroundedFoot>(2, true);

	internal Vector3 m_StableOffHandDelta = Vector3.zero;

	internal Quaternion[] m_IkHeadBaseRotation = new Quaternion[2];

	internal CPlayer.CStrikeAvrStat[][][] m_StrikeAvrStat = CArray.New<CPlayer.CStrikeAvrStat>(2, 3, 3, false);

	internal UnityEngine.Transform[] m_OnImpact = new UnityEngine.Transform[8];

	public CPlayer()
	{
		// Zeroes rotation, position, inertia, joystick values, all skills and all talents, then
		// calls InvalidateOutfit as the last step.
		this.m_Rotation = (CTooFloat)0;
		this.m_pMeshSection = null;
		this.m_pBoneHandL = (this.m_pBoneRacket = null);
		this.m_RunPhase = ERunPhase.e_RP_OnSpot;
		this.m_MouseJx = (this.m_MouseJy = 0f);
		// Both previous height and weight start at -1.
		this.m_PrevWeight = (this.m_PrevHeight = (CTooFloat)(-1));
		this.m_LegStrikeSecond = (CTooFloat)0;
		CTooFloat x;
		// The chained assignment sets z, y and x of the inertia to zero.
		this.m_Inertia.z = (x = (this.m_Inertia.y = (x = (this.m_Inertia.x = (CTooFloat)0))));
		this.m_Wjz = (CTooFloat)0;
		x = (CTooFloat)0;
		this.m_Pos.z = x;
		x = (CTooFloat)0;
		this.m_Pos.y = x;
		x = (CTooFloat)0;
		this.m_Pos.x = x;
		this.m_Jy = (x = (CTooFloat)0);
		this.m_Jx = x;
		this.m_Fire = 0;
		for (int i = 0; i < 42; i++)
		{
			this.m_Skill[i] = (CTooFloat)0;
		}
		for (int j = 0; j < 35; j++)
		{
			this.m_Talent[j] = (CTooFloat)0;
		}
		this.InvalidateOutfit();
	}

	/// <summary>
	/// Indexes the lookup table with the animation value modulo 11, so animations 11 apart share an
	/// entry. For example, animation value 13 reads entry 2.
	/// </summary>
	internal static EBaseSkill Anim2sk(EAnimation Anim)
	{
		return CPlayer.m_Anim2sk[(int)Anim % 11];
	}

	/// <summary>
	/// Uses the same modulo-11 lookup as Anim2sk on the stat table and returns the entry as an int.
	/// </summary>
	internal static int Anim2stat(EAnimation Anim)
	{
		return (int)CPlayer.m_Anim2stat[(int)Anim % 11];
	}

	internal CTooFloat x
	{
		get
		{
			return this.m_Pos.x;
		}
		set
		{
			this.m_Pos.x = value;
		}
	}

	internal CTooFloat y
	{
		get
		{
			return this.m_Pos.y;
		}
		set
		{
			this.m_Pos.y = value;
		}
	}

	internal CTooFloat z
	{
		get
		{
			return this.m_Pos.z;
		}
		set
		{
			this.m_Pos.z = value;
		}
	}

	/// <summary>
	/// Call it whenever the move input changes. It decides whether a skid series starts and plays
	/// at most one skid sound per call.
	/// </summary>
	internal void SetMove(int NewMove)
	{
		if (NewMove != this.m_LastMove)
		{
			// A new series needs |inertia.x| of at least CTF.Pc(350) and more than 1000 time units
			// since the last skid.
			if (CMath.Abs(this.m_Inertia.x) >= CTF.Pc(350) && CGameTe.m_CurrentTime > this.m_LastSkidTime + 1000)
			{
				if (NewMove == -this.m_LastMove || NewMove == 0)
				{
					// The skid count is |inertia.x| / CTF.Pc(220), truncated. For example, an
					// inertia of CTF.Pc(440) gives 2 skid sounds.
					this.m_NbSkid = (CMath.Abs(this.m_Inertia.x) / CTF.Pc(220)).GetInt();
				}
			}
			// Updated even when no skid starts, so the next call compares against the latest move.
			this.m_LastMove = NewMove;
		}
		// Each following sound waits |inertia.x| * 40 time units after the previous one, so faster
		// players get longer gaps.
		if (this.m_NbSkid != 0 && CGameTe.m_CurrentTime > this.m_LastSkidTime + CMath.Abs(this.m_Inertia.x) * 40)
		{
			// When speed falls below CTF.Pc(190) or the court has a negative skid sound index, the
			// remaining skids are dropped through the else branch.
			if (CMath.Abs(this.m_Inertia.x) >= CTF.Pc(190) && CPlayer.m_pCourt.m_SkidSound >= 0)
			{
				// Volume is 0.65 when the player's side multiplied by the camera render side is
				// positive, and 0.9 otherwise.
				float volume = (this.m_Side * CPlayer.m_pCourt.m_Cam.RenderSide > 0) ? 0.65f : 0.9f;
				this.m_NbSkid--;
				this.m_LastSkidTime = CGameTe.m_CurrentTime.GetInt();
				// The sound id is 17 plus the court's skid sound index. The player's x divided by
				// 16 is passed as an int.
				CPlayer.m_pCourt.PlaySound(this.m_Num, false, (ESoundTe)(17 + CPlayer.m_pCourt.m_SkidSound), (int)(this.x.GetFloatChecked() / 16f), true, 0, -1, volume);
			}
			else
			{
				this.m_NbSkid = 0;
			}
		}
	}

	/// <summary>
	/// With All set, it also unloads shaders, releases all 41 animations and the simple shadow. The
	/// serve counts are cleared in both cases.
	/// </summary>
	internal void Uninit(bool All = false)
	{
		if (All)
		{
			this.UnloadShaders();
			int num = 0;
			while (num < 41)
			{
				this.m_Anim[num].Uninit();
				num++;
			}
			if (this.m_pShadowSimple != null)
			{
				this.m_pShadowSimple.Uninit();
				this.m_pShadowSimple = null;
			}
		}
		CArray.Clear<int>(this.m_NbServe);
	}

	internal string GetBoneName(string BoneName)
	{
		// Returns the alias found in m_BoneSectionName, with the name itself as the default, so a
		// name with no alias passes through unchanged.
		return CGameTe.m_pModelIni.GetString(this.m_BoneSectionName, BoneName, BoneName);
	}

	/// <summary>
	/// If the plain bone exists, or SubType is '\0', that bone is used directly. Otherwise the
	/// plain name is hidden and suffixed variants are tried from SubType down to 'a'. For example,
	/// "Cap" with 'c' tries "Capc", "Capb", then "Capa". Unlike SetBoneScale, this method does not
	/// resolve aliases.
	/// </summary>
	internal void SetBoneVisibility(string BoneName, bool Visible, char SubType = '\0')
	{
		if (SubType != '\0' && this.GetBone(BoneName, false) == null)
		{
			// With SubType '\0', this recursive call skips the variant search and goes straight to
			// the base method.
			this.SetBoneVisibility(BoneName, false, '\0');
			while (SubType >= 'a')
			{
				string text = BoneName + SubType;
				if (this.GetBone(text, false) != null)
				{
					BoneName = text;
					break;
				}
				// A name ending in 't' returns without changing visibility once a variant is not
				// found.
				if (BoneName[BoneName.Length - 1] == 't')
				{
					return;
				}
				SubType -= '\u0001';
			}
			// Reached with SubType below 'a' only when no suffixed variant existed, or when
			// SubType started below 'a'.
			CAssert.Check(SubType >= 'a', string.Empty);
		}
		base.SetBoneVisibility(BoneName, Visible, true);
	}

	internal void SetBoneScale(string BoneName, float Scale, bool Mul = false)
	{
		// The alias is resolved first, so callers may pass either the alias or the real bone name.
		BoneName = this.GetBoneName(BoneName);
		base.SetBoneScale(BoneName, Scale, Mul);
	}

	/// <summary>
	/// Returns null for a missing bone, and logs a warning naming the bone and this player's number
	/// unless WarningIfNotFound is false.
	/// </summary>
	internal CSkinEntity.CBone GetBoneByAlias(string BoneName, bool WarningIfNotFound = true)
	{
		BoneName = this.GetBoneName(BoneName);
		CSkinEntity.CBone bone = this.GetBone(BoneName, false);
		if (bone == null && WarningIfNotFound)
		{
			Debug.LogWarningFormat("Warning: bone '{0}' not found for player {1:D}\n", new object[]
			{
				BoneName,
				this.m_Num
			});
		}
		return bone;
	}

	/// <summary>
	/// A missing bone returns null, after the warning from GetBoneByAlias.
	/// </summary>
	internal Transform GetBoneTransform(string BoneName)
	{
		CSkinEntity.CBone boneByAlias = this.GetBoneByAlias(BoneName, true);
		if (boneByAlias == null)
		{
			return null;
		}
		return boneByAlias.m_Transform;
	}

	/// <summary>
	/// A negative index means the bone is missing. It is logged and still returned, so callers must
	/// check it.
	/// </summary>
	internal int GetBoneIndex(string BoneName)
	{
		BoneName = this.GetBoneName(BoneName);
		int boneIndex = base.GetBoneIndex(BoneName);
		if (boneIndex < 0)
		{
			Debug.LogWarningFormat("Warning: bone '{0}' not found for player {1:D}\n", new object[]
			{
				BoneName,
				this.m_Num
			});
		}
		return boneIndex;
	}

	/// <summary>
	/// Racket is 2 divided by (Normal + 1), so it shrinks as Normal grows. For example, a Normal of
	/// 3 would give a Racket of 0.5.
	/// </summary>
	internal static void GetBozoScale(out CTooFloat Normal, out CTooFloat Racket)
	{
		Normal = CTooFloat.Percent(275);
		Racket = 2 / (Normal + 1);
	}

	/// <summary>
	/// The scales are multiplied onto the current bone scales. With the cheat flag off, the
	/// reciprocals are applied, which cancels an earlier application with the flag on. So calls
	/// must pair with a matching call made while the flag was set.
	/// </summary>
	internal void Bozo()
	{
		CTooFloat cTooFloat;
		CTooFloat cTooFloat2;
		CPlayer.GetBozoScale(out cTooFloat, out cTooFloat2);
		float bonusScale = cTooFloat.GetFloatChecked();
		float bonusScale2 = cTooFloat2.GetFloatChecked();
		if ((CGameTe.m_Court.m_CheatMode & ECheat.e_Cheat_Bozo) == 0)
		{
			bonusScale = 1f / bonusScale;
			bonusScale2 = 1f / bonusScale2;
		}
		this.SetBoneScale("Head", bonusScale, true);
		this.SetBoneScale("FootL", bonusScale, true);
		this.SetBoneScale("FootR", bonusScale, true);
		this.SetBoneScale("HandL", bonusScale, true);
		this.SetBoneScale("HandR", bonusScale, true);
		this.SetBoneScale("Racket", bonusScale2, true);
		this.SetBoneScale("RacketVisible", bonusScale2, true);
	}

	/// <summary>
	/// Multiplies the offset by 0.01 and divides it by m_Scaling times the bone's own scale before
	/// the bone transform applies its scale. It then swaps y and z and multiplies by 100 to return
	/// to the input's units and axis order.
	/// </summary>
	internal void GetPointInBone(CSkinEntity.CBone Bone, SPointTF PointTF, out Vector3 Out)
	{
		Vector3 vec = CTF.GetVec3(ref PointTF) * 0.01f;
		vec /= this.m_Scaling * CSkinEntity.GetBoneScale(Bone);
		Out = Bone.m_Transform.TransformPoint(vec);
		CToo.Swap<float>(ref Out.y, ref Out.z);
		Out *= 100f;
	}

	/// <summary>
	/// Same mapping as the transform-based overload, but it uses the supplied matrix in place of
	/// the bone's current transform.
	/// </summary>
	internal void GetPointInBone(CSkinEntity.CBone Bone, SPointTF PointTF, out Vector3 Out, ref Matrix4x4 BoneBaseMat)
	{
		Vector3 vec = CTF.GetVec3(ref PointTF) * 0.01f;
		vec /= this.m_Scaling * CSkinEntity.GetBoneScale(Bone);
		Out = BoneBaseMat.MultiplyPoint3x4(vec);
		CToo.Swap<float>(ref Out.y, ref Out.z);
		Out *= 100f;
	}

	/// <summary>
	/// SPointTF wrapper: maps through the Vector3 overload, then converts the result with
	/// CTF.GetPosTF.
	/// </summary>
	internal void GetPointInBone(CSkinEntity.CBone Bone, SPointTF Point, out SPointTF Out)
	{
		Vector3 vector;
		this.GetPointInBone(Bone, Point, out vector);
		Out = CTF.GetPosTF(ref vector);
	}

	/// <summary>
	/// SPointTF wrapper around the matrix overload.
	/// </summary>
	internal void GetPointInBone(CSkinEntity.CBone Bone, SPointTF Point, out SPointTF Out, ref Matrix4x4 BoneBaseMat)
	{
		Vector3 vector;
		this.GetPointInBone(Bone, Point, out vector, ref BoneBaseMat);
		Out = CTF.GetPosTF(ref vector);
	}

	/// <summary>
	/// With GetPosInWorld set, it returns the raw Unity world point, skipping the y/z swap and the
	/// multiplication by 100.
	/// </summary>
	internal void GetPointInBone(CSkinEntity.CBone Bone, Vector3 Point, out Vector3 Out, bool GetPosInWorld = false)
	{
		Point *= 0.01f;
		Point /= this.m_Scaling * CSkinEntity.GetBoneScale(Bone);
		Out = Bone.m_Transform.TransformPoint(Point);
		if (!GetPosInWorld)
		{
			CToo.Swap<float>(ref Out.y, ref Out.z);
			Out *= 100f;
		}
	}

	/// <summary>
	/// Vector3 form of the matrix overload. It always swaps y and z and multiplies by 100.
	/// </summary>
	internal void GetPointInBone(CSkinEntity.CBone Bone, Vector3 Point, out Vector3 Out, ref Matrix4x4 BoneBaseMat)
	{
		Point *= 0.01f;
		Point /= this.m_Scaling * CSkinEntity.GetBoneScale(Bone);
		Out = BoneBaseMat.MultiplyPoint3x4(Point);
		CToo.Swap<float>(ref Out.y, ref Out.z);
		Out *= 100f;
	}

	/// <summary>
	/// Reads Height from the mesh section, defaulting to 185, and returns m_ScalingTF * Height /
	/// 185. For example, a height of 200 with m_ScalingTF 1 gives about 1.08.
	/// </summary>
	internal CTooFloat GetScalingForAnim()
	{
		CTooFloat cTooFloat = (this.m_pMeshSection != null) ? new CTooFloat(this.m_pMeshSection.GetString("Height", "185", true)) : CTF.Fi(185);
		CTooFloat x = 185 / cTooFloat;
		return this.m_ScalingTF / x;
	}

	/// <summary>
	/// Smash and backhand smash use m_RacketEnd as is. Every other animation moves y out by 40 *
	/// m_RacketScale; for example, a scale of 1 gives y = 70 + ball radius + 40.
	/// </summary>
	internal SPointTF GetRacketEnd(EAnimation Anim)
	{
		if (Anim == EAnimation.e_Smash || Anim == EAnimation.e_SmashBH)
		{
			return this.m_RacketEnd;
		}
		return new SPointTF(this.m_RacketEnd.x, this.m_RacketEnd.y + 40 * this.m_RacketScale, this.m_RacketEnd.z);
	}

	private const int es_NbSmoothFrame = 5;
}
