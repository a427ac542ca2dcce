/*
 * Drops the item in slot 3 of the local character by sending DropItemFromSlotRPC to all clients,
 * at a point in front of the torso. The optional argument pushes that point forward along the
 * torso's facing; the default of 0 drops it at the torso's position.
 */
using System.Collections.Generic;
using peak_standalone.Commands.Base;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using Photon.Pun;
using UnityEngine;

namespace peak_standalone.Commands
{
    internal class DropBackpack : SyncLocalCommand, IInternalStandaloneCommand
    {
        public string Id => "drop_backpack";

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            var throwDelta = reader.ReadFloat(0f);
            var torsoTransform = GameUtils.GetCharacterBodypart(BodypartType.Torso).transform;
            // For example, a throwDelta of 2 places the drop point 2 units along torso.forward
            // from the torso's position.
            var dropPosition = torsoTransform.position + torsoTransform.forward * throwDelta;
            Character.localCharacter.photonView.RPC(
                nameof(CharacterItems.DropItemFromSlotRPC),
                RpcTarget.All,
                new object[]
                {
                    (byte)3,
                    dropPosition
                }
            );
            return true;
        }
    }
}
