// A text of the game's language files, known by its code (CMenuManagerSys.GetCodeText): what is shown
// for a code, such as a tournament category's name or the speed unit on the stadium's board.
internal class CCodeText
{
    internal string m_Code;
    internal string m_Text;     // null while the language has no text for the code

    internal CCodeText(string Code, string Text)
    {
        m_Code = Code;
        m_Text = Text;
    }

    // The text (the code when there is none); Upper: in capitals
    internal string GetText(bool Upper)
    {
        string s = m_Text ?? m_Code;
        return Upper ? s.ToUpperInvariant() : s;
    }
}
