/*
 * Holds a side sign of -1, 0 or 1, checked in Set, and applies it to numbers. Every multiplication
 * operator returns the value unchanged when the sign is 0 or positive and negated when it is
 * negative. A sign of 0 therefore mirrors nothing, although the implicit int conversion yields 0.
 * Equality compares only the stored sign.
 */
using UnityEngine;

internal class CSide
{
	internal sbyte m_Side;

	public CSide()
	{
	}

	public override string ToString()
	{
		return m_Side.ToString();
	}

	internal CSide Set(int i)
	{
		// The cast comes before the check, so the check sees the int argument, not the stored
		// byte.
		m_Side = (sbyte)i;
		CAssert.Check(Mathf.Abs(i) == 1 || i == 0);
		return this;
	}

	public static int operator -(CSide ImpliedObject)
	{
		return -ImpliedObject.m_Side;
	}

	public static implicit operator int(CSide ImpliedObject)
	{
		return ImpliedObject.m_Side;
	}

	internal void Swap()
	{
		m_Side = (sbyte)(-m_Side);
	}

	public static int operator *(int v, CSide Side)
	{
		return (Side.m_Side >= 0) ? v : (-v);
	}

	public static int operator *(CSide Side, int v)
	{
		return (Side.m_Side >= 0) ? v : (-v);
	}

	public static float operator *(float v, CSide Side)
	{
		return (Side.m_Side >= 0) ? v : (-v);
	}

	public static CTooFloat operator *(CTooFloat v, CSide Side)
	{
		return (Side.m_Side >= 0) ? v : (-v);
	}

	public static CTooFloat operator *(CSide Side, CTooFloat v)
	{
		return (Side.m_Side >= 0) ? v : (-v);
	}

	public static sbyte operator *(CSide Side, sbyte v)
	{
		return (sbyte)((Side.m_Side >= 0) ? v : (-v));
	}

	public static sbyte operator *(sbyte v, CSide Side)
	{
		return (sbyte)((Side.m_Side >= 0) ? v : (-v));
	}

	public static short operator *(CSide Side, short v)
	{
		return (short)((Side.m_Side >= 0) ? v : (-v));
	}

	public static short operator *(short v, CSide Side)
	{
		return (short)((Side.m_Side >= 0) ? v : (-v));
	}

	/// <summary>
	/// Yields the product of the signs, except that a first sign of 0 passes the second through: 0
	/// times -1 gives -1, and -1 times -1 gives 1.
	/// </summary>
	public static int operator *(CSide Side1, CSide Side2)
	{
		return (Side1.m_Side < 0) ? (-Side2.m_Side) : Side2.m_Side;
	}

	public static bool operator >(CSide Side, int v)
	{
		return Side.m_Side > v;
	}

	public static bool operator <(CSide Side, int v)
	{
		return Side.m_Side < v;
	}

	public static bool operator ==(CSide ImpliedObject, CSide Other)
	{
		return ImpliedObject.m_Side == Other.m_Side;
	}

	public override bool Equals(object obj)
	{
		return obj is CSide && this == (CSide)obj;
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	public static bool operator !=(CSide ImpliedObject, CSide Other)
	{
		return ImpliedObject.m_Side != Other.m_Side;
	}
}
