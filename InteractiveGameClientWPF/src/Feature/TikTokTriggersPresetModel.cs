/*
 * Contains an empty model class and a view model that implements IPresetVM with fixed texts, flags
 * and three sample presets, with no services, callbacks or list building. Its commands and the
 * three lists are get-only properties that are never assigned, so they stay null.
 */
using System.Windows.Input;
using System.Collections.ObjectModel;
using StreamerConfigUtility.Data;
using InteractiveGameClientWPF.Feature;

namespace InteractiveGameClientWPF.Feature
{
    public class TikTokTriggersPresetModel
    {

    }

    /// <summary>
    /// Every value is a constant or a plain auto-property, so bindings see a static layout: the
    /// selecting block shown, the create and edit blocks hidden, and the disclaimer visible.
    /// </summary>
    public class DesignTikTokTriggersPresetVM : IPresetVM
    {

        #region Commands

        public ICommand CmdCreatePreset { get; }

        public ICommand CmdCancelCreatePreset { get; }

        public ICommand CmdSaveEditPreset { get; }

        public ICommand CmdCancelEditPreset { get; }

        public ICommand CmdDeletePreset { get; }

        #endregion Commands

        #region Translatoins

        public string PresetBlockTitle => "Preset title";

        public string EnterPresetNameText => "enter preset name";

        public string SelectBasePresetText => "select_base_preset";

        public string SelectEditPresetText => "select_edit_preset";

        public string DeletePresetText => "delete_text";

        public string EditPresetNameText => "edit_text";

        public string CommonCreateBtn => "create_btn";

        public string CommonSaveBtn => "save_btn";

        public string CommonCancelBtn => "cancel_btn";

        public string CommonDeleteBtn => "delete_btn";
        #endregion Translatoins

        #region DataProperties
        public ObservableCollection<IEventPresetItem> AvailablePresetList { get; }

        public ObservableCollection<IEventPresetItem> BasePresetList_CreateBlock { get; }

        public ObservableCollection<IEventPresetItem> PresetList_EditBlock { get; }

        public bool IsValidNameEntered => true;

        public string EnteredPresetName => "new preset name";

        public bool IsShown_SelectingPresetBlock => true;

        public bool IsShown_CreatePresetBlock => false;

        public bool IsShown_EditPresetBlock => false;

        public bool IsShown_DeletePresetBtn { get; set; }

        public bool IsDisclaimerShown => true;

        public string DisclaimerText => "disclaimer text";

        /// <summary>
        /// The three selections are distinct, non-operation objects with public setters, so a
        /// binding can replace them without triggering any other property change.
        /// </summary>
        public EventPresetDataContainer SelectedPreset { get; set; } = new EventPresetDataContainer
        {
            ID = "test_preset_id",
            Text = "preset text",
            isOperation = false
        };

        public EventPresetDataContainer SelectedBasePreset { get; set; } = new EventPresetDataContainer
        {
            ID = "create_test_preset_id",
            Text = "create preset text",
            isOperation = false
        };

        public EventPresetDataContainer SelectedEditPreset { get; set; } = new EventPresetDataContainer
        {
            ID = "edit_test_preset_id",
            Text = "edit preset text",
            isOperation = false
        };

        #endregion DataProperties
    }
}
