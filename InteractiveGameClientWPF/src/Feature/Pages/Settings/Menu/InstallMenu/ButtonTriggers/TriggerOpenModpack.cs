/*
 * Button action that opens the named mod pack folder, under the app's mod packs directory, in
 * Explorer. A missing folder or any exception is logged and reported through the shared ErrorUI.
 * The work runs on a pool thread, and the call then waits one more second before it completes.
 */
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Utility;
using System;
using System.IO;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Feature.Pages.Settings.Menu.InstallMenu.ButtonTriggers
{
    class TriggerOpenModpack(string modpackName) : ITriggerAction
    {
        private readonly string modpackName = modpackName;

        public async Task TriggerFromCommand()
        {
            // Every exception from these steps is caught inside, so awaiting this task does not
            // throw from them.
            await Task.Run(async () =>
            {
                try
                {
                    string originalModPacksFolder = HelperUpdater.GetAppPath(HelperUpdater.NameModPacksFolder);
                    string packModFolder = Path.Combine(originalModPacksFolder, modpackName);
                    if (await DirectoryUtility.DirExistsSafe(packModFolder))
                    {
                        UserHelper.SafeOpenFolderInExplorer(packModFolder);
                    }
                    else
                    {
                        HelperLog.LogWithConsole($"{modpackName} can't find game pack folder");
                        // Reached from a pool thread, so ErrorUI is called off the UI thread here.
                        AppSettingsProvider.GetInstance().ComplexVM.ErrorUI(Lang.Instance.UnexpectedRuntimeError.Trans);
                    }
                }
                catch (Exception ex)
                {
                    HelperLog.LogWithConsole($"ModpackInfo->TriggerFromCommand {ex}");
                    AppSettingsProvider.GetInstance().ComplexVM.ErrorUI(Lang.Instance.UnexpectedRuntimeError.Trans);
                }
            }).ConfigureAwait(false);
            // The extra second runs after both success and failure; ConfigureAwait(false) keeps
            // the continuations off the caller's context.
            await Task.Delay(1000).ConfigureAwait(false);
        }
    }
}
