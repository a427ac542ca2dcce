/*
 * Changes the local player's oxygen stat by a random amount and broadcasts the new value so other
 * players' copies of this player follow. Execute reads an operation and a range, picks the amount,
 * applies it and sends a sync message. ReceiveSyncMessage, registered as the network handler in
 * the constructor, sets the received value on the matching remote player.
 */
using ModHelper.Interfaces;
using System.Collections.Generic;
using UnityEngine;

namespace brivavel.Command
{
    internal class ChangeOxygen : IConsoleCommand
    {
        public virtual string Id => "change_oxygen";

        public ChangeOxygen()
        {
            Patch.NetworkPatcher.onSyncOxygen = ReceiveSyncMessage;
        }


        public virtual bool Execute(IEnumerable<string> args)
        {
            var enumerator = args?.GetEnumerator();
            var reader = Helper.CommandArgsReaderFactory.Reader;
            // Arguments in order: operation (add, dec or set; default set), min (default 100) and
            // max (default min).
            var operation = reader.ReadString(enumerator, "set");
            int min = reader.ReadInt(enumerator, 100);
            int max = reader.ReadInt(enumerator, min);
            // Unity's integer Range excludes max unless max equals min. With no arguments the
            // value is 100; "add 10 20" adds 10 to 19.
            int value = UnityEngine.Random.Range(min, max);

            // Any other operation changes nothing and sends nothing, yet Execute still returns
            // true.
            switch (operation)
            {
                case "add":
                    AddOxygen(Helper.Game.Player, value);
                    SendSyncMessage();
                    break;
                case "dec":
                    // dec reuses AddOxygen with the negated amount.
                    AddOxygen(Helper.Game.Player, -value);
                    SendSyncMessage();
                    break;
                case "set":
                    SetOxygen(Helper.Game.Player, value);
                    SendSyncMessage();
                    break;
            }

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void AddOxygen(Network_Player player, float oxygen)
        {
            var stat = player.Stats.stat_oxygen;
            stat.Value += oxygen;
        }

        private void SetOxygen(Network_Player player, float oxygen)
        {
            player.Stats.stat_oxygen.Value = oxygen;
        }

        private void ReceiveSyncMessage(Helper.CustomNetwork.Data.FloatValueData data)
        {
            if (Helper.Game.IsInvalidNetwork())
            {
                return;
            }

            foreach (var otherPlayer in Helper.Game.Player.Network.remoteUsers.Values)
            {
                if (otherPlayer.ObjectIndex == data.playerId)
                {
                    // Remote players always receive an absolute value and set it, whichever
                    // operation the sender used.
                    SetOxygen(otherPlayer, data.value);
                    Helper.LoggerFactory.Logger.Log($"Change oxygen for {otherPlayer.steamID.Id} {otherPlayer.ObjectIndex} to {data.value}");
                    return;
                }
            }
        }

        private void SendSyncMessage()
        {
            try
            {
                if (Helper.Game.IsInvalidNetwork())
                {
                    return;
                }

                var player = Helper.Game.Player;
                // Sends the stat as it is after the change, not the amount that was applied.
                var message = Helper.CustomNetwork.CustomMessage.GenerateSyncOxygenMessage(new Helper.CustomNetwork.Data.FloatValueData()
                {
                    playerId = player.ObjectIndex,
                    value = player.Stats.stat_oxygen.Value
                });

                Helper.CustomNetwork.EventNetworkWorker.Instance.SendNetworkMessageToOther(message);
            }
            catch (System.Exception ex)
            {
                Helper.LoggerFactory.Logger.Log(string.Format("SendSyncMessage error: {0}", ex));
            }
        }
    }
}
