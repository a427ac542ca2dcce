/*
 * Host-only command that randomly redistributes inventories among the living players. Execute and
 * ExecuteHostAction do nothing on non-master clients. On the master they schedule af through a
 * one-second timer task. af snapshots each alive player's item slots, backpack slot and temporary
 * slot as InventorySyncData and shuffles the list with RandomUtils.ShuffleForceRandom. It writes
 * entry i into player i's slots and broadcasts SyncInventoryRPC so every client applies the same
 * state.
 */
using ModHelper;
using ModHelper.Interfaces;
using peak_standalone.Commands.Interfaces;
using System.Collections.Generic;
using System;
using peak_standalone.Services;
using System.Linq;
using Photon.Pun;
using Zorro.Core.Serizalization;

namespace peak_standalone.Commands
{
    internal class ShufflePlayersInventory : IInternalStandaloneCommand, IHostNetworkCommand
    {
        public string Id => "shuffle_players_inv";
        public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

        public bool Execute(IEnumerable<string> args)
        {
            // Runs the same host path with no target; ExecuteHostAction does not use
            // targetCharacter.
            return ExecuteHostAction(args, null);
        }

        public bool ExecuteHostAction(IEnumerable<string> args, Character targetCharacter)
        {
            // Only the master client performs the shuffle. Other clients report success without
            // doing anything.
            if (!PhotonNetwork.IsMasterClient)
            {
                return true;
            }

            ServiceProvider.inst.scheduleManager.NewTimerTask(new()
            {
                id = Id,
                durationInSec = 1,
                finishAction = af,
            }, false);

            return true;
        }

        void af()
        {
            List<Character> players = GameUtils.AlivePlayers.ToList();

            // Shuffling needs at least two living players; with one or none there is nothing to
            // exchange.
            if (players.Count <= 1)
            {
                Utils.logger.LogWarn($"{Id} can't shuffle inventory, other players doesn't found");
                return;
            }

            // Each snapshot is built before any slot is overwritten, so every player receives a
            // complete copy of someone's original inventory.
            var inventories = RandomUtils.ShuffleForceRandom(players.Select(p => new InventorySyncData(p.player.itemSlots, p.player.backpackSlot, p.player.tempFullSlot)));
            Utils.logger.LogInfo($"{Id} found {players.Count} players and {inventories.Count} inventories");

            // Writing by index requires exactly one inventory per player; on a mismatch the whole
            // shuffle is skipped.
            if (inventories.Count != players.Count)
            {
                Utils.logger.LogError($"{Id} wrong arr sizes");
                return;
            }

            for (int i = 0; i < players.Count; i++)
            {
                // Each player is handled in their own try block, so one failure is logged and the
                // remaining players are still updated.
                try
                {
                    Character p = players[i];
                    InventorySyncData data = inventories[i];

                    var len = p.player.itemSlots.Length;
                    // data.slots is indexed with the receiving player's slot count, so each
                    // snapshot must have at least that many slots.
                    for (int j = 0; j < len; j++)
                    {
                        ItemDatabase.TryGetItem(data.slots[j].ItemID, out Item item);
                        p.player.itemSlots[j].SetItem(item, data.slots[j].Data);
                    }

                    p.player.backpackSlot.backpackType = (BackpackSlot.BackpackType)data.backpackType;
                    ItemDatabase.TryGetItem(data.backpackSlot.ItemID, out Item item2);
                    p.player.backpackSlot.SetItem(item2, data.backpackInstanceData);

                    ItemDatabase.TryGetItem(data.tempSlot.ItemID, out Item item3);
                    p.player.tempFullSlot.SetItem(item3, data.tempSlot.Data);

                    // The slots are set on the host first. Then the serialized snapshot goes to
                    // all clients, so the host and the others end with the same inventory.
                    p.player.photonView.RPC("SyncInventoryRPC", RpcTarget.All, IBinarySerializable.ToManagedArray(data), true);
                }
                catch (Exception e)
                {
                    Utils.logger.LogError($"{Id} shuffle index {i} error: {e}");
                }
            }
        }
    }
}
