/*
 * Builds a player's strike geometry and loads its animations. ComputeStrikeSweetSpot puts the
 * skinned model at a neutral origin. It takes racket sweet spots, racket ends and off-hand ball
 * points for the 11 strike animations, either from per-animation tables or by sampling bones, and
 * derives reach and height limits from them. Unless it returns early, it then restores the saved
 * pose. InitAnim fills the shared m_AnimList once, GetAnimInfo searches it by name, and
 * LoadAllAnim calls InitAnim before choosing and loading each slot's custom variant with its
 * acceleration companion. The remaining helpers set clip looping, the shadow mode and weight
 * ranges from height.
 */
using UnityEngine;

internal partial class CPlayer : CSkinEntity {

	internal void ComputeStrikeSweetSpot ()
	{
		// Position, rotation, side and both animation states are saved because the method moves
		// the player to the origin and plays strike poses on the live animator; they are copied
		// back near the end.
		CTooFloat savedX = x;
		CTooFloat savedY = y;
		CTooFloat savedZ = z;
		CTooFloat savedRotation = m_Rotation;
		int savedSide = ((int) m_Side);
		m_AnimStateBak.CopyFrom(m_SpriteState);
		m_LegAnimStateBak.CopyFrom(m_LegState);
		// Defaults scaled by the player's height ratio, kept when sampling never overwrites them;
		// with m_ScaleFromBaseHeight 1.1 the overhead height is 264 and every max height 330.
		m_OverHeadHeight = 240 * m_ScaleFromBaseHeight;
		m_MaxHeight = m_MaxHeightFH = m_MaxHeightBH = 300 * m_ScaleFromBaseHeight;
		// Left bounds start at -50 and right bounds at es_BodyRotationSpeed, so the min/max pass
		// below can only widen them outward.
		m_RallySweetSpotLeft = m_VolleySweetSpotLeft = m_FarthestSweetSpotLeft = m_MaxRacketReachLeft = (CTooFloat)(-50);
		m_RallySweetSpotRight = m_VolleySweetSpotRight = m_FarthestSweetSpotRight = m_MaxRacketReachRight = (CTooFloat)es_BodyRotationSpeed;
		m_LegState.m_Anim = EAnimation.es_None;
		// tableMode 1 means offsets come from the per-animation tables, 0 means every pose is
		// sampled from the racket bone, -1 means tables are used and the serve also had its own
		// table, so no racket sampling is needed.
		int tableMode = 0;
		int realStrikeSpan = CToo.m_Ini.GetInt("Game", "RealStrikeSpan", 0, true);
		CTooFloat animScale = GetScalingForAnim();
		// Because && binds tighter than ||, tables are used when the Bozo cheat is off and
		// RealStrikeSpan is 0, or in a network game with any RealStrikeSpan other than 2.
		if ((m_pCourt.m_CheatMode & ECheat.e_Cheat_Bozo) == 0 && realStrikeSpan == 0 || (m_pCourt.m_NetworkGame && realStrikeSpan != 2)) {
			tableMode = 1;
			for (int anim = 0; anim < 11; anim++) {
				SPointTF hitBase;
				SPointTF hitDir;
				// The serve (index 8) uses its dedicated table only when that table's z is
				// positive; once set, tableMode stays -1 for indices 9 and 10 as well.
				if ((anim == 8 && m_ServeRacketHitBase.z > 0)) {
					hitBase = m_ServeRacketHitBase;
					hitDir = m_ServeRacketHitDir;
					tableMode = - 1;
				}
				else {
					hitBase.x = new CTooFloat(m_RacketHitBase[anim][0]);
					hitBase.y = new CTooFloat(m_RacketHitBase[anim][1]);
					hitBase.z = new CTooFloat(m_RacketHitBase[anim][2]);
					hitDir.x = new CTooFloat(m_RacketHitDir[anim][0]);
					hitDir.y = new CTooFloat(m_RacketHitDir[anim][1]);
					hitDir.z = new CTooFloat(m_RacketHitDir[anim][2]);
				}
				hitDir.Normalize();
				// Sweet spot = base point scaled to the animation size, plus a point
				// m_RacketCenter.y along the normalized racket direction scaled by racket size; x
				// is then multiplied by the hand talent so the table serves both handednesses.
				m_StrikeSweetSpot[anim] = hitBase * animScale + hitDir * m_RacketCenter.y * m_RacketScale;
				m_StrikeSweetSpot[anim].x *= m_Talent[(int)ETalent.e_Hand];
				SPointTF maxBase;
				maxBase.x = new CTooFloat(m_RacketMaxBase[anim][0]);
				maxBase.y = new CTooFloat(m_RacketMaxBase[anim][1]);
				maxBase.z = new CTooFloat(m_RacketMaxBase[anim][2]);
				SPointTF maxDir;
				maxDir.x = new CTooFloat(m_RacketMaxDir[anim][0]);
				maxDir.y = new CTooFloat(m_RacketMaxDir[anim][1]);
				maxDir.z = new CTooFloat(m_RacketMaxDir[anim][2]);
				maxDir.Normalize();
				m_StrikeRacketStart[anim] = maxBase * animScale;
				m_StrikeRacketStart[anim].x *= m_Talent[(int)ETalent.e_Hand];
				// The racket start is the scaled grip base; the racket end extends from it along
				// the normalized max direction by the racket-end length from GetRacketEnd.
				m_StrikeRacketEnd[anim] = maxBase * animScale + maxDir * GetRacketEnd((EAnimation) anim).y * m_RacketScale;
				m_StrikeRacketEnd[anim].x *= m_Talent[(int)ETalent.e_Hand];
			}
		}
		// With no racket bone nothing can be sampled, so constants fill every slot and the method
		// returns before the pose reset and before the limits are aggregated, leaving the defaults
		// set above.
		if (m_pBoneRacket == null) {
			for (int anim = 0; anim < 11; anim++) {
				m_StrikeSweetSpot[anim].x = (CTooFloat)125;
				m_StrikeSweetSpot[anim].y = (CTooFloat)es_BodyRotationSpeed;
				m_StrikeSweetSpot[anim].z = (CTooFloat)es_RacketLenghtAfterSweetSpot;
				m_StrikeRacketEnd[anim] = m_StrikeSweetSpot[anim];
				m_StrikeRacketEnd[anim].x = (CTooFloat)es_RacketSize;
			}
			return;
		}
		// Neutral pose at the origin, unrotated, side 1 and the transform turned 180 degrees about
		// y, so bone points read back are in the player's own frame.
		x = y = z = m_Rotation = (CTooFloat)0;
		m_HeadRotationX = m_HeadRotationY = 0f;
		m_Side.Set(1);
		m_Transform.localPosition = Vector3.zero;
		m_Transform.localEulerAngles = new Vector3(0f, 180f, 0f);
		SPointTF origin = new SPointTF((CTooFloat)0, (CTooFloat)0, (CTooFloat)0);
		SPointTF unitY = new SPointTF((CTooFloat)0, (CTooFloat)1, (CTooFloat)0);
		CTooFloat unusedScale;
		CTooFloat bozoScale;
		GetBozoScale(out unusedScale, out bozoScale);
		// tableMode 0 samples all 11 strikes; tableMode 1 jumps straight to the serve (index 8),
		// samples and logs only that one, then breaks; -1 skips the block.
		if (tableMode >= 0) {
			CSkinEntity.CBone racketBone = GetRacketBone();
			for (int anim = 0; anim < 11; anim++) {
				if (tableMode != 0) {
					anim = 8;
				}
				// The sweet spot is read at time m_InfoSup[0] and the racket end at m_InfoSup[1];
				// the animator is re-posed only when the two times differ, and Update(0) applies a
				// pose without advancing time.
				m_Animator.PlayDirect((EAnimation) anim, m_Anim[anim].m_InfoSup[0].GetFloatChecked(), 0);
				m_Animator.Update(0f);
				// Under the Bozo cheat the bone-space racket offsets are scaled by bozoScale so
				// the sampled points follow the rescaled body.
				CTooFloat scale = (m_pCourt.m_CheatMode & ECheat.e_Cheat_Bozo) != 0 ? bozoScale : (CTooFloat)1;
				GetPointInBone(racketBone, m_RacketCenter * scale, out m_StrikeSweetSpot[anim]);
				if (m_Anim[anim].m_InfoSup[1] != m_Anim[anim].m_InfoSup[0]) {
					m_Animator.PlayDirect((EAnimation) anim, m_Anim[anim].m_InfoSup[1].GetFloatChecked(), 0);
					m_Animator.Update(0f);
				}
				GetPointInBone(racketBone, GetRacketEnd((EAnimation) anim) * m_RacketScale * scale, out m_StrikeRacketEnd[anim]);
				if (tableMode != 0) {
					Vector3 boneOrigin;
					GetPointInBone(racketBone, origin, out boneOrigin);
					Vector3 boneUp;
					GetPointInBone(racketBone, unitY, out boneUp);
					// The up direction is the bone's local y axis, taken as the difference of two
					// transformed points; the origin is divided by the animation scale so the
					// logged line has the same unscaled form as the table values.
					boneUp -= boneOrigin;
					boneOrigin /= animScale.GetFloatChecked();
					boneUp.Normalize();
					UnityEngine.Debug.LogFormat("===> Service Sweet Spot : copy the line(s) below to 'Service/Service{0}.txt' <==\n", new object[]{
						m_InfoBnk.CustomAnim[0]
					});
					UnityEngine.Debug.LogFormat("SweetSpot: {0:f1} {1:f1} {2:f1} {3:f3} {4:f3} {5:f3}\n", new object[]{
						boneOrigin.x * m_Talent[(int)ETalent.e_Hand].GetFloatChecked(),
						boneOrigin.y,
						boneOrigin.z,
						boneUp.x * m_Talent[(int)ETalent.e_Hand].GetFloatChecked(),
						boneUp.y,
						boneUp.z
					});
					break;
				}
			}
		}
		// Farthest sweet spots and racket reach come from all 11 strikes, volley bounds only from
		// index 9 and es_AimRunGoodDist, rally bounds from the forehand and backhand chosen by
		// talents 32 and 31.
		for (int anim = 0; anim < 11; anim++) {
			m_FarthestSweetSpotLeft = CMath.Min(m_FarthestSweetSpotLeft, m_StrikeSweetSpot[anim].x);
			m_FarthestSweetSpotRight = CMath.Max(m_FarthestSweetSpotRight, m_StrikeSweetSpot[anim].x);
			m_MaxRacketReachLeft = CMath.Min(m_MaxRacketReachLeft, m_StrikeRacketEnd[anim].x);
			m_MaxRacketReachRight = CMath.Max(m_MaxRacketReachRight, m_StrikeRacketEnd[anim].x);
			if (anim == 9 || anim == es_AimRunGoodDist) {
				m_VolleySweetSpotLeft = CMath.Min(m_VolleySweetSpotLeft, m_StrikeSweetSpot[anim].x);
				m_VolleySweetSpotRight = CMath.Max(m_VolleySweetSpotRight, m_StrikeSweetSpot[anim].x);
			}
			else if (anim == (int) m_Talent[32] || anim == 3 + (int) m_Talent[31]) {
				m_RallySweetSpotLeft = CMath.Min(m_RallySweetSpotLeft, m_StrikeSweetSpot[anim].x);
				m_RallySweetSpotRight = CMath.Max(m_RallySweetSpotRight, m_StrikeSweetSpot[anim].x);
			}
			// Index 6's racket-end height sets both the overall and forehand max heights; index
			// 7's sets the backhand max height.
			if (anim == 6) {
				m_MaxHeight = m_MaxHeightFH = m_StrikeRacketEnd[anim].z;
			}
			if (anim == 7) {
				m_MaxHeightBH = m_StrikeRacketEnd[anim].z;
			}
		}
		// The running allowance widens reach outward on both sides, left more negative and right
		// more positive.
		m_MaxRacketReachLeft -= es_RacketExtraReachWhenRunningToTheSide;
		m_MaxRacketReachRight += es_RacketExtraReachWhenRunningToTheSide;
		// Ball points in the off hand are sampled when either stored point lacks a positive z or
		// in full-sampling mode; even then each pass keeps a point whose stored z is positive.
		if (m_HandThrowBallBase.z <= 0 || m_HandBounceBallBase.z <= 0 || (tableMode == 0)) {
			SPointTF handUp;
			handUp = new SPointTF();
			SPointTF ballInHand = m_BallLocalPosInHandCenter;
			// handUp is a unit vector along the hand's up axis; ballInHand has that axis zeroed,
			// and its offset along the axis is added back later from m_BallLocalPosInHandCenter.
			handUp[m_HandUpAxis] = (CTooFloat)1;
			ballInHand[m_HandUpAxis] = (CTooFloat)0;
			SPointTF handOrigin;
			CSkinEntity.CBone offHandBone = GetOffHandBone();
			CAssert.Check((!IsLeftHanded() || ((m_pCourt.m_CheatMode & ECheat.e_Cheat_Bozo) != 0)), "Should pre-compute with a right-handed player!");
			for (int pass = 0; pass < 2; pass++) {
				// Pass 0 samples the throw from animation 8 at m_InfoSup[2], pass 1 the bounce
				// from animation 23 at m_InfoSup[3], each moved ahead by a percentage of one frame
				// given by es_HandBounceThrow_FrameAdvancePercent.
				EAnimation handAnim = (EAnimation)(pass != 0 ? 23 : 8);
				CTooFloat animTime = m_Anim[((int) handAnim)].m_InfoSup[pass != 0 ? 3 : 2] + CGameTe.m_SecondByFrame * CTF.Pc(es_HandBounceThrow_FrameAdvancePercent);
				m_Animator.PlayDirect(handAnim, animTime.GetFloatChecked(), 0);
				m_Animator.Update(0f);
				if (pass == 0) {
					if (m_HandThrowBallBase.z > 0) {
						continue;
					}
					GetPointInBone(offHandBone, origin, out handOrigin);
					GetPointInBone(offHandBone, handUp, out m_HandThrowBallUp);
					GetPointInBone(offHandBone, ballInHand * animScale, out m_HandThrowBallBase);
					m_HandThrowBallUp -= handOrigin;
					m_HandThrowBallUp.Normalize();
					m_HandThrowBallUp.x *= m_Talent[(int)ETalent.e_Hand];
					// Stored divided by scale and mirrored by hand, the same form in which the
					// lines are logged for the service files.
					m_HandThrowBallBase /= animScale;
					m_HandThrowBallBase.x *= m_Talent[(int)ETalent.e_Hand];
					if (tableMode == 0) {
						UnityEngine.Debug.LogFormat("===> Service HandThrow : copy the line below to 'Service/Service{0}.txt' <==\n", new object[]{
							m_InfoBnk.CustomAnim[0]
						});
					}
					UnityEngine.Debug.LogFormat("HandThrow: {0:f1} {1:f1} {2:f1} {3:f3} {4:f3} {5:f3}\n", new object[]{
						m_HandThrowBallBase.x.GetFloatChecked(),
						m_HandThrowBallBase.y.GetFloatChecked(),
						m_HandThrowBallBase.z.GetFloatChecked(),
						m_HandThrowBallUp.x.GetFloatChecked(),
						m_HandThrowBallUp.y.GetFloatChecked(),
						m_HandThrowBallUp.z.GetFloatChecked()
					});
				}
				else {
					if (m_HandBounceBallBase.z > 0) {
						continue;
					}
					GetPointInBone(offHandBone, origin, out handOrigin);
					GetPointInBone(offHandBone, handUp, out m_HandBounceBallUp);
					GetPointInBone(offHandBone, ballInHand * animScale, out m_HandBounceBallBase);
					m_HandBounceBallUp -= handOrigin;
					m_HandBounceBallUp.Normalize();
					m_HandBounceBallUp.x *= m_Talent[(int)ETalent.e_Hand];
					m_HandBounceBallBase /= animScale;
					m_HandBounceBallBase.x *= m_Talent[(int)ETalent.e_Hand];
					UnityEngine.Debug.LogFormat("===> Service HandBounce : copy the line below to 'ServiceWaiting/ServiceWaiting{0}.txt' <==\n", new object[]{
						m_InfoBnk.CustomAnim[0]
					});
					UnityEngine.Debug.LogFormat("HandBounce: {0:f1} {1:f1} {2:f1} {3:f3} {4:f3} {5:f3}\n", new object[]{
						m_HandBounceBallBase.x.GetFloatChecked(),
						m_HandBounceBallBase.y.GetFloatChecked(),
						m_HandBounceBallBase.z.GetFloatChecked(),
						m_HandBounceBallUp.x.GetFloatChecked(),
						m_HandBounceBallUp.y.GetFloatChecked(),
						m_HandBounceBallUp.z.GetFloatChecked()
					});
				}
			}
		}
		// Runtime points: base rescaled, x mirrored, then moved along the mirrored up vector by
		// the ball's offset on the hand-up axis. With base (10,0,100), scale 1, hand 1, up (0,0,1)
		// and offset 3, the throw point is (10,0,108) after the extra 5 on z, and the bounce point
		// is (10,0,103).
		SPointTF throwUp = m_HandThrowBallUp;
		SPointTF bounceUp = m_HandBounceBallUp;
		throwUp.x *= m_Talent[(int)ETalent.e_Hand];
		bounceUp.x *= m_Talent[(int)ETalent.e_Hand];
		m_HandThrowBall = m_HandThrowBallBase * animScale;
		m_HandThrowBall.x *= m_Talent[(int)ETalent.e_Hand];
		m_HandThrowBall += throwUp * animScale * m_BallLocalPosInHandCenter[m_HandUpAxis];
		m_HandThrowBall.z += 5;
		m_HandBounceBall = m_HandBounceBallBase * animScale;
		m_HandBounceBall.x *= m_Talent[(int)ETalent.e_Hand];
		m_HandBounceBall += bounceUp * animScale * m_BallLocalPosInHandCenter[m_HandUpAxis];
		// Puts back everything saved at the start, then SetAnimPose is called once the animation
		// states are restored.
		x = savedX;
		y = savedY;
		z = savedZ;
		m_Rotation = savedRotation;
		m_Side.Set(savedSide);
		m_SpriteState.CopyFrom(m_AnimStateBak);
		m_LegState.CopyFrom(m_LegAnimStateBak);
		SetAnimPose(- 1, false);
		// How much farther the chosen forehand racket end reaches sideways than the chosen
		// backhand one, in absolute x, scaled by CTF.Pc(es_BodyRotationSpeed) and signed by hand;
		// the volley version compares index 9 with es_AimRunGoodDist.
		m_RacketReachDiff = CMath.Abs(m_StrikeRacketEnd[(int) m_Talent[32]].x) - CMath.Abs(m_StrikeRacketEnd[3 + (int) m_Talent[31]].x);
		m_RacketReachDiff *= CTF.Pc(es_BodyRotationSpeed) * m_Talent[(int)ETalent.e_Hand];
		m_RacketVolleyReachDiff = CMath.Abs(m_StrikeRacketEnd[9].x) - CMath.Abs(m_StrikeRacketEnd[es_AimRunGoodDist].x);
		m_RacketVolleyReachDiff *= CTF.Pc(es_BodyRotationSpeed) * m_Talent[(int)ETalent.e_Hand];
	}

	internal SPointTF GetStrikeSweetSpot (EAnimation Anim)
	{
		// Turns the local sweet spot into world space: x and y are multiplied by m_Side, z is left
		// as is, then m_Pos is added.
		SPointTF spot = StrikeSweetSpot(Anim);
		spot.x *= m_Side;
		spot.y *= m_Side;
		spot += m_Pos;
		return spot;
	}

	internal static bool IsStrikeAcceleration (EAnimation Anim)
	{
		// Acceleration variants occupy 11..21, each 11 above its base strike.
		return ((int) Anim >= 11 && (int) Anim < 22);
	}

	internal static EAnimation RemoveAcceleration (EAnimation Anim)
	{
		// For example 14 maps to 3; values outside 11..21 come back unchanged.
		return ((EAnimation) (IsStrikeAcceleration(Anim) ? ((int) Anim) - 11 : ((int) Anim)));
	}

	internal static CAnimList.CAnimInfo GetAnimInfo (EAnimation Anim, string Name, out string AccelerationAnimName, string FileName, out AssetBundle FromAssetBundle, string AltName = null, bool AutoSelected = false)
	{
		// Lists are stored only under base indices, so acceleration requests search their base
		// strike's lists; the first case-insensitive match on m_Name, or on the clip name when
		// m_Name is empty, wins.
		foreach (CAnimList animList in m_AnimList[((int) RemoveAcceleration(Anim))]) {
			for (int index = 0; index < animList.m_List.Length; index++) {
				CAnimList.CAnimInfo info = animList.m_List[index];
				string name = ((info.m_Name.Length > 0) ? info.m_Name : info.m_Strike.name);
				if (name.Equals(Name, System.StringComparison.InvariantCultureIgnoreCase)) {
					AccelerationAnimName = ((string.IsNullOrEmpty(info.m_Acceleration)) ? null : info.m_Acceleration);
					FromAssetBundle = animList.m_AssetBundle;
					return info;
				}
			}
		}
		// Auto-selected requests skip the warning, since their name was not chosen explicitly.
		if (!AutoSelected) {
			UnityEngine.Debug.LogWarningFormat("Can't find Player Anim {0} '{1}' (from '{2}')", new object[]{
				Anim,
				Name,
				FileName ?? "<CAnimList>"
			});
		}
		// One retry with AltName; the retry passes no alternate and AutoSelected false, so a
		// second miss logs a warning and returns null.
		if (AltName != null && AltName != Name) {
			return GetAnimInfo(Anim, AltName, out AccelerationAnimName, FileName, out FromAssetBundle, null, false);
		}
		AccelerationAnimName = null;
		FromAssetBundle = null;
		return null;
	}

	internal void ClearLoadedAnim ()
	{
		// Renaming every slot to "<None>" makes the name check in LoadAllAnim fail, so the next
		// call reloads each slot unless its resolved name is literally "<None>".
		for (int index = 0; index < 41; index++) {
			m_Anim[index].m_Name = "<None>";
		}
	}

	internal void LoadCharacterSheetInfo (string Section)
	{
		m_InfoBnk.LoadCharacterSheetInfo(Section);
		// Talents 31 and 32 are copied into m_Talent because they pick the backhand and forehand
		// variants in LoadAllAnim and ComputeStrikeSweetSpot.
		m_Talent[31] = CTooFloat.NewChecked(m_InfoBnk.Talent[31]);
		m_Talent[32] = CTooFloat.NewChecked(m_InfoBnk.Talent[32]);
	}

	internal static void InitAnim ()
	{
		// Runs once; a null m_AnimNameHash means the static tables, shared by all players, are not
		// built yet.
		if (m_AnimNameHash == null) {
			m_AnimNameHash = new int[m_AllAnimName.Length];
			m_AnimLayerNameHash = CArray.New<int>(2, m_AllAnimName.Length, true);
			CAssert.Check(m_AllAnimName.Length == 54, "");
			for (int index = 0; index < m_AllAnimName.Length; index++) {
				m_AnimNameHash[index] = Animator.StringToHash(m_AllAnimName[index]);
				// Full state-path hashes per layer ("Base" and "Legs"), then "Speed" + name
				// parameter hashes.
				m_AnimLayerNameHash[0][index] = Animator.StringToHash(("Base." + m_AllAnimName[index]));
				m_AnimLayerNameHash[1][index] = Animator.StringToHash(("Legs." + m_AllAnimName[index]));
			}
			m_AnimSpeedHash = new int[m_AllAnimName.Length];
			for (int index = 0; index < m_AnimSpeedHash.Length; index++) {
				m_AnimSpeedHash[index] = Animator.StringToHash(("Speed" + m_AllAnimName[index]));
			}
			m_SpeedHash = Animator.StringToHash("Speed");
			// Acceleration slots are skipped because they share their base strike's lists.
			for (EAnimation anim = EAnimation.e_Forehand; (int) anim < 41; anim = ((EAnimation) (((int) anim) + 1))) {
				if (IsStrikeAcceleration(anim)) {
					continue;
				}
				int animIndex = ((int) anim);
				string listPath = ("Animation/" + m_AllAnimName[animIndex] + "/!List");
				string animName = m_AllAnimName[animIndex];
				string listAssetPath = ("Assets/" + listPath + ".prefab");
				// Pass 0 counts the valid lists to size m_AnimList[animIndex]; pass 1 walks the
				// same sources and stores them in the same order, and the check confirms both
				// passes found the same count.
				for (int pass = 0; pass < 2; pass++) {
					int count = 0;
					// When a mod path chain exists, every bundle of every mod path is searched and
					// Resources is not used; otherwise a single Resources.Load is done.
					CModPath modPath = ((CTooFile.m_ModPath != null) ? CTooFile.m_ModPath.m_First as CModPath : null);
					while (true) {
						int bundleCount = ((modPath != null)) ? modPath.m_Bundles[0].Length : 1;
						for (int bundle = 0; bundle < bundleCount; bundle++) {
							GameObject prefab;
							string assetPath = null;
							CModPath.CAssetBundle assetBundle = null;
							if (modPath != null) {
								assetBundle = modPath.m_Bundles[0][bundle];
								// Three candidate paths per bundle, tried in order: a folder named
								// after the bundle, the standard path, then a "MyAnimMod" folder.
								assetPath = "Assets/Animation/" + CTooFile.GetName(assetBundle.m_Name) + "/" + m_AllAnimName[animIndex] + "/!List.prefab";
								prefab = assetBundle.m_Handle.LoadAsset<GameObject>(assetPath);
								if (prefab == null) {
									assetPath = listAssetPath;
									prefab = assetBundle.m_Handle.LoadAsset<GameObject>(listAssetPath);
									if (prefab == null) {
										assetPath = "Assets/Animation/MyAnimMod/" + m_AllAnimName[animIndex] + "/!List.prefab";
										prefab = assetBundle.m_Handle.LoadAsset<GameObject>(assetPath);
									}
								}
							}
							else {
								prefab = Resources.Load<GameObject>(listPath);
							}
							if (prefab != null) {
								CAnimList animList = prefab.GetComponent<CAnimList>();
								if (animList != null && animList.m_List != null) {
									if (pass != 0) {
										m_AnimList[animIndex][count] = animList;
										if (modPath != null) {
											// The bundle handle is kept on the list so GetAnimInfo
											// can return it as FromAssetBundle.
											animList.m_AssetBundle = assetBundle.m_Handle;
										}
										for (int infoIndex = 0; infoIndex < animList.m_List.Length; infoIndex++) {
											CAnimList.CAnimInfo info = animList.m_List[infoIndex];
											CAssert.Check(info.m_Strike != null, "Missing Animation in CAnimList");
											if (modPath == null && info.m_Strike != null && !CToo.StartsWith(info.m_Strike.name, m_AllAnimName[animIndex])) {
												UnityEngine.Debug.LogWarningFormat("Wrong Animation '{0}' in CAnimList '{1}'", new object[]{
													info.m_Strike.name,
													m_AllAnimName[animIndex]
												});
											}
											// An empty display name is filled from the clip name
											// minus the animation-name prefix, matched
											// case-sensitively; a clip named as the animation
											// followed by 02 becomes "02".
											if (info.m_Name.Length == 0) {
												info.m_Name = ((CToo.StartsWithCase(info.m_Strike.name, animName)) ? info.m_Strike.name.Substring(animName.Length) : info.m_Strike.name);
											}
										}
									}
									count++;
								}
								else {
									if (pass != 0) {
										UnityEngine.Debug.LogWarningFormat("Warning: prefab '{0}' for anim {1} was found in Asset Bundle {2}, but there was no CAnimList component on it\n", new object[]{
											assetPath,
											anim,
											((assetBundle != null)) ? assetBundle.m_Name : "<MainGame>"
										});
									}
								}
							}
							else {
								if (modPath == null) {
									UnityEngine.Debug.LogWarningFormat("Can't find AnimList '{0}'", new object[]{
										listPath
									});
								}
							}
						}
						// Without mods the loop runs once; with mods it follows m_Next until the
						// chain ends.
						if (modPath == null) {
							break;
						}
						modPath = ((CChainElement) modPath).m_Next as CModPath;
					}
					if (pass == 0) {
						m_AnimList[animIndex] = new CAnimList[count];
					}
					else {
						CAssert.Check(count == m_AnimList[animIndex].Length, "");
					}
				}
			}
		}
	}

	internal void LoadAllAnim (bool ForceReload = false)
	{
		InitAnim();
		// Total times are filled only while slot 0's total time is still zero.
		if (m_Anim[0].m_TotalTime == 0) {
			AnimationClip[] clips = m_Animator.m_Animator.runtimeAnimatorController.animationClips;
			for (int clipIndex = 0; clipIndex < clips.Length; clipIndex++) {
				// Names are scanned from 40 down, so each clip is credited only to the
				// highest-numbered name it starts with.
				for (int nameIndex = 40; nameIndex >= 0; nameIndex--) {
					AnimationClip clip = clips[clipIndex];
					if (m_AllAnimName[nameIndex] != null && CToo.StartsWith(clip.name, m_AllAnimName[nameIndex])) {
						m_Anim[nameIndex].GetTotalTime(clip);
						break;
					}
				}
			}
		}
		for (int animIndex = 0; animIndex < 41; animIndex++) {
			EAnimation anim = ((EAnimation) animIndex);
			if (m_AllAnimName[animIndex] == null || IsStrikeAcceleration(anim)) {
				continue;
			}
			CAnim3D anim3D = m_Anim[animIndex];
			// Only one of each pair loads: a true talent 32 loads the two-handed forehand instead
			// of slot 0, and a true talent 31 loads the two-handed backhand instead of e_Backhand.
			if (((int) anim == 0) && (bool) m_Talent[32] || (anim == EAnimation.e_Forehand_2H && !(bool) m_Talent[32]) || (anim == EAnimation.e_Backhand && (bool) m_Talent[31]) || (anim == EAnimation.e_Backhand_2H && !(bool) m_Talent[31])) {
				continue;
			}
			// Slot index 255, or a stored "255" or auto value, takes CustomAnim[1] and marks it
			// auto-selected; an auto value there becomes "01", "0" becomes "01", and single digits
			// are padded, so "7" becomes "07".
			int customIndex = ((int) m_AnimToCustom[animIndex].Index);
			bool autoSelected = false;
			string customName;
			if (customIndex == 255) {
				customName = m_InfoBnk.CustomAnim[1];
				autoSelected = true;
			}
			else {
				customName = m_InfoBnk.CustomAnim[customIndex];
				if (customName == CPlayerBnk.es_CustomAnimAuto || customName == "255") {
					customName = m_InfoBnk.CustomAnim[1];
					autoSelected = true;
					if (customName == CPlayerBnk.es_CustomAnimAuto) {
						customName = "01";
					}
				}
				else if (customName == "0") {
					customName = "01";
				}
			}
			if (customName.Length == 1 && customName[0] >= '0' && customName[0] <= '9') {
				customName = "0" + customName;
			}
			// Reload is skipped when the slot already holds this name, no reload is forced, and
			// the no-alternate-acceleration flag is unchanged since the last call.
			if (customName == anim3D.m_Name && !ForceReload && m_PrevNoAltAccAnim == m_NoAlternateAccelerationAnim) {
				continue;
			}
			string folder = string.Format("Animation/{0}/", m_AllAnimName[animIndex]);
			anim3D.Uninit();
			string accelerationName = anim3D.Load(folder, customName, anim, this, "01", autoSelected);
			m_AnimJustLoaded[animIndex] = true;
			// Slots 22..30 loop; every other slot plays once.
			SetLooping(anim, ((int) anim >= 22 && ((int) anim) < 31));
			if (anim == EAnimation.e_NbStrike) {
				// The e_NbStrike speed is raised by m_Num times CTF.m_1percent.
				anim3D.m_Speed *= 1 + m_Num * CTF.m_1percent;
			}
			if (((int) anim) < 11) {
				// The acceleration companion 11 slots up is always cleared first, so it stays
				// empty when m_NoAlternateAccelerationAnim is set or the base has no acceleration
				// name.
				CAnim3D accelerationAnim = m_Anim[animIndex + 11];
				accelerationAnim.Uninit();
				if (accelerationName != null && !m_NoAlternateAccelerationAnim) {
					if (CToo.StartsWithCase(accelerationName, m_AllAnimName[animIndex])) {
						accelerationName = accelerationName.Substring(m_AllAnimName[animIndex].Length);
					}
					accelerationAnim.Load(folder, accelerationName, ((EAnimation) (11 + animIndex)), this, null, false);
					SetLooping(accelerationAnim.m_Num, false);
				}
			}
		}
		m_PrevNoAltAccAnim = m_NoAlternateAccelerationAnim;
	}

	internal void SetLooping (EAnimation Anim, bool Loop)
	{
		for (int controller = 0; controller < 2; controller++) {
			// Override entries are keyed by animation name plus "01"; the main and the
			// skin-mesh-layer controllers get the same wrap mode.
			AnimationClip clip = (controller == 0 ? m_OverrideController : m_SkinMeshLayer.m_OverrideController)[m_AllAnimName[((int) Anim)] + "01"];
			if (clip != null) {
				clip.wrapMode = (Loop ? WrapMode.Loop : WrapMode.Once);
			}
		}
		m_Anim[((int) Anim)].m_Looping = Loop;
	}

	internal void LoadShadow (bool UpdateRenderer = true)
	{
		// Mode 0 uses a lazily created simple shadow object scaled to the player's size; other
		// modes hide it, and renderer shadow casting is switched on for mode 1 and above only when
		// UpdateRenderer is set.
		if (CGameTe.m_ShadowMode == 0) {
			if (m_pShadowSimple == null) {
				m_pShadowSimple = new CObject3D("ShadowSimple", CObject3D.EGrabMaterial.e_No);
				m_pShadowSimple.NumerizeName(m_Num);
			}
			m_pShadowSimple.SetScaling(m_ScaleFromBaseHeight.GetFloatChecked());
			m_pShadowSimple.SetActive(true);
		}
		else {
			if (m_pShadowSimple != null) {
				m_pShadowSimple.SetActive(false);
			}
		}
		if (UpdateRenderer) {
			CCourt.SetShadowCasting(m_Obj, (((int) CGameTe.m_ShadowMode) >= 1));
		}
	}

	internal static float GetIdealWeight (float Height, bool Female)
	{
		// Height is in centimetres, divided by 2.54 for inches; a 180 cm male gives 50 + 2.3 ×
		// 10.87 ≈ 75, and the result is never below 10.
		return Mathf.Max(10f, (Female ? 45.5f : 50f) + 2.3f * (Height / 2.54f - 60f));
	}

	internal static void GetMinMaxWeight (float Height, bool Female, out float MinWeight, out float MaxWeight)
	{
		if (Female) {
			// A 170 cm female gets floor(170 - 114.5 - 4.5) = 51 to 75; a 180 cm male gets 65 to
			// 95.
			MinWeight = (Mathf.Floor((Height - 114.5f - (Height - 155) * 0.3f)));
			MaxWeight = Height - 95;
		}
		else {
			MinWeight = Height - 115;
			MaxWeight = Height - 85;
		}
	}
}
