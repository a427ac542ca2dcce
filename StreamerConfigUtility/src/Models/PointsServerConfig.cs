/*
 * Holds ServerPointsEventData entries keyed by reward id inside ServerPointsData.data, built
 * empty, from an existing ServerPointsData or from JSON, and written back to JSON. Each method
 * locks the config instance.
 */
using Newtonsoft.Json;
using StreamerConfigUtility.Data;
using StreamerConfigUtility.Interfaces;
using System;
using System.Collections.Generic;

namespace StreamerConfigUtility.Models
{
    public class PointsServerConfig : IPointsServerConfig
    {
        private readonly ServerPointsData config;

        public PointsServerConfig()
        {
            config = new ServerPointsData();
        }

        public PointsServerConfig(ServerPointsData pointsData)
        {
            // The given instance is kept, not copied.
            config = pointsData;
        }

        /// <exception cref="JsonParseException"></exception>
        public PointsServerConfig(string data, Action<string> errorLog)
        {
            config = new ServerPointsData();
            try
            {
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    Error = (sender, args) =>
                    {
                        errorLog?.Invoke(args.ErrorContext.Error.Message);
                        args.ErrorContext.Handled = true;
                    }
                };
                // Bad members are logged and skipped via the handled error callback; JSON null
                // becomes an empty map.
                config.data = JsonConvert.DeserializeObject<Dictionary<string, ServerPointsEventData>>(data, settings);
                config.data ??= new Dictionary<string, ServerPointsEventData>();
            }
            catch (Exception err)
            {
                throw new JsonParseException($"PointsServerConfig parsing: {err}");
            }
        }

        /// <exception cref="JsonParseException"></exception>
        public string ConfigToJsonString()
        {
            lock (config)
            {
                try
                {
                    // Only the map is serialized, matching the shape the JSON constructor reads.
                    return JsonConvert.SerializeObject(config.data, Formatting.Indented);
                }
                catch (Exception err)
                {
                    throw new JsonParseException($"PointsServerConfig creating: {err}");
                }
            }
        }

        public IPointsServerConfig DeepClone()
        {
            lock (config)
            {
                return new PointsServerConfig(config.DeepClone());
            }
        }

        public void UpdateEventByRewardID(string rewardID, ServerPointsEventData data)
        {
            lock (config)
            {
                // Adds or replaces the entry with the result of data's DeepClone, or with a new
                // default entry when data is null.
                config.data[rewardID] = data?.DeepClone() ?? new ServerPointsEventData();
            }
        }

        public ServerPointsEventData GetEventByRewardID(string rewardID)
        {
            lock (config)
            {
                // The indexer throws KeyNotFoundException for an unknown reward id; a found entry
                // is the stored instance, not a DeepClone result.
                return config.data[rewardID];
            }
        }

        public Dictionary<string, ServerPointsEventData> GetEvents()
        {
            lock (config)
            {
                // Returns the map taken from a DeepClone of the whole ServerPointsData, not the
                // stored map.
                return config.DeepClone().data;
            }
        }
    }
}
