using brivavel.Helper;
using brivavel.Helper.CustomNetwork;
using brivavel.Helper.CustomNetwork.Data;
using brivavel.Patch;
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;


namespace brivavel.Command
{
    /// <summary>
    /// Temporarily scales jump speed by a coefficient and syncs the new speed to other players
    /// through a custom network message.
    /// </summary>
    class ChangeJump : IConsoleCommand
    {
        public string Id { get { return "change_jump_height"; } }

        private float basePlayerJump;
        private bool isActive = false;

        /// <summary>
        /// Registers the receive handler with the network patch, so remote jump changes are applied
        /// to the matching remote player.
        /// </summary>
        public ChangeJump()
        {
            NetworkPatcher.onSyncJump = new Action<FloatValueData>(ReceiveSyncMessage);
        }

        public bool Execute(IEnumerable<string> args)
        {
            IEnumerator<string> argEnumerator = (args != null) ? args.GetEnumerator() : null;
            CommandArgsReader reader = CommandArgsReaderFactory.Reader;

            float jumpCoeff = reader.ReadFloat(argEnumerator, 1);
            // The timer defaults to 0 seconds, so with no argument the change is reverted by the
            // scheduler at once.
            int timer = reader.ReadInt(argEnumerator, 0);

            if (!isActive)
            {
                basePlayerJump = Helper.Game.Player.PersonController.jumpSpeed;
                isActive = true;
            }

            ActivateChangeJumpForceTimer(jumpCoeff, timer);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void ChangePlayerJumpSpeed(Network_Player player, float speed)
        {
            player.PersonController.jumpSpeed = speed;
        }

        public void ActivateChangeJumpForceTimer(float jumpCoeff, int timer)
        {
            // Scales from the saved base, so stacked calls do not compound; base 8 with
            // coefficient 1.5 gives 12.
            float currentJump = basePlayerJump * jumpCoeff;
            ChangePlayerJumpSpeed(Helper.Game.Player, currentJump);
            SendSyncMessage();
            LoggerFactory.Logger.Log($"jump speed {currentJump}");

            Helper.ScheduleFactory.Instance.AppendTimerTask(new TimerTaskData()
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    ChangePlayerJumpSpeed(Helper.Game.Player, basePlayerJump);
                    SendSyncMessage();
                    isActive = false;
                    LoggerFactory.Logger.Log($"Changed jump ends, default jump is set to {basePlayerJump}");
                }
            });
        }

        /// <summary>
        /// Applies only to the remote player whose ObjectIndex matches; the local player is never
        /// changed here.
        /// </summary>
        private void ReceiveSyncMessage(FloatValueData data)
        {
            if (Helper.Game.IsInvalidNetwork())
            {
                return;
            }
            foreach (Network_Player player in Helper.Game.Player.Network.remoteUsers.Values)
            {
                if (player.ObjectIndex == data.playerId)
                {
                    ChangePlayerJumpSpeed(player, data.value);
                    LoggerFactory.Logger.Log($"Change jump speed for {player.steamID.Id} {player.ObjectIndex} to {data.value}");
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
                Network_Player localPlayer = Helper.Game.Player;
                // Sends the speed actually set on the controller, so the restore also syncs the
                // base value.
                CustomMessage message = CustomMessage.GenerateSyncJumpMessage(new FloatValueData()
                {
                    playerId = localPlayer.ObjectIndex,
                    value = localPlayer.PersonController.jumpSpeed,
                });
                EventNetworkWorker.Instance.SendNetworkMessageToOther(message);
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"SendSyncMessage error: {e}");
            }
        }
    }
}
