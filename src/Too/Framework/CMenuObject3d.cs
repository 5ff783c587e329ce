using System.Collections.Generic;
using UnityEngine;

// A 3D object that menus show (the player of the character sheet, the 3D menu camera):
// it stays active only on the frames a menu asks for it with SetVisible.
internal class CMenuObject3d : MonoBehaviour
{
    static readonly List<CMenuObject3d> m_All = new List<CMenuObject3d>();
    bool m_Visible;

    void Awake()        { m_All.Add(this); }
    void OnDestroy()    { m_All.Remove(this); }

    internal void SetVisible()
    {
        m_Visible = true;
        if (!gameObject.activeSelf) gameObject.SetActive(true);
    }

    // Before each render: hides what no menu asked for since the last one.
    internal static void UpdateVisibility()
    {
        foreach (CMenuObject3d Obj in m_All)
        {
            if (Obj.enabled && Obj.gameObject.activeSelf != Obj.m_Visible) Obj.gameObject.SetActive(Obj.m_Visible);
            Obj.m_Visible = false;
        }
    }
}
