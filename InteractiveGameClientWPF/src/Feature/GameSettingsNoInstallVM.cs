/*
 * Adds no behavior beyond GameSettingsVM: the constructor forwards the model and error callback to
 * the base and logs the type name.
 */
using System;

using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.Feature;
using System.Windows;

namespace InteractiveGameClientWPF.Feature
{
    public class GameSettingsNoInstallVM : GameSettingsVM
    {
        public GameSettingsNoInstallVM(GameSettingsModel gameModel, Action<string> errorUI = null) : base(gameModel, errorUI)
        {
            HelperLog.LogConsole("GameSettingsNoInstallVM");
        }
    }
}
