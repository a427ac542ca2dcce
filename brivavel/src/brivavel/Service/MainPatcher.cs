/*
 * Applies every Harmony patch class in this assembly once. isPatched is set only after PatchAll
 * succeeds, so a failed attempt is logged and a later call tries again.
 */
using System;
using brivavel.Helper;
using Steamworks;

using ModHelper.Interfaces;

namespace brivavel.Service {
    /// <summary>
    /// Центровка моментов патча
    /// </summary>
    internal class MainPatcher {
        private static bool isPatched;

        public static void InitPatch() {
            try {
                if(isPatched) {
                    return;
                }
                LoggerFactory.Logger.Log("HelperPatcher init");
                new HarmonyLib.Harmony("com.telvidex.patch").PatchAll();
                isPatched = true;
            }
            catch(Exception ex) {
                LoggerFactory.Logger.Log($"HelperPatcher error: {ex}");
            }
        }
    }
}
