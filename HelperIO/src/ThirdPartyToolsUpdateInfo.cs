/*
 * Holds a third-party tool's relative path and update key. Both key properties turn a null value
 * into an empty string; RelativePath does not.
 */
namespace HelperIO
{
    public class ThirdPartyToolsUpdateInfo
    {
        protected string path;
        protected string updateKey;
        public ThirdPartyToolsUpdateInfo(string path, string updateKey)
        {
            this.path = path;
            this.updateKey = updateKey;
        }
        public string RelativePath { get => path; }
        public string KeyForUpdate { get => updateKey ?? string.Empty; }
        public string KeyForMD5 { get => path ?? string.Empty; }
    }
}
