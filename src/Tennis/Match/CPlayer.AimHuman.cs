/*
 * Drives a tennis player's positioning and shot input each frame. GetAcceleration applies fatigue
 * to acceleration. AimHuman turns stick and fire input into lateral power, spin, preparation time
 * and combo-shot progress, and can call MoveHuman. ComputeBallTimeToPlayer picks the predicted
 * ball step the player can strike, runs a trial of the player's motion that is undone afterwards,
 * and stores m_GoodBallStep, m_Good, m_BallTooHighStrike and the frames-to-strike counters.
 * AutoPos reads those same fields to push m_Inertia toward a sweet spot.
 */
using UnityEngine;
using System;
internal partial class CPlayer : CSkinEntity
{
	/// <summary>
	/// AccCoeff starts from m_AccCoeff and, for a fatiguable player with any tiredness, is
	/// multiplied by (1 - Malus); Acceleration is a linear function of that reduced value, so
	/// fatigue lowers both outputs.
	/// </summary>
	internal void GetAcceleration(out CTooFloat AccCoeff, out CTooFloat Acceleration)
	{
		AccCoeff = m_AccCoeff;
		if (m_Info.Fatiguable && m_Tiredness)
		{
			CTooFloat Malus = m_Tiredness * CTF.Pc(15);
			// Only energy below CTF.m_Half adds to the malus. Because << binds looser than *, the
			// shift applies to the whole product, and CMath.Max clamps the result at zero after
			// the shift.
			Malus += CMath.Max(CTF.m_0, CTF.Pc(10) * (CTF.m_Half - m_Energy) << 1);
			AccCoeff *= (1 - Malus);
		}
		Acceleration = AccCoeff * CTF.Pc(120) + CTF.Pc(430);
	}
	internal void UpdateGoodBallStep(int NbStepToRemove)
	{
		// m_GoodBallStep may end at zero or below; ComputeBallTimeToPlayer then restarts its
		// search from step 1.
		if (m_GoodBallStep > 0) m_GoodBallStep -= NbStepToRemove;
	}
	internal void LevelSet()
	{
		// Addition binds tighter than ^, so the level is XORed with 119 + m_Num. For example,
		// level 3 with m_Num 1 gives 3 ^ 120 = 123.
		m_LoadedLevel = (int)m_Info.Level ^ 119 + m_Num;
	}
	internal bool Is(EPlayStyle Style)
	{
		return Style == (EPlayStyle)m_InfoBnk.Style;
	}
	internal bool Is(EPlayStyleFlag Flag)
	{
		// True when any bit of Flag is set, unlike the static Is(EMoveMode, EMoveMode) below,
		// which needs every bit.
		return (m_StyleFlag & Flag) != 0;
	}

	/// <summary>
	/// Makes one forward or backward decision and one lateral target band, then overrides m_Inertia
	/// toward them and records each override in MoveMode. AI players follow m_Good, while humans
	/// follow the ball's rebounds and its predicted height at the strike frame.
	/// </summary>
	internal void AutoPos(ref EMoveMode MoveMode)
	{
		CBall Ball = m_pCourt.m_Ball;
		bool GoAhead = false;
		bool GoBack = false;
		CTooFloat SpecialBoostY = 0;
		// A rebound step of -1 means that rebound is not predicted, so its CAll stays null and
		// each later use checks for null.
		CBall.CAll FirstRebound = Ball.m_ReboundStep[0] != -1 ? Ball.GetStep(Ball.m_ReboundStep[0], false) : null;
		CBall.CAll SecondRebound = Ball.m_ReboundStep[1] != -1 ? Ball.GetStep(Ball.m_ReboundStep[1], false) : null;

		if(m_Info.Soul == ESoul.e_AI)
		{
			// Multiplying by m_Side mirrors the two halves so one test serves both players. The ±2
			// band around m_Good.y is a dead zone, and the AI advances only while |y| is above
			// 150.
			if(y * m_Side >= m_Good.y * m_Side + 2 && CMath.Abs(y) > 150)
			{
				GoAhead = true;
			}
			else if(y * m_Side <= m_Good.y * m_Side - 2)
			{
				GoBack = true;
			}
		}
		else
		{
			if(m_NbFrameToStrike == es_FTS_Unknown)
			{
				// With no known strike frame, the human advances past a second rebound on the same
				// half, or backs off when the last prediction flagged the ball as too high,
				// boosted by m_Skill[16].
				if(SecondRebound != null && y * m_Side > SecondRebound.Pos.y * m_Side && CMath.SameSign(y, SecondRebound.Pos.y) == true)
				{
					GoAhead = true;
					SpecialBoostY = 1;
				}
				else if(m_BallTooHighStrike == true)
				{
					GoBack = true;
					SpecialBoostY = CTF.Pc(20) + CTF.Pc(80) * m_Skill[16] * CTF.m_1percent;
				}
			}
			else
			{
				// Because && binds tighter than ||, this reads as (no rebound yet and the player
				// is beyond the first rebound) or (the ball has rebounded and y * m_Side exceeds
				// Ball.y).
				if(Ball.m_NbRebound == 0 && FirstRebound != null && y * m_Side > FirstRebound.Pos.y * m_Side || Ball.m_NbRebound != 0 && y * m_Side > Ball.y)
				{
					// When no earlier frame exists, PrevHeight equals BallHeight, so the
					// falling-ball test below cannot pass.
					CTooFloat BallHeight = Ball.GetStep(m_NbFrameToStrikeBeforePrediction, true).Pos.z, MinHeight = GetMinSafeHeight(), MinNegativeVariation = 150 * CGameTe.m_SecondByFrame, PrevHeight = Ball.m_CurrentStep > 0 || m_NbFrameToStrikeBeforePrediction > 0 ? Ball.GetStep(m_NbFrameToStrikeBeforePrediction-1, true).Pos.z : BallHeight;
					bool TooHight = false;
					// The striking animation is the current one before the strike and m_FutureAnim
					// after it. Smashes replace MinHeight with a fraction of their maximum height
					// and flag any ball above that maximum.
					EAnimation CheatAnim = m_Striking == EStrikePhase.e_Before ? m_SpriteState.m_Anim : m_FutureAnim;
					if(CheatAnim == EAnimation.e_Smash)
					{
						MinHeight = m_MaxHeightFH * CTF.Pc(90);
						if(BallHeight > m_MaxHeightFH)
						{
							TooHight = true;
						}
					}
					else if(CheatAnim == EAnimation.e_SmashBH)
					{
						MinHeight = m_MaxHeightBH * CTF.Pc(90);
						if(BallHeight > m_MaxHeightBH)
						{
							TooHight = true;
						}
					}
					else if(CMath.Abs(y) >= 1189)
					{
						MinHeight *= CTF.Pc(75);
					}
					// Advance when the ball drops by at least MinNegativeVariation in one frame
					// while already under MinHeight, or when the player stands behind the next
					// rebound.
					if(PrevHeight >= BallHeight + MinNegativeVariation && PrevHeight < MinHeight || Ball.m_NbRebound != 0 && FirstRebound != null && y * m_Side > FirstRebound.Pos.y * m_Side || Ball.m_NbRebound == 0 && SecondRebound != null && y * m_Side > SecondRebound.Pos.y * m_Side)
					{
						GoAhead = true;
					}
					else if(TooHight == true)
					{
						GoBack = true;
					}
					else if(m_Info.AutoPos >= EAutoPositioning.e_AP_Slow)
					{
						// Backing off for a rising or high ball applies only from e_AP_Slow
						// upward. For a smash, being above MaxHeight is not enough unless the ball
						// also reaches MinHeight * CTF.Pc(105).
						CTooFloat MaxHeight = GetMaxSafeHeight();
						MinNegativeVariation = 75 * CGameTe.m_SecondByFrame;
						if(PrevHeight + MinNegativeVariation < BallHeight || (BallHeight >= MaxHeight && (CheatAnim != EAnimation.e_Smash && CheatAnim != EAnimation.e_SmashBH || BallHeight >= MinHeight * CTF.Pc(105))))
						{
							GoBack = true;
						}
					}
				}
				else if(Ball.m_NbRebound == 0 && FirstRebound != null && y * m_Side < FirstRebound.Pos.y * m_Side)
				{
					// Before the first rebound, a human in front of it retreats only when the ball
					// passes CTF.Pc(98) of the planned side's maximum height: backhand for
					// e_MidVolleyBH, forehand otherwise.
					CTooFloat BallHeight = Ball.GetStep(m_NbFrameToStrikeBeforePrediction, true).Pos.z;
					int strike = (int)(m_Striking == EStrikePhase.e_Before ? m_SpriteState.m_Anim : m_FutureAnim);
					CTooFloat patern = strike == (int)EAnimation.e_MidVolleyBH ? m_MaxHeightBH : m_MaxHeightFH;
					if(BallHeight > patern * CTF.Pc(98))
					{
						GoBack = true;
						SpecialBoostY = CTF.Pc(50) * m_Skill[16] * CTF.m_1percent;
					}
					
				}
			}
			// This runs after every human case, so no human rule advances a player whose y *
			// m_Side is 150 or less.
			if(y * m_Side <= 150) GoAhead = false;
		}
		CTooFloat SpeedY = m_AutoMoveSpeedFrontal[(int)m_Info.AutoPos] + SpecialBoostY;
		if(GoAhead == true)
		{
			// Inertia is only rewritten while the current speed lies inside this window, so a
			// faster move already going the chosen way is kept.
			if(m_Inertia.y * m_Side > -SpeedY && m_Inertia.y * m_Side < SpeedY * CTF.Pc(45))
			{
				m_Inertia.y = -SpeedY * m_Side;
				MoveMode |= EMoveMode.e_AimSweetY;
			}
		}
		else if(GoBack == true)
		{
			if(m_Inertia.y * m_Side > -SpeedY * CTF.Pc(45) && m_Inertia.y * m_Side < SpeedY)
			{
				m_Inertia.y = SpeedY * m_Side;
				MoveMode |= EMoveMode.e_AimSweetY;
			}
		}
		else if(m_Info.Soul == ESoul.e_AI && CMath.Abs(m_Inertia.y) <= SpeedY)
		{
			// With no decision, an AI player moving no faster than SpeedY snaps onto m_Good.y and
			// stops.
			y = m_Good.y;
			m_Inertia.y = 0;
		}
		SpeedY = m_AutoMoveSpeedLateral[(int)m_Info.AutoPos];
		CTooFloat MinSweetX, MaxSweetX;
		SPointTF AutoSweetSpot = m_Good;
		// A human receiving the ball aims at the ball's x while still ahead of it, or at the
		// second rebound's x once past it.
		if(m_Info.Soul == ESoul.e_Human && Ball.m_GoSide * m_Side > 0)
		{
			if(y * m_Side < Ball.y * m_Side)
			{
				AutoSweetSpot.x = Ball.x;
			}
			else if(SecondRebound != null && y * m_Side > SecondRebound.Pos.y * m_Side)
			{
				AutoSweetSpot.x = SecondRebound.Pos.x;
			}
		}
		if(m_Striking == EStrikePhase.e_Before || m_FutureAnim != EAnimation.es_None || m_Info.Soul == ESoul.e_AI)
		{
			// The band is StrikeSpot ± Gap; for example, 100 and 3 give 97..103. Without a strike,
			// the farthest sweet spots are subtracted on side > 0 and added otherwise, which keeps
			// left and right mirrored.
			CTooFloat StrikeSpot = AutoSweetSpot.x, Gap = 3;
			if(m_Info.Soul != ESoul.e_AI)
			{
				EAnimation CheatAnim = m_Striking == EStrikePhase.e_Before ? m_SpriteState.m_Anim : m_FutureAnim;
				StrikeSpot -= StrikeSweetSpot(CheatAnim).x  * m_Side;
			}
			else if(m_pCourt.m_ServicePhase == EServicePhase.e_SP_Position)
			{
				Gap = CTF.Pc(75);
				if(m_SpriteState.m_Anim != EAnimation.e_NbStrike)
				{
					SpeedY = CTF.Pc(60);
				}
			}
			MinSweetX = StrikeSpot - Gap;
			MaxSweetX = StrikeSpot + Gap;
			
		}
		else if(m_Side > 0)
		{
			MinSweetX = AutoSweetSpot.x - m_FarthestSweetSpotRight;
			MaxSweetX = AutoSweetSpot.x - m_FarthestSweetSpotLeft;
		}
		else
		{
			MinSweetX = AutoSweetSpot.x + m_FarthestSweetSpotLeft;
			MaxSweetX = AutoSweetSpot.x + m_FarthestSweetSpotRight;
		}
		if(x > MaxSweetX)
		{
			// Lateral inertia is replaced only when it is not already pushing harder; otherwise
			// e_AimMoreSweetX is reported instead.
			if(m_Inertia.x >= -SpeedY && m_Inertia.x < SpeedY * CTF.Pc(66))
			{
				m_Inertia.x = -SpeedY;
				MoveMode |= EMoveMode.e_AimSweetX;
			}
			else
			{
				MoveMode |= EMoveMode.e_AimMoreSweetX;
			}
		}
		else if(x < MinSweetX)
		{
			if(m_Inertia.x <= SpeedY && m_Inertia.x > -SpeedY * CTF.Pc(66))
			{
				m_Inertia.x = SpeedY;
				MoveMode |= EMoveMode.e_AimSweetX;
			}
			else
			{
				MoveMode |= EMoveMode.e_AimMoreSweetX;
			}
		}
		else if(m_pCourt.m_ServicePhase != EServicePhase.e_SP_Position && CMath.Abs(m_Inertia.x) <= SpeedY)
		{
			// Inside the band and outside service positioning, slow lateral motion stops, and the
			// AI is placed exactly on the target x.
			if(m_Info.Soul == ESoul.e_AI)
			{
				x = AutoSweetSpot.x;
			}
			m_Inertia.x = 0;
		}
			
		if(!m_Inertia.x && !m_Inertia.y)
		{
			// Accumulates frame time while neither inertia component is set, and restarts at zero
			// on any movement.
			m_PerfectPositionSecond += CGameTe.m_SecondByFrame;
		}
		else
		{
			m_PerfectPositionSecond = 0;
		}
	}

	internal void AimHuman(bool AutoMove = true)
	{
		CBall Ball = m_pCourt.m_Ball;
		//
		CTooFloat PowerCoeff = new CTooFloat(720000) / (CMath.Abs(y>>1) + 400) * CGameTe.m_SecondByFrame;
		// PowerCoeff is the per-frame growth of m_Vjx, and it shrinks as |y>>1| grows. Outside the
		// service, doubles on the other team scale it by the lane-width ratio.
		bool ServicePhase = m_pCourt.m_ServicePhase <= EServicePhase.e_SP_End1 && m_Num == m_pCourt.m_Server;
		if(m_pCourt.m_DoubleTeam[1-(m_Num&1)] && !ServicePhase)
		{
			PowerCoeff *= (CCourt.es_GroundLaneOutside / CCourt.es_GroundLaneInside);
		}
		// Pressing x in a new direction restarts m_Vjx at ±100, plus the ignored frames' worth
		// under lag. It then grows by PowerCoeff on every frame the direction is held.
		if(m_Jx > 0)
		{
			if(m_Vjx > 0)
			{
				m_Vjx += PowerCoeff;
			}
			else
			{
				m_Vjx = 100;
				if(m_pCourt.m_NbLagFrame != 0) m_Vjx += PowerCoeff * m_NbFrameIgnoredForStrike;	
			}
		}
		else if(m_Jx < 0)
		{
			if(m_Vjx < 0)
			{
				m_Vjx -= PowerCoeff;
			}
			else
			{
				m_Vjx = -100;
				if(m_pCourt.m_NbLagFrame != 0) m_Vjx -= PowerCoeff * m_NbFrameIgnoredForStrike;	
			}
		}
		else
		{
			// With x released, m_Vjx is scaled by CTF.Pc(20) raised to the frame duration, so the
			// decay over one second does not depend on frame length.
			m_Vjx *= CMath.Pow(CTF.Pc(20), CGameTe.m_SecondByFrame);
		}

		// Because && binds tighter than ||, there are three slice triggers: fire 1 with no combo
		// and the stick toward +side, any serve with the stick that way, or fire 2 with the stick
		// centred outside the service.
		if(m_ComboShot == EComboShot.e_CBS_None && m_Fire == 1 && m_Jy * m_Side > 0
		|| ServicePhase == true && m_Jy * m_Side > 0 || ServicePhase == false && m_Fire == 2 && m_Jy == 0)
		{
			if(m_Wjx) m_Wjx += GetSliceSpinRate(CGameTe.m_SecondByFrame);
			else	  m_Wjx = 20;
		}
		else if(m_Jy * m_Side < 0)
		{
			CTooFloat SkillFactor = m_Skill[18] * CTF.m_1percent;
			// Top spin grows each frame but never falls below GetTopSpinBase for the m_Skill[18]
			// factor.
			m_Wjz = CMath.Max(m_Wjz + GetTopSpinRate(SkillFactor, CGameTe.m_SecondByFrame), GetTopSpinBase(SkillFactor));
		}

		if(Ball.m_GoSide * m_Side > 0)
		{
			// Time to jump at the net
			CheckVolleyJump();
			m_Aimed = true;
		}
		if(AutoMove == true)
		{
			MoveHuman(EMoveMode.e_Aim, AutoMove);
		}

		// The button sets the low value and the stick adds 4 or 8; for example, fire 2 with Jy < 0
		// gives 10. m_PreparationTime counts how long this code stays unchanged.
		int Preparation;
		switch(m_Fire)
		{
			default : Preparation = 0;break;
			case 1 : Preparation = 1;if(m_Jy*m_Side > 0) Preparation+= 4;break;
			case 2 : Preparation = 2;if(m_Jy > 0) Preparation += 4;else if(m_Jy < 0) Preparation += 8;break;
			case 3 : Preparation = 3;if(m_Jy > 0) Preparation += 4;else if(m_Jy < 0) Preparation += 8;break;
		}
		if(Preparation != m_LastPreparation)
		{
			m_LastPreparation = Preparation;
			m_PreparationTime = 0;
		}
		else
		{
			m_PreparationTime += CGameTe.m_SecondByFrame;
		}
		if(AutoMove == true && (int)m_Info.Level >= 5)
		{
			if(m_NbFrameToStrike != es_FTS_Unknown && m_FutureAnim != EAnimation.es_None)
			{
				// Anticipate execution
				Racket(true);
			}
		} 
		// For example, Jy = -3 on side -1 gives 1, so the combo tables compare directions relative
		// to the player's side.
		int LeftStick = m_Jy > 0 ? 1 : m_Jy < 0 ? -1 : 0;
		LeftStick *= m_Side;

		if((int)m_ComboShot == 0)
		{	// handle CS activation
			// Every table whose first (Fire, Jy) entry matches is taken, and a later match
			// replaces an earlier one.
			for(int i = 0; i < 3; i++)
			{
				if(m_Fire == (int)m_ComboStep[i][0].Fire && LeftStick == (int)m_ComboStep[i][0].Jy)
				{
					m_ComboShot = (EComboShot)i;
					m_ComboShotStep = 1;
				}
			}
		}
		else if(m_ComboShotActivated == false && m_Fire == (int)m_ComboStep[(int)m_ComboShot][m_ComboShotStep].Fire
			 && LeftStick == (int)m_ComboStep[(int)m_ComboShot][m_ComboShotStep].Jy)
		{	// following CS actions
			// Reaching step 3, or an entry with negative Fire, activates the combo, after which
			// this branch no longer advances it.
			m_ComboShotStep++;
			m_LastComboPhaseTime = CGameTe.m_CurrentTime;
			if(m_ComboShotStep == 3 || (int)m_ComboStep[(int)m_ComboShot][m_ComboShotStep].Fire < 0)
			{	// Activate phase ?
				m_ComboShotActivated = true;
			}
		}
		else if(m_Fire != (int)m_ComboStep[(int)m_ComboShot][m_ComboShotStep - 1].Fire
			 || LeftStick != (int)m_ComboStep[(int)m_ComboShot][m_ComboShotStep - 1].Jy)
		{	// same actions, or trying a new CS
			// Leaving the last matched entry drops the combo, unless the stick is centred between
			// two not-yet-activated entries of opposite Jy sign. Before activation, another table
			// sharing the first m_ComboShotStep entries and matching the input takes over instead.
			if(m_ComboShotActivated == true || m_ComboStep[(int)m_ComboShot][m_ComboShotStep - 1].Jy * m_ComboStep[(int)m_ComboShot][m_ComboShotStep].Jy >= 0
				|| LeftStick != 0)
			{
				bool IsNewCS = false;
				if(m_ComboShotActivated == false)
				{
					for(int NewCS = 0; NewCS < 3; NewCS++)
					{
						if(NewCS != (int)m_ComboShot)
						{
							int i;
							for(i = 0; i < m_ComboShotStep; i++)
							{
								if(m_ComboStep[NewCS][i].Fire != m_ComboStep[(int)m_ComboShot][i].Fire
									|| m_ComboStep[NewCS][i].Jy != m_ComboStep[(int)m_ComboShot][i].Jy)
								{
									break;
								}
							}
							if(i == (int)m_ComboShotStep && m_Fire == (int)m_ComboStep[NewCS][m_ComboShotStep].Fire
								&& LeftStick == (int)m_ComboStep[NewCS][m_ComboShotStep].Jy)
							{
								m_ComboShot = (EComboShot)NewCS;
								m_ComboShotStep++;
								IsNewCS = true;
								break;
							}
						}
					}
				}
				if(IsNewCS == false)
				{
					m_ComboShotActivated = false;
					m_ComboShot = EComboShot.e_CBS_None;
				}
			}
		}
		else
		{
			// Holding the last matched input only refreshes the timestamp.
			m_LastComboPhaseTime = CGameTe.m_CurrentTime;
		}
	}

	internal void ComputeBallTimeToPlayer(bool Aiming)
	{
		CBall Ball = m_pCourt.m_Ball;
		// During service phases up to e_SP_End1, only the returner runs this.
		if(m_pCourt.m_ServicePhase <= EServicePhase.e_SP_End1 && m_Num != m_pCourt.m_Returner) return;
		if((int)m_Info.Level >= 4)
		{
			m_pCourt.SetDangerZone(this);
		}
		int Step, Direction;
		// For example, y 1000, scale 1 and side 1 give StrikeY 960; m_Good.y gets the same offset
		// back at the end.
		CTooFloat StrikeY = y - 40 * m_ScaleFromBaseHeight * m_Side;
		m_BallTooHighStrike = false;
		m_NbFrameToStrikeAlt = es_FTS_Unknown;
		// The search resumes from the last good step, going forward or backward depending on which
		// side of that step's ball y StrikeY lies.
		if(m_GoodBallStep <= 0)
		{
			m_GoodBallStep = 1;
			Direction = 1;
		}
		else if(StrikeY * m_Side >= Ball.GetStep(m_GoodBallStep, false).Pos.y * m_Side)
		{
			Direction = 1;
		}
		else
		{
			Direction = -1;
			if(m_GoodBallStep == Ball.m_NbStepAhead - 1 && m_GoodBallStep > 0) m_GoodBallStep--;
		}
		bool ClampedToCurrentStep = false;
		Step = m_GoodBallStep;
		// Stops at the step whose interval from the previous step's ball y contains StrikeY, or at
		// either end. Going back past the current step either rejects a ball behind the player
		// (Step = -1) or clamps to the current step.
		for(;;)
		{
			if(Direction > 0)
			{
				if(Step >= Ball.m_NbStepAhead - 1) break;
			}
			else
			{
				if(Step <= 0) break;
				if(Step < Ball.m_CurrentStep)
				{
					if(Ball.y * m_Side > (y * m_Side + es_BehindStrikeDist) * m_ScaleFromBaseHeight + 50)
					{
						Step = -1;
					}
					else
					{
						m_GoodBallStep = Step = Ball.m_CurrentStep;
						ClampedToCurrentStep = true;
					}
					break;
				}
			}
			m_GoodBallStep = Step;
			if((StrikeY * m_Side).GetInt() >= (Ball.GetStep(m_GoodBallStep - 1, false).Pos.y * m_Side).GetInt()
				&& (StrikeY * m_Side).GetInt() <= (Ball.GetStep(m_GoodBallStep, false).Pos.y * m_Side).GetInt())
			{
				break;
			}
			Step += Direction;
		}
		SPointTF BallPos = Ball.GetStep(m_GoodBallStep, false).Pos;
		SPointTF InertiaPos;
		GetInertiaPos(out InertiaPos, false);
		CTooFloat InertiaX = CMath.Abs(InertiaPos.x) < 50 ? CTF.m_0 : InertiaPos.x;
		CTooFloat ReachLeft, ReachRight;
		// In doubles without fire, a ball whose x has the opposite sign from the inertial x is
		// also unreachable; that x counts as zero within 50 of x = 0.
		bool Unreachable = Step >= Ball.m_NbStepAhead - 1 || Step <= 0 || m_pCourt.m_DoubleTeam[m_Num & 1] && m_Fire == 0 && CMath.OppSign(BallPos.x, InertiaX);
		GetRacketReach(m_Rotation, out ReachLeft, out ReachRight, false);
		m_IK.m_TooFarOfBallOnX = false;
		// For example, good step 30 and current step 25 give 6 frames.
		m_NbFrameToStrikeBeforePrediction = m_GoodBallStep - Ball.m_CurrentStep + 1;
		if(!Unreachable && (m_SpriteState.m_Anim < EAnimation.e_NbStrike || m_FutureAnim != EAnimation.es_None && (m_GoodBallStep - Ball.m_CurrentStep) * CGameTe.m_SecondByFrame <= m_Anim[(int)m_FutureAnim].m_InfoSup[0] + (m_Inertia.y * m_Side < 0 ? CTF.Pc(20) : CTF.m_0)))
		{	// Predict the player's moves until the impact
			bool StopWatchStarted = CToo.m_StopWatch.StartIfNeeded();
			bool BallInReach = false, BallLeftOfReach = false, BallRightOfReach = false;
			double StartMs = CToo.m_StopWatch.GetElapsedMs();
			CTooFloat InitialDifX = BallPos.x - x, LastDifX = InitialDifX;
			int SavedFire = m_Fire;
			// MoveHuman changes these values during the trial, so they are saved here and restored
			// after the loop. m_NbFrameToStrike is not restored, and both exits below rewrite it.
			CTooFloat SavedX = x, SavedY = y, SavedInertiaX = m_Inertia.x, SavedInertiaY = m_Inertia.y, SavedJx = m_Jx, SavedJy = m_Jy, PrevY = y;
			SPointTF FuturePos;
			int NbStep = m_GoodBallStep - Ball.m_CurrentStep;
			int InitialGoodBallStep = m_GoodBallStep;
			if(m_Fire != 0)
			{
				// While fire is held, the trial moves on inertia alone.
				m_Jx = m_Jy = 0;
			}
			for(int Frame = 0; Frame <= NbStep; Frame++)
			{
				CBall.CAll BallStep = Ball.GetStep(Ball.m_CurrentStep + Frame, false);
				SPointTF StepPos = BallStep.Pos;
				bool MissedOnX = false;
				bool StopY = true;
				CTooFloat MoveX = m_Fire == 0 ? m_Jx : m_Inertia.x;
				m_IK.m_TooFarOfBallOnX = false;
				GetInertiaPos(out FuturePos, false, Frame * CGameTe.m_SecondByFrame);
				if(m_Inertia.y * m_Side > 0)
				{
					if(CMath.Abs(FuturePos.y) < 1589) StopY = false;
				}
				else if(CMath.Abs(FuturePos.y) > CMath.Abs(StepPos.y))
				{
					StopY = false;
				}
				if(StopY && Frame > 0) m_Jy = 0;
				// The ball's x is classed against the reach around the start x and around the
				// simulated x. Once the ball is in reach, or has been seen on both sides, x input
				// stops.
				if(m_Striking == EStrikePhase.e_Before)
				{
					if(StepPos.x < SavedX - ReachLeft) BallLeftOfReach = true;
					else if(StepPos.x > SavedX + ReachRight) BallRightOfReach = true;
					else BallInReach = true;
					if(StepPos.x < x - ReachLeft)
					{
						m_IK.m_TooFarOfBallOnX = true;
						if(MoveX < 0 || BallStep.Speed.x > 0) MissedOnX = true;
						BallLeftOfReach = true;
						if(BallRightOfReach) m_Jx = 0;
					}
					else if(StepPos.x > x + ReachRight)
					{
						m_IK.m_TooFarOfBallOnX = true;
						if(MoveX > 0 || BallStep.Speed.x < 0) MissedOnX = true;
						BallRightOfReach = true;
						if(BallLeftOfReach) m_Jx = 0;
					}
					else
					{
						BallInReach = true;
						if(Frame > 0) m_Jx = 0;
					}
				}
				if((InitialDifX ^ LastDifX) < 0) m_Jx = 0;
				bool TooHigh = StepPos.z > m_MaxHeight;
				if(!m_IK.m_TooFarOfBallOnX && Frame == NbStep && !TooHigh) break;
				EMoveMode PredictiveMode = EMoveMode.e_Predictive;
				if(m_Fire != 0) PredictiveMode |= EMoveMode.e_Aim;
				m_NbFrameToStrike = NbStep + 1;
				MoveHuman(PredictiveMode, m_Fire != 0);
				CTooFloat MoveY = y - PrevY;
				CTooFloat DifX = BallPos.x - x;
				bool BallBehind = StepPos.y * m_Side > (y * m_Side + es_BehindStrikeDist) * m_ScaleFromBaseHeight + 12;
				bool GoingAway = CMath.Abs(DifX) > CMath.Abs(LastDifX) && (m_Fire != 0 || CMath.Abs(m_Inertia.x) < m_MaxSpeed - CTF.m_Half);
				if(GoingAway) MissedOnX = false;
				// The trial ends once the player stops gaining, or drifts away, and the ball is
				// behind or out of x reach without a miss. A behind ball takes one frame off the
				// count.
				if((CMath.Abs(MoveY) < 1 || MoveY * m_Side < 0 && BallBehind || GoingAway) && (!TooHigh || BallBehind)
					&& (m_Fire != 0 || m_Jy == 0) && (BallBehind || m_IK.m_TooFarOfBallOnX && !MissedOnX))
				{
					if(m_IK.m_TooFarOfBallOnX && ClampedToCurrentStep) Unreachable = true;
					if(BallBehind) m_NbFrameToStrike--;
					break;
				}
				LastDifX = DifX;
				StrikeY += MoveY;
				// The target step follows the simulation: a miss, or a strike line past the ball,
				// moves it later and lengthens the trial, and moving ahead moves it earlier.
				// Hitting either end of the prediction makes the ball unreachable.
				if(MissedOnX)
				{
					if(Ball.m_CurrentStep + Frame >= m_GoodBallStep)
					{
						if(m_GoodBallStep >= Ball.m_NbStepAhead - 2)
						{
							Unreachable = true;
							break;
						}
						m_GoodBallStep++;
						NbStep++;
					}
				}
				else if(MoveY * m_Side < 0)
				{
					if(!m_IK.m_TooFarOfBallOnX && Frame == NbStep - 1) break;
					if((StrikeY * m_Side).GetInt() < (Ball.GetStep(m_GoodBallStep - 1, false).Pos.y * m_Side).GetInt())
					{
						if(m_GoodBallStep <= 0)
						{
							Unreachable = true;
							break;
						}
						m_GoodBallStep--;
						NbStep--;
					}
				}
				else if((StrikeY * m_Side).GetInt() > (Ball.GetStep(m_GoodBallStep, false).Pos.y * m_Side).GetInt())
				{
					if(m_GoodBallStep >= Ball.m_NbStepAhead - 2)
					{
						Unreachable = true;
						break;
					}
					m_GoodBallStep++;
					NbStep++;
				}
				else if(TooHigh && Frame == NbStep)
				{
					m_GoodBallStep++;
					NbStep++;
				}
				PrevY = y;
			}
			m_Fire = SavedFire;
			x = SavedX;
			y = SavedY;
			m_Jx = SavedJx;
			m_Jy = SavedJy;
			m_Inertia.x = SavedInertiaX;
			m_Inertia.y = SavedInertiaY;
			m_ElapsedMsForImpactPrediction += CToo.m_StopWatch.GetElapsedMs() - StartMs;
			m_NbImpactPredictionLoop++;
			// Having seen the ball within reach overrides unreachability unless a fault was
			// already guessed; otherwise a moved target rechecks the doubles side rule.
			if((BallInReach || BallLeftOfReach && BallRightOfReach) && (m_KnowGoodPos & EKnowGoodPos.e_KGP_GuessedFault) == 0)
			{
				Unreachable = false;
			}
			else if(!Unreachable && m_GoodBallStep != InitialGoodBallStep)
			{
				Unreachable = m_pCourt.m_DoubleTeam[m_Num & 1] && m_Fire == 0 && CMath.OppSign(Ball.GetStep(m_GoodBallStep, false).Pos.x, InertiaX);
			}
			if(StopWatchStarted) CToo.m_StopWatch.Stop();
		}
		SPointTF GoodPos = Ball.GetStep(m_GoodBallStep, false).Pos;
		// For example, step 29 at 0.02 s per frame with ball time 0.5 s gives 0.1 s.
		CTooFloat TimeLeft = (m_GoodBallStep + 1) * CGameTe.m_SecondByFrame - Ball.m_Time;
		CTooFloat MinTimeLeft = CTF.Pc(-10);
		if(GoodPos.z < 200 && CMath.Abs(y) < 700) MinTimeLeft = CTF.Pc(-50);
		CTooFloat TimeToGo;
		SPointTF TargetPos = new SPointTF(GoodPos.x, GoodPos.y, 0);
		if(x > GoodPos.x - m_MaxRacketReachLeft)
		{
			TargetPos.x -= m_MaxRacketReachLeft;
		}
		else if(x < GoodPos.x - m_MaxRacketReachRight)
		{
			TargetPos.x -= m_MaxRacketReachRight;
		}
		else
		{
			TargetPos.x = x;
		}
		// Through short-circuiting, TimeLeftToGoThere overwrites TimeLeft only for a reachable
		// ball at least 175 away on x with no strike animation playing.
		if(Unreachable || CMath.Abs(x - GoodPos.x) >= 175 && m_SpriteState.m_Anim >= EAnimation.e_NbStrike
			&& (TimeLeft = TimeLeftToGoThere(ref TargetPos, TimeLeft, ref InertiaPos, out TimeToGo, ETimeLeftMode.e_TLM_Normal)) < MinTimeLeft)
		{
			m_NbFrameToStrike = es_FTS_Unknown;
			if(TimeLeft < CTF.Pc(-25)) m_Good.x = GoodPos.x;
			else m_Good.x = x;
			if(!Unreachable) m_NbFrameToStrikeAlt = m_GoodBallStep - Ball.m_CurrentStep + 1;
			m_Good.y = y;
			m_Good.z = es_AimRunGoodDist;
			return;
		}
		// Runs at most once while e_KGP_GuessedFault stays set, and only before the first rebound.
		if((m_KnowGoodPos & EKnowGoodPos.e_KGP_GuessedFault) == 0 && Ball.m_NbRebound == 0 && Ball.m_ReboundStep[0] != -1 && m_pCourt.m_Match != 0)
		{	// Guess if the ball will be out
			m_KnowGoodPos |= EKnowGoodPos.e_KGP_GuessedFault;
			CTooFloat LaneX = m_pCourt.m_DoubleTeam[m_pCourt.BallGoToTeam()] ? CCourt.es_GroundLaneOutside : CCourt.es_GroundLaneInside;
			CTooFloat OutX = CMath.Abs(Ball.m_ReboundPos.x) - LaneX - CCourt.es_BallRadiusInRebound;
			CTooFloat OutY = CMath.Abs(Ball.m_ReboundPos.y) - 1189 - CCourt.es_BallRadiusInRebound;
			int LateFaultGuess;
			if(y * m_Side > Ball.m_ReboundPos.y * m_Side)
			{
				LateFaultGuess = m_StyleToLateFaultGuessAfterRebound[(int)m_InfoBnk.Style];
			}
			else
			{
				LateFaultGuess = m_StyleToLateFaultGuessBeforeRebound[(int)m_InfoBnk.Style];
			}
			// Beyond 80 on x or 160 on y the ball is always judged out; smaller margins depend on
			// Random, e.g. OutX 20 with guess 3 calls Random(7).
			if(OutX > 0 && (OutX > 80 || CGameTe.Random((OutX / 5 + LateFaultGuess).GetInt()) != 0)
				|| OutY > 0 && (OutY > 160 || CGameTe.Random((OutY / 10 + LateFaultGuess).GetInt()) != 0))
			{
				Ball.m_Fault = EFault.e_GuessedOut;
				if(m_Striking != EStrikePhase.e_None)
				{
					m_SpriteState.SetAnim3d(EAnimation.e_NbStrike, true, default(CTooFloat), EAnimation.e_Forehand);
					m_Striking = EStrikePhase.e_None;
				}
			}
		}
		m_NbFrameToStrikeAlt = m_NbFrameToStrike = m_GoodBallStep - Ball.m_CurrentStep + 1;
		m_Good = GoodPos;
		m_Good.y += 40 * m_ScaleFromBaseHeight * m_Side;
		// The height case sets m_BallTooHighStrike, which AutoPos uses to back the human off.
		if(m_NbFrameToStrike < 0 || m_Good.z > m_MaxHeight * CTF.Pc(125))
		{
			if(m_Good.z > m_MaxHeight * CTF.Pc(125))
			{
				m_BallTooHighStrike = true;
			}
			m_NbFrameToStrike = es_FTS_Unknown;
			m_Good.x = x;
			m_Good.y = y;
			m_Good.z = es_AimRunGoodDist;
		}
		m_KnowGoodPos |= EKnowGoodPos.e_KGP_Yes;
	}

	internal static bool Is(EMoveMode Mode, EMoveMode Flag)
	{
		// True only when every bit of Flag is present; a zero Flag is always true.
		return (Mode & Flag) == Flag;
	}
}
