/*
 * Holds one game's settings, stored as JSON in the app's settings folder under the game's name,
 * and installs or removes a mod in a chosen game folder. Install unpacks the zip for the selected
 * mod version into a temp folder and copies it over the install path, renaming files it would
 * replace to .bak. It records the installed and backed-up paths in SettingsData, then downloads
 * and unpacks the third-party tools listed for that version. Uninstall deletes the recorded files
 * and renames the backups back. Virtual members let game-specific subclasses replace validation,
 * tool preparation, event lookup and launching. When the object is built with shouldLoadSettings
 * false, SettingsData stays unset until Load is called.
 */
using EventsIO;
using EventsIO.Interfaces;
using HelperIO;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Service.SMM;
using InteractiveGameClientWPF.Utility;
using Newtonsoft.Json;
using StreamerConfigUtility.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Feature
{
  public class GameSettingsModel : ISettings, IGameInfo
  {
    public static string ModNameEx = ".zip";
    protected string name;
    private string guideURL;
    private string directGameLaunchArgs;
    /// <summary>
    /// Suffix for renamed originals. Uninstall removes exactly this many characters from each
    /// backup path to get the original name back.
    /// </summary>
    protected const string backupExtension = ".bak";

    public Settings SettingsData { get; protected set; }
    public AlertParametersModel AlertParametersModel { get; set; }

    public virtual IEventSender EventSender { get; set; }
    /// <summary>
    /// Depends only on a non-blank InstallPath. Install sets it at the very end and Uninstall
    /// clears it.
    /// </summary>
    public virtual bool IsInstalled => !string.IsNullOrWhiteSpace(this.SettingsData.InstallPath);
    public virtual bool HideInstallingPath { get; }
    public virtual bool HideInstallingButton { get; }
    public virtual List<BaseModExtraInstallButtonVM> ExtraMods { get; set; } = new List<BaseModExtraInstallButtonVM>();
    /// <summary>
    /// The null-conditional makes a null list compare as false, not throw.
    /// </summary>
    public bool NeedExtraMods => ExtraMods?.Count > 0;
    public virtual List<string> SystemInstallingNames { get; set; } = new List<string>();
    public string InstallFolderByExeTargetFileName { get; set; }
    public bool UseExeFileToSelectInstallFolder { get; set; }
    public bool NeedFindInstallingPath { get; set; }
    public bool IgnoreLocalModInstalling { get; set; }
    public virtual bool ShowOpenGuideOnInstallingPage { get; set; }
    public virtual Dictionary<string, List<ThirdPartyToolSetupInfo>> ThirdPartyTools { get; set; } = null;

    public HelperIO.GameNames NameEnum { get; private set; } = GameNames.is_empty;

    public string GameID => this.Name;
    /// <summary>
    /// For example, Name "Foo" with SelectedModVersion "2" gives "Foo2.zip". This is the file
    /// GetModZipPath looks for in the mod folder.
    /// </summary>
    public virtual string ModFileName => this.Name + this.SettingsData.SelectedModVersion + ModNameEx;

    public bool IsInDeveloping { get; set; }
    public virtual bool IsRunnable { get; set; }
    public virtual string GuideURL
    {
      get => !string.IsNullOrWhiteSpace(this.guideURL) ? guideURL : "";
      set => guideURL = value;
    }
    public string Name
    {
      // A null name reads and stores as Tools.Error, so the name used for the settings file is
      // never null.
      get => this.name ?? Tools.Error;
      private set => this.name = value ?? Tools.Error;
    }

    public string DirectGameLaunchArgs
    {
      get => !string.IsNullOrWhiteSpace(this.directGameLaunchArgs) ? directGameLaunchArgs : "";
      set => directGameLaunchArgs = value;
    }

    /// <summary>
    /// Load failures are logged instead of thrown, so a bad settings file never stops construction.
    /// </summary>
    public GameSettingsModel(GameNames name, bool shouldLoadSettings = true)
    {
      Name = name.ToString();
      NameEnum = name;
      HelperLog.LogConsole("GameSettingsModel name=" + Name);

      if (!shouldLoadSettings)
        return;
      try
      {
        Load();
      }
      catch (Exception e)
      {
        HelperLog.LogWithConsole($"GameSettingsModel {Name} load error: {e}");
      }
    }
    public virtual Settings GetCommonGameSettings()
    {
        return SettingsData;
    }
    public virtual IEventsGenerator GetEventsGenerator()
    {
      return new EventsGenerator();
    }

    public virtual IEventSender GetEventSender()
    {
      return EventSender;
    }
    /// <summary>
    /// Writes indented JSON to &lt;settings folder&gt;/&lt;Name&gt;.json and creates the folder
    /// first. It is generic so a subclass can store a derived settings type in the same file.
    /// Errors are only logged, so callers cannot tell that a save failed.
    /// </summary>
    protected void Save<T>(T settingsData)
    {
      try
      {
        var dir = HelperUpdater.GetAppPath(HelperUpdater.NameSettingsFolder);
        var path = Path.Combine(dir, Name + ".json");
        HelperUpdater.CreateDirectory(dir, HelperLog.Log);
        var output = JsonConvert.SerializeObject(settingsData, Formatting.Indented);
        using (var sw = new StreamWriter(path))
        {
          sw.Write(output);
        }
      }
      catch (Exception e)
      {
        HelperLog.LogWithConsole($"GameSettingsModel ${Name} save error: {e}");
      }
    }

    public virtual void Save()
    {
      Save(SettingsData);
    }

    /// <summary>
    /// Reads the same file Save writes. A missing file quietly gives default. Any other failure is
    /// logged and also gives default, so callers must check for null.
    /// </summary>
    protected T Load<T>()
    {
      try
      {
        using (var sr = new StreamReader(HelperUpdater.GetAppPath(
                 HelperUpdater.NameSettingsFolder, Name + ".json")))
        {
          return JsonConvert.DeserializeObject<T>(sr.ReadToEnd());
        }
      }
      catch (Exception e)
      {
        if (!(e is FileNotFoundException))
          HelperLog.LogWithConsole($"GameSettingsModel ${Name} load error: {e}");
        return default;
      }
    }

    /// <summary>
    /// When nothing could be read, default Settings are created and written at once, so the file
    /// exists on the next start.
    /// </summary>
    public virtual void Load()
    {
      SettingsData = Load<Settings>();
      if (SettingsData == null)
      {
        SettingsData = new Settings();
        Save();
      }
    }

    protected bool IsValidDirectory(string installPath)
    {
      return (!string.IsNullOrWhiteSpace(installPath))
              && Directory.Exists(installPath);
    }

    /// <summary>
    /// The base check only requires an existing, non-blank directory. On failure errorUI gets the
    /// localized wrong-folder text followed by the game's display name.
    /// </summary>
    public virtual bool IsValidInstall(string installPath, Action<string> errorUI = null)
    {
      HelperLog.LogWithConsole($"check install {installPath}");
      bool ret = IsValidDirectory(installPath);
      if (ret)
      {
        return true;
      }
      else
      {
        errorUI?.Invoke($"{Lang.Instance.ModInstallErrorWrongFolder.Trans}{GameNamesMethods.GetPrettyName(NameEnum)}.");
        return false;
      }
    }

    /// <summary>
    /// Uses the same check as the main mod unless a subclass overrides it.
    /// </summary>
    public virtual bool IsValidInstallThirdParty(string installPath, Action<string> errorUI = null)
    {
      return IsValidInstall(installPath, errorUI);
    }

    /// <summary>
    /// Looks up the tool's entry in the current update settings. With no entry it returns error and
    /// downloads nothing. The local function writes the response to tool.ModToolZipPath, and
    /// FileMode.Create overwrites any older archive there.
    /// </summary>
    public virtual async Task<HelperUpdater.DownloadState> DownloadThirdPartyModTool(ThirdPartyToolSetupInfo tool)
    {
      async Task WriteStreamToFile(Stream stream)
      {
        using (var fs = new FileStream(tool.ModToolZipPath, FileMode.Create, FileAccess.Write))
        {
          await HelperUpdater.StreamToFileAsync(stream, fs, HelperLog.Log);
        }
      }

      var info = await UpdateSettingsFactory.GetOrDownloadActualUpdateSettings();
      var thirtPartyToolVersion = info?.GetThirdPartyToolVersionData(tool.Id);
      if (thirtPartyToolVersion == null)
      {
        return HelperUpdater.DownloadState.error;
      }

      HelperLog.LogWithConsole("try to download");
      return await HelperUpdater.DownloadFile(
        thirtPartyToolVersion.URL,
        WriteStreamToFile,
        HelperLog.Log);
    }

    /// <summary>
    /// Hook that returns the folder whose contents are copied into the game. The base returns the
    /// extracted folder unchanged. A null result makes UnzipThirdPartyModTool throw.
    /// </summary>
    public virtual string PrepareThirdPartyToolFiles(string id, string tmpToolDir)
    {
      return tmpToolDir;
    }

    /// <summary>
    /// Extracts into a randomly named subfolder of the tool temp folder, so leftovers from earlier
    /// runs do not mix in. The finally block deletes that subfolder whether or not the copy worked.
    /// Each copied destination path is added to InstalledFilesPath so Uninstall removes tool files
    /// too.
    /// </summary>
    public virtual async Task UnzipThirdPartyModTool(ThirdPartyToolSetupInfo tool, string installPath, Action<string> errorUI = null)
    {
      var sourceZipPath = tool.ModToolZipPath;

      var tempDir = HelperUpdater.GetAppPath(ThirdPartyToolSetupInfo.ModToolBaseFolderPath, "temp");
      var baseTempDir = tempDir;
      tempDir = Path.Combine(tempDir, Path.GetRandomFileName());

      try
      {
        try
        {
          HelperUpdater.CreateDirectory(baseTempDir);
          HelperUpdater.CreateDirectory(tempDir);
          // avoid AccessViolationException
          HelperUpdater.PrepareFileOrFolderAccess(baseTempDir, HelperLog.Log);
          HelperUpdater.PrepareFileOrFolderAccess(sourceZipPath, HelperLog.Log);

          // Only .zip and .7z are handled. Any other extension logs and returns before copying,
          // but the finally block still cleans up.
          if (tool.FileExt == ".zip")
          {
            await Task.Run(() =>
            {
              ZipFile.ExtractToDirectory(sourceZipPath, tempDir);
            });
          }
          else if (tool.FileExt == ".7z")
          {
            await Zip7.Unzip7(sourceZipPath, tempDir);
          }
          else
          {
            HelperLog.LogWithConsole("UnzipThirdPartyTool error: unsupport file format");
            return;
          }
        }
        catch (Exception)
        {
          HelperLog.LogWithConsole("UnzipThirdPartyTool unexpected error, sourceZipPath " + sourceZipPath
            + ", tempDir " + tempDir);
          // Rethrown after logging the paths, so InstallThirdPartyModTools' catch turns it into a
          // failed result.
          throw;
        }

        var preparedDir = PrepareThirdPartyToolFiles(tool.Id, tempDir) 
          ?? throw new Exception("UnzipThirdPartyTool can't find prepared dir with mod files");
        string src = preparedDir,
              dst = installPath;

        // The copy runs on a pool thread, and the callback appends to the shared
        // InstalledFilesPath list from there.
        await Task.Run(() =>
        {
          HelperUpdater.CopyDirUnsafe(src, dst, null, null, HelperLog.Log, HelperLog.Log, (string s, string dest)
            => SettingsData.InstalledFilesPath.Add(dest));
        });
      }
      finally
      {
        try
        {
          Directory.Delete(tempDir, true);
        }
        catch (Exception e)
        {
          HelperLog.LogWithConsole($"can't delete temp folder at {tempDir}, error: {e}");
        }
      }
    }

    /// <summary>
    /// The caller reads the tuple as (files valid, tool applies). No entry in the current settings
    /// gives (true, false), and the tool is skipped. A stored version equal to the current one
    /// gives valid only if the archive is on disk. Anything else, for example stored "1.0" against
    /// current "1.1" or nothing stored, gives (false, true), which forces a download.
    /// </summary>
    public virtual async Task<(bool result, bool needUpdate)> IsToolFilesActual(ThirdPartyToolSetupInfo tool)
    {
      IUpdateSettings actualSettings = await Service.UpdateSettingsFactory.GetOrDownloadActualUpdateSettings();
      ThirdPartyToolVersion actualVersionInfo = actualSettings?.GetThirdPartyToolVersionData(tool.Id);
      if (actualVersionInfo == null)
      {
        return (true, false);
      }

      ThirdPartyToolVersion storedVersionInfo = (await Service.UpdateSettingsFactory.GetStoredUpdateSettings())?.GetThirdPartyToolVersionData(tool.Id);
      if ((storedVersionInfo != null) && (storedVersionInfo.Version == actualVersionInfo.Version))
      {
        return (tool.IsZipFileExist(), true);
      }

      return (false, true);
    }

    /// <summary>
    /// Returns true when nothing is listed for this mod version. It throws InvalidDataException
    /// when the folder fails validation. It returns false when any tool throws, which stops the
    /// remaining tools, or when no listed tool applies to this game.
    /// </summary>
    public virtual async Task<bool> InstallThirdPartyModTools(string version, string installPath, Action<string> errorUI = null)
    {
      HelperLog.LogWithConsole("exec InstallThirdPartyTools");
      if ((ThirdPartyTools == null) || (ThirdPartyTools.Count == 0) || !ThirdPartyTools.ContainsKey(version))
      {
        return true;
      }

      if (!IsValidInstallThirdParty(installPath, errorUI))
        throw new InvalidDataException();

      List<ThirdPartyToolSetupInfo> tools = ThirdPartyTools[version];
      if ((tools == null) || (tools.Count == 0))
      {
        return true;
      }

      // Read once here, so the version recorded after a download is taken from these settings.
      IUpdateSettings actualSettings = await UpdateSettingsFactory.GetOrDownloadActualUpdateSettings();

      bool isToolFound = false;
      foreach (var tool in tools)
      {
        try
        {
          var (isToolValid, isForGame) = await IsToolFilesActual(tool);
          if (!isForGame)
          {
            continue;
          }
          isToolFound = true;

          if (!isToolValid)
          {
            HelperUpdater.DownloadState result = await DownloadThirdPartyModTool(tool);
            // A failed download is reported and the loop moves to the next tool. The tool still
            // counts as found, so this alone does not make the result false.
            if (result == HelperUpdater.DownloadState.error)
            {
              HelperLog.LogWithConsole("InstallThirdPartyTools error: can't download file for tool " + tool.Id + " " + tool.FullFileName);
              errorUI?.Invoke(Lang.Instance.GetFailExternalModInstallingText(tool.DisplayedName, tool.Site));
              continue;
            }
            else if (result == HelperUpdater.DownloadState.finished)
            {
              // The version is stored only when the archive really exists. Otherwise the stored
              // and current versions differ, and the next run downloads again.
              if (tool.IsZipFileExist())
              {
                ThirdPartyToolVersion actualVersionInfo = actualSettings?.GetThirdPartyToolVersionData(tool.Id);
                await UpdateSettingsFactory.UpdateStoredToolVersion(tool.Id, actualVersionInfo);
                await UpdateSettingsFactory.SaveStoredUpdateSettings();
              }
              else
              {
                HelperLog.LogWithConsole("InstallThirdPartyTools error: can't find file for tool " + tool.Id + " " + tool.FullFileName);
                if (tool.IsChaosPlugin || string.IsNullOrEmpty(tool.Site))
                {
                  errorUI?.Invoke(Lang.Instance.PluginNotFoundSecurityIssue.Trans);
                }
                else
                {
                  errorUI?.Invoke(Lang.Instance.GetFailExternalModInstallingText(tool.DisplayedName, tool.Site));
                }
              }
            }

          }
          string pathForInstalling = installPath;
          // Chaos plugins go into a subfolder named after the tool Id, not straight into the game
          // folder.
          if (tool.IsChaosPlugin)
          {
            pathForInstalling = Path.Combine(pathForInstalling, tool.Id);
          }
          await UnzipThirdPartyModTool(tool, pathForInstalling, errorUI);
        }
        catch (Exception e)
        {
          HelperLog.LogWithConsole($"process {tool.Id} {tool.FullFileName} error: {e}");
          errorUI?.Invoke(Lang.Instance.GetFailExternalModInstallingText(tool.DisplayedName, tool.Site));
          return false;  // can't process mod
        }
      }

      if (!isToolFound)
      {
        HelperLog.LogWithConsole("process tools for " + this.GameID + " error, can't find tool in web info");
        errorUI?.Invoke(Lang.Instance.ModToolsInstallError.Trans);
        return false;  // no tool found for selected mod
      }

      return true;
    }

    /// <summary>
    /// Combines the app's mod folder with ModFileName, so the file name changes with
    /// SelectedModVersion.
    /// </summary>
    public string GetModZipPath()
    {
      return Path.Combine(HelperUpdater.GetAppPath(HelperUpdater.NameModFolder), ModFileName);
    }

    /// <summary>
    /// The metric is sent before any checks, so a rejected attempt is still counted. Calling this
    /// while already installed, or with an invalid folder, throws InvalidDataException.
    /// </summary>
    public virtual async Task Install(string installPath, Action<string> errorUI = null)
    {
      string selectedModVersion = this.GetCommonGameSettings().SelectedModVersion;
      ServiceSMM.SendTryInstallMod(this.NameEnum, selectedModVersion);

      HelperLog.LogWithConsole("exec Install");
      if (IsInstalled
            || !IsValidInstall(installPath, errorUI))
        throw new InvalidDataException();

      // With IgnoreLocalModInstalling set, only the third-party tools are installed and
      // InstalledFilesPath is not replaced.
      if (!IgnoreLocalModInstalling)
      {
        var modPath = HelperUpdater.GetAppPath(HelperUpdater.NameModFolder);
        var source = GetModZipPath();
        var tmpDir = HelperUpdater.GetTempDirectory(err: HelperLog.Log);
        HelperUpdater.CreateDirectory(modPath, HelperLog.Log);

        try
        {
          try
          {
            // avoid AccessViolationException
            HelperUpdater.PrepareFileOrFolderAccess(tmpDir, HelperLog.Log);
            HelperUpdater.PrepareFileOrFolderAccess(source, HelperLog.Log);
            ZipFile.ExtractToDirectory(source, tmpDir);
          }
          catch (Exception e)
          {
            HelperLog.LogWithConsole(e.ToString());
            errorUI?.Invoke(Lang.Instance.FailUnzip.Trans);
            throw;
          }

          try
          {
            HelperUpdater.CopyDirUnsafe(
              tmpDir, installPath,
              null, null,
              HelperLog.Log, HelperLog.Log,
              (string s, string target) =>
              {
                // If the callback finds an existing target with no .bak beside it, it renames the
                // target to the .bak name and records it. An existing .bak is left alone, so
                // installing again does not overwrite the saved original. For example,
                // game/data.pak becomes game/data.pak.bak.
                string backupTarget = $"{target}{backupExtension}";
                // check if need backup
                if (File.Exists(target) && !File.Exists(backupTarget))
                {
                  HelperLog.LogWithConsole("make backup for " + target);
                  HelperUpdater.PrepareFileOrFolderAccess(target, HelperLog.Log);
                  File.Move(target, backupTarget);
                  SettingsData.BackupedFilesPath.Add(backupTarget);
                }
              });
          }
          catch (Exception e)
          {
            HelperLog.LogWithConsole(e.ToString());
            throw;
          }

          // The list is replaced by mapping each extracted path from tmpDir to installPath; for
          // example, tmp/Data/x.dll becomes install/Data/x.dll. This must happen before
          // InstallThirdPartyModTools, which appends tool files to the same list.
          var filesIter = HelperUpdater.GetFilesIterAll(tmpDir,
            log: HelperLog.Log, err: HelperLog.Log);
          SettingsData.InstalledFilesPath = filesIter
            .Select(s => s.Replace(tmpDir, installPath))
            .ToList();
          
          ServiceSMM.SendModInstalled(this.NameEnum);
        }
        finally
        {
          try
          {
            Directory.Delete(tmpDir, true);
          }
          catch (Exception e)
          {
            HelperLog.LogWithConsole($"can't delete temp folder at {tmpDir}, error: {e}");
          }
        }
      }
      HelperUpdater.CreateDirectory(HelperUpdater.GetAppPath(HelperUpdater.ThirdPartyModToolsFolderName), HelperLog.Log);
      // A failed tool install rolls back only when there is no local mod. Uninstall is then called
      // without metrics to remove whatever tool files were recorded. With a local mod,
      // installation still finishes and InstallPath is set.
      if (!await InstallThirdPartyModTools(this.SettingsData.SelectedModVersion, installPath, errorUI)
        && IgnoreLocalModInstalling)
      {
        Uninstall(null, false);
        return;
      }
      // Set last, so IsInstalled becomes true only after everything above has run. Any old events
      // file is then removed.
      SettingsData.InstallPath = installPath;
      DeleteEventsFile();
    }

    /// <summary>
    /// Only acts when EventSender is a FileSender, whose output path depends on the current
    /// settings. Errors are logged and never thrown.
    /// </summary>
    public void DeleteEventsFile()
    {
      var filePath = String.Empty;
      try
      {
        if (EventSender is FileSender eventSender)
        {
          filePath = eventSender.GetEventOutPath(SettingsData);
          if (File.Exists(filePath))
          {
            HelperUpdater.PrepareFileOrFolderAccess(filePath, HelperLog.Log);
            File.Delete(filePath);
          }
        }
      }
      catch (Exception e)
      {
        HelperLog.LogWithConsole($"can't delete event filer at {filePath}, error: {e}");
      }
    }

    /// <summary>
    /// Each file is deleted and each backup renamed back on its own. A failure is reported through
    /// errorUI and the loop continues. The lists and InstallPath are then cleared regardless, so
    /// entries that failed are no longer tracked.
    /// </summary>
    public virtual void Uninstall(Action<string> errorUI = null, bool runMetric = true)
    {
      if (runMetric)
      {
        ServiceSMM.SendTryUninstallMod(this.NameEnum);
      }

      if (SettingsData.InstalledFilesPath != null)
      {
        DeleteEventsFile();
        foreach (var f in SettingsData.InstalledFilesPath)
        {
          try
          {
            if (File.Exists(f))
            {
              HelperLog.LogDebug("delete " + f);
              // avoid AccessViolationException
              HelperUpdater.PrepareFileOrFolderAccess(f, HelperLog.Log);
              File.Delete(f);
            }
          }
          catch (Exception e)
          {
            HelperLog.LogWithConsole(e.ToString());
            errorUI?.Invoke(Lang.Instance.DeleteFileError.Trans + ": " + f);
          }
        }
      }

      if (SettingsData.BackupedFilesPath != null)
      {
        foreach (var b in SettingsData.BackupedFilesPath)
        {
          try
          {
            if (File.Exists(b))
            {
              // avoid AccessViolationException
              HelperUpdater.PrepareFileOrFolderAccess(b, HelperLog.Log);
              // Removes the backup suffix: "data.pak.bak" (12 characters) minus 4 gives
              // "data.pak".
              File.Move(b, b.SafeSubstring(0, b.Length - backupExtension.Length));
            }
          }
          catch (Exception e)
          {
            HelperLog.LogWithConsole(e.ToString());
            errorUI?.Invoke(Lang.Instance.RenameFileError.Trans + ": " + b);
          }
        }
      }

      SettingsData.InstalledFilesPath = new List<string>();
      SettingsData.BackupedFilesPath = new List<string>();
      SettingsData.InstallPath = string.Empty;

      if (runMetric)
      {
        ServiceSMM.SendModUninstalled(this.NameEnum);
      }
    }

    /// <summary>
    /// The base only logs. A subclass has to override this to actually start the game.
    /// </summary>
    public virtual void RunGame(Action<string> errorUI)
    {
      HelperLog.LogWithConsole("run game for " + name + " not implemented");
    }

    /// <summary>
    /// Asks the costs-preset service for the custom preset, or the default one, matching this game,
    /// the selected mode and the stored preset id.
    /// </summary>
    public virtual IGameConfig GetSelectedPreset()
    {
      string presetId = SettingsData.SelectedCostsPreset;
      return ServiceProvider.GetInstance().GetCostsPresetService()
        .GetGameCustomOrDefaultPreset(GameID, GetSelectedModeId(), presetId);
    }

    /// <summary>
    /// Values below zero count as disabled and are dropped unless useDisabledEvents is true. For
    /// example, ("x", -1) is excluded and ("y", 0) is kept. The optional predicate removes further
    /// items.
    /// </summary>
    protected virtual IEnumerable<KeyValuePair<string, int>> InternalGetBitsEventItems(string eventCategory, 
      bool useDisabledEvents, Func<KeyValuePair<string, int>, bool> isIgnoredEvent = null)
    {
      return GetSelectedPreset()
        .GetEvents(eventCategory).Where(item => (useDisabledEvents || item.Value >= 0) 
        && (isIgnoredEvent == null || !isIgnoredEvent(item)));
    }

    public virtual KeyValuePair<string, int>[] GetBitsEventItems(string eventCategory, 
      bool useDisabledEvents, Func<KeyValuePair<string, int>, bool> isIgnoreEvent = null)
    {
      try
      {
        // ToArray makes the lazy Where run inside the try, so errors during the preset lookup or
        // the filtering become an empty array.
        return InternalGetBitsEventItems(eventCategory, useDisabledEvents, isIgnoreEvent).ToArray();
      }
      catch (Exception e)
      {
        HelperLog.LogWithConsole($"GetBitsEventItems for {eventCategory}, warning: {e}");
        return Array.Empty<KeyValuePair<string, int>>();
      }
    }

    /// <summary>
    /// The base supports no constructed events and no modes. GetSelectedModeId therefore returns an
    /// empty id for the preset lookup, and events have no commands or notify text.
    /// </summary>
    public virtual bool UseConstructEvents()
    {
      return false;
    }
    public virtual bool SupportsModes()
    {
      return false;
    }

    public virtual string GetSelectedModeId()
    {
      return "";
    }

    public virtual string[] GetEventCommands(string eventId)
    {
      return Array.Empty<string>();
    }

    public virtual string GetEventNotifyText(string eventId)
    {
      return "";
    }
  }
}
