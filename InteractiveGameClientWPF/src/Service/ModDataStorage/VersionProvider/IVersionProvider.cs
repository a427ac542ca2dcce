/*
 * Internal lookup that maps a game version string and an integer API version to the events and
 * trans version strings.
 */
namespace InteractiveGameClientWPF.Service.ModDataStorage.VersionProvider
{
    internal interface IVersionProvider
    {
        string GetEventsVersion(string gameVersion, int apiVersion);

        string GetTransVersion(string gameVersion, int apiVersion);
    }
}
