/*
 * Empties the local character's hands and then slots 0 to 2, dropping each slot through
 * DropItemFromSlotRPC sent to all clients. The drop point starts in front of the torso by the
 * first argument (default 0.6) and rises by the second argument (default 0.5) after each slot, so
 * each item appears at a different height.
 */
using System.Collections.Generic;
using peak_standalone.Commands.Base;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using Photon.Pun;
using UnityEngine;
using ModHelper;

namespace peak_standalone.Commands
{
    internal class DropInvetoryItems : SyncLocalCommand, IInternalStandaloneCommand
    {
        public string Id => "drop_inventory_items";

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);

            var throwDelta = reader.ReadFloat(0.6f);
            var heightDelta = reader.ReadFloat(0.5f);

            // The held item is dropped first with throw power 0.2. Its result is ignored, so with
            // empty hands only a warning is logged and the slot drops still go ahead.
            DropItemInHands.DropItem(0.2f);

            var ch = Character.localCharacter;
            var torsoTransform = GameUtils.GetCharacterBodypart(BodypartType.Torso).transform;
            var currentDropPosition = torsoTransform.position + torsoTransform.forward * throwDelta;
            // Covers slots 0, 1 and 2. With the defaults and a torso at height 1, the drop heights
            // are 1, 1.5 and 2, each 0.6 units forward.
            for (int i = 0; i <= 2; i++)
            {
                ch.photonView.RPC(
                    nameof(CharacterItems.DropItemFromSlotRPC),
                    RpcTarget.All,
                    new object[]
                    {
                        (byte)i,
                        currentDropPosition
                    }
                );
                currentDropPosition += Vector3.up * heightDelta;
            }
            return true;
        }
    }
}
