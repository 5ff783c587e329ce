/*
 * Drives the player's FinalIK full-body solver each frame so the racket meets the ball during a
 * stroke. IK() is the entry point. It runs IkStrike, or IkOffHand when IkStrike does nothing, then
 * updates the solver, carries the upper-arm change onto the twist bones, and finishes with IkHead.
 * IkStrike poses a set of "on impact" bones from the animation's stored impact pose and predicts
 * the ball position at impact. It clamps that position to the player's reach, bends the hand and
 * spine, and adds offsets to the hand and body effectors before the solver runs. State that must
 * survive between frames lives in m_IK: previous frames-to-strike, the impact flag, ball and
 * player positions at impact, the hand angle and the bending amounts.
 */
using RootMotion.FinalIK;
using System.Runtime.CompilerServices;
using UnityEngine;
using System;

internal partial class CPlayer : CSkinEntity
{
    internal IKEffector GetOffHandEffector()
    {
        // Always the left-hand effector; no handedness check is made here.
        FullBodyBipedEffector handIndex = FullBodyBipedEffector.LeftHand;
        return this.m_FullBodyIK.solver.GetEffector(handIndex);
    }

    internal void IK()
    {
        // True only on the main menu while no game is running; in that state strike IK is skipped
        // and only the head pass and off-hand fallback can run.
        bool runningMenu = CGameSys.m_Menu == EMenuState.e_MainMenu && !CMenuManagerSys.RunGame();
        // All IK is skipped when there is no solver, or on the menu while the 3D menu camera is
        // disabled.
        if (this.m_FullBodyIK == null || (runningMenu && !CGameSys.m_VisibilityCameraMenu3D.enabled))
        {
            return;
        }
        bool needRootReset = false;
        // Heel planting is ignored by default each frame; IkStrike turns it back on only when the
        // target is below the sweet spot.
        this.m_PlantHeel.m_Ignore = true;
        // Cleared every frame; if nothing sets it again before the end of IK(),
        // m_InStableOffHandPosition is also cleared below.
        this.m_StableOffHandThisFrame = false;
        // Off-hand position before any IK, used below to measure how far this frame's IK moved it.
        Vector3 offHandPosition = this.GetOffHandBone().m_Transform.position;
        bool mainIkActive = runningMenu ? false : this.IkStrike();
        needRootReset |= mainIkActive;
        // The off-hand fallback runs only when strike IK did nothing, because IkStrike calls its
        // own IkOffHand variant with the body offsets.
        if (!mainIkActive)
        {
            needRootReset |= this.IkOffHand();
        }
        // The solver is updated only when one of the passes reported a change, so effector offsets
        // added this frame take effect only through this call.
        if (needRootReset)
        {
            // Upper-arm local rotations are saved before solving. The rotation the solver adds
            // (new times inverse of old) is then pre-multiplied onto each twist bone so the twist
            // follows the arm. The right twist bone is used whenever the left one exists.
            Quaternion upperArmL = this.m_pBoneUpperArmL.m_Transform.localRotation;
            Quaternion upperArmR = this.m_pBoneUpperArmR.m_Transform.localRotation;
            this.m_FullBodyIK.solver.Update();
            if (this.m_pBoneArmTwist0L != null)
            {
                this.m_pBoneArmTwist0L.m_Transform.localRotation = this.m_pBoneUpperArmL.m_Transform.localRotation * Quaternion.Inverse(upperArmL) * this.m_pBoneArmTwist0L.m_Transform.localRotation;
                this.m_pBoneArmTwist0R.m_Transform.localRotation = this.m_pBoneUpperArmR.m_Transform.localRotation * Quaternion.Inverse(upperArmR) * this.m_pBoneArmTwist0R.m_Transform.localRotation;
            }
        }
        // Movement of the off hand caused by this frame's IK, kept for the next frames.
        this.m_PrevOffHandDelta = this.GetOffHandBone().m_Transform.position - offHandPosition;
        if (!this.m_StableOffHandThisFrame)
        {
            this.m_InStableOffHandPosition = false;
        }
        // Head IK runs on every frame that passed the early return, with the menu flag.
        this.IkHead(runningMenu);
    }

    internal void IkRotateHand(Transform MainHand, float Ang, float IkWeigt, Vector3 BaseDir)
    {
        // The axis is perpendicular to both the racket-to-sweet-spot line of the impact bones and
        // BaseDir, so the turn tilts the racket within the plane of that line and BaseDir.
        Vector3 line = this.GetBone(CPlayer.EBoneOnImpact.e_SweetSpot).position - this.GetBone(CPlayer.EBoneOnImpact.e_Racket).position;
        Vector3 yaxis = Vector3.Cross(line, BaseDir);
        Quaternion quaternion = Quaternion.AngleAxis(Ang, yaxis);
        // The impact hand bone always gets the full angle, whatever the weight.
        this.GetBone(CPlayer.EBoneOnImpact.e_Hand).rotation = quaternion * this.GetBone(CPlayer.EBoneOnImpact.e_Hand).rotation;
        Vector3 racketPos = this.GetRacketBone().m_Transform.position;
        // The axis is recomputed from the live racket and sweet-spot bones, because the impact
        // bones were just rotated and no longer match the skeleton.
        line = this.m_pBoneSweetSpot.m_Transform.position - racketPos;
        yaxis = Vector3.Cross(line, BaseDir);
        // Only the live hand is weighted: Ang 20 with weight 0.5 turns MainHand by 10 degrees,
        // while the impact hand bone above turned 20.
        if ((double)IkWeigt != 1.0)
        {
            Ang *= IkWeigt;
        }
        quaternion = Quaternion.AngleAxis(Ang, yaxis);
        MainHand.rotation = quaternion * MainHand.rotation;
    }

    internal EAnimation GetCurrentPlayingMainAnimation()
    {
        // The skin mesh layer's animation takes priority; the main animator is used only when the
        // layer plays es_None.
        EAnimation eAnimation = this.m_SkinMeshLayer.m_Animator.m_CurrentAnim;
        EAnimation result;
        if (eAnimation != EAnimation.es_None)
        {
            result = eAnimation;
        }
        else
        {
            result = this.m_Animator.m_CurrentAnim;
        }
        return result;
    }

    internal void SetOnImpact(CPlayer.EBoneOnImpact Bone, CAnim3D Anim)
    {
        Transform boneLocal = this.GetBone(Bone);
        // Reads the animation's stored local pose for this bone, indexed by the bone enum value,
        // so m_Impact must be non-null and long enough; IkStrike checks only for null.
        boneLocal.localPosition = Anim.m_Impact[(int)Bone].m_Pos;
        boneLocal.localRotation = Anim.m_Impact[(int)Bone].m_Rot;
    }

    internal void SetOnImpactPos(CPlayer.EBoneOnImpact Bone, CAnim3D Anim)
    {
        Transform boneLocal = this.GetBone(Bone);
        boneLocal.localPosition = Anim.m_Impact[(int)Bone].m_Pos;
    }

    internal void SetOnImpactRot(CPlayer.EBoneOnImpact Bone, CAnim3D Anim)
    {
        Transform boneLocal = this.GetBone(Bone);
        boneLocal.localRotation = Anim.m_Impact[(int)Bone].m_Rot;
    }

    internal void SetLowerIkCoeffCozTooFar(Vector3 TunedBallPosOnImpact, float PlayerScale)
    {
        Vector3 visError = TunedBallPosOnImpact - this.m_IK.m_ClampedBallPosOnImpact;
        // Fades strike IK when the tuned target is far from the clamped target. With PlayerScale
        // 1, an error of 0.25 or less gives 1, 0.725 gives 0.5, and 1.2 or more gives 0. The
        // clamped position compared here is the one stored by an earlier frame, because IkStrike
        // updates it only after this call.
        this.m_IK.m_LowerCoeff = 1f - Mathf.Clamp01((visError.magnitude - 0.25f * PlayerScale) / (0.95000005f * PlayerScale));
    }

    internal bool IkStrike()
    {
        EAnimation curPlayingMainAnim = this.GetCurrentPlayingMainAnimation();
        // While waiting to serve, the strike-phase checks below are bypassed.
        bool playerIsOnService = curPlayingMainAnim == EAnimation.e_ServiceWaiting;
        if (!playerIsOnService)
        {
            // Outside service, IK is cleared when the player is idle in the strike phase, no
            // animation plays, the animation index is 22 or above, or the service animation plays.
            if (this.m_Striking == EStrikePhase.e_StrikePhase_Idle || curPlayingMainAnim == EAnimation.es_None || (int)curPlayingMainAnim >= 22 || curPlayingMainAnim == EAnimation.e_Service)
            {
                this.m_IK.Clear();
                return false;
            }
        }
        else if (!CGameSys.m_DebugFirstPersonService)
        {
            // The service-waiting pose gets IK only with the debug first-person service flag set.
            return false;
        }
        CBall ball = CPlayer.m_pCourt.m_Ball;
        // With frames-to-strike unknown and the ball heading to this side, IK is cleared in two
        // cases. The first is when the ball's side-signed y is over 40 scaled units below the
        // player's. The second is when no impact is recorded and the ball is beyond
        // es_BehindStrikeDist scaled units above. Either case applies only if the previous count
        // was outside -3..3.
        if (this.m_NbFrameToStrike == es_FTS_Unknown && ball.m_GoSide == this.m_Side && ((ball.y * this.m_Side < this.y * this.m_Side - 40 * this.m_ScaleFromBaseHeight || (!this.m_IK.m_ImpactOccurred && ball.y * this.m_Side > this.y * this.m_Side + es_BehindStrikeDist * this.m_ScaleFromBaseHeight)) && (this.m_IK.m_PreviousNbFrametoStrike < -3 || this.m_IK.m_PreviousNbFrametoStrike > 3)))
        {
            this.m_IK.Clear();
            return false;
        }
        // IK is cleared when the previous count was unknown and the ball's side-signed y is
        // decreasing. This applies while the count is above -6 and either below 6 or the player
        // was too far from the ball on X.
        if (this.m_IK.m_PreviousNbFrametoStrike == es_FTS_Unknown && (ball.y - ball.m_Previous[0].Pos.y) * this.m_Side < 0 && this.m_NbFrameToStrike > -6 && (this.m_NbFrameToStrike < 6 || this.m_IK.m_TooFarOfBallOnX))
        {
            this.m_IK.Clear();
            return false;
        }
        if (!playerIsOnService)
        {
            // Variants are reduced to their base stroke, so the animation index, the smash test
            // and the impact pose all use the base animation.
            curPlayingMainAnim = GetBaseStrike(curPlayingMainAnim);
        }
        bool smash = curPlayingMainAnim == EAnimation.e_Smash || curPlayingMainAnim == EAnimation.e_SmashBH;
        CAnim3D anim = this.m_Anim[(int)curPlayingMainAnim];
        // Without stored impact data there is nothing to aim from; m_IK is left as it is.
        if (anim.m_Impact == null)
        {
            return false;
        }
        // Stored for the early-exit tests above on the next frame.
        this.m_IK.m_PreviousNbFrametoStrike = this.m_NbFrameToStrike;
        // On the first active frame, the impact flag and cached animation are reset, which forces
        // the impact pose to load below.
        if (!this.m_IK.m_ActiveOnPreviousFrame)
        {
            this.m_IK.m_ActiveOnPreviousFrame = true;
            this.m_IK.m_ImpactOccurred = false;
            this.m_CurrentAnimIK = EAnimation.es_None;
        }
        // Arm, spine and hand positions, racket and sweet spot are loaded once per animation
        // change. Pelvis, spine rotations and hand rotation are reloaded each frame below, because
        // later steps in this method rotate them again.
        if (curPlayingMainAnim != this.m_CurrentAnimIK)
        {
            this.m_CurrentAnimIK = curPlayingMainAnim;
            this.SetOnImpact(CPlayer.EBoneOnImpact.e_Arm, anim);
            this.SetOnImpactPos(CPlayer.EBoneOnImpact.e_Spine0, anim);
            this.SetOnImpactPos(CPlayer.EBoneOnImpact.e_Spine1, anim);
            this.SetOnImpactPos(CPlayer.EBoneOnImpact.e_Spine2, anim);
            this.SetOnImpactPos(CPlayer.EBoneOnImpact.e_Hand, anim);
            this.SetOnImpact(CPlayer.EBoneOnImpact.e_Racket, anim);
            this.SetOnImpactPos(CPlayer.EBoneOnImpact.e_SweetSpot, anim);
        }
        // More than one frame past the strike with an impact recorded, the impact bones keep the
        // pose they had at impact instead of being reloaded.
        bool doNotRelyOnImpact = this.m_NbFrameToStrike < -1 && this.m_IK.m_ImpactOccurred;
        if (!doNotRelyOnImpact)
        {
            this.SetOnImpact(CPlayer.EBoneOnImpact.e_Pelvis, anim);
            this.SetOnImpactRot(CPlayer.EBoneOnImpact.e_Spine0, anim);
            this.SetOnImpactRot(CPlayer.EBoneOnImpact.e_Spine1, anim);
            this.SetOnImpactRot(CPlayer.EBoneOnImpact.e_Spine2, anim);
            this.SetOnImpactRot(CPlayer.EBoneOnImpact.e_Hand, anim);
        }
        if (playerIsOnService)
        {
            // Service only needs the bouncing-ball IK, so none of the reach logic runs.
            this.IkBouncingBallOnService();
            return true;
        }
        float weight = this.GetIkWeight(0.1f, 1f);
        // Keeps the first weight for the bend constraint, since weight is reassigned several times
        // below.
        float racketWeight = weight;
        Transform racketDummyBone = this.GetMainHandBone().m_Transform;
        if (this.m_SkinMeshLayer.m_Animator.m_CurrentAnim != EAnimation.es_None)
        {
            // World rotation saved here and restored after the pelvis and back edits, so those
            // edits leave the impact hand's world rotation unchanged.
            Quaternion handRotOnImpact = this.GetBone(CPlayer.EBoneOnImpact.e_Hand).rotation;
            if (!doNotRelyOnImpact)
            {
                Vector3 pelvisPosOnImpact = this.m_pBonePelvis.m_Transform.position;
                if (this.m_SkinMeshLayer.m_StrikePelvisCoeff < 1f)
                {
                    Vector3 pelvisOnImpactBasePos = this.m_pBonePelvis.m_Parent.m_Transform.TransformPoint(this.m_IK.m_PelvisBasePos);
                    // Blend toward the live pelvis: weight 0.75 or less gives 0, 0.875 gives 0.5,
                    // and 1 gives 1. Lerp clamps the factor, so the base pose is used fully early
                    // in the stroke.
                    float pelvisMergingSpeed = Mathf.Max(0f, (weight - 0.75f) * 4f);
                    pelvisOnImpactBasePos = Vector3.Lerp(pelvisOnImpactBasePos, pelvisPosOnImpact, pelvisMergingSpeed);
                    this.GetBone(CPlayer.EBoneOnImpact.e_Pelvis).localPosition = this.m_Transform.InverseTransformPoint(pelvisOnImpactBasePos);
                    Quaternion pelvisOnImpactBaseRot;
                    // Both branches build the base pelvis world rotation. The left-handed path
                    // writes the base local rotation first and reads the resulting world rotation.
                    // The right-handed path multiplies the player rotation by the base rotation
                    // directly.
                    if (this.IsLeftHanded())
                    {
                        this.GetBone(CPlayer.EBoneOnImpact.e_Pelvis).localRotation = this.m_IK.m_PelvisBaseRot;
                        pelvisOnImpactBaseRot = this.GetBone(CPlayer.EBoneOnImpact.e_Pelvis).rotation;
                        Quaternion pelvisOnImpactRot = Quaternion.Lerp(pelvisOnImpactBaseRot, this.m_pBonePelvis.m_Transform.rotation, pelvisMergingSpeed);
                        this.GetBone(CPlayer.EBoneOnImpact.e_Pelvis).rotation = pelvisOnImpactRot;
                    }
                    else
                    {
                        pelvisOnImpactBaseRot = this.m_Transform.rotation * this.m_IK.m_PelvisBaseRot;
                        Quaternion pelvisOnImpactRot2 = Quaternion.Lerp(pelvisOnImpactBaseRot, this.m_pBonePelvis.m_Transform.rotation, pelvisMergingSpeed);
                        this.GetBone(CPlayer.EBoneOnImpact.e_Pelvis).localRotation = Quaternion.Inverse(this.m_Transform.rotation) * pelvisOnImpactRot2;
                    }
                }
                else
                {
                    // With a coefficient of 1 or more, the impact pelvis simply copies the live
                    // pelvis.
                    this.GetBone(CPlayer.EBoneOnImpact.e_Pelvis).localPosition = this.m_Transform.InverseTransformPoint(pelvisPosOnImpact);
                    if (this.IsLeftHanded())
                    {
                        this.GetBone(CPlayer.EBoneOnImpact.e_Pelvis).rotation = this.m_pBonePelvis.m_Transform.rotation;
                    }
                    else
                    {
                        this.GetBone(CPlayer.EBoneOnImpact.e_Pelvis).localRotation = Quaternion.Inverse(this.m_Transform.rotation) * this.m_pBonePelvis.m_Transform.rotation;
                    }
                }
            }
            // Leg correction runs only while both animators play the same animation.
            if (this.m_Animator.m_CurrentAnim == this.m_SkinMeshLayer.m_Animator.m_CurrentAnim)
            {
                this.IkLegOnStrike();
            }
            this.IkBackOnRunningStrike(doNotRelyOnImpact);
            if (!doNotRelyOnImpact)
            {
                this.GetBone(CPlayer.EBoneOnImpact.e_Hand).rotation = handRotOnImpact;
            }
        }
        IKEffector mainIkEffector = this.GetMainHandEffector();
        float unifiedHeight = this.m_ScaleFromBaseHeight.GetFloatChecked();
        Vector3 playerTransformPos = this.m_Transform.position;
        Vector3 clampedBallPosOnImpact = Vector3.zero;
        if (ball.m_Net == CBall.ENet.e_Stopped)
        {
            // While the ball's net state is e_Stopped, this weight grows by 0.25 divided by
            // m_SecondByFrame each frame and is capped at 1.
            this.m_IK.m_LowerGlobalWeight = Mathf.Min(1f, this.m_IK.m_LowerGlobalWeight + 0.25f / CGameSys.m_SecondByFrame);
        }
        if (!doNotRelyOnImpact)
        {
            CReplay.CPlayerAnimStart playerAnimStart = CGameTe.m_Replay.m_PlayerAnimStart[this.m_Num];
            if (this.m_NbFrameToStrike != es_FTS_Unknown)
            {
                // Impact time is the point time plus the remaining frames, with the count floored
                // at 0; for example, 3 frames at 0.02 s adds 0.06 s.
                this.m_IK.m_TimeOnImpact = CPlayer.m_pCourt.m_OverallPointTime + Mathf.Max(0, this.m_NbFrameToStrike) * CGameSys.m_SecondByFrame;
                if (ball.m_Net != CBall.ENet.e_Stopped)
                {
                    // In replay, the recorded impact position is used; otherwise the ball's
                    // predicted step at the strike frame is used.
                    this.m_IK.m_BallPosOnImpact = CObject3D.GetWorldPos(CGameTe.m_Replay.m_Playing ? playerAnimStart.m_BallPosOnImpact : ball.GetStep(this.m_NbFrameToStrike, true).Pos);
                }
            }
            else if (ball.m_Net != CBall.ENet.e_Stopped && ball.m_CurrentStep < 2)
            {
                // With the frame count unknown, the ball's current position is taken only during
                // its first two steps.
                this.m_IK.m_BallPosOnImpact = CObject3D.GetWorldPos(ball.m_Pos);
            }
            clampedBallPosOnImpact = this.m_IK.m_BallPosOnImpact;
            if (CGameTe.m_Replay.m_Playing)
            {
                // In replay, racket reach and run speed come from the recorded animation start;
                // the stored speed is squared, hence the square root.
                this.m_RacketLeft = playerAnimStart.m_RacketLeft;
                this.m_RacketRight = playerAnimStart.m_RacketRight;
                GetRacketReach(this.m_Rotation, out this.m_IK.m_RacketLeft, out this.m_IK.m_RacketRight, true);
                this.m_IK.m_RunSpeed = Mathf.Sqrt((float)playerAnimStart.m_SquarredRunSpeed);
            }
            else
            {
                GetRacketReach(this.m_Rotation, out this.m_IK.m_RacketLeft, out this.m_IK.m_RacketRight, false);
                this.m_IK.m_RunSpeed = CTF.GetVec3(ref this.m_Inertia).magnitude;
            }
            if (this.m_NbFrameToStrike > 2)
            {
                SPointTF futurePos;
                if (CGameTe.m_Replay.m_Playing)
                {
                    futurePos = playerAnimStart.m_FuturePlayerPos;
                }
                else
                {
                    this.GetFuturePos(out futurePos, (this.m_NbFrameToStrike - 1) * CGameTe.m_SecondByFrame, false);
                }
                // More than 2 frames ahead, the target is shifted by the player's predicted
                // displacement. If the body will move 0.3 along x, the target moves -0.3 so it is
                // measured from the body's future place.
                clampedBallPosOnImpact -= CObject3D.GetWorldPos(futurePos - this.m_Pos);
            }
            // The fade coefficient is refreshed only once the strike frame is reached or passed,
            // or during the ball's first two steps; otherwise the last value is kept.
            if (this.m_NbFrameToStrike >= 0 || (ball.m_Net != CBall.ENet.e_Stopped && ball.m_CurrentStep < 2))
            {
                this.SetLowerIkCoeffCozTooFar(clampedBallPosOnImpact, unifiedHeight);
            }
            this.IkBackOnFarStrike(doNotRelyOnImpact, clampedBallPosOnImpact, unifiedHeight);
            float floatChecked = this.m_Rotation.GetFloatChecked();
            // m_Rotation is scaled by this fixed factor into a yaw in degrees. The impact hand is
            // turned about world up by that yaw, blended in by weight.
            floatChecked *= -0.087890625f;
            Quaternion racketChestRot = Quaternion.Euler(0f, -floatChecked, 0f);
            this.GetBone(CPlayer.EBoneOnImpact.e_Hand).rotation = Quaternion.Lerp(Quaternion.identity, racketChestRot, weight) * this.GetBone(CPlayer.EBoneOnImpact.e_Hand).rotation;
            // The live hand is blended toward the impact hand by weight, so at weight 0 the
            // animation's rotation is untouched.
            racketDummyBone.rotation = Quaternion.Lerp(racketDummyBone.rotation, this.GetBone(CPlayer.EBoneOnImpact.e_Hand).rotation, weight);
            // Raw offset from the impact sweet spot to the predicted ball; it decides the hand
            // angle before any clamping.
            this.m_IK.m_Delta = this.m_IK.m_BallPosOnImpact - this.GetBone(CPlayer.EBoneOnImpact.e_SweetSpot).position;
            if (smash)
            {
                Vector3 bendingVectorOnImpact = this.GetBone(CPlayer.EBoneOnImpact.e_SweetSpot).position - this.GetBone(CPlayer.EBoneOnImpact.e_Hand).position;
                bendingVectorOnImpact.z = 0f;
                // The smash angle is 0.75 of atan2(delta x, sweet-spot-to-hand length in the xy
                // plane), in degrees. For delta x 0.2 and length 0.4 the result is 0.75 × 26.57 ≈
                // 19.9.
                this.m_IK.m_AngleHand = 0.75f * Mathf.Atan2(this.m_IK.m_Delta.x, bendingVectorOnImpact.magnitude) * 57.29578f;
                this.IkRotateHand(racketDummyBone, this.m_IK.m_AngleHand, weight, Vector3.right);
            }
            else if (this.m_IK.m_Delta.y > 0f || this.m_IK.m_Delta.y < -0.4f * unifiedHeight)
            {
                // For other strokes, the hand turns only when the ball is above the sweet spot or
                // more than 0.4 player heights below it. Below, only the part beyond that band
                // counts.
                Vector3 bendingVectorOnImpact2 = this.GetBone(CPlayer.EBoneOnImpact.e_SweetSpot).position - this.GetBone(CPlayer.EBoneOnImpact.e_Hand).position;
                bendingVectorOnImpact2.y = 0f;
                float handDeltaForAngleY = (this.m_IK.m_Delta.y > 0f) ? this.m_IK.m_Delta.y : (this.m_IK.m_Delta.y - -0.4f * unifiedHeight);
                float fullAngle = Mathf.Atan2(handDeltaForAngleY, bendingVectorOnImpact2.magnitude) * 57.29578f;
                // Above the sweet spot, or above -25 degrees, the angle is 0.75 of the full angle.
                // Past -25 degrees it continues with slope 1 from -18.75, so it stays continuous:
                // -35 gives -28.75.
                if (this.m_IK.m_Delta.y > 0f || (double)fullAngle > -25.0)
                {
                    this.m_IK.m_AngleHand = fullAngle * 0.75f;
                }
                else
                {
                    this.m_IK.m_AngleHand = -18.75f + fullAngle - -25f;
                }
                this.IkRotateHand(racketDummyBone, this.m_IK.m_AngleHand, weight, Vector3.up);
            }
            else
            {
                // Inside the band, no turn; the zero also skips the turn on later post-impact
                // frames.
                this.m_IK.m_AngleHand = 0f;
            }
            this.m_IK.m_ClampedBallPosOnImpact.x = clampedBallPosOnImpact.x;
            // The target stays at least 0.2 high. Its z is kept between 0.4 player heights behind
            // and 0.5 ahead of the player's z: with height 1 and z 2, that is 1.6 to 2.5.
            this.m_IK.m_ClampedBallPosOnImpact.y = Mathf.Max(0.2f, clampedBallPosOnImpact.y);
            this.m_IK.m_ClampedBallPosOnImpact.z = Mathf.Clamp(clampedBallPosOnImpact.z, playerTransformPos.z - 0.4f * unifiedHeight, playerTransformPos.z + 0.5f * unifiedHeight);
            if (!smash)
            {
                // Strokes other than smashes keep the target at least 0.6 player heights to the
                // side. With player x 0, ball x 0.3 and height 1, x becomes 0.6. A ball exactly at
                // the player's x takes the second branch and goes to -0.6.
                float minDistToBall = 0.6f * unifiedHeight;
                float durations = this.m_IK.m_ClampedBallPosOnImpact.x - this.m_Transform.position.x;
                if (this.m_IK.m_ClampedBallPosOnImpact.x > this.m_Transform.position.x)
                {
                    if (durations < minDistToBall)
                    {
                        this.m_IK.m_ClampedBallPosOnImpact.x += minDistToBall - durations;
                    }
                }
                else if (durations > -minDistToBall)
                {
                    this.m_IK.m_ClampedBallPosOnImpact.x += -minDistToBall - durations;
                }
            }
            if (this.m_IK.m_ClampedBallPosOnImpact.x > this.m_Transform.position.x)
            {
                // The outward reach cap is (x + right reach - 20) × 0.01; x 100 and reach 150 give
                // 2.3. The left side mirrors this with +20.
                float tooFarX = ((this.x + this.m_IK.m_RacketRight).GetFloatChecked() - 20f) * 0.01f;
                this.m_IK.m_ClampedBallPosOnImpact.x = Mathf.Min(tooFarX, this.m_IK.m_ClampedBallPosOnImpact.x);
            }
            else
            {
                float tooFarX2 = ((this.x - this.m_IK.m_RacketLeft).GetFloatChecked() + 20f) * 0.01f;
                this.m_IK.m_ClampedBallPosOnImpact.x = Mathf.Max(tooFarX2, this.m_IK.m_ClampedBallPosOnImpact.x);
            }
            // Offset and sideways distance are recomputed against the clamped target; the effector
            // and body offsets below use these values.
            this.m_IK.m_Delta = this.m_IK.m_ClampedBallPosOnImpact - this.GetBone(CPlayer.EBoneOnImpact.e_SweetSpot).position;
            this.m_IK.m_DistToBall = Mathf.Abs(this.m_IK.m_ClampedBallPosOnImpact.x - this.m_Transform.position.x);
            if (this.m_NbFrameToStrike == es_FTS_Unknown)
            {
                // An unknown frame count with strike IK active marks the impact. The player and
                // off-hand positions saved here drive the post-impact branch on later frames.
                this.m_IK.m_ImpactOccurred = true;
                this.m_IK.m_PlayerPositionOnImpact = playerTransformPos;
                this.m_IK.m_OtherHandPositionOnImpact = this.GetOffHandBone().m_Transform.position;
            }
            else
            {
                this.m_IK.m_ImpactOccurred = false;
            }
        }
        else
        {
            // After impact, the stored ball position is moved by how far the player has travelled
            // since impact. The stored hand angle is reapplied with the same tests, using the
            // m_Delta kept from the last pre-impact frame.
            clampedBallPosOnImpact = this.m_IK.m_BallPosOnImpact;
            clampedBallPosOnImpact -= playerTransformPos - this.m_IK.m_PlayerPositionOnImpact;
            this.IkBackOnFarStrike(doNotRelyOnImpact, clampedBallPosOnImpact, unifiedHeight);
            if (this.m_IK.m_AngleHand != 0f)
            {
                if (smash)
                {
                    this.IkRotateHand(racketDummyBone, this.m_IK.m_AngleHand, weight, Vector3.right);
                }
                else if (this.m_IK.m_Delta.y > 0f || this.m_IK.m_Delta.y < -0.4f * unifiedHeight)
                {
                    this.IkRotateHand(racketDummyBone, this.m_IK.m_AngleHand, weight, Vector3.up);
                }
            }
        }
        float globalDelta = 0f;
        Vector3 preFixing;
        if (!smash)
        {
            Vector3 bendingVectorOnImpact3 = this.GetBone(CPlayer.EBoneOnImpact.e_Hand).position - playerTransformPos;
            Vector3 futureBendingVectorOnImpact = this.GetBone(CPlayer.EBoneOnImpact.e_Hand).position + this.m_IK.m_Delta - playerTransformPos;
            futureBendingVectorOnImpact.y = (bendingVectorOnImpact3.y = 0f);
            // Signed horizontal angle from the current hand direction to the target direction
            // around the player. It is scaled by weight and the fade coefficient, then converted
            // from degrees to radians.
            globalDelta = CMath.SignedAngle(bendingVectorOnImpact3, futureBendingVectorOnImpact, Vector3.up) * weight * this.m_IK.m_LowerCoeff * 0.017453292f;
            Vector3 deltaPos = Vector3.zero;
            // Horizontal length ratio of target to current: 0.5 to 0.6 gives 1.2, applied at
            // weight 0.5 as a 1.1 scale.
            float distancePropo = Mathf.Sqrt(futureBendingVectorOnImpact.sqrMagnitude / bendingVectorOnImpact3.sqrMagnitude);
            Vector3 baseEffectorPos = mainIkEffector.bone.position - playerTransformPos;
            // Rotates the effector's horizontal offset from the player by globalDelta in the x-z
            // plane; y is set separately below.
            deltaPos.x = Mathf.Cos(globalDelta) * baseEffectorPos.x + Mathf.Sin(globalDelta) * baseEffectorPos.z;
            deltaPos.z = -Mathf.Sin(globalDelta) * baseEffectorPos.x + Mathf.Cos(globalDelta) * baseEffectorPos.z;
            deltaPos *= Mathf.Lerp(1f, distancePropo, weight);
            // Height uses its own weight curve, so the vertical reach ramps differently from the
            // turn.
            weight = this.GetIkWeight(0.5f, 1f);
            deltaPos.y = baseEffectorPos.y + this.m_IK.m_Delta.y * weight;
            preFixing = deltaPos - baseEffectorPos;
            // When the player is turned past 512 and the new hand position lies on the
            // m_Side-positive z side, the y and z offset is reduced by friction. Friction is
            // (|rotation| - 512) / 512, so 768 gives 0.5.
            if (CMath.Abs(this.m_Rotation) > 512)
            {
                if ((mainIkEffector.bone.position + preFixing - playerTransformPos).z * (int)this.m_Side > 0f)
                {
                    float friction = (CMath.Abs(this.m_Rotation) - 512).GetFloatChecked() / 512f;
                    if ((mainIkEffector.bone.position + preFixing - playerTransformPos).x * futureBendingVectorOnImpact.x <= 0f)
                    {
                        // When the hand and target lie on opposite x sides, the y and z parts are
                        // cut by friction outright.
                        preFixing.y *= 1f - friction;
                        preFixing.z *= 1f - friction;
                    }
                    else
                    {
                        float curAngle = Mathf.Atan2(Mathf.Abs((mainIkEffector.bone.position + preFixing - playerTransformPos).z), Mathf.Abs((mainIkEffector.bone.position + preFixing - playerTransformPos).x)) * 57.29578f;
                        if ((double)curAngle > 45.0)
                        {
                            // Past 45 degrees from the x axis the cut grows with the angle. At 60
                            // degrees with friction 0.5 the factor is lerp(1, 0.667, 0.5) ≈ 0.833.
                            float factor = (90f - curAngle) / 45f;
                            factor = Mathf.Lerp(1f, factor, friction);
                            preFixing.y *= factor;
                            preFixing.z *= factor;
                        }
                    }
                }
            }
        }
        else
        {
            // For smashes, the raw offset is applied per axis by weight, with no rotation around
            // the player.
            preFixing = this.m_IK.m_Delta;
            Vector3 wVector3 = new Vector3(weight, weight, weight);
            if (curPlayingMainAnim == EAnimation.e_VolleyFH || curPlayingMainAnim == EAnimation.e_VolleyBH)
            {
                wVector3.y = this.GetIkWeight(0.25f, 1f);
            }
            preFixing = Vector3.Scale(preFixing, wVector3);
        }
        preFixing *= this.m_IK.m_LowerCoeff;
        // Added to the main hand effector; it takes effect only when IK() later updates the
        // solver.
        mainIkEffector.positionOffset += preFixing;
        FBIKChain mainChain = this.GetMainHandChain();
        IKConstraintBend bendConstraint = mainChain.bendConstraint;
        if (this.m_CurrentAnimIK == EAnimation.e_Forehand && preFixing.y < 0f)
        {
            // The forehand bend pulls the elbow when the target is below. For example,
            // racketWeight 1, delta y -0.25 and distance 0.6 give 0.5 × 0.5 × 1 = 0.25. The weight
            // reaches 0 once the distance is 0.75 or more.
            bendConstraint.weight = racketWeight * 0.5f * Mathf.Min(1f, this.m_IK.m_Delta.y / -0.5f) * Mathf.Clamp01(1f - (this.m_IK.m_DistToBall - 0.6f) / 0.15f);
            // The bend points away from the target's x side and strongly downward.
            bendConstraint.direction = new Vector3((this.m_IK.m_Delta.x > 0f) ? -1f : 1f, -4f, 0f);
        }
        else
        {
            bendConstraint.weight = 0f;
        }
        weight = this.GetIkWeight(0.25f, 1f);
        // Per-axis share of the hand offset that the body effector takes; forehands give the body
        // less of the height.
        Vector3 sortDelta = new Vector3(0.5f, 0.7f, 0.25f);
        if (this.m_CurrentAnimIK == EAnimation.e_Forehand)
        {
            sortDelta.y = 0.5f;
        }
        sortDelta.x *= weight;
        sortDelta.z *= weight;
        if (this.m_IK.m_Delta.y > 0.1f)
        {
            // For a target above 0.1, the y share moves toward 0.25, reaching it at 0.4. A delta y
            // of 0.25 gives halfway, 0.475 from 0.7.
            sortDelta.y = Mathf.Lerp(sortDelta.y, 0.25f, Mathf.Min(1f, (this.m_IK.m_Delta.y - 0.1f) / 0.3f));
        }
        else if (this.m_IK.m_Delta.y < 0f)
        {
            // A target below the sweet spot re-enables heel planting for this frame.
            this.m_PlantHeel.m_Ignore = false;
            if (this.m_IK.m_Delta.y < -0.1f)
            {
                float minSatY = (this.m_CurrentAnimIK == EAnimation.e_Forehand) ? 0.3f : ((this.m_CurrentAnimIK == EAnimation.e_Backhand) ? 0.25f : 0.45f);
                // Below -0.1, the y share moves toward 0.3 for forehands, 0.25 for backhands or
                // 0.45 otherwise, reaching it at -0.65. A delta y of -0.375 gives halfway.
                sortDelta.y = Mathf.Lerp(sortDelta.y, minSatY, Mathf.Min(1f, (this.m_IK.m_Delta.y - -0.1f) / -0.54999995f));
            }
        }
        weight = this.GetIkWeight(0.6f, 1.5f);
        sortDelta.y *= weight;
        // sortDelta goes to IkOffHand as is; only the copy below is reduced while running.
        sortDelta *= this.m_IK.m_LowerCoeff;
        Vector3 unsortDelta = sortDelta;
        if (this.m_Animator.m_CurrentAnim == EAnimation.e_MoveForward || (this.m_Animator.m_PreviousAnim == EAnimation.e_MoveForward && CPlayer.m_pCourt.GetUnifiedTime() - this.m_SpriteState.m_AnimStart.m_GameTime < CTF.m_Half))
        {
            float minSpeed = CPlayer.es_StopToRunThreshold.GetFloatChecked();
            // runAmount example: minimum speed 1 and speed 2 give (2 - 1) / 2 = 0.5, scaling by
            // 0.55. The variable is then reused as a flat 0.25 on x and z.
            float runAmount = Mathf.Clamp01((this.m_IK.m_RunSpeed - minSpeed) / (1f + minSpeed));
            unsortDelta *= Mathf.Lerp(1f, 0.1f, runAmount);
            runAmount = 0.25f;
            unsortDelta.x *= runAmount;
            unsortDelta.z *= runAmount;
        }
        Vector3 hippingDelta = this.m_IK.m_Delta;
        // Adds back the sweet-spot height change caused by back bending, so the body offset
        // accounts for height already gained by bending.
        hippingDelta.y += this.m_IK.m_HeightDownFromBackBending;
        Vector3 alteredSortedBall = Vector3.Scale(unsortDelta, hippingDelta);
        // Each body offset axis is passed through CMath.SignedDampedClamp against the matching
        // hand offset, with its own factor. The y limit also includes half the bending height
        // times the y share.
        alteredSortedBall.x = CMath.SignedDampedClamp(alteredSortedBall.x, preFixing.x, 0.5f);
        alteredSortedBall.z = CMath.SignedDampedClamp(alteredSortedBall.z, preFixing.z, 0.4f);
        alteredSortedBall.y = CMath.SignedDampedClamp(alteredSortedBall.y, preFixing.y + (this.m_IK.m_HeightDownFromBackBending * unsortDelta.y) * 0.5f, 0.6f);
        IKEffector bodyIkEffector = this.m_FullBodyIK.solver.GetEffector(FullBodyBipedEffector.Body);
        bodyIkEffector.positionOffset += alteredSortedBall;
        // The off hand is moved with the same body shares, and true is returned so IK() runs the
        // solver.
        this.IkOffHand(true, sortDelta);
        return true;
    }

    internal void IkLegOnStrike()
    {
        Vector3 legLr = this.m_Transform.right;
        Vector3 pelvisParentPos = this.m_pBonePelvis.m_Parent.m_Transform.position;
        if (this.IsLeftHanded())
        {
            Quaternion rotationFix = this.GetBone(CPlayer.EBoneOnImpact.e_Pelvis).localRotation;
            this.GetBone(CPlayer.EBoneOnImpact.e_Pelvis).localRotation = this.m_IK.m_PelvisBaseRot;
            // The pelvis rotation relative to its base pose is applied to the player's right
            // vector, so the leg axis follows how far the strike turned the hips. The left-handed
            // path sets the base pose temporarily to read its world rotation, then restores the
            // edited rotation.
            legLr = this.m_pBonePelvis.m_Transform.rotation * Quaternion.Inverse(this.GetBone(CPlayer.EBoneOnImpact.e_Pelvis).rotation) * legLr;
            this.GetBone(CPlayer.EBoneOnImpact.e_Pelvis).localRotation = rotationFix;
        }
        else
        {
            legLr = this.m_pBonePelvis.m_Transform.rotation * Quaternion.Inverse(this.m_Transform.rotation * this.m_IK.m_PelvisBaseRot) * legLr;
        }
        legLr.y = 0f;
        legLr.Normalize();
        if (this.IsLeftHanded())
        {
            // Flipped for left-handed players so the foot signs below still mean left negative,
            // right positive.
            legLr *= -1f;
        }
        for (int footIndex = 0; footIndex < 2; footIndex++)
        {
            IKEffector effector = this.m_FullBodyIK.solver.GetEffector((footIndex == 0) ? FullBodyBipedEffector.LeftFoot : FullBodyBipedEffector.RightFoot);
            Vector3 pos = effector.bone.transform.position;
            float footSign = (footIndex == 0) ? -1f : 1f;
            Vector3 vecPos = pos - pelvisParentPos;
            float fla = Vector3.Dot(vecPos, legLr);
            // A foot closer than 0.2 to its own side of the pelvis parent is pushed out to 0.2.
            // For example, a right foot at 0.1 moves 0.1 further along the axis.
            if (fla * footSign < 0.2f)
            {
                float unifiedHeight = this.m_ScaleFromBaseHeight.GetFloatChecked();
                // The push is full at foot height 0.15 player heights or lower and fades to none
                // at 0.45 or higher, so raised feet are left alone.
                float legFactor = 1f - Mathf.Clamp01((pos.y - 0.15f * unifiedHeight) / (0.29999998f * unifiedHeight));
                effector.positionOffset -= legLr * (fla - 0.2f * footSign) * legFactor;
            }
        }
    }

    internal void IkBackOnRunningStrike(bool ImpactOccurred)
    {
        Quaternion spineRot = this.m_pBoneUpperSpine.m_Transform.rotation;
        Quaternion animRot = this.m_SkinMeshLayer.m_pBoneUpperSpine.m_Transform.rotation;
        // Compares the live upper spine with the animation layer's upper spine; only the part of
        // the difference beyond 20 degrees is corrected.
        float anim_spine_angle = Quaternion.Angle(spineRot, animRot);
        if (anim_spine_angle > 20f)
        {
            if (!ImpactOccurred)
            {
                // Before impact, the impact pelvis is turned toward the animation by the excess
                // over 20 degrees, capped at 70. animRot is overwritten here, so the next turn
                // aims at this reduced target.
                float angle = Mathf.Min(anim_spine_angle - 20f, 70f);
                animRot = Quaternion.RotateTowards(spineRot, animRot, angle);
                Quaternion rotationQuaternion = animRot * Quaternion.Inverse(spineRot);
                this.GetBone(CPlayer.EBoneOnImpact.e_Pelvis).rotation = rotationQuaternion * this.GetBone(CPlayer.EBoneOnImpact.e_Pelvis).rotation;
            }
            // The weighted excess is split across the upper spine and its two parents, one third
            // each by quaternion lerp. For example, 50 degrees at weight 0.8 gives 40, then 20
            // degrees in total.
            float angle2 = anim_spine_angle * this.GetIkWeight(0.33f, 1.25f);
            if ((double)angle2 > 20.0)
            {
                angle2 = Mathf.Min(angle2 - 20f, 70f);
                animRot = Quaternion.RotateTowards(spineRot, animRot, angle2);
                Quaternion rotationQuaternion2 = animRot * Quaternion.Inverse(spineRot);
                int boneIndex = 0;
                CSkinEntity.CBone curBone = this.m_pBoneUpperSpine;
                rotationQuaternion2 = Quaternion.Lerp(Quaternion.identity, rotationQuaternion2, 0.33333334f);
                while (boneIndex < 3)
                {
                    curBone.m_Transform.rotation = rotationQuaternion2 * curBone.m_Transform.rotation;
                    boneIndex++;
                    curBone = curBone.m_Parent;
                }
            }
        }
    }

    internal void IkBackOnFarStrike(bool ImpactOccurred, Vector3 TunedBallPosOnImpact, float PlayerScale)
    {
        // Thresholds scale with player size: a dead zone of 0.05 heights, 45/scale degrees per
        // unit of error, and 2/scale metres of lean per unit of height shortfall.
        float minVisibleError = 0.05f * PlayerScale;
        float maxRotationAngle = 45f / PlayerScale;
        float frontRotationFactor = 2f / PlayerScale;
        float playerSweetSpotOffset;
        if (!ImpactOccurred)
        {
            // Before impact, how far the target is below the sweet spot, plus a 0.05 margin and
            // capped at 0, is stored; after impact, the stored value is reused.
            playerSweetSpotOffset = Mathf.Min(0f, TunedBallPosOnImpact.y - this.GetBone(CPlayer.EBoneOnImpact.e_SweetSpot).position.y + 0.05f);
            this.m_IK.m_DeltaDownForBackBending = playerSweetSpotOffset;
            this.m_IK.m_HeightDownFromBackBending = 0f;
        }
        else
        {
            playerSweetSpotOffset = this.m_IK.m_DeltaDownForBackBending;
        }
        float verticalAngle = 0f;
        float frontAngle = 0f;
        float koeff = this.GetIkWeight(0.5f, 1.25f) * this.m_IK.m_LowerCoeff;
        float playerPosX = ImpactOccurred ? this.m_IK.m_PlayerPositionOnImpact.x : (this.x.GetFloatChecked() * 0.01f);
        if (TunedBallPosOnImpact.x > playerPosX)
        {
            // A lower target adds to the error, since the offset is not positive. With scale 1,
            // ball x 2.0, player 0, reach 150 and offset -0.1, the error is 2.0 - 1.5 + 0.2 = 0.7.
            float visError = TunedBallPosOnImpact.x - (playerPosX + this.m_IK.m_RacketRight.GetFloatChecked() * 0.01f) - playerSweetSpotOffset * frontRotationFactor;
            if (visError < minVisibleError)
            {
                return;
            }
            // The bend excludes the dead zone: 0.7 gives (0.7 - 0.05) × 45 = 29.25 degrees, capped
            // at 45. The front bend is also scaled by the weight and fade coefficient.
            verticalAngle = Mathf.Min(45f, (visError - minVisibleError) * maxRotationAngle);
            frontAngle = Mathf.Min(45f, (visError - minVisibleError) * koeff * maxRotationAngle);
        }
        else
        {
            float visError2 = TunedBallPosOnImpact.x - (playerPosX - this.m_IK.m_RacketLeft.GetFloatChecked() * 0.01f) + playerSweetSpotOffset * frontRotationFactor;
            // Mirrored for the left side; errors are negative here and the caps are -45.
            if (visError2 > -minVisibleError)
            {
                return;
            }
            verticalAngle = Mathf.Max(-45f, (visError2 + minVisibleError) * maxRotationAngle);
            frontAngle = Mathf.Max(-45f, (visError2 + minVisibleError) * koeff * maxRotationAngle);
        }
        CSkinEntity.CBone curBone = this.m_pBoneUpperSpine;
        Quaternion rotationQuaternion;
        if (!ImpactOccurred)
        {
            // Vertical bending is applied only before impact, to the impact bones with enum values
            // 1 to 3, a third each about -z. The sweet spot's height change is saved as
            // m_HeightDownFromBackBending.
            this.m_IK.m_HeightDownFromBackBending = this.GetBone(CPlayer.EBoneOnImpact.e_SweetSpot).position.y;
            rotationQuaternion = Quaternion.AngleAxis(verticalAngle / 3f, new Vector3(0f, 0f, -1f));
            for (int spineIndex = 0; spineIndex < 3; spineIndex++)
            {
                Transform spineBone = this.GetBone((CPlayer.EBoneOnImpact)(1 + spineIndex));
                spineBone.rotation = rotationQuaternion * spineBone.rotation;
            }
            this.m_IK.m_HeightDownFromBackBending = this.GetBone(CPlayer.EBoneOnImpact.e_SweetSpot).position.y - this.m_IK.m_HeightDownFromBackBending;
        }
        // Front bending is applied every frame to the live upper spine and its two parents, a
        // third each.
        rotationQuaternion = Quaternion.AngleAxis(frontAngle / 3f, new Vector3(0f, 0f, -1f));
        int boneIndex = 0;
        while (boneIndex < 3)
        {
            curBone.m_Transform.rotation = rotationQuaternion * curBone.m_Transform.rotation;
            boneIndex++;
            curBone = curBone.m_Parent;
        }
    }

    internal bool IkOffHand()
    {
        // The plain off-hand pass uses no strike context: the flag is false and all shares are 1.
        return this.IkOffHand(false, Vector3.one);
    }
}
