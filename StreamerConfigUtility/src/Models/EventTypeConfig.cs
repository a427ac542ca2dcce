/*
 * Holds an enabled flag per event id, built empty, from a caller's dictionary or from JSON, and
 * written back to JSON. Every read and write locks the dictionary instance itself, and DeepClone
 * copies each entry into a new instance.
 */
using Newtonsoft.Json;
using StreamerConfigUtility.Data;
using StreamerConfigUtility.Interfaces;
using System;
using System.Collections.Generic;

namespace StreamerConfigUtility.Models
{
    public class EventTypeData
    {
        public bool isEnabled;

        public EventTypeData DeepClone()
        {
            return new EventTypeData
            {
                isEnabled = isEnabled
            };
        }
    }

    public class EventTypeConfig : IEventTypeConfig
    {
        private readonly Dictionary<string, EventTypeData> config;

        public EventTypeConfig()
        {
            config = new Dictionary<string, EventTypeData>();
        }

        public EventTypeConfig(Dictionary<string, EventTypeData> config)
        {
            // The given dictionary is used as is, so the caller and this object share it.
            this.config = config;
        }

        /// <exception cref="JsonParseException"></exception>
        public EventTypeConfig(string data, Action<string> errorLog)
        {
            config = new Dictionary<string, EventTypeData>();
            try
            {
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    Error = (sender, args) =>
                    {
                        errorLog?.Invoke(args.ErrorContext.Error.Message);
                        // Marking errors handled makes Json.NET log and skip bad members instead
                        // of aborting, so only failures outside this handler reach the
                        // JsonParseException.
                        args.ErrorContext.Handled = true;
                    }
                };
                config = JsonConvert.DeserializeObject<Dictionary<string, EventTypeData>>(data, settings);
                // Input of JSON null yields an empty map.
                config ??= new Dictionary<string, EventTypeData>();
            }
            catch (Exception err)
            {
                throw new JsonParseException($"EventTypeConfig parsing: {err}");
            }
        }

        /// <exception cref="JsonParseException"></exception>
        public string ConfigToJsonString()
        {
            // config is readonly, so every method locks the same object for the whole lifetime of
            // the instance.
            lock (config)
            {
                try
                {
                    return JsonConvert.SerializeObject(config, Formatting.Indented);
                }
                catch (Exception err)
                {
                    throw new JsonParseException($"EventTypeConfig creating: {err}");
                }
            }
        }

        public IEventTypeConfig DeepClone()
        {
            Dictionary<string, EventTypeData> result = new Dictionary<string, EventTypeData>();
            lock (config)
            {
                foreach (var pair in config)
                {
                    // Null entries stay null in the clone.
                    result[pair.Key] = pair.Value?.DeepClone();
                }
            }

            return new EventTypeConfig(result);
        }

        public bool GetEventEnableStatus(string eventID)
        {
            lock (config)
            {
                if (eventID != null && config.ContainsKey(eventID))
                {
                    // A null id, an unknown id or a null entry all read as disabled.
                    return config[eventID]?.isEnabled ?? false;
                }
                return false;
            }
        }

        public void SetEventEnableStatus(string eventID, bool isEnable)
        {
            if (eventID == null) return;
            lock (config)
            {
                // A missing or null entry is replaced by a new one before the flag is set, so
                // setting always leaves a non-null entry.
                if (!config.TryGetValue(eventID, out EventTypeData data) || data == null)
                {
                    data = new EventTypeData();
                    config[eventID] = data;
                }
                data.isEnabled = isEnable;
            }
        }
    }
}
