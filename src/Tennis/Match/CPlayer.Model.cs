/*
 * Builds and rescales a tennis player's rigged 3D character, and derives the skill values the
 * player uses in a match. LoadModel picks a mesh name from gender, the model ini and the mesh LOD.
 * It rebuilds the GameObject, animator and IK setup only when that name or the playing hand has
 * changed. It then scales the rig for height, head proportion and weight, and switches between
 * menu and match rendering. The m_Prev fields it keeps let a later call skip rescaling when
 * nothing changed. Load fills skills and talents from an ini section, SetDefaultValues snapshots
 * them into m_OriginalSkill, and ApplyFormOfDayAndSurface rebuilds the current skills from that
 * snapshot.
 */
using System;
using System.Collections;
using UnityEngine;

internal partial class CPlayer : CSkinEntity
{
    /// <summary>
    /// Returns true only when the mesh was loaded anew. With UpdateForMenu, the gender, height,
    /// weight, muscle and hand are first re-read from the ini section and the model is set up for
    /// the menu; otherwise it is activated for the match. Every hand-change test compares against
    /// m_PreviousHand, which still holds the previous call's hand because it is only updated at the
    /// very end.
    /// </summary>
    internal bool LoadModel(bool UpdateForMenu = false)
    {
        int i;
        int j;
        // The stopwatch is stopped at the end only if this call started it, so a timing begun by a
        // caller keeps running.
        bool stopWatchStarted = CToo.m_StopWatch.StartIfNeeded();
        double elapsedMs = CToo.m_StopWatch.GetElapsedMs();
        if (UpdateForMenu)
        {
            m_Info.Female = CToo.m_Ini.GetBool(m_IniSection, "Female");
            // Height is clamped to 25..1000 (default 185) and weight to 10..1000 (default 85).
            // Talents 33 and 34 carry these values through the scaling below.
            m_Talent[33] = CTooFloat.NewChecked(Mathf.Clamp(CToo.m_Ini.GetFloat(m_IniSection, "Height", 185f), 25f, 1000f));
            m_Talent[34] = CTooFloat.NewChecked(Mathf.Clamp(CToo.m_Ini.GetFloat(m_IniSection, "Weight", 85f), 10f, 1000f));
            m_Talent[29] = CTooFloat.NewChecked(Mathf.Clamp(CToo.m_Ini.GetFloat(m_IniSection, "MuscleMass"), 0f, es_Outfit_Precision));
            m_Skill[23] = CTooFloat.NewChecked(Mathf.Clamp(CToo.m_Ini.GetFloat(m_IniSection, CPlayerBnk.m_SkillName[23]), 0f, es_Outfit_Precision));
            // Any hand value other than -1 is forced to 1, so after this the hand talent is either
            // -1 (left, see IsLeftHanded) or 1.
            m_Talent[(int)ETalent.e_Hand] = CToo.m_Ini.GetInt(m_IniSection, "Hand", 1);
            if (m_Talent[(int)ETalent.e_Hand] != -1)
            {
                m_Talent[(int)ETalent.e_Hand] = 1;
            }
        }
        if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress)
        {
            // During a network match in progress the height is clamped to 155..es_MaxHeight.
            m_Talent[33] = CMath.Clamp(m_Talent[33], 155, es_MaxHeight);
        }
        int modelNum = 1;
        // This yields a name such as "PlayerMale01". A "Model" entry in that model-ini section
        // replaces it, and the LOD suffix is appended afterwards. A male at LOD 0 with no override
        // loads "PlayerMale01L"; at LOD -1 he loads "PlayerMale01L3".
        string modelName = (m_Info.Female ? "PlayerFemale" : "PlayerMale") + modelNum.ToString("D2");
        m_pMeshSection = CGameTe.m_pModelIni.FindSection(modelName);
        if (m_pMeshSection != null)
        {
            modelName = m_pMeshSection.GetString("Model", modelName);
        }
        if (CGameSys.m_MeshLod == 0)
        {
            modelName += "L";
        }
        else if (CGameSys.m_MeshLod == -1)
        {
            modelName += "L3";
        }
        // The bone section is looked up with the final, suffixed model name and defaults to
        // "PlayerBones".
        m_BoneSectionName = CGameTe.m_pModelIni.GetString("PlayerBones", modelName, "PlayerBones");
        // The skin mesh layer is created once and only cleared on later calls.
        if (m_SkinMeshLayer == null)
        {
            m_SkinMeshLayer = new CSkinMeshLayer("PlayerUpperBiped", CObject3D.EGrabMaterial.e_No);
        }
        else
        {
            m_SkinMeshLayer.Clear();
        }
        bool newMesh = false;
        // The object is rebuilt only when none exists, its name differs from the chosen model
        // ignoring case, or the hand changed since the last call. Otherwise the existing rig is
        // kept and only rescaled.
        if (m_Obj == null || !m_Obj.name.Equals(modelName, StringComparison.OrdinalIgnoreCase) || m_Talent[(int)ETalent.e_Hand].GetInt() != (int)m_PreviousHand)
        {
            UnloadShaders();
            if (m_Obj != null)
            {
                UnityEngine.Object.Destroy(m_Obj);
                m_Obj = null;
                if (UpdateForMenu)
                {
                    // In menu mode, the menu's previous character-sheet number is reset to -1 once
                    // the old object is destroyed.
                    CMenuManagerTe.m_PrevCharSheetNum = -1;
                }
            }
            LoadMesh(modelName);
            InvalidateOutfit();
            ClearLoadedAnim();
            newMesh = true;
            if (m_Animator != null)
            {
                m_Animator.Set(m_Obj);
            }
            else
            {
                m_Animator = new CAnimator(m_Obj);
            }
            // The override controller wraps whatever controller the animator already has and is
            // installed in its place, so individual clips can be overridden without editing the
            // base controller.
            m_OverrideController = new AnimatorOverrideController(m_Animator.m_Animator.runtimeAnimatorController);
            m_Animator.m_Animator.runtimeAnimatorController = m_OverrideController;
            m_MenuObject3d = m_Obj.AddComponent<CMenuObject3d>();
            m_FullBodyIK = m_Obj.GetComponent<RootMotion.FinalIK.FullBodyBipedIK>();
            if (m_FullBodyIK != null)
            {
                m_FullBodyIK.enabled = false;
                // Creates eight empty transforms chained one under another, the first parented to
                // the model root. Because worldPositionStays is false, each starts at its parent's
                // origin.
                i = 0;
                while (i < 8)
                {
                    m_OnImpact[i] = new GameObject(m_BoneOnImpactName[i]).transform;
                    m_OnImpact[i].transform.SetParent((i == 0) ? m_Obj.transform : m_OnImpact[i - 1], worldPositionStays: false);
                    i++;
                }
                m_AimIk = m_Obj.GetComponent<RootMotion.FinalIK.AimIK>();
                if (m_AimIk != null)
                {
                    m_AimIk.enabled = false;
                    m_RotationLimit = m_Obj.GetComponentsInChildren<RootMotion.FinalIK.RotationLimit>();
                    // Copies the default local rotations of the last two rotation limits under the
                    // model into m_IkHeadBaseRotation[0] and [1].
                    j = m_RotationLimit.Length - 2;
                    i = 0;
                    while (j < m_RotationLimit.Length)
                    {
                        m_IkHeadBaseRotation[i] = m_RotationLimit[j].defaultLocalRotation;
                        j++;
                        i++;
                    }
                }
                CreatePlantHeel();
            }
            FindBones();
        }
        else if (!UpdateForMenu)
        {
            SetRacketBaseTransform();
        }
        float muscleRatio = m_Talent[29].GetFloatChecked();
        // A MuscleMass of zero means the ratio is derived from skill 23 instead. A male with skill
        // 60 gets 40 + 15 × 0.6 = 49; a female gets 35 + 9 = 44.
        if (muscleRatio == 0f)
        {
            muscleRatio = m_Skill[23].GetFloatChecked() * 0.01f;
            muscleRatio = (m_Info.Female ? 35f : 40f) + 15f * muscleRatio;
        }
        // Mesh proportion height and weight default to 185 and 85 when there is no section or
        // entry. The two ideal weights, one for the mesh and one for the player's own height, feed
        // the weight scaling further down.
        float proportionHeight = ((m_pMeshSection != null) ? m_pMeshSection.GetFloat("ProportionHeight", 185f) : 185f);
        float proportionWeight = ((m_pMeshSection != null) ? m_pMeshSection.GetFloat("ProportionWeight", 85f) : 85f);
        float meshIdealWeight = GetIdealWeight(proportionHeight, m_Info.Female);
        float playerIdealWeight = GetIdealWeight(m_Talent[33].GetFloatChecked(), m_Info.Female);
        float weight = m_Talent[34].GetFloatChecked();
        bool heightChanged = m_Talent[33] != m_PrevHeight;
        // bodyChanged is computed before m_PrevMuscleRatio is overwritten, so a muscle change is
        // seen once. Height and weight keep their previous values until the scaling blocks below
        // store them.
        bool bodyChanged = newMesh || heightChanged || m_Talent[34] != m_PrevWeight || !Mathf.Approximately(muscleRatio, m_PrevMuscleRatio);
        m_PrevMuscleRatio = muscleRatio;
        double elapsedMsBeforeOutfit = CToo.m_StopWatch.GetElapsedMs();
        m_OutfitImageProcessingTime = 0.0;
        // CustomizeOutfit receives bodyChanged and reports whether the outfit changed, which
        // forces rescaling even when the body did not change.
        bool outfitChanged = CustomizeOutfit(bodyChanged);
        if (newMesh || heightChanged || outfitChanged || bodyChanged)
        {
            m_PrevHeight = m_Talent[33];
            if (m_pMeshSection != null)
            {
                // When the mesh height is missing or non-positive, it falls back to the proportion
                // height, giving a meshScale of 1.
                CTooFloat meshProportionHeight = new CTooFloat(m_pMeshSection.GetString("ProportionHeight", "185"));
                CTooFloat meshHeight = new CTooFloat(m_pMeshSection.GetString("Height", "0"));
                if (meshHeight <= 0f)
                {
                    meshHeight = meshProportionHeight;
                }
                CTooFloat meshScale = meshProportionHeight / meshHeight;
                // heightRatio is the player's height plus 2, divided by the mesh proportion
                // height. A 183 player on a 185 mesh therefore gives exactly 1.
                CTooFloat heightRatio = (m_Talent[33] + 2) / meshProportionHeight;
                CTooFloat headRatio = CTF.Pc(es_RacketLenghtAfterSweetSpot);
                CTooFloat headHeight = new CTooFloat(m_pMeshSection.GetString("HeadHeight", "0"));
                // For players taller than the mesh, headRatio is blended toward Pc(40), linearly
                // in height up to es_MaxHeight.
                if (m_Talent[33] > meshProportionHeight)
                {
                    headRatio = CMath.Lerp(headRatio, CTF.Pc(40), (m_Talent[33] - meshProportionHeight) / (es_MaxHeight - meshProportionHeight));
                }
                // For a junior (JuniorNbDay not zero), headRatio is instead blended from its
                // default toward Pc(-10). The blend grows with height above es_RacketSize and with
                // the day count, saturating at 1460 days.
                if (m_InfoBnk.JuniorNbDay != 0)
                {
                    CTooFloat juniorBlend = CMath.Lerp(CTF.Pc(es_BodyRotationSpeed), CTF.Pc(100), CMath.Clamp((m_Talent[33] - es_RacketSize) / 100, CTF.m_0, CTF.m_1));
                    headRatio = CMath.Lerp(CTF.Pc(es_RacketLenghtAfterSweetSpot), CTF.Pc(-10), juniorBlend * CMath.Min(CTF.m_1, CTF.Fi(m_InfoBnk.JuniorNbDay) / 1460));
                }
                if (headHeight <= 0f)
                {
                    // Without a HeadHeight entry, the head is taken as one ninth of the mesh
                    // height.
                    headHeight = meshHeight / 9;
                }
                CTooFloat bodyHeight = meshHeight - headHeight;
                // headCorrection is chosen so that the body at the overall scale plus the head at
                // headScale still adds up to heightRatio × mesh height. With heightRatio 1, both
                // headCorrection and headScale come out as 1, leaving the head unchanged.
                CTooFloat headCorrection = (bodyHeight + headHeight * ((CTooFloat)1 + (headRatio - (CTooFloat)1) / heightRatio)) / (bodyHeight + headHeight * headRatio);
                m_ScalingTF = meshScale * heightRatio * headCorrection;
                // The head takes only a headRatio share of the body's growth, and the two racket
                // bones copy the head's scale. m_RacketScale is their resulting scale relative to
                // the mesh: headRatio × f + (1 − headRatio), where f = heightRatio ×
                // headCorrection.
                CTooFloat headScale = headRatio + ((CTooFloat)1 - headRatio) / (heightRatio * headCorrection);
                SetBoneScale("Head", headScale.GetFloatChecked());
                SetBoneScale("Racket", headScale.GetFloatChecked());
                SetBoneScale("RacketVisible", headScale.GetFloatChecked());
                m_RacketScale = headScale * (heightRatio * headCorrection);
            }
            else
            {
                m_ScalingTF = (CTooFloat)es_AimRunGoodDist;
            }
            m_Scaling = m_ScalingTF.GetFloatChecked();
            // m_ScaleFromBaseHeight is computed against a fixed base of 185, not the mesh's
            // proportion height.
            m_ScaleFromBaseHeight = (m_Talent[33] + 2) / 185;
            if ((CGameTe.m_Court.m_CheatMode & ECheat.e_Cheat_Bozo) != 0)
            {
                Bozo();
            }
        }
        // Left-handed players are mirrored by a negative X scale on the root. The IK solver is
        // re-initiated on a hand change or when a freshly loaded mesh is mirrored.
        float handSide = ((!IsLeftHanded()) ? 1 : (-1));
        m_Transform.localScale = new Vector3(handSide, 1f, 1f) * m_Scaling;
        if ((newMesh && handSide < 0f) || m_Talent[(int)ETalent.e_Hand].GetInt() != (int)m_PreviousHand)
        {
            if (m_FullBodyIK != null)
            {
                m_FullBodyIK.solver.Initiate(m_FullBodyIK.references.root);
            }
        }
        if (bodyChanged || outfitChanged)
        {
            m_PrevWeight = m_Talent[34];
            if (!m_BlendShaped)
            {
                // Bone thickness follows the square root of the player's weight-to-ideal ratio,
                // corrected by the mesh's own ratio, and the deviation from 1 is then stretched. A
                // raw scale of 1.1 becomes 1 + 0.1 × 1.17647052 ≈ 1.118. When the mesh proportions
                // and the player's weight are both at their ideal values, the scale is 1.
                float baseWeightRatio = Mathf.Sqrt(meshIdealWeight / proportionWeight);
                float weightScale = Mathf.Sqrt(weight / playerIdealWeight) * baseWeightRatio;
                weightScale = (weightScale - 1f) * 1.17647052f + 1f;
                // Every bone except index 0 first gets the uniform weight scale; m_BoneConfig then
                // overrides the named bones.
                i = 1;
                for (; i < m_BoneList.Length; i++)
                {
                    CSkinEntity.CBone bone = m_BoneList[i];
                    bone.m_LocalScale = weightScale;
                    bone.m_NoLocalScaleOnThisAxis = 0;
                    bone.m_HaveLocalScale = true;
                    bone.m_CancelTranslationFromParentScale = false;
                }
                j = 0;
                while (j < m_BoneConfig.Length)
                {
                    SBoneWeightScale boneWeightScale = m_BoneConfig[j];
                    CSkinEntity.CBone configBone = GetBoneByAlias(boneWeightScale.pName);
                    CAssert.Check(configBone != null, string.Empty);
                    if (configBone != null)
                    {
                        // Configured bones lerp from 1 to the weight scale by their Coeff. A Coeff
                        // of 0.5 with a scale of 1.2 gives 1.1, and a Coeff of 0 turns local
                        // scaling off for that bone.
                        float localScale = Mathf.Lerp(1f, weightScale, boneWeightScale.Coeff);
                        configBone.m_NoLocalScaleOnThisAxis = boneWeightScale.NotOnAxis;
                        configBone.m_LocalScale = localScale;
                        configBone.m_HaveLocalScale = boneWeightScale.Coeff != 0f;
                        configBone.m_CancelTranslationFromParentScale = boneWeightScale.CancelTranslationFromParentScale;
                    }
                    j++;
                }
            }
            // After the bone scales are set, ApplyScaling pushes them to the rig, the skin mesh
            // layer takes this player as its base, and the animation scaling is recomputed. When
            // nothing changed, only the layer's player reference is refreshed.
            ApplyScaling();
            m_SkinMeshLayer.SetBase(this);
            m_ScalingForAnim = GetScalingForAnim().GetFloatChecked();
        }
        else
        {
            m_SkinMeshLayer.m_Player = this;
        }
        SaveNew();
        bool wasActive = m_Obj.activeSelf;
        SetRacketBaseTransform();
        LoadAllAnim(newMesh);
        // Layer and probe usage are switched only when the mode differs from the previous call or
        // the mesh is new. The menu uses the Menu3D layer with light and reflection probes off.
        if ((UpdateForMenu ^ m_PrevUpdateForMenu) || newMesh)
        {
            SetLayer(UpdateForMenu ? "Menu3D" : "Default");
            SetLightAndReflectionProbes(UpdateForMenu ? UnityEngine.Rendering.LightProbeUsage.Off : UnityEngine.Rendering.LightProbeUsage.BlendProbes, UpdateForMenu ? UnityEngine.Rendering.ReflectionProbeUsage.Off : UnityEngine.Rendering.ReflectionProbeUsage.Simple);
            m_PrevUpdateForMenu = UpdateForMenu;
        }
        if (!UpdateForMenu)
        {
            m_Obj.SetActive(value: true);
            m_MenuObject3d.enabled = false;
        }
        else
        {
            m_Animator.m_Animator.updateMode = AnimatorUpdateMode.Normal;
            // In the menu, idle is restarted from its beginning unless the character is active and
            // already idle or in T-pose.
            if (!(m_Animator.m_CurrentAnim == EAnimation.e_Idle || m_Animator.m_CurrentAnim == EAnimation.es_TPose) || !m_Obj.activeSelf)
            {
                m_Animator.PlayDirectNormalized(EAnimation.e_Idle, 0f);
            }
        }
        // Match mode animates in step with physics. Menu mode uses unscaled time, so it ignores
        // the game's time scale.
        m_Animator.m_Animator.updateMode = ((!UpdateForMenu) ? AnimatorUpdateMode.AnimatePhysics : AnimatorUpdateMode.UnscaledTime);
        // The sweet-spot flag accumulates across menu calls through OR. It is only consumed, and
        // cleared, by the next non-menu call, so a change made in the menu is still recalculated
        // for the match.
        m_NewMeshForCalculateSweetSpot |= m_Talent[(int)ETalent.e_Hand].GetInt() != (int)m_PreviousHand || newMesh || heightChanged;
        if (!UpdateForMenu)
        {
            SetupAnimationMirroring(m_NewMeshForCalculateSweetSpot);
            m_NewMeshForCalculateSweetSpot = false;
        }
        if (m_FullBodyIK != null && (newMesh || m_Talent[(int)ETalent.e_Hand].GetInt() != (int)m_PreviousHand))
        {
            // The main hand pulls the body fully and reaches almost all the way; the off hand does
            // not pull and barely reaches.
            RootMotion.FinalIK.FBIKChain mainHandChain = GetMainHandChain();
            RootMotion.FinalIK.FBIKChain offHandChain = GetOffHandChain();
            mainHandChain.pull = 1f;
            mainHandChain.reach = 0.9f;
            offHandChain.pull = 0f;
            offHandChain.reach = 0.1f;
        }
        if (stopWatchStarted)
        {
            CToo.m_StopWatch.Stop();
        }
        // This is stored last so that every hand-change test above compared against the previous
        // call's hand.
        m_PreviousHand = (EHand)m_Talent[(int)ETalent.e_Hand].GetInt();
        return newMesh;
    }

    internal void CreatePlantHeel()
    {
        // If the PlantHeels component already exists and is enabled, its delayed start is rerun
        // through a coroutine. On the first call it is fetched from the model, its start delay is
        // cleared, and it is disabled when the 3dEngine PlantHeel ini flag (default true) is
        // false.
        if (m_PlantHeel != null)
        {
            if (m_PlantHeel.enabled)
            {
                CToo.StartCoroutine(m_PlantHeel.DelayedStart(false));
            }
        }
        else
        {
            m_PlantHeel = m_Obj.GetComponent<PlantHeels>();
            m_PlantHeel.m_DelayStart = false;
            if (!CToo.m_Ini.GetBool("3dEngine", "PlantHeel", true))
            {
                m_PlantHeel.enabled = false;
            }
        }
    }

    internal bool IsLeftHanded()
    {
        // Left-handedness is encoded as hand talent -1; LoadModel keeps every other value at 1.
        return m_Talent[(int)ETalent.e_Hand] == -1;
    }

    internal void FindBones()
    {
        // Resolves bone aliases into cached references. The racket, clavicle and pelvis poses are
        // then read from their current transforms as base values.
        m_pBoneHandL = GetBoneByAlias("HandL");
        m_pBoneHandR = GetBoneByAlias("HandR");
        m_pBoneRacket = GetBoneByAlias("Racket");
        m_pBoneRacketDelta = GetBoneByAlias("RacketDelta", false);
        m_pBonePelvis = GetBoneByAlias("Pelvis");
        m_pBoneRootRotation = GetBoneByAlias("RootRotation");
        m_pBoneBase = GetBoneByAlias("Base");
        m_pBoneHead = GetBoneByAlias("Head");
        m_pBoneNeck = GetBoneByAlias("Neck");
        m_pBoneSpine = GetBoneByAlias("Spine");
        m_pBoneUpperSpine = GetBoneByAlias("UpperSpine");
        m_pBoneLegLeft = GetBoneByAlias("ThighL");
        m_pBoneLegRight = GetBoneByAlias("ThighR");
        m_pBoneClavicleLeft = GetBoneByAlias("ClavicleL");
        m_pBoneClavicleRight = GetBoneByAlias("ClavicleR");
        m_pBoneRacketMesh = GetBoneByAlias("RacketMesh");
        m_pBoneRacketVisible = GetBoneByAlias("RacketVisible", false);
        m_pBoneArmTwist0L = GetBoneByAlias("ArmTwist0L", false);
        m_pBoneArmTwist1L = GetBoneByAlias("ArmTwist1L", false);
        m_pBoneArmTwist0R = GetBoneByAlias("ArmTwist0R", false);
        m_pBoneArmTwist1R = GetBoneByAlias("ArmTwist1R", false);
        m_pBoneUpperArmL = GetBoneByAlias("UpperArmL", false);
        m_pBoneUpperArmR = GetBoneByAlias("UpperArmR", false);
        bool hasFullBodyIk = m_FullBodyIK != null;
        // The sweet-spot, off-hand and hand-center aliases receive, as their second argument,
        // whether full-body IK exists.
        m_pBoneSweetSpot = GetBoneByAlias("SweetSpot", hasFullBodyIk);
        m_pBoneOffHandRegular = GetBoneByAlias("OffHandRegular", hasFullBodyIk);
        m_pBoneOffHandAlternate = GetBoneByAlias("OffHandAlternate", hasFullBodyIk);
        m_pBoneHandCenterL = GetBoneByAlias("HandCenterL", hasFullBodyIk);
        m_pBoneHandCenterR = GetBoneByAlias("HandCenterR", hasFullBodyIk);
        if (m_pBoneRacket != null)
        {
            m_RacketBasePos = m_pBoneRacket.m_Transform.localPosition;
            m_RacketBaseRotation = m_pBoneRacket.m_Transform.localRotation;
        }
        if (m_pBoneClavicleLeft != null)
        {
            m_ClavicleLeftBasePos = m_pBoneClavicleLeft.m_Transform.localPosition;
        }
        if (m_pBoneClavicleRight != null)
        {
            m_ClavicleRightBasePos = m_pBoneClavicleRight.m_Transform.localPosition;
        }
        // The pelvis base position is recorded in local space, but its base rotation in world
        // space.
        m_IK.m_PelvisBasePos = m_pBonePelvis.m_Transform.localPosition;
        m_IK.m_PelvisBaseRot = m_pBonePelvis.m_Transform.rotation;
        // Head world axes are clamped to -3..3 and the hand up axis to 0..2. X defaults to -3, Y
        // to 1 and the hand up axis to 1.
        m_HeadWorldAxisX = Mathf.Clamp(CGameTe.m_pModelIni.GetInt(m_BoneSectionName, "HeadAxisWorldX", -3), -3, 3);
        m_HeadWorldAxisY = Mathf.Clamp(CGameTe.m_pModelIni.GetInt(m_BoneSectionName, "HeadAxisWorldY", 1), -3, 3);
        m_HeadWorldAxisZ = Mathf.Clamp(CGameTe.m_pModelIni.GetInt(m_BoneSectionName, "HeadAxisWorldZ"), -3, 3);
        m_HandUpAxis = Mathf.Clamp(CGameTe.m_pModelIni.GetInt(m_BoneSectionName, "HandUpAxis", 1), 0, 2);
        // The ball offset in the hand center defaults to "-10 4 0" and the hand bounce scale to 1.
        m_BallLocalPosInHandCenter = CToo.ParseSPointTF(CGameTe.m_pModelIni.GetString(m_BoneSectionName, "HandCenter", "-10 4 0"));
        m_HandBounceScale = new CTooFloat(CGameTe.m_pModelIni.GetString(m_BoneSectionName, "HandBounceScale", "1"));
    }

    internal void SetupAnimationMirroring(bool NewMesh)
    {
        // The sweet spot is calculated one frame later through a coroutine, whereas
        // SetAnimatorMirroring calculates it at once.
        CToo.StartCoroutine(DelayedCalculatePersonalSweetspot(NewMesh));
    }

    internal void SetAnimatorMirroring(bool AllNewAnimation)
    {
        CalculatePersonalSweetspot(AllNewAnimation);
    }

    private IEnumerator SetAnimatorMirroringSub(bool Wait, bool AllNewAnimation)
    {
        // With Wait, the object is activated, one frame passes, and it is activated again before
        // Mirroring is set on both the player's and the skin layer's animators. Another frame then
        // passes before the sweet spot is calculated. Without Wait, only the parameter is set.
        if (Wait)
        {
            m_Obj.SetActive(value: true);
            yield return null;
            m_Obj.SetActive(value: true);
        }
        m_Animator.m_Animator.SetBool("Mirroring", IsLeftHanded());
        m_SkinMeshLayer.m_Animator.m_Animator.SetBool("Mirroring", IsLeftHanded());
        if (Wait)
        {
            yield return null;
            CalculatePersonalSweetspot(AllNewAnimation);
        }
    }

    private IEnumerator DelayedCalculatePersonalSweetspot(bool AllNewAnimation)
    {
        yield return null;
        CalculatePersonalSweetspot(AllNewAnimation);
    }

    internal void MirrorAnimation()
    {
    }

    internal new void ApplyScaling()
    {
        // Blend-shaped models reset the racket bone to unit scale before the base scaling runs.
        if (m_BlendShaped)
        {
            m_pBoneRacket.m_Transform.localScale = Vector3.one;
        }
        base.ApplyScaling();
    }

    internal void SetAutoTalent(bool ClearTalent = false)
    {
        // Talent 0 is zeroed for every non-AI player, and for AI players only when the network
        // status is at least 1.
        if (m_Info.Soul == ESoul.e_AI)
        {
            if ((int)CNetworkSys.m_Status >= 1)
            {
                m_Talent[0] = 0;
            }
        }
        else
        {
            m_Talent[0] = 0;
        }
    }

    internal void SetGrunt()
    {
        // A bank Grunt of 0 gives -1, meaning no grunt; so does a type count of 0. Otherwise the
        // value wraps by NbType and is offset by 52, and female grunts are also offset by the male
        // count. For example, Grunt 3 with four types gives 2 + 52 = 54, or 58 for a female when
        // males also have four.
        m_Grunt = m_InfoBnk.Grunt - 1;
        int nbType = CToo.m_Ini.GetInt(m_Info.Female ? "Female_Grunt" : "Male_Grunt", "NbType");
        if (nbType == 0)
        {
            m_Grunt = -1;
        }
        else if (m_Grunt != -1)
        {
            m_Grunt %= nbType;
            m_Grunt += 52;
            if (m_Info.Female)
            {
                m_Grunt += CToo.m_Ini.GetInt("Male_Grunt", "NbType");
            }
        }
    }

    internal CTooFloat GetMaxEnergyLevel()
    {
        // Negative short-term form counts as 0. At or above m_MaxEnergyThreshold, the limit runs
        // linearly from m_EnergyLevelAtThreshold at the threshold to 1 at full form. Below the
        // threshold a second formula applies, whose bracketed sum is 2 at the threshold and
        // shrinks as form drops.
        CTooFloat shortTermForm = CMath.Max(CTF.m_0, GetSkillRate(ESkill.e_ShortTermForm));
        if (shortTermForm >= m_MaxEnergyThreshold)
        {
            return CMath.Lerp(CTF.m_1, m_EnergyLevelAtThreshold, ((CTooFloat)1 - shortTermForm) / ((CTooFloat)1 - m_MaxEnergyThreshold));
        }
        return m_EnergyLevelAtThreshold * ((CTooFloat)1 - (m_MaxEnergyThreshold - shortTermForm) + ((CTooFloat)1 - (m_MaxEnergyThreshold - shortTermForm) / m_MaxEnergyThreshold)) >> 1;
    }

    internal void ApplyFormOfDayAndSurface(bool DoLastReset = true, bool Loading = false)
    {
        // Every branch rebuilds the affected skills from m_OriginalSkill, so calling this again
        // does not compound earlier losses and bonuses.
        if (m_FormOfDay >= 0)
        {
            if (m_FormOfDay <= 1)
            {
                // A form between 0 and 1 scales skills down, and power skills take half the loss.
                // With form 0.6, a normal skill is multiplied by 0.6 and a power skill by 0.8.
                CTooFloat powerForm = (m_FormOfDay + 1) / 2;
                for (int i = 0; i < 42; i++)
                {
                    if (CWorldTour.m_SkillAffectedByFormOfDay[i])
                    {
                        m_Skill[i] = m_OriginalSkill[i] * (CPlayerBnk.m_SkillIsPower[i] ? powerForm : m_FormOfDay);
                    }
                }
            }
            else
            {
                // Above 1, the bonus is applied to the gap to 100, counted as at least 0.5. At
                // form 1.2, skill 80 gains 20 × 0.2 = 4 (a power skill gains 2), and a skill of
                // 100 still gains 0.5 × 0.2 = 0.1.
                CTooFloat formBonus = m_FormOfDay - 1;
                CTooFloat powerFormBonus = formBonus / 2;
                for (int j = 0; j < 42; j++)
                {
                    if (CWorldTour.m_SkillAffectedByFormOfDay[j])
                    {
                        CTooFloat bonus = (CPlayerBnk.m_SkillIsPower[j] ? powerFormBonus : formBonus);
                        m_Skill[j] = m_OriginalSkill[j] + CMath.Max(CTF.m_Half, (CTooFloat)(100) - m_OriginalSkill[j]) * bonus;
                    }
                }
            }
        }
        else
        {
            // A negative form, as set by SetDefaultValues, returns the affected skills to their
            // originals.
            for (int k = 0; k < 42; k++)
            {
                if (CWorldTour.m_SkillAffectedByFormOfDay[k])
                {
                    m_Skill[k] = m_OriginalSkill[k];
                }
            }
        }
        // Play efficiency below 1 removes that shortfall, times each skill's m_SkillToInjury
        // share. At efficiency 1 nothing is lost.
        CTooFloat factor = (CTooFloat)(1 - m_PlayEfficiency);
        for (int l = 0; l < 42; l++)
        {
            if (CWorldTour.m_SkillAffectedByFormOfDay[l])
            {
                CTooFloat injuryLoss = m_Skill[l] * factor * m_SkillToInjury[l];
                m_Skill[l] -= injuryLoss;
            }
        }
        // The surface skill is the skill indexed by the playing surface. It is blended toward the
        // neighbouring index, one up for a positive alternative value and one down for a negative
        // one, by the alternative's magnitude. The base 1 − min(100, skill)/100 is 0 at a surface
        // skill of 100, and the result is scaled by m_SurfaceLowering.
        CTooFloat surfaceAlt = (CTooFloat)(m_pCourt.m_PlayingSurfaceAlt);
        factor = m_Skill[m_pCourt.m_PlayingSurface];
        if (surfaceAlt != (CTooFloat)0)
        {
            int direction = ((surfaceAlt < 0f) ? (-1) : 1);
            factor = CMath.Lerp((CTooFloat)(factor), m_Skill[m_pCourt.m_PlayingSurface + direction], CMath.Abs(surfaceAlt));
        }
        factor = CMath.Pow((CTooFloat)(1) - CMath.Min((CTooFloat)(100), factor) / 100, CTF.Pc(es_RacketSize));
        factor *= m_SurfaceLowering;
        for (int m = 0; m < 42; m++)
        {
            if (CWorldTour.m_SkillAffectedByFormOfDay[m])
            {
                CTooFloat surfaceLoss = m_Skill[m] * factor * m_SkillToSurface[m];
                m_Skill[m] -= surfaceLoss;
            }
        }
        if (!Loading)
        {
            // Outside loading, the coaching malus is taken as a percentage and clamped to
            // 0..Pc(es_CV_MaxMalus). It removes that share of each skill, half for power skills,
            // and the XP boost is then added on top.
            CTooFloat coachingMalus = CMath.Clamp(m_CoachingMalus * CTF.m_1percent, CTF.m_0, CTF.Pc(es_CV_MaxMalus));
            CTooFloat powerCoachingMalus = coachingMalus / 2;
            for (int n = 0; n < 42; n++)
            {
                if (CWorldTour.m_SkillAffectedByFormOfDay[n])
                {
                    CTooFloat malusLoss = m_Skill[n] * (CPlayerBnk.m_SkillIsPower[n] ? powerCoachingMalus : coachingMalus);
                    m_Skill[n] -= malusLoss;
                }
            }
            ApplyXpBoost();
        }
        // Stamina moves the energy threshold between Pc(80) and Pc(es_SafeStrikeHeight). Current
        // energy and breath are then capped by the new limits.
        m_MaxEnergyThreshold = CMath.Lerp(CTF.Pc(80), CTF.Pc(es_SafeStrikeHeight), GetSkillRate(ESkill.e_Stamina));
        m_Energy = CMath.Min(m_Energy, GetMaxEnergyLevel());
        m_Breath = CMath.Min(m_Breath, GetMaxBreath());
        if (!Loading)
        {
            // This value is not written back to the ini while loading.
            m_pInGameSection.SetValue("MaxEnergyLimit", (double)m_MaxEnergyThreshold.GetFloatChecked(), CToo.m_Ini);
        }
        if (DoLastReset)
        {
            LastReset();
        }
    }

    internal void ApplyXpBoost()
    {
        // A non-positive boost adds nothing. Otherwise each affected skill gains its gap to 100,
        // counted as at least 0.5, times the boost, and power skills gain half. With a boost of
        // 0.1, skill 70 gains 3 and a power skill gains 1.5.
        if (m_XpBoost <= 0)
        {
            return;
        }
        CTooFloat halfBoost = m_XpBoost / 2;
        for (int i = 0; i < 42; i++)
        {
            if (CWorldTour.m_SkillAffectedByFormOfDay[i])
            {
                CTooFloat boost = (CPlayerBnk.m_SkillIsPower[i] ? halfBoost : m_XpBoost);
                m_Skill[i] += CMath.Max(CTF.m_Half, (CTooFloat)(100) - m_Skill[i]) * boost;
            }
        }
    }

    internal void SetDefaultValues()
    {
        // Snapshots the loaded skills into m_OriginalSkill, which ApplyFormOfDayAndSurface
        // rebuilds from. Form of day is set to -1 below, so no form applies until one is set.
        for (int i = 0; i < 42; i++)
        {
            m_OriginalSkill[i] = m_Skill[i];
        }
        m_PlayEfficiency = CTF.m_1;
        m_HumanWorldTourPlayer = false;
        // The coaching malus start is -5, raised by talent 9 read as a percentage: talent 20 gives
        // -5 × 1.2 = -6.
        m_CoachingMalusStart = -5 * ((CTooFloat)1 + m_Talent[9] * CTF.m_1percent);
        m_FormOfDay = -1;
        SetGrunt();
        m_TiredBreath = m_DefaultTiredBreath;
        // Tired breath starts from the default and shifts by how far the average of skills 19 and
        // 21 exceeds skill 34, scaled by Pc(es_AimRunGoodDist)/es_RacketLenghtAfterSweetSpot. It
        // never goes below Pc(1).
        m_TiredBreath = CMath.Max(CTF.Pc(1), m_TiredBreath + ((m_Skill[19] + m_Skill[21]) / 2 - m_Skill[34]) * CTF.Pc(es_AimRunGoodDist) / es_RacketLenghtAfterSweetSpot);
        for (int j = 0; j < m_CoachingValue.Length; j++)
        {
            CArray.Clear(m_CoachingValue[j]);
        }
        SetCoaching(ECoachingValue.e_EnergySpending, 100);
        m_TacticForCoaching = m_Skill[31].GetInt();
    }

    internal void Load(string Section, bool ForNetPlay = false)
    {
        // The section's Height and Weight are copied to ProHeight and ProWeight (defaults 185 and
        // 85) before the bank loads the section.
        CToo.m_Ini.SetValue(Section, "ProHeight", CToo.m_Ini.GetDouble(Section, "Height", 185.0));
        CToo.m_Ini.SetValue(Section, "ProWeight", CToo.m_Ini.GetDouble(Section, "Weight", 85.0));
        m_InfoBnk.Load(Section, true);
        m_InfoBnk.TourNum = (short)CToo.m_Ini.GetInt(Section, "TourNum", -1);     // a World Tour match's player (PrepareHumanMatch)
        m_Info.Load(Section);
        // AI players always use slow auto-positioning.
        if (m_Info.Soul == ESoul.e_AI)
        {
            m_Info.AutoPos = EAutoPositioning.e_AP_Slow;
        }
        for (int i = 0; i < 42; i++)
        {
            m_Skill[i] = CTooFloat.NewChecked(m_InfoBnk.Skill[i]);
        }
        // When CGame.m_TE is set, humans have skills 37 to 41 forced to 100. Every other player
        // gets the same whenever the tour is not in a match.
        if (CGame.m_TE && (m_Info.Soul == ESoul.e_Human || CGame.m_Tour.m_InMatch != CWorldTour.EInMatch.e_IM_Yes))
        {
            for (int j = 37; j <= 41; j++)
            {
                m_Skill[j] = 100;
            }
        }
        for (int k = 0; k < 35; k++)
        {
            m_Talent[k] = CTooFloat.NewChecked(m_InfoBnk.Talent[k]);
        }
        // For net play, skills are rounded to the nearest half and written back to the bank: 73.3
        // becomes byte 147 and then 73.5. Talents are narrowed to a byte, and 255 is read back as
        // -1.
        if (ForNetPlay)
        {
            for (int l = 0; l < 42; l++)
            {
                byte skillByte = (byte)(int)(m_Skill[l] * 2 + CTF.m_Half);
                m_InfoBnk.Skill[l] = (float)(int)skillByte * 0.5f;
                m_Skill[l] = CTF.Fi(skillByte) >> 1;
            }
            for (int m = 0; m < 35; m++)
            {
                byte talentByte = (byte)(int)(m_Talent[m].GetInt() + CTF.m_1percent);
                if (talentByte == byte.MaxValue)
                {
                    m_Talent[m] = -1;
                }
                else
                {
                    m_Talent[m] = talentByte;
                }
            }
        }
        SetDefaultValues();
        // In a World Tour match with a TourNum other than -1, the dates, rank history and name
        // length come from the tour's bank. Motivation sets both skill 34 and its original. A
        // human also gets play efficiency; if the coach is away, the malus start rises by 5 × (25
        // − trainer bonus) × 0.04, e.g. by 5 at bonus 0. Otherwise TourNum is reset to -1.
        if (m_pCourt.m_WorldTourMatch && m_InfoBnk.TourNum != -1)
        {
            CPlayerBnk playerBnk = CGame.m_Tour.GetPlayerBnk(m_InfoBnk.TourNum);
            CArray.CopyFrom(m_InfoBnk.Date, playerBnk.Date, 0);
            m_InfoBnk.RankPerYear = playerBnk.RankPerYear;
            m_InfoBnk.NbFirstNameChar = playerBnk.NbFirstNameChar;
            float motivation = CGame.m_Tour.GetLocalMotivation(playerBnk.TourNum);
            m_Skill[34] = (m_OriginalSkill[34] = CTooFloat.NewChecked(motivation));
            SPlayerTour playerTour = CGame.m_Tour.GetPlayerTour(m_InfoBnk.TourNum);
            if (playerTour.Human)
            {
                CCoach.SHumanExtra humanExtra = CGame.m_Tour.GetHumanExtra(playerTour);
                m_PlayEfficiency = CTooFloat.NewChecked(humanExtra.GetPlayEfficiency());
                m_HumanWorldTourPlayer = true;
                CCoach coach = CGame.m_Tour.m_Coach[playerTour.CoachNum];
                if (!coach.IsWithPlayer(m_InfoBnk.TourNum))
                {
                    float trainerBonus = CGame.m_Tour.GetTrainerBonus(playerBnk, ETrainerSkill.e_TS_Assistant, CWorldTour.EBasePoint.e_BasePoint);
                    m_CoachingMalusStart -= -5 * CTooFloat.NewChecked((25f - trainerBonus) * 4f * 0.01f);
                }
            }
        }
        else
        {
            m_InfoBnk.TourNum = -1;
        }
        LevelSet();
        m_LevelFraction = new CTooFloat((int)m_Info.LevelFraction) / es_MinPassWidth;
        m_BallDifficultyScale = CTooFloat.NewChecked(m_Info.BallDifficultyScale);
        m_PrecisionScale = CTooFloat.NewChecked(m_Info.PrecisionScale);
        m_NoAlternateAccelerationAnim = CToo.m_Ini.GetBool(Section, "NoAltAcc");
        // Outside the World Tour, auto talents are set. Inside, if WT_FormOfDay is active (and,
        // for humans, only with ApplyOnHuman), the section's FormOfDay (default 1) is blended by
        // BlendRandom toward 1 plus a Gaussian value. That value uses the Bad or Good limits,
        // depending on whether the form is below 1.
        if (!m_pCourt.m_WorldTourMatch)
        {
            SetAutoTalent();
        }
        else if (CToo.m_Ini.GetBool("WT_FormOfDay", "Active"))
        {
            if (m_Info.Soul != ESoul.e_Human || CToo.m_Ini.GetBool("WT_FormOfDay", "ApplyOnHuman"))
            {
                m_FormOfDay = new CTooFloat(CToo.m_Ini.GetString(Section, "FormOfDay", "1"));
                CTooFloat blendRandom = new CTooFloat(CToo.m_Ini.GetString("WT_FormOfDay", "BlendRandom", "0"));
                CTooFloat maxForm = new CTooFloat(CToo.m_Ini.GetString("WT_FormOfDay", (m_FormOfDay < 1) ? "BadMax" : "GoodMax", "0"));
                CTooFloat averageForm = new CTooFloat(CToo.m_Ini.GetString("WT_FormOfDay", (m_FormOfDay < 1) ? "BadAverage" : "GoodAverage", "0"));
                CTooFloat randomForm = CGameTe.GetGaussianNumberAbs((bool)maxForm ? maxForm : CTF.Pc(es_AimRunGoodDist), averageForm);
                m_FormOfDay = CMath.Lerp(m_FormOfDay, (CTooFloat)1 + randomForm, blendRandom);
            }
        }
        m_Inertia.x = (CTooFloat)0;
        m_Inertia.y = (CTooFloat)0;
        m_Rotation = (CTooFloat)0;
        m_SubjectiveAngX = (m_SubjectiveAngY = 0f);
        m_XpBoost = (m_MaxXpBoost = (CTooFloat)0);
        // Skills are derived here without coaching malus, XP boost or the final reset. m_XpBoost
        // is zeroed just above, so no earlier boost is carried in.
        ApplyFormOfDayAndSurface(DoLastReset: false, Loading: true);
        // m_MaxXpBoost ends as the average gap to 100 over the affected skills: 10 for skills at
        // 85 and 95. With no affected skills it stays 0.
        int count = 0;
        for (int n = 0; n < 42; n++)
        {
            if (CWorldTour.m_SkillAffectedByFormOfDay[n])
            {
                m_MaxXpBoost += 100 - m_Skill[n];
                count++;
            }
        }
        if (count > 0)
        {
            m_MaxXpBoost /= count;
        }
    }
}
