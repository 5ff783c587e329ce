/*
 * Moves one camera each call: it saves the camera's previous state, then sets its position,
 * angles, zoom and scroll from the camera mode, zoom and follow settings held in CGameTe. Ball
 * mode chases the ball from behind its motion. The subjective and third-person modes place the
 * camera at a chosen player's head and aim at the ball, keeping the smoothed angles on that player
 * in m_SubjectiveAngX and m_SubjectiveAngY. Every other mode first picks the court end to view; a
 * 3D stadium then fits players and the ball by view-space direction bounds, while the other
 * stadium mode projects them into a 640x480 zone that becomes zoom and scroll. State kept between
 * calls lives in m_CamAutoPlayer, m_LastDemoSkip, m_CamCapDir and m_ZoneMinMax.
 */
using System;
using UnityEngine;

internal partial class CCourt
{
	/// <summary>
	/// Updates Cam in place. OppositeSplitScreen marks the second view of a split screen, which
	/// swaps the player or court end that each follow mode selects.
	/// </summary>
	internal void ComputeZoomedScrolling(CCamTe Cam, bool OppositeSplitScreen = false)
	{
		int i;
		float projX;
		float projY;
		// Both values are keep-fractions: later steps move by 1 minus the value, or lerp toward
		// the previous value by it, so 0.96 closes 4% of the gap per call.
		float angSmooth = 0.96f;
		float zoomSmooth = 0.96f;
		Cam.SavePrevious();
		ECameraMode cameraMode = (ECameraMode)(int)CGameTe.m_pCameraMode.GetValue();
		// A negative zoom setting is treated as 0.
		float zoomFactor = Mathf.Max(0f, (float)CGameTe.m_pCameraZoom.GetValue());
		Cam.m_FollowMode = (EFollowMode)(int)CGameTe.m_pCamFollowMode.GetValue();
		Vector3 ballPos = CTF.GetVec3(this.m_Ball.m_Pos);
		// Without a split screen this becomes the first human player's index; otherwise, or if no
		// player is human, it stays 0.
		this.m_CamAutoPlayer = 0;
		if (this.m_SplitScreen == CCourt.ESplitScreen.e_No)
		{
			for (i = 0; i < CGameSys.m_MaxPlayers; i++)
			{
				if (this.m_Player[i].m_Info.Soul == ESoul.e_Human)
				{
					this.m_CamAutoPlayer = i;
					break;
				}
			}
		}
		// During a demo skip only the first call of the run moves the camera, and it uses fixed
		// mode. Later calls return here because m_LastDemoSkip still holds a skip value, until
		// m_SkippingTo goes back to None.
		if (CGameTe.m_SkippingTo != ESkippingDemoPlay.e_SDP_None)
		{
			if (this.m_LastDemoSkip != ESkippingDemoPlay.e_SDP_None)
			{
				return;
			}
			cameraMode = ECameraMode.e_Fixed;
		}
		this.m_LastDemoSkip = CGameTe.m_SkippingTo;
		if (cameraMode == ECameraMode.e_Ball)
		{
			Vector3 target = default(Vector3);
			Vector3 targetAng = default(Vector3);
			// The camera chases along the reverse of the ball's velocity; a zero speed is replaced
			// in the next block.
			Vector3 dir = -CTF.GetVec3(this.m_Ball.m_Speed);
			float dist = dir.magnitude;
			dir /= dist;
			// For a still ball, the direction runs from the ball to the current camera position,
			// with y and z swapped back into court order (z as height).
			if (dist == 0f)
			{
				target = Cam.m_Pos;
				CToo.Swap<float>(ref target.y, ref target.z);
				dir = target - ballPos;
				dist = dir.magnitude;
				dir /= dist;
			}
			// If the camera also sits exactly on the ball, no direction exists and the fixed
			// angles in the else branch are used.
			if (dist != 0f)
			{
				// The clamped distance is quartered, so the target sits 100 to 1250 units behind
				// the ball; a speed of 2000 gives 500.
				dist = Mathf.Clamp(dist, 400f, 5000f);
				target = ballPos + dir * dist * 0.25f;
				// Keeps the target within x ±600, y ±1400 and at least 100 high, then swaps into
				// camera order, where index 1 is height.
				target.x = Mathf.Clamp(target.x, -600f, 600f);
				target.y = Mathf.Clamp(target.y, -1400f, 1400f);
				target.z = Mathf.Max(100f, target.z);
				CToo.Swap<float>(ref target.y, ref target.z);
				for (i = 0; i < 3; i++)
				{
					// Height eases in at 2.5% per call, the other axes at 5%.
					float rate = (i == 1) ? 0.025f : 0.05f;
					Cam.m_Pos[i] = Mathf.Lerp(Cam.m_Pos[i], target[i], rate);
				}
				// Angles come from the smoothed position, not the target, so the camera looks at
				// the ball from where it really is: yaw from the horizontal components and pitch
				// from the asin of the height component.
				target = Cam.m_Pos;
				CToo.Swap<float>(ref target.y, ref target.z);
				dir = target - ballPos;
				dir.Normalize();
				targetAng.y = -Mathf.Atan2(-dir.x, -dir.y);
				targetAng.x = -Mathf.Asin(dir.z);
			}
			else
			{
				targetAng.x = 0f;
				targetAng.y = ((this.m_Ball.m_GoSide > 0) ? 0f : 3.14159274f);
			}
			targetAng.z = 0f;
			for (i = 0; i < 3; i++)
			{
				// Wraps the difference into ±π so the turn takes the short way: current 3.0 and
				// target -3.0 give -6.0, wrapped to +0.283, of which 15% is applied before
				// SignedModulo wraps the angle by 2π.
				float delta = targetAng[i] - Cam.m_Ang[i];
				if (delta > 3.14159274f)
				{
					delta = -(6.28318548f - delta);
				}
				else if (delta < -3.14159274f)
				{
					delta = 6.28318548f + delta;
				}
				Cam.m_Ang[i] = CMath.SignedModulo(Cam.m_Ang[i] + delta * 0.15f, 6.28318548f);
			}
		}
		else
		{
			// Covers e_Subjective and the modes after it, including e_3rdPerson.
			if (cameraMode >= ECameraMode.e_Subjective)
			{
				float angSign = 1f;
				Vector3 lookTarget = ballPos;
				if (cameraMode == ECameraMode.e_Subjective)
				{
					zoomFactor = 1f - zoomFactor;
				}
				else
				{
					zoomFactor = 1f - Cam.m_Aperture;
				}
				Vector3 aim = default(Vector3);
				int playerNum;
				if (this.m_SplitScreen == CCourt.ESplitScreen.e_OppSide)
				{
					// In an opposite-side split, view 0 follows player 0 and view 1 follows player
					// 1.
					playerNum = (OppositeSplitScreen ? 1 : 0);
				}
				else if (this.m_SplitScreen == CCourt.ESplitScreen.e_No || !OppositeSplitScreen)
				{
					if (Cam.m_FollowMode == EFollowMode.e_FM_Player1)
					{
						playerNum = 0;
					}
					else if (Cam.m_FollowMode == EFollowMode.e_FM_Player2)
					{
						playerNum = 1;
					}
					else
					{
						playerNum = this.m_CamAutoPlayer;
						// In a networked co-op double, a remote followed player is replaced by a
						// local partner; (n + 2) & 3 maps 0↔2 and 1↔3.
						if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress && this.CoopDouble() && this.m_Player[playerNum].m_Distant && !this.m_Player[playerNum + 2 & 3].m_Distant)
						{
							playerNum = (playerNum + 2 & 3);
						}
					}
				}
				else if (Cam.m_FollowMode == EFollowMode.e_FM_Player1)
				{
					playerNum = 1;
				}
				else if (Cam.m_FollowMode == EFollowMode.e_FM_Player2)
				{
					playerNum = 0;
				}
				else
				{
					playerNum = (OppositeSplitScreen ? 1 : 0);
					if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress && this.CoopDouble() && this.m_Player[playerNum].m_Distant && !this.m_Player[playerNum + 2 & 3].m_Distant)
					{
						playerNum = (playerNum + 2 & 3);
					}
				}
				CPlayer player = this.m_Player[playerNum];
				// The aim point starts in the player's head bone, offset by es_Net_PoleWidth
				// scaled by m_ScaleFromBaseHeight.
				player.GetPointInBone(player.m_pBoneHead, new SPointTF(CTF.m_0, es_Net_PoleWidth * player.m_ScaleFromBaseHeight, CTF.m_0), out aim);
				if (player.m_SpriteState.m_Anim == EAnimation.e_NbStrike)
				{
					aim.x = player.x.GetFloatChecked();
				}
				// angSign mirrors the yaw formula for the player on the positive side.
				if (player.m_Side > 0)
				{
					angSign = -1f;
				}
				if (cameraMode == ECameraMode.e_3rdPerson)
				{
					// Third person raises the point by 150 per unit of m_Height and pulls it back
					// by 200 + 450 × zoomFactor along the player's side; zoomFactor 0.5 gives 425.
					aim.z += Cam.m_Height * 150f;
					float offset = 200f + 450f * zoomFactor;
					aim.y += offset * player.m_Side;
					// These shifts apply only while the ball is live, with under two rebounds and
					// not hidden.
					if (this.m_Ball.m_NbRebound < 2 && !this.m_Ball.m_Hidden)
					{
						// A ball more than 50 units past the player on its own side puts the
						// camera at the ball's y plus 1.5 × offset + 200, clamped to ±2000.
						if (this.m_Ball.y * player.m_Side > player.y * player.m_Side + 50)
						{
							offset = Mathf.Clamp(this.m_Ball.y.GetFloatChecked() + (offset * 1.5f + 200f) * player.m_Side, -2000f, 2000f);
							aim.y = offset;
						}
						else if (this.m_Ball.z > 300 && this.m_GameState != EGameState.e_GS_Service)
						{
							aim.y += offset * 0.5f * player.m_Side;
						}
						else if (this.m_GameState == EGameState.e_GS_Service && Mathf.Abs(aim.y) < 1439f && this.m_DoubleTeam[player.m_Num & 1] && player.m_Num != this.m_Returner && player.m_Num != this.m_Server)
						{
							aim.y = 1439f * player.m_Side;
						}
					}
				}
				// m_Translation shifts the camera sideways by 200 units per step, mirrored by
				// side.
				aim.x -= (float)(Cam.m_Translation * player.m_Side) * 200f;
				CToo.Swap<float>(ref aim.y, ref aim.z);
				// camTarget keeps the point in camera order. In third person the look direction is
				// then taken from the camera's current depth instead of the target's, before being
				// swapped back and subtracted from the ball.
				Vector3 camTarget = aim;
				if (cameraMode == ECameraMode.e_3rdPerson)
				{
					aim.z = Cam.m_Pos.z;
				}
				CToo.Swap<float>(ref aim.y, ref aim.z);
				aim = lookTarget - aim;
				CToo.Swap<float>(ref aim.y, ref aim.z);
				aim.Normalize();
				float smooth = (cameraMode == ECameraMode.e_3rdPerson) ? 0.15f : es_MarkZf;
				// With a dead or hidden ball the camera looks straight along its own end (aim z =
				// -side) and turns slowly.
				if (this.m_Ball.m_NbRebound >= 2 || this.m_Ball.m_Hidden)
				{
					aim.y = (aim.x = 0f);
					aim.z = (float)(-(float)player.m_Side);
					smooth = 0.025f;
				}
				else if (player.m_Striking == EStrikePhase.e_After)
				{
					smooth = 0.075f;
				}
				float targetAngX = 0f;
				float angle = -Mathf.Atan2(aim.x, -aim.z * player.m_Side) * angSign;
				if (cameraMode == ECameraMode.e_3rdPerson)
				{
					// Target pitch is -(10 + 10 × m_Height) degrees in radians, scaled by 1 - 0.5
					// × zoomFactor; m_Height 0.5 with zoomFactor 0 gives -15°, about -0.262 rad.
					// Yaw is clamped to ±60°.
					targetAngX = -(10f + Cam.m_Height * 10f) * 3.14159274f / 180f * (1f - zoomFactor * 0.5f);
					angle = Mathf.Clamp(angle, -1.04719758f, 1.04719758f);
				}
				// The smoothed yaw is stored on the player, so it carries over between calls and
				// is kept apart for each player.
				player.m_SubjectiveAngY = Mathf.Lerp(player.m_SubjectiveAngY, angle, smooth);
				Cam.m_Ang.y = player.m_SubjectiveAngY;
				angle = Mathf.Asin(aim.y);
				if (cameraMode == ECameraMode.e_3rdPerson)
				{
					// Third-person pitch never goes below -30°.
					angle = Mathf.Max(-0.5235988f, angle);
					if (this.m_Ball.m_NbRebound < 2 && !this.m_Ball.m_Hidden && !CGameTe.m_Replay.m_Playing)
					{
						// In a live rally outside replays, pitch moves at 0.15 when the target
						// exceeds the current pitch by at least a quarter of the vertical
						// half-FOV, and at 0.05 otherwise.
						smooth = ((angle - player.m_SubjectiveAngX < Cam.m_HalfFov[1] * 0.25f) ? 0.05f : 0.15f);
					}
					else
					{
						smooth = 0.01f;
					}
				}
				player.m_SubjectiveAngX = Mathf.Lerp(player.m_SubjectiveAngX, angle, smooth);
				Cam.m_Ang.x = player.m_SubjectiveAngX;
				// MoveTowards toward 0 cuts the yaw's size by at most maxDelta (30° outside third
				// person). The π turn for the positive side comes after this.
				float maxDelta = (cameraMode == ECameraMode.e_3rdPerson) ? (Cam.m_HalfFov[0] * es_NonDecalHeight) : 0.5235988f;
				Cam.m_Ang.y = Mathf.MoveTowards(Cam.m_Ang.y, 0f, maxDelta);
				if (player.m_Side > 0)
				{
					Cam.m_Ang.y = Cam.m_Ang.y - 3.14159274f;
				}
				maxDelta = ((cameraMode == ECameraMode.e_3rdPerson) ? (Cam.m_HalfFov[1] * es_NonDecalHeight) : 0.34906587f);
				if (cameraMode == ECameraMode.e_3rdPerson)
				{
					// Both values are negative here, so subtracting the larger one widens the
					// pitch allowance.
					if (Cam.m_Ang.x < 0f)
					{
						maxDelta -= Mathf.Max(targetAngX, Cam.m_Ang.x);
					}
					if (this.m_Ball.m_NbRebound < 2 && !this.m_Ball.m_Hidden && !CGameTe.m_Replay.m_Playing)
					{
						smooth = 0.1f;
					}
					else
					{
						smooth = 0.03f;
					}
					for (i = 0; i < 3; i++)
					{
						// x follows at 0.1 per call; the other axes use the rally-dependent rate.
						float rate = (i == 0) ? 0.1f : smooth;
						Cam.m_Pos[i] = Mathf.Lerp(Cam.m_Pos[i], camTarget[i], rate);
					}
					// The near clip plane is at least 0.25 and grows by 0.01 per unit of |z| past
					// 1950; |z| = 2000 gives 0.5.
					Cam.m_UnityCam.nearClipPlane = Mathf.Max(0.25f, 0.01f * (Mathf.Abs(Cam.m_Pos.z) - 1950f));
				}
				else
				{
					for (i = 0; i < 3; i++)
					{
						// In subjective mode height (index 1) follows at 0.75.
						float rate = (i == 1) ? 0.75f : es_MarkZf;
						Cam.m_Pos[i] = Mathf.Lerp(Cam.m_Pos[i], camTarget[i], rate);
					}
				}
				Cam.m_Ang.x = Mathf.MoveTowards(Cam.m_Ang.x, targetAngX, maxDelta);
				// m_Side is set from the sign of the target's depth.
				Cam.m_Side.Set((camTarget.z > 0f) ? -1 : 1);
			}
			else
			{
				if (cameraMode == ECameraMode.e_StaticZoom)
				{
					zoomFactor = 1f;
				}
				// Zoom tracking is on in replays, or outside service when the state is before
				// e_GS_Pause or the match is training.
				bool zoomActive = CGameTe.m_Replay.m_Playing || (this.m_GameState != EGameState.e_GS_Service && (this.m_GameState < EGameState.e_GS_Pause || this.m_Match == (int)EMatch.e_Training));
				// Dynamic modes can start earlier: always with e_BeforeServe, or once the ball is
				// thrown with e_DuringServe.
				if (cameraMode >= ECameraMode.e_DynamicLow)
				{
					EZoomStart zoomStart = (EZoomStart)(int)CGameTe.m_pZoomStart.GetValue();
					if (zoomStart == EZoomStart.e_BeforeServe || (zoomStart == EZoomStart.e_DuringServe && this.m_GameState == EGameState.e_GS_Service && this.m_ServicePhase >= EServicePhase.e_Thrown))
					{
						zoomActive = true;
					}
				}
				// playerNum -1 means the follow mode fixes a court end in side instead of
				// following a player.
				int playerNum = -1;
				float side = 0f;
				if (this.m_SplitScreen == CCourt.ESplitScreen.e_OppSide)
				{
					playerNum = (OppositeSplitScreen ? 1 : 0);
				}
				else if (this.m_SplitScreen == CCourt.ESplitScreen.e_No || !OppositeSplitScreen)
				{
					if (Cam.m_FollowMode == EFollowMode.e_FM_Player1)
					{
						playerNum = 0;
					}
					else if (Cam.m_FollowMode == EFollowMode.e_FM_Player2)
					{
						playerNum = 1;
					}
					else if (Cam.m_FollowMode == EFollowMode.e_FM_Auto)
					{
						playerNum = this.m_CamAutoPlayer;
					}
					else if (Cam.m_FollowMode == EFollowMode.e_FM_NormalEnds)
					{
						side = 1f;
					}
					else
					{
						side = -1f;
					}
				}
				else if (Cam.m_FollowMode == EFollowMode.e_FM_Player1)
				{
					playerNum = 1;
				}
				else if (Cam.m_FollowMode == EFollowMode.e_FM_Player2)
				{
					playerNum = 0;
				}
				else if (Cam.m_FollowMode == EFollowMode.e_FM_Auto)
				{
					playerNum = (OppositeSplitScreen ? 1 : 0);
				}
				else if (Cam.m_FollowMode == EFollowMode.e_FM_NormalEnds)
				{
					side = -1f;
				}
				else
				{
					side = 1f;
				}
				if (playerNum != -1)
				{
					CPlayer followed = this.m_Player[playerNum];
					// A followed player puts the camera on the end opposite to that player's
					// m_Side.
					side = (float)(-(float)followed.m_Side);
				}
				side *= this.m_CamMulSide;
				// The camera depth keeps its size and takes the sign of -side.
				Cam.m_Pos.z = -Mathf.Abs(Cam.m_Pos.z) * side;
				// A yaw more than 90° from the base heading of that end (0 or π) is reset to it.
				if (side > 0f)
				{
					if (Mathf.Abs(Cam.m_Ang.y) > 1.57079637f)
					{
						Cam.m_Ang.y = 0f;
					}
				}
				else if (Mathf.Abs(Cam.m_Ang.y - 3.14159274f) > 1.57079637f)
				{
					Cam.m_Ang.y = 3.14159274f;
				}
				Cam.m_Side.Set((int)side);
				if (this.m_Stadium.m_Mode == EStadiumMode.e_3d)
				{
					float nearestY = 0f;
					Vector3 lookDir = new Vector3(0f, 0f, 0f);
					Vector3 minDir = new Vector3(10f, 10f, 10f);
					Vector3 maxDir = new Vector3(-10f, -10f, -10f);
					Vector3 viewPos = default(Vector3);
					Vector3 planeDir = default(Vector3);
					Vector3 worldPos = default(Vector3);
					if (side < 0f)
					{
						// Yaw is worked out relative to the end's base heading; the π is added
						// back at the end of this branch.
						Cam.m_Ang.y = Cam.m_Ang.y - 3.14159274f;
					}
					// Camera x tracks the player among 0 and 1 whose m_Side has the opposite sign
					// to side, unless that end holds a doubles team.
					if (cameraMode >= ECameraMode.e_Scrolling && !this.m_DoubleTeam[(side < 0f) ? 1 : 0])
					{
						// With aperture 0.5 and height 0.25, the ratio is 0.375 and the pull 150,
						// so a player at x 400 becomes 250 and the goal is 93.75 plus translation
						// × side, approached at 5% per call.
						float followRatio = 0.75f * Mathf.Max(Cam.m_Aperture, (0.25f - Cam.m_Height) * 4f);
						float centerPull = 300f * Mathf.Max(0f, 1f - Cam.m_Aperture);
						float playerX;
						if ((float)this.m_Player[0].m_Side * side < 0f)
						{
							playerX = this.m_Player[0].x.GetFloatChecked();
						}
						else
						{
							playerX = this.m_Player[1].x.GetFloatChecked();
						}
						playerX = Mathf.MoveTowards(playerX, 0f, centerPull);
						Cam.m_Pos.x = Mathf.Lerp(Cam.m_Pos.x, playerX * followRatio + (float)Cam.m_Translation * side, 0.05f);
					}
					else
					{
						Cam.m_Pos.x = Mathf.Lerp(Cam.m_Pos.x, (float)Cam.m_Translation * side, 0.05f);
					}
					// Builds the view: translate by -position, then yaw 0 or 180°, then tilt by
					// m_BaseAngX converted to degrees.
					Matrix4x4 view = CMath.MatrixRotationY((side < 0f) ? 180f : 0f);
					Matrix4x4 tilt = CMath.MatrixRotationX(Cam.m_BaseAngX * 57.29578f);
					view = tilt * view;
					view *= Matrix4x4.Translate(-Cam.m_Pos);
					// Each non-computer player widens the bounds. minDir starts at 10 and maxDir
					// at -10, so the first sample sets both. Each bound is a normalised view-space
					// component, the sine of an angle off the view axis.
					for (i = 0; i < 4; i++)
					{
						CPlayer player = this.m_Player[i];
						if (player.m_Info.Soul != ESoul.e_Computer)
						{
							if (CGameTe.m_Replay.m_Playing)
							{
								worldPos = CTF.GetVec3(player.m_Pos);
							}
							else
							{
								SPointTF futurePos;
								player.GetFuturePos(out futurePos, CTF.Pc(50), true);
								worldPos = CTF.GetVec3(futurePos);
							}
							worldPos.z = 0f;
							// The point's height is m_Talent[33] for players on the matching end,
							// or for far players when the camera is high enough.
							if (player.m_Side * side > 0f || (Mathf.Abs(Cam.m_Pos.z) * es_MouseAimZ < CMath.Abs(player.y).GetInt() && Cam.m_Pos.y > (player.m_Talent[33] << 1).GetInt()))
							{
								worldPos.z = player.m_Talent[33].GetFloatChecked();
							}
							// The depth used is never nearer the net than the player's current y.
							if (player.m_Side < 0)
							{
								worldPos.y = Mathf.Min(worldPos.y, player.y.GetFloatChecked());
							}
							else
							{
								worldPos.y = Mathf.Max(worldPos.y, player.y.GetFloatChecked());
							}
							CToo.Swap<float>(ref worldPos.y, ref worldPos.z);
							viewPos = view.MultiplyPoint3x4(worldPos);
							planeDir.x = viewPos.x;
							planeDir.y = 0f;
							planeDir.z = viewPos.z;
							planeDir.Normalize();
							minDir.x = Mathf.Min(minDir.x, planeDir.x);
							maxDir.x = Mathf.Max(maxDir.x, planeDir.x);
							planeDir.x = 0f;
							planeDir.y = viewPos.y;
							planeDir.z = viewPos.z;
							planeDir.Normalize();
							minDir.y = Mathf.Min(minDir.y, planeDir.y);
							maxDir.y = Mathf.Max(maxDir.y, planeDir.y);
							// Players at the other end set nearestY and add their unit direction
							// to lookDir.
							if (player.m_Side * side < 0f)
							{
								nearestY = Mathf.Min(player.y.GetFloatChecked() * side, nearestY);
								viewPos.Normalize();
								lookDir += viewPos;
							}
						}
					}
					if (!this.m_Ball.m_Hidden)
					{
						lookDir.Normalize();
						// The ball is sampled es_CameraTimeAhead ahead. Past m_GroundTime the time
						// is made relative to the bounce and afterBounce is passed.
						CTooFloat aheadTime = this.m_Ball.m_Time + es_CameraTimeAhead;
						bool afterBounce = aheadTime >= this.m_Ball.m_GroundTime;
						if (afterBounce)
						{
							aheadTime -= this.m_Ball.m_GroundTime;
						}
						for (i = 0; i < 2; i++)
						{
							// Pass 0 uses the predicted position unless the ball is dead or a
							// replay plays; ballSample 2 marks the current position and ends the
							// loop, and a failed prediction (0) adds nothing.
							int ballSample = 1;
							if (this.m_Ball.m_NbRebound >= 2 || CGameTe.m_Replay.m_Playing || i != 0)
							{
								ballSample = 2;
								worldPos = CTF.GetVec3(this.m_Ball.m_Pos);
							}
							else
							{
								SPointTF ballFuture;
								ballSample = (this.m_Ball.GetPos(aheadTime, out ballFuture, afterBounce, false) ? 1 : 0);
								if (ballSample != 0)
								{
									worldPos = CTF.GetVec3(ballFuture);
								}
							}
							if (ballSample != 0)
							{
								worldPos.x = Mathf.Clamp(worldPos.x, -800f, 800f);
								worldPos.y = Mathf.Clamp(worldPos.y, -1800f, 1800f);
								worldPos.z = Mathf.Max(0f, worldPos.z);
								CToo.Swap<float>(ref worldPos.y, ref worldPos.z);
								viewPos = view.MultiplyPoint3x4(worldPos);
								planeDir.x = 0f;
								planeDir.y = viewPos.y;
								planeDir.z = viewPos.z;
								planeDir.Normalize();
								// A sample widens the bounds only if it is current or the ball is
								// beyond es_MinSideDistToRotate past the nearest player, and in
								// either case only while the ball heads toward m_GoSide or
								// m_GoSide is 0.
								if (ballSample == 2 || this.m_Ball.y.GetFloatChecked() * side < nearestY - es_MinSideDistToRotate)
								{
									if (planeDir.y > -Cam.m_SinHalfFov[1] || this.m_Ball.m_NbRebound <= 2)
									{
										if (this.m_Ball.m_GoSide == 0 || this.m_Ball.m_GoSide * this.m_Ball.m_Speed.y.GetFloatChecked() > 0f)
										{
											if (this.m_Ball.y.GetFloatChecked() * side < nearestY - es_MinSideDistToRotate)
											{
												zoomSmooth = 0.92f;
											}
											minDir.y = Mathf.Min(minDir.y, planeDir.y);
											maxDir.y = Mathf.Max(maxDir.y, planeDir.y);
											planeDir.x = viewPos.x;
											planeDir.y = 0f;
											planeDir.z = viewPos.z;
											planeDir.Normalize();
											minDir.x = Mathf.Min(minDir.x, planeDir.x);
											maxDir.x = Mathf.Max(maxDir.x, planeDir.x);
										}
									}
								}
								if (i == 0)
								{
									// The predicted ball direction is blended 50/50 into lookDir.
									float weight = 0.5f;
									viewPos.Normalize();
									lookDir = viewPos * weight + lookDir * (1f - weight);
								}
							}
							if (ballSample == 2)
							{
								break;
							}
						}
					}
					if (this.m_Ball.m_NbRebound >= 2)
					{
						angSmooth = (zoomSmooth = 0.985f);
					}
					else if (this.m_GameState == EGameState.e_GS_Rally || this.m_Match == (int)EMatch.e_Training || zoomActive)
					{
						if (this.m_Ball.OnReturnOfServe())
						{
							zoomSmooth = 0.985f;
						}
					}
					else
					{
						// Outside rallies, training and zoom tracking, the view eases out to full
						// unzoom.
						angSmooth = (zoomSmooth = 0.98f);
						zoomFactor = 1f;
					}
					if (cameraMode >= ECameraMode.e_DynamicZoom)
					{
						float zoomSetting = CGameTe.m_pCameraZoom.GetFloat();
						for (i = 0; i < 2; i++)
						{
							// Widens the bounds by m_MaxSinUnZoom × setting × 0.5, with the lower
							// vertical bound widened by half that; 0.4 and 1 give +0.2 above, -0.2
							// left and -0.1 below.
							float unzoom = Cam.m_MaxSinUnZoom[i] * zoomSetting * 0.5f;
							maxDir[i] = Mathf.Min(1f, maxDir[i] + unzoom);
							if (i == 1)
							{
								unzoom *= 0.5f;
							}
							minDir[i] = Mathf.Max(-1f, minDir[i] - unzoom);
						}
					}
					this.m_CamCapDir[1] = Cam.m_MaxSinUnZoom[1];
					// Horizontal caps widen by |m_Translation| / 800.
					this.m_CamCapDir[0] = Cam.m_MaxSinUnZoom[0] + Mathf.Abs((float)Cam.m_Translation) / 800f;
					for (i = 0; i < 2; i++)
					{
						minDir[i] = Mathf.Max(minDir[i], -this.m_CamCapDir[i]);
						maxDir[i] = Mathf.Min(maxDir[i], this.m_CamCapDir[i]);
					}
					// When not zooming and the translation is small, the bounds are widened to at
					// least the half-FOV sines.
					if (!zoomActive && Mathf.Abs(Cam.m_Translation) < es_MinSideDistToRotate)
					{
						this.m_CamCapDir[1] = Cam.m_SinHalfFov[1];
						this.m_CamCapDir[0] = Cam.m_SinHalfFov[0] + Mathf.Abs((float)Cam.m_Translation) / 800f;
						for (i = 0; i < 2; i++)
						{
							minDir[i] = Mathf.Min(minDir[i], -this.m_CamCapDir[i]);
							maxDir[i] = Mathf.Max(maxDir[i], this.m_CamCapDir[i]);
						}
					}
					if (cameraMode > ECameraMode.e_Scrolling)
					{
						// Turns the bounds into a center angle and half-angle per axis; the zoom
						// needed is 0.5 / (focal × tan(half)). A half-angle of 0.3 rad with focal
						// 1 gives about 1.62, and the x zoom includes the aspect ratio.
						float upper = Mathf.Asin(maxDir.y);
						float centerY = (Mathf.Asin(minDir.y) + upper) * 0.5f;
						float halfY = upper - centerY;
						float tanY = Mathf.Max(0.01f, Mathf.Tan(halfY));
						float zoomY = 0.5f / (Cam.m_Focal * tanY);
						upper = Mathf.Asin(maxDir.x);
						float centerX = (Mathf.Asin(minDir.x) + upper) * 0.5f;
						float halfX = upper - centerX;
						float tanX = Mathf.Max(0.01f, Mathf.Tan(halfX));
						float zoomX = Cam.m_AspectRatio * 0.5f / (Cam.m_Focal * tanX);
						if (cameraMode == ECameraMode.e_StaticZoom && zoomActive)
						{
							// Static zoom scales both zooms so the smaller equals the value chosen
							// between 0.75 × m_MaxUnzoom and 1.75 by the setting.
							zoomFactor = Mathf.Lerp(Cam.m_MaxUnzoom * 0.75f, 1.75f, 1f - CGameTe.m_pCameraZoom.GetFloat());
							if (zoomX < zoomY)
							{
								zoomFactor /= zoomX;
							}
							else
							{
								zoomFactor /= zoomY;
							}
							zoomX *= zoomFactor;
							zoomY *= zoomFactor;
						}
						if (cameraMode == ECameraMode.e_DynamicLow || cameraMode == ECameraMode.e_StaticZoom)
						{
							// The axis that ends up showing more than its bounds need moves its
							// center toward 0 by half the spare angle.
							if (zoomX < zoomY)
							{
								float correction = (Mathf.Atan(tanY * zoomY / zoomX) - halfY) * 0.5f;
								centerY = Mathf.MoveTowards(centerY, 0f, correction);
							}
							else
							{
								float correction = (Mathf.Atan(tanX * zoomX / zoomY) - halfX) * 0.5f;
								centerX = Mathf.MoveTowards(centerX, 0f, correction);
							}
						}
						zoomX = Mathf.Min(zoomX, zoomY);
						// The tighter zoom wins. Angles ease in twice as fast as the zoom.
						Cam.m_Zoom = Mathf.Lerp(Cam.m_Zoom, zoomX, 1f - zoomSmooth);
						Cam.m_Ang.x = Mathf.Lerp(Cam.m_Ang.x, centerY + Cam.m_BaseAngX, (1f - zoomSmooth) * 2f);
						Cam.m_Ang.y = Mathf.Lerp(Cam.m_Ang.y, -centerX, (1f - angSmooth) * 2f);
					}
					else
					{
						Cam.m_Zoom = 0.75f;
						Cam.m_Ang.x = Cam.m_BaseAngX;
						if (Mathf.Abs((float)Cam.m_Translation) > es_MinSideDistToRotate)
						{
							// Scrolling-only modes turn the yaw toward half of
							// atan2(m_Translation, camera height).
							float rotation = -Mathf.Atan2((float)Cam.m_Translation, Cam.m_Pos.y) * 0.5f;
							Cam.m_Ang.y = Mathf.Lerp(Cam.m_Ang.y, -rotation, (1f - angSmooth) * 2f);
						}
					}
					if (Mathf.Approximately(Cam.m_Zoom, 0.75f))
					{
						if (cameraMode == ECameraMode.e_Scrolling && lookDir.x != 0f)
						{
							lookDir.y = 0f;
							lookDir.Normalize();
							// Only the part of the look yaw beyond the horizontal half-FOV turns
							// the camera, capped by m_MaxUnZoomRotationY; -0.5 with a half-FOV of
							// 0.4 gives -0.1.
							float rotY = -Mathf.Asin(lookDir.x);
							if (rotY < 0f)
							{
								rotY = Mathf.Clamp(rotY + Cam.m_HalfFov[0], -Cam.m_MaxUnZoomRotationY, 0f);
							}
							else
							{
								rotY = Mathf.Clamp(rotY - Cam.m_HalfFov[0], 0f, Cam.m_MaxUnZoomRotationY);
							}
							Cam.m_Ang.y = Mathf.Lerp(Cam.m_Ang.y, rotY, 1f - angSmooth);
						}
						else if (Mathf.Abs((float)Cam.m_Translation) <= es_MinSideDistToRotate)
						{
							Cam.m_Ang.y = 0f;
						}
						if (cameraMode <= ECameraMode.e_Scrolling)
						{
							// Modes up to e_Scrolling take their zoom straight from the setting.
							Cam.m_Zoom = Mathf.Lerp(Cam.m_MaxUnzoom * 0.75f, 1.75f + Mathf.Abs(0.5f - Cam.m_Height), 1f - CGameTe.m_pCameraZoom.GetFloat());
						}
					}
					if (side < 0f)
					{
						Cam.m_Ang.y = Cam.m_Ang.y + 3.14159274f;
					}
				}
				else
				{
					// The left and top edges start beyond the right and bottom ones, so projected
					// points set them. yd starts at 0, so the bottom edge never goes below 0.
					this.m_ZoneMinMax.xl = 740f;
					this.m_ZoneMinMax.yu = 480f;
					this.m_ZoneMinMax.xr = -100f;
					this.m_ZoneMinMax.yd = 0f;
					this.m_ScreenZone.xl = -this.m_MaxScrollX;
					this.m_ScreenZone.xr = 640f + this.m_MaxScrollX;
					// 114.59156 is 2 × 57.29578, so the field of view is 2·atan(0.5/focal) in
					// degrees; focal 1 gives about 53.13°.
					Cam.m_UnityCam.fieldOfView = 114.59156f * Mathf.Atan(0.5f / Cam.m_Focal);
					Cam.m_UnityCam.ResetAspect();
					Cam.m_UnityCam.ResetProjectionMatrix();
					// When not zooming, the zone becomes the whole screen zone and smoothing slows
					// to 0.98.
					if (!zoomActive)
					{
						CPlayer returner = this.m_Player[this.m_Returner];
						SPointTF returnerPos;
						returner.GetFuturePos(out returnerPos, CTF.Pc(50), true);
						this.Projection(Cam, returnerPos.x.GetFloatChecked(), returnerPos.y.GetFloatChecked(), 0f, out projX, out projY);
						this.m_ZoneMinMax.CopyFrom(this.m_ScreenZone);
						angSmooth = (zoomSmooth = 0.98f);
					}
					else
					{
						float minY = 0f;
						for (i = 0; i < 4; i++)
						{
							CPlayer player = this.m_Player[i];
							if (player.m_Info.Soul != ESoul.e_Computer)
							{
								SPointTF playerPos;
								float height = 0f;
								if (player.m_Side * side > 0f || Mathf.Abs(Cam.m_Pos.z) < CMath.Abs(player.y).GetFloatChecked())
								{
									height = player.m_Talent[33].GetFloatChecked();
								}
								if (CGameTe.m_Replay.m_Playing)
								{
									playerPos = player.m_Pos;
								}
								else
								{
									player.GetFuturePos(out playerPos, CTF.Pc(50), true);
								}
								this.Projection(Cam, playerPos.x.GetFloatChecked(), playerPos.y.GetFloatChecked(), height, out projX, out projY);
								this.m_ZoneMinMax.xl = Mathf.Min(projX, this.m_ZoneMinMax.xl);
								this.m_ZoneMinMax.xr = Mathf.Max(projX, this.m_ZoneMinMax.xr);
								this.m_ZoneMinMax.yu = Mathf.Min(projY, this.m_ZoneMinMax.yu);
								// The bottom edge gets 15 × zoomFactor of margin below each
								// player.
								this.m_ZoneMinMax.yd = Mathf.Max(projY + 15f * zoomFactor, this.m_ZoneMinMax.yd);
								if (player.m_Side * side < 0f)
								{
									minY = Mathf.Min(player.y.GetFloatChecked() * side, minY);
								}
							}
						}
						if (!this.m_Ball.m_Hidden)
						{
							// Same ball sampling as the 3D path, with Pc(33) ahead. Only a ball
							// whose m_GoSide agrees in sign with its y speed counts, and it adds
							// 250 × zoomFactor below.
							CTooFloat ballTime = this.m_Ball.m_Time + CTF.Pc(33);
							bool afterBounce = ballTime >= this.m_Ball.m_GroundTime;
							Vector3 sampledPos = Vector3.zero;
							if (afterBounce)
							{
								ballTime -= this.m_Ball.m_GroundTime;
							}
							for (i = 0; i < 2; i++)
							{
								int ballSample = 1;
								if (this.m_Ball.m_NbRebound >= 2 || CGameTe.m_Replay.m_Playing || i != 0)
								{
									ballSample = 2;
									sampledPos = CTF.GetVec3(this.m_Ball.m_Pos);
								}
								else
								{
									SPointTF ballFuture;
									ballSample = (this.m_Ball.GetPos(ballTime, out ballFuture, afterBounce, false) ? 1 : 0);
									if (ballSample != 0)
									{
										sampledPos = CTF.GetVec3(ballFuture);
									}
								}
								if (ballSample != 0)
								{
									this.Projection(Cam, sampledPos.x, sampledPos.y, Mathf.Max(0f, sampledPos.z), out projX, out projY);
									if (ballSample == 2 || this.m_Ball.y.GetFloatChecked() * side < minY - es_MinSideDistToRotate)
									{
										if (projY < 480f || this.m_Ball.m_NbRebound <= 2)
										{
											if (this.m_Ball.m_GoSide * this.m_Ball.m_Speed.y > 0)
											{
												if (this.m_Ball.y.GetFloatChecked() * side < minY - es_MinSideDistToRotate)
												{
													zoomSmooth = 0.9f;
												}
												this.m_ZoneMinMax.xl = Mathf.Min(projX, this.m_ZoneMinMax.xl);
												this.m_ZoneMinMax.xr = Mathf.Max(projX, this.m_ZoneMinMax.xr);
												this.m_ZoneMinMax.yu = Mathf.Min(projY, this.m_ZoneMinMax.yu);
												this.m_ZoneMinMax.yd = Mathf.Max(projY + 250f * zoomFactor, this.m_ZoneMinMax.yd);
											}
										}
									}
								}
								if (ballSample == 2)
								{
									break;
								}
							}
						}
						if (this.m_GameState == EGameState.e_GS_Rally || this.m_Match == (int)EMatch.e_Training || zoomActive)
						{
							// Margins of 250 × zoomFactor at the sides, half that at the top and a
							// quarter at the bottom, then And with m_ScreenZone.
							this.m_ZoneMinMax.xl -= 250f * zoomFactor;
							this.m_ZoneMinMax.xr += 250f * zoomFactor;
							this.m_ZoneMinMax.yu -= 250f * zoomFactor * 0.5f;
							this.m_ZoneMinMax.yd += 250f * zoomFactor * 0.25f;
							this.m_ZoneMinMax.And(this.m_ScreenZone);
							if (this.m_Ball.OnReturnOfServe())
							{
								zoomSmooth = 0.985f;
							}
						}
						else
						{
							angSmooth = (zoomSmooth = 0.98f);
							this.m_ZoneMinMax.CopyFrom(this.m_ScreenZone);
						}
					}
					if (cameraMode >= ECameraMode.e_Scrolling)
					{
						// The previous scroll is converted back into 640x480 units, the inverse of
						// the scaling at the end of this block.
						float prevScrollX = Cam.m_ScrollX / (Cam.m_Zoom * 2f * m_ScaleU / 640f);
						float prevScrollY = Cam.m_ScrollY / (Cam.m_Zoom * 2f / 480f);
						// Zoom fits the zone into 640x480, treating a size under 1 as 1. The zone
						// is then re-centered on the screen center.
						float zoomX = 640f / Math.Max(1f, (float)(this.m_ZoneMinMax.xr - this.m_ZoneMinMax.xl));
						float zoomY = 480f / Math.Max(1f, (float)(this.m_ZoneMinMax.yd - this.m_ZoneMinMax.yu));
						this.m_ZoneMinMax.xl -= 320f;
						this.m_ZoneMinMax.xr -= 320f;
						this.m_ZoneMinMax.yu -= 240f;
						this.m_ZoneMinMax.yd -= 240f;
						if (cameraMode == ECameraMode.e_StaticZoom && zoomActive)
						{
							zoomFactor = Cam.m_MaxUnzoom + 0.75f * (1f - CGameTe.m_pCameraZoom.GetFloat());
							if (zoomX < zoomY)
							{
								zoomFactor /= zoomX;
							}
							else
							{
								zoomFactor /= zoomY;
							}
							zoomX *= zoomFactor;
							zoomY *= zoomFactor;
							this.m_ZoneMinMax.xl *= zoomFactor;
							this.m_ZoneMinMax.xr *= zoomFactor;
							this.m_ZoneMinMax.yu *= zoomFactor;
							this.m_ZoneMinMax.yd *= zoomFactor;
						}
						if (cameraMode == ECameraMode.e_DynamicLow || cameraMode == ECameraMode.e_StaticZoom || cameraMode == ECameraMode.e_Scrolling)
						{
							// The spare axis extends its nearer edge by up to |edge sum| so its
							// center moves toward 0; with yu -200 and yd 100 the bottom edge
							// grows.
							if (zoomX < zoomY)
							{
								float gap = Mathf.Abs(this.m_ZoneMinMax.yd + this.m_ZoneMinMax.yu);
								float shift = Mathf.Min(gap, (this.m_ZoneMinMax.yd - this.m_ZoneMinMax.yu) * (zoomY / zoomX - 1f) / zoomX);
								if (-this.m_ZoneMinMax.yu > this.m_ZoneMinMax.yd)
								{
									this.m_ZoneMinMax.yd += shift;
								}
								else
								{
									this.m_ZoneMinMax.yu -= shift;
								}
							}
							else
							{
								float gap = Mathf.Abs(this.m_ZoneMinMax.xr + this.m_ZoneMinMax.xl);
								float shift = Mathf.Min(gap, (this.m_ZoneMinMax.xr - this.m_ZoneMinMax.xl) * (zoomX / zoomY - 1f) / zoomY);
								if (-this.m_ZoneMinMax.xl > this.m_ZoneMinMax.xr)
								{
									this.m_ZoneMinMax.xr += shift;
								}
								else
								{
									this.m_ZoneMinMax.xl -= shift;
								}
								zoomX = zoomY;
							}
						}
						else
						{
							zoomX = Mathf.Min(zoomX, zoomY);
						}
						// Above e_Scrolling the new zoom keeps zoomSmooth of the old one;
						// otherwise the setting picks between m_MaxUnzoom and m_MaxZoom.
						Cam.m_Zoom = ((cameraMode > ECameraMode.e_Scrolling) ? Mathf.Lerp(zoomX, Cam.m_Zoom, zoomSmooth) : Mathf.Lerp(Cam.m_MaxUnzoom, Cam.m_MaxZoom, 1f - CGameTe.m_pCameraZoom.GetFloat()));
						bool scrollVertically = false;
						// Horizontal room grows with zoom: m_MaxUnzoom 1 at zoom 2 adds 160 to
						// m_MaxScrollX.
						float maxScrollX = this.m_MaxScrollX + 320f * (1f - Cam.m_MaxUnzoom / Cam.m_Zoom);
						float targetX = Mathf.Clamp((this.m_ZoneMinMax.xr + this.m_ZoneMinMax.xl) * 0.5f, -maxScrollX, maxScrollX);
						Cam.m_ScrollX = Mathf.Clamp(Mathf.Lerp(targetX, prevScrollX, angSmooth), -maxScrollX, maxScrollX);
						Cam.m_ScrollX *= Cam.m_Zoom * 2f * m_ScaleU / 640f;
						if (cameraMode > ECameraMode.e_Scrolling)
						{
							// Vertical scrolling needs zoom past m_MaxUnzoom by over 0.0005.
							// Otherwise the zoom snaps there, and only a full split screen with
							// zoomY over 1.0005 scrolls vertically.
							if (Cam.m_Zoom > Cam.m_MaxUnzoom + 0.0005f || zoomX > Cam.m_MaxUnzoom + 0.0005f)
							{
								scrollVertically = true;
							}
							else
							{
								Cam.m_Zoom = Cam.m_MaxUnzoom;
								if (this.m_SplitScreen == CCourt.ESplitScreen.e_Yes && zoomY > 1.0005f)
								{
									scrollVertically = true;
								}
							}
						}
						if (scrollVertically)
						{
							// Vertical room is 240 × (1 - 1/zoom), so zoom 2 gives ±120. A zone
							// too tall to fit pulls the target toward 0 by 120 per unit of
							// shortfall.
							float maxScrollY = 240f * (1f - 1f / Cam.m_Zoom);
							float targetY = Mathf.Clamp((this.m_ZoneMinMax.yd + this.m_ZoneMinMax.yu) * 0.5f, -maxScrollY, maxScrollY);
							if (zoomY < Cam.m_MaxUnzoom)
							{
								float pull = 120f * (Cam.m_MaxUnzoom - zoomY);
								targetY = Mathf.MoveTowards(targetY, 0f, pull);
							}
							Cam.m_ScrollY = Mathf.Clamp(Mathf.Lerp(targetY, prevScrollY, zoomSmooth), -maxScrollY, maxScrollY);
							Cam.m_ScrollY *= Cam.m_Zoom * 2f / 480f;
						}
						else
						{
							Cam.m_ScrollY = 0f;
						}
					}
					else
					{
						// Below e_Scrolling no scrolling occurs and the zoom comes from the
						// setting alone.
						Cam.m_Zoom = Mathf.Lerp(Cam.m_MaxUnzoom, Cam.m_MaxZoom, 1f - CGameTe.m_pCameraZoom.GetFloat());
						Cam.m_ScrollY = (Cam.m_ScrollX = 0f);
					}
				}
			}
		}
	}
}
