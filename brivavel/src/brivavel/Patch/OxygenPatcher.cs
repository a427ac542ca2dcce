/*
 * Captures the Stat_Oxygen instance each time its Update runs, leaving Update unchanged. It
 * exposes that instance's non-public oxygenLostPerSecond for reading and writing by reflection; a
 * write affects only the last captured instance.
 */
using HarmonyLib;
using Steamworks;

namespace brivavel.Patch {
    [HarmonyPatch(typeof(Stat_Oxygen), "Update")]
    public class OxygenPatcher {

        private static Stat_Oxygen gameStatOxygennstance;

        public static float OxygenLostPerSecond {
            get {
                return Traverse.Create(gameStatOxygennstance).Field("oxygenLostPerSecond").GetValue<float>();
            }
            set {
                Traverse.Create(gameStatOxygennstance).Field("oxygenLostPerSecond").SetValue(value);
            }
        }

        public static bool Prefix(ref Stat_Oxygen __instance) {
            gameStatOxygennstance = __instance;
            return true;
        }
    }
}
