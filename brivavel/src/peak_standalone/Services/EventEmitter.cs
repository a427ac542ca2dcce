/*
 * Keeps named handler lists for two internal events, per-frame update and config change, and
 * invokes them on request. Handlers are stored untyped. The public Replace/Trigger pairs wrap
 * typed callbacks and cast the data back to float or SettingsData. A handler registered with an id
 * replaces earlier ones with the same id. Triggering calls handlers in registration order, and a
 * handler that throws is logged without stopping the rest.
 */
using ModHelper;
using ModHelper.Interfaces;
using EventsIO.Interfaces;
using System;
using System.Collections.Generic;

namespace peak_standalone.Services
{
    public sealed class EventEmitter
    {
        ILogger logger = new ModHelper.Loggers.WrapperLimitedLog(Utils.logger, 100);

        public EventEmitter()
        {
            eventHandlers = new();
            // Every enum value gets a list up front, so ReplaceOrAddHandler can index
            // eventHandlers without checking for a missing key.
            foreach (Event e in Enum.GetValues(typeof(Event)))
            {
                eventHandlers[e] = new List<EmitterAction>();
            }
        }

        // Inner event type
        private readonly Dictionary<Event, List<EmitterAction>> eventHandlers;
        private enum Event
        {
            OnUpdate,
            OnConfigChangedThreadSafe
        }
        private class EmitterAction
        {
            public string id;
            public Action<object, object> action;
        };

        // Inner methods
        private void ReplaceOrAddHandler(Event key, string id, Action<object, object> handler)
        {
            // A null id skips removal, so handlers added without an id pile up and are never
            // replaced.
            if (id != null)
            {
                // remove ether has the same ID
                eventHandlers[key].RemoveAll(action => action.id == id);
            }
            eventHandlers[key].Add(new() { action = handler, id = id });
        }

        private void TriggerEvent(Event key, object sender, object data)
        {
            try
            {
                if (!eventHandlers.TryGetValue(key, out List<EmitterAction> handlers))
                {
                    return;
                }
                // Each handler has its own try, so one exception is logged and the later handlers
                // still run. The outer catch covers failures in the loop itself, such as the list
                // changing during iteration.
                foreach (EmitterAction emitterAction in handlers)
                {
                    try
                    {
                        emitterAction.action(sender, data);
                    }
                    catch (Exception e)
                    {
                        logger.LogError($"EventEmitter->TriggerEvent inner {key} error: {e}");
                    }
                }
            }
            catch (Exception e)
            {
                logger.LogError($"EventEmitter->TriggerEvent {key} error: {e}");
            }
        }

        // Ext. methods
        public void ReplaceOrAddOnUpdateHandler(string id, Action<object, float> handler)
        {
            // The cast assumes OnUpdate is only triggered with a float, which TriggerOnUpdateEvent
            // ensures.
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
