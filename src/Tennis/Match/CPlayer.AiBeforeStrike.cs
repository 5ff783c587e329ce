/*
 * Chooses, for an AI player about to hit, a strike control and a lateral aim, and writes them into
 * the shared SStrikeContext and m_StrikeControl. It starts from a random, level-shaped aim scaled
 * to the opponent's lane, then refines it through a decision tree over court depth, ball height,
 * bounces, the opponent's projected position and coaching values. Level thresholds, tightened for
 * defensive styles and volleys, then drive a loop. The loop simulates each control on m_TrySc
 * through SetStrike and steps down through the safer-strike tables until one is accepted. Early
 * calls skip the passing, doubles and sprite/leg updates that the final call applies.
 */
using UnityEngine;

internal partial class CPlayer : CSkinEntity {
    // Ai
    internal int AiBeforeStrike(SStrikeContext Sc, bool Early = false) {
        // An early call records the preparation precision in m_PrevPrecision before any later step
        // changes Sc.
        if (Early) {
            m_PrevPrecision = Sc.PrecisionFromPreparation;
        }
        // Stays true unless a preset control or the random level-based difficulty below clears it;
        // when false, the retry loop accepts its first trial without checking any threshold.
        bool Controlable = true;
        // Lateral aim limit: the lane constant comes from the other team's doubles flag, index
        // (m_Num & 1) ^ 1 since & binds tighter than ^; it is shifted below before AimX is scaled
        // by it.
        CTooFloat OutLane = m_pCourt.m_DoubleTeam[m_Num & 1 ^ 1] ? CCourt.es_GroundLaneOutside : CCourt.es_GroundLaneInside;
        // Fractional level used throughout: many limits subtract multiples of it, and the checks
        // Level < 3, Level <= 3 and Level > 3 gate whole branches.
        CTooFloat Level = m_Info.Level + m_LevelFraction;
        if (m_pCourt.m_Ball.OnReturnOfServe()) {
            var Coached = GetGenderedSkillRate(ESkill.e_Return, false);

            // On a return of serve the coached return rate rescales precision: with Coached at 0
            // the factor is 70 percent, at 1 it is 105 percent, and PrecisionBase loses
            // es_CV_MaxMalus percent times (1 - Coached).
            Sc.Precision *= CTF.Pc(70) + CTF.Pc(35) * Coached;
            Sc.PrecisionBase -= CTF.Pc(es_CV_MaxMalus) * (1 - Coached);
        }
        else if (CMath.Abs(Sc.BallSpin.z) < CTF.Pc(es_AimRunGoodDist)) {
            // Distance of the hitter's depth from 1114. Within 125 of it and with little z spin,
            // precision gains up to es_CV_MaxMalus percent. The gain is full at BallDist 0, where
            // the shifted fraction is capped at CTF.m_1, and fades to zero as BallDist nears 125.
            var BallDist = CMath.Abs(CMath.Abs(Sc.Pos.y) - 1114);
            if (BallDist < 125) {
                var CenterAdjustement = CMath.Min(CTF.m_1, (1 - BallDist / 125) << 1);

                Sc.Precision += CTF.Pc(es_CV_MaxMalus) * CenterAdjustement;
            }
        }

        // Spin components start from zero for this decision; the retry loop clears them again
        // before every safer attempt.
        Sc.Wx = Sc.Wz = (CTooFloat)0;
        // Random lateral aim: the draw is shifted by a percentage, doubled, then raised to
        // m_LevelDistributionPow while keeping its sign. For magnitudes below one, a power above
        // one pulls the aim toward the center. |AngleRnd| is reused below to gate decisions that
        // need a wide aim.
        var AngleRnd = (CGameTe.RandomF() - CTF.Pc(es_BodyRotationSpeed)) * (CTooFloat)2;
        if (AngleRnd < 0) {
            Sc.AimX = -CMath.Pow(-AngleRnd, m_LevelDistributionPow);
        }
        else {
            Sc.AimX = +CMath.Pow(+AngleRnd, m_LevelDistributionPow);
        }

        // After the fixed es_SafeStrikeHeight offset, the lane shrinks by up to 40 as consistency
        // plus weighted precision rises to CTF.m_1.
        OutLane += es_SafeStrikeHeight - 40 * CMath.Min(CTF.m_1, Sc.Consistency + Sc.Precision * CTF.Pc(es_BodyRotationSpeed));
        // Only negative aggressivity narrows OutLane here; a positive value is used later in the
        // acceptance step to loosen DestThreshold for accelerations. On returns only the negative
        // part of the coaching value counts, doubled.
        var Aggressivity = 0;
        if (m_pCourt.m_Ball.OnReturnOfServe()) {
            var CoachedAgressivity = GetCoaching(ECoachingValue.e_ReturnAgressivity);
            Aggressivity = 2 * UnityEngine.Mathf.Min(0, CoachedAgressivity);
        }
        else {
            Aggressivity = GetCoaching(ECoachingValue.e_AimLine);
        }
        if (Aggressivity < 0) {
            OutLane += Aggressivity * CTF.Pc(es_BodyRotationSpeed);
        }

        // AimX turns from a signed fraction into a lateral coordinate by scaling with the adjusted
        // OutLane.
        Sc.AimX *= OutLane;

        var Opp = m_pCourt.m_Player[Sc.Opponent];
        SPointTF OppDest;
        // OppDest is where the opponent's inertia takes them. CanLob needs the opponent currently
        // near the net in y and in line with the hitter in x. CanMakeParallel needs only the
        // opponent's projected depth under 500.
        Opp.GetInertiaPos(out OppDest, true);
        var CanLob = CMath.Abs(Sc.OpponentPos.y) < 500 && CMath.Abs(Sc.Pos.x - OppDest.x) < 200;
        var CanMakeParallel = CMath.Abs(OppDest.y) < 500;
        var TryWeakWing = false;
        // Fraction of the way from the ball's depth to a far-side depth (-1829 times a percentage
        // times m_Side) at which the opponent's projected depth lies. AimAtOppDepth interpolates
        // the aim line to that depth. Example: ball x -200, y 1000, target depth -1000 and
        // opponent y -500 give a ratio of 0.75, and AimX 300 gives 500 * 0.75 - 200 = 175.
        var OppDepthRatio = (OppDest.y - Sc.BallPos.y) / (-1829 * CTF.Pc(es_BodyRotationSpeed) * m_Side - Sc.BallPos.y);
        var AimAtOppDepth = (Sc.AimX - Sc.BallPos.x) * OppDepthRatio + Sc.BallPos.x;
        // Coached lob will as a fraction; it widens the lob windows and odds in several tests
        // below.
        var LobPattern = GetCoaching(ECoachingValue.e_LobWill) * CTF.m_1percent;
        // A control already stored in m_StrikeControl is reapplied instead of running the decision
        // tree. It disables the threshold checks, and a nonzero m_Vjx overrides the random aim.
        if (m_StrikeControl != EStrikeControl.e_None) {
            Controlable = false;
            SetStrikeControl(Sc, m_StrikeControl, -1);
            if (m_Vjx != 0) {
                Sc.AimX = m_Vjx;
            }
        }
        else {
            bool SafeStrikeOk = true;
            // Together with AccelerationWill this forms the bar each random acceleration draw must
            // stay under. Each draw adds lateral-inertia noise plus forward inertia and is
            // compared with AccelerationPow + AccelerationWill + 128 - 64 * Level.
            var AccelerationPow = (Sc.Power + Sc.Consistency + CMath.Max(CTF.Pc(es_RacketSize), CMath.Sqrt(Sc.Precision))) * (CTooFloat)33;
            var Patience = (CTooFloat)m_Skill[(int)ESkill.e_Patience] * CTF.m_1percent;
            var AccelerationWill = GetAccelerationWill();

            // Control
            var DepthRatio = (CMath.Abs(Sc.Pos.y) - 1189) / 611;
            // DepthRatio, computed just before, is 0 at depth 1189 and 1 at depth 1800. It lowers
            // the will for deep hitters and raises the odds of the cross-court short acceleration.
            var OppDepth = CMath.Abs(OppDest.y);

            // With no acceleration half-life the will drops by 1189. This lowers every
            // acceleration bar, and the depth limit 1089 + AccelerationWill, by that amount.
            if (m_AccelerationHalfLife == 0) {
                AccelerationWill -= 1189;
            }
            else {
                // Defenders skip the focus, fatigue and style terms and gain only from incoming
                // ball speed.
                if (this.Is(EPlayStyle.e_Defender)) {
                    AccelerationWill += Sc.SpeedIn * 3;
                }
                else {
                    var FocusDepth = (CTooFloat)1289;

                    // FocusPos measures how far the hitter stands in front of depth 1289, in units
                    // of es_RacketSize. It is clamped to plus or minus one and weighted by the
                    // tactic rate mapped through (rate + 1) / 2; aces weight it four times and
                    // power baseliners twice.
                    var FocusPos = FocusDepth - CMath.Abs(Sc.Pos.y);

                    FocusPos /= es_RacketSize;

                    FocusPos = CMath.Clamp(FocusPos, -CTF.m_1, CTF.m_1);

                    var TacticSkill = (GetSkillRate(ESkill.e_Tactic, false) + CTF.m_1) * CTF.m_Half;

                    FocusPos *= TacticSkill;

                    if (this.Is(EPlayStyle.e_Ace)) {
                        FocusPos *= 4;
                    }
                    else if (this.Is(EPlayStyle.e_PowerBaseliner)) {
                        FocusPos *= 2;
                    }
                    else {
                        FocusPos *= CTF.Pc(es_RacketSize);
                    }

                    AccelerationWill += 100 * FocusPos;

                    AccelerationWill -= 100 * (DepthRatio - CTF.Pc(110));
                    // Fatigue divides the will: any tiredness by 2 plus a tiredness term, and low
                    // energy by 1 plus a share that grows as energy falls below
                    // es_EnergyAiThreshold, full at zero energy. Non-fatiguable players are
                    // divided instead while m_NbAcceleration is below one.
                    if (m_Info.Fatiguable) {
                        if (m_Tiredness != 0) {
                            AccelerationWill /= 2 + CTF.Pc(es_BodyRotationSpeed) * m_Tiredness;
                        }
                        if (m_Energy < es_EnergyAiThreshold) {
                            var IgnoreNoEnergyPunishment = (es_EnergyAiThreshold - m_Energy) / es_EnergyAiThreshold;

                            AccelerationWill /= 1 + CTF.Pc(es_BodyRotationSpeed) * IgnoreNoEnergyPunishment;
                        }
                    }
                    else if (m_NbAcceleration < 1) {
                        AccelerationWill /= 2 + CTF.Pc(es_BodyRotationSpeed) * (1 - m_NbAcceleration);
                    }

                    // Style bonuses depend on the width of the random aim: a wide |AngleRnd| adds
                    // will and a central one removes it. Other styles get this only when the
                    // opponent is projected deeper than 500 and fewer than two accelerations are
                    // stored.
                    if (this.Is(EPlayStyle.e_ServeAndVolley)) {
                        if (CMath.Abs(AngleRnd) >= CTF.Pc(80)) {
                            AccelerationWill += 40;
                        }
                        else {
                            AccelerationWill -= 80;
                        }
                    }
                    else if (this.Is(EPlayStyle.e_Ace)) {
                        if (CMath.Abs(AngleRnd) >= CTF.Pc(es_HandBounceThrow_FrameAdvancePercent)) {
                            AccelerationWill += 33;
                        }
                        else {
                            AccelerationWill -= es_HandBounceThrow_FrameAdvancePercent;
                        }
                    }
                    else if (CMath.Abs(OppDest.y) > 500 && m_NbAcceleration < 2) {
                        if (CMath.Abs(AngleRnd) >= CTF.Pc(es_HandBounceThrow_FrameAdvancePercent)) {
                            AccelerationWill += es_RacketExtraReachWhenRunningToTheSide;
                        }
                        else {
                            AccelerationWill -= es_BodyRotationSpeed;
                        }
                    }
                }
                // A passing opening adds will, more for patient players and less at higher Level.
                if (CanMakeParallel) {
                    AccelerationWill += 70 + es_BodyRotationSpeed * Patience - Level * es_AimRunGoodDist;
                }
            }

            // A previous acceleration is followed up with extra will.
            if (m_LastStrikeControl == EStrikeControl.e_Acceleration || m_LastStrikeControl == EStrikeControl.e_ShortAcceleration) {
                AccelerationWill += es_BodyRotationSpeed;
            }

            // Rally-length term per play style: (strikes so far + style base) * style rate,
            // clamped to 0 through the style maximum. With base 0, rate 2 and maximum 10, the
            // fourth strike adds 8 and any strike from the fifth on adds 10.
            AccelerationWill += CMath.Clamp((CTooFloat)((m_pCourt.m_Ball.m_NbStrike + m_StyleToBaseAccWillPerRallyLength[(int)(byte)m_InfoBnk.Style]) * m_StyleToAccWillPerRallyLength[(int)(byte)m_InfoBnk.Style]), CTF.m_0, (CTooFloat)m_StyleToMaxAccWillPerRallyLength[(int)(byte)m_InfoBnk.Style]);

            // Defensive lob when the projected opponent is close, the aim lands near them, the
            // incoming ball is slow, and the random draws pass. Closer opponents, deeper hitters,
            // higher lob will and lower style lob aversion all raise the odds. The last clause
            // needs a deep hitter, an opponent very close to the net, or one more draw.
            if (OppDepth < 450 + CMath.Max((CTooFloat)350, CMath.Abs(Sc.Pos.x) - (OutLane - 200)) && CMath.Abs(AimAtOppDepth - Sc.OpponentPos.x) < 300 + LobPattern * es_BodyRotationSpeed &&
               Sc.SpeedIn < es_BodyRotationSpeed + Sc.Consistency * es_CV_MaxMalus + LobPattern * 5 && CGameTe.RandomF() > OppDepth / (500 + LobPattern * 100 + 2 * CMath.Max(CTF.m_0, CMath.Abs(Sc.Pos.x) - (OutLane - 200))) &&
               CGameTe.RandomF() < (CMath.Abs(Sc.Pos.y) + LobPattern * es_BodyRotationSpeed - 950) / 339 &&
               CGameTe.RandomF() < CMath.DoubleLerp(CTF.m_1 / (2 + m_StyleToLobAversion[(int)(byte)m_InfoBnk.Style]), CTF.m_0, CTF.m_1, LobPattern) &&
               (CMath.Abs(Sc.Pos.y) > 640 || CMath.Abs(OppDest.y) < 180 || CGameTe.RandomF() < CTF.Pc(es_BodyRotationSpeed))) {
                // Lobs keep 90 percent of the lateral target.
                Sc.AimX *= CTF.Pc(90);
                SetStrikeControl(Sc, EStrikeControl.e_DefenseLob, 0);
            }
            else if (CMath.Abs(Sc.Pos.y) > 800 && Sc.NbRebound != 0 && !CanLob) {
                var Decided = false;
                // RallyProgress grows from 0 to 1 as the rally lengthens: 14 strikes give (7 - 5)
                // / 5 = 0.4, and 20 or more give 1. It lowers ShortStrikeDepth and the odds value,
                // and raises the hitter depth limit.
                var RallyProgress = CMath.Clamp(new CTooFloat(m_pCourt.m_Ball.m_NbStrike) / 2 - 5, CTF.m_0, (CTooFloat)5) / 5;
                var ShortStrikeDepth = 1339 - RallyProgress * es_BodyRotationSpeed;
                // Wide aims lower ShortStrikeDepth while accelerations are short. A cross-court
                // aim (sign opposite to the hitter's x) lowers it by 100, and any other aim raises
                // it by 100. A lower depth lets the short strike trigger against less deep
                // opponents.
                if (m_NbAcceleration < 2 && m_AccelerationHalfLife != 0 && CMath.Abs(AngleRnd) >= CTF.Pc(es_BodyRotationSpeed)) {
                    ShortStrikeDepth -= 100 * (2 - m_NbAcceleration);
                }
                if (CMath.OppSign(Sc.AimX, Sc.Pos.x) && CMath.Abs(AngleRnd) >= CTF.Pc(es_BodyRotationSpeed)) {
                    ShortStrikeDepth -= 100;
                }
                else {
                    ShortStrikeDepth += 100;
                }
                if (CMath.Abs(Sc.Pos.y) < 1289 + 100 * RallyProgress && CMath.Abs(OppDest.y) > ShortStrikeDepth) {
                    // The short strike fires when the draw over ShortStrikeOdds returns 0. The
                    // divisor grows with how far the opponent stands behind min(ShortStrikeDepth,
                    // 1189), lowering the odds value.
                    var ShortStrikeOdds = (es_AimRunGoodDist - RallyProgress * 5) * 200 / (CMath.Abs(OppDest.y) - CMath.Min(ShortStrikeDepth, (CTooFloat)1189) + 200);
                    if (CGameTe.Random(ShortStrikeOdds.GetInt()) == 0) {
                        SetStrikeControl(Sc, EStrikeControl.e_ShortStrike, 1);
                        RemapTarget(ref Sc.AimX, 200 - Level * es_RacketLenghtAfterSweetSpot, OutLane, false);
                        Decided = true;
                    }
                }
                // Random acceleration, only for wide aims; a larger bar makes success likelier.
                // The first outcome is a short acceleration on an easy ball with stored
                // accelerations and a passing or cross-court chance. The second is a cross-court
                // short acceleration against a deep opponent when the aim clears both players.
                // Otherwise a full acceleration is chosen.
                if (!Decided && CMath.Abs(AngleRnd) >= CTF.Pc(es_BodyRotationSpeed)) {
                    if (CGameTe.Random(CMath.Abs(Sc.Inertia.x * es_BodyRotationSpeed).GetInt() + es_MinPassWidth) + Sc.Inertia.y * es_RacketExtraReachWhenRunningToTheSide * m_Side < AccelerationPow + AccelerationWill + 128 - Level * 64) {
                        if (Sc.BallDifficulty < Sc.ConsistencyB * 2 && m_NbAcceleration >= 1 &&
                            (CanMakeParallel || (CMath.Abs(Sc.Pos.y) < 1239 && CMath.Abs(Sc.Pos.x) > OutLane * CTF.Pc(40) && Sc.BallPos.z > CCourt.es_Net_MiddleHeight + es_AimRunGoodDist
                            && CMath.OppSign(Sc.Pos.x, Sc.AimX) && CGameTe.RandomF() < CTF.Pc(es_SafeStrikeHeight) + CTF.Pc(es_BodyRotationSpeed) * Patience))) {
                            // Below Level 3, with a passing opening, an aim on the opponent's side
                            // is flipped: always at Level 2 or less, and with chance 3 - Level
                            // between 2 and 3.
                            if (Level < 3 && CanMakeParallel && CMath.SameSign(Sc.OpponentPos.x, Sc.AimX)) {
                                if (Level <= 2 || CGameTe.RandomF() < 3 - Level) {
                                    Sc.AimX *= -1;
                                }
                            }
                            SetStrikeControl(Sc, EStrikeControl.e_ShortAcceleration, 2);
                        }
                        else if (CMath.Abs(OppDest.y) > 1289 && Sc.BallDifficulty < Sc.ConsistencyB * 2 && m_NbAcceleration >= 1 && CMath.Abs(Sc.AimX) >= OutLane * CTF.Pc(es_BodyRotationSpeed) &&
                        CMath.Abs(Sc.AimX - Sc.Pos.x) >= OutLane * CTF.Pc(es_BodyRotationSpeed) + es_BodyRotationSpeed && CMath.Abs(Sc.AimX - OppDest.x) >= OutLane * CTF.Pc(es_BodyRotationSpeed) && CGameTe.RandomF() < (DepthRatio + CTF.Pc(40)) * CTF.Pc(60)) {
                            SetStrikeControl(Sc, EStrikeControl.e_ShortAcceleration, 3);
                            RemapTarget(ref Sc.AimX, 200 - Level * es_SafeStrikeHeight, OutLane, false);
                        }
                        else {
                            SetStrikeControl(Sc, EStrikeControl.e_Acceleration, 4);
                            RemapTarget(ref Sc.AimX, es_RacketSize - Level * es_RacketLenghtAfterSweetSpot, OutLane, false);
                        }
                        Decided = true;
                    }
                }
                // Punishes an opponent who is wide or running fast sideways, if the hitter is
                // shallow enough for the will. The chance falls with the hitter's own lateral
                // speed and with ball difficulty. The aim flips away from the opponent's movement
                // or, on a coin flip, away from their side; a deep opponent gets a short
                // acceleration instead of a full one.
                if (!Decided && CMath.Abs(Sc.Pos.y) < 1089 + AccelerationWill) {
                    if (CMath.Abs(OppDest.x) > OutLane * CTF.Pc(40) || CMath.Abs(Opp.m_Inertia.x) > Opp.m_MaxSpeed * CTF.Pc(40)) {
                        if (CGameTe.RandomF() < CMath.Min(CTF.Pc(90) - CTF.Pc(40) * CMath.Abs(Sc.Inertia.x) / m_MaxSpeed, CTF.m_1 - CTF.Pc(es_BodyRotationSpeed) * Sc.BallDifficulty / Sc.ConsistencyB)) {
                            if (Sc.AimX * Opp.m_Inertia.x > 0 && CMath.Abs(Opp.m_Inertia.x) > Opp.m_MaxSpeed * CTF.Pc(40) || CMath.SameSign(Sc.AimX, OppDest.x) && CGameTe.Random(2) != 0) {
                                Sc.AimX *= -1;
                            }

                            if (CMath.Abs(Sc.OpponentPos.y) > 1389 - 175 * CMath.Abs(Opp.m_Inertia.x) / Opp.m_MaxSpeed) {
                                SetStrikeControl(Sc, EStrikeControl.e_ShortAcceleration, 5);
                            }
                            else {
                                SetStrikeControl(Sc, EStrikeControl.e_Acceleration, 6);
                            }
                            RemapTarget(ref Sc.AimX, 200 - Level * es_SafeStrikeHeight, OutLane, false);
                            Decided = true;
                        }
                    }
                }
                if (!Decided) {
                    if (AiDoTopspin(Sc)) {
                        SetStrikeControl(Sc, EStrikeControl.e_TopSpin, 7);
                    }
                    else {
                        SetStrikeControl(Sc, EStrikeControl.e_Normal, 7);
                    }
                }
            }
            else if (Sc.NbRebound != 0 || CanLob) {
                var WantsAcceleration = false;
                if (CGameTe.Random((CMath.Abs(Sc.Inertia.x) * es_BodyRotationSpeed).GetInt() + es_MinPassWidth) + Sc.Inertia.y * es_RacketExtraReachWhenRunningToTheSide * m_Side < AccelerationPow + AccelerationWill + 128 - Level * 64) {
                    WantsAcceleration = true;
                }
                // A ball at 200 or higher, with stored accelerations, gets a full acceleration.
                if (WantsAcceleration && Sc.BallPos.z >= 200 * m_ScaleFromBaseHeight && m_NbAcceleration >= 1) {
                    SetStrikeControl(Sc, EStrikeControl.e_Acceleration, es_RacketLenghtAfterSweetSpot);
                }
                else if (WantsAcceleration && Sc.BallPos.z < 200 * m_ScaleFromBaseHeight && Sc.NbRebound != 0 && Sc.BallPos.z > 100 * m_ScaleFromBaseHeight) {
                    if (CanMakeParallel && Sc.BallDifficulty < Sc.ConsistencyB * 2 && m_NbAcceleration >= 1) {
                        SetStrikeControl(Sc, EStrikeControl.e_ShortAcceleration, 21);
                        var DoubleTeamDist = CMath.Abs(OppDest.x - Sc.AimX);
                        var DoubleTeamMinDist = OutLane * (1 - Level / 6) * CMath.Min(CTF.m_1, Sc.Precision);
                        if (DoubleTeamDist < DoubleTeamMinDist) {
                            if (Sc.AimX > OppDest.x) {
                                Sc.AimX += DoubleTeamMinDist - DoubleTeamDist;
                            }
                            else {
                                Sc.AimX -= DoubleTeamMinDist - DoubleTeamDist;
                            }
                            if (CMath.Abs(Sc.AimX) > OutLane) {
                                Sc.AimX = Sc.AimX > 0 ? -DoubleTeamMinDist : DoubleTeamMinDist;
                            }
                        }
                    }

                    else {
                        SetStrikeControl(Sc, EStrikeControl.e_Acceleration, 22);
                        RemapTarget(ref Sc.AimX, es_RacketSize - Level * es_RacketLenghtAfterSweetSpot, OutLane, false);
                    }
                }
                else if (Sc.NbRebound != 0 || Sc.BallPos.z < 130 * m_ScaleFromBaseHeight) {
                    var OppDistToAim = CMath.Abs(OppDest.x - AimAtOppDepth);
                    if (OppDepth < 500 && OppDistToAim > es_RacketSize) {
                        // Lob odds fall linearly as the gap beyond es_RacketSize grows, reaching
                        // zero 80 units past it. A second draw must beat the opponent's closeness
                        // ratio, as in the first lob test.
                        if (CGameTe.RandomF() <
                            (CTF.Pc(es_SafeStrikeHeight) + CTF.Pc(es_AimRunGoodDist) * LobPattern) * (1 - (OppDistToAim - es_RacketSize) / 80) &&
                                CGameTe.RandomF() > OppDepth / (500 + LobPattern * 100 + 2 * CMath.Max(CTF.m_0, CMath.Abs(Sc.Pos.x) - (OutLane - 200)))) {
                            Sc.AimX *= CTF.Pc(90);
                            SetStrikeControl(Sc, EStrikeControl.e_DefenseLob, 23);
                        }
                        else {
                            SetStrikeControl(Sc, EStrikeControl.e_Normal, 24);
                            // A passing shot that would land within es_MinPassWidth of the
                            // opponent is pushed away from their side by a random offset that
                            // grows with patience, then clamped to the lane.
                            if (CMath.Abs(AimAtOppDepth - OppDest.x) < es_MinPassWidth) {
                                var PassOffset = (CGameTe.RandomF() + 1) * CTF.Pc(es_BodyRotationSpeed) * (175 + 125 * Patience);
                                if (AimAtOppDepth < OppDest.x) {
                                    Sc.AimX -= PassOffset;
                                }
                                else {
                                    Sc.AimX += PassOffset;
                                }
                                Sc.AimX = CMath.Clamp(Sc.AimX, -OutLane, OutLane);
                            }
                        }
                    }
                    else if (CMath.Abs(Sc.Pos.y) < 700 && Sc.BallPos.z >= 60 * m_ScaleFromBaseHeight) {
                        SetStrikeControl(Sc, EStrikeControl.e_ShortStrike, es_RacketExtraReachWhenRunningToTheSide);
                        RemapTarget(ref Sc.AimX, (CTooFloat)100, OutLane, false);
                    }
                }
                // Reads m_StrikeControl to see whether any branch above picked a control; if none
                // did, a normal strike is set and the aim remapped with the last flag true.
                if (m_StrikeControl == EStrikeControl.e_None) {
                    SetStrikeControl(Sc, EStrikeControl.e_Normal, 26);
                    RemapTarget(ref Sc.AimX, (CTooFloat)100, OutLane, true);
                }
            }
            else if (Sc.BallPos.z + CMath.Abs(Sc.BallPos.y) / 4 < 120 && CMath.Abs(Sc.Pos.y) < 600) {
                if (CGameTe.Random(2) != 0) {
                    SetStrikeControl(Sc, EStrikeControl.e_Normal, 40);
                }
                else {
                    SetStrikeControl(Sc, EStrikeControl.e_DropShot, 41);
                }
            }
            else {
                // Remaining case: the ball has not bounced and no lob is possible. DecoyOrMoonball
                // is built from the moonball and decoying skills and raises the drop shot chance
                // below.
                var DecoyOrMoonball = (m_Skill[(int)ESkill.e_MoonballSkill] + m_Skill[(int)ESkill.e_Decoying]) * CTF.m_1percent >> 1;

                // Balls above 200 try the random acceleration. Otherwise a drop shot needs long
                // preparation, a deep opponent, and a low, slow ball. Its draw chance, clamped to
                // 4 through 35 percent, grows with the extra preparation and DecoyOrMoonball.
                if (Sc.BallPos.z > 200 && CGameTe.Random(CMath.Abs(Sc.Inertia.x * es_BodyRotationSpeed).GetInt() + es_MinPassWidth) + Sc.Inertia.y * es_RacketExtraReachWhenRunningToTheSide * m_Side < AccelerationPow + AccelerationWill + 128 - Level * 64) {
                    SetStrikeControl(Sc, EStrikeControl.e_Acceleration, es_BodyRotationSpeed);
                    RemapTarget(ref Sc.AimX, 200 - Level * es_RacketLenghtAfterSweetSpot, OutLane, true);
                }
                else if (m_PreparationTime > CTF.Pc(es_AimRunGoodDist) && CMath.Abs(OppDest.y) > 1000 && Sc.BallPos.z < es_RacketSize * m_ScaleFromBaseHeight &&
                    Sc.SpeedIn < 60 + es_SafeStrikeHeight * (m_Skill[(int)ESkill.e_MoonballSkill] + m_Skill[(int)ESkill.e_Decoying]) * CTF.Pc(es_BodyRotationSpeed) * CTF.m_1percent &&
                    CGameTe.RandomF() < CMath.Clamp((m_PreparationTime - CTF.Pc(es_AimRunGoodDist)) * CTF.Pc(es_BodyRotationSpeed) * (1 + DecoyOrMoonball * 2), CTF.Pc(4), CTF.Pc(35))) {
                    SetStrikeControl(Sc, EStrikeControl.e_DropShot, 51);
                }
                else {
                    SetStrikeControl(Sc, EStrikeControl.e_Normal, 52);
                    // Volley aim shaping, in three steps. Below Level 3 with low body speed the
                    // aim may be pulled in through RemapTarget. A style-weighted draw then scales
                    // AimX down. Finally, an aim closer to the opponent than its mirror is flipped
                    // unless the ball is hard.
                    var AccuracyNPrecision = Sc.Consistency + Sc.Precision >> 1;
                    if (Level < 3 && CMath.Abs(Sc.Inertia.x) + CMath.Abs(Sc.Inertia.y) < (CGameTe.RandomF() + CTF.Pc(es_BodyRotationSpeed) + AccuracyNPrecision) * CTF.Pc(350)) {
                        var AimAtCenterLineProgresiveness = CMath.Min(CTF.Pc(es_RacketSize), 3 - Level);

                        RemapTarget(ref Sc.AimX, 175 * AimAtCenterLineProgresiveness, OutLane - AccuracyNPrecision * es_CV_MaxMalus, false);
                    }

                    var AimAtWeakWingSkewAversion = CGameTe.RandomF() * m_StyleToCenterAversionOnVolley[(int)(byte)m_InfoBnk.Style];
                    if (AimAtWeakWingSkewAversion < 1) {
                        // With the aversion draw a below one, AimX is scaled by (a + 60% - 5% *
                        // Level) / 120%. For a = 0.5 at Level 2 that is 1.0 / 1.2, about 0.83.
                        Sc.AimX *= (AimAtWeakWingSkewAversion + CTF.Pc(60) - Level * CTF.Pc(5)) / CTF.Pc(120);
                    }

                    if (CMath.Abs(Sc.AimX - Sc.OpponentPos.x) < es_RacketSize + m_StyleToCenterAversionOnVolley[(int)(byte)m_InfoBnk.Style] * (es_CV_MaxMalus - Level) && CMath.Abs(Sc.AimX - Sc.OpponentPos.x) < CMath.Abs(-Sc.AimX - Sc.OpponentPos.x)) {
                        if (CGameTe.RandomF() > Sc.BallDifficulty * CTF.Pc(es_RacketLenghtAfterSweetSpot) + CTF.Pc(es_CV_MaxMalus)) {
                            Sc.AimX *= -1;
                        }
                    }
                }
            }

            // At Level 3 or below, a normal or topspin strike may become a short strike when the
            // ball has bounced, is under overhead height and the hitter is inside depth 1189. The
            // aim must be cross-court, or aim times position must exceed 300 in size with the
            // opponent at 1364 or deeper; chance is 1 / (Level + 2). SafeStrikeOk then blocks the
            // weak-wing flip.
            if (Level <= 3) {
                if (m_StrikeControl == EStrikeControl.e_Normal || m_StrikeControl == EStrikeControl.e_TopSpin) {
                    if (Sc.BallPos.z < m_OverHeadHeight && CMath.Abs(Sc.Pos.y) < 1189 && Sc.NbRebound != 0) {
                        if (Sc.AimX * Sc.Pos.x < 0 || CMath.Abs(Sc.AimX * Sc.Pos.x) > 300 && CMath.Abs(Sc.OpponentPos.y) >= 1364) {
                            if (CGameTe.RandomF() * (Level + 2) < 1) {
                                SetStrikeControl(Sc, EStrikeControl.e_ShortStrike, 60);
                                RemapTarget(ref Sc.AimX, (CTooFloat)es_RacketSize, OutLane, true);
                                SafeStrikeOk = false;
                            }
                        }
                    }
                }
            }
            // Lobs hit while moving sideways lose aim: lateral speed above 2 + Consistency centers
            // it, and above 1 + Consistency halves it.
            var FutureIsALob = m_StrikeControl == EStrikeControl.e_DefenseLob || m_StrikeControl == EStrikeControl.e_AttackLob;
            if (FutureIsALob) {
                if (CMath.Abs(Sc.Inertia.x) > 1 + Sc.Consistency + 1) {
                    Sc.AimX = 0;
                }
                else if (CMath.Abs(Sc.Inertia.x) > 1 + Sc.Consistency) {
                    Sc.AimX /= 2;
                }
            }
            // Weak-wing play applies when AimX * OppWing * Opp.m_Side is negative, both players
            // are deep and the stance is normal. The chance, capped at 80 percent, grows with
            // |OppWing| and the tactic-versus-power bonus. If CanAimWeakWing allows it the aim
            // flips now; otherwise TryWeakWing retries the flip in the safer-strike loop.
            var OppWing = GetOpponentWingRatio(Opp);
            if (SafeStrikeOk && Sc.AimX * OppWing * Opp.m_Side < 0 && CMath.Abs(Sc.Pos.y) >= 690 && CMath.Abs(Sc.OpponentPos.y) >= 790 && (int)Sc.Stance == (int)EStrikeStance.e_Normal) {
                var WeakWingBonus = (GetSkillRate(ESkill.e_Tactic, true) - Sc.PowerBase) * 100 * es_RacketLenghtAfterSweetSpot / es_RacketLenghtAfterSweetSpot;
                if (WeakWingBonus < 0) {
                    WeakWingBonus = -(es_RacketLenghtAfterSweetSpot - es_RacketSize / (CTF.Pc(750) - WeakWingBonus));
                }
                if (CGameTe.RandomF() < CMath.Min(CTF.Pc(80), CMath.Abs(OppWing) * CTF.Pc(es_RacketLenghtAfterSweetSpot + WeakWingBonus))) {
                    if (CanAimWeakWing()) {
                        Sc.AimX *= -1;
                    }
                    else {
                        TryWeakWing = true;
                    }
                }
            }
        }

        // Slice preference counts only for backhand animations. A negative coached value lowers a
        // normal strike's lateral margin in the loop.
        var PerformSlice = Sc.BaseAnim == EAnimation.e_Backhand || Sc.BaseAnim == EAnimation.e_Backhand_2H ? GetCoaching(ECoachingValue.e_SlicedBH) * CTF.m_1percent : (CTooFloat)0;

        // Early passes may upgrade a normal or topspin backhand to a slice with probability
        // PerformSlice; the remaining adjustments run only on the final call.
        if (Early) {
            if (PerformSlice > 0) {
                if (m_StrikeControl == EStrikeControl.e_Normal || m_StrikeControl == EStrikeControl.e_TopSpin) {
                    if (CGameTe.RandomF() < PerformSlice) {
                        SetStrikeControl(Sc, EStrikeControl.e_Slice, 27);
                    }
                }
            }
        }
        else {
            // Above Level 3, a random draw raises ball difficulty by 4 to 10 times ConsistencyB
            // and clears Controlable, so the loop keeps its first trial.
            if (Level > 3 && CGameTe.RandomF() < (Level - 3) / es_AimRunGoodDist) {
                Sc.BallDifficulty += Sc.ConsistencyB * (4 + CGameTe.RandomF() * 6);
                Controlable = false;
            }
            // Against a projected opponent within depth 640, a coached cross-court versus
            // down-the-line preference may flip the aim, with chance |PassCourt| percent. This
            // happens when its sign matches the product of the signs of ball x and aim, unless the
            // opponent already stands within es_RacketSize of the aim line.
            if (CMath.Abs(OppDest.y) < 640 && m_StrikeControl != EStrikeControl.e_DropShot && m_StrikeControl != EStrikeControl.e_DefenseLob && m_StrikeControl != EStrikeControl.e_AttackLob) {
                var PassCourt = GetCoaching(ECoachingValue.e_CrossCourtVsDownTheLinePassing);
                if (PassCourt * CMath.Sign(Sc.BallPos.x) * CMath.Sign(Sc.AimX) > 0) {
                    var Dist = CMath.Abs(OppDest.x - AimAtOppDepth) < es_RacketSize;
                    if (!Dist && CGameTe.RandomF() < UnityEngine.Mathf.Abs(PassCourt) * CTF.m_1percent) {
                        Sc.AimX *= -1;
                    }
                }
            }
            // Doubles handling for any control other than drop shot, lob or none. A shallow hitter
            // whose aim line passes within 140 of the player at index Sc.Opponent ^ 2 flips the
            // aim and recomputes AimAtOppDepth. Then an aim too close to a net-rushing opponent on
            // its side is capped.
            if (m_pCourt.m_DoubleTeam[(m_Num ^ 1) & 1] && m_StrikeControl != EStrikeControl.e_DropShot && (int)m_StrikeControl != (int)EStrikeControl.e_None && m_StrikeControl != EStrikeControl.e_DefenseLob && m_StrikeControl != EStrikeControl.e_AttackLob) {
                var OppPartner = m_pCourt.m_Player[Sc.Opponent ^ 2];
                var PartnerDepthRatio = (OppPartner.y - Sc.BallPos.y) / (-1829 * CTF.Pc(es_BodyRotationSpeed) * m_Side - Sc.BallPos.y);
                var AimAtPartnerDepth = (Sc.AimX - Sc.BallPos.x) * PartnerDepthRatio + Sc.BallPos.x;
                if (CMath.Abs(Sc.Pos.y) < 640 && CMath.Abs(AimAtPartnerDepth - OppPartner.x) < 140) {
                    Sc.AimX = -Sc.AimX;
                    AimAtOppDepth = (Sc.AimX - Sc.BallPos.x) * OppDepthRatio + Sc.BallPos.x;
                }
                if (CMath.Abs(OppDest.y) < 640 && CMath.OppSign(OppDest.x, Sc.Pos.x) && CMath.SameSign(OppDest.x, Sc.AimX) && CMath.Abs(AimAtOppDepth - OppDest.x) < es_MinPassWidth) {
                    // SafeAimX starts as the opponent's x scaled by the hitter's |x| / 550, capped
                    // at 1. If it is still within es_MinPassWidth of them, it moves toward the
                    // center by that width, not past zero. The aim is replaced only when it lies
                    // farther out on its side.
                    var SafeAimX = OppDest.x * CMath.Min(CTF.m_1, CMath.Abs(Sc.Pos.x) / 550);
                    if (CMath.Abs(SafeAimX - OppDest.x) < es_MinPassWidth) {
                        if (OppDest.x < 0) {
                            SafeAimX = CMath.Min(CTF.m_0, OppDest.x + es_MinPassWidth);
                        }
                        else {
                            SafeAimX = CMath.Max(CTF.m_0, OppDest.x - es_MinPassWidth);
                        }
                    }
                    if (Sc.AimX < 0 && Sc.AimX < SafeAimX || Sc.AimX > 0 && Sc.AimX > SafeAimX) {
                        Sc.AimX = SafeAimX;
                    }
                }
            }
        }

        // Four level-driven limits from m_LevelToOutThreshold: Threshold0 and Threshold1 bound
        // NetClearance, MiddleLinePassThreshold and Destination bound LateralMargin, and
        // DestThreshold bounds the out ratio used to pull the aim in.
        var Threshold0 = GetAiLevel(m_LevelToOutThreshold[0]);
        var Threshold1 = GetAiLevel(m_LevelToOutThreshold[1]);
        var DestThreshold = GetAiLevel(m_LevelToOutThreshold[2]);
        var MiddleLinePassThreshold = GetAiLevel(m_LevelToOutThreshold[3]);
        // Defender and Bulldog styles get a Malus that lowers DestThreshold and
        // MiddleLinePassThreshold. Below MinAccumulationProgession the precision ratio is rescaled
        // and Malus lerps from 4 percent toward ControlLengthLossMaxAntifreeze_Half; at or above
        // it, Malus is that value. If DestThreshold drops below -5 percent, half the Malus is
        // given back.
        if (this.Is(EPlayStyleFlag.e_Defender | EPlayStyleFlag.e_Bulldog)) {
            var PrecisionEfficiencyRatio = Sc.Precision / m_PrecisionScale;
            var MinAccumulationProgession = CTF.Pc(90 - 45 * m_Skill[(int)ESkill.e_Defense] * CTF.m_1percent);
            var SafeStrikeMalusMax = CTF.Pc(es_CV_MaxMalus);
            var ControlLengthLossMaxAntifreeze_Half = CTF.Pc(es_RacketLenghtAfterSweetSpot) - (CTF.Pc(es_CV_MaxMalus) - CMath.Clamp(DestThreshold, CTF.Pc(-10), CTF.Pc(es_CV_MaxMalus))) / 2;
            CTooFloat Malus;

            if (this.Is(EPlayStyle.e_ServeAndVolley)) {
                MinAccumulationProgession *= CTF.Pc(80);
            }

            if (PrecisionEfficiencyRatio < MinAccumulationProgession) {
                PrecisionEfficiencyRatio = CMath.Max(CTF.m_0, PrecisionEfficiencyRatio - SafeStrikeMalusMax) / (MinAccumulationProgession - SafeStrikeMalusMax);
                Malus = CMath.Lerp(CTF.Pc(4), ControlLengthLossMaxAntifreeze_Half, PrecisionEfficiencyRatio);
            }
            else {
                Malus = ControlLengthLossMaxAntifreeze_Half;
            }
            DestThreshold -= Malus;
            if (DestThreshold < -CTF.Pc(5)) {
                DestThreshold += Malus / 2;
            }
            // MiddleLinePassThreshold can fall only to Quart, which starts at 0 for
            // serve-and-volley and 7 percent otherwise and drops with the DefenderIn talent. A
            // threshold already at or below Quart is left alone.
            var Quart = this.Is(EPlayStyle.e_ServeAndVolley) ? CTF.Pc(0) : CTF.Pc(7);

            Quart -= m_Talent[(int)ETalent.e_DefenderIn] * CTF.m_1percent * CTF.Pc(5);
            if (MiddleLinePassThreshold > Quart) {
                MiddleLinePassThreshold = CMath.Max(Quart, MiddleLinePassThreshold - Malus / 2);
            }
        }
        // Destination is fixed before the volley scaling below, so only Threshold0, Threshold1 and
        // DestThreshold change for volleys and returns.
        var Destination = Threshold1 + CTF.Pc(5);
        // Volleys and returns of serve get tighter NetClearance limits: halved when
        // m_BallDifficultyScale is at most 1, otherwise multiplied by VolleyScale, with
        // DestThreshold lowered to match.
        if (Sc.NbRebound == 0 || m_pCourt.m_Ball.OnReturnOfServe()) {
            if (m_BallDifficultyScale <= 1) {
                Threshold0 /= 2;
                Threshold1 /= 2;
                DestThreshold -= CTF.Pc(es_AimRunGoodDist);
            }
            else {
                var VolleyScale = CTF.Pc(es_BodyRotationSpeed) / CMath.Max(CTF.m_1, m_BallDifficultyScale * m_BallDifficultyScaleForVolley);

                Threshold0 *= VolleyScale;
                Threshold1 *= VolleyScale;

                DestThreshold -= CTF.Pc(es_AimRunGoodDist) / VolleyScale;
            }
        }

        EStrikeControl PreviousStrikeControl;

        int TryMaster;
        var PreviousControl = EStrikeControl.e_None;
        var PreviousControlCopy = EStrikeControl.e_None;

        // Each pass simulates the current control on m_TrySc and judges it, then either accepts it
        // into Sc or steps Sc down to a safer control; the loop ends only through its break
        // statements.
        while (true) {
            // Sc is copied afresh each pass, so per-control tweaks and SetStrike results on the
            // trial reach Sc only when accepted.
            m_TrySc.CopyFrom(Sc);

            // SafeStrike trials remove the preparation share of precision, set preparation
            // precision to 1 and aim at the center; drop shot trials scale both precision terms by
            // 125 percent.
            if (m_StrikeControl == EStrikeControl.e_SafeStrike) {
                m_TrySc.Precision /= Sc.PrecisionFromPreparation * m_PrecisionScale;
                m_TrySc.PrecisionFromPreparation = 1;
                m_TrySc.AimX = 0;
            }
            else if (m_StrikeControl == EStrikeControl.e_DropShot) {
                var DropShotMalus = CTF.Pc(125);

                m_TrySc.PrecisionFromPreparation *= DropShotMalus;
                m_TrySc.Precision *= DropShotMalus;
            }
            PreviousStrikeControl = m_StrikeControl;

            // SetStrike must leave m_StrikeControl unchanged; the assert checks this and the next
            // line restores it anyway. TryMaster from the last pass is the method's return value.
            TryMaster = SetStrike(m_TrySc);
            CAssert.Check(m_StrikeControl == PreviousStrikeControl, string.Empty);
            m_StrikeControl = PreviousStrikeControl;

            // PreviousControlCopy holds the previous pass's control. If that was normal or topspin
            // and GetAbsordedSpeed for Sc is below SpeedIn + 3, the previous control is restored,
            // the current trial is copied into Sc and the loop ends.
            if (PreviousControlCopy == EStrikeControl.e_Normal || PreviousControlCopy == EStrikeControl.e_TopSpin) {
                var AbsorbedSpeed = GetAbsordedSpeed(Sc, Sc.Speed);
                if (AbsorbedSpeed < Sc.SpeedIn + 3) {
                    SetStrikeControl(Sc, PreviousControlCopy, 101);
                    Sc.CopyFrom(m_TrySc);
                    break;
                }
            }
            PreviousControlCopy = m_StrikeControl;

            // NetClearance is the fraction of the zone's far reach lying beyond depth 1189.
            // Example: TargetDepth 1000 and ZoneFarDepth 1300 give 1 - 189 / 300 = 0.37; a zone
            // ending exactly at 1189 gives 0.
            var DirCos = CMath.GetPreciseCos(m_TrySc.DirAngle);
            var AbsDirCos = CMath.Abs(DirCos);
            var OneMinusAbsCos = 1 - AbsDirCos;
            var TargetDepth = CMath.Abs(m_TrySc.TargetY);
            // LateralMargin starts at the zone's xr extent. It shrinks for forehands whose safer
            // step is a slice, by a capped amount growing with preparation time. It also shrinks
            // for Wz spin above 45 and for a negative slice preference on a normal strike.
            var LateralMargin = m_TrySc.PrecisionZone.xr;
            var ZoneFarDepth = TargetDepth + m_TrySc.PrecisionZone.yu * AbsDirCos + m_TrySc.PrecisionZone.xl * OneMinusAbsCos;
            var NetClearance = 1 - (1189 - TargetDepth) / (ZoneFarDepth - TargetDepth);

            if (m_StrikeToSaferStrike[(int)m_StrikeControl] == EStrikeControl.e_Slice) {
                if (Sc.BaseAnim == EAnimation.e_Forehand || Sc.BaseAnim == EAnimation.e_Forehand_2H) {
                    LateralMargin -= CMath.Min(CTF.Pc(es_RacketLenghtAfterSweetSpot), Sc.PreparationTime / 2 + CTF.Pc(5));
                }
            }
            LateralMargin -= CMath.Max(CTF.m_0, CTF.Pc(5) * ((Sc.Wz / 90) - CTF.m_Half) * 2);
            if (PerformSlice < 0 && m_StrikeControl == EStrikeControl.e_Normal) {
                LateralMargin += PerformSlice * CTF.Pc(40);
            }
            // The trial is accepted in three cases. The strike is uncontrollable, or the
            // safer-strike table has no next step. Or the ball is not hard (BallDiffCoeff below
            // zero, BadChoice under a quarter) and NetClearance and LateralMargin are both under
            // their limits, with the looser Threshold1 and Destination for controls whose next
            // step is SafeStrike.
            if (Controlable == false ||
                (m_TrySc.BallDiffCoeff < 0 && m_TrySc.BadChoice < CTF.m_Quarter &&
                (NetClearance < Threshold0 || (NetClearance < Threshold1 && m_StrikeToSaferStrike[(int)m_StrikeControl] == EStrikeControl.e_SafeStrike)) &&
                (LateralMargin < MiddleLinePassThreshold || (LateralMargin < Destination && m_StrikeToSaferStrike[(int)m_StrikeControl] == EStrikeControl.e_SafeStrike))) ||
                m_StrikeToSaferStrike[(int)m_StrikeControl] == EStrikeControl.e_None) {
                // Before accepting, non-early, non-safe trials pull the aim in if too much of the
                // zone lies outside. Threshold0 is reused as the zone's farthest lateral reach
                // around AimX, over four axis offsets and four diagonal corners scaled by
                // CTF.Pm(707).
                if (m_StrikeControl != EStrikeControl.e_SafeStrike && Early == false) {
                    var DirSin = CMath.GetPreciseSin(m_TrySc.DirAngle);
                    var ZoneX = m_TrySc.PrecisionZone.xl * DirCos;
                    var ZoneUp = DirSin * m_TrySc.PrecisionZone.yu;
                    var ZoneDown = DirSin * m_TrySc.PrecisionZone.yd;
                    Threshold0 = CMath.Abs(m_TrySc.AimX - ZoneX);
                    Threshold0 = CMath.Max(Threshold0, CMath.Abs(m_TrySc.AimX + ZoneX));
                    Threshold0 = CMath.Max(Threshold0, CMath.Abs(m_TrySc.AimX - ZoneUp));
                    Threshold0 = CMath.Max(Threshold0, CMath.Abs(m_TrySc.AimX - ZoneDown));
                    ZoneX *= CTF.Pm(707);
                    ZoneUp *= CTF.Pm(707);
                    ZoneDown *= CTF.Pm(707);
                    Threshold0 = CMath.Max(Threshold0, CMath.Abs(m_TrySc.AimX - ZoneX - ZoneUp));
                    Threshold0 = CMath.Max(Threshold0, CMath.Abs(m_TrySc.AimX - ZoneX - ZoneDown));
                    Threshold0 = CMath.Max(Threshold0, CMath.Abs(m_TrySc.AimX + ZoneX - ZoneUp));
                    Threshold0 = CMath.Max(Threshold0, CMath.Abs(m_TrySc.AimX + ZoneX - ZoneDown));
                    var AbsAimX = CMath.Abs(m_TrySc.AimX);
                    // OutRatio is the share of the zone's spread beyond SideLimit, which uses this
                    // player's own team doubles flag. Example: AimX 300, farthest reach 450 and
                    // SideLimit 400 give 50 / 150 = 0.33.
                    var SideLimit = CCourt.es_BallRadiusInRebound + (m_pCourt.m_DoubleTeam[m_Num & 1] ? CCourt.es_GroundLaneOutside : CCourt.es_GroundLaneInside);
                    var OutRatio = (Threshold0 - SideLimit) / (Threshold0 - AbsAimX);
                    var TacticRate = GetSkillRate(ESkill.e_Tactic, true);
                    // Positive aggressivity moves DestThreshold toward 45 percent for
                    // accelerations when no lob is possible. Long preparation relative to tactic
                    // skill then shrinks a positive DestThreshold by up to 80 percent.
                    if (Aggressivity > 0) {
                        if (m_StrikeControl == EStrikeControl.e_Acceleration || m_StrikeControl == EStrikeControl.e_ShortAcceleration) {
                            if (CanLob == false) {
                                DestThreshold = CMath.Lerp(DestThreshold, CTF.Pc(45), Aggressivity * CTF.m_1percent);
                            }
                        }
                    }
                    if (DestThreshold > 0 && Sc.PreparationTime > CMath.Lerp(CTF.Pc(65), CTF.Pc(35), TacticRate)) {
                        DestThreshold *= (1 - CMath.Clamp((TacticRate + 1) * CMath.Min((CTooFloat)300, m_TrySc.PrecisionZone.xl - es_BodyRotationSpeed) / 300, CTF.m_0, CTF.Pc(80)));
                    }
                    // The aim moves toward zero by the spread times the excess, never crossing it,
                    // blended by consistency plus weighted precision. With DestThreshold 0.1 and
                    // the example above, the cut is 150 * 0.23, about 35, so full blending gives
                    // 265. GetPrecisionZone then refreshes the trial's zone.
                    if (OutRatio > DestThreshold) {
                        AbsAimX = (Threshold0 - AbsAimX) * (OutRatio - DestThreshold);
                        CTooFloat ReducedAimX;
                        if (m_TrySc.AimX >= 0) {
                            ReducedAimX = CMath.Max(CTF.m_0, m_TrySc.AimX - AbsAimX);
                        }
                        else {
                            ReducedAimX = CMath.Min(CTF.m_0, m_TrySc.AimX + AbsAimX);
                        }
                        m_TrySc.AimX = CMath.Lerp(m_TrySc.AimX, ReducedAimX, CMath.Min(CTF.m_1, Sc.Consistency + Sc.Precision * CTF.Pc(es_BodyRotationSpeed)));
                        OutRatio = (Threshold0 - SideLimit) / (Threshold0 - CMath.Abs(m_TrySc.AimX));
                        GetPrecisionZone(m_TrySc);
                    }
                }
                // The accepted trial, including any aim correction, becomes Sc.
                Sc.CopyFrom(m_TrySc);
                break;
            }

            // A clearly failing trial disarms the absorbed-speed fallback for the next pass.
            if (NetClearance * CTF.Pc(80) > Threshold0 || LateralMargin < MiddleLinePassThreshold) {
                PreviousControlCopy = EStrikeControl.e_None;
            }
            // Relies on enum order: controls up to AttackLob are recorded in
            // Sc.FaultToStrongerStrike before being downgraded.
            if (m_StrikeControl <= EStrikeControl.e_AttackLob) {
                Sc.FaultToStrongerStrike = m_StrikeControl;
            }

            Sc.Wx = Sc.Wz = (CTooFloat)0;
            // The next control comes from m_PassingToSaferStrike when a passing opening exists,
            // otherwise from m_StrikeToSaferStrike. A random defensive lob replacing a failed deep
            // normal strike is stored in PreviousControl, so the next failed pass reuses it once
            // instead of the table.
            var SaferControl = CanMakeParallel ? m_PassingToSaferStrike[(int)m_StrikeControl] : m_StrikeToSaferStrike[(int)m_StrikeControl];
            if (PreviousControl != EStrikeControl.e_None) {
                SaferControl = PreviousControl;
                PreviousControl = EStrikeControl.e_None;
            }
            else if (CanMakeParallel && CMath.Abs(Sc.Pos.y) > 740 && m_StrikeControl == EStrikeControl.e_Normal && CGameTe.RandomF() < CMath.Lerp(CTF.Pc(5), CTF.Pc(40 + LobPattern * es_SafeStrikeHeight), CMath.Max(CTF.m_0, (640 - CMath.Abs(OppDest.y)) / 490))) {
                SaferControl = EStrikeControl.e_DefenseLob;
                PreviousControl = SaferControl;
            }
            // A normal fallback may become topspin when AiDoTopspin agrees, unless topspin is the
            // control that just failed.
            if (SaferControl == EStrikeControl.e_Normal && m_StrikeControl != EStrikeControl.e_TopSpin && AiDoTopspin(Sc)) {
                SaferControl = EStrikeControl.e_TopSpin;
            }
            SetStrikeControl(Sc, SaferControl, 100);
            // A deferred weak-wing flip is retried after each downgrade until CanAimWeakWing
            // allows it.
            if (TryWeakWing && CanAimWeakWing()) {
                Sc.AimX *= -1;
                TryWeakWing = false;
            }
        }

        // A chosen acceleration switches to the two-handed animation, offset by e_Forehand_2H,
        // when the index is below that offset and the variant is loaded. Non-early calls also
        // record it in m_LastStrike and restart the sprite state, and the leg state only when the
        // legs were playing the same animation.
        if (m_StrikeControl == EStrikeControl.e_Acceleration && (int)Sc.Anim < (int)EAnimation.e_Forehand_2H && m_Anim[(int)Sc.Anim + (int)EAnimation.e_Forehand_2H].Loaded()) {
            Sc.Anim += (int)EAnimation.e_Forehand_2H;
            m_FutureAnim = Sc.Anim;
            if (Early == false) {
                m_LastStrike = m_FutureAnim;
                if (m_LegState.m_Anim == m_SpriteState.m_Anim) {
                    m_LegState.m_Anim = Sc.Anim;
                    m_LegState.SetAnim3d(Sc.Anim, false, -m_Anim[(int)Sc.Anim].m_InfoSup[0], EAnimation.e_Forehand);
                }
                m_SpriteState.SetAnim3d(Sc.Anim, false, -m_Anim[(int)Sc.Anim].m_InfoSup[0], EAnimation.e_Forehand);
            }
        }
        return TryMaster;
    }
}
