/*
 * A container mapping string keys to IGameConfig instances, starting with an empty dictionary.
 */
using StreamerConfigUtility.Interfaces;
using System.Collections.Generic;

namespace StreamerConfigUtility.Models
{
    public class StreamerCostPresets
    {
        public Dictionary<string, IGameConfig> configs;

        public StreamerCostPresets()
        {
            configs = new Dictionary<string, IGameConfig>();
        }
    }
}
