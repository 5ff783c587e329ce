using System;

// A menu item's (or action's) configuration: its own ini entry (number -1) and its parameters, parsed
// from the menu script one by one (ParseParam). Item and menu are those being parsed, Form how the
// menu shows the value: a parameter's value doesn't depend on them.
internal class CCfg
{
    internal static bool        m_ParseOk;      // the last ParseParam found a parameter
    internal CTooIni.CEntry     m_pEntry;
    internal int                m_NbParam;
    private CParam[]            m_Param         = new CParam[0];

    internal CCfg(CTooIni.CEntry Entry = null) { m_pEntry = Entry; }

    // Room for Nb parameters
    internal void NeedParam(int Nb)
    {
        if (m_Param.Length < Nb) Array.Resize(ref m_Param, Nb);
    }

    internal CParam GetParam(int Num) { return Num >= 0 && Num < m_NbParam ? m_Param[Num] : null; }

    // Num -1: the item's own entry
    internal double GetValue(int Num = -1)
    {
        if (Num < 0) return m_pEntry != null ? m_pEntry.GetValue() : 0;
        return Num < m_NbParam ? m_Param[Num].GetValue() : 0;
    }

    internal int    GetInt(int Num = -1)    { return (int)GetValue(Num); }
    internal float  GetFloat(int Num = -1)  { return (float)GetValue(Num); }
    internal bool   GetBool(int Num = -1)   { return GetValue(Num) != 0; }

    internal string GetString(int Num = -1)
    {
        if (Num < 0) return m_pEntry != null ? m_pEntry.GetString(string.Empty) : string.Empty;
        return Num < m_NbParam ? m_Param[Num].GetString() : string.Empty;
    }

    internal void SetValue(double Value, int Num = -1)
    {
        if (Num < 0) { if (m_pEntry != null) m_pEntry.SetValue(Value); }
        else if (Num < m_NbParam) m_Param[Num].SetValue(Value);
    }

    internal void SetString(string Value, int Num = -1)
    {
        if (Num < 0) { if (m_pEntry != null) m_pEntry.SetValue(Value); }
        else if (Num < m_NbParam) m_Param[Num].SetString(Value);
    }

    // Parses the next parameter of Buf at Offset (a token as CToo.GetString reads it on the line;
    // Quotes: "quoted text" is one token); returns the offset after it
    internal int ParseParam(string Buf, int Offset, CMenuItem Item, CMenu pMenu, int Form, bool Quotes)
    {
        string Token = CToo.GetString(Buf, ref Offset, true, Quotes);
        m_ParseOk = Token.Length > 0;
        if (m_ParseOk) AddParam(Token);
        return Offset;
    }

    // Str is the parameter
    internal int ParseParam(string Str, CMenuItem Item, CMenu pMenu, int Form)
    {
        return ParseParam(Str, 0, Item, pMenu, Form, true);
    }

    private void AddParam(string Token)
    {
        CParam p = new CParam();
        int End = Token.IndexOf(']');
        if (Token[0] == '[' && End > 1)
        {
            CTooIni.CSection Section = CToo.m_Ini.FindSection(Token.Substring(1, End - 1), true);
            string Key = Token.Substring(End + 1);
            CTooIni.CEntry Entry = Section.FindEntry(Key) ?? Section.AddEntry(Key, string.Empty, null);
            p.m_Tree = new CInterpreter.CTreeLeafIni(new CCfg(Entry));
        }
        else p.SetString(Token);
        NeedParam(m_NbParam + 1);
        m_Param[m_NbParam++] = p;
    }
}
