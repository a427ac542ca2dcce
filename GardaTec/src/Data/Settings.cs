/*
 * Holds tunable game settings as mutable properties with defaults, plus a lookup for per-key spawn
 * counts. GetSpawnCount reads the SpawnCount map and falls back to a caller default, and both
 * paths are clamped to at least 1.
 */
using System;
using System.Collections.Generic;

namespace GardaTec.Data
{
    public class Settings
    {
        public int SpawnLocation { get; set; }
        public int RoadTexture { get; set; }
        public int FinishType { get; set; }
        public int Weather { get; set; }
        public float RainRate { get; set; }

        public int RoadWidth { get; set; } = 9;
        public int RoadLength { get; set; } = 36;
        public int BarrierInterval { get; set; } = 9;
        public bool IsExtraBarriersEnabled { get; set; }

        public float WinTimerInSec { get; set; } = 10.0f;
        public float PlayerSpeedCoeff { get; set; } = 1.25f;
        public float MaxVehRotInDeg { get; set; } = 90f;
        public float ForceCoeff { get; set; } = 3f;
        public float SpawnHeight { get; set; } = 10.0f;
        public Dictionary<string, int> SpawnCount { get; set; }

        /// <summary>
        /// A null map or a null or empty key skips the lookup. For example, a stored count of 0 or
        /// -3 returns 1, and a missing key with defaultValue 4 returns 4.
        /// </summary>
        public int GetSpawnCount(string key, int defaultValue = 1)
        {
            if (SpawnCount != null && !string.IsNullOrEmpty(key) && SpawnCount.TryGetValue(key, out var count))
            {
                return Math.Max(1, count);
            }
            return Math.Max(1, defaultValue);
        }

        public bool IsContainerType1Enabled { get; set; } = true;
        public bool IsContainerType2Enabled { get; set; } = true;
        public bool IsContainerType3Enabled { get; set; } = true;
        public int SpawnLimit { get; set; } = 120;
        public int WinLimit { get; set; } = 10;
    }
}
