using InteractiveGameClientWPF.Feature;

namespace InteractiveGameClientWPF.Service
{
    /// <summary>
    /// The app-wide settings AppSettingsProvider hands out: version, common settings and game info.
    /// </summary>
    public interface IAppSettingsProvider
    {
        AppSettingsProvider.AppVersionData AppVersion { get; }
        CommonSettingsVM CommonSettings { get; }
        ICommonInfo CommonInfo { get; }
    }
}
