using System;
using UnityEngine;

namespace ModHelperUnity.UtilityGUI
{
    /// <summary>
    /// Look and timing of fade notifications, read from JSON; durations are in seconds.
    /// </summary>
    public class NotifyTextFadeSettingsData
    {
        public float fadeDuration;                  // Duration of the fade animation
        public float notifyDuration;                // Duration of show messages
        public float notifyDelay;                   // Delay after hide message and actual show next message
        /// <summary>
        /// Percent of the reference screen width, not pixels.
        /// </summary>
        public float notifyPositionLeftOffset;      // notify message container position 
        /// <summary>
        /// Percent of the reference screen height, not pixels.
        /// </summary>
        public float notifyPositionTopOffset;       // notify message container position 
        public Color32 textColor;                   // notify message text color
        public PaddingData textPixelsPadding;       // notify message text padding's
        public int fontSize;                        // notify message text font size
        /// <summary>
        /// Pixels added to the container position to place the text.
        /// </summary>
        public float textPositionLeftPixelsOffset;  // notify message text position
        public float textPositionTopPixelsOffset;   // notify message text position

        #region Methods

        /// <summary>
        /// Used for logging; textPixelsPadding is not included.
        /// </summary>
        public override string ToString()
        {
            return string.Join(Environment.NewLine, new string[]
            {
                $"fadeDuration={fadeDuration}",
                $"notifyDuration={notifyDuration}",
                $"notifyDelay={notifyDelay}",
                $"notifyPositionLeftOffset={notifyPositionLeftOffset}",
                $"notifyPositionTopOffset={notifyPositionTopOffset}",
                $"textPositionLeftPixelsOffset={textPositionLeftPixelsOffset}",
                $"textPositionTopPixelsOffset={textPositionTopPixelsOffset}",
                $"textColor={textColor}",
                $"fontSize={fontSize}"
            });
        }

        #endregion
    }

    /// <summary>
    /// Pixel padding per side, subtracted from the background size to size the text box.
    /// </summary>
    public class PaddingData
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public PaddingData()
        { }

        public PaddingData(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public RectOffset GetRect()
        {
            return new RectOffset(left, right, top, bottom);
        }
    }
}
