/*
 * A secondary skinned mesh with its own animator, whose pose is blended onto a player's skeleton.
 * SetBase pairs each layer bone with a player bone and must run before Mix, which reads m_Player
 * and m_BaseBone. SetPhase starts a fade, and each Mix call moves m_MixCoeff, blends the player's
 * local rotations, and damps the pelvis. Mix then puts the player's legs back where they were,
 * copies the racket offset and blends bone 1's position.
 */
using UnityEngine;

/// 
/// Multi Layer Skin Mesh
/// 
internal class CSkinMeshLayer : CSkinEntity
{
	internal enum EPhase
	{
		e_Off,			// Inactive
		e_FadeIn,		// Fading In
		e_On,			// Fully On
		e_FadeOut,		// Fading Out
		/// <summary>
		/// es_Off has e_Off's value, so either name compares equal.
		/// </summary>
		es_Off = e_Off
	}
	internal readonly CAnimator				m_Animator;
	internal readonly AnimatorOverrideController	m_OverrideController;
	internal readonly string				m_BaseName;
	/// <summary>
	/// Indexed like m_BoneList; entry i is the matched player bone, or null when none matched.
	/// </summary>
	internal CBone[]						m_BaseBone;
	internal CPlayer						m_Player;
	internal CBone							m_pBoneRacket;
	internal CBone							m_pBonePelvis;
	internal CBone							m_pBoneUpperSpine;
	internal EPhase							m_Phase;		// Phase
	internal float							m_MixCoeff;
	/// <summary>
	/// Scales the pelvis blend; it is lowered while the player is turned and recovers toward 1.
	/// </summary>
	internal float							m_StrikePelvisCoeff;

	internal CSkinMeshLayer( string MeshName, CObject3D.EGrabMaterial GrabMaterials = CObject3D.EGrabMaterial.e_No ) : base()
	{
		LoadMesh(MeshName, GrabMaterials, false, false, false);
		m_BaseName = MeshName;
		m_Animator = new CAnimator(m_Obj);
		// Wrapping the loaded controller lets this layer's clips be overridden without changing
		// the controller it was built from.
		m_OverrideController = new AnimatorOverrideController(m_Animator.m_Animator.runtimeAnimatorController);
		m_Animator.m_Animator.runtimeAnimatorController = m_OverrideController;
		Clear();
	}

	internal void Clear()
	{
		m_MixCoeff = 0.0f;
		m_Phase = EPhase.e_Off;
		m_Animator.m_PreviousAnim = m_Animator.m_CurrentAnim = EAnimation.e_A_Start;
		m_StrikePelvisCoeff = 1.0f;
	}

	internal void SetBase(CPlayer Base)
	{
		if (m_BaseBone == null)
		{
			// Allocated once and reused by later SetBase calls.
			m_BaseBone = new CBone[m_BoneList.Length];
		}
		m_Obj.name = Base.m_Obj.name + '.' + m_BaseName;
		// Store Bones
		m_Player = Base;
		m_pBoneRacket = m_pBonePelvis = null;
		// Sharing the player's avatar keeps both animators on the same humanoid mapping.
		m_Animator.m_Animator.avatar = Base.m_Animator.m_Animator.avatar;

		for (int i = 0; i < m_BoneList.Length; i++)
		{
			CBone bone = m_BoneList[i];
			string boneName = bone.m_Transform.name;
			m_BaseBone[i] = null;
			// The root is paired by index whatever its name; other bones take the first player
			// bone with the same transform name.
			if (i == 0)
			{
				CBone baseBone = Base.m_BoneList[0];
				m_BaseBone[i] = baseBone;
				bone.m_Transform.localScale = baseBone.m_Transform.localScale;
			}
			else
			{
				for (int j = 0; j < Base.m_BoneList.Length; j++)
				{
					CBone baseBone = Base.m_BoneList[j];
					if (baseBone.m_Transform.name == boneName)
					{
						m_BaseBone[i] = baseBone;
						bone.m_Transform.localScale = baseBone.m_Transform.localScale;
						break;
					}
				}
			}
			if (m_BaseBone[i] == Base.m_pBoneRacket)
				m_pBoneRacket = bone;
			else if (m_BaseBone[i] == Base.m_pBoneRootRotation)
				m_pBonePelvis = bone;
			else if (m_BaseBone[i] == Base.m_pBoneUpperSpine)
				m_pBoneUpperSpine = bone;
			// Unmatched bones stay null and Mix skips them.
			if (m_BaseBone[i] == null)
				Debug.LogWarningFormat("CSkinMeshLayer : Can't fint base bone for {0}-{1}\n", m_Obj.name, boneName);
		}
		if (m_pBoneRacket == null)
			Debug.LogWarningFormat("Can't find Racket Bone in {0}", m_BaseName);
	}

	internal void SetPhase(EPhase Phase)
	{
		m_Phase = Phase;
	}

	internal void Mix(bool SkippingTime = false)
	{
		switch (m_Phase)
		{
			case EPhase.e_Off:
				return;
			case EPhase.e_FadeIn:
				// Fades take 0.075 s: at 60 fps each frame adds about 0.222, reaching 1 on the
				// fifth frame.
				m_MixCoeff += Time.deltaTime / 0.075f;
				if (m_MixCoeff >= 1.0f)
				{
					m_MixCoeff = 1.0f;
					m_Phase = EPhase.e_On;
				}
				break;
			case EPhase.e_FadeOut:
				m_MixCoeff -= Time.deltaTime / 0.075f;
				if (m_MixCoeff <= 0.0f)
				{
					// Once faded to zero, Clear sets the phase to off and resets the weight.
					Clear();
					return;
				}
				break;
		}
		// When skipping time, only the fade advances.
		if (SkippingTime)
			return;
		// Mix !
		Vector3 LegLeftPos = m_Player.m_pBoneLegLeft.m_Transform.position;
		// Leg transforms are saved before blending so they can be restored, undoing any drift
		// caused by parent rotations.
		Vector3 LegRightPos = m_Player.m_pBoneLegRight.m_Transform.position;
		Quaternion LegLeftRot = m_Player.m_pBoneLegLeft.m_Transform.rotation;
		Quaternion LegRightRot = m_Player.m_pBoneLegRight.m_Transform.rotation;
		Quaternion PelvisRot = m_Player.m_pBoneRootRotation.m_Transform.localRotation;
		for (int i = 1; i < m_BoneList.Length; i++)
		{
			CBone mine = m_BaseBone[i];
			if (mine != null)
			{
				mine.m_Transform.localRotation = Quaternion.Lerp(mine.m_Transform.localRotation, m_BoneList[i].m_Transform.localRotation, m_MixCoeff);
			}
		}

		if (m_Player.m_Rotation)
		{
			// Wraps to -2048..2047 and takes the magnitude: 3072 gives 1024, so the coefficient is
			// 1 and the pelvis factor is 0.25 × m_RotCoeff; 768 gives 0.75, then 0.5, then 0.625.
			int r = (m_Player.m_Rotation.GetInt() & 4095);
			if (r >= 2048)
				r -= 4096;
			r = Mathf.Abs(r);
			float pelvisCoeff = Mathf.Min(1.0f, r / 1024.0f);
			pelvisCoeff = Mathf.Max(0.0f, (pelvisCoeff - 0.5f) * 2.0f);
			m_StrikePelvisCoeff = Mathf.Lerp(1.0f, 0.25f, pelvisCoeff) * m_Player.m_RotCoeff;
		}
		// Even at full mix the pelvis moves only a quarter of the way.
		m_Player.m_pBoneRootRotation.m_Transform.localRotation = Quaternion.Lerp(PelvisRot, m_pBonePelvis.m_Transform.localRotation, m_MixCoeff * m_StrikePelvisCoeff * 0.25f);
		// Each call adds 4 × m_SecondByFrame, capped at 1.
		m_StrikePelvisCoeff = Mathf.Min(1.0f, m_StrikePelvisCoeff + 4.0f * CGameSys.m_SecondByFrame);
		
		m_Player.m_pBoneLegLeft.m_Transform.position = LegLeftPos;
		m_Player.m_pBoneLegRight.m_Transform.position = LegRightPos;
		m_Player.m_pBoneLegLeft.m_Transform.rotation = LegLeftRot;
		m_Player.m_pBoneLegRight.m_Transform.rotation = LegRightRot;

		if (m_pBoneRacket != null)
		{
			// The racket's local position is copied, not blended.
			m_Player.m_pBoneRacket.m_Transform.localPosition = m_pBoneRacket.m_Transform.localPosition;
		}

		// position
		CBone baseBone = m_BaseBone[1];
		CBone thisBone = m_BoneList[1];
		Vector3 BaseBonePos = baseBone.m_Transform.localPosition;
		Vector3 ThisBonePos = thisBone.m_Transform.localPosition;

		// Height is blended only for animations ordered at or after Service_IN, or when the layer
		// bone is higher.
		if ((int)m_Player.m_SpriteState.m_Anim >= (int)EAnimation.Service_IN || ThisBonePos.y > BaseBonePos.y)
			BaseBonePos.y = Mathf.Lerp(BaseBonePos.y, ThisBonePos.y, m_MixCoeff);

		if (m_Player.m_NbFrameToStrike != -125)
		{
			// At 60 fps with 5 frames left, the factor is 1 − 0.5 = 0.5, so the weight is half of
			// m_MixCoeff; from 10 frames on it is 0.
			float BlendToBaseX = m_MixCoeff * Mathf.Clamp01(1.0f - m_Player.m_NbFrameToStrike * CGameSys.m_SecondByFrame * 6.0f);
			BaseBonePos.x = Mathf.Lerp(BaseBonePos.x, ThisBonePos.x, BlendToBaseX);
			BaseBonePos.z = Mathf.Lerp(BaseBonePos.z, ThisBonePos.z, BlendToBaseX);
		}
		else
		{
			BaseBonePos.x = Mathf.Lerp(BaseBonePos.x, ThisBonePos.x, m_MixCoeff);
			BaseBonePos.z = Mathf.Lerp(BaseBonePos.z, ThisBonePos.z, m_MixCoeff);
		}
		baseBone.m_Transform.localPosition = BaseBonePos;
	}
}
