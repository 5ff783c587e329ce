/*
 * Adds the two clavicle bones of a crowd figure to CAnimator. It looks them up by their full Biped
 * path, or by partial name for both when the left path is missing.
 */
using UnityEngine;

internal class CCrowdAnimator : CAnimator
{
    internal Transform[]    m_Arm = new Transform[2];

    // ---------------------------------------------------------------------------------------------
    internal                    CCrowdAnimator   (GameObject Obj)   : base(Obj)
    {
        m_Arm[0]    = Obj.transform.Find("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Neck/Bip01 L Clavicle/");
        if (m_Arm[0] == null )
        {
            m_Arm[0]    = CStadiumDesc.PartialFindInChildren(Obj.transform, "L Clavicle", true);
            m_Arm[1]    = CStadiumDesc.PartialFindInChildren(Obj.transform, "R Clavicle", true);
        }
        else
        {
            m_Arm[1]    = Obj.transform.Find("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Neck/Bip01 R Clavicle/");
        }
    }
}
