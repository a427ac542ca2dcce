/*
 * Drives a preset picker for one game. It builds three observable lists from built-in, custom and
 * debug presets, tracks the selected preset, and stores that choice in the game's settings.
 * Operation entries in the main list act as buttons: picking one opens a create or edit block
 * instead of changing the selection, and the previous real preset is kept in
 * selectedPresetBeforeEditing. Each command runs its overridable action, invokes its callback,
 * calls ResetStatus, rebuilds the lists with InternalInitPresets, and then reselects a preset by
 * ID, because the rebuild replaces every item object. OnMenuSelected performs the first build
 * once, and a language change later rebuilds and reselects.
 */
#nullable enable

using StreamerConfigUtility.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using HelperIO;
using InteractiveGameClientWPF.Utility;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Command;
using StreamerConfigUtility.Interfaces;

namespace InteractiveGameClientWPF.Feature
{
    public class PresetVM : IPresetVM, INotifyPropertyChanged
    {
        // fake buttons should be handled in SelectedPreset property
        public const string COMBOBOX_CREATE_BTN_ID = "operation_create";
        public const string COMBOBOX_EDIT_BTN_ID = "operation_edit";
        /// <summary>
        /// Category IDs passed to GetCategoryTranslation for separator titles. DEFAULT and CUSTOM
        /// group the built-in and user presets, while TEST is both a category and the ID of the
        /// debug preset.
        /// </summary>
        public const string OPERATION_CATEGORY_ID = "operation";
        public const string DEFAULT_CATEGORY_ID = "default";
        public const string CUSTOM_CATEGORY_ID = "custom";
        public const string TEST_CATEGORY_ID = "test";

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void RaiseNotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaiseNotifyAllPropertiesChanged()
        {
            // A null property name tells WPF bindings that every property changed, which refreshes
            // all the translated texts at once after a language switch.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        /// <summary>
        /// The main list holds operation entries, custom presets and default presets, each group
        /// led by a separator. The create-block list has custom and default presets but no
        /// operations, and the edit-block list has only custom presets.
        /// </summary>
        public ObservableCollection<IEventPresetItem> AvailablePresetList { get; } = new ObservableCollection<IEventPresetItem>();
        public ObservableCollection<IEventPresetItem> BasePresetList_CreateBlock { get; } = new ObservableCollection<IEventPresetItem>();
        public ObservableCollection<IEventPresetItem> PresetList_EditBlock { get; } = new ObservableCollection<IEventPresetItem>();

        public PresetVM(HelperIO.GameNames gameEnumID)
        {
            this.gameEnumID = gameEnumID;
            this.gameID = gameEnumID.ToString();
            this.InitTranslations();
            // On a language change every text is re-read. Once initiated, the lists are also
            // rebuilt, because item texts come from translations, and the previously active preset
            // is reselected by ID without being saved again.
            ServiceProvider.GetInstance().GetEventEmitterService()
                .AddHandler_OnLangChanged((s, langData) =>
                {
                    this.InitTranslations();
                    if (this.isInitiated)
                    {
                        // Read before ResetStatus, which closes any open block and therefore
                        // changes what ActualSelectedPreset returns.
                        var actualPresetID = this.ActualSelectedPreset?.ID;
                        ResetStatus();
                        InternalInitPresets();
                        this.ChangeSelectedPreset(actualPresetID, false);
                    }
                    this.RaiseNotifyAllPropertiesChanged();
                });
        }

        #region Actions

        /// <summary>
        /// Callbacks for the host. The first two receive the preset container and the rest receive
        /// a preset ID, which can be null when nothing was selected.
        /// </summary>
        public System.Action<EventPresetDataContainer>? OnPresetChanged { get; set; }
        public System.Action<EventPresetDataContainer>? OnPresetChangedInEditMode { get; set; }
        public System.Action<string>? OnPresetCreated { get; set; }
        public System.Action<string>? OnCreatePresetCanceled { get; set; }
        public System.Action<string>? OnPresetEdited { get; set; }
        public System.Action<string>? OnEditPresetSaved { get; set; }
        public System.Action<string>? OnEditPresetCanceled { get; set; }
        public System.Action<string>? OnPresetDeleted { get; set; }

        #endregion Actions

        #region Commands

        // For component communications
        public ICommand CmdCreatePreset
        {
            get
            {
                // Each read of this property builds a new RelayCommand around the same handler.
                return new RelayCommand(
                    o =>
                    {
                        HelperLog.LogConsole("PresetVM->CmdCreatePreset");
                        try
                        {
                            // A null base preset ID is passed through to the service unchanged.
                            var newPresetID = CreateCustomPresetAction(EnteredPresetName, SelectedBasePreset?.ID);
                            OnPresetCreated?.Invoke(newPresetID);
                            ResetStatus();
                            InternalInitPresets();
                            // The rebuild replaced all items, so the new preset is found again by
                            // ID; false is passed because CreateCustomPresetAction already stored
                            // it.
                            this.ChangeSelectedPreset(newPresetID, false);
                        }
                        catch (Exception ex)
                        {
                            // The exception is logged and swallowed, leaving the view state as it
                            // was when the failure occurred.
                            HelperLog.LogWithConsole($"{nameof(PresetVM)}->{nameof(CmdCreatePreset)}->OnPresetCreated error: {ex}");
                        }
                    });
            }
        }

        /// <summary>
        /// Asks the costs-preset service for a file name derived from the game, its selected mode
        /// and the base preset, creates the preset with that name, and stores the returned ID as
        /// the game's selected preset.
        /// </summary>
        protected virtual string CreateCustomPresetAction(string presetName, string? basePresetID)
        {
            var service = ServiceProvider.GetInstance().GetCostsPresetService();
            var selectedModeID = GameInfoProvider.GetInstance().GetGameInfo(this.gameEnumID).GetSelectedModeId();
            var presetFileName = service.GetDisabledCostFileName
                     (gameEnumID, selectedModeID, basePresetID);
            var newPresetID = service.CreateCustomGamePreset
                (gameID, selectedModeID, presetName, basePresetID, presetFileName);
            ChangeStoredSelectedPreset(newPresetID);
            return newPresetID;
        }

        /// <summary>
        /// Entry point for other components: it creates the preset and rebuilds the lists but does
        /// not change SelectedPreset or close the create block.
        /// </summary>
        public string CreateCustomPreset_ExternalSource(string presetName, string basePresetID)
        {
            var result = CreateCustomPresetAction(presetName, basePresetID);
            InternalInitPresets();
            return result;
        }

        /// <summary>
        /// Writes the ID into the game's common settings and saves them only if the game info also
        /// implements ISettings. It returns false only when no game info exists for this game.
        /// </summary>
        public virtual bool ChangeStoredSelectedPreset(string? selectedPresetID)
        {
            if (!GetGameInfo(out var gameInfo, nameof(ChangeStoredSelectedPreset)))
            {
                return false;
            }
            gameInfo!.GetCommonGameSettings()
                    .SelectedCostsPreset = selectedPresetID;
            (gameInfo as ISettings)?.Save();
            return true;
        }

        public ICommand CmdCancelCreatePreset
        {
            get
            {
                return new RelayCommand(
                    o =>
                    {
                        HelperLog.LogConsole("PresetVM->CmdCancelCreatePreset");
                        try
                        {
                            // ResetStatus closes the create block, so the following SelectedPreset
                            // assignment is a normal change that gets stored. If the base preset
                            // was never changed, SelectedPreset already equals this value and the
                            // setter returns early.
                            this.CancelCreatePresetAction();
                            OnCreatePresetCanceled?.Invoke(selectedPresetBeforeEditing.ID);
                            // reset value to start initializing preset again
                            SelectedPreset = selectedPresetBeforeEditing;
                        }
                        catch (Exception ex)
                        {
                            HelperLog.LogWithConsole($"{nameof(PresetVM)}->{nameof(CmdCancelCreatePreset)}->OnCancelCreatePreset error: {ex}");
                        }
                    });
            }
        }

        protected virtual void CancelCreatePresetAction()
        {
            ResetStatus();
        }

        public ICommand CmdSaveEditPreset
        {
            get
            {
                return new RelayCommand(
                    o =>
                    {
                        HelperLog.LogConsole("PresetVM->CmdSaveEditPreset");
                        try
                        {
                            this.SaveEditPresetAction();
                            // The callback gets the edited ID before ResetStatus and the rebuild
                            // run.
                            OnEditPresetSaved?.Invoke(SelectedEditPreset?.ID);
                            var savedEditPresetID = SelectedEditPreset?.ID;
                            ResetStatus();
                            InternalInitPresets();
                            // True writes the edited ID to settings after the lists are rebuilt.
                            this.ChangeSelectedPreset(savedEditPresetID, true);
                            // Re-read so OnPresetEdited reports what actually ended up selected,
                            // which is the default preset when the edited ID was not found.
                            savedEditPresetID = SelectedPreset?.ID;
                            if (savedEditPresetID is not null)
                            {
                                OnPresetEdited?.Invoke(savedEditPresetID);
                            }
                        }
                        catch (Exception ex)
                        {
                            HelperLog.LogWithConsole($"{nameof(PresetVM)}->{nameof(CmdSaveEditPreset)}->OnSaveEditPreset error: {ex}");
                        }
                    });
            }
        }

        /// <summary>
        /// Passes the edited preset's ID and the typed name to the service.
        /// </summary>
        protected virtual void SaveEditPresetAction()
        {
            ServiceProvider.GetInstance().GetCostsPresetService()
                .RenameCustomGamePreset(SelectedEditPreset?.ID, EnteredPresetName);
        }

        public ICommand CmdCancelEditPreset
        {
            get
            {
                return new RelayCommand(
                    o =>
                    {
                        HelperLog.LogConsole("PresetVM->CmdCancelEditPreset");
                        try
                        {
                            this.CancelEditPresetAction();
                            OnEditPresetCanceled?.Invoke(selectedPresetBeforeEditing.ID);
                            // Restores and stores the preset that was active before the edit block
                            // opened, since browsing in the edit block previewed other presets
                            // through SelectedPreset.
                            this.ChangeSelectedPreset(selectedPresetBeforeEditing.ID, true);
                        }
                        catch (Exception ex)
                        {
                            HelperLog.LogWithConsole($"{nameof(PresetVM)}->{nameof(CmdCancelEditPreset)}->OnCancelEditPreset error: {ex}");
                        }
                    });
            }
        }

        protected virtual void CancelEditPresetAction()
        {
            ResetStatus();
        }

        public ICommand CmdDeletePreset
        {
            get
            {
                return new RelayCommand(
                    o =>
                    {
                        HelperLog.LogConsole("PresetVM->CmdDeletePreset");
                        try
                        {
                            var deletedPresetID = SelectedEditPreset?.ID;
                            this.DeletePresetAction();
                            // The deleted event carries the ID of SelectedEditPreset, read before
                            // the entry is removed from the lists.
                            OnPresetDeleted?.Invoke(deletedPresetID);
                            ResetStatus();
                            InternalInitPresets();
                            // After a delete, selection falls back to the default preset
                            // ("average", or else the first real entry), and that ID is stored.
                            this.SelectDefaultPreset();
                            ChangeStoredSelectedPreset(SelectedPreset?.ID);
                        }
                        catch (Exception ex)
                        {
                            HelperLog.LogWithConsole($"{nameof(PresetVM)}->{nameof(CmdDeletePreset)}->OnPresetDeleted error: {ex}");
                        }
                    });
            }
        }

        /// <summary>
        /// After the service delete, the entry is removed from all three lists.
        /// ObservableCollection.Remove simply returns false for a list that does not hold it, such
        /// as the edit list for a non-custom entry.
        /// </summary>
        protected virtual void DeletePresetAction()
        {
            ServiceProvider.GetInstance().GetCostsPresetService()
                .DeleteCustomGamePreset(SelectedEditPreset?.ID);
            this.AvailablePresetList.Remove(SelectedEditPreset!);
            this.BasePresetList_CreateBlock.Remove(SelectedEditPreset!);
            this.PresetList_EditBlock.Remove(SelectedEditPreset!);
        }

        #endregion Commands

        #region Translations

        /// <summary>
        /// These texts are set only by InitTranslations and raise no individual change events; the
        /// language handler notifies for all properties at once.
        /// </summary>
        public string PresetBlockTitle { get; private set; }
        public string CreatePresetOptionText { get; private set; }
        public string EditPresetOptionText { get; private set; }
        public string EnterPresetNameText { get; private set; }
        public string SelectBasePresetText { get; private set; }
        public string SelectEditPresetText { get; private set; }
        public string DeletePresetText { get; private set; }
        public string EditPresetNameText { get; private set; }
        public string CommonCreateBtn { get; private set; }
        public string CommonSaveBtn { get; private set; }
        public string CommonCancelBtn { get; private set; }
        public string CommonDeleteBtn { get; private set; }

        public string DisclaimerText { get; set; }

        /// <summary>
        /// Chooses an alternative title text when the cached app-content flag is set; subclasses
        /// may override this.
        /// </summary>
        protected virtual string PresetBlockTitleTextGenerator()
        {
            if (AppContentSettings.ShowDonationAlertsAuthorizeCached)
            {
                return Lang.Instance.PresetBlockTitleMix.Trans;
            }
            return Lang.Instance.PresetBlockTitle.Trans;
        }

        /// <summary>
        /// Fills every text from Lang.Instance. It runs in the constructor and on each language
        /// change.
        /// </summary>
        private void InitTranslations()
        {
            this.PresetBlockTitle = PresetBlockTitleTextGenerator();
            this.CreatePresetOptionText = Lang.Instance.PresetCreateComboBoxBtn.Trans;
            this.EditPresetOptionText = Lang.Instance.PresetEditComboBoxBtn.Trans;
            this.EnterPresetNameText = Lang.Instance.PresetEnterNameText.Trans;
            this.SelectBasePresetText = Lang.Instance.SelectBasePresetDescription.Trans;
            this.SelectEditPresetText = Lang.Instance.SelectEditPresetDescription.Trans;
            this.DeletePresetText = Lang.Instance.PresetDeleteText.Trans;
            this.EditPresetNameText = Lang.Instance.PresetEditNameText.Trans;
            this.CommonCreateBtn = Lang.Instance.CommonCreateBtn.Trans;
            this.CommonSaveBtn = Lang.Instance.CommonSaveBtn.Trans;
            this.CommonCancelBtn = Lang.Instance.CommonCancelBtn.Trans;
            this.CommonDeleteBtn = Lang.Instance.CommonDeleteBtn.Trans;
            this.DisclaimerText = GetDisclaimer();
        }

        /// <summary>
        /// Refreshes the text first, because the IsDisclaimerShown setter ignores the assigned
        /// value and derives visibility from DisclaimerText.
        /// </summary>
        protected void ShowPresetDisclaimer()
        {
            this.DisclaimerText = GetDisclaimer();
            this.RaiseNotifyPropertyChanged(nameof(DisclaimerText));
            this.IsDisclaimerShown = true;
        }

        /// <summary>
        /// The base version returns an empty string, which keeps IsDisclaimerShown false;
        /// subclasses supply real text.
        /// </summary>
        protected virtual string GetDisclaimer()
        {
            return "";
        }

        protected virtual string GetCategoryTranslation(string categoryID)
        {
            return Lang.Instance.SafeGetEventTypeCategoryName(categoryID);
        }

        #endregion Translations

        #region DataProperties

        private bool isDisclaimerShown = false;

        public bool IsDisclaimerShown
        {
            get => isDisclaimerShown;
            set
            {
                // Visibility is derived rather than taken from the assigned value: it is true only
                // when the text is non-blank and differs from Tools.Error.
                var newValue = !string.IsNullOrWhiteSpace(DisclaimerText) &&
                DisclaimerText != Tools.Error;
                if (isDisclaimerShown == newValue)
                {
                    return;
                }
                isDisclaimerShown = newValue;
                this.RaiseNotifyPropertyChanged(nameof(IsDisclaimerShown));
            }
        }
        public EventPresetDataContainer? ActualSelectedPreset
        {
            // While a block is open, SelectedPreset may hold a base or edit preview, so the
            // pre-edit preset is reported instead. Outside edit mode, the pre-edit preset is used
            // only when SelectedPreset is null.
            get => this.IsPresetInEditMode ? this.selectedPresetBeforeEditing : this.SelectedPreset ?? this.selectedPresetBeforeEditing;
        }

        /// <summary>
        /// The last real preset that was selected when an operation entry was picked; cancel
        /// commands restore it.
        /// </summary>
        protected EventPresetDataContainer? selectedPresetBeforeEditing;

        protected EventPresetDataContainer? selectedPreset;
        public virtual EventPresetDataContainer? SelectedPreset
        {
            get => this.selectedPreset;
            set
            {
                // Null is ignored, so nothing can clear the selection through this setter, and the
                // same reference is skipped as well.
                if (this.selectedPreset == value || value == null)
                {
                    return;
                }
                // Operation entries never stay selected: they open a block, and the backing field
                // is cleared so the next real choice always differs from it.
                if (value.isOperation)
                {
                    var oldValue = this.selectedPreset;
                    ProcessButtonOperations(value, oldValue);
                    selectedPreset = null;
                    return;
                }
                this.selectedPreset = value;
                ShowPresetDisclaimer();
                try
                {
                    // Inside a create or edit block, choices are previews reported through
                    // OnPresetChangedInEditMode and not stored. Otherwise the ID is saved to
                    // settings before OnPresetChanged runs.
                    if (this.IsPresetInEditMode)
                    {
                        OnPresetChangedInEditMode?.Invoke(value);
                    }
                    else
                    {
                        ChangeStoredSelectedPreset(value.ID);
                        OnPresetChanged?.Invoke(value);
                    }
                }
                catch (Exception ex)
                {
                    HelperLog.LogWithConsole($"{nameof(PresetVM)}->{nameof(SelectedPreset)}->{this.gameID} error {ex}");
                }
                this.RaiseNotifyPropertyChanged(nameof(SelectedPreset));
            }
        }

        /// <summary>
        /// Looks up the ID among real presets because list rebuilds create new objects; an unknown
        /// or null ID falls back to the default preset. With saveToStorage set, the requested
        /// presetID is written to settings.
        /// </summary>
        protected void ChangeSelectedPreset(string? presetID, bool saveToStorage)
        {
            var selectedPresetFromList = this.AvailablePresetList.FirstOrDefault(item => item is EventPresetDataContainer presetContainer && presetContainer.ID == presetID && !presetContainer.isOperation);
            if (selectedPresetFromList != null)
            {
                this.SelectedPreset = selectedPresetFromList as EventPresetDataContainer;
            }
            else
            {
                this.SelectDefaultPreset();
            }
            if (saveToStorage)
            {
                ChangeStoredSelectedPreset(presetID);
            }
        }

        /// <summary>
        /// Prefers the built-in "average" entry. Without it, the first non-operation entry is used,
        /// and an empty list yields null, which the SelectedPreset setter ignores.
        /// </summary>
        protected virtual void SelectDefaultPreset()
        {
            var defaultPresetFromList = AvailablePresetList.FirstOrDefault(item => item is EventPresetDataContainer presetContainer && !presetContainer.isOperation && presetContainer.ID == "average");
            this.SelectedPreset = defaultPresetFromList as EventPresetDataContainer ?? GetFirstAvailablePreset();
        }

        protected EventPresetDataContainer? GetFirstAvailablePreset()
        {
            return this.AvailablePresetList.FirstOrDefault(item => item is EventPresetDataContainer presetContainer && !presetContainer.isOperation) as EventPresetDataContainer;
        }

        public void ChangeSelectedPreset_ExternalSource(string presetID, bool ignoreEditMode, bool needSave)
        {
            // Callers cannot switch presets while a block is open unless ignoreEditMode is set. In
            // that case the setter treats the change as a preview, and only needSave stores it.
            if (this.IsPresetInEditMode &&
                !ignoreEditMode)
            {
                HelperLog.LogWithConsole($"{nameof(PresetVM)}->{nameof(ChangeSelectedPreset_ExternalSource)}->{this.gameID} warning: can't change preset in edit mode");
                return;
            }
            ChangeSelectedPreset(presetID, needSave);
        }

        public bool IsPresetInEditMode => IsShown_CreatePresetBlock || IsShown_EditPresetBlock;

        protected void ProcessButtonOperations(EventPresetDataContainer val, EventPresetDataContainer? oldVal)
        {
            // The pre-edit preset changes only when the outgoing value is real; a null or
            // operation value keeps the earlier one.
            if (oldVal != null && !oldVal.isOperation)
            {
                this.selectedPresetBeforeEditing = oldVal;
            }
            switch (val.ID)
            {
                case (COMBOBOX_CREATE_BTN_ID):
                    // This runs before the create flag is set and before the SelectedPreset setter
                    // clears its field. The SelectedPreset assignment it triggers therefore
                    // usually meets the same preset and returns early.
                    this.SelectedBasePreset = this.selectedPresetBeforeEditing;
                    this.IsShown_CreatePresetBlock = true;
                    break;

                case (COMBOBOX_EDIT_BTN_ID):
                    // The flag is set first, so the SelectedPreset change made by
                    // SelectedEditPreset counts as an edit preview. Editing starts on the pre-edit
                    // preset if it is custom, and otherwise on the first custom entry.
                    this.IsShown_EditPresetBlock = true;
                    this.SelectedEditPreset = PresetList_EditBlock.Contains(selectedPresetBeforeEditing) ?
                        this.selectedPresetBeforeEditing : PresetList_EditBlock.FirstOrDefault(item => item is EventPresetDataContainer presetContainer && !presetContainer.isOperation) as EventPresetDataContainer;
                    break;
            }
        }

        private EventPresetDataContainer? selectedBasePreset;
        /// <summary>
        /// Choosing a base preset also previews it through SelectedPreset.
        /// </summary>
        public EventPresetDataContainer? SelectedBasePreset
        {
            get => this.selectedBasePreset;
            set
            {
                if (this.selectedBasePreset == value)
                {
                    return;
                }
                this.selectedBasePreset = value;
                this.RaiseNotifyPropertyChanged(nameof(SelectedBasePreset));
                this.SelectedPreset = value;
            }
        }

        private EventPresetDataContainer? selectedEditPreset;
        /// <summary>
        /// Choosing a preset to edit also previews it through SelectedPreset.
        /// </summary>
        public EventPresetDataContainer? SelectedEditPreset
        {
            get => this.selectedEditPreset;
            set
            {
                if (this.selectedEditPreset == value)
                {
                    return;
                }
                this.selectedEditPreset = value;
                this.RaiseNotifyPropertyChanged(nameof(SelectedEditPreset));
                this.SelectedPreset = value;
            }
        }

        private bool isValidNameEntered;

        public bool IsValidNameEntered
        {
            get => this.isValidNameEntered;
            protected set
            {
                if (this.isValidNameEntered == value)
                {
                    return;
                }
                this.isValidNameEntered = value;
                this.RaiseNotifyPropertyChanged(nameof(IsValidNameEntered));
            }
        }

        private string enteredPresetName;

        public string EnteredPresetName
        {
            get => this.enteredPresetName;
            set
            {
                if (this.enteredPresetName == value)
                {
                    return;
                }
                this.enteredPresetName = value;
                this.RaiseNotifyPropertyChanged(nameof(EnteredPresetName));
                // A name is valid only if it has a non-whitespace character; for example, "  " is
                // invalid.
                this.IsValidNameEntered = !string.IsNullOrWhiteSpace(value);
            }
        }

        private bool isShown_SelectingPresetBlock = false;

        public bool IsShown_SelectingPresetBlock
        {
            get => isShown_SelectingPresetBlock;
            set
            {
                if (isShown_SelectingPresetBlock == value)
                {
                    return;
                }
                isShown_SelectingPresetBlock = value;
                this.RaiseNotifyPropertyChanged(nameof(IsShown_SelectingPresetBlock));
            }
        }
        protected bool isShown_CreatePresetBlock = false;
        /// <summary>
        /// Opening this block hides the selecting block, and closing it shows the selecting block
        /// again.
        /// </summary>
        public virtual bool IsShown_CreatePresetBlock
        {
            get => isShown_CreatePresetBlock;
            set
            {
                if (isShown_CreatePresetBlock == value)
                {
                    return;
                }
                this.isShown_CreatePresetBlock = value;
                this.RaiseNotifyPropertyChanged(nameof(IsShown_CreatePresetBlock));
                this.IsShown_SelectingPresetBlock = !value;
            }
        }
        protected bool isShown_EditPresetBlock = false;
        public virtual bool IsShown_EditPresetBlock
        {
            get => isShown_EditPresetBlock;
            set
            {
                if (isShown_EditPresetBlock == value)
                {
                    return;
                }
                this.isShown_EditPresetBlock = value;
                this.RaiseNotifyPropertyChanged(nameof(IsShown_EditPresetBlock));
                this.IsShown_SelectingPresetBlock = !value;
            }
        }

        bool isShown_DeletePresetBtn = false;

        public bool IsShown_DeletePresetBtn
        {
            get => isShown_DeletePresetBtn;
            set
            {
                if (isShown_DeletePresetBtn == value)
                {
                    return;
                }
                this.isShown_DeletePresetBtn = value;
                this.RaiseNotifyPropertyChanged(nameof(IsShown_DeletePresetBtn));
            }
        }

        #endregion DataProperties

        #region Internal

        /// <summary>
        /// Rebuilds all three lists from scratch, so held item references go stale and the
        /// selection must be restored by ID afterwards. The main list holds operations, then custom
        /// presets, then default and debug presets.
        /// </summary>
        protected virtual void InternalInitPresets()
        {
            AvailablePresetList.Clear();
            BasePresetList_CreateBlock.Clear();
            PresetList_EditBlock.Clear();

            var customPresetList = GetCustomPresetList();
            var hasCustomPresets = customPresetList.Count > 0;
            // The edit operation is offered only when at least one custom preset exists.
            var operationList = GetPresetOperations(hasCustomPresets);

            if (operationList.Count > 0)
            {
                var operationCategoryName = GetCategoryTranslation(OPERATION_CATEGORY_ID);
                AvailablePresetList.Add(new EventPresetSeparator(operationCategoryName));
                foreach (var item in operationList)
                {
                    AvailablePresetList.Add(item);
                }
            }

            if (hasCustomPresets)
            {
                var separator = new EventPresetSeparator(GetCategoryTranslation(CUSTOM_CATEGORY_ID));
                AvailablePresetList.Add(separator);
                BasePresetList_CreateBlock.Add(separator);
                // All three lists share the same separator and item objects, so reference checks
                // such as Contains in ProcessButtonOperations work across them.
                PresetList_EditBlock.Add(separator);
                foreach (var item in customPresetList)
                {
                    AvailablePresetList.Add(item);
                    BasePresetList_CreateBlock.Add(item);
                    PresetList_EditBlock.Add(item);
                }
            }

            var defaultPresetList = GetDefaultPresetList();
            defaultPresetList.AddRange(GetDefaultDebugPresetList());

            // A separator is inserted whenever CategoryID changes. Items without a CategoryID,
            // such as the debug preset, join the current group, and the debug list's own separator
            // is added as an ordinary item.
            string? currentCategory = null;
            if (defaultPresetList.Count > 0)
            {
                foreach (var item in defaultPresetList)
                {
                    if (item is EventPresetDataContainer dataContainer &&
                        dataContainer.CategoryID != null &&
                        currentCategory != dataContainer.CategoryID)
                    {
                        currentCategory = dataContainer.CategoryID;
                        var separator = new EventPresetSeparator(GetCategoryTranslation(currentCategory));
                        AvailablePresetList.Add(separator);
                        BasePresetList_CreateBlock.Add(separator);
                    }
                    AvailablePresetList.Add(item);
                    BasePresetList_CreateBlock.Add(item);
                }
            }
        }

        /// <summary>
        /// Built-in presets, all in the default category. Texts are read at call time, so a rebuild
        /// after a language change picks up new names.
        /// </summary>
        protected virtual List<IEventPresetItem> GetDefaultPresetList()
        {
            return new List<IEventPresetItem>{
                new EventPresetDataContainer
                {
                    ID = "low",
                    Text = Lang.Instance.PresetLowName.Trans,
                    CategoryID = DEFAULT_CATEGORY_ID
                },
                new EventPresetDataContainer
                {
                    ID = "normal",
                    Text = Lang.Instance.PresetNormalName.Trans,
                    CategoryID = DEFAULT_CATEGORY_ID
                },
                new EventPresetDataContainer
                {
                    ID = "average",
                    Text = Lang.Instance.PresetAverageName.Trans,
                    CategoryID = DEFAULT_CATEGORY_ID
                },
                new EventPresetDataContainer
                {
                    ID = "high",
                    Text = Lang.Instance.PresetHighName.Trans,
                    CategoryID = DEFAULT_CATEGORY_ID
                }
            };
        }

        /// <summary>
        /// Added only when the debug settings enable debug costs. The preset ID equals the test
        /// category ID.
        /// </summary>
        protected virtual List<IEventPresetItem> GetDefaultDebugPresetList()
        {
            if (DebugSettingsFactory.GetSettings().ShowDebugCosts)
            {
                return new List<IEventPresetItem>(2)
                {
                    new EventPresetSeparator(TEST_CATEGORY_ID),
                    new EventPresetDataContainer
                    {
                        ID = TEST_CATEGORY_ID,
                        Text = "TEST"
                    }
                };
            }
            return new List<IEventPresetItem>();
        }

        /// <summary>
        /// Lists custom presets for the game's currently selected mode. The preset file name serves
        /// as the ID and the stored name as the text, with no CategoryID, and a null or empty
        /// result gives an empty list.
        /// </summary>
        protected virtual List<IEventPresetItem> GetCustomPresetList()
        {
            var presets = new List<IEventPresetItem>();

            var costsPresetService = ServiceProvider.GetInstance().GetCostsPresetService();
            var gameInfo = GameInfoProvider.GetInstance().GetGameInfo(this.gameEnumID);
            var customPresetList = costsPresetService.GetCustomGamePresetList
                (this.gameID, gameInfo.GetSelectedModeId());
            if (customPresetList == null || customPresetList.Count == 0)
            {
                return presets;
            }
            customPresetList.ForEach((GamePreset preset) =>
            {
                presets.Add(new EventPresetDataContainer
                {
                    ID = preset.PresetFileName,
                    Text = preset.PresetName
                });
            });
            return presets;
        }

        /// <summary>
        /// Creates the button-like operation entries: create is always present, and edit only when
        /// requested.
        /// </summary>
        protected List<IEventPresetItem> GetPresetOperations(bool isAddEditOperation)
        {
            var operationList = new List<IEventPresetItem>{
                new EventPresetDataContainer
                {
                    ID = COMBOBOX_CREATE_BTN_ID,
                    Text = Lang.Instance.PresetCreateComboBoxBtn.Trans,
                    isOperation = true
                }
            };
            if (isAddEditOperation)
            {
                operationList.Add(new EventPresetDataContainer
                {
                    ID = COMBOBOX_EDIT_BTN_ID,
                    Text = Lang.Instance.PresetEditComboBoxBtn.Trans,
                    isOperation = true
                });
            }

            return operationList;
        }

        /// <summary>
        /// Queries the event-type preset service by game only and matches on file name. It returns
        /// a new container that is not one of the list items, or null when nothing matches.
        /// </summary>
        public EventPresetDataContainer? GetPresetContainerByID(string presetID)
        {
            var presetItem = ServiceProvider.GetInstance().GetEventTypePresetService()
                 .GetCustomPresetList(this.gameID).FirstOrDefault(item => item.PresetFileName == presetID);
            if (presetItem is not null)
            {
                return new EventPresetDataContainer { ID = presetItem.PresetFileName, Text = presetItem.PresetName };
            }
            return null;
        }

        #endregion Internal

        #region Initiation

        protected readonly HelperIO.GameNames gameEnumID;
        protected readonly string gameID;

        /// <summary>
        /// Set after the first successful build and selection; until then, language changes only
        /// refresh the texts.
        /// </summary>
        protected bool isInitiated = false;

        public virtual void OnMenuSelected()
        {
            HelperLog.LogConsole($"{nameof(PresetVM)}->{nameof(OnMenuSelected)}->{this.gameID}");
            // If an exception occurs before the flag is set, it stays false and the next menu
            // selection retries.
            if (this.isInitiated)
            {
                return;
            }
            try
            {
                ResetStatus();
                this.InitPresets();
                this.InitSelectedPreset();
                isInitiated = true;
                this.ShowPresetDisclaimer();
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"{nameof(PresetVM)}->{nameof(OnMenuSelected)}->{this.gameID} error: {ex}");
            }
        }

        protected bool GetGameInfo(out IGameInfo? gameInfo, string callerName)
        {
            // On a true result, gameInfo is non-null; otherwise the method logs and returns false.
            gameInfo = GameInfoProvider.GetInstance()
                                       .GetGameInfo(this.gameEnumID);
            if (gameInfo == null)
            {
                HelperLog.LogWithConsole($"{nameof(PresetVM)}->{callerName}->{nameof(GetGameInfo)} null GameInfo for {this.gameID}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Restores the stored preset ID without saving it again, and an unknown or missing ID
        /// selects the default. The lists must already be built, which is why OnMenuSelected calls
        /// InitPresets first.
        /// </summary>
        public virtual void InitSelectedPreset()
        {
            if (this.isInitiated)
            {
                return;
            }
            if (this.GetGameInfo(out var gameInfo, nameof(this.InitSelectedPreset)))
            {
                ChangeSelectedPreset(gameInfo!.GetCommonGameSettings()
                                             .SelectedCostsPreset, false);
            }
        }

        protected void ResetStatus()
        {
            // Clearing the name also sets IsValidNameEntered to false. Both blocks end closed and
            // the selecting block shown, while SelectedPreset is left untouched.
            EnteredPresetName = "";
            this.IsShown_CreatePresetBlock = false;
            this.IsShown_EditPresetBlock = false;
            this.IsShown_DeletePresetBtn = false;
            this.IsShown_SelectingPresetBlock = true;
        }

        public void InitPresets()
        {
            if (this.isInitiated)
            {
                return;
            }
            this.InternalInitPresets();
        }

        #endregion Initiation
    }
}
