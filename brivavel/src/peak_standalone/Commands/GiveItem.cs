/*
 * Spawns a random item from a '|'-separated list next to a target character and asks that
 * character to pick it up. It runs only while connected to Photon, and non-master clients return
 * true without spawning, so only the master client spawns. Execute targets the local character,
 * and NeedSendToOthers reports the setting that asks for the spawn to apply to all players.
 */
using System.Collections.Generic;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using ModHelper;
using Photon.Pun;
using UnityEngine;

namespace peak_standalone.Commands
{
    internal class GiveItem : IInternalStandaloneCommand, IHostNetworkCommand, INetworkSyncCommand
    {
        public string Id => "give_item";
        public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

        public bool Execute(IEnumerable<string> args)
        {
            return ExecuteHostAction(args, Character.localCharacter);
        }

        public bool ExecuteHostAction(IEnumerable<string> args, Character targetCharacter)
        {
            // Not connected returns false, while a connected non-master client returns true.
            if (!PhotonNetwork.IsConnected)
            {
                return false;
            }

            if (!PhotonNetwork.IsMasterClient)
            {
                return true;
            }

            var reader = ArgsReaderFactory.NewReader(args);
            // All arguments are joined with spaces and then split on '|', so a name can contain
            // spaces. For example, the arguments "A" and "B|C" join to "A B|C", which splits into
            // "A B" and "C".
            var itemListText = reader.ReadAllAsSingleString(" ", "");
            var itemList = reader.ParseList(itemListText, "|");
            if ((itemList == null) || (itemList.Length == 0))
            {
                Utils.logger.LogWarn("GiveItem found empty item list");
            }

            var ch = targetCharacter;
            var resultItemName = RandomUtils.GetRandomItemFromList(itemList);
            // The prefab path is "0_Items/" plus the chosen name, and the item spawns one unit
            // above the character's head.
            PhotonNetwork
                .Instantiate("0_Items/" + resultItemName, ch.Head + Vector3.up, Quaternion.identity, 0)
                .GetComponent<Item>()
                .RequestPickup(ch.GetComponent<PhotonView>());
            return true;
        }

        public bool NeedSendToOthers()
        {
            return SettingsManager.Data.applySpawnItemsToAll;
        }
    }
}
