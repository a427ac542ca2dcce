/*
 * Five JSON-mapped options whose public constants serve as defaults here and as
 * dependency-property defaults in ParametersViewModelHytale.
 */
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Feature
{
    class ParametersModelHytale : GameParametersBase
    {
        /// <summary>
        /// Per the inline note, either one player's name or "*" for all players; the view model
        /// substitutes this default for null, empty or whitespace values.
        /// </summary>
        public const string DEFAULT_TARGET_PLAYER = "*";//"Имя_игрока" || "*" - все
        public const bool DEFAULT_SEND_NOTIFY_IN_CHAT = true;
        public const bool DEFAULT_SHOW_NOTIFY = true;
        public const bool DEFAULT_REDUCE_SERVER_PLUGIN_LOGS = false;
        public const bool DEFAULT_ENABLE_DEBUG_PLUGIN_LOGS = false;

        [JsonProperty("targetPlayer")]
        public string TargetPlayer { get; set; } = DEFAULT_TARGET_PLAYER;

        [JsonProperty("sendNotifyInChat")]
        public bool SendNotifyInChat { get; set; } = DEFAULT_SEND_NOTIFY_IN_CHAT;

        [JsonProperty("showNotify")]
        public bool ShowNotify { get; set; } = DEFAULT_SHOW_NOTIFY;

        [JsonProperty("reduceServerPluginLogs")]
        public bool ReduceServerPluginLogs { get; set; } = DEFAULT_REDUCE_SERVER_PLUGIN_LOGS;

        [JsonProperty("enableDebugPluginLogs")]
        public bool EnableDebugPluginLogs { get; set; } = DEFAULT_ENABLE_DEBUG_PLUGIN_LOGS;
    }
}
