/*
 * Turns script tokens into CTree values that read and write as strings or numbers. Parse makes a
 * parameter leaf for %digit, an ini leaf for an unquoted, non-numeric token with a slash, and a
 * constant for anything else. GetToken splits a script line into those tokens. Expand puts values
 * into display text by parsing each %name% and reading the leaf. Parameter leaves act on whichever
 * menu is current when they are read or written, not when they were parsed.
 */
using System.Globalization;
using System.Text;

// The menu scripts' tokens and values. A value is a constant ("text", 12, -0.5, Word), a menu parameter (%0..%9)
// or an ini entry (Section/Key) read and written live. Texts show ini entries and parameters as %Section/Key% and %0%.
internal class CInterpreter
{
    internal abstract class CTree
    {
        internal abstract string GetString();
        internal abstract void SetString(string Value);
        /// <summary>
        /// Numbers go through the string form, parsed and formatted by CGameSys.
        /// </summary>
        internal double GetValue()              { return CGameSys.ParseValue(GetString()); }
        internal void SetValue(double Value)    { SetString(CGameSys.FormatValue(Value)); }
    }

    internal class CTreeLeafConst : CTree
    {
        internal string m_Value;
        internal override string GetString()                { return m_Value; }
        internal override void SetString(string Value)      { m_Value = Value; }
    }

    // A parameter of the menu being run (CMenu.m_ParamSet), as OpenMenu or WaitForMenu set them.
    internal class CTreeLeafParam : CTree
    {
        internal int m_Num;
        internal override string GetString()
        {
            CMenu pMenu = CMenuManagerSys.m_pCurrentMenu;
            // When no menu is current or it has no parameter set, the parameter reads as 0.
            return CGameSys.FormatValue(pMenu != null && pMenu.m_ParamSet != null ? pMenu.m_ParamSet.GetValue(m_Num) : 0);
        }
        internal override void SetString(string Value)
        {
            CMenu pMenu = CMenuManagerSys.m_pCurrentMenu;
            // With no current menu the write is dropped.
            if (pMenu == null) return;
            pMenu.SetParamSet();
            pMenu.m_ParamSet.SetValue(m_Num, (float)CGameSys.ParseValue(Value));
        }
    }

    internal class CTreeLeafIni : CTree
    {
        internal CCfg m_Cfg;
        internal override string GetString()                { return m_Cfg.GetString(-1); }
        internal override void SetString(string Value)      { m_Cfg.SetString(Value, -1); }
    }

    //-------------------------------------------------------------------
    internal static CTree Parse(string Token, bool Quoted)
    {
        double d;
        // Exactly two characters only: %1 is a parameter, %12 is a constant.
        if (!Quoted && Token.Length == 2 && Token[0] == '%' && char.IsDigit(Token[1]))
            return new CTreeLeafParam { m_Num = Token[1] - '0' };
        // The slash must come after the first character, and quoted text is always a constant.
        if (!Quoted && Token.IndexOf('/') > 0 && !double.TryParse(Token, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
        {
            // Splits at the last slash: A/B/C gives section A/B and key C.
            int Slash = Token.LastIndexOf('/');
            return new CTreeLeafIni { m_Cfg = CCfg.Bind(Token.Substring(0, Slash), Token.Substring(Slash + 1)) };
        }
        return new CTreeLeafConst { m_Value = Token };
    }

    // The next token of a script line: a word, or a "quoted text" (\" and \n inside). "" at the end or at //.
    internal static string GetToken(string Buf, ref int Offset, out bool Quoted)
    {
        Quoted = false;
        while (Offset < Buf.Length && char.IsWhiteSpace(Buf[Offset])) Offset++;
        // // starts a comment only at the start of a token; inside a word it is kept, so a/b//c
        // stays one token.
        if (Offset >= Buf.Length || (Buf[Offset] == '/' && Offset + 1 < Buf.Length && Buf[Offset + 1] == '/')) return string.Empty;
        StringBuilder Token = new StringBuilder();
        if (Buf[Offset] == '"')
        {
            Quoted = true;
            for (Offset++; Offset < Buf.Length && Buf[Offset] != '"'; Offset++)
            {
                // A backslash keeps the next character as it is, except n, which becomes a
                // newline; an unclosed quote runs to the end of the line.
                if (Buf[Offset] == '\\' && Offset + 1 < Buf.Length)
                {
                    Offset++;
                    Token.Append(Buf[Offset] == 'n' ? '\n' : Buf[Offset]);
                }
                else Token.Append(Buf[Offset]);
            }
            // Steps past the closing quote.
            Offset++;
            return Token.ToString();
        }
        while (Offset < Buf.Length && !char.IsWhiteSpace(Buf[Offset])) Token.Append(Buf[Offset++]);
        return Token.ToString();
    }

    internal static string GetToken(string Buf, ref int Offset)
    {
        bool Quoted;
        return GetToken(Buf, ref Offset, out Quoted);
    }

    // Replaces %Section/Key% and %0%..%9% by their values.
    internal static string Expand(string Text)
    {
        // Null, and text without %, come back as the same string.
        if (Text == null || Text.IndexOf('%') < 0) return Text;
        StringBuilder Out = new StringBuilder();
        for (int i = 0; i < Text.Length; i++)
        {
            // For "%Menu/Volume% dB", Name is Menu/Volume, its value is appended and i jumps to
            // the closing %. A lone %, %% or a name with a space is copied as it is, so in "50% or
            // 60%" the % signs stay.
            int End = Text[i] == '%' ? Text.IndexOf('%', i + 1) : -1;
            string Name = End > i + 1 ? Text.Substring(i + 1, End - i - 1) : null;
            if (Name != null && (Name.IndexOf('/') > 0 || (Name.Length == 1 && char.IsDigit(Name[0]))) && Name.IndexOf(' ') < 0)
            {
                Out.Append(Parse(Name.Length == 1 ? "%" + Name : Name, false).GetString());
                i = End;
            }
            else Out.Append(Text[i]);
        }
        return Out.ToString();
    }
}
