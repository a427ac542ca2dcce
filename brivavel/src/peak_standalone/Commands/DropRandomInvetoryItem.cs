/*
 * Picks one non-empty slot among 0 to 2 at random and drops its item in front of the torso through
 * DropItemFromSlotRPC sent to all clients. If that slot is the one being held, the held item is
 * dropped first through DropItemInHands. An empty inventory only logs and still returns true. The
 * single argument is the forward offset, default 0.6.
 */
using System.Collections.Generic;
using System.Linq;
using peak_standalone.Commands.Base;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using Photon.Pun;
using ModHelper.Loggers;
using ModHelper;
using Zorro.Core;
using UnityEngine;

namespace peak_standalone.Commands
{
    internal class DropRandomInvetoryItem : SyncLocalCommand, IInternalStandaloneCommand
    {
        public string Id => "drop_random_inventory_item";

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            var throwDelta = reader.ReadFloat(0.6f);

            var ch = Character.localCharacter;
            // Range(0, 3) yields slots 0, 1 and 2; null slots are filtered out along with empty
            // ones.
            var availableItemSlots = Enumerable
                .Range(0, 3)
                .Select(i => ch.player.GetItemSlot((byte)i))
                .Where(slot => slot != null && !slot.IsEmpty())
                .ToList();
            if (availableItemSlots.Count == 0)
            {
                Utils.logger.LogInfo("Inventory items not found.");
                return true;
            }

            // Uses the slot's own itemSlotID, not its index in the list. For example, with slots 0
            // and 2 filled the list has two entries, and the id is 0 or 2.
            byte availableItemSlotId = RandomUtils.GetRandomItemFromList(availableItemSlots).itemSlotID;
            Utils.logger.LogInfo($"target slot: {availableItemSlotId}");

            Optionable<byte> currentSelectedSlot = ch.refs.items.currentSelectedSlot;
            // IsSome is checked before Value is read.
            if ((currentSelectedSlot.IsSome) &&
                (currentSelectedSlot.Value == availableItemSlotId))
            {
                DropItemInHands.DropItem(0.2f);
            }

            var torsoTransform = GameUtils.GetCharacterBodypart(BodypartType.Torso).transform;
            var dropPosition = torsoTransform.position + torsoTransform.forward * throwDelta;
            ch.photonView.RPC(
                nameof(CharacterItems.DropItemFromSlotRPC),
                RpcTarget.All,
                new object[]
                {
                    availableItemSlotId,
                    dropPosition
                }
            );
            return true;
        }
    }
}
