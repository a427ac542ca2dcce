/*
 * Holds one game parameter flag, serialized as applyEffectsToAll and true by default.
 */
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersModelSuperGolf : GameParametersBase
    {
        [JsonProperty("applyEffectsToAll")]
        public bool IsAllPlayers { get; set; } = true;
    }
}
