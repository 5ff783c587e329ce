using UnityEngine;

// What a menu item draws: its name, position and zone in the menu (virtual pixels), and the text it shows.
internal class CGraphicItem
{
    [System.Flags]
    internal enum ERenderFlag
    {
        e_RenderFlag_Selected = 1 << 0,
        e_RenderFlag_RenderLast = 1 << 1,       // the item's background goes under this one only
    }

    internal string m_Name;
    internal Vector2 m_Pos;
    internal Rect m_Zone;
    internal string m_Text = string.Empty;      // the text of the last render
    internal CImage m_pImage;

    internal void Render(CMenu pMenu, Vector2 Pos, ERenderFlag Flags)
    {
        Vector2 At = Pos + m_Pos;
        if (m_pImage != null && (Flags & ERenderFlag.e_RenderFlag_RenderLast) != 0)
            m_pImage.Draw(new Rect(At.x + m_Zone.x, At.y + m_Zone.y, m_Zone.width, m_Zone.height));
        CGui.SetTextPos(At);
        CGui.Printf(((Flags & ERenderFlag.e_RenderFlag_Selected) != 0 ? "> " : "  ") + m_Text);
    }
}
