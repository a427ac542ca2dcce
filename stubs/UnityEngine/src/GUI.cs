// Stand-in for the Unity engine (UnityEngine.CoreModule), not the engine: immediate-mode GUI. Nothing is
// drawn; each call made from OnGUI is recorded in Player.GuiDrawn for that frame.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static GUISkin skin { get; set; } = new GUISkin();

        public static void DrawTexture(Rect position, Texture image) =>
            Player.drawn.Add(new GuiDraw { rect = position, texture = image, color = color });

        public static void Label(Rect position, string text) => Label(position, text, skin.label);

        /// <summary>
        /// The style argument is ignored here: only the rectangle, the text and the current
        /// GUI.color are recorded, whereas the engine lays out and draws the text with the style.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) =>
            Player.drawn.Add(new GuiDraw { rect = position, text = text, color = color });

        public static void Label(Rect position, GUIContent content, GUIStyle style) => Label(position, content.text, style);
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    public class GUIContent
    {
        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; set; }
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }

        /// <summary>
        /// This copies fewer settings than the engine's copy constructor: wordWrap and
        /// normal.background keep their defaults here.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            font = other.font;
            fontSize = other.fontSize;
            alignment = other.alignment;
            richText = other.richText;
            fixedWidth = other.fixedWidth;
            fixedHeight = other.fixedHeight;
            normal.textColor = other.normal.textColor;
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
        }

        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public bool richText { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public RectOffset padding { get; set; } = new RectOffset();

        /// <summary>An estimate: half the font size a character, 1.2 font sizes a line, plus padding.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            int size = fontSize > 0 ? fontSize : 13;
            return new Vector2((content.text ?? "").Length * size * 0.5f + padding.left + padding.right, size * 1.2f + padding.top + padding.bottom);
        }

        public bool wordWrap { get; set; }
    }
}
