/*
 * Builds and refreshes one tennis player's per-match state. This covers the in-game ini section,
 * the coaching entries, stress, skill summaries, a skill checksum, and speed and acceleration
 * tables. BaseInit creates m_pInGameSection, which FinalInit, UpdateSimpleSkill callers and Reset
 * then write into, so BaseInit must run before them. LastReset applies stress to the skill array
 * and derives the speed parameters. It then simulates movement frame by frame while the player's
 * position, inertia and input are saved and restored around the run. The force and coaching
 * getters read the shared m_Skill, m_Talent and m_CoachingValue arrays filled here.
 */
using UnityEngine;

internal partial class CPlayer:CSkinEntity
{
 internal void BaseInit(
)
{string r="";r=string.Format("InGame_p{0:D}",m_Num+1);
m_pInGameSection = CToo.m_Ini.FindSection(CMenuManagerSys.GetIniText(r),true,true);
m_pInGameSection.m_DoNotSave = true;
m_pInGameSection.SetValue("InjuryNum",-1,CToo.m_Ini);
m_pInGameSection.SetValue("NameS",m_InfoBnk.ShortName,CToo.m_Ini);
m_pInGameSection.SetValue("NameVS",m_InfoBnk.VeryShortName,CToo.m_Ini);
// The chained assignment zeroes both the boost point count and the boost value.
m_XpBoost=(CTooFloat)(m_XpBoostNbPoint=0);
m_Breath=(CTooFloat)1;
m_Energy=(CTooFloat)1;
m_Tiredness=(CTooFloat)0;
// The rally stress rate is kept when the demo has just started, so it survives this reinit.
if(!m_pCourt.m_DemoJustStarted){m_RallyStressRate=(CTooFloat)0;}
// This is nonzero only for a female player when Feminize() is true; LastReset tests it to pick the
// acceleration coefficient formula.
m_FemaleSkillSub=(Feminize()&&m_Info.Female)?(CTF.Pc(es_RacketExtraReachWhenRunningToTheSide)):CTF.m_0;
m_CoachingLastChangeTime=(CTooFloat)(-1000);
m_CoachingLastChangedValue=ECoachingValue.e_Nb;
m_CoachingGiveMalusForChange=(false);
m_CoachingTemporaryMalus=(CTooFloat)0;
m_CoachingMalus=m_CoachingMalusStart;
m_pInGameSection.SetValue("XpBoostBonus",(m_MaxXpBoost).GetFloatChecked(),CToo.m_Ini);
m_pInGameSection.SetValue("XpBoostAmount",0,CToo.m_Ini);
m_pInGameSection.SetValue("CoachingMalusStart",(m_CoachingMalusStart).GetFloatChecked(),CToo.m_Ini);
}//======================================================================================================================
internal void InitBasedOnOtherPlayers(
)
{CPlayer adv;
// (m_Num&1)^1 is the opposing team's parity: players 0 and 2 give 1, players 1 and 3 give 0. The
// skill 31 penalty applies only when that side is not a double team and no demo is being recorded.
if(!(m_pCourt.m_DoubleTeam[(m_Num&1)^1])&&CGameSys.m_DemoMode!=EDemoMode.e_DM_Record)
{adv=m_pCourt.m_Player[(m_Num&1)^1];
// Both the current and the original skill arrays are lowered, so later resets that start from the
// originals keep the penalty.
if(adv.m_Talent[(int)ETalent.e_Hand]<0){m_Skill[31]-=es_AimRunGoodDist;m_OriginalSkill[31]-=es_AimRunGoodDist;}
}
m_AllowAutoPosWhenPressingBeforeOpponentStrike=(false);
// This starts at the opponent parity and steps by 2, so player 0 checks players 1 and 3. Any AI
// opponent of level 3 or more turns the flag on.
for(int i=(m_Num&1)^1;i<4;i+=2)
{adv=m_pCourt.m_Player[i];
if(adv.m_Info.Soul==ESoul.e_AI&&adv.m_Info.Level>=3){m_AllowAutoPosWhenPressingBeforeOpponentStrike=(true);}
}
}//======================================================================================================================
internal void FinalInit(
)
{int i,j;CTooFloat flt;string r="";
if(m_Info.Soul==ESoul.e_AI)
{m_MinAutoPosSpeed=CMath.Sqrt(CMath.Squared(m_AutoMoveSpeedFrontal[((int)(m_Info.AutoPos))])+CMath.Squared(m_AutoMoveSpeedLateral[((int)(m_Info.AutoPos))]))+CTF.m_1percent;
}
// The smoke object is built only on the first call and reused afterwards; it starts hidden and its
// name carries the player number.
if(m_AccelerationSmoke==null)
{m_AccelerationSmoke=(new CObject3D("Smoke",CObject3D.EGrabMaterial.e_Shared,false));
m_AccelerationSmokePP=m_AccelerationSmoke.m_Obj.GetComponent<ParticleSystem>();
m_AccelerationSmoke.SetActive(false);
m_AccelerationSmoke.NumerizeName(m_Num);
}
flt=(m_XpBoost*m_MaxXpBoost);
m_pInGameSection.SetValue("XpBoostChoice",Mathf.Round(flt.GetFloatChecked()),CToo.m_Ini);
// There are two rows of coaching entries. Each tracked entry is created once, named "XpBoost" or
// "XpBoostDummy" for the XP boost value and "Coaching_ij" otherwise (i=1, j=3 gives
// "Coaching_13"). Its value is pushed again on every call.
for(i=0;i<2;i++)
{for(j=0;j<((int)(ECoachingValue.e_Nb));j++)
{if(m_pCoachingEntry[i][j]==null)
{ECoachingValue e = (ECoachingValue)j;
switch(e)
{
case ECoachingValue.e_XpBoost:
r=(i==0)?("XpBoost"):("XpBoostDummy");
break;
default:
r=string.Format("Coaching_{0:D}{1:D}",i,j);
break;
}
m_pCoachingEntry[i][j]=CGameSys.TrackEntry(m_pInGameSection.m_Name,CMenuManagerSys.GetIniText(r),0);
}
m_pCoachingEntry[i][j].SetValue(m_CoachingValue[i][j]);
}
}
if(m_pCoachingMalus==null){m_pCoachingMalus=CGameSys.TrackEntry(m_pInGameSection.m_Name,"CoachingMalus",0);}
m_pCoachingMalus.SetValue(m_CoachingMalus.GetFloatChecked());
m_pInGameSection.SetValue("TacticForCoaching",m_TacticForCoaching,CToo.m_Ini);
m_IK.Clear();
}
//======================================================================================================================
internal void CopyBackSkillToWorldTourPlayer(
)
{if(m_Info.Soul==0||m_InfoBnk.TourNum==-1){return;}
CPlayerBnk wt=CGame.m_Tour.GetPlayerBnk(m_InfoBnk.TourNum);
for(int i=0;i<CWorldTour.m_SkillToCopyBack.Length;i++)
{int j=(int)(CWorldTour.m_SkillToCopyBack[i]);
// Each listed skill is clamped at zero before it is written into the tour bank.
wt.Skill[j]=Mathf.Max(0,m_Skill[j].GetFloatChecked());
}
}
//======================================================================================================================
internal int GetCoaching(
ECoachingValue Num)
{bool home;
      // In a match, values from RotationPush_Normal to AttackStyle_Control pick their row by serve
      // parity: home is (ServiceNum==1) XOR being on the returner team. Other values pick their
      // row by team alone. Outside a match, home is always true.
      if (m_pCourt.m_Match != 0) {
        if (Num >= ECoachingValue.e_RotationPush_Normal && Num <= ECoachingValue.e_AttackStyle_Control) { //depend on player on service or receiver
          home = (m_pCourt.m_ServiceNum == 1) ^ OnReturnerTeam();
        } else {//depend on team
          home = OnReturnerTeam();
        }
      } else home = (true);
      return m_CoachingValue[CToo.Index(home)][((int)(Num))];
    }
//======================================================================================================================
internal void SetCoaching(
ECoachingValue Num,
int Value)
{m_CoachingValue[0][((int)(Num))]=m_CoachingValue[1][((int)(Num))]=Value;
}
//======================================================================================================================
internal void UpdateSimpleSkill(
string pSection)
{string r="";
int i,j;float flt=0;
for(i=0;i<m_SkillToSimpleSkill.Length;i++)
{float f=0;
for(j=0;j<m_SkillToSimpleSkill[i].Length;j++){f+=(m_Skill[((int)(m_SkillToSimpleSkill[i][j]))]).GetFloatChecked();}
// Each simple skill is the rounded mean of its mapped skills; for example 60, 70 and 81 give 211/3
// = 70.3, stored as 70. Max(1, length) makes an empty mapping give 0 instead of dividing by zero.
m_SimpleSkill[i]=Mathf.RoundToInt(f/Mathf.Max(1,m_SkillToSimpleSkill[i].Length));
// Only named simple skills are written and weighted into Skill_Total.
if(m_SkillName[i]!=null)
{r="Skill_"+m_SkillName[i];
CToo.m_Ini.SetValue(pSection,CMenuManagerSys.GetIniText(r),m_SimpleSkill[i]);
flt+=m_SimpleSkill[i]*m_SimpleScale[i];
}
}
CToo.m_Ini.SetValue(pSection,"Skill_Total",Mathf.Round(flt));
CToo.m_Ini.SetValue(pSection,"Skill_Crc",(ulong)(GetSkillCrc()));
string txt = (m_FormOfDay.GetFloatChecked()*es_Outfit_Precision).ToString("0.0");
CToo.m_Ini.SetValue(pSection,"FormOfDay",txt);
// The tip shows "100" whenever form of day is negative; otherwise it repeats the one-decimal
// FormOfDay text.
CToo.m_Ini.SetValue(pSection,"FormOfDayTip",(m_FormOfDay<0)?"100":txt);
}//======================================================================================================================
internal uint GetSkillCrc(
)
{uint k=0;
int i;int j;
// The checksum covers indices 0 to 44, plus 45 for AI players, and skips 37 to 41. Indices below
// 42 use twice the skill as an integer. Indices 42 to 44 use talent 33, style and AutoPos. Index
// 45 uses a level-based value.
j=45;if(m_Info.Soul==ESoul.e_AI){j++;}
for(i=0;i<j;i++)
{
if(i>=37&&i<=41)continue;
uint a;
if(i<42)
{a=((uint)((2*m_Skill[i]).GetInt()));
}else
{
switch(i-42)
{
case 0:a=((uint)(Mathf.RoundToInt(m_Talent[33].GetFloatChecked())));break;
case 1:a=((uint)(m_InfoBnk.Style));break;
case 2:a=((uint)(m_Info.AutoPos));break;
default:a=((uint)((es_RacketLenghtAfterSweetSpot*(m_Info.Level+m_LevelFraction)).GetInt()));break;
}
}
// Each value is XORed with an index-dependent constant, added to k, shifted left 3, and its
// overflow above 24 bits folded back in before masking. For example, with a=0 at i=0, k=3504573
// becomes 28036584, then 28036585, then 11259369 after the mask.
k+=(a)^(uint)(3504573+i*67);
k<<=3;
k+=(k)>>24;
k&=(uint)((1<<24)-1);
}
return k;
}//======================================================================================================================
internal void Save(
string Section,
	EStrikeStatType Stat = EStrikeStatType.e_Total,
bool StatOnly = false)
{CPlayerBnk.ESaveMode mode=((Stat==EStrikeStatType.e_Total)||(Stat==EStrikeStatType.e_None))?(CPlayerBnk.ESaveMode.e_Skill):(CPlayerBnk.ESaveMode.e_NoSkill);
m_InfoBnk.Save(Section,mode,false);
m_Info.Save(Section,Stat,StatOnly);
if(mode==CPlayerBnk.ESaveMode.e_Skill){UpdateSimpleSkill(Section);}
}//======================================================================================================================
internal void ResetStat(string pSection)
{CArray.Clear(m_Info.NbStrike);
CArray.Clear(m_Info.Ace);
CArray.Clear(m_Info.Dist);
m_Info.Save(pSection,EStrikeStatType.e_Total,true);
}//======================================================================================================================
internal CTooFloat GetJumpBonus() {return m_StyleToJumpBonus[((int)(m_InfoBnk.Style))];}//======================================================================================================================
internal CTooFloat GetMaxSpeed()
{if(m_Info.Fatiguable&&(bool)m_Tiredness)
{CTooFloat f=m_Tiredness*CTF.Pc(16);
f+=CMath.Max(CTF.m_0,CTF.Pc(es_AimRunGoodDist)*(CTF.m_Half-m_Energy)*CTF.m_2);
return m_MaxSpeed*(CTF.m_1-CMath.Min(f,CTF.m_Half));
}
return m_MaxSpeed;
}//======================================================================================================================
internal CTooFloat GetLowSpeed(CTooFloat AccCoeff) {return CTF.Pc(es_RacketSize)+AccCoeff*CTF.Pc(es_HandBounceThrow_FrameAdvancePercent);
}//======================================================================================================================
internal void GetHiAcceleration(
CTooFloat Acceleration, out CTooFloat HiAcc,out CTooFloat HiDecel)
{HiAcc=Acceleration*CTF.Pc(100)+9;
HiDecel=Acceleration*CTF.Pc(120)+9;
HiDecel=CMath.Max(new CTooFloat(9),HiDecel*m_pCourt.m_HiDeceleration);
}//======================================================================================================================
internal void Reset(bool Serve = false) {
 int i;
 m_NbFrameToStrikeAlt=m_NbFrameToStrike=es_FTS_Unknown;
 m_DoNoStrikeBeforeFrame=0;
 m_Vjx=m_Wjx=m_Wjz=(CTooFloat)0;
 m_KnowGoodPos=EKnowGoodPos.e_KGP_Yes;
 m_RecheckSecond=(CTooFloat)0;
 m_Striking=EStrikePhase.e_None;
 m_LastStrike=EAnimation.es_None;
 m_LastStrikeBeforeRebound=(false);
 m_RacketLeft=m_RacketRight=(CTooFloat)es_HandBounceThrow_FrameAdvancePercent;
 m_StrikeControl=m_LastStrikeControl=EStrikeControl.e_None;
 m_GuessedOut=(m_GotLucky=(false));
 m_YonLastStrike=(CTooFloat)1189;
 m_ForcedError=EForcedError.e_FE_None;
 m_NetOnStrikeNum=-1;
 m_Aimed=(false);
 m_NbDefaultStrike=0;
 m_GoodStrikeTime=m_LastComboPhaseTime=(CTooFloat)0;
 m_ComboShot=EComboShot.e_CBS_None;m_ComboShotActivated=(m_TurningAroundStrike=(false));
 m_ComboShotStep=(0);
 m_LastStrikeTime=(CTooFloat)(-1);
 m_LastDirFrame=-100;
 m_LastDir=0;
 m_PerfectPositionSecond=(CTooFloat)0;
 // The chained assignment gives m_LastAccelBonus and m_From the same zero point.
 m_LastAccelBonus=m_From=new SPointTF((CTooFloat)0,(CTooFloat)0,(CTooFloat)0);
 m_BallGoSideOnLastNoButton.Set(0);
 m_1stButtonReleaseTimeOnServe=m_2ndButtonReleaseTimeOnServe=(CTooFloat)0;
 m_FireOnServe=0;
 m_JxOnServe=m_JyOnServe=(CTooFloat)0;
 m_NbSkid=(0);m_LastSkidTime=(0);
 m_PreparationTime=m_BlockTime=(CTooFloat)0;
 m_LastPreparation=-1;
 m_FutureAnim=EAnimation.es_None;
 m_pBallGoodStep=null;
 m_MaxHeight=m_MaxHeightFH;
 m_PrevPrecision=(CTooFloat)0;
 // Each play style maps to one bit, so style 2 gives flag value 4.
 m_StyleFlag=((EPlayStyleFlag)(1<<((byte)(m_InfoBnk.Style))));
 for(i=0;i<m_InputByFrame.Length;i++){m_InputByFrame[i].Clear();}
 for(i=0;i<m_SoundByFrame.Length;i++)
 {int j=m_SoundByFrame[i].Length;
 for(int l=0;l<j;l++){m_SoundByFrame[i][l].Clear();}
 }
 m_NbFrameIgnoredForStrike=m_NbUnsurePrediction=(0);
 m_SureShotPrediction=m_AlwaysSurePred=(false);
 // The aiming objects are created on the first call and cleared with ClearAiming(true); later
 // calls only call ClearAiming().
 if(m_AimingFront==null)
 {m_AimingFront=new CInterpolableObject3D("Aiming",CObject3D.EGrabMaterial.e_Instancied);
 m_AimingBack=new CInterpolableObject3D("Aiming",CObject3D.EGrabMaterial.e_Instancied);
 m_AimingFront.NumerizeName(m_Num,"-Front");m_AimingBack.NumerizeName(m_Num,"-Back");
 ClearAiming(true);
 }else ClearAiming();
 if(Serve)
 {m_RunPhase=ERunPhase.e_RP_OnSpot;
 m_Inertia.x=m_Inertia.y=(CTooFloat)0;
 m_SpriteState.SetAnim3d(EAnimation.e_ServiceIdleAlone,false);
 m_Rotation=m_TargetRotation=(CTooFloat)0;
 m_Good.z=(CTooFloat)0;m_GoodBallStep=(0);
 m_SpriteState.m_PrevAnim=EAnimation.es_None;
 m_SpriteState.m_PendingAnimBlend=(false);
 m_LegState.m_PrevAnim=m_LegState.m_Anim=m_LegState.m_PendingAnim=EAnimation.es_None;
 m_LegState.m_CurrentTime=m_LegStrikeSecond=(CTooFloat)0;
 m_LegState.m_PendingAnimBlend=(false);
 m_SpeedWhenReachingBall=m_TimeLeftAfterReachBall=(CTooFloat)0;
 m_StrikeControlId=-1;
 m_LastMove=0;
 m_SpriteState.m_PendingAnim=EAnimation.es_None;
 // On a serve, the player is placed on the spot with zero inertia, the service idle animation is
 // set and the leg state is reset. The good-position y is set to 1220 times the side.
 m_Good.y=1220*m_Side;
 m_LastGoodVolleyY=(CTooFloat)0;
 m_HeadRotationX=m_HeadRotationY=0;
 }else m_RunPhase=ERunPhase.e_RP_Accelerate;
 m_NbAcceleration=m_AccelerationHalfLife=(CTooFloat)0;
 // A soul 0 player skips the skin rotation, form application and ini writes below.
 if(m_Info.Soul==0)return;
 if(m_SkinMeshLayer!=null)
 {m_SkinMeshLayer.m_Transform.localRotation=(Quaternion.Euler((float)(0),
	(float)(1024*(1+m_Side.m_Side))*0.087890625f,(float)(0)));
 }
 ApplyFormOfDayAndSurface(!Serve,false); 
 m_pInGameSection.SetValue("Experience",m_Skill[35].GetFloatChecked(),CToo.m_Ini);
 SetAiThinkDelay(EAiThinkDelay.e_AITD_Rally);
 SavePreviousAnimState(true);
 // These flags are true outside a match; in a match they follow the serve-parity and team rules
 // also used by GetCoaching.
 m_pInGameSection.SetValue("PinnedDownServe",m_pCourt.m_Match==0||((m_pCourt.m_ServiceNum==1)^OnReturnerTeam()),CToo.m_Ini);
 m_pInGameSection.SetValue("PinnedDownRally",m_pCourt.m_Match==0||OnReturnerTeam(),CToo.m_Ini);
}//======================================================================================================================
internal void CalculateRallyForceAndStress(
)
{bool adv=m_pCourt.m_DoubleTeam[(m_Num+1)&1];
m_RallyForce=GetRallyForce(adv?1:0,m_BonusGround,(CTooFloat)0,m_pCourt.m_Player[adv?m_Num^1:(m_Num&1)^1]);
CTooFloat fl=GetSkillRate(ESkill.e_ColdBlood);
m_StressCoeff=CTF.Pc(es_RacketSize)-fl*CTF.Pc(es_HandBounceThrow_FrameAdvancePercent);
m_StressReduction=CMath.Lerp(CTF.m_0,CTF.Pc(es_AimRunGoodDist),(fl-CTF.Pc(es_BodyRotationSpeed))*CTF.m_2);
m_StressRate=(CTooFloat)0;
m_HudStress=0.0f;
if(!m_pCourt.m_NetworkGame && m_FormOfDay.m_f>=0)
{m_HudStress=(1.0f-m_FormOfDay.GetFloatChecked())*50.0f/(m_InfoBnk.Skill[29]+50.0f);
m_HudStress*=5;
}
// Round stress applies only when the original skill 29 is below the court's round stress. It is
// capped, then gets the base amount added, and is shifted right by one when this team trails in
// sets.
if(m_OriginalSkill[29]<m_pCourt.m_RoundStress)
{m_StressRate=CMath.Min(es_MaxRoundStress,(m_pCourt.m_RoundStress-m_OriginalSkill[29])*CTF.m_1percent);
m_StressRate+=es_BaseRoundStress;
m_HudStress+=m_StressRate.GetFloatChecked()*es_Outfit_Precision;
if(m_pCourt.m_Set[m_Num&1]<m_pCourt.m_Set[(m_Num&1)^1]){m_StressRate>>=1;}
}
}//======================================================================================================================
internal void LastReset()
{int i;
// A human player in TE mode takes no stress. Otherwise each of the first 42 skills loses skill *
// rate * its stress factor; for example, 80 * 0.1 * 0.5 takes it to 76.
if(CGame.m_TE && m_Info.Soul==ESoul.e_Human)
{m_StressRate=CTF.m_0;
m_HudStress=0.0f;
}else
{for(i=0;i<42;i++)
{CTooFloat ss=m_Skill[i]*m_StressRate*m_SkillToStress[i];
m_Skill[i]-=ss;
}
}
if((bool)m_RallyStressRate)
{for(i=0;i<42;i++)
{if(CWorldTour.m_BonusSkill[0,i]>0)
{CTooFloat ss=m_Skill[i]*m_RallyStressRate*m_SkillToStress[i];
m_Skill[i]-=ss;
}
}
}
// The start-of-point snapshot is taken after stress is applied, so it holds the stressed values.
for(i=0;i<42;i++){m_StartOfPointSkill[i]=m_Skill[i];}
ApplyEnergySpending();
m_WingSideRatio=CTF.Pc(es_AimRunGoodDist);
if((bool)m_Talent[32]){m_WingSideRatio-=CTF.Pc(5);}
for(i=0;i<3;i++)
{m_WingSideRatio+=(m_OriginalSkill[i]-m_OriginalSkill[3+i])*CTF.m_1percent/CTF.Pc(45);
}
// The signed square root keeps the sign but compresses the size; -0.25 becomes -0.5. Multiplying
// by the hand talent then sets its final sign.
m_WingSideRatio=CMath.Sign(m_WingSideRatio)*CMath.Sqrt(CMath.Abs(m_WingSideRatio));
m_WingSideRatio*=m_Talent[(int)ETalent.e_Hand];
if(m_Info.Level>=5&&m_Info.Soul==ESoul.e_AI)
{m_NbAcceleration=m_AccelerationHalfLife=(CTooFloat)0;
}else
{int bo=m_StyleToAccelerationBonus[((int)(m_InfoBnk.Style))];
m_NbAcceleration=(m_Skill[(int)ESkill.e_Stamina]+CTF.Pc(es_BodyRotationSpeed))/es_RacketExtraReachWhenRunningToTheSide+1+bo;
m_AccelerationHalfLife=1+CTF.Pc(es_RacketSize)*GetSkillRate(ESkill.e_Stamina);
}
CTooFloat sk=GetSkillRate(ESkill.e_Speed);
m_MaxSpeed=CMath.Lerp((CTooFloat)es_RacketLenghtAfterSweetSpot,(CTooFloat)31,sk)/CTF.Pc(360);
m_SpeedResistancePow=CMath.Lerp((CTooFloat)3,(CTooFloat)2,sk);
m_AccCoeff=(GetGenderedSkillRate(ESkill.e_Speed)+GetGenderedSkillRate(ESkill.e_Tonicity))*CTF.Pc(es_BodyRotationSpeed);
if((bool)m_FemaleSkillSub){m_AccCoeff+=CTF.Pm(65)*(1-2*CMath.Min(m_Talent[33]-155,(CTooFloat)40)/35);}
else {m_AccCoeff+=CTF.Pm(65)*(1-2*CMath.Min(m_Talent[33]-170,(CTooFloat)45)/es_SafeStrikeHeight);}
if(m_Info.Soul==ESoul.e_AI)
{m_Fire=0;
// AI max speed drops with level above 2 and rises for level 0 as the level fraction falls.
if(m_Info.Level>=2){m_MaxSpeed*=1-CTF.Pc(es_AimRunGoodDist*(m_Info.Level+m_LevelFraction-2));}
else if(m_Info.Level==0){m_MaxSpeed+=(1-m_LevelFraction)*2;}
m_LevelSkillScale=GetAiLevel(m_LevelToSkillScale);
m_LevelDistributionPow=GetAiLevel(m_LevelToRallyDistributionPow);
sk=(m_Skill[33]-80)*CTF.m_1percent;
CTooFloat tmp=m_LevelDistributionPow<CTF.Pc(es_CV_MaxMalus)?m_LevelDistributionPow*CTF.Pm(667):CTF.Pc(es_AimRunGoodDist);
m_LevelDistributionPow-=CMath.Lerp(CTF.m_0,tmp,sk);
m_PreparationScale=GetAiLevel(m_LevelToPreparationScale);
m_PreparationScaleToVolley=GetAiLevel(m_LevelToPreparationScaleToVolley);
SetBaseRallyDistance();
}else
{m_LevelSkillScale=CTF.m_1;
}
InitForm();
m_InitialTiredness=m_Tiredness;
IkHeadInit();
ECheat bak=m_pCourt.m_CheatMode;
// The ball wind cheat bit is masked off, and position, inertia and input are saved. This lets the
// movement precalculation run from a fixed start; everything is restored after the loop.
m_pCourt.m_CheatMode&=(ECheat)(~((int)(ECheat.e_BallWind)));
CTooFloat tmpx=x;CTooFloat tmpy=y;CTooFloat tmpix=m_Inertia.x;CTooFloat tmpiy=m_Inertia.y;CTooFloat tmpjx=m_Jx;CTooFloat tmpjy=m_Jy;
x=CTF.m_0;y=(CTooFloat)(m_Side*1189);
m_Inertia.x=m_Inertia.y=CTF.m_0;
m_Jx=CTF.m_1;m_Jy=CTF.m_0;
CTooFloat hsTime=CTF.m_0;
CTooFloat mxs=GetMaxSpeed();
int hsNum=0;int accIndex=0;
CTooFloat maxFactorPow=GetLowSpeed(m_AccCoeff)/m_MaxSpeed;CTooFloat dist0=CTF.m_0;CTooFloat time0=CTF.m_0;
CTooFloat speed0=CTF.m_0;CTooFloat accLast=CTF.m_0;CTooFloat accLastTime=CTF.m_0;bool accL1=false;
for(i=0;i<m_Acceleration.Length;i++){m_Acceleration[i].Clear();}
// The simulation runs in three phases. Full input on x accelerates the player, a reversed input
// brakes until inertia turns negative, and a restart at max speed with no input glides to zero
// speed. The loop ends only when MoveHuman returns exactly zero while gliding.
while(true)
{CTooFloat spd=MoveHuman(EMoveMode.e_Precal);
hsTime+=CGameTe.m_SecondByFrame;
if(m_Jx>0)//accelerating
{SRun about=m_Acceleration[accIndex];
CTooFloat accTime=(spd-accLast)/CGameTe.m_SecondByFrame;
// The first frame's acceleration is stored in AccStart. The next frame shifts it by half of
// (AccStart minus that frame's value), and it is then left alone.
if(about.AccStart==0){about.AccStart=accTime;accL1=true;}
else if(accL1){accL1=false;about.AccStart+=(about.AccStart-accTime)/2;}
// The first six acceleration stages each end when speed reaches mxs times maxFactorPow, and the
// threshold moves toward 1 after each stage. The final stage ends at mxs itself and writes
// m_Acceleration[6], so the array needs at least seven entries.
if(accIndex<6)
{if (spd >= mxs * maxFactorPow)
            {about.Time = hsTime - time0;
              about.Dist = CMath.Abs(x) - dist0;
              about.SpeedGain = spd - speed0;
              about.Speed0 = speed0;
              time0 = hsTime;
              dist0 = CMath.Abs(x);
              speed0 = spd;
              about.ComputeAcc();
              about.ComputeDeltaAcc(accTime, accLastTime);
              accIndex++;
              maxFactorPow = CMath.Lerp(maxFactorPow, CTF.m_1, CTF.Pc(es_BodyRotationSpeed));
            }
}else if (spd >= mxs) {
        about.Time = hsTime - time0;
        about.Dist = CMath.Abs(x) - dist0;
        about.SpeedGain = spd - speed0;
        about.Speed0 = speed0;
        about.ComputeAcc();
        about.ComputeDeltaAcc(accTime, accLastTime);
        // m_AvgAcc spans the whole run-up. The position and clock are then reset and braking
        // starts.
        m_AvgAcc.Time = hsTime;
        m_AvgAcc.Dist = CMath.Abs(x);
        m_AvgAcc.ComputeAcc();
        x = CTF.m_0;
        hsTime = CTF.m_0;
        m_Jx = -CTF.m_1;
      }
      accLast = spd;
      accLastTime = accTime;
    }else if(m_Jx<0)//decelerating
    {if(m_Inertia.x<0)//zero speed reached
      {m_DecelerationHard.Time=hsTime;
        m_DecelerationHard.Dist=CMath.Abs(x);
        m_DecelerationHard.ComputeAcc();
        m_Inertia.x=m_MaxSpeed;
        x=CTF.m_0;
        hsTime=CTF.m_0;
        m_Jx=CTF.m_0;
      }
    }else
    {//gliding
      if(spd==CTF.m_0)//zero speed reached
      {m_DecelerationCool.Time=hsTime;
        m_DecelerationCool.Dist=CMath.Abs(x);
        m_DecelerationCool.ComputeAcc();
        break;
      }
    }
    hsNum++;
  }
  x=tmpx;y=tmpy;m_Inertia.x=tmpix;m_Inertia.y=tmpiy;m_Jx=tmpjx;m_Jy=tmpjy;
m_pCourt.m_CheatMode=bak;
}//======================================================================================================================
internal CTooFloat GetSkillForce(CTooFloat Skill,
                                  int SkillNum,
                                  int Style,
                                  CTooFloat [] pBonusGround) {
      // A null ground bonus array counts as bonus 0. A positive ground bonus is added to the style
      // table bonus, after that bonus is divided down for skills 14 to 17 by the style's volley
      // training factor. A negative one divides the result: skill 50 with table bonus 2 and ground
      // -2 gives 50.
      CTooFloat b = pBonusGround!=null?pBonusGround[SkillNum]:CTF.m_0;
      CTooFloat bonus = (CTooFloat)CWorldTour.m_BonusSkill[Style, SkillNum];
      if (b > 0) {
        if (SkillNum >= 14 && SkillNum <= 17) bonus /= 1 + m_VolleyTrainingBonus[Style]*CTF.m_Half;
        bonus += b;
      }
      Skill *= bonus;
      if (b < 0) Skill /= -b;
      return Skill;
    }
//======================================================================================================================
internal CTooFloat GetRallyForce(
	int c,
CTooFloat [] pBonusGround,
CTooFloat Base,
CPlayer pAdv,
bool Mental = true)
{EPlayStyle style=m_InfoBnk.Style;
// For c of 1 or -2, Varied and Volleyer styles switch to the e_Nb row and every other style
// switches to the Volleyer row.
if(c==1||c==-2)
{if(style==EPlayStyle.e_Varied||style==EPlayStyle.e_Volleyer){style=EPlayStyle.e_Nb;}else{style=EPlayStyle.e_Volleyer;}
}
// The four sums cross skills 0-2 and 3-5 with bonus slots 0-2 and 3-5, giving two pairs of sums.
CTooFloat forceGRF=GetSkillForce(m_Skill[0],0,(int)style,pBonusGround)
+GetSkillForce(m_Skill[1],1,(int)style,pBonusGround)
+GetSkillForce(m_Skill[2],2,(int)style,pBonusGround);
CTooFloat forceERT=GetSkillForce(m_Skill[0],3,(int)style,pBonusGround)
+GetSkillForce(m_Skill[1],4,(int)style,pBonusGround)
+GetSkillForce(m_Skill[2],5,(int)style,pBonusGround);
CTooFloat forceGRT=GetSkillForce(m_Skill[3],3,(int)style,pBonusGround)
+GetSkillForce(m_Skill[4],4,(int)style,pBonusGround)
+GetSkillForce(m_Skill[5],5,(int)style,pBonusGround);
CTooFloat forceERF=GetSkillForce(m_Skill[3],0,(int)style,pBonusGround)
+GetSkillForce(m_Skill[4],1,(int)style,pBonusGround)
+GetSkillForce(m_Skill[5],2,(int)style,pBonusGround);
// In singles, when the opponent's skill 31 leads by more than the first margin, each pair is
// levelled to its smaller sum. Past the larger margin, the other member of the pair becomes 90
// percent of that sum; GRF 100 and GRT 120 become GRF 90 and GRT 100.
if(c==0&&pAdv!=null && pAdv.m_Skill[31]>m_Skill[31]+es_RacketExtraReachWhenRunningToTheSide)
{if(pAdv.m_Skill[31]>m_Skill[31]+es_BodyRotationSpeed)
{if(forceGRF<forceGRT)
{forceGRT=forceGRF;forceGRF*=CTF.Pc(90);
}else
{forceGRF=forceGRT;
forceGRT*=CTF.Pc(90);
}
if(forceERT<forceERF)
{forceERF=forceERT;forceERT*=CTF.Pc(90);
}else
{forceERT=forceERF;forceERF*=CTF.Pc(90);
}
}else
{forceGRT=forceGRF=CMath.Min(forceGRF,forceGRT);
forceERT=forceERF=CMath.Min(forceERF,forceERT);
}
}
bool GRTBetter=forceGRF+forceGRT<forceERT+forceERF;
bool nerveFor=m_Skill[(int)ESkill.e_BackhandVolley]<m_Skill[(int)ESkill.e_ForehandVolley];
// f starts from whichever pair has the larger total.
CTooFloat f=GRTBetter?forceERT+forceERF:forceGRF+forceGRT;
for(int i=es_AimRunGoodDist;i<(Mental?(42):(27));i++)
{CTooFloat sk;
// When backhand volley is below forehand volley, skills 14 and es_CV_MaxMalus trade places for
// their bonus slots.
if(nerveFor)
{if(i==es_CV_MaxMalus||i==14)
{sk=m_Skill[i==es_CV_MaxMalus?(14):(es_CV_MaxMalus)];
}else sk=m_Skill[i];
}else sk=m_Skill[i];
f+=GetSkillForce(sk,i,(int)style,pBonusGround);
}
if(c>-1&&pAdv!=null && pAdv.m_Talent[(int)ETalent.e_Hand]==-1)
{f*=CTF.Pc(96);//4% less power
}
f/=4;
// For c=-2, the force is scaled from 65 percent up to 100 percent by skill 36. Otherwise, with a
// ground bonus and c not 1, slot 42 of the ground bonus, squared with its sign kept and weighted
// by skill 18, scales both f and Base.
if(c==-2){f*=CTF.Pc(65)+CTF.Pc(35)*m_Skill[36]*CTF.m_1percent;}
else if(c!=1 && pBonusGround!=null)
{CTooFloat stfdsp=(es_BodyRotationSpeed-m_Skill[18])*CTF.m_1percent;
CTooFloat XG=stfdsp*CMath.Abs(pBonusGround[42])*pBonusGround[42];
f*=CTF.m_1+XG*CTF.Pc(es_RacketExtraReachWhenRunningToTheSide);
Base*=CTF.m_1+XG*CTF.Pc(es_CV_MaxMalus);
}
f+=Base;
// For negative c the result is normalised by (10000 + Base) percent; with Base 0 this divides f by
// 100.
if(c<=-1){f/=(10000+Base)*CTF.m_1percent;}
return f;
}//======================================================================================================================

}
