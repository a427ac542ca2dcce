/*
 * Holds spawn and elite-chance options for one game, each property starting from a public static
 * default that the matching view model also uses as its dependency-property default.
 */
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersModelHades2 : GameParametersBase
    {
        /// <summary>
        /// Taken from the difficulty converter's default value.
        /// </summary>
        public static string DefaultSpawnPower = ComboBoxDifficultyConverterNatural.DefaultDifficultyValue;
        public static int DefaultSpawnMaxCount = 50;
        public static bool DefaultIsSpawnBalanceEnabled = true;
        public static bool DefaultIsEliteChanceEnabled = true;
        public static int DefaultEliteMaxChance = 25;

        public string SpawnPower { get; set; } = DefaultSpawnPower;
        public int SpawnMaxCount { get; set; } = DefaultSpawnMaxCount;
        public bool IsSpawnBalanceEnabled { get; set; } = DefaultIsSpawnBalanceEnabled;
        public bool IsEliteChanceEnabled { get; set; } = DefaultIsEliteChanceEnabled;
        public int EliteMaxChance { get; set; } = DefaultEliteMaxChance;
    }
}
