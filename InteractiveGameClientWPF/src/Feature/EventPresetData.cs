/*
 * Lets the user pick, create, rename and delete event-type presets for one game, and applies a
 * preset to a game config by blocking and unblocking events. EventTypePresetVM fills the base
 * preset view model's hooks by calling the event-type preset service and turning its records into
 * EventPresetDataContainer items. It keeps an EventTypePresetModel whose selected ID mirrors
 * SelectedEventTypePreset in the game's common settings. ApplyEventTypePreset returns a deep clone
 * of the config in which events the preset disables get cost -1, with their old cost parked in a
 * disabled-costs file. Enabled events still at -1 get a cost read back from that file.
 */
using HelperIO;
using StreamerConfigUtility.Data;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using StreamerConfigUtility.Interfaces;
using System;
using System.Collections.Generic;

namespace InteractiveGameClientWPF.Feature
{
    public class EventTypePresetVM : PresetVM
    {
        /// <summary>
        /// Category ID that the service receives for every preset created through this view model.
        /// </summary>
        private const string CUSTOM_PRESET_CATEGORY_ID = "custom";

        private readonly EventTypePresetModel model;
        public EventTypePresetModel Model => model;

        public EventTypePresetVM(GameNames gameEnumID) : base(gameEnumID)
        {
            model = new EventTypePresetModel(gameEnumID);
        }

        protected override string PresetBlockTitleTextGenerator()
        {
            return Lang.Instance.PresetEventTypeBlockTitle.Trans;
        }

        protected override string CreateCustomPresetAction(string presetName, string basePresetID)
        {
            // The new preset is selected at once, so the model and the stored settings both point
            // at it before the ID goes back to the base class.
            var newPresetID = ServiceProvider.GetInstance().GetEventTypePresetService().CreateCustomPreset(gameID, presetName, basePresetID, CUSTOM_PRESET_CATEGORY_ID);
            ChangeStoredSelectedPreset(newPresetID);
            return newPresetID;
        }

        public override bool ChangeStoredSelectedPreset(string selectedPresetID)
        {
            // Runs before the game-info lookup, so the model's selection (which writes and saves
            // the settings itself) changes even when this method then returns false.
            model.SelectPreset(selectedPresetID);
            if (!GetGameInfo(out var gameInfo, nameof(ChangeStoredSelectedPreset)))
            {
                return false;
            }
            gameInfo.GetCommonGameSettings().SelectedEventTypePreset = selectedPresetID;
            if (gameInfo is ISettings s)
            {
                s.Save();
            }
            return true;
        }

        protected override void SaveEditPresetAction()
        {
            // With no preset selected for editing, a null ID reaches the rename call.
            ServiceProvider.GetInstance().GetEventTypePresetService().RenameCustomPreset(SelectedEditPreset?.ID, EnteredPresetName);
        }

        protected override string GetDisclaimer()
        {
            var id = SelectedPreset?.ID;
            // No selection or a blank ID gives an empty disclaimer without asking Lang.
            if (string.IsNullOrWhiteSpace(id))
            {
                return "";
            }
            return Lang.Instance.SafeGetEventTypeDisclaimers(id);
        }

        protected override List<IEventPresetItem> GetDefaultPresetList()
        {
            var presets = new List<IEventPresetItem>();
            var dbPresets = ServiceProvider.GetInstance().GetEventTypePresetService().GetDefaultPresetList(gameID);
            // A null or empty service result gives an empty list, never null.
            if (dbPresets == null || dbPresets.Count == 0)
            {
                return presets;
            }
            dbPresets.ForEach(preset =>
            {
                // The preset's file name becomes the item ID, which is the ID later passed to the
                // service's create, rename, delete and GetPreset calls.
                presets.Add(new EventPresetDataContainer()
                {
                    ID = preset.PresetFileName,
                    Text = preset.PresetName,
                    CategoryID = preset.PresetCategoryID
                });
            });
            return presets;
        }

        protected override List<IEventPresetItem> GetCustomPresetList()
        {
            var presets = new List<IEventPresetItem>();
            var dbPresets = ServiceProvider.GetInstance().GetEventTypePresetService().GetCustomPresetList(gameID);
            if (dbPresets == null || dbPresets.Count == 0)
            {
                return presets;
            }
            dbPresets.ForEach(preset =>
            {
                presets.Add(new EventPresetDataContainer()
                {
                    ID = preset.PresetFileName,
                    Text = preset.PresetName,
                    CategoryID = preset.PresetCategoryID
                });
            });
            return presets;
        }

        public override void InitSelectedPreset()
        {
            // Skips when the base class's isInitiated flag is set; otherwise the preset ID stored
            // in common settings is handed to the base class's ChangeSelectedPreset.
            if (isInitiated)
            {
                return;
            }
            if (GetGameInfo(out var gameInfo, nameof(InitSelectedPreset)))
            {
                ChangeSelectedPreset(gameInfo.GetCommonGameSettings().SelectedEventTypePreset, false);
            }
        }

        protected override void DeletePresetAction()
        {
            ServiceProvider.GetInstance().GetEventTypePresetService().DeleteCustomPreset(SelectedEditPreset?.ID);
            // After the service deletes the preset, the same item is dropped from all three UI
            // lists so none of them still offers it.
            AvailablePresetList.Remove(SelectedEditPreset);
            BasePresetList_CreateBlock.Remove(SelectedEditPreset);
            PresetList_EditBlock.Remove(SelectedEditPreset);
        }
    }

    /// <summary>
    /// Holds the selected event-type preset ID for one game and answers per-event enable questions
    /// from that preset.
    /// </summary>
    public class EventTypePresetModel
    {
        private readonly GameNames gameEnumID;
        private string selectedPresetID;

        public EventTypePresetModel(GameNames gameEnumID)
        {
            this.gameEnumID = gameEnumID;
        }

        public void SelectPreset(string presetID, bool isSaveChangesToConfigFile = true)
        {
            // A null or empty ID is logged and ignored, so the previous selection and settings
            // stay as they were.
            if (string.IsNullOrEmpty(presetID))
            {
                HelperLog.Log($"EventTypePresetsModel->SelectPreset->{gameEnumID} warn: invalid preset ID");
                return;
            }

            selectedPresetID = presetID;
            IGameInfo gi = GameInfoProvider.GetInstance().GetGameInfo(gameEnumID);
            gi.GetCommonGameSettings().SelectedEventTypePreset = selectedPresetID;
            // Passing false leaves the settings change in memory only, with no Save.
            if (isSaveChangesToConfigFile)
            {
                if (gi is ISettings s)
                {
                    s.Save();
                }
            }
        }

        /// <summary>
        /// Reads the stored ID into the model without writing anything back.
        /// </summary>
        public void LoadPresetFromSettings()
        {
            IGameInfo gi = GameInfoProvider.GetInstance().GetGameInfo(gameEnumID);
            selectedPresetID = gi.GetCommonGameSettings().SelectedEventTypePreset;
        }

        /// <summary>
        /// An empty event ID, or a selected ID the service cannot resolve, counts as disabled.
        /// </summary>
        public bool IsEventEnabled(string eventID)
        {
            if (string.IsNullOrEmpty(eventID))
            {
                return false;
            }
            IEventTypeConfig eventTypePresetConfig = ServiceProvider.GetInstance().GetEventTypePresetService().GetPreset(selectedPresetID);
            if (eventTypePresetConfig == null)
            {
                HelperLog.Log($"EventTypePresetsModel->IsEventEnabled->{gameEnumID} warn: can't find preset {selectedPresetID}");
                return false;
            }
            return eventTypePresetConfig.GetEventEnableStatus(eventID);
        }

        public IGameConfig ApplyEventTypePreset(IGameConfig config, string targetPresetID, bool isUpdateDisabledCostsFile)
        {
            // The model's own selected ID decides which events are enabled; targetPresetID only
            // names the disabled-costs file.
            return ApplyEventTypePreset(config, targetPresetID, isUpdateDisabledCostsFile, selectedPresetID);
        }

        public IGameConfig ApplyEventTypePreset(IGameConfig config, string targetPresetID, bool isUpdateDisabledCostsFile, string targetEventTypeID)
        {
            try
            {
                IStreamerCostPresetsService costPresetService = ServiceProvider.GetInstance().GetCostsPresetService();
                IEventTypeConfig eventTypePresetConfig = ServiceProvider.GetInstance().GetEventTypePresetService().GetPreset(targetEventTypeID);

                // Costs are read from the original config and written to the clone, so the
                // caller's config is never changed on the success path.
                IGameConfig resultConfig = config.DeepClone();

                // preset not loaded
                if (eventTypePresetConfig == null)
                {
                    // No preset for targetEventTypeID gives an unchanged clone.
                    return resultConfig;
                }

                IGameInfo gi = GameInfoProvider.GetInstance().GetGameInfo(gameEnumID);
                // The disabled-costs file depends on the game, its selected mode and
                // targetPresetID, so each combination keeps its own parked costs.
                string otherCostFileName = costPresetService.GetDisabledCostFileName(gameEnumID, gi.GetSelectedModeId(), targetPresetID);

                foreach (string category in config.GetCategories())
                {
                    foreach (KeyValuePair<string, int> iter in config.GetEvents(category))
                    {
                        string eventKey = iter.Key;
                        int eventCost = iter.Value;

                        // Example: an event with cost 30 that the preset disables gets -1 in the
                        // clone and, when the flag is set, 30 is saved; once a preset enables it
                        // again, its -1 is replaced by the saved cost.
                        if (eventTypePresetConfig.GetEventEnableStatus(eventKey))
                        {
                            // un-block event
                            if (eventCost == -1)
                            {
                                eventCost = costPresetService.GetDisabledEventCustomCost(category, eventKey, otherCostFileName);
                                resultConfig.SetEventCost(category, eventKey, eventCost);
                            }
                        }
                        else
                        {
                            // block event
                            resultConfig.SetEventCost(category, eventKey, -1);

                            // Already-blocked events (-1) are skipped so the -1 marker never
                            // overwrites a saved real cost.
                            if (isUpdateDisabledCostsFile && eventCost != -1)
                            {
                                // save old cost
                                costPresetService.SetDisabledEventCustomCost(category, eventKey, eventCost, otherCostFileName);
                            }
                        }
                    }
                }

                return resultConfig;
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"EventTypePresetsModel->ApplyEventTypePreset for {gameEnumID}, error: {e}");
                // Any exception hands back the original config object, not a clone.
                return config;
            }
        }
    }
}
