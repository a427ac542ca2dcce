/*
 * Hooks the game's chat RPC handler with a Harmony prefix, so chat lines carrying this mod's
 * network data are taken out before the game handles them.
 */
using System;
using HarmonyLib;
using brivavel.Services;

namespace brivavel.Patchers
{
    class ChatPatcher
    {
        [HarmonyPatch(typeof(TextChatManager), "UserCode_RpcMessage__String__PlayerInfo")]
        public static class TextChatManagerPatch
        {
            [HarmonyPrefix]
            public static bool Prefix(
                string message, PlayerInfo sender)
            {
                try
                {
                    // Harmony skips the original method when a prefix returns false, so messages
                    // that HandleChatMessage recognises never reach the game's chat handler.
                    return !ChaosModNetwork.HandleChatMessage(message, sender);
                }
                catch(Exception ex)
                {
                    Utils.logger.LogError($"TextChatManagerPatch unexpecter error: {ex}");
                    // An exception also skips the original handler.
                    return false;
                }
            }
        }
    }
}
