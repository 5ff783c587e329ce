using System;
using System.Text;

// A message received from the other peer (see CSendingPacket for its form): its id, and the values read back in the
// order they were added.
internal class CPacket
{
    internal CNetworkSys.EId m_Id;
    private readonly byte[] m_Data;
    private int m_Offset;

    // Data holds the id then the values, as they came off the wire after the size
    internal CPacket(byte[] Data)
    {
        m_Data = Data;
        m_Id = (CNetworkSys.EId)Data[0];
        m_Offset = 1;
    }

    // ---------------------------------------------------------------------------------------------
    private long Get(int NbByte)
    {
        CAssert.Check(m_Offset + NbByte <= m_Data.Length, "network packet read past its end");
        long Value = 0;
        for (int i = 0; i < NbByte && m_Offset < m_Data.Length; i++)
            Value |= (long)m_Data[m_Offset++] << (i * 8);
        return Value;
    }

    internal bool   IsAtEnd()   { return m_Offset >= m_Data.Length; }

    internal byte   GetByte()   { return (byte)Get(1); }
    internal sbyte  GetSbyte()  { return (sbyte)Get(1); }
    internal bool   GetBool()   { return Get(1) != 0; }
    internal ushort GetUShort() { return (ushort)Get(2); }
    internal int    GetInt()    { return (int)Get(4); }

    internal string GetString()
    {
        int Length = Math.Min(GetUShort(), m_Data.Length - m_Offset);
        string Text = Encoding.UTF8.GetString(m_Data, m_Offset, Length);
        m_Offset += Length;
        return Text;
    }
}
