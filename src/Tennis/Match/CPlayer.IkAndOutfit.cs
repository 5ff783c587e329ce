/*
 * Applies per-frame inverse-kinematics corrections to a tennis player rig driven by FinalIK, and
 * resolves and recolors outfit settings. IkOffHand reads the off-hand keyframe targets of the
 * playing animation, blends neighbouring targets near their boundaries through
 * GetOffHandDeltaTarget, and adds the result to the off-hand effector offset. IkLegOnRun pins toes
 * that sink below floor height and fades the pins out once the foot lifts. IkHead smooths a stored
 * look vector, seeded by IkHeadInit, into the AimIK target and runs that solver itself. On the
 * outfit side, GetNameFromNumRange walks name and number tokens to pick and show bones,
 * GetOutfigConfig fills an SOutfitCfg from bank, preset and ini data, OutfitChanged compares
 * against m_PrevOutfit, and CopyOutfitRgb recolors through HSV.
 */
using UnityEngine;
using RootMotion;
using RootMotion.FinalIK;

internal partial class CPlayer : CSkinEntity
{
	/// <summary>
	/// Returns true when the off-hand effector ends with any nonzero offset, including offset that
	/// was already present before this call, because DeltaTarget is added rather than assigned.
	/// </summary>
	internal bool IkOffHand(bool Striking, Vector3 ScaleIK)
	{
		// A negative animation index means nothing is playing, so the effector and chain are left
		// untouched.
		if (m_Animator.m_CurrentAnim < 0) return false;

		// The skin mesh layer animator wins whenever it is playing something; otherwise the main
		// animator supplies the keyframes.
		CAnimator pAnimator = m_SkinMeshLayer.m_Animator.m_CurrentAnim == EAnimation.es_None ? m_Animator : m_SkinMeshLayer.m_Animator;
		IKEffector effector = GetOffHandEffector();
		FBIKChain chain = GetOffHandChain();

		CAnim3D.COffHandTarget Next;
		CAnim3D.COffHandTarget OffHandTarget;

		float Time = pAnimator.GetCurrentTime(false);
		// Prev is the target in effect at Time; Next and OffHandTarget are filled by
		// GetOffHandTarget as neighbouring entries and may be null.
		CAnim3D.COffHandTarget Prev = m_Anim[(int) pAnimator.m_CurrentAnim].GetOffHandTarget(Time, out Next, out OffHandTarget);

		UpdateVisibleRacket();

		Vector3 DeltaTarget;
		
		// this condition is made to know if we should interpolate between OffHandTarget values
		const float f_EndServiceEpsilon = 1.0f / 15f;
		
		// First blend window: Prev is not an end marker, a following non-stable target exists, and
		// Time is within f_EndServiceEpsilon of Prev.m_TillTime.
		if (Prev.m_Pos != CAnim3D.COffHandTarget.EPositioning.e_End && OffHandTarget != null && OffHandTarget.m_Pos != CAnim3D.COffHandTarget.EPositioning.e_Stable && Time > Prev.m_TillTime - f_EndServiceEpsilon)
		{
			Vector3 PrevTarget = GetOffHandDeltaTarget(Prev, Striking, ScaleIK);
			// Current is false for the neighbour so only the target actually in effect may write
			// maintainRotationWeight.
			Vector3 OffHandDeltaTarget = GetOffHandDeltaTarget(OffHandTarget, Striking, ScaleIK, false);

			// delta is the span between Next and Prev when Next ends earlier, otherwise
			// Prev.m_TillTime itself; it is capped at f_EndServiceEpsilon below.
			float delta = Next != null && Next.m_TillTime < Prev.m_TillTime ? Prev.m_TillTime - Next.m_TillTime : Prev.m_TillTime;

			// Lerp weight is 0.5 + 0.5 * (TillTime - Time) / min(delta, eps): with eps 1/15 ≈
			// 0.0667 and a long delta, Time = TillTime - 0.0667 gives 1 (pure PrevTarget) and Time
			// = TillTime gives 0.5 (midpoint).
			DeltaTarget = delta > 0f ? Vector3.Lerp(OffHandDeltaTarget, PrevTarget, 0.5f + 0.5f * (Prev.m_TillTime - Time) / Mathf.Min(delta, f_EndServiceEpsilon)) : PrevTarget;
		}
		else if (Prev.m_Pos == CAnim3D.COffHandTarget.EPositioning.e_End && Next != null && Next.m_Pos != CAnim3D.COffHandTarget.EPositioning.e_Stable && Time < Next.m_TillTime + f_EndServiceEpsilon)
		{
			// Second blend window: Prev is an end marker and Time is before Next.m_TillTime +
			// f_EndServiceEpsilon, easing from Next's target back to Prev's.
			Vector3 PrevTarget = GetOffHandDeltaTarget(Prev, Striking, ScaleIK);
			Vector3 NextTarget = GetOffHandDeltaTarget(Next, Striking, ScaleIK, false);

			float delta = Next.m_TillTime < Prev.m_TillTime ? Prev.m_TillTime - Next.m_TillTime : Prev.m_TillTime;

			// Weight is 0.5 at Time = Next.m_TillTime and reaches 1 (pure PrevTarget) eps later;
			// times earlier than Next.m_TillTime - eps clamp to NextTarget.
			DeltaTarget = delta > 0f ? Vector3.Lerp(NextTarget, PrevTarget, 0.5f + 0.5f * (Time - Next.m_TillTime) / Mathf.Min(delta, f_EndServiceEpsilon)) : PrevTarget;
		}
		else
		{
			// Outside both windows only the target in effect counts.
			DeltaTarget = GetOffHandDeltaTarget(Prev, Striking, ScaleIK);
		}

		// When the keyframe ties the racket to the off hand, the racket bone takes the off-hand
		// center rotation with the regular off-hand bone's local rotation removed, then moves by
		// the gap between the corrected hand point and the chosen target bone.
		if (Prev.m_RacketToOffHand)
		{
			Transform pRacketBone = GetRacketBone().m_Transform;
			Transform pOffHandCenterBone = GetOffHandCenterBone().m_Transform;

			pRacketBone.rotation = pOffHandCenterBone.rotation * Quaternion.Inverse(m_pBoneOffHandRegular.m_Transform.localRotation);

			pRacketBone.position += pOffHandCenterBone.position + DeltaTarget - GetOffHandTargetBone(Prev).m_Transform.position;
		}

		effector.positionOffset += DeltaTarget; // Add to existing goal offset (existing from OffHandKeyFrame)

		// Non-end targets pull the arm fully to the effector; an end target drops pull and leaves
		// a small reach so the animation dominates.
		if (Prev.m_Pos != CAnim3D.COffHandTarget.EPositioning.e_End)
		{
			chain.pull = 1f;
			chain.reach = 1f;
		}
		else
		{
			chain.pull = 0f;
			chain.reach = 0.1f;
		}

		return !CMath.Approximately(effector.positionOffset, Vector3.zero);
	}
	/// <summary>
	/// Regular and any positioning not listed here, such as end or stable, fall through to the
	/// regular off-hand bone.
	/// </summary>
	internal CBone GetOffHandTargetBone(CAnim3D.COffHandTarget OffHandTarget)
	{
		switch (OffHandTarget.m_Pos)
		{
		case CAnim3D.COffHandTarget.EPositioning.e_Regular: default: return m_pBoneOffHandRegular;
		case CAnim3D.COffHandTarget.EPositioning.e_Alternative: return m_pBoneOffHandAlternate;
		case CAnim3D.COffHandTarget.EPositioning.e_Sweetspot: return m_pBoneSweetSpot;
		}
	}
	/// <summary>
	/// Returns a world-space offset to add to the off-hand effector. Non-end targets aim the hand
	/// at the main-hand goal; end targets only follow the IK delta while striking. Current controls
	/// whether maintainRotationWeight may be changed.
	/// </summary>
	internal Vector3 GetOffHandDeltaTarget(CAnim3D.COffHandTarget OffHandTarget, bool Striking, Vector3 ScaleIK, bool Current = true)
	{
		if (OffHandTarget.m_Pos != CAnim3D.COffHandTarget.EPositioning.e_End)
		{
			// No correction when not striking, when the IK delta has squared length under 0.001
			// (length about 0.032), or for positions other than regular and alternative.
			if (!Striking || m_IK.m_Delta.sqrMagnitude < 0.001f
			    || (OffHandTarget.m_Pos != CAnim3D.COffHandTarget.EPositioning.e_Regular
				    && OffHandTarget.m_Pos != CAnim3D.COffHandTarget.EPositioning.e_Alternative))
			{
				return Vector3.zero;
			}
			
			// OffHand -> child(OffHandTarget) delta world position
			CBone pOffHandCenterBone = GetOffHandCenterBone();
			CBone pOffHandTargetBone = GetOffHandTargetBone(OffHandTarget);
			
			Vector3 Target = pOffHandTargetBone.m_Transform.position;

			// Current main hand target + current offset
			Vector3 MainHandTarget = Target + GetMainHandEffector().positionOffset;

			// During service waiting, or while the service time is under 0.5, the goal is pushed
			// 0.05 (scaled by m_ScaleFromBaseHeight) along the sweetspot axis.
			if (OffHandTarget.m_Pos == CAnim3D.COffHandTarget.EPositioning.e_Sweetspot || m_Animator.m_CurrentAnim == EAnimation.e_ServiceWaiting
			    || (m_Animator.m_CurrentAnim == EAnimation.e_Service && m_Animator.GetCurrentTime(true) < 0.5f))
			{
				// Distance between sweetspot and the racket
				Vector3 AxisDir = m_pBoneSweetSpot.m_Transform.forward;
				// Flips the sweetspot forward so the push points toward the off-hand bone's parent
				// rather than away from the body.
				if (Vector3.Dot(AxisDir, GetOffHandBone().m_Transform.parent.position - m_pBoneSweetSpot.m_Transform.position) < 0.0f)
				{
					AxisDir = -AxisDir;
				}

				MainHandTarget += AxisDir * 0.05f * m_ScaleFromBaseHeight.GetFloatChecked();
			}
			else if (OffHandTarget.m_Pos != CAnim3D.COffHandTarget.EPositioning.e_Alternative)
			{
				// Only regular targets reach here; they shift by the keyframe's m_DeltaAxis along
				// the racket's up direction.
				MainHandTarget += OffHandTarget.m_DeltaAxis * GetRacketBone().m_Transform.up;
			}

			// Expressed relative to the off-hand center, so adding it to the effector offset lands
			// that center on the goal.
			return MainHandTarget - pOffHandCenterBone.m_Transform.position;
		}
		else if (Striking)
		{
			// ScaleIK is a copy, so the caller's vector is unchanged. Example: ScaleIK (1,1,1) and
			// m_Delta (0.2, 0.4, 0.1) give (0.15, 0.2, 0.075).
			ScaleIK.x *= 0.75f;
			ScaleIK.z *= 0.75f;
			ScaleIK.y *= 0.5f;
			
			Vector3 ScaledDelta = Vector3.Scale(m_IK.m_Delta, ScaleIK);

			// While running forward after impact, the hand is drawn back toward where it was at
			// impact to hold its pose, with rotation maintenance switched off.
			if (m_Animator.m_CurrentAnim == EAnimation.e_MoveForward && m_IK.m_ImpactOccurred)
			{
				// Basicly the goal in this code is to maintain hand rotation when running
				Vector3 OtherHand = m_IK.m_OtherHandPositionOnImpact - GetOffHandBone().m_Transform.position;
				float MinSatBorder = es_MinSat * 1f;

				// The pull vector is capped at length es_MinSat: a vector twice that long is
				// halved.
				if (OtherHand.sqrMagnitude > CMath.Squared(MinSatBorder))
				{
					OtherHand *= MinSatBorder / OtherHand.magnitude;
				}

				ScaledDelta += OtherHand * GetAfterImpactIkWeight(0.6f, 1.0f);

				if (Current)
				{
					GetOffHandLimbMapping().maintainRotationWeight = 0f;
				}
			}
			else if (Current)
			{
				GetOffHandLimbMapping().maintainRotationWeight = 1f;
			}

			return ScaledDelta;
		}

		// End target while not striking: no correction.
		return Vector3.zero;
	}
	/// <summary>
	/// Returns true if any foot effector offset was changed. Foot index 0 is the left effector and
	/// 1 the right; the toe is taken as the foot bone's first child.
	/// </summary>
	internal bool IkLegOnRun()
	{
		// Without plant-heel legs there is no toe height to compare against.
		if (m_PlantHeel.legs[0] == null)
		{
			return false;
		}

		bool Changed = false;

		for (int i = 0; i < m_GroundedFoot.Length; i++)
		{
			CIkGroundedFoot GroundedFoot = m_GroundedFoot[i];
			var FBIK = m_FullBodyIK.solver.GetEffector(i == 0 ? FullBodyBipedEffector.LeftFoot : FullBodyBipedEffector.RightFoot);
			Transform pToeBone = FBIK.bone.GetChild(0);

			// Floor sits 0.015 above the leg's toeHeight.
			float FloorHeight = m_PlantHeel.legs[i].toeHeight + 0.015f;
			if (pToeBone.position.y < FloorHeight)
			{
				// The first grounded call anchors the foot where the toe touched down.
				if (!GroundedFoot.m_Grounded)
				{
					GroundedFoot.m_Grounded = true;
					GroundedFoot.m_Pos = pToeBone.position;
				}

				// To avoid jiggling ToeBone desync between young and adult for run animation,
				// Smoothing jiggle by lerping corrected position and real bone position at the beginning added to give at end
				
				const float RadiusRatioY = 0.04f;

				// Ratio is 1 at floor height and 0 once the toe is 0.04 below it: a toe 0.02 below
				// gives 0.5, so the anchor moves 10 percent toward the real toe each call.
				float Ratio = Mathf.Max(0f, 1f - (FloorHeight - pToeBone.position.y) / RadiusRatioY);

				GroundedFoot.m_Pos = Vector3.Lerp(GroundedFoot.m_Pos, pToeBone.position, Ratio * 0.2f);

				// Try to give new pos combined to corrected height
				GroundedFoot.m_Pos.y = FloorHeight;

				// Offset shifts the foot so the toe sits on the anchor at floor height.
				FBIK.positionOffset += (GroundedFoot.m_Pos - pToeBone.position);

				GroundedFoot.m_Weight = 1f;
				Changed = true;
			}
			else if (GroundedFoot.m_Weight > 0f)
			{
				// After lift-off the pin fades by 20 times the frame duration per call: at 1/60 s
				// that is about 0.33, so zero after three frames, and the offset is scaled by the
				// remaining weight.
				GroundedFoot.m_Grounded = false;
				GroundedFoot.m_Weight = Mathf.Max(0f, GroundedFoot.m_Weight - CGameSys.m_SecondByFrame * 20f);

				FBIK.positionOffset += (GroundedFoot.m_Pos - pToeBone.position) * GroundedFoot.m_Weight;
				Changed = true;
			}
		}

		return Changed;
	}
	internal Vector3 CalculateLookingPivot()
	{
		// Pivot take the center of head, the pivot being what player look at
		return m_pBoneHead.m_Transform.position;
	}
	/// <summary>
	/// Stores the current AimIK goal as a vector from the head and starts with zero weight, so
	/// IkHead fades in from the animated pose.
	/// </summary>
	private void IkHeadInit()
	{
		if (m_AimIk != null)
		{
			m_LookingTarget = m_AimIk.solver.IKPosition - CalculateLookingPivot();
			m_AimIk.solver.IKPositionWeight = 0f;
		}
	}
	/// <summary>
	/// Each call picks a target weight, smooths the solver weight, aims at the ball or straight
	/// ahead, smooths the horizontal angle, length and height of the look vector separately,
	/// mirrors for left-handed players, and updates the AimIK solver directly.
	/// </summary>
	internal void IkHead(bool InMenu)
	{
		if (m_AimIk == null)
		{
			return;
		}

		bool IkForBallBehindNet = false;

		if (CGameTe.m_Replay.m_Playing)
		{
			// Bit m_Num of m_HeadDirectionCalculated marks a player whose head is already handled
			// during replay; other players look at the ball regardless of game state.
			if ((CGameTe.m_Replay.m_HeadDirectionCalculated & (1 << this.m_Num)) != 0)
			{
				return;
			}

			IkForBallBehindNet = true;
		}

		CBall pBall = m_pCourt.m_Ball;
		EAnimation Animation = this.GetCurrentPlayingMainAnimation();

		// Return-waiting animations zero the look weight and later the spine weight.
		bool DisableForCough = Animation == EAnimation.e_ReturnWaiting || Animation == EAnimation.e_ReturnWaitingFlipRacket;

		float TargetLookingWeight;

		if (InMenu)
		{
			// In menus the head only looks while idling.
			TargetLookingWeight = m_Animator.m_CurrentAnim == EAnimation.e_Idle ? 1f : 0f;
		}
		else
		{
			// Looks at a visible ball in replay, or while the game state is at or before rally,
			// the ball has bounced fewer than twice, and this player is not the server during
			// service; this relies on EGameState ordering.
			TargetLookingWeight = !pBall.m_Hidden && (IkForBallBehindNet || ((int) m_pCourt.m_GameState <= (int) EGameState.e_GS_Rally && pBall.m_NbRebound < 2 && ((int) m_pCourt.m_GameState != (int) EGameState.e_GS_Service || m_Num != m_pCourt.m_Server))) ? 1f : 0f;
			
			if (DisableForCough)
			{
				TargetLookingWeight = 0f;
			}
		}
		
		float PrevWeight = m_AimIk.solver.IKPositionWeight;
		
		// Falls back to m_SecondByFrame when timeScale is zero, since deltaTime is then zero and
		// the weight would freeze.
		m_AimIk.solver.IKPositionWeight = Mathf.SmoothDamp(PrevWeight, TargetLookingWeight, ref m_LookIkWeightSpeed, 0.3f, Mathf.Infinity, Time.timeScale == 0f ? CGameSys.m_SecondByFrame : Time.deltaTime);

		CAssert.Check(!float.IsNaN(m_LookIkWeightSpeed));

		// Avoid jiggle when the head is at his real value
		// It is supposed to avoid the bad effect of mulitple look usage (showerman for example) on IK lag
		const float Limit = 0.001f;

		// Near-zero weight is snapped to 0 and the solver is skipped so the animated head stays
		// untouched.
		if (m_AimIk.solver.IKPositionWeight <= Limit)
		{
			m_AimIk.solver.IKPositionWeight = 0.0f;

			return;
		}

		// Snapping to exactly 1 lets the equality check further down end the interpolation phase.
		if (m_AimIk.solver.IKPositionWeight >= 0.999f)
		{
			m_AimIk.solver.IKPositionWeight = 1.0f;
		}

		Vector3 WorldPos = CObject3D.GetWorldPos(m_Striking == EStrikePhase.e_After && pBall.m_Time < CTF.Pc(5) && pBall.m_GoSide != m_Side ? pBall.m_Origin : pBall.m_Pos); // Slight path correction in the air after a strike, or uses origin when the ball comes on his side

		// Spine weight is 0 in menus, ramps up before the strike, and after it follows the
		// after-impact weight over the animation's total time minus its first extra value.
		float LookingSpineWeight = InMenu ? 0f : (m_Striking == EStrikePhase.e_Before ? GetIkWeight(0.5f, 2.0f) : (m_Striking == EStrikePhase.e_After ? GetAfterImpactIkWeight(m_Anim[(int) Animation].m_TotalTime - m_Anim[(int) Animation].m_InfoSup[0].GetFloatChecked(), 2.0f) : 0f));

		// The spine follows less as the strike weight grows; SetIkLookingSpineWeight then halves
		// the value.
		SetIkLookingSpineWeight(DisableForCough ? 0f : 1f - LookingSpineWeight);

		Vector3 CalculatedLookingTarget;
		Vector3 Forward = this.m_Transform.forward;
		Vector3 LookingPivot = CalculateLookingPivot();
		// m_LastSpineForward is a local direction turned into world space by the last spine bone.
		Vector3 LastSpineForward = GetLastSpineIkBone().transform.TransformDirection(m_LastSpineForward);

		// On the first weighted call, when fading out, or in menus, the target is the body's
		// forward.
		if (PrevWeight == 0 || TargetLookingWeight == 0 || InMenu)
		{
			CalculatedLookingTarget = Forward;
		}
		else
		{
			// Move on last spine bone with a local aim ik only to shoulder
			CalculatedLookingTarget = WorldPos - LookingPivot;

			if ((m_Striking != EStrikePhase.e_Before) && m_Rotation != 0)
			{
				// Will turn/look in the opposite direction temporarily when the ball goes back
				// from the side while the player's body is already turning to the other side
				// (e.g. ball goes to the left but the player body has been rotating faster to the right)

				// Base strike is strike without any flag (left/right)
				EAnimation BaseStrike = GetBaseStrike(Animation);
				
				bool NoForehand2h = BaseStrike == EAnimation.es_None || BaseStrike == EAnimation.e_Forehand_2H || BaseStrike == EAnimation.e_VolleyFH || BaseStrike == EAnimation.e_Forehand_Slice || BaseStrike == EAnimation.e_Smash;

				// Direction is the replay x change since the previous call, or the inertia x
				// otherwise; the test below is an XOR of moving toward the positive side,
				// left-handedness and NoForehand2h, so any one flipped inverts it.
				CTooFloat Dir = CGameTe.m_Replay.m_Playing ? x - m_IkHead_PrevX : m_Inertia.x;

				// Check side with Animation & hand check first before changing directly direction
				if (Dir * m_Side > 0 ^ IsLeftHanded() ^ NoForehand2h)
				{
					// Flattened spine forward; a negative dot means the ball lies behind the
					// spine's facing.
					LastSpineForward.y = 0;
					float DotForward = Vector3.Dot(LastSpineForward, CalculatedLookingTarget);

					if (DotForward < 0)
					{
						float AngleDotForward = Vector3.Dot(Forward, CalculatedLookingTarget);

						if (AngleDotForward < 0)
						{
							// Ball behind both spine and body: keep looking straight ahead.
							CalculatedLookingTarget = Forward;
						}
						else
						{
							// Moves the point forward along the flattened spine direction by
							// -DotForward / length, toward the spine's front, and uses it only if
							// it ends in front of the body.
							WorldPos -= LastSpineForward * DotForward / LastSpineForward.magnitude;
							
							Vector3 TempLooking = WorldPos - LookingPivot;

							CalculatedLookingTarget = Vector3.Dot(Forward, TempLooking) > 0 ?
								TempLooking :
								Forward;
						}
					}
				}
			}
		}

		// Don't aim and look at lowest point
		Vector3 NewLookingTarget = CalculatedLookingTarget;
		Vector3 PrevLookingTarget = this.m_LookingTarget;
		Vector3 BaseLookingTarget = LastSpineForward;

		// Height is zeroed on the copies only; m_LookingTarget keeps its y for the vertical
		// smoothing below.
		NewLookingTarget.y = PrevLookingTarget.y = BaseLookingTarget.y = 0f;

		// Angles are measured around world up from the spine forward, so the smoothing rotates
		// relative to the torso.
		float TargetAngle = CMath.SignedAngle(BaseLookingTarget, NewLookingTarget, Vector3.up);
		float PrevAngle = CMath.SignedAngle(BaseLookingTarget, PrevLookingTarget, Vector3.up);

		// Angle

		PrevAngle = Mathf.Lerp(PrevAngle, TargetAngle, CGameSys.m_SecondByFrame * 2);
		// Angle eases by a lerp of 2 times frame time, then moves at most 90 degrees per second:
		// prev 0, target 60 at 1/60 s gives 2, then 3.5; the result is clamped to ±150 degrees.
		PrevAngle = Mathf.MoveTowards(PrevAngle, TargetAngle, CGameSys.m_SecondByFrame * 90.0f);
		PrevAngle = Mathf.Clamp(PrevAngle, -150f, 150f);

		// Magnitude

		float TargetMagnitude = NewLookingTarget.magnitude;

		float PrevMagnitude = Mathf.Lerp(PrevLookingTarget.magnitude, TargetMagnitude, CGameSys.m_SecondByFrame * 2);
		// Length follows the same lerp, then at most 2.5 units per second.
		PrevMagnitude = Mathf.MoveTowards(PrevMagnitude, TargetMagnitude, CGameSys.m_SecondByFrame * 2.5f);

		// Reconstruct aiming

		Vector3 LookingTarget = Quaternion.Euler(0f, PrevAngle, 0f) * BaseLookingTarget * PrevMagnitude;

		// Direct law
		LookingTarget.y = Mathf.Lerp(m_LookingTarget.y, CalculatedLookingTarget.y, CGameSys.m_SecondByFrame * 2);
		// Height uses its own rate of at most 1.5 units per second after the lerp.
		LookingTarget.y = Mathf.MoveTowards(LookingTarget.y, CalculatedLookingTarget.y, CGameSys.m_SecondByFrame * 1.5f);

		m_LookingTarget = LookingTarget;

		Vector3 LookingPosition = LookingPivot + m_LookingTarget;

		// Left-handed players are solved on a mirrored rig: the goal is taken into local space, x
		// scale is flipped, and the goal is mapped back so it stays at the same relative point.
		if (IsLeftHanded())
		{
			Vector3 LocalTarget = m_Transform.InverseTransformPoint(LookingPosition);

			InvertHandScale();

			LookingPosition = m_Transform.TransformPoint(LocalTarget);
		}

		m_AimIk.solver.IKPosition = LookingPosition;

		// A call that started at zero weight begins blending the two final rotation limits from
		// the animated pose.
		if (PrevWeight == 0f)
		{
			m_IkHeadInterpolatingFromCurrentAnim = true;
		}

		if (m_IkHeadInterpolatingFromCurrentAnim)
		{
			if (m_AimIk.solver.IKPositionWeight == 1f)
			{
				m_IkHeadInterpolatingFromCurrentAnim = false;
			}

			// The last two limits get defaults lerped from their current local rotation toward
			// m_IkHeadBaseRotation by the solver weight; interpolation stops once weight is
			// exactly 1.
			int j = m_RotationLimit.Length - 2;
			for (int i = 0; j < m_RotationLimit.Length; i++, j++)
			{
				m_RotationLimit[j].SetDefaultLocalRotation(Quaternion.Lerp(m_RotationLimit[j].transform.localRotation, m_IkHeadBaseRotation[i], m_AimIk.solver.IKPositionWeight));
			}
		}

		// All other limits re-capture their default from the current animated pose.
		for (int i = 0; i < m_RotationLimit.Length - 2; i++)
		{
			m_RotationLimit[i].SetDefaultLocalRotation();
		}

		m_AimIk.solver.Update();

		// Second flip restores the left-handed scale changed above; both flips check the same
		// condition.
		InvertHandScale();

		// Stored for the replay direction estimate on the next call.
		m_IkHead_PrevX = x;
	}
	/// <summary>
	/// Every bone except the last two gets half of Scale, so Scale 1 gives 0.5.
	/// </summary>
	private void SetIkLookingSpineWeight(float Scale)
	{
		IKSolver.Bone[] Bones = ((IKSolverHeuristic) m_AimIk.solver).bones;

		for (int i = 0; i < Bones.Length - 2; i++)
		{
			Bones[i].weight = 0.5f * Scale;
		}
	}
	/// <summary>
	/// The third bone from the end is treated as the last spine bone; at least three bones are
	/// needed.
	/// </summary>
	private IKSolver.Bone GetLastSpineIkBone()
	{
		IKSolver.Bone[] Bones = ((IKSolverHeuristic) m_AimIk.solver).bones;

		return Bones[Bones.Length - 3];
	}
	/// <summary>
	/// Flips x scale for left-handed players; two calls restore the original. Returns whether a
	/// flip happened.
	/// </summary>
	private bool InvertHandScale()
	{
		if (IsLeftHanded())
		{
			Vector3 scale = m_Transform.localScale;
			scale.x *= -1f;
			m_Transform.localScale = scale;

			return true;
		}

		return false;
	}

	/// <summary>
	/// During service waiting, draws the off hand toward the ball bounce point with a weight that
	/// ramps up before TimeBallGap, holds at 1, then ramps down after TimeHandGap.
	/// </summary>
	internal void IkBouncingBallOnService()
	{
		float BallBounceRatio;
		float Time = m_SpriteState.m_CurrentTime.GetFloatChecked();
		float TimeBallGap = m_Anim[(int) EAnimation.e_ServiceWaiting].m_InfoSup[1].GetFloatChecked();
		float TimeHandGap = m_Anim[(int) EAnimation.e_ServiceWaiting].m_InfoSup[2].GetFloatChecked();

		// Hide until Gap
		if (Time < TimeBallGap)
		{
			// Zero for the first half of the gap, rising to about 1 at the gap: gap 1.0 and time
			// 0.75 give about 0.5; the 0.001 avoids dividing by zero.
			BallBounceRatio = Mathf.Max(0f, 2f * Time / (TimeBallGap + 0.001f) - 1f);
		}
		// Reappear after Gap
		else if (Time > TimeHandGap)
		{
			// Mirror ramp: 1 right after TimeHandGap and 0 halfway to the total time; total 3, gap
			// 2, time 2.25 give about 0.5.
			BallBounceRatio = Mathf.Max(0f, 2f * (1f - (Time - TimeHandGap) / (m_Anim[(int) EAnimation.e_ServiceWaiting].m_TotalTime - TimeHandGap + 0.001f)) - 1f);
		}
		// In constant movement while in TimeBallHandGap
		else
		{
			BallBounceRatio = 1f;
		}

		SPointTF BallLocalHandCenter = m_BallLocalPosInHandCenter;

		// OffHandTarget:
		IKEffector OffHandIK = GetOffHandEffector();

		// Bounce point: x scaled by m_HandBounceScale and side, y by side, both offset by the
		// player's position, z taken as is.
		Vector3 BounceBall = CObject3D.GetWorldPos
		(
			new Vector3
			(
				(m_HandBounceBall.x * m_HandBounceScale * m_Side + this.x).GetFloatChecked()
				, (m_HandBounceBall.y * m_Side + this.y).GetFloatChecked()
				, m_HandBounceBall.z.GetFloatChecked()
			)
		);

		// Ball center in hand space, converted by 0.01 and the animation-to-player scale ratio
		// before the hand bone's transform.
		Vector3 HandBallPos = (GetBone(EBoneOnImpact.e_Hand)).TransformPoint(CTF.GetVec3(ref BallLocalHandCenter) * 0.01f * m_ScalingForAnim / m_Scaling);
		Vector3 WorldOffsetFromBouncePos = BounceBall - HandBallPos;

		// Added to offsets already on the effector, scaled by the ramp.
		OffHandIK.positionOffset += WorldOffsetFromBouncePos * BallBounceRatio;
	}
	/// <summary>
	/// Drops cached textures and materials, then clears the stored previous outfits that
	/// OutfitChanged compares against.
	/// </summary>
	internal void UnloadShaders()
	{
		m_CustomizedTexture.Clear();
		m_CustomizedMaterial.Clear();

		this.InvalidateOutfit();
	}
	internal void InvalidateOutfit()
	{
		foreach (SOutfitCfg PrevOutfit in m_PrevOutfit)
		{
			PrevOutfit.Clear(); // Invalidate
		}
	}
	/// <summary>
	/// Range holds names, each followed by numbers, dash ranges or '*'. With e_No it returns true
	/// and that name when Num matches; with bone modes it shows the matching bone and hides the
	/// rest, then reports whether one was found. Flag comes from a DependOf section.
	/// </summary>
	internal bool GetNameFromNumRange(out string Name, ref ushort Num, string Range, EBoneModel Model = EBoneModel.e_No, CTooIni pIni = null, CTooIni.CSection pSection = null)
	{
		// No range: Num becomes at least 1 and nothing is matched.
		if (Range == null)
		{
			Num = (ushort) Mathf.Max(1, Num);
			Name = string.Empty;

			return false;
		}

		char Flag = '\0';
		
		string DependOf = null;

        // Eg: [Players/Skin/Nike_2018_White_A] DependOf=Nike_2018_White
		if (pSection != null && (DependOf = pSection.GetString("DependOf")) != null)
		{
			// pIni is needed whenever pSection has a DependOf key.
			CTooIni.CSection pSectionDependOf = pIni.FindSection(DependOf);

			if (pSectionDependOf != null)
			{
				SOutfitCfg DependOfOutfit = new SOutfitCfg();

				GetOutfigConfig(pSectionDependOf, ref DependOfOutfit);

                // Eg: [Shoes] Model=0-3 for the white skin
				CTooIni.CEntry pEntry = pSection.GetLastEntry();

				while (pEntry != null) // Accelerated because only entry needed
				{
					// Model enabled or disabled per flag using script
					if (pEntry.m_Name.Length > 5 && CToo.StartsWithCase(pEntry.m_Name, "Model"))
					{
						// Entries named Model plus a letter; OR 0x20 lowercases ASCII letters.
						// Their values are matched against the dependency's Num as a range, '*' or
						// a single number.
						char FlagCharSameAsDependency = (char) (pEntry.m_Name[5] | 0x20); // toLower

						if (FlagCharSameAsDependency >= 'a' && FlagCharSameAsDependency <= 'z' && pEntry.m_Value != null)
						{
							int SubIndex = 0;
							string ModelRange = CToo.GetString(pEntry.m_Value, ref SubIndex);
							int DashIndex = ModelRange.IndexOf('-');
							if (DashIndex >= 0)
							{
								// For "0-3" ParseInt reads 0, then 3 from after the dash, so
								// dependency Num 2 matches.
								if (CToo.ParseInt(ModelRange) <= DependOfOutfit.Num && CToo.ParseInt(ModelRange, DashIndex + 1) >= DependOfOutfit.Num)
								{
									Flag = FlagCharSameAsDependency;
								}
							}
							else if ((ModelRange.Length > 0 && ModelRange[0] == '*') || CToo.ParseInt(ModelRange) == DependOfOutfit.Num)
							{
								Flag = FlagCharSameAsDependency;
							}
						}
					}

					// Walking backward means the last assignment comes from the earliest matching
					// entry in section order.
					pEntry = pEntry.m_Prev as CTooIni.CEntry;
				}
			}
			else
			{
				Debug.LogWarningFormat("Warning: can't find DependOf Section from '{0}' in '{1}'\n", pSection.m_Name, pIni.m_FileName);
			}
		}

		bool FirstCheck = true;
		for (int SubIndex = 0;;)
		{
			// End of Range: e_DefaultToNone resets Num to 0 and succeeds; otherwise success means
			// a bone was already shown.
			Name = CToo.GetString(Range, ref SubIndex);
			if (Name.Length == 0)
			{
				if (Model == EBoneModel.e_DefaultToNone)
				{
					Num = 0;
					return true;
				}

				return Model == EBoneModel.e_BoneAlreadyFound;
			}

			bool IsNone = Name.Equals("#None#", System.StringComparison.OrdinalIgnoreCase);

			// Num 0 on the first name: "#None#" with e_No yields no name; any other name outside
			// blendshape mode takes Num 1.
			if (FirstCheck && Num == 0)
			{
				if (IsNone)
				{
					if (Model == EBoneModel.e_No)
					{
						Name = string.Empty;
						return false;
					}
				}
				else if (Model != EBoneModel.e_Blendshape)
				{
					Num = 1;
				}
			}
			FirstCheck = false;

			// Because string.Split & others give seem to give garbage (under Unity)

			while (true)
				{
					// Peeks at the next token; SubIndex only advances once it is a number, range
					// or '*'.
					int NextSubIndex = SubIndex;
					string NextToken = CToo.GetString(Range, ref NextSubIndex); // <--- use the latest
					// Range ended inside this name's group: e_Yes shows it with Flag, the other
					// bone modes hide it, and e_DefaultToNone returns Num 0.
					if (NextToken.Length == 0)
					{
						switch (Model)
						{
							case EBoneModel.e_Yes:
								SetBoneVisibility(Name, true, Flag);
								break;

							case EBoneModel.e_BoneAlreadyFound:
							case EBoneModel.e_DefaultToNone:
								SetBoneVisibility(Name, false, '\0');
								if (Model == EBoneModel.e_DefaultToNone)
								{
									Num = 0;
									return true;
								}
								break;
						}

						return Model == EBoneModel.e_BoneAlreadyFound;
					}

					char First = NextToken[0];
					// A ';' or non-numeric token closes the group unmatched; the name is hidden in
					// bone modes and parsing resumes from that token.
					if (NextToken == ";" || (First < '0' || First > '9') && First != '*')
					{
						// When we found other language bone or range at end, or we don't found the range value
						if (Model == EBoneModel.e_Blendshape)
						{
						}
						else if (Model != EBoneModel.e_No)
						{
							SetBoneVisibility(Name, false, '\0');
						}
						break;
					}

					SubIndex = NextSubIndex; // If there is no bone, and InitIndex == obj.InitIndex, the default will be actived

					int DashIndex = NextToken.IndexOf('-');
					// Token "2-4" with Num 3 matches. After showing the bone, Model becomes
					// e_BoneAlreadyFound so later names are hidden.
					if (DashIndex >= 0 && CToo.ParseInt(NextToken) <= Num && CToo.ParseInt(NextToken, DashIndex + 1) >= Num)
					{
						// As one bone, in the range min to max
						if (Model == EBoneModel.e_No)
						{
							return true;
						}

						if (Model == EBoneModel.e_Blendshape)
						{
							break;
						}

						SetBoneVisibility(Name, true, Flag);
						Model = EBoneModel.e_BoneAlreadyFound;
						break;
					}
					// '*' matches any Num. A "#None#" match switches to e_DefaultToNone, so the
					// range end returns Num 0.
					if (First == '*' || CToo.ParseInt(NextToken) == Num)
					{
						// The first is empty (e.g ;=0 ;=8) or === and === or *
						if (Model == EBoneModel.e_No)
						{
							return true;
						}

						if (Model == EBoneModel.e_Blendshape)
						{
							break;
						}

						SetBoneVisibility(Name, true, Flag);
						Model = IsNone ? EBoneModel.e_DefaultToNone : EBoneModel.e_BoneAlreadyFound;
						break;
					}
				}
		}
	}
	internal void LoadOutfitConfig()
	{
        m_InfoBnk.LoadOutfitConfig(m_IniSection, m_Info.Female);
	}
	/// <summary>
	/// The name comes from UseConfig or the section name minus a trailing slash, is matched
	/// case-insensitively in the bank's first es_CV_MaxMalus outfits, then clamped to bank limits;
	/// an unknown name gets the defaults at the end.
	/// </summary>
	internal void GetOutfigConfig(CTooIni.CSection pSection, ref SOutfitCfg Outfit)
	{
        string Name = pSection.GetString("UseConfig");
		if (Name == null)
		{
			Name = pSection.m_Name;
			if (!string.IsNullOrEmpty(Name) && Name[Name.Length - 1] == '/')
			{
				Name = Name.Substring(0, Name.Length - 1);
			}
		}

		// Name can point to directory, because directly to sub ini
		Name = CTooFile.GetName(Name);

		for (int i = 0; i < es_CV_MaxMalus; i++)
		{
			SOutfitCfg NewOutfit = m_InfoBnk.Outfit[i];
			if (NewOutfit.Name.Equals(Name, System.StringComparison.OrdinalIgnoreCase))
			{
				if (NewOutfit.Preset != 0)
				{
					// Preset 3 for "X" reads section "XPreset03".
					string SectionName = Name + "Preset" + NewOutfit.Preset.ToString("D2");
					CTooIni.CSection pPreset = CToo.m_Ini.FindSection(SectionName);

					Outfit.Name = Name;
					Outfit.Preset = NewOutfit.Preset;
                    Outfit.Num = (ushort) pPreset.GetInt("Num", NewOutfit.Num);
                    Outfit.Model = (byte) pPreset.GetInt("Model", 0);
					// Degrees become 4096 steps per turn: 90 gives 1024. Saturation, brightness
					// and MinSat scale by es_Outfit_Precision.
					Outfit.Hue = (ushort) (4096f * pPreset.GetFloat("Hue", 0f) / 360f);
					Outfit.Saturation = (byte) (CPlayer.es_Outfit_Precision * pPreset.GetFloat("Saturation", 1f));
					Outfit.Brightness = (byte) (CPlayer.es_Outfit_Precision * pPreset.GetFloat("Brightness", 1f));
					Outfit.MinSat = (byte) (CPlayer.es_Outfit_Precision * pPreset.GetFloat("MinSat", CPlayer.es_MinSat));
					Outfit.Invert = pPreset.GetBool("Invert", false);
				}
				else
				{
					Outfit.CopyFrom(NewOutfit);
				}

				// White-outfit courts zero saturation and set brightness to 100 times
				// WhiteBrightness, 110 by default, unless the section sets CantWhite.
				if (m_pCourt.m_WhiteOutfit && !pSection.GetBool("CantWhite"))
				{
					NewOutfit.Saturation = Outfit.Saturation = 0;
					NewOutfit.Brightness = Outfit.Brightness = (byte) (100.0 * CToo.m_Ini.GetDouble("WT_Static", "WhiteBrightness", 1.1f));
				}

				CAssert.Check(CWorldTour.m_OutfitBnkInitialized, "Outfits can't be loaded if the OutfitBnk isn't Initialized !");

				SOutfitBnk OutfitBnk;

				if (CPlayerBnk.m_OutfitDic.TryGetValue(Name.ToLowerInvariant(), out OutfitBnk))
				{
					int FemaleIndex = CToo.Index(m_Info.Female);

					if (OutfitBnk.HaveSubModel(FemaleIndex))
					{
						// With sub-models, Model is capped at NbNum minus one when a None slot
						// exists (NbNum 4 gives at most 3), and Num by that model's count.
						Outfit.Model = (byte) Mathf.Min(Outfit.Model, OutfitBnk.NbNum[FemaleIndex] - (OutfitBnk.CanNone ? 1 : 0));
						if (Outfit.Model > 0)
						{
							Outfit.Num = (byte) Mathf.Min(Outfit.Num, OutfitBnk.NbNumPerModel[FemaleIndex][Outfit.Model - 1]);
						}
						else if (!OutfitBnk.CanNone)
						{
							Outfit.Model = 1; // Set default if BNK don't have NONE category (Can't be NONE)
						}
					}
					else
					{
						// A negative NbModel leaves Model uncapped.
						int UsableModel = OutfitBnk.NbModel[FemaleIndex];

						if (UsableModel >= 0)
						{
							Outfit.Model = (byte) Mathf.Min(Outfit.Model, UsableModel);
						}

						// Juniors: male hair style 3 becomes 1 and facial hair is cleared.
						if (m_InfoBnk.IsJunior())
						{
							if (OutfitBnk.m_Type == EOutfitBnk.e_Hair)
							{
								if (!m_Info.Female && Outfit.Num == (ushort) 3)
								{
									Outfit.Num = (ushort) 1;
								}
							}
							else if (OutfitBnk.m_Type == EOutfitBnk.e_FacialHair)
							{
								Outfit.Num = (ushort) 0;
								Outfit.Model = (byte) 0;
							}
						}

						// Num is capped at the gender's NbNum, minus one with a None slot (5 gives
						// 4); 0 becomes 1 when None is not allowed.
						Outfit.Num = (ushort) Mathf.Min(Outfit.Num, (ushort) (OutfitBnk.NbNum[m_Info.Female ? 1 : 0] - (OutfitBnk.CanNone ? 1 : 0))); // < nb element because contain index & need NONE
						if (!OutfitBnk.CanNone && Outfit.Num == 0)
						{
							Outfit.Num = 1; // Set default if BNK don't have NONE category (Can't be NONE)
						}
					}
				}

				return;
			}
		}

		// Name not in the bank: neutral hue and saturation/brightness at full precision, Num 1,
		// Preset -1 and Model at byte.MaxValue.
		Outfit.Hue = 0;
		Outfit.Invert = false;
		Outfit.Model = byte.MaxValue;
		Outfit.Preset = -1;
		Outfit.Num = 1;
		Outfit.Saturation = (byte) CPlayer.es_Outfit_Precision;
		Outfit.Brightness = (byte) CPlayer.es_Outfit_Precision;
		Outfit.MinSat = (byte) CPlayer.es_RacketExtraReachWhenRunningToTheSide;
		Outfit.Name = string.Empty;
	}
	internal bool OutfitChanged(SOutfitCfg Outfit, int Num = -1)
	{
		int PrevIndex;

		return OutfitChanged(Outfit, out PrevIndex, Num);
	}
	/// <summary>
	/// Finds the m_PrevOutfit slot with the same name, or only slot Num when given. Unassigned
	/// input reports no change; a missing name, an unassigned slot or differing data reports a
	/// change.
	/// </summary>
	internal bool OutfitChanged(SOutfitCfg Outfit, out int PrevIndex, int Num = -1) // Num can be used to specifie ONLY one outfit
	{
		PrevIndex = -1;
		if (Outfit.Unassigned())
		{
			return false;
		}

		for (int i = 0; i < es_CV_MaxMalus; i++)
		{
			int Index = Num != -1 ? Num : i;
			SOutfitCfg PrevOutfit = m_PrevOutfit[Index];

			if (!PrevOutfit.Name.Equals(Outfit.Name, System.StringComparison.OrdinalIgnoreCase))
			{
				// If specific asked and not found, it's ineed different
				if (Num != -1)
				{
					return true;
				}

				continue;
			}

			PrevIndex = Index;

			if (PrevOutfit.Unassigned())
			{
				return true;
			}

			// The bank entry at the slot replaces the argument, so only the argument's name takes
			// part in the comparison.
			Outfit = m_InfoBnk.Outfit[Index];

			// Same nonzero preset on both: only Num can differ; otherwise the network projections
			// are compared.
			if (PrevOutfit.Preset != 0 && PrevOutfit.Preset == Outfit.Preset)
				return PrevOutfit.Num != Outfit.Num;

			return (SOutfitCfgNetwork) PrevOutfit != (SOutfitCfgNetwork) Outfit;
		}

		return true;
	}
	/// <summary>
	/// Inverts RGB when asked, shifts hue by a fraction of a turn, scales saturation, and scales
	/// value by a brightness that nears 1 for weakly saturated colors.
	/// </summary>
	internal static Color CopyOutfitRgb(Color MyColor, float Hue, float Saturation, float Brightness, float MinSat, bool Invert, bool ConvertRgb, ECopyAlpha CopyAlpha, bool AlphaLeave)
	{
		if (!ConvertRgb)
		{
			return MyColor;
		}

		float h, s, v;

		if (Invert)
		{
			Color.RGBToHSV(new Color(1f - MyColor.r, 1f - MyColor.g, 1f - MyColor.b), out h, out s, out v);
		}
		else
		{
			Color.RGBToHSV(MyColor, out h, out s, out v);
		}

		h = (h + Hue) % 1f;

		float NewBrightness;

		if (s < MinSat)
		{
			// MinSat 0.2 and s 0.05 give Ratio 0.75, so Brightness 0.6 becomes 0.9 and greys keep
			// most of their lightness.
			float Ratio = (MinSat - s) / MinSat;

			NewBrightness = Brightness * (1f - Ratio) + Ratio;
		}
		else
		{
			NewBrightness = Brightness;
		}

		s = Mathf.Clamp01(s * Saturation);
		v = Mathf.Clamp01(v * NewBrightness);

		Color NewColor = Color.HSVToRGB(h, s, v);

		if (AlphaLeave || CopyAlpha == ECopyAlpha.e_Yes)
		{
			NewColor.a = MyColor.a;
		}
		else if (CopyAlpha == ECopyAlpha.e_No && MyColor.a != 1f && MyColor.a != 0f)
		{
			// Alpha 0.5 keeps the original color entirely; alpha 0.75 or 0.25 blends halfway to
			// the recolored one.
			float Ratio = MyColor.a > 0.5f ? 2f * (MyColor.a - 0.5f) : 2f * (0.5f - MyColor.a);

			NewColor = Color.Lerp(MyColor, NewColor, Ratio);
		}

		return NewColor;
	}
}
