/*
 * Four JSON-mapped options with constant defaults, used by ParametersMinecraftFabricVM both as
 * dependency-property defaults and for mapping the players toggle.
 */
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersModelMinecraftFabric : GameParametersBase
    {
        /// <summary>
        /// Per the inline note, 1 selects all players and 2 the last one; the view model only ever
        /// writes these two values.
        /// </summary>
        public const int DEFAULT_TARGET_PLAYERS = 1; //1 - все; 2 - последний
        public const bool DEFAULT_IS_MOB_GRIEFING = true;
        public const bool DEFAULT_SEND_NOTIFY_IN_CHAT = true;
        public const bool DEFAULT_SHOW_NOTIFY = true;
        
        [JsonProperty("targetPlayers")]
        public int TargetPlayers { get; set; } = DEFAULT_TARGET_PLAYERS;

        [JsonProperty("isMobGriefing")]
        public bool IsMobGriefing { get; set; } = DEFAULT_IS_MOB_GRIEFING;

        [JsonProperty("sendNotifyInChat")]
        public bool SendNotifyInChat { get; set; } = DEFAULT_SEND_NOTIFY_IN_CHAT;

        [JsonProperty("showNotify")]
        public bool ShowNotify { get; set; } = DEFAULT_SHOW_NOTIFY;
    }
}
