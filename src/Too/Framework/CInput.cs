/*
 * Keeps one SKey slot per game key, indexed by its EKey value. The static constructor fills the
 * default bindings, LoadBindings overrides them from the ini [Keys] section, and Update, once per
 * frame, checks each slot against the held modifiers and the key state. GetKey and GetKeyReapeat
 * only read the flags that the last Update left. The KeyCode, any-key and joystick helpers pass
 * straight through to Input.
 */
using System;
using UnityEngine;

// The framework's keyboard: the game keys (EKey) bound to a key with modifiers, read from the stand-in's Input.
// GetKey is true on the frame the key goes down; GetKeyReapeat also repeats while the key is held.
internal static class CInput
{
    /// <summary>
    /// Bits combined in SKey.m_Modifier and m_ModifierFlag, so Shift+Control is 3.
    /// </summary>
    internal const int es_Shift = 1, es_Control = 2, es_Alt = 4;
    /// <summary>
    /// Real-time seconds: the first repeat comes 0.4 s after the press, then one every 0.08 s while
    /// the key is held.
    /// </summary>
    internal const float es_RepeatDelay = 0.4f, es_RepeatInterval = 0.08f;

    internal class SKey
    {
        internal KeyCode m_KeyCode;
        internal int m_Modifier;
        internal float m_NextRepeat;
        internal bool m_Down, m_Repeat;
    }

    // Default binding of each game key: key name, modifiers. Players rebind them in the settings' [Keys] section.
    static readonly string[] m_DefaultKey =
    {
        "e_Key_Pause", "P",             "e_Key_Chat", "T",
        "e_Key_F4", "F4",               "e_Key_F5", "F5",               "e_Key_F8", "F8",
        "e_Key_F9", "F9",               "e_Key_F10", "F10",             "e_Key_F11", "F11",             "e_Key_F12", "F12",
        "e_Key_Numpad0", "Keypad0",     "e_Key_Numpad2", "Keypad2",     "e_Key_Numpad3", "Keypad3",
        "e_Key_Numpad4", "Keypad4",     "e_Key_Numpad5", "Keypad5",     "e_Key_Numpad6", "Keypad6",
        "e_Key_Numpad7", "Keypad7",     "e_Key_Numpad8", "Keypad8",     "e_Key_Numpad9", "Keypad9",
        "e_Key_NumpadPeriod", "KeypadPeriod",
        "e_Key_CustomCamera", "C",      "e_Key_SaveCamera", "Control+C", "e_Key_ResetCamera", "Shift+C",
        "e_Key_SwapCameraEnds", "V",    "e_Key_ReloadAnim", "Control+R", "e_Key_Replay", "R",
        "e_Key_Mph", "M",               "e_Key_ServeImpact", "I",       "e_Key_DetailLevel", "L",
        "e_Key_SkipPoint", "N",         "e_Key_SkipImportantPoint", "Shift+N",
        "e_Key_SkipGame", "G",          "e_Key_SkipSet", "Shift+G",
        "e_Key_Screenshot", "F2",       "e_Key_Save2dCourt", "Control+F2", "e_Key_HideGui", "H",
        "e_ReplayLeft", "Home",         "e_ReplayRight", "End",
        "_CHAT_TRIGGER", "Control+B",
    };

    /// <summary>
    /// Each EKey used as an index must lie between 0 and _CHAT_TRIGGER_MAX.
    /// </summary>
    internal static SKey[] m_KeyCode = new SKey[(int)EKey._CHAT_TRIGGER_MAX + 1];
    internal static int m_ModifierFlag;

    static CInput()
    {
        // Every slot starts unbound, and an unbound slot never matches in Update.
        for (int k = 0; k < m_KeyCode.Length; k++) m_KeyCode[k] = new SKey { m_KeyCode = KeyCode.None };
        // The table holds pairs of name and binding; Enum.Parse throws on a name that is not an
        // EKey.
        for (int i = 0; i < m_DefaultKey.Length; i += 2)
            Bind((EKey)Enum.Parse(typeof(EKey), m_DefaultKey[i]), m_DefaultKey[i + 1]);
        // The slots after e_Replay_Begin get s=1 Alpha1 through s=9 Alpha9, then s=10 Alpha0;
        // e_Replay_Begin itself and e_Replay_End get nothing here.
        for (int s = 1; s < (int)EKey.e_Replay_End - (int)EKey.e_Replay_Begin; s++)
            Bind(EKey.e_Replay_Begin + s, "Alpha" + (s % 10));                 // replay speeds: 1 to 9, then 0
        // c=0 gets Control+Alpha1 and c=9 Control+Alpha0, and from c=10 on the digits start over.
        for (int c = 0; c <= (int)EKey._CHAT_TRIGGER_MAX - (int)EKey._CHAT_TRIGGER_01; c++)
            Bind(EKey._CHAT_TRIGGER_01 + c, "Control+Alpha" + ((c + 1) % 10));  // preset chats: Control+1 to Control+0
    }

    // "Control+Shift+X": the key and its modifiers.
    internal static void Bind(EKey Key, string Binding)
    {
        SKey pKey = m_KeyCode[(int)Key];
        // Both fields are cleared first, so a rebind replaces the old one; a binding made only of
        // modifiers leaves KeyCode.None and never fires.
        pKey.m_Modifier = 0;
        pKey.m_KeyCode = KeyCode.None;
        foreach (string Part in Binding.Split('+'))
        {
            string p = Part.Trim();
            if (p == "Shift") pKey.m_Modifier |= es_Shift;
            else if (p == "Control") pKey.m_Modifier |= es_Control;
            else if (p == "Alt") pKey.m_Modifier |= es_Alt;
            else
            {
                KeyCode Code;
                // Unknown names are logged and skipped; when several key names are given, the last
                // one that parses wins.
                if (Enum.TryParse(p, out Code)) pKey.m_KeyCode = Code;
                else Debug.LogWarningFormat("Warning: unknown key '{0}' for {1}", p, Key);
            }
        }
    }

    // Reads the players' bindings, then the keys of this frame.
    internal static void LoadBindings()
    {
        // Each key is looked up by its enum name, such as e_Key_Pause; a missing or empty entry
        // keeps the current binding.
        for (EKey k = 0; k <= EKey._CHAT_TRIGGER_MAX; k++)
        {
            string Binding = CToo.m_Ini.GetString("Keys", k.ToString(), null);
            if (!string.IsNullOrEmpty(Binding)) Bind(k, Binding);
        }
    }

    internal static void Update()
    {
        // Modifiers must match exactly: while Control is held, a binding on plain C does not fire,
        // only one on Control+C.
        m_ModifierFlag = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? es_Shift : 0)
                       | (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) ? es_Control : 0)
                       | (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt) ? es_Alt : 0);
        float Now = Time.realtimeSinceStartup;
        foreach (SKey pKey in m_KeyCode)
        {
            bool Match = pKey.m_KeyCode != KeyCode.None && pKey.m_Modifier == m_ModifierFlag;
            pKey.m_Down = Match && Input.GetKeyDown(pKey.m_KeyCode);
            // A fresh press also counts as a repeat, so GetKeyReapeat is true on the frame of the
            // press.
            pKey.m_Repeat = pKey.m_Down;
            // Pressed at 10.0 s and held: repeats at 10.4 s, then 10.48 s, 10.56 s and so on, each
            // seen on the first Update at or after that time.
            if (pKey.m_Down) pKey.m_NextRepeat = Now + es_RepeatDelay;
            else if (Match && Input.GetKey(pKey.m_KeyCode) && Now >= pKey.m_NextRepeat)
            {
                pKey.m_Repeat = true;
                pKey.m_NextRepeat = Now + es_RepeatInterval;
            }
        }
    }

    internal static bool GetKey(EKey Key)           { return m_KeyCode[(int)Key].m_Down; }
    internal static bool GetKeyReapeat(EKey Key)    { return m_KeyCode[(int)Key].m_Repeat; }
    internal static bool GetKey(KeyCode Key)        { return Input.GetKey(Key); }
    internal static bool AnyKey()                   { return Input.anyKey; }
    internal static bool AnyKeyDown()               { return Input.anyKeyDown; }
    internal static float GetJoyAxis(string Axis)   { return Input.GetAxisRaw(Axis); }
}
