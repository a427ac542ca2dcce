using HelperIO;
using Newtonsoft.Json;
using System;
using System.IO;

namespace InteractiveGameClientWPF.Service.LauncherManager
{
    public partial class LauncherManager
    {
        /// <summary>
        /// The Epic Games launcher's list of installed games, under the common application data
        /// folder.
        /// </summary>
        private static string GetEpicGamesLauncherPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Epic", "UnrealEngineLauncher", "LauncherInstalled.dat");
        }

        /// <summary>
        /// Null when the file is missing or can't be read.
        /// </summary>
        private static EpicGamesInstallationList GetEpicGamesData(string launcherDataPath)
        {
            try
            {
                if (!File.Exists(launcherDataPath))
                    return null;
                return JsonConvert.DeserializeObject<EpicGamesInstallationList>(File.ReadAllText(launcherDataPath));
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"GetEpicGamesData for {launcherDataPath} error: {ex}");
                return null;
            }
        }
    }
}
