// Stand-in for UnityEngine.GUI (IMGUI's immediate drawing). Nothing is drawn; the texts drawn during the Repaint pass of
// OnGUI are recorded, and the player loop writes them to the standard output each time they differ from the last ones
// written (PlayerLoopStandIn.shownTexts).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        internal static readonly List<string> m_Drawn = new List<string>();

        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void Label(Rect position, string text) { Record(text); }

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
        private static void Record(string text)
        {
            CheckOnGUI();
            if (Event.current.type != EventType.Repaint || string.IsNullOrWhiteSpace(text)) return;
            Color32 c = color;
            if (c.a == 0) return;
            string line = text.Replace("\r", string.Empty).Replace("\n", " / ");
            if (c.r != 255 || c.g != 255 || c.b != 255) line += string.Format("  {{#{0:X2}{1:X2}{2:X2}}}", c.r, c.g, c.b);
            m_Drawn.Add(line);
        }
    }
}
