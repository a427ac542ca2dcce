/*
 * Holds the three switches read by the tick loop. SettingsManager keeps one static instance with
 * these defaults until UpdateSettings replaces it; a null argument is ignored, so the defaults
 * survive.
 */
namespace InteractiveGTA5
{
    public class SettingsData
    {
        public bool IsStopEventsOnDie { get; set; } = true;
        public bool IsStopEventsOnFail { get; set; } = true;
        public bool IsAlwaysShowTimers { get; set; } = false;
    }

    public class SettingsManager
    {
        public static SettingsData Data { get; private set; } = new SettingsData();

        public static void UpdateSettings(SettingsData data)
        {
            if (data != null)
            {
                Data = data;
            }
        }
    }
}
