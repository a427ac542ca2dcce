/*
 * Captures the FPPController instance when its Awake runs, so JumpSpeed can read and write its
 * m_JumpSpeed field through Harmony's Traverse.
 */
using HarmonyLib;

/// <summary>
/// Harmony class patcher for FPPController
/// </summary>
namespace brivavel.Patch
{
    [HarmonyPatch(typeof(FPPController), "Awake")]
    public class JumpPatcher
    {
        static private FPPController gameFPPControllerInstance;

        public static float JumpSpeed { get => Traverse.Create(gameFPPControllerInstance).Field("m_JumpSpeed").GetValue<float>(); set => Traverse.Create(gameFPPControllerInstance).Field("m_JumpSpeed").SetValue(value); }

        public static bool Prefix(ref FPPController __instance)
        {
            gameFPPControllerInstance = __instance;
            // Returning true lets the original Awake run after the capture.
            return true;
        }
    }
}
