/*
 * Multiplies the local player's swim speed by a factor for a limited time, then restores it, and
 * broadcasts each change so other players see the same speed for this player. Execute reads the
 * factor and duration, captures the base speed once per activation and hands off to
 * ActivateChangeSwimSpeedTimer. That method applies the speed and schedules the restore.
 * ReceiveSyncMessage, registered in the constructor, applies received speeds to the matching
 * remote player.
 */
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace brivavel.Command
{
    internal class ChangeSwim : IConsoleCommand
    {
        public virtual string Id => "change_swim";
        /// <summary>
        /// Swim speed from before the first activation. The factor always multiplies this value,
        /// not the current speed.
        /// </summary>
        private float basePlayerSwimSpeed;
        private bool isActive;

        public ChangeSwim()
        {
            Patch.NetworkPatcher.onSyncSwim = ReceiveSyncMessage;
        }

        public virtual bool Execute(IEnumerable<string> args)
        {
            var enumerator = args?.GetEnumerator();
            var reader = Helper.CommandArgsReaderFactory.Reader;
            // The factor defaults to 1, which leaves the speed unchanged; the duration defaults to
            // 30 seconds.
            float swimSpeedCoeff = reader.ReadFloat(enumerator, 1f);
            int time = reader.ReadInt(enumerator, 30);
            // Skipping the capture while active keeps factors from compounding. With base 2, a
            // factor of 2 and then a factor of 3 give 6, not 12.
            if (!isActive)
            {
                basePlayerSwimSpeed = Helper.Game.Player.PersonController.swimSpeed;
                isActive = true;
            }

            ActivateChangeSwimSpeedTimer(swimSpeedCoeff, time);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void SetSwimSpeed(Network_Player player, float speed)
        {
            player.PersonController.swimSpeed = speed;
        }

        public void ActivateChangeSwimSpeedTimer(float speedCoeff, int timer)
        {
            // Example: base 2 and factor 1.5 give 3.
            float newSpeed = basePlayerSwimSpeed * speedCoeff;
            SetSwimSpeed(Helper.Game.Player, newSpeed);
            SendSyncMessage();
            Helper.LoggerFactory.Logger.Log($"Swim speed is set to {newSpeed}");

            Helper.ScheduleFactory.Instance.AppendTimerTask(new()
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    SetSwimSpeed(Helper.Game.Player, basePlayerSwimSpeed);
                    SendSyncMessage();
                    // Cleared after the restore so the next Execute captures the speed again.
                    isActive = false;
                    Helper.LoggerFactory.Logger.Log($"Changed speed ends: swim speed {basePlayerSwimSpeed}");
                }
            });
        }

        private void ReceiveSyncMessage(Helper.CustomNetwork.Data.FloatValueData data)
        {
            if (Helper.Game.IsInvalidNetwork())
            {
                return;
            }

            foreach (var otherPlayer in Helper.Game.Player.Network.remoteUsers.Values)
            {
                // Only the first match is updated; unknown ids are ignored.
                if (otherPlayer.ObjectIndex == data.playerId)
                {
                    SetSwimSpeed(otherPlayer, data.value);
                    Helper.LoggerFactory.Logger.Log($"Change swim speed for {otherPlayer.steamID.Id} {otherPlayer.ObjectIndex} to {data.value}");
                    return;
                }
            }
        }

        private void SendSyncMessage()
        {
            try
            {
                // Returns without sending when there is no network or remote user table;
                // exceptions below are logged, not rethrown.
                if (Helper.Game.IsInvalidNetwork())
                {
                    return;
                }

                var player = Helper.Game.Player;
                var message = Helper.CustomNetwork.CustomMessage.GenerateSyncSwimMessage(new Helper.CustomNetwork.Data.FloatValueData()
                {
                    playerId = player.ObjectIndex,
                    value = player.PersonController.swimSpeed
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
