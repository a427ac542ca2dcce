// Stands in for GTA V's .NET script hook (v3 API): on-screen text. Nothing is drawn; what a
// script shows is kept so a run can read it.
using System.Collections.Generic;
using System.Drawing;

namespace GTA.UI
{
    public enum Font { ChaletLondon, HouseScript, Monospace, ChaletComprimeCologne = 4, Pricedown = 7 }
    public enum Alignment { Center, Left, Right }

    public static class Screen
    {
        public static readonly List<string> Subtitles = new List<string>();
        public static readonly List<string> HelpTexts = new List<string>();

        public static void ShowSubtitle(string message, int duration = 2500) { Subtitles.Add(message); }

        public static void ShowHelpText(string message, int duration = -1, bool beep = true, bool looped = false) { HelpTexts.Add(message); }

        public static void ShowHelpTextThisFrame(string message, bool beep = true) { HelpTexts.Add(message); }

        /// <summary>
        /// Does nothing, so HelpTexts keeps every message; the script hook removes the help text
        /// from the screen.
        /// </summary>
        public static void ClearHelpText() { }
    }

    public static class Hud
    {
        public static bool IsVisible { get; set; } = true;
        public static bool IsRadarVisible { get; set; } = true;
    }

    public class TextElement
    {
        public static readonly List<string> Drawn = new List<string>();

        public TextElement(string caption, PointF position, float scale, Color color, Font font, Alignment alignment, bool shadow, bool outline)
        {
            Caption = caption;
        }

        public string Caption { get; set; }

        public void Draw() { Drawn.Add(Caption); }

        public void ScaledDraw() { Drawn.Add(Caption); }
    }
}
