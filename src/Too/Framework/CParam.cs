// A parameter of a menu item's action (CCfg): a number or a text, or an ini entry ("[Section]Key"),
// which the parameter then reads and writes through the entry's CCfg (m_Tree).
internal class CParam
{
    internal CInterpreter.CTreeLeafIni  m_Tree;
    internal double                     m_Value;
    internal string                     m_String;

    internal double GetValue()  { return m_Tree != null ? m_Tree.m_Cfg.GetValue() : m_Value; }
    internal int    GetInt()    { return (int)GetValue(); }
    internal string GetString() { return m_Tree != null ? m_Tree.m_Cfg.GetString() : (m_String ?? CTooIni.FormatNumber(m_Value)); }

    internal void SetValue(double Value)
    {
        if (m_Tree != null) m_Tree.m_Cfg.SetValue(Value);
        else { m_Value = Value; m_String = null; }
    }

    internal void SetString(string Value)
    {
        if (m_Tree != null) m_Tree.m_Cfg.SetString(Value);
        else { m_String = Value; CTooIni.ParseNumber(Value, out m_Value); }
    }
}
