/*
 * Detects whether a game directory belongs to a Steam or Epic Games installation and starts the
 * game through that launcher's URL protocol. RunGame takes the ids stored in LauncherGameInfo and
 * tries Steam first, by path or when forced. It then tries Epic Games, judged by the directory
 * contents, and hands the built URL to Tools.SafeOpenUrl. EpicGamesInstallData and
 * EpicGamesInstallationList are JSON shapes used to look up an Epic game id by matching install
 * locations against the game directory. Failures are logged through HelperLog and reported as
 * false rather than thrown.
 */
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace InteractiveGameClientWPF.Service.LauncherManager
{
    #region - EpicGamesInstallData -
    /// <summary>
    /// Fields are mapped through JsonProperty to the PascalCase keys of the JSON they are read
    /// from.
    /// </summary>
    internal class EpicGamesInstallData
    {
        [JsonProperty("InstallLocation")]
        public string installLocation;
        [JsonProperty("NamespaceId")]
        public string namespaceId;
        [JsonProperty("ItemId")]
        public string itemId;
        [JsonProperty("ArtifactId")]
        public string artifactId;
        [JsonProperty("AppVersion")]
        public string appVersion;
        [JsonProperty("AppName")]
        public string appName;

        public string GetGameId()
        {
            // Joins the three ids with %3A, the percent-encoded colon, so the result can go into a
            // URL as is. For example, ns, item and art give ns%3Aitem%3Aart.
            return namespaceId +"%3A"+ itemId +"%3A"+ artifactId;
        }
    }
    #endregion

    #region - EpicGamesInstallationList -
    internal class EpicGamesInstallationList
    {
        [JsonProperty("InstallationList")]
        public EpicGamesInstallData[] installationList;
    }
    #endregion

    #region - LauncherGameInfo -
    public class LauncherGameInfo
    {
        public string SteamGameId { get; set; }
        public string SteamLaunchOptions { get; set; }
        public string SteamArgs { get; set; }
        public string EpicGamesGameId { get; set; }
    };
    #endregion

    public partial class LauncherManager
    {
        public static bool IsSteamPath(string directoryPath)
        {
            // A plain case-sensitive substring test. On Windows, C:\Games\steamapps\common\X
            // matches, but a path spelling the folder SteamApps does not. A null path throws
            // NullReferenceException.
            return directoryPath.Contains($"{Path.DirectorySeparatorChar}steamapps");
        }

        public static bool IsEpicGamesPath(string directoryPath)
        {
            try
            {
                // in dirrectory must be file with EOSSDK
                foreach (var item in Directory.GetFiles(directoryPath, "*.*", SearchOption.TopDirectoryOnly))
                {
                    FileInfo fileInfo = new FileInfo(item);
                    if (fileInfo.Extension == ".dll" && fileInfo.Name.StartsWith("EOSSDK"))
                        return true;
                }

                // need to have a .egstore folder
                foreach (var item in Directory.GetDirectories(directoryPath, "*.*", SearchOption.TopDirectoryOnly))
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(item);
                    if (directoryInfo.Name == ".egstore")
                        return true;
                }
                
                // With neither marker found, the result falls back to the same steamapps test that
                // IsSteamPath uses.
                return directoryPath.Contains($"{Path.DirectorySeparatorChar}steamapps");
            }
            catch(Exception ex)
            {
                HelperLog.LogWithConsole($"IsEpicGamesPath for {directoryPath} error: {ex}");
                return false;
            }
        }

        private static string GetEpicGamesGameId(string gameInstallPath)
        {
            // Returns null when the installation list or its array could not be read, and also
            // when no entry matches.
            EpicGamesInstallationList epicGamesInstallationList = GetEpicGamesData(GetEpicGamesLauncherPath());

            if (epicGamesInstallationList == null || epicGamesInstallationList.installationList == null)
                return null;

            // Both sides go through DirectoryInfo.FullName, so relative paths and mixed separators
            // become absolute before the ordinal string comparison. Letter case still has to
            // match.
            string targeDirectory = new DirectoryInfo(gameInstallPath).FullName;

            return epicGamesInstallationList.installationList.FirstOrDefault((item) => {
                var itemDirectory = new DirectoryInfo(item.installLocation).FullName;
                return itemDirectory == targeDirectory;
            })?.GetGameId();
        }

        /// <summary>
        /// Returns true once a launch URL has been handed to SafeOpenUrl; whether the game actually
        /// starts is not checked. forceSteam skips only the path test, and a Steam id is still
        /// required.
        /// </summary>
        public static bool RunGame(string gameDirectory, LauncherGameInfo gi, bool forceSteam = false)
        {
            if (gi == null)
                return false;

            try
            {
                string steamArgs = gi.SteamArgs;
                string steamGameId = gi.SteamGameId;
                string steamLaunchOptions = gi.SteamLaunchOptions;
                // detect with steam
                if (!String.IsNullOrWhiteSpace(steamGameId))
                {
                    if (forceSteam || IsSteamPath(gameDirectory))
                    {
                        HelperLog.LogWithConsole("LauncherManager->RunGame detected Steam version");

                        // Launch options take precedence; when they are set, SteamArgs is not used
                        // at all.
                        if (!string.IsNullOrWhiteSpace(steamLaunchOptions))
                        {
                            Tools.SafeOpenUrl($"steam://launch/{steamGameId}/chaos_tricks/{steamLaunchOptions}", false);
                            return true;
                        }
                        else
                        {
                            // can't place parameters directly https://developer.valvesoftware.com/wiki/Steam_browser_protocol
                            StringBuilder url = new StringBuilder($"steam://rungameid/{steamGameId}");
                            if (!String.IsNullOrWhiteSpace(steamArgs))
                            {
                                url.Append("//" + steamArgs);
                            }
                            Tools.SafeOpenUrl(url.ToString(), false);
                            return true;
                        }
                    }
                }
                // detect EpicGames
                string epicGamesGameId = gi.EpicGamesGameId;
                // Reached only when the Steam branch did not return: there is no Steam id, or the
                // path is not a Steam path and forceSteam is off.
                if (!String.IsNullOrWhiteSpace(epicGamesGameId))
                    if (IsEpicGamesPath(gameDirectory))
                    {
                        HelperLog.LogWithConsole("LauncherManager->RunGame detected EpicGames version");
                        Tools.SafeOpenUrl($"com.epicgames.launcher://apps/{epicGamesGameId}?action=launch&silent=true", false);
                        return true;
                    }
            }
            catch(Exception ex) {
                // An exception from the path checks or URL opening is logged and leads to the same
                // false result as finding no launcher.
                HelperLog.LogWithConsole($"LauncherManager->RunGame detected error: {ex}");
            }

            HelperLog.LogWithConsole("LauncherManager->RunGame didn't detect an extenral launcher");
            return false;
        }
    }

}
