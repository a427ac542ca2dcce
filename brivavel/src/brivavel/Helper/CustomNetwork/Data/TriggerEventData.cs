/*
 * Payload for an event passed between players, convertible to the mod's event record.
 */
using System;

namespace brivavel.Helper.CustomNetwork.Data
{
    [Serializable]
    public class TriggerEventData : BaseData
    {
        public bool isAlertData;
        public string username;
        public string cost;
        public string eventId;
        public string lang;

        /// <summary>
        /// Copies the four shared fields; isAlertData and uniqueMessageId are not carried over.
        /// </summary>
        public EventsIO.EventsData ToModEventData()
        {
            return new EventsIO.EventsData()
            {
                EventID = eventId,
                Cost = cost,
                Lang = lang,
                Username = username,
                ExtraInfo = "",
            };
        }
    }
}
