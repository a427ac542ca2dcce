/*
 * Builds the cost preset list sent under the cost_preset_list event for the game whose session is
 * running. All the work happens in the constructor. It checks the session, then fills presets with
 * four built-in entries, then the custom presets saved for the game's selected mode, then a test
 * entry when the debug cost setting is on. The inherited ToJSON then serializes that list. Nothing
 * here throws to the caller, since failures are logged.
 */
using System.Collections.Generic;
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Utility;
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Service.ExternalEvents.Data
{
    class CostPresetListActiveGame : BaseEventToSend, IExternalEventDataToSend
    {
        public const string EVENT_ID = "cost_preset_list";
        /// <summary>
        /// Stays null when the session is stopped or an error occurs before it is assigned, and
        /// then serializes as null.
        /// </summary>
        [JsonProperty] protected List<PresetItem> presets;

        public CostPresetListActiveGame()
        {
            try
            {
                IGameSession gameSessionService = ServiceProvider.GetInstance().GetGameSessionService();
                if (!gameSessionService.IsSessionStarted)
                {
                    HelperLog.LogWithConsole("CostPresetListActiveGame->ctor, warning: session is stopped. Sending event canceled");
                    return;
                }

                GameNames session = gameSessionService.CurrentSessionGame;
                presets = GetDefaultPresets();
                List<PresetItem> presetItems = GetCustomPresets(session);
                presets.AddRange(presetItems);
                // Appended after the defaults and custom presets, so when present it ends the
                // list.
                if (DebugSettingsFactory.GetSettings().ShowDebugCosts)
                {
                    presets.Add(new PresetItem { id = "test", name = "TEST"});
                }
            }
            catch (System.Exception e)
            {
                HelperLog.LogWithConsole($"CostPresetListActiveGame->ctor, error: {e}");
            }
        }

        protected List<PresetItem> GetDefaultPresets()
        {
            return new List<PresetItem>(4)
            {
                new PresetItem
                {
                    id = "low",
                    name = Lang.Instance.PresetLowName.Trans
                },
                new PresetItem
                {
                    id = "normal",
                    name = Lang.Instance.PresetNormalName.Trans
                },
                new PresetItem
                {
                    id = "average",
                    name = Lang.Instance.PresetAverageName.Trans
                },
                new PresetItem
                {
                    id = "high",
                    name = Lang.Instance.PresetHighName.Trans
                }
            };
        }

        /// <summary>
        /// Maps each saved preset for the game and its currently selected mode to an id/name pair,
        /// using the preset file name as the id; a null or empty saved list gives an empty result.
        /// </summary>
        protected List<PresetItem> GetCustomPresets(GameNames gameId)
        {
            List<PresetItem> items = new List<PresetItem>();
            var presetsService = ServiceProvider.GetInstance().GetCostsPresetService();
            string modeId = GameInfoProvider.GetInstance().GetGameInfo(gameId).GetSelectedModeId();
            var customPresets = presetsService.GetCustomGamePresetList(gameId.ToString(), modeId);
            if (customPresets?.Count > 0)
            {
                foreach (var item in customPresets)
                {
                    items.Add(new PresetItem
                    {
                        id = item.PresetFileName,
                        name = item.PresetName
                    });
                }
            }

            return items;
        }

        protected class PresetItem
        {
            public string id;
            public string name;
        }
    }
}
