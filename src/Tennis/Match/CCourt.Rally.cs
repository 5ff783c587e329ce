partial class CCourt {
	/***********************************************************************************************************************************/
	internal void Rally() {
		// The ball is advanced before the receiving team is read, so every decision below in this
		// frame works from the ball's updated state.
		m_Ball.Curve();
		int team = BallGoToTeam();

		//double near player have to take decision about the object of our quest
		if (m_DoubleTeam[team] && m_HandleDouble) {
			if (m_Ball.m_ReboundStep[0] != -1) {
				if (m_GameState == EGameState.e_GS_Rally && m_ServicePhase >= EServicePhase.e_SP_BallGoDown) {
					// Partners on a team sit at indices team and team+2. The swap makes pot the
					// human whenever exactly one of them is human, so pPar is human only when both
					// are.
					int pot = team;
					int par = team + 2;
					if (m_Player[par].m_Info.Soul == ESoul.e_Human && m_Player[pot].m_Info.Soul == ESoul.e_AI)
						CToo.Swap(ref pot, ref par);

					CPlayer pPot = m_Player[pot];
					CPlayer pPar = m_Player[par];
					CAssert.Check(CMath.OppSign(pPot.x, pPar.x) || (pPot.m_Num&1) != 1 || CMath.Abs(pPot.y) < es_GroundBaseLine || CMath.Abs(pPar.y) < es_GroundBaseLine);
					// Cleared before deciding, so this block does not run again until the flag is
					// set once more.
					m_HandleDouble = false;
					if (pPar.m_Info.Soul != ESoul.e_Human) {
						CBall.CAll sStep = m_Ball.GetStep(m_Ball.m_TopStep[0], false);
						// When the top of the arc clears this height, both players are judged at
						// the service line on pot's side instead of at their own depth.
						bool setFetchNet = sStep.Pos.z > 275 /* netH+ballRadius*/;

						//which player is on the ball line
						CTooFloat xPot, xPar;
						// This is the slope dx/dy of the line from the ball's origin to its
						// rebound, and x at any depth is (y - origin.y)*slope + origin.x. For
						// example, origin (0,-1000) and rebound (500,1000) give a slope of 0.25,
						// so at y=600 the line is at x=400.
						CTooFloat oneOverDy = (m_Ball.m_ReboundPos.x - m_Ball.m_Origin.x) / (m_Ball.m_ReboundPos.y - m_Ball.m_Origin.y);
						xPot = ((setFetchNet ? es_GroundServiceLine*pPot.m_Side : pPot.y) - m_Ball.m_Origin.y)*oneOverDy + m_Ball.m_Origin.x;
						xPar = ((setFetchNet ? es_GroundServiceLine*pPot.m_Side : pPar.y) - m_Ball.m_Origin.y)*oneOverDy + m_Ball.m_Origin.x;
						// A player is on the ball line when that line crosses their depth on their
						// own half in x.
						bool isOnLinePot = CMath.SameSign(xPot, pPot.x);
						bool isOnLinePar = CMath.SameSign(xPar, pPar.x);

						//determine who is partner
						EForPartner forPartner = EForPartner.e_FP_DontKnow;
						bool isBeyondServicePot = CMath.Abs(pPot.y) >= es_GroundServiceLine;
						bool isBeyondServicePar = CMath.Abs(pPar.y) >= es_GroundServiceLine;
						bool containsAll = isBeyondServicePot && isBeyondServicePar;
						bool containsNone = !isBeyondServicePot && !isBeyondServicePar;
						// If only one player is past the service line, forPartner stays DontKnow
						// and neither the partner branch nor the pot branch below runs.
						if (containsAll || containsNone) {
							// Rebound position plus an eighth of the rebound speed, used as a
							// rough point the ball reaches after bouncing.
							SPointTF futurPos = new SPointTF( (CTooFloat)m_Ball.m_ReboundPos.x + (m_Ball.m_ReboundSpd.x>>3),
							                                  (CTooFloat)m_Ball.m_ReboundPos.y + (m_Ball.m_ReboundSpd.y>>3),
							                                  (CTooFloat)0);
							if (isOnLinePot && !isOnLinePar)
								forPartner = EForPartner.e_FP_No;
							else if (!isOnLinePot && isOnLinePar) {
								if (containsNone)
									forPartner = EForPartner.e_FP_Sure;
								else {
									if (CMath.OppSign(futurPos.x, pPar.x))
										forPartner = EForPartner.e_FP_Probably;
									else
										forPartner = EForPartner.e_FP_Sure;
							}	}

							// Fallbacks. With both players deep, the side of futurPos decides.
							// With both in front, the smaller x distance to the ball line decides.
							// A deep case that is still undecided uses the straight distance to
							// futurPos.
							if (forPartner == EForPartner.e_FP_DontKnow) {
								if (containsAll) {
									if (CMath.SameSign(futurPos.x, pPar.x)) {
										if (CMath.OppSign(futurPos.x, pPot.x))
											forPartner = EForPartner.e_FP_Sure;
									} else if (CMath.SameSign(futurPos.x, pPot.x))
										forPartner = EForPartner.e_FP_No;
								}
								if (containsNone) {
									CTooFloat distPot = CMath.Abs(xPot-pPot.x);
									CTooFloat distPar = CMath.Abs(xPar-pPar.x);
									if (distPot < distPar)
										forPartner = EForPartner.e_FP_No;
									else
										forPartner = EForPartner.e_FP_Sure;
								} else if (forPartner == EForPartner.e_FP_DontKnow) {
									CTooFloat distPot = (futurPos-pPot.m_Pos).Norme();
									CTooFloat distPar = (futurPos-pPar.m_Pos).Norme();
									if (distPot < distPar)
										forPartner = EForPartner.e_FP_No;
									else
										forPartner = EForPartner.e_FP_Sure;
						}	}	}

						if (forPartner == EForPartner.e_FP_Probably || forPartner == EForPartner.e_FP_Sure) {
							// A human pot is only moved on a Sure call, while an AI pot also moves
							// on Probably.
							if (pPot.m_Info.Soul == ESoul.e_AI || forPartner == EForPartner.e_FP_Sure) {
								pPot.AtGoodPos(false);
								if (pPot.m_Info.Soul == ESoul.e_AI) {
									// XOR of partner side and on-line flag: a partner at x<0 who
									// is on the line sends pot to +256, the other half.
									pPot.m_Good.x = (pPar.x < 0) ^ isOnLinePar ? -256 : 256;
									// The partner's x is mirrored only when it does not already
									// hold the e_KGP_Yes flag.
									if ((pPar.m_KnowGoodPos & EKnowGoodPos.e_KGP_Yes) == 0)
										pPar.m_Good.x = -pPot.m_Good.x;
									if (CMath.Abs(pPot.m_Good.y) > es_GroundServiceLine) {
										CTooFloat lowAngleAvershion = CPlayer.m_StyleToNetAversionBase[(int)(byte)pPot.m_InfoBnk.Style] + CPlayer.m_StyleToNetAversionRand[(int)(byte)pPot.m_InfoBnk.Style] * CGameTe.RandomF();
										// The chance to move up to y=540 falls as the shot's y
										// speed or the style's net aversion grows.
										if (CGameTe.RandomF() < es_Court_MaxX/(CMath.Abs(m_Ball.m_Speed0.y) + es_Court_MaxY + lowAngleAvershion*es_Net_PoleWidth))
											pPot.m_Good.y = 540 * pPot.m_Side;
						}	}	}	}
						else if (forPartner != EForPartner.e_FP_DontKnow) {
							pPar.AtGoodPos(false);
							pPar.m_Good.x = (pPot.x < 0) ^ isOnLinePot ? -256 : 256;
							if ((pPot.m_KnowGoodPos & EKnowGoodPos.e_KGP_Yes) == 0)
								pPot.m_Good.x = -pPar.m_Good.x;
							if (CMath.Abs(pPar.m_Good.y) > es_GroundServiceLine) {
								CTooFloat lowAngleAvershion = CPlayer.m_StyleToNetAversionBase[(int)(byte)pPar.m_InfoBnk.Style] + CPlayer.m_StyleToNetAversionRand[(int)(byte)pPar.m_InfoBnk.Style] * CGameTe.RandomF();
								if (CGameTe.RandomF() < es_Court_MaxX/(CMath.Abs(m_Ball.m_Speed0.y) + es_Court_MaxY + lowAngleAvershion*es_Net_PoleWidth))
									pPar.m_Good.y = 540 * pPot.m_Side;
						}	}
		}	}	}	}

		for (int doubleTeam = 0; doubleTeam < 2; doubleTeam++) {
			if (!m_DoubleTeam[doubleTeam])
				continue;

			int pot = doubleTeam;
			int par = doubleTeam + 2;
			if (m_Player[par].m_Info.Soul == ESoul.e_Human && m_Player[pot].m_Info.Soul == ESoul.e_AI)
				CToo.Swap(ref pot, ref par);

			CPlayer pPot = m_Player[pot];
			CPlayer pPar = m_Player[par];
			// This applies only to a human with an AI partner who has left e_Before and stands
			// further in y from the ball than an eighth of the ball's y speed.
			if (pPot.m_Info.Soul == ESoul.e_Human && pPar.m_Info.Soul == ESoul.e_AI && pPar.m_Striking != EStrikePhase.e_Before && CMath.Abs(pPar.y-m_Ball.y) > (CMath.Abs(m_Ball.m_Speed.y)>>3)) {
				bool setFetchNet = false;
				// Multiplying by m_Side puts both ends of the court on the same axis, so this
				// tests whether the human is more than 100 short of the ball.
				if (pPot.y*pPot.m_Side < m_Ball.y*pPot.m_Side - 100 && pPot.m_Inertia.y*pPot.m_Side < CTF.Pc(es_MaxCamBorder)) {
					if (m_Ball.m_ReboundStep[0] != -1 && m_Ball.m_NbRebound == 0 && CMath.OppSign(pPar.m_Good.x, m_Ball.m_ReboundPos.x))
						if (pPar.m_NbFrameToStrike == -125 || pPar.m_TimeLeftAfterReachBall <= 0) {
							pPar.m_Good.x = m_Ball.m_ReboundPos.x >= 0 ? 256 : -256;
							setFetchNet = true;
						}
				} else {
					// The human moving or pushing right from x>64 while the partner also targets
					// the right sends the partner left, and the reverse holds on the left.
					if (pPot.x > 64 && pPot.m_Inertia.x >= 0 && (pPot.m_Fire != 0 || pPot.m_Jx >= 0) && pPar.m_Good.x > 0) {
						pPar.m_Good.x = -256;
						setFetchNet = true;
					} else if (pPot.x < -64 && pPot.m_Inertia.x <= 0 && (pPot.m_Fire != 0 || pPot.m_Jx <= 0) && pPar.m_Good.x < 0) {
						pPar.m_Good.x = 256;
						setFetchNet = true;
				}	}
				if (setFetchNet) {
					// The known-position flag is cleared only while a first bounce is pending on
					// the partner's side and the new x lies on the rebound's half. Otherwise it is
					// set.
					if (m_Ball.m_GoSide*pPar.m_Side > 0 && m_Ball.m_ReboundStep[0] != -1 && m_Ball.m_NbRebound == 0 && pPar.m_Good.x*m_Ball.m_ReboundPos.x >= 0) {
						pPar.m_KnowGoodPos &= ~EKnowGoodPos.e_KGP_Yes;
					} else
						pPar.m_KnowGoodPos |= EKnowGoodPos.e_KGP_Yes;
					pPar.m_NbFrameToStrike = -125;
		}	}	}

		// The x limit for a ball going wide adds the outside lane for a double team heading to a
		// side, and the inside lane otherwise.
		int ballRadInRebound = es_BallRadiusInRebound.GetInt();
		if (m_Ball.m_GoSide != 0)
			ballRadInRebound += m_DoubleTeam[team] ? (int)es_GroundLaneOutside : (int)es_GroundLaneInside;
		else
			ballRadInRebound += (int)es_GroundLaneInside;
		// Before any bounce, rebound step index 1 is examined, and after one bounce index 0.
		int rebound = m_Ball.m_NbRebound == 0 ? 1 : 0;
		if (m_Match != 0 && m_ServicePhase == EServicePhase.e_SP_Finished && m_Ball.m_ReboundStep[rebound] != -1 && m_LastApplause == ESoundTe.es_None) {
			// Applause is considered once the ball has bounced, or while it is above z 40 and
			// moving out past the baseline or the side limit.
			if (	m_Ball.m_NbRebound != 0 ||
					(				(CMath.Abs(m_Ball.y) > es_GroundBaseLine && m_Ball.y * m_Ball.m_Speed.y > 0)
								 || (CMath.Abs(m_Ball.x) > ballRadInRebound && m_Ball.x * m_Ball.m_Speed.x > 0)) && m_Ball.z > 40
				 ) {
				// Time remaining until that rebound step, in the same units as m_Ball.m_Time.
				CTooFloat time = m_Ball.m_ReboundStep[rebound]*CGameTe.m_SecondByFrame - m_Ball.m_Time;
				CBall.CAll sStep = m_Ball.GetStep(m_Ball.m_ReboundStep[rebound], false);
				SPointTF goodPos = sStep.Pos;
				int doub;
				for (doub = 0; doub < (m_DoubleTeam[team] ? 2 : 1); doub++) {
					CPlayer pPot = m_Player[team + doub*2];
					// A player who is not at least es_MinY short of the ball stops the loop, which
					// cancels applause.
					if (pPot.y*pPot.m_Side + es_MinY >= m_Ball.y*pPot.m_Side)
						break;

					SPointTF inertia, gPos;
					gPos = new SPointTF(goodPos.x, goodPos.y, (CTooFloat)0);
					pPot.GetInertiaPos(out inertia, false);
					CTooFloat over;
					CTooFloat left = pPot.TimeLeftToGoThere(ref gPos, time, ref inertia, out over, CPlayer.ETimeLeftMode.e_TLM_Normal);
					// A player who can still get there with time left at or above CTF.Pc(-75) also
					// cancels applause.
					if (left >= CTF.Pc(-75))
						break;
				}
				// Applause plays only when every player of the team failed both tests.
				if (doub == (m_DoubleTeam[team] ? 2 : 1))
					Applause();
		}	}

		for (int pl = 0; pl < 4; pl++) {
			// Players are updated in reverse order when m_InvertPlayerOrder is set, the same order
			// AnimSprites uses.
			CPlayer pPot = m_Player[m_InvertPlayerOrder ? 3-pl : pl];
			if (pPot.m_Info.Soul == ESoul.e_None)
				continue;

			if (pPot.m_Info.Soul == ESoul.e_Human) {
				if (pPot.m_Fire != 0)
					pPot.AimHuman(true);
				else {
					pPot.m_KnowGoodPos &= ~(EKnowGoodPos.e_KGP_Yes|EKnowGoodPos.e_KGP_Maybe);
					// A combo lapses once the time since its last phase exceeds
					// es_MaxServePerMatch, and the three joystick values are zeroed only after a
					// strike has begun.
					if (CGameTe.m_CurrentTime - pPot.m_LastComboPhaseTime > es_MaxServePerMatch) {
						pPot.m_ComboShot = EComboShot.e_CBS_None;
						pPot.m_ComboShotActivated = false;
						if (pPot.m_Striking != EStrikePhase.e_Before)
							pPot.m_Vjx = pPot.m_Wjx = pPot.m_Wjz = CTF.m_0;
					}
					pPot.MoveHuman(EMoveMode.e_Normal, false);
				}
				pPot.CheckAnim();
			} else
				pPot.ComputeAI();
			// Every present player, human or AI, updates their racket after moving.
			pPot.Racket(false);
		}

		// Animations advance only after all players have moved this frame.
		AnimSprites();

		if (m_GameState == EGameState.e_GS_Rally)
			if (m_Ball.m_Fault >= EFault.e_InWallBeforeRebound || (m_Ball.m_NbRebound >= 2 && m_Match != 0 || m_Ball.IsRolling())) {
				// A wall hit before the rebound is checked again at the current position before
				// scoring.
				if (m_Ball.m_Fault == EFault.e_InWallBeforeRebound)
					m_Ball.CheckFault(ref m_Ball.m_Pos, true, true);
				EndPoint();
			}
	}

	/***********************************************************************************************************************************/
	internal void EndPoint(int ForceTeam = -1, bool CanDelay = true) {
		// A wall hit after the rebound is cleared here, so the point goes to the last striker's
		// team.
		if (m_Ball.m_Fault == EFault.e_InWallAfterRebound)
			m_Ball.m_Fault = EFault.e_None;
		int team;
		if (ForceTeam != -1)
			team = ForceTeam;
		else if ((m_CheatMode & ECheat.e_Cheat_WinAllPoint) != 0)
			team = 0;
		else {
			CPlayer pL = m_Player[m_Last[0]];
			// The last striker's team parity is flipped on a fault. For example, player 3 striking
			// with a fault gives 1^1, so team 0 wins.
			team = (pL.m_Num&1) ^ (m_Ball.m_Fault != 0 ? 1 : 0);
		}
		bool bAlreadyEnded = m_GameState == EGameState.e_GS_WaitRestart;
		// The wait time is kept only when delay is refused, the point had already ended and the
		// wait has not yet expired.
		if (CanDelay || !bAlreadyEnded || m_WaitTime < CGameTe.m_CurrentTime) {
			// The base wait grows with the applause sound played, and the result is written to the
			// ini file.
			m_WaitTime = (CGameTe.m_CurrentTime + es_Court_MaxY).GetInt();
			if (m_LastApplause == ESoundTe.e_Snd_app1)
				m_WaitTime += 500;
			else if (m_LastApplause == ESoundTe.e_Snd_app2)
				m_WaitTime += es_Court_MaxX;
			else if (m_LastApplause == ESoundTe.e_Snd_app3)
				m_WaitTime += 1500;
			CToo.m_Ini.SetValue("Intern", "NextPointTime", m_WaitTime);
		}
		m_GameState = EGameState.e_GS_WaitRestart;
		if (m_Match == 0)
			CGameTe.SetSkipping(ESkippingDemoPlay.e_SDP_None);
		Applause();

		// LET'S SCORE
		if (m_Match != 0)
			NewPoint(team, CanDelay);
		else {
			CountWinner(team);
			Scoring(team);
			m_RestMode = ERestMode.e_RM_Warmup;
			// In that demo mode, a winner that differs from m_DemoScoringTeam-1 returns here and
			// skips everything below.
			if (CGameSys.m_DemoMode == EDemoMode.e_DM_Besides) {
				CAssert.Check(m_DemoScoringTeam == team+1);
				if (m_DemoScoringTeam != team+1)
					return;
			}
			m_LastScoringTeam = team;
			if (m_WillSwapEnds != ESwapEnds.e_SE_None)
				SwapEnds();
		}

		// PLAYERS READY FOR THE NEW POINT
		m_ServicePhase = EServicePhase.e_SP_Finished;
		// Outside a match, players are placed for the next point.
		if (m_Match == 0) {
			for (int pl = 0; pl < 4; pl++) {
				CPlayer p = m_Player[pl];
				if (!m_DoubleTeam[pl&1])
					p.m_Good.x = 0;
				else {
					// team now holds the partner's index, since the winning team is no longer
					// needed.
					team = pl^2;
					if (m_Player[team].m_Info.Soul == ESoul.e_Human)
						p.m_Good.x = m_Player[team].x < 0 ? 256 : -256;
					else
						p.m_Good.x = (1-(pl&2))*256*p.m_Side;
				}
				p.m_Good.y = 1300 * p.m_Side;
				p.AtGoodPos(false);
				p.m_RacketLeft = p.m_RacketRight = (CTooFloat)50;
		}	}

		// DECREASE XPBOOST COUNT DOWN, UPDATE COACHING MALUS
		for (int pl = 0; pl < 4; pl++) {
			CPlayer p = m_Player[pl];
			if (p.m_Info.Soul == ESoul.e_None)
				continue;

			// The XP boost counts down once per point and clears its saved choice when it reaches
			// zero.
			if (p.m_XpBoostNbPoint > 0)
				if (--p.m_XpBoostNbPoint == 0) {
					p.m_XpBoost = 0;
					p.m_pInGameSection.SetValue("XpBoostChoice", 0d, CToo.m_Ini);
				}
			if (p.m_CoachingTemporaryMalus > 0)
				p.m_CoachingTemporaryMalus = CMath.Max(CTF.m_0, p.m_CoachingTemporaryMalus - CPlayer.es_CV_TemporaryMalusDropPerPoint);
		}

		// The deuce message is shown only outside a tie-break, with both scores at 3 and a
		// non-zero deuce count.
		if (m_NbDeuce != 0 && m_Points[0] == 3 && m_Points[1] == 3 && m_Tie == 0)
			CGameTe.PrintInfo("Deuce#", m_NbDeuce);
		else
			CGameTe.PrintInfo(m_MatchInfo[m_Match]);

		// The judges' animation starts only on the first end of a point, not when EndPoint runs
		// again during the wait.
		if (!bAlreadyEnded)
			for (int judge = 0; judge < 5; judge++)
				if (m_SpriteState[judge].m_Anim != EAnimation.e_NpcAnim_JudgeGoUp)
					SetJudgeAnim((EAnimatedNpc) judge, EAnimation.e_NpcAnim_JudgeGoUp, true);
	}

	// The players' animations go on by a frame
	internal void AnimSprites() {
		for (int pl = 0; pl < 4; pl++) {
			CPlayer pPot = m_Player[m_InvertPlayerOrder ? 3-pl : pl];
			if (pPot.m_Info.Soul != ESoul.e_None)
				pPot.Animate();
		}
	}

	internal CPlayer GetPreviousStrikingPlayer() {
		// & binds before ^, so this is the team opposite the last striker. For example,
		// m_Last[0]=2 gives player 1, or player 3 in doubles when player 1 has no recorded strike.
		CPlayer pPlayer = m_Player[m_Last[0]&1^1];
		if (pPlayer.m_LastStrikeControl == EStrikeControl.e_None)
			if (m_DoubleTeam[m_Last[0]&1^1])
				return m_Player[(m_Last[0]&1^1) + 2];
		return pPlayer;
	}

	internal EStrikeControl GetLastInterestingStrike() {
		CPlayer pPla = m_Player[m_Last[0]];
		// When the last shot counts as a winner for the opponent, the previous striker's control
		// is reported. Otherwise the control stored in m_Last[3] is returned.
		if (pPla.m_ForcedError == EForcedError.e_FE_CountAsWinnerForOpponent)
			return GetPreviousStrikingPlayer().m_LastStrikeControl;
		return (EStrikeControl) m_Last[3];
	}
}
