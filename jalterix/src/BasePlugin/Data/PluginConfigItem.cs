/*
 * Holds one configuration value as a public, mutable string field.
 */
namespace jalterix.BasePlugin.Data
{
    public class PluginConfigItem
    {
        public string value;
    }
}
