/*
 * Version provider that ignores both arguments and returns release_0 for both events and
 * translations.
 */
namespace InteractiveGameClientWPF.Service.ModDataStorage.VersionProvider
{
    internal class HytaleVP : IVersionProvider
    {
        public string GetEventsVersion(string gameVersion, int apiVersion)
        {
            return "release_0";
        }

        public string GetTransVersion(string gameVersion, int apiVersion)
        {
            return "release_0";
        }
    }
}
