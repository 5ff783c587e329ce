/*
 * Groups the three display objects, the material, the target point and the aiming state for mouse
 * aiming. Uninit releases and nulls each object that is set, so a second call does nothing, and it
 * leaves the other fields as they are.
 */
using UnityEngine;


// stuff related to mouse aim
internal class SMouseAim
{
    internal CObject3D      Obj;
    internal CObject3D      Center;
    internal CObject3D      Arrow;
    internal Material       m_Material;
    internal SPointTF       Target;
    internal EMouseAim      Aiming;
    internal int            Smooth;
    internal float          StrikeY;
    internal float          Serving;

    // ---------------------------------------------------------------------------------------------
    internal void   Uninit()
    {
        if (Obj != null)
        {
            Obj.Uninit();
            Obj = null;
        }
         if (Center != null)
         {
            Center.Uninit();
            Center = null;
        }
        if (Arrow != null)
        {
            Arrow.Uninit();
            Arrow = null;
        }
    }

}
