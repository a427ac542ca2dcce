/*
 * Two JSON-mapped switches with constant defaults, one for spawning items (off) and one for
 * applying effects (on), serialized under their camel-case names.
 */
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Feature
{
    class ParametersModelPEAK : GameParametersBase
    {
        public const bool DEFAULT_APPLY_SPAWN_ITEMS_TO_ALL = false;
        public const bool DEFAULT_APPLY_EFFECTS_TO_ALL = true;

        [JsonProperty("applySpawnItemsToAll")]
        public bool ApplySpawnItemsToAll { get; set; } = DEFAULT_APPLY_SPAWN_ITEMS_TO_ALL;

        [JsonProperty("applyEffectsToAll")]
        public bool ApplyEffectsToAll { get; set; } = DEFAULT_APPLY_EFFECTS_TO_ALL;
    }
}
