/*
 * Polls custom point events in the background and buffers them for callers. Connect starts one
 * polling task under a semaphore. The task fetches every 1.5 seconds with the settings GUID and
 * enqueues non-empty answers, and GetEvents drains the queue one answer per call. Disconnect
 * cancels the task's token and clears the started flag, so a later Connect can start a fresh loop.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using HelperIO;
using System;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.Extension;

namespace InteractiveGameClientWPF.Service.EventSource.Platform
{
    /// <summary>
    /// Handles connection to Custom Points API and manages the fetching of events.
    /// </summary>
    public class ConnectionControllerCustomPoints
    {
        private readonly SemaphoreSlim asyncLocker = new(1, 1);
        private readonly ConcurrentQueue<GetEventsAnswer> events = new();
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// Stops a second Connect from starting a parallel polling loop.
        /// </summary>
        private bool isCheckingEventsStarted = false;


        public async Task Connect()
        {
            await asyncLocker.WaitAsync();
            try
            {
                if (isCheckingEventsStarted)
                {
                    HelperLog.LogConsole("ConnectionControllerCustomPoints->Connect warning: checking events is already started");
                }
                else
                {
                    StartFetchingEventsTask();
                    isCheckingEventsStarted = true;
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
            // Cancels any previous loop before replacing the token source, so an earlier loop
            // stops instead of running alongside the new one.
            CancelTokenSource();
            tokenSource = new CancellationTokenSource();
            var token = tokenSource.Token;
            var settings = AppSettingsProvider.GetInstance().CommonSettings;
            var connectionErrors = 0;
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    // This delay sits outside the try, so cancellation throws here and leaves the
                    // loop through FireAndForgetSafeAsync rather than through the catch.
                    await Task.Delay(1500, token);
                    if (token.IsCancellationRequested) break;
                    try
                    {
                        var eventsAnswer = await HerokuHelper.GetCustomEvents(settings.GUID);
                        if (eventsAnswer?.Events?.Length > 0)
                            events.Enqueue(eventsAnswer);
                    }
                    catch (Exception ex)
                    {
                        // Only the first 50 failures are logged; the counter keeps growing, and
                        // each failure still waits 5 seconds.
                        if (connectionErrors < 50)
                        {
                            HelperLog.LogWithConsole($"{nameof(ConnectionControllerCustomPoints)}->{nameof(StartFetchingEventsTask)} error: {ex}");
                        }
                        connectionErrors++;
                        await Task.Delay(5000, token);
                    }
                }
            }, token).FireAndForgetSafeAsync(HelperLog.LogWithConsole);
        }

        public async Task Disconnect()
        {
            await asyncLocker.WaitAsync();
            try
            {
                isCheckingEventsStarted = false;
                CancelTokenSource();
            }
            finally
            {
                asyncLocker.Release();
            }
        }

        public GetEventsAnswer GetEvents(string guid)
        {
            // Returns the oldest buffered answer, or null when the queue is empty.
            events.TryDequeue(out GetEventsAnswer ev);

            return ev;
        }

        private void CancelTokenSource()
        {
            try
            {
                if (tokenSource != null)
                {
                    tokenSource.Cancel();
                    // Nulling the field lets the next StartFetchingEventsTask create a fresh
                    // source; the catch nulls it too, so a failed Cancel does not block a restart.
                    tokenSource = null;
                }
            }
            catch (Exception ex)
            {
                tokenSource = null;
                HelperLog.Log($"{nameof(ConnectionControllerCustomPoints)}->{nameof(CancelTokenSource)} error: {ex}");
            }
        }
    }
}
