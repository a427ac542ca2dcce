/*
 * Dispatches five kinds of events (key down, key up, per-update elapsed seconds and two
 * config-change events) to callbacks kept per event. Each public Add method wraps a typed callback
 * in an object-typed lambda that casts the payload back. Each Trigger method boxes its payload and
 * calls the stored callbacks in registration order. Callback failures go to the shared
 * ServiceProvider logger.
 */
using GardaTec.Data;
using GTA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace GardaTec
{
	class EventEmitter
	{
		/// <summary>
		/// Holds a list for every Event value from the constructor on, so lookups by a declared
		/// Event never miss.
		/// </summary>
		private readonly Dictionary<Event, List<EmitterAction>> eventHandlers;

		/// <summary>
		/// Only the first 100 errors over the emitter's lifetime are logged; later ones are
		/// dropped.
		/// </summary>
		private int logLimit = 100;

		public EventEmitter()
		{
			eventHandlers = new Dictionary<Event, List<EmitterAction>>();
			foreach (Event eventType in Enum.GetValues(typeof(Event)).OfType<Event>())
			{
				eventHandlers[eventType] = new List<EmitterAction>();
			}
		}

		void ReplaceOrAddHandler(Event key, string id, Action<object, object> handler)
		{
			// A non-null id replaces any handler registered earlier under it, so repeated
			// registration does not stack; a null id always appends.
			if (id != null)
			{
				eventHandlers[key].RemoveAll(action => action.id == id);
			}

			eventHandlers[key].Add(new EmitterAction
			{
				action = handler,
				id = id,
			});
		}
		void TriggerEvent(Event key, object sender, object data)
		{
			// The outer catch covers the loop itself: for example, a handler that registers for
			// the same event mid-loop makes the List enumerator throw, which skips the remaining
			// handlers.
			try
			{
				if (!eventHandlers.TryGetValue(key, out var handlerList)) return;
				foreach (var handler in handlerList)
				{
					// One throwing callback, including a failed payload cast in the wrapper
					// lambda, does not stop the ones after it.
					try
					{
						handler.action(sender, data);
					}
					catch (Exception error)
					{
						LogError(String.Format("EventEmitter->TriggerEvent inner {0} error: {1}", key, error));
					}
				}
			}
			catch (Exception error)
			{
				LogError(String.Format("EventEmitter->TriggerEvent {0} error: {1}", key, error));
			}
		}

		void LogError(string msg) 
		{
			if (logLimit > 0)
			{
				logLimit--;
				ServiceProvider.inst.logger.LogError(msg);
			}
		}

		public void ReplaceOrAddOnKeyDownHandler(string id, Action<object, Keys> handler)
		{
			ReplaceOrAddHandler(Event.OnKeyDown, id, (object sender, object key) => handler(sender, (Keys)key));
		}

		public void TriggerKeyDownEvent(object sender, Keys key)
		{
			TriggerEvent(Event.OnKeyDown, sender, key);
		}

		public void ReplaceOrAddOnKeyUpHandler(string id, Action<object, Keys> handler)
		{
			ReplaceOrAddHandler(Event.OnKeyUp, id, (object sender, object key) => handler(sender, (Keys)key));
		}

		/// <summary>
		/// Triggers OnKeyUp handlers and registers nothing.
		/// </summary>
		public void ReplaceOrTriggerOnKeyUpEvent(object sender, Keys key)
		{
			TriggerEvent(Event.OnKeyUp, sender, key);
		}

		public void ReplaceOrAddOnUpdateHandler(string id, Action<object, float> handler)
		{
			ReplaceOrAddHandler(Event.OnUpdate, id, (object sender, object data) => handler(sender, (float)data));
		}

		public void TriggerOnUpdateEvent(object sender, float dtInSec)
		{
			TriggerEvent(Event.OnUpdate, sender, dtInSec);
		}

		public void ReplaceOrAddOnConfigChangedHandler(string id, Action<object, Settings> handler)
		{
			ReplaceOrAddHandler(Event.OnConfigChanged, id, (object sender, object settings) => handler(sender, (Settings)settings));
		}

		public void TriggerOnConfigChangedEvent(object sender, Settings settings)
		{
			TriggerEvent(Event.OnConfigChanged, sender, settings);
		}

		public void ReplaceOrAddOnConfigChanged_ThreadSafeHandler(string id, Action<object, Settings> handler)
		{
			ReplaceOrAddHandler(Event.OnConfigChangedThreadSafe, id, (object sender, object settings) => handler(sender, (Settings)settings));
		}

		public void TriggerOnConfigChangedEvent_ThreadSafe(object sender, Settings settings)
		{
			TriggerEvent(Event.OnConfigChangedThreadSafe, sender, settings);
		}

		private enum Event
		{
			OnKeyDown,
			OnKeyUp,
			OnUpdate,
			OnConfigChanged,
			OnConfigChangedThreadSafe,
		}

		class EmitterAction
		{
			public string id;
			public Action<object, object> action;
		}
	}
}
