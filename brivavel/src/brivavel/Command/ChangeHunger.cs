using brivavel.Helper;
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using UnityEngine;
using brivavel.Helper.CustomNetwork.Data;
using brivavel.Helper.CustomNetwork;
using brivavel.Patch;
using Steamworks;

namespace brivavel.Command
{
    /// <summary>
    /// Adds, subtracts or sets the local player's hunger, then sends the resulting value to the
    /// other players.
    /// </summary>
    class ChangeHunger : IConsoleCommand
    {
        public string Id => "change_hunger";

        public ChangeHunger()
        {
            // Plain assignment replaces any earlier handler for hunger sync messages.
            NetworkPatcher.onSyncHunger = ReceiveSyncMessage;
        }

        public bool Execute(IEnumerable<string> args)
        {
            var enumerator = args?.GetEnumerator();
            CommandArgsReader reader = CommandArgsReaderFactory.Reader;

            string type = reader.ReadString(enumerator, "set");
            int minHunger = reader.ReadInt(enumerator, 100);
            int maxHunger = reader.ReadInt(enumerator, minHunger);
            // Unity's integer Range excludes the maximum: 20 and 30 give 20 to 29. When only a
            // minimum is given, the result is exactly that minimum.
            int hunger = UnityEngine.Random.Range(minHunger, maxHunger);

            // Any other type changes nothing and sends no sync.
            switch (type)
            {
                case "add": 
                    // Sync runs after the change, so the message carries the new value.
                    AddHunger(Helper.Game.Player, hunger); SendSyncMessage();
                    break;
                case "dec": 
                    AddHunger(Helper.Game.Player, -hunger); SendSyncMessage();
                    break;
                case "set": 
                    SetHunger(Helper.Game.Player, hunger); SendSyncMessage();
                    break;
            }

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void AddHunger(Network_Player player, float hunger)
        {
            Stat_Target hungerStat = player.Stats.stat_hunger.Normal;
            hungerStat.Value += hunger;
            // The target is kept equal to the new value.
            player.Stats.stat_hunger.Normal.statTarget.Value = player.Stats.stat_hunger.Normal.Value;
            player.Stats.stat_hunger.Consume(1f, 0f, false);
        }

        public void SetHunger(Network_Player player, float hunger)
        {
            player.Stats.stat_hunger.Normal.Value = hunger;
            player.Stats.stat_hunger.Normal.statTarget.Value = hunger;
            player.Stats.stat_hunger.Consume(1f, 0f, false);
        }

        /// <summary>
        /// Receivers always apply the value as absolute, so add and dec reach them as the resulting
        /// level.
        /// </summary>
        void ReceiveSyncMessage(FloatValueData data)
        {
            if (Helper.Game.IsInvalidNetwork()) return;

            foreach (Network_Player player in Helper.Game.Player.Network.remoteUsers.Values)
            {
                if (player.ObjectIndex == data.playerId)
                {
                    SetHunger(player, data.value);
                    Helper.LoggerFactory.Logger.Log($"Change hunger for {player.steamID.Id} {player.ObjectIndex} to {data.value}");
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
                CustomMessage message = CustomMessage.GenerateSyncHungerMessage(new FloatValueData
                {
                    playerId = player.ObjectIndex,
                    value = Helper.Game.Player.Stats.stat_hunger.Normal.Value
                });
                EventNetworkWorker.Instance.SendNetworkMessageToOther(message);
            }
            catch (Exception e)
            {
                Helper.LoggerFactory.Logger.Log($"SendSyncMessage error: {e}");
            }
        }
    }
}
