// A parameter of a menu item's action: a constant, a menu parameter or an ini entry (see CInterpreter).
// Writing it writes through: an ini entry parameter is how an action hands a result back to the menu.
internal class CParam
{
    internal CInterpreter.CTree m_Tree;

    internal CParam(CInterpreter.CTree Tree) { m_Tree = Tree; }

    internal string GetString()             { return m_Tree.GetString(); }
    internal double GetValue()              { return m_Tree.GetValue(); }
    internal int GetInt()                   { return (int)m_Tree.GetValue(); }
    internal void SetString(string Value)   { m_Tree.SetString(Value); }
    internal void SetValue(double Value)    { m_Tree.SetValue(Value); }
    internal void SetValue(bool Value)      { m_Tree.SetValue(Value ? 1 : 0); }
}
