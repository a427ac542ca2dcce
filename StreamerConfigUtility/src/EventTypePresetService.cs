/*
 * Keeps an in-memory list of preset records loaded from one JSON index file in a given folder, and
 * writes that list back on request. The constructor loads the index at once. Later calls read and
 * change only the in-memory list under one lock, so changes made by AddPreset, RemovePreset and
 * RenamePreset reach disk only when SavePresetData is called. Custom preset file names are built
 * from a fixed prefix and a number, and GetNextGamePresetFileName derives the next number from the
 * records already held.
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
    public class EventTypePresetService
    {
        /// <summary>
        /// The index file has the same name in every folder the caller passes, so each folder holds
        /// at most one index.
        /// </summary>
        public const string PRESET_DATA_FILENAME = "event_type_presets_config.json";
        /// <summary>
        /// Custom preset files are named prefix_N.json. Both IsCustomPreset and ParseFileNumber
        /// rely on this prefix, so after a change, names with the old prefix no longer parse and
        /// count as 0.
        /// </summary>
        public const string CUSTOM_PRESET_NEXT_FILENAME_PREFIX = "event_type_custom_preset";

        /// <summary>
        /// May be null; every use goes through ?.Invoke, so messages are then dropped.
        /// </summary>
        private readonly Action<string> logErrors;

        /// <summary>
        /// Not null after the constructor, because LoadPresetData falls back to an empty storage on
        /// any failure.
        /// </summary>
        private GamePresetStorage gamePresetStorage;
        /// <summary>
        /// Guards gamePresetStorage and its Presets list. ThreadUnsafeGetPresetByFileName expects
        /// its caller to already hold this lock.
        /// </summary>
        private readonly object locker = new object();

        public EventTypePresetService(string presetFolderPath, Action<string> logErrors)
        {
            this.logErrors = logErrors;
            LoadPresetData(presetFolderPath);
        }

        public static bool IsCustomPreset(string presetID)
        {
            return presetID?.StartsWith(CUSTOM_PRESET_NEXT_FILENAME_PREFIX) ?? false;
        }

        public void SavePresetData(string presetFolderPath)
        {
            try
            {
                // Serializing under the lock keeps other threads from changing the list while it
                // is written out. Any failure is logged and swallowed, so the caller is not told.
                lock (locker)
                {
                    string fname = Path.Combine(presetFolderPath, PRESET_DATA_FILENAME);
                    HelperUpdater.PrepareFileOrFolderAccess(fname, logErrors);
                    // StreamWriter truncates an existing file, so the index is replaced, not
                    // appended. It writes UTF-8, the encoding LoadPresetData reads with.
                    using (StreamWriter sw = new StreamWriter(fname))
                    {
                        string json = JsonConvert.SerializeObject(gamePresetStorage, Formatting.Indented);
                        sw.Write(json);
                    }
                }
            }
            catch (Exception error)
            {
                logErrors?.Invoke($"EventTypePresetService->SavePresetData, error: {error}");
            }
        }

        public void LoadPresetData(string presetFolderPath)
        {
            lock (locker)
            {
                string eName = null;
                try
                {
                    // Creating the folder here lets a later SavePresetData into it succeed. The
                    // index file itself is not created, so a first run ends in the
                    // FileNotFoundException branch.
                    if (!Directory.Exists(presetFolderPath))
                    {
                        Directory.CreateDirectory(presetFolderPath);
                    }
                    eName = Path.Combine(presetFolderPath, PRESET_DATA_FILENAME);
                    using (StreamReader sr = new StreamReader(eName, Encoding.UTF8))
                    {
                        // JsonConvert yields null for a file that holds only null or whitespace,
                        // and that case also gets an empty storage.
                        gamePresetStorage = JsonConvert.DeserializeObject<GamePresetStorage>(sr.ReadToEnd()) ?? new GamePresetStorage();
                    }
                }
                catch (DirectoryNotFoundException)
                {
                    logErrors?.Invoke($"EventTypePresetService->LoadPresetData, warning: can't find preset directory for {eName}. Used default.");
                }
                catch (FileNotFoundException)
                {
                    logErrors?.Invoke($"EventTypePresetService->LoadGamePresetData, warning: can't find preset file {eName}. Used default.");
                }
                catch (Exception error)
                {
                    logErrors?.Invoke($"EventTypePresetService->LoadGamePresetData, error: {error}");
                }
                // On a reload that fails, the storage loaded earlier is kept; only when nothing
                // was loaded yet does the list start empty.
                if (gamePresetStorage == null)
                {
                    gamePresetStorage = new GamePresetStorage();
                }
            }
        }

        public IEnumerable<GamePreset> GetPresetListCopy()
        {
            lock (locker)
            {
                // The array is a snapshot, so callers can enumerate it outside the lock while
                // other threads add or remove records. The GamePreset objects in it are the same
                // instances the list holds.
                return gamePresetStorage.Presets.ToArray();
            }
        }

        public IEnumerable<string> GetPresetNameList()
        {
            lock (locker)
            {
                // The names are materialized inside the lock for the same reason. Names may
                // repeat, since nothing enforces uniqueness.
                return gamePresetStorage.Presets.Select(item => item.PresetName).ToList();
            }
        }

        public bool ContainsPreset(string presetID)
        {
            lock (locker)
            {
                // Matches on the file name, which serves as the preset ID; display names play no
                // part.
                foreach (var preset in gamePresetStorage.Presets)
                {
                    if (preset.PresetFileName == presetID)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        protected void RemovePresetFile(GamePreset preset, string folderPath)
        {
            // Errors are logged per file, so a failed delete does not stop RemovePreset from
            // dropping the record.
            try
            {
                string pfname = Path.Combine(folderPath, preset.PresetFileName);
                if (File.Exists(pfname))
                {
                    HelperUpdater.PrepareFileOrFolderAccess(pfname, logErrors);
                    File.Delete(pfname);
                }
            }
            catch (Exception error)
            {
                logErrors?.Invoke($"EventTypePresetService->RemovePresetFile error: {error}");
            }
        }

        public void RemovePreset(string presetFileName, string presetFolderPath = "", string presetExtraFolderPath = "", bool isRemoveFile = true)
        {
            lock (locker)
            {
                // ToList materializes the matches first, so removing from Presets inside the loop
                // does not break the enumeration. Every record with that file name is removed, and
                // when isRemoveFile is set, each match tries a delete in both folders.
                foreach (var preset in gamePresetStorage.Presets.Where(x => x.PresetFileName == presetFileName).ToList())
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
            // A failed parse leaves val at 0. Example: "event_type_custom_preset_12.json" becomes
            // "12" and yields 12, while "low.json" becomes "low" and yields 0.
            long.TryParse(fname.Replace(CUSTOM_PRESET_NEXT_FILENAME_PREFIX + "_", "").Replace(".json", ""), out long val);
            return val;
        }

        public string GetNextGamePresetFileName()
        {
            string nextPresetName;
            try
            {
                lock (locker)
                {
                    // The query is lazy and is enumerated twice, by Count and by Max, both inside
                    // the lock. Example: records numbered 3 and 7 give event_type_custom_preset_8,
                    // and an empty list gives event_type_custom_preset_1.
                    var usedNumbers = gamePresetStorage.Presets.Select(preset =>
                            ParseFileNumber(preset.PresetFileName)
                    );
                    var lastNumber = (usedNumbers.Count() == 0) ? 0 : usedNumbers.Max();
                    nextPresetName = $"{CUSTOM_PRESET_NEXT_FILENAME_PREFIX}_{lastNumber + 1}";
                }
            }
            catch (Exception error)
            {
                logErrors?.Invoke($"EventTypePresetService->GetNextGamePresetName error: {error}");
                // On any failure the current UTC tick count replaces the number; the result is not
                // checked against existing names.
                nextPresetName = $"{CUSTOM_PRESET_NEXT_FILENAME_PREFIX}_{DateTime.UtcNow.Ticks}";
            }
            return nextPresetName + ".json";
        }

        public void AddPreset(GamePreset preset)
        {
            lock (locker)
            {
                // Adds without a duplicate check and without saving; callers persist the change
                // with SavePresetData.
                gamePresetStorage.Presets.Add(preset);
            }
        }

        /// <summary>
        /// The caller must hold locker. Returns the first record with that file name, or null.
        /// </summary>
        private GamePreset ThreadUnsafeGetPresetByFileName(string fileName)
        {
            return gamePresetStorage.Presets.Find(item => item.PresetFileName == fileName);
        }

        public bool RenamePreset(string presetFileName, string newPresetName)
        {
            lock (locker)
            {
                var preset = ThreadUnsafeGetPresetByFileName(presetFileName);
                if (preset != null)
                {
                    // Only the display name changes; the file name, and so the preset ID, stays
                    // the same. Nothing is saved here.
                    preset.PresetName = newPresetName;
                    return true;
                }
                return false;
            }
        }
    }
}
