/*
 * Carries one queued notification: its display text, the type name used to pick drawing parameters
 * and texture, and three stage durations that TypedNotifyBase counts down in place while the
 * message is on screen.
 */
using System;

namespace plugin_command_manager.NotifyManager.Data
{
    public class TypedNotifyMessage
    {
        public readonly string message;
        public readonly string messageType;
        /// <summary>
        /// These are mutable because each frame subtracts elapsed time from them directly, so a
        /// shown message ends with them at or below zero.
        /// </summary>
        public float showMessageDuration;
        public float showFadeAnimationDuration;
        public float hideFadeAnimationDuration;

        public TypedNotifyMessage(string message, string messageType, float showMessageDuration
                                    , float showFadeAnimationDuration, float hideFadeAnimationDuration)
        {
            this.message = string.IsNullOrEmpty(message?.Trim()) ? string.Empty : message;
            this.messageType = messageType;

            this.showMessageDuration = showMessageDuration;
            this.showFadeAnimationDuration = showFadeAnimationDuration;
            this.hideFadeAnimationDuration = hideFadeAnimationDuration;
        }

    }
}
