/*
 * Serializable mod settings for one game, each property mapped by JsonProperty to the short key
 * used in the saved JSON.
 */
using InteractiveGameClientWPF.HelperUI;
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersModelDST : GameParametersBase
    {
        /// <summary>
        /// Writable statics read by the initializers below at each construction, so changing them
        /// alters defaults only for instances built afterwards.
        /// </summary>
        public static bool IsEffectsAffectOnAllPlayersDefault = true;
        public static bool IsSpawnNearAllPlayersDefault = true;

        [JsonProperty("debug")]
        public bool IsEnableDebug { get; set; } = false;

        [JsonProperty("is_effects_all")]
        public bool IsEffectsAffectOnAllPlayers { get; set; } = IsEffectsAffectOnAllPlayersDefault;

        [JsonProperty("is_spawn_all")]
        public bool IsSpawnNearAllPlayers { get; set; } = IsSpawnNearAllPlayersDefault;

        [JsonProperty("diff_app_mod")]
        public double EventsDifficulty { get; set; } = ComboBoxDifficultyConverterOneBased.DefaultDifficultyValueInt;
    }
}
