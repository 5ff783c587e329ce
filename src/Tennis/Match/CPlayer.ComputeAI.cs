using UnityEngine;

internal partial class CPlayer : CSkinEntity {
	internal void ComputeAI() {
		EMoveMode mode = EMoveMode.e_Normal;

		CBall cBall = m_pCourt.m_Ball;
		m_Jx = m_Jy = (CTooFloat)0;

		if ((m_KnowGoodPos & EKnowGoodPos.e_KGP_Jumped) == 0) {
			if (AimRun(new SPointTF(m_Good.x, m_Good.y, (CTooFloat)0), false)) {
				if ((m_KnowGoodPos & EKnowGoodPos.e_KGP_Yes) != 0) {
					m_PreparationTime += CGameTe.m_SecondByFrame * m_PreparationScale;
				}
				if (m_RunPhase == ERunPhase.e_RP_Natural) {
					mode = EMoveMode.e_Aim;
				}
			} else if ((Mathf.Abs((int)y) > 1114) && m_RunPhase != ERunPhase.e_RP_DecelerateHard && !m_pCourt.m_DoubleTeam[m_Num + 1 & 1]) {
				if (CMath.Abs(x) < CCourt.es_GroundLaneInside * CTF.Pc(es_HandBounceThrow_FrameAdvancePercent)
					|| m_Inertia.Norme() > m_MaxSpeed >> 1 && CMath.OppSign(x, m_Inertia.x)) {

					if (m_Side * cBall.m_GoSide < 0) {
						CPlayer cPlayer = m_pCourt.m_Player[m_Num + 1 & 1];
						CTooFloat f_ = CTF.Pc(es_RacketLenghtAfterSweetSpot);
						f_ += (CTF.Pc(65) - m_pCourt.m_HiDeceleration)
							* CTF.Pc(es_RacketExtraReachWhenRunningToTheSide)
							+ (CTF.Pc(es_BodyRotationSpeed) - m_pCourt.m_CounterBalance)
							* CTF.Pc(es_BodyRotationSpeed);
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
			if (m_pCourt.m_DoubleTeam[m_Num & 1] && m_Inertia.Norme() <= CTF.Pc(90)
				&& m_Striking != EStrikePhase.e_After) {

				if (cBall.y * m_Side > y * m_Side + es_RacketSize || m_Side * cBall.m_GoSide < 0) {
					CPlayer cPlayer = m_pCourt.m_Player[m_Num ^ 2];
					SPointTF ip;
					GetInertiaPos(out ip);
					m_Good.x = cPlayer.m_Good.x < 0 ? es_DoubleGoodX : -256;
					if (ip.x * cPlayer.x >= 0) {
						m_Good.x >>= 1;
					}
					m_KnowGoodPos &= ~EKnowGoodPos.e_KGP_NoWatchBall;
					if ((m_Side * cBall.m_GoSide) < 0) {
						m_KnowGoodPos |= EKnowGoodPos.e_KGP_Yes;
					} else {
						if (ip.x * cPlayer.x < 0) {
							m_Good.x = x;
							m_Good.y = y;
						}
						m_KnowGoodPos &= ~EKnowGoodPos.e_KGP_Yes;
					}
				}
			}
		}

		MoveHuman(mode, mode == EMoveMode.e_Aim);

		if (cBall.m_GoSide * m_Side < 0) {
			if ((m_KnowGoodPos & EKnowGoodPos.e_KGP_Yes) == 0) {
				if (cBall.m_ReboundStep[0] != -1) {
					AiAfterStrike();
				}
			} else if (m_LastStrikeControl == EStrikeControl.e_DropShot && cBall.m_Fault == EFault.e_None) {
				CTooFloat f_ = (CTooFloat)989;
				if (CMath.Abs(m_Good.y) > f_ && cBall.m_NbRebound > 0 && cBall.m_Speed.z < 0) {
					int n = m_Num ^ 1;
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

				m_From = m_Good;

				if (ComputeGoodPos()) {
					if ((m_KnowGoodPos & EKnowGoodPos.e_KGP_Yes) == 0) {
						m_PreparationTime = (CTooFloat)0;
						m_KnowGoodPos |= EKnowGoodPos.e_KGP_Yes;

						CTooFloat f_ = CMath.Lerp(
							CTF.Pc(-15),
							CTF.m_0,
							2 * (1 - GetCoaching(ECoachingValue.e_EnergySpending) * CTF.m_1percent));

						if (m_TimeLeftAfterReachBall < f_
							&& CMath.Abs(y) > 939 && CMath.Abs(m_Good.y) > 939) {

							AtGoodPos(false);
							GetInertiaPos(out m_Good, true);
							if (CGameTe.RandomF() < CTF.Pc(es_HandBounceThrow_FrameAdvancePercent)) {
								CTooFloat f = m_pCourt.m_Ball.m_ReboundPos.x - m_Good.x;
								f = CMath.Sign(f) * CMath.Clamp(CMath.Abs(f) - 100, CTF.m_0,
									(CTooFloat)125) * CGameTe.RandomF();
								if (CMath.Abs(f) >= 40) {
									m_Good.x += f;
								}
							}
						}

						if (m_Good.z < m_OverHeadHeight) {
							CTooFloat f = (m_Skill[27] + m_Skill[31] + m_Skill[32] + m_Skill[22]) / 4 * CTF.m_1percent * CTF.Pc(100);
							m_RecheckSecond = 1 / (CTF.Pc(225) + f);

							m_RecheckSecond *= CMath.Lerp(
								CTF.m_1,
								CTF.Pc(70),
								CMath.Max(CTF.m_0, CMath.Abs(cBall.m_Spin0.x) - 35) / 55);

							m_RecheckSecond *= (CMath.Min(CTF.Fi(1189), CMath.Abs(cBall.m_Origin.y))
								+ CMath.Min(CTF.Fi(1189), CMath.Abs(y))) / 2378;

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

		if ((m_KnowGoodPos & EKnowGoodPos.e_KGP_GuessedFault) == 0
			&& cBall.m_NbRebound == 0 && cBall.m_ReboundStep[0] != -1 && m_pCourt.m_Match != (int)EMatch.e_Stopped
			&& cBall.m_GoSide * m_Side > 0 && m_pCourt.m_ServicePhase >= EServicePhase.e_SP_MovingSideLines) {

			m_KnowGoodPos |= EKnowGoodPos.e_KGP_GuessedFault;
			CTooFloat fi;
			if (m_pCourt.m_DoubleTeam[m_Num & 1]) {
				fi = CCourt.es_GroundLaneOutside;
			} else {
				fi = CCourt.es_GroundLaneInside;
			}

			CTooFloat f = CMath.Abs(m_pCourt.m_Ball.m_ReboundPos.x) - fi - CCourt.es_BallRadiusInRebound;
			CTooFloat f3 = CMath.Abs(m_pCourt.m_Ball.m_ReboundPos.y) - 1189 - CCourt.es_BallRadiusInRebound;
			CTooFloat f4;
			if (y * m_Side > cBall.m_ReboundPos.y * m_Side) {
				f4 = m_StyleToFaultGuessAfterRebound[(int)m_InfoBnk.Style] * CTF.Pc(es_BodyRotationSpeed) - 2;
			} else {
				f4 = m_StyleToFaultGuessBeforeRebound[(int)m_InfoBnk.Style] * CTF.Pc(es_HandBounceThrow_FrameAdvancePercent);
			}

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

			if (f > -12 && CGameTe.RandomF() < CTF.Pc(es_BodyRotationSpeed) + f * CTF.Pc(4)
				|| f3 > -12 && CGameTe.RandomF() < CTF.Pc(es_BodyRotationSpeed) + f3 * CTF.Pc(2)) {

				m_pCourt.m_Ball.m_Fault = EFault.e_GuessedOut;
				m_GuessedOut = true;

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

	internal CTooFloat TimeLeftToGoThere(ref SPointTF Target, CTooFloat Time, ref SPointTF InertiaPos,
		out CTooFloat EndSpeed, ETimeLeftMode Mode = ETimeLeftMode.e_TLM_Normal) {
		int n;

		SPointTF wv = InertiaPos - m_Pos;
		SPointTF ij = Target - m_Pos;
		ij.z = (CTooFloat)0;
		EndSpeed = (CTooFloat)0;
		CTooFloat f_ = ij.Normalize();
		CTooFloat f = wv * ij;
		CTooFloat f3 = (CTooFloat)0;
		CTooFloat f4 = (CTooFloat)1;
		SPointTF wv2 = ij * f;

		CTooFloat f5, f6;
		GetAcceleration(out f5, out f6);

		CTooFloat f7 = GetLowSpeed(f5);
		if (m_Info.Fatiguable) {
			f4 += CTF.Pc(es_AimRunGoodDist) * (m_Tiredness - m_InitialTiredness);
		}

		if (f <= 0) {
			ij = Target - InertiaPos;
			ij.z = (CTooFloat)0;
			CTooFloat f8 = wv2.Norme();
			f3 = CMath.Sqrt(2 * f8 / (100 * m_DecelerationHard.Acc)) * f4;
			f_ = ij.Normalize();
		} else {
			CTooFloat f8 = (ij * (m_Inertia * ij)).Norme();
			SPointTF wv_ = wv - wv2;
			ij = Target - (m_Pos + wv_);
			ij.z = (CTooFloat)0;
			f_ = ij.Normalize();

			CTooFloat f9 = (CTooFloat)0;
			n = 0;
			for (; n < 7; ++n) {
				SRun cAcceleration = m_Acceleration[n];
				if (cAcceleration.SpeedGain > f8) {
					break;
				}
				f8 -= cAcceleration.SpeedGain;
				f9 += cAcceleration.Time;
				f_ += cAcceleration.Dist;
			}
			if (n < 7) {
				SRun cAcceleration = m_Acceleration[n];
				CTooFloat f10 = CMath.Squared(cAcceleration.AccStart)
					+ 2 * cAcceleration.AccGain * f8;
				CAssert.Check(f10 > 0 || n == 6);
				CTooFloat f11 = (-cAcceleration.AccStart + CMath.Sqrt(CMath.Max((CTooFloat)0, f10)))
					/ cAcceleration.AccGain;
				CAssert.Check(f11 >= 0 && f11 <= cAcceleration.Time || n == 6);
				f9 += f11;
				f_ += cAcceleration.GetDist(f11);
			}
			f3 -= f9 * f4;
		}

		CTooFloat f14, f15;
		GetHiAcceleration(f6, out f14, out f15);

		SPointTF wv3 = ij * (m_Inertia * ij);
		CTooFloat f12 = f7 * 2;
		CTooFloat f13 = wv3.Norme();
		CTooFloat f16 = (CTooFloat)0;
		CTooFloat f17 = (CTooFloat)0;
		if (f13 < f12) {
			int d = 1024 * (1 + m_Side.m_Side) + (int)m_Rotation;
			CTooFloat f18 = -CTF.Sin(d);
			CTooFloat f19 = CTF.Cos(d);
			CTooFloat f20 = 1 - (f18 * ij.x + f19 * ij.y);
			CTooFloat f21 = CMath.Min(1 - f13 / f12, f_ / es_MinPassWidth);
			CTooFloat f22 = CMath.Squared(f20) * f20;
			f16 = f22 * f21 * f7;
			f22 *= f20;
			f22 = (f22 - 1) / es_CV_MaxMalus;
			f17 = CTF.Pc(es_CV_MaxMalus) * f22 * f21;
			f3 += f17;
		}

		// Find the earliest time left at which the player with a
		// limited max speed can reach the destination.

		bool nh = false;
		n = 0;
		for (; n < 7; ++n) {
			SRun cAcceleration = m_Acceleration[n];
			CTooFloat f23;
			CTooFloat f26 = f_;
			if (f_ <= cAcceleration.Dist) {
				f23 = cAcceleration.SolveCubic(-f_);
				nh = true;
				EndSpeed = cAcceleration.GetSpeed(f23);
				f_ = (CTooFloat)0;
			} else {
				f23 = cAcceleration.Time;
				f_ -= cAcceleration.Dist;
				EndSpeed = cAcceleration.Speed0 + cAcceleration.SpeedGain;
			}

			if (Mode == ETimeLeftMode.e_TLM_DecelerateCool) {
				CTooFloat f27 = 100 * CMath.Squared(EndSpeed) / 14;
				CTooFloat f28 = Time - (f3 + f23 * f4);

				if (f27 >= f_ - 5 && f28 > 0) {
					CTooFloat f29 = f_, t = f23;
					if (f27 >= f_ + 5) {
						// Let's be more precise.
						CTooFloat t_new = (CTooFloat)0, tMax = f23;
						const int iterMax = 6;
						int x = 0;
						for (; x < iterMax; ++x) {
							f23 = (t_new + tMax) / 2;
							f_ = f26 - cAcceleration.GetDist(f23);
							EndSpeed = cAcceleration.GetSpeed(f23);

							CTooFloat f30 = 100 * CMath.Squared(EndSpeed) / 14 - f_;
							if (f30 > 5) {
								tMax = f23;
							} else if (f30 < -5) {
								t_new = f23;
							} else {
								break;
							}
						}

						CAssert.Check(x < iterMax);
					}

					nh = true;
					CTooFloat f31 = (EndSpeed - 1) / 7;
					CTooFloat f32 = Time - (f3 + (f23 + f31) * f4);
					if (f32 < 0) {
						// Find extra time to decelerate by subtracting the
						// distance.
						CTooFloat f33 = f23;
						CTooFloat creb2 = Time - f3;
						CTooFloat offset = (CTooFloat)0;
						SRun cAcceleration2 = null;
						if (n < 6) {
							cAcceleration2 = m_Acceleration[n + 1];
						}

						bool yi = true;
						if (creb2 > cAcceleration.Time && cAcceleration2 != null) {
							CTooFloat f34 = cAcceleration2.SolveCubic(-f29);
							if (f34 + cAcceleration.Time >= creb2) {
								f23 = f34 + cAcceleration.Time;
								EndSpeed = cAcceleration2.GetSpeed(f34);
								f_ = (CTooFloat)0;
								yi = false;
							}
						}

						if (yi) {
							int n2;
							for (n2 = 0; n2 < 6; ++n2) {
								f23 = (f33 + creb2) / 2;
								if (f23 > cAcceleration.Time && cAcceleration2 != null) {
									CTooFloat f34 = f23 - cAcceleration.Time;
									f_ = f26 - (cAcceleration.Dist + cAcceleration2.GetDist(f34));
									EndSpeed = cAcceleration2.GetSpeed(f34);
								} else {
									f_ = f26 - cAcceleration.GetDist(f23);
									EndSpeed = cAcceleration.GetSpeed(f23);
								}
								CTooFloat f35 = CMath.Max((CTooFloat)0, Time - (f3 + f23 * f4));
								offset = f_ - (100 * (EndSpeed * f35
									- 7 * CMath.Squared(f35) / 2));

								EndSpeed = EndSpeed - 7 * f35;

								if (offset < -5) {
									creb2 = f23;
								} else if (offset > 5) {
									f33 = f23;
								} else {
									break;
								}
							}

							if (n2 == 6 && f29 > 0 && offset > es_AimRunGoodDist && EndSpeed > 0) {
								f23 += offset / EndSpeed;
							}
							CAssert.Check(n2 < 6 || offset < es_AimRunGoodDist || f29 > 0);
						}
					} else {
						CTooFloat delta = f3 - f17;
						// We don't have extra time to use, substract more speed
						// to loose energy.
						delta += f23 * f4;
						if (delta < 0 && delta * EndSpeed < -10) {
							CTooFloat f33 = f23;
							CTooFloat c_ = t;
							int n2;
							for (n2 = 0; n2 < 4; ++n2) {
								f23 = (f33 + c_) / 2;
								f_ = f26 + es_AimRunGoodDist - cAcceleration.GetDist(f23);
								EndSpeed = cAcceleration.GetSpeed(f23);
								CTooFloat ax = 100 * CMath.Squared(CMath.Max((CTooFloat)0, EndSpeed - 1))
									/ (2 * f15) - f_;
								if (ax > 5) {
									c_ = f23;
								} else if (ax < -5) {
									f33 = f23;
								} else {
									break;
								}
							}

							CAssert.Check(n2 < 4);

							CTooFloat delta2 = f3 - f17 + f23 * f4;

							// Ok, time to break.
							CTooFloat f36 = (EndSpeed - 1) / f15;
							if (delta2 < 0) {
								EndSpeed = cAcceleration.GetSpeed(f23 + delta2);

								// What should we do? Break slowly or quickly?
								if (EndSpeed > 1 && f3 < CTF.Pc(-4)) {
									// Quickly! But we delay this: another
									// shot might be done before
									f23 += f36;
									f23 += (f36 - f3) * CTF.Pc(es_BodyRotationSpeed);
								} else {
									// Slowly! but that slows us down
									f23 += -2 * f3;
								}
							} else {
								EndSpeed = (CTooFloat)0;
								f23 -= f36 * delta / (delta2 - delta);
							}

							if (EndSpeed < f7) {
								f23 -= CMath.Min(Time / 2, CTF.Pc(es_AimRunGoodDist)) * (1 - CMath.Abs(EndSpeed - f7 / 2) / (f7 / 2));
							}
						} else {
							EndSpeed = (CTooFloat)0;
						}
					}
				} else {
					EndSpeed = (CTooFloat)0;
				}
			}

			f3 += f23 * f4;
			if (Mode == ETimeLeftMode.e_TLM_GetReachedPosInTime && f3 > Time) {
				CTooFloat f32 = f23 - (f3 - Time);
				CTooFloat f37 = cAcceleration.GetDist(f23) - cAcceleration.GetDist(f32);
				Target = Target - ij * f37;
				Mode = ETimeLeftMode.e_TLM_GotReachedPos;
			}

			if (nh)
				break;
		}

		if (n == 7) {
			EndSpeed = GetMaxSpeed();

			if (Mode == ETimeLeftMode.e_TLM_DecelerateCool) {
				CTooFloat f20 = 100 * CMath.Squared(EndSpeed) / 14;
				f_ = f_ - f20;
				CTooFloat f19 = f_ / (EndSpeed * 100);

				// Add extra time to decelerate when needed, or else make the sub
				// in the accel func
				CTooFloat f32 = (EndSpeed - 1) / 7;
				CTooFloat f38 = Time - (f3 + f19 + f32 * f4);
				if (f38 < 0) {
					f3 -= f38;
					EndSpeed = -7 * f38;
				} else {
					if (EndSpeed > 1) {
						f3 -= f4 * (CTF.Pc(es_AimRunGoodDist) / 1);
					}

					EndSpeed = (CTooFloat)0;
				}
				f3 += f19;
			} else {
				CTooFloat f19 = f_ / (EndSpeed * 100);
				f3 += f19;
				if (Mode == ETimeLeftMode.e_TLM_GetReachedPosInTime && f3 > Time) {
					SRun cAcceleration = m_Acceleration[6];
					CTooFloat f3_ = (CTooFloat)0;
					CTooFloat f23 = f3 - f19;
					if (Time >= f23) {
						f3_ = m_MaxSpeed * 100 * (f3 - Time);
					} else {
						CTooFloat f34 = cAcceleration.Time - (f23 - Time);
						f3_ = m_MaxSpeed * 100 * f19;
						f3_ += cAcceleration.Dist - cAcceleration.GetDist(f34);
					}
					Target = Target - ij * f3_;
				}
			}
		}

		CTooFloat f25 = (m_Inertia - wv3).Norme();
		CTooFloat f39 = CMath.Max((CTooFloat)0, (f25 - 1) / (2 * f15));
		f3 = CMath.Max(f3, f39 * 3);

		EndSpeed = CMath.Max((CTooFloat)0, EndSpeed - f16);

		return Time - f3;
	}

	internal int GetSafeHeight1stStep(bool ForAi = false, int FirstStep = -1) {
		CTooFloat maxSafeH = GetMaxSafeHeight();
		CBall cBall = m_pCourt.m_Ball;
		int iRb = cBall.m_NbRebound == 0 ? 1 : 0;
		if (cBall.m_TopStep[iRb] == -1) {
			return -1;
		}

		if (ForAi) {
			maxSafeH += es_SafeStrikeHeight * m_ScaleFromBaseHeight >> 2;
		}

		int h = -1;
		for (int i = FirstStep < 0 ? cBall.m_TopStep[iRb] : FirstStep; i < cBall.m_NbStepAhead; ++i) {
			SPointTF pos = cBall.GetStep(i).Pos;
			if (ForAi) {
				if (h == -1 && pos.z <= m_OverHeadHeight) {
					h = i;
				}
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

	internal EAnimation EarlySelectStrikeSub(bool OnComputeGoodPos) {
		CBall Ball = m_pCourt.m_Ball;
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
					CTooFloat NetPlayerProb = CMath.Clamp(new CTooFloat(Ball.m_NbStrike) / 2 - 5, (CTooFloat)0, (CTooFloat)es_AimRunGoodDist) / es_AimRunGoodDist;
					CTooFloat DropProb = 1
										 + BallSpeed / 5
										 + 4 * CMath.Max(CTF.m_0, 1689 - CMath.Abs(ItsInertiaPos.y)) / es_MinPassWidth
										 + AdvOppAdroitness;

					CTooFloat AgressiveLevelF = GetCoaching(ECoachingValue.e_Dropshot)
												* CTF.m_1percent;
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
				if (m_Vjx < CTF.Pc(es_BodyRotationSpeed)) {
					m_Vjx = -CMath.Pow(m_Vjx + CTF.Pc(es_BodyRotationSpeed), m_LevelDistributionPow);
				} else {
					m_Vjx = CMath.Pow(m_Vjx, m_LevelDistributionPow);
				}
				m_Vjx *= DeltaX * m_Side;

				m_TurningAroundStrike = true;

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
					return m_Anim[(int)eret].Loaded() ? eret : OppAnimToGuess;
				}

				eret = (EAnimation)((bool)m_Talent[32] ? 12 : 11);
				return m_Anim[(int)eret].Loaded() ? eret : OppAnimToGuess;
			}
		}

		return EAnimation.es_None;
	}
}
