/*
 * A stadium object's component that fixes how it is rendered and which court side it counts for,
 * and gives its shadow level of detail. Awake turns an automatic rendering mode into a concrete
 * one from the object's position, once.
 */
using UnityEngine ;



public class CStadiumProp : MonoBehaviour
{
    public enum EPosition
    {
        e_Auto,
        e_Side,
        e_Center,
    }

    public enum ERendering
    {
        e_Auto,
        e_AlwaysRenderIn3d,
        e_RenderInto2dCourt,
        e_RenderInto2dCourtExceptIfOnBackSide,
    }

    public EPosition m_Pos ;
    public ERendering m_Rendering ;
    public int m_ShadowLodBias ;

    [Tooltip( "If doubles match, then push the GameObject on X by 1.37m x m_DoublesNetScaleX")]
    public float m_DoublesNetScaleX ;

    void Awake()
    {
        if ( m_Rendering == ERendering.e_Auto )
        {
            Vector3     Pos ;

            Pos = transform.position ;

            // Within 6 units of x = 0, objects within 11 units of z = 0 stay 3D, and farther ones
            // go into the 2D court unless on the back side; wider objects always do.
            if ( Mathf.Abs( Pos.x ) < 6f )
            {
                m_Rendering = ( Mathf.Abs( Pos.z ) < 11f ) ? ERendering.e_AlwaysRenderIn3d : ERendering.e_RenderInto2dCourtExceptIfOnBackSide ;
            }
            else
            {
                m_Rendering = ERendering.e_RenderInto2dCourt ;
            }
        }
    }



    // GetSide()
    //      Returns +1 or -1 for the side of the court, 0 for the center
    public float GetSide()
    {
        switch ( m_Pos )
        {
          case EPosition.e_Auto :
            {
                const float     DoublesNet = 12f ;

                // Within 12 units of z = 0 the prop counts as centre (0).
                return ( transform.position.z > DoublesNet ) ? +1f :
                       ( transform.position.z < -DoublesNet ) ? -1f : 0f ;
            }
          default:
            return 0f ;
          case EPosition.e_Side :
            return Mathf.Sign( transform.position.z ) ;
        }
    }



    public int GetShadowLod( int Lod )
    {
        // Lod 0, 1, 2, 3 and 4 become 0, 1, 1, 2 and 2 (capped at 2) before the bias and 1 are
        // added.
        if ( Lod > 1 ) Lod-- ;

        Lod = Mathf.Min( 2, Lod ) ;

        return Lod + m_ShadowLodBias + 1 ;
    }
}
