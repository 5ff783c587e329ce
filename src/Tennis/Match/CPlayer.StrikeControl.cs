/*
 * Decides when a player jumps sideways to reach a volley, sets up the chosen strike type, and
 * rescales a signed target coordinate into a band of distances. CheckVolleyJump turns skills, AI
 * level, fatigue and talent into a jump speed. It then compares the player's current and predicted
 * positions, widened by racket reach, with the ball's x and writes m_Inertia. SetStrikeControl
 * fills m_Fire, m_Jy and the spin on the strike context from per-control tables. RemapTarget works
 * on its argument alone.
 */
using UnityEngine;

partial class CPlayer : CSkinEntity
  {
    /// <description>
    /// if (there is a possibility to jump to hit), and it's the right time
    /// jump in the direction of ball range.
    /// </description>   
  internal void CheckVolleyJump()
    {
    CBall Ball = m_pCourt.m_Ball;
    // AI players read m_NbFrameToStrike; other players read m_NbFrameToStrikeAlt.
    int AimFts = (m_Info.Soul == ESoul.e_AI) ? m_NbFrameToStrike : m_NbFrameToStrikeAlt;        
    // The ball must be heading to this player's side (product of signs positive), not yet bounced,
    // and no jump may have been made yet.
    if (Ball.m_GoSide * m_Side > 0
        && AimFts != es_FTS_Unknown
        && CMath.Abs( m_Good.y ) < 740
        && m_Good.z < 200
        && CMath.Abs( Ball.y - y ) < 400 
        && (m_KnowGoodPos & EKnowGoodPos.e_KGP_Jumped) == 0
        && (Ball.m_NbRebound) == 0 
        && CMath.Abs( y ) < 700
        )
      {
      // A jump is allowed only after a time threshold that skill 17 lowers, or at once if the ball
      // clipped the net.
      if (Ball.m_Time >= CTF.Pc(es_RacketLenghtAfterSweetSpot) + CTF.Pc(45) * (1 - m_Skill[17] * CTF.m_1percent)
        ||Ball.m_ClippedNet)  ///time borne en permmet le volley.
        {
        var Expertise = (m_Skill[21] + m_Skill[17]) * CTF.Pm(5);
        var Calm = CMath.Min( CTF.Pc(es_SafeStrikeHeight), (CTF.Pc(es_BodyRotationSpeed) - m_pCourt.m_CounterBalance) * 5);
        var JumpSpeed = (GetJumpBonus() * (CTF.Pc(80) + CTF.Pc(es_RacketLenghtAfterSweetSpot) * Expertise) + Expertise)
          * (1 - Calm) + es_BaseJumpSpeed;

        CTooFloat RacketLeft, RacketRight;
        var X = m_Good.x;
        if(m_Info.Soul == ESoul.e_AI)
          {
          JumpSpeed -= (m_Info.Level + m_LevelFraction - 1) >> 2;
          // Animations below e_On_Left_0 are taken as current; otherwise the queued future
          // animation gives the racket geometry.
          var CurrentAnim = (m_SpriteState.m_Anim < EAnimation.e_On_Left_0) ? m_SpriteState.m_Anim : m_FutureAnim;
          if(CurrentAnim != EAnimation.es_None)
            {
            var QuarterRacket = CMath.Abs(StrikeSweetSpot(CurrentAnim).x - StrikeRacketEnd(CurrentAnim).x) - 1;
            // The side holding the sweet spot, relative to m_Side, gets reach 80; the other side
            // gets the sweet-spot-to-racket-end distance.
            if(StrikeSweetSpot(CurrentAnim).x * m_Side > 0)
              {
              RacketLeft = (CTooFloat)80;
              RacketRight = QuarterRacket;
              }
            else
              {
              RacketLeft = QuarterRacket;
              RacketRight = (CTooFloat)80;
              }
            }
          else
            RacketLeft = RacketRight = (CTooFloat)60;
          // For AI, X is moved along the ball's path to the player's y. The guard keeps a tiny y
          // speed out of the division.
          if(CMath.Abs(Ball.m_Speed.y) > CTF.Pc(es_AimRunGoodDist))
            X += Ball.m_Speed.x * (y - m_Good.y) / Ball.m_Speed.y;
          }
        else
          {
          RacketLeft = m_RacketLeft;
          RacketRight = m_RacketRight;
          }
        if(m_Info.Fatiguable && m_Tiredness)
          {
          var MaxTiredness = m_Tiredness * CTF.Pc(es_RacketLenghtAfterSweetSpot);
          JumpSpeed *= CMath.Max( CTF.Pc(es_BodyRotationSpeed), 1 - MaxTiredness);
          }
        var Handicap = CMath.Clamp((m_Talent[33]) - 170, -15, es_SafeStrikeHeight) / es_SafeStrikeHeight + CTF.Pc(es_BodyRotationSpeed);
        JumpSpeed *= (1 - Handicap * CTF.Pm(14));
        SPointTF FuturePos;
        GetFuturePos(out FuturePos, AimFts * CGameTe.m_SecondByFrame, true);
        // Kept so a failed straight jump can be undone further down.
        var OldInertia = m_Inertia;
        // Both the predicted and the current position must be out of reach, and inertia is only
        // raised, never lowered, toward the ball.
        if(FuturePos.x - RacketLeft > X && x - RacketLeft > X)
          {
          if(m_Inertia.x > -JumpSpeed)
            {
            m_Inertia.x = -JumpSpeed; ////jump toward go ball
            m_KnowGoodPos |= EKnowGoodPos.e_KGP_Yes | EKnowGoodPos.e_KGP_Jumped;
            m_NbSecondBeforeThink += CTF.Pm(es_RacketExtraReachWhenRunningToTheSide); 
            }
          }
        else if(FuturePos.x + RacketRight < X && x + RacketRight < X)  ////jump toward go ball
          {
          if(m_Inertia.x < JumpSpeed)
            {
            m_Inertia.x = JumpSpeed;
            m_KnowGoodPos |= EKnowGoodPos.e_KGP_Yes | EKnowGoodPos.e_KGP_Jumped;
            m_NbSecondBeforeThink += CTF.Pm(es_RacketExtraReachWhenRunningToTheSide);
            }
          }
        // The flag can only come from this call, since the entry test required it clear.
        if((m_KnowGoodPos & EKnowGoodPos.e_KGP_Jumped) != 0)
          {
          GetFuturePos(out FuturePos, AimFts * CGameTe.m_SecondByFrame, true);
          // If the sideways jump still misses, aim instead at the ball's position after 66% of the
          // remaining frames. The aim point is offset by the reach on the near side and flattened
          // to the ground.
          if(FuturePos.x - RacketLeft > X || FuturePos.x + RacketRight < X)
            {
            m_Inertia = OldInertia;
            var StepBall = Ball.GetStep((AimFts * CTF.Pc(66)).GetInt(), true); // pourrait etre approximer pour gagner en vitesse
            var TheorGood = StepBall.Pos;
            if(x > TheorGood.x)
              TheorGood.x += RacketLeft;
            else
              TheorGood.x -= RacketRight;
            TheorGood.x -= x;
            TheorGood.y -= y;
            TheorGood.z = (CTooFloat)0;
            TheorGood.Normalize();
            m_Inertia = TheorGood * JumpSpeed;
            GetFuturePos(out FuturePos, AimFts * CGameTe.m_SecondByFrame, true);
            }
          // A jump costs tiredness and acceleration budget.
          Tiring(ETiredness.e_TN_Acceleration, CTF.Pc(es_BodyRotationSpeed));
          m_NbAcceleration -= CTF.Pc(es_BodyRotationSpeed);
          }
        }
      }
    }
    /// <description>
    /// Give strike coordinates using target coordinates
    /// </description>   
  internal void SetStrikeControl(SStrikeContext Sc, EStrikeControl StrikeControl, int Id = -1)
    {
    CAssert.Check(StrikeControl < EStrikeControl.e_FireLast,string.Empty );
    // Out-of-range values fall back to e_Normal so the table lookups below stay in bounds.
    if (StrikeControl < 0 || StrikeControl >= EStrikeControl.e_FireLast) // suppose than Jy was not properly set...
      {
      StrikeControl = EStrikeControl.e_Normal;
      }

    m_StrikeControl = StrikeControl;
    m_Fire = m_StrikeToFire[(int)StrikeControl];
    // Negated and multiplied by m_Side, so the same table entry mirrors between court sides.
    m_Jy = (CTooFloat)(-m_StrikeToJy[(int)StrikeControl] * m_Side);
    if (Id >= 0)
      m_StrikeControlId = Id;
  
    if (m_StrikeControl == EStrikeControl.e_TopSpin)
      {
      CTooFloat DoubleHanded = m_Skill[18] * CTF.m_1percent;
      // Topspin is capped at 90.
      Sc.Wz = CMath.Min( GetTopSpinBase(DoubleHanded) + GetTopSpinRate(DoubleHanded, Sc.PreparationTime * CTF.Pc(95)), (CTooFloat)90);
      }
    else if (m_StrikeControl == EStrikeControl.e_Slice)
      {
      Sc.Wx = CMath.Min( es_RacketLenghtAfterSweetSpot + GetSliceSpinRate(Sc.PreparationTime), (CTooFloat)es_BodyRotationSpeed);
      }
    }
  /// <summary>
  /// Without RandomAdd, Target=50, MinDist=20, MaxDist=100 gives 50*0.8=40, then 60, and 100 maps
  /// to 100. A Target of exactly 0 becomes -MinDist. With RandomAdd, Target is pushed outward by a
  /// random share of MinDist, then scaled by MaxDist/(MaxDist+MinDist).
  /// </summary>
  internal void RemapTarget(ref CTooFloat Target, CTooFloat MinDist, CTooFloat MaxDist, bool RandomAdd = false)
    {
    if (RandomAdd)
      {
      Target = Target + CGameTe.RandomF() * (Target > 0 ? MinDist : -MinDist);
      Target = Target * (MaxDist / (MaxDist + MinDist));
      }
    else
      {
      Target = Target * ((MaxDist - MinDist) / MaxDist);
      Target = Target + (Target > 0 ? MinDist : -MinDist);
      }
    }
  }
