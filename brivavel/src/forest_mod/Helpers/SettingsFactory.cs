/*
 * Holds the current settings. They start as a default SettingsData, and a successful LoadSettings
 * replaces them.
 */
using System;

namespace forest_mod.Helpers
{
    public class SettingsFactory
    {
        private static SettingsData data = new SettingsData();

        public static SettingsData Data => data;

        public static void LoadSettings()
        {
            try
            {
                var newData = ModHelper.UtilitySettings.LoadSettings<SettingsData>(LoggerFactory.Logger);
                // A null result or an exception keeps the previous data, which on the first load
                // is the default. An exception is logged, not rethrown.
                if (newData != null)
                {
                    data = newData;
                }
                else
                {
                    LoggerFactory.Logger.Log("LoadSettings using default.");
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log("LoadSettings error: " + ex);
            }
        }
    }
}
