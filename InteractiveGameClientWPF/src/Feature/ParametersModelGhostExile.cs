/*
 * Parameters with one JSON-mapped option, applyEffectsToAll, which defaults to true.
 */
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Feature
{
    class ParametersModelGhostExile : GameParametersBase
    {
        public const bool DEFAULT_APPLY_EFFECTS_TO_ALL = true;

        [JsonProperty("applyEffectsToAll")]
        public bool ApplyEffectsToAll { get; set; } = DEFAULT_APPLY_EFFECTS_TO_ALL;
    }
}
