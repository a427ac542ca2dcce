/*
 * Holds a text and a countdown: OnFrame subtracts each frame's elapsed time from the duration, and
 * IsFinished reports done once it is zero or below.
 */
using System;

namespace plugin_command_manager.NotifyManager.Data
{
    /// <summary>
    /// deprecated. Use typed version
    /// </summary>
    class NotifyMessage
    {
        readonly string msg;
        float duration;

        public NotifyMessage(string msg, float duration)
        {
            // Null or whitespace-only text is stored as empty; other text is kept untrimmed.
            this.msg = string.IsNullOrEmpty(msg?.Trim()) ? string.Empty : msg;
            this.duration = duration;
        }

        public string GetMessage()
        {
            return msg;
        }

        public bool IsFinished()
        {
            return duration <= 0;
        }

        public void OnFrame(float dt)
        {
            // Once finished the duration stops changing, so a zero or negative start value counts
            // as finished from the outset.
            if (IsFinished())
            {
                return;
            }

            duration -= dt;
        }
    }
}
