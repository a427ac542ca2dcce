/*
 * Applies the assembly's Harmony patches once per process, even when a recreated mod object calls
 * InitPatch again.
 */
using System;
using HarmonyLib;
using forest_server_mod.Helpers;

namespace forest_server_mod.Services
{
    internal class MainPatcher
    {
        private static bool isPatched;

        public static void InitPatch()
        {
            try
            {
                if (!isPatched)
                {
                    LoggerFactory.Logger.Log("HelperPatcher init");
                    new Harmony("com.telvidex.patch").PatchAll();
                    // The flag is set only after PatchAll succeeds, so an exception leaves it
                    // false and a later call tries again.
                    isPatched = true;
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log($"HelperPatcher error: {ex}");
            }
        }
    }
}
