/*
 * Turns a player's input into the joystick fields m_Jx/m_Jy, and holds the coaching and AI-tuning
 * logic that drives the player. Mouse input is handled by MouseAiming: in run mode it moves a
 * target on the court and hands it to AimRun, and in strike mode it sets a lateral and vertical
 * strike direction. AimRun and the AI helpers predict where momentum will carry the player through
 * GetInertiaPos, then steer from that predicted stop point. SaveInput and RestoreInput replay
 * earlier frames' input from a 32-slot ring. Coaching reads the coaching values, applies each
 * change through SetBaseRallyDistance, ApplyEnergySpending and return positioning, and recomputes
 * the coaching malus.
 */
using System;
using UnityEngine;

internal partial class CPlayer : CSkinEntity
{
	/// <summary>
	/// Picks a mode each frame. It is None while a menu is open, Run when not firing and both input
	/// states are zero, and Strike otherwise. Ma keeps the target and the smoothing state from one
	/// frame to the next.
	/// </summary>
	internal void MouseAiming(CTooInterface In, CTooFloat Mul, SMouseAim Ma)
	{
		EMouseAim rAiming = ((CGameSys.m_Menu != 0) ? EMouseAim.e_MA_None : ((m_Fire == 0 && In.GetState(CPlayer.es_BehindStrikeDist, false) == 0 && In.GetState(16, false) == 0) ? EMouseAim.e_MA_Run : EMouseAim.e_MA_Strike));
		CTooFloat Zero;
		// A mode change resets the target. Run starts at the player's own position. Strike starts
		// at x = 0 and y = (-1829 * m_Side) >> 1, which is -915 for side 1 and 914 for side -1
		// because the arithmetic shift rounds down.
		if (rAiming != Ma.Aiming)
		{
			if (rAiming == EMouseAim.e_MA_None)
			{
				Ma.Obj.SetActive(false);
			}
			else
			{
				if (Ma.Aiming == EMouseAim.e_MA_None)
				{
					Ma.Obj.SetActive(true);
				}
				if (rAiming == EMouseAim.e_MA_Run)
				{
					Ma.Target = m_Pos;
				}
				else
				{
					ref SPointTF Target = ref Ma.Target;
					Ma.Target.z = Zero = (CTooFloat)0;
					Target.x = Zero;
					Ma.Target.y = (CTooFloat)((-1829 * m_Side) >> 1);
					Ma.StrikeY = 0f;
				}
			}
			Ma.Aiming = rAiming;
		}
		// While this player is serving, y is forced to -640 * m_Side every frame and Serving
		// stores the service side signed by m_Side.
		if (rAiming == EMouseAim.e_MA_Strike && m_pCourt.m_GameState == EGameState.e_GS_Service && m_Num == m_pCourt.m_Server)
		{
			Ma.Serving = m_pCourt.m_Ball.m_ServiceSide * m_Side;
			Ma.Target.y = (CTooFloat)(-640 * m_Side);
		}
		else
		{
			Ma.Serving = 0;
		}
		float MouseSens = CGameSys.m_MouseSens * 5f;
		// In both modes, the horizontal impulses (3 minus 2) are scaled by five times the
		// sensitivity and by Mul, and x stays within ±900.
		Ma.Target.x = CMath.Clamp(Ma.Target.x + CTooFloat.NewChecked((In.GetImpulse(3) - In.GetImpulse(2)) * MouseSens) * Mul, (CTooFloat)(-900), (CTooFloat)900);
		CTooFloat MouseMoveY = -CTooFloat.NewChecked((In.GetImpulse(0) - In.GetImpulse(1)) * MouseSens);
		if (rAiming == EMouseAim.e_MA_Run)
		{
			CCamTe cam3D = CGameTe.m_Cam3D;
			float ScreenX;
			float ScreenY;
			// Projects the target before y moves, so the old screen x can be compared after the
			// move.
			m_pCourt.Projection(cam3D, Ma.Target.x.GetFloatChecked(), Ma.Target.y.GetFloatChecked(), Ma.Target.z.GetFloatChecked(), out ScreenX, out ScreenY);
			// Vertical movement counts double here. Multiplying by m_Side lets one range check
			// hold the target between es_RacketSize and 1800 on the player's own half for either
			// side.
			Ma.Target.y += MouseMoveY * 2 * Mul;
			if (Ma.Target.y * m_Side < CPlayer.es_RacketSize)
			{
				Ma.Target.y = (CTooFloat)(CPlayer.es_RacketSize * m_Side);
			}
			if (Ma.Target.y * m_Side > 1800)
			{
				Ma.Target.y = (CTooFloat)(1800 * m_Side);
			}
			// With a camera mode below 5, the target is re-projected after a vertical move and x
			// is shifted by the screen-x drift, scaled by depth over focal * zoom * 2.4 * aspect.
			// This keeps the target at the same screen x as it moves in depth.
			if (CGameTe.m_pCameraMode.GetValue() < 5.0 && CMath.Abs(MouseMoveY) != 0)
			{
				float NewScreenX;
				float Depth = m_pCourt.Projection(cam3D, Ma.Target.x.GetFloatChecked(), Ma.Target.y.GetFloatChecked(), Ma.Target.z.GetFloatChecked(), out NewScreenX, out ScreenY);
				Ma.Target.x = CMath.Clamp(Ma.Target.x + CTooFloat.NewChecked((ScreenX - NewScreenX) * Depth / (cam3D.m_Focal * cam3D.m_Zoom * 2.4f * cam3D.m_AspectRatio)), (CTooFloat)(-900), (CTooFloat)900);
			}
			// AimRun returns false only after writing m_Jx/m_Jy itself, so returning keeps them. A
			// true result means no steering is needed, so the joystick is zeroed.
			if (!AimRun(Ma.Target, true))
			{
				return;
			}
			m_Jx = Zero = (CTooFloat)0;
			m_Jy = Zero;
		}
		else
		{
			// Strike mode pushes m_Jx toward the sign of Target.x until m_Vjx reaches it. Smooth
			// adds hysteresis: after m_Vjx first reaches the target, Smooth is set to -5 and the
			// push goes on while it counts up to 0. Once m_Vjx passes the target, Smooth jumps to
			// 5 and must count back down before the push resumes.
			m_Jx = (CTooFloat)0;
			if (Ma.Target.x > 0)
			{
				if (m_Vjx <= Ma.Target.x || Ma.Smooth < 0)
				{
					if (Ma.Smooth <= 0)
					{
						m_Jx = (CTooFloat)1;
						if (m_Vjx >= Ma.Target.x)
						{
							if (Ma.Smooth != 0)
							{
								Ma.Smooth++;
							}
						}
						else
						{
							Ma.Smooth = -5;
						}
					}
					else
					{
						Ma.Smooth--;
					}
				}
				else
				{
					Ma.Smooth = 5;
				}
			}
			else if (Ma.Target.x < 0)
			{
				if (m_Vjx >= Ma.Target.x || Ma.Smooth > 0)
				{
					if (Ma.Smooth >= 0)
					{
						m_Jx = (CTooFloat)(-1);
						if (m_Vjx <= Ma.Target.x)
						{
							if (Ma.Smooth != 0)
							{
								Ma.Smooth--;
							}
						}
						else
						{
							Ma.Smooth = 5;
						}
					}
					else
					{
						Ma.Smooth++;
					}
				}
				else
				{
					Ma.Smooth = -5;
				}
			}
			// StrikeY gathers half the scaled vertical movement within ±150. Past +75 it gives
			// m_Jy = -1, past -75 it gives +1, and in between 0.
			MouseMoveY *= Mul;
			Ma.StrikeY = UnityEngine.Mathf.Clamp(Ma.StrikeY + MouseMoveY.GetFloatChecked() * 0.5f, -150f, 150f);
			m_Jy = (CTooFloat)((Ma.StrikeY > 75f) ? (-1) : ((Ma.StrikeY < -75f) ? 1 : 0));
		}
	}

	/// <summary>
	/// Returns the sign for vertical joystick input. In split screen with a networked opponent-side
	/// view, it flips when the camera z is positive and flips again for odd-numbered players in
	/// coop doubles. In other split-screen cases it flips for the positive side. Without split
	/// screen it flips on camera z alone.
	/// </summary>
	internal int GetMulJoyY()
	{
		int result = 1;
		if (m_pCourt.m_SplitScreen == CCourt.ESplitScreen.e_Yes || m_pCourt.m_SplitScreen == CCourt.ESplitScreen.e_OppSide)
		{
			if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress && m_pCourt.m_SplitScreen == CCourt.ESplitScreen.e_OppSide)
			{
				if (CGameTe.m_Cam3D.m_Pos.z > 0f)
				{
					result = -1;
				}
				if (m_pCourt.CoopDouble() && (m_Num & 1) != 0)
				{
					result *= -1;
				}
			}
			else if (m_Side > 0)
			{
				result = -1;
			}
		}
		else if (CGameTe.m_Cam3D.m_Pos.z > 0f)
		{
			result = -1;
		}
		return result;
	}

	internal void SaveInput(bool ForCurrentProcess = false)
	{
		// The ring has 32 slots, so frame & 31 wraps. ForCurrentProcess shifts the slot by
		// CToo.Index.
		SInput FrameInput = m_InputByFrame[m_pCourt.m_Frame + CToo.Index(ForCurrentProcess) & 31];
		FrameInput.Fire = (sbyte)m_Fire;
		FrameInput.Jx = m_Jx;
		FrameInput.Jy = m_Jy;
		FrameInput.Vjx = m_Vjx;
		FrameInput.Wjx = m_Wjx;
		FrameInput.Wjz = m_Wjz;
	}

	internal void RestoreInput(bool ForCurrentProcess = false)
	{
		// Does nothing when no frames are ignored for the strike. For the current process it also
		// does nothing without lag frames or for a non-human player.
		if (m_NbFrameIgnoredForStrike == 0 || (ForCurrentProcess && (m_pCourt.m_NbLagFrame == 0 || m_Info.Soul != ESoul.e_Human)))
		{
			return;
		}
		// The delayed read goes back m_NbFrameIgnoredForStrike frames; for example frame 40 minus
		// 3 reads slot 37 & 31 = 5. The current-process read takes frame + 1.
		int FrameNum = m_pCourt.m_Frame;
		if (!ForCurrentProcess)
		{
			FrameNum -= m_NbFrameIgnoredForStrike;
		}
		else
		{
			FrameNum++;
		}
		SInput FrameInput = m_InputByFrame[FrameNum & 31];
		m_Fire = FrameInput.Fire;
		m_Jx = FrameInput.Jx;
		m_Jy = FrameInput.Jy;
		m_Vjx = FrameInput.Vjx;
		m_Wjx = FrameInput.Wjx;
		m_Wjz = FrameInput.Wjz;
	}

	/// <summary>
	/// True for a local, non-distant human on input 0, or for an AI player in a tour match whose
	/// tour entry is human. The three achievement methods below gate on this.
	/// </summary>
	internal bool IsMainHuman()
	{
		if ((m_Info.Soul == ESoul.e_Human && m_pInterface == CGameSys.m_pInput[0] && !m_Distant) || (CGame.m_Tour.m_InMatch == CWorldTour.EInMatch.e_IM_Yes && m_Info.Soul == ESoul.e_AI && m_InfoBnk.TourNum != -1 && CGame.m_Tour.GetPlayerTour(m_InfoBnk.TourNum).Human))
		{
			return true;
		}
		return false;
	}

	internal void IncreaseStat(EAchievementStat Stat)
	{
		if (IsMainHuman())
		{
			CAchievements.IncreaseStat(Stat);
		}
	}

	internal void IncreaseStat(EAchievementStat Stat, float Delta)
	{
		if (IsMainHuman())
		{
			CAchievements.IncreaseStatFloat(Stat, Delta);
		}
	}

	internal void Achieved(EAchievement Achievement)
	{
		if (IsMainHuman())
		{
			CAchievements.UnlockAchievement(Achievement);
		}
	}

	internal void SetRotationAxis(CMatTF Mat, ref SPointTF Axis, CTooFloat Ang)
	{
		// Rotates by -Ang using the precise sine and cosine.
		Mat.RotationAxis(Axis, CMath.GetPreciseSin(-Ang), CMath.GetPreciseCos(-Ang));
	}

	/// <summary>
	/// Runs only while the strike frame count is unknown. During a strike the gesture is queued as
	/// a pending blended animation instead of interrupting. The good position is then set to where
	/// momentum stops using the cool deceleration.
	/// </summary>
	internal void AiSetGesture(EAnimation Gesture)
	{
		if (m_NbFrameToStrike != CPlayer.es_FTS_Unknown)
		{
			return;
		}
		if (m_Striking != 0)
		{
			m_SpriteState.m_PendingAnim = Gesture;
			m_SpriteState.m_PendingAnimBlend = true;
		}
		else
		{
			m_SpriteState.SetAnim3d(Gesture);
		}
		m_KnowGoodPos |= EKnowGoodPos.e_KGP_Yes;
		GetInertiaPos(out m_Good, true);
	}

	internal void ClearKnowGoodPos()
	{
		m_KnowGoodPos = EKnowGoodPos.e_KGP_None;
		m_GoodBallStep = -1;
		m_FutureAnim = EAnimation.es_None;
	}

	/// <summary>
	/// Marks the good position known and clears the strike countdown and the recheck timer. Set
	/// also copies the current x, y into m_Good.
	/// </summary>
	internal void AtGoodPos(bool Set = false)
	{
		m_KnowGoodPos |= EKnowGoodPos.e_KGP_Yes;
		m_NbFrameToStrike = CPlayer.es_FTS_Unknown;
		m_RecheckSecond = (CTooFloat)0;
		if (Set)
		{
			m_Good.x = x;
			m_Good.y = y;
		}
	}

	/// <summary>
	/// Starts from the style table. Unless the opposing team is a double team, the opponent's skill
	/// 18 adds to the base. Below 225 it lerps toward 300 by max(0, skill - 35) / 55 * 60%; for
	/// example, skill 90 moves a base of 200 to 260. From 225 up it adds es_BodyRotationSpeed *
	/// skill / 90.
	/// </summary>
	internal void SetBaseRallyDistance()
	{
		m_BaseRallyDist = (CTooFloat)m_StyleToBaseRallyDist[(int)m_InfoBnk.Style];
		// & binds tighter than ^, so this is (m_Num & 1) ^ 1. Players 0 and 2 get player 1, and
		// players 1 and 3 get player 0.
		CPlayer pOpponent = m_pCourt.m_Player[m_Num & 1 ^ 1];
		if (!m_pCourt.m_DoubleTeam[m_Num & 1 ^ 1])
		{
			CTooFloat OppTopSpin = pOpponent.m_Skill[18];
			if (m_BaseRallyDist < 225)
			{
				m_BaseRallyDist = CMath.Lerp(m_BaseRallyDist, (CTooFloat)300, CMath.Max(CTF.m_0, OppTopSpin - 35) / 55 * CTF.Pc(60));
			}
			else
			{
				m_BaseRallyDist += CPlayer.es_BodyRotationSpeed * OppTopSpin / 90;
			}
		}
		if (pOpponent.Feminize() && pOpponent.m_Info.Female)
		{
			m_BaseRallyDist *= CTF.Pc(66);
		}
		// Surface speed -1 keeps the distance and +1 scales it to 40%. The baseline coaching value
		// then feeds DoubleLerp between -150 and CTF.Fi(611).
		m_BaseRallyDist *= CMath.Lerp(CTF.m_1, CTF.Pc(40), (m_pCourt.m_SurfaceSpeed + 1) / 2);
		m_BaseRallyDist = CMath.DoubleLerp(m_BaseRallyDist, (CTooFloat)(-150), CTF.Fi(611), GetCoaching(ECoachingValue.e_Baseline) * CTF.m_1percent);
	}

	internal bool OnReturnerTeam()
	{
		// Teams are told apart by the low bit of the player number.
		return (m_pCourt.m_ServerTeam & 1) != (m_Num & 1);
	}

	internal void ApplyEnergySpending()
	{
		// The energy-saving figure is only written to the in-game section; the skill changes below
		// do not use it.
		float EnergySaving = UnityEngine.Mathf.Sqrt(GetMaxEnergyLevel().GetFloatChecked()) * UnityEngine.Mathf.Lerp(CWorldTour.m_EnergySave[0, 1], 1f, 2f * (GetCoaching(ECoachingValue.e_EnergySpending) - CPlayer.es_BodyRotationSpeed) * 0.01f);
		m_pInGameSection.SetValue("EnergySaving", (double)EnergySaving, CToo.m_Ini);
		if (GetCoaching(ECoachingValue.e_EnergySpending) == 100)
		{
			return;
		}
		// LoweringScale is 2 * (1 - coaching%): 0 at 100% (handled by the early return), 1 at 50%
		// and 2 at 0%. Each listed skill is rebuilt from its start-of-point value, so repeated
		// calls do not compound.
		CTooFloat LoweringScale = 2 * (1 - GetCoaching(ECoachingValue.e_EnergySpending) * CTF.m_1percent);
		for (int i = 0; i < m_EnergySpendingSkill.Length; i++)
		{
			int SkillIndex = (int)m_EnergySpendingSkill[i];
			CTooFloat StartSkill = m_StartOfPointSkill[SkillIndex];
			CTooFloat CappedSkill = CMath.Min((CTooFloat)CPlayer.es_BodyRotationSpeed, StartSkill);
			m_Skill[SkillIndex] = StartSkill - CappedSkill * LoweringScale * m_EnergySpendingRate[i];
		}
	}

	/// <summary>
	/// Compares the 2 x 18 coaching values against pValue. With no array and NoChange false, it
	/// first reloads the values from the UI entries. With no array and NoChange true, it skips the
	/// comparison but still rebuilds the malus. It returns whether any value changed this call.
	/// </summary>
	internal bool Coaching(int[][] pValue = null, bool NoChange = false)
	{
		m_CoachingValueChanged = 0L;
		if (pValue == null && !NoChange)
		{
			pValue = m_MyCoachingValue;
			for (int i = 0; i < 2; i++)
			{
				for (int j = 0; j < 18; j++)
				{
					m_MyCoachingValue[i][j] = m_pCoachingEntry[i][j].GetInt();
				}
			}
		}
		bool result = false;
		CTooFloat PrevMalus = m_CoachingMalus;
		m_CoachingMalus = m_CoachingMalusStart;
		for (int k = 0; k < 2; k++)
		{
			for (int l = 0; l < 18; l++)
			{
				if (pValue != null && pValue[k][l] != m_CoachingValue[k][l])
				{
					bool ValueChanged = true;
					m_CoachingValue[k][l] = pValue[k][l];
					switch ((ECoachingValue)l)
					{
					case ECoachingValue.e_Baseline:
						SetBaseRallyDistance();
						break;
					case ECoachingValue.e_ReturnDistance:
						if (m_pCourt.m_Match != 0 && m_pCourt.m_ServicePhase < EServicePhase.e_SP_Rebounded && m_Num == m_pCourt.m_Returner)
						{
							CPlayer pServer = m_pCourt.m_Player[m_pCourt.m_Server];
							SetReturnY(pServer);
							SetReturnX(pServer, true);
						}
						break;
					case ECoachingValue.e_EnergySpending:
						ApplyEnergySpending();
						break;
					case ECoachingValue.e_XpBoost:
						// A nonzero XP boost is consumed at once. It asserts that no boost is
						// running, resets the UI entry, and deducts the cost from skill 35,
						// floored at 0. A zero value does not count as a change.
						if (m_CoachingValue[k][l] != 0)
						{
							CAssert.Check(m_XpBoost == 0, string.Empty);
							m_XpBoost = (CTooFloat)m_CoachingValue[k][l] / m_MaxXpBoost;
							m_pCoachingEntry[k][l].SetValue(0.0);
							m_Skill[35] = CMath.Max(CTF.m_0, m_Skill[35] - m_pInGameSection.GetInt("XpBoostCost"));
							m_XpBoostNbPoint = m_pInGameSection.GetInt("XpBoostNbPoint");
							m_pInGameSection.SetValue("XpBoostChoice", (double)m_CoachingValue[k][l], CToo.m_Ini);
							if (CGameSys.m_DemoMode == EDemoMode.e_DM_PlayForegroundAutoPoint)
							{
								m_CoachingValue[k][l] = 0;
							}
							result = true;
						}
						else
						{
							ValueChanged = false;
						}
						break;
					}
					if (ValueChanged)
					{
						// The shift binds looser than +, so the bit is l + k * 32; for example, k
						// = 1 and l = 3 sets bit 35.
						m_CoachingValueChanged |= 1L << l + k * 32;
						// Switching to a different coaching value adds a temporary malus. Repeated
						// changes to the same value do not add one until the delay below elapses.
						if (m_CoachingGiveMalusForChange && l != (int)m_CoachingLastChangedValue)
						{
							m_CoachingTemporaryMalus += CPlayer.es_CV_TemporaryMalusPerChange;
						}
						m_CoachingLastChangedValue = (ECoachingValue)l;
						m_CoachingLastChangeTime = CGameTe.m_CurrentTime;
						m_CoachingGiveMalusForChange = true;
					}
				}
				// Indices 0 and 17 add no standing malus.
				if (l != 0 && l != 17)
				{
					m_CoachingMalus += CMath.Abs((CTooFloat)m_CoachingValue[k][l]) * CTF.m_1percent * CPlayer.m_CoachingMalusScale;
				}
			}
		}
		// When more than 1500 time units have passed since the last change, one more temporary
		// malus is added and the pending flag is cleared.
		if (m_CoachingGiveMalusForChange && CGameTe.m_CurrentTime > m_CoachingLastChangeTime + 1500)
		{
			m_CoachingTemporaryMalus += CPlayer.es_CV_TemporaryMalusPerChange;
			m_CoachingGiveMalusForChange = false;
		}
		m_CoachingMalus += m_CoachingTemporaryMalus;
		if (m_CoachingMalus != PrevMalus)
		{
			// The shown malus is capped at es_CV_MaxMalus, while the internal value is not capped.
			m_pCoachingMalus.SetValue((double)UnityEngine.Mathf.Min(m_CoachingMalus.GetFloatChecked(), CPlayer.es_CV_MaxMalus));
			result = true;
		}
		if (result)
		{
			ApplyFormOfDayAndSurface(true);
		}
		return m_CoachingValueChanged != 0;
	}

	internal CTooFloat GetAccelerationWill()
	{
		// On a return of serve, the return-aggressivity coaching uses the bounds -150/500.
		// Otherwise the attack coaching uses -200/350.
		if (m_pCourt.m_Ball.OnReturnOfServe())
		{
			CTooFloat ReturnAgressivity = GetCoaching(ECoachingValue.e_ReturnAgressivity) * CTF.m_1percent;
			return CMath.DoubleLerp((CTooFloat)m_StyleToAccelerationWill[(int)m_InfoBnk.Style], (CTooFloat)(-150), (CTooFloat)500, ReturnAgressivity);
		}
		return CMath.DoubleLerp((CTooFloat)m_StyleToAccelerationWill[(int)m_InfoBnk.Style], (CTooFloat)(-200), (CTooFloat)350, GetCoaching(ECoachingValue.e_Attack) * CTF.m_1percent);
	}

	internal CTooFloat GetOpponentWingRatio(CPlayer Opp)
	{
		CTooFloat AimFhBh = GetCoaching(ECoachingValue.e_AimFhBh) * CTF.m_1percent;
		// The coaching fraction is squared but keeps its sign (x * |x|), so 50% gives 0.25 and
		// -50% gives -0.25.
		return CMath.DoubleLerp(Opp.m_WingSideRatio, Opp.m_Talent[(int)ETalent.e_Hand] * 5, -Opp.m_Talent[(int)ETalent.e_Hand] * 5, AimFhBh * CMath.Abs(AimFhBh));
	}

	internal bool CanAimWeakWing()
	{
		if (m_StrikeControl != EStrikeControl.e_Normal && m_StrikeControl != EStrikeControl.e_TopSpin && m_StrikeControl != EStrikeControl.e_Slice)
		{
			return m_StrikeControl == EStrikeControl.e_ShortStrike;
		}
		return true;
	}

	internal CTooFloat GetAiLerp(CTooFloat From, CTooFloat To)
	{
		return CMath.Lerp(From, To, m_LevelFraction);
	}

	internal CTooFloat GetAiLevel(CTooFloat[] pLevel)
	{
		// pLevel needs at least Level + 2 entries. The result is interpolated by m_LevelFraction.
		return GetAiLerp(pLevel[m_Info.Level], pLevel[m_Info.Level + 1]);
	}

	internal CTooFloat GetInertiaPos(out SPointTF Last, bool Cool = false)
	{
		return GetInertiaPos(out Last, Cool, (CTooFloat)CPlayer.es_FTS_Unknown);
	}

	/// <summary>
	/// Simulates momentum losing HiDecel each frame until it reaches StopSpeed. After n frames the
	/// distance is n * v - HiDecel * n(n + 1) / 2, times frame time and 100. Cool uses a fixed
	/// deceleration of 7 and a stop speed of 1. A MaxSecond at or below es_FTS_Unknown means no
	/// frame cap.
	/// </summary>
	internal CTooFloat GetInertiaPos(out SPointTF Last, bool Cool, CTooFloat MaxSecond)
	{
		CTooFloat HiDecel;
		CTooFloat StopSpeed;
		if (!Cool)
		{
			CTooFloat AccCoeff;
			CTooFloat Acceleration;
			GetAcceleration(out AccCoeff, out Acceleration);
			CTooFloat HiAcc;
			GetHiAcceleration(Acceleration, out HiAcc, out HiDecel);
			StopSpeed = 1 + AccCoeff * CTF.Pc(50);
		}
		else
		{
			HiDecel = (CTooFloat)7;
			StopSpeed = (CTooFloat)1;
		}
		Last = m_Pos;
		HiDecel *= CGameTe.m_SecondByFrame;
		int MaxFrame = (MaxSecond / CGameTe.m_SecondByFrame).GetInt();
		SPointTF Dir = m_Inertia;
		CTooFloat InertiaSpeed = Dir.Normalize();
		int NbFrameToStop = CMath.Ceil(CMath.Max(CTF.m_0, InertiaSpeed - StopSpeed) / HiDecel);
		CTooFloat StopTime = NbFrameToStop * CGameTe.m_SecondByFrame;
		int NbFrame = ((MaxSecond > CPlayer.es_FTS_Unknown) ? UnityEngine.Mathf.Min(NbFrameToStop, MaxFrame) : NbFrameToStop);
		int FrameSum = NbFrame * (NbFrame + 1) >> 1;
		Last = Last + Dir * CMath.Max(CTF.m_0, NbFrame * InertiaSpeed - HiDecel * FrameSum) * CGameTe.m_SecondByFrame * (CTooFloat)100;
		// Above the stop speed, one extra frame is added to the stop time. A non-cool prediction
		// that runs to a full stop is pulled back by one frame at StopSpeed.
		if (InertiaSpeed > StopSpeed)
		{
			StopTime += CGameTe.m_SecondByFrame;
			if (!Cool && NbFrame >= NbFrameToStop)
			{
				Last = Last - Dir * StopSpeed * CGameTe.m_SecondByFrame * (CTooFloat)100;
			}
		}
		return StopTime;
	}

	// Where the player will be in Time seconds, carried by his inertia
	internal void GetFuturePos(out SPointTF Pos, CTooFloat Time, bool Cool)
	{
		GetInertiaPos(out Pos, Cool, CMath.Max(CTF.m_0, Time));
	}

	/// <summary>
	/// The delay is the reflex time for the player's level times DelayScale, minus DelayCut, plus a
	/// skill-22 and half-frame term. In a rally the cut applies only near the net, where |m_Good.y|
	/// &lt; 500.
	/// </summary>
	internal void SetAiThinkDelay(EAiThinkDelay AiThinkDelay)
	{
		CTooFloat DelayCut = (CTooFloat)0;
		CTooFloat DelayScale = (CTooFloat)1;
		switch (AiThinkDelay)
		{
		case EAiThinkDelay.e_AITD_Rally:
		default:
			if (CMath.Abs(m_Good.y) < 500)
			{
				DelayCut = m_StyleToVolleyReflex[(int)m_InfoBnk.Style] * (m_Info.Level + m_LevelFraction) * CGameTe.m_SecondByFrame;
			}
			break;
		case EAiThinkDelay.e_AITD_Net:
			DelayScale = CTF.Pc(50);
			break;
		case EAiThinkDelay.e_AITD_Volley:
			DelayScale = CTF.Pc(75);
			DelayCut = CTF.Pm(-25);
			break;
		case EAiThinkDelay.e_AITD_DoublePartnerOnStrike:
			DelayScale = CTF.Pc(125);
			break;
		case EAiThinkDelay.e_AITD_Returner:
		{
			DelayScale = CTF.Pc(50);
			CTooFloat ReturnSkill = GetGenderedSkillRate(ESkill.e_Return, false);
			// Return skill 50% gives exponent 0, so the random term is 0. Skill 100% gives 0.25,
			// and skill 0 gives 4 / 1.5 ≈ 2.67. A larger exponent pulls Pow toward 0 and the cut
			// toward Pm(-60), which lengthens the delay.
			CTooFloat Exponent = (ReturnSkill - CTF.Pc(50)) * 2;
			Exponent = ((!(Exponent < 0)) ? (1 - Exponent * CTF.Pc(75)) : (4 / (4 + Exponent * CTF.Pc(250))));
			DelayCut += CMath.Lerp(CTF.Pm(-60), CTF.m_0, CMath.Pow(CGameTe.RandomF(), Exponent)) - CTF.Pm(150) + ReturnSkill * CTF.Pm(30);
			DelayCut += CPlayer.m_AiFasterReturner;
			break;
		}
		case EAiThinkDelay.e_AITD_Server:
			DelayScale = CTF.Pc(50);
			break;
		}
		m_NbSecondBeforeThink = GetAiLevel(m_LevelToReflexes) * DelayScale;
		m_NbSecondBeforeThink -= DelayCut;
		m_NbSecondBeforeThink += ((1 - m_Skill[22] * CTF.m_1percent) * CTF.Pc(5) + CGameTe.m_SecondByFrame * CTF.Pc(50)) * DelayScale;
		m_RecheckSecond = CTF.m_0;
	}

	/// <summary>
	/// Steers from the predicted momentum stop point, capped at one frame before the strike, toward
	/// Good. It returns true when no steering is needed. It returns false after writing the
	/// normalized m_Jx/m_Jy.
	/// </summary>
	internal bool AimRun(SPointTF Good, bool MouseAiming = false)
	{
		SPointTF InertiaPos;
		GetInertiaPos(out InertiaPos, !MouseAiming, (m_NbFrameToStrike != CPlayer.es_FTS_Unknown) ? ((CTooFloat)(m_NbFrameToStrike - 1) * CGameTe.m_SecondByFrame) : new CTooFloat(CPlayer.es_FTS_Unknown));
		CTooFloat EndSpeed;
		GetInertiaPos(out var FullInertiaPos, false);
		if (!MouseAiming && m_NbFrameToStrike != CPlayer.es_FTS_Unknown && TimeLeftToGoThere(ref Good, (m_NbFrameToStrike - 1) * CGameTe.m_SecondByFrame, ref FullInertiaPos, out EndSpeed) <= 0)
		{
			CheckVolleyJump();
		}
		CTooFloat InertiaSpeed = m_Inertia.Norme();
		CTooFloat DistToGood = (Good - InertiaPos).Norme();
		CTooFloat GoodDist = (CTooFloat)CPlayer.es_AimRunGoodDist;
		GetAcceleration(out var AccCoeff, out var Acceleration);
		// A slow player gets double the acceptance distance.
		if (InertiaSpeed <= GetLowSpeed(AccCoeff))
		{
			GoodDist *= 2;
		}
		if (DistToGood < GoodDist)
		{
			// Inside the distance, the phase resets only if both momentum components are within
			// the auto-move speeds; otherwise it decelerates gently.
			m_RunPhase = ((CMath.Abs(m_Inertia.x) <= m_AutoMoveSpeedLateral[(int)m_Info.AutoPos] && CMath.Abs(m_Inertia.y) <= m_AutoMoveSpeedFrontal[(int)m_Info.AutoPos]) ? default(ERunPhase) : ERunPhase.e_RP_DecelerateCool);
		}
		else if (m_RunPhase != 0 || DistToGood >= CPlayer.es_AimRunGoodDist * CTF.Pc(CPlayer.es_MinPassWidth))
		{
			// A negative dot product means the predicted stop and the current position lie on
			// opposite sides of Good, so the run would overshoot and brakes hard.
			m_RunPhase = ERunPhase.e_RP_Accelerate;
			if (m_NbFrameToStrike != CPlayer.es_FTS_Unknown && (InertiaPos - Good) * (m_Pos - Good) < 0)
			{
				m_RunPhase = ERunPhase.e_RP_DecelerateHard;
			}
		}
		// RunDelay is in seconds and is compared against the time since the last strike times
		// 1000. Only non-mouse steering after a strike waits for it.
		CTooFloat RunDelay = CTF.Pc(30);
		if (m_SpriteState.m_Anim == EAnimation.e_Service)
		{
			RunDelay = ((CMath.Abs(m_Good.y) < 1189) ? CTF.Pc(5) : CTF.Pc(20));
		}
		else if (CMath.Abs(Good.y - InertiaPos.y) > 350)
		{
			RunDelay = ((m_SpriteState.m_Anim == EAnimation.e_Forehand_Slice || m_SpriteState.m_Anim == EAnimation.e_NpcAnim_NbJudge) ? CTF.Pc(7) : CTF.Pc(15));
		}
		else if (CMath.Abs(Good.y) < 600)
		{
			RunDelay = CTF.Pc(25);
		}
		if (m_RunPhase == 0 || m_RunPhase == ERunPhase.e_RP_DecelerateCool || !(MouseAiming || m_Striking != EStrikePhase.e_After || CGameTe.m_CurrentTime - m_LastStrikeTime > RunDelay * 1000))
		{
			return true;
		}
		// While the recheck timer runs, Good.y is pinned to the current y. The exception is a last
		// shot of type 8 or 5 with the player 200 or more behind the target. When the timer
		// expires, ComputeGoodPos runs again, with a retry after Pm(1) on failure.
		if (m_RecheckSecond > 0)
		{
			m_RecheckSecond -= CGameTe.m_SecondByFrame;
			if (m_RecheckSecond > 0)
			{
				bool LastWasLob = m_pCourt.m_Last[3] == 8 || m_pCourt.m_Last[3] == 5;
				if (!(LastWasLob && (y - Good.y) * m_Side >= 200))
				{
					Good.y = y;
				}
			}
			else
			{
				m_RecheckSecond = (ComputeGoodPos() ? CTF.m_0 : CTF.Pm(1));
				if (m_Striking == EStrikePhase.e_Before && m_NbFrameToStrike != CPlayer.es_FTS_Unknown && m_SpriteState.m_Anim < EAnimation.e_Forehand_Push && m_FutureAnim != EAnimation.es_None)
				{
					// Starts the future animation early, so its m_InfoSup[0] moment lands on the
					// strike frame.
					CTooFloat AnimStart = m_Anim[(int)m_FutureAnim].m_InfoSup[0] - (m_NbFrameToStrike - 1) * CGameTe.m_SecondByFrame;
					m_SpriteState.SetAnim3d(m_FutureAnim, true, -AnimStart);
				}
			}
		}
		m_Jx = Good.x - InertiaPos.x;
		m_Jy = -(Good.y - InertiaPos.y);
		if (!MouseAiming)
		{
			// The dead zone of 5 applies only to AI steering; mouse aiming keeps small
			// corrections.
			if (CMath.Abs(m_Jx) < 5)
			{
				m_Jx = (CTooFloat)0;
			}
			if (CMath.Abs(m_Jy) < 5)
			{
				m_Jy = (CTooFloat)0;
			}
		}
		if ((bool)m_Jx || (bool)m_Jy)
		{
			// Both axes are divided by the same shifted length, so the direction is kept and only
			// the magnitude is set.
			CTooFloat JoyNorm = CMath.Sqrt(CMath.Squared(m_Jx) + CMath.Squared(m_Jy)) >> 1;
			m_Jx /= JoyNorm;
			m_Jy /= JoyNorm;
		}
		return false;
	}
}
