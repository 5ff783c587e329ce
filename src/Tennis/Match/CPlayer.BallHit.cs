/*
 * Decides whether a player's racket meets the ball, and shapes the outgoing shot. BallHit filters
 * a contact by frame, serve phase, last hitter, side, height and a depth window. It uses
 * GetRacketReach for lateral reach and IsBallInRacketZone for a swept racket rectangle, and on a
 * hit it rewrites the ball's m_Origin and m_GoSide. PhysicalPrecision perturbs a launch velocity
 * and spin by precision, either randomly or at fixed extremes; GetPrecisionZone runs both extremes
 * through the ball simulation to size the landing zone. Static scratch fields (the racket
 * rectangle arrays, m_PhysicalMat) are shared by every instance and overwritten on each call.
 */
using System;
using UnityEngine;

internal partial class CPlayer : CSkinEntity
{
	internal void GetPrecisionZone(SStrikeContext Sc)
	{
		CTooFloat wx = Sc.Wx;
		CTooFloat wz = Sc.Wz;
		SPointTF aimDir = new SPointTF(Sc.AimX, Sc.TargetY, 0);
		aimDir.x -= Sc.BallPos.x;
		aimDir.y -= Sc.BallPos.y;
		// The atan2 result is scaled so that an angle of m_Pi maps to 2048 units, and the sign is
		// flipped.
		Sc.DirAngle = -CMath.Atan2(aimDir.x, aimDir.y) * ((CTooFloat)2048 / CTF.m_Pi);
		CBall ball = CPlayer.m_pCourt.m_Ball;
		SPointTF ballSpeed;
		// Produces the unperturbed launch speed and spins for the aimed shot. The loop below
		// restarts from these values on each pass, so each extreme is measured independently.
		this.SendBallToSub(Sc.BallPos, out ballSpeed, ref Sc.AimX, ref Sc.TargetY, Sc.Speed, ref wz, ref wx, Sc.SkillNum, Sc.Precision, Sc.StrikeType, Sc.CurvedSlice, Sc.NbRebound != 0, true);
		CRectangleTF precisionZone = Sc.PrecisionZone;
		// xl accumulates half of each pass's absolute lateral miss, so after both passes it holds
		// their average.
		precisionZone.xl = 0;
		SPointTF initialSpeed = ballSpeed;
		CTooFloat initialWz = wz;
		CTooFloat initialWx = wx;
		SPointTF forward = new SPointTF(Sc.AimX - Sc.BallPos.x, Sc.TargetY - Sc.BallPos.y, 0);
		forward.Normalize();
		SPointTF side = new SPointTF(forward.y, -forward.x, 0);
		// Pass 0 uses the MinLength extreme (forced downward, negative horizontal angle) and pass
		// 1 the MaxLength extreme (upward, positive horizontal angle).
		for (int i = 0; i < 2; i++)
		{
			ballSpeed = initialSpeed;
			wz = initialWz;
			wx = initialWx;
			this.PhysicalPrecision(Sc, ref ballSpeed, ref wz, ref wx, (i == 0) ? CPlayer.EPhysicalPrecision.e_EPP_MinLength : CPlayer.EPhysicalPrecision.e_EPP_MaxLength, ref Sc.BallSpeed);
			SPointTF landing = new SPointTF();
			SPointTF axis = new SPointTF();
			ball.SetSpin(wz, wx, true, Sc.CurvedSlice ? ESpinMode.e_SM_Dribble : ESpinMode.e_SM_Normal, ref Sc.BallPos, ref ballSpeed, ref axis);
			// Simulates the perturbed ball to its landing point; the offset from the aim point is
			// then split into a lateral part along side and a depth part along forward.
			ball.ComputeStepAhead(0, ref landing, ref Sc.BallPos, ref ballSpeed, ref axis, false, true);
			SPointTF offset = new SPointTF(landing.x - Sc.AimX, landing.y - Sc.TargetY, 0);
			CTooFloat lateral = offset * side;
			CTooFloat depth = offset * forward;
			CTooFloat height = landing.z;
			precisionZone.xl += CMath.Abs(lateral) / 2;
			if (i == 0)
			{
				// The short extreme sets yd, which is never larger than Pc(-20); xr temporarily
				// stores this pass's landing height.
				precisionZone.yd = CMath.Min(CTF.Pc(-20), depth);
				precisionZone.xr = height;
			}
			else
			{
				// The long extreme sets yu, which is never smaller than Pc(40).
				precisionZone.yu = CMath.Max(CTF.Pc(40), depth);
				if (height < precisionZone.xr)
				{
					// After the swap, xr holds the lower of the two landing heights and height
					// holds the higher one.
					CToo.Swap<CTooFloat>(ref height, ref precisionZone.xr);
				}
				if (height > 0)
				{
					if (precisionZone.xr != height)
					{
						// With both heights known, xr becomes -low/(high-low), where zero lies
						// between the two heights. It is then divided by the clamped 2·Precision
						// and reduced by es_PP_AverageDownAngleRatio.
						precisionZone.xr = -precisionZone.xr / (height - precisionZone.xr);
						precisionZone.xr /= CMath.Clamp<CTooFloat>(2 * Sc.Precision, CTF.m_Half, 3);
						precisionZone.xr -= CMath.Min(CTF.m_Half, precisionZone.xr) * (CTF.m_1 - CCourt.es_PP_AverageDownAngleRatio);
					}
					else
					{
						// With equal heights the ratio would divide by zero, so a fixed formula in
						// the height is used instead.
						precisionZone.xr = (15 - height) / 30;
					}
				}
				else
				{
					// When even the higher landing height is not above zero, xr is set to 1.
					precisionZone.xr = 1;
				}
			}
		}
	}

	/// <summary>
	/// Sweeps a racket rectangle through the current animation and tests the ball's last move
	/// against it. It returns only No, ErrorBehind or ErrorFront, never Yes, and it fills the
	/// static m_Racket* scratch arrays.
	/// </summary>
	internal EBallHit IsBallInRacketZone()
	{
		// Sprite animations numbered 22 or above have no strike timing here, and m_Anim is indexed
		// below with this value.
		if ((byte)this.m_SpriteState.m_Anim >= 22)
		{
			return EBallHit.e_BH_No;
		}
		// Time measured from the animation's strike moment (m_InfoSup[0]). Late offsets are scaled
		// before the window test, so the window is asymmetric.
		CTooFloat timeOffset = this.m_SpriteState.m_CurrentTime - this.m_Anim[(int)this.m_SpriteState.m_Anim].m_InfoSup[0];
		CTooFloat timeRange = CTF.Pc(20);
		if (timeOffset > 0)
		{
			timeOffset *= CTF.Pc(170);
		}
		if (timeOffset > timeRange || timeOffset < -timeRange)
		{
			return EBallHit.e_BH_No;
		}
		// After the window test, the offset's magnitude is at most one, and it drives the
		// rotations below.
		timeOffset /= timeRange;
		CBall ball = CPlayer.m_pCourt.m_Ball;
		SPointTF start = this.StrikeRacketStart(this.m_SpriteState.m_Anim);
		start.x *= (CTooFloat)this.m_Side;
		start.y *= (CTooFloat)this.m_Side;
		SPointTF end = this.StrikeRacketEnd(this.m_SpriteState.m_Anim);
		end.x *= (CTooFloat)this.m_Side;
		end.y *= (CTooFloat)this.m_Side;
		CTooFloat zero = 0;
		end.z = zero;
		start.z = zero;
		end -= start;
		CTooFloat startAngle = timeOffset * (CTooFloat)1024;
		int startRot = startAngle.GetInt();
		// The end point turns twice as far as the start point, so the racket segment pivots as
		// well as moving. Both rotations are mirrored when the start lies on the other side.
		int endRot = (timeOffset * (CTooFloat)2048).GetInt();
		if (start.x * (CTooFloat)this.m_Side < 0)
		{
			startRot *= -1;
			endRot *= -1;
		}
		CTooFloat px = start.x;
		CTooFloat py = start.y;
		start.x = px * CTF.Cos(startRot) + py * CTF.Sin(startRot);
		start.y = py * CTF.Cos(startRot) - px * CTF.Sin(startRot);
		px = end.x;
		py = end.y;
		end.x = px * CTF.Cos(endRot) + py * CTF.Sin(endRot);
		end.y = py * CTF.Cos(endRot) - px * CTF.Sin(endRot);
		end += start;
		start += this.m_Pos;
		end += this.m_Pos;
		// Both ends are pushed back along y by a scale- and side-dependent depth before the
		// rectangle is built.
		CTooFloat depthOffset = 40 * this.m_ScaleFromBaseHeight * (CTooFloat)this.m_Side * CTF.Pc(80);
		start.y -= depthOffset;
		end.y -= depthOffset;
		SPointTF dir = end - start;
		dir.Normalize();
		SPointTF normal;
		normal.x = dir.y;
		normal.y = -dir.x;
		normal.z = 0;
		CTooFloat halfWidth = 35;
		// Corners 0–3 go round the rectangle. m_RacketRectDir[j] runs from corner j toward corner
		// j+1, and halfWidth is 35 on each side of the segment.
		CPlayer.m_RacketRect[0] = start + normal * halfWidth;
		CPlayer.m_RacketRect[1] = end + normal * halfWidth;
		CPlayer.m_RacketRect[2] = end - normal * halfWidth;
		CPlayer.m_RacketRect[3] = start - normal * halfWidth;
		CPlayer.m_RacketRectDir[0] = dir;
		CPlayer.m_RacketRectDir[1] = -normal;
		CPlayer.m_RacketRectDir[2] = -dir;
		CPlayer.m_RacketRectDir[3] = normal;
		CPlayer.m_RacketBallPos[0] = ball.m_Previous[0].Pos;
		CPlayer.m_RacketBallPos[1] = ball.m_Pos;
		// The test is done in the horizontal plane: the ball's height is dropped for both its
		// previous and current positions.
		CPlayer.m_RacketBallPos[0].z = (CPlayer.m_RacketBallPos[1].z = 0);
		int i = 0;
		while (i < 2)
		{
			CPlayer.m_RacketClipFlag[i] = 0;
			int j = 0;
			while (j < 4)
			{
				SPointTF toBall = CPlayer.m_RacketBallPos[i] - CPlayer.m_RacketRect[j];
				SPointTF toOpposite = CPlayer.m_RacketRect[j + 2 & 3] - CPlayer.m_RacketRect[j];
				// Sets bit j when the ball lies on the opposite side of corner j from corner j+2,
				// measured along direction j+1. A set bit marks the point as outside one edge
				// line.
				if (toBall * CPlayer.m_RacketRectDir[j + 1 & 3] * (toOpposite * CPlayer.m_RacketRectDir[j + 1 & 3]) < 0)
				{
					CPlayer.m_RacketClipFlag[i] |= 1 << j;
				}
				j++;
			}
			i++;
		}
		// When both points are outside the same edge, the segment between them cannot cross the
		// rectangle.
		if ((CPlayer.m_RacketClipFlag[0] & CPlayer.m_RacketClipFlag[1]) != 0)
		{
			return EBallHit.e_BH_No;
		}
		// Both points are outside, but on different edges. Each edge that only one point violates
		// is examined, and a j of 4 after the loop means no edge passed, giving No.
		if (CPlayer.m_RacketClipFlag[0] != 0 && CPlayer.m_RacketClipFlag[1] != 0)
		{
			int j = 0;
			while (j < 4)
			{
				if (((CPlayer.m_RacketClipFlag[0] ^ CPlayer.m_RacketClipFlag[1]) & 1 << j) != 0)
				{
					for (i = 0; i < 2; i++)
					{
						SPointTF fromPrevious = CPlayer.m_RacketBallPos[0] - CPlayer.m_RacketRect[j + i & 3];
						SPointTF fromCurrent = CPlayer.m_RacketBallPos[1] - CPlayer.m_RacketRect[j + i & 3];
						CPlayer.m_RacketRes[i] = fromPrevious * CPlayer.m_RacketRectDir[j + 1 & 3] * (fromCurrent * CPlayer.m_RacketRectDir[j + 1 & 3]);
						if (CPlayer.m_RacketRes[i] < 0)
						{
							break;
						}
					}
					if (i == 2 && CPlayer.m_RacketRes[0] * CPlayer.m_RacketRes[1] <= 0)
					{
						break;
					}
				}
				j++;
			}
			if (j == 4)
			{
				return EBallHit.e_BH_No;
			}
		}
		// The sign of the result depends on which side of the racket end the ball lies, along
		// normal, corrected for the player's side and the swing direction.
		CTooFloat sideSign = 1;
		if (dir.x * (CTooFloat)this.m_Side < 0)
		{
			sideSign = -1;
		}
		if ((CPlayer.m_RacketBallPos[1] - end) * normal * sideSign < 0)
		{
			return EBallHit.e_BH_ErrorBehind;
		}
		return EBallHit.e_BH_ErrorFront;
	}

	/// <summary>
	/// Reports whether the ball is struck during this frame. Any non-No result also redirects the
	/// ball, so the order of the early checks matters.
	/// </summary>
	internal EBallHit BallHit()
	{
		CBall ball = CPlayer.m_pCourt.m_Ball;
		if (CPlayer.m_pCourt.m_Frame < this.m_DoNoStrikeBeforeFrame)
		{
			return EBallHit.e_BH_No;
		}
		// Rejects a hidden ball, a ball last played by a player whose m_Num has the same parity,
		// and, before the serve is hit, anyone but the returner.
		if (ball.m_Hidden || (CPlayer.m_pCourt.m_Last[0] & 1) == (this.m_Num & 1) || (CPlayer.m_pCourt.m_ServicePhase < EServicePhase.e_SP_Hit && CPlayer.m_pCourt.m_Returner != this.m_Num))
		{
			return EBallHit.e_BH_No;
		}
		// A player who is already striking uses m_MaxHeight. Otherwise m_MaxHeightBH applies when
		// NeedSmashBH holds.
		CTooFloat maxHeight = (this.m_Striking != EStrikePhase.e_SP_NotStriking) ? this.m_MaxHeight : (this.NeedSmashBH(ball.x, ball.y, this.x) ? this.m_MaxHeightBH : this.m_MaxHeight);
		if (ball.m_GoSide * (CTooFloat)this.m_Side < 0 || (CPlayer.m_pCourt.m_Match != 0 && ((ball.m_NbRebound >= 2 || ball.m_Fault != 0) && (this.m_Striking == EStrikePhase.e_SP_NotStriking || (CPlayer.m_pCourt.m_NetworkGame && CPlayer.m_pCourt.m_PlayerCfg == 3)))) || ball.z > maxHeight || ball.m_HitWall)
		{
			return EBallHit.e_BH_No;
		}
		// Depth limits in side-oriented y: nearLimit lies 13·scale ahead of the player and
		// farLimit 40·scale behind.
		int nearLimit = (this.y * (CTooFloat)this.m_Side + (CTooFloat)13 * this.m_ScaleFromBaseHeight).GetInt();
		int farLimit = (this.y * (CTooFloat)this.m_Side - (CTooFloat)40 * this.m_ScaleFromBaseHeight).GetInt();
		int previousBallY = (ball.m_Previous[0].Pos.y * (CTooFloat)this.m_Side).GetInt();
		int ballY = (ball.y * (CTooFloat)this.m_Side).GetInt();
		EBallHit result = EBallHit.e_BH_No;
		CTooFloat reachLeft;
		CTooFloat reachRight;
		this.GetRacketReach(this.m_Rotation, out reachLeft, out reachRight, false);
		// The ball crossed the depth window within lateral reach. Example: x=100, reachLeft=30,
		// m_RacketScale=5. Then ball.x 78 is ErrorBehind (at most 80), 85 is ErrorFront (at most
		// 90), and 95 is Yes.
		if (previousBallY <= nearLimit && ballY >= farLimit && ball.x >= this.x - reachLeft && ball.x <= this.x + reachRight)
		{
			result = EBallHit.e_BH_Yes;
			CTooFloat margin = 2 * this.m_RacketScale;
			if (ball.x <= this.x - reachLeft + margin || ball.x >= this.x + reachRight - margin)
			{
				result = EBallHit.e_BH_ErrorBehind;
			}
			else
			{
				margin = 4 * this.m_RacketScale;
				if (ball.x <= this.x - reachLeft + margin || ball.x >= this.x + reachRight - margin)
				{
					result = EBallHit.e_BH_ErrorFront;
				}
			}
		}
		else if (ballY >= nearLimit && previousBallY < nearLimit + 200 && ball.x >= this.x - reachLeft && ball.x <= this.x + reachRight)
		{
			result = this.IsBallInRacketZone();
			if (result == EBallHit.e_BH_No)
			{
				// Fallback: a swing that has not yet reached its strike moment, against a ball
				// that came from only just past nearLimit, still counts as a front error.
				if ((byte)this.m_SpriteState.m_Anim < 22 && this.m_SpriteState.m_CurrentTime < this.m_Anim[(int)this.m_SpriteState.m_Anim].m_InfoSup[0] + CTF.m_1percent && ballY >= nearLimit && previousBallY < nearLimit + 12 && ball.x >= this.x - reachLeft && ball.x <= this.x + reachRight)
				{
					result = EBallHit.e_BH_ErrorFront;
				}
				else
				{
					return EBallHit.e_BH_No;
				}
			}
		}
		else
		{
			return EBallHit.e_BH_No;
		}
		// Records the contact point, which the first PhysicalPrecision overload reads as the start
		// of the incoming direction. m_GoSide is flipped to the value the side check above
		// rejects.
		ball.m_Origin = ball.m_Pos;
		ball.m_GoSide.Set(-this.m_Side);
		return result;
	}

	/// <summary>
	/// Adds forward-movement reach to the base racket limits. The bonus is full while moving
	/// forward, and it fades to zero over m_Quarter of time after forward movement ends.
	/// </summary>
	internal void GetRacketReach(CTooFloat Rotation, out CTooFloat RacketLeft, out CTooFloat RacketRight, bool ForReplay = false)
	{
		RacketLeft = this.m_RacketLeft;
		RacketRight = this.m_RacketRight;
		CTooFloat extraReach = this.m_ScaleFromBaseHeight * 25;
		// Replay mode reads the animator states, while live play reads the sprite and leg states.
		// Otherwise the rules match.
		if (ForReplay)
		{
			if (this.m_SkinMeshLayer.m_Animator.m_CurrentAnim == EAnimation.e_Neutral)
			{
				return;
			}
			if (this.m_Animator.m_CurrentAnim != EAnimation.e_MoveForward)
			{
				CTooFloat quarter = CTF.m_Quarter;
				if (this.m_Animator.m_PreviousAnim != EAnimation.e_MoveForward || CPlayer.m_pCourt.GetUnifiedTime() - this.m_SpriteState.m_AnimStart.m_GameTime > quarter)
				{
					return;
				}
				extraReach *= CTF.m_1 - (CPlayer.m_pCourt.GetUnifiedTime() - this.m_SpriteState.m_AnimStart.m_GameTime) / quarter;
			}
		}
		else
		{
			if (this.m_SpriteState.m_Anim == EAnimation.e_Neutral)
			{
				return;
			}
			if (this.m_LegState.m_Anim != EAnimation.e_MoveForward)
			{
				CTooFloat quarter2 = CTF.m_Quarter;
				if (this.m_LegState.m_PrevAnim != EAnimation.e_MoveForward || CPlayer.m_pCourt.GetUnifiedTime() - this.m_LegState.m_PreviousAnimEndTime > quarter2)
				{
					return;
				}
				extraReach *= CTF.m_1 - (CPlayer.m_pCourt.GetUnifiedTime() - this.m_LegState.m_PreviousAnimEndTime) / quarter2;
			}
		}
		// The bonus applies only within 256 of a rotation of ±1024. Example: Rotation 1152 is 128
		// away, so half of extraReach is added, to the right reach when m_Side > 0.
		if (CMath.Abs(Rotation - 1024) < (CTooFloat)256)
		{
			CTooFloat bonus = extraReach * (1 - CMath.Abs(Rotation - 1024) / (CTooFloat)256);
			if (this.m_Side > 0)
			{
				RacketRight += bonus;
				return;
			}
			RacketLeft += bonus;
			return;
		}
		else if (CMath.Abs(Rotation + 1024) < (CTooFloat)256)
		{
			CTooFloat bonus2 = extraReach * (1 - CMath.Abs(Rotation + 1024) / (CTooFloat)256);
			if (this.m_Side < 0)
			{
				RacketRight += bonus2;
				return;
			}
			RacketLeft += bonus2;
		}
	}

	/// <summary>
	/// Derives the incoming direction from the contact point stored by BallHit and the previous
	/// ball position, divided by m_StepTime.
	/// </summary>
	internal void PhysicalPrecision(SStrikeContext Sc, ref SPointTF Speed0, ref CTooFloat Wz, ref CTooFloat Wx, CPlayer.EPhysicalPrecision Mode = CPlayer.EPhysicalPrecision.e_EPP_Normal)
	{
		CBall ball = CPlayer.m_pCourt.m_Ball;
		SPointTF incomingDir = (ball.m_Origin - ball.m_Previous[0].Pos) / ball.m_StepTime;
		this.PhysicalPrecision(Sc, ref Speed0, ref Wz, ref Wx, Mode, ref incomingDir);
	}

	/// <summary>
	/// Perturbs Speed0 and the spins according to precision. Normal mode draws random angles, while
	/// MinLength and MaxLength produce the deterministic extremes that GetPrecisionZone samples.
	/// </summary>
	internal void PhysicalPrecision(SStrikeContext Sc, ref SPointTF Speed0, ref CTooFloat Wz, ref CTooFloat Wx, CPlayer.EPhysicalPrecision Mode, ref SPointTF IncomingDir)
	{
		CTooFloat speedNorm = Speed0.Norme();
		CTooFloat precision = Sc.Precision;
		SPointTF up = new SPointTF(CTF.m_0, CTF.m_0, CTF.m_1);
		SPointTF dir = Speed0 / speedNorm;
		SPointTF sideAxis = up ^ dir;
		// The base horizontal spread varies inversely with precision, within the clamp bounds, and
		// is then multiplied by 11.
		CTooFloat horizontalSpread = CMath.Clamp(CTF.Pc(40) / precision, CTF.Pc(25), 90) * 11;
		CTooFloat horizontalDeviation = CMath.Clamp(1 - precision, CTF.Pc(25), CTF.Pc(95));
		CTooFloat verticalDeviation = horizontalDeviation;
		CTooFloat random;
		bool downward;
		switch (Mode)
		{
		case CPlayer.EPhysicalPrecision.e_EPP_Normal:
		default:
			random = CGameTe.RandomF();
			downward = ((int)(random << 2) & 1) != 0;
			break;
		case CPlayer.EPhysicalPrecision.e_EPP_MinLength:
			random = 0;
			downward = true;
			break;
		case CPlayer.EPhysicalPrecision.e_EPP_MaxLength:
			random = 0;
			downward = false;
			break;
		}
		bool isLob = Sc.StrikeType == EStrikeType.e_Strike_LobDefense || Sc.StrikeType == EStrikeType.e_Strike_LobAttack;
		// For topspin (Wz > 0), the minimum vertical spread moves from Pc(300) to Pc(100) as speed
		// rises from 2500 to 4500. Example: speed 3500 gives the halfway value.
		CTooFloat minVerticalSpread = (Wz > 0) ? CMath.Lerp(CTF.Pc(300), CTF.Pc(100), CMath.Clamp((speedNorm - 2500) / 2000, CTF.m_0, CTF.m_1)) : CTF.Pc(75);
		CTooFloat verticalSpread = CMath.Clamp(CTF.Pc(40) / precision, minVerticalSpread, 90) * 11;
		bool isReturnInNet = Sc.StrikeType == EStrikeType.e_Strike_InNet && CPlayer.m_pCourt.m_Ball.OnReturnOfServe();
		if (Sc.StrikeType == EStrikeType.e_Strike_Service || Sc.StrikeType == EStrikeType.e_Strike_InNet)
		{
			if (isReturnInNet)
			{
				// A return of serve into the net gets no angular perturbation at all.
				verticalSpread = (horizontalSpread = 0);
			}
			else
			{
				verticalSpread /= 4;
			}
			if (Sc.StrikeType == EStrikeType.e_Strike_Service)
			{
				horizontalDeviation = (verticalDeviation = CMath.Max(CTF.Pc(40), verticalDeviation));
			}
			if (downward)
			{
				verticalSpread = -verticalSpread;
			}
		}
		else
		{
			if (isLob)
			{
				verticalSpread *= 2;
			}
			if (downward)
			{
				// A downward miss is both damped and reversed, and the damping grows with slice
				// (Wx).
				verticalSpread *= -CTF.Pc(75);
				verticalDeviation *= CCourt.es_PP_AverageDownAngleRatio;
				if (Wx > 0)
				{
					verticalSpread *= 1 - CTF.Pc(75) * Wx / 50;
				}
			}
			else if (Wz > 0)
			{
				// Upward misses shrink as topspin grows, in proportion to Wz per 90.
				verticalSpread *= 1 - CTF.Pc(50) * Wz / 90;
			}
		}
		CTooFloat verticalAngle = (Mode == CPlayer.EPhysicalPrecision.e_EPP_Normal) ? (verticalSpread * CGameTe.GetGaussianNumberAbs(1, verticalDeviation)) : verticalSpread;
		// A return into the net keeps its spin unchanged.
		if (isReturnInNet)
		{
		}
		else if (Sc.StrikeType == EStrikeType.e_Strike_Service || Sc.StrikeType == EStrikeType.e_Strike_InNet)
		{
			CTooFloat spinFactor = (Mode == CPlayer.EPhysicalPrecision.e_EPP_Normal) ? (1 + CGameTe.GetGaussianNumber(CTF.Pc(10), CTF.Pc(4))) : CTF.m_1;
			Wz = Wz * spinFactor;
			Wx = Wx * spinFactor;
		}
		else
		{
			precision = CMath.Min(1, precision);
			CTooFloat initialWz = Wz;
			CTooFloat initialWx = Wx;
			// Normal mode draws the spin scatter. The extremes use a fixed value for humans, and a
			// tactic-skill-based value otherwise.
			CTooFloat spinPrecision = (Mode == CPlayer.EPhysicalPrecision.e_EPP_Normal) ? CGameTe.GetGaussianNumberAbs(1, CTF.Pc(15)) : ((this.m_Info.Soul == ESoul.e_Human) ? CTF.Pc(15) : CTF.Pc(10) + this.GetSkillRate(ESkill.e_Tactic, true) * CMath.Lerp(CTF.m_0, CTF.Pc(35), CMath.Clamp01(CTF.m_1 - precision * 2)));
			spinPrecision = CMath.Lerp(CTF.m_1, precision, spinPrecision);
			if (Wz > 0)
			{
				switch (Mode)
				{
				case CPlayer.EPhysicalPrecision.e_EPP_Normal:
				default:
					if (Wz > 5)
					{
						// Only topspin above 5 is scaled. For example, if spinPrecision were 0.5,
						// a Wz of 45 would become 25.
						Wz = (Wz - 5) * spinPrecision + 5;
					}
					Wx *= spinPrecision;
					// Speed is reduced in proportion to the topspin lost, per 90.
					Speed0 *= (1 - CTF.Pc(20) * (initialWz - Wz) / 90);
					break;
				case CPlayer.EPhysicalPrecision.e_EPP_MinLength:
					break;
				case CPlayer.EPhysicalPrecision.e_EPP_MaxLength:
					if (Wz > 5)
					{
						Wz = (Wz - 5) * spinPrecision + 5;
					}
					Wx *= spinPrecision;
					break;
				}
			}
			else if (Wx > 0)
			{
				switch (Mode)
				{
				case CPlayer.EPhysicalPrecision.e_EPP_Normal:
				default:
				{
					Wx *= spinPrecision;
					CTooFloat lostSlice = (initialWx - Wx) / 50;
					// Slice lost, per 50 of Wx, tilts the shot about sideAxis, more strongly for a
					// drop shot.
					CTooFloat sliceAngle = 91 * lostSlice;
					if (Sc.StrikeType == EStrikeType.e_Strike_DropShot)
					{
						sliceAngle *= CTF.Pc(175);
					}
					this.SetRotationAxis(CPlayer.m_PhysicalMat, ref sideAxis, sliceAngle);
					Speed0 = CPlayer.m_PhysicalMat * Speed0;
					Speed0 *= CMath.Lerp(CTF.Pc(90), CTF.m_1, spinPrecision);
					break;
				}
				case CPlayer.EPhysicalPrecision.e_EPP_MinLength:
					Wx *= spinPrecision;
					break;
				case CPlayer.EPhysicalPrecision.e_EPP_MaxLength:
					break;
				}
			}
			CAssert.Check(Wz < 200 && initialWz < 200, string.Empty);
		}
		// Widens the horizontal spread when the shot changes direction from the incoming ball.
		// Perpendicular directions give a factor of 1+4·angleFactor, and parallel ones give no
		// widening.
		if (Sc.StrikeType != EStrikeType.e_Strike_Service && Sc.StrikeType != EStrikeType.e_Strike_OnSide && !isReturnInNet)
		{
			SPointTF incoming = new SPointTF(IncomingDir.x, IncomingDir.y, 0);
			SPointTF outgoing = new SPointTF(dir.x, dir.y, 0);
			CTooFloat angleFactor = (CTooFloat)(Sc.OneHandedBackHand ? 2 : 1);
			incoming.Normalize();
			outgoing.Normalize();
			if (speedNorm > 0)
			{
				CTooFloat incomingFactor = (Sc.NbRebound != 0) ? CTF.Pc(300) : CTF.Pc(150);
				CTooFloat alignment = CMath.Abs(outgoing * incoming);
				CTooFloat speedExcess = (speedNorm - incomingFactor * IncomingDir.Norme()) / 1111;
				if (speedExcess >= 0)
				{
					// Each 1111 of outgoing speed above the scaled incoming speed halves
					// angleFactor.
					angleFactor /= CMath.Pow(2, speedExcess);
				}
				else
				{
					angleFactor *= 1 - speedExcess * CTF.Pc(50);
				}
				horizontalSpread *= 1 + CMath.Min((1 - CMath.Squared(alignment)) * 6 * angleFactor, 4 * angleFactor);
			}
		}
		CTooFloat horizontalAngle;
		switch (Mode)
		{
		case CPlayer.EPhysicalPrecision.e_EPP_Normal:
		default:
			horizontalAngle = horizontalSpread * CGameTe.GetGaussianNumber(1, horizontalDeviation);
			if (((int)(random << 10) & 1) != 0)
			{
				horizontalAngle = -horizontalAngle;
			}
			break;
		case CPlayer.EPhysicalPrecision.e_EPP_MinLength:
			horizontalAngle = -horizontalSpread;
			break;
		case CPlayer.EPhysicalPrecision.e_EPP_MaxLength:
			horizontalAngle = horizontalSpread;
			break;
		}
		if (Mode == CPlayer.EPhysicalPrecision.e_EPP_Normal && !isReturnInNet)
		{
			// Normal mode multiplies both angles by their combined normalized deviation. Returns
			// into the net are excluded, so the zero spreads set for them are never divided by.
			CTooFloat deviationNorm = CMath.Sqrt(CMath.Squared(horizontalAngle / horizontalSpread) + CMath.Squared(verticalAngle / verticalSpread));
			horizontalAngle *= deviationNorm;
			verticalAngle *= deviationNorm;
		}
		if (Sc.StrikeType != EStrikeType.e_Strike_Service && !isReturnInNet && Mode != CPlayer.EPhysicalPrecision.e_EPP_MaxLength && speedNorm > 2500)
		{
			CTooFloat powerExcess = (Sc.PowerBase - this.GetSkillRate(ESkill.e_Constancy, false)) / CTF.Pc(20);
			CTooFloat powerPenalty = CTF.Pc(25);
			if (powerExcess > 0)
			{
				powerPenalty *= 1 + powerExcess / 2;
			}
			else
			{
				powerPenalty *= 1 / (1 - powerExcess);
			}
			// For fast non-serve shots, speed is cut according to how far |horizontalAngle|
			// exceeds 11.
			Speed0 *= (1 - CTF.Pc(25) * CMath.Sqrt(CMath.Max(CTF.m_1, CMath.Abs(horizontalAngle) - 11) / 512));
		}
		// The vertical rotation about sideAxis (up × dir) is applied before the horizontal
		// rotation about up.
		this.SetRotationAxis(CPlayer.m_PhysicalMat, ref sideAxis, verticalAngle);
		Speed0 = CPlayer.m_PhysicalMat * Speed0;
		this.SetRotationAxis(CPlayer.m_PhysicalMat, ref up, horizontalAngle);
		Speed0 = CPlayer.m_PhysicalMat * Speed0;
		if (Sc.StrikeType == EStrikeType.e_Strike_Service)
		{
			// The serve's perturbation angles are stored in static fields.
			CPlayer.m_Dg_ExtraInfo = verticalAngle.GetFloatChecked();
			CPlayer.m_Dg_ExtraInfo2 = horizontalAngle.GetFloatChecked();
		}
	}

	/// <summary>
	/// Adjusts spin per stroke. Topspin is pulled toward 10 and slice toward 20, so a Wz of 10 or a
	/// Wx of 20 is left unchanged by those formulas.
	/// </summary>
	internal void BoundSpin(ref CTooFloat Wx, ref CTooFloat Wz, EBaseSkill SkillNum)
	{
		if (SkillNum == EBaseSkill.e_Backhand || SkillNum == EBaseSkill.e_VolleyBH)
		{
			if ((bool)Wz)
			{
				CTooFloat initialWz = Wz;
				CTooFloat ratio = (bool)this.m_Talent[31] ? CTF.Pc(70) : CTF.Pc(80);
				Wz = (Wz - 10) * ratio + 10;
				// Scales Wx by the same factor as Wz, so their ratio is preserved.
				Wx *= Wz / initialWz;
			}
			else if ((bool)this.m_Talent[31] && (bool)Wx)
			{
				Wx = (Wx - 20) * CTF.Pc(85) + 20;
			}
		}
		else if (SkillNum == EBaseSkill.e_None || SkillNum == EBaseSkill.e_VolleyFH)
		{
			if ((bool)this.m_Talent[32] && (bool)Wz)
			{
				Wz = (Wz - 10) * CTF.Pc(85) + 10;
			}
			if (!(bool)Wz && (bool)Wx)
			{
				Wx = (Wx - 20) * CTF.Pc(50) + 20;
			}
			// In the forehand and unset-skill branch, Wx is always negated after any adjustment.
			Wx = -Wx;
		}
		if ((bool)this.m_FemaleSkillSub)
		{
			Wz *= CTF.Pc(66);
		}
	}

	/// <summary>
	/// Scores how hard the incoming ball is to play. The score combines vertical speed, time
	/// pressure (Time), horizontal speed, the gap from the ideal strike height, the ball's depth
	/// past Sc.Pos and the player's own momentum. Balls that have rebounded (NbRebound ≠ 0) use
	/// separate thresholds from balls taken before the bounce.
	/// </summary>
	internal CTooFloat GetBallDifficulty(SStrikeContext Sc, CTooFloat Time)
	{
		CTooFloat horizontalSpeed = CMath.Sqrt(CMath.Squared(Sc.BallSpeed.x) + CMath.Squared(Sc.BallSpeed.y));
		CTooFloat factor;
		CTooFloat difficulty;
		if (Sc.NbRebound != 0)
		{
			difficulty = CMath.Max(CTF.m_0, CMath.Abs(Sc.BallSpeed.z + 50) / 100 - 1 - this.m_Talent[0] * CTF.Pm(5));
		}
		else
		{
			factor = CMath.Lerp(CTF.Pm(2), CTF.Pm(5), CMath.Clamp((horizontalSpeed - 1500) / 2000, CTF.m_0, CTF.m_1));
			difficulty = CMath.Max(CTF.m_0, CMath.Abs(Sc.BallSpeed.z) * factor - 1);
			if (Sc.BallPos.z < this.m_OverHeadHeight)
			{
				CTooFloat fallThreshold = -horizontalSpeed / 2;
				if (Sc.BallSpeed.z < fallThreshold)
				{
					// A ball falling faster than half its horizontal speed adds more difficulty.
					difficulty -= (Sc.BallSpeed.z + fallThreshold) / (CTooFloat)150;
				}
			}
		}
		if (Sc.NbRebound != 0)
		{
			if (this.Is(EPlayStyle.e_PS_Loft))
			{
				factor = CTF.Pc(16);
			}
			else
			{
				factor = CTF.Pc(23);
			}
			factor -= (factor - CTF.Pc(10)) * this.m_Talent[0] * CTF.Pm(3);
		}
		else
		{
			factor = CTF.Pc(50);
		}
		if (factor > Time)
		{
			// Having less time than the threshold scales difficulty by the square root of the time
			// ratio.
			difficulty *= CMath.Sqrt((factor + CTF.Pc(10)) / (Time + CTF.Pc(10)));
		}
		if (Sc.NbRebound != 0)
		{
			if (this.Is(EPlayStyle.e_PS_Loft))
			{
				factor = CTF.Pc(30);
			}
			else
			{
				factor = CTF.Pc(40);
			}
			factor -= (factor - CTF.Pc(15)) * this.m_Talent[0] * CTF.Pm(2);
		}
		else
		{
			factor = CTF.Pc(70);
		}
		if (factor > Time)
		{
			// A second, later threshold sets a quadratic minimum on difficulty.
			difficulty = CMath.Max(difficulty, CMath.Squared((factor - Time) * CTF.Pc(550)));
		}
		factor = horizontalSpeed / 1250;
		if (Sc.NbRebound != 0)
		{
			CTooFloat skill = this.m_Skill[13] * CTF.m_1percent;
			if (!this.Is(EPlayStyle.e_PS_Loft))
			{
				skill *= CTF.Pc(80);
			}
			factor = CMath.Pow(factor, 1 - skill * CTF.Pc(70));
		}
		else
		{
			factor *= CTF.Pc(75);
		}
		// Additive operators bind tighter than shifts in C#, so the shift applies to 1 + factor.
		difficulty *= 1 + factor >> 1;
		bool twoHanded = this.m_FutureAnim == EAnimation.e_Backhand_2H || this.m_FutureAnim == EAnimation.e_Forehand_2H;
		if (this.m_FutureAnim == EAnimation.e_Backhand)
		{
			difficulty *= CTF.Pc(105);
		}
		if (Sc.BallPos.z < this.m_OverHeadHeight)
		{
			CTooFloat idealHeight;
			CTooFloat tolerance;
			if (Sc.SkillNum == EBaseSkill.e_Backhand)
			{
				idealHeight = this.m_OverHeadHeight * CTF.Pc(40);
				tolerance = 15;
			}
			else
			{
				idealHeight = this.m_OverHeadHeight * CTF.Pc(50);
				tolerance = 30;
			}
			factor = CMath.Max(CTF.m_0, CMath.Abs(idealHeight - Sc.BallPos.z) - tolerance * this.m_ScaleFromBaseHeight) / (idealHeight - tolerance * this.m_ScaleFromBaseHeight);
			bool above = Sc.BallPos.z - idealHeight > 0;
			CTooFloat heightPenalty = CTF.m_1;
			// The height penalty applies when the ball is above the ideal height on a one-handed
			// stroke, or below it on a two-handed one.
			if (twoHanded ^ above)
			{
				heightPenalty = CTF.Pc(110);
				if (this.m_FutureAnim == EAnimation.e_Backhand)
				{
					heightPenalty += CTF.Pc(60) * (1 - CMath.Max(CTF.m_0, Sc.TopSpinSk - CTF.Pc(50)));
				}
				else if (this.m_FutureAnim == EAnimation.e_Backhand_2H || this.m_FutureAnim == EAnimation.e_NpcAnim_NbJudge || this.m_FutureAnim == EAnimation.e_Forehand_Slice)
				{
					heightPenalty += CTF.Pc(20) * (1 - CMath.Max(CTF.m_0, CTF.Pc(50) - Sc.TopSpinSk));
				}
			}
			difficulty += CMath.Sqrt(factor) * heightPenalty;
			if (Sc.BallSpeed.z > 0 && Sc.NbRebound > 0)
			{
				CTooFloat shoulderHeight = this.GetShoulderHeight(-15);
				if (Sc.BallPos.z > shoulderHeight)
				{
					factor = (Sc.BallPos.z - shoulderHeight) / (this.m_OverHeadHeight - shoulderHeight);
					difficulty += factor * Sc.BallSpeed.z / 50;
				}
			}
		}
		else
		{
			// Applied only when the ball is at or above m_OverHeadHeight.
			difficulty >>= 2;
		}
		if (Sc.NbRebound != 0)
		{
			factor = CMath.Max(-1, CTF.Pc(50) - Time) / CTF.Pc(50);
		}
		else
		{
			factor = CMath.Max(-1, CTF.Pc(75) - Time) / CTF.Pc(75);
		}
		difficulty *= (factor >= 0) ? (factor + CTF.m_1) : (1 + factor * CTF.Pc(50));
		// Adds one per 13·scale of ball depth beyond Sc.Pos toward the player's side. Example: at
		// scale 1, a ball 26 units past Sc.Pos adds 2.
		difficulty += CMath.Max(CTF.m_0, (Sc.BallPos.y - Sc.Pos.y) * (CTooFloat)this.m_Side) / (13 * this.m_ScaleFromBaseHeight);
		// Momentum above Pc(20) of GetMaxSpeed adds difficulty. Before the bounce, skill 17
		// reduces this effect.
		factor = CMath.Max(CTF.m_0, this.m_Inertia.Norme() / this.GetMaxSpeed() - CTF.Pc(20)) / CTF.Pc(80);
		if (Sc.NbRebound == 0)
		{
			factor *= CTF.Pc(150) - this.m_Skill[17] * CTF.m_1percent * CTF.Pc(75);
		}
		difficulty *= CTF.Pc(80) + factor * CTF.Pc(120);
		if (twoHanded)
		{
			difficulty *= CTF.Pc(75);
		}
		return difficulty;
	}
}
