/*
 * Manages an external alert app for the ugc game alongside integration start and stop. Starting an
 * integration makes sure the app is running. If it is not, the app is launched after plugin DLLs
 * are checked against a JSON loading config and MD5 hash files. Stopping the last integration
 * source closes the app. A single-slot semaphore serializes opening, closing and the async running
 * check, while the _Sync variants skip it. After launch, a background task ties a window priority
 * manager to the sender's pause state and to the saved ugc parameters.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IntegrationEventSource = InteractiveGameClientWPF.Service.EventSource.IntegrationEventSource;
using InteractiveGameClientWPF.HelperUI;
using HelperIO;
using System.Windows.Media.Imaging;
using System.Threading;
using System.IO;
using Newtonsoft.Json;
using InteractiveGameClientWPF.Extension;
using LoadingConfigUGC = InteractiveGameClientWPF.Feature.Pages.Settings.Game.UnityGameChallenger.Data.LoadingConfigUGC;
using InteractiveGameClientWPF.Service;

namespace InteractiveGameClientWPF.Feature
{
    public class GameSettingsViewModelUGC : GameSettingsNoInstallVM, IRunnableAppPlugin
    {
        /// <summary>
        /// Keeps the alert window's priority in step. It is started and stopped only through
        /// SetPriorityManagerActivated and its sync variant, and UpdatePriorityManagerStatus tells
        /// it when to force the window topmost.
        /// </summary>
        private readonly AlertWindowPriorityManager priorityManager = new AlertWindowPriorityManager();

        /// <summary>
        /// Lets one holder at a time through OpenAlertApp, CloseAlertApp and the async
        /// ProcessExists check. SemaphoreSlim is not reentrant, so code holding it must not await
        /// IsAppRun or CloseApp. For that reason RunApp releases it before calling CloseApp.
        /// </summary>
        protected SemaphoreSlim pluginRunnerLocker = new SemaphoreSlim(1, 1);

        public GameSettingsViewModelUGC(GameSettingsModel gameModel, Action<string> errorUI = null) : base(gameModel, errorUI)
        {
            HelperLog.LogWithConsole("GameSettingsViewModelUGC");
        }

        /// <summary>
        /// Cached Russian title image. Once it is set, even to the error image after a failed load,
        /// it is not loaded again.
        /// </summary>
        private BitmapImage ruTitle = null;

        public override BitmapImage TitleImage
        {
            get
            {
                try
                {
                    // Only the Russian language gets a separate title file named after the model;
                    // for example, a model named X loads X_title_ru.png. Every other language, and
                    // any exception, falls back to the base image.
                    if (Lang.Instance.CurrentLang == "РУССКИЙ")
                    {
                        if(ruTitle == null)
                        {
                            string ruTitlePath = GetTitleResPath(model.Name + "_title_ru.png");
                            ruTitle = Tools.SafeLoadImage(ruTitlePath, UriKind.Absolute) ?? Tools.ErrorTitleImage;
                        }
                        return ruTitle ?? base.TitleImage;
                    }
                }
                catch (Exception e)
                {
                    HelperLog.LogWithConsole( $"UGC get TitleImage error: {e}");
                }
                return base.TitleImage;
            }
            protected set { base.TitleImage = value; }
        }

        protected override async Task<bool> InternalStartIntegration(IntegrationEventSource.Platform platform)
        {
            // The alert app is launched only when its process is not already present, and the base
            // integration starts only once the app is known to be running.
            bool isRunOk = await IsAppRun();

            if (!isRunOk)
            {
                isRunOk = await RunApp();
            }

            if (!isRunOk) return false;

            return await base.InternalStartIntegration(platform);
        }

        protected override async Task InternalStopIntegration(IntegrationEventSource.Platform platform, GameNames game)
        {
            try
            {
                await base.InternalStopIntegration(platform, game);
            }
            finally
            {
                // This sits in finally so the app closes after the last integration source stops,
                // even when the base stop throws. While any source is still running, the app stays
                // open.
                if (AreIntegrationSourcesStopped())
                {
                    await CloseApp();
                }
            }
        }

        /// <summary>
        /// Starting needs both the request and a running process; every other case stops the
        /// manager. Passing false short-circuits before IsAppRun, so CloseApp can call this while
        /// holding pluginRunnerLocker without waiting on itself. Errors are logged, not rethrown.
        /// </summary>
        protected async Task SetPriorityManagerActivated(bool isActivated)
        {
            try
            {
                if(isActivated && await IsAppRun())
                {
                    priorityManager.StartFixPriorityTask();
                }
                else
                {
                    priorityManager.StopFixPriorityTask();
                }
            }
            catch(Exception e)
            {
                HelperLog.LogWithConsole($"ChaosCraft priority manager error: {e}");
            }
        }

        /// <summary>
        /// Makes the same decision as the async version but reads ProcessExists directly without
        /// taking pluginRunnerLocker. This suits callers such as CloseApp_Sync that cannot await.
        /// </summary>
        public void SetPriorityManagerActivated_Sync(bool isActivated)
        {
            try
            {
                if (isActivated && IsAppRun_Sync())
                {
                    priorityManager.StartFixPriorityTask();
                }
                else
                {
                    priorityManager.StopFixPriorityTask();
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"ChaosCraft sync priority manager error: {e}");
            }
        }

        /// <summary>
        /// The manager runs only when both flags are true. The task is not awaited, and
        /// FireAndForgetSafeAsync handles its exceptions.
        /// </summary>
        public void SetPriorityManagerActivatedOnParameterChanged(bool isForceActivated, bool isCaptureWindowDisabled)
        {
            SetPriorityManagerActivated(isForceActivated && isCaptureWindowDisabled).FireAndForgetSafeAsync();
        }

        /// <summary>
        /// Reads the saved ugc parameters and applies them to the priority manager. Example: force
        /// on, IsCaptureWindowDisabled false and the target window active stops the manager and
        /// forces the window topmost. Force on with capture disabled starts the manager instead and
        /// skips ForceWindowTopmost.
        /// </summary>
        private void UpdatePriorityManagerStatus(bool isWindowActive)
        {
            ParametersModelUGC parameters = GameInfoProvider.GetInstance().GetGameParameters<ParametersModelUGC>(GameNames.ugc);
            if(parameters != null)
            {
                bool isForceActivated = parameters.IsForceFrontWindowNonTopmost;
                bool isCaptureWindowDisabled = parameters.IsCaptureWindowDisabled;
                SetPriorityManagerActivatedOnParameterChanged(isForceActivated, isCaptureWindowDisabled);

                if (isWindowActive && isForceActivated && !isCaptureWindowDisabled)
                {
                    priorityManager.ForceWindowTopmost();
                }
            }
            else
            {
                HelperLog.LogWithConsole($"UGC->UpdatePriorityManagerStatus error: ParametersModelUGC is not found");
            }
        }

        /// <summary>
        /// Reads loading_config.json from the given folder and deserializes it on the thread pool.
        /// A missing file throws, and CheckPlugins turns that into a false result.
        /// </summary>
        private async Task<LoadingConfigUGC> GetLoadingPluginConfig(string folderPath)
        {
            using (StreamReader sw = new StreamReader(Path.Combine(folderPath, "loading_config.json")))
            {
                string json = await sw.ReadToEndAsync();
                return await Task.Run(() => { return JsonConvert.DeserializeObject<LoadingConfigUGC>(json); });
            }
        }

        /// <summary>
        /// Compares the MD5 of &lt;pluginName&gt;.dll with the text of &lt;pluginName&gt;_hash.txt
        /// in the same folder, trimmed and ignoring case. An empty reference hash or a mismatch
        /// gives false. A missing hash file only logs a warning and gives true.
        /// </summary>
        private async Task<bool> IsValidPluginHash(string fullFolderPath, string pluginName)
        {
            string hashFilePath = Path.Combine(fullFolderPath, pluginName + "_hash.txt");
            return await Task.Run(() =>
            {
                if (File.Exists(hashFilePath))
                {
                    string refHash = File.ReadAllText(hashFilePath).Trim();
                    string currentHash = GeneratorMD5.CalculateMD5(Path.Combine(fullFolderPath, pluginName + ".dll"));
                    if (string.IsNullOrEmpty(refHash) || !string.Equals(refHash, currentHash, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return false;
                    }
                }
                else
                {
                    HelperLog.LogWithConsole("UGC->IsValidPluginHash warning: hash file missed for " + pluginName);
                }

                return true;
            });
        }
        /// <summary>
        /// Checks each plugin listed in the loading config. It returns false only when the config
        /// cannot be read, has no configs list, or an exception occurs. Missing or hash-failing
        /// plugins are reported through ErrorUI but still return true, so RunApp goes on to launch.
        /// Null records and records with an empty assemblyPath are skipped.
        /// </summary>
        private async Task<bool> CheckPlugins()
        {
            bool isMissedPlugin = false;
            bool isInvalidHashPlugin = false;
            try
            {
                string fullFolderPath = HelperUpdater.GetAppPath(HelperUpdater.NameDataFolder, HelperUpdater.NameInternalModFolder, HelperUpdater.NameInternalUnityPluginsFolder);
                LoadingConfigUGC loadingConfig = await GetLoadingPluginConfig(fullFolderPath);
                if (loadingConfig == null)
                {
                    HelperLog.LogWithConsole("UGC->CheckPlugins error: can't load config file from folder " + fullFolderPath);
                    return false;
                }
                if(loadingConfig.configs == null)
                {
                    HelperLog.LogWithConsole("UGC->CheckPlugins error: configs file has no plugins");
                    return false;
                }
                foreach (LoadingConfigUGC.ConfigItem itemConfig in loadingConfig.configs)
                {
                    if (itemConfig == null)
                    {
                        HelperLog.LogWithConsole("UGC->CheckPlugins warning: unexpected null plugin record");
                        continue;
                    }
                    HelperLog.LogWithConsole("UGC->CheckPlugins process plugin: " + itemConfig.assemblyPath);
                    if (!string.IsNullOrEmpty(itemConfig.assemblyPath)) {
                        // assemblyPath is resolved under the plugins folder and may contain
                        // subfolders; for example, sub/Foo.dll is checked against
                        // sub/Foo_hash.txt.
                        FileInfo pluginFile = new FileInfo(HelperUpdater.GetAppPath(HelperUpdater.NameDataFolder, HelperUpdater.NameInternalModFolder, HelperUpdater.NameInternalUnityPluginsFolder, itemConfig.assemblyPath));
                        if (!pluginFile.Exists)
                        {
                            isMissedPlugin = true;
                            HelperLog.LogWithConsole("UGC->CheckPlugins plugin " + itemConfig.assemblyPath + " is missed");
                        }
                        else if (!await IsValidPluginHash(pluginFile.DirectoryName, Path.GetFileNameWithoutExtension(pluginFile.Name)))
                        {
                            isInvalidHashPlugin = true;
                            HelperLog.LogWithConsole("UGC->CheckPlugins plugin " + itemConfig.assemblyPath + " has invalid hash");
                        }
                        else
                        {
                            HelperLog.LogWithConsole("UGC->CheckPlugins plugin " + itemConfig.assemblyPath + " is valid");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"UGC->CheckPlugins error: {e}");
                return false;
            }

            // Each kind of error is raised at most once, however many plugins failed.
            if (isMissedPlugin)
            {
                ErrorUI?.Invoke(Lang.Instance.MissedChaosCraftPluginError.TransWithDiscordURL());
            }

            if (isInvalidHashPlugin)
            {
                ErrorUI?.Invoke(Lang.Instance.InvalidChaosCraftPluginHash.TransWithDiscordURL());
            }
            

            return true;
        }

        /// <summary>
        /// Sends the launch arguments as an echo command through the sender. When the parameters
        /// view model supplies a factory, it also sends the current parameters serialized as JSON.
        /// </summary>
        private void LogAppParametersToUnity(WebSocketUGC_Sender sender, bool useAdminRights, bool showInTaskbar, bool showWelcomeUI)
        {
            sender.SendCustomAlertCommand($"echo run app args: useAdminRights {useAdminRights}, showInTaskbar {showInTaskbar}, showWelcomeUI {showWelcomeUI}");
            Func<GameParametersBase> ugcParamsProvider = ParametersViewModel.FactoryModParameters;
            if (ugcParamsProvider == null) return;

            GameParametersBase ugcParams = ugcParamsProvider.Invoke();
            sender.SendCustomAlertCommand("echo ugc model parameters: " + JsonConvert.SerializeObject(ugcParams));
        }

        /// <summary>
        /// Launches the alert app and returns true only when opening succeeds. First it requires a
        /// WebSocketUGC_Sender and resets its requested-config state. It then checks the plugins,
        /// prepares hotkeys and reads launch options on the UI dispatcher. Next it opens the app
        /// under pluginRunnerLocker and starts post-launch work without awaiting it. A failure in
        /// hotkey preparation or option reading is logged, and the launch goes on with the options
        /// left false.
        /// </summary>
        public async Task<bool> RunApp()
        {
            IEventSender sender = model.GetEventSender();
            
            if(sender is not WebSocketUGC_Sender ugcSender)
            {
                HelperLog.LogWithConsole($"ChaosCraft->RunApp error: wrong sender");
                return false;
            }

            ugcSender.ResetPluginRequestedConfigsState();

            if (!await CheckPlugins())
            {
                ErrorUI?.Invoke(Lang.Instance.ChaosCraftPluginValidationError.TransWithDiscordURL());
                return false;
            }

            if(ParametersViewModel is ParametersViewModelUGC ugcParametersViewModel)
            {
                try
                {
                    await ParametersViewModel.Dispatcher.InvokeAsync(ugcParametersViewModel.PrepareHotkeys);
                }
                catch (Exception e)
                {
                    HelperLog.LogWithConsole($"ChaosCraft->RunApp warning: init hotkeys failed {e}");
                }
            }

            bool isAdmin = false;
            bool showIcon = false;
            bool showWelcomeUI = false;

            try
            {
                if(ParametersViewModel is ParametersViewModelUGC ugcVM)
                {
                    await ParametersViewModel.Dispatcher.InvokeAsync(() =>
                    {
                        isAdmin = ugcVM.IsRunWithAdminRights;
                        showIcon = ugcVM.ShowInTaskbar;
                        showWelcomeUI = ugcVM.ShowWelcomeUI;
                    });
                }
                else
                {
                    HelperLog.LogWithConsole($"ChaosCraft->RunApp warning: wrong parameters type");
                }
            }
            catch(Exception e)
            {
                HelperLog.LogWithConsole($"ChaosCraft->RunApp init parameters error: {e}");
            }

            bool isOpenFailed = false;
            await pluginRunnerLocker.WaitAsync();

            try
            {
                await ServiceProvider.GetInstance().GetWindowAlerts().OpenAlertApp(isAdmin, showIcon, showWelcomeUI);
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"ChaosCraft->RunApp error: {e}");
                ErrorUI?.Invoke(Lang.Instance.RunAlertAppError.Trans);
                isOpenFailed = true;
            }
            finally
            {
                pluginRunnerLocker.Release();
            }

            // CloseApp takes pluginRunnerLocker itself, so it is called only after the finally
            // above has released it.
            if (isOpenFailed)
            {
                await CloseApp();
                return false;
            }

            PostRunAppInit(ugcSender, isAdmin, showIcon, showWelcomeUI);
            return true;
        }

        /// <summary>
        /// Runs on the thread pool and is not awaited, so RunApp returns before this finishes.
        /// Exceptions are logged with the given prefix.
        /// </summary>
        private void PostRunAppInit(WebSocketUGC_Sender sender, bool isAdmin, bool showIcon, bool showWelcomeUI)
        {
            Task.Run(async () =>
            {
                // Stopping first means that when the app is launched again, the old waiting-window
                // task is stopped before a new one starts.
                sender.StopWaitingWindowTask();
                sender.StartWaitingWindowTask();
                // Waits 7000 ms, seven seconds, before hooking the pause callback and applying the
                // first priority status.
                await Task.Delay(7000);
                // Replaces any earlier callback. Pausing turns the manager off, and unpausing
                // recomputes the status on the UI dispatcher from the saved parameters and the
                // current window activity.
                sender.onIsEventsPausedChanged = (isPaused) =>
                {
                    if (isPaused)
                    {
                        SetPriorityManagerActivated(false).FireAndForgetSafeAsync();
                    }
                    else
                    {
                        Dispatcher.Invoke(() =>
                        {
                            UpdatePriorityManagerStatus(sender.IsTargetWindowActive);
                        });
                    }
                };
                await Dispatcher.InvokeAsync(() =>
                {
                    UpdatePriorityManagerStatus(sender.IsTargetWindowActive);
                });
                LogAppParametersToUnity(sender, isAdmin, showIcon, showWelcomeUI);
            }).RunTaskFireAndForgetSafe(HelperLog.LogWithConsole, "ChaosCraft->RunApp post run work ");
        }

        /// <summary>
        /// Stops the waiting-window task, turns the priority manager off and closes the alert app,
        /// all under pluginRunnerLocker. Any exception is logged and gives false, and the lock is
        /// released in every case.
        /// </summary>
        public async Task<bool> CloseApp()
        {
            await pluginRunnerLocker.WaitAsync();

            try
            {
                if (model.GetEventSender() is WebSocketUGC_Sender sender)
                {
                    sender.StopWaitingWindowTask();
                }

                await SetPriorityManagerActivated(false);

                await ServiceProvider.GetInstance().GetWindowAlerts().CloseAlertApp();

                return true;
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"ChaosCraft->CloseApp error: {e}");
                return false;
            }
            finally
            {
                pluginRunnerLocker.Release();
            }
        }

        /// <summary>
        /// Blocking counterpart of CloseApp that does not take pluginRunnerLocker. The two try
        /// blocks are separate, so a failure while stopping the sender's task still lets the
        /// priority manager stop and the app close.
        /// </summary>
        public bool CloseApp_Sync()
        {
            try
            {
                if (model.GetEventSender() is WebSocketUGC_Sender sender)
                {
                    sender.StopWaitingWindowTask();
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"ChaosCraft->CloseApp_Sync stop tasks error: {e}");
            }

            try
            {
                SetPriorityManagerActivated_Sync(false);
                ServiceProvider.GetInstance().GetWindowAlerts().CloseAlertApp_Sync();
                return true;
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"ChaosCraft->CloseApp_Sync close window error: {e}");
                return false;
            }
        }

        /// <summary>
        /// Reads ProcessExists under pluginRunnerLocker, so the check waits for any open or close
        /// in progress to finish.
        /// </summary>
        public async Task<bool> IsAppRun()
        {
            await pluginRunnerLocker.WaitAsync();

            try
            {
                return ServiceProvider.GetInstance().GetWindowAlerts().ProcessExists;
            }
            finally
            {
                pluginRunnerLocker.Release();
            }
        }

        /// <summary>
        /// Makes the same check without the lock, so it can run while an open or close is under
        /// way.
        /// </summary>
        public bool IsAppRun_Sync()
        {
            return ServiceProvider.GetInstance().GetWindowAlerts().ProcessExists;
        }
    }
}
