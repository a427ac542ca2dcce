/*
 * View-model contract for preset management, split into three blocks: selecting, creating and
 * editing. Each block has its own visibility flag, item list and selected preset. Five commands
 * handle create, save and delete, plus a cancel for creating and one for editing. The string
 * properties supply the block titles, prompts, button captions and disclaimer text. Among the
 * visibility flags, only IsShown_DeletePresetBtn is settable.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace InteractiveGameClientWPF.Feature
{
    public interface IPresetVM
    {
        ICommand CmdCreatePreset { get; }
        ICommand CmdCancelCreatePreset { get; }
        ICommand CmdSaveEditPreset { get; }
        ICommand CmdCancelEditPreset { get; }
        ICommand CmdDeletePreset { get; }

        string PresetBlockTitle { get; }
        string EnterPresetNameText { get; }
        string SelectBasePresetText { get; }
        string SelectEditPresetText { get; }
        string DeletePresetText { get; }
        string EditPresetNameText { get; }

        string CommonCreateBtn { get; }
        string CommonSaveBtn { get; }
        string CommonCancelBtn { get; }
        string CommonDeleteBtn { get; }
        string DisclaimerText { get; }

        ObservableCollection<IEventPresetItem> AvailablePresetList { get; }
        ObservableCollection<IEventPresetItem> BasePresetList_CreateBlock { get; }
        ObservableCollection<IEventPresetItem> PresetList_EditBlock { get; }

        /// <summary>
        /// The lists hold IEventPresetItem, but the three selections are typed as
        /// EventPresetDataContainer, so a selection is not declared as a list element.
        /// </summary>
        EventPresetDataContainer SelectedPreset { get; set; }
        EventPresetDataContainer SelectedBasePreset { get; set; }
        EventPresetDataContainer SelectedEditPreset { get; set; }

        bool IsValidNameEntered { get; }
        string EnteredPresetName { get; }

        bool IsShown_SelectingPresetBlock { get; }
        bool IsShown_CreatePresetBlock { get; }
        bool IsShown_EditPresetBlock { get; }
        bool IsShown_DeletePresetBtn { get; set; }
        bool IsDisclaimerShown { get; }
    }
}
