/*
 * Holds the current settings and, on OnUpdate, swaps in queued new settings and raises the
 * config-changed event with them. If several are queued before one OnUpdate, only the last is
 * applied.
 */
namespace brivavel.Services
{
    public static class SettingsManager
    {
        public static SettingsData Data { get; private set; } = new SettingsData();

        private static SettingsData newData;

        public static void QueueUpdateSettings(SettingsData data)
        {
            newData = data;
        }

        public static void OnUpdate()
        {
            if(newData != null)
            {
                Data = newData;
                ServiceProvider.inst.eventEmitter.TriggerOnConfigChangedEvent_ThreadSafe(null, newData);
                newData = null;
            }
        }
    }
}
