using UnityEngine;

// The framework's 2D drawing on a virtual screen (1280x720 wide), through the stand-in's GUI:
// texts at a text position with the current font, textures in virtual rectangles.
internal static class CGui
{
    internal enum EAlign
    {
        e_OnLeft,
        e_OnRight,
        e_OnUp,
        e_OnBottom,
        e_Centered,
    }

    internal class CFont
    {
        internal float m_Width = 12, m_Height = 20;     // one character, in virtual pixels
        internal Color m_Color = Color.white;
        internal Color m_BackgroundColor = new Color(0, 0, 0, 0);
        internal EAlign m_JustifyH = EAlign.e_OnLeft, m_JustifyV = EAlign.e_OnUp;

        internal void CopyFrom(CFont Other)
        {
            m_Width = Other.m_Width;
            m_Height = Other.m_Height;
            m_Color = Other.m_Color;
            m_BackgroundColor = Other.m_BackgroundColor;
            m_JustifyH = Other.m_JustifyH;
            m_JustifyV = Other.m_JustifyV;
        }
    }

    internal const float es_VirtualWidth = 1280, es_VirtualHeight = 720;

    internal static float m_Ratio = 16f / 9f;
    internal static int m_ShrinkLx, m_ShrinkRx;         // margins cut from the left and right of printed lines
    static float m_Scale = 1, m_OffsetX;
    static CFont m_Font = new CFont();
    static Vector2 m_TextPos;

    // The virtual screen keeps its height; wider screens get side margins.
    internal static void ResetMatrix(EScreenMode Mode)
    {
        m_Scale = Screen.height / es_VirtualHeight;
        m_OffsetX = (Screen.width - es_VirtualWidth * m_Scale) * 0.5f;
        m_Ratio = Screen.height > 0 ? Screen.width / (float)Screen.height : m_Ratio;
    }

    internal static Rect GetRect(Rect Virtual)
    {
        return new Rect(m_OffsetX + Virtual.x * m_Scale, Virtual.y * m_Scale, Virtual.width * m_Scale, Virtual.height * m_Scale);
    }

    internal static float GetVirtualX(float ScreenX)                { return (ScreenX - m_OffsetX) / m_Scale; }
    internal static float GetVirtualFromUnityScreenY(float UnityY)  { return (Screen.height - UnityY) / m_Scale; }
    internal static Vector2 GetVirtualPos(Vector2 ScreenPos)        { return new Vector2(GetVirtualX(ScreenPos.x), ScreenPos.y / m_Scale); }

    internal static void Clear(bool Black = true)
    {
        if (Black)
            GL.Clear(false, true, Color.black);     // before the camera renders (OnPreRender): no GUI call there
        m_TextPos = Vector2.zero;
    }

    internal static void DrawTexture(Rect Virtual, Texture Tex)
    {
        if (Tex != null) GUI.DrawTexture(GetRect(Virtual), Tex);
    }

    internal static Texture2D LoadTexture(string Path)
    {
        return CTooFile.LoadTexture(Path);
    }

    internal static void SetFont(CFont Font)        { m_Font = Font; }
    internal static void SetTextPos(Vector2 Pos)    { m_TextPos = Pos; }

    internal static void StrSurf(ref Vector2 Surf, string Text)
    {
        string[] Lines = (Text ?? string.Empty).Split('\n');
        int Longest = 0;
        foreach (string l in Lines) Longest = Mathf.Max(Longest, l.Length);
        Surf = new Vector2(Longest * m_Font.m_Width, Lines.Length * m_Font.m_Height);
    }

    // Prints at the text position, which then moves below the text.
    internal static void Printf(string Text)
    {
        Vector2 Surf = new Vector2();
        StrSurf(ref Surf, Text);
        Rect r = new Rect(m_TextPos.x + m_ShrinkLx, m_TextPos.y, Mathf.Max(0, Surf.x - m_ShrinkLx - m_ShrinkRx), Surf.y);
        Color Prev = GUI.color;
        GUI.color = m_Font.m_Color;
        GUI.Label(GetRect(r), Text);
        GUI.color = Prev;
        m_TextPos.y += Surf.y;
    }

    internal static string ColorTag(string Text, string Color)
    {
        return "<color=#" + Color + ">" + Text + "</color>";
    }
}
