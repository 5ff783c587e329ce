/*
 * Allocates jagged arrays of up to four levels and fills, clears or copies arrays of one, two or
 * four dimensions. Each New overload builds one level and calls the overload one level down,
 * ending in the one-dimensional New, which asks NewElement for each slot. A class with a
 * constructor without arguments gets a fresh instance per slot, while value types, strings and
 * other classes stay at their default. Clear and Fill change only the values and keep the row
 * arrays, so references already held to rows stay valid.
 */
using System;

// The framework's array helpers: jagged allocation (constructing each element of a class that has a constructor without arguments, unless told not to), fill, clear, copy.
internal static class CArray
{
    private static T NewElement<T>(bool Construct)
    {
        // The lookup includes non-public constructors, and CreateInstance's true argument allows
        // calling them, so internal classes such as SCompetition can be built.
        if (!Construct || typeof(T).IsValueType || typeof(T).GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, Type.EmptyTypes) == null) return default(T);
        return (T)Activator.CreateInstance(typeof(T), true);
    }

    internal static T[] New<T>(int n, bool Construct = true)
    {
        T[] a = new T[n];
        // With Construct false, class slots stay null and nothing is allocated per element.
        if (Construct) for (int i = 0; i < n; i++) a[i] = NewElement<T>(true);
        return a;
    }

    internal static T[][] New<T>(int n1, int n2, bool Construct = true)
    {
        T[][] a = new T[n1][];
        for (int i = 0; i < n1; i++) a[i] = New<T>(n2, Construct);
        return a;
    }

    internal static T[][][] New<T>(int n1, int n2, int n3, bool Construct = true)
    {
        T[][][] a = new T[n1][][];
        for (int i = 0; i < n1; i++) a[i] = New<T>(n2, n3, Construct);
        return a;
    }

    internal static T[][][][] New<T>(int n1, int n2, int n3, int n4, bool Construct = true)
    {
        T[][][][] a = new T[n1][][][];
        for (int i = 0; i < n1; i++) a[i] = New<T>(n2, n3, n4, Construct);
        return a;
    }

    internal static string[][] NewString(int n1, int n2)
    {
        // String has no constructor without arguments, so every element starts null; the Fill
        // replaces each with an empty string.
        string[][] a = New<string>(n1, n2);
        foreach (string[] Row in a) Fill(Row, string.Empty);
        return a;
    }

    // Count < 0: the whole array
    internal static void Fill<T>(T[] Array, T Value, int Count = -1)
    {
        // Count 5 on a length-3 array fills 3 slots; Count -1 fills all.
        int n = Count < 0 ? Array.Length : Math.Min(Count, Array.Length);
        // A reference-type Value puts the same instance in every slot.
        for (int i = 0; i < n; i++) Array[i] = Value;
    }

    internal static void Fill2d<T>(T[][] Array, T Value)
    {
        foreach (T[] Row in Array) Fill(Row, Value);
    }

    internal static void Fill3d<T>(T[][][] Array, T Value)
    {
        foreach (T[][] Plane in Array) Fill2d(Plane, Value);
    }

    internal static void Clear<T>(T[] Array)
    {
        System.Array.Clear(Array, 0, Array.Length);
    }

    // Jagged arrays: the values cleared, the rows kept
    internal static void Clear<T>(T[][] Array) { foreach (T[] Row in Array) Clear(Row); }
    internal static void Clear<T>(T[][][] Array) { foreach (T[][] Plane in Array) Clear(Plane); }

    // Multi-dimensional arrays (tables of the tour and the coach)
    internal static void Clear<T>(T[,] Array) { System.Array.Clear(Array, 0, Array.Length); }
    internal static void Clear<T>(T[,,,] Array) { System.Array.Clear(Array, 0, Array.Length); }

    internal static void Fill<T>(T[,] Array, T Value)
    {
        for (int a = 0; a < Array.GetLength(0); a++)
            for (int b = 0; b < Array.GetLength(1); b++)
                Array[a, b] = Value;
    }

    internal static void Fill<T>(T[,,,] Array, T Value)
    {
        for (int a = 0; a < Array.GetLength(0); a++)
            for (int b = 0; b < Array.GetLength(1); b++)
                for (int c = 0; c < Array.GetLength(2); c++)
                    for (int d = 0; d < Array.GetLength(3); d++)
                        Array[a, b, c, d] = Value;
    }

    // Copies Src into Dst from index Offset of Dst, as much as fits
    internal static void CopyFrom<T>(T[] Dst, T[] Src, int Offset = 0)
    {
        // With Src of length 4, Dst of length 5 and Offset 3, only 2 elements fit and are copied.
        // An Offset above Dst.Length gives a negative count, which Array.Copy rejects with an
        // exception.
        System.Array.Copy(Src, 0, Dst, Offset, Math.Min(Src.Length, Dst.Length - Offset));
    }
}
