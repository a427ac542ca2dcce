/*
 * Keeps id-keyed handler lists for two fixed events, game update and settings change, and calls
 * them when triggered. The constructor gives each event key an empty list, so triggering with no
 * handlers does nothing. Typed public methods wrap handlers in an object-based form and cast the
 * data back when called.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace brivavel.Services
{
    public sealed class EventEmitter
    {
        private readonly Dictionary<Event, List<EmitterAction>> eventHandlers;

        /// <summary>
        /// Errors are logged through a wrapper built with a limit of 100 around the shared logger.
        /// </summary>
        private readonly ModHelper.Interfaces.ILogger logger = new ModHelper.Wrappers.LimitedLogWrapper(100, Utils.logger);

        public EventEmitter()
        {
            this.eventHandlers = new Dictionary<Event, List<EmitterAction>>();

            foreach (var eventKey in Enum.GetValues(typeof(Event)).OfType<Event>())
            {
                eventHandlers[eventKey] = new List<EmitterAction>();
            }
        }

        /// <summary>
        /// A non-null id replaces every earlier handler with the same id; a null id always adds, so
        /// null-id handlers accumulate.
        /// </summary>
        void ReplaceOrAddHandler(Event key, string id, Action<object, object> handler)
        {
            if(id != null)
            {
                eventHandlers[key].RemoveAll(action => action.id == id);
            }
            
            eventHandlers[key].Add(new EmitterAction()
            {
                action = handler,
                id = id
            });
        }

        void TriggerEvent(Event key, object sender, object data)
        {
            try
            {
                if (!eventHandlers.TryGetValue(key, out var handlers))
                {
                    return;
                }

                // Each handler's exception is caught on its own, so one failure does not stop the
                // rest. The outer catch covers errors around the loop, such as the list changing
                // during iteration.
                foreach (var handler in handlers)
                {
                    try
                    {
                        handler.action(sender, data);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError($"{nameof(EventEmitter)}->{nameof(TriggerEvent)} inner {key} error: {ex}");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError($"{nameof(EventEmitter)}->{nameof(TriggerEvent)} {key} error: {ex}");
            }
        }

        //-----------

        public void ReplaceOrAddOnUpdateHandler(string id, Action<object, float> handler)
        {
            ReplaceOrAddHandler(Event.OnUpdate, id, (sender, data) => { handler(sender, (float)data); });
        }

        public void TriggerOnUpdateEvent(object sender, float dtInSec)
        {
            TriggerEvent(Event.OnUpdate, sender, dtInSec);
        }

        public void ReplaceOrAddOnConfigChanged_ThreadSafeHandler(string id, Action<object, SettingsData> handler)
        {
            ReplaceOrAddHandler(Event.OnConfigChangedThreadSafe, id, (sender, settings) => { handler(sender, (SettingsData)settings); });
        }

        public void TriggerOnConfigChangedEvent_ThreadSafe(object sender, SettingsData settings)
        {
            TriggerEvent(Event.OnConfigChangedThreadSafe, sender, settings);
        }

        enum Event
        {
            OnUpdate,
            OnConfigChangedThreadSafe
        }

        class EmitterAction
        {
            public string id;
            public Action<object, object> action;
        }
    }
}
