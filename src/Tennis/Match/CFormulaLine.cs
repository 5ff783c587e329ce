/*
 * Holds a straight line fitted through two points, with GetY returning x * scale + base; a
 * vertical pair falls back to a flat line at the mean y.
 */
using UnityEngine ;



internal class CFormulaLine
{
  private CTooFloat m_Scale ;
  private CTooFloat m_Base ;

  private CTooFloat GetY( CTooFloat x )
  {
    return x * m_Scale + m_Base ;
  }



  private void Init( CTooFloat x1, CTooFloat y1, CTooFloat x2, CTooFloat y2 )
  {
    CTooFloat   dX ;

    dX = x1 - x2 ;
    // Example: (0, 1) and (2, 5) give dX -2, scale 2 and base 1.
    if ( dX )
    {
      m_Scale = ( y1 - y2 ) / dX ;
      m_Base  = y1 - m_Scale * x1 ;
    }
    else
    {
      Debug.LogErrorFormat( "Error: can't init Formula with ({0:g}, {1:g}) - ({2:g}, {3:g})\n", x1.GetFloatChecked(),  y1.GetFloatChecked(),  x2.GetFloatChecked(),  y2.GetFloatChecked() ) ;
      m_Scale = CTF.m_0 ;
      m_Base  = ( y1 + y2 ) / 2 ;
    }
  }
}
