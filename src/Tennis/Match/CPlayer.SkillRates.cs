/*
 * Advances a player one frame of movement and builds the strike context used when aiming or
 * hitting. MoveHuman turns stick input into an acceleration vector, bends it by facing, speed and
 * court bounds, and adds it to m_Inertia. It then clamps the speed, may hand control to AutoPos,
 * moves m_Pos, and in non-predictive modes updates fatigue, distance, bounds, animation sync and
 * effects. The skill helpers turn the percent values in m_Skill and m_Talent into fractional
 * rates, with optional level scaling and a subtraction through FeminizeRate. InitStrikeContext
 * fills an SStrikeContext from the current or predicted ball, input (replayed from a ring buffer
 * under lag), animation, preparation, sweet spot, spin and speed bonuses, using those helpers.
 */
using System;
using UnityEngine;

partial class CPlayer : CSkinEntity
{
    /// <summary>
    /// Runs one frame of movement and returns the resulting speed. If the speed was clamped, it
    /// returns MaxSpeed. If Is(Mode, EMoveMode.e_Predictive) holds and no clamp happened, it
    /// returns the squared norm unchanged. Mode may be rewritten by AutoPos.
    /// </summary>
    internal CTooFloat MoveHuman(EMoveMode Mode = EMoveMode.e_Normal, bool AutoMove = false)
    {
        // Passed to SetMove at the end. It becomes the horizontal stick sign only when x input is
        // accepted below.
        int    InputMove = 0;
        CTooFloat MaxSpeed = GetMaxSpeed();
        CTooFloat InputNorme;
        // Caps how much sideways drift is removed per frame while moving, and sets braking
        // strength with no input. Later steps replace or scale it depending on bounds and aiming.
        CTooFloat DecelerationOnMove = 7;

        GetAcceleration(out var Acceleration, out var Deceleration);

        // Input is read only in these modes. It is still cancelled later when the animation is
        // outside the standard range.
        var                    TryToMove  = Mode == EMoveMode.e_Normal || Mode == EMoveMode.e_Precal || Is(Mode, EMoveMode.e_Predictive);
        // Predictive runs skip the position prediction, bookkeeping and bound snapping done for a
        // real frame.
        var                    Predictive = Mode == EMoveMode.e_Precal || Is(Mode, EMoveMode.e_Predictive);
        var                     Ball      = m_pCourt.m_Ball;
        SPointTF                Dir       = m_Inertia;
        // Dir is normalized in place. The value returned, used below as the current speed, is kept
        // as InertiaNorme.
        CTooFloat               InertiaNorme = Dir.Normalize();
        // Used as the limit on the absolute predicted x before x input is accepted, or before
        // stronger braking is chosen.
        CTooFloat               MaxSpeedWRups = 800;
        // Used as the lowest allowed y * m_Side. Below it, y input toward the net side is refused
        // and position is snapped or undone.
        CTooFloat               MinDecelerationWhenForewardingOpponentStrike = (CTooFloat)es_RacketSize;

        // si tu dois finir derriere la balle, tu va surement y aller en courant,
        // alors il se peut que tu quittes le terrain si on te fait pas de limite.
        if ((m_Inertia.x > 0 || x > 0) && CMath.Abs(y) < 640)
        {
            // Moving or standing on the positive x side near the middle of the court widens the x
            // limit to the outside lane plus 100.
            MaxSpeedWRups = CCourt.es_GroundLaneOutside + 100;
        }
        else if (m_Inertia.x < 0 || x < 0)
        {
            MaxSpeedWRups -= es_SafeStrikeHeight;
        }

        // Once x is past the outside lane plus 100, the minimum y * m_Side is raised to 640.
        if (x > CCourt.es_GroundLaneOutside + 100)
        {
            MinDecelerationWhenForewardingOpponentStrike = 640;
        }

        // The hi-speed cheat scales all movement rates. Humans and AI use separate court
        // multipliers.
        if (m_Info.Soul != ESoul.e_AI)
        {
            if ((m_pCourt.m_CheatMode & ECheat.e_Cheat_HiSpeed) != 0)
            {
                Acceleration          *= m_pCourt.m_MtRunAcceleration;
                Deceleration          *= m_pCourt.m_MtRunAcceleration;
                DecelerationOnMove    *= m_pCourt.m_MtRunAcceleration;
                MaxSpeed               *= m_pCourt.m_MtRunMaxSpeed;
            }

            if (Mode == EMoveMode.e_Normal)
            {
                // A normal human frame drops the stored preparation marker. If the ball is heading
                // to this player's side, aiming is cleared without side effects.
                m_LastPreparation = -1;
                if (m_pCourt.m_Ball.m_GoSide * m_Side > 0)
                {
                    ClearAiming(false);
                }

                m_BallGoSideOnLastNoButton.Set((int)Ball.m_GoSide);
            }
        }
        else if ((m_pCourt.m_CheatMode & ECheat.e_Cheat_HiSpeed) != 0)
        {
            Acceleration          *= m_pCourt.m_MtRunAiAcceleration;
            Deceleration          *= m_pCourt.m_MtRunAiAcceleration;
            DecelerationOnMove    *= m_pCourt.m_MtRunAiAcceleration;
            MaxSpeed               *= m_pCourt.m_MtRunAiMaxSpeed;
        }

        var       HighSpeedResisted = new SPointTF();
        var       LowSpeed          = GetLowSpeed(Acceleration);
        GetHiAcceleration(Deceleration, out var DecelerationWhenBallAway, out var DecelerationWhenBallCloseOnly);
        SPointTF  PlayerPredict;
        SPointTF  PlayerPredict2;

        // Real frames predict where current inertia carries the player. PlayerPredict2 drives
        // input acceptance and PlayerPredict drives the braking choice.
        if (!Predictive)
        {
            GetInertiaPos(out PlayerPredict2, false);
            GetInertiaPos(out PlayerPredict, true);

            // If the prediction leaves the allowed box (|x| beyond MaxSpeedWRups, |y| beyond 1800,
            // or too close on the own side), the strong close-only deceleration is used so the
            // player is reined in.
            if (CMath.Abs(PlayerPredict.x) > MaxSpeedWRups || CMath.Abs(PlayerPredict.y) > 1800 || PlayerPredict.y * m_Side < MinDecelerationWhenForewardingOpponentStrike)
            {
                DecelerationOnMove = DecelerationWhenBallCloseOnly;
            }
            else if (m_Info.Soul != ESoul.e_AI && Is(Mode, EMoveMode.e_Aim))
            {
                DecelerationOnMove *= m_HumanAutoDecelBoost;
            }

            // During strike or other non-standard animations the stick is ignored for this frame.
            if (TryToMove && m_SpriteState.m_Anim >= EAnimation.SA_STANDARD_END)
            {
                TryToMove = false;
            }
        }
        else
        {
            // Predictive runs test bounds against x = 0 and the current y, so the x limit never
            // blocks input there.
            PlayerPredict      = new SPointTF(0, y, 0);
            PlayerPredict2     = PlayerPredict;
            if (m_Info.Soul != ESoul.e_AI && Is(Mode, EMoveMode.e_Aim | EMoveMode.e_Predictive))
            {
                DecelerationOnMove *= m_HumanAutoDecelBoost;
            }
        }

        if (TryToMove)
        {
            // The y sign is inverted from the stick because the stored input is -m_Jy. Moving
            // toward lower y * m_Side is allowed only while above the minimum, and moving away
            // only while below 1800.
            int Sign = m_Jy < 0 ? 1 : (m_Jy != 0 ? -1 : 0);
            if (PlayerPredict2.y * m_Side > MinDecelerationWhenForewardingOpponentStrike && Sign * m_Side < 0 || PlayerPredict2.y * m_Side < 1800 && Sign * m_Side > 0)
            {
                HighSpeedResisted.y = -m_Jy;
            }

            // The x sign follows m_Jx. Input is accepted only while the predicted x along that
            // direction is under MaxSpeedWRups.
            Sign = m_Jx < 0 ? -1 : (m_Jx != 0 ? 1 : 0);
            if (PlayerPredict2.x * Sign < MaxSpeedWRups)
            {
                HighSpeedResisted.x = m_Jx;

                // pour le clavier, reprendre en diagonale par la 3ième frame, si ya pas de changement de direction.
                if (m_Info.Soul == ESoul.e_Human  &&  !Predictive)
                {
                    // With no x key pressed and a press in the last 8 frames while the ball comes
                    // in, the x input is set to -m_LastDir while the player is still short of
                    // m_Good.x by the racket offset.
                    if (m_Jx == 0)
                    {
                        // reprendre ?
                        if (m_LastDirFrame >= 0 && m_LastDirFrame >= (m_pCourt.m_Frame - 8) && m_pCourt.m_Ball.m_GoSide * m_Side > 0)
                        {
                            // Exception: a press that ended on the previous frame, more than 600
                            // ms after the last strike, clears the marker instead.
                            if (m_LastDirFrame == m_pCourt.m_Frame - 1 && CGameTe.m_CurrentTime - m_pCourt.m_LastStrikeTime > 600)
                            {
                                m_LastDirFrame = -1;
                            }
                            else if (m_LastDir < 0)
                            {
                                if (x + m_RacketRight < m_Good.x)
                                {
                                    HighSpeedResisted.x = (CTooFloat)(-m_LastDir);
                                }
                            }
                            else if (x - m_RacketLeft > m_Good.x)
                            {
                                HighSpeedResisted.x = (CTooFloat)(-m_LastDir);
                            }
                        }
                    }
                    else
                    {
                        // The press frame is stamped only while the ball goes away or a stamp is
                        // already active. This keeps the resume window tied to that state.
                        if (m_pCourt.m_Ball.m_GoSide * m_Side < 0 || m_LastDirFrame != -1)
                        {
                            m_LastDirFrame = m_pCourt.m_Frame;
                        }

                        m_LastDir = m_Jx.GetInt();
                    }
                }

                InputMove = Sign;
            }

            // Keeps the input vector at most unit length. For example, a diagonal of (1, 1) has
            // norm about 1.414 and becomes about (0.707, 0.707).
            InputNorme = HighSpeedResisted.Norme();
            if (InputNorme > 1)
            {
                HighSpeedResisted /= InputNorme;
                InputNorme         = 1;
            }
        }
        else
        {
            // No input, but a human with known strike timing: if the predicted position is farther
            // than es_AimRunGoodDist from the target and moving away from it (negative dot),
            // braking is reset to 7. This undoes any boost or close-only value.
            if (m_Info.Soul == ESoul.e_Human  &&  m_NbFrameToStrike != es_FTS_Unknown)
            {
                // aider HU à suivre la balle, pghehe.
                SPointTF good  = new SPointTF(m_Good.x, m_Good.y, 0);

                // faire gaffe à pas oscillé
                if (m_Striking == EStrikePhase.e_Before)
                {
                    // Before the strike, the target is shifted by the current animation's sweet
                    // spot x so the body, not the ball, is aimed.
                    var standard_offsetX = StrikeSweetSpot(m_SpriteState.m_Anim);
                    good.x -= standard_offsetX.x * m_Side;
                }

                var AimDir       = PlayerPredict - good;
                var AimDirNorme2 = AimDir.Norme();
                if (AimDirNorme2 > es_AimRunGoodDist && AimDir * m_Inertia < 0)
                {
                    DecelerationOnMove = 7;
                }
            }

            InputNorme = 0;
        }

        bool Boosting = true;
        // During the block time, input acceleration applies only in normal game state, for the
        // server, with y input toward lower y * m_Side. A volleyer with normal control then brakes
        // twice as hard with the ball away.
        if (!Predictive  &&  CGameTe.m_CurrentTime < m_BlockTime)
        {
            if (m_pCourt.m_GameState != EGameState.e_GS_Normal  ||  m_Num != m_pCourt.m_Server  ||  HighSpeedResisted.y * m_Side >= 0)
            {
                Boosting = false;
            }
            else if (m_InfoBnk.Style == EPlayStyle.e_Volleyer && m_LastStrikeControl == EStrikeControl.e_Normal)
            {
                DecelerationWhenBallAway *= 2;
            }
        }

        if ((HighSpeedResisted.x != 0 || HighSpeedResisted.y != 0) && Boosting)
        {
            // Ramps acceleration with speed below LowSpeed. For example, moving at half LowSpeed
            // gives 0.5, and any faster gives 1.
            CTooFloat AccMult     = InertiaNorme < LowSpeed ? InertiaNorme / LowSpeed : 1;
            // Dot of input with motion direction: positive pushes along the current run, negative
            // pushes against it.
            CTooFloat LookingAlong = HighSpeedResisted * Dir;
            if (Mode != EMoveMode.e_Precal && LookingAlong >= 0)
            {
                if (InertiaNorme < LowSpeed * 2)
                {
                    // Slow starts are weakened when the input points away from where the body
                    // faces. Facing grows as the input turns from the view direction.
                    int       ViewAngle  = 1024 * (1 + m_Side.m_Side) + (int)m_Rotation;
                    CTooFloat SinV       = -CTF.Sin(ViewAngle);
                    CTooFloat CosV       = CTF.Cos(ViewAngle);
                    CTooFloat Facing     = 1 - (SinV * HighSpeedResisted.x + CosV * HighSpeedResisted.y);
                    CTooFloat SpeedRatio = InertiaNorme / (LowSpeed * 2);
                    Facing             = CMath.Squared(Facing >> 1);
                    // The reduction is lessened by the speed ratio. It only applies below twice
                    // LowSpeed, and LookingAlong is recomputed for the scaled input.
                    HighSpeedResisted *= 1 - CTF.Pc(35) * (Facing - CTF.Pc(es_RacketExtraReachWhenRunningToTheSide)) * (1 - (SpeedRatio >> 2));
                    LookingAlong       = HighSpeedResisted * Dir;
                }

                // A large gap between current and target rotation scales input by 1 - gap / 4096.
                // For example, a gap of 2048 halves it.
                if (CMath.Abs(m_Rotation - m_TargetRotation) > 1024)
                {
                    HighSpeedResisted *= 1 - CMath.Abs(m_Rotation - m_TargetRotation) / 4096;
                }
            }

            var Vec2Decel = Dir * LookingAlong;
            var Vec2Dest  = HighSpeedResisted - Vec2Decel;
            var Vec2Base  = HighSpeedResisted;

            // Input against the motion is braking. Above Limit it uses the strong close-only rate.
            // Below it, braking scales with current speed, so low speeds are not overshot.
            if (LookingAlong < 0)
            {
                CTooFloat Limit = LowSpeed * (m_pCourt.m_CounterBalance + CMath.Max(CTF.m_0, m_PrecisionScale - 1) * CTF.Pc(es_CV_MaxMalus));

                if (InertiaNorme > Limit)
                {
                    Vec2Decel *= DecelerationWhenBallCloseOnly;
                }
                else
                {
                    Vec2Decel *= InertiaNorme * 2 / CGameTe.m_SecondByFrame;
                }
            }
            else if (InertiaNorme <= LowSpeed * LookingAlong)
            {
                Vec2Decel *= CMath.Lerp(DecelerationWhenBallAway, Deceleration, AccMult);
            }
            else if (InertiaNorme > LowSpeed)
            {
                // Above LowSpeed the forward push fades: the coefficient goes from 0 at LowSpeed
                // to 1 at MaxSpeed, shaped by m_SpeedResistancePow. For example, 0.5 leaves (1 -
                // 0.45) / |Vec2Decel|, capped at 1, of Deceleration.
                CTooFloat InterpolationCoeff = CMath.Pow((InertiaNorme - LowSpeed) / (MaxSpeed - LowSpeed), m_SpeedResistancePow);
                CTooFloat AlteredAcc         = Vec2Decel.Norme();
                // Skips the division when the along-motion part is zero.
                if (AlteredAcc > 0)
                {
                    Vec2Decel *= Deceleration * CMath.Min(CTF.m_1, (CTF.m_1 - InterpolationCoeff * CTF.Pc(90)) / AlteredAcc);
                }
            }
            else
            {
                Vec2Decel *= Deceleration;
            }

            // Nearly perpendicular input halves AccMult, slowing sideways turns.
            if (CMath.Abs(LookingAlong) < CTF.Pc(es_BodyRotationSpeed))
            {
                AccMult >>= 1;
            }

            Vec2Dest    *= CMath.Lerp(DecelerationWhenBallAway, Deceleration, AccMult);
            HighSpeedResisted = Vec2Decel + Vec2Dest;

            // PointDir becomes the component of current inertia perpendicular to the new
            // acceleration, which is the sideways drift to remove.
            SPointTF PointDir      = new SPointTF(-HighSpeedResisted.y, HighSpeedResisted.x, 0);
            PointDir.Normalize();
            PointDir *= PointDir * m_Inertia;

            CTooFloat          PointDirNorme = PointDir.Norme();
            // If the drift is at least DecelerationOnMove * SecondByFrame, a vector of length
            // DecelerationOnMove along it is removed. Otherwise the whole drift is removed.
            // PointDirNorme keeps the amount used for the boost below.
            if (PointDirNorme >= DecelerationOnMove * CGameTe.m_SecondByFrame)
            {
                HighSpeedResisted -= PointDir * DecelerationOnMove / PointDirNorme;
                PointDirNorme      = DecelerationOnMove;
            }
            else
            {
                HighSpeedResisted -= PointDir;
            }

            // Pushing mostly along the run (above 60 percent) adds a boost along the input. It
            // scales with the excess over 60 percent, the drift removed and AccMult, and fades as
            // the target rotation turns from the motion. In Precal, Correction is forced to 1.
            if (LookingAlong > CTF.Pc(60))
            {
                int viewX        = 1024 * (1 + m_Side.m_Side) + (int)m_TargetRotation;
                CTooFloat SinV   = -CTF.Sin(viewX);
                CTooFloat CosV   = CTF.Cos(viewX);
                CTooFloat Correction = Mode == EMoveMode.e_Precal ? CTF.m_1 : SinV * Dir.x + CosV * Dir.y;

                if (Correction >= -CTF.Pc(es_BodyRotationSpeed))
                {
                    var transformed = (LookingAlong - CTF.Pc(60)) * CTF.Pc(es_BodyRotationSpeed) * AccMult;
                    if (Correction < 0)
                    {
                        transformed *= (Correction + CTF.Pc(es_BodyRotationSpeed)) / (0 + CTF.Pc(es_BodyRotationSpeed));
                    }

                    HighSpeedResisted += Vec2Base * PointDirNorme * transformed;
                }
            }

            if (!Predictive && LookingAlong > 0)
            {
                // Keeps the highest forward acceleration seen, for the check statistics.
                m_MaxAccChk = CMath.Max(HighSpeedResisted.Norme() * CTF.m_1percent * 60, m_MaxAccChk);
            }
        }
        else if (m_Inertia.x != 0 || m_Inertia.y != 0)
        {
            if (InertiaNorme > DecelerationOnMove * CGameTe.m_SecondByFrame && InertiaNorme > 1)
            {
                HighSpeedResisted = -Dir * DecelerationOnMove;
            }
            else
            {
                // on se stop, point, anti oscillation.
                HighSpeedResisted = -m_Inertia / CGameTe.m_SecondByFrame;

                if (Is(Mode, EMoveMode.e_AimMoreSweetX))
                {
                    HighSpeedResisted.x = m_Inertia.x < 0 ? -CTF.Pc(90) : CTF.Pc(90);
                }
            }

            // Aim masks drop braking on an axis, so sweet spot aiming keeps drifting on that axis.
            if ((Mode & EMoveMode.e_AimSweetX) != 0)
            {
                HighSpeedResisted.x = 0;
            }

            if ((Mode & EMoveMode.e_AimSweetY) != 0)
            {
                HighSpeedResisted.y = 0;
            }
        }

        if (Mode == EMoveMode.e_Normal || Mode == EMoveMode.e_Predictive)
        {
            // A partial stick between the dead zone and 85 percent caps speed. The cap is MaxSpeed
            // times a blend from InputNorme / 2 at the dead zone up to InputNorme near 85 percent.
            // At the cap, the acceleration part along Dir is removed so speed stops growing.
            if (InputNorme >= CNetwork.SInterface.m_DeadZone && InputNorme < CTF.Pc(85))
            {
                CTooFloat Max = MaxSpeed * CMath.Lerp(InputNorme / 2, InputNorme, (InputNorme - CNetwork.SInterface.m_DeadZone) / (CTF.Pc(85) - CNetwork.SInterface.m_DeadZone));
                if (InertiaNorme >= Max)
                {
                    CTooFloat DecelerationWithSign = HighSpeedResisted * Dir;
                    SPointTF  PerpendicularSpeed   = Dir * DecelerationWithSign;
                    HighSpeedResisted -= PerpendicularSpeed;
                    InputNorme         = HighSpeedResisted.Norme();
                }
            }
        }

        bool LimitClamped = true;
        m_Inertia += HighSpeedResisted * CGameTe.m_SecondByFrame;
        CTooFloat InertiaNormeSquared = m_Inertia.SquaredNorm();
        if (InertiaNormeSquared > CMath.Squared(MaxSpeed))
        {
            m_Inertia  *= MaxSpeed / CMath.Sqrt(InertiaNormeSquared);
            InertiaNormeSquared = MaxSpeed;
            LimitClamped = false;
            InputNorme   = 0;
        }
        else if (InertiaNormeSquared < CMath.Squared(CTF.m_1percent))
        {
            InertiaNormeSquared = 0;
            m_Inertia.x           = m_Inertia.y = 0;
        }

        bool AutoPositioned = false;
        // Auto-positioning takes over for AI, or for a human when the ball is coming, the player
        // is behind it on the same half as the ball's y speed, and one of the listed permissions
        // holds.
        if (AutoMove && m_SpriteState.m_Anim < EAnimation.SA_STANDARD_END)
        {
            if (m_Side * Ball.m_GoSide > 0
              && y * m_Side + 100 > Ball.y * m_Side
              && CMath.SameSign(Ball.m_Speed.y, y)
              && (m_BallGoSideOnLastNoButton == Ball.m_GoSide 
                 || Ball.OnReturnOfServe() 
                 || CMath.Abs(y) < 740 
                 || m_AllowAutoPosWhenPressingBeforeOpponentStrike)
              || m_Info.Soul == ESoul.e_AI)
            {
                AutoPos(ref Mode);
                // AutoPos changes m_Inertia, so the squared norm is read again.
                InertiaNormeSquared = m_Inertia.SquaredNorm();
                LimitClamped       = true;
                AutoPositioned     = true;
            }
        }

        if (!AutoPositioned)
        {
            // m_PerfectPositionSecond is kept only while auto-positioning runs.
            m_PerfectPositionSecond = 0;
        }

        // Position moves by velocity times 100 times the frame time, the same scale used for
        // distance below.
        m_Pos += m_Inertia * 100 * CGameTe.m_SecondByFrame;

        if (!Is(Mode, EMoveMode.e_Predictive) && LimitClamped)
        {
            InertiaNormeSquared = CMath.Sqrt(InertiaNormeSquared);
        }

        if (!Predictive)
        {
            // Records top speed, charges fatigue from relative speed and stick amount, and adds
            // distance rounded to the nearest unit.
            m_MaxSpeedChk = CMath.Max(InertiaNormeSquared * CTF.Pc(360), m_MaxSpeedChk);
            Tiring(ETiredness.e_TN_Run, InertiaNormeSquared / MaxSpeed * (CTF.Pc(es_BodyRotationSpeed) + InputNorme * CTF.Pc(40)) + InputNorme * CTF.Pc(es_HandBounceThrow_FrameAdvancePercent));
            m_Info.Dist[0] += (int)(InertiaNormeSquared * 100 * CGameTe.m_SecondByFrame + CTF.m_Half);

            // Near the minimum y: below es_RacketSize the player is snapped to it and y speed is
            // zeroed. Otherwise a move toward lower y * m_Side this frame is undone.
            if (y * m_Side < MinDecelerationWhenForewardingOpponentStrike)
            {
                if (y * m_Side < es_RacketSize)
                {
                    m_Inertia.y = 0;
                    y           = es_RacketSize * m_Side;
                }
                else if (m_Inertia.y * m_Side < 0)
                {
                    y     -= m_Inertia.y * 100 * CGameTe.m_SecondByFrame;
                    m_Inertia.y = 0;
                }
            }

            SetMove(InputMove);

            // For humans with the ball coming, body side and ball timing are refreshed. The
            // pre-strike animation is then scrubbed so its strike point, m_InfoSup[0], lands
            // m_NbFrameToStrike frames ahead.
            if (m_Info.Soul != ESoul.e_AI  &&  m_Side * m_pCourt.m_Ball.m_GoSide > 0)
            {
                if (m_Striking == EStrikePhase.e_Before  &&  (m_KnowGoodPos & EKnowGoodPos.e_KGP_Jumped) == 0)
                {
                    CheckBodySide();
                }

                ComputeBallTimeToPlayer(Mode != EMoveMode.e_Normal);
                if (m_Striking == EStrikePhase.e_Before  &&  m_NbFrameToStrike != es_FTS_Unknown)
                {
                    var AnimProgression = m_Anim[(int)m_SpriteState.m_Anim].m_InfoSup[0] - m_NbFrameToStrike * CGameTe.m_SecondByFrame;
                    m_SpriteState.SetAnim3d(m_SpriteState.m_Anim, true, -AnimProgression, 0);
                }
            }

            // The acceleration smoke is hidden, and its timer cleared, once 1000 ms have passed
            // since it started.
            if (m_LastAccelerationTime != 0)
            {
                CTooFloat LastAccSince = CGameTe.m_CurrentTime - m_LastAccelerationTime;
                if (LastAccSince >= 1000)
                {
                    m_AccelerationSmoke.SetActive(false);
                    m_LastAccelerationTime = 0;
                }
            }
        }

        return InertiaNormeSquared;
    }

    /// <summary>
    /// Converts a percent skill to a fraction. For example, 75 gives 0.75. Leveled also multiplies
    /// by m_LevelSkillScale.
    /// </summary>
    internal CTooFloat GetSkillRate(ESkill Skill, bool Leveled = false)
    {
        CTooFloat SkillValue = m_Skill[(int)Skill] * CTF.m_1percent;
        if (Leveled)
        {
            SkillValue *= m_LevelSkillScale;
        }

        return SkillValue;
    }

    /// <summary>
    /// Same conversion as GetSkillRate, applied to the talent array.
    /// </summary>
    internal CTooFloat GetTalentRate(ETalent Talent, bool Leveled = false)
    {
        CTooFloat TalentValue = m_Talent[(int)Talent] * CTF.m_1percent;
        if (Leveled)
        {
            TalentValue *= m_LevelSkillScale;
        }

        return TalentValue;
    }

    /// <summary>
    /// Rates above the threshold lose the full m_FemaleSkillSub. Lower rates lose a blend from the
    /// shifted-down subtraction up to the full one, with Value &lt;&lt; 1 as the factor, so small
    /// rates lose less.
    /// </summary>
    internal void FeminizeRate(ref CTooFloat Value)
    {
        if (Value > CTF.Pc(es_BodyRotationSpeed))
        {
            Value -= m_FemaleSkillSub;
        }
        else
        {
            Value -= CMath.Lerp(m_FemaleSkillSub >> 2, m_FemaleSkillSub, Value << 1);
        }
    }

    /// <summary>
    /// GetSkillRate followed by FeminizeRate. The subtraction is skipped when m_FemaleSkillSub is
    /// zero.
    /// </summary>
    internal CTooFloat GetGenderedSkillRate(ESkill Skill, bool Leveled = false)
    {
        CTooFloat SkillValue = m_Skill[(int)Skill] * CTF.m_1percent;
        if (Leveled)
        {
            SkillValue *= m_LevelSkillScale;
        }

        if (m_FemaleSkillSub != 0)
        {
            FeminizeRate(ref SkillValue);
        }

        return SkillValue;
    }

    /// <summary>
    /// Below the threshold, blends from 1 - ((1 - Scale) &gt;&gt; 2) toward Scale as Rate rises, so
    /// low rates keep most of the unscaled value. Shift binds after subtraction in C#.
    /// </summary>
    internal static CTooFloat RemapFeminineScaleFromRate(CTooFloat Scale, CTooFloat Rate)
    {
        return Rate <= CTF.Pc(es_BodyRotationSpeed) ? CMath.Lerp(1 - (1 - Scale >> 2), Scale, Rate << 1) : Scale;
    }

    /// <summary>
    /// Slice spin builds linearly, 60 per second of held time.
    /// </summary>
    internal CTooFloat GetSliceSpinRate(CTooFloat Time)
    {
        return Time * 60;
    }

    internal CTooFloat GetTopSpinBase(CTooFloat TopSpinSk)
    {
        return es_AimRunGoodDist * (TopSpinSk * CTF.Pc(300) + CTF.Pc(200));
    }

    /// <summary>
    /// Topspin accumulated over Time at a rate rising with skill. InitStrikeContext also inverts it
    /// with Time = 1.
    /// </summary>
    internal CTooFloat GetTopSpinRate(CTooFloat TopSpinSk, CTooFloat Time)
    {
        return (TopSpinSk * es_HandBounceThrow_FrameAdvancePercent + es_RacketLenghtAfterSweetSpot) * Time;
    }

    internal void InitStrikeContext(SStrikeContext Sc, EStrikeContext Context = EStrikeContext.e_Hitting)
    {
        CBall ball = m_pCourt.m_Ball;
        // Aiming reads the ball's predicted step at the strike frame. Other contexts use the live
        // ball.
        CBall.CAll curstep = Context == EStrikeContext.e_Aiming ? ball.GetStep(m_NbFrameToStrike, true) : null;

        Sc.Context = Context;
        Sc.BallPos = curstep == null ? ball.m_Pos : curstep.Pos;
        Sc.BallSpeed = curstep == null ? ball.m_Speed : curstep.Speed;
        Sc.BallSpin = curstep == null ? ball.m_Spin : curstep.Spin;
        Sc.SecondSinceLastStrike = (CGameTe.m_CurrentTime - m_pCourt.m_LastStrikeTime) / 1000;
        Sc.BadChoice = CTF.m_0;
        if (Context == EStrikeContext.e_Aiming)
        {
            Sc.NbRebound = ball.m_NbRebound;
            // StrikeStep is the rounded step index of the strike. The loop walks up to 3 rebound
            // boundaries: each passed adds a rebound and rebases the step. For example, rebound
            // steps {10, -1} and step 14 give one more rebound and step 4.
            Sc.StrikeStep = (m_NbFrameToStrike + ball.m_Time / ball.m_StepTime + CTF.Pc(es_BodyRotationSpeed)).GetInt();
            for (int i = 0; i < 3; i++)
            {
                if (ball.m_ReboundStep[i] == -1 || Sc.StrikeStep < ball.m_ReboundStep[i])
                {
                    break;
                }

                Sc.NbRebound++;
                Sc.StrikeStep -= ball.m_ReboundStep[i];
            }

            // Aiming adds the remaining frames, so the time refers to the strike moment.
            Sc.SecondSinceLastStrike += m_NbFrameToStrike * CGameTe.m_TimeByFrame / 1000;
        }
        else
        {
            Sc.NbRebound = ball.m_NbRebound;
            Sc.StrikeStep = 0;
        }

        // Under lag, a human aiming inside the ignored frames uses stored input from the 32-slot
        // ring buffer (index masked with 31), offset by the frames still to come.
        if (m_pCourt.m_NbLagFrame != 0 && Context == EStrikeContext.e_Aiming && m_Info.Soul == ESoul.e_Human && m_NbFrameToStrike < m_NbFrameIgnoredForStrike)
        {
            SInput input = m_InputByFrame[(m_pCourt.m_Frame + m_NbFrameToStrike - m_NbFrameIgnoredForStrike) & 31];
            m_Fire = input.Fire;
            m_Jy = input.Jy;
            Sc.AimX = input.Vjx;
            Sc.Wx = input.Wjx;
            Sc.Wz = input.Wjz;
        }
        else
        {
            if (Context == EStrikeContext.e_Hitting && m_pCourt.m_NbLagFrame != 0 && m_Info.Soul == ESoul.e_Human)
            {
                // bug HIT AI après pause. Or l'input humain est perdue, dont on le simule ici. :-(
                SaveInput(true);
                RestoreInput(false);
            }

            Sc.AimX = m_Vjx;
            Sc.Wx = m_Wjx;
            Sc.Wz = m_Wjz;
        }

        Sc.Opponent = GetClosestOpponent();
        Sc.FaultToStrongerStrike = EStrikeControl.e_None;
        Sc.AccelerationTiringScale = CTF.m_1;
        Sc.TopSpinSk = GetSkillRate(ESkill.e_TopSpin);
        Sc.TopSpinMax = 90;
        // Under lag, human spin is extrapolated over the ignored frames. Fire 2 with no y adds
        // slice. Pushing toward -m_Side adds topspin, clamped between the base and 90.
        if (m_pCourt.m_NbLagFrame != 0 && m_Info.Soul == ESoul.e_Human)
        {
            if (m_Fire == 2 && m_Jy == 0)
            {
                Sc.Wx += GetSliceSpinRate(CGameTe.m_SecondByFrame * m_NbFrameIgnoredForStrike);
            }
            else if (m_Jy * m_Side < 0)
            {
                Sc.Wz = CMath.Clamp(Sc.Wz + GetTopSpinRate(Sc.TopSpinSk, CGameTe.m_SecondByFrame * m_NbFrameIgnoredForStrike), GetTopSpinBase(Sc.TopSpinSk), (CTooFloat)90);
            }
        }

        // On an actual hit, overhead animations are replaced. Smash is used above overhead height.
        // Otherwise forehand or backhand is chosen by comparing player and ball x along side and
        // handedness, as a groundstroke after a rebound or a volley before one.
        if (Context == EStrikeContext.e_Hitting)
        {
            Sc.Anim = m_SpriteState.m_Anim;
            if (Sc.Anim >= EAnimation.e_Overhead)
            {
                int Orientation = m_Side * m_Talent[(int)ETalent.e_Hand].GetInt();
                if (Sc.BallPos.z > m_OverHeadHeight)
                {
                    Sc.Anim = NeedSmashBH(Sc.BallPos.x, Sc.BallPos.y, Sc.Pos.x) ? EAnimation.e_SmashBH : EAnimation.e_Smash;
                }
                else if (x * Orientation < Sc.BallPos.x * Orientation)
                {
                    Sc.Anim = ball.m_NbRebound != 0 ? (IsSlicing() ? EAnimation.e_Forehand_Slice : (EAnimation)(3 + m_Talent[31].GetInt())) : EAnimation.e_VolleyFH;
                }
                else
                {
                    Sc.Anim = ball.m_NbRebound != 0 ? (IsSlicing() ? EAnimation.e_SliceBH : (EAnimation)m_Talent[32].GetInt()) : EAnimation.e_VolleyBH;
                }

                // Accelerated variants sit 11 entries after their base animation and are used only
                // if loaded.
                if (IsAccelerating()  &&  m_Anim[(int)Sc.Anim + 11].Loaded())
                {
                    Sc.Anim += 11;
                }

                m_FutureAnim = m_LastStrike = Sc.Anim;
                m_SpriteState.SetAnim3d(Sc.Anim, false, -m_Anim[(int)Sc.Anim].m_InfoSup[0], 0);
            }
            else if (m_SpriteState.m_CurrentTime - m_Anim[(int)Sc.Anim].m_InfoSup[0] > (m_Anim[(int)Sc.Anim].m_TotalTimeTF - m_Anim[(int)Sc.Anim].m_InfoSup[0]) * CTF.Pc(es_BodyRotationSpeed) ||
                     m_SpriteState.m_CurrentTime < m_Anim[(int)Sc.Anim].m_InfoSup[0] * CTF.Pc(es_HandBounceThrow_FrameAdvancePercent)
            )
            {
                m_SpriteState.SetAnim3d(Sc.Anim, false, -m_Anim[(int)Sc.Anim].m_InfoSup[0], 0);
            }

            // After the hit, strike timing is unknown again and the phase moves to after.
            m_NbFrameToStrike = es_FTS_Unknown;
            m_Striking = EStrikePhase.e_After;
        }
        else if (Context == EStrikeContext.e_Aiming)
        {
            Sc.Anim = m_FutureAnim == EAnimation.es_None ? EAnimation.e_Forehand : m_FutureAnim;
        }
        else
        {
            Sc.Anim = m_SpriteState.m_Anim;
        }

        // Removes the accelerated-variant offset of 11 to get the base animation.
        Sc.BaseAnim = (EAnimation)((int)Sc.Anim % 11);
        Sc.SkillNum = CPlayer.Anim2sk(Sc.Anim);

        if (Sc.SkillNum == EBaseSkill.e_VolleyFH || Sc.SkillNum == EBaseSkill.e_VolleyBH)
        {
            Sc.Stance = EStrikeStance.e_SS_Volley;
        }
        else if (Sc.BaseAnim == EAnimation.e_Smash || Sc.BaseAnim == EAnimation.e_SmashBH)
        {
            Sc.Stance = EStrikeStance.e_SS_Smash;
        }
        else
        {
            Sc.Stance = EStrikeStance.e_SS_Rally;
        }

        GetSkillAttributes(Sc.SkillNum, Sc);
        CPlayer pPlayer = m_pCourt.m_Player[Sc.Opponent];
        Sc.OpponentPos = pPlayer.m_Pos;
        // Preparation affects precision only when fire is held or for AI. Otherwise precision from
        // preparation stays 1.
        if (m_Fire != 0 || m_Info.Soul == ESoul.e_AI)
        {
            if (m_Info.Soul == ESoul.e_AI && Context == EStrikeContext.e_Aiming)
            {
                // The AI aims along the direction to m_Good. It derives time left after arrival
                // and arrival speed, then predicts the opponent at that same time.
                Sc.Inertia.x = m_Good.x - x;
                Sc.Inertia.y = m_Good.y - y;
                Sc.Inertia.Normalize();

                GetInertiaPos(out var PredictCurrent, false);
                CTooFloat PlayerArrivingSecond = (m_GoodStrikeTime - CGameTe.m_CurrentTime) / 1000;
                m_TimeLeftAfterReachBall = TimeLeftToGoThere(ref m_Good, PlayerArrivingSecond, ref PredictCurrent, out m_SpeedWhenReachingBall, ETimeLeftMode.e_TLM_DecelerateCool) + m_PreparationTime / m_PreparationScale;
                Sc.PreparationTime       = CMath.Max(CTF.m_0, m_TimeLeftAfterReachBall) * m_PreparationScale;
                Sc.Inertia              *= m_SpeedWhenReachingBall;
                pPlayer.GetInertiaPos(out Sc.OpponentPos, false, PlayerArrivingSecond);
            }
            else
            {
                Sc.PreparationTime = m_PreparationTime;
            }

            var UnscaledPreparationTime = Sc.PreparationTime;
            if (m_Info.Soul == ESoul.e_AI)
            {
                if (Sc.Stance == EStrikeStance.e_SS_Volley || Sc.Stance == EStrikeStance.e_SS_Smash)
                {
                    UnscaledPreparationTime =  CMath.Max(UnscaledPreparationTime, CMath.Min(Sc.SecondSinceLastStrike * CTF.Pc(es_RacketLenghtAfterSweetSpot),  CTF.Pc(es_RacketExtraReachWhenRunningToTheSide)));
                    UnscaledPreparationTime *= m_PreparationScaleToVolley;
                }
                else if (CMath.Abs(m_From.y - y) > 600)
                {
                    UnscaledPreparationTime =  CMath.Max(UnscaledPreparationTime * CTF.Pc(125), CTF.Pc(es_AimRunGoodDist));
                }
            }

            // Groundstroke preparation inside the remap window is passed through a power curve.
            // Sub comes from skill differences: at or below zero the exponent is at least 1, above
            // zero it is under 1.
            if (Sc.Stance != EStrikeStance.e_SS_Volley && Sc.Stance != EStrikeStance.e_SS_Smash && UnscaledPreparationTime > es_MinRemap && UnscaledPreparationTime < es_MaxRemap)
            {
                CTooFloat Sub = (m_Skill[28] - (m_Skill[19] + m_Skill[21]) / 2) / es_RacketLenghtAfterSweetSpot;
                if (Sub <= 0)
                {
                    Sub = 1 - Sub * CTF.Pc(11);
                }
                else
                {
                    Sub = CMath.Sqrt(1 / (1 + Sub * CTF.Pc(32)));
                }

                UnscaledPreparationTime = CMath.Pow((UnscaledPreparationTime - es_MinRemap) / es_RemapRange, Sub) * es_RemapRange + es_MinRemap;
            }

            // Short preparation gives an exponential precision factor. Otherwise the factor is the
            // ratio to the normal time.
            if (UnscaledPreparationTime < es_NormalPreparationTime)
            {
                Sc.PrecisionFromPreparation = CMath.Pow(2, UnscaledPreparationTime / CTF.Pc(es_SafeStrikeHeight)) >> 2;
            }
            else
            {
                Sc.PrecisionFromPreparation = UnscaledPreparationTime / es_NormalPreparationTime;
            }

            // Applied after GetSkillAttributes, which runs first on the same context.
            Sc.Precision *= Sc.PrecisionFromPreparation * m_PrecisionScale;
        }
        else
        {
            Sc.PrecisionFromPreparation = 1;
            Sc.PreparationTime = m_PreparationTime;
        }

        Sc.StrikeType = EStrikeType.e_Strike_Normal;
        CTooFloat SpeedInfluence;
        // AI aiming measures lateness: negative time left adds up to a cap, and the target spot is
        // used as position. Other cases measure the x gap between ball and sweet spot.
        if (Context == EStrikeContext.e_Aiming && m_Info.Soul == ESoul.e_AI)
        {
            SpeedInfluence = 0;
            if (m_TimeLeftAfterReachBall < 0)
            {
                SpeedInfluence += CMath.Min((CTooFloat)es_RacketExtraReachWhenRunningToTheSide, -m_TimeLeftAfterReachBall * CTF.Pc(es_BodyRotationSpeed) * m_SpeedWhenReachingBall);
            }

            Sc.Pos = m_Good;
        }
        else
        {
            SpeedInfluence = Sc.BallPos.x - (x + StrikeSweetSpot(Sc.Anim).x * m_Side);
            Sc.Pos = m_Pos;
            Sc.Inertia = m_Inertia;
        }

        // Zero inside the sweet spot radius, then linear. For example, gap 30 with radius 20 gives
        // 10 * m_SweetSpotScale.
        Sc.SweetSpotCoeff = CMath.Max(CTF.m_0, (CMath.Abs(SpeedInfluence) - m_SweetSpotRadius) * m_SweetSpotScale);
        Sc.SweetSpotScale = m_SweetSpotScale;
        if (m_BallDifficultyScale > 1)
        {
            Sc.SweetSpotCoeff *= m_EliteSweetSpotScale;
            Sc.SweetSpotScale *= m_EliteSweetSpotScale;
        }

        if (Sc.SkillNum == EBaseSkill.e_Backhand)
        {
            // Backhand talents 11 and 12 raise and lower topspin skill. Existing topspin is turned
            // into seconds of spin at the old skill and rebuilt with the new skill. Skill above
            // the threshold raises TopSpinMax.
            if (m_Talent[11] != 0 || m_Talent[12] != 0)
            {
                bool IsTopSpin = Sc.Wz != 0;

                CTooFloat TopSpinVal = CTF.m_0;
                if (IsTopSpin)
                {
                    Sc.Wz -= GetTopSpinBase(Sc.TopSpinSk);
                    TopSpinVal = (Sc.Wz) / (GetTopSpinRate(Sc.TopSpinSk, 1));
                }

                Sc.TopSpinSk += m_Talent[11] * CTF.m_1percent * CTF.Pc(40);
                Sc.TopSpinMax *= 1 + CMath.Max(CTF.m_0, Sc.TopSpinSk - CTF.Pc(es_BodyRotationSpeed)) / 2;
                Sc.TopSpinSk = CMath.Max(CTF.m_0, Sc.TopSpinSk - m_Talent[12] * CTF.m_1percent * CTF.Pc(40));

                if (IsTopSpin)
                {
                    Sc.Wz = GetTopSpinBase(Sc.TopSpinSk) + GetTopSpinRate(Sc.TopSpinSk, TopSpinVal);
                }

                if (Sc.TopSpinSk > CTF.m_1)
                {
                    Sc.TopSpinSk = CTF.m_1;
                }
            }
        }

        Sc.ConsistencyB = Sc.Consistency + 1;
        // Ball difficulty uses swing time. Before any rebound, that time is at least a share of
        // the time since the last strike. Aiming uses predicted step times.
        if (Context != EStrikeContext.e_Aiming)
        {
            CTooFloat UnscaledSwingTime = ball.m_Time;
            if (ball.m_NbRebound == 0)
            {
                UnscaledSwingTime = CMath.Max(UnscaledSwingTime, Sc.SecondSinceLastStrike * CTF.Pc(es_BodyRotationSpeed));
            }

            Sc.BallDifficulty = GetBallDifficulty(Sc, UnscaledSwingTime);
        }
        else
        {
            CTooFloat UnscaledSwingTime = Sc.StrikeStep * ball.m_StepTime;
            if (Sc.NbRebound == 0)
            {
                CTooFloat WaitTime = (Sc.SecondSinceLastStrike + (Sc.StrikeStep * ball.m_StepTime - ball.m_Time)) * CTF.Pc(es_BodyRotationSpeed);
                UnscaledSwingTime = CMath.Max(UnscaledSwingTime, WaitTime);
            }

            Sc.BallDifficulty = GetBallDifficulty(Sc, UnscaledSwingTime);
        }

        Sc.SpeedIn = Sc.BallSpeed.Norme() * CCourt.es_BallInAir;
        Sc.HorizontalSpeedIn = CMath.Sqrt(CMath.Squared(Sc.BallSpeed.x) + CMath.Squared(Sc.BallSpeed.y)) * CTF.Pm(36);
        Sc.AbsorbSpeedRate = CTF.m_1;
        Sc.UseAcceleration = false;
        Sc.CounterSk = GetSkillRate(ESkill.e_Counter);
        if (m_FutureAnim == EAnimation.e_Backhand_2H || m_FutureAnim == EAnimation.e_Forehand_2H)
        {
            Sc.CounterSk += CTF.Pc(es_CV_MaxMalus);
        }

        // SpeedBonus uses the counter rate before gender adjustment. Incoming speed above 35 ramps
        // to 140 percent at 35 plus es_RacketLenghtAfterSweetSpot. CounterSk is then replaced by
        // the gendered rate.
        Sc.SpeedBonus = CTF.Pc(140) * CMath.Clamp(Sc.SpeedIn - 35, CTF.m_0, (CTooFloat)es_RacketLenghtAfterSweetSpot) / es_RacketLenghtAfterSweetSpot;
        Sc.SpeedBonus *= Sc.CounterSk + (Is(EPlayStyle.e_Volleyer) ? CTF.Pc(es_BodyRotationSpeed) : CTF.m_0);

        Sc.CounterSk = GetGenderedSkillRate(ESkill.e_Counter);

        if (m_FutureAnim == EAnimation.e_Backhand_2H || m_FutureAnim == EAnimation.e_Forehand_2H)
        {
            Sc.CounterSk += CTF.Pc(es_CV_MaxMalus);
        }

        Sc.RelativeRunSpeed = CMath.Abs(m_Inertia.x) / GetMaxSpeed();
        // Running fast sideways adds a square-root bonus, clamped between 0 and 1.
        Sc.SpeedBonus += CMath.Sqrt(CMath.Clamp((Sc.RelativeRunSpeed - CTF.Pc(es_RacketLenghtAfterSweetSpot)) / CTF.Pc(es_BodyRotationSpeed), CTF.m_0, CTF.m_1));
        // One-handed backhand requires talent 31 to be zero and either no slice or some topspin.
        Sc.OneHandedBackHand = Sc.SkillNum == EBaseSkill.e_Backhand && m_Talent[31] == 0 && (Sc.Wx == 0 || Sc.Wz != 0);
        Sc.CurvedSlice = false;
    }
}
