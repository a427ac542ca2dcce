/*
 * Console command that sets off an "oozebomb_explosion" at a player. It uses a payload-less routed
 * RPC when all players are targeted and otherwise spawns directly at the local player.
 */
using System;
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace valheim_mod.Commands {
    public class PoisonStatusEffect : IConsoleCommand {
        const string constID = "status_effect_poison";

        public string Id => constID;

        public bool Execute(IEnumerable<string> args) {
            if (InteractiveMod.Settings.isAllPlayers) {
                ZRoutedRpc.instance.InvokeRoutedRPC(0, "bft_PoisonStatusEffect");
            } else {
                AddPoisonEffect(GameProxy.CurrentPlayer);
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) {
            return CommandsValidator.IsZeroArgs(args);
        }

        /// <summary>
        /// The explosion spawns at the player's feet position. Exceptions, such as the one a null
        /// player raises, are logged and swallowed.
        /// </summary>
        public static void AddPoisonEffect(Player player) {
            try {
                GameProxy.SpawnProjectile(player.transform.position, "oozebomb_explosion");
            } catch (Exception ex) {
                LoggerFactory.Logger.Log($"AddPoison error: {ex}");
            }
        }
    }
}
