/*
 * Settings view model that ties an external alert app's lifetime to the integration. The app is
 * launched before integration starts if it isn't running already. It is closed after a stop once
 * AreIntegrationSourcesStopped reports true. RunApp reads launch options from the parameters view
 * model on its UI thread and opens the app. Seven seconds later it turns the
 * AlertWindowPriorityManager on or off from the saved IsForceFrontWindowNonTopmost value and
 * echoes the launch options through the event sender. Opening, closing and the running check share
 * pluginRunnerLocker so they never interleave, while the _Sync variants skip that semaphore.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json;
using HelperIO;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Service.EventSource;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using UnitySharedTools;

namespace InteractiveGameClientWPF.Feature
{
    public class GameSettingsViewModelJumpscare : GameSettingsNoInstallVM, IRunnableAppPlugin
    {
        /// <summary>
        /// Single-slot async lock; SemaphoreSlim isn't reentrant, so code holding it must not await
        /// IsAppRun or anything else that waits on it.
        /// </summary>
        protected System.Threading.SemaphoreSlim pluginRunnerLocker = new SemaphoreSlim(1, 1);
        
        /// <summary>
        /// Started and stopped only through SetPriorityManagerActivated and its _Sync twin.
        /// </summary>
        private readonly AlertWindowPriorityManager priorityManager = new AlertWindowPriorityManager();

        /// <summary>
        /// Title image for the Russian UI language, loaded on first use and cached.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage ruTitle = null;

        public const int DISCLAIMER_VIDEO_DURATION_IN_MS = 7000;

        public GameSettingsViewModelJumpscare(GameSettingsModel gameModel, Action<string> errorUI = null) :
            base(gameModel, errorUI)
        {
            HelperLog.LogConsole("GameSettingsViewModelJumpscare");
        }
        
        public override System.Windows.Media.Imaging.BitmapImage TitleImage
        {
            get
            {
                try
                {
                    // Exact match on the current language name; any other language gets the base
                    // image.
                    if (Lang.Instance.CurrentLang == "РУССКИЙ")
                    {
                        if (ruTitle == null)
                        {
                            var path = GetTitleResPath(model.Name + "_title_ru.png");
                            // A failed load caches Tools.ErrorTitleImage, so the file isn't read
                            // again; only a null ErrorTitleImage would leave ruTitle null and
                            // retry on the next get.
                            ruTitle = Tools.SafeLoadImage(path, UriKind.Absolute) ?? Tools.ErrorTitleImage;
                        }
                        return ruTitle ?? base.TitleImage;
                    }
                }
                catch (Exception ex)
                {
                    HelperLog.LogWithConsole($"Jumpscare get TitleImage error: {ex}");
                }
                
                return base.TitleImage;
            }
            protected set => base.TitleImage = value;
        }
        
        protected override async Task<bool> InternalStartIntegration(IntegrationEventSource.Platform platform)
        {
            // RunApp is tried only when the app isn't running; if it fails, the base integration
            // never starts and false is returned.
            if (!await IsAppRun() && !await RunApp())
            {
                return false;
            }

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
                // Sits in finally, so the close is attempted even when the base stop throws.
                if (AreIntegrationSourcesStopped())
                {
                    await CloseApp();
                }
            }
        }

        public async Task<bool> RunApp()
        {
            bool isAdmin = false;
            bool showIcon = false;
            bool showWelcomeUI = false;
            
            try
            {
                // The options are dependency properties, so they are read through the owning view
                // model's Dispatcher; a wrong type or any failure leaves all three false.
                if (ParametersViewModel is ParametersViewModelJumpscare vmJumpscare)
                {
                    await ParametersViewModel.Dispatcher.InvokeAsync(() =>
                    {
                        isAdmin = vmJumpscare.IsRunWithAdminRights;   
                        showIcon  = vmJumpscare.ShowInTaskbar;
                        showWelcomeUI = vmJumpscare.ShowWelcomeUI;
                    });
                }
                else HelperLog.LogWithConsole("Jumpscares->RunApp warning: wrong parameters type");
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"Jumpscares->RunApp init parameters error: {ex}");
            }
            
            // Held only around the open call and released before the CloseApp below, which waits
            // on it too.
            await pluginRunnerLocker.WaitAsync();
            bool isOpened = false;

            try
            {
                await ServiceProvider.GetInstance().GetWindowAlerts().OpenAlertApp(isAdmin, showIcon, showWelcomeUI);
                isOpened = true;
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"Jumpscares->RunApp error: {e}");
                ErrorUI?.Invoke(Lang.Instance.RunAlertAppError.Trans);
            }
            finally
            {
                pluginRunnerLocker.Release();
            }

            if (!isOpened)
            {
                // CloseApp waits on the same semaphore, so it runs only after finally has
                // released it.
                await CloseApp();
                return false;
            }
            
            // Post-launch work runs detached, so RunApp returns true right after a successful
            // open.
            TaskExtension.RunTaskFireAndForgetSafe(Task.Run(async () =>
            {
                await Task.Delay(DISCLAIMER_VIDEO_DURATION_IN_MS);
                // InvokeAsync with an async lambda yields an operation whose result is the inner
                // Task; the first await gets that Task, the second waits for the activation to
                // finish before logging.
                await await Dispatcher.InvokeAsync(async () => await UpdatePriorityManagerStatus());
                LogAppParametersToUnity(isAdmin, showIcon, showWelcomeUI);
            }), HelperLog.LogWithConsole, "Jumpscares->RunApp post run work ");
            
            return true;
        }

        public async Task<bool> CloseApp()
        {
            await pluginRunnerLocker.WaitAsync();
            
            try
            {
                // Passing false makes the && in SetPriorityManagerActivated short-circuit, so
                // IsAppRun isn't awaited; with true it would wait on the semaphore this method
                // already holds.
                await SetPriorityManagerActivated(false);
                await ServiceProvider.GetInstance().GetWindowAlerts().CloseAlertApp();
                return true;
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"Jumpscares->CloseApp error: {e}");
                return false;
            }
            finally
            {
                pluginRunnerLocker.Release();
            }

        }

        /// <summary>
        /// Same order as CloseApp but without pluginRunnerLocker, so it can run while an async open
        /// or close is in progress.
        /// </summary>
        public bool CloseApp_Sync()
        {
            try
            {
                SetPriorityManagerActivated_Sync(false);
                ServiceProvider.GetInstance().GetWindowAlerts().CloseAlertApp_Sync();
                return true;
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"Jumpscares->CloseApp_Sync error: {e}");
                return false;
            }
        }

        public async Task<bool> IsAppRun()
        {
            // Taken so the check can't interleave with an open or close.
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

        public bool IsAppRun_Sync()
        {
            return ServiceProvider.GetInstance().GetWindowAlerts().ProcessExists;
        }
        
        private void LogAppParametersToUnity(bool useAdminRights, bool showInTaskbar, bool showWelcomeUI)
        {
            string runParams =
                $"run app args: useAdminRights {useAdminRights}, showInTaskbar {showInTaskbar}, showWelcomeUI {showWelcomeUI}";
            // Commands go out only when the event sender is a WebSocketJumpscareSender; otherwise
            // nothing is sent.
            var unitySender = model.GetEventSender() as WebSocketJumpscareSender;
            
            unitySender?.SendCustomAlertCommand("echo " + runParams);

            Func<GameParametersBase> factory = ParametersViewModel.FactoryModParameters;
            if (factory != null)
            {
                // Serializes the current parameter object from FactoryModParameters to JSON.
                unitySender?.SendCustomAlertCommand("echo js model parameters: " + JsonConvert.SerializeObject(factory()));
            }
        }

        public async Task SetPriorityManagerActivated(bool isActivated)
        {
            try
            {
                // Starting needs both the flag and a running app; every other case stops the
                // manager, so true while the app is closed also stops it.
                if (isActivated && await IsAppRun())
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
                HelperLog.LogWithConsole($"Jumpscares async priority manager error: {e}");
            }
        }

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
                HelperLog.LogWithConsole($"Jumpscares sync priority manager error: {e}");
            }
        }

        /// <summary>
        /// Uses the saved parameters, not the live view model; when none are found the manager is
        /// left as it is. The local model hides the model field.
        /// </summary>
        private async Task UpdatePriorityManagerStatus()
        {
            var model = GameInfoProvider.GetInstance().GetGameParameters<ParametersModelJumpscare>(GameNames.jumpscare);
            if (model != null)
            {
                await SetPriorityManagerActivated(model.IsForceFrontWindowNonTopmost);
            }
        }
    }
}
