/*
 * Process-wide singleton holding per-game event settings as a dictionary from variable name to
 * PluginConfigItem, whose value string is read as seconds. LoadConfig replaces the whole
 * dictionary from a JSON file and leaves it null when the file is missing or unreadable.
 * SetEventDuration adds entries, and SaveConfig writes the dictionary back. Every member that
 * reads or writes the dictionary takes the same lock. Static helpers build the config path in the
 * settings mod-parameters folder and the scheme path in the data folder, both named after the game
 * enum.
 */
using jalterix.BasePlugin.Data;
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;


namespace InteractiveGameClientWPF.Feature.Pages.Settings.Game.UnityGameChallenger
{
    public class EventsConfigManagerUGC
    {
        /// <summary>
        /// Created eagerly and shared by all callers; the field is public and not readonly.
        /// </summary>
        public static EventsConfigManagerUGC instance = new EventsConfigManagerUGC();

        /// <summary>
        /// Set by any load attempt, including one that fails, so it records that loading was tried,
        /// not that it worked.
        /// </summary>
        private bool isFirstLoadingTriggered;
        private Dictionary<string, PluginConfigItem> config;
        private readonly object locker = new object();

        private EventsConfigManagerUGC() { }

        public static string GetConfigFolder()
        {
            string settingsFolder = HelperUpdater.NameSettingsFolder;
            string modParametersFolder = HelperUpdater.NameModParametersFolder;
            return HelperUpdater.GetAppPath(settingsFolder, modParametersFolder);
        }

        public static string GetConfigPath(GameNames gameEnumID)
        {
            // For a game enum value G the file is "G_events_config.json".
            return Path.Combine(GetConfigFolder(), $"{gameEnumID}_events_config.json");
        }

        public static string GetSchemePath(GameNames gameEnumID)
        {
            return HelperUpdater.GetAppPath(HelperUpdater.NameDataFolder, HelperUpdater.EventsConfigFolderName, $"{gameEnumID}_scheme.json");
        }

        public bool IsFirstLoadingTriggered => isFirstLoadingTriggered;

        public void LoadConfig(string path)
        {
            lock (locker)
            {
                // Set before the try block, so it is true even when the file is missing or parsing
                // throws.
                this.isFirstLoadingTriggered = true;
                try
                {
                    if (!File.Exists(path))
                    {
                        // A missing file clears any values loaded earlier rather than keeping
                        // them.
                        this.config = null;
                        HelperLog.LogWithConsole("EventsConfigManagerUGC->LoadConfig warning: file not found at " + path);
                        return;
                    }

                    using (StreamReader stream = new StreamReader(path))
                    {
                        string filebody = stream.ReadToEnd();
                        // Replaces the dictionary wholesale, so keys absent from the file are gone
                        // after a reload.
                        this.config = JsonConvert.DeserializeObject<Dictionary<string, PluginConfigItem>>(filebody);
                    }
                }
                catch (Exception ex)
                {
                    this.config = null;
                    HelperLog.LogWithConsole($"EventsConfigManagerUGC->LoadConfig error: {ex}");
                }
            }
        }

        public void SaveConfig(string path)
        {
            lock (locker)
            {
                try
                {
                    // The StreamWriter overwrites the file before the null check, so saving with a
                    // null config leaves an empty file at the path.
                    using (StreamWriter stream = new StreamWriter(path))
                    {
                        if (this.config != null)
                        {
                            string jsonBody = JsonConvert.SerializeObject(this.config, Formatting.Indented);
                            stream.Write(jsonBody);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed save keeps the in-memory config, so lookups and the next save still
                    // have it.
                    HelperLog.LogWithConsole($"EventsConfigManagerUGC->SaveConfig error: {ex}");
                }
            }
        }

        // returns seconds
        private int GetValue(string varName)
        {
            // A null config, a null name or an unknown key all give 0. This method takes no lock
            // itself; its callers hold it.
            if ((this.config != null) && varName != null && this.config.TryGetValue(varName, out var value))
            {
                return Tools.SafeConvertToInt(value?.value);

            }
            return 0;
        }

        // returns milliseconds
        public int GetEventDurationInMs(string varName)
        {
            // A stored value of "5" gives 5 seconds and so 5000 ms.
            lock (locker)
                return GetValue(varName) * 1000;
        }

        // returns seconds
        public int GetEventDurationInSec(string varName)
        {
            lock (locker)
                return GetValue(varName);
        }

        public bool IsEventVarExists(string? varName)
        {
            // This quick check runs before the lock is taken; the config is checked again inside
            // the lock.
            if (varName == null || config == null)
                return false;

            lock (locker)
                return this.config != null && this.config.ContainsKey(varName);
        }

        /// <summary>
        /// By design, this function should use only for new configuration
        /// </summary>
        public void SetEventDuration(string varName, int value)
        {
            lock (locker)
            {
                // A null or empty name is logged and ignored, and the config stays as it was.
                if (string.IsNullOrEmpty(varName))
                {
                    HelperLog.LogWithConsole($"EventsConfigSchema->SetEventDurationInMs warning: varName is null or empty");
                    return;
                }

                if (config == null)
                    config = new();
                
                // Overwrites any existing entry. The number is stored as decimal text, which the
                // getters read back as seconds, so SetEventDuration("x", 7) leads
                // GetEventDurationInMs("x") to 7000.
                this.config[varName] = new() 
                { 
                    value = value.ToString() 
                };
            }
        }
    }
}
