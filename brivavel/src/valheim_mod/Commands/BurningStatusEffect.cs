/*
 * Console command that sets off a fire nova at a player. When the shared all-players setting is
 * on, it broadcasts a routed RPC with no payload to peer id 0; otherwise it spawns the effect on
 * the local player at once.
 */
using System;
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace valheim_mod.Commands {
    public class BurningStatusEffect : IConsoleCommand {
        const string constID = "status_effect_burning";

        public string Id => constID;

        public bool Execute(IEnumerable<string> args) {
            if (InteractiveMod.Settings.isAllPlayers) {
                ZRoutedRpc.instance.InvokeRoutedRPC(0, "bft_BurningStatusEffect");
            } else {
                AddBurningEffect(GameProxy.CurrentPlayer);
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) {
            return CommandsValidator.IsZeroArgs(args);
        }

        /// <summary>
        /// Spawns the "aoe_nova" prefab exactly at the player's feet position. Any exception,
        /// including the one a null player raises on transform, is logged and swallowed.
        /// </summary>
        public static void AddBurningEffect(Player player) {
            try {
                GameProxy.SpawnProjectile(player.transform.position, "aoe_nova");
            } catch (Exception ex) {
                LoggerFactory.Logger.Log($"AddBurning error: {ex}");
            }
        }
    }
}
