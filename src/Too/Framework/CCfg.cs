// The settings of a menu item or of one of its actions: the ini entry it works on (index -1) and its parameters
// (index 0 on). A configuration without parameters reads its entry at index 0 too.
internal class CCfg
{
    internal static bool m_ParseOk;

    internal CGameSys.CIniEntry m_pIniEntry;
    internal CParam[] m_Param;
    internal int m_NbParam;

    internal CCfg(int NbParam)
    {
        m_Param = new CParam[NbParam];
    }

    internal static CCfg Bind(string Section, string Key)
    {
        return new CCfg(0) { m_pIniEntry = new CGameSys.CIniEntry(Section, Key, string.Empty) };
    }

    internal CTooIni.CEntry m_pEntry { get { return m_pIniEntry != null ? m_pIniEntry.m_pEntry : null; } }

    bool IsEntry(int Index) { return Index < 0 || (Index == 0 && m_NbParam == 0 && m_pIniEntry != null); }

    internal string GetString(int Index = 0)
    {
        if (IsEntry(Index)) return m_pIniEntry != null ? m_pIniEntry.GetString() : string.Empty;
        return Index < m_NbParam && m_Param[Index] != null ? m_Param[Index].GetString() : string.Empty;
    }

    internal double GetValue(int Index = 0)     { return CGameSys.ParseValue(GetString(Index)); }
    internal float GetFloat(int Index = 0)      { return (float)GetValue(Index); }
    internal int GetInt(int Index = 0)          { return (int)GetValue(Index); }
    internal bool GetBool(int Index = 0)        { return GetValue(Index) != 0; }

    internal CParam GetParam(int Index)
    {
        return Index >= 0 && Index < m_NbParam ? m_Param[Index] : null;
    }

    internal void SetString(string Value, int Index = -1)
    {
        if (Index < 0) { if (m_pIniEntry != null) m_pIniEntry.SetValue(Value); }
        else if (Index < m_NbParam && m_Param[Index] != null) m_Param[Index].SetString(Value);
    }

    internal void SetValue(double Value, int Index = -1)    { SetString(CGameSys.FormatValue(Value), Index); }

    // Makes room for Nb parameters.
    internal void NeedParam(int Nb)
    {
        if (m_Param.Length < Nb) System.Array.Resize(ref m_Param, Nb);
        if (m_NbParam < Nb) m_NbParam = Nb;
    }

    // Reads the ini entry to work on, "Section/Key", from a script line (the key after the last slash).
    internal int ParseEntry(string Buf, int Offset)
    {
        string Token = CInterpreter.GetToken(Buf, ref Offset);
        int Slash = Token.LastIndexOf('/');
        if (Slash > 0) m_pIniEntry = new CGameSys.CIniEntry(Token.Substring(0, Slash), Token.Substring(Slash + 1), string.Empty);
        else m_ParseOk = false;
        return Offset;
    }

    // Adds the next parameter of a script line (Form: the line's content as it stands). A missing one leaves
    // m_ParseOk false unless Optional.
    internal int ParseParam(string Buf, int Offset, CMenuItem Item, CMenu pMenu, int Form, bool Optional)
    {
        bool Quoted;
        string Token = CInterpreter.GetToken(Buf, ref Offset, out Quoted);
        if (Token.Length == 0 && !Quoted)
        {
            if (!Optional) m_ParseOk = false;
            return Offset;
        }
        NeedParam(m_NbParam + 1);
        m_Param[m_NbParam - 1] = new CParam(CInterpreter.Parse(Token, Quoted));
        return Offset;
    }

    // Sets parameter Index from a token.
    internal void ParseParam(string Token, CMenuItem Item, CMenu pMenu, int Index)
    {
        NeedParam(Index + 1);
        m_Param[Index] = new CParam(CInterpreter.Parse(Token, false));
    }
}
