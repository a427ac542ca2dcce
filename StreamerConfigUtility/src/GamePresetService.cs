/*
 * Keeps a list of game presets in memory, loads it from and saves it to one JSON file in a preset
 * folder, and deletes preset files on request. The constructor loads the file at once, and each
 * later read or change of the list takes the same lock. Changes stay in memory until
 * SaveGamePresetData writes the whole list back. Custom preset file names end in a running number
 * after a fixed prefix, which ParseFileNumber extracts to choose the next file name or display
 * name.
 */
using HelperIO;
using Newtonsoft.Json;
using StreamerConfigUtility.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace StreamerConfigUtility
{
    public class GamePresetService
    {
        public const string GAME_PRESET_DATA_FILENAME = "game_presets_config.json";
        public const string CUSTOM_PRESET_NEXT_FILENAME_PREFIX = "game_custom_preset";

        private readonly Action<string> logErrors;
        private GamePresetStorage gamePresetStorage;
        /// <summary>
        /// Guards gamePresetStorage; ThreadUnsafeGetPresetByFileName expects its callers to hold it
        /// already.
        /// </summary>
        private readonly object locker = new object();

        public GamePresetService(string presetFolderPath, Action<string> logErrors)
        {
            this.logErrors = logErrors;
            LoadGamePresetData(presetFolderPath);
        }

        public static bool IsCustomPreset(string presetID)
        {
            // Case-sensitive prefix test; a null id gives false.
            return presetID?.StartsWith(CUSTOM_PRESET_NEXT_FILENAME_PREFIX) ?? false;
        }

        /// <summary>
        /// The list is serialized under the lock before the file is opened; any error is only
        /// logged.
        /// </summary>
        public void SaveGamePresetData(string presetFolderPath)
        {
            try
            {
                string filePath = Path.Combine(presetFolderPath, GAME_PRESET_DATA_FILENAME);
                // Only an existing file goes through HelperUpdater.PrepareFileOrFolderAccess; a
                // missing one is simply created by the StreamWriter.
                if (File.Exists(filePath))
                {
                    HelperUpdater.PrepareFileOrFolderAccess(filePath, logErrors);
                }
                string json;
                lock (locker)
                {
                    json = JsonConvert.SerializeObject(gamePresetStorage, Formatting.Indented);
                }
                using (StreamWriter sw = new StreamWriter(filePath))
                {
                    sw.Write(json);
                }
            }
            catch (Exception err)
            {
                logErrors?.Invoke($"SaveGamePresetData, err: {err}");
            }
        }

        public void LoadGamePresetData(string presetFolderPath)
        {
            // The whole load runs under the lock, so other calls wait until the new storage is
            // assigned.
            lock (locker)
            {
                string presetFile = null;
                try
                {
                    // With the folder created, a first run ends in the FileNotFoundException
                    // branch instead of failing on the path.
                    if (!Directory.Exists(presetFolderPath))
                    {
                        Directory.CreateDirectory(presetFolderPath);
                    }
                    presetFile = Path.Combine(presetFolderPath, GAME_PRESET_DATA_FILENAME);
                    using (StreamReader sr = new StreamReader(presetFile, Encoding.UTF8))
                    {
                        // A file holding JSON null gives null here, which is replaced by empty
                        // storage.
                        gamePresetStorage = JsonConvert.DeserializeObject<GamePresetStorage>(sr.ReadToEnd()) 
                            ?? new GamePresetStorage();
                    }
                }
                catch (DirectoryNotFoundException)
                {
                    logErrors?.Invoke($"LoadGamePresetData, warning: can't find preset directory for {presetFile}. Used default.");
                }
                catch (FileNotFoundException)
                {
                    logErrors?.Invoke($"LoadGamePresetData, warning: can't find preset file {presetFile}. Used default.");
                }
                catch (Exception err)
                {
                    logErrors?.Invoke($"LoadGamePresetData, err: {err}");
                }

                // After a failure the previous storage stays. When there is none, as on the first
                // load from the constructor, empty storage is used so later calls find it
                // non-null.
                if (gamePresetStorage == null)
                {
                    gamePresetStorage = new GamePresetStorage();
                }
            }
        }

        /// <summary>
        /// Returns the first exact file-name match, or null.
        /// </summary>
        private GamePreset ThreadUnsafeGetPresetByFileName(string fileName)
        {
            return gamePresetStorage.Presets.Find(item => item.PresetFileName == fileName);
        }

        public IEnumerable<GamePreset> GetPresetListCopy()
        {
            lock (locker)
            {
                // ToArray makes a new array, so callers can enumerate it after the lock is
                // released.
                return gamePresetStorage.Presets.ToArray();
            }
        }

        public IEnumerable<GamePreset> GetPresetListCopyByGame(string gameID)
        {
            lock (locker)
            {
                return gamePresetStorage.Presets.Where(item => item.GameID == gameID).ToArray();
            }
        }

        public List<string> GetPresetNameList()
        {
            lock (locker)
            {
                return gamePresetStorage.Presets.Select(item => item.PresetName).ToList();
            }
        }

        protected void RemovePresetFile(GamePreset preset, string folderPath)
        {
            // A null or empty folder skips deletion, which is how RemovePreset's empty defaults
            // leave a folder untouched.
            if (string.IsNullOrEmpty(folderPath)) return;
            // Failures are only logged, so the preset stays out of the list even if its file
            // remains on disk.
            try
            {
                string filePath = Path.Combine(folderPath, preset.PresetFileName);
                if (File.Exists(filePath))
                {
                    HelperUpdater.PrepareFileOrFolderAccess(filePath, logErrors);
                    File.Delete(filePath);
                }
            }
            catch (Exception err)
            {
                logErrors?.Invoke($"RemovePresetFile err: {err}");
            }
        }

        public void RemovePreset(
            string presetFileName, 
            string presetFolderPath = "", 
            string presetExtraFolderPath = "",
            bool isRemoveFile = true)
        {
            lock (locker)
            {
                // ToList snapshots the matches first, since removing from Presets while Where
                // still enumerates it would throw. Every preset with this file name is removed,
                // not just the first.
                foreach (GamePreset preset in gamePresetStorage.Presets.Where(item => item.PresetFileName == presetFileName).ToList())
                {
                    gamePresetStorage.Presets.Remove(preset);
                    if (isRemoveFile)
                    {
                        RemovePresetFile(preset, presetFolderPath);
                        RemovePresetFile(preset, presetExtraFolderPath);
                    }
                }
            }
        }

        public static long ParseFileNumber(string fname)
        {
            long resultValue;
            // Strips game_custom_preset_ and .json wherever they occur and parses the rest. For
            // example, game_custom_preset_7.json gives 7, while other.json leaves other, fails
            // TryParse and gives 0. A null name throws.
            long.TryParse(fname.Replace($"{CUSTOM_PRESET_NEXT_FILENAME_PREFIX}_", "").Replace(".json", ""), out resultValue);
            return resultValue;
        }

        public string GetNextGamePresetFileName()
        {
            string result;
            try
            {
                lock (locker)
                {
                    // Numbers come from the presets of every game. For example, files numbered 3
                    // and 7 give game_custom_preset_8.json, and an empty list gives _1.
                    IEnumerable<long> numbers = gamePresetStorage.Presets.Select(preset => ParseFileNumber(preset.PresetFileName));
                    long lastNumber = !numbers.Any() ? 0 : numbers.Max();
                    result = $"{CUSTOM_PRESET_NEXT_FILENAME_PREFIX}_{lastNumber + 1}";
                }
            }
            catch (Exception err)
            {
                logErrors?.Invoke($"GetNextGamePresetName err: {err}");
                // If numbering throws, for instance on a preset with a null file name, the current
                // UTC tick count becomes the number.
                result = $"{CUSTOM_PRESET_NEXT_FILENAME_PREFIX}_{DateTime.UtcNow.Ticks}";
            }
            return result + ".json";
        }

        public void AddPreset(GamePreset preset)
        {
            lock (locker)
            {
                // There is no duplicate check; RemovePreset later removes all entries that share a
                // file name together.
                gamePresetStorage.Presets.Add(preset);
            }
        }

        public bool RenamePreset(string presetFileName, string newPresetName)
        {
            lock (locker)
            {
                GamePreset existingPreset = ThreadUnsafeGetPresetByFileName(presetFileName);
                if (existingPreset != null)
                {
                    // Only the first match is renamed, and only in memory until the next save.
                    existingPreset.PresetName = newPresetName;
                    return true;
                }
                return false;
            }
        }

        public static long GetLastCustomPresetNumber(IEnumerable<GamePreset> presets, string gameID, Action<string> logErrors = null)
        {
            try
            {
                IEnumerable<GamePreset> gamePresets = presets.Where(item => item.GameID == gameID);
                // Returns that game's highest file number, or 0 when it has none. A null presets
                // argument or a null file name ends in the catch and also gives 0.
                return !gamePresets.Any() ? 0 : gamePresets.Select(item => ParseFileNumber(item.PresetFileName)).Max();
            }
            catch (Exception exc)
            {
                logErrors?.Invoke($"GamePresetService->GetLastCustomPresetNumber error: {exc}");
                return 0;
            }
        }

        public static string GenerateNextNewPresetName(IEnumerable<GamePreset> presets, string gameID, Action<string> logErrors = null)
        {
            string name = "CUSTOM";
            long lastCustomPresetNumber = GetLastCustomPresetNumber(presets, gameID, logErrors);
            // A result of 0 keeps the plain name; for example, numbers 2 and 5 for this game give
            // CUSTOM_6.
            if (lastCustomPresetNumber > 0)
            {
                name += $"_{lastCustomPresetNumber + 1}";
            }
            return name;
        }
    }
}
