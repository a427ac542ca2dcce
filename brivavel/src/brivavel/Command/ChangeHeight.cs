using System;
using System.Collections.Generic;
using brivavel.Helper;
using brivavel.Helper.CustomNetwork;
using brivavel.Helper.CustomNetwork.Data;
using brivavel.Patch;
using ModHelper;
using UnityEngine;

namespace brivavel.Command
{
    /// <summary>
    /// Scales the local player relative to the scale captured at first activation, puts it back
    /// when the timer ends, and mirrors each change to the other players.
    /// </summary>
    class ChangeHeight : ModHelper.Interfaces.IConsoleCommand
    {
        /// <summary>
        /// Scale the player returns to when the timer finishes; captured only while no change is
        /// active.
        /// </summary>
        Vector3 basePlayerScale;
        bool isActive;
        /// <summary>
        /// Never goes above 2. At 0 the next command applies scaleValue alone; from then on
        /// scaleValue is multiplied by scaleFactor.
        /// </summary>
        int sizeTriggerCount;

        public string Id => "change_height";

        public ChangeHeight() 
        {
            // Plain assignment replaces any earlier handler, so only the latest instance receives
            // scale sync messages.
            NetworkPatcher.onSyncPlayerScale = ReceiveSyncMessage;
        }

        public bool Execute(IEnumerable<string> args)
        {
            var enumerator = args?.GetEnumerator();
            CommandArgsReader reader = CommandArgsReaderFactory.Reader;

            float scaleValue = reader.ReadFloat(enumerator, 0.33f);
            float scaleFactor = reader.ReadFloat(enumerator, 1f);
            int timer = reader.ReadInt(enumerator, 30);

            Vector3 currentScale = Helper.Game.Player.transform.localScale;
            if(!isActive)
            {
                // Capturing only on first activation makes stacked commands scale from the
                // original size, not from an already changed one.
                basePlayerScale = currentScale;
                isActive = true;
            }

            // The stack resets at normal height or when the direction flips. Example: shrunk to y
            // 0.33 and then asked for 2 counts as a fresh first trigger.
            if(Mathf.Approximately(currentScale.y, 1) || 
                (currentScale.y > 1 && scaleValue < 1) || (currentScale.y < 1 && scaleValue > 1)) sizeTriggerCount = 0;
            // The coefficient is always applied to the base scale, not to the current scale. With
            // 0.33 and factor 0.5, the first call gives 0.33 and every later call gives 0.165.
            float heightCoeff = sizeTriggerCount == 0 ? scaleValue : scaleValue * scaleFactor;
            if (sizeTriggerCount < 2) sizeTriggerCount++;

            ActivateChangePlayerScaleTimer(heightCoeff, timer);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        void SetPlayerScale(Network_Player player, Vector3 scale)
        {
            player.transform.localScale = scale;
            // Every call also raises the player by 0.6 times the new y scale, e.g. 0.198 for y
            // 0.33. This includes the restore and remote syncs.
            player.transform.position += new Vector3(0, scale.y * 0.6f, 0);
        }

        public void ActivateChangePlayerScaleTimer(float heightCoeff, int timer)
        {
            Vector3 scale = basePlayerScale * heightCoeff;
            SetPlayerScale(Helper.Game.Player, scale);
            // Sent after the scale is set, because the message reads the current localScale.
            SendSyncMessage();
            Helper.LoggerFactory.Logger.Log($"Player height {scale.y}");

            Helper.ScheduleFactory.Instance.NewTimerTask(new ModHelper.TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    // Clearing isActive lets the next command capture a new base scale.
                    SetPlayerScale(Helper.Game.Player, basePlayerScale);
                    isActive = false;
                    sizeTriggerCount = 0;
                    // Without this sync, remote copies keep the changed size after the local
                    // restore.
                    SendSyncMessage();

                    Helper.LoggerFactory.Logger.Log($"Changed height ends, height is set {basePlayerScale}");
                }
            });
        }

        void ReceiveSyncMessage(PlayerScaleData data)
        {
            if (Helper.Game.IsInvalidNetwork()) return;

            foreach (Network_Player player in Helper.Game.Player.Network.remoteUsers.Values)
            {
                // A message whose playerId matches no remote user is dropped.
                if (player.ObjectIndex == data.playerId)
                {
                    Helper.LoggerFactory.Logger.Log($"Change height for {player.steamID.Id} {player.ObjectIndex} to {data.scale}");
                    SetPlayerScale(player, data.scale);
                    break;
                }
            }
        }

        void SendSyncMessage()
        {
            // Failures are logged and swallowed, so a failed send never aborts Execute or the
            // timer's finish action.
            try
            {
                if (Helper.Game.IsInvalidNetwork()) return;

                Network_Player player = Helper.Game.Player;
                CustomMessage message = CustomMessage.GenerateSyncPlayerScaleMessage(new PlayerScaleData
                {
                    playerId = player.ObjectIndex,
                    scale = player.transform.localScale,
                });
                EventNetworkWorker.Instance.SendNetworkMessageToOther(message);
            }
            catch(Exception e)
            {
                Helper.LoggerFactory.Logger.Log($"SendSyncMessage error: {e}");
            }
        }
    }
}
