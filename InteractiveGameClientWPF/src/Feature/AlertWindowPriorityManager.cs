/*
 * Clears the always-on-top flag of the foreground window unless it is this process's main window,
 * the alert window or a window of an ignored process. StartFixPriorityTask launches a background
 * loop. About once a second, under a shared lock, the loop refreshes the cached window handles
 * when due and then runs MakeWindowTopmost. ForceWindowTopmost does the same single pass on
 * demand. Process ids that matched the ignore list by name are cached so later passes skip the
 * name lookup. StopFixPriorityTask or Dispose cancels the loop and clears the task so a later
 * start can create a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using HelperIO;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using ProcessUtility;

namespace InteractiveGameClientWPF.Feature
{ 
    public class AlertWindowPriorityManager : IDisposable
    {
        /// <summary>
        /// Compared against the lowercased process name of the foreground window, so every entry is
        /// lowercased once here to make the match case-insensitive; process names carry no file
        /// extension.
        /// </summary>
        private readonly string[] processNamesToIgnore = new[]
        {
            "ChaosTricksAlerts",
            "ChaosTricks",
            "obs64",
            "Discord",
            "Nightbot",
            "Streamer.bot",
            "RutonyChat",
            "TransparentTwitchChatWPF"
        }.Select(s => s.ToLowerInvariant()).ToArray();
        
        /// <summary>
        /// Guards the cached handles, the ignore-id list and the token/task pair;
        /// UpdateWindowHandles and MakeWindowTopmost are only called while it is held.
        /// </summary>
        private readonly object locker = new object();
        
        private bool isDisposed;
        
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// Non-null while a loop exists; StartFixPriorityTask treats it as the already-started
        /// marker and the stop path resets it to null.
        /// </summary>
        private Task fixPriorityTask;

        /// <summary>
        /// Holds process ids, not window handles, of topmost foreground windows that already
        /// matched processNamesToIgnore; replaced by an empty list every 100 loop ticks, after
        /// which ids are checked by name again.
        /// </summary>
        private List<int> tempWindowHandlesToIgnore = new List<int>();

        #region debug logs
        /// <summary>
        /// Reset on every StartFixPriorityTask and used to cap how many messages reach
        /// LogWithConsole.
        /// </summary>
        private int logCount;
        private int errorLogCount;
        #endregion

        #region cached window handles by names
        /// <summary>
        /// Refreshed by UpdateWindowHandles and zero until the first refresh.
        /// </summary>
        private IntPtr alertWindowHandle;
        private IntPtr appWindowHandle;
        #endregion
        
        public void StartFixPriorityTask()
        {
            logCount = 0;
            errorLogCount = 0;
            lock (locker)
            {
                // A second start while a loop exists does nothing; only StopFixPriorityTask or
                // Dispose clears the marker.
                if (fixPriorityTask != null) return;

                // Cancels any leftover source before replacing it; after a normal stop it is
                // already null.
                Tools.SafeCancelToken(tokenSource);
                tokenSource = new CancellationTokenSource();
                
                var token = tokenSource.Token;
                // The same token goes to Task.Run and to the loop, so a cancel before the task
                // starts skips it and a later cancel ends the loop at its next delay or check.
                fixPriorityTask = Task.Run(async () => await FixPriority(token), token)
                    .FireAndForgetSafeAsync(HelperLog.LogWithConsole, "AlertWindowPriorityManager->StartFixPriorityTask");
            }
        }

        private void LogErrorWithLimit(string s)
        {
            // Only the first 29 errors go to LogWithConsole; from the 30th on they are written
            // with LogConsole only.
            errorLogCount++;
            if (errorLogCount < 30) HelperLog.LogWithConsole(s);
            else HelperLog.LogConsole(s);
        }
        
        private void LogWithLimit(string s)
        {
            // Same scheme with a limit of 60: calls 1 to 59 use LogWithConsole, later ones
            // LogConsole.
            logCount++;
            if (logCount < 60) HelperLog.LogWithConsole(s);
            else HelperLog.LogConsole(s);
        }

        /// <summary>
        /// Example: tick 1 refreshes handles because needInit is set, ticks 10, 20 and so on
        /// refresh again, and tick 100 both clears the ignore-id list and refreshes before the
        /// topmost check that every tick performs.
        /// </summary>
        private async Task FixPriority(CancellationToken token)
        {
            int ticks = 0;
            bool needInit = true;
            
            while (!token.IsCancellationRequested)
            {
                // A cancel during the delay throws TaskCanceledException out of the method, since
                // the delay sits outside the try; the check below covers a cancel that lands just
                // as the delay completes.
                await Task.Delay(1000, token);
                if (token.IsCancellationRequested) return;

                try
                {
                    ticks++;
                    if (ticks % 100 == 0)
                    {
                        lock (locker)
                        {
                            tempWindowHandlesToIgnore = new List<int>();
                        }
                    }

                    if (needInit || ticks % 10 == 0)
                    {
                        needInit = false;

                        lock (locker)
                        {
                            UpdateWindowHandles();
                        }
                    }

                    lock (locker)
                    {
                        MakeWindowTopmost();
                    }
                }
                catch (Exception ex)
                {
                    // A failing tick, for example a process that exited before GetProcessById, is
                    // only logged and the loop goes on.
                    LogErrorWithLimit($"AlertWindowPriorityManager->FixPriority error: {ex}");
                }
            }
        }

        /// <summary>
        /// Runs one refresh-and-check pass at once under the lock, whether or not the loop is
        /// running; exceptions reach the caller.
        /// </summary>
        public void ForceWindowTopmost()
        {
            lock (locker)
            {
                UpdateWindowHandles();
                MakeWindowTopmost();
            }
        }

        private void MakeWindowTopmost()
        {
            var windowHandle = Win32.GetForegroundWindow();
            // Only the current foreground window is examined; a zero handle or this process's own
            // main window is never changed.
            if (windowHandle == IntPtr.Zero || windowHandle == appWindowHandle)
            {
                HelperLog.LogConsole(
                    $"AlertWindowPriorityManager->MakeWindowTopmost skip, current window is desktop window or zero: {windowHandle}");
                return;
            }

            if (windowHandle == alertWindowHandle)
            {
                LogWithLimit("AlertWindowPriorityManager->MakeWindowTopmost skip, current window is alert window");
                return;
            }

            // Windows that aren't topmost are left alone.
            if (Win32.IsWindowTopmost(windowHandle))
            {
                Win32.GetWindowThreadProcessId(windowHandle, out var forePID);
                // Ids cached by an earlier name match skip the process lookup.
                if (tempWindowHandlesToIgnore.Contains(forePID))
                {
                    LogWithLimit(
                        $"AlertWindowPriorityManager->MakeWindowTopmost skip, current window from the ignore list by id");
                    return;
                }

                // GetProcessById throws ArgumentException if the process has already exited; that
                // propagates to the caller of this method.
                var proceess = Process.GetProcessById(forePID);
                var foreProcessName = proceess?.ProcessName?.ToLowerInvariant() ?? "";
                  
                if (processNamesToIgnore.Contains(foreProcessName))
                {
                    // Caches the id so later passes skip GetProcessById until the list is cleared.
                    tempWindowHandlesToIgnore.Add(forePID);
                    LogWithLimit(
                        $"AlertWindowPriorityManager->MakeWindowTopmost skip, current window from the ignore list by name {foreProcessName}");
                    return;
                }

                // HWND_NOTOPMOST with SWP_NOMOVE and SWP_NOSIZE drops the topmost flag and ignores
                // the zero position and size arguments.
                Win32.SetWindowPos(windowHandle, Win32.HWND_NOTOPMOST, 0, 0, 0, 0,
                    Win32.SWP_NOMOVE | Win32.SWP_NOSIZE);
                var logText = "(current " + windowHandle.ToString("X") + ", alert " + alertWindowHandle.ToString("X") +
                              ")";
                LogWithLimit($"AlertWindowPriorityManager->MakeWindowTopmost is triggered, {logText}");
            }
        }

        private void UpdateWindowHandles()
        {
            alertWindowHandle = ServiceProvider.GetInstance().GetWindowAlerts().GetAppWindowHandle();
            // MainWindowHandle is zero when the process has no main window.
            appWindowHandle = Process.GetCurrentProcess().MainWindowHandle;
        }

        /// <summary>
        /// StopFixPriorityTask wraps it in the lock, while Dispose calls it directly; nulling
        /// fixPriorityTask is what lets StartFixPriorityTask run again.
        /// </summary>
        private void InternalStopFixPriorityTask()
        {
            Tools.SafeCancelToken(tokenSource);
            tokenSource = null;
            fixPriorityTask = null;
        }

        public void StopFixPriorityTask()
        {
            lock (locker)
            {
                InternalStopFixPriorityTask();
            }
        }

        /// <summary>
        /// Reached from both Dispose() and the finalizer; the isDisposed flag makes the stop run
        /// once.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (!isDisposed)
            {
                isDisposed = true;
                InternalStopFixPriorityTask();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~AlertWindowPriorityManager()
        {
            Dispose(false);
        }
    }   
}
