/*
 * Defines game settings models that decide whether a game counts as installed, install or update
 * its mod files, and launch it. GameSettingsModelNoInstall reports any install path as present and
 * valid, and its install and uninstall do nothing. GameSettingsModelChaosPlugin builds on the
 * executable-checking model. Its Install first brings the shared console tool up to date through
 * the console service and then runs the base install. Its third-party tool install places plugin
 * files in the console's plugins folder. GameSettingsModelVersionListValidateExe checks an install
 * by looking for a known executable, and launches the game through a launcher or directly by that
 * executable.
 */
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// Settings model for a game that needs no installation: it reports the game as installed and
    /// valid for any path, and its install and uninstall do no work.
    /// </summary>
    public class GameSettingsModelNoInstall : GameSettingsModel
    {
        public GameSettingsModelNoInstall(GameNames name) : base(name, true)
        {
            HelperLog.LogConsole("GameSettingsModelNoInstall name=" + Name);
        }

        public override bool IsValidInstall(string installPath, Action<string> errorUI = null)
        {
            return true;
        }

        /// <summary>
        /// Completes at once; awaiting an already finished task keeps the async signature without
        /// doing anything.
        /// </summary>
        public override async Task Install(string installPath, Action<string> errorUI = null)
        {
            await Task.CompletedTask;
        }

        public override void Uninstall(Action<string> errorUI = null, bool runMetric = true)
        {
        }

        public override bool IsInstalled { get { return true; } }
    }


    /// <summary>
    /// Settings model for games driven through the chaos console. An install requires an up-to-date
    /// console first, and the per-version plugin tools go into the console's plugins folder rather
    /// than the game folder.
    /// </summary>
    public class GameSettingsModelChaosPlugin : GameSettingsModelVersionListValidateExe
    {
        /// <summary>
        /// File name placed in ConsoleRunData as targetPluginName.
        /// </summary>
        public const string TARGET_PLUGIN_FNAME = "jalterix.dll";
        /// <summary>
        /// Passed unchanged into ConsoleRunData; nothing in this class assigns it, so it stays null
        /// until a caller sets it.
        /// </summary>
        public string TargetProcessName { get; set; }

        public GameSettingsModelChaosPlugin(GameNames name,
            string defaultVersionId,
            string defaultOldVersionId,
            Dictionary<string, VersionInfo> versions)
            : base(name, defaultVersionId, defaultOldVersionId, versions)
        {
        }

        /// <summary>
        /// Makes sure the console tool is installed, valid and at the version given by the current
        /// update settings. It checks the installed copy, downloads and verifies the zip if an
        /// update is needed, then uninstalls the old copy and installs. For example, an installed
        /// and valid but outdated console starts with needInstall false, which becomes true after a
        /// good download, so it is uninstalled and reinstalled. Download and uninstall exceptions
        /// are caught, reported through errorUI, and end the method early; the other service calls
        /// are not wrapped.
        /// </summary>
        public static async Task UpdateAndInstallConsole(Action<string> errorUI = null)
        {
            HelperLog.LogWithConsole("ChaosPlugin->UpdateAndInstallConsole");
            IChaosConsoleService chaosConsoleService = ServiceProvider.GetInstance().GetChaosConsoleService();
            IUpdateSettings actualSettings = await UpdateSettingsFactory.GetOrDownloadActualUpdateSettings();

            ThirdPartyToolSetupInfo consoleTool = ThirdPartyToolSetupInfo.ChaosConsoleInfo;
            // The plugins folder is created before any check, so the later checks and the install
            // have a folder to work in.
            HelperUpdater.CreateDirectory(chaosConsoleService.GetPluginsFolder());

            HelperLog.LogWithConsole("UpdateAndInstallConsole->IsInstalled");
            bool isInstalled = await chaosConsoleService.IsInstalled(consoleTool);
            // Short-circuits: validity is only checked for an installed tool, and a missing tool
            // needs an install regardless.
            bool needInstall = !isInstalled || !await chaosConsoleService.IsInstallationValid(consoleTool);

            HelperLog.LogWithConsole("UpdateAndInstallConsole->NeedUpdate");
            if (await chaosConsoleService.NeedUpdate(consoleTool, actualSettings))
            {
                try
                {
                    await chaosConsoleService.DownloadZip(consoleTool, actualSettings);
                }
                catch (Exception e)
                {
                    HelperLog.LogWithConsole($"ChaosPlugin error: can't download zip {e}");
                    errorUI?.Invoke(Lang.Instance.PluginFileDownloadError.TransWithDiscordURL());
                    return;
                }

                HelperLog.LogWithConsole("UpdateAndInstallConsole->IsDownloadedZipValid");
                // Checked after the download; a false result, logged as the zip having been
                // deleted, abandons the install.
                if (!await chaosConsoleService.IsDownloadedZipValid(consoleTool, actualSettings))
                {
                    HelperLog.LogWithConsole($"ChaosPlugin error: downloaded zip was deleted");
                    errorUI?.Invoke(Lang.Instance.PluginNotFoundSecurityIssue.Trans);
                    return;
                }
                // A freshly downloaded zip forces a reinstall even when the current installation
                // was valid.
                needInstall = true;
            }

            if (needInstall)
            {
                // Only an existing installation is removed first. A failed removal is reported as
                // the files being used by another process and stops the update.
                if (isInstalled)
                {
                    try
                    {
                        await chaosConsoleService.Uninstall(consoleTool);
                    }
                    catch (Exception e)
                    {
                        HelperLog.LogWithConsole($"ChaosPlugin uninstall error: {e}");
                        errorUI?.Invoke(Lang.Instance.PluginUsedByAnotherProcess.Trans);
                        return;
                    }

                }
                await chaosConsoleService.Install(consoleTool);
                // Validity is checked again after installing; a failure here is reported through
                // errorUI but not thrown, so callers see a normal completion.
                if (!await chaosConsoleService.IsInstallationValid(consoleTool))
                {
                    HelperLog.LogWithConsole($"ChaosPlugin error: installed files were deleted");
                    errorUI?.Invoke(Lang.Instance.PluginNotFoundSecurityIssue.Trans);
                    return;
                }
            }
        }

        /// <summary>
        /// The console is updated before the base install. The base install still runs when the
        /// console step reported an error, because UpdateAndInstallConsole returns rather than
        /// throws.
        /// </summary>
        public override async Task Install(string installPath, Action<string> errorUI = null)
        {
            await UpdateAndInstallConsole(errorUI);
            await base.Install(installPath, errorUI);
        }

        /// <summary>
        /// Always passes, so third-party tools never fail install validation for this model.
        /// </summary>
        public override bool IsValidInstallThirdParty(string installPath, Action<string> errorUI = null)
        {
            return true;
        }

        public override async Task<bool> InstallThirdPartyModTools(string version, string installPath, Action<string> errorUI = null)
        {
            return await InstallConsolePlugins(version, errorUI);
        }

        /// <summary>
        /// Creates the shared mod tool base folder and the console plugins folder. It then runs the
        /// base tool install with the plugins folder as the install path, so the game's own path is
        /// not used for plugins.
        /// </summary>
        public async Task<bool> InstallConsolePlugins(string version, Action<string> errorUI = null)
        {
            IChaosConsoleService chaosConsoleService = ServiceProvider.GetInstance().GetChaosConsoleService();
            string pluginFolder = chaosConsoleService.GetPluginsFolder();
            HelperUpdater.CreateDirectory(HelperUpdater.GetAppPath($"{ThirdPartyToolSetupInfo.ModToolBaseFolderPath}"));
            HelperUpdater.CreateDirectory(pluginFolder);
            return await base.InstallThirdPartyModTools(version, chaosConsoleService.GetPluginsFolder(), errorUI);
        }

        /// <summary>
        /// Builds the console data for one mod version from the first tool marked IsChaosPlugin,
        /// pointing at its plugin subfolder. For example, a ModToolPluginFolder of X gives
        /// targetPluginFolder X\plugin. It throws if the version has no ThirdPartyTools entry or no
        /// tool is marked as a chaos plugin.
        /// </summary>
        public ConsoleRunData GetConsoleRunData(string modVersion)
        {
            ThirdPartyToolSetupInfo tool = ThirdPartyTools[modVersion].First(item => item.IsChaosPlugin);
            return new ConsoleRunData
            {
                targetPluginFolder = Path.Combine(tool.ModToolPluginFolder, "plugin"),
                targerProcessName = TargetProcessName,
                targetPluginName = TARGET_PLUGIN_FNAME
            };
        }

        /// <summary>
        /// Returns true only when the console installation is valid and every tool listed for the
        /// version is valid. A missing version, an empty list or any exception yields false, and
        /// the reason is logged.
        /// </summary>
        public async Task<bool> IsPluginsValid(string modVersion)
        {
            try
            {
                IChaosConsoleService chaosConsoleService = ServiceProvider.GetInstance().GetChaosConsoleService();
                if (!await chaosConsoleService.IsInstallationValid(ThirdPartyToolSetupInfo.ChaosConsoleInfo))
                {
                    HelperLog.LogWithConsole($"ChaosPlugin {GameID} IsPluginsValid error: console is invalid");
                    return false;
                }
                if (ThirdPartyTools == null || ThirdPartyTools.Count == 0 || !ThirdPartyTools.ContainsKey(modVersion))
                {
                    HelperLog.LogWithConsole($"ChaosPlugin {GameID} IsPluginsValid error: can't find plugin for version {modVersion}");
                    return false;
                }
                List<ThirdPartyToolSetupInfo> tools = ThirdPartyTools[modVersion];
                if (tools == null || tools.Count == 0)
                {
                    HelperLog.LogWithConsole($"ChaosPlugin {GameID} IsPluginsValid error: zero plugins in list for version {modVersion}");
                    return false;
                }
                foreach (var tool in tools)
                {
                    if (!await chaosConsoleService.IsInstallationValid(tool))
                    {
                        HelperLog.LogWithConsole($"ChaosPlugin {GameID} version {modVersion} IsPluginsValid error: plugin {tool.Id} is invalid");
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"ChaosPlugin {GameID} version {modVersion} IsPluginsValid unexpected error: {e}");
                return false;
            }
        }

        /// <summary>
        /// Compares the stored and remote version data for a tool. Missing remote data returns
        /// (true, false), which skips validation. Matching versions defer to the console service's
        /// NeedUpdate, giving (true, true) when no update is needed and (false, true) otherwise. A
        /// missing or different local version returns (false, true).
        /// </summary>
        public override async Task<(bool result, bool needUpdate)> IsToolFilesActual(ThirdPartyToolSetupInfo tool)
        {
            IUpdateSettings settingsRemote = await UpdateSettingsFactory.GetOrDownloadActualUpdateSettings();
            ThirdPartyToolVersion remoteToolInfo = settingsRemote?.GetThirdPartyToolVersionData(tool.Id);
            if (remoteToolInfo == null)
            {
                HelperLog.LogWithConsole($"ChaosPlugin UpdateSettingsFactory {GameID} warning: empty tools info (skip validation checks)");
                return (true, false);
            }
            ThirdPartyToolVersion localToolInfo = (await UpdateSettingsFactory.GetStoredUpdateSettings())?.GetThirdPartyToolVersionData(tool.Id);
            if (localToolInfo != null && localToolInfo.Version == remoteToolInfo.Version)
            {
                IChaosConsoleService chaosConsoleService = ServiceProvider.GetInstance().GetChaosConsoleService();
                bool needChaosConsoleUpdate = await chaosConsoleService.NeedUpdate(tool, settingsRemote);
                return (!needChaosConsoleUpdate, true);
            }
            return (false, true);
        }
    }


    /// <summary>
    /// Version-list settings model that treats an install as valid only when an expected executable
    /// exists in the install path. It launches the game through the launcher manager or by that
    /// executable.
    /// </summary>
    public class GameSettingsModelVersionListValidateExe : GameSettingsModelVersionList
    {
        /// <summary>
        /// Fallback executable name, used when the selected version has no entry in
        /// VersionExecutableFileList.
        /// </summary>
        private string executableFileName;

        public GameSettingsModelVersionListValidateExe(GameNames name, string defaultVersionId, string defaultOldVersionId, Dictionary<string, VersionInfo> versions)
            : base(name, defaultVersionId, defaultOldVersionId, versions)
        {
        }

        /// <summary>
        /// Maps version ids to executable file names that take priority over the fallback name.
        /// </summary>
        public Dictionary<string, string> VersionExecutableFileList { get; set; }
        public Service.LauncherManager.LauncherGameInfo LauncherGameInfo { get; set; }

        /// <summary>
        /// Returns null for a null id, a missing list or an unknown id, which lets
        /// ExecutableFileName fall back to the stored name.
        /// </summary>
        public string GetVersionExecutableFileName(string versionId)
        {
            if (versionId == null || VersionExecutableFileList == null || !VersionExecutableFileList.ContainsKey(versionId))
            {
                return null;
            }
            return VersionExecutableFileList[versionId];
        }

        /// <summary>
        /// The setter only changes the fallback, so reading can still return a per-version name.
        /// </summary>
        public string ExecutableFileName
        {
            // works first if specific name by game version
            get => GetVersionExecutableFileName(SelectedModVersion.VersionId) ?? executableFileName;
            set
            {
                executableFileName = value;
            }
        }

        /// <summary>
        /// Order of preference for validation: the array if it is non-empty, else this single name
        /// if it is not blank, else ExecutableFileName.
        /// </summary>
        public string ValidatingExecutableFileName { get; set; }
        public string[] ValidatingExecutableFileNames { get; set; }

        protected bool IsFileExists(string installPath, string fname)
        {
            return File.Exists(Path.Combine(installPath, fname));
        }

        /// <summary>
        /// The base check must pass first, and versions marked IsAlwaysInstalled then pass without
        /// any file check. Otherwise finding any one of the names in installPath is enough. For
        /// example, with names a.exe and b.exe and only b.exe present, the check passes. With
        /// neither present, errorUI gets the message, the game name and a.exe, and false is
        /// returned.
        /// </summary>
        public override bool IsValidInstall(string installPath, Action<string> errorUI)
        {
            if (!base.IsValidInstall(installPath, errorUI))
            {
                return false;
            }

            if (SelectedModVersion.IsAlwaysInstalled)
            {
                return true;
            }

            string[] namesToCheck = ValidatingExecutableFileNames;
            if (namesToCheck == null || namesToCheck.Length == 0)
            {
                string validateExe = string.IsNullOrWhiteSpace(ValidatingExecutableFileName) ? ExecutableFileName : ValidatingExecutableFileName;
                namesToCheck = new string[1] { validateExe };
            }

            bool exeNotFoundError = true;
            foreach (string nameToCheck in namesToCheck)
            {
                bool isExists = IsFileExists(installPath, nameToCheck);
                if (isExists)
                {
                    exeNotFoundError = false;
                    break;
                }
            }

            if (exeNotFoundError)
            {
                string error = Lang.Instance.ModInstallErrorWrongExe.Trans;
                string gameName = NameEnum.GetPrettyName();
                if (errorUI != null)
                {
                    // Only the first name is shown, even when several were checked.
                    errorUI(error + gameName + " - " + namesToCheck[0] + ".");
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tries the launcher manager first. Only when it returns false is the executable started
        /// directly from the install path, not elevated, and the start result is ignored.
        /// </summary>
        public override void RunGame(Action<string> errorUI)
        {
            string location = SettingsData.InstallPath;
            if (Service.LauncherManager.LauncherManager.RunGame(location, LauncherGameInfo, SelectedModVersion.ForceSteamLauncher))
            {
                return;
            }

            string path = Path.Combine(location, ExecutableFileName);
            HelperLog.LogWithConsole("run the game directly by exe " + path);

            SafeStartProcess(path, false);
        }

        /// <summary>
        /// Starts path with its own folder as the working directory. When isElevated is true,
        /// Process.Start is called directly with shell execute off; otherwise UserHelper.RunAsUser
        /// is used. Any exception is logged and turned into false.
        /// </summary>
        protected bool SafeStartProcess(string path, bool isElevated, string args = "")
        {
            try
            {
                // The empty-string fallback covers GetDirectoryName returning null, as it does for
                // a root path.
                string workingFolder = Path.GetDirectoryName(path) ?? "";
                if (isElevated)
                {
                    ProcessStartInfo info = new ProcessStartInfo
                    {
                        FileName = path,
                        WorkingDirectory = workingFolder,
                        Arguments = args,
                        UseShellExecute = false
                    };
                    Process.Start(info);
                }
                else
                {
                    UserHelper.RunAsUser(path, args, workingFolder);
                }
                return true;
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"StartProcess game {Name} error: {e}");
                return false;
            }
        }
    }
}
