/*
 * Logs a line when the Player being destroyed is the local player; other players pass through
 * silently.
 */
namespace valheim_mod.Patchers
{
    using HarmonyLib;

    [HarmonyPatch(typeof(Player))]
    [HarmonyPatch("OnDestroy")]
    public class LocalPlayerOnDestroyPatcher
    {
        public static void Prefix(Player __instance)
        {
            Player player = __instance;
            if (player == null || Player.m_localPlayer != player)
                return;
            LoggerFactory.Logger.Log($"Player OnDestroy prefix");
        }
    }
}
