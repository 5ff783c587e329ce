/*
 * Resolves one racket contact between this player and the court ball. In aiming mode it only
 * builds the strike context and places and colours the front and back aiming markers. On a real
 * strike it first needs BallHit to report contact. It then launches the ball through SendBallTo,
 * retrying once with a stronger control when a helper fault check fails, and reshapes the ball
 * speed for mishits, difficulty errors or unabsorbed force. Last it reports the strike to the
 * court, applies recoil, tiredness, sound, partner and opponent bookkeeping, and clears the
 * striker's per-strike state.
 */
using UnityEngine;

internal partial class CPlayer {
	/// <summary>
	/// With Aiming true the hit test is skipped and the method returns once the markers are set.
	/// With Aiming false it returns at once when BallHit reports no contact.
	/// </summary>
	internal void Racket(bool Aiming = false) {
		var BallHit = EBallHit.e_BH_No;
		CBall Ball = m_pCourt.m_Ball;
		if (!Aiming) {
			if ((BallHit = this.BallHit()) == EBallHit.e_BH_No) {
				return;
			}
		}
		// A two-handed backhand or forehand that BallHit rated as a front error on a serve return
		// is turned into a clean hit.
		bool BackhandOrForehand2H = (m_FutureAnim == EAnimation.e_Backhand_2H || m_FutureAnim == EAnimation.e_Forehand_2H);
		if (BackhandOrForehand2H && BallHit == EBallHit.e_BH_ErrorFront && Ball.OnReturnOfServe()) {
			BallHit = EBallHit.e_BH_Yes; // Counter shot (fuit au filet)
		}
		// Pre-strike stuff.
		CTooFloat Dummy0 = m_Jy;
		// m_Fire and m_Jy are snapshotted so that an aiming pass can write them back before
		// returning, leaving input as it was.
		int DummyFire = m_Fire;
		int BlockTime = 0;
		// In a match, a ball with two or more rebounds or a fault value of at least 2 is not
		// reported as a strike. Instead the rebound count is bumped, and tiredness, partner resets
		// and the strike count increment are skipped.
		bool DisableFire = (m_pCourt.m_Match != 0 && (Ball.m_NbRebound >= 2 || (int)Ball.m_Fault >= 2));
		m_GotLucky = false;
		SStrikeContext Sc = m_Sc;
		InitStrikeContext(Sc, Aiming ? EStrikeContext.e_SC_Aiming : EStrikeContext.e_SC_SetStrike);
		if (!Aiming) {
			// These diagnostic values are captured before the strike changes the context, and the
			// gameplay log prints them later.
			m_Dg_SweetSpotCoeff = Sc.SweetSpotCoeff.GetFloatChecked();
			m_Dg_BallDifficulty = Sc.BallDifficulty.GetFloatChecked();
			m_Dg_SpeedIn = Sc.SpeedIn.GetFloatChecked();
			m_Dg_OutofControl = 0;
			m_Dg_LastNbPrecisionFrame = Sc.PrecisionFromPreparation.GetFloatChecked();
			// The AI plans its shot only on real strikes, while humans run SetStrike in both
			// modes. Either call returns a delay that becomes m_BlockTime below.
			if (m_Info.Soul == ESoul.e_AI) {
				BlockTime = AiBeforeStrike(Sc, false);
			}
		}
		if (m_Info.Soul == ESoul.e_Human) {
			BlockTime = SetStrike(Sc);
		}
		// Setup aiming
		bool KnownTarget = m_AimingFront.m_Obj.activeSelf;
		if (KnownTarget) {
			m_AimingFront.SavePrevious();
			m_AimingBack.SavePrevious();
		}
		// Front scale is twice |xl| wide and |yu| deep, each enlarged by 2%. For example, xl = -50
		// and yu = 30 give (102, 1, 30.6). The back marker reuses this vector with its depth taken
		// from |yd|.
		var AimingZoom = new Vector3(CMath.Abs(Sc.PrecisionZone.xl).GetFloatChecked() * 2 * 1.02f, 1, CMath.Abs(Sc.PrecisionZone.yu).GetFloatChecked() * 1.02f);
		m_AimingFront.m_Transform.localScale = AimingZoom;
		AimingZoom.z = CMath.Abs(Sc.PrecisionZone.yd).GetFloatChecked() * 1.02f;
		m_AimingBack.m_Transform.localScale = AimingZoom;
		// Context units are scaled by 0.01 into local units. AimX 300 and TargetY -1000 give (3,
		// 0.004, -10).
		var AimingOffset = new Vector3(Sc.AimX.GetFloatChecked(), 0.4f, Sc.TargetY.GetFloatChecked()) * 0.01f;
		m_AimingFront.m_Transform.localPosition = AimingOffset;
		m_AimingBack.m_Transform.localPosition = AimingOffset;
		// The formula maps 2048 context units to 180 degrees, negated. DirAngle 512 gives -45, so
		// the front marker turns to 135 and the back marker to -45.
		float AimingDirAngle = -Sc.DirAngle.GetFloatChecked() * 180 / 2048f;
		m_AimingFront.m_Transform.localEulerAngles = new Vector3(0, 180 + AimingDirAngle, 0);
		m_AimingBack.m_Transform.localEulerAngles = new Vector3(0, AimingDirAngle, 0);
		Color AimingColor;
		AimingColor = new Color();
		// A non-negative BallDiffCoeff shows the third danger colour. Otherwise difficulty at or
		// above ConsistencyB blends between colours, and anything lower shows the first colour.
		if (Sc.BallDiffCoeff >= 0) {
			for (int i = 0; i < 3; i++) {
				AimingColor[i] = m_DangerColor[2][i];
			}
		} else if (Sc.BallDifficulty >= Sc.ConsistencyB) {
			// S is the excess difficulty over three times ConsistencyB, halved and offset by
			// es_MinSat. With ConsistencyB 10 and difficulty 16 this gives 0.1 + es_MinSat. Below
			// 0.5 it is doubled to blend colours 0 to 1; otherwise it is rescaled to blend colours
			// 1 to 2.
			float S = (Sc.BallDifficulty - Sc.ConsistencyB).GetFloatChecked() / (Sc.ConsistencyB.GetFloatChecked() * 3);
			S = S * .5f + es_MinSat;
			if (S < .5f) {
				S *= 2;
				for (int i = 0; i < 3; i++) {
					AimingColor[i] = Mathf.Lerp(m_DangerColor[0][i], m_DangerColor[1][i], S);
				}
			} else {
				S = (S - .5f) * 2;
				for (int i = 0; i < 3; i++) {
					AimingColor[i] = Mathf.Lerp(m_DangerColor[1][i], m_DangerColor[2][i], S);
				}
			}
		} else {
			for (int i = 0; i < 3; i++) {
				AimingColor[i] = m_DangerColor[0][i];
			}
		}
		// Only RGB is copied from the danger colours, so alpha is forced opaque here.
		AimingColor.a = 1;
		m_AimingFront.m_Material.color = m_AimingBack.m_Material.color = AimingColor;
		// Markers are always shown in aiming mode. On a real strike they are shown only for humans
		// at e_PoorlyTrained level or above.
		if (Aiming || (m_Info.Soul == ESoul.e_Human && m_Info.Level >= (int)ELevel.e_PoorlyTrained)) {
			ShowAiming();
		}
		// On a first display or a real strike, previous is saved again after the new transforms
		// are set. Only a repeated aiming pass on visible markers keeps the older placement as
		// previous.
		if (!KnownTarget || !Aiming) {
			m_AimingFront.SavePrevious();
			m_AimingBack.SavePrevious();
		}
		m_AimingFront.SaveNew();
		m_AimingBack.SaveNew();
		// Setup ball
		if (Aiming) {
			m_Fire = DummyFire;
			m_Jy = Dummy0;
			return;
		} else {
			if (m_Info.Soul == ESoul.e_Human) {
				// For humans, the helper fault check is enabled unless this is a prediction run
				// without m_AlwaysSurePred.
				if (!m_pCourt.m_Prediction || m_AlwaysSurePred) {
					m_pCourt.m_CheckFaultForHelper = true;
				}
			}
		}
		// BlockTime is relative, so it is turned into an absolute time.
		m_BlockTime = CGameTe.m_CurrentTime + BlockTime;
		// This is the press-button reminder, active offline, outside demo mode 2 and only when the
		// setting is on. A pressed fire resets the counter. The second slow strike without fire
		// opens the in-game menu. Clearing m_Aimed limits this to one check per aim.
		if (m_Aimed && Ball.m_NbRebound != 0 && CNetworkSys.m_Status != CNetworkSys.EStatus.e_InProgress && (int)CGameSys.m_DemoMode != 2 && CGameTe.m_pStrikeNeedButton.GetBool()) {
			if (m_Fire != 0) {
				m_NbDefaultStrike = 0;
			} else if (Sc.RelativeRunSpeed < es_SafeStrikeHeight.Pc()) {
				if (++m_NbDefaultStrike >= 2) {
					CGameTe.OpenInGameMenu("InGamePressButton", 0);
					m_NbDefaultStrike = 0;
				}
			}
			m_Aimed = false;
		}
		EForcedError ForcedError = EForcedError.e_FE_None;
		// The original aim is kept so that the retry loop and the error branches can restart from
		// it.
		CTooFloat TmpX = Sc.AimX;
		CTooFloat TmpY = Sc.TargetY;
		CTooFloat FixFault = 0;
		CBall.SCurve Curve = new CBall.SCurve();
		Sc.CurvedSlice = false;
		// A default strike with Wx set, no Wz, and aim on the same side of the player as the ball
		// is played as a curved slice.
		if (Sc.StrikeType == EStrikeType.e_Strike_Default && Sc.Wx && !Sc.Wz && CMath.SameSign(Sc.AimX - x, Ball.x - x)) {
			Sc.CurvedSlice = true;
		}
		// The loop sends the ball once. It retries only for a clean hit with a stronger fallback
		// control, a negative BallDiffCoeff, a target within 1189 and a failed CheckFault.
		// Clearing the fallback control caps it at two passes.
		do {
			Curve = SendBallTo(Sc, Sc.Speed, Sc.Wz, Sc.Wx);
			if (Sc.FaultToStrongerStrike == EStrikeControl.e_None || BallHit >= EBallHit.e_BH_Error || Sc.BallDiffCoeff >= 0 || CMath.Abs(Sc.TargetY) >= 1189) {
				break;
			}
			var FaultPos = new SPointTF(Sc.AimX, Sc.TargetY, 0);
			if (!Ball.CheckFault(ref FaultPos, blInBackPolygon: false, blEvaluateHelperPred: true)) {
				break;
			}
			SetStrikeControl(Sc, Sc.FaultToStrongerStrike, es_SafeStrikeHeight);
			Sc.FaultToStrongerStrike = EStrikeControl.e_None;
			Sc.AimX = TmpX;
			Sc.TargetY = TmpY;
			// With p = es_AimRunGoodDist.Pc(), FixFault is 3 × (|TargetY| / 1189 - 1) + p, capped
			// at p. |TargetY| 594.5 gives p - 1.5.
			FixFault = CTooFloat.Min(es_AimRunGoodDist.Pc(), 3 * (CMath.Abs(Sc.TargetY) / 1189 - 1) + es_AimRunGoodDist.Pc());
		} while (true);
		// A nonzero FixFault replaces BallDiffCoeff. If it is non-negative, the
		// fault-by-difficulty branch below is taken.
		if (FixFault) {
			Sc.BallDiffCoeff = FixFault;
		}
		// With low preparation precision, moving farther from either last-strike position than max
		// speed times the time since the last strike allows flags a possible forced error. The
		// comparison is done on squared distances.
		if (Sc.PrecisionFromPreparation < 40.Pc()) {
			var MaxDistOnRebound = m_MaxSpeed * CMath.Max(0, Sc.SecondSinceLastStrike - es_CV_MaxMalus.Pc()) * es_SafeStrikeHeight;
			var Dist2Mouse = CTooFloat.Max((m_Pos - m_PositionOnLastStrike).SquaredNorm(), (m_Pos - m_InertiaPositionOnLastStrike).SquaredNorm());
			if (Dist2Mouse > MaxDistOnRebound.Squared()) {
				ForcedError = EForcedError.e_FE_Possible;
			}
		}
		// A front error aims one racket size toward the ball's origin side and sends the ball into
		// the net with reduced spin. Any other error sends a slow side shot that counts as a
		// winner for the opponent.
		if (BallHit >= EBallHit.e_BH_Error) {
			if (BallHit == EBallHit.e_BH_ErrorFront) {
				Sc.AimX = TmpX + es_RacketSize * ((Ball.m_Origin.x - x > 0) ? 1 : -1);
				Sc.TargetY = TmpY;
				Curve = SendBallTo(Sc, Sc.Speed, Sc.Wz * es_BodyRotationSpeed.Pc(), Sc.Wx * es_BodyRotationSpeed.Pc(), EStrikeType.e_Strike_InNet);
				// Lr grows with |y| up to 1, so the extra drop in vertical speed, (1 - Lr) ×
				// es_SafeStrikeHeight, is largest near y = 0.
				var Lr = CTooFloat.Min(CTF.m_1, CMath.Abs(y) / 1189);
				Ball.m_Speed0.z -= (CMath.Abs(Ball.m_Speed0.y) * es_CV_MaxMalus + 600) / 1500 + (1 - Lr) * es_SafeStrikeHeight;
				ForcedError = EForcedError.e_FE_Possible;
			} else {
				Sc.AimX = x + (400 + CMath.Sqrt(Sc.Speed) * es_BodyRotationSpeed) * ((Ball.m_Origin.x - x > 0) ? 1 : -1);
				Sc.TargetY = y + (CGameTe.RandomF() - es_BodyRotationSpeed.Pc()) * (es_MinPassWidth + Sc.Speed * 4);
				Curve = SendBallTo(Sc, Sc.Speed * 40.Pc(), Sc.Wz * es_RacketExtraReachWhenRunningToTheSide.Pc(), Sc.Wx * es_RacketExtraReachWhenRunningToTheSide.Pc(), EStrikeType.e_Strike_OnSide);
				ForcedError = EForcedError.e_FE_CountAsWinnerForOpponent;
			}
		} else {
			if (Sc.BallDiffCoeff >= 0) { // Win by fault of opponent.
				// Fast balls struck farther than 350 from y = 0 pick one of three outcomes. A
				// steep rising ball has its flight shortened. Inside 1189 with fire pressed, the
				// ball goes into the net. Otherwise it lands long.
				if (Ball.m_Speed0.y.Abs() > 1800 && CMath.Abs(y) > 350) {
					if (Ball.m_Speed0.z >= 100 && Ball.m_Speed0.z / Ball.m_Speed0.y.Abs() >= 33.Pc() && CMath.Abs(y) > 500) {
						// Shorten the ball trajectory (else out of net, sometimes into net).
						Ball.m_Speed0.y /= Sc.BallDiffCoeff + es_MinPassWidth.Pc();
						Ball.m_Speed0.z += (Sc.BallDiffCoeff + 2) * es_BodyRotationSpeed;
					} else if (CMath.Abs(y) < 1189 && m_Fire != 0) {
						Sc.AimX = TmpX;
						Sc.TargetY = TmpY;
						Curve = SendBallTo(Sc, Sc.Speed, Sc.Wz, Sc.Wx, EStrikeType.e_Strike_InNet);
						Ball.m_Speed0.z -= (es_RacketLenghtAfterSweetSpot + es_AimRunGoodDist * CMath.Sqrt(Sc.BallDiffCoeff)) * (600 + CMath.Abs(Ball.m_Speed0.y) * 66.Pc()) / 1500;
					} else {
						var AllowedY = -(1189 + 25 + Sc.BallDiffCoeff * es_RacketLenghtAfterSweetSpot) * m_Side;
						// AimX is moved along the line from the ball to the original aim until it
						// reaches AllowedY. With the ball at (0, 1000), aim (200, -1000) and
						// AllowedY -1300, AimX is 200 × -2300 / -2000 = 230.
						Sc.AimX = (TmpX - Ball.x) * (AllowedY - Ball.y) / (TmpY - Ball.y) + Ball.x;
						Sc.TargetY = AllowedY;
						Sc.Precision = 2;
						Curve = SendBallTo(Sc, Sc.Speed, Sc.Wz, Sc.Wx, EStrikeType.e_Strike_FromContext);
					}
					m_Dg_OutofControl = Sc.BallDiffCoeff.GetFloatChecked();
				} else if (CMath.Abs(y) < 500 || (CMath.Abs(y) < 715 && Ball.m_NbRebound == 0) || CMath.Abs(Sc.TargetY) < 500) {
					// For a short target on a rising ball, vertical and forward speed are cut
					// harder when BallDiffCoeff is small. Coefficient 1 gives z - 250 and y × 0.5,
					// while coefficient 0 gives z - 150 and y × 0.1.
					if (CMath.Abs(Sc.TargetY) < 500 && Ball.m_Speed0.z > 200) {
						Ball.m_Speed0.z -= 350 - 200 / (Sc.BallDiffCoeff + 1);
						Ball.m_Speed0.y *= 90.Pc() - 80.Pc() / (Sc.BallDiffCoeff + 1);
					} else if (Ball.z < CCourt.es_Net_MiddleHeight + CMath.Abs(y) * es_AimRunGoodDist.Pc()) {
						Ball.m_Speed0.z = -(CMath.Max(Ball.z - 60, Ball.z * 235.Pc() - (CCourt.es_Net_MiddleHeight + CMath.Abs(y) * es_AimRunGoodDist.Pc()) + es_RacketLenghtAfterSweetSpot * CMath.Sqrt(Sc.BallDiffCoeff)) * (CMath.Abs(Ball.m_Speed0.y) + 500) / 1500);
					} else {
						Sc.TargetY = -(1189 + 30 + CMath.Sqrt(Sc.BallDiffCoeff) * 125) * m_Side;
						if (TmpY) {
							// Scaling AimX by TargetY / TmpY keeps the original x-to-y ratio of
							// the aim. The check skips this when TmpY is zero.
							Sc.AimX *= Sc.TargetY / TmpY;
						}
						Sc.Precision = 100;
						Curve = SendBallTo(Sc, CMath.Max(115, Sc.Speed), Sc.Wz, Sc.Wx, EStrikeType.e_Strike_FromContext);
					}
				} else {
					// Deep shots land 100 + 200 × sqrt(coefficient) past 1189 on the opponent
					// side, and lobs land further by es_BodyRotationSpeed. Speed is capped at 110.
					Sc.TargetY = -(1189 + 100 + CMath.Sqrt(Sc.BallDiffCoeff) * 200) * m_Side;
					if (Sc.StrikeType == EStrikeType.e_Strike_LobAttack || Sc.StrikeType == EStrikeType.e_Strike_LobDefense) {
						Sc.TargetY -= es_BodyRotationSpeed * m_Side;
					}
					if (TmpY) {
						Sc.AimX *= Sc.TargetY / TmpY;
					}
					Sc.Precision = 100;
					Curve = SendBallTo(Sc, CMath.Min(110, Sc.Speed * 120.Pc()), Sc.Wz, Sc.Wx, EStrikeType.e_Strike_FromContext);
				}
			} else { // Absord force.
				// Force absorption applies only when the absorbed speed falls short of SpeedIn. A
				// rising ball is scaled up, less so for drop shots. A falling ball gets a sideways
				// deflection added.
				var Speed0 = Ball.m_Speed0.Norme() * 36.Pm();
				var AbsordedSpeed = GetAbsordedSpeed(Sc, Speed0);
				if (AbsordedSpeed < Sc.SpeedIn) {
					var LackingSpeed = Sc.SpeedIn - AbsordedSpeed;
					var StrongPerpendicularity = -Ball.m_Speed * (es_AimRunGoodDist.Pc() + 90.Pc() * CMath.Sqrt(LackingSpeed / Sc.SpeedIn));
					var vZ = new SPointTF(0, 0, 1);
					var vB = Ball.m_Speed0;
					vB.Normalize();
					var vLeft = vZ ^ vB;
					vLeft ^= vB;
					var vNorme = StrongPerpendicularity.Norme();
					LackingSpeed = StrongPerpendicularity * vLeft / vNorme;
					StrongPerpendicularity = StrongPerpendicularity * es_BodyRotationSpeed.Pc() - vLeft * LackingSpeed * 2;
					// The result is capped at 135% of the incoming scaled speed for volleys and
					// 160% otherwise. The size of the deflection is logged as out of control.
					var VM9 = Speed0 * (Sc.Stance == EStrikeStance.e_SS_Volley ? 135.Pc() : 160.Pc());
					if (Ball.m_Speed0.z > 0) {
						Speed0 = Ball.m_Speed0.Norme();
						LackingSpeed = (CMath.Abs(LackingSpeed) + 1) / 2;
						LackingSpeed = vNorme * LackingSpeed / Speed0;
						if (Sc.StrikeType == EStrikeType.e_Strike_DropShot) {
							LackingSpeed = CMath.Sqrt(LackingSpeed) * 22.Pc();
						}
						Ball.m_Speed0 *= 1 + LackingSpeed;
					} else {
						Ball.m_Speed0 += StrongPerpendicularity;
					}
					Speed0 = Ball.m_Speed0.Norme() * 36.Pm();
					if (Speed0 > VM9) {
						Ball.m_Speed0 *= VM9 / Speed0;
					}
					m_Dg_OutofControl = (StrongPerpendicularity.Norme().GetFloatChecked() * 3.6f) / es_Outfit_Precision;
				}
				// This is a crowd reaction score. Each listed condition adds or removes a point,
				// and at least 4 points offline or 5 online are needed before a random roll
				// against Left.
				if (m_pCourt.m_Match != 0 && !Ball.OnReturnOfServe()) { // Increment Attitude and WAHAHAHAHAHA screen
					var Player1 = m_pCourt.m_Player[Sc.Opponent];
					var Lion = (Player1.m_Inertia.x.Abs() / Player1.GetMaxSpeed());
					var Acc = (Sc.UseAcceleration || Sc.StrikeType == EStrikeType.e_Strike_DropShot || Sc.Stance == EStrikeStance.e_SS_Smash || m_StrikeControl == EStrikeControl.e_Acceleration || m_StrikeControl == EStrikeControl.e_AttackLob);
					int Cond = 0;
					SPointTF v2;
					// (m_Num & 1) ^ 1 selects the opposing team, whose doubles flag picks the
					// wider or narrower lane.
					CTooFloat LaneWidth = (m_pCourt.m_DoubleTeam[(m_Num & 1) ^ 1]) ? CCourt.es_GroundLaneOutside : CCourt.es_GroundLaneInside;
					ComputeOpponentGoodPos(Sc);
					Player1.GetInertiaPos(out v2, true);
					var Left = (Sc.OpponentGood.x.Abs() / LaneWidth);
					Cond += (Sc.RelativeRunSpeed > CTF.Pc(es_SafeStrikeHeight)) ? 1 : 0;
					Cond += (Sc.RelativeRunSpeed > CTF.Pc(45) + (m_pCourt.m_NetworkGame ? CTF.Pc(es_AimRunGoodDist) : CTF.m_0)) ? 1 : 0;
					Cond += (Acc) ? 1 : 0;
					Cond += (x.Abs() > LaneWidth * 90.Pc()) ? 1 : 0;
					Cond += (Lion > CTF.Pc(es_RacketLenghtAfterSweetSpot) + (m_pCourt.m_NetworkGame ? 35.Pc() : CTF.m_0)) ? 1 : 0;
					Cond += (CMath.Abs(Sc.OpponentGood.x - v2.x) > 600) ? 1 : 0;
					Cond += (CMath.Abs(Sc.OpponentGood.x - v2.x) > 450) ? 1 : 0;
					Cond -= (CMath.Abs(Sc.OpponentGood.x - v2.x) < 350) ? 1 : 0;
					Cond += (CMath.Abs(y) < 1189 && Ball.m_NbRebound != 0) ? 1 : 0;
					Cond -= (Sc.Wx != 0 && Sc.Wz == 0) ? 1 : 0;
					var Rnd = CGameTe.RandomF();
					if (Cond >= ((m_pCourt.m_NetworkGame) ? 5 : 4)) {
						Left *= CTooFloat.Max(Sc.RelativeRunSpeed, Lion) + CTF.Pc(es_RacketLenghtAfterSweetSpot);
						Left *= CTooFloat.Max(CTF.Pc(80), CMath.Abs(Sc.OpponentGood.x - v2.x) / 400);
						if (Acc) {
							if (!m_pCourt.m_NetworkGame) {
								Left *= CTF.Pc(125);
							}
						} else {
							Left *= CTF.Pc(60);
						}
						// Crowd attitude over 100 scales the chance, clamped between the two
						// constants. A roll below Left, with Left above a minimum, schedules the
						// crowd sound.
						Left *= CMath.Clamp((CTooFloat)(m_pCourt.m_CrowdAttitude / 100), es_BodyRotationSpeed.Pc(), es_RacketSize.Pc());
						if (Left > es_RacketLenghtAfterSweetSpot.Pc() && Rnd < Left) {
							m_pCourt.m_CrowdWahaTime = CGameTe.m_CurrentTime + 125 + es_RacketSize * Rnd / Left;
							m_pCourt.m_CrowdWahaVol = 1;
						}
					}
				} // end Increment Attitude and WAHAHAHAHAHAH screen
			}
		}
		// Drop shots have their spin bounded for the skill and replaced by a drop-shot spin scaled
		// by hand talent.
		if (Sc.StrikeType == EStrikeType.e_Strike_DropShot) {
			var Spin = Sc.Wz;
			var Spin2 = Sc.Wx;
			BoundSpin(ref Spin2, ref Spin, Sc.SkillNum);
			Ball.SetSpin(0, -Spin2 * m_Talent[(int)ETalent.e_Hand], true, ESpinMode.e_Spin_DropShot);
		}
		if (!DisableFire) {
			int Sw;
			if (m_Info.Soul == ESoul.e_AI) {
				Sw = -1;
			} else {
				// Sweet spot grading is 0 below 5 × scale, 1 below 60 × scale and 2 above that. AI
				// strikes are reported as -1.
				Sw = ((Sc.SweetSpotCoeff < 5 * Sc.SweetSpotScale) ? 0 : (Sc.SweetSpotCoeff < 60 * Sc.SweetSpotScale) ? 1 : 2);
			}
			if (ForcedError == EForcedError.e_FE_CountAsWinnerForOpponent) {
				// The opponent credited with the winner is the player in m_Last[0].
				var PlayerOpp = m_pCourt.m_Player[m_pCourt.m_Last[0]];
				PlayerOpp.m_ForcedError = EForcedError.e_FE_CountAsWinner;
			}
			m_ForcedError = ForcedError;
			// Preparation time is passed in thousandths, for example 0.35 becomes 350.
			m_pCourt.LastStrike(this, Anim2stat(Sc.Anim), m_StrikeControl, Sw, 1, (m_PreparationTime * 1000).GetInt(), y.GetInt(), Sc.ShoulderHeightAcceleration);
			m_LastStrikeBeforeRebound = (Ball.m_NbRebound == 0);
			Ball.PreRebound(true);
		} else {
			Ball.PreRebound(false);
			Ball.m_NbRebound++;
		}
		m_Dg_WantedSpeed = Sc.Speed.GetFloatChecked();
		if (CGameTe.m_pShowStrikeSpeed.GetBool()) {
			if (CGameTe.m_pMph.GetBool()) {
				// The last speed is converted with 0.621 and rounded by adding 0.5 before
				// truncation.
				CGameTe.PrintInfoDirect("{0} mph", (int)(m_pCourt.m_LastSpeed.GetFloatChecked() * .621f + .5f));
			} else {
				CGameTe.PrintInfoDirect("{0} km/h", (int)(m_pCourt.m_LastSpeed.GetFloatChecked() + .5f));
			}
		}
		// Prediction runs skip publishing strike data. In dev mode, extra detail goes into the ini
		// section, and DeltaPrecision shows "--" when there is no previous precision.
		if (!m_pCourt.m_Prediction) {
			var StrikeSpeed = Mathf.Round(m_pCourt.m_LastSpeed.GetFloatChecked() * (CGameTe.m_pMph.GetBool() ? .621f : 1));
			CGameTe.m_pStrikeSpeed.SetValue(StrikeSpeed);
			m_pStrikeSpeed.SetValue(StrikeSpeed);
			CTooIni.CSection sectOption = (CToo.m_Ini.FindSection(m_pStrikeSpeed.m_pSectionName));
			sectOption.SetValue("StrikeSpin", (int)m_pCourt.m_Ball.m_Spin0.Norme());
			if (CGameSys.m_pDevMode.GetBool()) {
				sectOption.SetValue("StrikeHeight", (int)m_pCourt.m_Ball.m_Origin.z);
				sectOption.SetValue("StrikeY", (int)m_pCourt.m_Ball.m_Origin.y.Abs() - 1189);
				sectOption.SetValue("StrikeDiff", (int)(m_Dg_BallDifficulty * es_Outfit_Precision));
				sectOption.SetValue("StrikeSpot", (int)(m_Dg_SweetSpotCoeff * es_Outfit_Precision));
				sectOption.SetValue("StrikeID", m_StrikeControlId);
				sectOption.SetValue("StrikeName", m_Dg_StrikeName[(int)m_StrikeControl]);
				sectOption.SetValue("Precision", (int)(Sc.PrecisionFromPreparation * 100));
				if (m_PrevPrecision != 0) {
					sectOption.SetValue("DeltaPrecision", (int)((Sc.PrecisionFromPreparation - m_PrevPrecision) * 100));
				} else {
					sectOption.SetValue("DeltaPrecision", "--");
				}
			}
		}
		// Out of control
		SPointTF OldInertiaPosition;
		GetInertiaPos(out OldInertiaPosition, false);
		// Past es_RacketSize from y = 0, the striker is pushed back along m_Side by an amount that
		// grows with the outgoing y speed and drops with incoming speed. Smashes halve it.
		if (CMath.Abs(OldInertiaPosition.y) > es_RacketSize) {
			var v7 = Sc.SpeedIn * 2778.Pc();
			var v8 = CMath.Max(0, (Ball.m_Speed0.y.Abs() - 1000 - v7 * 160.Pc()) / 2000);
			v8 = (CMath.Sqrt(v8) * 125.Pc() + Ball.m_Speed0.y.Abs() * 60.Pmo() + 100.Pc()) * m_Side;
			if (Sc.Stance == EStrikeStance.e_SS_Smash) {
				v8 >>= 1;
			}
			m_Inertia.y -= v8;
		}
		// END Out of control
		// Tired - Reset smoke after last acceleration
		if (Sc.UseAcceleration) {
			// Each accelerated strike spends AccelerationTiringScale. Smoke plays at the contact
			// point once a fatigable player is tired, or a non-fatigable one drops below one
			// acceleration.
			m_NbAcceleration -= 1 * Sc.AccelerationTiringScale;
			if ((m_Info.Fatiguable && m_Tiredness) || (!m_Info.Fatiguable && m_NbAcceleration < 1)) {
				if (!m_pCourt.m_Prediction) {
					m_AccelerationSmoke.SetPos(Ball.m_Origin);
					m_AccelerationSmoke.SetActive(true);
					m_AccelerationSmokePP.Clear();
					m_AccelerationSmokePP.Play();
					m_LastAccelerationTime = CGameTe.m_CurrentTime;
				}
			}
			if (!DisableFire) {
				Tiring(ETiredness.e_TN_Acceleration, Sc.AccelerationTiringScale * (1 + Sc.PowerMinusStaminaAndStrength / 2));
			}
		} else if (!DisableFire) {
			// Normal strike tiredness starts at 1. Offensive baseliners add a share for difficulty
			// and for plain action shots. Heavy Wz and power beyond stamina and strength add more.
			CTooFloat TiredRate = 1;
			if (Is(EPlayStyle.e_OffensiveBaseliner)) {
				TiredRate += 35.Pc() * CMath.Sqrt(Sc.BallDifficulty);
				if (m_Fire == (int)EInput.e_Fire_Action && Sc.Stance == EStrikeStance.e_SS_Normal) {
					TiredRate += es_MinPassWidth.Pc();
				}
			}
			TiredRate += CMath.Max(0, (Sc.Wz - 90 * es_BodyRotationSpeed.Pc()) / 45) / 2 + Sc.PowerMinusStaminaAndStrength / 4;
			Tiring(ETiredness.e_TN_NormalStrike, TiredRate);
		}
		// Sound and grunt pan come from x divided by 16. Grunts need a played hit sound, no
		// volley, and a control below e_EndOfGrunts.
		bool StrikeSound = (m_pCourt.PlaySound(m_Num, true, ESoundTe.e_Snd_hit, (int)(Ball.x.GetFloatChecked() / 16f)) != ESoundTe.es_None);
		if (m_Grunt != -1 && StrikeSound && m_InfoBnk.GruntFrequency > 0 && Sc.Stance != EStrikeStance.e_SS_Volley && (int)m_StrikeControl < (int)EStrikeControl.e_EndOfGrunts) {
			// Grunt frequency 3 always grunts. Frequency 2 also grunts on fast runs, control 0 or
			// attack lobs. Any frequency of 1 or more grunts on accelerations and attack lobs.
			if (m_InfoBnk.GruntFrequency == 3 ||
				(m_InfoBnk.GruntFrequency == 2 && (Sc.RelativeRunSpeed > es_SafeStrikeHeight.Pc() || (int)m_StrikeControl == 0 || m_StrikeControl == EStrikeControl.e_AttackLob)) ||
				(m_InfoBnk.GruntFrequency >= 1 && (Sc.UseAcceleration || m_StrikeControl == EStrikeControl.e_Acceleration || m_StrikeControl == EStrikeControl.e_AttackLob))) {
				m_pCourt.EnqueueGrunt(m_Grunt, (int)(x.GetFloatChecked() / 16f));
			}
		}
		if (!DisableFire) {
			if (m_Info.Soul == ESoul.e_AI) {
				GetInertiaPos(out m_Good, true);
				ClearKnowGoodPos();
			}
			// In doubles, the partner (m_Num ^ 2) drops any pending strike plan, and a partner
			// still before its strike is moved to after.
			if (m_pCourt.m_DoubleTeam[m_Num & 1]) {
				CPlayer apBis = m_pCourt.m_Player[m_Num ^ 2];
				apBis.m_LastStrikeControl = EStrikeControl.e_None;
				apBis.m_FutureAnim = EAnimation.es_None;
				apBis.m_pBallGoodStep = null;
				apBis.AtGoodPos(false);
				if (apBis.m_Striking == EStrikePhase.e_Before) {
					apBis.m_Striking = EStrikePhase.e_After;
				}
				if (m_Info.Soul == ESoul.e_Human) {
					// A human striking near the middle sends its good position to the side away
					// from the partner.
					if (CMath.Abs(x) < 100) {
						m_Good.x = apBis.x < 0 ? es_DoubleGoodX : -256;
					} else {
						m_Good.x = x;
					}
				}
				// An AI striker with a human partner always takes the side away from the partner.
				// An AI partner recomputes its own position and delays its thinking.
				if (m_Info.Soul == ESoul.e_AI && apBis.m_Info.Soul == ESoul.e_Human) {
					m_Good.x = apBis.x < 0 ? es_DoubleGoodX : -256;
				} else if (apBis.m_Info.Soul == ESoul.e_AI) {
					apBis.GetInertiaPos(out apBis.m_Good, true);
					apBis.SetAiThinkDelay(EAiThinkDelay.e_AITD_DoublePartnerOnStrike);
				}
			}
		}
		// Index 46 in the format string takes m_Num, the last argument.
		if (CGameSys.m_pCurrent.m_LogGameplay >= es_RacketLenghtAfterSweetSpot && !m_pCourt.m_Prediction) {
			CPlayer ap0 = m_pCourt.m_Player[0];
			CPlayer ap1 = m_pCourt.m_Player[1];
			CPlayer ap2 = m_pCourt.m_Player[m_Num ^ 1];
			var MehS0 = ap0.m_Inertia.Norme().GetFloatChecked() * 3.6f;
			var MehS1 = ap1.m_Inertia.Norme().GetFloatChecked() * 3.6f;
			var DebugString = @"==> Hit by {46}
Spin: {0:f}; Preci: {1:f3}; BallDif: {2:f3}; Sweet: {3:f3}
SpeedIn: {4:f}; OoC: {5:f1}; Serve: {6:g}
SsId: {7:D}-{8} ; Speed: {9,2:f0} / {10,2:f0} ; Wz: {11:f}
Wanted: {12:f}; Got: {13:f}; Extra: {14:f1} / {15:f1}
MaxAcc/Spd: {16:f2} / {17,2:f1} ; {18:f2} / {19,2:f1}
Ax: {20:f}; Ay: {21:f}; Tx: {22:f}; Ty: {23:f}
Px: {24:f2}; Py: {25:f2}; PrepTime: {26:f2}
Gx: {27:f2}; Gy: {28:f2}; Gs: {29:D}
oPx: {30:f}; oPy: {31:f}; oGx: {32:f}; oGy: {33:f}
Ball: {34:f2} {35:f2} {36:f2} - {37:f2} {38:f2} {39:f2}
Racket: {40:f1} {41:f1}; Anim: {42:D} - {43:f1}; Scale: {44:f2}
CurveTopDist: {45}";
			Debug.LogFormat(DebugString,
				m_Dg_LastSpin,
				m_Dg_LastNbPrecisionFrame,
				m_Dg_BallDifficulty,
				m_Dg_SweetSpotCoeff,
				m_Dg_SpeedIn,
				m_Dg_OutofControl,
				m_Dg_LastService,
				m_StrikeControlId,
				m_Dg_StrikeName[(int)m_LastStrikeControl],
				MehS0,
				MehS1,
				ap0.m_Wjz.GetFloatChecked(),
				m_Dg_WantedSpeed,
				m_pCourt.m_LastSpeed.GetFloatChecked(),
				m_Dg_ExtraInfo,
				m_Dg_ExtraInfo2,
				ap0.m_MaxAccChk.GetFloatChecked(),
				ap0.m_MaxSpeedChk.GetFloatChecked(),
				ap1.m_MaxAccChk.GetFloatChecked(),
				ap1.m_MaxSpeedChk.GetFloatChecked(),
				m_Dg_x,
				m_Dg_y,
				Sc.AimX.GetFloatChecked(),
				Sc.TargetY.GetFloatChecked(),
				x.GetFloatChecked(),
				y.GetFloatChecked(),
				m_PreparationTime.GetFloatChecked(),
				m_Good.x.GetFloatChecked(),
				m_Good.y.GetFloatChecked(),
				m_GoodBallStep,
				ap2.x.GetFloatChecked(),
				ap2.y.GetFloatChecked(),
				ap2.m_Good.x.GetFloatChecked(),
				ap2.m_Good.y.GetFloatChecked(),
				Ball.x.GetFloatChecked(),
				Ball.y.GetFloatChecked(),
				Ball.z.GetFloatChecked(),
				Ball.m_Previous[0].Pos.x.GetFloatChecked(),
				Ball.m_Previous[0].Pos.y.GetFloatChecked(),
				Ball.m_Previous[0].Pos.z.GetFloatChecked(),
				m_RacketLeft.GetFloatChecked(),
				m_RacketRight.GetFloatChecked(),
				Sc.Anim,
				(StrikeSweetSpot(Sc.Anim).x.GetFloatChecked() * (int)m_Side),
				m_ScaleFromBaseHeight.GetFloatChecked(),
				Curve.TopDist,
				m_Num);
		}
		// Starting at the opponent's parity visits both members of that team. Opponent 1 gives
		// players 1 and 3.
		int Lazy = (Sc.Opponent & 1);
		for (; Lazy < 4; Lazy += 2) {
			CPlayer ap = m_pCourt.m_Player[Lazy];
			if (!DisableFire) {
				ap.ClearKnowGoodPos();
			}
			ap.ClearAiming();
			ap.SetPositionOnStrike();
		}
		// Every player stores a y projected along its inertia and may strike again from the next
		// frame.
		for (int i = 0; i < 4; i++) {
			CPlayer ap = m_pCourt.m_Player[i];
			ap.m_YonLastStrike = ap.y + ap.m_Inertia.y * es_BodyRotationSpeed;
			ap.m_DoNoStrikeBeforeFrame = 0;
		}
		// These resets finish the strike, so the next preparation starts from empty state. The
		// current control moves into m_LastStrikeControl.
		m_Wjx = m_Wjz = m_Vjx = 0;
		m_pCourt.ClearDangerZone();
		m_FutureAnim = EAnimation.es_None;
		m_LastStrikeControl = m_StrikeControl;
		m_StrikeControl = EStrikeControl.e_None;
		m_PreparationTime = 0;
		m_pBallGoodStep = null;
		m_ComboShot = EComboShot.e_CBS_None;
		m_ComboShotActivated = false;
		m_MaxHeight = m_MaxHeightFH;
		m_pCourt.m_CrowdAttitude += Sc.CrowdAttitude;
		// When the targeted opponent is not human, the trace check below is aimed at the human
		// striker or the human doubles partner instead.
		if (m_pCourt.m_Player[Sc.Opponent].m_Info.Soul != ESoul.e_Human) {
			if (m_Info.Soul == ESoul.e_Human) {
				Sc.Opponent = m_Num;
			} else if (m_pCourt.m_DoubleTeam[m_Num & 1] && m_pCourt.m_Player[m_Num ^ 2].m_Info.Soul == ESoul.e_Human) {
				Sc.Opponent = m_Num ^ 2;
			}
		}
		int PosTm = Sc.Opponent ^ 2;
		// A trace is created for a human receiver at e_HighlyTrained or above. It is also created
		// for such a doubles teammate when the target lies on the side opposite the striker.
		if ((m_pCourt.m_Player[Sc.Opponent].m_Info.Level >= (int)ELevel.e_HighlyTrained && m_pCourt.m_Player[Sc.Opponent].m_Info.Soul == ESoul.e_Human) ||
			(m_pCourt.m_DoubleTeam[Sc.Opponent & 1] && m_pCourt.m_Player[PosTm].m_Info.Soul == ESoul.e_Human && m_pCourt.m_Player[PosTm].m_Info.Level >= (int)ELevel.e_HighlyTrained && CMath.OppSign(Sc.TargetY, y))) {
			if (!m_pCourt.m_Prediction || m_AlwaysSurePred || m_Info.Soul != ESoul.e_Human) {
				Ball.CreateTrace(true);
			}
		}
		if (!DisableFire && CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress && !m_pCourt.m_Prediction) {
			CNetwork.Scoring(2); // Scoring that player has hit
		}
		RestoreInput();
		// This is the inverse of DisableFire: only a countable strike ends the service phase and
		// raises the strike count.
		if (m_pCourt.m_Match == 0 || (Ball.m_NbRebound < 2 && (int)Ball.m_Fault < 2)) {
			m_pCourt.m_ServicePhase = EServicePhase.e_SP_Finished;
			Ball.m_NbStrike++;
		}
		// The count is published even when it did not change.
		CGameTe.m_pStrikeCount.SetValue(Ball.m_NbStrike);
	}
}
