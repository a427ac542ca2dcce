/*
 * Builds the list of cost presets for one game, to be sent out or parsed back from JSON. The
 * public constructor starts from four built-in presets. If the game id names a known game, it
 * appends that game's custom presets for the currently selected game mode, then an optional debug
 * preset. Because every step runs inside one try block, a failure part-way leaves whatever presets
 * were added so far.
 */
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Utility;
using StreamerConfigUtility.Interfaces;
using System;
using System.Collections.Generic;

namespace InteractiveGameClientWPF.Service.ExternalEvents.Data
{
    class CostPresetListAnyGame : BaseEventTwoWay<CostPresetListAnyGame.CostPresetListData>, IExternalEventDataToSend
    {
        public const string EVENT_ID = "cost_preset_list_by_game_id";

        /// <summary>
        /// Leaves data null, so GenerateCostPresetListFromJSON can fill it purely from JSON without
        /// building the defaults.
        /// </summary>
        protected CostPresetListAnyGame() { }

        public CostPresetListAnyGame(string gameId) : base()
        {
            try
            {
                data = new CostPresetListData();
                data.gameId = gameId;
                data.presets = GetDefaultPresets();
                // Parsing ignores case, so "Foo" and "foo" both match. An unknown id returns early
                // with only the four defaults, while data.gameId still holds the raw string.
                if (!Enum.TryParse(gameId, true, out GameNames selectedGameId))
                {
                    HelperLog.LogWithConsole("CostPresetListAnyGame->ctor, doen't found: " + gameId);
                    return;
                }
                List<PresetItem> customPresets = GetCustomPresets(selectedGameId);
                data.presets.AddRange(customPresets);
                // When the debug setting is on, the test preset always goes last, after the custom
                // presets.
                if (DebugSettingsFactory.GetSettings().ShowDebugCosts)
                {
                    data.presets.Add(new PresetItem()
                    {
                        id = "test",
                        name = "TEST"
                    });
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole(string.Format("CostPresetListAnyGame->ctor, error: {0}", ex));
            }
        }

        /// <summary>
        /// If deserialization fails, the error is logged and data stays null, so ToJSON on the
        /// result returns an empty string.
        /// </summary>
        public static CostPresetListAnyGame GenerateCostPresetListFromJSON(string data) 
        {
            CostPresetListAnyGame costPresetList = new CostPresetListAnyGame();
            costPresetList.InitFromJSON(data);
            return costPresetList;
        }

        /// <summary>
        /// Order is fixed as low, normal, average, high. Names come from the current language
        /// strings, so the same ids can carry different names.
        /// </summary>
        protected List<PresetItem> GetDefaultPresets()
        {
            return new List<PresetItem>(4)
            {
                new PresetItem()
                {
                    id = "low",
                    name = Lang.Instance.PresetLowName.Trans
                },
                new PresetItem()
                {
                    id = "normal",
                    name = Lang.Instance.PresetNormalName.Trans
                },
                new PresetItem()
                {
                    id = "average",
                    name = Lang.Instance.PresetAverageName.Trans
                },
                new PresetItem()
                {
                    id = "high",
                    name = Lang.Instance.PresetHighName.Trans
                }
            };
        }

        /// <summary>
        /// Each custom preset's file name becomes its id and its display name becomes its name. A
        /// null or empty list from the preset service yields an empty list, because null &gt; 0 is
        /// false.
        /// </summary>
        protected List<PresetItem> GetCustomPresets(GameNames gameId)
        {
            List<PresetItem> list = new List<PresetItem>();
            IStreamerCostPresetsService presetService = ServiceProvider.GetInstance().GetCostsPresetService();
            string selectedGameMode = GameInfoProvider.GetInstance().GetGameInfo(gameId).GetSelectedModeId();
            var customList = presetService.GetCustomGamePresetList(gameId.ToString(), selectedGameMode);
            if(customList?.Count > 0)
            {
                foreach(var preset in customList)
                {
                    list.Add(new PresetItem() 
                    { 
                        id = preset.PresetFileName,
                        name = preset.PresetName
                    });
                }
            }
            return list;
        }

        public class CostPresetListData
        {
            public string gameId;
            public List<PresetItem> presets;
        }

        public class PresetItem
        {
            public string id;
            public string name;
        }
    }
}
