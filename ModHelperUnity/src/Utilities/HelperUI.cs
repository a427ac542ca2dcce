using System;
using System.IO;
using UnityEngine;

namespace ModHelperUnity.Utilities
{
    /// <summary>
    /// Helper UI utils for img loader, text colorazing...
    /// </summary>
    public static class HelperUI
    {
        /// <summary>
        /// Get standard screen width
        /// </summary>
        public static int StandardScreenWidth => 2560;

        /// <summary>
        /// Get standard screen height
        /// </summary>
        public static int StandardScreenHeight => 1440;

        /// <summary>
        /// Retur string for text color support
        /// </summary>
        public static string GetColoredText(string text, Color32 color)
        {
            // The RGBA hex has eight digits, for example opaque white gives "FFFFFFFF". An opaque
            // colour therefore makes the tag end in "FF>", which TypedNotifyOnGUI.GetFadedText
            // rewrites.
            string colorHex = ColorUtility.ToHtmlStringRGBA(color);
            return $"<color=#{colorHex}>{text}</color>";
        }

        /// <summary>
        /// Read image data using custom function that return raw binary file
        /// </summary>
        /// <param name="imageFilePath">Path to image from root game folder</param>
        /// <param name="customFileReader">Custom reader that allow to read file what include into game files</param>
        public static Texture2D LoadImage(string imageFilePath, Func<string, byte[]> customFileReader = null)
        {
            // Read errors are not caught here and reach the caller.
            byte[] fileData = customFileReader == null ?
                File.ReadAllBytes(imageFilePath) :
                customFileReader(imageFilePath);

            // 2x2 is only an initial size; LoadImage resizes the texture to the decoded image. No
            // mipmaps are created.
            var texture2D = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            texture2D.LoadImage(fileData);
            return texture2D;
        }

        /// <summary>
        /// Calc screen factor by specific scree resolution param 
        /// </summary>
        public static float CalcScreenFactor(int baseScreenSize, int currentScreenSize)
        {
            const float defaultScreenFactor = 1;
            // Example: base 2560, current 1920 gives 0.75.
            if (baseScreenSize != currentScreenSize)
                return currentScreenSize * 1f / baseScreenSize;

            return defaultScreenFactor;
        }
    }
}
