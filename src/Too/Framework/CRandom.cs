using UnityEngine;

// The framework's seeded random generator: L'Ecuyer's three-component Tausworthe generator (taus88),
// so that the same seeds give the same draws on every machine (demos, online play, the tour).
internal class CRandom
{
    internal uint m_s1, m_s2, m_s3;
    private uint m_Saved1, m_Saved2, m_Saved3;

    internal CRandom() { SetSeed(12345); }

    internal void SetSeed(uint Seed)
    {
        SetSeed(Seed, Seed * 69069u + 1u, Seed * 1664525u + 1013904223u);
    }

    internal void SetSeed(uint s1, uint s2, uint s3)
    {
        // each component needs enough bits set to run: s1 > 1, s2 > 7, s3 > 15
        m_s1 = s1 > 1 ? s1 : s1 + 2;
        m_s2 = s2 > 7 ? s2 : s2 + 8;
        m_s3 = s3 > 15 ? s3 : s3 + 16;
    }

    internal void SetSeed(int s1, uint s2, uint s3) { SetSeed((uint)s1, s2, s3); }

    internal void SaveSeed()    { m_Saved1 = m_s1; m_Saved2 = m_s2; m_Saved3 = m_s3; }
    internal void RestoreSeed() { m_s1 = m_Saved1; m_s2 = m_Saved2; m_s3 = m_Saved3; }

    // The seeds, as the World Tour's save chunk holds them; returns the chunk's version
    internal int Save(CTooFile Fp)
    {
        Fp.WriteUInt(m_s1);
        Fp.WriteUInt(m_s2);
        Fp.WriteUInt(m_s3);
        return 0;
    }

    internal void Load(CTooFile Fp, int Version)
    {
        SetSeed(Fp.ReadUInt(), Fp.ReadUInt(), Fp.ReadUInt());
    }

    internal void CopyFrom(CRandom Other)
    {
        m_s1 = Other.m_s1; m_s2 = Other.m_s2; m_s3 = Other.m_s3;
        m_Saved1 = Other.m_Saved1; m_Saved2 = Other.m_Saved2; m_Saved3 = Other.m_Saved3;
    }

    // Next 32 random bits
    internal long GetInt32()
    {
        uint b;
        b = ((m_s1 << 13) ^ m_s1) >> 19; m_s1 = ((m_s1 & 0xFFFFFFFEu) << 12) ^ b;
        b = ((m_s2 << 2) ^ m_s2) >> 25;  m_s2 = ((m_s2 & 0xFFFFFFF8u) << 4) ^ b;
        b = ((m_s3 << 3) ^ m_s3) >> 11;  m_s3 = ((m_s3 & 0xFFFFFFF0u) << 17) ^ b;
        return m_s1 ^ m_s2 ^ m_s3;
    }

    // In [0, 1[
    internal float Get() { return (float)((GetInt32() >> 8) * (1.0 / (1 << 24))); }

    // In [0, Max[
    internal float Get(float Max) { return Get() * Max; }

    // Normal draw of the given mean and deviation, kept within MaxDeviation deviations of the mean
    internal float GetGaussianNumber(float Mean, float Deviation, float MaxDeviation)
    {
        float u1 = 1f - Get(), u2 = Get();
        float n = Mathf.Sqrt(-2f * Mathf.Log(u1)) * Mathf.Cos(2f * Mathf.PI * u2);
        n = Mathf.Clamp(n, -MaxDeviation, MaxDeviation);
        return Mean + n * Deviation;
    }
}
