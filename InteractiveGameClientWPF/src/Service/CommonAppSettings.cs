using InteractiveGameClientWPF.Feature;

namespace InteractiveGameClientWPF.Service
{
    /// <summary>
    /// The app's plain settings, stored as settings/common.json.
    /// </summary>
    public class CommonAppSettings
    {
        public CommonAppSettings(string lang, string guid, string version, bool firstRun)
        {
            Lang = lang;
            GUID = guid;
            LastExecutedAppVersion = version;
            IsFirstAppRun = firstRun;
            IsFirstSessionRun = firstRun;
        }

        public string GUID { get; set; }
        public string Lang { get; set; }
        public string LastExecutedAppVersion { get; set; }
        public string ChangelogVersion { get; set; }
        public bool IsFirstAppRun { get; set; }
        public bool IsFirstSessionRun { get; set; }
        public bool IsExtensionChatEnabled { get; set; }
        public bool IsSpecialEnableInstallExt { get; set; }
        public bool IsTopmost { get; set; }
        public bool NeedAutoUpdate { get; set; } = true;
        public string LastEventCursor { get; set; }
        public DashboardSettingsModel DashboardSettings { get; set; } = new DashboardSettingsModel();
        public string TikTokUsername { get; set; }
        /// <summary>
        /// How TikTok is reached; IntegrationConnectionMethod.Browser is the browser window.
        /// </summary>
        public int TikTokIntegrationMode { get; set; }
    }

    /// <summary>
    /// Values of CommonAppSettings.TikTokIntegrationMode.
    /// </summary>
    public static class IntegrationConnectionMethod
    {
        public const int Browser = 1;
    }

    /// <summary>
    /// The app's encrypted settings, stored as settings/common_sec.json.
    /// </summary>
    public class EncryptedAppSettigns
    {
        public string GUID { get; set; }
    }
}
