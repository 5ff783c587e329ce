/*
 * Shows the coach centre scene for the current coach. On Start it registers itself in
 * CGame.m_CoachCenterScene and runs Set, which activates the root, turns each equipment object on
 * or off by whether the coach has that equipment, and fits the camera. Unset only deactivates the
 * root, and a later Set refreshes both the visibility and the field of view.
 */
using UnityEngine;

//===========================================================================
// Root of the coach centre scene: shows the equipment the coach has bought, seen through the scene's own camera
public class CCoachCenter : MonoBehaviour
{
    public GameObject[]                 m_Equipment = new GameObject[0];   // Indexed by ECoachCenterEquipement, null where the scene has no object
    public Camera                       m_Camera;
    public float                        m_HorizontalFoV = 60.0f;           // Kept whatever the screen's aspect ratio

    //---------------------------------------------------------------------------
    private void Start()
    {
        CGame.m_CoachCenterScene = this;
        Set();
    }

    //---------------------------------------------------------------------------
    internal void Set()
    {
        gameObject.SetActive(true);
        SetVisibility();
        SetFoV();
    }

    //---------------------------------------------------------------------------
    internal void Unset()
    {
        gameObject.SetActive(false);
    }

    //---------------------------------------------------------------------------
    internal void SetFoV()
    {
        // Unity's fieldOfView is vertical, so the horizontal angle goes through the aspect ratio:
        // tan(v/2) = tan(h/2) / aspect. With 60° at 16:9, tan 30° = 0.577 and 0.577 / 1.778 =
        // 0.325, which gives about 36° vertical; at 4:3 it gives about 46.8°.
        float HalfHeight        = Mathf.Tan(m_HorizontalFoV * 0.5f * Mathf.Deg2Rad) / m_Camera.aspect;
        m_Camera.fieldOfView    = 2.0f * Mathf.Atan(HalfHeight) * Mathf.Rad2Deg;
    }

    //---------------------------------------------------------------------------
    internal void SetVisibility()
    {
        CCoach C                = CGame.m_Tour.m_Coach[CGame.m_Tour.m_CurrentCoach];

        for (int i = 0; i < m_Equipment.Length; ++i)
        {
            if (m_Equipment[i] != null)
                m_Equipment[i].SetActive(C.Have((ECoachCenterEquipement)i));
        }
    }

    //---------------------------------------------------------------------------
    internal void GetEquipmentInfo(CTooIni.CSection SAR)
    {
        CCoach C                = CGame.m_Tour.m_Coach[CGame.m_Tour.m_CurrentCoach];

        // Writes one boolean per equipment (e_Nb entries), keyed by the menu text found for
        // 'Equipment<n>'.
        for (ECoachCenterEquipement i = 0; i < ECoachCenterEquipement.e_Nb; i++)
            SAR.SetValue(CMenuManagerSys.GetIniText("Equipment" + (int)i), C.Have(i), CToo.m_Ini);
    }
}
