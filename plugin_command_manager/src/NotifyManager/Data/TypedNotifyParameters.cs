/*
 * Describes one notification type as read from the settings JSON: the events it serves, its
 * background image, text template, colors, font, screen offsets and stage timings. The initial
 * values here stay for any field the file omits, and they form the fallback used when no types are
 * configured.
 */
using UnityEngine;
using plugin_command_manager.NotifyManager.Data;
using System;

namespace plugin_command_manager.NotifyManager.Data
{
    public class TypedNotifyParameters
    {
        public string imageFileName = string.Empty;
        public string type = "default";
        /// <summary>
        /// %name% becomes the colored username and %message% the colored translated event text;
        /// %template_...% tokens are translated after that.
        /// </summary>
        public string messageTemplate = "%name% %message%";

        public string fontPath = "";

        public float showMessageDuration = 5.0f;
        public float showFadeAnimationDuration = 1.0f;
        public float hideFadeAnimationDuration = 1.0f;
        public float moveAnimationDurationX = 1.0f;
        /// <summary>
        /// Waited after a message of this type finishes, before the next one starts.
        /// </summary>
        public float delayAfterNotify = 1.0f;// common stage for all types

        /// <summary>
        /// Fractions of the free screen space added to centering: y = (Screen.height - height) *
        /// (0.5 + offset), so -0.45 puts the box at 5% of the free height from the top.
        /// </summary>
        public float notifyVerticalOffset = -0.45f;
        public float notifyHorizontalOffset = 0f;

        /// <summary>
        /// Size at the 2560x1440 reference resolution, scaled by the smaller screen factor when
        /// drawn.
        /// </summary>
        public int fontSize = 19;

        public Padding textPadding = new Padding()
        {
            bottom = 20,
            top = 20,
            left = 24,
            right = 24,
        };

        public Color32 nicknameTextColor = new Color32(65, 160, 94, 255);
        public Color32 messageTextColor = new Color32(65, 160, 94, 255);
        /// <summary>
        /// Event IDs that select this type; an ID listed by no type falls back to the first
        /// configured type.
        /// </summary>
        public string[] events = new string[] { };

        public bool isDisabled = false;


        public override string ToString()
        {
            return String.Join(Environment.NewLine
                        , "imageFileName: " + imageFileName
                        , "type: " + type
                        , $"showMessageDuration: {showMessageDuration}"
                        , $"showFadeAnimationDuration: {showFadeAnimationDuration}"
                        , $"hideFadeAnimationDuration: {hideFadeAnimationDuration}"
                        , $"delayAfterNotify: {delayAfterNotify}"
                        , $"notifyHorizontalOffset: {notifyHorizontalOffset}"
                        , $"notifyVerticalOffset: {notifyVerticalOffset}"
                        , $"textPadding: {textPadding}"
                        , $"fontSize: {fontSize}"
                        , $"isDisabled: {isDisabled}"
                        , $"nicknameTextColor: {nicknameTextColor}"
                        , $"messageTextColor: {messageTextColor}"
                        , $"events: " + String.Join(Environment.NewLine, events)
                        , "fontPath: " + fontPath
                    );
        }
    }
}
