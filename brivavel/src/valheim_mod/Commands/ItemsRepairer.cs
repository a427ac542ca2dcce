/*
 * Console command that sets every item in the local player's inventory back to its maximum
 * durability. When the all-players setting is on, it instead broadcasts a routed RPC with no
 * payload.
 */
using System;
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using ModHelperUnity;
using UnityEngine;

namespace valheim_mod.Commands {
    public class ItemsRepairer : IConsoleCommand {
        public string Id => "repair_all";

        public bool Execute(IEnumerable<string> args) {
            if (InteractiveMod.Settings.isAllPlayers) {
                ZRoutedRpc.instance.InvokeRoutedRPC(0, "bft_ItemsRepairer");
            } else {
                RepairAll();
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) {
            return CommandsValidator.IsZeroArgs(args);
        }

        public static void RepairAll() {
            // The null-conditional chain makes the method a no-op when there is no current player
            // or no inventory.
            var allItems = GameProxy.CurrentPlayer?.GetInventory()?.GetAllItems();
            if (allItems != null) {
                foreach (var item in allItems) {
                    // Each item is repaired inside its own try, so one failing item is logged and
                    // the loop still reaches the rest.
                    try {
                        item.m_durability = item.GetMaxDurability();
                    } catch (Exception ex) {
                        LoggerFactory.Logger.Log($"RepairAll item {item?.GetType()?.Name} error: {ex}");
                    }
                }
            }
        }
    }
}
