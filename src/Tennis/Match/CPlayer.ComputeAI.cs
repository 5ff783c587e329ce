/*
 * Drives a computer-controlled CPlayer each frame and supplies the timing and strike-choice
 * helpers it relies on. ComputeAI steers toward m_Good through AimRun or a doubles repositioning,
 * and hands the chosen EMoveMode to MoveHuman. It then either reacts to a ball going the other
 * way, or, after a think delay, asks ComputeGoodPos for a new target and derives m_RecheckSecond;
 * finally it may guess that the incoming ball lands out. The m_KnowGoodPos flags carry state
 * between frames: e_KGP_Yes marks a settled target, and e_KGP_GuessedFault keeps the out-guess
 * from running again while it stays set. TimeLeftToGoThere walks the seven m_Acceleration segments
 * to estimate spare time, GetSafeHeight1stStep finds the first hittable predicted ball step, and
 * EarlySelectStrikeSub picks a strike animation while writing m_StrikeControl and m_Vjx.
 */
using UnityEngine;

internal partial class CPlayer : CSkinEntity {
	internal void ComputeAI() {
		EMoveMode mode = EMoveMode.e_Normal;

		CBall cBall = m_pCourt.m_Ball;
		// Stick input is cleared first; the branches below may zero it again after AimRun returns
		// false, so the run is cancelled for this frame.
		m_Jx = m_Jy = (CTooFloat)0;

		// Preparation time only accrues while a target is known, and only the natural run phase
		// switches MoveHuman into aim mode.
		if ((m_KnowGoodPos & EKnowGoodPos.e_KGP_Jumped) == 0) {
			if (AimRun(new SPointTF(m_Good.x, m_Good.y, (CTooFloat)0), false)) {
				if ((m_KnowGoodPos & EKnowGoodPos.e_KGP_Yes) != 0) {
					m_PreparationTime += CGameTe.m_SecondByFrame * m_PreparationScale;
				}
				if (m_RunPhase == ERunPhase.e_RP_Natural) {
					mode = EMoveMode.e_Aim;
				}
			} else if ((Mathf.Abs((int)y) > 1114) && m_RunPhase != ERunPhase.e_RP_DecelerateHard && !m_pCourt.m_DoubleTeam[m_Num + 1 & 1]) {
				// Either close enough to the centre in x, or faster than half of m_MaxSpeed while
				// CMath.OppSign holds for x and the x inertia.
				if (CMath.Abs(x) < CCourt.es_GroundLaneInside * CTF.Pc(es_HandBounceThrow_FrameAdvancePercent)
					|| m_Inertia.Norme() > m_MaxSpeed >> 1 && CMath.OppSign(x, m_Inertia.x)) {

					// When the ball's go-side sign is opposite to m_Side, the player stops and
					// eases off if the opponent will strike sooner than the threshold f_, which is
					// built from the court's m_HiDeceleration and m_CounterBalance.
					if (m_Side * cBall.m_GoSide < 0) {
						CPlayer cPlayer = m_pCourt.m_Player[m_Num + 1 & 1];
						CTooFloat f_ = CTF.Pc(es_RacketLenghtAfterSweetSpot);
						f_ += (CTF.Pc(65) - m_pCourt.m_HiDeceleration)
							* CTF.Pc(es_RacketExtraReachWhenRunningToTheSide)
							+ (CTF.Pc(es_BodyRotationSpeed) - m_pCourt.m_CounterBalance)
							* CTF.Pc(es_BodyRotationSpeed);
						// m_NbFrameToStrike is converted from frames to seconds through
						// m_SecondByFrame before it is compared with f_.
						if (cPlayer.m_NbFrameToStrike != es_FTS_Unknown
							&& cPlayer.m_NbFrameToStrike * CGameTe.m_SecondByFrame < f_) {

							m_Jx = m_Jy = (CTooFloat)0;
							m_RunPhase = ERunPhase.e_RP_DecelerateCool;
						}
					} else if ((m_KnowGoodPos & EKnowGoodPos.e_KGP_Yes) == 0) {
						m_Jx = m_Jy = (CTooFloat)0;
					}
				}
			}
		} else {
			// In doubles, a slow player who is not past a strike repositions relative to the
			// partner at index m_Num ^ 2, which pairs 0 with 2 and 1 with 3.
			if (m_pCourt.m_DoubleTeam[m_Num & 1] && m_Inertia.Norme() <= CTF.Pc(90)
				&& m_Striking != EStrikePhase.e_After) {

				if (cBall.y * m_Side > y * m_Side + es_RacketSize || m_Side * cBall.m_GoSide < 0) {
					CPlayer cPlayer = m_pCourt.m_Player[m_Num ^ 2];
					SPointTF ip;
					GetInertiaPos(out ip);
					// The target x takes a lateral slot chosen by the sign of the partner's own
					// target x; it is halved when the player's inertia position and the partner
					// share an x sign or either is zero.
					m_Good.x = cPlayer.m_Good.x < 0 ? es_DoubleGoodX : -256;
					if (ip.x * cPlayer.x >= 0) {
						m_Good.x >>= 1;
					}
					m_KnowGoodPos &= ~EKnowGoodPos.e_KGP_NoWatchBall;
					if ((m_Side * cBall.m_GoSide) < 0) {
						m_KnowGoodPos |= EKnowGoodPos.e_KGP_Yes;
					} else {
						// When the inertia position is across from the partner, the player holds
						// the current spot. Clearing e_KGP_Yes lets ComputeGoodPos run again
						// later.
						if (ip.x * cPlayer.x < 0) {
							m_Good.x = x;
							m_Good.y = y;
						}
						m_KnowGoodPos &= ~EKnowGoodPos.e_KGP_Yes;
					}
				}
			}
		}

		// Runs after the targeting above, so MoveHuman sees this frame's m_Good and stick values.
		MoveHuman(mode, mode == EMoveMode.e_Aim);

		if (cBall.m_GoSide * m_Side < 0) {
			if ((m_KnowGoodPos & EKnowGoodPos.e_KGP_Yes) == 0) {
				// With no target known, AiAfterStrike only runs once the ball's first rebound step
				// has been predicted.
				if (cBall.m_ReboundStep[0] != -1) {
					AiAfterStrike();
				}
			} else if (m_LastStrikeControl == EStrikeControl.e_DropShot && cBall.m_Fault == EFault.e_None) {
				CTooFloat f_ = (CTooFloat)989;
				// After a fault-free drop shot, once the ball has bounced and is falling, the
				// player keeps the target y at 989 on its own side unless an opponent strikes
				// within cBall.z / 4 frames.
				if (CMath.Abs(m_Good.y) > f_ && cBall.m_NbRebound > 0 && cBall.m_Speed.z < 0) {
					int n = m_Num ^ 1;
					// n starts at m_Num ^ 1 and steps by 2 below 4: m_Num 0 checks 1 and 3, m_Num
					// 1 checks 0 and 2, m_Num 2 checks only 3, and m_Num 3 checks only 2.
					for (; n < 4; n += 2) {
						CPlayer cPlayer = m_pCourt.m_Player[n];
						if (cPlayer.m_NbFrameToStrike != es_FTS_Unknown && cPlayer.m_NbFrameToStrike < cBall.z / 4) {
							break;
						}
					}
					if (n >= 4) {
						m_Good.y = f_ * m_Side;
					}
				}
			}
		} else if ((m_KnowGoodPos & EKnowGoodPos.e_KGP_Yes) == 0) {
			m_NbSecondBeforeThink -= CGameTe.m_SecondByFrame;
			// On the last partial frame, the think delay may end early at random. For example,
			// with a 0.02 s frame and 0.005 s left, the ratio is 0.25, so a RandomF spread over 0
			// to 1 fires about 75% of the time.
			if (m_NbSecondBeforeThink > 0 && m_NbSecondBeforeThink < CGameTe.m_SecondByFrame
				&& CGameTe.RandomF() > m_NbSecondBeforeThink / CGameTe.m_SecondByFrame) {
				m_NbSecondBeforeThink = (CTooFloat)0;
			}
			if (m_NbSecondBeforeThink <= 0) {
				if (CMath.Abs(y) > 640) {
					SetAiThinkDelay(EAiThinkDelay.e_AITD_Rally);
				} else {
					SetAiThinkDelay(EAiThinkDelay.e_AITD_Volley);
				}

				// The previous target is kept in m_From before ComputeGoodPos overwrites m_Good.
				m_From = m_Good;

				if (ComputeGoodPos()) {
					if ((m_KnowGoodPos & EKnowGoodPos.e_KGP_Yes) == 0) {
						m_PreparationTime = (CTooFloat)0;
						m_KnowGoodPos |= EKnowGoodPos.e_KGP_Yes;

						// The threshold depends on the energy-spending coaching value. If time to
						// spare is below it and both y and the target y lie beyond 939, the player
						// stops chasing and settles where its momentum carries it.
						CTooFloat f_ = CMath.Lerp(
							CTF.Pc(-15),
							CTF.m_0,
							2 * (1 - GetCoaching(ECoachingValue.e_EnergySpending) * CTF.m_1percent));

						if (m_TimeLeftAfterReachBall < f_
							&& CMath.Abs(y) > 939 && CMath.Abs(m_Good.y) > 939) {

							AtGoodPos(false);
							GetInertiaPos(out m_Good, true);
							if (CGameTe.RandomF() < CTF.Pc(es_HandBounceThrow_FrameAdvancePercent)) {
								// Random nudge toward the rebound x: |dx| minus 100 is clamped to
								// 0..125, then scaled by RandomF. With dx = 300 the clamp gives
								// 125, and a draw of 0.5 adds 62.5. With dx = 150 at most 50 is
								// possible, and a draw of 0.6 gives 30, which is below 40 and
								// skipped.
								CTooFloat f = m_pCourt.m_Ball.m_ReboundPos.x - m_Good.x;
								f = CMath.Sign(f) * CMath.Clamp(CMath.Abs(f) - 100, CTF.m_0,
									(CTooFloat)125) * CGameTe.RandomF();
								if (CMath.Abs(f) >= 40) {
									m_Good.x += f;
								}
							}
						}

						// For a target below overhead height, the recheck delay starts from the
						// inverse of a term that grows with the average of four skills, then
						// shrinks with strong x spin. The spin factor goes from m_1 at |spin| 35
						// toward Pc(70) at |spin| 90.
						if (m_Good.z < m_OverHeadHeight) {
							CTooFloat f = (m_Skill[27] + m_Skill[31] + m_Skill[32] + m_Skill[22]) / 4 * CTF.m_1percent * CTF.Pc(100);
							m_RecheckSecond = 1 / (CTF.Pc(225) + f);

							m_RecheckSecond *= CMath.Lerp(
								CTF.m_1,
								CTF.Pc(70),
								CMath.Max(CTF.m_0, CMath.Abs(cBall.m_Spin0.x) - 35) / 55);

							// The positions are capped at 1189 and the sum is divided by 2 × 1189,
							// so the factor is 1 when both the ball origin and the player are at
							// or beyond 1189, and 0.5 when one of them sits at 0.
							m_RecheckSecond *= (CMath.Min(CTF.Fi(1189), CMath.Abs(cBall.m_Origin.y))
								+ CMath.Min(CTF.Fi(1189), CMath.Abs(y))) / 2378;

							// Time the ball has already flown is subtracted, and the result is
							// capped by a Pc(80) share of this player's known time to strike.
							m_RecheckSecond -= cBall.m_Time;
							if (m_NbFrameToStrike != es_FTS_Unknown) {
								CTooFloat f2 = m_NbFrameToStrike * CGameTe.m_SecondByFrame * CTF.Pc(80);
								m_RecheckSecond = CMath.Min(m_RecheckSecond, f2);
							}
						}

						m_RunPhase = ERunPhase.e_RP_Accelerate;
						m_pCourt.m_HandleDouble = true;
					}
				}
			}
		}

		// The out-guess runs only before the first bounce, with a predicted rebound, the match not
		// stopped, the ball going to this side, and service past e_SP_MovingSideLines.
		if ((m_KnowGoodPos & EKnowGoodPos.e_KGP_GuessedFault) == 0
			&& cBall.m_NbRebound == 0 && cBall.m_ReboundStep[0] != -1 && m_pCourt.m_Match != (int)EMatch.e_Stopped
			&& cBall.m_GoSide * m_Side > 0 && m_pCourt.m_ServicePhase >= EServicePhase.e_SP_MovingSideLines) {

			// The flag is set before the random draw, so a failed guess does not get retried on
			// later frames.
			m_KnowGoodPos |= EKnowGoodPos.e_KGP_GuessedFault;
			CTooFloat fi;
			if (m_pCourt.m_DoubleTeam[m_Num & 1]) {
				fi = CCourt.es_GroundLaneOutside;
			} else {
				fi = CCourt.es_GroundLaneInside;
			}

			// f and f3 measure how far the rebound lies past the side line and past 1189 in y,
			// allowing for the ball radius; positive means beyond the line.
			CTooFloat f = CMath.Abs(m_pCourt.m_Ball.m_ReboundPos.x) - fi - CCourt.es_BallRadiusInRebound;
			CTooFloat f3 = CMath.Abs(m_pCourt.m_Ball.m_ReboundPos.y) - 1189 - CCourt.es_BallRadiusInRebound;
			CTooFloat f4;
			// The style-based margin depends on whether the player already stands behind the
			// predicted rebound in its own y direction.
			if (y * m_Side > cBall.m_ReboundPos.y * m_Side) {
				f4 = m_StyleToFaultGuessAfterRebound[(int)m_InfoBnk.Style] * CTF.Pc(es_BodyRotationSpeed) - 2;
			} else {
				f4 = m_StyleToFaultGuessBeforeRebound[(int)m_InfoBnk.Style] * CTF.Pc(es_HandBounceThrow_FrameAdvancePercent);
			}

			// The margin is added on the side of f's sign, moving the distance away from zero in
			// that same direction.
			if (f > 0) {
				f += f4;
			} else {
				f -= f4;
			}
			if (f3 > 0) {
				f3 += f4;
			} else {
				f3 -= f4;
			}

			// Either axis can trigger the guess once its adjusted distance exceeds -12, with a
			// chance that grows with the distance; x is weighted by Pc(4) and y by Pc(2).
			if (f > -12 && CGameTe.RandomF() < CTF.Pc(es_BodyRotationSpeed) + f * CTF.Pc(4)
				|| f3 > -12 && CGameTe.RandomF() < CTF.Pc(es_BodyRotationSpeed) + f3 * CTF.Pc(2)) {

				m_pCourt.m_Ball.m_Fault = EFault.e_GuessedOut;
				m_GuessedOut = true;

				// The player abandons the ball when the target is short in y or the ball lands
				// clearly out. An ongoing strike is cancelled into the reverence animation.
				if (CMath.Abs(m_Good.y) < 600 || f > es_HandBounceThrow_FrameAdvancePercent
					|| f3 > 125) {

					AtGoodPos(true);
					if (CGameTe.RandomF() < CTF.Pc(es_HandBounceThrow_FrameAdvancePercent)) {
						CTooFloat f_ = m_pCourt.m_Ball.m_ReboundPos.x - m_Good.x;
						f_ = CMath.Sign(f_) * CMath.Clamp(CMath.Abs(f_) - 100, CTF.m_0,
							(CTooFloat)125) * CGameTe.RandomF();
						if (CMath.Abs(f_) >= 40) {
							m_Good.x += f_;
						}
					}

					if (m_Striking != EStrikePhase.e_None) {
						m_SpriteState.SetAnim3d(EAnimation.e_NpcAnim_Reverence, true, new CTooFloat(), EAnimation.e_Forehand);
						m_Striking = EStrikePhase.e_None;
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns Time minus the estimated travel time to Target, so a positive result is spare time.
	/// EndSpeed receives the expected arrival speed. In e_TLM_GetReachedPosInTime mode, Target is
	/// pulled back to where the player gets by Time.
	/// </summary>
	internal CTooFloat TimeLeftToGoThere(ref SPointTF Target, CTooFloat Time, ref SPointTF InertiaPos,
		out CTooFloat EndSpeed, ETimeLeftMode Mode = ETimeLeftMode.e_TLM_Normal) {
		int n;

		// Dir is the flat direction to Target and Dist is the value Normalize returns.
		// InertiaAlong projects the momentum drift onto Dir.
		SPointTF InertiaDelta = InertiaPos - m_Pos;
		SPointTF Dir = Target - m_Pos;
		Dir.z = (CTooFloat)0;
		EndSpeed = (CTooFloat)0;
		CTooFloat Dist = Dir.Normalize();
		CTooFloat InertiaAlong = InertiaDelta * Dir;
		CTooFloat TimeNeeded = (CTooFloat)0;
		CTooFloat TimeScale = (CTooFloat)1;
		SPointTF InertiaAlongDir = Dir * InertiaAlong;

		CTooFloat AccCoeff, Acceleration;
		GetAcceleration(out AccCoeff, out Acceleration);

		CTooFloat LowSpeed = GetLowSpeed(AccCoeff);
		if (m_Info.Fatiguable) {
			// Fatigue above the initial tiredness stretches every time term through TimeScale.
			TimeScale += CTF.Pc(es_AimRunGoodDist) * (m_Tiredness - m_InitialTiredness);
		}

		// When the drift does not help, the drift is stopped first with t = sqrt(2d / (100 ×
		// acc)). For example, d = 50 with acc 1 gives 1 (times TimeScale), and the run is then
		// measured from the inertia position.
		if (InertiaAlong <= 0) {
			Dir = Target - InertiaPos;
			Dir.z = (CTooFloat)0;
			CTooFloat InertiaDist = InertiaAlongDir.Norme();
			TimeNeeded = CMath.Sqrt(2 * InertiaDist / (100 * m_DecelerationHard.Acc)) * TimeScale;
			Dist = Dir.Normalize();
		} else {
			CTooFloat SpeedToReach = (Dir * (m_Inertia * Dir)).Norme();
			SPointTF InertiaAcross = InertiaDelta - InertiaAlongDir;
			Dir = Target - (m_Pos + InertiaAcross);
			Dir.z = (CTooFloat)0;
			Dist = Dir.Normalize();

			CTooFloat AccelTime = (CTooFloat)0;
			n = 0;
			for (; n < 7; ++n) {
				SRun Run = m_Acceleration[n];
				if (Run.SpeedGain > SpeedToReach) {
					break;
				}
				SpeedToReach -= Run.SpeedGain;
				AccelTime += Run.Time;
				Dist += Run.Dist;
			}
			if (n < 7) {
				SRun Run = m_Acceleration[n];
				// Solves AccStart·t + AccGain·t²/2 = remaining speed gain for t, the positive root
				// of the quadratic.
				CTooFloat Delta = CMath.Squared(Run.AccStart)
					+ 2 * Run.AccGain * SpeedToReach;
				CAssert.Check(Delta > 0 || n == 6);
				CTooFloat RunTime = (-Run.AccStart + CMath.Sqrt(CMath.Max((CTooFloat)0, Delta)))
					/ Run.AccGain;
				CAssert.Check(RunTime >= 0 && RunTime <= Run.Time || n == 6);
				AccelTime += RunTime;
				Dist += Run.GetDist(RunTime);
			}
			TimeNeeded -= AccelTime * TimeScale;
		}

		CTooFloat HiAcc, HiDecel;
		GetHiAcceleration(Acceleration, out HiAcc, out HiDecel);

		SPointTF SpeedAlongDir = Dir * (m_Inertia * Dir);
		CTooFloat TurnSpeedLimit = LowSpeed * 2;
		CTooFloat SpeedAlong = SpeedAlongDir.Norme();
		CTooFloat TurnSpeedLoss = (CTooFloat)0;
		CTooFloat TurnTime = (CTooFloat)0;
		// Slow movers pay a turning cost. TurnAmount is 1 minus the dot of facing and Dir: 0 when
		// facing the target, 1 sideways, 2 behind. At 1, speed loss is TurnWeight × LowSpeed and
		// TurnTime is 0; at 0, TurnTime is negative and saves time.
		if (SpeedAlong < TurnSpeedLimit) {
			int d = 1024 * (1 + m_Side.m_Side) + (int)m_Rotation;
			CTooFloat FaceX = -CTF.Sin(d);
			CTooFloat FaceY = CTF.Cos(d);
			CTooFloat TurnAmount = 1 - (FaceX * Dir.x + FaceY * Dir.y);
			CTooFloat TurnWeight = CMath.Min(1 - SpeedAlong / TurnSpeedLimit, Dist / es_MinPassWidth);
			CTooFloat TurnCube = CMath.Squared(TurnAmount) * TurnAmount;
			TurnSpeedLoss = TurnCube * TurnWeight * LowSpeed;
			TurnCube *= TurnAmount;
			TurnCube = (TurnCube - 1) / es_CV_MaxMalus;
			TurnTime = CTF.Pc(es_CV_MaxMalus) * TurnCube * TurnWeight;
			TimeNeeded += TurnTime;
		}

		// Find the earliest time left at which the player with a
		// limited max speed can reach the destination.

		bool Reached = false;
		n = 0;
		// Each segment is consumed whole until the remaining distance fits inside one, where
		// SolveCubic gives the partial time.
		for (; n < 7; ++n) {
			SRun Run = m_Acceleration[n];
			CTooFloat StepTime;
			CTooFloat DistAtStepStart = Dist;
			if (Dist <= Run.Dist) {
				StepTime = Run.SolveCubic(-Dist);
				Reached = true;
				EndSpeed = Run.GetSpeed(StepTime);
				Dist = (CTooFloat)0;
			} else {
				StepTime = Run.Time;
				Dist -= Run.Dist;
				EndSpeed = Run.Speed0 + Run.SpeedGain;
			}

			if (Mode == ETimeLeftMode.e_TLM_DecelerateCool) {
				// Braking is modelled at deceleration 7, so distance is 100·v²/(2·7) and time is
				// (v - 1)/7.
				CTooFloat BrakeDist = 100 * CMath.Squared(EndSpeed) / 14;
				CTooFloat SpareTime = Time - (TimeNeeded + StepTime * TimeScale);

				if (BrakeDist >= Dist - 5 && SpareTime > 0) {
					CTooFloat DistAfterStep = Dist, StepTimeFull = StepTime;
					// If the brake distance overshoots the remaining distance by more than 5, six
					// bisection steps locate where in the segment braking should start, within ±5.
					if (BrakeDist >= Dist + 5) {
						// Let's be more precise.
						CTooFloat TimeMin = (CTooFloat)0, TimeMax = StepTime;
						const int iterMax = 6;
						int Iter = 0;
						for (; Iter < iterMax; ++Iter) {
							StepTime = (TimeMin + TimeMax) / 2;
							Dist = DistAtStepStart - Run.GetDist(StepTime);
							EndSpeed = Run.GetSpeed(StepTime);

							CTooFloat BrakeError = 100 * CMath.Squared(EndSpeed) / 14 - Dist;
							if (BrakeError > 5) {
								TimeMax = StepTime;
							} else if (BrakeError < -5) {
								TimeMin = StepTime;
							} else {
								break;
							}
						}

						CAssert.Check(Iter < iterMax);
					}

					Reached = true;
					CTooFloat BrakeTime = (EndSpeed - 1) / 7;
					CTooFloat SpareTimeAfterBrake = Time - (TimeNeeded + (StepTime + BrakeTime) * TimeScale);
					// Without time left to brake, the stop is pushed later. The next segment is
					// tried directly when Time reaches into it; otherwise bisection matches
					// distance covered under constant braking against what remains.
					if (SpareTimeAfterBrake < 0) {
						// Find extra time to decelerate by subtracting the
						// distance.
						CTooFloat TimeMin = StepTime;
						CTooFloat TimeMax = Time - TimeNeeded;
						CTooFloat offset = (CTooFloat)0;
						SRun NextRun = null;
						if (n < 6) {
							NextRun = m_Acceleration[n + 1];
						}

						bool Search = true;
						if (TimeMax > Run.Time && NextRun != null) {
							CTooFloat NextRunTime = NextRun.SolveCubic(-DistAfterStep);
							if (NextRunTime + Run.Time >= TimeMax) {
								StepTime = NextRunTime + Run.Time;
								EndSpeed = NextRun.GetSpeed(NextRunTime);
								Dist = (CTooFloat)0;
								Search = false;
							}
						}

						if (Search) {
							int Iter;
							for (Iter = 0; Iter < 6; ++Iter) {
								StepTime = (TimeMin + TimeMax) / 2;
								if (StepTime > Run.Time && NextRun != null) {
									CTooFloat NextRunTime = StepTime - Run.Time;
									Dist = DistAtStepStart - (Run.Dist + NextRun.GetDist(NextRunTime));
									EndSpeed = NextRun.GetSpeed(NextRunTime);
								} else {
									Dist = DistAtStepStart - Run.GetDist(StepTime);
									EndSpeed = Run.GetSpeed(StepTime);
								}
								CTooFloat BrakeTimeLeft = CMath.Max((CTooFloat)0, Time - (TimeNeeded + StepTime * TimeScale));
								offset = Dist - (100 * (EndSpeed * BrakeTimeLeft
									- 7 * CMath.Squared(BrakeTimeLeft) / 2));

								EndSpeed = EndSpeed - 7 * BrakeTimeLeft;

								if (offset < -5) {
									TimeMax = StepTime;
								} else if (offset > 5) {
									TimeMin = StepTime;
								} else {
									break;
								}
							}

							// If bisection did not converge and the player is still short by more
							// than es_AimRunGoodDist, the gap is covered at EndSpeed.
							if (Iter == 6 && DistAfterStep > 0 && offset > es_AimRunGoodDist && EndSpeed > 0) {
								StepTime += offset / EndSpeed;
							}
							CAssert.Check(Iter < 6 || offset < es_AimRunGoodDist || DistAfterStep > 0);
						}
					} else {
						CTooFloat delta = TimeNeeded - TurnTime;
						// We don't have extra time to use, substract more speed
						// to loose energy.
						delta += StepTime * TimeScale;
						// With spare time, speed is shed only when the overshoot is meaningful
						// (delta × EndSpeed below -10). Four bisection steps find where hard
						// braking at HiDecel stops es_AimRunGoodDist past the target.
						if (delta < 0 && delta * EndSpeed < -10) {
							CTooFloat TimeMin = StepTime;
							CTooFloat TimeMax = StepTimeFull;
							int Iter;
							for (Iter = 0; Iter < 4; ++Iter) {
								StepTime = (TimeMin + TimeMax) / 2;
								Dist = DistAtStepStart + es_AimRunGoodDist - Run.GetDist(StepTime);
								EndSpeed = Run.GetSpeed(StepTime);
								CTooFloat BrakeError = 100 * CMath.Squared(CMath.Max((CTooFloat)0, EndSpeed - 1))
									/ (2 * HiDecel) - Dist;
								if (BrakeError > 5) {
									TimeMax = StepTime;
								} else if (BrakeError < -5) {
									TimeMin = StepTime;
								} else {
									break;
								}
							}

							CAssert.Check(Iter < 4);

							CTooFloat delta2 = TimeNeeded - TurnTime + StepTime * TimeScale;

							// Ok, time to break.
							CTooFloat HardBrakeTime = (EndSpeed - 1) / HiDecel;
							if (delta2 < 0) {
								EndSpeed = Run.GetSpeed(StepTime + delta2);

								// What should we do? Break slowly or quickly?
								if (EndSpeed > 1 && TimeNeeded < CTF.Pc(-4)) {
									// Quickly! But we delay this: another
									// shot might be done before
									StepTime += HardBrakeTime;
									StepTime += (HardBrakeTime - TimeNeeded) * CTF.Pc(es_BodyRotationSpeed);
								} else {
									// Slowly! but that slows us down
									StepTime += -2 * TimeNeeded;
								}
							} else {
								EndSpeed = (CTooFloat)0;
								// With no deficit, braking time is scaled by delta / (delta2 -
								// delta), which interpolates between the two estimates.
								StepTime -= HardBrakeTime * delta / (delta2 - delta);
							}

							if (EndSpeed < LowSpeed) {
								// A low arrival speed earns a bonus that peaks at LowSpeed / 2 and
								// falls to 0 at speed 0 or LowSpeed.
								StepTime -= CMath.Min(Time / 2, CTF.Pc(es_AimRunGoodDist)) * (1 - CMath.Abs(EndSpeed - LowSpeed / 2) / (LowSpeed / 2));
							}
						} else {
							EndSpeed = (CTooFloat)0;
						}
					}
				} else {
					EndSpeed = (CTooFloat)0;
				}
			}

			TimeNeeded += StepTime * TimeScale;
			// This triggers once only: the mode changes so that Target is pulled back by the
			// distance not yet covered in this segment.
			if (Mode == ETimeLeftMode.e_TLM_GetReachedPosInTime && TimeNeeded > Time) {
				CTooFloat TimeAtLimit = StepTime - (TimeNeeded - Time);
				CTooFloat DistBack = Run.GetDist(StepTime) - Run.GetDist(TimeAtLimit);
				Target = Target - Dir * DistBack;
				Mode = ETimeLeftMode.e_TLM_GotReachedPos;
			}

			if (Reached)
				break;
		}

		// Past the table the player runs at GetMaxSpeed, covering 100 × speed per second.
		if (n == 7) {
			EndSpeed = GetMaxSpeed();

			if (Mode == ETimeLeftMode.e_TLM_DecelerateCool) {
				CTooFloat BrakeDist = 100 * CMath.Squared(EndSpeed) / 14;
				Dist = Dist - BrakeDist;
				CTooFloat MaxSpeedTime = Dist / (EndSpeed * 100);

				// Add extra time to decelerate when needed, or else make the sub
				// in the accel func
				CTooFloat BrakeTime = (EndSpeed - 1) / 7;
				CTooFloat SpareTime = Time - (TimeNeeded + MaxSpeedTime + BrakeTime * TimeScale);
				// When braking does not fit, the shortfall is added to the time and the speed left
				// at arrival is 7 × shortfall.
				if (SpareTime < 0) {
					TimeNeeded -= SpareTime;
					EndSpeed = -7 * SpareTime;
				} else {
					if (EndSpeed > 1) {
						TimeNeeded -= TimeScale * (CTF.Pc(es_AimRunGoodDist) / 1);
					}

					EndSpeed = (CTooFloat)0;
				}
				TimeNeeded += MaxSpeedTime;
			} else {
				CTooFloat MaxSpeedTime = Dist / (EndSpeed * 100);
				TimeNeeded += MaxSpeedTime;
				if (Mode == ETimeLeftMode.e_TLM_GetReachedPosInTime && TimeNeeded > Time) {
					SRun Run = m_Acceleration[6];
					CTooFloat DistBack = (CTooFloat)0;
					CTooFloat AccelTime = TimeNeeded - MaxSpeedTime;
					// Pullback for the max-speed stretch: only the overtime if Time falls after
					// acceleration ends, otherwise the whole stretch plus the unrun tail of the
					// last segment.
					if (Time >= AccelTime) {
						DistBack = m_MaxSpeed * 100 * (TimeNeeded - Time);
					} else {
						CTooFloat TimeInRun = Run.Time - (AccelTime - Time);
						DistBack = m_MaxSpeed * 100 * MaxSpeedTime;
						DistBack += Run.Dist - Run.GetDist(TimeInRun);
					}
					Target = Target - Dir * DistBack;
				}
			}
		}

		CTooFloat SpeedAcross = (m_Inertia - SpeedAlongDir).Norme();
		// Sideways speed must also be stopped; the total is at least three times that stop time.
		CTooFloat StopTime = CMath.Max((CTooFloat)0, (SpeedAcross - 1) / (2 * HiDecel));
		TimeNeeded = CMath.Max(TimeNeeded, StopTime * 3);

		EndSpeed = CMath.Max((CTooFloat)0, EndSpeed - TurnSpeedLoss);

		return Time - TimeNeeded;
	}

	/// <summary>
	/// Returns the index of the first predicted ball step at or below the safe height, starting at
	/// the next arc's top (index 1 before any bounce, 0 after) or at FirstStep. Returns -1 when
	/// there is no top step or no step qualifies.
	/// </summary>
	internal int GetSafeHeight1stStep(bool ForAi = false, int FirstStep = -1) {
		CTooFloat maxSafeH = GetMaxSafeHeight();
		CBall cBall = m_pCourt.m_Ball;
		int iRb = cBall.m_NbRebound == 0 ? 1 : 0;
		if (cBall.m_TopStep[iRb] == -1) {
			return -1;
		}

		if (ForAi) {
			// Precedence makes this (es_SafeStrikeHeight × m_ScaleFromBaseHeight) >> 2, added to
			// the limit.
			maxSafeH += es_SafeStrikeHeight * m_ScaleFromBaseHeight >> 2;
		}

		int h = -1;
		for (int i = FirstStep < 0 ? cBall.m_TopStep[iRb] : FirstStep; i < cBall.m_NbStepAhead; ++i) {
			SPointTF pos = cBall.GetStep(i).Pos;
			if (ForAi) {
				if (h == -1 && pos.z <= m_OverHeadHeight) {
					h = i;
				}
				// For AI, once a step reaches |y| ≥ 1800 the search stops, returning the first
				// step found below overhead height, or this step if none was.
				int highHalfY = 1800;
				if (CMath.Abs(pos.y) >= highHalfY) {
					if (h != -1) {
						return h;
					}
					return i;
				} else if (pos.z <= maxSafeH) {
					return i;
				}
			} else {
				if (pos.z <= maxSafeH) {
					return i;
				}
			}
		}

		return -1;
	}

	/// <summary>
	/// Writes m_StrikeControl and usually m_Vjx and returns the chosen animation. Without
	/// OnComputeGoodPos it tries a drop shot, then a backhand slice, then AiBeforeStrike. With it,
	/// only a turning-around strike is tried, and es_None is returned otherwise.
	/// </summary>
	internal EAnimation EarlySelectStrikeSub(bool OnComputeGoodPos) {
		CBall Ball = m_pCourt.m_Ball;
		// Precedence makes the index (m_Num & 1) ^ 1, the other team, so the aim width follows the
		// opponents' lanes.
		CTooFloat DeltaX = (m_pCourt.m_DoubleTeam[m_Num & 1 ^ 1] ? CCourt.es_GroundLaneOutside
							: CCourt.es_GroundLaneInside) - es_AimRunGoodDist;
		CAssert.Check(m_pBallGoodStep != null);
		CTooFloat a, d;
		CTooFloat maxSafeH = GetMaxSafeHeight();
		CTooFloat LevelF = (int)m_Info.Level + m_LevelFraction;
		CPlayer cClosest = m_pCourt.m_Player[GetClosestOpponent()];
		SPointTF ItsInertiaPos;
		cClosest.GetInertiaPos(out ItsInertiaPos, true);
		GetAcceleration(out a, out d);
		// && binds before ||: the ball has bounced, or a rebound is predicted and the player
		// stands farther out in y than it.
		bool Rebouned = Ball.m_NbRebound != 0 || Ball.m_ReboundStep[0] != -1
						&& CMath.Abs(y) > CMath.Abs(Ball.m_ReboundPos.y);

		if (!OnComputeGoodPos) {
			if (Rebouned) {
				if (m_TimeLeftAfterReachBall > CTF.Pc(es_RacketExtraReachWhenRunningToTheSide) || CMath.Abs(m_pBallGoodStep.Pos.y) < 700) {
					CTooFloat BallSpeed = m_pBallGoodStep.Speed.Norme() * CTF.Pm(36);
					CTooFloat ballNotHighInAir = CMath.Max((CTooFloat)0, 1189 - CMath.Abs(m_pBallGoodStep.Pos.y));
					CTooFloat AdvOppAdroitness = (m_Skill[12] - cClosest.m_Skill[19]
													   * CTF.Pc(es_HandBounceThrow_FrameAdvancePercent)
													   - cClosest.m_Skill[21]
													   * CTF.Pc(es_RacketExtraReachWhenRunningToTheSide)) * CTF.Pm(1);
					// This stays 0 through the tenth strike and grows until it clamps at 1. For
					// example, 14 strikes gives 2 / es_AimRunGoodDist.
					CTooFloat NetPlayerProb = CMath.Clamp(new CTooFloat(Ball.m_NbStrike) / 2 - 5, (CTooFloat)0, (CTooFloat)es_AimRunGoodDist) / es_AimRunGoodDist;
					// A drop shot fires when RandomF × DropProb < 1, so ball speed, an opponent
					// near the net and adroitness all lower its chance.
					CTooFloat DropProb = 1
										 + BallSpeed / 5
										 + 4 * CMath.Max(CTF.m_0, 1689 - CMath.Abs(ItsInertiaPos.y)) / es_MinPassWidth
										 + AdvOppAdroitness;

					CTooFloat AgressiveLevelF = GetCoaching(ECoachingValue.e_Dropshot)
												* CTF.m_1percent;
					// DropProb is already computed, so this adjustment only affects the
					// opponent-position test below. Both lerps use the signed square of the
					// coaching level.
					AdvOppAdroitness += CMath.DoubleLerp((CTooFloat)0, -CTF.Pc(es_AimRunGoodDist), CTF.Pc(es_AimRunGoodDist),
						AgressiveLevelF * CMath.Abs(AgressiveLevelF));

					DropProb *= CMath.DoubleLerp(
						/* at -1 % */ CTF.m_1,
						/* at 0 % */ (CTooFloat)es_AimRunGoodDist,
						/* at 1 % */ CTF.Pc(es_AimRunGoodDist),
						AgressiveLevelF * CMath.Abs(AgressiveLevelF));
					if (m_Good.z <= maxSafeH
						&& CMath.Abs(cClosest.y + cClosest.m_Inertia.y * CMath.Abs(cClosest.m_Inertia.y) * 2)
						> 1439 - ballNotHighInAir * CTF.Pc(es_BodyRotationSpeed)
						- AdvOppAdroitness * es_BodyRotationSpeed
						- NetPlayerProb * 100
						&& BallSpeed < 35 + es_RacketLenghtAfterSweetSpot * m_Skill[12] * CTF.m_1percent
						&& CGameTe.RandomF() * DropProb < 1) {
						m_StrikeControl = EStrikeControl.e_DropShot;
						return Anim2sk(m_FutureAnim) == EBaseSkill.e_Forehand
							? EAnimation.e_SwingForeDown : EAnimation.e_SwingBackDown;
					}
				}
			}

			if (m_TimeLeftAfterReachBall > CTF.Pc(-5) + CTF.Pc(es_RacketLenghtAfterSweetSpot)
				* m_StyleToNetAversionBase[(int)m_InfoBnk.Style] / es_RacketSize
				&& Anim2sk(m_FutureAnim) == EBaseSkill.e_Backhand && Rebouned) {
				if (m_TimeLeftAfterReachBall > CTF.Pc(5) || CMath.Abs(m_Good.y) < CMath.Abs(y)
					&& CMath.Abs(m_Good.y - y) > CMath.Abs(m_Good.x - x) * 2) {
					if (CMath.Abs(m_Good.x) < DeltaX && m_Good.z <= maxSafeH
						&& CMath.Abs(m_Good.y) >= 690
						&& CMath.Abs(m_Good.y) <= 1389 - m_StyleToNetAversionBase[(int)m_InfoBnk.Style]
						&& CMath.Abs(ItsInertiaPos.y) > 1089
						&& CGameTe.RandomF()
						< CTF.Pc(60) / (1 + 11 * (m_StyleToNetAversionRand[(int)m_InfoBnk.Style] - es_BodyRotationSpeed) / es_RacketSize)
						+ CMath.Max((CTooFloat)0, m_Good.z - m_OverHeadHeight * CTF.Pc(es_BodyRotationSpeed))
						/ (m_OverHeadHeight >> 1)) {

						// The slice aim x falls between horMove and DeltaX, skewed by
						// m_LevelDistributionPow, mirrored to the target's side, and then flipped
						// at random.
						CTooFloat horMove = CMath.Abs(m_Good.x) - es_BodyRotationSpeed;
						horMove *= m_Skill[17] * CTF.m_1percent * CTF.Pc(es_BodyRotationSpeed)
								   * (1 + LevelF / 7);
						m_Vjx = CMath.Pow(CGameTe.RandomF(), m_LevelDistributionPow) * (DeltaX - horMove) + horMove;
						if (m_Good.x < 0) {
							m_Vjx *= -1;
						}
						if (CGameTe.RandomF() < CTF.Pc(es_SafeStrikeHeight)) {
							m_Vjx *= -1;
						}
						m_StrikeControl = EStrikeControl.e_Slice;
						return EAnimation.e_NpcAnim_NbJudge;
					}
				}
			}

			InitStrikeContext(m_Sc, EStrikeContext.e_Aiming);
			AiBeforeStrike(m_Sc, true);
			m_Vjx = m_Sc.AimX;
			// A slice decided by AiBeforeStrike maps to the down swing matching forehand or
			// backhand.
			return m_StrikeControl == EStrikeControl.e_Slice
				? (Anim2sk(m_FutureAnim) == EBaseSkill.e_Forehand
					? EAnimation.e_SwingForeDown
					: EAnimation.e_SwingBackDown)
				: m_FutureAnim;
		}

		CTooFloat MM_MaxMalus = -m_Skill[3];
		MM_MaxMalus *= (bool)m_Talent[31]
			? CTF.Pc(90)
			: CTF.Pm(975);
		MM_MaxMalus += m_Skill[0];
		bool UseBackhand = false;
		// A negative coaching value flips the malus and selects backhand; its magnitude pulls the
		// malus toward es_MinPassWidth.
		int UseFhBh = GetCoaching(ECoachingValue.e_UseFhBh);
		if (UseFhBh < 0) {
			MM_MaxMalus = -MM_MaxMalus;
			UseBackhand = true;
		}

		MM_MaxMalus = CMath.Lerp(MM_MaxMalus,
			(CTooFloat)es_MinPassWidth,
			Mathf.Abs(UseFhBh) * CTF.m_1percent);

		EAnimation OppAnimToGuess = (EAnimation)(UseBackhand
			? 3 + m_Talent[31].GetInt()
			: m_Talent[32].GetInt());

		// The target x is shifted by the difference between the planned and guessed animations'
		// sweet spots. Dist0 is the player's distance to that shifted point.
		CTooFloat FoolishDistance = m_Good.x;
		FoolishDistance += StrikeSweetSpot(m_FutureAnim).x * m_Side;
		FoolishDistance -= StrikeSweetSpot(OppAnimToGuess).x * m_Side;

		CTooFloat Dist0 = CMath.Sqrt(CMath.Squared(FoolishDistance - x) + CMath.Squared(m_Good.y - y));

		if (Rebouned && m_Info.Level < 5 && Anim2sk(m_FutureAnim) == EBaseSkill.e_Backhand
			&& MM_MaxMalus >= 5
			&& m_Good.z <= maxSafeH
			&& CMath.Abs(m_Good.y) > 800
			&& CMath.Abs(m_Good.y) < 1439
			&& CMath.Abs(ItsInertiaPos.y) >= 1089
			&& (bool)m_AccelerationHalfLife
			&& m_TimeLeftAfterReachBall > CTF.Pc(110)
			- CMath.Min(CTF.Pc(es_RacketExtraReachWhenRunningToTheSide),
				MM_MaxMalus * CTF.m_1percent)
			- a * CTF.Pc(es_AimRunGoodDist)
			- CTF.Pc(40) * CMath.Max((CTooFloat)0, 600 - Dist0) / 600
			+ CGameTe.RandomF() * CTF.Pc(es_CV_MaxMalus)
			* (CTF.Pc(es_RacketSize) - m_Skill[32] * CTF.m_1percent)) {

			// This reaction chance shrinks with tiredness, low energy, or an m_NbAcceleration
			// below 1, then is compared with Random(300).
			CTooFloat MM_OppReactAccel = GetAccelerationWill()
				+ es_RacketSize
				- LevelF * es_AimRunGoodDist;

			CTooFloat OutShiftRatio = (CMath.Abs(y) - 1189) / 611;
			MM_OppReactAccel -= 100 * (OutShiftRatio - CTF.Pc(es_AimRunGoodDist));

			if (m_Info.Fatiguable) {
				if ((bool)m_Tiredness) {
					MM_OppReactAccel /= 1 + CTF.Pc(es_RacketExtraReachWhenRunningToTheSide)
										* m_Tiredness;
				}

				if (m_Energy < es_EnergyAiThreshold) {
					CTooFloat EnrasedPercent = (es_EnergyAiThreshold - m_Energy) / es_EnergyAiThreshold;
					MM_OppReactAccel /= 1 + CTF.Pc(es_BodyRotationSpeed)
										* EnrasedPercent;
				}
			} else {
				if (m_NbAcceleration < 1) {
					MM_OppReactAccel /= 1 + CTF.Pc(es_RacketExtraReachWhenRunningToTheSide)
										* (1 - m_NbAcceleration);
				}
			}

			if (CGameTe.Random(300) < MM_OppReactAccel) {
				m_Vjx = CGameTe.RandomF();
				// Low draws give a negative aim and the rest a positive one, each shaped by
				// m_LevelDistributionPow and scaled by DeltaX × m_Side.
				if (m_Vjx < CTF.Pc(es_BodyRotationSpeed)) {
					m_Vjx = -CMath.Pow(m_Vjx + CTF.Pc(es_BodyRotationSpeed), m_LevelDistributionPow);
				} else {
					m_Vjx = CMath.Pow(m_Vjx, m_LevelDistributionPow);
				}
				m_Vjx *= DeltaX * m_Side;

				m_TurningAroundStrike = true;

				// Aiming against the sign of the shifted target, with the opponent deep and the
				// ball high enough, may select the short variant.
				if (FoolishDistance * m_Vjx < 0 && CMath.Abs(ItsInertiaPos.y) >= 1289
					&& m_Good.z >= 95 * m_ScaleFromBaseHeight
					&& CGameTe.RandomF() < CTF.Pc(es_SafeStrikeHeight)) {
					m_StrikeControl = EStrikeControl.e_ShortAcceleration;
				} else {
					m_StrikeControl = EStrikeControl.e_Acceleration;
				}

				EAnimation eret;
				if (UseBackhand) {
					eret = (EAnimation)((bool)m_Talent[31] ? es_CV_MaxMalus : 14);
					// If the chosen animation is not loaded, the guessed animation is returned
					// instead.
					return m_Anim[(int)eret].Loaded() ? eret : OppAnimToGuess;
				}

				eret = (EAnimation)((bool)m_Talent[32] ? 12 : 11);
				return m_Anim[(int)eret].Loaded() ? eret : OppAnimToGuess;
			}
		}

		return EAnimation.es_None;
	}
}
