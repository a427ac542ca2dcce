/*
 * Game settings model that counts as runnable from construction and launches through
 * LauncherManager with its LauncherGameInfo and forceSteam flag, falling back to the base launch
 * path when that call returns false.
 */
using HelperIO;
using InteractiveGameClientWPF.Service.LauncherManager;

namespace InteractiveGameClientWPF.Feature
{
    public class GameSettingsModelLauncher : GameSettingsModelValidateExe
    {
        /// <summary>
        /// Passed as-is to LauncherManager.RunGame on every launch.
        /// </summary>
        public bool forceSteam;

        public LauncherGameInfo LauncherGameInfo { get; set; }

        public GameSettingsModelLauncher(GameNames name):
            base(name)
        {
            HelperLog.LogConsole($"{nameof(GameSettingsModelLauncher)} name={Name}");
            IsRunnable = true;
        }

        public override void RunGame(System.Action<string> errorUI)
        {
            if (LauncherManager.RunGame(SettingsData.InstallPath, LauncherGameInfo, forceSteam)) return;
            base.RunGame(errorUI);
        }
    }
}
