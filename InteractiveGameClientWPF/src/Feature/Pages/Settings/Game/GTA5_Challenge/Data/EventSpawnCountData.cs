/*
 * Holds the spawn count for one event together with its event id and a text key for its label.
 * Every write to Count reports the object back to its owner through the callback given to the
 * constructor.
 */
using System;
using InteractiveGameClientWPF.HelperUI;

namespace InteractiveGameClientWPF.Feature.Pages.Settings.Game.GTA5_Challenge.Data
{
    public class EventSpawnCountData
    {
        /// <summary>
        /// The setter does not apply these bounds.
        /// </summary>
        public const int MIN_COUNT = 1;
        public const int MAX_COUNT = 9999;

        private string paramTextKey;
        public readonly string paramEventId;
        private Action<EventSpawnCountData> onCountChangedByUI;
        private int count = 1;

        /// <summary>
        /// The constructor writes the field directly, so building an instance never fires
        /// onCountChangedByUI.
        /// </summary>
        public EventSpawnCountData(int count, string paramTextKey, string paramEventId, Action<EventSpawnCountData> onCountChangedByUI)
        {
            this.count = count;
            this.paramTextKey = paramTextKey;
            this.paramEventId = paramEventId;
            this.onCountChangedByUI = onCountChangedByUI;
        }

        public int Count
        {
            get => count;
            set
            {
                count = value;
                // Fires on every assignment, even when the new value equals the old one.
                onCountChangedByUI.Invoke(this);
            }
        }

        /// <summary>
        /// Looked up through Lang on every read rather than stored.
        /// </summary>
        public string Text => Lang.Instance.SafeGetGameParameterText(paramTextKey);
    }
}
