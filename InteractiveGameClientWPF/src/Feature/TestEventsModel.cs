/*
 * Builds the category and event list shown in the test events dialog for one game. LoadEvents
 * takes the game's average cost preset for the selected mode and filters each category's events by
 * the event type preset, or the cost preset, and by game version. It then refills the observable
 * collection sorted by category text. TestEventsParameters holds the dialog options and their
 * defaults.
 */
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using StreamerConfigUtility.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// params for object of TestEventsModel
    /// </summary>
    public class TestEventsParameters
    {
        /// <summary>
        /// property, name of sender who want to send events by test dialog
        /// </summary>
        public string TestUsername { get; set; } = DEFAULT_TEST_USERNAME;

        /// <summary>
        /// property, delay before activate event on mod side
        /// </summary>
        public int DelayBeforeActivation { get; set; }

        /// <summary>
        /// property, mean all existed event in mod with any custom presets. <br/>
        /// If false - will be shown only enabled events by preset.
        /// </summary>
        public bool ShowDisabledEvents { get; set; }

        /// <summary>
        /// TestUsername starts from this value. The other two properties start at the type defaults
        /// 0 and false, which equal the constants below.
        /// </summary>
        public const string DEFAULT_TEST_USERNAME = "TestTricks";

        public const int DEFAULT_DELAY_BEFORE_ACTIVATION = 0;

        public const bool DEFAULT_SHOW_DISABLED_EVENTS = false;
    }

    /// <summary>
    /// This object provide data for visualisation in test event dialog. Contains events from mod only used preset.
    /// </summary>
    public class TestEventsModel
    {
        public TestEventsModel()
        {
            HelperLog.LogConsole("TestEventsModel ctor");
        }

        /// <summary>
        /// Always returns the same collection instance. LoadEvents clears and refills it, so
        /// existing bindings stay attached.
        /// </summary>
        public ObservableCollection<ConfigDataContainer> EventCategoies
        {
            get
            {
                return eventsList;
            }
        }

        private readonly ObservableCollection<ConfigDataContainer> eventsList = new ObservableCollection<ConfigDataContainer>();

        #region Filter

        /// <summary>
        /// Decision order: a type preset model decides alone if present. Otherwise a cost of -1 in
        /// the current preset hides the event. With neither, the event is hidden.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool IsEventShown(
            EventTypePresetModel typePresetsModel,
            IGameConfig config,
            string eventID)
        {
            if (typePresetsModel != null)
            {
                return typePresetsModel.IsEventEnabled(eventID);
            }

            // Old behaviour for any situations when EventTypePresetsModel doesn't work
            if (config == null)
            {
                return false;
            }

            // in event-cost-preset -1 mean disabled event
            return config.GetEventCost(eventID) != -1;
        }

        #endregion Filter

        public void LoadEvents(GameNames gameEnumID, bool showDisabledByPreset)
        {
            try
            {
                // Cleared before any lookups. Items are added only at the end after sorting, so if
                // a lookup throws, the dialog shows an empty list.
                eventsList.Clear();

                var gameName = gameEnumID.ToString();
                var gameProvider = GameInfoProvider.GetInstance();
                var serviceProvider = ServiceProvider.GetInstance();

                var presetService = serviceProvider.GetCostsPresetService();

                var gameVersionId = gameProvider.GetCurrentGameVersionId(gameEnumID);
                var modeID = gameProvider.GetGameInfo(gameEnumID).GetSelectedModeId();

                var eventCostGameConfig = presetService.GetGameAveragePreset(gameName, modeID).DeepClone();

                var eventVersionService = serviceProvider.GetEventVersionService();

                EventTypePresetModel eventTypeModel = gameProvider.GetEventTypeModel(gameEnumID);
                // May be null. IsEventShown then falls back to the cost preset.
                eventTypeModel?.LoadPresetFromSettings();

                IGameConfig currentPreset = gameProvider.GetGameInfo(gameEnumID).GetSelectedPreset();

                List<ConfigDataContainer> eventsListBackup = new List<ConfigDataContainer>();

                foreach (string categoryID in eventCostGameConfig.GetCategories())
                {
                    var eventCounter = new List<EventDataContainer>();

                    var events = eventCostGameConfig.GetEvents(categoryID);

                    foreach (var kv in eventCostGameConfig.GetEvents(categoryID))
                    {
                        var eventID = kv.Key;

                        // showDisabledByPreset bypasses only the preset filter, never the version
                        // check. For example, an event with cost -1 and no type model shows only
                        // with the flag set, and a version-disabled event never shows.
                        if ((showDisabledByPreset || IsEventShown(eventTypeModel, currentPreset, eventID)) &&
                            eventVersionService.IsEnabledEvent(gameName, gameVersionId, eventID))
                        {
                            eventCounter.Add(new EventDataContainer
                            {
                                IsEnabled = true,
                                CategoryID = categoryID,
                                ID = kv.Key,
                                Text = Lang.Instance.SafeGetGameEvent(eventID, gameName, Tools.Error).ToUpperInvariant(),
                                Cost = kv.Value
                            });
                        }
                    }

                    // add category into list
                    eventsListBackup.Add(new ConfigDataContainer
                    {
                        Events = new ObservableCollection<EventDataContainer>(eventCounter),
                        ID = categoryID,
                        Text = Lang.Instance.SafeGetGameCategory(categoryID, gameName),
                    });
                }

                // need sort
                eventsListBackup.Sort((ConfigDataContainer item1, ConfigDataContainer item2) => { return item1.Text.CompareTo(item2.Text); });

                foreach (var e in eventsListBackup)
                {
                    eventsList.Add(e);
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"TestEventsModel, LoadEvents error: {e}");
            }
        }
    }
}
