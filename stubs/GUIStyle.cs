// Stand-in for IMGUI's styles: UnityEngine.GUIStyle (with CalcSize measuring text), GUIStyleState, GUIContent, GUISkin,
// Font, TextAnchor and FontStyle. The fonts are art and are not loaded: text is measured with Arial-like widths.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.white;
        public Texture2D background { get; set; }
    }

    public class GUIContent
    {
        public string text { get; set; } = string.Empty;
        public Texture image { get; set; }

        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyle
    {
        private const int es_DefaultFontSize = 13;

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            font = other.font;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
        }

        // Size in pixels of the content's text on one line per '\n' (rich text tags take no room)
        public Vector2 CalcSize(GUIContent content)
        {
            float size = fontSize > 0 ? fontSize : es_DefaultFontSize, bold = fontStyle == FontStyle.Bold || fontStyle == FontStyle.BoldAndItalic ? 1.1f : 1f;
            string text = richText ? GUI.StripTags(content.text ?? string.Empty) : content.text ?? string.Empty;
            float width = 0f, line = 0f;
            int lines = 1;
            foreach (char c in text)
            {
                if (c == '\n') { lines++; line = 0f; continue; }
                line += size * bold * ("il.,:;!|'`".IndexOf(c) >= 0 || c == ' ' ? 0.28f : "mwMW@".IndexOf(c) >= 0 || char.IsUpper(c) ? 0.72f : 0.55f);
                width = Mathf.Max(width, line);
            }
            return new Vector2(Mathf.Ceil(width), lines * Mathf.Ceil(size * 1.15f));
        }
    }

    public class GUISkin : Object
    {
        public Font font { get; set; }
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle box { get; set; } = new GUIStyle { alignment = TextAnchor.UpperCenter };
        public GUIStyle button { get; set; } = new GUIStyle { alignment = TextAnchor.MiddleCenter };
    }
}
