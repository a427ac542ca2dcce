/*
 * Serializable settings for one game: targetPlayers defaults to 1 and isMobGriefing to true under
 * those JSON keys.
 */
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersModelMinecraft : GameParametersBase
    {
        [JsonProperty("targetPlayers")]
        public int TargetPlayers { get; set; } = 1;

        [JsonProperty("isMobGriefing")]
        public bool IsMobGriefing { get; set; } = true;
    }
}
