using ModHelper.Interfaces;
using System.Collections.Generic;

namespace brivavel.Command
{
    /// <summary>
    /// Scales gravity by a factor for a time, then restores the base captured at first activation.
    /// </summary>
    internal class ChangeGravity : IConsoleCommand
    {
        public virtual string Id => "change_gravity";
        private float baseGravity;
        private bool isActive;

        public ChangeGravity()
        {
            Patch.NetworkPatcher.onSyncGravity = ReceiveSyncMessage;
        }

        public virtual bool Execute(IEnumerable<string> args)
        {
            var enumerator = args?.GetEnumerator();
            var reader = Helper.CommandArgsReaderFactory.Reader;
            // Factor defaults to 1, which leaves gravity unchanged; 0 removes gravity and a
            // negative value inverts it.
            float gravityCoeff = reader.ReadFloat(enumerator, 1f);
            int time = reader.ReadInt(enumerator, 30);
            // Base is taken only when idle, so repeats scale from the original, e.g. base 20 with
            // factor 0.5 gives 10, not 5 on the second call.
            if (!isActive)
            {
                baseGravity = Helper.Game.Player.PersonController.gravity;
                isActive = true;
            }

            ActivateGravityForceTimer(gravityCoeff, time);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void ChangePlayerGravity(Network_Player player, float gravityValue)
        {
            player.PersonController.gravity = gravityValue;
        }

        public void ActivateGravityForceTimer(float gravityCoeff, int timer)
        {
            // Always computed from the saved base, never from the current value.
            float newGravity = baseGravity * gravityCoeff;
            ChangePlayerGravity(Helper.Game.Player, newGravity);
            SendSyncMessage();
            Helper.LoggerFactory.Logger.Log($"Gravity set to {newGravity}");

            Helper.ScheduleFactory.Instance.AppendTimerTask(new()
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    ChangePlayerGravity(Helper.Game.Player, baseGravity);
                    SendSyncMessage();
                    isActive = false;
                    Helper.LoggerFactory.Logger.Log($"Changed gravity ends, default gravity is set to {baseGravity}");
                }
            });
        }

        /// <summary>
        /// Sets gravity on the remote player whose ObjectIndex matches; others are unchanged.
        /// </summary>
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
                    ChangePlayerGravity(otherPlayer, data.value);
                    Helper.LoggerFactory.Logger.Log($"Change gravity for {otherPlayer.steamID.Id} {otherPlayer.ObjectIndex} to {data.value}");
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
                var message = Helper.CustomNetwork.CustomMessage.GenerateSyncGravityMessage(new Helper.CustomNetwork.Data.FloatValueData()
                {
                    playerId = player.ObjectIndex,
                    value = player.PersonController.gravity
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
