/*
 * When the Game object is destroyed, logs and calls InteractiveMod.ReinitMod. Any exception is
 * caught and logged, so it never stops Game.OnDestroy from running.
 */
namespace valheim_mod.Patchers
{
    using System;
    using HarmonyLib;

    [HarmonyPatch(typeof(Game))]
    [HarmonyPatch("OnDestroy")]
    public class LocalGameOnDestroyPatcher
    {
        public static void Prefix(Game __instance)
        {
            if (__instance == null)
                return;
            try
            {
                LoggerFactory.Logger.Log($"Game OnDestroy prefix");
                InteractiveMod.ReinitMod();
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"Game OnDestroy prefix error: {e}");
            }
        }
    }
}
