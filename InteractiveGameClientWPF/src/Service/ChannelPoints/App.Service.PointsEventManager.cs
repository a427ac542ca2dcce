/*
 * Holds channel-point settings per version. PointsVersionGameConfig maps a version key to a
 * PointsGameConfig, whose two concurrent dictionaries hold CustomReward entries keyed by string.
 * GetConfig creates and stores an empty config on first access, so callers can read and write
 * through the returned reference. SetConfig replaces an entry and fills in any missing
 * dictionaries. CustomReward copies settings from another reward with UpdateReward and clones
 * itself through a Newtonsoft JSON round trip.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace InteractiveGameClientWPF.Service.ChannelPoints
{
    public class PointsVersionGameConfig
    {
        /// <summary>
        /// Protected, so the map is reached only through the methods below. GetConfig and SetConfig
        /// recreate it when it is null, while GetAllConfigs and IsConfigExists treat null as an
        /// empty map.
        /// </summary>
        protected Dictionary<string, PointsGameConfig> Versions { get; set; } = new();

        public PointsGameConfig[] GetAllConfigs()
        {
            if (Versions == null) 
                return Array.Empty<PointsGameConfig>();

            return Versions.Values.ToArray();
        }

        public PointsGameConfig GetConfig(string versionID)
        {
            if (Versions == null)
                Versions = new Dictionary<string, PointsGameConfig>();

            PointsGameConfig config = null;
            // A null id is stored under the empty-string key, the same key SetConfig uses, so
            // GetConfig(null) and GetConfig("") return one object.
            versionID ??= "";

            if (Versions?.ContainsKey(versionID) ?? false)
                config = Versions[versionID];

            // Covers both a missing key and a key holding null. The fresh config is stored before
            // it is returned, so later changes to it persist in the map.
            if (config == null)
            {
                config = new PointsGameConfig();
                Versions[versionID] = config;
            }

            return config;
        }

        public void SetConfig(string versionID, PointsGameConfig config)
        {
            if (config != null )
            {
                if (Versions == null)
                    Versions = new Dictionary<string, PointsGameConfig>();
                // The config is stored by reference before its null dictionaries are replaced, so
                // the stored entry ends up with them too.
                Versions[versionID ?? ""] = config;

                if(config.RandomEvents == null)
                    config.RandomEvents = new ConcurrentDictionary<string, CustomReward>();
                if (config.CustomEvents == null)
                    config.CustomEvents = new ConcurrentDictionary<string, CustomReward>();
            }
        }

        public bool IsConfigExists(string versionID)
        {
            // Unlike GetConfig, a null id yields false here instead of being looked up under the
            // empty key, and a key mapped to null counts as absent.
            return Versions != null
                    && versionID != null
                    && Versions.ContainsKey(versionID) 
                    && Versions[versionID] != null;
        }
    };

    public class PointsGameConfig
    {
        public bool IsRandomPointEventsEnabled { get; set; } = false;
        public bool IsCustomPointEventsEnabled { get; set; } = false;
        [JsonIgnore]
        public bool IsAnyPointFeatureEnabled => IsRandomPointEventsEnabled || IsCustomPointEventsEnabled;
        public ConcurrentDictionary<string, CustomReward> RandomEvents { get; set; } = new();
        public ConcurrentDictionary<string, CustomReward> CustomEvents { get; set; } = new();
    };

    public class CustomReward
    {
        public string Title { get; set; }
        public int Cost { get; set; } = 1;
        public string BackgroundColor { get; set; }
        public bool IsEnabled { get; set; }
        public int GlobalCooldownSec { get; set; }
        public int LimitPerStream { get; set; }
        public int LimitPerUserPerStream { get; set; }
        public string EventID { get; set; }
        public string RewardID { get; set; }
        // Random events from categories
        public bool IsRandomEventFromCategory { get; set; }
        public bool IsEnabledRandomByBitsCost { get; set; } = true;
        public int BitsUpperThreshold { get; set; } = 0;

        /// <summary>
        /// Overwrites this reward's settings from reward and returns this for chaining. A null
        /// source is replaced by a new CustomReward, so fields reset to defaults: Cost 1,
        /// IsEnabledRandomByBitsCost true, and the rest zero, false or null. Title always comes
        /// from newTitle, never from the source.
        /// </summary>
        public CustomReward UpdateReward( CustomReward reward, string newTitle, bool needReplaceRewardID )
        {
            if(reward == null)
                reward = new CustomReward();

            IsEnabled = reward.IsEnabled;
            Cost = reward.Cost;
            GlobalCooldownSec = reward.GlobalCooldownSec;
            LimitPerStream = reward.LimitPerStream;
            LimitPerUserPerStream = reward.LimitPerUserPerStream;
            Title = newTitle;
            BackgroundColor = reward.BackgroundColor;
            EventID = reward.EventID;
            // replace some fields
            if (needReplaceRewardID)
                RewardID = reward.RewardID;

            IsEnabledRandomByBitsCost = reward.IsEnabledRandomByBitsCost;
            IsRandomEventFromCategory = reward.IsRandomEventFromCategory;
            BitsUpperThreshold = reward.BitsUpperThreshold;

            return this;
        }

        public CustomReward DeepCopy()
        {
            // Serializing and then deserializing copies every public settable property into a new
            // object, so the clone shares no references with this reward.
            return JsonConvert.DeserializeObject<CustomReward>(JsonConvert.SerializeObject(this));
        }
    };

}
