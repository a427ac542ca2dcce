/*
 * Serializable mod settings for one game under camelCase JSON keys; each property starts from a
 * public static Default field.
 */
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersModelValheim : GameParametersBase
    {
        /// <summary>
        /// Writable, not const: the initializers read them at each construction, so changing one
        /// affects only instances created afterwards.
        /// </summary>
        public static bool DefaultIsAllPlayers = true;
        public static bool DefaultIsEnableSpawnDeathTimer = true;
        public static int DefaultSpawnDeathTimerDuration = 150;
        public static bool DefaultIsKillSpawnsAfterPlayerDeath = true;
        public static int DefaultHitpointsModifier = 100;
        public static int DefaultSpawnDamageModifier = 100;
        public static int DefaultBuildingDamageModifier = 25;
        public static bool DefaultIsSpawnsHaveDrop = false;

        [JsonProperty("isAllPlayers")]
        public bool IsAllPlayers { get; set; } = DefaultIsAllPlayers;

        /// <summary>
        /// The three modifiers are plain integers defaulting to 100, 100 and 25; no range is
        /// enforced here.
        /// </summary>
        [JsonProperty("hitpointsModifier")]
        public int HitpointsModifier { get; set; } = DefaultHitpointsModifier;

        [JsonProperty("spawnDamageModifier")]
        public int SpawnDamageModifier { get; set; } = DefaultSpawnDamageModifier;

        [JsonProperty("buildingDamageModifier")]
        public int BuildingDamageModifier { get; set; } = DefaultBuildingDamageModifier;

        [JsonProperty("isSpawnsHaveDrop")]
        public bool IsSpawnsHaveDrop { get; set; } = DefaultIsSpawnsHaveDrop;

        [JsonProperty("isKillSpawnsAfterPlayerDeath")]
        public bool IsKillSpawnsAfterPlayerDeath { get; set; } = DefaultIsKillSpawnsAfterPlayerDeath;



        [JsonProperty("isEnableSpawnDeathTimer")]
        public bool IsEnableSpawnDeathTimer { get; set; } = DefaultIsEnableSpawnDeathTimer;

        /// <summary>
        /// Stored regardless of IsEnableSpawnDeathTimer; the two are written and read
        /// independently.
        /// </summary>
        [JsonProperty("spawnDeathTimerDuration")]
        public int SpawnDeathTimerDuration { get; set; } = DefaultSpawnDeathTimerDuration;
    }
}
