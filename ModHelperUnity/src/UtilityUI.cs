/*
 * Static UI helpers: a 2560×1440 reference resolution, rich-text coloring, loading image bytes
 * into textures, and a scale factor between screen sizes.
 */
using System;
using System.IO;
using UnityEngine;

namespace ModHelperUnity
{
    public static class UtilityUI
    {
        #region Properties

        public static int StandardScreenWidth
        {
            get
            {
                return 2560;
            }
        }

        public static int StandardScreenHeight
        {
            get
            {
                return 1440;
            }
        }

        #endregion

        #region methods

        public static string GetColoredText(string text, Color32 color)
        {
            // ToHtmlStringRGBA gives eight hex digits, so red (255, 0, 0, 255) yields
            // <color=#FF0000FF>text</color>.
            string htmlStringRGBA = ColorUtility.ToHtmlStringRGBA(color);
            return "<color=#" + htmlStringRGBA + ">" + text + "</color>";
        }

        #region load utilities

        public static Texture2D LoadImage(string imageFilePath, Func<string,byte[]> customFileReader = null)
        {
            byte[] bytes = (customFileReader == null) ?
                File.ReadAllBytes(imageFilePath) :
                customFileReader(imageFilePath);

            // The 2×2 size is only a starting point; Texture2D.LoadImage resizes the texture to
            // the decoded image.
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            tex.LoadImage(bytes);

            return tex;
        }

        #endregion

        #region ui

        public static float CalcScreenFactor(int baseScreenSize, int currentScreenSize)
        {
            if (baseScreenSize != currentScreenSize)
            {
                // A base of 2560 with a current size of 1920 gives 0.75, and equal sizes give
                // exactly 1.
                return (float)currentScreenSize / (float)baseScreenSize;
            }
            return 1f;
        }

        #endregion
        #endregion
    }
}
