/*
 * Settings view model for the Stalker Anomaly game that keeps all base settings behaviour, logs
 * its creation and replaces only the extra-mod text with its own localized string.
 */
using HelperIO;
using System;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Command;

namespace InteractiveGameClientWPF.Feature
{
    public class GameSettingsViewModelStalkerAnomaly : GameSettingsVM
    {
        public GameSettingsViewModelStalkerAnomaly(GameSettingsModel gameModel, Action<string> errorUI = null) : base(gameModel, errorUI)
        {
            HelperLog.LogConsole("GameSettingsStalkerAnomaly");
        }

        public override string ExtraModText { get => Lang.Instance.ExtraModStalkerAnomalyText.Trans; }

    }
}
