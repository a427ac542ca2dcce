/*
 * Polls Twitch events from the backend every second and buffers non-empty answers in a queue that
 * GetEvents drains one at a time. Connect starts the polling loop under a semaphore and then fires
 * onConnected. Disconnect cancels the loop and can fire onDisconnected. The loop disconnects
 * itself after ten failed fetches, firing onDisconnected as well.
 */
using HelperIO;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.Extension;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Service.EventSource.Platform
{
    /// <summary>
    /// Handles connection to Twitch API and manages the fetching of events.
    /// </summary>
    public class ConnectionControllerTwitch
    {
        /// <summary>
        /// Held across Connect and Disconnect, including while their callbacks run, so the flag,
        /// the token source and the callbacks never interleave between those two methods.
        /// </summary>
        private readonly SemaphoreSlim asyncLocker = new(1, 1);
        private readonly ConcurrentQueue<GetEventsAnswer> events =
            new();
        private CancellationTokenSource tokenSource;
        private readonly Func<Task> onConnected;

        private readonly Func<Task> onDisconnected;
        private bool isCheckingEventsStarted = false;


        public ConnectionControllerTwitch(
            Func<Task> onConnected, Func<Task> onDisconnected)
        {
            Trace.Assert(onConnected != null,
                "ConnectionControllerTwitch onConnected handler initialization error");
            Trace.Assert(onDisconnected != null,
                "ConnectionControllerTwitch onDisconnected handler initialization error");

            this.onConnected = onConnected;
            this.onDisconnected = onDisconnected;
        }

        public async Task Connect()
        {
            await asyncLocker.WaitAsync();
            try
            {
                if (isCheckingEventsStarted)
                {
                    HelperLog.LogConsole("ConnectionControllerTwitch->Connect warning: checking events is already started");
                }
                else
                {
                    StartFetchingEventsTask();
                    isCheckingEventsStarted = true;
                    // onConnected fires after the loop is started and the flag is set, still
                    // inside the lock.
                    await OnConnectedSafe();
                }

                return;
            }
            finally
            {
                asyncLocker.Release();
            }
        }

        private void StartFetchingEventsTask()
        {
            CancelTokenSource();
            tokenSource = new CancellationTokenSource();
            var token = tokenSource.Token;
            var settings = AppSettingsProvider.GetInstance().CommonSettings;
            var connectionErrors = 0;

            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    // Cancellation during this delay, or during the 5-second delay in the catch,
                    // throws and ends the loop through FireAndForgetSafeAsync.
                    await Task.Delay(1000, token);
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    try
                    {
                        var eventsAnswer = await HerokuHelper.GetEvents(settings.GUID, null);
                        if (eventsAnswer?.Events?.Length > 0)
                        {
                            events.Enqueue(eventsAnswer);
                        }
                    }
                    catch (Exception ex)
                    {
                        HelperLog.LogWithConsole($"{nameof(ConnectionControllerTwitch)}->{nameof(StartFetchingEventsTask)} error: {ex}");
                        // A successful fetch never resets the counter, so ten failures in total,
                        // not ten in a row, end the loop; each failure also waits 5 seconds.
                        connectionErrors++;
                        await Task.Delay(5000, token);
                    }

                    if (connectionErrors >= 10)
                    {
                        HelperLog.LogWithConsole($"{nameof(ConnectionControllerTwitch)}->{nameof(StartFetchingEventsTask)} error: too much connection errors, force disconnect");
                        // Disconnect takes the semaphore, which the loop never holds, then cancels
                        // this loop's token and fires onDisconnected; the break ends the loop
                        // right after.
                        await Disconnect(true);
                        break;
                    }
                }
            }, token).FireAndForgetSafeAsync(HelperLog.LogWithConsole);
        }

        /// <summary>
        /// Logs and swallows onConnected exceptions so that Connect returns normally.
        /// </summary>
        private async Task OnConnectedSafe()
        {
            try
            {
                await onConnected();
            }
            catch (Exception ex)
            {
                HelperLog.Log($"{nameof(ConnectionControllerTwitch)}->{nameof(OnConnectedSafe)} error: {ex}");
            }
        }

        /// <summary>
        /// Clears the flag and cancels the loop, so a later Connect starts a new one; passing true
        /// also fires onDisconnected inside the lock.
        /// </summary>
        public async Task Disconnect(bool fireOnDisconnectedEvent)
        {
            await asyncLocker.WaitAsync();
            try
            {
                isCheckingEventsStarted = false;
                CancelTokenSource();

                if (fireOnDisconnectedEvent)
                {
                    await OnDisconnectedSafe();
                }
            }
            finally
            {
                asyncLocker.Release();
            }
        }

        /// <summary>
        /// Exceptions from onDisconnected are logged, not thrown, so the polling loop's forced
        /// disconnect does not fault on them.
        /// </summary>
        private async Task OnDisconnectedSafe()
        {
            try
            {
                await onDisconnected();
            }
            catch (Exception ex)
            {
                HelperLog.Log($"{nameof(ConnectionControllerTwitch)}->{nameof(OnDisconnectedSafe)} error: {ex}");
            }
        }

        public GetEventsAnswer GetEvents(string guid)
        {
            // Returns the oldest buffered answer, or null when nothing has arrived.
            events.TryDequeue(out GetEventsAnswer ev);

            return ev;
        }

        private void CancelTokenSource()
        {
            try
            {
                // Nulling after Cancel lets the next StartFetchingEventsTask create a new source;
                // the catch also nulls it, so a failed Cancel does not block a restart.
                if (tokenSource != null)
                {
                    tokenSource.Cancel();
                    tokenSource = null;
                }
            }
            catch (Exception ex)
            {
                tokenSource = null;
                HelperLog.Log($"{nameof(ConnectionControllerTwitch)}->{nameof(CancelTokenSource)} error: {ex}");
            }
        }
    }
}
