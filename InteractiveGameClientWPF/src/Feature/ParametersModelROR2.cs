/*
 * Single serializable toggle, stored under the JSON key isAllPlayers, defaulting to true.
 */
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersModelROR2 : GameParametersBase
    {
        [JsonProperty("isAllPlayers")]
        public bool IsAllPlayers { get; set; } = true;
    }
}
