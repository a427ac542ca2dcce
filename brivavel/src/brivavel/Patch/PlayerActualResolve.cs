/*
 * Postfix on PlayerController's ActualResolve getter that adds the saved resolve difference.
 */
using HarmonyLib;
using UnityEngine;
using brivavel.Helper;

namespace brivavel.Patch
{
    [HarmonyPatch(typeof(PlayerController), "ActualResolve", MethodType.Getter)]
    public class PlayerActualResolve
    {
        private static float Postfix(float result)
        {
            var resolveDiff = SettingsFactory.Data.GetCurrentSavedResolve();
            // The clamp floors the value at result, so 50 with a difference of -10 stays 50.
            return Mathf.Clamp(result + resolveDiff, result, float.MaxValue);
        }
    }
}
