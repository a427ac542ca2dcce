// Stand-in for the Unity engine's UI (UnityEngine.UI), not the engine: components keep the values set on
// them, nothing is drawn. Each lives on a RectTransform, as in the engine.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        private Material materialValue;

        internal override bool NeedsRectTransform => true;
        public Color color { get; set; } = Color.white;
        /// <summary>
        /// Each graphic here makes its own new material when none is set. In Unity the getter
        /// returns the shared default UI material instead.
        /// </summary>
        public virtual Material material { get { return materialValue ?? (materialValue = new Material(Shader.Find("UI/Default"))); } set { materialValue = value; } }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
    }

    public class Shadow : Behaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }

    public class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }

        internal override bool NeedsRectTransform => true;
        public ScaleMode uiScaleMode { get; set; }
        public ScreenMatchMode screenMatchMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
    }

    /// <summary>A click is onClick.Invoke() (an example clicks for the user).</summary>
    public class Button : Behaviour
    {
        internal override bool NeedsRectTransform => true;
        public UnityEvent onClick { get; set; } = new UnityEvent();
    }

    public class Toggle : Behaviour
    {
        internal override bool NeedsRectTransform => true;
        /// <summary>
        /// Setting isOn here only stores the value. Unity's Toggle also raises onValueChanged.
        /// </summary>
        public bool isOn { get; set; }
    }

    public class Slider : Behaviour
    {
        internal override bool NeedsRectTransform => true;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        /// <summary>
        /// The value is stored as given. Unity's Slider clamps it between minValue and maxValue and
        /// raises onValueChanged.
        /// </summary>
        public float value { get; set; }
    }
}
