/*
 * Fits and evaluates a restitution model bilinear in angle and vertical speed: CoR = c + d·Angle +
 * (e + f·Angle)·Vy. Init solves the four coefficients from four sample points and must run before
 * GetCoR.
 */
using UnityEngine;


internal class CFormulaCoR
{
	internal CTooFloat m_c;
	internal CTooFloat m_d;
	internal CTooFloat m_e;
	internal CTooFloat m_f;

	internal class SPoint
	{
		internal CTooFloat CoR;
		internal CTooFloat Angle;
		internal CTooFloat Vy;
	}

	/// <summary>
	/// With c=0.5, d=0.01, e=0.02, f=0, Angle=10 and Vy=5, the result is 0.5 + 0.1 + 0.1 = 0.7.
	/// </summary>
	internal CTooFloat GetCoR( CTooFloat Angle, CTooFloat Vy )
	{
		return ( m_c + m_d*Angle + ( m_e + m_f*Angle)*Vy );
	}

	
	/// <summary>
	/// Reads p[0] to p[3], and may change the Angle of p[1] or p[3].
	/// </summary>
	internal void Init( SPoint[] p )
	{	
		CAssert.Check( p[1].Angle != p[2].Angle , string.Empty );
		CAssert.Check( p[2].Angle != p[3].Angle , string.Empty );
		// Matching angles would make a or b divide by zero, so p[1] or p[3] is moved by 1.
		if( p[2].Angle == p[1].Angle || p[2].Angle == p[3].Angle )
		{						
			Debug.Log( "Error: in Court.ini, CoR2 angle should be different from CoR1 and CoR3 ones !\n" );
			if( p[1].Angle == p[2].Angle ){ p[1].Angle += 1;}
			if( p[3].Angle == p[2].Angle ){ p[3].Angle += 1;}
		}


		// a and b scale point differences so the d terms cancel, leaving equations in e and f.
		CTooFloat a = ( p[0].Angle - p[1].Angle ) / ( p[1].Angle - p[2].Angle );
		CTooFloat b = ( p[0].Angle - p[1].Angle ) / ( p[2].Angle - p[3].Angle );
		CTooFloat c = p[0].Vy - p[1].Vy - b * ( p[2].Vy - p[3].Vy ) ;		
		CAssert.Check( c != 0 , string.Empty );
		CTooFloat d = ( p[0].Vy - p[1].Vy - a * ( p[1].Vy - p[2].Vy ) ) / c;		
		
		CTooFloat f = p[0].Angle*p[0].Vy - p[1].Angle*p[1].Vy;
		CTooFloat g = f - a * ( p[1].Angle*p[1].Vy - p[2].Angle*p[2].Vy );
		
		m_f = ( p[0].CoR - p[1].CoR - a * ( p[1].CoR - p[2].CoR ) - d * ( p[0].CoR - p[1].CoR - b*( p[2].CoR - p[3].CoR) ) ) / ( g - d * ( f - b * (p[2].Angle*p[2].Vy - p[3].Angle*p[3].Vy)) );
		m_e = ( p[0].CoR - p[1].CoR - a * ( p[1].CoR - p[2].CoR ) - m_f * g ) / ( p[0].Vy - p[1].Vy - a * ( p[1].Vy - p[2].Vy ) );
		
		m_d = ( p[0].CoR - p[1].CoR - m_e * ( p[0].Vy - p[1].Vy ) - m_f * f ) / ( p[0].Angle - p[1].Angle );
		m_c = p[0].CoR - m_d * p[0].Angle - ( m_e + m_f * p[0].Angle)*p[0].Vy;

		// Each sample must be reproduced to within CTF.m_1percent of its CoR.
		for( int i = 0; i < 4; i++ )
		{
			CTooFloat CoR = GetCoR( p[i].Angle, p[i].Vy );
			CAssert.Check( ( CMath.Abs(CoR - p[i].CoR) < CTF.m_1percent ) , string.Empty );			
		}
	}

}
