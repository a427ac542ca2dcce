/*
 * Keeps a static settings instance whose isDebug flag turns on when a ".debug" file exists in the
 * plugin's base directory. Utils.IsDebug does that check; it reports any exception to Unity's
 * error log and returns false.
 */
using jalterix;
using System.IO;
using UnityEngine;

namespace utility_plugin
{
    public class PluginSettingsManager : IConfigurableDirPath, IBasePlugin
    {
        public static PluginSettingsManager instance = new PluginSettingsManager();
        public bool isDebug = false;

        public PluginSettingsManager()
        {
            // Every construction replaces the static instance, including the one created by the
            // field initializer.
            instance = this;
        }

        public string Id
        {
            get
            {
                return "plugin_settings_manager";
            }
        }

        public void SetPluginBaseDirectory(string dirPath)
        {
            isDebug = Utils.IsDebug(dirPath);
        }
    }

    public static class Utils
    {
        public static bool IsDebug(string dirPath)
        {
            try
            {
                return File.Exists($"{Path.Combine(dirPath, ".debug")}");
            }
            catch (System.Exception e)
            {
                Debug.LogError($"PluginSettingsManager: {e}");
                return false;
            }
        }
    }
}
