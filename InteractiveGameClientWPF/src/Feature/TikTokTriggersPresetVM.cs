/*
 * A preset selector for TikTok trigger presets. It combines built-in, debug and user-created
 * presets, and keeps the chosen preset ID in the game's common settings. Create, rename and delete
 * go through the TikTok preset service. Each one saves the preset data to the TikTok config
 * folder. Create also copies the base preset's file under the new file name.
 */
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InteractiveGameClientWPF.Feature
{
    public class TikTokTriggersPresetVM : PresetVM
    {
        public TikTokTriggersPresetVM(HelperIO.GameNames gameEnumID) : base(gameEnumID)
        {

        }

        public override bool ChangeStoredSelectedPreset(string selectedPresetID)
        {
            // Returns false without saving when the game info cannot be obtained.
            if (!GetGameInfo(out var gameInfo, nameof(ChangeStoredSelectedPreset))) return false;

            gameInfo.GetCommonGameSettings().SelectedTikTokTriggersPreset = selectedPresetID;

            ((gameInfo as ISettings))?.Save();
            return true;
        }

        public override void InitSelectedPreset()
        {
            // Runs once. After that, the stored selection is not read again.
            if (isInitiated) return;

            if (GetGameInfo(out var gameInfo, nameof(InitSelectedPreset)))
            {
                // saveToStorage is false because the value was just read from storage and does not
                // need writing back.
                ChangeSelectedPreset(gameInfo.GetCommonGameSettings().SelectedTikTokTriggersPreset, saveToStorage: false);
            }
        }

        protected override void SelectDefaultPreset()
        {
            // Looks for the built-in "common" entry and skips operation items. If there is none,
            // it falls back to the first available preset.
            var defaultPresetItem = AvailablePresetList.FirstOrDefault(item =>
            {
                if (!(item is EventPresetDataContainer dataContainer) ||
                    dataContainer.isOperation) return false;

                return dataContainer.ID == "common";
            });

            SelectedPreset = defaultPresetItem as EventPresetDataContainer ?? GetFirstAvailablePreset();
        }

        protected override List<IEventPresetItem> GetDefaultPresetList()
        {
            return
            [
                new EventPresetDataContainer
                {
                    // "common" is the ID that SelectDefaultPreset looks for.
                    ID = "common",
                    Text = Lang.Instance.PresetCommonName.Trans,
                    CategoryID = DEFAULT_CATEGORY_ID
                },
                new EventPresetDataContainer
                {
                    ID = "blank",
                    Text = Lang.Instance.PresetBlankName.Trans,
                    CategoryID = DEFAULT_CATEGORY_ID
                }
            ];
        }

        protected override List<IEventPresetItem> GetDefaultDebugPresetList()
        {
            // The TEST entry and its separator appear only when debug costs are shown. Otherwise
            // the list is empty.
            if (DebugSettingsFactory.GetSettings().ShowDebugCosts)
                return
                [
                    new EventPresetSeparator(TEST_CATEGORY_ID),
                    new EventPresetDataContainer
                    {
                        ID = TEST_CATEGORY_ID,
                        Text = "TEST"
                    }
                ];

            return [];
        }

        protected override List<IEventPresetItem> GetCustomPresetList()
        {
            var customPresetList = new List<IEventPresetItem>();
            var customPresets = ServiceProvider.GetInstance().GetTikTokPresetService().GetPresetListCopyByGame(gameID);
            // A null or empty result from the preset service gives an empty list.
            if (customPresets == null || customPresets.Count() == 0) return customPresetList;

            foreach (var preset in customPresets)
            {
                // The preset's file name becomes the item ID. Edit and delete later pass this ID
                // back to the service.
                customPresetList.Add(new EventPresetDataContainer
                {
                    ID = preset.PresetFileName,
                    Text = preset.PresetName
                });
            }
            return customPresetList;
        }

        protected override string CreateCustomPresetAction(string presetName, string basePresetID)
        {
            var presetService = ServiceProvider.GetInstance().GetTikTokPresetService();
            // The preset record is saved before its file is copied from basePresetID. The new
            // preset is then stored as selected and its file name is returned as the ID.
            var presetFilename = presetService.GetNextGamePresetFileName();
            presetService.AddPreset(new StreamerConfigUtility.Data.GamePreset
            {
                GameID = gameID,
                PresetFileName = presetFilename,
                PresetName = presetName
            });
            presetService.SaveGamePresetData(TikTokConfigModel.ConfigFolder);

            GameInfoProvider.GetInstance().GetTikTokConfigModel(gameEnumID, true)?.CopyPresetFile(basePresetID, presetFilename);

            ChangeStoredSelectedPreset(presetFilename);

            return presetFilename;
        }

        protected override void SaveEditPresetAction()
        {
            var presetService = ServiceProvider.GetInstance().GetTikTokPresetService();
            var selectedPresetFn = SelectedEditPreset?.ID;
            // Renames by the selected edit preset's file name. If nothing is selected, a null ID
            // is passed.
            presetService.RenamePreset(selectedPresetFn, EnteredPresetName);
            presetService.SaveGamePresetData(TikTokConfigModel.ConfigFolder);
        }

        protected override void DeletePresetAction()
        {
            var presetService = ServiceProvider.GetInstance().GetTikTokPresetService();
            var selectedPresetFn = SelectedEditPreset?.ID;
            var configDir = TikTokConfigModel.ConfigFolder;

            presetService.RemovePreset(selectedPresetFn, configDir, "", true);
            presetService.SaveGamePresetData(configDir);

            // After the service removal and save, the same item is removed from all three lists,
            // so no list keeps showing the deleted preset.
            AvailablePresetList.Remove(SelectedEditPreset);
            BasePresetList_CreateBlock.Remove(SelectedEditPreset);
            PresetList_EditBlock.Remove(SelectedEditPreset);
        }
    }
}
