/*
 * Reads and writes a player's fall damage settings by reaching, through Harmony's Traverse
 * reflection, into two non-public fields of the player's PersonController. Each call looks the
 * field up by name again, and the base damage and the multiplier are set independently.
 */
using HarmonyLib;


namespace brivavel.Helper {
    public static class FallDamageHelper {
        public static void SetFallDamage(Network_Player player, float value) {
            Traverse.Create(player.PersonController).Field("baseFallDamage").SetValue(value);
        }

        public static float GetFallDamage(Network_Player player) {
            return Traverse.Create(player.PersonController).Field("baseFallDamage").GetValue<float>();
        }

        public static void SetFallDamageMultiplier(Network_Player player, float value) {
            Traverse.Create(player.PersonController).Field("fallDamageMultiplier").SetValue(value);
        }

        public static float GetFallDamageMultiplier(Network_Player player) {
            return Traverse.Create(player.PersonController).Field("fallDamageMultiplier").GetValue<float>();
        }
    }
}
