namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// Which dashboard stats are shown; stored in the common settings.
    /// </summary>
    public class DashboardSettingsModel
    {
        public bool ShowSessionTime { get; set; } = true;
        public bool ShowViwersAmount { get; set; } = true;
        public bool ShowEventsAmount { get; set; } = true;
        public bool ShowTransactionsAmount { get; set; } = true;
    }
}
