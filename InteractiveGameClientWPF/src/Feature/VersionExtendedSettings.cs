/*
 * Settings extended with a map of base settings for each mod version, keyed by string.
 */
using System.Collections.Generic;

namespace InteractiveGameClientWPF.Feature
{
    public class VersionExtendedSettings : Settings
    {
        public Dictionary<string, BaseSettings> ModVersionList { get; set; } = new Dictionary<string, BaseSettings>();
    }
}
