/*
 * Applies every Harmony patch in this assembly, such as the chat prefix, at most once per process.
 */
using HarmonyLib;
using ModHelper;
using System;
using System.Reflection;

namespace brivavel.Patchers
{
    public static class MainPatcher
    {
        private static bool isPatched = false;

        public static void InitPatch()
        {
            if (isPatched)
            {
                return;
            }
            // The flag is set before patching, so a failed attempt is only logged and never
            // retried on a later call.
            isPatched = true;
            
            try
            {
                Utils.logger.Log($"MainPatcher init");
                var harmony = new Harmony("com.Melderio.patch");
                harmony.PatchAll(Assembly.GetExecutingAssembly());
            }
            catch (Exception ex)
            {
                Utils.logger.LogError($"MainPatcher error: {ex}");
            }
        }
    }
}
