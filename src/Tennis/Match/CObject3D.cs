/*
 * Owns one loaded game object with its transform and, if asked, one material, and converts court
 * coordinates to Unity local positions. LoadMesh loads only when the requested name differs from
 * the current object's name, ignoring case. It destroys the old object through Uninit first, then
 * renames the new one to the requested name so that later comparisons match. GetWorldPos swaps y
 * and z and scales by 0.01, and SetPos writes the result to the local position.
 */
using System;
using UnityEngine;

internal class CObject3D
{
    // Enums:
    // --------------------------------------------------------------------------------------------- 
    internal enum EGrabMaterial
    {
        e_No,
        /// <summary>
        /// sharedMaterial is the asset used by every renderer that shares it, so edits reach all of
        /// them.
        /// </summary>
        e_Shared,
        /// <summary>
        /// Renderer.material returns a copy of the material for that one renderer.
        /// </summary>
        e_Instancied
    }

    // Attributes:
    // ---------------------------------------------------------------------------------------------
    internal    GameObject  m_Obj;
    internal    Transform   m_Transform;
    internal    Material    m_Material;

    // ---------------------------------------------------------------------------------------------
    public CObject3D()
    {
    }
    // ---------------------------------------------------------------------------------------------
    internal CObject3D(string MeshName, EGrabMaterial GrabMaterial = EGrabMaterial.e_No, bool Desactivate = false)
    {
        LoadMesh(MeshName, GrabMaterial, false);
        if (Desactivate)
        {
            // The object is loaded first and then hidden, so m_Obj is valid either way.
            m_Obj.SetActive(false);
        }
    }
    public override string ToString()
    {
        return m_Obj != null ? m_Obj.name : "<none>";
    }
    // ---------------------------------------------------------------------------------------------
    internal virtual void   Uninit()
    {
        // Clears the references so that ToString and LoadMesh treat the object as unloaded.
        CToo.Destroy(ref m_Obj);
        m_Transform = null;
        m_Material  = null;
    }

    // ---------------------------------------------------------------------------------------------
    internal void   LoadMesh(string MeshName, CObject3D.EGrabMaterial GrabMaterial = EGrabMaterial.e_No, bool ForceReload = false)
    {
        // If same mesh, do nothing
        if (m_Obj == null || !m_Obj.name.Equals(MeshName, StringComparison.OrdinalIgnoreCase))
        {
            // First detach if previously attached
            if (m_Obj != null)
                Uninit();

            m_Obj = CGameSys.LoadObject(MeshName);
            // Renaming to the requested name is what lets the next LoadMesh spot the same mesh.
            m_Obj.name = MeshName;
            m_Transform = m_Obj.transform;


            if (GrabMaterial != EGrabMaterial.e_No)
            {
                // Only the first Renderer found under the object supplies the material.
                Renderer rend = m_Obj.GetComponentInChildren<Renderer>();
                if (rend != null)
                    m_Material = (GrabMaterial == EGrabMaterial.e_Instancied) ? rend.material : rend.sharedMaterial;
                else
                    Debug.LogWarningFormat("Couldn't find a Renderer in {0}", MeshName);
            }
        }
    }
    // ---------------------------------------------------------------------------------------------
    internal void   SetActive(bool Active)
    {
        // Activate only if needed
        if (m_Obj.activeSelf ^ Active)
            m_Obj.SetActive(Active);
    }
    // ---------------------------------------------------------------------------------------------
    internal void   NumerizeName(int Num, string Prefix = null)
    {
        // For example, Num 3 on "Ball" with Prefix "X" gives "3-BallX".
        m_Obj.name = Num + "-" + m_Obj.name;

        if (Prefix != null)
            m_Obj.name += Prefix;
    }

    // ---------------------------------------------------------------------------------------------
    internal static Vector3 GetWorldPos(Vector3 PosInCourt)
    {
        // Court (x, y, z) becomes (x, z, y) × 0.01, so (100, 200, 50) gives (1, 0.5, 2).
        return new Vector3(PosInCourt.x, PosInCourt.z, PosInCourt.y) * 0.01f;
    }

    // ---------------------------------------------------------------------------------------------
    internal static Vector3 GetWorldPos(SPointTF PosInCourt)
    {
        // Same mapping, with each fixed component converted through GetFloatChecked.
        return new Vector3(PosInCourt.x.GetFloatChecked(), PosInCourt.z.GetFloatChecked(), PosInCourt.y.GetFloatChecked()) * 0.01f;
    }

    // ---------------------------------------------------------------------------------------------
    internal void   SetPos(Vector3 PosInCourt)
    {
        m_Transform.localPosition   = GetWorldPos(PosInCourt);
    }

    // ---------------------------------------------------------------------------------------------
    internal void   SetPos(SPointTF PosInCourt)
    {
        m_Transform.localPosition   = GetWorldPos(PosInCourt);
    }
    internal void   SetScaling(float Scaling)
    {
        m_Transform.localScale = new Vector3(Scaling, Scaling, Scaling);
    }
}
