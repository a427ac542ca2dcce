/*
 * Keeps one callback list per event kind and lets callers register typed handlers for key presses
 * and per-frame updates, then fire them. Each registration wraps the typed handler in an
 * object-taking action that casts the payload back, and each trigger boxes a float or Keys value
 * into that payload. On a trigger, handlers run in list order, each inside its own try/catch, so
 * one throwing handler does not stop the rest. Errors from handlers are logged at most 100 times
 * over the emitter's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace InteractiveGTA5
{
    class EventEmitter
    {
        /// <summary>
        /// The three channels; the constructor creates an empty list for every value, so each one
        /// always has a list.
        /// </summary>
        enum Event
        {
            OnKeyDown,
            OnUpdate,
            OnUpdateAnyState
        }

        /// <summary>
        /// Pairs a handler with its id; a handler registered with a null id can never be replaced
        /// or removed through ReplaceOrAddHandler.
        /// </summary>
        class EmitterAction
        {
            public string id;
            public Action<object, object> action;
        }

        readonly Dictionary<Event, List<EmitterAction>> eventHandlers;
        /// <summary>
        /// Remaining number of errors that will be logged; once it reaches 0, later errors are
        /// dropped silently.
        /// </summary>
        int logLimit = 100;

        public EventEmitter()
        {
            eventHandlers = new Dictionary<Event, List<EmitterAction>>();
            // Prefilling every key lets ReplaceOrAddHandler index eventHandlers[key] directly
            // without a missing-key check.
            foreach (var e in Enum.GetValues(typeof(Event)).OfType<Event>())
            {
                eventHandlers[e] = new List<EmitterAction>();
            }
        }

        void ReplaceOrAddHandler(Event key, string id, Action<object, object> handler)
        {
            // remove action with same id
            if (id != null)
            {
                // An existing handler with the same id is dropped before the new one is appended,
                // so registering "x" twice leaves one entry, now at the end of the invocation
                // order. A null id skips removal, so anonymous handlers accumulate.
                eventHandlers[key].RemoveAll((action) => action.id == id);
            }
            eventHandlers[key].Add(new EmitterAction() { action = handler, id = id});
        }

        void TriggerEvent(Event key, object sender, object data)
        {
            try
            {
                if (!eventHandlers.TryGetValue(key, out List<EmitterAction> actions))
                {
                    return;
                }
                foreach (var action in actions)
                {
                    try
                    {
                        // The payload is the boxed value passed by the Trigger method; a handler
                        // registered through the typed wrappers unboxes it back to float or Keys.
                        action.action.Invoke(sender, data);
                    }
                    catch (Exception e)
                    {
                        LogError($"EventEmitter->TriggerEvent inner {key} error: {e}");
                    }
                }
            }
            catch (Exception e)
            {
                LogError($"EventEmitter->TriggerEvent {key} error: {e}");
            }
        }

        void LogError(string msg)
        {
            // Counts down from 100; each logged error costs one.
            if (logLimit > 0)
            {
                logLimit--;
                Tools.LogError(msg);
            }
        }

        public void ReplaceOrAddOnUpdateHandler(string id, Action<object, float> handler)
        {
            // The (float) unbox only succeeds because TriggerOnUpdateEvent always passes a float;
            // the same pairing holds for the AnyState and key-down methods below.
            ReplaceOrAddHandler(Event.OnUpdate, id, (sender, data) => handler(sender, (float)data));   
        }

        public void TriggerOnUpdateEvent(object sender, float dtInSec)
        {
            TriggerEvent(Event.OnUpdate, sender, dtInSec);
        }
        public void ReplaceOrAddOnUpdateAnyStateHandler(string id, Action<object, float> handler)
        {
            ReplaceOrAddHandler(Event.OnUpdateAnyState, id, (sender, data) => handler(sender, (float)data));
        }

        public void TriggerOnUpdateAnyStateEvent(object sender, float dtInSec)
        {
            TriggerEvent(Event.OnUpdateAnyState, sender, dtInSec);
        }

        public void ReplaceOrAddOnKeyDownHandler(string id, Action<object, Keys> handler)
        {
            ReplaceOrAddHandler(Event.OnKeyDown, id, (sender, key) => handler(sender, (Keys)key));
        }

        public void TriggerKeyDownEvent(object sender, Keys key)
        {
            TriggerEvent(Event.OnKeyDown, sender, key);
        }
    }
}
