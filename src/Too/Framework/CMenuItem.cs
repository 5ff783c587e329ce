using System;
using System.Collections.Generic;
using UnityEngine;

// A line of a menu: its text, the value it shows (an ini entry, a list, named values) and the actions it runs
// when it is chosen (Way 0) or slid left/right (Way -1/+1). See CMenuBook for the script that describes it.
internal class CMenuItem
{
    // The framework's actions; the game's managers number theirs from es_GameAction (CMenuManager) and 228 (CMenuManagerTe).
    internal enum EAction
    {
        e_Action_None,
        e_Action_Goto,                  // goto Menu [p0..p4]: opens Menu over this one
        e_Action_Back,                  // back
        e_Action_Validate,              // validate: keeps the settings changed in a "Cancel" menu
        e_Action_SetCfg,                // setcfg Section/Key Value
        e_Action_SwitchCfg,             // switchcfg Section/Key Min Max [Step]: steps the value, wrapping round
        e_Action_StartGame,             // startgame [Section] [Mode]
        e_Action_Stop,                  // stop [Mode]
        e_Action_Quit,                  // quit
        e_Action_Pause,                 // pause
        e_Action_GiveUp,                // giveup
        e_Action_Language,              // language: the texts of Menu/Language are loaded
        e_Action_SndFxVolume,           // sndfxvolume
        e_Action_Video,                 // video: the resolution of the settings is applied
        e_Action_UpdateCharSheet,
        e_Action_Misc,                  // the network's actions: misc, capturetitle, selectlistenport, selectserver,
        e_Action_CaptureTitle,          //   givereputation (parameters as written)
        e_Action_SelectListenPort,
        e_Action_SelectServer,
        e_Action_GiveReputation,
        es_GameAction = 100,
    }

    [Flags]
    internal enum EFlag
    {
        es_Choice = 1 << 0,             // run by a choice (not by a slide)
        Drag = 1 << 1,                  // the mouse drags the value
        e_MouseWheel = 1 << 2,          // the mouse wheel slides the value
        e_Right = 1 << 3,               // the text sits on the right
    }

    internal enum EType
    {
        e_Type_Text,
        e_Type_CharSheet,               // the 3D player of the character sheet (CMenuManagerTe)
        e_Type_CountryFlag,             // the flag of the player's country (CMenuManager)
    }

    internal class SAction
    {
        internal EAction Action;
        internal CCfg pCfg = new CCfg(0);
    }

    internal CGraphicItem m_gi = new CGraphicItem();
    internal string m_Text = string.Empty;
    internal bool m_TextIsCode;                 // the text is a code of the language file
    internal SAction[] m_pAction = new SAction[0];
    internal CCfg m_pCfg = GetNewCfg(0);        // the entry the item shows ("cfg Section/Key")
    internal string[] m_pValueText;             // the names of its values ("values Off On")
    internal CMenuManagerSys.CStringList m_pList;
    internal CCfg[] m_pCond = new CCfg[0];      // "cond Section/Key [Value]" lines: chosen only while each entry is set (or is Value)
    internal EFlag m_Flag;
    internal EType m_ExtendedType;
    internal int m_NbLineAfter;
    internal CMenu m_pMenu;

    internal static CCfg GetNewCfg(int NbParam)
    {
        return new CCfg(NbParam);
    }

    internal bool IsSelectable()
    {
        return (m_pAction.Length > 0 || m_pList != null)
            && Array.TrueForAll(m_pCond, c => c.m_NbParam > 0 ? c.GetValue(-1) == c.GetValue(0) : c.GetString(-1).Length > 0 && c.GetString(-1) != "0");
    }

    internal SAction AddAction()
    {
        SAction Action = new SAction();
        Array.Resize(ref m_pAction, m_pAction.Length + 1);
        m_pAction[m_pAction.Length - 1] = Action;
        return Action;
    }

    // Reads the entry an action works on ("Section/Key") and its parameters: NbParam of them, the last NbOptional
    // may be left out; a switchcfg takes its parameters to the end of the line.
    internal int ParseActionCfg(SAction Action, string Command, string Buf, int Offset, CMenu pMenu, EAction Form, int NbParam, int NbOptional)
    {
        Action.pCfg = GetNewCfg(0);
        CCfg.m_ParseOk = true;
        Offset = Action.pCfg.ParseEntry(Buf, Offset);
        for (int i = 0; CCfg.m_ParseOk && (i < NbParam || Form == EAction.e_Action_SwitchCfg); i++)
        {
            Offset = Action.pCfg.ParseParam(Buf, Offset, this, pMenu, 0, i >= NbParam - NbOptional);
            if (Action.pCfg.m_NbParam <= i) break;
        }
        if (Action.pCfg.m_NbParam < NbParam - NbOptional) CCfg.m_ParseOk = false;
        if (!CCfg.m_ParseOk)
            Debug.LogWarningFormat("Warning: '{0}' needs an entry and {1} parameter(s) in Item '{2}/{3}'", Command, NbParam - NbOptional, pMenu.m_Name, m_gi.m_Name);
        return Offset;
    }

    // The entry the item shows: its own, else that of its first switchcfg.
    internal CCfg GetShownCfg()
    {
        if (m_pCfg.m_pIniEntry != null) return m_pCfg;
        foreach (SAction Action in m_pAction)
            if (Action.Action == EAction.e_Action_SwitchCfg) return Action.pCfg;
        return null;
    }

    internal string GetText()
    {
        string Text = m_TextIsCode ? CMenuManagerSys.GetTextDirect(m_Text, false) : CInterpreter.Expand(m_Text);
        if (m_pList != null)
        {
            int Index = m_pCfg.GetInt(-1);
            return Text + ": " + (Index >= 0 && Index < m_pList.m_Entry.Length ? m_pList.m_Entry[Index].m_Name : "-");
        }
        CCfg Shown = GetShownCfg();
        if (Shown == null) return Text;
        int Value = Shown.GetInt(-1);
        string ValueText = m_pValueText != null && Value >= 0 && Value < m_pValueText.Length ? m_pValueText[Value] : Shown.GetString(-1);
        return Text + ": " + ValueText;
    }

    // Where the menus stand, for crash logs.
    internal static string GetCurrentInfo()
    {
        CMenu pTop = CMenuManagerSys.m_pTopMenu;
        if (pTop == null) return "Menu: none\n";
        CMenuItem pItem = pTop.GetSelected();
        return string.Format("Menu: {0} / {1}\n", pTop.m_Name, pItem != null ? pItem.m_gi.m_Name : "-");
    }
}
