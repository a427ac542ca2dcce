/*
 * Holds one received event for display and logging: who sent it, what it cost and in which
 * currency, plus test and repeat flags. The string property setters turn null into "null" or an
 * empty string, so readers never see null there, and the constructor assigns through those
 * setters. Computed properties derive display text from Cost, EventCurrency and IsTestEvent, and
 * the receipt time is fixed once at construction.
 */
using System;
using Newtonsoft.Json;

namespace HelperIO
{
    public class EventData
    {
        #region Vars

        private string _transactionId;
        private string _username;
        private string _usernameNotFiltered;
        private string _eventId;
        private string _gameName;
        private string _eventName;
        private string _extraInfo;
        private string _platformEmitter;
        private string _eventCurrency;
        /// <summary>
        /// Set only by the constructor and read only by IsTikTokCoinsEvent; there is no public
        /// accessor.
        /// </summary>
        private readonly bool isTikTokEvent;
        /// <summary>
        /// Local time captured when the object is built; a copy made by ShallowCopy keeps the
        /// original's time.
        /// </summary>
        private readonly DateTime getTime;

        #endregion

        #region Public fields

        public string TransactionId
        {
            get => _transactionId;
            // Identifier and name properties store the literal text "null" for a null value, while
            // ExtraInfo, PlatformEmitter and EventCurrency fall back to an empty string.
            set => _transactionId = value ?? "null";
        }

        public string Username
        {
            get => _username;
            set => _username = value ?? "null";
        }

        public int Cost { get; set; }

        public string EventId
        {
            get => _eventId;
            set => _eventId = value ?? "null";
        }

        public string EventName
        {
            get => _eventName;
            set => _eventName = value ?? "null";
        }

        public string GameName
        {
            get => _gameName;
            set => _gameName = value ?? "null";
        }

        public string ExtraInfo
        {
            get => _extraInfo;
            set => _extraInfo = value ?? "";
        }

        public string PlatformEmitter
        {
            get => _platformEmitter;
            set => _platformEmitter = value ?? "";
        }

        public string EventCurrency
        {
            get => _eventCurrency;
            set => _eventCurrency = value ?? "";
        }
        
        /// <summary>
        /// Not serialized; while unset it reads back as Username, and because the constructor
        /// always sets Username it never reads null.
        /// </summary>
        [JsonIgnore]
        public string UsernameNotFiltered
        {
            get => _usernameNotFiltered ?? Username;
            set => _usernameNotFiltered = value;
        }

        public bool IsTestEvent { get; set; }
        
        public bool IsRepeatEvent { get; set; }
        
        public bool HideRepeatButton { get; set; }

        public bool HideClipButton { get; set; }

        #endregion

        #region Computed properties

        public bool IsFreeEvent
        {
            get
            {
                // Any currency other than "bits" or "rub" counts as free, including
                // "channel_points" and the empty string that a null argument becomes.
                return _eventCurrency != "bits" && _eventCurrency != "rub";
            }
        }

        public bool IsTikTokCoinsEvent
        {
            get
            {
                // Needs both the constructor flag and a positive cost, so a TikTok event with Cost
                // 0 is not a coins event.
                return isTikTokEvent && Cost > 0;
            }
        }
        
        public string GetTime
        {
            get
            {
                // 24-hour clock with no date, e.g. 14:05:09.
                return getTime.ToString("HH:mm:ss");
            }
        }
        
        private string DisplayCurrency
        {
            // "channel_points" is shown as POINTS; any other currency is upper-cased, e.g. "bits"
            // becomes BITS.
            get => EventCurrency == "channel_points" ? "POINTS" : EventCurrency.ToUpper();
        }
        
        public string DisplayedCurrencyCount {
            get
            {
                // Test events show only the currency name, whatever their cost.
                if (IsTestEvent)
                    return DisplayCurrency;
                else
                    return GetCostWithCurrency();
            }
        }

        #endregion

        public override string ToString()
        {
            var extraInfo = $"Test={IsTestEvent}, Repeat={IsRepeatEvent}, ExtraInfo={ExtraInfo}";
            return $"TransactionId {TransactionId}, EventData={Username} {EventId} {Cost} {GameName}, {extraInfo}";
        }
        
        private string GetCostWithCurrency()
        {
            // A zero or negative cost drops the number: Cost 0 with "rub" gives "RUB", while Cost
            // 50 with "bits" gives "50 BITS".
            if (Cost <= 0)
                return DisplayCurrency;
            else
                return $"{Cost} {DisplayCurrency}";
        }

        /// <summary>
        /// Leaves HideClipButton false and UsernameNotFiltered unset; every string argument passes
        /// through its property setter, so null arguments are normalised.
        /// </summary>
        public EventData(string transactionId, string username, int cost, string eventId, string gameName, string eventName, string platformEmitter,
            string eventCurrency, bool isTikTokEvent, bool isTestEvent = false, bool isRepeatEvent = false, string extraInfo = "", bool hideRepeatButton = false)
        {
            Username = username;
            Cost = cost;
            EventId = eventId;
            GameName = gameName;
            EventName = eventName;
            this.isTikTokEvent = isTikTokEvent;
            IsTestEvent = isTestEvent;
            IsRepeatEvent = isRepeatEvent;
            ExtraInfo = extraInfo;
            HideRepeatButton = hideRepeatButton;
            PlatformEmitter = platformEmitter;
            EventCurrency = eventCurrency;
            TransactionId = transactionId;
            getTime = DateTime.Now;
        }

        public static string GenerateTestTransactionId()
        {
            // Appends DateTime.Now.Ticks, a count of 100-nanosecond intervals, to a fixed prefix.
            return "test_transaction_id_" + DateTime.Now.Ticks;
        }

        public EventData ShallowCopy()
        {
            // MemberwiseClone copies every field, including the readonly flag and receipt time;
            // string fields end up shared, which is harmless because strings are immutable.
            return (EventData)this.MemberwiseClone();
        }
    
    }
}
