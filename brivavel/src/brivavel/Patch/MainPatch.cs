/*
 * Applies the assembly's Harmony patches once and logs a failure instead of throwing it.
 */
using System;
using HarmonyLib;
using ModHelper;
using brivavel.Helper;

namespace brivavel.Patch
{
    public class MainPatch
    {
        private static bool isPatched;

        public static void InitPatch()
        {
            try
            {
                if (!isPatched)
                {
                    LoggerFactory.Logger.Log("MainPatch init");
                    
                    var harmony = new Harmony("com.Melderio.patch");
                    harmony.PatchAll();

                    // The flag is set only after PatchAll returns, so a failed attempt leaves it
                    // false and a later call tries again.
                    isPatched = true;
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"MainPatch error: {e}");
            }
        }
    }
}
