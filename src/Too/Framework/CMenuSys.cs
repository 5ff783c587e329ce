using System;
using System.Collections.Generic;

// The framework's texts: the codes of the language file (CMenuManagerSys.ParseLanguageFile reads it).
// Table 1 holds the texts that replace table 0's while the WTA tour is played.
internal static class CMenuSys
{
    internal static Dictionary<string, string>[] m_Text =
    {
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
    };
    internal static int m_Wind = -1;                // the tour whose texts apply; -1: as the settings say

    // The text of Code (Wind: 0 ATP, 1 WTA, -1 as set); when it is missing, null, or the code itself if Warn.
    internal static string GetText(string Code, bool Warn = true, int Wind = -1)
    {
        if (Wind < 0) Wind = m_Wind;
        if (Wind < 0 && CToo.m_Ini != null && CGameSys.m_AlternateTextEntry != null)
            Wind = CToo.m_Ini.GetBool(CGameSys.m_AlternateTextEntry, CGameSys.m_AlternateTextSection, false) ? 1 : 0;
        string Text;
        if ((Wind == 1 && m_Text[1].TryGetValue(Code, out Text)) || m_Text[0].TryGetValue(Code, out Text)) return Text;
        if (!Warn) return null;
        UnityEngine.Debug.LogWarningFormat("Warning: no text '{0}' in the language file", Code);
        return Code;
    }

    internal static CCodeText GetCodeText(string Code, bool Warn)
    {
        return CMenuManagerSys.GetCodeText(Code, Warn);
    }
}
