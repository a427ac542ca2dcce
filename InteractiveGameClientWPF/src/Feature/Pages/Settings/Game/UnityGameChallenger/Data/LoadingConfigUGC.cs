/*
 * Newtonsoft.Json shape for a loading config: a Configs array whose items each carry an
 * AssemblyPath string.
 */
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Feature.Pages.Settings.Game.UnityGameChallenger.Data
{
    class LoadingConfigUGC
    {
        [JsonProperty("Configs")]
        public ConfigItem[] configs;

        internal class ConfigItem
        {
            [JsonProperty("AssemblyPath")]
            public string assemblyPath;
        }
    }
}
