using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace valheim_mod
{
    /// <summary>
    /// Параметры отдельного вида существ в difficulty scaled creatures.
    /// Зафиксированный или диапазонный набор попаданий и лимит на количество экземпляров.
    /// </summary>
    public class DaSpawnEntry
    {
        public string Name;
        public int MinCount = 1;
        public int MaxCount = 1;
        public float MinHits = DifficultyAdjustment.DefaultHits;
        public float MaxHits = DifficultyAdjustment.DefaultHits;
        public bool HasHits;
        public float MinPlayerHits = DifficultyAdjustment.DefaultPlayerHits;
        public float MaxPlayerHits = DifficultyAdjustment.DefaultPlayerHits;
        public bool HasPlayerHits;
        public float BaseHealth;
        public bool IsPassive;
        public float PhysicalModifier = 1f;
    }

    /// <summary>
    /// Бюджет существа: число попаданий и итоговое здоровье (для немасштабируемых
    /// заполняются только имя и попадания игрока)
    /// </summary>
    public class DaSpawnUnit
    {
        public string Name;
        public bool IsScaled;
        public float Hits;
        public float Health;
        public float MinPlayerHits;
        public float MaxPlayerHits;
    }

    /// <summary>
    /// Turns the player's armor into creature counts, per-creature hit budgets and health, and
    /// parses the creature list from command arguments.
    /// </summary>
    public static class DifficultyAdjustment
    {
        public const int MaxCount = 20;
        public const float MinHitsValue = 0.1f;
        public const float MaxHitsValue = 1000f;
        public const float DefaultHits = 4f;
        public const float DefaultPlayerHits = 15f;
        public const float WeaponFloor = 0.8f;
        public const float HealthFloor = 0.65f;

        /// <summary>
        /// Animal entries whose base health is below this are never scaled.
        /// </summary>
        private const float unscaledHealth = 40f;

        // таблицы ожидаемых значений (armor -> урон/здоровье); интерполяция на отрезках между реперами,
        // ниже первой или выше последней точки применяется первое/последнее значение
        private static readonly float[] countArmorPoints = new float[]{48f, 81f};
        /// <summary>
        /// All three tables share these armor keys, so weaponPoints and healthPoints must keep the
        /// same length and order as armorPoints, which must be ascending.
        /// </summary>
        private static readonly float[] armorPoints = new float[]{6f, 24f, 42f, 60f, 78f, 96f, 114f, 132f};
        private static readonly float[] weaponPoints = new float[]{20f, 35f, 55f, 75f, 95f, 115f, 135f, 170f};
        private static readonly float[] healthPoints = new float[]{98f, 125f, 148f, 165f, 203f, 220f, 264f, 284f};

        /// <summary>
        /// One shared generator, so creatures rolled in one call get different hit counts.
        /// </summary>
        private static readonly Random random = new Random();

        public static float GetExpectedWeaponDamage(float armor)
        {
            return Interpolate(weaponPoints, armor);
        }

        public static float GetExpectedHealth(float armor)
        {
            return Interpolate(healthPoints, armor);
        }

        /// <summary>
        /// Weak gear still meets a floor. Example: armor 6 expects 20 damage, so the floor is 20 ×
        /// 0.8 = 16, and a weapon damage of 10 becomes 16.
        /// </summary>
        public static float GetReferenceDamage(float weaponDamage, float armor)
        {
            return Math.Max(weaponDamage, GetExpectedWeaponDamage(armor) * WeaponFloor);
        }

        /// <summary>
        /// Same floor for health. Example: armor 6 expects 98 health, so the floor is 98 × 0.65 =
        /// 63.7.
        /// </summary>
        public static float GetReferenceHealth(float maxHealth, float armor)
        {
            return Math.Max(maxHealth, GetExpectedHealth(armor) * HealthFloor);
        }

        /// <summary>
        /// Множитель навыка: от 0.4 до 1 по уровню навыка, усреднённый по разбросу ±0.15
        /// с обрезкой границ в [0, 1]
        /// </summary>
        public static float GetWeaponSkillFactor(float skillFactor)
        {
            // Example: skill 0 gives mean 0.4 and (0.25 + 0.55) / 2 = 0.4. Skill 1 gives mean 1,
            // and the upper end is clipped, so (0.85 + 1) / 2 = 0.925.
            float mean = 0.4f + 0.6f * Clamp01(skillFactor);
            return (Clamp01(mean - 0.15f) + Clamp01(mean + 0.15f)) / 2f;
        }

        /// <summary>
        /// Модификатор физического урона строго между 0 и 1 уменьшает здоровье,
        /// остальные значения здоровье не меняют
        /// </summary>
        public static float GetHealthModifier(float physicalModifier)
        {
            // Zero, negative and values of 1 or more all map to 1, so health is never raised here.
            return physicalModifier > 0f && physicalModifier < 1f ? physicalModifier : 1f;
        }

        /// <summary>
        /// Сколько существ данного вида: minCount плюс по одному за каждый порог
        /// armor в countArmorPoints, перешагнутый до maxCount
        /// </summary>
        public static int GetCount(DaSpawnEntry entry, float armor)
        {
            // Example: min 1, max 3. Armor 60 passes only the 48 point and gives 2. Armor 81
            // passes both and gives 3. The count never exceeds MaxCount.
            int count = entry.MinCount;
            foreach (float point in countArmorPoints)
            {
                if (armor >= point && count < entry.MaxCount)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Шаблоны существ: для каждого существа отдельный бросок попаданий в диапазоне
        /// от MinHits до MaxHits, здоровье — попадания × средний урон × модификатор здоровья.
        /// Для животных пассивные и слабые существа не масштабируются
        /// </summary>
        public static List<DaSpawnUnit> GetSpawnTemplates(IEnumerable<DaSpawnEntry> entries, float armor, float averageHit, bool isAnimals)
        {
            var units = new List<DaSpawnUnit>();
            foreach (DaSpawnEntry entry in entries)
            {
                // Outside animal mode every entry is scaled. Unscaled units keep Hits and Health
                // at 0 and carry only the name and player-hit range.
                bool isScaled = !isAnimals || (!entry.IsPassive && entry.BaseHealth >= unscaledHealth);
                int count = GetCount(entry, armor);
                for (int i = 0; i < count; i++)
                {
                    var unit = new DaSpawnUnit
                    {
                        Name = entry.Name,
                        IsScaled = isScaled,
                        MinPlayerHits = entry.MinPlayerHits,
                        MaxPlayerHits = entry.MaxPlayerHits,
                    };

                    if (isScaled)
                    {
                        // Uniform roll in [MinHits, MaxHits). When both are equal the result is
                        // fixed.
                        unit.Hits = entry.MinHits + (entry.MaxHits - entry.MinHits) * (float)random.NextDouble();
                        // Example: 4 hits, average hit 30 and physical modifier 0.5 give 4 × 30 ×
                        // 0.5 = 60 health.
                        unit.Health = unit.Hits * averageHit * GetHealthModifier(entry.PhysicalModifier);
                    }

                    units.Add(unit);
                }
            }

            return units;
        }

        /// <summary>
        /// Разбор "Name [count [maxCount [hits [maxHits [playerHits [maxPlayerHits]]]]]] ..." — имя начинает
        /// новый тип, числа после него относятся к нему: одно число ставит фиксированный
        /// лимит и попадания, два — границы диапазонов
        /// </summary>
        public static bool TryParseEntries(IEnumerable<string> args, out List<DaSpawnEntry> entries, out string error)
        {
            entries = new List<DaSpawnEntry>();
            error = null;

            if (args == null)
            {
                error = "no creatures";
                return false;
            }

            DaSpawnEntry current = null;
            int numIndex = 0;

            foreach (string arg in args)
            {
                // Empty tokens are skipped, so repeated separators do not shift numIndex.
                if (string.IsNullOrEmpty(arg))
                {
                    continue;
                }

                // ЦИФРА - параметры существа: (count, [maxCount], [hits], [maxHits], [playerHits], [maxPlayerHits])
                // остальное - новое существо
                if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float number))
                {
                    // Any non-number starts a new entry, and the numbers that follow are counted
                    // from position 0 again.
                    current = new DaSpawnEntry { Name = arg };
                    entries.Add(current);
                    numIndex = 0;
                    continue;
                }

                if (current == null)
                {
                    error = $"number {arg} before a creature name";
                    return false;
                }

                // Parsing stops at the first bad number. Entries parsed up to that point stay in
                // the out list.
                if (!TrySetSpawnParameters(current, numIndex, number))
                {
                    error = $"wrong number {arg} for {current.Name}";
                    return false;
                }

                numIndex++;
            }

            // Reached when every token was empty.
            if (entries.Count == 0)
            {
                error = "no creatures";
                return false;
            }

            return true;
        }

        // параметр существа по номеру (местоположению) числа
        private static bool TrySetSpawnParameters(DaSpawnEntry entry, int index, float value)
        {
            switch (index)
            {
                case 0: // count
                    // The fixed count also sets MaxCount, so a single number means exactly that
                    // many. A following maxCount can widen the range.
                    entry.MinCount = (int)value;
                    entry.MaxCount = entry.MinCount;
                    return IsValidCount(value);
                case 1: // maxCount
                    entry.MaxCount = (int)value;
                    // The range check relies on the count at position 0 having been set first.
                    return IsValidCount(value) && entry.MaxCount >= entry.MinCount;
                case 2: // hits
                    // A single hit value fixes both bounds. Position 3 can widen it only upward.
                    entry.MinHits = value;
                    entry.MaxHits = value;
                    entry.HasHits = true;
                    return IsValidHits(value);
                case 3: // maxHits
                    entry.MaxHits = value;
                    return IsValidHits(value) && entry.MaxHits >= entry.MinHits;
                case 4: // playerHits
                    entry.MinPlayerHits = value;
                    entry.MaxPlayerHits = value;
                    entry.HasPlayerHits = true;
                    return IsValidHits(value);
                case 5: // maxPlayerHits
                    entry.MaxPlayerHits = value;
                    return IsValidHits(value) && entry.MaxPlayerHits >= entry.MinPlayerHits;
                default:
                    return false;
            }
        }

        private static bool IsValidCount(float value)
        {
            // Whole numbers from 1 to 20 only. Example: 2.5 and 0 are rejected.
            return value >= 1 && value <= MaxCount && value == Math.Floor(value);
        }

        private static bool IsValidHits(float value)
        {
            return value >= MinHitsValue && value <= MaxHitsValue;
        }

        private static float Clamp01(float value)
        {
            return Math.Min(1f, Math.Max(0f, value));
        }

        private static float Interpolate(float[] values, float armor)
        {
            // The armor keys drive the lookup, so values must be indexed the same way.
            int last = armorPoints.Length - 1;
            if (armor <= armorPoints[0])
            {
                return values[0];
            }

            if (armor >= armorPoints[last])
            {
                return values[last];
            }

            int i = 1;
            // Terminates because armor is known here to be below the last point.
            while (armor > armorPoints[i])
            {
                i++;
            }

            // Example: armor 30 lies between 24 and 42, so t = 6 / 18 ≈ 0.333, and the weapon
            // value is 35 + 20 × 0.333 ≈ 41.7.
            float t = (armor - armorPoints[i - 1]) / (armorPoints[i] - armorPoints[i - 1]);
            return values[i - 1] + (values[i] - values[i - 1]) * t;
        }
    }
}
