/*
 * Keeps two snapshots of an object's local pose, previous and new, and places the transform
 * between them with Interpolate. SaveBoth shifts the new snapshot into previous and then captures
 * the transform as the new one. The Pos/Quat overloads set position and rotation directly and
 * leave the scale snapshots as they are. Interpolate snaps to the new pose when the move is too
 * long or the coefficient reaches 1, and it reports whether it blended.
 */
using UnityEngine;

internal class CInterpolableObject3D : CObject3D
{
    internal    Vector3         m_PrevPos;
    internal    Quaternion      m_PrevQuaternion;
    internal    Vector3         m_NewPos = Vector3.zero;
    internal    Vector3         m_PrevScaleAxis = Vector3.one;
    internal    Vector3         m_NewScaleAxis = Vector3.one;
    internal    Quaternion      m_NewQuaternion = Quaternion.identity;

    // ---------------------------------------------------------------------------------------------
    internal                CInterpolableObject3D(){}
    // ---------------------------------------------------------------------------------------------
    internal                CInterpolableObject3D(string MeshName, CObject3D.EGrabMaterial GrabMaterial = CObject3D.EGrabMaterial.e_No)
    {
        LoadMesh(MeshName, GrabMaterial);
    }
    // ---------------------------------------------------------------------------------------------
    internal void SavePreviousFromCurrent()
    {
        // With no transform loaded, the snapshots stay unchanged.
        if (m_Transform != null)
        {
            m_PrevPos           = m_Transform.localPosition;
            m_PrevQuaternion    = m_Transform.localRotation;
            m_PrevScaleAxis     = m_Transform.localScale;
        }
    }

    // ---------------------------------------------------------------------------------------------
    internal void   SaveNew()
    {
        if (m_Transform != null)
        {
            m_NewPos            = m_Transform.localPosition;
            m_NewQuaternion     = m_Transform.localRotation;

            m_NewScaleAxis      = m_Transform.localScale;
        }
    }

    // ---------------------------------------------------------------------------------------------
    internal void   SavePrevious(Vector3 Pos, Quaternion Quat)
    {
        m_PrevPos           = Pos;
        m_PrevQuaternion    = Quat;
    }
    // ---------------------------------------------------------------------------------------------
    internal void   SavePrevious()
    {
        m_PrevPos           = m_NewPos;
        m_PrevQuaternion    = m_NewQuaternion;

        m_PrevScaleAxis     = m_NewScaleAxis;
    }
    // ---------------------------------------------------------------------------------------------
    internal void   SaveNew(Vector3 Pos, Quaternion Quat)
    {
        m_NewPos            = Pos;
        m_NewQuaternion     = Quat;
    }

    // ---------------------------------------------------------------------------------------------
    internal void   SaveBoth()
    {
        // The order matters: capturing first would make the previous snapshot equal the new one.
        SavePrevious();
        SaveNew();
    }

    // ---------------------------------------------------------------------------------------------
    internal bool   Interpolate(float Coeff, float MaxDistance = 1)
    {
        // Comparing squared lengths avoids a square root. For example, DiffPos (0.6, 0.8, 0) has
        // length 1, so with the default MaxDistance of 1 it snaps. The position expression below
        // equals m_PrevPos + DiffPos × Coeff, so Coeff 0.25 puts the object a quarter of the way
        // along.
        Vector3     DiffPos     = m_NewPos - m_PrevPos;

        // Don't interpolate if pos is too far from previous
        if (Vector3.Dot(DiffPos, DiffPos) >= CMath.Squared(MaxDistance) || Coeff >= 1)
        {
            m_Transform.localPosition   = m_NewPos;
            m_Transform.localRotation   = m_NewQuaternion;
            m_Transform.localScale      = m_NewScaleAxis; 

            // false tells callers that no blending took place this time.
            return false;
        }
        else
        {
            // performance : not 100% sure it's equivalent in term of result

            m_Transform.localPosition   = m_NewPos - DiffPos * (1.0f - Coeff);
            // Quaternion.Lerp and Vector3.Lerp clamp Coeff to the 0–1 range.
            m_Transform.localRotation   = Quaternion.Lerp(m_PrevQuaternion, m_NewQuaternion, Coeff);

            m_Transform.localScale = Vector3.Lerp(m_PrevScaleAxis, m_NewScaleAxis, Coeff);
            return true;
        }
    }
}
