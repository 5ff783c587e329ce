/*
 * Builds one input device from name/default pairs and the settings, and each frame finds which
 * held combinations are covered by a longer held one. The constructor fills the axis names and the
 * first button code that ParsePart reads. Update refreshes every CInputData. It then sets the
 * almost-activated marks that GetState uses to hide a shorter combination while a longer one
 * containing it is held.
 */
using System;
using UnityEngine;

// An input device (the mouse, a keyboard or a gamepad) and its buttons, bound by name from the settings:
// section [<Name>] holds "<Button> = <binding>", else the game's default binding strings apply.
// Binding parts: a key name (UpArrow, LeftAlt, Mouse0...), "Button N", "AnalogAxeNeg/Pos N", "MouseAxeNeg/Pos N".
internal class CTooInterface
{
    /// <summary>
    /// Button b reads its name from entry 2b and its default from entry 2b+1, so b = 2 gives "Down"
    /// with default "MouseAxeNeg 2".
    /// </summary>
    internal static readonly string[] m_MouseIniString =
    {
        "Up", "MouseAxePos 2", "Down", "MouseAxeNeg 2", "Left", "MouseAxeNeg 1", "Right", "MouseAxePos 1",
        "MenuAction", "Mouse0", "MenuBack", "Mouse1", "MenuLower", "Mouse3", "MenuRaise", "Mouse4", "MenuOpen", "Mouse2",
        "Gesture1", "", "Gesture2", "", "Gesture3", "", "Gesture4", "",
        "Strike1", "Mouse0", "Strike2", "Mouse1", "Strike3", "Mouse0+Mouse1",
        "Strike4", "", "Strike5", "", "Strike6", "", "Strike7", "", "Strike8", "", "Strike9", "",
        "ServeSlice", "MouseAxePos 2", "ServeTopspin", "MouseAxeNeg 2", "ServeNormal", "Mouse0", "ServeSafe", "Mouse1", "ServeStrong", "Mouse0+Mouse1",
    };
    static readonly string[] m_MouseAxis = { "Mouse X", "Mouse Y" };

    internal string m_Name;
    internal CInputData[] m_Input;
    internal int m_FirstButtonIndex;            // KeyCode of this gamepad's first button
    internal string[] m_AxisName = new string[0];
    internal bool[] m_ButtonState = new bool[20];
    internal float m_DeadZone, m_AimDeadZone;
    int m_Pad;

    internal CTooInterface(string Name, string[] IniString, int NbButton, int Pad)
    {
        m_Name = Name;
        m_Pad = Pad;
        if (Pad >= 0)
        {
            KeyCode First;
            // Pad 0 looks up Joystick1Button0. ParsePart reaches button N as this code + N - 1.
            Enum.TryParse("Joystick" + (Pad + 1) + "Button0", out First);
            m_FirstButtonIndex = (int)First;
            m_AxisName = new string[8];
            // Pad 0 gets Joy1Axis1 to Joy1Axis8, picked by AnalogAxeNeg/Pos 1 to 8.
            for (int a = 0; a < m_AxisName.Length; a++) m_AxisName[a] = "Joy" + (Pad + 1) + "Axis" + (a + 1);
        }
        m_DeadZone = CToo.m_Ini.GetFloat(Name, "DeadZone", 0.25f);
        m_AimDeadZone = CToo.m_Ini.GetFloat(Name, "AimDeadZone", 0.5f);

        m_Input = new CInputData[NbButton];
        for (int b = 0; b < NbButton; b++)
        {
            // Buttons past the end of the table, or all of them when IniString is null, get a null
            // name and a null binding.
            string ButtonName = IniString != null && 2 * b < IniString.Length ? IniString[2 * b] : null;
            string Default = ButtonName != null ? IniString[2 * b + 1] : null;
            string Binding = ButtonName != null ? CToo.m_Ini.GetString(Name, ButtonName, Default) : null;
            m_Input[b] = new CInputData(ButtonName, Binding, this);
            if (CGameSys.m_pCurrent != null)
            {
                // While a game is running, its flag is added to the input's flags and its context
                // replaces the input's. Index b is read as EInButton b.
                m_Input[b].m_Flag |= CGameSys.m_pCurrent.GetInputDataFlag((EInButton)b);
                m_Input[b].m_Context = CGameSys.m_pCurrent.GetInputDataContext((EInButton)b);
            }
            if (Pad < 0 && Name == "Mouse") m_Input[b].m_Flag |= CInputData.EFlag.IsRelative;
        }
    }

    internal CInputData.SPart ParsePart(string Part)
    {
        CInputData.SPart p = new CInputData.SPart();
        string[] Word = Part.Split(' ');
        // The number is 1-based: "MouseAxePos 2" gives n = 1, so axis "Mouse Y" with sign +1. A
        // part with no number uses index 0.
        int n = Word.Length > 1 ? int.Parse(Word[1]) - 1 : 0;
        switch (Word[0])
        {
            case "Button":          p.m_Key = (KeyCode)(m_FirstButtonIndex + n); break;
            case "AnalogAxeNeg":    p.m_Axis = m_AxisName[n]; p.m_AxisSign = -1; break;
            case "AnalogAxePos":    p.m_Axis = m_AxisName[n]; p.m_AxisSign = 1; break;
            case "MouseAxeNeg":     p.m_Axis = m_MouseAxis[n]; p.m_AxisSign = -1; break;
            case "MouseAxePos":     p.m_Axis = m_MouseAxis[n]; p.m_AxisSign = 1; break;
            default:
                // An unknown key name logs a warning and leaves the part's default key.
                if (!Enum.TryParse(Word[0], out p.m_Key)) Debug.LogWarningFormat("Warning: unknown input '{0}' in [{1}]", Part, m_Name);
                break;
        }
        return p;
    }

    // A combination is "almost" activated when a longer held combination contains all its parts.
    internal void Update()
    {
        // For gamepads only, reads 20 consecutive button codes starting at the first one.
        for (int i = 0; i < m_ButtonState.Length && m_Pad >= 0; i++) m_ButtonState[i] = Input.GetKey((KeyCode)(m_FirstButtonIndex + i));
        // All inputs update first, so every m_State compared below is from this frame.
        foreach (CInputData Data in m_Input) Data.Update(m_DeadZone);
        foreach (CInputData Data in m_Input)
        {
            Data.m_AlmostActivated = false;
            Data.m_ActivationDistance = 0;
            if (Data.m_State == 0) continue;
            foreach (CInputData Other in m_Input)
            {
                // Only a held input with more parts that contains all of this one's parts counts,
                // and the smallest surplus is kept. With Strike1 on Mouse0 and Strike3 on parts
                // Mouse0 and Mouse1, holding both gives Strike1 a distance of 1.
                int Extra = Other.m_Part.Length - Data.m_Part.Length;
                if (Other.m_State == 0 || Extra <= 0 || !Contains(Other, Data)) continue;
                if (!Data.m_AlmostActivated || Extra < Data.m_ActivationDistance) Data.m_ActivationDistance = Extra;
                Data.m_AlmostActivated = true;
            }
        }
    }

    static bool Contains(CInputData Long, CInputData Short)
    {
        foreach (CInputData.SPart s in Short.m_Part)
            if (Array.Find(Long.m_Part, l => l.m_Key == s.m_Key && l.m_Axis == s.m_Axis && l.m_AxisSign == s.m_AxisSign) == null) return false;
        return true;
    }

    // 1 while the button is held (a combination that is only "almost" activated counts when Almost is set).
    internal int GetState(int Button, bool Almost = false)
    {
        CInputData Data = m_Input[Button];
        // Menu-only inputs read 0. An almost-activated input also reads 0 unless Almost is set, so
        // in the example above Strike1 reads 0 while Strike3 reports its state.
        return (Data.m_Flag & CInputData.EFlag.OnlyNavigateMenu) != 0 || (Data.m_AlmostActivated && !Almost) ? 0 : Data.m_State;
    }

    internal float GetImpulse(int Button)
    {
        CInputData Data = m_Input[Button];
        // Unlike GetState, ignores almost activation.
        return (Data.m_Flag & CInputData.EFlag.OnlyNavigateMenu) != 0 ? 0 : Data.m_Impulse;
    }

    internal CInputData.EDeltaState GetDeltaState(int Button)
    {
        return m_Input[Button].m_Delta;
    }
}
