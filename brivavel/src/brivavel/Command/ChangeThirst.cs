/*
 * Sets, raises or lowers the local player's thirst by a random amount taken from the console
 * arguments, then broadcasts the resulting value so other peers apply it to their copy of that
 * player. Incoming sync messages reach the handler registered in the constructor, which finds the
 * matching remote player and sets its thirst directly. Sending and receiving both return early
 * when the network check reports an invalid state.
 */
using brivavel.Helper;
using ModHelper;
using brivavel.Helper.CustomNetwork;
using brivavel.Helper.CustomNetwork.Data;
using brivavel.Patch;
using ModHelper.Interfaces;
using Steamworks;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivavel.Command
{
    class ChangeThirst : IConsoleCommand
    {
        public string Id => "change_thirst";

        public ChangeThirst()
        {
            // This assigns rather than adds, so only the most recently constructed instance
            // receives thirst sync messages.
            NetworkPatcher.onSyncThirst = ReceiveSyncMessage;
        }

        public bool Execute(IEnumerable<string> args)
        {
            var enumerator = args?.GetEnumerator();
            CommandArgsReader reader = CommandArgsReaderFactory.Reader;

            string type = reader.ReadString(enumerator, "set");
            int minThirst = reader.ReadInt(enumerator, 100);
            // The maximum defaults to the minimum, so no arguments gives a fixed value of 100.
            int maxThirst = reader.ReadInt(enumerator, minThirst);
            // Integer Range excludes the maximum unless both bounds are equal: "add 10 20" adds a
            // value from 10 to 19.
            int thirst = UnityEngine.Random.Range(minThirst, maxThirst);
            // An unrecognised type changes and sends nothing, yet Execute still reports success.
            switch (type)
            {
                case "add":
                    AddThirst(Helper.Game.Player, thirst); SendSyncMessage();
                    break;
                case "dec":
                    AddThirst(Helper.Game.Player, -thirst); SendSyncMessage();
                    break;
                case "set":
                    SetThirst(Helper.Game.Player, thirst); SendSyncMessage();
                    break;
            }

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void AddThirst(Network_Player player, float thirst)
        {
            Stat_Target thirstStat = player.Stats.stat_thirst.Normal;
            thirstStat.Value += thirst;
            // Copies the new value to the stat's target so both hold the same number after the
            // change.
            player.Stats.stat_thirst.Normal.statTarget.Value = player.Stats.stat_thirst.Normal.Value;
            player.Stats.stat_thirst.Consume(1f, 0f, false);
        }

        public void SetThirst(Network_Player player, float thirst)
        {
            player.Stats.stat_thirst.Normal.Value = thirst;
            player.Stats.stat_thirst.Normal.statTarget.Value = thirst;
            player.Stats.stat_thirst.Consume(1f, 0f, false);
        }

        void ReceiveSyncMessage(FloatValueData data)
        {
            if (Helper.Game.IsInvalidNetwork()) return;

            foreach (Network_Player player in Helper.Game.Player.Network.remoteUsers.Values)
            {
                // Only the first remote player with a matching object index is updated; if none
                // matches, nothing changes.
                if (player.ObjectIndex == data.playerId)
                {
                    SetThirst(player, data.value);
                    Helper.LoggerFactory.Logger.Log($"Change thirst for {player.steamID.Id} {player.ObjectIndex} to {data.value}");
                    break;
                }
            }
        }

        void SendSyncMessage()
        {
            try
            {
                if (Helper.Game.IsInvalidNetwork()) return;

                Network_Player player = Helper.Game.Player;
                CustomMessage message = CustomMessage.GenerateSyncThirstMessage(new FloatValueData
                {
                    playerId = player.ObjectIndex,
                    value = player.Stats.stat_thirst.Normal.Value
                });
                EventNetworkWorker.Instance.SendNetworkMessageToOther(message);
            }
            catch (Exception e)
            {
                // Failures are only logged, so the local thirst change made by Execute stays even
                // when the broadcast fails.
                Helper.LoggerFactory.Logger.Log($"SendSyncMessage error: {e}");
            }
        }
    }
}
