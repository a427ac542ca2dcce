/*
 * Serializable enemy limits for one game, stored under JSON keys normalEnemyLimit and
 * bossEnemyLimit, defaulting to 13 and 2.
 */
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersModelETG : GameParametersBase
    {
        [JsonProperty("normalEnemyLimit")]
        public int NormalEnemyLimit { get; set; }  = 13;

        [JsonProperty("bossEnemyLimit")]
        public int BossEnemyLimit { get; set; } = 2;
    }
}
