/*
 * Keeps the current Settings, replaced whenever OnConfigChanged fires, and re-announces each
 * change as OnConfigChangedThreadSafe from the next OnUpdate call. Several changes between updates
 * yield one announcement with the latest data.
 */
using System.Runtime.CompilerServices;
using GardaTec.Data;
using Newtonsoft.Json;

namespace GardaTec.Services
{
	class SettingsService
	{
		public Settings Settings => data;
		private bool isChanged;
		private Settings data;
		private readonly EventEmitter eventEmitter;

		public SettingsService(EventEmitter eventEmitter)
		{
			data = new Settings();
			this.eventEmitter = eventEmitter;

			eventEmitter.ReplaceOrAddOnConfigChangedHandler("settings_service", (object sender, Settings data) =>
			{
				this.data = data;
				isChanged = true;
			});
		}

		public void OnUpdate(float dtInSec)
		{
			if (isChanged)
			{
				isChanged = false;
				eventEmitter.TriggerOnConfigChangedEvent_ThreadSafe(this, data);
			}
		}

	}
}
