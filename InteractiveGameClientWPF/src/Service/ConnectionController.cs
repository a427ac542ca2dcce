/*
 * Connects the app to its event server and to TikTok, and turns polled server events into calls of
 * the injected trigger delegate. ConnectTwitch and ConnectTikTok first run PreparingConnection,
 * which checks the server, the GUID and account sharing under a semaphore. They then start one
 * background ProcessEvents loop that polls three sources in parallel every second and passes each
 * converted event, after nickname substitution, to trigger. TikTok chat is read either by the
 * browser controller or by the library-based TikTokController, chosen by the integration-mode
 * setting and remembered in isBrowserTikTokRun so the loop asks the matching controller. Status
 * changes go through ChangeConnectionStatus, and Disconnect stops the shared loop through a flag
 * and waits for it to end.
 */
using HelperIO;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.Feature.Popup.TikTokBrowser;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Utility;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TikTokLiveSharp.Services.LogService;

namespace InteractiveGameClientWPF.Service
{
    /// <summary>
    /// Routes TikTokLiveSharp library log messages into the app log with a level tag and a fixed
    /// source prefix. Debug goes through the debug channel, while Info, Warn and Error share the
    /// normal console log.
    /// </summary>
    internal class TikTokControllerLogger : ILogger
    {
        public void Debug(string message)
        {
            HelperLog.LogDebugWithConsole($"[DEBUG] TikTokController {message}");
        }

        public void Info(string message)
        {
            HelperLog.LogWithConsole($"[INFO] TikTokController {message}");
        }

        public void Warn(string message)
        {
            HelperLog.LogWithConsole($"[WARN] TikTokController {message}");
        }

        public void Error(string message)
        {
            HelperLog.LogWithConsole($"[ERROR] TikTokController {message}");
        }
    }
    /// <summary>
    /// The controller must not be used after Dispose: PreparingConnection and Disconnect check
    /// disposedValue and return early, and the polling loop exits once the flag is set.
    /// </summary>
    public class ConnectionController : IDisposable
    {
        /// <summary>
        /// All is only acted on by Disconnect and the timeout path. ConnectByPlatform returns Fail
        /// for it, and ChangeConnectionStatus raises the event for All but stores no per-platform
        /// status.
        /// </summary>
        public enum IntegrationPlatform
        {
            All,
            Twitch,
            TikTok
        }
        public enum ConnectionStatus
        {
            Connected,
            Connecting,
            Disconnected
        }

        /// <summary>
        /// The handler gets the new status and the platform it concerns; a polling timeout reports
        /// Disconnected with All.
        /// </summary>
        public delegate void ConnectionStatusHandler(object sender, ConnectionStatus status, IntegrationPlatform platform);

        /// <summary>
        /// Raised before TwitchStatus or TikTokStatus is updated, so a handler that reads those
        /// properties still sees the previous value. It can also be raised from a thread-pool
        /// thread, for example when a restart fails inside Task.Run.
        /// </summary>
        public event ConnectionStatusHandler EventConnectionStatusChanged;

        /// <summary>
        /// Receives each polled event with true as the second argument. TriggerEvent logs and
        /// swallows anything it throws, so one failing event does not stop the loop.
        /// </summary>
        private readonly Func<EventData, bool, Task> trigger;
        /// <summary>
        /// Receives localized messages for the user. Every call uses ?., so a null delegate is
        /// allowed.
        /// </summary>
        private readonly Action<string> errUI;

        /// <summary>
        /// Upper limit, in milliseconds, on how long polls may keep failing. ProcessEvents adds
        /// pingInterval before each poll and resets the total after a successful poll. With 1000 ms
        /// pings, failures at totals of 1000 to 30000 continue, and the 31st consecutive failure
        /// (31000 &gt; 30000) ends the loop with a timeout error.
        /// </summary>
        private readonly int timeout = 30 * 1000;
        /// <summary>
        /// Delay in milliseconds before each poll of the event sources.
        /// </summary>
        private readonly int pingInterval = 1 * 1000;

        private readonly TikTokController tiktokController;
        private readonly TikTokBrowserController tikTokBrowserController;

        public ConnectionStatus TwitchStatus { get; private set; } = ConnectionStatus.Disconnected;
        public ConnectionStatus TikTokStatus { get; private set; } = ConnectionStatus.Disconnected;
        /// <summary>
        /// Serializes PreparingConnection and StartProcessEventsTask. ProcessEvents sets
        /// processEventsIsStarted before its first await, so the flag is already set when the lock
        /// is released, and a second concurrent connect sees it and does not start another loop.
        /// </summary>
        private readonly SemaphoreSlim connectionLocker = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Set by ConnectTikTok and RestartTikTokController. GetTikTokEvents reads it to decide
        /// whether the browser controller or the library controller supplies TikTok events.
        /// </summary>
        private bool isBrowserTikTokRun = false;
        /// <summary>
        /// Disconnect sets this to ask the loop to stop. StartProcessEventsTask clears it when the
        /// loop is still running, so a connect that arrives while Disconnect is waiting cancels the
        /// stop request.
        /// </summary>
        private bool needStopProcessEventsTask;
        /// <summary>
        /// True from the first synchronous step of ProcessEvents until its finally block.
        /// Disconnect polls it to know when the loop has ended.
        /// </summary>
        private bool processEventsIsStarted;
        private bool disposedValue;

        /// <summary>
        /// Ok is also returned when the polling loop is already running, because
        /// PreparingConnection then skips all checks.
        /// </summary>
        public enum ConnectionResult
        {
            Ok,
            Fail,
            ServerOffline,
            InvalidUserGUID,
            FewUsersUseTheSameAccount,
            ControllerInternalError,
        }

        /// <summary>
        /// Each construction registers a TikTokControllerLogger with the library and creates a
        /// library-based TikTokController that shares errUI. The browser controller is fetched from
        /// ServiceProvider instead of being created here.
        /// </summary>
        public ConnectionController(Func<EventData, bool, Task> trigger, Action<string> errUI)
        {
            this.trigger = trigger;
            this.errUI = errUI;
            // The levels are combined with bitwise OR, so LogLevel acts as flags here and all four
            // levels are enabled.
            TikTokLiveSharp.Services.LogService.LogLevel minLogLevel = TikTokLiveSharp.Services.LogService.LogLevel.Debug
                                     | TikTokLiveSharp.Services.LogService.LogLevel.Info
                                     | TikTokLiveSharp.Services.LogService.LogLevel.Warn
                                     | TikTokLiveSharp.Services.LogService.LogLevel.Error;
            TikTokLiveSharp.Services.LogService.LoggerProvider.RegisterLogger(new TikTokControllerLogger(), minLogLevel);
            tiktokController = new TikTokController(errUI);
            tikTokBrowserController = ServiceProvider.GetInstance().GetTikTokBrowserController();
        }

        /// <summary>
        /// Re-reads the username and mode, stops the active TikTok listener and starts the chosen
        /// one without waiting for it to connect. It does not run PreparingConnection or start the
        /// polling loop. In library mode, success only shows a completion message and does not set
        /// Connected; a failure reports the error and marks TikTok Disconnected.
        /// </summary>
        public void RestartTikTokController()
        {
            // With this debug setting no TikTok client is created, and TikTokStatus is left
            // unchanged.
            if (DebugSettingsFactory.GetSettings().SkipCreatingTikTokWebClient)
                return;
            var commonSettings = AppSettingsProvider.GetInstance().CommonSettings.SettingsModel.SettingsData;
            var username = commonSettings.TikTokUsername;
            // Without a username nothing is started. The user sees an error, and TikTok is marked
            // Disconnected.
            if (string.IsNullOrEmpty(username))
            {
                HelperLog.LogWithConsole($"ConnectionController->RestartTikTokController warning: nickname is null or empty");
                errUI?.Invoke(Lang.Instance.TikTokSession_InvalidUsername.Trans);
                ChangeConnectionStatus(ConnectionStatus.Disconnected, IntegrationPlatform.TikTok);
                return;
            }
            else if (UseBrowserMode())
            {
                isBrowserTikTokRun = true;
                // The old browser session is stopped before the new one starts. The start runs
                // fire-and-forget with its errors logged, so the method returns before the browser
                // connects, and OnTikTokConnected or OnTikTokDisconnected later updates the
                // status.
                tikTokBrowserController.StopListenChat("RestartTikTokController", true);
                tikTokBrowserController.StartListenChat(username, OnTikTokConnected, OnTikTokDisconnected).RunTaskFireAndForgetSafe(HelperLog.LogWithConsole, "RestartTikTokController");
            }
            else
            {
                isBrowserTikTokRun = false;
                // The browser listener is only stopped if it is connected or still connecting, so
                // the two listeners never run together.
                if (tikTokBrowserController.isConnected || tikTokBrowserController.isConnecting)
                    tikTokBrowserController.StopListenChat("RestartTikTokController", true);
                _ = Task.Run(async () =>
                {
                    // Errors from stopping are logged and ignored, so StartListenChat still runs.
                    await tiktokController.StopListenChat("RestartTikTokController task").FireAndForgetSafeAsync(HelperLog.LogWithConsole, "");
                    try
                    {
                        await tiktokController.StartListenChat(username);
                        errUI?.Invoke(Lang.Instance.TikTokSession_RestartingIsCompleted.Trans);
                    }
                    catch (Exception ex)
                    {
                        HelperLog.LogWithConsole($"ConnectionController->RestartTikTokController error: {ex}");
                        errUI?.Invoke(Lang.Instance.TikTokSession_UnexpectedStartingError.TransWithDiscordURL());
                        ChangeConnectionStatus(ConnectionStatus.Disconnected, IntegrationPlatform.TikTok);
                    }
                });
            }
        }

        /// <summary>
        /// Callback given to the browser controller. ConnectTikTok also calls it after the library
        /// controller confirms its connection. It has no await, so it completes synchronously.
        /// </summary>
        private async Task OnTikTokConnected()
        {
            ChangeConnectionStatus(ConnectionStatus.Connected, IntegrationPlatform.TikTok);
        }

        /// <summary>
        /// Callback given to the browser controller for when its chat session ends.
        /// </summary>
        private async Task OnTikTokDisconnected()
        {
            ChangeConnectionStatus(ConnectionStatus.Disconnected, IntegrationPlatform.TikTok);
        }
        /// <summary>
        /// The mode is read from settings on each call, so a changed setting takes effect at the
        /// next connect or restart.
        /// </summary>
        private bool UseBrowserMode()
        {
            return AppSettingsProvider.GetInstance().CommonSettings.SettingsModel.SettingsData.TikTokIntegrationMode == IntegrationConnectionMethod.Browser; 
        }
        #region connection

        /// <summary>
        /// Exceptions from event handlers are logged and swallowed. Because the event is raised
        /// first, a throwing handler also skips the status property update.
        /// </summary>
        private void ChangeConnectionStatus(ConnectionStatus status, IntegrationPlatform platform)
        {
            try
            {
                EventConnectionStatusChanged?.Invoke(this, status, platform);
                switch (platform)
                {
                    case IntegrationPlatform.Twitch:
                        TwitchStatus = status;
                        break;
                    case IntegrationPlatform.TikTok:
                        TikTokStatus = status;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"Unexpected error in ConnectionController->ChangeConnectionStatus {e}");
            }
        }

        /// <summary>
        /// All, and any other value, returns Fail without running any checks.
        /// </summary>
        public async Task<ConnectionResult> ConnectByPlatform(IntegrationPlatform platform)
        {
            switch (platform)
            {
                case IntegrationPlatform.Twitch:
                    return await ConnectTwitch();
                case IntegrationPlatform.TikTok:
                    return await ConnectTikTok();
                default:
                    return ConnectionResult.Fail;
            }
        }

        /// <summary>
        /// No Twitch-specific client is started here. Once the checks pass and the polling loop is
        /// running, Twitch is marked Connected.
        /// </summary>
        public async Task<ConnectionResult> ConnectTwitch()
        {
            try
            {
                var prepareResult = await PreparingConnection();
                if (prepareResult != ConnectionResult.Ok)
                    return prepareResult;

                // Returns as soon as the loop is started; the loop keeps running in the
                // background.
                await StartProcessEventsTask();
                ChangeConnectionStatus(ConnectionStatus.Connected, IntegrationPlatform.Twitch);
                return ConnectionResult.Ok;
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"Unexpected error in ConnectionController->ConnectTwitch: {e}");
            }
            return ConnectionResult.ControllerInternalError;
        }

        /// <summary>
        /// Runs in two phases. The first runs the server checks and starts the polling loop. The
        /// second starts the chat listener. A failure in the second phase returns Fail or
        /// ControllerInternalError, but the polling loop started in the first phase keeps running.
        /// </summary>
        public async Task<ConnectionResult> ConnectTikTok()
        {
            try
            {
                HelperLog.LogWithConsole($"ConnectionController->ConnectTikTok: browser mode {UseBrowserMode()}");
                var prepareResult = await PreparingConnection();
                if (prepareResult != ConnectionResult.Ok)
                    return prepareResult;

                await StartProcessEventsTask();
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"Unexpected error in ConnectionController->ConnectTikTok: {e}");
                return ConnectionResult.ControllerInternalError;
            }
            // With this debug setting, Ok is returned once the loop is running, and no TikTok
            // listener is started.
            if (DebugSettingsFactory.GetSettings().SkipCreatingTikTokWebClient)
                return ConnectionResult.Ok;
            try
            {
                var username = AppSettingsProvider.GetInstance().CommonSettings.SettingsModel.SettingsData.TikTokUsername;
                if (string.IsNullOrEmpty(username))
                {
                    HelperLog.LogWithConsole($"ConnectionController->ConnectTikTok warning: nickname is null or empty");
                    errUI?.Invoke(Lang.Instance.TikTokSession_InvalidUsername.Trans);
                    return ConnectionResult.Fail;
                }

                ServiceProvider.GetInstance().GetLocalServer().Start();
                if (UseBrowserMode())
                {
                    isBrowserTikTokRun = true;
                    await tikTokBrowserController.StartListenChat(username, OnTikTokConnected, OnTikTokDisconnected);
                    // Ok is returned even if the browser stops trying without connecting.
                    // TikTokStatus is only changed by the OnTikTokConnected and
                    // OnTikTokDisconnected callbacks.
                    await WaitTikTokBrowserControllerConnected();
                }
                else
                {
                    isBrowserTikTokRun = false;
                    await tiktokController.StartListenChat(username);
                    // If WaitConnection reports false, Fail is returned and TikTokStatus is left
                    // as it was.
                    if (!await tiktokController.WaitConnection())
                    {
                        errUI?.Invoke(Lang.Instance.TikTokSession_UnexpectedStartingError.Trans);
                        return ConnectionResult.Fail;
                    }
                    else
                        OnTikTokConnected();
                }
                return ConnectionResult.Ok;
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"ConnectionController->ConnectTikTok error: {e}");
                errUI?.Invoke(Lang.Instance.TikTokSession_UnexpectedStartingError.TransWithDiscordURL());
                return ConnectionResult.ControllerInternalError;
            }
        }

        /// <summary>
        /// Checks every 200 ms while the browser controller is connecting and not yet connected,
        /// with no time limit. If isConnecting is already false when this is called, it returns at
        /// once.
        /// </summary>
        private async Task WaitTikTokBrowserControllerConnected()
        {
            while (tikTokBrowserController.isConnecting && !tikTokBrowserController.isConnected)
                await Task.Delay(200);
        }

        /// <summary>
        /// Starts the polling loop only when it is not already running. Otherwise it keeps the
        /// running loop alive.
        /// </summary>
        private async Task StartProcessEventsTask()
        {
            await connectionLocker.WaitAsync();
            try
            {
                if (processEventsIsStarted)
                {
                    // Cancels a pending stop request from Disconnect, so the running loop
                    // continues instead of being restarted.
                    needStopProcessEventsTask = false;
                    return;
                }
                // Not awaited. ProcessEvents runs synchronously up to its first Task.Delay, so
                // processEventsIsStarted is already true when the lock is released.
                _ = ProcessEvents();
            }
            finally
            {
                connectionLocker.Release();
            }
        }

        /// <summary>
        /// The checks run in this order: disposed, loop already running (returns Ok), server
        /// online, GUID valid for this app version, then the account-sharing check. disposedValue
        /// is checked again after each network await because Dispose may happen meanwhile. The lock
        /// is held during all of these network calls, so a concurrent connect waits for them to
        /// finish.
        /// </summary>
        private async Task<ConnectionResult> PreparingConnection()
        {
            if (disposedValue)
            {
                HelperLog.LogWithConsole("error, ConnectionController->PreparingConnection used when disposed");
                return ConnectionResult.ControllerInternalError;
            }
            await connectionLocker.WaitAsync();
            try
            {
                if (processEventsIsStarted)
                {
                    HelperLog.LogWithConsole("warning, ConnectionController->PreparingConnection is call when still connected.");
                    return ConnectionResult.Ok;
                }
                // server on/of
                bool isServerOnline = await HerokuHelper.IsServerOnline();
                if (disposedValue)
                {
                    HelperLog.LogWithConsole("error, ConnectionController->PreparingConnection used when disposed");
                    return ConnectionResult.ControllerInternalError;
                }
                if (!isServerOnline)
                {
                    return ConnectionResult.ServerOffline;
                }
                var provider = AppSettingsProvider.GetInstance();
                var s = provider.CommonSettings;
                string guid = s.GUID; // it's not thread ui after await
                bool isValidGUID = await HerokuHelper.IsValidGUID(guid, provider.CommonInfo.GetAppVersion());
                if (disposedValue)
                {
                    HelperLog.LogWithConsole("error, ConnectionController->PreparingConnection used when disposed");
                    return ConnectionResult.ControllerInternalError;
                }
                if (!isValidGUID)
                {
                    HelperLog.LogWithConsole("error, ConnectionController->PreparingConnection invalid GUID " + guid);
                    return ConnectionResult.InvalidUserGUID;
                }

                // check how many users are using on account
                if (!await HerokuHelper.IsValidIP(guid))
                {
                    HelperLog.LogWithConsole("error, ConnectionController->PreparingConnection wrong user check");
                    return ConnectionResult.FewUsersUseTheSameAccount;
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"Unexpected error in ConnectionController->PreparingConnection: {e}");
                return ConnectionResult.ControllerInternalError;
            }
            finally
            {
                connectionLocker.Release();
            }

            return ConnectionResult.Ok;
        }

        /// <summary>
        /// The polling loop is shared by all platforms, so disconnecting any platform stops event
        /// polling for all of them. With needFireEvent false, neither the event nor the status
        /// property changes. Only TikTok and All also stop the chat listeners.
        /// </summary>
        public async Task Disconnect(IntegrationPlatform platform, bool needFireEvent = true)
        {
            if (disposedValue)
            {
                HelperLog.LogWithConsole("error, ConnectionController->Disconnect used when disposed");
                return;
            }
            try
            {
                HelperLog.LogWithConsole("ConnectionController->Disconnect");
                needStopProcessEventsTask = true;
                // Waits in 50 ms steps for at most 35000 ms, which is 700 checks, for the loop to
                // clear processEventsIsStarted.
                for (var maxTime = 35 * 1000; processEventsIsStarted && maxTime > 0; maxTime -= 50)
                {
                    await Task.Delay(50);
                }
                // Cleared after the wait so that a later StartProcessEventsTask does not find a
                // stale stop request.
                needStopProcessEventsTask = false;
                if (needFireEvent)
                    ChangeConnectionStatus(ConnectionStatus.Disconnected, platform);
                switch (platform)
                {
                    case IntegrationPlatform.All:
                        await StopTikTok();
                        break;
                    case IntegrationPlatform.TikTok:
                        await StopTikTok();
                        break;
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"Unexpected error in ConnectionController->Disconnect: {e}");
            }
        }
        /// <summary>
        /// Stops the browser listener only if it is active, then always stops the library
        /// controller.
        /// </summary>
        private async Task StopTikTok()
        {
            if (tikTokBrowserController.isConnected || tikTokBrowserController.isConnecting)
                tikTokBrowserController.StopListenChat("Controller->Disconnect", true);
            await tiktokController.StopListenChat("Controller->Disconnect");
        }
        #endregion

        #region logic
        /// <summary>
        /// A null trigger is skipped. Exceptions are logged and swallowed so that the next event is
        /// still delivered.
        /// </summary>
        private async Task TriggerEvent(EventData data)
        {
            try
            {
                if (trigger != null)
                    await trigger(data, true);
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"Unexpected error in ConnectionController->TriggerEvent {e}");
            }
        }
        /// <summary>
        /// Disconnect is not awaited because this runs inside ProcessEvents. Awaiting it would
        /// block the loop that Disconnect is waiting on, while not awaiting lets the loop break and
        /// clear processEventsIsStarted.
        /// </summary>
        private void FireTimeOutError(IntegrationPlatform platform)
        {
            HelperLog.LogWithConsole($"error, ConnectionController->FireTimeOutError timeout.");
            _ = Disconnect(platform);
            errUI?.Invoke(Lang.Instance.ServerOfflineTimeoutErr.Trans);
        }

        /// <summary>
        /// Shared by GetCustomEvents and GetTikTokEvents, so their errors are logged at most 20
        /// times in total. The counter is never reset.
        /// </summary>
        private int logLimit = 20;
        /// <summary>
        /// Returns null on error, which ProcessEvents skips. As a result, failures of this source
        /// never count toward the timeout.
        /// </summary>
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
                    HelperLog.LogWithConsole($"ConnectionController->GetCustomEvents error: {e}");
                }
                return null;
            }
        }
        /// <summary>
        /// Returns null when IsSubBlockShown is false, so no TikTok events are fetched. Its errors
        /// also return null and never count toward the timeout.
        /// </summary>
        private async Task<GetEventsAnswer> GetTikTokEvents(string guid)
        {
            try
            {
                if (!AppSettingsProvider.GetInstance().ComplexVM.SettingsVM.SubVM.IsSubBlockShown)
                    return null;
                else if (isBrowserTikTokRun)
                    return await tikTokBrowserController.GetEvents(guid);
                else
                    return await tiktokController.GetEvents(guid);
            }
            catch (Exception e)
            {
                if (logLimit > 0)
                {
                    logLimit--;
                    HelperLog.LogWithConsole($"ConnectionController->GetTikTokEvents error: {e}");
                }
                return null;
            }
        }

        /// <summary>
        /// Each pass waits pingInterval and then checks the stop flags again, so a Disconnect or
        /// Dispose during the delay does not lead to one more poll. Any failure that escapes the
        /// inner handling goes to the outer catch, which calls Disconnect(All).
        /// </summary>
        private async Task ProcessEvents()
        {
            try
            {
                processEventsIsStarted = true;

                int time = 0;
                while (!needStopProcessEventsTask && !disposedValue)
                {
                    await Task.Delay(pingInterval);
                    time += pingInterval;
                    if (needStopProcessEventsTask || disposedValue)
                        break;
                    try
                    {
                        var s = AppSettingsProvider.GetInstance().CommonSettings;
                        string guid = s.GUID;
                        // The three requests run at the same time. Task.WhenAll keeps their order,
                        // so answers are handled as server events, then custom events, then TikTok
                        // events.
                        var tasks = new[]
                        {
                                HerokuHelper.GetEvents(guid, s.LastEventCursor),
                                GetCustomEvents(guid),
                                GetTikTokEvents(guid)
                            };
                        var answers = await Task.WhenAll(tasks);
                        // The total is reset only when all three requests complete without
                        // throwing.
                        time = 0; // there are no errors, reset time
                        foreach (var answer in answers)
                        {
                            try
                            {
                                if (answer == null)
                                    continue;
                                // Any answer with a non-empty cursor overwrites LastEventCursor,
                                // so a later answer in the array replaces an earlier one. Only
                                // HerokuHelper.GetEvents receives the saved cursor on the next
                                // poll.
                                if (!string.IsNullOrEmpty(answer.Cursor))
                                    s.LastEventCursor = answer.Cursor;

                                var dataArray = ConvertToEventDataArray(answer);
                                foreach (var eventData in dataArray)
                                {
                                    // The nickname is substituted before the event is triggered.
                                    // An event named like Tools.Error is logged and is still
                                    // passed to trigger.
                                    eventData.Username = await ServiceProvider.GetInstance().GetRandomNicknamesService().GetRandomNicknameIfEnabled(eventData.Username);
                                    if (eventData.EventName.ToLower() == Tools.Error)
                                    {
                                        HelperLog.LogWithConsole($"ConnectionController->ProcessEvents missed event: {eventData}");
                                    }
                                    await TriggerEvent(eventData);
                                }
                            }
                            catch (Exception e)
                            {
                                HelperLog.LogWithConsole($"ConnectionController->ProcessEvents get events unexpected error: {e}");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        HelperLog.LogWithConsole($"ConnectionController->ProcessEvents get events unexpected error: {e}");
                        // Task.WhenAll can surface an AggregateException, so each inner exception
                        // is logged separately.
                        if (e is AggregateException ae)
                        {
                            foreach (var ex in ae.InnerExceptions)
                            {
                                HelperLog.LogWithConsole($"ConnectionController->ProcessEvents InnerExceptions: {ex}");
                            }
                        }

                        // Polling continues while the accumulated failing time is within timeout;
                        // see timeout for the exact count.
                        if (time <= timeout)
                        {
                            HelperLog.LogWithConsole($"ConnectionController->ProcessEvents: continue processing events");
                            continue;
                        }
                        FireTimeOutError(IntegrationPlatform.All);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Cleared before calling Disconnect, so Disconnect's wait ends at once instead of
                // waiting for the loop that is calling it.
                processEventsIsStarted = false;
                HelperLog.LogWithConsole($"Unexpected error in ConnectionController->ProcessEvents {e}");
                await Disconnect(IntegrationPlatform.All);
            }
            finally
            {
                processEventsIsStarted = false;
                HelperLog.LogDebugWithConsole($"ConnectionController->ProcessEvents disconnect in try/finally");
            }
        }

        /// <summary>
        /// Never returns null. A null answer or a null Events list gives an empty array, null
        /// entries are dropped, and any conversion error is written to the debug log and gives an
        /// empty array, so the foreach in ProcessEvents is always valid.
        /// </summary>
        private EventData[] ConvertToEventDataArray(GetEventsAnswer answer)
        {
            try
            {
                return answer?.Events?
                .Where(e => e != null)
                .Select(e => new EventData(e.TransactionID,
                                           e.Username,
                                           e.Cost,
                                           e.EventID,
                                           e.GameName,
                                           Tools.UndefinedError,
                                           e.PlatformEmitter,
                                           e.EventCurrency,
                                           e.IsTikTokEvent,
                                           extraInfo: e.ExtraInfo)
                {
                    UsernameNotFiltered = e.UsernameNotFiltered
                })
                .ToArray() ?? new EventData[0];
            }
            catch (Exception e)
            {
                HelperLog.LogDebug($"error, ConvertToEventDataArray: {e}");
            }
            return new EventData[0];
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Disposal only sets disposedValue. The running loop sees it at its next check and exits,
        /// and later PreparingConnection and Disconnect calls return early.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            HelperLog.LogDebug($"ConnectionController Dispose {disposing}");
            if (!disposedValue)
            {
                disposedValue = true;
            }
            HelperLog.LogDebug($"ConnectionController Dispose {disposing} end");
        }

        public void Dispose()
        {
            HelperLog.LogDebug($"ConnectionController Dispose");
            Dispose(disposing: true);
        }

        /// <summary>
        /// The finalizer runs the same flag-setting path.
        /// </summary>
        ~ConnectionController()
        {
            Dispose(disposing: false);
        }
        #endregion
    }
}
