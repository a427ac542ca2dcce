/*
 * Applies every Harmony patch in this assembly once, such as the Character.Awake postfix, and logs
 * any failure instead of throwing.
 */
using HarmonyLib;
using System;
using System.Reflection;

namespace peak_standalone.Patchers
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
            // The flag is set before patching, so a failed attempt is not retried by later calls.
            isPatched = true;

            try
            {
                Utils.logger.Log("MainPatcher init");

                var harmony = new Harmony("com.Melderio.patch");
                harmony.PatchAll(Assembly.GetExecutingAssembly());
            }
            catch (Exception e)
            {
                Utils.logger.LogError($"MainPatcher error: {e}");
            }
        }
    }
}
