/*
 * After TreeHealth.DamageTree runs, makes the damaged tree fall at once by calling
 * DoFallTreeExplosion while the static needToQucikCutTree flag is set; errors are logged and never
 * reach the game.
 */
using HarmonyLib;
using System;
using forest_mod.Helpers;

namespace forest_mod.Pacthers
{
    [HarmonyPatch(typeof(TreeHealth))]
    [HarmonyPatch("DamageTree")]
    internal class DamageTreePatcher
    {
        public static bool needToQucikCutTree = false;

        [HarmonyPostfix]
        private static void Postfix(TreeHealth __instance)
        {
            try
            {
                if (needToQucikCutTree)
                {
                    __instance.DoFallTreeExplosion();
                }
            }
            catch (Exception ex)
            {
                WriteLogsEverywhere.Log($"CharacterPatcher FixedUpdate Prefix error: {ex}");
            }
        }
    }
}
