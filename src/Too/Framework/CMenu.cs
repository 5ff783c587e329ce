using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// A menu of a script: its title, items and flags, its parameters (OpenMenu's and WaitForMenu's values) and its
// place in the history (m_Prev/m_Next link the menus opened over one another; both are null out of it).
internal class CMenu
{
    [Flags]
    internal enum EFlag
    {
        InGame = 1 << 0,                    // shown over a match: the match stays behind it
        RunGame = 1 << 1,                   // the match keeps running under it
        Cancel = 1 << 2,                    // "back" restores the settings its items changed; "validate" keeps them
        DontSendPauseOnEscape = 1 << 3,
        e_AfterSimulate3DDisplay = 1 << 4,  // a fast-forwarded demo keeps skipping while it is up
        NoBack = 1 << 5,                    // escape does not leave it
    }

    internal enum EReload
    {
        e_Init,                             // the scripts are read again
        e_Reload_Texturing,                 // the images are loaded again
    }

    internal class CParamSet
    {
        internal float[] m_Value = new float[10];

        internal void SetValue(int Num, double Value)   { if (Num >= 0 && Num < m_Value.Length) m_Value[Num] = (float)Value; }
        internal float GetValue(int Num)                { return Num >= 0 && Num < m_Value.Length ? m_Value[Num] : 0; }
        internal void ClearParams()                     { Array.Clear(m_Value, 0, m_Value.Length); }
    }

    internal string m_Name;
    internal string m_Title;
    internal bool m_TitleIsCode;
    internal List<CMenuItem> m_Item = new List<CMenuItem>();
    internal int m_NbItem;
    internal int m_Selected = -1;
    internal EFlag m_Flag;
    internal CParamSet m_ParamSet;
    internal CMenu m_Next, m_Prev;
    internal bool m_NeverBack, m_NoEscape;          // as SetTopMenu was told (e_NeverBackTa, e_NeverExtBack)
    internal CMenuItem[] m_pItemLink = new CMenuItem[(int)CMenuBook.EItemLink.es_NbLink];
    internal CMenuItem m_pEnterItem;                 // run each time the menu comes on top ("OnEnter")
    internal Dictionary<string, string> m_Variable = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    internal EScreenMode m_ScreenMode = EScreenMode.e_Fix1280x720;
    internal string m_ImageName;
    internal CImage m_pImage;
    internal CMenuBook m_pBook;

    internal CMenu(string Name, CMenuBook Book)
    {
        m_Name = Name;
        m_pBook = Book;
    }

    internal CMenuItem AddItem(string Name, string Text, bool TextIsCode)
    {
        CMenuItem Item = new CMenuItem { m_Text = Text, m_TextIsCode = TextIsCode, m_pMenu = this };
        Item.m_gi.m_Name = Name;
        m_Item.Add(Item);
        m_NbItem = m_Item.Count;
        return Item;
    }

    internal CMenuItem GetSelected()
    {
        return m_Selected >= 0 && m_Selected < m_Item.Count ? m_Item[m_Selected] : null;
    }

    // Moves the selection to the next selectable item in direction Way (wrapping round).
    internal void Select(int Way)
    {
        int Start = m_Selected >= 0 ? m_Selected : (Way > 0 ? -1 : m_Item.Count);
        for (int n = 1; n <= m_Item.Count; n++)
        {
            int i = ((Start + Way * n) % m_Item.Count + m_Item.Count) % m_Item.Count;
            if (m_Item[i].IsSelectable())
            {
                m_Selected = i;
                return;
            }
        }
    }

    internal void OnEnter(bool Refresh)
    {
        CMenu Prev = CMenuManagerSys.m_pCurrentMenu;
        CMenuManagerSys.m_pCurrentMenu = this;
        if (!Refresh || GetSelected() == null)
        {
            m_Selected = -1;
            Select(1);
        }
        if (m_ImageName != null && m_pImage == null) m_pImage = CImage.Get(m_ImageName);
        if (m_pEnterItem != null) CMenuManagerSys.RunItem(m_pEnterItem, 0, 0, null);
        CMenuManagerSys.m_pCurrentMenu = Prev;
    }

    // Draws the title and the items from Pos; ShowSelection marks the selected item.
    internal void Render(Vector2 Pos, bool ShowSelection, bool Overlay, bool Update = true)
    {
        CMenu Prev = CMenuManagerSys.m_pCurrentMenu;
        CMenuManagerSys.m_pCurrentMenu = this;
        CGui.SetFont(CGameSys.m_DefaultFont);
        if (m_pImage != null && !Overlay) m_pImage.Draw(new Rect(0, 0, CGui.es_VirtualWidth, CGui.es_VirtualHeight));
        float LineHeight = CGameSys.m_DefaultFont.m_Height;
        Vector2 At = Pos + new Vector2(40, 40);
        if (m_Title != null)
        {
            CGui.SetTextPos(At);
            CGui.Printf(m_TitleIsCode ? CMenuManagerSys.GetTextDirect(m_Title, false) : CInterpreter.Expand(m_Title));
            At.y += LineHeight * 2;
        }
        for (int i = 0; i < m_Item.Count; i++)
        {
            CMenuItem Item = m_Item[i];
            CGraphicItem.ERenderFlag Flag = ShowSelection && i == m_Selected ? CGraphicItem.ERenderFlag.e_RenderFlag_Selected : 0;
            Flag |= CGraphicItem.ERenderFlag.e_RenderFlag_RenderLast;
            bool Selected = (Flag & CGraphicItem.ERenderFlag.e_RenderFlag_Selected) != 0;
            if (Item.m_ExtendedType == CMenuItem.EType.e_Type_Text
            || CMenuManagerSys.Manager.RenderAlternateItem(Item, At, ref Flag, Selected, this))
            {
                if (Update || Item.m_gi.m_Text.Length == 0) Item.m_gi.m_Text = Item.GetText();
                Item.m_gi.Render(this, At, Flag);
            }
            At.y += LineHeight * (1 + Item.m_NbLineAfter);
        }
        CMenuManagerSys.m_pCurrentMenu = Prev;
    }

    internal EScreenMode GetScreenMode()
    {
        return m_ScreenMode;
    }

    // A number, a menu variable ("MenuData Name Value"), a parameter (%0) or an ini entry.
    internal float GetVariableFloat(string Name)
    {
        string Value;
        if (m_Variable.TryGetValue(Name, out Value)) Name = Value;
        return (float)CInterpreter.Parse(Name, false).GetValue();
    }

    internal void SetParamSet()
    {
        if (m_ParamSet == null) m_ParamSet = new CParamSet();
    }

    internal void FreeParamSet()
    {
        m_ParamSet = null;
    }

    internal void Reload(EReload Flag)
    {
        if (Flag != EReload.e_Reload_Texturing || m_pImage == null) return;
        m_pImage.Release();
        m_pImage = CImage.Get(m_ImageName);
    }

    // "0xAARRGGBB" (or "RRGGBB").
    internal static Color GetColorFromHex(string Hex)
    {
        uint v;
        string Digits = Hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Hex.Substring(2) : Hex;
        if (!uint.TryParse(Digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v)) return Color.white;
        if (Digits.Length <= 6) v |= 0xFF000000;
        return new Color(((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f, (v >> 24) / 255f);
    }
}
