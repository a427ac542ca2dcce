using brivavel.Helper;
using brivavel.Helper.CustomNetwork;
using brivavel.Helper.CustomNetwork.Data;
using brivavel.Patch;
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivavel.Command
{
    /// <summary>
    /// Console command "change_speed": multiplies the local player's sprint and normal speed by a
    /// factor (default 1) for a duration (default 30), then restores them, syncing both values to
    /// other players.
    /// </summary>
    class ChangeSpeed : IConsoleCommand
    {
        private float basePlayerSprintSpeed;
        private float basePlayerNormalSpeed;
        private bool isActive;
        public string Id => "change_speed";

        public ChangeSpeed()
        {
            // Plain assignment, so this replaces any handler registered on this field before.
            NetworkPatcher.onSyncSpeed = ReceiveSyncMessage;
        }

        public bool Execute(IEnumerable<string> args)
        {
            var argEnu = args?.GetEnumerator();
            var reader = CommandArgsReaderFactory.Reader;
            float speedX = reader.ReadFloat(argEnu, 1f);
            int time = reader.ReadInt(argEnu, 30);

            // Base speeds are saved only on the first call of a run, so a repeat call scales the
            // original speeds: base 4 with factor 2, then factor 3, gives 12, not 24.
            if (!isActive)
            {
                basePlayerSprintSpeed = Game.Player.PersonController.sprintSpeed;
                basePlayerNormalSpeed = Game.Player.PersonController.normalSpeed;
                isActive = true;
            }
            ActivateChangeSpeedTimer(speedX, time);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void ChangePlayerSpeed(Network_Player player, float sprintSpeed, float normalSpeed)
        {
            player.PersonController.sprintSpeed = sprintSpeed;
            player.PersonController.normalSpeed = normalSpeed;
        }

        //set time for the changed speed
        public void ActivateChangeSpeedTimer(float speedCoeff, int timer)
        {
            // E.g. a base sprint speed of 6 with factor 1.5 gives 9.
            var sprintSpeed = basePlayerSprintSpeed * speedCoeff;
            var normalSpeed = basePlayerNormalSpeed * speedCoeff;

            ChangePlayerSpeed(Game.Player, sprintSpeed, normalSpeed);
            // Sent after the change because the message reads the current speeds from the
            // controller.
            SendSyncMessage();

            LoggerFactory.Logger.Log($"Sprint speed is set to {sprintSpeed}, normal speed is set to {normalSpeed}");
            ScheduleFactory.Instance.AppendTimerTask(new()
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    ChangePlayerSpeed(Game.Player, basePlayerSprintSpeed, basePlayerNormalSpeed);
                    // Sending the restored speeds makes remote copies revert too; clearing
                    // isActive lets the next call save the speeds afresh.
                    SendSyncMessage();

                    isActive = false;
                    LoggerFactory.Logger.Log($"Changed speed ends: ss {basePlayerSprintSpeed}, ns {basePlayerNormalSpeed}");
                }
            }, false);
        }

        /// <summary>
        /// Applies received speeds to the remote user whose ObjectIndex matches; ignored when the
        /// network is invalid or no user matches.
        /// </summary>
        private void ReceiveSyncMessage(TwoFloatValueData data)
        {
            if (Game.IsInvalidNetwork())
            {
                return;
            }
            foreach (var item in Game.Player.Network.remoteUsers.Values)
            {
                if (item.ObjectIndex == data.playerId)
                {
                    ChangePlayerSpeed(item, data.value, data.value2);
                    LoggerFactory.Logger.Log($"Change speed for {item.steamID.Id} {item.ObjectIndex} to {data.value}");
                    break;
                }
            }
        }

        private void SendSyncMessage()
        {
            // Failures are only logged, so the local speed change stays in place.
            try
            {
                if (Game.IsInvalidNetwork())
                {
                    return;
                }
                var player = Game.Player;
                var message = CustomMessage.GenerateSyncSpeedMessage(new()
                {
                    playerId = player.ObjectIndex,
                    value = player.PersonController.sprintSpeed,
                    value2 = player.PersonController.normalSpeed
                });
                EventNetworkWorker.Instance.SendNetworkMessageToOther(message);
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log($"SendSyncMessage error: {ex}");
            }
        }
    }
}
