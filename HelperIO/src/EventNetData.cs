/*
 * Flat field-for-field form of an event whose public fields Json.NET reads and writes by name;
 * GetEventsAnswer carries an array of them.
 */
using Newtonsoft.Json;

namespace HelperIO
{
    public class EventNetData
    {
        public string GameName;
        public string StreamerID;
        public string UserID;
        public string Username;
        public string EventName;
        public string EventSku;
        public int Cost;
        public string EventID;
        public string ExtraInfo;
        public string PlatformEmitter;
        public string EventCurrency;
        public string TransactionID;
        public bool IsTikTokEvent;
        
        private string _usernameNotFiltered;

        /// <summary>
        /// Not serialized; reads back as Username until it is set.
        /// </summary>
        [JsonIgnore]
        public string UsernameNotFiltered
        {
            get => _usernameNotFiltered ?? Username;
            set => _usernameNotFiltered = value;
        }
    }
}
