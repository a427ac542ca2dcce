/*
 * Serves game cost configurations read from JSON files. Built-in presets live in a data folder and
 * are named from game, mode and one of five fixed preset IDs. Custom presets live in a settings
 * folder under generated file names, tracked by a GamePresetService index. Every loaded config is
 * cached by bare file name in costPresets.configs, and LoadPreset hands out that cached instance,
 * so editing paths clone it first and write it back through SaveCustomPresetFile. A custom preset
 * is reconciled against the game's average preset each time it is read. A separate uncached file
 * per preset in a third folder holds the costs of disabled events.
 */
using HelperIO;
using StreamerConfigUtility.Data;
using StreamerConfigUtility.Interfaces;
using StreamerConfigUtility.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace StreamerConfigUtility
{
    public class StreamerCostPresetsService : IStreamerCostPresetsService
    {
        private const string GAME_CONFIG_FOLDER_NAME = "game_config_presets";

        /// <summary>
        /// The built-in and custom folders share one subfolder name, under the data root and the
        /// settings root. Both paths are resolved once, when the type is first used.
        /// </summary>
        private static readonly string defaultPresetFolder = HelperUpdater.GetAppPath(HelperUpdater.NameDataFolder, GAME_CONFIG_FOLDER_NAME);
        private static readonly string customPresetFolder = HelperUpdater.GetAppPath(HelperUpdater.NameSettingsFolder, GAME_CONFIG_FOLDER_NAME);
        private const string DISABLED_COST_CONFIG_FOLDER_NAME = "game_config_disabled_info";
        /// <summary>
        /// Holds one disabled-cost file per preset. It is internal, so other code in the assembly
        /// can reach the same folder.
        /// </summary>
        internal static readonly string disabledCostsConfigFolder = HelperUpdater.GetAppPath(HelperUpdater.NameSettingsFolder, DISABLED_COST_CONFIG_FOLDER_NAME);

        public const string LOW_PRESET_ID = "low";
        public const string NORMAL_PRESET_ID = "normal";
        public const string AVERAGE_PRESET_ID = "average";
        public const string HIGH_PRESET_ID = "high";
        public const string TEST_PRESET_ID = "test";
        /// <summary>
        /// A new array is built on each access, so no caller can change a shared list.
        /// GetGameCustomOrDefaultPreset and GetDisabledCostFileName treat exactly these five IDs as
        /// built-in.
        /// </summary>
        public static string[] DefaultPresetIdList { get => new string[]{LOW_PRESET_ID, NORMAL_PRESET_ID, AVERAGE_PRESET_ID, HIGH_PRESET_ID, TEST_PRESET_ID}; }

        private readonly GamePresetService presetService;
        /// <summary>
        /// Cache of loaded configs keyed by bare file name; the instance itself serves as the lock
        /// object for cache reads and writes.
        /// </summary>
        private readonly StreamerCostPresets costPresets = new StreamerCostPresets();
        private readonly Action<string> logErrors;

        public StreamerCostPresetsService(Action<string> logErrors)
        {
            this.logErrors = logErrors;
            // The custom preset index is kept in the settings folder, beside the custom preset
            // files.
            presetService = new GamePresetService(customPresetFolder, logErrors);
        }

        private IGameConfig LoadPreset(string path)
        {
            // The key drops the folder, so a built-in file and a custom file with the same name
            // would share one cache entry.
            var nameOfPath = Path.GetFileName(path);
            lock (costPresets)
            {
                if (costPresets.configs.ContainsKey(nameOfPath))
                {
                    return costPresets.configs[nameOfPath];
                }
            }

            // The cache check and the store are separate lock sections, so two threads may both
            // read the file; whichever stores last stays cached.
            if (File.Exists(path))
            {
                using (var sr = new StreamReader(path, Encoding.UTF8)) // Лучше вернуть Pure config, чем get clone, перетирать будет save который создаёт новый clone
                {
                    var game_config = new GameConfig(sr.ReadToEnd(), logErrors);
                    lock (costPresets)
                    {
                            costPresets.configs[nameOfPath] = game_config;
                    }
                    return game_config;
                }
            }
            else
            {
                // A missing file yields an empty config that is not cached, so a file created
                // later is picked up by the next call.
                return new GameConfig();
            }
        }

        private string GetDefaultPresetFileName(string gameId, string modeId, string presetName)
        {
            if (string.IsNullOrEmpty(modeId))
            {
                // Example: game g with no mode and preset low gives g_low.json; with mode m it
                // gives g_m_low.json.
                return gameId + "_" + presetName + ".json";
            }
            else
            {
                return gameId + "_" + modeId + "_" + presetName + ".json";
            }
        }

        private string GetPresetPath(string basePath, string gameId, string modeId, string presetName)
        {
            var gameConfigFileName = GetDefaultPresetFileName(gameId, modeId, presetName);
            var gameConfigPath = Path.Combine(basePath, gameConfigFileName);
            return gameConfigPath;
        }

        private string GetDefaultPresetPath(string gameId, string modeId, string presetName)
        {
            return GetPresetPath(defaultPresetFolder, gameId, modeId, presetName);
        }

        private string GetCustomPresetPath(string presetFileName)
        {
            return CombineInFolder(customPresetFolder, presetFileName);
        }

        private string GetDisabledCostsPath(string presetFileName)
        {
            return CombineInFolder(disabledCostsConfigFolder, presetFileName);
        }

        private static string CombineInFolder(string folder, string fileName)
        {
            // Resolves both paths fully and requires the result to lie inside the folder, so a
            // name such as ../other.json or a rooted path throws ArgumentException. Adding the
            // trailing separator to the prefix stops a sibling folder whose name merely starts
            // with the same text from passing. The comparison ignores case, and an empty folder
            // means the current directory.
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            var fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            var prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Preset file name must refer to a file inside the preset folder.", nameof(fileName));
            }
            return fullPath;
        }

        public bool IsCustomPresetExists(string presetFileName)
        {
            // A name that points outside the custom folder throws ArgumentException here, not a
            // false result.
            return File.Exists(GetCustomPresetPath(presetFileName));
        }

        public IGameConfig GetGameLowPreset(string gameId, string modeId)
        {
            return LoadPreset(GetDefaultPresetPath(gameId, modeId, LOW_PRESET_ID));
        }

        public IGameConfig GetGameNormalPreset(string gameId, string modeId)
        {
            return LoadPreset(GetDefaultPresetPath(gameId, modeId, NORMAL_PRESET_ID));
        }

        public IGameConfig GetGameAveragePreset(string gameId, string modeId)
        {
            return LoadPreset(GetDefaultPresetPath(gameId, modeId, AVERAGE_PRESET_ID));
        }

        public IGameConfig GetGameHighPreset(string gameId, string modeId)
        {
            return LoadPreset(GetDefaultPresetPath(gameId, modeId, HIGH_PRESET_ID));
        }

        public IGameConfig GetGameCustomPreset(string gameId, string modeId, string presetFileName)
        {
            // The custom preset is edited in place below. Because LoadPreset returns the cached
            // instance, the reconciled form stays in the cache for later reads; a missing file
            // starts from an empty config.
            var customPreset = LoadPreset(GetCustomPresetPath(presetFileName));
            // The average preset is the reference that decides which categories and events the
            // custom preset may keep and supplies the replacement costs.
            var averagePreset = GetGameAveragePreset(gameId, modeId);

            // Сохранение игр/эвентов
            var averagePresetCategories = averagePreset.GetCategories();
            foreach (var categoryName in averagePresetCategories)
            {
                foreach (var eventData in averagePreset.GetEvents(categoryName))
                {
                    // проверяем на -42 (записано ошибочно). После проверки можно было бы ставить  "UseDefaultCost": true
                    if (customPreset.GetEventCost(categoryName, eventData.Key) == -42)
                    {
                        customPreset.SetEventCost(categoryName, eventData.Key, eventData.Value, true);
                        logErrors?.Invoke("GetGameCustomPreset warning: missed event id or invalid cost for " + eventData.Key);
                    }
                }
            }

            // Cохранение категорий/событий
            var customCloned = customPreset.DeepClone();
            // Iterating a deep clone lets categories and events be removed from customPreset
            // without changing the collections being enumerated.
            foreach (var categoryName in customCloned.GetCategories())
            {
                // A category the average preset lacks is dropped whole, and its events are not
                // visited.
                if (!averagePresetCategories.Contains(categoryName))
                {
                    customPreset.RemoveCategory(categoryName);
                    continue;
                }

                var averagePresetEvents = averagePreset.GetEvents(categoryName);
                var customPresetEvents = customCloned.GetEvents(categoryName);
                foreach (var eventData in customPresetEvents)
                {
                    var eventName = eventData.Key;
                    // Events the matching average category lacks are dropped. Example: custom has
                    // events a and b and average has only a, so b is removed and a keeps its
                    // custom cost.
                    if (!averagePresetEvents.ContainsKey(eventName))
                    {
                        customPreset.RemoveEvent(categoryName, eventName);
                        continue;
                    }
                }
            }

            return customPreset;
        }

        public IGameConfig GetGameDefaultPreset(string gameId, string modeId, string presetFileName)
        {
            var path = GetDefaultPresetPath(gameId, modeId, presetFileName);
            return LoadPreset(path);
        }

        public IGameConfig GetGameCustomOrDefaultPreset(string gameId, string modeId, string presetFileName)
        {
            // The IDs low, normal, average, high and test load from the data folder; for example
            // test loads <game>_<mode>_test.json there, not the forced-cost config from
            // GetGameTestPreset. Any other name is treated as a custom file.
            if (DefaultPresetIdList.Contains(presetFileName))
            {
                return GetGameDefaultPreset(gameId, modeId, presetFileName);
            }
            else
            {
                return GetGameCustomPreset(gameId, modeId, presetFileName);
            }
        }

        public IGameConfig GetGameTestPreset(string gameId, string modeId, int forceCost)
        {
            var originalPreset = GetGameAveragePreset(gameId, modeId);
            // Cloning leaves the cached average preset unchanged. Example: forceCost 1 makes every
            // event in every category cost 1.
            var resultConfig = originalPreset.DeepClone();
            foreach (var categoryName in resultConfig.GetCategories())
            {
                foreach (var eventData in originalPreset.GetEvents(categoryName))
                {
                    resultConfig.SetEventCost(categoryName, eventData.Key, forceCost);
                }
            }
            return resultConfig;
        }

        /// <summary>
        /// Для StreamerBot HTTP API, который работает с готовыми пресетами
        /// </summary>
        public void InitCustomPreset(string presetFileName, IGameConfig config)
        {
            // Round-tripping through JSON gives the cache an instance separate from the caller's.
            // The entry is cached under presetFileName only and is not written to disk.
            var newConfig = new GameConfig(config.ConfigToJsonString(), logErrors);
            lock (costPresets)
            {
                costPresets.configs[presetFileName] = newConfig;
            }
        }

        private void SaveCustomPresetFile(string presetFileName, IGameConfig newCustomPreset)
        {
            lock (costPresets)
            {
                // The cache is updated before the write, so if the write throws, later reads still
                // see the new config.
                costPresets.configs[presetFileName] = newCustomPreset;
            }

            // Cохранить результат в файл.
            if (!Directory.Exists(customPresetFolder))
            {
                Directory.CreateDirectory(customPresetFolder);
            }
            // StreamWriter replaces the whole file, and the path check rejects a name outside the
            // custom folder.
            using (var sw = new StreamWriter(GetCustomPresetPath(presetFileName)))
            {
                sw.WriteLine(newCustomPreset.ConfigToJsonString());
            }
        }

        public void SetCustomPresetEventCost(string gameId, string modeId, string categoryId, string eventId, int cost, string presetFileName)
        {
            // Reads the reconciled preset and clones it, so the cached instance stays unchanged
            // until SaveCustomPresetFile replaces the entry.
            var customPreset = GetGameCustomPreset(gameId, modeId, presetFileName).DeepClone();
            customPreset.SetEventCost(categoryId, eventId, cost);
            SaveCustomPresetFile(presetFileName, customPreset);
            HelperLog.LogDebug("SaveCustomPresetFile ends");
        }

        private GameConfig GetDisabledCostsConfig(string presetFileName)
        {
            string path = GetDisabledCostsPath(presetFileName);
            // This config is not cached: each call reads the file again, and a missing file means
            // an empty config.
            if (!File.Exists(path))
            {
                return new GameConfig();
            }

            using (var sr = new StreamReader(path, Encoding.UTF8)) // Лучше вернуть Pure config, чем get clone, редактировать будет other которая создаёт новый clone
            {
                return new GameConfig(sr.ReadToEnd(), logErrors);
            }
        }

        public int GetDisabledEventCustomCost(string categoryId, string eventId, string presetFileName)
        {
            try
            {
                if (string.IsNullOrEmpty(presetFileName))
                {
                    // 125 is returned for an empty name, for a stored cost of zero or less, and on
                    // any failure. Example: a stored 300 returns 300, and a stored 0 returns 125.
                    return 125;
                }
                var cost = GetDisabledCostsConfig(presetFileName).GetEventCost(categoryId, eventId);
                return (cost > 0) ? cost : 125;
            }
            catch (Exception error)
            {
                HelperLog.LogWithConsole($"{nameof(GetDisabledEventCustomCost)} warning {categoryId}->{eventId}->{presetFileName}: {error}");
                return 125;
            }
        }

        public void SetDisabledEventCustomCost(string categoryId, string eventId, int cost, string presetFileName)
        {
            try
            {
                if (!Directory.Exists(disabledCostsConfigFolder))
                {
                    Directory.CreateDirectory(disabledCostsConfigFolder);
                }
                // Reads the current file, sets one event and rewrites the whole file, so the other
                // stored costs are kept.
                var resultConfig = GetDisabledCostsConfig(presetFileName);
                resultConfig.SetEventCost(categoryId, eventId, cost, true);
                using (var sw = new StreamWriter(GetDisabledCostsPath(presetFileName)))
                {
                    sw.WriteLine(resultConfig.ConfigToJsonString());
                }
            }
            catch (Exception error)
            {
                logErrors?.Invoke($"{nameof(SetDisabledEventCustomCost)} (for {categoryId} {eventId} {cost} {presetFileName}) error: {error}");
            }
        }

        private void CopyPresetDisabledEventsFile(string disabledCostFileName, string destPresetFileName)
        {
            try
            {
                var sourcePath = GetDisabledCostsPath(disabledCostFileName);
                // With no source file nothing is copied, and the new preset's disabled costs then
                // come back as 125 from GetDisabledEventCustomCost. An existing target file is
                // overwritten.
                if (File.Exists(sourcePath))
                {
                    var destPath = GetDisabledCostsPath(destPresetFileName);
                    File.Copy(sourcePath, destPath, true);
                }
            }
            catch (Exception error)
            {
                logErrors?.Invoke($"CopyPresetDisabledEventsFile error: {error}");
            }
        }

        public string CreateCustomGamePreset(string gameId, string modeId, string presetName, string sourcePresetFileName, string disabledCostFileName)
        {
            // Сохранить текущее состояние пресета из файла или кэша в новый файл
            var resultConfig = GetGameCustomOrDefaultPreset(gameId, modeId, sourcePresetFileName).DeepClone();
            var newPresetFileName = presetService.GetNextGamePresetFileName();
            SaveCustomPresetFile(newPresetFileName, resultConfig);

            // Сохранить пресет в сохранённых (создать сохранённый)
            presetService.AddPreset(new GamePreset { GameID = gameId, GameModeID = modeId, PresetFileName = newPresetFileName, PresetName = presetName });
            presetService.SaveGamePresetData(customPresetFolder);

            CopyPresetDisabledEventsFile(disabledCostFileName, newPresetFileName);
            return newPresetFileName;
        }

        public long GetLastCustomPresetNumber(string gameId)
        {
            return GamePresetService.GetLastCustomPresetNumber(presetService.GetPresetListCopy(), gameId);
        }

        /// <summary>
		/// Like HelperConfig.Rename - rename custom preset
		/// </summary>
		public void RenameCustomGamePreset(string presetFileName, string newPresetName)
        {
            if (string.IsNullOrEmpty(newPresetName))
            {
                return;
            }
            presetService.RenamePreset(presetFileName, newPresetName);
            presetService.SaveGamePresetData(customPresetFolder);
        }

        public void DeleteCustomGamePreset(string presetFileName)
        {
            // The cached config goes first, so a later LoadPreset reads from disk. The custom
            // folder and the disabled-cost folder are both passed to the removal before the index
            // is saved.
            costPresets.configs.Remove(presetFileName);
            presetService.RemovePreset(presetFileName, customPresetFolder, disabledCostsConfigFolder);
            presetService.SaveGamePresetData(customPresetFolder);
        }

        public List<GamePreset> GetCustomGamePresetList(string gameId, string modeId)
        {
            // Filters a snapshot of the index, matching mode IDs through IsModeIdEquals.
            return presetService.GetPresetListCopy().Where(item => item.GameID == gameId && IsModeIdEquals(item.GameModeID, modeId)).ToList();
        }

        private static bool IsModeIdEquals(string storedModeId, string toCheckModeId)
        {
            // Null and empty count as the same mode. Example: stored null matches a requested "",
            // but stored "m" does not match "".
            return (storedModeId == toCheckModeId) || (string.IsNullOrEmpty(storedModeId) && string.IsNullOrEmpty(toCheckModeId));
        }

        public string GetDisabledCostFileName(GameNames gameEnumId, string modeId, string targetPresetId)
        {
            if (string.IsNullOrEmpty(modeId))
            {
                // A built-in ID maps to a name with a default marker, built from the enum value's
                // name. Example: low without a mode gives <game>_default_low.json, and with mode m
                // gives <game>_m_default_low.json. A custom preset's own file name is used
                // unchanged.
                return (DefaultPresetIdList.Contains(targetPresetId)) ? $"{gameEnumId}_default_{targetPresetId}.json" : targetPresetId;
            }

            return (DefaultPresetIdList.Contains(targetPresetId)) ? $"{gameEnumId}_{modeId}_default_{targetPresetId}.json" : targetPresetId;
        }
    }
}
