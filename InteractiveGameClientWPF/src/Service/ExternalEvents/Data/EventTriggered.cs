/*
 * Outgoing payload that reports one triggered event. It copies the event's id, name, cost,
 * currency, game and username from an EventData object into fields that Json.NET serializes.
 */
using HelperIO;
using Newtonsoft.Json;
using System;

namespace InteractiveGameClientWPF.Service.ExternalEvents.Data
{
    class EventTriggered : BaseEventToSend, IExternalEventDataToSend
    {
        public const string EVENT_ID = "event_triggered";
        /// <summary>
        /// JsonProperty makes Json.NET include these protected fields, which it would otherwise
        /// skip.
        /// </summary>
        [JsonProperty]
        protected string eventId;
        [JsonProperty]
        protected string eventName;
        [JsonProperty]
        protected int eventCost;
        [JsonProperty]
        protected string eventCurrency;
        [JsonProperty]
        protected string gameId;
        [JsonProperty]
        protected string username;

        public EventTriggered(EventData data)
        {
            // If data is null or a property read throws, the error is logged and the remaining
            // fields keep their defaults.
            try
            {
                eventId = data.EventId;
                eventName = data.EventName;
                eventCost = data.Cost;
                eventCurrency = data.EventCurrency;
                gameId = data.GameName;
                username = data.Username;
            }
            catch (Exception ex) 
            {
                HelperLog.LogWithConsole(string.Format("EventTriggered->ctor, error: {0}", ex));
            }
        }
    }
}
