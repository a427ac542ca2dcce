/*
 * Launcher-based game model for games needing no installed files: it reports itself installed and
 * valid for any path, its install and uninstall do nothing, and launching is inherited unchanged.
 */
using HelperIO;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Feature
{
    public class GameSettingsModelLauncherNoInstall : GameSettingsModelLauncher
    {
        public GameSettingsModelLauncherNoInstall(GameNames name):
            base(name)
        {
            HelperLog.LogConsole($"{nameof(GameSettingsModelLauncherNoInstall)} name={Name}");
        }

        public override bool IsValidInstall(string installPath, System.Action<string> errorUI = null)
        {
            return true;
        }

        /// <summary>
        /// Returns an already completed task, so awaiting callers continue at once.
        /// </summary>
        public override Task Install(string installPath, System.Action<string> errorUI = null)
        {
            return Task.CompletedTask;
        }

        public override void Uninstall(System.Action<string> errorUI = null, bool runMetric = true)
        {
        }

        public override bool IsInstalled => true;
    }
}
