/*
 * Records the RainManager instance from its Awake so RainStartTime reads and writes its
 * m_PeriodStartTime field via Traverse.
 */
using HarmonyLib;

/// <summary>
/// Harmony class patcher for RainManager
/// </summary>
namespace brivavel.Patch
{
    [HarmonyPatch(typeof(RainManager), "Awake")]
    public class RainPatcher
    {
        static private RainManager gameRainManagerInstance;

        public static float RainStartTime { get => Traverse.Create(gameRainManagerInstance).Field("m_PeriodStartTime").GetValue<float>(); set => Traverse.Create(gameRainManagerInstance).Field("m_PeriodStartTime").SetValue(value); }

        /// <summary>
        /// A later Awake replaces the stored instance, and returning true keeps the game's own
        /// Awake running.
        /// </summary>
        public static bool Prefix(ref RainManager __instance)
        {
            gameRainManagerInstance = __instance;
            return true;
        }
    }
}
