/*
 * Stores integer costs in a two-level map, from category id to event id to cost, held in
 * CostPresetData.data and read from or written to JSON. Lookups that miss return
 * UNFOUND_EVENT_CONST (-42) or the string find_error instead of throwing. Methods lock the configs
 * instance, but ConfigGameData and the constructors do not. Locks are reentrant, so GetAllEvents
 * and FindCategoryIdByEventId can call GetEvents while already holding the lock.
 */
using Newtonsoft.Json;
using StreamerConfigUtility.Data;
using StreamerConfigUtility.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace StreamerConfigUtility.Models
{
    public class GameConfig : IGameConfig
    {
        public const int UNFOUND_EVENT_CONST = -42;
        
        private readonly CostPresetData configs;

        public GameConfig()
        {
            configs = new CostPresetData();
        }

        /// <exception cref="JsonParseException"></exception>
        public GameConfig(string data, Action<string> errorLog)
        {
            configs = new CostPresetData();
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
                // Bad members are logged and skipped by the handled error callback; JSON null
                // becomes an empty map on the next line.
                configs.data = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, int>>>(data, settings);
                configs.data ??= new Dictionary<string, Dictionary<string, int>>();
            }
            catch (Exception err)
            {
                throw new JsonParseException($"GameConfigModel parsing: {err}");
            }
        }

        /// <summary>
        /// Returns the live map without taking the lock.
        /// </summary>
        public Dictionary<string, Dictionary<string, int>> ConfigGameData => configs.data;

        public GameConfig(CostPresetData gameData)
        {
            // Keeps the given instance rather than a copy, which is how DeepClone hands over the
            // clone it builds.
            configs = gameData;
        }

        /// <exception cref="JsonParseException"></exception>
        public string ConfigToJsonString()
        {
            lock (configs)
            {
                try
                {
                    return JsonConvert.SerializeObject(configs.data, Formatting.Indented);
                }
                catch (Exception err)
                {
                    throw new JsonParseException($"GameConfigModel creating: {err}");
                }
            }
        }

        public string[] GetCategories()
        {
            lock (configs)
            {
                return configs.data.Keys.ToArray();
            }
        }

        public int GetEventCost(string categoryID, string eventID)
        {
            lock (configs)
            {
                // Any miss returns -42: a null or unknown category, a null category map, or an
                // unknown event. For example, an existing category without eventID still gives
                // -42.
                if (categoryID == null || !configs.data.ContainsKey(categoryID))
                {
                    return UNFOUND_EVENT_CONST;
                }

                Dictionary<string, int> category = configs.data[categoryID];
                if (category == null)
                {
                    return UNFOUND_EVENT_CONST;
                }
                return category.ContainsKey(eventID) ? category[eventID] : UNFOUND_EVENT_CONST;
            }
        }

        public int GetEventCost(string eventID)
        {
            lock (configs)
            {
                // Scans categories in dictionary order and returns the first match, so an event id
                // present in two categories gives the value from whichever category is enumerated
                // first.
                foreach (var categories in configs.data)
                {
                    foreach (var category in categories.Value)
                    {
                        if (category.Key == eventID)
                        {
                            return category.Value;
                        }
                    }                    
                }
                return UNFOUND_EVENT_CONST;
            }
        }

        public void SetEventCost(string categoryID, string eventID, int cost)
        {
            SetEventCost(categoryID, eventID, cost, false);
        }

        public void SetEventCost(string categoryID, string eventID, int cost, bool isForceCreateMissed)
        {
            lock (configs)
            {
                if (categoryID == null) return;
                // A missing or null category is created only when isForceCreateMissed is set.
                // Otherwise the call does nothing, which is what the three-argument overload
                // always does.
                if (!configs.data.ContainsKey(categoryID) || configs.data[categoryID] == null)
                {
                    if (!isForceCreateMissed) return;
                    configs.data[categoryID] = new Dictionary<string, int>();
                }
                configs.data[categoryID][eventID] = cost;
            }
        }

        public Dictionary<string, int> GetEvents(string categoryID)
        {
            lock (configs)
            {
                if (categoryID != null && configs.data.ContainsKey(categoryID))
                {
                    // Returns the stored inner map itself, so changes to it change this config. A
                    // missing or null category yields a new empty map that is not linked to the
                    // config.
                    return configs.data[categoryID] ?? new Dictionary<string, int>();
                }
                return new Dictionary<string, int>();
            }
        }

        public List<string> GetAllEvents()
        {
            lock (configs)
            {
                List<string> result = new List<string>();
                foreach (string categoryID in configs.data.Keys)
                {
                    // GetEvents re-enters the lock already held here.
                    var events = GetEvents(categoryID);
                    // Ids repeat if the same event appears in several categories.
                    result.AddRange(events.Keys);
                }
                return result;
            }
        }

        public string FindCategoryIdByEventId(string eventID)
        {
            if (eventID == null)
            {
                // find_error is the same value returned when no category holds the event.
                return "find_error";
            }

            lock (configs)
            {
                foreach (string categoryID in configs.data.Keys)
                {
                    var events = GetEvents(categoryID);
                    if (events.ContainsKey(eventID))
                    {
                        return categoryID;
                    }
                }
                return "find_error";
            }
        }

        public IGameConfig DeepClone()
        {
            lock (configs)
            {
                return new GameConfig(configs.DeepClone());
            }
        }

        public void RemoveCategory(string categoryID)
        {
            lock (configs)
            {
                if (categoryID != null && 
                    configs.data != null)
                {
                    // Removing an absent key does nothing.
                    configs.data.Remove(categoryID);
                }
            }
        }

        public void RemoveEvent(string categoryID, string eventID)
        {
            if (categoryID == null ||
                eventID == null ||
                configs.data == null)
            {
                return;
            }

            // Removal works through the live map returned by GetEvents; for an unknown category it
            // acts on a fresh empty map and changes nothing.
            var events = GetEvents(categoryID);
            lock (configs)
            {
                events.Remove(eventID);
            }
        }
    }
}
