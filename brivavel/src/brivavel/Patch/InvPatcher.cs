/*
 * Captures the PlayerInventory each time its Update runs, without altering it, so BackpackEquipped
 * can read that instance's non-public backpack flag by reflection.
 */
using HarmonyLib;
using Steamworks;

namespace brivavel.Patch {
    [HarmonyPatch(typeof(PlayerInventory), "Update")]
    public class InvPatcher {

        private static PlayerInventory gamePlayerInventoryInstance;

        public static bool BackpackEquipped {
            get {
                return Traverse.Create(gamePlayerInventoryInstance).Field("backpackEquipped").GetValue<bool>();
            }
        }

        public static bool Prefix(ref PlayerInventory __instance) {
            gamePlayerInventoryInstance = __instance;
            return true;
        }
    }
}
