/*
 * Loads plugin assemblies listed in a JSON config, sorts the plugins into per-capability lists and
 * runs their async initialisation. Start finds the config folder three directory levels above the
 * data path, reads loading_config.json with a fallback to the executable folder, and loads each
 * listed assembly through Utility.LoadAssembly. InitPlugins then classifies every plugin and
 * awaits all async Init calls. After that Start polls Init.isInitiated once a second and finally
 * asks SocketController for plugin configs. LoadAssetFromPlugin later queries media providers in
 * list order, and the static Instance is set in Awake.
 */
using jalterix;
using System.Collections.Generic;
using UnityEngine;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// One config entry; AssemblyPath is resolved against the config folder and may use backslashes on
/// any platform.
/// </summary>
class PluginConfig
{
    public string AssemblyPath;
}

class PluginLoaderConfig
{
    public List<PluginConfig> Configs { get; set; }
}


public class PluginManager : MonoBehaviour
{
    /// <summary>
    /// Every loaded plugin; Start replaces this list, and InitPlugins rebuilds the typed lists
    /// below from it.
    /// </summary>
    public List<IBasePlugin> pluginList = new List<IBasePlugin>();
    public List<IEventsPlugin> eventsPluginList = new List<IEventsPlugin>();
    public List<ISocketEventsPlugin> socketEventsPluginList = new List<ISocketEventsPlugin>();
    public List<IScriptPlugin> scriptPluginList = new List<IScriptPlugin>();
    public List<ISubtaskReceiverPlugin> subtaskReceiverPluginList = new List<ISubtaskReceiverPlugin>();
    public List<ISubtaskSourcePlugin> subtaskSourcePluginList = new List<ISubtaskSourcePlugin>();
    public List<IMediaProvider> mediaProviderPluginList = new List<IMediaProvider>();
    /// <summary>
    /// Used instead of Application.dataPath when running in the Editor.
    /// </summary>
    public string debugExePath;
    /// <summary>
    /// Lives only from Start until InitPlugins finishes, where it is disposed and set to null.
    /// </summary>
    private CancellationTokenSource tokenSource;
    private CancellationToken token;

    public static PluginManager Instance { get; private set; }

    private string configFolder;

    private string CurrentUnityPath => Application.isEditor ? debugExePath : Application.dataPath;

    private string GetAppRootFolderPath(bool isNeedLog)
    {
        var path = CurrentUnityPath;
        if (isNeedLog)
        {
            Debug.Log("PluginManager executing assembly path " + path);
        }
        // Climbs three levels, e.g. /Root/a/b/Game_Data becomes /Root/a/b, then /Root/a, then
        // /Root.
        for (int i = 0; i < 3; ++i)
        {
            path = Directory.GetParent(path).FullName;
        }
        return path;
    }

    private string GetAppPluginConfigFolderPath()
    {
        return Path.Combine(GetAppRootFolderPath(true), "data", "internal_mods", "unity_plugins");
    }

    private async Task<PluginLoaderConfig> LoadPluginLoaderConfig()
    {
        Debug.Log("PluginManager load configs");
        var configFile = "loading_config.json";
        // configFolder also anchors assembly paths in GetCrossPlatformPath, so switching it to the
        // debug folder below makes those paths resolve there.
        var path = Path.Combine(configFolder, configFile);
        if (!File.Exists(path))
        {
            Debug.LogWarning("PluginManager can't find " + path + ". Try to use debug path");
            var debugFolder = CurrentUnityPath;
            path = Path.Combine(debugFolder, configFile);
            if (!File.Exists(path))
            {
                Debug.LogWarning("PluginManager can't find debug path at " + path);
                // Start treats null as a missing config, logs an error and stops.
                return null;
            }
            else
            {
                configFolder = debugFolder;
            }            
        }
        var configJson = await File.ReadAllTextAsync(path, token);
        // The result or its Configs may be null; Start checks both.
        return JsonConvert.DeserializeObject<PluginLoaderConfig>(configJson);
    }

    private async Task InitPlugins()
    {
        // The field starts non-null, so this only triggers if pluginList was set to null from
        // outside.
        if (pluginList == null)
        {
            Debug.LogWarning("PluginManager InitPlugins skipped (found 0 plugins)");
            return;
        }

        // Snapshot handed to plugin managers; ToList gives each one its own list copy.
        var plugins = pluginList.ToArray();        
        var asyncInitPlugins = new List<IAsyncInitPlugin>();
        // Lists are re-created so a repeated call cannot add duplicates.
        eventsPluginList = new List<IEventsPlugin>();
        socketEventsPluginList = new List<ISocketEventsPlugin>();
        scriptPluginList = new List<IScriptPlugin>();
        subtaskReceiverPluginList = new List<ISubtaskReceiverPlugin>();
        subtaskSourcePluginList = new List<ISubtaskSourcePlugin>();
        mediaProviderPluginList = new List<IMediaProvider>();
        // A plugin that implements several interfaces lands in several lists. An exception skips
        // that plugin's remaining checks, but lists it was already added to keep it.
        foreach (var plugin in pluginList)
        {
            try
            {
                if (plugin is IPluginManager pluginManager)
                {
                    pluginManager.AddLoadedPlugins(plugins.ToList());
                }
                if (plugin is IEventsPlugin eventsPlugin)
                {
                    eventsPluginList.Add(eventsPlugin);
                }
                if (plugin is ISocketEventsPlugin socketEventsPlugin)
                {
                    socketEventsPluginList.Add(socketEventsPlugin);
                }
                if (plugin is IAsyncInitPlugin initPlugin)
                {
                    asyncInitPlugins.Add(initPlugin);
                }
                if (plugin is ISubtaskReceiverPlugin subtaskReceiverPlugin)
                {
                    subtaskReceiverPluginList.Add(subtaskReceiverPlugin);
                }
                if (plugin is ISubtaskSourcePlugin subtaskSourcePlugin)
                {
                    subtaskSourcePluginList.Add(subtaskSourcePlugin);
                }
                if (plugin is IMediaProvider mediaProvider)
                {
                    mediaProviderPluginList.Add(mediaProvider);
                }
                if (plugin is IScriptPlugin scriptPlugin)
                {
                    Debug.Log("PluginManager " + plugin.Id + " adding script");
                    // Host object survives scene loads; the script is attached before the object
                    // is activated.
                    var gameObject = new GameObject();
                    DontDestroyOnLoad(gameObject);                    
                    scriptPlugin.AddScript(gameObject);
                    gameObject.SetActive(true);
                    Debug.Log("PluginManager " + plugin.Id + " adding script is finished");
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"PluginManager id: {plugin.Id}, script unexpected error: {e}");
            }
        }
        var tasks = new List<Task>();
        foreach (var plugin in asyncInitPlugins)
        {
            // Scheduled on the Unity synchronization context so Init runs on the main thread.
            // StartNew with an async lambda returns the outer task, so it is unwrapped to let
            // WhenAll wait for each Init to complete.
            tasks.Add(Task.Factory.StartNew(async () =>
            {
                // Errors are caught per plugin, so one failing Init does not fault WhenAll or stop
                // the others.
                try
                {
                    Debug.Log("PluginManager initiating " + plugin.Id);
                    await plugin.Init(token);
                    Debug.Log("PluginManager initiating " + plugin.Id + " is finished");
                }
                catch (Exception e)
                {
                    Debug.LogError($"PluginManager id {plugin.Id} initiating unexpected error: {e}");
                }
            }, token, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext()).Unwrap());
        }        
        // The token source is released only after every Init has finished.
        await Task.WhenAll(tasks);
        tokenSource.Dispose();
        tokenSource = null;
    }

    /// <summary>
    /// Null or empty input is returned unchanged. For example, plugins\a.dll becomes plugins/a.dll
    /// on Unix and is joined to configFolder; Path.Combine keeps an absolute path as given.
    /// </summary>
    private string GetCrossPlatformPath(string path)
    {
        if (string.IsNullOrEmpty(path))            
        {
            return path;
        }
        var sanitizedPath = path.Replace('\\', Path.DirectorySeparatorChar);
        return Path.Combine(configFolder, sanitizedPath);
    }

    private void Awake()
    {
        // Set in Awake so other components can reach it from their own Start.
        Instance = this;
    }

    /// <summary>
    /// Async void, so errors are caught and logged here. A caught error still reaches the socket
    /// request at the end, but the early return on a missing config skips it.
    /// </summary>
    private async void Start()
    {        
        Debug.Log("PluginManager Start");
        try
        {
            // Null on the first run; cancels a previous load if Start runs again.
            if (tokenSource != null)
            {
                tokenSource.Cancel();
            }
            tokenSource = new CancellationTokenSource();
            token = tokenSource.Token;
            configFolder = GetAppPluginConfigFolderPath();
            var pluginLoaderConfig = await LoadPluginLoaderConfig();
            if (pluginLoaderConfig?.Configs == null)
            {
                Debug.LogError("PluginManager can't load plugin loader config");
                return;
            }
            Debug.Log($"PluginManager found {pluginLoaderConfig.Configs.Count} plugins config");
            pluginList = new List<IBasePlugin>();
            foreach (var config in pluginLoaderConfig.Configs)
            {
                try
                {
                    // A null entry or a failing load is logged by the catch below, and the loop
                    // moves on to the next entry.
                    var path = GetCrossPlatformPath(config?.AssemblyPath);
                    var plugins = Utility.LoadAssembly(path, token);
                    // A null result counts as zero and only logs a warning.
                    var count = plugins?.Count ?? 0;
                    var logMessage = $"PluginManager found {count} valid plugins from assembly {path}";
                    if (count > 0)
                    {
                        pluginList.AddRange(plugins);
                        Debug.Log(logMessage);
                    }
                    else
                    {
                        Debug.LogWarning(logMessage);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"PluginManager can't load {config?.AssemblyPath} {e}");
                }
            }
            await InitPlugins();
            // Waits for Init's delayed setup, checking once a second.
            while (!Init.isInitiated)
            {
                await Task.Delay(1000);
                Debug.Log("PluginManager waiting intiating window");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"PluginManager unexpected error: {e}");
        }
        if (SocketController.Instance != null)
        {
            SocketController.Instance.RequestPluginConfigs();
        }
    }

    /// <summary>
    /// Returns the first non-null asset from a provider that reports the path, trying providers in
    /// list order, or null if none does.
    /// </summary>
    public T LoadAssetFromPlugin<T>(string path) where T : class
    {        
        foreach (var plugin in mediaProviderPluginList)
        {
            if (plugin.ContainsAsset(path))
            {                
                var asset = plugin.LoadAsset<T>(path);
                if (asset != null)
                {
                    DefaultLibLoggerFactory.Logger.LogDebug($"plugin {plugin.Id} loaded asset: {path}");
                    return asset;
                }
            }
        }
        DefaultLibLoggerFactory.Logger.LogDebug("[WARNING] asset not found: " + path);
        return null;
    }
}
