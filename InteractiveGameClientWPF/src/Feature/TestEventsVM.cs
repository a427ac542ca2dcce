/*
 * Runs the test-events panel, holding the test username, activation delay and the
 * show-disabled-events switch as WPF dependency properties that are saved through a parameters
 * model on every change. It loads event categories for the selected game and fires synthetic
 * events marked as tests. Each of the three entry points builds an EventData, may force a debug
 * resend, and hands the data to RunActivateEventTask. That method runs one activation at a time
 * behind a single-slot semaphore: it frees the game view model used before, may ask to stop a
 * session of another game, starts the game's plugin app if needed, connects, waits the delay and
 * triggers the event. lastUsedVM is shared by runs and the free methods, and the async paths guard
 * it with the same semaphore.
 */
namespace InteractiveGameClientWPF.Feature
{
    using System;
    using System.Collections.ObjectModel;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using HelperIO;
    using InteractiveGameClientWPF.Command;
    using InteractiveGameClientWPF.Extension;
    using InteractiveGameClientWPF.Feature.Popup.GetResult;
    using InteractiveGameClientWPF.HelperUI;
    using InteractiveGameClientWPF.Service;
    using InteractiveGameClientWPF.Utility;

    /// <summary>
    /// Derives from DependencyObject so the parameters can be dependency properties and so
    /// Dispatcher is available for UI-thread work.
    /// </summary>
    public class TestEventsVM : DependencyObject
    {
        private readonly TestEventsModel model;
        private readonly TestEventsParametersModel parametersModel;
        private readonly ITriggerEvent trigger;
        private readonly Action<string> errorUI;
        private string selectedGameID;
        private GameNames selectedGameIdEnum = GameNames.is_empty;
        /// <summary>
        /// One slot only, so a test activation and an async free never overlap; later callers wait
        /// until the current holder releases it.
        /// </summary>
        private readonly SemaphoreSlim testEventAsyncLocker = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Stays false while the constructor assigns saved values, so those assignments neither
        /// write back to the parameters model nor reload events.
        /// </summary>
        private readonly bool needUpdateParametersOnPropertyChanged;
        /// <summary>
        /// Game view model touched by the latest test run; it is freed when a run for a different
        /// game starts or when FreeLastUsedVM is called.
        /// </summary>
        private GameSettingsVM lastUsedVM;

        public TestEventsVM(ITriggerEvent trigger, Action<string> errorUI)
        {
            HelperLog.LogConsole("TestEventsVM ctor");
            model = new();
            this.errorUI = errorUI;

            parametersModel = new();
            // With no saved data, the registered defaults stay in effect: "TestTricks", 0 seconds
            // and false.
            if (parametersModel.Data != null)
            {
                TestUsername = parametersModel.Data.TestUsername;
                DelayBeforeActivation = parametersModel.Data.DelayBeforeActivation;
                ShowDisabledEvents = parametersModel.Data.ShowDisabledEvents;
            }

            this.trigger = trigger;
            // Construction continues with a null trigger; only a log entry records it.
            if (trigger == null)
            {
                HelperLog.LogWithConsole("TestEventsVM: wrong init");
            }

            // Enabled last, so only changes made after construction are saved.
            needUpdateParametersOnPropertyChanged = true;
        }

        public string TestParametersBlockDescription { get => Lang.Instance.TestParametersBlockDescription.Trans; }
        public string TestUsernameText { get => Lang.Instance.TestUsernameText.Trans; }
        public string TestDelayBeforeActivationText { get => Lang.Instance.TestDelayBeforeActivationText.Trans; }
        public string TestShowDisabledEventsText { get => Lang.Instance.TestShowDisabledEventsText.Trans; }
        public string TestEventBtnToolTip { get => Lang.Instance.TestEventBtnToolTip.Trans; }

        /// <summary>
        /// All three properties share one change callback; the defaults here are what the panel
        /// shows when nothing is saved.
        /// </summary>
        public static readonly DependencyProperty TestUsernameProperty = DependencyProperty.Register(nameof(TestUsername), typeof(string), typeof(TestEventsVM), new PropertyMetadata("TestTricks", OnPropertyChanged));
        public static readonly DependencyProperty DelayBeforeActivationProperty = DependencyProperty.Register(nameof(DelayBeforeActivation), typeof(int), typeof(TestEventsVM), new PropertyMetadata(0, OnPropertyChanged));
        public static readonly DependencyProperty ShowDisabledEventsProperty = DependencyProperty.Register(nameof(ShowDisabledEvents), typeof(bool), typeof(TestEventsVM), new PropertyMetadata(false, OnPropertyChanged));
        public string TestUsername { get => (string)GetValue(TestUsernameProperty); set => SetValue(TestUsernameProperty, value); }
        public int DelayBeforeActivation { get => (int)GetValue(DelayBeforeActivationProperty); set => SetValue(DelayBeforeActivationProperty, value); }
        public bool ShowDisabledEvents { get => (bool)GetValue(ShowDisabledEventsProperty); set => SetValue(ShowDisabledEventsProperty, value); }

        // Код выполняется при каждом изменении любой из зависимостей от TestUsernameProperty до ShowDisabledEventsProperty
        protected static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // тут нельзя менять значения, из-за этого будут возникать бесконечные циклы

            if (d is TestEventsVM instance && instance.needUpdateParametersOnPropertyChanged)
            {
                // Every parameter change is saved at once.
                instance.OnChangeParameters();

                // Changing the show-disabled switch also reloads the selected game's event list,
                // so disabled events appear or disappear.
                if (e.Property == ShowDisabledEventsProperty && e.NewValue != e.OldValue)
                {
                    instance.ReloadSelectedGameEvents();
                }
            }
        }

        public void OnChangeParameters()
        {
            // Saves a snapshot of all three current values, not only the one that changed.
            parametersModel.UpdateParameters(new TestEventsParameters()
            {
                TestUsername = this.TestUsername,
                DelayBeforeActivation = this.DelayBeforeActivation,
                ShowDisabledEvents = this.ShowDisabledEvents
            }, true);
        }

        /// <summary>
        /// Exposed straight from the model, so a reload through LoadEvents is what the view binds
        /// to.
        /// </summary>
        public ObservableCollection<ConfigDataContainer> EventCategoies { get => model.EventCategoies; }

        private EventData GenerateTestEventData(EventDataContainer data, string gameID, string username)
        {
            // Events fired from the list or the menu page carry a fixed cost of 399, while the
            // TikTok path uses 499; each event gets a fresh test transaction id.
            var result = new EventData(
                transactionId: EventData.GenerateTestTransactionId(),
                username: username,
                cost: 399,
                eventId: data.ID,
                gameName: gameID,
                eventName: data.Text,
                platformEmitter: "test platform",
                eventCurrency: "test points",
                isTikTokEvent: false,
                isTestEvent: true
            );

            return result;
        }
        public RelayCommand CmdActivateTestEvent
        {
            get
            {
                // A new command is built on every get; its parameter is expected to be the clicked
                // event container, and anything else is only logged.
                return new(o =>
                {
                    HelperLog.LogWithConsole("TestEventsVM->CmdActivateTestEvent");

                    if (o is EventDataContainer data)
                    {
                        // In debug mode the sender pushes its data before the event is built and
                        // queued.
                        ForceDebugUpdateEvents(selectedGameIdEnum);

                        var eventData = GenerateTestEventData(data, selectedGameIdEnum.ToString(), TestUsername);

                        // The list button adds no extra delay, so only DelayBeforeActivation
                        // applies.
                        RunActivateEventTask(eventData, selectedGameIdEnum, 0, "CmdActivateTestEvent");
                    }
                    else
                    {
                        HelperLog.LogWithConsole($"TestEventsVM->CmdActivateTestEvent: wrong data {o}");
                    }
                });
            }
        }

        /// <summary>
        /// extraDelayInMs is added on top of the DelayBeforeActivation seconds.
        /// </summary>
        public void CmdActivateTestEventFromMenuPage(EventDataContainer data, GameNames gameEnum, int extraDelayInMs)
        {
            HelperLog.LogWithConsole("TestEventsVM->CmdActivateTestEventFromMenuPage");

            ForceDebugUpdateEvents(gameEnum);

            var eventData = GenerateTestEventData(data, gameEnum.ToString(), TestUsername);

            RunActivateEventTask(eventData, gameEnum, extraDelayInMs, "CmdActivateTestEventFromMenuPage");
        }

        public void CmdActivateTestEventFromTikTokPage(TikTokEventContainer data, GameNames gameEnum)
        {
            HelperLog.LogWithConsole("TestEventsVM->CmdActivateTestEventFromTikTokPage");

            ForceDebugUpdateEvents(gameEnum);

            IGameInfo targetGameVM = InteractiveGameClientWPF.Service.GameInfoProvider.GetInstance().GetGameInfo(gameEnum);

            string eventId;
            // The TikTok trigger is resolved to a game-specific event id; null means this game has
            // no matching event, so nothing is sent.
            eventId = data.Trigger.GetTriggeredEventId(targetGameVM);

            if (eventId == null)
            {
                HelperLog.LogWithConsole($"TestEventsVM->CmdActivateTestEventFromTikTokPage error: can't find event id for {gameEnum} eid '{data.TargetEvent.EventID}' cid '{data.TargetEvent.CategoryID}'");
                return;
            }

            var eventData = new EventData(
                transactionId: EventData.GenerateTestTransactionId(),
                username: TestUsername,
                cost: 499,
                eventId: eventId,
                gameName: gameEnum.ToString(),
                eventName: data.DisplayedName,
                platformEmitter: "test platform",
                eventCurrency: "test points",
                isTikTokEvent: true,
                isTestEvent: true
            );

            RunActivateEventTask(eventData, gameEnum, 0, "CmdActivateTestEventFromTikTokPage");
        }

        private void ForceDebugUpdateEvents(GameNames gameEnum)
        {
            // Acts only under debug settings and only when the game's sender is a
            // VersionedWebSocketSender; an unknown game or any other sender is skipped.
            if (DebugSettingsFactory.IsDebug)
            {
                var targetVM = GameInfoProvider.GetInstance().GetGameInfo(gameEnum);
                if (targetVM == null)
                {
                    return;
                }

                if (targetVM.GetEventSender() is VersionedWebSocketSender sender)
                {
                    sender.ForceSendEventsAndTransData();
                }
            }
        }

        private void RunActivateEventTask(EventData data, GameNames gameEnum, int extraDelayInMs, string funcPrefix)
        {
            // Seconds become milliseconds before the extra delay is added; for example, a delay of
            // 3 and an extra 500 give 3500 ms.
            int delayInMs = DelayBeforeActivation * 1000 + extraDelayInMs;

            // Runs in the background and returns to the caller immediately; exceptions that escape
            // go to the log through FireAndForgetSafeAsync.
            Task.Run(async () =>
            {
                // Waits for any earlier run or free to finish; the finally block releases the slot
                // on every early return too.
                await testEventAsyncLocker.WaitAsync();
                try
                {
                    GameSettingsVM testGame = GameInfoProvider.GetInstance().GetGameVM(gameEnum);

                    GameSettingsVM oldGame = lastUsedVM;
                    // When the target game changes, the previous view model is freed before the
                    // field switches; a repeat test of the same game keeps its connection and
                    // plugin.
                    if (!ReferenceEquals(oldGame, testGame))
                    {
                        if (oldGame != null)
                        {
                            HelperLog.LogWithConsole($"TestEventsVM stage free vm");
                            await InnerFreeLastUsedVM(oldGame);
                        }

                        lastUsedVM = testGame;
                    }

                    IGameSession sessionService = ServiceProvider.GetInstance().GetGameSessionService();
                    GameNames currentSessionGame = sessionService.CurrentSessionGame;
                    // A session running for a different game must stop before the test; a session
                    // of the same game is left running.
                    if (sessionService.IsSessionStarted && currentSessionGame != gameEnum)
                    {
                        HelperLog.LogWithConsole($"TestEventsVM stage check session");
                        bool result = await NeedStopSession();
                        // If the user declines or the dialog fails, the run ends here, with
                        // lastUsedVM already pointing at the new game.
                        if (!result)
                        {
                            return;
                        }

                        var gameVM = GameInfoProvider.GetInstance().GetGameVM(currentSessionGame);

                        HelperLog.LogWithConsole($"TestEventsVM stage stopping session");
                        // The Twitch session and then the TikTok session of the running game are
                        // both stopped.
                        await gameVM.ExternalCmd_MenuStopTwitchSession("RunActivateEventTask ");
                        await gameVM.ExternalCmd_MenuStopTikTokSession("RunActivateEventTask ");
                    }

                    HelperLog.LogWithConsole($"TestEventsVM stage checking plugins");
                    // Only plugin-backed games whose app is not already running enter this branch.
                    if ((testGame is IRunnableAppPlugin plugin) && (await plugin.IsAppRun() == false))
                    {
                        // These two games ask the user before their app starts; every other plugin
                        // game starts its app without asking.
                        if (gameEnum.ToString() != "X14" && gameEnum != GameNames.stalker_anom)
                        {
                            HelperLog.LogWithConsole($"TestEventsVM stage running plugins");
                            bool pluginStarted = await plugin.RunApp();
                            // If the app fails to start, the run ends without connecting or
                            // triggering.
                            if (!pluginStarted)
                            {
                                return;
                            }
                        }
                        else
                        {
                            if (await NeedRunUnityAlertApp())
                            {
                                HelperLog.LogWithConsole($"TestEventsVM stage running unity plugin");

                                bool pluginStarted = await plugin.RunApp();
                                if (!pluginStarted)
                                {
                                    return;
                                }
                            }
                            else
                            {
                                HelperLog.LogWithConsole($"TestEventsVM->{funcPrefix}: user canceled running");

                                return;
                            }
                        }
                    }

                    HelperLog.LogWithConsole($"TestEventsVM stage game connecting");

                    // Connects only after the plugin app, if there is one, is up.
                    await testGame.ConnectToGame();

                    HelperLog.LogWithConsole($"TestEventsVM->{funcPrefix}: delay {delayInMs} ms");
                    // A total of 0 ms continues without waiting.
                    await Task.Delay(delayInMs);

                    HelperLog.LogWithConsole($"TestEventsVM->{funcPrefix}: try to trigger event " + data.EventId + " " + data.EventName + " after delay");

                    // The point-event setup is skipped: a test event runs the event it names.
                    await trigger.TriggerEvent(data, needInitCustom: false);

                    HelperLog.LogWithConsole($"TestEventsVM ends");
                }
                finally
                {
                    testEventAsyncLocker.Release();
                }
            }).FireAndForgetSafeAsync(HelperLog.LogWithConsole);
        }

        public GameNames LastTestedGame()
        {
            // Returns is_empty before any run and after FreeLastUsedVM has cleared the field.
            return lastUsedVM?.NameEnum ?? GameNames.is_empty;
        }

        public async Task FreeLastUsedVM()
        {
            // A quick check without the lock: if nothing is stored, the method returns without
            // waiting on the semaphore.
            GameSettingsVM oldGame = lastUsedVM;
            if (oldGame == null)
            {
                return;
            }

            await testEventAsyncLocker.WaitAsync();
            try
            {
                // The field is cleared only if no run replaced it in the meantime, but the
                // captured view model is freed in both cases.
                if (ReferenceEquals(lastUsedVM, oldGame))
                {
                    lastUsedVM = null;
                }
                else
                {
                    HelperLog.LogWithConsole($"TestEventsVM->FreeLastUsedVM error: vm was changed during freeing");
                }

                await InnerFreeLastUsedVM(oldGame);
            }
            finally
            {
                testEventAsyncLocker.Release();
            }
        }

        /// <summary>
        /// Freeing runs as three separate guarded steps, so a failure in one is logged and the
        /// later steps still run.
        /// </summary>
        private async Task InnerFreeLastUsedVM(GameSettingsVM vm)
        {
            if (vm == null)
            {
                HelperLog.LogWithConsole($"TestEventsVM->InnerFreeLastUsedVM error: null vm");
                return;
            }

            try
            {
                IGameSession game = ServiceProvider.GetInstance().GetGameSessionService();
                GameNames oldGameId = game.CurrentSessionGame;
                // A view model whose game owns the active session is left connected, with its
                // plugin still running.
                if (game.IsSessionStarted && oldGameId == vm.NameEnum)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"{nameof(TestEventsVM)}->{nameof(InnerFreeLastUsedVM)} check seesion error: {ex}");
            }

            try
            {
                // The app is closed only if it reports it is running.
                if ((vm is IRunnableAppPlugin plugin) && (await plugin.IsAppRun() == true))
                {
                    await plugin.CloseApp();
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"{nameof(TestEventsVM)}->{nameof(InnerFreeLastUsedVM)} plugin error: {ex}");
            }

            try
            {
                await vm.DisconnectFromGame();
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"{nameof(TestEventsVM)}->{nameof(InnerFreeLastUsedVM)} disconnect the game error: {ex}");
            }
        }

        /// <summary>
        /// Synchronous free that skips the session check and the semaphore and leaves lastUsedVM
        /// set; each step is guarded on its own like the async version.
        /// </summary>
        public void FreeLastUsedVM_SyncClosed()
        {
            var vm = lastUsedVM;
            if (vm == null)
            {
                return;
            }

            try
            {
                if ((vm is IRunnableAppPlugin plugin) && (plugin.IsAppRun_Sync() == true))
                {
                    plugin.CloseApp_Sync();
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"{nameof(TestEventsVM)}->{nameof(FreeLastUsedVM_SyncClosed)} plugin error: {ex}");
            }

            try
            {
                vm.DisconnectFromGame_Sync();
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"{nameof(TestEventsVM)}->{nameof(FreeLastUsedVM_SyncClosed)} disconnect the game error: {ex}");
            }
        }

        // interactive question about whether to close the existing session if one exists
        private async Task<bool> NeedStopSession()
        {
            try
            {
                // The dialog runs through the UI dispatcher; any exception shows a generic error
                // and returns false, which ends the test run.
                return await DispatcherUtilityUI.RunAsyncDispatchedTask(ShowStopSessionWindow);
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"{nameof(TestEventsVM)}->{nameof(NeedStopSession)} error: {ex}");
                errorUI?.Invoke(Lang.Instance.UnexpectedRuntimeError.Trans);

                return false;
            }
        }

        private bool ShowStopSessionWindow()
        {
            // The two trailing strings are the result values the buttons return; only "yes" counts
            // as consent below.
            var resultModel = new GetResultVM(Lang.Instance.CommonYesBtn, Lang.Instance.CommonNoBtn, Lang.Instance.SessionQuestionOnCancelAuth, Lang.Instance.SessionTitleOnCancelAuth, "yes", "no")
            {
                UseGreenLeftButton = true,
                UseRedRightButton = true
            };

            var popup = new GetResultWindow(resultModel);
            popup.ShowDialog();

            // Closing the dialog without choosing counts as a refusal.
            if (resultModel.Result.HasValue == false)
            {
                HelperLog.LogWithConsole($"{nameof(ShowStopSessionWindow)} request: ended without choice");

                return false;
            }

            bool userAnswer = resultModel.Result.GetResult() == "yes";

            HelperLog.LogWithConsole($"{nameof(ShowStopSessionWindow)} request: chosen answer {userAnswer}");

            return userAnswer;
        }

        private async Task<bool> NeedRunUnityAlertApp()
        {
            try
            {
                // Same dispatch pattern as NeedStopSession; a failure shows the alert-app error
                // and returns false, which ends the run as if the user had declined.
                return await DispatcherUtilityUI.RunAsyncDispatchedTask(ShowStartAlertAppWindow);
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"{nameof(NeedRunUnityAlertApp)} error: {ex}");
                errorUI?.Invoke(Lang.Instance.RunAlertAppError.Trans);

                return false;
            }
        }

        private bool ShowStartAlertAppWindow()
        {
            // Built the same way as the stop-session dialog, with its own question and title.
            var resultModel = new GetResultVM(Lang.Instance.CommonYesBtn, Lang.Instance.CommonNoBtn, Lang.Instance.PopupRunAlertWindowQuestion, Lang.Instance.PopupRunAlertWindowTitle, "yes", "no")
            {
                UseGreenLeftButton = true,
                UseRedRightButton = true
            };

            var popup = new GetResultWindow(resultModel);
            popup.ShowDialog();

            // Closing the dialog without choosing counts as a refusal, so the app is not started.
            if (resultModel.Result.HasValue == false)
            {
                HelperLog.LogWithConsole($"{nameof(ShowStartAlertAppWindow)} request: ended without choice");

                return false;
            }

            bool userAnswer = resultModel.Result.GetResult() == "yes";

            HelperLog.LogWithConsole($"{nameof(ShowStartAlertAppWindow)} request: chosen answer {userAnswer}");

            return userAnswer;
        }

        /// <summary>
        /// Reloads using the stored selection; nothing happens until a game has been selected once.
        /// </summary>
        public void ReloadSelectedGameEvents()
        {
            if (selectedGameIdEnum == GameNames.is_empty)
            {
                return;
            }

            SelectGame(selectedGameIdEnum);
        }

        public void SelectGame(GameNames gameID)
        {
            // The enum and string forms of the selection are kept together; the enum is what later
            // test runs read.
            selectedGameIdEnum = gameID;
            selectedGameID = gameID.ToString();
            HelperLog.LogWithConsole("TestEventsVM select game " + selectedGameID);
            // Loading is queued on the dispatcher with the current ShowDisabledEvents value, so
            // SelectGame returns before the events are loaded.
            Dispatcher.InvokeAsync(() => model.LoadEvents(gameID, ShowDisabledEvents));
        }
    }
}
