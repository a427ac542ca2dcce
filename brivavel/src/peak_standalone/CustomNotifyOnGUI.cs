/*
 * Draws a single banner in the top-right corner of the screen using Unity's immediate-mode GUI.
 * Callers switch it on or off with ShowNotify and set its prefix and message with SetNotifyText.
 * OnGUI must be called on every GUI pass. It rebuilds the style from the current screen size each
 * time, so the banner scales with the resolution.
 */
using System;
using ModHelper;
using ModHelperUnity.Utilities;
using UnityEngine;

namespace peak_standalone;

internal static class CustomNotifyOnGUI
{
    /// <summary>
    /// Stays false until ShowNotify(true) is called, so OnGUI draws nothing before that.
    /// </summary>
    private static bool showNotify;

    private static Texture2D rectTexture;

    private static string notifyText;

    private static string prefixText;

    internal static void ShowNotify(bool show)
    {
        showNotify = show;
    }

    internal static void SetNotifyText(string prefix, string text)
    {
        prefixText = prefix;
        notifyText = text;
    }

    internal static void OnGUI()
    {
        if (!showNotify)
        {
            return;
        }

        // The 1x1 semi-transparent black texture is created on the first draw and reused after
        // that. The label style stretches it to fill the whole banner box.
        if (rectTexture == null)
        {
            rectTexture = new Texture2D(1, 1);
            rectTexture.SetPixel(0, 0, new Color(0f, 0f, 0f, 0.7f));
            rectTexture.Apply();
        }

        var dFactor = HelperUI.CalcScreenFactor(HelperUI.StandardScreenWidth, Screen.width);
        var eFactor = HelperUI.CalcScreenFactor(HelperUI.StandardScreenHeight, Screen.height);
        // The smaller factor scales the font so the text fits the tighter axis, and the larger
        // factor scales the padding.
        var minFactor = Math.Min(dFactor, eFactor);
        var maxFactor = Math.Max(dFactor, eFactor);
        var sideOffset = (int)(14 * maxFactor);
        // The base top padding is 7 and the bottom is 10. With MiddleCenter alignment, this places
        // the text slightly above the middle of the box.
        var topOffset = 10 - 3;
        var topPadding = (int)(topOffset * maxFactor);
        var bottomPadding = (int)(10 * maxFactor);
        var fontSize = (int)(20 * minFactor);
        GUIStyle style = new GUIStyle(GUI.skin.label)
        {
            alignment = TextAnchor.MiddleCenter,
            padding = new RectOffset(sideOffset, sideOffset, topPadding, bottomPadding),
            fontSize = fontSize,
            wordWrap = false
        };
        style.normal.background = rectTexture;
        // The prefix is colored purple and the whole line is bold, using rich-text tags.
        var fullText = $"<b><color=#c11fff>{prefixText}</color> {notifyText}</b>";
        var content = new GUIContent(fullText);
        // CalcSize includes the padding. Placing the box at x = Screen.width - width and y = 0
        // keeps it flush against the top-right corner.
        Vector2 sizes = style.CalcSize(content);
        GUI.Label(new Rect(Screen.width - sizes.x, 0, sizes.x, sizes.y), fullText, style);
    }
}
