using UnityEngine;

// TEM2's menu helpers: the loading screen's texts and colours, and the chat line typed over a match.
internal static class CMenuTe
{
    internal static string m_TextInput = string.Empty;      // the chat line being typed

    internal static Color GetColorFromHex(string Hex)
    {
        return CMenu.GetColorFromHex(Hex);
    }

    // The text of a code, silently the code itself when the language file lacks it (the loading screen runs early).
    internal static string GetTextDirect(string Code)
    {
        return CMenuManagerSys.GetTextDirect(Code, false);
    }

    // Takes the characters typed this GUI event into the chat line (backspace erases).
    internal static void GuiTextInput()
    {
        Event e = Event.current;
        if (e.type != EventType.KeyDown) return;
        if (e.keyCode == KeyCode.Backspace && m_TextInput.Length > 0) m_TextInput = m_TextInput.Substring(0, m_TextInput.Length - 1);
        else if (e.character >= ' ') m_TextInput += e.character;
        else return;
        e.Use();
    }
}
