using brivavel.Helper;
using ModHelper;
using brivavel.Helper.CustomNetwork;
using brivavel.Helper.CustomNetwork.Data;
using brivavel.Patch;
using ModHelper.Interfaces;
using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace brivavel.Command
{
    /// <summary>
    /// Adds, subtracts or sets the local player's health, reviving first if dead, then sends the
    /// result to the other players.
    /// </summary>
    class ChangeHP : IConsoleCommand
    {
        public string Id => "change_hp";

        public ChangeHP()
        {
            // Plain assignment replaces any earlier handler for health sync messages.
            NetworkPatcher.onSyncHealth = ReceiveSyncMessage;
        }

        public bool Execute(IEnumerable<string> args)
        {
            var enumerator = args?.GetEnumerator();
            CommandArgsReader reader = CommandArgsReaderFactory.Reader;

            string type = reader.ReadString(enumerator, "set");
            int minHP = reader.ReadInt(enumerator, 100);
            int maxHP = reader.ReadInt(enumerator, minHP);
            // The maximum is excluded, as with Unity's integer Range. When only a minimum is
            // given, the result is that minimum.
            int hp = UnityEngine.Random.Range(minHP, maxHP);
            // Any other type changes nothing and sends no sync.
            switch (type)
            {
                case "add":
                    AddHP(Helper.Game.Player, hp); SendSyncMessage();
                    break;
                case "dec":
                    AddHP(Helper.Game.Player, -hp); SendSyncMessage();
                    break;
                case "set":
                    SetHP(Helper.Game.Player, hp); SendSyncMessage();
                    break;
            }

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void Respawn(Network_Player player)
        {
            // Only acts while the given player is dead; otherwise health is changed without a
            // respawn.
            if (!player.PlayerScript.IsDead) return;

            // The player is released from whoever carries them before respawning.
            if (player.RessurectComponent.BeingCarried) 
                player.RessurectComponent.CarriedByPlayer.RessurectComponent.StopCarryingPlayer(false);

            Message_NetworkBehaviour message = new Message_NetworkBehaviour(Messages.PlayerRespawn, player);
            // The respawn message goes to all players on the reliable channel before the local
            // respawn.
            Helper.Game.Player.Network.RPC(message, Target.All, EP2PSend.k_EP2PSendReliable, NetworkChannel.Channel_Game);
            player.PlayerScript.RespawnWithoutBed(false);
        }

        public void AddHP(Network_Player player, float hp)
        {
            // Reviving first means the new health lands on a living player.
            Respawn(player);
            Stat_Health hpStat = player.Stats.stat_health;
            hpStat.Value += hp;
            // The target is kept equal to the new value.
            player.Stats.stat_health.statTarget.Value = player.Stats.stat_health.Value;
        }

        public void SetHP(Network_Player player, float hp)
        {
            Respawn(player);
            player.Stats.stat_health.Value = hp;
            player.Stats.stat_health.statTarget.Value = hp;
        }

        void ReceiveSyncMessage(FloatValueData data)
        {
            if (Helper.Game.IsInvalidNetwork()) return;

            foreach (Network_Player player in Helper.Game.Player.Network.remoteUsers.Values)
            {
                if (player.ObjectIndex == data.playerId)
                {
                    // SetHP runs Respawn as well, so a received value can also trigger a respawn.
                    SetHP(player, data.value);
                    Helper.LoggerFactory.Logger.Log($"Change health for {player.steamID.Id} {player.ObjectIndex} to {data.value}");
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
                CustomMessage message = CustomMessage.GenerateSyncHealthMessage(new FloatValueData
                {
                    playerId = player.ObjectIndex,
                    value = Helper.Game.Player.Stats.stat_health.Value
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
