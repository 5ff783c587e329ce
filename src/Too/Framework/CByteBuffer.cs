using System.Buffers.Binary;
using UnityEngine;

// The framework's byte buffer (the tournament result DB, the replay's snapshots): typed values, little
// endian, at an address = the base offset (SetBaseOffset, shared by all buffers) + an offset:
// - (Offset, Index): at Offset + Index * the value's size;
// - (Offset, Streaming = true), or no offset: at the streaming offset + Offset, the streaming offset
//   (SetStreamingOffset, relative to the base) then moving past the value; Streaming false: at Offset.
internal class CByteBuffer
{
    internal byte[]             m_Buffer;

    internal static int         m_BaseOffset;
    internal static int         m_StreamingOffset;

    // Fill: the value of each byte at first (-1: 0xFF, so that shorts read -1)
    internal CByteBuffer(int Size, int Fill = 0)
    {
        m_Buffer = new byte[Size];
        if (Fill != 0) System.Array.Fill(m_Buffer, (byte)Fill);
    }

    // The base offset; the streaming offset starts over from it
    internal static void SetBaseOffset(int Offset)
    {
        m_BaseOffset = Offset;
        m_StreamingOffset = 0;
    }

    internal static void SetStreamingOffset(int Offset) { m_StreamingOffset = Offset; }

    // ---------------------------------------------------------------------------------------------
    private static int Address(int Offset, bool Streaming, int Size)
    {
        if (!Streaming) return m_BaseOffset + Offset;
        int a = m_BaseOffset + m_StreamingOffset + Offset;
        m_StreamingOffset += Offset + Size;
        return a;
    }

    private static int Address(int Offset, int Index, int Size) { return m_BaseOffset + Offset + Index * Size; }

    internal short GetShort(int Offset = 0, bool Streaming = true)   { return BinaryPrimitives.ReadInt16LittleEndian(new System.ReadOnlySpan<byte>(m_Buffer, Address(Offset, Streaming, 2), 2)); }
    internal short GetShort(int Offset, int Index)                  { return BinaryPrimitives.ReadInt16LittleEndian(new System.ReadOnlySpan<byte>(m_Buffer, Address(Offset, Index, 2), 2)); }
    internal byte GetByte(int Offset = 0, bool Streaming = true)     { return m_Buffer[Address(Offset, Streaming, 1)]; }
    internal sbyte GetSByte(int Offset = 0, bool Streaming = true)   { return (sbyte)m_Buffer[Address(Offset, Streaming, 1)]; }
    internal sbyte GetSByte(int Offset, int Index)                  { return (sbyte)m_Buffer[Address(Offset, Index, 1)]; }
    internal bool GetBool(int Offset = 0, bool Streaming = true)     { return m_Buffer[Address(Offset, Streaming, 1)] != 0; }

    internal void SetShort(int Value, int Offset = 0, bool Streaming = true)  { BinaryPrimitives.WriteInt16LittleEndian(new System.Span<byte>(m_Buffer, Address(Offset, Streaming, 2), 2), (short)Value); }
    internal void SetShort(int Value, int Offset, int Index)                 { BinaryPrimitives.WriteInt16LittleEndian(new System.Span<byte>(m_Buffer, Address(Offset, Index, 2), 2), (short)Value); }
    internal void SetByte(int Value, int Offset = 0, bool Streaming = true)   { m_Buffer[Address(Offset, Streaming, 1)] = (byte)Value; }
    internal void SetByte(int Value, int Offset, int Index)                  { m_Buffer[Address(Offset, Index, 1)] = (byte)Value; }
    internal void SetSByte(int Value, int Offset = 0, bool Streaming = true)  { m_Buffer[Address(Offset, Streaming, 1)] = (byte)(sbyte)Value; }
    internal void SetBool(bool Value, int Offset = 0, bool Streaming = true)  { m_Buffer[Address(Offset, Streaming, 1)] = (byte)(Value ? 1 : 0); }

    // A vector as 3 shorts: each coordinate times Scale, rounded (streaming)
    internal void SetVec3(Vector3 v, float Scale)
    {
        SetShort(Mathf.RoundToInt(v.x * Scale));
        SetShort(Mathf.RoundToInt(v.y * Scale));
        SetShort(Mathf.RoundToInt(v.z * Scale));
    }

    internal Vector3 GetVec3(float Scale)
    {
        float x = GetShort() * Scale, y = GetShort() * Scale, z = GetShort() * Scale;
        return new Vector3(x, y, z);
    }

    // A rotation as 4 shorts: each of its unit components times 32767 (streaming)
    internal void SetQuaternion(Quaternion q)
    {
        for (int i = 0; i < 4; i++) SetShort(Mathf.RoundToInt(q[i] * 32767f));
    }

    internal Quaternion GetQuaternion()
    {
        float x = GetShort() / 32767f, y = GetShort() / 32767f, z = GetShort() / 32767f, w = GetShort() / 32767f;
        return new Quaternion(x, y, z, w);
    }
}
