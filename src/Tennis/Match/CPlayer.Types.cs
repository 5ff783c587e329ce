/*
 * Holds the nested data types a tennis player uses, along with the strike, schedule and trainer
 * records around it. SRun models a run as distance growing as a cubic in time: ComputeDeltaAcc
 * fits its coefficients so the run ends exactly at Dist after Time, and SolveCubic then inverts
 * that curve to find when a given distance is reached. SPersistentIK packs impact IK state into
 * fixed-point shorts in a byte buffer. SStrikeResult and CSchedule stream themselves to a file,
 * and in each case Load reads fields in the order Save wrote them. CSchedule also builds its help
 * text in one shared static string.
 */
using System;
using UnityEngine;

//***************************************************************************
// CPlayer
//***************************************************************************
partial class CPlayer : CSkinEntity
{
  //***************************************************************************
  // SRun
  //***************************************************************************
  internal class SRun
  {
    //*************************************************************************
    internal CTooFloat a;
    /// <summary>
    /// Together with a above and c below, b holds the coefficients of GetDist, taken from AccGain,
    /// AccStart and Speed0 times 100 and divided by 6, 2 and 1. So GetDist(t) equals 100 times
    /// (Speed0·t + AccStart·t²/2 + AccGain·t³/6).
    /// </summary>
    internal CTooFloat b;
    internal CTooFloat c;
    /// <summary>
    /// vt, p and preQ are derived once in ComputeDeltaAcc for SolveCubic. vt shifts t to remove the
    /// quadratic term, p is the linear coefficient of the resulting depressed cubic, and preQ is
    /// the part of its constant term that does not depend on the distance passed in.
    /// </summary>
    internal CTooFloat vt;
    internal CTooFloat p;
    internal CTooFloat preQ;
    /// <summary>
    /// These widen the [0, Time] window on both sides by Time&gt;&gt;5, so SolveCubic can clamp a
    /// root that falls just outside the window instead of skipping it.
    /// </summary>
    internal CTooFloat LowMargin;
    internal CTooFloat HighMargin;
    /// <summary>
    /// SpeedScale multiplies only the acceleration part of GetSpeed. This lets the speed curve end
    /// at Speed0 + SpeedGain independently of the rescaling that makes GetDist end at Dist. As a
    /// result, GetSpeed is not always the derivative of GetDist/100.
    /// </summary>
    internal CTooFloat SpeedScale;

    /// <summary>
    /// AccStart is the acceleration at t = 0 and AccGain its constant rate of change per unit of
    /// time; ComputeDeltaAcc rescales both. Time, Dist, Speed0 and SpeedGain are the targets the
    /// fit reads, and Acc is set only by ComputeAcc.
    /// </summary>
    internal CTooFloat AccStart;
    internal CTooFloat AccGain;
    internal CTooFloat Time;
    internal CTooFloat Dist;
    internal CTooFloat Acc;
    internal CTooFloat SpeedGain;
    internal CTooFloat Speed0;

    //*************************************************************************
    internal void Clear()
    {
      // Resets only the starting speed, the speed gain and the starting acceleration; the
      // coefficients and fitted values keep their contents until ComputeDeltaAcc runs again.
      Speed0 = SpeedGain = AccStart = 0;
    }

    //*************************************************************************
    internal void ComputeAcc()
    {
      // With a speed gain, Acc is the average acceleration over the run. Without one, it is the
      // constant acceleration that covers Dist in Time from rest, using the same factor of 100
      // that GetDist applies. Example: Dist = 100 and Time = 1 give Acc = 2*100/(100*1) = 2.
      Acc = (SpeedGain != 0) ? (SpeedGain/Time) : 2*Dist/(100*CMath.Squared(Time));
    }

    //*************************************************************************
    internal void ComputeDeltaAcc(CTooFloat AccEnd, CTooFloat PrevFrameAcc)
    {
      // The target end acceleration is pushed further by half of its change since the previous
      // frame; for example, AccEnd = 4 after PrevFrameAcc = 2 becomes 5.
      AccEnd += (AccEnd - PrevFrameAcc)/2;

      // Acceleration is taken to change linearly from AccStart to AccEnd over Time, which gives
      // the constant rate AccGain.
      AccGain = (AccEnd - AccStart)/Time;
      // a, b and c are set here only so that GetDist(Time) can measure the unscaled profile; they
      // are rebuilt further down once the accelerations are rescaled.
      a = 100*AccGain/6;
      b = 100*AccStart/2;
      c = 100*Speed0;
      // c0 is the distance covered from the initial speed alone, and d1 is the part added by the
      // acceleration terms. Scaling both accelerations by Alpha = (Dist - c0)/d1 makes
      // GetDist(Time) land on Dist. Example: c0 = 40, d1 = 30 and Dist = 100 give Alpha = 2. When
      // d1 is zero the accelerations are left unchanged.
      CTooFloat c0 = 100*Speed0*Time;
      CTooFloat d1 = GetDist(Time) - c0;
      if (d1 != 0)
      {
        CTooFloat Alpha = (Dist - c0)/d1;
        AccStart *= Alpha;
        AccGain *= Alpha;
      }

      // SpeedScale must be 1 before GetSpeed is called, otherwise a value left from an earlier fit
      // would distort s0.
      SpeedScale = CTF.m_1;

      // s0 is the speed that the rescaled acceleration profile adds by Time, so SpeedScale =
      // SpeedGain/s0 makes GetSpeed(Time) equal Speed0 + SpeedGain. Example: AccStart = 1, AccGain
      // = 0 and Time = 2 give s0 = 2, so a SpeedGain of 4 yields SpeedScale = 2. A zero s0 keeps
      // the scale at 1.
      CTooFloat s0 = GetSpeed(Time) - Speed0;
      SpeedScale = (s0 != 0) ? (SpeedGain/s0) : CTF.m_1;

      // A rate of change below this threshold is treated as none, which sends SolveCubic down its
      // linear or quadratic branch instead of the cubic one.
      if (CMath.Abs(AccGain) < CTF.Pc(es_AimRunGoodDist))
      {
        AccGain = CTF.m_0;
      }

      // The coefficients are rebuilt from the rescaled, and possibly zeroed, accelerations;
      // GetDist and SolveCubic both read them.
      a = 100*AccGain/6;
      b = 100*AccStart/2;
      c = 100*Speed0;

      // Both checks compare the fitted curves with the targets at t = Time and allow an error of
      // CTF.Pc(1).
      CTooFloat CheckDist = GetDist(Time);
      CAssert.Check(CMath.Abs(Dist - CheckDist) < CTF.Pc(1));

      CTooFloat CheckSpeed = GetSpeed(Time);
      CAssert.Check(CMath.Abs(Speed0 + SpeedGain - CheckSpeed) < CTF.Pc(1));

      // With no acceleration change, a is zero, so SolveCubic returns through its lower-degree
      // branch and never reads vt, p or preQ.
      if (AccGain == 0)
      {
        vt = CTF.m_0;
        p  = 1000;
        preQ = CTF.m_0;
      }
      else
      {
        // To be used during SolveCubic()
        vt = -b/(3*a);
        // For a·t³ + b·t² + c·t + d = 0, substituting t = u + vt gives u³ + p·u + q = 0, where p =
        // c/a − (b/a)²/3 and q = preQ + d/a; this is the form SolveCubic works on.
        p = c/a - CMath.Squared(b/a)/3;
        preQ = 2*CMath.Squared(b/a)*b/(27*a) - b*c/(3*CMath.Squared(a));
      }

      LowMargin = -(Time>>5);
      HighMargin = Time + (Time>>5);
    }

    //*************************************************************************
    internal CTooFloat SolveCubic(CTooFloat d)
    {
      // Returns a time t at which a·t³ + b·t² + c·t + d = 0, that is, where GetDist(t) equals −d.
      // To find when a distance D is reached, d must therefore be −D. When a is zero the equation
      // drops to degree one or two.
      if (a == CTF.m_0)
      {
        if (AccStart == CTF.m_0)
        {
          // Without any acceleration the run is linear: c·t + d = 0 gives t = −d/(100·Speed0).
          return -d/(100*Speed0);
        }
        // Dividing b·t² + c·t + d = 0 through by 50·AccStart gives the roots (−Speed0 ± √(Speed0²
        // − 2·AccStart·d/100))/AccStart, which is what Delta and the two roots below compute.
        CTooFloat Delta = CMath.Squared(Speed0) - 2*AccStart*d/100;
        if (Delta >= CTF.m_0)
        {
          Delta = CMath.Sqrt(Delta);
          CTooFloat t0 = (-Speed0+Delta)/AccStart;
          CTooFloat t1 = (-Speed0-Delta)/AccStart;
          // Picks the smaller root when both are non-negative, the non-negative one when only one
          // is, and the one nearer zero when both are negative. Example: roots 3 and −1 give 3;
          // roots 2 and 5 give 2.
          return (t0 < CTF.m_0) ? ((t1 < CTF.m_0) ? CMath.Max(t0,t1) : t1) : (t1 < CTF.m_0 ? t0 : CMath.Min(t0,t1));
        }
        return CTF.m_0; // ??? Bad but never happens... 
      }

      // The cubic must be solved
      CTooFloat q  = preQ + d/a;

      // q²/4 + p³/27 is the discriminant of the depressed cubic. Zero or below means three real
      // roots, found with the trigonometric form; above zero means one real root, found with
      // Cardano's formula.
      CTooFloat uvRoot3 = CMath.Squared(q)/4 + CMath.Squared(p)*p/27;
      if (uvRoot3 <= 0)
      {
        CTooFloat sqrt, phi;
        // When p is nonzero here, a non-positive discriminant forces p below zero, so both square
        // roots have non-negative arguments. The roots are then 2·√(−p/3)·cos of a third of (phi
        // plus a multiple of a full turn) plus vt, with angles in the units CMath.PreciseAcos and
        // GetPreciseCos use.
        if (p != 0)
        {
          CTooFloat two4d = -q / (2*CMath.Sqrt(-CMath.Squared(p)*p/27));
          phi = CMath.PreciseAcos(two4d);
          sqrt = CMath.Sqrt(-p/3);
        }
        else
        {
          // When p is zero, a non-positive discriminant forces q to zero as well, so the only root
          // is vt. With sqrt at zero, every k yields vt, and phi's value does not affect the
          // result.
          phi = 1024;
          sqrt = CTF.m_0;
        }
        // The three roots are tried from k = 2 down to 0. The first root lying in [0, Time] is
        // returned, and one lying only inside the widened margins is clamped into [0, Time]. Both
        // tests run for each k before moving on, so a clamped root can win over an exact root at a
        // lower k.
        for (int k = 2; k >= 0; k--)
        {
          CTooFloat t = 2*sqrt*CMath.GetPreciseCos((phi + 2*k*2048)/3) + vt;
          if (t >= CTF.m_0 && t <= Time)
          {
            return t;
          }

          if (t >= LowMargin && t <= HighMargin)
          {
            return CMath.Clamp(t, CTF.m_0, Time);
          }
        }
        return Time/2; // So bad to hope...
      }

      // With one real root, u and v are the cube roots of −q/2 ± √D, and adding vt undoes the
      // shift.
      CTooFloat sqrt3 = CMath.Sqrt(uvRoot3);
      return uv(q, 1, sqrt3) + uv(q, -1, sqrt3) + vt;
    }
    //*************************************************************************
    internal CTooFloat uv(CTooFloat q, CTooFloat sg, CTooFloat SqrtDelta)
    {
      CTooFloat v0 = -q/2 + sg*SqrtDelta;
      // The root is taken of the magnitude and the sign is restored afterwards, so a negative v0
      // still yields a real cube root; for example, v0 = −8 gives −2.
      CTooFloat uv = CMath.Sign(v0)*CMath.Pow(CMath.Abs(v0), CTF.m_1/3);  
      return uv;
    }
    //*************************************************************************
    internal CTooFloat GetSpeed(CTooFloat t)
    {
      // Only the acceleration terms are scaled, so at t = 0 the result is Speed0 whatever
      // SpeedScale is.
      return Speed0 + (AccStart*t + AccGain*CMath.Squared(t)/2) * SpeedScale;
    }

    //*************************************************************************
    internal CTooFloat GetDist(CTooFloat t)
    {
      CTooFloat t2  = CMath.Squared(t);
      // There is no constant term, so every run starts at distance 0; the coefficients are those
      // ComputeDeltaAcc set last.
      return c*t + b*t2 + a*t2*t;      
    }

    //*************************************************************************
    internal void Print(string Type)
    {
      Debug.LogFormat("SRun '{0}' : Time = {1:f} ; Dist = {2:f} ; Acc = {3:f}\n",
        Type,
        Time.GetFloatChecked(),
        Dist.GetFloatChecked(),
        Acc.GetFloatChecked());
    }    
  }

  //***************************************************************************
  // SInput
  //***************************************************************************
  internal class SInput
  {
    // int8
    //*************************************************************************
    internal sbyte Fire;
    internal CTooFloat Jx;
    internal CTooFloat Jy;
    internal CTooFloat Vjx;
    internal CTooFloat Wjx;
    internal CTooFloat Wjz;


    //*************************************************************************
    internal void Clear()
    {
      Fire = 0;
      Jx = Jy = Vjx = Wjx = Wjz = CTF.m_0;
    }
  }

  //***************************************************************************
  // SAnimToCustom
  //***************************************************************************
  internal class SAnimToCustom
  {
    internal ECustomAnim Index;
    internal string pMaxEntry;
  }

  //***************************************************************************
  // SBoneWeightScale
  //***************************************************************************
  internal class SBoneWeightScale
  {
    internal string pName;
    internal int NotOnAxis;
    internal float Coeff;
    internal bool CancelTranslationFromParentScale;
  }

  //***************************************************************************
  // SPersistentIK
  //***************************************************************************
  // Only IK from an impact with a network packet sequence are stored
  internal struct SPersistentIK
  {
    /// <summary>
    /// Scalar floats are stored as shorts after multiplying by es_SaveScale, so they keep three
    /// decimals and must stay within about ±32.767. Angles use es_AngleScale instead, giving steps
    /// of 0.02 within about ±655. The cast truncates toward zero: for example, 1.2345 is saved as
    /// 1234 and loaded back as 1.234.
    /// </summary>
    const float es_SaveScale = 1000.0f;
    const float es_AngleScale = 50.0f;
    const float es_LoadScale = 1.0f/es_SaveScale;

    //*************************************************************************
    internal void Clear()
    {
      // Resets only the previous-frame flag and the lower global weight; the stored impact data is
      // left as it is.
      m_ActiveOnPreviousFrame = false;
      m_LowerGlobalWeight = 0.0f;
    }

    //*************************************************************************
    internal static int GetSize()
    {
      // The formula counts six vectors of three shorts, eight scaled floats, three bools, two
      // racket values, four shorts for the quaternion and one for the frame count: 36 + 16 + 3 + 4
      // + 8 + 2 = 69 bytes. It must be kept in step with Save and Load.
      return sizeof(short) * 3 * 6 + sizeof(short) * 8 + sizeof(bool) * 3 + sizeof(short) * 2 + sizeof(short) * 4 + sizeof(short);
    }

    //*************************************************************************
    internal void Save(CByteBuffer Buf, CPlayer p)
    {
      // The parameter p is used by neither Save nor Load. Fields are written in a fixed order that
      // Load reads back identically, so adding a field means changing Save, Load and GetSize
      // together.
      Buf.SetVec3(m_BallPosOnImpact, es_SaveScale);
      Buf.SetVec3(m_ClampedBallPosOnImpact, es_SaveScale);
      Buf.SetVec3(m_PlayerPositionOnImpact, es_SaveScale);
      Buf.SetVec3(m_OtherHandPositionOnImpact, es_SaveScale);
      Buf.SetVec3(m_PelvisBasePos, es_SaveScale);
      Buf.SetVec3(m_Delta, es_SaveScale); // ??? Not required but security against a missing reset...

      Buf.SetShort((short)(m_TimeOnImpact*es_SaveScale));
      Buf.SetShort((short)(m_RunSpeed*es_SaveScale));
      Buf.SetShort((short)(m_DistToBall*es_SaveScale));
      Buf.SetShort((short)(m_AngleHand*es_AngleScale));
      Buf.SetShort((short)(m_LowerGlobalWeight*es_SaveScale));
      Buf.SetShort((short)(m_DeltaDownForBackBending*es_SaveScale));
      Buf.SetShort((short)(m_HeightDownFromBackBending*es_SaveScale));
      Buf.SetShort((short)(m_LowerCoeff*es_SaveScale));

      Buf.SetBool(m_ActiveOnPreviousFrame);
      Buf.SetBool(m_ImpactOccurred);
      Buf.SetBool(m_TooFarOfBallOnX);  

      // The racket values are converted to float first so they share the same fixed-point encoding
      // as the other scalars.
      Buf.SetShort((short)(m_RacketLeft.GetFloatChecked()*es_SaveScale));
      Buf.SetShort((short)(m_RacketRight.GetFloatChecked()*es_SaveScale));

      Buf.SetQuaternion(m_PelvisBaseRot);

      Buf.SetShort(m_PreviousNbFrametoStrike);
    }

    //*************************************************************************
    internal void Load(CByteBuffer Buf, CPlayer p)
    {
      m_BallPosOnImpact             = Buf.GetVec3(es_LoadScale);
      m_ClampedBallPosOnImpact      = Buf.GetVec3(es_LoadScale);
      m_PlayerPositionOnImpact      = Buf.GetVec3(es_LoadScale); 
      m_OtherHandPositionOnImpact   = Buf.GetVec3(es_LoadScale);
      m_PelvisBasePos               = Buf.GetVec3(es_LoadScale);
      m_Delta                       = Buf.GetVec3(es_LoadScale);

      m_TimeOnImpact                = Buf.GetShort()*es_LoadScale;
      m_RunSpeed                    = Buf.GetShort()*es_LoadScale;
      m_DistToBall                  = Buf.GetShort()*es_LoadScale;
      // The angle is divided by es_AngleScale rather than multiplied by es_LoadScale, matching the
      // scale Save used for it.
      m_AngleHand                   = Buf.GetShort()*1.0f/es_AngleScale;
      m_LowerGlobalWeight           = Buf.GetShort()*es_LoadScale;
      m_DeltaDownForBackBending     = Buf.GetShort()*es_LoadScale;
      m_HeightDownFromBackBending   = Buf.GetShort()*es_LoadScale;
      m_LowerCoeff                  = Buf.GetShort()*es_LoadScale;

      m_ActiveOnPreviousFrame       = Buf.GetBool();
      m_ImpactOccurred              = Buf.GetBool();
      m_TooFarOfBallOnX             = Buf.GetBool();      

      // CTooFloat.NewChecked rebuilds the racket values from the decoded floats, mirroring the
      // GetFloatChecked calls in Save.
      m_RacketLeft                  = CTooFloat.NewChecked(Buf.GetShort()*es_LoadScale);
      m_RacketRight                 = CTooFloat.NewChecked(Buf.GetShort()*es_LoadScale);

      m_PelvisBaseRot               = Buf.GetQuaternion();

      m_PreviousNbFrametoStrike     = Buf.GetShort();
    }

    internal Vector3 m_BallPosOnImpact;
    internal Vector3 m_ClampedBallPosOnImpact;
    internal Vector3 m_PlayerPositionOnImpact;
    internal Vector3 m_OtherHandPositionOnImpact;
    internal Vector3 m_PelvisBasePos;
    internal Vector3 m_Delta;
    internal float m_TimeOnImpact;
    internal float m_RunSpeed;
    internal float m_DistToBall;
    internal float m_AngleHand;
    internal float m_LowerGlobalWeight;
    internal float m_DeltaDownForBackBending;
    internal float m_HeightDownFromBackBending; // ??? Should be recomputable but avoid RayCasting in PassiveUpdate...
    internal float m_LowerCoeff;

    internal bool m_ActiveOnPreviousFrame;
    internal bool m_ImpactOccurred;
    internal bool m_TooFarOfBallOnX;

    internal CTooFloat m_RacketLeft;
    internal CTooFloat m_RacketRight;

    // Match any previous difference of position and orientation of pelvis during the animation
    internal Quaternion m_PelvisBaseRot;

    internal int m_PreviousNbFrametoStrike;
  }

  /// <summary>
  /// e_Nb must stay last so that its value, 2, counts the entries before it.
  /// </summary>
  internal enum EStrikeAvrType
  {
    e_Forehand,
    e_Backhand,

    // Leave at the end
    e_Nb
  }

  /// <summary>
  /// e_Both is an ordinary entry with value 2, so e_Nb is 3.
  /// </summary>
  internal enum EStrikeAvrStat
  {
    e_Normal, // Values corresponds to file and rank !!!
    e_Accel,

    e_Both,

    // Leave at the end
    e_Nb
  }

  /// <summary>
  /// The three aliases are declared after e_Nb so they reuse values 0 to 2 while e_Nb stays 3:
  /// e_Near equals e_All, e_Medium equals e_3meterPlus, and e_Far equals e_3meter.
  /// </summary>
  internal enum EStrikeAvrDepth
  {
    e_All,
    e_3meterPlus,
    e_3meter,

    // Leave at the end
    e_Nb,
    e_Near = e_All,
    e_Medium = e_3meterPlus,
    e_Far = e_3meter
  }

  //***************************************************************************
  // CIkGroundedFoot
  //***************************************************************************
  internal class CIkGroundedFoot
  {
    internal Vector3 m_Pos;
    internal bool m_Grounded;
    internal float m_Weight;
  }

  //***************************************************************************
  // EBoneModel
  //***************************************************************************
  internal enum EBoneModel
  {
    e_No = 0,
    e_Yes = 1,
    e_BoneAlreadyFound = 2,
    e_DefaultToNone = 3,
    e_Blendshape = 4,
  }

  //***************************************************************************
  // EBoneOnImpact
  //***************************************************************************
  internal enum EBoneOnImpact
  {
    /// <summary>
    /// e_Nb is 8 and counts the bones from e_Pelvis (0) to e_SweetSpot (7).
    /// </summary>
    e_Pelvis = 0,
    e_Spine0,
    e_Spine1,
    e_Spine2,
    e_Arm,
    e_Hand,
    e_Racket,
    e_SweetSpot,
    e_Nb
  };

  //***************************************************************************
  // ETimeLeftMode
  //***************************************************************************
  internal enum ETimeLeftMode
  {
    e_TLM_Normal, 
    e_TLM_GetReachedPosInTime,
    e_TLM_DecelerateCool,
    e_TLM_GotReachedPos,
  };

  //***************************************************************************
  // EServeSpin
  //***************************************************************************
  enum EServeSpin
  {
    e_Slice,
    e_Twist,
    e_Topspin,
    e_Nb
  }

  //***************************************************************************
  // EStepMode
  //***************************************************************************
  internal enum EStepMode
  {
    e_SM_FavoriteStep,
    e_SM_ToEnd,
    e_SM_ToRebound,
  }

  //***************************************************************************
  // SServeSpinSort
  //***************************************************************************
  struct SServeSpinSort 
  {
    internal EServeSpin Spin;
    internal int Weight;
  };

  //***************************************************************************
  // CCustomizedTexture
  //***************************************************************************
  internal class CCustomizedTexture
  {
    internal CTooIni m_Ini;
    // Cannot use Config file as it would interfere with "shared headgear/handgear/..."
    internal Texture2D m_Texture;
    internal Texture2D m_Metallic;
    internal Texture2D m_NormalMap;
    /// <summary>
    /// Unlike the other flags, which start false, m_1stTime starts true for every new instance.
    /// </summary>
    internal bool m_1stTime = true;

    // Copy Alpha of Default into New ???
    internal bool m_AutoMetallic;

    internal bool m_Modified;
    internal bool m_MetalModified;
    internal bool m_NormalModified;
  }

  //***************************************************************************
  // SComboPhase
  //***************************************************************************
  internal class SComboPhase
  {
    internal int Fire;
    internal int Jy;  
  }

  //***************************************************************************
  // CStrikeAvrStat
  //***************************************************************************
  internal class CStrikeAvrStat
  {
    internal float m_TotalSpeed;
    internal int m_TotalCount;

    //*************************************************************************
    internal void Reset()
    {
      m_TotalSpeed = 0;
      m_TotalCount = 0;
    }

    //*************************************************************************
    internal void Add(float Speed)
    {
      // Add only accumulates; the average is worked out when printing, as the total divided by the
      // count.
      m_TotalSpeed += Speed;
      m_TotalCount++;
    }

    //*************************************************************************
    internal void Print(string Prefix)
    {
      // With no strikes recorded, the average prints as 0 instead of dividing by zero. Speeds show
      // at most one decimal; for example, a total of 450 over 4 strikes prints 112.5.
      Debug.LogFormat("{0}Avr Speed = {1:0.#}km/h\n{0}Nb Strike = {2}",
        Prefix,
        (m_TotalCount > 0) ? m_TotalSpeed/m_TotalCount : 0,
        m_TotalCount);
    }
  }

  //***************************************************************************
  // EPhysicalPrecision
  //***************************************************************************
  internal enum EPhysicalPrecision
  {
    e_EPP_Normal,
    e_EPP_MaxLength,
    e_EPP_MinLength
  }

  //***************************************************************************
  // ECopyAlpha
  //***************************************************************************
  internal enum ECopyAlpha
  {
    e_No,
    e_Yes,
    e_SetDefault,
  }
}

//***************************************************************************
// SStrikeContext
//***************************************************************************
class SStrikeContext
{
  //*************************************************************************
  internal void CopyFrom(SStrikeContext Other)
  {
    // Copies each field from Other by assignment. A field added to the class must also be added
    // here, or it keeps its old value after a copy.
    Context        = Other.Context;
    Anim           = Other.Anim;
    BaseAnim       = Other.BaseAnim;
    Opponent       = Other.Opponent;
    CrowdAttitude  = Other.CrowdAttitude;
    NbRebound      = Other.NbRebound;
    StrikeStep     = Other.StrikeStep;
    Power          = Other.Power;
    PowerBase      = Other.PowerBase;
    Consistency    = Other.Consistency;
    Precision      = Other.Precision;
    PrecisionBase  = Other.PrecisionBase;
    PowerMinusStaminaAndStrength = Other.PowerMinusStaminaAndStrength;
    PowerMinusConcentration      = Other.PowerMinusConcentration;
    BallDifficulty           = Other.BallDifficulty;
    BallDiffCoeff            = Other.BallDiffCoeff;
    PrecisionFromPreparation = Other.PrecisionFromPreparation;
    PreparationTime          = Other.PreparationTime;
    SweetSpotCoeff           = Other.SweetSpotCoeff;
    SweetSpotScale           = Other.SweetSpotScale;
    ConsistencyB             = Other.ConsistencyB;
    Speed                    = Other.Speed;
    SpeedIn                  = Other.SpeedIn;
    HorizontalSpeedIn        = Other.HorizontalSpeedIn;
    SpeedBonus               = Other.SpeedBonus;
    AbsorbSpeedRate          = Other.AbsorbSpeedRate;
    CounterSk                = Other.CounterSk;
    AimX = Other.AimX;
    TargetY = Other.TargetY;
    Wx                       = Other.Wx;
    Wz                       = Other.Wz;
    DirAngle                 = Other.DirAngle;
    SecondSinceLastStrike    = Other.SecondSinceLastStrike;
    RelativeRunSpeed         = Other.RelativeRunSpeed;
    UseAcceleration          = Other.UseAcceleration;
    ShoulderHeightAcceleration = Other.ShoulderHeightAcceleration;
    CurvedSlice                = Other.CurvedSlice;
    OneHandedBackHand          = Other.OneHandedBackHand;
    StrikeType                 = Other.StrikeType;
    FaultToStrongerStrike      = Other.FaultToStrongerStrike;
    Stance                     = Other.Stance;

    // PrecisionZone is filled through its own CopyFrom rather than assigned, so this context keeps
    // the rectangle it was created with.
    PrecisionZone.CopyFrom(Other.PrecisionZone);

    BallPos                  = Other.BallPos;
    BallSpeed                = Other.BallSpeed;
    BallSpin                 = Other.BallSpin;
    OpponentGood             = Other.OpponentGood;
    OpponentPos              = Other.OpponentPos;
    Pos                      = Other.Pos;
    Inertia                  = Other.Inertia;

    SkillNum                  = Other.SkillNum;
    TopSpinSk                 = Other.TopSpinSk;
    TopSpinMax                = Other.TopSpinMax;
    AccelerationTiringScale   = Other.AccelerationTiringScale;
    BadChoice                 = Other.BadChoice;
  }

  // int32
  //*************************************************************************
  internal EStrikeContext Context;  
  internal EAnimation Anim;
  internal EAnimation BaseAnim;
  internal int Opponent;
  internal int CrowdAttitude;
  internal int NbRebound;
  internal int StrikeStep;
    
  internal CTooFloat Power;
  internal CTooFloat PowerBase;
  internal CTooFloat Consistency;
  internal CTooFloat Precision;
  internal CTooFloat PrecisionBase;
  internal CTooFloat PowerMinusStaminaAndStrength;
  internal CTooFloat PowerMinusConcentration;
  internal CTooFloat BallDifficulty;
  internal CTooFloat BallDiffCoeff;

  internal CTooFloat PrecisionFromPreparation;
  internal CTooFloat PreparationTime;
  internal CTooFloat SweetSpotCoeff;
  internal CTooFloat SweetSpotScale;
  internal CTooFloat ConsistencyB;
  internal CTooFloat Speed;
  internal CTooFloat SpeedIn;
  internal CTooFloat HorizontalSpeedIn;
  internal CTooFloat SpeedBonus;
  internal CTooFloat AbsorbSpeedRate;
  internal CTooFloat CounterSk;

  internal CTooFloat AimX;
  internal CTooFloat TargetY;    
  internal CTooFloat Wx;
  internal CTooFloat Wz;
  internal CTooFloat DirAngle;
  internal CTooFloat SecondSinceLastStrike;
  internal CTooFloat RelativeRunSpeed;
  internal bool UseAcceleration;
  internal bool ShoulderHeightAcceleration;
  internal bool CurvedSlice;
  internal bool OneHandedBackHand;
  internal CRectangleTF PrecisionZone = new CRectangleTF();

  internal EStrikeType StrikeType;
  internal EStrikeControl FaultToStrongerStrike;
  internal EStrikeStance Stance;

  internal SPointTF BallPos;
  internal SPointTF BallSpeed;
  internal SPointTF BallSpin;
  internal SPointTF OpponentGood;
  internal SPointTF OpponentPos;
  internal SPointTF Pos;
  internal SPointTF Inertia; // Deduced from speed and position...
  internal EBaseSkill SkillNum;
  internal CTooFloat TopSpinSk;
  internal CTooFloat TopSpinMax;
  internal CTooFloat AccelerationTiringScale;
  internal CTooFloat BadChoice;
}

//***************************************************************************
// SStrikeResult
//***************************************************************************
class SStrikeResult
{
  //*************************************************************************
  internal void Save(CTooFile Fp)
  {
    // Writes the bounce point, then Result as one byte and Side as one signed byte; Load reads
    // them back in this same order.
    Bounce.Save(Fp);
    Fp.WriteByte((byte)Result);
    Fp.WriteSByte((sbyte)Side);
  }

  //*************************************************************************
  internal void Load(CTooFile Fp)
  {
    Bounce.Load(Fp);
    Result = (EResult)Fp.ReadByte();
    // Side is updated in place through Set rather than replaced with a new instance.
    Side.Set(Fp.ReadSByte());
  }

  // int32
  //*************************************************************************
  internal enum EResult
  {
    e_Unset,
    e_Out,
    e_InNet,
    e_Ace,
    e_Winner,
    e_InPlay
  }

  internal SPointTF Bounce;
  internal EResult Result;
  internal CSide Side = new CSide();
}

//***************************************************************************
// CSchedule
//***************************************************************************
class CSchedule // Used by Config for CPlayerConfig
{
  /// <summary>
  /// es_MaxStep is 42 (14*3) and bounds both the step array and the step count Load accepts.
  /// </summary>
  internal const int es_MaxStep = 14*3;
  internal const int es_NbBodyTraining = 7;

  //*************************************************************************
  internal int Save(CTooFile Fp)
  {
    // Writes the name, the step count and then only the first m_NbStep steps; the return value is
    // always 0.
    Fp.WriteString(m_Name);
    Fp.WriteInt(m_NbStep);
    for (int i = 0; i < m_NbStep; ++i)
    {
      m_Step[i].Save(Fp);
    }
    return 0;
  }

  //*************************************************************************
  internal void Load(CTooFile Fp, int Version)
  {
    m_Name = Fp.ReadString();
    int NbStep = Fp.ReadInt();
    // The count is checked before any step is read, so a value outside 0..42 throws
    // FormatException instead of indexing past m_Step. By then m_Name has already been replaced,
    // while m_NbStep keeps its previous value.
    if (NbStep < 0 || NbStep > es_MaxStep)
    {
      throw new FormatException("Invalid schedule step count: " + NbStep);
    }
    m_NbStep = NbStep;
    for (int i = 0; i < m_NbStep; ++i)
    {
      // Version is passed down to each step.
      m_Step[i].Load(Fp, Version);
    }
  }

  //*************************************************************************
  internal void CopyFrom(CSchedule Other)
  {
    // Only the first m_NbStep steps are copied, into this schedule's own SStep objects. Entries
    // beyond the count keep what they held, and Save and GetHelpText never reach them.
    m_Name = Other.m_Name;
    m_NbStep = Other.m_NbStep;
    for (int s = 0; s < m_NbStep; s++)
    {
      m_Step[s].CopyFrom(Other.m_Step[s]);
    }
  }

  /// <summary>
  /// Returns a multi-line summary with totals. TotalHour sums all step hours, and TotalXP sums the
  /// hours of mental steps only. FirstStepIsTiring is set when the first step is anything but body
  /// training, or is body training that CWorldTour.IsTiring reports as tiring. Example: Mental 2h
  /// followed by Skill 3h gives TotalHour = 5, TotalXP = 2 and FirstStepIsTiring = true.
  /// </summary>
  internal string GetHelpText(int PlayerNum, out int TotalHour, out int TotalXP, out bool FirstStepIsTiring)
  {
    TotalHour = TotalXP = 0;
    FirstStepIsTiring = false;
    for (int s = 0; s < m_NbStep; s++)
    {
      CSchedule.SStep Step = m_Step[s];
      TotalHour += Step.NbHour;
      if (s == 0 && (Step.Mode != ETrainingKind.e_Body || CWorldTour.IsTiring((CWorldTour.ETraining)Step.Num)))
      {
        FirstStepIsTiring = true;
      }
      if (Step.Mode == ETrainingKind.e_Mental)
      {
        TotalXP += Step.NbHour;
      }
    }

    // The text is built in the static m_HelpText, which every CSchedule shares, so each call
    // overwrites the previous result.
    m_HelpText = string.Format(CMenuSys.GetText("SchedTotalHour"), TotalHour);
    if (TotalXP > 0)
    {
      m_HelpText += "\n";
      m_HelpText += string.Format(CMenuSys.GetText("SchedTotalXP"), TotalXP);
    }

    string Template = CMenuSys.GetText("SchedDetail");
    for (int s = 0; s < m_NbStep; s++)
    {
      CSchedule.SStep Step = m_Step[s];
      string Name;
      switch (Step.Mode)
      {
      case ETrainingKind.e_Skill:
      case ETrainingKind.e_Mental:
        // Skill and mental steps use a two-digit, one-based key; for example, Num 4 reads
        // "SkillName05".
        Name = CMenuSys.GetText("SkillName" + (Step.Num + 1).ToString("D2"));
        break;

      case ETrainingKind.e_Body:
        // Body and bundle steps index the name tables directly, so Num must be below 7 or 4
        // respectively.
        Name = CMenuSys.GetText(m_BodyTraining[Step.Num]);
        break;
      
      case ETrainingKind.e_Bundle:
        Name = CMenuSys.GetText(m_BundleTraining[Step.Num]);
        break;

      case ETrainingKind.e_Practice:
        Name = CMenuSys.GetText("JuniorTrain08"); // Match
        break;

      default:
        Name = "Error";
        break;
      }
      m_HelpText += "\n";
      string Tag = string.Format(Template, Name, Step.NbHour);
      // Steps whose trainer is not available for this player are wrapped in a colour tag.
      if (!CGame.m_Tour.TrainerAvailable(PlayerNum, Step.Mode, Step.Num))
      {
        Tag = CGui.ColorTag(Tag, "f11");
      }

      m_HelpText += Tag;

      // Once the text passes 1000 characters, an ellipsis line is added and the remaining steps
      // are left out; the totals above already cover every step.
      if (m_HelpText.Length > 1000)
      {
        m_HelpText += "\n...";
        break;
      }
    }
    return m_HelpText;
  }

  internal class SStep
  {
    //*************************************************************************
    internal int Save(CTooFile Fp)
    {
      // Mode and NbHour are written as one byte each and Num as a short, so Mode's value must fit
      // in a byte.
      Fp.WriteByte((byte)Mode);
      Fp.WriteByte(NbHour);
      Fp.WriteShort(Num);
      return 0;
    }

    //*************************************************************************
    internal void Load(CTooFile Fp, int Version)
    {
      // Version is not consulted; every step is read in the single layout that Save writes.
      Mode = (ETrainingKind)Fp.ReadByte();
      NbHour = Fp.ReadByte();
      Num = Fp.ReadShort();
    }

    //*************************************************************************
    internal void CopyFrom(CSchedule.SStep Other)
    {
      Mode = Other.Mode;
      NbHour = Other.NbHour;
      Num = Other.Num;
    }

    // byte
    //*************************************************************************
    internal ETrainingKind Mode;
    internal byte NbHour;

    // short
    //*************************************************************************
    internal short Num;
  }

  /// <summary>
  /// Indexed by the Num of body steps; its seven entries match es_NbBodyTraining.
  /// </summary>
  static internal string[] m_BodyTraining = 
  {
    "TB_Footing",
    "TB_Building",
    "TB_Bicycle",
    "TB_Swimming",
    "TB_Sprint",
    "TB_Yoga",
    "TB_Rest",
  };

  /// <summary>
  /// Indexed by the Num of bundle steps; its four entries match es_NbBundle.
  /// </summary>
  static internal string[] m_BundleTraining =
  {
    "RallySkill", 
    "ServiceSkill",
    "SpecialSkill",
    "VolleySkill"
  };

  // Do not rely on CSchedule -> garbage when changing patrons
  // string
  //*************************************************************************
  internal string m_Name = string.Empty;

  // int32
  //*************************************************************************
  internal int m_NbStep;

  internal const int es_NbBundle = 4;
  /// <summary>
  /// The array always has es_MaxStep slots, and m_NbStep says how many of them are in use.
  /// </summary>
  internal SStep[] m_Step = CArray.New<SStep>((int)CSchedule.es_MaxStep);

  internal static string m_HelpText;
}

//***************************************************************************
// STrainer
//***************************************************************************
class STrainer
{
  // string
  //*************************************************************************
  internal string         Name;
  internal string         ShortName;
  internal string         VeryShortName;

  // int32
  //*************************************************************************
  internal ETrainerSkill         MajorSkill;
  internal ETrainerSkill         MinorSkill;
  
  // uint16
  //*************************************************************************
  internal ushort         WeeklyWage;

  // byte
  //*************************************************************************
  internal byte           Plane;
  internal byte           Hotel;

  // int32
  //*************************************************************************
  internal int            FromYear;

  // single
  //*************************************************************************
  internal float[]        SkillLevel = new float[3];
}
