/*
 * Drops the item held by the local character by sending DropItemRpc to all clients with the throw
 * power, slot, position, velocity, rotation and slot data, then resets the throw charge and
 * unequips. DropItem is static so that other commands can call it directly.
 */
using System.Collections.Generic;
using peak_standalone.Commands.Base;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using Photon.Pun;
using Zorro.Core;
using UnityEngine;
using ModHelper.Loggers;

namespace peak_standalone.Commands
{
    internal class DropItemInHands : SyncLocalCommand, IInternalStandaloneCommand
    {
        public string Id => "drop_item_in_hands";

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            var throwPower = reader.ReadFloat(0.0f);

            return DropItem(throwPower);
        }

        /// <summary>
        /// Returns false with a warning when no slot is selected or nothing is held, and true
        /// otherwise. The held item's transform and rigidbody are read into the RPC arguments
        /// before EquipSlot(None) unequips it.
        /// </summary>
        public static bool DropItem(float throwPower)
        {

            var ch = Character.localCharacter;
            var items = ch.refs.items;
            if (items.currentSelectedSlot.IsNone ||
                ch.data.currentItem == null)
            {
                Utils.logger.LogWarn("DropItemInHands can't drop an item. Hands slot is empty.");
                return false;
            }

            byte currentSelectedSlot = items.currentSelectedSlot.Value;

            var itemSlot = ch.player.GetItemSlot(currentSelectedSlot);

            // The item is released 0.2 units below its current position and keeps its current
            // linear velocity and rotation.
            ch.photonView.RPC(
                nameof(CharacterItems.DropItemRpc),
                RpcTarget.All,
                new object[]
                {
                    throwPower,
                    currentSelectedSlot,
                    ch.data.currentItem.transform.position + Vector3.down * 0.2f,
                    ch.data.currentItem.rig.linearVelocity,
                    ch.data.currentItem.transform.rotation,
                    itemSlot.data
                }
            );

            items.throwChargeLevel = 0f;
            items.EquipSlot(Optionable<byte>.None);

            return true;
        }
    }
}
