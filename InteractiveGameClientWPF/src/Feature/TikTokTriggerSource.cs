/*
 * Decides whether a TikTok live message should fire a game event, and which event. Each
 * TikTokTriggerSource ties one TriggerSource (a type plus parameters, stored in JSON as a
 * "Sources" array) to either one event ID or an event category. NeedTrigger passes a message
 * through type match, count threshold, per-user cooldown, coin range, the ugc event-type preset,
 * gift ID or name, and game-version checks. GetTriggeredEventId then returns the fixed event or a
 * random allowed event from the category. UpdateCooldown records follow and share cooldowns in a
 * shared cooldown service, under keys built from type, user and target.
 */
using HelperIO;
using InteractiveGameClientWPF.Service;
using static InteractiveGameClientWPF.Service.TikTokController;
using StreamerConfigUtility.Interfaces;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using InteractiveGameClientWPF.Utility;
using System.Text;

namespace InteractiveGameClientWPF.Feature
{
    public class TikTokTriggerSource
    {
        /// <summary>
        /// These strings are compared with the message's triggerType and with TriggerSource.type.
        /// </summary>
        public static class TriggerTypes
        {
            public const string GIFT = "gift";
            public const string COINS = "coins"; // combined event gift + coins
            public const string LIKE = "like";
            public const string ALL_LIKES = "all_likes"; // combined event like + visible heart count
            public const string FOLLOW = "follow";
            public const string SUBSCRIBE = "sub";
            public const string SHARE = "share";
            public const string JOIN = "join";
            public const string CHAT_MSG = "chat_msg";

            // for config file
            public static readonly string[] AllTypes = new string[] {GIFT, COINS, LIKE, ALL_LIKES, FOLLOW, SUBSCRIBE, SHARE, JOIN };
        }

        public bool IsEnabled { get; set; }
        public string TargetEventID { get; set; }
        public string TargetEventsCategoryID { get; set; }

        /// <summary>
        /// Only the first array element is ever read or written through ActualSource.
        /// </summary>
        [JsonProperty(PropertyName = "Sources")]
        private TriggerSource[] Sources { get; set; } // for backward compatibility

        [JsonIgnore]
        public TriggerSource ActualSource
        {
            get
            {
                // A null or empty array gives null.
                return Sources?.Length > 0 ? Sources[0] : null;
            }
            set
            {
                if (value == null)
                {
                    Sources = null;
                }
                else if (Sources == null || Sources.Length != 1)
                {
                    Sources = new TriggerSource[] { value };
                }
                else
                {
                    Sources[0] = value;
                }
            }
        }

        public void SetDefaultTriggerSourceParameters()
        {
            // Does nothing when no source is set.
            ActualSource?.ValidateParametersByType();
        }

        public bool NeedTrigger(TikTokMessage msg, IGameInfo gameInfo)
        {
            HelperLog.LogDebugWithConsole($"TikTokTrigger source NeedTrigger step0: {msg.triggerType}");
            if (!IsEnabled)
            {
                return false;
            }
            var source = ActualSource;
            // A type mismatch returns false before any other check runs.
            if (source == null || source.type != msg.triggerType)
            {
                return false;
            }
            HelperLog.LogDebugWithConsole($"TikTokTrigger source NeedTrigger step1: {msg}");
            // Order matters: the checks short-circuit, so the cooldown and ugc-preset service
            // calls run only when the earlier checks pass.
            if (!CanBeActivatedByThreshold(source, msg.triggerCountAtCreation)
                || !CanBeActivatedByCooldown(source, msg.username)
                || !CanBeActivatedByCost(source, msg.cost)
                || !IsEnabledByChaosCraftEventsSet(gameInfo, TargetEventID))
            {
                return false;
            }
            HelperLog.LogDebugWithConsole($"TikTokTrigger source NeedTrigger step2: {msg.triggerType}");
            bool isEqualInternalTriggerSource = true;
            // A gift trigger matches on the gift ID, or failing that on the gift's name from the
            // gifts service.
            if (source.type == TriggerTypes.GIFT)
            {
                isEqualInternalTriggerSource = source.GiftParameter_ID == msg.triggerGiftID || IsEqualByGiftName(msg, source.GiftParameter_ID);
            }

            // Category triggers skip the version check here, because version filtering happens
            // when a random event is picked from the category.
            if (IsCategoryEvent)
            {
                return isEqualInternalTriggerSource;
            }
            else
            {
                return isEqualInternalTriggerSource && IsEventVersionEnabled(gameInfo, TargetEventID);
            }
        }

        /// <summary>
        /// Only follow and share sources store a cooldown, under the same key that
        /// CanBeActivatedByCooldown checks; the case literals equal the TriggerTypes constants.
        /// </summary>
        public void UpdateCooldown(string username)
        {
            var source = ActualSource;
            if (source == null)
            {
                return;
            }

            int cooldown;
            switch (source.type)
            {
                case "follow":
                    cooldown = source.FollowParameter_CooldownInSec;
                    break;
                case "share":
                    cooldown = source.ShareParameter_CooldownInSec;
                    break;
                default:
                    return;
            }
            ServiceProvider.GetInstance().GetTiktokTriggerCooldownService().UpdateCooldown(GetCooldownKeyPerUser(source.type, username), cooldown);
        }

        /// <summary>
        /// Example: type "follow", user "user1" and event "E1" give "follow_user1_E1"; a category
        /// trigger uses the category ID instead, so the cooldown covers the whole category.
        /// </summary>
        private string GetCooldownKeyPerUser(string type, string username)
        {
            if (IsCategoryEvent)
            {
                return $"{type}_{username}_{TargetEventsCategoryID}";
            }
            else
            {
                return $"{type}_{username}_{TargetEventID}";
            }
        }

        /// <summary>
        /// Non-ugc games and category triggers always pass; for ugc, a missing model or an
        /// exception also lets the event through.
        /// </summary>
        private bool IsEnabledByChaosCraftEventsSet(IGameInfo gameInfo, string eventID)
        {
            if (gameInfo.NameEnum != GameNames.ugc || IsCategoryEvent)
            {
                return true;
            }
            try
            {
                var model = GameInfoProvider.GetInstance().GetEventTypeModel(GameNames.ugc);
                if (model == null)
                {
                    return true;
                }
                return model.IsEventEnabled(eventID);
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"TikTokTriggerSource->IsEnabledByChaosCraftEventsSet error: {e}");
                return true;
            }
        }

        /// <summary>
        /// Threshold only applies to gift, like and all-likes; other types always pass.
        /// </summary>
        private bool CanBeActivatedByThreshold(TriggerSource source, int messagesCount)
        {
            int activationThreshold;
            switch (source.type)
            {
                case TriggerTypes.GIFT:
                    activationThreshold = source.GiftParameter_CountToActivate;
                    break;
                case TriggerTypes.LIKE:
                    activationThreshold = source.LikeParameter_CountToActivateByViewer;
                    break;
                case TriggerTypes.ALL_LIKES:
                    activationThreshold = source.AllLikesParameter_CountToActivateByAll;
                    break;
                default:
                    return true;
            }
            // Example: threshold 50 fires at counts 50 and 100 but not at 120; a threshold of 0
            // fires on every message.
            if (activationThreshold == 0)
            {
                return true;
            }
            return messagesCount % activationThreshold == 0;
        }

        private bool CanBeActivatedByCooldown(TriggerSource source, string username)
        {
            int cooldown;
            switch (source.type)
            {
                case TriggerTypes.FOLLOW:
                    cooldown = source.FollowParameter_CooldownInSec;
                    break;
                case TriggerTypes.SHARE:
                    cooldown = source.ShareParameter_CooldownInSec;
                    break;
                default:
                    return true;
            }
            // A cooldown of 0 never blocks; any other value, including the default -1, is passed
            // to the cooldown service.
            if (cooldown == 0)
            {
                return true;
            }
            return !ServiceProvider.GetInstance().GetTiktokTriggerCooldownService().IsInCooldown(GetCooldownKeyPerUser(source.type, username), cooldown);
        }

        /// <summary>
        /// Only coins sources are range-checked.
        /// </summary>
        private bool CanBeActivatedByCost(TriggerSource source, int cost)
        {
            if (source.type != TriggerTypes.COINS)
            {
                return true;
            }
            // for COINS event it is possible that it will be treated as gift event, but cost was 0 or min-max diapason so...
            return cost >= source.CoinsParameter_MinPriceToActivate && cost <= source.CoinsParameter_MaxPriceToActivate;
        }

        private bool IsEqualByGiftName(TikTokMessage msg, string sourceGiftID)
        {
            // Without a source ID or a message gift name there is nothing to compare, so no match.
            if (sourceGiftID == null || msg.giftName == null)
            {
                return false;
            }
            // The source's gift ID is turned into a name through the gifts service map; IDs absent
            // from the map never match by name.
            if (ServiceProvider.GetInstance().GetTikTokGiftsService().GiftsNames.TryGetValue(sourceGiftID, out string giftName))
            {
                bool isEqual = giftName == msg.giftName;
                if (isEqual)
                {
                    HelperLog.LogWithConsole($"TikTokTriggerSource->IsEqualByGiftName warning: " +
                        $"triggered for {giftName}, src id {sourceGiftID}, msg id {msg.triggerGiftID}");
                }
                return isEqual;
            }
            return false;
        }

        /// <summary>
        /// Checks only the trigger's own state and the target event, with no message, threshold or
        /// cooldown checks.
        /// </summary>
        public bool CanBeTriggered(IGameInfo gameInfo)
        {
            if (!IsEnabled)
            {
                return false;
            }
            if (IsCategoryEvent)
            {
                return true;
            }
            return IsEventVersionEnabled(gameInfo, TargetEventID) && IsEnabledByChaosCraftEventsSet(gameInfo, TargetEventID);
        }

        public TriggerSource GetSource()
        {
            return ActualSource;
        }

        public void SetSource(TriggerSource source)
        {
            ActualSource = source;
        }

        /// <summary>
        /// Per-instance flag so the ugc filter loads the model's preset from settings once, on the
        /// first item it filters.
        /// </summary>
        bool isFirstLoad = true;
        [JsonIgnore]
        public bool IsCategoryEvent => TargetEventsCategoryID != null;
        /// <summary>
        /// Exceptions give null; a category trigger whose category has no allowed event gives "".
        /// </summary>
        public string GetTriggeredEventId(IGameInfo gameInfo)
        {
            try
            {
                if (!IsCategoryEvent)
                {
                    return TargetEventID;
                }
                return GetRandomEvent(gameInfo, TargetEventsCategoryID);
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"TikTokTriggerSource->GetTriggeredEventId error: {e}");
                return null;
            }
        }

        private string GetRandomEvent(IGameInfo gameInfo, string category)
        {
            if (string.IsNullOrEmpty(category))
            {
                return "";
            }
            var allowedKeysInCategoryFunc = GenerateEventsFilter(gameInfo);
            // The filter returns true for events that are disabled by the ugc preset or by game
            // version.
            var bitItems = gameInfo.GetBitsEventItems(category, true, allowedKeysInCategoryFunc);
            if (bitItems.Length == 0)
            {
                return "";
            }
            else if (bitItems.Length == 1)
            {
                return bitItems[0].Key;
            }
            else
            {
                // Picks a uniform random index from 0 to Length-1.
                return bitItems[RandomUtility.rndInstance.Next(bitItems.Length)].Key;
            }
        }

        private Func<KeyValuePair<string, int>, bool> GenerateEventsFilter(IGameInfo gameInfo)
        {
            // The game is identified by comparing GameID with the enum name, not by NameEnum as
            // elsewhere in this class.
            if (gameInfo.GameID == GameNames.ugc.ToString())
            {
                return item =>
                {
                    var isEventEnabled = true;
                    var model = GameInfoProvider.GetInstance().GetEventTypeModel(GameNames.ugc);
                    if (model != null)
                    {
                        // The flag flips on the first item, so later items and later calls reuse
                        // the already loaded selection.
                        if (isFirstLoad)
                        {
                            isFirstLoad = false;
                            model.LoadPresetFromSettings();
                        }
                        isEventEnabled = model.IsEventEnabled(item.Key);
                    }
                    // An event stays allowed only if both the preset and the current game version
                    // enable it.
                    isEventEnabled = isEventEnabled && IsEventVersionEnabled(gameInfo, item.Key);
                    // exclude all disabled events
                    return !isEventEnabled;
                };
            }
            else
            {
                return item =>
             {
                    // exclude all disabled events
                    return !IsEventVersionEnabled(gameInfo, item.Key);
             };
            }
        }

        private bool IsEventVersionEnabled(IGameInfo gameInfo, string eventID)
        {
            // Asks the version service whether the event exists in the game's current version.
            var curVer = GameInfoProvider.GetInstance().GetCurrentGameVersionId(gameInfo.NameEnum);
            var isEnabledByVersion = ServiceProvider.GetInstance().GetEventVersionService().IsEnabledEvent(gameInfo.GameID, curVer, eventID);
            return isEnabledByVersion;
        }

        public override string ToString()
        {
            // AppendLine puts the source text straight after the category value and ends with a
            // newline.
            var str = new StringBuilder("event:" + TargetEventID + ", cat:" + TargetEventsCategoryID);
            var source = ActualSource;
            if (source != null)
            {
                str.AppendLine(source.ToString());
            }
            return str.ToString();
        }

        /// <summary>
        /// Two numeric slots are reused by type: thresholdTriggerByCount is the gift, like or
        /// all-likes count or the coins minimum, and numberParameter2 is the coins maximum or the
        /// follow and share cooldown.
        /// </summary>
        public class TriggerSource
        {
            [JsonProperty(PropertyName = "type")]
            public string type;

            public const int DEFAULT_TRIGGER_GIFT_THRESHOLD = 1;
            public const int DEFAULT_TRIGGER_LIKE_THRESHOLD = 50;
            public const int DEFAULT_TRIGGER_ALL_LIKES_THRESHOLD = 50000;
            public const int DEFAULT_TRIGGER_COINS_MIN_PRICE = 1;
            public const int DEFAULT_TRIGGER_COINS_MAX_PRICE = 10;
            public const int DEFAULT_TRIGGER_COOLDOWN_CODE_PER_SESSION = -1;
            public const int DEFAULT_TRIGGER_COOLDOWN_IN_SEC = -1;

            [JsonProperty(PropertyName = "giftID")]
            private string giftID;
            [JsonIgnore]
            public string GiftParameter_ID => giftID;

            [JsonProperty(PropertyName = "thresholdTriggerByCount")]
            private int thresholdTriggerByCount;
            [JsonIgnore]
            public int GiftParameter_CountToActivate => thresholdTriggerByCount;

            public static TriggerSource CreateGiftSource(string giftID, int countToActivate)
            {
                return new TriggerSource()
                {
                    type = "gift",
                    giftID = giftID,
                    thresholdTriggerByCount = countToActivate
                };
            }

            [JsonIgnore]
            public int CoinsParameter_MinPriceToActivate => thresholdTriggerByCount;
            [JsonIgnore]
            public int CoinsParameter_MaxPriceToActivate => numberParameter2;

            public static TriggerSource CreateCoinsSource(int minPrice, int maxPrice)
            {
                // Swaps so min never exceeds max; (10, 1) becomes min 1, max 10.
                if (minPrice > maxPrice)
                {
                    var t = maxPrice;
                    maxPrice = minPrice;
                    minPrice = t;
                }
                return new TriggerSource()
                {
                    type = "coins",
                    thresholdTriggerByCount = minPrice,
                    numberParameter2 = maxPrice
                };
            }

            [JsonIgnore]
            public int LikeParameter_CountToActivateByViewer => thresholdTriggerByCount;

            public static TriggerSource CreateLikeSource(int countToActivate)
            {
                return new TriggerSource()
                {
                    type = "like",
                    thresholdTriggerByCount = countToActivate
                };
            }

            [JsonIgnore]
            public int AllLikesParameter_CountToActivateByAll => thresholdTriggerByCount;

            public static TriggerSource CreateAllLikesSource(int countToActivate)
            {
                return new TriggerSource()
                {
                    type = "all_likes",
                    thresholdTriggerByCount = countToActivate
                };
            }

            [JsonIgnore]
            public int FollowParameter_CooldownInSec => numberParameter2;

            public static TriggerSource CreateFollowSource(int cooldown)
            {
                return new TriggerSource()
                {
                    type = "follow",
                    numberParameter2 = cooldown
                };
            }

            [JsonProperty(PropertyName = "numberParameter2")]
            private int numberParameter2;
            [JsonIgnore]
            public int ShareParameter_CooldownInSec => numberParameter2;

            public static TriggerSource CreateShareSource(int cooldown)
            {
                return new TriggerSource()
                {
                    type = "share",
                    numberParameter2 = cooldown
                };
            }

            public static TriggerSource CreateSubscribeSource()
            {
                return new TriggerSource()
                {
                    type = "sub"
                };
            }

            public static TriggerSource CreateJoinSource()
            {
                return new TriggerSource()
                {
                    type = "join"
                };
            }

            /// <summary>
            /// Clears fields the type does not use and fills defaults for unset values; unknown
            /// types are left untouched.
            /// </summary>
            public void ValidateParametersByType()
            {
                switch (type)
                {
                    case TriggerTypes.GIFT:
                        if (thresholdTriggerByCount <= 0)
                        {
                            thresholdTriggerByCount = DEFAULT_TRIGGER_GIFT_THRESHOLD;
                        }
                        numberParameter2 = 0;
                        break;
                    case TriggerTypes.COINS:
                        giftID = null;
                        // Example: min 0 and max 0 become 1 and 10; min 20 and max 5 are swapped
                        // to 5 and 20.
                        if (thresholdTriggerByCount <= 0)
                        {
                            thresholdTriggerByCount = DEFAULT_TRIGGER_COINS_MIN_PRICE;
                        }
                        if (numberParameter2 <= 0)
                        {
                            numberParameter2 = DEFAULT_TRIGGER_COINS_MAX_PRICE;
                        }
                        if (numberParameter2 < thresholdTriggerByCount)
                        {
                            var t = numberParameter2;
                            var swapTriggerByCount = thresholdTriggerByCount;
                            thresholdTriggerByCount = t;
                            numberParameter2 = swapTriggerByCount;
                        }
                        break;
                    case TriggerTypes.LIKE:
                        giftID = null;
                        if (thresholdTriggerByCount <= 0)
                        {
                            thresholdTriggerByCount = DEFAULT_TRIGGER_LIKE_THRESHOLD;
                        }
                        numberParameter2 = 0;
                        break;
                    case TriggerTypes.ALL_LIKES:
                        giftID = null;
                        if (thresholdTriggerByCount <= 0)
                        {
                            thresholdTriggerByCount = DEFAULT_TRIGGER_ALL_LIKES_THRESHOLD;
                        }
                        numberParameter2 = 0;
                        break;
                    case TriggerTypes.SHARE:
                    case TriggerTypes.FOLLOW:
                        giftID = null;
                        // Zero or any negative cooldown other than -1 becomes -1; positive
                        // cooldowns are kept.
                        if (numberParameter2 <= 0 && numberParameter2 != DEFAULT_TRIGGER_COOLDOWN_IN_SEC)
                        {
                            numberParameter2 = DEFAULT_TRIGGER_COOLDOWN_IN_SEC;
                        }
                        thresholdTriggerByCount = 0;
                        break;
                    case TriggerTypes.JOIN:
                    case TriggerTypes.SUBSCRIBE:
                        giftID = null;
                        numberParameter2 = 0;
                        thresholdTriggerByCount = 0;
                        break;
                }
            }


            public override string ToString()
            {
                // Prints the raw fields, so num1 and num2 mean whatever the type assigns to them.
                return $"type:{type},id:{giftID},num1:{thresholdTriggerByCount},num2:{numberParameter2}";
            }
        }
    }
}
