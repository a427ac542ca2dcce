/*
 * Supplies download and version URLs for the app and game mods, the settings JSON, and third-party
 * tool version data per id, which can be read and written.
 */
namespace InteractiveGameClientWPF.Service
{
    public interface IUpdateSettings
    {
        string GetGameModUrl(string game);
        string GetAppUrl();
        string GetAppVersionUrl();
        string GetGameModVersionsUrl();
        string GetSettingsJson();
        ThirdPartyToolVersion GetThirdPartyToolVersionData(string id);
        void SetThirdPartyToolVersionData(string id, ThirdPartyToolVersion tool);
    }
}
