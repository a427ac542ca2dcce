/*
 * Defines the leveled logging calls that a plugin logger provides.
 */
namespace utility_plugin.Interfaces
{
    public interface IPluginLogger
    {
        void LogDebug(string msg);
        void Log(string msg);
        void LogWarning(string msg);
        void LogError(string msg);
    }
}
