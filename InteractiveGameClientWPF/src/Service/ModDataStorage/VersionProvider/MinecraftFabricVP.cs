/*
 * Chooses the events data version from the API version alone; translations use release_0 whatever
 * the arguments.
 */
namespace InteractiveGameClientWPF.Service.ModDataStorage.VersionProvider
{
    internal class MinecraftFabricVP : IVersionProvider
    {
        public string GetEventsVersion(string gameVersion, int apiVersion)
        {
            // gameVersion is not consulted. API versions 1 and 2 have their own releases, and any
            // other value, such as 0 or 3, falls through to release_0.
            switch (apiVersion)
            {
                case 1:
                    return "release_1_1-16-1";
                case 2:
                    return "release_2_26-1";
                default:
                    return "release_0";
            }
        }

        public string GetTransVersion(string gameVersion, int apiVersion)
        {
            return "release_0";
        }
    }
}
