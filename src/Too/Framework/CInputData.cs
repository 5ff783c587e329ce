using System;
using UnityEngine;

// One button of an input device: a combination of keys, joystick buttons and axis halves that must all be held.
// Its state is 0/1, its impulse the analog strength (0..1), its delta the change of this frame.
internal class CInputData
{
    [Flags]
    internal enum EFlag
    {
        IsRelative = 1 << 0,            // a mouse axis: the move of the frame, not a position
        IsHorizontal = 1 << 1,
        NavigateMenu = 1 << 2,
        OnlyNavigateMenu = 1 << 3,      // moves the menus, never the players
    }

    internal enum EDeltaState
    {
        e_Same,
        es_StartPressed,
        e_Up,
    }

    internal class SPart
    {
        internal KeyCode m_Key = KeyCode.None;
        internal string m_Axis;
        internal float m_AxisSign;
    }

    internal string m_Name;
    internal SPart[] m_Part = new SPart[0];
    internal EFlag m_Flag;
    internal int m_Context;
    internal int m_State;
    internal float m_Impulse;
    internal EDeltaState m_Delta;
    internal bool m_AlmostActivated;        // held, but so is a longer combination that contains it
    internal int m_ActivationDistance;      // how many keys of that longer combination are held besides

    internal CInputData(string Name, string Binding, CTooInterface Device)
    {
        m_Name = Name;
        if (string.IsNullOrEmpty(Binding)) return;
        string[] Parts = Binding.Split('+');
        m_Part = new SPart[Parts.Length];
        for (int i = 0; i < Parts.Length; i++) m_Part[i] = Device.ParsePart(Parts[i].Trim());
    }

    internal float ReadPart(SPart Part)
    {
        if (Part.m_Axis != null) return Mathf.Max(0f, CInput.GetJoyAxis(Part.m_Axis) * Part.m_AxisSign);
        return Part.m_Key != KeyCode.None && Input.GetKey(Part.m_Key) ? 1f : 0f;
    }

    internal void Update(float DeadZone)
    {
        float Impulse = m_Part.Length > 0 ? float.MaxValue : 0f;
        foreach (SPart Part in m_Part)
        {
            float v = ReadPart(Part);
            Impulse = Mathf.Min(Impulse, (m_Flag & EFlag.IsRelative) != 0 || v > DeadZone ? v : 0f);
        }
        int State = Impulse > 0 ? 1 : 0;
        m_Delta = State == m_State ? EDeltaState.e_Same : State != 0 ? EDeltaState.es_StartPressed : EDeltaState.e_Up;
        m_State = State;
        m_Impulse = Impulse;
    }
}
