/*
 * Serves event type configurations from JSON preset files, choosing between built-in presets in a
 * data folder and custom ones in a settings folder. Each folder has its own EventTypePresetService
 * index, both loaded in the constructor. GetPreset treats a file name listed in the built-in index
 * as built-in and any other name as custom. Loaded configs are cached by bare file name and handed
 * out as the cached instance. Every write goes through SaveCustomPresetFile, which updates the
 * cache and then the file, and public writes to a name in the built-in index are refused first.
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
    public class StreamerEventTypeConfigService : IStreamerEventTypePresetsService
    {
        public const string CONFIG_FOLDER_NAME = "event_type_presets";

        public static readonly string defaultPresetFolder = HelperUpdater.GetAppPath(HelperUpdater.NameDataFolder, CONFIG_FOLDER_NAME);
        public static readonly string customPresetFolder = HelperUpdater.GetAppPath(HelperUpdater.NameSettingsFolder, CONFIG_FOLDER_NAME);

        /// <summary>
        /// Cache keyed by bare file name and shared by built-in and custom presets; the dictionary
        /// itself serves as the lock in LoadPreset and SaveCustomPresetFile.
        /// </summary>
        private readonly Dictionary<string, IEventTypeConfig> configs;
        private readonly EventTypePresetService defaultPresetService;
        private readonly EventTypePresetService customPresetService;
        private readonly Action<string> logErrors;

        public StreamerEventTypeConfigService(Action<string> logErrors)
        {
            this.logErrors = logErrors;
            defaultPresetService = new EventTypePresetService(defaultPresetFolder, logErrors);
            // Each service loads its index here and creates its folder if it is missing.
            customPresetService = new EventTypePresetService(customPresetFolder, logErrors);
            configs = new Dictionary<string, IEventTypeConfig>();
        }

        private string GetCustomPresetPath(string presetFileName)
        {
            return CombineInFolder(customPresetFolder, presetFileName);
        }

        private static string CombineInFolder(string folder, string fileName)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            var fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            var prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Preset file name must refer to a file inside the preset folder.", nameof(fileName));
            }
            return fullPath;
        }

        private string GetDefaultPresetPath(string presetFileName)
        {
            return Path.Combine(defaultPresetFolder, presetFileName);
        }

        public bool CustomPresetExists(string presetFileName)
        {
            return File.Exists(GetCustomPresetPath(presetFileName));
        }

        private void SaveCustomPresetFile(string presetFileName, IEventTypeConfig newCustomPreset)
        {
            // The cache is updated first and the file second, so if the write throws, the cache
            // still holds the new config.
            lock (configs)
            {
                configs[presetFileName] = newCustomPreset;
            }

            // Cохранить результат в файл.
            if (!Directory.Exists(customPresetFolder))
            {
                Directory.CreateDirectory(customPresetFolder);
            }

            using (var sw = new StreamWriter(GetCustomPresetPath(presetFileName)))
            {
                sw.WriteLine(newCustomPreset.ConfigToJsonString());
            }
        }

        public string CreateCustomPreset(string gameID, string presetName, string sourcePresetFileName, string presetCategoryID)
        {
            var sourcePreset = GetPreset(sourcePresetFileName);
            // GetPreset returns null only for an empty name. A name with no file gives an empty
            // config, which is then cloned and saved as a new preset.
            if (sourcePreset == null)
            {
                return null;
            }
            var preset = sourcePreset.DeepClone();
            // Example: custom records numbered 1 and 2 give event_type_custom_preset_3.json.
            var customPresetFileName = customPresetService.GetNextGamePresetFileName();
            SaveCustomPresetFile(customPresetFileName, preset);
            // The record is added and the index saved only after the config file exists on disk.
            customPresetService.AddPreset(new GamePreset { GameID = gameID, PresetFileName = customPresetFileName, PresetName = presetName, PresetCategoryID = presetCategoryID });
            customPresetService.SavePresetData(customPresetFolder);
            return customPresetFileName;
        }

        public long GetLastCustomPresetNumber(string gameID)
        {
            return GamePresetService.GetLastCustomPresetNumber(customPresetService.GetPresetListCopy(), gameID);
        }

        public void DeleteCustomPreset(string presetFileName)
        {
            // Drops the cached config, then removes every index record with this file name and
            // tries to delete its file in the custom folder, then saves the index.
            configs.Remove(presetFileName);
            customPresetService.RemovePreset(presetFileName, customPresetFolder, "");
            customPresetService.SavePresetData(customPresetFolder);
        }

        /// <summary>
        /// Like HelperConfig.Rename - rename custom preset
        /// </summary>
        public void RenameCustomPreset(string presetFileName, string newPresetName)
        {
            // Only the display name changes, so the cache and the preset file stay as they are. An
            // unknown file name changes nothing, yet the index is still saved.
            customPresetService.RenamePreset(presetFileName, newPresetName);
            customPresetService.SavePresetData(customPresetFolder);
        }

        private List<GamePreset> GetCustomPresetList(EventTypePresetService service, string gameID)
        {
            // Filters a snapshot of the given index by game; the built-in list goes through this
            // helper too.
            return service.GetPresetListCopy().Where(item => item.GameID == gameID).ToList();
        }

        public List<GamePreset> GetDefaultPresetList(string gameID)
        {
            return GetCustomPresetList(defaultPresetService, gameID);
        }

        public List<GamePreset> GetCustomPresetList(string gameID)
        {
            return GetCustomPresetList(customPresetService, gameID);
        }

        private IEventTypeConfig LoadPreset(string path)
        {
            // The key drops the folder, so a built-in file and a custom file with the same name
            // share one entry.
            var pName = Path.GetFileName(path);
            lock (configs)
            {
                if (configs.ContainsKey(pName))
                {
                    return configs[pName];
                }
            }

            // The cache check and the store are separate lock sections, so two threads may both
            // read the file. A missing file gives an empty config that is not cached.
            if (File.Exists(path))
            {
                using (var sr = new StreamReader(path, Encoding.UTF8)) // Лучше вернуть Pure config, чем get clone, перетирать будет save который создаёт новый clone
                {
                    var event_config = new EventTypeConfig(sr.ReadToEnd(), logErrors);
                    lock (configs)
                    {
                            configs[pName] = event_config;
                    }
                    return event_config;
                }
            }
            else
            {
                return new EventTypeConfig();
            }
        }

        public IEventTypeConfig GetPreset(string presetFileName)
        {
            if (string.IsNullOrEmpty(presetFileName))
            {
                return null;
            }
            // Membership in the built-in index, not the presence of a file, decides which folder
            // is read.
            var gvcFileName = defaultPresetService.ContainsPreset(presetFileName) ? GetDefaultPresetPath(presetFileName) : GetCustomPresetPath(presetFileName);

            return LoadPreset(gvcFileName);
        }

        /// <summary>
        /// Для StreamerBot HTTP API, который работает с готовыми пресетами
        /// </summary>
        public void SetCustomPreset(IEventTypeConfig config, string presetFileName)
        {
            // The caller's instance itself becomes the cached config, so its later changes show up
            // in GetPreset results without a save.
            ThrowIfDefaultPreset(presetFileName);
            SaveCustomPresetFile(presetFileName, config);
        }

        /// <summary>
        /// Для StreamerBot HTTP API, который работает с готовыми пресетами
        /// </summary>
        public void SetEventEnableStatus(string eventID, bool isEnable, string presetFileName)
        {
            ThrowIfDefaultPreset(presetFileName);
            // GetPreset returns the cached instance, so other readers see the change before the
            // file is written.
            var preset = GetPreset(presetFileName);
            preset.SetEventEnableStatus(eventID, isEnable);
            SaveCustomPresetFile(presetFileName, preset);
        }

        /// <summary>
        /// A built-in preset is never changed: its cached copy is shared and its file is read again
        /// at the next start, so a change is made to a custom copy instead.
        /// </summary>
        private void ThrowIfDefaultPreset(string presetFileName)
        {
            if (defaultPresetService.ContainsPreset(presetFileName))
            {
                throw new ArgumentException("A built-in preset can't be changed; change a custom copy of it.", nameof(presetFileName));
            }
        }
    }
}
