/*
 * Keeps the dashboard's session counters and reports each change to one callback, giving only
 * which stat changed; the callback reads the new values back. StartTimer records the session start
 * and starts a loop. While the history menu is selected, the loop ticks once a second to refresh
 * the session time, and every 30 ticks it fetches the Twitch viewer count. While the menu is not
 * selected, it polls every 200 ms. Both viewer counts share one lock because background tasks
 * write them and ViewersAmount reads them. StopTimer and Dispose cancel the loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using HelperIO;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using StreamerConfigUtility;

namespace InteractiveGameClientWPF.Feature
{
    public class DashboardModel : IDisposable
    {
        /// <summary>
        /// Tells the callback which value to read again. All means every stat.
        /// </summary>
        public enum EventOnStatsChanged
        {
            SessionTime,
            ViewersAmount,
            EventsAmount,
            TransactionsAmount,
            All
        };

        /// <summary>
        /// Every call goes through SafeOnStatsChanged, which catches what this callback throws.
        /// </summary>
        readonly Action<EventOnStatsChanged> onStatsChanged;

        readonly object viewersLocker = new object();

        /// <summary>
        /// Set by StartTimer. Before that, SessionTime counts from default(DateTime).
        /// </summary>
        DateTime startTime;
        CancellationTokenSource tokenSource;
        int tikTokViewersAmount;
        int twitchViewersAmount;

        protected bool isDisposed;

        public DashboardModel(Action<EventOnStatsChanged> onStatsChanged)
        {
            this.onStatsChanged = onStatsChanged;
        }

        string PadZero(int num)
        {
            // Pads to at least two digits: 5 becomes "05", and 123 stays "123".
            return num.ToString().PadLeft(2, '0');
        }

        public string SessionTime
        {
            get
            {
                var ts = DateTime.Now - startTime;
                // Hours come from TotalHours, so they keep growing past 24 instead of wrapping.
                // For example, 26 h 3 min 9 s shows as "26:03:09".
                return PadZero((int)ts.TotalHours) + ":" + PadZero(ts.Minutes) + ":" + PadZero(ts.Seconds);
            }
        }

        public int ViewersAmount
        {
            get
            {
                lock (viewersLocker)
                {
                    return twitchViewersAmount + tikTokViewersAmount;
                }
            }
        }

        public int EventsAmount { get; private set; }

        public int BitsAmount { get; private set; }

        public int TikTokCoinsAmount { get; private set; }

        public void AddEventsAmount(int amount)
        {
            EventsAmount += amount;
            SafeOnStatsChanged(EventOnStatsChanged.EventsAmount);
        }

        /// <summary>
        /// Bits and coins share the TransactionsAmount notice, and the view model rebuilds both
        /// lines from it.
        /// </summary>
        public void AddBitsAmount(int amount)
        {
            BitsAmount += amount;
            SafeOnStatsChanged(EventOnStatsChanged.TransactionsAmount);
        }

        public void AddTikTokCoinsAmount(int amount)
        {
            TikTokCoinsAmount += amount;
            SafeOnStatsChanged(EventOnStatsChanged.TransactionsAmount);
        }

        /// <summary>
        /// The once-a-second session-time refresh passes isEnableLog false, so a failing callback
        /// there does not log on every tick.
        /// </summary>
        void SafeOnStatsChanged(EventOnStatsChanged e, bool isEnableLog = true)
        {
            try
            {
                onStatsChanged(e);
            }
            catch (Exception ex)
            {
                if (isEnableLog)
                {
                    HelperLog.LogWithConsole($"{nameof(DashboardModel)}->OnStatsChanged: {ex}");
                }
            }
        }

        async Task UpdateTwitchViewers(CancellationToken token)
        {
            string guid = AppSettingsProvider.GetInstance().CommonSettings.GUID;
            int count = await HerokuHelper.SafeStreamViwersAmount(guid, token);

            // A count that arrives after cancellation is thrown away, so a stopped session never
            // gets a new viewer number.
            if (token.IsCancellationRequested)
            {
                return;
            }

            lock (viewersLocker)
            {
                twitchViewersAmount = count;
            }

            SafeOnStatsChanged(EventOnStatsChanged.ViewersAmount);
        }

        public void UpdateTikTokViewers(int count)
        {
            // Counts pushed while the history menu is not selected are dropped, not stored. The
            // old value stays until the next push made while the menu is selected.
            if (!IsHistorySelected())
            {
                return;
            }

            lock (viewersLocker)
            {
                tikTokViewersAmount = count;
            }

            SafeOnStatsChanged(EventOnStatsChanged.ViewersAmount);
        }

        bool IsHistorySelected()
        {
            bool isSelected = false;
            var vm = AppSettingsProvider.GetInstance().ComplexVM.SelectingPageVM;
            // Invoke blocks the calling thread until the dispatcher has read the property, because
            // that property belongs to a UI object.
            vm.Dispatcher.Invoke(() =>
            {
                isSelected = vm.IsHistoryMenuSelected;
            });
            return isSelected;
        }

        public async Task StartUpdateStatsTask(CancellationToken token)
        {
            int tick = 0;

            while (!token.IsCancellationRequested)
            {
                if (IsHistorySelected())
                {
                    tick++;
                    SafeOnStatsChanged(EventOnStatsChanged.SessionTime, false);
                    // After 30 visible ticks, about 30 seconds, viewers are refreshed without
                    // awaiting, so the loop keeps its 1 s pace.
                    if (tick >= 30)
                    {
                        tick = 0;
                        UpdateTwitchViewers(token).FireAndForgetSafeAsync();
                    }

                    // Task.Delay throws when the token is cancelled, so cancellation usually ends
                    // the loop through that exception rather than through the while check.
                    await Task.Delay(1000, token);
                }
                else
                {
                    // Holding tick at 30 while the menu is hidden means the first visible tick (31
                    // >= 30) fetches viewers at once.
                    tick = 30;
                    await Task.Delay(200, token);
                }
            }
        }

        public void StartTimer()
        {
            startTime = DateTime.Now;

            Tools.SafeCancelToken(tokenSource);

            tokenSource = new CancellationTokenSource();
            var token = tokenSource.Token;
            StartUpdateStatsTask(token).FireAndForgetSafeAsync();
        }

        public void StopTimer()
        {
            Tools.SafeCancelToken(tokenSource);
            tokenSource = null;
        }

        /// <summary>
        /// The session start time is not reset here; only StartTimer moves it.
        /// </summary>
        public void ResetStats()
        {
            lock (viewersLocker)
            {
                twitchViewersAmount = 0;
                tikTokViewersAmount = 0;
            }

            EventsAmount = 0;
            BitsAmount = 0;
            TikTokCoinsAmount = 0;

            SafeOnStatsChanged(EventOnStatsChanged.All);
        }

        public void UpdateAllStats()
        {
            SafeOnStatsChanged(EventOnStatsChanged.All);
        }

        /// <summary>
        /// isDisposed makes every later call do nothing but log.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            HelperLog.LogConsole($"{nameof(DashboardModel)} try to Dispose {disposing}");
            if (!isDisposed)
            {
                isDisposed = true;

                StopTimer();
                if (disposing)
                {
                    if (tokenSource != null)
                    {
                        tokenSource.Dispose();
                    }
                }
            }

            HelperLog.LogConsole($"{nameof(DashboardModel)} Dispose end");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~DashboardModel()
        {
            HelperLog.LogConsole($"~{nameof(DashboardModel)}");
            Dispose(false);
        }
    }
}
