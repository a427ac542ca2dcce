/*
 * Checks for and installs updates to the game client by comparing MD5 hashes of the local app
 * files, mod archives and external tools with version maps from the update service, then
 * downloading and applying whatever differs. NeedUpdate must run first. It loads the update
 * settings, fetches the remote maps, hashes the local install, and sets the needUpdate flags and
 * changed-key lists that InstallUpdate later reads. InstallUpdate downloads changed mod archives,
 * reinstalls affected mods and mod packs, replaces changed external tools and refreshes the
 * ChaosPlugin console. If the app itself changed and its download unpacks, it starts a separate
 * updater process and shuts the application down.
 */
using HelperIO;
using HelperIO.Progress;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Service.ModPacks;
using InteractiveGameClientWPF.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace InteractiveGameClientWPF.Feature
{
    public class UpdateModel
    {
        /// <summary>
        /// Name under which the downloaded app archive is saved in a temp folder before Unzip
        /// extracts it there and deletes it.
        /// </summary>
        private const string APP_FILE_NAME = "game_client.zip";
        /// <summary>
        /// Temp file name for each external tool archive; every tool gets its own temp folder, so
        /// reusing the name does not collide.
        /// </summary>
        private const string EXTERNAL_TOOLS_TEMP_FILE_NAME = "external_tools.zip";
        /// <summary>
        /// The two backup archive names below are only used by ClearOldBackups, which deletes them
        /// from the "backup" subfolder.
        /// </summary>
        private const string APP_BACKUP_FILE_NAME = "last_backup.zip";
        private const string APP_BACKUP_WEEK_FILE_NAME = "last_backup2.zip";
        /// <summary>
        /// Read once when the type is initialised; every hash, unpack and updater argument in this
        /// class is resolved against this root.
        /// </summary>
        private static readonly string assemblyFolder = HelperUpdater.AppRootFolder;
        /// <summary>
        /// Installed game mod models keyed by game, supplied by the caller; mod-tool checks and mod
        /// reinstalls look mods up here.
        /// </summary>
        private readonly Dictionary<HelperIO.GameNames, GameSettingsModel> gameModels;

        /// <summary>
        /// Key/value pairs forwarded to the updater process as arguments. DownloadAppUpdate fills
        /// them only after a successful unzip, so the presence of KeyTempPathProg marks a usable
        /// app update.
        /// </summary>
        private readonly Dictionary<string, string> processUpdateData = new Dictionary<string, string>();
        /// <summary>
        /// Remote version maps fetched in NeedUpdate: file key to MD5 for the app, the mods and the
        /// external tools.
        /// </summary>
        private Dictionary<string, string> updatedVersionsData;
        private Dictionary<string, string> updatedModVersionsData;
        private Dictionary<string, string> updatedExternalToolVersionsData;
        /// <summary>
        /// Local counterparts of the maps above, computed by GenerateMD5 from the files on disk.
        /// </summary>
        private Dictionary<string, string> oldVersionsData;
        private Dictionary<string, string> oldModVersionsData;
        private Dictionary<string, string> oldExternalToolVersionsData;
        /// <summary>
        /// Keys whose hash changed or that are new remotely, filled by IsDifferentVersions and
        /// consumed by UpdateExternalTools and DownloadModUpdates.
        /// </summary>
        private List<string> updatedExternalToolKeys;
        private List<string> updatedModsMD5Keys;
        /// <summary>
        /// Mods to reinstall, filled by IsDifferentModToolsVersions and DownloadModUpdates, checked
        /// with Contains so a mod is queued once, and cleared by ReinstallMods.
        /// </summary>
        private readonly List<GameSettingsModel> modsNeedReinstall = new List<GameSettingsModel>();
        /// <summary>
        /// Mod pack file names queued by CheckModPackUpdate for re-unpacking in ReinstallMods.
        /// </summary>
        private readonly List<string> modPacksNeedReinstall = new List<string>();
        private readonly Action<string> LogUI;
        private readonly Action<string> ErrorUI;
        /// <summary>
        /// Receives a download percentage; DownloadModUpdates also sends 0 before each mod to reset
        /// the display.
        /// </summary>
        private readonly Func<int, Task> LogUI_Progress;
        /// <summary>
        /// Downloaded in NeedUpdate and later used for every download URL, so InstallUpdate depends
        /// on NeedUpdate having run.
        /// </summary>
        private IUpdateSettings updateSettings;

        /// <summary>
        /// Flags set by IsVersionsDifferent logic in NeedUpdate; they decide which steps
        /// InstallUpdate performs.
        /// </summary>
        private bool needUpdateApp;
        private bool needUpdateMods;
        private bool needUpdateModTools;

        private bool needUpdateExternalTools;

        /// <summary>
        /// Model allow to update application.
        /// </summary>
        public UpdateModel(Action<string> logUI, Action<string> errorUI, Func<int, Task> logUI_Progress, Dictionary<HelperIO.GameNames, GameSettingsModel> games)
        {
            // The UI callbacks may be null; most call sites guard them with ?. or a null check.
            HelperLog.LogConsole(nameof(UpdateModel));
            this.LogUI = logUI;
            this.ErrorUI = errorUI;
            this.LogUI_Progress = logUI_Progress;
            this.gameModels = games;
        }

        /// <summary>
        /// True only while InstallUpdate runs; the finally block resets it even if a step throws.
        /// </summary>
        public bool IsInstalling { get; private set; }

        public async Task InstallUpdate()
        {
            // Step order matters: mod archives are downloaded before the reinstall so newly queued
            // mods are included, and the app update runs last because a successful one ends with
            // the application shutting down.
            IsInstalling = true;
            try
            {
                if (needUpdateMods)
                {
                    await this.DownloadModUpdates();
                }
                
                // A tool-only change (needUpdateModTools) also triggers the reinstall, since
                // IsDifferentModToolsVersions already queued the affected mods.
                if (needUpdateMods || needUpdateModTools)
                {
                    await ReinstallMods();
                }

                if (needUpdateExternalTools)
                {
                    await UpdateExternalTools();
                }

                // Console update failures are contained here so they do not stop the app update
                // that follows.
                try
                {
                    await GameSettingsModelChaosPlugin.UpdateAndInstallConsole(null);
                }
                catch (Exception ex)
                {
                    HelperLog.LogWithConsole($"ChaosPlugin updating console unexpected error: {ex}");
                    ErrorUI?.Invoke(Lang.Instance.ChaosConsoleUpdateFail.TransWithDiscordURL());
                }

                if (needUpdateApp)
                {
                    await this.DownloadAppUpdate();
                    // DownloadAppUpdate adds this key only after the archive was saved and
                    // unpacked, so a failed download or unzip skips the handoff to the updater.
                    if (processUpdateData.ContainsKey(HelperUpdater.KeyTempPathProg))
                    {
                        this.UpdateApp();
                    }
                }
            }
            finally
            {
                IsInstalling = false;
            }
        }

        /// <summary>
        /// Init version data from updated service
        /// </summary>
        private async Task<(bool, Dictionary<string, string>)> InitUpdateDict(string url)
        {
            // Downloads a JSON object of string pairs from the URL. The first tuple item is true
            // when the download reported an error, and the dictionary is never null.
            HelperLog.LogDebugWithConsole("InitUpdateDict");
            Dictionary<string, string> resultDict = null;
            // The callback's parse errors are caught and logged by RunAndLogAsync, so malformed
            // JSON yields an empty dictionary rather than an exception, while Item1 stays false
            // unless the download itself failed.
            var state = await HelperUpdater.DownloadFile(url, async stream => {
                await HelperSafe.RunAndLogAsync(() =>
                {
                    HelperLog.LogDebugWithConsole("fetching stream");
                    string json = HelperUpdater.StreamToString(stream, null);
                    HelperLog.LogDebugWithConsole("data: " + json);

                    resultDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(json); 
                });
            }, HelperLog.Log);
            // Empty when the download or the parse produced nothing, so the comparison in
            // IsDifferentData still has a dictionary to iterate.
            resultDict = resultDict ?? new Dictionary<string, string>();
            HelperLog.LogDebugWithConsole("InitUpdateDict end");
            return (state == HelperUpdater.DownloadState.error, resultDict);
        }

        /// <summary>
        /// Builds the remote hash map for the known third-party tools, keyed by each tool's
        /// KeyForMD5 with the server's ExeMD5 as value. A tool with no version data in the settings
        /// is left out, so it can only be flagged as changed if its local entry is missing from the
        /// new map, and IsDifferentData ignores such removals.
        /// </summary>
        private Dictionary<string, string> GetUpdateExternalToolsDict(IUpdateSettings updateSettings)
        {
            HelperLog.LogDebugWithConsole(nameof(GetUpdateExternalToolsDict));
            Dictionary<string, string> resultDict = new Dictionary<string, string>();
            foreach (var externalTool in HelperUpdater.ThirdPartyToolInfoList)
            {
                HelperLog.Log("update external tools: check " + externalTool.KeyForMD5);
                var toolData = updateSettings.GetThirdPartyToolVersionData(externalTool.KeyForUpdate);
                if (toolData != null)
                {
                    HelperLog.Log($"info: {toolData}");
                    resultDict[externalTool.KeyForMD5] = toolData.ExeMD5;
                }
            }

            return resultDict;
        }

        /// <summary>
        /// Returns true when any of app files, mods, mod tools or external tools differ from the
        /// server. It returns false, after reporting an error to the UI, if either version map
        /// fails to download, leaving the need flags unchanged.
        /// </summary>
        public async Task<bool> NeedUpdate()
        {
            HelperLog.LogWithConsole("Checking update");
            // update task
            updateSettings = await UpdateSettingsFactory.DownloadAndInitActualSettings().RunAsyncTaskUnsafe();

            HelperLog.LogWithConsole("Check update app version");
            var resultTaskAppVersions = await InitUpdateDict(updateSettings.GetAppVersionUrl()).RunAsyncTaskUnsafe();
            if (resultTaskAppVersions.Item1)
            {
                ErrorUI?.Invoke(Lang.Instance.GetVersionError.Trans);
                return false;
            }
            updatedVersionsData = resultTaskAppVersions.Item2;

            HelperLog.LogWithConsole("Check update mod versions");
            var resultTaskModVersions = await InitUpdateDict(updateSettings.GetGameModVersionsUrl()).RunAsyncTaskUnsafe();
            if (resultTaskModVersions.Item1)
            {
                ErrorUI?.Invoke(Lang.Instance.GetModVersionsError.Trans);
                return false;
            }
            updatedModVersionsData = resultTaskModVersions.Item2;

            HelperLog.LogWithConsole("Check update external tool versions");
            updatedExternalToolVersionsData = GetUpdateExternalToolsDict(updateSettings);

            // Hashing the local install walks whole folders, so it runs off the calling thread; it
            // must finish before the comparison reads the old* maps.
            await Task.Run(GenerateMD5);
            return await IsDifferentVersions();
        }

        /// <summary>
        /// For each installed mod, checks whether any third-party tool for its installed version(s)
        /// is stale. A tool counts as stale when IsToolFilesActual reports that its exe is not
        /// current while the main exe exists. Such a mod is queued for reinstall once, and the
        /// method returns true if any mod was queued.
        /// </summary>
        private async Task<bool> IsDifferentModToolsVersions()
        {
            LogUI?.Invoke(Lang.Instance.TryLoadUpdateModTools.Trans);
            var needUpdate = false;
            foreach (var gameModeInfo in gameModels)
            {
                var gameModel = gameModeInfo.Value;
                
                try
                {
                    bool isInstalled = false;
                    List<string> versionToCheck = new List<string>();
                    // multi-version mods need extra logic
                    if (gameModel is GameSettingsModelVersionList multiVersionMod)
                    {
                        foreach (var versionInfo in multiVersionMod.VersionInfoList)
                        {
                            var versionId = versionInfo.Value?.VersionId ?? string.Empty;
                            if (!(versionInfo.Value?.IsAlwaysInstalled ?? false) && multiVersionMod.IsVersionInstalled(versionId))
                            {
                                isInstalled = true;
                                versionToCheck.Add(versionInfo.Value?.VersionId ?? "");
                            }
                        }
                    } else
                    {
                        isInstalled = gameModel.IsInstalled;
                        versionToCheck.Add(gameModel.SettingsData?.SelectedModVersion ?? "");
                    }

                    if (isInstalled)
                    {
                        // ThirdPartyTools maps a version id to that version's tools; a mod without
                        // tools is skipped.
                        var toolsCount = gameModel?.ThirdPartyTools?.Count ?? 0;
                        if (toolsCount > 0)
                        {
                            foreach (var verId in versionToCheck)
                            {
                                if (gameModel.ThirdPartyTools.ContainsKey(verId))
                                {
                                    var thirdPartyTools = gameModel.ThirdPartyTools[verId];
                                    // check external tools
                                    foreach (var tool in thirdPartyTools)
                                    {
                                        var exists = await gameModel.IsToolFilesActual(tool);
                                        var exeExists = exists.Item1;
                                        var mainExeExists = exists.Item2;
                                        // A missing or outdated exe alone does not trigger an
                                        // update; the main exe must also exist (Item2).
                                        if (!exeExists)
                                        {
                                            if (mainExeExists)
                                            {
                                                HelperLog.LogWithConsole("need update tool: " + tool.Id + " " + tool.FullFileName);
                                                // tool is not updated -> need reinstall mods
                                                needUpdate = true;
                                                if (!this.modsNeedReinstall.Contains(gameModel))
                                                {
                                                    this.modsNeedReinstall.Add(gameModel);
                                                }
                                                // One stale tool is enough for this version, so the
                                                // remaining tools are skipped; the loop moves on to
                                                // the next version id.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    HelperLog.LogWithConsole(string.Format("{0} checking tools error: {1}", gameModel.Name, ex));
                    ErrorUI?.Invoke(Lang.Instance.ModToolsInstallError.Trans ?? "");
                    continue;
                }
            }
            return needUpdate;
        }

        /// <summary>
        /// Compares the local and remote maps in a fixed order and stores each result in its
        /// needUpdate flag. The changed mod and tool keys are collected into fresh lists so a
        /// repeated check does not keep stale keys.
        /// </summary>
        private async Task<bool> IsDifferentVersions()
        {
            HelperLog.LogWithConsole("check versions task");
            bool different = false;

            HelperLog.LogWithConsole("check app version");
            this.needUpdateApp = IsDifferentData(this.oldVersionsData, this.updatedVersionsData);

            HelperLog.LogWithConsole("check mods versions");
            this.updatedModsMD5Keys = new List<string>();
            this.needUpdateMods = IsDifferentData(this.oldModVersionsData, this.updatedModVersionsData, updatedFiles: this.updatedModsMD5Keys);

            this.updatedExternalToolKeys = new List<string>();
            this.needUpdateExternalTools = IsDifferentData(this.oldExternalToolVersionsData, this.updatedExternalToolVersionsData, updatedFiles: this.updatedExternalToolKeys);

            // The mod-tool check reads the files on disk, not the hash maps, and also fills
            // modsNeedReinstall as a side effect.
            this.needUpdateModTools = await IsDifferentModToolsVersions();
            
            different = this.needUpdateApp || this.needUpdateMods || this.needUpdateModTools || this.needUpdateExternalTools;
            if (different)
            {
                HelperLog.LogWithConsole(
                    new StringBuilder()
                        .Append("version is not actual: ")
                        .Append($"app {this.needUpdateApp}, ")
                        .Append($"mods {this.needUpdateMods}, ")
                        .Append($"mod tools {this.needUpdateModTools}, ")
                        .Append($"external tools {this.needUpdateExternalTools}")
                        .ToString()
                );
            }
            else
            {
                HelperLog.LogWithConsole("version is actual");
            }
            
            return different;
        }

        /// <summary>
        /// Hashes the current install into the three old* maps and saves each map into the data
        /// folder. The app map covers the whole root folder, the mod map only the mod folder, and
        /// the tool map the special files GenerateSpecialFilesMD5 picks.
        /// </summary>
        private void GenerateMD5()
        {
            GeneratorMD5 generatorMD5 = new GeneratorMD5();
            // Generates old version data. Check if all files are actual
            var updatedDataFolder = Path.Combine(assemblyFolder, HelperUpdater.NameDataFolder);
            oldVersionsData = generatorMD5.GenerateDictMD5FromFolder(assemblyFolder, HelperLog.Log, HelperLog.LogDebug);
            generatorMD5.SaveAppVersionsToFile(oldVersionsData, updatedDataFolder, HelperLog.Log);

            var modFolder = Path.Combine(assemblyFolder, HelperUpdater.NameModFolder);
            oldModVersionsData = generatorMD5.GenerateDictMD5FromFolder(modFolder, HelperLog.Log, HelperLog.LogDebug);
            generatorMD5.SaveModVersionsToFile(oldModVersionsData, updatedDataFolder, HelperLog.Log);

            this.oldExternalToolVersionsData = generatorMD5.GenerateSpecialFilesMD5(assemblyFolder, HelperLog.Log, HelperLog.LogDebug);
            generatorMD5.SaveExternalToolVersionsToFile(oldExternalToolVersionsData, updatedDataFolder, HelperLog.Log);
        }

        /// <summary>
        /// Recursively deletes a temp folder after preparing its access. Null or missing paths are
        /// ignored, and any error is logged by RunAndLog instead of thrown.
        /// </summary>
        private void SafeDeleteTempDir(string path)
        {
            HelperSafe.RunAndLog(() => {
                if (path != null && Directory.Exists(path)) 
                {
                    HelperUpdater.PrepareFileOrFolderAccess(path, HelperLog.Log);
                    Directory.Delete(path, true);
                }
            });
        }

        /// <summary>
        /// Downloads the app archive into a fresh temp folder, unpacks it, and records the updater
        /// arguments. On an unpack failure the temp folder is deleted and no arguments are
        /// recorded, which makes InstallUpdate skip UpdateApp.
        /// </summary>
        private async Task DownloadAppUpdate()
        {
            LogUI?.Invoke(Lang.Instance.TryLoadUpdate.Trans);
            var result = await HelperUpdater.DownloadFile(updateSettings.GetAppUrl(), async stream =>
            {
                LogUI?.Invoke(Lang.Instance.UpdateLoadOk.Trans);
                string folder = HelperUpdater.GetTempDirectory(null);
                // Without a temp folder there is nowhere to save, so the callback returns and
                // processUpdateData stays empty.
                if (string.IsNullOrWhiteSpace(folder))
                {
                    HelperLog.LogWithConsole("AppDownloadFinished GetTempDirectory null");
                    return;
                }
                String path = Path.Combine(folder, APP_FILE_NAME);
                HelperLog.LogWithConsole("AppDownloadFinished try to save file: " + path);
                LogUI?.Invoke(Lang.Instance.CopyUpdatedProg.Trans);
                await Task.Run(async () =>
                {
                    try
                    {
                        // save file
                        using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                        {
                            await HelperUpdater.StreamToFileAsync(stream, fs, HelperLog.Log);
                        }
                        // unpack    
                        Unzip(path, IsIgnoreDir);
                        // The temp folder, the restart request and the install root reach the
                        // updater through these entries, which UpdateApp turns into command-line
                        // arguments.
                        processUpdateData.Add(HelperUpdater.KeyTempPathProg, folder);
                        processUpdateData.Add(HelperUpdater.KeyNeedRestart, "true");
                        processUpdateData.Add(HelperUpdater.KeyAssemblyFolder, assemblyFolder);
                    }
                    catch (Exception ex)
                    {
                        SafeDeleteTempDir(folder);
                        HelperLog.LogWithConsole($"AppDownloadFinished failed, {ex}");
                    }
                });
            }, HelperLog.Log, new AsyncProgress<int>(async percent => 
            {
                if (this.LogUI_Progress != null)
                {
                    await LogUI_Progress(percent);
                }
            }, HelperLog.Log));
            // A download error is reported here. Failures inside the save/unpack callback are only
            // logged, and their effect shows up as the missing KeyTempPathProg entry.
            if (result == HelperUpdater.DownloadState.error)
            {
                LogUI?.Invoke(Lang.Instance.UpdateFail.Trans);
            }
        }

        /// <summary>
        /// Downloads and unpacks one external tool archive into its own temp folder. It returns
        /// (true, folder) on success and (false, empty) when the download reported an error or the
        /// save/unpack threw. The caller owns the folder and must delete it.
        /// </summary>
        private async Task<(bool, string)> DownloadExternalTool(string url)
        {
            string folder = HelperUpdater.GetTempDirectory(null);
            bool isFailed = false;
            LogUI?.Invoke(Lang.Instance.TryLoadUpdateExternalTools.Trans);
            var result = await HelperUpdater.DownloadFile(url, async stream =>
            {
                LogUI?.Invoke(Lang.Instance.UpdateLoadOk.Trans);
                if (string.IsNullOrWhiteSpace(folder))
                {
                    HelperLog.LogWithConsole("ExternalToolDownloadFinished " + url + " GetTempDirectory null");
                    return;
                }
                String path = Path.Combine(folder, EXTERNAL_TOOLS_TEMP_FILE_NAME);
                HelperLog.LogWithConsole("ExternalToolDownloadFinished " + url + " try to save file: " + path);
                LogUI?.Invoke(Lang.Instance.CopyUpdatedExternalTools.Trans);
                await Task.Run(async () =>
                {
                    try
                    {
                        // save file
                        using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                        {
                           await HelperUpdater.StreamToFileAsync(stream, fs, HelperLog.Log);
                        }
                        // unpack    
                        Unzip(path);
                    }
                    catch (Exception ex)
                    {
                        HelperLog.LogWithConsole($"ExternalToolDownloadFinished {url} failed, {ex}");
                        // Captured by the callback so the outcome of the background save/unpack
                        // reaches the return value after DownloadFile completes.
                        isFailed = true;
                    }
                });
            }, HelperLog.Log, new AsyncProgress<int>(async percent => 
            {
                if (this.LogUI_Progress != null)
                {
                    await LogUI_Progress(percent);
                }
            }, HelperLog.Log));
            if (result == HelperUpdater.DownloadState.error || isFailed)
            {
                LogUI?.Invoke(Lang.Instance.UpdateFail.Trans);
                return (false, string.Empty);
            }
            return (true, folder);
        }

        /// <summary>
        /// For each changed tool key, resolves the tool, downloads its archive and copies the
        /// unpacked files into the third-party tools folder. A failure in one tool is logged and
        /// the rest are still processed.
        /// </summary>
        private async Task UpdateExternalTools()
        {
            foreach (var hashKey in this.updatedExternalToolKeys)
            {
                try
                {
                    var toolInfo = HelperUpdater.GetThirdPartyToolInfoByMD5Key(hashKey);
                    var toolData = updateSettings.GetThirdPartyToolVersionData(toolInfo.KeyForUpdate);

                    var downloadResult = await DownloadExternalTool(toolData.URL);
                    var result = downloadResult.Item1;
                    var folder = downloadResult.Item2;
                    if (result)
                    {
                        await Task.Run(() => {
                            // Copying runs off the calling thread. It happens only when the
                            // download succeeded, while the temp folder is deleted in both cases.
                            HelperUpdater.CopyDir(folder, HelperUpdater.ThirdPartyToolsFolderName, null, null, HelperLog.Log, HelperLog.Log);
                        });
                    }
                    SafeDeleteTempDir(folder);
                } catch (Exception ex)
                {
                    HelperLog.Log($"UpdateExternalTools process {hashKey} error: {ex}");
                    continue;
                }
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form and checks the path lies under the folder. The
        /// separator appended to the folder keeps a sibling such as "mods2" from matching "mods".
        /// For example, folder "C:\app\mods" and key "..\x.zip" resolve to "C:\app\x.zip", which
        /// does not start with "C:\app\mods\", so the result is false. The comparison ignores case.
        /// </summary>
        private static bool IsPathInsideFolder(string path, string folder)
        {
            var fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Downloads one mod archive by its key into the mod folder, replacing any existing file.
        /// It first rejects keys that would resolve outside that folder. Only the path check or a
        /// download error reported by DownloadFile returns false; an error while saving is logged
        /// inside the callback.
        /// </summary>
        private async Task<bool> DownloadModUpdateByUrl(string gameModKey)
        {
            string targetModFolder = HelperUpdater.GetAppPath(HelperUpdater.NameModFolder);
            if (!IsPathInsideFolder(Path.Combine(targetModFolder, gameModKey), targetModFolder))
            {
                HelperLog.LogWithConsole("ModDownload skipped, path is outside the mod folder: " + gameModKey);
                return false;
            }

            var result = await HelperUpdater.DownloadFile(updateSettings.GetGameModUrl(gameModKey), async stream =>
            {
                await HelperSafe.RunAndLogAsync(async () => {
                    string modFolder = HelperUpdater.GetAppPath(HelperUpdater.NameModFolder);
                    HelperUpdater.CreateDirectory(modFolder, HelperLog.Log);

                    String path = Path.Combine(modFolder, gameModKey);
                    HelperLog.LogWithConsole("ModDownloadFinished try to save file: " + path);
                    try
                    {
                        // The old archive is removed first, after its access is prepared, so the
                        // new stream is written to a fresh file.
                        if (File.Exists(path))
                        {
                            HelperUpdater.PrepareFileOrFolderAccess(path, HelperLog.Log);
                            File.Delete(path);
                        }
                        // save file
                        using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                        {
                            await HelperUpdater.StreamToFileAsync(stream, fs, HelperLog.Log);
                        }
                    }
                    catch (Exception ex)
                    {
                        HelperLog.LogWithConsole($"ModDownloadFinished failed, {ex}");
                    }
                });
            }, HelperLog.Log, new AsyncProgress<int>(async percent =>
            {
                if (this.LogUI_Progress != null)
                {
                    await LogUI_Progress(percent);
                }
            }, HelperLog.Log));
            if (result == HelperUpdater.DownloadState.error)
            {
                LogUI?.Invoke(Lang.Instance.UpdateFail.Trans);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds the game for a mod key that is not exactly an enum name, such as one with a suffix
        /// after the game name. Keys starting with "pack_" never map to a game. Otherwise the first
        /// enum name, in Enum.GetNames order, that prefixes the key case-insensitively wins;
        /// is_empty means no match.
        /// </summary>
        private GameNames GetNameFromComplexModKey(string name)
        {
            if (name.StartsWith("pack_"))
            {
                return GameNames.is_empty;
            }

            foreach (var gameName in Enum.GetNames(typeof(GameNames)))
            {
                if (name.StartsWith(gameName, StringComparison.OrdinalIgnoreCase) && Enum.TryParse<GameNames>(gameName, true, out var gameEnumName))
                {
                    return gameEnumName;
                }
            }

            return GameNames.is_empty;
        }

        /// <summary>
        /// Downloads every changed mod archive, then queues what must be reinstalled: mod packs go
        /// through CheckModPackUpdate, and other archives map back to a game whose installed mod is
        /// queued once. Each key is handled independently, and errors are logged per key.
        /// </summary>
        private async Task DownloadModUpdates()
        {
            LogUI?.Invoke(Lang.Instance.TryLoadUpdateMods.Trans);
            foreach (var gameModKey in this.updatedModsMD5Keys)
            {
                try
                {
                    LogUI?.Invoke(gameModKey);
                    if (this.LogUI_Progress != null)
                    {
                        // cancel double log in UI
                        await LogUI_Progress(0);
                    }

                    if (!await DownloadModUpdateByUrl(gameModKey))
                    {
                        var message = $"Failed a new mod loading {gameModKey}";
                        LogUI?.Invoke(message);
                        HelperLog.LogWithConsole(message);
                        continue;
                    }

                    // find game, mod need to reinstall
                    if (ServiceProvider.GetInstance().GetModPacksService().IsFileModPack(gameModKey))
                    {
                        await CheckModPackUpdate(gameModKey);
                        continue;
                    }
                    // The game name is derived by removing the mod extension from the key; if that
                    // is not an exact enum name, the prefix match in GetNameFromComplexModKey is
                    // tried.
                    var name = gameModKey.Replace(GameSettingsModel.ModNameEx, "");

                    if (!Enum.TryParse<GameNames>(name, true, out var gameName))
                    {
                        // multi-mod pack support
                        gameName = GetNameFromComplexModKey(name);
                        if (gameName == GameNames.is_empty)
                        {
                            var message = $"Can't find the game with name {name}";
                            LogUI?.Invoke(message);
                            HelperLog.LogWithConsole(message);
                            continue;
                        }
                    }

                    if (this.gameModels.ContainsKey(gameName))
                    {
                        var gameMod = this.gameModels[gameName];
                        // Only a mod that is currently installed is reinstalled; a download for an
                        // uninstalled game just refreshes the archive.
                        if (gameMod.IsInstalled && !this.modsNeedReinstall.Contains(gameMod))
                        {
                            this.modsNeedReinstall.Add(gameMod);
                        }
                    }
                }
                catch (Exception ex)
                {
                    HelperLog.LogWithConsole($"{gameModKey} update fail. Error: {ex}");
                }
            }
        }

        /// <summary>
        /// Queues a pack for re-unpacking only when the mod pack service reports the pack as
        /// already unpacked, so packs the user never unpacked stay untouched.
        /// </summary>
        private async Task CheckModPackUpdate(string modPackFileName) {
            if (await ServiceProvider.GetInstance().GetModPacksService().IsPackFileUnpackedSafe(modPackFileName))
            {
                this.modPacksNeedReinstall.Add(modPackFileName);
            }
        }

        /// <summary>
        /// Uninstalls the mod's files, passing true as the second argument, and saves its settings.
        /// Exceptions are logged with the install path read beforehand rather than rethrown.
        /// </summary>
        public void RunSafeUninstall(GameSettingsModel gameMod)
        {
            var modPath = gameMod?.SettingsData?.InstallPath;
            try
            {
                // delete files
                gameMod.Uninstall(LogUI, true);
                gameMod.Save();
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"RunSafeUninstall {gameMod.Name} at path {modPath}. Error: {ex}");
            }
        }

        /// <summary>
        /// The install path is read before uninstalling so the mod is reinstalled to the same
        /// location. Uninstall errors are swallowed by RunSafeUninstall, but install errors
        /// propagate to the caller.
        /// </summary>
        public async Task RunSafeReinstallTask(GameSettingsModel gameMod)
        {
            var modPath = gameMod.SettingsData.InstallPath;
            HelperLog.LogWithConsole($"Reinstall task {gameMod}. Path: {modPath}");

            // delete files
            this.RunSafeUninstall(gameMod);

            // install files
            await gameMod.Install(modPath, LogUI);
            gameMod.Save();
        }

        /// <summary>
        /// Reinstalls a mod at its current location. For a multi-version mod, each installed
        /// version is selected in turn and reinstalled, then the previously selected version is
        /// restored. InvalidDataException is only logged, and other errors also reach the UI when
        /// showUIError is true.
        /// </summary>
        public async Task RunSafeReinstall(GameSettingsModel gameMod, bool showUIError = true)
        {
            try
            {
                // reinstall mod
                if (gameMod is GameSettingsModelVersionList multiVersionMod)
                {
                    var selectedDefault = multiVersionMod.SelectedModVersion?.VersionId;
                    var needRevert = false;
                    foreach (var versionInfo in multiVersionMod.VersionInfoList)
                    {
                        var versionId = versionInfo.Value?.VersionId ?? string.Empty;
                        if (multiVersionMod.IsVersionInstalled(versionId))
                        {
                            // Selecting the version first makes RunSafeReinstallTask act on this
                            // version's files; the false argument is passed through to
                            // SelectVersion as is.
                            multiVersionMod.SelectVersion(versionId, false);
                            needRevert = true;
                            await RunSafeReinstallTask(gameMod);
                        }
                    }
                    // The original selection is restored only if a version was switched, so a mod
                    // with no installed versions keeps its selection untouched.
                    if (needRevert)
                    {
                        multiVersionMod.SelectVersion(selectedDefault, false);
                    }

                } else
                {
                    await RunSafeReinstallTask(gameMod);
                }
            }
            catch (InvalidDataException ex)
            {
                HelperLog.LogWithConsole(string.Format("ReinstallMods error: {0}", ex));
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole(string.Format("ReinstallMods error: {0}", ex));
                if (showUIError)
                {
                    ErrorUI?.Invoke(Lang.Instance.ModInstallError.Trans);
                }
            }
        }

        /// <summary>
        /// Reinstalls every queued mod, then re-unpacks every queued mod pack. Each queue is
        /// cleared after processing so a later InstallUpdate does not repeat the work.
        /// </summary>
        private async Task ReinstallMods()
        {
            foreach (var mod in this.modsNeedReinstall)
            {
                await RunSafeReinstall(mod, true);
            }

            modsNeedReinstall.Clear();

            var packsServie = ServiceProvider.GetInstance().GetModPacksService();
            foreach (var packFile in this.modPacksNeedReinstall)
            {
                await packsServie.UnpackModPackSafe(packFile);
            }

            modPacksNeedReinstall.Clear();
        }

        /// <summary>
        /// Copies the updater binaries to a fixed temp folder, starts the updater with the log
        /// path, this process id, the restart arguments and every processUpdateData entry, then
        /// shuts the application down. Any error is logged, and the app keeps running.
        /// </summary>
        private void UpdateApp()
        {
            try
            {
                string temporaryPath = HelperUpdater.GetOrCreateFixedTempDirectory(HelperLog.Log);
                // An empty temp path is only logged; the copy and start that follow then run with
                // that path.
                if (string.IsNullOrWhiteSpace(temporaryPath))
                {
                    HelperLog.LogWithConsole("UpdateApp wrong fixed temp path");
                }
                // copy updater and depends 
                HelperUpdater.CopyDir(HelperUpdater.GetAppPath(HelperUpdater.NameBinFolder), temporaryPath, null, null, HelperLog.Log);

                // start updater with args
                Process myNewProcess = new Process();
                myNewProcess.StartInfo.FileName = Path.Combine(temporaryPath, HelperUpdater.UpdaterFileName);
                myNewProcess.StartInfo.WorkingDirectory = temporaryPath;
                myNewProcess.StartInfo.UseShellExecute = false;

                // Each argument is one quoted "key, separator, value" token with a space before
                // the closing quote. For example, key K and value V give "KsepV ", where sep
                // stands for ArgsSeparator.
                StringBuilder sb = new StringBuilder()
                    .Append("\"" + HelperUpdater.KeyLogInfo + HelperUpdater.ArgsSeparator + HelperLog.CurrentLogPath + " \"") // log path
                    .Append($" \"{HelperUpdater.KeyProcInfo}{HelperUpdater.ArgsSeparator}{Process.GetCurrentProcess().Id} \"") // current app id 
                ; // args

                string appArgs = GetAppArgs();
                if (!string.IsNullOrEmpty(appArgs))
                {
                    sb.Append(" \"" + HelperUpdater.KeyAppArgs + HelperUpdater.ArgsSeparator + appArgs + " \""); // restarted app args
                }

                // Adds the temp folder, restart flag and install root that DownloadAppUpdate
                // recorded.
                foreach (var kv in this.processUpdateData)
                {
                    sb.Append(" \"" + kv.Key + HelperUpdater.ArgsSeparator + kv.Value + " \"");
                }
                myNewProcess.StartInfo.Arguments = sb.ToString();
                HelperLog.LogWithConsole(myNewProcess.StartInfo.Arguments);
                myNewProcess.Start();
                HelperLog.LogWithConsole("UpdateApp closing");
                // The flag is set before Shutdown so the window's custom close handling is skipped
                // during this exit.
                HookHotReload.window.needSkipCustomClose = true;
                Application.Current?.Shutdown();
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"UpdateApp error: {ex}");
            }
        }

        /// <summary>
        /// Rebuilds the debug-related command-line switches so the restarted app keeps them. For
        /// example, debug mode with the test server enabled and no custom URL gives "--debug
        /// --UseTestServer True ", with bool formatted as "True" and a trailing space. An empty
        /// result means no switches.
        /// </summary>
        private static string GetAppArgs()
        {
            var gameSettings = DebugSettingsFactory.GetSettings();
            StringBuilder argsSB = new StringBuilder();
            if (DebugSettingsFactory.IsDebug)
            {
                argsSB.Append("--debug ");
            }
            if (gameSettings.UseTestServer)
            {
                argsSB.Append($"--UseTestServer {gameSettings.UseTestServer} ");
            }
            if (!string.IsNullOrEmpty(gameSettings.CustomServerUrl))
            {
                argsSB.Append($"--CustomServerUrl {gameSettings.CustomServerUrl} ");
            }
            return argsSB.ToString();
        }

        /// <summary>
        /// Deletes a file if it exists and logs instead of throwing on failure.
        /// </summary>
        private static void SafeDeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"SafeDeleteFile error: {e}");
            }
        }

        /// <summary>
        /// Deletes the two backup archives from the "backup" folder under the app root. A missing
        /// folder is not an error, and failures are only logged.
        /// </summary>
        public static void ClearOldBackups()
        {
            try
            {
                string backupFolder = Path.Combine(assemblyFolder, "backup");
                if (!Directory.Exists(backupFolder))
                {
                    return;
                }
                SafeDeleteFile(Path.Combine(backupFolder, UpdateModel.APP_BACKUP_FILE_NAME));
                SafeDeleteFile(Path.Combine(backupFolder, UpdateModel.APP_BACKUP_WEEK_FILE_NAME));
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"ClearOldBackups error: {e}");
            }
            
        }

        /// <summary>
        /// Unzip downloaded archive, delete archive
        /// </summary>
        private void Unzip(string pathZip, Func<string, bool> isIgnoreDir = null)
        {
            try
            {
                HelperLog.LogWithConsole("zip from " + pathZip);
                var folder = Path.GetDirectoryName(pathZip);
                if (string.IsNullOrWhiteSpace(folder))
                {
                    throw new FileNotFoundException($"unzip get temp {folder}");
                }
                HelperLog.LogWithConsole("unzip to " + folder);
                // ExtractToDirectory throws if an extracted file already exists, which is why each
                // archive is unpacked into its own fresh temp folder.
                ZipFile.ExtractToDirectory(pathZip, folder);
                if (File.Exists(pathZip))
                {
                    HelperUpdater.PrepareFileOrFolderAccess(pathZip, HelperLog.Log);
                    File.Delete(pathZip);
                }

                if (isIgnoreDir != null)
                {
                    var innerDirs = Directory.GetDirectories(folder);
                    foreach (var innerDir in innerDirs)
                    {
                        HelperLog.LogWithConsole(innerDir);
                        var innerDirName = new DirectoryInfo(innerDir).Name;
                        HelperLog.LogWithConsole(innerDirName);
                        if (isIgnoreDir(innerDirName))
                        {
                            HelperLog.LogWithConsole("ignore " + innerDir);
                            HelperUpdater.PrepareFileOrFolderAccess(innerDir, HelperLog.Log);
                            Directory.Delete(innerDir, true);
                        }
                    }
                }
            }
            catch (Exception)
            {
                this.LogUI(Lang.Instance.FailUnzip.Trans);
                throw;
            }
        }

        /// <summary>
        /// Matches folder names case-insensitively and ignores surrounding spaces against the list,
        /// so " Logs" is treated as "logs".
        /// </summary>
        private bool IsIgnoreDir(string name)
        {
            var nameList = new List<string>() {
                HelperUpdater.NameModFolder,
                HelperUpdater.NameSettingsFolder,
                HelperUpdater.NameCacheFolder,
                "logs",
                "backup"
            };
            return nameList.Contains(name.Trim().ToLower());
        }

        /// <summary>
        /// Returns true if any key in the new map is missing from the old one or has a different
        /// value. A key present only in the old map is ignored. Changed and new keys are appended
        /// to updatedFiles when it is given. For example, old {a:1, b:2, c:3} and new {a:1, b:9,
        /// d:4} add "b" and "d" and return true.
        /// </summary>
        internal static bool IsDifferentData(Dictionary<string, string> dictOld, Dictionary<string, string> dictNew, List<string> updatedFiles = null)
        {
            bool different = false;
            
            foreach (KeyValuePair<string, string> kv in dictOld)
            {
                if (dictNew.ContainsKey(kv.Key))
                {
                    var newData = dictNew[kv.Key];
                    if (kv.Value != newData)
                    {
                        HelperLog.LogWithConsole("need update: " + kv.Key + ". Current val " + kv.Value + " != " + newData);
                        updatedFiles?.Add(kv.Key);
                        different = true;
                    }
                }
            }
            foreach (KeyValuePair<string, string> data in dictNew)
            {
                if (!dictOld.ContainsKey(data.Key))
                {
                    HelperLog.LogWithConsole("need update: new item found " + data.Key);
                    updatedFiles?.Add(data.Key);
                    different = true;
                }
            }
            return different;
        }

        /// <summary>
        /// Deletes two leftover app files if present. The names are relative, so they resolve
        /// against the current working directory, and any failure is only logged.
        /// </summary>
        public void DeleteOldAppFiles()
        {
            HelperLog.LogConsole(nameof(DeleteOldAppFiles) + " task");
            try
            {
                foreach (var file in new string[] { "MireZa.exe", "MireZa.exe.config" })
                {
                    if (File.Exists(file))
                    {
                        HelperUpdater.PrepareFileOrFolderAccess(file, HelperLog.Log);
                        File.Delete(file);
                    }
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"{nameof(DeleteOldAppFiles)} {ex}");
            }
        }
    }
}
