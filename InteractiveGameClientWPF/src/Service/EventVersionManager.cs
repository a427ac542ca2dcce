/*
 * Decides which game events are turned off for a given game version, using a JSON file read once
 * when the service is created. EventVersionStorage holds a nested game → version → event lookup,
 * and IsEnabledEvent consults it. GetEnabledEvents applies the lookup to a copy of a game config
 * by setting the cost of each disabled event to -1.
 */
using HelperIO;
using Newtonsoft.Json;
using StreamerConfigUtility.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;

namespace InteractiveGameClientWPF.Service
{
    public class GameVersion
    {
        public Dictionary<string, EventVersion> Events { get; set; }
    }

    public class EventVersion
    {
        public bool IsDisabled { get; set; }
    }

    public class EventVersionStorage
    {
        public Dictionary<string, Dictionary<string, GameVersion>> Games { get; set; }

        /// <summary>
        /// Returns null as soon as any argument, or any level along game, version and event ID, is
        /// missing, so callers can treat null as "no entry".
        /// </summary>
        public EventVersion GetEventVersion(string game, string version, string eventId)
        {
            if (game == null || version == null || eventId == null || Games == null || !Games.ContainsKey(game))
            {
                return null;
            }
            var versions = Games[game];
            if (versions == null || !versions.ContainsKey(version))
            {
                return null;
            }
            var events = versions[version]?.Events;
            if (events == null || !events.ContainsKey(eventId))
            {
                return null;
            }
            return events[eventId];
        }
    }

    public class EventVersionService : IEventVersionService
    {
        protected EventVersionStorage eventVersions;

        /// <summary>
        /// A missing file, read error or JSON that deserializes to null leaves an empty storage
        /// instead of throwing, which makes every event count as enabled.
        /// </summary>
        public EventVersionService()
        {
            try
            {
                var pathFile = HelperUpdater.GetAppPath(HelperUpdater.NameDataFolder, "event_versions.json");
                if (File.Exists(pathFile))
                {
                    using (var streamReader = new StreamReader(pathFile))
                    {
                        var jsonData = streamReader.ReadToEnd();
                        eventVersions = JsonConvert.DeserializeObject<EventVersionStorage>(jsonData);
                    }
                }
                else
                {
                    HelperLog.LogWithConsole($"EventVersionManager can't find {pathFile}");
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"EventVersionManager init error: {e}");
            }

            if (eventVersions == null)
            {
                eventVersions = new EventVersionStorage();
            }
        }

        public IGameConfig GetEnabledEvents(string game, string version, IGameConfig gameConfig)
        {
            try
            {
                // Changes go to a deep clone, so the passed-in config is not modified; categories
                // and events are still read from the original.
                var result = gameConfig.DeepClone();
                var categories = gameConfig.GetCategories();
                foreach (var curCategory in categories)
                {
                    var events = gameConfig.GetEvents(curCategory);
                    foreach (var curEvent in events)
                    {
                        if (!IsEnabledEvent(game, version, curEvent.Key))
                        {
                            result.SetEventCost(curCategory, curEvent.Key, -1);
                        }
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"EventVersionManager->GetValidEvents for {game} {version}, error: {e}");
                // On any error the original, unfiltered config is returned.
                return gameConfig;
            }
        }

        public bool IsEnabledEvent(string game, string version, string eventId)
        {
            try
            {
                var curEvent = eventVersions?.GetEventVersion(game, version, eventId);
                // Only an explicit IsDisabled of true disables an event; an event with no entry,
                // or an unknown game or version, counts as enabled.
                return curEvent?.IsDisabled != true;
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"EventVersionManager->IsValidEvent for {game} {version} {eventId}, error: {e}");
                // An unexpected error reports the event as disabled.
                return false;
            }
        }
    }
}
