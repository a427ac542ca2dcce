/*
 * Applies every Harmony patch in this assembly, at most once, guarded by a static flag.
 */
using System;
using System.Reflection;
using HarmonyLib;
using ModHelper;

namespace REPO_standalone.Patchers;

public static class MainPatcher
{
    private static bool isPatched;

    public static void InitPatch()
    {
        if (isPatched)
        {
            return;
        }

        // The flag is set before patching, so a failed PatchAll is only logged and later calls
        // will not retry it.
        isPatched = true;
        try
        {
            Utils.logger.Log("MainPatcher init");
            Harmony harmony = new Harmony("com.Melderio.patch");
            harmony.PatchAll(Assembly.GetExecutingAssembly());
        }
        catch (Exception e)
        {
            Utils.logger.LogError($"MainPatcher error: {e}");
        }
    }
}
