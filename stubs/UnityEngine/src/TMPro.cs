// Stand-in for TextMesh Pro (namespace TMPro), not the package: text components keep the values set on
// them, nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// TextMesh Pro gives these members bit-flag values and has many more of them. Here they are
    /// numbered from zero, so casts to or from int do not match the package.
    /// </summary>
    public enum TextAlignmentOptions { TopLeft, Top, Left, Center, Right, Bottom }

    public enum TextOverflowModes { Overflow, Ellipsis, Truncate }

    public static class ShaderUtilities
    {
        public static readonly int ID_UnderlayColor = Shader.PropertyToID("_UnderlayColor");
        public static readonly int ID_UnderlayOffsetX = Shader.PropertyToID("_UnderlayOffsetX");
        public static readonly int ID_UnderlayOffsetY = Shader.PropertyToID("_UnderlayOffsetY");
        public static readonly int ID_UnderlayDilate = Shader.PropertyToID("_UnderlayDilate");
        public static readonly int ID_UnderlaySoftness = Shader.PropertyToID("_UnderlaySoftness");
        public const string Keyword_Underlay = "UNDERLAY_ON";
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private Material fontMaterialValue;

        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }

        /// <summary>This text's own material, made on first use.</summary>
        public Material fontMaterial
        {
            get { return fontMaterialValue ?? (fontMaterialValue = new Material(Shader.Find("TextMeshPro/Distance Field"))); }
            set { fontMaterialValue = value; }
        }
    }

    public class TextMeshPro : TMP_Text { }

    public class TextMeshProUGUI : TMP_Text { }
}
