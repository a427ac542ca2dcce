/*
 * Manages an external alert window app. It loads alert definitions from a JSON file into a map
 * keyed by id, and it starts, tracks and closes a single alert process. Two semaphores split the
 * state: locker guards the alert map that GetAlertData reads, and processLocker lets only one
 * async launch or close run at a time. OpenAlertApp closes earlier instances, forces windowed mode
 * in the registry, launches the executable and then finds the new process by name. That process is
 * kept for the window handle, title and close calls, and disposal or finalization kills it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using HelperIO;
using InteractiveGameClientWPF.Extension;
using Newtonsoft.Json;
using UnitySharedTools.Data;
using Microsoft.Win32;
using ProcessUtility;

namespace InteractiveGameClientWPF.Service;

public class AlertWindowManager : IAlertWindowManager, IDisposable
{
    protected const string UNITY_ALERT_PROC_NAME = "ChaosTricksAlerts";
    protected const string UNITY_ALERT_APP_NAME = UNITY_ALERT_PROC_NAME + ".exe";
    public static string AbsoluteAlertDataFolder { get; } = HelperUpdater.GetAppPath(HelperUpdater.NameDataFolder, "window_alerts");
    public static string AbsoluteAlertAppFolder { get; } = HelperUpdater.GetAppPath(HelperUpdater.ThirdPartyToolsFolderName, UNITY_ALERT_PROC_NAME);
    public static string AbsoluteAlertExeAppPath { get; } = Path.Combine(AbsoluteAlertAppFolder, UNITY_ALERT_APP_NAME);
    protected string alertsSettingsPath;
    protected string debugAlertsSettingsPath;
    protected bool isDebug;
    /// <summary>
    /// InitAlerts holds this for the whole load, so readers never see a half-filled map.
    /// </summary>
    protected SemaphoreSlim locker = new(1, 1);
    protected SemaphoreSlim processLocker = new(1, 1);
    protected bool isProcessQueueStarted = false;
    protected Process currentAlertProcess = null;
    /// <summary>
    /// True whenever a process is tracked, even one that has already exited; ProcessExists also
    /// requires HasExited to be false.
    /// </summary>
    protected bool IsProcessWasCreated => currentAlertProcess != null;
    public bool ProcessExists => currentAlertProcess != null && !currentAlertProcess.HasExited;
    protected Dictionary<string, AlertData> alerts = new();

    public AlertWindowManager(bool isDebug)
    {
        alertsSettingsPath = Path.Combine(AbsoluteAlertDataFolder, "alerts.json");
        debugAlertsSettingsPath = Path.Combine(AbsoluteAlertDataFolder, "debug_alerts.json");
        // InitAlerts is not awaited, but SemaphoreSlim.WaitAsync completes synchronously on a free
        // semaphore. The lock is therefore taken before the constructor returns, and any later
        // GetAlertData call waits until loading ends.
        InitAlerts().FireAndForgetSafeAsync(HelperLog.LogWithConsole);
        this.isDebug = isDebug;
    }
    
    /// <summary>
    /// Resolves against the current working directory. If Path.GetFullPath throws, for example on a
    /// null or malformed path, the error is logged and the input comes back unchanged.
    /// </summary>
    protected string GetFullPath(string s)
    {
        try
        {
            return Path.GetFullPath(s);
        }
        catch (Exception e)
        {
            HelperLog.LogWithConsole($"GetFullPath for {s}, error: {e}");
            return s;
        }
    }

    /// <summary>
    /// Rewrites the video, sound and image paths of an alert to absolute form in place; absent
    /// media parts and a null alert are skipped.
    /// </summary>
    protected void FixAlertDataPath(AlertData alert)
    {
        if (alert == null)
            return;
        if (alert.FileVideoData != null)
        {
            alert.FileVideoData.Path = GetFullPath(alert.FileVideoData.Path);
        }

        if (alert.FileSoundData != null)
        {
            alert.FileSoundData.Path = GetFullPath(alert.FileSoundData.Path);
        }

        if (alert.FileImageData != null)
        {
            alert.FileImageData.Path = GetFullPath(alert.FileImageData.Path);
        }
    }

    protected async Task InitAlerts()
    {
        await locker.WaitAsync();
        try
        {
            string path = alertsSettingsPath;
            // When the debug file exists it replaces the normal file entirely; the two are not
            // merged.
            if (File.Exists(debugAlertsSettingsPath))
            {
                path = debugAlertsSettingsPath;
            }
            using var sr = new StreamReader(path);
            var content = await sr.ReadToEndAsync();
            alerts = JsonConvert.DeserializeObject<Dictionary<string, AlertData>>(content);
            if (alerts == null)
            {
                alerts = new Dictionary<string, AlertData>();
            }
            List<string> invalidIds = new List<string>();
            // Each key is copied into its alert's Id. Entries whose JSON value was null are
            // collected and replaced after the loop.
            foreach (var item in alerts)
            {
                if (item.Value == null)
                {
                    invalidIds.Add(item.Key);
                    continue;
                }
                item.Value.Id = item.Key;
                FixAlertDataPath(item.Value);
            }

            foreach (var id in invalidIds)
            {
                // Example: {"a": null} yields alerts["a"] with Id "a" and no media, so a lookup of
                // that key returns an object rather than null.
                alerts[id] = new AlertData()
                {
                    Id = id
                };
            }
        }
        catch (Exception e)
        {
            // A missing file or malformed JSON leaves an empty map instead of a partial one.
            alerts = new Dictionary<string, AlertData>();
            HelperLog.LogWithConsole($"AlertWindowManager InitAlerts error: {e}");
        }
        finally
        {
            locker.Release();
        }
    }

    public async Task DebugForceInit()
    {
        await InitAlerts();
    }


    /// <summary>
    /// Переключаем приложение ChaosTricksAlerts в оконный режим
    /// </summary>
    private void FixAlertAppRegistry()
    {
        try
        {
            // Opened writable; a missing key gives null and nothing changes.
            var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\BFT\ChaosTricksAlerts", true);
            if (key != null)
            {
                var names = key.GetValueNames();
                foreach (var name in names)
                {
                    if (name != null && name.Contains("Screenmanager Fullscreen mode"))
                    {
                        try
                        {
                            var value = key.GetValue(name);
                            // Only values that read back as int are touched, and each write has
                            // its own try, so one failure doesn't stop the rest.
                            if (value != null && value is int valueInt)
                            {
                                // 0 - fullscreen, 1 - window
                                if (valueInt != 1)
                                {
                                    key.SetValue(name, 1);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            HelperLog.LogWithConsole($"FixAlertAppRegistry write to key {name} error: {e}");
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            HelperLog.LogWithConsole($"FixAlertAppRegistry error: {e}");
        }
    }

    public async Task OpenAlertApp(bool useAdminRights, bool showInTaskbar, bool showWelcomeUI)
    {
        await processLocker.WaitAsync();
        try
        {
            // First the tracked instance is closed, with 2000 passed to the close helper. Then
            // every remaining process with the same name is closed, so only the instance launched
            // below is left.
            if (IsProcessWasCreated)
            {
                await ProcessService.SafeCloseProcess(currentAlertProcess, 2000, HelperLog.LogWithConsole);
                currentAlertProcess = null;
            }

            await ProcessService.CloseProcessesAsync(UNITY_ALERT_PROC_NAME, HelperLog.LogWithConsole);

            FixAlertAppRegistry();

            // Example: version "2.0" with showInTaskbar true and showWelcomeUI false gives the
            // version flag, then "2.0", then " -show_taskbar_icon".
            string args = $"-chaos_tricks_app {AppSettingsProvider.GetInstance().AppVersion}";
            if (showInTaskbar)
            {
                args += " -show_taskbar_icon";
            }
            if (showWelcomeUI)
            {
                args += " -show_welcome_ui";
            }
            HelperLog.LogWithConsole($"unity params {args}, admin {useAdminRights}");
            if (useAdminRights)
            {
                var process = new ProcessStartInfo()
                {
                    FileName = AbsoluteAlertExeAppPath,
                    WorkingDirectory = AbsoluteAlertAppFolder,
                    Arguments = args,
                    UseShellExecute = false
                };
                


                UserHelper.RunAsApp(process);
            }
            else
            {
                UserHelper.RunAsUser(AbsoluteAlertExeAppPath, args, AbsoluteAlertAppFolder);    
            }
            

            // The launch helpers return nothing that is used, so the process is looked up by name
            // with 10000 as the wait limit. A null result throws below; currentAlertProcess stays
            // null and the finally still releases processLocker.
            var process2 = await ProcessService.WaitRunProcess(UNITY_ALERT_PROC_NAME, 10000, HelperLog.LogWithConsole);
            currentAlertProcess = process2;
            if (currentAlertProcess == null)
            {
                throw new Exception("Can't run alert app");
            }
        }
        finally
        {
            processLocker.Release();
        }
    }

    /// <summary>
    /// Closes only the tracked process; other instances with the same name keep running.
    /// </summary>
    public async Task CloseAlertApp()
    {
        await processLocker.WaitAsync();
        try
        {
            if (IsProcessWasCreated)
            {
                await ProcessService.SafeCloseProcess(currentAlertProcess, 2000, HelperLog.LogWithConsole);
                currentAlertProcess = null;
            }
        }
        finally
        {
            processLocker.Release();
        }
    }

    /// <summary>
    /// Doesn't wait on processLocker. CloseMainWindow returns false when the process has no main
    /// window, and the process is then killed. The field is cleared in the finally even if Kill
    /// throws or the process had already exited.
    /// </summary>
    public void CloseAlertApp_Sync()
    {
        if (IsProcessWasCreated)
        {
            try
            {
                if (currentAlertProcess.HasExited)
                {
                    return;
                }
                if (!currentAlertProcess.CloseMainWindow())
                {
                    currentAlertProcess.Kill();
                }
            }
            finally
            {
                currentAlertProcess = null;
            }
        }
    }

    /// <summary>
    /// Blank ids return at once without the lock. Blank or unknown ids get a fresh empty AlertData
    /// that isn't stored. A known id returns the stored instance, so any change made to it is seen
    /// by later callers.
    /// </summary>
    public async Task<AlertData> GetAlertData(string id)
    {
        if (string.IsNullOrWhiteSpace( id ))
        {
            return new AlertData();
        }
        await locker.WaitAsync();
        try
        {
            if (alerts == null || !alerts.ContainsKey(id))
                return new AlertData();
            return alerts[id];
        }
        finally
        {
            locker.Release();
        }
    }

    /// <summary>
    /// IntPtr.Zero when nothing is tracked; GetAppWindowTitle likewise gives "".
    /// </summary>
    public nint GetAppWindowHandle()
    {
        if (currentAlertProcess == null)
        {
            return IntPtr.Zero;
        }

        return currentAlertProcess.MainWindowHandle;
    }

    public string GetAppWindowTitle()
    {
        if (currentAlertProcess == null)
        {
            return "";
        }

        return currentAlertProcess.MainWindowTitle;
    }
    
    /// <summary>
    /// Set on the first Dispose call, so the kill runs at most once, whichever of Dispose or the
    /// finalizer comes first.
    /// </summary>
    private bool isDisposed;
    /// <param name="isDisposing">
    /// True - release Managed and Native res, finalization ignored
    /// False - call from finalizer, release only Native res, Managed can be released incorrect! Collected by finalize only next or current call!!!
    /// </param>
    protected virtual void Dispose(bool isDisposing)
    {
        // Getting two finalize event in dispose isn't good. Checked for false.
        if (!isDisposed)
        {
            isDisposed = true;
            // Runs for both isDisposing values, and is passed currentAlertProcess even when it is
            // null.
            ProcessService.SafeKillProcess(currentAlertProcess, HelperLog.LogWithConsole);
        }
    }

    ~AlertWindowManager()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
