using System;
using System.Text;

// A message being written for the other peer: its id, then the values in the order they are added.
// On the wire: ushort size (id + data), byte id, data; little-endian.
internal class CSendingPacket
{
    internal CNetworkSys.EId m_Id;
    private byte[] m_Data = new byte[64];
    private int m_Size;

    internal CSendingPacket(CNetworkSys.EId Id) { m_Id = Id; }

    // ---------------------------------------------------------------------------------------------
    private void Add(long Value, int NbByte)
    {
        if (m_Size + NbByte > m_Data.Length)
            Array.Resize(ref m_Data, Math.Max(m_Data.Length * 2, m_Size + NbByte));
        for (int i = 0; i < NbByte; i++)
            m_Data[m_Size++] = (byte)(Value >> (i * 8));
    }

    internal void AddByte(byte Value)       { Add(Value, 1); }
    internal void AddSbyte(sbyte Value)     { Add(Value, 1); }
    internal void AddBool(bool Value)       { Add(Value ? 1 : 0, 1); }
    internal void AddUShort(ushort Value)   { Add(Value, 2); }
    internal void AddInt(int Value)         { Add(Value, 4); }

    internal void AddString(string Value)
    {
        byte[] Text = Encoding.UTF8.GetBytes(Value ?? string.Empty);
        AddUShort((ushort)Text.Length);
        foreach (byte b in Text)
            Add(b, 1);
    }

    // ---------------------------------------------------------------------------------------------
    // The whole message as it goes on the wire
    internal byte[] GetBytes()
    {
        byte[] Wire = new byte[m_Size + 3];
        int Size = m_Size + 1;
        Wire[0] = (byte)Size;
        Wire[1] = (byte)(Size >> 8);
        Wire[2] = (byte)m_Id;
        Array.Copy(m_Data, 0, Wire, 3, m_Size);
        return Wire;
    }
}
