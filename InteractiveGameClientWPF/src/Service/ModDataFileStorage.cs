/*
 * Reads per-game event and translation data files from the mod data folder and keeps their text in
 * memory. Only games registered in versions are served; each one's IVersionProvider turns the
 * requested version and apiVersion into a version postfix. That postfix builds both the cache key
 * and the file name, and GetStoredItemOrNull returns the cached text or reads the file. Both
 * public lookups run under locker and turn any exception into a logged null.
 */
using HelperIO;
using InteractiveGameClientWPF.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using InteractiveGameClientWPF.Service.ModDataStorage;
using InteractiveGameClientWPF.Service.ModDataStorage.VersionProvider;

namespace InteractiveGameClientWPF.Service
{
    public class ModDataFileStorage
    {
        /// <summary>
        /// Serializes use of loadedData, which is a plain Dictionary, together with the file reads
        /// that fill it.
        /// </summary>
        private readonly object locker = new object();
        private readonly string fullModDataFolder;
        /// <summary>
        /// Keyed by prefix, game and version postfix; entries are only added or overwritten, never
        /// removed.
        /// </summary>
        private readonly Dictionary<string, string> loadedData = new Dictionary<string, string>();
        /// <summary>
        /// Filled only in the constructor, which is why the ContainsKey checks can run outside
        /// locker.
        /// </summary>
        private readonly Dictionary<GameNames, IVersionProvider> versions;

        private const string EVENTS_PREFIX = "events";
        private const string TRANSLATION_PREFIX = "translation";

        public ModDataFileStorage()
        {
            fullModDataFolder = HelperUpdater.GetAppPath(HelperUpdater.NameDataFolder, HelperUpdater.NameModDataFolder);
            versions = new Dictionary<GameNames, IVersionProvider>
            {
                { GameNames.mc_fabric, new MinecraftFabricVP() },
                { GameNames.hytale, new HytaleVP() },
            };
        }
        /// <summary>
        /// For example, if the mc_fabric provider returns "1.2", the cache key is
        /// events_mc_fabric_1.2 and the file read is mc_fabric/events_1.2.data under the mod data
        /// folder.
        /// </summary>
        public string GetEventsOrNull(GameNames game, string version, int apiVersion)
        {
            if (!versions.ContainsKey(game))
                return null;
            try
            {
                lock (locker)
                {
                    string fversion = versions[game].GetEventsVersion(version, apiVersion);

                    string storageKey = GetCacheStorageKey(EVENTS_PREFIX, game, fversion);
                    string fileName = GetStorageFileName(EVENTS_PREFIX, fversion);
                    return GetStoredItemOrNull(storageKey, game, fileName);
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"ModDataFileStorage->GetEventsOrNull game {game}, version {version} error: {ex}");
                return null;
            }
        }
        public string GetTransOrNull(GameNames game, string version, int apiVersion)
        {
            if (!versions.ContainsKey(game))
                return null;
            try
            {
                lock (locker)
                {
                    string fversion = versions[game].GetTransVersion(version, apiVersion);

                    string storageKey = GetCacheStorageKey(TRANSLATION_PREFIX, game, fversion);
                    string fileName = GetStorageFileName(TRANSLATION_PREFIX, fversion);
                    return GetStoredItemOrNull(storageKey, game, fileName);
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"ModDataFileStorage->GetTransOrNull game {game}, version {version} error: {ex}");
                return null;
            }
        }

        /// <summary>
        /// In debug mode the cache is skipped and the file is read again on each call, though the
        /// cache is still refreshed. A missing file returns null without caching, so a file added
        /// later is found on the next call. Read errors go back to the calling method's catch.
        /// </summary>
        private string GetStoredItemOrNull(string key, GameNames game, string fname)
        {
            if (loadedData.TryGetValue(key, out string memoryItem) && !DebugSettingsFactory.IsDebug)
                return memoryItem;
            string dirName = game.ToString();

            string path = Path.Combine(fullModDataFolder, dirName, $"{fname}.data");
            if (!File.Exists(path))
                return null;

            string fileContent = File.ReadAllText(path);
            if (fileContent != null)
            {
                loadedData[key] = fileContent;
            }
            return fileContent;
        }

        /// <summary>
        /// An empty postfix falls back to the bare prefix, for example events.data.
        /// </summary>
        private string GetStorageFileName(string prefix, string versionPostfix)
        {
            if (!string.IsNullOrEmpty(versionPostfix))
                return $"{prefix}_{versionPostfix}";
            return prefix ?? "";
        }
        /// <summary>
        /// The game is part of the key but not of the file name because the file name is scoped by
        /// the game's folder while the cache is shared by all games. For example, events_hytale and
        /// events_mc_fabric stay distinct.
        /// </summary>
        private string GetCacheStorageKey(string prefix, GameNames game, string versionPostfix)
        {
            if (!string.IsNullOrEmpty(versionPostfix))
                return $"{prefix}_{game}_{versionPostfix}";
            return $"{prefix}_{game}";
        }
    }
}
