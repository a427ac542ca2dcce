/*
 * Keeps per-event lists of named callbacks for an update tick and a settings change. Triggering an
 * event calls each of its callbacks in list order. Registering with an id removes earlier
 * callbacks with that id and appends the new one at the end; a null id always appends. The public
 * methods wrap typed handlers into untyped ones, casting the data back to float or SettingsData on
 * each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModHelper.Interfaces;
using ModHelper.Wrappers;
using REPO_standalone.Wrappers;

namespace REPO_standalone.Services
{
	public sealed class EventEmitter
	{
		private sealed class EmitterAction
		{
			public string id;
			public Action<object, object> action;
		}

		private enum Event
		{
			OnUpdate,
			OnConfigChangedThreadSafe
		}
		
		private readonly Dictionary<Event, List<EmitterAction>> eventHandlers;
		private readonly ILogger logger = new LimitedLogWrapper(100, Utils.logger);

		public EventEmitter()
		{
			// Every Event value gets an empty list here, so ReplaceOrAddHandler can index
			// eventHandlers without checking for the key.
			eventHandlers = new Dictionary<Event, List<EmitterAction>>();

			foreach (var e in Enum.GetValues(typeof(Event)).Cast<Event>()) {
				eventHandlers[e] = new List<EmitterAction>();
			}
		}

		private void ReplaceOrAddHandler(Event key, string id, Action<object, object> handler)
		{
			if (id != null) {
				eventHandlers[key].RemoveAll(action => action.id == id);
			}

			eventHandlers[key].Add(new EmitterAction { action = handler, id = id });
		}

		private void TriggerEvent(Event key, object sender, object data)
		{
			try {
				if (!eventHandlers.TryGetValue(key, out var listeners)) {
					return;
				}
			
				foreach (var listener in listeners) {
					// Each callback has its own try, so one throwing handler is logged and the
					// rest still run.
					try {
						listener.action(sender, data);
					} catch (Exception e) {
						logger.LogError($"EventEmitter->TriggerEvent inner {key} error: {e}");
					}
				}
			} catch (Exception e) {
				logger.LogError($"EventEmitter->TriggerEvent {key} error: {e}");
			}
		}

		public void ReplaceOrAddOnUpdateHandler(string id, Action<object, float> handler)
		{
			ReplaceOrAddHandler(Event.OnUpdate, id, (sender, data) => handler(sender, (float)data));
		}

		public void TriggerOnUpdateEvent(object sender, float dtInSec)
		{
			TriggerEvent(Event.OnUpdate, sender, dtInSec);
		}

		public void ReplaceOrAddOnConfigChanged_ThreadSafeHandler(string id, Action<object, SettingsData> handler)
		{
			ReplaceOrAddHandler(Event.OnConfigChangedThreadSafe, id, (sender, settings) => handler(sender, (SettingsData)settings));
		}

		public void TriggerOnConfigChangedEvent_ThreadSafe(object sender, SettingsData settings)
		{
			TriggerEvent(Event.OnConfigChangedThreadSafe, sender, settings);
		}
    }


}
