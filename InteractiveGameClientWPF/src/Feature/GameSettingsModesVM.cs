using System;
using System.Windows.Input;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.Feature.Pages.Settings.ModePicker;
using InteractiveGameClientWPF.Service;

namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// Settings page of a game played in modes (GameSettingsModelModes).
    /// </summary>
    public class GameSettingsModesVM : GameSettingsVM
    {
        private readonly GameSettingsModelModes modesModel;

        public GameSettingsModesVM(GameSettingsModelModes gameModel, Action<string> errorUI = null) : base(gameModel, errorUI)
        {
            modesModel = gameModel;
        }

        /// <summary>
        /// Shows the mode picker page of the settings area; closing it keeps the picked mode in the
        /// game's settings and goes back to the page it came from.
        /// </summary>
        public ICommand CmdShowModePicker => new RelayCommand(o =>
        {
            var settings = AppSettingsProvider.GetInstance().ComplexVM.SettingsVM;
            var oldPageType = settings.SelectedPageType;
            var emitter = ServiceProvider.GetInstance().GetEventEmitterService();
            var vm = new ModePickerVM(modesModel.modesInfo);
            vm.onClose = () =>
            {
                if (vm.selectedModeId != null && vm.selectedModeId != modesModel.GetSelectedModeId())
                {
                    modesModel.SettingsData.SelectedModeId = vm.selectedModeId;
                    modesModel.Save();
                }
                emitter.TriggerEvent_OnSettingsAppPageChanged(this, oldPageType);
            };
            settings.InitModePicker(vm);
            emitter.TriggerEvent_OnSettingsAppPageChanged(this, SettingsComplexVM.PageType.mode_picker);
        });
    }
}
