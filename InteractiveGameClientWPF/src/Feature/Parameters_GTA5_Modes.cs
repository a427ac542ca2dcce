/*
 * Parameters for a mode-based game: four nested ModeSettings groups built in the constructor, flat
 * numeric and flag fields for road, vehicles, weather and hard mode, and per-key spawn counts. A
 * spawn count comes from the serialized spawnCount dictionary when it holds the key, otherwise
 * from a built-in default table, and otherwise is 1. InitDefaultSpawnCount adds every default key
 * that spawnCount lacks without overwriting the values it already has.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// Параметры
    /// </summary>
    public class Parameters_GTA5_Modes : GameParametersBase
    {
        /// <summary>
        /// Built in the constructor, so a new instance, or JSON that leaves a group out, keeps the
        /// ModeSettings defaults.
        /// </summary>
        public ModeSettings_PointGeneral pointSettings;
        public ModeSettings_Stats statsSettings;
        public ModeSettings_Zone zoneSettings;
        public ModeSettings_Goal goalSettings;

        // Other

        public int roadWidth = 9;
        public int roadLength = 36;
        public int barrierInterval = 9;
        public int spawnLocation = 0;
        public int roadTexture = 0;
        public int finishType = 0;
        public float winTimerInSec = 10f;
        public float playerSpeedCoeff = 1.25f; // коэффициент максимальной скорости от установленной игроку
        public float maxVehRotInDeg = 90f; // макс угол
        public float forceCoeff = 3f; // коэффициент силы толчка

        public int weather = 0;
        public float rainRate = 0f;

        // Hard mode

        public bool isExtraBarriersEnabled;
        public float spawnHeight = 10f;
        public bool isContainerType1Enabled = true;
        public bool isContainerType2Enabled = true;
        public bool isContainerType3Enabled = true;
        public int spawnLimit = 120;
        public int winLimit = 10;

        /// <summary>
        /// Excluded from JSON, so the built-in defaults are never written to or read from the
        /// parameters file; spawnCount carries the persisted counts instead.
        /// </summary>
        [JsonIgnore]
        private readonly Dictionary<string, int> spawnDefaultCount = new Dictionary<string, int>()
        {
            { "spawn_forklift_count", 3 }, { "spawn_bikes_count", 3 }, { "spawn_scooters_count", 3 }, { "spawn_quadbikes_count", 3 }, { "spawn_lawnmowers_count", 5 }, { "spawn_golfcarts_count", 5 }, { "spawn_airtug_count", 5 }, { "spawn_minicars_count", 5 },
            { "spawn_trackcars_count", 10 }, { "spawn_taxi_count", 10 }, { "spawn_police_count", 10 }, { "spawn_sportscars_count", 20 }, { "spawn_tanks_count", 20 }, { "spawn_hearses_count", 20 }, { "spawn_towtrucks_count", 30 }, { "spawn_trucks_count", 30 }, { "spawn_boats_count", 30 },
            { "spawn_clowncars_count", 40 }, { "spawn_hummerlimo_count", 40 }, { "spawn_semis_count", 40 }, { "spawn_mailtrucks_count", 40 }, { "spawn_buses_count", 50 }, { "spawn_taco_count", 50 }, { "spawn_bulldozers_count", 50 }, { "spawn_garbage_count", 50 },
            { "spawn_lighthelis_count", 50 }, { "spawn_tractors_count", 100 }, { "spawn_mixers_count", 100 }, { "spawn_mediumhelis_count", 100 }, { "spawn_cropdusters_count", 100 }, { "spawn_dump_count", 200 }, { "spawn_containers_count", 200 }, { "spawn_drillers_count", 200 },
            { "spawn_firetrucks_count", 300 }, { "spawn_monstertrucks_count", 300 }, { "spawn_sailboats_count", 300 }, { "spawn_businessjets_count", 300 }, { "spawn_tugs_count", 400 }, { "spawn_militaryhelis_count", 400 }, { "spawn_militarytrans_count", 500 }, { "spawn_blimps_count", 500 }, { "spawn_bigplanes_count", 300 }
        };

        /// <summary>
        /// Null until it is loaded from JSON or filled by InitDefaultSpawnCount; GetSpawnCount
        /// falls back to the defaults while it is null.
        /// </summary>
        public Dictionary<string, int> spawnCount;

        public Parameters_GTA5_Modes()
        {
            pointSettings = new ModeSettings_PointGeneral();
            statsSettings = new ModeSettings_Stats();
            zoneSettings = new ModeSettings_Zone();
            goalSettings = new ModeSettings_Goal();
        }

        public int GetSpawnCount(string key)
        {
            // Example: "spawn_taxi_count" returns the value in spawnCount if present, otherwise 10
            // from the table; a key absent from both returns 1.
            return spawnCount != null && spawnCount.TryGetValue(key, out int cnt) ? cnt : GetSpawnCountDefaultValue(key);
        }

        public void InitDefaultSpawnCount()
        {
            if (spawnCount == null)
            {
                spawnCount = new Dictionary<string, int>();
            }
            // Existing entries win: a saved spawn_tanks_count of 7 stays 7, while a missing
            // spawn_boats_count is added as 30. Keys in spawnCount that are not in the table are
            // left untouched.
            foreach (KeyValuePair<string, int> pair in spawnDefaultCount)
            {
                if (!spawnCount.ContainsKey(pair.Key))
                {
                    spawnCount[pair.Key] = pair.Value;
                }
            }
        }

        public int GetSpawnCountDefaultValue(string key)
        {
            // 1 is the fallback for any key outside the table.
            return spawnDefaultCount.TryGetValue(key, out int cnt) ? cnt : 1;
        }
    }
}
