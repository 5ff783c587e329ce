/*
 * Drives a computer-controlled server through the serve and handles the player's per-animation
 * impact data and head tracking. ServiceAI runs once per call: while the court's service phase is
 * waiting, it times the waiting loop and starts the toss; once the phase has advanced, it calls
 * Serve every time, and within one window near the toss release it first picks the
 * serve-and-volley choice, aim (m_Vjx), spin (m_Wjx, m_Wjz) and the recovery target m_Good.
 * CalculatePersonalSweetspot poses the model in each stroke animation to fill the per-animation
 * impact bone data, the pelvis base pose and the m_OnImpact scales that GetBone, the IK weight
 * helpers and the FullBodyIK accessors read later. LookBall calls CalculateHeadDirection to ease
 * m_HeadRotationX and m_HeadRotationY toward the ball, then applies them on top of the neck and
 * head bones' current local rotations.
 */
using UnityEngine;

internal partial class CPlayer : CSkinEntity {
	internal void ServiceAI() {
		int Anim = (int)m_SpriteState.m_Anim;
		CTooFloat CurrentTime = m_SpriteState.m_CurrentTime;
		CBall	Ball = m_pCourt.m_Ball;


		// Any phase past waiting means the toss has started; this branch calls Serve on every call
		// and always returns, so the waiting logic below runs only before the toss.
		if (m_pCourt.m_ServicePhase > EServicePhase.e_SP_Waiting) {
			CPlayer Returner = m_pCourt.m_Player[m_pCourt.m_Returner];
			SStrikeContext Sc = m_Sc;

			// The shared strike context m_Sc is reset for serving and aimed at the current
			// returner on every call, before ComputeAI and Serve read it.
			InitStrikeContext(Sc, EStrikeContext.e_Serving);
			Sc.Opponent =  Returner.m_Num;
			ComputeAI();
			// The serve decisions are made only while the toss animation is within the last part
			// of a frame step before its m_InfoSup[0] time and while the phase value is below 4;
			// outside this window Serve is called without new choices.
			if ((Anim == (int)EAnimation.e_ServiceToss_2H) && (CurrentTime >= m_Anim[(int)EAnimation.e_ServiceToss_2H].m_InfoSup[0] - (CGameTe.m_SecondByFrame >> 1)) && ((int)m_pCourt.m_ServicePhase < 4)) {
				bool	Volley = false, SliceOn = false;

////////////// Serve & Volley Rate /////////////////////////////////////////////////////////////////////////////////////////////////////

				int	SurfaceToo;
				CTooFloat	ServiceNum, Distribution, SvVolleyRate, fKeepHitting;

				// Builds a blend factor fKeepHitting in 0..1 and a column index SurfaceToo from
				// the court speed: at or below CTF.Pc(-50) it is 0 in column 0, between that and 0
				// it rises linearly within column 0, and from 0 up to
				// CTF.Pc(es_HandBounceThrow_FrameAdvancePercent) it rises linearly within column
				// 1, then stays at 1.
				if (m_pCourt.m_SurfaceSpeed < CTF.Pc(-50)) {
					SurfaceToo = 0;
					fKeepHitting = (CTooFloat)(0);
				} else
					if (m_pCourt.m_SurfaceSpeed < (CTooFloat)(0)) {
						SurfaceToo = 0;
						fKeepHitting = (m_pCourt.m_SurfaceSpeed - CTF.Pc(-50)) / ((CTooFloat)(0) - CTF.Pc(-50));
					} else {
						SurfaceToo = 1;
						if (m_pCourt.m_SurfaceSpeed < CTF.Pc(es_HandBounceThrow_FrameAdvancePercent))
							fKeepHitting = (m_pCourt.m_SurfaceSpeed - (CTooFloat)(0)) / (CTF.Pc(es_HandBounceThrow_FrameAdvancePercent) - (CTooFloat)(0));
						else
							fKeepHitting = (CTooFloat)(1);
					}

				// Lerps between columns SurfaceToo and SurfaceToo + 1, so each style row of the
				// volley rate tables is read at indexes 0 to 2.
				if (m_pCourt.m_ServiceNum == (int)EServiceNum.Service_2nd) {
					SvVolleyRate = CMath.Lerp(m_StyleTo2ndServeVolleyRate[(int)m_InfoBnk.Style][SurfaceToo], m_StyleTo2ndServeVolleyRate[(int)m_InfoBnk.Style][SurfaceToo + 1], fKeepHitting);
					// For a second serve, the Distribution returned here scales the rate: the ramp
					// (Distribution - 140) / es_RacketExtraReachWhenRunningToTheSide is clamped to
					// 0..1, so Distribution at or below 140 leaves only the constant
					// CTF.Pc(es_RacketExtraReachWhenRunningToTheSide) factor.
					GetServiceSpeed((CTooFloat)1, out Distribution, out ServiceNum);
					SvVolleyRate *= CMath.Clamp((Distribution - ((CTooFloat)140))/(CTooFloat)es_RacketExtraReachWhenRunningToTheSide, CTF.m_0, CTF.m_1)*CTF.Pc(es_HandBounceThrow_FrameAdvancePercent) + CTF.Pc(es_RacketExtraReachWhenRunningToTheSide);
				} else {
					SvVolleyRate = CMath.Lerp(m_StyleTo1stServeVolleyRate[(int)m_InfoBnk.Style][SurfaceToo], m_StyleTo1stServeVolleyRate[(int)m_InfoBnk.Style][SurfaceToo + 1], fKeepHitting);
				}

				Volley = BalanceServeVolleyRate(ref SvVolleyRate);	// Updates the value of Volley

/////////////////////////////////////////////////////////////////////////////////////////////////

				CTooFloat Prec = GetAiLevel(m_LevelToServiceDistributionPow[m_pCourt.m_ServiceNum]);

/////////////////////////////////////////////////////////////////////////////////////////////////

				CTooFloat	ChairLateral;

				// ChairLateral mixes the gap between skills 8 and 6 with a term that grows as
				// skill 33 falls below 80; it is later used to shift Prec, the exponent that
				// shapes the lateral aim.
				ChairLateral = (m_Skill[8] - m_Skill[6])*CTF.m_1percent - CTF.Pm(4)*(CTooFloat)(80 - m_Skill[33]);
	
				// The lateral aim starts random, centred by subtracting
				// CTF.Pc(es_BodyRotationSpeed) and doubled; both spin components are cleared so
				// only the spin chosen below is set.
				m_Vjx = (CGameTe.RandomF() - CTF.Pc(es_BodyRotationSpeed))*2;
				m_Wjx = m_Wjz = 0;
				// Past the threshold, Prec moves against the sign of ChairLateral by ToBePow times
				// a factor that grows with |ChairLateral|; inside it, the lerp factor is the
				// signed ratio ChairLateral / threshold, so a negative ChairLateral gives a
				// negative ratio.
				CTooFloat ToBePow = Prec < CTF.Pc(es_SafeStrikeHeight) ? Prec*CTF.Pm(667) : CTF.Pc(es_RacketLenghtAfterSweetSpot);
				if (CMath.Abs(ChairLateral) > CTF.Pc(es_RacketLenghtAfterSweetSpot))
					Prec -= CMath.Sign(ChairLateral)*ToBePow*(CTF.m_1 - CTF.Pc(es_BodyRotationSpeed)*CTF.Pc(es_RacketLenghtAfterSweetSpot)/CMath.Abs(ChairLateral));
				else
					Prec -= CMath.Lerp(CTF.m_0, ToBePow/2, ChairLateral/CTF.Pc(es_RacketLenghtAfterSweetSpot));

				// Second serves pull a Prec below 1 halfway toward 1 (0.4 becomes 0.7), then may
				// flip the aim toward the opponent's wing.
				if (m_pCourt.m_ServiceNum == (int)EServiceNum.Service_2nd) {
					if (Prec < 1) {
						Prec = (Prec + 1)/2;
					}
					{
						CPlayer Opponent = m_pCourt.m_Player[Sc.Opponent];
						CTooFloat OpponentWing = GetOpponentWingRatio(Opponent);
						// The flip is considered only when the aim sign is opposite to
						// OpponentWing times the opponent's side; VolleyBonus changes the flip
						// chance from the gap between skills 31 and 6, remapped when negative, and
						// the chance is capped at CTF.Pc(85).
						if (m_Vjx*OpponentWing*Opponent.m_Side < 0) {
							CTooFloat VolleyBonus = ((m_Skill[31] - m_Skill[6])* es_CV_MaxMalus) / es_RacketLenghtAfterSweetSpot;	// + if Opponent is stronger
							if (VolleyBonus < (CTooFloat)0) {
								VolleyBonus = -(es_SafeStrikeHeight - 225 / (CTF.Pc(750) - VolleyBonus));
							}
							if (CGameTe.RandomF() < CMath.Min(CTF.Pc(85), CMath.Abs(OpponentWing) * CTF.Pc(es_SafeStrikeHeight + VolleyBonus))) {
								m_Vjx *= -1;
							}
						}
					}
				}

				// Raising the magnitude to the power Prec keeps the sign; for a magnitude below 1,
				// Prec under 1 pushes it outward and Prec over 1 pulls it inward, e.g. 0.25
				// becomes 0.5 with Prec 0.5 and 0.0625 with Prec 2.
				m_Vjx = CMath.Sign(m_Vjx)*CMath.Pow(CMath.Abs(m_Vjx), Prec);

				// When the aim sign disagrees with the ball's service side times the player's
				// side, the square root pushes a magnitude below 1 outward, e.g. 0.25 becomes 0.5.
				if (m_Vjx*Ball.m_ServiceSide*m_Side < 0) {
					m_Vjx = CMath.Sign(m_Vjx)*CMath.Sqrt(CMath.Abs(m_Vjx));
				}

///////////////////////// Spin ////////////////////////////////////////////////////////

				CTooFloat AccelDownTime;
				CTooFloat CoachingStrongPassale = GetCoaching(ECoachingValue.e_ServeSpin)*CTF.m_1percent;

				// This call sets ServiceNum again, and that value is what AccelDownTime is derived
				// from unless the first-serve path calls GetServiceSpeed once more.
				GetServiceSpeed(CTF.Pc(-50), out Distribution, out ServiceNum);

				if (m_pCourt.m_ServiceNum == (int)EServiceNum.Service_2nd) {
					CTooFloat BonusPassale = m_Skill[18]*CTF.m_1percent;
					// The three second-serve spin flags start from talents 6, 5 and 4;
					// topspin-slice is allowed only when |m_Vjx| is below CTF.Pc(90).
					bool AccelUpOn = (bool)m_Talent[6] && CMath.Abs(m_Vjx) < CTF.Pc(90);
					bool KeepTheBall = (bool)m_Talent[5];
					bool AccelDown = (bool)m_Talent[4];


					//		SurfaceSpeed: -ve = slow, +ve = fast

					if (m_pCourt.m_SurfaceSpeed < CTF.Pc(-30)) {
						// Slow Surface 
						AccelDown = false;
						// With no talent flag set, one coaching roll turns on both candidates at
						// once; the IsSpinningOn2ndServe checks below then leave at most one of
						// them.
						if (!AccelUpOn && !KeepTheBall && CoachingStrongPassale > CTF.m_0) {
							AccelUpOn = KeepTheBall = CGameTe.RandomF() < CoachingStrongPassale;
						}
						// Topspin-slice is checked first, with a lower third argument when it
						// competes with the other flag, and wins the tie by clearing it.
						if (AccelUpOn) {
							// Can't have both KeepTheBall & AccelUpOn
							AccelUpOn = IsSpinningOn2ndServe(CoachingStrongPassale, es_RacketExtraReachWhenRunningToTheSide, KeepTheBall ? 35 : 100);
							if (AccelUpOn) {
								KeepTheBall = false;
							}
						}
						if (KeepTheBall) {
							KeepTheBall = IsSpinningOn2ndServe(CoachingStrongPassale, 90, 100);
						}
					} else if (m_pCourt.m_SurfaceSpeed > CTF.Pc(es_SafeStrikeHeight)) {
						// Fast Surface 
						KeepTheBall = false;
						if (!AccelUpOn && !AccelDown && CoachingStrongPassale > CTF.m_0) {
							AccelUpOn = AccelDown = CGameTe.RandomF() < CoachingStrongPassale;
						}
						if (AccelUpOn) {
							// Can't have both AccelDown & AccelUpOn
							AccelUpOn = IsSpinningOn2ndServe(CoachingStrongPassale, es_RacketLenghtAfterSweetSpot, AccelDown ? es_SafeStrikeHeight : 100);
							if (AccelUpOn) {
								AccelDown = false;
							}
						}
						if (AccelDown) {
							AccelDown = IsSpinningOn2ndServe(CoachingStrongPassale, 80, 100);
						}
					} else {
						// Medium Surface 
						if (!AccelUpOn && !AccelDown && !KeepTheBall && CoachingStrongPassale > CTF.m_0) {
							// On medium courts the single coaching roll sets all three flags
							// together, so the competing branches below resolve them.
							AccelDown = AccelUpOn = KeepTheBall = CGameTe.RandomF() < CoachingStrongPassale;
						}
						// When both are set, one check decides whether either survives, and a
						// random draw then keeps only one of them.
						if (KeepTheBall && AccelDown) {
							// Can't have both KeepTheBall & AccelDown
							if (IsSpinningOn2ndServe(CoachingStrongPassale, es_RacketExtraReachWhenRunningToTheSide, AccelUpOn ? 40 : 100)) {
								AccelUpOn = false;
								if (CGameTe.RandomF() < CTF.Pc(es_BodyRotationSpeed)) {
									// Random for who gets it
									KeepTheBall = false;
								} else {
									AccelDown = false;
								}
							} else {
								KeepTheBall = AccelDown = false;
							}
						}else if (KeepTheBall) {
							KeepTheBall = IsSpinningOn2ndServe(CoachingStrongPassale, es_CV_MaxMalus, AccelUpOn ? es_RacketExtraReachWhenRunningToTheSide : 100);
							if (KeepTheBall) {
								AccelUpOn = false;
							}
						} else if (AccelDown) {
							AccelDown = IsSpinningOn2ndServe(CoachingStrongPassale, es_CV_MaxMalus, AccelUpOn ? es_RacketExtraReachWhenRunningToTheSide : 100);
							if (AccelDown) {
								AccelUpOn = false;
							}
						}
						if (AccelUpOn) {
							AccelUpOn = IsSpinningOn2ndServe(CoachingStrongPassale, 66, 100);
						}
					}
					// m_Fire stays set through Serve and is cleared right after it; the second
					// serve path uses 2, the first serve path 3, or 1 after a sliced volley serve.
					m_Fire = 2;
					// Only one spin kind is applied, in order: topspin-slice, then keep-the-ball
					// topspin, then a further random draw that allows slice only with talent 4.
					if (AccelUpOn) {
						m_Wjz = GetTopSpinRate(BonusPassale, CTF.Pc(90))+ GetTopSpinBase(BonusPassale);	// This is Topspin
						m_Wjx = GetSliceSpinRate(CTF.Pc(es_BodyRotationSpeed)) + es_RacketLenghtAfterSweetSpot;	// This is the Slice component
					} else if (KeepTheBall) {
						m_Wjz = GetTopSpinRate(BonusPassale, CTF.Pc(es_RacketSize)) + GetTopSpinBase(BonusPassale);	// This is Topspin
					} else if (AccelDown && CGameTe.RandomF() < CTF.Pc(es_CV_MaxMalus)) {
						SliceOn = (bool)m_Talent[4];
					}
					  
					// AccelDownTime uses the ServiceNum from the CTF.Pc(-50) speed query and later
					// reduces the aim scale.
					AccelDownTime = 5 + 8/ServiceNum;
				} else {
					bool	NoPassale = false;
					int	SortIndex, MinIndex;

					m_Fire = 3;
					// The three first-serve spin kinds get weights from court speed and talents 4,
					// 5 and 6; a zero weight removes that spin from consideration.
					m_ServeSpinSort[0].Spin = EServeSpin.e_Slice;
					m_ServeSpinSort[0].Weight = 0;
					m_ServeSpinSort[1].Spin = EServeSpin.e_Twist;
					m_ServeSpinSort[1].Weight = 0;
					m_ServeSpinSort[2].Spin = EServeSpin.e_Topspin;
					m_ServeSpinSort[2].Weight = 0;

					if (m_pCourt.m_SurfaceSpeed < CTF.Pc(-30)) {	// slow
						m_ServeSpinSort[0].Weight = 0;
						m_ServeSpinSort[2].Weight = (bool)m_Talent[5]? es_RacketExtraReachWhenRunningToTheSide:es_AimRunGoodDist;
						m_ServeSpinSort[1].Weight = (bool)m_Talent[6]? es_CV_MaxMalus:8;
					} else if (m_pCourt.m_SurfaceSpeed > CTF.Pc(es_SafeStrikeHeight)) {	// fast
						m_ServeSpinSort[0].Weight = (bool)m_Talent[4]? es_RacketExtraReachWhenRunningToTheSide:es_AimRunGoodDist;
						m_ServeSpinSort[2].Weight = 0;
						m_ServeSpinSort[1].Weight = (bool)m_Talent[6]? es_CV_MaxMalus:5;
					} else {	// medium
						m_ServeSpinSort[0].Weight = (bool)m_Talent[4]? es_CV_MaxMalus:1;
						m_ServeSpinSort[2].Weight = (bool)m_Talent[5]? es_RacketLenghtAfterSweetSpot:5;
						m_ServeSpinSort[1].Weight = (bool)m_Talent[6]? es_RacketExtraReachWhenRunningToTheSide:es_AimRunGoodDist;
					}

					// Sorts the three entries by weight, highest first: each pass swaps any later
					// entry with a strictly larger weight into SortIndex, so equal weights keep
					// their order.
					for (SortIndex = 0; SortIndex < 3; SortIndex++) {
						for (MinIndex = SortIndex + 1; MinIndex < 3; MinIndex++) {
							if (m_ServeSpinSort[MinIndex].Weight > m_ServeSpinSort[SortIndex].Weight) {
								EServeSpin Spin = m_ServeSpinSort[MinIndex].Spin;

								// Swap spins
								m_ServeSpinSort[MinIndex].Spin = m_ServeSpinSort[SortIndex].Spin;
								m_ServeSpinSort[SortIndex].Spin = Spin;

								// Swap weights
								int Weight = m_ServeSpinSort[MinIndex].Weight;
								m_ServeSpinSort[MinIndex].Weight = m_ServeSpinSort[SortIndex].Weight;
								m_ServeSpinSort[SortIndex].Weight = Weight;
							}
						}
					}

					// Check which spin is viable
					SortIndex = 0;
					// Spins are tried from the highest weight down; the first zero weight ends the
					// search because every entry after it is zero too, and the first spin that
					// passes its check sets NoPassale and stops the loop.
					while (SortIndex < 3) {
						if (m_ServeSpinSort[SortIndex].Weight == 0) break;

						switch (m_ServeSpinSort[SortIndex].Spin) {
							case EServeSpin.e_Slice:
							// A spin is tried only if the player has its talent or wins a coaching
							// roll; for a volleyer a second, stricter slice check raises the
							// service speed setting to m_Fire = 1.
							if ((bool)m_Talent[4] || ((CoachingStrongPassale > CTF.m_0) && CGameTe.RandomF() < CoachingStrongPassale)) {

									if (Volley) {
										if (IsSclisingOn1stServe(70, es_AimRunGoodDist, 35, CoachingStrongPassale)) {
											NoPassale = SliceOn = true;
											if (IsSclisingOn1stServe(es_SafeStrikeHeight, es_BodyRotationSpeed, es_RacketExtraReachWhenRunningToTheSide, CTF.m_0)) {
												m_Fire = 1;
											}
										}
									} else {
										if (IsSclisingOn1stServe(45, es_AimRunGoodDist, 5, CoachingStrongPassale)) {
											NoPassale = SliceOn = true;
										}
									}
								}
								break;

							case EServeSpin.e_Twist:
							if ((bool)m_Talent[6] || ((CoachingStrongPassale > CTF.m_0) && CGameTe.RandomF() < CoachingStrongPassale)) {
									if (IsTwistOn1stServe(es_SafeStrikeHeight, es_AimRunGoodDist, 5, CoachingStrongPassale)) {
										CTooFloat SpinBonus = m_Skill[18]*CTF.m_1percent;
										m_Wjz = GetTopSpinRate(SpinBonus, CTF.Pc(90)) + GetTopSpinBase(SpinBonus);	// This is Topspin
										m_Wjx = GetSliceSpinRate(CTF.Pc(es_BodyRotationSpeed)) + es_RacketLenghtAfterSweetSpot;	// This is Slice component
										NoPassale = true;
									}
								}
								break;

							case EServeSpin.e_Topspin:
								if ((bool)m_Talent[5] || ((CoachingStrongPassale > CTF.m_0) && CGameTe.RandomF() < CoachingStrongPassale)) {
									if (IsTopspinOn1stServe(es_SafeStrikeHeight, 2, 1, CoachingStrongPassale)) {
										CTooFloat SpinBonus = m_Skill[18]*CTF.m_1percent;
										m_Wjz = GetTopSpinRate(SpinBonus, CTF.Pc(es_RacketSize)) + GetTopSpinBase(SpinBonus);	// This is Topspin
										NoPassale = true;
									}
								}
								break;
						}

						if (NoPassale) break;

						SortIndex++;
					}

					// m_Fire is still 3 unless the sliced volley check set 1, and then service
					// speed is queried again with 0, replacing ServiceNum before AccelDownTime
					// uses it.
					if (m_Fire == 3) {
						GetServiceSpeed((CTooFloat)0, out Distribution, out ServiceNum);
					}

					if (SliceOn) {
						m_Wjx = GetSliceSpinRate(CTF.Pc(es_RacketSize)) + es_RacketLenghtAfterSweetSpot;	// This is Slice
					}

					// First serve AccelDownTime is 2 / ServiceNum minus the ball radius, so it
					// shrinks as ServiceNum grows.
					AccelDownTime = (CTooFloat)2 / ServiceNum - CCourt.es_BallRadius;
				}

				// An 80-chance draw (CTF.Pc(80)) drops the slice and zeroes its spin when the aim
				// sign opposes the player's side times the hand talent.
				if (SliceOn && m_Vjx*m_Side*m_Talent[(int)ETalent.e_Hand] < 0 && CGameTe.RandomF() < CTF.Pc(80)) {
					SliceOn = false;
					m_Wjx = (CTooFloat)0;
				}

				int	PassTowards = GetCoaching(ECoachingValue.e_ServeAimLine);
				// Final aim scale: the inner lane width, plus the coaching aim line scaled by
				// CTF.Pc(es_SafeStrikeHeight), minus twice AccelDownTime.
				m_Vjx *= CCourt.es_GroundLaneInside + PassTowards*CTF.Pc(es_SafeStrikeHeight) - AccelDownTime*2;

				// Serve consumes the context, aim, spin and m_Fire set above, so every choice must
				// be made before this call.
				Serve(Sc);

				SetAiThinkDelay(EAiThinkDelay.e_AITD_Server);

				m_KnowGoodPos = EKnowGoodPos.e_KGP_Yes | EKnowGoodPos.e_KGP_GuessedFault;
				m_Fire = 0;

				// Sets the recovery target: a baseline stayer goes back to 1189 + m_BaseRallyDist
				// units on its own side, a volleyer moves to 350 units; doubles teams use a fixed
				// lateral offset on the serving side instead of the positioning routines.
				if(Volley == false) {
					m_Good.y = (CTooFloat)(1189 + m_BaseRallyDist) * m_Side;
					if (m_pCourt.m_DoubleTeam[ (m_Num&1) ]) {
						m_Good.x = (CTooFloat)(-256*m_Side*Ball.m_ServiceSide);
					} else {
						ComputeOpponentGoodPos(Sc);
						ComputePositioningMediane(Sc, false);
						// A singles baseline target comes from the opponent's expected position,
						// then gets up to ±20 units of random lateral jitter.
						m_Good.x += (CGameTe.RandomF() - CTF.Pc(es_BodyRotationSpeed))*40*m_Side;
					}
				} else {
					m_Good.y = (CTooFloat)(350*m_Side);
					if (m_pCourt.m_DoubleTeam[(m_Num & 1)]) {
						m_Good.x = -CCourt.es_GroundLaneOutside*CTF.Pc(es_BodyRotationSpeed)*m_Side*Ball.m_ServiceSide+m_Vjx/CTF.Pc(750)+Ball.m_Speed0.x/45;
						if (CMath.OppSign(m_Good.x, x)) {
							m_Good.x = (CTooFloat)(-50*m_Side*Ball.m_ServiceSide);
						}
					} else {
						m_Good.x = m_Vjx/5+Ball.m_Speed0.x/es_SafeStrikeHeight+es_SafeStrikeHeight*m_Side*Ball.m_ServiceSide;
					}
				}

				// The court keeps the volley choice for use after the serve.
				m_pCourt.m_ServeVolleying = Volley;
			} else {
				Serve(Sc);
			}

			return;
		}

		// Before the toss the waiting animation is queued; the toss starts when that loop is about
		// to end, or, with m_MinAiServiceTime below 0, while it is still before its m_InfoSup[0]
		// time.
		m_SpriteState.m_PendingAnim = EAnimation.e_ServiceWaiting;
		if (CurrentTime + CGameTe.m_SecondByFrame > m_Anim[(int)EAnimation.e_ServiceWaiting].m_TotalTimeTF || (m_MinAiServiceTime < 0 && CurrentTime <= m_Anim[(int)EAnimation.e_ServiceWaiting].m_InfoSup[0])) {
			// The toss also needs the point clock past m_MinAiServiceTime and a phase other than
			// none; on success the phase becomes started, the pending animation is cancelled and
			// the call returns.
			if (m_pCourt.m_PointTime > m_MinAiServiceTime && m_pCourt.m_ServicePhase != EServicePhase.e_SP_None) {
				m_pCourt.m_ServicePhase = EServicePhase.e_SP_Started;
				m_SpriteState.SetAnim3d(EAnimation.e_ServiceToss_2H, false, new CTooFloat(), EAnimation.e_Forehand);
				m_SpriteState.m_PendingAnim = EAnimation.es_None;
				return;
			}
		}
		// Within the one frame step after the m_InfoSup[2] time, and when CGameTe.Random(2)
		// returns 0, the waiting animation is restarted at a negative time of -m_InfoSup[1].
		if ((m_pCourt.m_ServicePhase < EServicePhase.e_SP_Started) && (m_MinAiServiceTime > 0 && CurrentTime >= m_Anim[(int)EAnimation.e_ServiceWaiting].m_InfoSup[2] && CurrentTime < m_Anim[(int)EAnimation.e_ServiceWaiting].m_InfoSup[2] + CGameTe.m_SecondByFrame && CGameTe.Random(2) == 0)) {
			m_SpriteState.SetAnim3d(EAnimation.e_ServiceWaiting, false, -m_Anim[(int)EAnimation.e_ServiceWaiting].m_InfoSup[1], EAnimation.e_Forehand);
		}
	}

	/// <summary>
	/// Recompute the distance between the player's center and "sweet spot" attached to animation.
	/// </summary>
	internal void CalculatePersonalSweetspot(bool AllNew) {
		// A handedness change marks the data dirty, recreates the plant-and-heel setup and,
		// through the OR below, counts as a scaling change too.
		var dirty = m_CSS_PrevLeftHanded != IsLeftHanded();
		this.m_CSS_PrevLeftHanded = IsLeftHanded();

		bool scalingChanged = !Mathf.Approximately(m_ScaleFromBaseHeight.GetFloatChecked(), m_CSS_PrevScaling);

		// The current animation and time are saved because the loop plays other animations on this
		// model; they are restored at the end.
		var currAnimTime = m_Animator.GetCurrentTime(false);
		var currAnim = m_Animator.m_CurrentAnim;
	
		// Create IK GameObject (if Plant & Heel setup is being used)
		if (dirty) {
			CreatePlantHeel();
		}

		scalingChanged |= dirty;

		///////////////////////////////////////////////////////////////////////////////////
		// Strike X
		if (m_pBoneSweetSpot != null) {
			// Only the call that started the shared stopwatch stops it, so nested timing keeps
			// running.
			bool Started = CToo.m_StopWatch.StartIfNeeded();
			double StartTime = CToo.m_StopWatch.GetElapsedMs();

			int CalculatedImpactBones = 0;
			int HandType = 0;
			CBone Hand = GetMainHandBone();
			CBone Racket = GetRacketBone();

			// The root transform is saved, then reset to identity scale, position and rotation and
			// activated, so sampled bone data does not depend on the player's placement; it is
			// restored after the loop.
			Vector3 SavedPosition = m_Obj.transform.localPosition;
			Vector3 SavedLocalScale = m_Obj.transform.localScale;
			Quaternion SavedLocalOrientation = m_Obj.transform.localRotation;
			m_Obj.transform.localScale = Vector3.one;
			m_Obj.transform.localPosition = Vector3.zero;
			m_Obj.transform.localRotation = Quaternion.identity;
			m_Obj.SetActive(true);

			// Set SpinePushOrAim
			if (m_AimIk != null) {
				m_LastSpineForward = GetLastSpineIkBone().transform.InverseTransformDirection(Vector3.forward);

				// By definition, a vector cannot be at the same time X, Y and Z:
				// either its biggest component is X, either its biggest component is Y, either its biggest component is Z
				// So, we have to identify which one has the biggest magnitude

				if (Mathf.Abs(m_LastSpineForward.x) > Mathf.Abs(m_LastSpineForward.y)) {	// x is biggest than y
					m_LastSpineForward = Mathf.Abs(m_LastSpineForward.x) > Mathf.Abs(m_LastSpineForward.z)/*biggest than z*/
						? new Vector3(1, 0, 0)	// X axis
						: new Vector3(0, 0, 1);	// Z axis
				} else {	// y is biggest than x
					m_LastSpineForward = Mathf.Abs(m_LastSpineForward.y) > Mathf.Abs(m_LastSpineForward.z)/*biggest than z*/
						? new Vector3(0, 1, 0)	// Y axis
						: new Vector3(0, 0, 1); // Z axis
				}
			}

			// Indexes 0 to 10 sample those stroke animations at m_InfoSup[0]; index 11 samples the
			// waiting animation at m_InfoSup[3] with the off hand plus an extra time, and index 12
			// samples the T-pose at m_InfoSup[0], still with the off hand set at index 11.
			for (int i = 0; i <= 12; i++) {	// Calculate the impact bones for all animations
				int v = i;

				float ExtraTimeOverBall = 0;

				if (i == 11) {
					v = (int)EAnimation.e_ServiceWaiting;
					Hand = GetOffHandBone();
					HandType = 3;
					ExtraTimeOverBall = CGameSys.m_SecondByFrame * es_MouseAimScaling * 0.01f;
				} else if (i == 12) {
					v = (int)EAnimation.es_TPose;
					HandType = 0;
				}

				EAnimation Anim = (EAnimation)v;
				// Only update for the T-pose, freshly loaded anims, when AllNew is set, or the idle anim after a scaling change
				if ((Anim == EAnimation.es_TPose) || m_AnimJustLoaded[v] || AllNew || (Anim == EAnimation.e_Idle && scalingChanged)) {
					// Don't bother get impact data info for anims the player doesn't use
					if ((v == (int)EAnimation.e_Forehand && (bool)m_Talent[32]) || (v == (int)EAnimation.e_Forehand_2H && !(bool)m_Talent[32]) || 
						(v == (int)EAnimation.e_Backhand && (bool)m_Talent[31]) || (v == (int)EAnimation.e_Backhand_2H && !(bool)m_Talent[31])) {
						continue;
					}
					// The index is clamped to at least 0 before reading m_Anim.
					var anim = m_Anim[Mathf.Max(0, v)];

					// PlayDirect plus Update(0) poses the skeleton at the sample time without
					// advancing it; BeforeAnim and AfterAnim bracket the update.
					BeforeAnim(false);
					m_Animator.PlayDirect(Anim, anim.m_InfoSup[HandType].GetFloatChecked() + ExtraTimeOverBall, 0);
					m_Animator.Update(0);
					AfterAnim(false);

					CalculatedImpactBones++;

					if (Anim == EAnimation.e_Idle) {
						// Save the "default" pelvis position, used by IK
						m_IK.m_PelvisBasePos = m_pBonePelvis.m_Transform.localPosition;
						m_IK.m_PelvisBaseRot = m_pBonePelvis.m_Transform.rotation;
						// The predicted court has its own player objects, so the pelvis base pose
						// is copied there when this court is not the render result.
						if (!m_pCourt.m_RenderResult) {	// Propagate to the predcourt player
							var predPlayer = CGameTe.m_pPredCourt.m_Player[m_Num];
							predPlayer.m_IK.m_PelvisBasePos = m_IK.m_PelvisBasePos;
							predPlayer.m_IK.m_PelvisBaseRot = m_IK.m_PelvisBaseRot;
						}
						if (scalingChanged) {
							// InvertHandScale is called twice around the plant-and-heel update, so
							// the hand scale is as it was once the update finishes.
							if (m_PlantHeel != null) {
								InvertHandScale();
								m_PlantHeel.ScalingUpdated(false, SavedLocalScale.y);
								InvertHandScale();
							}

							m_CSS_PrevScaling = m_ScaleFromBaseHeight.GetFloatChecked();
						}

					} else {
						// Each animation gets eight impact records, from pelvis up the spine and
						// arm to the racket sweet spot; each bone is stored with the previous one
						// in the list, and the pelvis with none.
						if (anim.m_Impact == null) {
							anim.m_Impact = new CAnim3D.SImpact[8];
						}

						var boneList = new Transform[] {
							m_pBonePelvis.m_Transform,
							m_pBoneSpine.m_Transform,
							m_pBoneUpperSpine.m_Transform.parent,
							m_pBoneUpperSpine.m_Transform,
							Hand.m_Transform.parent,
							Hand.m_Transform,
							Racket.m_Transform,
							m_pBoneSweetSpot.m_Transform
						};

						CAssert.Check(boneList.Length == 8, "Source Bone List for IK Bones doesn't have the correct number of bones");

						for (int b = 0; b < boneList.Length; b++) {
							anim.m_Impact[b].Set(boneList[b], b > 0 ? boneList[b - 1] : null);
						}
					}
				}
			}

			m_Obj.transform.localPosition = SavedPosition;
			m_Obj.transform.localScale = SavedLocalScale;
			m_Obj.transform.localRotation = SavedLocalOrientation;
			// Clearing the IK animation makes GetIkWeight return 0 until another animation is
			// chosen.
			m_CurrentAnimIK = EAnimation.es_None;

			// The scales copied into the m_OnImpact bones match the posed skeleton; pelvis, arm
			// and hand are copied only without a separate visible racket bone, the racket always.
			if (m_pBoneRacketVisible == null) {
				GetBone(EBoneOnImpact.e_Pelvis).localScale = m_pBonePelvis.m_Transform.localScale;
				GetBone(EBoneOnImpact.e_Arm).localScale = Hand.m_Transform.parent.localScale;
				GetBone(EBoneOnImpact.e_Hand).localScale = Hand.m_Transform.localScale;
			}
			GetBone(EBoneOnImpact.e_Racket).localScale = m_pBoneRacket.m_Transform.localScale;

			if (CalculatedImpactBones > 0) {
				double duration = CToo.m_StopWatch.GetElapsedMs() - StartTime;
				Debug.LogFormat("\tTime to calculate Impact Data x {0} P{1} = {2:0.00}ms\n", CalculatedImpactBones, m_Num, duration);
			}
			if (Started) {
				CToo.m_StopWatch.Stop();
			}
		} else {
			if (m_FullBodyIK != null) {
				Debug.LogErrorFormat("Error: there's a FullBodyIK attached, but no SweetSpot found (either coz not set in the Model.ini or coz not attached to the player's racket");
			}
		}

		// Restore animation
		if (currAnim != EAnimation.es_None) {
			// Replaying the saved animation at its saved time puts back the pose the sampling loop
			// replaced.
			m_Animator.PlayDirect(currAnim, currAnimTime, 0);
			m_Animator.Update(0);
		}

		// Clearing the just-loaded flags means later calls resample an animation only if it is
		// flagged again, if AllNew is set, or for the T-pose and a rescaled idle.
		System.Array.Clear(m_AnimJustLoaded, 0, m_AnimJustLoaded.Length);
	}

	/* -------------------------------------
	 * Head & Neck movement helper functions
	 */
	internal Vector3 GetNeckHeadFrontDir() {
		Vector3 NeckHeadDir;
		// m_HeadWorldAxisZ encodes the axis as |value| - 1 and the direction by its sign; for
		// example -2 gives (0, -1, 0) and 3 gives (0, 0, 1).
		if (m_HeadWorldAxisZ != 0) {
			// There's an override in the player's INI
			NeckHeadDir = Vector3.zero;
			NeckHeadDir[(Mathf.Abs(m_HeadWorldAxisZ) - 1)] = m_HeadWorldAxisZ > 0 ? 1 : -1;
		} else {
			// Default
			NeckHeadDir = m_DefaultNeckHeadFrontDir;
		}
		return NeckHeadDir;
	}

	/// <summary>
	/// Rotate head & neck by <p>BaseRotation</p> degrees plus the angles needed
	/// to look at the ball (assuming the player's rotation is this former angle)
	/// </summary>
	/// <param name="BaseRotation">The rotation given to the player's root bone =
	/// realRotation if m_HasAnimatedRoot, baseRotation otherwise</param>
	internal void CalculateHeadDirection(CTooFloat BaseRotation, float StepSpeed = 0, bool Force = false) {
		CBall ball = m_pCourt.m_Ball;
		float Dx = 0;
		float Dy = 0;
		bool ToTurn = false;

		if (!ball.m_Hidden) {
			// Head targets are computed only up to the end of a point, not just after this
			// player's own strike unless ball.m_Time has reached CTF.Pc(5), not after a second
			// bounce, and not for the server while serving; Force skips these tests.
			if (Force || (m_pCourt.m_GameState <= EGameState.e_GS_EndPoint	// meaning from E_GS_Serving to E_GS_EndPoint
					&& (m_Striking != EStrikePhase.e_After || ball.m_Time >= CTF.Pc(5))	// if strike, look elsewhere after
					&& ball.m_NbRebound < 2	// if > 1, look elsewhere
					&& !((m_pCourt.m_GameState == EGameState.e_GS_Serving) && (m_Num == (int)m_pCourt.m_Server))
				)) {

				if ((m_pBoneHead != null) && (m_pBoneNeck != null)) {
					float SweepCoeff = m_Talent[(int)ETalent.e_Hand].GetFloatChecked();
					Vector3 NeckHeadFrontDir = GetNeckHeadFrontDir();

					// head pos+tangents in local space
					Vector3 headPos, headTangent;
					GetPointInBone(m_pBoneHead, Vector3.zero, out headPos, false);
					GetPointInBone(m_pBoneHead, NeckHeadFrontDir, out headTangent, false);

					// neck pos+tangents in local space
					Vector3 neckPos, neckTangent;
					GetPointInBone(m_pBoneNeck, Vector3.zero, out neckPos, false);
					GetPointInBone(m_pBoneNeck, NeckHeadFrontDir, out neckTangent, false);

					// LookToBall returns the target angles in Dx and Dy and whether to sweep
					// sideways; without a target, Dx and Dy stay 0 so the head eases back to
					// neutral.
					ToTurn = m_pCourt.LookToBall(ref headPos, ref headTangent, ref neckPos, ref neckTangent, out Dx, out Dy, SweepCoeff);
					
					// Adjust head position as a function of the player's rotation
					CTooFloat DeltaRot = BaseRotation - m_Rotation;
					// The change in body rotation since the last call is added to the head yaw,
					// scaled by the hand talent, so the head partly turns with the body.
					m_HeadRotationY += DeltaRot.GetFloatChecked() * SweepCoeff * Mathf.PI / 2048;
				}
			}
		}

		// Tweak the actual performed delta angle to keep the same behaviour at higher (or lower) frame rates
		int RealRotStepCount = m_pCourt.m_FinalPred ? m_pCourt.m_NbLagFrame / 2 + 1 : 1;
		float HeadMaxRotSpeed = 3 * Mathf.Deg2Rad;	// 3 degrees per frame
		if (StepSpeed != 0) {
			HeadMaxRotSpeed *= StepSpeed;
		}

		// Approach the target angle using HeadMaxRotSpeed
		for (int i = 0; i < RealRotStepCount; i++) {
			// The head moves only when it is more than 1.5 steps from the target; the step then
			// shrinks with the remaining distance but never below 0.2 steps, e.g. at 3 degrees per
			// step a 5 degree gap leaves 0.5 steps beyond the 1.5-step margin, so the head moves
			// 1.5 degrees.
			float rotDistance = Mathf.Abs(m_HeadRotationX - Dx) - HeadMaxRotSpeed*1.5f;
			
			if (rotDistance > 0) {
				float clampedRot = HeadMaxRotSpeed * Mathf.Clamp(rotDistance / HeadMaxRotSpeed, 0.2f, 1);
				m_HeadRotationX = Mathf.MoveTowards(m_HeadRotationX, Dx, clampedRot);
			}

			// Sweeping to side target
			if (ToTurn) {
				// While sweeping, the yaw is first snapped so it never lies beyond Dy on the
				// target's side, then eased like the tilt.
				if (Dy < 0) {
					m_HeadRotationY = Mathf.Max(Dy, m_HeadRotationY);
				} else if (Dy > 0) {
					m_HeadRotationY = Mathf.Min(Dy, m_HeadRotationY);
				}
			}

			// same for y axis
			rotDistance = Mathf.Abs(m_HeadRotationY - Dy) - HeadMaxRotSpeed*1.5f;

			if (rotDistance > 0) {
				float clampedRot = HeadMaxRotSpeed * Mathf.Clamp(rotDistance / HeadMaxRotSpeed, 0.2f, 1);
				m_HeadRotationY = Mathf.MoveTowards(m_HeadRotationY, Dy, clampedRot);
			}
		}
	}

	// Rotate the neck & head to look at the ball
	internal void LookBall() {
		// Early out if skipping, if the game isn't running, or if an aim IK drives the spine
		if (CGameTe.m_SkippingTo != ESkippingDemoPlay.e_SDP_None || !CGameTe.m_RunGame || m_AimIk != null) return;

		// A replay bit per player number marks heads already computed during prediction; the
		// others are recomputed with Force so the game state tests are skipped.
		if (CGameTe.m_Replay.m_Playing) {
			var is_part_of_prediction = (CGameTe.m_Replay.m_HeadDirectionCalculated & (1 << m_Num)) != 0;
			if (is_part_of_prediction) {
				// Head direction is already calculated for this player
				return;
			}

			CalculateHeadDirection(m_Rotation, Time.deltaTime / CGameSys.m_SecondByFrame, true);
		} else {
			// Update the Head rotation in steps that match the realtime vs gametime ratio
			CalculateHeadDirection(m_BaseRotation, Time.deltaTime / CGameSys.m_SecondByFrame);
			// Storing the rotation now makes the next call's body turn delta cover just this
			// frame.
			m_BaseRotation = m_Rotation;

			if (m_pCourt.m_FinalPred && m_pCourt.m_NbLagFrame != 0) {
				// Interpolate head rotation between the last known pos to the new one over
				// (NbLagFrame+5) Frames - for exemple, if Nb=8, Ratio will be equal to 5/13.
				// NbLagFrame must have been computed before this function is called
				float InterpRatio = 5f / (m_pCourt.m_NbLagFrame + 5);

				m_HeadRotationX = Mathf.Lerp(m_PrevPredHeadRotX, m_HeadRotationX, InterpRatio);
				m_HeadRotationY = Mathf.Lerp(m_PrevPredHeadRotY, m_HeadRotationY, InterpRatio);
			}
		}

		// Apply the rotation
		////////////////////////////
		if (m_HeadRotationX == 0 && m_HeadRotationY == 0) {
			
			return;	// Nothing to rotate - happens at Init
		}

		// The deltas are applied on top of the bones' current local rotations, so each call
		// expects the pose freshly written by the animator, and repeated calls would stack.
		Vector3 DeltaNeckRot = Vector3.zero;
		Vector3 DeltaHeadRot = Vector3.zero;

		if (m_HeadWorldAxisX != 0) {
			// Left or right tilt (degrees)
			var tilt = 57.29578f * m_HeadRotationX;
			DeltaHeadRot[Mathf.Abs(m_HeadWorldAxisX) - 1] = m_HeadWorldAxisX < 0 ? -tilt : tilt;
		}

		// Split the turn: half on the neck, the head gets the neck's half plus its own
		if (m_HeadWorldAxisY != 0) {
			// Left or right turn (degrees)
			var turn = 57.29578f * m_HeadRotationY * 0.5f;
			DeltaNeckRot[Mathf.Abs(m_HeadWorldAxisY) - 1] = m_HeadWorldAxisY < 0 ? -turn : turn;
		}

		var NeckRotationDelta = Quaternion.Euler(DeltaNeckRot);
		var HeadRotationDelta = Quaternion.Euler(DeltaHeadRot);

		m_pBoneNeck.m_Transform.localRotation = NeckRotationDelta * m_pBoneNeck.m_Transform.localRotation;
		// The head's rotation is also multiplied by the neck delta.
		m_pBoneHead.m_Transform.localRotation = NeckRotationDelta*HeadRotationDelta*m_pBoneHead.m_Transform.localRotation;
	}

	/// <summary>
	/// Indexed by EBoneOnImpact; the scales on these transforms are the ones copied in
	/// CalculatePersonalSweetspot.
	/// </summary>
	internal Transform GetBone(EBoneOnImpact EBoneOnImpact) {
		// Get bone from array filled in within CalculatePersonalSweetspot()
		return m_OnImpact[(int)EBoneOnImpact];
	}

	internal float GetIkWeight(float DeltaTime, float Scale = 1.0f) {
		if (!m_IK.m_ActiveOnPreviousFrame) return 0;

		if (m_CurrentAnimIK == EAnimation.es_None) {
			if (!m_IkAnimWarned) {
				Debug.LogWarning("Warning: IK Anim is None !\n");
			}
			return 0;
		}

		var anim = m_Anim[(int)m_CurrentAnimIK];
		float timeOnFrame = 0;

		// Without a known frame count, weight falls off with the gap between the point clock and
		// the impact time, e.g. a 0.05 gap with DeltaTime 0.2 gives 0.75; with one, 3 frames at
		// 1/60 over min(0.2, m_InfoSup[0]) = 0.2 also gives 0.75.
		float weight = (m_NbFrameToStrike == es_FTS_Unknown)
			? 1 - Mathf.Abs(m_pCourt.m_OverallPointTime - m_IK.m_TimeOnImpact + timeOnFrame*CGameSys.m_SecondByFrame)/DeltaTime  // 0 for 100%
			: 1 - (m_NbFrameToStrike * CGameSys.m_SecondByFrame) / Mathf.Min(DeltaTime, anim.m_InfoSup[0].GetFloatChecked());	// 0 for 100%
		// The result is clamped to 0..1 after scaling, then reduced by the IK global lowering
		// weight.
		return Mathf.Clamp01(weight*Scale) * (1-m_IK.m_LowerGlobalWeight);
	}

	internal float GetAfterImpactIkWeight(float DeltaTime, float Scale = 1.0f) {
		// After impact the weight falls twice as fast, e.g. a 0.05 gap with DeltaTime 0.2 gives
		// 0.5, and it is 0 whenever the frame count to strike is known.
		float weight = (m_NbFrameToStrike == es_FTS_Unknown)
			? 1 - Mathf.Abs(m_pCourt.m_OverallPointTime - m_IK.m_TimeOnImpact) / (DeltaTime*0.5f)
			: 0;

		return Mathf.Clamp01(weight * Scale) * (1 - m_IK.m_LowerGlobalWeight);
	}

	/// <summary>
	/// These accessors need m_FullBodyIK set; off hand is always the left arm chain and main hand
	/// always the right arm chain, whatever the player's handedness.
	/// </summary>
	internal RootMotion.FinalIK.IKMappingLimb GetOffHandLimbMapping() {
		RootMotion.FinalIK.FullBodyBipedChain chain = RootMotion.FinalIK.FullBodyBipedChain.LeftArm;
		return m_FullBodyIK.solver.GetLimbMapping(chain);
	}

	internal RootMotion.FinalIK.FBIKChain GetOffHandChain() {
		RootMotion.FinalIK.FullBodyBipedChain chain = RootMotion.FinalIK.FullBodyBipedChain.LeftArm;
		return m_FullBodyIK.solver.GetChain(chain);
	}

	internal RootMotion.FinalIK.FBIKChain GetMainHandChain() {
		RootMotion.FinalIK.FullBodyBipedChain chain = RootMotion.FinalIK.FullBodyBipedChain.RightArm;
		return m_FullBodyIK.solver.GetChain(chain);
	}

	internal RootMotion.FinalIK.IKEffector GetMainHandEffector() {
		RootMotion.FinalIK.FullBodyBipedEffector main = RootMotion.FinalIK.FullBodyBipedEffector.RightHand;
		return m_FullBodyIK.solver.GetEffector(main);
	}
}
