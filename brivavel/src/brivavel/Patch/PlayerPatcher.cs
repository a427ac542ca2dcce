/*
 * Keeps the Player instance seen in Player.Awake so FallDamage can get and set its
 * m_MinFallingHeightToDealDamage field by reflection.
 */
using HarmonyLib;

/// <summary>
/// Harmony class patcher for Player
/// </summary>
namespace brivavel.Patch
{
    [HarmonyPatch(typeof(Player), "Awake")]
    public class PlayerPatcher
    {
        static private Player gamePlayerInstance;

        /// <summary>
        /// Until Awake has run the stored instance is null, and afterwards each access refers to
        /// whichever Player woke last.
        /// </summary>
        public static float FallDamage { get => Traverse.Create(gamePlayerInstance).Field("m_MinFallingHeightToDealDamage").GetValue<float>(); set => Traverse.Create(gamePlayerInstance).Field("m_MinFallingHeightToDealDamage").SetValue(value); }

        public static bool Prefix(ref Player __instance)
        {
            gamePlayerInstance = __instance;
            return true;
        }
    }
}
