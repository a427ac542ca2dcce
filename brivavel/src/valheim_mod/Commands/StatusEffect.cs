/*
 * Console command that applies a status effect by name to a player, either locally or through a
 * routed RPC carrying the argument. The argument may list several effect names separated by '|',
 * and validation requires every one to exist in ObjectDB. GameProxy.SelectByTier then picks one
 * name for the given player, and that effect is applied by its stable hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace valheim_mod.Commands {
    public class StatusEffect : IConsoleCommand {
        const string constID = "status_effect";

        public string Id => constID;

        public bool Execute(IEnumerable<string> args) {
            var names = CommandsArgsReader.ReadString(args?.GetEnumerator(), "");
            if (InteractiveMod.Settings.isAllPlayers) {
                ZPackage package = new ZPackage();
                package.Write(names);
                ZRoutedRpc.instance.InvokeRoutedRPC(0, "bft_StatusEffect", package);
            } else {
                AddStatusEffect(GameProxy.CurrentPlayer, names);
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) {
            // Looks the effect up by GetStableHashCode, the same hash that AddStatusEffect passes
            // to the player's SEMan.
            bool isEffectExists(string name) => ObjectDB.instance != null && ObjectDB.instance.GetStatusEffect(name.GetStableHashCode());
            // For example, "Burning|Poison" passes only if both names are found. A string without
            // '|' is split into just itself.
            bool isEffectsExists(string names) => ObjectDB.instance != null && names.Split('|').All(isEffectExists);
            return CommandsValidator.IsValidString(args?.GetEnumerator(), isEffectsExists, false);
        }

        static int GetStatusEffectHashByName(String name) => name.GetStableHashCode();
        public static void AddStatusEffect(Player player, string names) {
            try {
                // Exceptions from selection or from applying the effect, such as a null player,
                // are logged and swallowed.
                string name = GameProxy.SelectByTier(names, player);
                LoggerFactory.Logger.Log($"try to apply effect {name} to player");
                player.GetSEMan().AddStatusEffect(GetStatusEffectHashByName(name), true, 0, 0f, -1);
            } catch (Exception ex) {
                LoggerFactory.Logger.Log($"AddStatusEffect error: {ex}");
            }
        }
    }
}
