namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// A dashboard item's visibility change, handed to DashboardVM.SetShowStats.
    /// </summary>
    public class ShowStatsData
    {
        public ShowStatsChanged EventType { get; set; }
        public bool Show { get; set; }
    }
}
