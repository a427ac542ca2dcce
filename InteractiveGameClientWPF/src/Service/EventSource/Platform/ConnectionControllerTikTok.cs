/*
 * Connects to a TikTok live chat in one of two modes chosen from settings: a browser-based
 * controller, or a direct controller that waits for its socket. Both controllers are created on
 * the first Connect, and isBrowserTikTokRun records which one was started so that GetEvents reads
 * from the same one. Connection callbacks are wrapped so their exceptions are logged instead of
 * thrown, and a disconnect cancels any pending wait for the browser connection.
 * TikTokControllerLogger forwards library log messages to HelperLog with a level prefix.
 */
using HelperIO;
using TikTokLiveSharp.Services.LogService;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Feature.Popup.TikTokBrowser;

namespace InteractiveGameClientWPF.Service.EventSource.Platform
{
    /// <summary>
    /// Adapter that prefixes each TikTokLiveSharp log message with its level and routes debug
    /// messages to the debug log and all others to the normal log.
    /// </summary>
    class TikTokControllerLogger : ILogger
    {
        public void Debug(string message)
        {
            HelperLog.LogDebugWithConsole("[DEBUG] TikTokController " + message);
        }
        public void Info(string message)
        {
            HelperLog.LogWithConsole("[INFO] TikTokController " + message);
        }
        public void Warn(string message)
        {
            HelperLog.LogWithConsole("[WARN] TikTokController " + message);
        }
        public void Error(string message)
        {
            HelperLog.LogWithConsole("[ERROR] TikTokController " + message);
        }
    }

    /// <summary>
    /// Handles connection to TikTok API and manages the fetching of events.
    /// </summary>
    public class ConnectionControllerTikTok
    {
        private TikTokController tiktokController;
        private TikTokBrowserController tikTokBrowserController;
        /// <summary>
        /// Caps GetEvents error logging at 20 messages for the object's lifetime; it is never
        /// reset.
        /// </summary>
        private int logLimit = 20;
        /// <summary>
        /// Set before LateInit runs, so if LateInit throws it is not retried on the next Connect.
        /// </summary>
        private bool isLateInitFinished = false;
        /// <summary>
        /// Decides which controller GetEvents reads; set by Connect and RestartController.
        /// </summary>
        private bool isBrowserTikTokRun = false;
        /// <summary>
        /// Lets a new wait or a disconnect cancel the current browser-connection wait.
        /// </summary>
        private CancellationTokenSource waitingBrowserTokenSource;

        private readonly Func<Task> onConnected;
        private readonly Func<Task> onDisconnected;


        /// <summary>
        /// Both callbacks are required; a null one fails the Trace.Assert check.
        /// </summary>
        public ConnectionControllerTikTok(
            Func<Task> onConnected, Func<Task> onDisconnected)
        {
            Trace.Assert(onConnected != null, 
                "ConnectionControllerTikTok connected handler initialization error");
            Trace.Assert(onDisconnected != null, 
                "ConnectionControllerTikTok disconnected handler initialization error");

            this.onConnected = onConnected;
            this.onDisconnected = onDisconnected;
        }

        /// <summary>
        /// Registers the log adapter with the library and resolves both controllers from
        /// application services; runs once, from the first Connect.
        /// </summary>
        private void LateInit()
        {
            var combined = (TikTokLiveSharp.Services.LogService.LogLevel)23;
            TikTokLiveSharp.Services.LogService.LoggerProvider.RegisterLogger(new TikTokControllerLogger(), combined);
            tiktokController = new TikTokController(AppSettingsProvider.GetInstance().ComplexVM.ErrorUI);
            tikTokBrowserController = ServiceProvider.GetInstance().GetTikTokBrowserController();
        }

        /// <summary>
        /// Returns Ok early when the debug skip setting is on, and InvalidTikTokUsername for an
        /// empty nickname. It returns Fail when the direct socket wait fails or throws, and Ok
        /// otherwise.
        /// </summary>
        public async Task<IntegrationEventSource.ConnectionResult> Connect()
        {
            if (!isLateInitFinished)
            {
                isLateInitFinished = true;
                LateInit();
            }

            HelperLog.LogWithConsole($"{nameof(ConnectionControllerTikTok)}->{nameof(Connect)}: browser mode {UseBrowserMode()}");

            if (Utility.DebugSettingsFactory.GetSettings().SkipCreatingTikTokWebClient)
            {
                HelperLog.LogWithConsole($"{nameof(ConnectionControllerTikTok)}->{nameof(Connect)}: debug skip creating web client");
                return IntegrationEventSource.ConnectionResult.Ok;
            }

            string nickname = AppSettingsProvider.GetInstance().CommonSettings.SettingsModel.SettingsData.TikTokUsername;
            if (string.IsNullOrEmpty(nickname))
            {
                HelperLog.LogWithConsole($"{nameof(ConnectionControllerTikTok)}->{nameof(Connect)} error: nickname is null or empty");
                return IntegrationEventSource.ConnectionResult.InvalidTikTokUsername;
            }

            // Browser mode hands the wrapped callbacks to the browser controller, which fires
            // onConnected itself, then waits until that controller stops connecting.
            if (UseBrowserMode())
            {
                isBrowserTikTokRun = true;
                await tikTokBrowserController.StartListenChat(
                    nickname, OnConnectedSafe, OnDisconnectedSafe);
                await WaitTikTokBrowserControllerConnected();
            }
            else
            {
                isBrowserTikTokRun = false;
                // Direct mode starts listening, waits for the socket, and fires onConnected here
                // only after the wait reports success.
                await tiktokController.StartListenChat(nickname);
                HelperLog.LogWithConsole($"{nameof(ConnectionControllerTikTok)}->{nameof(Connect)} waiting ws connection");
                try
                {
                    bool connected = await tiktokController.WaitConnection();
                    HelperLog.LogWithConsole($"{nameof(ConnectionControllerTikTok)}->{nameof(Connect)} waiting ws connection is finished");
                    if (!connected)
                    {
                        HelperLog.LogWithConsole($"{nameof(ConnectionControllerTikTok)}->{nameof(Connect)} waiting ws connection is failed");
                        return IntegrationEventSource.ConnectionResult.Fail;
                    }
                }
                catch
                {
                    HelperLog.LogWithConsole($"{nameof(ConnectionControllerTikTok)}->{nameof(Connect)} waiting ws connection unexpectedly failed");
                    return IntegrationEventSource.ConnectionResult.Fail;
                }

                await OnConnectedSafe();
            }

            return IntegrationEventSource.ConnectionResult.Ok;
        }

        /// <summary>
        /// Polls every 200 ms while the browser controller is connecting but not yet connected. It
        /// returns at once if connecting is already false, and ends when connected becomes true or
        /// connecting is cleared. It also ends early when a later wait or OnDisconnectedSafe
        /// cancels its token, because the cancelled delay throws and breaks the loop.
        /// </summary>
        private async Task WaitTikTokBrowserControllerConnected()
        {
            // Cancelling the previous source stops an older wait that is still looping, so only
            // the newest caller keeps polling.
            waitingBrowserTokenSource?.Cancel();
            var tokenSource = new CancellationTokenSource();
            var token = tokenSource.Token;
            waitingBrowserTokenSource = tokenSource;

            while (!token.IsCancellationRequested &&
                (tikTokBrowserController.isConnecting &&
                !tikTokBrowserController.isConnected))
            {
                try
                {
                    await Task.Delay(200, token);
                }
                catch
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Stops and restarts listening with the current nickname. Unlike Connect, browser mode
        /// returns without waiting for the connection, and direct mode never fires onConnected
        /// itself and lets exceptions from the wait propagate.
        /// </summary>
        public async Task<IntegrationEventSource.ConnectionResult> RestartController()
        {
            if (Utility.DebugSettingsFactory.GetSettings().SkipCreatingTikTokWebClient)
            {
                return IntegrationEventSource.ConnectionResult.Ok;
            }

            var settings = AppSettingsProvider.GetInstance().CommonSettings;
            var data = settings.SettingsModel.SettingsData;
            string nickname = data.TikTokUsername;
            if (string.IsNullOrEmpty(nickname))
            {
                HelperLog.LogWithConsole($"{nameof(ConnectionControllerTikTok)}->{nameof(Connect)} error: nickname is null or empty");
                return IntegrationEventSource.ConnectionResult.InvalidTikTokUsername;
            }

            if (UseBrowserMode())
            {
                isBrowserTikTokRun = true;
                tikTokBrowserController.StopListenChat("RestartTikTokController", closeBrowser: true);
                await tikTokBrowserController.StartListenChat(
                    nickname, OnConnectedSafe, OnDisconnectedSafe);
            }
            else
            {
                isBrowserTikTokRun = false;
                await tiktokController.StopListenChat("RestartTikTokController task")
                    .FireAndForgetSafeAsync(HelperLog.LogWithConsole);

                await tiktokController.StartListenChat(nickname);
                bool connected = await tiktokController.WaitConnection();
                if (!connected)
                {
                    return IntegrationEventSource.ConnectionResult.Fail;
                }
            }

            return IntegrationEventSource.ConnectionResult.Ok;
        }

        /// <summary>
        /// Logs and swallows any exception from onConnected so the caller's connect path keeps
        /// going.
        /// </summary>
        private async Task OnConnectedSafe()
        {
            try
            {
                HelperLog.LogWithConsole($"{nameof(ConnectionControllerTikTok)}->{nameof(OnConnectedSafe)} triggered");
                await onConnected();
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"{nameof(ConnectionControllerTikTok)}->{nameof(OnConnectedSafe)} error: {ex}");
            }
        }

        private async Task OnDisconnectedSafe()
        {
            try
            {
                HelperLog.LogWithConsole($"{nameof(ConnectionControllerTikTok)}->{nameof(OnDisconnectedSafe)} triggered");
                // Cancels a pending WaitTikTokBrowserControllerConnected so that Connect stops
                // waiting once the browser side drops.
                waitingBrowserTokenSource?.Cancel();
                await onDisconnected();
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"{nameof(ConnectionControllerTikTok)}->{nameof(OnDisconnectedSafe)} error: {ex}");
            }
        }

        /// <summary>
        /// Read fresh on every call, so changing the setting switches mode on the next Connect or
        /// restart.
        /// </summary>
        private bool UseBrowserMode()
        {
            return AppSettingsProvider.GetInstance().CommonSettings.SettingsModel
                .SettingsData.TikTokIntegrationMode == IntegrationConnectionMethod.Browser;
        }

        /// <summary>
        /// Stops the browser controller, then the direct controller, then optionally fires
        /// onDisconnected. Each step has its own try, so a failure in one still lets the later ones
        /// run.
        /// </summary>
        public async Task Disconnect(bool fireOnDisconnectedEvent)
        {
            try
            {
                if (tikTokBrowserController != null)
                {
                    // The browser side is stopped only while it is connected or connecting; the
                    // direct controller is stopped whenever it exists.
                    if (tikTokBrowserController.isConnected ||
                        tikTokBrowserController.isConnecting)
                    {
                        tikTokBrowserController.StopListenChat($"{nameof(ConnectionControllerTikTok)}->{nameof(Disconnect)}", closeBrowser: true);
                    }
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"{nameof(ConnectionControllerTikTok)}->{nameof(Disconnect)} error: {ex}");
            }

            try
            {
                if (tiktokController != null)
                {
                    await tiktokController.StopListenChat(
                        $"{nameof(ConnectionControllerTikTok)}->{nameof(Disconnect)}");
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"{nameof(ConnectionControllerTikTok)}->{nameof(Disconnect)} error: {ex}");
            }

            try
            {
                if (fireOnDisconnectedEvent)
                {
                    await OnDisconnectedSafe();
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"{nameof(ConnectionControllerTikTok)}->{nameof(Disconnect)} error: {ex}");
            }
        }

        /// <summary>
        /// Returns null when the settings sub block is hidden, when the active controller is
        /// missing, or on any error; otherwise it returns the active controller's events for guid.
        /// </summary>
        public async Task<GetEventsAnswer> GetEvents(string guid)
        {
            try
            {
                if (!AppSettingsProvider.GetInstance().ComplexVM.SettingsVM.SubVM.IsSubBlockShown)
                {
                    return null;
                }

                if (isBrowserTikTokRun)
                {
                    return tikTokBrowserController != null ?
                        await tikTokBrowserController.GetEvents(guid) : null;
                }
                else
                {
                    return tiktokController != null ?
                        await tiktokController.GetEvents(guid) : null;
                }
            }
            catch (Exception ex)
            {
                if (logLimit > 0)
                {
                    logLimit--;
                    HelperLog.LogWithConsole($"{nameof(ConnectionControllerTikTok)}->{nameof(GetEvents)} error: {ex}");
                }
                return null;
            }
        }
    }
}
