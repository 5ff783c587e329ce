// Stand-in for UnityEngine.GUI (IMGUI's immediate drawing). Nothing is drawn; the texts drawn during the Repaint pass of
// OnGUI are recorded, and the player loop writes them to the standard output each time they differ from the last ones
// written (PlayerLoopStandIn.shownTexts).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public static class GUI
    {
        internal static readonly List<string> m_Drawn = new List<string>();
        private static readonly GUISkin s_DefaultSkin = new GUISkin();
        private static GUISkin s_Skin;

        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        // null gives back the built-in skin, which keeps the changes made to it, as in Unity
        public static GUISkin skin { get { return s_Skin ?? s_DefaultSkin; } set { s_Skin = value; } }

        public static void Label(Rect position, string text) { Label(position, new GUIContent(text), skin.label); }
        public static void Label(Rect position, string text, GUIStyle style) { Label(position, new GUIContent(text), style); }
        public static void Label(Rect position, GUIContent content) { Label(position, content, skin.label); }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { Record(content.text, style); }

        public static void Box(Rect position, string text) { Box(position, text, skin.box); }
        public static void Box(Rect position, string text, GUIStyle style) { Record(text, style); }

        public static bool Button(Rect position, string text) { return Button(position, text, skin.button); }

        // True on the left mouse button's release inside the button
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            Record(text, style);
            Event e = Event.current;
            if (e.type != EventType.MouseUp || e.button != 0 || !position.Contains(ToGuiSpace(e.mousePosition))) return false;
            e.Use();
            return true;
        }

        public static void DrawTexture(Rect position, Texture image) { CheckTexture(image); }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { CheckTexture(image); }

        private static void CheckTexture(Texture image)
        {
            CheckOnGUI();
            if (Event.current.type == EventType.Repaint && image == null) Debug.LogWarning("null texture passed to GUI.DrawTexture");
        }

        private static void CheckOnGUI()
        {
            if (Event.current == null) throw new ArgumentException("You can only call GUI functions from inside OnGUI.");
        }

        // One line a text, in draw order; the text's colour follows it when it is not white
        private static void Record(string text, GUIStyle style)
        {
            CheckOnGUI();
            if (Event.current.type != EventType.Repaint || string.IsNullOrWhiteSpace(text)) return;
            Color32 c = color * style.normal.textColor;
            if (c.a == 0) return;
            string line = text.Replace("\r", string.Empty).Replace("\n", " / ");
            if (c.r != 255 || c.g != 255 || c.b != 255) line += string.Format("  {{#{0:X2}{1:X2}{2:X2}}}", c.r, c.g, c.b);
            m_Drawn.Add(line);
        }

        private static Vector2 ToGuiSpace(Vector2 p)
        {
            Matrix4x4 m = matrix;
            float det = m.m00 * m.m11 - m.m01 * m.m10;
            if (det == 0f) return p;
            float x = p.x - m.m03, y = p.y - m.m13;
            return new Vector2((m.m11 * x - m.m01 * y) / det, (m.m00 * y - m.m10 * x) / det);
        }

        private static readonly Regex s_Tags = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>");

        internal static string StripTags(string text) { return s_Tags.Replace(text, string.Empty); }
    }
}
