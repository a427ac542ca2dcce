/*
 * Holds the current SettingsData and applies a queued replacement on OnUpdate, firing the
 * config-changed event once per applied change. If several are queued between updates, only the
 * last is applied.
 */
namespace REPO_standalone.Services
{
	public sealed class SettingsData
	{
		public bool ApplySpawnEventsForAll { get; set; } = true;
		public bool ApplyEffectEventsForAll { get; set; } = true;
	}

	public static class SettingsManager
	{
		public static SettingsData Data { get; private set; } = new();

		private static SettingsData newData;

		public static void QueueUpdateSettings(SettingsData data)
		{
			newData = data;
		}

		public static void OnUpdate()
		{
			if (newData != null) {
				Data = newData;
				ServiceProvider.inst.eventEmitter.TriggerOnConfigChangedEvent_ThreadSafe(null, newData);
				newData = null;
			}
		}
	}
}
