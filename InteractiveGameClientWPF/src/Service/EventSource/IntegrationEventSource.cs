/*
 * Connects the client to Twitch and TikTok event feeds and, while either is connected, polls the
 * controllers and hands their events to a delegate. Connect runs server, GUID and IP checks,
 * connects the platform, sets its flag and starts one shared background polling loop. Disconnect
 * clears the flag and cancels the loop only once both flags are false. Every 50 ms the loop
 * gathers answers from the TikTok, Twitch and custom points controllers, converts them into
 * EventData, applies random nicknames when enabled and passes each event to the delegate set by
 * LateInit.
 */
namespace InteractiveGameClientWPF.Service.EventSource
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Feature;
    using Extension;
    using HelperIO;
    using HelperUI;
    using Platform;
    using ExternalEvents;
    using ExternalEvents.Data;
    using Service.TwitchData;
    using Utility;

    public class IntegrationEventSource
    {
        private const string ClassName = nameof(IntegrationEventSource); 

        /// <summary>
        /// Per-platform flags that decide when the shared polling loop may stop;
        /// IsIntegrationStopped is true only when both are false.
        /// </summary>
        private bool isTwitchConnected;
        private bool isTikTokConnected;
        
        /// <summary>
        /// True from StartCheckingEvents until StopCheckingEvents, so a second platform joining the
        /// running loop does not start another one.
        /// </summary>
        private bool isProcessEventsStarted;
        private CancellationTokenSource processEventsTokenSource;
        /// <summary>
        /// Serializes StartCheckingEvents and StopCheckingEvents so the started flag and the token
        /// source change together.
        /// </summary>
        private readonly SemaphoreSlim triggerEventAsyncLocker = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Lets only one ValidateConnection run at a time, so two Connect calls do not repeat the
        /// server checks in parallel.
        /// </summary>
        private readonly SemaphoreSlim validateConnectionAsyncLocker = new SemaphoreSlim(1, 1);

        private readonly ConnectionControllerTwitch controllerTwitch;
        private readonly ConnectionControllerTikTok controllerTikTok;
        private readonly ConnectionControllerCustomPoints controllerCustomPoints;
        /// <summary>
        /// Receives every polled event; it is null until LateInit runs, so LateInit must come
        /// before the first Connect.
        /// </summary>
        private Func<EventData, Task> triggerEvent;

        /// <summary>
        /// Cleared the first time ConnectTwitch sends the extension auto-install request, so the
        /// request goes out at most once per instance.
        /// </summary>
        private bool needUpdateExtensionSettings = true;

        private int logLimit = 20;

        public IntegrationEventSource()
        {
            // The callbacks are kept by the controllers and raise the source connected and
            // disconnected events through the event emitter.
            controllerTwitch = new ConnectionControllerTwitch(OnTwitchConnected, OnTwitchDisconnected);
            controllerTikTok = new ConnectionControllerTikTok(OnTikTokConnected, OnTikTokDisconnected);
            controllerCustomPoints = new ConnectionControllerCustomPoints();
        }
        
        public void LateInit(Func<EventData, Task> triggerEvent)
        {
            this.triggerEvent = triggerEvent;
        }

        public bool IsIntegratedOnlyOnePlatform()
        {
            var tw = isTwitchConnected;
            var tt = isTikTokConnected;
            // Exclusive or of the two flags: Twitch on and TikTok off gives true, both on gives
            // false and both off gives false.
            return (tw || tt) && !(tw && tt);
        }

        public bool IsIntegrationStopped()
        {
            return !isTwitchConnected && !isTikTokConnected;
        }

        public bool IsTwitchConnected => isTwitchConnected;
        public bool IsTikTokConnected => isTikTokConnected;

        public async Task<ConnectionResult> RestartTikTokController()
        {
            return await controllerTikTok.RestartController();
        }

        public async Task<ConnectionResult> Connect(Platform platform, GameNames game)
        {
            // A validation failure is returned as is, so no platform flag is set and the loop is
            // not started.
            var checkResult = await ValidateConnection();
            if (checkResult != ConnectionResult.Ok)
            {
                return checkResult;
            }
            switch (platform)
            {
                case Platform.Twitch:
                    // The Twitch controller's own result is not checked, so the flag is set right
                    // after the connect calls return.
                    await ConnectTwitch();
                    isTwitchConnected = true;
                    // The loop starts before channel points are enabled, so polling can run while
                    // InitTwitchSubSystems is still working.
                    await StartCheckingEvents();
                    // Channel point failures are only logged or shown in the UI and never change
                    // the Ok result.
                    await InitTwitchSubSystems(game);
                    break;
                case Platform.TikTok:
                    // The TikTok flag and the loop are set only after the controller reports Ok;
                    // any other result is returned to the caller.
                    var result = await ConnectTikTok(game);
                    if (result != ConnectionResult.Ok)
                    {
                        return result;
                    }
                    isTikTokConnected = true;
                    await StartCheckingEvents();
                    break;
                default:
                   throw new Exception($"unsupported platform {platform}, game {game}");
            }
            return ConnectionResult.Ok;
        }

        private async Task<ConnectionResult> ValidateConnection()
        {
            await validateConnectionAsyncLocker.WaitAsync();
            try
            {
                // When the loop already runs because the other platform is connected, the server,
                // GUID and IP checks are skipped and Ok is returned.
                if (isProcessEventsStarted)
                {
                    HelperLog.LogWithConsole($"{ClassName}->{nameof(ValidateConnection)} warning: call when still connected.");
                    return ConnectionResult.Ok;
                }
                var isServerOnline = await HerokuHelper.IsServerOnline();
                if (!isServerOnline)
                {
                    return ConnectionResult.ServerOffline;
                }
                var settingsProvider = AppSettingsProvider.GetInstance();
                var commonSettings = settingsProvider.CommonSettings;
                var guid = commonSettings.GUID;
                var isValidGuid = await HerokuHelper.IsValidGUID(guid, settingsProvider.CommonInfo.GetAppVersion());
                if (!isValidGuid)
                {
                    HelperLog.LogWithConsole($"{ClassName}->{nameof(ValidateConnection)} error: invalid GUID {guid}");
                    return ConnectionResult.InvalidUserGUID;
                }
                // A false answer from IsValidIP for this GUID is reported as several users sharing
                // one account.
                var isFewUsers = !await HerokuHelper.IsValidIP(guid);
                if (isFewUsers)
                {
                    HelperLog.LogWithConsole($"{ClassName}->{nameof(ValidateConnection)} error: wrong user check");
                    return ConnectionResult.FewUsersUseTheSameAccount;
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"{ClassName}->{nameof(ValidateConnection)} unexpected error: {e}");
                return ConnectionResult.ControllerInternalError;
            }
            finally
            {
                validateConnectionAsyncLocker.Release();
            }
            return ConnectionResult.Ok;
        }

        private async Task ConnectTwitch()
        {
            await controllerTwitch.Connect();
            await controllerCustomPoints.Connect();
            // The flag and the settings request are handled on the UI dispatcher, and the request
            // is not awaited to completion but given to FireAndForgetSafeAsync with a logging
            // callback.
            await DispatcherUtilityUI.RunAsyncDispatchedTask(async () =>
            {
                if (AppContentSettings.ShowDonationAlertsAuthorizeCached && needUpdateExtensionSettings)
                {
                    needUpdateExtensionSettings = false;
                    await AppSettingsProvider.GetInstance().CommonSettings.SettingsModel.SendAppNeedAutoInstallExt().FireAndForgetSafeAsync((e) => HelperLog.LogWithConsole(e), nameof(needUpdateExtensionSettings));
                }
            });
        }

        private async Task<ConnectionResult> ConnectTikTok(GameNames game)
        {
            // On failure the method returns before touching the UI, so OnSessionStarted runs only
            // for a session that really connected.
            var result = await controllerTikTok.Connect();
            if (result != ConnectionResult.Ok)
            {
                return result;
            }

            await DispatcherUtilityUI.RunAsyncDispatchedTask(async () =>
            {
                // The null-conditional operator stops the call when there is no config view model.
                // A completed task is awaited in place of the null result, so Connect goes on.
                await (GameInfoProvider.GetInstance().GetTikTokConfigVM(game, true)?.OnSessionStarted() ?? Task.CompletedTask);
            });
            return ConnectionResult.Ok;
        }

        public async Task Disconnect(Platform platform, GameNames game)
        {
            try
            {
                // Notifying the session service and the external API comes first; if either
                // throws, the error is logged and the disconnect still goes ahead.
                SMM.ServiceSMM.SendTryStopIntegration(game, "");
                SendInfoToExternalAPI("stop", game);
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"[{game}] {nameof(Disconnect)} {platform} unexpected error: {e}");
            }
            try
            {
                // Exceptions from the controller disconnect still reach the caller, but the
                // finally block below runs first.
                await InternalDisconnect(platform, game);
            }
            finally
            {
                // Polling stops only when the other platform is also off, so dropping Twitch while
                // TikTok is connected keeps the loop running.
                if (IsIntegrationStopped())
                {
                    await StopCheckingEvents();
                }
            }
        }

        private async Task InternalDisconnect(Platform platform, GameNames game)
        {
            switch (platform)
            {
                case Platform.Twitch:
                    // The flag is cleared before the controller call, so IsIntegrationStopped is
                    // correct even if the disconnect throws.
                    isTwitchConnected = false;
                    try
                    {
                        await controllerTwitch.Disconnect(false);
                        HelperLog.LogWithConsole($"[{game}] {nameof(InternalDisconnect)} tw listener is stopped");
                    }
                    finally
                    {
                        // Runs even when the controller disconnect throws, so channel points are
                        // always switched off with the Twitch connection.
                        await SafeDisableChannelPoints();
                    }
                    break;
                case Platform.TikTok:
                    isTikTokConnected = false;
                    try
                    {
                        await controllerTikTok.Disconnect(false);
                        HelperLog.LogWithConsole($"[{game}] {nameof(InternalDisconnect)} tt listener is stopped");
                    }
                    finally
                    {
                        // The TikTok config view model is told the session stopped on the UI
                        // dispatcher, even when the controller disconnect failed.
                        await DispatcherUtilityUI.RunAsyncDispatchedTask(() =>
                        {
                            GameInfoProvider.GetInstance().GetTikTokConfigVM(game, true)?.OnSessionStopped();
                        });
                        HelperLog.LogWithConsole($"[{game}] {nameof(InternalDisconnect)} tt session is stopped");
                        
                    }
                    break;
                default:
                    throw new Exception($"unsupported platform {platform}");
            }
        }
        private void SendInfoToExternalAPI(string status, GameNames game)
        {
            var externalEventsService = ServiceProvider.GetInstance().GetExternalEventsService();
            var gameSessionService = ServiceProvider.GetInstance().GetGameSessionService();
            // lastSessionExists is true when the session service holds any game other than
            // is_empty.
            var eventData = new ChangeIntegrationStatus.IntegrationStatusData()
            {
                gameId = game.ToString(),
                status = status,
                lastSessionExists = gameSessionService.LatestSessionGame != GameNames.is_empty
            };
            // Called from Disconnect with status "stop" and the game being disconnected.
            externalEventsService.SendExternalEvent("change_integration_status", new ChangeIntegrationStatus(eventData));
        }

        private Task OnTwitchConnected()
        {
            // Uses the last session game, not a game passed in, so with no session only a warning
            // is logged and no event is raised.
            var lastGame = ServiceProvider.GetInstance().GetGameSessionService().LatestSessionGame;
            if (lastGame != GameNames.is_empty)
            {
                ServiceProvider.GetInstance().GetEventEmitterService().TriggerEvent_OnTwitchSourceConnected(this, lastGame);
            }
            else
            {
                HelperLog.LogWithConsole($"{ClassName}->{nameof(OnTwitchConnected)} warning: empty game");
            }
            return Task.CompletedTask;
        }

        private async Task OnTwitchDisconnected()
        {
            try
            {
                var lastGame = ServiceProvider.GetInstance().GetGameSessionService().LatestSessionGame;
                if (lastGame != GameNames.is_empty)
                {
                    ServiceProvider.GetInstance().GetEventEmitterService().TriggerEvent_OnTwitchSourceDisconnected(this, lastGame);
                }
                else
                {
                    HelperLog.LogWithConsole($"{ClassName}->{nameof(OnTwitchDisconnected)} warning: empty game");
                }
            }
            finally
            {
                // In finally so channel points are disabled even when raising the disconnected
                // event throws.
                await SafeDisableChannelPoints();
            }
        }

        private Task OnTikTokConnected()
        {
            var lastGame = ServiceProvider.GetInstance().GetGameSessionService().LatestSessionGame;
            if (lastGame != GameNames.is_empty)
            {
                ServiceProvider.GetInstance().GetEventEmitterService().TriggerEvent_OnTikTokSourceConnected(this, lastGame);
            }
            else
            {
                HelperLog.LogWithConsole($"{ClassName}->{nameof(OnTikTokConnected)} warning: empty game");
            }
            return Task.CompletedTask;
        }

        private Task OnTikTokDisconnected()
        {
            var lastGame = ServiceProvider.GetInstance().GetGameSessionService().LatestSessionGame;
            if (lastGame != GameNames.is_empty)
            {
                ServiceProvider.GetInstance().GetEventEmitterService().TriggerEvent_OnTikTokSourceDisconnected(this, lastGame);
            }
            else
            {
                HelperLog.LogWithConsole($"{ClassName}->{nameof(OnTikTokDisconnected)} warning: empty game");
            }
            return Task.CompletedTask;
        }

        private async Task InitTwitchSubSystems(GameNames game)
        {
            // Taken before the try so the catch blocks below can show a message too.
            Action<string> errorUI = AppSettingsProvider.GetInstance().ComplexVM.ErrorUI;
            try
            {
                var modVersion = GameInfoProvider.GetInstance().GetGameInfo(game).GetCommonGameSettings().SelectedModVersion;
                var listErrors = await ServiceProvider.GetInstance().GetChannelPointsService().EnableChannelPoints(game, modVersion);
                // A null or empty error list means every reward was created, and nothing is shown.
                if (listErrors == null || listErrors.Count == 0)
                {
                    return;
                }

                // A rewards limit error is shown once, however many rewards hit the limit.
                if (listErrors.Any(err => err is TwitchRewardsLimitException))
                {
                    HelperLog.LogWithConsole($"{nameof(InitTwitchSubSystems)} creating Twitch points error: rewards limit is reached");
                    errorUI(Lang.Instance.TwitchChannelPointsLimitError.Trans);
                }

                // Automod rejections get one message per reward title, so three rejected rewards
                // give three messages.
                foreach (var err in listErrors.Where(e => e is TwitchAutomodException).Select(e => e as TwitchAutomodException))
                {
                    HelperLog.LogWithConsole($"{nameof(InitTwitchSubSystems)} creating Twitch points error: automod issue for name {err.rewardTitle}");
                    var error = Lang.Instance.TwitchChannelPointsAutomodError.TransWithName(err.rewardTitle);
                    errorUI(error);
                }

                // Only bad requests flagged as duplicate names are listed here; other errors in
                // the list are not shown to the user.
                foreach (var err in listErrors.Where(e => e is TwitchBadRequestException && (e as TwitchBadRequestException).IsRewardDuplicateError()).Select(e => e as TwitchBadRequestException))
                {
                    HelperLog.LogWithConsole($"{nameof(InitTwitchSubSystems)} Twitch points error: rewards name duplicate for {err.rewardTitle}");
                    errorUI(Lang.Instance.TwitchChannelPointsDuplicateError.TransWithName(err.rewardTitle));
                }
            }
            catch (TwitchBadRequestException)
            {
                HelperLog.LogWithConsole($"{nameof(InitTwitchSubSystems)} Twitch points error: unexpected bad request");
                errorUI(Lang.Instance.TwitchChannelPointsUnknownBadRequest.Trans);
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"{nameof(InitTwitchSubSystems)} unexpected creating Twitch points error: {e}");
            }
        }

        private async Task SafeDisableChannelPoints()
        {
            // Custom points disconnect runs without being awaited; its failure goes to the log
            // callback and does not delay DisableChannelPoints.
            controllerCustomPoints.Disconnect().FireAndForgetSafeAsync((e) => HelperLog.LogWithConsole(e), "");
            try
            {
                await ServiceProvider.GetInstance().GetChannelPointsService().DisableChannelPoints();
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"DisableChannelPoints error: {e}");
            }
        }

        private async Task StartCheckingEvents()
        {
            await triggerEventAsyncLocker.WaitAsync();
            try
            {
                // A second platform connecting finds the loop running and returns, leaving one
                // loop for both.
                if (isProcessEventsStarted)
                {
                    return;
                }
                isProcessEventsStarted = true;
                // A new token source for each start, because StopCheckingEvents cancels the old
                // one and drops it.
                processEventsTokenSource = new CancellationTokenSource();
                //no need call with await
                _ = Task.Run(async () => { await ProcessEvents(processEventsTokenSource.Token); });
            }
            finally 
            {
                triggerEventAsyncLocker.Release();
            }
        }

        private async Task StopCheckingEvents()
        {
            await triggerEventAsyncLocker.WaitAsync();
            try
            {
                // The flag is cleared even when there is no token source, so a later
                // StartCheckingEvents always starts a fresh loop.
                isProcessEventsStarted = false;
                if (processEventsTokenSource != null) 
                {
                    processEventsTokenSource.Cancel();
                    processEventsTokenSource = null;
                }
            }
            finally
            {
                triggerEventAsyncLocker.Release();
            }
        }

        private async Task ProcessEvents(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                // The delay does not take the token, so a stop can take up to one more 50 ms wait
                // before the check below ends the loop.
                await Task.Delay(50);
                if (token.IsCancellationRequested) 
                {
                    break;
                }
                try
                {
                    var commonSettings = AppSettingsProvider.GetInstance().CommonSettings;
                    if (commonSettings == null)
                    {
                        HelperLog.LogWithConsole($"{ClassName}->{nameof(ProcessEvents)} error: missed {nameof(AppSettingsProvider.CommonSettings)}");
                        // A missing settings object skips only this pass, and the loop tries again
                        // after the next delay.
                        continue;
                    }

                    var guid = commonSettings.GUID;
                    // Answers come in a fixed order, TikTok first, then Twitch, then custom
                    // points, and are handled in that order; only TikTok's call is awaited.
                    var eventsAnswers = new List<GetEventsAnswer>
                    {
                        await controllerTikTok.GetEvents(guid),
                        controllerTwitch.GetEvents(guid),
                        controllerCustomPoints.GetEvents(guid)
                    };
                    foreach (var eventsAnswer in eventsAnswers)
                    {
                        // A controller with nothing to report returns null, and that answer is
                        // skipped.
                        if (eventsAnswer != null)
                        {
                            await InternalProcessEvents(eventsAnswer);
                        }
                    }
                }
                catch (Exception e)
                {
                    HelperLog.LogWithConsole($"{ClassName}->{nameof(ProcessEvents)} unexpected loop error: {e}");
                }
            }
        }

        private async Task InternalProcessEvents(GetEventsAnswer eventsAnswer)
        {
            try
            {
                var events = ConvertToEventDataArray(eventsAnswer);
                var nicknames = ServiceProvider.GetInstance().GetRandomNicknamesService();
                var isRandomEnabled = nicknames.IsRandomNicknamesEnabled();

                foreach (var eventData in events)
                {
                    // The nickname service is asked once per answer, so a change in that setting
                    // applies from the next answer on.
                    if (isRandomEnabled)
                    {
                        eventData.Username = await nicknames.GetRandomNicknameIfEnabled(eventData.Username);
                    }
                    // Events named as errors are logged but still passed to the delegate.
                    if (eventData.EventName.ToLower() == Tools.Error)
                    {
                        HelperLog.LogWithConsole($"{ClassName}->{nameof(InternalProcessEvents)} error, missed event: {eventData}");
                    }
                    await triggerEvent(eventData);
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"{ClassName}->{nameof(InternalProcessEvents)} get events unexpected error: {e}");
            }
        }

        private EventData[] ConvertToEventDataArray(GetEventsAnswer answer)
        {
            try
            {
                // A null answer or null event list gives an empty array, and null entries are
                // dropped, so the caller can iterate without checks.
                return answer?.Events
                    ?.Where(e => e != null)
                    .Select(e =>
                    new EventData(
                        e.TransactionID,
                        e.Username,
                        e.Cost,
                        e.EventID,
                        e.GameName,
                        Tools.UndefinedError,
                        e.PlatformEmitter,
                        e.EventCurrency,
                        e.IsTikTokEvent
                    ){ 
                        UsernameNotFiltered = e.UsernameNotFiltered
                    }).ToArray() ?? Array.Empty<EventData>();
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"{ClassName}->{nameof(ConvertToEventDataArray)} error: {e}");
                return new EventData[] { };
            }
        }

        /// <summary>
        /// Returned by Connect and by the controllers' connect calls; only Ok lets Connect set a
        /// platform flag.
        /// </summary>
        public enum ConnectionResult
        {
            Ok = 0,
            Fail = 1,
            ServerOffline = 2,
            InvalidUserGUID = 3,
            FewUsersUseTheSameAccount = 4,
            ControllerInternalError = 5,
            InvalidTikTokUsername = 6,
        }

        public enum Platform
        { 
            Twitch = 0,
            TikTok = 1
        }

        private async Task<GetEventsAnswer> GetCustomEvents(string guid)
        {
            try
            {
                return await HerokuHelper.GetCustomEvents(guid);
            }
            catch (Exception e)
            {
                if (logLimit > 0)
                {
                    logLimit--;
                    HelperLog.LogWithConsole($"{ClassName}->{nameof(GetCustomEvents)} error: {e}");
                }
                return null;
            }
        }
    }
}
