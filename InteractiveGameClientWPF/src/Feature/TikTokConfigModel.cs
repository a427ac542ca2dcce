/*
 * Keeps one game's TikTok event triggers, a random list and a custom list, in memory, loads them
 * from a per-preset JSON file and writes them back after a short delay. InitModel must run first:
 * it sets the folders and preset path, loads gifts, reads and repairs the file, then drops
 * triggers whose category or event is missing from the game's average preset. The public accessors
 * and mutators then work only on that in-memory data. One SemaphoreSlim serializes reads, edits,
 * preset switches and the delayed save, while a separate lock keeps at most one delayed save
 * pending. Built-in presets are read from the data folder and are never saved or copied over.
 */
using HelperIO;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Service.TikTokGifts.Data;
using Newtonsoft.Json;
using StreamerConfigUtility.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Feature
{
    public class TikTokConfigModel
    {
        /// <summary>
        /// Cap returned by GetCustomEventsLimit when isSub is false; SUB_CUSTOM_EVENTS_LIMIT is
        /// returned when it is true.
        /// </summary>
        public const int NO_SUB_CUSTOM_EVENTS_LIMIT = 5;
        public const int SUB_CUSTOM_EVENTS_LIMIT = 9999;

        /// <summary>
        /// IDs of the built-in presets; IsDefaultPreset matches exactly these three strings.
        /// </summary>
        public const string COMMON_PRESET_ID = "common";
        public const string BLANK_PRESET_ID = "blank";
        public const string TEST_PRESET_ID = "test";

        private const string FILE_EXT = ".json";
        private const string CONFIG_FOLDER_NAME = "tiktok_config";


        /// <summary>
        /// Folder for user presets; built-in presets come from the data folder that InitModel
        /// resolves.
        /// </summary>
        public static String ConfigFolder { get; } = HelperUpdater.GetAppPath(HelperUpdater.NameSettingsFolder, CONFIG_FOLDER_NAME);

        private readonly GameNames gameEnumID;
        private readonly String gameID;
        /// <summary>
        /// Count 1 makes this a mutex that can be held across await; it guards eventsConfigData,
        /// configPath and lastLoadedPresetID.
        /// </summary>
        private readonly SemaphoreSlim asyncLocker = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Guards only isDelayedSaveTaskRun, which is set and cleared without any await, so a plain
        /// lock is enough.
        /// </summary>
        private readonly Object saveTaskLocker = new Object();

        /// <summary>
        /// Starts as null, so InitModel(null) returns at once without loading anything.
        /// </summary>
        private String lastLoadedPresetID;
        /// <summary>
        /// Stays null until InitModel runs; every accessor below dereferences it.
        /// </summary>
        private TikTokEventsConfig eventsConfigData;
        /// <summary>
        /// Both folder fields are set once, on the first InitModel that reaches that step, and
        /// GetPresetPath needs them.
        /// </summary>
        private String configFolder;
        private String configFolderDefaultPresets;
        private String configPath;

        public TikTokConfigModel(GameNames gameEnumID)
        {
            this.gameEnumID = gameEnumID;
            this.gameID = gameEnumID.ToString();
        }

        /// <summary>
        /// Returns a new array, so callers can enumerate it after the lock is released even if the
        /// list changes; the trigger objects themselves are shared, not copied.
        /// </summary>
        public async Task<IList<TikTokTriggerSource>> GetRandomEventsTriggersCopyAsync(Func<TikTokTriggerSource, bool> filter = null)
        {
            await asyncLocker.WaitAsync();
            try
            {
                return filter == null ? eventsConfigData.RandomEvents.ToArray() : eventsConfigData.RandomEvents.Where(filter).ToArray();
            }
            finally
            {
                asyncLocker.Release();
            }
        }
        /// <summary>
        /// The filter runs before Take, so the limit counts only matching items; with a limit of 5
        /// and 8 matches, the first 5 in list order come back.
        /// </summary>
        public async Task<IList<TikTokTriggerSource>> GetCustomEventsTriggersCopyAsync(Int32 itemsLimit, Func<TikTokTriggerSource, bool> filter = null)
        {
            await asyncLocker.WaitAsync();
            try
            {
                return filter == null ? eventsConfigData.CustomEvents.Take(itemsLimit).ToArray() : eventsConfigData.CustomEvents.Where(filter).Take(itemsLimit).ToArray();
            }
            finally
            {
                asyncLocker.Release();
            }
        }
        /// <summary>
        /// Counts every match and ignores any limit, so it can be larger than the size of
        /// GetCustomEventsTriggersCopyAsync's result.
        /// </summary>
        public async Task<Int32> GetCustomEventsTriggersCountAsync(Func<TikTokTriggerSource, bool> filter = null)
        {
            await asyncLocker.WaitAsync();
            try
            {
                return filter == null ? eventsConfigData.CustomEvents.Count : eventsConfigData.CustomEvents.Where(filter).Count();
            }
            finally
            {
                asyncLocker.Release();
            }
        }

        /// <summary>
        /// Validation only reads the argument, so it runs before taking the lock. Duplicates are
        /// not checked, and the change is not written to disk until StartDelayedSaveConfigTask
        /// runs.
        /// </summary>
        public async Task<Boolean> AddCustomEventToConfigAsync(TikTokTriggerSource trigger)
        {
            if (!this.IsValidTrigger(trigger))
            {
                return false;
            }
            await asyncLocker.WaitAsync();
            try
            {
                this.eventsConfigData.CustomEvents.Add(trigger);
                return true;
            }
            finally
            {
                asyncLocker.Release();
            }
        }
        /// <summary>
        /// List.Remove deletes the first item equal to the argument and returns false when none is
        /// found; nothing is saved here.
        /// </summary>
        public async Task<Boolean> RemoveCustomEventFromConfigAsync(TikTokTriggerSource trigger)
        {
            await asyncLocker.WaitAsync();
            try
            {
                return this.eventsConfigData.CustomEvents.Remove(trigger);
            }
            finally
            {
                asyncLocker.Release();
            }
        }
        public async Task<Boolean> AddRandomEventToConfigAsync(TikTokTriggerSource trigger)
        {
            if (!this.IsValidTrigger(trigger))
            {
                return false;
            }
            await asyncLocker.WaitAsync();
            try
            {
                this.eventsConfigData.RandomEvents.Add(trigger);
                return true;
            }
            finally
            {
                asyncLocker.Release();
            }
        }
        public async Task<Boolean> RemoveRandomEventFromConfigAsync(TikTokTriggerSource trigger)
        {
            await asyncLocker.WaitAsync();
            try
            {
                return this.eventsConfigData.RandomEvents.Remove(trigger);
            }
            finally
            {
                asyncLocker.Release();
            }
        }

        /// <summary>
        /// The preset check is done twice. The first check skips the semaphore when the preset is
        /// already loaded, and the second repeats it under the lock because another call may have
        /// finished loading while this one waited.
        /// </summary>
        public async Task InitModel(String presetID)
        {
            if (this.lastLoadedPresetID == presetID)
            {
                return;
            }
            await asyncLocker.WaitAsync();
            // Captured before the try so that the catch can restore the path. After a failure
            // lastLoadedPresetID is left unchanged, so a later call with the same ID retries the
            // load.
            String previousConfigPath = this.configPath;
            try
            {
                if (this.lastLoadedPresetID == presetID)
                {
                    return;
                }
                if (this.configFolder == null)
                {
                    configFolderDefaultPresets = HelperUpdater.GetAppPath(HelperUpdater.NameDataFolder, CONFIG_FOLDER_NAME);
                    this.configFolder = ConfigFolder;
                    HelperUpdater.CreateDirectory(this.configFolder);
                }
                // The path must be set before the file is read, and validation runs after loading
                // so that it filters the freshly read lists.
                this.SelectPreset(presetID);
                await ServiceProvider.GetInstance().GetTikTokGiftsService().LoadGifts();
                await this.InternalLoadEventsConfig();
                this.ValidateConfigByAveragePreset();
                this.lastLoadedPresetID = presetID;
            }
            catch (Exception ex)
            {
                this.configPath = previousConfigPath;
                HelperLog.LogWithConsole($"TikTokConfigModel->InitModel {this.gameEnumID} error: {ex}");
            }
            finally
            {
                asyncLocker.Release();
            }
        }
        /// <summary>
        /// Switches the path and the recorded preset without reading the new file, so the current
        /// in-memory triggers stay and a later save writes them under the new preset.
        /// </summary>
        public async Task ChangePresetHotReplacing(String presetID)
        {
            await asyncLocker.WaitAsync();
            try
            {
                this.lastLoadedPresetID = presetID;
                this.SelectPreset(presetID);
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"TikTokConfigModel->ChangePresetHotReplacing {this.gameEnumID} error: {ex}");
            }
            finally
            {
                asyncLocker.Release();
            }
        }

        /// <summary>
        /// A null ID only logs and leaves configPath at its previous value.
        /// </summary>
        private void SelectPreset(String presetID)
        {
            if (presetID == null)
            {
                HelperLog.LogWithConsole("TikTokConfigModel->SelectPreset error: invalid preset id");
                return;
            }
            this.configPath = GetPresetPath(presetID);
        }
        /// <summary>
        /// For example, "common" maps to "&lt;gameID&gt;_common.json" in the data folder, while a
        /// user preset "mine" maps to "mine.json" in the user config folder.
        /// </summary>
        private String GetPresetPath(String presetID)
        {
            String fileName = GetPresetFileName(presetID);
            if (IsDefaultPreset(presetID))
            {
                return Path.Combine(configFolderDefaultPresets, $"{gameID}_{fileName}");
            }
            return Path.Combine(configFolder, fileName);
        }
        /// <summary>
        /// An ID that already ends in .json is used as is, so "a.json" and "a" both give "a.json".
        /// </summary>
        private String GetPresetFileName(String presetID)
        {
            if (presetID.EndsWith(FILE_EXT))
            {
                return presetID;
            }
            return presetID + FILE_EXT;
        }

        /// <summary>
        /// Drops random triggers whose TargetEventsCategoryID is not among the average preset's
        /// categories for the selected mode, and custom triggers whose TargetEventID is not among
        /// its events. Each filtered set is copied with ToArray before removal so the list is not
        /// changed while it is being enumerated. An exception is logged and leaves the lists partly
        /// filtered.
        /// </summary>
        private void ValidateConfigByAveragePreset()
        {
            try
            {
                IGameConfig averageGameConfig = ServiceProvider.GetInstance().GetCostsPresetService().GetGameAveragePreset(gameID, GameInfoProvider.GetInstance().GetGameInfo(gameEnumID).GetSelectedModeId()).DeepClone();
                String[] categories = averageGameConfig.GetCategories();
                foreach (TikTokTriggerSource trigger in eventsConfigData.RandomEvents.Where(trigger => !categories.Contains(trigger.TargetEventsCategoryID)).ToArray())
                {
                    if(!eventsConfigData.RandomEvents.Remove(trigger))
                    {
                        HelperLog.LogWithConsole($"TikTokConfigModel->ValidateConfigByAveragePreset {this.gameEnumID} dict removing category issue for {trigger.TargetEventsCategoryID}");
                    }
                }
                List<String> events = averageGameConfig.GetAllEvents();
                foreach (TikTokTriggerSource item in eventsConfigData.CustomEvents.Where(item => !events.Contains(item.TargetEventID)).ToArray())
                {
                    if(!eventsConfigData.CustomEvents.Remove(item))
                    {
                        HelperLog.LogWithConsole($"TikTokConfigModel->ValidateConfigByAveragePreset {this.gameEnumID} dict removing event issue for {item.TargetEventID}");
                    }
                }


            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"TikTokConfigModel->ValidateConfigByAveragePreset {this.gameEnumID} error: {ex}");
            }
        }

        /// <summary>
        /// A missing file, JSON that deserializes to null, or any exception all replace
        /// eventsConfigData with a new TikTokEventsConfig, so it is never left null after this
        /// call.
        /// </summary>
        private async Task<TikTokEventsConfig> InternalLoadEventsConfig()
        {
            try
            {
                if (!File.Exists(configPath))
                {
                    return this.eventsConfigData = new TikTokEventsConfig();
                }
                using (StreamReader sr = new StreamReader(configPath))
                {
                    TikTokEventsConfig config = JsonConvert.DeserializeObject<TikTokEventsConfig>(await sr.ReadToEndAsync());
                    this.eventsConfigData = config ?? new TikTokEventsConfig();
                }
                if (this.eventsConfigData.CustomEvents == null)
                {
                    this.eventsConfigData.CustomEvents = new List<TikTokTriggerSource>();
                }
                if (this.eventsConfigData.RandomEvents == null)
                {
                    this.eventsConfigData.RandomEvents = new List<TikTokTriggerSource>();
                }
                // Migration runs before filtering so that migrated triggers are validated and
                // given defaults like the rest.
                this.AddRandomCategoriesFromOldSettings();
                this.FilterInvalidItems(this.eventsConfigData.RandomEvents);
                this.FilterInvalidItems(this.eventsConfigData.CustomEvents);
                this.SetDefaultItemParameters(this.eventsConfigData.RandomEvents);
                this.SetDefaultItemParameters(this.eventsConfigData.CustomEvents);
                // Random triggers without an actual source get a gift source built from the first
                // entry of TikTokPopularGifts.giftIds.
                foreach (TikTokTriggerSource trigger in this.eventsConfigData.RandomEvents)
                {
                    if (trigger.ActualSource == null)
                    {
                        TikTokTriggerSource.TriggerSource triggerSource = TikTokTriggerSource.TriggerSource.CreateGiftSource(TikTokPopularGifts.giftIds.FirstOrDefault(), 1);
                        trigger.SetSource(triggerSource);
                    }
                }
                return this.eventsConfigData;
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"TikTokConfigModel->LoadEventsConfig {this.gameID} error: {ex}");
                return this.eventsConfigData = new TikTokEventsConfig();
            }
        }
        /// <summary>
        /// Copies enabled triggers from the deprecated dictionary only when the new random list is
        /// empty, then replaces the dictionary with an empty one in either case. A null dictionary
        /// makes the foreach throw, and that exception is only logged.
        /// </summary>
        private void AddRandomCategoriesFromOldSettings()
        {
            try
            {
                if (this.eventsConfigData.RandomEvents == null || this.eventsConfigData.RandomEvents.Count == 0)
                {
                    foreach (KeyValuePair<String, TikTokTriggerSource> pair in this.eventsConfigData.RandomEventsCategories_Deprecated)
                    {
                        TikTokTriggerSource trigger = pair.Value;
                        if (trigger.IsEnabled)
                        {
                            this.eventsConfigData.RandomEvents.Add(trigger);
                        }
                    }
                }
                this.eventsConfigData.RandomEventsCategories_Deprecated = new ConcurrentDictionary<String, TikTokTriggerSource>();
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"TikTokConfigModel->AddRandomCategoriesFromOldSettings {this.gameEnumID} error: {ex}");
            }
        }
        private Boolean IsValidKey(String key)
        {
            return !String.IsNullOrEmpty(key);
        }
        private Boolean IsValidType(String key)
        {
            return !String.IsNullOrEmpty(key) && TikTokTriggerSource.TriggerTypes.AllTypes.Contains(key);
        }
        /// <summary>
        /// A trigger is valid when its source is non-null and its type is in AllTypes. With a
        /// non-empty category ID it then passes. Otherwise only a "gift" source also needs a
        /// non-empty GiftParameter_ID; for example, a gift with an empty category and an empty gift
        /// ID fails, while a non-gift type passes.
        /// </summary>
        private Boolean IsValidTrigger(TikTokTriggerSource src)
        {
            TikTokTriggerSource.TriggerSource argSrc = src?.GetSource();
            if (argSrc == null || !IsValidType(argSrc.type))
            {
                return false;
            }
            if(IsValidKey(src.TargetEventsCategoryID))
            {
                return true;
            }
            return (argSrc.type == "gift" && IsValidKey(argSrc.GiftParameter_ID)) || argSrc.type != "gift";
        }
        /// <summary>
        /// Invalid items are collected first and removed afterwards, because removing from a List
        /// during foreach throws.
        /// </summary>
        private void FilterInvalidItems(List<TikTokTriggerSource> triggers)
        {
            List<TikTokTriggerSource> toDelete = new List<TikTokTriggerSource>();
            foreach (TikTokTriggerSource trigger in triggers)
            {
                if (!this.IsValidTrigger(trigger))
                {
                    toDelete.Add(trigger);
                }
            }
            foreach (TikTokTriggerSource item in toDelete)
            {
                triggers.Remove(item);
            }
        }
        private void SetDefaultItemParameters(List<TikTokTriggerSource> triggers)
        {
            foreach (TikTokTriggerSource item in triggers)
            {
                item.SetDefaultTriggerSourceParameters();
            }
        }

        /// <summary>
        /// Rewrites the whole file as indented JSON and creates the folder first; errors are
        /// logged, not rethrown.
        /// </summary>
        private async Task SaveEventsConfig()
        {
            try
            {
                HelperUpdater.CreateDirectory(this.configFolder);
                using (StreamWriter sw = new StreamWriter(this.configPath))
                {
                    await sw.WriteLineAsync(JsonConvert.SerializeObject(this.eventsConfigData, Formatting.Indented));
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"TikTokConfigModel->SaveEventsConfig {this.gameID} error: {ex}");
            }
        }

        /// <summary>
        /// Debounces saves. The first call starts a 2-second timer, and calls made while it is
        /// pending return at once; the save then writes whatever state exists at that moment.
        /// Built-in presets are skipped.
        /// </summary>
        public void StartDelayedSaveConfigTask()
        {
            String targetPresetID = this.lastLoadedPresetID;
            if(this.IsDefaultPreset(targetPresetID))
            {
                return;
            }
            lock(saveTaskLocker)
            {
                if(isDelayedSaveTaskRun)
                {
                    return;
                }
                isDelayedSaveTaskRun = true;
            }

            Task.Run(async () =>
            {
                await Task.Delay(2000);
                await asyncLocker.WaitAsync();
                try
                {
                    // If the preset changed during the delay, the save is dropped so that the new
                    // preset's data is not written under the old preset's path.
                    if (targetPresetID != this.lastLoadedPresetID)
                    {
                        return;
                    }
                    await this.SaveEventsConfig();
                }
                finally
                {
                    // The flag is cleared before the semaphore is released, so a call made after
                    // this point starts a fresh timer.
                    lock (saveTaskLocker)
                    {
                        isDelayedSaveTaskRun = false;
                    }
                    asyncLocker.Release();
                }
            }).FireAndForgetSafeAsync(HelperLog.LogWithConsole);
        } 

        /// <summary>
        /// True from the moment a delayed save is scheduled until it finishes or is dropped.
        /// </summary>
        private Boolean isDelayedSaveTaskRun;

        /// <summary>
        /// Does nothing when the target is a built-in preset or the source file is missing; the
        /// source may be built-in, and an existing target file is overwritten. It relies on
        /// InitModel having set the folder fields.
        /// </summary>
        public void CopyPresetFile(String oldPresetID, String newPresetID)
        {
            try
            {
                if (this.IsDefaultPreset(newPresetID))
                {
                    return;
                }
                String presetPath = GetPresetPath(oldPresetID);
                if (!File.Exists(presetPath))
                {
                    return;
                }
                HelperUpdater.CreateDirectory(this.configFolder);
                String newPresetPath = GetPresetPath(newPresetID);
                File.Copy(presetPath, newPresetPath, true);
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"TikTokConfigModel->SaveEventsConfig {this.gameID} error: {ex}");
            }
        }

        /// <summary>
        /// Schedules a save only for a user preset that has no file yet, for example after
        /// ChangePresetHotReplacing to a new ID.
        /// </summary>
        public void SaveIfPresetNotExists()
        {
            if(this.IsDefaultPreset(lastLoadedPresetID))
            {
                return;
            }
            if (File.Exists(configPath))
            {
                return;
            }
            this.StartDelayedSaveConfigTask();
        }

        public Int32 GetCustomEventsLimit(Boolean isSub)
        {
            if (!isSub)
            {
                return NO_SUB_CUSTOM_EVENTS_LIMIT;
            }
            return SUB_CUSTOM_EVENTS_LIMIT;
        }

        /// <summary>
        /// Uses an exact, case-sensitive comparison; null and IDs ending in .json are not treated
        /// as built-in.
        /// </summary>
        public Boolean IsDefaultPreset(String presetID)
        {
            return (presetID == COMMON_PRESET_ID || presetID == BLANK_PRESET_ID || presetID == TEST_PRESET_ID);
        }
    }
}
