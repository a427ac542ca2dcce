/*
 * Harmony postfix that scales the result of InputManager.GetMouseY by
 * ChaosInputManager.mouseSpeedCoeffY. A coefficient of 1 leaves input unchanged.
 */
using HarmonyLib;
using ModHelper;
using ModHelperUnity;
using REPO_standalone.Wrappers;
using UnityEngine;

namespace REPO_standalone.Patchers;

[HarmonyPatch(typeof(InputManager), "GetMouseY")]
public class InputManager_MouseY_Patcher
{
    public static void Postfix(ref float __result)
    {
        __result *= ChaosInputManager.mouseSpeedCoeffY;
    }
}
