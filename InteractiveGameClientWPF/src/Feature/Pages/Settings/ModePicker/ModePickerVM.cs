/*
 * View model for the mode picker window, exposing localized labels, the modes passed in and three
 * commands. Selecting a mode stores its id in selectedModeId, clears IsSelected on every mode,
 * sets it on the chosen one and raises a change for all properties. The close command calls
 * onClose, which the owner must assign beforehand.
 */
using HelperIO;
using InteractiveGameClientWPF.Command;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using static InteractiveGameClientWPF.Feature.GameSettingsModelModes.ModeInfoUI;

namespace InteractiveGameClientWPF.Feature.Pages.Settings.ModePicker
{
    public class ModePickerVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void RaiseNotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Action? onClose;
        /// <summary>
        /// Stays null until a mode is picked through CmdSelectMode.
        /// </summary>
        public string? selectedModeId;
        private readonly GameSettingsModelModes.ModeInfo[] modeInfoArray;

        public ModePickerVM(GameSettingsModelModes.ModeInfo[] modeInfoArray)
        {
            this.modeInfoArray = modeInfoArray;
        }

        public string WindowTitle => HelperUI.Lang.Instance.SelectMode_WindowTitle.Trans;

        public string SelectModeText => HelperUI.Lang.Instance.SelectMode_SelectModeText.Trans;

        public string SelectedModeText => HelperUI.Lang.Instance.SelectMode_SelectedModeText.Trans;

        public string ReadMoreText => HelperUI.Lang.Instance.SelectMode_ReadMoreText.Trans;

        /// <summary>
        /// A new collection on every read, wrapping the same ModeInfo objects, so IsSelected
        /// changes on the items survive between reads.
        /// </summary>
        public ObservableCollection<GameSettingsModelModes.ModeInfo> ModesInfo => new ObservableCollection<GameSettingsModelModes.ModeInfo>(modeInfoArray);

        /// <summary>
        /// Also rebuilt on every read. It only logs; a ModeInfo argument triggers no further
        /// action.
        /// </summary>
        public RelayCommand CmdReadMore => new RelayCommand(o =>
        {
            HelperLog.LogConsole("ModePickerVM->CmdReadMore is triggered");            
            if (o is not GameSettingsModelModes.ModeInfo modeInfo) 
                HelperLog.LogWithConsole("ModePickerVM->CmdReadMore got unexpected class " + o?.GetType().FullName);
        });

        public RelayCommand CmdSelectMode => new RelayCommand(o =>
        {
            HelperLog.LogConsole("ModePickerVM->CmdSelectMode is triggered");
            if (o is GameSettingsModelModes.ModeInfo modeInfo)
            {
                selectedModeId = modeInfo.modeId;
                // Walks every mode, so exactly one ends up selected after a valid pick.
                foreach (var modeInfoItem in ModesInfo)
                    modeInfoItem.DataUI.IsSelected = false;
                modeInfo.DataUI.IsSelected = true;
                // A null property name tells bindings that every property changed, which re-reads
                // ModesInfo and the labels.
                RaiseNotifyPropertyChanged(null);
            }                
            else
                HelperLog.LogWithConsole("ModePickerVM->CmdSelectMode got unexpected class " + o?.GetType().FullName);
        });

        public RelayCommand CmdCloseWithCross => new RelayCommand(o =>
        {
            // onClose must be set before this runs, since it is invoked without a null check.
            onClose.Invoke();
        });
    }
}
