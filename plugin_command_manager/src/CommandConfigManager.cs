/*
 * Loads a JSON object that maps ids to PluginConfigItem values from a file and answers lookups by
 * id. GetConfigVar returns null until LoadConfig succeeds, and also for an empty id or an unknown
 * id, so callers cannot tell these cases apart.
 */
using jalterix.BasePlugin.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using utility_plugin.Interfaces;

namespace plugin_command_manager
{
    public class CommandConfigManager
    {
        private Dictionary<string, PluginConfigItem> config;
        private readonly IPluginLogger logger;

        public CommandConfigManager(IPluginLogger logger)
        {
            this.logger = logger;
        }

        public void LoadConfig(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                logger.LogWarning($"CommandConfigManager->LoadConfig invalid path");
                return;
            }

            try
            {
                // A read or parse failure logs an error and leaves config unchanged, so an earlier
                // successful load stays in effect.
                using (StreamReader r = new StreamReader(path))
                {
                    string json = r.ReadToEnd();
                    config = JsonConvert.DeserializeObject<Dictionary<string, PluginConfigItem>>(json);
                }
            }
            catch (Exception e)
            {
                logger.LogError($"CommandConfigManager->LoadConfig json convert: {e}");
                return;
            }

            // JSON text "null" deserializes to null, which replaces any earlier config and makes
            // every later lookup return null.
            if (config == null)
            {
                logger.LogWarning($"CommandConfigManager->LoadConfig config is null after loading");
            }
        }
        
        public PluginConfigItem GetConfigVar(string id)
        {
            if (config == null)
            {
                return null;
            }
            
            if (string.IsNullOrEmpty(id))
            {
                logger.LogWarning($"CommandConfigManager->GetConfigVar invalid id");
                return null;
            }

            // Ids must match exactly, using the dictionary's default case-sensitive comparison.
            if (config.TryGetValue(id, out var item))
            {
                return item;
            }

            return null;
        }
    }
}
