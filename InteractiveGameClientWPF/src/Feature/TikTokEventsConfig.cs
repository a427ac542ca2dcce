/*
 * Holds the serialized TikTok trigger setup for a game. It keeps random event triggers and custom
 * event triggers in separate lists, plus an older dictionary of random categories.
 */
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Service.ChannelPoints;
using InteractiveGameClientWPF.Service.TikTokData;
using InteractiveGameClientWPF.Service.TikTokGifts;
using System.Collections.Generic;
using System.Windows.Controls;

namespace InteractiveGameClientWPF.Feature
{
    public class TikTokEventsConfig
    {
        /// <summary>
        /// Still read and written under the JSON name "RandomEventsCategories", even though the
        /// property is named as deprecated.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "RandomEventsCategories")]
        public System.Collections.Concurrent.ConcurrentDictionary<string, TikTokTriggerSource> RandomEventsCategories_Deprecated { 
            get; set; } = new System.Collections.Concurrent.ConcurrentDictionary<string, TikTokTriggerSource>();

        /// <summary>
        /// Each collection starts empty, so a new config has no null lists.
        /// </summary>
        public List<TikTokTriggerSource> RandomEvents { get; set; } = new List<TikTokTriggerSource>();
        public List<TikTokTriggerSource> CustomEvents { get; set; } = new List<TikTokTriggerSource>();
    }
}
