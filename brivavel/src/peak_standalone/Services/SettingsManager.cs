/*
 * Holds the active settings and applies replacements queued by QueueUpdateSettings on the next
 * OnUpdate, raising the config-changed event through the registered EventEmitter.
 */
namespace peak_standalone.Services
{
    public sealed class SettingsData
    {
        /// <summary>
        /// Default values used until a queued update replaces them.
        /// </summary>
        public bool applyEffectsToAll = true;
        public bool applySpawnItemsToAll = false;
    }

    public static class SettingsManager
    {
        public static SettingsData Data { get; private set; } = new();
        private static SettingsData newData = null;

        public static void QueueUpdateSettings(SettingsData data)
        {
            // Only the latest data queued before the next OnUpdate takes effect; earlier pending
            // data is overwritten.
            newData = data;
        }

        public static void OnUpdate()
        {
            if (newData != null)
            {
                // Data is swapped before handlers run, so handlers reading SettingsManager.Data
                // see the new settings. eventEmitter must be registered by then.
                Data = newData;
                ServiceProvider.inst.eventEmitter.TriggerOnConfigChangedEvent_ThreadSafe(null, Data);
                newData = null;
            }
        }
    }
}
