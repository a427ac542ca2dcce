using ModHelper;
using System;

namespace ror2_interactive_mod
{
    public class SettingsData
    {
        public bool isAllPlayers = true;
    }

    /// <summary>
    /// Holds the current settings. A null or failed load keeps the previous values, which start as
    /// the defaults (isAllPlayers true). Once the client has sent its parameters over the socket, they are the settings.
    /// </summary>
    public class SettingsManager
    {
        private static SettingsData data = new SettingsData();
        /// <summary> The parameters the client last sent over the socket, or null before it sent any. </summary>
        public static Func<SettingsData> Received;
        public static SettingsData Data { get => Received?.Invoke() ?? data; }

        //LoadSettings

        public static void LoadSettings()
        {
            try
            {
                var data = UtilitySettings.LoadSettings<SettingsData>(Tools.Logger);
                if (data != null)
                {
                    SettingsManager.data = data;
                }
                else
                {
                    Tools.Log("LoadSettings using default.");
                }
            }
            catch(Exception ex)
            {
                Tools.Log(string.Format("LoadSettings error: {0}", ex));
            }
        }
    }
}
