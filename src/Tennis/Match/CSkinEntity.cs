/*
 * Loads a skinned character, wraps every transform under it in a CBone, and finds m_1stSkinMesh,
 * the index that limits which bones get per-bone work. Indices 1 up to m_1stSkinMesh − 1 are
 * handled by SaveNew, SavePrevious, SaveBoth, Interpolate and ApplyScaling. Index 0 is the root,
 * which the base class moves, and a value of −1 or 0 makes those loops do nothing. Name lookups
 * skip index 0 and ignore case. CBone.ApplyScaling builds each bone's scale from its prefab scale,
 * a user scale and a local scale that children can divide back out.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

// regroups a character body (with skin and bones)
internal class CSkinEntity : CInterpolableObject3D
{
    internal CBone[]    m_BoneList;
    internal int        m_1stSkinMesh;
    internal bool       m_BlendShaped;
    internal float      m_Scaling                           = 1.0f;

    public CSkinEntity() { }

    // ---------------------------------------------------------------------------------------------
    internal override void Uninit()
    {
        // Resets the bone data so that a later LoadMesh rebuilds it from scratch.
        m_BoneList          = null;
        m_Scaling           = 1.0f;
         m_1stSkinMesh       = 0;

        base.Uninit();
    }
    // ---------------------------------------------------------------------------------------------
    internal void LoadMesh(string MeshName, CObject3D.EGrabMaterial GrabMaterials = CObject3D.EGrabMaterial.e_No, bool NeedInterpolation = false, bool ForceReload = false, bool NeedToKnow1stSkinMesh = false)
    {
        // The root object grabs no material. GrabMaterials is passed to each CBone instead.
        base.LoadMesh(MeshName, CObject3D.EGrabMaterial.e_No, ForceReload);

        // Save hierarchy
        Transform[] transforms = m_Obj.GetComponentsInChildren<Transform>(true);
        // GetComponentsInChildren(true) returns the root itself first and includes inactive
        // children, so index 0 is m_Obj's transform.
        m_BoneList = new CBone[transforms.Length];
        for (int i = 0; i < transforms.Length; i++)
        {
            // Parents are not known yet. The next loop links them once every bone exists.
            m_BoneList[i] = new CBone(transforms[i], GrabMaterials, NeedInterpolation);
        }

        // find 1st skinned mesh (first bone F from which all bones are children of F, or are linked to another skinned mesh root bone)
        // on Sinbad it is "Male_1" (id 1)
        // do not grab the 1st one below this one ( in the Fox, there are 2 of them )
        {
            // The first qualifying skinned mesh is passed over and the second one is taken.
            bool    PleaseGrabIt    = true;

            m_1stSkinMesh           = -1;
            for (int i = 1; i < transforms.Length; i++)
            {
                CBone   Bone    = m_BoneList[i];

                if (Bone.m_Transform.parent != null)
                {
                    // GetBone skips index 0, so a direct child of the root gets a null parent.
                    // With duplicate names, the first match wins.
                    Bone.m_Parent   = GetBone(Bone.m_Transform.parent.name);

                    // discard 1st one
                    if (Bone.m_Parent == null  &&  m_1stSkinMesh < 0  &&  Bone.m_Transform.GetComponent<SkinnedMeshRenderer>() != null)
                    {
                        // A bone qualifies when it has no parent bone, no index is set yet, and it
                        // carries a SkinnedMeshRenderer. If bones 1 and 5 qualify, m_1stSkinMesh
                        // becomes 5 and bones 1–4 get per-bone work.
                        if (PleaseGrabIt)
                            PleaseGrabIt    = false;
                        else
                        {
                            m_1stSkinMesh   = i;
                            // Stopping here leaves m_Parent unset for later bones, which the
                            // per-bone loops never reach.
                            break;
                        }
                    }
                }
            }

            // m_1stSkinMesh stays −1, so every per-bone loop is skipped.
            if (m_1stSkinMesh == -1  &&  NeedToKnow1stSkinMesh)
            {
                UnityEngine.Debug.LogWarningFormat("1stSkinMesh not found for Player with Model {0}", MeshName);
            }
        }
    }

    // ---------------------------------------------------------------------------------------------
    internal void   SaveNew()
    {
        // These methods hide the base ones and do not override them, so only a call through a
        // CSkinEntity reference runs the bone loop.
        base.SaveNew();

        for (int i = 1; i < m_1stSkinMesh; i++)
        {
            CBone   Bone = m_BoneList[i];
            // m_Interpolation exists only when LoadMesh ran with NeedInterpolation.
            Bone.m_Interpolation.SaveNew(Bone.m_Transform);
        }
    }
    // ---------------------------------------------------------------------------------------------
    internal void       SavePrevious()
    {
        base.SavePrevious();

        for (int i = 1; i < m_1stSkinMesh; i++)
        {
            m_BoneList[i].m_Interpolation.SavePrevious();
        }
    }
    // ---------------------------------------------------------------------------------------------
    internal void       SaveBoth()
    {
        base.SaveBoth();

        for (int i = 1; i < m_1stSkinMesh; i++)
        {
            CBone   Bone = m_BoneList[i];
            Bone.m_Interpolation.SaveBoth(Bone.m_Transform);
        }
    }

    // ---------------------------------------------------------------------------------------------
    internal bool   Interpolate(float Coeff, float MaxDistance = 1)
    {
        // Bones blend only when the root blended. When the root snaps, bones keep whatever pose
        // they already have.
        if (base.Interpolate(Coeff, MaxDistance))
        {
            for (int i = 1; i < m_1stSkinMesh; i++)
            {
                CBone   Bone = m_BoneList[i];
                Bone.m_Interpolation.Interpolate(Bone.m_Transform, Coeff);
            }

            return true;
        }
        return false;
    }
    // ---------------------------------------------------------------------------------------------
    internal CBone  GetBone(string BoneName, bool Warning = false)
    {
        // Starts at 1, so the root's own name never matches, and the first case-insensitive match
        // is returned.
        for (int i = 1; i < m_BoneList.Length; i++)
        {
            CBone   Bone = m_BoneList[i];
            if (string.Equals(Bone.m_Transform.name, BoneName, StringComparison.OrdinalIgnoreCase))
                return Bone;
        }

        if (Warning)
            Debug.LogWarningFormat("Warning: Can't find bone '{0}'", BoneName);

        return null;
    }
    internal int    GetBoneIndex(string BoneName)
    {
        for (int i = 1; i < m_BoneList.Length; i++)
        {
            CBone   Bone = m_BoneList[i];
            if (string.Equals(Bone.m_Transform.name, BoneName, StringComparison.OrdinalIgnoreCase))
                return i;
        }
        // −1 means no bone other than the root has that name.
        return -1;
    }
    // ---------------------------------------------------------------------------------------------
    // BoneName included, (for example for lips_L, lips_R it will search for lips
    internal void   SetBoneVisibility(string BoneName, bool Visible, bool RootName = false)
    {
        // With RootName, every matching bone is toggled. Otherwise the loop stops at the first
        // exact, case-insensitive match.
        for (int i = 1; i < m_BoneList.Length; ++i)
        {
            CBone           Bone    = m_BoneList[i];
            Transform       t       = Bone.m_Transform;

            if (RootName)
            {
                if(!CToo.StartsWithCase(t.name, BoneName))
                    continue;
            }
            else
            {
                if (!string.Equals(t.name, BoneName, StringComparison.OrdinalIgnoreCase))
                    continue;
            }

            // Deactivating a bone's object also hides everything parented under it.
            t.gameObject.SetActive(Visible);
            if (!RootName)
                break;
        }
    }

    // ---------------------------------------------------------------------------------------------
    internal void   SetBoneScale(string BoneName, float Scale, bool Mul)
    {
        // Unknown names are ignored. With Mul, 1.2 × 0.5 gives 0.6. Either way the value only
        // shows after ApplyScaling.
        CBone   Bone = GetBone(BoneName);
        if (Bone != null)
        {
            if (Mul)
                Bone.m_Scale = Bone.m_Scale * Scale;
            else
                Bone.m_Scale = Scale;
        }
    }

    // ---------------------------------------------------------------------------------------------
    internal static float   GetBoneScale(CBone Bone)
    {
        return Bone.m_Scale;
    }

    // ---------------------------------------------------------------------------------------------
    internal void   ApplyScaling()
    {
        // don't touch root
        for (int i = 1; i < m_1stSkinMesh; i++)
        {
            // Each bone reads its parent's m_LocalScale, set beforehand, to undo the inherited
            // factor.
            CBone   Bone = m_BoneList[i];
            Bone.ApplyScaling();
        }
    }

    // ---------------------------------------------------------------------------------------------
    internal void   SetLayer(string LayerName)
    {
        int     Layer   = LayerMask.NameToLayer(LayerName);

        SetLayer(Layer);
    }

    // ---------------------------------------------------------------------------------------------
    internal void   SetLayer(int Layer)
    {
        // Starts at 0, so the root's layer changes too.
        for (int i = 0; i < m_BoneList.Length; i++)
        {
            m_BoneList[i].m_Transform.gameObject.layer = Layer;
        }
    }

    // ---------------------------------------------------------------------------------------------
    internal void   SetRenderingLayer(string LayerName)
    {
    }

    // ---------------------------------------------------------------------------------------------
    internal void   SetLightAndReflectionProbes(LightProbeUsage Usage, ReflectionProbeUsage Reflection)
    {

        for (int i = 0; i < m_BoneList.Length; i++)
        {
            // Only each bone's own Renderer is read, not those of its children.
            Renderer    Rend = m_BoneList[i].m_Transform.GetComponent<Renderer>();
            if (Rend != null)
            {
                Rend.lightProbeUsage        = Usage;
                Rend.reflectionProbeUsage   = Reflection;
            }
        }
    }

    // ---------------------------------------------------------------------------------------------
    internal class CBone
    {
        // ---------------------------------------------------------------------------------------------
        internal CInterpolation     m_Interpolation;

        // ---------------------------------------------------------------------------------------------
        internal Transform          m_Transform;

        // ---------------------------------------------------------------------------------------------
        // in 3DsMax, when we want to work at a given scaling, we send a < 1 value in the pivot conversion matrix, to avoid unexpected scaling axis direction.
        // for example a local matrix + angle at 90 + scaling 0.5 will produced a final matrix of angle 90, scaling 0.5 (instead if scaling 0.5,-0.5,0.5)
        // so we can't just scale up and with the computation :  m_PrefabScale * m_Scale * m_LocalScale

        // so we use m_PrefabScale * m_Scale  + m_LocalScale for animations scaling
        // this way, lengths can be changed using the editor directly ! need additionnal adjustment for bones not oriented along the X axis
        // since the unity Y axis is 2-3
        internal Boolean            m_HaveLocalScale;
        /// <summary>
        /// When true, ApplyScaling divides this bone's local position by the parent's m_LocalScale.
        /// </summary>
        internal Boolean            m_CancelTranslationFromParentScale;
        /// <summary>
        /// Captured once at construction, so it is the base that every ApplyScaling call starts
        /// from.
        /// </summary>
        internal Vector3            m_PrefabScale;
        /// <summary>
        /// A uniform factor applied on all three axes.
        /// </summary>
        internal float              m_Scale;
        /// <summary>
        /// Applied on every axis except m_NoLocalScaleOnThisAxis, and divided back out of children
        /// whose parent has m_HaveLocalScale.
        /// </summary>
        internal float              m_LocalScale;
        /// <summary>
        /// −1 scales all axes. A value from 0 to 2 leaves that axis out of the local scale.
        /// </summary>
        internal int                m_NoLocalScaleOnThisAxis    = -1;

        // ---------------------------------------------------------------------------------------------
        internal Material[]         m_Material;
        internal bool[]             m_1stPartForTexture;
        /// <summary>
        /// Null for direct children of the root and for bones after the index where LoadMesh
        /// stopped its scan.
        /// </summary>
        internal CBone              m_Parent;
        /// <summary>
        /// True for an active bone with no enabled Renderer of its own.
        /// </summary>
        internal bool               m_RecordForReplay;

        public override string ToString()
        {
            return m_Transform != null? m_Transform.name     : "--null--";
        }
        // ---------------------------------------------------------------------------------------------
        internal CBone(Transform t, CObject3D.EGrabMaterial GrabMaterials, bool NeedInterpolation)
        {
            m_Transform         = t;
            m_PrefabScale       = t.localScale;
            // Both start at 1, so ApplyScaling first reproduces the prefab scale.
            m_Scale     = m_LocalScale      = 1;
            if (GrabMaterials != CObject3D.EGrabMaterial.e_No)
            {
                Renderer rend = t.GetComponent<Renderer>();
                if (rend != null)
                    m_Material = (GrabMaterials == CObject3D.EGrabMaterial.e_Instancied) ? rend.materials : rend.sharedMaterials;
                // One flag per material slot.
                if (m_Material != null)
                    m_1stPartForTexture = new bool[m_Material.Length];

            }
            Renderer    myRenderer = m_Transform.GetComponent<Renderer>();
            m_RecordForReplay   = (myRenderer == null  ||  !myRenderer.enabled)  &&  t.gameObject.activeSelf ;

            if (NeedInterpolation)
                m_Interpolation = new CInterpolation();
        }

        // ---------------------------------------------------------------------------------------------
        internal void   ApplyScaling()
        {
            // Example: prefab (1, 1, 1), m_Scale 2, m_LocalScale 1.5 gives (3, 3, 3). If the
            // parent has local scale 1.5, it gives (2, 2, 2). With axis 0 excluded, it gives (2,
            // 3, 3).
            Vector3 PrefabScaleWithScale    = m_PrefabScale * m_Scale;
            float   LocalScale              = m_LocalScale;

            if (m_Parent!= null)
            {
                // A child's size already includes the parent's localScale, so dividing here undoes
                // the parent's local factor.
                if (m_Parent.m_HaveLocalScale)
                    LocalScale  /= m_Parent.m_LocalScale;

                // cancel translation if needed, just divide again its local coords by the scaling.
                if (m_CancelTranslationFromParentScale)
                {
                   // The division is applied to the current localPosition on every call, except on
                   // the parent's excluded axis.
                   Vector3 LocalPos = m_Transform.localPosition;

                    for (int i = 0; i < 3; i++)
                        if (i != m_Parent.m_NoLocalScaleOnThisAxis)
                            LocalPos[i] /= m_Parent.m_LocalScale;

                    m_Transform.localPosition = LocalPos;
                }
            }

            for (int i = 0; i < 3; i++)
                if (i != m_NoLocalScaleOnThisAxis)
                    PrefabScaleWithScale[i] *= LocalScale;

            m_Transform.localScale = PrefabScaleWithScale;
        }

        // ---------------------------------------------------------------------------------------------
        internal class CInterpolation
        {
            /// <summary>
            /// Position is local but rotation is world, unlike the root's snapshots, which are both
            /// local.
            /// </summary>
            internal Vector3    m_PrevPos;
            internal Vector3    m_NewPos;
            internal Quaternion m_PrevQuat;
            internal Quaternion m_NewQuat;

            // ---------------------------------------------------------------------------------------------
            internal    void    SaveNew(Transform Trans)
            {
                m_NewPos    = Trans.localPosition;
                // World rotation is captured here, and Interpolate writes world rotation back.
                m_NewQuat   = Trans.rotation;
            }

            // ---------------------------------------------------------------------------------------------
            internal    void    SavePrevious()
            {
                m_PrevPos       = m_NewPos;
                m_PrevQuat      = m_NewQuat;
            }
            // ---------------------------------------------------------------------------------------------
            internal    void    SaveBoth(Transform Trans)
            {
                SavePrevious();
                SaveNew(Trans);
            }
            // ---------------------------------------------------------------------------------------------
            internal    void    Interpolate(Transform Trans, float Coeff)
            {
                // LerpUnclamped extrapolates outside 0–1. Coeff 1.5 goes half a step past the new
                // pose. The CSkinEntity path only calls this for Coeff below 1.
                Trans.localPosition = Vector3.LerpUnclamped(m_PrevPos, m_NewPos, Coeff);
                Trans.rotation      = Quaternion.LerpUnclamped(m_PrevQuat, m_NewQuat, Coeff);
            }
        }
    }
}
