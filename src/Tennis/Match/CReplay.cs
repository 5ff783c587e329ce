/*
 * Records a rolling history of match frames into one fixed-size byte buffer and plays it back on
 * the live court. SaveSnapShot writes, per frame and in a fixed order, a flags byte, pending
 * sounds, line judges, the chair umpire, every active player, the ball and the crowd, at the
 * offset m_OffSet gives for that snapshot; when the buffer fills it wraps and drops the oldest
 * snapshots. RestoreSnapShot reads the same layout back in the same order. Start snapshots the
 * whole court, writes one extra Backup snapshot and backs up players and ball through
 * PerfectBackup; UpdateSpeed turns input into a speed and a normalized position, Process maps that
 * position to a snapshot, and End puts the Backup snapshot and backups back. Each nested class
 * pairs a GetSize with Save and Load, which must stay in step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Float = System.Single;
using Bool = System.Boolean;

internal class CReplay
{
	/// <summary>
	/// Shift applied to fixed-point m_f values before they are written with SetShort; Load shifts
	/// back by the same amount, so bits below it come back as zero.
	/// </summary>
	private const Int32	es_WorldDec					= 29;		//!< Precision
	/// <summary>
	/// Line-judge sprite states written per snapshot; index i maps to sprite state i below 5 and i
	/// + 3 above, so the 7 entries cover states 0 to 4, 8 and 9.
	/// </summary>
	internal const Int32	es_NbJudgeToAnim				= 7;		//!< Nb judges that animates
	/// <summary>
	/// Size in bytes of m_Data, which holds every snapshot as a ring.
	/// </summary>
	internal const Int32	es_DataSize						= 10 * 1024 * 1024;//!< Buffer size
	/// <summary>
	/// Capacity of m_SoundStack; AddSoundToSnapShot drops further sounds until the next
	/// SaveSnapShot empties the stack.
	/// </summary>
	internal const Int32	es_MaxSoundPerShot				= 4;		//!< Max sound per shot

	/// <summary>
	/// Set once by the first Init from the sizes of a two-player snapshot, and used only to bound
	/// the snapshot count.
	/// </summary>
	internal static Int32	es_MinSnapShotSize;							//!< Min snapShot Size
	/// <summary>
	/// Upper bound on snapshot indices; SaveSnapShot wraps to index 0 when m_CurrentSnapShot
	/// reaches it.
	/// </summary>
	internal static Int32	es_MaxSnapShot;								//!< Max snapShot

	/// <summary>
	/// m_OffSet[n] is the byte offset of snapshot n in m_Data; entry n + 1 is filled after snapshot
	/// n is written, hence es_MaxSnapShot + 1 entries.
	/// </summary>
	internal Int32[]		m_OffSet;									//!< Offset in buffer to start of data
	/// <summary>
	/// Oldest snapshot still in the ring; stays 0 until the first wrap, then moves forward as new
	/// data overwrites old.
	/// </summary>
	internal Int32			m_1stSnapShot;
	/// <summary>
	/// Index the next snapshot is written to.
	/// </summary>
	internal Int32			m_CurrentSnapShot;
	/// <summary>
	/// Number of snapshots currently kept; incremented on each save and decremented for each one
	/// dropped on wrap.
	/// </summary>
	internal Int32			m_NbSnapShot;
	/// <summary>
	/// Index at which writing last wrapped back to 0; 0 means the buffer has never wrapped.
	/// </summary>
	internal Int32			m_MaxSnapShot;
	internal Int32			m_SoundInStack;
	internal Int32			m_NbPlayer;
	/// <summary>
	/// Ring length used for modulo during playback: m_NbSnapShot before any wrap, m_MaxSnapShot
	/// after.
	/// </summary>
	internal Int32			m_MaxCurrentSnapShot;
	internal Int32			m_PlayingSnapShot;
	/// <summary>
	/// Last snapshot restored by Process, so CGameTe.m_DoAfterAnim is only raised when the snapshot
	/// changes; -1 forces it on the first Process.
	/// </summary>
	internal Int32			m_LastSnapShotPlayed;
	/// <summary>
	/// Flags byte of the last restored snapshot; bits 0 to 3 are per player, bits 4 to 7 go to the
	/// ball.
	/// </summary>
	internal Int32			m_HeadDirectionCalculated;
	internal Bool			m_Playing;
	internal Bool			m_BallHidden;
	internal Bool			m_DangerZoneActive;
	/// <summary>
	/// Set when the playback position changes discontinuously; RestoreSnapShot then resets player
	/// interpolation and jumps crowd animations, and clears it at its end.
	/// </summary>
	internal Bool			m_JumpedInTime;
	/// <summary>
	/// When set, players are recorded through CPlayerAnimStart instead of bone poses; SaveSnapShot
	/// sets it once order is true.
	/// </summary>
	internal Bool			m_SkippedPoint;
	internal Bool			m_SkippedFrame;
	/// <summary>
	/// True while playback is moving; the first Play or Pause after stopping then re-shows the
	/// frame or steps back two instead of one.
	/// </summary>
	internal Bool			m_1stStepAfterPause;
	internal Float			m_PlaySpeed;
	/// <summary>
	/// Effective signed speed this frame: m_PlaySpeed plus analog trigger offset, forced to 0 at
	/// the ends.
	/// </summary>
	internal Float			m_CurrentSpeed;
	/// <summary>
	/// Last non-zero m_CurrentSpeed; a sign change against it toggles NPC animation.
	/// </summary>
	internal Float			m_PreviousSpeed;
	private CReplay.CPlayerBak[]	m_PlayerBak;
	private CReplay.CBallBak		m_BallBak;
	private Float			m_TimeScaleBak;
	/// <summary>
	/// Whole-court state captured by Start and handed back to CompareEverything as the last step of
	/// End.
	/// </summary>
	private static List<object>	m_FullSave;

	/// <summary>
	/// Single buffer for all snapshots; reads and writes go through the static base and streaming
	/// offsets of CByteBuffer.
	/// </summary>
	internal CByteBuffer	m_Data		= new CByteBuffer(es_DataSize);//!< Buffer
	/// <summary>
	/// Sounds added since the last save; at most es_MaxSoundPerShot, written with the next
	/// snapshot.
	/// </summary>
	internal CReplay.SSound[]	m_SoundStack		= CArray.New<CReplay.SSound>(es_MaxSoundPerShot, true);
	internal CReplay.SSound		m_LoadedSound		= new CReplay.SSound();
	/// <summary>
	/// Per player slot, indexed like Court.m_Player; saved in skipped-point snapshots and loaded
	/// back into the player.
	/// </summary>
	internal CReplay.CPlayerAnimStart[]	m_PlayerAnimStart	= CArray.New<CReplay.CPlayerAnimStart>(4, true);
	/// <summary>
	/// Side of each player at Reset, which PerfectBackup applies while the replay plays.
	/// </summary>
	internal CSide[]		m_PlayerSide		= CArray.New<CSide>(4, true);


	/// <summary>Pack position</summary>
	internal static Int32 PackPosValue(CTooFloat Pos)
	{
		// Stored in tenths: a value of 12.3 is written as 123 and UnpackPosValueTF gives 12.3
		// back, so finer detail is lost and the short limits the range.
		return (Pos * 10).GetInt();
	}

	/// <summary>Save game position as non scaled float</summary>
	internal static void SavePosTF(CByteBuffer Buf, SPointTF Pos)
	{
		// Three shorts in x, y, z order; LoadPosTF reads them in the same order.
		Buf.SetShort(PackPosValue(Pos.x), 0, true);
		Buf.SetShort(PackPosValue(Pos.y), 0, true);
		Buf.SetShort(PackPosValue(Pos.z), 0, true);
	}

	/// <summary>Unpack position</summary>
	internal static CTooFloat UnpackPosValueTF(Int32 Pos)
	{
		// Inverse of PackPosValue: 123 becomes 12.3.
		return CTF.Fi(Pos) / 10;
	}

	/// <summary>Load game position as non scaled float</summary>
	internal static SPointTF LoadPosTF(CByteBuffer Buf)
	{
		return new SPointTF
		{
			x = CReplay.UnpackPosValueTF(Buf.GetShort(0, true)),
			y = CReplay.UnpackPosValueTF(Buf.GetShort(0, true)),
			z = CReplay.UnpackPosValueTF(Buf.GetShort(0, true)),
		};
	}

	/// <summary>Pack value</summary>
	internal static Int32 PackPosValue(Float Pos, Float Scale)
	{
		// Rounds to nearest: with the default scale 100, 1.234 becomes 123 and LoadPosShort gives
		// 1.23.
		return UnityEngine.Mathf.RoundToInt(Pos * Scale);
	}

	/// <summary>Save unity position as short quantized float</summary>
	internal static void SavePosShort(CByteBuffer Buf, UnityEngine.Vector3 Pos, Float Scale = 100f)
	{
		// The load scale must be the reciprocal of this one: 100 with 0.01 by default, 10000 with
		// 0.0001 for bones, 200 with 0.005 for the ball spin axis.
		Buf.SetShort(CReplay.PackPosValue(Pos.x, Scale), 0, true);
		Buf.SetShort(CReplay.PackPosValue(Pos.y, Scale), 0, true);
		Buf.SetShort(CReplay.PackPosValue(Pos.z, Scale), 0, true);
	}

	/// <summary>Unpack value</summary>
	internal static Float UnpackPosValue(Int32 Pos, Float Scale)
	{
		return Pos * Scale;
	}

	/// <summary>Load unity position as short quantized float</summary>
	internal static UnityEngine.Vector3 LoadPosShort(CByteBuffer Buf, Float Scale = 0.01f)
	{
		return new UnityEngine.Vector3
		{
			x = CReplay.UnpackPosValue(Buf.GetShort(0, true), Scale),
			y = CReplay.UnpackPosValue(Buf.GetShort(0, true), Scale),
			z = CReplay.UnpackPosValue(Buf.GetShort(0, true), Scale),
		};
	}

	/// <summary>Pack value</summary>
	internal static Int32 PackQuaternionValue(Float Value)
	{
		// Maps a component in -1 to 1 onto a short: 0.5 becomes 16384 and loads back as about
		// 0.500015.
		return UnityEngine.Mathf.RoundToInt(Value * 32767.99f);
	}

	/// <summary>Save short quantized quaternion</summary>
	internal static void SaveQuaternion(CByteBuffer Buf, UnityEngine.Quaternion Rot)
	{
		// The Quaternion indexer goes x, y, z, w, matching the order LoadQuaternion reads.
		for (Int32 i = 0; i < 4; ++i)
		{
			Buf.SetShort(CReplay.PackQuaternionValue(Rot[i]), 0, true);
		}
	}

	/// <summary>Unpack value</summary>
	internal static Float UnpackQuaternionValue(Int32 Value)
	{
		return Value / 32767.0f;
	}

	/// <summary>Load short quantized quaternion</summary>
	internal static UnityEngine.Quaternion LoadQuaternion(CByteBuffer Buf)
	{
		return new UnityEngine.Quaternion
		{
			x = CReplay.UnpackQuaternionValue(Buf.GetShort(0, true)),
			y = CReplay.UnpackQuaternionValue(Buf.GetShort(0, true)),
			z = CReplay.UnpackQuaternionValue(Buf.GetShort(0, true)),
			w = CReplay.UnpackQuaternionValue(Buf.GetShort(0, true)),
		};
	}

	/// <summary>Init replay</summary>
	/// <param name="Player">Player</param>
	internal void Init(CPlayer[] Player)
	{
		// Sizes are computed only on the first Init and kept in statics; later Inits only recount
		// players.
		if(m_OffSet == null)
		{
			// Bytes of the smallest snapshot with two players, plus 2; with a result of 1000
			// bytes, es_MaxSnapShot would be 10485760 / 1000 = 10485.
			CReplay.es_MinSnapShotSize		= CReplay.SSpriteState.GetSize() * CReplay.es_NbJudgeToAnim + CReplay.SChairUmpire.GetSize() + CReplay.SPlayer.GetSize() + CReplay.SPlayer.GetSize() + CReplay.SPlayerAnim.GetSize(Player[0]) + CReplay.SPlayerAnim.GetSize(Player[1]) + CReplay.SBall.GetSize() + 2;
			CReplay.es_MaxSnapShot			= es_DataSize / es_MinSnapShotSize;
			m_OffSet				= new Int32[CReplay.es_MaxSnapShot + 1];
			UnityEngine.Debug.LogFormat("Replay Max Snapshots = {0}", CReplay.es_MaxSnapShot);
		}

		// Counts players whose soul is not e_None; SaveSnapShot and RestoreSnapShot assert they
		// visit exactly this many.
		m_NbPlayer = 0;

		for (Int32 i = 0; i < Player.Length; i++)
		{
			if(Player[i].m_Info.Soul == ESoul.e_None)
				continue;

			++m_NbPlayer;
		}
	}

	/// <summary>Change point to predicted one</summary>
	internal void PerfectBackup(Bool Restore)
	{
		// Allocated on first use; a Restore before any save would apply default values.
		if (m_PlayerBak == null)
		{
			m_PlayerBak = CArray.New<CReplay.CPlayerBak>(4, true);
			m_BallBak = new CReplay.CBallBak();
		}

		CCourt Court = CGameTe.m_Court;

		CBall					Ball = Court.m_Ball;
		CBall.SPrevious			Prev = Ball.m_Previous[0];

		if(Restore)
		{
			Ball.m_Pos				= m_BallBak.State.Pos;
			Ball.m_Quaternion			= m_BallBak.State.Quat;
			Ball.m_SpinAxis				= m_BallBak.State.SpinAxis;

			Prev.Pos				= m_BallBak.PrevState.Pos;
			Prev.Quat				= m_BallBak.PrevState.Quat;
			Prev.SpinAxis				= m_BallBak.PrevState.SpinAxis;

			Ball.m_Speed				= m_BallBak.m_Speed;
			Court.m_OverallPointTime		= m_BallBak.m_OverallPointTime;
			Court.m_PointTime			= m_BallBak.m_PointTime;
			Ball.m_Origin				= m_BallBak.m_Origin;
			Ball.m_CurrentStep			= m_BallBak.m_CurrentStep;
			Ball.m_Time				= m_BallBak.m_Time;
			Ball.m_Net				= m_BallBak.m_Net;
		}
		else
		{
			m_BallBak.State.Pos		= Ball.m_Pos;
			m_BallBak.State.Quat		= Ball.m_Quaternion;
			m_BallBak.State.SpinAxis		= Ball.m_SpinAxis;
			m_BallBak.PrevState.Pos		= Prev.Pos;
			m_BallBak.PrevState.Quat		= Prev.Quat;
			m_BallBak.PrevState.SpinAxis	= Prev.SpinAxis;
			m_BallBak.m_Speed		= Ball.m_Speed;
			m_BallBak.m_OverallPointTime	= Court.m_OverallPointTime;
			m_BallBak.m_PointTime		= Court.m_PointTime;
			// Zeroed after it is backed up; RestoreSnapShot sets it from the frame index during
			// playback.
			Court.m_OverallPointTime		= 0f;
			m_BallBak.m_Origin		= Ball.m_Origin;
			m_BallBak.m_CurrentStep		= Ball.m_CurrentStep;
			m_BallBak.m_Time			= Ball.m_Time;
			m_BallBak.m_Net			= Ball.m_Net;
		}

		for(Int32 i = 0; i < CGameTe.m_Court.m_Player.Length; i++)
		{
			CPlayer Player = CGameTe.m_Court.m_Player[i];
			if (Player.m_Info.Soul == ESoul.e_None)
				continue;

			// Backups are indexed by court slot, so save and restore must see the same players
			// active.
			CPlayerBak Bak = m_PlayerBak[i];

			if (Restore)
			{
				Player.m_Pos = Bak.m_Position;
				Player.m_Rotation = Bak.m_Rotation;
				Player.m_SpriteState.m_AnimStart.m_GameTime = Bak.m_SpriteState_AnimStart_GameTime;
				Player.m_LegState.m_AnimStart.m_GameTime = Bak.m_LegState_AnimStart_GameTime;
				Player.m_IK = Bak.m_PersistentIK;
				Player.m_NbFrameToStrike = Bak.m_NbFrameToStrike;
				Player.m_Striking = Bak.m_Striking;
				Player.m_Side.Set((Int32)(Bak.m_Side));

				if (Player.m_SkinMeshLayer != null)
				{
					Player.m_SkinMeshLayer.m_Transform.localRotation = Bak.m_SkinMeshLayerRotation;
				}

				Player.m_RacketLeft = Bak.m_RacketLeft;
				Player.m_RacketRight = Bak.m_RacketRight;
			}
			else
			{
				Bak.m_Position = Player.m_Pos;
				Bak.m_Rotation = Player.m_Rotation;
				Bak.m_SpriteState_AnimStart_GameTime = Player.m_SpriteState.m_AnimStart.m_GameTime;
				Bak.m_LegState_AnimStart_GameTime = Player.m_LegState.m_AnimStart.m_GameTime;
				Bak.m_PersistentIK = Player.m_IK;
				Bak.m_NbFrameToStrike = Player.m_NbFrameToStrike;
				Bak.m_Striking = Player.m_Striking;
				Bak.m_Side.Set((Int32)(Player.m_Side));

				// While replaying, each player takes the side recorded by Reset at the start of
				// the point.
				Player.m_Side.Set((Int32)(m_PlayerSide[Player.m_Num]));

				if (Player.m_SkinMeshLayer != null)
				{
					Bak.m_SkinMeshLayerRotation = Player.m_SkinMeshLayer.m_Transform.localRotation;
					// 1024 × 0.087890625 is 90, so the angle is 90 × (1 + side): 180 degrees for
					// side 1 and 0 for side -1.
					Player.m_SkinMeshLayer.m_Transform.localRotation = UnityEngine.Quaternion.Euler(0f, 1024 * (1 + Player.m_Side.m_Side) * 0.087890625f, 0f);
				}

				Bak.m_RacketLeft = Player.m_RacketLeft;
				Bak.m_RacketRight= Player.m_RacketRight;

				// IK is cleared on both the live and the predicted court once backed up; the
				// backup is written back on Restore.
				Player.m_IK.Clear();
				CGameTe.m_pPredCourt.m_Player[i].m_IK.Clear();
			}

			// Unity animators are off while the replay runs and back on when restoring.
			Player.m_Animator.m_Animator.enabled = Player.m_SkinMeshLayer.m_Animator.m_Animator.enabled = Restore;

			if (!Restore)
			{
				Player.ClearAiming(false);
			}
			else
			{
				// The restored pose is stored as both new and previous state, so the next frame
				// starts from it.
				Player.SetPosAng(-1, false);
				Player.SaveNew();
				Player.SavePrevious();
			}
		}
	}

	/// <summary>Run or not animation of all NPC</summary>
	internal void RunNpcAnimation(Bool On)
	{
		CCourt Court = CGameTe.m_Court;

		// The 10 line-judge animators and, in 3D stadiums only, the 8 crowd animators are set to
		// speed 1 or 0.01; UpdateSpeed calls this when playback direction flips.
		for (Int32 i = 0; i < 10; ++i)
		{
			Court.m_LineJudgeAnimator[i].m_Animator.speed = On ? 1f : 0.01f;
		}

		if (Court.m_Stadium.m_Mode == EStadiumMode.e_3d)
		{
			for (Int32 i = 0; i < 8; ++i)
			{
				Court.m_CrowdAnimator[i].m_Animator.speed = On ? 1f : 0.01f;
			}
		}
	}

	/// <summary>Start playing replay</summary>
	internal void Start()
	{
		// With nothing recorded, m_Playing stays false and nothing is backed up.
		if(m_NbSnapShot == 0)
			return;

		if (CGameSys.m_Pause)
		{
			CGameSys.m_pCurrent.SetPause(false, 1);
		}

		CGameTe.SetSkipping(ESkippingDemoPlay.e_SDP_None);

		CReplay.m_FullSave = CClassCopyGenerator.CompareEverything(CGameTe.m_Court, null);

		// Writes one more snapshot with Backup set, which also holds bone poses and initial
		// animation state; it must come before PerfectBackup(false), which changes sides and
		// clears IK. End reads it back through RestoreSnapShot(-1) and then drops it.
		SaveSnapShot(true);
		PerfectBackup(false);

		// Playback begins at the oldest kept snapshot, matching the position set to 0 below.
		m_PlayingSnapShot = m_1stSnapShot;
		m_Playing = true;
		m_PreviousSpeed = m_PlaySpeed = 1f;
		m_TimeScaleBak = CGameSys.m_TimeScale;
		m_JumpedInTime = true;

		CGameTe.m_pReplaySpeed.SetValue(m_PlaySpeed);
		CGameTe.m_pReplayPos.SetValue(0d);
		// Before a wrap the ring length is the snapshot count; after, it is the wrap index.
		m_MaxCurrentSnapShot = m_MaxSnapShot == 0 ? m_NbSnapShot : m_MaxSnapShot;
		m_LastSnapShotPlayed = -1;
		// Positions divide by m_NbSnapShot - 2, so at least two snapshots, the Backup one
		// included, are expected here.
		CAssert.Check(m_NbSnapShot >= 2);
		CCourt Court = CGameTe.m_Court;
		// Danger-zone visibility is saved and cleared; End sets it back.
		m_DangerZoneActive = Court.m_DangerZone.m_Obj.activeSelf;
		Court.ClearDangerZone();

		CToo.m_Ini.SetValue("Intern", "ReplaySkippedPoint", m_SkippedPoint);
	}

	/// <summary>Update play speed according to input</summary>
	internal void UpdateSpeed()
	{
		// While the Steam overlay is on, nothing changes this frame, time scale included.
		if (CSteam.m_OverlayOn)
			return;

		// The slider value is the base speed; m_CurrentSpeed first gathers the analog trigger
		// offset, and m_PlaySpeed is added after the input loop.
		m_PlaySpeed = CGameTe.m_pReplaySpeed.GetFloat();
		m_CurrentSpeed = 0f;

		Int32 i;
		Int32 DirectionCalculated = 0;

		// Every attached input is read; a later input overrides an earlier one's direction and
		// trigger offset.
		for (i = (Int32)(EPlayer.e_1st); i < (Int32)(EPlayer.e_MaxWithCPUPlayer); ++i)
		{
			CTooInterface Input = CGameSys.m_pAttachedInput[i];

			if (Input.GetDeltaState((Int32)(EPlayerControl.e_Forward)) == CInputData.EDeltaState.es_StartPressed)
			{
				DirectionCalculated = 1;
			}

			if (Input.GetDeltaState((Int32)(EPlayerControl.e_Backward)) == CInputData.EDeltaState.es_StartPressed)
			{
				DirectionCalculated = -1;
			}

			// Fast-forward minus rewind trigger. At play speed 1 a full forward pull gives an
			// offset of 2 × 1 - 1 = 1, so the final speed is 2; at any other speed the offset
			// cancels m_PlaySpeed, so the trigger value itself becomes the speed.
			Float speed = Input.GetImpulse((Int32)(EPlayerControl.e_FastForward)) - Input.GetImpulse((Int32)(EPlayerControl.e_Rewind));
			if (Mathf.Abs(speed) > Input.m_DeadZone )
			{
				if (m_PlaySpeed == 1f)
					m_CurrentSpeed = speed * 2f - m_PlaySpeed;
				else
					m_CurrentSpeed = speed - m_PlaySpeed;
			}

			// While stopped, Play and Pause step through snapshots instead of starting playback.
			if(m_PlaySpeed == 0f)
			{
				Int32 BackWardForward = 0;
				Bool one_step_forward = false;
				if (Input.GetDeltaState((Int32)(EPlayerControl.e_Play))== CInputData.EDeltaState.es_StartPressed)
				{
					// Right after motion stops, the first Play only re-shows the current frame and
					// the first Pause steps back two snapshots.
					if (m_1stStepAfterPause)
					{
						one_step_forward = true;
					}
					else
					{
						BackWardForward = 1;
					}
				}
				// Stepping back is refused in a skipped point unless dev mode is on.
				if (Input.GetDeltaState((Int32)(EPlayerControl.e_Pause))== CInputData.EDeltaState.es_StartPressed && (!m_SkippedPoint || CGameSys.m_pDevMode.GetBool()))
				{
					if (m_1stStepAfterPause)
					{
						m_1stStepAfterPause = false;
						BackWardForward = -2;
					}
					else
					{
						BackWardForward = -1;
					}
				}

				if (BackWardForward != 0 || one_step_forward)
				{
					// Position 0 to 1 maps onto m_NbSnapShot - 2 steps: with 102 snapshots, 0.5 is
					// step 50, one step forward gives 51 and the position becomes 0.51.
					Int32 NewPos = UnityEngine.Mathf.RoundToInt(CGameTe.m_pReplayPos.GetFloat() * (m_NbSnapShot - 2));

					NewPos += BackWardForward;
					NewPos = Mathf.Clamp(NewPos, 0, m_NbSnapShot - 2);
					CGameTe.m_pReplayPos.SetValue((Float)(NewPos / (Float)(m_NbSnapShot - 2)));

					m_JumpedInTime = true;
				}
			}
			else
			{
				// Test stop point
				if (Input.GetDeltaState((Int32)(EPlayerControl.e_Play)) == CInputData.EDeltaState.es_StartPressed || Input.GetDeltaState((Int32)(EPlayerControl.e_Pause)) == CInputData.EDeltaState.es_StartPressed)
				{
					// While moving, either Play or Pause stops playback.
					m_PlaySpeed = 0f;
				}
			}

			// Menu
			if (Input.GetDeltaState((Int32)(EPlayerControl.e_Return)) == CInputData.EDeltaState.es_StartPressed && CMenuManagerSys.m_pTopMenu != null && CMenuManagerSys.m_pTopMenu.m_pItemLink[(Int32)(CMenuBook.EItemLink.es_back)] != null
				&& CMenuManagerSys.DoAction(null, CMenuBook.EItemLink.es_back, 1, CMenuItem.EFlag.es_Choice, null, 0) == false)
			{
				// Asked exiting replay
				CGameSys.m_Menu = EMenuState.es_None;
				// Leaving the replay returns before the speed is applied, so the time scale is
				// left as it was this frame.
				return;
			}

		}

		if (CInput.AnyKeyDown())
		{
			CMenuManagerSys.GotSomeInput();

			// Each key between e_Replay_Begin and e_Replay_End picks the m_Speed entry at the same
			// rank, the first key giving -2.
			for (Int32 k = (Int32)(EKey.e_Replay_Begin + 1); k < (Int32)(EKey.e_Replay_End); ++k)
				if (CInput.GetKeyReapeat((EKey)k))
					m_PlaySpeed = m_Speed[k - (Int32)(EKey.e_Replay_Begin + 1)];

			// Left jumps to the start; right jumps to the end and stops, except in a skipped
			// point.
			if (CInput.GetKeyReapeat(EKey.e_ReplayLeft))
			{
				CGameTe.m_pReplayPos.SetValue(0d);
				m_JumpedInTime = true;
			}
			else
				if (CInput.GetKeyReapeat(EKey.e_ReplayRight) && !m_SkippedPoint)
				{
					CGameTe.m_pReplayPos.SetValue(1d);
					m_JumpedInTime = true;
					m_PlaySpeed = 0f;
				}
		}

		if (DirectionCalculated != 0)
		{
			// Forward scans m_Speed from index 0 up to 8 for the first value above the current
			// speed, backward from 8 down to 0 for the first below. From 0.5 forward gives 1; from
			// 1 forward nothing above 1 is found by index 8, so the position jumps to the end;
			// from -2 backward it jumps to the start.
			i = DirectionCalculated == 1 ? 0 : 8;

			for ( ; ; )
			{
				if (DirectionCalculated == -1 && m_PlaySpeed > m_Speed[i] ||
					DirectionCalculated ==  1 && m_PlaySpeed < m_Speed[i])
				{
					m_PlaySpeed = m_Speed[i];
					break;
				}

				i += DirectionCalculated;

				if (i == 9)
				{
					CGameTe.m_pReplayPos.SetValue(1d);
					m_JumpedInTime = true;
					break;
				}
				else
					if (i == -1)
					{
						CGameTe.m_pReplayPos.SetValue(0d);
						m_JumpedInTime = true;
						break;
					}
			}
		}

		m_CurrentSpeed += m_PlaySpeed;

		// At the end, forward motion stops; at the start, or in a skipped point outside dev mode,
		// backward motion stops.
		if (m_CurrentSpeed > 0f)
		{
			if (CGameTe.m_pReplayPos.GetFloat() >= 1f)
			{
				m_CurrentSpeed = 0f;
			}
		}
		else
			if (m_CurrentSpeed < 0f)
			{
				if ((m_SkippedPoint && !CGameSys.m_pDevMode.GetBool()) || CGameTe.m_pReplayPos.GetFloat() <= 0f)
				{
					m_CurrentSpeed = 0f;
				}
			}

		// Game time runs at the absolute speed; the sign only decides which way Process steps.
		CGameSys.m_TimeScale = Mathf.Abs(m_CurrentSpeed);
		CGameTe.m_pReplaySpeed.SetValue(m_PlaySpeed);

		// From here Process runs only when stopped and a jump is pending, so a paused frame is
		// restored once.
		if (m_CurrentSpeed == 0f)
		{
			if (m_JumpedInTime)
			{
				Process();

				m_1stStepAfterPause = false;
			}
		}
		else
		{
			// A product below zero means the direction flipped since the last moving frame.
			if (m_PreviousSpeed * m_CurrentSpeed < 0f)
			{
				RunNpcAnimation(m_CurrentSpeed >= 0f);
			}

			m_PreviousSpeed = m_CurrentSpeed;
			m_1stStepAfterPause = true;
		}
	}

	/// <summary>Replay a shot</summary>
	internal void Process()
	{
		// When stopped, the game's BeforeAnim runs before the restore.
		if (m_CurrentSpeed == 0f)
		{
			CGameTe.GetCurrent().BeforeAnim();
		}

		// With m_1stSnapShot 40 and 102 snapshots, position 0.25 gives 40 + 25 = 65, wrapped by
		// modulo onto the ring.
		m_PlayingSnapShot = m_1stSnapShot + UnityEngine.Mathf.RoundToInt(CGameTe.m_pReplayPos.GetFloat() * (m_NbSnapShot - 2));
		m_PlayingSnapShot = CMath.Modulo(m_PlayingSnapShot, m_MaxCurrentSnapShot);
		RestoreSnapShot(m_PlayingSnapShot, m_CurrentSpeed);
		// After-anim work is requested only when a different snapshot was restored.
		CGameTe.m_DoAfterAnim = (m_LastSnapShotPlayed != m_PlayingSnapShot);
		m_LastSnapShotPlayed = m_PlayingSnapShot;

		if (m_CurrentSpeed < 0f)
		{
			// Going backward, reaching the oldest snapshot pins the index there and stops a
			// rewind.
			if (m_PlayingSnapShot >= m_1stSnapShot && m_PlayingSnapShot - 1 < m_1stSnapShot)
			{
				m_PlayingSnapShot = m_1stSnapShot;

				if (m_PlaySpeed < 0f)
					m_PlaySpeed = 0f;
			}
			else
			{
				// Steps back one, wrapping from -1 to the end of the written ring.
				--m_PlayingSnapShot;

				if (m_PlayingSnapShot < 0f)
					m_PlayingSnapShot += m_MaxSnapShot;
			}
		}
		else
			if (m_CurrentSpeed > 0f)
			{
				// Going forward, playback stops at m_CurrentSnapShot - 2, the last snapshot before
				// the Backup one Start wrote, and stops a forward play.
				if (m_PlayingSnapShot < m_CurrentSnapShot && m_PlayingSnapShot + 1 >= m_CurrentSnapShot - 2)
				{
					m_PlayingSnapShot = m_CurrentSnapShot - 2;

					if (m_PlaySpeed > 0f)
						m_PlaySpeed = 0f;
				}
				else
				{
					++m_PlayingSnapShot;

					if (m_PlayingSnapShot >= m_MaxSnapShot)
						m_PlayingSnapShot -= m_MaxSnapShot;
				}
			}

		// Position is recomputed from the stepped index: index 66 with m_1stSnapShot 40 and 102
		// snapshots gives 26 / 100 = 0.26.
		Float CurrentPercentage = CMath.Modulo(m_PlayingSnapShot - m_1stSnapShot, m_MaxCurrentSnapShot);

		// With two or fewer snapshots the position is 0, avoiding a division by zero or a negative
		// count.
		if (m_NbSnapShot > 2)
			CurrentPercentage /= m_NbSnapShot - 2f;
		else
			CurrentPercentage = 0f;

		CGameTe.m_pReplayPos.SetValue(CurrentPercentage);
		CGameTe.m_pReplaySpeed.SetValue(m_PlaySpeed);
	}

	/// <summary>Get out of replay</summary>
	internal void End()
	{
		// -1 restores the Backup snapshot written by Start, with its full player data.
		RestoreSnapShot(-1, 0f);

		m_Playing = false;

		PerfectBackup(true);

		// Drops the Backup snapshot so recording continues from where it was, going back to
		// m_MaxSnapShot if the index falls below 0.
		--m_CurrentSnapShot;
		--m_NbSnapShot;

		if (m_CurrentSnapShot < 0)
		{
			m_CurrentSnapShot = m_MaxSnapShot;
		}

		CCourt Court = CGameTe.m_Court;
		Court.m_DangerZone.m_Obj.SetActive(m_DangerZoneActive);

		CGameSys.m_TimeScale = m_TimeScaleBak;

		// NPC animators were slowed when playback last ran backward, so they are set back to full
		// speed.
		if (m_PreviousSpeed < 0f)
		{
			RunNpcAnimation(true);
		}

		CClassCopyGenerator.CompareEverything(CGameTe.m_Court, CReplay.m_FullSave);
	}

	/// <summary>Reset</summary>
	internal void Reset()
	{
		// Empties the ring; m_OffSet must already exist, so Init must have run first.
		m_1stSnapShot = m_CurrentSnapShot = m_NbSnapShot = m_MaxSnapShot = m_MaxCurrentSnapShot = 0;
		m_SoundInStack = 0;
		m_OffSet[m_CurrentSnapShot] = 0;
		// A point that begins while skipping is recorded in skipped-point form from its first
		// snapshot.
		m_SkippedPoint = (CGameTe.m_SkippingTo != ESkippingDemoPlay.e_SDP_None);

		// Reads the side of each of the 4 court players to give them back during replay.
		for(Int32 i = 0; i < m_PlayerSide.Length; i++)
		{
			m_PlayerSide[i].Set((Int32)(CGameTe.m_Court.m_Player[i].m_Side));
		}
	}

	/// <summary>Save snapshot</summary>
	internal void SaveSnapShot(Bool Backup = false)
	{
		// Records from the live court when it has a render result, otherwise from the predicted
		// court.
		CCourt Court = CGameTe.m_Court.m_RenderResult ? CGameTe.m_Court : CGameTe.m_pPredCourt;
		// True on the first snapshot after skipping starts, or on the first snapshot of a skipped
		// point; such snapshots also carry CPlayerInitialAnimState and turn on m_SkippedPoint.
		Bool order = (!m_SkippedPoint && CGameTe.m_SkippingTo != ESkippingDemoPlay.e_SDP_None) || (m_SkippedPoint && m_CurrentSnapShot == m_1stSnapShot);
		Int32 iSize;


		// Upper bound on the bytes this snapshot needs, used to test fit; an assert later checks
		// the bytes actually written stay within it.
		iSize = CReplay.SSound.GetSize() * m_SoundInStack + CReplay.SSpriteState.GetSize() * CReplay.es_NbJudgeToAnim + CReplay.SChairUmpire.GetSize() + CReplay.SBall.GetSize() + sizeof(Byte) * 5;

		for (Int32 i = 0; i < 4; ++i)
		{
			if (Court.m_Player[i].m_Info.Soul != 0)
			{
				CPlayer Player = Court.m_Player[i];

				iSize += CReplay.SPlayer.GetSize() +
					CReplay.SPlayerAnim.GetSize(Player);

				// These size terms follow the branches that write each player below.
				if (m_SkippedPoint || order || Backup)
					iSize += CReplay.CPlayerAnimStart.GetSize(Player);
				if (order || Backup)
					iSize += CReplay.CPlayerInitialAnimState.GetSize();
			}
		}

		if (Court.m_Stadium.m_Applauding)
		{
			iSize += CReplay.SCrowd.GetSize() * 8;
		}


		if(order)
			m_SkippedPoint = true;

		// When the index limit or the buffer end is reached, m_MaxSnapShot marks the wrap, writing
		// restarts at offset 0 and the oldest snapshot becomes index 1.
		if (m_CurrentSnapShot >= CReplay.es_MaxSnapShot || m_OffSet[m_CurrentSnapShot] + iSize > es_DataSize)
		{
			m_MaxSnapShot = m_CurrentSnapShot;
			// Comes from start
			m_CurrentSnapShot = 0;
			m_1stSnapShot = 1;
			--m_NbSnapShot;
			CAssert.Check(m_OffSet[m_CurrentSnapShot] == 0);
		}

		// After a wrap, oldest snapshots are dropped while the new data would reach into the start
		// of m_1stSnapShot or fewer than two slots separate them; passing m_MaxSnapShot sends the
		// oldest index to 0.
		if (m_1stSnapShot != 0)
		{
			while (m_OffSet[m_CurrentSnapShot] + iSize > m_OffSet[m_1stSnapShot]
				|| m_1stSnapShot < m_CurrentSnapShot + 2)
			{
				++m_1stSnapShot;
				--m_NbSnapShot;

				if (m_1stSnapShot >= m_MaxSnapShot)
				{
					m_1stSnapShot = 0;
					break;
				}
			}
		}

		// Base and streaming offsets are static on CByteBuffer and RestoreSnapShot sets them too,
		// so a save and a restore must not interleave.
		CByteBuffer.SetBaseOffset(m_OffSet[m_CurrentSnapShot]);
		CByteBuffer.SetStreamingOffset(0);

		Int32 iDirectionCalculated = 0;
		for (Int32 i = 0; i < 4; ++i)
		{
			CPlayer Player = Court.m_Player[i];

			if (Player.m_Info.Soul != 0)
			{
				// Bit i is set for each active player when not skipping, or only for the server
				// during service.
				if (CGameTe.m_SkippingTo == ESkippingDemoPlay.e_SDP_None || (Court.m_GameState == EGameState.e_GS_Service && ((Int32)(Player.m_Num) == Court.m_Server)))
				{
					iDirectionCalculated |= (1 << i);
				}
			}
		}

		// Bit 4 is the ball going to the positive side, bit 5 to the negative side, and bits 6 and
		// 7 hold the net value; RestoreSnapShot decodes them the same way.
		if (Court.m_Ball.m_GoSide > 0)
		{
			iDirectionCalculated |= 0x10;
		}
		else
		{
			if (Court.m_Ball.m_GoSide < 0)
			{
				iDirectionCalculated |= 0x20;
			}
		}

		iDirectionCalculated |= ((Int32)(Court.m_Ball.m_Net) << 6);

		// Header order: flags byte, skipped flag, order flag, sound count; RestoreSnapShot reads
		// in this order.
		m_Data.SetByte(iDirectionCalculated, 0, true);
		m_Data.SetBool(m_SkippedPoint, 0, true);
		m_Data.SetBool(order, 0, true);
		m_Data.SetByte((Byte)(m_SoundInStack), 0, true);

		for (Int32 i = 0; i < m_SoundInStack; i++)
		{
			m_SoundStack[i].Save(m_Data);
		}

		for (Int32 i = 0; i < CReplay.es_NbJudgeToAnim; i++)
		{
			Int32 Judge = i >= 5 ? i + 3 : i;

			CReplay.SSpriteState.Save(m_Data, Court.m_SpriteState[Judge]);
		}

		// The umpire is written only when the head exists, and RestoreSnapShot reads it under the
		// same test.
		if (Court.m_ChairUmpireHead != null)
		{
			CReplay.SChairUmpire.Save(m_Data, Court.m_ChairUmpireHead);
		}

		Int32 k = 0;
		for (Int32 i = 0; i < 4; i++)
		{
			CPlayer Player = Court.m_Player[i];

			if (Player.m_Info.Soul == ESoul.e_None)
				continue;

			CReplay.SPlayer.Save(m_Data, Player);

			// Skipped or Backup snapshots store initial animation state (when order or Backup),
			// bone poses (Backup only) and the anim start; other snapshots store bone poses only.
			if (m_SkippedPoint || Backup)
			{
				if (order || Backup)
				{
					CPlayerInitialAnimState.Save(m_Data, Player);

					if (Backup)
						CReplay.SPlayerAnim.Save(m_Data, Player);
				}

				// Writes what CPlayerAnimStart.Set last stored for this slot.
				m_PlayerAnimStart[i].Save(m_Data);
			}
			else
			{
				CReplay.SPlayerAnim.Save(m_Data, Player);
			}

			++k;
		}

		CAssert.Check(k == m_NbPlayer);

		CReplay.SBall.Save(m_Data, Court.m_Ball);
		// The crowd section is always written, a single zero byte when not applauding.
		CReplay.SCrowd.Save(m_Data);

		// Sounds added after this point go into the next snapshot.
		m_SoundInStack = 0;

		++m_CurrentSnapShot;
		++m_NbSnapShot;

		CAssert.Check(m_CurrentSnapShot <= CReplay.es_MaxSnapShot);
		CAssert.Check(CByteBuffer.m_StreamingOffset <= iSize);

		// The next snapshot starts right after the bytes actually written.
		m_OffSet[m_CurrentSnapShot] = m_OffSet[m_CurrentSnapShot-1] + CByteBuffer.m_StreamingOffset;
	}

	/// <summary>Add sound to snapshot</summary>
	internal void AddSoundToSnapShot(ESoundTe Num, Int32 Pan, Int32 SubNum, Float Volume)
	{
		// Nothing is recorded while a replay plays.
		if(m_Playing)
			return;

		if (m_SoundInStack >= es_MaxSoundPerShot)
			return;

		CReplay.SSound Sound = m_SoundStack[m_SoundInStack++];

		Sound.Num	= (Byte)Num;
		Sound.SubNum	= (Byte)SubNum;
		Sound.Pan	= (Int16)Pan;
		// A negative volume is stored as 255 and replays as -1; otherwise 0 to 1 maps to 0 to 254,
		// so 0.5 becomes floor(127.5) = 127 and replays as 0.5.
		Sound.Volume	= (Byte)(Volume < 0f ? 255f : Mathf.Floor(Volume * 254.0f + 0.5f));
	}

	/// <summary>Restored an old snapShot</summary>
	internal void RestoreSnapShot(Int32 Frame = -1, Float Speed = 0f)
	{
		Bool OrignalBackup = false;
		// -1 selects the last written snapshot, the Backup one, and forces a jump with full player
		// data.
		if (Frame == -1)
		{
			Frame = m_CurrentSnapShot - 1;
			m_JumpedInTime = true;
			OrignalBackup = true;
		}

		CAssert.Check((UInt32)(Frame) < m_MaxCurrentSnapShot);
		Frame = Mathf.Clamp(Frame, 0, m_MaxCurrentSnapShot - 1);
		CCourt Court = CGameTe.m_Court;

		// Point times are rebuilt from the frame index rather than stored.
		Court.m_OverallPointTime = Frame * CGameSys.m_SecondByFrame;
		Court.m_PointTime = Frame * CGameTe.m_SecondByFrame;

		CByteBuffer.SetBaseOffset(m_OffSet[Frame]);
		CByteBuffer.SetStreamingOffset(0);

		m_HeadDirectionCalculated = m_Data.GetByte(0, true);
		Court.m_Ball.m_GoSide.Set((m_HeadDirectionCalculated & 0x10) != 0 ? 1 : (m_HeadDirectionCalculated & 0x20) != 0 ? -1 : 0);
		Court.m_Ball.m_Net = (CBall.ENet)((m_HeadDirectionCalculated >> 6) & 3);

		m_SkippedFrame = m_Data.GetBool(0, true);
		Bool order = m_Data.GetBool(0, true);
		Int32 Nb = m_Data.GetByte(0, true);

		for (Int32 i = 0; i < Nb; i++)
		{
			m_LoadedSound.Load(m_Data);

			// Every sound is read to keep the stream in step, but played only above speed 0.25 and
			// not for the Backup snapshot.
			if (Speed > 0.25f && Frame != m_CurrentSnapShot - 1)
			{
				CGameTe.PlaySound(
					(ESoundTe)(m_LoadedSound.Num),
					m_LoadedSound.Pan, true, 0,
					m_LoadedSound.SubNum,
					m_LoadedSound.Volume == 255 ? -1.0f : m_LoadedSound.Volume / 254.0f);
			}
		}

		for(Int32 i = 0; i < CReplay.es_NbJudgeToAnim; i++)
		{
			Int32 Judge = i >= 5 ? i + 3 : i;
			CSpriteState Sprite = Court.m_SpriteState[Judge];

			CReplay.SSpriteState.Load(m_Data, Sprite);

			if (Sprite.m_Anim == EAnimation.es_None)
				continue;

			CAnim3D Anim = CGameTe.m_Court.m_NpcAnim[CSpriteState.GetNpcAnimIndex(Sprite.m_Anim)];
			// The recorded time is played as a fraction of the animation length.
			Court.m_LineJudgeAnimator[Judge].PlayDirectNormalized(Sprite.m_Anim, Sprite.m_CurrentTime.GetFloatChecked() / Anim.m_TotalTime, 0);

			// For the first three judges, the judge 5 slots higher plays the opposite animation at
			// the same time.
			if (i <= 2)
			{
				Judge += 5;
				EAnimation EAnim = CCourt.GetOppAnim(Sprite.m_Anim);

				Anim = CGameTe.m_Court.m_NpcAnim[CSpriteState.GetNpcAnimIndex(EAnim)];

				Court.m_LineJudgeAnimator[Judge].PlayDirectNormalized(EAnim, Sprite.m_CurrentTime.GetFloatChecked() / Anim.m_TotalTime, 0);
			}
		}

		if (Court.m_ChairUmpireHead != null)
		{
			CReplay.SChairUmpire.Load(m_Data, Court.m_ChairUmpireHead);
		}

		Int32 k = 0;
		for (Int32 i = 0; i < 4; i++)
		{
			CPlayer Player = Court.m_Player[i];

			if (Player.m_Info.Soul == ESoul.e_None)
				continue;

			CReplay.SPlayer.Load(m_Data, Player);

			// Side follows the sign of y: positive is side 1, otherwise -1.
			Player.m_Side.Set(Player.y > 0 ? 1 : -1);
			Player.SetPosAng(-1, true);

			// These branches follow the ones in SaveSnapShot, with m_SkippedFrame as read from
			// this snapshot's header.
			if (m_SkippedFrame || OrignalBackup)
			{
				if (order || OrignalBackup)
				{
					Player.m_Animator.m_Animator.enabled = Player.m_SkinMeshLayer.m_Animator.m_Animator.enabled = true;

					CPlayerInitialAnimState.Load(m_Data, Player);

					if (OrignalBackup)
						CReplay.SPlayerAnim.Load(m_Data, Player);
				}

				m_PlayerAnimStart[i].Load(m_Data, Player);
				if (OrignalBackup)
					m_PlayerAnimStart[i].Restore(Player);

				// When stopped, animators advance one frame and the pose is finished and stored as
				// both new and previous, so the still frame shows the restored pose.
				if (m_CurrentSpeed == 0f)
				{
					Player.m_Animator.Update(CGameSys.m_SecondByFrame);

					if (Player.m_SkinMeshLayer.m_Animator.m_CurrentAnim != EAnimation.es_None)
					{
						Player.m_SkinMeshLayer.m_Animator.Update(CGameSys.m_SecondByFrame);
						Player.m_SkinMeshLayer.Mix(false);
					}

					Player.m_DontInterpolateNextFrame = true;

					Player.AfterAnim(true);

					Player.SaveNew();
					Player.SavePrevious();
				}
				else if (OrignalBackup || m_JumpedInTime)
				{
					Player.m_DontInterpolateNextFrame = true;
				}
				else
				{
					Player.SavePrevious();
				}
			}
			else
			{
				if (m_SkippedPoint) // Stop animator
				{
					Player.m_Animator.m_Animator.enabled = Player.m_SkinMeshLayer.m_Animator.m_Animator.enabled = false;
				}
				CReplay.SPlayerAnim.Load(m_Data, Player);

				if (m_CurrentSpeed == 0f)
					Player.AfterAnim(false);

				// After a jump the pose becomes both new and previous, so nothing blends from the
				// old position.
				if (!m_JumpedInTime)
					Player.SaveBoth();
				else
				{
					Player.SaveNew();
					Player.SavePrevious();
				}

			}

			++k;
		}

		CAssert.Check(k == m_NbPlayer);

		CBall Ball = Court.m_Ball;

		CReplay.SBall.Load(m_Data, Ball);
		// Ball speed is not stored; it is rebuilt from the last two positions over the step time.
		Ball.m_Speed = (Ball.m_Pos - Ball.m_Previous[0].Pos) / Ball.m_StepTime;

		CReplay.SCrowd.Load(m_Data, m_JumpedInTime);

		m_JumpedInTime = false;
	}

	/// <summary>
	/// Speeds picked by replay keys and stepped through by UpdateSpeed; index 4 stops, index 8 is
	/// normal speed.
	/// </summary>
	static readonly Float[]			m_Speed = { -2f, -1f, -0.5f, -0.25f, 0f, 0.125f, 0.25f, 0.5f, 1f, 2f };

	/// <summary>SpriteState</summary>
	internal class SSpriteState
	{
		internal static Int32 GetSize()
		{
			// Animation id and a time fraction, one byte each.
			return sizeof(SByte) + sizeof(Byte);
		}

		/// <summary>Save sprite state</summary>
		/// <param name="Buf">Buffer</param>
		/// <param name="State">State</param>
		internal static void Save(CByteBuffer Buf, CSpriteState State)
		{
			CAssert.Check(State.m_Anim != EAnimation.es_None);

			CAnim3D    Anim;
			EAnimation CurAnim              =  State.m_Anim;
			Float      CurrentTime          = State.m_CurrentTime.GetFloatChecked();

			// A negative time with a previous animation is stored as the end of that previous
			// animation.
			if (CurrentTime < 0f && State.m_PrevAnim != EAnimation.es_None)
			{
				CurAnim = State.m_PrevAnim;

				Anim  =  CGameTe.m_Court.m_NpcAnim[CSpriteState.GetNpcAnimIndex(CurAnim)];

				CurrentTime =  Anim.m_TotalTime;
			}
			else
			{
				Anim  =  CGameTe.m_Court.m_NpcAnim[CSpriteState.GetNpcAnimIndex(CurAnim)];
			}

			Buf.SetSByte(  (SByte)  ( CurAnim ),      0, true );
			// The fraction of the animation played goes to 0 to 255: half becomes 127.95, written
			// as 127.
			Buf.SetByte ( (Byte)(Mathf.Clamp01( CurrentTime / Anim.m_TotalTime ) * 255.9f), 0, true );
		}

		/// <summary>Load sprite state</summary>
		/// <param name="Buf">Buffer</param>
		/// <param name="State">State</param>
		internal static void Load(CByteBuffer Buf, CSpriteState State)
		{
			State.m_Anim = (EAnimation)(Buf.GetSByte(0, true));
			CAssert.Check(State.m_Anim != EAnimation.es_None);

			CAnim3D Anim 		     =  CGameTe.m_Court.m_NpcAnim[((Int32)(State.m_Anim)) - (Int32)(EAnimation.e_NpcAnim)];

			// Byte 255 loads as total time minus 0.001, so a loaded time stays below the end.
			State.m_CurrentTime = CTooFloat.NewChecked(Buf.GetByte(0, true) * (Anim.m_TotalTime - 0.001f) / 255.0f);
		}
	}

	/// <summary>Bone current positions</summary>
	internal class CBonePosition
	{
		internal static Int32 GetSize()
		{
			// Matches SavePosShort: three shorts.
			return 3 * sizeof(Int16);
		}
	}

	/// <summary>Bone current rotations</summary>
	internal class CBoneRotation
	{
		internal static Int32 GetSize()
		{
			// Matches SaveQuaternion: four shorts.
			return 4 * sizeof(Int16);
		}
	}

	/// <summary>Player current data</summary>
	internal class SPlayer
	{
		internal static Int32 GetSize()
		{
			// Position as in SavePosTF plus one short of rotation.
			return SPointTF.GetSize() + sizeof(Int16);
		}

		internal static void Save(CByteBuffer Buf, CPlayer p)
		{
			CReplay.SavePosTF(Buf, p.m_Pos);
			// Rotation is stored in quarter units; Load divides by 4.
			Buf.SetShort((p.m_Rotation * 4).GetInt(), 0, true);
		}

		internal static void Load(CByteBuffer Buf, CPlayer p)
		{
			p.m_Pos = CReplay.LoadPosTF(Buf);
			p.m_Rotation = CTF.Fi(Buf.GetShort(0, true)) / 4;
		}
	}

	/// <summary>Current Player Skin Bone states</summary>
	internal class SPlayerAnim
	{
		private const Int32	es_NbBonePosition		= 6;

		/// <summary>
		/// With this scale a short holds bone offsets in steps of 0.0001 and up to about ±3.27.
		/// </summary>
		private const Float	es_BonePosScale			= 10000.0f;


		internal static Int32 GetSize(CSkinEntity Ent)
		{
			// Counts every bone from 1 up to m_1stSkinMesh, while Save writes only those with
			// m_RecordForReplay, so this is an upper bound.
			return  CBonePosition.GetSize() * es_NbBonePosition
				+ CBoneRotation.GetSize() * (Ent.m_1stSkinMesh - 1);
		}

		/// <summary>Get bone by index</summary>
		internal static CSkinEntity.CBone GetPosBone(CPlayer p, Int32 i)
		{
			// Fixed order of the six bones whose local positions are stored; Save and Load both
			// use it.
			switch (i)
			{
				case 0: return p.m_pBoneBase;
				case 1: return p.m_pBoneRacket;
				case 2: return p.m_pBoneLegLeft;
				case 3: return p.m_pBoneLegRight;
				case 4: return p.GetRacketBone();
				case 5: return p.m_pBonePelvis;
				default: return p.m_pBoneBase;
			}
		}

		/// <summary>Save player anim</summary>
		/// <param name="Buf">Buffer</param>
		/// <param name="p">Player</param>
		internal static void Save(CByteBuffer Buf, CPlayer p)
		{
			for (Int32 i = 0; i < es_NbBonePosition; i++)
			{
				CReplay.SavePosShort(Buf, GetPosBone(p, i).m_Transform.localPosition, es_BonePosScale);
			}

			// Bone 0 is skipped; Load must see the same m_RecordForReplay flags to stay in step
			// with the bytes.
			for (Int32 i = 1; i < p.m_1stSkinMesh; i++)
			{
				CSkinEntity.CBone B = p.m_BoneList[i];
				if (B.m_RecordForReplay)
				{
					CReplay.SaveQuaternion(Buf, p.m_BoneList[i].m_Transform.localRotation);
				}
			}
		}

		/// <summary>Load player anim</summary>
		/// <param name="Buf">Buffer</param>
		/// <param name="p">Player</param>
		/// <param name="InterpolationCoeff">Interpolation previous/current</param>
		internal static void Load(CByteBuffer Buf, CPlayer p, Float InterpolationCoeff = -1f)
		{
			// Bone position
			for (Int32 i = 0; i < es_NbBonePosition; i++)
			{
				CSkinEntity.CBone bone = GetPosBone(p, i);

				Vector3 pos = CReplay.LoadPosShort(Buf, 0.0001f);

				// A coefficient of 0 or more blends from the current pose; the default -1 sets the
				// loaded value directly.
				if (InterpolationCoeff >= 0f)
					bone.m_Transform.localPosition = Vector3.Lerp(bone.m_Transform.localPosition, pos, InterpolationCoeff);
				else
					bone.m_Transform.localPosition = pos;
			}

			for (Int32 i = 1; i < p.m_1stSkinMesh; i++)
			{
				CSkinEntity.CBone bone = p.m_BoneList[i];

				if (bone.m_RecordForReplay)
				{
					UnityEngine.Quaternion quat = CReplay.LoadQuaternion(Buf);
					if (InterpolationCoeff >= 0f)
						bone.m_Transform.localRotation = UnityEngine.Quaternion.Lerp(bone.m_Transform.localRotation, quat, InterpolationCoeff);
					else
						bone.m_Transform.localRotation = quat;
				}
			}
		}
	}

	/// <summary>Initial State of player animation</summary>
	internal class CPlayerInitialAnimState
	{
		const Float es_Scale = 32767.0f;

		internal static Int32 GetSize()
		{
			// Per slot an animation id and a time short for two slots, plus the phase, the mix
			// coefficient and the IK data.
			return 1 * sizeof(Byte) + (sizeof(Byte) + sizeof(Int16)) * 2 + sizeof(Int16) + CPlayer.SPersistentIK.GetSize();
		}

		internal static void Save(CByteBuffer Buf, CPlayer p)
		{
			// Save animation state
			// 1st sprite then leg
			for (Int32 i = 0; i < 2; i++)
			{
				// Slot 0 takes the leg state when a leg animation is set, else the sprite state;
				// slot 1 takes the other one. Slot 0 pairs with the main animator and slot 1 with
				// the skin-mesh layer animator.
				CSpriteState State =  (i == 1 && p.m_LegState.m_Anim != EAnimation.es_None) || (i == 0 && p.m_LegState.m_Anim == EAnimation.es_None) ? p.m_SpriteState : p.m_LegState;
				CAnimator Animator = i == 0 ? p.m_Animator : p.m_SkinMeshLayer.m_Animator;

				Buf.SetSByte( (SByte)( State.m_Anim ), 0, true );

				if (State.m_Anim != EAnimation.es_None)
				{
					Float currentTime;

					// Uses the Unity animator's time when the object is active and playing this
					// animation; otherwise divides the state time by the animation length.
					if (p.m_Obj.activeSelf && State.m_Anim == Animator.m_CurrentAnim)
					{
						currentTime = Animator.GetCurrentTime(true);
					}
					else
					{
						currentTime = State.m_CurrentTime.GetFloatChecked() / p.m_Anim[(Int32)State.m_Anim].m_TotalTime;
					}

					// The time fraction times 32767 as a short: 0.5 becomes 16383.
					Buf.SetShort( (Int16)( (currentTime) * es_Scale ),   0, true);
				}
			}

			Buf.SetByte( (Byte)  ( p.m_SkinMeshLayer.m_Phase ),   0, true);

			Buf.SetShort( (Int16)( (p.m_SkinMeshLayer.m_MixCoeff * es_Scale)),  0, true);

			p.m_IK.Save(Buf, p);
		}

		internal static void Load(CByteBuffer Buf, CPlayer p)
		{
			for (Int32 i = 0; i < 2; i++)
			{
				CAnimator Animator = i == 0 ? p.m_Animator : p.m_SkinMeshLayer.m_Animator;
				Animator.m_CurrentAnim = (EAnimation)(Buf.GetSByte(0, true));

				if (Animator.m_CurrentAnim != EAnimation.es_None)
				{
					Int16 compressed =  Buf.GetShort(0, true);
					// Playback starts one frame earlier than recorded: with a length of 1 second
					// and a 1/60 second frame, 0.5 becomes about 0.4833.
					Float delta      = CGameSys.m_SecondByFrame / p.m_Anim[(Int32)Animator.m_CurrentAnim].m_TotalTime;
					Float normalized = compressed / es_Scale - delta;

					Animator.m_Animator.Play(CPlayer.m_AnimNameHash[(Int32)Animator.m_CurrentAnim], 0, normalized);
				}
			}

			p.m_SkinMeshLayer.m_Phase = (CSkinMeshLayer.EPhase)(Buf.GetByte(0, true));
			p.m_SkinMeshLayer.m_MixCoeff = Buf.GetShort(0, true) / es_Scale;

			p.m_IK.Load(Buf, p);
		}
	}

	/// <summary>Initial State of player animation</summary>
	internal class CPlayerAnimStart
	{
		internal EAnimation		m_LegAnim;

		internal short			m_RotCoeff;

		internal sbyte			m_NbFrameToStrike;
		internal sbyte			m_Striking;
		internal sbyte			m_TooFarOfBallOnX;

		internal SPointTF		m_BallPosOnImpact;
		internal SPointTF		m_FuturePlayerPos;

		internal CTooFloat		m_RacketLeft;
		internal CTooFloat		m_RacketRight;
		internal short			m_SquarredRunSpeed;

		internal CAnimStart[]	m_Start = CArray.New<CAnimStart>(2, true);

		internal static Int32 GetSize(CPlayer p)
		{
			// Fixed part of the record; the conditional nine shorts cover impact position, future
			// position, both racket values and run speed.
			Int32 s = sizeof(Byte) + sizeof(Int16) + sizeof(SByte) * 3 + (sizeof(Byte) + sizeof(Int16) * 2) + sizeof(Int16);

			s += sizeof(Byte) + sizeof(Int16);

			if (p.m_NbFrameToStrike != -125)
			{
				s += sizeof(Int16) * 9;
			}

			return s;
		}

		internal void Set(CPlayer p)
		{
			CCourt Court = CGameTe.m_Court;
			// True during the early service phases, below 3.
			Bool in_service = (Court.m_GameState == EGameState.e_GS_Service && (Int32)(Court.m_ServicePhase) < 3);
			m_LegAnim = p.m_LegState.m_Anim;

			if (!in_service || p.m_SpriteState.m_AnimStart.m_Anim != EAnimation.es_None)
			{
				// During early service the sprite start is copied only when it holds an animation;
				// otherwise the previous value stays.
				m_Start[0].CopyFrom(p.m_SpriteState.m_AnimStart);
			}

			if (m_LegAnim != EAnimation.es_None)
			{
				if (!in_service || p.m_LegState.m_Anim != EAnimation.es_None)
				{
					m_Start[1].CopyFrom(p.m_LegState.m_AnimStart);
				}
			}

			// Stored times 10000 and restored times 0.0001.
			m_RotCoeff = (Int16)(p.m_RotCoeff * 10000.0f);

			// Capped at 127 to fit the sbyte.
			m_NbFrameToStrike = (SByte)(UnityEngine.Mathf.Min(127, p.m_NbFrameToStrike));
			m_Striking = (SByte)(p.m_Striking);

			m_TooFarOfBallOnX = (SByte)(CToo.Index(p.m_IK.m_TooFarOfBallOnX));

			if (p.m_NbFrameToStrike != -125)
			{
				// Ball position at the step where the strike is due.
				m_BallPosOnImpact = Court.m_Ball.GetStep(m_NbFrameToStrike, true).Pos;

				m_RacketLeft = p.m_RacketLeft;
				m_RacketRight = p.m_RacketRight;

				m_SquarredRunSpeed = (Int16)(p.m_Inertia.SquaredNorm().GetInt());

				// The future position is computed only with more than 2 frames to strike, and Save
				// and Load test the same.
				if (p.m_NbFrameToStrike > 2)
				{
					p.GetFuturePos(out m_FuturePlayerPos, (p.m_NbFrameToStrike - 1) * CGameTe.m_SecondByFrame, false);
				}
			}
		}

		/// <summary>Restore anim start state</summary>
		internal void Restore(CPlayer p)
		{
			p.m_LegState.m_Anim = m_LegAnim;

			// The sprite start is always copied back; the leg start only when a leg animation is
			// set.
			p.m_SpriteState.m_AnimStart.CopyFrom(m_Start[0]);

			if (m_LegAnim != EAnimation.es_None)
			{
				p.m_LegState.m_AnimStart.CopyFrom(m_Start[1]);
			}

			p.m_RotCoeff            = m_RotCoeff * 0.0001f;

			p.m_NbFrameToStrike     = m_NbFrameToStrike;
			p.m_Striking            = (EStrikePhase)(m_Striking);

			p.m_IK.m_TooFarOfBallOnX =  m_TooFarOfBallOnX != 0;
		}

		internal void Save(CByteBuffer Buf)
		{
			Buf.SetSByte( (SByte)(m_LegAnim), 0, true );

			// low float precision but it not really an issue
			Buf.SetShort(m_RotCoeff, 0, true );

			// Player animation
			for (Int32 n = m_LegAnim != EAnimation.es_None ? 2 : 1, i = 0; i < n; i++)
			{
				CAnimStart o = m_Start[i];

				Buf.SetSByte( (SByte)(o.m_Anim), 0, true );
				if (o.m_Anim != EAnimation.es_None)
				{
					// Elapsed time from the animation start to the previous frame, added to the
					// start time stored in thousandths; Load scales by 0.001.
					Float timeOffset = (CGameTe.m_CurrentTime - CGameTe.m_TimeByFrame - o.m_GameTime).GetFloatChecked();

					Buf.SetShort( (Int16)( (o.m_Time * 1000.0f) + timeOffset ), 0, true );
					Buf.SetBool( o.m_Blend, 0, true);
				}

				// Current speed is written even when the slot has no animation.
				Buf.SetShort( (Int16)( o.m_CurrentSpeed * 1000.0f ), 0, true );
			}

			Buf.SetSByte (m_NbFrameToStrike,    0, true );
			Buf.SetSByte (m_Striking,           0, true );
			Buf.SetSByte (m_TooFarOfBallOnX,    0, true );

			if (m_NbFrameToStrike != -125)
			{
				// Fixed-point values shifted by es_WorldDec into shorts; Load shifts them back.
				Buf.SetShort( (Int32)  ( m_BallPosOnImpact.x.m_f >> es_WorldDec ),   0, true );
				Buf.SetShort( (Int32)  ( m_BallPosOnImpact.y.m_f >> es_WorldDec ),   0, true );
				Buf.SetShort( (Int32)  ( m_BallPosOnImpact.z.m_f >> es_WorldDec ),   0, true );

				if (m_NbFrameToStrike > 2)
				{
					Buf.SetShort( (Int32)  ( m_FuturePlayerPos.x.m_f >> es_WorldDec ),   0, true );
					Buf.SetShort( (Int32)  ( m_FuturePlayerPos.y.m_f >> es_WorldDec ),   0, true );
					Buf.SetShort( (Int32)  ( m_FuturePlayerPos.z.m_f >> es_WorldDec ),   0, true );
				}

				Buf.SetShort( (Int16)  ( m_RacketLeft.m_f >> es_WorldDec ),   0, true );
				Buf.SetShort( (Int16)  ( m_RacketRight.m_f >> es_WorldDec ),   0, true );

				Buf.SetShort( m_SquarredRunSpeed, 0, true );
			}
		}

		internal void Load(CByteBuffer Buf, CPlayer p)
		{
			m_LegAnim = (EAnimation)(Buf.GetSByte(0, true));
			m_RotCoeff = Buf.GetShort(0, true);
			p.m_RotCoeff = m_RotCoeff * 0.0001f;

			for (Int32 n = m_LegAnim != EAnimation.es_None ? 2 : 1, i = 0; i < n; i++)
			{
				CAnimStart o = m_Start[i];

				o.m_Anim = (EAnimation)(Buf.GetSByte(0, true));

				if (o.m_Anim != EAnimation.es_None)
				{
					o.m_Time = Buf.GetShort(0, true) * 0.001f;
					o.m_Blend = Buf.GetBool(0, true);
				}

				o.m_CurrentSpeed = Buf.GetShort(0, true) * 0.001f;

				// Start time is reset to now, so the loaded start time counts from the moment of
				// restore.
				o.m_GameTime = CGameTe.m_Court.GetUnifiedTime();
			}

			m_NbFrameToStrike = Buf.GetSByte(0, true);
			m_Striking        = Buf.GetSByte(0, true);
			m_TooFarOfBallOnX = Buf.GetSByte(0, true);

			if (m_NbFrameToStrike != -125)
			{
				m_BallPosOnImpact.x.m_f = (Int64)(Buf.GetShort(0, true)) << es_WorldDec;
				m_BallPosOnImpact.y.m_f = (Int64)(Buf.GetShort(0, true)) << es_WorldDec;
				m_BallPosOnImpact.z.m_f = (Int64)(Buf.GetShort(0, true)) << es_WorldDec;

				if (m_NbFrameToStrike > 2)
				{
					m_FuturePlayerPos.x.m_f = (Int64)(Buf.GetShort(0, true)) << es_WorldDec;
					m_FuturePlayerPos.y.m_f = (Int64)(Buf.GetShort(0, true)) << es_WorldDec;
					m_FuturePlayerPos.z.m_f = (Int64)(Buf.GetShort(0, true)) << es_WorldDec;
				}

				m_RacketLeft.m_f = (Int64)(Buf.GetShort(0, true)) << es_WorldDec;
				m_RacketRight.m_f = (Int64)(Buf.GetShort(0, true)) << es_WorldDec;

				m_SquarredRunSpeed = Buf.GetShort(0, true);
			}

			// The loaded values go straight into the player, then Unity animation is refreshed.
			Restore(p);

			p.AnimateUnity(true);
		}
	}

	/// <summary>Ball current data</summary>
	internal class SBall
	{
		const Single es_SpinAxisScale = 200.0f;
		const Single es_TraceScale = 100.0f;

		internal static Int32 GetSize()
		{
			// Upper bound that also covers the optional trace and origin sections.
			Int32 s = CBall.SPrevious.GetSize() * 4 + sizeof(Int16) * 8 + CPositionF.GetSize() + sizeof(Byte) * 8;

			s += (sizeof(Byte) + sizeof(Int16)) + sizeof(Int16) * 2;

			return s;
		}

		internal static void Save(CByteBuffer Buf, CBall Ball)
		{
			CReplay.SavePosTF(Buf, Ball.m_Pos);
			CReplay.SaveQuaternion(Buf, Ball.m_Quaternion);
			CReplay.SavePosShort(Buf, Ball.m_SpinAxis, es_SpinAxisScale);

			// Trace position and length are stored only when not previewing; Load always clears
			// m_TracePreview.
			Buf.SetBool(Ball.m_TracePreview, 0, true);

			if (!Ball.m_TracePreview)
			{
				CReplay.SavePosTF(Buf, Ball.m_TracePos);

				Buf.SetShort(UnityEngine.Mathf.RoundToInt(Ball.m_Trace * es_TraceScale), 0, true);
			}

			// Three previous states, each with position, rotation and spin axis, read back in the
			// same order.
			for (Int32 i = 0; i < 3; i++)
			{
				CBall.SPrevious P = Ball.m_Previous[i];

				CReplay.SavePosTF(Buf, P.Pos);
				CReplay.SaveQuaternion(Buf, P.Quat);
				CReplay.SavePosShort(Buf, P.SpinAxis, es_SpinAxisScale);
			}

			// The step is capped at 255 in a byte; the origin is stored only at step 0, so Load
			// sees the same test.
			Buf.SetByte(UnityEngine.Mathf.Min(255, Ball.m_CurrentStep), 0, true);

			if (Ball.m_CurrentStep == 0)
			{
				Buf.SetShort((Int32)(Ball.m_Origin.x.m_f >> es_WorldDec), 0, true );
				Buf.SetShort((Int32)(Ball.m_Origin.y.m_f >> es_WorldDec), 0, true );
				Buf.SetShort((Int32)(Ball.m_Origin.z.m_f >> es_WorldDec), 0, true );
			}
		}

		internal static void Load(CByteBuffer Buf, CBall Ball)
		{
			Ball.m_Pos        = CReplay.LoadPosTF(Buf);
			Ball.m_Quaternion = CReplay.LoadQuaternion(Buf);
			// 0.005 is the reciprocal of es_SpinAxisScale.
			Ball.m_SpinAxis   = CReplay.LoadPosShort(Buf, 0.005f);

			Ball.m_TracePreview = false;

			if (!Buf.GetBool(0, true))
			{
				Ball.m_TracePos = CReplay.LoadPosTF(Buf);

				Ball.m_Trace = Buf.GetShort(0, true) / es_TraceScale;
			}

			for (Int32 i = 0; i < 3; i++)
			{
				CBall.SPrevious P = Ball.m_Previous[i];

				P.Pos      = CReplay.LoadPosTF(Buf);
				P.Quat     = CReplay.LoadQuaternion(Buf);
				P.SpinAxis = CReplay.LoadPosShort(Buf, 0.005f);
			}

			Ball.m_CurrentStep = Buf.GetByte(0, true);
			// Ball time is rebuilt as step count times seconds per frame.
			Ball.m_Time = Ball.m_CurrentStep * CGameTe.m_SecondByFrame;

			if (Ball.m_CurrentStep == 0)
			{
				Ball.m_Origin.x.m_f = (Int64)(Buf.GetShort(0, true))     << es_WorldDec;
				Ball.m_Origin.y.m_f = (Int64)(Buf.GetShort(0, true))     << es_WorldDec;
				Ball.m_Origin.z.m_f = (Int64)(Buf.GetShort(0, true))     << es_WorldDec;
			}
		}
	}

	/// <summary>Sound state</summary>
	internal class SSound
	{
		internal Byte		Num;
		internal Byte		SubNum;
		internal Byte		Volume;
		internal Int16		Pan;

		internal static Int32 GetSize()
		{
			// Five bytes: three bytes and the pan short, written in the order Num, SubNum, Volume,
			// Pan.
			return 3 * sizeof(Byte) + sizeof(Int16);
		}

		internal void Save(CByteBuffer Buf)
		{
			Buf.SetByte(this.Num, 0, true);
			Buf.SetByte(this.SubNum, 0, true);
			Buf.SetByte(this.Volume, 0, true);
			Buf.SetShort(this.Pan, 0, true);
		}

		internal void Load(CByteBuffer Buf)
		{
			Num 		= Buf.GetByte(0, true);
			SubNum 		= Buf.GetByte(0, true);
			Volume 		= Buf.GetByte(0, true);
			Pan			= Buf.GetShort(0, true);
		}
	}

	/// <summary>Chair Umpire state</summary>
	internal class SChairUmpire
	{
		const Float es_Scale = 50.0f;

		internal static Int32 GetSize()
		{
			return sizeof (Int16) * 2;
		}

		internal static void Save(CByteBuffer Buf, UnityEngine.Transform Trans)
		{
			UnityEngine.Vector3 np = Trans.localEulerAngles;

			// Z and y Euler angles times 50: 90 degrees becomes 4500; x is not stored and loads as
			// 0.
			Buf.SetShort((Int16)(np.z * es_Scale), 0, true );
			Buf.SetShort((Int16)(np.y * es_Scale), 0, true );
		}

		internal static void Load(CByteBuffer Buf, UnityEngine.Transform Trans)
		{
			UnityEngine.Vector3 np;

			np.z =                Buf.GetShort(0, true) / es_Scale;
			np.y =                Buf.GetShort(0, true) / es_Scale;
			np.x =                  0;

			Trans.localEulerAngles = np;
		}
	}

	/// <summary>Crowd state</summary>
	internal class SCrowd
	{
		const Float es_SpeedScale = 80.0f;

		internal static Int32 GetSize()
		{
			// One applause-speed byte plus, for 8 crowd members, a sprite state and a speed byte;
			// the extra byte is counted in the size only.
			return sizeof(Byte) * 2 + ( CReplay.SSpriteState.GetSize() + sizeof(Byte) ) * 8;
		}

		internal static void Save(CByteBuffer Buf)
		{
			CCourt Court = CGameTe.m_Court;
			CStadium Stadium = Court.m_Stadium;

			if (Stadium.m_Applauding)
			{
				// Applause speed times 100, at least 1, so only the non-applauding case writes 0;
				// Load passes the byte times 0.01 to SetApplauding and then tests m_Applauding.
				Buf.SetByte((Byte)UnityEngine.Mathf.Max(1f, Stadium.m_ApplaudingSpeed * 100.0f), 0, true );

				for (Int32 i = 0; i < 8; i++)
				{
					CSpriteState o = Court.m_SpriteState[10 + i];

					CReplay.SSpriteState.Save(Buf, o);

					// Per-member speed times 80 in a byte; Load divides by 80.
					Buf.SetByte((Byte)(o.m_AnimStart.m_CurrentSpeed * es_SpeedScale), 0, true );
				}
			}
			else
			{
				Buf.SetByte((Byte)0, 0, true );
			}
		}

		internal static void Load(CByteBuffer Buf, Bool JumpedInTime)
		{
			CCourt Court = CGameTe.m_Court;
			CStadium Stadium = Court.m_Stadium;

			Stadium.SetApplauding(Buf.GetByte(0, true ) * 0.01f, true );

			// Without applause, all 8 members go to the idle animation at time 0.
			for (Int32 i = 0; i < 8; i++)
			{
				CSpriteState o = Court.m_SpriteState[10 + i];
				CCrowdAnimator c = Court.m_CrowdAnimator[i];

				EAnimation Anim;
				Float CurrentTime;

				if (Stadium.m_Applauding)
				{
					CReplay.SSpriteState.Load(Buf, o);

					Anim        =  o.m_Anim;
					CurrentTime = o.m_CurrentTime.GetFloatChecked();

					c.SetSpeed(Buf.GetByte(0, true) / es_SpeedScale, EAnimation.es_None);
				}
				else
				{
					Anim = EAnimation.e_NpcAnim_CrowdIdle;
					CurrentTime = 0f;
				}

				Float  duree =  Court.m_NpcAnim[CSpriteState.GetNpcAnimIndex(Anim)].m_TotalTime;

				if (c != null && c.m_Obj.activeInHierarchy)
				{
					// A new animation jumps straight to its time after a jump in time, otherwise
					// it goes through PlayNormalized.
					if (Anim != c.m_CurrentAnim)
					{
						if (JumpedInTime)
						{
							c.PlayDirectNormalized (Anim,  CurrentTime / duree, 0);
						}
						else
						{
							c.PlayNormalized(
								Court.m_NpcAnim,
								Anim,
								CurrentTime / duree,
								EAnimation.e_NpcAnim_1st,
								true,
								0);
						}
					}
					else
					{
						if (Anim != EAnimation.e_NpcAnim_CrowdIdle)
						{
							// Same animation: it is only resynced when it drifts more than 0.045
							// seconds from the recorded time.
							Float     delta = CurrentTime - c.GetCurrentTime(true) * duree;

							if (Mathf.Abs(delta) > 0.045f)
							{
								c.PlayDirectNormalized( Anim, CurrentTime / duree, 0);
							}
						}
					}
				}
			}
		}
	}

	//!< Player backup to restore
	private class CPlayerBak
	{
		/// <summary>
		/// Filled per court slot by PerfectBackup(false) and written back by PerfectBackup(true).
		/// </summary>
		internal SPointTF		m_Position			= default(SPointTF);
		internal CTooFloat		m_Rotation;
		internal CTooFloat		m_SpriteState_AnimStart_GameTime;
		internal CTooFloat		m_LegState_AnimStart_GameTime;
		internal CPlayer.SPersistentIK		m_PersistentIK;
		internal Int32			m_NbFrameToStrike;
		internal EStrikePhase	m_Striking;
		internal UnityEngine.Quaternion	m_SkinMeshLayerRotation;
		internal CTooFloat		m_RacketLeft;
		internal CTooFloat		m_RacketRight;

		internal CSide			m_Side			= new CSide();
	}

	private class CBallBak
	{
		/// <summary>
		/// Ball and point timing saved by PerfectBackup(false) and written back by
		/// PerfectBackup(true).
		/// </summary>
		internal CBall.SPrevious	State		= new CBall.SPrevious();
		internal CBall.SPrevious	PrevState	= new CBall.SPrevious();
		internal SPointTF			m_Speed		= default(SPointTF);
		internal Float				m_OverallPointTime;
		internal SPointTF			m_Origin	= default(SPointTF);
		internal Int32				m_CurrentStep;
		internal CTooFloat			m_Time;
		internal CTooFloat			m_PointTime;
		internal CBall.ENet			m_Net;
	}
}
