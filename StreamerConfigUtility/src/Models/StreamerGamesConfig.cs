/*
 * Pairs a game name string with a map from string keys to IGameConfig instances, which starts
 * empty.
 */
using StreamerConfigUtility.Interfaces;
using System.Collections.Generic;

namespace StreamerConfigUtility.Models
{
    public class StreamerGamesConfig
    {
        public Dictionary<string, IGameConfig> configs;
        public string gameName;

        public StreamerGamesConfig()
        {
            configs = new Dictionary<string, IGameConfig>();
        }
    }
}
