/*
 * Exposes the dashboard stats, their translated titles and their show/hide settings to WPF
 * bindings. It owns a DashboardModel and gives it OnStatsChanged as its callback. That callback
 * moves each change onto this object's dispatcher and copies the named values from the model into
 * dependency properties. The bits and coin totals are formatted into two lines whose text depends
 * on which integrations are connected. Each transaction change or full refresh also sends a
 * dashboard_info event with the bits total and the latest event's username. Titles are reloaded on
 * each language change, and the visibility flags are read from and saved to the common settings
 * model.
 */
using System;
using System.Windows;
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Service.EventSource;
using StreamerConfigUtility;

namespace InteractiveGameClientWPF.Feature
{
    public class DashboardVM : DependencyObject
    {
        /// <summary>
        /// Starts at "00:00:00", so the display has a value before the first tick.
        /// </summary>
        public static readonly DependencyProperty SessionTimeProperty =
            DependencyProperty.Register(nameof(SessionTime), typeof(string), typeof(DashboardVM),
                new PropertyMetadata("00:00:00"));

        public static readonly DependencyProperty ViewersAmountProperty =
            DependencyProperty.Register(nameof(ViewersAmount), typeof(int), typeof(DashboardVM));

        public static readonly DependencyProperty EventsAmountProperty =
            DependencyProperty.Register(nameof(EventsAmount), typeof(int), typeof(DashboardVM));

        /// <summary>
        /// BitsAmount starts as "0". TikTokCoinsAmount has no default and stays null until the
        /// first transaction change or full refresh.
        /// </summary>
        public static readonly DependencyProperty BitsAmountProperty =
            DependencyProperty.Register(nameof(BitsAmount), typeof(string), typeof(DashboardVM),
                new PropertyMetadata("0"));

        public static readonly DependencyProperty TikTokCoinsAmountProperty =
            DependencyProperty.Register(nameof(TikTokCoinsAmount), typeof(string), typeof(DashboardVM));

        public static readonly DependencyProperty SessionTimeTitleProperty =
            DependencyProperty.Register(nameof(SessionTimeTitle), typeof(string), typeof(DashboardVM));
        
        public static readonly DependencyProperty ViewersAmountTitleProperty =
            DependencyProperty.Register(nameof(ViewersAmountTitle), typeof(string), typeof(DashboardVM));
        
        public static readonly DependencyProperty EventsAmountTitleProperty =
            DependencyProperty.Register(nameof(EventsAmountTitle), typeof(string), typeof(DashboardVM));
        
        public static readonly DependencyProperty TransactionsAmountTitleProperty =
            DependencyProperty.Register(nameof(TransactionsAmountTitle), typeof(string), typeof(DashboardVM));

        readonly DashboardModel model;
        
        public DashboardVM()
        {
            model = new DashboardModel(OnStatsChanged);

            InitTranslations();
            
            // Titles are read again from Lang.Instance on every language change. The langData
            // argument is not used.
            ServiceProvider.GetInstance().GetEventEmitterService().AddHandler_OnLangChanged((s, langData) =>
            {
                InitTranslations();
            });
        }

        public DashboardModel Model => model;

        public string SessionTime
        {
            get => GetValue(SessionTimeProperty) as string;
            set => SetValue(SessionTimeProperty, value);
        }

        public int ViewersAmount
        {
            get => (int)GetValue(ViewersAmountProperty);
            set => SetValue(ViewersAmountProperty, value);
        }

        public int EventsAmount
        {
            get => (int)GetValue(EventsAmountProperty);
            set => SetValue(EventsAmountProperty, value);
        }

        public string BitsAmount
        {
            get => (string)GetValue(BitsAmountProperty);
            set => SetValue(BitsAmountProperty, value);
        }

        public string TikTokCoinsAmount
        {
            get => (string)GetValue(TikTokCoinsAmountProperty);
            set => SetValue(TikTokCoinsAmountProperty, value);
        }

        /// <summary>
        /// Runs inside the dispatched stat update. Only the bits total is sent, not the coins. The
        /// username is null when there is no latest event. Any failure is logged so the stat update
        /// still completes.
        /// </summary>
        public void SendInfoToExternalAPI()
        {
            try
            {
                var bits = model.BitsAmount;
                var username = AppSettingsProvider.GetInstance().ComplexVM.EventsVM.LatestEventData?.Username;
                ServiceProvider.GetInstance().GetExternalEventsService()
                    .SendExternalEvent("dashboard_info",
                        new Service.ExternalEvents.Data.DashboardInfo(bits, username));
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"{nameof(DashboardVM)}->{nameof(SendInfoToExternalAPI)} error: {ex}");
            }
        }

        void OnStatsChanged(DashboardModel.EventOnStatsChanged e)
        {
            // The model raises changes from background tasks. Values are read from the model when
            // the queued action runs, not when the change was raised.
            Dispatcher.InvokeAsync(() =>
            {
                switch (e)
                {
                    case DashboardModel.EventOnStatsChanged.SessionTime:
                        SessionTime = model.SessionTime;
                        break;
                    case DashboardModel.EventOnStatsChanged.ViewersAmount:
                        ViewersAmount = model.ViewersAmount;
                        break;
                    case DashboardModel.EventOnStatsChanged.EventsAmount:
                        EventsAmount = model.EventsAmount;
                        break;
                    case DashboardModel.EventOnStatsChanged.TransactionsAmount:
                        // Both lines are rebuilt together because the text of each depends on the
                        // other total.
                        BitsAmount = BitsAmountToStringLine(model.BitsAmount, model.TikTokCoinsAmount);
                        TikTokCoinsAmount = TikTokAmountToStringLine(model.BitsAmount, model.TikTokCoinsAmount);
                        SendInfoToExternalAPI();
                        break;
                    // Any value not matched above falls through to the full refresh.
                    case DashboardModel.EventOnStatsChanged.All:
                    default:
                        SessionTime = model.SessionTime;
                        ViewersAmount = model.ViewersAmount;
                        EventsAmount = model.EventsAmount;
                        BitsAmount = BitsAmountToStringLine(model.BitsAmount, model.TikTokCoinsAmount);
                        TikTokCoinsAmount = TikTokAmountToStringLine(model.BitsAmount, model.TikTokCoinsAmount);
                        SendInfoToExternalAPI();
                        break;
                }
            });
        }

        /// <summary>
        /// Example: with twitch 120, tikTok 0 and only one platform integrated, the result is
        /// "120"; with tikTok 5 it is "Twitch 120". With no bits and Twitch not connected, the
        /// result is "0" if the integration is stopped, otherwise an empty line.
        /// </summary>
        string BitsAmountToStringLine(int twitchAmount, int tikTokAmount)
        {
            IntegrationEventSource eventSource = ServiceProvider.GetInstance().GetIntegrationEventSource();

            bool isTwitchLineInit = twitchAmount > 0 || eventSource.IsTwitchConnected;
            if (isTwitchLineInit)
            {
                bool isLineUniqueness = eventSource.IsIntegratedOnlyOnePlatform() && !(tikTokAmount > 0);
                return isLineUniqueness ? twitchAmount.ToString() : $"Twitch {twitchAmount}";
            }
            else
            {
                bool isIntegrationStopped = eventSource.IsIntegrationStopped();
                return isIntegrationStopped ? "0" : "";
            }
        }

        /// <summary>
        /// Mirrors BitsAmountToStringLine: tikTok 40 with twitch 0 and one platform integrated
        /// gives "40", otherwise "TikTok 40". With no coins and TikTok not connected, the line is
        /// always empty, whereas the bits line can show "0".
        /// </summary>
        string TikTokAmountToStringLine(int twitchAmount, int tikTokAmount)
        {
            IntegrationEventSource eventSource = ServiceProvider.GetInstance().GetIntegrationEventSource();

            bool isTikTokLineInit = tikTokAmount > 0 || eventSource.IsTikTokConnected;
            if (isTikTokLineInit)
            {
                bool isLineUniqueness = eventSource.IsIntegratedOnlyOnePlatform() && !(twitchAmount > 0);
                return isLineUniqueness ?  tikTokAmount.ToString() : $"TikTok {tikTokAmount}";
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Changes at most one flag per call, then saves the whole settings model. An EventType
        /// outside the four cases changes nothing but is still saved.
        /// </summary>
        public void SetShowStats(ShowStatsData data)
        {
            CommonSettingsModel settingsModel = AppSettingsProvider.GetInstance().CommonSettings.SettingsModel;
            DashboardSettingsModel dashboardSettings = settingsModel.SettingsData.DashboardSettings;
            switch (data.EventType)
            {
                case ShowStatsChanged.SessionTime:
                    dashboardSettings.ShowSessionTime = data.Show;
                    break;
                case ShowStatsChanged.ViwersAmount:
                    dashboardSettings.ShowViwersAmount = data.Show;
                    break;
                case ShowStatsChanged.EventsAmount:
                    dashboardSettings.ShowEventsAmount = data.Show;
                    break;
                case ShowStatsChanged.TransactionsAmount:
                    dashboardSettings.ShowTransactionsAmount = data.Show;
                    break;
            }

            settingsModel.Save();
        }
        
        /// <summary>
        /// These flags are read from the settings on every access; no copy is kept here.
        /// </summary>
        public bool ShowSessionTime => AppSettingsProvider.GetInstance().CommonSettings.SettingsModel.SettingsData
            .DashboardSettings.ShowSessionTime;

        public bool ShowViwersAmount => AppSettingsProvider.GetInstance().CommonSettings.SettingsModel.SettingsData
            .DashboardSettings.ShowViwersAmount;

        public bool ShowEventsAmount => AppSettingsProvider.GetInstance().CommonSettings.SettingsModel.SettingsData
            .DashboardSettings.ShowEventsAmount;

        public bool ShowTransactionsAmount => AppSettingsProvider.GetInstance().CommonSettings.SettingsModel.SettingsData
            .DashboardSettings.ShowTransactionsAmount;
        
        public string SessionTimeTitle
        {
            get => (string)GetValue(SessionTimeTitleProperty);
            set => SetValue(SessionTimeTitleProperty, value);
        }
        
        public string ViewersAmountTitle
        {
            get => (string)GetValue(ViewersAmountTitleProperty);
            set => SetValue(ViewersAmountTitleProperty, value);
        }
        
        public string EventsAmountTitle
        {
            get => (string)GetValue(EventsAmountTitleProperty);
            set => SetValue(EventsAmountTitleProperty, value);
        }
        
        public string TransactionsAmountTitle
        {
            get => (string)GetValue(TransactionsAmountTitleProperty);
            set => SetValue(TransactionsAmountTitleProperty, value);
        }

        /// <summary>
        /// The Trans strings are copied into the properties, so a later language change needs this
        /// method to run again.
        /// </summary>
        void InitTranslations()
        {
            SessionTimeTitle = Lang.Instance.SessionTimeTitle.Trans;
            ViewersAmountTitle = Lang.Instance.ViewersAmountTitle.Trans;
            EventsAmountTitle = Lang.Instance.EventsAmountTitle.Trans;
            TransactionsAmountTitle = Lang.Instance.TransactionsAmountTitle.Trans;
        }
    }
}
