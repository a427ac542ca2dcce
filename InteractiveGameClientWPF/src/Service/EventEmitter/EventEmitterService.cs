/*
 * Runs an in-process publish/subscribe hub for application-wide notifications, keyed by a private
 * event enum. Each public AddHandler_X wraps a typed callback in an untyped (object, object)
 * lambda that casts the sender and payload back. The matching TriggerEvent_X hands them over
 * boxed. Both funnel into the private AddHandler and TriggerEvent, which share one handler
 * dictionary guarded by one lock. Handlers for an event run in registration order, and a handler
 * that throws is logged without stopping the rest. No method removes a handler, so registrations
 * last as long as the service.
 */
using HelperIO;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service.EventEmitter.EventData;
using InteractiveGameClientWPF.Service.EventSource;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InteractiveGameClientWPF.Service.EventEmitter
{
    public class EventEmitterService

    {
        /// <summary>
        /// A new member gets an empty handler list from the constructor automatically, but it is
        /// only reachable once it has its own public add/trigger pair.
        /// </summary>
        private enum Event
        {
            OnLangChanged,
            OnSubStatusChanged,
            OnAuthChanged,
            OnAnyAuthChanged,
            OnSubPlatformAuthChanged,
            OnPlatformCanceledAuth,
            OnModVersionChanged,
            OnTwitchSourceConnected,
            OnTikTokSourceConnected,
            OnTwitchSourceDisconnected,
            OnTikTokSourceDisconnected,
            OnSettingsAppPageChanged,
        }

        /// <summary>
        /// One list per event, created at construction. The lists are only read or changed while
        /// holding the lock on locker.
        /// </summary>
        private readonly Dictionary<Event, List<Action<object, object>>>
            eventHandlers;

        private readonly object locker=new object();

        public EventEmitterService()
        {
            eventHandlers = new Dictionary<Event, List<Action<object, object>>>();
            // Pre-creating a list for every enum value lets AddHandler and TriggerEvent index the
            // dictionary directly without risking KeyNotFoundException.
            foreach (Event eventKey in Enum.GetValues(typeof(Event)).Cast<Event>())
            {
                eventHandlers[eventKey] = new List<Action<object, object>>();
            }
        }

        
        /// <summary>
        /// Appends without checking for duplicates, so a delegate registered twice runs twice per
        /// trigger.
        /// </summary>
        private void AddHandler(Event key, Action<object, object> handler)
        {
            lock (locker)
            {
                eventHandlers[key].Add(handler);
            }
        }

        private void TriggerEvent(Event key, object sender, object data)
        {
            // Handlers run while the lock is held, so a registration or trigger from another
            // thread waits until every handler of the current trigger has returned.
            lock (locker)
            {
                foreach (var handler in eventHandlers[key])
                {
                    // An exception from one handler is logged with the event name, and the loop
                    // continues with the next handler. This includes a failed cast inside a
                    // wrapper lambda.
                    try
                    {
                        handler(sender, data);
                    }
                    catch (Exception ex)
                    {
                        HelperLog.LogWithConsole($"EventEmitter->TriggerEvent {key} error: {ex}");
                    }
                }
            }
        }

        #region LangChange
        public void AddHandler_OnLangChanged(Action<Lang, LangChangedData> handler)
        {
            // The as casts yield null rather than throwing when the sender or data has another
            // type.
            AddHandler(Event.OnLangChanged, (sender, data) => handler(sender as Lang, data as LangChangedData));
        }

        public void TriggerEvent_OnLangChanged(Lang sender, LangChangedData data)
        {
            TriggerEvent(Event.OnLangChanged, sender, data);
        }
        #endregion LangChange

        #region SubStatusChnage
        public void AddHandler_OnSubChanged(Action<SubscriptionService, bool> handler)
        {
            // The (bool) unboxing would throw on null or a non-bool, but TriggerEvent_OnSubChanged
            // only ever passes a boxed bool.
            AddHandler(Event.OnSubStatusChanged, (sender, isSub) => handler(sender as SubscriptionService, (bool)isSub));
        }

        public void TriggerEvent_OnSubChanged(SubscriptionService sender, bool isSub)
        {
            TriggerEvent(Event.OnSubStatusChanged, sender, isSub);
        }
        #endregion SubStatusChnage

        #region AuthStatusChnage
        public void AddHandler_OnAuthChanged(Action<AuthorizablePlatform, bool> handler)
        {
            AddHandler(Event.OnAuthChanged, (sender, isAuthCompleted) => handler(sender as AuthorizablePlatform, (bool)isAuthCompleted));
        }

        public void TriggerEvent_OnAuthChanged(AuthorizablePlatform sender, bool isAuthCompleted)
        {
            TriggerEvent(Event.OnAuthChanged, sender, isAuthCompleted);
        }
        #endregion AuthStatusChnage

        #region SubStatusChnage
        public void AddHandler_OnSubPlatformAuthChanged(Action<AuthorizablePlatform, bool> handler)
        {
            AddHandler(Event.OnSubPlatformAuthChanged, (sender, isAuthCompleted) => handler(sender as AuthorizablePlatform, (bool)isAuthCompleted));
        }

        public void TriggerEvent_SubPlatformAuthChanged(AuthorizablePlatform sender, bool isAuthCompleted)
        {
            TriggerEvent(Event.OnSubPlatformAuthChanged, sender, isAuthCompleted);
        }
        #endregion SubStatusChnage

        #region AnyAuthStatusChnage
        public void AddHandler_OnAnyAuthChanged(Action<AuthorizablePlatform, bool> handler)
        {
            AddHandler(Event.OnAnyAuthChanged, (sender, isAuthCompleted) => handler(sender as AuthorizablePlatform, (bool)isAuthCompleted));
        }

        public void TriggerEvent_OnAnyAuthChanged(AuthorizablePlatform sender, bool isAuthCompleted)
        {
            TriggerEvent(Event.OnAnyAuthChanged, sender, isAuthCompleted);
        }
        #endregion AuthStatusChnage

        #region SubStatusChnage
        public void AddHandler_OnPlatformCanceledAuth(Action<AuthorizablePlatform, IntegrationEventSource.Platform> handler)
        {
            AddHandler(Event.OnPlatformCanceledAuth, (sender, platform) => handler(sender as AuthorizablePlatform,(IntegrationEventSource.Platform) platform));
        }

        /// <summary>
        /// The sender is typed object here, while the handler receives it through as
        /// AuthorizablePlatform. A sender of any other type therefore reaches subscribers as null.
        /// </summary>
        public void TriggerEvent_OnPlatformCanceledAuth(object sender, IntegrationEventSource.Platform platform)
        {
            TriggerEvent(Event.OnPlatformCanceledAuth, sender, platform);
        }
        #endregion SubStatusChnage

        public void AddHandler_OnModVersionChanged(Action<IGameInfo, string> handler)
        {
            // The string cast lets a null version through unchanged instead of throwing.
            AddHandler(Event.OnModVersionChanged, (sender, newVersion) => handler(sender as IGameInfo, (string)newVersion));
        }

        public void TriggerEvent_OnModVersionChanged(IGameInfo sender, string newVersion)
        {
            TriggerEvent(Event.OnModVersionChanged, sender, newVersion);
        }

        #region TwitchTikTokSourceConnected

        /// <summary>
        /// The sender is discarded, so subscribers receive only the GameNames value cast back from
        /// data.
        /// </summary>
        public void AddHandler_OnTwitchSourceConnected(Action<GameNames> handler) => 
                AddHandler(Event.OnTwitchSourceConnected, (sender, data) => handler((GameNames)data));

        public void TriggerEvent_OnTwitchSourceConnected(object sender, GameNames lastGame)=>
            TriggerEvent(Event.OnTwitchSourceConnected, sender, lastGame);

        public void AddHandler_OnTikTokSourceConnected(Action<GameNames> handler) =>
                AddHandler(Event.OnTikTokSourceConnected, (sender, data) => handler((GameNames)data));

        public void TriggerEvent_OnTikTokSourceConnected(object sender, GameNames lastGame)=>
            TriggerEvent(Event.OnTikTokSourceConnected, sender, lastGame);

        #endregion TwitchTikTokSourceConnected

        #region TwitchTikTokSourceDisconnected

        /// <summary>
        /// Disconnect events take the same shape as connect events: the sender is dropped and only
        /// the GameNames value is delivered.
        /// </summary>
        public void AddHandler_OnTwitchSourceDisconnected(Action<GameNames> handler) =>
                AddHandler(Event.OnTwitchSourceDisconnected, (sender, data) => handler((GameNames)data));

        public void TriggerEvent_OnTwitchSourceDisconnected(object sender, GameNames lastGame)=>
            TriggerEvent(Event.OnTwitchSourceDisconnected, sender, lastGame);

        public void AddHandler_OnTikTokSourceDisconnected(Action<GameNames> handler) =>
                AddHandler(Event.OnTikTokSourceDisconnected, (sender, data) => handler((GameNames)data));

        public void TriggerEvent_OnTikTokSourceDisconnected(object sender, GameNames lastGame)=>
            TriggerEvent(Event.OnTikTokSourceDisconnected, sender, lastGame);

        #endregion TwitchTikTokSourceDisconnected

        #region SettingsAppPageChanged

        /// <summary>
        /// As with the source events, only the page type reaches subscribers, and the sender
        /// argument is ignored.
        /// </summary>
        public void AddHandler_OnSettingsAppPageChanged(Action<SettingsComplexVM.PageType> handler) =>
                AddHandler(Event.OnSettingsAppPageChanged, 
                    (sender, pageType) => handler((SettingsComplexVM.PageType)pageType));

        public void TriggerEvent_OnSettingsAppPageChanged(object sender, SettingsComplexVM.PageType pageType)=>
            TriggerEvent(Event.OnSettingsAppPageChanged, sender, pageType);

        #endregion SettingsAppPageChanged

    }
}
