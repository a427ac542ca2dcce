/*
 * Bootstraps the mod under BepInEx: Awake points the shared base folder at the plugin's own
 * directory, clears the log, then attaches an InteractiveMod component that stays disabled. The
 * plugin then forwards its own Start, Update and OnDestroy calls to that instance.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using ModHelper;
using ModHelper.Interfaces;

namespace valheim_mod;

[BepInPlugin(pluginGuid, pluginName, pluginVersion)]
public class BepInExPlugin : BaseUnityPlugin
{
    #region mod properties

    private ManualLogSource loggerHook;
    public const string pluginGuid = "telvidex.chaostricks";
    public const string pluginName = "Chaos Tricks";
    public const string pluginVersion = "2.3.1";
    #endregion

    public void Awake()
    {
        loggerHook = Logger;

        try
        {
            // The folder containing the loaded plugin assembly.
            UtilitySettings.BaseFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            LoggerFactory.Logger.LogClear();
        }
        catch (Exception e)
        {
            // Setup errors are only logged, so the component below is still created.
            loggerHook?.LogError(e);
        }

        InteractiveMod.instance = gameObject.AddComponent<InteractiveMod>();
        // Unity skips Update on disabled components, so these calls run once per frame, through
        // the forwarding below.
        InteractiveMod.instance.enabled = false; // the plugin calls its Start and Update

        Logger.LogInfo("plugin init finished");
    }

    public void OnDestroy()
    {
        // The null check covers the case where Awake never assigned the instance.
        InteractiveMod.instance?.OnDestroy();
    }

    public void Start()
    {
        InteractiveMod.instance?.Start();
    }

    public void Update()
    {
        InteractiveMod.instance?.Update();
    }
}
