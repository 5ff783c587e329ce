internal partial class CPlayer : CSkinEntity
{
	/// <summary>
	/// Drives two animators each frame. With no leg animation, m_SpriteState drives the whole body
	/// through m_Animator and the skin-mesh layer fades out. Otherwise m_SpriteState drives the
	/// skin-mesh layer and m_LegState drives m_Animator. playedMask records which states were
	/// restarted in this call (bit 1 for m_SpriteState, bit 2 for m_LegState), so the network
	/// resync loop at the end skips them.
	/// </summary>
	internal void AnimateUnity(bool InReplay = false)
	{
		if (!InReplay)
		{
			// The pending start states are recorded for the replay before they are consumed below.
			// A call made during replay skips this so it does not overwrite the recorded data.
			CGameTe.m_Replay.m_PlayerAnimStart[this.m_Num].Set(this);
		}
		CAnimStart mainStart;
		int playedMask = 0;
		int mainBit;
		// No leg animation: the sprite state's start feeds m_Animator, and a restart sets bit 1 of
		// playedMask.
		if (this.m_LegState.m_Anim == EAnimation.es_None)
		{
			mainStart = this.m_SpriteState.m_AnimStart;
			mainBit = 1;
			// When fading out, the layer takes over m_Animator's current clip at about its current
			// time, so the fading pose continues from where the body is.
			if (this.m_SkinMeshLayer.m_Phase != CSkinMeshLayer.EPhase.es_Off && this.m_SkinMeshLayer.m_Phase != CSkinMeshLayer.EPhase.e_FadeOut)
			{
				this.m_SkinMeshLayer.SetPhase(CSkinMeshLayer.EPhase.e_FadeOut);
				float fadeOutTime = this.m_Animator.GetCurrentTime(false);
				// A negative current time is replaced by a time 0.0001 before the clip's total
				// time, which holds its last pose. Otherwise the time is moved ahead by one frame
				// duration.
				if (fadeOutTime < 0f)
				{
					fadeOutTime = this.m_Anim[(int)this.m_Animator.m_CurrentAnim].m_TotalTime - 0.0001f;
				}
				else
				{
					fadeOutTime += CGameSys.m_SecondByFrame;
				}
				this.m_SkinMeshLayer.m_Animator.Play(this.m_Animator.m_CurrentAnim, fadeOutTime, true, 0);
				if (this.ScalableTime(this.m_Animator.m_CurrentAnim))
				{
					this.m_SkinMeshLayer.m_Animator.SetSpeed(mainStart.m_CurrentSpeed, this.m_Animator.m_CurrentAnim);
				}
			}
		}
		else
		{
			// Leg animation active: the sprite state's start feeds the skin-mesh layer, and the
			// leg state's start feeds m_Animator with bit 2.
			CAnimStart upperStart = this.m_SpriteState.m_AnimStart;
			// Fading in starts the layer on m_Animator's current clip and time. Update(0f)
			// evaluates that pose at once, before the upper start below may replace it.
			if (this.m_SkinMeshLayer.m_Phase != CSkinMeshLayer.EPhase.e_FadeIn && this.m_SkinMeshLayer.m_Phase != CSkinMeshLayer.EPhase.e_On)
			{
				this.m_SkinMeshLayer.SetPhase(CSkinMeshLayer.EPhase.e_FadeIn);
				float fadeInTime = this.m_Animator.GetCurrentTime(false);
				if (fadeInTime < 0f)
				{
					fadeInTime = this.m_Anim[(int)this.m_Animator.m_CurrentAnim].m_TotalTime - 0.0001f;
				}
				this.m_SkinMeshLayer.m_Animator.PlayDirect(this.m_Animator.m_CurrentAnim, fadeInTime, 0);
				this.m_SkinMeshLayer.m_Animator.Update(0f);
			}
			if (upperStart.m_Anim != EAnimation.es_None)
			{
				float upperDelta = 10f;
				float upperTime = UnityEngine.Mathf.Max(0f, upperStart.m_Time);
				// The layer restarts only on a clip change or on drift over a quarter frame from
				// the expected time, which is one frame behind the start time. upperDelta is
				// assigned only when the clip is unchanged, so a clip change keeps 10 and honours
				// m_Blend. Example at 1/60 s per frame: tolerance is about 0.0042 s, and blending
				// needs drift over about 0.0208 s.
				if (upperStart.m_Anim != this.m_SkinMeshLayer.m_Animator.m_CurrentAnim || (upperDelta = UnityEngine.Mathf.Abs(upperTime - CGameSys.m_SecondByFrame - this.m_SkinMeshLayer.m_Animator.GetCurrentTime(false))) > CGameSys.m_SecondByFrame * 0.25f)
				{
					this.m_SkinMeshLayer.m_Animator.Play(upperStart.m_Anim, upperTime, (upperDelta > CGameSys.m_SecondByFrame * 1.25f) ? upperStart.m_Blend : false, 0);
					playedMask |= 1;
				}
				// Clearing the start makes it apply only once; later calls only check drift
				// against the running clip.
				upperStart.m_Anim = EAnimation.es_None;
			}
			if (this.ScalableTime(this.m_SkinMeshLayer.m_Animator.m_CurrentAnim))
			{
				this.m_SkinMeshLayer.m_Animator.SetSpeed(upperStart.m_CurrentSpeed, this.m_SkinMeshLayer.m_Animator.m_CurrentAnim);
			}
			mainStart = this.m_LegState.m_AnimStart;
			mainBit = 2;
		}
		if (mainStart.m_Anim != EAnimation.es_None)
		{
			float mainDelta = 10f;
			float baseTime = this.m_Anim[(int)mainStart.m_Anim].m_BaseTime;
			// Clips with scalable time restart only on a clip change. Others compare (start time +
			// base time) wrapped by the total time. Example: m_Time 1.2, base 0.3, total 1.0 gives
			// an expected time of 0.5, checked against the current time plus one frame.
			if (mainStart.m_Anim != this.m_Animator.m_CurrentAnim || !this.ScalableTime(this.m_Animator.m_CurrentAnim) && (mainDelta = UnityEngine.Mathf.Abs((mainStart.m_Time + baseTime) % this.m_Anim[(int)mainStart.m_Anim].m_TotalTime - CGameSys.m_SecondByFrame - this.m_Animator.GetCurrentTime(false))) > CGameSys.m_SecondByFrame * 0.25f)
			{
				// For values of 22 and above that return to the previous clip, playback resumes
				// from that clip's stored time. The time elapsed since the last Play, scaled by
				// 0.001, is added, so the clip does not jump back to its start.
				if ((int)mainStart.m_Anim >= 22 && mainStart.m_Anim == this.m_Animator.m_PreviousAnim && mainStart.m_Anim != this.m_Animator.m_CurrentAnim)
				{
					float previousTime = this.m_Animator.GetCurrentTime(mainStart.m_Anim, false);
					// -1 means the animator has no stored time for that clip; the start time is
					// then kept.
					if (previousTime != -1f)
					{
						mainStart.m_Time = previousTime + 0.001f * (CGameTe.m_CurrentTime - this.m_Animator.m_LastPlayTime).GetFloatChecked();
					}
				}
				this.m_Animator.Play(mainStart.m_Anim, mainStart.m_Time + baseTime, (mainDelta > CGameSys.m_SecondByFrame * 1.25f) ? mainStart.m_Blend : false, 0);
				playedMask |= mainBit;
			}
			mainStart.m_Anim = EAnimation.es_None;
		}
		// mainStart is whichever state fed m_Animator above, so its speed applies to that
		// animator's clip.
		if (this.ScalableTime(this.m_Animator.m_CurrentAnim))
		{
			this.m_Animator.SetSpeed(mainStart.m_CurrentSpeed, this.m_Animator.m_CurrentAnim);
		}
		// During network play, each state's own current time is forced back onto its animator when
		// it drifts. This applies only to values below 22 and to states not restarted earlier in
		// this call.
		if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress)
		{
			for (int layer = 0; layer < 2; layer++)
			{
				CSpriteState state = (layer != 0) ? this.m_LegState : this.m_SpriteState;
				if (state.m_Anim != EAnimation.es_None)
				{
					if ((int)state.m_Anim < 22 && (playedMask & 1 << layer) == 0)
					{
						CAnimator animator;
						// The sprite state (layer 0) maps to m_Animator only when there is no leg
						// animation, and to the skin-mesh layer otherwise. The leg state reaches
						// here only when it is set, and then maps to m_Animator.
						if ((layer == 0) == (this.m_LegState.m_Anim == EAnimation.es_None))
						{
							animator = this.m_Animator;
						}
						else
						{
							animator = this.m_SkinMeshLayer.m_Animator;
						}
						float stateTime = state.m_CurrentTime.GetFloatChecked();
						float delta = UnityEngine.Mathf.Abs(stateTime - CGameSys.m_SecondByFrame - animator.GetCurrentTime(false));
						if (delta > CGameSys.m_SecondByFrame * 0.25f)
						{
							// Same thresholds as above: resync beyond a quarter frame, with
							// blending only beyond 1.25 frames.
							animator.Play(state.m_Anim, stateTime, delta > CGameSys.m_SecondByFrame * 1.25f, 0);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// CheckAnim repeats this expression over buffered input when lag frames apply, so both must
	/// change together.
	/// </summary>
	internal bool IsSlicing()
	{
		return (this.m_Fire == 2 && this.m_Jy * this.m_Side >= 0) || (this.m_Fire == 0 && this.m_Wjx > 0 && !(bool)this.m_Wjz);
	}

	/// <summary>
	/// This test is also repeated over buffered input in CheckAnim.
	/// </summary>
	internal bool IsAccelerating()
	{
		return this.m_Fire == 3 && this.m_Jy == 0;
	}

	/// <summary>
	/// Chooses the strike animation from ball height, the ball's x side relative to Pos, the sign
	/// of m_Side times m_Talent[30], and the slice test. It also sets the racket reach on both
	/// sides. The two branches mirror each other: on the reach side, the reach is the |x| of the
	/// chosen animation's racket end; the other side gets a fixed value.
	/// </summary>
	internal EAnimation SetRallyAnim(ref SPointTF BallPos, ref SPointTF Pos)
	{
		CBall ball = CPlayer.m_pCourt.m_Ball;
		bool slicing = this.IsSlicing();
		EAnimation result;
		// A ball above the overhead height gives a smash, but only once the ball has been struck
		// more than once. Both reaches become 75.
		if (BallPos.z > this.m_OverHeadHeight && ball.m_NbStrike > 1)
		{
			result = EAnimation.e_Smash;
			this.m_RacketLeft = (CTooFloat)75;
			this.m_RacketRight = (CTooFloat)75;
		}
		else
		{
			bool forehand = false;
			// Ball on the +x side of the player: the right reach comes from the animation and the
			// left reach is fixed at 30.
			if (Pos.x < BallPos.x)
			{
				if ((int)this.m_Side * this.m_Talent[30] > 0)
				{
					if (slicing)
					{
						result = EAnimation.e_NpcAnim_NbJudge;
					}
					else
					{
						result = (EAnimation)(3 + this.m_Talent[31].GetInt());
					}
				}
				else
				{
					forehand = true;
					if (slicing)
					{
						result = EAnimation.e_Forehand_Slice;
					}
					else
					{
						result = (EAnimation)this.m_Talent[32].GetInt();
					}
				}
				this.m_RacketLeft = (CTooFloat)30;
				this.m_RacketRight = CMath.Abs(this.StrikeRacketEnd(result).x);
			}
			else
			{
				if ((int)this.m_Side * this.m_Talent[30] < 0)
				{
					if (slicing)
					{
						result = EAnimation.e_NpcAnim_NbJudge;
					}
					else
					{
						result = (EAnimation)(3 + this.m_Talent[31].GetInt());
					}
				}
				else
				{
					forehand = true;
					if (slicing)
					{
						result = EAnimation.e_Forehand_Slice;
					}
					else
					{
						result = (EAnimation)this.m_Talent[32].GetInt();
					}
				}
				this.m_RacketLeft = CMath.Abs(this.StrikeRacketEnd(result).x);
				this.m_RacketRight = (CTooFloat)30;
			}
			// The margin scales with m_ScaleFromBaseHeight; for example, a scale of 1 gives 40.
			CTooFloat margin = 40 * this.m_ScaleFromBaseHeight;
			// Before any rebound, value 9 (forehand) or 10 replaces the pick. This happens when a
			// rebound is predicted and the player is not past the rebound point by more than the
			// margin along m_Side, or when no rebound is predicted and |Pos.y| is under 640. The
			// fixed reach then becomes 50.
			if (ball.m_NbRebound == 0 && ((ball.m_ReboundStep[0] != -1 && Pos.y * this.m_Side - margin < ball.m_ReboundPos.y * this.m_Side) || (ball.m_ReboundStep[0] == -1 && CMath.Abs(Pos.y) < 640)) && result != EAnimation.e_Smash)
			{
				result = (EAnimation)((!forehand) ? 10 : 9);
				if (Pos.x < BallPos.x)
				{
					this.m_RacketLeft = (CTooFloat)50;
					this.m_RacketRight = CMath.Abs(this.StrikeRacketEnd(result).x);
				}
				else
				{
					this.m_RacketLeft = CMath.Abs(this.StrikeRacketEnd(result).x);
					this.m_RacketRight = (CTooFloat)50;
				}
			}
		}
		// Values 11 to 21 act as the accelerated form of the base value 11 lower. They are used
		// only when that clip is loaded, otherwise the base value is kept.
		if (this.IsAccelerating() && this.m_Anim[(int)(result + 11)].Loaded())
		{
			result += 11;
		}
		return result;
	}

	/// <summary>
	/// Recomputes the reach from the skill that Anim2sk gives for the animation. Skill 5 gives 75
	/// on both sides. Skills 0 and 1 get a fixed 30 on the side away from the swing, and all other
	/// skills get 50. The side is chosen from the sign times m_Side times m_Talent[30].
	/// </summary>
	internal void SetRacket(EAnimation Anim, SPointTF BallPos, ref SPointTF Pos)
	{
		int skill = (int)CPlayer.Anim2sk(Anim);
		if (skill == 5)
		{
			this.m_RacketLeft = (CTooFloat)75;
			this.m_RacketRight = (CTooFloat)75;
		}
		else if (skill == 0 || skill == 1)
		{
			int sign = (skill != 0) ? 1 : -1;
			if (sign * this.m_Side * this.m_Talent[30] > 0)
			{
				this.m_RacketLeft = (CTooFloat)30;
				this.m_RacketRight = CMath.Abs(this.StrikeRacketEnd(Anim).x);
			}
			else
			{
				this.m_RacketLeft = CMath.Abs(this.StrikeRacketEnd(Anim).x);
				this.m_RacketRight = (CTooFloat)30;
			}
		}
		else
		{
			int sign = (skill != 2) ? 1 : -1;
			if (sign * this.m_Side * this.m_Talent[30] > 0)
			{
				this.m_RacketLeft = (CTooFloat)50;
				this.m_RacketRight = CMath.Abs(this.StrikeRacketEnd(Anim).x);
			}
			else
			{
				this.m_RacketLeft = CMath.Abs(this.StrikeRacketEnd(Anim).x);
				this.m_RacketRight = (CTooFloat)50;
			}
		}
	}

	internal void CheckBodySide()
	{
		// Nothing is changed once the ball is more than 30 past the player along m_Side.
		if (this.y * this.m_Side + 30 < CPlayer.m_pCourt.m_Ball.y * this.m_Side || this.m_NbFrameToStrike == -125)
		{
			return;
		}
		SPointTF posCur;
		// Inertia position one frame before the strike frame, the same time base used by
		// SynchronizeNewStrikeAnim.
		this.GetInertiaPos(out posCur, false, (this.m_NbFrameToStrike - 1) * CGameTe.m_SecondByFrame);
		bool slicing = this.IsSlicing();
		EAnimation anim = this.m_SpriteState.m_Anim;
		int handSide = this.m_Side * this.m_Talent[30].GetInt();
		// The accelerated offset is removed so Anim2sk sees the base value; it is added back below
		// if acceleration still applies.
		if ((int)anim >= 11 && (int)anim < 22)
		{
			anim -= 11;
		}
		if ((CPlayer.Anim2sk(anim) == EBaseSkill.e_Bh && handSide < 0) || (CPlayer.Anim2sk(anim) == EBaseSkill.e_Backhand && handSide > 0))
		{
			// The strike point lies beyond the left reach, so the animation is swapped to the one
			// for the -x side and the left reach is taken from it.
			if (posCur.x - this.m_RacketLeft > this.m_Good.x)
			{
				if (handSide < 0)
				{
					if (slicing)
					{
						anim = EAnimation.e_NpcAnim_NbJudge;
					}
					else
					{
						anim = (EAnimation)(3 + this.m_Talent[31].GetInt());
					}
				}
				else if (slicing)
				{
					anim = EAnimation.e_Forehand_Slice;
				}
				else
				{
					anim = (EAnimation)this.m_Talent[32].GetInt();
				}
				this.m_RacketLeft = CMath.Abs(this.StrikeRacketEnd(anim).x);
				this.m_RacketRight = (CTooFloat)30;
			}
		}
		else if (((CPlayer.Anim2sk(anim) == EBaseSkill.e_Backhand && handSide < 0) || (CPlayer.Anim2sk(anim) == EBaseSkill.e_Bh && handSide > 0)) && posCur.x + this.m_RacketRight < this.m_Good.x)
		{
			if (handSide > 0)
			{
				if (slicing)
				{
					anim = EAnimation.e_NpcAnim_NbJudge;
				}
				else
				{
					anim = (EAnimation)(3 + this.m_Talent[31].GetInt());
				}
			}
			else if (slicing)
			{
				anim = EAnimation.e_Forehand_Slice;
			}
			else
			{
				anim = (EAnimation)this.m_Talent[32].GetInt();
			}
			this.m_RacketLeft = (CTooFloat)30;
			this.m_RacketRight = CMath.Abs(this.StrikeRacketEnd(anim).x);
		}
		// As in SetRallyAnim, +11 is added only if that clip is loaded.
		if (this.IsAccelerating() && this.m_Anim[(int)(anim + 11)].Loaded())
		{
			anim += 11;
		}
		// The reach was already set above, so synchronisation runs without SetRacket. If it is too
		// late to line up the strike time, the animation is simply started without an offset.
		if (anim != this.m_SpriteState.m_Anim)
		{
			this.m_LastPreparation = -1;
			if (!this.SynchronizeNewStrikeAnim(anim, false))
			{
				this.m_SpriteState.SetAnim3d(anim, true, default(CTooFloat), EAnimation.e_Forehand);
			}
		}
	}

	/// <summary>
	/// These three lookups take the value modulo 11, so an accelerated value shares its base
	/// geometry. For example, 14 and 3 both read index 3.
	/// </summary>
	internal SPointTF StrikeSweetSpot(EAnimation Anim)
	{
		return this.m_StrikeSweetSpot[(uint)Anim % 11u];
	}

	internal SPointTF StrikeRacketEnd(EAnimation Anim)
	{
		return this.m_StrikeRacketEnd[(uint)Anim % 11u];
	}

	internal SPointTF StrikeRacketStart(EAnimation Anim)
	{
		return this.m_StrikeRacketStart[(uint)Anim % 11u];
	}

	/// <summary>
	/// Runs only before the strike. It switches the current strike animation when the slice or
	/// acceleration input changes, and keeps the side already chosen.
	/// </summary>
	internal void CheckAnim()
	{
		EAnimation newAnim = EAnimation.es_None;
		if (this.m_Striking == EStrikePhase.e_Before)
		{
			bool slicing;
			bool accelerating;
			// With lag frames, inside the ignored window the input is read from a 32-entry ring.
			// For example, frame 100, 2 frames to strike and 4 ignored give (100+2-4)&31 = 2.
			if (CPlayer.m_pCourt.m_NbLagFrame != 0 && this.m_NbFrameToStrike < this.m_NbFrameIgnoredForStrike)
			{
				CPlayer.SInput input = this.m_InputByFrame[CPlayer.m_pCourt.m_Frame + this.m_NbFrameToStrike - this.m_NbFrameIgnoredForStrike & 31];
				slicing = ((input.Fire == 2 && input.Jy * this.m_Side >= 0) || (input.Fire == 0 && input.Wjx > 0 && !(bool)input.Wjz));
				accelerating = (input.Fire == 3 && input.Jy == 0);
			}
			else
			{
				slicing = this.IsSlicing();
				accelerating = this.IsAccelerating();
			}
			EAnimation baseAnim = this.m_SpriteState.m_Anim;
			bool wasAccelerated;
			if ((int)baseAnim >= 11 && (int)baseAnim < 22)
			{
				baseAnim -= 11;
				wasAccelerated = true;
			}
			else
			{
				wasAccelerated = false;
			}
			// Slice pressed: each normal variant maps to the slice variant for its side. A value
			// that is already a slice variant leaves newAnim empty.
			if (slicing)
			{
				if (baseAnim != EAnimation.e_Forehand_Slice && baseAnim != EAnimation.e_NpcAnim_NbJudge)
				{
					if (baseAnim == EAnimation.e_Bh || baseAnim == EAnimation.e_Forehand_2H)
					{
						newAnim = EAnimation.e_Forehand_Slice;
					}
					else if (baseAnim == EAnimation.e_Backhand || baseAnim == EAnimation.e_Backhand_2H)
					{
						newAnim = EAnimation.e_NpcAnim_NbJudge;
					}
				}
			}
			else if (baseAnim == EAnimation.e_Forehand_Slice)
			{
				newAnim = (EAnimation)this.m_Talent[32].GetInt();
			}
			else if (baseAnim == EAnimation.e_NpcAnim_NbJudge)
			{
				newAnim = (EAnimation)(3 + this.m_Talent[31].GetInt());
			}
			// Only the acceleration changed: the base value is resubmitted. Turning acceleration
			// on requires its clip to be loaded.
			if (newAnim == EAnimation.es_None && wasAccelerated ^ accelerating)
			{
				if (accelerating)
				{
					if (this.m_Anim[(int)(baseAnim + 11)].Loaded())
					{
						newAnim = baseAnim;
					}
				}
				else
				{
					newAnim = baseAnim;
				}
			}
			if (newAnim != EAnimation.es_None)
			{
				if (accelerating && this.m_Anim[(int)(newAnim + 11)].Loaded())
				{
					newAnim += 11;
				}
				this.SynchronizeNewStrikeAnim(newAnim, true);
			}
		}
	}

	/// <summary>
	/// Succeeds only while the clip's m_InfoSup[0] is at least the time left to the strike. The
	/// clip is then started at a negative offset so that point is reached one frame before the
	/// strike, plus 1 percent. Example: 0.5, 10 frames left, 1/60 s per frame gives an offset of
	/// 0.5 - 0.15 + 0.01 = 0.36.
	/// </summary>
	internal bool SynchronizeNewStrikeAnim(EAnimation NewAnim, bool SetRacketReach = true)
	{
		if (this.m_Anim[(int)NewAnim].m_InfoSup[0] >= this.m_NbFrameToStrike * CGameTe.m_SecondByFrame)
		{
			CTooFloat startOffset = this.m_Anim[(int)NewAnim].m_InfoSup[0] - (this.m_NbFrameToStrike - 1) * CGameTe.m_SecondByFrame + CTF.m_1percent;
			this.m_SpriteState.SetAnim3d(NewAnim, true, -startOffset, EAnimation.e_Forehand);
			// m_Good.x holds the target minus the last strike's sweet spot. The old offset is
			// added back before SetRacket uses the plain target, and the new offset is removed
			// after, so the order of these lines matters.
			this.m_Good.x += this.StrikeSweetSpot(this.m_LastStrike).x * this.m_Side;
			if (SetRacketReach)
			{
				SPointTF posCur;
				this.GetInertiaPos(out posCur, false, (this.m_NbFrameToStrike - 1) * CGameTe.m_SecondByFrame);
				this.SetRacket(NewAnim, this.m_Good, ref posCur);
			}
			this.m_Good.x -= this.StrikeSweetSpot(NewAnim).x * this.m_Side;
			this.m_LastStrike = NewAnim;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Clavicle and pelvis bones are reset before sampling. The pelvis is left alone when the
	/// replay will position it.
	/// </summary>
	internal void BeforeAnim(bool ReplayWillRepositionPelvisBone = false)
	{
		this.m_pBoneClavicleLeft.m_Transform.localPosition = this.m_ClavicleLeftBasePos;
		this.m_pBoneClavicleRight.m_Transform.localPosition = this.m_ClavicleRightBasePos;
		if (!ReplayWillRepositionPelvisBone)
		{
			this.m_pBonePelvis.m_Transform.localPosition = UnityEngine.Vector3.zero;
		}
	}

	/// <summary>
	/// Scaling always applies. Mirroring and IK run only outside replay playback or on skipped
	/// replay frames. The visible racket is copied last so it follows the final bone pose.
	/// </summary>
	internal void AfterAnim(bool DoIK = true)
	{
		this.ApplyScaling();
		if (!CGameTe.m_Replay.m_Playing || CGameTe.m_Replay.m_SkippedFrame)
		{
			this.MirrorAnimation();
			if (DoIK)
			{
				this.IK();
			}
		}
		this.UpdateVisibleRacket();
	}

	internal void UpdateVisibleRacket()
	{
		if (this.m_pBoneRacketVisible != null)
		{
			CSkinEntity.CBone racketBone = this.GetRacketBone();
			this.m_pBoneRacketVisible.m_Transform.position = racketBone.m_Transform.position;
			this.m_pBoneRacketVisible.m_Transform.rotation = racketBone.m_Transform.rotation;
		}
	}

	internal void ShowAiming()
	{
		this.m_AimingFront.m_Obj.SetActive(true);
		this.m_AimingBack.m_Obj.SetActive(true);
	}

	/// <summary>
	/// Aiming markers stay visible for human players unless Force is set.
	/// </summary>
	internal void ClearAiming(bool Force = false)
	{
		if (this.m_Info.Soul != ESoul.e_Human || Force)
		{
			this.m_AimingFront.m_Obj.SetActive(false);
			this.m_AimingBack.m_Obj.SetActive(false);
		}
	}

	/// <summary>
	/// Interpolation runs even in menus; only the shadow placement is skipped there.
	/// </summary>
	internal void Draw3d(bool Menu = false)
	{
		this.Interpolate(CGameTe.m_InterpolationCoeff, 0.5f);
		if (Menu)
		{
			return;
		}
		if (CGameTe.m_ShadowMode == EShadowMode.e_Normal)
		{
			// The simple shadow takes bone 1's x and z, sits 0.005 above the ground, and copies
			// the player's rotation.
			UnityEngine.Transform transform = this.m_BoneList[1].m_Transform;
			UnityEngine.Vector3 localPosition = transform.position;
			localPosition.y = 0.005f;
			this.m_pShadowSimple.m_Transform.localPosition = localPosition;
			this.m_pShadowSimple.m_Transform.localRotation = this.m_Transform.localRotation;
		}
	}

	/// <summary>
	/// Works only when results are rendered. Reset does not save a state; it blocks interpolation
	/// for the next frame instead.
	/// </summary>
	internal void SavePreviousAnimState(bool Reset = false)
	{
		if (CPlayer.m_pCourt.m_RenderResult)
		{
			if (Reset)
			{
				this.m_DontInterpolateNextFrame = true;
			}
			else
			{
				this.SavePrevious();
			}
		}
	}

	internal void SetPosAng(int Ang = -1, bool Force = false)
	{
		if (!CPlayer.m_pCourt.m_RenderResult && !Force)
		{
			return;
		}
		float height = this.z.GetFloatChecked();
		// The cheat raises the rendered height by 15 game units, which is 0.15 after the 0.01
		// scale.
		if ((CPlayer.m_pCourt.m_CheatMode & ECheat.e_Cheat_Bozo) != ECheat.e_None)
		{
			height += 15f;
		}
		this.m_Transform.localPosition = new UnityEngine.Vector3(this.x.GetFloatChecked(), height, this.y.GetFloatChecked()) * 0.01f;
		// Predicted distant humans are smoothed toward their previous predicted position. t falls
		// from 1 to 0.15, or to 0.2 while a fire value is set, as m_NbUnsurePrediction rises to
		// 10. For example, 5 with no fire gives 0.575.
		if (CPlayer.m_pCourt.m_FinalPred && CPlayer.m_pCourt.m_LerpPos && this.m_Info.Soul == ESoul.e_Human && this.m_Distant)
		{
			float t = UnityEngine.Mathf.Lerp(1f, (this.m_Fire != 0) ? 0.2f : 0.15f, UnityEngine.Mathf.Min(1f, this.m_NbUnsurePrediction / 10f));
			this.m_Transform.localPosition = UnityEngine.Vector3.Lerp(this.m_PrevPredPos, this.m_Transform.localPosition, t);
		}
		// Rotation coefficient reaches 1 after 0.15 of leg strike time.
		this.m_RotCoeff = UnityEngine.Mathf.Min(1f, this.m_LegStrikeSecond.GetFloatChecked() / 0.15f);
		// Angles use 4096 units per turn (45/512 degrees each). The default is 1024*(1+m_Side)
		// minus the rotation; for example, a side of 1 and a rotation of 0 gives 2048, which is
		// 180 degrees.
		float angle = (Ang == -1) ? (1024f * (1f + this.m_Side.m_Side) - this.m_Rotation.GetFloatChecked()) : ((float)Ang);
		this.m_Transform.localEulerAngles = new UnityEngine.Vector3(0f, angle * 45f / 512f, 0f);
	}

	/// <summary>
	/// While skipping, the pose is placed directly without interpolation.
	/// </summary>
	internal void SetAnimPose(int Ang = -1, bool CanInterpolate = false)
	{
		if (CGameTe.m_SkippingTo != ESkippingDemoPlay.e_SDP_None)
		{
			this.SetPosAng(Ang, true);
			return;
		}
		if (CanInterpolate)
		{
			if (CPlayer.m_pCourt.m_FinalPred && CPlayer.m_pCourt.m_SavePlayerPrevState)
			{
				this.SavePreviousAnimState(false);
			}
			CanInterpolate = this.Interpolate(CGameTe.m_InterpolationCoeff, 0.5f);
		}
		else
		{
			this.SetPosAng(Ang, true);
		}
	}

	/// <summary>
	/// Builds m_Fire, m_Jx and m_Jy from the interface. The first attached input reads button
	/// states and either decaying mouse deltas or mouse aiming. Other interfaces use impulses and
	/// strike inputs. Serve latching and axis formatting then apply to both.
	/// </summary>
	internal void UpdateInterface(CTooInterface In)
	{
		int mulJoyY = this.GetMulJoyY();
		this.m_pInterface = In;
		if (In == CGameSys.m_pAttachedInput[0])
		{
			// States 13 and 14 set bits 1 and 2, and state 15 times 3 is ORed in, so any press of
			// 15 yields 3.
			this.m_Fire = (In.GetState(13, false) | (In.GetState(14, false) << 1) | In.GetState(15, false) * 3);
			if (!CGameTe.m_pMouseAim.GetBool())
			{
				// Mouse deltas decay by half each call. Small y values are dropped, then each axis
				// is cut to zero within 3 or scaled by 1/5 and clamped to ±1. For example, 4 gives
				// 0.8.
				float sensitivity = CGameSys.m_MouseSens * 5f * (float)mulJoyY;
				this.m_MouseJx *= 0.5f;
				this.m_MouseJy *= 0.5f;
				this.m_MouseJx += (In.GetImpulse(3) - In.GetImpulse(2)) * sensitivity;
				this.m_MouseJy += (In.GetImpulse(0) - In.GetImpulse(1)) * sensitivity;
				if (UnityEngine.Mathf.Abs(this.m_MouseJy) < 2.5f)
				{
					this.m_MouseJy = 0f;
				}
				this.m_Jx = ((UnityEngine.Mathf.Abs(this.m_MouseJx) <= 3f) ? CTF.m_0 : CTooFloat.NewChecked(UnityEngine.Mathf.Clamp(this.m_MouseJx / 5f, -1f, 1f)));
				this.m_Jy = ((UnityEngine.Mathf.Abs(this.m_MouseJy) <= 3f) ? CTF.m_0 : CTooFloat.NewChecked(UnityEngine.Mathf.Clamp(this.m_MouseJy / 5f, -1f, 1f)));
			}
			else if (CNetworkSys.m_Status != CNetworkSys.EStatus.e_InProgress || !CGameTe.m_pPredCourt.m_Prediction)
			{
				this.MouseAiming(In, (CTooFloat)mulJoyY, CPlayer.m_pCourt.m_MouseAim);
			}
			else
			{
				// In network prediction, aiming is computed on the predicted court's player with
				// this fire value. The results are copied, and that player's own values are
				// restored afterward.
				CPlayer predPlayer = CGameTe.m_pPredCourt.m_Player[this.m_Num];
				int fire = predPlayer.m_Fire;
				CTooFloat jx = predPlayer.m_Jx;
				CTooFloat jy = predPlayer.m_Jy;
				predPlayer.m_Fire = this.m_Fire;
				predPlayer.MouseAiming(In, (CTooFloat)mulJoyY, CPlayer.m_pCourt.m_MouseAim);
				this.m_Jx = predPlayer.m_Jx;
				this.m_Jy = predPlayer.m_Jy;
				predPlayer.m_Jx = jx;
				predPlayer.m_Jy = jy;
				predPlayer.m_Fire = fire;
			}
		}
		else
		{
			this.m_Fire = 0;
			this.m_Jx = CTooFloat.NewChecked((In.GetImpulse(3) - In.GetImpulse(2)) * (float)mulJoyY);
			this.m_Jy = CTooFloat.NewChecked((In.GetImpulse(1) - In.GetImpulse(0)) * (float)mulJoyY);
			// A rally counts as over once a team scored and the service is finished, with the game
			// waiting to restart or an out fault in a match, or when the match has ended.
			bool rallyOver = CPlayer.m_pCourt.m_LastScoringTeam != -1 && ((CPlayer.m_pCourt.m_ServicePhase == EServicePhase.e_SP_Finished && (CPlayer.m_pCourt.m_GameState == EGameState.e_GS_WaitRestart || (CPlayer.m_pCourt.m_Match != (int)EMatch.e_M_None && CPlayer.m_pCourt.m_Ball.m_Fault == EFault.e_Out))) || CPlayer.m_pCourt.m_GameState == EGameState.e_GS_MatchEnd);
			if (rallyOver)
			{
				// Only the first pressed state among 9 to 12 counts. It sets fire 3 and a single
				// ±m_Side axis.
				for (int i = 0; i < 4; i++)
				{
					if (In.GetState(9 + i, false) > 0)
					{
						this.m_Fire = 3;
						this.m_Jy = (this.m_Jx = (CTooFloat)0);
						switch (i)
						{
						case 0:
							this.m_Jx = (CTooFloat)(1 * this.m_Side);
							break;
						case 1:
							this.m_Jy = (CTooFloat)(1 * this.m_Side);
							break;
						case 2:
							this.m_Jx = (CTooFloat)(-1 * this.m_Side);
							break;
						case 3:
							this.m_Jy = (CTooFloat)(-1 * this.m_Side);
							break;
						}
						break;
					}
				}
			}
			if (this.m_Fire == 0)
			{
				int side = (int)this.m_Side;
				// Only a serving player at j == 0 uses serve inputs 24 to 26. Non-serving players
				// stop after the first pass over inputs 13 to 21.
				for (int j = 0; j < CToo.Index(CPlayer.m_AllStrikeToServe) + 1; j++)
				{
					bool serving = CPlayer.m_pCourt.m_ServicePhase < EServicePhase.e_SP_PassTossed && this.m_Num == CPlayer.m_pCourt.m_Server && j == 0;
					int pressed = -1;
					int bestDistance = 999;
					int count = (!serving) ? 9 : 3;
					int firstInput = (!serving) ? 13 : 24;
					for (int k = 0; k < count; k++)
					{
						// A fully activated input wins at once. Among almost-activated ones, the
						// smallest activation distance wins.
						if (In.GetState(firstInput + k, true) > 0)
						{
							CInputData inputData = In.m_Input[firstInput + k];
							if (!inputData.m_AlmostActivated)
							{
								pressed = k;
								break;
							}
							if (pressed < 0 || inputData.m_ActivationDistance < bestDistance)
							{
								pressed = k;
								bestDistance = inputData.m_ActivationDistance;
							}
						}
					}
					if (pressed >= 0)
					{
						SInputStrike strike = CPlayer.m_DefaultInputStrike[pressed];
						if (!serving)
						{
							this.m_Jy = (CTooFloat)(-strike.Axe * side);
							this.m_Jy = (CTooFloat)(-strike.Axe * side);
							this.m_Fire = (int)strike.Button;
						}
						else
						{
							this.m_Jy = CTooFloat.NewChecked(In.GetImpulse(23) - In.GetImpulse(22)) * mulJoyY;
							// Serve fire is the input's index plus one, so 1 to 3.
							this.m_Fire = pressed + 1;
						}
						break;
					}
					if (!serving)
					{
						break;
					}
				}
				// If no strike was chosen, any of states 9 to 12 gives fire 1, except after a
				// rally.
				if (this.m_Fire == 0 && !rallyOver)
				{
					for (int l = 0; l < 4; l++)
					{
						if (In.GetState(9 + l, false) > 0)
						{
							this.m_Fire = 1;
						}
					}
				}
			}
		}
		float deadZone;
		// While firing, the aim dead zone is applied per axis here, so FormatAxis gets 0.
		// Otherwise the movement dead zone is passed to FormatAxis.
		if (this.m_Fire != 0)
		{
			if (CMath.Abs(this.m_Jx).GetFloatChecked() < In.m_AimDeadZone)
			{
				this.m_Jx = (CTooFloat)0;
			}
			if (CMath.Abs(this.m_Jy).GetFloatChecked() < In.m_AimDeadZone)
			{
				this.m_Jy = (CTooFloat)0;
			}
			deadZone = 0f;
			CPlayer.m_Dg_ExtraInfo = this.m_Jx.GetFloatChecked();
			CPlayer.m_Dg_ExtraInfo2 = this.m_Jy.GetFloatChecked();
		}
		else
		{
			deadZone = In.m_DeadZone;
			CPlayer.m_Dg_ExtraInfo = this.m_Jx.GetFloatChecked();
			CPlayer.m_Dg_ExtraInfo2 = this.m_Jy.GetFloatChecked();
		}
		// For the server before the toss, the last serve fire and axes are kept for 750 after the
		// first release. Time 0 means unset.
		if (CPlayer.m_pCourt.m_GameState == EGameState.e_GS_Game && CPlayer.m_pCourt.m_ServicePhase < EServicePhase.e_SP_PassTossed && this.m_Num == CPlayer.m_pCourt.m_Server)
		{
			if (this.m_Fire == 0)
			{
				if (this.m_FireOnServe != 0)
				{
					if (!(bool)this.m_1stButtonReleaseTimeOnServe)
					{
						this.m_1stButtonReleaseTimeOnServe = CGameTe.m_CurrentTime;
					}
					if (CGameTe.m_CurrentTime < this.m_1stButtonReleaseTimeOnServe + 750)
					{
						this.m_Fire = this.m_FireOnServe;
						this.m_Jx = this.m_JxOnServe;
						this.m_Jy = this.m_JyOnServe;
					}
					else
					{
						this.m_1stButtonReleaseTimeOnServe = (this.m_2ndButtonReleaseTimeOnServe = (CTooFloat)0);
						this.m_FireOnServe = 0;
					}
				}
			}
			else if (this.m_Fire != this.m_FireOnServe)
			{
				// A different button pressed during a latched fire of 3 keeps 3 for another 250.
				// After that, the new button takes over.
				if (this.m_FireOnServe == 3)
				{
					if (!(bool)this.m_2ndButtonReleaseTimeOnServe)
					{
						this.m_2ndButtonReleaseTimeOnServe = CGameTe.m_CurrentTime;
					}
					if (CGameTe.m_CurrentTime < this.m_2ndButtonReleaseTimeOnServe + 250)
					{
						this.m_Fire = this.m_FireOnServe;
						this.m_Jx = this.m_JxOnServe;
						this.m_Jy = this.m_JyOnServe;
					}
					else
					{
						this.m_1stButtonReleaseTimeOnServe = (this.m_2ndButtonReleaseTimeOnServe = (CTooFloat)0);
						this.m_FireOnServe = this.m_Fire;
					}
				}
				else
				{
					this.m_FireOnServe = this.m_Fire;
					this.m_JxOnServe = this.m_Jx;
					this.m_JyOnServe = this.m_Jy;
				}
			}
		}
		// Runs last, so it encodes the final axes into the direction and amplitude bits and
		// updates the amplitude tracking.
		CNetwork.SInterface.FormatAxis(ref this.m_Jx, ref this.m_Jy, deadZone, out this.m_InputDirectionBit, out this.m_InputAmplitudeBit, ref this.m_InputPreviousAmplitude, ref this.m_InputLastAmplitudeRaiseTime);
	}
}
