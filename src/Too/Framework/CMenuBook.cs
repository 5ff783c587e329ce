using System;
using System.Collections.Generic;
using UnityEngine;

// A menu script of Menu/Scripts/ and the menus it holds. One statement a line, tokens split by blanks,
// "quoted texts" (\n inside), // comments. A text written bare is a code of the language file.
//
//   Include <File>                 reads another script of Menu/Scripts/
//   Menu <Name> [flags]            flags: InGame RunGame Cancel NoBack DontSendPauseOnEscape AfterSimulate3DDisplay
//     Title <text>
//     Image <path>                 the menu's background (or, under an Item, the item's)
//     MenuData <Name> <Value>      a menu variable (CMenu.GetVariableFloat)
//     OnEnter                      the action lines that follow run each time the menu comes on top
//     Item <Name> <text>           the lines that follow belong to the item:
//       <action> <parameters>      run in order when the item is chosen (see CMenuManagerSys.ParseItemAction)
//       cfg Section/Key            the entry the item shows;  values <text0> <text1>...: the names of its values
//       cond Section/Key [Value]   the item can be chosen only while the entry is set, not 0 (or equals Value)
//       list <Name>                the item picks an entry of the list (its index goes to the cfg entry)
//       flag Drag|MouseWheel|Right;  link back: escape runs the item;  copy <Item>: the actions of another item;
//       skip <N>                   N blank lines after the item
// Parameters: a number, a word, "a text", %0..%9 (the menu's parameters) or Section/Key (an ini entry).
internal class CMenuBook
{
    internal enum EItemLink
    {
        es_back,
        es_NbLink,
    }

    internal string m_FileName;
    internal List<CMenu> m_Menu = new List<CMenu>();

    internal CMenuBook(string FileName)
    {
        m_FileName = FileName;
    }

    internal bool Load()
    {
        string Text = CTooFile.ReadAllFile(m_FileName);
        if (Text == null)
        {
            Debug.LogWarningFormat("Warning: can't read the menu script '{0}'", m_FileName);
            return false;
        }
        Parse(Text);
        return true;
    }

    internal void Parse(string Text)
    {
        CMenu pMenu = null;
        CMenuItem pItem = null;
        string[] Lines = Text.Split('\n');
        for (int l = 0; l < Lines.Length; l++)
        {
            string Line = Lines[l].TrimEnd('\r');
            int Offset = 0;
            bool Quoted;
            string Word = CInterpreter.GetToken(Line, ref Offset);
            if (Word.Length == 0) continue;
            string Command = Word.ToLowerInvariant();

            if (Command == "include")
            {
                CMenuManagerSys.LoadBook(CMenuManagerSys.es_ScriptFolder + CInterpreter.GetToken(Line, ref Offset));
                continue;
            }
            if (Command == "menu")
            {
                pMenu = new CMenu(CInterpreter.GetToken(Line, ref Offset), this);
                for (string Flag = CInterpreter.GetToken(Line, ref Offset); Flag.Length > 0; Flag = CInterpreter.GetToken(Line, ref Offset))
                {
                    CMenu.EFlag f;
                    if (Enum.TryParse(Flag, true, out f) || Enum.TryParse("e_" + Flag, true, out f)) pMenu.m_Flag |= f;
                    else Warn(l, "unknown menu flag " + Flag);
                }
                m_Menu.Add(pMenu);
                CMenuManagerSys.AddMenu(pMenu);
                pItem = null;
                continue;
            }
            if (pMenu == null)
            {
                Warn(l, "'" + Word + "' outside a menu");
                continue;
            }
            CMenuManagerSys.m_pCurrentMenu = pMenu;
            if (System.Text.RegularExpressions.Regex.IsMatch(Line, "%[0-9]")) pMenu.SetParamSet();   // a menu that reads its parameters has them
            switch (Command)
            {
                case "title":
                    pMenu.m_Title = CInterpreter.GetToken(Line, ref Offset, out Quoted);
                    pMenu.m_TitleIsCode = !Quoted;
                    break;
                case "menudata":
                    string Name = CInterpreter.GetToken(Line, ref Offset);
                    pMenu.m_Variable[Name] = CInterpreter.GetToken(Line, ref Offset);
                    break;
                case "onenter":
                    pItem = pMenu.m_pEnterItem = new CMenuItem { m_pMenu = pMenu };
                    pItem.m_gi.m_Name = "OnEnter";
                    break;
                case "item":
                    string ItemName = CInterpreter.GetToken(Line, ref Offset);
                    string ItemText = CInterpreter.GetToken(Line, ref Offset, out Quoted);
                    pItem = pMenu.AddItem(ItemName, ItemText, !Quoted && ItemText.Length > 0);
                    break;
                case "image":
                    if (pItem == null) pMenu.m_ImageName = CInterpreter.GetToken(Line, ref Offset);
                    else pItem.m_gi.m_pImage = CImage.Get(CInterpreter.GetToken(Line, ref Offset));
                    break;
                default:
                    if (pItem == null) Warn(l, "'" + Word + "' outside an item");
                    else ParseItemLine(pMenu, pItem, Command, Line, Offset, l);
                    break;
            }
        }
        CMenuManagerSys.m_pCurrentMenu = null;
    }

    void ParseItemLine(CMenu pMenu, CMenuItem pItem, string Command, string Line, int Offset, int l)
    {
        CMenuManagerSys Manager = CMenuManagerSys.Manager;
        int ActionToCopy = -1, NextLine = 0;
        bool ToJustify = false;
        if (Manager.ParseItemCommand(pItem, ref Command, Line, ref Offset, pMenu, ref ActionToCopy, ref NextLine, ref ToJustify))
        {
            if (ActionToCopy >= 0)
                foreach (CMenuItem.SAction Copied in pMenu.m_Item[ActionToCopy].m_pAction)
                {
                    CMenuItem.SAction Action = pItem.AddAction();
                    Action.Action = Copied.Action;
                    Action.pCfg = Copied.pCfg;
                }
            pItem.m_NbLineAfter += NextLine;
            if (ToJustify) pItem.m_Flag |= CMenuItem.EFlag.e_Right;
            return;
        }
        CMenuItem.SAction New = pItem.AddAction();
        if (!Manager.ParseItemAction(pItem, New, Command, Line, ref Offset, pMenu))
        {
            Array.Resize(ref pItem.m_pAction, pItem.m_pAction.Length - 1);
            Warn(l, "unknown command '" + Command + "'");
        }
    }

    void Warn(int Line, string What)
    {
        Debug.LogWarningFormat("Warning: {0}({1}): {2}", m_FileName, Line + 1, What);
    }
}
