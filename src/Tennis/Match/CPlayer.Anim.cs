/*
 * Updates a player's surface skills, form, breath, energy and tiredness, and picks the animation
 * to play on each frame. InitForm fills m_TiringRate, and Tiring scales its per-call drain by
 * those rates. When a tired player runs during a rally, Tiring hands part of the loss back through
 * Rest. Rest refills energy and breath, caps breath at the square root of energy through
 * GetMaxBreath, and recomputes m_Tiredness. Animate first advances strike animations in
 * m_SpriteState and launches a strike when m_NbFrameToStrike runs low. It then chooses a movement
 * animation and body rotation for either the whole sprite or the separate leg state m_LegState,
 * and places and renders the player.
 */
using System;
using UnityEngine;

partial class CPlayer: CSkinEntity
{
	internal void PlayingOnSurface(int MatchType, int NbPlayedGame, bool Won)
	{
		// Worked example: a won match with 10 games gives 20%; match type 1 halves it to 10%.
		CTooFloat Gain = (Won? CTF.Pc(2): CTF.Pc(1)) * NbPlayedGame;
		if(MatchType == 1)
			Gain >>= 1;

		// The gain is scaled from 80% to 120% as the lerp parameter goes from 0 to 1.
		Gain *= CMath.Lerp(CTF.Pc(80), CTF.Pc(120), m_Talent[17] / 100);
		// A nonzero alternate value sends the full gain to the neighbouring surface on its sign's
		// side. Otherwise both neighbours get half, skipping a neighbour that would fall outside
		// 0..es_Surface_Max-1.
		if(m_pCourt.m_PlayingSurfaceAlt)
		{
			int SkillIndex = (m_pCourt.m_PlayingSurfaceAlt < 0? -1: 1) + m_pCourt.m_PlayingSurface;
			// Adding (100 - skill) * gain moves the skill toward 100 without passing it for gains
			// under 1. For example, skill 60 with a 10% gain becomes 64.
			m_Skill[SkillIndex] += (100 - m_Skill[SkillIndex]) * Gain;
		}
		else
		{
			if(m_pCourt.m_PlayingSurface > 0)
			{
				int SkillIndex = m_pCourt.m_PlayingSurface - 1;
				m_Skill[SkillIndex] += (100 - m_Skill[SkillIndex]) * Gain / 2;
			}

			if(m_pCourt.m_PlayingSurface < (int) ESkill.es_Surface_Max - 1)
			{
				int SkillIndex = m_pCourt.m_PlayingSurface + 1;
				m_Skill[SkillIndex] += (100 - m_Skill[SkillIndex]) * Gain / 2;
			}
		}

		// The played surface itself gets the full gain in both branches.
		m_Skill[m_pCourt.m_PlayingSurface] += (100 - m_Skill[m_pCourt.m_PlayingSurface]) * Gain;
	}

	internal bool Feminize()
	{
		// && binds tighter than ||, so the player is feminized when the court forces it on. It is
		// also feminized when TourNum is not -1 and the court is not set to masculinize in world
		// tour.
		return m_InfoBnk.TourNum != -1 && m_pCourt.m_Feminize != CCourt.EFeminize.e_MasculinizeInWorldtour ||
		m_pCourt.m_Feminize == CCourt.EFeminize.e_On;
	}
	internal void InitForm()
	{
		// FormGap is the difference of two skills taken as a percentage, plus 4 points with
		// m_FemaleSkillSub.
		CTooFloat FormGap = (m_Skill[19] - m_Skill[20]) * CTF.m_1percent;
		if(m_FemaleSkillSub)
			FormGap += CTF.Pc(4);

		// The rate is 2 raised to twice the gap. A 50% gap gives 2^1 = 2; a zero gap gives 1.
		m_TiringRate[2] = CMath.Pow((CTooFloat) 2, FormGap << 1);
		// Multiplying by the frame duration turns the rate into a per-frame amount, which Tiring
		// then scales again.
		m_TiringRate[2] *= CGameTe.m_SecondByFrame * 1 / 40;
		if(Is(EPlayStyleFlag.e_Defender))
			m_TiringRate[2] *= CTF.Pc(100 - 5);

		// Endurance runs from 8.75 to 20 as m_Skill[20] goes from 0 to 100.
		CTooFloat Endurance = CMath.Lerp(CTF.Pc(875), CTF.Fi(20), m_Skill[20] * CTF.m_1percent);
		// Worked example: endurance 8.75 gives 0.05 / 11.875 ≈ 0.0042, and endurance 20 gives 0.05
		// / 17.5 ≈ 0.0029, so a higher skill means a slower drain. This rate is taken before the
		// style bonus below.
		m_TiringRate[0] = 1 / (Endurance * CTF.Pc(50) + CTF.Pc(750)) * CTF.Pc(5);
		// The byte cast turns the style enum into an index of the bonus table. A bonus of 2 raises
		// endurance by 20% for m_TiringRate[1] only.
		int Bonus = m_StyleToAccelerationBonus[(int)(byte) m_InfoBnk.Style];
		Endurance *= 1 + new CTooFloat(Bonus) / 10;
		m_TiringRate[1] = 1 / (Endurance);
		{
			// A 20-point excess of m_Skill[32] over the mean of the other two skills gives a
			// factor of 1.1. The factor applies to rates 0 and 1 but not to rate 2.
			CTooFloat Factor = 1 + CTF.Pc(10) * (m_Skill[32] - (m_Skill[19] + m_Skill[21]) / 2) / 20;
			m_TiringRate[0] *= Factor;
			m_TiringRate[1] *= Factor;
		}
	}

	internal void Rest(ERestMode Mode)
	{
		Rest(Mode, 1);
	}
	internal void Rest(ERestMode Mode, CTooFloat Coeff)
	{
		// Row 1 of m_RestRate holds energy gains and row 0 holds breath gains, each indexed by
		// mode.
		CTooFloat EnergyGain = m_RestRate[1][(int) Mode] * Coeff, BreathGain = m_RestRate[0][(int) Mode] * Coeff;
		switch(Mode)
		{
			case ERestMode.e_RM_Warmup:
				// Warm-up lifts breath to at least 15% before the shared gain is added.
				m_Breath = CMath.Max(CTF.Pc(15), m_Breath);
				break;
			case ERestMode.e_RM_SwapSide:
			case ERestMode.e_RM_Point:
				if(Mode == ERestMode.e_RM_SwapSide)
				{
					int[] Score = m_pCourt.m_Score[m_pCourt.m_SetNum];
					// A score total of 1 in the current set means the first changeover. Its gains
					// are averaged with the mode-0 rates: + binds before >>, so the sum is halved.
					if(Score[0] + Score[1] == 1)
					{
						EnergyGain = EnergyGain + m_RestRate[1][0] * Coeff >> 1;
						BreathGain = BreathGain + m_RestRate[0][0] * Coeff >> 1;
					}
					// Below one third of energy the gain is boosted. At energy 0.2 the factor is 1
					// + 0.4 * 3 = 2.2; from energy 1/3 up it stays 1.
					EnergyGain *= 1 + CMath.Max((CTooFloat) 0, (1 - m_Energy * 3) * 3);
				}

				// Breath gain rises by up to 10%, reached when m_Skill[20] exceeds m_Skill[19] by
				// 20 or more.
				BreathGain *= 1 + CTF.Pc(10) * CMath.Clamp((m_Skill[20] - m_Skill[19]) / 20, CTF.m_0, CTF.m_1);
				break;
		}

		// Longer sets recover more energy; 6 games per set gives exactly 1.
		EnergyGain *= (m_pCourt.m_NbGamePerSet + 2) / new CTooFloat(8);
		// The factor falls from 1 at empty energy to 60% at full. Averaging its value before and
		// after the gain is a trapezoid estimate. Energy 0.5 with gain 0.1 gives (0.8 + 0.76) / 2
		// = 0.78. The after point uses the gain before the 85% cut below.
		CTooFloat FactorBefore = CMath.Lerp(CTF.m_1, CTF.Pc(60), m_Energy), FactorAfter = CMath.Lerp(CTF.m_1, CTF.Pc(60), m_Energy + EnergyGain);
		EnergyGain *= CTF.Pc(85);
		BreathGain *= CTF.Pc(90);
		m_Energy = CMath.Min(CTF.m_1, m_Energy + EnergyGain * (FactorBefore + FactorAfter) * CTF.Pc(50));
		// GetMaxEnergyLevel can cap energy below 1.
		m_Energy = CMath.Min(m_Energy, GetMaxEnergyLevel());
		// The same trapezoid scheme is used for breath, falling to 50% at full breath; the >> 1
		// does the averaging.
		FactorBefore = CMath.Lerp(CTF.m_1, CTF.Pc(50), m_Breath);
		FactorAfter = CMath.Lerp(CTF.m_1, CTF.Pc(50), m_Breath + BreathGain);
		m_Breath += (BreathGain * (FactorBefore + FactorAfter) >> 1);
		// Only in-rally rest leaves breath negative, because Tiring may have driven it below zero
		// this frame.
		if(Mode != ERestMode.e_RM_InRally)
			m_Breath = CMath.Max(CTF.m_0, m_Breath);

		// Breath is capped at the square root of energy. Energy 0.64 allows breath up to 0.8.
		m_Breath = CMath.Min(m_Breath, GetMaxBreath());
		// Tiredness is 0 at m_TiredBreath and 1 at es_BaseTired. Below the base it exceeds 1 and
		// is softened by a square root, so 4 becomes 2.
		m_Tiredness = CMath.Max(CTF.m_0, (1 - (m_Breath - es_BaseTired) / (m_TiredBreath - es_BaseTired)));
		if(m_Tiredness > 1)
			m_Tiredness = CMath.Sqrt(m_Tiredness);
	}
	internal CTooFloat GetMaxBreath()
	{
		return CMath.Sqrt(m_Energy);
	}
	internal void Tiring(ETiredness Type)
	{
		Tiring(Type, 1);
	}
	internal void Tiring(ETiredness Type, CTooFloat Coeff)
	{
		// Energy loses 70 per mille of each breath loss.
		CTooFloat EnergyRatio = CTF.Pm(70);
		// Nothing is drained while players take position for service or wait for a restart.
		if(m_pCourt.m_ServicePhase == EServicePhase.e_SP_Position || m_pCourt.m_GameState == EGameState.e_GS_WaitRestart)
			return;

		// From here Coeff is the breath lost on this call, scaled by the rate for this kind of
		// effort.
		Coeff *= m_TiringRate[(int) Type];
		m_Breath -= Coeff;
		m_Energy = CMath.Max(CTF.m_0, m_Energy - Coeff * EnergyRatio);
		// FormLoss is taken before Coeff is reused as the recovery coefficient.
		CTooFloat FormLoss = Coeff * m_pCourt.m_BreathToForm;
		// A small run step in a rally, with breath under 110% of the tired level, returns part of
		// the loss through Rest. That call also recomputes m_Tiredness, which is why the else
		// branch does it otherwise.
		if(Type == ETiredness.e_TN_Run && m_Breath < m_TiredBreath * CTF.Pc(110) && Coeff < CTF.Pc(12) && m_pCourt.m_GameState == EGameState.e_GS_Rally)
		{
			// With Coeff 0.01 and breath at the tired level, recovery is (1 - 0.08) * (1 - 0.5) =
			// 0.46.
			Coeff = 1 - Coeff * 8;
			Coeff *= 1 - CTF.Pc(50) * CMath.Clamp(m_Breath / m_TiredBreath, CTF.m_0, CTF.m_1);
			Rest(ERestMode.e_RM_InRally, Coeff);
		}
		else
		{
			if(m_Breath < m_TiredBreath)
			{
				// Unlike Rest, tiredness here is measured from zero breath rather than from
				// es_BaseTired.
				m_Tiredness = CMath.Max(CTF.m_0, (1 - m_Breath / m_TiredBreath));
				if(m_Tiredness > 1)
					m_Tiredness = CMath.Sqrt(m_Tiredness);
			}
			else
			{
				m_Tiredness = (CTooFloat) 0;
			}
		}

		// Form loss is scaled by the coaching value as a percentage. m_Skill[24] takes it in full
		// and m_Skill[25] a third.
		FormLoss *= GetCoaching(ECoachingValue.e_EnergySpending) * CTF.m_1percent;
		m_Skill[24] -= FormLoss;
		m_Skill[25] -= FormLoss * CTF.Pc(33);
	}

	internal void SetRacketBaseTransform()
	{
		// The player's own racket bone is written alongside the skin layer's. Only the layer and
		// its bone are checked for null.
		if(m_SkinMeshLayer != null && m_SkinMeshLayer.m_pBoneRacket != null)
		{
			m_SkinMeshLayer.m_pBoneRacket.m_Transform.localPosition = m_pBoneRacket.m_Transform.localPosition = m_RacketBasePos;
			m_SkinMeshLayer.m_pBoneRacket.m_Transform.localRotation = m_pBoneRacket.m_Transform.localRotation = m_RacketBaseRotation;
		}
	}
	internal void Animate()
	{
		EAnimation NewAnim = EAnimation.es_None;
		// The returner counts as returning until the service reaches the release phase.
		bool Returning = m_Num == m_pCourt.m_Returner && (int) m_pCourt.m_ServicePhase < (int) EServicePhase.e_SP_Release;

		// The snapshot holds the sprite state before this frame's advance, so separated legs can
		// start from the same point further down.
		m_InitialSpriteState.CopyFrom(m_SpriteState);
		SavePreviousAnimState(false);
		// Strike and return-waiting animations advance here, before any new strike is chosen.
		if(m_Striking != EStrikePhase.e_None || m_SpriteState.m_Anim == EAnimation.e_NbStrike || m_SpriteState.m_Anim == EAnimation.e_ReturnWaiting || m_SpriteState.m_Anim == EAnimation.e_ReturnWaitingFlipRacket)
		{
			// Legs playing the same animation advance with the sprite so the two stay in step.
			if(m_LegState.m_Anim == m_SpriteState.m_Anim)
				m_LegState.Anim3d(m_Anim);
			if(!Returning && m_SpriteState.m_PendingAnim == EAnimation.e_ReturnWaitingFlipRacket)
				m_SpriteState.m_PendingAnim = EAnimation.es_None;

			switch(m_SpriteState.Anim3d(m_Anim))
			{
				case EAnimResult.e_AR_Finished:
					// A finished strike is parked just inside its end. The sign follows the play
					// direction, since reversed animations run on negative times.
					if(m_Anim[(int) m_SpriteState.m_Anim].m_Speed >= 0)
						m_SpriteState.m_CurrentTime = m_Anim[(int) m_SpriteState.m_Anim].m_TotalTimeTF - CTF.m_Epsilon;
					else
						m_SpriteState.m_CurrentTime = -(m_Anim[(int) m_SpriteState.m_Anim].m_TotalTimeTF - CTF.m_Epsilon);

					m_SpriteState.SetAnim3d(Returning? EAnimation.e_ReturnWaiting: EAnimation.e_ForehandWaiting, true, new CTooFloat());
					m_Striking = EStrikePhase.e_None;
					// The returner queues the racket-flip idle half of the time.
					if(Returning && CGameTe.RandomF() < CTF.Pc(50))
						m_SpriteState.m_PendingAnim = EAnimation.e_ReturnWaitingFlipRacket;
					else
						m_SpriteState.m_PendingAnim = EAnimation.es_None;

					// A countdown that has gone negative is reset so no stale strike fires.
					if(m_NbFrameToStrike < 0)
						m_NbFrameToStrike = es_FTS_Unknown;

					break;
				case EAnimResult.e_AR_StartedPending:
					if(m_SpriteState.m_Anim != EAnimation.e_ServiceWaiting)
						m_Striking = EStrikePhase.e_None;

					if(m_NbFrameToStrike < 0)
						m_NbFrameToStrike = es_FTS_Unknown;

					break;
				default:
					break;
			}
		}

		// Legs left on e_NbStrike are released once it finishes.
		if(m_LegState.m_Anim == EAnimation.e_NbStrike && m_LegState.Anim3d(m_Anim) == EAnimResult.e_AR_Finished)
			m_LegState.m_Anim = EAnimation.es_None;

		if(m_NbFrameToStrike != es_FTS_Unknown)
		{
			// The countdown may run to -3 before it becomes unknown, which gives a late strike a
			// few frames of grace.
			m_NbFrameToStrike--;
			if(m_NbFrameToStrike < -3)
				m_NbFrameToStrike = es_FTS_Unknown;
		}

		CBall Ball = m_pCourt.m_Ball;
		// Turning around halves the frame window.
		int FrameWindow = m_TurningAroundStrike? CGameTe.m_ProcessFps >> 1: CGameTe.m_ProcessFps;
		// A positive product of side and ball direction means the ball is heading to this player's
		// half.
		if(m_NbFrameToStrike != es_FTS_Unknown && m_Striking != EStrikePhase.e_Before && m_Side * Ball.m_GoSide > 0)
		{
			// An AI waits for a known good position and for the strike to come within the window.
			// A human goes in at once.
			if((m_KnowGoodPos & EKnowGoodPos.e_KGP_Yes) != 0 && m_NbFrameToStrike <= FrameWindow || m_Info.Soul == ESoul.e_Human)
			{
				if(Ball.m_NoticeablyInTheNet)
				{
					AtGoodPos(false);
				}
				else
				{
					if(m_Info.Soul == ESoul.e_Human || m_FutureAnim == EAnimation.es_None)
					{
						CAssert.Check(m_Info.Soul != ESoul.e_AI, "CPlayer::Animate -p2-");
						// The rally animation is picked from the position inertia will reach one
						// frame before contact.
						GetInertiaPos(out SPointTF InertiaPos, false, (m_NbFrameToStrike - 1) * CGameTe.m_SecondByFrame);
						m_FutureAnim = NewAnim = SetRallyAnim(ref m_Good, ref InertiaPos);
					}
					else
					{
						if(m_pBallGoodStep != null)
						{
							// The lead is at least es_SafeStrikeHeight frames. The strike is
							// reselected once the remaining time drops to the lead or below.
							CTooFloat StrikeLead = CMath.Max(m_Anim[(int) m_FutureAnim].m_InfoSup[0], CPlayer.es_SafeStrikeHeight * CGameTe.m_SecondByFrame);
							if(StrikeLead >= m_NbFrameToStrike * CGameTe.m_SecondByFrame)
								EarlySelectStrike(false);
						}
						NewAnim = m_FutureAnim;
					}

					// A strike starts when the animation's InfoSup[0] time covers the time left
					// before contact. After two rebounds or a fault it starts only when m_Match is
					// 0.
					if(m_NbFrameToStrike != es_FTS_Unknown && m_Anim[(int) NewAnim].m_InfoSup[0] >= m_NbFrameToStrike * CGameTe.m_SecondByFrame)
						if(Ball.m_NbRebound < 2 && Ball.m_Fault == EFault.e_None || m_pCourt.m_Match == 0)
						{
							// Animation ids are grouped in blocks of 11. Slot 6 of a block takes
							// the smash side test, and a backhand smash is moved into the same
							// block as NewAnim.
							if((int) NewAnim % 11 == 6)
							{
								CTooFloat BallX = (m_KnowGoodPos & EKnowGoodPos.e_KGP_Yes) != 0? m_Good.x: Ball.x;
								if(NeedSmashBH(BallX, Ball.y, x))
								{
									m_FutureAnim = EAnimation.e_SmashBH;
									m_MaxHeight = m_MaxHeightBH;
									if((int) NewAnim >= 11)
										m_FutureAnim += 11;
										
									NewAnim = m_FutureAnim;
								}
								else
								{
									m_MaxHeight = m_MaxHeightFH;
								}
							}
							else
							{
								m_MaxHeight = m_OverHeadHeight * CTF.Pc(105);
							}

							// Late is the lead the animation still needs beyond the remaining
							// time. A 0.3 s lead with 6 frames left at 1/60 s each gives Late =
							// 0.2 s, and the animation is offset by it.
							CTooFloat Late = m_Anim[(int) NewAnim].m_InfoSup[0] - m_NbFrameToStrike * CGameTe.m_SecondByFrame;
							m_LastStrike = NewAnim;
							m_SpriteState.SetAnim3d(NewAnim, true, -Late);
							m_Striking = EStrikePhase.e_Before;
							m_SpriteState.m_PendingAnim = EAnimation.es_None;
							m_TurningAroundStrike = false;
						}
				}
			}
		}

		CTooFloat OldRotation = m_Rotation;
		m_TargetRotation = 0;
		// Rotation relaxes toward zero by 64 per frame unless a branch below sets it again.
		CMath.StepTo(ref m_Rotation, CTF.m_0, 64);
		bool Return = false;
		// Animations from e_ReturnTwinkle on count as returns. Return stays true while striking,
		// or while the animation still runs or loops.
		if((int) m_SpriteState.m_Anim >= (int) EAnimation.e_ReturnTwinkle)
		{
			if(m_Striking != EStrikePhase.e_None)
			{
				Return = true;
			}
			else
			{
				if(m_LegState.m_Anim == m_SpriteState.m_Anim && m_LegState.Anim3d(m_Anim) == EAnimResult.e_AR_Finished)
					m_LegState.m_Anim = EAnimation.es_None;

				if(m_SpriteState.Anim3d(m_Anim) == EAnimResult.e_AR_None || m_Anim[(int) m_SpriteState.m_Anim].m_Looping)
					Return = true;
			}

			// Near the centre line the rotation is pushed away from zero by 34 per frame, up to
			// ±1024, and y is nudged 2 units away from the centre.
			if((int) m_SpriteState.m_Anim >= (int) EAnimation.e_ReturnWaiting && CMath.Abs(y) <= es_MinPassWidth)
			{
				if(OldRotation < 0)
				{
					OldRotation = CMath.Max(-1024, OldRotation - 34);
				}
				else
				{
					OldRotation = CMath.Min(1024, OldRotation + 34);
				}

				if(y < 0)
				{
					y = CMath.Max(-250, y - 2);
				}
				else
				{
					y = CMath.Min(es_MinPassWidth, y + 2);
				}

				m_Rotation = OldRotation;
			}
		}

		CTooFloat Speed = m_Inertia.Norme();
		// Just after a strike the legs separate only at higher speeds. A ball time of 0.25 s needs
		// speed above max(1, 4 - 1.5) = 2.5.
		CTooFloat MinLegSpeed = m_Striking == EStrikePhase.e_After? CMath.Max(CTF.m_1, 4 - Ball.m_Time * 6): CTF.m_1;
		bool SeparateLegs = (Return || m_Striking != EStrikePhase.e_None) && Speed > MinLegSpeed && m_SpriteState.m_Anim != EAnimation.e_Service;
		if(!SeparateLegs)
		{
			if(m_LegState.m_Anim != EAnimation.es_None)
			{
				// While striking, the legs are synced to the sprite's animation and time.
				// Otherwise the sprite takes over the legs' state and the legs are freed.
				if(m_Striking != EStrikePhase.e_None || Return)
				{
					if(m_LegState.m_Anim != m_SpriteState.m_Anim)
						m_LegState.SetAnim3d(m_SpriteState.m_Anim, true, -m_SpriteState.m_CurrentTime);
				}
				else
				{
					m_SpriteState.CopyFrom(m_LegState);
					m_LegState.m_Anim = EAnimation.es_None;
					m_LegState.m_PreviousAnimEndTime = m_pCourt.GetUnifiedTime();
				}
			}
		}
		else if(m_LegState.m_Anim == EAnimation.es_None)
		{
			m_LegState.CopyFrom(m_InitialSpriteState);
		}
		else if(!Return && m_Striking == EStrikePhase.e_None)
		{
			// The leg time is wound back by one frame of the sprite's speed, so the Anim3d call
			// below lands the sprite on the leg time.
			CTooFloat LegTime = m_LegState.m_CurrentTime - CGameTe.m_SecondByFrame * m_Anim[(int) m_SpriteState.m_Anim].m_Speed;
			m_SpriteState.m_AnimateDone = true;
			m_SpriteState.SetAnim3d(m_LegState.m_Anim, true, -LegTime);
			m_SpriteState.Anim3d(m_Anim);
		}

		// m_LegStrikeSecond grows while striking on separate legs. After that it is clamped to 0.5
		// s and decays by one frame per call, and it is zeroed when the legs rejoin.
		if((m_Striking != EStrikePhase.e_None || Return) && m_LegState.m_Anim != EAnimation.es_None)
			m_LegStrikeSecond += CGameTe.m_SecondByFrame;
		else if(SeparateLegs)
			m_LegStrikeSecond = CMath.Max(CTF.m_0, CMath.Min(CTF.Pc(50), m_LegStrikeSecond) - CGameTe.m_SecondByFrame);
		else
			m_LegStrikeSecond = CTF.m_0;

		// Movement animations drive the legs when they are separate, and the whole sprite
		// otherwise.
		CSpriteState lAnim = SeparateLegs? m_LegState: m_SpriteState;
		if(m_Striking == EStrikePhase.e_None && !Return || SeparateLegs)
		{
			int RotationMode = 0;
			CTooFloat SideThreshold = lAnim.m_Anim == EAnimation.e_MoveLeft || lAnim.m_Anim == EAnimation.e_MoveRight? CTF.Pc(es_SafeStrikeHeight): CTF.Pc(45);
			CTooFloat ForwardThreshold = lAnim.m_Anim == EAnimation.e_MoveForward || lAnim.m_Anim == EAnimation.e_MoveBackward? CTF.Pc(es_SafeStrikeHeight): CTF.Pc(45);
			CTooFloat MinRotationSpeed = GetMinSpeedForRotation(m_Rotation);
			EAnimation IdleAnim = Returning ? EAnimation.e_ReturnWaiting : EAnimation.e_ForehandWaiting;
			if(Returning && lAnim.m_Anim == EAnimation.e_ReturnWaitingFlipRacket)
				IdleAnim = EAnimation.e_ReturnWaitingFlipRacket;

			NewAnim = IdleAnim;
			CTooFloat ForwardScale = CTF.m_1;
			if(m_Inertia.y * m_Side > 0)
				ForwardScale = CTF.Pc(75);

			// Hysteresis favours the current movement axis. Side movement adds 1 to the x
			// comparison; forward or backward movement subtracts 1.
			CTooFloat Hysteresis = 0;
			if(lAnim.m_Anim == EAnimation.e_MoveLeft || lAnim.m_Anim == EAnimation.e_MoveRight)
			{
				if(CMath.Abs(m_Inertia.x) >= SideThreshold)
					Hysteresis = CTF.m_1;
			}
			else if(lAnim.m_Anim == EAnimation.e_MoveForward || lAnim.m_Anim == EAnimation.e_MoveBackward)
			{
				if(CMath.Abs(m_Inertia.y) >= ForwardThreshold)
					Hysteresis = -1;
			}

			bool BackhandStrike, ForehandStrike;
			if(m_Striking == EStrikePhase.e_Before)
			{
				BackhandStrike = m_SpriteState.m_Anim == EAnimation.e_Backhand || m_SpriteState.m_Anim == EAnimation.e_Backhand_2H ||
				   m_SpriteState.m_Anim == EAnimation.e_NpcAnim_NbJudge ||
				   (m_SpriteState.m_Anim == EAnimation.e_VolleyBH || m_SpriteState.m_Anim == EAnimation.e_SmashBH);
				ForehandStrike = (int) m_SpriteState.m_Anim == 0 || m_SpriteState.m_Anim == EAnimation.e_Forehand_2H ||
				  m_SpriteState.m_Anim == EAnimation.e_Forehand_Slice || m_SpriteState.m_Anim == EAnimation.e_Smash;
			}
			else
				BackhandStrike = ForehandStrike = false;

			// This branch is taken when sideways motion dominates, or when a strike is under way
			// and the player moves past ForwardThreshold along the side direction.
			if(CMath.Abs(m_Inertia.y) * ForwardScale < CMath.Abs(m_Inertia.x) + Hysteresis || (BackhandStrike || ForehandStrike) && m_Inertia.y * m_Side > ForwardThreshold)
			{
				CTooFloat RunThreshold = lAnim.m_Anim == EAnimation.e_MoveForward? es_StopToRunThreshold: CTF.Pc(425);
				CTooFloat SideSpeed = m_Inertia.x * m_Side * m_Talent[(int)ETalent.e_Hand];
				// The default run threshold is kept within 790 of the centre.
				if(CMath.Abs(y) < 790)
				{
				}
				else if(m_pCourt.m_Ball.m_GoSide * m_Side > 0 && m_pCourt.m_Ball.m_NbRebound < 2)
				{
					// The threshold drops to 0 once the player is more than 50 beyond the second
					// rebound point during the return phase.
					if(m_pCourt.m_ServicePhase >= EServicePhase.e_SP_Return && (m_pCourt.m_Ball.m_ReboundStep[1] != -1 && y * m_Side > m_pCourt.m_Ball.GetStep(m_pCourt.m_Ball.m_ReboundStep[1], false).Pos.y * m_Side + 50))
					{
						RunThreshold = CTF.m_0;
					}
					else
					{
						RunThreshold = lAnim.m_Anim == EAnimation.e_MoveForward? CTF.Pc(300): CTF.Pc(400);
						CTooFloat GoodDist = (m_Good - m_Pos).Norme();
						// Each 100 units of distance from the good position beyond 200 lowers the
						// threshold by es_RacketSize percent.
						RunThreshold -= CMath.Max(CTF.m_0, GoodDist * CTF.m_1percent - 2) * CTF.Pc(es_RacketSize);
					}
				}
				else if(m_Info.Soul == ESoul.e_AI)
				{
					if(m_RunPhase >= ERunPhase.e_RP_Balance)
					{
						RunThreshold = lAnim.m_Anim == EAnimation.e_MoveForward? CTF.Pc(475): CTF.Pc(550);
					}
					else
					{
						RunThreshold = lAnim.m_Anim == EAnimation.e_MoveForward? CTF.Pc(450): CTF.Pc(500);
						CTooFloat GoodDist = (m_Good - m_Pos).Norme();
						RunThreshold -= CMath.Max(CTF.m_0, GoodDist * CTF.m_1percent - CTF.Pc(es_RacketSize)) * CTF.Pc(es_RacketSize);
					}
				}

				// During a strike with forward motion, the side speed comes from y. The forehand
				// flips its sign and uses rotation mode -2; the backhand uses -1.
				if((BackhandStrike || ForehandStrike) && m_Inertia.y * m_Side > ForwardThreshold)
				{
					SideSpeed = -m_Inertia.y * m_Side * m_Talent[(int)ETalent.e_Hand];
					if(ForehandStrike)
					{
						SideSpeed *= -1;
						RotationMode = -2;
					}
					else
						RotationMode = -1;
				}
				else if(SeparateLegs)
				{
					// Separated legs run at once when the side speed points the way the current
					// strike needs.
					if(BackhandStrike)
					{
						if(SideSpeed > 0)
							RunThreshold = CTF.m_0;
					}
					else if(m_SpriteState.m_Anim == EAnimation.e_Forehand_2H && SideSpeed < 0)
						RunThreshold = CTF.m_0;
				}

				// Running requires moving toward the good x, unless a human's ball is leaving or
				// play waits for a restart. During a strike, the good x must also lie more than 5
				// units on that stroke's side.
				if(m_Inertia.Norme() > RunThreshold * m_ScaleFromBaseHeight &&
				   (m_Inertia.x * (m_Good.x - x) >= 0 || (m_Info.Soul == ESoul.e_Human && m_pCourt.m_Ball.m_GoSide * m_Side < 0 || m_pCourt.m_GameState == EGameState.e_GS_WaitRestart)) &&
				   (!ForehandStrike || (m_Good.x - x) * m_Side * m_Talent[(int)ETalent.e_Hand] < -5) &&
				   (!BackhandStrike || (x - m_Good.x) * m_Side * m_Talent[(int)ETalent.e_Hand] < -5))
				{
					NewAnim = EAnimation.e_MoveForward;
					RotationMode = 1;
				}
				else if(SideSpeed <= -SideThreshold)
					NewAnim = EAnimation.e_MoveRight;
				else if(SideSpeed >= SideThreshold)
					NewAnim = EAnimation.e_MoveLeft;

			}
			else if(m_Inertia.y * m_Side < -ForwardThreshold)
			{
				NewAnim = EAnimation.e_MoveForward;
			}
			else
			{
				// Running is kept while the player is more than 35 from the good position on both
				// axes and moving faster than 5 on either.
				if(m_SpriteState.m_Anim == EAnimation.e_MoveForward && (!ForehandStrike || (m_Good.x - x) * m_Side * m_Talent[(int)ETalent.e_Hand] < -5) && (!BackhandStrike || (x - m_Good.x) * m_Side * m_Talent[(int)ETalent.e_Hand] < -5)
				   && CMath.Abs(m_Good.x - x) > 35 && CMath.Abs(m_Good.y - y) > 35 && (CMath.Abs(m_Inertia.x) > 5 || CMath.Abs(m_Inertia.y) > 5))
				{
					NewAnim = EAnimation.e_MoveForward;
					RotationMode = -3;
				}
				else if(m_Inertia.y * m_Side > ForwardThreshold)
				{
					// Moving along the side direction becomes turned running only for a high ball
					// after more than one strike; otherwise it is MoveBackward.
					if((int) m_SpriteState.m_Anim >= (int) EAnimation.e_ForehandWaiting)
						if(CMath.Abs(y) < 1189 || (m_pCourt.m_Ball.y - y) * m_Side > 100)
							if(m_pCourt.m_Ball.m_NbStrike > 1 && m_pCourt.m_Ball.m_TopStep[0] != -1 && m_pCourt.m_Ball.GetStep(m_pCourt.m_Ball.m_TopStep[0], false).Pos.z > m_OverHeadHeight)
								if(!ForehandStrike || (m_Good.x - x) * m_Side * m_Talent[(int)ETalent.e_Hand] < -5)
									if(!BackhandStrike || (x - m_Good.x) * m_Side * m_Talent[(int)ETalent.e_Hand] < -5)
									{
										NewAnim = EAnimation.e_MoveForward;
										RotationMode = -3;
									}

					if(NewAnim == IdleAnim)
						NewAnim = EAnimation.e_MoveBackward;
				}
			}

			if(NewAnim != IdleAnim)
			{
				if(lAnim.m_Anim != NewAnim)
					lAnim.SetAnim3d(NewAnim, true, new CTooFloat());

				// Animation speed is body speed over 2.4, scaled by height.
				CTooFloat AnimSpeed = Speed / (CTF.Pc(240) * m_ScaleFromBaseHeight);

				if(lAnim.Anim3d(m_Anim, AnimSpeed, EAnimation.e_Forehand) == EAnimResult.e_AR_Finished)
				{
					// A finished movement loop is wrapped by one total time, keeping the
					// overshoot.
					if(m_Anim[(int) lAnim.m_Anim].m_Speed >= 0)
						lAnim.m_CurrentTime -= m_Anim[(int) lAnim.m_Anim].m_TotalTimeTF;
					else
						lAnim.m_CurrentTime += m_Anim[(int) lAnim.m_Anim].m_TotalTimeTF;
				}

				// The minimum speed is 1 when the body is already turned and 1.9 when it faces
				// straight, so turning starts late and stops late.
				if(RotationMode != 0 || CMath.Abs(m_Inertia.y) >= MinRotationSpeed)
					if(NewAnim == EAnimation.e_MoveForward || RotationMode < 0)
					{
						// Angles use 4096 units per half turn: atan2 of π maps to 2048, so ±1024
						// is a quarter of that range.
						m_Rotation = CMath.Atan2(m_Side * m_Inertia.x, -m_Inertia.y * m_Side) * 2048 / CTF.m_Pi;
						if(RotationMode == -1)
						{
							m_Rotation -= 1024 * m_Talent[(int)ETalent.e_Hand];
							if(m_Inertia.x * m_Side * m_Talent[(int)ETalent.e_Hand] <= 0)
								m_Rotation += 4096 * m_Talent[(int)ETalent.e_Hand];
						}
						else if(RotationMode == -2)
						{
							m_Rotation += 1024 * m_Talent[(int)ETalent.e_Hand];
							if(m_Inertia.x * m_Side * m_Talent[(int)ETalent.e_Hand] >= 0)
								m_Rotation -= 4096 * m_Talent[(int)ETalent.e_Hand];
						}
						else if(RotationMode == -3)
						{
							CTooFloat TargetX = 0;
							if(m_NbFrameToStrike != es_FTS_Unknown)
								TargetX = m_Good.x;
							else if(m_pCourt.m_Ball.m_TopStep[0] != -1)
								TargetX = m_pCourt.m_Ball.GetStep(m_pCourt.m_Ball.m_TopStep[0], false).Pos.x;

							CTooFloat Margin = 40 + CMath.Abs(y - m_pCourt.m_Ball.y) / 8;
							if((TargetX - x) * m_Side < Margin * m_Talent[(int)ETalent.e_Hand])
							{
								// When turning, the wrap direction depends on which side of the
								// player the target x lies, beyond the same margin NeedSmashBH
								// uses.
								if(m_Rotation >= 2047 + OldRotation / 16)
									m_Rotation -= 4096;
							}
							else if(m_Rotation <= -2047 + OldRotation / 16)
								m_Rotation += 4096;
						}

						// This keeps rotation strictly between -4096 and 4096.
						if(m_Rotation <= -4096)
							m_Rotation += 4096;
						else if(m_Rotation >= 4096)
							m_Rotation -= 4096;

						RotationMode = 1;
					}

				if(RotationMode != 0)
				{
					// The turn is limited to es_BodyRotationSpeed per frame from the previous
					// rotation.
					m_TargetRotation = OldRotation;
					if(m_Rotation < OldRotation)
						m_Rotation = CMath.Max(OldRotation - es_BodyRotationSpeed, m_Rotation);
					else if(m_Rotation > OldRotation)
						m_Rotation = CMath.Min(OldRotation + es_BodyRotationSpeed, m_Rotation);
				}
			}
			else if(lAnim.m_Anim != IdleAnim)
			{
				// Separated legs resync to the sprite, and a lone sprite restarts its idle
				// animation.
				if(SeparateLegs)
					lAnim.SetAnim3d(m_SpriteState.m_Anim, true, -m_SpriteState.m_CurrentTime);
				else
					lAnim.SetAnim3d(IdleAnim, true, new CTooFloat());
			}
		}

		SetPosAng(-1, false);
		// Head and base rotation are only written outside prediction or in the final prediction
		// pass.
		if(!m_pCourt.m_Prediction || m_pCourt.m_FinalPred)
		{
			if(CGameTe.m_SkippingTo != 0)
			{
				m_HeadRotationX = m_HeadRotationY = 0;
			}
			else
			{
				m_BaseRotation = OldRotation;
			}
		}

		if(m_pCourt.m_RenderResult)
			AnimateUnity(false);
	}

	internal bool NeedSmashBH(CTooFloat BallX, CTooFloat BallY, CTooFloat PlayerX)
	{
		// Worked example: a 160 unit y gap gives a margin of 40 + 20 = 60.
		CTooFloat Margin = 40 + CMath.Abs(y - BallY) / 8;
		// A backhand smash is chosen when the ball lies beyond the margin on the hand side and the
		// body has not turned past a quarter turn the other way. It is also chosen when the body
		// is already turned past a quarter turn.
		return (BallX - PlayerX) * m_Side * m_Talent[(int)ETalent.e_Hand] > Margin * m_ScaleFromBaseHeight && m_Rotation * m_Talent[(int)ETalent.e_Hand] > -1024 ||
		m_Rotation * m_Talent[(int)ETalent.e_Hand] > 1024;
	}

	internal static CTooFloat GetMinSpeedForRotation(CTooFloat CurrentRotation)
	{
		// The speed to start turning is 1.9 from a straight body and 1 once turned.
		return CurrentRotation != 0 ? CTF.m_1 : CTF.Pc(190);
	}

	internal bool ScalableTime(EAnimation Anim)
	{
		// Both bounds are inclusive, and e_NbStrike is scaled as well.
		return Anim >= EAnimation.es_PlayerStartScaled && Anim <= EAnimation.es_PlayerEndScaled
		|| Anim == EAnimation.e_NbStrike;
	}
}
