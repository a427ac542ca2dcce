/*
 * Applies every Harmony patch attribute in this assembly under one Harmony id. If patching throws,
 * the exception is logged instead of propagating.
 */
namespace valheim_mod.Patchers
{
    using System;
    using HarmonyLib;

    public class MainPatcher
    {
        public static void InitPatch()
        {
            try
            {
                LoggerFactory.Logger.Log($"HelperPatcher init");
                new Harmony("com.Melderio.patch").PatchAll();
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"HelperPatcher error: {e}");
            }
        }
    }
}
