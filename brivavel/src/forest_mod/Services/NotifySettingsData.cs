/*
 * Holds the notification overlay's settings, deserialized from notify_settings.data by NotifyFade;
 * the field initializers are the defaults used when that file fails to load, and ToString prints
 * each field as one name=value line.
 */
using System;
using UnityEngine;

namespace forest_mod.Services
{
    [Serializable]
    class NotifySettingsData
    {
        /// <summary>
        /// Added to 0.5 as the vertical fraction of free screen space; -0.45 puts the banner near
        /// the top.
        /// </summary>
        public float alertsHeightOffset = -0.45f;
        public float notifyDuration = 30f;
        /// <summary>
        /// Alpha change per second rather than seconds: 5 means a full fade in 0.2 s.
        /// </summary>
        public float fadeDuration = 5f;
        /// <summary>
        /// Added to notifyDuration to give the controller's gap between notifications, 31 s by
        /// default.
        /// </summary>
        public float notifyDelay = 1f;
        public Color32 goodTextColor = new Color32(65, 160, 94, 255);
        public Color32 badTextColor = new Color32(237, 58, 61, 255);
        public int fontSize = 20;
        public bool testingNotify = false;
        public bool enableNotify = true;
        public int textLeftPadding = 20;
        public int textRightPadding = 20;
        public int textTopPadding = 20;
        public int textBottomPadding = 20;
        /// <summary>
        /// Added to the base side padding only when screen width equals the reference width.
        /// </summary>
        public int textLeftExtraPadding = 10;
        public int textRightExtraPadding = 10;

        public override string ToString()
        {
            return string.Join(Environment.NewLine, new string[] {
                $"alertsHeightOffset={alertsHeightOffset}",
                $"notifyDuration={notifyDuration}",
                $"fadeDuration={fadeDuration}",
                $"notifyDelay={notifyDelay}",
                $"goodTextColor={goodTextColor}",
                $"badTextColor={badTextColor}",
                $"fontSize={fontSize}",
                $"testingNotify={testingNotify}",
                $"enableNotify={enableNotify}",
                $"textLeftPadding={textLeftPadding}",
                $"textRightPadding={textRightPadding}",
                $"textTopPadding={textTopPadding}",
                $"textBottomPadding={textBottomPadding}",
                $"textLeftExtraPadding={textLeftExtraPadding}",
                $"textRightExtraPadding={textRightExtraPadding}"
            });
        }
    }
}
