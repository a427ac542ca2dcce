/*
 * Applies every Harmony patch in this assembly once per process: a static flag skips later calls,
 * and a failure is logged and left unflagged, so the next call tries again.
 */
using System;
using forest_mod.Helpers;
using HarmonyLib;

namespace forest_mod.Services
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
                    var harmony = new Harmony("com.mivoza.patch");
                    harmony.PatchAll();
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
