/*
 * Drives a game whose integration depends on a separate console process that loads plugins for the
 * selected mod version. Before the game or an integration starts, the plugins are checked
 * silently. If they are invalid, they are updated and installed once, then checked again with an
 * error shown. RunApp, CloseApp and IsAppRun take pluginRunnerLocker one at a time, so their
 * console calls never overlap each other; the _Sync variants skip the lock. Starting an
 * integration launches the console if it is not already running, and stopping integrations closes
 * it once AreIntegrationSourcesStopped reports true.
 */
using System;
using System.Threading.Tasks;

using HelperIO;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Service.EventSource;
using System.Threading;

namespace InteractiveGameClientWPF.Feature
{
    public class RunnableAppException : Exception
    {
        public RunnableAppException() { }
        public RunnableAppException(string message) : base(message) { }
    }

    public class GameSettingsChaosPluginVM : GameSettingsVersionListVM, IRunnableAppPlugin
    {
        protected readonly GameSettingsModelChaosPlugin chaosModel;
        /// <summary>
        /// Set to false while a plugin check runs; InnerIsCmdMenuRunGameEnabled reads it to keep
        /// the run button disabled during validation. It starts true, so the button is usable
        /// before any check.
        /// </summary>
        protected bool isPluginsValidateFinished = true;
        /// <summary>
        /// Async lock with a single slot, shared by RunApp, CloseApp and IsAppRun. It is not
        /// reentrant, so none of those methods may call another of them while holding it.
        /// </summary>
        protected SemaphoreSlim pluginRunnerLocker = new SemaphoreSlim(1, 1);

        public GameSettingsChaosPluginVM(GameSettingsModel gameModel, Action<string> errorUI = null) : base(gameModel, errorUI)
        {
            HelperIO.HelperLog.LogConsole("GameSettingsChaosPluginVM");

            // Any model that is not the chaos-plugin type is rejected here, so chaosModel is never
            // null after construction.
            if (model is GameSettingsModelChaosPlugin pluginModel)
            {
                chaosModel = pluginModel;
            }
            else
            {
                throw new ArgumentNullException("model for ChaosPluginVM should be GameSettingsModelChaosPlugin");
            }
        }

        public GameSettingsModelChaosPlugin ChaosModel { get { return chaosModel; } }

        /// <summary>
        /// Returns false both for an invalid result and for any exception from the model check, so
        /// callers see one failure value. showError only decides whether the user sees the
        /// localized message; the log entry is written either way.
        /// </summary>
        protected async Task<bool> IsPluginsValid(string version, bool showError)
        {
            try
            {
                isPluginsValidateFinished = false;
                if (! await chaosModel.IsPluginsValid(version))
                {
                    HelperIO.HelperLog.LogWithConsole("ChaosPlugin plugins are invalid");
                    if (showError)
                    {
                        ErrorUI?.Invoke(Lang.Instance.ChaosConsoleInvalidFilesError.TransWithDiscordURL());
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                HelperIO.HelperLog.LogWithConsole(string.Format("ChaosPlugin plugins unexpected error: {0}", ex));
                if (showError)
                {
                    ErrorUI?.Invoke(Lang.Instance.ChaosConsoleInvalidFilesError.TransWithDiscordURL());
                }
                return false;
            }
            finally 
            {
                // Reset in finally, so the run button is enabled again however the check ends.
                isPluginsValidateFinished = true;
            }

            return true;
        }

        /// <summary>
        /// The first check shows no message, so the user sees an error only when the plugins are
        /// still invalid after the update and install attempt. Exceptions from the two install
        /// calls are not caught here and reach the caller.
        /// </summary>
        protected async Task<bool> InstallAndValidatePlugins(string modVersion)
        {
            if (await IsPluginsValid(modVersion, false)) 
            {
                return true;
            }

            HelperIO.HelperLog.LogWithConsole("ChaosPlugin plugins try to install after invalid checks");
            // try to update and install plugins
            await GameSettingsModelChaosPlugin.UpdateAndInstallConsole(ErrorUI); // update plugins for all version
            await chaosModel.InstallConsolePlugins(modVersion, ErrorUI);

            // return new check plugins validation result
            return await IsPluginsValid(modVersion, true);
        }

        protected async override Task InnerCmdMenuRunGame()
        {
            HelperIO.HelperLog.LogWithConsole("ChaosPlugin CmdMenuRunGame: " + model.Name);
            try
            {
                string modVersion = VersionListModel.SelectedModVersion.VersionId;

                // Returning here skips the wait timer, but the finally below still sets
                // isWaitTimerEnd back to true.
                if (!await InstallAndValidatePlugins(modVersion)) return;

                isWaitTimerEnd = false; // block Run game menu btn
                model.RunGame(ErrorUI); // old way with mod api
                await this.RunGameWaitTimer(); // wait some time before enabling menu btn
            }
            catch (Exception ex)
            {
                HelperIO.HelperLog.LogWithConsole(string.Format("ChaosPlugin CmdMenuRunGame: {0}", ex));
                ErrorUI?.Invoke(Lang.Instance.RunGameError.Trans);
            }
            finally 
            {
                // Runs on success, failure and early return, so the run button cannot stay blocked
                // after this method ends.
                isWaitTimerEnd = true;
            }
        }

        protected override bool InnerIsCmdMenuRunGameEnabled()
        {
            // All three must hold: the menu is shown, no post-launch wait is pending and no plugin
            // check is running.
            return ShowRunGameMenu && isWaitTimerEnd && isPluginsValidateFinished;
        }

        /// <summary>
        /// Returns false only when the console was not running and RunApp failed. If the console
        /// already runs, or starts successfully, the base integration start decides the result.
        /// IsAppRun and RunApp each take and release the lock on their own, so nothing holds it
        /// between the two calls; RunApp checks ConsoleExists again before starting a console.
        /// </summary>
        protected override async Task<bool> InternalStartIntegration(IntegrationEventSource.Platform platform)
        {
            // first run chaos console
            bool res = !(await IsAppRun()); // if already runs => jusp to after
            if (res) // need to run
            {
                res = !(await RunApp()); // if app not started => false and showed above to asy end
            }

            if (res) return false;
            return await base.InternalStartIntegration(platform);
        }
        
        protected override async Task InternalStopIntegration(IntegrationEventSource.Platform platform, GameNames game)
        {
            try
            {
                // The console close sits in finally, so it is still attempted when the base stop
                // throws; that exception then propagates after the close.
                await base.InternalStopIntegration(platform, game);
            }
            finally
            {
                if (AreIntegrationSourcesStopped())
                {
                    await CloseApp();
                }
            }
        }

        /// <summary>
        /// Validates or installs the plugins, builds run data for the selected version, and starts
        /// the console unless one for the same target plugin name already exists. Returns true when
        /// the console was started or was already running. Exceptions from the install steps are
        /// not caught here; they leave the method after finally releases the lock.
        /// </summary>
        public async Task<bool> RunApp()
        {
            await pluginRunnerLocker.WaitAsync();
            try
            {
                // run with install and validation if defined
                string modVersion = VersionListModel.SelectedModVersion.VersionId;
                bool wasValidExtraMods = await InstallAndValidatePlugins(modVersion);
                if (!wasValidExtraMods)
                {
                    HelperIO.HelperLog.LogWithConsole("ChaosPlugin->RunApp error: validation failed");
                    ErrorUI?.Invoke(Lang.Instance.RunChaosConsoleError.TransWithDiscordURL());
                    return false;
                }

                IChaosConsoleService console = ServiceProvider.GetInstance().GetChaosConsoleService();
                try
                {
                    var runData = chaosModel.GetConsoleRunData(modVersion);

                    // Per-game parameters may override whether the console window is visible.
                    // Without them, the value from GetConsoleRunData is kept and a warning is
                    // logged.
                    var chaosPluginParameters = GameInfoProvider.GetInstance().GetGameParameters<ChaosPluginParameters>(model.NameEnum);
                    if (chaosPluginParameters != null)
                    {
                        runData.isShowConsole = chaosPluginParameters.isShowConsole;
                    }
                    else
                    {
                        HelperIO.HelperLog.LogWithConsole($"ChaosPlugin->RunApp warning: {Name} should use {nameof(ChaosPluginParameters)} (but it is casted to null)");
                    }

                    if (!await console.ConsoleExists(runData.targetPluginName))
                    {
                        await console.RunConsole(runData);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    HelperIO.HelperLog.LogWithConsole(string.Format("ChaosPlugin->RunApp running error: {0}", ex));
                    ErrorUI?.Invoke(Lang.Instance.RunChaosConsoleError.TransWithDiscordURL());
                    // CloseApp waits on the same semaphore. SemaphoreSlim is not reentrant and the
                    // lock is still held here, so the console is closed directly instead.
                    try
                    {
                        await console.CloseConsole();
                    }
                    catch (Exception closeEx)
                    {
                        HelperIO.HelperLog.LogWithConsole(string.Format("ChaosPlugin->RunApp closing console error: {0}", closeEx));
                    }
                    return false;
                }
            }
            finally
            {
                pluginRunnerLocker.Release();
            }
        }

        /// <summary>
        /// Waits for any RunApp or IsAppRun in progress before closing. Returns false after logging
        /// if closing throws.
        /// </summary>
        public async Task<bool> CloseApp()
        {
            await pluginRunnerLocker.WaitAsync();
            try
            {
                var console = ServiceProvider.GetInstance().GetChaosConsoleService();
                await console.CloseConsole();
                return true;
            }
            catch (Exception ex)
            {
                HelperIO.HelperLog.LogWithConsole(string.Format("ChaosPlugin->CloseApp closing console error: {0}", ex));
                return false;
            }
            finally 
            {
                pluginRunnerLocker.Release();
            }
        }

        /// <summary>
        /// Takes no lock and does not await, so it can be called where awaiting is not possible; it
        /// may overlap with a locked call that is in progress.
        /// </summary>
        public bool CloseApp_Sync()
        {
            try
            {
                var console = ServiceProvider.GetInstance().GetChaosConsoleService();
                console.CloseConsole_Sync();
                return true;
            }
            catch (Exception ex)
            {
                HelperIO.HelperLog.LogWithConsole(string.Format("ChaosPlugin->CloseApp_Sync closing console error: {0}", ex));
                return false;
            }
        }

        /// <summary>
        /// Any error is logged and returns false, so a failed check reads the same as no console
        /// running.
        /// </summary>
        public async Task<bool> IsAppRun()
        {
            await pluginRunnerLocker.WaitAsync();
            try
            {
                var modVersion = VersionListModel.SelectedModVersion.VersionId;
                var runData = chaosModel.GetConsoleRunData(modVersion);
                var console = ServiceProvider.GetInstance().GetChaosConsoleService();
                return await console.ConsoleExists(runData.targetPluginName);
            }
            catch (Exception ex)
            {
                HelperIO.HelperLog.LogWithConsole(string.Format("ChaosPlugin->IsAppRun error: {0}", ex));
                return false;
            }
            finally 
            {
                pluginRunnerLocker.Release();
            }
        }

        /// <summary>
        /// Same lookup as IsAppRun, but through the blocking service call and without the lock;
        /// errors also read as not running.
        /// </summary>
        public bool IsAppRun_Sync()
        {
            try
            {
                var modVersion = VersionListModel.SelectedModVersion.VersionId;
                var runData = chaosModel.GetConsoleRunData(modVersion);
                var console = ServiceProvider.GetInstance().GetChaosConsoleService();
                return console.ConsoleExists_Sync(runData.targetPluginName);
            }
            catch (Exception ex)
            {
                HelperIO.HelperLog.LogWithConsole(string.Format("ChaosPlugin->IsAppRun_Sync error: {0}", ex));
                return false;
            }
        }
    }
}
