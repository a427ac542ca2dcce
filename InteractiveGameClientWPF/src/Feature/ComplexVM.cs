/*
 * Builds and wires the application's root view-model. The constructor creates the child
 * view-models, builds one settings model per GameNames key, hands that dictionary to the settings
 * and update view-models, and composes the window title. AfterLoadActions must be called once the
 * UI has loaded. It configures the server URL, pings the server with a fallback domain, and picks
 * between the plain and the automatic update check. Then, on the UI thread, it runs first-run
 * work, the account check, hotkeys and two external-event services whose queues are polled every
 * 200 ms. OnCloseActions and OnCloseBackgroundActions stop a running session and release the
 * test-events state on exit. Most of the file is per-game factory methods that fill version
 * tables, event senders, launcher ids and install hints, which GenerateGameModels gathers into one
 * dictionary.
 */
using HelperIO;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Feature.Pages.Dashboard;
using InteractiveGameClientWPF.Feature.Pages.Settings;
using InteractiveGameClientWPF.Feature.Pages.Settings.Game.MinecraftFabric;
using InteractiveGameClientWPF.Feature.Pages.Settings.Menu.InstallMenu;
using InteractiveGameClientWPF.Feature.Pages.Settings.Menu.InstallMenu.ButtonTriggers;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Service.ExternalEvents.Data;
using InteractiveGameClientWPF.Service.LauncherManager;
using InteractiveGameClientWPF.Service.SMM;
using InteractiveGameClientWPF.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// Derives from DependencyObject so ProgramName and IsTopMostParameterShortcut are bindable
    /// dependency properties. The cost is thread affinity: SetValue from a thread other than the
    /// owning one throws, which is why writes from background callbacks below go through
    /// this.Dispatcher. The instance registers itself with AppSettingsProvider in its constructor.
    /// Several event handlers reach it again through AppSettingsProvider.GetInstance().ComplexVM
    /// rather than through this.
    /// </summary>
    public class ComplexVM : DependencyObject
    {
        /// <summary>
        /// Created by field initializers, which run before the constructor body. So when the
        /// constructor passes ErrorUI as a callback to SettingsVM, EventsVM, TestEventsVM and
        /// UpdateVM, the error view-model that ErrorUI forwards to already exists.
        /// </summary>
        public ErrorVM ErrorVM { get; set; } = new ErrorVM();
        public ComplexAuthorizeVM ComplexAuthorizeVM { get; set; } = new ComplexAuthorizeVM();
        public DimBackgroundVM DimBackgroundVM { get; set; } = new DimBackgroundVM();
        /// <summary>
        /// The next six view-models have no initializer and are assigned only in the constructor,
        /// in an order that matters because some take others' results as arguments.
        /// </summary>
        public SelectingPageVM SelectingPageVM { get; set; }
        public EventsVM EventsVM { get; set; }
        public TestEventsVM TestEventsVM { get; set; }
        public UpdateVM UpdateVM { get; set; }
        public SettingsComplexVM SettingsVM { get; set; }
        public DashboardVM DashboardVM { get; set; }

        /// <summary>
        /// Registered without metadata, so the value is null until the constructor assigns the
        /// composed title. After that, only the subscription-change handler rewrites it, always on
        /// the UI thread.
        /// </summary>
        public static readonly DependencyProperty ProgramNameProperty = DependencyProperty.Register(
                                          "ProgramName", typeof(string), typeof(ComplexVM));

        /// <summary>
        /// Also registered without metadata, so it reads false until something sets it; this class
        /// never writes it.
        /// </summary>
        public static readonly DependencyProperty IsTopMostParameterShortcutProperty = DependencyProperty.Register(
                                         "IsTopMostParameterShortcut", typeof(bool), typeof(ComplexVM));
        /// <summary>
        /// Resolved in the constructor before GenerateGameModels runs, because GenerateZomboidModel
        /// joins its event file path onto this value. An empty string makes that model receive an
        /// empty path instead.
        /// </summary>
        public readonly string userProfilePath;
        /// <summary>
        /// Built once by GenerateGameModels and passed by reference to both SettingsComplexVM and
        /// UpdateVM, so both work on the same dictionary instance.
        /// </summary>
        private readonly Dictionary<GameNames, GameSettingsModel> gameModels;
        /// <summary>
        /// Must exist before GenerateGameModels, since the VersionedWebSocketSender instances for
        /// mc_fabric, hytale and gta5_modes take it in their constructors. All three senders share
        /// this single instance.
        /// </summary>
        private readonly ModDataFileStorage modDataStorage;


        /// <summary>
        /// The order of steps is load-bearing. Self-registration comes first, then shared settings,
        /// storage and the profile path. The game models follow, which need both of those.
        /// Settings, events and update view-models come next, and the title and subscription hook
        /// come last.
        /// </summary>
        public ComplexVM()
        {
            HelperLog.LogConsole("ComplexViewModel");

            // Runs before any child view-model is created, so the provider already holds this
            // instance while the rest of the constructor builds the children.
            AppSettingsProvider.GetInstance().RegisterComplexVM(this);
            HelperLog.LogConsole("AppSettingsProvider initiating completed");
            HelperLog.Log("initiating CommonSettingsVM");
            CommonSettingsVM commonSettingsVM = new CommonSettingsVM(); // init common settings to use in game vms for getting properties from settings like they exist in every games settings because of overriding
            this.DashboardVM = new DashboardVM();
            // Must precede GenerateGameModels: three event senders created there keep a reference
            // to this storage.
            this.modDataStorage = new ModDataFileStorage();
            // Must also precede GenerateGameModels, which reads userProfilePath when building the
            // zomboid event file path.
            this.userProfilePath = UserHelper.GetActiveUserProfilePath_OrCurrentUserSpecial();
            HelperLog.Log("initiating GenerateGameModels");
            // Every entry in GenerateGameModels is added with Dictionary.Add, so a repeated
            // GameNames key throws ArgumentException here and construction fails.
            this.gameModels = GenerateGameModels();
            HelperLog.Log("initiating SettingsVM");
            // SettingsComplexVM receives the shared game models, the CommonSettingsVM created
            // above and ErrorUI as a method-group callback for showing error messages.
            this.SettingsVM = new SettingsComplexVM(gameModels, commonSettingsVM, this.ErrorUI);

            HelperLog.Log("initiating SelectingPageVM");
            this.SelectingPageVM = new SelectingPageVM();

            HelperLog.Log("initiating EventsVM");
            // EventsVM has to exist before TestEventsVM, whose constructor takes the trigger
            // returned by EventsVM.GetTrigger().
            this.EventsVM = new EventsVM(this.ErrorUI);

            HelperLog.Log("initiating TestEventsVM");
            this.TestEventsVM = new TestEventsVM(this.EventsVM.GetTrigger(), this.ErrorUI);

            HelperLog.Log("initiating UpdateVM");
            // UpdateVM is given the same gameModels instance that SettingsVM received.
            this.UpdateVM = new UpdateVM(gameModels, this.ErrorUI);

            // Title composition: a fixed prefix plus ProgramVersion, then optional tags appended
            // in a fixed order. With debug on and the test server selected, the result is prefix,
            // version, " [DEBUG]", " [TEST SERVER]".
            string baseProgname = "GARVIVIK " + ProgramVersion;
            if (DebugSettingsFactory.IsDebug)
            {
                baseProgname += " [DEBUG]";
            }
            if (DebugSettingsFactory.GetSettings().UseTestServer)
            {
                baseProgname += " [TEST SERVER]";
            }
            // Assigned on the constructor's thread, which owns this DependencyObject, so no
            // dispatching is needed here.
            this.ProgramName = baseProgname;

            // baseProgname is captured by the closure, so each subscription change rebuilds from
            // the debug/test-server title. Subscribed appends " [PLUS]" and unsubscribed restores
            // the plain base, so repeated notifications never stack tags.
            ServiceProvider.GetInstance().GetEventEmitterService().AddHandler_OnSubChanged((SubscriptionService s, bool isSub) =>
            {
                // The subscription event may be raised from any thread, while ProgramName is
                // backed by SetValue, which requires the owning thread. InvokeAsync queues the
                // write to the UI thread without blocking the raising thread.
                this.Dispatcher.InvokeAsync(() =>
                {
                    this.ProgramName = isSub ? baseProgname + " [PLUS]" : baseProgname;
                });
            });
        }

        public string ProgramName
        {
            // Reads the dependency property and casts it to string; before the constructor assigns
            // the title, this is null.
            get => (string)GetValue(ProgramNameProperty);
            set => SetValue(ProgramNameProperty, value);
        }

        /// <summary>
        /// Static and evaluated on every access, so it reflects AppSettingsProvider's AppVersion at
        /// call time. The constructor reads it once to build the title, so later version changes do
        /// not reach ProgramName.
        /// </summary>
        public static string ProgramVersion
        {
            get
            {
                return AppSettingsProvider.GetInstance().AppVersion.Version;
            }
        }

        public bool IsTopMostParameterShortcut
        {
            // Unboxes the stored value; with no metadata the default is false, so the cast never
            // sees null.
            get => (bool)GetValue(IsTopMostParameterShortcutProperty);
            set => SetValue(IsTopMostParameterShortcutProperty, value);
        }

        /// <summary>
        /// Passed as a delegate to child view-models. The null-conditional means a message is
        /// silently dropped if ErrorVM has been replaced with null through its public setter.
        /// </summary>
        public void ErrorUI(string msg)
        {
            this.ErrorVM?.GenerateError(msg);
        }

        /// <summary>
        /// Sets the settings list in the window held by HookHotReload to its first entry, then runs
        /// the account-settings command of the tab selector. Both touch UI elements, so callers
        /// must be on the UI thread.
        /// </summary>
        public void SelectAccountSettings()
        {
            HelperLog.LogConsole("trigger SelectAccountSettings");
            HookHotReload.window.settingsListSelecter.SelectedIndex = 0;
            this.SettingsVM.TabSelectorVM.CmdShowAccountSettings.Execute(null);
        }

        /// <summary>
        /// Together with needProcessOnClosing, makes sure that of two overlapping OnCloseActions
        /// calls only the first runs the shutdown.
        /// </summary>
        private readonly object lockerIsProcessOnClosing = new object();
        private bool needProcessOnClosing = true;

        /// <summary>
        /// Shutdown runs as two independent try blocks. A failure while stopping the session is
        /// logged and does not prevent freeing the test-events state afterwards.
        /// </summary>
        public async Task OnCloseActions()
        {
            // Only the check-and-clear of the flag is under the lock. The awaits below run outside
            // it, since C# does not allow await inside a lock statement.
            lock (this.lockerIsProcessOnClosing)
            {
                // A second caller that arrives while the first is still awaiting returns at once,
                // skipping both the session stop and the test-events cleanup at the end.
                if (!this.needProcessOnClosing) return;
                this.needProcessOnClosing = false;
            }

            try
            {
                IGameSession gameSession = ServiceProvider.GetInstance().GetGameSessionService();
                // Only a started session has anything to stop. With no session, both stop commands
                // and the disposal of the two event services are skipped.
                if (gameSession.IsSessionStarted)
                {
                    GameNames name = gameSession.CurrentSessionGame;
                    GameSettingsVM game = GameInfoProvider.GetInstance().GetGameVM(name);

                    // The two stop commands are awaited in sequence, each tagged with the caller
                    // name for its own logging. The two services are disposed only after both
                    // finish. The as IDisposable cast yields null for implementations that are not
                    // disposable, and the null-conditional then skips Dispose.
                    await game.ExternalCmd_MenuStopTwitchSession("OnCloseActions ");
                    await game.ExternalCmd_MenuStopTikTokSession("OnCloseActions ");

                    // dispose servers
                    (ServiceProvider.GetInstance().GetExternalEventsService() as IDisposable)?.Dispose();
                    (ServiceProvider.GetInstance().GetOverlayEventsService() as IDisposable)?.Dispose();
                }
            }
            catch (Exception e)
            {
                // Any exception from the stop commands or disposal ends up here and is only
                // logged; execution continues to the finally and the cleanup block.
                HelperLog.LogWithConsole($"OnCloseActions session error: {e}");
            }
            finally
            {
                // Reset whether or not the session block succeeded, so a later call to
                // OnCloseActions runs the shutdown again instead of being suppressed for good.
                this.needProcessOnClosing = true;
            }

            try
            {
                // clear old commands setup of last used game
                await this.TestEventsVM.FreeLastUsedVM();
            }
            catch (Exception e)
            {
                // Logged separately from the session error so the two failures can be told apart.
                HelperLog.LogWithConsole($"OnCloseActions free test vm error: {e}");
            }
        }

        /// <summary>
        /// Synchronous counterpart for paths that cannot await. It only releases the test-events
        /// state and does not stop a running session or dispose the event services.
        /// </summary>
        public void OnCloseBackgroundActions()
        {
            try
            {
                // clear old commands setup of last used game
                this.TestEventsVM.FreeLastUsedVM_SyncClosed();
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"OnCloseBackgroundActions free test vm error: {e}");
            }
        }

        /// <summary>
        /// Hands ComplexAuthorizeVM.CheckAuth to DispatcherUtilityUI and does not await the
        /// resulting task; exceptions from it are passed to HelperLog.LogWithConsole.
        /// </summary>
        private void CheckAccountStatus()
        {
            DispatcherUtilityUI.RunAsyncDispatchedTask(this.ComplexAuthorizeVM.CheckAuth)
                .RunTaskFireAndForgetSafe(HelperLog.LogWithConsole);
        }
        /// <summary>
        /// Gives every game view-model its post-startup hook. Each call has its own try block, so
        /// one game throwing is logged with its key and the loop carries on with the remaining
        /// games.
        /// </summary>
        private void GameSettingsVMAfterLoadingTasks()
        {
            foreach (KeyValuePair<GameNames, GameSettingsVM> pair in this.SettingsVM.GamesVM)
            {
                try
                {
                    pair.Value.AfterAppLoadingTask();
                }
                catch (Exception e)
                {
                    HelperLog.LogWithConsole($"{pair.Key} AfterAppLoadingTask error: {e}");
                }
            }
        }

        /// <summary>
        /// Acts only on the first run. It clears the first-run flag, then sets the UI language from
        /// the system language. A null settings object or any later run leaves the language as
        /// stored.
        /// </summary>
        private void InitSystemLang(CommonSettingsVM commonSettingsVM)
        {
            if (commonSettingsVM != null
                && commonSettingsVM.IsFirstRunStartValue)
            {
                commonSettingsVM.SetIsFirstRun(false);
                commonSettingsVM.LangUI = HelperUI.ExistsLangs.SystemLang();
            }
        }

        /// <summary>
        /// Must be called after the UI has loaded. Synchronously it configures HerokuHelper from
        /// debug settings, returns early if UpdateVM is missing, and sets the first-run language.
        /// It then starts two background tasks that are not awaited: old-file cleanup, and the
        /// server ping followed by the rest of startup, which is marshalled back to the UI thread.
        /// </summary>
        public void AfterLoadActions()
        {
            HelperLog.LogConsole("AfterLoadActions");

            DebugSettingsFactory.Settings settings = DebugSettingsFactory.GetSettings();

            // Both server flags must be set before InitUrl builds the URL. InitUrl is called a
            // second time below if the ping falls back to the alternative domain.
            HerokuHelper.UseTestServer = settings.UseTestServer;
            HerokuHelper.CustomServerUrl = settings.CustomServerUrl;
            if (settings.UseTestServer)
            {
                HelperLog.LogWithConsole("test server is enabled");
            }
            HerokuHelper.InitUrl(); // must be executed after settingsVM initiating 
            UpdateVM updateVM = this.UpdateVM;
            // Returning here skips everything that follows, including the language setup, update
            // checks, hotkeys and event services, although the server URL has already been
            // initialised.
            if (updateVM == null)
            {
                HelperLog.LogWithConsole("AfterLoadActions warning: null updateVM");
                return;
            }
            // May be null if SettingsVM is null; InitSystemLang checks for that.
            CommonSettingsVM commonSettingsVM = SettingsVM?.CommonSettingsVM;
            this.InitSystemLang(commonSettingsVM);
            // File cleanup runs on the thread pool so it does not block the UI. Deleting old app
            // files and clearing old backups run in that order, and any exception is logged
            // through HelperLog.
            _ = Task.Run(() =>
            {
                updateVM.DeleteOldAppFilesTask();
                UpdateModel.ClearOldBackups();
            })
                .FireAndForgetSafeAsync(HelperLog.LogWithConsole);
            // First settles which server domain to use, then performs the UI-bound startup inside
            // Dispatcher.Invoke. That call blocks this pool thread until the UI thread has run the
            // whole block. The outer task is given no exception handler, unlike the cleanup task
            // above.
            _ = Task.Run(async () =>
            {
                // checking update and reloading
                if (settings.UseAlternativeServer || !await this.PingServer(timeoutInSec: 10))
                {
                    // Reached when the alternative server is forced, or the primary ping fails
                    // within 10 seconds. Because of the short-circuit, the primary is never pinged
                    // when UseAlternativeServer is set. The domain flag is switched and the URL
                    // rebuilt, then a 30-second ping decides only whether the offline error is
                    // shown.
                    HelperLog.LogWithConsole("try to use alternative server");
                    HerokuHelper.UseAlternativeDomain = true;
                    HerokuHelper.InitUrl();
                    if (!await this.PingServer(timeoutInSec: 30))
                    {
                        // The error is shown but startup is not aborted: update checks and event
                        // registration still run against the alternative URL.
                        this.ErrorUI(Lang.Instance.ServerOfflineErr.Trans);
                    }
                }
                // Invoke executes the block synchronously on the UI thread, so the steps below run
                // strictly in order and may touch dependency properties and UI-bound view-models.
                this.Dispatcher.Invoke(() =>
                {
                    // Update choice. Disabled auto-update or a cached experimental build always
                    // use the plain CheckUpdate. Otherwise CheckAutoUpdate is chosen only when
                    // NeedAutoUpdate is set and the stored last-run version is non-empty and
                    // differs from the running version.
                    if (settings.DisableAutoUpdate
                        || AppContentSettings.IsExperimentalAppCached)
                    {
                        HelperLog.LogWithConsole("DisableAutoUpdate prevents auto-update");
                        updateVM.CheckUpdate()
                            .RunTaskFireAndForgetSafe(HelperLog.LogWithConsole);
                    }
                    else
                    {
                        IAppSettingsProvider service = AppSettingsProvider.GetInstance();
                        var storedLastExecutedAppVersion = commonSettingsVM.SettingsModel.StoredLastExecutedAppVersion;
                        // for AV devs
                        if (commonSettingsVM != null
                            && commonSettingsVM.NeedAutoUpdate
                            && storedLastExecutedAppVersion != service.AppVersion.Version
                            && !string.IsNullOrEmpty(storedLastExecutedAppVersion))
                        {
                            // Example: NeedAutoUpdate true, stored version differs from
                            // service.AppVersion.Version → CheckAutoUpdate. Stored version equal
                            // to the running one, or null or empty, falls to CheckUpdate below.
                            // Both calls are fire-and-forget with errors logged.
                            updateVM.CheckAutoUpdate().RunTaskFireAndForgetSafe(HelperLog.LogWithConsole);
                        }
                        else
                        {
                            updateVM.CheckUpdate().RunTaskFireAndForgetSafe(HelperLog.LogWithConsole);
                        }
                    }
                    // These run right after the update check has been started, not after it
                    // finishes, since the update calls are not awaited.
                    this.AppFirstRunTask();
                    this.GameSettingsVMAfterLoadingTasks();
                    this.CheckAccountStatus();

                    // send app launch data to SMM
                    string guid = commonSettingsVM.GUID ?? "";
                    // The log line contains only what SafeTruncate returns for 30% of the GUID
                    // length, rounded down by the int cast. A 36-character GUID gives 10, and a
                    // GUID under 4 characters gives 0. A null GUID was already replaced by an
                    // empty string, so Length cannot throw.
                    string guidMasked = guid.SafeTruncate((int)(guid.Length * 0.3));
                    HelperLog.LogWithConsole($"Common settings info: {commonSettingsVM.LangUI} {Lang.Instance.CurrentLangJsonKey} {guidMasked}");
                    // Reports the launch through ServiceSMM together with the current language key
                    // read from Lang.Instance.
                    ServiceSMM.SendAppLaunched(Lang.Instance.CurrentLangJsonKey);

                    // hotkeys
                    RegisterGlobalHotkeys();

                    // The event services start after hotkeys and first-run work.
                    // RegisterExternalEvents returns at once unless the debug setting
                    // ForceAutoEnablingDeckSocket is on, while the overlay service below is always
                    // started.
                    RegisterExternalEvents(settings);
                    RegisterOverlayEvents();
                    // The version report is started last and not awaited.
                    RunUpdateServerAppVersionTask();
                });
            })
                .FireAndForgetSafeAsync(handler: null);
        }

        /// <summary>
        /// Turns HerokuHelper.PingFinishOpen into a bool: completing normally means true, and any
        /// exception is logged and means false. The caller uses 10 seconds for the first try and 30
        /// for the fallback domain.
        /// </summary>
        private async Task<bool> PingServer(int timeoutInSec)
        {
            try
            {
                await HerokuHelper.PingFinishOpen(timeoutInSec);
                return true;
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"ping server error: {e}");
                return false;
            }
        }

        /// <summary>
        /// sends app version and current license. Retruns invalid license in case when it's invalid
        /// </summary>
        private void RunUpdateServerAppVersionTask()
        {
            // Reads GUID and version from the AppSettingsProvider singleton rather than from a
            // local settings object. The check is started without awaiting, and errors go to
            // HelperLog.
            IAppSettingsProvider service = AppSettingsProvider.GetInstance();
            HerokuHelper.IsValidGUID(service.CommonSettings.GUID, service.CommonInfo.GetAppVersion())
                .RunTaskFireAndForgetSafe(HelperLog.LogWithConsole);
        }

        /// <summary>
        /// Callbacks and subscriptions are registered before StartServer, so a client connecting
        /// right after start already finds its handlers. Any exception during this setup is caught
        /// and logged, and the app keeps running without the service.
        /// </summary>
        private void RegisterExternalEvents(DebugSettingsFactory.Settings settings)
        {
            if (!settings.ForceAutoEnablingDeckSocket) // for tests
            {
                return;
            }

            try
            {
                IExternalEventsService service = ServiceProvider.GetInstance().GetExternalEventsService();

                // Each new client connection triggers ExternalEventsOnConnectedAction, which
                // pushes the current lists and session state.
                service.RegisterOnConnectedAction(this.ExternalEventsOnConnectedAction);

                // Four message names are subscribed: repeat_last_activated_event, change_cost,
                // change_integration_status and cost_preset_list_by_game_id.
                this.RegisterExternalEvent_RepeatLastActivatedEvent(service);
                this.RegisterExternalEvent_ChangeCostPreset(service);
                this.RegisterExternalEvent_ChangeIntegrationStatus(service);
                this.RegisterExternalEvent_CostPresetListAnyGame(service);

                // handling events
                _ = Task.Run(async () =>
                {
                    // The poll loop never exits: every 200 ms it processes queued messages for as
                    // long as the process lives. The task is discarded, and the surrounding catch
                    // covers only the synchronous setup, not this loop.
                    while (true)
                    {
                        await service.ProcessReceivedMessages();
                        await Task.Delay(200);
                    }
                });

                // Started last, once the connect callback, subscriptions and poll loop are in
                // place.
                service.StartServer();
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"RegisterExternalEvents error: {e}");
            }
        }

        /// <summary>
        /// Runs on each new client connection. The three list messages are queued to the UI thread
        /// with InvokeAsync and not awaited, so the dashboard info and session state below may be
        /// sent before them.
        /// </summary>
        private void ExternalEventsOnConnectedAction()
        {
            IExternalEventsService service = ServiceProvider.GetInstance().GetExternalEventsService();

            // send game list
            this.Dispatcher.InvokeAsync(() =>
            {
                service.SendExternalEvent("game_list", new GameList());
                service.SendExternalEvent("cost_preset_list", new CostPresetListActiveGame());
                service.SendExternalEvent("game_install_list", new GameInstallStateList());
            });

            // Goes through the AppSettingsProvider singleton to reach this instance's DashboardVM.
            AppSettingsProvider.GetInstance().ComplexVM.DashboardVM.SendInfoToExternalAPI();

            IGameSession gameSession = ServiceProvider.GetInstance().GetGameSessionService();

            // send session state
            GameNames gameNameState = gameSession.CurrentSessionGame;
            // With no current session game, nothing more is sent. Otherwise exactly one status
            // goes out: "start" when the session state is started, and "stop" for every other
            // state.
            if (GameNames.is_empty == gameNameState)
            {
                return;
            }
            GameSettingsVM vm = GameInfoProvider.GetInstance().GetGameVM(gameNameState);
            if (SessionState.started == gameSession.CurrentSessionState)
            {
                vm.SendStatusToExternalApps(status: "start");
            }
            else
            {
                vm.SendStatusToExternalApps(status: "stop");
            }
        }

        /// <summary>
        /// Ignores the message body and replays the last activated event on the UI thread. Awaiting
        /// the DispatcherOperation finishes once the async lambda has returned its task, not when
        /// RepeatLastEvent completes.
        /// </summary>
        private void RegisterExternalEvent_RepeatLastActivatedEvent(IExternalEventsService service)
        {
            service.SubscribeOnExternalEvent("repeat_last_activated_event", async (string data) =>
            {
                await this.Dispatcher.InvokeAsync(async () =>
                {
                    await AppSettingsProvider.GetInstance().ComplexVM.EventsVM.GetTrigger().RepeatLastEvent();
                });
            });
        }

        /// <summary>
        /// Parses the body into ChangeCostPreset, and a null EventData is logged and dropped before
        /// any UI work. Otherwise, on the UI thread, the game id is normalised by
        /// ExternalEventsUtil.GetValidGameId and the game view-model is looked up. That game's
        /// events settings then switch to presetId, while an unknown game is logged and ignored.
        /// </summary>
        private void RegisterExternalEvent_ChangeCostPreset(IExternalEventsService service)
        {
            service.SubscribeOnExternalEvent("change_cost", async (string data) =>
            {
                ChangeCostPreset eventObj = new ChangeCostPreset(data);
                ChangeCostPreset.CostData eventData = eventObj.EventData;
                if (eventData == null)
                {
                    HelperLog.LogWithConsole("SubscribeOnExternalEvent change_cost eventData is null");
                    return;
                }
                await this.Dispatcher.InvokeAsync(async () =>
                {
                    string gameId = ExternalEventsUtil.GetValidGameId(eventData.gameId);
                    GameSettingsVM gameVM = GameInfoProvider.GetInstance().GetGameVM(gameId);
                    if (gameVM == null)
                    {
                        HelperLog.LogWithConsole($"External event change_cost warning: can't find gameId {gameId}");
                        return;
                    }
                    await gameVM.MenuViewModel.EventsSettingsVM.ChangeSelectedPreset(eventData.presetId);
                });
            });
        }

        /// <summary>
        /// Request/response pair: a request named cost_preset_list_by_game_id is answered with an
        /// event of the same name. The reply carries the preset list for the normalised game id and
        /// is built on the UI thread.
        /// </summary>
        private void RegisterExternalEvent_CostPresetListAnyGame(IExternalEventsService service)
        {
            service.SubscribeOnExternalEvent("cost_preset_list_by_game_id", async (string data) =>
            {
                CostPresetListAnyGame eventObj = CostPresetListAnyGame.GenerateCostPresetListFromJSON(data);
                CostPresetListAnyGame.CostPresetListData eventData = eventObj.EventData;
                if (eventData == null)
                {
                    HelperLog.LogWithConsole("SubscribeOnExternalEvent cost_preset_list_by_game_id eventData is null");
                    return;
                }
                await this.Dispatcher.InvokeAsync(() =>
                {
                    string gameId = ExternalEventsUtil.GetValidGameId(eventData.gameId);
                    service.SendExternalEvent("cost_preset_list_by_game_id", new CostPresetListAnyGame(gameId));
                });
            });
        }

        /// <summary>
        /// Handles remote start and stop. "stop" ignores the game id in the message and stops
        /// whatever game the current session belongs to. "start" uses the normalised game id from
        /// the message and runs that game's start command. Any other status matches no case and is
        /// ignored.
        /// </summary>
        private void RegisterExternalEvent_ChangeIntegrationStatus(IExternalEventsService service)
        {
            service.SubscribeOnExternalEvent("change_integration_status", async (string data) =>
            {
                ChangeIntegrationStatus eventManager = new ChangeIntegrationStatus(data);
                ChangeIntegrationStatus.IntegrationStatusData eventData = eventManager.EventData;
                IGameSession gameSession = ServiceProvider.GetInstance().GetGameSessionService();
                // The null check comes after the session service is fetched but before any use of
                // it.
                if (eventData == null)
                {
                    HelperLog.LogWithConsole("SubscribeOnExternalEvent change_integration_status eventData is null");
                    return;
                }
                switch (eventData.status)
                {
                    case "stop":
                        {
                            // Returns early when no session game is set, so a stop request with
                            // nothing running does nothing.
                            GameNames gameNameStop = gameSession.CurrentSessionGame;
                            if (GameNames.is_empty == gameNameStop)
                            {
                                return;
                            }
                            GameSettingsVM gameVM = GameInfoProvider.GetInstance().GetGameVM(gameNameStop);
                            await gameVM.ExternalCmd_MenuStopTwitchSession("stop event "); // any program can stop any game by event
                            await gameVM.ExternalCmd_MenuStopTikTokSession("stop event ");
                            break;
                        }

                    case "start":
                        {
                            string gameId = ExternalEventsUtil.GetValidGameId(eventData.gameId);
                            // A GetValidGameId result equal to the is_empty name counts as no
                            // target; the message is logged and nothing starts.
                            if (gameId == GameNames.is_empty.ToString())
                            {
                                HelperLog.LogWithConsole($"External event change_integration_status warning: latest session is empty");
                                break;
                            }
                            GameSettingsVM targetGameVM = GameInfoProvider.GetInstance().GetGameVM(gameId);
                            // InvokeAsync with an async lambda yields a DispatcherOperation<Task>.
                            // The first await obtains the inner task once the lambda has started
                            // on the UI thread, and the second waits for the start command to
                            // finish.
                            await await this.Dispatcher.InvokeAsync(async () =>
                            {
                                await targetGameVM.CmdMenuStartTwitchSession.ExecuteAsync();
                            });
                            break;
                        }
                }
            });
        }

        /// <summary>
        /// Same setup as RegisterExternalEvents, but on the overlay service and without the debug
        /// gate or any subscriptions: connect callback, endless 200 ms poll loop, then StartServer.
        /// Setup exceptions are logged.
        /// </summary>
        private void RegisterOverlayEvents()
        {
            try
            {
                // jumpscare events
                IExternalEventsService service = ServiceProvider.GetInstance().GetOverlayEventsService();

                service.RegisterOnConnectedAction(this.OverlayEventsOnConnectedAction);

                // handling events
                _ = Task.Run(async () =>
                {
                    while (true)
                    {
                        await service.ProcessReceivedMessages();
                        await Task.Delay(200);
                    }
                });

                service.StartServer();
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"RegisterOverlayEvents error: {e}");
            }
        }

        /// <summary>
        /// On each overlay connection, queues work on the UI thread and does not await it. The work
        /// sends a default-constructed ChangeIntegrationStatus, builds the trigger list, awaits its
        /// Init and then sends it.
        /// </summary>
        private void OverlayEventsOnConnectedAction()
        {
            IExternalEventsService service = ServiceProvider.GetInstance().GetOverlayEventsService();

            this.Dispatcher.InvokeAsync(async () =>
            {
                service.SendExternalEvent("change_integration_status", new ChangeIntegrationStatus());
                HelperLog.LogWithConsole("prepare tiktok triggers external event");
                // Uses the cached subscription value rather than querying again, so the trigger
                // list reflects the state as last cached.
                bool isSub = ServiceProvider.GetInstance().GetSubscriptionService().IsSubCachedValue;
                TikTokOverlayTriggers triggers = new TikTokOverlayTriggers(isSub);
                await triggers.Init();
                service.SendExternalEvent("tiktok_overlay_triggers", triggers);
            });
        }

        /// <summary>
        /// Registers hotkeys only when DebugSettingsFactory.IsDebug is true and the jumpscare game
        /// info exists. A missing game is logged and nothing is registered, and any registration
        /// error is caught and logged.
        /// </summary>
        private void RegisterGlobalHotkeys()
        {
            try
            {
                if (DebugSettingsFactory.IsDebug)
                {
                    IGlobalHotkeys service = ServiceProvider.GetInstance().GetGlobalHotkeys();
                    IAlertWindowManager alerts = ServiceProvider.GetInstance().GetWindowAlerts();

                    IGameInfo gameInfo = AppSettingsProvider.GetInstance().CommonInfo.GetGameInfo(GameNames.jumpscare);
                    if (gameInfo != null)
                    {
                        // Escape sends stop_alerts only when the game's event sender is a
                        // WebSocketJumpscareSender. With any other sender type the cast yields
                        // null and the key does nothing.
                        service.AddHotkey(MacrosUtility.Keyboard.Keys.Escape, () =>
                        {
                            (gameInfo.GetEventSender() as WebSocketJumpscareSender)?.SendCustomAlertCommand("stop_alerts");
                        }, null, false, true, false); // norepeat

                        // F11 queues the replay on the UI thread through the Dispatcher; F12 calls
                        // DebugForceInit directly in the hotkey callback.
                        service.AddHotkey(MacrosUtility.Keyboard.Keys.F11, () =>
                        {
                            this.Dispatcher.InvokeAsync(() =>
                            {
                                this.EventsVM.GetTrigger().RepeatLastEvent();
                            });
                        }, null, false, true, false); // norepeat

                        service.AddHotkey(MacrosUtility.Keyboard.Keys.F12, () =>
                        {
                            alerts.DebugForceInit();
                        }, null, false, true, false); // norepeat
                    }
                    else
                    {
                        HelperLog.LogWithConsole($"RegisterGlobalHotkeys can't find game jumpscare");
                    }
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"RegisterGlobalHotkeys error: {e}");
            }
        }

        /// <summary>
        /// Runs only when a GUID is present and IsFirstRunStartValue reads false. It then clears
        /// the first-run flag and sends the chat settings. A null settings object makes
        /// IsNullOrEmpty true through the ?., so the &amp;&amp; short-circuits before the property
        /// read.
        /// </summary>
        private void AppFirstRunTask()
        {
            HelperLog.LogDebugWithConsole("checking first run");
            CommonSettingsVM сommonSettings = AppSettingsProvider.GetInstance().CommonSettings;
            if (!string.IsNullOrEmpty(сommonSettings?.GUID)
                && !сommonSettings.IsFirstRunStartValue)
            {
                HelperLog.LogWithConsole("app first run init");
                сommonSettings.SetIsFirstRun(false);
                сommonSettings.SendChatSettings();
            }
        }

        /// <summary>
        /// Picks one of two pages by comparing the current UI language name with one fixed value.
        /// GenerateGameModels hands this method to TriggerOpenUrl as a delegate, not as a string.
        /// </summary>
        private string GetCorrectMoonloaderUrl_GTA_SA()
        {
            if (Lang.Instance.CurrentLang == "РУССКИЙ")
            {
                return "https://www.blast.hk/threads/13305/";
            }
            return "https://gtaforums.com/topic/890987-moonloader/";
        }

        // The Forest
        private GameSettingsModelVersionListValidateExe GenerateForestModel()
        {
            // Two versions. The client is runnable and serves as both default and initial. The
            // dedicated server is not runnable and hides the session button and the test-event,
            // price, parameter and preview-shortcut menus.
            GameNames game = GameNames.forest;

            string defaultVersion = ForestVersion.client.ToString();
            string initialVersion = ForestVersion.client.ToString();

            Dictionary<string, VersionInfo> versions = new Dictionary<string, VersionInfo>();
            // SystemInstallingNames gives candidate names for locating the installation: the plain
            // title and the store folder name from GetSteamAppRegeditFolder.
            // NeedFindInstallingPath is switched on below.
            versions.Add(ForestVersion.client.ToString(), new VersionInfo()
            {
                VersionId = ForestVersion.client.ToString(),
                DisplayedText = "The Forest",
                ModFileSuffix = "",
                IsRunnable = true,
                SystemInstallingNames = new List<string>(2) { "The Forest", GetSteamAppRegeditFolder("242760") },
                ShowOpenModFolderBlock = true,
            });
            versions.Add(ForestVersion.dedicated_server.ToString(), new VersionInfo()
            {
                VersionId = ForestVersion.dedicated_server.ToString(),
                DisplayedText = "Dedicated Server",
                ModFileSuffix = "_dedicated",
                ForceHideSessionButton = true,
                ForceHideTestEventsMenu = true,
                ForceHidePricesMenu = true,
                ForceHideParametersMenu = true,
                ForceHidePreviewShortcutsBlock = true,
                IsRunnable = false,
                SystemInstallingNames = new List<string>(1) { "The Forest Dedicated Server" },
            });

            // The event file path is relative, as the relativeEventFilePath parameter of
            // FileSender shows elsewhere. It is built with Path.Combine so the separator matches
            // the platform.
            GameSettingsModelVersionListValidateExe forestModel = new GameSettingsModelVersionListValidateExe(game, defaultVersion, initialVersion, versions)
            {
                EventSender = new FileSender(Path.Combine("GarviVik_InteractiveModData", "events.txt")),
                GuideURL = "https://modguide.example/configure/forest",
            };

            // Maps each version id to its own executable and uses the same keys as the versions
            // dictionary above.
            forestModel.VersionExecutableFileList = new Dictionary<string, string>
            {
                { ForestVersion.client.ToString(), "TheForest.exe" },
                { ForestVersion.dedicated_server.ToString(), "TheForestDedicatedServer.exe" },
            };
            forestModel.NeedFindInstallingPath = true;
            return forestModel;
        }

        // Grand Theft Auto V
        private GameSettingsModel GenerateGTA5_Model() => new GameSettingsModelLauncher(name: GameNames.gta5)
        {
            ExtraMods = new List<BaseModExtraInstallButtonVM>
            {
                new ModInstallButtonWithImageVM("gta5_scriptHookV", new TriggerOpenUrl("http://www.dev-c.com/gtav/scripthookv/")),
            },
            EventSender = new WebSocketSender(
                GameNames.gta5,
                13719,
                "/garvivik_gta5"),
            ExecutableFileName = "GTAVLauncher.exe",
            ValidatingExecutableFileName = "GTA5.exe",
            GuideURL = "https://modguide.example/configure/gta-5",
            NeedFindInstallingPath = true,
            SystemInstallingNames = new List<string> { GetSteamAppRegeditFolder(STEAM_GTA5_ID) },
            LauncherGameInfo = new LauncherGameInfo
            {
                SteamGameId = STEAM_GTA5_ID,
                SteamArgs = GAME_RUN_ARGS_GTA5,
                EpicGamesGameId = EPICGAMES_GTA5_ID,
            },
        };

        // Grand Theft Auto V - Challenge
        private GameSettingsModel GenerateGTA5_Challenge_Model()
        {
            // Single-version table: initialVersion is also passed as the default. The extra-mods
            // list is attached to that version rather than to the model.
            string initialVersion = GTA5_Challenge_Version.road_with_vehicles.ToString();
            var extraMods = new List<BaseModExtraInstallButtonVM>
            {
                new ModInstallButtonWithImageVM("gta5_scriptHookV", new TriggerOpenUrl("http://www.dev-c.com/gtav/scripthookv/")),
            };
            return new GameSettingsModelVersionListValidateExe(
                GameNames.gta5_challenge,
                initialVersion,
                initialVersion,
                new Dictionary<string, VersionInfo>
                {
                    {
                        initialVersion, new VersionInfo()
                        {
                            VersionId = initialVersion,
                            DisplayedText = "Road Challenge",
                            ModFileSuffix = "_road",
                            IsRunnable = true,
                            ShowOpenModFolderBlock = true,
                            ExtraMods = extraMods,
                        }
                    },
                })
            {
                // Shares the GTA5 constants with GenerateGTA5_Model. The run-argument constant is
                // supplied twice, as LauncherGameInfo.SteamArgs and as DirectGameLaunchArgs.
                EventSender = new WebSocketSender(GameNames.gta5_challenge, 13715, "/garvivik_gta5_challenge"),
                GuideURL = "https://modguide.example/configure/gta-5-challenge",
                ExecutableFileName = "GTAVLauncher.exe",
                ValidatingExecutableFileName = "GTA5.exe",
                LauncherGameInfo = new LauncherGameInfo
                {
                    SteamGameId = STEAM_GTA5_ID,
                    SteamArgs = GAME_RUN_ARGS_GTA5,
                    EpicGamesGameId = EPICGAMES_GTA5_ID,
                },
                DirectGameLaunchArgs = GAME_RUN_ARGS_GTA5,
                SystemInstallingNames = new List<string> { GetSteamAppRegeditFolder(STEAM_GTA5_ID) },
                NeedFindInstallingPath = true,
            };
        }

        /// <summary>
        /// Prefixes the store id, so "242760" gives "Steam App 242760". Factories list this as a
        /// second candidate next to the display name in SystemInstallingNames.
        /// </summary>
        private string GetSteamAppRegeditFolder(string steamGameID)
        {
            return "Steam App " + steamGameID;
        }

        // Sons Of The Forest 2
        private GameSettingsModelVersionListValidateExe GenerateForest2Model()
        {
            // One version that is always installed, with the install path and button hidden. The
            // mod and its loader are offered as two extra link buttons, and the dashboard shows an
            // open-install-page entry.
            GameNames game = GameNames.forest2;

            string initialVersion = Forest2Version.client_bep_in_ex.ToString();

            string thunderstore_global_linkC = "https://thunderstore.io/c/sons-of-the-forest/p/GarviVik/GarviVik_Twitch_Integration_for_SOTF/";
            string thunderstore_global_linkBepInEx = "https://thunderstore.io/c/sons-of-the-forest/p/BepInEx/BepInExPack_IL2CPP/v/6.0.667/";

            Dictionary<string, VersionInfo> versions = new Dictionary<string, VersionInfo>()
            {
                {
                    Forest2Version.client_bep_in_ex.ToString(),
                    new VersionInfo
                    {
                        VersionId = Forest2Version.client_bep_in_ex.ToString(),
                        DisplayedText = "Sons Of The Forest",
                        IsAlwaysInstalled = true,
                        HideInstallingPath = true,
                        HideInstallingButton = true,
                        ShowOpenInstallPageOnDashboard = true,
                        ExtraModsCustomText = Lang.Instance.ExtraModBepInExText,
                        ExtraMods = new List<BaseModExtraInstallButtonVM>
                        {
                            new ModInstallButtonWithImageVM("garvivik_mod_short", new TriggerOpenUrl(thunderstore_global_linkC)),
                            new ModInstallButtonWithImageVM("bep_in_ex_short", new TriggerOpenUrl(thunderstore_global_linkBepInEx)),
                        },
                    }
                },
            };

            // defaultVersionId is passed by name and equals initialVersion. Events go through a
            // MultiFileSender combining two senders. The first is a MemoryFileSender given a name,
            // a mutex name and a numeric argument. The second is a FileSender writing to an
            // absolute temp path; its relative path is null because the full path is given.
            GameSettingsModelVersionListValidateExe forestModel = new GameSettingsModelVersionListValidateExe(
                game, defaultVersionId: Forest2Version.client_bep_in_ex.ToString(),
                initialVersion, versions)
            {
                LauncherGameInfo = new LauncherGameInfo
                {
                    SteamGameId = "463209",
                },
                GuideURL = "https://modguide.example/configure/forest2",
                EventSender = new MultiFileSender(
                    new MemoryFileSender("garvivik_events_file", "garvivik_events_mutex", 10000), // heroku play2 event can had long bor/server response
                    new FileSender(relativeEventFilePath: null, fullEventFilePath: FileSender.GetCustomTempFilePath("sons_of_the_forest.txt"))),
                VersionExecutableFileList = new Dictionary<string, string>
                {
                    { Forest2Version.client_bep_in_ex.ToString(), "SonsOfTheForest.exe" },
                },
            };

            return forestModel;
        }

        // Elden Ring
        private GameSettingsModelChaosPlugin GenerateEldenRingModel()
        {
            // The plugin id string is reused as FileName. The same chaosPlugin object is
            // registered under both versions in ThirdPartyTools, so a change to it shows up for
            // both.
            string v1_10 = EldenRingVersion.elden_ring_v1d10.ToString();
            string v1_10_init = "elden_ring_plugin_v1d10";
            string seamless = EldenRingVersion.elden_ring_seamless.ToString();
            List<string> systemInstallingNames = new List<string> { "ELDEN RING", GetSteamAppRegeditFolder("1245620") };
            ThirdPartyToolSetupInfo chaosPlugin = new ThirdPartyToolSetupInfo()
            {
                Id = v1_10_init,
                FileName = v1_10_init,
                FileExt = ".zip",
                DisplayedName = "Elden Ring plugin",
                IsChaosPlugin = true,
            };

            // v1_10 is both default and initial. The seamless version is always installed, not
            // runnable, and hides the install menu, path and button.
            GameSettingsModelEldenRing model = new GameSettingsModelEldenRing(v1_10, v1_10,
                new Dictionary<string, VersionInfo>
                {
                    {
                        v1_10, new VersionInfo()
                        {
                            VersionId = v1_10,
                            DisplayedText = "Elden Ring",
                            ModFileSuffix = "_v1d10",
                            SystemInstallingNames = systemInstallingNames,
                            IsRunnable = true,
                        }
                    },
                    {
                        seamless, new VersionInfo()
                        {
                            VersionId = seamless,
                            DisplayedText = "Elden Ring (Seamless Co-op)",
                            IsAlwaysInstalled = true,
                            ForceHideInstallMenu = true,
                            HideInstallingPath = true,
                            HideInstallingButton = true,
                            IsRunnable = false,
                        }
                    },
                })
            {
                // TargetProcessName, ExecutableFileName and InstallFolderByExeTargetFileName all
                // name the same executable base. UseExeFileToSelectInstallFolder is also switched
                // on.
                TargetProcessName = "eldenring",
                LauncherGameInfo = new LauncherGameInfo { SteamGameId = "1245620" },
                GuideURL = "https://modguide.example/configure/eldenring",
                EventSender = new WebSocketSender(GameNames.eldenring, 13715, "/garvivik_mod_console"),
                ExecutableFileName = "eldenring.exe",
                NeedFindInstallingPath = true,
                UseExeFileToSelectInstallFolder = true,
                InstallFolderByExeTargetFileName = "eldenring.exe",
                ThirdPartyTools = new Dictionary<string, List<ThirdPartyToolSetupInfo>>
                {
                    { v1_10, new List<ThirdPartyToolSetupInfo> { chaosPlugin } },
                    { seamless, new List<ThirdPartyToolSetupInfo> { chaosPlugin } },
                },
            };

            return model;
        }

        // Skyrim
        private GameSettingsModelSkyrim GenerateSkyrimModel()
        {
            // Keyed by SkyrimVersion. Each entry holds one tool archive whose Id and FileName
            // encode the tool build and game build, all with a .7z extension and SKSE_LINK as
            // site. Every version in the table below has exactly one entry here: six in each.
            var thirdParty = new Dictionary<string, List<ThirdPartyToolSetupInfo>>
            {
                {
                    SkyrimVersion.v2_0_20.ToString(), new List<ThirdPartyToolSetupInfo>
                    {
                        new ThirdPartyToolSetupInfo
                        {
                            Id = "SKSE",
                            FileName = "skse",
                            FileExt = ".7z",
                            DisplayedName = "SKSE Special Edition build 2.0.20 (1.5.97)",
                            Site = SKSE_LINK,
                        },
                    }
                },
                {
                    SkyrimVersion.v2_2_2.ToString(), new List<ThirdPartyToolSetupInfo>
                    {
                        new ThirdPartyToolSetupInfo
                        {
                            Id = "SKSE_AE",
                            FileName = "skse_ae",
                            FileExt = ".7z",
                            DisplayedName = "SKSE Anniversary Edition build 2.2.2 (1.6.640)",
                            Site = SKSE_LINK,
                        },
                    }
                },
                {
                    SkyrimVersion.v2_2_5.ToString(), new List<ThirdPartyToolSetupInfo>
                    {
                        new ThirdPartyToolSetupInfo
                        {
                            Id = "SKSE_AE_2.2.5_1.6.1130",
                            FileName = "skse_ae_2.2.5_1.6.1130",
                            FileExt = ".7z",
                            DisplayedName = "SKSE Anniversary Edition build 2.2.5 (1.6.1130)",
                            Site = SKSE_LINK,
                        },
                    }
                },
                {
                    SkyrimVersion.v2_2_6.ToString(), new List<ThirdPartyToolSetupInfo>
                    {
                        new ThirdPartyToolSetupInfo
                        {
                            Id = "SKSE_AE_2.2.6_1.6.1170",
                            FileName = "skse_ae_2.2.6_1.6.1170",
                            FileExt = ".7z",
                            DisplayedName = "SKSE Anniversary Edition build 2.2.6 (1.6.1170)",
                            Site = SKSE_LINK,
                        },
                    }
                },
                {
                    SkyrimVersion.v2_3_0.ToString(), new List<ThirdPartyToolSetupInfo>
                    {
                        new ThirdPartyToolSetupInfo
                        {
                            Id = "SKSE_AE_2.3.0_1.7.99",
                            FileName = "skse_ae_2.3.0_1.7.99",
                            FileExt = ".7z",
                            DisplayedName = "SKSE Anniversary Edition build 2.3.0 (1.7.99)",
                            Site = SKSE_LINK,
                        },
                    }
                },
                {
                    SkyrimVersion.v2_3_1.ToString(), new List<ThirdPartyToolSetupInfo>
                    {
                        new ThirdPartyToolSetupInfo
                        {
                            Id = "SKSE_AE_2.3.1_1.7.104",
                            FileName = "skse_ae_2.3.1_1.7.104",
                            FileExt = ".7z",
                            DisplayedName = "SKSE Anniversary Edition build 2.3.1 (1.7.104)",
                            Site = SKSE_LINK,
                        },
                    }
                },
            };
            // A single list instance shared by all six versions, so editing it through one version
            // affects the others.
            var systemInstallingNames = new List<string> { "The Elder Scrolls V: Skyrim Special Edition", GetSteamAppRegeditFolder("489830") };
            // Default is v2_3_1 and initial is v2_2_2, so the two differ. ModFileSuffix encodes
            // both builds, for example "_ae_2.03.01_1.7.104" for v2_3_1. v2_2_2 keeps the shorter
            // "_ae", and v2_0_20 sets none. Only v2_3_1 and v2_3_0 carry the extra-mod link
            // button.
            GameSettingsModelSkyrim model = new GameSettingsModelSkyrim(
                GameNames.skyrim,
                SkyrimVersion.v2_3_1.ToString(),
                SkyrimVersion.v2_2_2.ToString(),
                new Dictionary<string, VersionInfo>
                {
                    {
                        SkyrimVersion.v2_3_1.ToString(), new VersionInfo()
                        {
                            VersionId = SkyrimVersion.v2_3_1.ToString(),
                            ModFileSuffix = "_ae_2.03.01_1.7.104",
                            DisplayedText = "[LATEST] Skyrim AE v1.7.104 (SKSE 2.3.1)",
                            UseLangPostfixInModFileName = true,
                            IsRunnable = true,
                            SystemInstallingNames = systemInstallingNames,
                            ExtraModsCustomText = Lang.Instance.ExtraModSKSEText,
                            ExtraMods = new List<BaseModExtraInstallButtonVM>
                            {
                                // skse
                                new ModInstallButtonWithImageVM("skse", new TriggerOpenUrl(SKSE_LINK)),
                            },
                        }
                    },
                    {
                        SkyrimVersion.v2_3_0.ToString(), new VersionInfo()
                        {
                            VersionId = SkyrimVersion.v2_3_0.ToString(),
                            ModFileSuffix = "_ae_2.03.00_1.7.99",
                            DisplayedText = "Skyrim AE v1.7.99 (SKSE 2.3.0)",
                            UseLangPostfixInModFileName = true,
                            IsRunnable = true,
                            SystemInstallingNames = systemInstallingNames,
                            ExtraModsCustomText = Lang.Instance.ExtraModSKSEText,
                            ExtraMods = new List<BaseModExtraInstallButtonVM>
                            {
                                // skse
                                new ModInstallButtonWithImageVM("skse", new TriggerOpenUrl(SKSE_LINK)),
                            },
                        }
                    },
                    {
                        SkyrimVersion.v2_2_6.ToString(), new VersionInfo()
                        {
                            VersionId = SkyrimVersion.v2_2_6.ToString(),
                            ModFileSuffix = "_ae_2.02.06_1.6.1170",
                            DisplayedText = "Skyrim AE v1.6.1170 (SKSE 2.2.6)",
                            UseLangPostfixInModFileName = true,
                            IsRunnable = true,
                            SystemInstallingNames = systemInstallingNames,
                        }
                    },
                    {
                        SkyrimVersion.v2_2_5.ToString(), new VersionInfo()
                        {
                            VersionId = SkyrimVersion.v2_2_5.ToString(),
                            ModFileSuffix = "_ae_2.02.05_1.6.1130",
                            DisplayedText = "Skyrim AE v1.6.1130 (SKSE 2.2.5)",
                            UseLangPostfixInModFileName = true,
                            IsRunnable = true,
                            SystemInstallingNames = systemInstallingNames,
                        }
                    },
                    {
                        SkyrimVersion.v2_2_2.ToString(), new VersionInfo()
                        {
                            VersionId = SkyrimVersion.v2_2_2.ToString(),
                            ModFileSuffix = "_ae",
                            DisplayedText = "Skyrim AE v1.6.640 (SKSE 2.2.2)",
                            UseLangPostfixInModFileName = true,
                            IsRunnable = true,
                            SystemInstallingNames = systemInstallingNames,
                        }
                    },
                    {
                        SkyrimVersion.v2_0_20.ToString(), new VersionInfo()
                        {
                            VersionId = SkyrimVersion.v2_0_20.ToString(),
                            DisplayedText = "[OLD] Skyrim SE v1.5.97 (SKSE 2.0.20)",
                            UseLangPostfixInModFileName = true,
                            IsRunnable = true,
                            SystemInstallingNames = systemInstallingNames,
                        }
                    },
                })
            {
                // ValidatingExecutableFileNames accepts any of four executables, while the launch
                // executable differs from all four.
                EventSender = new FileSender("events.txt"),
                ExecutableFileName = "skse64_loader.exe",
                ValidatingExecutableFileNames = new string[] { "SkyrimSE.exe", "TESV.exe", "SkyrimLauncher.exe", "SkyrimSELauncher.exe" },
                GuideURL = "https://modguide.example/configure/skyrim-se",
                NeedFindInstallingPath = true,
                ThirdPartyTools = thirdParty,
            };

            return model;
        }

        // Minecraft
        private GameSettingsModelVersionList GenerateMinecraftModel()
        {
            // Seven curseForge entries are always installed with the install path and button
            // hidden, and they share one link button. The nineteen forge entries each carry a
            // ModFileSuffix and a link to a matching installer page.
            GameNames game = GameNames.minecraft;

            // newCfDefault supplies only the default id; initialVersion names the same enum member
            // directly, so both are curseForge26_1.
            MinecraftVersion newCfDefault = MinecraftVersion.curseForge26_1;
            string defaultVersion = newCfDefault.ToString();
            string initialVersion = MinecraftVersion.curseForge26_1.ToString();

            // Filled with Dictionary.Add, so adding the same MinecraftVersion member twice throws.
            Dictionary<string, VersionInfo> versions = new Dictionary<string, VersionInfo>();
            versions.Add(MinecraftVersion.curseForge26_1.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .curseForge26_1.ToString(),
                DisplayedText = "CurseForge 26.*",
                IsAlwaysInstalled = true,
                HideInstallingPath = true,
                HideInstallingButton = true,
                ExtraModsCustomText = Lang.Instance.ExtraModCurseForgeText,
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                        new ModInstallButtonWithImageVM(
                            "minecraft_curse_forge",
                            new TriggerOpenUrl("https://www.curseforge.com/minecraft/mc-mods/minecraft-twitch-integration/files")),
                },
            });
            // curseForge entries differ only in id and DisplayedText; no ModFileSuffix is set for
            // any of them.
            versions.Add(MinecraftVersion.curseForge1_21.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .curseForge1_21.ToString(),
                DisplayedText = "CurseForge 1.21.*",
                IsAlwaysInstalled = true,
                HideInstallingPath = true,
                HideInstallingButton = true,
                ExtraModsCustomText = Lang.Instance.ExtraModCurseForgeText,
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                        new ModInstallButtonWithImageVM(
                            "minecraft_curse_forge",
                            new TriggerOpenUrl("https://www.curseforge.com/minecraft/mc-mods/minecraft-twitch-integration/files")),
                },
            });
            versions.Add(MinecraftVersion.curseForge1_20.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .curseForge1_20.ToString(),
                DisplayedText = "CurseForge 1.20.*",
                IsAlwaysInstalled = true,
                HideInstallingPath = true,
                HideInstallingButton = true,
                ExtraModsCustomText = Lang.Instance.ExtraModCurseForgeText,
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                        new ModInstallButtonWithImageVM(
                            "minecraft_curse_forge",
                            new TriggerOpenUrl("https://www.curseforge.com/minecraft/mc-mods/minecraft-twitch-integration/files")),
                },
            });
            versions.Add(MinecraftVersion.curseForge1_19.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .curseForge1_19.ToString(),
                DisplayedText = "CurseForge 1.19.0-4",
                IsAlwaysInstalled = true,
                HideInstallingPath = true,
                HideInstallingButton = true,
                ExtraModsCustomText = Lang.Instance.ExtraModCurseForgeText,
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                        new ModInstallButtonWithImageVM(
                            "minecraft_curse_forge",
                            new TriggerOpenUrl("https://www.curseforge.com/minecraft/mc-mods/minecraft-twitch-integration/files")),
                },
            });
            versions.Add(MinecraftVersion.curseForge1_18.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .curseForge1_18.ToString(),
                DisplayedText = "CurseForge 1.18.1-2",
                IsAlwaysInstalled = true,
                HideInstallingPath = true,
                HideInstallingButton = true,
                ExtraModsCustomText = Lang.Instance.ExtraModCurseForgeText,
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                        new ModInstallButtonWithImageVM(
                            "minecraft_curse_forge",
                            new TriggerOpenUrl("https://www.curseforge.com/minecraft/mc-mods/minecraft-twitch-integration/files")),
                },
            });
            versions.Add(MinecraftVersion.curseForge1_16_5.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .curseForge1_16_5.ToString(),
                DisplayedText = "CurseForge 1.16.5",
                IsAlwaysInstalled = true,
                HideInstallingPath = true,
                HideInstallingButton = true,
                ExtraModsCustomText = Lang.Instance.ExtraModCurseForgeText,
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                        new ModInstallButtonWithImageVM(
                            "minecraft_curse_forge",
                            new TriggerOpenUrl("https://www.curseforge.com/minecraft/mc-mods/minecraft-twitch-integration/files")),
                },
            });
            versions.Add(MinecraftVersion.curseForge1_16_1.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .curseForge1_16_1.ToString(),
                DisplayedText = "CurseForge 1.16.1",
                IsAlwaysInstalled = true,
                HideInstallingPath = true,
                HideInstallingButton = true,
                ExtraModsCustomText = Lang.Instance.ExtraModCurseForgeText,
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                        new ModInstallButtonWithImageVM(
                            "minecraft_curse_forge",
                            new TriggerOpenUrl("https://www.curseforge.com/minecraft/mc-mods/minecraft-twitch-integration/files")),
                },
            });
            // forge suffixes spell the version with "d" for each dot, for example forge1_21_9
            // gives "_forge_v1d21d9".
            versions.Add(MinecraftVersion.forge26_1.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .forge26_1.ToString(),
                DisplayedText = "Forge 26.*",
                ModFileSuffix = "_forge_v26d1",
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                    new ModInstallButtonWithImageVM("minecraft_forge", new TriggerOpenUrl("https://files.minecraftforge.net/net/minecraftforge/forge/index_26.1.2.html")),
                }
            });
            versions.Add(MinecraftVersion.forge1_21_9.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .forge1_21_9.ToString(),
                DisplayedText = "Forge 1.21.9-10",
                ModFileSuffix = "_forge_v1d21d9",
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                    new ModInstallButtonWithImageVM("minecraft_forge", new TriggerOpenUrl("https://files.minecraftforge.net/net/minecraftforge/forge/index_1.21.9.html")),
                }
            });
            versions.Add(MinecraftVersion.forge1_21_7.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .forge1_21_7.ToString(),
                DisplayedText = "Forge 1.21.7-8",
                ModFileSuffix = "_forge_v1d21d7",
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                    new ModInstallButtonWithImageVM("minecraft_forge", new TriggerOpenUrl("https://files.minecraftforge.net/net/minecraftforge/forge/index_1.21.7.html")),
                }
            });
            versions.Add(MinecraftVersion.forge1_21_6.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .forge1_21_6.ToString(),
                DisplayedText = "Forge 1.21.6",
                ModFileSuffix = "_forge_v1d21d6",
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                    new ModInstallButtonWithImageVM("minecraft_forge", new TriggerOpenUrl("https://files.minecraftforge.net/net/minecraftforge/forge/index_1.21.6.html")),
                }
            });
            versions.Add(MinecraftVersion.forge1_21_5.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .forge1_21_5.ToString(),
                DisplayedText = "Forge 1.21.5",
                ModFileSuffix = "_forge_v1d21d5",
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                    new ModInstallButtonWithImageVM("minecraft_forge", new TriggerOpenUrl("https://files.minecraftforge.net/net/minecraftforge/forge/index_1.21.5.html")),
                }
            });
            versions.Add(MinecraftVersion.forge1_21_3.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .forge1_21_3.ToString(),
                DisplayedText = "Forge 1.21.3-4",
                ModFileSuffix = "_forge_v1d21d3",
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                    new ModInstallButtonWithImageVM("minecraft_forge", new TriggerOpenUrl("https://files.minecraftforge.net/net/minecraftforge/forge/index_1.21.3.html")),
                }
            });
            // forge1_21 departs from the pattern: the suffix is "_forge_v1d21d0" while the
            // displayed text and link name 1.21.1.
            versions.Add(MinecraftVersion.forge1_21.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .forge1_21.ToString(),
                DisplayedText = "Forge 1.21.1",
                ModFileSuffix = "_forge_v1d21d0",
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                    new ModInstallButtonWithImageVM("minecraft_forge", new TriggerOpenUrl("https://files.minecraftforge.net/net/minecraftforge/forge/index_1.21.1.html")),
                }
            });
            versions.Add(MinecraftVersion.forge1_20_6.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .forge1_20_6.ToString(),
                DisplayedText = "Forge 1.20.6",
                ModFileSuffix = "_forge_v1d20d6",
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                    new ModInstallButtonWithImageVM("minecraft_forge", new TriggerOpenUrl("https://files.minecraftforge.net/net/minecraftforge/forge/index_1.20.6.html")),
                }
            });
            versions.Add(MinecraftVersion.forge1_20_3.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .forge1_20_3.ToString(),
                DisplayedText = "Forge 1.20.3-4",
                ModFileSuffix = "_forge_v1d20d3",
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                    new ModInstallButtonWithImageVM("minecraft_forge", new TriggerOpenUrl("https://files.minecraftforge.net/net/minecraftforge/forge/index_1.20.3.html")),
                }
            });
            versions.Add(MinecraftVersion.forge1_20_2.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .forge1_20_2.ToString(),
                DisplayedText = "Forge 1.20.2",
                ModFileSuffix = "_forge_v1d20d2",
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                    new ModInstallButtonWithImageVM("minecraft_forge", new TriggerOpenUrl("https://files.minecraftforge.net/net/minecraftforge/forge/index_1.20.2.html")),
                }
            });
            versions.Add(MinecraftVersion.forge1_20_1.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .forge1_20_1.ToString(),
                DisplayedText = "Forge 1.20.1",
                ModFileSuffix = "_forge_v1d20d1",
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                    new ModInstallButtonWithImageVM("minecraft_forge", new TriggerOpenUrl("https://files.minecraftforge.net/net/minecraftforge/forge/index_1.20.1.html")),
                }
            });
            versions.Add(MinecraftVersion.forge1_20.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .forge1_20.ToString(),
                DisplayedText = "Forge 1.20.0",
                ModFileSuffix = "_forge_v1d20",
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                    new ModInstallButtonWithImageVM("minecraft_forge", new TriggerOpenUrl("https://files.minecraftforge.net/net/minecraftforge/forge/index_1.20.html")),
                }
            });
            versions.Add(MinecraftVersion.forge1_19_4.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .forge1_19_4.ToString(),
                DisplayedText = "Forge 1.19.4",
                ModFileSuffix = "_forge_v1d19d4",
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                    new ModInstallButtonWithImageVM("minecraft_forge", new TriggerOpenUrl("https://files.minecraftforge.net/net/minecraftforge/forge/index_1.19.4.html")),
                }
            });
            versions.Add(MinecraftVersion.forge1_19_3.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .forge1_19_3.ToString(),
                DisplayedText = "Forge 1.19.3",
                ModFileSuffix = "_forge_v1d19d3",
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                    new ModInstallButtonWithImageVM("minecraft_forge", new TriggerOpenUrl("https://files.minecraftforge.net/net/minecraftforge/forge/index_1.19.3.html")),
                }
            });
            // forge1_19 uses the suffix "_forge_v1d19", while the separate forge1_19_0 entry below
            // uses "_forge_v1d19d0", so the two stay distinct.
            versions.Add(MinecraftVersion.forge1_19.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .forge1_19.ToString(),
                DisplayedText = "Forge 1.19.1-2",
                ModFileSuffix = "_forge_v1d19",
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                    new ModInstallButtonWithImageVM("minecraft_forge", new TriggerOpenUrl("https://files.minecraftforge.net/net/minecraftforge/forge/index_1.19.2.html")),
                }
            });
            versions.Add(MinecraftVersion.forge1_19_0.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .forge1_19_0.ToString(),
                DisplayedText = "Forge 1.19.0",
                ModFileSuffix = "_forge_v1d19d0",
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                    new ModInstallButtonWithImageVM("minecraft_forge", new TriggerOpenUrl("https://files.minecraftforge.net/net/minecraftforge/forge/index_1.19.html")),
                }
            });
            // forge1_18 is the only forge entry with an empty ModFileSuffix.
            versions.Add(MinecraftVersion.forge1_18.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .forge1_18.ToString(),
                DisplayedText = "Forge 1.18.1-2",
                ModFileSuffix = "",
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                    new ModInstallButtonWithImageVM("minecraft_forge", new TriggerOpenUrl("https://files.minecraftforge.net/net/minecraftforge/forge/index_1.18.2.html")),
                }
            });
            versions.Add(MinecraftVersion.forge1_16_5.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .forge1_16_5.ToString(),
                DisplayedText = "Forge 1.16.5",
                ModFileSuffix = "_forge_v1d16d5",
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                    new ModInstallButtonWithImageVM("minecraft_forge", new TriggerOpenUrl("https://files.minecraftforge.net/net/minecraftforge/forge/index_1.16.5.html")),
                }
            });
            versions.Add(MinecraftVersion.forge1_16_1.ToString(), new VersionInfo()
            {
                VersionId = MinecraftVersion
               .forge1_16_1.ToString(),
                DisplayedText = "Forge 1.16.1",
                ModFileSuffix = "_forge_v1d16d1",
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                {
                    new ModInstallButtonWithImageVM("minecraft_forge", new TriggerOpenUrl("https://files.minecraftforge.net/net/minecraftforge/forge/index_1.16.1.html")),
                }
            });

            // Every version shares one WebSocketSender with the "/garvivik" path; there is no
            // per-version sender here.
            GameSettingsModelVersionList minecraftModel = new GameSettingsModelVersionList(game, defaultVersion, initialVersion, versions)
            {
                EventSender = new WebSocketSender(GameNames.minecraft, 13715, "/garvivik"),
                GuideURL = "https://modguide.example/configure/minecraft",
            };
            return minecraftModel;
        }

        // MinecraftFabric
        private GameSettingsModelVersionList GenerateMinecraftFabricModel()
        {
            // Two versions, both always installed, with curseforge as default and initial. One
            // VersionedWebSocketSender built on modDataStorage serves the whole model.
            var curseForgeVersion = MinecraftFabricVersion.curseforge.ToString();
            var standaloneVersion = MinecraftFabricVersion.standalone.ToString();

            // new game model system of versions
            VersionedWebSocketSender eventSender = new VersionedWebSocketSender(this.modDataStorage, GameNames.mc_fabric, 13715, "/garvivik_mc_fabric");
            string curseForgeLink = "https://www.curseforge.com/minecraft/mc-mods/minecraft-twitch-integration/files";
            List<BaseModExtraInstallButtonVM> extraCurseForgeMods = new List<BaseModExtraInstallButtonVM>()
            {
                new ModInstallButtonWithImageVM("minecraft_curse_forge", new TriggerOpenUrl(curseForgeLink)),
            };
            // Loader and API link buttons are used only by the standalone version; the curseforge
            // version has its own single-button list.
            List<BaseModExtraInstallButtonVM> extraMods = new List<BaseModExtraInstallButtonVM>();
            const string modrinthLinkFabricApiFinal = "https://modrinth.com/mod/fabric-api/versions?c=release";
            extraMods.Add(new ModInstallButtonWithImageVM("minecraft_fabric_loader", new TriggerOpenUrl("https://fabricmc.net/use/installer/")));
            extraMods.Add(new ModInstallButtonWithImageVM("minecraft_fabric_api", new TriggerOpenUrl(modrinthLinkFabricApiFinal)));
            Dictionary<string, VersionInfo> versions = new Dictionary<string, VersionInfo>() {
                {
                    curseForgeVersion,
                    new VersionInfo()
                    {
                        VersionId = curseForgeVersion,
                        DisplayedText = "CurseForge",
                        IsAlwaysInstalled = true,
                        HideInstallingPath = true,
                        HideInstallingButton = true,
                        ShowOpenGuideOnInstallingPage = true,
                        ShowModLinkOnDashboard = true,
                        ModLinkOnDashboardDescriptionText = Lang.Instance.PreviewCurseForgeModLinkDescription,
                        ModLinkOnDashboardButtonText = Lang.Instance.PreviewOpenCurseForgeModLinkBtn,
                        ModLinkOnDashboard = curseForgeLink,
                        ExtraMods = extraCurseForgeMods,
                        ExtraModsCustomText = Lang.Instance.ExtraModCurseForgeText,
                    }
                },
                {
                    standaloneVersion,
                    new VersionInfo()
                    {
                        VersionId = standaloneVersion,
                        DisplayedText = "Fabric Standalone",
                        IsAlwaysInstalled = true,
                        HideInstallingPath = true,
                        HideInstallingButton = true,
                        ShowOpenModFolderBlock = true,
                        ShowOpenInstallPageOnDashboard = true,
                        ShowOpenGuideOnInstallingPage = true,
                        OpenInstallPageOnDashboardButtonText = Lang.Instance.PreviewBtnInstall,
                        OpenInstallPageOnDashboardDescriptionText = Lang.Instance.BtnSetup,
                        OpenInstallPageOnDashboardBottomDescriptionText = Lang.Instance.PreviewMcFabricInstallBottomDescription,
                        ExtraMods = extraMods,
                        ExtraModsCustomText = Lang.Instance.ExtraModFabricApiText,
                    }
                },
            };
            // The GameSettingsFabricModel subclass receives curseForgeVersion as both default and
            // initial.
            var gameSettingsModel = new GameSettingsFabricModel(GameNames.mc_fabric, curseForgeVersion, curseForgeVersion, versions)
            {
                EventSender = eventSender,
                GuideURL = "https://modguide.example/configure/minecraft_fabric",
            };
            return gameSettingsModel;
        }

        // S.T.A.L.K.E.R.: Anomaly
        private GameSettingsModelVersionListValidateExe GenerateStalkerAnomModel()
        {
            // Default is v1_5_2 but initial is v1_5_1. v1_5_1 keeps an empty ModFileSuffix, while
            // v1_5_2 uses "_v1d5d2". No NeedFindInstallingPath or SystemInstallingNames are set
            // for this game.
            GameNames game = GameNames.stalker_anom;

            var defaultVersion = StalkerAnomVersion.v1_5_2.ToString();
            var initialVersion = StalkerAnomVersion.v1_5_1.ToString();

            Dictionary<string, VersionInfo> versions = new Dictionary<string, VersionInfo>();
            versions.Add(StalkerAnomVersion.v1_5_2.ToString(), new VersionInfo()
            {
                VersionId = StalkerAnomVersion.v1_5_2.ToString(),
                DisplayedText = "Anomaly 1.5.2 & 1.5.3",
                ExtraModsCustomText = Lang.Instance.ExtraModStalkerAnomalyText,
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                    {
                        new ModInstallButtonWithImageVM("stalker_anomaly", new TriggerOpenUrl("https://www.moddb.com/mods/stalker-anomaly/")),
                    },
                ModFileSuffix = "_v1d5d2",
                IsRunnable = true,
            });
            versions.Add(StalkerAnomVersion.v1_5_1.ToString(), new VersionInfo()
            {
                VersionId = StalkerAnomVersion.v1_5_1.ToString(),
                DisplayedText = "Anomaly 1.5.1",
                ExtraModsCustomText = Lang.Instance.ExtraModStalkerAnomalyText,
                ExtraMods = new List<BaseModExtraInstallButtonVM>
                    {
                        new ModInstallButtonWithImageVM("stalker_anomaly", new TriggerOpenUrl("https://www.moddb.com/mods/stalker-anomaly/")),
                    },
                ModFileSuffix = "",
                IsRunnable = true,
            });
            // The event file path is relative to the game folder and built with Path.Combine
            // across four segments.
            return new GameSettingsModelVersionListValidateExe(game, defaultVersion, initialVersion, versions)
            {
                EventSender = new FileSender(Path.Combine("gamedata", "scripts", "garvivik", "events.txt")),
                GuideURL = "https://modguide.example/configure/stalker-anomaly",
                ExecutableFileName = "AnomalyLauncher.exe",
            };
        }

        /// <summary>
        /// Single-version model built through the GameSettingsModelGreenHell subclass but returned
        /// as its base type.
        /// </summary>
        private GameSettingsModelVersionListValidateExe GenerateGreenHellModel()
        {
            var defaultVersion = GreenHellVersion.doorstop.ToString();
            var initialVersion = GreenHellVersion.doorstop.ToString();

            var game = new GameSettingsModelGreenHell(
                GameNames.greenhell,
                defaultVersion,
                initialVersion,
                new Dictionary<string, VersionInfo>
                {
                    {
                        GreenHellVersion.doorstop.ToString(), new VersionInfo()
                        {
                            VersionId = GreenHellVersion.doorstop.ToString(),
                            DisplayedText = "Green Hell standalone",
                            ModFileSuffix = "_doorstop",
                            IsRunnable = true,
                            SystemInstallingNames = new List<string> { "Green Hell", GetSteamAppRegeditFolder("815370") },
                            ShowOpenModFolderBlock = true,
                        }
                    },
                })
            {
                NeedFindInstallingPath = true,
                EventSender = new WebSocketSender(GameNames.greenhell, 13715, "/garvivik_greenhell"),
                GuideURL = "https://modguide.example/configure/greenhell",
                ExecutableFileName = "GH.exe",
                LauncherGameInfo = new LauncherGameInfo { SteamGameId = "815370" },
            };

            return game;
        }

        // Hades 2
        private GameSettingsModelVersionListValidateExe GenerateHades2Model()
        {
            // Two versions. standalone installs locally with the "_standalone" suffix. mod_loader
            // is always installed, forced through the store launcher, and links the dashboard to
            // the mod page.
            string defaultVersion = Hades2Version.standalone.ToString();
            string initialVersion = Hades2Version.standalone.ToString();

            GameSettingsModelHades2 model = new GameSettingsModelHades2(GameNames.hades2,
                defaultVersion,
                initialVersion,
                new Dictionary<string, VersionInfo>
                {
                    {
                        Hades2Version.standalone.ToString(), new VersionInfo()
                        {
                            VersionId = Hades2Version.standalone.ToString(),
                            DisplayedText = "Hades II (standalone)",
                            IsRunnable = true,
                            ModFileSuffix = "_standalone",
                            SystemInstallingNames = new List<string> { "Hades II", GetSteamAppRegeditFolder("1145350") },
                        }
                    },
                    {
                        Hades2Version.mod_loader.ToString(), new VersionInfo()
                        {
                            VersionId = Hades2Version.mod_loader.ToString(),
                            DisplayedText = "Hades II (Thunderstore)",
                            IsRunnable = true,
                            ForceSteamLauncher = true,
                            IsAlwaysInstalled = true,
                            HideInstallingPath = true,
                            HideInstallingButton = true,
                            ShowOpenInstallPageOnDashboard = true,
                            ModLinkOnDashboard = "https://thunderstore.io/c/hades-ii/p/GarviVik/GarviVik_Hades2_TwitchIntegration/",
                            ExtraModsCustomText = Lang.Instance.SetupText,
                            ExtraMods = new List<BaseModExtraInstallButtonVM>
                            {
                                new ModInstallButtonWithImageVM("garvivik_mod", new TriggerOpenUrl("https://thunderstore.io/c/hades-ii/p/GarviVik/GarviVik_Hades2_TwitchIntegration/")),
                            }
                        }
                    },
                })
            {
                // The event file sits at a per-game temp path from GetCustomTempFilePathByGame.
                // The executable lives in a subfolder joined with Path.Combine.
                NeedFindInstallingPath = true,
                EventSender = new FileSender(relativeEventFilePath: null, fullEventFilePath: FileSender.GetCustomTempFilePathByGame(GameNames.hades2, "events.txt")),
                ExecutableFileName = Path.Combine("Ship", "Hades2.exe"),
                GuideURL = "https://modguide.example/configure/hades2",
                LauncherGameInfo = new LauncherGameInfo { SteamGameId = "1145350" },
            };

            return model;
        }

        // Valheim
        private GameSettingsModelVersionListValidateExe GenerateValheimModel()
        {
            // doorstop is both default and initial. bepinex is always installed and not runnable.
            // SystemInstallingNames lists three candidates, including a beta folder name, and the
            // list capacity of 3 matches that count.
            var defaultVersion = ValheimVersion.doorstop.ToString();
            var initialVersion = ValheimVersion.doorstop.ToString();

            var game = new GameSettingsModelVersionListValidateExe(
                GameNames.valheim,
                defaultVersion,
                initialVersion,
                new Dictionary<string, VersionInfo>
                {
                    {
                        ValheimVersion.doorstop.ToString(), new VersionInfo()
                        {
                            VersionId = ValheimVersion.doorstop.ToString(),
                            DisplayedText = "Valheim standalone",
                            ModFileSuffix = "",
                            IsRunnable = true,
                            SystemInstallingNames = new List<string>(3) { "Valheim", "Valheim BETA", GetSteamAppRegeditFolder("892970") },
                            ShowOpenModFolderBlock = true,
                        }
                    },
                    {
                        ValheimVersion.bepinex.ToString(), new VersionInfo()
                        {
                            VersionId = ValheimVersion.bepinex.ToString(),
                            DisplayedText = "Valheim BepInEx",
                            ExtraModsCustomText = Lang.Instance.ExtraModBepInExText,
                            ExtraMods = new List<BaseModExtraInstallButtonVM>
                            {
                                new ModInstallButtonWithImageVM("garvivik_mod", new TriggerOpenUrl("https://valheim.thunderstore.io/package/GarviVik/GarviVikTwitchIntegration/")),
                                new ModInstallButtonWithImageVM("bep_in_ex", new TriggerOpenUrl("https://valheim.thunderstore.io/package/denikson/BepInExPack_Valheim/")),
                            },
                            ModFileSuffix = "_bepinex",
                            IsAlwaysInstalled = true,
                            IsRunnable = false,
                            HideInstallingPath = true,
                            HideInstallingButton = true,
                            ShowOpenInstallPageOnDashboard = true,
                        }
                    },
                })
            {
                EventSender = new WebSocketSender(GameNames.valheim, 13715, "/garvivik_valheim"),
                GuideURL = "https://modguide.example/configure/valheim",
                ExecutableFileName = "valheim.exe",
                NeedFindInstallingPath = true,
            };

            return game;
        }

        // Raft
        private GameSettingsModelVersionListValidateExe GenerateRaftModel()
        {
            // Default is doorstop and initial is mod_loader, so the two differ. mod_loader shows a
            // dashboard mod link pointing at the same page as its extra-mod button.
            var defaultVersion = RaftVersion.doorstop.ToString();
            var initialVersion = RaftVersion.mod_loader.ToString();

            var game = new GameSettingsModelVersionListValidateExe(
                GameNames.raft,
                defaultVersion,
                initialVersion,
                new Dictionary<string, VersionInfo>
                {
                    {
                        RaftVersion.doorstop.ToString(), new VersionInfo()
                        {
                            VersionId = RaftVersion.doorstop.ToString(),
                            DisplayedText = "Raft standalone",
                            ModFileSuffix = "_standalone",
                            IsRunnable = true,
                            SystemInstallingNames = new List<string>(2) { "Raft", GetSteamAppRegeditFolder("648800") },
                            ShowOpenModFolderBlock = true,
                        }
                    },
                    {
                        RaftVersion.mod_loader.ToString(), new VersionInfo()
                        {
                            VersionId = RaftVersion.mod_loader.ToString(),
                            DisplayedText = "Raft Mod Loader",
                            ExtraModsCustomText = Lang.Instance.ExtraModRaftModLoaderText,
                            ExtraMods = new List<BaseModExtraInstallButtonVM>
                            {
                                new ModInstallButtonWithImageVM("raft", new TriggerOpenUrl("https://www.raftmodding.com/mods/garvivik")),
                            },
                            IsAlwaysInstalled = true,
                            IsRunnable = false,
                            HideInstallingPath = true,
                            HideInstallingButton = true,
                            ShowModLinkOnDashboard = true,
                            ModLinkOnDashboard = "https://www.raftmodding.com/mods/garvivik",
                        }
                    },
                })
            {
                EventSender = new WebSocketSender(GameNames.raft, 13715, "/garvivik_raft"),
                GuideURL = "https://modguide.example/configure/raft",
                ExecutableFileName = "Raft.exe",
                LauncherGameInfo = new LauncherGameInfo { SteamGameId = "648800" },
                NeedFindInstallingPath = true,
            };

            return game;
        }

        // RoR2
        private GameSettingsModelVersionListValidateExe GenerateRoR2Model()
        {
            // standalone is default and initial with an empty suffix. bep_in_ex is always
            // installed, not runnable, and offers two link buttons.
            var defaultVersion = RoR2Version.standalone.ToString();
            var initialVersion = RoR2Version.standalone.ToString();

            GameSettingsModelVersionListValidateExe game = new GameSettingsModelVersionListValidateExe(
                GameNames.ror2,
                defaultVersion,
                initialVersion,
                new Dictionary<string, VersionInfo>
                {
                    {
                        RoR2Version.standalone.ToString(), new VersionInfo()
                        {
                            VersionId = RoR2Version.standalone.ToString(),
                            DisplayedText = "RoR2 standalone",
                            ModFileSuffix = "",
                            IsRunnable = true,
                            SystemInstallingNames = new List<string>(2) { "Risk of Rain 2", GetSteamAppRegeditFolder("632360") },
                            ShowOpenModFolderBlock = true,
                        }
                    },
                    {
                        RoR2Version.bep_in_ex.ToString(), new VersionInfo()
                        {
                            VersionId = RoR2Version.bep_in_ex.ToString(),
                            DisplayedText = "RoR2 BepInEx",
                            ExtraModsCustomText = Lang.Instance.ExtraModBepInExText,
                            ExtraMods = new List<BaseModExtraInstallButtonVM>
                            {
                                new ModInstallButtonWithImageVM("garvivik_mod", new TriggerOpenUrl("https://thunderstore.io/package/GarviVik/GarviVik_RoR2_TwitchIntegration/")),
                                new ModInstallButtonWithImageVM("bep_in_ex", new TriggerOpenUrl("https://thunderstore.io/package/bbepis/BepInExPack/")),
                            },
                            IsAlwaysInstalled = true,
                            IsRunnable = false,
                            HideInstallingPath = true,
                            HideInstallingButton = true,
                            ShowOpenInstallPageOnDashboard = true,
                        }
                    },
                })
            {
                EventSender = new WebSocketSender(GameNames.ror2, 13715, "/garvivik_ror2"),
                GuideURL = "https://modguide.example/configure/risk-of-rain-2",
                ExecutableFileName = "Risk of Rain 2.exe",
                NeedFindInstallingPath = true,
                LauncherGameInfo = new LauncherGameInfo { SteamGameId = "632360" },
            };

            return game;
        }

        // REPO
        private GameSettingsModelVersionListValidateExe GenerateRepoModel()
        {
            // Same layout as the ror2 model, except that standalone uses the "_standalone" suffix
            // and has no open-mod-folder block.
            var defaultVersion = RepoVersion.standalone.ToString();
            var initialVersion = RepoVersion.standalone.ToString();

            GameSettingsModelVersionListValidateExe game = new GameSettingsModelVersionListValidateExe(
                GameNames.repo,
                defaultVersion,
                initialVersion,
                new Dictionary<string, VersionInfo>
                {
                    {
                        RepoVersion.standalone.ToString(), new VersionInfo()
                        {
                            VersionId = RepoVersion.standalone.ToString(),
                            DisplayedText = "R.E.P.O. standalone",
                            ModFileSuffix = "_standalone",
                            IsRunnable = true,
                            SystemInstallingNames = new List<string>(2) { "R.E.P.O.", GetSteamAppRegeditFolder("3241660") },
                        }
                    },
                    {
                        RepoVersion.bep_in_ex.ToString(), new VersionInfo()
                        {
                            VersionId = RepoVersion.bep_in_ex.ToString(),
                            DisplayedText = "R.E.P.O. BepInEx",
                            ExtraModsCustomText = Lang.Instance.ExtraModBepInExText,
                            ExtraMods = new List<BaseModExtraInstallButtonVM>
                            {
                                new ModInstallButtonWithImageVM("garvivik_mod", new TriggerOpenUrl("https://thunderstore.io/c/repo/p/GarviVik/GarviVik_REPO_TwitchIntegration/")),
                                new ModInstallButtonWithImageVM("bep_in_ex", new TriggerOpenUrl("https://thunderstore.io/c/repo/p/BepInEx/BepInExPack/")),
                            },
                            IsAlwaysInstalled = true,
                            IsRunnable = false,
                            HideInstallingPath = true,
                            HideInstallingButton = true,
                            ShowOpenInstallPageOnDashboard = true,
                        }
                    },
                })
            {
                EventSender = new WebSocketSender(GameNames.repo, 13715, "/garvivik_repo"),
                GuideURL = "https://modguide.example/configure/REPO",
                ExecutableFileName = "REPO.exe",
                NeedFindInstallingPath = true,
                LauncherGameInfo = new LauncherGameInfo { SteamGameId = "3241660" },
            };

            return game;
        }

        // PEAK
        private GameSettingsModelVersionListValidateExe GeneratePeakModel()
        {
            var defaultVersion = PeakVersion.standalone.ToString();
            var initialVersion = PeakVersion.standalone.ToString();
            // One local store id feeds both the install-name candidate and LauncherGameInfo,
            // keeping the two in step.
            string steamGameId = "3527290";

            GameSettingsModelVersionListValidateExe game = new GameSettingsModelVersionListValidateExe(
                GameNames.peak,
                defaultVersion,
                initialVersion,
                new Dictionary<string, VersionInfo>
                {
                    {
                        PeakVersion.standalone.ToString(), new VersionInfo()
                        {
                            VersionId = PeakVersion.standalone.ToString(),
                            DisplayedText = "PEAK standalone",
                            ModFileSuffix = "_standalone",
                            IsRunnable = true,
                            SystemInstallingNames = new List<string>(2) { "PEAK", GetSteamAppRegeditFolder(steamGameId) },
                        }
                    },
                    {
                        PeakVersion.bep_in_ex.ToString(), new VersionInfo()
                        {
                            VersionId = PeakVersion.bep_in_ex.ToString(),
                            DisplayedText = "PEAK BepInEx",
                            ExtraModsCustomText = Lang.Instance.ExtraModBepInExText,
                            ExtraMods = new List<BaseModExtraInstallButtonVM>
                            {
                                new ModInstallButtonWithImageVM("garvivik_mod", new TriggerOpenUrl("https://thunderstore.io/c/peak/p/GarviVik/GarviVik_PEAK_TwitchIntegration/")),
                                new ModInstallButtonWithImageVM("bep_in_ex", new TriggerOpenUrl("https://thunderstore.io/c/peak/p/BepInEx/BepInExPack_PEAK/")),
                            },
                            IsAlwaysInstalled = true,
                            IsRunnable = false,
                            HideInstallingPath = true,
                            HideInstallingButton = true,
                            ShowOpenInstallPageOnDashboard = true,
                        }
                    },
                })
            {
                EventSender = new WebSocketSender(GameNames.peak, 13715, "/garvivik_peak"),
                GuideURL = "https://modguide.example/configure/peak",
                ExecutableFileName = "PEAK.exe",
                NeedFindInstallingPath = true,
                LauncherGameInfo = new LauncherGameInfo { SteamGameId = steamGameId },
            };

            return game;
        }

        // Ghost Exile
        private GameSettingsModelVersionListValidateExe GenerateGhostExile()
        {
            // The only version is store-launched and always installed, with the install menu
            // hidden. The model sets no ExecutableFileName, and LauncherGameInfo adds an extra
            // launch argument.
            var defaultVersion = GhostExileVersion.official.ToString();
            var initialVersion = GhostExileVersion.official.ToString();

            string steamGameId = "1807080";

            GameSettingsModelVersionListValidateExe game = new GameSettingsModelVersionListValidateExe(
                GameNames.ghost_exile,
                defaultVersion,
                initialVersion,
                new Dictionary<string, VersionInfo>
                {
                    {
                        GhostExileVersion.official.ToString(), new VersionInfo()
                        {
                            VersionId = GhostExileVersion.official.ToString(),
                            DisplayedText = "Ghost Exile official",
                            IsRunnable = true,
                            IsAlwaysInstalled = true,
                            HideInstallingPath = true,
                            HideInstallingButton = true,
                            ForceHideInstallMenu = true,
                            ForceSteamLauncher = true,
                        }
                    },
                })
            {
                EventSender = new WebSocketSender(GameNames.ghost_exile, 13715, "/garvivik_ghost_exile"),
                GuideURL = "https://modguide.example/configure/ghost_exile",
                LauncherGameInfo = new LauncherGameInfo
                {
                    SteamGameId = steamGameId,
                    SteamArgs = "-garvivik",
                },
            };

            return game;
        }

        // Hytale
        private GameSettingsModelVersionList GenerateHytaleModel()
        {
            // Three versions, all always installed with the install path and button hidden. The
            // dedicated server adds an open-mod-folder button backed by TriggerOpenModpack
            // alongside the download link.
            var curseForgeVersion = HytaleVersion.survival_curseforge.ToString();

            var standaloneVersion = HytaleVersion.survival_standalone.ToString();

            var serverVersion = HytaleVersion.survival_dedicated_server.ToString();

            string curseForgeLink = "https://www.curseforge.com/hytale/mods/garvivik-stream-integration/files";

            Dictionary<string, VersionInfo> versions = new Dictionary<string, VersionInfo>() {
                {
                    curseForgeVersion,
                    new VersionInfo()
                    {
                        VersionId = curseForgeVersion,
                        DisplayedText = "CurseForge",
                        IsAlwaysInstalled = true,
                        HideInstallingPath = true,
                        HideInstallingButton = true,
                        ShowOpenGuideOnInstallingPage = true,
                        ShowModLinkOnDashboard = true,
                        ModLinkOnDashboardDescriptionText = Lang.Instance.PreviewCurseForgeModLinkDescription,
                        ModLinkOnDashboardButtonText = Lang.Instance.PreviewOpenCurseForgeModLinkBtn,
                        ModLinkOnDashboard = curseForgeLink,
                        ExtraMods = new List<BaseModExtraInstallButtonVM>
                        {
                            new ModInstallButtonWithImageVM("default_curse_forge", new TriggerOpenUrl(curseForgeLink)),
                        },
                        ExtraModsCustomText = Lang.Instance.ExtraModCurseForgeText,
                    }
                },
                {
                    standaloneVersion,
                    new VersionInfo()
                    {
                        VersionId = standaloneVersion,
                        DisplayedText = "Standalone",
                        IsAlwaysInstalled = true,
                        HideInstallingPath = true,
                        HideInstallingButton = true,
                        ShowOpenModFolderBlock = true,
                        ShowOpenInstallPageOnDashboard = true,
                        ShowOpenGuideOnInstallingPage = true,
                        OpenInstallPageOnDashboardButtonText = Lang.Instance.PreviewBtnInstall,
                        OpenInstallPageOnDashboardDescriptionText = Lang.Instance.BtnSetup,
                        OpenInstallPageOnDashboardBottomDescriptionText = Lang.Instance.PreviewHytaleInstallBottomDescription
                    }
                },
                {
                    serverVersion,
                    new VersionInfo()
                    {
                        VersionId = serverVersion,
                        DisplayedText = "Dedicated Server",
                        IsAlwaysInstalled = true,
                        HideInstallingPath = true,
                        HideInstallingButton = true,
                        ShowOpenGuideOnInstallingPage = true,
                        ShowOpenInstallPageOnDashboard = true,
                        OpenInstallPageOnDashboardButtonText = Lang.Instance.PreviewBtnInstall,
                        OpenInstallPageOnDashboardDescriptionText = Lang.Instance.BtnSetup,
                        OpenInstallPageOnDashboardBottomDescriptionText = Lang.Instance.PreviewHytaleDedicatedInstallBottomDescription,
                        ExtraMods = new List<BaseModExtraInstallButtonVM>
                        {
                            new ModInstallButtonVM(
                                Lang.Instance.OpenModFolderButtonText,
                                new TriggerOpenModpack("pack_hytale")),
                            new ModInstallButtonWithImageVM("default_curse_forge", new TriggerOpenUrl(curseForgeLink)),
                        },
                        ExtraModsCustomText = Lang.Instance.ExtraModHytaleDedicatedText,
                    }
                },
            };

            var game = new GameSettingsModelVersionList(
                GameNames.hytale,
                curseForgeVersion,
                curseForgeVersion,
                versions)
            {
                GuideURL = "https://modguide.example/configure/hytale",
            };
            // The curseforge and standalone versions share one sender instance. The server version
            // uses a different class, EventSender.ServerMod.WebSocketSender, which takes only the
            // game name. This model sets no model-wide EventSender.
            VersionedWebSocketSender hytaleSender = new VersionedWebSocketSender(this.modDataStorage, GameNames.hytale, 13715, "/garvivik_hytale");
            game.AddEventSenderByVersion(curseForgeVersion, hytaleSender);
            game.AddEventSenderByVersion(standaloneVersion, hytaleSender);
            game.AddEventSenderByVersion(serverVersion, new EventSender.ServerMod.WebSocketSender(GameNames.hytale));

            return game;
        }

        // Pratfall
        private GameSettingsModelVersionList GeneratePratfallModel()
        {
            // Declared to return GameSettingsModelVersionList but constructs the ValidateExe
            // subclass, which converts implicitly. The only version is store-launched and always
            // installed, with no executable name set.
            var defaultVersion = PratfallVersion.official.ToString();
            var initialVersion = PratfallVersion.official.ToString();

            string steamGameId = "4244510";

            GameSettingsModelVersionListValidateExe game = new GameSettingsModelVersionListValidateExe(
                GameNames.pratfall,
                defaultVersion,
                initialVersion,
                new Dictionary<string, VersionInfo>
                {
                    {
                        PratfallVersion.official.ToString(), new VersionInfo()
                        {
                            VersionId = PratfallVersion.official.ToString(),
                            DisplayedText = "Pratfall official 1.0",
                            IsRunnable = true,
                            IsAlwaysInstalled = true,
                            HideInstallingPath = true,
                            HideInstallingButton = true,
                            ForceHideInstallMenu = true,
                            ForceSteamLauncher = true,
                        }
                    },
                })
            {
                EventSender = new WebSocketSender(GameNames.pratfall, 13715, "/garvivik_pratfall"),
                GuideURL = "https://modguide.example/configure/pratfall",
                LauncherGameInfo = new LauncherGameInfo { SteamGameId = steamGameId },
            };

            return game;
        }

        // Super Battle Golf
        private GameSettingsModelVersionList GenerateSuperGolfModel()
        {
            // Both versions force the store launcher. standalone is runnable with a suffix and a
            // local install. bep_in_ex is always installed and not runnable. The standalone extra
            // button opens the same page as GuideURL.
            var defaultVersion = SuperGolfVersion.standalone.ToString();
            var initialVersion = SuperGolfVersion.standalone.ToString();

            string steamGameId = "4069520";

            GameSettingsModelVersionListValidateExe game = new GameSettingsModelVersionListValidateExe(
                GameNames.sbgolf,
                defaultVersion,
                initialVersion,
                new Dictionary<string, VersionInfo>
                {
                    {
                        SuperGolfVersion.standalone.ToString(), new VersionInfo()
                        {
                            VersionId = SuperGolfVersion.standalone.ToString(),
                            DisplayedText = "Standalone",
                            ModFileSuffix = "_standalone",
                            ExtraModsCustomText = Lang.Instance.ExtraModViewersText,
                            ExtraMods = new List<BaseModExtraInstallButtonVM>
                            {
                                new ModInstallButtonWithImageVM("garvivik_mod_short", new TriggerOpenUrl("https://modguide.example/configure/sbgolf")),
                            },
                            IsRunnable = true,
                            ForceSteamLauncher = true,
                            SystemInstallingNames = new List<string>(2) { "Super Battle Golf", GetSteamAppRegeditFolder(steamGameId) },
                        }
                    },
                    {
                        SuperGolfVersion.bep_in_ex.ToString(), new VersionInfo()
                        {
                            VersionId = SuperGolfVersion.bep_in_ex.ToString(),
                            DisplayedText = "BepInEx",
                            ExtraModsCustomText = Lang.Instance.ExtraModBepInExText,
                            ExtraMods = new List<BaseModExtraInstallButtonVM>
                            {
                                new ModInstallButtonWithImageVM("garvivik_mod", new TriggerOpenUrl("https://thunderstore.io/c/super-battle-golf/p/GarviVik/GarviVik_SBG_TwitchIntegration/")),
                                new ModInstallButtonWithImageVM("bep_in_ex", new TriggerOpenUrl("https://thunderstore.io/c/super-battle-golf/p/BepInEx/BepInExPack/")),
                            },
                            IsRunnable = false,
                            IsAlwaysInstalled = true,
                            HideInstallingPath = true,
                            HideInstallingButton = true,
                            ForceSteamLauncher = true,
                            ShowOpenInstallPageOnDashboard = true,
                        }
                    },
                })
            {
                EventSender = new WebSocketSender(GameNames.sbgolf, 13715, "/garvivik_sbgolf"),
                GuideURL = "https://modguide.example/configure/sbgolf",
                ExecutableFileName = "Super Battle Golf.exe",
                NeedFindInstallingPath = true,
                LauncherGameInfo = new LauncherGameInfo { SteamGameId = steamGameId },
            };

            return game;
        }

        // Project Zomboid
        private GameSettingsModelLauncherNoInstall GenerateZomboidModel()
        {
            // Path example: the profile path joined with Zomboid, Lua and garvivik_events.txt. An
            // empty profile path is logged and leaves eventFilePath empty, and that empty string
            // is then passed as fullEventFilePath.
            string eventFilePath = "";
            if (this.userProfilePath == "")
            {
                HelperLog.LogWithConsole("GenerateZomboidModel warning: got empty user path");
            }
            else
            {
                eventFilePath = Path.Combine(userProfilePath, "Zomboid", "Lua", "garvivik_events.txt");
            }
            // A launcher model with no install step, with forceSteam set and only a store id given
            // for launching.
            GameSettingsModelLauncherNoInstall zomboidModel = new GameSettingsModelLauncherNoInstall(GameNames.zomboid)
            {
                EventSender = new FileSender(relativeEventFilePath: null, fullEventFilePath: eventFilePath),
                GuideURL = "https://modguide.example/configure/project_zomboid",
                LauncherGameInfo = new LauncherGameInfo { SteamGameId = "108600" },
                forceSteam = true,
            };

            return zomboidModel;
        }

        // GTA 5 MODES
        private GameSettingsModel GenerateModel_GTA5_Modes()
        {
            // Filled by assignments after construction rather than by an initializer. It sets the
            // lowercase executableFileName and validatingExecutableFileNames members, and
            // MODES_GTA5 supplies the mode set.
            GameSettingsModelModes model = new GameSettingsModelModes(GameNames.gta5_modes, GameSettingsModelModes.MODES_GTA5);

            model.ExtraMods = new List<BaseModExtraInstallButtonVM>
            {
                new ModInstallButtonWithImageVM("gta5_scriptHookV", new TriggerOpenUrl("http://www.dev-c.com/gtav/scripthookv/")),
            };

            // Shares modDataStorage with the other versioned senders.
            model.EventSender = new VersionedWebSocketSender(this.modDataStorage, GameNames.gta5_modes, 13715, "/garvivik_gta5_modes");
            model.executableFileName = "GTAVLauncher.exe";
            model.validatingExecutableFileNames = new string[] { "GTA5.exe" };
            model.GuideURL = "https://modguide.example/configure/gta5_modes";
            model.NeedFindInstallingPath = true;
            model.SystemInstallingNames = new List<string> { GetSteamAppRegeditFolder(STEAM_GTA5_ID) };
            model.IsRunnable = true;
            model.LauncherGameInfo = new LauncherGameInfo
            {
                SteamGameId = STEAM_GTA5_ID,
                SteamArgs = GAME_RUN_ARGS_GTA5,
                EpicGamesGameId = EPICGAMES_GTA5_ID,
            };
            // forceSteam is set after LauncherGameInfo, which carries the same three GTA5
            // constants used by the other GTA5 models.
            model.forceSteam = true;
            return model;
        }

        // Doom Eternal
        private GameSettingsModelVersionList GenerateDoomEternalModel()
        {
            // The only version is store-launched. A zip tool archive is registered for that
            // version in ThirdPartyTools, and IgnoreLocalModInstalling is set; the validating
            // executable is checked instead of a launch executable.
            string steamGameID = "782330";

            // token mod
            var eventThirdParty = new Dictionary<string, List<ThirdPartyToolSetupInfo>>
            {
                { DoomEternalVersion.official.ToString(), new List<ThirdPartyToolSetupInfo>
                    {
                        new ThirdPartyToolSetupInfo
                        {
                            Id = "doom_eternal",
                            FileName = "doom_eternal",
                            FileExt = ".zip",
                            DisplayedName = "doom_eternal_mod",
                        }
                    }
                }
            };

            string defaultVersion = DoomEternalVersion.official.ToString();
            GameSettingsModelVersionList doom = new GameSettingsModelVersionListValidateExe(
                GameNames.doom_eternal,
                defaultVersion,
                defaultVersion,
                new Dictionary<string, VersionInfo>
                {
                    { defaultVersion, new VersionInfo{
                        VersionId = defaultVersion,
                        DisplayedText = "Doom Eternal",
                        IsRunnable = true,
                        ForceSteamLauncher = true,
                    } }
                })
            {
                EventSender = new WebSocketSender(GameNames.doom_eternal, 13715, "/garvivik_doom_eternal"),
                GuideURL = "https://modguide.example/configure/doom_eternal",
                LauncherGameInfo = new LauncherGameInfo { SteamGameId = steamGameID },
                ValidatingExecutableFileName = "DOOMEternalx64vk.exe",
                ThirdPartyTools = eventThirdParty,
                IgnoreLocalModInstalling = true,
            };

            return doom;
        }
        // GTA: San Andreas DE
        private GameSettingsModelVersionList GenerateModel_GTA_SA_DE()
        {
            // Same construction as GenerateDoomEternalModel, with its own store id, tool archive,
            // sender path and validating executable.
            string steamGameID = "1547000";

            // token mod
            var eventThirdParty = new Dictionary<string, List<ThirdPartyToolSetupInfo>>
            {
                { GTA_SA_DE_Version.gta_sa.ToString(), new List<ThirdPartyToolSetupInfo>
                    {
                        new ThirdPartyToolSetupInfo
                        {
                            Id = "gta_sa_de",
                            FileName = "gta_sa_de",
                            FileExt = ".zip",
                            DisplayedName = "gta_sa_de_mod",
                        }
                    }
                }
            };

            string defaultVersion = GTA_SA_DE_Version.gta_sa.ToString();
            GameSettingsModelVersionList doom = new GameSettingsModelVersionListValidateExe(
                GameNames.gta_sa_de,
                defaultVersion,
                defaultVersion,
                new Dictionary<string, VersionInfo>
                {
                    { defaultVersion, new VersionInfo{
                        VersionId = defaultVersion,
                        DisplayedText = "GTA: San Andreas DE",
                        IsRunnable = true,
                        ForceSteamLauncher = true,
                    } }
                })
            {
                EventSender = new WebSocketSender(GameNames.gta_sa_de, 13715, "/garvivik_gta_sa_de"),
                GuideURL = "https://modguide.example/configure/gta_sa_de",
                LauncherGameInfo = new LauncherGameInfo { SteamGameId = steamGameID },
                ValidatingExecutableFileName = "PlayGTASanAndreas.exe",
                ThirdPartyTools = eventThirdParty,
                IgnoreLocalModInstalling = true,
            };

            return doom;
        }

        // GENERATE GAME SETTINGS
        private Dictionary<GameNames, GameSettingsModel> GenerateGameModels()
        {
            // Insertion order follows the Add calls. Add throws ArgumentException on a repeated
            // GameNames key, so each game can be registered only once.
            Dictionary<GameNames, GameSettingsModel> gameModels = new Dictionary<GameNames, GameSettingsModel>();

            // model
            gameModels.Add(GameNames.ugc, new GameSettingsModelNoInstall(GameNames.ugc)
            {
                EventSender = new WebSocketUGC_Sender(13715, "/garvivik_jumpscare"),
                GuideURL = "https://modguide.example/configure/chaoscraft",
                IsRunnable = false, // for techcnical ban only
            });
            gameModels.Add(GameNames.jumpscare, new GameSettingsModelNoInstall(GameNames.jumpscare)
            {
                EventSender = new WebSocketJumpscareSenderWithAlerts(GameNames.jumpscare, 13715, "/garvivik_jumpscare"),
                GuideURL = "https://modguide.example/configure/jumpscares",
                IsRunnable = false, // for techcnical ban only
            });
            gameModels.Add(GameNames.doom_eternal, GenerateDoomEternalModel());
            gameModels.Add(GameNames.gta_sa_de, GenerateModel_GTA_SA_DE());
            gameModels.Add(GameNames.zomboid, GenerateZomboidModel());
            gameModels.Add(GameNames.peak, GeneratePeakModel());
            gameModels.Add(GameNames.repo, GenerateRepoModel());
            gameModels.Add(GameNames.pratfall, GeneratePratfallModel());
            gameModels.Add(GameNames.mc_fabric, GenerateMinecraftFabricModel());
            gameModels.Add(GameNames.minecraft, GenerateMinecraftModel());
            gameModels.Add(GameNames.gta5_challenge, GenerateGTA5_Challenge_Model());
            gameModels.Add(GameNames.gta5, GenerateGTA5_Model());
            gameModels.Add(GameNames.gta5_modes, GenerateModel_GTA5_Modes());
            gameModels.Add(GameNames.sbgolf, GenerateSuperGolfModel());
            gameModels.Add(GameNames.hytale, GenerateHytaleModel());
            gameModels.Add(GameNames.ghost_exile, GenerateGhostExile());
            gameModels.Add(GameNames.eldenring, GenerateEldenRingModel());
            gameModels.Add(GameNames.stalker_anom, GenerateStalkerAnomModel());
            gameModels.Add(GameNames.valheim, GenerateValheimModel());
            gameModels.Add(GameNames.skyrim, GenerateSkyrimModel());
            gameModels.Add(GameNames.forest2, GenerateForest2Model());
            gameModels.Add(GameNames.forest, GenerateForestModel());
            // Candidate install names list several edition titles plus the store folder name;
            // events go through WitcherSender.NetSender rather than a file or socket sender.
            gameModels.Add(
                GameNames.witcher3,
                new GameSettingsModelWitcher3(GameNames.witcher3)
                {
                    EventSender = new WitcherSender.NetSender(),
                    ExecutableFileName = "REDprelauncher.exe",
                    GuideURL = "https://modguide.example/configure/the-witcher-3",
                    NeedFindInstallingPath = true,
                    SystemInstallingNames = new List<string>()
                    {
                        "The Witcher 3: Wild Hunt",
                        "The Witcher 3: Wild Hunt - Game of the Year Edition",
                        "The Witcher 3: Wild Hunt — Remastered",
                        "The Witcher 3: Wild Hunt - Remastered",
                        GetSteamAppRegeditFolder("292030")
                    },
                });
            // The executable sits in a bin subfolder, and the event file path is relative and
            // joined with Path.Combine.
            gameModels.Add(
                GameNames.dst,
                new GameSettingsModelLauncherDST()
                {
                    EventSender = new FileSender(Path.Combine("data", "BitsForTricks", "events.txt")),
                    ExecutableFileName = Path.Combine("bin", "dontstarve_steam.exe"),
                    GuideURL = "https://modguide.example/configure/dst",
                    LauncherGameInfo = new LauncherGameInfo { SteamGameId = "322330" },
                    NeedFindInstallingPath = true,
                    SystemInstallingNames = new List<string>()
                    {
                        "Don't Starve Together",
                        GetSteamAppRegeditFolder("322330"),
                    },
                });
            gameModels.Add(GameNames.raft, GenerateRaftModel());
            gameModels.Add(GameNames.greenhell, GenerateGreenHellModel());
            // A launcher model with no install step that uses MockedSender for events and forces
            // the store launcher.
            gameModels.Add(
                GameNames.dota2,
                new GameSettingsModelLauncherNoInstall(GameNames.dota2)
                {
                    EventSender = new MockedSender(),
                    GuideURL = "https://modguide.example/configure/dota2",
                    LauncherGameInfo = new LauncherGameInfo { SteamGameId = "570" },
                    forceSteam = true,
                });
            gameModels.Add(GameNames.ror2, GenerateRoR2Model());
            gameModels.Add(GameNames.hades2, GenerateHades2Model());
            // LauncherGameInfo carries SteamLaunchOptions "2" alongside the store id, and the
            // executable is in an x86 subfolder.
            gameModels.Add(
                GameNames.hades,
                new GameSettingsModelHades(GameNames.hades)
                {
                    EventSender = new FileSender(Path.Combine("Content", "Mods", "GarviVik", "Events.txt")),
                    ExecutableFileName = Path.Combine("x86", "Hades.exe"),
                    GuideURL = "https://modguide.example/configure/hades",
                    NeedFindInstallingPath = true,
                    SystemInstallingNames = new List<string>()
                    {
                        "Hades",
                        GetSteamAppRegeditFolder("1145360"),
                    },
                    LauncherGameInfo = new LauncherGameInfo
                    {
                        SteamGameId = "1145360",
                        SteamLaunchOptions = "2",
                    },
                }
            );
            gameModels.Add(
                GameNames.rl2,
                new GameSettingsModelLauncher(GameNames.rl2)
                {
                    EventSender = new FileSender(Path.Combine("GarviVik_InteractiveModData", "events.txt")),
                    ExecutableFileName = "Rogue Legacy 2.exe",
                    GuideURL = "https://modguide.example/configure/rl2",
                    NeedFindInstallingPath = true,
                    SystemInstallingNames = new List<string>()
                    {
                        "Rogue Legacy 2",
                        GetSteamAppRegeditFolder("1253920"),
                    },
                    LauncherGameInfo = new LauncherGameInfo { SteamGameId = "1253920" },
                }
            );
            gameModels.Add(
                GameNames.etg,
                new GameSettingsModelLauncher(GameNames.etg)
                {
                    EventSender = new FileSender(Path.Combine("BitsForTricks_InteractiveModData", "events.txt")),
                    ExecutableFileName = "EtG.exe",
                    GuideURL = "https://modguide.example/configure/enter-the-gungeon",
                    NeedFindInstallingPath = true,
                    SystemInstallingNames = new List<string>()
                    {
                        "Enter the Gungeon",
                        GetSteamAppRegeditFolder("311690"),
                    },
                    LauncherGameInfo = new LauncherGameInfo { SteamGameId = "311690" },
                }
            );
            // A plain GameSettingsModel with true as its second argument. The extra-mod button
            // receives GetCorrectMoonloaderUrl_GTA_SA as a method group, so the language
            // comparison runs each time that delegate is called, not once here.
            gameModels.Add(GameNames.gta_sa,
                new GameSettingsModel(GameNames.gta_sa, true)
                {
                    ExtraMods = new List<BaseModExtraInstallButtonVM>
                    {
                        new ModInstallButtonWithImageVM("gta_sa_moonloader", new TriggerOpenUrl(this.GetCorrectMoonloaderUrl_GTA_SA)),
                    },
                    EventSender = new FileSender("events.txt"),
                    GuideURL = "https://modguide.example/configure/gta-sa",
                }
            );

            return gameModels;
        }

        private static class ExtraModNames
        {
            public const string GARVIVIK_MOD = "garvivik_mod";

            public const string GARVIVIK_MOD_SHORT = "garvivik_mod_short";

            public const string BEP_IN_EX_MOD = "bep_in_ex";

            public const string BEP_IN_EX_MOD_SHORT = "bep_in_ex_short";

            public const string SKSE = "skse";
        }

        /// <summary>
        /// Used by all three GTA5 models, both as the store id and through GetSteamAppRegeditFolder
        /// for the install-name candidate.
        /// </summary>
        private const string STEAM_GTA5_ID = "271590";
        /// <summary>
        /// Used as EpicGamesGameId by the same three models and kept exactly as written, including
        /// its escaped separators.
        /// </summary>
        private const string EPICGAMES_GTA5_ID = "0584d2013f0149a791e7b9bad0eec102%3A6e563a2c0f5f46e3b4e88b5f4ed50cca%3A9d2d0eb64d5c44529cece33fe2a46482";
        /// <summary>
        /// Passed as launcher arguments by the three GTA5 models and also as DirectGameLaunchArgs
        /// by the challenge model.
        /// </summary>
        private const string GAME_RUN_ARGS_GTA5 = "-nobattleye";
        /// <summary>
        /// Site and link-button target for every tool entry and extra-mod button in
        /// GenerateSkyrimModel.
        /// </summary>
        private const string SKSE_LINK = "https://skse.silverlock.org/";
    }
}
